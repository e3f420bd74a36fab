/*
 * Renders a tag administration panel that lists content tags from a ContentManager in one of three
 * views (letter groups, popularity order or a cloud). It lets the user add, rename and delete
 * tags, or raise a filter event by clicking a tag. CreateChildControls builds a
 * TagsManagementContainer from a template file named by the provider, or from the built-in
 * DefaultTemplate, then wires its buttons and repeaters and binds the view selected by the mode
 * field. Postback handlers change the mode, the all/my-tags flag or the tags themselves, then
 * clear ChildControlsCreated so the tree is rebuilt and rebound before rendering. Provider name,
 * mode, the my-tags flag and parent IDs survive postbacks through control state, while the status
 * message lives for one request and is pushed into the message control during PreRender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web.UI;
using Telerik.Personalization;
using Telerik.Security;
using Telerik.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Tags
{
    /// <summary>
    /// This class is obsolete. Please use TagsView class instead.
    /// </summary>
    [Obsolete("This class is obsolete. Please use TagsView class instead.")]
    public class TagsManagement : CompositeControl
    {
        #region Private members

        /// <summary>
        /// Cached across CreateChildControls calls on this instance and recreated only when its
        /// provider name differs from providerName.
        /// </summary>
        private ContentManager manager;
        private string providerName;
        /// <summary>
        /// Replaced by a new container on every CreateChildControls call; handlers and bind methods
        /// reach child controls through it, so it is null until the first build.
        /// </summary>
        private TagsManagementContainer container;
        /// <summary>
        /// Assigned once, from the provider's template file or DefaultTemplate, and reused on later
        /// rebuilds, so a provider change after the first build does not reload the template.
        /// </summary>
        private ITemplate template;
        /// <summary>
        /// Its integer value is also used as the MultiView's active view index, and it is stored in
        /// control state.
        /// </summary>
        private DisplayMode mode;
        /// <summary>
        /// Status text and its severity are set by the tag operations during postback events and
        /// copied to the message control in OnPreRender; neither is in control state, so both
        /// return to their defaults on the next request.
        /// </summary>
        private MessageMode messageMode;
        private string message = string.Empty;
        /// <summary>
        /// True when the second tab is selected; it makes the bind methods pass the current user
        /// name to GetTags and hides the add-tag panel.
        /// </summary>
        private bool showOnlyMyTags;
        /// <summary>
        /// Passed unchanged to TaggedContentCount for every tag row, and stored in control state.
        /// </summary>
        private Guid[] parentIds; 

        #endregion

        #region Public properties
        
        /// <summary>
        /// Get or sets the provider name.
        /// </summary>
        public string ProviderName
        {
            // Read by CreateChildControls to build the ContentManager; a new value takes effect at
            // the next rebuild, when the cached manager's provider name no longer matches.
            get { return providerName; }
            set { providerName = value; }
        }

        /// <summary>
        /// Gets or sets the display mode of the TagsManagement control.
        /// </summary>
        public DisplayMode Mode
        {
            // Setting this alone does not rebind; the postback handlers also clear
            // ChildControlsCreated so that the newly selected view is built.
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// Sets the tags filter feature for multisite mode.
        /// The first item in the parentIds array provides the parent ID of the content to be considered.
        /// The second item provides the ID of the site to be considered(used only when a content without parent is being displayed).
        /// </summary>
        public Guid[] ParentIds
        {
            get { return parentIds; }
            set { parentIds = value; }
        }

        /// <summary>
        /// Fires after a link button to filter contents by given tag has been clicked.
        /// </summary>
        [Category("Action")]
        public event EventHandler<StringFilterEventArgs> TagFilter
        {
            // Handlers are kept in the control's Events list under the static EventTagFilterKey,
            // which OnTagFilter reads back.
            add { this.Events.AddHandler(EventTagFilterKey, value); }
            remove { this.Events.RemoveHandler(EventTagFilterKey, value); }
        }
        #endregion

        #region ASP.NET WebControl Model implementation

        /// <summary>
        /// Gets the HTML tag that wraps the control.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            // The wrapping div is written only when there are child controls; see RenderBeginTag.
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Add attributes to the control tag.
        /// </summary>
        /// <param name="writer"></param>
        protected override void AddAttributesToRender(System.Web.UI.HtmlTextWriter writer)
        {
            // Only the id attribute is written; base.AddAttributesToRender is not called, so the
            // base class's style and class attributes are not emitted.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // With no children, no wrapper div is written; RenderEndTag uses the same test, so the
            // opening and closing tags always come as a pair.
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
                // Control state is saved and loaded only for controls that register like this;
                // without the call, the mode and tab selection would reset on every postback.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Save the state of the control.
        /// </summary>
        /// <returns></returns>
        protected override object SaveControlState()
        {
            // Array positions are the contract with LoadControlState (0 provider, 1 mode, 2
            // my-tags flag, 3 parent IDs), so both methods must change together.
            return new object[] { providerName, mode, showOnlyMyTags, parentIds };
        }

        /// <summary>
        /// Load the state of the control.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void LoadControlState(object savedState)
        {
            // A null state means nothing was saved, and the field defaults are kept.
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                providerName = (string)state[0];
                mode = (DisplayMode)state[1];
                showOnlyMyTags = (bool)state[2];
                parentIds = (Guid[])state[3];
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (this.Page != null)
            {
                // Registers the embedded TagManagement.js resource; the item templates' inline
                // handlers call client functions such as OnShowRename by name.
                this.Page.ClientScript.RegisterClientScriptResource(typeof(TagsManagement), "Telerik.Cms.Engine.Resources.TagManagement.js");
            }

            // This runs after postback events, so a message set by AddTag, DeleteTag or RenameTag
            // reaches the freshly rebuilt container; an empty message leaves the message control
            // as the template created it.
            if (message.Length > 0 && container != null)
            {
                container.Message1.Message = message;
                container.Message1.Mode = messageMode;
            }
        }

        /// <summary>
        /// Create the TagsManagement control child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first lets the method run again, after a handler resets
            // ChildControlsCreated, without leaving the previous container in the tree.
            this.Controls.Clear();
            container = new TagsManagementContainer(this);

            // Create manager only if it is not cached or if the provider is changed.
            if (manager == null || manager.Provider.Name != providerName)
            {
                // For example, the first build creates the manager; a later rebuild with the same
                // provider name reuses it, and a rebuild after ProviderName changed creates a new
                // one.
                manager = new ContentManager(providerName);
            }

            // Template
            if (this.template == null)
            {
                // The provider's virtual template path is loaded only when Page is set and the
                // mapped file exists; otherwise DefaultTemplate is used.
                if (this.Page != null)
                {
                    string virtualPath = manager.Provider.TagsManagementTemplate;
                    if (File.Exists(this.Page.MapPath(virtualPath)))
                    {
                        this.template = this.Page.LoadTemplate(virtualPath);
                    }
                }

                if (this.template == null)
                {
                    this.template = new DefaultTemplate();
                }
            }

            // The template must produce every control the container fetches with
            // FindRequiredControl (add panel, name box, add button, three view links, mviewTags,
            // three repeaters, tab strip, message1, emptyWindow, viewTagsAsOption); divFaq and
            // divWorkArea are optional.
            this.template.InstantiateIn(container);

            // Adding tags is offered only in the all-tags tab.
            container.AddTagPanel.Visible = !showOnlyMyTags;

            // Tabs strip
            container.TagsTabStrip.SelectedIndex = showOnlyMyTags ? 1 : 0;
            // TagsTabStrip_TabClick maps tab index 1 back to showOnlyMyTags, the same mapping used
            // to select the tab just above.
            container.TagsTabStrip.TabClick += TagsTabStrip_TabClick;

            // The command names set here are what Button_Command switches on; the add button and
            // the three view links share that one handler.
            container.ShowAlphabeticalList.CommandName = "ShowAlphabeticalList";
            container.ShowAlphabeticalList.Command += Button_Command;
            container.ShowPopularityList.CommandName = "ShowPopularityList";
            container.ShowPopularityList.Command += Button_Command;
            container.ShowTagCloud.CommandName = "ShowTagCloud";
            container.ShowTagCloud.Command += Button_Command;
            container.AddTag.CommandName = "AddTag";
            container.AddTag.Command += Button_Command;

            // The letters repeater binds a nested tags repeater per letter in its own handler,
            // while the flat popularity and cloud repeaters go straight to rptTags_ItemDataBound.
            container.RptLetters.ItemDataBound += RptLetters_ItemDataBound;
            container.RptPopularityList.ItemDataBound += rptTags_ItemDataBound;
            container.RptTagCloud.ItemDataBound += rptTags_ItemDataBound;

            // This relies on DisplayMode values 0, 1 and 2 matching the order of views inside
            // mviewTags; the default template adds the alphabetical, popularity and cloud views in
            // that order.
            container.MviewTags.ActiveViewIndex = (int)this.mode;
            // Only the active view is bound, so switching mode needs a rebuild to fill the new
            // view.
            switch (this.mode)
            {
                case DisplayMode.AlphabeticalList:
                    BindAlphabeticalList();
                    break;
                case DisplayMode.PopularityList:
                    BindPopularityList();
                    break;
                case DisplayMode.TagCloud:
                    BindTagCloud();
                    break;
            }

            if (container.FaqSection != null)
            {
                // A global personalization setting, defaulting to true when it is not set.
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                container.FaqSection.Visible = showFaq;
                // When the FAQ column is hidden and the provider does not allow localization, the
                // work area gets the noInfoColumn class; the Contains check stops repeated
                // rebuilds from adding it twice, so for example "workArea" becomes "workArea
                // noInfoColumn" only once.
                if (!showFaq && !manager.Provider.AllowLocalization && container.WorkAreaSection != null)
                {
                    string className = container.WorkAreaSection.Attributes["class"];
                    if (string.IsNullOrEmpty(className)) className = string.Empty;
                    if (!className.Contains("noInfoColumn"))
                        className += " noInfoColumn";

                    container.WorkAreaSection.Attributes["class"] = className;
                }
            }

            // Added after binding; a control added to the tree catches up on the page lifecycle
            // stages that have already passed.
            this.Controls.Add(container);
        }

        #endregion

        #region Datbind methods

        void TagsTabStrip_TabClick(object sender, EventArgs e)
        {
            // Index 1 shows only the current user's tags; clearing ChildControlsCreated makes the
            // next EnsureChildControls rebuild with the new flag and rebind.
            showOnlyMyTags = container.TagsTabStrip.SelectedTab.Index == 1 ? true : false;
            this.ChildControlsCreated = false;
        }


        /// <summary>
        /// Groups tags by the lower-cased first character of their name; tags with an empty name
        /// are skipped.
        /// </summary>
        private void BindAlphabeticalList()
        {
            Dictionary<string, List<ITag>> tagsContainer = new Dictionary<string, List<ITag>>();
            string user = string.Empty;

            if (showOnlyMyTags)
            {
                user = SecurityManager.GetCurrentUserName();
            }

            // An empty user name is passed when all tags are shown; in the my-tags tab it is the
            // current user's name.
            IList tags = manager.GetTags(user, "TagName", true);
            SetWorkearea(tags);

            if (tags != null)
            {
                string firstLetter;
                foreach (ITag tag in tags)
                {
                    if (tag.TagName.Length > 0)
                    {
                        firstLetter = tag.TagName.Substring(0, 1);
                        // Keys are only ever added in lower case; for example "Apple" and
                        // "avocado" share the key "a", while "Zoo" creates the key "z".
                        if (tagsContainer.ContainsKey(firstLetter.ToUpper()) || tagsContainer.ContainsKey(firstLetter.ToLower()))
                        {
                            tagsContainer[firstLetter.ToLower()].Add(tag);
                        }
                        else
                        {
                            tagsContainer.Add(firstLetter.ToLower(), new List<ITag>());
                            tagsContainer[firstLetter.ToLower()].Add(tag);
                        }
                    }
                }

                // The repeater enumerates the dictionary's KeyValuePair entries, which
                // RptLetters_ItemDataBound unpacks; nothing is bound when GetTags returns null.
                container.RptLetters.DataSource = tagsContainer;
                container.RptLetters.DataBind();
            }
        }

        /// <summary>
        /// Follows the same flow as the alphabetical list, but binds one flat list ordered by
        /// CompareTagsByPopularity.
        /// </summary>
        private void BindPopularityList()
        {
            string user = string.Empty;

            if (showOnlyMyTags)
            {
                user = SecurityManager.GetCurrentUserName();
            }

            // Fetched without a sort expression, because the list is reordered below.
            IList tags = manager.GetTags(user, string.Empty, true);
            SetWorkearea(tags);

            if (tags != null)
            {
                // Adapter wraps the same IList, so Sort reorders tags in place, and the repeater
                // bound to tags sees the popularity order.
                ArrayList tagsList = ArrayList.Adapter(tags);
                tagsList.Sort(new CompareTagsByPopularity());

                container.RptPopularityList.DataSource = tags;
                // ItemCommand carries the OpenContent click from each tag link up to
                // rptTags_ItemCommand.
                container.RptPopularityList.ItemCommand += rptTags_ItemCommand;
                container.RptPopularityList.DataBind();
            }
        }

        /// <summary>
        /// Binds the flat tag list to the cloud repeater; each row's size class is set during item
        /// data binding, not by its position.
        /// </summary>
        private void BindTagCloud()
        {
            string user = string.Empty;

            if (showOnlyMyTags)
            {
                user = SecurityManager.GetCurrentUserName();
            }

            IList tags = manager.GetTags(user, "TagName", true);
            SetWorkearea(tags);

            if (tags != null)
            {
                container.RptTagCloud.DataSource = tags;
                container.RptTagCloud.ItemCommand += rptTags_ItemCommand;
                container.RptTagCloud.DataBind();
            }
        }

        /// <summary>
        /// Shows the no-tags label and hides the view selector when there are no tags; a null list
        /// is treated like an empty one.
        /// </summary>
        private void SetWorkearea(IList tags)
        {
            if (tags != null)
            {
                container.EmptyWindow.Visible = (tags.Count == 0);
                container.ViewTagsAsOption.Visible = (tags.Count > 0);
            }
            else
            {
                container.EmptyWindow.Visible = true;
                container.ViewTagsAsOption.Visible = false;
            }

        }

        #endregion

        #region Tags operations

        /// <summary>
        /// Creates the tag only when no tag with the typed name is found; on success the tree is
        /// rebuilt so the new tag appears, and on a duplicate only an alert message is set.
        /// </summary>
        private void AddTag()
        {
            string createTagName = container.NewTagName.Text;
            ITag tag = manager.GetTag(createTagName);

            if (tag == null)
            {
                tag = manager.CreateTag();
                tag.TagName = createTagName;
                manager.SaveTag(tag);
                this.ChildControlsCreated = false;
                this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.SuccessfullNewTag_Message, container.NewTagName.Text);
                this.messageMode = MessageMode.Info;
            }
            else
            {
                this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.TagAlreadyExists, createTagName);
                this.messageMode = MessageMode.Alert;
            }
        }

        /// <summary>
        /// The tag is read before deletion so its name is still available for the confirmation
        /// message.
        /// </summary>
        private void DeleteTag(Guid tagId)
        {
            ITag tag = manager.GetTag(tagId);
            string tagName = tag.TagName;

            manager.DeleteTag(tagId);
            this.ChildControlsCreated = false;
            this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.SuccessfullTagDelete_Message, tagName);
        }

        /// <summary>
        /// The new name comes from the renameTagText box in the same repeater item as the clicked
        /// button, found through the button's naming container.
        /// </summary>
        private void RenameTag(Guid tagId, Control renameButton)
        {
            ITextControl ctrl = (ITextControl)renameButton.NamingContainer.FindControl("renameTagText");
            // Renaming proceeds only when no tag already carries the new name; otherwise an alert
            // is set and nothing is saved.
            ITag tag = manager.GetTag(ctrl.Text);

            if (tag == null)
            {
                ITag tagToEdit = manager.GetTag(tagId);
                string oldTagName = tagToEdit.TagName;
                tagToEdit.TagName = ctrl.Text;
                manager.SaveTag(tagToEdit);
                this.ChildControlsCreated = false;
                this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.SuccessfullTagRename_Message, oldTagName, tagToEdit.TagName);
            }
            else
            {
                this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.TagAlreadyExists, ctrl.Text);
                this.messageMode = MessageMode.Alert;
            }
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Shared Command handler for the add and view buttons and for each row's delete and rename
        /// buttons. View changes only update mode and force a rebuild. Delete and rename parse the
        /// tag ID from the CommandArgument set in rptTags_ItemDataBound.
        /// </summary>
        void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "AddTag":
                    AddTag();
                    break;
                case "ShowAlphabeticalList":
                    this.mode = DisplayMode.AlphabeticalList;
                    this.ChildControlsCreated = false;
                    break;
                case "ShowPopularityList":
                    this.mode = DisplayMode.PopularityList;
                    this.ChildControlsCreated = false;
                    break;
                case "ShowTagCloud":
                    this.mode = DisplayMode.TagCloud;
                    this.ChildControlsCreated = false;
                    break;
                case "DeleteTag":
                    DeleteTag(new Guid(e.CommandArgument.ToString()));
                    break;
                case "RenameTag":
                    // sender is the rename button itself, passed so RenameTag can reach the text
                    // box in its own row.
                    RenameTag(new Guid(e.CommandArgument.ToString()), (Control)sender);
                    break;
            }
        }

        void RptLetters_ItemDataBound(object s, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items carry no data item and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // The data item is one dictionary entry from BindAlphabeticalList: a letter key
                // and its tags.
                KeyValuePair<string, List<ITag>> dataItem = (KeyValuePair<string, List<ITag>>)e.Item.DataItem;
                string key = dataItem.Key;
                IList<ITag> value = dataItem.Value;

                ITextControl letterControl = (ITextControl)e.Item.FindControl("lblLetter");
                // A custom template must provide lblLetter and rptTags in this item; a missing
                // control throws with a message naming it.
                if (letterControl == null) throw new Exception(string.Format(Telerik.Cms.Engine.Resources.Messages.CannotFindControl, "ITextControl 'lblLetter'", "'rptLetters' ItemTemplate"));
                letterControl.Text = key;

                Repeater rpt = (Repeater)e.Item.FindControl("rptTags");
                if (rpt == null) throw new Exception(string.Format(Telerik.Cms.Engine.Resources.Messages.CannotFindControl, "Repeater 'rptTags'", "'rptLetters' ItemTemplate"));
                rpt.DataSource = value;
                // The nested repeater is created once per letter item, so its handlers are
                // attached here rather than in CreateChildControls.
                rpt.ItemDataBound += rptTags_ItemDataBound;
                rpt.ItemCommand += rptTags_ItemCommand;
                rpt.DataBind();
            }
        }

        /// <summary>
        /// Fills one tag row for any of the three tag repeaters: link text and command, tagged
        /// count, delete and rename wiring and, for the cloud repeater only, a size class.
        /// </summary>
        private void rptTags_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ITag tag = (ITag)e.Item.DataItem;

                LinkButton btnTag = (LinkButton)e.Item.FindControl("tag");
                if (btnTag == null) throw new Exception(string.Format(Telerik.Cms.Engine.Resources.Messages.CannotFindControl, "LinkButton 'tag'", "'rptTags' ItemTemplate"));
                // The displayed text is HTML-encoded, while the command argument keeps the raw
                // name that TagFilter receives.
                btnTag.Text = System.Web.HttpUtility.HtmlEncode(tag.TagName);
                btnTag.CommandName = "OpenContent";
                btnTag.CommandArgument = tag.TagName;

                ITextControl blTaggedCount = (ITextControl)e.Item.FindControl("postsTaggedCount");
                if (blTaggedCount != null)
                {
                    // This count is filtered by ParentIds, whereas the cloud sizing below uses
                    // tag.ContentsTagged.
                    blTaggedCount.Text = manager.TaggedContentCount(this.parentIds, tag.TagName).ToString();
                }

                HtmlAnchor btnRenameTag = (HtmlAnchor)e.Item.FindControl("renameTag");
                if (btnRenameTag != null)
                {
                    // The rename link starts hidden through an inline style, as does the delete
                    // button below.
                    btnRenameTag.Style.Add("display", "none");
                }

                // The delete button carries the tag ID as its argument and asks for confirmation
                // in the browser; a false return from confirm stops the postback.
                IButtonControl deleteTag = (IButtonControl)e.Item.FindControl("deleteTag");
                if (deleteTag != null)
                {
                    ((WebControl)deleteTag).Style.Add("display", "none");
                    deleteTag.CommandName = "DeleteTag";
                    deleteTag.CommandArgument = tag.ID.ToString();
                    deleteTag.Command += Button_Command;
                    // add confim on delete
                    if (deleteTag is WebControl)
                    {
                        (deleteTag as WebControl).Attributes["onclick"] = "return confirm('" + Telerik.Cms.Engine.Resources.Messages.AreYouSure_Delete + "');";
                    }
                }

                // The tag ID serves as this row's validation group, so clicking a row's rename
                // button validates only that row's controls.
                string validationGroup = tag.ID.ToString();
                TextBox tbRenameTag = (TextBox)e.Item.FindControl("renameTagText");
                if (tbRenameTag != null)
                {
                    // Prefilled with the current name, which RenameTag reads back if the user
                    // leaves it unchanged.
                    tbRenameTag.Text = tag.TagName;
                    tbRenameTag.ValidationGroup = validationGroup;
                }

                IButtonControl renameTagButton = (IButtonControl)e.Item.FindControl("rename");
                if (renameTagButton != null)
                {
                    renameTagButton.Command += Button_Command;
                    renameTagButton.CommandName = "RenameTag";
                    renameTagButton.CommandArgument = tag.ID.ToString();
                    renameTagButton.ValidationGroup = validationGroup;
                }

                RequiredFieldValidator renameValidator = (RequiredFieldValidator)e.Item.FindControl("renameValidator");
                if (renameValidator != null)
                {
                    renameValidator.ValidationGroup = validationGroup;
                }

                // Sizing applies only when this row belongs to the cloud repeater, since the same
                // handler serves the other repeaters too.
                Repeater rptParent = (Repeater)sender;
                if (rptParent == this.container.RptTagCloud)
                {
                    // This is the share of all content carrying the tag; for example, 30 tagged
                    // items out of 100 gives 0.3.
                    float contentsCount = Convert.ToSingle(manager.ContentCount());
                    float tagContetnsTagged = Convert.ToSingle(tag.ContentsTagged);
                    float index = tagContetnsTagged / contentsCount;

                    // Higher shares map to smaller numbers: above 0.83 is 1, above 0.66 is 2,
                    // above 0.5 is 3, above 0.33 is 4, above 0.16 is 5, else 6, so 0.3 gives 5.
                    // With a content count of zero, float division gives infinity (band 1) for a
                    // nonzero tag count and NaN (band 6) for zero.
                    int sizeId;
                    if (index > 0.83) { sizeId = 1; }
                    else if (index > 0.66) { sizeId = 2; }
                    else if (index > 0.5) { sizeId = 3; }
                    else if (index > 0.33) { sizeId = 4; }
                    else if (index > 0.16) { sizeId = 5; }
                    else { sizeId = 6; }

                    // The digit is appended to the link's existing class, so the default
                    // template's "tagCloudItem s" becomes, for example, "tagCloudItem s5".
                    string cssClass = btnTag.CssClass;
                    cssClass += sizeId.ToString();
                    btnTag.CssClass = cssClass;
                }
            }
        }

        private void rptTags_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            // Only OpenContent clicks raise TagFilter; the delete and rename buttons reach
            // Button_Command through their own Command handlers.
            if (e.CommandName == "OpenContent")
            {
                this.OnTagFilter(new StringFilterEventArgs(e.CommandArgument.ToString()));
            }
        }

        /// <summary>
        /// Called after a link button to filter contents by tag has been clicked.
        /// </summary>
        /// <param name="e"></param>
        protected void OnTagFilter(StringFilterEventArgs e)
        {
            // Handlers added through the TagFilter accessors are stored under this key; nothing is
            // raised when none are registered.
            EventHandler<StringFilterEventArgs> tagFilterHandler = (EventHandler<StringFilterEventArgs>)this.Events[EventTagFilterKey];
            if (tagFilterHandler != null)
            {
                tagFilterHandler(this, e);
            }
        }

        #endregion

        #region Private classes
        /// <summary>
        /// The built-in layout used when no template file is found; the IDs it assigns are the
        /// names that TagsManagementContainer and the row handlers look up.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                RadTabStrip tagsTabStrip = new RadTabStrip();
                tagsTabStrip.Align = TabStripAlign.Right;
                tagsTabStrip.CssClass = "tabstrip RadTabStrip_SitefinityPages";
                // The container requires a control named "tagsTabStrip".
                tagsTabStrip.ID = "tagsTabStrip";
                tagsTabStrip.MultiPageID = "RadMultiPage1";
                tagsTabStrip.SelectedIndex = 0;
                // AutoPostBack makes a tab click post back to TagsTabStrip_TabClick, and turning
                // validation off keeps the add-tag validator from blocking that postback.
                tagsTabStrip.CausesValidation = false;
                tagsTabStrip.AutoPostBack = true;
                // The all-tags tab is added first (index 0) and the my-tags tab second (index 1),
                // the mapping the outer control uses for showOnlyMyTags.
                RadTab _tabAllTags = new RadTab();
                _tabAllTags.Text = Telerik.Cms.Engine.Resources.Messages.AllTags;
                tagsTabStrip.Tabs.Add(_tabAllTags);
                RadTab _tabMyTags = new RadTab();
                _tabMyTags.Text = Telerik.Cms.Engine.Resources.Messages.MyTags;
                tagsTabStrip.Tabs.Add(_tabMyTags);
                container.Controls.Add(tagsTabStrip);
                Telerik.Cms.Web.UI.MessageControl message1 = new Telerik.Cms.Web.UI.MessageControl();
                // Receives the status text and mode in the outer control's OnPreRender.
                message1.ID = "message1";
                container.Controls.Add(message1);

                HtmlGenericControl clearDivider = new HtmlGenericControl("div");
                clearDivider.Style.Add("class", "clear");
                clearDivider.InnerHtml = "<!-- -->";
                container.Controls.Add(clearDivider);

                // Add tag panel:
                HtmlGenericControl addTagPanel = new HtmlGenericControl("div");
                addTagPanel.ID = "addTagPanel";
                Label lblAddTag = new Label();
                lblAddTag.Text = Telerik.Cms.Engine.Resources.Messages.AddATag;
                addTagPanel.Controls.Add(lblAddTag);
                TextBox newTagName = new TextBox();
                newTagName.ID = "newTagName";
                // The text box, add button and validator share the newTag group, so an empty name
                // blocks only the add postback.
                newTagName.ValidationGroup = "newTag";
                addTagPanel.Controls.Add(newTagName);
                Button addTag = new Button();
                addTag.ID = "addTag";
                addTag.Text = Telerik.Cms.Engine.Resources.Messages.Add;
                addTag.ValidationGroup = "newTag";
                addTagPanel.Controls.Add(addTag);
                RequiredFieldValidator rfv = new RequiredFieldValidator();
                rfv.ID = "rfvNewTag";
                rfv.ControlToValidate = "newTagName";
                rfv.Text = Telerik.Cms.Engine.Resources.Messages.NewTagEmpty;
                rfv.ErrorMessage = Telerik.Cms.Engine.Resources.Messages.NewTagEmpty;
                rfv.ValidationGroup = "newTag";
                addTagPanel.Controls.Add(rfv);
                container.Controls.Add(addTagPanel);

                HtmlGenericControl hr = new HtmlGenericControl("hr");
                container.Controls.Add(hr);

                // SetWorkearea toggles this label against viewTagsAsOption, depending on whether
                // any tags exist.
                Label emptyWindow = new Label();
                emptyWindow.ID = "emptyWindow";
                emptyWindow.Text = Telerik.Cms.Engine.Resources.Messages.NoTags;
                container.Controls.Add(emptyWindow);
                PlaceHolder viewTagsAsOption = new PlaceHolder();
                viewTagsAsOption.ID = "viewTagsAsOption";
                container.Controls.Add(viewTagsAsOption);

                Label lblViewTagsAs = new Label();
                lblViewTagsAs.Text = Telerik.Cms.Engine.Resources.Messages.ViewTagsAs;
                viewTagsAsOption.Controls.Add(lblViewTagsAs);

                // The IDs of the three view links match the container properties whose command
                // names CreateChildControls assigns.
                LinkButton showAlphatbeticalList = new LinkButton();
                showAlphatbeticalList.ID = "showAlphabeticalList";
                showAlphatbeticalList.Text = Telerik.Cms.Engine.Resources.Messages.AlphabeticalList;
                viewTagsAsOption.Controls.Add(showAlphatbeticalList);

                HtmlGenericControl span = new HtmlGenericControl("span");
                span.InnerHtml = " | ";
                viewTagsAsOption.Controls.Add(span);

                LinkButton showPopularityList = new LinkButton();
                showPopularityList.ID = "showPopularityList";
                showPopularityList.Text = Telerik.Cms.Engine.Resources.Messages.PopularityList;
                viewTagsAsOption.Controls.Add(showPopularityList);

                span = new HtmlGenericControl("span");
                span.InnerHtml = " | ";
                viewTagsAsOption.Controls.Add(span);

                LinkButton showTagsCloud = new LinkButton();
                showTagsCloud.ID = "showTagCloud";
                showTagsCloud.Text = Telerik.Cms.Engine.Resources.Messages.TagCloud;
                viewTagsAsOption.Controls.Add(showTagsCloud);

                HtmlGenericControl br = new HtmlGenericControl("br");
                viewTagsAsOption.Controls.Add(br);

                // View order here (alphabetical, popularity, cloud) must stay aligned with
                // DisplayMode, whose value is used as ActiveViewIndex.
                MultiView mviewTags = new MultiView();
                mviewTags.ID = "mviewTags";

                View viwAlphabeticalList = new View();
                viwAlphabeticalList.ID = "viwAlphabeticalList";
                HtmlGenericControl h1 = new HtmlGenericControl("h1");
                Label lblAlphabeticalList = new Label();
                lblAlphabeticalList.Text = Telerik.Cms.Engine.Resources.Messages.AlphabeticalList;
                h1.Controls.Add(lblAlphabeticalList);
                viwAlphabeticalList.Controls.Add(h1);
                Repeater rptLetters = new Repeater();
                rptLetters.ID = "rptLetters";
                // Each letter item gets a label and a nested tags repeater from
                // RptLettersItemTemplate.
                rptLetters.ItemTemplate = new RptLettersItemTemplate();
                viwAlphabeticalList.Controls.Add(rptLetters);
                mviewTags.Controls.Add(viwAlphabeticalList);

                View viwPopularityList = new View();
                viwPopularityList.ID = "viwPopularityList";
                h1 = new HtmlGenericControl("h1");
                h1.InnerHtml = Telerik.Cms.Engine.Resources.Messages.PopularityList;
                viwPopularityList.Controls.Add(h1);
                // Rows render as li elements from the item template, so the repeater sits inside a
                // ul.
                HtmlGenericControl ul = new HtmlGenericControl("ul");
                Repeater rptPopularityList = new Repeater();
                rptPopularityList.ID = "rptPopularityList";
                rptPopularityList.ItemTemplate = new RptTagsItemTemplate();
                ul.Controls.Add(rptPopularityList);
                viwPopularityList.Controls.Add(ul);
                mviewTags.Controls.Add(viwPopularityList);

                View viwTagsCloud = new View();
                viwTagsCloud.ID = "viwTagCloud";
                h1 = new HtmlGenericControl("h1");
                h1.InnerHtml = Telerik.Cms.Engine.Resources.Messages.TagCloud;
                viwTagsCloud.Controls.Add(h1);
                ul = new HtmlGenericControl("ul");
                Repeater rptTagCloud = new Repeater();
                rptTagCloud.ID = "rptTagCloud";
                // Cloud rows use their own template, which differs from RptTagsItemTemplate only
                // in the link's CSS class.
                rptTagCloud.ItemTemplate = new RptTagCloudItemTemplate();
                ul.Controls.Add(rptTagCloud);
                viwTagsCloud.Controls.Add(ul);
                mviewTags.Controls.Add(viwTagsCloud);

                container.Controls.Add(mviewTags);
            }

            #region Private Classes
            /// <summary>
            /// Item layout for one letter group: the lblLetter label and the nested rptTags
            /// repeater, both read by RptLetters_ItemDataBound.
            /// </summary>
            private class RptLettersItemTemplate : ITemplate
            {
                public void InstantiateIn(Control container)
                {
                    Label lblLetter = new Label();
                    lblLetter.ID = "lblLetter";
                    container.Controls.Add(lblLetter);
                    HtmlGenericControl br = new HtmlGenericControl("br");
                    container.Controls.Add(br);
                    Repeater rpt = new Repeater();
                    rpt.ID = "rptTags";
                    rpt.ItemTemplate = new RptTagsItemTemplate();
                    container.Controls.Add(rpt);
                }
            }
            /// <summary>
            /// One tag row: link, tagged count in parentheses, rename link, delete button and a
            /// hidden rename box; rptTags_ItemDataBound finds these by ID.
            /// </summary>
            private class RptTagsItemTemplate : ITemplate
            {
                public void InstantiateIn(Control container)
                {
                    //  <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    li.ID = "tagContainer";
                    // The inline handlers call client functions by name, and OnPreRender registers
                    // the script resource on the page.
                    li.Attributes.Add("onmouseover", "OnTagContainer_MouseOver(this);");
                    li.Attributes.Add("onmouseout", "OnTagContainer_MouseOut(this);");

                    //  <strong><a href="#">T3</a></strong>
                    HtmlGenericControl strong = new HtmlGenericControl("strong");
                    LinkButton bold = new LinkButton();
                    // rptTags_ItemDataBound requires the ID "tag" and throws if no control has it.
                    bold.ID = "tag";
                    strong.Controls.Add(bold);
                    li.Controls.Add(strong);

                    // (<span>12</span>)
                    HtmlGenericControl span = new HtmlGenericControl("span");
                    span.InnerHtml = " (";
                    li.Controls.Add(span);
                    Label postsTaggedCount = new Label();
                    postsTaggedCount.ID = "postsTaggedCount";
                    li.Controls.Add(postsTaggedCount);
                    span = new HtmlGenericControl("span");
                    span.InnerHtml = ") ";
                    li.Controls.Add(span);

                    //  <a href="#" onclick="OnShowRename(this); return false;">Rename</a>
                    HtmlGenericControl renameTag = new HtmlGenericControl("a");
                    renameTag.Attributes.Add("href", "#");
                    // Returning false keeps the link from navigating to "#".
                    renameTag.Attributes.Add("onclick", "OnShowRename(this); return false;");
                    renameTag.InnerHtml = Telerik.Cms.Engine.Resources.Messages.Rename;
                    li.Controls.Add(renameTag);

                    LinkButton deleteTag = new LinkButton();
                    deleteTag.ID = "deleteTag";
                    deleteTag.Text = Telerik.Cms.Engine.Resources.Messages.Delete;
                    li.Controls.Add(deleteTag);

                    //  <div id="renameContainer" style="display: none;">
                    HtmlGenericControl renameContainer = new HtmlGenericControl("div");
                    renameContainer.ID = "renameContainer";
                    // Starts hidden, and no server code in this control clears that style.
                    renameContainer.Style.Add("display", "none");

                    // <h3>RENAME THIS TAG</h3>
                    HtmlGenericControl h3 = new HtmlGenericControl("h3");
                    h3.InnerHtml = Telerik.Cms.Engine.Resources.Messages.RenameThisTag;
                    renameContainer.Controls.Add(h3);

                    TextBox renameTagText = new TextBox();
                    renameTagText.ID = "renameTagText";
                    renameContainer.Controls.Add(renameTagText);
                    RequiredFieldValidator renameTagValidator = new RequiredFieldValidator();
                    // Rejects an empty new name in the rename box.
                    renameTagValidator.ControlToValidate = "renameTagText";
                    renameTagValidator.Text = Telerik.Cms.Engine.Resources.Messages.RenameTagEmpty;
                    renameTagValidator.ErrorMessage = Telerik.Cms.Engine.Resources.Messages.RenameTagEmpty;
                    renameContainer.Controls.Add(renameTagValidator);

                    HtmlGenericControl br = new HtmlGenericControl("br");
                    renameContainer.Controls.Add(br);

                    Button renameBtn = new Button();
                    // rptTags_ItemDataBound attaches the RenameTag command and the row's
                    // validation group to the control with the ID "rename".
                    renameBtn.ID = "rename";
                    renameBtn.Text = Telerik.Cms.Engine.Resources.Messages.Rename;
                    renameContainer.Controls.Add(renameBtn);

                    Label spanOr = new Label();
                    spanOr.Text = Telerik.Cms.Engine.Resources.Messages.Or;
                    renameContainer.Controls.Add(spanOr);

                    HtmlGenericControl cancelRenameBtn = new HtmlGenericControl("a");
                    cancelRenameBtn.ID = "cancelRename";
                    cancelRenameBtn.Attributes.Add("href", "#");
                    // Cancel is handled in the browser only; returning false prevents navigation.
                    cancelRenameBtn.Attributes.Add("onclick", "OnCancelRenameTag(this); return false;");
                    cancelRenameBtn.InnerHtml = Telerik.Cms.Engine.Resources.Messages.Cancel;
                    renameContainer.Controls.Add(cancelRenameBtn);

                    li.Controls.Add(renameContainer);
                    container.Controls.Add(li);
                }
            }
            /// <summary>
            /// Same row layout as RptTagsItemTemplate, except for the link's base class, to which
            /// the cloud size digit is appended.
            /// </summary>
            private class RptTagCloudItemTemplate : ITemplate
            {
                public void InstantiateIn(Control container)
                {
                    //  <li onmouseover="OnTagContainer_MouseOver(this);" onmouseout="OnTagContainer_MouseOut(this);">
                    HtmlGenericControl li = new HtmlGenericControl("li");
                    li.ID = "tagContainer";
                    li.Attributes.Add("onmouseover", "OnTagContainer_MouseOver(this);");
                    li.Attributes.Add("onmouseout", "OnTagContainer_MouseOut(this);");

                    //  <strong><a href="#" class="tagCloudItem s">T3</a></strong>

                    HtmlGenericControl strong = new HtmlGenericControl("strong");
                    LinkButton bold = new LinkButton();
                    bold.ID = "tag";
                    // rptTags_ItemDataBound appends the size digit to this class string.
                    bold.CssClass = "tagCloudItem s";
                    strong.Controls.Add(bold);
                    li.Controls.Add(strong);

                    // (<span>12</span>)
                    HtmlGenericControl span = new HtmlGenericControl("span");
                    span.InnerHtml = " (";
                    li.Controls.Add(span);
                    Label postsTaggedCount = new Label();
                    postsTaggedCount.ID = "postsTaggedCount";
                    li.Controls.Add(postsTaggedCount);
                    span = new HtmlGenericControl("span");
                    span.InnerHtml = ") ";
                    li.Controls.Add(span);

                    //  <a href="#" onclick="OnShowRename(this); return false;">Rename</a>
                    HtmlGenericControl renameTag = new HtmlGenericControl("a");
                    renameTag.Attributes.Add("href", "#");
                    renameTag.Attributes.Add("onclick", "OnShowRename(this); return false;");
                    renameTag.InnerHtml = Telerik.Cms.Engine.Resources.Messages.Rename;
                    li.Controls.Add(renameTag);

                    LinkButton deleteTag = new LinkButton();
                    deleteTag.ID = "deleteTag";
                    deleteTag.Text = Telerik.Cms.Engine.Resources.Messages.Delete;
                    li.Controls.Add(deleteTag);

                    //  <div id="renameContainer" style="display: none;">
                    HtmlGenericControl renameContainer = new HtmlGenericControl("div");
                    renameContainer.ID = "renameContainer";
                    renameContainer.Style.Add("display", "none");

                    // <h3>RENAME THIS TAG</h3>
                    HtmlGenericControl h3 = new HtmlGenericControl("h3");
                    h3.InnerHtml = Telerik.Cms.Engine.Resources.Messages.RenameThisTag;
                    renameContainer.Controls.Add(h3);

                    TextBox renameTagText = new TextBox();
                    renameTagText.ID = "renameTagText";
                    renameContainer.Controls.Add(renameTagText);
                    RequiredFieldValidator renameTagValidator = new RequiredFieldValidator();
                    renameTagValidator.ControlToValidate = "renameTagText";
                    renameTagValidator.Text = Telerik.Cms.Engine.Resources.Messages.RenameTagEmpty;
                    renameTagValidator.ErrorMessage = Telerik.Cms.Engine.Resources.Messages.RenameTagEmpty;
                    renameContainer.Controls.Add(renameTagValidator);

                    HtmlGenericControl br = new HtmlGenericControl("br");
                    renameContainer.Controls.Add(br);

                    Button renameBtn = new Button();
                    renameBtn.ID = "rename";
                    renameBtn.Text = Telerik.Cms.Engine.Resources.Messages.Rename;
                    renameContainer.Controls.Add(renameBtn);

                    Label spanOr = new Label();
                    spanOr.Text = Telerik.Cms.Engine.Resources.Messages.Or;
                    renameContainer.Controls.Add(spanOr);

                    HtmlGenericControl cancelRenameBtn = new HtmlGenericControl("a");
                    cancelRenameBtn.ID = "cancelRename";
                    cancelRenameBtn.Attributes.Add("href", "#");
                    cancelRenameBtn.Attributes.Add("onclick", "OnCancelRenameTag(this); return false;");
                    cancelRenameBtn.InnerHtml = Telerik.Cms.Engine.Resources.Messages.Cancel;
                    renameContainer.Controls.Add(cancelRenameBtn);

                    li.Controls.Add(renameContainer);
                    container.Controls.Add(li);
                }
            }
            #endregion
        }
        #endregion

        #region Container
        /// <summary>
        /// Gives typed, lazily cached access to the controls the template instantiates; each
        /// property looks up its control by ID on first use and keeps the reference.
        /// </summary>
        public class TagsManagementContainer : GenericContainer<TagsManagement>
        {
            // Fields
            private HtmlGenericControl addTagPanel;
            private ITextControl newTagName;
            private IButtonControl addTag;
            private IButtonControl showAlphabeticalList;
            private IButtonControl showPopularityList;
            private IButtonControl showTagCloud;
            private MultiView mviewTags;
            private Repeater rptLetters;
            private Repeater rptPopularityList;
            private Repeater rptTagCloud;
            private RadTabStrip tagsTabStrip;
            private Telerik.Cms.Web.UI.MessageControl message1;
            private Control emptyWindow;
            private Control viewTagsAsOption;
            private HtmlGenericControl faqSection;
            private HtmlGenericControl workAreaSection;

            // Methods
            public TagsManagementContainer(TagsManagement owner)
                : base(owner)
            {
            }

            // Properties
            public HtmlGenericControl AddTagPanel
            {
                // Looked up once per container; because CreateChildControls creates a new
                // container each time, every rebuild searches the new tree again.
                get
                {
                    if (this.addTagPanel == null)
                    {
                        this.addTagPanel = (HtmlGenericControl)this.FindRequiredControl<Control>("addTagPanel");
                    }
                    return this.addTagPanel;
                }
            }

            public ITextControl NewTagName
            {
                get
                {
                    if (this.newTagName == null)
                    {
                        this.newTagName = (ITextControl)this.FindRequiredControl<Control>("newTagName");
                    }
                    return this.newTagName;
                }
            }

            public IButtonControl AddTag
            {
                get
                {
                    if (this.addTag == null)
                    {
                        this.addTag = (IButtonControl)this.FindRequiredControl<Control>("addTag");
                    }
                    return this.addTag;
                }
            }

            public IButtonControl ShowAlphabeticalList
            {
                get
                {
                    if (this.showAlphabeticalList == null)
                    {
                        this.showAlphabeticalList = (IButtonControl)this.FindRequiredControl<Control>("showAlphabeticalList");
                    }
                    return this.showAlphabeticalList;
                }
            }

            public IButtonControl ShowPopularityList
            {
                get
                {
                    if (this.showPopularityList == null)
                    {
                        this.showPopularityList = (IButtonControl)this.FindRequiredControl<Control>("showPopularityList");
                    }
                    return this.showPopularityList;
                }
            }

            public IButtonControl ShowTagCloud
            {
                get
                {
                    if (this.showTagCloud == null)
                    {
                        this.showTagCloud = (IButtonControl)this.FindRequiredControl<Control>("showTagCloud");
                    }
                    return this.showTagCloud;
                }
            }

            public MultiView MviewTags
            {
                get
                {
                    if (this.mviewTags == null)
                    {
                        this.mviewTags = (MultiView)this.FindRequiredControl<Control>("mviewTags");
                    }
                    return this.mviewTags;
                }
            }

            public Repeater RptLetters
            {
                get
                {
                    if (this.rptLetters == null)
                    {
                        this.rptLetters = (Repeater)this.FindRequiredControl<Control>("rptLetters");
                    }
                    return this.rptLetters;
                }
            }

            public Repeater RptPopularityList
            {
                get
                {
                    if (this.rptPopularityList == null)
                    {
                        this.rptPopularityList = (Repeater)this.FindRequiredControl<Control>("rptPopularityList");
                    }
                    return this.rptPopularityList;
                }
            }

            public Repeater RptTagCloud
            {
                get
                {
                    if (this.rptTagCloud == null)
                    {
                        this.rptTagCloud = (Repeater)this.FindRequiredControl<Control>("rptTagCloud");
                    }
                    return this.rptTagCloud;
                }
            }

            public RadTabStrip TagsTabStrip
            {
                get
                {
                    if (this.tagsTabStrip == null)
                    {
                        this.tagsTabStrip = (RadTabStrip)this.FindRequiredControl<Control>("tagsTabStrip");
                    }
                    return this.tagsTabStrip;
                }
            }

            public Telerik.Cms.Web.UI.MessageControl Message1
            {
                get
                {
                    if (this.message1 == null)
                    {
                        // This is the only lookup that requests its typed control directly; the
                        // others request Control and cast.
                        this.message1 = this.FindRequiredControl<Telerik.Cms.Web.UI.MessageControl>("message1");
                    }
                    return this.message1;
                }
            }

            public Control EmptyWindow
            {
                get
                {
                    if (this.emptyWindow == null)
                    {
                        // Typed only as Control, so any control with this ID works; SetWorkearea
                        // only sets Visible on it.
                        this.emptyWindow = this.FindRequiredControl<Control>("emptyWindow");
                    }
                    return this.emptyWindow;
                }
            }

            public Control ViewTagsAsOption
            {
                get
                {
                    if (this.viewTagsAsOption == null)
                    {
                        this.viewTagsAsOption = this.FindRequiredControl<Control>("viewTagsAsOption");
                    }
                    return this.viewTagsAsOption;
                }
            }

            public HtmlGenericControl FaqSection
            {
                get
                {
                    if (this.faqSection == null)
                    {
                        // Optional and may stay null when the template has no divFaq, which
                        // CreateChildControls checks before use.
                        this.faqSection = this.FindOptionalControl<HtmlGenericControl>("divFaq");
                    }
                    return this.faqSection;
                }
            }

            public HtmlGenericControl WorkAreaSection
            {
                get
                {
                    if (this.workAreaSection == null)
                    {
                        // Optional as well; it is used only after a null check when the FAQ column
                        // is hidden.
                        this.workAreaSection = this.FindOptionalControl<HtmlGenericControl>("divWorkArea");
                    }
                    return this.workAreaSection;
                }
            }
        }
        #endregion

        #region Private classes
        /// <summary>
        /// Orders tags by descending ContentsTagged, breaks ties by TagName and places non-tag
        /// entries last; for example A(5), B(9), C(5) sorts to B, A, C.
        /// </summary>
        private class CompareTagsByPopularity : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                ITag tag1 = x as ITag;
                ITag tag2 = y as ITag;

                if (tag1 == null && tag2 == null) return 0;
                // A null or non-ITag x sorts after any tag.
                if (tag1 == null) return 1;
                if (tag2 == null) return -1;

                if (tag1.ContentsTagged > tag2.ContentsTagged) return -1;
                if (tag1.ContentsTagged < tag2.ContentsTagged) return 1;

                // string.CompareTo compares names using the current culture.
                return tag1.TagName.CompareTo(tag2.TagName);
            }
        }
        #endregion

        /// <summary>
        /// The order of the values is used as the MultiView view index and is saved in control
        /// state, so reordering the members changes which view opens.
        /// </summary>
        public enum DisplayMode
        {
            AlphabeticalList,
            PopularityList,
            TagCloud,
        }

        // Fields
        private static object EventTagFilterKey = new object();
    }
}
