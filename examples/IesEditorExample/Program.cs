/*
 * Example host for the library: loads the .ies stream or .xml project named on the command line,
 * shows it as a tree built from ITreeNode, edits the selected node's object in a PropertyGrid and
 * saves the project to XML. With a second argument it builds the tree, saves the XML to that path
 * and exits without opening the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IesEditor;
using Muxer.ObjectEditorAttributes;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.WriteLine("usage: IesEditorExample <file.ies|file.xml> [save.xml]");
			return;
		}
		Ies ies = args[0].EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? Ies.LoadFromXML(args[0]) : Ies.LoadFromFile(args[0]);

		TreeView tree = new TreeView();
		tree.Dock = DockStyle.Left;
		tree.Width = 300;
		tree.HideSelection = false;
		TreeNode root = new TreeNode(ies.Caption);
		root.Tag = ies;
		ies.treeNode = root;
		AddChildren(root, ies);
		tree.Nodes.Add(root);
		root.ExpandAll();

		if (args.Length > 1)
		{
			ies.SaveToXML(args[1]);
			Console.WriteLine(CountNodes(root) + " tree nodes, saved " + args[1]);
			return;
		}

		PropertyGrid grid = new PropertyGrid();
		grid.Dock = DockStyle.Fill;
		tree.AfterSelect += delegate(object sender, TreeViewEventArgs e) { grid.SelectedObject = e.Node.Tag; };

		MenuStrip menu = new MenuStrip();
		menu.Items.Add("Save as XML...", null, delegate
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "Project (*.xml)|*.xml";
				if (dialog.ShowDialog() == DialogResult.OK) ies.SaveToXML(dialog.FileName);
			}
		});

		Form form = new Form();
		form.Text = "IesEditor example - " + ies.Caption;
		form.Size = new Size(900, 650);
		form.Controls.Add(grid);
		form.Controls.Add(new Splitter());
		form.Controls.Add(tree);
		form.Controls.Add(menu);
		form.MainMenuStrip = menu;
		tree.SelectedNode = root;
		Application.Run(form);
	}

	// One tree node per child; each object learns its node before its own children are added.
	static void AddChildren(TreeNode parent, ITreeNode node)
	{
		TreeNodeClass[] children = node.ChildNodes;
		if (children == null) return;
		foreach (TreeNodeClass child in children)
		{
			TreeNode treeNode = new TreeNode(child.Caption, child.ImageIndex, child.ImageIndex);
			treeNode.Tag = child.Tag;
			if (child.Tag is FilterablePropertyBase) ((FilterablePropertyBase)child.Tag).treeNode = treeNode;
			parent.Nodes.Add(treeNode);
			if (child.Node != null) AddChildren(treeNode, child.Node);
		}
	}

	static int CountNodes(TreeNode node)
	{
		int n = 1;
		foreach (TreeNode child in node.Nodes) n += CountNodes(child);
		return n;
	}
}
