// Stand-in for the host: Telerik.Web.UI tab strip and multi page (RadTabStrip, RadTab, RadMultiPage, RadPageView).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// Represents the method that handles the TabClick event of a <see cref="RadTabStrip"/>.
    /// </summary>
    public delegate void RadTabStripEventHandler(object sender, RadTabStripEventArgs e);

    /// <summary>
    /// Carries the tab a <see cref="RadTabStrip"/> event is about.
    /// </summary>
    public class RadTabStripEventArgs : EventArgs
    {
        private readonly RadTab tab;

        public RadTabStripEventArgs(RadTab tab)
        {
            this.tab = tab;
        }

        public RadTab Tab
        {
            get { return this.tab; }
        }
    }

    /// <summary>
    /// Horizontal alignment of the tabs in a <see cref="RadTabStrip"/>.
    /// </summary>
    public enum TabStripAlign
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// A row of tabs rendered as a list of links. A tab with a NavigateUrl is a plain link. Other
    /// tabs either post back (AutoPostBack: the tab becomes selected and TabClick is raised) or
    /// switch on the client, showing the matching page view of the RadMultiPage named by
    /// MultiPageID; the choice is posted back with the next submit. The selected index is kept
    /// in view state, and at PreRender the linked multi page is set to show the page view with the
    /// same index.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadTabStrip : WebControl, IPostBackEventHandler, IPostBackDataHandler
    {
        private static readonly object EventTabClick = new object();

        private const string SelectScript =
            "function RadTabStrip_select(link, stateId, index, pageIds) {\n" +
            "    document.getElementById(stateId).value = index;\n" +
            "    var links = link.parentNode.parentNode.getElementsByTagName('a');\n" +
            "    for (var i = 0; i < links.length; i++) {\n" +
            "        links[i].className = links[i] == link ? 'rtsLink rtsSelected' : 'rtsLink';\n" +
            "    }\n" +
            "    for (var j = 0; j < pageIds.length; j++) {\n" +
            "        var page = pageIds[j] ? document.getElementById(pageIds[j]) : null;\n" +
            "        if (page) { page.style.display = j == index ? '' : 'none'; }\n" +
            "    }\n" +
            "    return false;\n" +
            "}\n";

        private readonly RadTabCollection tabs;

        public RadTabStrip()
            : base(HtmlTextWriterTag.Div)
        {
            this.tabs = new RadTabCollection(this);
        }

        /// <summary>Raised on the postback caused by clicking a tab, after it became selected.</summary>
        public event RadTabStripEventHandler TabClick
        {
            add { this.Events.AddHandler(EventTabClick, value); }
            remove { this.Events.RemoveHandler(EventTabClick, value); }
        }

        /// <summary>The tabs, in display order.</summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public RadTabCollection Tabs
        {
            get { return this.tabs; }
        }

        /// <summary>Index of the selected tab; -1 when none.</summary>
        public int SelectedIndex
        {
            get { object value = this.ViewState["SelectedIndex"]; return value == null ? -1 : (int)value; }
            set { this.ViewState["SelectedIndex"] = value; }
        }

        /// <summary>The selected tab, or null.</summary>
        [Browsable(false)]
        public RadTab SelectedTab
        {
            get
            {
                int index = this.SelectedIndex;
                return index >= 0 && index < this.tabs.Count ? this.tabs[index] : null;
            }
        }

        /// <summary>Whether clicking a tab without NavigateUrl posts the page back.</summary>
        public bool AutoPostBack
        {
            get { object value = this.ViewState["AutoPostBack"]; return value != null && (bool)value; }
            set { this.ViewState["AutoPostBack"] = value; }
        }

        /// <summary>Whether a tab postback validates the page first.</summary>
        public bool CausesValidation
        {
            get { object value = this.ViewState["CausesValidation"]; return value == null || (bool)value; }
            set { this.ViewState["CausesValidation"] = value; }
        }

        /// <summary>ID of the RadMultiPage whose page views follow the selected tab.</summary>
        public string MultiPageID
        {
            get { return (string)this.ViewState["MultiPageID"] ?? String.Empty; }
            set { this.ViewState["MultiPageID"] = value; }
        }

        /// <summary>Horizontal alignment of the tabs.</summary>
        public TabStripAlign Align
        {
            get { object value = this.ViewState["Align"]; return value == null ? TabStripAlign.Left : (TabStripAlign)value; }
            set { this.ViewState["Align"] = value; }
        }

        protected virtual void OnTabClick(RadTabStripEventArgs e)
        {
            RadTabStripEventHandler handler = (RadTabStripEventHandler)this.Events[EventTabClick];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            if (this.Page != null)
            {
                this.Page.ClientScript.ValidateEvent(this.UniqueID, eventArgument);
            }

            int index;
            if (!Int32.TryParse(eventArgument, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) ||
                index < 0 || index >= this.tabs.Count)
            {
                return;
            }

            if (this.CausesValidation && this.Page != null)
            {
                this.Page.Validate();
            }

            this.SelectedIndex = index;
            this.OnTabClick(new RadTabStripEventArgs(this.tabs[index]));
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            // The hidden field holds the tab chosen on the client.
            int index;
            if (Int32.TryParse(postCollection[postDataKey], NumberStyles.Integer, CultureInfo.InvariantCulture, out index) &&
                index >= 0 && index < this.tabs.Count)
            {
                this.SelectedIndex = index;
            }
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            RadMultiPage multiPage = this.FindMultiPage();
            if (multiPage != null)
            {
                multiPage.SelectedIndex = this.SelectedIndex;
            }

            if (this.Page != null && !this.AutoPostBack)
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(RadTabStrip), "select", SelectScript, true);
            }
        }

        private RadMultiPage FindMultiPage()
        {
            string id = this.MultiPageID;
            if (String.IsNullOrEmpty(id))
            {
                return null;
            }

            // Looks in this control's naming container first, then in the ones above it.
            Control container = this;
            while (container != null && container != this.Page)
            {
                container = container.NamingContainer;
                if (container != null)
                {
                    RadMultiPage found = container.FindControl(id) as RadMultiPage;
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (this.Align != TabStripAlign.Left)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, this.Align == TabStripAlign.Right ? "right" : "center");
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            bool clientSwitch = !this.AutoPostBack;
            string stateId = this.ClientID + "_state";
            string pageIds = clientSwitch ? this.GetPageViewIdsScript() : null;
            int selectedIndex = this.SelectedIndex;

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtsUL");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < this.tabs.Count; i++)
            {
                RadTab tab = this.tabs[i];
                if (!tab.Visible)
                {
                    continue;
                }

                string cssClass = "rtsLink" + (i == selectedIndex ? " rtsSelected" : String.Empty);
                if (!String.IsNullOrEmpty(tab.CssClass))
                {
                    cssClass += " " + tab.CssClass;
                }

                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtsLI");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                if (!tab.Enabled || !this.IsEnabled)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass + " rtsDisabled");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                }
                else
                {
                    string index = i.ToString(CultureInfo.InvariantCulture);
                    if (!String.IsNullOrEmpty(tab.NavigateUrl))
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, this.ResolveClientUrl(tab.NavigateUrl));
                    }
                    else if (clientSwitch)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                        writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                            "return RadTabStrip_select(this, '" + stateId + "', " + index + ", " + pageIds + ");");
                    }
                    else if (this.Page != null)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Href,
                            this.Page.ClientScript.GetPostBackClientHyperlink(this, index, true));
                    }
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                writer.WriteEncodedText(tab.Text);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            if (clientSwitch)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Id, stateId);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, selectedIndex.ToString(CultureInfo.InvariantCulture));
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
        }

        /// <summary>A script array of the linked page views' client ids, by index (null for hidden ones).</summary>
        private string GetPageViewIdsScript()
        {
            StringBuilder ids = new StringBuilder("[");
            RadMultiPage multiPage = this.FindMultiPage();
            if (multiPage != null)
            {
                IList<RadPageView> pageViews = multiPage.PageViews;
                for (int i = 0; i < pageViews.Count; i++)
                {
                    if (i > 0)
                    {
                        ids.Append(",");
                    }
                    ids.Append(pageViews[i].Visible ? "'" + pageViews[i].ClientID + "'" : "null");
                }
            }
            return ids.Append("]").ToString();
        }
    }

    /// <summary>
    /// A tab of a <see cref="RadTabStrip"/>. It is drawn by its strip, not added to the control
    /// tree; its Visible, Enabled and CssClass properties apply to the rendered tab.
    /// </summary>
    public class RadTab : WebControl
    {
        /// <summary>The text of the tab.</summary>
        public string Text
        {
            get { return (string)this.ViewState["Text"] ?? String.Empty; }
            set { this.ViewState["Text"] = value; }
        }

        /// <summary>The URL the tab links to; when empty the tab selects itself.</summary>
        public string NavigateUrl
        {
            get { return (string)this.ViewState["NavigateUrl"] ?? String.Empty; }
            set { this.ViewState["NavigateUrl"] = value; }
        }

        /// <summary>Position of the tab in its strip; -1 when not in a strip.</summary>
        [Browsable(false)]
        public int Index
        {
            get { return this.Owner == null ? -1 : this.Owner.Tabs.IndexOf(this); }
        }

        internal RadTabStrip Owner { get; set; }
    }

    /// <summary>
    /// The tabs of a <see cref="RadTabStrip"/>.
    /// </summary>
    public class RadTabCollection : Collection<RadTab>
    {
        private readonly RadTabStrip owner;

        internal RadTabCollection(RadTabStrip owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, RadTab item)
        {
            base.InsertItem(index, item);
            item.Owner = this.owner;
        }

        protected override void SetItem(int index, RadTab item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = this.owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (RadTab tab in this)
            {
                tab.Owner = null;
            }
            base.ClearItems();
        }
    }

    /// <summary>
    /// A set of page views of which one is selected. Every visible page view is rendered; the
    /// others are hidden with CSS so a tab strip can switch them on the client. The selected index
    /// is kept in view state.
    /// </summary>
    [ParseChildren(typeof(RadPageView)), PersistChildren(true)]
    public class RadMultiPage : WebControl
    {
        public RadMultiPage()
            : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>The page views, in order.</summary>
        [Browsable(false)]
        public IList<RadPageView> PageViews
        {
            get
            {
                List<RadPageView> pageViews = new List<RadPageView>();
                foreach (Control control in this.Controls)
                {
                    RadPageView pageView = control as RadPageView;
                    if (pageView != null)
                    {
                        pageViews.Add(pageView);
                    }
                }
                return pageViews.AsReadOnly();
            }
        }

        internal int SelectedIndex
        {
            get { object value = this.ViewState["SelectedIndex"]; return value == null ? 0 : (int)value; }
            set { this.ViewState["SelectedIndex"] = value; }
        }

        protected override void AddParsedSubObject(object obj)
        {
            if (obj is RadPageView)
            {
                this.Controls.Add((Control)obj);
            }
            else if (!(obj is LiteralControl))
            {
                throw new HttpException("RadMultiPage can only contain RadPageView controls.");
            }
        }

        protected override void AddedControl(Control control, int index)
        {
            base.AddedControl(control, index);
            RadPageView pageView = control as RadPageView;
            if (pageView != null && pageView.SelectOnAdd)
            {
                pageView.SelectOnAdd = false;
                this.SelectedIndex = this.PageViews.IndexOf(pageView);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            IList<RadPageView> pageViews = this.PageViews;
            int selectedIndex = this.SelectedIndex;
            for (int i = 0; i < pageViews.Count; i++)
            {
                pageViews[i].RenderPageView(writer, i == selectedIndex);
            }
        }
    }

    /// <summary>
    /// A page of a <see cref="RadMultiPage"/>: a panel whose content shows when it is selected.
    /// </summary>
    [ParseChildren(false), PersistChildren(true)]
    public class RadPageView : Panel
    {
        /// <summary>Whether this is the page view its multi page shows.</summary>
        public bool Selected
        {
            get
            {
                RadMultiPage multiPage = this.Parent as RadMultiPage;
                if (multiPage == null)
                {
                    return this.SelectOnAdd;
                }
                return multiPage.SelectedIndex == multiPage.PageViews.IndexOf(this);
            }
            set
            {
                RadMultiPage multiPage = this.Parent as RadMultiPage;
                if (multiPage == null)
                {
                    this.SelectOnAdd = value;
                }
                else if (value)
                {
                    multiPage.SelectedIndex = multiPage.PageViews.IndexOf(this);
                }
                else if (this.Selected)
                {
                    multiPage.SelectedIndex = -1;
                }
            }
        }

        /// <summary>Set when Selected is set before the page view is in a multi page.</summary>
        internal bool SelectOnAdd { get; set; }

        internal void RenderPageView(HtmlTextWriter writer, bool selected)
        {
            if (selected)
            {
                this.RenderControl(writer);
                return;
            }

            // Hidden only for this rendering; the page view's own style is put back afterwards.
            string display = this.Style[HtmlTextWriterStyle.Display];
            this.Style[HtmlTextWriterStyle.Display] = "none";
            this.RenderControl(writer);
            if (display == null)
            {
                this.Style.Remove(HtmlTextWriterStyle.Display);
            }
            else
            {
                this.Style[HtmlTextWriterStyle.Display] = display;
            }
        }
    }
}
