/*
 * GlobalPermission extends ApplicationPermission with per-item checks: unrestricted users pass, a
 * staged item locked by another user is denied, owners pass, and every other case is left to the
 * base demand. GlobalPermissions is the secured root for one content provider. Its ID is persisted
 * as a provider variable so that every instance for that provider shares it, and its rights set
 * follows the provider's workflow flag.
 */
using System;
using Telerik.Security;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Engine.Security
{
	public class GlobalPermission : ApplicationPermission
	{
		/// <summary>
		/// Null for the constructors that take no content, and then only the unrestricted check and
		/// the base demand apply.
		/// </summary>
		private IContent content;

		#region Constructors
		public GlobalPermission(string providerName)
			: this(new GlobalPermissions(providerName))
		{
		}

		public GlobalPermission(GlobalPermissions secObj)
			: base(secObj, 0)
		{
		}

		public GlobalPermission(string providerName, int requestedRights)
			: this(new GlobalPermissions(providerName), requestedRights)
		{
		}


		public GlobalPermission(GlobalPermissions secObj, int requestedRights) :
			base(secObj, requestedRights)
		{
		}

		public GlobalPermission(GlobalPermissions secObj, IContent content) :
			base(secObj, 0)
		{
			this.content = content;
		}

		public GlobalPermission(GlobalPermissions secObj, int requestedRights, IContent content) :
			base(secObj, requestedRights)
		{
			this.content = content;
		}
		#endregion 

		#region Methods
		/// <summary>
		/// For example, when the owner is "EDITOR" and the current user is "editor", the demand
		/// passes, since the comparison ignores case.
		/// </summary>
		public override bool CheckDemand()
		{
			if (SecurityManager.IsCurrentUserUnrestricted())
			{
				return true;
			}

			string owner = null;
			StagedContent stagedContent = null;
			string currentUser = SecurityManager.GetCurrentUserName();
			if (content is IOwnership)
			{
				owner = ((IOwnership)content).Owner;
				if (content is StagedContent)
				{
					stagedContent = (StagedContent)content;
				}
			}

			// The lock check applies only to items with a non-empty owner. A locked staged item is
			// denied unless its Modifier is the current user, and this applies even to the owner.
			if (!string.IsNullOrEmpty(owner))
			{
				//if the the content is in staging and it's locked and it's not locked by current user "deny".
				if (stagedContent !=null && stagedContent.Locked
                    && !currentUser.Equals(stagedContent.Modifier, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				if (owner.Equals(currentUser, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return base.CheckDemand();
		} 
		#endregion
	}

	public class GlobalPermissions : SecuredBase
	{
		#region Ietm::Id
		/// <summary>
		/// Gets the global id of ISecured object
		/// </summary>
		/// <value>The Guid of the organization</value>
		/// <remarks>
		/// The Id is always the same for a particular organization despite 
		/// the particpating databases.
		/// </remarks>
		public override Guid ID
		{
			get
			{
				return rootId;
			} 
		}
		#endregion

		private Guid rootId;

		#region Constructors
		public GlobalPermissions(string providerName)
		{
			ContentManager manager = new ContentManager(providerName);
			Initialize(manager.Provider);
		}

		public GlobalPermissions(ContentProviderBase provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException("provider");
			}
			Initialize(provider);
		}

		/// <summary>
		/// When the provider has no stored root ID, a new Guid is created and saved, so later
		/// instances reuse it. A stored value that is not a valid Guid makes the Guid constructor
		/// throw.
		/// </summary>
		private void Initialize(ContentProviderBase provider)
		{
			string rootIdStr = provider.GetVariable(Variables.SecurityRootID.ToString());
			if (String.IsNullOrEmpty(rootIdStr))
			{
				rootId = Guid.NewGuid();
				provider.SetVariable(Variables.SecurityRootID.ToString(), rootId.ToString());
			}
			else
			{
				rootId = new Guid(rootIdStr);
			}
			// Workflow-enabled providers use the workflow rights set, and all others use the plain
			// CRUD rights.
			rights = provider.AllowWorkflow ?
				WorkflowRights.Instance :
				CrudRights.Instance;

			securityManager = new SecurityManager(provider.SecurityProviderName);
		}
		#endregion


	} //end of class
} //end of namespace
