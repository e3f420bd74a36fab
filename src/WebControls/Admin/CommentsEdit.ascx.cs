/*
 * Edits one comment in the content admin: InitializeControls reads the comment ID from the query
 * string, loads the comment through the host's ContentManager and fills the editor, author, email,
 * website and visibility fields plus a link to the parent item. The ID is stored on the save
 * button, and the Save command reloads the comment, demands Modify rights, copies the form back
 * with the website normalized, saves through the manager and navigates to the comments list. The
 * layout comes from an embedded template, with the provider name as an additional template key.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Cms.Web.UI;
using Res = Telerik.Cms.Engine.Resources;
using Telerik.Versioning;
using Telerik.Workflow;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    public class CommentsEdit<THost> : ViewModeControl<THost>
        where THost : Control, IGenericContentHost
    {
        #region Constants
        /// <summary>
        /// Embedded resource name of the default layout, returned by LayoutTemplateName.
        /// </summary>
        private const string CommentsEditTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CommentsEdit.ascx";
        #endregion

        #region Properties
        [WebSysTemplate(CommentsEditTemplateName, "CommentsView_EditTemplate_Desc", "/Generic_Content/", false, "2009-01-19")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        protected override string LayoutTemplateName
        {
            get { return CommentsEditTemplateName; }
        }

        public virtual ContentManager Manager
        {
            get
            {
                // All loads, permission checks and saves in this control go through the hosting
                // control's manager.
                return this.Host.Manager;
            }
        }
        #endregion

        #region Controls
        protected virtual HyperLink BackButton
        {
            get { return Container.GetControl<HyperLink>("backButton", true); }
        }

        protected virtual HyperLink ParentLink
        {
            get { return Container.GetControl<HyperLink>("parentLink", true); }
        }

        protected virtual Telerik.Web.UI.RadEditor CommentText
        {
            get { return Container.GetControl<Telerik.Web.UI.RadEditor>("commentTxt", true); }
        }

        protected virtual System.Web.UI.IEditableTextControl AuthorText
        {
            get { return Container.GetControl<System.Web.UI.IEditableTextControl>("authorTxt", true); }
        }

        protected virtual System.Web.UI.IEditableTextControl EmailText
        {
            get { return Container.GetControl<System.Web.UI.IEditableTextControl>("emailTxt", true); }
        }

        protected virtual System.Web.UI.IEditableTextControl WebSiteText
        {
            get { return Container.GetControl<System.Web.UI.IEditableTextControl>("webSiteTxt", true); }
        }

        protected virtual System.Web.UI.WebControls.ListControl CommentVisibility
        {
            get { return Container.GetControl<System.Web.UI.WebControls.ListControl>("visibleComment", true); }
        }

        protected virtual System.Web.UI.WebControls.IButtonControl SaveBtn
        {
            get { return Container.GetControl<IButtonControl>("saveBtn", true); }
        }

        protected virtual HyperLink CancelBtn
        {
            get { return Container.GetControl<HyperLink>("cancelBtn", true); }
        }

        protected virtual MessageControl MessageControl
        {
            get { return Container.GetControl<MessageControl>("messageCtrl", false); }
        }
        #endregion

        #region ViewModeControl<THost> Members
        /// <summary>
        /// Passes the host manager's provider name to the base class as the additional template
        /// key.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get
            {
                return this.Host.Manager.Provider.Name;
            }
        }

        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);
            // ensure parameter

            IComment comment = null;
            // Without the query parameter the ID stays Guid.Empty, no comment is loaded and the
            // form fields keep their template values; a malformed value makes the Guid constructor
            // throw.
            Guid id = Guid.Empty;

            if (Page.Request.QueryString[ParameterKey] != null)
            {
                id = new Guid(Page.Request.QueryString[ParameterKey]);
                comment = this.Host.Manager.GetComment(id);
            }

            // Back and cancel both lead to the comments view of the generic control panel.
            this.BackButton.NavigateUrl = GetCancelCommand();
            this.CancelBtn.NavigateUrl = GetCancelCommand();

            this.SaveBtn.CommandName = "Save";
            // The comment ID rides on the save button so the postback handler can reload the
            // comment by it.
            this.SaveBtn.CommandArgument = id.ToString();
            this.SaveBtn.Command += CommentsButtons_Command;

            if (comment != null)
            {
                if (comment.Parent != null)
                {
                    this.ParentLink.NavigateUrl = GetParentItemCommand(comment.Parent.ID.ToString());
                    // The parent's title comes from the provider's default meta field; when that
                    // is null the link keeps its template text.
                    object parentName = comment.Parent.GetMetaData(Manager.Provider.DefaultMetaField);

                    if (parentName != null)
                    {
                        this.ParentLink.Text = parentName.ToString();
                    }
                }
                else
                {
                    this.ParentLink.Visible = false;
                }

                this.CommentText.Content = comment.Text;
                this.AuthorText.Text = comment.Author;
                this.EmailText.Text = comment.Email;
                this.WebSiteText.Text = comment.WebSite;
                // The visibility list must offer the values "Visible" and "Hidden", which map to
                // the comment's Visible flag here and back again on save.
                this.CommentVisibility.SelectedValue = comment.Visible ? "Visible" : "Hidden";
            }
        }
        #endregion
        #region Comments methods
        protected virtual string GetParentItemCommand(string commentParentId)
        {
            // Builds a URL into the chain control panel, items view, item preview for the
            // comment's parent item.
            return CreateRootViewCommand(commentParentId, new Type[] { typeof(GenericControlPanel), typeof(ContentItemsView), typeof(ContentItemPreview<ContentItemsView>) });
        }

        protected virtual string GetCancelCommand()
        {
            return CreateRootViewCommand(new Type[] { typeof(GenericControlPanel), typeof(CommentsView<GenericControlPanel>) });
        }

        protected virtual void RedirectOnSave(string message)
        {
            NavigateHostCommand<CommentsList<CommentsView<GenericControlPanel>>>(null, message);
        }
        #endregion

        private void CommentsButtons_Command(object sender, CommandEventArgs e)
        {
            // The comment is reloaded from the ID stored in CommandArgument during
            // InitializeControls.
            Guid id = new Guid(e.CommandArgument.ToString());
            IComment comment;
            
            comment = this.Host.Manager.GetComment(id);
            switch (e.CommandName)
            {
                case "Save":
                    // Modify rights are demanded before any form value is copied or saved.
                    this.Host.Manager.GetPermission(CrudRights.Modify).Demand();

                    if (comment != null)
                    {
                        comment.Text = this.CommentText.Content;
                        comment.Author = this.AuthorText.Text;
                        comment.Email = this.EmailText.Text;
                        comment.WebSite = this.WebSiteText.Text.StartsWith("http://") || this.WebSiteText.Text.StartsWith("https://") ? this.WebSiteText.Text : !String.IsNullOrEmpty(this.WebSiteText.Text) ? "http://" + this.WebSiteText.Text : String.Empty;
                        comment.Visible = this.CommentVisibility.SelectedValue == "Visible";
                    }

                    this.Host.Manager.SaveComment(comment);

                    // After saving, navigates to the comments list and passes along the save
                    // message.
                    RedirectOnSave(Res.Messages.CommentSave_Message);
                    break;
            }
        }
    }
}
