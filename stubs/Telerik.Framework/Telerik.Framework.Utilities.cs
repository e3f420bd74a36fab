// Stand-in for the host: Telerik.Framework.Utilities.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Framework.Utilities
{
    /// <summary>
    /// Converts between Guid[] and a string of GUIDs. Writes them separated by commas; reads commas,
    /// semicolons or white space as separators and skips empty entries.
    /// </summary>
    public class GuidArrayConverter : TypeConverter
    {
        private static readonly char[] Separators = new char[] { ',', ';', ' ', '\t', '\r', '\n' };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            List<Guid> ids = new List<Guid>();
            foreach (string part in text.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                ids.Add(new Guid(part));
            }
            return ids.ToArray();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && (value == null || value is Guid[]))
            {
                if (value == null)
                {
                    return string.Empty;
                }
                Guid[] ids = (Guid[])value;
                string[] parts = new string[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    parts[i] = ids[i].ToString();
                }
                return string.Join(",", parts);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
