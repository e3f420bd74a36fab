using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// Utility class for data operations
	/// </summary>
	public class ConfigHelper
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigHelper"/> class.
		/// </summary>
		public ConfigHelper()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <value>The handler.</value>
		public static SectionHandler Handler
		{
			get
			{
				return handler;
			}
		}
		/// <summary>
		/// Loaded once, when the type is first used. If the section is absent, GetSection returns
		/// null and Handler stays null for the life of the AppDomain.
		/// </summary>
		private static SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/cmsEngine");

		#endregion
	}
}
