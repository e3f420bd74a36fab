/*
 * Renders a date archive of published content, either as a tree of years and months or as an
 * auto-postback drop-down, and each entry links to a URL carrying Year and Month query values.
 * GetCachedDates returns month groups from the request cache. On a miss it calls GetDates, which
 * queries the ContentManager sorted by publication date descending (or walks CustomDataSource) and
 * folds consecutive items into ArchiveItem counts. InitializeControls picks
 * BindHierarchicalArchive or BindArchive by ArchiveMode; both build entries with
 * CreateArchiveItemText and CreateArchiveItemValue and mark the entry matching the request's Year
 * and Month. Setting ParentIDs or ArchiveSpan rewrites the content filter through
 * BuildFilterFromLegacyProperties, and the settings kept in fields travel across postbacks in
 * control state. ArchiveContainer is an older lazy accessor for the same template controls, and
 * ArchiveBaseToolboxItem exposes the control in the designer toolbox.
 */
using System;
using System.Web;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Web.Caching;
using System.Web.UI;
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Caching;
using Telerik.Cms.Engine.Configuration;
using System.Text;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.ContentViewFiltering;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.Security;
using Telerik.Cms.Web.UI;
using Telerik.Web.UI;
using Telerik.Web;
using Telerik.Workflow;

using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using Telerik.Framework.Utilities;

namespace Telerik.Cms.Engine.WebControls
{
	/// <summary>
	/// A simple CMS control that shows the available archive. It works in two modes - hierarchical (information for the count of the items in the archives)
	/// and simple - a dropdown listing no information for the number of the items in the archive.
	/// </summary>
	public class ContentArchive : SimpleControl, ContentViewFiltering.IFilterableContentControl
	{
		/// <summary>
		/// Embedded resource name of the default layout template, returned by LayoutTemplateName.
		/// </summary>
		private const string ContentArchiveTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.ArchiveTemplate.ascx";
        /// <summary>
        /// Cache for ProviderNameImpl, filled on first read and kept for the lifetime of this
        /// control instance.
        /// </summary>
        private string providerNameImpl;
        /// <summary>
        /// Created lazily by the Manager property from ProviderName.
        /// </summary>
        private ContentManager manager;
	    /// <summary>
	    /// These six fields live outside ViewState and are carried across postbacks by
	    /// SaveControlState and LoadControlState, which read and write them in a fixed order.
	    /// </summary>
	    private DisplayMode archiveMode;
		private DisplaySpan archiveSpan;
		private bool displayContentCount;
        private string publicationDateMetaKey;
        private string expirationDateMetaKey;
        private string archivePageUrl;
        /// <summary>
        /// Kept in a plain field and saved in neither ViewState nor control state, so it affects
        /// only the request on which it is set.
        /// </summary>
        private IList customDataSource;

        /// <summary>
        /// Gets or sets the parent identifiers.
        /// </summary>
        /// <value>The parent ids.</value>
        [WebSysDescription("ContentView_ParentIDs_Description")]
        [DefaultValue(null)]
        [TypeConverter("Telerik.Framework.Utilities.GuidArrayConverter, Telerik.Framework")]
        [Category("Behavior")]
        public virtual Guid[] ParentIDs
        {
            get
            {
                // When nothing is stored, an empty array is returned, so a fresh control reports
                // no parents rather than null.
                object idList = ViewState["ParentIDs"];
                return idList != null ? (Guid[])idList : new Guid[0];
            }
            set
            {
                ViewState["ParentIDs"] = value;
                var builder = new ContentFilterBuilder(this);
                // The old ParentID In statement is removed first because
                // BuildFilterFromLegacyProperties adds a parent filter only when the builder
                // parses none, so without this step a changed ParentIDs would not reach the
                // filter.
                builder.RemoveFilter(new ContentFilterStatement("ParentID", string.Empty, ContentFilter.Condition.In, ContentFilter.JoinType.And));
                BuildFilterFromLegacyProperties();
            } // set          				
        }

        /// <summary>
        /// Gets or sets the name of the custom provider for the content.
        /// </summary>
        /// <value>The name of the custom provider for the content.</value>
        [Category("Data")]
        public virtual string ProviderName
        {
            get
            {
                // An explicitly stored name wins; otherwise the configured default from
                // GetDefaultContentProvider is returned, so the getter is null or empty only if
                // such a name was stored or the default itself is empty.
                object provider = ViewState["ProviderName"];
                if (provider != null)
                {
                    return (string)provider;
                }
                return GetDefaultContentProvider();
            }
            set
            {
                ViewState["ProviderName"] = value;
            }
        }

        [Category("Data")]
        public string PublicationDateMetaKey
        {
            get
            {
                // Null or empty falls back to "Publication_Date", so clearing the property
                // restores the default key used for sorting, filtering and grouping.
                if (string.IsNullOrEmpty(publicationDateMetaKey))
                    return "Publication_Date";

                return publicationDateMetaKey;
            }
            set
            {
                publicationDateMetaKey = value;
            }
        }

        public string ExpirationDateMetaKey
        {
            get
            {
                // Same fallback rule as PublicationDateMetaKey, with "Expiration_Date" as the
                // default.
                if (string.IsNullOrEmpty(expirationDateMetaKey))
                    return "Expiration_Date";

                return expirationDateMetaKey;
            }
            set
            {
                expirationDateMetaKey = value;
            }
        }

