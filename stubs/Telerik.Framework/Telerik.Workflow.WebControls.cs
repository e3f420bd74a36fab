// Stand-in for the host: Telerik.Workflow.WebControls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Workflow.WebControls
{
    /// <summary>
    /// Shows, as links, the commands the bound workflow instance currently waits for. Clicking one
    /// raises that command in the workflow and then the Command event. Bind it by setting
    /// DataSource to the instance id (the first Guid of an enumerable) and calling DataBind.
    /// </summary>
    public class WorkflowMenu : WebControl, IPostBackEventHandler
    {
        private static readonly object CommandKey = new object();

        private object dataSource;

        public WorkflowMenu()
            : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>Gets or sets the source of the workflow instance id: a Guid or Guids.</summary>
        public object DataSource
        {
            get { return this.dataSource; }
            set { this.dataSource = value; }
        }

        /// <summary>Raised after a command of the workflow has been run.</summary>
        public event CommandEventHandler Command
        {
            add { this.Events.AddHandler(CommandKey, value); }
            remove { this.Events.RemoveHandler(CommandKey, value); }
        }

        private Guid WorkflowInstanceId
        {
            get
            {
                object value = this.ViewState["WorkflowInstanceId"];
                return value == null ? Guid.Empty : (Guid)value;
            }
            set { this.ViewState["WorkflowInstanceId"] = value; }
        }

        /// <summary>Gets the bound workflow instance, or null when there is none.</summary>
        public WorkflowInstance GetWorkflow()
        {
            Guid id = this.WorkflowInstanceId;
            return id == Guid.Empty ? null : WorkflowRuntime.Instance.GetWorkflow(id);
        }

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
            if (this.dataSource == null)
                return;
            if (this.dataSource is Guid)
            {
                this.WorkflowInstanceId = (Guid)this.dataSource;
                return;
            }
            IEnumerable items = this.dataSource as IEnumerable;
            if (items == null)
                throw new InvalidOperationException("The DataSource of a WorkflowMenu must be a Guid or an enumerable of Guids.");
            Guid id = Guid.Empty;
            foreach (object item in items)
            {
                if (item is Guid)
                {
                    id = (Guid)item;
                    break;
                }
            }
            this.WorkflowInstanceId = id;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            WorkflowInstance workflow = this.GetWorkflow();
            if (workflow == null)
                return;
            string instanceId = this.WorkflowInstanceId.ToString();
            foreach (EventActivity ev in workflow.GetWaitingEvents())
            {
                string caption = string.IsNullOrEmpty(ev.Caption) ? ev.CommandName : ev.Caption;
                if (this.IsEnabled && this.Page != null)
                {
                    string argument = instanceId + "|" + ev.CommandName;
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, this.Page.ClientScript.GetPostBackClientHyperlink(this, argument, true));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                }
                else
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, "disabled");
                    writer.RenderBeginTag(HtmlTextWriterTag.Span);
                }
                writer.WriteEncodedText(caption);
                writer.RenderEndTag();
                writer.Write(" ");
            }
        }

        /// <summary>Runs the command posted back by a link ("instanceId|commandName").</summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            if (this.Page != null)
                this.Page.ClientScript.ValidateEvent(this.UniqueID, eventArgument);
            if (!this.IsEnabled || string.IsNullOrEmpty(eventArgument))
                return;

            int separator = eventArgument.IndexOf('|');
            if (separator < 0)
                return;
            Guid instanceId;
            if (!Guid.TryParse(eventArgument.Substring(0, separator), out instanceId))
                return;
            string commandName = eventArgument.Substring(separator + 1);

            WorkflowInstance workflow = WorkflowRuntime.Instance.GetWorkflow(instanceId);
            if (workflow == null || !workflow.RaiseEvent(commandName))
                return;

            this.WorkflowInstanceId = instanceId;
            this.OnCommand(new CommandEventArgs(commandName, instanceId));
        }

        private void OnCommand(CommandEventArgs e)
        {
            CommandEventHandler handler = (CommandEventHandler)this.Events[CommandKey];
            if (handler != null)
                handler(this, e);
        }
    }
}
