/*
 * One entry of a node's add menu; its position in AddList is the index that Add takes.
 */
namespace IesEditor
{
	public class AddItem
	{
		public string Name;
		public int ImageIndex;

		public AddItem(string name, int imageIndex)
		{
			Name = name;
			ImageIndex = imageIndex;
		}
	}
}
