/*
 * Converts a set of channel ids between Guid[] and a semicolon-separated string. Each part of the
 * string is trimmed and empty parts are skipped. Writing back puts a semicolon after every id, so
 * the output reads back as the same ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Rss;
using Telerik.Framework.Web;


namespace Telerik.Cms.Engine.WebControls
{
    public class SelectedChannelsConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                List<Guid> ids = new List<Guid>();
                // Splitting "a; b;" gives "a", " b" and "". Trimming and the empty check keep only
                // the two ids. Text that is not a valid Guid makes the Guid constructor throw
                // FormatException.
                string[] idsString = ((string)value).Split(';');
                string id;
                foreach (string idStr in idsString)
                {
                    id = idStr.Trim();
                    if (!string.IsNullOrEmpty(id))
                    {
                        ids.Add(new Guid(id));
                    }
                }
                return ids.ToArray();
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // Only a Guid[] going to string is handled here. Every other pair goes to the base
            // converter.
            if (destinationType == typeof(String) && value is Guid[])
            {
                StringBuilder builder = new StringBuilder();
                foreach (Guid id in (Guid[])value)
                {
                    builder.Append(id.ToString());
                    // The separator follows every id, including the last, so two ids give
                    // "id1;id2;" and an empty array gives an empty string.
                    builder.Append(';');
                }
                return builder.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
