/*
 * Drives the design-time editor for a ContentView. It instantiates a designer template into a
 * container, lets the user pick a presentation mode, lets the user edit that mode's master,
 * detail, paging and behavior settings, and writes the choices back onto the designed control.
 * CreateChildControls copies the control's current values into the settings controls. Child
 * controls then bubble their changes up through OnBubbleEvent, which routes each change into a
 * Save method. Client script registered in OnPreRender keeps a hidden mode field and a dirty field
 * in sync; when the dirty field changes on postback, defaults are filled in for anything not saved
 * explicitly and the control switches mode. Flags recording what was saved or reset survive
 * postbacks through control state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design.WebControls;
using Telerik.Framework.Web;
using Telerik.Framework.Web.Design;
using Telerik.Cms.Engine.WebControls.Design.Selectors;
using Telerik.Cms.Web.UI;
using Telerik.Cms.Engine.WebControls.Design.Settings;
using Telerik.Cms.Engine.Resources;
using Telerik.Cms.Engine.Design;
using Telerik.Cms.Engine.ContentViewFiltering;

namespace Telerik.Cms.Engine.WebControls.Design
{
    /// <summary>
    /// Derived designers can override InitializeComponent, DesignerTemplate, LoadSettingsData,
    /// SaveSettingsData, LoadBehaviorLogic and SaveBehaviorLogic to change how values move between
    /// the editor and the control.
    /// </summary>
    public class ContentViewDesignerBase : ControlDesigner
    {
        private const string ContentViewDesignerTemplateName = "";
        /// <summary>
        /// Cached template, built lazily by the DesignerTemplate getter on first use unless a
        /// caller assigns one first.
        /// </summary>
        private ITemplate designerTemplate;
        private string designerTemplatePath;
        /// <summary>
        /// Holds the instantiated template. Almost every member dereferences it, so they all rely
        /// on InitializeComponent having run with a non-null DesignedControl.
        /// </summary>
        private ContentViewDesignerBaseContainer container;
        /// <summary>
        /// True once ResetSettings has cleared both setting collections. It is kept in control
        /// state so that a later postback does not clear the values a second time after a mode
        /// switch.
        /// </summary>
        private bool settingsHaveBeenReset;
        private ContentView component;
        private PropertyDescriptorCollection properties;
        /// <summary>
        /// Read from the designed control's ProviderName property in InitializeComponent and passed
        /// to the template lookup. Unlike ProviderNameImpl, it does not fall back to the default
        /// provider.
        /// </summary>
        private string providerName;

        /// <summary>
        /// These three flags record that the user explicitly saved settings, behavior or paging.
        /// DesignerIsDirty_ValueChanged writes defaults only for the parts whose flag is still
        /// false, and all three are kept in control state.
        /// </summary>
        private bool actualSettingsSaved;
        private bool actualBehaviorSaved;
        private bool actualPagingSaved;
        /// <summary>
        /// Reused across CreateChildControls calls while its provider matches ProviderNameImpl.
        /// SetCategorySelector uses it to resolve category names, so it must exist before that
        /// call.
        /// </summary>
        private ContentManager manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentViewDesignerBase"/> class.
        /// </summary>
        public ContentViewDesignerBase()
        {
        }

        /// <summary>
        /// Registers the client scripts and selects the current presentation mode.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (this.Page != null)
            {
                this.Page.ClientScript.RegisterClientScriptResource(typeof(ContentViewDesignerBase), "Telerik.Cms.Engine.Resources.ContentViewDesignerBase.js");
                // The startup scripts call DesignerBase.Create and AddMode. They pass the client
                // IDs of the two hidden mode fields, the dirty field, each mode and each mode's
                // settings container, plus the mode's normal and selected CSS classes.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "create", string.Format("DesignerBase.Create('{0}','{1}','{2}');", this.container.SelectedModeIdField.ClientID, this.container.SelectedModeClientIdField.ClientID, this.container.DesignerIsDirty.ClientID), true);
                // Iterating Controls rather than Modes makes PresentationModes run
                // EnsureChildControls first. Each mode uses its own ClientID in the script key,
                // because a second registration with the same type and key would be ignored. The
                // mode whose ID matches the control's selected mode is written into both hidden
                // fields.
                foreach (PresentationMode mode in this.container.ContentViewPresentationModes.Controls)
                {
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), string.Format("addMode{0}", mode.ClientID), string.Format("AddMode('{0}','{1}','{2}','{3}');", mode.ClientID, mode.ModeSettingsControl.Container.ClientID, mode.CssClass, mode.SelectedCssClass), true);
                    if (mode.ID == this.component.SelectedPresentationMode.ID)
                    {
                        this.container.SelectedModeIdField.Value = mode.ID;
                        this.container.SelectedModeClientIdField.Value = mode.ClientID;
                    }
                }
                // If either hidden field is still empty, the first mode is preselected. With an
                // empty mode list, both fields are left unchanged.
                if (this.container.SelectedModeIdField.Value == string.Empty || this.container.SelectedModeClientIdField.Value == string.Empty)
                {
                    if (this.container.ContentViewPresentationModes.Modes.Count > 0)
                    {
                        this.container.SelectedModeIdField.Value = this.container.ContentViewPresentationModes.Modes[0].ID;
                        this.container.SelectedModeClientIdField.Value = this.container.ContentViewPresentationModes.Modes[0].ClientID;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the designer as requiring control state.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.Page != null)
            {
                // Without this registration ASP.NET would not call SaveControlState and
                // LoadControlState, and the four flags would reset to false on every postback.
                this.Page.RegisterRequiresControlState(this);
            }
        }

        /// <summary>
        /// Loads the viewstate.
        /// </summary>
        /// <param name="savedState">State of the saved.</param>
        protected override void LoadControlState(object savedState)
        {
            // On the first request there is no saved state, so all four flags keep their default
            // of false. The indexes must match the order SaveControlState writes: 0 base state, 1
            // reset, 2 settings, 3 behavior, 4 paging.
            if (savedState != null)
            {
                object[] states = (object[])savedState;
                base.LoadControlState(states[0]);

                this.settingsHaveBeenReset = (bool)states[1];
                this.actualSettingsSaved = (bool)states[2];
                this.actualBehaviorSaved = (bool)states[3];
                this.actualPagingSaved = (bool)states[4];
            }
        }

        /// <summary>
        /// Saves the designer state
        /// </summary>
        /// <returns></returns>
        protected override object SaveControlState()
        {
            // The order here defines the indexes LoadControlState reads, so a new flag must be
            // appended in both methods at the same position.
            return new object[]
			{
				base.SaveControlState(),
				this.settingsHaveBeenReset,
				this.actualSettingsSaved,
				this.actualBehaviorSaved,
				this.actualPagingSaved
			};
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Sets component and container; every later step below dereferences them.
            InitializeComponent();
            // A manager is created on the first call. It is created again only if ProviderNameImpl
            // (the control's provider, or the default provider when none is set) differs from the
            // cached manager's provider.
            if (this.manager == null || this.manager.Provider.Name != this.ProviderNameImpl)
            {
              this.manager = new ContentManager(this.ProviderNameImpl);
            }

            // The hidden field raises ValueChanged on a postback when client script has changed
            // its value, and that starts the mode switch handling.
            this.container.DesignerIsDirty.ValueChanged += new EventHandler(DesignerIsDirty_ValueChanged);
            // The links must exist before the Load calls below and before OnPreRender, since both
            // dereference each mode's ModeSettingsControl.
            AssociateModesWithModeSettings();
            this.Controls.Add(this.container);
            SetParentSelector();
            SetCategorySelector();
            // The three Load calls copy stored values into the settings controls; the Save methods
            // reached through OnBubbleEvent copy them back.
            LoadSettingsData();
            LoadPagingSettings();
            LoadBehaviorSettings();
        }

        /// <summary>
        /// Copies the control's single item URL into the editor. Auto behavior stays Auto, and any
        /// other BehaviorMode is shown as Master.
        /// </summary>
        protected virtual void LoadBehaviorLogic(PresentationModeSettings modeSettings, ContentView cv)
        {
            modeSettings.BehaviorSetting.SingleItemUrl = cv.SingleItemUrl;
            if (cv.BehaviorMode == ContentView.BehaviorModes.Auto)
            {
                modeSettings.BehaviorSetting.UserMode = Settings.BehaviorSetting.UserModes.Auto;
            }
            else
            {
                modeSettings.BehaviorSetting.UserMode = Settings.BehaviorSetting.UserModes.Master;
            }
        }



        /// <summary>
        /// Works in reverse of LoadBehaviorLogic, comparing UserMode as an int against the Auto
        /// enum value. Auto clears SingleItemUrl. Any other value sets Master with the posted URL
        /// and calls OnPropertyChanged.
        /// </summary>
        protected virtual void SaveBehaviorLogic(BehaviorSettingEventArgs behaviorSetting, ContentView cv)
        {
            if (behaviorSetting.UserMode == (int)Telerik.Cms.Engine.WebControls.Design.Settings.BehaviorSetting.UserModes.Auto)
            {
                cv.BehaviorMode = ContentView.BehaviorModes.Auto;
                cv.SingleItemUrl = string.Empty;
            }
            else
            {
                cv.BehaviorMode = ContentView.BehaviorModes.Master;
                cv.SingleItemUrl = behaviorSetting.SingleItemUrl;
                this.OnPropertyChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Associates the modes with mode settings.
        /// </summary>
        private void AssociateModesWithModeSettings()
        {
            // Pairs each mode with the PresentationModeSettings control whose ID equals the mode's
            // ModeSettingsId, searching the container depth first.
            foreach (PresentationMode mode in container.ContentViewPresentationModes.Modes)
            {
                mode.ModeSettingsControl = container.GetControl<PresentationModeSettings>(mode.ModeSettingsId, true, TraverseMethod.DepthFirst);
            }
        }

        /// <summary>
        /// Loads the settings data.
        /// </summary>
        protected virtual void LoadSettingsData()
        {
            BaseSettingValue masterSettingvalue;
            BaseSettingValue detailSettingValue;
            // In each mode, every master and detail setting control receives the stored value
            // whose SettingId equals the control's ID. If several stored values share an ID, the
            // last one wins; with no match, the control keeps its own value.
            foreach (PresentationMode mode in container.ContentViewPresentationModes.Modes)
            {
                //Calculate the actual values
                foreach (BaseSetting master in mode.ModeSettingsControl.MasterSettings)
                {
                    masterSettingvalue = master.Value;
                    // Tags the control's current value as Master before any stored value replaces
                    // it. SaveSettingsData uses SettingCollection to choose the target list.
                    masterSettingvalue.SettingCollection = SettingCollections.Master;
                    foreach (BaseSettingValue masterSetting in component.MasterSettings)
                    {
                        if (master.ID == masterSetting.SettingId)
                        {
                            master.Value = masterSetting;
                        }
                    }
                }

                foreach (BaseSetting detail in mode.ModeSettingsControl.DetailSettings)
                {
                    detailSettingValue = detail.Value;
                    // Same tagging as above, for the Detail collection.
                    detailSettingValue.SettingCollection = SettingCollections.Detail;
                    foreach (BaseSettingValue detailSetting in component.DetailSettings)
                    {
                        if (detail.ID == detailSetting.SettingId)
                        {
                            detail.Value = detailSetting;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the default settings data.
        /// </summary>
        private void SaveDefaultSettingsData(bool loadMaster, bool loadDetail)
        {
            // Set when this call applies a mode switch, so that LoadPresentationMode runs only
            // after the new mode's defaults are in place.
            bool loadFromMode = false;
            // Re-links modes to their settings controls, because the steps below reach the new
            // mode's ModeSettingsControl.
            AssociateModesWithModeSettings();
            
			if (HasModeBeenChanged())
			{
				// Applies the mode named by the hidden field first, so that the paging defaults
				// and setting defaults below come from the new mode.
				component.SelectedPresentationMode = (PresentationMode)container.ContentViewPresentationModes.FindControl(container.SelectedModeIdField.Value);
			    SaveDefaultPagingSettings();
			    loadFromMode = true;
			}

            // The argument counts only when the collection exists, is empty, and the selected mode
            // has a settings control. Example: with 3 stored master values, loadMaster becomes
            // false whatever was passed; with 0 values and a settings control, it keeps the passed
            // value.
            loadMaster = (component.MasterSettings == null || component.MasterSettings.Count != 0 || component.SelectedPresentationMode.ModeSettingsControl == null) ?  false : loadMaster;
            loadDetail = (component.DetailSettings == null || component.DetailSettings.Count != 0 || component.SelectedPresentationMode.ModeSettingsControl == null) ?  false : loadDetail;

            if (loadMaster )
            {
                BaseSettingValue masterSettingValue;
                foreach (BaseSetting master in component.SelectedPresentationMode.ModeSettingsControl.MasterSettings)
                {
                    // Each setting control supplies its default value, which is tagged Master and
                    // appended in the order of the mode's settings controls.
                    masterSettingValue = master.GetDefaultValue();
                    masterSettingValue.SettingCollection = SettingCollections.Master;
                    component.MasterSettings.Add(masterSettingValue);
                }
            }

            if (loadDetail)
            {
                BaseSettingValue detailSettingValue;
                foreach (BaseSetting detail in component.SelectedPresentationMode.ModeSettingsControl.DetailSettings)
                {
                    detailSettingValue = detail.GetDefaultValue();
                    //Set the collection on the value objects
                    detailSettingValue.SettingCollection = SettingCollections.Detail;
                    component.DetailSettings.Add(detailSettingValue);
                }
            }

            if (loadFromMode)
            {
                component.LoadPresentationMode();
            }

        }

        /// <summary>
        /// Saves the settings data.
        /// </summary>
        /// <param name="settingValue">The setting value.</param>
        protected virtual void SaveSettingsData(BaseSettingValue settingValue)
        {
            // Clearing happens before the counts are taken. After a mode switch both lists are
            // therefore empty and get filled with the new mode's defaults, while the reset flag
            // prevents a second clear.
            if (HasModeBeenChanged() && !settingsHaveBeenReset)
            {
                ResetSettings();
            }

            //If there are no settings at all then we know the default values were not saved in one postback operation.
            bool loadMaster = (this.component.MasterSettings.Count == 0);
            bool loadDetail = (this.component.DetailSettings.Count == 0);
            // Filling defaults first gives each setting of the selected mode an entry, so the
            // replacement below has something to overwrite.
            SaveDefaultSettingsData(loadMaster, loadDetail);

			// The bubbled value replaces the first entry in its own collection that has the same
			// SettingId. Example: a Detail value with SettingId "title" overwrites the Detail
			// entry "title" and leaves MasterSettings untouched. A value whose ID has no entry is
			// not added.
			switch (settingValue.SettingCollection)
			{
				case SettingCollections.Master:
					for (int i = 0; i < component.MasterSettings.Count; i++)
					{
						BaseSettingValue sv = component.MasterSettings[i];
						if (sv.SettingId == settingValue.SettingId)
						{
							component.MasterSettings[i] = settingValue;
							break;
						}
					}
					break;
				case SettingCollections.Detail:
					for (int i = 0; i < component.DetailSettings.Count; i++)
					{
						BaseSettingValue sv = component.DetailSettings[i];
						if (sv.SettingId == settingValue.SettingId)
						{
							component.DetailSettings[i] = settingValue;
							break;
						}
					}
					break;
			}
            // Marks settings as explicitly saved, so a later mode switch does not overwrite them
            // with defaults.
            this.actualSettingsSaved = true;
        }

        /// <summary>
        /// Loads the paging settings.
        /// </summary>
        private void LoadPagingSettings()
        {
            foreach (PresentationMode mode in this.container.ContentViewPresentationModes.Modes)
            {
                // Only the settings control of the control's selected mode is filled, and the loop
                // stops at that match. A matching mode with no paging control is left untouched.
                if (mode.ModeSettingsControl.ID == this.component.SelectedPresentationMode.ModeSettingsId)
                {
                    if (mode.ModeSettingsControl.PagingSetting == null)
                    {
                        break;
                    }
                    // ItemsPerPage maps to PageCount and LimitListCount maps to LimitList.
                    // SaveDefaultPagingSettings and SavePagingSettings use the same mapping in
                    // reverse.
                    mode.ModeSettingsControl.PagingSetting.AllowPaging = this.component.AllowPaging;
                    mode.ModeSettingsControl.PagingSetting.LimitList = this.component.LimitListCount;
                    mode.ModeSettingsControl.PagingSetting.PageCount = this.component.ItemsPerPage;
                    mode.ModeSettingsControl.PagingSetting.MaximumCount = this.component.MaximumListCount;
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the default paging settings.
        /// </summary>
        private void SaveDefaultPagingSettings()
        {
            // Copies the selected mode's paging control values onto the control. Without a
            // settings control or paging control, nothing changes.
            if (this.component.SelectedPresentationMode.ModeSettingsControl != null && this.component.SelectedPresentationMode.ModeSettingsControl.PagingSetting != null)
            {
                this.component.AllowPaging = this.component.SelectedPresentationMode.ModeSettingsControl.PagingSetting.AllowPaging;
                this.component.ItemsPerPage = this.component.SelectedPresentationMode.ModeSettingsControl.PagingSetting.PageCount;
                this.component.LimitListCount = this.component.SelectedPresentationMode.ModeSettingsControl.PagingSetting.LimitList;
                this.component.MaximumListCount = this.component.SelectedPresentationMode.ModeSettingsControl.PagingSetting.MaximumCount;
            }
        }

        /// <summary>
        /// Saves the paging settings.
        /// </summary>
        private void SavePagingSettings(PagingSettingEventArgs pagingSetting)
        {
            // Takes the values from the bubbled event args rather than reading the paging control.
            this.component.AllowPaging = pagingSetting.AllowPaging;
            this.component.ItemsPerPage = pagingSetting.PageCount;
            this.component.LimitListCount = pagingSetting.LimitList;
            this.component.MaximumListCount = pagingSetting.MaximumCount;
            // Paging now counts as explicitly saved, so later mode switches keep these values.
            this.actualPagingSaved = true;
        }

        /// <summary>
        /// Loads the behavior settings.
        /// </summary>
        private void LoadBehaviorSettings()
        {
            // Refreshes the mode links before ModeSettingsControl is dereferenced below.
            AssociateModesWithModeSettings();
            foreach (PresentationMode mode in this.container.ContentViewPresentationModes.Modes)
            {
                // Matches the selected mode by settings control ID. A mode without a behavior
                // control leaves the editor untouched.
                if (mode.ModeSettingsControl.ID == this.component.SelectedPresentationMode.ModeSettingsId)
                {
                    if (mode.ModeSettingsControl.BehaviorSetting == null)
                    {
                        break;
                    }
                    LoadBehaviorLogic(mode.ModeSettingsControl, this.component);
                    break;
                }
            }
        }

        /// <summary>
        /// Saves the default behavior settings.
        /// </summary>
        private void SaveDefaultBehaviorSettings()
        {
            // The defaults are Auto with an empty URL, the same state SaveBehaviorLogic writes for
            // Auto.
            this.component.BehaviorMode = ContentView.BehaviorModes.Auto;
            this.component.SingleItemUrl = string.Empty;
        }

        /// <summary>
        /// Saves the behavior settings.
        /// </summary>
        private void SaveBehaviorSettings(BehaviorSettingEventArgs behaviorSetting)
        {
            SaveBehaviorLogic(behaviorSetting, this.component);
            // Behavior now counts as explicitly saved, so DesignerIsDirty_ValueChanged will not
            // reset it to Auto.
            this.actualBehaviorSaved = true;
        }

        /// <summary>
        /// Sets the parent selector.
        /// </summary>
        private void SetParentSelector()
        {
            // The builder reads the control's current filter; the parent IDs parsed from it seed
            // the selector.
            ContentFilterBuilder builder = new ContentFilterBuilder(this.component);
            if (this.container.ParentSelectorControl != null)
            {
                ((WebUITypeEditor<Guid[]>)this.container.ParentSelectorControl).Value = builder.ParseParentsFilter();
                this.container.ParentSelectorControl.ProviderName = this.component.ProviderName;
                // Later changes rewrite the ParentID filter through ParentSelectorControl_Changed.
                this.container.ParentSelectorControl.Changed += new ChangedEventHandler(this.ParentSelectorControl_Changed);
            }
        }

        /// <summary>
        /// Sets the category selector.
        /// </summary>
        private void SetCategorySelector()
        {
            ContentFilterBuilder builder = new ContentFilterBuilder(this.component);
            if (this.container.CategorySelectorControl != null)
            {
                // Only category names that the manager can resolve are kept, so names in the
                // filter that no longer resolve drop out of the selection. This relies on
                // CreateChildControls having created Manager before this call.
                List<string> categories = new List<string>(builder.ParseCategories().Length);
                ICategory category;
                foreach (string categoryName in builder.ParseCategories())
                {
                    category = this.Manager.GetCategory(categoryName);
                    if (category != null)
                    {
                        categories.Add(categoryName);
                    }
                }
                this.container.CategorySelectorControl.SelectedValues = categories;
                this.container.CategorySelectorControl.ProviderName = this.component.ProviderName;
                // Later changes rewrite the Category filter through
                // CategorySelectorControl_Changed.
                this.container.CategorySelectorControl.Changed += new EventHandler(this.CategorySelectorControl_Changed);
            }
        }

        /// <summary>
        /// Determines whether the mode has been changed.
        /// </summary>
        private bool HasModeBeenChanged()
        {
            // True when the control has no selected mode ID yet, or when its ID differs from the
            // mode named by SelectedModeIdField.
            bool modeHasBeenChanged = false;

            if (this.component.SelectedPresentationMode.ID == null)
            {
                modeHasBeenChanged = true;
            }
            else if (this.component.SelectedPresentationMode.ID != container.ContentViewPresentationModes.FindControl(container.SelectedModeIdField.Value).ID)
            {
                modeHasBeenChanged = true;
            }

            return modeHasBeenChanged;
        }

        /// <summary>
        /// Resets the settings.
        /// </summary>
        private void ResetSettings()
        {
            // Empties both stored setting lists; the flag below prevents a second clear in later
            // calls and postbacks.
            this.component.MasterSettings.Clear();
            this.component.DetailSettings.Clear();
            this.settingsHaveBeenReset = true;
        }

		/// <summary>
		/// Initializes the component needed for the designer.
		/// </summary>
		protected virtual void InitializeComponent()
		{
            if (this.DesignedControl != null)
            {
                this.component = (ContentView)this.DesignedControl;
                properties = TypeDescriptor.GetProperties(component);
                this.container = new ContentViewDesignerBaseContainer();

                PropertyDescriptor pd = properties.Find("ProviderName", false);
                this.providerName = pd.Converter.ConvertToInvariantString(pd.GetValue(component));

                this.DesignerTemplate.InstantiateIn(this.container);
            }
		}

        /// <summary>
		/// Handles the ValueChanged event of the DesignerIsDirty control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DesignerIsDirty_ValueChanged(object sender, EventArgs e)
        {
            // Does nothing unless the posted mode differs from the control's current mode.
            if (HasModeBeenChanged())
            {
                //We need to check if actual settings, paging and behavior were saved
                if (!this.actualSettingsSaved)
                {
                    // Stored values are cleared at most once, then both lists are filled with the
                    // new mode's defaults. SaveDefaultSettingsData also applies the new mode
                    // itself.
                    if (!this.settingsHaveBeenReset)
                    {
                        ResetSettings();
                    }
                    SaveDefaultSettingsData(true, true);
                }

                // Paging and behavior fall back to defaults only if the user never saved them
                // explicitly.
                if (!this.actualPagingSaved)
                {
                    this.SaveDefaultPagingSettings();
                }

                if (!this.actualBehaviorSaved)
                {
                    this.SaveDefaultBehaviorSettings();
                }

                // Applies the posted mode and reloads it. If SaveDefaultSettingsData already did
                // so, this repeats the same assignment.
                component.SelectedPresentationMode = (PresentationMode)container.ContentViewPresentationModes.FindControl(container.SelectedModeIdField.Value);
                component.LoadPresentationMode();
            }
        }

        /// <summary>
        /// Handles the event handling for sub-controls
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        /// <returns>True if child event handled, False if not.</returns>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            // Child setting controls bubble their changes up to here. Each recognized args type
            // goes to its Save method, and returning true stops further bubbling; any other event
            // returns false and keeps going up.
            if (args is BaseSettingEventArgs)
            {
                SaveSettingsData(((BaseSettingEventArgs)args).BaseSettingValue);
                return true;
            }
            if (args is PagingSettingEventArgs)
            {
                SavePagingSettings((PagingSettingEventArgs)args);
                return true;
            }
            if (args is BehaviorSettingEventArgs)
            {
                SaveBehaviorSettings((BehaviorSettingEventArgs)args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles the Changed event of the ParentSelectorControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ParentSelectorControl_Changed(object sender, EventArgs e)
        {
            // The selector's Guid array is turned into a comma-delimited list. A non-empty list
            // adds a ParentID In filter; an empty one removes that filter and sets ParentIDs to an
            // empty array.
            ContentFilterBuilder builder = new ContentFilterBuilder(this.component);
            string addedParentFilter = builder.GenerateCommaDelimitedString<Guid>(((WebUITypeEditor<Guid[]>)this.container.ParentSelectorControl).Value);
            if (!string.IsNullOrEmpty(addedParentFilter))
            {
                builder.AddFilter(new ContentFilterStatement("ParentID", addedParentFilter, ContentFilter.Condition.In, ContentFilter.JoinType.And));
            }
            else
            {
                builder.RemoveFilter(new ContentFilterStatement("ParentID", addedParentFilter, ContentFilter.Condition.In, ContentFilter.JoinType.And));
                this.component.ParentIDs = new Guid[0];
            }
        }

        /// <summary>
        /// Handles the Changed event of the CategorySelectorControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void CategorySelectorControl_Changed(object sender, EventArgs e)
        {
            ContentFilterBuilder builder = new ContentFilterBuilder(this.component);
            string addedCategoryFilter = builder.GenerateCommaDelimitedString<string>(this.container.CategorySelectorControl.SelectedValues);
            ContentFilterStatement contentFilter = new ContentFilterStatement("Category", addedCategoryFilter, ContentFilter.Condition.In, ContentFilter.JoinType.And);

            // SelectAllItems removes the Category filter and empties SelectedCategories. Otherwise
            // a non-empty selection adds the In filter, and an empty selection leaves the filters
            // unchanged.
            if (this.container.CategorySelectorControl.SelectAllItems)
            {
                builder.RemoveFilter(contentFilter);
                this.component.SelectedCategories = new string[0];
            }
            else
            {
                if (!string.IsNullOrEmpty(addedCategoryFilter))
                {
                    builder.AddFilter(contentFilter);
                }
            }
        }

        #region Properties
        [WebSysTemplate("", "ContentViewDesigner_Desc", "/Generic_Content", false, "2009-01-31")]
        public virtual string DesignerTemplatePath
        {
            get
            {
                return designerTemplatePath;
            }
            set
            {
                designerTemplatePath = value;
            }
        }
        public virtual string DesignerTemplateName
        {
            get
            {
                return ContentViewDesignerTemplateName;
            }
        }
        public virtual ITemplate DesignerTemplate
        {
            get
            {
                // Built on first access from the path, the name, the designer type and
                // providerName. InitializeComponent sets providerName just before it calls this
                // getter.
                if( designerTemplate == null )
                {
                    designerTemplate = ControlUtils.GetTemplate(DesignerTemplatePath, DesignerTemplateName, GetType(), GetType(), GetType(), providerName);
                }
                return designerTemplate;
            }
            set
            {
                designerTemplate = value;
            }
        }

		/// <summary>
		/// Both tag overrides write nothing, so the designer renders its children without a
		/// wrapping element.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
		}

        /// <summary>
        /// Gets or sets the item container.
        /// </summary>
        /// <value>The item container.</value>
        protected ContentViewDesignerBaseContainer ItemContainer
        {
            get
            {
                return this.container;
            }
            set
            {
                this.container = value;
            }
        }

        /// <summary>
        /// Gets or sets the component.
        /// </summary>
        /// <value>The component.</value>
        protected ContentView Component
        {
            get
            {
                return this.component;
            }
            set
            {
                this.component = value;
            }
        }

        /// <summary>
        /// Gets or sets the manager.
        /// </summary>
        /// <value>The manager.</value>
        protected ContentManager Manager
        {
            get
            {
                return this.manager;
            }
            set
            {
                this.manager = value;
            }
        }

        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        protected string ProviderNameImpl
        {
            get
            {
                // Falls back to the default provider when the control's ProviderName is null or
                // empty.
                if (string.IsNullOrEmpty(this.component.ProviderName))
                {
                    return ContentManager.DefaultProviderName;
                }
                else
                {
                    return this.component.ProviderName;
                }
            }
        }
        #endregion
        
        #region Classes
        /// <summary>
        /// Wraps the instantiated designer template and finds its named child controls on demand.
        /// </summary>
        protected class ContentViewDesignerBaseContainer : GenericContainer
        {
            private bool optionalControlsLoaded;
            private PresentationModes contentViewPresentationModes;
            private System.Web.UI.WebControls.HiddenField selectedModeIdField;
            private System.Web.UI.WebControls.HiddenField selectedModeClientIdField;
            private System.Web.UI.WebControls.HiddenField designerIsDirty;
            private ParentSelector parentSelector;
            private CategorySelector categorySelector;
            #region Properties

            public PresentationModes ContentViewPresentationModes
            {
                get
                {
                    // The named parts are each looked up once and cached; the hidden fields below
                    // follow the same pattern.
                    if (contentViewPresentationModes == null)
                    {
                        contentViewPresentationModes = GetControl<PresentationModes>("presentationModes", true);
                    }
                    return contentViewPresentationModes;
                }
            }

            public System.Web.UI.WebControls.HiddenField SelectedModeIdField
            {
                get
                {
                    if (selectedModeIdField == null)
                    {
                        selectedModeIdField = GetControl<System.Web.UI.WebControls.HiddenField>("selectedModeIdField", true);
                    }
                    return selectedModeIdField;
                }
            }

            public System.Web.UI.WebControls.HiddenField SelectedModeClientIdField
            {
                get
                {
                    if (selectedModeClientIdField == null)
                    {
                        selectedModeClientIdField = GetControl<System.Web.UI.WebControls.HiddenField>("selectedModeClientIdField", true);
                    }
                    return selectedModeClientIdField;
                }
            }

            public System.Web.UI.WebControls.HiddenField DesignerIsDirty
            {
                get
                {
                    if (designerIsDirty == null)
                    {
                        designerIsDirty = GetControl<System.Web.UI.WebControls.HiddenField>("designerIsDirty", true);
                    }
                    return designerIsDirty;
                }
            }

            /// <summary>
            /// Gets the parent selector control
            /// </summary>
            /// <value>The parent selector control.</value>
            public ParentSelector ParentSelectorControl
            {
                get
                {
                    // Not cached: each access searches the tree depth first, and the result may be
                    // null, which SetParentSelector and SetCategorySelector check.
                    return GetControl<ParentSelector>(TraverseMethod.DepthFirst);
                }
            }

            public CategorySelector CategorySelectorControl
            {
                get
                {
                    return GetControl<CategorySelector>(TraverseMethod.DepthFirst);
                }
            }
            #endregion
            
            private void LoadOptionalControls()
            {
                if (!optionalControlsLoaded)
                {
                    parentSelector = GetControl<ParentSelector>();
                    categorySelector = GetControl<CategorySelector>();
                    optionalControlsLoaded = true;
                }
            }

            /// <summary>
            /// Finds a custom selector by its ID.
            /// </summary>
            /// <param name="id">The identifier.</param>
            /// <returns></returns>
            public T FindCustomSelector<T>(string id) where T : Control
            {
                return GetControl<T>(id, false);
            }
        }
        #endregion
    }
}
