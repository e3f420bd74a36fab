// Stand-in for the host: Telerik.Web.UI combo box (RadComboBox, RadComboBoxItem and its selection event).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// Represents the method that handles the SelectedIndexChanged event of a <see cref="RadComboBox"/>.
    /// </summary>
    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    /// <summary>
    /// Data of the SelectedIndexChanged event of a <see cref="RadComboBox"/>; the new selection is
    /// read from the sender.
    /// </summary>
    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A single-selection list. Without custom text it renders as a select element; with
    /// AllowCustomText it renders a text box with a list of suggestions, and the posted text selects
    /// the item with that text (or, with MarkFirstMatch, the first item whose text starts with it).
    /// The posted choice selects the matching item and raises SelectedIndexChanged when the
    /// selection changed. The items are kept in view state and restored on postback, unless the
    /// page has already added items to the list by the time they are needed (pages that fill the
    /// list on every request then get no duplicates).
    /// </summary>
    [ValidationProperty("SelectedValue")]
    [ParseChildren(true), PersistChildren(false)]
    public class RadComboBox : WebControl, IPostBackDataHandler
    {
        private static readonly object EventSelectedIndexChanged = new object();

        private readonly RadComboBoxItemCollection items;
        private string customText = String.Empty;
        private object[] savedItems;

        public RadComboBox()
        {
            this.items = new RadComboBoxItemCollection();
        }

        /// <summary>Raised on postback when the posted choice changed the selected item.</summary>
        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged
        {
            add { this.Events.AddHandler(EventSelectedIndexChanged, value); }
            remove { this.Events.RemoveHandler(EventSelectedIndexChanged, value); }
        }

        /// <summary>The items, in display order.</summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RadComboBoxItemCollection Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// The selected item. When no item is marked and custom text is not allowed, this is the
        /// first item, the one a select element shows; null when the list is empty.
        /// </summary>
        [Browsable(false)]
        public RadComboBoxItem SelectedItem
        {
            get
            {
                this.EnsureItemsRestored();
                foreach (RadComboBoxItem item in this.items)
                {
                    if (item.Selected)
                    {
                        return item;
                    }
                }
                return !this.AllowCustomText && this.items.Count > 0 ? this.items[0] : null;
            }
        }

        /// <summary>The value of the selected item, or an empty string.</summary>
        [Browsable(false)]
        public string SelectedValue
        {
            get
            {
                RadComboBoxItem item = this.SelectedItem;
                return item == null ? String.Empty : item.Value;
            }
        }

        /// <summary>With custom text, whether typed text selects the first item starting with it.</summary>
        public bool MarkFirstMatch
        {
            get { object value = this.ViewState["MarkFirstMatch"]; return value != null && (bool)value; }
            set { this.ViewState["MarkFirstMatch"] = value; }
        }

        /// <summary>Whether the visitor may type text that matches no item.</summary>
        public bool AllowCustomText
        {
            get { object value = this.ViewState["AllowCustomText"]; return value != null && (bool)value; }
            set { this.ViewState["AllowCustomText"] = value; }
        }

        /// <summary>The first item with the given value, or null.</summary>
        public RadComboBoxItem FindItemByValue(string value)
        {
            this.EnsureItemsRestored();
            foreach (RadComboBoxItem item in this.items)
            {
                if (item.Value == value)
                {
                    return item;
                }
            }
            return null;
        }

        protected virtual void OnSelectedIndexChanged(RadComboBoxSelectedIndexChangedEventArgs e)
        {
            RadComboBoxSelectedIndexChangedEventHandler handler =
                (RadComboBoxSelectedIndexChangedEventHandler)this.Events[EventSelectedIndexChanged];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            this.EnsureItemsRestored();
            string posted = postCollection[postDataKey];
            if (posted == null || !this.IsEnabled)
            {
                return false;
            }

            RadComboBoxItem previous = this.SelectedItem;
            RadComboBoxItem chosen = this.AllowCustomText ? this.FindItemByTypedText(posted) : this.FindItemByValue(posted);
            if (chosen != null && chosen.Enabled)
            {
                chosen.Selected = true;
                this.customText = String.Empty;
            }
            else if (this.AllowCustomText)
            {
                this.items.ClearSelection();
                this.customText = posted;
            }
            return this.SelectedItem != previous;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            this.OnSelectedIndexChanged(new RadComboBoxSelectedIndexChangedEventArgs());
        }

        private RadComboBoxItem FindItemByTypedText(string text)
        {
            foreach (RadComboBoxItem item in this.items)
            {
                if (String.Equals(item.Text, text, StringComparison.CurrentCultureIgnoreCase))
                {
                    return item;
                }
            }
            if (this.MarkFirstMatch && text.Length > 0)
            {
                foreach (RadComboBoxItem item in this.items)
                {
                    if (item.Text.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.EnsureItemsRestored();
        }

        /// <summary>Puts back the items saved in view state, unless the page has added items itself.</summary>
        private void EnsureItemsRestored()
        {
            object[] saved = this.savedItems;
            if (saved == null)
            {
                return;
            }
            this.savedItems = null;
            if (this.items.Count > 0)
            {
                return;
            }
            foreach (object[] state in saved)
            {
                RadComboBoxItem item = new RadComboBoxItem((string)state[0], (string)state[1]);
                item.Enabled = (bool)state[3];
                item.Style.Value = (string)state[4];
                item.Selected = (bool)state[2];
                this.items.Add(item);
            }
        }

        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            object itemState = this.savedItems;
            if (this.items.Count > 0)
            {
                object[] saved = new object[this.items.Count];
                for (int i = 0; i < this.items.Count; i++)
                {
                    RadComboBoxItem item = this.items[i];
                    saved[i] = new object[] { item.Text, item.Value, item.Selected, item.Enabled, item.Style.Value };
                }
                itemState = saved;
            }
            if (baseState == null && itemState == null)
            {
                return null;
            }
            return new Pair(baseState, itemState);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = savedState as Pair;
            if (pair == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(pair.First);
            this.savedItems = (object[])pair.Second;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return this.AllowCustomText ? HtmlTextWriterTag.Input : HtmlTextWriterTag.Select; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
            if (this.AllowCustomText)
            {
                RadComboBoxItem selected = this.SelectedItem;
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, selected == null ? this.customText : selected.Text);
                writer.AddAttribute("list", this.ClientID + "_items");
                writer.AddAttribute(HtmlTextWriterAttribute.AutoComplete, "off");
            }
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (this.AllowCustomText)
            {
                // The suggestions: the texts of the enabled items.
                writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID + "_items");
                writer.RenderBeginTag("datalist");
                foreach (RadComboBoxItem item in this.items)
                {
                    if (item.Enabled)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Text);
                        writer.RenderBeginTag(HtmlTextWriterTag.Option);
                        writer.RenderEndTag();
                    }
                }
                writer.RenderEndTag();
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (this.AllowCustomText)
            {
                return;
            }

            RadComboBoxItem selected = this.SelectedItem;
            foreach (RadComboBoxItem item in this.items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value);
                if (item == selected)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                }
                if (!item.Enabled)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                }
                string style = item.Style.Value;
                if (!String.IsNullOrEmpty(style))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Style, style);
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text);
                writer.RenderEndTag();
            }
        }
    }

    /// <summary>
    /// An item of a <see cref="RadComboBox"/>: text, value, selection and enabled flags, and CSS
    /// styles for its option.
    /// </summary>
    public class RadComboBoxItem
    {
        private readonly System.Web.UI.AttributeCollection attributes = new System.Web.UI.AttributeCollection(new StateBag(true));
        private string text = String.Empty;
        private string value;
        private bool selected;
        private bool enabled = true;

        public RadComboBoxItem()
        {
        }

        public RadComboBoxItem(string text, string value)
        {
            this.Text = text;
            this.Value = value;
        }

        /// <summary>The text shown.</summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value ?? String.Empty; }
        }

        /// <summary>The value posted back; the text when no value was set.</summary>
        public string Value
        {
            get { return this.value ?? this.text; }
            set { this.value = value; }
        }

        /// <summary>Whether the item is selected. Selecting it unselects the other items of its combo box.</summary>
        public bool Selected
        {
            get { return this.selected; }
            set
            {
                if (value && this.Owner != null)
                {
                    this.Owner.ClearSelection();
                }
                this.selected = value;
            }
        }

        /// <summary>Whether the item can be chosen.</summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>CSS styles of the item's option.</summary>
        public CssStyleCollection Style
        {
            get { return this.attributes.CssStyle; }
        }

        internal RadComboBoxItemCollection Owner { get; set; }
    }

    /// <summary>
    /// The items of a <see cref="RadComboBox"/>. Adding a selected item unselects the others.
    /// </summary>
    public class RadComboBoxItemCollection : Collection<RadComboBoxItem>
    {
        internal void ClearSelection()
        {
            foreach (RadComboBoxItem item in this)
            {
                item.Selected = false;
            }
        }

        protected override void InsertItem(int index, RadComboBoxItem item)
        {
            if (item.Selected)
            {
                this.ClearSelection();
            }
            base.InsertItem(index, item);
            item.Owner = this;
        }

        protected override void SetItem(int index, RadComboBoxItem item)
        {
            this[index].Owner = null;
            if (item.Selected)
            {
                this.ClearSelection();
            }
            base.SetItem(index, item);
            item.Owner = this;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (RadComboBoxItem item in this)
            {
                item.Owner = null;
            }
            base.ClearItems();
        }
    }
}