        /// <summary>
        /// When set, GetDates groups these items instead of querying the manager, skipping both the
        /// meta key check and the filter. Each element must be an IContent whose publication meta
        /// value is a DateTime, ordered newest first.
        /// </summary>
        [Category("Data")]
        public IList CustomDataSource
        {
            get { return customDataSource; }
            set { customDataSource = value; }
        }

        [Category("Behavior")]
        public String ControlTitle
        {
            get
            {
                // Copied into the optional controlTitle template control during
                // InitializeControls; empty when unset.
                object val = ViewState["ControlTitle"];

                if (val != null)
                    return (string)val;

                return String.Empty;
            }
            set
            {
                ViewState["ControlTitle"] = value;
            }
        }

        [Category("Behavior")]
        [WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
        public string ArchivePageUrl
        {
            // When non-empty, CreateArchiveItemValue uses this as the base path of every archive
            // link instead of the current page's path.
            get
            {
                return archivePageUrl;
            }
            set
            {
                archivePageUrl = value;
            }
        }

		/// <summary>
		/// Gets or sets the archive mode.
		/// </summary>
		/// <value>The archive mode.</value>
		[Category("Behavior")]
		public DisplayMode ArchiveMode
		{
			// Hierarchical binds and shows the tree. Any other value binds the drop-down, which is
			// visible only for DropDownList.
			get { return this.archiveMode; }
			set { this.archiveMode = value; }
		}

		/// <summary>
		/// Gets or sets the archive span.
		/// </summary>
		/// <value>The archive span.</value>
		[Category("Behavior")]
		public DisplaySpan ArchiveSpan
		{
			get { return this.archiveSpan; }
			set
			{
			    // The previous GreaterOrEqual publication date statement is removed before
			    // BuildFilterFromLegacyProperties adds one for the new span.
			    this.archiveSpan = value;
				var builder = new ContentFilterBuilder(this);
				builder.RemoveFilter(new ContentFilterStatement(PublicationDateMetaKey,
																ContentFilter.Condition.GreaterOrEqual));
				
				BuildFilterFromLegacyProperties();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [display content count].
		/// </summary>
		/// <value><c>true</c> if [display content count]; otherwise, <c>false</c>.</value>
		[Category("Behavior")]
		public bool DisplayContentCount
		{
			// Controls the count suffix from CreateArchiveItemText and on tree year nodes. The
			// drop-down's Years mode appends year totals regardless of this flag.
			get { return this.displayContentCount; }
			set { this.displayContentCount = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [pass provider with URL].
		/// </summary>
		/// <value><c>true</c> if [pass provider with URL]; otherwise, <c>false</c>.</value>
		[Category("Behavior")]
		[WebSysDescription("ContentArchive_PassProviderWithURL")]
		public bool PassProviderWithURL
		{
            get
            {
                // False when unset. When true, CreateArchiveItemValue adds a ContentProvider
                // parameter holding ProviderNameImpl to each archive link.
                object obj = ViewState["PassProviderWithURL"];
                return (obj != null) && ((bool)obj);
            }
            set
            {
                ViewState["PassProviderWithURL"] = value;
            }
        }

		/// <summary>
		/// Gets or sets the date format for the dates in the archive.
		/// </summary>
		/// <value>The date format.</value>
		[Category("Appearance")]
		public virtual String DateFormat
		{
		    get
		    {
		        var val = ViewState["DateFormat"];
		        if(val != null)
		        {
		            return (String)val;
		        }
		        // Default format for month entries. CreateArchiveItemText formats the first day of
		        // each month with it, giving the month name followed by the four-digit year.
		        return "MMMM yyyy";
		    }
		    set
		    {
		        ViewState["DateFormat"] = value;
		    }
		}

	    /// <summary>
	    /// Gets or sets the Css class of the span containing the currently displayed archive.
	    /// </summary>
	    /// <value>The name of the CSS.</value>
	    [Category("Appearance")]
	    public virtual String SelectedItemCssClass
		{
			get
		    {
		        var val = ViewState["SelectedItemCssClass"];
		        if(val != null)
		        {
		            return (String)val;
		        }
		        // Default class added to the selected drop-down item; an empty value suppresses
		        // the class attribute.
		        return "selectedItem";
		    }
			set
		    {
		        ViewState["SelectedItemCssClass"] = value;
		    }
		}

	    /// <summary>
		/// Gets or sets the format of the number of all contents in the archive.
		/// </summary>
		/// <value>The count format.</value>
		[Category("Appearance")]
		public virtual String CountFormat
		{
			get
			{
			    var val = ViewState["CountFormat"];
			    if (val != null)
			    {
			        return (String) val;
			    }
			    // Null when unset, and int.ToString(null) then uses the general format, so a count
			    // of 5 shows as "5".
			    return null;
			}
			set
			{
			    ViewState["CountFormat"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the layout template path.
		/// </summary>
		[DefaultValue("")]
		[WebEditor("Telerik.FileManager.UrlWebEditor, Telerik.FileManager")]
		[Category("Appearance")]
		[Themeable(false)]
		[WebSysTemplate("Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.ArchiveTemplate.ascx", "ContentArchive_Template_Desc", "/Generic_Content/", true, "2008-01-19")]
		public override string LayoutTemplatePath
		{
		    get
		    {
		        // Delegates to the base; the override exists to attach the designer attributes
		        // that point at the embedded default template.
		        return base.LayoutTemplatePath;
		    }
		    set
		    {
		        base.LayoutTemplatePath = value;
		    }
		}

	    /// <summary>
	    /// Gets the name of the layout template.
	    /// </summary>
	    /// <value>The name of the layout template.</value>
	    public override string LayoutTemplateName
	    {
	        get { return ContentArchiveTemplateName; }
	    }

	    /// <summary>
	    /// Gets the content item key.
	    /// </summary>
	    /// <value>The content item key.</value>
	    public virtual String ContentItemKey
		{
			// HttpContext.Items key under which ProviderNameImpl looks for an IUrlRewriteData.
			get { return "CntItem"; }
		}

		/// <summary>
		/// Gets the content provider key.
		/// </summary>
		/// <value>The content provider key.</value>
		public virtual String ContentProviderKey
		{
			// Request parameter name that ProviderNameImpl falls back to for the provider name.
			get { return "CntProv"; }
		}

		/// <summary>
		/// Gets or sets the filter expression for the content.
		/// </summary>
		/// <value>The filter expression.</value>
		[DefaultValue("")]
		[Category("Filtering")]
		public string FilterExpression
		{
            get
            {
                // Appended to the cache key built by GetKey, so differing expressions get separate
                // cached archives.
                object val = ViewState["FilterExpression"];
                if (val != null)
                    return (string)val;

                return String.Empty;
            }
            set
            {
                ViewState["FilterExpression"] = value;
            }
        }

        #region Design-time properties
        [Category("Behavior")]
        [Description("Gets or sets the way months and years are displayed in the archive. When both are displayed, the archive is grouped by year.")]
        public MonthAndYearMode TimeDisplay
        {
            get
            {
                // Stored under the "DisplayMode" ViewState key. Defaults to MonthsAndYears, which
                // groups months under their year in both views.
                object val = ViewState["DisplayMode"];
                if (val != null)
                    return (MonthAndYearMode)val;

                return MonthAndYearMode.MonthsAndYears;
            }
            set
            {
                ViewState["DisplayMode"] = value;
            }
        }
        #endregion

        #region Non-browsable properties
        /// <summary>
        /// Gets the manager.
        /// </summary>
        /// <value>The manager.</value>
        protected virtual ContentManager Manager
        {
            get
            {
                // Built once from ProviderName on first access; changing ProviderName afterwards
                // does not replace it.
                if (manager == null)
                {
                    manager = new ContentManager(ProviderName);
                }
                return manager;
            }
        }

	    protected override string AdditionalTemplateKey
	    {
	        // Supplies ProviderName as the extra template key the base class asks for.
	        get { return ProviderName; }
	    }
        #endregion

	    #region List View Settings
        [Category("Behavior")]
        [Description("Specifies whether the treeview should be expanded or collapsed by default. It applies only for the List mode of the control. The default value is True.")]
        public bool IsExpandedList
        {
            get
            {
                // Defaults to true. When false in Hierarchical mode, OnPreRender registers
                // ContentArchive.js and InitializeControls sets the tree's client load handler to
                // treeCollapseAllNodes.
                object val = ViewState["IsExpandedList"];
                if (val == null)
                    return true;

                return (bool)val;
            }
            set
            {
                ViewState["IsExpandedList"] = value;
            }
        }
	    #endregion

	    #region Managed Controls

	    protected virtual System.Web.UI.ITextControl ControlTitleControl
	    {
	        // Fetched with false, unlike the tree and drop-down; InitializeControls null-checks it
	        // before setting the title text.
	        get { return Container.GetControl<ITextControl>("controlTitle", false); }
	    }

        protected virtual RadTreeView ArchiveTreeView
	    {
	        get
	        {
	            // Read in every mode, because InitializeControls sets its Visible flag either way.
	            return Container.GetControl<RadTreeView>("archiveTreeView", true);
	        }
	    }

        public System.Web.UI.WebControls.ListControl ArchiveDropDownList
	    {
	        // In MonthsAndYears mode BindArchive casts this to OptgroupDropDownList, so for that
	        // mode the template's dropDownList must be of that type.
	        get { return Container.GetControl<System.Web.UI.WebControls.ListControl>("dropDownList", true); }
	    }

	    #endregion

		/// <summary>
		/// Gets the name of the content provider.
		/// </summary>
		/// <value>The name of the content provider.</value>
		protected virtual String ProviderNameImpl
		{
			get
			{
				// Resolution order is ProviderName, then the provider of the IUrlRewriteData
				// stored under ContentItemKey in HttpContext.Items, then the ContentProviderKey
				// request value, then the default provider. Since ProviderName already falls back
				// to the default, the later branches are reached only when it yields null or
				// empty.
				if (string.IsNullOrEmpty(providerNameImpl))
				{
					if (!string.IsNullOrEmpty(ProviderName))
					{
	                    providerNameImpl = ProviderName;
	                }
					else if (Context.Items.Contains(ContentItemKey))
					{
						providerNameImpl = ((IUrlRewriteData)Context.Items[ContentItemKey]).ProviderName;
					}
	                else
	                {
						providerNameImpl =
							string.IsNullOrEmpty(Context.Request[ContentProviderKey]) ?
							GetDefaultContentProvider()
							:
							Context.Request[ContentProviderKey];
					}
				}
                return providerNameImpl;
            }
        }

		/// <summary>
		/// Adds the attributes to render.
		/// </summary>
		/// <param name="writer">The writer that is used to render to the output.</param>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// Writes just the class attribute, and only when CssClass is set.
			if (!string.IsNullOrEmpty(CssClass))
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
			}
		}

		/// <summary>
		/// Renders the tag start.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Renders the tag end.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Raises the <see cref="E:Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Page != null)
			{
				// ASP.NET calls SaveControlState and LoadControlState only for registered
				// controls; without this, the archive settings held in fields would reset on
				// postback.
				Page.RegisterRequiresControlState(this);
			}
		}

		/// <summary>
		/// Loads the control state. The archive settings are stored in the control state.
		/// </summary>
		/// <param name="savedState">State of the saved.</param>
		protected override void LoadControlState(Object savedState)
		{
            // The indices must match the order written by SaveControlState; reordering one without
            // the other casts values into the wrong fields. A null state leaves the fields
            // unchanged.
            if (savedState != null)
            {
                Object[] state = (Object[])savedState;
                this.archiveMode = (DisplayMode)state[0];
                this.archiveSpan = (DisplaySpan)state[1];
                this.displayContentCount = (bool)state[2];
                this.publicationDateMetaKey = (string)state[3];
                this.archivePageUrl = (string)state[4];
                this.expirationDateMetaKey = (string)state[5];
            }
		}

		/// <summary>
		/// Saves the control state. The archive settings are stored in the control state.
		/// </summary>
		/// <returns>An <see cref="T:System.Object"/> that represents the current control state.</returns>
		protected override Object SaveControlState()
		{
		    // The element order is the contract read back by LoadControlState: mode, span, count
		    // flag, publication key, page URL, expiration key. Null strings are stored as they
		    // are, and the key getters turn them back into defaults.
		    return new Object[]
		               {
		                   archiveMode, 
                           archiveSpan, 
                           displayContentCount, 
                           publicationDateMetaKey,
                           archivePageUrl,
                           expirationDateMetaKey
                       };
        }

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnPreRender(EventArgs e)
		{
            base.OnPreRender(e);
            // This is the same condition under which InitializeControls sets OnClientLoad, so the
            // script is included only when the tree starts collapsed.
            if (Page != null && this.archiveMode == DisplayMode.Hierarchical && !IsExpandedList)
            {
                Page.ClientScript.RegisterClientScriptResource(typeof(ContentArchive), "Telerik.Cms.Engine.Resources.ContentArchive.js");
            }
		}

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // Crawler requests receive no archive markup at all.
            if (!CmsContext.IsCrawlerRequest)
            {
                base.Render(writer);
            }
        }

        protected override void InitializeControls(System.Web.UI.Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            if(this.ControlTitleControl != null)
            {
                this.ControlTitleControl.Text = ControlTitle;
            }

            // The tree is shown only in Hierarchical mode with a page. At design time Page is
            // null, and the message literal below is added instead.
            if (this.archiveMode == DisplayMode.Hierarchical && Page != null)
            {
                this.ArchiveTreeView.Visible = true;
                if (!this.IsExpandedList)
                {
                    this.ArchiveTreeView.OnClientLoad = "treeCollapseAllNodes";
                }
            }
            else
            {
                this.ArchiveTreeView.Visible = false;
            }

            // AutoPostBack makes each selection post back, where
            // ArchiveDropDownList_SelectedIndexChanged redirects to the selected item's URL.
            this.ArchiveDropDownList.SelectedIndexChanged += new System.EventHandler(this.ArchiveDropDownList_SelectedIndexChanged);
            this.ArchiveDropDownList.AutoPostBack = true;
            this.ArchiveDropDownList.Visible = (this.archiveMode == DisplayMode.DropDownList);

            // Only one view is bound. Every non-Hierarchical mode fills the drop-down, even though
            // it is visible only in DropDownList mode.
            if (this.archiveMode == DisplayMode.Hierarchical)
            {
                this.BindHierarchicalArchive(this.ArchiveTreeView);
            }
            else
            {
                this.BindArchive(this.ArchiveDropDownList);
            }

            // At design time (no Page) the tree cannot be shown, so a plain text message is added
            // to the control instead.
            if (Page == null && this.archiveMode == DisplayMode.Hierarchical)
            {
                Literal errorLiteral = new Literal();
                errorLiteral.Text = "Archive control in List mode cannot be rendered in design mode.";
                this.Controls.Add(errorLiteral);
            }
        }

        protected virtual void BindArchive(ListControl list)
        {
            // The cache is used only when there is an HttpContext; at design time dates are
            // computed directly. A null result means GetDates found an invalid filter and has
            // already added an error literal.
            List<ArchiveItem> dates = (this.Context != null) ? GetCachedDates() : GetDates();
            if (dates == null)
                return;

            int month = 0;
            int year = 0;
            // Selection is read from the Year query value, and Month defaults to "0", so a
            // year-only URL selects the year entry in Years mode and nothing in the month modes.
            // Only text before the first comma is parsed, since a repeated key comes back
            // comma-joined ("2,2" gives 2). Non-numeric values make int.Parse throw
            // FormatException.
            if (this.Context != null && !String.IsNullOrEmpty(this.Context.Request["Year"]))
            {
                string monthString = String.IsNullOrEmpty(this.Context.Request["Month"]) ? "0" : this.Context.Request["Month"];
                string yearString = this.Context.Request["Year"];

                int queryIndex = monthString.IndexOf(',');
                if (queryIndex != -1)
                    monthString = monthString.Substring(0, queryIndex);

                queryIndex = yearString.IndexOf(',');
                if (queryIndex != -1)
                    yearString = yearString.Substring(0, queryIndex);

                month = int.Parse(monthString);
                year = int.Parse(yearString);
            }

            int preYear = 0;
            int countYear = 0;

            // The first entry is a jump-to prompt whose value is the current URL, so choosing it
            // redirects back to the same page.
            list.Items.Add(new ListItem(Messages.JumpTo, HttpContext.Current.Request.Url.ToString()));
            foreach (ArchiveItem archiveItem in dates)
            {
                ListItem item = new ListItem();
                switch (TimeDisplay)
                {
                    // One entry per month group, with a dated text and a Year and Month link; it
                    // is selected when both query values match.
                    case MonthAndYearMode.Months:
                        item.Text = CreateArchiveItemText(archiveItem.Year, archiveItem.Month, archiveItem.Count);
                        item.Value = CreateArchiveItemValue(archiveItem.Year, archiveItem.Month);
                        if (month == archiveItem.Month && year == archiveItem.Year)
                        {
                            item.Selected = true;
                            if (!string.IsNullOrEmpty(this.SelectedItemCssClass))
                                item.Attributes.Add("class", this.SelectedItemCssClass);
                        }
                        list.Items.Add(item);
                        break;
                    // Emits one entry per distinct year and sums its month counts in countYear.
                    // The total is appended to the previous year's text when the next year starts;
                    // the "Jump" prefix check skips the leading prompt at the first year. Example:
                    // groups (Y,3,2), (Y,1,1), (Y-1,12,4) give "Y (3)" and, after the loop, "Y-1
                    // (4)".
                    case MonthAndYearMode.Years:
                        if (archiveItem.Year != preYear)
                        {
                            if (!list.Items[list.Items.Count - 1].Text.StartsWith("Jump"))
                                list.Items[list.Items.Count - 1].Text += " (" + countYear + ")";

                            countYear = 0;
                            item.Text = archiveItem.Year.ToString();
                            item.Value = CreateArchiveItemValue(archiveItem.Year, 0);
                            if (year == archiveItem.Year)
                            {
                                item.Selected = true;
                                if (!string.IsNullOrEmpty(this.SelectedItemCssClass))
                                    item.Attributes.Add("class", this.SelectedItemCssClass);
                            }
                            preYear = archiveItem.Year;
                            list.Items.Add(item);
                        }
                        countYear += archiveItem.Count;

                        break;
                    // Starts an option group labelled with the year whenever the year changes,
                    // then adds the month entry. This relies on dates being sorted so that each
                    // year's months are adjacent.
                    case MonthAndYearMode.MonthsAndYears:
                        if (archiveItem.Year != preYear)
                        {
                            ((OptgroupDropDownList)this.ArchiveDropDownList).AddGroup(archiveItem.Year.ToString());
                        }
                        preYear = archiveItem.Year;

                        item.Text = CreateArchiveItemText(archiveItem.Year, archiveItem.Month, archiveItem.Count);
                        item.Value = CreateArchiveItemValue(archiveItem.Year, archiveItem.Month);
                        if (month == archiveItem.Month && year == archiveItem.Year)
                        {
                            item.Selected = true;
                            if (!string.IsNullOrEmpty(this.SelectedItemCssClass))
                                item.Attributes.Add("class", this.SelectedItemCssClass);
                        }
                        list.Items.Add(item);
                        break;
                }
            }

            // The last year's total is appended here, because inside the loop a total is written
            // only when a later year begins.
            if (TimeDisplay == MonthAndYearMode.Years)
            {
                list.Items[list.Items.Count - 1].Text += " (" + countYear + ")";
            }
        }

        protected virtual void BindHierarchicalArchive(RadTreeView tree)
        {
            List<ArchiveItem> dates = (this.Context != null) ? this.GetCachedDates() : GetDates();

            int month = 0;
            int year = 0;
            // Unlike the drop-down, both Month and Year must be present. A year-only URL leaves
            // year at 0, so no node is selected.
            if (this.Context != null && !String.IsNullOrEmpty(this.Context.Request["Month"])
                && !String.IsNullOrEmpty(this.Context.Request["Year"]))
            {
                string monthString = this.Context.Request["Month"];
                string yearString = this.Context.Request["Year"];

                int queryIndex = monthString.IndexOf(',');
                if (queryIndex != -1)
                    monthString = monthString.Substring(0, queryIndex);

                queryIndex = yearString.IndexOf(',');
                if (queryIndex != -1)
                    yearString = yearString.Substring(0, queryIndex);

                month = int.Parse(monthString);
                year = int.Parse(yearString);
            }

            if (dates == null)
                return;

            int preYear = 0;
            int countYear = 0;

            // This placeholder lets the first year change append a count without a null check. It
            // is never added to the tree, so that first suffix is discarded.
            RadTreeNode yearNode = new RadTreeNode();
            foreach (ArchiveItem archiveItem in dates)
            {
                // In the year modes a new root node starts whenever the year changes. Before that,
                // the running total is appended to the previous year node when counts are shown.
                // Year nodes link to a Year-only URL and are expanded only in MonthsAndYears.
                if (archiveItem.Year != preYear && TimeDisplay != MonthAndYearMode.Months)
                {
                    if (DisplayContentCount)
                        yearNode.Text += " (" + countYear + ")";

                    yearNode = new RadTreeNode(archiveItem.Year.ToString(), archiveItem.Year.ToString());
                    yearNode.NavigateUrl = CreateArchiveItemValue(archiveItem.Year, 0);
                    countYear = 0;

                    yearNode.Expanded = (TimeDisplay == MonthAndYearMode.MonthsAndYears);

                    preYear = archiveItem.Year;
                    if (year == archiveItem.Year)
                    {
                        yearNode.Selected = true;
                    }
                    tree.Nodes.Add(yearNode);
                }

                // Text and value come from the same helpers the drop-down uses. The value URL is
                // also the navigate URL, so clicking a month loads the page with Year and Month
                // set.
                RadTreeNode monthNode = new RadTreeNode(CreateArchiveItemText(
                    archiveItem.Year, archiveItem.Month, archiveItem.Count), CreateArchiveItemValue(
                    archiveItem.Year, archiveItem.Month));

                monthNode.NavigateUrl = CreateArchiveItemValue(archiveItem.Year, archiveItem.Month);
                if (month == archiveItem.Month && year == archiveItem.Year)
                {
                    monthNode.Selected = true;
                }
                // Months puts month nodes at the root and MonthsAndYears puts them under the
                // current year node. In Years mode the month node is built but not added, leaving
                // only year nodes.
                switch (TimeDisplay)
                {
                    case MonthAndYearMode.Months:
                        tree.Nodes.Add(monthNode);
                        break;
                    case MonthAndYearMode.MonthsAndYears:
                        yearNode.Nodes.Add(monthNode);
                        break;
                }

                countYear += archiveItem.Count;
            }

            // The final year's total is added here, since the loop appends it only when a later
            // year begins. Example: groups (Y,3,2) and (Y,1,1) leave countYear at 3, so the single
            // node reads "Y (3)".
            if (TimeDisplay != MonthAndYearMode.Months && DisplayContentCount && tree.Nodes.Count > 0)
                tree.Nodes[tree.Nodes.Count - 1].Text += " (" + countYear + ")";
        }

        private List<ArchiveItem> GetCachedDates()
        {
            List<ArchiveItem> dates = null;
            // The key hashes the inputs that shape the query, so controls with the same parents,
            // provider, span, UI language and filter share one entry.
            string key = GetKey();

            if (this.Context != null)
            {
                // The cache holds the grouped counts for one day or until the provider's content
                // changes.
                dates = (List<ContentArchive.ArchiveItem>)this.Context.Cache[key];
                if (dates == null)
                {
                    dates = GetDates();
                    // Null results are not cached, so an invalid filter is evaluated again, and
                    // its error shown, on every request.
                    if (dates != null)
                        Context.Cache.Add(key, dates, new GCCacheDependency(this.Manager.Provider.Name), DateTime.Now.AddDays(1.0), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                }
            }

            return dates;
        }

        protected virtual List<ArchiveItem> GetDates()
        {
            var tempList = new List<ArchiveItem>();
            // Without a custom source, a provider lacking the publication meta key yields an empty
            // list, which binds no entries instead of failing.
            if (!this.Manager.MetaKeys.ContainsKey(this.PublicationDateMetaKey) && this.CustomDataSource == null)
                return tempList;

            IList items;
            if (CustomDataSource != null)
            {
                items = CustomDataSource;
            }
            else
            {
                // Descending order puts the newest month first and keeps each month's items
                // together for the grouping loop below.
                string sortExpr = PublicationDateMetaKey + " DESC";

                ContentFilterBuilder builder = GetFilterBuilder();
                // Limits results to items published no later than one day after now. The bound is
                // quoted in DateTime's default string form for the current culture.
                builder.AddFilter(new ContentFilterStatement(PublicationDateMetaKey,
                                                             '"' + DateTime.Now.AddDays(1).ToString() + '"', ContentFilter.Condition.LessOrEqual, ContentFilter.JoinType.And));

                // An invalid filter puts the builder's error messages into a literal at the top of
                // the control and returns null, which both binders treat as nothing to bind.
                if (builder.IsFilterValid)
                {
                    items = Manager.GetContent(
                        0, // start at very first offset
                        0,
                        sortExpr, // sorting param
                        builder.ParseTagFilter(),
                        ContentStatus.Published,
                        null, // relations... we can't support them here
                        builder.ParseParentsFilter(),
                        builder.ParseMetaFieldsFilter());
                }
                else
                {
                    Literal errorsLiteral = new Literal();
                    errorsLiteral.Text = string.Concat(builder.FilterErrors.ToArray());

                    Controls.AddAt(0, errorsLiteral);

                    return null;
                }
            }

            // Grouping state: the month and year being counted (0 before the first item), the
            // running count for that month, and how many items have been seen, so the last group
            // can be flushed when itemsCounted reaches items.Count.
            int currentMonth = 0;
            int currentYear = 0;
            int monthCount = 0;
            int itemsCounted = 0;

            foreach (IContent item in items)
            {
                // The grouping below assumes items are ordered by publication date descending,
                // so each month's items are contiguous; a custom data source must keep that order
                // or months will repeat. The cast throws if an item lacks a DateTime value under
                // this key.
                DateTime publicationDate = (DateTime)item.GetMetaData(this.PublicationDateMetaKey);
                itemsCounted++;
                // A change of month closes the previous group with its count and restarts at 1.
                // The first item only raises the count from 0 to 1, since there is no group to
                // close. Example: months 3, 3, 1 of year Y emit (Y,3,2) when the third item
                // arrives and (Y,1,1) at the end.
                if (currentMonth != publicationDate.Month || currentYear != publicationDate.Year)
                {
                    if (currentMonth != 0 || currentYear != 0)
                    {
                        tempList.Add(new ArchiveItem(currentYear, currentMonth, monthCount));
                        monthCount = 1;
                    }
                    else
                        monthCount++;
                }
                else
                    monthCount++;

                currentMonth = publicationDate.Month;
                currentYear = publicationDate.Year;
                // The last item flushes the open group. An empty list never enters the loop and
                // returns no groups.
                if (itemsCounted == items.Count)
                    tempList.Add(new ArchiveItem(currentYear, currentMonth, monthCount == 0 ? 1 : monthCount));
            }

            return tempList;
        }

        protected string CreateArchiveItemText(int year, int month, int itemsCount)
		{
			// A non-positive year or month yields empty text. Otherwise the first of the month is
			// formatted with DateFormat, and when DisplayContentCount is on the count, formatted
			// with CountFormat, is appended in parentheses; for example, count 12 adds " (12)".
			if (year > 0 && month > 0)
			{
                if (DisplayContentCount)
                    return new DateTime(year, month, 1).ToString(this.DateFormat) + " (" + itemsCount.ToString(CountFormat) + ")";

                return new DateTime(year, month, 1).ToString(this.DateFormat);
			}
			else
			{
				return String.Empty;
			}
		}

		protected string CreateArchiveItemValue(int year, int month)
		{
			// All keys are cleared from HttpUrlQuery.Current so the link carries only the archive
			// parameters. Example: year Y and month 3 with PassProviderWithURL off yield Year=Y
			// and Month=3; month 0 yields Year alone.
			HttpUrlQuery query = HttpUrlQuery.Current;

			string[] keys = query.AllKeys;
			foreach (String key in keys)
			{
				query.Remove(key);
			}

			query["Year"] = year.ToString();
			if (month > 0)
			{
				query["Month"] = month.ToString();
			}
			else
			{
				query.Remove("Month");
			}

			query.Remove("Day");

            if (this.PassProviderWithURL)
            {
                query["ContentProvider"] = this.ProviderNameImpl;
            }
            else
            {
                query.Remove("ContentProvider");
            }

		    String itemUrl;
            // The base path comes from ArchivePageUrl if set, then the CMS current URL's path,
            // then the raw request URL.
            if (!string.IsNullOrEmpty(ArchivePageUrl))
            {
                itemUrl = ArchivePageUrl;
            }
			else if (CmsContext.CurrentUrl != null)
            {
                itemUrl = CmsContext.CurrentUrl.Path;
            }
            else if (Context != null)
            {
                // The raw request URL is used with its query string cut off at the first '?'.
                itemUrl = Context.Request.RawUrl;
                if (itemUrl.Contains("?"))
                {
                    itemUrl = itemUrl.Substring(0, itemUrl.IndexOf('?'));
                }
            }
            else
            {
                // With no HttpContext there is no base path, so the entry gets an empty URL.
                return String.Empty;
            }
		    itemUrl += query.ToString();

            // When a language service is available, it rewrites the finished URL for the current
            // language.
            IUrlService languageService = UrlServices.GetLanguageService();
            if (languageService != null)
            {
                itemUrl = languageService.ResolveLanguageUrl(itemUrl);
            }

			return itemUrl;
		}

		private String GetKey()
		{
			// Concatenates the parent IDs, provider name, span, two-letter UI language and
			// FilterExpression, then uses the string's hash code as the cache key, so each UI
			// language gets its own entry.
			StringBuilder key = new StringBuilder();
			if (ParentIDs != null)
			{
				foreach (Guid ID in ParentIDs)
				{
					key.Append(ID.ToString());
				}
			}
			key.Append(this.ProviderName);
			key.Append(this.ArchiveSpan);
			key.Append(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
			key.Append(this.FilterExpression);

            return key.ToString().GetHashCode().ToString();
        }

	    /// <summary>
	    /// The selected value is a URL built by CreateArchiveItemValue, or the current URL for the
	    /// leading prompt. Response.Redirect ends the current response.
	    /// </summary>
	    protected void ArchiveDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Page != null)
            {
                Page.Response.Redirect(this.ArchiveDropDownList.SelectedValue);
            }
        }

		protected virtual string GetDefaultContentProvider()
		{
			// Returns the default provider name from the engine's configuration handler.
			return ConfigHelper.Handler.DefaultProvider;
		}

		/// <summary>
		/// Returns a new <see cref="ContentFilterBuilder"/> instance based on this control.
		/// </summary>
		/// <returns></returns>
		protected virtual ContentFilterBuilder GetFilterBuilder()
		{
			// GetDates builds its query from this builder, so overriding it changes which items
			// the archive counts.
			return new ContentFilterBuilder(this);
		}

		protected void BuildFilterFromLegacyProperties()
		{
			ContentFilterBuilder builder = new ContentFilterBuilder(this);

			// A ParentID In statement is added only when the builder has no parent filter yet, so
			// an existing parent filter stays. IDs are joined by appending ", " after each and
			// trimming the final two characters, giving "a, b" for two IDs.
			if (ParentIDs != null && ParentIDs.Length > 0 && builder.ParseParentsFilter().Length == 0)
			{
				StringBuilder bldr = new StringBuilder();
				foreach (Guid id in ParentIDs)
				{
					bldr.AppendFormat("{0}, ", id);
				}
				bldr.Remove(bldr.Length - 2, 2);

				builder.AddFilter(new ContentFilterStatement("ParentID", bldr.ToString(),
					ContentFilter.Condition.In, ContentFilter.JoinType.And));
			}
			// For a limited span the cutoff is today minus one, two or three years; any other span
			// value leaves it at DateTime's default. The statements for all three cutoffs computed
			// from today are removed before the current one is added, so the bound from a previous
			// span is taken out first.
			if (ArchiveSpan != DisplaySpan.All)
			{
				DateTime publicationLimit = new DateTime();
				switch (ArchiveSpan)
				{
					case DisplaySpan.OneYear:
						publicationLimit = DateTime.Today.AddYears(-1);
						break;
					case DisplaySpan.TwoYears:
						publicationLimit = DateTime.Today.AddYears(-2);
						break;
					case DisplaySpan.ThreeYears:
						publicationLimit = DateTime.Today.AddYears(-3);
						break;
				} // switch

				builder.RemoveFilter(new MetaSearchInfo(MetaValueTypes.DateTime,
					PublicationDateMetaKey,
					DateTime.Today.AddYears(-1),
					SearchCondition.GreaterOrEqual, JoinType.And));
				builder.RemoveFilter(new MetaSearchInfo(MetaValueTypes.DateTime,
					PublicationDateMetaKey,
					DateTime.Today.AddYears(-2),
					SearchCondition.GreaterOrEqual, JoinType.And));
				builder.RemoveFilter(new MetaSearchInfo(MetaValueTypes.DateTime,
					PublicationDateMetaKey,
					DateTime.Today.AddYears(-3),
					SearchCondition.GreaterOrEqual, JoinType.And));
				builder.AddFilter(new MetaSearchInfo(MetaValueTypes.DateTime, this.PublicationDateMetaKey, publicationLimit, SearchCondition.GreaterOrEqual, JoinType.And));
			}
		}
		#region Nested ArchiveContainer

        /// <summary>
        /// A smarter control container used for working easily with the layout template of the control.
        /// </summary>
        [Obsolete("This class is obsolete. Please use control's properties to access child controls.")]
        public class ArchiveContainer : Web.UI.GenericContainer<ContentArchive>
        {
            /// <summary>
            /// Set once the optional controls have been looked up, so a missing controlTitle is not
            /// searched for again.
            /// </summary>
            private bool optionalControlsLoaded;
            private ITextControl controlTitle;
            private ListControl dropDownList;
            private RadTreeView archiveTreeView;

            public ArchiveContainer(ContentArchive owner)
                : base(owner)
            {
            }

            public ITextControl ControlTitle
            {
                get
                {
                    LoadOptionalControls();
                    return controlTitle;
                }
            }

            public RadTreeView ArchiveTreeView
            {
                get
                {
                    // Looked up on first access and cached in the field.
                    if (archiveTreeView == null)
                    {
                        archiveTreeView = FindRequiredControl<RadTreeView>("archiveTreeView");
                    }
                    return archiveTreeView;
                }
            }

            public ListControl ArchiveDropDownList
            {
                get {
                    // Looked up as a plain Control and then cast, so a template control that is
                    // not a ListControl throws InvalidCastException on first access.
                    if (dropDownList == null)
                    {
                        return dropDownList = (ListControl)FindRequiredControl<Control>("dropDownList");
                    }
                    return dropDownList; 
                }
            }

            private void LoadOptionalControls()
            {
                if (!optionalControlsLoaded)
                {
                    controlTitle = (ITextControl)FindOptionalControl<Control>("controlTitle");

                    optionalControlsLoaded = true;
                }//if
            }
        }
		#endregion

		#region Inner classes

        /// <summary>
        /// One month group produced by GetDates: the publication year, the month (1 to 12) and the
        /// number of items published in it.
        /// </summary>
        protected struct ArchiveItem
        {
            private int month;
            private int year;
            private int count;

            public ArchiveItem(int year, int month, int count)
            {
                this.year = year;
                this.month = month;
                this.count = count;
            }

            public int Month
            {
                get { return month; }
                set { month = value; }
            }

            public int Year
            {
                get { return year; } 
                set { year = value; }
            }

            public int Count
            {
                get { return count;  } 
                set { count = value; }
            }
        }
		#endregion
	}

    /// <summary>
    /// Registers ContentArchive in the designer toolbox with a localized display name and
    /// description.
    /// </summary>
    public class ArchiveBaseToolboxItem : Telerik.Web.ToolboxItem
    {
        public ArchiveBaseToolboxItem() : base(typeof(ContentArchive))
        {
            this.DisplayName = Messages.Archive_DisplayName;
            this.Description = Messages.Archive_Description;
        }
    }
}
