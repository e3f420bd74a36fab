// Stand-in for the host: the page store. It keeps, per page of the site (its application-relative
// path) and control ID, the properties of the control that the page editor changed, as strings, in
// App_Data/Pages.xml; the editable pages (CmsPage) apply them to their controls on each request.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using Telerik.Web;

namespace Telerik.Cms.Web
{
    /// <summary>A control of a page as the store keeps it: its type and its changed properties.</summary>
    internal class StoredControl
    {
        public string ID { get; set; }
        public string TypeName { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }

    /// <summary>A page of the store: its id, its path and its controls.</summary>
    internal class StoredPage
    {
        public Guid ID { get; set; }
        public string Path { get; set; }
        public List<StoredControl> Controls { get; set; }
    }

    /// <summary>The pages and controls that the page editor has changed, kept in App_Data/Pages.xml.</summary>
    internal static class PageStore
    {
        private static readonly object syncRoot = new object();
        private static List<StoredPage> pages;

        private static string FileName
        {
            get { return HostingEnvironment.MapPath("~/App_Data/Pages.xml"); }
        }

        /// <summary>Copies of the stored pages.</summary>
        public static List<StoredPage> GetPages()
        {
            lock (syncRoot)
            {
                List<StoredPage> copies = new List<StoredPage>();
                foreach (StoredPage page in Pages)
                    copies.Add(Copy(page));
                return copies;
            }
        }

        /// <summary>Copies of the stored controls of the page.</summary>
        public static List<StoredControl> GetControls(string path)
        {
            lock (syncRoot)
            {
                StoredPage page = Pages.Find(delegate(StoredPage p) { return string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase); });
                return page == null ? new List<StoredControl>() : Copy(page).Controls;
            }
        }

        /// <summary>Stores the properties given for the control (with the others it has) and writes the file.</summary>
        public static void SaveControl(string path, string controlId, string typeName, IDictionary<string, string> properties)
        {
            lock (syncRoot)
            {
                StoredControl control = Find(path, controlId, true);
                control.TypeName = typeName;
                foreach (KeyValuePair<string, string> property in properties)
                    control.Properties[property.Key] = property.Value;
                Write();
            }
        }

        private static List<StoredPage> Pages
        {
            get
            {
                if (pages == null)
                    pages = Read();
                return pages;
            }
        }

        private static StoredControl Find(string path, string controlId, bool create)
        {
            StoredPage page = Pages.Find(delegate(StoredPage p) { return string.Equals(p.Path, path, StringComparison.OrdinalIgnoreCase); });
            if (page == null)
            {
                if (!create)
                    return null;
                page = new StoredPage { ID = Guid.NewGuid(), Path = path, Controls = new List<StoredControl>() };
                Pages.Add(page);
            }
            StoredControl control = page.Controls.Find(delegate(StoredControl c) { return c.ID == controlId; });
            if (control == null && create)
            {
                control = new StoredControl { ID = controlId, Properties = new Dictionary<string, string>() };
                page.Controls.Add(control);
            }
            return control;
        }

        private static StoredPage Copy(StoredPage page)
        {
            StoredPage copy = new StoredPage { ID = page.ID, Path = page.Path, Controls = new List<StoredControl>() };
            foreach (StoredControl control in page.Controls)
                copy.Controls.Add(new StoredControl { ID = control.ID, TypeName = control.TypeName, Properties = new Dictionary<string, string>(control.Properties) });
            return copy;
        }

        private static List<StoredPage> Read()
        {
            List<StoredPage> result = new List<StoredPage>();
            if (!File.Exists(FileName))
                return result;
            XmlDocument document = new XmlDocument();
            document.Load(FileName);
            foreach (XmlElement pageElement in document.DocumentElement.SelectNodes("page"))
            {
                StoredPage page = new StoredPage { ID = new Guid(pageElement.GetAttribute("id")), Path = pageElement.GetAttribute("path"), Controls = new List<StoredControl>() };
                foreach (XmlElement controlElement in pageElement.SelectNodes("control"))
                {
                    StoredControl control = new StoredControl { ID = controlElement.GetAttribute("id"), TypeName = controlElement.GetAttribute("type"), Properties = new Dictionary<string, string>() };
                    foreach (XmlElement property in controlElement.SelectNodes("property"))
                        control.Properties[property.GetAttribute("name")] = property.InnerText;
                    page.Controls.Add(control);
                }
                result.Add(page);
            }
            return result;
        }

