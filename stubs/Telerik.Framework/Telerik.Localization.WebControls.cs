// Stand-in for the host: Telerik.Localization.WebControls.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Localization.WebControls
{
    /// <summary>
    /// Shows the site's cultures as links and lets the editor switch the culture being edited. The
    /// link of the current culture has the CSS class "current"; the cultures named in
    /// <see cref="SelectedLanguages"/> (those the item exists in) have the class "selected".
    /// A click sets <see cref="LocalizationManager.CurrentCulture"/>.
    /// </summary>
    public class LanguageBar : CompositeControl
    {
        /// <summary>The names of the cultures to mark as selected.</summary>
        public string[] SelectedLanguages
        {
            get { return (string[])ViewState["SelectedLanguages"] ?? new string[0]; }
            set { ViewState["SelectedLanguages"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            int index = 0;
            foreach (CultureInfo culture in LocalizationManager.Cultures)
            {
                LinkButton link = new LinkButton();
                link.ID = "language" + index++;
                link.Text = culture.NativeName;
                link.ToolTip = culture.Name;
                link.CommandArgument = culture.Name;
                link.CausesValidation = false;
                link.Command += new CommandEventHandler(Language_Command);
                Controls.Add(link);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            EnsureChildControls();
            string[] selected = SelectedLanguages;
            foreach (Control control in Controls)
            {
                LinkButton link = control as LinkButton;
                if (link == null)
                {
                    continue;
                }
                string name = link.CommandArgument;
                string cssClass = Array.IndexOf(selected, name) >= 0 ? "selected" : string.Empty;
                if (string.Equals(name, CultureInfo.CurrentUICulture.Name, StringComparison.OrdinalIgnoreCase))
                {
                    cssClass = (cssClass + " current").Trim();
                }
                link.CssClass = cssClass;
            }
            base.OnPreRender(e);
        }

        private void Language_Command(object sender, CommandEventArgs e)
        {
            LocalizationManager.CurrentCulture = CultureInfo.GetCultureInfo((string)e.CommandArgument);
        }
    }
}
