namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Telerik.Cms.Engine.Resources;
	using Telerik.Cms.Engine.Design;
	using Telerik.Cms.Web.UI;
	using Telerik.Framework.Web;

	/// <summary>
	/// Provides content settings for Content view control. Allows for 
	/// full content or only a summary of the HTML to be rendered.
	/// </summary>
	public class ContentSetting : BaseSetting
	{
		#region Fields

		/// <summary>
		/// Contains fully qualified path to the default control template 
		/// used to render the layout of this setting.
		/// </summary>
		private const string ContentSettingTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.ContentSettingTemplate.ascx";

		private bool displayFullContentByDefault;
		private ContentSettingValue value;
		private GenericContainer container;
		private ITemplate template;
		private string templatePath;

		#endregion

		#region Design Time Properties

		/// <summary>
		/// Gets or sets the value of this setting.
		/// </summary>
		/// <value>The value.</value>
		public override BaseSettingValue Value
		{
			// Building the child controls first means a value passed to the setter can be loaded
			// into controls that already exist. A null value is replaced lazily here, so callers
			// always get a non-null value bound to this setting's ID and target.
			get
			{
				this.EnsureChildControls();
				if(this.value == null)
				{
					this.value = new ContentSettingValue();
					this.value.SettingId = this.ID;
					this.value.TargetControlId = this.TargetID;					
				}

				return this.value;
			}
			set
			{
				// Any value that is not a ContentSettingValue becomes null, so LoadControlValue
				// takes its else branch and a later read of Value builds a fresh empty value.
				this.value = value as ContentSettingValue;
				this.LoadControlValue();
			}
		}

		/// <summary>
		/// Indicates whether full content will be displayed by default when widget is loaded.
		/// </summary>
		/// <value></value>
		public bool DisplayFullContentByDefault
		{
			get
			{
				return this.displayFullContentByDefault;
			}
			set
			{
				this.displayFullContentByDefault = value;
			}
		}

		/// <summary>
		/// Gets or sets the template path.
		/// </summary>
		/// <value>The template path.</value>
		[WebSysTemplate(ContentSettingTemplateName, "ContentSetting_Desc", "/Generic_Content", false, "2009-01-31")]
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
		/// Contains the path to the control layout template (.ascx)
		/// </summary>
		public string LayoutTemplateName
		{
			get
			{
				return ContentSettingTemplateName;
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
					// The template is resolved once from TemplatePath, falling back to the
					// embedded layout template, and then cached. Setting TemplatePath after the
					// first read has no effect.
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

		#region Child Controls

		/// <summary>
		/// A container that holds the rendered user control
		/// </summary>
		protected virtual GenericContainer Container
		{
			get
			{
				// The template is instantiated into the container only once, so every child lookup
				// below finds the same control instances.
				if(this.container == null)
				{
					this.container = new GenericContainer();
					this.Template.InstantiateIn(this.container);
				}
				return this.container;
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual RadioButton ContentRadio
		{
			get
			{
				// Every child lookup goes through Container, so touching any of these properties
				// instantiates the template.
				return this.Container.GetControl<RadioButton>("contentRadio", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual RadioButton SummaryRadio
		{
			get
			{
				return this.Container.GetControl<RadioButton>("summaryRadio", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual HyperLink ShowButton
		{
			get
			{
				return this.Container.GetControl<HyperLink>("showButton", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual HyperLink HideButton
		{
			get
			{
				return this.Container.GetControl<HyperLink>("hideButton", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual IEditableTextControl NumberOfItems
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("numberOfItems", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual IEditableTextControl TagsToStrip
		{
			get
			{
				return this.Container.GetControl<IEditableTextControl>("tagsToStrip", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual ListControl ItemType
		{
			get
			{
				return this.Container.GetControl<ListControl>("itemType", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual RadioButton ListOptionRadio1
		{
			get
			{
				return this.Container.GetControl<RadioButton>("listOptionRadio1", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual RadioButton ListOptionRadio2
		{
			get
			{
				return this.Container.GetControl<RadioButton>("listOptionRadio2", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual RadioButton ListOptionRadio3
		{
			get
			{
				return this.Container.GetControl<RadioButton>("listOptionRadio3", true);
			}
		}

		/// <summary>
		/// Gets child control by its ID. ContentSetting uses it
		/// in order to reference child controls
		/// </summary>
		protected virtual HtmlGenericControl Div
		{
			get
			{
				return this.Container.GetControl<HtmlGenericControl>("divContainer", true);
			}
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Registers (Resources.Designers.js) js file at runtime.
		/// </summary>
		/// <param name="e">.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// The script registration needs a Page, so a setting that has no Page yet skips it.
			if(this.Page != null)
			{
				this.Page.ClientScript.RegisterClientScriptResource(this.GetType(), "Telerik.Cms.Engine.Resources.Designers.js");
			}
		}

		/// <summary>
		/// Called when prerendering. Used to initialize client-side scripts and to apply settings to rendering elements.
		/// </summary>
		/// <param name="e">.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// The container field is read directly instead of the Container property. If the
			// container was never built, this code does nothing and does not instantiate the
			// template just to wire up scripts.
			if(this.container != null)
			{
				// The summary options panel always starts hidden on each render. It is shown only
				// by the client-side Show button.
				this.Div.Style["display"] = "none";
				((WebControl)this.TagsToStrip).Enabled = this.ListOptionRadio3.Checked;
				// Each handler returns false so the link does not navigate; the server never sees
				// these clicks.
				this.ShowButton.Attributes.Add("onclick", "ShowControl('" + this.Div.ClientID + "'); HideControl('" + this.ShowButton.ClientID + "'); return false;");
				this.HideButton.Attributes.Add("onclick", "HideControl('" + this.Div.ClientID + "'); ShowControl('" + this.ShowButton.ClientID + "'); return false;");
				this.ContentRadio.Attributes.Add("onclick", "HideControl('" + this.Div.ClientID + "'); HideControl('" + this.ShowButton.ClientID + "');");
				this.SummaryRadio.Attributes.Add("onclick", "ShowControl('" + this.ShowButton.ClientID + "');");
				string tagsToStripClientID = ((WebControl)this.TagsToStrip).ClientID;
				// Radio 1 is re-checked from the stored strip mode, because ASP.NET may have
				// cleared it when the group name changed.
				this.ListOptionRadio1.Checked = ((ContentSettingValue)this.Value).HtmlStripMode == HtmlStripModes.NoStrip;
				this.ListOptionRadio1.InputAttributes["onclick"] = "DisableControl('" + tagsToStripClientID + "');";
				this.ListOptionRadio2.InputAttributes["onclick"] = "DisableControl('" + tagsToStripClientID + "');";
				this.ListOptionRadio3.InputAttributes["onclick"] = "EnableControl('" + tagsToStripClientID + "');";

				//Otherwise there is a possibility the ASP.NET ID of the RadioButton 
				//change and historical values in the DB are no longer preserved.
				this.ListOptionRadio1.GroupName = string.Format("cntOpt{0}", this.ClientID);
				this.ListOptionRadio2.GroupName = string.Format("cntOpt{0}", this.ClientID);
				this.ListOptionRadio3.GroupName = string.Format("cntOpt{0}", this.ClientID);
			}
		}

		/// <summary>
		/// Called by the BaseSetting base class when its EnsureChildControls() has been called by other members.
		/// </summary>
		protected override void CreateChildControls()
		{
			// The handlers are attached before Checked is set below, so the initial state is part
			// of what they compare against when the page posts back.
			this.ContentRadio.CheckedChanged += new EventHandler(FullSummary_CheckedChanged);
			this.SummaryRadio.CheckedChanged += new EventHandler(FullSummary_CheckedChanged);

			// Reading Value here creates the default value. Because DisplayFullContent defaults to
			// false, a fresh setting starts with the Summary radio checked.
			if(((ContentSettingValue)this.Value).DisplayFullContent)
			{
				this.ContentRadio.Checked = true;
			}
			else
			{
				this.SummaryRadio.Checked = true;
			}

			// Words is the only option added here. Any other summary item type has to come from
			// the template's own list items.
			this.ItemType.Items.Add(new ListItem(Messages.Words, "Words"));
			this.ItemType.SelectedIndexChanged += new EventHandler(ItemType_SelectedIndexChanged);
			this.NumberOfItems.TextChanged += new EventHandler(NumberOfItems_TextChanged);
			this.ListOptionRadio1.CheckedChanged += new EventHandler(Radio_CheckedChanged);
			this.ListOptionRadio2.CheckedChanged += new EventHandler(Radio_CheckedChanged);
			this.ListOptionRadio3.CheckedChanged += new EventHandler(Radio_CheckedChanged);
			this.TagsToStrip.TextChanged += new EventHandler(TagsToStrip_TextChanged);
			// The container is added last, after the handlers and initial state are in place.
			this.Controls.Add(this.Container);
		}

		/// <summary>
		/// Gets the default value for this setting.
		/// </summary>
		/// <returns></returns>
		public override BaseSettingValue GetDefaultValue()
		{
			// The defaults mean: show the full content, no item count (-1), and no HTML stripped.
			BaseSettingValue value = new ContentSettingValue();
			value.SettingId = this.ID;
			value.TargetControlId = this.TargetID;
			ContentSettingValue cntValue = (ContentSettingValue) value;

			//set the default values.
			cntValue.TagsToStrip = string.Empty;
			cntValue.DisplayFullContent = true;
			// -1 means no count was entered. The editor shows -1 as an empty text box and turns an
			// empty box back into -1.
			cntValue.SummaryItemCount = -1;			
			cntValue.HtmlStripMode = HtmlStripModes.NoStrip;
			cntValue.SettingTypeName = typeof(ContentSettingValue).ToString();
			return value;
		}
		
		/// <summary>
		/// Sets the child controls.
		/// </summary>
		private void LoadControlValue()
		{
			// The child controls must exist before they can be filled. EnsureChildControls runs
			// only once, so calling it again from the Value getter does not recurse.
			this.EnsureChildControls();

			ContentSettingValue contentValue = this.Value as ContentSettingValue;
			if(contentValue != null)
			{
				//load the target id.
				this.TargetID = contentValue.TargetControlId;

				//load the radio button values.
				this.ContentRadio.Checked = contentValue.DisplayFullContent;
				this.SummaryRadio.Checked = !contentValue.DisplayFullContent;

				// -1 is shown as blank so the editor sees no number rather than a sentinel. For
				// example, 25 is shown as "25".
				this.NumberOfItems.Text = contentValue.SummaryItemCount == -1 ? string.Empty : contentValue.SummaryItemCount.ToString();

				//load the dropdown selected index.
				for(int i=0; i<this.ItemType.Items.Count; i++)
				{
					// Items are matched by the enum name, such as "Words". If no item matches, the
					// current selection is left unchanged.
					if(this.ItemType.Items[i].Value == contentValue.SummaryItemType.ToString())
					{
						this.ItemType.SelectedIndex = i;
						break;
					}
				}

				//set the radio list option selected.
				switch(contentValue.HtmlStripMode)
				{
					// An unknown strip mode leaves all three option radios as they were.
					case HtmlStripModes.NoStrip:
						this.ListOptionRadio1.Checked = true;
						break;
					case HtmlStripModes.StripAll:
						this.ListOptionRadio2.Checked = true;
						break;
					case HtmlStripModes.StripGiven:
						this.ListOptionRadio3.Checked = true;
						break;
				}

				//load the tags to strip.
				this.TagsToStrip.Text = contentValue.TagsToStrip;
			}
			else
			{
				//initialize the setting value
				SummarySettings settings;
				// This is the default of a struct, so Count here is its zero-initialised value.
				settings = default(SummarySettings);
				this.NumberOfItems.Text = settings.Count.ToString();
			}					
		}

		/// <summary>
		/// Handles the CheckedChange event of the Full and Sumary Radio buttons.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">.</param>
		protected virtual void FullSummary_CheckedChanged(object sender, EventArgs e)
		{
			((ContentSettingValue)this.Value).DisplayFullContent = this.ContentRadio.Checked;
			// Every handler writes into Value and then raises Changed with the same value object.
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}

		/// <summary>
		/// Handles the CheckChange event of the first three radio buttons.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">.</param>
		protected virtual void Radio_CheckedChanged(object sender, EventArgs e)
		{
			// The radios are checked in order, so the first checked one wins. If none is checked,
			// the mode stays as it was, but Changed is still raised.
			if(this.ListOptionRadio1.Checked)
			{
				((ContentSettingValue)this.Value).HtmlStripMode = HtmlStripModes.NoStrip;
			}
			else if(this.ListOptionRadio2.Checked)
			{
				((ContentSettingValue)this.Value).HtmlStripMode = HtmlStripModes.StripAll;
			}
			else if(this.ListOptionRadio3.Checked)
			{
				((ContentSettingValue)this.Value).HtmlStripMode = HtmlStripModes.StripGiven;
			}
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}

		/// <summary>
		/// Handles the TextChanged event of the tags to strip text box.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">.</param>
		protected virtual void TagsToStrip_TextChanged(object sender, EventArgs e)
		{
			((ContentSettingValue)this.Value).TagsToStrip = this.TagsToStrip.Text;
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the ItemType.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">.</param>
		protected virtual void ItemType_SelectedIndexChanged(object sender, EventArgs e)
		{
			((ContentSettingValue)this.Value).SummaryItemType = (SummaryItemTypes)Enum.Parse(typeof(SummaryItemTypes), this.ItemType.SelectedValue);
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}

		/// <summary>
		/// Handles the Text Changed event of Numberof Items.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">.</param>
		protected virtual void NumberOfItems_TextChanged(object sender, EventArgs e)
		{
			// An empty box stores -1, which means no count.
			if(string.IsNullOrEmpty(this.NumberOfItems.Text))
			{
				((ContentSettingValue)this.Value).SummaryItemCount = -1;
			}
			else
			{
				int val = 0;
				// Text that does not parse, such as "abc", stores 0 and not -1.
				int.TryParse(this.NumberOfItems.Text, out val);

				((ContentSettingValue)this.Value).SummaryItemCount = val;
			}
			this.OnChanged(new BaseSettingEventArgs(this.Value));
		}
		#endregion
	}
}
