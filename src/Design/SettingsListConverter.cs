using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using Telerik.Cms.Engine.WebControls.Design.Settings;

namespace Telerik.Cms.Engine.Design
{
    /// <summary>
    /// The SettingsListConverter class is used to convert lists of designer setting values
    /// to and from a designer-persistable string format.
    /// </summary>
    public class SettingsListConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to
        /// the converter's native type.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type"></see> that represents the type you want to convert from.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are accepted as input besides what the base converter allows;
            // ConvertFrom turns them into a settings list.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type,
        /// using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="destinationType">A <see cref="T:System.Type"></see> that represents the type you want to convert to.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // ConvertTo handles only string itself and leaves every other target to the base
            // converter, so only the targets the base converter supports are advertised.
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts the given object to the converter's native type.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"></see> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value becomes the empty string, so it yields an empty list instead of
            // reaching the base converter.
            if (value == null)
            {
                value = string.Empty;
            }

            // string to settings
            if (value is string)
            {
                return DeserializeDesignerSettings(value.ToString());
            }
            
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"></see> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo"></see>. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object"></see> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type"></see> to convert the value parameter to.</param>
        /// <returns>
        /// An <see cref="T:System.Object"></see> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// The destinationType parameter is null.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The conversion cannot be performed.
        /// </exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // Only a List of BaseSettingValue is serialized; any other value or target type falls
            // through to the base converter.
            if (destinationType == typeof(string) && value is List<BaseSettingValue>)
            {
                return SerializeDesignerSettings((List<BaseSettingValue>)value);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Serializes the list of designer settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>The serialized settings.</returns>
        private string SerializeDesignerSettings(List<BaseSettingValue> settings)
        {
            // This needs a current HttpContext, because the known types and the serializer are
            // shared through the ASP.NET cache.
            try
            {
                
                //Cache the Serializer, and the settings types.
                bool changed = false;
                // Only the types present in this list are collected, and the cached type set only
                // ever grows by merging them in.
                Type[] listTypes = GetSettingTypes(settings);
                Type[] cachedTypes = HttpContext.Current.Cache.Get("SettingsSerializedTypes") as Type[];
                Type[] types = listTypes;
                // With no cached set yet, this list's types become the set, and changed forces a
                // new serializer.
                if (cachedTypes == null)
                {
                    changed = true;
                    HttpContext.Current.Cache["SettingsSerializedTypes"] = listTypes;
                }
                else
                {
                    // Types not already cached are appended, so the order of earlier types is kept
                    // and no type is added twice.
                    List<Type> mergedTypes = new List<Type>(cachedTypes);
                    types = cachedTypes;
                    foreach (Type type in listTypes)
                    {
                        bool found = false;
                        foreach (Type tFound in cachedTypes)
                        {
                            if (type.Equals(tFound))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            changed = true;
                            mergedTypes.Add(type);
                        }
                    }

                    if (changed == true)
                    {
                        HttpContext.Current.Cache["SettingsSerializedTypes"] = mergedTypes.ToArray();
                        types = mergedTypes.ToArray();
                    }
                }
                
                string result = null;
                MemoryStream stream = new MemoryStream();
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false));
                XmlSerializer ser;
                // The serializer is rebuilt whenever the type set grew, so it always knows every
                // derived type seen so far; a stale one would fail on unknown subtypes.
                if (HttpContext.Current.Cache.Get("SettingsSerializer") == null || changed == true)
                {
                    ser = new XmlSerializer(typeof(List<BaseSettingValue>), types);
                    HttpContext.Current.Cache["SettingsSerializer"] = ser;
                }
                else
                {
                    ser = HttpContext.Current.Cache.Get("SettingsSerializer") as XmlSerializer;
                }
                
                // The cache can evict the entry between writing and reading it, so the result is
                // checked before use.
                if (ser != null)
                {
                    ser.Serialize(writer, settings);

                    // This reads the writer's own MemoryStream so the bytes include everything the
                    // serializer wrote.
                    stream = (MemoryStream)writer.BaseStream;

                    // The writer's encoding writes no byte order mark, so the text starts with the
                    // XML declaration that the reader expects.
                    result = UTF8ByteArrayToString(stream.ToArray());
                    return result.Trim();
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                // Only the message is kept, so the original exception type and stack trace are
                // lost.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deserializes the designer settings.
        /// </summary>
        /// <param name="settingsCollection">The settings collection.</param>
        /// <returns>The deserialized settings.</returns>
        private List<BaseSettingValue> DeserializeDesignerSettings(string settingsCollection)
        {
            // Null or empty text yields an empty list without touching the cache.
            if (string.IsNullOrEmpty(settingsCollection))
            {
                return new List<BaseSettingValue>();
            }

            try
            {

                bool changed = false;
                // The type names are read from the XML text itself, so types never seen in this
                // process can still be deserialized.
                Type[] listTypes = GetSettingTypes(settingsCollection);
                Type[] cachedTypes = HttpContext.Current.Cache.Get("SettingsSerializedTypes") as Type[];
                Type[] types = listTypes;
                if (cachedTypes == null)
                {
                    changed = true;
                    HttpContext.Current.Cache["SettingsSerializedTypes"] = listTypes;
                }
                else
                {
                    List<Type> mergedTypes = new List<Type>(cachedTypes);
                    types = cachedTypes;
                    foreach (Type type in listTypes)
                    {
                        bool found = false;
                        foreach (Type tFound in cachedTypes)
                        {
                            if (type.Equals(tFound))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            changed = true;
                            mergedTypes.Add(type);
                        }
                    }

                    if (changed == true)
                    {
                        HttpContext.Current.Cache["SettingsSerializedTypes"] = mergedTypes.ToArray();
                        types = mergedTypes.ToArray();
                    }
                }

                XmlSerializer ser;
                if (HttpContext.Current.Cache.Get("SettingsSerializer") == null || changed == true)
                {
                    ser = new XmlSerializer(typeof(List<BaseSettingValue>), types);
                    HttpContext.Current.Cache["SettingsSerializer"] = ser;
                }
                else
                {
                    ser = HttpContext.Current.Cache.Get("SettingsSerializer") as XmlSerializer;
                }
                 
                if (ser != null)
                {
                    // The text is turned back into UTF-8 bytes so the serializer reads it as a
                    // byte stream.
                    MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(settingsCollection));

                    return (List<BaseSettingValue>)ser.Deserialize(stream);
                }

                return new List<BaseSettingValue>();
            }
            catch (InvalidOperationException ex)
            {
                 throw new NotSupportedException(ex.Message, ex);
            }

        }

        /// <summary>
        /// UTF8s the byte array to string.
        /// </summary>
        /// <param name="characters">The characters.</param>
        /// <returns>The decoded string.</returns>
        string UTF8ByteArrayToString(byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }

        /// <summary>
        /// Strings to UTF8 byte array.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        /// <returns>The encoded bytes.</returns>
        byte[] StringToUTF8ByteArray(string xmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(xmlString);
        }

        /// <summary>
        /// Gets the setting types.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns>The distinct types of the settings.</returns>
        private Type[] GetSettingTypes(List<BaseSettingValue> settings)
        {
            List<Type> types = new List<Type>();
            // Each distinct runtime type appears once, in order of first appearance.
            foreach (BaseSettingValue setting in settings)
            {
                if (!types.Contains(setting.GetType()))
                {
                    types.Add(setting.GetType());
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// Gets the setting types.
        /// </summary>
        /// <param name="serializedSettings">The serialized settings.</param>
        /// <returns>The distinct types named in the serialized settings.</returns>
        private Type[] GetSettingTypes(string serializedSettings)
        {
            List<Type> types = new List<Type>();

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;


            // XML that is not well formed makes Read throw XmlException, which the caller does not
            // catch.
            XmlReader reader = XmlReader.Create(new StringReader(serializedSettings.Trim()), settings);
                
            while (reader.Read())
            {
                // Every element named SettingTypeName is read as a type name, at any depth in the
                // document.
                if (reader.Name == "SettingTypeName")
                {
                    string typeName = reader.ReadElementContentAsString();
                    // Names that cannot be resolved give null and are skipped, not treated as an
                    // error.
                    Type type = Type.GetType(typeName);
                    if (type != null && !types.Contains(type))
                    {
                        types.Add(type);
                    }
                }
            }

            // These two types are always included, even when the text names no types.
            if(!types.Contains(typeof(TextSettingValue)))
                types.Add(typeof(TextSettingValue));
            if (!types.Contains(typeof(ContentSettingValue)))
                types.Add(typeof(ContentSettingValue));

            return types.ToArray();
        }

        /// <summary>
        /// Types to string array.
        /// </summary>
        /// <param name="types">The types.</param>
        /// <returns>The full names of the types.</returns>
        private string[] TypesToStringArray(Type[] types)
        {
            // Full names do not include the assembly, so resolving them again with Type.GetType
            // can fail for types outside the calling assembly.
            List<String> sTypes = new List<String>();
            foreach (Type type in types)
            {
                sTypes.Add(type.FullName);                
            }
            return sTypes.ToArray();
        }

        /// <summary>
        /// Strings to types array.
        /// </summary>
        /// <param name="types">The types.</param>
        /// <returns>The resolved types.</returns>
        private Type[] StringToTypesArray(String[] types)
        {
            List<Type> theTypes = new List<Type>();
            foreach (String type in types)
            {
                // Names that do not resolve add null entries to the result.
                theTypes.Add(Type.GetType(type));
            }
            return theTypes.ToArray();
        }

    }
}
