// Stand-in for the host: the base of the site's editable pages, and the page editor's plain
// stand-in. Each request applies the properties that the page store keeps for the page's controls.
// A signed-in user edits a control on the page itself: "?cmsEdit=<control ID>" puts in its place
// the designer that its ControlDesignerAttribute names, "&cmsProperty=<name>" instead the editor
// of that property (its WebEditorAttribute, or the editor type in "&cmsEditor=<type name>"), with
// Save and Cancel; "?cmsEdit=" alone lists what the page offers to edit. Save stores the
// properties that the designer or editor changed (and those marked CmsPersistable) and shows the
// page again.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Web.UI;
using Telerik.Framework.Web.Design;

namespace Telerik.Cms.Web
{
    /// <summary>A page whose controls the page editor can change.</summary>
    public class CmsPage : Page
    {
        private const string EditKey = "cmsEdit";
        private const string PropertyKey = "cmsProperty";
        private const string EditorKey = "cmsEditor";

        private Control edited;
        private Dictionary<string, string> baseline;
        private ControlDesigner designer;
        private bool finished;

        private string PendingKey
        {
            get { return "cmsEdit:" + AppRelativeVirtualPath + ":" + edited.ID; }
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // Mono checks event validation when a control raises its change event, after a
            // designer may have rebuilt the control (its repeaters bind again on postback data),
            // where .NET checks it when the control loads its posted value: the editor turns it off.
            if (Request.QueryString[EditKey] != null)
                EnableEventValidation = false;
        }

        protected override void OnInitComplete(EventArgs e)
        {
            base.OnInitComplete(e);
            foreach (StoredControl stored in PageStore.GetControls(AppRelativeVirtualPath))
            {
                Control control = FindControl(stored.ID);
                if (control != null)
                    ControlProperties.Apply(control, stored.Properties);
            }

            string editId = Request.QueryString[EditKey];
            if (editId == null)
                return;
            if (!Request.IsAuthenticated)
            {
                Response.Redirect(FormsAuthentication.LoginUrl + "?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl), true);
                return;
            }
            // The module's controls read this to show what an editor sees (staged versions).
            Context.Items["cmspagemode"] = "edit";
            if (editId.Length == 0)
            {
                ListEditableControls();
                return;
            }
            edited = FindControl(editId);
            if (edited == null)
                throw new HttpException(404, "The page has no control " + editId + ".");

            // What the control is now (markup and store) is what the editor's changes are told from;
            // the changes of the previous requests of this editing are applied again.
            baseline = ControlProperties.Read(edited);
            if (!IsPostBack)
                Session.Remove(PendingKey);
            else if (Session[PendingKey] != null)
                ControlProperties.Apply(edited, (Dictionary<string, string>)Session[PendingKey]);

            Panel panel = new Panel();
            panel.ID = "cmsEditor";
            panel.CssClass = "sf_pageEditor";
            edited.Parent.Controls.AddAt(edited.Parent.Controls.IndexOf(edited) + 1, panel);
            edited.Visible = false;

            string propertyName = Request.QueryString[PropertyKey];
            if (string.IsNullOrEmpty(propertyName))
                CreateDesigner(panel);
            else
                CreateEditor(panel, propertyName);
        }

        private void CreateDesigner(Control panel)
        {
            ControlDesignerAttribute attribute = (ControlDesignerAttribute)TypeDescriptor.GetAttributes(edited)[typeof(ControlDesignerAttribute)];
            if (attribute == null)
                throw new HttpException(404, "The control " + edited.ID + " has no designer.");
            designer = (ControlDesigner)Activator.CreateInstance(Telerik.Utilities.TypeResolutionService.ResolveType(attribute.DesignerTypeName, true));
            designer.ID = "designer";
            designer.DesignedControl = edited;
            // Settings of the designer from the site: application settings "<designer type>.<property>".
            string prefix = designer.GetType().FullName + ".";
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                if (!key.StartsWith(prefix, StringComparison.Ordinal))
                    continue;
                PropertyDescriptor property = TypeDescriptor.GetProperties(designer).Find(key.Substring(prefix.Length), false);
                if (property != null)
                    property.SetValue(designer, property.Converter.ConvertFromInvariantString(ConfigurationManager.AppSettings[key]));
            }
            panel.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(designer.Title) + "</h2>"));
            panel.Controls.Add(designer);

