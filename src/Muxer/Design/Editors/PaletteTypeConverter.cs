/*
 * Shows a byte palette id ref in the property grid as its number and reads it back.
 */
using System.ComponentModel;

namespace Muxer.Design.Editors
{
	public class PaletteTypeConverter : ByteConverter
	{
	}
}
