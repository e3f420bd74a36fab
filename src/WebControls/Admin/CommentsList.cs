/*
 * Shows a content's comments in a grid bound through an ObjectDataSource that uses the host's
 * ContentManager, with row and bulk actions to hide, show, mark as read, delete and report as
 * spam. InitializeControls hides the actions the user lacks Delete or Modify rights for and wires
 * the buttons. It also builds the data source, derives the filter string from DataItemId or
 * ParentId, and hooks the grid events. The filter string in commentsFilterExp reaches GetComments
 * on every select, and a search appends a segment to it. Command handlers save their changes, then
 * rebind the grid or rebuild the child controls so the rows show the new state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;
using Telerik.Localization;
using Telerik.Security;
using Telerik.Security.Permissions;
using Telerik.Web.UI;

using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Represents a user control that lists content comments.
    /// </summary>
    public class CommentsList<THost> : ViewModeControl<THost> where THost : Control, IGenericContentHost
    {
        /// <summary>
        /// Embedded template resource name, used both as LayoutTemplateName and in the
        /// WebSysTemplate attribute below.
        /// </summary>
        private const string CommentsListTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.CommentsList.ascx";

        /// <summary>
        /// ID of the comment just marked read by btn_Command; RowCreated treats it as read while
        /// the rows are rebuilt in the same request. As a plain field it does not survive the
        /// postback.
        /// </summary>
        private Guid readCommentId;
        /// <summary>
        /// Filter passed to GetComments as filterExp: ';'-terminated "Name:value" segments, where
        /// the first segment scopes the list (ParentID or GroupID) and a search appends one more
        /// segment after it.
        /// </summary>
        private string commentsFilterExp;
        /// <summary>
        /// -2 means the checkbox column has not been looked for, -1 means no cell holds "rowCheck",
        /// and any other value is the index of the cell that does; it is reset in
        /// InitializeControls and settled by the first bound data row.
        /// </summary>
        private int chekcRowIndex;
        private string message;
        private MessageMode messageMode;
        private Guid parentId;

        #region Properties

        /// <summary>
        /// The override only carries the WebSysTemplate attribute; get and set pass straight
        /// through to the base.
        /// </summary>
        [WebSysTemplate(CommentsListTemplateName, "CommentsView_ListTemplate_Desc", "/Generic_Content/", false, "2009-01-19")]
        public override string LayoutTemplatePath
        {
            get { return base.LayoutTemplatePath; }
            set { base.LayoutTemplatePath = value; }
        }

        protected override string LayoutTemplateName
        {
            get { return CommentsListTemplateName; }
        }

        public virtual ContentManager Manager
        {
            get { return Host.Manager; }
        }

        /// <summary>
        /// A caller may preset this before InitializeControls. It is kept only if it already starts
        /// with the ParentID segment for DataItemId, or if DataItemId is empty.
        /// </summary>
        public virtual string CommentsFilterExpression
        {
            get
            {
                return this.commentsFilterExp;
            }
            set
            {
                this.commentsFilterExp = value;
            }
        }

        /// <summary>
        /// Looked up with the required flag, unlike the controls below, whose getters may return
        /// null.
        /// </summary>
        protected virtual GridView CommentsGrid { get { return this.Container.GetControl<GridView>("commentsGrid", true); } }

        protected virtual MessageControl MessageControl { get { return this.Container.GetControl<MessageControl>("messageCtrl", false); } }

        protected virtual IButtonControl SearchButton { get { return Container.GetControl<IButtonControl>("searchButton", false); } }

        protected virtual IEditableTextControl SearchWords { get { return Container.GetControl<IEditableTextControl>("searchWords", false); } }

        protected virtual ListControl SearchList { get { return Container.GetControl<ListControl>("searchField", false); } }

        protected virtual PlaceHolder EmptyWindow { get { return Container.GetControl<PlaceHolder>("emptyWindow", false); } }

        protected virtual PlaceHolder FullWindow { get { return Container.GetControl<PlaceHolder>("fullWindow", false); } }

        /// <summary>
        /// SearchList is not part of this check; SearchButton_Command tests it separately before
        /// appending a search segment.
        /// </summary>
        protected virtual bool CanSearch
        {
            get { return SearchButton != null && SearchWords != null; }
        }

        protected virtual IButtonControl MarkAsReadBulk
        { get { return Container.GetControl<IButtonControl>("markAsReadBulk", false); } }

        protected virtual IButtonControl ReportAsSpam
        { get { return Container.GetControl<IButtonControl>("reportAsSpam", false); } }

        protected virtual IButtonControl HideBulk
        { get { return Container.GetControl<IButtonControl>("hideBulk", false); } }

        protected virtual IButtonControl MakeVisibleBulk
        { get { return Container.GetControl<IButtonControl>("makeVisibleBulk", false); } }

        protected virtual IButtonControl DeleteBulk
        { get { return Container.GetControl<IButtonControl>("deleteBulk", false); } }

        #region Helpers

        /// <summary>
        /// Template lookup is additionally keyed by the host manager's provider name.
        /// </summary>
        protected override string AdditionalTemplateKey
        {
            get { return Host.Manager.Provider.Name; }
        }

        #endregion

        #endregion

        #region Handlers

        #region Control Events

        /// <summary>
        /// Everything here runs each time the child controls are built, including after
        /// ChildControlsCreated is reset by the command handlers, so handlers and the data source
        /// are attached again on each build.
        /// </summary>
        protected override void InitializeControls(Control viewContainer)
        {
            base.InitializeControls(viewContainer);

            // check permissions
            bool canDelete = Host.Manager.GetPermission().CheckDemand(CrudRights.Delete);
            bool canModify = Host.Manager.GetPermission().CheckDemand(CrudRights.Modify);

            // The modify buttons are cast to Control without a null check, so the template has
            // to contain them even though their getters do not require them.
            if (!canDelete && DeleteBulk != null)
                ((Control)DeleteBulk).Visible = false;

            // MarkAsReadBulk stays visible whatever the rights, because reading is recorded per
            // user rather than changing the comment.
            if (!canModify)
            {
                ((Control)this.MakeVisibleBulk).Visible = false;
                ((Control)this.HideBulk).Visible = false;
                ((Control)this.ReportAsSpam).Visible = false;
            }

            // initialize data operations
            if (DeleteBulk != null)
                (DeleteBulk as LinkButton).Attributes["onclick"] = "return confirm('" + Messages.AreYouSureBulk + "');";
            // All bulk buttons share Bulk_Commands, which switches on these CommandName strings;
            // HideBulk, MakeVisibleBulk and MarkAsReadBulk are used without a null check.
            HideBulk.CommandName = "HideBulk";
            HideBulk.Command += new CommandEventHandler(Bulk_Commands);
            if (DeleteBulk != null)
            {
                DeleteBulk.CommandName = "DeleteBulk";
                DeleteBulk.Command += new CommandEventHandler(Bulk_Commands);
            }
            MakeVisibleBulk.CommandName = "MakeVisibleBulk"; MakeVisibleBulk.Command += new CommandEventHandler(Bulk_Commands);
            MarkAsReadBulk.CommandName = "MarkAsReadBulk"; MarkAsReadBulk.Command += new CommandEventHandler(Bulk_Commands);
            // Report-as-spam is wired only when the spam protector is installed; otherwise the
            // button is hidden.
            if (ReportAsSpam != null)
            {
                if (Telerik.Cms.Engine.SpamProtector.Protector.IsInstalled)
                {
                    ReportAsSpam.CommandName = "ReportAsSpam";
                    (ReportAsSpam as LinkButton).Attributes["onclick"] = "return confirm('" + Messages.AreYouSureReport + "');";
                    ReportAsSpam.Command += new CommandEventHandler(Bulk_Commands);
                }
                else
                    (ReportAsSpam as LinkButton).Visible = false;
            }
            // Forces the first RowDataBound of this build to search for the checkbox column again.
            chekcRowIndex = -2;

            // TypeName names ContentManager, but ObjectCreating hands over Host.Manager, so
            // selects run on the same instance that receives CommentsSortExpression below.
            ObjectDataSource commentsSource = new ObjectDataSource();
            commentsSource.ID = "CommentsDataSource";
            commentsSource.TypeName = "Telerik.Cms.Engine.ContentManager";
            commentsSource.SelectMethod = "GetComments";
            commentsSource.SortParameterName = "sortExp";
            // The empty default is replaced in commentsSource_Selecting by the current
            // commentsFilterExp, so a filter changed by search before DataBind takes effect.
            commentsSource.SelectParameters.Add("filterExp", String.Empty);
            commentsSource.SelectCountMethod = "SelectCommentsCount";
            commentsSource.Selecting += new ObjectDataSourceSelectingEventHandler(commentsSource_Selecting);
            // Example: with DataItemId X, a preset "GroupID:G;" becomes "ParentID:X;", dropping
            // any search segment, while "ParentID:X;Author:ann" is kept as is; the ordinal
            // comparison makes the check case-sensitive.
            if (this.DataItemId != Guid.Empty &&
                (this.commentsFilterExp == null || !this.commentsFilterExp.StartsWith("ParentID:" + this.DataItemId.ToString() + ";", StringComparison.Ordinal)))
                this.commentsFilterExp = "ParentID:" + this.DataItemId.ToString() + ";";
            // With no DataItemId and no preset filter, the list is scoped to the group, as
            // "GroupID:<ParentId>;".
            if (String.IsNullOrEmpty(commentsFilterExp))
                this.commentsFilterExp = "GroupID:" + this.ParentId.ToString() + ";";

            // Newest first, set on the manager instance that the data source will use.
            Host.Manager.CommentsSortExpression = "DateCreated DESC";
            // The delete method is registered only with the Delete right; without it, grid column
            // 1 is hidden below as well.
            if (canDelete)
            {
                commentsSource.DeleteMethod = "DeleteComment";
                // Placeholder id; the grid supplies the row's data key when it deletes.
                // Typeless: Mono's Add(name, value) types the parameter Object, which a Guid key fails to convert to.
                commentsSource.DeleteParameters.Add("id", TypeCode.Empty, Guid.Empty.ToString());
                commentsSource.Deleted += new ObjectDataSourceStatusEventHandler(commentsSource_Deleted);
            }
            commentsSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(commentsSource_ObjectCreating);
            // Added to the container so that the grid's DataSourceID can resolve to it by ID.
            Container.Controls.Add(commentsSource);

            if (CanSearch)
            {
                SearchButton.CommandName = "Search";
                SearchButton.Command += new CommandEventHandler(SearchButton_Command);
            }
            CommentsGrid.DataSourceID = commentsSource.ID;

            // RowCreated also runs when rows are rebuilt from view state on postback, so the
            // per-row command handlers it attaches can fire; RowDataBound runs only while binding
            // data.
            CommentsGrid.RowCreated += new GridViewRowEventHandler(CommentsGrid_RowCreated);
            CommentsGrid.RowDataBound += new GridViewRowEventHandler(CommentsGrid_RowDataBound);
            CommentsGrid.DataBound += new EventHandler(CommentsGrid_DataBound);

            // The column indexes follow the template: column 1 holds the delete command and column
            // 0 the status command. RowDataBound also relies on cell 1 for the delete
            // confirmation.
            if (!canDelete)
                CommentsGrid.Columns[1].Visible = false;// Remove Delete Command

            if (!canModify)
                CommentsGrid.Columns[0].Visible = false;// Remove Status Command
        }

        /// <summary>
        /// Gets the selected comments in the list.
        /// </summary>
        /// <returns>A collection of comments representing the selected comments.</returns>
        private List<IComment> GetSelectedComments()
        {
            // Walks the grid rows, maps each checked "rowCheck" row to its Guid data key and loads
            // the comment; returns an empty list when nothing is checked.
            List<IComment> list = new List<IComment>();

            GridView grid = CommentsGrid;
            foreach (GridViewRow row in grid.Rows)
            {
                CheckBox uiChb = row.FindControl("rowCheck") as CheckBox;
                if (uiChb != null && uiChb.Checked == true)
                    list.Add(Host.Manager.GetComment((Guid)grid.DataKeys[row.RowIndex].Value));
            }

            return list;
        }

        /// <summary>
        /// Sets up each data row's per-comment commands. The read button and the emphasis markers
        /// are hidden once the current user has read the comment; otherwise the button carries the
        /// comment ID to btn_Command. Only the hide or make-visible button that matches the
        /// comment's Visible state is shown and wired to visStatus_Command.
        /// </summary>
        private void CommentsGrid_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // While binding, Mono's GridView adds the row's data key only after RowCreated; the
                // bound comment is the row's data item then.
                IComment comment = e.Row.DataItem as IComment ?? Host.Manager.GetComment((Guid)((GridView)sender).DataKeys[e.Row.RowIndex].Value);
                foreach (TableCell cell in e.Row.Cells)
                {
                    //handling commands
                    Control ctrl = cell.FindControl("readComment");
                    // The user name checked with IsReadByUser is fetched once per cell.
                    string currentUserName = UserManager.GetCurrentUserName();
				
                    if (ctrl != null &&
                        ctrl is IButtonControl)
                    {
                        // The readCommentId test covers the comment just marked read in this
                        // request.
                        if (comment.ID == readCommentId ||
                            comment.IsReadByUser(currentUserName))
                            ctrl.Visible = false;
                        else
                        {
                            IButtonControl readCommentControl = ctrl as IButtonControl;
                            readCommentControl.CommandArgument = comment.ID.ToString();
                            readCommentControl.Command += new CommandEventHandler(btn_Command);
                        }
                    }
                    ctrl = cell.FindControl("emStart");
                    if (ctrl != null)
                    {
                        if (comment.ID == readCommentId ||
                            comment.IsReadByUser(currentUserName))
                            ctrl.Visible = false;
                    }
                    ctrl = cell.FindControl("emEnd");
                    if (ctrl != null)
                    {
                        if (comment.ID == readCommentId ||
                            comment.IsReadByUser(currentUserName))
                            ctrl.Visible = false;
                    }
                    // The CommandName and the ID argument set here are what visStatus_Command
                    // reads back.
                    ctrl = cell.FindControl("hide");
                    if (ctrl != null &&
                        ctrl is IButtonControl &&
                        comment.Visible == true)
                    {
                        ctrl.Visible = true;
                        IButtonControl uiHide = ctrl as IButtonControl;
                        uiHide.CommandName = "hide";
                        uiHide.CommandArgument = comment.ID.ToString();
                        uiHide.Command += new CommandEventHandler(visStatus_Command);
                    }
                    ctrl = cell.FindControl("makeVisible");
                    if (ctrl != null &&
                        ctrl is IButtonControl &&
                        comment.Visible == false)
                    {
                        ctrl.Visible = true;
                        IButtonControl uiMakeVisible = ctrl as IButtonControl;
                        uiMakeVisible.CommandName = "makeVisible";
                        uiMakeVisible.CommandArgument = comment.ID.ToString();
                        uiMakeVisible.Command += new CommandEventHandler(visStatus_Command);
                    }
                }
            }
        }

        /// <summary>
        /// Fills in each bound data row. It loads the comment by its data key, locates the checkbox
        /// column once, and then sets the delete confirmation, status text, shortened text, emHide
        /// visibility, the edit and parent links, and the row CSS.
        /// </summary>
        private void CommentsGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                IComment comment = Host.Manager.GetComment((Guid)((GridView)sender).DataKeys[e.Row.RowIndex].Value);

                //checking the check box column
                if (this.chekcRowIndex == -2)
                {
                    this.chekcRowIndex = -1;
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        TableCell cell = e.Row.Cells[i];
                        Control ctrl = cell.FindControl("rowCheck");

                        if (ctrl != null)
                        {
                            chekcRowIndex = i;
                            break;
                        }
                    }
                }

                // When the comment cannot be loaded, the row is left exactly as bound.
                if (comment != null)
                {
                    foreach (TableCell cell in e.Row.Cells)
                    {
                        foreach (Control child in cell.Controls)
                        {
                            //removal confirmation
                            if (cell == e.Row.Cells[1] &&
                                child is IButtonControl)
                            {
                                ((WebControl)child).Attributes["onclick"] = "return confirm('" + Messages.AreYouSure_Delete + "');";
                            }
                            //Hide/Visible status
                            if (child is ITextControl &&
                                child.ID == "visStatus")
                            {
                                (child as ITextControl).Text = comment.Visible ? Messages.Visible : Messages.Hidden;
                            }

                            //trim text length
                            if (child is ITextControl &&
                                child.ID == "cmntText")
                            {
                                // The full text is replaced by a summary in word mode with a limit
                                // of 10.
                                SummarySettings summarySettings = new SummarySettings(
                                    SummarySettings.SummaryMode.Words,
                                    10,
                                    true,
                                    new string[] { String.Empty });
                                (child as ITextControl).Text = SummaryParser.GetSummary(comment.Text, summarySettings);
                            }
                            // The emHide element is shown only when the user has both the View and
                            // the Modify right.
                            if (child is HtmlGenericControl &&
                                child.ID == "emHide")
                            {
                                child.Visible = (Host.Manager.GetPermission().CheckDemand(CrudRights.View) && Host.Manager.GetPermission().CheckDemand(CrudRights.Modify));
                            }
                        }
                    }

                    //hooking edit comment dialog
                    HyperLink uiEditComment = e.Row.FindControl("editComment") as HyperLink;
                    if (uiEditComment != null)
                    {
                        uiEditComment.NavigateUrl = GetEditCommentCommand(comment.ID.ToString());
                    }

                    //hooking parent item
                    HyperLink uiParentItem = e.Row.FindControl("parentItemLink") as HyperLink;
                    // The parent link is set only when the comment has a parent. Its text is the
                    // parent's default meta field, or the generic ParentItem label when that value
                    // is null.
                    if (uiParentItem != null && comment.Parent != null)
                    {
                        uiParentItem.NavigateUrl = GetParentItemCommand(comment.Parent.ID.ToString());
                        this.CreateHostViewCommand<ContentItemPreview<ContentItemsView>>(comment.Parent.ID.ToString());
                        object parentName = comment.Parent.GetMetaData(Host.Manager.Provider.DefaultMetaField);
                        uiParentItem.Text = parentName == null ? Messages.ParentItem : parentName.ToString();
                    }

                    //mark it visually
                    if (!comment.Visible)
                        e.Row.CssClass = "hidden ";
                    if (!comment.IsReadByUser(Telerik.Versioning.Util.GetCurrentUserName()))
                        e.Row.CssClass += "unread";
                }
            }
        }

        /// <summary>
        /// The placeholders are chosen by the manager's comment count rather than the number of
        /// grid rows. A count of 0 shows EmptyWindow and hides FullWindow, and each placeholder is
        /// optional.
        /// </summary>
        private void CommentsGrid_DataBound(object sender, EventArgs e)
        {

            // check weather there are results to display
            int count = Host.Manager.SelectCommentsCount();
            bool isEmptyData = count == 0;

            if (EmptyWindow != null)
                this.EmptyWindow.Visible = isEmptyData;
            if (FullWindow != null)
                this.FullWindow.Visible = !isEmptyData;
        }

        /// <summary>
        /// The filter is cut back to its first ';'-terminated segment, and a "field:words" segment
        /// is appended when words are given. Example: "ParentID:X;Author:ann" becomes "ParentID:X;"
        /// and then "ParentID:X;Author:bob". A filter without ';' resets to empty.
        /// </summary>
        private void SearchButton_Command(Object sender, CommandEventArgs e)
        {
            // reset filter
            commentsFilterExp = commentsFilterExp.Length > 0 ? commentsFilterExp.Substring(0, commentsFilterExp.IndexOf(";") + 1) : String.Empty;

            // compose filter
            ITextControl uiSearchWords = SearchWords;
            ListControl uiSearchList = SearchList;
            // ':', ';' and ',' in the typed words become spaces, so "a;b" is sent as "a b" and
            // cannot start a new segment.
            if (uiSearchList != null && uiSearchWords != null && uiSearchWords.Text.Length > 0)
                commentsFilterExp += uiSearchList.SelectedValue + ":" + uiSearchWords.Text.Replace(':', ' ').Replace(';', ' ').Replace(',', ' ');

            // filter
            CommentsGrid.DataBind();
            // Makes the child controls be built again, which rewires the rows for the filtered
            // results.
            ChildControlsCreated = false;
        }

        /// <summary>
        /// Applies one bulk action to the checked rows. The selection is read before the switch, so
        /// an empty selection passes an empty list, and an unknown command name only rebinds.
        /// </summary>
        private void Bulk_Commands(Object sender, CommandEventArgs e)
        {
            // resolve comments
            List<IComment> comments = GetSelectedComments();

            switch (e.CommandName)
            {
                case "HideBulk":
                    Host.Manager.Provider.BulkUpdate<IComment>(comments, comment => comment.Visible = false);
                    break;
                case "DeleteBulk":
                    Host.Manager.Provider.BulkDelete(comments);
                    break;
                case "MakeVisibleBulk":
                    Host.Manager.Provider.BulkUpdate<IComment>(comments, comment => comment.Visible = true);
                    break;
                case "MarkAsReadBulk":
                    Host.Manager.MarkCommentsAsRead(comments, SecurityManager.GetCurrentUserName());
                    break;
                case "MarkAsUnreadBulk":
                    Host.Manager.MarkCommentsAsUnread(comments, SecurityManager.GetCurrentUserName());
                    break;
                case "ReportAsSpam":
                    Host.Manager.Provider.BulkSpam(comments);
                    break;

            }

            CommentsGrid.DataBind();
            ChildControlsCreated = false;
        }

        #endregion

        #region Data-source Events

        private void commentsSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Supplies the current filter at select time, after any search has changed it.
            e.InputParameters["filterExp"] = commentsFilterExp;
        }

        private void commentsSource_ObjectCreating(object sender, System.Web.UI.WebControls.ObjectDataSourceEventArgs e)
        {
            // Supplies the host's own manager instead of a new instance built from TypeName, so
            // the provider and the sort expression match.
            e.ObjectInstance = Host.Manager;
        }

        private void commentsSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            message = Messages.SuccessfullCommentDelete_Message;
        }

        #endregion

        #region Data Events

        /// <summary>
        /// The comment ID comes from the CommandArgument set in RowCreated. After saving, the rows
        /// are rebuilt so the row's buttons and status text follow the new Visible value.
        /// </summary>
        private void visStatus_Command(Object sender, CommandEventArgs e)
        {
            // update comment
            IComment comment = Host.Manager.GetComment(new Guid((string)e.CommandArgument));

            // commit visual status
            switch (e.CommandName)
            {
                case "hide":
                    comment.Visible = false;
                    break;
                case "makeVisible":
                    comment.Visible = true;
                    break;
            }
            Host.Manager.SaveComment(comment);
            RecreateChildControls();
            Page.MaintainScrollPositionOnPostBack = true;
        }

        /// <summary>
        /// Marks the comment read for the current user and stores its ID, so that RowCreated hides
        /// its read controls while the rows are rebuilt.
        /// </summary>
        private void btn_Command(Object sender, CommandEventArgs e)
        {
            Host.Manager.MarkCommentAsRead(Host.Manager.GetComment(new Guid((string)e.CommandArgument)), Telerik.Versioning.Util.GetCurrentUserName());
            readCommentId = new Guid((string)e.CommandArgument);
            RecreateChildControls();
            Page.MaintainScrollPositionOnPostBack = true;
        }
        #endregion

        #endregion
        #region Routing

        /// <summary>
        /// Builds the URL for the comment edit view of the comments host; RowDataBound puts it on
        /// each row's editComment link.
        /// </summary>
        protected virtual string GetEditCommentCommand(string commentId)
        {
            return this.CreateHostViewCommand<CommentsEdit<CommentsView<GenericControlPanel>>>(commentId);
        }

        /// <summary>
        /// Builds a root-level URL that leads through the control panel and the items list to the
        /// parent item's preview.
        /// </summary>
        protected virtual string GetParentItemCommand(string commentParentId)
        {
            return CreateRootViewCommand(
                commentParentId,
                typeof(GenericControlPanel),
                typeof(ContentItemsView),
                typeof(ContentItemPreview<ContentItemsView>));
        }

        #endregion
    }
}
