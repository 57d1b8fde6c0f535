/*
 * Shows a background Bitmap in the property grid as its size, or "None" when there is none.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Muxer.Design.Editors
{
	public class BackgroundImageTypeConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				Bitmap bitmap = value as Bitmap;
				if (bitmap == null) return "None";
				return bitmap.Width + " x " + bitmap.Height;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
