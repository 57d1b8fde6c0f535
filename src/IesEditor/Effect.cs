/*
 * Holds one on-screen effect: a 24-bit duration, a palette reference and its CompositionObject
 * entries, kept in a single array. Demux fills all of it from the stream. Add, Insert, Delete and
 * Paste edit the array from the tree view, each resizing it and shifting entries so that indices
 * stay contiguous. Add, Insert and Paste throw rather than grow the array past two entries. The
 * whole effect, objects included, can be copied as XML and rebuilt with PasteNew.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.ComponentModel;
using Muxer.ObjectEditorAttributes;
using Muxer.Design.Editors;

namespace IesEditor
{

    [TypeConverter(typeof(PropertySorter))]
    public class Effect : FilterablePropertyBase, ITreeNode
    {
        /// <summary>
        /// Starts as an empty array rather than null, so the Length checks in Add, Insert and Paste
        /// work on a fresh instance.
        /// </summary>
        private CompositionObject[] m_Objects = new CompositionObject[0];
        private uint m_effect_duration;
        private byte m_palette_id_ref;

        /// <summary>
        /// Reads 24+8+8 bits, then as many composition objects as the count byte says, each demuxed
        /// in turn from the same reader. Captions are numbered from 1, so two objects become
        /// CompositionObject#1 and CompositionObject#2.
        /// </summary>
        public Effect Demux(BitReader br)
        {
            Effect_duration = (uint)br.GetBits(24);
            Palette_id_ref = (byte)br.GetBits(8);
            int num_of_composition_objects = (byte)br.GetBits(8);

            // The resize replaces m_Objects, which is the array the Objects property returns, so
            // the assignments below land in it.
            Array.Resize<CompositionObject>(ref m_Objects, num_of_composition_objects);
            for (int i = 0; i < num_of_composition_objects; i++)
            {
                Objects[i] = new CompositionObject().Demux(br);
                Objects[i].Caption = "CompositionObject#" + (i + 1).ToString();
            }
            return this;
        }


        /// <summary>
        /// Built fresh on each read, and null rather than an empty array when there are no objects.
        /// Each node carries the object itself as its tag and uses the same image index 4 as the
        /// add list.
        /// </summary>
        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            get
            {
                if (Objects == null || Objects.Length == 0)
                    return null;
                TreeNodeClass[] list = new TreeNodeClass[Objects.Length];
                for (int i = 0; i < Objects.Length; i++)
                {
                    list[i] = new TreeNodeClass(Objects[i].Caption, 4, Objects[i], null);

                }
                return list;
            }
        }

        #region Property modifier methods
        /// <summary>
        /// The single entry sits at position 0, which is the only index Add acts on.
        /// </summary>
        public AddItem[] AddList()
        {
            AddItem[] list = new AddItem[1];
            list[0] = new AddItem("CompositionObject", 4);
            return list;
        }

        /// <summary>
        /// Appends a blank object and numbers its caption with a counter. newnum starts at 1 and is
        /// passed by reference to TestNextId with each existing caption and the prefix. Returns the
        /// new object's index; any index other than 0 adds nothing and returns -1. Unlike Insert,
        /// it adds no tree node.
        /// </summary>
        public override int Add(int index)
        {
            if (index == 0) // composition
            {
                if (m_Objects.Length >= 2)
                    throw new Exception("Effect can not contain more then two CompositionObjects.");

                Array.Resize<CompositionObject>(ref m_Objects, m_Objects.Length + 1);
                m_Objects[m_Objects.Length - 1] = new CompositionObject();

                int newnum = 1;
                for (int count = 0; count < m_Objects.Length - 1; count++)
                    TestNextId(m_Objects[count].Caption, "CompositionObject#", ref newnum);

                m_Objects[m_Objects.Length - 1].Caption = "CompositionObject#" + newnum.ToString();

                return m_Objects.Length - 1;
            }
            return -1;
        }
        /// <summary>
        /// Places an existing node's object at index, anywhere from 0 to the current count; an
        /// index equal to the count appends. A bad tag or index returns -1 before the size check,
        /// so only an otherwise valid insert can throw. The array and treeNode.Nodes both get the
        /// entry at the same position.
        /// </summary>
        public override int Insert(System.Windows.Forms.TreeNode node, int index)
        {
            if (node.Tag == null || !(node.Tag is CompositionObject))
                return -1;
            if (index < 0 || index > m_Objects.Length)
                return -1;
            if (m_Objects.Length >= 2)
                throw new Exception("Effect can not contain more then two CompositionObjects.");
            Array.Resize<CompositionObject>(ref m_Objects, m_Objects.Length + 1);
            // Shifts entries from the end toward index. With [A] and index 0, A moves to slot 1
            // and the inserted object takes slot 0.
            for (int i = m_Objects.Length - 1; i > index; i--)
            {
                m_Objects[i] = m_Objects[i - 1];
            }
            m_Objects[index] = (CompositionObject)node.Tag;
            treeNode.Nodes.Insert(index, node);
            return index;
        }

        [Browsable(false)]
        public bool CanDelete
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Shifts the entries after the found child one slot left, then drops the last slot, so
        /// [A,B] minus A leaves [B]. Returns false for an object not held here, and leaves tree
        /// nodes untouched.
        /// </summary>
        public bool Delete(object child)
        {
            int index = Array.IndexOf(m_Objects, child);
            if (index > -1)
            {
                for (int i = index + 1; i < m_Objects.Length; i++)
                {
                    m_Objects[i - 1] = m_Objects[i];
                }
                Array.Resize<CompositionObject>(ref m_Objects, m_Objects.Length - 1);
                return true;
            }
            return false;
        }

        [Browsable(false)]
        public bool CanCopy
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Produces the same XML form as CompositionObject.CopyText, but with Effect as the root.
        /// Duration and palette become attributes and the objects are written as child elements.
        /// </summary>
        public string CopyText()
        {
            XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.Encoding = new UnicodeEncoding();
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb, settings);
            XmlSerializerNamespaces names = new XmlSerializerNamespaces();
            names.Add(string.Empty, string.Empty);
            xmlSerializer.Serialize(writer, this, names);
            writer.Close();
            return sb.ToString();
        }

        public bool CanPaste(string text)
        {
            XmlReader reader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(text)));
            try
            {
                return xmlSerializer.CanDeserialize(reader);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts only a CompositionObject copy, tested through the first existing entry's
        /// CanPaste, so with no entries it refuses and returns -1. The pasted object keeps its own
        /// caption with a bracketed number appended: a pasted C becomes C(n). Here newnum starts at
        /// 2 and TestNextPasteId is given each earlier caption with the prefix C(.
        /// </summary>
        public int Paste(string xml)
        {
            if (m_Objects.Length > 0 && m_Objects[0].CanPaste(xml))
            {
                if (m_Objects.Length >= 2)
                    throw new Exception("Effect can not contain more then two CompositionObjects.");
                CompositionObject pasted = CompositionObject.PasteNew(xml);
                if (pasted == null) return -1;
                Array.Resize<CompositionObject>(ref m_Objects, m_Objects.Length + 1);
                m_Objects[m_Objects.Length - 1] = pasted;
                int newnum = 2;
                for (int count = 0; count < m_Objects.Length - 1; count++)
                    TestNextPasteId(m_Objects[count].Caption, m_Objects[m_Objects.Length - 1].Caption + "(", ref newnum);

                m_Objects[m_Objects.Length - 1].Caption = m_Objects[m_Objects.Length - 1].Caption + "(" + newnum.ToString() + ")";
                return m_Objects.Length - 1;
            }
            return -1;
        }

        /// <summary>
        /// Created once for the type and shared by CopyText, CanPaste and PasteNew.
        /// </summary>
        static XmlSerializer xmlSerializer = new XmlSerializer(typeof(Effect));
        // Call this method to create new object. 
        public static Effect PasteNew(string xml)
        {
            XmlReader reader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
            try
            {
                return (Effect)xmlSerializer.Deserialize(reader);
            }
            catch
            {
                return null;
            }
        }

        #endregion

        [Muxer.ObjectEditorAttributes.PropertyOrder(10)]
        [System.ComponentModel.DisplayName("Effect Duration")]
        [System.Xml.Serialization.XmlAttribute]
        public uint Effect_duration
        {
            get
            {
                return this.m_effect_duration;
            }
            set
            {
                // The stream field is 24 bits, so anything above 16777215 throws an
                // OverflowException; a value from Demux's 24-bit read always passes.
                if (value > 16777215) // 2^24 - 1
                    throw new System.OverflowException("Value is more then 16777215 (2^24 - 1).");

                this.m_effect_duration = value;
            }
        }

        [Muxer.ObjectEditorAttributes.PropertyOrder(20)]
        [System.ComponentModel.DisplayName("Palette Id Ref")]
        [System.ComponentModel.TypeConverter(typeof(PaletteTypeConverter))]
        [System.ComponentModel.Editor(typeof(PaletteEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.Xml.Serialization.XmlAttribute]
        public byte Palette_id_ref
        {
            get
            {
                return this.m_palette_id_ref;
            }
            set
            {
                this.m_palette_id_ref = value;
            }
        }

        /// <summary>
        /// Hidden from the grid because the objects are edited as child nodes. The setter replaces
        /// the whole array, which is how the XmlSerializer restores the objects when rebuilding an
        /// Effect.
        /// </summary>
        [Browsable(false)]
        [PropertyOrder(30)]
        public CompositionObject[] Objects
        {
            get
            {
                return this.m_Objects;
            }
            set
            {
                this.m_Objects = value;
            }
        }
    }
}
