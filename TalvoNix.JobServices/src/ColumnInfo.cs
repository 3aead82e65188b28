using System;
using System.Data;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;

using TalvoNix;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

using DevExpress.XtraGrid.Columns;

namespace TalvoNix.JobServices
{
	public class ColumnInfo : IComparable
	{
		public const int MemoFieldLengthCutoff = 400;


		#region Private data members
		// Initialized in constructor
		public string mColumnName = null;
		public Type mDotNetType = null;
		internal bool	mIsReadOnly = false;
		public string mCaption = null;
		public PropertyInfo mPropertyInfo = null;
		public PropertyInfo mIndexerPropertyInfo = null;
		public MethodInfo mGetMethodInfo = null;
		public MethodInfo mSetMethodInfo = null;
		private BusinessObjectFactory mFactory = null;
		public BusinessObjectFactory mChildFactory = null;
		private string mFactoryName = null;
		private string mRelationName = null;
		private bool mIsMainRelation;

		private bool mIsOwner;

        private FieldFormat mFieldFormat;
		private float mHumanReadableIndex;
        
		public string mEnablingProperty = null;
        public PropertyInfo mEnablingPropertyInfo = null;
        public int mIndex;
		public int mColumnIndex;

		private bool mIsFormatable;

		public bool mIsFastLookup = false;
		public bool mIsSortRecalculator = false;
		private string mLookupDisplayMember = null;
		public FixedStyle mFixed = FixedStyle.None;

		public bool mIsUnitOfMeasureDependentColumn = false;
		public bool mIsCurrencyDependentColumn = false;


		public bool mIsUnitValue = false;

		public bool mIsViewDependentValue = false;

		private BusinessObjectFactory mCaptionFactory = null;

		public DatabaseColumn mDatabaseColumn;
		private object mDefaultValue;
		internal SqlDbType mSqlType;
		internal string mDisplayColumnName;
		internal bool mIsLocalized;
		internal bool mIsDatabaseColumn;
		internal bool mIsCurrencyColumn;
		internal bool mIsUnitOfMeasureColumn;


#endregion

		public int CompareTo(object obj)
		{
			int result = -1;

			if (obj is ColumnInfo)
			{
				// Columns are ordered by HumanReadableIndex. Any object that is not a ColumnInfo
				// compares as -1, meaning it sorts after this one.
				result = HumanReadableIndex.CompareTo(((ColumnInfo)obj).HumanReadableIndex);
			}

			return result;
		}

		// Needed by classes that derive from ColumnInfo.
		public ColumnInfo() : base()
		{

		}

		#region Constructors

		public ColumnInfo(BusinessObjectFactory childFactory, DatabaseColumn dbColumn, PropertyInfo propInfo) : this(childFactory, dbColumn.ColumnName, dbColumn, null, null, propInfo, null, -1)
		{
		}

		public ColumnInfo(BusinessObjectFactory childFactory, string columnName, DatabaseColumn dbColumn, PropertyInfo propInfo, PropertyInfo indexerPropInfo, int index) : this(childFactory, columnName, dbColumn, null, null, propInfo, indexerPropInfo, index)
		{

		}


		/// <summary>
		/// Note this class is only able to fill in some of the member variables in this case, because we can't
		/// determine the type and so forth from a method info.
		/// </summary>
		/// <param name="columnName"></param>
		/// <param name="getMethodInfo"></param>
		/// <param name="setMethodInfo"></param>
		/// <param name="index"></param>
		public ColumnInfo(BusinessObjectFactory childFactory, string columnName, DatabaseColumn dbColumn, MethodInfo getMethodInfo, MethodInfo setMethodInfo, int index) : this(childFactory, columnName, dbColumn, getMethodInfo, setMethodInfo, null, null, index)
		{
		}

