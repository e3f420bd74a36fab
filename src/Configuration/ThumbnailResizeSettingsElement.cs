using System.Configuration;
using System.Drawing.Drawing2D;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// Represents media properties element
	/// </summary>
	public class ThumbnailResizeSettingsElement : ConfigurationElement
	{
		#region constructors

		/// <summary>
		/// Initializes a new ThumbnailResizeSettingsElement instance
		/// </summary>
		public ThumbnailResizeSettingsElement()
		{
		}
		#endregion

		#region compositingQuality
		/// <summary>
		/// Gets/Sets the Media Compositing quality thumbnail
		/// <value>The compositing quality.</value>
		/// </summary>
		[ConfigurationProperty("compositingQuality", IsRequired=false, DefaultValue="HighQuality")]
		public string CompositingQualityThumbnail
		{
			get
			{
				// Returned as a name, e.g. "HighQuality"; callers must parse it to a
				// CompositingQuality value.
				return (string)this["compositingQuality"];
			}
		}
		#endregion

		#region smoothingMode
		/// <summary>
		/// Gets/Sets the Media smoothing mode thumbnail
		/// <value>The smoothing mode.</value>
		/// </summary>
		[ConfigurationProperty("smoothingMode", IsRequired=false, DefaultValue="HighQuality")]
		public string SmoothingModeThumbnail
		{
			get
			{
				// Name of a SmoothingMode value; parsed by the caller.
				return (string) this["smoothingMode"];
			}
		}
		#endregion

		#region interpolationMode
		/// <summary>
		/// Gets/Sets the Media interpolation mode thumbnail
		/// <value>The interpolation mode.</value>
		/// </summary>
		[ConfigurationProperty("interpolationMode", IsRequired=false, DefaultValue="Bicubic")]
		public string InterpolationModeThumbnail
		{
			get
			{
				// Name of an InterpolationMode value, "Bicubic" by default.
				return (string)this["interpolationMode"];
			}
		}
		#endregion
	}
}
