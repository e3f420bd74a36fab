namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Telerik.Cms.Web.UI;
	using Telerik.Framework.Web;

	/// <summary>
	/// This composite control is used with paging widget for setting up its design time
	/// properties.
	/// </summary>
	public class PagingSetting : CompositeControl
	{	
		#region Fields

		/// <summary>
		/// Contains fully qualified path to the default control template used to render the layout of this setting.
		/// </summary>
		private const string PagingSettingTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.PagingSettingTemplate.ascx";
		/// <summary>
		/// Raised when some of the child controls change the setting value.
		/// </summary>
		private ChangedEventHandler changed;
		private ITemplate template;
		private string templatePath;		
		private GenericContainer container;
		private bool allowPagingSetting;
		private bool allowListLimitSetting;
		private int defaultPageCount;
		private int defaultListLimit;

		#endregion
		#region Design-Time Properties

		/// <summary>
		/// Path to the ASCX template
		/// </summary>		
		[WebSysTemplate(PagingSettingTemplateName, "PagingSetting_Desc", "/Generic_Content", false, "2009-01-30")]
		public string TemplatePath
		{
			get
			{
				return this.templatePath;
			}
			set
			{
				this.templatePath = value;
			}
		}

		/// <summary>
		/// Path to the control layout template (.ascx).
		/// </summary>
		protected virtual string LayoutTemplateName
		{
			get
			{
				return PagingSettingTemplateName;
			}
		}

		/// <summary>
		/// ITemplate that will be instantiated in order to render the setting
		/// </summary>
		public ITemplate Template
		{
			get
			{
				if (this.template == null)
				{
					this.template = ControlUtils.GetTemplate(this.TemplatePath, LayoutTemplateName, this.GetType(), this.GetType(), this.GetType(), string.Empty);
				}
				return this.template;
			}
			set
			{
				this.template = value;
			}
		}			

		/// <summary>
		/// Gets or sets value indicating whether list will be limited.
		/// </summary>
		public bool LimitList
		{
			get
			{
				// The getters read the checkbox directly, so they reflect posted state only after
				// the child controls exist.
				return this.LimitListCheckbox.Checked;
			}
			set
			{
				this.EnsureChildControls();
				this.LimitListCheckbox.Checked = value;
				((WebControl)this.MaximumCountText).Enabled = value;
			}
		}

		/// <summary>
		/// Gets or sets maximum list item count.
		/// </summary>
		public int MaximumCount
		{
			get
			{
				int value;
				// Text that does not parse gives 0.
				int.TryParse(this.MaximumCountText.Text, out value);
				
				return value;
			}
			set
			{
				this.EnsureChildControls();
				this.MaximumCountText.Text = value.ToString();
			}
		}

		/// <summary>
		/// Gets or sets value indicating whether paging will be allowed.
		/// </summary>
		public bool AllowPaging
		{
			get
			{
				return this.AllowPagingCheckbox.Checked;
			}
			set
			{
				this.EnsureChildControls();
				this.AllowPagingCheckbox.Checked = value;
				((WebControl)this.PageCountText).Enabled = value;
			}
		}

		/// <summary>
		/// Gets or sets the page count - number of items displayed per page.
		/// </summary>
		public int PageCount
		{
			get
			{
				int value;
				int.TryParse(this.PageCountText.Text, out value);

				return value;
			}
			set
			{
				this.EnsureChildControls();
				this.PageCountText.Text = value.ToString();
			}
		}

		/// <summary>
		/// Indicates whether paging settings will be displayed in the control.
		/// </summary>
		public bool AllowPagingSetting
		{
			get
			{
				return this.allowPagingSetting;
			}
			set
			{
				this.allowPagingSetting = value;
			}
		}
		/// <summary>
		/// Indicates whether list limit setting will be displayed in the control.
		/// </summary>
		public bool AllowListLimitSetting
		{
			get
			{
				return this.allowListLimitSetting;
			}
			set
			{
				this.allowListLimitSetting = value;
			}
		}

		/// <summary>
		/// Gets or sets the default page count that is preset in the textbox
		/// when control is loaded.
		/// </summary>
		/// <value></value>
		public int DefaultPageCount
		{
			get
			{
				return this.defaultPageCount;
			}
			set
			{
				this.defaultPageCount = value;
			}
		}

		/// <summary>
		/// Gets or sets the default list limit that is preset in the textbox
		/// when control is loaded.
		/// </summary>
		/// <value></value>
		public int DefaultListLimit
		{
			get
			{
				return this.defaultListLimit;
			}
			set
			{
				this.defaultListLimit = value;
			}
		}
		#endregion
		#region Child Controls

		/// <summary>
		/// A container that holds the rendered user control.
		/// </summary>
		protected virtual GenericContainer Container
		{
			get
			{
				if(this.container == null)
				{
					this.container = new GenericContainer();
					this.Template.InstantiateIn(this.container);
				}
				return this.container;
			}
		}

		/// <summary>
		/// Gets child control by its ID. 
		/// </summary>
		protected virtual Control ListLimitPanel
		{
			get
			{
				return this.Container.GetControl<Control>("listLimitPanel", true);
			}
		}
		
		/// <summary>
		/// Gets child control by its ID. 
		/// </summary>
		protected virtual Control ListPagingPanel
		{
			get
			{
				return this.Container.GetControl<Control>("listPagingPanel", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID.
		/// </summary>
		protected virtual CheckBox LimitListCheckbox
		{
			get
			{
				return this.Container.GetControl<CheckBox>("limitListCheckbox", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. 
		/// </summary>
		protected virtual IEditableTextControl MaximumCountText
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("maximumCount", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. 
		/// </summary>
		protected virtual CheckBox AllowPagingCheckbox
		{
			get
			{
				return this.Container.GetControl<CheckBox>("allowPagingCheckbox", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. 
		/// </summary>
		protected virtual IEditableTextControl PageCountText
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("pageCount", true);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Renders the beginning tag.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Renders the end tag.
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderEndTag(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Called when prerendering. Used to initialize client-side scripts and to apply settings to rendering elements.
		/// </summary>
		/// <param name="e">.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if(this.Page != null)
			{				
				LimitListCheckbox.InputAttributes["onclick"] = string.Format("ToggleControlBasedOnCheckbox('{0}','{1}');",
					((WebControl)MaximumCountText).ClientID, 
					LimitListCheckbox.ClientID);

				AllowPagingCheckbox.InputAttributes["onclick"] = string.Format("ToggleControlBasedOnCheckbox('{0}','{1}');",
					((WebControl)PageCountText).ClientID, 
					AllowPagingCheckbox.ClientID);
			}
		}

		/// <summary>
		/// Called when EnsureChildControls() has been called by other members.
		/// </summary>
		protected override void CreateChildControls()
		{	
			// The panels are hidden, not removed, so their controls still exist when they are
			// read.
			this.ListPagingPanel.Visible = this.AllowPagingSetting;
			this.ListLimitPanel.Visible = this.AllowListLimitSetting;

			// A default of zero or less leaves the option unchecked and its text box disabled, but
			// the number is still shown. For example, 0 shows "0".
			this.AllowPagingCheckbox.Checked = this.DefaultPageCount > 0;
			this.PageCountText.Text = this.DefaultPageCount.ToString();
			((WebControl)this.PageCountText).Enabled = this.AllowPagingCheckbox.Checked;

			this.LimitListCheckbox.Checked = this.DefaultListLimit > 0;
			this.MaximumCountText.Text = this.DefaultListLimit.ToString();
			((WebControl)this.MaximumCountText).Enabled = this.LimitListCheckbox.Checked;

			// The handlers are attached after the initial values are set, so those values are the
			// baseline that post-back changes are compared against.
			this.LimitListCheckbox.CheckedChanged += new EventHandler(LimitListCheckbox_CheckedChanged);
			this.MaximumCountText.TextChanged += new EventHandler(MaximumCount_TextChanged);
			this.AllowPagingCheckbox.CheckedChanged += new EventHandler(AllowPagingCheckbox_CheckedChanged);
			this.PageCountText.TextChanged += new EventHandler(PageCount_TextChanged);

			// Add container to the control.
			this.Controls.Add(this.Container);
		}

		/// <summary>
		/// Gets the PagingSettingEventArgs object for this instance of the setting.
		/// </summary>
		/// <returns>PagingSettingeventArgs object containing the setting values used to 
		/// load the setting control.</returns>
		private PagingSettingEventArgs GetArgs()
		{			
			PagingSettingEventArgs args = new PagingSettingEventArgs();
			args.LimitList = this.LimitListCheckbox.Checked;

			int maximumCount;
			// Text that does not parse becomes 0 in the event args.
			int.TryParse(this.MaximumCountText.Text, out maximumCount);			
			args.MaximumCount = maximumCount;

			args.AllowPaging = this.AllowPagingCheckbox.Checked;

			int pageCount;
			int.TryParse(this.PageCountText.Text, out pageCount);
			args.PageCount = pageCount;

			return args;
		}

		#region Events
		
		/// <summary>
		/// Event raised when some of the child controls change the setting value.
		/// </summary>		
		public event ChangedEventHandler Changed
		{
			add
			{
				this.changed += value;
			}
			remove
			{
				this.changed -= value;
			}
		}

		/// <summary>
		/// Fires when the list limit checkbox changes value.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event args.</param>
		protected virtual void LimitListCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			this.OnChanged(this.GetArgs());
		}

		/// <summary>
		/// Raised when maximum item count is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void MaximumCount_TextChanged(object sender, EventArgs e)
		{
			this.OnChanged(this.GetArgs());
		}

		/// <summary>
		/// Raised when allow paging role is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void AllowPagingCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			this.OnChanged(this.GetArgs());
		}

		/// <summary>
		/// Raised when number of items per page is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void PageCount_TextChanged(object sender, EventArgs e)
		{
			this.OnChanged(this.GetArgs());
		}

		/// <summary>
		/// Raises the Changed event.
		/// </summary>
		/// <param name="args">.</param>
		protected virtual void OnChanged(PagingSettingEventArgs args)
		{
			if(this.changed != null)
			{
				changed(this, args);
			}
			// Changed is raised first, and then the same args are bubbled to parent controls.
			this.RaiseBubbleEvent(this, args);			
		}

		#endregion
		#endregion
		#region Inner Classes

		/// <summary>
		/// Event handler signature for any ascx design control, which affects its parent PagingSetting designer.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="args">Event args.</param>
		public delegate void ChangedEventHandler(object sender, PagingSettingEventArgs args);

		#endregion
	}
}
