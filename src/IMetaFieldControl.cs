/*
 * Control bound to one content item through a provider name and content ID.
 */
using System;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IMetaFieldControl
	{
		string ProviderName { get; set; }
		Guid ContentId { get; set; }
	}
	#endregion
}