		/// <summary>
		/// dbColumn must not be null, and neither may childFactory when an enabling property is
		/// set. The type, default value and flags are all taken from dbColumn.
		/// </summary>
		private ColumnInfo(BusinessObjectFactory childFactory, string columnName, DatabaseColumn dbColumn, MethodInfo getMethodInfo, MethodInfo setMethodInfo, PropertyInfo propInfo, PropertyInfo indexerPropInfo, int index)
		{
			mDatabaseColumn = dbColumn;
			
			mColumnName = columnName;
			mDotNetType = DataAccessManager.GetNetTypeFromSqlType(mDatabaseColumn.Type);
			
			mDefaultValue = DataAccessManager.GetEmptyObject(mDatabaseColumn.Type);
			mIsReadOnly = dbColumn.IsReadOnly;

			mGetMethodInfo = getMethodInfo;
			mSetMethodInfo = setMethodInfo;

			mPropertyInfo = propInfo;
			mIndexerPropertyInfo = indexerPropInfo;

			mFactoryName = dbColumn.FactoryName;
			mIsMainRelation = dbColumn.IsMainRelation;
            mIsOwner = mIsMainRelation || dbColumn.IsOwner;
			mChildFactory = childFactory;

            mEnablingProperty = dbColumn.EnablingProperty;
            if (mEnablingProperty != null)
            {
                // The enabling property is looked up first as bool and then as int. If neither
                // exists, mEnablingPropertyInfo stays null.
                mEnablingPropertyInfo = mChildFactory.BusinessObjectType.GetProperty(mEnablingProperty, typeof(bool));
                if (mEnablingPropertyInfo == null)
                {
                    mEnablingPropertyInfo = mChildFactory.BusinessObjectType.GetProperty(mEnablingProperty, typeof(int));
                }
            }


            mIndex = index;

			// Only Float columns, and Int columns with integer precision, are formatable, and only
			// when the column is not flagged as not formatable.
			mIsFormatable = (mDatabaseColumn.Type == SqlDbType.Float || (mDatabaseColumn.Type == SqlDbType.Int && mDatabaseColumn.DecimalPrecision == DecimalPrecision.Integer)) && !dbColumn.IsNotFormatable;

			LookupNullString = string.Empty;

			mLookupDisplayMember = dbColumn.LookupDisplayMember;

			//hack: cast this to an empty string if it is null
			if (mLookupDisplayMember == null)
			{
				// An empty string tells LookupDisplayMember to fill the value in lazily from the
				// related factory. Null means there is none.
				mLookupDisplayMember = string.Empty;
			}
            
            if (dbColumn.Fixed == FixedColumn.Right)
			{
				mFixed = FixedStyle.Right;
			}
			else if (dbColumn.Fixed == FixedColumn.Left ||
					 dbColumn.IsDisplayField)
			{
				mFixed = FixedStyle.Left;
			}
			else
			{
				mFixed = FixedStyle.None;
			}

			mFieldFormat = dbColumn.FieldFormat;
			mHumanReadableIndex = dbColumn.HumanReadableIndex;

			// hack: add a couple of member variables to move these properties to member variables
			mSqlType = Type;
			mDisplayColumnName = DisplayColumnName;
			mIsLocalized = IsLocalized;
			mIsDatabaseColumn = IsDatabaseColumn;

			// Added the fields below for performance reasons.  These are accessed frequently in the UI		
			mIsCurrencyColumn = IsCurrencyColumn;
			mIsUnitOfMeasureColumn = IsUnitOfMeasureColumn;
		}

		#endregion

        /// <summary>
        /// A column is read-only when the database column says so. It is also read-only when it is
        /// the factory's unit-of-measure column while the view shows only one unit system, or its
        /// currency column while the job is displayed in a named currency.
        /// </summary>
        public bool IsReadOnly(Job job)
        {
            // When adding new logic here, please see the comments for ColumnInfo.IsReadOnly in the client.

            if (mDatabaseColumn.IsReadOnly)
			{
				return true;
			}

			if (mChildFactory.mUnitOfMeasureColumnInfo != null && mChildFactory.mUnitOfMeasureColumnInfo.mColumnName == mColumnName)
			{
				if (BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.English || BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Metric)
				{
					return true;
				}
			}

			// job can be null in cases where we don't have a job context, such as the material price table
			if (job != null && mChildFactory.mCurrencyColumnInfo != null && mChildFactory.mCurrencyColumnInfo.mColumnName == mColumnName && !string.IsNullOrEmpty(BusinessObjectFactory.GetDisplayCurrencyName(job)))
			{
                // also cannot edit a currency column when in a foreign currency
                return true;
			}

            return false;
        }

		public BusinessObjectFactory CaptionFactory
		{
			get
			{
				// The caption factory is resolved lazily by type name and cached after the first
				// non-null result.
				if (mCaptionFactory == null && !string.IsNullOrEmpty(mDatabaseColumn.CaptionFactoryName))
				{
					mCaptionFactory = BusinessObjectManager.Instance.GetFactoryByTypeName(mDatabaseColumn.CaptionFactoryName);
				}

				return mCaptionFactory;
			}
		}

