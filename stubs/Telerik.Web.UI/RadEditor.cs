// Stand-in for the host: Telerik.Web.UI HTML editor (RadEditor, its edit modes, tools and modules).
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Telerik.Web.UI
{
    /// <summary>
    /// The ways a <see cref="RadEditor"/> may show its content.
    /// </summary>
    [Flags]
    public enum EditModes
    {
        Design = 1,
        Html = 2,
        Preview = 4,
        All = Design | Html | Preview
    }

    /// <summary>
    /// An HTML editor reduced to its plain form: a text area holding the HTML content, posted back
    /// and kept in view state, raising TextChanged when the posted content differs. When its edit
    /// modes allow neither Design nor Html editing (or it is disabled) it shows the content as
    /// HTML instead and ignores posted values. Its tool groups and modules are configuration (a
    /// name and an enabled flag each) that pages and dialogs read and change; the plain text area
    /// has no toolbar that draws them.
    /// </summary>
    [ValidationProperty("Content")]
    [ParseChildren(true), PersistChildren(false)]
    public class RadEditor : WebControl, IPostBackDataHandler, IEditableTextControl
    {
        private static readonly object EventTextChanged = new object();

        private readonly Collection<EditorToolGroup> tools = new Collection<EditorToolGroup>();
        private readonly Collection<EditorModule> modules = new Collection<EditorModule>();

        public RadEditor()
        {
            // The posted value is HTML, so request validation must not reject it. The property is
            // set through reflection because some runtimes' System.Web (Mono's) lack it; there the
            // page or configuration decides on request validation.
            PropertyInfo validateRequestMode = typeof(Control).GetProperty("ValidateRequestMode");
            if (validateRequestMode != null)
            {
                validateRequestMode.SetValue(this, Enum.Parse(validateRequestMode.PropertyType, "Disabled"), null);
            }
        }

        /// <summary>Raised on postback when the posted content differs from the previous one.</summary>
        public event EventHandler TextChanged
        {
            add { this.Events.AddHandler(EventTextChanged, value); }
            remove { this.Events.RemoveHandler(EventTextChanged, value); }
        }

        /// <summary>The HTML content.</summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public string Content
        {
            get { return (string)this.ViewState["Content"] ?? String.Empty; }
            set { this.ViewState["Content"] = value; }
        }

        /// <summary>The same as <see cref="Content"/>.</summary>
        [Browsable(false)]
        public string Text
        {
            get { return this.Content; }
            set { this.Content = value; }
        }

        /// <summary>The ways the content may be shown; Preview alone makes the editor read-only.</summary>
        public EditModes EditModes
        {
            get { object value = this.ViewState["EditModes"]; return value == null ? EditModes.All : (EditModes)value; }
            set { this.ViewState["EditModes"] = value; }
        }

        /// <summary>
        /// The virtual path of the XML file of the editor's tool groups and modules
        /// (&lt;root&gt;&lt;tools&gt;&lt;tool name="Bold" /&gt;...&lt;/tools&gt;...&lt;modules&gt;&lt;module
        /// name="..." /&gt;&lt;/modules&gt;&lt;/root&gt;); setting it loads them, all enabled.
        /// </summary>
        public string ToolsFile
        {
            get { return (string)this.ViewState["ToolsFile"] ?? String.Empty; }
            set
            {
                this.ViewState["ToolsFile"] = value;
                this.tools.Clear();
                this.modules.Clear();
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }
                XmlDocument document = new XmlDocument();
                document.Load(HostingEnvironment.MapPath(value));
                foreach (XmlElement groupElement in document.SelectNodes("/root/tools"))
                {
                    EditorToolGroup group = new EditorToolGroup();
                    foreach (XmlElement tool in groupElement.SelectNodes("tool"))
                    {
                        group.Tools.Add(new EditorTool { Name = tool.GetAttribute("name") });
                    }
                    this.tools.Add(group);
                }
                foreach (XmlElement module in document.SelectNodes("/root/modules/module"))
                {
                    this.modules.Add(new EditorModule { Name = module.GetAttribute("name") });
                }
            }
        }

        /// <summary>The tool groups, each with its named tools.</summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Collection<EditorToolGroup> Tools
        {
            get { return this.tools; }
        }

        /// <summary>The modules.</summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Collection<EditorModule> Modules
        {
            get { return this.modules; }
        }

        private bool IsEditable
        {
            get { return this.IsEnabled && (this.EditModes & (EditModes.Design | EditModes.Html)) != 0; }
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            EventHandler handler = (EventHandler)this.Events[EventTextChanged];
            if (handler != null)
            {
                handler(this, e);
            }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (!this.IsEditable)
            {
                return false;
            }
            string posted = postCollection[postDataKey];
            if (posted == null || posted == this.Content)
            {
                return false;
            }
            this.Content = posted;
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            this.OnTextChanged(EventArgs.Empty);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return this.IsEditable ? HtmlTextWriterTag.Textarea : HtmlTextWriterTag.Div; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (this.IsEditable)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (this.IsEditable)
            {
                // Browsers drop a newline right after <textarea>, so one is written to keep a
                // leading newline of the content; not by WriteLine, whose indent would go into it.
                writer.Write(writer.NewLine);
                HttpUtility.HtmlEncode(this.Content, writer);
            }
            else
            {
                writer.Write(this.Content);
            }
        }
    }

    /// <summary>
    /// A named group of editor tools.
    /// </summary>
    [ParseChildren(true, "Tools")]
    public class EditorToolGroup
    {
        private readonly Collection<EditorTool> tools = new Collection<EditorTool>();

        /// <summary>The tools of the group, in order.</summary>
        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public Collection<EditorTool> Tools
        {
            get { return this.tools; }
        }
    }

    /// <summary>
    /// An editor tool: its name (empty for a separator) and whether it is enabled.
    /// </summary>
    public class EditorTool
    {
        private string name = String.Empty;
        private bool enabled = true;

        public string Name
        {
            get { return this.name; }
            set { this.name = value ?? String.Empty; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
    }

    /// <summary>
    /// An editor module: its name and whether it is enabled.
    /// </summary>
    public class EditorModule
    {
        private string name = String.Empty;
        private bool enabled = true;

        public string Name
        {
            get { return this.name; }
            set { this.name = value ?? String.Empty; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
    }
}
