/*
 * Shows a UInt16 button id ref in the property grid, with 0xFFFF, meaning no button, as "None",
 * and reads the same text back.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Muxer.Design.Editors
{
	public class ButtonTypeConverter : UInt16Converter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is UInt16 && (UInt16)value == 0xFFFF)
				return "None";
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string && ((string)value).Trim() == "None")
				return (UInt16)0xFFFF;
			return base.ConvertFrom(context, culture, value);
		}
	}
}
