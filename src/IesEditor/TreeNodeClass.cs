/*
 * One child to show in the tree: its text, icon, the object it stands for (the tree node's Tag)
 * and the node that expands below it, null for a leaf.
 */
namespace IesEditor
{
	public class TreeNodeClass
	{
		public string Caption;
		public int ImageIndex;
		public object Tag;
		public ITreeNode Node;

		// XmlSerializer(typeof(Ies)) reaches this type through the ChildNodes properties and
		// needs a parameterless constructor (Mono refuses to build the serializer without it).
		public TreeNodeClass()
		{
		}

		public TreeNodeClass(string caption, int imageIndex, object tag, ITreeNode node)
		{
			Caption = caption;
			ImageIndex = imageIndex;
			Tag = tag;
			Node = node;
		}
	}
}
