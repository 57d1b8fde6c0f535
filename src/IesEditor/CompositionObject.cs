/*
 * Describes one graphic object placed on screen: the object and window it refers to, its position,
 * whether it is forced on, and an optional crop rectangle. Demux fills it from 8 bytes of the
 * stream, or 16 when the cropped flag is set. The size-dependent values are not stored.
 * ObjectWidth, ObjectHeight, Rect and the default crop size are looked up on each use by walking
 * up the tree from treeNode to the Ies root and finding the referenced object in the matching
 * display set. The object can be copied to XML and rebuilt with PasteNew, but it accepts no
 * children.
 */
using System;
using Muxer.ObjectEditorAttributes;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;

namespace IesEditor
{
    [TypeConverter(typeof(PropertySorter))]
    public class CompositionObject : FilterablePropertyBase, ITreeNode
    {
        private ushort m_ObjectIdRef;
        private byte m_WindowIdRef;
        private bool m_ObjectCroppedFlag;
        private bool m_ForcedOnFlag;
        private ushort m_ObjectHorisontalPos;
        private ushort m_ObjectVerticalPos;
        private ushort m_CroppingHorisontalPos;
        private ushort m_CroppingVerticalPos;
        private ushort m_CroppingWidth;
        private ushort m_CroppingHeight;
        /// <summary>
        /// Hidden from the grid, but as a public read/write property it is still written by the
        /// XmlSerializer in CopyText.
        /// </summary>
        private bool m_Locked = false;

        /// <summary>
        /// Reads 16+8+1+1+6+16+16 = 64 bits, plus 64 more for the crop rectangle when the cropped
        /// flag is 1. Values go through the properties, so the ObjectCroppedFlag setter runs here;
        /// any crop size it fills in is then overwritten by the four reads below. Returns this so a
        /// caller can create and demux in one expression.
        /// </summary>
        public CompositionObject Demux(BitReader br)
        {
            ObjectIdRef = (ushort)br.GetBits(16);
            WindowIdRef = (byte)br.GetBits(8);
            ObjectCroppedFlag = br.GetBits(1) == 1;
            ForcedOnFlag = br.GetBits(1) == 1;
            // Six bits after the two flags are dropped so the positions start on a byte boundary.
            br.GetBits(6);
            ObjectHorisontalPos = (ushort)br.GetBits(16);
            ObjectVerticalPos = (ushort)br.GetBits(16);
            // The crop fields appear in the stream only when flagged; otherwise they keep the
            // values they already had, which are zero on a new object.
            if (ObjectCroppedFlag)
            {
                CroppingHorisontalPos = (ushort)br.GetBits(16);
                CroppingVerticalPos = (ushort)br.GetBits(16);
                CroppingWidth = (ushort)br.GetBits(16);
                CroppingHeight = (ushort)br.GetBits(16);
            }
            return this;
        }

        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            get
            {
                return null;
            }
        }

        #region Property modifier methods

