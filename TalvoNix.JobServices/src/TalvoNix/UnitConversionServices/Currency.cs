/*
 * Represents one currency record of a job as a business object whose values live in named columns
 * and are read and written through the base class column accessors. The conversion rate is stored
 * as the reciprocal of what the user types and shows, so entry handling and display handling must
 * stay inverse to each other. Currency codes may arrive as symbol info objects or as parsed text,
 * and are reduced to the plain code before storage. The system base currency, the job default
 * currency and locked currencies are guarded against deletion and editing, and those two flags are
 * recomputed against the target job when a record is cloned.
 */
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UnitConversionServices
{
    /// <summary>
    /// Marked serializable so instances can be copied as whole objects; the property accessors
    /// below use string literals that must stay equal to these column name constants.
    /// </summary>
    [System.Serializable()]
    public class Currency : BusinessObject, ICurrency
    {
        #region Column names

        /// <summary>
        /// Column name constants for callers; each value must match the name given in the matching
        /// DatabaseColumn attribute and the literal used in the accessors.
        /// </summary>
        public const string ColumnNameName = "Name";
        public const string ColumnNameConversionRate = "ConversionRate";
        public const string ColumnNameCode = "Code";
        public const string ColumnNamePositiveValuePattern = "PositiveValuePattern";
        public const string ColumnNameNegativeValuePattern = "NegativeValuePattern";
        public const string ColumnNamePositiveValuePatternText = "PositiveValuePatternText";
        public const string ColumnNameNegativeValuePatternText = "NegativeValuePatternText";
        public const string ColumnNameDecimalSeparator = "DecimalSeparator";
        public const string ColumnNameDecimalSeparatorText = "DecimalSeparatorText";
        public const string ColumnNameDigitGroupingSeparator = "DigitGroupingSeparator";
        public const string ColumnNameDigitGroupingSeparatorText = "DigitGroupingSeparatorText";
        public const string ColumnNameDigitGroupSize = "DigitGroupSize";
        public const string ColumnNameDigitGroupSizeText = "DigitGroupSizeText";
        public const string ColumnNameIsSystemBase = "IsSystemBase";

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless form, with no job or factory attached.
        /// </summary>
        protected internal Currency()
        { }

        /// <summary>
        /// Builds a new currency from explicit formatting values; Name is the only identifying
        /// value set here, and IsSystemBase and IsJobDefault are left to the base defaults.
        /// </summary>
        protected internal Currency(Job job, string name, string code, double conversionRate, 
            string decimalSeparator, string digitGroupSeparator, int positiveValuePattern, 
            int negativeValuePattern, int digitGroupSize, CurrencyFactory factory)
            : base(job, factory)
        {
            // Values are written with SetColumnValueDirect, so they skip
            // PreProcessDataColumnEvent; the conversion rate is therefore stored exactly as passed
            // and is not inverted.
            SetColumnValueDirect("Name", name);
            SetColumnValueDirect("Code", code);
            SetColumnValueDirect("ConversionRate", conversionRate);
            SetColumnValueDirect("DecimalSeparator", decimalSeparator);
            SetColumnValueDirect("DigitGroupingSeparator", digitGroupSeparator);
            SetColumnValueDirect("PositiveValuePattern", positiveValuePattern);
            SetColumnValueDirect("NegativeValuePattern", negativeValuePattern);
            SetColumnValueDirect("DigitGroupSize", digitGroupSize);
        }

        /// <summary>
        /// Builds an instance from an existing row of column values, as handed to the base
        /// constructor.
        /// </summary>
        protected internal Currency(Job job, object[] columnValues, CurrencyFactory factory)
            : base(job, columnValues, factory)
        { }

        /// <summary>
        /// Creates an instance bound to a job and factory without setting any currency columns
        /// here.
        /// </summary>
        protected internal Currency(Job job, CurrencyFactory factory)
            : base(job, factory)
        { }

        #endregion

        #region BusinessObject Overrides

        /// <summary>
        /// Tells the UI which dialog type edits a currency record.
        /// </summary>
        public override System.Type GetRecordDialogType()
        {
            return typeof(CurrencyRecordDialog);
        }

        /// <summary>
        /// Finds the matching currency in another job by Name, which the Name column marks unique;
        /// within the same job the instance itself is the match.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        { 
            if (job != mJob)
            {
                return ((CurrencyFactory)mFactory).GetCurrency(job, Name);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Seeds a new record with US dollar formatting values, then takes its Code from the job's
        /// system base currency rather than from the US dollar info.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();

            CurrencyInfo usDollar = CurrencyUtils.USDollar;

            SetColumnValueDirect("ConversionRate", usDollar.ConversionRate);
            SetColumnValueDirect("DecimalSeparator", usDollar.DecimalSeparator);
            SetColumnValueDirect("DigitGroupingSeparator", usDollar.DigitGroupingSeparator);
            SetColumnValueDirect("NegativeValuePattern", usDollar.NegativeValuePattern);
            SetColumnValueDirect("PositiveValuePattern", usDollar.PositiveValuePattern);
            SetColumnValueDirect("DigitGroupSize", usDollar.DigitGroupSize);

            // Relies on the factory returning a system base currency for mJob, since its Code is
            // read without a check.
            Currency systemBaseCurrency = CurrencyFactory.GetFactory().GetSystemBaseCurrency(mJob);
            SetColumnValueDirect("Code", systemBaseCurrency.Code);
        }

        /// <summary>
        /// A currency can be deleted only when the base allows it and it is neither the system
        /// base, the job default, nor locked in the factory.
        /// </summary>
        public override bool CanBeDeleted
        {
            get
            {
                return base.CanBeDeleted && 
                    !IsSystemBase &&
                    !IsJobDefault &&
                    !CurrencyFactory.IsLocked(this);
            }
        }

        /// <summary>
        /// The system base currency is read-only in every column regardless of input source; the
        /// job default only has its Name frozen, so it can still be renamed nowhere but edited
        /// elsewhere unless locked.
        /// </summary>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            if (IsSystemBase || (columnName == "Name" && IsJobDefault))
            {
                return true;
            }
            else
            {
                // For ordinary columns a factory lock makes the column read-only even when the
                // base would allow editing.
                return base.IsColumnReadOnly(columnName, inputSource) || CurrencyFactory.IsLocked(this);
            }
        }

        /// <summary>
        /// Substitutes friendlier display values for two columns; anything not handled here falls
        /// through to the base display value.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            // Shows the currency symbol instead of the three-letter code when the code is known;
            // an unknown code falls through and displays as stored.
            if (columnName == "Code")
            {
                CurrencySymbolInfo symbolInfo = CurrencyUtils.GetCurrencySymbolInfo(Code);

                if (symbolInfo != null)
                {
                    return symbolInfo.Symbol;
                }
            }
            else if (columnName == "ConversionRate")
            {
                // Undoes the inversion made on entry: a stored rate of 0.5 is shown as 2. A stored
                // rate of zero or less is not inverted and is shown by the base as stored.
                if (ConversionRate > 0)
                {
                    return 1 / ConversionRate;
                }
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// Clones inside a factory batch so the factory can group the work, and then fixes the
        /// flags that are not cloned.
        /// </summary>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned,
            string parentColumnName, BusinessObject newParent)
        {
            mFactory.BeginBatchOperation(job);
            try
            {
                Currency result = (Currency)base.CloneTo(job, isMove, out cloned,
                    parentColumnName, newParent);
                if (result != null)
                {
                    // IsJobDefault and IsSystemBase are marked not cloneable, so they are
                    // recomputed against the target job: by UID for the default and by Name for
                    // the base.
                    result.IsJobDefault = job.DefaultCurrencyUID.Equals(result.UID);
                    result.IsSystemBase = job.BaseCurrencyName.Equals(result.Name);
                }

                return result;
            }
            finally
            {
                // Ending the batch in finally keeps the factory's begin and end calls paired even
                // when cloning throws.
                mFactory.EndBatchOperation(job);
            }
        }

        /// <summary>
        /// Normalises proposed values before the base validates and stores them; returning false
        /// rejects the change with the error already recorded.
        /// </summary>
        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
            ref object proposedValue, ref ValidationResult validationResult)
        {
            if (columnName == "ConversionRate")
            {
                // Only double values are checked and inverted; a proposed rate of any other type
                // passes to the base unchanged.
                if (proposedValue is double)
                {
                    // Zero is rejected here both because rates must be positive and because the
                    // next step divides by it.
                    if ((double)proposedValue <= 0)
                    {
                        validationResult.AddError(columnName, ToString(), GetHumanReadableName(columnName),
                            UIContent.ValidateNumericValueMustBePositive);

                        return false;
                    }
                    else
                    {
                        // Stores the reciprocal: entering 2 stores 0.5, which the display step
                        // turns back into 2.
                        proposedValue = 1 / (double)proposedValue;
                    }
                }
            }
            else if (columnName == "Code")
            {
                CurrencySymbolInfo symbolInfo = null;

                // A symbol info chosen from the predefined list is reduced to its Code so only the
                // code string is stored.
                if (proposedValue is CurrencySymbolInfo)
                {
                    proposedValue = ((CurrencySymbolInfo)proposedValue).Code;
                }
                else if (proposedValue is string)
                {
                    // Free text is accepted only when it parses to symbol info; its Code replaces
                    // the text, so a recognised entry is stored in code form.
                    if (CurrencySymbolInfo.TryParse((string)proposedValue, out symbolInfo) && symbolInfo != null)
                    {
                        proposedValue = symbolInfo.Code;
                    }
                    else
                    {
                        // Passing in a null will give the user the dropdown list to select from
                        proposedValue = null;
                    }
                }
            }

            // The base receives the rewritten value, so its validation sees the inverted rate or
            // the normalised code.
            return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
        }

        #endregion

        #region ICurrency Implementation

        /// <summary>
        /// Name is unique and serves as the descriptor and display field, which is why
        /// GetLikeInstance, CloneTo and ToString rely on it.
        /// </summary>
        [DatabaseColumn("Name", SqlDbType.NVarChar, 400, IsUnique = true, HumanReadableIndex = 0.0f, IsUniqueDescriptor = true, IsDisplayField = true)]
        public string Name
        {
            get
            {
                return GetColumnString("Name");
            }
            set
            {
                SetColumnValueDirect("Name", value);
            }
        }

        /// <summary>
        /// Holds the inverted rate; reading this property gives the stored value, not the value the
        /// user sees.
        /// </summary>
        [DatabaseColumn("ConversionRate", SqlDbType.Float, 8, HumanReadableIndex = 1.0f, DecimalPrecision = DecimalPrecision.Calculated)]
        public double ConversionRate
        {
            get
            {
                return GetColumnDouble("ConversionRate");
            }
            set
            {
                SetColumnValueDirect("ConversionRate", value);
            }
        }

        /// <summary>
        /// Code is required and offered from predefined values; the length check is skipped, with
        /// the stored form coming from symbol info or the default.
        /// </summary>
        [DatabaseColumn("Code", SqlDbType.NVarChar, 3, SkipLengthCheck = true, UsePredefinedValues = true, HumanReadableIndex = 2.0f, IsNullAllowed = false, IsExcelLinkingAllowed = false)]
        public string Code
        {
            get
            {
                return GetColumnString("Code");
            }
            set
            {    
                SetColumnValueDirect("Code", value);
            }
        }                

        /// <summary>
        /// Positive and negative patterns are stored as integers and edited through the matching
        /// text properties below.
        /// </summary>
        [DatabaseColumn("PositiveValuePattern", SqlDbType.Int, 4)]
        public int PositiveValuePattern
        {
            get
            {
                return GetColumnInt("PositiveValuePattern");
            }
            set
            {
                SetColumnValueDirect("PositiveValuePattern", value);
            }
        }

        [DatabaseColumn("NegativeValuePattern", SqlDbType.Int, 4)]
        public int NegativeValuePattern
        {
            get
            {
                return GetColumnInt("NegativeValuePattern");
            }
            set
            {
                SetColumnValueDirect("NegativeValuePattern", value);
            }
        }
        /// <summary>
        /// Not a database column: its getter turns the stored pattern integer into display text and
        /// its setter converts chosen text back, so only PositiveValuePattern is persisted.
        /// </summary>
        [DatabaseColumn("PositiveValuePatternText", SqlDbType.NVarChar, 50, UsePredefinedValues = true, HumanReadableIndex = 4.0f, IsDatabaseColumn = false, IsExcelLinkingAllowed = false, IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public string PositiveValuePatternText
        {
            get
            {
                return CurrencyUtils.GetPositiveValuePatternText(PositiveValuePattern);
            }
            set
            {
                PositiveValuePattern = CurrencyUtils.GetPositiveValuePattern(value);
            }
        }

        [DatabaseColumn("NegativeValuePatternText", SqlDbType.NVarChar, 50, UsePredefinedValues = true, HumanReadableIndex = 5.0f, IsDatabaseColumn = false, IsExcelLinkingAllowed = false, IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public string NegativeValuePatternText
        {
            get
            {
                return CurrencyUtils.GetNegativeValuePatternText(NegativeValuePattern);
            }
            set
            {
                NegativeValuePattern = CurrencyUtils.GetNegativeValuePattern(value);
            }
        }

        /// <summary>
        /// Single-character separator stored as a string, edited through DecimalSeparatorText.
        /// </summary>
        [DatabaseColumn("DecimalSeparator", SqlDbType.NVarChar, 1, SkipLengthCheck = true)]
        public string DecimalSeparator
        {
            get
            {
                return GetColumnString("DecimalSeparator");
            }
            set
            {
                SetColumnValueDirect("DecimalSeparator", value);
            }
        }

        /// <summary>
        /// Text wrapper over DecimalSeparator; CurrencyUtils maps between the stored character and
        /// its display text in both directions.
        /// </summary>
        [DatabaseColumn("DecimalSeparatorText", SqlDbType.NVarChar, 50, UsePredefinedValues = true, HumanReadableIndex = 6.0f, IsDatabaseColumn = false, IsExcelLinkingAllowed = false, IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public string DecimalSeparatorText
        {
            get
            {
                return CurrencyUtils.GetSeparatorText(DecimalSeparator);
            }
            set
            {
                DecimalSeparator = CurrencyUtils.GetSeparatorValue(value);
            }
        }

        [DatabaseColumn("DigitGroupingSeparator", SqlDbType.NVarChar, 1, SkipLengthCheck = true)]
        public string DigitGroupingSeparator
        {
            get
            {
                return GetColumnString("DigitGroupingSeparator");
            }
            set
            {
                SetColumnValueDirect("DigitGroupingSeparator", value);
            }
        }

        /// <summary>
        /// Text wrapper over DigitGroupingSeparator, built the same way as DecimalSeparatorText.
        /// </summary>
        [DatabaseColumn("DigitGroupingSeparatorText", SqlDbType.NVarChar, 50, UsePredefinedValues = true, SkipLengthCheck = true, HumanReadableIndex = 7.0f, IsDatabaseColumn = false, IsExcelLinkingAllowed = false, IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public string DigitGroupingSeparatorText
        {
            get
            {
                return CurrencyUtils.GetSeparatorText(DigitGroupingSeparator);
            }
            set
            {
                DigitGroupingSeparator = CurrencyUtils.GetSeparatorValue(value);
            }
        }

        /// <summary>
        /// Digit group size stored as an integer and edited through DigitGroupSizeText.
        /// </summary>
        [DatabaseColumn("DigitGroupSize", SqlDbType.Int, 4)]
        public int DigitGroupSize
        {
            get
            {
                return GetColumnInt("DigitGroupSize");
            }
            set
            {
                SetColumnValueDirect("DigitGroupSize", value);
            }
        }

        [DatabaseColumn("DigitGroupSizeText", SqlDbType.NVarChar, 50, UsePredefinedValues = true, HumanReadableIndex = 8.0f, IsDatabaseColumn = false, IsExcelLinkingAllowed = false, IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public string DigitGroupSizeText
        {
            get
            {
                return CurrencyUtils.GetDigitGroupSizeText(DigitGroupSize);
            }
            set
            {
                DigitGroupSize = CurrencyUtils.GetDigitGroupSizeValue(value);
            }
        }

        /// <summary>
        /// Read-only audit timestamp that defaults to the current time.
        /// </summary>
        [DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsDateDefaultNow = true, IsReadOnly = true, HumanReadableIndex = 97.0f, IsDisplayedInLookUpEdit = false)]
        public System.DateTime LastChanged
        {
            get
            {
                return GetColumnDateTime("LastChanged");
            }
            set
            {
                // Converts to universal time before storing, so the column holds UTC however the
                // value was created.
                SetColumnValueDirect("LastChanged", value.ToUniversalTime());
            }
        }

        [DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, IsReadOnly = true, HumanReadableIndex = 98.0f, IsDisplayedInLookUpEdit = false)]
        public string LastChangedBy
        {
            get
            {
                return GetColumnString("LastChangedBy");
            }
            set
            {
                SetColumnValueDirect("LastChangedBy", value);
            }
        }

        /// <summary>
        /// Marks the system base currency; it is read-only and not cloneable, and it drives both
        /// the deletion and read-only guards.
        /// </summary>
        [DatabaseColumn("IsSystemBase", SqlDbType.Bit, 1, IsReadOnly = true, IsCloneable = false, HumanReadableIndex = 99.0f, IsDisplayedInLookUpEdit = true)]
        public bool IsSystemBase
        {
            get
            {
                return GetColumnBool("IsSystemBase");
            }
            set
            {
                SetColumnValueDirect("IsSystemBase", value);
            }
        }

        /// <summary>
        /// Marks the job's default currency; like IsSystemBase it is recomputed on clone instead of
        /// being copied.
        /// </summary>
        [DatabaseColumn("IsJobDefault", SqlDbType.Bit, 1, IsReadOnly = true, IsCloneable = false, HumanReadableIndex = 100.0f, IsDisplayedInLookUpEdit = false)]
        public bool IsJobDefault
        {
            get
            {
                return GetColumnBool("IsJobDefault");
            }
            set
            {
                SetColumnValueDirect("IsJobDefault", value);
            }
        }

        #endregion

        /// <summary>
        /// Returns Name, which is also the record name placed in the validation error for a
        /// non-positive rate.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