		public string CaptionColumnName
		{
			get
			{
				return mDatabaseColumn.CaptionColumnName;
			}
		}

		public void ReloadCaption()
		{
			// With no caption factory, the column's own factory and name supply the caption.
			BusinessObjectFactory captionFactory = CaptionFactory ?? mChildFactory;

			string captionColumnName = CaptionColumnName;

			if (string.IsNullOrEmpty(captionColumnName))
			{
				captionColumnName = mColumnName;
			}

			if (IsCaptionDynamic)
			{
                mCaption = captionFactory.GetCaption(captionColumnName);
			}
			else
			{
				// A custom caption wins over the cached base-table caption. The last argument to
				// GetColumnCaption is true for columns that are not human-readable.
				string customCaption = ColumnCaptionManager.GetCustomCaption(ColumnCaptionManager.GetCustomColumnCaptionKey(captionFactory.TableName, captionColumnName));

				//look up the caption in the cache by base table
				mCaption = customCaption ?? ColumnCaptionManager.GetColumnCaption(captionFactory.BaseTableName, captionColumnName, !IsHumanReadable);
			}
		}

		/// <summary>
        /// Name of the Pick Register image to be used
        /// </summary>
		public string PickRegisterImageName
		{
			get
			{
				return mDatabaseColumn.PickRegisterImageName;
			}
		}

		/// <summary>
		/// whether or not this column is set to decimal precision
		/// Exceptions: labor rate columns used to always show two digits of precision, now
		/// they can be set to anything, so use the format via this method: GetLaborRateFormat()
		/// </summary>
		public bool IsFormatable
		{
			get
			{
				return mIsFormatable;
			}
		}

		public bool IsDisplayedInLookUpEdit
		{
			get
			{
				// Guid columns never appear in lookup editors, whatever their flags say.
				return mDatabaseColumn.IsDisplayedInLookUpEdit && IsHumanReadable && mDatabaseColumn.Type != SqlDbType.UniqueIdentifier;
			}
		}

		public string LookUpEditDisplayColumnName
		{
			get
			{
				return IsDisplayedInLookUpEdit ? mDatabaseColumn.LookUpEditDisplayColumnName : null;
			}
		}
		/// <summary>
		/// Whether values in this column must be unique for the given job.
		/// </summary>
		public bool GetIsUnique(Job job)
		{
			// Uniqueness is only enforced on columns that do not allow null. In library jobs it is
			// enforced only when the column is flagged to apply to the library. job must not be
			// null unless UniqueAppliesToLibrary is true.
			return IsUniqueField && !IsNullAllowed && (UniqueAppliesToLibrary || !job.IsLibraryJob);
		}

		/// <summary>
		/// whether or not this column has a method and has write access
		/// </summary>
		public bool CanWrite
		{
			get
			{
				// A column can be written through either a set method or a writable property or
				// indexer. && binds tighter than ||, so a set method alone is enough.
				return mSetMethodInfo != null || mPropertyInfo != null && (mPropertyInfo.CanWrite || mIndexerPropertyInfo != null && mIndexerPropertyInfo.CanWrite);
			}
		}

		/// <summary>
		/// set the column corresponding to this object on the target object to the specified value 
		/// </summary> 
		/// <param name="target">who to set the value on</param> 
		/// <param name="newValue">what value to set</param> 
		public void SetPropertyOnBusinessObject(BusinessObject target, Object newValue)
		{
			//do not set readonly properties.  
			// One known case where we're using a readonly column is in the Bid Template Entries Factory.
			// One example is how we never set the Quote Total column.  It's calculated each time the value for the cell is requested.
			if (!mPropertyInfo.CanWrite)
			{
				return;
			}

			//ignore DBNull when trying to cast to a null.  This is primarily so we can add a null
			//property to a strongly typed collection.
			if (Convert.IsDBNull(newValue) && !mPropertyInfo.PropertyType.IsAssignableFrom(newValue.GetType()))
			{
				return;
			}

			// This compares the value with the Type object for System.Object itself, not with an
			// instance. A value equal to typeof(object) is stored as null.
			if (object.Equals(newValue, typeof(System.Object)))
			{
				newValue = null;
			}

			//protect against a type mismatch
			if (newValue != null)
			{
				Type newType = newValue.GetType();

				// Values whose type cannot be assigned to the property raise a
				// BusinessObjectException naming both types. No conversion is attempted.
				if (!mPropertyInfo.PropertyType.IsAssignableFrom(newType))
				{
					throw new BusinessObjectException(target, mChildFactory, string.Format("Type mismatch. Name: {0} Source: {1} Destination: {2}", mColumnName, newType.FullName, mPropertyInfo.PropertyType.FullName));
				}
			}

			mPropertyInfo.SetValue(target, newValue, null);
		}

