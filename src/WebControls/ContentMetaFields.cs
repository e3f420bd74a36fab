using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.Resources;
using Telerik.Web.UI;
using System.Globalization;
using Telerik.Localization;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Composite control that shows and saves a content item's meta fields; each field is found in
    /// the item template by a control ID equal to its meta key.
    /// </summary>
    public class ContentMetaFields : CompositeControl
    {
        
        IContent content;
        Container container;
        ITemplate template;
        ContentManager manager;
        PropertyEditorDialog editorDialog;
        string providerName;

       
        [Browsable(false)]
        public IContent Content
        {
            get { return content; }
            // Resetting ChildControlsCreated makes the next EnsureChildControls rebuild the
            // fields, so they show the newly assigned item.
            set 
            {
                content = value;
                if (content != null)
                {
                    // A null value keeps the previous ContentID, so a later rebuild reloads that
                    // item from the manager.
                    this.ContentID = content.ID;
                }
                this.ChildControlsCreated = false;
            }
        }

        [Browsable(true)]
        public string ProviderName
        {
            get { return providerName; }
            set { providerName = value; }
        }

        [Browsable(true)]
        public Guid ContentID
        {
            get
            {
                // Kept in view state so the item can be reloaded on postback; Guid.Empty means no
                // item has been set.
                object guid = ViewState["ContentID"];
                if (guid == null)
                {
                    return Guid.Empty;
                }
                return (Guid)guid;
            }
            set
            {
                ViewState["ContentID"] = value;
                this.ChildControlsCreated = false;
            }
        }

        [Browsable(false)]
        public ContentManager ContentManager
        {
            get { return manager; }
            // A new manager can expose different meta keys, so the child controls are rebuilt.
            set 
            {
                manager = value;
                this.ChildControlsCreated = false;
            }
        }

        [TemplateContainer(typeof(ContentMetaFields), BindingDirection.TwoWay)]
        [DefaultValue(null)]
        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate ItemTemplate
        {
            get { return template; }
            set { template = value; }
        }

        /// <summary>
        /// The tag is not rendered, so the control adds no wrapper element around the template
        /// output.
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            return;
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            return;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!String.IsNullOrEmpty(this.CssClass))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
            }
        }

        /// <summary>
        /// Builds the template, fills each field from the item's meta data or the field's default,
        /// then attaches the property editor dialog.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Child controls may be recreated after Content, ContentID or ContentManager changes,
            // so the old tree is dropped first.
            Controls.Clear();                     

            if (manager == null)
            {
                manager = new ContentManager(providerName);
            }

            // A null item is also possible after the lookup (for example with Guid.Empty), and
            // then every field shows its default value.
            if (content == null)
            {
                content = manager.GetContent(this.ContentID);
            }

            container = new Container(this);

            if (template == null)
	        {
                template = new DefaultTemplate();
	        }
       
            template.InstantiateIn(container);

            // The hint after a field shows the UI language in parentheses; for an English UI it
            // reads "(en)".
            string hintFormat = "({0})";
            string languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            foreach (IMetaInfo metaInfo in manager.MetaKeys.Values)
            {
                // Keys without a matching control in the template are skipped; a required lookup
                // is made only for visible mandatory keys, so a template lacking them fails here.
                if (container.GetField(metaInfo.Key, false) != null)
                {
                    Control ctrl = container.GetField(metaInfo.Key, (metaInfo.Mandatory && metaInfo.Visible));
                    
                    if (ctrl != null)
                    {
                        // Hidden keys keep their control but skip value binding and the language
                        // hint.
                        if (!metaInfo.Visible)
                        {
                            ctrl.Visible = false;
                            continue;
                        }

                        object value = null;
                        
                        if (content == null)
                        {
                            value = metaInfo.DefaultValue;
                        }
                        else
                        {
                            object val = content.GetMetaData(metaInfo.Key);

                            if (val == null)
                            {
                                value = metaInfo.DefaultValue;
                            }
                            else
                            {
                                value = val;
                            }

                        }


                        switch (metaInfo.ValueType)
                        {
                            case MetaValueTypes.DateTime:

                                // A missing date becomes DateTime.MinValue, which the Rad controls
                                // below raise to their MinDate because their range does not reach
                                // it.
                                DateTime dt = DateTime.MinValue;

                                if (value != null)
                                {
                                    dt = (DateTime)value;
                                }

                                // A RadDateInput has its value set, so text assignment is skipped.
                                if (ctrl is RadDateInput)
                                {
                                    RadDateInput dinput = ctrl as RadDateInput;

                                    if (dt < dinput.MinDate)
                                    {
                                        dt = dinput.MinDate;
                                    }
                                    else if (dt > dinput.MaxDate)
                                    {
                                        dt = dinput.MaxDate;
                                    }

                                    dinput.SelectedDate = dt;
                                    break;
                                }

                                if (ctrl is RadDatePicker)
                                {
                                    RadDatePicker dp = ctrl as RadDatePicker;

                                    if (dt < dp.MinDate)
                                    {
                                        dt = dp.MinDate;
                                    }
                                    else if (dt > dp.MaxDate)
                                    {
                                        dt = dp.MaxDate;
                                    }

                                    dp.SelectedDate = dt;
                                    // The picker has its value set, so text assignment is skipped.
                                    break;
                                }

                                // Throws InvalidCastException when the control is not an
                                // ITextControl.
                                SetTextControl(ctrl, dt);

                                break;
                            case MetaValueTypes.Boolean:

                                if (ctrl is ICheckBoxControl)
                                {
                                    (ctrl as ICheckBoxControl).Checked = ((value != null) && (bool)value);
                                    break;
                                }

                                SetTextControl(ctrl, value);

                                break;
                            default:
                                SetTextControl(ctrl, value);
                                break;
                        }

                        // The language hint goes in an optional control whose ID is the key
                        // followed by "Label".
                        HtmlGenericControl labelControl = container.GetField(metaInfo.Key);

                        if (labelControl != null)
                        {
                            // The hint is shown only when the provider and the localization
                            // settings both allow localization; otherwise it is hidden.
                            if ((manager.Provider.AllowLocalization) && 
                                (LocalizationManager.PersistenceMode != Localization.Configuration.PersistenceMode.Disabled))
                            {
                                if (metaInfo.Localizable)
                                {
                                    // For a localizable field the hint is the current language,
                                    // such as "(en)".
                                    labelControl.InnerText = String.Format(hintFormat, languageCode);
                                }
                                else
                                {
                                    // A non-localizable field gets a hint on a new line saying it
                                    // applies to all languages, with the allLang class used for
                                    // styling.
                                    labelControl.InnerHtml = "<br />" + String.Format(hintFormat, Messages.ForAllLanguages);
                                    labelControl.Attributes.Add("class", "allLang");
                                }
                            }
                            else
                            {
                                labelControl.Visible = false;
                            }
                        }


                    }

                    // Fields able to load their own data get the provider and item ID, also when
                    // they are hidden.
                    IMetaFieldControl metaFieldCtrl = ctrl as IMetaFieldControl;

                    if (metaFieldCtrl != null)
                    {
                        metaFieldCtrl.ProviderName = this.providerName;
                        metaFieldCtrl.ContentId = ContentID;
                    }
                }
            }

            // The template's fields for keys of other providers, which this one does not have,
            // are hidden, with the list item they stand in when it is a server control.
            foreach (ContentProviderBase provider in ContentManager.Providers.Values)
            {
                foreach (string key in provider.MetaKeys.Keys)
                {
                    Control field = manager.MetaKeys.ContainsKey(key) ? null : container.GetField(key, false);
                    if (field != null)
                        (field.Parent as HtmlGenericControl ?? field).Visible = false;
                }
            }

            Controls.Add(container);
            // "Pick" commands raised from the template open the property editor dialog for the
            // named field.
            container.PickCommand += new CommandEventHandler(container_PickCommand);
            editorDialog = new PropertyEditorDialog();
            editorDialog.TypeContainer = this;
            editorDialog.PropertyChanged += new PropertyValueChangedEventHandler(EditorDialog_PropertyChanged);

            

            Controls.Add(editorDialog);
            
            
        }

        /// <summary>
        /// Copies the field values back into the item's meta data; the item itself is not persisted
        /// here.
        /// </summary>
        public void SaveContent()
        {
            
            if (this.ContentManager == null)
            {
                // Unlike CreateChildControls, this fallback ignores ProviderName and uses the
                // default constructor.
                this.ContentManager = new ContentManager();
            }

            if (this.content == null)
            {
                content = ContentManager.GetContent(this.ContentID);
            }


            // Depends on the container made in CreateChildControls; if child controls were never
            // created, container is null and this throws.
            foreach (IMetaInfo metaInfo in manager.GetMetaKeys(this.content).Values)
            {
                if (metaInfo.Visible && this.container.GetField(metaInfo.Key, false) != null)
                {
                    // Here a key is required only if it is mandatory.
                    Control ctrl = container.GetField(metaInfo.Key, metaInfo.Mandatory);
                    object value = null;

                    if (ctrl != null)
                    {
                        switch (metaInfo.ValueType)
                        {
                            case MetaValueTypes.Boolean:
                                if (ctrl is ICheckBoxControl)
                                {
                                    value = (ctrl as ICheckBoxControl).Checked;
                                    break;
                                }
                                // A text control must hold "True" or "False"; other text makes
                                // Boolean.Parse throw FormatException.
                                string txt = ((ITextControl)ctrl).Text;
                                if (String.IsNullOrEmpty(txt))
                                {
                                    value = false;
                                }
                                else
                                {
                                    value = Boolean.Parse(txt);
                                }
                                break;
                            case MetaValueTypes.DateTime:
                                if (ctrl is RadDateInput)
                                {
                                    value = (ctrl as RadDateInput).SelectedDate;
                                    break;
                                }
                                if (ctrl is RadDatePicker)
                                {
                                    value = (ctrl as RadDatePicker).SelectedDate;
                                    break;
                                }
                                string txtDT = ((ITextControl)ctrl).Text;
                                // An empty text box is saved as DateTime.MinValue, the same value
                                // loading uses for a missing date.
                                if (String.IsNullOrEmpty(txtDT))
                                {
                                    value = DateTime.MinValue;
                                }
                                else
                                {
                                    // Parsing follows the current culture, so the accepted format
                                    // depends on the request culture.
                                    value = DateTime.Parse(txtDT);
                                }
                                break;
                            case MetaValueTypes.FloatingPoint:
                                string txtFP = ((ITextControl)ctrl).Text;
                                if (String.IsNullOrEmpty(txtFP))
                                {
                                    // An empty box is saved as 0, so a blank number cannot be told
                                    // apart from zero.
                                    value = 0d;
                                }
                                else
                                {
                                    // The text must be a valid number in the current culture, or
                                    // parsing throws.
                                    value = Double.Parse(txtFP);
                                }
                                break;
                            case MetaValueTypes.Integer:
                                string txtI = ((ITextControl)ctrl).Text;
                                if (String.IsNullOrEmpty(txtI))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    value = Int32.Parse(txtI);
                                }
                                break;
                            default:
                                value = ((ITextControl)ctrl).Text;
                                break;
                        }

                        
                    }

                    // A key whose control lookup returns null is saved as null.
                    content.SetMetaData(metaInfo.Key, value);
                }
            }
        }

        /// <summary>
        /// Puts a value's text into a text control; null becomes an empty string.
        /// </summary>
        private void SetTextControl(Control ctrl, object data)
        {
            ITextControl textControl = ctrl as ITextControl;

            if (textControl != null)
            {
                textControl.Text = (data == null)? String.Empty : data.ToString();
                return;
            } 

            // Any control that is not a text control makes binding fail here.
            throw new InvalidCastException(Messages.InvalidMeatFieldControl);
        }

        public Control GetControl(string controlId, bool required)
        {
            // Builds the child controls first, so the template controls exist before the lookup.
            this.EnsureChildControls();

            if (this.container != null)
            {
                return container.GetControl(controlId, required);
            }

            return null;
        }

        private void container_PickCommand(object sender, CommandEventArgs e)
        {
            // The argument format is "propertyName:editorArgument"; "Title:x" opens the editor for
            // the Title field with "x". An empty argument does nothing.
            string fieldData = (string)e.CommandArgument;

            if (fieldData.Length > 0)
            {
                string[] pair = fieldData.Split(':');

                if (pair.Length != 2) throw new ArgumentException("Parameter format is not valid", "CommandArgument");

                string propName = pair[0];
                Control control = container.GetControl(propName, false);

                if ((control != null) && (control is ITextControl))
                {
                    // The editor opens with the field's current text.
                    editorDialog.Show(propName, pair[1], (control as ITextControl).Text, null);
                }
            }
        }

        private void EditorDialog_PropertyChanged(object source, PropertyValueChangedEventArgs e)
        {
            // The dialog result is written into the text field with the same ID.
            Control control = container.GetControl(e.PropertyName, false);

            if ((control != null) && (control is ITextControl))
            {
                (control as ITextControl).Text = (string)e.PropertyValue;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The provider name is kept in control state so it is not lost when view state is
            // turned off.
            this.Page.RegisterRequiresControlState(this);
        }

        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // Element 0 is the base state and element 1 is the provider name, matching
                // SaveControlState.
                object[] statePair = (object[])savedState;
                base.LoadControlState(statePair[0]);
                this.providerName = (string)statePair[1];
            }
        }

        protected override object SaveControlState()
        {
            object[] statePair = new object[2];
            statePair[0] = base.SaveControlState();
            statePair[1] = this.providerName;
            return statePair;
        }

        #region Nested classes

        /// <summary>
        /// Used when no template is given: one list item for each visible key, with a label and
        /// text box for text, number and date types or a check box for Boolean.
        /// </summary>
        private class DefaultTemplate : ITemplate
        {
            #region ITemplate Members

            public void InstantiateIn(Control container)
            {
                ContentMetaFields ownerControl = (container as Container).Owner;

                HtmlGenericControl fieldset = new HtmlGenericControl("fieldset");
                container.Controls.Add(fieldset);
                HtmlGenericControl lgd = new HtmlGenericControl("legend");
                lgd.InnerText = Messages.Metadata;
                fieldset.Controls.Add(lgd);
                HtmlGenericControl ul = new HtmlGenericControl("ul");
                fieldset.Controls.Add(ul);

                // Reads the owner's manager directly, so the manager must be set before
                // InstantiateIn, as CreateChildControls does.
                foreach (IMetaInfo info in ownerControl.manager.MetaKeys.Values)
                {
                    if (info.Visible)
                    {
                        Control inputControl = null;
                        HtmlGenericControl liControl = new HtmlGenericControl("li");
                        ul.Controls.Add(liControl);

                        switch (info.ValueType)
                        {
                            case MetaValueTypes.ShortText:
                            case MetaValueTypes.LongText:
                            case MetaValueTypes.Integer:
                            case MetaValueTypes.FloatingPoint:
                            case MetaValueTypes.DateTime:
                                FieldLabel label = new FieldLabel();
                                label.TargetID = info.Key;
                                // Mandatory fields are marked with an asterisk, so a key "Author"
                                // reads "Author*:".
                                label.Text = info.Key + (info.Mandatory ? "*" : "") + ":";
                                label.Width = Unit.Pixel(200);
                                liControl.Controls.Add(label);
                                liControl.Controls.Add(new LiteralControl("&nbsp;"));
                                TextBox txt = new TextBox();

                                if (info.ValueType == MetaValueTypes.LongText)
                                {
                                    txt.TextMode = TextBoxMode.MultiLine;
                                }
                                else
                                {
                                    // Short text is limited to 256 characters in the browser.
                                    txt.MaxLength = 256;
                                }

                                inputControl = txt;
                                break;

                            case MetaValueTypes.Boolean:
                                inputControl = new CheckBox { Text = info.Caption };
                                break;
                        }

                        // Any other value type leaves inputControl null, so this line throws
                        // NullReferenceException for such a key when it is visible.
                        inputControl.ID = info.Key;
                        liControl.Controls.Add(inputControl);
                        
                        if (info.Mandatory)
                        {
                            RequiredFieldValidator validator = new RequiredFieldValidator();
                            validator.Text = " !*";
                            validator.Font.Bold = true;
                            // The validator checks the input by its ID, which is the same meta key
                            // that binding uses.
                            validator.ControlToValidate = inputControl.ID;
                            liControl.Controls.Add(validator);
                        }
                    }
                }
            }
            #endregion
        }

        private class Container : GenericContainer<ContentMetaFields>
        {
            #region Constructors

            public Container(ContentMetaFields owner)
                : base(owner)
            {
            }

            #endregion

            #region Properties

            public object DataItem
            {
                get
                {
                    if (this.Owner.Content != null)
                    {
                        return this.Owner.Content;
                    }

                    return null;
                }
            }

            #endregion

            #region Methods

            public Control GetField(string key, bool required)
            {
                if (required)
                {
                    return this.FindRequiredControl<Control>(key);
                }

                return this.FindOptionalControl<Control>(key);
            }

            public HtmlGenericControl GetField(string key)
            {
                // The hint control is found by the key followed by "Label" and must be an
                // HtmlGenericControl, or the cast throws.
                return (HtmlGenericControl)this.FindOptionalControl<Control>(key + "Label");
            }

            public Control GetControl(string controlId, bool required)
            {
                if (required)
                {
                    return this.FindRequiredControl<Control>(controlId);
                }

                return this.FindOptionalControl<Control>(controlId);
            }
            #endregion

            #region Events
            /// <summary>
            /// "Pick" commands go to PickCommand and are not passed to the base handling.
            /// </summary>
            protected override void OnCommand(object sender, CommandEventArgs e)
            {
                if (e.CommandName == "Pick")
                {
                    this.OnPickCommand(sender, e);
                    return;
                }

                base.OnCommand(sender, e);
            }

            private event CommandEventHandler PickCommandHandler;

            public event CommandEventHandler PickCommand
            {
                add { this.PickCommandHandler += value; }
                remove { this.PickCommandHandler -= value; }
            }

            protected virtual void OnPickCommand(object sender, CommandEventArgs e)
            {
                if (this.PickCommandHandler != null)
                {
                    this.PickCommandHandler(this, e);
                }
            }

            #endregion
        }

        #endregion
    }
}
