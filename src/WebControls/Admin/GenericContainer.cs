using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Streaming;
using Telerik.Cms.Engine.WebControls.Tags;
using Telerik.Cms.Engine.WebControls.Categories;

namespace Telerik.Cms.Engine.WebControls.Admin
{
	#region Unsorted members declarations
	/// <summary>
	/// Tag editor that raises Changed when its tags change.
	/// </summary>
	public interface IContentTagEditor
	{
		string ProviderName { get; set; }
		Guid ContentId { get; set; }
		event ContentTagEditor.ChangedEventHandler Changed;
	}

	/// <summary>
	/// Host that gives generic content controls their manager and their view-mode routing keys.
	/// </summary>
	public interface IGenericContentHost
	{
		ContentManager Manager { get; }
		string ViewModeKey { get; }
		string ParameterKey { get; }
		Type ViewModeType { get; }
	}

	/// <summary>
	/// Field that selects the category of a content item; its text is the category's name, which
	/// ContentMetaFields reads and writes as the "Category" meta field.
	/// </summary>
	public interface IContentCategoriesField : ITextControl
	{
		string ProviderName { get; set; }
		Guid ContentId { get; set; }
	}

	/// <summary>
	/// Indexes of the tabs of the item views: preview, edit and history.
	/// </summary>
	public enum ContentItemTabs
	{
		Preview = 0,
		Edit = 1,
		History = 2
	}
	#endregion
}
