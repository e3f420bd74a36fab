// Stand-in for the host: Telerik.Framework.Web.
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Framework.Web
{
    /// <summary>An editor that sets other properties of the edited control along with its own.</summary>
    public interface IControlPropertyEditor
    {
        /// <summary>The names and values of the other properties to set.</summary>
        IDictionary<string, object> DependentProperties { get; }
    }

    /// <summary>An editor of a property value, as the dialogs that host editors see it.</summary>
    public interface IWebUITypeEditor
    {
        object Value { get; set; }
        Control TypeContainer { get; set; }
        Control HostControl { get; set; }
        bool AutoSelect { get; }
        event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    /// <summary>An editor of a property value of type T, shown by the page editor.</summary>
    public abstract class WebUITypeEditor<T> : CompositeControl, IWebUITypeEditor
    {
        public virtual T Value
        {
            get { object o = ViewState["Value"]; return o == null ? default(T) : (T)o; }
            set { ViewState["Value"] = value; }
        }

        /// <summary>Whether the editor picks a value by itself when it opens.</summary>
        public virtual bool AutoSelect
        {
            get { return false; }
            set { }
        }

        /// <summary>The control whose property is edited.</summary>
        public virtual Control HostControl { get; set; }

        public virtual UITypeEditorEditStyle GetEditStyle()
        {
            return UITypeEditorEditStyle.Modal;
        }

        public virtual void EditValue(T value)
        {
            Value = value;
        }

        /// <summary>The control whose property the editor edits (the property's owner).</summary>
        public Control TypeContainer { get; set; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>The value as an object; a value of another type is converted to T, no array to an empty one.</summary>
        object IWebUITypeEditor.Value
        {
            get { return Value; }
            set
            {
                if (value == null && typeof(T).IsArray)
                    Value = (T)(object)Array.CreateInstance(typeof(T).GetElementType(), 0);
                else if (value == null)
                    Value = default(T);
                else if (value is T)
                    Value = (T)value;
                else
                    Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
            }
        }

        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }
    }

    /// <summary>The value an editor has chosen.</summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(object value)
            : this(value, null)
        {
        }

        public ValueChangedEventArgs(object value, string providerName)
        {
            this.Value = value;
            this.ProviderName = providerName;
        }

        public object Value { get; private set; }
        public string ProviderName { get; private set; }
    }

    /// <summary>The dialog that hosts an editor: it tells when the user cancels or saves.</summary>
    public interface IWebUITypeEditorHost
    {
        event EventHandler<EventArgs> Canceled;
        event EventHandler<CancelEventArgs> Saving;
    }

    /// <summary>A control whose content comes from a provider.</summary>
    public interface IContentContainer
    {
        string ProviderName { get; }
    }
}