		/// <summary>
		/// set the column corresponding to this object on the target object to the specified value
		/// This uses MethodInfo to allow wrapping DataSets instead of TypedDataSets.
		/// mSetMethodInfo will only be non-null when wrapping a DataSet for the material importers.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="newValue"></param>
		public void SetPropertyOnBusinessObject(BusinessObject target, Object newValue, int index)
		{
			// The null check runs before either write path, so a non-nullable column rejects null
			// even when a set method would accept it.
			if (newValue == null && !IsNullAllowed)
			{
				throw new BusinessObjectException(target, mChildFactory, string.Format("Attempt to assign Null to column {0} in table {1}", mColumnName, mChildFactory.TableName));
			}

			if (mSetMethodInfo != null)
			{
				// The argument arrays are reused fields, refilled on every call instead of being
				// allocated each time. The order is index first, then value.
				mTwoParams[0] = index;
				mTwoParams[1] = newValue;

				try
				{
					mSetMethodInfo.Invoke(target, mTwoParams);
				}
				catch (TargetInvocationException tie)
				{
					// The inner exception is logged, and then the original
					// TargetInvocationException is rethrown as is.
					LogManager.Log(tie.InnerException);
					throw;
				}
			}
			else
			{
				mOneParam[0] = index;

				try
				{
					// With no set method, the indexed collection is read from the property and
					// then written through the indexer property at index.
					object o = mPropertyInfo.GetValue(target, null);

					mIndexerPropertyInfo.SetValue(o, newValue, mOneParam);
				}
				catch (TargetInvocationException tie)
				{
					LogManager.Log(tie.InnerException);
					throw;
				}
			}
		}

		private object[] mTwoParams = new object[] { null, null };
		private object[] mOneParam = new object[] { null };

		/// <summary>
		/// return the value of the column corresponding to this object on the source object
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public object GetPropertyFromBusinessObject(BusinessObject source)
		{
			return mPropertyInfo.GetValue(source, null);
		}


		/// <summary>
		/// This uses MethodInfo to allow wrapping DataSets instead of TypedDataSets.
		/// mGetMethodInfo will only be non-null when wrapping a DataSet for the material importers.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public object GetPropertyFromBusinessObject(BusinessObject source, int index)
		{
			mOneParam[0] = index;

			// A get method takes precedence over the property-plus-indexer path.
			if (mGetMethodInfo != null)
			{
				return mGetMethodInfo.Invoke(source, mOneParam);
			}

			object o = mPropertyInfo.GetValue(source, null);

			return mIndexerPropertyInfo.GetValue(o, mOneParam);
		}

		/// <summary>
		/// Convert a string value to its validated type. 
		/// Returns a default value for any bool, numeric, datetime or guid-type column when the 
		/// value is not convertible, and sets conversionError.
		/// </summary>
		/// <param name="proposedValue"></param>
		/// <param name="conversionError"></param>
		/// <returns></returns>
		public object ConvertColumnValue(IFormatProvider currencyFormatProvider, object proposedValue, out string conversionError)
		{
			//by default, no conversion error
			conversionError = null;

