using System;
using Telerik.Workflow;
using Telerik.Cms.Engine.Security;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Workflow External service
	/// </summary>
	public class ContentWorkflowService 
	{
		/// <summary>
		/// Created eagerly with the type, which registers this single instance with the data
		/// exchange service once.
		/// </summary>
		private static ContentWorkflowService instance = new ContentWorkflowService();
		private WorkflowRuntime runtime;

		private ContentWorkflowService()
		{
			runtime = WorkflowRuntime.Instance;
			// Reuses the runtime's exchange service if one exists; otherwise it creates and adds
			// one first.
			ExternalDataExchangeService exchange = runtime.GetService<ExternalDataExchangeService>();
			if(exchange == null)
			{
				exchange = new ExternalDataExchangeService();
				runtime.AddService( exchange );
			}
			exchange.AddService( this );
		}


		public static ContentWorkflowService Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Publishes the content.
		/// </summary>
		/// <param name="providerName">Name of the provider.</param>
		/// <param name="contenId">The contenId.</param>
		public void PublishContent( string providerName, Guid contenId )
		{
			// Every member locks the singleton, so publishing and approval checks run one at a
			// time.
			lock ( this )
			{
				ContentManager manager = new ContentManager( providerName );
				// A failed demand throws before anything is published.
				manager.GetPermission( WorkflowRights.Publish ).Demand();
				manager.PublishContent(contenId);
			}
		}

		/// <summary>
		/// Archives the content.
		/// </summary>
		/// <param name="contentId">The content id.</param>
		public void ArchiveContent( Guid contentId )
		{
			lock ( this )
			{

			}
		}

		/// <summary>
		/// Returns true if the specified content is approved for publishing
		/// </summary>
		/// <param name="workflowInstanceId">The workflow instance id.</param>
		/// <returns></returns>
		public bool IsApproved( Guid workflowInstanceId )
		{
			lock ( this ) 
			{
				// The workflow's root activity must be a ContentWorkflow, or the cast throws.
				ContentWorkflow workflow = ( ContentWorkflow )runtime.GetWorkflow( workflowInstanceId ).Activity;
				return workflow.ApprovalStatus == ApprovalStatus.Approved;
			}
		}

		/// <summary>
		/// Causes the singleton object to be registered in WorkflowRuntime and WorkflowDesign
		/// </summary>
		public static void Initialize()
		{
			
		}
	}
}
