/*
 * Content item that names its streaming provider and exposes that provider.
 */
namespace Telerik.Cms.Engine.Streaming
{
	#region Unsorted members declarations
	public interface IStreamableContent : IContent
	{
		string StreamingProviderName { get; set; }
		IStreamingContentProvider StreamingProvider { get; }
	}
	#endregion
}
