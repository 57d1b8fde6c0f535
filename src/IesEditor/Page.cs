/*
 * Models one menu page. Demux reads, in stream order, its id, version, UOP table, in and out
 * effects, frame rate code, two default button references and palette reference, then an 8-bit
 * count of button groups and the groups themselves. In the tree, a page shows three fixed children
 * (InEffects, OutEffects, UOP) before its groups, so Add, Insert and Paste shift every group index
 * by 3 between m_BOGs and tree positions. The background image is kept outside the page, in a
 * collector on the Ies object two tree levels up, and guid is the page's serialized identity.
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
using System.Drawing;
using System.Runtime.InteropServices;
using Muxer.Design.Editors;
using muxer = Muxer.ObjectEditorAttributes;

namespace IesEditor
{
	[TypeConverter(typeof(muxer.PropertySorter))]
	public class Page: muxer.FilterablePropertyBase, ITreeNode
	{
		public Page Demux(BitReader br)
		{
			// Each read consumes its bits in sequence from the shared reader, so moving or
			// dropping any of these lines misaligns every field read after it.
			Page_id = (byte) br.GetBits(8);
			Page_version_number = (byte) br.GetBits(8);
			// UOP is created first and then demuxed as a separate statement, while the effects
			// below take the object that their Demux returns.
			UOP = new UOPTable();
			UOP.Demux(br);
			InEffects = new PageEffects().Demux(br);
			OutEffects = new PageEffects().Demux(br);
			Animation_frame_rate_code = (byte) br.GetBits(8);
			Default_selected_button_id_ref = (ushort) br.GetBits(16);
			Default_activated_button_id_ref = (ushort) br.GetBits(16);
			Palette_id_ref = (byte) br.GetBits(8);
			// The count is 8 bits, which matches the 255-group limit that Add and Insert enforce.
			byte num_of_bogs = (byte) br.GetBits(8);
			Array.Resize<BOG>(ref m_BOGs, num_of_bogs);
			for (int i=0; i<num_of_bogs; i++)
			{
				BOGs[i] = new BOG().Demux(br);
				// Captions are numbered from 1 in stream order; Add continues the same BOG#
				// pattern.
				BOGs[i].Caption = "BOG#" + (i+1);
			}
			return this;
		}
		#region ITreeNode Members
		[Browsable(false)]
		public TreeNodeClass[] ChildNodes
		{
			get
			{
				// Three slots are reserved for the effect and UOP nodes ahead of the groups, and a
				// null BOGs array still yields those three.
				TreeNodeClass[] childs = new TreeNodeClass[3 + (BOGs == null?0: BOGs.Length)];
				childs[0] = new TreeNodeClass("InEffects", 1, InEffects, InEffects);
				childs[1] = new TreeNodeClass("OutEffects", 1, OutEffects, OutEffects);
				childs[2] = new TreeNodeClass("UOP", 5, UOP, null);
				if (BOGs == null) return childs;
				for (int i=0; i<BOGs.Length; i++)
				{
					childs[i+3] = new TreeNodeClass(BOGs[i].Caption, 3, BOGs[i], BOGs[i]);
				}
				return childs;
			}
		}
		public AddItem[] AddList()
		{
			AddItem[] childs = new AddItem[1];
			childs[0] = new AddItem("BOG", 3);
			return childs;
		}
		public override int Add(int index)
		{
			if (index != 0) return -1;
			// The check comes before the resize, so a page that is already full throws without its
			// array being changed.
			if (m_BOGs.Length >= 255) throw new Exception("Page can not contain more then 255 BOGs.");
			Array.Resize<BOG>(ref m_BOGs, m_BOGs.Length + 1);
			m_BOGs[m_BOGs.Length-1] = new BOG();
			// Every existing group caption goes through TestNextId with the running id by
			// reference; the final id becomes the new group's BOG# number.
			int id=1;
			for (int i=0; i<m_BOGs.Length - 1; i++)
			{
				TestNextId(m_BOGs[i].Caption, "BOG#", ref id);
			}
			m_BOGs[m_BOGs.Length-1].Caption = "BOG#" + id;

			// Converts the new group's array index into its tree position. With two groups already
			// present, the new group is index 2 and tree position 5.
			return 3 + m_BOGs.Length-1;
		}
		public override int Insert(TreeNode node, int index)
		{
			if (node.Tag == null || !(node.Tag is BOG)) return -1;
			// The caller passes a tree position, so 3 is subtracted to get the array index.
			// Positions 0 to 2 hold the fixed nodes; they become negative here and are refused.
			index -= 3;
			if (index < 0 || index > m_BOGs.Length ) return -1;
			if (m_BOGs.Length >= 255) throw new Exception("Page can not contain more then 255 BOGs.");
			Array.Resize<BOG>(ref m_BOGs, m_BOGs.Length + 1);
			for ( int i=m_BOGs.Length-1;i>index;i--)
			{
				m_BOGs[i] = m_BOGs[i-1];
			}
			m_BOGs[index] = (BOG) node.Tag;
			// Adding the 3 back places the node after the fixed children, at the same relative
			// spot as in the array.
			treeNode.Nodes.Insert(index+3,node);
			return index + 3;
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
			// Array.IndexOf compares by reference, so only that exact group object is found and
			// removed.
			int index = Array.IndexOf(m_BOGs, child);
			if (index > -1)
			{
				for (int i=index+1; i<m_BOGs.Length; i++)
				{
					m_BOGs[i-1] = m_BOGs[i];
				}
				// Elements after the removed one are shifted down first, and the resize then cuts
				// off the now-duplicated last slot.
				Array.Resize<BOG>(ref m_BOGs, m_BOGs.Length - 1);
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
			// A group paste is validated through the first existing group, so at least one group
			// must exist. The result is a tree position: the array index plus 3.
			if (m_BOGs.Length > 0 && m_BOGs[0].CanPaste(xml))
			{
				if (m_BOGs.Length >= 255) throw new Exception("Page can not contain more then 255 BOGs.");
				BOG pasted = BOG.PasteNew(xml);
				if (pasted == null) return -1;
				Array.Resize<BOG>(ref m_BOGs, m_BOGs.Length + 1);
				m_BOGs[m_BOGs.Length-1] = pasted;
				// The suffix is built as in BOG.Paste, so a pasted BOG#2 with id left at 2 becomes
				// BOG#2(2).
				int id=2;
				for (int i=0; i<m_BOGs.Length-1; i++)
					TestNextPasteId(m_BOGs[i].Caption, m_BOGs[m_BOGs.Length-1].Caption +"(", ref id);
				m_BOGs[m_BOGs.Length-1].Caption = m_BOGs[m_BOGs.Length-1].Caption +"(" + id + ")";

				return 3 + m_BOGs.Length-1;
			}
			return -1;
		}
		static XmlSerializer xmlSerializer = new XmlSerializer(typeof(Page));
		public static Page PasteNew(string xml)
		{
			XmlReader r = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
			try
			{
				Page p = (Page) xmlSerializer.Deserialize(r);
				// XmlSerializer sets guid from the XML attribute after construction, so the pasted
				// page would carry its source's guid. A fresh one is assigned here so the copy has
				// its own identity.
				p.guid = Guid.NewGuid();
				return p;
			}
			catch
			{
				return null;
			}
		}
		#endregion
		/// <summary>
		/// Supplies Page_id as the numbered property, with 255 as its highest value, level 0 and no
		/// further properties to set.
		/// </summary>
		protected override bool ParametersForNextId(out byte Level, out string PropertyName, out long MaxValue, out string[] SetTooPropertyNames) 
		{
			Level = 0;
			PropertyName = "Page_id";
			MaxValue = 255;
			SetTooPropertyNames = null;
			return true;
		}
		#region Properties
		byte m_page_id;
		[Muxer.ObjectEditorAttributes.PropertyOrder(10)]
		[DisplayName("ID")]
		[XmlAttribute()]
		public byte Page_id
		{
			get { return m_page_id; }
			set { m_page_id = value; }
		}
		byte m_page_version_number;
		[DisplayName("Version Number")]
		[XmlAttribute()]
		[Muxer.ObjectEditorAttributes.PropertyOrder(20)]
		public byte Page_version_number
		{
			get { return m_page_version_number; }
			set { m_page_version_number = value; }
		}
		private UOPTable m_UOP = new UOPTable();
		[Muxer.ObjectEditorAttributes.PropertyOrder(30)]
		[Browsable(false)]
		public UOPTable UOP
		{
			get { return m_UOP; }
			set { m_UOP = value; }
		}
		private PageEffects m_InEffects = new PageEffects();
		[Muxer.ObjectEditorAttributes.PropertyOrder(40)]
		[Browsable(false)]
		public PageEffects InEffects
		{
			get { return m_InEffects; }
			set { m_InEffects = value; }
		}
		private PageEffects m_OutEffects = new PageEffects();
		[Browsable(false)]
		[Muxer.ObjectEditorAttributes.PropertyOrder(50)]
		public PageEffects OutEffects
		{
			get { return m_OutEffects; }
			set { m_OutEffects = value; }
		}
		byte m_animation_frame_rate_code;
		[DisplayName("Animation Frame Rate Code")]
		[Muxer.ObjectEditorAttributes.PropertyOrder(60)]
		public byte Animation_frame_rate_code
		{
			get { return m_animation_frame_rate_code; }
			set { m_animation_frame_rate_code = value; }
		}
		/// <summary>
		/// 0xFFFF is the starting value for both default references, and IsButtonRefCorrect accepts
		/// it without a matching button.
		/// </summary>
		private UInt16 m_default_selected_button_id_ref = 0xFFFF;
		[Muxer.ObjectEditorAttributes.PropertyOrder(70)]
		[DisplayName("Default Selected Button Id Ref")]
		[TypeConverter(typeof(ButtonTypeConverter))]
		[Editor(typeof(ButtonEditor), typeof(UITypeEditor))]
		public UInt16 Default_selected_button_id_ref
		{
			get { return m_default_selected_button_id_ref; }
			set { m_default_selected_button_id_ref = value; }
		}
		private UInt16 m_default_activated_button_id_ref = 0xFFFF;
		[DisplayName("Default Activated Button Id Ref")]
		[TypeConverter(typeof(ButtonTypeConverter))]
		[Editor(typeof(ButtonEditor), typeof(UITypeEditor))]
		[Muxer.ObjectEditorAttributes.PropertyOrder(80)]
		public UInt16 Default_activated_button_id_ref
		{
			get { return m_default_activated_button_id_ref; }
			set { m_default_activated_button_id_ref = value; }
		}
		private byte m_palette_id_ref;
		[DisplayName("Palette Id Ref")]
		[TypeConverter(typeof(PaletteTypeConverter))]
		[Editor(typeof(PaletteEditor), typeof(UITypeEditor))]
		[Muxer.ObjectEditorAttributes.PropertyOrder(90)]
		public byte Palette_id_ref
		{
			get { return m_palette_id_ref; }
			set { m_palette_id_ref = value; }
		}

		BOG[] m_BOGs = new BOG[0];
		[Browsable(false)]
		[Muxer.ObjectEditorAttributes.PropertyOrder(100)]
		public BOG[] BOGs
		{
			get 
			{ 
				return m_BOGs; 
			}
			set { m_BOGs = value; }
		}

		public bool IsButtonRefCorrect(int buttonID)
		{
			// 0xFFFF passes at once. Any other id must equal the Button_id of some button in some
			// group of this page, so an id held only by a button on another page returns false.
			if (buttonID == 0xFFFF) return true;
			if (BOGs == null) return false;
			for (int j=0; j<BOGs.Length; j++)
			{
				for (int i=0; i<BOGs[j].Buttons.Length; i++)
				{
					if (BOGs[j].Buttons[i].Button_id == buttonID) return true;
				}
			}
			return false;
		}

		OriginalImagesCollector OriginalImages
		{
			get
			{
				// Walks two levels up from this page's tree node to a node whose Tag is the Ies
				// object. This works only once the page sits in the tree at that depth; a detached
				// page has no parent chain to walk.
				return ((Ies)treeNode.Parent.Parent.Tag).OriginalImages;
			}
		}
		/// <summary>
		/// XmlIgnore keeps the bitmap out of copied and pasted XML. Both get and set go through the
		/// collector, with this page object passed in.
		/// </summary>
		[Editor(typeof(BackgroundImageEditor), typeof(UITypeEditor))]
		[TypeConverter(typeof(BackgroundImageTypeConverter))]
		[DisplayName("Background Image")]
		[XmlIgnore()]
		[Muxer.ObjectEditorAttributes.PropertyOrder(110)]
		public Bitmap BackgroundBitmap
		{
			get
			{
				return OriginalImages.GetBitmap(this);
			}
			set
			{
				OriginalImages.SetBitmap(this, value);
			}
		}

		/// <summary>
		/// Every new page gets a fresh guid when constructed; deserialization then replaces it with
		/// the value from the XML attribute.
		/// </summary>
		private Guid m_guid = Guid.NewGuid();
		[XmlAttribute()]
		[Browsable(false)]
		[Muxer.ObjectEditorAttributes.PropertyOrder(120)]
		public Guid guid
		{
			get { return m_guid; }
			set { m_guid = value; }
		}
		#endregion
	}
}
