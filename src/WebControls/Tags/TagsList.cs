/*
 * Renders a site's tags as either a plain list or a weighted cloud, filling template repeaters
 * from a lazily created ContentManager. The provider name and current display mode are kept in
 * control state, so they survive postbacks. InitializeControls runs the binding for the current
 * mode, shows only the matching repeater, and wires the two optional link buttons. A link click
 * changes the mode and clears ChildControlsCreated, so the controls are built and bound again in
 * the new mode. In cloud mode, each tag's font size is scaled against the count of the most-tagged
 * tag.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Tags
{

    
    public class TagsList : SimpleControl
    {
        private const string TagsListTemplateName    = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.TagsList.ascx";
        private string providerName;
        /// <summary>
        /// Created on first use of Manager; null until then.
        /// </summary>
        private ContentManager manager;
        private DisplayMode mode;
        /// <summary>
        /// Divisor for cloud font sizes. InitializeControls overwrites it in cloud mode whenever at
        /// least one tag exists.
        /// </summary>
        private int maxContentTagged;

        [Category("Data")]
        public string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }

        protected virtual ContentManager Manager
        {
            // The manager is built once with the ProviderName current at first access, so later
            // changes to ProviderName do not reach an existing manager.
            get { return this.manager ?? (this.manager = new ContentManager(this.ProviderName)); }
        }

        public string ControlTitle
        {
            get
            {
                object result = ViewState["ControlTitle"];
                // A missing ViewState entry reads as an empty title rather than null.
                return result != null ? (string)result : string.Empty;
            }
            set { ViewState["ControlTitle"] = value; }
        }

        [Themeable(false),
        Obsolete("This property is obsolete. Please use LayoutTemplatePath property instead."),
        Category("Obsolete members"),
        DefaultValue("")]
        public virtual string TemplateUrl
        {
            get
            {
                object result = ViewState["TemplateUrl"];
                return result != null ? (string)result : string.Empty;
            }
            set { ViewState["TemplateUrl"] = value; }
        }

        [Category("Appearance"),
        DefaultValue(""),
        Themeable(false),
        WebSysTemplate(TagsListTemplateName, "TagsList_Template_Desc", "/Generic_Content/", true, "2008-01-19")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        public override string LayoutTemplateName
        {
            get { return TagsListTemplateName; }
        }

        protected override string AdditionalTemplateKey
        {
            // The template key varies with ProviderName, so controls bound to different providers
            // get separate keys.
            get { return this.ProviderName; }
        }

        [WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
        [Category("Behavior")]
        public virtual string TaggedContentUrl
        {
            get
            {
                object result = ViewState["TaggedContentUrl"];
                return result != null ? (string)result : string.Empty;
            }
            set { ViewState["TaggedContentUrl"] = value; }
        }

        [Category("Appearance")]
        public virtual DisplayMode DefaultDisplayMode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
            }
        }

        [Category("Behavior"),
        WebSysDescription("ContentView_TagItemKey_Desc"),
        DefaultValue(null)]
        public virtual string TagItemKey
        {
            // Falls back to "CntTagID" as the query-string parameter name when nothing is stored.
            get { return ViewState["TagKey"] == null ? "CntTagID" : (string)ViewState["TagKey"]; }
            set { ViewState["TagKey"] = value; }
        }

        [DefaultValue(TagKeyTypes.ID),
        Category("Behavior")]
        public virtual TagKeyTypes TagKeyType
        {
            // Tag links carry the tag ID unless Name-style keys are set explicitly.
            get { return ViewState["TagKeyType"] == null ? TagKeyTypes.ID : (TagKeyTypes)ViewState["TagKeyType"]; }
            set { ViewState["TagKeyType"] = value; }
        }

        [DefaultValue(false),
        Category("Behavior")]
        public virtual bool SortByPopularity
        {
            get
            {
                object result = ViewState["SortByPopularity"];
                // An unset value reads as false.
                return result != null && (bool)result;
            }
            set { ViewState["SortByPopularity"] = value; }
        }

        public int MaxContentTagged
        {
            get { return this.maxContentTagged; }
            set { this.maxContentTagged = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected virtual Repeater TagsRepeaterList
        {
            // The repeaters are fetched with true and never null-checked here; the title and links
            // below use false and are null-checked before use.
            get { return this.Container.GetControl<Repeater>("tagsRepeaterList", true); }
        }

        protected virtual Repeater TagsRepeaterCloud
        {
            get { return this.Container.GetControl<Repeater>("tagsRepeaterCloud", true); }
        }

        protected virtual ITextControl ControlTitleControl
        {
            // The template's "controlTitle" control must implement ITextControl, or this cast
            // throws.
            get { return (ITextControl)this.Container.GetControl<Control>("controlTitle", false); }
        }

        protected virtual LinkButton DisplayCloudLink
        {
            get { return this.Container.GetControl<LinkButton>("displayCloudLink", false); }
        }

        protected virtual LinkButton DisplayListLink
        {
            get { return this.Container.GetControl<LinkButton>("displayListLink", false); }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(this.CssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
            }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // With no child controls, no wrapping div is written; RenderEndTag applies the same
            // test so the tags stay paired.
            if (this.Controls.Count > 0)
            {
                base.RenderBeginTag(writer);
            }
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (this.Controls.Count > 0)
            {
                base.RenderEndTag(writer);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (this.Page != null)
            {
                // Control state is required because the mode and provider name must persist across
                // postbacks even when ViewState is off.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // Indexes must match the order written by SaveControlState: 0 is the provider
                // name, 1 is the mode.
                object[] arr = (object[])savedState;
                this.providerName = (string)arr[0];
                this.mode = (DisplayMode)arr[1];
            }
        }

        protected override object SaveControlState()
        {
            return new object[] { this.providerName, this.mode };
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            // List mode binds the fetched tags as they come; SortByPopularity affects only the
            // cloud.
            if (this.mode == DisplayMode.List)
            {
                this.TagsRepeaterList.DataSource = this.Manager.GetTags(string.Empty, "TagName", false);
                this.TagsRepeaterList.ItemDataBound += new RepeaterItemEventHandler(TagsRepeaterList_ItemDataBound);
                this.TagsRepeaterList.DataBind();
            }
            else
            {
                IList tags = this.Manager.GetTags(string.Empty, "TagName", false);
                if (this.SortByPopularity)
                {
                    // ArrayList.Adapter wraps the IList without copying, so the sort reorders the
                    // tags list itself, which is then bound to the cloud.
                    ArrayList.Adapter(tags).Sort(new CompareTagsByPopularity());
                }

                ITag mostPopularTag = this.GetMostPopularTag(tags);
                // With no tags, maxContentTagged keeps its previous value.
                if (mostPopularTag != null)
                {
                    this.maxContentTagged = mostPopularTag.ContentsTagged;
                }

                this.TagsRepeaterCloud.DataSource = tags;
                this.TagsRepeaterCloud.ItemDataBound += new RepeaterItemEventHandler(TagsRepeaterCloud_ItemDataBound);
                this.TagsRepeaterCloud.DataBind();
            }

            if (this.ControlTitleControl != null)
            {
                this.ControlTitleControl.Text = this.ControlTitle;
            }

            // Only the repeater for the current mode is shown; the other stays hidden but remains
            // in the control tree.
            this.TagsRepeaterCloud.Visible = mode == DisplayMode.Cloud;
            this.TagsRepeaterList.Visible = mode == DisplayMode.List;
            if (this.DisplayCloudLink != null)
            {
                // Each link is enabled only when clicking it would switch to the other mode, so
                // the link for the active mode is disabled.
                this.DisplayCloudLink.Enabled = (mode == DisplayMode.List);
                this.DisplayCloudLink.CommandName = "DisplayCloud";
                this.DisplayCloudLink.Command += new CommandEventHandler(Button_Command);
            }

            if (this.DisplayListLink != null)
            {
                this.DisplayListLink.Enabled = mode == DisplayMode.Cloud;
                this.DisplayListLink.CommandName = "DisplayList";
                this.DisplayListLink.Command += new CommandEventHandler(Button_Command);
            }
        }

        /// <summary>
        /// Handles both mode links by CommandName.
        /// </summary>
        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "DisplayCloud":
                    {
                        this.mode = DisplayMode.Cloud;
                        // Clearing ChildControlsCreated makes ASP.NET rebuild the child controls
                        // on the next EnsureChildControls, which runs InitializeControls again
                        // with the new mode.
                        this.ChildControlsCreated = false;
                        break;
                    }
                case "DisplayList":
                    {
                        this.mode = DisplayMode.List;
                        this.ChildControlsCreated = false;
                        break;
                    }
                default:
                    // Other command names leave the mode and controls unchanged.
                    break;
            }
        }

        private void TagsRepeaterList_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows have no tag data item and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Each data item must be an ITag.
                ITag tag = (ITag)e.Item.DataItem;

                // Template bindings
                HyperLink hyperlink = (HyperLink)e.Item.FindControl("tagLink");
                hyperlink.Text = tag.TagName;
                // The key value is either the tag ID or the URL-encoded tag name, appended after a literal
                // "?"; a TaggedContentUrl that already has a query string gets a second "?".
                hyperlink.NavigateUrl = this.TagKeyType == TagKeyTypes.ID ? ResolveUrl(this.TaggedContentUrl + "?" + this.TagItemKey + "=" + tag.ID.ToString()) : ResolveUrl(this.TaggedContentUrl + "?" + this.TagItemKey + "=" + HttpUtility.UrlEncode(tag.TagName));
                // When a language service is registered, it rewrites the link for the current
                // language; otherwise the link stays as built.
                Telerik.Web.IUrlService languageService = Telerik.Web.UrlServices.GetLanguageService();
                if (languageService != null)
                {
                    hyperlink.NavigateUrl = languageService.ResolveLanguageUrl(hyperlink.NavigateUrl);
                }

                // The item template must contain a "taggedContentCount" control implementing
                // ITextControl.
                ITextControl taggedContentCounter = (ITextControl)e.Item.FindControl("taggedContentCount");
                taggedContentCounter.Text = tag.ContentsTagged.ToString();
            }
        }

        private void TagsRepeaterCloud_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Binds the same way as the list handler, except that the count sets the link's
                // font size instead of appearing as text.
                ITag tag = (ITag)e.Item.DataItem;
                // Template bindings
                HyperLink hyperlink = (HyperLink)e.Item.FindControl("tagLink");
                hyperlink.Text = tag.TagName;
                hyperlink.NavigateUrl = this.TagKeyType == TagKeyTypes.ID ? ResolveUrl(this.TaggedContentUrl + "?" + this.TagItemKey + "=" + tag.ID.ToString()) : ResolveUrl(this.TaggedContentUrl + "?" + this.TagItemKey + "=" + HttpUtility.UrlEncode(tag.TagName));
                Telerik.Web.IUrlService languageService = Telerik.Web.UrlServices.GetLanguageService();
                if (languageService != null)
                {
                    hyperlink.NavigateUrl = languageService.ResolveLanguageUrl(hyperlink.NavigateUrl);
                }

                int size = tag.ContentsTagged;

                // Set the size of the tag to be relative to the application's most popular tag.
                double fontSize;
                if (this.MaxContentTagged != 0)
                {
                    // Integer arithmetic runs before the conversion to double. With size 3 and a
                    // maximum of 10: 225*3 = 675, 675/10 = 67, 75 + 67 = 142, giving "142%". The
                    // most-tagged tag gets 300% and an untagged one gets 75%. With a maximum of 0,
                    // no font size is set.
                    fontSize = 75 + 225 * size / this.MaxContentTagged;
                    hyperlink.Style.Add(HtmlTextWriterStyle.FontSize, fontSize.ToString() + "%");
                }
            }
        }

        /// <summary>
        /// Returns null for an empty list. Otherwise returns the tag with the highest
        /// ContentsTagged, breaking ties by the smallest TagName.
        /// </summary>
        private ITag GetMostPopularTag(IList tags)
        {
            ITag result = null;
            if (tags.Count > 0)
            {
                if (!SortByPopularity)
                {
                    // Sorts a copy, so the caller's list keeps its name-based order when
                    // popularity sorting is off.
                    ITag[] arr = new ITag[tags.Count];
                    tags.CopyTo(arr, 0);
                    ArrayList.Adapter(arr).Sort(new CompareTagsByPopularity());
                    result = arr[0];
                }
                else
                {
                    // The list was already sorted by popularity in InitializeControls, so its
                    // first item is the most popular.
                    result = (ITag)tags[0];
                }
            }
            return result;
        }

        [Obsolete("This class is obsolete. Please use control's properties for accessing child controls.")]
        public class TagsListContainer : GenericContainer<TagsList>
        {
            private bool optionalControlsLoaded;
            private Repeater tagsRepeaterList;
            private Repeater tagsRepeaterCloud;
            private ITextControl controlTitle;
            private LinkButton displayCloudLink;
            private LinkButton displayListLink;

            public TagsListContainer(TagsList owner)
                : base(owner) { }

            public Repeater TagsRepeaterList
            {
                get
                {
                    if (this.tagsRepeaterList == null)
                    {
                        this.tagsRepeaterList = (Repeater)this.FindRequiredControl<Control>("tagsRepeaterList");
                    }
                    return this.tagsRepeaterList;
                }
            }

            public Repeater TagsRepeaterCloud
            {
                get
                {
                    if (this.tagsRepeaterCloud == null)
                    {
                        this.tagsRepeaterCloud = (Repeater)this.FindRequiredControl<Control>("tagsRepeaterCloud");
                    }
                    return this.tagsRepeaterCloud;
                }
            }

            public ITextControl ControlTitle
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.controlTitle;
                }
            }

            public LinkButton DisplayCloudLink
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.displayCloudLink;
                }
            }

            public LinkButton DisplayListLink
            {
                get
                {
                    this.LoadOptionalControls();
                    return this.displayListLink;
                }
            }

            private void LoadOptionalControls()
            {
                // The flag stops repeat lookups even when the optional controls are absent and
                // their fields stay null.
                if (!this.optionalControlsLoaded)
                {
                    this.controlTitle = (ITextControl)this.FindOptionalControl<Control>("controlTitle");
                    this.displayCloudLink = (LinkButton)this.FindOptionalControl<Control>("displayCloudLink");
                    this.displayListLink = (LinkButton)this.FindOptionalControl<Control>("displayListLink");
                    this.optionalControlsLoaded = true;
                }
            }
        }

        public enum DisplayMode
        {
            /// <summary>
            /// Cloud is the first member, so a new control's mode field starts as Cloud until set
            /// or loaded from control state.
            /// </summary>
            Cloud,
            List
        }

        /// <summary>
        /// Orders tags by ContentsTagged descending, then by TagName ascending. Null or non-ITag
        /// items go after all tags.
        /// </summary>
        private class CompareTagsByPopularity : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                ITag first = x as ITag;
                ITag second = y as ITag;

                if (first == null && second == null)
                {
                    return 0;
                }
                if (first == null)
                {
                    return 1;
                }
                if (second == null)
                {
                    return -1;
                }
                else
                {
                    if (first.ContentsTagged > second.ContentsTagged)
                    {
                        return -1;
                    }
                    else if (first.ContentsTagged < second.ContentsTagged)
                    {
                        return 1;
                    }
                    else
                    {
                        // Equal counts fall back to TagName order, so the sort result does not
                        // depend on input order for tags with the same count.
                        return first.TagName.CompareTo(second.TagName);
                    }
                }
            }
        }
    } 
}
