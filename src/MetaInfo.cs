using System;
using System.ComponentModel;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Describes a strongly typed key
	/// </summary>
	public struct MetaInfo : IMetaInfo
	{
		private MetaValueTypes type;
		private string key;
		private bool visible;
		private bool sortable;
		private bool searchable;
		private bool mandatory;
		private bool localizable;
		private object defaultValue;

		/// <summary>
		/// Creates a new MetaInfo
		/// </summary>
		/// <param name="key">Name of the meta data field</param>
		/// <param name="type">The type of the field</param>
		public MetaInfo(string key, MetaValueTypes type) :
			this(key, type, true, true, true, true, null, false)
		{
		}

		/// <summary>
		/// Creates a new MetaInfo
		/// </summary>
		/// <param name="key">Name of the meta data field</param>
		/// <param name="type">The type of the field</param>
		/// <param name="visible">Indicates whether the current field is eligible for showing in the input controls</param>
		/// <param name="searchable">Indicates whether the current field is eligible for searching</param>
		/// <param name="sortable">Indicates whether the current field is eligible for sorting</param>
		/// <param name="mandatory">Indicates whether the current field is mandatory</param>
		/// <param name="defaultValue">The default value of the field, if applicable</param>
		/// <param name="localizable">Indicates whether the meta field should be localizable.</param>
		public MetaInfo(string key, MetaValueTypes type, bool visible, bool searchable, bool sortable, bool mandatory, object defaultValue, bool localizable)
		{
			this.key = key;
			this.type = type;
			this.visible = visible;
			this.searchable = searchable;
			this.sortable = sortable;
			this.mandatory = mandatory;
			// The field is cleared first because a struct constructor must assign every field. It
			// stays null unless the value passes the type checks below.
			this.defaultValue = null;
			this.localizable = localizable;

			if (defaultValue != null)
			{
				switch (type)
				{
					case MetaValueTypes.ShortText:
					case MetaValueTypes.LongText:
						// For text types only a string is accepted. An empty string is kept as is.
						if (defaultValue != null && !(defaultValue is String))
						{
							throw new InvalidCastException(String.Format(Messages.InvalidDefaultValue, key, "string"));
						}
						this.defaultValue = defaultValue;
						break;
					case MetaValueTypes.Boolean:
						if (defaultValue is bool)
						{
							this.defaultValue = defaultValue;
						}
						else if (defaultValue is String)
						{
							string boolValue = (string)defaultValue;
							if (!string.IsNullOrEmpty(boolValue))
							{
								// A string default is parsed, so "true" or "False" is accepted,
								// while other text makes Boolean.Parse throw FormatException. An
								// empty string leaves the default null.
								this.defaultValue = Boolean.Parse(boolValue);
							}
						}
						else if (defaultValue != null)
						{
							throw new InvalidCastException(String.Format(Messages.InvalidDefaultValue, key, "bool"));
						}
						break;
					case MetaValueTypes.DateTime:
						if (defaultValue is DateTime)
						{
							this.defaultValue = defaultValue;
						}
						else if (defaultValue is String)
						{
							// A string default is stored as an expression and evaluated each time
							// DefaultValue is read, not once here.
							this.defaultValue = new DateTimeExpression((string)defaultValue);
						}
						else if (defaultValue != null)
						{
							throw new InvalidCastException(String.Format(Messages.InvalidDefaultValue, key, "DateTime"));
						}
						break;
					case MetaValueTypes.FloatingPoint:
						if (defaultValue is Double || defaultValue is Single)
						{
							this.defaultValue = defaultValue;
						}
						else if (defaultValue is String)
						{
							string doubleValue = (string)defaultValue;
							if (!string.IsNullOrEmpty(doubleValue))
							{
								// Double.Parse uses the current culture, so the decimal separator
								// depends on the thread culture.
								this.defaultValue = Double.Parse(doubleValue);
							}
						}
						else if (defaultValue != null)
						{
							throw new InvalidCastException(String.Format(Messages.InvalidDefaultValue, key, "Single or double"));
						}
						break;
					case MetaValueTypes.Integer:
						if (defaultValue is Byte || defaultValue is Int16 || defaultValue is Int32 || defaultValue is Int64)
						{
							this.defaultValue = defaultValue;
						}
						else if (defaultValue is String)
						{
							string longValue = (string)defaultValue;
							if (!string.IsNullOrEmpty(longValue))
							{
								// Numeric strings are stored as long, while typed values keep
								// their original integer type. For example, "5" is stored as 5L,
								// but an Int32 5 stays an Int32.
								this.defaultValue = Int64.Parse(longValue);
							}
						}
						else if (defaultValue != null)
						{
							throw new InvalidCastException(String.Format(Messages.InvalidDefaultValue, key, "byte, short, int or long"));
						}
						break;
					default:
						// Other value types store the default without any check.
						this.defaultValue = defaultValue;
						break;
				}
			}
		}

		/// <summary>
		/// Gets the type of the custom field with wich you can create an MetaInfo instance
		/// </summary>
		public MetaValueTypes ValueType
		{
			get { return this.type; }
		}

		/// <summary>
		/// Gets the name of the custom field with wich you can create an MetaInfo instance
		/// </summary>
		public string Key
		{
			get { return this.key; }
		}

		/// <summary>
		/// Use to get the display caption of the field. The actual MetdaType.Key will be in the format "my_field" while the Caption will be "my field".
		/// </summary>
		public string Caption
		{
			// Every underscore becomes a space. For example, "Publication_Date" becomes
			// "Publication Date".
			get { return Key.Replace('_', ' '); }
		}

		/// <summary>
		/// Indicates whether the current field is eligible for showing in the input controls
		/// </summary>
		public bool Visible
		{
			get
			{ return this.visible; }
		}

		/// <summary>
		/// Indicates whether the current field is eligible for sorting
		/// </summary>
		public bool Sortable
		{
			get { return this.sortable; }
		}

		/// <summary>
		/// Indicates whether the current field is eligible for searching
		/// </summary>
		public bool Searchable
		{
			get { return this.searchable; }
		}

		/// <summary>
		/// Indicates whether the current field is mandatory
		/// </summary>
		public bool Mandatory
		{
			get { return this.mandatory; }
		}

		public bool Localizable
		{
			get { return this.localizable; }
		}

		/// <summary>
		/// Gets the default value of the field, if applicable
		/// </summary>
		public object DefaultValue
		{
			get
			{
				// Expression defaults are evaluated again on every read, so the result can change
				// between calls.
				if (defaultValue is IMetaDataExpression)
				{
					return ((IMetaDataExpression)defaultValue).Evaluate();
				}
				return defaultValue;
			}
		}
	}
}