        public AddItem[] AddList()
        {
            return null;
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
        /// There are no children, so nothing is removed and false is returned.
        /// </summary>
        public bool Delete(object child)
        {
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
        /// Serializes with the shared static serializer. Mapping the empty prefix to the empty
        /// namespace keeps xmlns:xsi and xmlns:xsd off the root element. Because the writer targets
        /// a StringBuilder, the result is UTF-16 text whatever the Encoding setting says.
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

        /// <summary>
        /// Turns the text into UTF-16 bytes, matching CopyText, and asks the serializer whether the
        /// root element is one it can read. XML that throws while being read gives false instead of
        /// an exception.
        /// </summary>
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
        /// Pasting into this node adds nothing and returns -1; Effect.Paste uses CanPaste and
        /// PasteNew on this type instead.
        /// </summary>
        public int Paste(string xml)
        {
            return -1;
        }

        /// <summary>
        /// Created once for the type and shared by CopyText, CanPaste and PasteNew.
        /// </summary>
        static XmlSerializer xmlSerializer = new XmlSerializer(typeof(CompositionObject));
        // Call this method to create new object. 
        public static CompositionObject PasteNew(string xml)
        {
            // Any failure while reading or deserializing returns null, so callers must check the
            // result.
            XmlReader reader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));

            try
            {
                return (CompositionObject)xmlSerializer.Deserialize(reader);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        [DisplayName("Object Id Ref")]
        [PropertyOrder(10)]
        [Editor(typeof(ObjectIDEditor), typeof(UITypeEditor))]
        public ushort ObjectIdRef
        {
            get
            {
                return this.m_ObjectIdRef;
            }
            set
            {
                this.m_ObjectIdRef = value;
            }
        }

        [PropertyOrder(20)]
        [DisplayName("Window Id Ref")]
        public byte WindowIdRef
        {
            get
            {
                return this.m_WindowIdRef;
            }
            set
            {
                this.m_WindowIdRef = value;
            }
        }

        private Rectangle GetCroppedRect()
        {
            return new Rectangle(m_CroppingHorisontalPos, m_CroppingVerticalPos, m_CroppingWidth, m_CroppingHeight);
        }

        [DisplayName("Object Cropped Flag")]
        [PropertyOrder(65)]
        public bool ObjectCroppedFlag
        {
            get
            {
                return this.m_ObjectCroppedFlag;
            }
            set
            {
                // Turning cropping on while the crop rectangle is all zero seeds it with the
                // referenced object's full size. For example, a 200×100 object gives a crop of
                // 0,0,200,100. If no object is found, the rectangle stays all zero, and a crop
                // with any non-zero value is kept as it is.
                if (value && m_CroppingHorisontalPos == 0 && m_CroppingVerticalPos == 0 && m_CroppingWidth == 0 && m_CroppingHeight == 0)
                {
                    ObjectSegment os = GetObjectRef();
                    if (os != null)
                    {
                        m_CroppingWidth = (ushort)os.Width;
                        m_CroppingHeight = (ushort)os.Height;
                    }
                }
                this.m_ObjectCroppedFlag = value;
            }
        }

        [DisplayName("Forced On Flag")]
        [PropertyOrder(40)]
        public bool ForcedOnFlag
        {
            get
            {
                return this.m_ForcedOnFlag;
            }
            set
            {
                this.m_ForcedOnFlag = value;
            }
        }

        [DisplayName("Object Horisontal Pos")]
        [PropertyOrder(50)]
        public ushort ObjectHorisontalPos
        {
            get
            {
                return this.m_ObjectHorisontalPos;
            }
            set
            {
                this.m_ObjectHorisontalPos = value;
            }
        }

        [DisplayName("Object Vertical Pos")]
        [PropertyOrder(60)]
        public ushort ObjectVerticalPos
        {
            get
            {
                return this.m_ObjectVerticalPos;
            }
            set
            {
                this.m_ObjectVerticalPos = value;
            }
        }

        [PropertyOrder(70)]
        [DisplayName("Cropping Horisontal Position")]
        public ushort CroppingHorisontalPos
        {
            get
            {
                return m_CroppingHorisontalPos;
            }
            set
            {
                m_CroppingHorisontalPos = value;
            }
        }

        [PropertyOrder(80)]
        [DisplayName("Cropping Vertical Position")]
        public ushort CroppingVerticalPos
        {
            get
            {
                return this.m_CroppingVerticalPos;
            }
            set
            {
                this.m_CroppingVerticalPos = value;
            }
        }

        [PropertyOrder(90)]
        [DisplayName("Cropping Width")]
        public ushort CroppingWidth
        {
            get
            {
                return this.m_CroppingWidth;
            }
            set
            {
                this.m_CroppingWidth = value;
            }
        }

        [DisplayName("Cropping Height")]
        [PropertyOrder(100)]
        public ushort CroppingHeight
        {
            get
            {
                return this.m_CroppingHeight;
            }
            set
            {
                this.m_CroppingHeight = value;
            }
        }

        [Browsable(false)]
        [PropertyOrder(110)]
        public bool Locked
        {
            get
            {
                return m_Locked;
            }
            set
            {
                m_Locked = value;
            }
        }

        /// <summary>
        /// Needs treeNode to sit five levels below the node whose Tag is the Ies; the node four
        /// levels up holds the Tag that is compared with each display set's Interactive. Returns
        /// null when there is no tree node, when no display set matches, or when ObjectIdRef is
        /// 65535 (ushort.MaxValue), which is never looked up.
        /// </summary>
        ObjectSegment GetObjectRef()
        {
            if (treeNode == null)
                return null;
            Ies ies = (Ies)treeNode.Parent.Parent.Parent.Parent.Parent.Tag;
            IesDisplaySet ids = null;
            foreach (IesDisplaySet ids2 in ies.DisplaySets)
                if (ids2.Interactive == treeNode.Parent.Parent.Parent.Parent.Tag)
                {
                    ids = ids2; break;
                }
            if (ids == null)
            {
                return null;
            }
            else
            {
                ObjectSegment os = null;
                if (ObjectIdRef != ushort.MaxValue)
                    os = ies.GetObjectByID(ids, ObjectIdRef);
                return os;
            }


        }

        /// <summary>
        /// Recomputed by a full tree walk on every read and -1 when the object cannot be resolved;
        /// being get-only, it is not written to the XML copy.
        /// </summary>
        [DisplayName("Object Width")]
        [PropertyOrder(120)]
        public int ObjectWidth
        {
            get
            {
                ObjectSegment os = GetObjectRef();
                return os == null ? -1 : os.Width;
            }
        }

        [DisplayName("Object Height")]
        [PropertyOrder(130)]
        public int ObjectHeight
        {
            get
            {
                ObjectSegment os = GetObjectRef();
                return os == null ? -1 : os.Height;
            }
        }

        /// <summary>
        /// Empty rectangle when the size cannot be resolved. The position always comes from
        /// ObjectHorisontalPos and ObjectVerticalPos; only the size depends on cropping. A 200×100
        /// object at (50,60) gives (50,60,200,100), and the same object cropped to 80×40 gives
        /// (50,60,80,40).
        /// </summary>
        [Browsable(false)]
        public Rectangle Rect
        {
            get
            {
                if (ObjectWidth == -1 || ObjectHeight == -1)
                    return new Rectangle();
                if (ObjectCroppedFlag == false)
                    return new Rectangle(ObjectHorisontalPos, ObjectVerticalPos, ObjectWidth, ObjectHeight);
                else
                    return new Rectangle(ObjectHorisontalPos, ObjectVerticalPos, CroppingWidth, CroppingHeight);
            }
        }
    }
}
