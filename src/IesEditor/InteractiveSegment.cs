/*
 * The interactive composition of a display set with its composition and video descriptors. It is
 * the display-set node of the tree: its children are the pages of InterData, added, inserted,
 * deleted and pasted the way Page handles its BOGs. Copying gives the XML of the whole display set
 * (found through the Ies on the parent tree node), and PasteNew builds a display set from it.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using muxer = Muxer.ObjectEditorAttributes;

namespace IesEditor
{
	[TypeConverter(typeof(muxer.PropertySorter))]
	public class InteractiveSegment: muxer.FilterablePropertyBase, ITreeNode
	{
		#region ITreeNode Members
		/// <summary>
		/// This builds a new array on each read, with one entry per page of InterData in page
		/// order. Each entry uses icon 2 and passes the page as both Tag and Node, so every page
		/// expands into its own children.
		/// </summary>
		[Browsable(false)]
		public TreeNodeClass[] ChildNodes
		{
			get
			{
				TreeNodeClass[] childs = new TreeNodeClass[InterData.Pages.Length];
				for (int i=0; i<InterData.Pages.Length; i++)
				{
					childs[i] = new TreeNodeClass(InterData.Pages[i].Caption, 2, InterData.Pages[i], InterData.Pages[i]);
				}
				return childs;
			}
		}
		public AddItem[] AddList()
		{
			AddItem[] childs = new AddItem[1];
			childs[0] = new AddItem("Page", 2);
			return childs;
		}
		/// <summary>
		/// Index 0 is the only entry AddList offers, and any other index returns -1. The new page
		/// goes at the end with the caption "Page#" plus an id. The id starts at 1 and is passed
		/// with each existing caption to TestNextId. The return value is the new page's position
		/// among the tree children.
		/// </summary>
		public override int Add(int index)
		{
			if (index != 0) return -1;
			// The page count is 8 bits in the stream.
			if (InterData.m_Pages.Length >= 255) throw new Exception("Display set can not contain more then 255 Pages.");
			// The 255 check runs before this resize, so a full set is left unchanged when the
			// exception is thrown.
			Array.Resize<Page>(ref InterData.m_Pages, InterData.m_Pages.Length + 1);
			InterData.m_Pages[InterData.m_Pages.Length-1] = new Page();
			int id=1;
			for (int i=0; i<InterData.m_Pages.Length - 1; i++)
			{
				TestNextId(InterData.m_Pages[i].Caption, "Page#", ref id);
			}
			InterData.m_Pages[InterData.m_Pages.Length-1].Caption = "Page#" + id;
			return InterData.m_Pages.Length-1;
		}
		/// <summary>
		/// This puts an existing Page, carried as the Tag of a tree node, at a given position among
		/// the pages. Any index from 0 to the page count is accepted, and the page count itself
		/// appends. The same TreeNode is then inserted under treeNode at that index, so treeNode
		/// must already be set.
		/// </summary>
		public override int Insert(TreeNode node, int index)
		{
			if (node.Tag == null || !(node.Tag is Page)) return -1;
			if (index < 0 || index > InterData.m_Pages.Length ) return -1;
			if (InterData.m_Pages.Length >= 255) throw new Exception("Display set can not contain more then 255 Pages.");
			Array.Resize<Page>(ref InterData.m_Pages, InterData.m_Pages.Length + 1);
			// Pages from index onward move up one slot. For example, with 3 pages and index 1, the
			// page at 2 moves to 3, the page at 1 moves to 2, and slot 1 takes the new page.
			for ( int i=InterData.m_Pages.Length-1;i>index;i--)
			{
				InterData.m_Pages[i] = InterData.m_Pages[i-1];
			}
			InterData.m_Pages[index] = (Page) node.Tag;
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
		/// <summary>
		/// This looks the child up with Array.IndexOf and shifts each later page down one before
		/// shrinking the array. It changes only InterData.m_Pages, never treeNode's children, and
		/// returns false when the object is not one of these pages.
		/// </summary>
		public bool Delete(object child)
		{
			int index = Array.IndexOf(InterData.m_Pages, child);
			if (index > -1)
			{
				for (int i=index+1; i<InterData.m_Pages.Length; i++)
				{
					InterData.m_Pages[i-1] = InterData.m_Pages[i];
				}
				Array.Resize<Page>(ref InterData.m_Pages, InterData.m_Pages.Length - 1);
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
		/// <summary>
		/// The whole display set is copied, not only this segment. It is found by walking
		/// DisplaySets of the Ies on the parent tree node, and the last set whose Interactive is
		/// this object wins. The XML has tab indents and no namespace declarations.
		/// </summary>
		public string CopyText()
		{
			IesDisplaySet displaySet = null;
			foreach (IesDisplaySet ds in ((Ies)treeNode.Parent.Tag).DisplaySets)
				if (ds.Interactive == this) displaySet = ds;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			settings.Encoding = new UnicodeEncoding();
			StringBuilder sb = new StringBuilder();
			// Written into a StringBuilder, the text is UTF-16. This matches the Encoding.Unicode
			// bytes that CanPaste and PasteNew read it back from.
			XmlWriter w = XmlWriter.Create(sb, settings);
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add(string.Empty, string.Empty);
			xmlSerializer.Serialize(w, displaySet, ns);
			w.Close();
			return sb.ToString();
		}
		public bool CanPaste(string text)
		{
			// Any exception from reading the text counts as not pasteable, rather than being
			// passed on.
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
		/// <summary>
		/// Only page XML is accepted here. The check runs through the first page's CanPaste, so
		/// with no pages every paste returns -1.
		/// </summary>
		public int Paste(string xml)
		{
			// A page paste is validated through the first existing page, as Page does for BOGs.
			if (InterData.m_Pages.Length > 0 && InterData.m_Pages[0].CanPaste(xml))
			{
				if (InterData.m_Pages.Length >= 255) throw new Exception("Display set can not contain more then 255 Pages.");
				Page pasted = Page.PasteNew(xml);
				if (pasted == null) return -1;
				Array.Resize<Page>(ref InterData.m_Pages, InterData.m_Pages.Length + 1);
				InterData.m_Pages[InterData.m_Pages.Length-1] = pasted;
				// The pasted caption gets "(" + id + ")" appended. The id starts at 2 and is
				// passed to TestNextPasteId with each existing caption and the prefix caption +
				// "(".
				int id=2;
				for (int i=0; i<InterData.m_Pages.Length-1; i++)
					TestNextPasteId(InterData.m_Pages[i].Caption, InterData.m_Pages[InterData.m_Pages.Length-1].Caption +"(", ref id);
				InterData.m_Pages[InterData.m_Pages.Length-1].Caption = InterData.m_Pages[InterData.m_Pages.Length-1].Caption +"(" + id + ")";
				return InterData.m_Pages.Length-1;
			}
			return -1;
		}
		/// <summary>
		/// One serializer for IesDisplaySet is shared by CopyText, CanPaste and PasteNew.
		/// </summary>
		static XmlSerializer xmlSerializer = new XmlSerializer(typeof(IesDisplaySet));
		/// <summary>
		/// Any failure returns null. New guids mean pasted pages find no image in
		/// OriginalImagesCollector, which is keyed by page guid, until one is set.
		/// </summary>
		public static IesDisplaySet PasteNew(string xml)
		{
			XmlReader r = new XmlTextReader(new MemoryStream(Encoding.Unicode.GetBytes(xml)));
			try
			{
				IesDisplaySet ds = (IesDisplaySet) xmlSerializer.Deserialize(r);
				// The copy gets its own identities, as Page.PasteNew gives a pasted page.
				foreach (Page p in ds.Interactive.InterData.Pages) p.guid = Guid.NewGuid();
				foreach (PaletteSegment p in ds.Palettes) p.guid = Guid.NewGuid();
				foreach (ObjectSegment o in ds.Objects) o.guid = Guid.NewGuid();
				return ds;
			}
			catch
			{
				return null;
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Each descriptor starts as a new instance, so a fresh segment never holds null parts.
		/// </summary>
		private InteractiveComposition m_InterData = new InteractiveComposition();
		[muxer.PropertyOrder(30)]
		public InteractiveComposition InterData
		{
			get { return m_InterData; }
			set { m_InterData = value; }
		}
		private CompositionDescriptor m_Composition = new CompositionDescriptor();
		[muxer.PropertyOrder(10)]
		public CompositionDescriptor Composition
		{
			get { return m_Composition; }
			set { m_Composition = value; }
		}
		private VideoDescriptor m_Video = new VideoDescriptor();
		[muxer.PropertyOrder(20)]
		public VideoDescriptor Video
		{
			get { return m_Video; }
			set { m_Video = value; }
		}
		#endregion
	}
}
