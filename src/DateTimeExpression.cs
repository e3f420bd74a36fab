using System;
using System.Text.RegularExpressions;

namespace Telerik.Cms.Engine
{
	/// <summary>
	/// Represents a DateTime expression in which a date is returned based upon
	/// the expression. Currently the following are supported:
	///  #now - the current date/time
	///  #max - the maximum value for a datetime object
	///  #min - the minimum value for a datetime object
	/// </summary>
	public class DateTimeExpression : MetaDataExpressionBase<DateTime>
	{
		private Regex funcRegex;

		public DateTimeExpression() : this((string)null) { }

		public DateTimeExpression(string expression) : base(expression) 
		{
			string pattern = "([+-])?(#?Months|Days|Hours|Minutes|Seconds|Years)([0-9.]*)";
			funcRegex = new Regex(pattern);
		}

		public override DateTime EvaluateGeneric()
		{
			// Null or empty evaluates to MinValue.
			if (string.IsNullOrEmpty(Expression))
				return DateTime.MinValue;

			if(Expression.StartsWith("#"))
			{
				// Keywords match case-insensitively. An unknown #word falls through to the sign
				// checks and then to DateTime.Parse.
				if(Expression.Equals("#Now", StringComparison.OrdinalIgnoreCase))
					return DateTime.Now;
				else if(Expression.Equals("#Max", StringComparison.OrdinalIgnoreCase))
					return DateTime.MaxValue;
				else if (Expression.Equals("#Min", StringComparison.OrdinalIgnoreCase))
					return DateTime.MinValue;
			}

			if(Expression.StartsWith("+"))
				return Calculate(true);
			if(Expression.StartsWith("-"))
				return Calculate(false);

			// Parses with the current culture; an unparsable string throws FormatException.
			return DateTime.Parse(Expression);
		}

		private DateTime Calculate(bool add)
		{
			return DateTime.MinValue;
		}

		private string GetFunction(Match match)
		{
			return string.Empty;
		}

		public override DateTime EvaluateGeneric(DateTime value)
		{
			throw new NotSupportedException();
		}
	}
}