			//only convert when we need to
			if (proposedValue is string)
			{
				string stringValue = (string)proposedValue;

				if (mDatabaseColumn.Type == SqlDbType.Char ||
					mDatabaseColumn.Type == SqlDbType.NChar ||
					mDatabaseColumn.Type == SqlDbType.VarChar ||
					mDatabaseColumn.Type == SqlDbType.NVarChar ||
					mDatabaseColumn.Type == SqlDbType.Text)
				{
					if (stringValue != null)
					{
						if (stringValue.IndexOf('\n') > -1)
						{
							// Line endings are normalized only when a newline is present: every
							// "\r\n" and lone "\r" first becomes "\n", then each "\n" becomes
							// "\r\n". For example "a\rb\nc" becomes "a\r\nb\r\nc". Doing "\r\n"
							// first keeps one line break from turning into two.
							stringValue = stringValue.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
						}
					}

					if (!SkipLengthCheck)
					{
						// Text longer than the column length is cut to fit instead of being
						// rejected, and no conversion error is reported.
						if (stringValue != null && stringValue.Length > Length)
						{
							stringValue = stringValue.Substring(0, Length);
						}

						// Short columns are always trimmed. Long columns are trimmed only when
						// they don't use the memo editor, so leading and trailing whitespace typed
						// into a memo is kept.
						if (Length <= ColumnInfo.MemoFieldLengthCutoff || !UseMemoEditor)
						{
							stringValue = stringValue.Trim();
						}
					}

					// After trimming, an empty string is stored as null, so a blank entry and a
					// missing value end up the same.
					if (stringValue == string.Empty)
					{
						stringValue = null;
					}

					return stringValue;
				}
				else if (mDatabaseColumn.Type == SqlDbType.Bit)
				{
					try
					{
						return bool.Parse(stringValue);
					}
					catch (Exception exc)
					{
						if (exc is FormatException || exc is OverflowException)
						{
							conversionError = string.Format(UIContent.InvalidColumnValue, stringValue, UIContent.ColumnInfoValidationDescriptionBoolean);

							return false;
						}
						else
						{
							// non-conversion error, rethrow
							throw;
						}
					}
				}
				else if (mDatabaseColumn.Type == SqlDbType.Float)
				{
					double doubleValue;
					conversionError = NumberParser.ParseDoubleReturnError(stringValue, out doubleValue, currencyFormatProvider, NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent);

					return doubleValue;
				}
				else if (mDatabaseColumn.Type == SqlDbType.Decimal)
				{
					try
					{
						return decimal.Parse(stringValue, currencyFormatProvider);
					}
					catch (Exception exc)
					{
						if (exc is FormatException || exc is OverflowException)
						{
							conversionError = string.Format(UIContent.InvalidColumnValue, stringValue, UIContent.ColumnInfoValidationDescriptionNumeric);

							return (double)0;
						}

						// non-conversion error, rethrow
						throw;
					}
				}
				else if (mDatabaseColumn.Type == SqlDbType.Int)
				{
					try
					{
						double doubleValue;
						conversionError = NumberParser.ParseDoubleReturnError(stringValue, out doubleValue, currencyFormatProvider, NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent);

						// The parsed double is cast to int, so any fraction is dropped toward
						// zero: "3.7" becomes 3 and "-3.7" becomes -3. If parsing failed, the
						// parser's error is still returned next to this value.
						return checked((int)doubleValue);
					}
					catch (OverflowException)
					{
						conversionError = string.Format(UIContent.InvalidColumnValue, stringValue, UIContent.ColumnInfoValidationDescriptionNumeric);

						// leave through common return below
					}
				}
				else if (mDatabaseColumn.Type == SqlDbType.DateTime)
				{
					try
					{
						if (string.IsNullOrEmpty(stringValue))
						{
							return DataAccessManager.EmptyDateTime;
						}
						else
						{
							DateTime dt = DateTime.Parse(stringValue);

							if (dt != DataAccessManager.EmptyDateTime)
							{
								// Date-only columns keep just the date part. Other values are
								// converted to UTC, so the year range check below runs on the
								// stored value.
								dt = IsDateOnly ? dt.Date : dt.ToUniversalTime();

								// throw exception when outside the min / max range
								if (dt.Year < DataAccessManager.DatabaseServerMinYear || DataAccessManager.DatabaseServerMaxYear < dt.Year)
								{
									throw new FormatException();
								}
							}

							return dt;
						}
					}
					catch (FormatException)
					{
						// When the editor includes time, the system date/time will be filled in use that instead as a default value

						conversionError = string.Format(UIContent.InvalidColumnValue, stringValue, UIContent.ColumnInfoValidationDescriptionDateTime);

						// A failed date falls back to the current request's time on a
						// business-object thread and to the current UTC time otherwise. Either way
						// the caller still gets a usable DateTime along with conversionError.
						return BusinessObjectFactory.IsBusinessObjectThread ? BusinessObjectFactory.CurrentRequest.Time : BusinessObjectFactory.GetUTCTime();
					}
				}
				else if (mDatabaseColumn.Type == SqlDbType.UniqueIdentifier)
				{
					try
					{
						return new Guid(stringValue);
					}
					catch (FormatException)
					{
						conversionError = string.Format(UIContent.InvalidColumnValue, stringValue, UIContent.ColumnInfoValidationDescriptionGUID);

						return DataAccessManager.EmptyGuid;
					}
				}
			}
			else
			{
				// Values that are not strings are converted only for Guid and DateTime columns.
				// Every other type is returned as given.
				if (mDatabaseColumn.Type == SqlDbType.UniqueIdentifier)
				{
					if (proposedValue == null || Convert.IsDBNull(proposedValue))
                    {
						// A null or DBNull Guid becomes Guid.Empty, not null.
						return Guid.Empty;
					}
				}
				else if (mDatabaseColumn.Type == SqlDbType.DateTime)
				{
					if (proposedValue == null || Convert.IsDBNull(proposedValue))
					{
						proposedValue = DataAccessManager.EmptyDateTime;
					}
					else
					{
						// The empty date marker is passed through unchanged, so it is never
						// shifted to UTC or range-checked.
						if (!object.Equals(proposedValue, DataAccessManager.EmptyDateTime))
						{
							DateTime dt = (DateTime)proposedValue;

							dt = IsDateOnly ? dt.Date : dt.ToUniversalTime();

							if (dt.Year < DataAccessManager.DatabaseServerMinYear || DataAccessManager.DatabaseServerMaxYear < dt.Year)
							{
								conversionError = string.Format(UIContent.InvalidColumnValue, proposedValue, UIContent.ColumnInfoValidationDescriptionDateTime);

								dt = BusinessObjectFactory.IsBusinessObjectThread ? BusinessObjectFactory.CurrentRequest.Time : BusinessObjectFactory.GetUTCTime();
							}

							proposedValue = dt;
						}
					}
				}

			}

