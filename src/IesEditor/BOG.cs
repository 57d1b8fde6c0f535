/*
 * Models a button group. Demux fills it from a bit stream: a 16-bit default button reference, then
 * an 8-bit count, then that many buttons. The tree and property grid then edit the resulting
 * Buttons array. Add, Insert, Delete and Paste all work by resizing and shifting m_Buttons, so the
 * array order is the child order shown under the group's tree node. Copy and paste of a whole
 * group go through one static XmlSerializer. Pasting a single button is routed through the first
 * existing button.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using Muxer.Design.Editors;
using muxer = Muxer.ObjectEditorAttributes;

namespace IesEditor
{
	[TypeConverter(typeof(muxer.PropertySorter))]
	public class BOG: muxer.FilterablePropertyBase, ITreeNode
	{
		/// <summary>
		/// 0xFFFF is the starting value until the stream or the grid sets one, and
		/// Page.IsButtonRefCorrect accepts 0xFFFF without needing a matching button.
		/// </summary>
		private ushort m_default_valid_button_id_ref = 0xFFFF;
		public BOG Demux(BitReader br)
		{
			Default_valid_button_id_ref = (ushort) br.GetBits(16);
			int num_of_buttons = (int) br.GetBits(8);
			// The array is resized to the count just read rather than appended to, so demuxing
			// again replaces any earlier buttons. The count is 8 bits, so 0 to 255.
			Array.Resize<Button>(ref m_Buttons, num_of_buttons);
			for (int i=0; i<num_of_buttons; i++)
			{
				Buttons[i] = new Button().Demux(br);
				Buttons[i].Caption = "Button#" + (i+1);
				// The default button gets 1000, which is above every other button, because the
				// others get num_of_buttons - i and that is at most 255. With three buttons and
				// the second one as default, the orders are 3, 1000, 1.
				if (Buttons[i].Button_id == Default_valid_button_id_ref)
				{
					Buttons[i].ZOrder = 1000;
				}
				else
				{
					Buttons[i].ZOrder = num_of_buttons - i;
				}
			}
			return this;
		}
		#region ITreeNode Members
		[Browsable(false)]
		public TreeNodeClass[] ChildNodes
		{
			get
			{
				// Returns null, not an empty array, when the group has no buttons.
				if (Buttons == null || Buttons.Length==0) return null;
				TreeNodeClass[] childs = new TreeNodeClass[Buttons.Length];
				for (int i=0; i<Buttons.Length; i++)
				{
					childs[i] = new TreeNodeClass(Buttons[i].Caption, 4, Buttons[i], null);
				}
				return childs;
			}
		}
		public AddItem[] AddList()
		{
			AddItem[] childs = new AddItem[1];
			childs[0] = new AddItem("Button", 4);
			return childs;
		}
		public override int Add(int index)
		{
			// AddList offers only one item, at index 0, so any other index is refused with -1.
			if (index != 0) return -1;
			if (m_Buttons.Length >= 32) throw new Exception("BOG can not contain more then 32 Buttons.");
			Array.Resize<Button>(ref m_Buttons, m_Buttons.Length + 1);
			m_Buttons[m_Buttons.Length-1] = new Button();
			// Each existing caption is passed to TestNextId together with the running id by
			// reference, and whatever value id holds afterwards becomes the new button's number.
			int id=1;
			for (int i=0; i<m_Buttons.Length - 1; i++)
			{
				TestNextId(m_Buttons[i].Caption, "Button#", ref id);
			}
			m_Buttons[m_Buttons.Length-1].Caption = "Button#" + id;

			return m_Buttons.Length-1;
		}
		public override int Insert(TreeNode node, int index)
		{
			if (node.Tag == null || !(node.Tag is Button)) return -1;
			// index may equal the current length, which appends the button at the end.
			if (index < 0 || index > m_Buttons.Length ) return -1;
			if (m_Buttons.Length >= 32) throw new Exception("BOG can not contain more then 32 Buttons.");
			Array.Resize<Button>(ref m_Buttons, m_Buttons.Length + 1);
			// Moves elements from the end down to index so that none is overwritten before it is
			// moved. The tree children are then changed at the same index, which keeps the array
			// and the tree aligned.
			for ( int i=m_Buttons.Length-1;i>index;i--)
			{
				m_Buttons[i] = m_Buttons[i-1];
			}
			m_Buttons[index] = (Button) node.Tag;
			treeNode.Nodes.Insert(index,node);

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
		public bool Delete(object child)
		{
			int index = Array.IndexOf(m_Buttons, child);
			if (index > -1)
			{
				for (int i=index+1; i<m_Buttons.Length; i++)
				{
					m_Buttons[i-1] = m_Buttons[i];
				}
				Array.Resize<Button>(ref m_Buttons, m_Buttons.Length - 1);
				return true;
			}
			return false;
		}

		// Copy paste support //
		[Browsable(false)]
		public bool CanCopy
		{
			get
			{
				return true;
			}
		}
		public string CopyText()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			settings.Encoding = new UnicodeEncoding();
			StringBuilder sb = new StringBuilder();
			XmlWriter w = XmlWriter.Create(sb, settings);
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add(string.Empty, string.Empty);
			xmlSerializer.Serialize(w, this, ns);
			w.Close();
			return sb.ToString();
		}
		public bool CanPaste(string text)
		{
			XmlReader r = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(text)));
			try
			{
				return xmlSerializer.CanDeserialize(r);
			}
			catch
			{
				return false;
			}
		}
		public int Paste(string xml)
		{
			// Pasting a button needs at least one button already in the group, because the format
			// check goes through the first button's CanPaste. The return value is the new button's
			// array index.
			if (m_Buttons.Length > 0 && m_Buttons[0].CanPaste(xml))
			{
				if (m_Buttons.Length >= 32) throw new Exception("BOG can not contain more then 32 Buttons.");
				Button pasted = Button.PasteNew(xml);
				if (pasted == null) return -1;
				Array.Resize<Button>(ref m_Buttons, m_Buttons.Length + 1);
				m_Buttons[m_Buttons.Length-1] = pasted;
				// Whatever id holds after the TestNextPasteId scan is appended to the pasted
				// caption in parentheses. With id left at 2, a pasted Button#1 becomes
				// Button#1(2).
				int id=2;
				for (int i=0; i<m_Buttons.Length-1; i++)
					TestNextPasteId(m_Buttons[i].Caption, m_Buttons[m_Buttons.Length-1].Caption +"(", ref id);
				m_Buttons[m_Buttons.Length-1].Caption = m_Buttons[m_Buttons.Length-1].Caption +"(" + id + ")";

				return m_Buttons.Length-1;
			}
			return -1;
		}
		static XmlSerializer xmlSerializer = new XmlSerializer(typeof(BOG));
		public static BOG PasteNew(string xml)
		{
			XmlReader r = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
			try
			{
				return (BOG) xmlSerializer.Deserialize(r);
			}
			catch
			{
				// Any deserialization error is turned into null instead of an exception.
				return null;
			}
		}
		#endregion
		#region Properties
		[TypeConverter(typeof(ButtonTypeConverter))]
		[Editor(typeof(ButtonEditor), typeof(UITypeEditor))]
		[muxer.PropertyOrder(10)]
		[DisplayName("Default Valid Button Id Ref")]
		public UInt16 Default_valid_button_id_ref
		{
			get { return m_default_valid_button_id_ref; }
			set { m_default_valid_button_id_ref = value; }
		}

		private Button[] m_Buttons = new Button[0];
		[Browsable(false)]
		[muxer.PropertyOrder(20)]
		public Button[] Buttons
		{
			get { return m_Buttons; }
			set { m_Buttons = value; }
		}
		#endregion
	}
}
