/*
 * Holds the currency catalogue and the currency-format helpers for the data layer. On first use
 * the static constructor loads rows from the BidMaster CurrencySymbols table through LoadData.
 * LoadData fills one list and two lookup dictionaries, one keyed by code and one by symbol, which
 * the symbol lookups read. PopulateDataTable seeds that table from a built-in list when it is
 * empty and then reloads the same state. A second group of methods turns ICurrency values or
 * persisted strings into NumberFormatInfo objects and back, using parallel arrays that pair each
 * stored number or separator with its display text. CreateCurrencyInfo builds CurrencyInfo objects
 * from currency table rows, deriving format settings when a row carries only IsSymbolAfterValue.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Globalization;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.CommonStrings;

namespace TalvoNix.DataAccess
{
    /// <summary>
    /// Defines static methods and properties useful in working with currency
    /// </summary>
    public static class CurrencyUtils
    {
        public const string ApplicationSettingCategory = "Currency";
        public const string ApplicationSettingName = "Base Currency";
        public const string UserPreferenceName = "Default Job Currency";

        /// <summary>
        /// Parallel to SeparatorDescriptions: the separator at each index has its display text at
        /// the same index there. For example, GetSeparatorText(",") finds index 1 and returns the
        /// comma description. Reordering one array without the other breaks both GetSeparatorText
        /// and GetSeparatorValue.
        /// </summary>
        public static readonly string[] Separators = new string[]
            {
                ".",
                ",",
                "'",
                " "
            };

        /// <summary>
        /// Display text for Separators, in the same order. The space entry shows its description in
        /// brackets instead of appending the character itself.
        /// </summary>
        public static readonly string[] SeparatorDescriptions = new string[]
            {
                string.Concat(CoreContent.CurrencySeparatorDescriptionPeriod, " (.)"),
                string.Concat(CoreContent.CurrencySeparatorDescriptionComma, " (,)"),
                string.Concat(CoreContent.CurrencySeparatorDescriptionApostrophe, " (')"),
                string.Concat("[", CoreContent.CurrencySeparatorDescriptionSpace, "]")
            };

        /// <summary>
        /// Indexed by the NumberFormatInfo.CurrencyPositivePattern value 0 through 3, with $ for
        /// the symbol and 1.1 for the number. For example, index 3 is "1.1 $": the symbol follows
        /// the number, with a space.
        /// </summary>
        public static readonly string[] PositiveValuePatternDescriptions = new string[]
            {
                "$1.1",
                "1.1$",
                "$ 1.1",
                "1.1 $"
            };

        /// <summary>
        /// Indexed by the NumberFormatInfo.CurrencyNegativePattern value 0 through 15, in the same
        /// notation. Index 0 is "($1.1)" and index 4 is "(1.1$)", the two values that
        /// GetDefaultNegativeValuePattern returns.
        /// </summary>
        public static readonly string[] NegativeValuePatternDescriptions = new string[]
            {
                "($1.1)",
                "-$1.1",
                "$-1.1",
                "$1.1-",
                "(1.1$)",
                "-1.1$",
                "1.1-$",
                "1.1$-",
                "-1.1 $",
                "-$ 1.1",
                "1.1 $-",
                "$ 1.1-",
                "$ -1.1",
                "1.1- $",
                "($ 1.1)",
                "(1.1 $)",
            };

        /// <summary>
        /// Example text for each grouping choice. It is paired by index with DigitGroupSizeValues,
        /// not indexed by the value itself.
        /// </summary>
        public static readonly string[] DigitGroupSizeDescriptions = new string[]
            {
                "123456789",
                "123,456,789",
                "123456,789",
                "12,34,56,789"
            };

        /// <summary>
        /// Stored DigitGroupSize values for the descriptions above: no grouping is 0, repeated
        /// thousands is 3, one group of three followed by no more grouping is 1, and three then
        /// twos is 2. GetCurrencyGroupSizes expands each value into NumberFormatInfo group sizes;
        /// for example, 1 becomes { 3, 0 }, which formats 123456789 as 123456,789.
        /// </summary>
        public static readonly int[] DigitGroupSizeValues = new int[]
            {
                0,
                3,
                1,
                2
            };


        /// <summary>
        /// The "U.S. Dollar" currency item
        /// </summary>
        public static readonly CurrencyInfo USDollar = new CurrencyInfo("U.S. Dollar", "USD");

        /// <summary>
        /// The currency to use for a job component where it is necessary to vary the component's currencies
        /// </summary>
        public static readonly CurrencyInfo VariesCurrency = new CurrencyInfo(VariesName, VariesCode);
        /// <summary>
        /// GetCurrencySymbolInfo returns this directly for VariesCode, so the Varies currency
        /// resolves to the * symbol even though LoadData never adds it to the dictionaries. The
        /// constants it uses are const values, so declaration order does not matter.
        /// </summary>
        private static readonly CurrencySymbolInfo VariesSymbolInfo = new CurrencySymbolInfo(VariesCode, VariesSymbol, VariesName);
        private const string VariesName = "Varies";
        private const string VariesCode = "310186AB1AFB47deB125A3CFAB974407";
        private const string VariesSymbol = "*";

        /// <summary>
        /// The delimiter to use when converting an IFormatProvider object to a string for persistence
        /// </summary>
        private const string FormatProviderStringDelimiter = "{19ac44fd68f3}";

        /// <summary>
        /// Dictionary that has currency codes as the keys
        /// </summary>
        /// <remarks>
        /// Use a SortedDictionary for order preservation issues (mainly to avoid non-deterministic
        /// results in unit tests)
        /// </remarks>
        private static SortedDictionary<string, CurrencySymbolInfo> mCurrencySymbolInfoByCode
            = new SortedDictionary<string, CurrencySymbolInfo>();

        /// <summary>
        /// Dictionary that has currency symbols as the keys
        /// </summary>
        private static Dictionary<string, CurrencySymbolInfo> mCurrencySymbolInfoBySymbol
            = new Dictionary<string, CurrencySymbolInfo>();

        /// <summary>
        /// A list of the currency symbols, so each can support ICurrency
        /// </summary>
        private static List<CurrencySymbolInfo> mCurrencySymbolInfos = new List<CurrencySymbolInfo>();

        /// <summary>
        /// Substituted for a null array in CompareIntArray, so a null array and an empty array
        /// compare equal.
        /// </summary>
        private static readonly int[] EmptyIntArray = new int[0];

        #region static constructor
        // static constructor for the CurrencyUtils class.
        static CurrencyUtils()
        {
            // Loading errors are logged and swallowed. An exception escaping a static constructor
            // would make every later use of CurrencyUtils throw TypeInitializationException;
            // catching it here instead leaves the lookups empty.
            try
            {
                // Loading is attempted only when the CurrencySymbols table exists;
                // PopulateDataTable can create the rows and reload later.
                if (DataAccessManager.IsTablePresent("BidMaster", "CurrencySymbols"))
                {
                    LoadData(null, null);
                }
            }
            catch (Exception exception)
            {
                TalvoNix.UtilityServices.Configuration.LogManager.Log(exception);
            }
        }
        #endregion // static constructor	

        /// <summary>
        /// The body is empty. Calling it only ensures that the static constructor, and with it the
        /// initial load, has run.
        /// </summary>
        public static void Initialize()
        {
        }

        /// <summary>
        /// Returns an IFormatProvider that uses the currency values in the current context
        /// </summary>
        /// <param name="currency">
        /// An ICurrency implementation containing the currency values to apply
        /// </param>
        /// <returns>An IFormatProvider containing a clone of the NumberFormatInfo for the current culture modified to use the current currency values</returns>
        public static IFormatProvider CreateCurrencyFormatProvider(ICurrency currency)
        {
            // Cloning gives a writable copy, so the current culture's own NumberFormatInfo, which
            // is normally read-only, is never changed. A null currency returns this clone
            // untouched.
            NumberFormatInfo retVal = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();

            if (currency != null)
            {
                // An unknown or null code yields an empty symbol, because the CurrencySymbol
                // setter throws on null.
                retVal.CurrencySymbol = GetCurrencySymbol(currency.Code) ?? string.Empty;
                retVal.CurrencyDecimalSeparator = currency.DecimalSeparator;
                retVal.CurrencyGroupSeparator = currency.DigitGroupingSeparator;
                // NumberFormatInfo throws for a pattern outside the range it accepts.
                // GetCurrencyGroupSizes on the line below throws NotSupportedException for a
                // DigitGroupSize outside 0 through 3, so a bad currency fails here rather than at
                // formatting time.
                retVal.CurrencyNegativePattern = currency.NegativeValuePattern;
                retVal.CurrencyPositivePattern = currency.PositiveValuePattern;
                retVal.CurrencyGroupSizes = GetCurrencyGroupSizes(currency.DigitGroupSize);

                // The plain number separators are set as well, so number formats such as N use the
                // currency's separators too. NumberGroupSizes is not changed and keeps the
                // culture's value.
                retVal.NumberDecimalSeparator = currency.DecimalSeparator;
                retVal.NumberGroupSeparator = currency.DigitGroupingSeparator;
            }

            return retVal;
        }

        /// <summary>
        /// Compares, field by field, the values that CreateCurrencyFormatProvider sets and returns
        /// false at the first difference. Providers that are not NumberFormatInfo become null
        /// through the as casts, so two such providers count as equal, and one of them against a
        /// NumberFormatInfo counts as different.
        /// </summary>
        public static bool CompareCurrencyFormats(IFormatProvider a, IFormatProvider b)
        {
            NumberFormatInfo aInfo = a as NumberFormatInfo;
            NumberFormatInfo bInfo = b as NumberFormatInfo;

            // Reference equality covers both the same object and the case where both are null.
            if (aInfo == bInfo)
            {
                return true;
            }

            // if one of them is null and they're not both null (that was handled by the previous check), then we can't be the same
            if (aInfo == null || bInfo == null)
            {
                return false;
            }

            if (aInfo.CurrencySymbol != bInfo.CurrencySymbol)
            {
                return false;
            }

            if (aInfo.CurrencyDecimalSeparator != bInfo.CurrencyDecimalSeparator)
            {
                return false;
            }

            if (aInfo.CurrencyGroupSeparator != bInfo.CurrencyGroupSeparator)
            {
                return false;
            }

            if (aInfo.CurrencyNegativePattern != bInfo.CurrencyNegativePattern)
            {
                return false;
            }

            if (aInfo.CurrencyPositivePattern != bInfo.CurrencyPositivePattern)
            {
                return false;
            }

            if (aInfo.NumberDecimalSeparator != bInfo.NumberDecimalSeparator)
            {
                return false;
            }

            if (aInfo.NumberGroupSeparator != bInfo.NumberGroupSeparator)
            {
                return false;
            }

            // Arrays are compared element by element, because == on arrays compares references
            // only.
            if (!CompareIntArray(aInfo.CurrencyGroupSizes, bInfo.CurrencyGroupSizes))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null arrays are replaced by an empty array, so null equals { } but not { 0 }. A length
        /// mismatch makes result false before the loop starts, and the loop stops at the first
        /// differing element.
        /// </summary>
        private static bool CompareIntArray(int[] x, int[] y)
        {
            if (x == y)
            {
                return true;
            }
            else
            {
                if (x == null)
                {
                    x = EmptyIntArray;
                }

                if (y == null)
                {
                    y = EmptyIntArray;
                }

                bool result = x.Length == y.Length;

                for (int i = 0; result && (i < x.Length); i++)
                {
                    result = x[i] == y[i];
                }

                return result;
            }
        }

        /// <summary>
        /// Converts a formatProvider object to a string value
        /// </summary>
        /// <param name="formatProvider">IFormatProvider object</param>
        /// <returns>For NumberFormatInfo objects, a string containing a delimited list of the format properties in an order specific
        /// to this class. For other cases, null</returns>
        public static string FormatProviderToString(IFormatProvider formatProvider)
        {
            // Writes six fields in a fixed order that FormatProviderFromString reads back by
            // position: symbol, decimal separator, group separator, negative pattern, positive
            // pattern and collapsed group size. For "$", ".", ",", 0, 0 and { 3 }, the tokens $ .
            // , 0 0 3 are joined with FormatProviderStringDelimiter. A field that itself contained
            // the delimiter would shift every later token when read back.
            string retVal = null;

            if (formatProvider is NumberFormatInfo)
            {
                NumberFormatInfo nfi = (NumberFormatInfo)formatProvider;
                // The two patterns and the group size are written with the invariant culture, so
                // the string parses the same whatever culture is current when it is read.
                string[] tokens = 
                    {
                        nfi.CurrencySymbol,
                        nfi.CurrencyDecimalSeparator,
                        nfi.CurrencyGroupSeparator,
                        nfi.CurrencyNegativePattern.ToString(NumberFormatInfo.InvariantInfo),
                        nfi.CurrencyPositivePattern.ToString(NumberFormatInfo.InvariantInfo),
                        GetDigitGroupSize(nfi.CurrencyGroupSizes).ToString(NumberFormatInfo.InvariantInfo)
                    };

                // Group sizes collapse to a single DigitGroupSize through GetDigitGroupSize, and
                // GetCurrencyGroupSizes expands that value again on reading. { 3, 2 } survives as
                // 2, but an array such as { 4 } is written as 4, and reading it back then throws
                // NotSupportedException.
                retVal = string.Join(CurrencyUtils.FormatProviderStringDelimiter, tokens);
            }

            return retVal;
        }

        /// <summary>
        /// Creates a formatProvider (NumberFormatInfo object) from a string created by FormatProviderToString
        /// </summary>
        /// <param name="formatProviderString">The string representation of the formatProvider object</param>
        /// <returns></returns>
        public static IFormatProvider FormatProviderFromString(string formatProviderString)
        {
            IFormatProvider retVal = null;

            // A null or empty string gives null. Otherwise the result starts as a clone of the
            // current culture's format, so any field not stored in the string, such as the plain
            // number separators, comes from that culture.
            if (!string.IsNullOrEmpty(formatProviderString))
            {
                retVal = (IFormatProvider)NumberFormatInfo.CurrentInfo.Clone();

                NumberFormatInfo nfi = (NumberFormatInfo)retVal;

                // StringSplitOptions.None keeps empty tokens, so an empty symbol still occupies
                // index 0. Fewer than six tokens makes the indexing below throw
                // IndexOutOfRangeException, and a malformed number makes int.Parse throw
                // FormatException.
                string[] tokens = formatProviderString.Split(new string[] { CurrencyUtils.FormatProviderStringDelimiter }, StringSplitOptions.None);

                nfi.CurrencySymbol = tokens[0];
                nfi.CurrencyDecimalSeparator = tokens[1];
                nfi.CurrencyGroupSeparator = tokens[2];
                nfi.CurrencyNegativePattern = int.Parse(tokens[3], NumberFormatInfo.InvariantInfo);
                nfi.CurrencyPositivePattern = int.Parse(tokens[4], NumberFormatInfo.InvariantInfo);
                nfi.CurrencyGroupSizes = GetCurrencyGroupSizes(int.Parse(tokens[5], NumberFormatInfo.InvariantInfo));
            }

            return retVal;
        }

        /// <summary>
        /// Expands a DigitGroupSize value into NumberFormatInfo.CurrencyGroupSizes. 0 gives { 0 },
        /// no grouping; 1 gives { 3, 0 }, where the trailing 0 stops grouping after the first three
        /// digits; 2 gives { 3, 2 }, threes then twos; 3 gives { 3 }, repeated threes.
        /// GetDigitGroupSize maps each of these results back to the same number.
        /// </summary>
        public static int[] GetCurrencyGroupSizes(int digitGroupSize)
        {
            if (digitGroupSize == 0)
            {
                return new int[] { 0 };
            }
            else if (digitGroupSize == 1)
            {
                return new int[] { 3, 0 };
            }
            else if (digitGroupSize == 2)
            {
                return new int[] { 3, 2 };
            }
            else if (digitGroupSize == 3)
            {
                return new int[] { 3 };
            }
            else
            {
                throw new NotSupportedException("digitGroupSize must be one of the following values: 0, 1, 2, 3");
            }
        }

        /// <summary>
        /// Converts the CurrencyGroupSizes value from a NumberFormatInfo to a single int value
        /// </summary>
        /// <param name="currencyGroupSizes">Value to convert</param>
        /// <returns>The DigitGroupSize value to which the given currencyGroupSizes corresponds</returns>
        public static int GetDigitGroupSize(int[] currencyGroupSizes)
        {
            int retVal = 0;

            if ((currencyGroupSizes != null) && (currencyGroupSizes.Length > 0))
            {
                // The last group size is kept, except that { 3, 0 } gives 1. For example, { 3, 2 }
                // gives 2 and { 3 } gives 3. A null or empty array gives 0.
                retVal = currencyGroupSizes[currencyGroupSizes.Length - 1];
                // { 3, 0 } is the only shape here whose last element is 0 with more than one
                // element. A lone { 0 } keeps 0.
                if ((retVal == 0) && (currencyGroupSizes.Length > 1))
                {
                    retVal = 1;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the default positive value pattern based upon whether the symbol appears before or after the value
        /// </summary>
        /// <param name="isSymbolAfterValue">Indicates whether the symbol appears before or after the value</param>
        /// <returns></returns>
        public static int GetDefaultPositiveValuePattern(bool isSymbolAfterValue)
        {
            // Pattern 1 is "1.1$" and pattern 0 is "$1.1"; neither has a space.
            return isSymbolAfterValue ? 1 : 0;
        }

        /// <summary>
        /// Returns the default negative value pattern based upon whether the symbol appears before or after the value
        /// </summary>
        /// <param name="isSymbolAfterValue">Indicates whether the symbol appears before or after the value</param>
        /// <returns></returns>
        public static int GetDefaultNegativeValuePattern(bool isSymbolAfterValue)
        {
            // Pattern 4 is "(1.1$)" and pattern 0 is "($1.1)", so both defaults show negative
            // amounts in parentheses.
            return isSymbolAfterValue ? 4 : 0;
        }

        public static string GetPositiveValuePatternText(int positiveValuePattern)
        {
            // Values outside 0 through 3, including negatives, give null instead of an exception.
            if ((positiveValuePattern < 0) || (positiveValuePattern > PositiveValuePatternDescriptions.Length - 1))
            {
                return null;
            }

            return PositiveValuePatternDescriptions[positiveValuePattern];
        }

        public static string GetNegativeValuePatternText(int negativeValuePattern)
        {
            // Values outside 0 through 15 give null, so this method accepts the -1 that
            // GetNegativeValuePattern returns for unknown text.
            if ((negativeValuePattern < 0) || (negativeValuePattern > NegativeValuePatternDescriptions.Length - 1))
            {
                return null;
            }

            return NegativeValuePatternDescriptions[negativeValuePattern];
        }

        public static int GetPositiveValuePattern(string positiveValuePatternText)
        {
            // Exact, case-sensitive match against the descriptions; text not in the list gives -1.
            return Array.IndexOf(PositiveValuePatternDescriptions, positiveValuePatternText);
        }

        public static int GetNegativeValuePattern(string negativeValuePatternText)
        {
            return Array.IndexOf(NegativeValuePatternDescriptions, negativeValuePatternText);
        }

        /// <summary>
        /// Indicates whether the symbol appears before the value, in the specified positive value pattern
        /// </summary>
        /// <param name="positiveValuePattern">One of the numbers 0 through 3. 0 indicates that symbol precedes the value without a separating space; 1 indicates that the symbol follows the value without a separating space; 2 indicates that the symbol precedes the value with a separating space; and 3 indicates that the symbol follows the value with a separating space.</param>
        /// <returns></returns>
        public static bool IsPositiveValuePatternSymbolBefore(int positiveValuePattern)
        {
            // Patterns 1 and 3, and any number outside 0 through 3, give false.
            return (positiveValuePattern == 0) || (positiveValuePattern == 2);
        }

        public static string GetSeparatorText(string separatorValue)
        {
            // The separator's position in Separators selects the description at the same index; a
            // separator not in the list gives null.
            int index = Array.IndexOf(Separators, separatorValue);

            if (index < 0)
            {
                return null;
            }

            return SeparatorDescriptions[index];
        }

        public static string GetSeparatorValue(string separatorText)
        {
            // The reverse lookup: exact description text maps back to its separator, and any other
            // text gives null.
            int index = Array.IndexOf(SeparatorDescriptions, separatorText);

            if (index < 0)
            {
                return null;
            }

            return Separators[index];
        }

        public static string GetDigitGroupSizeText(int digitGroupSizeValue)
        {
            // The value's position in DigitGroupSizeValues selects the description. For example, 1
            // is found at index 2 and returns "123456,789"; a value outside 0 through 3 gives
            // null.
            int index = Array.IndexOf(DigitGroupSizeValues, digitGroupSizeValue);

            if (index < 0)
            {
                return null;
            }

            return DigitGroupSizeDescriptions[index];
        }

        public static int GetDigitGroupSizeValue(string digitGroupSizeText)
        {
            // Returns -1 for text that is not one of the four descriptions, since 0 is itself a
            // valid group size.
            int index = Array.IndexOf(DigitGroupSizeDescriptions, digitGroupSizeText);

            if (index < 0)
            {
                return -1;
            }

            return DigitGroupSizeValues[index];
        }

        public static CurrencySymbolInfo[] CurrencySymbols
        {
            get
            {
                // Builds a new array on each call, so callers cannot add or remove entries in the
                // shared list, although the CurrencySymbolInfo objects themselves are shared.
                return mCurrencySymbolInfos.ToArray();
            }
        }

        /// <summary>
        /// Given a code, returns the symbol of that currency.
        /// </summary>
        /// <param name="code">The currency code</param>
        /// <returns>Symbol of the currency with the selected code. Returns null if the code was not found.</returns>
        public static string GetCurrencySymbol(string code)
        {
            // Inherits GetCurrencySymbolInfo's handling of VariesCode and of unknown, null or
            // empty codes.
            CurrencySymbolInfo currencySymbolInfo = GetCurrencySymbolInfo(code);

            if (currencySymbolInfo == null)
            {
                return null;
            }

            return currencySymbolInfo.Symbol;
        }

        /// <summary>
        /// Given a currency, returns the symbol for that currency
        /// </summary>
        /// <param name="currency">The currency</param>
        /// <returns>Symbol or null, if the code could not be found</returns>
        public static string GetCurrencySymbol(ICurrency currency)
        {
            CurrencySymbolInfo currencySymbolInfo = null;

            // A null currency skips the lookup and gives null.
            if (currency != null)
            {
                currencySymbolInfo = GetCurrencySymbolInfo(currency.Code);
            }

            if (currencySymbolInfo == null)
            {
                return null;
            }

            return currencySymbolInfo.Symbol;
        }

        /// <summary>
        /// Given a code, returns the CurrencySymbolInfo object that represents that currency.
        /// </summary>
        /// <param name="code">The currency code</param>
        /// <returns>CurrencySymbolInfo object with the selected code. Returns null if the code was not found.</returns>
        public static CurrencySymbolInfo GetCurrencySymbolInfo(string code)
        {
            // VariesCode is checked before the dictionary, because the Varies entry is never
            // loaded into it. A null or empty code fails the next test and gives null before
            // ContainsKey is reached, which would throw on null.
            if (code == VariesCode)
            {
                return CurrencyUtils.VariesSymbolInfo;
            }
            else if (!string.IsNullOrEmpty(code) && mCurrencySymbolInfoByCode.ContainsKey(code))
            {
                return mCurrencySymbolInfoByCode[code];
            }

            return null;
        }

        /// <summary>
        /// Given a symbol, returns the CurrencySymbolInfo object that represents that currency.
        /// </summary>
        /// <param name="symbol">The currency symbol</param>
        /// <returns>CurrencySymbolInfo object with the selected symbol. Returns null if the symbol was not found.</returns>
        public static CurrencySymbolInfo GetCurrencySymbolInfoBySymbol(string symbol)
        {
            CurrencySymbolInfo retVal = null;

            // When several currencies share a symbol, such as "$", the dictionary holds whichever
            // one LoadData stored last, so the result is a single currency, not all of them.
            if (!string.IsNullOrEmpty(symbol) && mCurrencySymbolInfoBySymbol.TryGetValue(symbol, out retVal))
            {
                return retVal;
            }

            return null;
        }

        /// <summary>
        /// Given a currency name, returns the CurrencyInfo object that represents that currency.
        /// </summary>
        /// <param name="name">The currency name</param>
        /// <returns>CurrencyInfo object with the selected name. Returns null if the name was not found.</returns>
        public static CurrencyInfo GetLibraryCurrency(string name)
        {
            CurrencyInfo retVal = null;

            if (!string.IsNullOrEmpty(name))
            {
                // Loads the whole Currencies table of the library database on every call and
                // filters it in memory.
                DataTable currencyTable = DataAccessManager.LoadTable(DatabaseServer.LibraryDatabaseName, "Currencies");

                if (currencyTable != null)
                {
                    // Single quotes in the name are doubled, so a name containing an apostrophe
                    // stays one string literal in the DataTable filter expression.
                    DataRow[] matchingRows = currencyTable.Select(string.Format(CultureInfo.InvariantCulture, "Name='{0}'", name.Replace("'", "''")));

                    if (matchingRows.Length > 0)
                    {
                        // When names repeat, only the first matching row is used.
                        retVal = CreateCurrencyInfo(matchingRows[0]);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns a collection of the currency codes contained by the currency group
        /// </summary>
        /// <returns>ICollection of the currency codes</returns>
        public static ICollection<string> GetAllCurrencyCodes()
        {
            // Returns the dictionary's live key collection in sorted order, not a copy, so it
            // reflects later loads. The Varies code is never among the keys.
            return mCurrencySymbolInfoByCode.Keys;
        }

        /// <summary>
        /// Creates a CurrencyInfo object from the contents of the given row (MUST BE A ROW OF A CURRENCY TABLE)
        /// </summary>
        /// <param name="currencyRow">Row to use as a source</param>
        /// <returns>CurrencyInfo object containing the values from the given row</returns>
        public static CurrencyInfo CreateCurrencyInfo(DataRow currencyRow)
        {
            CurrencyInfo retVal = null;

            // A null row gives null.
            if (currencyRow != null)
            {
                retVal = new CurrencyInfo();

                // UID is optional. A Guid value is used as is and a string is parsed; a null value
                // or any other type leaves UID at its default.
                if (currencyRow.Table.Columns.Contains("UID"))
                {
                    object value = currencyRow["UID"];
                    if (!DataAccessManager.IsNullValue(value))
                    {
                        if (value is Guid)
                        {
                            retVal.UID = (Guid)value;
                        }
                        else if (value is string)
                        {
                            // new Guid throws FormatException for a string that is not in a GUID
                            // format.
                            retVal.UID = new Guid((string)value);
                        }
                    }
                }
                retVal.Name = DataAccessManager.GetSafeDbString(currencyRow["Name"]);
                retVal.Code = DataAccessManager.GetSafeDbString(currencyRow["Code"]);
                retVal.ConversionRate = DataAccessManager.GetSafeDbDouble(currencyRow["ConversionRate"]);
                // && binds tighter than ||. The explicit format columns are read when
                // IsSymbolAfterValue is absent or null, or when PositiveValuePattern is present
                // and not null. Only a row with IsSymbolAfterValue set and no PositiveValuePattern
                // value takes the else branch.
                if (!currencyRow.Table.Columns.Contains("IsSymbolAfterValue") || currencyRow.IsNull("IsSymbolAfterValue") ||
                    currencyRow.Table.Columns.Contains("PositiveValuePattern") && (!currencyRow.IsNull("PositiveValuePattern")))
                {
                    retVal.PositiveValuePattern = DataAccessManager.GetSafeDbInt(currencyRow["PositiveValuePattern"]);
                    retVal.NegativeValuePattern = DataAccessManager.GetSafeDbInt(currencyRow["NegativeValuePattern"]);
                    retVal.DecimalSeparator = DataAccessManager.GetSafeDbString(currencyRow["DecimalSeparator"]);
                    retVal.DigitGroupingSeparator = DataAccessManager.GetSafeDbString(currencyRow["DigitGroupingSeparator"]);
                    retVal.DigitGroupSize = DataAccessManager.GetSafeDbInt(currencyRow["DigitGroupSize"]);
                }
                else
                {
                    // Derives the whole format from this one flag plus invariant defaults. For
                    // true the result is pattern 1 ("1.1$"), negative pattern 4 ("(1.1$)"), "." as
                    // decimal separator, "," as group separator, and DigitGroupSize 3, the first
                    // element of the invariant { 3 }, which GetCurrencyGroupSizes turns back into
                    // { 3 }.
                    bool isSymbolAfterValue = DataAccessManager.GetSafeDbBool(currencyRow["IsSymbolAfterValue"]);

                    retVal.PositiveValuePattern = GetDefaultPositiveValuePattern(isSymbolAfterValue);
                    retVal.NegativeValuePattern = GetDefaultNegativeValuePattern(isSymbolAfterValue);
                    retVal.DecimalSeparator = NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator;
                    retVal.DigitGroupingSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
                    retVal.DigitGroupSize = NumberFormatInfo.InvariantInfo.CurrencyGroupSizes[0];
                }

                // certain currencies change from time to time - update to the new value
                // if indicated
                retVal.Code = MapCurrencyCodeIfOutdated(retVal.Code);
            }

            return retVal;
        }

        /// <summary>
        /// Seeds the CurrencySymbols table from PopulateLists only when the table has no rows. It
        /// then reloads the in-memory lookups through LoadData with the same connection and
        /// transaction, whether or not any rows were inserted.
        /// </summary>
        public static void PopulateDataTable(SqlConnection connection, TransactionWrapper transaction)
        {
            using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, connection, transaction))
            {
                using (SqlCommand command = DataAccessManager.CreateSqlCommand(string.Empty, context))
                {
                    // ExecuteScalar returns the first column of the first row, or null when the
                    // query returns no rows; that null is the emptiness test below.
                    command.CommandText = string.Concat("SELECT Code FROM ", context.TablePrefix, "CurrencySymbols");

                    // We only want to import the resource data if the table is empty
                    if (command.ExecuteScalar() == null)
                    {
                        // The same command is reused, so the parameters are added once and only
                        // their values change for each row.
                        command.CommandText = "INSERT INTO " + context.TablePrefix +
                            "CurrencySymbols (Code, Symbol, Description) VALUES (@Code, @Symbol, @Description)";

                        // The sizes set the NVarChar lengths sent: 3 characters for a code, 10 for
                        // a symbol and 200 for a description.
                        command.Parameters.Add("@Code", SqlDbType.NVarChar, 3);
                        command.Parameters.Add("@Symbol", SqlDbType.NVarChar, 10);
                        command.Parameters.Add("@Description", SqlDbType.NVarChar, 200);

                        foreach (CurrencySymbolInfo info in PopulateLists())
                        {
                            command.Parameters[0].Value = info.Code;
                            command.Parameters[1].Value = info.Symbol;
                            // A null name is sent as DBNull, because ADO.NET treats a null
                            // parameter value as not supplied instead of as SQL NULL.
                            command.Parameters[2].Value = info.Name ?? Convert.DBNull;

                            command.ExecuteNonQuery();
                        }
                    }
                }
            }

            LoadData(connection, transaction);
        }

        /// <summary>
        /// Maps GHC to GHS and TRL to TRY. Any other code, including null, is returned unchanged.
        /// </summary>
        public static string MapCurrencyCodeIfOutdated(string code)
        {
            if (code == "GHC")
            {
                return "GHS";
            }
            else if (code == "TRL")
            {
                return "TRY";
            }

            return code;
        }

        /// <summary>
        /// Runs LoadDataWork through DataAccessManager.RequestDatabaseWork by method name. The name
        /// is a string, so renaming LoadDataWork or changing its parameters is not caught at
        /// compile time.
        /// </summary>
        private static void LoadData(SqlConnection connection, TransactionWrapper transaction)
        {
            // A null connection or transaction is passed as the Type of that parameter instead of
            // null. The result is cast back to the list type that LoadDataWork returns.
            List<CurrencySymbolInfo> currencySymbolInfos =
                (List<CurrencySymbolInfo>)DataAccessManager.RequestDatabaseWork(typeof(CurrencyUtils),
                    "LoadDataWork", new object[] { connection ?? (object)typeof(SqlConnection), transaction ?? (object)typeof(TransactionWrapper) });

            // A null result leaves the existing list and dictionaries as they were.
            if (currencySymbolInfos != null)
            {
                // This resource manager doesn't implement IEnumerable, so use the underlying resourceSet
                Dictionary<string, string> names = CurrencyNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true)
                    .OfType<DictionaryEntry>().ToDictionary(r => r.Key.ToString(), r => r.Value.ToString());

                // Fill in the display names using the resource
                foreach (CurrencySymbolInfo info in currencySymbolInfos)
                {
                    // TryGetValue sets DisplayName to null for a code with no resource entry. The
                    // out argument works here because DisplayName is a field.
                    names.TryGetValue(info.Code, out info.DisplayName);
                }

                // The list is replaced as a whole, but the dictionaries below are only written key
                // by key, so entries stored by an earlier load under keys that are absent now
                // remain.
                mCurrencySymbolInfos.Clear();
                mCurrencySymbolInfos.AddRange(currencySymbolInfos);

                // Populate the dictionaries from code/symbol to currency
                foreach (CurrencySymbolInfo info in currencySymbolInfos)
                {
                    mCurrencySymbolInfoByCode[info.Code] = info;
                    // If the table holds the built-in rows, "$" is shared by ARS, AUD, USD and
                    // others. Each assignment overwrites the previous one, so the symbol maps to
                    // the last of them in list order.
                    mCurrencySymbolInfoBySymbol[info.Symbol] = info;
                }
            }
        }

        /// <summary>
        /// Reads every row of CurrencySymbols into CurrencySymbolInfo objects. GetString throws
        /// when a column holds NULL, so all three columns must be non-null strings.
        /// </summary>
        private static List<CurrencySymbolInfo> LoadDataWork(SqlConnection connection, TransactionWrapper transaction)
        {
            List<CurrencySymbolInfo> retVal = null;

            using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, connection, transaction))
            {
                using (SqlCommand command = DataAccessManager.CreateSqlCommand(string.Empty, context))
                {
                    command.CommandText = "SELECT Code, Symbol, Description FROM " + context.TablePrefix + "CurrencySymbols";

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // AddCurrencySymbol creates the list on the first row through ref, so
                            // an empty table leaves retVal null until the check below.
                            AddCurrencySymbol(reader.GetString(0), reader.GetString(1), reader.GetString(2), ref retVal);
                        }
                    }
                }
            }

            // Returns an empty list instead of null, so LoadData still clears its list when the
            // table has no rows.
            if (retVal == null)
            {
                retVal = new List<CurrencySymbolInfo>();
            }

            // Sorts with CurrencySymbolInfo's own comparison, the same ordering PopulateLists
            // applies.
            retVal.Sort();

            return retVal;
        }

        /// <summary>
        /// Builds the rows used to seed an empty CurrencySymbols table. The descriptions here are
        /// stored as the table's Description column, while LoadData takes display names from the
        /// CurrencyNames resource.
        /// </summary>
        private static List<CurrencySymbolInfo> PopulateLists()
        {
            List<CurrencySymbolInfo> symbolInfos = new List<CurrencySymbolInfo>();

            // Note: Uses ISO-4217 codes
            // Source: http://www.xe.com/symbols.php
            AddCurrencySymbol("AFN", "؋", "Afghanistan, Afghani", ref symbolInfos);
            AddCurrencySymbol("ALL", "Lek", "Albania, Lek", ref symbolInfos);
            AddCurrencySymbol("DZD", "DA", "Algeria, Dinar", ref symbolInfos);
            AddCurrencySymbol("AOA", "Kz", "Angola, Kwanza", ref symbolInfos);
            AddCurrencySymbol("ARS", "$", "Argentina, Peso", ref symbolInfos);
            AddCurrencySymbol("AMD", "֏", "Armenia, Dram", ref symbolInfos);
            AddCurrencySymbol("AWG", "ƒ", "Aruba, Guilder", ref symbolInfos);
            AddCurrencySymbol("AUD", "$", "Australia, Dollar", ref symbolInfos);
            AddCurrencySymbol("AZN", "ман", "Azerbaijan, Manat", ref symbolInfos);
            AddCurrencySymbol("BSD", "$", "Bahamas, Dollar", ref symbolInfos);
            AddCurrencySymbol("BHD", "BD", "Bahrain, Dinar", ref symbolInfos);
            AddCurrencySymbol("BDT", "Tk", "Bangladesh, Taka", ref symbolInfos);
            AddCurrencySymbol("BBD", "$", "Barbados, Dollar", ref symbolInfos);
            AddCurrencySymbol("BYR", "Br", "Belarus, Ruble", ref symbolInfos);
            AddCurrencySymbol("BZD", "BZ$", "Belize, Dollar", ref symbolInfos);
            AddCurrencySymbol("BMD", "$", "Bermuda, Dollar", ref symbolInfos);
            AddCurrencySymbol("BTN", "Nu.", "Bhutan, Ngultrum", ref symbolInfos);
            AddCurrencySymbol("BOB", "$b", "Bolivia, Boliviano", ref symbolInfos);
            AddCurrencySymbol("BAM", "KM", "Bosnia and Herzegovina, Convertible Mark", ref symbolInfos);
            AddCurrencySymbol("BWP", "P", "Botswana, Pula", ref symbolInfos);
            AddCurrencySymbol("BRL", "R$", "Brazil, Real", ref symbolInfos);
            AddCurrencySymbol("BND", "$", "Brunei Darussalam, Dollar", ref symbolInfos);
            AddCurrencySymbol("BGN", "лв", "Bulgaria, Lev", ref symbolInfos);
            AddCurrencySymbol("BIF", "FBu", "Burundi, Franc", ref symbolInfos);
            AddCurrencySymbol("KHR", "៛", "Cambodia, Riel", ref symbolInfos);
            AddCurrencySymbol("CAD", "$", "Canada, Dollar", ref symbolInfos);
            AddCurrencySymbol("CVE", "$", "Cape Verde, Escudo", ref symbolInfos);
            AddCurrencySymbol("KYD", "$", "Cayman Islands, Dollar", ref symbolInfos);
            AddCurrencySymbol("XOF", "CFA", "CFA Franc BCEAO", ref symbolInfos);
            AddCurrencySymbol("XPF", "CFP", "CFP Franc", ref symbolInfos);
            AddCurrencySymbol("CLP", "$", "Chile, Peso", ref symbolInfos);
            AddCurrencySymbol("CNY", "¥", "China, Yuan Renminbi", ref symbolInfos);
            AddCurrencySymbol("COP", "$", "Colombia, Peso", ref symbolInfos);
            AddCurrencySymbol("KMF", "CF", "Comoros, Franc", ref symbolInfos);
            AddCurrencySymbol("CDF", "FC", "Congo, Franc", ref symbolInfos);
            AddCurrencySymbol("CRC", "₡", "Costa Rica, Colon", ref symbolInfos);
            AddCurrencySymbol("HRK", "kn", "Croatia, Kuna", ref symbolInfos);
            AddCurrencySymbol("CUP", "₱", "Cuba, Peso", ref symbolInfos);
            AddCurrencySymbol("CUC", "CUC$", "Cuba, Peso Convertible", ref symbolInfos);
            AddCurrencySymbol("CZK", "Kč", "Czech Republic, Koruna", ref symbolInfos);
            AddCurrencySymbol("DKK", "kr", "Denmark, Krone", ref symbolInfos);
            AddCurrencySymbol("DJF", "Fdj", "Djibouti, Franc", ref symbolInfos);
            AddCurrencySymbol("DOP", "RD$", "Dominican Republic, Peso", ref symbolInfos);
            AddCurrencySymbol("XCD", "$", "East Caribbean, Dollar", ref symbolInfos);
            AddCurrencySymbol("EGP", "£", "Egypt, Pound", ref symbolInfos);
            AddCurrencySymbol("SVC", "$", "El Salvador, Colon", ref symbolInfos);
            AddCurrencySymbol("EEK", "kr", "Estonia, Krooni", ref symbolInfos);
            AddCurrencySymbol("ERN", "Nfk", "Eritrea, Nakfa", ref symbolInfos);
            AddCurrencySymbol("ETB", "Br", "Ethiopia, Birr", ref symbolInfos);
            AddCurrencySymbol("EUR", "€", "Euro Member countries", ref symbolInfos);
            AddCurrencySymbol("FKP", "£", "Falkland Islands (Malvinas), Pound", ref symbolInfos);
            AddCurrencySymbol("FJD", "$", "Fiji, Dollar", ref symbolInfos);
            AddCurrencySymbol("GMD", "D", "Gambia, Dalasi", ref symbolInfos);
            AddCurrencySymbol("GEL", "₾", "Georgia, Lari", ref symbolInfos);
            // GHS and TRY appear here instead of GHC and TRL, matching the codes
            // MapCurrencyCodeIfOutdated produces.
            AddCurrencySymbol("GHS", "¢", "Ghana, Cedi", ref symbolInfos);
            AddCurrencySymbol("GIP", "£", "Gibraltar, Pound", ref symbolInfos);
            AddCurrencySymbol("GTQ", "Q", "Guatemala, Quetzal", ref symbolInfos);
            AddCurrencySymbol("GGP", "£", "Guernsey, Pound", ref symbolInfos);
            AddCurrencySymbol("GNF", "FG", "Guinea, Franc", ref symbolInfos);
            AddCurrencySymbol("GYD", "$", "Guyana, Dollar", ref symbolInfos);
            AddCurrencySymbol("HTG", "kn", "Haiti, Gourde", ref symbolInfos);
            AddCurrencySymbol("HNL", "L", "Honduras, Lempira", ref symbolInfos);
            AddCurrencySymbol("HKD", "$", "Hong Kong, Dollar", ref symbolInfos);
            AddCurrencySymbol("HUF", "Ft", "Hungary, Forint", ref symbolInfos);
            AddCurrencySymbol("ISK", "kr", "Iceland, Krona", ref symbolInfos);
            AddCurrencySymbol("INR", "₹", "India, Rupee", ref symbolInfos);
            AddCurrencySymbol("IDR", "Rp", "Indonesia, Rupiah", ref symbolInfos);
            AddCurrencySymbol("IRR", "﷼", "Iran, Rial", ref symbolInfos);
            AddCurrencySymbol("IQD", "IQD", "Iraq, Dinar", ref symbolInfos);
            AddCurrencySymbol("IMP", "£", "Isle of Man, Pound", ref symbolInfos);
            AddCurrencySymbol("ILS", "₪", "Israel, Sheqel", ref symbolInfos);
            AddCurrencySymbol("JMD", "J$", "Jamaica, Dollar", ref symbolInfos);
            AddCurrencySymbol("JPY", "¥", "Japan, Yen", ref symbolInfos);
            AddCurrencySymbol("JEP", "£", "Jersey, Pound", ref symbolInfos);
            AddCurrencySymbol("JOD", "JOD", "Jordan, Dinar", ref symbolInfos);
            AddCurrencySymbol("KZT", "лв", "Kazakhstan, Tenge", ref symbolInfos);
            AddCurrencySymbol("KES", "KSh", "Kenya, Shilling", ref symbolInfos);
            AddCurrencySymbol("KWD", "KD", "Kuwait, Dinar", ref symbolInfos);
            AddCurrencySymbol("KGS", "лв", "Kyrgyzstan, Som", ref symbolInfos);
            AddCurrencySymbol("LAK", "₭", "Laos, Kip", ref symbolInfos);
            AddCurrencySymbol("LVL", "Ls", "Latvia, Lati", ref symbolInfos);
            AddCurrencySymbol("LBP", "£", "Lebanon, Pound", ref symbolInfos);
            AddCurrencySymbol("LSL", "L", "Lesotho, Loti", ref symbolInfos);
            AddCurrencySymbol("LRD", "$", "Liberia, Dollar", ref symbolInfos);
            AddCurrencySymbol("LYD", "LD", "Libya, Dinar", ref symbolInfos);
            AddCurrencySymbol("LTL", "Lt", "Lithuania, Litai", ref symbolInfos);
            AddCurrencySymbol("MOP", "MOP$", "Macau, Pataca", ref symbolInfos);
            AddCurrencySymbol("MKD", "ден", "Macedonia, Denar", ref symbolInfos);
            AddCurrencySymbol("MGA", "Ar", "Madagascar, Malagasy Ariary", ref symbolInfos);
            AddCurrencySymbol("MWK", "MK", "Malawi, Kwacha", ref symbolInfos);
            AddCurrencySymbol("MYR", "RM", "Malaysia, Ringgit", ref symbolInfos);
            AddCurrencySymbol("MVR", "MRf", "Maldives, Rufiyaa", ref symbolInfos);
            AddCurrencySymbol("MRO", "UM", "Mauritania, Ouguiya", ref symbolInfos);
            AddCurrencySymbol("MUR", "₨", "Mauritius, Rupee", ref symbolInfos);
            AddCurrencySymbol("MXN", "$", "Mexico, Peso", ref symbolInfos);
            AddCurrencySymbol("MDL", "MDL", "Moldova, Leu", ref symbolInfos);
            AddCurrencySymbol("MNT", "₮", "Mongolia, Tugrik", ref symbolInfos);
            AddCurrencySymbol("MAD", "MAD", "Morocco, Dirham", ref symbolInfos);
            AddCurrencySymbol("MZN", "MT", "Mozambique, Meticai", ref symbolInfos);
            AddCurrencySymbol("MMK", "K", "Myanmar, Burmese Kyat", ref symbolInfos);
            AddCurrencySymbol("NAD", "$", "Namibia, Dollar", ref symbolInfos);
            AddCurrencySymbol("NPR", "₨", "Nepal, Rupee", ref symbolInfos);
            AddCurrencySymbol("ANG", "ƒ", "Netherlands Antillean, Guilder", ref symbolInfos);
            AddCurrencySymbol("NZD", "$", "New Zealand, Dollar", ref symbolInfos);
            AddCurrencySymbol("NIO", "C$", "Nicaragua, Cordoba Oro", ref symbolInfos);
            AddCurrencySymbol("NGN", "₦", "Nigeria, Naira", ref symbolInfos);
            AddCurrencySymbol("KPW", "₩", "North Korea, Won", ref symbolInfos);
            AddCurrencySymbol("NOK", "kr", "Norway, Krone", ref symbolInfos);
            AddCurrencySymbol("OMR", "﷼", "Oman, Rial Omani", ref symbolInfos);
            AddCurrencySymbol("PKR", "₨", "Pakistan, Rupee", ref symbolInfos);
            AddCurrencySymbol("PAB", "B/.", "Panama, Balboa", ref symbolInfos);
            AddCurrencySymbol("PGK", "K", "Papua New Guinea, Kina", ref symbolInfos);
            AddCurrencySymbol("PYG", "Gs", "Paraguay, Guarani", ref symbolInfos);
            AddCurrencySymbol("PEN", "S/.", "Peru, Sol", ref symbolInfos);
            AddCurrencySymbol("PHP", "₱", "Philippines, Peso", ref symbolInfos);
            AddCurrencySymbol("PLN", "zł", "Poland, Zloty", ref symbolInfos);
            AddCurrencySymbol("QAR", "﷼", "Qatar, Rial", ref symbolInfos);
            AddCurrencySymbol("RON", "lei", "Romania, Lei", ref symbolInfos);
            AddCurrencySymbol("RUB", "₽", "Russia, Ruble", ref symbolInfos);
            AddCurrencySymbol("RWF", "FRw", "Rwanda, Franc", ref symbolInfos);
            AddCurrencySymbol("SHP", "£", "Saint Helena, Pound", ref symbolInfos);
            AddCurrencySymbol("WST", "$", "Samoa, Tala", ref symbolInfos);
            AddCurrencySymbol("STD", "Db", "Sao Tome And Principe, Dobra", ref symbolInfos);
            AddCurrencySymbol("SAR", "﷼", "Saudi Arabia, Riyal", ref symbolInfos);
            AddCurrencySymbol("RSD", "Дин.", "Serbia, Dinar", ref symbolInfos);
            AddCurrencySymbol("SCR", "₨", "Seychelles, Rupee", ref symbolInfos);
            AddCurrencySymbol("SLL", "Le", "Sierra Leone, Leone", ref symbolInfos);
            AddCurrencySymbol("SGD", "$", "Singapore, Dollar", ref symbolInfos);
            AddCurrencySymbol("SBD", "$", "Solomon Islands, Dollar", ref symbolInfos);
            AddCurrencySymbol("SOS", "S", "Somalia, Shilling", ref symbolInfos);
            AddCurrencySymbol("ZAR", "R", "South Africa, Rand", ref symbolInfos);
            AddCurrencySymbol("KRW", "₩", "South Korea, Won", ref symbolInfos);
            AddCurrencySymbol("SSP", "SSP", "South Sudan, Pound", ref symbolInfos);
            AddCurrencySymbol("LKR", "₨", "Sri Lanka, Rupee", ref symbolInfos);
            AddCurrencySymbol("SDG", "SD", "Sudan, Pound", ref symbolInfos);
            AddCurrencySymbol("SRD", "$", "Suriname, Dollar", ref symbolInfos);
            AddCurrencySymbol("SZL", "L", "Swaziland, Lilangeni", ref symbolInfos);
            AddCurrencySymbol("SEK", "kr", "Sweden, Krona", ref symbolInfos);
            AddCurrencySymbol("CHF", "CHF", "Switzerland, Franc", ref symbolInfos);
            AddCurrencySymbol("SYP", "£", "Syria, Pound", ref symbolInfos);
            AddCurrencySymbol("TZS", "TSh", "Tanzania, Shilling", ref symbolInfos);
            AddCurrencySymbol("TWD", "NT$", "Taiwan, New Taiwan Dollar", ref symbolInfos);
            AddCurrencySymbol("TJS", "TJS", "Tajikistan, Somoni", ref symbolInfos);
            AddCurrencySymbol("THB", "฿", "Thailand, Baht", ref symbolInfos);
            AddCurrencySymbol("TOP", "T$", "Tonga, Pa’anga", ref symbolInfos);
            AddCurrencySymbol("TTD", "TT$", "Trinidad and Tobago, Dollar", ref symbolInfos);
            AddCurrencySymbol("TND", "DT", "Tunisia, Dinar", ref symbolInfos);
            AddCurrencySymbol("TRY", "₺", "Turkey, Lira", ref symbolInfos);
            AddCurrencySymbol("TMT", "T", "Turkmenistan, New Manat", ref symbolInfos);
            AddCurrencySymbol("TVD", "$", "Tuvalu, Dollar", ref symbolInfos);
            AddCurrencySymbol("UGX", "USh", "Uganda, Shilling", ref symbolInfos);
            AddCurrencySymbol("UAH", "₴", "Ukraine, Hryvnia", ref symbolInfos);
            AddCurrencySymbol("AED", "Dhs", "United Arab Emirates, Dirham", ref symbolInfos);
            AddCurrencySymbol("GBP", "£", "United Kingdom, Pound", ref symbolInfos);
            AddCurrencySymbol("USD", "$", "United States of America, US Dollar", ref symbolInfos);
            AddCurrencySymbol("UYU", "$U", "Uruguay, Peso", ref symbolInfos);
            AddCurrencySymbol("UYI", "$U", "Uruguay, Peso en Unidades", ref symbolInfos);
            AddCurrencySymbol("UZS", "лв", "Uzbekistan, Som", ref symbolInfos);
            AddCurrencySymbol("VUV", "VT", "Vanuatu, Vatu", ref symbolInfos);
            AddCurrencySymbol("VEF", "Bs", "Venezuela, Bolivar", ref symbolInfos);
            AddCurrencySymbol("VND", "₫", "Vietnam, Dong", ref symbolInfos);
            AddCurrencySymbol("YER", "﷼", "Yemen, Rial", ref symbolInfos);
            AddCurrencySymbol("ZMW", "ZK", "Zambia, Kwacha", ref symbolInfos);
            AddCurrencySymbol("ZWD", "Z$", "Zimbabwe, Dollar", ref symbolInfos);

            // Sorted by CurrencySymbolInfo's comparison, like the list that LoadDataWork returns.
            symbolInfos.Sort();

            return symbolInfos;
        }

        /// <summary>
        /// ref lets the caller pass a null list, which is created on the first call; later calls
        /// append to that same list.
        /// </summary>
        private static void AddCurrencySymbol(string code, string symbol, string name, ref List<CurrencySymbolInfo> symbolInfos)
        {
            if (symbolInfos == null)
            {
                symbolInfos = new List<CurrencySymbolInfo>();
            }

            symbolInfos.Add(new CurrencySymbolInfo(code, symbol, name));
        }
    } // end class CurrencyUtils
} // end namespace TalvoNix.DataAccess
