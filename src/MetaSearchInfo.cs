namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Describes a meta filter.
	/// </summary>
	public struct MetaSearchInfo : IMetaSearchInfo
	{
		private MetaValueTypes type;
		private string key;
		private object value;
		private SearchCondition condition;
		private JoinType joinType;

		/// <summary>
		/// Creates a new MetaSearchInfo with <see cref="SearchCondition.Equal"/>
		/// </summary>
		/// <param name="type">The value type of a meta key</param>
		/// <param name="key">The meta key</param>
		/// <param name="value">The value of the given meta key</param>
		public MetaSearchInfo(MetaValueTypes type, string key, object value)
		{
			// The simple form compares for equality and joins to the previous conditions with And.
			this.type = type;
			this.key = key;
			this.value = value;
			this.condition = SearchCondition.Equal;
			this.joinType = JoinType.And;
		}

		/// <summary>
		/// Creates a new MetaSearchInfo with <see cref="SearchCondition.Equal"/>
		/// </summary>
		/// <param name="type">The value type of a meta key</param>
		/// <param name="key">The meta key</param>
		/// <param name="value">The value of the given meta key</param>
		/// <param name="joinType">The <see cref="JoinType"/> in the from string and the previous filter conditions</param>
		public MetaSearchInfo(MetaValueTypes type, string key, object value, JoinType joinType) :
			this(type, key, value)
		{
			// Only the join type differs from the simple form. The condition stays Equal.
			this.joinType = joinType;
		}

		/// <summary>
		/// Creates a new MetaSearchInfo
		/// </summary>
		/// <param name="type">The value type of a meta key</param>
		/// <param name="key">The meta key</param>
		/// <param name="value">The value of the given meta key</param>
		/// <param name="condition">The <see cref="SearchCondition"/> between the given meta key and its given value</param>
		public MetaSearchInfo(MetaValueTypes type, string key, object value, SearchCondition condition) :
			this(type, key, value)
		{
			// Only the condition differs from the simple form. The join type stays And.
			this.condition = condition;
		}

		/// <summary>
		/// Creates a new MetaSearchInfo
		/// </summary>
		/// <param name="type">The value type of a meta key</param>
		/// <param name="key">The meta key</param>
		/// <param name="value">The value of the given meta key</param>
		/// <param name="condition">The <see cref="SearchCondition"/> between the given meta key and its given value</param>
		/// <param name="joinType">The <see cref="JoinType"/> in the from string and the previous filter conditions</param>
		public MetaSearchInfo(MetaValueTypes type, string key, object value, SearchCondition condition, JoinType joinType) :
			this(type, key, value, condition)
		{
			this.joinType = joinType;
		}

		/// <summary>
		/// Gets the value type of <see cref="key"/>
		/// </summary>
		public MetaValueTypes ValueType
		{
			get { return this.type; }
		}

		/// <summary>
		/// Gets the meta key
		/// </summary>
		public string Key
		{
			get { return this.key; }
		}

		/// <summary>
		/// Gets the value of the given meta key
		/// </summary>
		public object Value
		{
			get { return this.value; }
		}

		/// <summary>
		/// Gets the <see cref="SearchCondition"/> between the given meta key and its given value.
		/// </summary>
		public SearchCondition Condition
		{
			get { return this.condition; }
		}

		/// <summary>
		/// Gets the <see cref="JoinType"/> in the from string and the previous filter conditions.
		/// </summary>
		public JoinType JoinType
		{
			get { return this.joinType; }
		}
	}
}
