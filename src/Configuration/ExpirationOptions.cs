/*
 * Three ways an item can expire: immediately, after a span, or on a set date.
 */
using System.Xml.Serialization;

namespace Telerik.Cms.Engine.Configuration
{
	#region Unsorted members declarations
	public enum ExpirationOptions
	{
		ExpireImmediately,
		ExpireAfter,
		ExpireOn
	}
	#endregion
}