            Button save = new Button();
            save.ID = "cmsSave";
            save.Text = "Save";
            save.Click += new EventHandler(Save_Click);
            LinkButton cancel = new LinkButton();
            cancel.ID = "cmsCancel";
            cancel.Text = "Cancel";
            cancel.CausesValidation = false;
            cancel.Click += new EventHandler(Cancel_Click);
            panel.Controls.Add(new LiteralControl("<p class=\"sf_buttons\">"));
            panel.Controls.Add(save);
            panel.Controls.Add(new LiteralControl(" "));
            panel.Controls.Add(cancel);
            panel.Controls.Add(new LiteralControl("</p>"));
        }

        private void CreateEditor(Control panel, string propertyName)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(edited).Find(propertyName, false);
            if (property == null)
                throw new HttpException(404, "The control " + edited.ID + " has no property " + propertyName + ".");
            string editorType = Request.QueryString[EditorKey];
            if (string.IsNullOrEmpty(editorType))
            {
                WebEditorAttribute attribute = (WebEditorAttribute)property.Attributes[typeof(WebEditorAttribute)];
                if (attribute == null)
                    throw new HttpException(404, "The property " + propertyName + " has no editor.");
                editorType = attribute.EditorTypeName;
            }
            PropertyEditorDialog dialog = new PropertyEditorDialog();
            dialog.ID = "propertyEditor";
            dialog.TypeContainer = edited;
            dialog.PropertyChanged += delegate(object sender, PropertyValueChangedEventArgs e)
            {
                object value = e.PropertyValue;
                if (value != null && !property.PropertyType.IsInstanceOfType(value))
                    value = property.Converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
                property.SetValue(edited, value);
                Store();
            };
            dialog.Canceled += new EventHandler<EventArgs>(Cancel_Click);
            panel.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(edited.ID + ": " + propertyName) + "</h2>"));
            panel.Controls.Add(dialog);
            if (!IsPostBack)
                dialog.Show(propertyName, editorType, property.GetValue(edited), edited);
        }

        /// <summary>Links to the designers and property editors of the page's controls.</summary>
        private void ListEditableControls()
        {
            Panel panel = new Panel();
            panel.CssClass = "sf_pageEditor";
            panel.Controls.Add(new LiteralControl("<ul>"));
            AddEditableControls(this, panel);
            panel.Controls.Add(new LiteralControl("</ul>"));
            Control form = (Control)Form ?? this;
            form.Controls.AddAt(0, panel);
        }

        private void AddEditableControls(Control parent, Control panel)
        {
            foreach (Control control in parent.Controls)
            {
                if (!string.IsNullOrEmpty(control.ID))
                {
                    if (TypeDescriptor.GetAttributes(control)[typeof(ControlDesignerAttribute)] != null)
                        AddLink(panel, control.ID, null);
                    foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control))
                        if (property.Attributes[typeof(WebEditorAttribute)] != null)
                            AddLink(panel, control.ID, property.Name);
                }
                // The children of a control with a template of its own are its own.
                if (control.HasControls() && !(control is INamingContainer))
                    AddEditableControls(control, panel);
            }
        }

        private void AddLink(Control panel, string id, string propertyName)
        {
            string url = PageUrl() + (PageUrl().IndexOf('?') < 0 ? "?" : "&") + EditKey + "=" + HttpUtility.UrlEncode(id)
                + (propertyName == null ? string.Empty : "&" + PropertyKey + "=" + HttpUtility.UrlEncode(propertyName));
            string text = propertyName == null ? id : id + ": " + propertyName;
            panel.Controls.Add(new LiteralControl("<li><a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + HttpUtility.HtmlEncode(text) + "</a></li>"));
        }

        private void Save_Click(object sender, EventArgs e)
        {
            designer.OnSaving();
            Store();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Session.Remove(PendingKey);
            ShowPage();
        }

        /// <summary>Stores what changed on the control since the editing began, and shows the page.</summary>
        private void Store()
        {
            Dictionary<string, string> current = ReadEdited();
            Dictionary<string, string> changed = ControlProperties.Changed(baseline, current);
            foreach (KeyValuePair<string, string> pair in ControlProperties.Persistable(edited, current))
                changed[pair.Key] = pair.Value;
            // A type compiled by the site (App_Code) is named without its assembly, whose name changes.
            Type type = edited.GetType();
            string assembly = type.Assembly.GetName().Name;
            PageStore.SaveControl(AppRelativeVirtualPath, edited.ID, assembly.StartsWith("App_", StringComparison.Ordinal) ? type.FullName : type.FullName + ", " + assembly, changed);
            Session.Remove(PendingKey);
            ShowPage();
        }

        private void ShowPage()
        {
            finished = true;
            Response.Redirect(PageUrl(), false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>The URL of this request without the editor's keys.</summary>
        private string PageUrl()
        {
            string url = Request.RawUrl;
            int queryStart = url.IndexOf('?');
            System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(queryStart < 0 ? string.Empty : url.Substring(queryStart + 1));
            query.Remove(EditKey);
            query.Remove(PropertyKey);
            query.Remove(EditorKey);
            string rest = query.ToString();
            return (queryStart < 0 ? url : url.Substring(0, queryStart)) + (rest.Length == 0 ? string.Empty : "?" + rest);
        }

        /// <summary>
        /// The designer builds its controls before the page loads (on a postback it has built them
        /// with its state), as it does where it is placed: built later, during the page's
        /// PreRender, its controls would catch up with the page before it has set them up.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            // Reading a composite control's Controls builds them.
            if (designer != null)
                designer.Controls.ToString();
        }

        /// <summary>Keeps what the designer has changed so far for the next request of the editing.</summary>
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            if (designer != null && !finished)
                Session[PendingKey] = ControlProperties.Changed(baseline, ReadEdited());
        }

        /// <summary>The properties of the edited control, which is hidden while its designer shows.</summary>
        private Dictionary<string, string> ReadEdited()
        {
            edited.Visible = true;
            Dictionary<string, string> current = ControlProperties.Read(edited);
            edited.Visible = false;
            return current;
        }
    }
}
