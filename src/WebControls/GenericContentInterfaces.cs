/*
 * IGenericContent describes a control that shows one content item, renders it as text or binary
 * and builds item URLs; two enums set display modes.
 */
using System;
using System.Web.UI;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Telerik.Cms.Engine.Streaming;

namespace Telerik.Cms.Engine.WebControls
{
	#region Unsorted members declarations
	public interface IGenericContent
	{
		string Content { get; set; }
		Guid ContentID { get; set; }
		string ProviderName { get; set; }
		IContent SharedContent { get; }
		bool UseStagedVersion { get; set; }
		bool HasDynamicLinks { get; set; }

		string GetItemUrl(string provider, Guid id, bool resolveAsAbsoluteUrl);

		void RenderBinaryContent(HtmlTextWriter writer);
		void RenderTextContent(HtmlTextWriter writer);
	}

	// Enumerations:
	public enum MonthAndYearMode
	{
		Months,
		Years,
		MonthsAndYears
	}

	public enum DisplayMode
	{
		List,
		DropDownList,
		/// <summary>
		/// Hierarchical shares List's value 0, so the two cannot be told apart at run time and a
		/// switch cannot give them separate cases.
		/// </summary>
		Hierarchical = List
	}
	#endregion
}
