/*
 * Turns a sort string and a filter for a TSFactory into SQL pieces: an ORDER BY list, a WHERE
 * clause and a string of left outer joins to lookup tables. The constructor parses the sort string
 * into SortColumns, keeps the Clone of the filter and runs Build once. Build converts the sort
 * columns first and the filter second, so sort lookups take the lowest join numbers j0, j1 and so
 * on. Both conversions share ProcessJoin, which adds one join per lookup column and reuses it on
 * repeats, and AddTableAlias, which records every table alias touched in a sorted list. Results
 * are read afterwards through the properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
    public class TSQueryHelper : IDisposable
    {
        private TSFactory mFactory;
        private SortColumns mSortColumns;
        private Filter mFilter;

        private string mOrderBy;
        private string mWhereClause;
        private string mLookupSubQuery;

        private List<string> mLookupJoins = new List<string>();
        /// <summary>
        /// Maps a lookup's database column name to its join text, so a column that is both sorted
        /// and filtered gets a single join.
        /// </summary>
        private Dictionary<string, string> mLookupJoinsByColumnName = new Dictionary<string, string>();
        private List<string> mSortColumnNames = new List<string>();
        /// <summary>
        /// Kept in ascending order by AddTableAlias so that IsTableAliasReferenced can use
        /// BinarySearch.
        /// </summary>
        private List<string> mReferencedTableAliases = new List<string>();
        private bool mWasBuilt;

        public TSQueryHelper(TSFactory factory, string orderBy, Filter filter)
        {
            mFactory = factory;
            mSortColumns = new SortColumns(factory, orderBy);
            // Convert rewrites conditions in place, so it works on the object returned by Clone
            // rather than on the caller's reference; a null filter leaves WhereClause null.
            mFilter = filter != null ? (Filter)filter.Clone() : null;
            Build();
        }

        public string OrderBy
        {
            get { return mOrderBy; }
        }
        public string WhereClause
        {
            get { return mWhereClause; }
        }
        public string LookupSubQuery
        {
            get { return mLookupSubQuery; }
        }
        public string[] SortColumnNames
        {
            // ToArray hands out copies, so callers can't change the helper's lists.
            get { return mSortColumnNames.ToArray(); }
        }
        public string[] ReferencedTableAliases
        {
            get { return mReferencedTableAliases.ToArray(); }
        }

        public bool IsTableAliasReferenced(string tableAlias)
        {
            // Null or empty aliases are never reported as referenced; others are found by
            // BinarySearch over the sorted list.
            return !string.IsNullOrEmpty(tableAlias) && mReferencedTableAliases.BinarySearch(tableAlias) >= 0;
        }

        private void Build()
        {
            // The flag makes a repeated Build do nothing, so the in-place conversions of the sort
            // list and conditions run only once.
            if (!mWasBuilt)
            {
                Convert(mSortColumns);
                Convert(mFilter);

                mOrderBy = mSortColumns.ToString();
                mWhereClause = mFilter != null ? mFilter.ToSQLString(mFactory.TableAlias, null) : null;
                // Joins are emitted in creation order, separated by spaces, matching their
                // j-numbers.
                mLookupSubQuery = string.Join(" ", mLookupJoins.ToArray());

                mWasBuilt = true;
            }
        }

        /// <summary>
        /// Returns N for the join aliased jN of a lookup column, or -1 when the factory has no
        /// column info for the name or the column has no lookup factory. displayMember receives
        /// LookupDisplayMember, or the lookup factory's ColumnNameToDisplay when that is empty.
        /// </summary>
        private int ProcessJoin(string columnName, out string displayMember)
        {
            int joinIndex = -1;
            displayMember = null;

            ColumnInfo columnInfo = mFactory.GetColumnInfo(columnName);

            if (columnInfo != null && columnInfo.Factory != null)
            {
                columnName = mFactory.GetDatabaseColumnName(columnInfo.mColumnName);
                displayMember = !string.IsNullOrEmpty(columnInfo.LookupDisplayMember) ? columnInfo.LookupDisplayMember : columnInfo.Factory.ColumnNameToDisplay;
                // A new join takes the next free index, the current count: the first lookup
                // column, with lookup table T, alias a and database column c, yields 'left outer
                // join T j0 on a.c=j0.UID', and the next yields j1.
                joinIndex = mLookupJoins.Count;

                string joinStr;
                if (!mLookupJoinsByColumnName.TryGetValue(columnName, out joinStr))
                {
                    string tableAlias = mFactory.GetTableAlias(columnName);
                    joinStr = string.Format("left outer join {0} j{1} on {2}.{3}=j{1}.UID", 
                        columnInfo.Factory.TableName, joinIndex, tableAlias, columnName);
                    mLookupJoinsByColumnName[columnName] = joinStr;
                    mLookupJoins.Add(joinStr);
                    AddTableAlias(tableAlias);
                }
                else
                {
                    // A repeated column reuses its existing join, whose index is found from the
                    // stored join text.
                    joinIndex = mLookupJoins.IndexOf(joinStr);
                }
            }

            return joinIndex;
        }

        /// <summary>
        /// Rewrites each sort column in place into a qualified SQL name and rebuilds
        /// mSortColumnNames as the sorted, duplicate-free set of those names.
        /// </summary>
        private void Convert(SortColumns sortColumns)
        {
            mSortColumnNames.Clear();

            for (int i = 0; i < sortColumns.List.Count; ++i)
            {
                SortColumnInfo columnInfo = sortColumns.List[i];
                SortColumnInfo columnInfoLookupDisplayMember = null;

                string tableAlias = null;         
                string displayMember;
                int joinIndex = ProcessJoin(columnInfo.ColumnName, out displayMember);
                // A lookup column sorts by the joined table's display member, and a second entry
                // on the raw column, with its alias and the same order, is added right after it.
                if (joinIndex >= 0)
                {
                    tableAlias = mFactory.GetTableAlias(columnInfo.ColumnName);
                    columnInfoLookupDisplayMember = new SortColumnInfo(tableAlias, mFactory.GetDatabaseColumnName(columnInfo.ColumnName), columnInfo.SortOrder);
                    AddTableAlias(tableAlias);
                    // Example: a descending lookup column with join 0, display member D, alias a
                    // and database column x becomes 'j0.D DESC', followed by the added 'a.x DESC'.
                    columnInfo.ColumnName = string.Format("j{0}.{1}", joinIndex, displayMember);
                }
                else if (!columnInfo.HasTableAlias)
                {
                    // Plain columns become 'alias.databaseColumn' inside ColumnName while
                    // TableAlias stays unset, so ToString prints the qualified name as it is.
                    tableAlias = mFactory.GetTableAlias(columnInfo.ColumnName);
                    columnInfo.ColumnName = string.Format("{0}.{1}", tableAlias, mFactory.GetDatabaseColumnName(columnInfo.ColumnName));
                    AddTableAlias(tableAlias);
                }

                int columnIndex = mSortColumnNames.BinarySearch(columnInfo.ColumnName);
                if (columnIndex < 0)
                {
                    // A negative BinarySearch result is the complement of the insert position, so
                    // ~columnIndex keeps the list sorted; names already present are skipped.
                    mSortColumnNames.Insert(~columnIndex, columnInfo.ColumnName);
                }

                if (columnInfoLookupDisplayMember != null)
                {
                    columnIndex = mSortColumnNames.BinarySearch(columnInfoLookupDisplayMember.ColumnName);
                    if (columnIndex < 0)
                    {
                        mSortColumnNames.Insert(~columnIndex, columnInfoLookupDisplayMember.ColumnName);
                    }

                    // Pre-incrementing i places the extra entry after the current one and also
                    // skips it on the next pass, so it is not converted again.
                    sortColumns.List.Insert(++i, columnInfoLookupDisplayMember);
                }
            }
        }

        /// <summary>
        /// Walks the filter tree recursively: nested filters are descended into, plain conditions
        /// are rewritten, and other condition types are left untouched.
        /// </summary>
        private void Convert(Filter filter)
        {
            if (filter != null)
            {
                foreach (ICondition condition in filter.Conditions)
                {
                    if (condition is Filter)
                    {
                        Convert((Filter) condition);
                        continue;
                    }

                    if (condition is Condition)
                    {
                        Convert((Condition) condition);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Points a condition at its SQL table and column and, for date, float and month tests,
        /// writes OverrideSqlString. CUSTOM and OpenParenthesis conditions skip the column info and
        /// joins but still get an alias and a database column name from their FieldName.
        /// </summary>
        private void Convert(Condition condition)
        {
            bool skipColumn = false;
            bool adjustDate = false;
            bool adjustDecimal = false;
            bool checkMonth = false;
            ColumnInfo columnInfo = null;

            if (condition.OpType != Condition.OperatorType.CUSTOM && condition.OpType != Condition.OperatorType.OpenParenthesis)
            {
                columnInfo = mFactory.GetColumnInfo(condition.FieldName);
                // GET_MONTH on a DateTime column goes to the month branch instead of the date
                // adjustment.
                adjustDate = columnInfo != null && columnInfo.Type == SqlDbType.DateTime && condition.OpType != Condition.OperatorType.GET_MONTH;
                adjustDecimal = columnInfo != null && columnInfo.Type == SqlDbType.Float;
                checkMonth = condition.OpType == Condition.OperatorType.GET_MONTH;

                string displayMember;
                int joinIndex = ProcessJoin(condition.FieldName, out displayMember);

                // Lookup conditions compare against jN's display member and skip the alias, date
                // and float handling below.
                if (joinIndex >= 0)
                {
                    condition.TableName = string.Format("j{0}", joinIndex);
                    condition.FieldName = displayMember;
                    skipColumn = true;
                }
            }

            if (!skipColumn)
            {
                string tableAlias = mFactory.GetTableAlias(condition.FieldName);
                condition.TableName = tableAlias;
                condition.FieldName = mFactory.GetDatabaseColumnName(condition.FieldName);
                AddTableAlias(tableAlias);

                // Conversion failures, such as a filter value that can't become DateTime or
                // double, are swallowed, leaving the condition with its table and column set but
                // no override.
                try
                {
                    if (checkMonth)
                    {
                        condition.OverrideSqlString = string.Format("MONTH({0}.[{1}]) = {2}", tableAlias, condition.FieldName, DataAccessManager.PrepForSql(condition.FilterValue.ToString()));
                    }
                    else if (adjustDate)
                    {
                        DateTime newValue = (DateTime) System.Convert.ChangeType(condition.FilterValue, typeof (DateTime));

                        // Date-only columns drop the time; other columns are converted to UTC and
                        // truncated to whole seconds, so 10:15:30.750 local becomes its UTC
                        // equivalent with zero milliseconds.
                        if (columnInfo.IsDateOnly)
                        {
                            newValue = newValue.Date;
                        }
                        else
                        {
                            newValue = newValue.ToUniversalTime();
                            newValue = new DateTime(newValue.Year, newValue.Month, newValue.Day, newValue.Hour, newValue.Minute, newValue.Second);
                        }

                        condition.FilterValue = newValue;

                        // Adding 999 ms widens a value to its whole second: for 10:15:30, Between
                        // matches 10:15:30.000 to 10:15:30.999, <= includes that whole second and
                        // > excludes it. Other operators set no override; only FilterValue
                        // changes.
                        switch (condition.OpType)
                        {
                            case Condition.OperatorType.Between:
                                condition.OverrideSqlString = string.Format("{0}.[{1}] between {2} and {3}", tableAlias, condition.FieldName,
                                    DataAccessManager.PrepForSql(newValue), DataAccessManager.PrepForSql(newValue.AddMilliseconds(999), true));
                                break;
                            case Condition.OperatorType.NotBetween:
                                condition.OverrideSqlString = string.Format("{0}.[{1}] not between {2} and {3}", tableAlias, condition.FieldName,
                                    DataAccessManager.PrepForSql(newValue), DataAccessManager.PrepForSql(newValue.AddMilliseconds(999), true));
                                break;
                            case Condition.OperatorType.GREATER_THAN_EQUAL:
                                condition.OverrideSqlString = string.Format("{0}.[{1}] >= {2}", tableAlias, condition.FieldName,
                                    DataAccessManager.PrepForSql(newValue));
                                break;
                            case Condition.OperatorType.LESS_THAN_EQUAL:
                                condition.OverrideSqlString = string.Format("{0}.[{1}] <= {2}", tableAlias, condition.FieldName,
                                    DataAccessManager.PrepForSql(newValue.AddMilliseconds(999)));
                                break;
                            case Condition.OperatorType.GREATER_THAN:
                                condition.OverrideSqlString = string.Format("{0}.[{1}] > {2}", tableAlias, condition.FieldName,
                                    DataAccessManager.PrepForSql(newValue.AddMilliseconds(999)));
                                break;
                            case Condition.OperatorType.LESS_THAN:
                                condition.OverrideSqlString = string.Format("{0}.[{1}] < {2}", tableAlias, condition.FieldName,
                                    DataAccessManager.PrepForSql(newValue));
                                break;
                        }
                    }
                    else if (adjustDecimal)
                    {
                        double newValue = (double)System.Convert.ChangeType(condition.FilterValue, typeof(double));
                        UserInterface.FieldFormat fieldFormat;
                        // Both sides are rounded to the column's display precision, so precision 2
                        // and value 3.14159 give 'round(a.[c],2) op round(3.14159,2)'. The
                        // invariant culture keeps a dot as the decimal separator.
                        int precision = UserInterface.DecimalPrecisionController.FormatInfo.GetPrecision(columnInfo.DecimalPrecision, columnInfo.FieldFormat, out fieldFormat);
                        condition.OverrideSqlString = string.Format("round({0}.[{1}],{2}) {3} round({4},{2})", 
                            tableAlias, condition.FieldName, precision, Condition.OperatorSymbols[condition.OpType], newValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// Inserts a non-empty alias at its sorted position unless it is already present, keeping
        /// the list sorted and free of duplicates.
        /// </summary>
        private void AddTableAlias(string tableAlias)
        {
            if (!string.IsNullOrEmpty(tableAlias))
            {
                int index = mReferencedTableAliases.BinarySearch(tableAlias);
                if (index < 0)
                {
                    mReferencedTableAliases.Insert(~index, tableAlias);
                }
            }
        }

        /// <summary>
        /// Only drops references; the string properties still return the values Build produced.
        /// </summary>
        public void Dispose()
        {
            mFactory = null;
            mSortColumns = null;
            mFilter = null;
            mLookupJoins = null;
            mLookupJoinsByColumnName = null;
            mSortColumnNames = null;
            mReferencedTableAliases = null;
        }

        /// <summary>
        /// Parsed form of a comma-separated sort string. The list is exposed directly, and
        /// TSQueryHelper rewrites and extends it in place.
        /// </summary>
        public class SortColumns : IDisposable
        {
            private TSFactory mFactory;
            private List<SortColumnInfo> mInfos = new List<SortColumnInfo>();

            public SortColumns(TSFactory factory, string sortStr)
            {
                mFactory = factory;
                ParseColumnSortString(sortStr);
            }

            /// <summary>
            /// Each non-empty item splits at its first space into a column name and an order, so
            /// 'Name desc, Date' gives Name Descending and Date Ascending. Only a remainder equal
            /// to DESC, ignoring case, sorts descending; anything else after the space sorts
            /// ascending.
            /// </summary>
            public void ParseColumnSortString(string sortStr)
            {
                mInfos.Clear();

                if (!string.IsNullOrEmpty(sortStr))
                {
                    foreach (string itemStr in sortStr.Split(','))
                    {
                        string item = itemStr.Trim();

                        if (item != string.Empty)
                        {
                            DevExpress.Data.ColumnSortOrder sortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
                            string colName = item;

                            int firstSpace = item.IndexOf(" ");

                            if (firstSpace > -1)
                            {
                                if (item.Substring(firstSpace + 1).ToUpper() == "DESC")
                                {
                                    sortOrder = DevExpress.Data.ColumnSortOrder.Descending;
                                }

                                colName = item.Substring(0, firstSpace);
                            }

                            mInfos.Add(new SortColumnInfo(colName, sortOrder));
                        }
                    }
                }
            }

            public int Count
            {
                get { return mInfos.Count; }
            }

            public IList<SortColumnInfo> List
            {
                get { return mInfos; }
            }

            public override string ToString()
            {
                List<string> infos = new List<string>(mInfos.Count);

                foreach (SortColumnInfo info in mInfos)
                {
                    infos.Add(info.ToString());
                }

                // Entries are joined with commas and no spaces, for example 'j0.D DESC,a.x DESC'.
                return string.Join(",", infos.ToArray());
            }

            public void Dispose()
            {
                mFactory = null;
                mInfos = null;
            }
        }

        public class SortColumnInfo
        {
            private string mTableAlias;
            private string mColumnName;
            private DevExpress.Data.ColumnSortOrder mSortOrder;

            public SortColumnInfo(string columnName, DevExpress.Data.ColumnSortOrder sortOrder) : this(null, columnName, sortOrder)
            {
            }

            public SortColumnInfo(string tableAlias, string columnName, DevExpress.Data.ColumnSortOrder sortOrder)
            {
                mTableAlias = tableAlias;
                mColumnName = columnName;
                mSortOrder = sortOrder;
            }

            public string TableAlias
            {
                get { return mTableAlias; }
                set { mTableAlias = value; }
            }

            public string ColumnName
            {
                get { return mColumnName; }
                set { mColumnName = value; }
            }

            public DevExpress.Data.ColumnSortOrder SortOrder
            {
                get { return mSortOrder; }
                set { mSortOrder = value; }
            }

            public bool HasTableAlias
            {
                get { return !string.IsNullOrEmpty(mTableAlias); }
            }

            /// <summary>
            /// Appends ' DESC' for descending order and nothing for ascending, prefixing the alias
            /// when one is set, so alias a, column x and descending give 'a.x DESC'.
            /// </summary>
            public override string ToString()
            {
                if (HasTableAlias)
                {
                    return string.Format("{0}.{1}{2}", TableAlias, ColumnName, SortOrder == DevExpress.Data.ColumnSortOrder.Descending ? " DESC" : "");  
                }
                else
                {
                    return string.Format("{0}{1}", ColumnName, SortOrder == DevExpress.Data.ColumnSortOrder.Descending ? " DESC" : "");      
                }
            }
        }
    }
}
