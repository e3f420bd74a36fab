/*
 * Shows and edits the tags of one content item. It lists the item's current tags, each with a
 * remove link, and keeps their names in a hidden field, separated by semicolons. It also lists the
 * current user's tags and all tags of the provider as links that add a tag. The browser does the
 * editing: a startup call hands the client IDs of the template controls to the embedded TagEditor
 * script. On a postback where the hidden field's value has changed, the server splits that value
 * into a list and raises Changed with it. ContentId and ProviderName are set through
 * IContentTagEditor before the child controls are built, and the ContentManager is created lazily
 * from the provider name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;
using Telerik.Security;

using Telerik.Cms.Web.UI;

[assembly: WebResource("Telerik.Cms.Engine.Resources.TagEditor.js", "application/x-javascript")]

namespace Telerik.Cms.Engine.WebControls.Admin
{
    public class ContentTagEditor : SimpleControl, IContentTagEditor
    {
        #region Constructors
        #region Events
        /// <summary>
        /// Declaration of an event handler associated with OnChage event
        /// </summary>
        public delegate void ChangedEventHandler(object sender, TagEditorChangedEventArgs e);

        /// <summary>
        /// Event handler associated with OnChange event
        /// </summary>
        public event ChangedEventHandler Changed;

        /// <summary>
        /// Used to handle an Changed event
        /// </summary>
        public class TagEditorChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Declaration for selected tags in the tags control
            /// </summary>
            public List<string> selectedTags;

            /// <summary>
            /// Sets the <see cref="TagEditorChangedEventArgs"/> for the current object
            /// </summary>
            /// <param name="selectedTags"></param>
            public TagEditorChangedEventArgs(List<string> selectedTags)
            {
                // Stores the caller's list reference as given; SelectedTags_ValueChanged passes
                // its own tags field, so handlers get the same list object the editor keeps until
                // the next change.
                this.selectedTags = selectedTags;
            }
        }
        #endregion Events

        #endregion
        #region Properties

        #region IContentTagEditor Members

        /// <summary>
        /// Gets or sets the ID of the content item the tag editor's state depends on.
        /// </summary>
        Guid IContentTagEditor.ContentId
        {
            get
            {
                // Read by InitializeControls, so it must be set before the child controls are
                // built; unlike ProviderName, setting it does not clear ChildControlsCreated.
                return this.contentId;
            }
            set
            {
                this.contentId = value;
            }
        }

        string IContentTagEditor.ProviderName
        {
            get
            {
                return this.providerName;
            }
            set
            {
                this.providerName = value;
                // Another provider has other tags: the lists are built again for it.
                this.manager = null;
                // Clearing ChildControlsCreated makes ASP.NET build the child controls again the
                // next time they are needed, this time using the new provider's manager.
                this.ChildControlsCreated = false;
            }
        }

        private const string TagEditorTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.TagEditor.ascx";

        /// <summary>
        /// Gets the name of the layout template. This template name is set as a top priority when the Load method is called. 
        /// The name is in format [FullClassName, AssemblyName].
        /// </summary>
        public override string LayoutTemplateName
        {
            get { return TagEditorTemplateName; }
        }

        /// <summary>
        /// Gets or sets the path to a .ascx file that will be used as a template. Set to null if you want to use the embedded resource template provided.
        /// </summary>
        /// <remarks>The implementer control should work properly with any given markup, taht's why this property was introduced.</remarks>
        [WebSysTemplate(TagEditorTemplateName, "ContentTagEditor_Desc", "/Generic_Content/", false, "2009-01-18")]
        public override string LayoutTemplatePath
        {
            get
            {
                return base.LayoutTemplatePath;
            }
            set
            {
                base.LayoutTemplatePath = value;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets additional key, added to the default template key ([ClassFullName].[Template Name]) for the purposes of localizing templates. You should override this property rather then AppendTemplateKey.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            // The template key varies per provider, so each provider can have its own localized
            // template.
            get { return this.providerName; }
        }

        protected virtual ContentManager Manager
        {
            get
            {
                if (this.manager == null)
                {
                    // Created from providerName; setting the provider drops it.
                    this.manager = new ContentManager(this.providerName);
                }
                    

                // One instance serves all the GetTags calls made while the controls are built,
                // until ProviderName is set again.
                return this.manager;
            }
        }
        #region Controls

        protected virtual ITextControl TagNameTextbox
        {
            // The control found in the template is cast to ITextControl, so a template control
            // that does not implement it raises InvalidCastException here.
            get { return (ITextControl)this.Container.GetControl<Control>("tagName", true); }
        }

        protected virtual IButtonControl AddTag
        {
            // Buttons are found as plain Control and cast to IButtonControl;
            // AddClientScriptToButton then attaches script only to LinkButton, Button or
            // ImageButton.
            get { return (IButtonControl)this.Container.GetControl<Control>("addTag", true); }
        }

        protected virtual Control NoTags
        {
            get { return this.Container.GetControl<Control>("noTags", false); }
        }

        protected virtual WebControl NewTagPanel
        {
            get { return this.Container.GetControl<WebControl>("newTagPanel", true); }
        }

        protected virtual IButtonControl ShowNewTagPanel
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("showNewTagPanel", true); }
        }

        protected virtual IButtonControl CloseNewTagPanel
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("closeNewTagPanel", true); }
        }

        protected virtual WebControl YourTagsPanel
        {
            get { return this.Container.GetControl<WebControl>("yourTagsPanel", true); }
        }

        protected virtual WebControl AllTagsPanel
        {
            get { return this.Container.GetControl<WebControl>("allTagsPanel", true); }
        }

        protected virtual HtmlGenericControl YourTagsList
        {
            get { return this.Container.GetControl<HtmlGenericControl>("yourTagsList", true); }
        }

        protected virtual HtmlGenericControl AllTagsList
        {
            get { return this.Container.GetControl<HtmlGenericControl>("allTagsList", true); }
        }

        protected virtual IButtonControl ShowYourTags
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("showYourTags", true); }
        }

        protected virtual IButtonControl ShowAllTags
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("showAllTags", true); }
        }

        protected virtual HtmlGenericControl TagsList
        {
            get { return this.Container.GetControl<HtmlGenericControl>("tagsList", true); }
        }

        /// <summary>
        /// Holds the selected tag names, each followed by ';', for example "news;sports;"; the
        /// client script edits it and the server reads it back in SelectedTags_ValueChanged.
        /// </summary>
        protected virtual HiddenField SelectedTags
        {
            get { return this.Container.GetControl<HiddenField>("selectedTags", true); }
        }

        protected virtual HiddenField AllTagsAutoComplete
        {
            // Holds the names of all the provider's tags joined by ';'; InitializeControls trims
            // the trailing separator.
            get { return this.Container.GetControl<HiddenField>("allTagsAutoComplete", true); }
        }
        #endregion
        #endregion

        #region HtmlTextWriterTag
        /// <summary>
        /// Returns HtmlTextWriterTag to be used for rendering
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
        #endregion

        #endregion

        #region AddAttributesToRender
        /// <summary>
        /// Adds the attributes to the tag.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Only the id attribute is written, and it is the same ClientID passed first to
            // TagEditor.Create, so the script can find this wrapper div.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
        }

        #region Render
        /// <summary>
        /// Renders the begin tag to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // With no child controls the wrapping div is skipped, and only child content, if any,
            // would render.
            if (this.Controls.Count > 0)
                base.RenderBeginTag(writer);
        }

        /// <summary>
        /// Renders the end tag to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (this.Controls.Count > 0)
                base.RenderEndTag(writer);
        }
        #endregion
        #endregion
        #region Event Handlers
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Without a page, no scripts are registered and the panels keep their template styles.
            if (this.Page != null)
            {
                #region Script Registration
                // The resource name matches the WebResource attribute declared at the top of the
                // file, which makes the embedded script servable.
                this.Page.ClientScript.RegisterClientScriptResource(typeof(ContentTagEditor), "Telerik.Cms.Engine.Resources.TagEditor.js");

                // Each include is registered under a fixed key, and the check skips keys that are
                // already registered.
                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered("Sitefinity"))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        "Sitefinity",
                        this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/Library/sitefinity.js"));
                }

                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered("ColorLibrary"))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        "ColorLibrary",
                        this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/Library/colorLibrary.js"));
                }

                if (!this.Page.ClientScript.IsClientScriptIncludeRegistered("FadeFromYellow"))
                {
                    this.Page.ClientScript.RegisterClientScriptInclude(
                        "FadeFromYellow",
                        this.Page.ResolveUrl("~/Sitefinity/Admin/Scripts/fadeFromYellow.js"));
                }

                // Passes the wrapper's ClientID and the client IDs of ten template controls as
                // placeholders 0 to 10; the final true asks ASP.NET to wrap the code in script
                // tags.
                this.Page.ClientScript.RegisterStartupScript(typeof(Tags.TagEditor), "create", string.Format("TagEditor.Create('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}');", this.ClientID, NewTagPanel.ClientID, ((Control)ShowNewTagPanel).ClientID, YourTagsPanel.ClientID, AllTagsPanel.ClientID, ((Control)TagNameTextbox).ClientID, TagsList.ClientID, SelectedTags.ClientID, YourTagsList.ClientID, AllTagsList.ClientID, AllTagsAutoComplete.ClientID), true);
                #endregion

                #region Default Styles

                // The three panels are hidden on every render, including postbacks; the client
                // handlers wired in InitializeControls show and hide them.
                NewTagPanel.Style["display"] = "none";
                YourTagsPanel.Style["display"] = "none";
                AllTagsPanel.Style["display"] = "none";
                #endregion
            }
        }

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            // Each handler ends with "return false" so the click runs only in the browser and does
            // not post back; with no placeholders, string.Format returns the text unchanged.
            this.AddClientScriptToButton(this.ShowNewTagPanel, string.Format(CultureInfo.InvariantCulture, "OnShowNewTagPanel(); return false;"));
            this.AddClientScriptToButton(this.CloseNewTagPanel, string.Format(CultureInfo.InvariantCulture, "OnCloseNewTagPanel(); return false;"));

            this.AddClientScriptToButton(this.ShowYourTags, string.Format(CultureInfo.InvariantCulture, "OnShowYourTags(); return false;"));
            this.AddClientScriptToButton(this.ShowAllTags, string.Format("OnShowAllTags(); return false;"));

            this.AddClientScriptToButton(this.AddTag, string.Format(CultureInfo.InvariantCulture, "AddTag(); return false;"));

            #region Get Tags

            // An empty ID lists no existing tags and adds none to SelectedTags, so the editor
            // starts with an empty selection.
            if (this.contentId != Guid.Empty)
            {
                IList tagsCollection = this.Manager.GetTags(this.contentId);

                foreach (ITag tag in tagsCollection)
                {
                    HtmlGenericControl tagControl = new HtmlGenericControl("li");
                    tagControl.ID = "tag" + tag.TagName;

                    Label tagLabel = new Label();
                    // The display text is HTML-encoded; the trailing space separates the name from
                    // the remove link.
                    tagLabel.Text = HttpUtility.HtmlEncode(tag.TagName) + " ";
                    tagControl.Controls.Add(tagLabel);

                    HyperLink tagRemove = new HyperLink();
                    tagRemove.Text = "remove";
                    tagRemove.NavigateUrl = "#";
                    // Backslashes are doubled before quotes are escaped, so the name stays a valid
                    // single-quoted script string: a\b'c becomes a\\b\'c. The other order would
                    // double the backslash added for the quote.
                    tagRemove.Attributes.Add("onclick", "RemoveTag(this.parentNode,'" + tag.TagName.Replace("\\", "\\\\").Replace("'", "\\'") + "'); return false;");
                    tagControl.Controls.Add(tagRemove);

                    TagsList.Controls.Add(tagControl);

                    // Every name gets a trailing ';', so the tags "news" and "sports" add
                    // "news;sports;" to the field.
                    SelectedTags.Value += tag.TagName + ";";
                }
            }
            #endregion

            // HiddenField raises ValueChanged on a postback whose posted value differs from the
            // value it had before, which is what turns client-side edits into a Changed event.
            SelectedTags.ValueChanged += new EventHandler(this.SelectedTags_ValueChanged);

            this.BindMyTags();
            this.BindAllTags();

            // Removes only the trailing separators, for example "a;b;" becomes "a;b"; SelectedTags
            // keeps its trailing ';'.
            this.AllTagsAutoComplete.Value = this.AllTagsAutoComplete.Value.TrimEnd(';');
        }

        private void BindMyTags()
        {
            // Gets the current user's tags; a null result leaves the "your tags" list empty.
            IList taglist = this.Manager.GetTags(SecurityManager.GetCurrentUserName(), "TagName", true);
            if (taglist != null)
            {
                foreach (ITag tag in taglist)
                {
                    HtmlGenericControl tagControl = new HtmlGenericControl("li");

                    HtmlGenericControl tagIcon = new HtmlGenericControl("span");
                    tagControl.Controls.Add(tagIcon);

                    HyperLink tagName = new HyperLink();
                    tagName.Text = HttpUtility.HtmlEncode(tag.TagName);
                    tagName.NavigateUrl = "#";
                    // Uses the same escaping as the remove links, so a name containing quotes or
                    // backslashes passes to AddTagFromList unchanged.
                    tagName.Attributes.Add("onclick", "AddTagFromList('" + tag.TagName.Replace("\\", "\\\\").Replace("'", "\\'") + "'); return false;");
                    tagControl.Controls.Add(tagName);

                    YourTagsList.Controls.Add(tagControl);
                }
            }
        }

        private void BindAllTags()
        {
            // An empty user name is passed here, where BindMyTags passes the current user's name;
            // each tag returned is also appended to the autocomplete field.
            IList taglist = this.Manager.GetTags(string.Empty, "TagName", true);

            foreach (ITag tag in taglist)
            {
                HtmlGenericControl tagControl = new HtmlGenericControl("li");

                HtmlGenericControl tagIcon = new HtmlGenericControl("span");
                tagControl.Controls.Add(tagIcon);

                HyperLink tagName = new HyperLink();
                tagName.Text = HttpUtility.HtmlEncode(tag.TagName);
                tagName.NavigateUrl = "#";
                tagName.Attributes.Add("onclick", "AddTagFromList('" + tag.TagName.Replace("\\", "\\\\").Replace("'", "\\'") + "'); return false;");
                tagControl.Controls.Add(tagName);

                AllTagsList.Controls.Add(tagControl);

                // Builds the value as "name;" per tag, and InitializeControls trims the last
                // separator after both lists are bound.
                AllTagsAutoComplete.Value += tag.TagName + ";";
            }
        }

        /// <summary>
        /// A null button throws ArgumentNullException; any other IButtonControl type is left
        /// without client script, and its click posts back.
        /// </summary>
        protected virtual void AddClientScriptToButton(IButtonControl button, string script)
        {
            if (button == null)
            {
                throw new ArgumentNullException("button");
            }

            LinkButton lBtn = button as LinkButton;
            if (lBtn != null)
            {
                lBtn.OnClientClick = script;
            }
            else
            {
                Button aBtn = button as Button;
                if (aBtn != null)
                {
                    aBtn.OnClientClick = script;
                }
                else
                {
                    ImageButton iBtn = button as ImageButton;
                    if (iBtn != null)
                    {
                        iBtn.OnClientClick = script;
                    }
                }
            }
        }
        #endregion



        /// <summary>
        /// Splitting "news;sports;" gives "news", "sports" and an empty string; empty entries are
        /// dropped, so the list holds two names. A new list replaces the previous one each time.
        /// </summary>
        private void SelectedTags_ValueChanged(object sender, EventArgs e)
        {
            this.tags = new List<string>();
            string[] tagsArray = this.SelectedTags.Value.Split(';');
            foreach (string tag in tagsArray)
            {
                if (!string.IsNullOrEmpty(tag))
                {
                    this.tags.Add(tag);
                }
            }

            this.OnChanged(new TagEditorChangedEventArgs(this.tags));
        }

        /// <summary>
        /// With no subscribers, Changed is null and the call does nothing.
        /// </summary>
        public virtual void OnChanged(TagEditorChangedEventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
        }

        #region Private members

        /// <summary>
        /// Set through IContentTagEditor.ProviderName; it is used to create the manager and as the
        /// additional template key.
        /// </summary>
        private string providerName;
        /// <summary>
        /// Guid.Empty means no item, and then no existing tags are listed.
        /// </summary>
        private Guid contentId;
        /// <summary>
        /// Rebuilt from the hidden field on each change and handed out in the Changed event args.
        /// </summary>
        private List<string> tags;
	/// <summary>
	/// Created lazily by the Manager property and set back to null when the provider changes.
	/// </summary>
	private ContentManager manager;

        #endregion
    }
}