        private static void Write()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("pages");
            document.AppendChild(root);
            foreach (StoredPage page in Pages)
            {
                XmlElement pageElement = document.CreateElement("page");
                pageElement.SetAttribute("id", page.ID.ToString());
                pageElement.SetAttribute("path", page.Path);
                foreach (StoredControl control in page.Controls)
                {
                    XmlElement controlElement = document.CreateElement("control");
                    controlElement.SetAttribute("id", control.ID);
                    controlElement.SetAttribute("type", control.TypeName);
                    foreach (KeyValuePair<string, string> property in control.Properties)
                    {
                        XmlElement propertyElement = document.CreateElement("property");
                        propertyElement.SetAttribute("name", property.Key);
                        propertyElement.InnerText = property.Value;
                        controlElement.AppendChild(propertyElement);
                    }
                    pageElement.AppendChild(controlElement);
                }
                root.AppendChild(pageElement);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            document.Save(FileName);
        }
    }

    /// <summary>
    /// Reads and sets the properties of a control as strings, through their type converters (a
    /// property's own TypeConverter attribute first). A property whose type is a control (other than
    /// a page or user control) is kept by its own properties, as "Property.SubProperty".
    /// </summary>
    internal static class ControlProperties
    {
        /// <summary>The writable properties of the control that convert to and from strings.</summary>
        public static Dictionary<string, string> Read(Control control)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control))
            {
                if (property.IsReadOnly)
                    continue;
                if (IsNested(property))
                {
                    object value = property.GetValue(control);
                    if (value == null)
                        continue;
                    foreach (PropertyDescriptor sub in TypeDescriptor.GetProperties(value))
                        if (IsConvertible(sub))
                            result[property.Name + "." + sub.Name] = sub.Converter.ConvertToInvariantString(sub.GetValue(value));
                }
                else if (IsConvertible(property))
                {
                    result[property.Name] = property.Converter.ConvertToInvariantString(property.GetValue(control));
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the properties of the control from their strings, in the order in which the control
        /// declares them; a property that another one set after it has changed (two properties that
        /// keep the same value) is set again.
        /// </summary>
        public static void Apply(Control control, IDictionary<string, string> values)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(control);
            foreach (PropertyDescriptor property in properties)
            {
                if (property.IsReadOnly)
                    continue;
                string text;
                if (values.TryGetValue(property.Name, out text))
                    property.SetValue(control, property.Converter.ConvertFromInvariantString(text));
                object owner = IsNested(property) ? property.GetValue(control) : null;
                if (owner == null)
                    continue;
                foreach (PropertyDescriptor sub in TypeDescriptor.GetProperties(owner))
                    if (!sub.IsReadOnly && values.TryGetValue(property.Name + "." + sub.Name, out text))
                        sub.SetValue(owner, sub.Converter.ConvertFromInvariantString(text));
            }
            foreach (PropertyDescriptor property in properties)
            {
                string text;
                if (IsConvertible(property) && values.TryGetValue(property.Name, out text)
                    && property.Converter.ConvertToInvariantString(property.GetValue(control)) != text)
                    property.SetValue(control, property.Converter.ConvertFromInvariantString(text));
            }
        }

        /// <summary>The values of <paramref name="current"/> that differ from those of <paramref name="baseline"/>.</summary>
        public static Dictionary<string, string> Changed(IDictionary<string, string> baseline, IDictionary<string, string> current)
        {
            Dictionary<string, string> changed = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in current)
            {
                string old;
                if (!baseline.TryGetValue(pair.Key, out old) || old != pair.Value)
                    changed[pair.Key] = pair.Value;
            }
            return changed;
        }

        /// <summary>The values of the properties marked CmsPersistable(true): they are stored whether they changed or not.</summary>
        public static Dictionary<string, string> Persistable(Control control, IDictionary<string, string> current)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control))
            {
                CmsPersistableAttribute persistable = (CmsPersistableAttribute)property.Attributes[typeof(CmsPersistableAttribute)];
                if (persistable != null && persistable.Persistable && current.ContainsKey(property.Name))
                    result[property.Name] = current[property.Name];
            }
            return result;
        }

        private static bool IsNested(PropertyDescriptor property)
        {
            return typeof(Control).IsAssignableFrom(property.PropertyType) && !typeof(TemplateControl).IsAssignableFrom(property.PropertyType);
        }

        private static bool IsConvertible(PropertyDescriptor property)
        {
            return !property.IsReadOnly && !IsNested(property)
                && property.Converter.CanConvertFrom(typeof(string)) && property.Converter.CanConvertTo(typeof(string));
        }
    }
}
