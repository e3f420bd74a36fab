/*
 * Lets an editor pick a set of RSS channel ids from one feed provider, using a dropdown of feed
 * provider names, a grid of that provider's channels with a checkbox per row, and select-all and
 * clear-all links. The chosen ids and the feed provider name are kept across postbacks in control
 * state. Each change handler edits selectedIds or feedProviderName and then resets
 * ChildControlsCreated, so CreateChildControls rebuilds the dialog from that state. The layout
 * comes from the template path on the RssContent type container, then from the content provider's
 * default path, and finally from DefaultTemplate when no file exists at that path. The nested
 * Container looks up the named controls by ID.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Resources;
using Telerik.Framework.Web;
using Telerik.Cms.Engine.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Rss;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Rss content selector.
    /// </summary>
    public class RssContentSelector : WebUITypeEditor<Guid[]>, IControlPropertyEditor, IWebUITypeEditor
    {
        /// <summary>
        /// The working selection. It is set through Value or restored from control state, and the
        /// checkbox handler creates it when it is still null.
        /// </summary>
        private List<Guid> selectedIds;
        private string providerName;
        private string feedProviderName;
        private ContentManager manager;
        /// <summary>
        /// Built on first read. It holds the feedProviderName value from that moment, so a later
        /// change to the field does not update the entry.
        /// </summary>
        private IDictionary<string, object> dependentProps;
        ITemplate dialogTemplate;

        private Container container;

        /// <summary>
        /// Gets or sets the selected channel ids.
        /// </summary>
        public override Guid[] Value
        {
            get
            {
                // ToArray hands out a new array, so callers cannot change the list through it.
                return selectedIds.ToArray();
            }
            set
            {
                // The incoming array is copied into a new list. ChildControlsCreated is reset so
                // that the next render rebinds the grid and the checkboxes show the new selection.
                selectedIds = new List<Guid>(value);
                ChildControlsCreated = false;
            }
        }

        public string ProviderName
        {
            get
            {
                return providerName;
            }
            set
            {
                providerName = value;
            }
        }

        public IDictionary<string, object> DependentProperties
        {
            get
            {
                if (dependentProps == null)
                {
                    dependentProps = new Dictionary<string, object>();
                    // The value is stored once when the dictionary is created. If feedProviderName
                    // is null at that time, the entry stays null.
                    dependentProps.Add("FeedProviderName", feedProviderName);
                }

                return dependentProps;
            }
        }

        private string FeedProviderName
        {
            get
            {
                return feedProviderName;
            }
            set
            {
                feedProviderName = value;
            }
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {}

        public override void RenderEndTag(HtmlTextWriter writer)
        {}

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            
            // TypeContainer must be an RssContent, or these casts throw InvalidCastException. The
            // manager built from the content provider name is only used later to find the default
            // dialog template path.
            providerName = ((RssContent)TypeContainer).ProviderName;
            feedProviderName = ((RssContent)TypeContainer).FeedProviderName;
            manager = new ContentManager(providerName);

            if (this.Page != null)
            {
                // Without this registration, LoadControlState and SaveControlState are not called,
                // and the selection and chosen feed provider would be lost on every postback.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // The slot order (0 = id list, 1 = feed provider name) must match
                // SaveControlState. When nothing was saved, the values OnInit read from the type
                // container stay in place.
                Object[] state = (Object[])savedState;
                selectedIds = (List<Guid>)state[0];
                feedProviderName = (String)state[1];
            }
        }

        protected override object SaveControlState()
        {
            // The list itself is stored, not a copy. Its slot order is the one LoadControlState
            // expects.
            return new object[] {
                selectedIds,
                feedProviderName
            };
        }

        protected override void CreateChildControls()
        {
            // Clearing first lets the many rebuilds triggered by handlers start from nothing
            // instead of stacking duplicate containers.
            this.Controls.Clear();
            container = new Container(this);

            // The template is resolved once per control instance, but it is instantiated into a
            // fresh container on every rebuild.
            if (dialogTemplate == null && this.Page != null)
            {
                RssContent rssContent = (RssContent)TypeContainer;
                string rssContentSelectorDialogTemplate = rssContent.SelectRssContentDialogTemplate;
                // An empty path on the content item falls back to the provider's configured
                // selector template.
                if (string.IsNullOrEmpty(rssContentSelectorDialogTemplate))
                    rssContentSelectorDialogTemplate = manager.Provider.RssContentSelectorTemplate;

                // MapPath turns the virtual path into a physical one. When no file exists there,
                // DefaultTemplate builds an equivalent layout in code with the same control IDs.
                if(System.IO.File.Exists(this.Page.MapPath(rssContentSelectorDialogTemplate)))
                dialogTemplate = this.Page.LoadTemplate(rssContentSelectorDialogTemplate);
                else
                    dialogTemplate = new DefaultTemplate();
            }            
            dialogTemplate.InstantiateIn(container);

            var feedProviderNames = RssProviderService.GetFeedProviderNames();
            if (feedProviderNames != null)
            {
                foreach (string item in feedProviderNames)
			    {
                    if (!String.IsNullOrEmpty(item))
                    {
                    // The display text swaps underscores for spaces while the value keeps the raw
                    // name, so "My_Feed" shows as "My Feed" but is stored as "My_Feed". Empty
                    // names are skipped.
                    var lic = new ListItem(item.Replace('_', ' '), item);
                        if(item==feedProviderName)
                        {
                            lic.Selected = true;
                        }
                        container.FeedProviders.Items.Add(lic);
                    }
			    }
                // The change handler is attached only when provider names were returned.
                // AutoPostBack is turned on in every case.
                container.FeedProviders.SelectedIndexChanged += new EventHandler(FeedProviders_SelectedIndexChanged);
            }
            container.FeedProviders.AutoPostBack = true;
            // With no provider chosen yet, the first returned name becomes the current one. It is
            // written back to the RssContent item at the end of this method.
            if (String.IsNullOrEmpty(feedProviderName) && feedProviderNames != null && feedProviderNames.Count > 0)
            {
                feedProviderName = feedProviderNames[0];
            }
                // When no feed provider is found for the name, the grid gets no data source and
                // the select-all and clear-all links get no handlers, so DataBind shows the
                // empty-data template.
                var feedProvider = RssProviderService.GetFeedProvider(feedProviderName);
                if (feedProvider != null)
                {
                    var channels = feedProvider.GetChannels();
                    container.ChannelsGrid.DataSource = channels;
                    // ChannelId is the data key, so row handlers can read each row's Guid through
                    // DataKeys by row index.
                    container.ChannelsGrid.DataKeyNames = new String[] { "ChannelId" };
                    
                    container.ChannelsGrid.RowDataBound += new GridViewRowEventHandler(ChannelsGrid_RowDataBound);

                    container.SelectAllChannels.CommandName = "SelectAll";
                    container.SelectAllChannels.Command += new CommandEventHandler(Button_Command);
                    container.ClearAllChannels.CommandName = "ClearAll";
                    container.ClearAllChannels.Command += new CommandEventHandler(Button_Command);
                }
            this.Controls.Add(container);
            // Binding after the container is in the control tree fires ChannelsGrid_RowDataBound
            // for each row. That handler ticks the checkboxes from selectedIds.
            container.ChannelsGrid.DataBind();
            ((RssContent)TypeContainer).FeedProviderName = feedProviderName;
        }

        /// <summary>
        /// Replaces the whole selection with every channel id of the current feed provider, then
        /// forces a rebuild so all boxes appear ticked.
        /// </summary>
        void SelectAllChannels()
        {
            selectedIds.Clear();
            var feedProvider = RssProviderService.GetFeedProvider(feedProviderName);
            var channels = feedProvider.GetChannels();
            foreach (RssChannel item in channels)
            {
                selectedIds.Add(item.ChannelId);
            }
            ChildControlsCreated = false;
        }

        void ClearAllChannels()
        {
            selectedIds.Clear();
            ChildControlsCreated = false;
        }

        /// <summary>
        /// Runs for each bound row. Rows without a "selectChannel" checkbox, such as the header,
        /// are skipped.
        /// </summary>
        void ChannelsGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            CheckBox check = (CheckBox)e.Row.FindControl("selectChannel");
            if (check != null)
            {
                Guid id = (Guid)container.ChannelsGrid.DataKeys[e.Row.RowIndex].Value;
                if (selectedIds.Contains(id))
                {
                    check.Checked = true;
                }
                else
                {
                    check.Checked = false;
                }

                // Each checkbox posts back on change. The handler then re-reads every checkbox in
                // the grid.
                check.CheckedChanged += new EventHandler(
                    selectChannel_CheckedChanged);
                check.AutoPostBack = true;
            }
        }

        void FeedProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is not cleared here. The rebuild loads the new provider's channels and
            // ticks any of them already in selectedIds.
            feedProviderName = container.FeedProviders.SelectedItem.Value;            
            ChildControlsCreated = false;
        }

        /// <summary>
        /// Rebuilds the selection from the ticked boxes in the grid instead of toggling one id, so
        /// ids not shown in the current grid are dropped. For example, with {A, B} selected and a
        /// grid showing A and C, ticking C leaves {A, C}.
        /// </summary>
        void selectChannel_CheckedChanged(object sender, EventArgs e)
        {
            if (selectedIds == null)
            {
                selectedIds = new List<Guid>();
            }
            selectedIds.Clear();

            CheckBox check;
            foreach (GridViewRow item in container.ChannelsGrid.Rows)
            {
                check = (CheckBox)item.FindControl("selectChannel");
                if (check != null && check.Checked)
                {
                    selectedIds.Add((Guid)container.ChannelsGrid.DataKeys[item.RowIndex].Value);
                }
            }

            ChildControlsCreated = false;
        }

        /// <summary>
        /// Dispatches on the command names set in CreateChildControls. Any other name is ignored.
        /// </summary>
        private void Button_Command(object sender, CommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "SelectAll":
                    {
                        SelectAllChannels();
                        break;
                    }
                case "ClearAll":
                    {
                        ClearAllChannels();
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the fallback layout in code. Its IDs feedProviders, selectAllChannels,
        /// clearAllChannels, channelsGrid and selectChannel must match the lookups in Container and
        /// the row handlers.
        /// </summary>
        private class DefaultTemplate : ITemplate
    {
     #region ITemplate Members

        public void InstantiateIn(Control container)
        {
            Label tip = new Label();
            tip.Text = String.Format("{0} :", Messages.SelectFeedProvider);
            // Links the label to the dropdown through the dropdown's ID, which is assigned just
            // below.
            tip.AssociatedControlID = "feedProviders";
            container.Controls.Add(tip);


            DropDownList feedProviders = new DropDownList();
            feedProviders.ID = "feedProviders";
            container.Controls.Add(feedProviders);

            HtmlGenericControl groupSelection = new HtmlGenericControl("span");
            groupSelection.Attributes.Add("class", "groupSelection");
            container.Controls.Add(groupSelection);

            LinkButton selectAllFeeds = new LinkButton();
            selectAllFeeds.ID = "selectAllChannels";
            selectAllFeeds.Text = Messages.SelectAllChannels;
            groupSelection.Controls.Add(selectAllFeeds);

            Literal seperator = new Literal();
            seperator.Text = " | ";
            groupSelection.Controls.Add(seperator);

            LinkButton clearAllFeeds = new LinkButton();
            clearAllFeeds.ID = "clearAllChannels";
            clearAllFeeds.Text = Messages.ClearAllChannels;
            groupSelection.Controls.Add(clearAllFeeds);

            HtmlGenericControl configTools = new HtmlGenericControl("div");
            configTools.Attributes.Add("class", "configTools big");
            container.Controls.Add(configTools);

            GridView grid = new GridView();
            grid.CssClass = "listItems";
            grid.ID = "channelsGrid";
            grid.AutoGenerateColumns = false;
            grid.GridLines = GridLines.None;

            // Shown in place of rows when the feed provider has no channels or none is bound.
            grid.EmptyDataTemplate = new EmptyTemplate();

            TemplateField selectField = new TemplateField();
            selectField.ItemStyle.CssClass = "gridActions";
            selectField.HeaderText = Messages.SelectChannel;
            // Each row gets a checkbox named "selectChannel", which the row handlers find with
            // FindControl.
            selectField.ItemTemplate = new SelectChannelTemplate();
            grid.Columns.Add(selectField);

            BoundField channelField = new BoundField();
            // Shows each channel's Title property. The id stays hidden and comes from the grid's
            // data keys.
            channelField.DataField = "Title";
            channelField.HeaderText = Messages.ChannelTitle;
            grid.Columns.Add(channelField);

            configTools.Controls.Add(grid);
        }

        private class EmptyTemplate : ITemplate
        {
            #region ITemplate Members

                public void InstantiateIn(Control container)
                {
                    Label emptyTemplate = new Label();
                    emptyTemplate.Text = Messages.NoChannels;
                    container.Controls.Add(emptyTemplate);
                }
            #endregion
        }

        private class SelectChannelTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                CheckBox selectChannel = new CheckBox();
                selectChannel.ID = "selectChannel";
                container.Controls.Add(selectChannel);
            }
            #endregion
        }
        
        #endregion
}
        /// <summary>
        /// Each property looks up its control by ID on first use and caches it. The feed provider
        /// control is cast to ListControl and the links to IButtonControl, so a custom template
        /// with other control types at those IDs fails the cast.
        /// </summary>
        private class Container : GenericContainer<RssContentSelector>
        {
            private ListControl feedProviders;
            private GridView channelsGrid;
            private IButtonControl selectAllChannels;
            private IButtonControl clearAllChannels;

            public Container(RssContentSelector owner)
                : base(owner) { }

            public ListControl FeedProviders
            {
                get
                {
                    if (feedProviders == null)
                    {
                       feedProviders = (ListControl)FindRequiredControl<Control>("feedProviders");
                    }
                    return feedProviders;
                }
            }

            public GridView ChannelsGrid
            {
                get
                {
                    if (channelsGrid == null)
                    {
                        channelsGrid = FindRequiredControl<GridView>("channelsGrid");
                    }
                    return channelsGrid;
                }
            }

            public IButtonControl SelectAllChannels
            {
                get
                {
                    if (selectAllChannels == null)
                    {
                        selectAllChannels = (IButtonControl)FindRequiredControl<Control>("selectAllChannels");
                    }
                    return selectAllChannels;
                }
            }

            public IButtonControl ClearAllChannels
            {
                get
                {
                    if (clearAllChannels == null)
                    {
                        clearAllChannels = (IButtonControl)FindRequiredControl<Control>("clearAllChannels");
                    }
                    return clearAllChannels;
                }
            }
        }
    }
}
