/*
 * Attribute placed on a property or method that describes how that member maps to a database
 * column: its name, SQL type and length, plus flags for keys, uniqueness, nullability, editors,
 * linking and display. Most members only store a value, and field initializers supply the defaults
 * when an attribute leaves a property unnamed. A few getters work their answer out from other
 * state rather than returning their own field. IsNullAllowed, IsLimitedToPredefinedValues,
 * IsCaptionDynamic, IsExcelLinkingAllowed, IsCalculationLinkingAllowed and IsHyperlinkingAllowed
 * do this. The IsMainRelation setter also writes IsOwner.
 */
using System;
using TalvoNix.UserInterface;
using System.Data;

namespace TalvoNix.JobServices
{
	/// Defines a column from a database table.<br/>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class DatabaseColumn : Attribute
	{
		/// <summary>
		/// These constants are the start values for flags that default to true. The matching fields
		/// use them as initializers, so an attribute that never names the property still reads
		/// true.
		/// </summary>
		private const bool DEFAULT_IS_VISIBLE_BY_DEFAULT = true;
		private const bool DEFAULT_IS_EXCEL_LINKING_ALLOWED = true;
        private const bool DEFAULT_IS_LIMITED_TO_PREDEFINED_VALUES = true;
		private const bool DEFAULT_USE_MEMO_EDITOR = true;
        private const bool DEFAULT_IS_DATABASE_COLUMN = true;

		private string mColumnName;
		private SqlDbType mType;
		private int mLength;
		/// <summary>
		/// -1 is the start value when no index is given, and the getter returns it unchanged.
		/// </summary>
		private float mHumanReadableIndex = -1;
		private bool mIsReadOnly;
		private bool mIsKeyField;
		private bool mIsDisplayField;
		private bool mIsDefaultSearchColumn;
		private bool mIsUnique;
        /// <summary>
        /// This starts true, unlike most flags here, which start false.
        /// </summary>
        private bool mUniqueAppliesToLibrary = true;
        private string mFactoryName;
		private string mPickRegisterImageName;
		private bool mIsCustomPopup;
		private bool mIsPickSettingColumnValue;
        private bool mIsMainRelation;
        private bool mIsOwner;
		private bool mIsReadOnlyInExistingRecord;
		/// <summary>
		/// The field is typed object rather than bool so that "never set" (null) can be told apart
		/// from an explicit false. IsNullAllowed relies on that difference to choose its fallback.
		/// </summary>
		private object mIsNullAllowed;
		private bool mIsUniqueDescriptor;
        private bool mIsMulticolumnUniqueField;
        private bool mIsAllCaps;
        private bool mIsPlaceholder;
		/// <summary>
		/// Cloneable starts true, so a column has to opt out explicitly.
		/// </summary>
		private bool mIsCloneable = true;
		private string mLookUpEditDisplayColumnName;
		private bool mIsDisplayedInLookUpEdit = true;
		private bool mIsCaptionDynamic;
		/// <summary>
		/// -1 marks "not set". IsCaptionDynamic counts any value above zero as making the caption
		/// dynamic, so both -1 and 0 leave it to mIsCaptionDynamic.
		/// </summary>
		private int mNumberOfIndices = -1;
		/// <summary>
		/// Precision is Two unless the attribute names another DecimalPrecision.
		/// </summary>
		private DecimalPrecision mDecimalPrecision = DecimalPrecision.Two;
		private FieldFormat mFieldFormat;
		private string mEnablingProperty;
		private bool mUseMemoEditor = DEFAULT_USE_MEMO_EDITOR;
		private bool mUseRichTextEditor;
		private bool mUsePredefinedValues;
        private bool mIsLimitedToPredefinedValues = DEFAULT_IS_LIMITED_TO_PREDEFINED_VALUES;
		private bool mIsRowSpecificPredefinedValues;
		private bool mIsLocalized;
		private bool mIsNotFormatable;
        private bool mIsDatabaseColumn = DEFAULT_IS_DATABASE_COLUMN;
		private string mSummaryFormat;
		private bool mIsCustomSummary;
		private bool mUseExpressionEditor;
		private bool mUseDateTimeEditor;
		private bool mUseLibraryJobInPickRegister;
		private bool mIsVisibleByDefault = DEFAULT_IS_VISIBLE_BY_DEFAULT;
		private bool mIsExcelLinkingAllowed = DEFAULT_IS_EXCEL_LINKING_ALLOWED;
		/// <summary>
		/// This is nullable so that "not set" falls through to !IsLocalized in
		/// IsCalculationLinkingAllowed, while an explicit true or false always wins.
		/// </summary>
		private bool? mIsCalculationLinkingAllowed;
		private bool mIsHyperlinkingAllowed;
		private string mDisplayColumnName;
		private FixedColumn mFixed;
		/// <summary>
		/// OverrideFixed starts true, independently of whatever Fixed holds.
		/// </summary>
		private bool mOverrideFixed = true;
		private bool mIsDateOnly;
		private bool mIsTimeOnly;
		private bool mIsDateDefaultNow;
        private string mLookupDisplayMember;
        private bool mIsUnitOfMeasureColumn;
        private bool mIsCurrencyColumn;
		private bool mIsEnumeration;
        private bool mIsDelta;

		//if this column is the ID field for a specific entity (e.g. Cost Sheet), and it has certain entity-specific columns utilizing it, 
		//the factory name and column name to retrieve the entity from can be specified in the next two parameters
		//ex. PO Line Item has a user decimal called "Cost Sheet"
		//	  In the PO line item XML, the user decimal's caption factory would be "CostSheet" and the caption column 
		//	  would be "CostSheetNumber" 
		private string mCaptionFactoryName;
		private string mCaptionColumnName;
		private bool mIsDynamicDataType;
		
		/// <summary>
		/// With no access modifier this field is private. It is exposed only through
		/// SkipLengthCheck and defaults to false.
		/// </summary>
		bool mSkipLengthCheck;
		public bool SkipLengthCheck 
		{
			get { return mSkipLengthCheck; }
			set { mSkipLengthCheck=value; }
		}    	
        private bool mIsPassword;

		/// <summary>
		/// This is the positional form, used as [DatabaseColumn("FactoryTableName",
		/// SqlDbType.NVarChar, 50)] in DeletedObject. Every other setting keeps its field default
		/// unless it is given as a named argument.
		/// </summary>
		public DatabaseColumn(string columnName, SqlDbType type, int length)
		{
			mColumnName	= columnName;
			mType		= type;
			mLength		= length;
		}

		/// <summary>
		/// The form that names the type and length as named arguments (DbType, DbLength).
		/// </summary>
		public DatabaseColumn(string columnName)
		{
			// With this form, type and length stay at default(SqlDbType), which is BigInt, and 0
			// until the DbType and DbLength named arguments assign them.
			mColumnName	= columnName;
		}

		/// <summary>
		/// DbType and DbLength read and write the same fields as the read-only Type and Length.
		/// They give the name-only constructor a settable way to supply those values as named
		/// attribute arguments.
		/// </summary>
		public SqlDbType DbType
		{
			get { return mType; }
			set { mType = value; }
		}

		public int DbLength
		{
			get { return mLength; }
			set { mLength = value; }
		}

		/// <summary>
		/// This is an auto-property that stays false unless the attribute sets it.
		/// </summary>
		public bool IsViewContextRequired { get; set; }

		public string ColumnName
		{
			get
			{
				return mColumnName;
			}
		}

		public SqlDbType Type
		{
			get
			{
				return mType;
			}
		}

		public int Length
		{
			get
			{
				return mLength;
			}
		}

		public float HumanReadableIndex
		{
			get
			{
				return mHumanReadableIndex;
			}

			set
			{
				mHumanReadableIndex = value;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return mIsReadOnly;
			}

			set
			{
				mIsReadOnly	= value;
			}
		}
		
		public bool IsKeyField
		{
			get
			{
				return mIsKeyField;
			}

			set
			{
				mIsKeyField	= value;
			}
		}

		public bool IsDisplayField
		{
			get
			{
				return mIsDisplayField;
			}

			set
			{
				mIsDisplayField	= value;
			}
		}

		public bool IsUnique
		{
			get
			{
				return mIsUnique;
			}

			set
			{
				mIsUnique	= value;
			}
		}

        public bool UniqueAppliesToLibrary
        {
            get
            {
                return mUniqueAppliesToLibrary;
            }

            set
            {
                mUniqueAppliesToLibrary = value;
            }
        }

        public bool IsUniqueDescriptor
        {
            get
            {
                return mIsUniqueDescriptor;
            }

            set
            {
                mIsUniqueDescriptor = value;
            }
        }

        public bool IsMulticolumnUniqueField
        {
            get
            {
                return mIsMulticolumnUniqueField;
            }
            set
            {
                mIsMulticolumnUniqueField = value;
            }
        }

        public bool IsAllCaps
        {
            get
            {
                return mIsAllCaps;
            }

            set
            {
                mIsAllCaps = value;
            }
        }

        public bool IsPlaceholder
        {
            get
            {
                return mIsPlaceholder;
            }

            set
            {
                mIsPlaceholder = value;
            }
        }

		public bool IsCloneable
		{
			get
			{
				return mIsCloneable;
			}

			set
			{
				mIsCloneable	= value;
			}
		}

		public string FactoryName
		{
			get
			{
				return mFactoryName;
			}

			set
			{
				mFactoryName	= value;
			}
		}

		public bool IsCustomPopup
		{
			get
			{
				return mIsCustomPopup;
			}

			set
			{
				mIsCustomPopup	= value;
			}
		}

		public string PickRegisterImageName
		{
			get
			{
				return mPickRegisterImageName;
			}

			set
			{
				mPickRegisterImageName	= value;
			}
		}

		public bool IsPickSettingColumnValue
		{
			get
			{
				return mIsPickSettingColumnValue;
			}

			set
			{
				mIsPickSettingColumnValue = value;
			}
		}

		public bool IsMainRelation
		{
			get
			{
				return mIsMainRelation;
			}

			set
			{
				mIsMainRelation = value; 
				// Only true cascades. Setting IsMainRelation to true forces IsOwner to true, while
				// setting it to false leaves IsOwner as it was.
				if (mIsMainRelation)
				{
					IsOwner = true;
				}
			}
		}

        public bool IsOwner
        {
            get
            {
                return mIsOwner;
            }

            set
            {
                mIsOwner = value;
            }
        }

		public bool IsNullAllowed
		{
			get
			{
				// If nullability was never set explicitly, the answer follows uniqueness. For
				// example, IsUnique = true with no IsNullAllowed gives false, and a non-unique
				// column gives true.
				if(mIsNullAllowed==null)
				{
					return !mIsUnique;
				}
				else
				{
					// An explicit setting always wins, even when it contradicts IsUnique. The set
					// value was boxed into mIsNullAllowed, so this unboxes it back to bool.
					return (bool) mIsNullAllowed;
				}
			}

			set
			{
				mIsNullAllowed	= value;
			}
		}

		public int NumberOfIndices
		{
			get
			{
				return mNumberOfIndices;
			}

			set
			{
				mNumberOfIndices	= value;
			}
		}

		public bool IsDisplayedInLookUpEdit
		{
			get
			{
				return mIsDisplayedInLookUpEdit;
			}
			set
			{
				mIsDisplayedInLookUpEdit = value;
			}
		}

		public string LookUpEditDisplayColumnName
		{
			get { return mLookUpEditDisplayColumnName;}
			set { mLookUpEditDisplayColumnName = value;}
		}

		public bool IsCaptionDynamic
		{
			// The caption counts as dynamic either when the flag is set or when NumberOfIndices is
			// positive. For example, NumberOfIndices = 3 with IsCaptionDynamic never set reads
			// true. For the same reason, setting the flag to false cannot turn the result off
			// while indices are positive.
			get { return mIsCaptionDynamic || mNumberOfIndices > 0; }
			set { mIsCaptionDynamic = value; }
		}

        public DecimalPrecision DecimalPrecision
        {
            get
            {
                return mDecimalPrecision;
            }

            set
            {
                mDecimalPrecision = value;
            }
        }

		public FieldFormat FieldFormat
		{
			get
			{
				return mFieldFormat;
			}

			set
			{
				mFieldFormat = value;
			}
		}

		public string EnablingProperty
		{
			get
			{
				return mEnablingProperty;
			}
			set
			{
				mEnablingProperty = value;
			}
		}

		public bool UseMemoEditor
		{
			get
			{
				return mUseMemoEditor;
			}
			set
			{
				mUseMemoEditor = value;
			}
		}

		public bool UseRichTextEditor
		{
			get
			{
				return mUseRichTextEditor;
			}
			set
			{
				mUseRichTextEditor = value;
			}
		}

		public bool UsePredefinedValues
		{
			get
			{
				return mUsePredefinedValues;
			}
			set
			{
				mUsePredefinedValues = value;
			}
		}

        public bool IsLimitedToPredefinedValues
		{
			get
			{
                // Limiting only applies when predefined values are in use.
                // mIsLimitedToPredefinedValues starts true, so UsePredefinedValues = true alone
                // reads true here. With UsePredefinedValues false the result is false whatever
                // this flag holds.
                return mUsePredefinedValues && mIsLimitedToPredefinedValues;
			}
			set
			{
                mIsLimitedToPredefinedValues = value;
            }
		}

        public bool IsRowSpecificPredefinedValues
		{
			get
			{
                return mIsRowSpecificPredefinedValues;
			}
			set
			{
                mIsRowSpecificPredefinedValues = value;
            }
		}

		public bool IsLocalized
		{
			get
			{
				return mIsLocalized;
			}
			set
			{
				mIsLocalized = value;
			}
		}

		public bool IsNotFormatable
		{
			get
			{
				return mIsNotFormatable;
			}
			set
			{
				mIsNotFormatable = value;
			}
		}

        public bool IsDatabaseColumn
        {
            get
            {
                return mIsDatabaseColumn;
            }

            set
            {
                mIsDatabaseColumn = value;
            }
        }

		public string SummaryFormat
		{
			get
			{
				return mSummaryFormat;
			}

			set
			{
				mSummaryFormat = value;
			}
		}

		public bool IsCustomSummary
		{
			get
			{
				return mIsCustomSummary;
			}

			set
			{
				mIsCustomSummary = value;
			}
		}

		public bool UseExpressionEditor
		{
			get
			{
				return mUseExpressionEditor;
			}

			set
			{
				mUseExpressionEditor = value;
			}
		}

		public bool UseDateTimeEditor
		{
			get
			{
				return mUseDateTimeEditor;
			}

			set
			{
				mUseDateTimeEditor = value;
			}
		}

		public bool UseLibraryJobInPickRegister
		{
			get
			{
				return mUseLibraryJobInPickRegister;
			}

			set
			{
				mUseLibraryJobInPickRegister = value;
			}
		}

		public bool IsVisibleByDefault
		{
			get { return mIsVisibleByDefault; }
			set { mIsVisibleByDefault = value; }
		}

		public bool IsExcelLinkingAllowed
		{
			get
			{
                // UniqueIdentifier, Bit and DateTime columns always report false, whatever was
                // stored. For example, a Bit column with IsExcelLinkingAllowed = true still reads
                // false. The check reads Type on every call, so changing DbType later changes the
                // answer.
                if (Type.Equals(SqlDbType.UniqueIdentifier) || Type.Equals(SqlDbType.Bit) || Type.Equals(SqlDbType.DateTime))
                {
                    return false;
                }

				// For any other type the stored flag decides, and it defaults to true.
				return mIsExcelLinkingAllowed;
			}
			set { mIsExcelLinkingAllowed = value; }
		}

		public bool IsCalculationLinkingAllowed
		{
            // When this was never assigned, the result is the inverse of IsLocalized. A localized
            // column reads false and a plain one reads true, unless an explicit value was given.
            get { return mIsCalculationLinkingAllowed ?? !IsLocalized; }
            set { mIsCalculationLinkingAllowed = value; }
		}

		public bool IsHyperlinkingAllowed
		{
		    // Setting IsCustomHyperlink to true makes this read true even if hyperlinking was set
		    // to false. The setter only stores the plain flag.
		    get { return mIsHyperlinkingAllowed || IsCustomHyperlink; }
		    set { mIsHyperlinkingAllowed = value; }
		}

		/// <summary>
		/// Besides holding its own value, this feeds IsHyperlinkingAllowed.
		/// </summary>
		public bool IsCustomHyperlink { get; set; }

		public string DisplayColumnName
		{
			get { return mDisplayColumnName; }
			set { mDisplayColumnName = value; }
		}

        public string LookupDisplayMember
        {
            get { return mLookupDisplayMember; }
            set { mLookupDisplayMember = value; }
        }

		public FixedColumn Fixed
		{
			get { return mFixed; }
			set { mFixed = value; }
		}

		public bool OverrideFixed
		{
			get { return mOverrideFixed; }
			set { mOverrideFixed = value; }
		}

		public bool IsDateOnly
		{
			get { return mIsDateOnly; }
			set { mIsDateOnly = value; }
		}

		public bool IsTimeOnly
		{
			get { return mIsTimeOnly; }
			set { mIsTimeOnly = value; }
		}

		public bool IsDateDefaultNow
		{
			get { return mIsDateDefaultNow; }
			set { mIsDateDefaultNow = value; }
		}

        public bool IsUnitOfMeasureColumn
        {
            get { return mIsUnitOfMeasureColumn; }
            set { mIsUnitOfMeasureColumn = value; }
        }

        public bool IsCurrencyColumn
        {
            get { return mIsCurrencyColumn; }
            set { mIsCurrencyColumn = value; }
        }

        public bool IsDefaultSearchColumn
        {
            get { return mIsDefaultSearchColumn; }
            set { mIsDefaultSearchColumn = value; }
        }

		public bool IsEnumeration
		{
			get { return mIsEnumeration; }
			set { mIsEnumeration = value; }
		}

        public bool IsDelta
        {
            get
            {
                return mIsDelta;
            }
            set
            {
                mIsDelta = value;
            }
        }

		/// <summary>
		/// This property and CaptionColumnName are plain stored strings, null unless set. The
		/// comment above their fields describes how they pair up.
		/// </summary>
		public string CaptionFactoryName
		{
			get { return mCaptionFactoryName; }
			set { mCaptionFactoryName = value; }
		}

		public string CaptionColumnName
		{
			get { return mCaptionColumnName; }
			set { mCaptionColumnName = value; }
		}

        /// <summary>
        /// Password is a plain flag, false unless the attribute sets it.
        /// </summary>
        public bool IsPassword
        {
            get { return mIsPassword; }
            set { mIsPassword = value; }
        }
	}
}
