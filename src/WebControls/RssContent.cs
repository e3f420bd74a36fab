using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Rss;
using Telerik.Rss.Configuration;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Represents a control which allows adding rss content to your page.
    /// </summary>
    [Obsolete]
    [DefaultProperty("Channels")]
    public class RssContent : CompositeControl
    {
        #region Member Variables

        private string providerName;
        private string feedProviderName;

        private ContentManager manager;
        private ITemplate template;
        private Container container;

        private RssFeedSettings feedSettings;

        private Guid[] selectedChannels;
        private string sortExpression;
        private string channelLink;
        private string channelTitle;
        private string channelDescription;
        private string singleItemPage;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the text that is used when the RssContent is rendered in online environment.
        /// </summary>
        /// <value>The text.</value>
        [DefaultValue("RSS Feed")]
        [Category("Appearance")]
        public virtual string Text
        {
            get
            {
                object obj2 = this.ViewState["Text"];
                if (obj2 != null)
                {
                    return (string)obj2;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["Text"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the content provider that will be used to display the Rss Content.
        /// </summary>
        /// <value>Name of the content provider.</value>
        [Category("Data")]
        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the feed rss provider.
        /// RssManager.DefaultProvider will be used if not set.
        /// </summary>
        /// <value>The name of the feed provider.</value>
        public string FeedProviderName
        {
            get { return this.feedProviderName; }
            set { this.feedProviderName = value; }
        }

        /// <summary>
        /// Gets or sets the selected channels.
        /// </summary>
        /// <value>The selected channels.</value>
        [TypeConverter("Telerik.Cms.Engine.WebControls.SelectedChannelsConverter, Telerik.Cms.Engine")]
        [WebEditor("Telerik.Cms.Engine.WebControls.RssContentSelector, Telerik.Cms.Engine")]
        public Guid[] Channels
        {
            get { return this.selectedChannels; }
            set { this.selectedChannels = value; }
        }

        /// <summary>
        /// Gets or sets the location of a control file (.ascx) to use as a template for this user control.
        /// </summary>
        /// <value>The URL to the control file.</value>
        [Category("Appearance"), DefaultValue(""), Themeable(false)]
        public virtual string TemplateUrl
        {
            get
            {
                object url = this.ViewState["TemplateUrl"];
                if (url != null)
                {
                    return (string)url;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["TemplateUrl"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the custom template to use for this user control.
        /// </summary>
        /// <remarks>
        /// This template will override any template specified by the <see cref="TemplateUrl"/> property at runtime.
        /// </remarks>
        [PersistenceMode(PersistenceMode.InnerProperty), Browsable(false), DefaultValue(null)]
        public virtual ITemplate Template
        {
            get { return this.template; }
            set { this.template = value; }
        }

        /// <summary>
        /// Gets or sets the select rss content dialog template.
        /// </summary>
        /// <value>The select rss content dialog template.</value>
        [Category("Appearance"), Browsable(true)]
        public string SelectRssContentDialogTemplate
        {
            get
            {
                object obj = this.ViewState["SelectRssContentDialogTemplate"];
                if (!string.IsNullOrEmpty((string)obj))
                {
                    return (string)obj;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["SelectRssContentDialogTemplate"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the feed items count.
        /// </summary>
        /// <value>The items.</value>
        [Category("RssSettings")]
        public int FeedItemsCount
        {
            get
            {
                object obj = this.ViewState["FeedItemsCount"];
                // Defaults to 10 items when not set.
                return obj != null ? (int)obj : 10;
            }
            set
            {
                this.ViewState["FeedItemsCount"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the content item mode.
        /// </summary>
        /// <value>The type of the syndication item.</value>
        [Category("RssSettings")]
        public Telerik.Rss.SyndicationType RssItemMode
        {
            get
            {
                object obj = this.ViewState["RssItemMode"];
                return obj != null ? (Telerik.Rss.SyndicationType)obj : default(Telerik.Rss.SyndicationType);
            }
            set
            {
                this.ViewState["RssItemMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the content metatag sort expression.
        /// </summary>
        /// <value>The sort expression.</value>
        [Category("RssSettings")]
        public string SortExpression
        {
            get { return this.sortExpression; }
            set { this.sortExpression = value; }
        }

        /// <summary>
        /// Gets or sets the URL to a link for the RSS channel.
        /// </summary>
        /// <value>The channel link.</value>
        [Category("RssSettings")]
        public string ChannelLink
        {
            get
            {
                return this.channelLink;
            }
            set
            {
                this.channelLink = value;
            }
        }

        /// <summary>
        /// Gets or sets the title of the RSS channel.
        /// </summary>
        /// <value>The channel title.</value>
        [Category("RssSettings")]
        public string ChannelTitle
        {
            get
            {
                return this.channelTitle;
            }
            set
            {
                this.channelTitle = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the RSS channel.
        /// </summary>
        /// <value>The channel description.</value>
        [Category("RssSettings")]
        public string ChannelDescription
        {
            get
            {
                return this.channelDescription;
            }
            set
            {
                this.channelDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets the single item page.
        /// </summary>
        /// <value>The single item page.</value>
        [Category("RssSettings")]
        public string SingleItemPage
        {
            get
            {
                return this.singleItemPage;
            }
            set
            {
                this.singleItemPage = value;
            }
        }

        /// <summary>
        /// Gets the feed settings.
        /// </summary>
        /// <value>The feed settings.</value>
        [Browsable(false)]
        public RssFeedSettings FeedSettings
        {
            get
            {
                // A new settings object is built on every access from the current property values.
                feedSettings = new RssFeedSettings();

                feedSettings.itemCount = this.FeedItemsCount;
                feedSettings.feedProviderName = this.feedProviderName;
                feedSettings.syndicationType = this.RssItemMode;
                feedSettings.selectedChannels = this.selectedChannels;
                feedSettings.sortExpression = this.SortExpression;

                feedSettings.channelLink = this.ChannelLink;
                feedSettings.channelTitle = this.ChannelTitle;
                feedSettings.channelDescription = this.ChannelDescription;

                if (this.singleItemPage != null)
                {
                    // A relative page is made absolute using the request's SERVER_NAME and the
                    // http scheme, because feed readers need full URLs; this also rewrites the
                    // stored field.
                    if (!this.singleItemPage.StartsWith(@"http://") && !this.singleItemPage.StartsWith(@"https://") && this.Page != null)
                    {
                        this.singleItemPage = "http://" + this.Page.Request.ServerVariables["SERVER_NAME"] + this.ResolveUrl(this.singleItemPage);
                    }

                    feedSettings.singleItemPage = this.ResolveUrl(this.singleItemPage);
                }
                else
                {
                    feedSettings.singleItemPage = string.Empty;
                }

                return feedSettings;
            }
        }
        #endregion

        #region HtmlTextWriter rendering related section

        /// <override></override>
        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Outputs server control content to a provided <see cref="T:System.Web.UI.HtmlTextWriter"/> object and stores tracing information about the control if tracing is enabled.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // make sure the control CSS class is preserved and explicitly render it instead of an ID
            // we don't need any ID attribute so better to remove it
            if (!String.IsNullOrEmpty(this.CssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
            }
        }

        /// <summary>
        /// Renders the HTML opening tag of the control to the specified writer.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"></see> that represents the output stream to render HTML content on the client.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Only render whatever is given to the control
            if (Controls.Count > 0)
            {
                base.RenderBeginTag(writer);
            }
        }

        /// <summary>
        /// Renders the HTML closing tag of the control into the specified writer.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"/> that represents the output stream to render HTML content on the client.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            // Only render whatever is given to the control
            if (Controls.Count > 0)
            {
                base.RenderEndTag(writer);
            }
        }
        #endregion

        #region Initializing and View State Management
        /// <override></override>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <override></override>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] states = (object[])savedState;
                this.providerName = (string)states[0];
            }
        }

        /// <override></override>
        protected override object SaveControlState()
        {
            // Only the provider name persists in control state; other settings come from markup or
            // view state.
            return new object[] { this.providerName };
        }

        /// <override></override>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            // Reuses the manager unless the provider name changed since it was created.
            if (this.manager == null || this.manager.Provider.Name != this.ProviderName)
            {
                this.manager = new ContentManager(this.ProviderName);
            }

            this.container = new Container(this);
            if (template == null)
            {
                // An explicit TemplateUrl wins over the provider's RSS template.
                string actualFeedTemplateUrl = string.IsNullOrEmpty(this.TemplateUrl) ? this.manager.Provider.RssTemplate : this.TemplateUrl;

                if (this.DesignMode)
                {
                    var page = new Page();
                    if (!string.IsNullOrEmpty(actualFeedTemplateUrl))
                    {
                        this.template = page.LoadTemplate(actualFeedTemplateUrl);
                    }
                    else
                    {
                        this.template = new DefaultTemplate();
                    }
                }
                else if (this.Page != null)
                {
                    // An absent template file falls back to the built-in default, which supplies
                    // the required rssLink.
                    if (File.Exists(Page.MapPath(actualFeedTemplateUrl)))
                    {
                        this.template = Page.LoadTemplate(actualFeedTemplateUrl);
                    }
                    else
                    {
                        this.template = new DefaultTemplate();
                    }
                }

            }

            // instantiate the template in the container
            this.template.InstantiateIn(this.container);

            if (this.Page != null)
            {
                this.container.RssLink.NavigateUrl = this.CreateRssUrl();

                this.AddHeaderFeedLink(this.CreateRssUrl());
            }

            if (!string.IsNullOrEmpty(this.Text))
            {
                this.container.RssLink.Text = this.Text;
            }

            this.Controls.Add(this.container);

            // The feed is registered under the lowercased URL, so lookups must lowercase the
            // requested path too.
            Telerik.Rss.RssProviderService.RegisterFeed(this.CreateRssUrl().ToLower(), this.FeedSettings);
        }

        private string CreateRssUrl()
        {
            if (this.Page != null)
            {
                string fileUrl = this.Page.Request.RawUrl;
                int queryIndex = fileUrl.IndexOf('?');
                if (queryIndex >= 0)
                {
                    fileUrl = fileUrl.Substring(0, queryIndex);
                }
                // The page extension is replaced by "/ID.rss": "/news.aspx" with ID Feed1 gives
                // "/news/Feed1.rss". A URL without an extension is kept as is.
                int extIndex = fileUrl.LastIndexOf(".");
                if (extIndex > fileUrl.LastIndexOf("/"))
                {
                    fileUrl = fileUrl.Substring(0, extIndex);
                }
                fileUrl = fileUrl + @"/" + this.ID + ".rss";

                return fileUrl;
            }

            // "#" is used when there is no page, such as at design time.
            return "#";
        }

        private void AddHeaderFeedLink(string url)
        {
            HtmlGenericControl link = new HtmlGenericControl("link");
            link.Attributes.Add("rel", "alternate");
            link.Attributes.Add("type", "application/rss+xml");
            link.Attributes.Add("title", this.ID);
            link.Attributes.Add("href", url);
            // Requires a page header control (runat="server" head), otherwise Header is null.
            this.Page.Header.Controls.Add(link);
        }

        #endregion

        #region Element templates

        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                HyperLink link = new HyperLink();
                link.ID = "rssLink";
                link.Text = Messages.Rss;
                container.Controls.Add(link);
            }
        }

        private class Container : GenericContainer<RssContent>
        {
            private HyperLink rssLink;

            public Container(RssContent owner)
                : base(owner)
            {
                // do nothing 
            }

            public HyperLink RssLink
            {
                get
                {
                    if (this.rssLink == null)
                    {
                        this.rssLink = this.FindRequiredControl<HyperLink>("rssLink");
                    }

                    return this.rssLink;
                }
            }
        }
        #endregion
    }
}
