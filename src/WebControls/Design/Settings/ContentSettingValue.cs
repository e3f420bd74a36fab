namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using Telerik.Cms.Engine.Design;

	/// <summary>
	/// Value for the ContentSetting.
	/// </summary>
	public class ContentSettingValue : BaseSettingValue
	{
		#region Fields

		/// <summary>
		/// Value object holding the content display options chosen in ContentSetting. A count of -1
		/// means the editor gave no summary length.
		/// </summary>
		private bool displayFullContent;
		private int summaryItemCount;
		private SummaryItemTypes summaryItemType;
		private HtmlStripModes htmlStripMode;
		private string tagsToStrip;

		#endregion

		#region Properties
		
		/// <summary>
		/// Indicates whether content is summarized or fully-displayed.
		/// </summary>
		/// <value></value>
		public bool DisplayFullContent
		{
			get
			{
				return this.displayFullContent;
			}
			set
			{
				this.displayFullContent = value;
			}
		}

		/// <summary>
		/// Indicates the number of Items (words, senteces, or paragraphs)
		/// that are going to be used in the summary.
		/// </summary>
		/// <value></value>
		public int SummaryItemCount
		{
			get
			{
				return this.summaryItemCount;
			}
			set
			{
				this.summaryItemCount = value;
			}
		}

		/// <summary>
		/// The type of items (words, sentences or paragraphs) used in the summary.
		/// </summary>
		/// <value></value>
		public SummaryItemTypes SummaryItemType
		{
			get
			{
				return this.summaryItemType;
			}
			set
			{
				this.summaryItemType = value;
			}
		}

		/// <summary>
		/// The HTML options to stip from the summary.
		/// </summary>
		/// <value></value>
		public HtmlStripModes HtmlStripMode
		{
			get
			{
				return this.htmlStripMode;
			}
			set
			{
				this.htmlStripMode = value;
			}
		}

		/// <summary>
		/// The tags to strip from the summary.
		/// </summary>
		/// <value></value>
		public string TagsToStrip
		{
			get
			{
				return this.tagsToStrip;
			}
			set
			{
				this.tagsToStrip = value;
			}
		}
		#endregion
	}
}
