using System;
using System.Collections.Generic;
using Telerik.Cms.Engine.Resources;
namespace Telerik.Cms.Engine.ContentViewFiltering {
/// <summary>
/// A filter Statement representation
/// </summary>
	public class ContentFilterStatement : IContentFilterStatement {
			/// <summary>
			/// Initializes a new instance of the <see cref="ContentFilterStatement"/> class.
			/// </summary>
		public ContentFilterStatement() {
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ContentFilterStatement"/> class.
		/// </summary>
		public ContentFilterStatement( string leftOperand, string rightOperand, ContentFilter.Condition condition, ContentFilter.JoinType joinType ) {
			// Both operands are trimmed, so passing null for either throws NullReferenceException.
			_leftOperand = leftOperand.Trim();
			_rightOperand = rightOperand.Trim();
			_condition = condition;
			_joinType = joinType;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ContentFilterStatement"/> class.
		/// </summary>
		public ContentFilterStatement( string leftOperand, string rightOperand, ContentFilter.Condition condition ) {
			_leftOperand = leftOperand.Trim();
			_rightOperand = rightOperand.Trim();
			_condition = condition;
			// JoinType defaults to And when it is not given.
			_joinType = ContentFilter.JoinType.And;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ContentFilterStatement"/> class.
		/// </summary>
		public ContentFilterStatement( string leftOperand, ContentFilter.Condition condition ) {
			_leftOperand = leftOperand.Trim();
			_condition = condition;
			// Conditions built without a right operand get an empty string, not null, so
			// GetRightOperandWithoutSyntax does not throw for them.
			_rightOperand = "";
			_joinType = ContentFilter.JoinType.And;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ContentFilterStatement"/> class.
		/// </summary>
		public ContentFilterStatement( string leftOperand, ContentFilter.Condition condition, ContentFilter.JoinType joinType ) {
			_leftOperand = leftOperand.Trim();
			_condition = condition;
			_joinType = joinType;
			_rightOperand = "";
		}
		public ContentFilter.JoinType JoinType {
			get {
				return _joinType;
			}
			set {
				_joinType = value;
			}
		}
		/// <summary>
		/// Gets the right operand without replacing wildcards
		/// </summary>
		/// <returns></returns>
		public string GetRightOperandWithoutSyntax() {
			// Only the parameterless constructor can leave RightOperand null, because the setter
			// trims and so rejects null.
			if ( RightOperand == null ) {
				throw new Exception( Messages.RightOperandCannotBeNull );
			}
			string result = RightOperand;
			// Removes parentheses and double quotes: ("a","b") becomes a,b.
			result = result.Replace( "(", "" );
			result = result.Replace( ")", "" );
			result = result.Replace( "\"", "" );
			return result;
		}
		private ContentFilter.Condition _condition;
		/// <summary>
		/// Statemet left operand
		/// </summary>
		/// <value></value>
		public string LeftOperand {
			get {
				return _leftOperand;
			}
			set {
				// The setter trims, so assigning null throws.
				_leftOperand = value.Trim();
			}
		}
		private string _leftOperand;
		/// <summary>
		/// Statemet right operand
		/// </summary>
		/// <value></value>
		public string RightOperand {
			get {
				return _rightOperand;
			}
			set {
				_rightOperand = value.Trim();
			}
		}
		private string _rightOperand;
		/// <summary>
		/// Statements condtion
		/// </summary>
		/// <value></value>
		public ContentFilter.Condition Condition {
			get {
				return _condition;
			}
			set {
				_condition = value;
			}
		}
		private ContentFilter.JoinType _joinType;
	}
/// <summary>
/// Holds all definition of all existing extensions for filtering
/// </summary>
	public static class ContentFilter {
		/// <summary>
		/// Gets the join types.
		/// </summary>
		/// <returns></returns>
		public static Dictionary<JoinType, string> GetJoinTypeDictionary() {
			// A fresh dictionary is built on each call, so changes made by one caller are not seen
			// by another.
			Dictionary<JoinType, string> result = new Dictionary<JoinType, string>();
			result.Add( JoinType.And, "AND" );
			result.Add( JoinType.Or, "OR" );
			return result;
		}
		public enum JoinType {
			And,
			Or
		}
		/// <summary>
		/// Gets the condition dictionary.
		/// </summary>
		/// <returns></returns>
		public static Dictionary<Condition, string> GetConditionDictionary() {
			// Every Condition member has an entry. A new member needs one here too, or indexer
			// lookups for it throw KeyNotFoundException.
			Dictionary<Condition, string> result = new Dictionary<Condition, string>();
			result.Add( Condition.Equal, "=" );
			result.Add( Condition.NotEqual, "<>" );
			result.Add( Condition.GreaterThan, ">" );
			result.Add( Condition.LessThan, "<" );
			result.Add( Condition.GreaterOrEqual, ">=" );
			result.Add( Condition.LessOrEqual, "<=" );
			result.Add( Condition.In, "IN" );
			result.Add( Condition.Like, "LIKE" );
			result.Add( Condition.Null, "ISNULL" );
			result.Add( Condition.NotNull, "ISNOTNULL" );
			return result;
		}
		/// <summary>
		/// Members take implicit values 0–9 in declaration order. Inserting one in the middle
		/// shifts the numbers of all later members.
		/// </summary>
		public enum Condition {
			Equal,
			NotEqual,
			GreaterThan,
			LessThan,
			GreaterOrEqual,
			LessOrEqual,
            In,
            Like,
            Null,
			NotNull
		}
		public enum ExpressionElement {
			LeftOperand,
			RightOperand,
            Condition,
			JoinType,
			StatementEnd
		}
	        /// <summary>
        /// Filter types definition
        /// </summary>
		public enum SupportedFilterTypes {
            /// <summary>
            /// Primary key filtering
            /// </summary>
					PrimaryKey,
            /// <summary>
            /// Meta filter - custom meta fields with corresponding values
            /// </summary>
					MetaFilter,
            /// <summary>
            /// Parent id filtDering
            /// </summary>
					ParentFilter,
            /// <summary>
            /// Tag id filtering
            /// </summary>
					TagFilter,
            /// <summary>
            /// Category id filtering
            /// </summary>
			CategoryFilter
		}
	}
}
