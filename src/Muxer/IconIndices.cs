/*
 * Tree icons that have a name; the other nodes use 0 display set, 1 page effects, 2 page,
 * 3 button group, 4 button or composition object and 5 UOP table.
 */
namespace Muxer
{
	public enum IconIndices
	{
		NodeWindowDesc = 6,
		NodeEffect = 7
	}
}
