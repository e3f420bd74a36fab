/*
 * Holder of one current provider name and the module's provider names.
 */
using System.Collections.Generic;

namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IProviderName
	{
		string ProviderName { get; set; }
		ICollection<string> ModuleProviderNames { get; }
	}
	#endregion
}
