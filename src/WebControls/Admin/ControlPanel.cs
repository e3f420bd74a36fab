/*
 * Drives a multi-screen ASP.NET admin panel for content held by a ContentManager: a Mode value
 * selects which screen CreateChildControls builds (item list, insert, view, edit or history of one
 * item, permissions, comment list, comment editor, tags or categories), most of them inside a
 * container whose template comes from a set path, the provider's default path or a built-in class.
 * The mode, provider name, selected item, comment and parent IDs, filters and sort order travel
 * between postbacks in control state. Button, grid and tab events handled during a postback update
 * that state and then assign Mode, whose setter resets filters and rebuilds the child controls at
 * once. Handlers leave a status text in the message field, which OnPreRender copies into the
 * current screen's message control. Render then shows or hides the empty and full placeholders and
 * sets the list caption from item counts just before output.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.Security;
using Telerik.Cms.Engine.SpamProtector;
using Telerik.Cms.Engine.WebControls.Categories;
using Telerik.Cms.Engine.WebControls.Tags;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web;
using Telerik.Localization;
using Telerik.Localization.WebControls;
using Telerik.Personalization;
using Telerik.Security;
using Telerik.Versioning;
using Telerik.Versioning.WebControls;
using Telerik.Web;
using Telerik.Web.UI;
using Telerik.Workflow;
using Telerik.Workflow.WebControls;
using Permissions=Telerik.Security.Permissions.CrudRights;

#endregion

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// Kept out of the designer toolbox. A single instance runs the whole admin screen: its mode
    /// field decides which container CreateChildControls builds, and its control state carries the
    /// provider, the selected item and the filters from one postback to the next.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class ControlPanel : Telerik.Web.ControlPanelBase
    {
        #region Modes enum

        /// <summary>
        /// Lists the internal modes
        /// </summary>
        public enum Modes
        {
            /// <summary>
            /// List mode
            /// </summary>
            List,

            /// <summary>
            /// Insert mode
            /// </summary>
            Insert,

            /// <summary>
            /// View mode
            /// </summary>
            View,

            /// <summary>
            /// Edit mode
            /// </summary>
            Edit,

            /// <summary>
            /// History mode
            /// </summary>
            History,

            /// <summary>
            /// Permissions mode
            /// </summary>
            Permissions,

            /// <summary>
            /// Comments view mode
            /// </summary>
            CommentsView,

            /// <summary>
            /// Comments edit mode
            /// </summary>
            CommentsEdit,

            /// <summary>
            /// Tags view mode
            /// </summary>
            Tags,

            /// <summary>
            /// Categories view mode
            /// </summary>
            Categories,

            /// <summary>
            /// No mode chosen
            /// </summary>
            Unspecified
        }

        #endregion

        #region Container classes

        /// <summary>
        /// Built-in list layout that ListTemplate passes as the type argument to
        /// ControlUtils.GetTemplate, together with ListTemplatePath.
        /// </summary>
        private class DefaultListTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                Button newContentButton = new Button();
                // CreateNew is the command name that button_Command turns into Insert mode with an
                // empty item ID.
                newContentButton.CommandName = "CreateNew";
                newContentButton.Text = Messages.CreateNewItem;
                container.Controls.Add(newContentButton);

                // Added without an ID; ListContainer.Grid asks the container for a GridView by
                // type alone, so a grid with no ID still satisfies it.
                GridView listGrid = new GridView();
                container.Controls.Add(listGrid);
            }

            #endregion
        }

        /// <summary>
        /// Built-in insert form that CreateEditView instantiates when neither InsertTemplatePath
        /// nor the provider's InsertTemplate names an existing file.
        /// </summary>
        private class DefaultInsertTemplate : ITemplate
        {
            private ControlPanel parent;

            public DefaultInsertTemplate(ControlPanel parent)
            {
                this.parent = parent;
            }

            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                // The editor, the metadata fields and the save and cancel buttons are added in
                // this order, separated by a line break and a non-breaking space.
                RadEditor contentEditor = new RadEditor();
                container.Controls.Add(contentEditor);

                container.Controls.Add(new LiteralControl("<br />"));
                ContentMetaFields metaFields = new ContentMetaFields();
                container.Controls.Add(metaFields);

                Button saveButton = new Button();
                saveButton.ID = "saveButton";
                saveButton.Text = Messages.Save;
                container.Controls.Add(saveButton);

                container.Controls.Add(new LiteralControl("&nbsp;"));
                Button cancelButton = new Button();
                cancelButton.ID = "cancelButton";
                cancelButton.Text = Messages.Cancel;
                container.Controls.Add(cancelButton);
            }

            #endregion
        }

        /// <summary>
        /// Built-in edit form that creates one labelled text box for each text-valued metadata key
        /// of the owning panel's manager, so it needs the panel passed to its constructor.
        /// </summary>
        private class DefaultEditTemplate : ITemplate
        {
            private ControlPanel parent;

            /// <summary>
            /// Leaves parent null. EditTemplate swaps any instance of this type that GetTemplate
            /// returns for one built with the panel, because InstantiateIn reads parent.manager.
            /// </summary>
            public DefaultEditTemplate()
            {
            }

            public DefaultEditTemplate(ControlPanel parent)
            {
                this.parent = parent;
            }

            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                RadEditor contentEditor = new RadEditor();
                container.Controls.Add(contentEditor);

                container.Controls.Add(new LiteralControl("<br />"));
                HtmlGenericControl fldSet = new HtmlGenericControl("fieldset");
                container.Controls.Add(fldSet);

                HtmlGenericControl lgnd = new HtmlGenericControl("legent");
                lgnd.InnerText = Messages.Metadata;
                fldSet.Controls.Add(lgnd);

                HtmlGenericControl ul = new HtmlGenericControl("ul");
                fldSet.Controls.Add(ul);

                // MetaKeys is read through the owning panel, so its manager must already exist
                // when the edit form is instantiated; SetEditContainer runs after
                // CreateChildControls has set it up.
                foreach (IMetaInfo metaInfo in parent.manager.MetaKeys.Values)
                {
                    // Only LongText and ShortText keys get an input here; keys of any other value
                    // type are left out of this default form.
                    if (metaInfo.ValueType == MetaValueTypes.LongText || metaInfo.ValueType == MetaValueTypes.ShortText)
                    {
                        HtmlGenericControl li = new HtmlGenericControl("li");
                        ul.Controls.Add(li);

                        FieldLabel fldLbl = new FieldLabel();
                        fldLbl.TargetID = metaInfo.Key;
                        // For a mandatory key named Author the label reads "Author*:", and for an
                        // optional key named Summary it reads "Summary:".
                        fldLbl.Text = metaInfo.Key + (metaInfo.Mandatory ? "*" : "") + ":";
                        fldLbl.Width = Unit.Pixel(200);
                        li.Controls.Add(fldLbl);
                        li.Controls.Add(new LiteralControl("&nbsp;"));

                        TextBox fldTxtBox = new TextBox();
                        // The text box ID is the metadata key itself, which is what both the
                        // label's TargetID and the validator's ControlToValidate point at; keys
                        // come from a dictionary, so the IDs do not repeat.
                        fldTxtBox.ID = metaInfo.Key;
                        if (metaInfo.ValueType == MetaValueTypes.LongText)
                        {
                            // LongText keys get a multi-line box, while ShortText keys keep the
                            // default single-line box.
                            fldTxtBox.TextMode = TextBoxMode.MultiLine;
                        }

                        li.Controls.Add(fldTxtBox);

                        // A mandatory key also gets a bold " !*" required-field validator bound to
                        // its text box, which stops the postback from validating while the box is
                        // empty.
                        if (metaInfo.Mandatory)
                        {
                            RequiredFieldValidator required = new RequiredFieldValidator();
                            required.Text = " !*";
                            required.Font.Bold = true;
                            required.ControlToValidate = fldTxtBox.ID;
                            li.Controls.Add(required);
                        }
                    }
                }

                Button saveButton = new Button();
                saveButton.Text = Messages.Save;
                saveButton.ID = "saveButton";
                container.Controls.Add(saveButton);

                container.Controls.Add(new LiteralControl("&nbsp;"));
                Button cancelButton = new Button();
                cancelButton.Text = Messages.Cancel;
                cancelButton.ID = "cancelButton";
                container.Controls.Add(cancelButton);
            }

            #endregion
        }

        /// <summary>
        /// Built-in permissions layout used by CreatePermissionsView when no permissions template
        /// file exists: a message control with ID "message" and a permission set with ID
        /// "permissionSet".
        /// </summary>
        private class DefaultPermissionsTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                MessageControl msg = new MessageControl();
                msg.ID = "message";
                container.Controls.Add(msg);

                Telerik.Security.WebControls.PermissionSet permSet = new Telerik.Security.WebControls.PermissionSet();
                permSet.ID = "permissionSet";
                container.Controls.Add(permSet);
            }

            #endregion
        }

        /// <summary>
        /// Produces no controls; CreateCommentsList falls back to it when the comments list
        /// template file does not exist.
        /// </summary>
        private class DefaulteCommentsViewTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
            }

            #endregion
        }

        /// <summary>
        /// Produces no controls; CreateCommentsEdit falls back to it when the comment edit template
        /// file does not exist.
        /// </summary>
        private class DefaulteCommentsEditTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
            }

            #endregion
        }

        /// <summary>
        /// Renders only a placeholder heading into whatever container it is instantiated in.
        /// </summary>
        private class DefaultTagsViewTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                HtmlGenericControl tags = new HtmlGenericControl("h1");
                tags.InnerHtml = "tags > default template";
                container.Controls.Add(tags);
            }

            #endregion
        }

        /// <summary>
        /// Represents the list container
        /// </summary>
        public class ListContainer : GenericContainer<ControlPanel>
        {
            /// <summary>
            /// Becomes true once LoadOptionalControls has run, after which the optional getters
            /// return the cached results, including nulls for controls that were not found.
            /// </summary>
            private bool optionalLoaded;
            private ListControl searchField;
            private IEditableTextControl searchWords;
            private GridView grid;
            private Control gridTitle;
            private IButtonControl createNewButton;
            private IButtonControl createNewEmpty;
            private IButtonControl searchButton;
            private PlaceHolder emptyWindow;
            private PlaceHolder fullWindow;
            private MessageControl message;
            private ITextControl title;
            private WorkflowMenu workflowMenu;

            #region ctor

            /// <summary>
            /// Initializes new instance of the <c>ListContainer</c>.
            /// </summary>
            /// <param name="owner"></param>
            public ListContainer(ControlPanel owner) : base(owner)
            {
            }

            #endregion

            /// <summary>
            /// Finds a required control with the specified id.
            /// </summary>
            /// <param name="controlId"></param>
            /// <typeparam name="RequiredType"></typeparam>
            /// <exception cref="InvalidOperationException">The control is not found</exception>
            public new RequiredType FindRequiredControl<RequiredType>(string controlId) where RequiredType : Control
            {
                // The new modifier hides the inherited lookup and makes it public, so code outside
                // the container can demand a control by ID and type.
                return base.FindRequiredControl<RequiredType>(controlId);
            }

            /// <summary>
            /// Gets the create new button control.
            /// </summary>
            public IButtonControl CreateNewButton
            {
                get
                {
                    // Looked up lazily and cached. The last argument is true here, as in the other
                    // lookups outside LoadOptionalControls, while that method passes false.
                    if (this.createNewButton == null)
                    {
                        createNewButton = (IButtonControl) this.FindControl(typeof (IButtonControl), "createNewButton", true);
                    }

                    return createNewButton;
                }
            }

            /// <summary>
            /// Gets the content grid.
            /// </summary>
            public GridView Grid
            {
                get
                {
                    if (this.grid == null)
                    {
                        // The grid is found by type alone, so the template must contain a GridView
                        // for the list screen to build.
                        this.grid = this.FindRequiredControl<GridView>();
                    }
                    return this.grid;
                }
            }

            /// <summary>
            /// Gets the search field control.
            /// </summary>
            public ListControl SearchField
            {
                get
                {
                    // Optional controls are all resolved together on first use; a missing control
                    // comes back as null, and callers are expected to check for that.
                    this.LoadOptionalControls();
                    return searchField;
                }
            }

            /// <summary>
            /// Gets the search text control.
            /// </summary>
            public IEditableTextControl SearchWords
            {
                get
                {
                    this.LoadOptionalControls();
                    return searchWords;
                }
            }

            /// <summary>
            /// Gets the search button.
            /// </summary>
            public IButtonControl SearchButton
            {
                get
                {
                    this.LoadOptionalControls();
                    return searchButton;
                }
            }

            /// <summary>
            /// Gets the button to create new empty item
            /// </summary>
            public IButtonControl CreateNewEmptyButton
            {
                get
                {
                    this.LoadOptionalControls();
                    return createNewEmpty;
                }
            }

            /// <summary>
            /// Gets optional placeholder that is visible only when the list is empty.
            /// </summary>
            public PlaceHolder EmptyWindow
            {
                get
                {
                    this.LoadOptionalControls();
                    return emptyWindow;
                }
            }

            /// <summary>
            /// Gets the optional placeholder that is visible only when the list is not empty.
            /// </summary>
            public PlaceHolder FullWindow
            {
                get
                {
                    this.LoadOptionalControls();
                    return fullWindow;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance can search.
            /// </summary>
            /// <value><c>true</c> if this instance can search; otherwise, <c>false</c>.</value>
            public bool CanSearch
            {
                get
                {
                    this.LoadOptionalControls();
                    // CreateListView fills and wires the search controls only when this returns
                    // true, that is when both the search button and the search words control
                    // exist.
                    return searchButton != null && this.SearchWords != null && searchButton != null;
                }
            }

            /// <summary>
            /// Gets the message the message control.
            /// </summary>
            public MessageControl MessageControl
            {
                get
                {
                    if (this.message == null)
                    {
                        // Cached after the first lookup; the list template must contain a
                        // MessageControl with ID "message", because SetMessage writes to it in
                        // List mode.
                        this.message = this.FindRequiredControl<MessageControl>("message");
                    }
                    return this.message;
                }
            }


            /// <summary>
            /// Gets the caption of the current admin
            /// </summary>
            public ITextControl Title
            {
                get
                {
                    if (title == null)
                    {
                        // The caption control that Render overwrites with search, tag or category
                        // results text.
                        title = (ITextControl) FindControl(typeof (ITextControl), "title", true);
                    }
                    return title;
                }
            }

            /// <summary>
            /// Gets the optional grid title container
            /// </summary>
            public Control GridTitle
            {
                get
                {
                    this.LoadOptionalControls();
                    return gridTitle;
                }
            }

            /// <summary>
            /// Runs every optional lookup in one pass and then sets the flag. Any control added to
            /// the container after the first call is not picked up, because the cached values are
            /// reused from then on.
            /// </summary>
            private void LoadOptionalControls()
            {
                if (!optionalLoaded)
                {
                    searchField = FindOptionalControl<ListControl>("searchField");
                    searchWords = (IEditableTextControl) (FindControl(typeof (IEditableTextControl), "searchWords", false));
                    searchButton = (IButtonControl) (FindControl(typeof (IButtonControl), "searchButton", false));
                    createNewEmpty = (IButtonControl)(FindControl(typeof(IButtonControl), "createNewEmpty", false));
                    emptyWindow = FindOptionalControl<PlaceHolder>("emptyWindow");
                    fullWindow = FindOptionalControl<PlaceHolder>("fullWindow");
                    gridTitle = FindOptionalControl<Control>("gridTitle");
                    optionalLoaded = true;
                }
            }
        }

        /// <summary>
        /// Represents the editor container
        /// </summary>
        public class EditorContainer : GenericContainer<ControlPanel>
        {
            /// <summary>
            /// Kept so that SelectedItem can read the panel's protected itemId and manager fields
            /// directly.
            /// </summary>
            private ControlPanel owner;
            /// <summary>
            /// Once set, the optional getters stop searching and return whatever
            /// LoadOptionalControls found, null included.
            /// </summary>
            private bool optionalLoaded;
            private RadEditor editor;
            private ContentMetaFields metaFields;
            private IButtonControl saveButton1;
            private IButtonControl cancelButton1;
            private IButtonControl saveButton2;
            private IButtonControl cancelButton2;
            private IButtonControl backButton;
            private IButtonControl backButton2;
            private IButtonControl editCommand1;
            private ITextControl editLiteral;
            private IButtonControl editCommand2;
            private IButtonControl commentsLink;
            private Control separator1;
            private RadTabStrip tabStrip;
            private ITextControl lockedWarning;
            private MessageControl message1;
            private MessageControl message2;
            private MessageControl message3;
            private GenericContent contentView;
            private RadMultiPage multiPage;
            private ITagEditor tagsControl;
            private CategoriesField categoriesControl;
            private HtmlGenericControl contentEditorLabel;
            private VersionList versionList;
            private LanguageBar languageBar;
            private Control languagePanel;
            private WorkflowMenu workflowMenu;
            private ITextControl lblItemName;
            private Repeater repeaterItemMetaData;
            private IButtonControl linkCommentsCount;
            private HtmlGenericControl faqViewSection;
            private HtmlGenericControl faqEditSection;
            private HtmlGenericControl workAreaSection;

            #region ctor

            /// <summary>
            /// Initializes new instance of the <c>EditorContainer</c>.
            /// </summary>
            /// <param name="owner"></param>
            public EditorContainer(ControlPanel owner) : base(owner)
            {
                this.owner = owner;
            }

            #endregion

            /// <summary>
            /// Returns current content according to selected item
            /// </summary>
            public IContent SelectedItem
            {
                get
                {
                    // Not cached: every access asks the manager again, and it returns null while
                    // no item is selected (itemId is Guid.Empty), for example in Insert mode.
                    if (owner.itemId != Guid.Empty)
                    {
                        return owner.manager.GetContent(owner.itemId);
                    }
                    return null;
                }
            }

            /// <summary>
            /// Gets the field.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="required"></param>
            /// <returns></returns>
            public Control GetField(string key, bool required)
            {
                // With required true the lookup must find the control; with false a missing
                // control yields null. CreateEditForm passes Mandatory && Visible, while the
                // SaveContent command passes Mandatory alone.
                if (required)
                {
                    return FindRequiredControl<Control>(key); 
                }
                else
                {
                    return FindOptionalControl<Control>(key); 
                }
            }

            /// <summary>
            /// Gets the editor
            /// </summary>
            public virtual RadEditor Editor
            {
                get
                {
                    if (this.editor == null)
                    {
                        // A null result is not remembered, so every access searches again until an
                        // editor is found; templates without a "contentEditor" RadEditor simply
                        // leave it null.
                        editor = FindOptionalControl<RadEditor>("contentEditor");
                    }
                    return editor;
                }
            }

            /// <summary>
            /// Gest the meta fields control
            /// </summary>
            public ContentMetaFields MetaFields
            {
                get
                {
                    if (metaFields == null)
                    {
                        // Required: the TagsControl getter and LoadOptionalControls both reach
                        // into it, so every edit template needs a ContentMetaFields control with
                        // ID "editMetaFields".
                        metaFields = FindRequiredControl<ContentMetaFields>("editMetaFields");
                    }
                    return this.metaFields;
                }
            }

            /// <summary>
            /// Save button
            /// </summary>
            public IButtonControl SaveButton1
            {
                get
                {
                    if (saveButton1 == null)
                    {
                        // Resolved as a plain Control and then cast, so the control must implement
                        // IButtonControl.
                        saveButton1 = (IButtonControl)FindRequiredControl<Control>("saveButton1");
                        // The inline script sets a client-side flag before the save postback. This
                        // is applied only when the button is a WebControl, because only WebControl
                        // exposes Attributes.
                        if (saveButton1 is WebControl)
                        {
                            (saveButton1 as WebControl).Attributes["onclick"] = "callAjaxFunc = false;";
                        }
                        // Every save, cancel and back button of this container is passed to
                        // MonitorChanges.BypassButtons once, when it is first resolved.
                        MonitorChanges.BypassButtons(saveButton1);
                    }
                    return saveButton1;
                }
            }

            /// <summary>
            /// Cancel button
            /// </summary>
            public IButtonControl CancelButton1
            {
                get
                {
                    if (cancelButton1 == null)
                    {
                        // Required like SaveButton1; CreateEditForm wires it to the "Cancel"
                        // command unconditionally.
                        cancelButton1 = (IButtonControl)FindRequiredControl<Control>("cancelButton1");
                        MonitorChanges.BypassButtons(cancelButton1);
                    }
                    return cancelButton1;
                }
            }

            /// <summary>
            /// Save button (2)
            /// </summary>
            public IButtonControl SaveButton2
            {
                get
                {
                    // The second save and cancel buttons are optional, and CreateEditForm checks
                    // them for null before wiring.
                    this.LoadOptionalControls();
                    return saveButton2;
                }
            }

            /// <summary>
            /// Cancel button (2)
            /// </summary>
            public IButtonControl CancelButton2
            {
                get
                {
                    this.LoadOptionalControls();
                    return cancelButton2;
                }
            }


            /// <summary>
            /// Tags Control
            /// </summary>
            public ITagEditor TagsControl
            {
                get
                {
                    if (tagsControl == null)
                    {
                        // Looked up inside MetaFields rather than in this container, so reading it
                        // first resolves the required "editMetaFields" control.
                        tagsControl = (ITagEditor) MetaFields.GetControl("tagsControl", false);
                    }
                    return tagsControl;
                }
            }

            /// <summary>
            /// Gets the categories editor
            /// </summary>
            public CategoriesField CategoriesControl
            {
                get
                {
                    // Filled in LoadOptionalControls from the meta fields' "Category" control,
                    // with the same dependency on MetaFields.
                    this.LoadOptionalControls();
                    return categoriesControl;
                }
            }

            /// <summary>
            /// Gets the cotnent editor label
            /// </summary>
            public HtmlGenericControl ContentEditorLabel
            {
                get
                {
                    this.LoadOptionalControls();
                    return contentEditorLabel;
                }
            }

            /// <summary>
            /// Gets the history control
            /// </summary>
            public VersionList VersionList
            {
                get
                {
                    this.LoadOptionalControls();
                    return versionList;
                }
            }

            /// <summary>
            /// Gets the language bar
            /// </summary>
            public LanguageBar LanguageBar
            {
                get
                {
                    this.LoadOptionalControls();
                    return languageBar;
                }
            }

            /// <summary>
            /// Gets the language panel
            /// </summary>
            public Control LanguagePanel
            {
                get
                {
                    this.LoadOptionalControls();
                    return languagePanel;
                }
            }

            /// <summary>
            /// Gets the Workflow menu
            /// </summary>
            public WorkflowMenu Workflow
            {
                get
                {
                    if (workflowMenu == null)
                    {
                        // Required: SetWorkflow reads it whether workflow is enabled or not, so
                        // every edit template must contain a WorkflowMenu with ID "workflowMenu".
                        workflowMenu = this.FindRequiredControl<WorkflowMenu>("workflowMenu");
                    }
                    return workflowMenu;
                }
            }


            /// <summary>
            /// Gets the tab strip
            /// </summary>
            public RadTabStrip TabStrip
            {
                get
                {
                    this.LoadOptionalControls();
                    return tabStrip;
                }
            }

            /// <summary>
            /// Gets the separator after command buttons
            /// </summary>
            public Control Separator1
            {
                get
                {
                    this.LoadOptionalControls();
                    return separator1;
                }
            }

            /// <summary>
            /// Gets the back button
            /// </summary>
            public IButtonControl BackButton
            {
                get
                {
                    this.LoadOptionalControls();
                    return backButton;
                }
            }

            /// <summary>
            /// Gets the second back button
            /// </summary>
            public IButtonControl BackButton2
            {
                get
                {
                    this.LoadOptionalControls();
                    return backButton2;
                }
            }

            /// <summary>
            /// Gets editor command button
            /// </summary>
            public IButtonControl EditCommand1
            {
                get
                {
                    this.LoadOptionalControls();
                    return editCommand1;
                }
            }

            /// <summary>
            /// Gets edit comand literal
            /// </summary>
            public ITextControl EditLiteral
            {
                get
                {
                    this.LoadOptionalControls();
                    return editLiteral;
                }
            }

            /// <summary>
            /// Gets edit command 2
            /// </summary>
            public IButtonControl EditCommand2
            {
                get
                {
                    this.LoadOptionalControls();
                    return editCommand2;
                }
            }


            /// <summary>
            /// Gets link to comments
            /// </summary>
            public IButtonControl CommentsLink
            {
                get
                {
                    this.LoadOptionalControls();
                    return commentsLink;
                }
            }

            /// <summary>
            /// Gets the lock warning message
            /// </summary>
            public ITextControl LockedWarning
            {
                get
                {
                    LoadOptionalControls();
                    return lockedWarning;
                }
            }

            /// <summary>
            /// Gets the message control pane 1
            /// </summary>
            public MessageControl MessageCtrl1
            {
                get
                {
                    if (message1 == null)
                    {
                        // The three message panes are required. SetMessage writes pane 1 or pane 2
                        // according to the selected tab.
                        message1 = FindRequiredControl<MessageControl>("message1");
                    }
                    return message1;
                }
            }

            /// <summary>
            /// Gets the message control pane 2
            /// </summary>
            public MessageControl MessageCtrl2
            {
                get
                {
                    if (message2 == null)
                    {
                        message2 = FindRequiredControl<MessageControl>("message2");
                    }
                    return message2;
                }
            }

            /// <summary>
            /// Gets the message control pane 3
            /// </summary>
            public MessageControl MessageCtrl3
            {
                get
                {
                    if (message3 == null)
                    {
                        message3 = FindRequiredControl<MessageControl>("message3");
                    }
                    return message3;
                }
            }

            /// <summary>
            /// Gets the content view
            /// </summary>
            public GenericContent ContentView
            {
                get
                {
                    if (contentView == null)
                    {
                        // Required in View mode, where CreateViewForm points it at the current
                        // item and provider.
                        contentView = FindRequiredControl<GenericContent>("contentView");
                    }
                    return contentView;
                }
            }

            /// <summary>
            /// Gets the multipage
            /// </summary>
            public RadMultiPage MultiPage
            {
                get
                {
                    this.LoadOptionalControls();
                    return multiPage;
                }
            }

            /// <summary>
            /// Gets the item name control
            /// </summary>
            public ITextControl ItemName
            {
                get
                {
                    if (lblItemName == null)
                    {
                        // The label that GetMetaKeysHashTable fills with the item's Name or Title.
                        lblItemName = (ITextControl) FindControl(typeof (ITextControl), "lblItemName", true);
                    }
                    return lblItemName;
                }
            }

            /// <summary>
            /// Gets the item metadata repeater
            /// </summary>
            public Repeater ItemMetaData
            {
                get
                {
                    if (repeaterItemMetaData == null)
                    {
                        repeaterItemMetaData = (Repeater) FindControl(typeof (Repeater), "repeaterItemMetaData", true);
                    }
                    return repeaterItemMetaData;
                }
            }

            /// <summary>
            /// Gets the comments count control
            /// </summary>
            public IButtonControl CommentsCount
            {
                get
                {
                    if (this.linkCommentsCount == null)
                    {
                        // Searched with the optional flag; ShowMetaData skips the comment count
                        // when it is absent.
                        this.linkCommentsCount = (IButtonControl)(FindControl(typeof(IButtonControl), "linkCommentsCount", false));
                    }
                    return this.linkCommentsCount;
                }
            }


            /// <summary>
            /// Gets the view faq section
            /// </summary>
            public HtmlGenericControl ViewFaqSection
            {
                get
                {
                    if (faqViewSection == null)
                    {
                        // The FAQ and work-area sections are optional; CreateViewForm and
                        // CreateEditForm hide the FAQ and widen the work area when personalization
                        // turns the FAQ off.
                        faqViewSection = FindOptionalControl<HtmlGenericControl>("divViewFaq");
                    }
                    return this.faqViewSection;
                }
            }

            /// <summary>
            /// Gets the edit faq section control
            /// </summary>
            public HtmlGenericControl EditFaqSection
            {
                get
                {
                    if (faqEditSection == null)
                    {
                        faqEditSection = FindOptionalControl<HtmlGenericControl>("divEditFaq");
                    }
                    return this.faqEditSection;
                }
            }

            /// <summary>
            /// Gets the work area section control
            /// </summary>
            public HtmlGenericControl WorkAreaSection
            {
                get
                {
                    if (workAreaSection == null)
                    {
                        workAreaSection = FindOptionalControl<HtmlGenericControl>("divWorkArea");
                    }
                    return this.workAreaSection;
                }
            }

            /// <summary>
            /// Resolves every optional control of the edit screen in one pass. It ends by
            /// registering the second save and cancel buttons and both back buttons with
            /// MonitorChanges, and then sets the flag.
            /// </summary>
            private void LoadOptionalControls()
            {
                if (!optionalLoaded)
                {
                    tabStrip = FindOptionalControl<RadTabStrip>("tabStrip");
                    multiPage = FindOptionalControl<RadMultiPage>("multiPage");
                    separator1 = FindOptionalControl<Control>("separator1");
                    backButton = (IButtonControl) (FindControl(typeof (IButtonControl), "backButton", false));
                    backButton2 = (IButtonControl) (FindControl(typeof (IButtonControl), "backButton2", false));
                    editCommand1 = (IButtonControl)(FindControl(typeof(IButtonControl), "editCommand1", false));
                    editLiteral = (ITextControl)(FindOptionalControl<Control>("editLiteral"));
                    editCommand2 = (IButtonControl) (FindControl(typeof (IButtonControl), "editCommand2", false));
                    saveButton2 = (IButtonControl) (FindOptionalControl<Control>("saveButton2"));
                    cancelButton2 = (IButtonControl) (FindOptionalControl<Control>("cancelButton2"));
                    lockedWarning = (ITextControl) (FindOptionalControl<Control>("lockedWarning"));
                    commentsLink = (IButtonControl) (FindControl(typeof (IButtonControl), "comments", false));
                    // Taken from the meta fields, so the first call to any optional getter needs
                    // the required "editMetaFields" control to be present.
                    categoriesControl = (CategoriesField) (MetaFields.GetControl("Category", false));
                    contentEditorLabel = FindOptionalControl<HtmlGenericControl>("contentEditorLabel");
                    versionList = FindOptionalControl<VersionList>("versionList");
                    languageBar = FindOptionalControl<LanguageBar>("languageBar");
                    languagePanel = FindOptionalControl<Control>("languagePanel");

                    // Same client-side flag as SaveButton1, applied only when the second save
                    // button is a WebControl.
                    if (saveButton2 is WebControl)
                    {
                        (saveButton2 as WebControl).Attributes["onclick"] = "callAjaxFunc = false;";
                    }
                    // These calls may receive null, since each of these buttons is optional.
                    MonitorChanges.BypassButtons(saveButton2);
                    MonitorChanges.BypassButtons(cancelButton2);
                    MonitorChanges.BypassButtons(backButton);
                    MonitorChanges.BypassButtons(backButton2);
                    optionalLoaded = true;
                }
            }
        }

        /// <summary>
        /// Represents the permissions container
        /// </summary>
        public class PermissionsContainer : GenericContainer<ControlPanel>
        {
            private Telerik.Security.WebControls.PermissionSet permissionSet;
            private MessageControl message;
            private HtmlGenericControl faqSection;
            private HtmlGenericControl workAreaSection;

            #region ctor

            /// <summary>
            /// Initializes new instance of the <c>PermissionsContainer</c>.
            /// </summary>
            /// <param name="owner"></param>
            public PermissionsContainer(ControlPanel owner)
                : base(owner)
            {
            }

            #endregion

            /// <summary>
            /// Gets the permissionset control containted in the template
            /// </summary>
            public Telerik.Security.WebControls.PermissionSet PermSet
            {
                get
                {
                    if (permissionSet == null)
                    {
                        // Required: CreatePermissionsView subscribes to its Updating event and
                        // assigns its Item and Enabled, so a permissions template needs a
                        // PermissionSet with ID "PermissionSet1".
                        permissionSet = FindRequiredControl<Telerik.Security.WebControls.PermissionSet>("PermissionSet1");
                    }
                    return permissionSet;
                }
            }

            /// <summary>
            /// Gets the message control contained in the template
            /// </summary>
            public MessageControl MessageControl
            {
                get
                {
                    if (message == null)
                    {
                        // Required, since SetMessage writes here in Permissions mode.
                        message = FindRequiredControl<MessageControl>("message");
                    }
                    return message;
                }
            }

            /// <summary>
            /// Gets the faq section control
            /// </summary>
            public HtmlGenericControl FaqSection
            {
                get
                {
                    if (faqSection == null)
                    {
                        // Optional; CreatePermissionsView hides it and adjusts the work area the
                        // same way the edit screens do.
                        faqSection = FindOptionalControl<HtmlGenericControl>("divFaq");
                    }
                    return this.faqSection;
                }
            }

            /// <summary>
            /// Gets the work area section control
            /// </summary>
            public HtmlGenericControl WorkAreaSection
            {
                get
                {
                    if (workAreaSection == null)
                    {
                        workAreaSection = FindOptionalControl<HtmlGenericControl>("divWorkArea");
                    }
                    return this.workAreaSection;
                }
            }
        }

        /// <summary>
        /// Represents the comments list container
        /// </summary>
        public class CommentsListContainer : GenericContainer<ControlPanel>
        {
            private IButtonControl markAsReadBulk;
            private IButtonControl hideBulk;
            private IButtonControl makeVisibleBulk;
            private IButtonControl deleteBulk;
            private ListControl searchField;
            private IButtonControl searchButton;
            private IEditableTextControl searchWords;
            private GridView commentsGrid;
            private MessageControl msgCtrl;
            private PlaceHolder emptyWindow;
            private PlaceHolder fullWindow;
            /// <summary>
            /// One-shot guard for LoadOptionalControls, working like optionalLoaded in the other
            /// containers.
            /// </summary>
            private bool loadOptional;
            private IButtonControl resportAsSpam;

            #region ctor

            /// <summary>
            /// Initializes new instance of the <c>CommentsListContainer</c>.
            /// </summary>
            /// <param name="owner"></param>
            public CommentsListContainer(ControlPanel owner):base(owner)
            {
            }

            #endregion

            /// <summary>
            /// Gets the comments grid
            /// </summary>
            public GridView CommentsGrid
            {
                get
                {
                    if (commentsGrid == null)
                    {
                        // Required: CreateCommentsList binds it to the comments data source, and
                        // GetSelectedComments walks its rows.
                        commentsGrid = FindRequiredControl<GridView>("commentsGrid");
                    }
                    return commentsGrid;
                }
            }

            /// <summary>
            /// Gets the message control 
            /// </summary>
            public MessageControl MessageControl
            {
                get
                {
                    if (msgCtrl == null)
                    {
                        // Found with the optional lookup, although SetMessage writes to it in
                        // CommentsView mode whenever a message is pending.
                        msgCtrl = FindOptionalControl<MessageControl>("messageCtrl");
                    }
                    return msgCtrl;
                }
            }

            /// <summary>
            /// Gets the search button
            /// </summary>
            public IButtonControl SearchButton
            {
                get
                {
                    this.LoadOptionalControls();
                    return searchButton;
                }
            }

            /// <summary>
            /// Gets the search words
            /// </summary>
            public IEditableTextControl SearchWords
            {
                get
                {
                    this.LoadOptionalControls();
                    return searchWords;
                }
            }

            /// <summary>
            /// Gets the search list
            /// </summary>
            public ListControl SearchList
            {
                get
                {
                    this.LoadOptionalControls();
                    return searchField;
                }
            }

            /// <summary>
            /// Gets optional placeholder that is visible only when the list is empty.
            /// </summary>
            public PlaceHolder EmptyWindow
            {
                get
                {
                    this.LoadOptionalControls();
                    return emptyWindow;
                }
            }

            /// <summary>
            /// Gets the optional placeholder that is visible only when the list is not empty.
            /// </summary>
            public PlaceHolder FullWindow
            {
                get
                {
                    this.LoadOptionalControls();
                    return fullWindow;
                }
            }

            /// <summary>
            /// Gets a value indicating whether this instance can search.
            /// </summary>
            /// <value><c>true</c> if this instance can search; otherwise, <c>false</c>.</value>
            public bool CanSearch
            {
                get
                {
                    this.LoadOptionalControls();
                    // CreateCommentsList wires the comment search button only when this returns
                    // true.
                    return searchButton != null && this.SearchWords != null && searchButton != null;
                }
            }

            /// <summary>
            /// Gets the mark as read bulk
            /// </summary>
            public IButtonControl MarkAsReadBulk
            {
                get
                {
                    if (markAsReadBulk == null)
                    {
                        // The bulk action buttons are each cached after the first lookup.
                        // CreateCommentsList sets a command name on each of them and routes them
                        // all to Bulk_Commands.
                        markAsReadBulk = (IButtonControl)FindControl(typeof(IButtonControl), "markAsReadBulk", false);
                    }
                    return markAsReadBulk;
                }
            }

            /// <summary>
            /// Gets the report as spam button
            /// </summary>
            public IButtonControl ReportAsSpam
            {
                get
                {
                    if (resportAsSpam == null)
                    {
                        // Stays visible and wired only when Protector.IsInstalled; otherwise
                        // CreateCommentsList hides it.
                        resportAsSpam = (IButtonControl)FindControl(typeof(IButtonControl), "reportAsSpam", false);
                    }
                    return resportAsSpam;
                }
            }


            /// <summary>
            /// Gets the hide bulk
            /// </summary>
            public IButtonControl HideBulk
            {
                get
                {
                    if (hideBulk == null)
                    {
                        hideBulk = (IButtonControl)FindControl(typeof(IButtonControl), "hideBulk", false);
                    }
                    return hideBulk;
                }
            }

            /// <summary>
            /// Gets the make visible bulk
            /// </summary>
            public IButtonControl MakeVisibleBulk
            {
                get
                {
                    if (makeVisibleBulk == null)
                    {
                        makeVisibleBulk = (IButtonControl)FindControl(typeof(IButtonControl), "makeVisibleBulk", false);
                    }
                    return makeVisibleBulk;
                }
            }

            /// <summary>
            /// Gets the delete bulk
            /// </summary>
            public IButtonControl DeleteBulk
            {
                get
                {
                    if (deleteBulk == null)
                    {
                        deleteBulk = (IButtonControl)FindControl(typeof(IButtonControl), "deleteBulk", false);
                    }
                    return deleteBulk;
                }
            }

            private void LoadOptionalControls()
            {
                if (!loadOptional)
                {
                    // Same one-pass pattern as ListContainer, without the grid title and
                    // create-new button.
                    searchField = FindOptionalControl<ListControl>("searchField");
                    searchWords = (IEditableTextControl)(FindControl(typeof(IEditableTextControl), "searchWords", false));
                    searchButton = (IButtonControl)(FindControl(typeof(IButtonControl), "searchButton", false));
                    emptyWindow = FindOptionalControl<PlaceHolder>("emptyWindow");
                    fullWindow = FindOptionalControl<PlaceHolder>("fullWindow");
                    loadOptional = true;
                }
            }
        }

        /// <summary>
        /// Represents the comment edit view / container
        /// </summary>
        public class CommentsEditContainer : GenericContainer<ControlPanel>
        {
            private IButtonControl backBtn;
            private IButtonControl parentLink;
            private RadEditor commText;
            private IEditableTextControl authText;
            private IEditableTextControl emailText;
            private IEditableTextControl webSiteText;
            private ListControl visibleComment;
            private IButtonControl saveBtn;
            private IButtonControl cancelBtn;
            private MessageControl msgCtrl; 

            #region ctor

            /// <summary>
            /// Initializes new instance of the <c>CommentsEditContainer</c>.
            /// </summary>
            /// <param name="owner"></param>
            public CommentsEditContainer(ControlPanel owner):base(owner)
            {
            }

            #endregion

            /// <summary>
            /// Gets the back button
            /// </summary>
            public IButtonControl BackButton
            {
                get
                {
                    if (backBtn == null)
                    {
                        // Resolved with the required flag and registered with MonitorChanges on
                        // first access; CreateCommentsEdit wires it to "Cancel".
                        backBtn = (IButtonControl)FindControl(typeof(IButtonControl), "backButton", true);
                        MonitorChanges.BypassButtons(backBtn);
                    }
                    return backBtn;
                }
            }

            /// <summary>
            /// Gets the link to the parent item control
            /// </summary>
            public IButtonControl ParentLink
            {
                get
                {
                    if (parentLink == null)
                    {
                        parentLink = (IButtonControl)FindControl(typeof(IButtonControl), "parentLink", true);
                    }
                    return parentLink;
                }
            }

            /// <summary>
            /// Gets the comment text control
            /// </summary>
            public RadEditor CommentText
            {
                get
                {
                    if (commText == null)
                    {
                        // The comment text is edited in a RadEditor with ID "commentTxt";
                        // CreateCommentsEdit fills it, and the Save command reads it back.
                        commText = (RadEditor)FindControl(typeof(RadEditor), "commentTxt", true);
                    }
                    return commText;
                }
            }

            /// <summary>
            /// Gets the author name control
            /// </summary>
            public IEditableTextControl AuthorText
            {
                get
                {
                    if (authText == null)
                    {
                        authText = (IEditableTextControl)FindControl(typeof(IEditableTextControl), "authorTxt", true);
                    }
                    return authText;
                }
            }

            /// <summary>
            /// Gets the author e-mail control
            /// </summary>
            public IEditableTextControl EmailText
            {
                get
                {
                    if (emailText == null)
                    {
                        emailText = (IEditableTextControl)FindControl(typeof(IEditableTextControl), "emailTxt", true);
                    }
                    return emailText;
                }
            }

            /// <summary>
            /// Gets the author website control
            /// </summary>
            public IEditableTextControl WebSiteText
            {
                get
                {
                    if (webSiteText == null)
                    {
                        webSiteText = (IEditableTextControl)FindControl(typeof(IEditableTextControl), "webSiteTxt", true);
                    }
                    return webSiteText;
                }
            }

            /// <summary>
            /// Gets the visibility control
            /// </summary>
            public ListControl CommentVisibility
            {
                get
                {
                    if (visibleComment == null)
                    {
                        // Its list must contain the values "Visible" and "Hidden", which
                        // CreateCommentsEdit selects and the Save command compares against.
                        visibleComment = FindRequiredControl<ListControl>("visibleComment");
                    }
                    return visibleComment;
                }
            }

            /// <summary>
            /// Gets the save button
            /// </summary>
            public IButtonControl SaveBtn
            {
                get
                {
                    if (saveBtn == null)
                    {
                        // Registered with MonitorChanges in the same way as the back button when
                        // first resolved.
                        saveBtn = (IButtonControl)FindControl(typeof(IButtonControl), "saveBtn", true);
                        MonitorChanges.BypassButtons(saveBtn);
                    }
                    return saveBtn;
                }
            }

            /// <summary>
            /// Gets the cancel button
            /// </summary>
            public IButtonControl CancelBtn
            {
                get
                {
                    if (cancelBtn == null)
                    {
                        cancelBtn = (IButtonControl)FindControl(typeof(IButtonControl), "cancelBtn", true);
                    }
                    return cancelBtn;
                }
            }

            /// <summary>
            /// Gets the message control
            /// </summary>
            public MessageControl MessageControl
            {
                get
                {
                    if (msgCtrl == null)
                    {
                        msgCtrl = FindOptionalControl<MessageControl>("messageCtrl");
                    }
                    return msgCtrl;
                }
            }
        }

        /// <summary>
        /// Represents the tags view container
        /// </summary>
        public class TagsViewContainer : GenericContainer<ControlPanel>
        {
            #region ctor

            /// <summary>
            /// Initializes new instance of the <c>TagsViewContainer</c> class
            /// </summary>
            /// <param name="owner"></param>
            public TagsViewContainer(ControlPanel owner):base(owner)
            {
            }

            #endregion
        }

        #endregion

        #region Private members

        /// <summary>
        /// Grid sort expression such as "Title DESC", set by Grid_Sorting; while it is empty,
        /// CreateListView sorts by "Publication_Date DESC".
        /// </summary>
        private string sortExp;
        /// <summary>
        /// Content filter held on the manager before the list is bound. Forms used in this file are
        /// "key ~ text" for text keys, "key = text" for other keys, and "Category ~ name" for a
        /// category filter.
        /// </summary>
        private string filterExp;
        /// <summary>
        /// Comments filter made of segments separated by ';', such as "GroupID:&lt;id&gt;;" or
        /// "ParentID:&lt;id&gt;;", optionally followed by "field:words" from the comment search.
        /// </summary>
        private string commentsFilterExp;
        /// <summary>
        /// Selects the provider that the manager is created for; it comes from the query string on
        /// a first request or from control state afterwards.
        /// </summary>
        private string providerName;

        /// <summary>
        /// Holds reference to the content manager
        /// </summary>
        protected ContentManager manager;

        /// <summary>
        /// Holds the id of the current item
        /// </summary>
        protected Guid itemId;

        /// <summary>
        /// Comment opened in the comment editor; set from the selected grid row and cleared
        /// whenever Mode becomes List.
        /// </summary>
        private Guid commentId;
        /// <summary>
        /// When not Guid.Empty, restricts the list count and select, sets the default comments
        /// filter, is scoped into the tags and categories screens, and is written to saved items.
        /// </summary>
        private Guid parentId;

        /// <summary>
        /// Holds the current category filter
        /// </summary>
        protected string categoryFilter;

        /// <summary>
        /// Holds the current tag filter
        /// </summary>
        protected string tagFilter;

        /// <summary>
        /// Holds reference to the template for rendering the list of items
        /// </summary>
        private ITemplate listTemplate;

        /// <summary>
        /// Holds reference to the template for rendering the new item form
        /// </summary>
        private ITemplate insertTemplate;

        /// <summary>
        /// Holds reference to the template for rendering the edit item form
        /// </summary>
        private ITemplate editTemplate;

        /// <summary>
        /// Holds reference to the template for rendering the permissions form
        /// </summary>
        private ITemplate permissionsTemplate;

        /// <summary>
        /// Holds reference to the template for rendering the comments list
        /// </summary>
        private ITemplate commentsViewTemplate;

        /// <summary>
        /// Holds reference to the template for editing comments form
        /// </summary>
        private ITemplate commentsEditTemplate;

        /// <summary>
        /// Holds reference to the template for viewing tags
        /// </summary>
        private ITemplate tagsViewTemplate;

        /// <summary>
        /// Holds reference to the permissions container
        /// </summary>
        private PermissionsContainer permCnt;

        /// <summary>
        /// Holds reference to the edit container
        /// </summary>
        private EditorContainer edtrCnt;

        /// <summary>
        /// Holds reference to the list container
        /// </summary>
        private ListContainer listCnt;

        /// <summary>
        /// Holds reference to the comments edit container
        /// </summary>
        private CommentsEditContainer cmntsEditCnt;

        /// <summary>
        /// Holds reference to the comments list container
        /// </summary>
        private CommentsListContainer cmntsListCnt;

        /// <summary>
        /// Holds reference to the tags view container
        /// </summary>
        private TagsViewContainer tagsViewCnt;

        /// <summary>
        /// Holds the number of the cell the status message is located in
        /// </summary>
        private int statusRowIndex;

        /// <summary>
        /// Holds the number of the cell where the checkbox is located in
        /// </summary>
        private int chekcRowIndex;

        /// <summary>
        /// Holds the message to show to user after some operation
        /// </summary>
        private string message;

        /// <summary>
        /// Holds the mode iof the message control after some operation
        /// </summary>
        private MessageMode messageMode;

        /// <summary>
        /// Name of the last deleted item
        /// </summary>
        private string deletedItemName;

        /// <summary>
        /// Holds the id of the comment that was read by clicking on the "read" link button
        /// </summary>
        private Guid readCommentId;

        private List<IComment> selectedComments;

        #endregion

        #region ControlPanel 

        /// <summary>
        /// Creates a new instance of the <c>ControlPanel</c> with a single command panel.
        /// </summary>
        public ControlPanel()
        {
            // Exactly one command panel is created, and the handlers refresh it as
            // CommandPanels[0] after saves and navigation.
            this.commandPnls = new CommandPanel[]{new CommandPanel(this)};
        }
        
        /// <summary>
        /// Gets or sets the name of the current provider which will be used when working with the control
        /// </summary>
        public virtual string ProviderName
        {
            get { return providerName; }
            set
            {
                // Assigning the current name again does nothing; a real change discards cached
                // templates and returns to the list.
                if (providerName != value)
                {
                    providerName = value;
                    // The list, insert and edit templates can come from the provider's own paths,
                    // so these caches are cleared and resolved again for the new provider.
                    listTemplate = null;
                    insertTemplate = null;
                    editTemplate = null;
                    // Goes through the Mode setter, so filters are reset and the child controls
                    // are rebuilt for the new provider at once.
                    this.Mode = Modes.List;
                }
            }
        }

        #endregion

        #region Extensibility

        /// <summary>
        /// Gets or sets the filter expression for <see cref="T:Telerik.Collections.StringFilter"/>
        /// </summary>
        public virtual string FilterExpression
        {
            get { return filterExp; }
            set { filterExp = value; }
        }

        /// <summary>
        /// Gets or sets the comments filter expression for <see cref="T:Telerik.Collections.StringFilter"/>
        /// </summary>
        public virtual string CommentsFilterExpression
        {
            get { return commentsFilterExp; }
            set { commentsFilterExp = value; }
        }

        /// <summary>
        /// Gets/sets the path to the template for rendering the new item form
        /// </summary>
        public virtual string InsertTemplatePath
        {
            get
            {
                // Returns an empty string when unset; CreateEditView then falls back to the
                // provider's InsertTemplate path.
                object obj = ViewState["InsertTemplatePath"];
                if (!String.IsNullOrEmpty((string) obj))
                {
                    return (string) obj;
                }
                else
                {
                    return string.Empty;
                }
            }
            set { ViewState["InsertTemplatePath"] = value; }
        }

        /// <summary>
        /// Gets/sets the path to the template for rendering the edit item form
        /// </summary>
        public virtual string EditTemplatePath
        {
            get
            {
                string uri = (string) ViewState["EditTemplatePath"];
                // Falls back to the provider's EditTemplate, but only once the manager exists, so
                // before CreateChildControls has run an unset path reads as empty.
                if (String.IsNullOrEmpty(uri) && manager != null)
                {
                    uri = manager.Provider.EditTemplate;
                }

                if (!String.IsNullOrEmpty(uri))
                {
                    return uri;
                }
                else
                {
                    return string.Empty;
                }
            }
            set { ViewState["EditTemplatePath"] = value; }
        }

        /// <summary>
        /// Gets/sets the path to the template for rendering the list of new items
        /// </summary>
        public virtual string ListTemplatePath
        {
            get
            {
                // Same fallback as EditTemplatePath, using the provider's ListTemplate.
                string uri = (string) ViewState["ListTemplatePath"];
                if (String.IsNullOrEmpty(uri) && manager != null)
                {
                    uri = manager.Provider.ListTemplate;
                }

                if (!String.IsNullOrEmpty(uri))
                {
                    return uri;
                }
                else
                {
                    return string.Empty;
                }
            }
            set { ViewState["ListTemplatePath"] = value; }
        }

        /// <summary>
        /// Gets/sets the path to the template for rendering the permissions form
        /// </summary>
        public virtual string PermissionsTemplatePath
        {
            get
            {
                object obj = ViewState["PermissionsTemplatePath"];
                if (!String.IsNullOrEmpty((string) obj))
                {
                    return (string) obj;
                }
                else
                {
                    return string.Empty;
                }
            }
            set { ViewState["PermissionsTemplatePath"] = value; }
        }

        /// <summary>
        /// Gets/sets the path to the template for rendering the Comments view form
        /// </summary>
        public virtual string CommentsViewTemplatePath
        {
            get
            {
                object obj = ViewState["CommentsViewTemplatePath"];
                if (!String.IsNullOrEmpty((string) obj))
                {
                    return (string) obj;
                }
                else
                {
                    return string.Empty;
                }
            }
            set { ViewState["CommentsViewTemplatePath"] = value; }
        }


        /// <summary>
        /// Gets/sets the path to the template for rendering the Comments edit form
        /// </summary>
        public virtual string CommentsEditTemplatePath
        {
            get
            {
                object obj = ViewState["CommentsEditTemplatePath"];
                if (!String.IsNullOrEmpty((string) obj))
                {
                    return (string) obj;
                }
                else
                {
                    return string.Empty;
                }
            }
            set { ViewState["CommentsEditTemplatePath"] = value; }
        }

        /// <summary>
        /// Gets the path to the tags view template
        /// </summary>
        public virtual string TagsViewTemplatePath
        {
            get
            {
                object obj = ViewState["TagsViewTemplatePath"];
                if (!String.IsNullOrEmpty((string)obj))
                {
                    return (string)obj;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                ViewState["TagsViewTemplatePath"] = value;
            }
        }

        /// <summary>
        /// Backing field. LoadControlState, CreateChildControls and tagsManagement_TagFilter write
        /// it directly, which skips the setter's filter resets and rebuild.
        /// </summary>
        private Modes mode;
        /// <summary>
        /// Gets or sets the current mode of the control panel. 
        /// Affects which fragment of the control panel will be rendered.
        /// </summary>
        public virtual Modes Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // The previous mode is kept so the List case can tell whether the user is coming
                // back from one item's screens.
                Modes oldMode = mode;
                mode = value;
                switch (mode)
                {
                    case Modes.List:
                        // Returning to the list drops the selected item and comment, so a later
                        // View or Edit needs itemId set again before Mode is assigned.
                        itemId = Guid.Empty;
                        commentId = Guid.Empty;
                        // Filters and sort are reset only when arriving from a screen other than
                        // View, Edit or History; the block below still clears them whenever any
                        // other mode is entered.
                        if (oldMode != Modes.View && oldMode != Modes.Edit && oldMode != Modes.History)
                        {
                            filterExp = null;
                            sortExp = string.Empty;
                            commentsFilterExp = null;
                            tagFilter = null;
                            categoryFilter = string.Empty;
                        }
                        break;
                    case Modes.Insert:
                        // titleImpl is built on top of the current Title, which the Title getter
                        // returns from titleImpl once it has been set.
                        titleImpl = Title + " > " + Messages.NewItem;
                        
                        break;
                    case Modes.View:
                    case Modes.Edit:
                    case Modes.History:
                        object title = null;
                        // Mode can be assigned before CreateChildControls has created a manager or
                        // after the provider changed, so one is created here on demand; itemId
                        // must already be set by the caller.
                        if (manager == null || manager.Provider.Name != providerName)
                        {
                            manager = InitializeManager(providerName);
                        }

                        // Only the current staged state is consulted for the caption; with no
                        // staged state, the caption falls back to the bare Title.
                        StagedContent currentState = manager.GetCurrentState(itemId);
                        if (currentState != null)
                        {
                            // A "Title" meta key takes precedence over "Name"; when neither
                            // exists, the caption is left without an item name.
                            if (manager.MetaKeys.ContainsKey("Title"))
                            {
                                title = currentState.GetMetaData("Title");
                            }
                            else if (manager.MetaKeys.ContainsKey("Name"))
                            {
                                title = currentState.GetMetaData("Name");
                            }
                        }

                        // The item name is appended only if the caption does not already contain
                        // it. For example, with a caption of "News > Launch" and an item named
                        // Launch, switching from View to Edit keeps "News > Launch".
                        if (title is string && !(Title.Contains(title.ToString())))
                        {
                            titleImpl = Title + " > " + title;
                        }
                        else
                        {
                            titleImpl = Title;
                        }

                        break;
                    case Modes.Permissions:
                        titleImpl = Title + " > " + Messages.Permissions;

                        break;
                    case Modes.CommentsView:
                    case Modes.CommentsEdit:
                        // Both comment screens share one caption.
                        titleImpl = Title + " > " + Messages.Comments;

                        break;
                    case Modes.Categories:
                        titleImpl = Title + " > " + Messages.Categories;
                        break;
                    case Modes.Tags:
                        titleImpl = Title + " > " + Messages.Tags;
                        break;
                }

                // Every mode other than List starts with no content filter, sort, tag or category.
                if (mode != Modes.List)
                {
                    filterExp = null;
                    sortExp = string.Empty;

                    // The comments filter survives entry into CommentsView. This is what lets
                    // CommentsButtons_Command set a "ParentID:<id>;" filter before switching to
                    // that mode.
                    if (mode != Modes.CommentsView)
                        commentsFilterExp = null;

                    tagFilter = null;
                    categoryFilter = string.Empty;
                }
                // Rebuilds the child controls at once, so a handler that changes Mode during a
                // postback event gets the new screen within the same request.
                RecreateChildControls();
            }
        }

        /// <summary>
        /// Gets the current category filter. 
        /// </summary>
        public virtual string CategoryFilter
        {
            get { return categoryFilter; }
            set { categoryFilter = value; }
        }

        /// <summary>
        /// Gets the current tag filter; 
        /// </summary>
        public virtual string TagFilter
        {
            get { return tagFilter; }
            set { tagFilter = value; }
        }

        #endregion

        #region ControlPanelBase overrides

        /// <summary>
        /// Gets the HtmlTextWriterTag for the root HTML element
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Gets/sets the template for rendering the edit item form 
        /// </summary>
        public virtual ITemplate EditTemplate
        {
            get
            {
                if (editTemplate == null)
                {
                    // Resolves the template from EditTemplatePath, with DefaultEditTemplate as the
                    // type argument for the built-in case.
                    editTemplate = ControlUtils.GetTemplate<DefaultEditTemplate>(this.EditTemplatePath);
                    // An instance of the built-in type is replaced by one that holds this panel,
                    // because its InstantiateIn reads the panel's manager.
                    if (editTemplate is DefaultEditTemplate)
                    {
                        editTemplate = new DefaultEditTemplate(this);
                    }
                }
                return editTemplate;
            }
            set { editTemplate = value; }
        }

        /// <summary>
        /// Gets/sets the template for rendering the new item form
        /// </summary>
        public virtual ITemplate InsertTemplate
        {
            // Not resolved lazily; CreateEditView loads it from a path or uses
            // DefaultInsertTemplate when it is still null in Insert mode.
            get { return insertTemplate; }
            set { insertTemplate = value; }
        }

        /// <summary>
        /// Gets/sets the template for rendering the list of items
        /// </summary>
        public virtual ITemplate ListTemplate
        {
            get
            {
                if (listTemplate == null)
                {
                    // Cached after the first resolution; ProviderName clears the cache when the
                    // provider changes.
                    listTemplate = ControlUtils.GetTemplate<DefaultListTemplate>(this.ListTemplatePath);
                }
                return listTemplate;
            }
            set { listTemplate = value; }
        }


        /// <summary>
        /// Gets/sets the template for rendering the permissions form 
        /// </summary>
        public virtual ITemplate PermissionsTemplate
        {
            get { return permissionsTemplate; }
            set { permissionsTemplate = value; }
        }

        /// <summary>
        /// Gets/sets the template for rendering the comments view 
        /// </summary>
        public virtual ITemplate CommentsViewTemplate
        {
            get { return commentsViewTemplate; }
            set { commentsViewTemplate = value; }
        }

        /// <summary>
        /// Gets/sets the template for rendering the tags view pagee
        /// </summary>
        public virtual ITemplate TagsViewTemplate
        {
            get { return tagsViewTemplate; }
            set { tagsViewTemplate = value; }
        }


        /// <summary>
        /// Gets/sets the template for rendering the comments edit form
        /// </summary>
        public virtual ITemplate CommentsEditTemplate
        {
            get { return commentsEditTemplate; }
            set { commentsEditTemplate = value; }
        }

        /// <summary>
        /// Gets list container.
        /// </summary>
        protected ListContainer ListCnt
        {
            // Null until CreateListView has run during the current build.
            get { return listCnt; }
        }

        /// <summary>
        /// Gets the edit container.
        /// </summary>
        protected EditorContainer EditCnt
        {
            get { return this.edtrCnt; }
            // InitializeEditContainer assigns a new container through this setter, so an override
            // can supply a derived EditorContainer.
            set { this.edtrCnt = value; }
        }

        /// <summary>
        /// Gets permission set container.
        /// </summary>
        protected PermissionsContainer PermissionsCnt
        {
            get { return permCnt; }
        }

        /// <summary>
        /// Gets the comments edit container.
        /// </summary>
        protected CommentsEditContainer CommentsEditCnt
        {
            get { return cmntsEditCnt; }
        }

        /// <summary>
        /// Gets the comments list container.
        /// </summary>
        protected CommentsListContainer CommentsListCnt
        {
            get { return cmntsListCnt; }
        }

        /// <summary>
        /// Gets or sets the parent ID
        /// </summary>
        public Guid ParentID
        {
            // Setting it scopes the list, the comments filter, and the tags and categories screens
            // to children of this ID, and SaveContent stores it as the new item's ParentID.
            get { return this.parentId; }
            set { this.parentId = value; }
        }

        /// <summary>
        /// Gets the thumbnail metadata field
        /// </summary>
        public string Thumbnail
        {
            get
            {
                // Requires a built edit container whose meta fields' first child holds an editable
                // text control with ID "Thumbnail"; both the getter and the setter reach it
                // through that path.
                return ((IEditableTextControl)(this.edtrCnt.MetaFields.Controls[0].FindControl("Thumbnail"))).Text;
            }
            set
            {
                ((IEditableTextControl)(this.edtrCnt.MetaFields.Controls[0].FindControl("Thumbnail"))).Text = value;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Page.Init"/> event and registers require control state.
        /// </summary>
        /// <param name="e">The event data.</param>
        /// <see cref="Control.OnInit"/>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                // Registering for control state makes ASP.NET call SaveControlState and
                // LoadControlState even when view state is turned off for the page.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Loads the control state data.
        /// </summary>
        /// <param name="savedState">State of the saved.</param>
        /// <see cref="IStateManager"/>
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // The array positions must match SaveControlState exactly: 0 mode, 1 provider, 2
                // item, 3 comment, 4 parent, 5 filter, 6 comments filter, 7 tag, 8 category, 9
                // sort.
                object[] states = (object[]) savedState;
                // Fields are assigned directly, so restoring the mode neither resets filters nor
                // rebuilds the controls the way the Mode setter would.
                this.mode = (Modes) states[0];
                this.providerName = (string) states[1];
                this.itemId = (Guid) states[2];
                this.commentId = (Guid) states[3];
                this.parentId = (Guid) states[4];
                this.filterExp = (string) states[5];
                this.commentsFilterExp = (string) states[6];
                this.tagFilter = (string)states[7];
                this.categoryFilter = (string)states[8];
                this.sortExp = (string) states[9];
            }
        }
        /// <summary>
        /// Saves any control state changes that have occurred in the control panel to the control state.
        /// </summary>
        /// <returns>
        /// An object that contains the current control state of the control panel.
        /// </returns>
        protected override object SaveControlState()
        {
            // Any new piece of state has to be appended here and read back at the same index in
            // LoadControlState.
            return new object[]{mode, providerName, itemId, commentId, parentId, filterExp, commentsFilterExp, tagFilter, categoryFilter, sortExp};
        }

        #region Rendering

        /// <summary>
        /// Renders the output of the server control to the specified HtmlTextWriter object, 
        /// which writes the content to be rendered on the client.
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Runs at render time so that the counts reflect deletes and saves made by event
            // handlers earlier in the request.
            if (mode == Modes.List)
            {
                if (manager != null)
                {
                    if (listCnt != null)
                    {
                        int count = 0;
                        
                        // With a parent set, the count is limited to that parent's children;
                        // otherwise it uses the manager's SelectCount.
                        if (this.parentId != Guid.Empty)
                            count = manager.ContentCount(this.parentId);
                        else
                            count = manager.SelectCount;

                        // An empty result counts as empty only without a search filter. For
                        // example, a search that matches 0 items keeps the full window visible, so
                        // the "no results" caption and search box stay on screen.
                        bool isEmpty = count == 0 && String.IsNullOrEmpty(this.filterExp);
                        if (this.listCnt.EmptyWindow != null)
                        {
                            this.listCnt.EmptyWindow.Visible = isEmpty;
                        }
                        if (this.listCnt.FullWindow != null)
                        {
                            this.listCnt.FullWindow.Visible = !isEmpty;
                        }

                        // The search filter is parsed back into its parts so that the search box
                        // can show what was searched for.
                        if (!string.IsNullOrEmpty(filterExp))
                        {
                            IMetaSearchInfo[] filters = manager.GetFilter(filterExp);

                            // For zero matches the caption is the NoResults text formatted with
                            // the raw filter expression.
                            if (count == 0)
                            {
                                listCnt.Title.Text = String.Format(Messages.NoResults, filterExp);
                            }
                            else
                                if (filters.Length > 0)
                                {
                                    // With a filter such as "Title ~ news" and 3 matches, the
                                    // field list selects Title, the box shows "news", and the
                                    // caption is formatted with the field caption, "news" and 3.
                                    listCnt.SearchField.SelectedValue = filters[0].Key;
                                    if (filters[0].ValueType == MetaValueTypes.DateTime)
                                    {
                                        // DateTime filter values are shown as a short date string
                                        // instead of their full ToString form.
                                        listCnt.SearchWords.Text = ((DateTime)filters[0].Value).ToShortDateString();
                                    }
                                    else
                                    {
                                        this.listCnt.SearchWords.Text = filters[0].Value.ToString();
                                    }
                                    listCnt.Title.Text = String.Format(Messages.SearchQueryResult,
                                                                      listCnt.SearchField.Text,
                                                                      listCnt.SearchWords.Text,
                                                                      count);
                                }
                                else
                                {
                                    this.listCnt.Title.Text = String.Format(Messages.NoValidType,
                                                                          listCnt.SearchField.Text);
                                }
                        }
                        // Tag and category captions replace any search caption; if both filters
                        // are set, the category caption is written last and wins.
                        if (!string.IsNullOrEmpty(this.tagFilter))
                        {
                            this.listCnt.Title.Text = Messages.Tag + " : " + System.Web.HttpUtility.HtmlEncode(this.tagFilter);
                        }
                        // The category name can come from the query string, so it is HTML-encoded
                        // before it becomes caption text.
                        if (!string.IsNullOrEmpty(this.categoryFilter))
                        {
                            this.listCnt.Title.Text = Messages.Category + " : " + System.Web.HttpUtility.HtmlEncode(this.categoryFilter);
                        }
                    }
                }
            }
            else if (mode == Modes.CommentsView)
            {
                if (manager != null)
                {
                    // Comment screens have no search exception: the empty placeholder shows
                    // whenever the comment count is 0.
                    int count = manager.SelectCommentsCount();

                    bool isEmpty = count == 0;
                    if (this.cmntsListCnt.EmptyWindow != null)
                    {
                        this.cmntsListCnt.EmptyWindow.Visible = isEmpty;
                    }
                    if (this.cmntsListCnt.FullWindow != null)
                    {
                        this.cmntsListCnt.FullWindow.Visible = !isEmpty;
                    }

                }
            }
            // The base rendering runs after the visibility and caption changes above, so they
            // appear in this response.
            base.Render(writer);
        }
        #endregion


        #endregion
        #region ChildControlsCreated

        /// <summary>
        /// Raises the PreRender event and shows the pending message, if any.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Runs after postback events, so messages and filters set by the handlers are already
            // in place.
            base.OnPreRender(e);
            switch (mode)
            {
                case Modes.List:
                    if (this.listCnt != null && this.listCnt.GridTitle != null)
                    {
                        // The optional grid title is shown only while a category, tag or search
                        // filter is active; it is not hidden here otherwise.
                        if (!string.IsNullOrEmpty(this.CategoryFilter) || !string.IsNullOrEmpty(this.TagFilter) || !string.IsNullOrEmpty(this.FilterExpression))
                        { 
                            this.listCnt.GridTitle.Visible = true;
                        }
                    }
                    break;
                case Modes.Insert:
                    break;
                case Modes.View:
                    break;
                case Modes.Edit:
                    break;
                case Modes.History:
                    break;
                case Modes.Permissions:
                    break;
                case Modes.CommentsView:
                    break;
                case Modes.CommentsEdit:
                    break;
            }
            // Placed after the mode switch so that the message reaches whichever container the
            // handlers left in place.
            SetMessage(messageMode);
        }

        /// <summary>
        /// The parameter named mode is the message mode and shadows the panel's mode field, which
        /// is why the panel mode is read as this.mode throughout.
        /// </summary>
        private void SetMessage(MessageMode mode)
        {
            // Nothing is written while no handler has set a message during this request.
            if (!String.IsNullOrEmpty(message))
            {
                if (this.mode == Modes.Edit && edtrCnt != null)
                {
                    // In Edit mode the message goes to pane 1 or pane 2 according to the selected
                    // tab index 0 or 1; any other tab gets no message.
                    if (edtrCnt.TabStrip.SelectedIndex == 0)
                    {
                        edtrCnt.MessageCtrl1.Message = message;
                        edtrCnt.MessageCtrl1.Mode = mode;
                    }
                    else if (edtrCnt.TabStrip.SelectedIndex == 1)
                    {
                        edtrCnt.MessageCtrl2.Message = message;
                        edtrCnt.MessageCtrl2.Mode = mode;
                    }
                }
                else if (this.mode == Modes.Insert || this.mode == Modes.View)
                {
                    // Insert and View modes both report through the first message pane.
                    edtrCnt.MessageCtrl1.Message = message;
                    edtrCnt.MessageCtrl1.Mode = messageMode;
                }
                else if (this.mode == Modes.List && listCnt != null)
                {
                    listCnt.MessageControl.Message = message;
                    listCnt.MessageControl.Mode = mode;
                }
                else if (this.mode == Modes.Permissions && permCnt != null)
                {
                    permCnt.MessageControl.Message = message;
                    permCnt.MessageControl.Mode = mode;
                }
                else if (this.mode == Modes.CommentsView)
                {
                    cmntsListCnt.MessageControl.Message = message;
                    cmntsListCnt.MessageControl.Mode = messageMode;
                }
                else if (this.mode == Modes.CommentsEdit)
                {
                    cmntsEditCnt.MessageControl.Message = message;
                    cmntsEditCnt.MessageControl.Mode = messageMode;
                }
            }
        }

        /// <summary>
        /// Initializes the manager.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns></returns>
        protected virtual ContentManager InitializeManager(string providerName)
        {
            // Factory hook called whenever the provider named in state differs from the current
            // manager's provider; a subclass can return a specialised manager.
            return new ContentManager(providerName);
        }

        /// <summary>
        /// Used to create child controls so that the control can properly participate in ASP.NET postback handling and event handling.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first lets RecreateChildControls and ChildControlsCreated resets rebuild
            // the screen without duplicating controls.
            Controls.Clear();

            // The query string provider applies only on a first request; on postbacks the provider
            // restored from control state is kept.
            if (!Page.IsPostBack && !string.IsNullOrEmpty(Page.Request.QueryString["provider"]))
            {
                providerName = Page.Request.QueryString["provider"];
            }

            // Without a provider name no manager is created and the panel stays empty.
            if (!String.IsNullOrEmpty(providerName))
            {
                if (manager == null || manager.Provider.Name != providerName)
                {
                    manager = InitializeManager(providerName);
                }

                // The View right is required to build any screen at all. Demand, unlike
                // CheckDemand, returns nothing, so it enforces the right rather than reporting it.
                GlobalPermission viewPermission = GetPermission(Permissions.View);
                viewPermission.Demand();

                // The query string is read only on the first request, so postbacks are not pulled
                // back to the screen named in the URL.
                if (Page != null && !Page.IsPostBack)
                {
                    string qsmode = this.Page.Request.QueryString["mode"];
                    // "insert" is the only query string mode that is recognised; the field is set
                    // directly and the setter's resets are skipped.
                    if (qsmode == "insert")
                    {
                        mode = Modes.Insert;
                    }

                    // CategoryID must be a valid GUID string, and the category it names is looked
                    // up to obtain its name for the filter.
                    object categoryId = this.Page.Request.QueryString["CategoryID"];
                    if (categoryId != null)
                    {
                        ICategory cat = manager.GetCategory(new Guid(categoryId.ToString()));
                        this.categoryFilter = cat.CategoryName;
                    }

                    // A category name in the query string replaces any name derived from
                    // CategoryID.
                    string category = this.Page.Request.QueryString["category"];
                    if (!string.IsNullOrEmpty(category))
                    {
                        this.categoryFilter = category;
                    }

                    // A malformed or out-of-range gId is swallowed and leaves guid at Guid.Empty.
                    // For example, "gId=abc" opens no item and the mode stays as it was.
                    if (!String.IsNullOrEmpty(Page.Request.QueryString["gId"]))
                    {
                        Guid guid = Guid.Empty;
                        try
                        {
                            guid = new Guid(this.Page.Request.QueryString["gId"]);
                        }
                        catch (FormatException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }
                        // A valid gId opens that item directly in View mode.
                        if (guid != Guid.Empty)
                        {
                            this.itemId = guid;
                            mode = Modes.View;
                        }
                    }
                }

                // For example, category=Sports gives the filter "Category ~ Sports" and List mode.
                // Because categoryFilter survives in control state, this repeats on each rebuild
                // until a Mode change to another screen clears it.
                if (!String.IsNullOrEmpty(this.categoryFilter))
                {
                    this.filterExp = "Category ~ " + this.categoryFilter;
                    this.mode = Modes.List;
                }

                // Unspecified, or any other value, builds nothing.
                switch (this.mode)
                {
                    case Modes.List:
                        this.CreateListView();
                        break;
                    case Modes.Insert:
                    case Modes.View:
                    case Modes.Edit:
                    case Modes.History:
                        this.CreateEditView();
                        // Tab index 2 is the history tab, so the tab strip needs at least three
                        // tabs whenever the provider does not allow versioning.
                        if (this.EditCnt.TabStrip != null)
                        {
                            if (!this.manager.Provider.AllowVersioning)
                            {
                                this.edtrCnt.TabStrip.Tabs[2].Visible = false;
                            }
                        }
                        break;
                    case Modes.Permissions:
                        // Everyone who passed the View demand sees the permissions, but they can
                        // only be edited with ChangePermissions.
                        this.CreatePermissionsView(viewPermission.CheckDemand(Permissions.ChangePermissions));
                        break;
                    case Modes.CommentsView:
                        this.CreateCommentsList();
                        break;
                    case Modes.CommentsEdit:
                        this.CreateCommentsEdit();
                        break;
                    case Modes.Tags:
                        this.CreateTagsView();
                        break;
                    case Modes.Categories:
                        this.CreateCategoriesView();
                        break;
                }
            }
        }

        /// <summary>
        /// protected wrapper of manager.MetaKeys.Values
        /// </summary>
        /// <returns></returns>
        protected virtual ICollection<IMetaInfo> GetMetaKeysValues()
        {
            // Overridable source of metadata keys; CreateListView uses it to fill the search field
            // list.
            return manager.MetaKeys.Values;
        }


        /// <summary>
        /// Builds the list screen: template, create and search buttons, a paged ObjectDataSource
        /// over the manager, and the grid wired to this panel's handlers.
        /// </summary>
        protected virtual void CreateListView()
        {
            // Reading the property resolves and caches the template before it is instantiated.
            this.listTemplate = this.ListTemplate;

            this.listCnt = new ListContainer(this);
            this.listTemplate.InstantiateIn(this.listCnt);

            // The general permission is checked without a content owner; only the Create result
            // decides anything on this screen.
            GlobalPermission viewPermission = GetPermission();
            bool createPermission = viewPermission.CheckDemand(Permissions.Create);
            viewPermission.CheckDemand(Permissions.Delete);
            viewPermission.CheckDemand(Permissions.Modify);

            // Search is wired only when the template supplies both a search button and a search
            // words box.
            if (this.listCnt.CanSearch)
            {
                ListControl searchField = this.listCnt.SearchField;

                // Fills the field list only if the template left it empty. Searchable keys become
                // items with the caption as text and the key as value, and that value later
                // indexes MetaKeys in the Search command.
                if (searchField.Items.Count == 0)
                {
                    foreach (IMetaInfo metaInfo in GetMetaKeysValues())
                    {
                        if (metaInfo.Searchable)
                        {
                            searchField.Items.Add(new ListItem(metaInfo.Caption, metaInfo.Key));
                        }
                    }
                }
                // Both search and create buttons are routed through button_Command, which switches
                // on these command names.
                this.listCnt.SearchButton.CommandName = "Search";
                this.listCnt.SearchButton.Command += new CommandEventHandler(this.button_Command);
            }

            // With Create rights the create buttons are shown and wired; the empty-list create
            // button must be a WebControl for the Enabled cast.
            if (createPermission)
            {
                this.listCnt.CreateNewButton.CommandName = "CreateNew";
                this.listCnt.CreateNewButton.Command += new CommandEventHandler(this.button_Command);
                ((Control)this.listCnt.CreateNewButton).Visible = true;
                if (this.listCnt.CreateNewEmptyButton != null)
                {
                    this.listCnt.CreateNewEmptyButton.CommandName = "CreateNew";
                    this.listCnt.CreateNewEmptyButton.Command += new CommandEventHandler(this.button_Command);
                    ((WebControl)this.listCnt.CreateNewEmptyButton).Enabled = true;
                }
            }
            else
            {
                ((Control)this.listCnt.CreateNewButton).Visible = false;
                // Without Create rights the empty-list button stays visible but disabled and shows
                // the insufficient rights text instead.
                if (this.listCnt.CreateNewEmptyButton != null)
                {
                    ((WebControl)this.listCnt.CreateNewEmptyButton).Enabled = false;
                    this.listCnt.CreateNewEmptyButton.Text = Messages.InsufficientRightsForNewContent;
                }
            }

            // The grid finds the source through its ID "ContentDataSource"; TypeName names the
            // manager type, while dataSource_ObjectCreating hands it this panel's manager
            // instance.
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "ContentDataSource";
            dataSource.TypeName = "Telerik.Cms.Engine.ContentManager";
            dataSource.SelectMethod = "GetContent";

            // Only a placeholder value is added here; dataSource_Selecting supplies the actual
            // Guid array at select time.
            if (parentId != Guid.Empty)
            {
                dataSource.SelectParameters.Add("parentIDs", (string)null);
            }
            // With a tag filter the select gets a tagName parameter and counts with
            // TaggedContentCount; otherwise it counts with ContentCount.
            if (!String.IsNullOrEmpty(tagFilter))
            {
                dataSource.SelectParameters.Add("tagName", tagFilter);
                dataSource.SelectCountMethod = "TaggedContentCount";
            }
            else
            {
                dataSource.SelectCountMethod = "ContentCount";
            }
            
            // ObjectDataSource passes paging and sorting under these names, so they must match the
            // parameter names of the manager's GetContent and count methods.
            dataSource.MaximumRowsParameterName = "max";
            dataSource.StartRowIndexParameterName = "from";
            dataSource.SortParameterName = "sortExp";

            // The sort is set on the manager itself; with no sort chosen yet the list is ordered
            // by publication date, newest first.
            manager.ContentSortExpression = String.IsNullOrEmpty(this.sortExp) ? "Publication_Date DESC" : this.sortExp;
            dataSource.EnablePaging = true;
            dataSource.Selecting += new ObjectDataSourceSelectingEventHandler(this.dataSource_Selecting);

            dataSource.DeleteMethod = "DeleteContent";
            // The empty GUID is only a default; the deleted row's key from the grid supplies the
            // real ID, which dataSource_Deleting reads to remember the item's name.
            dataSource.DeleteParameters.Add("id", Guid.Empty.ToString());
            dataSource.Deleting += new ObjectDataSourceMethodEventHandler(this.dataSource_Deleting);
            dataSource.Deleted += new ObjectDataSourceStatusEventHandler(this.dataSource_Deleted);

            // Makes the data source use this panel's manager, so the filter and sort set on it
            // apply to the query.
            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(this.dataSource_ObjectCreating);

            // Subscribers may change or replace args.DataSource, but the grid still binds by the
            // ID assigned above, so a replacement must keep the ID "ContentDataSource".
            ObjectDataSourceEventArgs args = new ObjectDataSourceEventArgs(dataSource);
            this.OnListDataSourceSet(args);

            this.listCnt.Controls.Add(args.DataSource);

            // Set after the data source exists but before the grid binds, so the select uses the
            // current search or category filter.
            this.manager.FilterExpression = this.filterExp;
            // -2 marks the status column as not yet searched for; Grid_RowDataBound looks for it
            // on the first data row of this build.
            this.statusRowIndex = -2;
            // Rows are keyed by ID, which grid_SelectedIndexChanged and Grid_RowCommand read back
            // as the item's GUID.
            this.listCnt.Grid.DataKeyNames = new string[] {"ID"};
            this.listCnt.Grid.DataSourceID = dataSource.ID;
            this.listCnt.Grid.RowDataBound += new GridViewRowEventHandler(this.Grid_RowDataBound);
            this.listCnt.Grid.SelectedIndexChanged += new EventHandler(this.grid_SelectedIndexChanged);
            this.listCnt.Grid.RowCreated += new GridViewRowEventHandler(this.Grid_RowCreated);
            this.listCnt.Grid.RowCommand += new GridViewCommandEventHandler(this.Grid_RowCommand);
            this.listCnt.Grid.Sorting += new GridViewSortEventHandler(this.Grid_Sorting);

            // Added to the panel last, after everything inside the container has been wired.
            this.Controls.Add(this.listCnt);
        }

        /// <summary>
        /// Builds the insert, view, edit or history screen of a single item inside one
        /// EditorContainer.
        /// </summary>
        protected virtual void CreateEditView()
        {
            // Insert mode fills this container; View, Edit and History replace it with a fresh one
            // in SetEditContainer.
            this.InitializeEditContainer();

            StagedContent currState = null;
            if (this.itemId != Guid.Empty)
            {
                // The current staged state is fetched only for an existing item; in Insert mode it
                // stays null.
                currState = manager.GetCurrentState(this.itemId, true);
            }
            switch (this.mode)
            {
                case Modes.Insert:
                    // The template is resolved once and cached in insertTemplate; with no Page it
                    // is not loaded here.
                    if (this.insertTemplate == null && this.Page != null)
                    {
                        // An unset InsertTemplatePath falls back to the provider's insert
                        // template; if that file is missing on disk, the built-in form is used.
                        string filePath = string.IsNullOrEmpty(InsertTemplatePath) ? manager.Provider.InsertTemplate : InsertTemplatePath;
                        if (System.IO.File.Exists(this.Page.MapPath(filePath)))
                        {
                            this.insertTemplate = this.Page.LoadTemplate(filePath);
                        }
                        else
                        {
                            this.insertTemplate = new DefaultInsertTemplate(this);
                        }
                    }
                    // A new item has no staged state, so the edit form is built from defaults.
                    this.insertTemplate.InstantiateIn(this.edtrCnt);
                    this.CreateEditForm(null);
                    break;
                case Modes.View:
                    // The tab index matches TabStrip_TabClick: 0 is View, 1 is Edit and 2 is
                    // History.
                    SetEditContainer(0, currState);
                    this.CreateViewForm();
                    break;
                case Modes.Edit:
                    SetEditContainer(1, currState);
                    this.CreateEditForm(currState);
                    break;
                case Modes.History:
                    SetEditContainer(2, currState);
                    this.CreateHistoryForm();
                    break;
            }
            
            // A back button keeps any command name already set. CreateEditForm sets "CancelLeave"
            // before this point in Insert and Edit modes, so only View and History end up with
            // "Leave".
            if (this.edtrCnt.BackButton != null)
            {
                if (string.IsNullOrEmpty(this.edtrCnt.BackButton.CommandName))
                {
                    this.edtrCnt.BackButton.CommandName = "Leave";
                }
                this.edtrCnt.BackButton.Command += new CommandEventHandler(this.button_Command);
            }
            if (this.edtrCnt.BackButton2 != null)
            {
                if (string.IsNullOrEmpty(this.edtrCnt.BackButton2.CommandName))
                {
                    this.edtrCnt.BackButton2.CommandName = "Leave";
                }
                this.edtrCnt.BackButton2.Command += new CommandEventHandler(this.button_Command);
            }


            // Gives the tag editor the provider in every item mode, not only in the edit form.
            if (this.edtrCnt.TagsControl != null)
            {
                this.edtrCnt.TagsControl.ProviderName = this.providerName;
            }
            this.Controls.Add(edtrCnt);
        }

        /// <summary>
        /// Override point for supplying a derived editor container; both CreateEditView and
        /// SetEditContainer call it.
        /// </summary>
        protected virtual void InitializeEditContainer()
        {
            this.EditCnt = new EditorContainer(this);
        }

        /// <summary>
        /// Sets the edit container given specified index. The tabstrip must have been set prior to invoking this method, unless a saved state is used.
        /// </summary>
        /// <param name="idx">Index</param>
        /// <param name="stg">The current state.</param>
        protected virtual void SetEditContainer(int idx, StagedContent stg)
        {
            // The Modify check is made against the given state; it decides whether the Edit tab
            // and page view are shown.
            GlobalPermission modifyPermission = GetPermission(stg);
            bool modify = modifyPermission.CheckDemand(Permissions.Modify);

            // Resolving through the property ensures that the built-in template carries this
            // panel.
            this.editTemplate = this.EditTemplate;

            // Replaces any container created earlier, so the edit template is instantiated into a
            // new, empty container.
            this.InitializeEditContainer();
            this.editTemplate.InstantiateIn(this.edtrCnt);

            if (this.edtrCnt.TabStrip != null)
            {
                RadTabStrip tabStrip = this.edtrCnt.TabStrip;
                // Tab index 1 is Edit: it is hidden without Modify rights and disabled while
                // another user holds the lock.
                if (!modify)
                {
                    tabStrip.Tabs[1].Visible = false;
                }
                // IsDisabled is true only for staged content locked by another user when the
                // current user is not unrestricted.
                if (this.IsDisabled(stg))
                {
                    tabStrip.Tabs[1].Enabled = false;
                }
                tabStrip.SelectedIndex = idx;
                tabStrip.AutoPostBack = true;
                tabStrip.TabClick += new RadTabStripEventHandler(this.TabStrip_TabClick);
            }

            if (this.edtrCnt.MultiPage != null)
            {
                RadMultiPage multiPage = this.edtrCnt.MultiPage;
                if (!modify)
                {
                    multiPage.PageViews[1].Visible = false;
                }
                if (this.IsDisabled(stg))
                {
                    multiPage.PageViews[1].Enabled = false;
                }
                // Only the page view at idx is shown and selected; for idx 2, views 0 and 1 are
                // hidden and view 2 is shown.
                for (int i = 0; i < multiPage.PageViews.Count; i++)
                {
                    RadPageView pageView = multiPage.PageViews[i];
                    if (i == idx)
                    {
                        pageView.Visible = true;
                        pageView.Selected = true;
                    }
                    else
                    {
                        pageView.Visible = false;
                    }
                }
            }
            // The locked warning is optional and is cast from ITextControl to Control to set its
            // visibility.
            Control cont = (Control)this.edtrCnt.LockedWarning;
            if (cont != null)
            {
                if (stg != null)
                {
                    // The warning shows when the item is locked by someone other than the current
                    // user, compared case-insensitively; unlike IsDisabled, it ignores
                    // unrestricted rights.
                    cont.Visible = stg.Locked && !SecurityManager.GetCurrentUserName().Equals(stg.Modifier, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    cont.Visible = false;
                }

                if (cont.Visible)
                {
                    // The warning's template text is used as a format string, with {0} replaced by
                    // the name of the user holding the lock.
                    string format = this.edtrCnt.LockedWarning.Text;
                    this.edtrCnt.LockedWarning.Text = String.Format(format, stg.Modifier);
                }
            }
        }

        /// <summary>
        /// Creates the view form
        /// </summary>
        protected virtual void CreateViewForm()
        {
            // Sets up the read-only view of the current item, its metadata, the edit commands, the
            // FAQ, language and workflow areas.
            GenericContent view = this.edtrCnt.ContentView;
            view.ProviderName = this.manager.Provider.Name;
            // The staged version is shown only while no item is selected; for an existing item the
            // view switches to the published content.
            view.UseStagedVersion = true;
            view.ContentID =itemId;

            IContent content = null;
            if (itemId != Guid.Empty)
            {
                content = manager.GetContent(itemId);
                view.UseStagedVersion = false;
            }

            // Metadata is gathered into key and value pairs and bound to the metadata repeater by
            // ShowMetaData.
            Dictionary<object, object> metaKeysData = this.GetMetaKeysHashTable(content);
            this.ShowMetaData(content, metaKeysData);

            // Edit buttons are shown only with Modify rights on this item, and disabled while
            // another user holds its lock.
            bool modify = this.GetPermission(itemId).CheckDemand(Permissions.Modify);
            bool isEnabled = !IsDisabled(content);

            // Edit buttons must be WebControls for the Visible and Enabled casts; both are routed
            // to button_Command as "Edit".
            if (this.edtrCnt.EditCommand1 != null)
            {
                WebControl control = (WebControl)this.edtrCnt.EditCommand1;
                control.Visible = modify;
                control.Enabled = isEnabled;
                this.edtrCnt.EditCommand1.CommandName = "Edit";
                this.edtrCnt.EditCommand1.Command += new CommandEventHandler(this.button_Command);
            }
            if (this.edtrCnt.EditCommand2 != null)
            {
                WebControl control = (WebControl)this.edtrCnt.EditCommand2;
                control.Visible = modify;
                control.Enabled = isEnabled;
                this.edtrCnt.EditCommand2.CommandName = "Edit";
                this.edtrCnt.EditCommand2.Command += new CommandEventHandler(this.button_Command);
            }

            if (this.edtrCnt.ViewFaqSection != null)
            {
                // showFaq is a global personalization value that defaults to true when it has not
                // been stored.
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.edtrCnt.ViewFaqSection.Visible = showFaq;
                // With the FAQ hidden and localization off, the work area gets the class
                // noInfoColumn once. For example, "area" becomes "area noInfoColumn", and a value
                // that already contains it is left as it is.
                if (!showFaq && !this.manager.Provider.AllowLocalization && this.edtrCnt.WorkAreaSection != null)
                {
                    string classAttribute = this.edtrCnt.WorkAreaSection.Attributes["class"];
                    if (string.IsNullOrEmpty(classAttribute))
                    {
                        classAttribute = string.Empty;
                    }
                    if (!classAttribute.Contains("noInfoColumn"))
                    {
                        classAttribute += " noInfoColumn"; 
                    }
                    this.edtrCnt.WorkAreaSection.Attributes["class"] = classAttribute;
                }
            }
            // The language panel and bar appear only for providers that allow localization.
            if (this.edtrCnt.LanguagePanel != null)
            {
                this.edtrCnt.LanguagePanel.Visible = this.manager.Provider.AllowLocalization;
            }
            if (this.edtrCnt.LanguageBar != null)
            {
                this.edtrCnt.LanguageBar.Visible = this.manager.Provider.AllowLocalization;
                if (this.manager.Provider.AllowLocalization)
                {
                    // Lists the cultures in which this item has versions.
                    IList<CultureInfo> versions = this.manager.Version.GetCultures(this.itemId);

                    // An item that has only an invariant version is also listed under the default
                    // culture, so the bar marks that language as present.
                    if (versions.Contains(CultureInfo.InvariantCulture) && !versions.Contains(global::Telerik.Localization.LocalizationManager.DefaultCulture))
                    {
                        versions.Add(global::Telerik.Localization.LocalizationManager.DefaultCulture);
                    }

                    // The bar takes culture names, one per version, in the same order.
                    string[] langs = new string[versions.Count];
                    for (int i = 0; i < versions.Count; i++)
                    {
                        langs[i] = versions[i].Name;
                    }
                    this.edtrCnt.LanguageBar.SelectedLanguages = langs;
                }
            }
            // Builds the workflow menu for this item last, once the view itself is set up.
            SetWorkflow();
        }

        /// <summary>
        /// Shows and enables the workflow menu for the current item and returns its approval
        /// status; it returns None when the provider has no workflow or no workflow instance is
        /// found.
        /// </summary>
        public ApprovalStatus SetWorkflow()
        {
            // Without workflow the menu is hidden and None is returned.
            if (manager.Provider.AllowWorkflow)
            {
                WorkflowMenu wfMenu = this.EditCnt.Workflow;
                // Prefers the staged state; the published content is used only when no staged
                // state exists.
                IContent content = manager.GetCurrentState(itemId, true);

                if (content == null)
                {
                    content = manager.GetContent(itemId);
                }

                wfMenu.Visible = true;
                // A handler is attached on every call; workflowMenu_Command calls back into this
                // method after a menu action.
                wfMenu.Command += new CommandEventHandler(this.workflowMenu_Command);

                // Only staged content carries a workflow instance ID; otherwise the menu binds
                // without a data source.
                if (content != null && content is StagedContent)
                {
                    wfMenu.DataSource = new Guid[] {((StagedContent) content).WorkflowInstanceId};
                }
                wfMenu.DataBind();

                // The instance found after binding decides the enablement below.
                WorkflowInstance wf = wfMenu.GetWorkflow();

                if (wf != null)
                {
                    ContentWorkflow cwf = (ContentWorkflow) wf.Activity;

                    // Draft needs Modify on the content, ApprovalPending needs Approve, and
                    // Approved needs Publish; other statuses leave Enabled unchanged.
                    switch (cwf.ApprovalStatus)
                    {
                        case ApprovalStatus.Draft:
                            GlobalPermission modifyPermission = GetPermission(content);
                            wfMenu.Enabled = modifyPermission.CheckDemand(Permissions.Modify);
                            break;
                        case ApprovalStatus.ApprovalPending:
                            GlobalPermission approvalPermission = GetPermission();
                            wfMenu.Enabled = approvalPermission.CheckDemand(WorkflowRights.Approve);

                            break;
                        case ApprovalStatus.Approved:
                            GlobalPermission publishPermission = GetPermission();
                            wfMenu.Enabled = publishPermission.CheckDemand(WorkflowRights.Publish);
                            break;
                    }
                    // Returned only when an instance exists; otherwise control falls through to
                    // None.
                    return cwf.ApprovalStatus;
                }
            }
            else
            {
                // With workflow disabled the required menu is still looked up so that it can be
                // hidden.
                this.EditCnt.Workflow.Visible = false;
            }
            return ApprovalStatus.None;
        }

        /// <summary>
        /// Re-evaluates visibility and enablement after a workflow action.
        /// </summary>
        private void workflowMenu_Command(object sender, CommandEventArgs e)
        {
            this.SetWorkflow();
        }

        /// <summary>
        /// Fills the insert or edit form for the current item, or for a new one when itemId is
        /// empty, and wires the save, cancel and back commands.
        /// </summary>
        protected virtual void CreateEditForm(StagedContent currState)
        {
            IContent content = null;
            // Editing an existing item demands Modify on its current state and loads its staged
            // content.
            if (itemId != Guid.Empty)
            {
                GetPermission(currState, Permissions.Modify).Demand();
                content = manager.GetStagedContent(itemId);
            }
            else
            {
                // A new item demands Create rights, starts the editor with a placeholder text and
                // hides the locked warning.
                GetPermission(Permissions.Create).Demand();

                if (this.edtrCnt.Editor != null)
                {
                    this.edtrCnt.Editor.Content = Messages.TypeYourContentHere;
                }
                if (this.edtrCnt.LockedWarning != null)
                {
                    ((Control)this.edtrCnt.LockedWarning).Visible = false;
                }
            }

            // Only the first Name or Title key in MetaKeys order is filled. For keys [Author,
            // Title, Name], the Title field is set and the loop stops.
            foreach (IMetaInfo metaInfo in manager.MetaKeys.Values)
            {
                bool breakCycle = false;
                if (metaInfo.Key == "Name" || metaInfo.Key == "Title")
                {
                    // The field is required only when its key is both mandatory and visible;
                    // otherwise a missing field yields null and is skipped.
                    Control c = edtrCnt.GetField(metaInfo.Key, metaInfo.Mandatory && metaInfo.Visible);

                    ITextControl tb = c as ITextControl;
                    if (tb != null)
                    {
                        // A new item gets the key's default value as a string; an existing item
                        // gets its stored value, or null if it is not a string.
                        tb.Text = content == null? metaInfo.DefaultValue.ToString() : content.GetMetaData(metaInfo.Key) as string;
                    }
                    breakCycle = true;
                }
                if (breakCycle)
                {
                    break;
                }
            }

            // The meta fields control gets the manager, the provider and the content, which is
            // null for a new item.
            this.edtrCnt.MetaFields.ContentManager = manager;
            this.edtrCnt.MetaFields.ProviderName = this.providerName;
            this.edtrCnt.MetaFields.Content = content;

            if (content != null && this.edtrCnt.Editor != null)
            {
                // Stored item links are resolved for editing; the SaveContent command converts
                // them back with LinkParser.UnresolveLinks before storing.
                this.edtrCnt.Editor.Content = LinkParser.ResolveLinks((string)(content.Content), ContentManager.ResolveItemUrl, null, true, false);
            }
            
            // The required first pair is always wired; the optional second pair is wired only when
            // present.
            this.edtrCnt.CancelButton1.CommandName = "Cancel";
            this.edtrCnt.CancelButton1.Command += new CommandEventHandler(this.button_Command);
            this.edtrCnt.SaveButton1.CommandName = "SaveContent";
            this.edtrCnt.SaveButton1.Command += new CommandEventHandler(this.button_Command);
            if (this.edtrCnt.CancelButton2 != null)
            {
                this.edtrCnt.CancelButton2.CommandName = "Cancel";
                this.edtrCnt.CancelButton2.Command += new CommandEventHandler(this.button_Command);
            }
            if (this.edtrCnt.SaveButton2 != null)
            {
                this.edtrCnt.SaveButton2.CommandName = "SaveContent";
                this.edtrCnt.SaveButton2.Command += new CommandEventHandler(this.button_Command);
            }
            // Set before CreateEditView wires the back buttons, so leaving the form runs
            // CancelLeave, which cancels pending changes when the user has Modify rights.
            if (this.edtrCnt.BackButton != null)
            {
                this.edtrCnt.BackButton.CommandName = "CancelLeave";
            }
            if (this.edtrCnt.BackButton2 != null)
            {
                this.edtrCnt.BackButton2.CommandName = "CancelLeave";
            }
            // The tag editor is tied to this item ID, which is Guid.Empty for a new item.
            if (this.edtrCnt.TagsControl != null)
            {
                this.edtrCnt.TagsControl.ProviderName = this.providerName;
                this.edtrCnt.TagsControl.ContentId = this.itemId;
            }

            if (this.edtrCnt.ContentEditorLabel != null)
            {
                // The language label appears only for localizing providers when localization
                // persistence is not File.
                this.edtrCnt.ContentEditorLabel.Visible = this.manager.Provider.AllowLocalization &&
                                                          global::Telerik.Localization.LocalizationManager.PersistenceMode != global::Telerik.Localization.Configuration.PersistenceMode.File;

                // Shows the UI culture's two-letter code, for example "(de)" for a German user
                // interface.
                this.edtrCnt.ContentEditorLabel.InnerText = "(" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ")";
            }

            bool showFaq;
            if (this.edtrCnt.EditFaqSection != null)
            {
                // Same FAQ and work-area handling as in CreateViewForm.
                showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.edtrCnt.EditFaqSection.Visible = showFaq;
                if (!showFaq && !this.manager.Provider.AllowLocalization && this.edtrCnt.WorkAreaSection != null)
                {
                    string classAttribute = this.edtrCnt.WorkAreaSection.Attributes["class"];
                    if (string.IsNullOrEmpty(classAttribute))
                    {
                        classAttribute = string.Empty;
                    }
                    if (!classAttribute.Contains("noInfoColumn"))
                    {
                        classAttribute += " noInfoColumn";
                    }
                    this.edtrCnt.WorkAreaSection.Attributes["class"] = classAttribute;
                }
            }
        }

        /// <summary>
        /// Responds to a url resolution handler
        /// </summary>
        /// <param name="provider">The content provider name</param>
        /// <param name="id">The id of the document</param>
        /// <param name="resolveAsAbsoluteUrl">Whether to resolve the url as absolute. If true then
        /// the application path must be set. This can happen when in non-WC request</param>
        /// <returns></returns>
        private string ResolveItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl)
        {
            // Resolves a link target for an item of a known content provider; otherwise the ID is
            // treated as a site map node key.
            if (ContentManager.Providers.ContainsKey(provider))
            {
                IContent content = ContentManager.Providers[provider].GetContent(id);

                if (content != null)
                {
                    return this.ResolveUrl(content.UrlWithExtension);
                }
            }
            else
            {
                // When the provider name is not a registered content provider, the site map is
                // searched by the ID's string form.
                System.Web.SiteMapNode item = System.Web.SiteMap.Provider.FindSiteMapNodeFromKey(id.ToString());

                if (item != null)
                {
                    return this.ResolveUrl(item.Url);
                }
            }

            // When nothing matches, the result is a readable marker such as "Item not found:
            // [news]" followed by the GUID.
            return "Item not found: [" + provider + "]" + id;
        }


        /// <summary>
        /// Configures the version list for the current item and shows the history tab only when the
        /// provider allows versioning.
        /// </summary>
        protected virtual void CreateHistoryForm()
        {
            bool allowVersioning = this.manager.Provider.AllowVersioning;

            if (allowVersioning)
            {
                if (this.edtrCnt.VersionList != null)
                {
                    VersionList versionList = this.edtrCnt.VersionList;

                    // Rollback is offered only to users with Delete rights on the item;
                    // VersionList_BeforeRollback demands the same right again.
                    versionList.AllowRollback = GetPermission(itemId, Permissions.Delete).CheckDemand();
                    versionList.ItemId = itemId;

                    // Outside the default culture, the history is limited to the current UI
                    // culture's versions.
                    if (this.manager.Provider.AllowLocalization && !global::Telerik.Localization.LocalizationManager.IsDefaultCulture)
                    {
                        versionList.Culture = CultureInfo.CurrentUICulture;
                    }

                    // The version list uses the provider's versioning provider and preview
                    // address.
                    versionList.ProviderName = this.manager.Provider.VersioningProviderName;
                    versionList.PreviewUrl = this.manager.Provider.ContentVersionViewUrl;
                    versionList.BeforeRollback += new EventHandler<RollbackEventArgs>(this.VersionList_BeforeRollback);
                    versionList.AfterRollback += new EventHandler<RollbackEventArgs>(this.VersionList_AfterRollback);
                }
            }

            // Tab index 2 is history, hidden for non-versioning providers even when the tab strip
            // exists.
            if (this.edtrCnt.TabStrip != null)
            {
                this.edtrCnt.TabStrip.Tabs[2].Visible = allowVersioning;
            }
        }

        /// <summary>
        /// Builds the permissions screen, editable only when allowUpdate is true.
        /// </summary>
        protected virtual void CreatePermissionsView(bool allowUpdate)
        {
            if (this.permissionsTemplate == null && this.Page != null)
            {
                // An unset PermissionsTemplatePath falls back to the provider's template; a
                // missing file falls back to the built-in layout.
                string filePath = string.IsNullOrEmpty(PermissionsTemplatePath)? manager.Provider.PermissionsTemplate : PermissionsTemplatePath;
                if (System.IO.File.Exists(this.Page.MapPath(filePath)))
                {
                    this.permissionsTemplate = this.Page.LoadTemplate(filePath);
                }
                else
                {
                    this.permissionsTemplate = new DefaultPermissionsTemplate();
                }
            }

            this.permCnt = new PermissionsContainer(this);
            this.permissionsTemplate.InstantiateIn(this.permCnt);
            // PermSet_Updating demands ChangePermissions before any update is applied.
            this.permCnt.PermSet.Updating += new System.ComponentModel.CancelEventHandler(this.PermSet_Updating);
            if (this.permCnt.FaqSection != null)
            {
                bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
                this.permCnt.FaqSection.Visible = showFaq;
                if (!showFaq && !this.manager.Provider.AllowLocalization && this.permCnt.WorkAreaSection != null)
                {
                    string classAttribute = this.permCnt.WorkAreaSection.Attributes["class"];
                    if (string.IsNullOrEmpty(classAttribute))
                    {
                        classAttribute = string.Empty;
                    }
                    if (!classAttribute.Contains("noInfoColumn"))
                    {
                        classAttribute += " noInfoColumn";
                    }
                    this.permCnt.WorkAreaSection.Attributes["class"] = classAttribute;
                }
            }
            this.Controls.Add(this.permCnt);
            // The permission set receives its item only after the container is in the control
            // tree.
            this.permCnt.PermSet.Item = GetPermissions();
            // Without ChangePermissions the set is shown but disabled.
            this.permCnt.PermSet.Enabled = allowUpdate;
        }

        /// <summary>
        /// Builds the comments list: template, bulk actions, a comments data source over the
        /// manager, search and grid handlers.
        /// </summary>
        private void CreateCommentsList()
        {
            this.cmntsListCnt = new CommentsListContainer(this);

            // Template resolution follows the same path, provider default and built-in fallback as
            // the other screens.
            if (commentsViewTemplate == null && this.Page != null)
            {
                string filePath = string.IsNullOrEmpty(this.CommentsViewTemplatePath) ? manager.Provider.CommentsListTemplate : CommentsViewTemplatePath;
                if (System.IO.File.Exists(this.Page.MapPath(filePath)))
                {
                    this.commentsViewTemplate = this.Page.LoadTemplate(filePath);
                }
                else
                {
                    this.commentsViewTemplate = new DefaulteCommentsViewTemplate();
                }
            }

            this.commentsViewTemplate.InstantiateIn(this.cmntsListCnt);

            // Delete and Modify rights decide which bulk actions and grid columns are visible.
            bool deletePermission = GetPermission().CheckDemand(Permissions.Delete);
            bool modifyPermission = GetPermission().CheckDemand(Permissions.Modify);

            // Without Delete the bulk delete button is hidden; without Modify the visibility and
            // spam buttons are hidden.
            if (!deletePermission)
            {
                (this.CommentsListCnt.DeleteBulk as Control).Visible = false;
            }
            if (!modifyPermission)
            {
                (this.CommentsListCnt.MakeVisibleBulk as Control).Visible = false;
                (this.CommentsListCnt.HideBulk as Control).Visible = false;
                (this.CommentsListCnt.ReportAsSpam as Control).Visible = false;
            }

            // The bulk delete button must be a LinkButton for its confirmation script to be
            // attached.
            if (this.CommentsListCnt.DeleteBulk != null)
            {
                (this.CommentsListCnt.DeleteBulk as LinkButton).Attributes["onclick"] = "return confirm('" + Telerik.Cms.Engine.Resources.Messages.AreYouSureBulk + "');";
            }
            // Every bulk button goes to Bulk_Commands, which switches on these command names.
            this.CommentsListCnt.HideBulk.CommandName = "HideBulk";
            this.CommentsListCnt.HideBulk.Command += new CommandEventHandler(this.Bulk_Commands);

            this.CommentsListCnt.DeleteBulk.CommandName = "DeleteBulk";
            this.CommentsListCnt.DeleteBulk.Command += new CommandEventHandler(this.Bulk_Commands);

            this.CommentsListCnt.MakeVisibleBulk.CommandName = "MakeVisibleBulk";
            this.CommentsListCnt.MakeVisibleBulk.Command += new CommandEventHandler(this.Bulk_Commands);

            this.CommentsListCnt.MarkAsReadBulk.CommandName = "MarkAsReadBulk";
            this.CommentsListCnt.MarkAsReadBulk.Command += new CommandEventHandler(this.Bulk_Commands);

            if (this.CommentsListCnt.ReportAsSpam != null)
            {
                // Spam reporting is wired only when the spam protector is installed, with a
                // confirmation prompt; otherwise the button is hidden.
                if (Protector.IsInstalled)
                {
                    this.CommentsListCnt.ReportAsSpam.CommandName = "ReportAsSpam";
                    (this.CommentsListCnt.ReportAsSpam as LinkButton).Attributes["onclick"] = "return confirm('" +
                                                                               Telerik.Cms.Engine.Resources.Messages
                                                                                       .AreYouSureReport + "');";
                    this.CommentsListCnt.ReportAsSpam.Command += new CommandEventHandler(this.Bulk_Commands);
                }
                else
                {
                    (this.CommentsListCnt.ReportAsSpam as LinkButton).Visible = false;
                }
            }


            // -2 marks the checkbox column as not yet searched for; CommentsGrid_RowDataBound
            // looks for it on the first data row.
            this.chekcRowIndex = -2;

            // The comments grid finds the source through its ID "CommentsDataSource";
            // commentsSource_ObjectCreating supplies this panel's manager.
            ObjectDataSource dataSource = new ObjectDataSource();
            dataSource.ID = "CommentsDataSource";
            dataSource.TypeName = "Telerik.Cms.Engine.ContentManager";
            dataSource.SelectMethod = "GetComments";
            dataSource.SortParameterName = "sortExp";
            // The empty filterExp is a placeholder; commentsSource_Selecting replaces it with
            // commentsFilterExp at select time.
            dataSource.SelectParameters.Add("filterExp", "");
            
            dataSource.Selecting += new ObjectDataSourceSelectingEventHandler(this.commentsSource_Selecting);

            // Without a filter, the comments are grouped by the current parent ID, as
            // "GroupID:<parent id>;".
            if (string.IsNullOrEmpty(commentsFilterExp))
            {
                commentsFilterExp = "GroupID:" + ParentID.ToString() + ";";
            }
            
            // Comments are listed newest first.
            this.manager.CommentsSortExpression = "DateCreated DESC";
            
            // Deletion through the data source is configured only for users with Delete rights.
            if (deletePermission)
            {
                dataSource.DeleteMethod = "DeleteComment";
                dataSource.DeleteParameters.Add("id", Guid.Empty.ToString());
                dataSource.Deleted += new ObjectDataSourceStatusEventHandler(this.commentsSource_Deleted);
            }
            dataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(this.commentsSource_ObjectCreating);

            this.cmntsListCnt.Controls.Add(dataSource);

            // Comment search is wired only when both the search button and the search words box
            // exist.
            if (this.cmntsListCnt.CanSearch)
            {
                ListControl searchField = this.cmntsListCnt.SearchList;
                this.cmntsListCnt.SearchButton.CommandName = "Search";
                this.cmntsListCnt.SearchButton.Command += new CommandEventHandler(this.SearchButton_Command);
            }

            this.cmntsListCnt.CommentsGrid.DataSourceID = dataSource.ID;
            this.cmntsListCnt.CommentsGrid.RowCreated += new GridViewRowEventHandler(this.CommentsGrid_RowCreated);
            this.cmntsListCnt.CommentsGrid.RowDataBound += new GridViewRowEventHandler(this.CommentsGrid_RowDataBound);

            this.cmntsListCnt.CommentsGrid.RowCommand += new GridViewCommandEventHandler(this.CommentsGrid_RowCommand);
            this.cmntsListCnt.CommentsGrid.SelectedIndexChanged += new EventHandler(this.CommentsGrid_SelectedIndexChanged);

            // Column 1 holds the delete action and column 0 the edit check, so the template's
            // column order matters.
            if (!deletePermission)
            {
                cmntsListCnt.CommentsGrid.Columns[1].Visible = false;
            }
            if (!modifyPermission)
            {
                cmntsListCnt.CommentsGrid.Columns[0].Visible = false;
            }

            this.Controls.Add(this.cmntsListCnt);
        }


        /// <summary>
        /// Applies one bulk action to all checked comments and then rebuilds the comments list.
        /// </summary>
        private void Bulk_Commands(object sender, CommandEventArgs e)
        {
            // The selection is read from the grid rows as they stand in this postback.
            List<IComment> list = GetSelectedComments();

            Predicate<IComment> predicate;
            // Hide, make visible and spam demand Modify, delete demands Delete, and the read
            // markers need no extra right.
            switch (e.CommandName)
            {
                case "HideBulk":
                    GetPermission(Permissions.Modify).Demand();
                    predicate = delegate(IComment comment)
                    {
                        comment.Visible = false;
                    };
                    this.manager.Provider.BulkUpdate(list, predicate);
                    break;
                case "MakeVisibleBulk":
                    GetPermission(Permissions.Modify).Demand();
                    predicate = delegate(IComment comment)
                    {
                        comment.Visible = true;
                    };
                    this.manager.Provider.BulkUpdate(list, predicate);
                    break;
                case "DeleteBulk":
                    GetPermission(Permissions.Delete).Demand();
                    this.manager.Provider.BulkDelete(list);
                    break;
                // Read markers are stored for the current user only.
                case "MarkAsReadBulk":
                    this.manager.MarkCommentsAsRead(list, SecurityManager.GetCurrentUserName());
                    break;
                case "MarkAsUnreadBulk":
                    this.manager.MarkCommentsAsUnread(list, SecurityManager.GetCurrentUserName());
                    break;
                case "ReportAsSpam":
                    GetPermission(Permissions.Modify).Demand();
                    this.manager.Provider.BulkSpam(list);
                    break;
            }
            // Rebuilds the list so that the changes show; the comments filter is kept because the
            // target mode is CommentsView.
            Mode = Modes.CommentsView;
        }

        /// <summary>
        /// Collects the comments whose "rowCheck" checkbox is ticked, in grid row order.
        /// </summary>
        private List<IComment> GetSelectedComments()
        {
            List<IComment> commentsList = new List<IComment>();

            GridView commentsGrid = CommentsListCnt.CommentsGrid;

            // Keys come from the grid's DataKeys, so the comments template must set the grid's
            // DataKeyNames; CreateCommentsList does not set them.
            foreach (GridViewRow row in commentsGrid.Rows)
            {
                CheckBox chbox = row.FindControl("rowCheck") as CheckBox;
                if (chbox != null)
                {
                    // Each checked row's key is loaded back from the manager as a comment.
                    if (chbox.Checked)
                        commentsList.Add(manager.GetComment((Guid)commentsGrid.DataKeys[row.RowIndex].Value));
                }
            }
            return commentsList;
        }


        /// <summary>
        /// Builds the comment editor for commentId and fills it from the stored comment.
        /// </summary>
        private void CreateCommentsEdit()
        {
            this.cmntsEditCnt = new CommentsEditContainer(this);

            IComment cmnt = null;
            // With no comment selected, the form is built but left unfilled.
            if (commentId != Guid.Empty)
            {
                cmnt = manager.GetComment(commentId);
            }

            if (this.commentsEditTemplate == null && this.Page != null)
            {
                string filePath = string.IsNullOrEmpty(this.CommentsEditTemplatePath) ? manager.Provider.CommentsEditTemplate : CommentsEditTemplatePath;
                if (System.IO.File.Exists(this.Page.MapPath(filePath)))
                {
                    this.commentsEditTemplate = this.Page.LoadTemplate(filePath);
                }
                else
                {
                    this.commentsEditTemplate = new DefaulteCommentsEditTemplate();
                }
            }
            // The edit container's getters require their controls, so a template that supplies
            // them has to be instantiated before the wiring below.
            if (this.commentsEditTemplate != null)
            {
                this.commentsEditTemplate.InstantiateIn(this.cmntsEditCnt);
            }

            // The back and cancel buttons share the "Cancel" command, which returns to the
            // comments list.
            this.cmntsEditCnt.BackButton.CommandName = "Cancel";
            this.cmntsEditCnt.BackButton.Command += new CommandEventHandler(this.CommentsButtons_Command);

            this.cmntsEditCnt.ParentLink.CommandName = "ShowParent";
            this.cmntsEditCnt.ParentLink.Command += new CommandEventHandler(this.CommentsButtons_Command);

            this.cmntsEditCnt.SaveBtn.CommandName = "Save";
            this.cmntsEditCnt.SaveBtn.Command += new CommandEventHandler(this.CommentsButtons_Command);

            this.cmntsEditCnt.CancelBtn.CommandName = "Cancel";
            this.cmntsEditCnt.CancelBtn.Command += new CommandEventHandler(this.CommentsButtons_Command);

            if (cmnt != null)
            {
                // The parent link shows the parent item's default meta field, when it has a value.
                object parentTitle = cmnt.Parent.GetMetaData(this.manager.Provider.DefaultMetaField);

                if (parentTitle != null)
                {
                    this.cmntsEditCnt.ParentLink.Text = parentTitle.ToString();
                }
                this.cmntsEditCnt.CommentText.Text = cmnt.Text;
                this.cmntsEditCnt.AuthorText.Text = cmnt.Author;
                this.cmntsEditCnt.EmailText.Text = cmnt.Email;
                this.cmntsEditCnt.WebSiteText.Text = cmnt.WebSite;
                // The list item values "Visible" and "Hidden" must exist in the template's
                // visibility list.
                this.cmntsEditCnt.CommentVisibility.SelectedValue = cmnt.Visible ? "Visible" : "Hidden";
            }

            this.Controls.Add(this.cmntsEditCnt);
        }

        /// <summary>
        /// Returns true only for staged content locked by another user when the current user is not
        /// unrestricted; null or non-staged input gives false.
        /// </summary>
        public virtual bool IsDisabled(IContent currState)
        {
            bool isDisabled = false;

            // For example, content locked by another user is disabled for a restricted user but
            // stays enabled for an unrestricted one, and content locked by the current user is
            // never disabled here.
            if (currState != null && currState is StagedContent)
            {
                isDisabled = ((StagedContent)currState).Locked
                             && !SecurityManager.GetCurrentUserName().Equals(((StagedContent)currState).Modifier, StringComparison.OrdinalIgnoreCase)
                             && !SecurityManager.IsCurrentUserUnrestricted();
            }
            return isDisabled;
        }

        /// <summary>
        /// create the tags container of the tags management page
        /// </summary>
        private void CreateTagsView()
        {
            // The tags screen is a single management control added straight to the panel, without
            // a container.
            TagsManagement tagsManagement = new TagsManagement();
            tagsManagement.ProviderName = this.providerName;

            // A set parent limits the tags to that parent's content.
            if (this.ParentID != Guid.Empty)
            {
                tagsManagement.ParentIds = new Guid[] { this.ParentID };
            }

            // Choosing a tag calls tagsManagement_TagFilter, which switches back to a filtered
            // list.
            tagsManagement.TagFilter += new EventHandler<StringFilterEventArgs>(tagsManagement_TagFilter);

            this.Controls.Add(tagsManagement);
        }

        /// <summary>
        /// create the categories container of the categories management page
        /// </summary>
        private void CreateCategoriesView()
        {
            // The categories screen mirrors the tags screen and reports its choice through
            // categoriesManagment_CategoryFilter.
            CategoriesManagement categoriesManagement = new CategoriesManagement();
            categoriesManagement.ProviderName = this.providerName;
            if (this.ParentID != Guid.Empty)
            {
                categoriesManagement.ParentIDs = new Guid[] { this.ParentID };
            }
            categoriesManagement.CategoryFilter += new EventHandler<StringFilterEventArgs>(categoriesManagment_CategoryFilter);
            this.Controls.Add(categoriesManagement);
        }


        /// <summary>
        /// Shows the metadata received and manages metadata repeater events
        /// </summary>
        /// <param name="stg">The content received</param>
        /// <param name="dataSource">the metadata collection</param>
        protected virtual void ShowMetaData(IContent stg, object dataSource)
        {
            // The repeater receives key and value pairs, which ItemMetaData_ItemDataBound writes
            // into its labels.
            this.edtrCnt.ItemMetaData.DataSource = dataSource;
            this.edtrCnt.ItemMetaData.ItemDataBound += new RepeaterItemEventHandler(ItemMetaData_ItemDataBound);
            this.edtrCnt.ItemMetaData.DataBind();

            // The comment count link shows the item's comment total and opens its comments through
            // CommentsButtons_Command.
            if (this.edtrCnt.CommentsCount != null)
            {
                this.edtrCnt.CommentsCount.Text = stg.Comments.Count.ToString();
                this.edtrCnt.CommentsCount.CommandName = "ShowComments";
                this.edtrCnt.CommentsCount.Command += new CommandEventHandler(CommentsButtons_Command);
            }
        }

        /// <summary>
        /// Gets the meta data for display in the content view
        /// </summary>
        /// <param name="stg"></param>
        /// <returns></returns>
        protected virtual Dictionary<object, object> GetMetaKeysHashTable(IContent stg)
        {
            // Builds the label and value pairs for the view screen and writes the item's Name or
            // Title into the name label along the way.
            Dictionary<object, object> metaKeys = new Dictionary<object, object>();

            // The metadata keys are copied into an array so they can be sorted with
            // ValueTypeComparer before display.
            IMetaInfo[] metaInfos = new IMetaInfo[manager.GetMetaKeys(stg).Values.Count];
            manager.GetMetaKeys(stg).Values.CopyTo(metaInfos, 0);
            // The sort order decides the order of the metadata rows, since the dictionary is
            // filled in this order.
            Array.Sort(metaInfos, new ValueTypeComparer());
                     
            foreach (IMetaInfo metaInfo in metaInfos)
            {
                // Name and Title feed the item name label instead of the table; if both are
                // present, the one later in sort order wins.
                if (metaInfo.Key == "Name" || metaInfo.Key == "Title")
                {
                    object tempKey = stg.GetMetaData(metaInfo.Key);
                    if (tempKey != null)
                    {
                        this.edtrCnt.ItemName.Text = tempKey.ToString();
                    }
                }
                else if (metaInfo.Key != "BlogID" && metaInfo.Visible)
                {
                    // BlogID and invisible keys are left out of the table.
                    object tempKey = metaInfo.Key;
                    object tempValue = "";
                    // Underscores become spaces for display; for example, "Publication_Date" is
                    // shown as "Publication Date".
                    tempKey = tempKey.ToString().Replace("_", " ");

                    // Keys without a value appear with an empty string.
                    if (stg.GetMetaData(metaInfo.Key) != null)
                    {
                        if (metaInfo.ValueType == MetaValueTypes.DateTime)
                        {
                            // Dates use the pattern "dd MMM yyyy, hh:mm:tt" in the current
                            // culture.
                            tempValue = Convert.ToDateTime(stg.GetMetaData(metaInfo.Key)).ToString("dd MMM yyyy, hh:mm:tt");
                        }
                        else
                        {
                            tempValue = stg.GetMetaData(metaInfo.Key);
                        }
                    }
                    // Two keys that become the same label after underscores are replaced, such as
                    // "A_B" and "A B", would make Add throw.
                    metaKeys.Add(tempKey, tempValue);
                }
            }

            return metaKeys;
        }

        /// <summary>
        /// Builds an absolute http address from the current request's host, port and application
        /// path.
        /// </summary>
        protected string GetFullAppPath()
        {
            int port = this.Context.Request.Url.Port;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The scheme is fixed to http regardless of the request.
            sb.Append("http://");
            sb.Append(System.Web.VirtualPathUtility.RemoveTrailingSlash(this.Context.Request.Url.Host));
            // Port 80 is left out; for port 8080 and application path "/cms" the result ends in
            // ":8080/cms".
            if (port != 80)
            {
                sb.Append(":");
                sb.Append(port);
            }
            // The application path's trailing slash is removed, so callers can append paths that
            // begin with "/".
            sb.Append(System.Web.VirtualPathUtility.RemoveTrailingSlash(this.Context.Request.ApplicationPath));

            return sb.ToString();
        }

        /// <summary>
        /// These virtual wrappers route every permission lookup of the panel through the manager,
        /// so a subclass can redirect them in one place.
        /// </summary>
        protected virtual GlobalPermissions GetPermissions()
        {
            return manager.Permissions;
        }

        protected virtual GlobalPermission GetPermission()
        {
            return manager.GetPermission();
        }

        protected virtual GlobalPermission GetPermission(int requestRights)
        {
            return manager.GetPermission(requestRights);
        }

        protected virtual GlobalPermission GetPermission(Guid contentOwnerId)
        {
            return manager.GetPermission(contentOwnerId);
        }

        protected virtual GlobalPermission GetPermission(Guid contentOwnerId, int requestRights)
        {
            return manager.GetPermission(contentOwnerId, requestRights);
        }

        protected virtual GlobalPermission GetPermission(IContent contentOwner)
        {
            return manager.GetPermission(contentOwner);
        }

        protected virtual GlobalPermission GetPermission(IContent contentOwner, int requestRights)
        {
            return manager.GetPermission(contentOwner, requestRights);
        }

        #endregion

        #region 'Active' control registration

        /// <summary>
        /// Fills the parent filter at select time so that the current parentId, restored from
        /// control state, is used.
        /// </summary>
        protected virtual void dataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            if (this.parentId != Guid.Empty)
            {
                e.InputParameters["parentIDs"] = new Guid[] {this.parentId};
            }
        }

        /// <summary>
        /// Tab indexes 0, 1 and 2 map to View, Edit and History; the Mode setter rebuilds the
        /// screen for the chosen tab.
        /// </summary>
        private void TabStrip_TabClick(object sender, RadTabStripEventArgs e)
        {
            switch (e.Tab.Index)
            {
                case 0:
                    Mode = Modes.View;
                    break;
                case 1:
                    Mode = Modes.Edit;
                    break;
                case 2:
                    Mode = Modes.History;
                    break;
            }
        }
        
        /// <summary>
        /// Empty hook that subclasses can override to adjust rows as they are created.
        /// </summary>
        protected virtual void Grid_RowCreated(object sender, GridViewRowEventArgs e)
        {
        }

        /// <summary>
        /// For each data row, fills the status text, marks locked rows, and enables or disables the
        /// edit and delete cells from lock state and rights.
        /// </summary>
        protected virtual void Grid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                IContent row = (IContent) e.Row.DataItem;
                // The current staged state, when one exists, replaces the bound item for status
                // and permission checks.
                StagedContent stg = manager.GetCurrentState(row.ID, false, true);

                if (stg != null)
                {
                    row = stg;
                }

                ITextControl statusField = null;

                // The status column is searched for once per build: -1 after the search means none
                // was found, and 0 or more is the cell index reused for later rows.
                if (this.statusRowIndex == -2)
                {
                    this.statusRowIndex = -1;
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        TableCell cell = e.Row.Cells[i];
                        Control statusControl = cell.FindControl("statusMessage");

                        if (statusControl != null)
                        {
                            this.statusRowIndex = i;
                            statusField = (ITextControl) statusControl;
                            break;
                        }
                    }
                }
                // Rows after the first reuse the cached column index to find their "statusMessage"
                // control.
                if (this.statusRowIndex > -1 && statusField == null)
                {
                    statusField = (ITextControl) e.Row.Cells[this.statusRowIndex].FindControl("statusMessage");
                }

                if (statusField != null)
                {
                    if (stg != null)
                    {
                        // A lock takes precedence: the status reads the LockedBy text with the
                        // name of the user holding the lock.
                        if (stg.Locked)
                        {
                            statusField.Text = String.Format(Messages.LockedBy, stg.Modifier);
                        }
                        else if (manager.Provider.AllowWorkflow)
                        {
                        
                            // With workflow, a running instance's approval status is shown;
                            // without an instance, the staged status is mapped to the Draft or
                            // Published texts or shown by name.
                            WorkflowInstance wf = WorkflowRuntime.Instance.GetWorkflow(stg.WorkflowInstanceId);
                            if (wf != null)
                            {
                                ContentWorkflow cwf = (ContentWorkflow) wf.Activity;
                                statusField.Text = cwf.ApprovalStatus.ToString();
                            }
                            else
                            {
                                switch (stg.Status)
                                {
                                    case ContentStatus.Draft:
                                        statusField.Text = Messages.Draft;
                                        break;
                                    case ContentStatus.Published:
                                        statusField.Text = Messages.Published;
                                        break;
                                    default:
                                        statusField.Text = stg.Status.ToString();
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Without workflow, any staged state is reported as Published.
                            statusField.Text = Messages.Published;
                        }
                    }
                    else
                    {
                        // Items without staged state show their own status name.
                        statusField.Text = row.Status.ToString();
                    }
                }

                // The cms_locked CSS class marks rows locked by any user, including the current
                // one.
                if (stg != null && stg.Locked)
                {
                    e.Row.CssClass = "cms_locked";
                }

                // Cell 0 is the edit cell and cell 1 the delete cell; both are disabled while
                // another user holds the lock.
                if (IsDisabled(row))
                {
                    e.Row.Cells[0].Enabled = false;
                    e.Row.Cells[1].Enabled = false;
                    e.Row.Cells[1].CssClass = "gridActions deleteDis";
                }
                else
                {
                    // Otherwise the edit cell follows Modify rights and the delete cell follows
                    // Delete rights on this item.
                    GlobalPermission permission = GetPermission(row);
                    e.Row.Cells[0].Enabled = permission.CheckDemand(Permissions.Modify);

                    if (!permission.CheckDemand(Permissions.Delete))
                    {
                        e.Row.Cells[1].Enabled = false;
                        e.Row.Cells[1].CssClass = "gridActions deleteDis";
                    }
                    else
                    {
                        // When deletion is allowed, cell 1 must contain a LinkButton with ID
                        // "cmdDelete", which gets a confirmation prompt.
                        LinkButton link = e.Row.Cells[1].FindControl("cmdDelete") as LinkButton;
                        link.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this item?');");

                    }
                }
            }
        }

        /// <summary>
        /// After a rollback, providers without workflow publish the restored version directly.
        /// </summary>
        private void VersionList_AfterRollback(object sender, RollbackEventArgs e)
        {
            // With workflow, the restored version is left for the workflow to publish.
            if (!manager.Provider.AllowWorkflow)
            {
                manager.PublishContent(e.ItemID);
            }
            // Clearing the flag makes the next EnsureChildControls call rebuild the history screen
            // with the restored version.
            base.ChildControlsCreated = false;
            message = String.Format(Messages.SuccessfullRollback_Message, e.Version);
        }

        /// <summary>
        /// Checks the same Delete right that CreateHistoryForm used to offer rollback.
        /// </summary>
        private void VersionList_BeforeRollback(object sender, RollbackEventArgs e)
        {
            GetPermission(e.ItemID, Permissions.Delete).Demand();
        }

        /// <summary>
        /// Selecting a row opens that item in Edit mode; itemId is set before Mode because the
        /// setter reads it.
        /// </summary>
        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.itemId = (Guid) ((GridView) sender).SelectedValue;
            this.Mode = Modes.Edit;
        }

        /// <summary>
        /// Handles the grid's View and ShowComments row commands.
        /// </summary>
        protected virtual void Grid_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "View")
            {
                // For View, the command argument is the row index, which is mapped to the item ID
                // through DataKeys.
                int itemIndex = Int32.Parse((string) e.CommandArgument);
                this.itemId = (Guid) ((GridView) sender).DataKeys[itemIndex].Value;
                Mode = Modes.View;
            }
            else if (e.CommandName == "ShowComments")
            {
                // The mode is switched first and the filter set afterwards; the filter still
                // applies because commentsSource_Selecting reads the field when the grid selects.
                Mode = Modes.CommentsView;
                commentsFilterExp = "ParentID:" + e.CommandArgument.ToString() + ";";
            }
        }

        /// <summary>
        /// Stores the sort for the next build; for example, sorting on Title in descending order
        /// gives "Title DESC".
        /// </summary>
        protected virtual void Grid_Sorting(object sender, GridViewSortEventArgs e)
        {
            this.sortExp = e.SortExpression +
                           (e.SortDirection == SortDirection.Descending ? " DESC" : " ASC");
        }

        /// <summary>
        /// Hands the data source this panel's configured manager instead of letting it create a new
        /// one.
        /// </summary>
        protected virtual void dataSource_ObjectCreating(object sender, System.Web.UI.WebControls.ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = manager;
        }

        /// <summary>
        /// Remembers the item's default meta field value before it is deleted, so
        /// dataSource_Deleted can name it in the message.
        /// </summary>
        private void dataSource_Deleting(object sender, ObjectDataSourceMethodEventArgs e)
        {
            IContent content = this.manager.GetContent((Guid) e.InputParameters[0]);
            object title = content.GetMetaData(this.manager.Provider.DefaultMetaField);
            if (title != null)
            {
                deletedItemName = title.ToString();
            }
        }

        /// <summary>
        /// The message names the deleted item when a name was captured, and uses a generic text
        /// otherwise.
        /// </summary>
        private void dataSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            if (!String.IsNullOrEmpty(deletedItemName))
            {
                message = String.Format(Messages.SuccessfullDeleteName_Message, deletedItemName);
            }
            else
            {
                message = Messages.SuccessfullDelete_Message;
            }
        }

        /// <summary>
        /// Central handler for the list and item buttons; each case updates state and assigns Mode,
        /// which rebuilds the screen.
        /// </summary>
        protected virtual void button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Edit":
                    Mode = Modes.Edit;
                    break;
                case "Cancel":
                    // Cancel discards pending changes only when the item is locked and the user
                    // has Modify rights.
                    StagedContent cont = manager.GetCurrentState(this.itemId);
                    if (cont != null)
                    {
                        if (cont.Locked && GetPermission(itemId, Permissions.Modify).CheckDemand())
                        {
                            manager.CancelChanges(itemId);
                        }
                    }
                    // A cancelled new item returns to the list; an existing item returns to its
                    // view.
                    this.Mode = this.itemId == Guid.Empty ? Modes.List : Modes.View;
                    break;
                case "CancelLeave":
                    // Leaving the edit form cancels pending changes whenever the user has Modify
                    // rights, then returns to the list.
                    if (GetPermission(itemId, Permissions.Modify).CheckDemand())
                    {
                        manager.CancelChanges(itemId);
                    }

                    this.itemId = Guid.Empty;
                    Mode = Modes.List;
                    break;
                // Leave returns to the list without touching the item.
                case "Leave":
                    this.itemId = Guid.Empty;
                    this.Mode = Modes.List;
                    break;
                // Starts a new item; Insert mode builds the form with an empty item ID.
                case "CreateNew":
                    this.itemId = Guid.Empty;
                    Mode = Modes.Insert;
                    break;
                case "Search":
                    // An empty search box clears the filter, so the grid shows every item again.
                    this.filterExp = string.Empty;
                    ITextControl search = this.listCnt.SearchWords;
                    ListControl searchField = this.listCnt.SearchField;
                    // For example, the field Title (ShortText) with the words "launch" gives
                    // "Title ~ launch", while a DateTime field gives "key = text".
                    if (searchField != null && search != null && search.Text.Length > 0)
                    {
                        this.filterExp = searchField.SelectedValue;
                        // The selected value is a metadata key, as placed in the field list by
                        // CreateListView.
                        switch (this.manager.MetaKeys[searchField.SelectedValue].ValueType)
                        {
                            case MetaValueTypes.LongText:
                            case MetaValueTypes.ShortText:
                                this.filterExp += " ~ ";
                                break;
                            default:
                                this.filterExp += " = ";
                                break;
                        }

                        // The typed words are appended unchanged after the operator.
                        this.filterExp += search.Text;
                    }
                    // The grid is bound again at once so that the results appear in this response.
                    this.manager.FilterExpression = this.filterExp;
                    this.listCnt.Grid.DataBind();
                    break;
                case "SaveContent":
                    // Creates or updates the item from the form, saves it, and then shows it in
                    // View mode.
                    bool isNew = false;
                    RadEditor editor = null;

                    if (this.edtrCnt.Editor != null)
                    {
                        editor = this.edtrCnt.Editor;
                    }

                    IContent stg;
                    // A new item demands Create rights, is created as text/html, and its ID
                    // becomes the selected item so that the View mode which follows shows it.
                    if (this.itemId == Guid.Empty)
                    {
                        isNew = true;
                        GetPermission(Permissions.Create).Demand();

                        stg = manager.CreateContent("text/html");
                        itemId = stg.ID;
                        message = Messages.SuccessfullNewItem_Message;
                    }
                    else
                    {
                        // An existing item is loaded as staged content, and Modify rights on it
                        // are demanded.
                        stg = manager.GetStagedContent(this.itemId);
                        GetPermission(stg, Permissions.Modify).Demand();
                    }


                    // Links are converted back to their stored form before the editor content is
                    // kept.
                    if (editor != null)
                    {
                        stg.Content = LinkParser.UnresolveLinks(editor.Content);
                    }
                    // The category count cache is invalidated for the category the item held
                    // before the meta fields are saved onto it.
                    if (this.manager.MetaKeys.ContainsKey("Category"))
                    {
                        if (stg.GetMetaData("Category") != null)
                            this.manager.InvalidateCategoryCountCache(stg.GetMetaData("Category").ToString());
                    }

                    // As in CreateEditForm, only the first Name or Title key is copied from its
                    // field.
                    foreach (IMetaInfo metaInfo in this.manager.MetaKeys.Values)
                    {
                        bool breakCycle = false;
                        if (metaInfo.Key == "Name" || metaInfo.Key == "Title")
                        {
                            Control c = edtrCnt.GetField(metaInfo.Key, metaInfo.Mandatory);
                            ITextControl tb = c as ITextControl;
                            if (tb != null)
                            {
                                stg.SetMetaData(metaInfo.Key, tb.Text);
                            }
                            breakCycle = true;
                        }
                        if (breakCycle)
                        {
                            break;
                        }
                    }

                    // The meta fields control saves its values onto this same content object.
                    this.edtrCnt.MetaFields.Content = stg;
                    this.edtrCnt.MetaFields.SaveContent();

                    // The success message names the item by its default meta field when the
                    // provider defines one.
                    if (!String.IsNullOrEmpty(this.manager.Provider.DefaultMetaField))
                    {
                        message = String.Format(Messages.SuccessfullSaveName_Message,
                                                stg.GetMetaData(this.manager.Provider.DefaultMetaField));
                    }
                    else
                    {
                        message = String.Format(Messages.SuccessfullSave_Message);
                    }

                    // Tags are saved against the item ID before the item itself is saved.
                    if (this.edtrCnt.TagsControl != null)
                    {
                        this.edtrCnt.TagsControl.SaveTags(stg.ID);
                    }

                    // The item is stored under the current parent, which may be Guid.Empty.
                    stg.ParentID = this.parentId;
                    this.manager.SaveContent(stg);
                    // Only the first save of a new item calls Pingback.
                    if (isNew)
                    {
                        this.Pingback(stg);
                    }
                    // Shows the saved item and refreshes the command panel.
                    this.Mode = Modes.View;
                    this.CommandPanels[0].Refresh();
                    break;
            }
        }

        /// <summary>
        /// Empty hook called once after a new item is first saved.
        /// </summary>
        protected virtual void Pingback(IContent content)
        {
        }

        /// <summary>
        /// Demands ChangePermissions against the permission set being edited before the update goes
        /// ahead.
        /// </summary>
        private void PermSet_Updating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The check is built from the set's own Item, not from the manager's permissions.
            GlobalPermission permissionChecker = new GlobalPermission((GlobalPermissions)this.permCnt.PermSet.Item, Permissions.ChangePermissions);
            permissionChecker.Demand();
            message = Messages.PermissionsChanged_Message;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Writes each pair from GetMetaKeysHashTable into the "lblKey" and "lblValue" labels when
        /// those labels exist.
        /// </summary>
        protected virtual void ItemMetaData_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items carry no pair and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                ITextControl lbl = (ITextControl) e.Item.FindControl("lblKey");
                if (lbl != null)
                {
                    lbl.Text = ((KeyValuePair<object, object>) e.Item.DataItem).Key.ToString();
                }
                ITextControl lblv = (ITextControl) e.Item.FindControl("lblValue");
                if (lblv != null)
                {
                    lblv.Text = ((KeyValuePair<object, object>) e.Item.DataItem).Value.ToString();
                }
            }
        }

        #endregion

        #region Comments Edit

        /// <summary>
        /// Supplies the current comments filter at select time, after any handler in this request
        /// has changed it.
        /// </summary>
        private void commentsSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            e.InputParameters["filterExp"] = this.commentsFilterExp;
        }

        /// <summary>
        /// Same manager hand-off as for the content list.
        /// </summary>
        private void commentsSource_ObjectCreating(object sender, System.Web.UI.WebControls.ObjectDataSourceEventArgs e)
        {
            e.ObjectInstance = manager;
        }

        /// <summary>
        /// The message is shown by SetMessage in the comments view.
        /// </summary>
        private void commentsSource_Deleted(object sender, ObjectDataSourceStatusEventArgs e)
        {
            message = Messages.SuccessfullCommentDelete_Message;
        }

        /// <summary>
        /// Handles the comment editor's buttons and the comment count link in the item view.
        /// </summary>
        private void CommentsButtons_Command(object sender, CommandEventArgs e)
        {
            // The comment is loaded for every command, including ShowComments, where commentId may
            // be empty.
            IComment cmnt = manager.GetComment(commentId);

            switch (e.CommandName)
            {
                case "Cancel":
                    Mode = Modes.CommentsView;
                    break;
                case "Save":
                    // Saving needs Modify rights; the form values are copied only when the comment
                    // exists.
                    GetPermission(Permissions.Modify).Demand();
                    if (cmnt != null)
                    {
                        cmnt.Text = this.cmntsEditCnt.CommentText.Text;
                        cmnt.Author = this.cmntsEditCnt.AuthorText.Text;
                        cmnt.Email = this.cmntsEditCnt.EmailText.Text;
                        if (this.cmntsEditCnt.WebSiteText.Text.StartsWith("http://"))
                        {
                            cmnt.WebSite = this.cmntsEditCnt.WebSiteText.Text;
                        }
                        else if (!string.IsNullOrEmpty(this.cmntsEditCnt.WebSiteText.Text))
                        {
                            cmnt.WebSite = "http://" + this.cmntsEditCnt.WebSiteText.Text;
                        }
                        // Visibility is true only when the list's selected value is "Visible".
                        cmnt.Visible = this.cmntsEditCnt.CommentVisibility.SelectedValue == "Visible" ? true : false;
                    }
                    manager.SaveComment(cmnt);
                    Mode = Modes.CommentsView;
                    message = Messages.CommentSave_Message;

                    break;
                case "ShowParent":
                    // Opens the parent item of the comment in View mode.
                    itemId = cmnt.Parent.ID;
                    Mode = Modes.View;
                    break;
                case "ShowComments":
                    // The filter is set before the mode change, and the CommentsView mode keeps
                    // it.
                    CommentsFilterExpression = "ParentID:" + itemId.ToString() + ";";
                    Mode = Modes.CommentsView;
                    this.CommandPanels[0].Refresh();
                    break;

            }
        }

        /// <summary>
        ///  Recognize if comment is read or not and if found to be not read then put the readComment link button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommentsGrid_RowCreated(object sender, GridViewRowEventArgs e)
        {
            // For each data row, shows or hides the read, emphasis and visibility controls and
            // wires their commands.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The row's comment is loaded through the grid's data key for that row index.
                IComment cmnt = manager.GetComment((Guid)((GridView)sender).DataKeys[e.Row.RowIndex].Value);

                foreach (TableCell cell in e.Row.Cells)
                {
                    Control c = cell.FindControl("readComment");
                    // The current user decides whether the comment counts as read.
                    string username = UserManager.GetCurrentUserName();
                    if (c != null && c is IButtonControl)
                    {
                        // The read link is hidden for the comment just read in this request, or
                        // for short comments the user has already read; otherwise it is wired to
                        // btn_Command with the comment's ID.
                        if (cmnt.ID == readCommentId || (cmnt.Text.Length < 34 && cmnt.IsReadByUser(username)))
                        {
                            c.Visible = false;
                        }
                        else
                        {
                            IButtonControl btn = c as IButtonControl;
                            btn.CommandArgument = cmnt.ID.ToString();
                            btn.Command += new CommandEventHandler(this.btn_Command);
                        }
                    }

                    // The emphasis markers follow the same rule as the read link.
                    c = cell.FindControl("emStart");
                    if (c != null)
                    {
                        if (cmnt.ID == readCommentId || (cmnt.Text.Length < 34 && cmnt.IsReadByUser(username)))
                        {
                            c.Visible = false;
                        }
                    }
                    c = cell.FindControl("emEnd");
                    if (c != null)
                    {
                        if (cmnt.ID == readCommentId || (cmnt.Text.Length < 34 && cmnt.IsReadByUser(username)))
                        {
                            c.Visible = false;
                        }
                    }

                    // The hide link is wired for visible comments and the make-visible link for
                    // hidden ones, both routed to visStatus_Command.
                    c = cell.FindControl("hide");
                    if (c != null && c is IButtonControl && cmnt.Visible == true)
                    {
                        c.Visible = true;
                        IButtonControl link = c as IButtonControl;
                        link.CommandName = "hide";
                        link.CommandArgument = cmnt.ID.ToString();
                        link.Command += new CommandEventHandler(this.visStatus_Command);
                    }

                    // A hidden comment gets the make-visible link instead, with the same wiring.
                    c = cell.FindControl("makeVisible");
                    if (c != null && c is IButtonControl && cmnt.Visible == false)
                    {
                        c.Visible = true;
                        IButtonControl link = c as IButtonControl;
                        link.CommandName = "makeVisible";
                        link.CommandArgument = cmnt.ID.ToString();
                        link.Command += new CommandEventHandler(this.visStatus_Command);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles one comment's visibility after demanding Modify rights.
        /// </summary>
        private void visStatus_Command(object sender, CommandEventArgs e)
        {
            GetPermission(Permissions.Modify).Demand();
            IComment currComment = manager.GetComment(new Guid((string)e.CommandArgument));
            switch (e.CommandName)
            {
                case "hide":
                    currComment.Visible = false;
                    break;
                case "makeVisible":
                    currComment.Visible = true;
                    break;
            }
            this.manager.SaveComment(currComment);
            // The grid is rebuilt at once so that the new state shows.
            this.RecreateChildControls();
            // Keeps the user's scroll position after the postback.
            this.Page.MaintainScrollPositionOnPostBack = true;
        }

        /// <summary>
        /// On read comment link button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Command(object sender, CommandEventArgs e)
        {
            // Marks the comment read for the current user.
            this.manager.MarkCommentAsRead(manager.GetComment(new Guid((string)e.CommandArgument)), Util.GetCurrentUserName());
            // readCommentId is not in control state, so the expanded text lasts only for this
            // response.
            this.readCommentId = new Guid((string)e.CommandArgument);
            this.CommandPanels[0].Refresh();
            this.RecreateChildControls();
            this.Page.MaintainScrollPositionOnPostBack = true;
        }

        /// <summary>
        /// For each data row, fills the row texts and links, and sets the hidden and unread CSS
        /// classes.
        /// </summary>
        private void CommentsGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            IComment row = null;

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                ICheckBoxControl bc = null;
                // -2 means the checkbox column has not yet been searched for, and the first data
                // row searches it; the cached index is reused afterwards.
                if (this.chekcRowIndex == -2)
                {
                    this.chekcRowIndex = -1;
                    for (int i = 0; i < e.Row.Cells.Count; i++)
                    {
                        TableCell cell = e.Row.Cells[i];
                        Control temp = cell.FindControl("rowCheck");
                        if (temp != null)
                        {
                            this.chekcRowIndex = i;
                            bc = (ICheckBoxControl)temp;
                            break;
                        }
                    }
                }

                if (this.chekcRowIndex > -1 && bc == null)
                {
                    bc = (ICheckBoxControl)e.Row.Cells[this.chekcRowIndex].FindControl("rowCheck");
                }

                // The comment is loaded through the grid's data key for this row.
                row = manager.GetComment((Guid)((GridView)sender).DataKeys[e.Row.RowIndex].Value);

                if (row != null)
                {
                    foreach (TableCell cell in e.Row.Cells)
                    {
                        foreach (Control control in cell.Controls)
                        {
                            // Any button in cell 1 gets a delete confirmation prompt.
                            if (cell == e.Row.Cells[1] &&
                                control is IButtonControl)
                            {
                                (control as WebControl).Attributes["onclick"] = "return confirm('" + Messages.AreYouSure_Delete + "');";
                            }
                            // The parent link's argument carries the parent ID, which
                            // CommentsGrid_RowCommand reads for "SelectParent".
                            if (control is IButtonControl && control.ID == "parentItemLink" && row.Parent != null)
                            {
                                IButtonControl btn = control as IButtonControl;
                                btn.CommandArgument = row.Parent.ID.ToString();

                                object parentTitle = row.Parent.GetMetaData(this.manager.Provider.DefaultMetaField);

                                if (parentTitle != null)
                                {
                                    string title = parentTitle.ToString();
                                    
                                    // An empty parent title falls back to the generic parent item
                                    // text; a null title leaves the link text unchanged.
                                    if (string.IsNullOrEmpty(title))
                                    {
                                        btn.Text = Messages.ParentItem;
                                    }
                                    else
                                    {
                                        btn.Text = title;
                                    }
                                }
                            }

                            if (control is ITextControl && control.ID == "visStatus")
                            {
                                ((ITextControl)control).Text = row.Visible == true ? Messages.Visible : Messages.Hidden;
                            }
                            if (control is ITextControl && control.ID == "cmntText")
                            {
                                // For example, a 40-character comment shows its first 33
                                // characters plus "...", while the comment just read in this
                                // request shows in full.
                                if (row.Text.Length > 34 && row.ID != this.readCommentId)
                                {
                                    ((ITextControl)control).Text = row.Text.Substring(0, 33) + "...";
                                }
                                else
                                {
                                    ((ITextControl)control).Text = row.Text;
                                }
                            }

                            // The emHide element shows only for users with both View and Modify
                            // rights.
                            if (control is HtmlGenericControl && control.ID == "emHide")
                            {
                                control.Visible = GetPermission().CheckDemand(Permissions.View) &&
                                                  GetPermission().CheckDemand(Permissions.Modify);
                            }
                        }
                    }
                    // The trailing space in "hidden " lets "unread" be appended as a separate
                    // class, giving "hidden unread".
                    if (!row.Visible)
                    {
                        e.Row.CssClass = "hidden ";
                    }
                    // Unread is judged for the current user.
                    if (!row.IsReadByUser(Util.GetCurrentUserName()))
                    {
                        e.Row.CssClass += "unread";
                    }
                }
            }
        }

        /// <summary>
        /// Opening a comment marks it read for the current user and switches to the comment editor.
        /// </summary>
        private void CommentsGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            commentId = (Guid)((GridView)sender).SelectedDataKey.Value;
            // commentId is set before Mode so that the rebuilt editor loads this comment.
            manager.MarkCommentAsRead(manager.GetComment(commentId), SecurityManager.GetCurrentUserName());
            Mode = Modes.CommentsEdit;
        }

        private void CommentsGrid_RowCommand(object sender, GridViewCommandEventArgs e)
        { 
            // SelectParent opens the comment's parent item, whose ID comes from the command
            // argument.
            switch (e.CommandName)
            {
                case "SelectParent":
                    // The command argument must be a GUID string, as set on the parent link in
                    // CommentsGrid_RowDataBound.
                    this.itemId = new Guid((string)e.CommandArgument);
                    this.Mode = Modes.View;
                    CommandPanels[0].Refresh();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the comments filter from its first segment plus the typed search, then binds
        /// the grid again.
        /// </summary>
        private void SearchButton_Command(object sender, CommandEventArgs e)
        {
            // Keeps everything up to and including the first ';'. For example,
            // "GroupID:<id>;Text:old" becomes "GroupID:<id>;", and an expression with no ';'
            // becomes empty.
            if (this.commentsFilterExp.Length > 0)
            {
                commentsFilterExp = commentsFilterExp.Substring(0, commentsFilterExp.IndexOf(";") + 1);
            }
            else
            {
                commentsFilterExp = string.Empty;
            }

            IEditableTextControl text = this.cmntsListCnt.SearchWords;
            ListControl searchField = this.cmntsListCnt.SearchList;
            if (searchField != null && text != null && text.Text.Length > 0)
            {
                // ':', ';' and ',' in the typed words become spaces so they cannot start new
                // segments. For example, the field Text with "a:b;c" appends "Text:a b c".
                this.commentsFilterExp += searchField.SelectedValue + ":" + text.Text.Replace(':', ' ').Replace(';', ' ').Replace(',', ' ');
            }

            // Binds the grid so the new filter is used, then marks the controls for a rebuild.
            this.cmntsListCnt.CommentsGrid.DataBind();

            // The next EnsureChildControls call rebuilds the comments screen.
            ChildControlsCreated = false;
        }

        #endregion

        #region CategoryFilter

        /// <summary>
        /// A chosen category replaces the tag and search filters; the rebuild turns it into
        /// "Category ~ name" and List mode in CreateChildControls.
        /// </summary>
        protected virtual void categoriesManagment_CategoryFilter(object sender, StringFilterEventArgs e)
        {
            this.categoryFilter = e.StringFilter;
            // The search and tag filters are cleared so that only the category applies.
            this.filterExp = string.Empty;
            this.tagFilter = string.Empty;
            // Marks the controls for rebuilding rather than rebuilding at once.
            ChildControlsCreated = false;
        }

        #endregion

        #region TagFilter
        
        /// <summary>
        /// Tag Filter on event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void tagsManagement_TagFilter(object sender, StringFilterEventArgs e)
        {
            // A chosen tag replaces the category and search filters, and the list is bound with a
            // tagName parameter.
            this.tagFilter = e.StringFilter;
            this.categoryFilter = string.Empty;
            this.filterExp = string.Empty;
            // Written to the field instead of through Mode, because coming from the Tags screen
            // the setter would clear the tag filter that was just set.
            this.mode = Modes.List;
            // The next EnsureChildControls call builds the filtered list.
            ChildControlsCreated = false;
        }

        #endregion

        #region Titles and DataSource events

        /// <summary>
        /// Returns the current caption, starting from the provider name on first use.
        /// </summary>
        public override string Title
        {
            get 
            {
                if (string.IsNullOrEmpty(this.titleImpl))
                {
                    // Without a provider name, the configured default provider name is used.
                    this.titleImpl = String.IsNullOrEmpty(providerName)
                                             ? ConfigHelper.Handler.DefaultProvider
                                             : providerName;
                   
                    // Underscores become spaces; for example, "Generic_Content" reads "Generic
                    // Content".
                    this.titleImpl = this.titleImpl.Replace('_', ' ');
                }
                return this.titleImpl;
            }
        }

        /// <summary>
        /// Caption backing field; the Mode setter appends screen names to it, and the Title getter
        /// fills it when empty.
        /// </summary>
        protected string titleImpl;

        /// <summary>
        /// Key object for the ListDataSourceSet handlers in the control's Events list.
        /// </summary>
        public static object EventListDataSourceSet = new Object();

        /// <summary>
        /// Raises ListDataSourceSet with the list data source just before it is added to the list
        /// container.
        /// </summary>
        protected virtual void OnListDataSourceSet(ObjectDataSourceEventArgs dataSource)
        {
            EventHandler<ObjectDataSourceEventArgs> handler = (EventHandler<ObjectDataSourceEventArgs>) Events[EventListDataSourceSet];

            if (handler != null)
            {
                handler(this, dataSource);
            }
        }

        /// <summary>
        /// Lets pages adjust or replace the list data source; a replacement must keep the ID
        /// "ContentDataSource" because the grid binds by that ID.
        /// </summary>
        public event EventHandler<ObjectDataSourceEventArgs> ListDataSourceSet
        {
            add { Events.AddHandler(EventListDataSourceSet, value); }
            remove { Events.RemoveHandler(EventListDataSourceSet, value); }
        }

        #endregion
    }
}
