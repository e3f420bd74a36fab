/*
 * Keeps an IFilterableContentControl's text filter expression in sync with structured filters:
 * statements are added by appending text, and removed by parsing the text, dropping the matches
 * and rebuilding the rest. The control's FilterExpression is the only persistent copy of the
 * filter; each operation first reads it, then normalizes its whitespace, parentheses and quotes,
 * then writes it back. ParseInternal tokenizes the text into statements with a small state
 * machine. The Parse* methods read typed views (meta searches, tag ids, tag name, parent ids,
 * categories) from those statements. Problems found while parsing are collected in FilterErrors
 * rather than thrown, and IsFilterValid gathers them by running every parser.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Telerik.Cms.Engine.Resources;

namespace Telerik.Cms.Engine.ContentViewFiltering
{
    /// <summary>
    /// Provides the functionality to add, remove and parse filter statements in the
    /// filter expression of an <see cref="IFilterableContentControl"/>.
    /// </summary>
    public class ContentFilterBuilder
    {
        #region Private Fields
        /// <summary>
        /// The control whose FilterExpression is read and rewritten by every operation; the builder
        /// keeps no separate copy of the expression between calls.
        /// </summary>
        private IFilterableContentControl filterableControl;
        /// <summary>
        /// Scratch buffer used only while appending a statement; AddFilterInternal reloads it from
        /// the control's expression on each call, so its contents between calls are never relied
        /// on.
        /// </summary>
        private StringBuilder stringBuilder;
        /// <summary>
        /// Maps every left operand the parser accepts to its filter kind: the provider's meta keys
        /// plus ID, Tag.ID, Tag.Name and ParentID. Category is accepted only when the provider
        /// exposes it as a meta key.
        /// </summary>
        private Dictionary<string, ContentFilter.SupportedFilterTypes> supportedLeftOperands;
        /// <summary>
        /// Created lazily by FilterErrors, so use the property rather than this field.
        /// </summary>
        private List<string> filterErrors;
        /// <summary>
        /// Controls whether the tokenizer checks left operands against supportedLeftOperands; it
        /// starts as true and nothing in this class changes it.
        /// </summary>
        private bool verifyLeftOperands = true;
        #endregion

        #region Properties
        /// <summary>
        /// Gets a collection of errors during the filter expression parsing.
        /// </summary>
        /// <value>The filter errors.</value>
        public List<string> FilterErrors
        {
            // Creates the list on first access, so callers never see null.
            get 
            {
                // The list is cached in the field, so errors accumulate across calls until
                // something clears it.
                if (this.filterErrors == null)
                {
                    // A fresh, empty list is created only once per builder.
                    this.filterErrors = new List<string>();
                }
                // Returns the live list rather than a copy, so callers that add to or clear it
                // affect later validity checks.
                return this.filterErrors; 
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current filter is valid.
        /// </summary>
        /// <value><c>true</c> if the current filter is valid; otherwise, <c>false</c>.</value>
        public bool IsFilterValid
        {
            // Validity is recomputed on every read by re-parsing the whole expression, so the
            // result always reflects the current FilterExpression.
            get 
            {
                // Clearing first drops errors left by earlier calls; without it, one old error
                // would keep the filter invalid forever.
                this.FilterErrors.Clear();
                // Each parser records its problems in FilterErrors; their return values are
                // discarded here. ParseParentsFilter throws, rather than recording, for ParentID
                // conditions other than Equal, Null and In, so reading this property can throw.
                this.ParseCategories();
                // Parses with keyword replacement on, so #now and #today are also substituted
                // during validation.
                this.ParseMetaFieldsFilter();
                // Records Guid format errors for ParentID values and returns null on the first bad
                // one.
                this.ParseParentsFilter();
                // Records Guid errors and unsupported conditions for Tag.ID statements.
                this.ParseTagsFilter();
                // Records an error for any Tag.Name statement whose condition is not Equal.
                this.ParseTagFilter();

                // Valid means no parser recorded anything; for example, one unknown left operand
                // leaves one error and yields false.
                return this.FilterErrors.Count == 0; 
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ContentFilterBuilder"/> class.
        /// </summary>
        /// <param name="filterableControl">The filterable control.</param>
        public ContentFilterBuilder(IFilterableContentControl filterableControl)
        {
            // Normalizes the control's expression before anything else reads it. A null expression
            // makes EnsureFilterExpressionSyntax throw ArgumentNullException, so the constructor
            // fails.
            filterableControl.FilterExpression = EnsureFilterExpressionSyntax(filterableControl.FilterExpression);
            // Must be assigned before InitializeSupportedLeftOperands, which reads ProviderName
            // through this field.
            this.filterableControl = filterableControl;
            // Starts the scratch buffer with the normalized expression, although AddFilterInternal
            // reloads it before each append.
            this.stringBuilder = new StringBuilder(filterableControl.FilterExpression);
            // Loads the operand table once; meta keys added to the provider later are not picked
            // up by this instance.
            this.InitializeSupportedLeftOperands();
        }

        /// <summary>
        /// Initializes the supported left operands.
        /// </summary>
        private void InitializeSupportedLeftOperands()
        {
            // Rebuilt from scratch, so calling this again discards earlier entries instead of
            // duplicating them.
            this.supportedLeftOperands = new Dictionary<string,ContentFilter.SupportedFilterTypes>();
            // Meta keys are per provider, so the control's ProviderName decides which meta fields
            // can be filtered on.
            ContentManager manager = new ContentManager(this.filterableControl.ProviderName);
            // Each meta key becomes a supported left operand of the MetaFilter kind.
            IDictionary<string, IMetaInfo> metaValues = manager.MetaKeys;
            foreach(KeyValuePair<string, IMetaInfo> pair in metaValues)
            {
                // Dictionary.Add throws on a duplicate key, so a meta key named ID, Tag.ID,
                // Tag.Name or ParentID makes the Add calls below throw.
                supportedLeftOperands.Add(pair.Key, ContentFilter.SupportedFilterTypes.MetaFilter);
            }
            // The fixed operands are added after the meta keys; the builder's own parsers handle
            // Tag.ID, Tag.Name and ParentID by these exact names.
            this.supportedLeftOperands.Add("ID", ContentFilter.SupportedFilterTypes.PrimaryKey);
            // Tag.ID values are parsed as Guids by ParseTagsFilter.
            this.supportedLeftOperands.Add("Tag.ID", ContentFilter.SupportedFilterTypes.TagFilter);
            // Tag.Name values are quoted on write by ValueNeedsQuotations(string) and read back by
            // ParseTagFilter.
            this.supportedLeftOperands.Add("Tag.Name", ContentFilter.SupportedFilterTypes.TagFilter);
            // ParentID values are parsed as Guids by ParseParentsFilter.
            this.supportedLeftOperands.Add("ParentID", ContentFilter.SupportedFilterTypes.ParentFilter);
        }
        #endregion

        #region Public Methods
        #region CRUD
        /// <summary>
        /// Adds the specified filter to the expression of the <see cref="IFilterableContentControl"/>.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public virtual void AddFilter(IMetaSearchInfo filter)
        {
            // Wraps the single filter so the array overload does the validation, replacement and
            // append.
            this.AddFilter(new IMetaSearchInfo[] { filter });
        }

        /// <summary>
        /// Adds the specified filter to the expression of the <see cref="IFilterableContentControl"/>.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public virtual void AddFilter(IMetaSearchInfo[] filters)
        {
            // A null array throws, but a null element reaches IsMetaSearchInfoValid, which throws
            // ArgumentNullException for it.
            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }
            // Filters are processed in order and each one is appended to the end, so the array
            // order becomes the order in the text.
            foreach (IMetaSearchInfo filter in filters)
            {
                // Rejects an empty key, a null value with a condition other than Null or NotNull,
                // and Binary values; the exception stops the loop, and filters already appended
                // stay in the expression.
                if (!this.IsMetaSearchInfoValid(filter))
                {
                    throw new ArgumentException(Messages.InvalidIMetaSearchInfo);
                }
                // Removes only statements that match this filter exactly (key, value, condition
                // and join) so that re-adding the same filter does not duplicate it.
                this.RemoveFilter(filter);
                string key = filter.Key;
                // Stays empty for Null and NotNull filters whose Value is null; those conditions
                // are written without a right operand.
                string value = "";
                if (filter.Value != null)
                {
                    // Text, DateTime and Guid values are wrapped in double quotes; numbers and
                    // booleans are written bare. For example, a ShortText value Smith becomes
                    // "Smith" with the quotes, and an Integer value 5 stays 5.
                    value = this.ValueNeedsQuotations(filter) ? ("\"" + filter.Value + "\"") : filter.Value.ToString();
                }
                // JoinType.None and any value other than Or become And.
                ContentFilter.JoinType join = this.GetContentFilterJoinType(filter);
                ContentFilter.Condition condition = this.GetContentFilterSearchCondition(filter);
                // Goes through the four-argument overload, so an In condition also removes any
                // existing In statement on the same key.
                this.AddFilterInternal(key, value, condition, join);
            }
        }

        /// <summary>
        /// Adds a filter statement to the <see cref="IFilterableContentControl"/>
        /// with the specified <see cref="IContentFilterStatement"/>.
        /// </summary>
        /// <param name="filterStatement">The filter statement.</param>
        public virtual void AddFilter(IContentFilterStatement filterStatement)
        {
            // Defaults to replacing matching statements, so adding the same statement twice does
            // not duplicate it.
            this.AddFilter(new IContentFilterStatement[] { filterStatement }, true);
        }

        /// <summary>
        /// Adds the filter.
        /// </summary>
        /// <param name="filterStatement">The filter statement.</param>
        /// <param name="removeExistingStatement">if set to <c>true</c> [remove existing statement].</param>
        public virtual void AddFilter(IContentFilterStatement filterStatement, bool removeExistingStatement)
        {
            // Wraps the single statement so the array overload handles it.
            this.AddFilter(new IContentFilterStatement[] { filterStatement }, removeExistingStatement);
        }

        /// <summary>
        /// Adds a filter statement to the <see cref="IFilterableContentControl"/>
        /// with the specified <see cref="IContentFilterStatement"/> array.
        /// </summary>
        /// <param name="filterStatements">The filter statements.</param>
        public virtual void AddFilter(IContentFilterStatement[] filterStatements)
        {
            // Checks for null here even though the overload it calls checks again.
            if (filterStatements == null)
            {
                throw new ArgumentNullException("filterStatements");
            }
            // Removal of existing matches is on by default.
            this.AddFilter(filterStatements, true);
        }

        /// <summary>
        /// Adds the filter.
        /// </summary>
        /// <param name="filterStatements">The filter statements.</param>
        /// <param name="removeExistingStatement">if set to <c>true</c> [remove existing statement].</param>
        public virtual void AddFilter(IContentFilterStatement[] filterStatements, bool removeExistingStatement)
        {
            // Each element is handled in turn; a null element throws from RemoveFilter or the
            // validity check.
            if (filterStatements == null)
            {
                throw new ArgumentNullException("filterStatements");
            }
            foreach (IContentFilterStatement filterStatement in filterStatements)
            {
                // Removal runs before validation, so an invalid statement still removes its
                // existing matches before the ArgumentException is thrown.
                if (removeExistingStatement)
                {
                    // For conditions other than In this removes the first statement with the same
                    // left operand, condition and right operand text; for In it removes the first
                    // In statement on the same left operand, whatever its list.
                    this.RemoveFilter(filterStatement);
                }
                // Rejects an empty left operand, and an empty right operand unless the condition
                // is Null or NotNull.
                if (!this.IsContentFilterStatementValid(filterStatement))
                {
                    throw new ArgumentException(Messages.ContentFilterStatementIsNotValid);
                }
                // Only Tag.Name and Category values are quoted here; for example, right operand
                // news with left operand Category becomes "news" with the quotes. Other values are
                // written exactly as given.
                string rightOperand = this.ValueNeedsQuotations(filterStatement.LeftOperand) ? string.Format("\"{0}\"", filterStatement.RightOperand) : filterStatement.RightOperand;
                // Passing the flag on means that, when it is false, a second In statement on the
                // same key is appended next to the existing one instead of replacing it.
                this.AddFilterInternal(filterStatement.LeftOperand, rightOperand, filterStatement.Condition, filterStatement.JoinType, removeExistingStatement);
            }
        }

        /// <summary>
        /// Removes the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public virtual void RemoveFilter(IMetaSearchInfo filter)
        {
            // Wraps the single filter so the array overload does the matching.
            this.RemoveFilter(new IMetaSearchInfo[] { filter });
        }

        /// <summary>
        /// Removes the specified filter from the current list of filters.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public virtual void RemoveFilter(IMetaSearchInfo[] filters)
        {
            // A null element throws from IsMetaSearchInfoValid.
            if (filters == null)
            {
                throw new ArgumentNullException("filters");
            }
            foreach (IMetaSearchInfo filter in filters)
            {
                // Re-parses for each filter because removing the previous filter rewrote the
                // expression. Keywords are not replaced, so #now and #today compare and rebuild as
                // they are written.
                List<IContentFilterStatement> statements = this.ParseInternal(false);
                // Validates after parsing, so an invalid filter throws before any of its matches
                // are removed.
                if (!this.IsMetaSearchInfoValid(filter))
                {
                    throw new ArgumentException(Messages.InvalidIMetaSearchInfo);
                }

                // Iterates over a parsed copy, so rewriting the expression inside the loop does
                // not disturb the enumeration.
                foreach (IContentFilterStatement statement in statements)
                {
                    // Matches only when key, value text (compared without its quoting), condition
                    // and join all agree.
                    if (this.AreFiltersEqual(filter, statement))
                    {
                        // Each match triggers its own parse and rebuild of the whole expression.
                        this.RemoveFilter(statement);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the filter.
        /// </summary>
        /// <param name="filterStatement">The filter statement.</param>
        public virtual void RemoveFilter(IContentFilterStatement filterStatement)
        {
            // Checks for null here because the array overload does not check its elements.
            if (filterStatement == null)
            {
                throw new ArgumentNullException("filterStatement");
            }
            // Delegates to the array overload, which rebuilds the expression even when nothing
            // matches.
            this.RemoveFilter(new IContentFilterStatement[] { filterStatement} );
        }
        
        /// <summary>
        /// Removes the filter.
        /// </summary>
        /// <param name="removalStatements">The removal statements.</param>
        public virtual void RemoveFilter(IContentFilterStatement[] removalStatements)
        {
            // The expression is parsed once for the whole batch, and the removals act on that
            // list.
            if (removalStatements == null)
            {
                throw new ArgumentNullException("removalStatements");
            }
            // Keywords are not replaced, so when the remaining statements are rebuilt, #now and
            // #today are written back as keywords rather than as fixed dates.
            List<IContentFilterStatement> statements = this.ParseInternal(false);
            
            foreach (IContentFilterStatement removalStatement in removalStatements)
            {
                // Reset for each removal statement; if no statement matches, the loop ends with
                // this still false and nothing is removed.
                bool isSameStatement = false;
                // Starts at -1 because it is incremented before each comparison, so on a match it
                // holds that statement's index.
                int statementIndex = -1;
                foreach (IContentFilterStatement statement in statements)
                {
                    statementIndex = statementIndex + 1;
                    // For In, only the left operand and condition have to match, so removing an In
                    // statement removes the first In on that key whatever its list.
                    if (removalStatement.Condition == ContentFilter.Condition.In)
                    {
                        // The right operand is ignored here, which lets callers replace an In list
                        // without knowing its current contents.
                        isSameStatement = statement.LeftOperand == removalStatement.LeftOperand && statement.Condition == removalStatement.Condition;
                    }
                    else
                    {
                        // For other conditions the right operand must also match exactly, quotes
                        // and all; join types are not compared.
                        isSameStatement = statement.LeftOperand == removalStatement.LeftOperand &&
                                          statement.Condition == removalStatement.Condition &&
                                          statement.RightOperand == removalStatement.RightOperand;
                    }

                    if (isSameStatement)
                    {
                        // Stops at the first match, so each removal statement removes at most one
                        // existing statement.
                        break;
                    }
                }

                if (isSameStatement)
                {
                    // Removed from the parsed list only; the text is rewritten below.
                    statements.RemoveAt(statementIndex);
                }
            }

            // Clears the expression and re-appends every remaining statement in order. The join
            // word of the first remaining statement is dropped because the expression is empty at
            // that point, so the result is in normalized form even when nothing was removed.
            this.ClearFilter();
            // Re-adding uses the removal-enabled path, so an In statement may remove a same-key In
            // statement that was rebuilt earlier in this loop.
            this.AddFilterInternal(statements.ToArray());
        }

        /// <summary>
        /// Removes all statements, containing the specified operand.
        /// </summary>
        /// <param name="operand">The operand.</param>
        public virtual void RemoveFilter(string operand)
        {
            // A null operand throws ArgumentNullException, so the check that follows only ever
            // rejects an empty string.
            if (operand == null)
            {
                throw new ArgumentNullException("operand");
            }
            if (string.IsNullOrEmpty(operand))
            {
                throw new ArgumentException(Messages.TheOperandCannotBeAnEmptyString, "operand");
            }
            List<IContentFilterStatement> statements = this.ParseInternal(false);
            // Matches an operand used on either side: for example, removing Author drops every
            // Author statement, and removing 5 drops every statement whose right operand text is
            // exactly 5. Quoted values must be passed with their quotes.
            List<IContentFilterStatement> statementsToBeRemoved = statements.FindAll(delegate(IContentFilterStatement f) { return f.LeftOperand == operand || f.RightOperand == operand; });
            // Routes through the array overload, which removes the first match for each entry and
            // then rebuilds the expression.
            this.RemoveFilter(statementsToBeRemoved.ToArray());
        }
        #endregion

        /// <summary>
        /// Removes the filter.
        /// </summary>
        public virtual void ClearFilter()
        {
            // Resets to an empty string rather than null, because the constructor and
            // ParseInternal both require a non-null expression.
            this.filterableControl.FilterExpression = string.Empty;
        }

        /// <summary>
        /// Determines whether the current filter expression contains the passed statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>
        /// 	<c>true</c> if the filter contains the specified statement; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool FilterContainsStatement(IContentFilterStatement statement)
        {
            // Parses without keyword replacement, so a statement containing #now matches only
            // another one written with #now.
            IList<IContentFilterStatement> statements = this.ParseInternal(false);
            foreach (IContentFilterStatement item in statements)
            {
                // Unlike RemoveFilter, this comparison ignores quoting on the right operand but
                // does require the join types to match.
                if (item.LeftOperand == statement.LeftOperand &&
                    item.Condition == statement.Condition &&
                    item.GetRightOperandWithoutSyntax() == statement.GetRightOperandWithoutSyntax() &&
                    item.JoinType == statement.JoinType)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Adds the filter internal.
        /// </summary>
        /// <param name="statement">The statement.</param>
        protected void AddFilterInternal(IContentFilterStatement statement)
        {
            // Adding a null statement throws immediately; the array overload only checks its
            // elements for validity.
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }
            // Delegates to the array overload so both entry points share the error recording.
            AddFilterInternal(new IContentFilterStatement[] { statement });
        }

        /// <summary>
        /// Adds the filter internal.
        /// </summary>
        /// <param name="statements">The statements.</param>
        protected void AddFilterInternal(IContentFilterStatement[] statements)
        {
            // Rejects a null array; the validity check throws on a null element.
            if (statements == null)
            {
                throw new ArgumentNullException("statements");
            }
            foreach (IContentFilterStatement statement in statements)
            {
                // An invalid statement is recorded in FilterErrors but still appended, so that
                // RemoveFilter's rebuild keeps statements that were already in the expression.
                if (!this.IsContentFilterStatementValid(statement))
                {
                    // The right operand is passed twice because the message format takes four
                    // arguments.
                    this.FilterErrors.Add(string.Format(Messages.Statement_LeftOp_Cond_RightOp_RightOp_IsNotValid, statement.LeftOperand, statement.Condition, statement.RightOperand, statement.RightOperand));
                }
                // The four-argument overload enables removal, so In statements replace earlier
                // same-key In statements.
                this.AddFilterInternal(statement.LeftOperand, statement.RightOperand, statement.Condition, statement.JoinType);
            }
        }

        /// <summary>
        /// Adds the filter internal.
        /// </summary>
        /// <param name="leftOperand">The left operand.</param>
        /// <param name="rightOperand">The right operand.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="join"></param>
        protected void AddFilterInternal(string leftOperand, string rightOperand, ContentFilter.Condition condition, ContentFilter.JoinType join)
        {
            // Passes true, so In conditions replace an existing In on the same key.
            AddFilterInternal(leftOperand, rightOperand, condition, join, true);
        }

        /// <summary>
        /// Adds the filter.
        /// </summary>
        /// <param name="leftOperand">The left operand.</param>
        /// <param name="rightOperand">The right operand.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="join">The join.</param>
        /// <param name="removeExistingStatement"></param>
        protected void AddFilterInternal(string leftOperand, string rightOperand, ContentFilter.Condition condition, ContentFilter.JoinType join, bool removeExistingStatement)
        {
            // Only In statements are replaced here; other conditions are appended even if the same
            // statement already exists, unless the caller removed it first.
            if (condition == ContentFilter.Condition.In)
            {
                if (removeExistingStatement)
                    this.RemoveFilter(new ContentFilterStatement(leftOperand, rightOperand, condition, join));
            }

            // Reloads from the control, because RemoveFilter above or another call may have
            // rewritten the expression.
            this.stringBuilder = new StringBuilder(this.filterableControl.FilterExpression);
            // The first statement gets no join word; for example, appending Author with Equal to
            // an empty expression yields Author followed by the condition text and the value, with
            // no leading And or Or.
            string joinType = string.IsNullOrEmpty(this.filterableControl.FilterExpression) ? string.Empty : ContentFilter.GetJoinTypeDictionary()[join];
            // The condition's text comes from ContentFilter's condition dictionary, which is the
            // same table ParseCondition reads back.
            string conditionString = ContentFilter.GetConditionDictionary()[condition];
            // Null and NotNull are written as the left operand and the condition only.
            if (this.UsesRightOperand(condition))
            {
                // Only In wraps its right operand in parentheses, for example a right operand of
                // "a", "b" becomes ("a", "b").
                if (this.IsRightOperandWrapped(condition))
                {
                    this.stringBuilder.AppendFormat(" {0} {1} {2} ({3})", joinType, leftOperand, conditionString, rightOperand);
                }
                else
                {
                    this.stringBuilder.AppendFormat(" {0} {1} {2} {3}", joinType, leftOperand, conditionString, rightOperand);
                }
            }
            else
            {
                // For Null and NotNull any right operand passed in is dropped.
                this.stringBuilder.AppendFormat(" {0} {1} {2}", joinType, leftOperand, conditionString);
            }

            // An empty join word leaves two spaces at the start of the appended text; this
            // collapses them before the leading space is trimmed.
            this.stringBuilder.Replace("  ", " ");
            // The whole expression is normalized again and written back to the control, which
            // stays the only stored copy.
            this.filterableControl.FilterExpression = this.EnsureFilterExpressionSyntax(this.stringBuilder.ToString().Trim());
        }

        /// <summary>
        /// Determines whether the current expression uses a right operand.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <returns>
        /// <c>true</c> if the expression uses a right operand; otherwise, <c>false</c>.
        /// </returns>
        protected bool UsesRightOperand(ContentFilter.Condition condition)
        {
            // Null and NotNull are the only conditions that take no value; the tokenizer in
            // AddConditionToStatement treats the same two conditions as complete statements.
            if (condition == ContentFilter.Condition.Null ||
                condition == ContentFilter.Condition.NotNull)
            {
                // Makes AddFilterInternal write just the left operand and the condition.
                return false;
            }
            // Every other condition, including In, is written with a value.
            return true;
        }

        /// <summary>
        /// Determines whether the current right operand is wrapped (i.e. used inside parenthesis).
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <returns>
        /// <c>true</c> if the current right operand is wrapped; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsRightOperandWrapped(ContentFilter.Condition condition)
        {
            // In is the only condition whose value is written in parentheses, and the tokenizer
            // reads a right operand that starts with ( up to the closing ).
            if (condition == ContentFilter.Condition.In)
            {
                // Makes AddFilterInternal write the right operand as ( right ).
                return true;
            }
            // Values of every other condition are written bare or with the quotes they already
            // carry.
            return false;
        }

        /// <summary>
        /// Parses the meta fields filter.
        /// </summary>
        /// <returns></returns>
        public virtual IMetaSearchInfo[] ParseMetaFieldsFilter()
        {
            // Uses the control's provider, so only that provider's meta keys are recognized.
            ContentManager manager = new ContentManager(this.filterableControl.ProviderName);
            IDictionary<string, IMetaInfo> metaValues = manager.MetaKeys;
            List<IMetaSearchInfo> searchInfos = new List<IMetaSearchInfo>();
            // Keywords are replaced, so a value of #today comes back as the current date text.
            List<IContentFilterStatement> statements = this.ParseInternal(true);
            foreach (IContentFilterStatement statement in statements)
            {
                // Statements on ID, Tag.ID, Tag.Name, ParentID and any unknown operand are skipped
                // here.
                if (metaValues.ContainsKey(statement.LeftOperand))
                {
                    // In is expanded because GetMetaSearchCondition cannot map it: each item in
                    // the list becomes its own search.
                    if (statement.Condition == ContentFilter.Condition.In)
                    {
                        // The list is split on commas, so an item that itself contains a comma is
                        // split too.
                        string[] parts = statement.GetRightOperandWithoutSyntax().Split(',');
                        foreach (string part in parts)
                        {
                            // Each item becomes an Equal search joined with And; for example, a
                            // Color In list of red and blue yields two searches, Color Equal red
                            // and Color Equal blue.
                            MetaSearchInfo info = new MetaSearchInfo(metaValues[statement.LeftOperand].ValueType, statement.LeftOperand, part.Trim(), SearchCondition.Equal, JoinType.And);
                            searchInfos.Add(info);
                        }
                    }
                    else
                    {
                        // Other conditions keep their mapped condition and join; the value type
                        // comes from the provider's meta information for that key.
                        MetaSearchInfo info = new MetaSearchInfo(metaValues[statement.LeftOperand].ValueType, statement.LeftOperand, statement.GetRightOperandWithoutSyntax().Trim(), this.GetMetaSearchCondition(statement.Condition), this.GetMetaJoinType(statement.JoinType));
                        searchInfos.Add(info);
                    }
                }
            }
            // Returns an empty array, never null, when no meta statements are present.
            return searchInfos.ToArray();
        }

        /// <summary>
        /// Tries to parse the tags of the current filter expression.
        /// </summary>
        /// <returns></returns>
        public virtual Guid[] ParseTagsFilter()
        {
            // Collects the Guids of every Tag.ID statement across the expression in order; the
            // surrounding joins are not represented in the result.
            List<Guid> guids = new List<Guid>();
            // Parses with keyword replacement, which also runs left-operand verification and may
            // add errors.
            List<IContentFilterStatement> statements = this.ParseInternal(true);
            foreach (IContentFilterStatement statement in statements)
            {
                // The comparison is exact and case-sensitive, so tag.id is not treated as a tag
                // statement.
                if (statement.LeftOperand == "Tag.ID")
                {
                    switch (statement.Condition)
                    {
                        case ContentFilter.Condition.Equal:
                            // The initial value is unused on success; the declaration here is also
                            // the one reused by the In branch.
                            Guid guid = new Guid();
                            try
                            {
                                // Uses the raw right operand, so any quotes around it reach the
                                // Guid constructor.
                                guid = new Guid(statement.RightOperand);
                                guids.Add(guid);
                            }
                            catch (Exception ex)
                            {
                                // The first bad Guid records the exception message and returns
                                // null, discarding the ids already collected.
                                this.FilterErrors.Add(ex.Message);
                                return null;
                            }
                            break;
                        case ContentFilter.Condition.Null:
                            // A Tag.ID Null statement is represented as Guid.Empty in the result.
                            guids.Add(Guid.Empty);
                            break;
                        case ContentFilter.Condition.In:
                            // Items are split on commas only and parsed one by one; any item that
                            // fails stops the whole parse.
                            string[] parsedGuids = statement.GetRightOperandWithoutSyntax().Split(',');
                            foreach (string parsedGuid in parsedGuids)
                            {
                                try
                                {
                                    guid = new Guid(parsedGuid);
                                    guids.Add(guid);
                                }
                                catch (Exception ex)
                                {
                                    this.FilterErrors.Add(ex.Message);
                                    // Returns null rather than a partial list, so callers must
                                    // check for null before using the result.
                                    return null;
                                }
                            }
                            break;
                        default:
                            // Conditions other than Equal, Null and In are recorded as unsupported
                            // and make the method return null.
                            this.FilterErrors.Add(string.Format(Messages.FilterExpressionTagID_Condition_ThisMethodIsNotSupported, statement.Condition.ToString()));
                            return null;
                    }
                }
            }
            return guids.ToArray();
        }

        /// <summary>
        /// Tries to parse the tag of the current filter expression.
        /// </summary>
        /// <returns></returns>
        public virtual string ParseTagFilter()
        {
            // Stays empty when there is no Tag.Name statement, the same value returned on error.
            string tag = string.Empty;
            List<IContentFilterStatement> statements = this.ParseInternal(true);
            foreach (IContentFilterStatement statement in statements)
            {
                // Only the exact operand Tag.Name is considered.
                if (statement.LeftOperand == "Tag.Name")
                {
                    switch (statement.Condition)
                    {
                        case ContentFilter.Condition.Equal:
                            // If several Tag.Name statements exist, the last one wins.
                            tag = statement.GetRightOperandWithoutSyntax();
                            break;
                        default:
                            this.FilterErrors.Add(string.Format(Messages.FilterExpressionTagName_Condition_ThisMethodIsNotSupported, statement.Condition));
                            // Any condition other than Equal records an error and returns an empty
                            // string; callers cannot tell that apart from there being no tag
                            // without checking FilterErrors.
                            return string.Empty;
                    }
                }
            }
            return tag;
        }

        /// <summary>
        /// Tries to parse the parents of the current filter expression.
        /// </summary>
        /// <returns></returns>
        public virtual Guid[] ParseParentsFilter()
        {
            // Works like ParseTagsFilter but for ParentID, and it throws rather than recording for
            // unsupported conditions.
            List<Guid> guids = new List<Guid>();
            List<IContentFilterStatement> statements = this.ParseInternal(true);
            foreach (IContentFilterStatement statement in statements)
            {
                if (statement.LeftOperand == "ParentID")
                {
                    switch (statement.Condition)
                    {
                        case ContentFilter.Condition.Equal:
                            try
                            {
                                // Uses the raw right operand; a value that is not a Guid records
                                // the message and returns null.
                                guids.Add(new Guid(statement.RightOperand));
                            }
                            catch (Exception ex)
                            {
                                this.FilterErrors.Add(ex.Message);
                                return null;
                            }
                            break;
                        case ContentFilter.Condition.Null:
                            // ParentID Null maps to Guid.Empty.
                            guids.Add(Guid.Empty);
                            break;
                        case ContentFilter.Condition.In:
                            // Each comma-separated item must parse as a Guid, or the whole result
                            // is null.
                            string[] parsedGuids = statement.GetRightOperandWithoutSyntax().Split(',');
                            foreach (string parsedGuid in parsedGuids)
                            {
                                try
                                {
                                    guids.Add(new Guid(parsedGuid));
                                }
                                catch (Exception ex)
                                {
                                    this.FilterErrors.Add(ex.Message);
                                    return null;
                                }
                            }
                            break;
                        case ContentFilter.Condition.NotEqual:
                            // Each unsupported condition throws NotSupportedException, which
                            // escapes IsFilterValid instead of being recorded as an error.
                            throw new NotSupportedException();
                        case ContentFilter.Condition.GreaterThan:
                            throw new NotSupportedException();
                        case ContentFilter.Condition.LessThan:
                            throw new NotSupportedException();
                        case ContentFilter.Condition.GreaterOrEqual:
                            throw new NotSupportedException();
                        case ContentFilter.Condition.LessOrEqual:
                            throw new NotSupportedException();
                        case ContentFilter.Condition.Like:
                            throw new NotSupportedException();
                        case ContentFilter.Condition.NotNull:
                            throw new NotSupportedException();
                        default:
                            // Reached only for a condition value outside the enum.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            return guids.ToArray();
        }

        /// <summary>
        /// Tries to parse the categories of the current filter expression.
        /// </summary>
        /// <returns></returns>
        public virtual string[] ParseCategories()
        {
            // Returns category names in the order they appear, including duplicates.
            List<string> categories = new List<string>();
            List<IContentFilterStatement> statements = this.ParseInternal(true);
            foreach (IContentFilterStatement statement in statements)
            {
                // Only Category In statements are read; Category with any other condition is
                // ignored without recording an error.
                if (statement.LeftOperand == "Category" && statement.Condition == ContentFilter.Condition.In)
                {
                    // Split on commas and trimmed; for example, a list of a, b yields the items a
                    // and b.
                    string[] parts = statement.GetRightOperandWithoutSyntax().Split(',');
                    foreach (string part in parts)
                    {
                        categories.Add(part.Trim());
                    }
                }
            }
            return categories.ToArray();
        }

        /// <summary>
        /// Parses the internal.
        /// </summary>
        /// <param name="replaceValueKeywords">if set to <c>true</c> [replace value keywords].</param>
        /// <returns></returns>
        public virtual List<IContentFilterStatement> ParseInternal(bool replaceValueKeywords)
        {
            // Returns an empty list for an empty or blank expression, never null.
            List<IContentFilterStatement> statementsInternal = new List<IContentFilterStatement>();
            
            //if there is not filter expression, no need to parse
            if (this.filterableControl.FilterExpression.Trim().Length == 0)
            {
                return statementsInternal;
            }

            // Normalizes again, because the control's expression may have been set directly since
            // it was last written by this builder.
            string str = this.EnsureFilterExpressionSyntax(this.filterableControl.FilterExpression.Trim());
            if (replaceValueKeywords)
            {
                // Keywords are replaced before tokenizing, so a replaced date is tokenized as part
                // of the text.
                str = this.ReplaceValueKeywords(str);
            }

            StringReader reader = new StringReader(str);
            StringBuilder builder = new StringBuilder();
            // The tokenizer starts expecting a left operand; after each complete statement it
            // expects a join word. So the text takes the form left, condition, right, then join,
            // left and so on.
            ContentFilter.ExpressionElement state = ContentFilter.ExpressionElement.LeftOperand;
            // The first statement never passes through AddJoinTypeToStatement, so its JoinType
            // stays at whatever ContentFilterStatement sets by default.
            ContentFilterStatement currentStatement = new ContentFilterStatement();

            int i;
            do
            {
                // Read returns -1 at the end of input, and that sentinel also triggers the final
                // flush below.
                i = reader.Read();
                if (i > -1)
                {
                    // The character is appended before the boundary test, so each token keeps the
                    // space that ended it; the Add*ToStatement helpers deal with that space.
                    builder.Append((char)i);
                }
                // A token ends at each space (character 32) or at the end of input; tabs and
                // newlines are already spaces after EnsureFilterExpressionSyntax.
                if ((i == 32) || (i < 0))
                {
                    switch (state)
                    {
                        case ContentFilter.ExpressionElement.LeftOperand:
                            // The token becomes the left operand and is verified if verification
                            // is on; the state then expects a condition.
                            state = this.AddLeftOperandToStatement(currentStatement, builder.ToString());
                            builder.Remove(0, builder.Length);
                            break;

                        case ContentFilter.ExpressionElement.Condition:
                            // An unknown condition records an error and falls back to Equal, so
                            // parsing continues instead of stopping.
                            state = this.AddConditionToStatement(currentStatement, builder.ToString());
                            builder.Remove(0, builder.Length);
                            break;

                        case ContentFilter.ExpressionElement.RightOperand:
                            // The buffer is kept while a quoted or parenthesized value is still
                            // open, so the next call sees the whole value so far. For example,
                            // "John, then "John Smith" on the next call, which ends the statement.
                            state = this.AddRightOperandToStatement(currentStatement, builder.ToString());
                            if (state != ContentFilter.ExpressionElement.RightOperand)
                            {
                                builder.Remove(0, builder.Length);
                            }
                            break;

                        // The join word is read between statements; an unknown word records an
                        // error and falls back to And.
                        case ContentFilter.ExpressionElement.JoinType:
                            state = this.AddJoinTypeToStatement(currentStatement, builder.ToString());
                            builder.Remove(0, builder.Length);
                            break;
                    }
                    // A completed statement is stored, and a fresh one is started that expects a
                    // join word next.
                    if (state == ContentFilter.ExpressionElement.StatementEnd)
                    {
                        statementsInternal.Add(currentStatement);
                        currentStatement = new ContentFilterStatement();
                        state = ContentFilter.ExpressionElement.JoinType;
                        builder.Remove(0, builder.Length);
                    }
                }
                // At end of input, a statement with a left operand that has not yet been stored
                // (for example, one whose value has no closing quote) is added too. A statement
                // already stored at StatementEnd was replaced by a fresh one without a left
                // operand, so it is not added twice.
                if ((i < 0) && !string.IsNullOrEmpty(currentStatement.LeftOperand))
                {
                    statementsInternal.Add(currentStatement);
                }
            }
            while (i > -1);
            return statementsInternal;
        }

        /// <summary>
        /// Adds the left operand to statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private ContentFilter.ExpressionElement AddLeftOperandToStatement(ContentFilterStatement statement, string s)
        {
            // Verification only records errors; the operand is stored even when it is unsupported.
            if (this.verifyLeftOperands)
            {
                // Verified after trimming the space that ended the token.
                this.VerifyLeftOperand(s.Trim());
            }
            // The untrimmed token is stored, as it came from the buffer.
            statement.LeftOperand = s;
            // A left operand is always followed by a condition.
            return ContentFilter.ExpressionElement.Condition;
        }

        /// <summary>
        /// Adds the condition to statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private ContentFilter.ExpressionElement AddConditionToStatement(ContentFilterStatement statement, string s)
        {
            // Unknown text falls back to Equal after recording an error.
            ContentFilter.Condition condition = this.ParseCondition(s);
            statement.Condition = condition;
            // Null and NotNull end the statement right away, so the next token is read as a join
            // word.
            if ((condition == ContentFilter.Condition.Null) || (condition == ContentFilter.Condition.NotNull))
            {
                return ContentFilter.ExpressionElement.StatementEnd;
            }
            return ContentFilter.ExpressionElement.RightOperand;
        }

        /// <summary>
        /// Adds the right operand to statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private ContentFilter.ExpressionElement AddRightOperandToStatement(ContentFilterStatement statement, string s)
        {
            // Trims the token, which may hold several space-separated words collected while a
            // quoted or parenthesized value was still open.
            s = s.Trim();
            string startOperand = "\"";
            string endOperand = "\"";
            // Once a right operand has been started, the first fragment decides the delimiter;
            // otherwise the current token decides it.
            string testKey = string.IsNullOrEmpty(statement.RightOperand) ? s : statement.RightOperand;
            // A value that starts with ( is closed by ); every other value is checked against
            // double quotes.
            if (testKey.StartsWith("("))
            {
                startOperand = "(";
                endOperand = ")";
            }
            // Overwritten on each call with the text accumulated so far, so the stored value is
            // the full value once it closes.
            statement.RightOperand = s;

            // A value that does not start with the delimiter, such as 5 or a plain word, is
            // complete after one token.
            if (!s.StartsWith(startOperand))
            {
                return ContentFilter.ExpressionElement.StatementEnd;
            }
            // For example, "Smith" starts and ends with a quote, so it is complete after one
            // token.
            if (s.EndsWith(endOperand))
            {
                statement.RightOperand = statement.RightOperand;
                return ContentFilter.ExpressionElement.StatementEnd;
            }
            // The value is still open; ParseInternal keeps the buffer and reads the next word into
            // it.
            return ContentFilter.ExpressionElement.RightOperand;
        }

        /// <summary>
        /// Adds the type of the join to statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private ContentFilter.ExpressionElement AddJoinTypeToStatement(ContentFilterStatement statement, string s)
        {
            // An unrecognized word records an error and is treated as And.
            statement.JoinType = this.ParseJoinType(s);
            // A join word is always followed by the next left operand.
            return ContentFilter.ExpressionElement.LeftOperand;
        }

        /// <summary>
        /// Replaces the value keywords.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <returns></returns>
        private string ReplaceValueKeywords(string s)
        {
            string replaced = s;
            // Case-insensitive, so #NOW also matches. The replacement is DateTime.Now in the
            // current culture's default format, and #now is replaced before #today.
            replaced = Regex.Replace(replaced, "#now", DateTime.Now.ToString(), RegexOptions.IgnoreCase);
            // #today becomes midnight of the current day, formatted the same way.
            replaced = Regex.Replace(replaced, "#today", DateTime.Today.ToString(), RegexOptions.IgnoreCase);
            return replaced;
        }

        /// <summary>
        /// Verifies the left operand.
        /// </summary>
        /// <param name="leftOperand">The left operand.</param>
        private void VerifyLeftOperand(string leftOperand)
        {
            // This error is added without a duplicate check, so several empty operands add several
            // copies.
            if (string.IsNullOrEmpty(leftOperand))
            {
                this.FilterErrors.Add(Messages.LeftOperandCannotBeNullOrEmpty);
            }

            // A null operand skips this check; an empty one reaches it and also produces the
            // unsupported-operand message.
            if (leftOperand != null && !this.supportedLeftOperands.ContainsKey(leftOperand))
            {
                // Builds the list of supported operands as li items for the message.
                StringBuilder sb = new StringBuilder();
                foreach (string key in this.supportedLeftOperands.Keys)
                {
                    sb.AppendFormat("<li>{0}</li>", key);
                }
                string error = string.Format(Messages.LeftOperand_Name_IsNotSupportedSupported_List, leftOperand, sb);
                // The same unknown operand is reported only once per error list, however many
                // statements use it.
                if (!this.FilterErrors.Contains(error))
                    this.FilterErrors.Add(error);
            }
        }

        /// <summary>
        /// Parses the condition.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        private ContentFilter.Condition ParseCondition(string condition)
        {
            // Trimming removes the space kept by the tokenizer before the comparison.
            condition = condition.Trim();
            foreach (KeyValuePair<ContentFilter.Condition, string> pair in ContentFilter.GetConditionDictionary())
            {
                // Comparison is case-insensitive against the text written by AddFilterInternal, so
                // what is written is also what is read back.
                if (pair.Value.ToLower() == condition.ToLower())
                {
                    return pair.Key;
                }
            }
            // Lists all supported conditions as li items for the error message.
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<ContentFilter.Condition, string> pair in ContentFilter.GetConditionDictionary())
            {
                sb.AppendFormat("<li>{0}</li>", pair.Value);
            }

            string error = string.Format(Messages.ConditionIsNotSupported, condition, sb);
            // Each distinct unsupported condition is reported once.
            if (!this.FilterErrors.Contains(error))
                this.FilterErrors.Add(error);
            // Equal is the fallback, so the statement still gets a condition and parsing can go
            // on.
            return ContentFilter.Condition.Equal;
        }

        /// <summary>
        /// Parses the type of the join.
        /// </summary>
        /// <param name="joinType">Type of the join.</param>
        /// <returns></returns>
        private ContentFilter.JoinType ParseJoinType(string joinType)
        {
            // Trimmed for the same reason as conditions: the token carries its ending space.
            joinType = joinType.Trim();
            foreach (KeyValuePair<ContentFilter.JoinType, string> pair in ContentFilter.GetJoinTypeDictionary())
            {
                // Case-insensitive match against the same dictionary used when writing join words.
                if (pair.Value.ToLower() == joinType.ToLower())
                {
                    return pair.Key;
                }
            }
            // Each distinct unknown join word is reported once.
            if (!this.FilterErrors.Contains(string.Format(Messages.JoinType_Name_IsNotSupported, joinType)))
                this.FilterErrors.Add(string.Format(Messages.JoinType_Name_IsNotSupported, joinType));
            // And is the fallback, which is also what GetContentFilterJoinType uses for
            // JoinType.None.
            return ContentFilter.JoinType.And;
        }

        /// <summary>
        /// Determines whether the specified <see cref="IMetaSearchInfo"/> is valid.
        /// </summary>
        /// <param name="info">The meta search info.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="IMetaSearchInfo"/> is valid; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsMetaSearchInfoValid(IMetaSearchInfo info)
        {
            // A null info is an error by the caller and throws, instead of returning false.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (string.IsNullOrEmpty(info.Key))
            {
                return false;
            }
            // A null Value is allowed only for Null and NotNull, which are written without a right
            // operand.
            if (info.Value == null && info.Condition != SearchCondition.Null && info.Condition != SearchCondition.NotNull)
            {
                return false;
            }
            // Binary values cannot be written into the text; rejecting them here keeps
            // ValueNeedsQuotations from throwing for them.
            if (info.ValueType == MetaValueTypes.Binary)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the passed value should be quoted in the filter expression.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns>
        /// 	<c>true</c> if the specified value needs quotations; otherwise, <c>false</c>.
        /// </returns>
        protected bool ValueNeedsQuotations(IMetaSearchInfo info)
        {
            // Null and NotNull have no value, so this is checked before the value type, which
            // would otherwise throw for unexpected types.
            if (info.Condition == SearchCondition.Null || info.Condition == SearchCondition.NotNull)
            {
                return false;
            }
            switch (info.ValueType)
            {
                case MetaValueTypes.ShortText:
                case MetaValueTypes.LongText:
                case MetaValueTypes.DateTime:
                case MetaValueTypes.Guid:
                    // These values can contain spaces or separators, so they are wrapped in double
                    // quotes, which the tokenizer reads as one right operand.
                    return true;

                case MetaValueTypes.Integer:
                case MetaValueTypes.FloatingPoint:
                case MetaValueTypes.Boolean:
                    // Numeric and boolean values are written bare.
                    return false;
                case MetaValueTypes.Binary:
                default:
                    // Binary, and any type not listed, throws.
                    throw new ArgumentOutOfRangeException("info");
            }
        }

        /// <summary>
        /// Determines whether the value should be quoted in the filter expression.
        /// </summary>
        /// <param name="leftOperand">The left operand.</param>
        /// <returns>
        ///   <c>true</c> if the value for the specified left operand needs quotations; otherwise, <c>false</c>.
        /// </returns>
        protected bool ValueNeedsQuotations(string leftOperand)
        {
            // Only these two operands hold free-text names; every other statement value passed as
            // an IContentFilterStatement is written exactly as supplied.
            if (leftOperand == "Tag.Name" ||
                leftOperand == "Category")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the content filter search condition.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        protected ContentFilter.Condition GetContentFilterSearchCondition(IMetaSearchInfo info)
        {
            // Maps the search condition one to one; there is no In here, so an In can only be
            // added through IContentFilterStatement.
            switch (info.Condition)
            {
                case SearchCondition.Equal:
                    return ContentFilter.Condition.Equal;
                case SearchCondition.NotEqual:
                    return ContentFilter.Condition.NotEqual;
                case SearchCondition.LessThen:
                    return ContentFilter.Condition.LessThan;
                case SearchCondition.LessOrEqual:
                    return ContentFilter.Condition.LessOrEqual;
                case SearchCondition.GreaterThen:
                    return ContentFilter.Condition.GreaterThan;
                case SearchCondition.GreaterOrEqual:
                    return ContentFilter.Condition.GreaterOrEqual;
                case SearchCondition.Like:
                    return ContentFilter.Condition.Like;
                case SearchCondition.Null:
                    return ContentFilter.Condition.Null;
                case SearchCondition.NotNull:
                    return ContentFilter.Condition.NotNull;
                default:
                    // Any other value throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts the specified <see cref="ContentFilter.Condition"/> to a <see cref="SearchCondition"/>.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        protected SearchCondition GetMetaSearchCondition(ContentFilter.Condition condition)
        {
            // The reverse of GetContentFilterSearchCondition for every condition except In.
            switch (condition)
            {
                case ContentFilter.Condition.Equal:
                    return SearchCondition.Equal;
                case ContentFilter.Condition.NotEqual:
                    return SearchCondition.NotEqual;
                case ContentFilter.Condition.GreaterThan:
                    return SearchCondition.GreaterThen;
                case ContentFilter.Condition.LessThan:
                    return SearchCondition.LessThen;
                case ContentFilter.Condition.GreaterOrEqual:
                    return SearchCondition.GreaterOrEqual;
                case ContentFilter.Condition.LessOrEqual:
                    return SearchCondition.LessOrEqual;
                case ContentFilter.Condition.In:
                    // ParseMetaFieldsFilter expands In statements itself, so it never reaches this
                    // case.
                    throw new NotSupportedException(Messages.InClauseIsNotSupportedInThisCase);
                case ContentFilter.Condition.Like:
                    return SearchCondition.Like;
                case ContentFilter.Condition.Null:
                    return SearchCondition.Null;
                case ContentFilter.Condition.NotNull:
                    return SearchCondition.NotNull;
                default:
                    // Reached only for a value outside the enum.
                    throw new ArgumentOutOfRangeException("condition");
            }
        }

        /// <summary>
        /// Gets the content filter join type.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        protected ContentFilter.JoinType GetContentFilterJoinType(IMetaSearchInfo info)
        {
            // None is treated as And, because the text needs an explicit join word between
            // statements.
            if (info.JoinType == JoinType.None)
            {
                return ContentFilter.JoinType.And;
            }
            else if (info.JoinType == JoinType.Or)
            {
                return ContentFilter.JoinType.Or;
            }
            // Anything else, including And, maps to And.
            return ContentFilter.JoinType.And;
        }

        /// <summary>
        /// Gets the meta join type.
        /// </summary>
        /// <param name="joinType">Type of the join.</param>
        /// <returns></returns>
        protected JoinType GetMetaJoinType(ContentFilter.JoinType joinType)
        {
            // Only And and Or exist on the content-filter side; anything else throws.
            switch (joinType)
            {
                case ContentFilter.JoinType.And:
                    return JoinType.And;
                case ContentFilter.JoinType.Or:
                    return JoinType.Or;
                default:
                    throw new ArgumentOutOfRangeException("joinType");
            }
        }

        /// <summary>
        /// Determines whether [meta filter] [the specified statement].
        /// </summary>
        /// <param name="metaFilter">The meta filter.</param>
        /// <param name="statement">The statement.</param>
        /// <returns>
        /// 	<c>true</c> if [meta filter] [the specified statement]; otherwise, <c>false</c>.
        /// </returns>
        protected bool AreFiltersEqual(IMetaSearchInfo metaFilter, IContentFilterStatement statement)
        {
            if (metaFilter == null)
            {
                throw new ArgumentNullException("metaFilter");
            }
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }
            // The key must equal the left operand exactly, with no trimming.
            if (metaFilter.Key != statement.LeftOperand)
            {
                return false;
            }
            // A null value matches only a statement with an empty right operand. Otherwise the
            // value's ToString must equal the right operand with its syntax removed; for example,
            // a value of Smith matches a stored "Smith" with quotes.
            if (metaFilter.Value == null ? !string.IsNullOrEmpty(statement.RightOperand) : metaFilter.Value.ToString() != statement.GetRightOperandWithoutSyntax())
            {
                return false;
            }
            // The condition is mapped first, so a condition with no mapping throws here.
            if (this.GetContentFilterSearchCondition(metaFilter) != statement.Condition)
            {
                return false;
            }
            // The join must match too, with None counting as And.
            if (this.GetContentFilterJoinType(metaFilter) != statement.JoinType)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="IContentFilterStatement"/> is valid.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="IContentFilterStatement"/> is valid; otherwise, <c>false</c>.
        /// </returns>
        private bool IsContentFilterStatementValid(IContentFilterStatement statement)
        {
            if (statement == null)
            {
                // A null statement throws, instead of being reported as invalid.
                throw new ArgumentNullException("statement");
            }
            if (string.IsNullOrEmpty(statement.LeftOperand))
            {
                return false;
            }
            // Mirrors IsMetaSearchInfoValid: only Null and NotNull may have an empty right
            // operand.
            if (string.IsNullOrEmpty(statement.RightOperand) && statement.Condition != ContentFilter.Condition.Null && statement.Condition != ContentFilter.Condition.NotNull)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generates comma delimited string from the given objects.
        /// </summary>
        /// <param name="objects">The objects.</param>
        /// <returns></returns>
        public string GenerateCommaDelimitedString<T>(IList<T> objects)
        {
            StringBuilder sb = new StringBuilder();
            foreach (T obj in objects)
            {
                // Only values of exactly the string type are quoted; every other type is written
                // through its ToString.
                if (obj != null && obj.GetType() == typeof(string))
                {
                    // Empty strings are skipped, so they add no empty item and no extra comma.
                    if (!string.IsNullOrEmpty(obj.ToString()))
                    {
                        sb.AppendFormat("\"{0}\", ", obj);
                    }
                }
                else
                {
                    // Null items of any type are skipped.
                    if (obj != null)
                    {

                        // For example, a list of "a", null, "" and 3 produces "a" (with quotes),
                        // then a comma and 3.
                        sb.AppendFormat("{0}, ", obj);
                    }
                }
            }
            // Removes the trailing comma and space; an empty or all-skipped list returns an empty
            // string.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 2, 2);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Ensures the content filter syntax.
        /// </summary>
        /// <param name="fExpression">The filter expression.</param>
        /// <returns></returns>
        public string EnsureFilterExpressionSyntax(string fExpression)
        {
            // Throws on null, which is why ClearFilter writes an empty string instead of null.
            if (fExpression == null)
            {
                throw new ArgumentNullException("fExpression");
            }
            string result = fExpression;
            Regex whiteSpacesRegex = new Regex(@"\s+");
            // Collapses every run of whitespace, tabs and newlines included, to one space, so the
            // tokenizer only has to split on spaces.
            result = whiteSpacesRegex.Replace(result, " ");
            Regex startOperandRegex = new Regex(@"\(+");
            Regex endOperandRegex = new Regex(@"\)+");
            // Collapses repeated parentheses, so (( and )) become single ( and ), matching how
            // AddFilterInternal wraps In lists.
            result = startOperandRegex.Replace(result, "(");
            result = endOperandRegex.Replace(result, ")");
            Regex doubleQuotesRegex = new Regex("\"+");
            // Collapses runs of double quotes to one; for example, doubled quotes around x become
            // single quotes around x.
            result = doubleQuotesRegex.Replace(result, "\"");
            return result;
        }
        #endregion
    }
}
