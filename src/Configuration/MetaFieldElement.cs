using System;
using System.Configuration;

namespace Telerik.Cms.Engine.Configuration
{
	/// <summary>
	/// A MetaFieldElement item. 
	/// </summary>
	public class MetaFieldElement : ConfigurationElement
	{
		#region constructors

		/// <summary>
		/// Default constructor for a meta field element.
		/// </summary>
		public MetaFieldElement()
		{
		}

		/// <summary>
		/// Creates a meta field element with the specified key and value type.
		/// </summary>
		public MetaFieldElement(string key, MetaValueTypes valueType)
		{
			Key = key;
			ValueType = valueType;
		}

		#endregion

		#region key
		/// <summary>
		/// Gets or Sets the meta key. e.g "tags" or "description".
		/// </summary>
		[ConfigurationProperty("key", IsKey=true, IsRequired=true, DefaultValue="")]
		public string Key
		{
			get
			{
				return (string)this["key"];
			}
			set
			{
				this["key"] = value;
			}
		}
		#endregion

		#region type
		/// <summary>
		/// Gets or Sets the meta field valye type. Default value : ShortText.
		/// </summary>
		[ConfigurationProperty("valueType", DefaultValue=MetaValueTypes.ShortText, IsRequired=true)]
		public MetaValueTypes ValueType
		{
			get
			{
				// Null check covers an unset value; a stored value is always an enum.
				object val = this["valueType"];
				if (val != null)
					return (MetaValueTypes)val;
				return MetaValueTypes.ShortText;
			}
			set
			{
				this["valueType"] = value;
			}
		}
		#endregion

		#region provider
		[ConfigurationProperty("providerNames", IsRequired=false, DefaultValue="")]
		public string ProviderNames
		{
			get
			{
				return (string)this["providerNames"];
			}
			set
			{
				this["providerNames"] = value;
			}
		}
		#endregion

		#region default value
		[ConfigurationProperty("defaultValue", IsRequired=false, DefaultValue="")]
		public string DefaultValue
		{
			get
			{
				return (string)this["defaultValue"];
			}
			set
			{
				this["defaultValue"] = value;
			}
		}
		#endregion

		#region visible
		[ConfigurationProperty("visible", IsRequired=false, DefaultValue=true)]
		public bool Visible
		{
			get
			{
				object val = this["visible"];
				// Unset means visible, matching the declared default of true.
				return val == null || (bool)val;
			}
			set
			{
				this["visible"] = value;
			}
		}
		#endregion

		#region searchable
		[ConfigurationProperty("searchable", IsRequired=false, DefaultValue=true)]
		public bool Searchable
		{
			get
			{
				object val = this["searchable"];
				return val == null || (bool) val;
			}
			set
			{
				this["searchable"] = value;
			}
		}
		#endregion

		#region sortable
		[ConfigurationProperty("sortable", IsRequired=false, DefaultValue=true)]
		public bool Sortable
		{
			get
			{
				object val = this["sortable"];
				return val == null || (bool)val;
			}
			set
			{
				this["sortable"] = value;
			}
		}
		#endregion

		#region mandatory
		[ConfigurationProperty("mandatory", IsRequired=false, DefaultValue=false)]
		public bool Mandatory
		{
			get
			{
				object val = this["mandatory"];
				// Unset means not mandatory.
				return val != null && (bool)val;
			}
			set
			{
				this["mandatory"] = value;
			}
		}
		#endregion

		#region localizable
		private bool localizableInConfig;

		protected override void DeserializeElement(System.Xml.XmlReader reader, bool serializeCollectionKey)
		{
			localizableInConfig = reader.GetAttribute("localizable") != null;
			base.DeserializeElement(reader, serializeCollectionKey);
		}

		[ConfigurationProperty("localizable", IsRequired=false, DefaultValue=false)]
		public bool Localizable
		{
			get
			{
				object val = this["localizable"];
				// Without an explicit value, text fields (ShortText or LongText) are localizable
				// and all other types are not; the declared default of false therefore is not what
				// an unset attribute returns when the value is null or comes from that default.
				if (val == null || (ElementInformation.Properties["localizable"].ValueOrigin == PropertyValueOrigin.Default && !localizableInConfig))
				{
					if(ValueType == MetaValueTypes.ShortText || ValueType == MetaValueTypes.LongText)
						return true;
					return false;
				}
				return (bool)val;
			}
			set
			{
				this["localizable"] = value;
			}
		}
		#endregion
	}
}
