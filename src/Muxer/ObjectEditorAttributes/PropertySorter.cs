/*
 * Type converters and attributes for the property grid. PropertySorter and MyPropertySorter
 * reorder an object's property descriptors, using PropertyOrderPair as the sort key.
 * EnumTypeConverter shows enum values by their Description attributes and parses them back.
 * ArrayTypeConverter shows an array only as its length.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
namespace Muxer.ObjectEditorAttributes
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true),]
	internal class DynamicPropertyFilterAttribute:Attribute
	{
		string _propertyName;
		string _showOn;
		public DynamicPropertyFilterAttribute( string propertyName, string value )
		{
			_propertyName = propertyName;
			_showOn = value;
		}

		public string PropertyName
		{
			get{ return _propertyName;}
		}

		public string ShowOn
		{
			get{ return _showOn;}
		}
	}

	public class PropertySorter : ExpandableObjectConverter
	{
		#region Alphabetical Sorting...

		//// override the collection of properties
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{return true;}

		// sort the by name
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// A property without PropertyOrder gets order 0, so it comes before any property with
			// a positive order. Example: B (none), A (20) and C (10) sort as B, C, A.
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
			ArrayList orderedNames = new ArrayList();
			foreach(PropertyDescriptor pd in pdc)
			{
				Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
				if(attribute != null)
				{
					PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
					orderedNames.Add(new PropertyOrderPair(pd.Name, poa.Order));
				}
				else
					orderedNames.Add(new PropertyOrderPair(pd.Name, 0));
			}
			orderedNames.Sort();

			// create a string array of ordered names
			ArrayList propertyNames = new ArrayList();
			foreach(PropertyOrderPair pop in orderedNames)
			propertyNames.Add(pop.Name);

			// pass in the ordered list for the PropertyDescriptorCollection
			return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
		}
		
		#endregion
	}
	public class MyPropertySorter:ExpandableObjectConverter
	{
		#region Alphabetical Sorting...

		//// override the collection of properties
		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{return true;}

		// sort the by name
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
		{
			// PropertyOrder is not read. Each property's order is its position in
			// TypeDescriptor's list, so the sort keeps that order.
			PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
			ArrayList orderedNames = new ArrayList();
			int i = 0;
			foreach(PropertyDescriptor pd in pdc)
			{
				orderedNames.Add(new PropertyOrderPair(pd.Name, i));
				i++;
			}
			orderedNames.Sort();

			// create a string array of ordered names
			ArrayList propertyNames = new ArrayList();
			foreach(PropertyOrderPair pop in orderedNames)
				propertyNames.Add(pop.Name);

			// pass in the ordered list for the PropertyDescriptorCollection
			return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
		}
		
		#endregion
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class PropertyOrderAttribute : Attribute
	{
		// Fields...
		private int _order;

		// Constructor...
		public PropertyOrderAttribute(int order)
		{
			_order = order;
		}

		// Properties...
		public int Order { get { return _order; } }
	}

	public class PropertyOrderPair : System.IComparable
	{
		//fields...
		private int _order;
		private string _name;

		//properties...
		public string Name { get { return _name; } }
		
		//constructor...
		public PropertyOrderPair(string name, int order)
		{
			_order = order;
			_name = name;
		}
			
		/// <summary>
		/// Lower order sorts first, and equal orders fall back to culture-sensitive String.Compare
		/// on the names. obj must be a PropertyOrderPair, or the cast throws.
		/// </summary>
		public int CompareTo(object obj)
		{
			int otherOrder = ((PropertyOrderPair)obj)._order;
			if(otherOrder == _order)
			{
				string otherName = ((PropertyOrderPair)obj)._name;
				return String.Compare(_name, otherName);
			}
			else if(otherOrder > _order)
				return -1;
			else
				return 1;
		}
	}
	class EnumTypeConverter : EnumConverter
	{
		private Type _enumType;

		public EnumTypeConverter(Type type) : base(type)
		{
			_enumType = type;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			return destType == typeof(string);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// Shows the field's Description text when it has one and otherwise the enum name; a
			// value that no single field holds, such as combined flags, shows as ToString gives it.
			string name = Enum.GetName(_enumType, value);
			if (name == null) return value.ToString();
			FieldInfo fi = _enumType.GetField(name);
			DescriptionAttribute dna =
				(DescriptionAttribute)Attribute.GetCustomAttribute(fi,
				typeof(DescriptionAttribute));

			if (dna != null)
				return dna.Description;
			else
				return value.ToString();
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
		{
			return srcType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, object value)
		{
			// A string matching a Description maps to that field's value. Otherwise Enum.Parse
			// reads the text as a member name and throws when none matches.
			foreach (FieldInfo fi in _enumType.GetFields())
			{
				DescriptionAttribute dna =
					(DescriptionAttribute)Attribute.GetCustomAttribute(fi,
					typeof(DescriptionAttribute));

				if ((dna != null) && ((string)value == dna.Description))
					return Enum.Parse(_enumType, fi.Name);
			}

			return Enum.Parse(_enumType, (string)value);
		}
	}
	
	class ArrayTypeConverter : ArrayConverter
	{
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			return destType == typeof(string);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// Shows only the element count, e.g. "[3]" for three elements.
			return "[" + (value as Array).Length.ToString() + "]";
		}
	}
}
