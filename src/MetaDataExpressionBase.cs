namespace Telerik.Cms.Engine
{
	/// <summary>
	/// An abstract implementation of IMetaDataExpression.
	/// This class uses generics to specify the return and argument types for
	/// specific IMetaDataExpression implementations.
	/// </summary>
	public abstract class MetaDataExpressionBase<T> : IMetaDataExpression<T>
	{
		string expression;

		public abstract T EvaluateGeneric();
        public abstract T EvaluateGeneric(T value);

		/// <summary>
		/// Default constructor
		/// </summary>
		public MetaDataExpressionBase()
		{
		}

		/// <summary>
		/// Constructor that takes an expression
		/// </summary>
		public MetaDataExpressionBase(string expression)
		{
			this.expression = expression;
		}

		/// <summary>
		/// Gets or sets the expression
		/// </summary>
		public virtual string Expression
		{
			get { return expression; }
			set { expression = value; }
		}

		#region IMetaDataExpression Members
		/// <summary>
		/// The non-generic interface members forward to the typed overloads, so untyped callers get
		/// the same results.
		/// </summary>
		object IMetaDataExpression.Evaluate()
		{
			return EvaluateGeneric();
		}

		object IMetaDataExpression.Evaluate(object value)
		{
			// For a value-type T, null throws NullReferenceException on unboxing, and a wrong type
			// throws InvalidCastException.
			return EvaluateGeneric((T)value);
		}
		#endregion
	}
}
