/*
 * Converts category selections between a semicolon-separated string and a string array, for
 * example "News;Sports" to {"News", "Sports"} and back. Conversion from a string, and from an
 * array to a string, is handled here; all other cases go to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using System.Globalization;

namespace Telerik.Cms.Engine.WebControls.Categories
{
	public class SelectedCategoriesConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof (string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// An empty string becomes an empty array instead of an array that holds one empty
				// name.
				if (value == null || ((string) value).Equals(string.Empty))
				{
					return new List<string>().ToArray();
				}
				// Splitting keeps empty parts, so "a;;b" gives three entries, one of them empty.
				return ((string) value).Split(';');
			}

			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, 
			object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}

			if (destinationType == typeof(string) && value is string[])
			{
				StringBuilder str = new StringBuilder();
				foreach (string category in (string[]) value)
				{
					// Each name is followed by a separator, for example {"a","b"} builds "a;b;",
					// and the trailing separator is then trimmed to give "a;b".
					str.Append(category.ToString());
					str.Append(';');
				}
				if (str.Length > 1)
				{
					str.Remove(str.Length - 1, 1);
				}
				return str.ToString();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
