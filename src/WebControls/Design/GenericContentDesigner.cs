/*
 * Designer for a generic content control. It fills a LayoutContainer from a layout template and
 * shows the control's text in an editor. With an empty ContentID the editor edits the control's
 * own Content, and TextChanged writes it back. With a shared ContentID the editor stays read-only
 * until the user toggles edit mode, and OnSaving then stores the editor text into the shared item.
 * The editShared flag lives in control state, and the dialogs' Changed handlers and BranchContent
 * finish with Refresh so the view is rebuilt.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web.Design;
using Telerik.Security.Permissions;
using Telerik.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Design
{
    public class GenericContentDesigner : ControlDesigner
    {
        /// <summary>
        /// Accessors for named controls in the layout template. Controls looked up with true as the
        /// second argument are used without null checks, while EditSharedContent and
        /// WarningContainer, looked up with false, are checked for null before use.
        /// </summary>
        protected class LayoutContainer : GenericContainer
        {
            public IEditableTextControl TextEditor
            {
                get { return this.GetControl<IEditableTextControl>( "textEditor", true ); }
            }

            public ITextControl Warning
            {
                get { return this.GetControl<ITextControl>( "warning", true ); }
            }

            public IButtonControl EditSharedContent
            {
                get { return this.GetControl<IButtonControl>( "editSharedContent", false ); }
            }

            public IButtonControl ShareContent
            {
                get { return this.GetControl<IButtonControl>( "shareContent", true ); }
            }

            public IButtonControl SelectContent
            {
                get { return this.GetControl<IButtonControl>( "selectContent", true ); }
            }

            public Control WarningContainer
            {
                get { return this.GetControl<Control>( "warningConainer", false ); }
            }
        }

        private const string layoutTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.GenericContentDesigner.ascx";
        private ShareContentDialog shareDialog;
        private SelectContentDialog selectDialog;
        private ContentManager manager;
        /// <summary>
        /// True while shared content is being edited in place; it is kept in control state so it
        /// survives postbacks even when view state is off.
        /// </summary>
        private bool editShared;

        public override string Title
        {
            get
            {
                return Messages.GenericContent_DisplayName;
            }
        }

        [WebSysTemplate( layoutTemplateName, "GenCntDesigner_LayoutTemplate_Desc", "/Generic_Content/", false, "2008-11-16" )]
        [WebSysDescription( "GenCntDesigner_LayoutTemplatePath_Desc" )]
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

        protected override string LayoutTemplateName
        {
            get
            {
                return layoutTemplateName;
            }
        }

        protected LayoutContainer Container
        {
            get { return ( LayoutContainer )base.Container; }
        }

        protected IGenericContent DesignedControl
        {
            get { return ( IGenericContent )base.DesignedControl; }
            set { base.DesignedControl = ( Control )value; }
        }

        [Browsable( false )]
        protected virtual ContentManager Manager
        {
            // Created once for the designed control's provider. selectDialog_Changed clears the
            // field so that the next read uses the newly chosen provider.
            get
            {
                if ( manager == null )
                    manager = new ContentManager( this.DesignedControl.ProviderName );
                return manager;
            }
        }

        protected override void OnInit( EventArgs e )
        {
            base.OnInit( e );
            // Registering is required for LoadControlState and SaveControlState to be called.
            if ( Page != null )
                Page.RegisterRequiresControlState( this );
        }

        protected override void LoadControlState( object savedState )
        {
            if ( savedState != null )
            {
                // The layout matches SaveControlState: index 0 holds the edit flag and index 1
                // holds the base state.
                object[] state = ( object[] )savedState;
                editShared = ( bool )state[ 0 ];
                base.LoadControlState( state[ 1 ] );
            }
        }

        protected override object SaveControlState()
        {
            return new object[] { editShared, base.SaveControlState() };
        }

        protected override void InitializeControls( Control viewContainer )
        {
            bool hasPermissions = true;
            using ( StringWriter writer = new StringWriter() )
            using ( HtmlTextWriter htmlWriter = new HtmlTextWriter( writer ) )
            {
                base.DesignedControl.Site = new ControlDesignerBase.Site();
                if ( this.DesignedControl.ContentID != Guid.Empty )
                {
                    object content = null;
                    // Modify permission is checked only when shared content is present; otherwise
                    // hasPermissions stays true.
                    if ( this.DesignedControl.SharedContent != null )
                    {
                        content = this.DesignedControl.SharedContent.Content;
                        hasPermissions = this.Manager.GetPermission(
                            this.DesignedControl.SharedContent,
                            CrudRights.Modify ).CheckDemand();
                    }

                    if ( content != null )
                    {
                        // A string payload is rendered as text and any other payload through the
                        // binary renderer; the editor receives whatever markup was written.
                        if ( typeof( string ).Equals( content.GetType() ) )
                            this.DesignedControl.RenderTextContent( htmlWriter );
                        else
                            this.DesignedControl.RenderBinaryContent( htmlWriter );
                        this.Container.TextEditor.Text = writer.ToString();
                    }
                    else
                    {
                        this.Container.TextEditor.Text = string.Empty;
                    }
                    // Shared content becomes editable only in edit mode, so on a first load the
                    // editor is read-only.
                    this.SetEnabled( ( Control )this.Container.TextEditor, editShared );
                }
                else
                {
                    string text = this.DesignedControl.Content;
                    // Links are resolved for editing here; TextEditor_TextChanged and OnSaving
                    // unresolve them again before storing.
                    text = LinkParser.ResolveLinks( text, ContentManager.ResolveItemUrl, null, true, false );
                    Container.TextEditor.Text = text;
                    this.SetEnabled( ( Control )this.Container.TextEditor, true );
                }
            }
            // The handler writes the posted text back only when no shared content is linked.
            this.Container.TextEditor.TextChanged += TextEditor_TextChanged;

            if ( this.DesignedControl.ContentID != Guid.Empty )
            {
                ( ( Control )this.Container.Warning ).EnableViewState = false;
                string warningText;
                if ( hasPermissions == false )
                    warningText =
                        "<span class=\"noEditPermission\">" + Messages.NoPermissionsToEditSharedContent +
                            "</span>";
                else
                {
                    // When workflow is enabled, clearing hasPermissions hides the edit button
                    // below, even for users who have Modify rights.
                    if ( this.Manager.Provider.AllowWorkflow )
                    {
                        warningText =
                            "<span class=\"noEditPermission\">" + Messages.GenericContentWfWarning +
                                "</span>";
                        hasPermissions = false;
                    }
                    else
                        warningText = Messages.GenCntDesigner_Warning;
                }
                this.Container.Warning.Text = warningText;
                ( ( Control )this.Container.Warning ).Visible = true;

                // With shared content linked, this button shows the branch label; Button_Command
                // routes it to BranchContent because ContentID is set.
                this.Container.ShareContent.Text = Messages.BranchContent;
                if ( this.Container.WarningContainer != null )
                    this.Container.WarningContainer.Visible = true;

                if ( this.Container.EditSharedContent != null )
                {
                    if ( hasPermissions )
                    {
                        ( ( Control )this.Container.EditSharedContent ).Visible = true;
                        if ( editShared )
                        {
                            this.Container.EditSharedContent.Text = Messages.CancelEditing;
                            this.Container.EditSharedContent.CommandName = "Cancel";
                        }
                        else
                        {
                            this.Container.EditSharedContent.Text = Messages.EditSharedContent;
                            this.Container.EditSharedContent.CommandName = "Edit";
                        }

                        this.Container.EditSharedContent.Command += EditSharedContent_Command;
                    }
                    else
                        ( ( Control )this.Container.EditSharedContent ).Visible = false;
                }
            }
            else
            {
                this.Container.Warning.Text = string.Empty;
                ( ( Control )this.Container.Warning ).Visible = false;
                if ( this.Container.WarningContainer != null )
                    this.Container.WarningContainer.Visible = false;

                // Without Create rights the share button is hidden, whatever the workflow check
                // below decides.
                if ( this.Manager.GetPermission( CrudRights.Create ).CheckDemand() == false )
                    ( ( Control )this.Container.ShareContent ).Visible = false;

                // The workflow check here uses a manager for the default provider, not the Manager
                // property.
                ContentManager m = new ContentManager();
                if ( !m.Provider.AllowWorkflow )
                    this.Container.ShareContent.Text = Messages.ShareContent;
                else
                    ( ( Control )this.Container.ShareContent ).Visible = false;
            }

            this.Container.ShareContent.CommandName = "ShareContent";
            this.Container.ShareContent.Command += Button_Command;

            this.Container.SelectContent.CommandName = "SelectContent";
            this.Container.SelectContent.Text = Messages.SelectSharedContent;
            this.Container.SelectContent.Command += Button_Command;

            // Both dialogs are created on every initialization and added to the container so that
            // they are part of the control tree.
            this.shareDialog = new ShareContentDialog();
            this.shareDialog.Changed += new EventHandler<EventArgs>( shareDialog_Changed );
            this.Container.Controls.Add( this.shareDialog );

            this.selectDialog = new SelectContentDialog();
            this.selectDialog.Changed += new EventHandler<EventArgs>( selectDialog_Changed );
            this.Container.Controls.Add( this.selectDialog );

            if ( !this.selectDialog.HasAvailableProviders )
                ( ( Control )this.Container.SelectContent ).Visible = false;

            if ( this.Page != null )
            {
                // Exposes the application root with a trailing slash as the client variable
                // sf_AppRoot; for example, an application at "/app" yields "/app/".
                string root = VirtualPathUtility.AppendTrailingSlash( this.Context.Request.ApplicationPath );

                Page.ClientScript.RegisterClientScriptBlock(
                    typeof( GenericContentDesigner ),
                    "appRoot",
                    string.Format( "var sf_AppRoot = \"{0}\";", root ),
                    true );
            }
        }

        /// <summary>
        /// Resetting ChildControlsCreated rebuilds the layout, so the button's text and command
        /// flip between Edit and Cancel.
        /// </summary>
        private void EditSharedContent_Command( object sender, CommandEventArgs e )
        {
            editShared = !editShared;
            this.SetEnabled( ( Control )this.Container.TextEditor, editShared );
            this.ChildControlsCreated = false;
        }

        /// <summary>
        /// A RadEditor switches between all edit modes and preview only, while other WebControls
        /// use Enabled; controls of neither kind are left unchanged.
        /// </summary>
        private void SetEnabled( Control control, bool enabled )
        {
            if ( control is RadEditor )
                ( ( RadEditor )this.Container.TextEditor ).EditModes = enabled ? EditModes.All : EditModes.Preview;
            else if ( control is WebControl )
                ( ( WebControl )this.Container.TextEditor ).Enabled = enabled;
        }

        protected override GenericContainer CreateContainer()
        {
            return new LayoutContainer();
        }

        protected void TextEditor_TextChanged( object sender, EventArgs e )
        {
            // Edits to linked shared content reach the store only through OnSaving, not here.
            if ( this.DesignedControl.ContentID == Guid.Empty )
                this.DesignedControl.Content = LinkParser.UnresolveLinks( this.Container.TextEditor.Text );
        }

        public override void OnSaving()
        {
            // Saving happens only in shared-edit mode, because local content is already on the
            // designed control.
            if ( this.DesignedControl.ContentID != Guid.Empty && editShared )
            {
                ContentManager m = this.Manager;

                StagedContent cs = Manager.GetCurrentState( this.DesignedControl.ContentID );
                // If the ID has no current state, saving stops with ArgumentException before any
                // permission check.
                if ( cs == null )
                    throw new ArgumentException( Messages.InvalidContentId );

                // Demand throws when Modify is not granted, which aborts the save before anything
                // is written.
                m.GetPermission( this.DesignedControl.SharedContent, CrudRights.Modify ).Demand();

                cs = m.GetStagedContent( this.DesignedControl.ContentID ) as StagedContent;
                // Links are unresolved so that the stored text matches what TextEditor_TextChanged
                // stores for local content.
                cs.Content = LinkParser.UnresolveLinks( this.Container.TextEditor.Text );
                m.SaveContent( cs );
            }
        }

        protected virtual void Button_Command( object sender, CommandEventArgs e )
        {
            switch ( e.CommandName )
            {
                case "ShareContent":
                    // With no shared content, the dialog opens to share the current text with no
                    // preset provider; otherwise the button branches.
                    if ( this.DesignedControl.ContentID == Guid.Empty )
                    {
                        this.DesignedControl.ProviderName = null;
                        this.Manager.GetPermission( CrudRights.Create ).Demand();
                        this.shareDialog.Show( this.DesignedControl.ProviderName );
                    }
                    else
                    {
                        this.BranchContent();
                    }
                    break;
                case "SelectContent":
                    this.selectDialog.Show( this.DesignedControl.ProviderName );
                    break;
            }
        }

        protected virtual void shareDialog_Changed( object sender, EventArgs e )
        {
            // The sender is the dialog's metadata object, and it supplies the manager whose
            // provider becomes the designed control's provider.
            ContentMetaFields meta = ( ContentMetaFields )sender;
            ContentManager m = meta.ContentManager;

            this.DesignedControl.ProviderName = m.Provider.Name;
            m.GetPermission( CrudRights.Create ).Demand();
            // A new "text/html" item is created from the editor text, its metadata and the item
            // are saved, and the control is then linked to it by ID.
            IContent item = m.CreateContent( "text/html" );
            item.Content = this.Container.TextEditor.Text;

            meta.Content = item;
            meta.SaveContent();

            m.SaveContent( item );
            this.DesignedControl.ContentID = item.ID;

            this.Refresh();
            OnPropertyChanged( EventArgs.Empty );
        }

        protected virtual void selectDialog_Changed( object sender, EventArgs e )
        {
            // Clearing the cached manager forces a new one for the selected provider, and
            // resetting edit mode makes the newly selected content open read-only.
            this.manager = null;
            this.editShared = false;
            this.DesignedControl.ProviderName = this.selectDialog.ProviderName;
            this.DesignedControl.ContentID = this.selectDialog.SelectedItemID;

            this.Refresh();
            OnPropertyChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Copies the shared item's text into the control as local content and unlinks it. Example:
        /// an item with text T becomes local Content T with an empty ContentID; a missing item
        /// gives empty text, and non-string content gives null through the as cast.
        /// </summary>
        protected virtual void BranchContent()
        {
            Guid contentID = this.DesignedControl.ContentID;
            ContentManager m = this.Manager;
            IContent ct = m.GetContent( contentID );
            string text = ct == null ? string.Empty : ct.Content as string;

            StagedContent cs = m.GetCurrentState( contentID );
            // A locked staged state is cancelled only when the user may modify the item; otherwise
            // it is left as it is before unlinking.
            if ( cs != null && cs.Locked && m.GetPermission( contentID, CrudRights.Modify ).CheckDemand() )
                m.CancelChanges( contentID );

            this.DesignedControl.ContentID = Guid.Empty;
            this.DesignedControl.Content = text;
            this.DesignedControl.ProviderName = null;
            this.Refresh();
        }
    }
}
