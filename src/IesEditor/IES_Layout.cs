/*
 * Models parts of a menu page as editable objects: window rectangles, a container of windows and
 * effects, raw three-word commands, and buttons. The Demux method of each of these four types
 * reads its fields from a BitReader in stream order and returns the same instance. This lets a
 * parent such as PageEffects read a count and then call each child's Demux in turn. WindowDesc and
 * Button write themselves as tab-indented XML through one static XmlSerializer per type for
 * copying, and build a new instance from XML for pasting. PageEffects adds, inserts, pastes and
 * deletes children, and every index it returns lists windows first, then effects. Button finds its
 * size by walking up its tree node to the enclosing display set and looking up the first state
 * object it refers to.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Muxer.ObjectEditorAttributes;
using Muxer.Design.Editors;

namespace IesEditor
{
    /// <summary>
    /// Window rectangle of a page effect: an 8-bit id and four 16-bit values read straight from the
    /// stream. In the tree it is a leaf that can be copied and pasted as XML.
    /// </summary>
    [TypeConverter(typeof(Muxer.ObjectEditorAttributes.PropertySorter))]
    public class WindowDesc : Muxer.ObjectEditorAttributes.FilterablePropertyBase, ITreeNode
    {
        byte m_id;
        ushort m_horisontal_position, m_vertical_position, m_width, m_height;

        #region Serializer
        /// <summary>
        /// Built once per class and shared by CopyText, CanPaste and PasteNew, so all three agree
        /// on the same element and attribute names.
        /// </summary>
        static XmlSerializer xmlSerializer = new XmlSerializer(typeof(WindowDesc));
        #endregion


        /// <summary>
        /// Reads 72 bits in fixed order: the 8-bit id, then horizontal position, vertical position,
        /// width and height at 16 bits each. The reader must already sit at the start of the window
        /// record. Returning this lets a caller write new WindowDesc().Demux(br) in one expression.
        /// </summary>
        public WindowDesc Demux(BitReader br)
        {
            Id = (byte)br.GetBits(8);
            Horisontal_position = (ushort)br.GetBits(16);
            Vertical_position = (ushort)br.GetBits(16);
            Width = (ushort)br.GetBits(16);
            Height = (ushort)br.GetBits(16);

            return this;
        }

        #region ITreeNode Members

        /// <summary>
        /// A window has no children, so the tree shows it as a leaf and AddList offers nothing to
        /// add.
        /// </summary>
        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            get { return null; }
        }

        public AddItem[] AddList()
        {
            return null;
        }

        /// <summary>
        /// The parent may remove the window itself; Delete below returns false because a window
        /// holds no child to remove.
        /// </summary>
        [Browsable(false)]
        public bool CanDelete
        {
            get { return true; }
        }

        public bool Delete(object child)
        {
            return false;
        }

        [Browsable(false)]
        public bool CanCopy
        {
            get { return true; }
        }

        /// <summary>
        /// Serializes this window with tab indentation and an empty namespace mapping, so the root
        /// element carries no xmlns declarations. Each field appears as an attribute named after
        /// its property, such as Id or Width.
        /// </summary>
        public string CopyText()
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "\t";
            xmlWriterSettings.Encoding = new UnicodeEncoding();
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(sb, xmlWriterSettings);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            xmlSerializer.Serialize(xmlWriter, this, ns);
            // Closing flushes the writer into the StringBuilder; reading sb before this step could
            // return incomplete XML.
            xmlWriter.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Turns the text into UTF-16 bytes, the same encoding CopyText names, and asks the
        /// serializer whether the root element is one it reads. Malformed XML makes the reader
        /// throw, and that is reported as false instead of an exception.
        /// </summary>
        public bool CanPaste(string text)
        {
            XmlTextReader xmlReader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(text)));
            // With no resolver, external resources named in pasted text, such as a DTD, are not
            // fetched while reading.
            xmlReader.XmlResolver = null;
            try
            {
                return xmlSerializer.CanDeserialize(xmlReader);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing can be pasted into a window, so -1 tells the caller that no child was added.
        /// </summary>
        public int Paste(string xml)
        {
            return -1;
        }

        /// <summary>
        /// Builds a new window from XML. Any failure, from bad syntax to a wrong root element,
        /// yields null instead of an exception, so callers must check the result.
        /// </summary>
        public static WindowDesc PasteNew(string xml)
        {
            XmlTextReader xmlReader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
            xmlReader.XmlResolver = null;
            try
            {
                return (WindowDesc)xmlSerializer.Deserialize(xmlReader);
            }
            catch
            {
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Gives the base class the id settings for windows: level 0, property Id, values up to 255
        /// (the full byte range), and no further properties to update with it.
        /// </summary>
        protected override bool ParametersForNextId(out byte Level, out string PropertyName, out long MaxValue, out string[] SetTooPropertyNames)
        {
            Level = 0;
            PropertyName = "Id";
            MaxValue = 255;
            SetTooPropertyNames = null;
            return true;
        }

        #region Properties

        [PropertyOrder(10)]
        [XmlAttribute, DisplayName("ID")]
        public byte Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        [PropertyOrder(20)]
        [XmlAttribute, DisplayName("Horisontal Position")]
        public ushort Horisontal_position
        {
            get { return m_horisontal_position; }
            set { m_horisontal_position = value; }
        }


        [PropertyOrder(30)]
        [XmlAttribute, DisplayName("Vertical Position")]
        public ushort Vertical_position
        {
            get { return m_vertical_position; }
            set { m_vertical_position = value; }

        }

        [PropertyOrder(40)]
        [XmlAttribute, DisplayName("Width")]
        public ushort Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        [PropertyOrder(50)]
        [XmlAttribute, DisplayName("Height")]
        public ushort Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        [Browsable(false)]
        public Rectangle Rect
        {
            // The ushort values widen to int, so the rectangle cannot overflow; for example,
            // position 100,50 with size 200x40 gives a right edge of 300 and a bottom edge of 90.
            get { return new Rectangle(Horisontal_position,Vertical_position,Width,Height); }
        }

        #endregion
    }

    /// <summary>
    /// Holds the windows and effects of one page effect, read from the stream as two counted lists.
    /// In the tree the windows come first, then the effects, and every index it returns or accepts
    /// uses that combined order.
    /// </summary>
    [TypeConverter(typeof(Muxer.ObjectEditorAttributes.PropertySorter))]
    public class PageEffects : Muxer.ObjectEditorAttributes.FilterablePropertyBase, ITreeNode
    {
        /// <summary>
        /// Both arrays start empty, not null, so Add, Insert and Paste can read Length before
        /// anything has been demuxed.
        /// </summary>
        private WindowDesc[] m_Windows = new WindowDesc[0];
        private Effect[] m_Effects = new Effect[0];

        /// <summary>
        /// Reads an 8-bit window count and that many window records, then an 8-bit effect count and
        /// the effects. The window list must be read completely before the effect count. The
        /// captions number from 1 so they match the labels ChildNodes builds.
        /// </summary>
        public PageEffects Demux(BitReader br)
        {

            int numberOfWindows = (byte)br.GetBits(8);
            // Array.Resize keeps the array object in this field at the new length; every slot is
            // then overwritten by the loop below.
            Array.Resize(ref m_Windows, numberOfWindows);
            for (int i = 0; i < numberOfWindows; i++)
            {
                Windows[i] = new WindowDesc().Demux(br);
                Windows[i].Caption = "Window#" + (i + 1).ToString();
            }

            int numberOfEffects = (byte)br.GetBits(8);
            Array.Resize(ref m_Effects, numberOfEffects);
            for (int i = 0; i < numberOfEffects; i++)
            {
                Effects[i] = new Effect().Demux(br);
                Effects[i].Caption = "Effect#" + (i + 1).ToString();
            }

            return this;
        }

        #region ITreeNode Members

        /// <summary>
        /// Overridden only to hide the caption from the property grid; reads and writes still go to
        /// the base class.
        /// </summary>
        [Browsable(false)]
        public override string Caption
        {
            get { return base.Caption; }
            set { base.Caption = value; }
        }

        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            // Returns null when both lists are empty, so the node shows as a leaf.
            get
            {
                if ((Windows == null || Windows.Length == 0) &&
                    (Effects == null || Effects.Length == 0))
                    return null;

                // For example, 2 windows and 3 effects give 5 nodes: windows at 0 and 1, effects
                // at 2 to 4. Windows pass null as the last constructor argument, while effects
                // pass themselves.
                TreeNodeClass[] n = new TreeNodeClass[Windows.Length + Effects.Length];
                for (int i = 0; i < Windows.Length; i++)
                    n[i] = new TreeNodeClass("Window#" + (i + 1).ToString(),
                        (int)Muxer.IconIndices.NodeWindowDesc,
                        Windows[i], null);
                for (int i = 0; i < Effects.Length; i++)
                    n[i + Windows.Length] = new TreeNodeClass("Effect#" + (i + 1).ToString(),
                        (int)Muxer.IconIndices.NodeEffect,
                        Effects[i], Effects[i]);
                return n;
            }
        }

        /// <summary>
        /// The order of this list is what Add relies on: index 0 adds a window and index 1 adds an
        /// effect.
        /// </summary>
        public AddItem[] AddList()
        {
            AddItem[] AddItems = new AddItem[2];
            AddItems[0] = new AddItem("Window", (int)Muxer.IconIndices.NodeWindowDesc);
            AddItems[1] = new AddItem("Effect", (int)Muxer.IconIndices.NodeEffect);
            return AddItems;
        }

        /// <summary>
        /// Appends a new default child of the kind chosen from AddList and returns its position in
        /// the combined tree order, or -1 for an unknown index. Going past the limit of 2 windows
        /// or 128 effects throws instead of adding.
        /// </summary>
        public override int Add(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        if (m_Windows.Length >= 2)
                            throw new Exception("Effects can not contain more then two Windows.");

                        Array.Resize<WindowDesc>(ref m_Windows, m_Windows.Length + 1);
                        m_Windows[m_Windows.Length - 1] = new WindowDesc();
                        // TestNextId, from the base class, checks each existing caption against
                        // the prefix and updates windowIndex, so the new window is numbered from
                        // the captions already in use.
                        int windowIndex = 1;
                        for (int i = 0; i < m_Windows.Length - 1; i++)
                            TestNextId(m_Windows[i].Caption, "Window#", ref windowIndex);
                        m_Windows[m_Windows.Length - 1].Caption = "Window#" + windowIndex;
                        return m_Windows.Length - 1;
                    }
                case 1:
                    {
                        if (m_Effects.Length >= 128)
                            throw new Exception("Effects can not contain more then 128 Effects.");

                        Array.Resize<Effect>(ref m_Effects, m_Effects.Length + 1);
                        m_Effects[m_Effects.Length - 1] = new Effect();
                        int effectIndex = 1;
                        for (int i = 0; i < m_Effects.Length - 1; i++)
                            TestNextId(m_Effects[i].Caption, "Effect#", ref effectIndex);
                        m_Effects[m_Effects.Length - 1].Caption = "Effect#" + effectIndex;
                        // The new effect sits after all windows. For example, with 2 windows and 3
                        // effects, adding one makes 4 effects and returns 2 + 4 - 1 = 5.
                        return m_Windows.Length + m_Effects.Length - 1;
                    }
            }

            return -1;
        }

        /// <summary>
        /// Places an existing tree node at a combined index, in both the data array and the tree.
        /// The node's Tag decides which list it joins; an untagged node or any other Tag type
        /// returns -1.
        /// </summary>
        public override int Insert(TreeNode node, int index)
        {
            //check node type
            if (node.Tag == null)
                return -1;

            if (node.Tag is WindowDesc)
            {
                //check insert index
                if (index < 0 || index > m_Windows.Length)
                    return -1;

                // The range check runs before the limit check, so a bad index returns -1 even when
                // the window list is already full.
                if (m_Windows.Length >= 2)
                    throw new Exception("Effects can not contain more then two Windows.");

                //resize buffer
                Array.Resize<WindowDesc>(ref m_Windows, m_Windows.Length + 1);

                //move data
                for (int i = m_Windows.Length - 1; i > index; i--)
                    m_Windows[i] = m_Windows[i - 1];

                //insert node
                m_Windows[index] = (WindowDesc)node.Tag;
                // treeNode comes from the base class. The node goes to the same index in the tree,
                // which keeps the displayed order equal to the array order.
                treeNode.Nodes.Insert(index, node);

                //return postion
                return index;
            }
            else if (node.Tag is Effect)
            {
                //check insert index
                index -= m_Windows.Length;
                // index arrives in combined order, so the window count is subtracted first; for
                // example, with 2 windows, tree index 3 becomes effect slot 1. A value equal to
                // the effect count appends at the end.
                if (index < 0 || index > m_Effects.Length)
                    return -1;

                if (m_Effects.Length >= 128)
                    throw new Exception("Effects can not contain more then 128 Effects.");

                //resize buffer
                Array.Resize<Effect>(ref m_Effects, m_Effects.Length + 1);

                //move data
                for (int i = m_Effects.Length - 1; i > index; i--)
                    m_Effects[i] = m_Effects[i - 1];

                //insert node
                m_Effects[index] = (Effect)node.Tag;
                // The window count is added back, so the tree node lands after all windows.
                treeNode.Nodes.Insert(index + m_Windows.Length, node);

                //return postion
                return index + m_Windows.Length;
            }

            return -1;
        }

        /// <summary>
        /// Pastes copied XML as a new child. The text is first tested against the first existing
        /// window, then against the first existing effect, so a kind with no items yet cannot
        /// receive a paste. Text that matches neither returns -1.
        /// </summary>
        public int Paste(string xml)
        {
            if (m_Windows.Length > 0 && m_Windows[0].CanPaste(xml))
            {
                if (m_Windows.Length >= 2)
                    throw new Exception("Effects can not contain more then two Windows.");

                WindowDesc pasted = WindowDesc.PasteNew(xml);
                if (pasted == null) return -1;
                Array.Resize<WindowDesc>(ref m_Windows, m_Windows.Length + 1);
                m_Windows[m_Windows.Length - 1] = pasted;

                // Copy numbering starts at 2. TestNextPasteId, from the base class, updates index
                // from the captions that start with the pasted caption plus "(", so pasting
                // Window#1 gives a caption such as Window#1(2).
                int index = 2;
                for (int i = 0; i < m_Windows.Length - 1; i++)
                    TestNextPasteId(m_Windows[i].Caption, m_Windows[m_Windows.Length - 1].Caption + "(", ref index);
                m_Windows[m_Windows.Length - 1].Caption = m_Windows[m_Windows.Length - 1].Caption + "(" + index + ")";

                // The pasted window is the last window, which is also its tree index.
                return m_Windows.Length - 1;
            }
            else if (m_Effects.Length > 0 && m_Effects[0].CanPaste(xml))
            {
                if (m_Effects.Length >= 128)
                    throw new Exception("Effects can not contain more then 128 Effects.");
                Effect pasted = Effect.PasteNew(xml);
                if (pasted == null) return -1;
                Array.Resize<Effect>(ref m_Effects, m_Effects.Length + 1);
                m_Effects[m_Effects.Length - 1] = pasted;

                int index = 2;
                for (int i = 0; i < m_Effects.Length - 1; i++)
                    TestNextPasteId(m_Effects[i].Caption, m_Effects[m_Effects.Length - 1].Caption + "(", ref index);
                m_Effects[m_Effects.Length - 1].Caption = m_Effects[m_Effects.Length - 1].Caption + "(" + index + ")";

                // Effects follow the windows, so the combined index adds the window count.
                return m_Windows.Length + m_Effects.Length - 1;
            }

            return -1;
        }


        /// <summary>
        /// The container itself cannot be deleted or copied; only its children change, through
        /// Delete, Add, Insert and Paste.
        /// </summary>
        [Browsable(false)]
        public bool CanDelete
        {
            get { return false; }
        }

        /// <summary>
        /// Removes child from whichever list holds it, checking windows first. Later items shift
        /// down one slot and the array shrinks by one. Returns false when neither list contains
        /// child, leaving both lists unchanged.
        /// </summary>
        public bool Delete(object child)
        {
            // Array.IndexOf compares with Equals, so the match depends on how the child types
            // define equality.
            int windowIndex = Array.IndexOf<object>(m_Windows, child);
            if (windowIndex > -1)
            {
                for (int i = windowIndex + 1; i < m_Windows.Length; i++)
                    m_Windows[i - 1] = m_Windows[i];
                Array.Resize<WindowDesc>(ref m_Windows, m_Windows.Length - 1);
                return true;
            }
            else
            {
                int effectIndex = Array.IndexOf<object>(m_Effects, child);
                if (effectIndex > -1)
                {
                    for (int i = effectIndex + 1; i < m_Effects.Length; i++)
                        m_Effects[i - 1] = m_Effects[i];
                    Array.Resize<Effect>(ref m_Effects, m_Effects.Length - 1);
                    return true;
                }
                return false;
            }
        }

        [Browsable(false)]
        public bool CanCopy
        {
            get { return false; }
        }

        /// <summary>
        /// There is nothing to copy; together with CanPaste returning false, this keeps the
        /// container out of clipboard operations as a single item.
        /// </summary>
        public string CopyText()
        {
            return "";
        }

        public bool CanPaste(string text)
        {
            return false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hidden from the grid because windows and effects appear as child nodes. Assigning a new
        /// array replaces the list that Add, Insert, Paste and Delete work on.
        /// </summary>
        [PropertyOrder(10)]
        [Browsable(false)]
        public WindowDesc[] Windows
        {
            get { return m_Windows; }
            set { m_Windows = value; }
        }

        [PropertyOrder(20)]
        [Browsable(false)]
        public Effect[] Effects
        {
            get { return m_Effects; }
            set { m_Effects = value; }
        }

        #endregion

    }

    /// <summary>
    /// One navigation command held as three 32-bit words. In XML the words are written as the
    /// attributes code, destination and source.
    /// </summary>
    [TypeConverter(typeof(Muxer.ObjectEditorAttributes.PropertySorter))]
    public class Command : Muxer.ObjectEditorAttributes.FilterablePropertyBase
    {
        uint m_operation_code, m_destination_operand, m_source_operand;

        /// <summary>
        /// Reads 96 bits in order: operation code, destination operand, source operand.
        /// Button.Demux reads its commands back to back this way.
        /// </summary>
        public Command Demux(BitReader br)
        {
            operation_code = (uint)br.GetBits(32);
            destination_operand = (uint)br.GetBits(32);
            source_operand = (uint)br.GetBits(32);

            return this;
        }

        [PropertyOrder(10)]
        [XmlAttribute("code")]
        public uint operation_code
        {
            get { return m_operation_code; }
            set { m_operation_code = value; }
        }

        [PropertyOrder(20)]
        [XmlAttribute("destination")]
        public uint destination_operand
        {
            get { return m_destination_operand; }
            set { m_destination_operand = value; }
        }

        [PropertyOrder(30)]
        [XmlAttribute("source")]
        public uint source_operand
        {
            get { return m_source_operand; }
            set { m_source_operand = value; }
        }
    }

    /// <summary>
    /// A menu button: its id, position, four neighbours, the objects and sounds for its normal,
    /// selected and activated states, and its command list. In the tree it is a copyable leaf, and
    /// it reports its size from the objects it references.
    /// </summary>
    [TypeConverter(typeof(Muxer.ObjectEditorAttributes.PropertySorter))]
    public class Button : Muxer.ObjectEditorAttributes.FilterablePropertyBase, ITreeNode
    {
        /// <summary>
        /// A new button starts with these values at 0xffff or 0xff. GetObjectForWidthHeight skips
        /// any start object reference that still holds 0xffff.
        /// </summary>
        ushort m_button_numeric_select_value = 0xffff;
        ushort m_normal_start_object_id_ref = 0xffff,
            m_normal_end_object_id_ref = 0xffff;
        byte m_selected_state_sound_id_ref = 0xff;
        ushort m_selected_start_object_id_ref = 0xffff,
            m_selected_end_object_id_ref = 0xffff;
        byte m_activated_state_sound_id_ref = 0xff;
        ushort m_activated_start_object_id_ref = 0xffff,
            m_activated_end_object_id_ref = 0xffff;

        /// <summary>
        /// These start at zero and false for a button created in the editor.
        /// </summary>
        ushort m_button_id;
        bool m_auto_action_flag;
        ushort m_button_horisontal_position, m_button_vertical_position;
        ushort m_upper_button_id_ref, m_lower_button_id_ref,
            m_left_button_id_ref, m_right_button_id_ref;
        bool m_normal_repeat_flag, m_selected_repeat_flag;        
        Command[] m_Commands = new Command[0];
        #region Serializer
        static XmlSerializer xmlSerializer = new XmlSerializer(typeof(Button));
        #endregion

        /// <summary>
        /// Reads the button record in stream order. Each 1-bit flag is followed by 7 bits that are
        /// read and discarded, so the flag and its padding fill one byte together. Object
        /// references come as start and end pairs for each state, and the selected and activated
        /// states also carry an 8-bit sound id.
        /// </summary>
        public Button Demux(BitReader br)
        {
            Button_id = (ushort)br.GetBits(16);
            Button_numeric_select_value  = (ushort)br.GetBits(16);
            Auto_action_flag = 1 == br.GetBits(1);
            br.GetBits(7); //reserved
            Button_horisontal_position  = (ushort)br.GetBits(16);
            Button_vertical_position  = (ushort)br.GetBits(16);
            Upper_button_id_ref  = (ushort)br.GetBits(16);
            Lower_button_id_ref  = (ushort)br.GetBits(16);
            Left_button_id_ref = (ushort)br.GetBits(16);
            Right_button_id_ref  = (ushort)br.GetBits(16);
            Normal_start_object_id_ref  = (ushort)br.GetBits(16);
            Normal_end_object_id_ref = (ushort)br.GetBits(16);
            Normal_repeat_flag = 1 == br.GetBits(1);
            br.GetBits(7);//reserved
            Selected_state_sound_id_ref = (byte)br.GetBits(8);
            Selected_start_object_id_ref = (ushort)br.GetBits(16);
            Selected_end_object_id_ref = (ushort)br.GetBits(16);
            Selected_repeat_flag = 1 == br.GetBits(1);
            br.GetBits(7);//reservd
            Activated_state_sound_id_ref = (byte)br.GetBits(8);
            Activated_start_object_id_ref = (ushort)br.GetBits(16);
            Activated_end_object_id_ref = (ushort)br.GetBits(16);

            //Read whole commandlist into buffer
            int numberOfCommands = (ushort)br.GetBits(16);
            // The 16-bit count allows up to 65535 commands of 12 bytes each.
            Array.Resize(ref m_Commands, numberOfCommands);
            for (int i = 0; i < numberOfCommands; i++)
                Commands[i] = new Command().Demux(br);

            //Demux into HDMV ASM code
            List<uint> commandBuffer = new List<uint>();
            foreach (Command cmd in Commands)
            {
                commandBuffer.Add(cmd.operation_code);
                commandBuffer.Add(cmd.destination_operand);
                commandBuffer.Add(cmd.source_operand);
            }
            // The text result replaces CommandsCode, while Commands keeps the raw words alongside
            // it.
            CommandsCode = Muxer.BdcCompiler.HDMVDecompiler.Decompile(commandBuffer.ToArray());

            //done
            return this;
        }

        #region ITreeNode Members

        /// <summary>
        /// A button has no children, so the tree shows it as a leaf.
        /// </summary>
        [Browsable(false)]
        public TreeNodeClass[] ChildNodes
        {
            get { return null; }
        }

        public AddItem[] AddList()
        {
            return null;
        }

        /// <summary>
        /// The parent may remove the button; Delete returns false because a button holds no child.
        /// </summary>
        [Browsable(false)]
        public bool CanDelete
        {
            get { return true; }
        }

        public bool Delete(object child)
        {
            return false;
        }

        [Browsable(false)]
        public bool CanCopy
        {
            get { return true; }
        }

        /// <summary>
        /// Uses the same XML layout as WindowDesc.CopyText. Button properties have no XmlAttribute,
        /// so they are written as child elements. Width and Height have no setter, so XmlSerializer
        /// leaves them out, while Commands, CommandsCode and the hidden editor state are written.
        /// </summary>
        public string CopyText()
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "\t";
            xmlWriterSettings.Encoding = new UnicodeEncoding();
            StringBuilder sb = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(sb, xmlWriterSettings);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            xmlSerializer.Serialize(xmlWriter, this, ns);
            xmlWriter.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Accepts text only when its root element is the one this serializer writes for Button;
        /// any reader error counts as false.
        /// </summary>
        public bool CanPaste(string text)
        {
            XmlTextReader xmlReader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(text)));
            xmlReader.XmlResolver = null;
            try
            {
                return xmlSerializer.CanDeserialize(xmlReader);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing can be pasted into a button, so -1 means no child was added.
        /// </summary>
        public int Paste(string xml)
        {
            return -1;
        }

        /// <summary>
        /// Builds a new button from XML, or returns null on any failure; callers must check the
        /// result.
        /// </summary>
        public static Button PasteNew(string xml)
        {
            XmlTextReader xmlReader = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
            xmlReader.XmlResolver = null;
            try
            {
                return (Button)xmlSerializer.Deserialize(xmlReader);
            }
            catch
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Id settings for buttons: level 1, property Button_id, values up to 65535 (the full
        /// ushort range). Unlike WindowDesc, it also names the four neighbour references, which are
        /// passed to the base class together with the id.
        /// </summary>
        protected override bool ParametersForNextId(out byte Level, out string PropertyName, out long MaxValue, out string[] SetTooPropertyNames)
        {
            Level = 1;
            PropertyName = "Button_id";
            MaxValue = 65535;
            SetTooPropertyNames = new string[] { "Upper_button_id_ref","Lower_button_id_ref","Left_button_id_ref","Right_button_id_ref" };
            return true;
        }

        #region Properties

        [PropertyOrder(10), DisplayName("ID")]
        public ushort Button_id
        {
            get { return m_button_id; }
            set { m_button_id = value; }
        }

        [PropertyOrder(20)]
        [DisplayName("Button Numeric Select Value")]
        public ushort Button_numeric_select_value
        {
            get { return m_button_numeric_select_value; }
            set { m_button_numeric_select_value = value; }
        }

        [PropertyOrder(30)]
        [DisplayName("Auto Action Flag")]
        public bool Auto_action_flag
        {
            get { return m_auto_action_flag; }
            set { m_auto_action_flag = value; }
        }

        [PropertyOrder(40)]
        [DisplayName("Horisontal Position")]
        public ushort Button_horisontal_position
        {
            get { return m_button_horisontal_position; }
            set { m_button_horisontal_position = value; }
        }

        [PropertyOrder(50)]
        [DisplayName("Vertical Position")]
        public ushort Button_vertical_position
        {
            get { return m_button_vertical_position; }
            set { m_button_vertical_position = value; }
        }

        /// <summary>
        /// Each neighbour reference uses ButtonEditor and ButtonTypeConverter in the property grid
        /// instead of a plain number field.
        /// </summary>
        [PropertyOrder(60)]
        [Editor(typeof(ButtonEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ButtonTypeConverter))]
        [DisplayName("Upper Button Id Ref")]
        public ushort Upper_button_id_ref
        {
            get { return m_upper_button_id_ref; }
            set { m_upper_button_id_ref = value; }
        }

        [PropertyOrder(70)]
        [Editor(typeof(ButtonEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ButtonTypeConverter))]
        [DisplayName("Lower Button Id Ref")]
        public ushort Lower_button_id_ref
        {
            get { return m_lower_button_id_ref; }
            set { m_lower_button_id_ref = value; }
        }

        [PropertyOrder(80)]
        [Editor(typeof(ButtonEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ButtonTypeConverter))]
        [DisplayName("Left Button Id Ref")]
        public ushort Left_button_id_ref
        {
            get { return m_left_button_id_ref; }
            set { m_left_button_id_ref = value; }
        }

        [PropertyOrder(90)]
        [Editor(typeof(ButtonEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(ButtonTypeConverter))]
        [DisplayName("Right Button Id Ref")]
        public ushort Right_button_id_ref
        {
            get { return m_right_button_id_ref; }
            set { m_right_button_id_ref = value; }
        }

        /// <summary>
        /// The object references use ObjectIDEditor in the grid. 0xffff marks a reference that
        /// GetObjectForWidthHeight skips.
        /// </summary>
        [PropertyOrder(100)]
        [Editor(typeof(ObjectIDEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Normal Start Object Id Ref")]
        public ushort Normal_start_object_id_ref
        {
            get { return m_normal_start_object_id_ref; }
            set { m_normal_start_object_id_ref = value; }
        }

        [PropertyOrder(110)]
        [Editor(typeof(ObjectIDEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Normal End Object Id Ref")]
        public ushort Normal_end_object_id_ref
        {
            get { return m_normal_end_object_id_ref; }
            set { m_normal_end_object_id_ref = value; }
        }

        [PropertyOrder(120)]
        [DisplayName("Normal Repeat Flag")]
        public bool Normal_repeat_flag
        {
            get { return m_normal_repeat_flag; }
            set { m_normal_repeat_flag = value; }
        }

        [PropertyOrder(130)]
        [DisplayName("Selected State Sound Id Ref")]
        public byte Selected_state_sound_id_ref
        {
            get { return m_selected_state_sound_id_ref; }
            set { m_selected_state_sound_id_ref = value; }
        }

        [PropertyOrder(140)]
        [Editor(typeof(ObjectIDEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Selected Start Object Id Ref")]
        public ushort Selected_start_object_id_ref
        {
            get { return m_selected_start_object_id_ref; }
            set { m_selected_start_object_id_ref = value; }
        }

        [PropertyOrder(150)]
        [Editor(typeof(ObjectIDEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Selected End Object Id Ref")]
        public ushort Selected_end_object_id_ref
        {
            get { return m_selected_end_object_id_ref; }
            set { m_selected_end_object_id_ref = value; }
        }

        [PropertyOrder(160)]
        [DisplayName("Selected Repeat Flag")]
        public bool Selected_repeat_flag
        {
            get { return m_selected_repeat_flag; }
            set { m_selected_repeat_flag = value; }
        }

        [PropertyOrder(170)]
        [DisplayName("Activated State Sound Id Ref")]
        public byte Activated_state_sound_id_ref
        {
            get { return m_activated_state_sound_id_ref; }
            set { m_activated_state_sound_id_ref = value; }
        }

        [PropertyOrder(180)]
        [Editor(typeof(ObjectIDEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Activated Start Object Id Ref")]
        public ushort Activated_start_object_id_ref
        {
            get { return m_activated_start_object_id_ref; }
            set { m_activated_start_object_id_ref = value; }
        }

        [PropertyOrder(190)]
        [Editor(typeof(ObjectIDEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Activated End Object Id Ref")]
        public ushort Activated_end_object_id_ref
        {
            get { return m_activated_end_object_id_ref; }
            set { m_activated_end_object_id_ref = value; }
        }

        /// <summary>
        /// Finds the object whose size the button reports. It takes the Ies from the tag four
        /// levels above this button's tree node, and the display set whose Interactive is, by
        /// reference, the tag three levels up. It then tries the normal, selected and activated
        /// start objects in that order. It returns the first one found, or null if no display set
        /// matches or no reference resolves.
        /// </summary>
        ObjectSegment GetObjectForWidthHeight()
        {
            // The button's node must sit at least four levels deep in the tree; otherwise one of
            // these Parent values is null and the lookup throws.
            Ies ies = (Ies)treeNode.Parent.Parent.Parent.Parent.Tag;

            //get current display set 
            IesDisplaySet currentDisplaySet = null;
            foreach (IesDisplaySet displaySet in ies.DisplaySets)
            {
                if (displaySet.Interactive == treeNode.Parent.Parent.Parent.Tag)
                {
                    currentDisplaySet = displaySet;
                    break;
                }
            }
            if (currentDisplaySet == null)
                return null;

            //get object
            ObjectSegment obj = null;
            // For example, if the normal start is 0xffff and the selected start is 5, the first
            // lookup is skipped and object 5 is returned if GetObjectByID finds it in this display
            // set.
            if (Normal_start_object_id_ref != 0xffff)
                obj = ies.GetObjectByID(currentDisplaySet, Normal_start_object_id_ref);
            if (obj != null)
                return obj;
            if (Selected_start_object_id_ref != 0xffff)
                obj = ies.GetObjectByID(currentDisplaySet, Selected_start_object_id_ref);
            if (obj != null)
                return obj;
            if (Activated_start_object_id_ref != 0xffff)
                obj = ies.GetObjectByID(currentDisplaySet, Activated_start_object_id_ref);
            return obj;
        }

        /// <summary>
        /// Computed on every read, so each grid refresh walks the tree again; -1 means no
        /// referenced object was found.
        /// </summary>
        [PropertyOrder(191)]
        public int Width
        {
            get
            {
                ObjectSegment o = GetObjectForWidthHeight();
                if (o != null)
                    return o.Width;
                else
                    return -1;
            }
        }

        /// <summary>
        /// Same lookup as Width; both read the first object that resolves, so they always describe
        /// the same object.
        /// </summary>
        [PropertyOrder(192)]
        public int Height
        {
            get
            {
                ObjectSegment o = GetObjectForWidthHeight();
                if (o != null)
                    return o.Height;
                else
                    return -1;
            }
        }

        [PropertyOrder(200)]
        [Browsable(false)]
        public Command[] Commands
        {
            get { return m_Commands; }
            set { m_Commands = value; }
        }

        string m_CommandsCode = "";
        [Browsable(false)]
        [PropertyOrder(210)]
        public string CommandsCode
        {
            get { return m_CommandsCode; }
            set { m_CommandsCode = value; }
        }

        /// <summary>
        /// Hidden editor state kept with the button. Like the other public settable properties, it
        /// is also written into copied XML.
        /// </summary>
        int m_CommandsCodeSelectionStart = 0;
        [PropertyOrder(220)]
        [Browsable(false)]
        public int CommandsCodeSelectionStart
        {
            get { return m_CommandsCodeSelectionStart; }
            set { m_CommandsCodeSelectionStart = value; }
        }

        int m_CommandsCodeSelectionLength = 0;
        [Browsable(false)]
        [PropertyOrder(230)]
        public int CommandsCodeSelectionLength
        {
            get { return m_CommandsCodeSelectionLength; }
            set { m_CommandsCodeSelectionLength = value; }
        }

        /// <summary>
        /// Hidden from the grid and 0 by default; it is kept with the button and written into
        /// copied XML.
        /// </summary>
        int m_ZOrder = 0;
        [Browsable(false)]
        [PropertyOrder(240)]
        public int ZOrder
        {
            get { return m_ZOrder; }
            set { m_ZOrder = value; }
        }

        /// <summary>
        /// Hidden from the grid and false by default; like ZOrder, it travels with the button in
        /// copied XML.
        /// </summary>
        bool m_Locked = false;
        [PropertyOrder(250)]
        [Browsable(false)]
        public bool Locked
        {
            get { return m_Locked; }
            set { m_Locked = value; }
        }
        #endregion
    }
}
