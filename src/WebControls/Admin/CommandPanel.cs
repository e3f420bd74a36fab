/*
 * Builds the navigation strip of the content admin panel: it picks the content provider to work
 * with, instantiates a layout template into a nested Container and wires the template's buttons so
 * that each click sets the owning ControlPanel's Mode. CreateChildControls chooses the provider
 * from one of several sources: the query string on a first request, the value restored from
 * control state, personalization, the configured default, or the first visible provider the user
 * may view. When there is more than one provider, it also fills a provider list. The Container
 * finds the template's controls by ID on first access and caches them. Choosing another provider
 * in the list updates the ControlPanel and rebuilds the children, while the chosen name travels
 * between postbacks as control state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine.Configuration;
using Telerik.Cms.Engine.Security;
using Telerik.Cms.Engine.WebControls.Admin;
using Telerik.Cms.Web.UI;
using Telerik.Personalization;
using Telerik.Security.Permissions;
using Telerik.Web;
using Telerik.Web.UI;
using Res = Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls.Admin
{
    /// <summary>
    /// The default command panel used to manage the content.
    /// </summary>
    [ToolboxItem(false)]
    public class CommandPanel : CommandPanelBase
    {
        /// <summary>
        /// Current content provider; it is the whole control state, so it survives postbacks, and
        /// it is set by the selection chain in CreateChildControls or by the providers list.
        /// </summary>
        private string panelId;
        private string providerName;
        /// <summary>
        /// Template instantiated into the container; once resolved in CreateChildControls it is
        /// kept in this field, so later rebuilds reuse it instead of resolving a path again.
        /// </summary>
        private ITemplate itemTemplate;

        /// <summary>
        /// Holds the instantiated template and exposes its named controls; it stays null until
        /// CreateChildControls finds a usable provider.
        /// </summary>
        protected CommandPanel.Container container;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandPanel"/> class.
        /// </summary>
        public CommandPanel(ControlPanel ctrlPnl) : base(ctrlPnl)
        { }

        /// <summary>
        /// Gets or sets the template used to instantiate the inner panel.
        /// </summary>
        /// <value>The item template.</value>
        public ITemplate ItemTemplate
        {
            get { return this.itemTemplate; }
            set { this.itemTemplate = value; }
        }

        /// <summary>
        /// Gets or sets the path to the item template that is to be used.
        /// </summary>
        /// <value>The item template path.</value>
        public string ItemTemplatePath
        {
            get
            {
                // Kept in view state; a null or empty stored value comes back as String.Empty, so
                // callers only need an empty check.
                string itemTemplatePath = (string)this.ViewState["ItemTemplatePath"];

                if ((!String.IsNullOrEmpty(itemTemplatePath)))
                {
                    return itemTemplatePath;
                }

                return String.Empty;
            }
            set { this.ViewState["ItemTemplatePath"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        public virtual string ProviderName
        {
            get { return this.providerName; }
            set { this.providerName = value; }
        }


        #region CommandPanelBase Members
        /// <summary>
        /// This method is used instead of the protected RenderBeginTag in order to hide
        /// the uneccesary &lt; div ...&gt; tag around the panel receiving the whole
        /// persinalization menu
        /// </summary>
        /// <param name="writer">Html writer</param>
        public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer) { }

        /// <summary>
        /// This method is used instead of the protected RenderEndTag in order to hide
        /// the uneccesary &lt; /div &gt; tag around the panel receiving the whole
        /// persinalization menu
        /// </summary>
        /// <param name="writer"></param>
        public override void RenderEndTag(System.Web.UI.HtmlTextWriter writer) { }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Control state for multisite selection
            if (Page != null)
            {
                // Registration is what makes ASP.NET call LoadControlState and SaveControlState,
                // which carry the provider name across postbacks even when view state is turned
                // off.
                Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            // The saved state is just the provider name string returned by SaveControlState.
            this.providerName = (string)savedState;
        }

        protected override object SaveControlState()
        {
            return this.providerName;
        }

        /// <summary>
        /// Creates the child controls.
        /// This method is called by .NET Framework when creating child controls.
        /// This method is a virtual one so can derived classes can change the behavior.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first lets RecreateChildControls rebuild the panel from scratch after a
            // provider switch.
            Controls.Clear();

            // A provider passed in the query string is honoured only on the first request; on
            // postbacks the value restored from control state or picked in the list wins.
            if (!this.Page.IsPostBack && !String.IsNullOrEmpty(Page.Request.QueryString["provider"]))
            {
                this.providerName = Page.Request.QueryString["provider"];
            }

            // Going through the virtual getter lets a derived class that overrides ProviderName
            // replace whatever was chosen above.
            this.providerName = this.ProviderName;

            // Fallback order while the name is still empty: the personalized "defaultProvider"
            // value, then the configured default provider, which is taken only if the user holds
            // View rights on its security root.
            if (String.IsNullOrEmpty(providerName))
            {
                this.providerName = PersonalizationManager.DefaultInstance.GetModuleValue<string>("defaultProvider", "generic_content");

                if (String.IsNullOrEmpty(providerName))
                {
                    ISecured defaultProviderRoot = ContentManager.SecurityRoots[ConfigHelper.Handler.DefaultProvider];
                    GlobalPermission defaultProviderViewRight = new GlobalPermission((GlobalPermissions)defaultProviderRoot, Telerik.Security.Permissions.CrudRights.View);
                    if (defaultProviderViewRight.CheckDemand())
                    {
                        this.providerName = ConfigHelper.Handler.DefaultProvider;
                    }
                }
            }

            #region Multisite support
            // Stays null when there is a single provider, which leaves the providers list empty,
            // unwired and hidden.
            string[] mSitesProvider = null;
            if (ContentManager.Providers.Count > 1)
            {
                int index = 0;
                // Sized to the total provider count; slots for hidden providers or those the user
                // may not view stay null, and the list loop below skips them.
                mSitesProvider = new string[ContentManager.Providers.Count];
                foreach (ContentProviderBase prov in ContentManager.Providers.Values)
                {
                    if (prov.Visible)
                    {
                        GlobalPermission providerVisibilityRight = new GlobalPermission
                        (
                          (GlobalPermissions)ContentManager.SecurityRoots[prov.Name],
                          CrudRights.View
                        );

                        if (providerVisibilityRight.CheckDemand())
                        {
                            if (String.IsNullOrEmpty(this.providerName))
                            {
                                // If no provider was chosen by the steps above, the first visible
                                // provider the user may view becomes the current one.
                                this.providerName = prov.Name;
                            }
                            mSitesProvider[index++] = prov.Name;
                        }
                    }
                }
            }
            #endregion

            // With no usable provider the panel adds no children and the container stays null.
            if (String.IsNullOrEmpty(providerName))
            {
                return;
            }

            ControlPanel cp = (ControlPanel)this.ControlPanel;
            cp.ProviderName = providerName;
            this.container = new Container(this);
            // Template resolution: an explicit ItemTemplate wins; otherwise ItemTemplatePath, or
            // the provider's CommandPanelTemplate when that is empty, is loaded only if the mapped
            // file exists, else the built-in DefaultItemTemplate is used.
            if (this.itemTemplate == null && this.Page != null)
            {
                string templatePath = String.IsNullOrEmpty(ItemTemplatePath)
                                                ? ContentManager.Providers[providerName].CommandPanelTemplate
                                                : ItemTemplatePath;

                if (File.Exists(this.Page.MapPath(templatePath)))
                {
                    this.itemTemplate = this.Page.LoadTemplate(templatePath);
                }
                else
                {
                    this.itemTemplate = new DefaultItemTemplate();
                }
            }

            this.itemTemplate.InstantiateIn(this.container);
            // ProvidersList is a required lookup, so every template must contain a ListControl
            // with the ID "providersList".
            ListControl providers = this.container.ProvidersList;
            if(mSitesProvider != null)
            {
                foreach (string siteName in mSitesProvider)
                {
                    if (string.IsNullOrEmpty(siteName)) continue;

                    // Display text swaps underscores for spaces while the value keeps the real
                    // name, e.g. "generic_content" is shown as "generic content" but posts back
                    // "generic_content".
                    ListItem item = new ListItem(siteName.Replace('_', ' '), siteName);

                    if (siteName == this.providerName)
                    {
                        item.Selected = true;
                    }
                    
                    providers.Items.Add(item);
                }

                // The handler is attached on each build so the list's change event reaches
                // Providers_SelectedIndexChanged after the postback.
                providers.SelectedIndexChanged += Providers_SelectedIndexChanged;
            }

            // The selector only shows when there is a real choice: a user permitted on a single
            // provider gets one item, so the list and the optional wrapping panel are hidden.
            providers.Visible = providers.Items.Count > 1;
            if(this.container.ProvidersPanel != null)
            {
                this.container.ProvidersPanel.Visible = providers.Visible;
            }

            this.container.ContentViewButton.CommandName = "ContentView";
            this.container.ContentViewButton.Command += button_Command;

            // temporary some css related html source change.
            if (this.container.ContentViewButton is LinkButton)
            {
                // In these modes the content tab is marked as the selected one through the "sel"
                // CSS class.
                if (cp.Mode == Admin.ControlPanel.Modes.Unspecified ||
                    cp.Mode == Admin.ControlPanel.Modes.View ||
                    cp.Mode == Admin.ControlPanel.Modes.Edit ||
                    cp.Mode == Admin.ControlPanel.Modes.History)
                {
                    ((LinkButton)this.container.ContentViewButton).CssClass = "sel";
                }
            }

            this.container.PermissionViewButton.CommandName = "PermissionsView";
            this.container.PermissionViewButton.Command += button_Command;

            // Comments are wired only when the provider allows them and the template has a
            // comments link; otherwise a template that has the commentsDd element hides both the
            // dt and dd pair.
            if (ContentManager.Providers[providerName].AllowComments && this.container.CommentsLink != null)
            {
                this.container.CommentsLink.CommandName = "CommentsView";
                this.container.CommentsLink.Command += button_Command;
            }
            else if(this.container.CommentsDd != null)
            {
                this.container.CommentsDt.Visible = false;
                this.container.CommentsDd.Visible = false;
            }
            
            // Tags and categories links are optional; templates without them simply offer no such
            // commands.
            if(this.container.TagsLink != null)
            {
                this.container.TagsLink.CommandName = "TagsView";
                this.container.TagsLink.Command += button_Command;
            }
            if(this.container.CategoriesLink != null)
            {
                this.container.CategoriesLink.CommandName = "CategoriesView";
                this.container.CategoriesLink.Command += button_Command;
            }

            // The container is added last, after all its controls have been found and wired.
            Controls.Add(this.container);

        }

        /// <summary>
        /// Processes the control panel buttons - changes the view of the control panel
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
        protected virtual void button_Command(object sender, CommandEventArgs e)
        {
            ControlPanel cp = (ControlPanel)this.ControlPanel;

            // Each command name maps to one ControlPanel mode; an unknown name leaves the mode as
            // it was.
            switch (e.CommandName)
            {
                case "ContentView":
                    cp.Mode = Admin.ControlPanel.Modes.List;
                    break;
                case "PermissionsView":
                    cp.Mode = Admin.ControlPanel.Modes.Permissions;
                    break;
                case "CommentsView":
                    cp.Mode = Admin.ControlPanel.Modes.CommentsView;
                    break;
                case "TagsView":
                    cp.Mode = Admin.ControlPanel.Modes.Tags;
                    break;
                case "CategoriesView":
                    cp.Mode = Admin.ControlPanel.Modes.Categories;
                    break;
            }

            // Restyles the tabs: among the LinkButtons that are direct children of the container's
            // first child, the one whose ID matches the sender gets "sel" and the rest lose their
            // class.
            foreach (Control item in this.container.Controls[0].Controls)
            {
                if (item is LinkButton)
                {
                    LinkButton btn = (LinkButton)item;
                    if (btn.ID == (sender as LinkButton).ID)
                    {
                        btn.CssClass = "sel";
                    }
                    else
                    {
                        btn.CssClass = "";
                    }
                }
            }
        }
        #region Multisite support
        private void Providers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Adopts the chosen value, pushes it to the ControlPanel and rebuilds the children;
            // since the field is now set, the rebuild skips the fallback chain and keeps this
            // choice.
            this.providerName = ((ListControl)sender).SelectedValue;

            ControlPanel cp = (ControlPanel)this.ControlPanel;
            cp.ProviderName = this.providerName;
            RecreateChildControls();
        } 
        #endregion

        #region Nested types

        /// <summary>
        /// Fallback markup used when no template file is found: a div with a provider drop-down and
        /// a fieldset of three link buttons whose IDs match the names the Container looks up. It
        /// has no tags, categories, providers panel or comments dt/dd, so those optional lookups
        /// yield null.
        /// </summary>
        private class DefaultItemTemplate : ITemplate
        {
            #region ITemplate Members
            public void InstantiateIn(Control container)
            {
                HtmlGenericControl cmdPanelItem = new HtmlGenericControl("div");
                container.Controls.Add(cmdPanelItem);

                DropDownList providersList = new DropDownList();
                providersList.ID = "providersList";
                // AutoPostBack makes a selection post back at once, which raises
                // SelectedIndexChanged on the list.
                providersList.AutoPostBack = true;
                cmdPanelItem.Controls.Add(providersList);

                HtmlGenericControl fieldset = new HtmlGenericControl("fieldset");
                cmdPanelItem.Controls.Add(fieldset);

                HtmlGenericControl legend = new HtmlGenericControl("legend");
                legend.InnerText = Res.Messages.Manage;
                fieldset.Controls.Add(legend);

                HtmlGenericControl ul = new HtmlGenericControl("ul");
                fieldset.Controls.Add(ul);

                HtmlGenericControl li = new HtmlGenericControl("li");
                ul.Controls.Add(li);

                LinkButton button = new LinkButton();
                button.Text = Res.Messages.Content;
                button.ID = "contentViewButton";
                li.Controls.Add(button);

                li = new HtmlGenericControl("li");
                ul.Controls.Add(li);

                button = new LinkButton();
                button.Text = Res.Messages.Permissions;
                button.ID = "permissionViewButton";
                li.Controls.Add(button);

                HtmlGenericControl li2 = new HtmlGenericControl("li");
                ul.Controls.Add(li2);

                button = new LinkButton();
                button.Text = Res.Messages.Comments;
                button.ID = "commentsLink";
                li2.Controls.Add(button);
            }

            #endregion
        }
        /// <summary>
        /// Wraps the instantiated template and finds its controls by ID on first access, caching
        /// the results in fields; required lookups go through FindRequiredControl, while optional
        /// ones may return null and callers check for that.
        /// </summary>
        public class Container : GenericContainer<CommandPanel>
        {
            /// <summary>
            /// Set once LoadOptionalControls has run, so those four lookups happen only once even
            /// when they find nothing.
            /// </summary>
            private bool optionalControls;

            private IButtonControl commentsLink;
            private ListControl providersList;

            private Control providersPanel;
            private Control commentsDt;
            private Control commentsDd;
            private IButtonControl contentViewButton;
            private IButtonControl permissionViewButton;
            private IButtonControl tagsLink;
            private IButtonControl categoriesLink;

            public Container(CommandPanel owner) : base(owner) { }

            public ListControl ProvidersList
            {
                get
                {
                    if (providersList == null)
                    {
                        providersList = FindRequiredControl<ListControl>("providersList");
                    }
                    return providersList;
                }
            }

            public IButtonControl ContentViewButton
            {
                get
                {
                    if (contentViewButton == null)
                    {
                        contentViewButton = (IButtonControl) FindRequiredControl<Control>("contentViewButton");
                    }
                    return contentViewButton;
                }

            }

            public IButtonControl PermissionViewButton
            {
                get
                {
                    if(permissionViewButton == null)
                    {
                        permissionViewButton = (IButtonControl) FindRequiredControl<Control>("permissionViewButton");
                    }
                    return permissionViewButton;
                }

            }

            public IButtonControl CommentsLink
            {
                get
                {
                    LoadOptionalControls();
                    return this.commentsLink;
                }
            }

            public Control ProvidersPanel
            {
                get
                {
                    LoadOptionalControls();
                    return this.providersPanel;
                }
            }

            public Control CommentsDt
            {
                get
                {
                    // A null result is not cached here, so a missing element is searched for again
                    // on each access.
                    if (commentsDt == null)
                    {
                        commentsDt = FindOptionalControl<Control>("commentsDt");
                    }
                    return commentsDt;
                }
            }

            public Control CommentsDd
            {
                get
                {
                    if (commentsDd == null)
                    {
                        commentsDd = FindOptionalControl<Control>("commentsDd");
                    }
                    return commentsDd;
                }
            }

            public IButtonControl TagsLink
            {
                get
                {
                    LoadOptionalControls(); return this.tagsLink;
                }
            }
            
            public IButtonControl CategoriesLink
            {
                get
                {
                    LoadOptionalControls();
                    return this.categoriesLink;
                }
            }

            private void LoadOptionalControls()
            {
                if (!this.optionalControls)
                {
                    // The comments link is found by type and ID; tags and categories use the IDs
                    // "tagsView" and "categoriesView", not the names of their properties.
                    this.commentsLink = (IButtonControl)FindControl(typeof(IButtonControl), "commentsLink", false);
                    this.tagsLink = (IButtonControl) FindOptionalControl<Control>("tagsView");
                    this.categoriesLink = (IButtonControl)FindOptionalControl<Control>("categoriesView");
                    this.providersPanel = FindOptionalControl<Control>("providersPanel");
                    this.optionalControls = true;
                }
            }

        }
        #endregion
    }
}
