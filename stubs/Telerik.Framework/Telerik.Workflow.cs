// Stand-in for the host: Telerik.Workflow.
// A small in-memory workflow engine. A workflow is a tree of activities run in order; a
// ListenActivity stops the run until one of its EventActivity children is raised as a command.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Telerik.Workflow
{
    /// <summary>The approval state of an approval workflow.</summary>
    public enum ApprovalStatus
    {
        None,
        Unknown,
        Draft,
        SentForApproval,
        /// <summary>Same value as SentForApproval.</summary>
        Pending = SentForApproval,
        /// <summary>Same value as SentForApproval.</summary>
        ApprovalPending = SentForApproval,
        Approved,
        Declined,
        Published
    }

    /// <summary>
    /// The loading context of one workflow: activities loaded with it belong to that workflow.
    /// </summary>
    public sealed class WorkflowTransaction
    {
        private readonly ApprovalWorkflow workflow;

        internal WorkflowTransaction(ApprovalWorkflow workflow)
        {
            this.workflow = workflow;
        }

        internal ApprovalWorkflow Workflow
        {
            get { return this.workflow; }
        }
    }

    /// <summary>
    /// A step of a workflow. By default an activity runs its child activities one after the other
    /// and is done when the last one is done.
    /// </summary>
    public abstract class Activity
    {
        private readonly List<Activity> activities = new List<Activity>();
        private Activity parent;
        private ApprovalWorkflow workflow;

        /// <summary>Creates an activity of the given type for the workflow being loaded.</summary>
        public static T Load<T>(WorkflowTransaction transaction) where T : Activity, new()
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            T activity = new T();
            activity.workflow = transaction.Workflow;
            return activity;
        }

        /// <summary>Appends a child activity.</summary>
        public void AddActivity(Activity activity)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");
            if (activity.parent != null)
                throw new InvalidOperationException("The activity already has a parent.");
            activity.parent = this;
            this.activities.Add(activity);
        }

        internal Activity Parent
        {
            get { return this.parent; }
        }

        internal IList<Activity> Activities
        {
            get { return this.activities; }
        }

        internal ApprovalWorkflow Workflow
        {
            get { return this.workflow; }
            set { this.workflow = value; }
        }

        /// <summary>Starts the activity; returns true when it is done, false when it waits.</summary>
        internal virtual bool Execute(WorkflowInstance instance)
        {
            return this.RunFrom(instance, 0);
        }

        /// <summary>Continues after a child that had waited is done; returns true when done.</summary>
        internal virtual bool OnChildClosed(WorkflowInstance instance, Activity child)
        {
            return this.RunFrom(instance, this.activities.IndexOf(child) + 1);
        }

        private bool RunFrom(WorkflowInstance instance, int index)
        {
            for (int i = index; i < this.activities.Count; i++)
            {
                if (!this.activities[i].Execute(instance))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Base of workflows that take an item through approval. Holds the workflow values (set from
    /// the creation parameters) and the approval status; derived classes build the activities.
    /// </summary>
    public abstract class ApprovalWorkflow : Activity
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private WorkflowTransaction transaction;
        private ApprovalStatus approvalStatus = ApprovalStatus.Draft;

        /// <summary>Gets the current approval status (Draft until an activity sets another).</summary>
        public ApprovalStatus ApprovalStatus
        {
            get { return this.approvalStatus; }
            internal set { this.approvalStatus = value; }
        }

        /// <summary>Gets the id of the item the workflow is for (the "ItemId" value).</summary>
        public Guid ItemId
        {
            get
            {
                object value = this.GetValue("ItemId");
                return value == null ? Guid.Empty : (Guid)value;
            }
        }

        /// <summary>Gets the loading context to pass to <see cref="Activity.Load{T}"/>.</summary>
        protected WorkflowTransaction Transaction
        {
            get { return this.transaction; }
        }

        /// <summary>Gets a workflow value, or null when it is not set.</summary>
        protected object GetValue(string key)
        {
            object value;
            lock (this.values)
            {
                return this.values.TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>Sets a workflow value.</summary>
        protected void SetValue(string key, object value)
        {
            lock (this.values)
            {
                this.values[key] = value;
            }
        }

        /// <summary>Builds the activities of the workflow with AddActivity.</summary>
        protected abstract void LoadActivities();

        internal void Initialize(IDictionary<string, object> parameters)
        {
            this.Workflow = this;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                    this.SetValue(parameter.Key, parameter.Value);
            }
            this.transaction = new WorkflowTransaction(this);
            this.LoadActivities();
        }
    }

    /// <summary>Waits until one of its EventActivity children is raised; done when that event is done.</summary>
    public class ListenActivity : Activity
    {
        internal override bool Execute(WorkflowInstance instance)
        {
            instance.WaitAt(this);
            return false;
        }

        internal override bool OnChildClosed(WorkflowInstance instance, Activity child)
        {
            return true;
        }
    }

    /// <summary>A command a ListenActivity waits for; when raised, its child activities run.</summary>
    public class EventActivity : Activity
    {
        /// <summary>Gets or sets the text shown for the command.</summary>
        public string Caption { get; set; }

        /// <summary>Gets or sets the name of the command that raises this event.</summary>
        public string CommandName { get; set; }
    }

    /// <summary>Sets the approval status of its workflow.</summary>
    public class SetApprovalStatusActivity : Activity
    {
        /// <summary>Gets or sets the status to set.</summary>
        public ApprovalStatus ApprovalStatus { get; set; }

        internal override bool Execute(WorkflowInstance instance)
        {
            this.Workflow.ApprovalStatus = this.ApprovalStatus;
            return true;
        }
    }

    /// <summary>Calls a method of a service registered in the ExternalDataExchangeService.</summary>
    public class CallExternalMethodActivity : Activity
    {
        /// <summary>Gets or sets the type the service is looked up by.</summary>
        public Type InterfaceType { get; set; }

        /// <summary>Gets or sets the name of the method to call.</summary>
        public string MethodName { get; set; }

        /// <summary>Gets or sets the arguments of the call.</summary>
        public object[] Parameters { get; set; }

        internal override bool Execute(WorkflowInstance instance)
        {
            instance.Runtime.CallExternalMethod(this.InterfaceType, this.MethodName, this.Parameters);
            return true;
        }
    }

    /// <summary>
    /// Calls a boolean method of a registered service and runs the ConditionActivity child whose
    /// Condition equals the result (none when no child matches).
    /// </summary>
    public class IfElseActivity : Activity
    {
        /// <summary>Gets or sets the type the service is looked up by.</summary>
        public Type InterfaceType { get; set; }

        /// <summary>Gets or sets the name of the method to call.</summary>
        public string MethodName { get; set; }

        /// <summary>Gets or sets the arguments of the call.</summary>
        public object[] Parameters { get; set; }

        internal override bool Execute(WorkflowInstance instance)
        {
            bool result = (bool)instance.Runtime.CallExternalMethod(this.InterfaceType, this.MethodName, this.Parameters);
            foreach (Activity child in this.Activities)
            {
                ConditionActivity branch = child as ConditionActivity;
                if (branch != null && branch.Condition == result)
                    return branch.Execute(instance);
            }
            return true;
        }

        internal override bool OnChildClosed(WorkflowInstance instance, Activity child)
        {
            return true;
        }
    }

    /// <summary>A branch of an IfElseActivity, taken when the tested method returns Condition.</summary>
    public class ConditionActivity : Activity
    {
        /// <summary>Gets or sets the result for which this branch runs.</summary>
        public bool Condition { get; set; }
    }

    /// <summary>Holds the service objects whose methods workflow activities call.</summary>
    public class ExternalDataExchangeService
    {
        private readonly List<object> services = new List<object>();

        /// <summary>Registers a service object.</summary>
        public void AddService(object service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            lock (this.services)
            {
                if (!this.services.Contains(service))
                    this.services.Add(service);
            }
        }

        internal object GetService(Type type)
        {
            lock (this.services)
            {
                foreach (object service in this.services)
                {
                    if (type.IsInstanceOfType(service))
                        return service;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Creates, keeps and terminates the workflow instances of the application (in memory), and
    /// holds the runtime services.
    /// </summary>
    public class WorkflowRuntime
    {
        private static readonly WorkflowRuntime instance = new WorkflowRuntime();

        private readonly Dictionary<Guid, WorkflowInstance> workflows = new Dictionary<Guid, WorkflowInstance>();
        private readonly List<object> services = new List<object>();

        private WorkflowRuntime()
        {
        }

        /// <summary>Gets the runtime of the application.</summary>
        public static WorkflowRuntime Instance
        {
            get { return instance; }
        }

        /// <summary>Registers a runtime service.</summary>
        public void AddService(object service)
        {
            if (service == null)
                throw new ArgumentNullException("service");
            lock (this.services)
            {
                if (!this.services.Contains(service))
                    this.services.Add(service);
            }
        }

        /// <summary>Gets the registered service of the given type, or null.</summary>
        public T GetService<T>() where T : class
        {
            lock (this.services)
            {
                foreach (object service in this.services)
                {
                    T match = service as T;
                    if (match != null)
                        return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a workflow of the given type (an ApprovalWorkflow with a public default
        /// constructor), sets its values from the parameters and builds its activities. The
        /// workflow runs once Start is called.
        /// </summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, IDictionary<string, object> parameters, Guid instanceId)
        {
            if (workflowType == null)
                throw new ArgumentNullException("workflowType");
            if (!typeof(ApprovalWorkflow).IsAssignableFrom(workflowType))
                throw new ArgumentException("The type is not a workflow: " + workflowType.FullName, "workflowType");

            ApprovalWorkflow workflow = (ApprovalWorkflow)Activator.CreateInstance(workflowType);
            WorkflowInstance created = new WorkflowInstance(this, workflow);
            lock (this.workflows)
            {
                if (this.workflows.ContainsKey(instanceId))
                    throw new ArgumentException("A workflow with this id exists already: " + instanceId, "instanceId");
                this.workflows.Add(instanceId, created);
            }
            try
            {
                workflow.Initialize(parameters);
            }
            catch
            {
                lock (this.workflows)
                {
                    this.workflows.Remove(instanceId);
                }
                throw;
            }
            return created;
        }

        /// <summary>Gets a workflow instance that was created and not terminated, or null.</summary>
        public WorkflowInstance GetWorkflow(Guid instanceId)
        {
            WorkflowInstance found;
            lock (this.workflows)
            {
                return this.workflows.TryGetValue(instanceId, out found) ? found : null;
            }
        }

        /// <summary>Stops a workflow instance and forgets it; unknown ids are ignored.</summary>
        public void TerminateWorkflow(Guid instanceId)
        {
            WorkflowInstance found;
            lock (this.workflows)
            {
                if (!this.workflows.TryGetValue(instanceId, out found))
                    return;
                this.workflows.Remove(instanceId);
            }
            found.Terminate();
        }

        internal object CallExternalMethod(Type interfaceType, string methodName, object[] parameters)
        {
            if (interfaceType == null)
                throw new InvalidOperationException("The activity has no InterfaceType.");
            ExternalDataExchangeService exchange = this.GetService<ExternalDataExchangeService>();
            object service = exchange == null ? null : exchange.GetService(interfaceType);
            if (service == null)
                throw new InvalidOperationException("No service of type " + interfaceType.FullName + " is registered in the ExternalDataExchangeService.");

            object[] args = parameters ?? new object[0];
            MethodInfo method = null;
            foreach (MethodInfo candidate in interfaceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (candidate.Name == methodName && candidate.GetParameters().Length == args.Length)
                {
                    method = candidate;
                    break;
                }
            }
            if (method == null)
                throw new MissingMethodException(interfaceType.FullName, methodName);

            try
            {
                return method.Invoke(service, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }

    /// <summary>
    /// A running workflow: its root activity and the ListenActivity it currently waits at.
    /// </summary>
    public class WorkflowInstance
    {
        private readonly WorkflowRuntime runtime;
        private readonly ApprovalWorkflow workflow;
        private readonly object syncRoot = new object();
        private ListenActivity waitingAt;
        private bool started;
        private bool terminated;

        internal WorkflowInstance(WorkflowRuntime runtime, ApprovalWorkflow workflow)
        {
            this.runtime = runtime;
            this.workflow = workflow;
        }

        /// <summary>Gets the root activity (the workflow object).</summary>
        public Activity Activity
        {
            get { return this.workflow; }
        }

        internal WorkflowRuntime Runtime
        {
            get { return this.runtime; }
        }

        /// <summary>Runs the workflow from its first activity until it waits or is done.</summary>
        public void Start()
        {
            lock (this.syncRoot)
            {
                if (this.started)
                    throw new InvalidOperationException("The workflow has been started already.");
                if (this.terminated)
                    throw new InvalidOperationException("The workflow has been terminated.");
                this.started = true;
                this.workflow.Execute(this);
            }
        }

        /// <summary>Gets the events the workflow currently waits for (empty when it does not wait).</summary>
        internal IList<EventActivity> GetWaitingEvents()
        {
            List<EventActivity> events = new List<EventActivity>();
            lock (this.syncRoot)
            {
                if (this.waitingAt != null && !this.terminated)
                {
                    foreach (Activity child in this.waitingAt.Activities)
                    {
                        EventActivity ev = child as EventActivity;
                        if (ev != null)
                            events.Add(ev);
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Raises the waited event with the given command name: runs its activities, then goes on
        /// with the workflow until it waits again or is done. Returns false when the workflow does
        /// not wait for that command. If an activity throws, the workflow keeps waiting at the same
        /// place.
        /// </summary>
        internal bool RaiseEvent(string commandName)
        {
            lock (this.syncRoot)
            {
                if (this.terminated || this.waitingAt == null)
                    return false;
                EventActivity raised = null;
                foreach (EventActivity ev in this.GetWaitingEvents())
                {
                    if (ev.CommandName == commandName)
                    {
                        raised = ev;
                        break;
                    }
                }
                if (raised == null)
                    return false;

                ListenActivity listen = this.waitingAt;
                this.waitingAt = null;
                try
                {
                    if (!raised.Execute(this))
                        return true;
                    Activity child = raised;
                    Activity parent = raised.Parent;
                    while (parent != null)
                    {
                        if (!parent.OnChildClosed(this, child))
                            return true;
                        child = parent;
                        parent = parent.Parent;
                    }
                    return true;
                }
                catch
                {
                    if (this.waitingAt == null)
                        this.waitingAt = listen;
                    throw;
                }
            }
        }

        internal void WaitAt(ListenActivity listen)
        {
            this.waitingAt = listen;
        }

        internal void Terminate()
        {
            lock (this.syncRoot)
            {
                this.terminated = true;
                this.waitingAt = null;
            }
        }
    }
}