			return proposedValue;
		}


		/// <summary>
		/// Need this here otherwise the calls to the UI's column filter will fail when
		/// they encounter virtual columns.
		/// </summary>
		public bool IsIncludedInSqlCommands
		{
			get
			{
				// Placeholder columns are left out of SQL commands even when they are database
				// columns.
				return !IsPlaceholder && IsDatabaseColumn;
			}
		}




		/// <summary>
		/// return the property name associated with this object, if it has one
		/// </summary>
		public string PropertyName
		{
			get
			{
				return mPropertyInfo != null ? mPropertyInfo.Name : null;
			}
		}

		/// <summary>
		/// if the corresponding DBField has a factory name, then return that factory here
		/// </summary>
		public BusinessObjectFactory Factory
		{
			get
			{
				if (mFactory == null && !string.IsNullOrEmpty(mFactoryName))
				{
					mFactory = BusinessObjectManager.Instance.GetFactoryByTypeName(mFactoryName);
				}

				return mFactory;
			}
			protected set
			{
				// Setting the factory also resets the derived name, the relation name and the
				// lookup display member. An empty lookup display member makes it recompute from
				// the new factory.
				mFactory = value;
				mFactoryName = mFactory != null ? mFactory.GetType().FullName : null;
				mRelationName = null;
				mLookupDisplayMember = string.Empty;
			}
		}

		/// <summary>
		/// whether or not this is the main relation for the parent.  
		/// used for creating caches for the parent
		/// and for having change events fired
		/// </summary>
		public bool IsMainRelation
		{
			get
			{
				// Without a resolvable factory, the main-relation and owner flags read false.
				return mIsMainRelation && this.Factory != null;
			}
		}

        public bool IsOwner
        {
            get
            {
                return mIsOwner && this.Factory != null;
            }
        }

		/// <summary>
		/// The constant used in a data relation name when relating to FKs in this namespace
		/// </summary>
		public string RelationName
		{
            get
            {
                // mFactory will not be switched out in the middle of this
                BusinessObjectFactory factory = this.Factory;

                // The relation name is built once, on the first read that has a factory, and then
                // cached.
                if (mRelationName == null && factory != null)
                {
                    mRelationName = BusinessObjectFactory.BuildDataRelationName(factory, mChildFactory, mColumnName);
                }

                return mRelationName;
            }
		}

