using Telerik.Security.Permissions;

namespace Telerik.Cms.Engine.Security
{
    /// <summary>
    /// Defines the cms object rights in regards to workflow verbs.
    /// </summary>
    public class WorkflowRights : CrudRights
    {
        /// <summary>
        /// Keys for approval verbs.
        /// </summary>
        private const string approveKey = "Approve";
        private const string publishKey = "Publish";

        /// <summary>
        /// Protected default constructor.
        /// </summary>
        protected WorkflowRights()
            : base()
        {
            // The base constructor runs first, so these two keys come after the CRUD keys. Their
            // names must match the keys that Approve and Publish look up.
            this.keys.Add(approveKey);
            this.keys.Add(publishKey);
        }

        /// <summary>
        /// Number value of the approve permission.
        /// </summary>
        /// <value>Int</value>
        public static int Approve
        {
            get { return (int)instance.GetValue(approveKey); }
        }

        /// <summary>
        /// Number value of the publish permission.
        /// </summary>
        /// <value>Int</value>
        public static int Publish
        {
            get { return (int)instance.GetValue(publishKey); }
        }

        /// <summary>
        /// Single shared instance, created at type initialization. Approve and Publish read their
        /// values only from it.
        /// </summary>
        private static WorkflowRights instance = new WorkflowRights();
        /// <summary>
        /// Gets the current instance.
        /// </summary>
        /// <value>The instance.</value>
        public static WorkflowRights Instance
        {
            get { return instance; }
        }
    }
}
