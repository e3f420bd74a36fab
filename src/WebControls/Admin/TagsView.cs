/*
 * Shows the host content manager's tags in one of three modes and lets the user add, rename and
 * delete tags or open content filtered by a tag. The three modes are an alphabetical list grouped
 * by first letter, a list sorted by how much content uses each tag, and a tag cloud sized by that
 * count. The mode, the "my tags" flag and the parent IDs are kept in control state between
 * postbacks. Command handlers change these fields, queue a message and reset ChildControlsCreated,
 * so that InitializeControls rebuilds the template and rebinds the matching repeater. Any queued
 * message is copied to the message control during OnPreRender.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;

using Telerik.Localization;
using Telerik.Security;
using Telerik.Personalization;

using Telerik.Web.UI;

using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Web.UI;


namespace Telerik.Cms.Engine.WebControls.Admin
{
	/// <summary>
	/// Generic over its host so it can reach the host's content manager through Host.Manager for
	/// every tag read, write and count.
	/// </summary>
	public class TagsView<THost> : ViewModeControl<THost>, IFilterableContentControl where THost: Control, IGenericContentHost
	{
		#region Constructor
		public TagsView()
		{
		}
		#endregion

		#region Private consts
		/// <summary>
		/// Embedded template resource returned by LayoutTemplateName.
		/// </summary>
		private const string TagsTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.TagsView.ascx";
		#endregion

		#region Private fields
		/// <summary>
		/// Chosen display mode; its integer value is also used as the MultiView's active view
		/// index.
		/// </summary>
		private DisplayMode mode;
		/// <summary>
		/// Text set by the add, rename and delete handlers and pushed to Message1 in OnPreRender;
		/// an empty string means no message is shown.
		/// </summary>
		private string message = string.Empty;
		private MessageMode messageMode;
		/// <summary>
		/// True when the second tab is selected; only then is the current user's name passed to
		/// GetTags, and the add-tag panel is hidden.
		/// </summary>
		private bool showOnlyMyTags;
		private string filterExpression = string.Empty;
		/// <summary>
		/// Passed to every TaggedContentCount call, so popularity ordering and cloud sizes are
		/// computed against these parents.
		/// </summary>
		private Guid[] parentIds;
		private string layoutTemplatePath;
		/// <summary>
		/// Highest tagged-content count among the listed tags, set by BindTagCloud before binding
		/// and used as the divisor for cloud font sizes.
		/// </summary>
		private int maxContentTagged;
		private string providerName;
		/// <summary>
		/// Created on first use by the FilterBuilder property.
		/// </summary>
		private ContentFilterBuilder filterBuilder;
		#endregion

		#region Public properties
		protected override string LayoutTemplateName
		{
			get
            {
				return TagsTemplateName;
			}
		}

		[WebSysTemplate("Telerik.Cms.Engine.Resources.ControlTemplates.Backend.TagsView.ascx", "TagsView_Template_Desc", "/Generic_Content/", false, "2008-11-27")]
		public override string LayoutTemplatePath
		{
			get
			{
				return this.layoutTemplatePath;
			}
			set
			{
				this.layoutTemplatePath = value;
			}
		}

		public DisplayMode Mode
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

		public virtual Guid[] ParentIds
		{
			get
			{
				return this.parentIds;
			}
			set
			{
				this.parentIds = value;
			}
		}
		#endregion

		#region IFilterableContentControl Members

		public string FilterExpression
		{
			get
			{
				return this.filterExpression;
			}
			set
			{
				this.filterExpression = value;
			}
		}

		#endregion

		#region Protected Properties
		public int MaxContentTagged
		{
			get
			{
				return this.maxContentTagged;
			}
			set
			{
				this.maxContentTagged = value;
			}
		}

		public string ProviderName
		{
			get
			{
				return this.providerName;
			}
		}

		/// <summary>
		/// Creates the builder lazily and passes this control to it as the filterable control.
		/// </summary>
		protected virtual ContentFilterBuilder FilterBuilder
		{
            get
            {
                if (this.filterBuilder == null)
                {
                    this.filterBuilder = new ContentFilterBuilder(this); 
                }
                return this.filterBuilder;
            }
		}

        protected HtmlGenericControl AddTagPanel
        {
            get { return this.Container.GetControl<HtmlGenericControl>("addTagPanel", true); }
        }

		protected ITextControl NewTagName
		{
            get { return (ITextControl)this.Container.GetControl<Control>("newTagName", true); }
		}
		
        protected IButtonControl AddTagButton
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("addTag", true); }
		}
		
        protected IButtonControl ShowAlphabeticalList
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("showAlphabeticalList", true); }
		}
		
        protected IButtonControl ShowPopularityList
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("showPopularityList", true); }
		}
		
        protected IButtonControl ShowTagCloud
        {
            get { return (IButtonControl)this.Container.GetControl<Control>("showTagCloud", true); }
		}
        
        protected MultiView MviewTags
        {
            get { return this.Container.GetControl<MultiView>("mviewTags", true); }
		}
		
        protected Repeater RptLetters
        {
            get { return this.Container.GetControl<Repeater>("rptLetters", true); }
		}
		
        protected Repeater RptPopularityList
        {
            get { return this.Container.GetControl<Repeater>("rptPopularityList", true); }
		}
		
        protected Repeater RptTagCloud
        {
            get { return this.Container.GetControl<Repeater>("rptTagCloud", true); }
		}
		
        protected RadTabStrip TagsTabStrip
        {
            get { return this.Container.GetControl<RadTabStrip>("tagsTabStrip", true); }
		}

        protected MessageControl Message1
        {
            get { return this.Container.GetControl<MessageControl>("message1", true); }
		}
		
        protected Control EmptyWindow
        {
            get { return this.Container.GetControl<Control>("emptyWindow", true); }
        }

        protected Control ViewTagsAsOption
        {
            get { return this.Container.GetControl<Control>("viewTagsAsOption", true); }
        }
		
		/// <summary>
		/// Unlike most of the lookups above, this one and WorkAreaSection pass false, and
		/// InitializeControls null-checks both results.
		/// </summary>
		protected HtmlGenericControl FaqSection
		{
			get { return this.Container.GetControl<HtmlGenericControl>("divFaq", false); }
		}

		protected HtmlGenericControl WorkAreaSection
		{
			get { return this.Container.GetControl<HtmlGenericControl>("divWorkArea", false); }
		}

        /// <summary>
        /// Uses the host manager's provider name as the extra template key.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get
            {
                return this.Host.Manager.Provider.Name;
            }
        }

		#endregion

		#region Protected methods
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Registering is required for SaveControlState and LoadControlState to be called;
			// control state is kept even when view state is turned off.
			if (this.Page != null)
            {
				this.Page.RegisterRequiresControlState(this);
			}
		}

		protected override object SaveControlState()
		{
			// The element order here must match the indexes read back in LoadControlState.
			return new object[] {
					this.mode,
					this.showOnlyMyTags,
					this.parentIds
				};
		}

		protected override void LoadControlState(object savedState)
		{
			// A null state is ignored, so the fields keep their defaults on the first request.
			if (savedState != null)
			{
				object[] state = (object[])savedState;
				this.mode = (DisplayMode)state[0];
				this.showOnlyMyTags = (bool)state[1];
                this.parentIds = (Guid[])state[2];
			}
		}
		

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (this.Page != null)
			{
				// The type argument only selects the assembly that holds the embedded script, so
				// any closed generic type of this class works.
				this.Page.ClientScript.RegisterClientScriptResource(typeof(TagsView<GenericControlPanel>), "Telerik.Cms.Engine.Resources.TagManagement.js");
			}

			if (this.message.Length > 0)
            {
                // The message control lives in the template container, so it is only set once the
                // container exists.
                if (this.Container != null)
                {
                    this.Message1.Message = this.message;
                    this.Message1.Mode = this.messageMode;
                }
			}
		}

		
		/// <summary>
		/// Wires every button and repeater each time the template is built, then binds only the
		/// repeater for the current mode.
		/// </summary>
		protected override void InitializeControls(Control viewContainer)
		{
            // Set Controls properties and events handlers
            this.AddTagPanel.Visible = !this.showOnlyMyTags;
            // Tab index 1 is the "my tags" tab; TagsTabStrip_TabClick uses the same mapping.
            this.TagsTabStrip.SelectedIndex = this.showOnlyMyTags ? 1 : 0;
			
            this.TagsTabStrip.TabClick += this.TagsTabStrip_TabClick;

            this.ShowAlphabeticalList.CommandName = "ShowAlphabeticalList";
            this.ShowAlphabeticalList.Command += this.Button_Command;
            this.ShowPopularityList.CommandName = "ShowPopularityList";
            this.ShowPopularityList.Command += this.Button_Command;
            this.ShowTagCloud.CommandName = "ShowTagCloud";
            this.ShowTagCloud.Command += this.Button_Command;
            this.AddTagButton.CommandName = "AddTag";
            this.AddTagButton.Command += this.Button_Command;
			
            this.RptLetters.ItemDataBound += this.RptLetters_ItemDataBound;
            this.RptPopularityList.ItemDataBound += this.rptTags_ItemDataBound;
            this.RptTagCloud.ItemDataBound += this.rptTags_ItemDataBound;

            // Depends on the DisplayMode order matching the views in the template: 0 alphabetical,
            // 1 popularity, 2 cloud.
            this.MviewTags.ActiveViewIndex = (int)mode;
			switch (mode)
			{
				case DisplayMode.AlphabeticalList:
					this.BindAlphabeticalList();
					break;
				case DisplayMode.PopularityList:
					this.BindPopularityList();
					break;
				case DisplayMode.TagCloud:
					this.BindTagCloud();
					break;
            }

            if (this.FaqSection != null)
            {
                // Read as a global personalization value that defaults to true when it has not
                // been stored.
                bool displayFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.FaqSection.Visible = displayFaq;
                if (!displayFaq)
                {
                    // The "noInfoColumn" class is added only when the FAQ is hidden and the
                    // provider does not allow localization.
                    if (!this.Host.Manager.Provider.AllowLocalization && this.WorkAreaSection != null)
                    {
                        string classes = this.WorkAreaSection.Attributes["class"];
                        if (string.IsNullOrEmpty(classes))
                        {
                            classes = string.Empty;
                        }

                        // The substring check stops the class from being appended again on later
                        // rebuilds, for example "workArea" becomes "workArea noInfoColumn" only
                        // once.
                        if (!classes.Contains("noInfoColumn"))
                        {
                            classes = classes + " noInfoColumn";
                        }

                        this.WorkAreaSection.Attributes["class"] = classes;
                    }
                }
            }
		}


		/// <summary>
		/// Groups the name-sorted tags by first character, lowercased, and binds the groups so that
		/// each letter item binds its own nested tag repeater.
		/// </summary>
		private void BindAlphabeticalList()
		{
			Dictionary<string, List<ITag>> tagsByLetter = new Dictionary<string, List<ITag>>();
			string userName = string.Empty;
			if (this.showOnlyMyTags)
			{
				userName = SecurityManager.GetCurrentUserName();
			}

            IList tags = this.Host.Manager.GetTags(userName, "TagName", true);
            this.SetWorkearea(tags);
            if (tags != null)
            {
                foreach (ITag tag in tags)
                {
                    if (tag.TagName.Length > 0)
                    {
                        // Tags with an empty name are skipped by the length check above, so
                        // Substring never reads past the end.
                        string firstLetter = tag.TagName.Substring(0, 1);
                        // check for letter case
                        if (tagsByLetter.ContainsKey(firstLetter.ToUpper()) || tagsByLetter.ContainsKey(firstLetter.ToLower()))
                        {
                            tagsByLetter[firstLetter.ToLower()].Add(tag);
                        }
                        else
                        {
                            tagsByLetter.Add(firstLetter.ToLower(), new List<ITag>());
                            tagsByLetter[firstLetter.ToLower()].Add(tag);
                        }
                    }
                }

                this.RptLetters.DataSource = tagsByLetter;
                this.RptLetters.DataBind();
            }
		}
		
		/// <summary>
		/// Fetches the tags, sorts them in place by popularity and binds them to the popularity
		/// repeater.
		/// </summary>
		private void BindPopularityList()
		{
			string userName = string.Empty;
			if (this.showOnlyMyTags)
			{
				userName = SecurityManager.GetCurrentUserName();
			}

            IList tags = this.Host.Manager.GetTags(userName, string.Empty, true);
            this.SetWorkearea(tags);
			if (tags != null)
			{
				CompareTagsByPopularity comparer = new CompareTagsByPopularity();
                comparer.Manager = this.Host.Manager;
				comparer.ParentIds = this.ParentIds;
				// The adapter sorts the IList itself, so the bound list is already in popularity
				// order.
				ArrayList.Adapter(tags).Sort(comparer);

				this.RptPopularityList.DataSource = tags;

				// The repeater is rebuilt on each bind, so the handler is attached again each
				// time.
				this.RptPopularityList.ItemCommand += this.rptTags_ItemCommand;

				this.RptPopularityList.DataBind();
			}
		}

		/// <summary>
		/// Computes the largest tagged count before binding, because rptTags_ItemDataBound divides
		/// each tag's count by it.
		/// </summary>
		private void BindTagCloud()
		{
			string userName = string.Empty;
			if (this.showOnlyMyTags)
			{
				userName = SecurityManager.GetCurrentUserName();
			}

            IList tags = this.Host.Manager.GetTags(userName, "TagName", true);
            this.SetWorkearea(tags);
			// Sorts a copy, so the tags keep the name order they were fetched in.
			ITag tag = GetMostPopularTag(tags);
            if (tag != null)
            {
                this.maxContentTagged = this.Host.Manager.TaggedContentCount(this.ParentIds, tag.TagName);
			}

			if (tags != null)
			{
                this.RptTagCloud.DataSource = tags;

                this.RptTagCloud.ItemCommand += this.rptTags_ItemCommand;

                this.RptTagCloud.DataBind();
			}
		}
		
        /// <summary>
        /// Shows the empty panel and hides the "view as" options when the list is null or empty;
        /// otherwise it does the reverse.
        /// </summary>
        private void SetWorkearea(ICollection tags)
        {
            if (tags != null)
            {
                this.EmptyWindow.Visible = (tags.Count == 0);
                this.ViewTagsAsOption.Visible = (tags.Count > 0);
            }
            else
            {
                this.EmptyWindow.Visible = true;
                this.ViewTagsAsOption.Visible = false;
            }
        }

		/// <summary>
		/// Creates a tag only when no tag already has the typed name, and reports either success or
		/// a duplicate error.
		/// </summary>
		private void AddTag()
		{
			string newTag = this.NewTagName.Text;
			ITag tag = this.Host.Manager.GetTag(newTag);
			if (tag == null)
			{
				tag = this.Host.Manager.CreateTag();
				tag.TagName = newTag;
				this.Host.Manager.SaveTag(tag);
				
				// Forces the template to be rebuilt so the new tag shows up in the current view.
				this.ChildControlsCreated = false;
				this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.SuccessfullNewTag_Message,
					newTag);
				this.messageMode = MessageMode.Information;
            }
            else
            {
				this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.TagAlreadyExists,
					newTag);
				this.messageMode = MessageMode.Error;
			}
        }
		
		/// <summary>
		/// Looks the tag up first so its old name can go into the confirmation message after
		/// deletion.
		/// </summary>
		private void DeleteTag(Guid tagId)
		{
			ITag tag = this.Host.Manager.GetTag(tagId);
			string oldTagName = tag.TagName;
			this.Host.Manager.DeleteTag(tagId);
			
			this.ChildControlsCreated = false;
			this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.SuccessfullTagDelete_Message,
				oldTagName);
		}
		
		/// <summary>
		/// Renames only when no tag already has the new name; any tag with that name, including the
		/// one being renamed, blocks it.
		/// </summary>
		private void RenameTag(Guid tagId, Control renameButton)
		{
			// The naming container is the repeater item, so this finds the text box that belongs
			// to the clicked tag's row.
			ITextControl textControl = (ITextControl)renameButton.NamingContainer.FindControl("renameTagText");
			ITag otherTag = this.Host.Manager.GetTag(textControl.Text);
			if (otherTag == null)
			{
				// Tag can be renamed
				ITag tag = this.Host.Manager.GetTag(tagId);
				string oldTagName = tag.TagName;
				tag.TagName = textControl.Text;
				this.Host.Manager.SaveTag(tag);

				this.ChildControlsCreated = false;
				this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.SuccessfullTagRename_Message,
					oldTagName,
					tag.TagName);
			}
			else
			{
				this.message = string.Format(Telerik.Cms.Engine.Resources.Messages.TagAlreadyExists,
					textControl.Text);
				this.messageMode = MessageMode.Error;
			}
		}
		#endregion
		#region Event Handlers
		/// <summary>
		/// Switching tabs only changes the user filter; the rebuild rebinds the current mode with
		/// or without the user name.
		/// </summary>
		void TagsTabStrip_TabClick(object sender, EventArgs e)
		{
			this.showOnlyMyTags = TagsTabStrip.SelectedTab.Index == 1;

			this.ChildControlsCreated = false;
		}

		/// <summary>
		/// Shared by the header buttons and the per-tag delete and rename buttons; the view
		/// switches only change the mode and force a rebuild.
		/// </summary>
		void Button_Command(object sender, CommandEventArgs e)
		{
			//select the appropriate command
			switch (e.CommandName)
			{
				case "AddTag":
					this.AddTag();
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
					// CommandArgument holds the tag ID written during item binding; new Guid
					// throws if the string is not a valid GUID.
					this.DeleteTag(new Guid(e.CommandArgument.ToString()));
					break;
				case "RenameTag":
					this.RenameTag(new Guid(e.CommandArgument.ToString()), (Control)sender);
					break;
			}
		}

		/// <summary>
		/// Runs for each letter group; header, footer and separator items carry no data and are
		/// skipped.
		/// </summary>
		void RptLetters_ItemDataBound(object s, RepeaterItemEventArgs e)
		{	
			if (e.Item.ItemType == ListItemType.Item ||
				e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// The data item is a dictionary entry because the repeater is bound to the letter
				// dictionary.
				KeyValuePair<string, List<ITag>> item = (KeyValuePair<string, List<ITag>>)e.Item.DataItem;
				string letter = item.Key;
				IList<ITag> tags = item.Value;
				
				ITextControl lblLetter = (ITextControl)e.Item.FindControl("lblLetter");				
				
				if (lblLetter == null)
					throw new Exception(string.Format(Telerik.Cms.Engine.Resources.Messages.CannotFindControl, "ITextControl 'lblLetter'", "'rptLetters' ItemTemplate"));
								
				lblLetter.Text = letter;

				Repeater rptTags = (Repeater)e.Item.FindControl("rptTags");
				
				if (rptTags == null)
					throw new Exception(string.Format(Telerik.Cms.Engine.Resources.Messages.CannotFindControl, "Repeater 'rptTags'", "'rptLetters' ItemTemplate"));
				
				rptTags.DataSource = tags;
				rptTags.ItemDataBound += this.rptTags_ItemDataBound;
				rptTags.ItemCommand += this.rptTags_ItemCommand;
				
				rptTags.DataBind();
			}
		}

		/// <summary>
		/// Fills one tag row for all three repeaters, and uses the sender to tell whether the row
		/// belongs to the tag cloud.
		/// </summary>
		void rptTags_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item ||
				e.Item.ItemType == ListItemType.AlternatingItem)
			{
				ITag tag = (ITag)e.Item.DataItem;
				
				LinkButton tagLabel = (LinkButton)e.Item.FindControl("tag");
				if (tagLabel == null)
					throw new Exception(string.Format(Telerik.Cms.Engine.Resources.Messages.CannotFindControl, "LinkButton 'tag'", "'rptTags' ItemTemplate"));

				// LinkButton text is rendered without encoding, so the tag name is HTML-encoded
				// here.
				tagLabel.Text = System.Web.HttpUtility.HtmlEncode(tag.TagName);
				
				tagLabel.CommandName = "OpenContent";
				tagLabel.CommandArgument = tag.ID.ToString();
				
				#region Fill usage info
				ITextControl postsTaggedCountLabel = (ITextControl)e.Item.FindControl("postsTaggedCount");

                if (postsTaggedCountLabel != null)
                {
                    postsTaggedCountLabel.Text = this.Host.Manager.TaggedContentCount(this.ParentIds, tag.TagName).ToString();
                }
				
                HtmlAnchor renameTagAction = (HtmlAnchor)e.Item.FindControl("renameTag");
                if (renameTagAction != null)
                {
                    // The rename link and the delete button are rendered hidden with an inline
                    // display:none style.
                    renameTagAction.Style.Add("display", "none");
				}
				
                IButtonControl deleteTagAction = (IButtonControl)e.Item.FindControl("deleteTag");
				if (deleteTagAction != null)
				{
                    ((WebControl)deleteTagAction).Style.Add("display", "none");
					deleteTagAction.CommandName = "DeleteTag";
					deleteTagAction.CommandArgument = tag.ID.ToString();
                    deleteTagAction.Command += this.Button_Command;
					
					// Returning false from the confirm dialog cancels the postback, so the tag is
					// deleted only when the user confirms.
					if (deleteTagAction is WebControl)
						(deleteTagAction as WebControl).Attributes["onclick"] =
							"return confirm('" + Telerik.Cms.Engine.Resources.Messages.AreYouSure_Delete + "');";
				}
				#endregion
				
				#region Rename Control
				// Using the tag ID as the validation group lets each row's rename box, button and
				// validator validate only that row.
				string groupId = tag.ID.ToString();
				TextBox renameTextControl = (TextBox)e.Item.FindControl("renameTagText");
				if (renameTextControl != null)
				{
					renameTextControl.Text = tag.TagName;
					renameTextControl.ValidationGroup = groupId;
				}
				
				IButtonControl renameTagButton = (IButtonControl)e.Item.FindControl("rename");
				if (renameTagButton != null)
				{
					renameTagButton.Command += this.Button_Command;
					renameTagButton.CommandName = "RenameTag";
					renameTagButton.CommandArgument = tag.ID.ToString();
					renameTagButton.ValidationGroup = groupId;
				}
				
				RequiredFieldValidator renameValidator = (RequiredFieldValidator)e.Item.FindControl("renameValidator");
				if (renameValidator != null)
				{
					renameValidator.ValidationGroup = groupId;
				}
				#endregion

				#region Apply tag cloud formatting
				// The same handler serves the nested letter repeaters and the popularity list,
				// where no font sizing is applied.
				Repeater tagItemsHolder = (Repeater)sender;
				if (tagItemsHolder == this.RptTagCloud)
				{
                    int postsTaggedCount = this.Host.Manager.TaggedContentCount(this.ParentIds, tag.TagName);
					// The division is done in integers before conversion to double, so the
					// fraction is dropped: a count of 3 with a maximum of 10 gives 75 + 675 / 10 =
					// 75 + 67 = 142%, and the top tag gets 300%. A zero maximum skips sizing.
					if (this.MaxContentTagged != 0)
					{
						// difference between max font size 300% and min font size 75% is 225%
                        double fontSize = 75 + 225 * postsTaggedCount / this.MaxContentTagged;
						tagLabel.Style.Add(HtmlTextWriterStyle.FontSize, fontSize.ToString() + "%");
					}
				}
				#endregion				
			}
		}
		

		/// <summary>
		/// Tag link clicks arrive here as "OpenContent" with the tag ID as argument.
		/// </summary>
		void rptTags_ItemCommand(object sender, RepeaterCommandEventArgs e)
		{
			if (e.CommandName == "OpenContent")
			{
				this.OpenContent(new Guid(e.CommandArgument.ToString()));
			}
		}
		
		#endregion
		#region Utility Methods
		/// <summary>
		/// Returns null for an empty list; otherwise it sorts a copied array with the popularity
		/// comparer and takes the first element.
		/// </summary>
		private ITag GetMostPopularTag(IList tags)
		{
			ITag mostPopularTag = null;
			if (tags.Count > 0)
			{
				ITag[] tagsArr = new ITag[tags.Count];
				tags.CopyTo(tagsArr, 0);

				CompareTagsByPopularity comparer = new CompareTagsByPopularity();
                comparer.Manager = this.Host.Manager;
				comparer.ParentIds = this.ParentIds;
				Array.Sort(tagsArr, comparer);

				mostPopularTag = tagsArr[0];
			}
			return mostPopularTag;
		}
		
		/// <summary>
		/// Orders tags by tagged-content count, highest first, with ties ordered by name and null
		/// entries placed last.
		/// </summary>
		private class CompareTagsByPopularity : IComparer
		{
			private ContentManager manager;
			private Guid[] parentIds;

			public ContentManager Manager
			{
				get
				{
					return this.manager;
				}
				set
				{
					this.manager = value;
				}
			}

			public Guid[] ParentIds
			{
				get
				{
					return this.parentIds;
				}
				set
				{
					this.parentIds = value;
				}
			}

			/// <summary>
			/// Each comparison asks the manager for two counts, so sorting makes repeated count
			/// calls for the same tags.
			/// </summary>
			int IComparer.Compare(object x, object y)
			{
				ITag xTag = x as ITag;
				ITag yTag = y as ITag;
				
				if (xTag == null && yTag == null)
					return 0;
				
				if (xTag == null)
					return 1;
				
				if (yTag == null)
					return -1;
				
				int xContentsTagged = Manager.TaggedContentCount(this.ParentIds, xTag.TagName); 
				int yContentsTagged = Manager.TaggedContentCount(this.ParentIds, yTag.TagName);
				
				// A larger count sorts first: a tag with 5 uses comes before one with 2.
				if (xContentsTagged > yContentsTagged)
					return -1;
				
				// Reached only on equal counts, so "alpha" and "beta" with 3 uses each order by
				// string comparison.
				if (xContentsTagged >= yContentsTagged)
                    return xTag.TagName.CompareTo(yTag.TagName);

				return 1;
			}
		}
		#endregion

		/// <summary>
		/// Adds a filter on the tag name to the filter builder, then hands off to the redirect
		/// method.
		/// </summary>
		protected virtual void OpenContent(Guid tagId)
		{
            ITag tag = this.Host.Manager.GetTag(tagId);
            this.FilterBuilder.AddFilter(new ContentFilterStatement("Tag.Name", tag.TagName, ContentFilter.Condition.Equal, ContentFilter.JoinType.And));

			this.RedirectOnOpenContent(this.filterExpression);	
		}

		#region Redirection methods
		/// <summary>
		/// Navigates the host to the content items view, passing the filterExpression field.
		/// </summary>
		protected virtual void RedirectOnOpenContent(string filterExpr)
		{
            this.NavigateHostCommand<ContentItemsView>(filterExpression);
		}
		#endregion
		/// <summary>
		/// The member order must match the MultiView's view order, because InitializeControls casts
		/// the mode to a view index.
		/// </summary>
		public enum DisplayMode
		{
			AlphabeticalList, 
			PopularityList,
			TagCloud
		}

		private static readonly object EventTagFilterKey = new object();
    }
}
