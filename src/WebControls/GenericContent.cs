using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine;
using Telerik.Security;
using Telerik.Cms;

using System.ComponentModel;
using Telerik.Framework;
using Telerik.Workflow;
using System.Web;
using Telerik.Cms.Engine.Resources;
using Telerik.Utilities.Reflection;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Localization;
using Telerik.Versioning;
using Telerik.Framework.Web.Design;
using Telerik.Web;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// <see cref="GenericContent"/> class represents contents of all types <see cref="TextContent"/>, <see cref="BinaryContent"/> and etc.
    /// </summary>

    [ToolboxItem(typeof(GenericContentToolboxItem))]
    [ControlDesigner("Telerik.Cms.Engine.WebControls.Design.GenericContentDesigner, Telerik.Cms.Engine")]
    public class GenericContent : WebControl, IEmptyControl, IGenericContent
    {
        #region Private members

        private string providerName;
        private Guid? contentId;
        private IContent sharedContent;
        private ContentManager manager;
        private bool? isInDesignMode;

        #endregion
        #region Properties


        /// <summary>
        ///  Gets or sets the <see cref="ContentID"/>.
        /// </summary>
        /// <value>The ID of the content.</value>
        [WebEditor("Telerik.Cms.Engine.WebControls.ContentSelector, Telerik.Cms.Engine")]
        [Browsable(false)]
        public virtual Guid ContentID
        {
            get
            {
                if (!this.contentId.HasValue)
                {
                    // A stored content ID is kept as its 36-character string form in Content.
                    // Inline text of any other length, or text that does not parse, counts as no
                    // ID.
                    string id = Content;
                    if (id != null && id.Length == 36)
                    {
                        try
                        {
                            this.contentId = new Guid(id);
                        }
                        catch
                        {
                            this.contentId = Guid.Empty;
                        }
                    }
                    else
                    {
                        this.contentId = Guid.Empty;
                    }
                }
                // The result is cached until Content or ContentID is set again.
                return this.contentId.Value;
            }
            set
            {
                this.contentId = value;

                // An empty ID clears the view-state entry, which also makes Content read as empty.
                if (value != Guid.Empty)
                    this.ViewState["Content"] = value.ToString();
                else
                    this.ViewState.Remove("Content");

                // A cached shared item is kept only while it still matches the new ID.
                if (this.sharedContent != null && this.sharedContent.ID != value)
                    this.sharedContent = null;
            }
        }

        /// <summary>
        /// Gets or sets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        [Browsable(true)]
        [WebSysDescription("ProviderNameDescr")]
        public virtual string ProviderName
        {
            get
            {
                return this.providerName;
            }
            set
            {
                this.providerName = value;

                // A cached manager bound to another provider is dropped so the next access builds
                // one for the new name.
                if (this.manager != null && this.manager.Provider.Name != value)
                    this.manager = null;
            }
        }


        /// <summary>
        ///  Gets or sets the <see cref="Content"/>.
        /// </summary>
        /// <value>
        ///  The text of the html text block.
        /// </value>
        [Telerik.Web.CmsPersistable(true)]
        [Telerik.Web.CmsBrowsable(false)]
        public virtual string Content
        {
            get
            {
                // This one view-state entry holds either inline HTML or a shared content ID, as
                // the ContentID getter reads it.
                string val = (string)this.ViewState["Content"];
                if (val != null)
                    return val;

                return string.Empty;
            }
            set
            {
                this.ViewState["Content"] = value;
                // Setting Content clears the cached ID and item, so both are worked out again from
                // the new value.
                this.contentId = null;
                this.sharedContent = null;
            }
        }


        /// <summary>
        ///  Gets or sets a value indicating whether this <see cref="UseStagedVersion"/> is allow rollback.
        /// </summary>
        /// <value>
        ///  <c>true</c> if allow rollback; otherwise, <c>false</c>.
        /// </value>
        [System.Web.UI.Themeable(false)]
        [Category("Behavior")]
        [DefaultValue(false)]
        public virtual bool UseStagedVersion
        {
            get
            {
                object useStagedVersion = this.ViewState["AllowRollback"];
                return useStagedVersion != null && (bool)useStagedVersion;
            }
            set
            {
                this.ViewState["AllowRollback"] = value;
            }
        }

        /// <summary>
        ///  Gets or sets a value indicating whether this instance has dynamic links.
        /// </summary>
        /// <value>
        ///  <c>true</c> if this instance has dynamic links; otherwise, <c>false</c>.
        /// </value>
        [Telerik.Web.CmsPersistable(true)]
        [Telerik.Web.CmsBrowsable(false)]
        [DefaultValue(false)]
        [System.Web.UI.Themeable(false)]
        public virtual bool HasDynamicLinks
        {
            get
            {
                object hasDynamicLinks = this.ViewState["HasDynamicLinks"];
                return hasDynamicLinks != null && (bool)hasDynamicLinks;
            }
            set
            {
                this.ViewState["HasDynamicLinks"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the shared content.
        /// </summary>
        /// <value>The shared content.</value>
        [Browsable(false)]
        public virtual IContent SharedContent
        {
            get
            {
                if (this.sharedContent == null && this.ContentID != Guid.Empty)
                {
                    // In design or edit mode, or when staged versions are used, the current
                    // working state is read first. Published content is the fallback when that
                    // returns nothing.
                    if (this.UseStagedVersion || this.IsInDesignMode)
                    {
                        this.sharedContent = this.Manager.GetCurrentState(this.ContentID, true);
                    }

                    if (this.sharedContent == null)
                        this.sharedContent = this.Manager.GetContent(this.ContentID);
                }

                return this.sharedContent;
            }
        }

        /// <summary>
        /// Gets the content manager.
        /// </summary>
        /// <value>The manager.</value>
        [Browsable(false)]
        protected internal virtual ContentManager Manager
        {
            get
            {
                if (this.manager == null)
                    this.manager = new ContentManager(this.ProviderName);
                return this.manager;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool IsEmpty
        {
            get
            {
                bool isEmpty = false;
                    
                if (this.Content.ToString() == String.Empty)
                {
                    isEmpty = true;
                }

                return isEmpty;
            }
        }

        /// <summary>
        /// Returns the message if the control is empty.
        /// </summary>
        public virtual string SetEmptyControlDefaultMessage()
        {
            return Messages.EnterContent;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in design mode.
        /// </summary>
        /// <value>
        ///  <c>true</c> if this instance is in design mode; otherwise, <c>false</c>.
        /// </value>
        protected virtual bool IsInDesignMode
        {
            get
            {
                if (!this.isInDesignMode.HasValue)
                    this.isInDesignMode = this.DesignMode || "edit".Equals(HttpContext.Current.Items["cmspagemode"] as string);

                return this.isInDesignMode.Value;
            }
        }

        #endregion

        #region Control Logic


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// When overridden in a derived class, restores control-state information from a previous page request that was saved by the <see cref="M:System.Web.UI.Control.SaveControlState"></see> method.
        /// </summary>
        /// <param name="savedState">An <see cref="T:System.Object"></see> that represents the control state to be restored.</param>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                object[] s = (object[])savedState;
                // Only the provider name travels in control state, so it survives even when view
                // state is off.
                this.providerName = (string)s[0];
            }
        }

        /// <summary>
        /// When overridden in a derived class, saves any server control state changes that have occurred since the time the page was posted back to the server.
        /// </summary>
        /// <returns>
        /// Returns the server control's current state. If there is no state associated with the control, this method returns null.
        /// </returns>
        protected override object SaveControlState()
        {
            return new object[] { this.providerName };
        }

        /// <summary>
        /// Renders the contents of the <see cref="GenericContent"/> to the specified <see cref="T:System.Web.UI.HtmlTextWriter"></see> instance.
        /// </summary>
        /// <param name="writer">An <see cref="T:System.Web.UI.HtmlTextWriter"></see> instance containing the output stream for rendering on the client.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            if (this.ContentID != Guid.Empty)
            {
                if (this.SharedContent == null)
                {
                    // A shared item that no longer loads renders nothing to visitors. Only the
                    // designer sees the deleted message.
                    if (this.DesignMode) writer.Write(Messages.ContentDeleted);
                    return;
                }
                object con = this.SharedContent.Content;
                if (con != null)
                {
                    // String content is rendered as text. Any other payload goes to
                    // RenderBinaryContent, which is empty here and meant to be overridden.
                    if (typeof(string).Equals(con.GetType()))
                    {
                        this.RenderTextContent(writer);
                    }
                    else
                    {
                        this.RenderBinaryContent(writer);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(this.Content))
            {
                string content = this.Content;
                // Inline content always has its links resolved; shared text content does so only
                // when the item says it has dynamic links.
                content = LinkParser.ResolveLinks(content, this.GetItemUrl, null, this.DesignMode, false);
                writer.Write(content);
            }
        }

        /// <summary>
        /// Gets the url for the contained item.
        /// </summary>
        /// <param name="provider">The provider name.</param>
        /// <param name="id">The id.</param>
        /// <param name="resolveAsAbsoluteUrl">if set to <c>true</c> resolve as root url.</param>
        public string GetItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {
            return ContentManager.ResolveItemUrl(provider, id, resolveAsAbsoluteUrl);
        }

        /// <summary>
        ///  Renders the text content.
        /// </summary>
        public virtual void RenderTextContent(HtmlTextWriter writer)
        {
            // Only published or staged items are written out; others render nothing.
            if (this.SharedContent.Status == ContentStatus.Published ||
                this.SharedContent is StagedContent)
            {
                string output = (string)this.SharedContent.Content;

                if (this.SharedContent is IDynamicLinkContainer && ((IDynamicLinkContainer)this.SharedContent).HasDynamicLinks)
                    output = LinkParser.ResolveLinks(output, ContentManager.ResolveItemUrl, null, this.DesignMode, false);

                writer.Write(output);
            }
        }

        public virtual void RenderBinaryContent(HtmlTextWriter writer)
        { }

        /// <summary>
        /// Gets or sets the editor template path.
        /// </summary>
        /// <value>The editor template path.</value>
        [Browsable(false)]
        [Obsolete("This property is deprecated and it is no longer used.")]
        public virtual string EditorTemplatePath
        {
            get
            {
                string editorTemplatePath = (string)this.ViewState["EditorTemplatePath"];
                if (!string.IsNullOrEmpty(editorTemplatePath))
                    return editorTemplatePath;
                return string.Empty;
            }
            set
            {
                this.ViewState["EditorTemplatePath"] = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// ToolboxItem class for the <see cref="GenericContent"/> control
    /// </summary>
    public class GenericContentToolboxItem : Telerik.Web.ToolboxItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericContentToolboxItem"/> class.
        /// </summary>
        public GenericContentToolboxItem()
            : base(typeof(GenericContent))
        {
            base.DisplayName = Messages.GenericContent_DisplayName;
            base.Description = Messages.GenericContent_Description;
        }

        #endregion
    }
}
