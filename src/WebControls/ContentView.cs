using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telerik.Cms.Engine.Design;
using Telerik.Cms.Engine.WebControls.Categories;
using Telerik.Cms.Engine.WebControls.Design;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// Shows content items on a page: a list of items (master) or a single item (detail).
    /// </summary>
    public class ContentView : ContentBasic, ICategorizedControl
    {
        /// <summary>
        /// How the control chooses between the list and the single item.
        /// </summary>
        public enum BehaviorModes
        {
            /// <summary>The item named in the query string is shown on this page, else the list.</summary>
            Auto,
            /// <summary>Only the list is shown; its items link to the page at SingleItemUrl.</summary>
            Master
        }

        private PresentationMode selectedPresentationMode;
        private List<BaseSettingValue> masterSettings;
        private List<BaseSettingValue> detailSettings;

        public virtual string[] SelectedCategories
        {
            get { return (string[])this.ViewState["SelectedCategories"]; }
            set { this.ViewState["SelectedCategories"] = value; }
        }

        public virtual BehaviorModes BehaviorMode
        {
            get
            {
                object value = this.ViewState["BehaviorMode"];
                return value == null ? BehaviorModes.Auto : (BehaviorModes)value;
            }
            set { this.ViewState["BehaviorMode"] = value; }
        }

        /// <summary>
        /// The page that shows a single item when the behavior mode is Master.
        /// </summary>
        public virtual string SingleItemUrl
        {
            get { return (string)this.ViewState["SingleItemUrl"] ?? string.Empty; }
            set { this.ViewState["SingleItemUrl"] = value; }
        }

        /// <summary>
        /// The presentation mode chosen in the designer: its master and detail templates.
        /// </summary>
        [Browsable(false)]
        public virtual PresentationMode SelectedPresentationMode
        {
            get { return this.selectedPresentationMode; }
            set { this.selectedPresentationMode = value; }
        }

        /// <summary>
        /// The settings applied to the controls of the list template.
        /// </summary>
        [TypeConverter(typeof(SettingsListConverter))]
        public virtual List<BaseSettingValue> MasterSettings
        {
            get
            {
                if (this.masterSettings == null)
                    this.masterSettings = new List<BaseSettingValue>();
                return this.masterSettings;
            }
            set { this.masterSettings = value; }
        }

        /// <summary>
        /// The settings applied to the controls of the single item template.
        /// </summary>
        [TypeConverter(typeof(SettingsListConverter))]
        public virtual List<BaseSettingValue> DetailSettings
        {
            get
            {
                if (this.detailSettings == null)
                    this.detailSettings = new List<BaseSettingValue>();
                return this.detailSettings;
            }
            set { this.detailSettings = value; }
        }

        /// <summary>
        /// Takes the templates of the selected presentation mode.
        /// </summary>
        public virtual void LoadPresentationMode()
        {
            PresentationMode mode = this.SelectedPresentationMode;
            if (mode == null)
                return;
            this.ViewState["MasterTemplatePath"] = mode.MasterTemplatePath;
            this.ViewState["MasterTemplateName"] = mode.MasterTemplateName;
            this.ViewState["DetailTemplatePath"] = mode.DetailTemplatePath;
            this.ViewState["DetailTemplateName"] = mode.DetailTemplateName;
            this.ChildControlsCreated = false;
        }
    }
}
