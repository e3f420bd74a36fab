using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Framework.Web.Design;
using Telerik.Framework.Web;
using Telerik.Cms.Engine.WebControls.Design;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Engine.WebControls.Design
{
	/// <summary>
	/// One selectable presentation mode, rendered as an li with a radio button. ModeSettingsId
	/// names the settings control that the designer links to this mode.
	/// </summary>
	public class PresentationMode : CompositeControl
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="PresentationMode"/> class.
		/// </summary>
		public PresentationMode()
		{
		}

		/// <summary>
		/// Default template we assign to the control if none assigned.
		/// </summary>
		private class DefaultTemplate : ITemplate
		{
			/// <summary>
			/// When overridden in a derived class, defines the <see cref="T:System.Web.UI.Control"></see> object that child controls and templates belong to. These child controls are in turn defined within an inline template.
			/// </summary>
			/// <param name="container">The <see cref="T:System.Web.UI.Control"></see> object to contain the instances of controls from the inline template.</param>
			public void InstantiateIn(Control container)
			{
				// The fallback template supplies exactly the one radio button that
				// ContentViewModeContainer requires.
				RadioButton radioButton = new RadioButton();
				container.Controls.Add(radioButton);
			}
		}
		#endregion

		#region Fields
		private string modeTitle;
		private string modeSettingsId;
		private PresentationModeSettings modeSettingsControl;
		private ITemplate template;
		private ContentViewModeContainer container;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the mode title.
		/// </summary>
		/// <value>The mode title.</value>
		public string ModeTitle
		{
			get
			{
				return this.modeTitle;
			}
			set
			{
				this.modeTitle = value;
			}
		}

		/// <summary>
		/// Gets the ClientID of the radio button control.
		/// </summary>
		/// <value>The mode radio button id.</value>
		public string ModeRadioButtonId
		{
			get
			{
				// Before child controls are created there is no container, so an empty ID is
				// returned instead of throwing.
				if (container != null)
				{
					return container.ModeRadioButton.ClientID;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the mode settings id.
		/// </summary>
		/// <value>The mode settings id.</value>
		public string ModeSettingsId
		{
			get
			{
				return this.modeSettingsId;
			}
			set
			{
				this.modeSettingsId = value;
			}
		}

		/// <summary>
		/// Gets or sets the mode settings control.
		/// </summary>
		/// <value>The mode settings control.</value>
		[Browsable(false)]
		public PresentationModeSettings ModeSettingsControl
		{
			get
			{
				return this.modeSettingsControl;
			}
			set
			{
				this.modeSettingsControl = value;
			}
		}


		/// <summary>
		/// Gets or sets the template.
		/// </summary>
		/// <value>The template.</value>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate Template
		{
			get
			{
				if (this.template == null)
				{
					this.template = ControlUtils.GetTemplate<DefaultTemplate>(string.Empty);
				}
				return this.template;
			}
			set
			{
				this.template = value;
			}
		}

    
        private string masterTemplatePath;
        public string MasterTemplatePath
        {
            get { return this.masterTemplatePath; }
            set { this.masterTemplatePath = value; }
        }
        private string masterTemplateName;
        public string MasterTemplateName
        {
            get { return this.masterTemplateName; }
            set { this.masterTemplateName = value; }
        }
        private string detailTemplatePath;
        public string DetailTemplatePath
        {
            get { return this.detailTemplatePath; }
            set { this.detailTemplatePath = value; }
        }
        private string detailTemplateName;
        public string DetailTemplateName
        {
            get { return this.detailTemplateName; }
            set { this.detailTemplateName = value; }
        }

		/// <summary>
		/// Allows the user to set the links of the generated items to target either the "next" or the "previous" item in the list.
		/// </summary>
		public bool AllowLinksToPrevNextItem
		{
			get
			{
				object allowLinksToPrevNextItem = this.ViewState["AllowLinksToPrevNextItem"];
				if (allowLinksToPrevNextItem == null)
				{
					return false;
				}
				return (bool)allowLinksToPrevNextItem;
			}
			set
			{
				this.ViewState["AllowLinksToPrevNextItem"] = value;
			}
		}

		/// <summary>
		/// When used in conjunction with paging, this property indicates whether the pager will be rendered in a
		/// LinkButton instead of a simple hyperlink.
		/// </summary>
		public bool RenderPagerAsLink
		{
			get
			{
				// The view state key is used exactly as spelled here. Renaming it would lose
				// values already held under this key.
				object renderPagerAsLink = this.ViewState["RnderPagerAsLink"];

				return (renderPagerAsLink != null) && (bool)renderPagerAsLink;
			}
			set
			{
				this.ViewState["RnderPagerAsLink"] = value;
			}
		}

		public virtual string SelectedCssClass
		{
			get
			{
				object css = this.ViewState["SelectedCssClass"];

				if (css != null)
				{
					return (string)css;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				this.ViewState["SelectedCssClass"] = value;
			}
		}


		/// <summary>
		/// Gets the HTML text writer tag.
		/// </summary>
		/// <value></value>
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Li;
			}
		}
		#endregion

		#region Methods
        /// <summary>
		/// Creates the child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			//clear all previous controls (if any)
			this.Controls.Clear();

			// Controls are cleared first, so recreating the children never leaves a second
			// container or radio button behind.
			this.container = new ContentViewModeContainer(this);

			this.Template.InstantiateIn(this.container);
			this.container.ModeRadioButton.Text = this.ModeTitle;
			// Clicking the radio button passes the mode's ClientID and ID to the client-side mode
			// switcher.
			this.container.ModeRadioButton.InputAttributes["onclick"] = string.Format("ChangeMode('{0}','{1}');", this.ClientID, this.ID);

			this.Controls.Add(this.container);
		}
		#endregion

		#region Classes

		protected class ContentViewModeContainer : GenericContainer<PresentationMode>
		{
			#region Fields
			private RadioButton modeRadioButton;
			#endregion

			#region Constructors
			/// <summary>
			/// Initializes a new instance of the <see cref="ContentViewModeContainer"/> class.
			/// </summary>
			/// <param name="owner">The owner.</param>
			public ContentViewModeContainer(PresentationMode owner)
				: base(owner)
			{
			}
			#endregion

			#region Properties
			public RadioButton ModeRadioButton
			{
				get
				{
					if (modeRadioButton == null)
					{
						// The template must contain a RadioButton. FindRequiredControl is used so
						// that a missing button is not silently ignored.
						modeRadioButton = FindRequiredControl<RadioButton>();
					}
					return modeRadioButton;
				}
			}
			#endregion


		}
		#endregion
	}
}
