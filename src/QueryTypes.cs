/*
 * Contracts for content metadata. IMetaInfo describes a field's key, caption, value type, default
 * value and flags such as sortable or mandatory. IMetaData adds a content ID and a value, and
 * IMetaSearchInfo pairs a key and value with a SearchCondition and a JoinType. MetaValueTypes
 * names eight value kinds.
 */
using System;
using System.Data.SqlTypes;


namespace Telerik.Cms.Engine
{
	#region Unsorted members declarations
	public interface IMetaData : IMetaInfo
	{
		Guid ContentID { get; set; }
		object Value { get; set; }
	}

	public interface IMetaDataExpression
	{
		string Expression { get; set; }
		object Evaluate();
		object Evaluate(object value);
	}

	/// <summary>
	/// Typed variant: implementers provide both the object-returning Evaluate methods and these
	/// generic ones.
	/// </summary>
	public interface IMetaDataExpression<T> : IMetaDataExpression
	{
		T EvaluateGeneric();
		T EvaluateGeneric(T value);
	}

	public interface IMetaInfo
	{
		MetaValueTypes ValueType { get; }
		string Key { get; }
		string Caption { get; }

		object DefaultValue { get; }
		bool Visible { get; }
		bool Sortable { get; }
		bool Searchable { get; }
		bool Mandatory { get; }
		bool Localizable { get; }
	}

	public interface IMetaSearchInfo
	{
		MetaValueTypes ValueType { get; }
		string Key { get; }
		object Value { get; }
		SearchCondition Condition { get; }
		JoinType JoinType { get; }
	}

	// Enumerations:
	public enum MetaValueTypes
	{
		ShortText,
		LongText,
		DateTime,
		Integer,
		FloatingPoint,
		Boolean,
		Guid,
		Binary
	}
	#endregion
}
