using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// This is a dynamic hyperlink that links to a content item (Sitefinity page).
    /// </summary>
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:DynamicHyperLink runat=\"server\">DynamicHyperLink</{0}:DynamicHyperLink>")]
    [ParseChildren(false)]
    public class DynamicHyperLink : WebControl
    {
        /// <summary>
        /// These four fields live in control state. They survive postbacks even with view state
        /// disabled on the page.
        /// </summary>
        private Guid pageId;
        private string cmsPageCulture;
        private string navigateUrl = string.Empty;
        private bool useAsDynamicLink = true;       

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> class.
        /// </summary>
        public DynamicHyperLink() :
            base(HtmlTextWriterTag.A)
        {
        }


        /// <summary>
        /// Gets or sets the image that is displayed by the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The location (URL) of the image file that is displayed by the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control through its <see cref="T:System.Web.UI.WebControls.ImageUrlEditor"></see> class. The default is <see cref="F:System.String.Empty"></see>.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">The path is not a physical path within the current application directory.</exception><exception cref="T:System.InvalidOperationException">The <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control was unable to map the path to a physical location on the server.</exception>
        [WebSysDescriptionAttribute("HyperLink_ImageUrl")]
        [Editor("System.Web.UI.Design.ImageUrlEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [UrlProperty]
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public virtual string ImageUrl
        {
            get
            {
                string imageUrl = (string)this.ViewState["ImageUrl"];
                if (imageUrl != null)
                    return imageUrl;
                return string.Empty;
            }
            set
            {
                this.ViewState["ImageUrl"] = value;
            }
        }


        /// <summary>
        /// Gets or sets the target URL of the link specified in the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The target URL. The default is <see cref="F:System.String.Empty"></see>.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">The path is not a physical path within the current application directory.</exception><exception cref="T:System.InvalidOperationException">The <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control was unable to map the path to a physical location on the server.</exception>
        [UrlProperty]
        [WebEditorAttribute("Telerik.Cms.Web.UI.DhlUrlEditor, Telerik.Cms")]
        [Bindable(true)]
        [WebSysDescriptionAttribute("HyperLink_NavigateUrl")]
        [Category("Navigation")]
        [DefaultValue("")]
        public string NavigateUrl
        {
            get { return this.navigateUrl; }
            set { this.navigateUrl = value; }
        }

        /// <summary>
        /// Gets or sets the id of the page that the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control will navigate to.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// 
        /// The page id. 
        /// </returns>
        [TypeConverterAttribute("Telerik.Cms.Web.UI.GuidTypeConverter, Telerik.Cms")]
        [WebEditorAttribute("Telerik.Cms.Web.UI.DhlIdEditor, Telerik.Cms")]
        [Category("Navigation")]
        [DefaultValue(typeof(Guid), "00000000-0000-0000-0000-000000000000")]
        public Guid PageId
        {
            get { return this.pageId; }
            set { this.pageId = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the NavigateUrl property should be treated as a link to CMS page or as its own.
        /// </summary>
        /// <value>
        /// 	<c>true</c> when NavigateUrl property is a link to a CMS page; otherwise, <c>false</c>.
        /// </value>
        [Category("Navigation")]
        [DefaultValue(true)]
        public bool UseAsDynamicLink
        {
            get { return this.useAsDynamicLink; }
            set { this.useAsDynamicLink = value; }
        }


        /// <summary>
        /// Gets or sets the target window or frame in which to load the URL.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The target window or frame in which to load the Web page linked to when the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control is clicked. The default is <see cref="F:System.String.Empty"></see>, which loads the page into the current browser window.
        /// </returns>
        [WebSysDescriptionAttribute("HyperLink_Target")]
        [TypeConverter(typeof(TargetConverter))]
        [Category("Navigation")]
        [DefaultValue("")]
        public string Target
        {
            get
            {
                string target = (string)this.ViewState["Target"];
                if (target != null)
                    return target;
                return string.Empty;
            }
            set
            {
                this.ViewState["Target"] = value;
            }
        }


        /// <summary>
        /// Gets or sets the text caption for the link.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// If the <see cref="P:System.Web.UI.WebControls.HyperLink.Text"></see> and <see cref="P:System.Web.UI.WebControls.HyperLink.ImageUrl"></see> properties are both set, the <see cref="P:System.Web.UI.WebControls.HyperLink.Text"></see> property takes precedence. The default is <see cref="F:System.String.Empty"></see>.
        /// </returns>
        [PersistenceModeAttribute(PersistenceMode.InnerDefaultProperty)]
        [WebSysDescriptionAttribute("HyperLink_Text")]
        [Localizable(true)]
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Navigation")]
        public virtual string Text
        {
            get
            {
                object text = this.ViewState["Text"];
                if (text != null)
                    return (string)text;
                return string.Empty;
            }
            set
            {
                // Text and child controls are mutually exclusive. Setting Text discards any parsed
                // children.
                if (this.HasControls())
                    this.Controls.Clear();
                this.ViewState["Text"] = value;
            }
        }


        /// <summary>
        /// Outputs the opening <see cref="T:System.Web.UI.HtmlTextWriterTag.A"></see> tag along with its attributes.
        /// </summary>
        /// <param name="writer">An <see cref="T:System.Web.UI.HtmlTextWriter"></see> that represents the output stream to render HTML content on the client.</param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // This marks the link disabled when its own Enabled is true but a disabled parent
            // makes IsEnabled false.
            if (base.Enabled && !this.IsEnabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");

            base.AddAttributesToRender(writer);
            string value = this.NavigateUrl;
            // No href is written when NavigateUrl is empty or the link is disabled, even if PageId
            // is set.
            if ((value.Length > 0) && this.IsEnabled)
            {
                // A dynamic link with a PageId becomes a bracketed provider token followed by the
                // id. GetItemUrl splits that token back apart to look up the page.
                string absoluteUrl = !useAsDynamicLink || this.PageId == Guid.Empty ? value : String.Format("[Sitefinity]{0}", this.PageId.ToString());
                string renderedUrl = this.GetItemUrl(absoluteUrl, true);
                
                writer.AddAttribute(HtmlTextWriterAttribute.Href, renderedUrl);  
            }

            value = this.Target;
            if (value.Length > 0)
                writer.AddAttribute(HtmlTextWriterAttribute.Target, value);
        }


        /// <summary>
        /// Adds parsed content to the <see cref="T:System.Web.UI.WebControls.HyperLink"></see> control.
        /// </summary>
        /// <param name="obj">An object that represents the parsed content.</param>
        protected override void AddParsedSubObject(object obj)
        {
            // Once children exist, everything parsed is added as a child.
            if (this.HasControls())
            {
                base.AddParsedSubObject(obj);
            }
            else
            {
                if (obj is LiteralControl)
                {
                    // Before that, the first literal becomes Text.
                    this.Text = ((LiteralControl)obj).Text;
                }
                else
                {
                    // When a non-literal child arrives, any earlier Text is moved into a leading
                    // LiteralControl first, which keeps the markup order.
                    string text = this.Text;

                    if (text.Length != 0)
                    {
                        this.Text = string.Empty;
                        base.AddParsedSubObject(new LiteralControl(text));
                    }

                    base.AddParsedSubObject(obj);
                }
            }
        }


        /// <summary>
        /// Loads saved state information.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Object"></see> that represents the control state to be restored.</param>
        protected override void LoadViewState(object savedState)
        {
            if (savedState != null)
            {
                base.LoadViewState(savedState);
                string text = (string)this.ViewState["Text"];
                if (text != null)
                    this.Text = text;
            }
        }


        /// <summary>
        /// Renders the control to the specified HTML writer.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.Web.UI.HtmlTextWriter"></see> that represents the output stream to render HTML content on the client.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            string imageUrl = this.ImageUrl;
            // ImageUrl takes precedence over both Text and child controls. The image is rendered
            // with no alternate text.
            if (imageUrl.Length > 0)
            {
                Image image = new Image();
                image.ImageUrl = this.GetItemUrl(imageUrl, true);
                image.RenderControl(writer);
            }
            else
            {
                if (base.HasControls())
                {
                    base.RenderContents(writer);
                }
                else
                {
                    writer.Write(this.Text);
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Control state must be requested during Init. Otherwise SaveControlState and
                // LoadControlState are never called.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // The array order must match SaveControlState exactly: url, page id, dynamic flag,
                // culture.
                object[] savedValues = (object[])savedState;
                this.navigateUrl = (string)savedValues[0];
                this.pageId = (Guid)savedValues[1];
                this.useAsDynamicLink = (bool)savedValues[2];
                this.cmsPageCulture = (string)savedValues[3];
            }
        }

        protected override object SaveControlState()
        {
            object[] objectsToSave = new object[4];
            objectsToSave[0] = this.navigateUrl;
            objectsToSave[1] = this.pageId;
            objectsToSave[2] = this.useAsDynamicLink;
            objectsToSave[3] = this.cmsPageCulture;

            return objectsToSave;
        }
        

        private string GetItemUrl(string val, bool resolveAsAbsoluteUrl)
        {
            // App-relative paths are resolved against the control's location before any token
            // parsing.
            if (val.StartsWith("~/"))
            {
                return this.ResolveUrl(val);
            }

            int idx = val.IndexOf("]");
            // Values that do not start with "[" or lack "]" count as plain URLs and are returned as they are.
            if (idx < 0 || !val.StartsWith("["))
            {
                return val;
            }
            
            // The provider name sits between the leading character and the first "]". In "[X]id"
            // it is "X". The Guid constructor throws if the rest is not a valid Guid.
            string providerName = val.Substring(1, idx - 1);
            string guidVal = val.Substring(idx + 1);
            Guid itemId = new Guid(guidVal);

            if (ContentManager.Providers.ContainsKey(providerName))
            {
                IContent item = ContentManager.Providers[providerName].GetContent(itemId);
                if (item != null)
                {
                    return VirtualPathUtility.ToAbsolute(item.UrlWithExtension, this.Context.Request.ApplicationPath);
                }
            }
            else
            {
                // Names that are not registered content providers are looked up as CMS pages by
                // id.
                string url = Telerik.Cms.Web.CmsHelper.GetPageUrl(itemId, this.Context);

                if (!String.IsNullOrEmpty(url))
                {
                    return url;
                }
            }

            // If nothing resolves, this message text is written as the href itself.
            return "Item not found: [" + providerName + "]" + itemId;
        }
    }
}
