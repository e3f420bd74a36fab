// Stand-in for the host: Telerik.Cms.Web.UI.Backend, the control panel of a module with providers.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;

namespace Telerik.Cms.Web.UI.Backend
{
    /// <summary>
    /// The control panel of a module with several providers: a provider selector, the commands that
    /// open the panel's views, and the view chosen in the query string.
    /// </summary>
    public abstract class ProviderControlPanel<THost> : ViewModeControl<THost> where THost : Control
    {
        /// <summary>The query string key of the provider the panel works on.</summary>
        public const string ProviderKey = "DataProvider";

        private readonly bool autoGenerateViewCommands;

        protected ProviderControlPanel()
            : this(true)
        {
        }

        protected ProviderControlPanel(bool autoGenerateViewCommands)
        {
            this.autoGenerateViewCommands = autoGenerateViewCommands;
        }

        public virtual string ProviderSelectorPanelTitle
        {
            get { return (string)ViewState["ProviderSelectorPanelTitle"]; }
            set { ViewState["ProviderSelectorPanelTitle"] = value; }
        }

        /// <summary>The provider chosen in the query string when the user may use it, else the default.</summary>
        public virtual string ProviderName
        {
            get
            {
                string name = QueryString[ProviderKey];
                if (!string.IsNullOrEmpty(name) && Array.IndexOf(GetProviderNames(), name) >= 0)
                    return name;
                return GetDefaultProviderName();
            }
        }

        protected abstract string GetDefaultProviderName();

        protected abstract string[] GetProviderNames();

        /// <summary>Creates the panel's controls again, for example after the provider changed.</summary>
        public virtual void Refresh()
        {
            ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            // No provider is left when the user may view none of them: the panel shows nothing else.
            if (string.IsNullOrEmpty(ProviderName))
            {
                Controls.Clear();
                HtmlGenericControl denied = new HtmlGenericControl("p");
                denied.Attributes["class"] = "sf_denied";
                denied.InnerText = "You may not view the items of this module.";
                Controls.Add(denied);
                return;
            }
            base.CreateChildControls();
            HtmlGenericControl commands = new HtmlGenericControl("div");
            commands.Attributes["class"] = "sf_commands";
            string[] providers = GetProviderNames();
            if (providers.Length > 1)
            {
                HtmlGenericControl title = new HtmlGenericControl("h3");
                title.InnerText = ProviderSelectorPanelTitle;
                commands.Controls.Add(title);
                DropDownList selector = new DropDownList();
                selector.ID = "providerSelector";
                selector.AutoPostBack = true;
                foreach (string name in providers)
                    selector.Items.Add(name);
                selector.SelectedValue = ProviderName;
                selector.SelectedIndexChanged += new EventHandler(ProviderSelector_Changed);
                commands.Controls.Add(selector);
            }
            if (autoGenerateViewCommands)
            {
                HtmlGenericControl list = new HtmlGenericControl("ul");
                foreach (ViewInfo info in Views)
                {
                    HtmlGenericControl item = new HtmlGenericControl("li");
                    HyperLink link = new HyperLink();
                    link.Text = HttpUtility.HtmlEncode(GetViewTitle(info));
                    link.ToolTip = GetViewDescription(info);
                    link.NavigateUrl = CreateViewCommand(info);
                    if (info == CurrentViewInfo)
                        link.CssClass = "sel";
                    item.Controls.Add(link);
                    list.Controls.Add(item);
                }
                commands.Controls.Add(list);
            }
            Controls.AddAt(0, commands);
        }

        private void ProviderSelector_Changed(object sender, EventArgs e)
        {
            string url = Page.Request.Path + "?" + ProviderKey + "=" + HttpUtility.UrlEncode(((DropDownList)sender).SelectedValue);
            string module = QueryString["module"];
            if (!string.IsNullOrEmpty(module))
                url += "&module=" + HttpUtility.UrlEncode(module);
            Page.Response.Redirect(url, false);
        }
    }
}
