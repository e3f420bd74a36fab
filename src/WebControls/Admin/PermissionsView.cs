namespace Telerik.Cms.Engine.WebControls.Admin
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Telerik.Cms.Engine;
	using Telerik.Cms.Engine.Resources;
	using Telerik.Cms.Engine.Security;
	using Telerik.Cms.Web.UI;
	using Telerik.Framework.Web;
	using Telerik.Personalization;
	using Telerik.Security.Permissions;
	using Telerik.Utilities;
	using Telerik.Security.WebControls;

	/// <summary>
	/// Represents a control that is used displays permissions for the current module
	/// </summary>
	public class PermissionsView<THost> : ViewModeControl<THost>
		where THost : Control, IGenericContentHost
	{
        #region Constants

        private const string PermissionsViewTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.PermissionsView.ascx";
        private const string PermissionsViewWithWorkflowTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Backend.PermissionsViewWorkflow.ascx";

        #endregion

        #region Private fields

        private string layoutTemplatePath;
        private string message;
        private MessageMode messageMode;

        #endregion

		#region Protected members

		#region Properties

		/// <summary>
		/// Gets the name of the template that will be used to display this control
		/// </summary>
		protected override string LayoutTemplateName
        {
            // return the resource template name with workflow panel when workflow is enabled
            get 
            {
                // The template depends on the host provider's workflow setting, so each provider
                // may get a different layout.
                if (Host.Manager.Provider.AllowWorkflow)
                {
                    return PermissionsViewWithWorkflowTemplateName;
                }
                return PermissionsViewTemplateName;
            }
        }

		/// <summary>
		/// Gets or sets a value indicating the path of the layout template
		/// </summary>
		[WebSysTemplate(PermissionsViewTemplateName, "PermissionsView_Template_Desc", "/Generic_Content/", false, "2008-11-27")]
		public override string LayoutTemplatePath
		{
			get
			{
				return this.layoutTemplatePath;
			}
			set
			{
				this.layoutTemplatePath = value;
			}
		}

		/// <summary>
		/// Gets the permission set.
		/// </summary>
		/// <value>The permission set.</value>
		protected PermissionSet PermSet
		{
			get
			{
				// The permission set control is required in the template; the true flag makes its
				// absence fail instead of returning null.
				return Container.GetControl<PermissionSet>("PermissionSet1", true);
			}
		}

		/// <summary>
		/// Gets the message control.
		/// </summary>
		/// <value>The workflow message control.</value>
		protected MessageControl MessageControl
		{
			get
			{
				return Container.GetControl<MessageControl>("message", true);
			}
		}

		/// <summary>
		/// Gets the section showing a FAQ.
		/// </summary>
		/// <value>The FAQ section.</value>
		protected HtmlGenericControl FaqSection
		{
			get
			{
				// The FAQ and work area sections are optional, so callers must check for null.
				return Container.GetControl<HtmlGenericControl>("divFaq", false);
			}
		}

		/// <summary>
		/// Gets the WorkArea section.
		/// </summary>
		/// <value>The area next to the FAQ section.</value>
		protected HtmlGenericControl WorkAreaSection
		{
			get
			{
				return Container.GetControl<HtmlGenericControl>("divWorkArea", false);
			}
		}

        /// <summary>
		/// Gets the additional key used to cache the layout template.
		/// </summary>
		/// <value>The additional template key.</value>
        protected override string AdditionalTemplateKey
        {
            get
            {
                // The provider name is part of the cache key because the chosen template differs
                // per provider.
                return Host.Manager.Provider.Name;
            }
        }

		#endregion

		#region Methods

		/// <summary>
		/// Initializes the controls that are a part of this container.
		/// </summary>
		/// <param name="viewContainer">The control container.</param>
		protected override void InitializeControls(Control viewContainer)
		{
			// ChangePermissions is requested here only to decide below whether the editor is
			// enabled.
			GlobalPermission permission = GetPermission(CrudRights.ChangePermissions);

			// The handler re-checks rights on save, so a disabled editor is not the only guard.
			PermSet.Updating += new System.ComponentModel.CancelEventHandler(PermSet_Updating);

			if (FaqSection != null)
			{
				bool showFaq = PersonalizationManager.DefaultInstance.GetGlobalValue<bool>("showFaq", true);
				FaqSection.Visible = showFaq;
				if (!showFaq)
				{
					// if the FAQ section is hidden AND localization is disabled, we need to check if there is nothing in the WorkArea next to it and apply additional CSS classes to show the area correctly
					string classValue;
					// The extra class is added only when localization is off and the work area
					// exists; the Contains check stops it being appended twice on repeated
					// initialization.
					if (!this.Host.Manager.Provider.AllowLocalization && WorkAreaSection != null)
					{
						classValue = WorkAreaSection.Attributes["class"];
						if (String.IsNullOrEmpty(classValue))
						{
							classValue = String.Empty;
						}
						if (!classValue.Contains("noInfoColumn"))
						{
							classValue += " noInfoColumn";
						}
						WorkAreaSection.Attributes["class"] = classValue;
					}
				}
			}

			// The editor shows the module's global permissions, and stays read-only for users who
			// may not change them.
			PermSet.Item = GetPermissions();
			// disable the permission set control if the user has no right to change permissions
			PermSet.Enabled = permission.CheckDemand();
		}

		/// <summary>
		/// Raises the <see cref="E:PreRender"/> event.
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnPreRender(EventArgs e)
		{
			// The message is set during PermSet_Updating and written in PreRender so it reflects a
			// save made earlier in the same request.
			if (!String.IsNullOrEmpty(message) && Container != null)
			{
				MessageControl.Message = message;
				MessageControl.Mode = messageMode;
			}
			base.OnPreRender(e);
		}

		/// <summary>
		/// Gets the correct permission set supported by the module.
		/// </summary>
		protected virtual GlobalPermissions GetPermissions()
		{
			return Host.Manager.Permissions;
		}

		/// <summary>
		/// Gets the current permission.
		/// </summary>
		protected virtual GlobalPermission GetPermission()
		{
			return Host.Manager.GetPermission();
		}

		///<summary>
		///Gets the current permission.
		///</summary>
		///<param name="requestRights">The request rights.</param>
		protected virtual GlobalPermission GetPermission(Int32 requestRights)
        {
			return Host.Manager.GetPermission(requestRights);
		}

		///<summary>
		///Gets the current permission.
		///</summary>
		///<param name="contentOwnerId">The content owner id.</param>
		protected virtual GlobalPermission GetPermission(Guid contentOwnerId)
        {
			return Host.Manager.GetPermission(contentOwnerId);
		}

		///<summary>
		///Gets the current permission.
		///</summary>
		///<param name="contentOwnerId">The content owner id.</param>
		///<param name="requestRights">The request rights.</param>
		protected virtual GlobalPermission GetPermission(Guid contentOwnerId, Int32 requestRights)
        {
			return Host.Manager.GetPermission(contentOwnerId, requestRights);
		}

		///<summary>
		///Gets the current permission.
		///</summary>
		///<param name="contentOwner">The content entity.</param>
		protected virtual GlobalPermission GetPermission(IContent contentOwner)
        {
			return Host.Manager.GetPermission(contentOwner);
		}

		/// <summary>
		/// Gets the current permission.
		/// </summary>
		/// <param name="contentOwner">The content entity.</param>
		/// <param name="requestRights">The request rights.</param>
		protected virtual GlobalPermission GetPermission(IContent contentOwner, Int32 requestRights)
		{
			return Host.Manager.GetPermission(contentOwner, requestRights);
		}

		/// <summary>
		/// Handles the Updating event of the PermSet control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected void PermSet_Updating(object sender, CancelEventArgs e)
        {
            // Demand fails the update when the user lacks ChangePermissions on the edited set; the
            // success message is set only after it passes.
            GlobalPermission permission = new GlobalPermission((GlobalPermissions)PermSet.Item, CrudRights.ChangePermissions);
            permission.Demand();
            message = Messages.PermissionsChanged_Message;
        }

		#endregion

		#endregion
	}
}
