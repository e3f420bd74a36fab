namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using System;
	using System.Web.UI;

	/// <summary>
	/// Provides logic for applying content view settings to HTML.
	/// </summary>
	public class ContentSettingService : IContentViewSettingService
	{
		#region Methods

		/// <summary>
		/// Applies settings to HTML.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="settingValue"></param>
		/// <param name="container"></param>
		/// <returns></returns>
		public virtual bool ApplySettings(ContentView sender, Telerik.Cms.Engine.Design.BaseSettingValue settingValue, Control container)
		{
			ContentSettingValue value = settingValue as ContentSettingValue;
			if(value != null)
			{
				// The target is looked up inside the given container. If it is not found, nothing
				// is changed, but true is still returned because the value was of this type.
				ITextControl textControl = value.FindControl<ITextControl>(container);

				if(textControl != null)
				{
					// Full content keeps the mode at None. An item type not listed below also
					// leaves the mode at None.
					SummarySettings.SummaryMode summaryMode = SummarySettings.SummaryMode.None;
					if(!value.DisplayFullContent)
					{
						switch(value.SummaryItemType)
						{
							case SummaryItemTypes.Sentences:
								summaryMode = SummarySettings.SummaryMode.Sentences;
								break;

							case SummaryItemTypes.Paragraphs:
								summaryMode = SummarySettings.SummaryMode.Paragraphs;
								break;

							case SummaryItemTypes.Words:
								summaryMode = SummarySettings.SummaryMode.Words;
								break;

						}
					}
					// The tag list starts empty so that SummarySettings never receives a null
					// array.
					string[] htmlToStrip = new string[]{};
					string htmlToStripText = value.TagsToStrip;

					//strip ALL HTML?
					if(value.HtmlStripMode == HtmlStripModes.StripAll || value.HtmlStripMode == HtmlStripModes.NoStrip)
					{
						// When stripping all HTML, or when the mode is NoStrip, the
						// listed tags are ignored. Stripping all tags is signalled by the flag
						// below instead.
						htmlToStripText = string.Empty;
					}

					if(!string.IsNullOrEmpty(htmlToStripText))
					{
						// Tags are split on commas without trimming. For example, "b, i" gives "b"
						// and " i".
						htmlToStrip = htmlToStripText.Split(',');
					}
					SummarySettings settings = new SummarySettings(
						summaryMode,
						value.SummaryItemCount,
						(value.HtmlStripMode == HtmlStripModes.StripAll),
						htmlToStrip);
					// The control's own text is replaced with its summary.
					textControl.Text = SummaryParser.GetSummary(textControl.Text, settings);
				}				
				return true;
			}
			return false;
		}
		#endregion
	}
}
