namespace Telerik.Cms.Engine.WebControls.Design.Settings
{
	using System;

	/// <summary>
	/// Provides event data for the PagingSetting Changed event.
	/// </summary>
	public class PagingSettingEventArgs : EventArgs
	{
		#region Fields

		/// <summary>
		/// A snapshot of the paging options. Counts that did not parse arrive here as 0.
		/// </summary>
		private bool limitList;
		private int maximumCount;
		private bool allowPaging;
		private int pageCount;

		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether the list will be limited.
		/// </summary>
		public bool LimitList
		{
			get
			{
				return this.limitList;
			}
			set
			{
				this.limitList = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum count.
		/// </summary>
		public int MaximumCount
		{
			get
			{
				return this.maximumCount;
			}
			set
			{
				this.maximumCount = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [allow paging].
		/// </summary>
		public bool AllowPaging
		{
			get
			{
				return this.allowPaging;
			}
			set
			{
				this.allowPaging = value;
			}
		}

		/// <summary>
		/// Gets or sets the page count.
		/// </summary>
		public int PageCount
		{
			get
			{
				return this.pageCount;
			}
			set
			{
				this.pageCount = value;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		public PagingSettingEventArgs()
		{
		}

		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		/// <param name="limitList">.</param>
		/// <param name="maximumCount">.</param>
		/// <param name="allowPaging">.</param>
		/// <param name="pageCount">.</param>
		public PagingSettingEventArgs(bool limitList, int maximumCount, bool allowPaging, int pageCount)
		{
			this.limitList = limitList;
			this.maximumCount = maximumCount;
			this.allowPaging = allowPaging;
			this.pageCount = pageCount;
		}
		#endregion
	}
}
