/*
 * Pairs one content item's meta value with the description of its meta field. ContentID and Value
 * are stored on the item, while every other property reads through to the IMetaInfo given at
 * construction.
 */
using System;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// One meta value of a content item of <see cref="DefaultContentProvider"/>, together with
	/// the description of its meta field.
	/// </summary>
	public sealed class MetaDataItem : IMetaData
	{
		/// <summary>
		/// Read on each property access, so the item reflects this description as it is when asked,
		/// not as it was when built.
		/// </summary>
		private readonly IMetaInfo info;

		internal MetaDataItem(IMetaInfo info, Guid contentId, object value)
		{
			this.info = info;
			ContentID = contentId;
			Value = value;
		}

		public Guid ContentID { get; set; }
		public object Value { get; set; }

		public MetaValueTypes ValueType
		{
			get { return info.ValueType; }
		}

		public string Key
		{
			get { return info.Key; }
		}

		public string Caption
		{
			get { return info.Caption; }
		}

		public object DefaultValue
		{
			get { return info.DefaultValue; }
		}

		public bool Visible
		{
			get { return info.Visible; }
		}

		public bool Sortable
		{
			get { return info.Sortable; }
		}

		public bool Searchable
		{
			get { return info.Searchable; }
		}

		public bool Mandatory
		{
			get { return info.Mandatory; }
		}

		public bool Localizable
		{
			get { return info.Localizable; }
		}
	}
}
