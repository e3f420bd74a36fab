using System;
using System.Web.UI;
using Telerik.Framework.Web;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
    /// <summary>
    /// Represents a <see cref="Telerik.Cms.Engine.WebControls.Design.Settings.BaseSetting"/> object
    /// that allows a content writer to manage properties of a text-based content view control.
    /// </summary>
    [ToolboxData("<{0}:BasicSetting runat=server></{0}:BasicSetting>")]
    public class TextSetting : BaseSetting
    {       
        /// <summary>
        /// The default template name: Template uses it when TemplatePath is empty, and the
        /// WebSysTemplate attribute on TemplatePath registers it.
        /// </summary>
        private const string TextSettingsTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.TextSettingTemplate.ascx";
        private bool allowLabelSetting;
        private bool allowFormatSetting;
        private FormatTypes formatType;
        private bool allowVisiblitySetting;
        private bool targetVisibleByDefault;
        private TextSettingValue value;
        private GenericContainer container;
        private ITemplate template;
        private string templatePath;
        private Label lblPart1;
        private Label lblPart2;

        #region Public Members

        /// <summary>
        /// Gets and sets the value of this setting. This value
        /// should be an object describing the changes to the properties of
        /// the target.
        /// </summary>
        /// <value>The value of the setting.</value>
        public override Telerik.Cms.Engine.Design.BaseSettingValue Value
        {
            // Every read stamps the control's current FormatType onto the value. A FormatType that
            // came in through the setter does not survive the next read.
            get
            {
                EnsureChildControls();

                // Value is created lazily from the markup defaults. A null or non-TextSettingValue
                // assignment therefore falls back to GetDefaultValue on the next read.
                if (this.value == null)
                {
                    value = (TextSettingValue)GetDefaultValue();
                }

                value.FormatType = this.FormatType;

                return value;
            }
            set
            {
                // The "as" cast stores null for a value of any other type. The Value getter then
                // rebuilds the defaults, which LoadControlValue loads into the controls.
                this.value = value as TextSettingValue;
                // Pushes the assigned value into the child controls straight away.
                // LoadControlValue ensures the child controls exist first.
                LoadControlValue();
            }
        }
       
        /// <summary>
        /// Gets or sets a value indicating whether this setting allows
        /// a content writer to edit the text label associated with the content
        /// view.
        /// </summary>
        /// <value>
        /// <c>true</c> if [allow label setting]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowLabelSetting
        {
            get { return this.allowLabelSetting; }
            set { this.allowLabelSetting = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this setting allows
        /// a content writer to edit the format of the associated content view.
        /// </summary>
        /// <value>
        /// <c>true</c> if [allow format setting]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowFormatSetting
        {
            get { return this.allowFormatSetting; }
            set { this.allowFormatSetting = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating this setting can be used to change the 
        /// content view control rendering type.
        /// </summary>
        /// <value></value>
        public FormatTypes FormatType
        {
            get
            {
                return this.formatType;
            }
            set
            {
                this.formatType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this setting allows a content writer to show/hide
        /// the controller associated with this setting.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show visibility setting]; otherwise, <c>false</c>.
        /// </value>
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
        /// Gets or sets a value indicating whether to set this value
        /// on the content control as visible by default.
        /// </summary>
        /// <value>
        /// <c>true</c> if [target visible by default]; otherwise, <c>false</c>.
        /// </value>
        public bool TargetVisibleByDefault
        {
            get
            {
                return this.targetVisibleByDefault;
            }
            set
            {
                this.targetVisibleByDefault = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the control that renders this <see cref="Telerik.Cms.Engine.WebControls.Design.Settings.BaseSetting"/> object.
        /// </summary>
        /// <value>The template URL.</value>
        [WebSysTemplate(
            TextSettingsTemplateName,
            "TextSetting_Desc",
            "/Generic_Content",
            false,
            "2009-01-31")]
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
        #endregion

        #region Protected Members

        /// <summary>
        /// Gets the name of the layout template.
        /// </summary>
        /// <value></value>
        protected virtual string LayoutTemplateName
        {
            get 
            {
                return TextSettingsTemplateName;
            }
        }

        /// <summary>
        /// Gets or sets the template.
        /// </summary>
        /// <value></value>
        [DescriptionAttribute("BaseSetting template"), BrowsableAttribute(false), PersistenceModeAttribute(PersistenceMode.InnerProperty), DefaultValue(typeof(System.Web.UI.ITemplate), ""), TemplateContainerAttribute(typeof(BaseSetting))]
        public virtual ITemplate Template
        {
            get
            {
                // The template is resolved once and cached. Setting Template after Container has
                // been built has no effect on the controls already created.
                if (this.template == null)
                    template = ControlUtils.GetTemplate(this.TemplatePath, LayoutTemplateName, GetType(), GetType(), GetType(), string.Empty);
                return template;
            }
            set
            {
                template = value;
            }
        }

        /// <summary>
        /// Gets the generic container that holds the child controls.
        /// </summary>
        /// <value>The container.</value>
        protected virtual GenericContainer Container
        {
            get
            {
                // The template is instantiated only once. Every child-control getter below looks
                // up its control in this single container.
                if (this.container == null)
                {
                    this.container = new GenericContainer();
                    this.Template.InstantiateIn(this.container);
                }

                return this.container;
            }
        }
        
        /// <summary>
        /// Gets the visibility check box in the settings control template.
        /// </summary>
        /// <value>The visibility check box.</value>
        protected virtual CheckBox VisibilityCheckBox
        {
            get { return this.Container.GetControl<CheckBox>("visibilityCheckBox", true); }
        }

        /// <summary>
        /// Gets the show options button in the settings control template.
        /// </summary>
        /// <value>The show options button.</value>
        protected virtual LinkButton ShowOptionsButton
        {
            get
            {
                return this.Container.GetControl<LinkButton>("showOptionsButton", true);
            }
        }

        /// <summary>
        /// Gets the hide options button in the settings control template.
        /// </summary>
        /// <value>The hide options button.</value>
        protected virtual LinkButton HideOptionsButton
        {
            get
            {
                return this.Container.GetControl<LinkButton>("hideOptionsButton", true);
            }
        }

        /// <summary>
        /// Gets the options panel container in the settings control template.
        /// </summary>
        /// <value>The options panel.</value>
        protected virtual HtmlGenericControl OptionsPanel
        {
            get { return this.Container.GetControl<HtmlGenericControl>("optionsPanel", true); }
        }

        /// <summary>
        /// Gets the label settings panel in the settings control template.
        /// </summary>
        /// <value>The label settings panel.</value>
        protected virtual Panel  LabelSettingsPanel
        {
            get{ return this.Container.GetControl<Panel>("labelSettingsPanel", true); }
        }
        
        /// <summary>
        /// Gets the field label in the settings control template.
        /// </summary>
        /// <value>The field label.</value>
        protected virtual TextBox FieldLabel
        {
            get { return this.Container.GetControl<TextBox>("fieldLabel", true); }
        }

        /// <summary>
        /// Gets the date time format panel in the settings control template.
        /// </summary>
        /// <value>The date time format panel.</value>
        protected virtual Control DateTimeFormatPanel
        {
            get { return this.Container.GetControl<Control>("dateTimeFormatPanel", true); }
        }

        /// <summary>
        /// Gets the number format panel in the settings control template.
        /// </summary>
        /// <value>The number format panel.</value>
        protected virtual Control NumberFormatPanel
        {
            get { return this.Container.GetControl<Control>("numberFormatPanel", true); }
        }

        /// <summary>
        /// Gets the string format panel in the settings control template.
        /// </summary>
        /// <value>The string format panel.</value>
        protected virtual Control StringFormatPanel
        {
            get { return this.Container.GetControl<Control>("stringFormatPanel", true); }
        }

        /// <summary>
        /// Gets the date time format drop down list in the settings control template.
        /// </summary>
        /// <value>The date time format drop down list.</value>
        protected virtual DropDownList DateTimeFieldFormat
        {
            get { return this.Container.GetControl<DropDownList>("dateTimeFieldFormat", true); }
        }

        /// <summary>
        /// Gets the number format drop down list in the settings control template.
        /// </summary>
        /// <value>The number format drop down list.</value>
        protected virtual DropDownList NumberFieldFormat
        {
            get { return this.Container.GetControl<DropDownList>("numberFieldFormat", true); }
        }

        /// <summary>
        /// Gets the string formatting text box in the settings control template.
        /// </summary>
        /// <value>The string field format TextBox.</value>
        protected virtual TextBox StringFieldFormat
        {
            get { return this.Container.GetControl<TextBox>("stringFieldFormat", true); }
        }
        #endregion

        #region Setting Control Lifecycle Methods

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"></see> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The startup script and client handlers need a page. Without one, rendering proceeds
            // with no client behaviour.
            if (Page != null)
            {
                // lblPart1 and lblPart2 are assigned only in SetOptionsToggleButton, which runs
                // during CreateChildControls. Their ClientID reads here depend on child controls
                // having been created first.
                ShowOptionsButton.OnClientClick = String.Format("ShowControl('{0}'); HideControl('{1}'); HideControl('{2}'); HideControl('{3}'); return false;", OptionsPanel.ClientID, ShowOptionsButton.ClientID, lblPart1.ClientID, lblPart2.ClientID);
                HideOptionsButton.OnClientClick = String.Format("HideControl('{0}'); ShowControl('{1}'); ShowControl('{2}'); ShowControl('{3}'); return false;", OptionsPanel.ClientID, ShowOptionsButton.ClientID, lblPart1.ClientID, lblPart2.ClientID);

                // The handlers chain onto one onclick attribute, so the order of the "+=" lines is
                // the order they run in the browser. The options panel is only ever hidden by the
                // checkbox, never shown.
                VisibilityCheckBox.InputAttributes["onclick"] = String.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');", lblPart1.ClientID, VisibilityCheckBox.ClientID);
                VisibilityCheckBox.InputAttributes["onclick"] += String.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');", lblPart2.ClientID, VisibilityCheckBox.ClientID);
                VisibilityCheckBox.InputAttributes["onclick"] += String.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');", ShowOptionsButton.ClientID, VisibilityCheckBox.ClientID);
                VisibilityCheckBox.InputAttributes["onclick"] += String.Format("HideControlBasedOnCheckbox('{0}','{1}');", OptionsPanel.ClientID, VisibilityCheckBox.ClientID);

                // The same checks run once when the page loads. The brackets, link and panel then
                // match the checkbox state that came back from the server.
                string script = String.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');", lblPart1.ClientID, VisibilityCheckBox.ClientID);
                script += String.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');", lblPart2.ClientID, VisibilityCheckBox.ClientID);
                script += String.Format("ToggleControlVisibilityBasedOnCheckbox('{0}','{1}');", ShowOptionsButton.ClientID, VisibilityCheckBox.ClientID);
                script += String.Format("HideControlBasedOnCheckbox('{0}','{1}');", OptionsPanel.ClientID, VisibilityCheckBox.ClientID);
                
                // Keyed by ClientID so that each setting on the page registers its own script. A
                // shared key would keep only the first.
                Page.ClientScript.RegisterStartupScript(GetType(), ClientID, script, true);
            }
        }

        /// <summary>
        /// Performs child control instantiation for the basic cms settings control and wires the events on them.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.VisibilityCheckBox.Enabled = this.AllowVisibilitySetting;
            // This sets the markup default only. Posted data applied later in the lifecycle
            // overrides it on postback.
            this.VisibilityCheckBox.Checked = this.TargetVisibleByDefault;
            this.VisibilityCheckBox.Text = SettingTitle;
            // Every handler rebuilds the whole value and raises Changed. Several changes in one
            // postback raise Changed several times.
            this.VisibilityCheckBox.CheckedChanged += new EventHandler(VisiblityCheckBox_CheckedChanged);
            this.FieldLabel.TextChanged += new EventHandler(FieldLabel_TextChanged);
            this.DateTimeFieldFormat.SelectedIndexChanged += new EventHandler(DateTimeFieldFormat_SelectedIndexChanged);
            this.NumberFieldFormat.SelectedIndexChanged += new EventHandler(NumberFieldFormat_SelectedIndexChanged);
            this.StringFieldFormat.TextChanged += new EventHandler(StringFieldFormat_TextChanged);
            // The container is added to the tree after the handlers are wired. The posted values
            // then reach controls whose events are already hooked.
            this.Controls.Add(this.Container);
            // This must run after the container is in place, because it inserts the bracket labels
            // next to ShowOptionsButton inside the template.
            SetOptionsToggleButton();
        }
        #endregion

        /// <summary>
        /// Returns a text setting value with default properties loaded
        /// based off of the markup declaration of the control.
        /// </summary>
        public override Telerik.Cms.Engine.Design.BaseSettingValue GetDefaultValue()
        {
            // Builds the value from the declared properties only, so nothing here reads the
            // current state of the child controls.
            TextSettingValue retVal = new TextSettingValue();
            retVal.SettingId = this.ID;
            retVal.TargetControlId = this.TargetID;
            retVal.SettingTypeName = typeof(TextSettingValue).ToString();
            retVal.FormatType = this.FormatType;
            retVal.TargetControlVisible = this.TargetVisibleByDefault;

            // Date fields start formatted with the first entry of PopulateDateFormats. That lets
            // LoadControlValue select index 0 for a fresh value.
            if (retVal.FormatType == FormatTypes.DateTime)
            {
                retVal.PerformFormatting = true;
                retVal.FormatExpression = "MMMM dd, yyy";
            }

            return retVal;
        }

        #region Protected

        #region Event Handlers

        /// <summary>
        /// Handles the CheckedChanged event of the VisiblityCheckBox object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void VisiblityCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ((TextSettingValue)Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
            ((TextSettingValue)Value).LabelText = this.FieldLabel.Text;
            if (this.FormatType == FormatTypes.DateTime)
                ((TextSettingValue)Value).FormatExpression = this.DateTimeFieldFormat.SelectedValue;
            // The handler copies the label text, visibility and selected format together, so the
            // raised value always carries the full editor state.
            OnChanged(new BaseSettingEventArgs(Value));
        }

        /// <summary>
        /// Handles the TextChanged event of the FieldLabel object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void FieldLabel_TextChanged(object sender, EventArgs e)
        {
            ((TextSettingValue)Value).LabelText = this.FieldLabel.Text;
            ((TextSettingValue)Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
            if (this.FormatType == FormatTypes.DateTime)
                ((TextSettingValue)Value).FormatExpression = this.DateTimeFieldFormat.SelectedValue;
            // Same full-state copy as the visibility handler, started by a label edit.
            OnChanged(new BaseSettingEventArgs(Value));
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the DateTimeFieldFormat object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void DateTimeFieldFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            ((TextSettingValue)Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
            ((TextSettingValue)Value).LabelText = this.FieldLabel.Text;
            ((TextSettingValue)Value).FormatExpression = this.DateTimeFieldFormat.SelectedValue;
            ((TextSettingValue)Value).PerformFormatting = true;
            // Choosing any entry turns formatting on. Formatting then stays on until a new value
            // is assigned.
            OnChanged(new BaseSettingEventArgs(Value));
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the NumberFieldFormat object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void NumberFieldFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            ((TextSettingValue)Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
            ((TextSettingValue)Value).LabelText = this.FieldLabel.Text;
            ((TextSettingValue)Value).FormatExpression = this.NumberFieldFormat.SelectedValue;
            ((TextSettingValue)Value).PerformFormatting = true;
            // The stored expression is the selected item's Value, which is a standard numeric
            // format string such as "n".
            OnChanged(new BaseSettingEventArgs(Value));
        }

        /// <summary>
        /// Handles the TextChanged event of the StringFieldFormat object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void StringFieldFormat_TextChanged(object sender, EventArgs e)
        {
            ((TextSettingValue)Value).TargetControlVisible = this.VisibilityCheckBox.Checked;
            ((TextSettingValue)Value).LabelText = this.FieldLabel.Text;
            ((TextSettingValue)Value).FormatExpression = this.StringFieldFormat.Text;
            ((TextSettingValue)Value).PerformFormatting = true;
            // The text box content is stored as is. The service applies it only when it contains
            // "{0}".
            OnChanged(new BaseSettingEventArgs(Value));
        }
        #endregion

        #endregion

        #region Private Members
        /// <summary>
        /// Copies a value into the child controls. Formatting choices are loaded only when
        /// PerformFormatting is true. Otherwise the controls keep their current state.
        /// </summary>
        private void LoadControlValue()
        {
            EnsureChildControls();

            // Reading Value here goes through the getter, so a null assignment yields the defaults
            // rather than skipping the load.
            TextSettingValue textValue = Value as TextSettingValue;
            
            if (textValue != null)
            {
                // The target id follows the loaded value, so the setting retargets to whatever
                // control the value names.
                this.TargetID = textValue.TargetControlId;
                this.VisibilityCheckBox.Checked = textValue.TargetControlVisible;
                
                this.FieldLabel.Text = textValue.LabelText;

                if (textValue.PerformFormatting)
                {
                    switch (textValue.FormatType)
                    {
                        case FormatTypes.DateTime:
                            // The match is an exact string comparison against item values. If
                            // nothing matches, the previous selection stays. The list is filled
                            // only when format editing is allowed.
                            for (int i = 0; i < DateTimeFieldFormat.Items.Count; i++)
                            {
                                if (DateTimeFieldFormat.Items[i].Value == textValue.FormatExpression)
                                {
                                    DateTimeFieldFormat.SelectedIndex = i;
                                    break;
                                }
                            }
                            break;
                        case FormatTypes.Number:
                            for (int i = 0; i < NumberFieldFormat.Items.Count; i++)
                            {
                                if (NumberFieldFormat.Items[i].Value == textValue.FormatExpression)
                                {
                                    NumberFieldFormat.SelectedIndex = i;
                                    break;
                                }
                            }
                            break;
                        case FormatTypes.String:
                            // No list is involved here. The expression goes into the text box
                            // unchanged, including null.
                            StringFieldFormat.Text = textValue.FormatExpression;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the options area from AllowLabelSetting and AllowFormatSetting. It must run
        /// once, because each call inserts another pair of bracket labels.
        /// </summary>
        private void SetOptionsToggleButton()
        {
            // All format panels start hidden. SetFormatControls reveals only the one matching
            // FormatType.
            DateTimeFormatPanel.Visible = false;
            NumberFormatPanel.Visible = false;
            StringFormatPanel.Visible = false;

            LabelSettingsPanel.Visible = AllowLabelSetting;
            
            lblPart1 = new Label();
            lblPart1.ID = "lblPart1";
            lblPart1.Text = " ( ";

            lblPart2 = new Label();
            lblPart2.ID = "lblPart2";
            lblPart2.Text = " ) ";

            // Inserting at i pushes the button to i+1, so i+2 places the closing label right after
            // it. For example, a button at 3 gives "(" at 3, button at 4, ")" at 5.
            int i = ShowOptionsButton.Parent.Controls.IndexOf(ShowOptionsButton);
            int i2 = i + 2;

            // The three allowed combinations differ only in the link caption and in whether format
            // controls are built.
            if (AllowLabelSetting && AllowFormatSetting)
            {
                ShowOptionsButton.Parent.Controls.AddAt(i, lblPart1);
                ShowOptionsButton.Parent.Controls.AddAt(i2, lblPart2);

                this.ShowOptionsButton.Text = Messages.SetLabelAndFormat;
                this.SetFormatControls();
            }
            else if (AllowLabelSetting && !AllowFormatSetting)
            {
                ShowOptionsButton.Parent.Controls.AddAt(i, lblPart1);
                ShowOptionsButton.Parent.Controls.AddAt(i2, lblPart2);

                this.ShowOptionsButton.Text = Messages.SetLabel;
            }
            else if (!AllowLabelSetting && AllowFormatSetting)
            {
                ShowOptionsButton.Parent.Controls.AddAt(i, lblPart1);
                ShowOptionsButton.Parent.Controls.AddAt(i2, lblPart2);

                this.ShowOptionsButton.Text = Messages.SetFormat;
                this.SetFormatControls();
            }
            else
            {
                // With neither label nor format editable there is nothing to open. The link is
                // hidden and no bracket labels are added.
                this.ShowOptionsButton.Visible = false;
            }
        }

        private void SetFormatControls()
        {
            // Only DateTime and Number fill a list. Any other FormatType leaves every format panel
            // hidden.
            switch (this.FormatType)
            {
                case FormatTypes.DateTime:
                    this.DateTimeFormatPanel.Visible = true;
                    this.PopulateDateFormats();
                    break;
                case FormatTypes.Number:
                    this.NumberFormatPanel.Visible = true;
                    this.PopulateNumberFormats();
                    break;
                case FormatTypes.String:
                    this.StringFormatPanel.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Each item shows the current date and time rendered with a pattern, while its value holds
        /// the pattern itself. The pattern string is what gets stored and later matched in
        /// LoadControlValue.
        /// </summary>
        private void PopulateDateFormats()
        {
            DateTime now = DateTime.Now;


            // This first entry must stay equal to the default expression in GetDefaultValue so
            // that new values preselect it.
            ListItem formatItem = new ListItem(now.ToString("MMMM dd, yyy"), "MMMM dd, yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("dddd, MMMM dd, yyy"), "dddd, MMMM dd, yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("M/dd/yy"), "M/dd/yy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("M/dd/yyy"), "M/dd/yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("M.dd.yyy"), "M.dd.yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("yyyMMdd"), "yyyMMdd");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("yyy/MM/dd"), "yyy/MM/dd");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("yyy-MM-dd"), "yyy-MM-dd");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("dd.M.yy"), "dd.M.yy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("dddd"), "dddd");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("dddd, MMM dd"), "dddd, MMM dd");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("MMM dd, yyy"), "MMM dd, yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("dd MMM yyy"), "dd MMM yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(now.ToString("dd MMM, yyy"), "dd MMM, yyy");
            this.DateTimeFieldFormat.Items.Add(formatItem);
        }

        /// <summary>
        /// The fixed sample 1258.7 previews each standard format in the current culture. Under
        /// en-US, "n" shows 1,258.70 and "p" shows 125,870.00 %.
        /// </summary>
        private void PopulateNumberFormats()
        {
            decimal sample = 1258.7m;


            ListItem formatItem = new ListItem(sample.ToString("c"), "c");
            this.NumberFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(sample.ToString("e"), "e");
            this.NumberFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(sample.ToString("f"), "f");
            this.NumberFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(sample.ToString("g"), "g");
            this.NumberFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(sample.ToString("n"), "n");
            this.NumberFieldFormat.Items.Add(formatItem);

            formatItem = new ListItem(sample.ToString("p"), "p");
            this.NumberFieldFormat.Items.Add(formatItem);
        }
        #endregion
    }
}
