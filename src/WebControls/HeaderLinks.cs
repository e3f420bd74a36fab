/*
 * Moves the link elements from its layout template into the page head and renders nothing itself.
 * After the base class builds the template, InitializeControls looks up a PlaceHolder with the ID
 * headerPlaceHolder, resolves each HtmlLink's href against this control and adds the link to
 * Page.Header. The obsolete Template property reads and writes LayoutTemplate, and
 * LayoutTemplateName names the embedded default template.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Cms.Engine;
using Telerik.Cms.Web;
using Telerik.Cms.Web.UI;
using Telerik.Workflow;
using Telerik.Security;
using Telerik.Web;
using Telerik.Framework.Web.Design;
using Telerik.Cms.Engine.WebControls.Design;

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// A control that can be used to display a <see cref="HeaderLinks"/> list.
    /// </summary>
	[ToolboxData("<{0}:HeaderLinks runat=\"server\"></{0}:HeaderLinks>")]
    public class HeaderLinks : SimpleControl
    {
        #region Private Members

        /// <summary>
        /// Embedded resource name of the default layout template, given to WebSysTemplate and
        /// returned by LayoutTemplateName.
        /// </summary>
        private const string HeaderLinksTemplateName = "Telerik.Cms.Engine.Resources.ControlTemplates.Frontend.HeaderLinks.ascx";
        private ITemplate template;

        #endregion

        #region Properties

		/// <summary>
		/// Gets or sets the template used to render the header links.
		/// </summary>
		[DefaultValue(null)]
        [TemplateContainer(typeof(HeaderLinks), BindingDirection.TwoWay)]
        [Obsolete("This property is obsolete. Please use base.LayoutTemplate property instead.")]
        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public virtual ITemplate Template
        {
            get
            {
                // Reads and writes the same template as LayoutTemplate.
                return this.LayoutTemplate;
            }
            set
            {
                this.LayoutTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets the template path.
        /// </summary>
        /// <value>The template path.</value>
        [Obsolete("This property is obsolete. Please use LayoutTemplatePath property instead.")]
        public virtual string TemplatePath
        {
            get
            {
                // Falls back to a fixed path when nothing was stored in view state.
                object headerTemplatePath = this.ViewState["HeaderTemplatePath"];
                if (headerTemplatePath != null)
                    return (string)headerTemplatePath;
                else
                    return "~/Sitefinity/ControlTemplates/Generic_Content/HeaderLinks.ascx";
            }
            set
            {
                this.ViewState["HeaderTemplatePath"] = value;
            }
        }

        /// <summary>
        /// A System.String that represents the path to the "normal" layout template file.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [WebSysTemplate(HeaderLinksTemplateName, "HeaderLinks_Template_Desc", "/Generic_Content/", true, "2008-01-19")]
        [Themeable(false)]
        public override string LayoutTemplatePath
        {
            get
            {
                return base.LayoutTemplatePath;
            }
            set
            {
                base.LayoutTemplatePath = value;
            }
        }

        public override string LayoutTemplateName
        {
            get { return HeaderLinksTemplateName; }
        }

        protected virtual PlaceHolder HeaderPlaceHolder
        {
            get
            {
                // Looked up by ID in the template container; the result may be null, and
                // InitializeControls checks for that.
                return this.Container.GetControl<PlaceHolder>("headerPlaceHolder", false);
            }
        }

        #endregion

        #region Control Logic

        protected override void InitializeControls(Control controlContainer)
        {
            base.InitializeControls(controlContainer);

            // In design mode or without a page the links stay where they are, but the control is
            // still hidden below.
            if (!this.DesignMode && this.Page != null)
            {
                PlaceHolder headerPlaceHolder = this.HeaderPlaceHolder;
                if (headerPlaceHolder != null)
                {
                    // Adding a link to the header takes it out of this collection, so the loop
                    // walks a copy of it.
                    foreach (Control control in new System.Collections.ArrayList(headerPlaceHolder.Controls))
                    {

                        HtmlLink link = control as HtmlLink;
                        if (link != null)
                        {
                            if (!String.IsNullOrEmpty(link.Href))
                            {
                                // The href is resolved while the link still belongs to this
                                // control, so an ~/ path becomes a path the browser can use from
                                // the head.
                                link.Href = this.ResolveUrl(link.Href);                                
                            }
                            // Controls other than HtmlLink stay in the placeholder and are hidden
                            // along with this control.
                            this.Page.Header.Controls.Add(link);
                        }
                    }
                }
            }
            // Hiding the control keeps it from rendering, so its only output is the links moved
            // into the head.
            this.Visible = false;
        }

        #endregion

        #region Nested classes

        [Obsolete("This class is obsolete. Please do not use it anymore.")]
        public class DefaultTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
                // Instantiating this template always throws.
                throw new System.NotImplementedException("Default template not supported.");
            }
        }

        internal class HtmlLinkAttributes
        {
            public const string SRC = "src";
            public const string HREF = "href";
        }

        #endregion
    }
}