		public string CleanCaption
		{
			get
			{
				return Utility.RemoveLineFeedCarriageReturn(mCaption);
			}
		}

		/// <summary>
		/// returns the invariant name for a column.  mColumnName is the english name.  
		/// In the other columns we can do dbColumn.Caption but for scope management 
		/// </summary>
		public string InvariantCaption
		{
			get
			{
				return Utility.FormatWord(mColumnName);
			}
		}

		/// <summary>
		/// Needed for lookup editors when the lookup table doesn't specify a display member.
		/// This is much slicker than requiring each table to have a default display column value.
		/// </summary>
		public string LookupDisplayMember
		{
			get
			{
				// Only the first read resolves the lookup display member. If there is no factory
				// it is cached as null.
				if (mLookupDisplayMember == string.Empty)
				{
					if (Factory != null)
					{
						mLookupDisplayMember = this.Factory.ColumnNameToDisplay;
					}
					else
					{
						mLookupDisplayMember = null;
					}
				}

				return mLookupDisplayMember;
			}
		}

		public bool IsViewDependentColumn
		{
			get
			{
				return mIsUnitOfMeasureDependentColumn || mIsCurrencyDependentColumn;
			}
		}

		public bool OverrideFixed
		{
			get
			{
				return mDatabaseColumn.OverrideFixed;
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

		public bool IsHumanReadable
		{
			get
			{
				// Any index greater than -1, including 0, counts as human-readable.
				return mHumanReadableIndex > -1;
			}
		}

        
		public int Length
		{
            get
            {
                return mDatabaseColumn.Length;
            }
		}


		public SqlDbType Type
		{
            get
            {
                return mDatabaseColumn.Type;
            }
		}

		public object DefaultValue
		{
			get
			{
				return mDefaultValue;
			}
		}

		public bool IsDateOnly
		{
            get
            {
                return mDatabaseColumn.IsDateOnly;
            }
		}

		public bool IsDateDefaultNow
		{
            get
            {
                return mDatabaseColumn.IsDateDefaultNow;
            }
		}

		public bool IsTimeOnly
		{
            get
            {
                return mDatabaseColumn.IsTimeOnly;
            }
		}

		public bool IsDelta
		{
            get
            {
                return mDatabaseColumn.IsDelta;
            }
		}

		public bool IsEnumeration
		{
            get
            {
                return mDatabaseColumn.IsEnumeration;
            }
		}

        public bool IsCurrencyColumn
        {
            get
            {
                return mDatabaseColumn.IsCurrencyColumn;
            }
        }

        public bool IsUnitOfMeasureColumn
        {
            get
            {
                return mDatabaseColumn.IsUnitOfMeasureColumn;
            }
        }

		public bool IsAllCaps
		{
            get
            {
                return mDatabaseColumn.IsAllCaps;
            }
		}

		public bool IsCaptionDynamic
		{
			get
			{
				return mDatabaseColumn.IsCaptionDynamic;
			}
		}

		public bool IsCloneable
		{
			get
			{
				return mDatabaseColumn.IsCloneable;
			}
		}

		public bool IsCustomSummary
		{
			get
			{
                // View-dependent columns need a custom summary only when they have a summary
                // format.
                return mDatabaseColumn.IsCustomSummary || IsViewDependentColumn && !string.IsNullOrEmpty(SummaryFormat);
			}
		}

		public bool IsDatabaseColumn
		{
            get
            {
                return mDatabaseColumn.IsDatabaseColumn;
            }
		}

        public bool IsDefaultSearchColumn
        {
            get
            {
                return mDatabaseColumn.IsDefaultSearchColumn;
            }
        }

		public bool IsDisplayField
		{
            get
            {
                return mDatabaseColumn.IsDisplayField;
            }
		}

		public bool IsVisibleByDefault
		{
            get
            {
                return mDatabaseColumn.IsVisibleByDefault;
            }
		}

		public bool IsExcelLinkingAllowed
		{
			get
			{
				return mDatabaseColumn.IsExcelLinkingAllowed;
			}
		}

        public bool IsCalculationLinkingAllowed
        {
            get
            {
                return mDatabaseColumn.IsCalculationLinkingAllowed;
            }
        }

		public bool IsHyperlinkingAllowed
		{
			get
			{
				return mDatabaseColumn.IsHyperlinkingAllowed;
			}
		}

		public bool IsCustomHyperlink
		{
			get
			{
				return mDatabaseColumn.IsCustomHyperlink;
			}
		}

		public bool IsFloat
		{
			get
			{
				return (mDatabaseColumn.Type == SqlDbType.Float);
			}
		}

		public bool IsKeyField
		{
            get
            {
                return mDatabaseColumn.IsKeyField;
            }
		}

		public bool IsLimitedToPredefinedValues
		{
			get
			{
				return mDatabaseColumn.IsLimitedToPredefinedValues;
			}
		}

		public bool IsMulticolumnUniqueField
		{
            get
            {
                return mDatabaseColumn.IsMulticolumnUniqueField;
            }
		}

		public bool IsNullAllowed
		{
            get
            {
                // Unit-of-measure columns never allow null, even when the database column does.
                return mDatabaseColumn.IsNullAllowed && !mDatabaseColumn.IsUnitOfMeasureColumn;
            }
		}

		public bool IsPickSettingColumnValue
		{
			get
			{
				return mDatabaseColumn.IsPickSettingColumnValue;
			}
		}

		#region Client property

		/// <summary>
		/// This is set when constructing the base UI button and influences DisplayBusinessObjectForm.
		/// Actually this indicates that the column belongs to the DisplayBusinessObject/BusinessObjectEdit.
		/// </summary>
		public bool IsCustomColumn { get; internal set; }

		#endregion

		public bool IsCustomPopup
		{
			get
			{
				return mDatabaseColumn.IsCustomPopup;
			}
		}

		public bool IsPlaceholder
		{
            get
            {
                return mDatabaseColumn.IsPlaceholder;
            }
		}

		public bool IsUniqueDescriptor
		{
            get
            {
                return mDatabaseColumn.IsUniqueDescriptor;
            }
		}

		/// <summary>
        /// True if this column should only be one per row
		/// </summary>
		public bool IsUniqueField
		{
            get
            {
                return mDatabaseColumn.IsUnique;
            }
		}

		public bool UniqueAppliesToLibrary
		{
			get
			{
				return mDatabaseColumn.UniqueAppliesToLibrary;
			}
		}

		public bool UseDateTimeEditor
		{
			get
			{
				// The date-time editor applies only to DateTime columns.
				return mDatabaseColumn.Type == SqlDbType.DateTime && mDatabaseColumn.UseDateTimeEditor;
			}
		}
        
		public bool UseLibraryJobInPickRegister
		{
            get
            {
                return mDatabaseColumn.UseLibraryJobInPickRegister;
            }
		}

		public bool UseMemoEditor
		{
			get
			{
				// The memo editor is not used when the expression editor or rich-text editor is
				// selected.
				return mDatabaseColumn.UseMemoEditor && !mDatabaseColumn.UseExpressionEditor && !mDatabaseColumn.UseRichTextEditor;
			}
		}

		public bool UseRichTextEditor
		{
            get
            {
                return mDatabaseColumn.UseRichTextEditor;
            }
		}

		public bool UseExpressionEditor
		{
            get
            {
                return mDatabaseColumn.UseExpressionEditor;
            }
		}

		public bool UsePredefinedValues
		{
			get
			{
				return mDatabaseColumn.UsePredefinedValues;
			}
		}

		public bool IsRowSpecificPredefinedValues
		{
			get
			{
				return mDatabaseColumn.IsRowSpecificPredefinedValues;
			}
		}

		public string DisplayColumnName
		{
			get
			{
				return mDatabaseColumn.DisplayColumnName;
			}
		}

		public string LookupNullString{ get; set; }

		public string SummaryFormat
		{
            get
            {
                return mDatabaseColumn.SummaryFormat;
            }
		}

		public bool IsLocalized
		{
			get
			{
				return mDatabaseColumn.IsLocalized;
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

		public DecimalPrecision DecimalPrecision
		{
			get
			{
				return mDatabaseColumn.DecimalPrecision;
			}
		}

		public bool SkipLengthCheck
		{
			get
			{
				return mDatabaseColumn.SkipLengthCheck;
			}
		}

        public bool IsPassword
        {
            get
            {
                return mDatabaseColumn.IsPassword;
            }
        }
		public bool IsViewContextRequired
		{
			get
			{
				return mDatabaseColumn.IsViewContextRequired;
			}
		}
	}
}
