/*
 * Renders the comments attached to one content item, and a form that posts a new comment to it.
 * The item ID and provider name are kept in control state. InitializeControls loads the comments
 * and the content item through a ContentManager, binds the repeater, and puts all validators, the
 * submit button and an optional spam protector in one validation group. On submit, a comment is
 * built from the form fields, marked visible unless moderation is on or it is judged to be spam,
 * and saved. Each comment is shown in an author or an anonymous CommentItem, chosen by
 * IsAuthorComment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.SpamProtector;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Security;
using Telerik.Web.UI;
using Telerik.Web.UI.SpamProtection;
using System.ComponentModel;
using System.Drawing.Design;

namespace Telerik.Cms.Engine.WebControls
{
	public class CommentsList : SimpleControl
	{
        /// <summary>
        /// Copies of the spam protector's internal state, kept while the child controls are
        /// rebuilt, and written back in InitializeControls.
        /// </summary>
        public string CaptchPrevGuidInternal;
        public DateTime AutoBotRenderedAtInternal;

		#region Private members

		private const string CommentsListTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.CommentsList.ascx";
		/// <summary>
		/// Set when a ValidationGroup change forces a rebuild, so that InitializeControls restores
		/// the saved spam protector state.
		/// </summary>
		private bool controlsAreRecreated;
		private ContentManager manager;
		private ITemplate template;
		/// <summary>
		/// Comments fetched in InitializeControls; the repeater handlers read the count and the
		/// items by index from it.
		/// </summary>
		private IList dataSource;
		/// <summary>
		/// The commented content item, loaded in InitializeControls and passed to CreateComment on
		/// submit.
		/// </summary>
		private IContent content;
		private Guid parentId;
		private string providerName;
		/// <summary>
		/// Null means no explicit choice, so Moderation falls back to the provider setting.
		/// </summary>
		private bool? moderation;
		private string validationGroup;

		#endregion

		#region Public Properties

		[Category("Data")]
		public virtual string ProviderName
		{
			get
			{
				return providerName;
			}
			set
			{
				// A changed provider gets a new manager and a rebuild, so that comments are
				// reloaded from it.
				if (providerName != value)
				{
					ChildControlsCreated = false;
					manager = new ContentManager(value);
				}
				providerName = value;
			}
		}


		[DefaultValue(""), Description("Validation group name used to bind the Spam Protector to a button for validation."),
			Category("Behavior")]
		public string ValidationGroup
		{
			get
			{
				return validationGroup;
			}
			set
			{
				// Changing the group rebuilds the child controls, so the current spam protector
				// state is saved first and restored into the new instance.
				if (validationGroup != value)
				{
					if (SpamProtector != null)
					{
						CaptchPrevGuidInternal = SpamProtector.CaptchPrevGuidInternal;
						AutoBotRenderedAtInternal = SpamProtector.AutoBotRenderedAtInternal;
						this.controlsAreRecreated = true;	
					}
					ChildControlsCreated = false;
				}
				validationGroup = value;
			}
		}

		/// <summary>
		/// This property will be removed in the feature release of Content Manager.
		/// </summary>
		[DefaultValue(""), Category("Obsolete members"), Themeable(false),
		 Obsolete("This property is obsolete. Please use LayoutTemplatePath property instead.")]
		public virtual string TemplateUrl
		{
			get
			{
				object url = ViewState["TemplateUrl"];
				if (url != null)
				{
					return (string) url;
				}
				return string.Empty;
			}
			set
			{
				ViewState["TemplateUrl"] = value;
			}
		}

		/// <summary>
		/// This property will be removed in the feature release. Use LayoutTemplate instead.
		/// </summary>
		[Browsable(false), DefaultValue((string) null),
		 PersistenceMode(PersistenceMode.InnerProperty),
		 Obsolete("This property is obsolete. Please use base.LayoutTemplate property instead.")]
		public virtual ITemplate Template
		{
			get
			{
				return LayoutTemplate;
			}
			set
			{
				LayoutTemplate = value;
			}
		}

		[WebSysTemplate ("Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.CommentsList.ascx", "CommentsList_Template_Desc",
			"/Generic_Content/", true, "2008-01-19")]
		[Themeable(false), DefaultValue(""), Category("Appearance")]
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

		public override string LayoutTemplateName
		{
			get
			{
				return CommentsListTemplateName;
			}
		}

		[WebEditor("Telerik.Cms.Engine.WebControls.ContentSelector, Telerik.Cms.Engine")]
		public Guid ParentID
		{
			get
			{
				return parentId;
			}
			set
			{
				if (parentId != value)
				{
					ChildControlsCreated = false;
				}
				parentId = value;
			}
		}

		#endregion

		#region Protected Members

		protected virtual ContentManager Manager
		{
			get
			{
				if (manager == null)
				{
					// Created lazily for the current provider when neither the setter nor an
					// earlier call has made one.
					manager = new ContentManager(ProviderName);
				}
				return manager;
			}
		}

		protected virtual IContent Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}

		public bool Moderation
		{
			get
			{
				if (moderation == null)
				{
					// With no explicit value, the provider's CommentsModeration setting decides.
					return (Manager != null) && Manager.Provider.CommentsModeration;
				}
				return (bool) moderation;
			}
			set
			{
				moderation = value;
			}
		}

		public string SortBy
		{
			get
			{
				object sortBy = ViewState["SortBy"];
				if (sortBy == null)
				{
					// Comments are sorted by DateCreated unless another value is stored in view
					// state.
					return "DateCreated";
				}
				return (string) sortBy;
			}
			set
			{
				ViewState["SortBy"] = value;
			}
		}

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		protected override string AdditionalTemplateKey
		{
			get
			{
				// The provider name is passed to the base class as an extra key for the template.
				return ProviderName;
			}
		}

		protected virtual Repeater CommentsRepeater
		{
			get
			{
				return Container.GetControl<Repeater> ("commentsRepeater", true);
			}

		}

		protected virtual RadEditor CommentText
		{
			get
			{
				return Container.GetControl<RadEditor> ("commentTxt", true);
			}
		}

		protected virtual BaseValidator ContentVal
		{
			get
			{
				// Passed false, and InitializeControls checks it for null, so the template may
				// leave out this validator; EmailVal and SpamProtector are handled the same way.
				return Container.GetControl<BaseValidator> ("contentVal", false);
			}
		}

		protected virtual IEditableTextControl AuthorText
		{
			get
			{
				return Container.GetControl<IEditableTextControl>("authorTxt", true);
			}
		}

		protected virtual BaseValidator AuthorVal
		{
			get
			{
				return Container.GetControl<BaseValidator> ("authorVal", true);
			}
		}

		protected virtual IEditableTextControl EmailText
		{
			get
			{
				return Container.GetControl<IEditableTextControl>("emailTxt", true);
			}
		}

		protected virtual BaseValidator EmailVal
		{
			get
			{
				return Container.GetControl<BaseValidator> ("emailVal", false);
			}
		}

		protected virtual IEditableTextControl WebSiteText
		{
			get
			{	
				return Container.GetControl<IEditableTextControl>("webSiteTxt", true);
			}
		}

		protected virtual IButtonControl SubmitButton
		{
			get
			{
				return Container.GetControl<IButtonControl> ("submitBtn", true);
			}
		}

		protected virtual PlaceHolder ModerationHolder
		{
			get
			{
				return Container.GetControl<PlaceHolder> ("moderationHolder", true);
			}
		}

		protected virtual Telerik.Web.UI.SpamProtection.SpamProtector SpamProtector
		{
			get
			{
                return Container.GetControl<Telerik.Web.UI.SpamProtection.SpamProtector>("spamProtector", false);
			}
		}

		#endregion

		#region Overriden functions

		protected override void  AddAttributesToRender(HtmlTextWriter writer)
		{
			if (!String.IsNullOrEmpty(this.CssClass))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
			}
		}
	
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			// The wrapper div is written only when there is child content, so an empty control
			// leaves no markup.
			if (Controls.Count > 0)
			{
				base.RenderBeginTag(writer);
			}
		}

		public override void RenderEndTag ( System.Web.UI.HtmlTextWriter writer )
		{
			if (Controls.Count > 0)
			{
				base.RenderEndTag(writer);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (Page != null)
			{
				Page.RegisterRequiresControlState(this);
			}
		}

        protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				object[] data = (object[]) savedState;
				providerName = (string) data[0];
				// The fields are set directly instead of through the setters, so restoring state
				// does not recreate the manager or force a rebuild.
				parentId = (Guid) data[1];

			}
		}

        protected override object SaveControlState()
		{
			return new object[] {providerName, parentId};
		}

		/// <summary>
		/// Initializes the controls in the control container. Can be overriden in the derived classes
		/// to implement their own initialization. 
		/// </summary>
		/// <param name="controlContainer">Container where the controls will be loaded.</param>
		protected override void InitializeControls(Control controlContainer)
		{
			base.InitializeControls(controlContainer);

			if (Page == null)
			{
				// Without a page, the first RadEditor found depth-first is hidden.
				Container.GetControl<RadEditor>(TraverseMethod.DepthFirst).Visible = false;
			}

			//fetch data
			dataSource = Manager.GetComments(ParentID, true, SortBy);
			// Kept for SubmitButton_Command, which creates the new comment against this item.
			content = Manager.GetContent(ParentID);

			// The repeater is bound only when there are comments and the control is visible;
			// otherwise it is hidden and its header does not render.
			if (dataSource.Count > 0 && Visible)
			{
				//hook events and fill DataSource with values
				CommentsRepeater.DataSource = dataSource;
				// The handler is attached before DataBind so that the header and every item are
				// filled during binding.
				CommentsRepeater.ItemDataBound += new RepeaterItemEventHandler (CommentsRepeater_ItemDataBound);
				CommentsRepeater.Visible = true;
				CommentsRepeater.DataBind();
			}
			else
			{
				//if there are no comments hide the repeater
				CommentsRepeater.Visible = false;
			}

			SubmitButton.Command += new CommandEventHandler (SubmitButton_Command);

			if (Page != null)
			{
				//when page is posted back from filtering a comments validation,
				//we have to maintain the scroll position just after the list
				Page.MaintainScrollPositionOnPostBack = true;
			}

			// When no group is set, the default group commentInfo is used, so that the form's
			// validators, its button and the spam protector validate together.
			string currentvalidationGroup = String.IsNullOrEmpty(ValidationGroup) ? "commentInfo" : ValidationGroup;
			if (ContentVal != null)
			{
				ContentVal.ValidationGroup = currentvalidationGroup;
			}
			AuthorVal.ValidationGroup = currentvalidationGroup;
			if (EmailVal != null)
			{
				EmailVal.ValidationGroup = currentvalidationGroup;
			}
			SubmitButton.ValidationGroup = currentvalidationGroup;

            if (SpamProtector != null)
			{
                SpamProtector.ValidationGroup = currentvalidationGroup;
				
				// After a rebuild caused by a ValidationGroup change, the new spam protector gets
				// the values copied from the old one, then reinitializes from them.
				if (this.controlsAreRecreated)
				{
					SpamProtector.CaptchPrevGuidInternal = this.CaptchPrevGuidInternal;
					SpamProtector.AutoBotRenderedAtInternal = this.AutoBotRenderedAtInternal;
					SpamProtector.InitilizeSpamProtectorPropertiesInternal();

				}
			}
		}

        /// <summary>
        /// Guide the control to check whether the current comment belongs to the author of the web site
        /// and apply the corresponding appearance styles.
        /// </summary>
        protected virtual bool IsAuthorComment(IComment comment)
        {
            // The base version treats every comment as anonymous, so only anonCommentContainer is
            // used unless a derived class overrides this method.
            return false;
        }

		#endregion

		#region Private Methods

		private void CheckControl(Control ctrl, System.Type ctrlType, string id)
		{
			// Throws when the control is absent or is not of the expected type, naming this class,
			// the type and the ID in the message.
			if (ctrl == null || !ctrlType.IsAssignableFrom(ctrl.GetType()))
			{
				throw new HttpException (string.Format(Messages.RequiredControlNotFound, this.GetType().FullName, ctrlType.FullName, id));
			}
		}

		private void CleanUpCommentForm()
		{
			CommentText.Content = string.Empty;
			AuthorText.Text = string.Empty;
			EmailText.Text = string.Empty;
			WebSiteText.Text = string.Empty;
		}

		#endregion

		#region Event's Hooks

		protected void SubmitButton_Command(object sender, CommandEventArgs e)
		{
			string tmpUrl = string.Empty;

			// Nothing is saved unless every validator passes and a parent item is set.
			if (Page.IsValid && ParentID != Guid.Empty)
			{
				//make sure that the website is in a valid format
				if (WebSiteText.Text.StartsWith("http://") || WebSiteText.Text.StartsWith("https://"))
				{
					tmpUrl = WebSiteText.Text;
				}
				else if (!string.IsNullOrEmpty(WebSiteText.Text))
				{
					tmpUrl = "http://" + WebSiteText.Text;
				}

				using (Protector p = new Protector())
				{
					IComment comment = Manager.CreateComment(content);
					comment.Text = CommentText.Content;
					comment.Author = AuthorText.Text;
					comment.Email = EmailText.Text;
					comment.WebSite = tmpUrl;
					// A comment is published at once only when moderation is off and the Protector
					// does not flag the URL, author or text as spam.
					comment.Visible = !Moderation && !p.IsSpamContent(tmpUrl, AuthorText.Text, CommentText.Content);
					// The forwarded-for header is read first, and REMOTE_ADDR is used when it is
					// empty.
					comment.IpAddress = Page.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
					if (string.IsNullOrEmpty(comment.IpAddress))
					{
						comment.IpAddress = Page.Request.ServerVariables["REMOTE_ADDR"];
					}
					comment.Owner = SecurityManager.GetCurrentUserName();
					Manager.SaveComment(comment);

					//set the visibility of the comment according to its visibility
					if (Moderation)
					{
						// Shows the template's notice that the comment waits for approval.
						ModerationHolder.Visible = true;
					}
					else
					{
						//mark the comment as read because it is created by the autor so there is no any need to appear td be unread
						Manager.MarkCommentAsRead(comment, string.Empty);
						// Forces a rebuild, so that InitializeControls reloads the comments and
						// shows the new one.
						ChildControlsCreated = false;
					}
				}
				// Clears the form after every save, with or without moderation.
				CleanUpCommentForm();
			}
		}

		protected void CommentsRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Header)
			{
				Control headerHolder = e.Item.FindControl("headerHolder");
				CheckControl(headerHolder, typeof (PlaceHolder), "headerHolder");
				// Hides the header when there are no comments; the header holder must be a
				// PlaceHolder.
				if (dataSource.Count == 0)
				{
					headerHolder.Visible = false;
				}

				Control lblCommentsCount = e.Item.FindControl("commentsCount");
				CheckControl(lblCommentsCount, typeof (ITextControl), "commentsCount");
				ITextControl lblCount = lblCommentsCount as ITextControl;
				if (lblCount != null)
				{
					// Shows the total number of fetched comments, not only the visible ones.
					lblCount.Text = dataSource.Count.ToString();
				}
			}
			else if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// ItemIndex matches the position in dataSource, because the repeater is bound to
				// that same list.
				IComment comment = (IComment) dataSource[e.Item.ItemIndex];
                CommentItem anonCommentContainer = (CommentItem)e.Item.FindControl("anonCommentContainer");
                CommentItem authorCommentContainer = (CommentItem)e.Item.FindControl("authorCommentContainer");

                CommentItem tabContainer = null;
                // IsAuthorComment picks the author container or the anonymous one, and the other
                // is hidden when present.
                if (IsAuthorComment(comment))
                {
                    if (authorCommentContainer != null)
                    {
                        tabContainer = authorCommentContainer;
                        if (anonCommentContainer != null)
                        {
                            anonCommentContainer.Visible = false;
                        }
                    }
                }
                else
                {
                    if (anonCommentContainer != null)
                    {
                        tabContainer = anonCommentContainer;
                        if (authorCommentContainer != null)
                        {
                            authorCommentContainer.Visible = false;
                        }
                    }
                }

                if (tabContainer != null)
                {
                    // Only the chosen container gets the comment data.
                    tabContainer.LoadTab(comment);
				}
			}
		}

		#endregion
	}
}
