/*
 * A setting service applies one setting value to a ContentView within a container control and
 * returns a bool. The enums name format types, HTML strip modes and summary units.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	#region Unsorted members declarations
	// Settings presenters:
	
    public interface IContentViewSettingService
    {
        bool ApplySettings(ContentView sender, Telerik.Cms.Engine.Design.BaseSettingValue settingValue, Control container);
    }

	// Enumerations:
	
	public enum FormatTypes
	{
		DateTime,
		Number,
		String
	}

	public enum HtmlStripModes
	{
		NoStrip,
		StripAll,
		StripGiven
	}
	
	public enum SummaryItemTypes
	{
		Sentences,
		Words,
		Paragraphs
	}
	#endregion
}
