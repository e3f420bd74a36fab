// Stand-in for the host: Telerik.Cms.Web.UI, the base controls of the CMS (containers of templates,
// templated controls, views chosen by the query string, messages).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>The order in which a container's controls are searched.</summary>
    public enum TraverseMethod
    {
        DepthFirst,
        BreadthFirst
    }

    /// <summary>
    /// The control into which a template is instantiated; finds the template's controls by their IDs.
    /// </summary>
    public class GenericContainer : Control, INamingContainer
    {
        public event CommandEventHandler Command;

        /// <summary>The control with the ID, of type T; a required one that is missing throws.</summary>
        public T GetControl<T>(string id, bool required)
        {
            return GetControl<T>(id, required, TraverseMethod.DepthFirst);
        }

        public T GetControl<T>(string id)
        {
            return GetControl<T>(id, true);
        }

        /// <summary>The first control of type T, or default(T).</summary>
        public T GetControl<T>()
        {
            return GetControl<T>(TraverseMethod.DepthFirst);
        }

        public T GetControl<T>(TraverseMethod method)
        {
            return (T)Find(null, typeof(T), method);
        }

        /// <summary>The first control of type T; throws when there is none.</summary>
        public T FindRequiredControl<T>() where T : Control
        {
            T found = GetControl<T>();
            if (found == null)
                throw new InvalidOperationException("The template must contain a control of type " + typeof(T).Name + ".");
            return found;
        }

        public T FindOptionalControl<T>() where T : Control
        {
            return GetControl<T>();
        }

        public T GetControl<T>(string id, bool required, TraverseMethod method)
        {
            object found = Find(id, typeof(T), method);
            if (found == null && required)
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "The template of {0} must contain a control of type {1} with the ID \"{2}\".",
                    NamingContainer == null ? ID : NamingContainer.GetType().Name, typeof(T).Name, id));
            return (T)found;
        }

        public T FindRequiredControl<T>(string id) where T : Control
        {
            return GetControl<T>(id, true);
        }

        public T FindOptionalControl<T>(string id) where T : Control
        {
            return GetControl<T>(id, false);
        }

        public Control FindControl(Type type, string id, bool required)
        {
            Control found = (Control)Find(id, type, TraverseMethod.DepthFirst);
            if (found == null && required)
                throw new InvalidOperationException("The template must contain a control of type " + type.Name + " with the ID \"" + id + "\".");
            return found;
        }

        private object Find(string id, Type type, TraverseMethod method)
        {
            EnsureChildControls();
            // A template file instantiated here is a user control; under Mono it builds its
            // controls only when it joins the page, so it is built now, as the host finds them.
            foreach (Control child in Controls)
            {
                UserControl template = child as UserControl;
                if (template != null)
                    template.InitializeAsUserControl(Page);
            }
            if (method == TraverseMethod.DepthFirst)
                return FindDepthFirst(this, id, type);
            Queue<Control> queue = new Queue<Control>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                Control current = queue.Dequeue();
                foreach (Control child in current.Controls)
                {
                    if ((id == null || child.ID == id) && type.IsInstanceOfType(child))
                        return child;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        private static object FindDepthFirst(Control parent, string id, Type type)
        {
            foreach (Control child in parent.Controls)
            {
                if ((id == null || child.ID == id) && type.IsInstanceOfType(child))
                    return child;
                object found = FindDepthFirst(child, id, type);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Under Mono the page gives each control the control state saved at the same position
        /// in the order of registration. When the container is dropped (its owner shows another
        /// template), its controls leave that order before the page saves its state, so that the
        /// next request finds the state of each control at its place.
        /// </summary>
        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            Page page = Page;
            if (page == null)
                return;
            List<Control> registered = new List<Control>();
            CollectControlStates(page, this, registered);
            if (registered.Count > 0)
                page.PreRenderComplete += delegate { UnregisterDropped(page, registered); };
        }

        private static void CollectControlStates(Page page, Control parent, List<Control> registered)
        {
            if (!parent.HasControls())
                return;
            foreach (Control child in parent.Controls)
            {
                if (page.RequiresControlState(child))
                    registered.Add(child);
                CollectControlStates(page, child, registered);
            }
        }

        private static void UnregisterDropped(Page page, List<Control> controls)
        {
            foreach (Control control in controls)
            {
                Control ancestor = control;
                while (ancestor != null && ancestor != page)
                    ancestor = ancestor.Parent;
                if (ancestor == null)
                    page.UnregisterRequiresControlState(control);
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command == null)
                return false;
            OnCommand(source, command);
            return true;
        }

        /// <summary>Raises <see cref="Command"/> and passes the command on to the parents.</summary>
        protected virtual void OnCommand(object sender, CommandEventArgs e)
        {
            if (Command != null)
                Command(sender, e);
            RaiseBubbleEvent(sender, e);
        }
    }

    /// <summary>A container that knows the control whose template it holds.</summary>
    public class GenericContainer<TOwner> : GenericContainer where TOwner : Control
    {
        private readonly TOwner owner;

        public GenericContainer(TOwner owner)
        {
            this.owner = owner;
        }

        public TOwner Owner
        {
            get { return owner; }
        }
    }

    /// <summary>
    /// Finds templates: a template file when a path is given, else the template embedded in an assembly.
    /// </summary>
    public static class ControlUtils
    {
        /// <summary>
        /// The template at the virtual path when one is given, else the embedded resource of the
        /// assembly of <paramref name="assemblyInfo"/>.
        /// </summary>
        public static ITemplate GetTemplate(string templatePath, string resourceName, Type assemblyInfo, Type frontEndType, Type backEndType, string additionalKey)
        {
            if (!string.IsNullOrEmpty(templatePath))
                return LoadTemplate(templatePath);
            if (string.IsNullOrEmpty(resourceName))
                return null;
            return LoadTemplate(EmbeddedTemplates.GetVirtualPath(assemblyInfo.Assembly, resourceName));
        }

        /// <summary>The template at the virtual path when one is given, else a new <typeparamref name="TDefault"/>.</summary>
        public static ITemplate GetTemplate<TDefault>(string templatePath) where TDefault : ITemplate, new()
        {
            if (!string.IsNullOrEmpty(templatePath))
                return LoadTemplate(templatePath);
            return new TDefault();
        }

        /// <summary>Makes the container, with the template in it, the only child of the owner.</summary>
        internal static GenericContainer AddLayout(Control owner, GenericContainer container, ITemplate template)
        {
            owner.Controls.Clear();
            container.ID = "ctl";
            if (template != null)
                template.InstantiateIn(container);
            // A template loaded from a file builds its controls only when it is initialized: build
            // them now, so that they are found also when the owner is not on the page yet.
            Page page = owner.Page ?? (HttpContext.Current == null ? null : HttpContext.Current.Handler as Page);
            foreach (Control child in container.Controls)
            {
                UserControl loaded = child as UserControl;
                if (loaded != null)
                    loaded.InitializeAsUserControl(page);
            }
            owner.Controls.Add(container);
            return container;
        }

        private static ITemplate LoadTemplate(string virtualPath)
        {
            EmbeddedTemplates.Register();
            return new Page().LoadTemplate(virtualPath);
        }
    }

    /// <summary>
    /// A control whose layout comes from a template: the file at <see cref="LayoutTemplatePath"/>, the
    /// inline <see cref="LayoutTemplate"/>, or the template embedded under <see cref="LayoutTemplateName"/>.
    /// </summary>
    public abstract class SimpleControl : CompositeControl
    {
        private GenericContainer container;
        private ITemplate layoutTemplate;

        [Browsable(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GenericContainer))]
        public virtual ITemplate LayoutTemplate
        {
            get
            {
                if (layoutTemplate == null)
                    layoutTemplate = ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, GetType(), GetType(), GetType(), AdditionalTemplateKey);
                return layoutTemplate;
            }
            set { layoutTemplate = value; }
        }

        public virtual string LayoutTemplatePath
        {
            get { return (string)ViewState["LayoutTemplatePath"]; }
            set { ViewState["LayoutTemplatePath"] = value; }
        }

        /// <summary>The name of the embedded template.</summary>
        public virtual string LayoutTemplateName
        {
            get { return null; }
        }

        /// <summary>A key that tells apart templates of the same control used with different data.</summary>
        protected virtual string AdditionalTemplateKey
        {
            get { return null; }
        }

        protected GenericContainer Container
        {
            get
            {
                EnsureChildControls();
                return container;
            }
        }

        protected virtual GenericContainer CreateContainer()
        {
            return new GenericContainer();
        }

        protected override void CreateChildControls()
        {
            container = ControlUtils.AddLayout(this, CreateContainer(), LayoutTemplate);
            InitializeControls(container);
        }

        /// <summary>Sets up the controls of the template once it is instantiated.</summary>
        protected virtual void InitializeControls(Control controlContainer)
        {
        }
    }

    /// <summary>The kinds of message a <see cref="MessageControl"/> shows.</summary>
    public enum MessageMode
    {
        Standard,
        Information,
        Exclamation,
        Error,
        Info = Information,
        Alert = Exclamation
    }

    /// <summary>Shows a message to the user.</summary>
    public class MessageControl : WebControl
    {
        /// <summary>The session key of a message that a view leaves for the next page it opens.</summary>
        public const string PendingMessageKey = "MessageControl.PendingMessage";

        public MessageControl()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string Message
        {
            get { return (string)ViewState["Message"]; }
            set { ViewState["Message"] = value; }
        }

        public MessageMode Mode
        {
            get { object o = ViewState["Mode"]; return o == null ? MessageMode.Standard : (MessageMode)o; }
            set { ViewState["Mode"] = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            HttpContext context = HttpContext.Current;
            // A page that redirects leaves the message to the page it opens.
            if (string.IsNullOrEmpty(Message) && context != null && context.Session != null && context.Session[PendingMessageKey] != null
                && string.IsNullOrEmpty(context.Response.RedirectLocation))
            {
                Message = (string)context.Session[PendingMessageKey];
                context.Session.Remove(PendingMessageKey);
            }
            if (string.IsNullOrEmpty(Message))
                return;
            CssClass = "sf_message sf_" + Mode.ToString().ToLowerInvariant();
            base.Render(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(Message);
        }
    }

    /// <summary>Writes a date in a format.</summary>
    public class DateTimeLiteral : Literal
    {
        public DateTime Date
        {
            get { object o = ViewState["Date"]; return o == null ? DateTime.MinValue : (DateTime)o; }
            set { ViewState["Date"] = value; }
        }

        public string DateFormatString
        {
            get { return (string)ViewState["DateFormatString"] ?? "g"; }
            set { ViewState["DateFormatString"] = value; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(Date.ToString(DateFormatString, CultureInfo.CurrentCulture)));
        }
    }

    /// <summary>A text and value pair that a selector offers.</summary>
    public class SelectorValueItem
    {
        public SelectorValueItem()
        {
        }

        public SelectorValueItem(string text, string value)
        {
            this.Text = text;
            this.Value = value;
        }

        public string Text { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A page of rows and the count of all rows, for a grid bound in the browser.</summary>
    public class GridBindingData
    {
        public GridBindingData()
        {
        }

        public GridBindingData(System.Collections.IEnumerable data, int count)
        {
            this.Data = data;
            this.Count = count;
        }

        public System.Collections.IEnumerable Data { get; set; }
        public int Count { get; set; }
    }

    public delegate void PropertyValueChangedEventHandler(object source, PropertyValueChangedEventArgs e);

    /// <summary>The new value of a property that an editor dialog changed.</summary>
    public class PropertyValueChangedEventArgs : EventArgs
    {
        public PropertyValueChangedEventArgs(string propertyName, object propertyValue)
        {
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }

        public string PropertyName { get; private set; }
        public object PropertyValue { get; private set; }
    }

    /// <summary>
    /// A dialog that opens a property's editor (a WebUITypeEditor named by its type name) for a
    /// property of <see cref="TypeContainer"/>, with Save and Cancel. The value is reported by
    /// <see cref="PropertyChanged"/>: at once when an editor that selects by itself
    /// (AutoSelect) reports a value, else on Save: the last value the editor reported, or its
    /// Value when it reported none and that differs from the value it opened with. The editor's
    /// dependent properties (and the provider that it reports with a value) are set on
    /// TypeContainer.
    /// </summary>
    public class PropertyEditorDialog : CompositeControl, Telerik.Framework.Web.IWebUITypeEditorHost
    {
        private Telerik.Framework.Web.IWebUITypeEditor editor;
        private bool opening;
        private object openingValue;

        public event PropertyValueChangedEventHandler PropertyChanged;
        public event EventHandler<EventArgs> Canceled;
        public event EventHandler<System.ComponentModel.CancelEventArgs> Saving;

        public Control TypeContainer { get; set; }

        /// <summary>True while the dialog shows an editor.</summary>
        private bool IsShown
        {
            get { return ViewState["PropertyName"] != null; }
        }

        private string PropertyName
        {
            get { return (string)ViewState["PropertyName"]; }
        }

        private string EditorTypeName
        {
            get { return (string)ViewState["EditorTypeName"]; }
        }

        public void Show(string propertyName, string editorTypeName, object value, object owner)
        {
            ViewState.Clear();
            ViewState["PropertyName"] = propertyName;
            ViewState["EditorTypeName"] = editorTypeName;
            this.opening = true;
            this.openingValue = value;
            ChildControlsCreated = false;
        }

        public void Hide()
        {
            ViewState.Clear();
            editor = null;
            ChildControlsCreated = false;
        }

        /// <summary>
        /// A search of its owner's template may have built the dialog's controls before its state
        /// was loaded: a shown dialog builds them again, with its editor.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            if (IsShown && editor == null)
                ChildControlsCreated = false;
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            editor = null;
            if (!IsShown)
                return;
            Type type = Telerik.Utilities.TypeResolutionService.ResolveType(EditorTypeName);
            if (type == null)
            {
                Controls.Add(new LiteralControl("<p class=\"sf_message\">The editor " + HttpUtility.HtmlEncode(EditorTypeName) + " is not available.</p>"));
            }
            else
            {
                editor = (Telerik.Framework.Web.IWebUITypeEditor)Activator.CreateInstance(type);
                Control editorControl = (Control)editor;
                editorControl.ID = "editor";
                editor.TypeContainer = TypeContainer;
                editor.HostControl = this;
                editor.ValueChanged += new EventHandler<Telerik.Framework.Web.ValueChangedEventArgs>(Editor_ValueChanged);
                Controls.Add(editorControl);
                if (opening)
                {
                    editor.Value = openingValue;
                    // The value is read once the editor has built its controls (reading Controls
                    // builds them): an editor may read its value from them.
                    editorControl.Controls.ToString();
                    ViewState["OpenedWith"] = ValueText(editor.Value);
                    opening = false;
                }
            }
            Button save = new Button();
            save.ID = "save";
            save.Text = "Save";
            save.Click += new EventHandler(Save_Click);
            save.Visible = editor != null;
            LinkButton cancel = new LinkButton();
            cancel.ID = "cancel";
            cancel.Text = "Cancel";
            cancel.CausesValidation = false;
            cancel.Click += new EventHandler(Cancel_Click);
            Controls.Add(new LiteralControl("<p class=\"sf_buttons\">"));
            Controls.Add(save);
            Controls.Add(new LiteralControl(" "));
            Controls.Add(cancel);
            Controls.Add(new LiteralControl("</p>"));
        }

        private void Editor_ValueChanged(object sender, Telerik.Framework.Web.ValueChangedEventArgs e)
        {
            ViewState["Reported"] = true;
            ViewState["ReportedValue"] = e.Value;
            if (e.ProviderName != null)
                ViewState["ReportedProvider"] = e.ProviderName;
            if (editor.AutoSelect)
                Report(e.Value);
        }

        private void Save_Click(object sender, EventArgs e)
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
            if (Saving != null)
                Saving(this, args);
            if (args.Cancel)
                return;
            if (ViewState["Reported"] != null)
            {
                Report(ViewState["ReportedValue"]);
                return;
            }
            object value = editor.Value;
            if (ValueText(value) != (string)ViewState["OpenedWith"])
                Report(value);
            else
                Hide();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            Hide();
            if (Canceled != null)
                Canceled(this, EventArgs.Empty);
        }

        private void Report(object value)
        {
            Telerik.Framework.Web.IControlPropertyEditor dependent = editor as Telerik.Framework.Web.IControlPropertyEditor;
            if (dependent != null && dependent.DependentProperties != null)
                foreach (KeyValuePair<string, object> pair in dependent.DependentProperties)
                    SetOnContainer(pair.Key, pair.Value);
            if (ViewState["ReportedProvider"] != null)
                SetOnContainer("ProviderName", ViewState["ReportedProvider"]);
            string name = PropertyName;
            Hide();
            OnPropertyChanged(new PropertyValueChangedEventArgs(name, value));
        }

        private void SetOnContainer(string name, object value)
        {
            if (TypeContainer == null)
                return;
            System.ComponentModel.PropertyDescriptor property = System.ComponentModel.TypeDescriptor.GetProperties(TypeContainer).Find(name, false);
            if (property != null && !property.IsReadOnly)
                property.SetValue(TypeContainer, value);
        }

        /// <summary>The value as text, an array as its items' texts.</summary>
        private static string ValueText(object value)
        {
            System.Collections.IEnumerable items = value as System.Collections.IEnumerable;
            if (items == null || value is string)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            List<string> texts = new List<string>();
            foreach (object item in items)
                texts.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
            return string.Join(",", texts.ToArray());
        }

        protected virtual void OnPropertyChanged(PropertyValueChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    /// <summary>Shows the properties of a control for editing.</summary>
    public class PropertyView : CompositeControl
    {
        public Control DesignedControl { get; set; }
        public string PropertyPath { get; set; }
    }

    /// <summary>
    /// A list of check boxes whose items come from the GetItems method of a web service class
    /// (called on the server); the checked values are <see cref="SelectedValues"/>.
    /// </summary>
    public abstract class ValueSelector<T> : CompositeControl
    {
        private CheckBox selectAll;
        private CheckBoxList items;

        public event EventHandler Changed;

        public virtual string WebServicePath { get; set; }
        public virtual string SelectorTarget { get; set; }
        public virtual Type WebServiceType { get; set; }

        public string ProviderName
        {
            get { return (string)ViewState["ProviderName"]; }
            set { ViewState["ProviderName"] = value; }
        }

        public IList<T> SelectedValues
        {
            get
            {
                object o = ViewState["SelectedValues"];
                return o == null ? new List<T>() : new List<T>((T[])o);
            }
            set
            {
                ViewState["SelectedValues"] = value == null ? new T[0] : new List<T>(value).ToArray();
                ChildControlsCreated = false;
            }
        }

        /// <summary>True when the user chose all items rather than some.</summary>
        public bool SelectAllItems
        {
            get { object o = ViewState["SelectAllItems"]; return o != null && (bool)o; }
            set { ViewState["SelectAllItems"] = value; }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            selectAll = new CheckBox();
            selectAll.ID = "selectAll";
            selectAll.Text = "All";
            selectAll.Checked = SelectAllItems;
            selectAll.AutoPostBack = true;
            selectAll.CheckedChanged += new EventHandler(Selection_Changed);
            Controls.Add(selectAll);
            items = new CheckBoxList();
            items.ID = "items";
            items.AutoPostBack = true;
            items.SelectedIndexChanged += new EventHandler(Selection_Changed);
            IList<T> selected = SelectedValues;
            foreach (SelectorValueItem item in GetItems())
            {
                ListItem listItem = new ListItem(item.Text, item.Value);
                listItem.Selected = selected.Contains((T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture));
                items.Items.Add(listItem);
            }
            Controls.Add(items);
        }

        private System.Collections.IEnumerable GetItems()
        {
            object service = Activator.CreateInstance(WebServiceType);
            return (System.Collections.IEnumerable)WebServiceType.GetMethod("GetItems").Invoke(service,
                new object[] { ProviderName, SelectorTarget, 0, 0, string.Empty });
        }

        private void Selection_Changed(object sender, EventArgs e)
        {
            List<T> values = new List<T>();
            foreach (ListItem item in items.Items)
                if (item.Selected)
                    values.Add((T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture));
            ViewState["SelectedValues"] = values.ToArray();
            SelectAllItems = selectAll.Checked;
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }

    /// <summary>Names the editor (by assembly-qualified type name) that the page editor opens for a property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WebEditorAttribute : Attribute
    {
        public WebEditorAttribute(string editorTypeName)
        {
            this.EditorTypeName = editorTypeName;
        }

        public string EditorTypeName { get; private set; }
    }

    /// <summary>An editor of a page URL: the pages of the site map to choose from.</summary>
    public class CmsUrlWebEditor : Telerik.Framework.Web.WebUITypeEditor<string>
    {
        private DropDownList pages;

        public override string Value
        {
            get
            {
                EnsureChildControls();
                return pages.SelectedValue;
            }
            set
            {
                EnsureChildControls();
                pages.ClearSelection();
                ListItem item = pages.Items.FindByValue(value ?? string.Empty);
                if (item != null)
                    item.Selected = true;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            pages = new DropDownList();
            pages.ID = "pages";
            pages.Items.Add(new ListItem("(none)", string.Empty));
            if (SiteMap.Provider != null && SiteMap.Provider.RootNode != null)
                AddPages(SiteMap.Provider.RootNode, string.Empty);
            Controls.Add(pages);
        }

        private void AddPages(SiteMapNode node, string indent)
        {
            if (!string.IsNullOrEmpty(node.Url))
                pages.Items.Add(new ListItem(indent + node.Title, "~" + node.Url.Substring(HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/').Length)));
            foreach (SiteMapNode child in node.ChildNodes)
                AddPages(child, indent + "- ");
        }
    }

    /// <summary>
    /// A selector of items by their ids: its template (at <see cref="TemplatePath"/>) holds a repeater
    /// of the items, each with a check box, bound through an ObjectDataSource whose object is
    /// <see cref="Manager"/>. The items checked on a postback become the value when the page loads.
    /// </summary>
    public abstract class BaseGuidSelector : Telerik.Framework.Web.WebUITypeEditor<Guid[]>
    {
        protected List<Guid> selectedIds = new List<Guid>();
        private SelectorContainer container;
        private bool postedSelectionRead;

        public virtual string TemplatePath { get; set; }

        /// <summary>The type of the manager that gives the items; its constructor takes the provider name.</summary>
        public string TypeName
        {
            get { return (string)ViewState["TypeName"]; }
            set { ViewState["TypeName"] = value; }
        }

        public string ProviderName
        {
            get { return (string)ViewState["ProviderName"]; }
            set { ViewState["ProviderName"] = value; }
        }

        /// <summary>The object whose methods the template's data source calls.</summary>
        public object Manager { get; set; }

        protected SelectorContainer Container
        {
            get
            {
                EnsureChildControls();
                return container;
            }
        }

        public override Guid[] Value
        {
            get { object o = ViewState["Value"]; return o == null ? new Guid[0] : (Guid[])o; }
            set { ViewState["Value"] = value; }
        }

        protected virtual Guid GetItemId(object item)
        {
            return (Guid)DataBinder.Eval(item, "ID");
        }

        protected override void CreateChildControls()
        {
            container = (SelectorContainer)ControlUtils.AddLayout(this, new SelectorContainer(),
                ControlUtils.GetTemplate(TemplatePath, null, GetType(), GetType(), GetType(), null));
            ObjectDataSource source = container.GetControl<ObjectDataSource>();
            if (source != null)
            {
                source.ObjectCreating += delegate(object sender, ObjectDataSourceEventArgs e) { e.ObjectInstance = Manager; };
                // Mono's repeater reaches the data source of its DataSourceID only from the page's
                // PreLoad on, so that binding earlier gives no items: the items are read here.
                if (container.RepeaterControl.DataSourceID == source.ID)
                {
                    container.RepeaterControl.DataSourceID = null;
                    container.RepeaterControl.DataSource = source.Select();
                }
            }
            container.RepeaterControl.ItemDataBound += new RepeaterItemEventHandler(Repeater_ItemDataBound);
        }

        /// <summary>The items are bound before they render, with the handlers of the derived selector.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Container.RepeaterControl.DataBind();
        }

        /// <summary>
        /// On a postback, the items whose check box (the first in the item) the user posted checked
        /// make up the selection.
        /// </summary>
        private void Repeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (Page == null || !Page.IsPostBack || e.Item.DataItem == null)
                return;
            postedSelectionRead = true;
            CheckBox check = FindCheckBox(e.Item);
            Guid id = GetItemId(e.Item.DataItem);
            if (check != null && Page.Request.Form[check.UniqueID] != null && !selectedIds.Contains(id))
                selectedIds.Add(id);
        }

        private static CheckBox FindCheckBox(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                CheckBox check = child as CheckBox ?? FindCheckBox(child);
                if (check != null)
                    return check;
            }
            return null;
        }

        /// <summary>The selection posted becomes the value when the page loads, before the change events.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (postedSelectionRead)
                Value = selectedIds.ToArray();
        }

        /// <summary>The container of the selector's template.</summary>
        public class SelectorContainer : GenericContainer
        {
            public Repeater RepeaterControl
            {
                get { return GetControl<Repeater>(); }
            }
        }
    }

    /// <summary>Non-generic part of <see cref="ViewModeControl{THost}"/>: the views and their routing.</summary>
    public abstract class ViewModeControlBase : CompositeControl
    {
        private const string ViewModeKeyPrefix = "View";
        private static readonly Dictionary<Type, List<ViewInfo>> viewsByHost = new Dictionary<Type, List<ViewInfo>>();
        private List<ViewInfo> views;
        private GenericContainer container;
        private Control currentView;
        private string title;

        protected internal sealed class ViewInfo
        {
            public Type Type;
            public string Name;
            public string TitleKey;
            public string DescriptionKey;
            public ResourceManager Resources;
        }

        /// <summary>The query string key that names the view shown by this control.</summary>
        public virtual string ViewModeKey
        {
            get
            {
                int depth = 0;
                for (Control parent = Parent; parent != null; parent = parent.Parent)
                    if (parent is ViewModeControlBase)
                        depth++;
                return depth == 0 ? ViewModeKeyPrefix : ViewModeKeyPrefix + depth.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The query string key of the item the views work on.</summary>
        public virtual string ParameterKey
        {
            get { return "Param"; }
        }

        /// <summary>The type of the view shown now.</summary>
        public virtual Type ViewModeType
        {
            get
            {
                ViewInfo info = CurrentViewInfo;
                return info == null ? null : info.Type;
            }
        }

        public virtual string Title
        {
            get { return title; }
            set { title = value; }
        }

        public virtual string LayoutTemplatePath
        {
            get { return (string)ViewState["LayoutTemplatePath"]; }
            set { ViewState["LayoutTemplatePath"] = value; }
        }

        protected virtual string LayoutTemplateName
        {
            get { return null; }
        }

        protected virtual string AdditionalTemplateKey
        {
            get { return null; }
        }

        /// <summary>The item id from the query string, or Guid.Empty.</summary>
        public virtual Guid DataItemId
        {
            get
            {
                string value = QueryString[ParameterKey];
                if (string.IsNullOrEmpty(value))
                    return Guid.Empty;
                try
                {
                    return new Guid(value);
                }
                catch (FormatException)
                {
                    return Guid.Empty;
                }
            }
        }

        protected GenericContainer Container
        {
            get
            {
                EnsureChildControls();
                return container;
            }
        }

        protected static System.Collections.Specialized.NameValueCollection QueryString
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? new System.Collections.Specialized.NameValueCollection() : context.Request.QueryString;
            }
        }

        /// <summary>Adds the views of this control; called once per instance.</summary>
        protected virtual void CreateViews()
        {
        }

        protected void AddView<TView>() where TView : Control
        {
            AddView<TView>(null, null, null, null, null);
        }

        protected void AddView<TView>(string iconUrl, string titleKey, string descriptionKey, string viewName, ResourceManager resources) where TView : Control
        {
            ViewInfo info = new ViewInfo();
            info.Type = typeof(TView);
            info.Name = string.IsNullOrEmpty(viewName) ? GetDefaultViewName(typeof(TView)) : viewName;
            info.TitleKey = titleKey;
            info.DescriptionKey = descriptionKey;
            info.Resources = resources;
            views.Add(info);
        }

        private static string GetDefaultViewName(Type type)
        {
            string name = type.Name;
            int tick = name.IndexOf('`');
            return tick < 0 ? name : name.Substring(0, tick);
        }

        protected internal IList<ViewInfo> Views
        {
            get
            {
                EnsureViews();
                return views;
            }
        }

        private void EnsureViews()
        {
            if (views != null)
                return;
            views = new List<ViewInfo>();
            CreateViews();
            lock (viewsByHost)
                viewsByHost[GetType()] = views;
        }

        protected internal ViewInfo CurrentViewInfo
        {
            get
            {
                IList<ViewInfo> list = Views;
                if (list.Count == 0)
                    return null;
                string name = QueryString[ViewModeKey];
                foreach (ViewInfo info in list)
                    if (string.Equals(info.Name, name, StringComparison.OrdinalIgnoreCase))
                        return info;
                return list[0];
            }
        }

        /// <summary>The title of a view, from its resources.</summary>
        protected internal static string GetViewTitle(ViewInfo info)
        {
            if (info.Resources != null && !string.IsNullOrEmpty(info.TitleKey))
                return info.Resources.GetString(info.TitleKey) ?? info.TitleKey;
            return info.TitleKey ?? info.Name;
        }

        protected internal static string GetViewDescription(ViewInfo info)
        {
            if (info.Resources != null && !string.IsNullOrEmpty(info.DescriptionKey))
                return info.Resources.GetString(info.DescriptionKey);
            return null;
        }

        /// <summary>The URL of this page with the host's view set to TView and the item parameter set.</summary>
        protected string CreateHostViewCommand<TView>()
        {
            return CreateHostViewCommand<TView>(null);
        }

        protected string CreateHostViewCommand<TView>(string parameter)
        {
            ViewModeControlBase host = HostControl;
            System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(QueryString.ToString());
            query[host.ViewModeKey] = host.GetViewName(typeof(TView));
            RemoveDeeperViewKeys(query, host.ViewModeKey);
            SetParameter(query, parameter);
            return BuildUrl(query);
        }

        /// <summary>
        /// The URL of the view reached from the root through the given types (the root's type first),
        /// with the item parameter set.
        /// </summary>
        protected string CreateRootViewCommand(params Type[] path)
        {
            return CreateRootViewCommand(null, path);
        }

        protected string CreateRootViewCommand(string parameter, params Type[] path)
        {
            System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(QueryString.ToString());
            for (int i = 1; i < path.Length; i++)
            {
                string key = i == 1 ? ViewModeKeyPrefix : ViewModeKeyPrefix + (i - 1).ToString(CultureInfo.InvariantCulture);
                RemoveDeeperViewKeys(query, key);
                List<ViewInfo> list;
                lock (viewsByHost)
                    viewsByHost.TryGetValue(path[i - 1], out list);
                string name = GetDefaultViewName(path[i]);
                if (list != null)
                    foreach (ViewInfo info in list)
                        if (info.Type == path[i])
                            name = info.Name;
                query[key] = name;
            }
            SetParameter(query, parameter);
            return BuildUrl(query);
        }

        /// <summary>Opens the host's view TView for the item or filter in the parameter.</summary>
        protected void NavigateHostCommand<TView>(string parameter)
        {
            NavigateHostCommand<TView>(parameter, null);
        }

        /// <summary>Opens the host's view TView; the message is shown there by its message control.</summary>
        protected void NavigateHostCommand<TView>(string parameter, string message)
        {
            HttpContext context = HttpContext.Current;
            if (!string.IsNullOrEmpty(message) && context.Session != null)
                context.Session[MessageControl.PendingMessageKey] = message;
            context.Response.Redirect(CreateHostViewCommand<TView>(parameter), false);
            context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>The parent item of the items the views work on, or Guid.Empty; the host's when not set.</summary>
        public virtual Guid ParentId
        {
            get
            {
                object value = ViewState["ParentId"];
                if (value != null)
                    return (Guid)value;
                ViewModeControlBase host = HostControl;
                return host == this ? Guid.Empty : host.ParentId;
            }
            set { ViewState["ParentId"] = value; }
        }

        /// <summary>Removes the view keys of the levels below the one of the key given: their views belong to another view.</summary>
        private static void RemoveDeeperViewKeys(System.Collections.Specialized.NameValueCollection query, string viewModeKey)
        {
            int depth = viewModeKey.Length == ViewModeKeyPrefix.Length ? 0 : int.Parse(viewModeKey.Substring(ViewModeKeyPrefix.Length), CultureInfo.InvariantCulture);
            foreach (string key in query.AllKeys)
            {
                int level;
                if (key != null && key.StartsWith(ViewModeKeyPrefix, StringComparison.Ordinal)
                    && int.TryParse(key.Substring(ViewModeKeyPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out level) && level > depth)
                    query.Remove(key);
            }
        }

        private void SetParameter(System.Collections.Specialized.NameValueCollection query, string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
                query.Remove(ParameterKey);
            else
                query[ParameterKey] = parameter;
        }

        private static string BuildUrl(System.Collections.Specialized.NameValueCollection query)
        {
            HttpContext context = HttpContext.Current;
            string path = context == null ? string.Empty : context.Request.Path;
            List<string> parts = new List<string>();
            foreach (string key in query.AllKeys)
            {
                if (key == null)
                    continue;
                string value = query[key];
                // "{#ID#}" marks where the browser puts an item's id: it stays as it is.
                parts.Add(HttpUtility.UrlEncode(key) + "=" + (value == "{#ID#}" ? value : HttpUtility.UrlEncode(value)));
            }
            return parts.Count == 0 ? path : path + "?" + string.Join("&", parts.ToArray());
        }

        /// <summary>The URL that opens one of this control's views.</summary>
        protected internal string CreateViewCommand(ViewInfo info)
        {
            System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(QueryString.ToString());
            query[ViewModeKey] = info.Name;
            RemoveDeeperViewKeys(query, ViewModeKey);
            SetParameter(query, null);
            return BuildUrl(query);
        }

        internal string GetViewName(Type viewType)
        {
            foreach (ViewInfo info in Views)
                if (info.Type == viewType)
                    return info.Name;
            return GetDefaultViewName(viewType);
        }

        /// <summary>The nearest view-mode control above this one, or this one at the root.</summary>
        internal ViewModeControlBase HostControl
        {
            get
            {
                for (Control parent = Parent; parent != null; parent = parent.Parent)
                {
                    ViewModeControlBase host = parent as ViewModeControlBase;
                    if (host != null)
                        return host;
                }
                return this;
            }
        }

        protected override void CreateChildControls()
        {
            container = ControlUtils.AddLayout(this, new GenericContainer(),
                ControlUtils.GetTemplate(LayoutTemplatePath, LayoutTemplateName, GetType(), GetType(), GetType(), AdditionalTemplateKey));
            ViewInfo info = CurrentViewInfo;
            if (info != null)
            {
                currentView = (Control)Activator.CreateInstance(info.Type);
                currentView.ID = "view";
                Control holder = container.FindControl("viewHolder");
                (holder ?? this).Controls.Add(currentView);
            }
            InitializeControls(container);
        }

        /// <summary>Sets up the controls of the layout template once it is instantiated.</summary>
        protected virtual void InitializeControls(Control viewContainer)
        {
        }
    }

    /// <summary>
    /// A view of a host control (<typeparamref name="THost"/>), that may show views of its own, chosen
    /// by its <see cref="ViewModeControlBase.ViewModeKey"/> in the query string.
    /// </summary>
    public abstract class ViewModeControl<THost> : ViewModeControlBase where THost : Control
    {
        /// <summary>The nearest control of type THost above this one, or this one when it is a THost.</summary>
        public THost Host
        {
            get
            {
                for (Control parent = Parent; parent != null; parent = parent.Parent)
                {
                    THost host = parent as THost;
                    if (host != null)
                        return host;
                }
                return this as THost;
            }
        }
    }
}
