/*
 * Builds a design-time composite control that lays out two groups of settings, detail and master,
 * inside one Panel, with each group framed by an optional header and footer template. Markup fills
 * the templates and the two BaseSetting lists as inner properties. CreateChildControls
 * instantiates each supplied template into its own private ControlContainer and adds everything to
 * the panel in a fixed order. The PagingSetting and BehaviorSetting properties force that build
 * first. They then search only the four template containers for a single instance of each type, so
 * those controls must sit in a header or footer template rather than in the settings lists.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

using Telerik.Cms.Engine.WebControls.Design.Settings;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Design
{
    /// <summary>
    /// A container for all different presentation mode settings for blog post lists, a summary section and a details section.
    /// </summary>
    [ParseChildren(true)]
    public class PresentationModeSettings : CompositeControl
    {
        #region Constructors

        #endregion

        #region Public Properties

        /// <summary>
        /// Calls EnsureChildControls because the template containers it searches exist only after
        /// CreateChildControls. Returns null when no template holds a PagingSetting and throws when
        /// more than one does.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
		public PagingSetting PagingSetting
		{
			get
			{
				EnsureChildControls();
                return this.GetPagingSetting();
			}
		}

		/// <summary>
		/// Same rules as PagingSetting: null when no template holds a BehaviorSetting, an exception
		/// when two or more do.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public BehaviorSetting BehaviorSetting
		{
			get
			{
				EnsureChildControls();
                return this.GetBehaviorSetting();
			}
		}

        /// <summary>
        /// Lazily creates an empty list, so CreateChildControls can enumerate it even when the
        /// markup declares no detail settings.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<BaseSetting> DetailSettings
        {
            get
            {
                if (this.detailSettings == null)
                    this.detailSettings = new List<BaseSetting>();

                return this.detailSettings;
            }
            set
            {
                this.detailSettings = value;
            } 
        }

        /// <summary>
        /// Like DetailSettings, the getter never returns null.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<BaseSetting> MasterSettings
        {
            get
            {
                if (this.masterSettings == null)
                    this.masterSettings = new List<BaseSetting>();

                return this.masterSettings;
            }
            set
            {
                if (this.masterSettings == null)
                    this.masterSettings = value;
            }
        }

        /// <summary>
        /// The four templates are read only in CreateChildControls, so a template assigned after
        /// the child controls are built is not shown until they are built again.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate DetailHeaderTemplate
        {
            get
            {
                return this.detailHeaderTemplate;
            }
            set
            {
                this.detailHeaderTemplate = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate DetailFooterTemplate
        {
            get
            {
                return this.detailFooterTemplate;
            }
            set
            {
                this.detailFooterTemplate = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate MasterHeaderTemplate
        {
            get
            {
                return this.masterHeaderTemplate;
            }
            set
            {
                this.masterHeaderTemplate = value;
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ITemplate MasterFooterTemplate
        {
            get
            {
                return this.masterFooterTemplate;
            }
            set
            {
                this.masterFooterTemplate = value;
            }
        }

        /// <summary>
        /// Gets the container <see cref="System.Web.UI.Control"/> that corresponds to the sections corresponding to details: header, footer and all settings.
        /// </summary>
        [Browsable(false)]
        public Control Container
        {
            // Forces child creation; a value assigned through the setter before that is replaced,
            // because CreateChildControls always assigns a new Panel.
            get
            {
                this.EnsureChildControls();
                return this.container;
            }
            set
            {
                this.container = value;
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Children enter the panel in this order: detail header, each detail setting, detail
        /// footer, master header, each master setting, master footer. For example, with only a
        /// master header template and two detail settings, the panel gets setting1, setting2, then
        /// the master header container.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.container = new Panel();

            if (this.DetailHeaderTemplate != null)
            {
                // Each template is instantiated into a ControlContainer whose owner is a fresh
                // Control kept in a field. The container, not the owner, is what gets added to the
                // panel and later searched.
                this.detailHeader = new Control();
                this.detailHeaderContainer = new ControlContainer(this.detailHeader);
                this.DetailHeaderTemplate.InstantiateIn(this.detailHeaderContainer);
            }

            if (this.DetailFooterTemplate != null)
            {
                this.detailFooter = new Control();
                this.detailFooterContainer = new ControlContainer(this.detailFooter);
                this.DetailFooterTemplate.InstantiateIn(this.detailFooterContainer);
            }

            if (this.MasterHeaderTemplate != null)
            {
                this.masterHeader = new Control();
                this.masterHeaderContainer = new ControlContainer(this.masterHeader);
                this.MasterHeaderTemplate.InstantiateIn(this.masterHeaderContainer);
            }

            if (this.MasterFooterTemplate != null)
            {
                this.masterFooter = new Control();
                this.masterFooterContainer = new ControlContainer(this.masterFooter);
                this.MasterFooterTemplate.InstantiateIn(this.masterFooterContainer);
            }

            // Containers stay null for templates that were not supplied, so these checks skip
            // them.
            if (this.detailHeaderContainer != null)
                this.container.Controls.Add(this.detailHeaderContainer);

            foreach (BaseSetting setting in this.DetailSettings)
                this.container.Controls.Add(setting);

            if (this.detailFooterContainer != null)
                this.container.Controls.Add(this.detailFooterContainer);

            if (this.masterHeaderContainer != null)
                this.container.Controls.Add(this.masterHeaderContainer);

            foreach (BaseSetting setting in this.MasterSettings)
                this.container.Controls.Add(setting);

            if (this.masterFooterContainer != null)
                this.container.Controls.Add(this.masterFooterContainer);

            // The panel is this control's only direct child.
            this.Controls.Add(this.container);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Collects the PagingSetting found in each of the four template containers, skipping
        /// containers that were never created. Zero matches gives null and one gives that control.
        /// Two or more, for example one in the detail header and one in the master footer, throw.
        /// </summary>
        private Settings.PagingSetting GetPagingSetting()
        {
            List<Settings.PagingSetting> settings = new List<Settings.PagingSetting>();

            if (this.detailHeaderContainer != null && this.detailHeaderContainer.PagingSettingControl != null)
                settings.Add(this.detailHeaderContainer.PagingSettingControl);

            if (this.detailFooterContainer != null && this.detailFooterContainer.PagingSettingControl != null)
                settings.Add(this.detailFooterContainer.PagingSettingControl);

            if (this.masterHeaderContainer != null && this.masterHeaderContainer.PagingSettingControl != null)
                settings.Add(this.masterHeaderContainer.PagingSettingControl);

            if (this.masterFooterContainer != null && this.masterFooterContainer.PagingSettingControl != null)
                settings.Add(this.masterFooterContainer.PagingSettingControl);

            if (settings.Count > 1)
                throw new Exception("Only one PagingSetting control is allowed inside of a PresentationModeSettings control.");

            if (settings.Count == 1)
                return settings[0];

            return null;
        }

        /// <summary>
        /// Same search as GetPagingSetting but for BehaviorSetting; the DetailSettings and
        /// MasterSettings lists are not searched.
        /// </summary>
        private Settings.BehaviorSetting GetBehaviorSetting()
        {
            List<Settings.BehaviorSetting> settings = new List<Settings.BehaviorSetting>();

            if (this.detailHeaderContainer != null && this.detailHeaderContainer.BehaviorSettingControl != null)
                settings.Add(this.detailHeaderContainer.BehaviorSettingControl);

            if (this.detailFooterContainer != null && this.detailFooterContainer.BehaviorSettingControl != null)
                settings.Add(this.detailFooterContainer.BehaviorSettingControl);

            if (this.masterHeaderContainer != null && this.masterHeaderContainer.BehaviorSettingControl != null)
                settings.Add(this.masterHeaderContainer.BehaviorSettingControl);

            if (this.masterFooterContainer != null && this.masterFooterContainer.BehaviorSettingControl != null)
                settings.Add(this.masterFooterContainer.BehaviorSettingControl);

            if (settings.Count > 1)
                throw new Exception("Only one BehaviorSetting control is allowed inside of a PresentationModeSettings control.");

            if (settings.Count == 1)
                return settings[0];

            return null;
        }

        #endregion

        #region Private fields and constants

        /// <summary>
        /// Template host that looks up a PagingSetting and a BehaviorSetting among its contents and
        /// caches a found control. A null result is not cached, so the lookup repeats on each
        /// access until something is found.
        /// </summary>
        private class ControlContainer : GenericContainer<Control>
        {
            private PagingSetting pagingSettingControl;
            private BehaviorSetting behaviorSettingControl;

            public ControlContainer(Control owner): base(owner)
            {
            }

            public PagingSetting PagingSettingControl
            {
                get
                {
                    if (this.pagingSettingControl == null)
                        this.pagingSettingControl = this.FindOptionalControl<PagingSetting>();

                    return this.pagingSettingControl;
                }
            }

            public BehaviorSetting BehaviorSettingControl
            {
                get
                {
                    if (this.behaviorSettingControl == null)
                        this.behaviorSettingControl = this.FindOptionalControl<BehaviorSetting>();

                    return this.behaviorSettingControl;
                }
            }
        }
        
        private Control detailHeader;
        private Control detailFooter;
        private Control masterHeader;
        private Control masterFooter;

        /// <summary>
        /// Null until CreateChildControls, and set only for templates that were supplied;
        /// GetPagingSetting and GetBehaviorSetting rely on that null.
        /// </summary>
        private ControlContainer detailHeaderContainer;
        private ControlContainer detailFooterContainer;
        private ControlContainer masterHeaderContainer;
        private ControlContainer masterFooterContainer;
        
        private Control container;

        private List<BaseSetting> detailSettings;
        private List<BaseSetting> masterSettings;
        
        private ITemplate detailHeaderTemplate;
        private ITemplate detailFooterTemplate;

        private ITemplate masterHeaderTemplate;
        private ITemplate masterFooterTemplate;

        #endregion
    }
}
