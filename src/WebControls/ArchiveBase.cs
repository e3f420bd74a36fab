using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Cms;
using Telerik.Cms.Engine;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.WebControls
{
	/// <summary>
	/// Archive control
	/// </summary>
	[Obsolete]
	public class ArchiveBase : CompositeControl
	{
		#region Properties

		private DisplayMode archiveMode;
		/// <summary>
		/// Mode of displaying the archive months
		/// </summary>
		[Category("Appearance")]
		public DisplayMode ArchiveMode
		{
			get{return this.archiveMode;}
			set{this.archiveMode = value;}
		}

		private string archivePageUrl;
		/// <summary>
		/// URL to page with Content View generic control
		/// </summary>
		[WebEditor("Telerik.Cms.Web.UI.UrlEditorWrapper, Telerik.Cms")]
		[Category("Behavior")]
		public string ArchivePageUrl
		{
			get
			{
				return this.archivePageUrl;
			}
			set
			{
				this.archivePageUrl = value;
			}
		}

		/// <summary>
		/// Archive data span
		/// </summary>
		private DisplaySpan archiveSpan;
		[Category("Behavior")]
		public DisplaySpan ArchiveSpan
		{
			get
			{
				return this.archiveSpan;
			}
			set
			{
				this.archiveSpan = value;
			}
		}

		private ArchiveContainer container;
		
		/// <summary>
		/// Optional title of the control which will be displayed in the subcomponent called 'controlTitle'
		/// </summary>
		public string ControlTitle
		{
			get
			{
				object obj = this.ViewState["ControlTitle"];
				if (null != obj)
					return (string)obj;
				else
					return string.Empty;
			}
			set
			{
				this.ViewState["ControlTitle"] = value;
			}
		}
		
		private IList customDataSource;
        /// <summary>
        /// Sets a customized data source for the archive.
        /// </summary>
        /// <example>
        /// The manager class provides many GetContent method overloads. One of these is GetContent(MetaSearchInfo[] searchInfo).
        /// The MetaSearchInfo class provides four constructors. One of which is : MetaSearchInfo(string metaKeyName, object metaValue, SearchCondition condition);
        /// This call will return a data source filtered on the passes Meta value. You can then pass this to the CustomDataSource:
        /// archive.CustomDataSource = _manager.GetContent(new MetaSearchInfo("MetaValue", 1, SearchCondition.NotLowerThan));
        /// </example>
		[Category("Data")]
		public IList CustomDataSource
		{
			get
			{
				return this.customDataSource;
			}
			set
			{
				this.customDataSource = value;
			}
		}
		
		private bool displayContentCount;
		/// <summary>
		/// Indicates whether this control should display content count for each archive month
		/// </summary>
		[Category("Appearance")]
		public bool DisplayContentCount
		{
			get
			{
				return this.displayContentCount;
			}
			set
			{
				this.displayContentCount = value;
			}
		}
		
		private ContentManager manager;
        /// <summary>
        /// Provider which will be used for displaying archive
        /// </summary>
        [Category("Data")]
		public string ProviderName
		{
			get
			{
				return this.providerName;
			}
			set
			{
				this.providerName = value;
			}
		}
		
		private string providerName;
		
		private string publicationDateMetaKey;
		[Category("Data")]
		public string PublicationDateMetaKey
		{
			get
			{
				if(string.IsNullOrEmpty(this.publicationDateMetaKey))
					return "Publication_Date";
				return this.publicationDateMetaKey;
			}
			set
			{
				this.publicationDateMetaKey = value;
			}
		}
		
		/// <summary>
		/// Template path for the control
		/// </summary>
		[Category("Appearance")]
		[System.Web.UI.Themeable(false)]
		[System.ComponentModel.DefaultValue("")]
		public virtual string TemplateUrl
		{
			get
			{
				object obj = this.ViewState["TemplateUrl"];
				if (null != obj)
					return (string)obj;
				return string.Empty;
			}
			set{this.ViewState["TemplateUrl"] = value;}
		}
		
        private ITemplate template;

		#endregion

		#region Methods

		/// <summary>
		/// Save viewstate not in bag
		/// </summary>
		/// <returns></returns>
		protected override object SaveControlState()
		{
			// Control state keeps these settings across postbacks even with view state off; the
			// order must match LoadControlState.
			return new object[] 
			{ 
				this.providerName,
				this.archiveMode,
				this.archiveSpan,
				this.displayContentCount,
				this.publicationDateMetaKey,
				this.archivePageUrl
			};
		}

		/// <summary>
		/// Loads the control state previously saved in the SaveControlState method
		/// </summary>
		/// <param name="savedState">Saved state</param>
		protected override void LoadControlState(object savedState)
		{
			if (savedState != null)
			{
				// Indexes follow the array order written in SaveControlState.
				object[] tmp = (object[])savedState;
				this.providerName = (string)tmp[0];
				this.archiveMode = (DisplayMode)tmp[1];
				this.archiveSpan = (DisplaySpan)tmp[2];
				this.displayContentCount = (bool)tmp[3];
				this.publicationDateMetaKey = (string)tmp[4];
				this.archivePageUrl = (string)tmp[5];
			}
		}

		/// <summary>
		/// Binds the archive
		/// </summary>
		protected virtual void BindArchive(ListControl list)
		{			
			// The archive is only built when the provider defines the publication date meta key or
			// a custom source is given; otherwise the list stays empty apart from the jump entry.
			if (this.manager.MetaKeys.ContainsKey(this.PublicationDateMetaKey) || this.CustomDataSource != null)
			{
				IList contentToDisplay;
				if (this.CustomDataSource == null)
                    contentToDisplay = this.manager.GetContent(0, 0, this.PublicationDateMetaKey + " DESC", ContentStatus.Published,
                        new MetaSearchInfo(MetaValueTypes.DateTime, this.PublicationDateMetaKey, null, SearchCondition.NotNull));
				else
					contentToDisplay = this.CustomDataSource;
				
				// Zero month and year mark "no previous item yet", since a real date never has
				// month zero.
				int previousMonth = 0;
				int previousYear = 0;
				int itemCount = 0;
				int currentItem = 0;
				if (this.ArchiveMode == DisplayMode.DropDownList)
				{
					// The first drop-down entry has value "0" and only prompts the user; it is
					// added before any month entries.
					this.container.ArchiveDropDownList.Items.Add(new ListItem(Messages.JumpTo, "0"));
				}
				
				ListItem archiveItem;
				DateTime publicationDate;
				foreach (IContent content in contentToDisplay)
				{
					// The query leaves out undated items; a custom source must date every item.
					publicationDate = (DateTime)content.GetMetaData(this.PublicationDateMetaKey);
					currentItem++;
					// A month entry for the previous month is written only when the month changes
					// and a previous month exists. Example: dates Mar, Mar, Feb give "March (2)"
					// when Feb is reached.
					if ((previousMonth != publicationDate.Month || previousYear != publicationDate.Year) &&
						(previousMonth != 0 || previousYear != 0))
					{
						archiveItem = new ListItem();
						archiveItem.Text = this.CreateArchiveItemText(previousYear, previousMonth, itemCount);
						archiveItem.Value = this.CreateArchiveItemValue(previousYear, previousMonth);
						list.Items.Add(archiveItem);
						// The count restarts at one because the current item already belongs to
						// the new month.
						itemCount = 1;
					}
					// In drop-down mode a year group header is added on each year change, before
					// that year's months.
					if (previousYear != publicationDate.Year && this.ArchiveMode == DisplayMode.DropDownList)
					{
						((OptgroupDropDownList)this.container.ArchiveDropDownList).AddGroup(publicationDate.Year.ToString());
					}
					// The last item always closes its month, counting itself when the month goes on
					// from the item before, since no later item will trigger the change check.
					// Comparing with Count assumes the source does not change while it is enumerated.
					if (currentItem == contentToDisplay.Count)
					{
						//last item;
						itemCount = itemCount==0 ? 1 : (previousMonth == publicationDate.Month && previousYear == publicationDate.Year ? itemCount + 1 : itemCount);
						archiveItem = new ListItem();
						archiveItem.Text = this.CreateArchiveItemText(publicationDate.Year, publicationDate.Month, itemCount);
						archiveItem.Value = this.CreateArchiveItemValue(publicationDate.Year, publicationDate.Month);
						list.Items.Add(archiveItem);						
					}
					else
					{
						// The first item and items in the same month add to the count; a month
						// change already set the count in the block above.
						if (previousMonth == 0 && previousYear == 0)
						{
							itemCount++;
						}
						else if (previousMonth == publicationDate.Month && previousYear == publicationDate.Year)
						{
							itemCount++;
						}
					}
					
					previousMonth = publicationDate.Month;
					previousYear = publicationDate.Year;
				}
			}
		}

		/// <summary>
		/// Creates an item Text
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <param name="itemsCount"></param>
		/// <returns>An item Text</returns>
		protected string CreateArchiveItemText(int year, int month, int itemsCount)
		{
			if (this.DisplayContentCount)
			{
				// Day 1 is used only so the month and year can be formatted; the text follows the
				// current culture.
				DateTime monthYearPair = new DateTime(year, month, 1);
				return monthYearPair.ToString("MMMM yyyy") + " (" + itemsCount.ToString() + ")";
			}
			else
			{
				DateTime monthYearPair = new DateTime(year, month, 1);
				return monthYearPair.ToString("MMMM yyyy");
			}
		}

		/// <summary>
		/// Creates an item Value
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <returns>An item Value</returns>
		protected string CreateArchiveItemValue(int year, int month)
		{
			string value = string.Empty;
			if (!string.IsNullOrEmpty(this.ArchivePageUrl))
			{
				// The query carries year, month and provider so the target page can filter; with
				// no archive page URL the current raw URL without its query is used instead.
				return (this.ArchivePageUrl + "?Year=" + year + "&Month=" + month + "&Provider=" + providerName);
			}
			else if (this.Page != null)
			{
				value = this.Page.Request.RawUrl.Split('?')[0] + "?Year=" + year + "&Month=" + month + "&Provider=" + providerName;
			}
			
			return value;
		}

        /// <summary>
        /// Creates control's child controls
        /// </summary>
		protected override void CreateChildControls()
		{
            #region Instantiate winodw
			string templatePath;

			// A new manager is created when there is none yet or the provider name changed, so
			// bindings follow the current ProviderName.
			if ((null == this.manager) || 
				(this.manager.Provider.Name != this.ProviderName))
			{
                this.manager = new ContentManager(this.ProviderName);
			}
			
            this.container = new ArchiveContainer(this);
            
            if (this.template == null)
            {
                // An empty TemplateUrl falls back to the provider's archive template.
                templatePath = string.IsNullOrEmpty(TemplateUrl) ? this.manager.Provider.ArchiveTemplate : TemplateUrl;
                
                if (this.DesignMode)
                {
                	template = new Page().LoadTemplate(templatePath);
                }
                else if(this.Page != null)
                {
					// A missing template file falls back to an empty template, so the required
					// list controls are not found and looking them up later may fail.
					if(System.IO.File.Exists(this.Page.MapPath(templatePath)))
					{
            			template = this.Page.LoadTemplate(templatePath);
					}
					else
					{
						template = new DefaultTemplate();
					}
                }
            }
            
            template.InstantiateIn(this.container);
            if(this.container.ControlTitle != null)
			{
            	this.container.ControlTitle.Text = this.ControlTitle;
			}

            this.Controls.Add(this.container);
            
            // Both lists are instantiated but only the one matching the mode is shown and bound.
            this.container.ArchiveBulletedList.Visible = this.archiveMode == DisplayMode.List;
            if (this.container.ArchiveBulletedList is BulletedList)
            {
                ((BulletedList)this.container.ArchiveBulletedList).DisplayMode = BulletedListDisplayMode.HyperLink;
            }
            
			this.container.ArchiveDropDownList.SelectedIndexChanged += new EventHandler(ArchiveDropDownList_SelectedIndexChanged);
			// Auto postback makes choosing a month raise SelectedIndexChanged right away, which
			// then redirects to the item value.
			this.container.ArchiveDropDownList.AutoPostBack = true;
			this.container.ArchiveDropDownList.Visible = this.archiveMode == DisplayMode.DropDownList;
			#endregion
			if (this.archiveMode == DisplayMode.List)
			{
				this.BindArchive(this.container.ArchiveBulletedList);
			}
			else
			{
				this.BindArchive(this.container.ArchiveDropDownList);
			}
		}

		protected void ArchiveDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.Page != null)
            {
				this.Page.Response.Redirect(container.ArchiveDropDownList.SelectedValue);
            }
		}
        
        #endregion
        
        #region TemplateContainers and default templates

        public class ArchiveContainer : GenericContainer<ArchiveBase>
        {
            public ArchiveContainer(ArchiveBase owner) : base (owner)
            {
				this.optionalControlsLoaded = false;
            }
            
            private void LoadOptionalControls()
            {
				// The optional title is looked up once; a missing control stays null and is not
				// searched for again.
				if(!this.optionalControlsLoaded)
				{
	                this.controlTitle = (ITextControl)base.FindOptionalControl<Control>("controlTitle");
	                this.optionalControlsLoaded = true;
				}
            }

            private ListControl archiveBulletedList;
            public ListControl ArchiveBulletedList
            {
                get
                {
                    if (archiveBulletedList == null)
                        archiveBulletedList = (ListControl)base.FindRequiredControl<Control>("archiveBulletedList");
                    return archiveBulletedList;
                }
            }

            private ListControl archiveDropDownList;
            public ListControl ArchiveDropDownList
            {
                get
                {
                    if (archiveDropDownList == null)
                        archiveDropDownList = (ListControl)base.FindRequiredControl<Control>("archiveDropDownList");
                    return archiveDropDownList;
                }
            }

            private ITextControl controlTitle;
            public ITextControl ControlTitle
            {
                get
                {
                    LoadOptionalControls();
                    return controlTitle;
                }
            }
            
			private bool optionalControlsLoaded;
        }
        
		///<summary>
		/// Represents default control template.
		///</summary>
        private class DefaultTemplate : ITemplate
        {
           public void InstantiateIn(System.Web.UI.Control container)
           {}
        }
        #endregion

        #region Overridden methods
		/// <summary>
		/// Add Render div attribute if there is class name
		/// </summary>
		/// <param name="writer">writer</param>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			if(!string.IsNullOrEmpty(this.CssClass))
				writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
		}

        /// <summary>
        /// Register ControlState on control init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                //Use this to enable ControlState
                Page.RegisterRequiresControlState(this); 
            }
        }
        #endregion
		
		/// <summary>
		/// Default RenderBeginTag method which does nothing when the control is empty
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
		    // With no child controls no wrapping tag is written.
		    if (this.Controls.Count > 0)
			{
				base.RenderBeginTag(writer);
			}
		}

		/// <summary>
		/// Default RenderEndTag method which does nothing when the control is empty
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
			if (this.Controls.Count > 0)
			{
				base.RenderEndTag(writer);
			}
		}
    }
}
