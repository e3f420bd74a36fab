using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// Filtering, sorting and paging of the provider's records.
	/// </summary>
	internal static class ContentQuery
	{
		#region Filters

		/// <summary>
		/// One condition of a filter. Equal conditions on the same key (not joined with Or) are
		/// merged into one term that matches any of their values, as are values joined with In.
		/// </summary>
		private sealed class Term
		{
			public string Key;
			public SearchCondition Condition;
			public JoinType Join;
			public MetaValueTypes ValueType;
			public bool AnyOf;
			public readonly List<object> Values = new List<object>();
		}

		/// <summary>
		/// Tells whether the item meets the filter. The terms are combined from left to right: a
		/// term joined with Or is or-ed with the result so far, every other term is and-ed.
		/// </summary>
		public static bool Matches(ContentItem item, IMetaSearchInfo[] filter, IDictionary<string, IMetaInfo> metaKeys)
		{
			if (filter == null || filter.Length == 0)
				return true;

			List<Term> terms = new List<Term>();
			foreach (IMetaSearchInfo info in filter)
			{
				if (info == null || string.IsNullOrEmpty(info.Key))
					continue;
				bool anyOf = (info.Condition == SearchCondition.Equal || info.JoinType == JoinType.In) && info.JoinType != JoinType.Or;
				Term term = null;
				if (anyOf)
				{
					term = terms.Find(delegate(Term t)
					{
						return t.AnyOf && t.Condition == info.Condition && string.Equals(t.Key, info.Key, StringComparison.OrdinalIgnoreCase);
					});
				}
				if (term == null)
				{
					term = new Term();
					term.Key = info.Key;
					term.Condition = info.Condition;
					term.Join = info.JoinType;
					term.ValueType = info.ValueType;
					term.AnyOf = anyOf;
					terms.Add(term);
				}
				IEnumerable list = info.Value as IEnumerable;
				if (info.JoinType == JoinType.In && list != null && !(info.Value is string) && !(info.Value is byte[]))
				{
					foreach (object value in list)
						term.Values.Add(value);
				}
				else
				{
					term.Values.Add(info.Value);
				}
			}

			bool result = true;
			for (int i = 0; i < terms.Count; i++)
			{
				Term term = terms[i];
				object stored = GetField(item, term.Key, metaKeys);
				MetaValueTypes type = GetValueType(term.Key, stored, term.ValueType, metaKeys);
				bool match = Evaluate(stored, type, term.Condition, term.Values);
				if (i == 0)
					result = match;
				else if (term.Join == JoinType.Or)
					result = result || match;
				else
					result = result && match;
			}
			return result;
		}

		/// <summary>
		/// Compares a stored value with the values of a condition. Both sides are converted to the
		/// value type first, so raw strings match typed values. Text compares without regard to
		/// case. NotEqual holds when no value is equal; the other conditions when any value
		/// satisfies them.
		/// </summary>
		public static bool Evaluate(object stored, MetaValueTypes type, SearchCondition condition, IList<object> values)
		{
			object left = Normalize(stored, type);
			switch (condition)
			{
				case SearchCondition.Null:
					return IsNull(left);
				case SearchCondition.NotNull:
					return !IsNull(left);
				case SearchCondition.NotEqual:
					return !AnyEqual(left, type, values);
				case SearchCondition.Like:
					if (IsNull(left))
						return false;
					string text = left as string ?? Convert.ToString(left, CultureInfo.CurrentCulture);
					foreach (object value in values)
					{
						if (value != null && IsLike(text, Convert.ToString(value, CultureInfo.CurrentCulture)))
							return true;
					}
					return false;
				case SearchCondition.LessThen:
				case SearchCondition.LessOrEqual:
				case SearchCondition.GreaterThen:
				case SearchCondition.GreaterOrEqual:
					if (IsNull(left))
						return false;
					foreach (object value in values)
					{
						object right = Normalize(value, type);
						if (right == null)
							continue;
						int c = Compare(left, right);
						if ((condition == SearchCondition.LessThen && c < 0) ||
							(condition == SearchCondition.LessOrEqual && c <= 0) ||
							(condition == SearchCondition.GreaterThen && c > 0) ||
							(condition == SearchCondition.GreaterOrEqual && c >= 0))
							return true;
					}
					return false;
				default:
					return AnyEqual(left, type, values);
			}
		}

		private static bool AnyEqual(object left, MetaValueTypes type, IList<object> values)
		{
			foreach (object value in values)
			{
				if (value == null)
				{
					if (IsNull(left))
						return true;
					continue;
				}
				object right = Normalize(value, type);
				if (left != null && right != null && Compare(left, right) == 0)
					return true;
			}
			return false;
		}

		private static bool IsNull(object value)
		{
			return value == null || (value is string && ((string)value).Length == 0);
		}

		/// <summary>
		/// A pattern with the wildcards % (any text) or _ (one character) must match the whole
		/// text; a pattern without wildcards matches when the text contains it.
		/// </summary>
		private static bool IsLike(string text, string pattern)
		{
			if (pattern.IndexOf('%') < 0 && pattern.IndexOf('_') < 0)
				return CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, pattern, CompareOptions.IgnoreCase) >= 0;
			StringBuilder regex = new StringBuilder("^");
			foreach (char c in pattern)
			{
				if (c == '%')
					regex.Append(".*");
				else if (c == '_')
					regex.Append('.');
				else
					regex.Append(Regex.Escape(c.ToString()));
			}
			regex.Append('$');
			return Regex.IsMatch(text, regex.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		/// <summary>
		/// Converts a value to the form in which values of the type are compared: text, a double,
		/// a date, a boolean or a Guid. Returns null for a value that cannot be converted.
		/// </summary>
		private static object Normalize(object value, MetaValueTypes type)
		{
			if (value == null || value == DBNull.Value)
				return null;
			string text = value as string;
			switch (type)
			{
				case MetaValueTypes.Integer:
				case MetaValueTypes.FloatingPoint:
					if (text != null)
					{
						double d;
						if (double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out d) ||
							double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
							return d;
						return null;
					}
					return IsNumber(value) ? (object)Convert.ToDouble(value, CultureInfo.InvariantCulture) : null;
				case MetaValueTypes.DateTime:
					if (text != null)
					{
						DateTime date;
						if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ||
							DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
							return date;
						return null;
					}
					return value is DateTime ? value : null;
				case MetaValueTypes.Boolean:
					if (text != null)
					{
						bool b;
						if (bool.TryParse(text.Trim(), out b))
							return b;
						double d;
						if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
							return d != 0;
						return null;
					}
					if (value is bool)
						return value;
					return IsNumber(value) ? (object)(Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0) : null;
				case MetaValueTypes.Guid:
					if (text != null)
					{
						try
						{
							return new Guid(text.Trim());
						}
						catch (FormatException)
						{
							return null;
						}
					}
					return value is Guid ? value : null;
				case MetaValueTypes.Binary:
					return value is byte[] ? Convert.ToBase64String((byte[])value) : text;
				default:
					return text ?? Convert.ToString(value, CultureInfo.CurrentCulture);
			}
		}

		private static bool IsNumber(object value)
		{
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return !value.GetType().IsEnum;
				default:
					return false;
			}
		}

		/// <summary>
		/// The type by which a key is compared: the declared type of the meta key, else the type
		/// of the stored value, else the type given with the condition.
		/// </summary>
		private static MetaValueTypes GetValueType(string key, object stored, MetaValueTypes given, IDictionary<string, IMetaInfo> metaKeys)
		{
			IMetaInfo info = FindMetaInfo(key, metaKeys);
			if (info != null)
				return info.ValueType;
			if (stored == null)
				return given;
			if (stored is DateTime)
				return MetaValueTypes.DateTime;
			if (stored is bool)
				return MetaValueTypes.Boolean;
			if (stored is Guid)
				return MetaValueTypes.Guid;
			if (stored is byte[])
				return MetaValueTypes.Binary;
			if (IsNumber(stored))
				return MetaValueTypes.FloatingPoint;
			return MetaValueTypes.ShortText;
		}

		#endregion

		#region Fields

		public static IMetaInfo FindMetaInfo(string key, IDictionary<string, IMetaInfo> metaKeys)
		{
			IMetaInfo info;
			if (metaKeys.TryGetValue(key, out info))
				return info;
			foreach (KeyValuePair<string, IMetaInfo> entry in metaKeys)
			{
				if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
					return entry.Value;
			}
			return null;
		}

		/// <summary>
		/// Gets the value of a meta key of the item or, when no meta key has that name, of one of
		/// the item's own properties.
		/// </summary>
		public static object GetField(ContentItem item, string key, IDictionary<string, IMetaInfo> metaKeys)
		{
			IMetaInfo info = FindMetaInfo(key, metaKeys);
			if (info != null)
				return item.GetMetaData(info.Key);
			switch (key.ToUpperInvariant())
			{
				case "ID": return item.ID;
				case "PARENTID": return item.ParentID;
				case "MIMETYPE": return item.MimeType;
				case "STATUS": return item.Status;
				case "DATECREATED": return item.DateCreated;
				case "DATEMODIFIED": return item.DateModified;
				case "URL": return item.Url;
				case "ITEMINFO": return item.ItemInfo;
				case "OWNER": return item.Owner;
				default: return item.GetMetaData(key);
			}
		}

		/// <summary>
		/// Gets the value of a property of a comment by its name; DateCreated is the creation date.
		/// </summary>
		public static object GetField(CommentItem comment, string key)
		{
			switch (key.ToUpperInvariant())
			{
				case "ID": return comment.ID;
				case "DATECREATED": return comment.DateCreated;
				case "TEXT": return comment.Text;
				case "AUTHOR": return comment.Author;
				case "EMAIL": return comment.Email;
				case "WEBSITE": return comment.WebSite;
				case "IPADDRESS": return comment.IpAddress;
				case "OWNER": return comment.Owner;
				case "VISIBLE": return comment.Visible;
				case "PARENTID": return comment.ContentID;
				default: return null;
			}
		}

		public static object GetField(ICategory category, string key)
		{
			switch (key.ToUpperInvariant())
			{
				case "ID": return category.ID;
				case "CATEGORYNAME": return category.CategoryName;
				case "DATECREATED": return category.DateCreated;
				case "CONTENTCOUNT": return category.ContentCount;
				case "PARENTCATEGORYID": return category.ParentCategoryID;
				default: return null;
			}
		}

		public static object GetField(ITag tag, string key)
		{
			switch (key.ToUpperInvariant())
			{
				case "ID": return tag.ID;
				case "TAGNAME": return tag.TagName;
				case "CONTENTSTAGGED": return tag.ContentsTagged;
				default: return null;
			}
		}

		#endregion

		#region Sorting and paging

		/// <summary>
		/// Sorts by a sort expression "Field [ASC|DESC]", possibly several separated by commas.
		/// The sort is stable, so an empty expression keeps the order of the list. Fields the
		/// resolver does not know have no value and so leave the order as it is.
		/// </summary>
		public static List<T> Sort<T>(List<T> list, string sortExp, Func<T, string, object> getField)
		{
			if (string.IsNullOrEmpty(sortExp) || list.Count < 2)
				return list;

			List<string> fields = new List<string>();
			List<bool> descending = new List<bool>();
			foreach (string part in sortExp.Split(','))
			{
				string[] words = part.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				fields.Add(words[0].Trim('[', ']'));
				descending.Add(words.Length > 1 && string.Equals(words[1], "DESC", StringComparison.OrdinalIgnoreCase));
			}
			if (fields.Count == 0)
				return list;

			object[][] keys = new object[list.Count][];
			int[] order = new int[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				order[i] = i;
				keys[i] = new object[fields.Count];
				for (int f = 0; f < fields.Count; f++)
					keys[i][f] = getField(list[i], fields[f]);
			}
			Array.Sort(order, delegate(int a, int b)
			{
				for (int f = 0; f < fields.Count; f++)
				{
					int c = CompareForSort(keys[a][f], keys[b][f]);
					if (c != 0)
						return descending[f] ? -c : c;
				}
				return a.CompareTo(b);
			});

			List<T> sorted = new List<T>(list.Count);
			foreach (int i in order)
				sorted.Add(list[i]);
			return sorted;
		}

		/// <summary>
		/// Orders values with nulls first; numbers as numbers, text without regard to case.
		/// </summary>
		private static int CompareForSort(object a, object b)
		{
			if (a == null || b == null)
				return a == null ? (b == null ? 0 : -1) : 1;
			return Compare(a, b);
		}

		private static int Compare(object a, object b)
		{
			if (IsNumber(a) && IsNumber(b))
				return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
			if (a is string || b is string || a.GetType() != b.GetType() || !(a is IComparable))
				return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
			return ((IComparable)a).CompareTo(b);
		}

		/// <summary>
		/// Takes the page that starts at <paramref name="from"/> (counted from 0); a
		/// <paramref name="max"/> of 0 or less takes all the rest.
		/// </summary>
		public static List<T> Page<T>(List<T> list, int from, int max)
		{
			if (from < 0)
				from = 0;
			if (from == 0 && (max <= 0 || max >= list.Count))
				return list;
			if (from >= list.Count)
				return new List<T>();
			int count = list.Count - from;
			if (max > 0 && max < count)
				count = max;
			return list.GetRange(from, count);
		}

		#endregion
	}
}
