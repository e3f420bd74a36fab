namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using Telerik.Cms.Engine.Design;
	using Telerik.Cms.Web.UI;
	using Telerik.Framework.Web;

	/// <summary>
	/// Provides functionality for setting maximum width of target control. Also allows
	/// setting of targert control visibility
	/// </summary>
	[ToolboxData("<{0}:MaxWidthSetting runat=server></{0}:MaxWidthSetting>")]
	public class MaxWidthSetting : BaseSetting
	{
		#region Fields

		/// <summary>
		/// Contains fully qualified path to the default control template 
		/// used to render the layout of this setting.
		/// </summary>
		private const string MaxWidthSettingTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.MaxWidthSettingTemplate.ascx";
		
		private ITemplate template;
		private string templatePath;		
		private GenericContainer container;
		private MaxWidthSettingValue value;
		private bool targetControlVisibleByDefault;
		private bool allowVisiblitySetting;
		private string defaultWidth;
		private bool autoCalculateHeight;

		#endregion

		#region Deisgn Time Properties


		/// <summary>
		/// Value of the setting and UI-Client setting representation
		/// </summary>
		public override BaseSettingValue Value
		{
			get
			{
				// As in ContentSetting, a missing value is created lazily and tagged with this
				// setting's ID, target and type name.
				this.EnsureChildControls();
				if(this.value == null)
				{
					this.value = new MaxWidthSettingValue();
					this.value.SettingId = ID;
					this.value.TargetControlId = TargetID;
					this.value.SettingTypeName = typeof(MaxWidthSettingValue).ToString();
				}
				return this.value;
			}
			set
			{
				// A value of any other type becomes null, and LoadControlValue then leaves the
				// controls unchanged.
				this.value = value as MaxWidthSettingValue;
				this.LoadControlValue();
			}
		}

		

		/// <summary>
		/// Path to the ASCX template
		/// </summary>
		[WebSysTemplate(MaxWidthSettingTemplateName, "MaxWidthSetting_Desc", "/Generic_Content", false, "2009-01-31")]		
		public virtual string TemplatePath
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
		/// Returns path of control's layout template
		/// </summary>
		protected virtual string LayoutTemplateName
		{
			get
			{
				return MaxWidthSettingTemplateName;
			}
		}		

	
		/// <summary>
		/// Indicates whether the target control visibility will be on by default or off by default.
		/// </summary>
		public bool TargetControlVisibleByDefault
		{
			get
			{
				return this.targetControlVisibleByDefault;
			}
			set
			{
				this.targetControlVisibleByDefault = value;
			}
		}

		/// <summary>
		/// Gets or sets the width value that is displayed in the text box when setting is loaded.
		/// Can be empty.
		/// </summary>
		/// <value>Width.</value>
		public string DefaultWidth
		{
			get
			{
				return this.defaultWidth;
			}
			set
			{
				this.defaultWidth = value;
			}
		}

		/// <summary>
		/// Indicates whether target visiblity will be allowed through this setting.
		/// </summary>
		public bool AllowVisibilitySetting
		{
			get
			{
				return this.allowVisiblitySetting;
			}
			set
			{
				this.allowVisiblitySetting = value;
			}
		}

		/// <summary>
		/// Indicates whether when setting the width of the target control, the height 
		/// will be automatically set according to 4:3 aspect ratio.
		/// </summary>
		public bool AutoCalculateHeight
		{
			get
			{
				return this.autoCalculateHeight;
			}
			set
			{
				this.autoCalculateHeight = value;
			}
		}

		/// <summary>
		/// ITemplate that will be instantiated in order to render the setting
		/// </summary>
		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue(typeof(ITemplate), "")]
		[TemplateContainer(typeof(BaseSetting))]
		[Description("BaseSetting template")]
		public virtual ITemplate Template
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
		#endregion

		#region Child Contorls		
		/// <summary>
		/// A container that holds the rendered user control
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
		/// Gets child control by its ID. MaxWidthSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual ITextControl SettingTitleText
		{
			get
			{
				return this.Container.GetControl<ITextControl>("settingTitle", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. MaxWidthSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual IEditableTextControl MaxWidth
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("MaxWidth", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. MaxWidthSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual CheckBox VisibilityCheckBox
		{
			get
			{
				return this.Container.GetControl<CheckBox>("visibilityCheckBox", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. MaxWidthSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual Panel TextContainer
		{
			get
			{
				return this.Container.GetControl<Panel>("container", true);
			}
		}
		#endregion

		#region Method

		/// <summary>
		/// Called when prerendering. Used to initialize client-side scripts and to apply settings to rendering elements.
		/// </summary>
		/// <param name="e">.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if(this.Page != null)
			{
				// The same toggle is wired to the checkbox click and also run at startup. This way
				// the text panel's initial visibility matches the restored checkbox state on every
				// load.
				this.VisibilityCheckBox.InputAttributes["onclick"] = string.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');",
					this.TextContainer.ClientID,
					this.VisibilityCheckBox.ClientID);
				string script = string.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');",
					this.TextContainer.ClientID,
					this.VisibilityCheckBox.ClientID);

				// The script key is the ClientID, so several instances on one page each register
				// their own script.
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), this.ClientID, script, true);
			}
		}

		/// <summary>
		/// Called by the BaseSetting base class when its EnsureChildControls() has been called by other members.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// The title and default width are set before the stored value is loaded.
			// LoadControlValue overwrites the width later.
			this.SettingTitleText.Text = base.SettingTitle;
			this.MaxWidth.Text = this.DefaultWidth;
			this.MaxWidth.TextChanged += new EventHandler(MaxWidth_TextChanged);

			// The change handler is attached only when visibility editing is allowed. When it is
			// not, the disabled checkbox cannot alter the value.
			this.VisibilityCheckBox.Enabled = this.AllowVisibilitySetting;
			if(this.AllowVisibilitySetting)
			{
				this.VisibilityCheckBox.CheckedChanged += new EventHandler(VisiblityCheckBox_CheckedChanged);
			}
			// This sets the initial checked state from the default, which LoadControlValue may
			// later replace with the stored value.
			this.VisibilityCheckBox.Checked = this.TargetControlVisibleByDefault;

			// Add container to the control.
			this.Controls.Add(this.Container);
		}

		/// <summary>
		/// Handles the CheckedChanged event of the VisibilityCheckBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void VisiblityCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			((MaxWidthSettingValue)this.Value).Width = MaxWidth.Text;
			((MaxWidthSettingValue)this.Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
			((MaxWidthSettingValue)this.Value).AutoCalculateHeight = this.AutoCalculateHeight;
			// Both handlers copy all three fields, so the value always reflects the current width
			// and checkbox together with the AutoCalculateHeight property.
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}

		/// <summary>
		/// Gets the default value for this setting.
		/// </summary>
		/// <returns></returns>
		public override BaseSettingValue GetDefaultValue()
		{
			BaseSettingValue value = new MaxWidthSettingValue();
			value.SettingId = this.ID;
			value.TargetControlId = this.TargetID;
			MaxWidthSettingValue settingValue = ((MaxWidthSettingValue)value);
			settingValue.SettingTypeName = typeof(MaxWidthSettingValue).ToString();
			// AutoCalculateHeight is not set here, so a default value keeps the inner class
			// default of true.
			settingValue.Width = this.DefaultWidth;
			settingValue.TargetControlVisible = this.TargetControlVisibleByDefault;

			return value;
		}

		/// <summary>
		/// Sets the child controls.
		/// </summary>
		private void LoadControlValue()
		{
			this.EnsureChildControls();

			MaxWidthSettingValue settingValue = this.Value as MaxWidthSettingValue;
			if(settingValue != null)
			{
				this.TargetID = settingValue.TargetControlId;
				this.MaxWidth.Text = settingValue.Width ;
				this.VisibilityCheckBox.Checked = settingValue.TargetControlVisible;
			}
		}

		/// <summary>
		/// Handles the Changed event of the MaxWidth control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void MaxWidth_TextChanged(object sender, EventArgs e)
		{
			((MaxWidthSettingValue)this.Value).Width = MaxWidth.Text;
			((MaxWidthSettingValue)this.Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
			((MaxWidthSettingValue)this.Value).AutoCalculateHeight = this.AutoCalculateHeight;
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}
		#endregion

		#region Inner Classes

		/// <summary>
		/// Represents the setting's value.
		/// </summary>
		public class MaxWidthSettingValue : BaseSettingValue
		{
			private string width;
			/// <summary>
			/// Visible and auto height both default to true, so a new value shows the target and
			/// derives its height.
			/// </summary>
			private bool targetControlVisible = true;
			private bool autoCalculateHeight = true;

			/// <summary>
			/// Gets or sets the width.
			/// </summary>
			/// <value>The width.</value>
			public string Width
			{
				get
				{
					return this.width;
				}
				set
				{
					this.width = value;
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether [auto calculate height].
			/// </summary>
			/// <value><c>true</c> if [auto calculate height]; otherwise, <c>false</c>.</value>
			public bool AutoCalculateHeight
			{
				get
				{
					return this.autoCalculateHeight;
				}
				set
				{
					this.autoCalculateHeight = value;
				}
			}

			/// <summary>
			/// Gets or sets a value indicating whether [target control visible].
			/// </summary>
			/// <value><c>true</c> if [target control visible]; otherwise, <c>false</c>.</value>
			public bool TargetControlVisible
			{
				get
				{
					return this.targetControlVisible;
				}
				set
				{
					this.targetControlVisible = value;
				}
			}
		}
		#endregion
	}
}
