/*
 * Defines a content approval workflow whose instance id, provider name and culture are kept
 * through GetValue and SetValue, with fallbacks when unset. LoadActivities builds the activity
 * tree in order. First a listen step offers SendForApproval, then a second listen step offers
 * Approve or Decline, and each of these sets its approval status. An if-else then asks
 * ContentWorkflowService.IsApproved about this instance. Only its true branch has further steps: a
 * Publish event that calls PublishContent with the provider name and item id, then marks the
 * status Published.
 */
using System;
using Telerik.Localization;
using Telerik.Workflow;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Content publishing workflow
	/// </summary>
	public class ContentWorkflow : ApprovalWorkflow
	{
		#region Properties

		/// <summary>
		/// Gets or sets the correspondig content itemId
		/// </summary>
		/// <value>The content id.</value>
		public Guid WorkflowInstanceId
		{
			get
			{
				object value = GetValue( "WorkflowInstanceId" );
				// An unset id reads as Guid.Empty.
				if ( value == null )
					return Guid.Empty;
				else
					return ( Guid )value;
			}
			set { SetValue( "WorkflowInstanceId", value ); }
		}

		/// <summary>
		/// Gets the name of the provider containting the correspoding content
		/// </summary>
		/// <value>The name of the provider.</value>
		public string ProviderName
		{
			get
			{
				object value = GetValue( "ProviderName" );
				if ( value == null )
					return string.Empty;
				else
					return ( string )value;
			}
			set { SetValue( "ProviderName", value ); }
		}

		/// <summary>
		/// Gets or sets the culture.
		/// </summary>
		/// <value>The culture.</value>
		public int Culture
		{
			get
			{
				object value = GetValue( "Culture" );
				// Without a stored culture, the LCID of the default culture is returned.
				if ( value == null )
					return LocalizationManager.DefaultCulture.LCID;
				else
					return ( int )value;
			}
			set { SetValue( "Culture", value ); }
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Creates the activities.
		/// </summary>
		protected override void LoadActivities()
		{
			//1. Send for approval
			ListenActivity sendActivity = Activity.Load<ListenActivity>( Transaction );
			AddActivity( sendActivity );
			
			EventActivity send = Activity.Load<EventActivity>( Transaction );
			send.Caption = Resources.Messages.SendForApproval;
			send.CommandName = "SendForApproval";
			sendActivity.AddActivity( send );

			SetApprovalStatusActivity setApproval = Activity.Load<SetApprovalStatusActivity>( Transaction );
			setApproval.ApprovalStatus = ApprovalStatus.SentForApproval;
			send.AddActivity( setApproval );

			//2. Pass for approval
			ListenActivity passActivity = Activity.Load<ListenActivity>( Transaction );
			AddActivity( passActivity );
			
			EventActivity pass = Activity.Load<EventActivity>( Transaction );
			pass.Caption = Resources.Messages.Approve;
			pass.CommandName = "Approve";
			passActivity.AddActivity( pass );
			
			setApproval = Activity.Load<SetApprovalStatusActivity>( Transaction );
			setApproval.ApprovalStatus = ApprovalStatus.Approved;
			pass.AddActivity( setApproval );

			//3. Decline for approval
			EventActivity decline = Activity.Load<EventActivity>( Transaction );
			decline.Caption = Resources.Messages.Decline;
			decline.CommandName = "Decline";
			// Decline is added under the same listen activity as Approve, beside it.
			passActivity.AddActivity( decline );

			setApproval = Activity.Load<SetApprovalStatusActivity>( Transaction );
			setApproval.ApprovalStatus = ApprovalStatus.Declined;
			decline.AddActivity( setApproval );

			//4. Publish
			IfElseActivity ifElse = Activity.Load<IfElseActivity>( Transaction );
			ifElse.InterfaceType = typeof( ContentWorkflowService );
			ifElse.MethodName = "IsApproved";
			// The id is read once, while the tree is built, so it has to be set before
			// LoadActivities runs.
			ifElse.Parameters = new object[] { WorkflowInstanceId};						
			AddActivity( ifElse );

			ConditionActivity approved = Activity.Load<ConditionActivity>( Transaction );
			approved.Condition = true;
			ifElse.AddActivity( approved );

			ConditionActivity declined = Activity.Load<ConditionActivity>( Transaction );
			// No activities are added under this false branch.
			declined.Condition = false;
			ifElse.AddActivity( declined );

			passActivity = Activity.Load<ListenActivity>( Transaction );
			approved.AddActivity( passActivity );

			pass = Activity.Load<EventActivity>( Transaction );
			pass.Caption = Resources.Messages.Publish;
			pass.CommandName = "Publish";
			passActivity.AddActivity( pass );

			CallExternalMethodActivity call = Activity.Load<CallExternalMethodActivity>( Transaction );
			call.InterfaceType = typeof( ContentWorkflowService );
			call.MethodName = "PublishContent";
			// The provider name and item id are read when the tree is built, not when Publish
			// fires.
			call.Parameters = new object[] { ProviderName, ItemId };
			pass.AddActivity( call );
			
			setApproval = Activity.Load<SetApprovalStatusActivity>( Transaction );
			setApproval.ApprovalStatus = ApprovalStatus.Published;
			pass.AddActivity( setApproval );
		}

		#endregion
	}
}
