/*
 * Tree editing as a host does it: the tree is built from a demuxed Ies through ITreeNode, then
 * children are added, moved (Delete + Insert), deleted and pasted at several levels, with the
 * resulting node texts and the IDs SetNextId gives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Muxer.ObjectEditorAttributes;
using Muxer.Utils;
using Xunit;

namespace IesEditor.Tests
{
	/// <summary>
	/// Builds a WinForms TreeNode tree from a loaded Ies the way a host does, then drives
	/// ITreeNode's Add, Delete plus Insert, CopyText plus Paste and SetNextId, and checks node
	/// texts, order and ids. LoadMenu writes a one-page menu through BitWriter and the SegmentTests
	/// helpers. BuildTree and MakeNode mirror each ChildNodes list into TreeNodes and point every
	/// FilterablePropertyBase tag back at its node. Model calls return a position, and Show then
	/// builds the TreeNode at that index, so the model call must come first. Paths such as "0/0/3"
	/// are child indices from the root, resolved by At.
	/// </summary>
	public class TreeEditingTests
	{
		/// <summary>
		/// One display set: palettes 0 and 3, and one page (palette ref 3) whose in-effects hold
		/// window 0 and an effect with one composition object, and whose BOG holds buttons 1 and 2.
		/// </summary>
		internal static Ies LoadMenu()
		{
			BitWriter c = new BitWriter();
			c.SetBits(1, 1); c.SetBits(0, 7); c.SetBits(0, 24); c.SetBits(1, 8);  // non-multiplexed, time-out, pages
			c.SetBits(0, 8); c.SetBits(0, 8); c.SetBits(0, 64);                    // page id, version, UOP
			c.SetBits(1, 8); c.SetBits(0, 8); c.SetBits(0, 16); c.SetBits(0, 16); c.SetBits(100, 16); c.SetBits(50, 16);
			c.SetBits(1, 8); c.SetBits(1, 24); c.SetBits(3, 8); c.SetBits(1, 8);  // effect: duration, palette, objects
			c.SetBits(0, 16); c.SetBits(0, 16); c.SetBits(10, 16); c.SetBits(20, 16);
			c.SetBits(0, 16);                                                      // out: no windows, no effects
			c.SetBits(0, 8); c.SetBits(0xFFFF, 16); c.SetBits(0xFFFF, 16); c.SetBits(3, 8);
			c.SetBits(1, 8); c.SetBits(1, 16); c.SetBits(2, 8);                    // one BOG, default 1, two buttons
			for (int id = 1; id <= 2; id++)
			{
				c.SetBits(id, 16); c.SetBits(0xFFFF, 16); c.SetBits(0, 8); c.SetBits(100 * id, 16); c.SetBits(100, 16);
				for (int i = 0; i < 4; i++) c.SetBits(id, 16);                    // neighbours point at itself
				c.SetBits(0, 40); c.SetBits(0xFF, 8); c.SetBits(0, 40); c.SetBits(0xFF, 8); c.SetBits(0, 48);
			}
			// The finished body is written after a 24-bit count of its own bytes, so the
			// interactive data is length-prefixed.
			byte[] body = c.GetBuffer();
			BitWriter ics = new BitWriter();
			ics.SetBits(body.Length, 24); ics.AddBuffer(body);
			byte[] data = ics.GetBuffer();

			BitWriter w = new BitWriter();
			SegmentTests.Palette(w, 0, new byte[] { 0, 16, 128, 128, 0 });
			SegmentTests.Palette(w, 3, new byte[] { 0, 81, 90, 240, 255 });
			SegmentTests.Interactive(w, 2, true, true, data, 0, data.Length);
			SegmentTests.Segment(w, 0x80, new byte[0]);
			return SegmentTests.Load(w.GetBuffer());
		}

		/// <summary>The host's part: the root node for the Ies and the children below it.</summary>
		internal static TreeNode BuildTree(Ies ies)
		{
			// The root is not made by MakeNode, so its tag and the Ies's treeNode link are set
			// here by hand.
			TreeNode root = new TreeNode(ies.Caption);
			root.Tag = ies;
			ies.treeNode = root;
			AddChildren(root, ies);
			return root;
		}

		static void AddChildren(TreeNode parent, ITreeNode node)
		{
			// A null ChildNodes marks a leaf, and the parent is left without children.
			if (node.ChildNodes == null) return;
			foreach (TreeNodeClass child in node.ChildNodes)
				parent.Nodes.Add(MakeNode(child));
		}

		static TreeNode MakeNode(TreeNodeClass child)
		{
			// The same ImageIndex is passed for the normal and the selected image.
			TreeNode tn = new TreeNode(child.Caption, child.ImageIndex, child.ImageIndex);
			tn.Tag = child.Tag;
			// This back link is what lets a later caption change reach the node text, as the first
			// test checks; tags of other types stay unbound.
			if (child.Tag is FilterablePropertyBase) ((FilterablePropertyBase)child.Tag).treeNode = tn;
			// Recursion goes on only through children that expose a Node.
			if (child.Node != null) AddChildren(tn, child.Node);
			return tn;
		}

		/// <summary>After Add or Paste returned pos: shows that child at pos, as a host does.</summary>
		static TreeNode Show(TreeNode parent, int pos)
		{
			// This reads the model child already at pos, so Add or Paste must have inserted it;
			// putting the TreeNode at the same index keeps both lists in step.
			TreeNode tn = MakeNode(((ITreeNode)parent.Tag).ChildNodes[pos]);
			parent.Nodes.Insert(pos, tn);
			return tn;
		}

		internal static TreeNode At(TreeNode root, string path)
		{
			// RemoveEmptyEntries makes "" return the root itself; "0/0/3" walks
			// root.Nodes[0].Nodes[0].Nodes[3], which is the BOG in the LoadMenu tree.
			foreach (string i in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				root = root.Nodes[int.Parse(i)];
			return root;
		}

		static string Outline(TreeNode n)
		{
			// A node with children prints as text plus bracketed children, for example
			// "BOG#1(Button#1,Button#2)".
			if (n.Nodes.Count == 0) return n.Text;
			return n.Text + "(" + string.Join(",", n.Nodes.Cast<TreeNode>().Select(Outline)) + ")";
		}

		static string Children(TreeNode n)
		{
			// Only direct children are listed, without their subtrees.
			return string.Join(",", n.Nodes.Cast<TreeNode>().Select(x => x.Text));
		}

		[Fact]
		public void BuildTree_ShowsEveryObjectAndBindsItsNode()
		{
			Ies ies = LoadMenu();
			TreeNode root = BuildTree(ies);

			Assert.Equal("DisplaySet#1(Page#1(InEffects(Window#1,Effect#1(CompositionObject#1)),OutEffects,UOP,BOG#1(Button#1,Button#2)))",
				Outline(root.Nodes[0]));
			// The display set's node is tagged with its Interactive object, not the display set.
			Assert.Equal(ies.DisplaySets[0].Interactive, root.Nodes[0].Tag);
			foreach (TreeNode n in All(root))
				if (n.Tag is FilterablePropertyBase) Assert.Same(n, ((FilterablePropertyBase)n.Tag).treeNode);

			// A caption set afterwards is mirrored to the node text.
			Page page = ies.DisplaySets[0].Interactive.InterData.Pages[0];
			page.Caption = "Main";
			Assert.Equal("Main", At(root, "0/0").Text);
		}

		/// <summary>
		/// Walks the tree depth first, yielding each node before its descendants.
		/// </summary>
		static IEnumerable<TreeNode> All(TreeNode n)
		{
			yield return n;
			foreach (TreeNode c in n.Nodes)
				foreach (TreeNode d in All(c)) yield return d;
		}

		/// <summary>
		/// Each row gives the parent path, the item passed to Add, the expected position, the text,
		/// and an id property to check (or null to skip it). In InEffects, item 0 adds a window at
		/// 1, after Window#1, and item 1 adds an effect at 2, after Effect#1.
		/// </summary>
		[Theory]
		[InlineData("", 0, 1, "DisplaySet#2", null, 0L)]
		[InlineData("0", 0, 1, "Page#2", "Page_id", 1L)]
		[InlineData("0/0", 0, 4, "BOG#2", null, 0L)]
		[InlineData("0/0/3", 0, 2, "Button#3", "Button_id", 3L)]
		[InlineData("0/0/0", 0, 1, "Window#2", "Id", 1L)]
		[InlineData("0/0/0", 1, 2, "Effect#2", null, 0L)]
		[InlineData("0/0/0/1", 0, 1, "CompositionObject#2", null, 0L)]
		public void Add_ShowsNewChildAndSetNextIdNumbersIt(string path, int item, int pos, string text, string idProperty, long id)
		{
			TreeNode root = BuildTree(LoadMenu());
			TreeNode parent = At(root, path);
			int count = parent.Nodes.Count;

			// Add works on the model only and returns where the new child went.
			Assert.Equal(pos, ((ITreeNode)parent.Tag).Add(item));
			TreeNode added = Show(parent, pos);
			((FilterablePropertyBase)added.Tag).SetNextId(true);

			Assert.Equal(text, added.Text);
			Assert.Equal(count + 1, parent.Nodes.Count);
			// The id is read by reflection through the named property and widened to long, so any
			// integer property type compares.
			if (idProperty != null)
				Assert.Equal(id, Convert.ToInt64(added.Tag.GetType().GetProperty(idProperty).GetValue(added.Tag, null)));
			// Buttons 1 and 2 exist, so SetNextId gives 3, and the test expects the left neighbour
			// reference to follow it to 3.
			if (added.Tag is Button)
				Assert.Equal(3, ((Button)added.Tag).Left_button_id_ref);
		}

		/// <summary>
		/// Each row gives the source path, the target path, the index passed to Insert, the
		/// expected position and the target's children afterwards. Moving Button#1 to index 0 of
		/// its own BOG gives "Button#2,Button#1".
		/// </summary>
		[Theory]
		[InlineData("0/0/3/1", "0/0/3", 0, 0, "Button#2,Button#1")]
		[InlineData("0/0/3", "0/0", 3, 3, "InEffects,OutEffects,UOP,BOG#1")]
		[InlineData("0/0/0/0", "0/0/1", 0, 0, "Window#1")]
		[InlineData("0/0/0/1", "0/0/1", 0, 0, "Effect#1")]
		[InlineData("0/0/0/1/0", "0/0/0/1", 0, 0, "CompositionObject#1")]
		[InlineData("0/0", "0", 0, 0, "Page#1")]
		[InlineData("0", "", 0, 0, "DisplaySet#1")]
		public void DeleteThenInsert_MovesTheNode(string from, string to, int index, int pos, string children)
		{
			TreeNode root = BuildTree(LoadMenu());
			TreeNode node = At(root, from);
			TreeNode target = At(root, to);
			object tag = node.Tag;

			// The model parent drops the object first, then the TreeNode is detached, and Insert
			// receives the detached node and takes the object from its Tag.
			Assert.True(((ITreeNode)node.Parent.Tag).Delete(tag));
			node.Remove();
			Assert.Equal(pos, ((ITreeNode)target.Tag).Insert(node, index));

			Assert.Equal(children, Children(target));
			// A move keeps the same object; nothing is copied.
			Assert.Same(tag, node.Tag);
			// The model's child captions must match the tree's order after the move.
			Assert.Equal(Children(target), string.Join(",", ((ITreeNode)target.Tag).ChildNodes.Select(c => c.Caption)));
		}

		/// <summary>
		/// Each row gives the source, the paste target, the expected position, the text, and an id
		/// property to check. Buttons, BOGs, pages and composition objects get a "(2)" suffix,
		/// while windows and effects take the next number.
		/// </summary>
		[Theory]
		[InlineData("0/0/3/0", "0/0/3", 2, "Button#1(2)", "Button_id", 3L)]
		[InlineData("0/0/3", "0/0", 4, "BOG#1(2)", null, 0L)]
		[InlineData("0/0", "0", 1, "Page#1(2)", "Page_id", 1L)]
		[InlineData("0/0/0/0", "0/0/0", 1, "Window#2", "Id", 1L)]
		[InlineData("0/0/0/1", "0/0/0", 2, "Effect#2", null, 0L)]
		[InlineData("0/0/0/1/0", "0/0/0/1", 1, "CompositionObject#1(2)", null, 0L)]
		public void CopyPaste_AddsNumberedCopy(string from, string to, int pos, string text, string idProperty, long id)
		{
			TreeNode root = BuildTree(LoadMenu());
			TreeNode source = At(root, from);
			TreeNode target = At(root, to);
			ITreeNode copied = (ITreeNode)source.Tag;
			Assert.True(copied.CanCopy);
			string xml = copied.CopyText();

			Assert.True(copied.CanPaste(xml));
			Assert.Equal(pos, ((ITreeNode)target.Tag).Paste(xml));
			TreeNode pasted = Show(target, pos);
			((FilterablePropertyBase)pasted.Tag).SetNextId(false);

			// With SetNextId(false), Button#1's copy keeps its caption "Button#1(2)" but takes id
			// 3.
			Assert.Equal(text, pasted.Text);
			Assert.NotSame(source.Tag, pasted.Tag);
			// Each outline drops its own node text, so the pasted subtree must reproduce the
			// source's children exactly.
			Assert.Equal(Outline(source).Substring(source.Text.Length), Outline(pasted).Substring(pasted.Text.Length));
			if (idProperty != null)
				Assert.Equal(id, Convert.ToInt64(pasted.Tag.GetType().GetProperty(idProperty).GetValue(pasted.Tag, null)));
			// The copied Button#1 points at itself, and with SetNextId(false) its left reference
			// is expected to stay 1.
			if (pasted.Tag is Button)
				Assert.Equal(1, ((Button)pasted.Tag).Left_button_id_ref);
		}

		[Fact]
		public void Paste_OfAnotherKindIsRefused()
		{
			TreeNode root = BuildTree(LoadMenu());
			string button = ((ITreeNode)At(root, "0/0/3/0").Tag).CopyText();
			string page = ((ITreeNode)At(root, "0/0").Tag).CopyText();

			// A paste of the wrong kind returns -1 and leaves the page's four children unchanged.
			Assert.False(((ITreeNode)At(root, "0/0").Tag).CanPaste(button));
			Assert.Equal(-1, ((ITreeNode)At(root, "0/0").Tag).Paste(button));
			Assert.Equal(-1, ((ITreeNode)At(root, "0/0/3").Tag).Paste(page));
			Assert.Equal(-1, ((ITreeNode)At(root, "0/0/0").Tag).Paste(page));
			Assert.Equal(4, At(root, "0/0").Nodes.Count);
		}

		[Fact]
		public void Insert_RefusesWrongKindOrPosition()
		{
			TreeNode root = BuildTree(LoadMenu());
			TreeNode bog = At(root, "0/0/3");
			ITreeNode page = (ITreeNode)At(root, "0/0").Tag;

			// The page holds InEffects, OutEffects, UOP and BOG#1, and other tests show a BOG
			// accepted at 3 or 4, so 2 and 5 must both be refused.
			Assert.Equal(-1, ((ITreeNode)bog.Tag).Insert(At(root, "0/0"), 0));  // a page into a BOG
			Assert.Equal(-1, page.Insert(new TreeNode { Tag = new BOG() }, 2)); // before the fixed nodes
			Assert.Equal(-1, page.Insert(new TreeNode { Tag = new BOG() }, 5)); // past the end
			Assert.Equal(4, At(root, "0/0").Nodes.Count);
		}
	}
}
