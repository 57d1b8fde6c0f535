/*
 * The tree side of every editable object: the children to show, what may be added below it, and
 * delete, copy and paste. Positions and indexes are those of the node's children in the tree.
 */
using System.Windows.Forms;

namespace IesEditor
{
	public interface ITreeNode
	{
		TreeNodeClass[] ChildNodes { get; }
		AddItem[] AddList();
		int Add(int index);
		int Insert(TreeNode node, int index);
		bool CanDelete { get; }
		bool Delete(object child);
		bool CanCopy { get; }
		string CopyText();
		bool CanPaste(string text);
		int Paste(string xml);
	}
}
