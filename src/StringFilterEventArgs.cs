using System;
using System.Web.UI;
namespace Telerik.Cms.Engine
{
	/// <summary>
	/// The StringFilterEventArgs are used to pass string to an FilterEventHandler delegate.
	/// </summary>
	public class StringFilterEventArgs : EventArgs
	{
        /// <summary>
        /// Field used to Pass information about txt.
        /// </summary>
		private string stringFilter;
		/// <summary>
		/// Initializes a new instance of the StringFilterEventArgs class.
		/// </summary>
		/// <param name="stringFilter">The value passed to an FilterEventHandler delegate.</param>
		public StringFilterEventArgs(string stringFilter)
		{
			this.stringFilter = stringFilter;
		}
        /// <summary>
		/// Gets the string to an FilterEventHandler delegate.
		/// </summary>
        public string StringFilter
		{
			get
			{
                return this.stringFilter;
			}
		}
	}
}
