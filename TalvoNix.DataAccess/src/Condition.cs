/*
 * Represents one field comparison within a filter and applies it in two ways. Evaluate tests it in
 * memory against a candidate row. ToSQLString renders it as a parenthesized expression fragment
 * prefixed with AND or OR. Static tables, built once, map readable operator names to OperatorType
 * and OperatorType to display names and SQL symbols; ToString, ToSQLString and callers share them.
 * On Evaluate calls made before any non-null field value has been seen, the filter value is
 * converted to the field's type and stored back in place. The LIKE pattern is translated to a
 * regex once and cached until FilterValue changes. ChangeToTargetType and GetSqlFilterValueString
 * handle type coercion and literal formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.DataAccess
{
   /// <summary>
   /// The LIKE regex cache and OverrideSqlString are excluded from serialization, and mTableName is
   /// marked optional so serialized data without it still deserializes.
   /// </summary>
   [Serializable]
   public class Condition : ICondition
   {
      /// <summary>
      /// How this condition joins the ones before it; ToString and ToSQLString both treat
      /// BeginConditionGroup exactly like AND.
      /// </summary>
      public enum BooleanType
      {
         AND,
         OR,
         BeginConditionGroup
      }
      ;

      /// <summary>
      /// Between, NotBetween and OpenParenthesis have no entry in any of the static tables and no
      /// case in Evaluate, where they leave the result false.
      /// </summary>
      public enum OperatorType
      {
         BLANK,
         NOT_BLANK,
         LESS_THAN,
         LESS_THAN_EQUAL,
         GREATER_THAN,
         GREATER_THAN_EQUAL,
         EQUAL,
         NOT_EQUAL,
         LIKE,
         NOT_LIKE,
         MATCH,
         NOT_MATCH,
         CUSTOM,
         GET_MONTH,
         STARTS_WITH,
         ENDS_WITH,
         CONTAINS,
         NOT_CONTAINS,
         Between,
         NotBetween,
         OpenParenthesis,
         BitwiseAnd
      }
      ;

      /// <summary>
      /// Fills the lookup tables once, before first use of the type. Operators keys are resource
      /// strings, so if two of them were equal the later assignment would win. CUSTOM and
      /// BitwiseAnd have names and symbols but no Operators entry, so they cannot be looked up from
      /// readable text.
      /// </summary>
      static Condition()
      {
         Operators = new Dictionary<string, OperatorType>();
         Operators[CoreContent.DataAccessConditionReadableNameEQUAL] = OperatorType.EQUAL;
         Operators[CoreContent.DataAccessConditionReadableNameBLANK] = OperatorType.BLANK;
         Operators[CoreContent.DataAccessConditionReadableNameNOT_BLANK] = OperatorType.NOT_BLANK;
         Operators[CoreContent.DataAccessConditionReadableNameLESS_THAN] = OperatorType.LESS_THAN;
         Operators[CoreContent.DataAccessConditionReadableNameLESS_THAN_OR_EQUAL] = OperatorType.LESS_THAN_EQUAL;
         Operators[CoreContent.DataAccessConditionReadableNameGREATER_THAN] = OperatorType.GREATER_THAN;
         Operators[CoreContent.DataAccessConditionReadableNameGREATER_THAN_OR_EQUAL] = OperatorType.GREATER_THAN_EQUAL;
         Operators[CoreContent.DataAccessConditionReadableNameNOT_EQUAL] = OperatorType.NOT_EQUAL;
         Operators[CoreContent.DataAccessConditionReadableNameLIKE] = OperatorType.LIKE;
         Operators[CoreContent.DataAccessConditionReadableNameNOT_LIKE] = OperatorType.NOT_LIKE;
         Operators[CoreContent.DataAccessConditionReadableNameMATCH] = OperatorType.MATCH;
         Operators[CoreContent.DataAccessConditionReadableNameNOT_MATCH] = OperatorType.NOT_MATCH;
         Operators[CoreContent.DataAccessConditionReadableNameGETMONTH] = OperatorType.GET_MONTH;
         Operators[CoreContent.DataAccessConditionReadableNameSTARTS_WITH] = OperatorType.STARTS_WITH;
         Operators[CoreContent.DataAccessConditionReadableNameENDS_WITH] = OperatorType.ENDS_WITH;
         Operators[CoreContent.DataAccessConditionReadableNameCONTAINS] = OperatorType.CONTAINS;
         Operators[CoreContent.DataAccessConditionReadableNameNOT_CONTAINS] = OperatorType.NOT_CONTAINS;

         OperatorNames = new Dictionary<OperatorType, string>();
         OperatorNames[OperatorType.EQUAL] = CoreContent.DataAccessConditionReadableNameEQUAL;
         OperatorNames[OperatorType.BLANK] = CoreContent.DataAccessConditionReadableNameBLANK;
         OperatorNames[OperatorType.NOT_BLANK] = CoreContent.DataAccessConditionReadableNameNOT_BLANK;
         OperatorNames[OperatorType.LESS_THAN] = CoreContent.DataAccessConditionReadableNameLESS_THAN;
         OperatorNames[OperatorType.LESS_THAN_EQUAL] = CoreContent.DataAccessConditionReadableNameLESS_THAN_OR_EQUAL;
         OperatorNames[OperatorType.GREATER_THAN] = CoreContent.DataAccessConditionReadableNameGREATER_THAN;
         OperatorNames[OperatorType.GREATER_THAN_EQUAL] = CoreContent.DataAccessConditionReadableNameGREATER_THAN_OR_EQUAL;
         OperatorNames[OperatorType.NOT_EQUAL] = CoreContent.DataAccessConditionReadableNameNOT_EQUAL;
         OperatorNames[OperatorType.LIKE] = CoreContent.DataAccessConditionReadableNameLIKE;
         OperatorNames[OperatorType.NOT_LIKE] = CoreContent.DataAccessConditionReadableNameNOT_LIKE;
         OperatorNames[OperatorType.MATCH] = CoreContent.DataAccessConditionReadableNameMATCH;
         OperatorNames[OperatorType.NOT_MATCH] = CoreContent.DataAccessConditionReadableNameNOT_MATCH;
         OperatorNames[OperatorType.GET_MONTH] = CoreContent.DataAccessConditionReadableNameGETMONTH;
         OperatorNames[OperatorType.STARTS_WITH] = CoreContent.DataAccessConditionReadableNameSTARTS_WITH;
         OperatorNames[OperatorType.ENDS_WITH] = CoreContent.DataAccessConditionReadableNameENDS_WITH;
         OperatorNames[OperatorType.CONTAINS] = CoreContent.DataAccessConditionReadableNameCONTAINS;
         OperatorNames[OperatorType.NOT_CONTAINS] = CoreContent.DataAccessConditionReadableNameNOT_CONTAINS;
         // CUSTOM shows no operator word; ToString then shows CustomFilterValueText when it is
         // set.
         OperatorNames[OperatorType.CUSTOM] = string.Empty;
         OperatorNames[OperatorType.BitwiseAnd] = "&";

         OperatorSymbols = new Dictionary<OperatorType, string>();
         OperatorSymbols[OperatorType.EQUAL] = "=";
         // These two entries carry their own operand; ToSQLString never reaches them because it
         // renders BLANK and NOT_BLANK as IS NULL and IS NOT NULL checks.
         OperatorSymbols[OperatorType.BLANK] = "= ''";
         OperatorSymbols[OperatorType.NOT_BLANK] = "<> ''";
         OperatorSymbols[OperatorType.LESS_THAN] = "<";
         OperatorSymbols[OperatorType.LESS_THAN_EQUAL] = "<=";
         OperatorSymbols[OperatorType.GREATER_THAN] = ">";
         OperatorSymbols[OperatorType.GREATER_THAN_EQUAL] = ">=";
         OperatorSymbols[OperatorType.NOT_EQUAL] = "<>";
         OperatorSymbols[OperatorType.LIKE] = "LIKE";
         OperatorSymbols[OperatorType.NOT_LIKE] = "NOT LIKE";
         OperatorSymbols[OperatorType.MATCH] = "MATCH";
         OperatorSymbols[OperatorType.NOT_MATCH] = "NOT MATCH";
         OperatorSymbols[OperatorType.GET_MONTH] = "GET MONTH";
         OperatorSymbols[OperatorType.STARTS_WITH] = "STARTS WITH";
         OperatorSymbols[OperatorType.ENDS_WITH] = "ENDS WITH";
         OperatorSymbols[OperatorType.CONTAINS] = "CONTAINS";
         OperatorSymbols[OperatorType.NOT_CONTAINS] = " NOT CONTAINS";
         OperatorSymbols[OperatorType.CUSTOM] = string.Empty;
         OperatorSymbols[OperatorType.BitwiseAnd] = "&";

         // Only AND and OR have names; BeginConditionGroup has no entry.
         BooleanTypeNames = new Dictionary<BooleanType, string>();
         BooleanTypeNames[BooleanType.AND] = CoreContent.DataAccessConditionReadableNameAND;
         BooleanTypeNames[BooleanType.OR] = CoreContent.DataAccessConditionReadableNameOR;
      }

      /// <summary>
      /// With IsCaseSensitive false, Evaluate upper-cases both string sides before comparing;
      /// mOperatorType starts as EQUAL through its field initializer.
      /// </summary>
      public Condition()
      {
         IsCaseSensitive = false;
      }

      /// <summary>
      /// BooleanOp stays at its default, AND, the first enum member; mHasBeenEvaluated starts
      /// false, so the first Evaluate may coerce the filter value.
      /// </summary>
      public Condition(Filter filter, string fieldName, OperatorType opType, object filterValue)
      {
         IsCaseSensitive = false;
         mFilter = filter;
         mFieldName = fieldName;
         mOperatorType = opType;
         mFilterValue = filterValue;
      }

      /// <summary>
      /// A clone does not copy mHasBeenEvaluated, OverrideSqlString or CustomFilterValueText, so it
      /// starts unevaluated and repeats type coercion on its first Evaluate; it does carry the
      /// cached LIKE regex.
      /// </summary>
      public ICondition Clone()
      {
         var that = new Condition(mFilter, mFieldName, mOperatorType, mFilterValue);
         that.mBooleanType = mBooleanType;
         that.mIsLiteral = mIsLiteral;
         that.mTableName = mTableName;
         that.mRegexFilterValue = mRegexFilterValue;
         that.IsCaseSensitive = IsCaseSensitive;

         return that;
      }

      public bool IsCaseSensitive { get; set; }

      /// <summary>
      /// Reads the candidate's value for mFieldName and normalizes it in order: month extraction,
      /// Guid-to-readable text, string form for pattern operators, one-time coercion of the stored
      /// filter value, upper-casing when case-insensitive, and DateTime trimming. It then
      /// dispatches on the operator. The ViewContextHelper scope stays open for the whole call.
      /// </summary>
      public bool Evaluate(IColumnDataContainer candidate, IViewContext context)
      {
         using (new ViewContextHelper(candidate, context))
         {
            object fieldValue = candidate.GetFilterableColumnValue(mFieldName);

            // Month conditions
            if (mOperatorType == OperatorType.GET_MONTH && fieldValue is DateTime)
            {
               // GET_MONTH compares the month number with the filter; for example, a field of 15
               // March with filter 3 gives 3 against 3, which is true. Non-DateTime fields are
               // compared unchanged.
               DateTime fieldDateValue = (DateTime)fieldValue;
               fieldValue = fieldDateValue.Month;
            }


            if (fieldValue is Guid &&
               mOperatorType != OperatorType.BLANK &&
               mOperatorType != OperatorType.NOT_BLANK &&
               mIsLiteral == false)
            {
               // Unless IsLiteral is set, a Guid key is replaced by the candidate's human-readable
               // value, so comparisons run against displayed text. BLANK and NOT_BLANK keep the
               // Guid so that Guid.Empty can count as blank.
               fieldValue = candidate.GetHumanReadableForeignKeyColumnValue(mFieldName);
            }

            if (mOperatorType == OperatorType.MATCH ||
               mOperatorType == OperatorType.NOT_MATCH ||
               mOperatorType == OperatorType.LIKE ||
               mOperatorType == OperatorType.NOT_LIKE)
            {
               // Pattern operators need text, so non-string values are replaced by the candidate's
               // filterable string form.
               if (!(fieldValue is string))
               {
                  fieldValue = candidate.GetFilterableColumnString(mFieldName);
               }
            }

            // Converts the stored filter value to the field's runtime type and writes it to
            // mFilterValue directly, which leaves mRegexFilterValue untouched. For example, "42"
            // against an int field becomes 42. Once a non-null field has been seen,
            // mHasBeenEvaluated stops further conversion, so later candidates compare against the
            // already converted value.
            if (mHasBeenEvaluated == false && mFilterValue != null && fieldValue != null && mFilterValue.GetType() != fieldValue.GetType())
            {
               mFilterValue = ChangeToTargetType(mFilterValue, fieldValue.GetType());
            }

            // Working copy, so the upper-casing and trimming below never alter the stored filter
            // value.
            object filterValue = mFilterValue;

            if (!IsCaseSensitive)
            {
               if (fieldValue is string)
               {
                  // ToUpper uses the current culture.
                  fieldValue = ((string)fieldValue).ToUpper();
               }

               if (filterValue != null && filterValue is string)
               {
                  filterValue = ((string)filterValue).ToUpper();
               }
            }

            bool evaluationResult = false;

            if (fieldValue is DateTime)
            {
               fieldValue = DataAccessManager.TrimToSeconds((DateTime)fieldValue);
            }
            if (filterValue is DateTime)
            {
               filterValue = DataAccessManager.TrimToSeconds((DateTime)filterValue);
            }
            switch (mOperatorType)
            {
               case OperatorType.GET_MONTH:
               case OperatorType.EQUAL:
                  // Comparer.Default treats two nulls as equal and orders null before any non-null
                  // value, so EQUAL with a null filter matches only null fields; it throws
                  // ArgumentException when neither side is IComparable.
                  evaluationResult = (Comparer.Default.Compare(fieldValue, filterValue) == 0);
                  break;
               case OperatorType.BLANK:
                  // Blank means null, DBNull, Guid.Empty, or a string of only whitespace; the
                  // filter value plays no part.
                  evaluationResult = fieldValue == null || Convert.IsDBNull(fieldValue) || (fieldValue is Guid && ((Guid)fieldValue) == Guid.Empty) || (fieldValue is string && ((string)fieldValue).Trim().Length == 0);
                  break;
               case OperatorType.NOT_BLANK:
                  evaluationResult = !(fieldValue == null || Convert.IsDBNull(fieldValue) || (fieldValue is Guid && ((Guid)fieldValue) == Guid.Empty) || (fieldValue is string && ((string)fieldValue).Trim().Length == 0));
                  break;
               case OperatorType.LESS_THAN:
                  evaluationResult = (Comparer.Default.Compare(fieldValue, filterValue) < 0);
                  break;
               case OperatorType.LESS_THAN_EQUAL:
                  evaluationResult = (Comparer.Default.Compare(fieldValue, filterValue) <= 0);
                  break;
               case OperatorType.GREATER_THAN:
                  evaluationResult = (Comparer.Default.Compare(fieldValue, filterValue) > 0);
                  break;
               case OperatorType.GREATER_THAN_EQUAL:
                  evaluationResult = (Comparer.Default.Compare(fieldValue, filterValue) >= 0);
                  break;
               case OperatorType.NOT_EQUAL:
                  evaluationResult = (Comparer.Default.Compare(fieldValue, filterValue) != 0);
                  break;
               case OperatorType.LIKE:
                  // The regex is built from mFilterValue, not the upper-cased local copy, and is
                  // matched with IgnoreCase whatever IsCaseSensitive is. The pattern is anchored,
                  // so 'AB*' becomes ^(AB.*)$ and matches 'abc'.
                  ConvertLikeToRegex();

                  evaluationResult = Regex.Match(GetInvariantString(fieldValue), mRegexFilterValue, RegexOptions.Multiline | RegexOptions.IgnoreCase).Success;
                  break;
               case OperatorType.NOT_LIKE:
                  ConvertLikeToRegex();

                  evaluationResult = !Regex.Match(GetInvariantString(fieldValue), mRegexFilterValue, RegexOptions.Multiline | RegexOptions.IgnoreCase).Success;
                  break;
               case OperatorType.STARTS_WITH:
                  // Case folding here comes only from the earlier ToUpper. A null filter becomes
                  // empty text, so STARTS_WITH, ENDS_WITH and CONTAINS then match every field and
                  // NOT_CONTAINS matches none.
                  evaluationResult = GetInvariantString(fieldValue).StartsWith(GetInvariantString(filterValue));
                  break;
               case OperatorType.ENDS_WITH:
                  evaluationResult = GetInvariantString(fieldValue).EndsWith(GetInvariantString(filterValue));
                  break;
               case OperatorType.CONTAINS:
                  evaluationResult = GetInvariantString(fieldValue).Contains(GetInvariantString(filterValue));
                  break;
               case OperatorType.NOT_CONTAINS:
                  evaluationResult = !GetInvariantString(fieldValue).Contains(GetInvariantString(filterValue));
                  break;
               case OperatorType.MATCH:
                  // The filter value is used as a raw .NET regular expression; an invalid pattern
                  // raises ArgumentException, which is logged and rethrown as FilterException with
                  // a message built from both operator names and the pattern.
                  try
                  {
                     RegexOptions options = RegexOptions.Multiline;
                     if (!IsCaseSensitive)
                        options |= RegexOptions.IgnoreCase;

                     evaluationResult = Regex.Match(GetInvariantString(fieldValue), GetInvariantString(filterValue), options).Success;
                  }
                  catch (ArgumentException e)
                  {
                     LogManager.Log(e);
                     throw new FilterException(GetErrorMessage(CoreContent.DataAccessConditionReadableNameMATCH,
                                                              CoreContent.DataAccessConditionReadableNameLIKE,
                                                              GetInvariantString(filterValue)), e);
                  }
                  break;
               case OperatorType.NOT_MATCH:
                  try
                  {
                     // Matched with IgnoreCase whatever IsCaseSensitive is.
                     evaluationResult = !Regex.Match(GetInvariantString(fieldValue), GetInvariantString(filterValue), RegexOptions.Multiline | RegexOptions.IgnoreCase).Success;
                  }
                  catch (ArgumentException e)
                  {
                     LogManager.Log(e);
                     throw new FilterException(GetErrorMessage(CoreContent.DataAccessConditionReadableNameNOT_MATCH,
                                                              CoreContent.DataAccessConditionReadableNameNOT_LIKE,
                                                              GetInvariantString(filterValue)), e);
                  }
                  break;
               case OperatorType.CUSTOM:
                  // A CUSTOM condition never excludes a candidate in memory.
                  evaluationResult = true;
                  break;
               // For example, field 6 (binary 110) and filter 4 (100) share a bit, which is true,
               // while 6 and 1 give 0, which is false; Convert.ToInt64 throws for values it cannot
               // convert.
               case OperatorType.BitwiseAnd:
                  // True when the field shares at least one bit with the filter value.
                  evaluationResult = fieldValue != null && filterValue != null && (Convert.ToInt64(fieldValue) & Convert.ToInt64(filterValue)) != 0;
                  break;
            }

            // Coercion needs a typed field value, so a null field leaves the flag false and the
            // next call tries again.
            if (fieldValue != null)
            {
               mHasBeenEvaluated = true;
            }

            return evaluationResult;
         }
      }

      /// <summary>
      /// When true, Evaluate compares Guid fields by raw value instead of their human-readable
      /// text.
      /// </summary>
      public bool IsLiteral
      {
         get { return mIsLiteral; }
         set { mIsLiteral = value; }
      }

      /// <summary>
      /// Fills the resource format with the failing operator name, the pattern, the alternative
      /// operator name and a newline, in that order.
      /// </summary>
      private string GetErrorMessage(string operatorType, string altOperatorType, string filterValue)
      {
         return string.Format(CoreContent.DataAccessConditionErrorFormat, new object[] { operatorType, filterValue, altOperatorType, Environment.NewLine });
      }

      /// <summary>
      /// Strings pass through untouched and null becomes empty. Anything else is formatted inside a
      /// ThreadCultureHelper scope, so it follows the culture that helper sets rather than the
      /// caller's.
      /// </summary>
      private string GetInvariantString(object value)
      {
         if (value is string)
         {
            return (string)value;
         }

         if (value == null)
         {
            return string.Empty;
         }

         using (new ThreadCultureHelper(true))
         {
            return value.ToString();
         }
      }

      public OperatorType OpType
      {
         get { return mOperatorType; }
         set { mOperatorType = value; }
      }

      public string FieldName
      {
         get { return mFieldName; }
         set { mFieldName = value; }
      }

      /// <summary>
      /// A new value drops the cached LIKE regex so ConvertLikeToRegex rebuilds it. The != compares
      /// object references, so a newly boxed equal value still counts as a change.
      /// mHasBeenEvaluated is not reset, so a value set after evaluation is not coerced again.
      /// </summary>
      public object FilterValue
      {
         get { return mFilterValue; }
         set
         {
            if (value != mFilterValue)
            {
               mFilterValue = value;
               mRegexFilterValue = null;
            }
         }
      }

      public BooleanType BooleanOp
      {
         get { return mBooleanType; }
         set { mBooleanType = value; }
      }

      /// <summary>
      /// When set, it overrides any table name passed to ToSQLString.
      /// </summary>
      public string TableName
      {
         get { return mTableName; }
         set { mTableName = value; }
      }

      /// <summary>
      /// Unwraps Nullable&lt;T&gt; first, so an int? target is treated as int, then tries
      /// Convert.ChangeType. If that fails on a string, a Guid target parses it as a Guid, and a
      /// malformed Guid throws FormatException. For double and int targets it uses Double.Parse,
      /// falling back to NaN for 'varies' (any case) and 0 otherwise. For example, 'abc' to int
      /// gives 0d, a double. Every other failure becomes FilterException.
      /// </summary>
      public static object ChangeToTargetType(object originalValue, Type targetType)
      {
         targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;

         object targetValue = null;
         using (new ThreadCultureHelper(true))
         {
            try
            {
               targetValue = Convert.ChangeType(originalValue, targetType);
            }
            catch (Exception ex)
            {
               if (originalValue.GetType() == typeof(string))
               {
                  if (targetType == typeof(Guid))
                  {
                     targetValue = new Guid((string)originalValue);
                  }
                  else if (targetType == typeof(double) ||
                           targetType == typeof(int))
                  {
                     try
                     {
                        targetValue = Double.Parse((string)originalValue);
                     }
                     catch
                     {
                        if (string.Compare((string)originalValue, "varies", true) == 0)
                        {
                           targetValue = Double.NaN;
                        }
                        else
                        {
                           targetValue = 0d;
                        }

                     }
                  }
                  else
                  {
                     throw new FilterException(String.Format(CoreContent.DataAccessConditionFilterFailedExceptionFormat, ex.Message), ex);
                  }
               }
               else
               {
                  throw new FilterException(String.Format(CoreContent.DataAccessConditionFilterFailedExceptionFormat, ex.Message), ex);
               }
            }
         }

         return targetValue;
      }

      /// <summary>
      /// Builds and caches the anchored regex for LIKE and reuses a non-empty cache. '.' is escaped
      /// first so the dots inserted later stay wildcards. '#' is handled last so its brackets
      /// escape the bracket escaping. For example, 'A?#%' becomes ^(A.[0-9]{1}.*)$. A null or empty
      /// filter leaves an empty pattern, which matches any text.
      /// </summary>
      private void ConvertLikeToRegex()
      {
         if (!string.IsNullOrEmpty(mRegexFilterValue))
            return;

         string regexFilterValue = GetInvariantString(mFilterValue);
         if (!string.IsNullOrEmpty(regexFilterValue))
         {
            regexFilterValue = regexFilterValue.Replace(".", "\\.");
            regexFilterValue = regexFilterValue.Replace("*", ".*");
            regexFilterValue = regexFilterValue.Replace("%", ".*");
            regexFilterValue = regexFilterValue.Replace("?", ".");
            regexFilterValue = regexFilterValue.Replace("(", "\\(");
            regexFilterValue = regexFilterValue.Replace(")", "\\)");
            regexFilterValue = regexFilterValue.Replace("[", "\\[");
            regexFilterValue = regexFilterValue.Replace("]", "\\]");
            regexFilterValue = regexFilterValue.Replace("#", "[0-9]{1}");
            regexFilterValue = "^(" + regexFilterValue + ")$";
         }

         mRegexFilterValue = regexFilterValue;
      }

      /// <summary>
      /// Readable name to operator, for turning user-facing text into an OperatorType.
      /// </summary>
      public static readonly Dictionary<string, OperatorType> Operators;
      public static readonly Dictionary<OperatorType, string> OperatorNames;
      /// <summary>
      /// Used by ToSQLString's general comparison branch to place the operator between column and
      /// value.
      /// </summary>
      public static readonly Dictionary<OperatorType, string> OperatorSymbols;
      public static readonly Dictionary<BooleanType, string> BooleanTypeNames;

      /// <summary>
      /// Matched by Type.Name alone, so any type with one of these simple names, in any namespace,
      /// counts as numeric and is written unquoted into SQL.
      /// </summary>
      private static string[] mNumericTypes = new string[] { "Byte", "Decimal", "Double", "Int16", "Int32", "Int64", "SByte", "Single", "UInt16", "UInt32", "UInt64", "DoubleIndexer", "Quantity", "UnitQuantity", "FuelConsumptionRate", "CostItemQuantity" };

      /// <summary>
      /// A null type gives false.
      /// </summary>
      public static bool IsNumericType(Type type)
      {
         return type != null && Array.IndexOf(mNumericTypes, type.Name) >= 0;
      }

      protected internal Filter mFilter;

      private string mFieldName;
      private object mFilterValue;
      private BooleanType mBooleanType;
      private OperatorType mOperatorType = OperatorType.EQUAL;
      /// <summary>
      /// Once true, Evaluate and GetSqlFilterValueString stop coercing the filter value; Clone does
      /// not carry it over.
      /// </summary>
      private bool mHasBeenEvaluated = false;
      private bool mIsLiteral = false;
      /// <summary>
      /// After deserialization the LIKE regex is rebuilt on first use.
      /// </summary>
      [NonSerialized]
      private string mRegexFilterValue;
      [OptionalField]
      private string mTableName;
      /// <summary>
      /// When non-empty, ToSQLString emits this in place of the generated comparison, still inside
      /// the AND/OR prefix and parentheses.
      /// </summary>
      [NonSerialized]
      public string OverrideSqlString;

      /// <summary>
      /// Display text used by ToString for CUSTOM conditions, and only when FilterValue is
      /// non-null.
      /// </summary>
      public string CustomFilterValueText;

      public override string ToString()
      {
         return ToString(null, true);
      }

      /// <summary>
      /// Builds the display line: joining word, bracketed field caption, operator name, then the
      /// value. A caption provider that throws is logged as a warning, and the raw field name is
      /// used instead; newlines in captions become spaces.
      /// </summary>
      public string ToString(ICaptionProvider captionProvider, bool convertTimeToLocal = true)
      {
         StringBuilder conditionString = new StringBuilder();
         // A condition that opens a group is joined with AND, as is an AND condition.
         if (BooleanOp == BooleanType.AND || BooleanOp == BooleanType.BeginConditionGroup)
         {
            conditionString.Append(CoreContent.DataAccessConditionReadableNameAND + " ");
         }
         else
         {
            conditionString.Append(CoreContent.DataAccessConditionReadableNameOR + " ");
         }
         if (captionProvider != null)
         {
            string fieldCaption = null;
            try
            {
               fieldCaption = captionProvider.GetFieldCaption(FieldName);
            }
            catch (Exception e)
            {
               LogManager.Log(Level.Warning, e);
               fieldCaption = FieldName;
            }
            if (fieldCaption != null)
            {
               fieldCaption = fieldCaption.Replace('\n', ' ');
            }
            conditionString.Append("[" + fieldCaption + "] ");
         }
         else
         {
            conditionString.Append("[" + FieldName + "] ");
         }
         conditionString.Append(OperatorNames[OpType]);
         if (FilterValue != null)
         {
            if (OpType == OperatorType.CUSTOM && CustomFilterValueText != null)
            {
               conditionString.Append(" ").Append(CustomFilterValueText);
            }
            else
            {
               object filterValue = FilterValue;
               if (filterValue is DateTime)
               {
                  DateTime date = (DateTime)filterValue;

                  // A value with a time part is re-marked Unspecified, which ToLocalTime treats as
                  // UTC; for example, 14:00 shows as 16:00 at UTC+2. Midnight values print as
                  // short dates.
                  if ((date.Date != date) && convertTimeToLocal)
                  {
                     date = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
                     date = date.ToLocalTime();
                  }

                  conditionString.Append(" ").Append(date == date.Date ? date.ToShortDateString() : date.ToString());
               }
               else
               {
                  conditionString.Append(" ").Append(FilterValue);
               }
            }
         }
         return conditionString.ToString();
      }

      /// <summary>
      /// Passes mTableName or empty text; the other overload prefers a non-empty mTableName anyway.
      /// </summary>
      public string ToSQLString(DataView dataView = null)
      {
         return ToSQLString(mTableName ?? string.Empty, dataView);
      }
      // Makes a WHERE clause portion, aka a SQL string condition without the enclosing "WHERE".

      public string ToSQLString(string tableName, DataView dataView = null)
      {
         // Each result is one parenthesized term with a leading AND or OR, such as AND
         // ([Orders].[Qty] IS NOT NULL), so callers can append terms in sequence. A non-empty
         // mTableName overrides the tableName argument. The whole build runs inside
         // ThreadCultureHelper(true).
         var conditionString = new StringBuilder();

         using (new ThreadCultureHelper(true))
         {
            if (!string.IsNullOrEmpty(mTableName))
            {
               tableName = mTableName;
            }

            string fieldName = QuoteIdentifier(FieldName);
            string prefixedFieldName = fieldName;
            if (!string.IsNullOrEmpty(tableName))
            {
               prefixedFieldName = QuoteIdentifier(tableName) + "." + QuoteIdentifier(FieldName);
            }
            if (BooleanOp == BooleanType.AND || BooleanOp == BooleanType.BeginConditionGroup)
            {
               conditionString.Append("AND ");
            }
            else
            {
               conditionString.Append("OR ");
            }
            conditionString.Append("(");

            if (!string.IsNullOrEmpty(OverrideSqlString))
            {
               conditionString.Append(OverrideSqlString);
            }
            else if (OpType == OperatorType.GET_MONTH)
            {
               // Expands the month into equality tests against each distinct DateTime in the data
               // view's column with that month, written as #round-trip# date literals. For
               // example, month 3 with 3 March and 20 March gives two ORed terms. No match gives
               // 1=0, and with no data view the parentheses stay empty.
               if (dataView != null)
               {
                  int monthValue = Convert.ToInt16(FilterValue);

                  var monthRetriever =
                     from row in dataView.OfType<DataRowView>()
                     select row[FieldName];

                  var monthsFound =
                     from date in monthRetriever.OfType<DateTime>()
                     where date.Month == monthValue
                     select date;

                  var monthFilter =
                     from date in monthsFound.Distinct()
                     select " " + prefixedFieldName + " = #" + date.ToString("O") + "# ";

                  if (!monthFilter.Any())
                  {
                     conditionString.Append("1=0");
                  }
                  else
                  {
                     conditionString.Append(String.Join(" OR ", monthFilter));
                  }

               }
            }
            else if (OpType == OperatorType.BLANK)
            {
               // In SQL, BLANK tests only for NULL, while Evaluate also counts whitespace strings
               // and Guid.Empty.
               conditionString.Append(prefixedFieldName + " IS NULL");
            }
            else if (OpType == OperatorType.NOT_BLANK)
            {
               conditionString.Append(prefixedFieldName + " IS NOT NULL");
            }
            else if (OpType == OperatorType.STARTS_WITH)
            {
               // Quotes are doubled inside the literal; for example, O'Brien gives [Name] LIKE
               // 'O''Brien%'.
               conditionString.Append(String.Format("{0} LIKE '{1}%'", prefixedFieldName, EscapeQuotes(FilterValue)));
            }
            else if (OpType == OperatorType.ENDS_WITH)
            {
               conditionString.Append(String.Format("{0} LIKE '%{1}'", prefixedFieldName, EscapeQuotes(FilterValue)));
            }
            else if (OpType == OperatorType.CONTAINS)
            {
               conditionString.Append(String.Format("{0} LIKE '%{1}%'", prefixedFieldName, EscapeQuotes(FilterValue)));
            }
            else if (OpType == OperatorType.NOT_CONTAINS)
            {
               conditionString.Append(String.Format("{0} NOT LIKE '%{1}%'", prefixedFieldName, EscapeQuotes(FilterValue)));
            }
            else if (OpType == OperatorType.BitwiseAnd)
            {
               // Same bit test as Evaluate: nonzero means at least one shared bit.
               conditionString.Append(String.Format("({0} & {1}) <> 0", prefixedFieldName, GetSqlFilterValueString(dataView)));
            }
            else if (FilterValue == null)
            {
               // Some comparisons against Nulls must be specially handled as the expected <> or = operators
               // would only compare against SQL not-null or SQL null, respectively, whereas the user intent
               // would have compared against non-null or null as a well.
               if (OpType == OperatorType.EQUAL || OpType == OperatorType.LIKE || OpType == OperatorType.MATCH)
                  conditionString.Append(prefixedFieldName + " IS NULL");
               else if (OpType == OperatorType.GREATER_THAN || OpType == OperatorType.GREATER_THAN_EQUAL || OpType == OperatorType.NOT_EQUAL || OpType == OperatorType.NOT_LIKE || OpType == OperatorType.NOT_MATCH)
                  conditionString.Append(prefixedFieldName + " IS NOT NULL");
               else if (OpType == OperatorType.LESS_THAN_EQUAL)
                  conditionString.Append(prefixedFieldName + " IS NULL");
               else if (OpType == OperatorType.CUSTOM)
                  conditionString.Append("1=1");
               else
                  conditionString.Append("1=0");
            }
            else
            {
               // NOT_EQUAL, NOT_LIKE and NOT_MATCH also accept NULL columns, matching Evaluate,
               // where a null field compares unequal to a non-null filter.
               conditionString.Append(prefixedFieldName + " " + OperatorSymbols[OpType] + " " + GetSqlFilterValueString(dataView));
               if (OpType == OperatorType.NOT_EQUAL || OpType == OperatorType.NOT_LIKE || OpType == OperatorType.NOT_MATCH)
               {
                  conditionString.Append(" OR " + prefixedFieldName + " IS NULL");
               }
            }
            conditionString.Append(")");
         }

         return conditionString.ToString();
      }

      private static string EscapeQuotes(object value)
      {
         // Convert.ToString turns null into empty text, so a null value yields an empty literal.
         return Convert.ToString(value).Replace("'", "''");
      }

      private static string QuoteIdentifier(string name)
      {
         // For example, a]b becomes [a]]b]; a null name gives [].
         return "[" + name?.Replace("]", "]]") + "]";
      }

      /// <summary>
      /// Formats the filter value as a SQL literal. With a data view and no evaluation yet, the
      /// value is first coerced to the column's DataType; the stored value stays unchanged. Strings
      /// go through PrepForSql, DateTimes become quoted round-trip text, bools become 1 or 0, and
      /// doubles use round-trip "R". Null and numeric types are written unquoted with a leading
      /// space, and null gives just the space.
      /// </summary>
      public string GetSqlFilterValueString(DataView dataView)
      {
         var schemaColumn = dataView?.Table.Columns[FieldName];
         var newFilterVal = mFilterValue;

         if (mHasBeenEvaluated == false && newFilterVal != null && schemaColumn != null && newFilterVal.GetType() != schemaColumn.DataType)
            newFilterVal = ChangeToTargetType(newFilterVal, schemaColumn.DataType);

         string filterVal;

         if (newFilterVal is string sValue)
         {
            if (OpType == OperatorType.LIKE || OpType == OperatorType.NOT_LIKE)
            {
               // For example, 'ab*' becomes 'ab%' for LIKE and NOT_LIKE only.
               sValue = sValue.Replace('*', '%');
            }
            filterVal = DataAccessManager.PrepForSql(sValue);
         }
         else if (newFilterVal is DateTime dt)
            filterVal = "'" + dt.ToString("O", CultureInfo.InvariantCulture) + "'";
         else if (newFilterVal is Guid g)
            filterVal = DataAccessManager.PrepForSql(g);
         else if (newFilterVal is bool b)
         {
            int number = b ? 1 : 0;
            filterVal = string.Format("{0}", number);
         }
         else if (newFilterVal is double d)
            filterVal = d.ToString("R", CultureInfo.InvariantCulture);
         else if (newFilterVal == null || IsNumericType(newFilterVal.GetType()))
            filterVal = string.Format(" {0}", newFilterVal);
         else
            filterVal = DataAccessManager.PrepForSql(Convert.ToString(newFilterVal, CultureInfo.InvariantCulture));

         return filterVal;
      }
   }
}
