using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;

using TalvoNix.DataAccess;
using TalvoNix.UnitConversionServices;
using UnitOfMeasure = TalvoNix.UnitConversionServices.UnitOfMeasure;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for BusinessObject.
	/// </summary>
	[Serializable]
    public abstract class BusinessObject : IComparable, IEditableObject, IColumnDataContainer, ICustomSummaryObject, IViewContext
	{
        public const double ZeroEpsilon = 1e-8;

        public const long MaxPreciseNumber = 999999999999999L; // 15 digits

        public const string ConvertUMDependentValuesResponseCode = "Convert UM Dependent Values";

        public const string UMConversionFactorResponseCode = "UM Conversion Factor";

        public const string ConvertCurrencyDependentValuesResponseCode = "Convert Currency Dependent Values";

        #region fields

        private BusinessObjectState mRecordState;
        protected internal object[] mCurrentColumnValues;
        private Dictionary<string, object> mProposedColumnValues;
        private Dictionary<string, int> mProposedColumnCounts;
        protected Job mJob;
        protected internal BusinessObjectFactory mFactory;
        internal Hashtable mSnapshots;
        private int mInEditCounter;
        private bool mIsReady;
        private IViewContext mGuiViewContext;
        private bool mIsDeleting;
        protected bool mIsDirty;
        private ulong[] mColumnStates;
        private string mReadableName;
        private string mPluralReadableName;
        private Quantity mZeroQuantity;
        private UnitQuantity mZeroUnitQuantity;
        internal bool mIgnoreAcceptChangesOnJobReady;
        protected internal Hashtable mUpdatedColumns;
        private const ulong UnsingedOne = 1UL;
        private bool mIsHandlingViewColumn;
        protected int mAttachmentsCount;
        protected bool mIsValidated = true;
        protected internal bool mSuppressEvents = true;

        #endregion fields
		
		#region public properties

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return mFactory == null; }
        }

        /// <summary>
        /// This event is fired on the BO thread when the BO is updated. see Note below.
        /// </summary>
		///*********************NOTE******************************|
		/// While a BO is in edit mode via BeginEdit and EndEdit, or SuppressEvents == true,
		/// updated events are suppressed until the BO is back out of edit mode, or
		/// SuppressEvents has been set to false. This ensures that any event listeners
		/// such as the Excel push code will not execute arbitrary code and possibly 
		/// interrupt code that is running in the middle of initializing a BO.
		///*******************************************************| 
		public event BusinessObjectUpdatedEventHandler BusinessObjectUpdated;

        /// <summary>
        /// This event is fired on the BO thread when the BO is deleted.
        /// </summary>
        public event BusinessObjectDeletedEventHandler BusinessObjectDeleted;

        /// <summary>
        /// This event is fired after a unit of measure column has been changed via the view so dependent
        /// values can be appropriately updated. The factor argument indicates how to adjust the
        /// dependent values to reflect the change. If the value is NaN, the old value was null
        /// and new value is not null. In this case we do not know the correct units so the dependent
        /// values should probably be refreshed or set to null.
		/// To keep views receiving events consistent, please ensure that no other event handlers
		/// that receive BO Events are added that could cancel the event.
		/// This could happen if a view receive this event and a IsDirty BO (with no pending changes)
		/// gets a save message.
        /// </summary>
        public event EventHandler<ViewColumnUpdatedEventArgs> UnitOfMeasureColumnUpdated;

        /// <summary>
        /// This event is fired after a currency column has been changed via the view so dependent
        /// values can be appropriately updated. The factor argument indicates how to adjust the
        /// dependent values to reflect the change.
        /// To keep views receiving events consistent, please ensure that no other event handlers
        /// that receive BO Events are added that could cancel the event.
        /// This could happen if a view receive this event and a IsDirty BO (with no pending changes)
        /// gets a save message.
        /// </summary>
        public event EventHandler<ViewColumnUpdatedEventArgs> CurrencyColumnUpdated;
		#endregion public properties

		#region private & protected properties

        protected internal BusinessObject()
        {
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        internal protected virtual void Dispose()
        {
            mJob = null;
            mCurrentColumnValues = null;
			lock (mProposedColumnValuesLockObject)
			{
				mProposedColumnValues = null;
			}
            mSnapshots = null;
            mFactory = null;
            mUpdatedColumns = null;
            mZeroUnitQuantity = null;
            mZeroQuantity = null;
        }

        /// <summary>
        /// An object used to synchronize access to mProposedColumnValues
        /// </summary>
        private object mProposedColumnValuesLockObject = new object();

		/// <summary>
		/// All properties which are only accessed from the BO thread are private.
		/// or protected with the appropriate public wrapper property.
		/// All non-BO thread properties use the lock
		/// ***WARNING*** do not use the lock for properties read from the BO thread
		/// this can result in hanging in cases where the BO thread is waiting for
		/// a blocked non-BO thread
		/// private and protected properties are prefixed with m
		/// </summary>
		/// <param name="job">job which the BO is a part of</param>
		/// <param name="columnValues">values for columns</param>
		/// <param name="factory">factory for this business object</param>
        protected BusinessObject(Job job, object[] columnValues, BusinessObjectFactory factory)
		{
            Init(job, columnValues, factory);
		}

        protected BusinessObject(Job job, BusinessObjectFactory factory)
        {
            Init(job, null, factory);
        }

        private void Init(Job job, object[] columnValues, BusinessObjectFactory factory)
        {
            if (columnValues == null)
            {
                columnValues = new object[factory.GetNumberOfColumns()];
            }

            mCurrentColumnValues = columnValues;
			mJob = job;
			mFactory = factory;

            // Only a record with no UID is treated as new: it is marked Added, given a fresh key,
            // defaulted and checked for unique clashes. A record that arrives with a UID is
            // treated as loaded and keeps its values.
            if (this.IsNullColumn("UID"))
            {
                SetRecordStateInternal(BusinessObjectState.Added);

                // The key must be set before the unique checks below, because GetPotentialMatch
                // compares candidates by identity and key.
                mCurrentColumnValues[mFactory.mKeyColumnIndex] = BusinessObjectFactory.GetNextBusinessObjectUID(this.mJob, this.mFactory);

                // Collection for holding unique fields. Needed so we can check them in one bath after the column
                // value is filled with a default value below.
                ArrayList columnsWithUniqueConstraint = new ArrayList();

                // set default values if the values are not specified and build set of unique columns.
                foreach (ColumnInfo info in mFactory.ColumnInfos)
                {
                    int index = info.mColumnIndex;
                    // Only null slots take defaults. Values the caller supplied are kept, and
                    // those are the only ones that can clash with an existing record, so only they
                    // are collected for the unique check.
                    if (mCurrentColumnValues[index] == null)
                    {
                        mCurrentColumnValues[index] = info.DefaultValue;
                    }
                    //Added for Bug: 2183 Starts
                    else if (info.IsUniqueField || info.IsMulticolumnUniqueField)
                    {
                        // Unique rules are skipped inside the library job unless the column says
                        // they apply there.
                        if (info.UniqueAppliesToLibrary || !mJob.IsLibraryJob)
                        {
                            columnsWithUniqueConstraint.Add(info);
                        }
                    }
                    //Added for Bug: 2183 Ends
                }

                //Added for Bug: 2183 Starts
                foreach (ColumnInfo info in columnsWithUniqueConstraint)
                {
                    int index = info.mColumnIndex;
                    // While a batch has constraints disabled, the clash is only recorded so it can
                    // be checked when the batch ends. Otherwise a clashing value is reset to the
                    // column default right away.
                    if (this.mFactory.IsBatchDisablingContraints(this.mJob))
                    {
                        this.mFactory.AddPotentialUniqueConstraintViolator(this, info, this.mCurrentColumnValues[index]);
                    }
                    else if (this.mFactory.GetPotentialMatch(this, info, this.mCurrentColumnValues[index]) != null)
                    {
                        mCurrentColumnValues[index] = info.DefaultValue;
                    }
                }
                //Added for Bug: 2183 Ends
            }
            else
            {
                //This is here because NonDatabaseCommandColumns need to reset to default values
                //because we read them in from the database with the wrong default values for the type
                foreach (ColumnInfo info in mFactory.NonDatabaseCommandColumnInfos)
                {
                    int index = info.mColumnIndex;
                    if (mCurrentColumnValues[index] == null)
                    {
                        mCurrentColumnValues[index] = info.DefaultValue;
                    }
                }
            }

            //Count on initializingViewDependentValues to be false at this stage
            // initialize the array (also used for caching the values of view dependent columns)
            foreach (ColumnInfo info in mFactory.ViewDependentColumnInfos)
            {
                // This runs before registration and CacheValues so that view dependent slots
                // already hold Quantity or UnitQuantity objects rather than raw doubles.
                SetViewDependentColumnValue(info);
            }

            //Note: this needs to be done after the unique fields are reset since 
            // MakeUnique() for the unique descriptor will ensure nonduplicates
            // between the original descriptor and the modified, but not replacement ones.

			factory.RegisterNewBusinessObject(this);	

            CacheValues();
			Init();

            // A new object stays suppressed and not ready here; FinishCreation clears
            // mSuppressEvents and sets mIsReady later. A loaded object becomes live at once.
            if (IsNew)
			{
                //Mark BO as dirty.  To make sure it exists in the DB, 
                //  Saves match that of the factory (object vs WHOLE JOB)
                UserHasEdited();

                // set defaults
                SetDefaultValues();
			}
			else
			{
                // Events stay suppressed until here, so listeners never see a half-initialised
                // loaded record.
                mSuppressEvents = false;
                mIsReady = true;
            }

        }//Init
		#endregion private & protected properties
        
        protected virtual object GetDefaultValue(ColumnInfo info)
        {
            return info.DefaultValue;
        }

		/// <summary>
		/// Read the Copy Hook for more information.
		/// </summary>
        internal protected void FinishCreation()
        {
            // The order matters: view dependent columns and children are set up before events are
            // enabled and before the factory is told the object exists.
            SetViewDependentColumns();
            CreateChildren();

            mSuppressEvents = false;
            mIsReady = true;
            mFactory.OnBusinessObjectCreated(this);
        }

        protected virtual void Init()
        { }

        protected internal virtual void PostRegistration()
        { }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        protected virtual void SetDefaultValues()
        {
            // A required unique column with no value gets a placeholder. For the unique descriptor
            // this goes through MakeUnique, so the placeholder is numbered when needed.
            foreach (ColumnInfo info in mFactory.UniqueColumnInfos)
            {
                if (this.GetColumnValue(info.mColumnIndex) == null)
                {
                    if (!info.IsNullAllowed)
                    {
                        this.PopulateRequiredField(info.mColumnName);
                    }
                }
            }

            foreach (ColumnInfo info in this.mFactory.NonNullColumnInfos)
            {
                if (this.GetColumnValue(info.mColumnIndex) == null)
                {
                    this.PopulateRequiredField(info.mColumnName);
                }

            }

            foreach (ColumnInfo info in mFactory.DateTimeColumnInfos)
            {
                if (info.IsDateDefaultNow)
                {
                    // Both null and the data layer's empty DateTime count as "no date", so either
                    // one takes the request time.
                    if (this.GetColumnValue(info.mColumnIndex) != null)     //if not empty then continue
                    {
                        //if date value is != empty then continue
                        if (DataAccessManager.EmptyDateTime.Equals(this.GetColumnValue(info.mColumnIndex)) == false) continue;
                    }
                    // Date-only columns get the request's local date with no time. Other columns
                    // get the request time as it is.
                    if (info.IsDateOnly)
                        this.SetColumnValueDirect(info.mColumnName, BusinessObjectFactory.CurrentRequest.LocalTime.Date);
                    else
                        this.SetColumnValueDirect(info.mColumnName, BusinessObjectFactory.CurrentRequest.Time);
                }
            }

            UpdateSecurityFields(BusinessObjectFactory.CurrentBusinessRequest.UserName, BusinessObjectFactory.CurrentRequest.Time);
        }

		#region Set View Dependent Columns

        // Note that this method is called when the BO is created.
		private void SetViewDependentColumns()
		{
			// Bid master jobs skip all view dependent set-up, so their unit of measure, currency
			// and quantity slots are left as they are.
			if (!mJob.IsBidMaster)
			{
				if (mFactory.mUnitOfMeasureColumnInfo != null)
				{
					Guid umUID    = GetColumnGuid(mFactory.UnitOfMeasureColumnName);
					Guid altUmUID = GetColumnGuid(mFactory.AlternateUnitOfMeasureColumnName);
					
					UnitOfMeasure oumUm = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, umUID);
					UnitOfMeasure oumAltUm = null;
					// Only one of the two units is set (one empty, the other not). In that case
					// the alternate unit must be derived from the primary one.
					bool updatedAltUm = (umUID != Guid.Empty ? altUmUID == Guid.Empty : altUmUID != Guid.Empty);

					if(!updatedAltUm && oumUm != null)	//if UM and AltUm are typed in already they will be different measurement types.
					{
						oumAltUm = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, altUmUID);
                        // A missing alternate unit, or one of a different measurement type than
                        // the primary, is replaced by the primary's default alternate.
                        if(oumAltUm == null || !Object.Equals(oumAltUm.MeasurementTypeUID, oumUm.MeasurementTypeUID))
						{
							updatedAltUm = true;
						}
					}

					if(updatedAltUm)
					{
						// If there is no primary unit, the alternate is cleared to an empty Guid.
						altUmUID = oumUm == null ? Guid.Empty : oumUm.DefaultAlternateUID;
						SetColumnValueDirect(mFactory.AlternateUnitOfMeasureColumnName, altUmUID);
					}
				}

                if (mFactory.mCurrencyColumnInfo != null)
                {
                    Guid currUID = GetColumnGuid(mFactory.CurrencyColumnName);
                    
                    if(Guid.Empty.Equals(currUID))
                    {
                        // Did not bother to add in the measurement type concept for currencies.
                        Currency defaultCurrency = CurrencyFactory.GetFactory().GetDefaultCurrency(mJob);
                        
                        if (defaultCurrency != null)
                            SetColumnValueDirect(mFactory.CurrencyColumnName, defaultCurrency.UID);
                    }
                }

				// We need to initially set the underlying values directly.
                // Every other time we want to set the view dependent columns, we have to go through
                // SetColumnValue so the other columns get updated.
				if (mFactory.mViewDependentColumns != null)
				{
                    foreach (ColumnInfo info in mFactory.ViewDependentColumnInfos)
                    {
                        int colIndex = info.mColumnIndex;
                        // Only raw doubles are wrapped here. Values that are already view
                        // dependent objects are left alone, so running this twice does not wrap
                        // them twice.
                        if (mCurrentColumnValues[colIndex] is double)
                        {
                            mCurrentColumnValues[colIndex] = this.CreateViewDependentValue(info,
                                (double)mCurrentColumnValues[colIndex], ViewDependentValueType.Stored);
                        }
                    }	
				}
			}
        }

		/// <summary>
        /// Creates a view dependent value for a column assuming the value passed in
        /// is the value in stored units
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="columnValue">The value in stored units</param>
        /// <returns>Returns the view dependent value (a Quantity or UnitQuantity)</returns>
        public IViewDependentValue CreateViewDependentValue(string columnName, double columnValue,
            ViewDependentValueType valueType)
        {
            return this.CreateViewDependentValue(mFactory.GetColumnInfo(columnName), columnValue, valueType);
        }

        /// <summary>
        /// More efficient to call this method if you already have the column info
        /// </summary>
        /// <param name="info">The column info of the column</param>
        /// <param name="columnValue">The value in stored units</param>
        /// <returns>Returns the view dependent value (a Quantity or UnitQuantity)</returns>
        protected internal virtual IViewDependentValue CreateViewDependentValue(
            ColumnInfo info, double columnValue, ViewDependentValueType valueType)
        {
            if (info.mIsUnitOfMeasureDependentColumn)
            {
                // Unit-value columns hold a per-unit rate and become UnitQuantity; every other
                // unit-of-measure dependent column becomes a plain Quantity.
                if(!IsUnitValue(info))
                    return new Quantity(this, columnValue, valueType);
                else
                    return new UnitQuantity(this, columnValue, valueType);
            }
            // Columns that do not depend on the unit of measure get no view dependent wrapper.
            // Subclasses override this method to handle other kinds.
            return null;
        }

        public virtual bool IsUnitValue(ColumnInfo info)
        {
            return info.mIsUnitValue;                
        }
		#endregion Set View Dependent Columns

		#region Restore State
        internal void RestoreSavedColumnValues(object[] lastSavedColumnValues)
        {
            foreach (DictionaryEntry entry in mFactory.mColumnValueIndices)
            {
                string columnName = (string)entry.Key;
                int colIndex = (int)entry.Value;

                object lastSaveValue = lastSavedColumnValues[colIndex];
                object currentValue = mCurrentColumnValues[colIndex];

                // Only changed columns are written back, which limits the updated events.
                // AcceptChanges then clears the dirty bits these writes set.
                if (!Object.Equals(lastSaveValue, currentValue))
                {
                    this.SetColumnValueDirect(columnName, lastSaveValue);
                }
            }

            this.AcceptChanges();
        }
		#endregion Restore State

		#region Children
        /// <summary>
        /// Designed to be overridden by children of Business Object classes that
        /// use columns with custom data types (see ColumnConverter's).  You can use 		
        /// this method to initialize implementations of Color (which requires 			
        /// initializing 1 column for the color and 1 for the color name).
        /// </summary>
        protected internal virtual void CreateChildren()
        {
			// overridden in other classes
        }
		#endregion Children

		#region Record Interface and Names

        public virtual BusinessObject GetRecordDialogBusinessObject()
		{
			return this;
		}

		public virtual Type GetRecordDialogType()
		{
			return null;
		}

	    public virtual Type GetRecordDialogControllerType()
	    {
	        return typeof (RecordDialogController);
	    }

		public virtual object[] GetRecordDialogControllerArguments()
		{
			return null;
		}

        /// <summary>
        /// Gets the readable name of the object type.
        /// </summary>
        /// <value>The name of the readable.</value>
        public virtual string ReadableName
        {
            get
            {
                if (mReadableName == null)
                {
                    mReadableName = GetReadableName(GetType());
                }
                return mReadableName;
            }
        }

        public static string GetReadableName(Type businessObjectType)
        {
            // The resource key is "ReadableName" followed by the type name. If there is no
            // resource, the type name is formatted as words.
            string key = String.Format("ReadableName{0}", businessObjectType.Name);
            string readableName = UserInterface.UIContent.ResourceManager.GetString(key);

            if (String.IsNullOrEmpty(readableName))
            {
                readableName = Utility.FormatWord(businessObjectType.Name);
            }
            return readableName;
        }

        /// <summary>
        /// Gets the plural readable name (i.e. Components) of object type.
        /// </summary>
        /// <value>The plural readable name.</value>
        public virtual string PluralReadableName
        {
            get
            {
                // this is typically overridden on the business object
                if (mPluralReadableName == null)
                {
                    mPluralReadableName = String.Format(UIContent.BusinessObjectRecords, this.ReadableName);
                }
                return mPluralReadableName;
            }
        }

        public virtual string UniqueDescriptor
        {
            get
            {
                string uniqueDescriptor = null;

                if (this.mFactory.UniqueDescriptorColumnInfo != null)
                {
                    object o = this.GetColumnValue(this.mFactory.UniqueDescriptorColumnInfo.mColumnIndex);
                    if (o != null)
                    {
                        uniqueDescriptor = o.ToString();
                    }
                }
                return uniqueDescriptor;
            }
        }

        /// <summary>
        /// Returns a filter for picking valid choices from a columns choices in the foreign table.
        /// </summary>
        /// <param name="columnInfo"></param>
        /// <returns></returns>
        public virtual Filter GetValidChoicesFilter(ColumnInfo columnInfo)
        {
            Job jobOfChoices = this.mJob;
            // The library job wins over a Job record, and a Job record picks from itself rather
            // than from the job it belongs to.
            if (columnInfo.UseLibraryJobInPickRegister)
            {
                jobOfChoices = JobFactory.LibraryJob;
            }
            else if (this is Job)
            {
                jobOfChoices = (Job)this;
            }

            Filter filter = mFactory.GetValidChoicesFilter(jobOfChoices, columnInfo);
            // In Custom view mode, if the factory gives no filter, the unit of measure choices are
            // limited to units of the same measurement type as the current unit.
            if (filter == null && columnInfo == mFactory.mUnitOfMeasureColumnInfo &&
                BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Alternate)
            {
                UnitOfMeasure um = UnitOfMeasure;
                
                if (um != null)
                {
                    filter = new Filter();

                    Condition c1 = new Condition(
                        filter, "MeasurementTypeUID", Condition.OperatorType.EQUAL, um.MeasurementTypeUID);
                    c1.IsLiteral = true;
                    filter.AddCondition(c1);
                }
            }

            return filter;
        }

        #endregion Record Interface and Name
        
		#region Clone & Move

        public virtual BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            return null;
        }

        public virtual bool AllowCloneOverwrite
        {
            get { return false; }
        }

        public virtual BusinessObject Clone()
        {
            return CloneTo(mJob, false);
        }

        public virtual BusinessObject CloneTo(Job job, bool isMove)
        {
            bool cloned;
            return CloneTo(job, isMove, out cloned);
        }

        public virtual BusinessObject CloneTo(Job job, bool isMove, out bool cloned)
        {
            return CloneTo(job, isMove, out cloned, null, null);
        }

        public virtual BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
        {
            BusinessObject clone = null;

            if (parentColumnName != null && newParent != null)
            {
                clone = GetLikeInstance(job, newParent);
            }
            else
            {
                clone = GetLikeInstance(job, null);
            }
            
            ColumnInfo cloneUniqueDescriptorColumnInfo = mFactory.UniqueDescriptorColumnInfo;

            bool makeValuesUnique = false;
            bool needToAskUser    = false;
            bool alreadyExists    = false;

            cloned = false;

            if (clone != null)
            {
                // A like-instance of a different type cannot be overwritten. It is either renamed
                // by making the values unique, or, with no unique descriptor, the user must be
                // asked.
                if (clone.GetType() != this.GetType())
                {
                    if (cloneUniqueDescriptorColumnInfo != null)
                    {
                        makeValuesUnique = true;
                    }
                    else
                    {
                        needToAskUser = true;
                    }
                }

                // A copy in the same job would always clash with its source, so its descriptor is
                // always renamed.
                if (!isMove && job == mJob && cloneUniqueDescriptorColumnInfo != null)
                {
                    //always make the unique descriptor unique when cloning like kind items to their parent.
                    makeValuesUnique = true;
                }
            }

            // An existing like-instance in the same job is overwritten only if the subclass allows
            // it. Otherwise nothing is cloned and the existing instance is returned as it is.
            if (clone != null && !makeValuesUnique && job == mJob)
            {
                needToAskUser = !AllowCloneOverwrite;
            }

            if (!needToAskUser)
            {
                bool sawMultiColumnUniqueFields = mFactory.GetMultiColumnUniqueFieldColumnInfos().Length > 0;
                
                // The batch spans the whole clone, including parent clones and the delete on move.
                // Multi-column unique checks can then be postponed until the batch ends.
                mFactory.BeginBatchOperation(job, sawMultiColumnUniqueFields);

                try
                {
                    // Pending cached values are written into the column array first, so CloneData
                    // copies the latest data.
                    PrepareCachedValues();

                    if (clone == null || makeValuesUnique)
                    {
                        object[] columnValues =
                            CloneData(BusinessObjectFactory.GetNextBusinessObjectUID(job, mFactory), job, isMove, parentColumnName, newParent, ref makeValuesUnique);
                        clone = mFactory.CreateBusinessObject(job, columnValues);
                        clone.SetRecordState(BusinessObjectState.Added, null);
                        // CreateBusinessObject calls Init, but not column value setters.
                        clone.mFactory.OnBusinessObjectCreated(clone);
                        clone.BeginEdit();
                    }
                    else
                    {
                        // Special case for cloning over bid packages.
                        alreadyExists = true;

                        clone.OnCloneOverwrite();

                        //move changes over here
                        clone.BeginEdit();

                        bool overwriteMakeUnique = false;
                        // The old values are kept so that only columns that really change are
                        // written and reported, and so non-cloneable columns keep the target's own
                        // values.
                        object[] oldColumnValues = (object[])clone.mCurrentColumnValues.Clone();

                        object[] columnValues = CloneData(clone.UID, job, isMove, parentColumnName, newParent, ref overwriteMakeUnique);
                        /***********************ASSUMPTION*****************************
                         * Assuming non-Cloneable columns are not included in the thing we are
                         * copying over so simply replace their values from what was there originally
                        **************************************************************/
                        foreach (ColumnInfo info in mFactory.NonCloneableColumnInfos)
                        {
                            columnValues[info.mColumnIndex] = oldColumnValues[info.mColumnIndex];
                        }

                        foreach (ColumnInfo colInfo in mFactory.mColumns.Values)
                        {
                            string colName = colInfo.mColumnName;

                            int index = colInfo.mColumnIndex;

                            if (!Object.Equals(oldColumnValues[index], columnValues[index]))
                            {
                                if (colInfo.mIsViewDependentValue)
                                {
                                    // Raw values copied from the source must be rewrapped against
                                    // the clone, so the view dependent value belongs to the new
                                    // owner.
                                    columnValues[index] = clone.ConvertViewDependentColumnValue(colInfo, columnValues[index]);
                                }
                                // Set the value and mark the column dirty, then fire the updated event manually.
                                clone.SetColumnValueCore(colInfo, oldColumnValues[index], columnValues[index], true);
                                clone.OnBusinessObjectUpdated(colName, oldColumnValues[index], clone.mCurrentColumnValues[index]);
                            }
                        }

                        // Links on the overwritten object would point at values it no longer has,
                        // so they are dropped before the source's links are copied.
                        ExcelLinkFactory.GetFactory().DeleteLinks(clone.mJob, clone.UID);
                    }
                    clone.CacheValues();

                    // It is a good idea to do this after the columns are copied (assuming the unique
                    // descriptor) doesn't get clobbered.
                    if (makeValuesUnique)
                    {
                        // Only string descriptors can take a numeric suffix. Other descriptor
                        // types are left reset to their default.
                        if(cloneUniqueDescriptorColumnInfo.mDotNetType == typeof(string))
                            clone.MakeUnique(GetColumnString(mFactory.UniqueDescriptorColumnInfo.mColumnIndex));
                    }

                    string altUMColName = null;
                    if (job != this.mJob && mFactory.mUnitOfMeasureColumnInfo != null)
                    {
                        // This notes whether the source's alternate unit was only the default. If
                        // so, after the relations are re-pointed it is taken again from the target
                        // job's unit.
                        UnitOfMeasure um = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, GetColumnGuid(mFactory.UnitOfMeasureColumnName));

                        if (um != null && this.GetColumnGuid(mFactory.AlternateUnitOfMeasureColumnName) == um.DefaultAlternateUID)
                        {
                            altUMColName = mFactory.AlternateUnitOfMeasureColumnName;
                        }
                    }

                    foreach (BusinessObjectRelation parentRelation in mFactory.ParentRelations)
                    {
                        string columnName   = parentRelation.ChildColumnName;
                        ColumnInfo info     = mFactory.GetColumnInfo(columnName);
                        int index           = info.mColumnIndex;

                        // Parent links are fixed only across jobs, where CloneData has blanked
                        // them. The explicit new parent column is skipped because it has already
                        // been set.
                        if (!(columnName.Equals(parentColumnName)) && (job != this.mJob) &&
                            (mCurrentColumnValues[index] != null) && ((Guid)mCurrentColumnValues[index] != Guid.Empty))
                        {
                            // for items that do not get copied to library because they do not have columns that allow copy to library
                            BusinessObject parent =
                                BusinessObjectManager.Instance.GetFactory(parentRelation.ParentTableName).GetBusinessObject(this.mJob,
                                this.GetColumnGuid(columnName));

                            if (parent != null)
                            {
                                BusinessObject parentClone = parent.GetLikeInstance(job, null);

                                // A relation that points at the record itself is re-pointed at the
                                // clone.
                                if(parent != this)
                                {
                                    // A parent with no like-instance in the target job is cloned
                                    // there too, when the relation allows it.
                                    if (parentClone == null && this.IsAllowedToCloneRelation(job, parent, parentRelation.ChildColumnName))
                                    {
                                        parentClone = parent.CloneTo(job, isMove);
                                    }

                                    // The link is blanked when the column is not cloneable or the
                                    // parent could not be found or cloned in the target job.
                                    if (!info.IsCloneable || parentClone == null)    // for zero item in db
                                    {
                                        clone.SetColumnValueDirect(parentRelation.ChildColumnName, Guid.Empty);
                                    }
                                    else
                                    {
                                        clone.SetColumnValueDirect(parentRelation.ChildColumnName, parentClone.UID);
                                    }
                                }
                                else
                                {
                                    clone.SetColumnValueDirect(parentRelation.ChildColumnName, clone.UID);
                                }
                            }
                        }
                    }

                    // This step ensures that if a new relation has been set to a
                    // unique descriptor, then, the alt. units of measure will be
                    // correct.
                    if (altUMColName != null)
                    {
                        UnitOfMeasure um = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(
                            job, clone.GetColumnGuid((mFactory.UnitOfMeasureColumnName)));

                        if (um != null)
                        {
                            clone.SetColumnValueDirect(altUMColName, um.DefaultAlternateUID);
                        }
                    }
                    clone.EndEdit();
                    cloned = true;

                    // Links and input controls are copied only after EndEdit, when the clone is
                    // complete.
                    this.CloneExcelLinks(clone);
                    this.CloneInputControls(clone);
                    mFactory.OnBusinessObjectCloned(this, clone, alreadyExists);

                    if(isMove)
                    {
                        try
                        {
                            // A move that cannot delete its source still counts as done; the
                            // delete exception is swallowed and the copy remains.
                            this.Delete();
                        }
                        catch (BusinessObjectDeleteException)
                        {
                        }
                    }
                }
                finally
                {
                    // This always runs, so that the batch is ended even when cloning throws.
                    mFactory.EndBatchOperation(job);
                }
            }
            return clone;
        }

		private object[] CloneData(Guid newUid, Job job, bool isMove, string parentColumnName, BusinessObject newParent, ref bool makeUnique)
		{
            object[] newColumnValues = (object[])mCurrentColumnValues.Clone();

            // make unique fields unique
            foreach (ColumnInfo info in mFactory.UniqueColumnInfos)
            {
                int index = info.mColumnIndex;

                // Within the same job, every unique column would clash with the source, so all of
                // them are reset.
                if (job == this.mJob)
                {
                    newColumnValues[index] = info.DefaultValue;

                    if (info.IsUniqueDescriptor)
                    {
                        makeUnique = true;
                    }
                }
                else
                {
                    // Across jobs, a unique column is reset only if the target already has a
                    // different object holding the same value. The source's own UID does not count
                    // as a clash, which allows moves back into place.
                    if (info.UniqueAppliesToLibrary || !job.IsLibraryJob)
                    {
                        BusinessObject conflictingObject = null;
                        if (info.IsNullAllowed)
                        {
                            // objects which are allowed to be null cause problems during this 
                            // check because GetBusinessObject() relies on the unique constraint
                            ArrayList objects = mFactory.GetBusinessObjects(job, info.mColumnName, newColumnValues[index]);
                            if (objects.Count > 0)
                            {
                                conflictingObject = (BusinessObject)objects[0];
                            }
                        }
                        else
                        {
                            conflictingObject = mFactory.GetBusinessObject(job, info.mColumnName, newColumnValues[index]);
                        }

                        if (conflictingObject != null && conflictingObject.UID != newUid)
                        {
                            newColumnValues[index] = info.DefaultValue;

                            if (info.IsUniqueDescriptor)
                            {
                                makeUnique = true;
                            }
                        }
                    }
                }
            }

            if (job != mJob)
            {
                // Parent keys from the source job mean nothing in the target job. They are blanked
                // here and re-resolved by CloneTo.
                foreach (BusinessObjectRelation parentRelation in mFactory.ParentRelations)
                {
                    string columnName   = parentRelation.ChildColumnName;
                    ColumnInfo info     = mFactory.GetColumnInfo(columnName);
                    int index           = info.mColumnIndex;

                    newColumnValues[index] = Guid.Empty;
                }
            }

			// make non-cloneable sub objects zero
			foreach (ColumnInfo info in mFactory.NonCloneableColumnInfos)
			{
                newColumnValues[info.mColumnIndex] = info.DefaultValue;
			}
			
            // set parent
			if (parentColumnName != null)
			{
                // With no new parent object, the parent column is set to an empty Guid.
                newColumnValues[(int)mFactory.mColumnValueIndices[parentColumnName]] = newParent != null ? newParent.UID : Guid.Empty;	
			}

            // assign new UID
            newColumnValues[mFactory.mKeyColumnIndex] = newUid;

            if (mFactory.HasSecurityFields)
			{
                ColumnInfo lastChangedColumnInfo = mFactory.GetColumnInfo("LastChanged");

                ColumnInfo lastChangedByColumnInfo = mFactory.GetColumnInfo("LastChangedBy");

                if (lastChangedColumnInfo != null)
                {
                    newColumnValues[lastChangedColumnInfo.mColumnIndex] = BusinessObjectFactory.CurrentRequest.Time;
                }
                if (lastChangedByColumnInfo != null)
                {
                    newColumnValues[lastChangedByColumnInfo.mColumnIndex] = BusinessObjectFactory.CurrentBusinessRequest.UserName;
                }
			}

			return newColumnValues;
		}

        protected void SetViewDependentColumnValue(ColumnInfo info)
        {
            if (info.mIsViewDependentValue)
            {
                mCurrentColumnValues[info.mColumnIndex] = this.ConvertViewDependentColumnValue(info, mCurrentColumnValues[info.mColumnIndex]);
            }
        }

        protected object ConvertViewDependentColumnValue(ColumnInfo info, object columnValue)
        {
            // Since we calculate the view dependent values when setting
            // the new measurement type, set the view dep. var to 0, so
            // that any calcs. using the value in the wrong measurement
            // type get an accurate result 
            if (columnValue == null)
            {
                // A null becomes a zero quantity, so later calculations never see a null view
                // dependent value.
                columnValue = this.CreateViewDependentValue(info, 0, ViewDependentValueType.Stored);
            }
            else if (columnValue is double)
            {
                columnValue = this.CreateViewDependentValue(info, (double) columnValue, ViewDependentValueType.Stored);
            }
            else if (columnValue is IViewDependentValue)
            {
                IViewDependentValue viewDependent = (IViewDependentValue) columnValue;

                // to ensure backward compatibility
                columnValue = viewDependent.Clone(this, true);
            }
            else
            {
                // Values of any other type are logged and returned unchanged.
                LogManager.Log(Level.SevereError, 
                    "Argument of unexpected type in {0}.ConvertViewDependentColumnValue(). ColumnName: {1} ColumnValue: {2} [{3}]",
                    this.GetType().FullName,
                    info.mColumnName,
                    columnValue,
                    columnValue.GetType().FullName);
            }
            return columnValue;
        }

        protected virtual void OnCloneOverwrite()
        {
        }

        protected virtual bool IsAllowedToCloneRelation(Job job, BusinessObject existingParent, string columnName)
        {
            return this.mFactory.IsAllowedToCloneRelation(job, this, existingParent, columnName);
        }

        private void CloneExcelLinks(BusinessObject clone)
        {
            ExcelLinkFactory factory = ExcelLinkFactory.GetFactory();
            foreach (ExcelLink excelLink in factory.GetBusinessObjects(this.mJob, ExcelLinkFactory.BoUidFieldName, this.UID))
            {
                // the cell name state is only kept when cloning within the same job
                factory.CreateExcelLink(clone.JobAttachedTo, excelLink.FactoryFullName, excelLink.FieldName, clone.UID, excelLink.IsPushToExcel, excelLink.Prorate, excelLink.ExcelCellName,
                    (clone.mJob == this.mJob ? excelLink.CellNameExists : false), excelLink.ExcelValue, true);
            }
        }

        private void CloneInputControls(BusinessObject clone)
        {
            // Input controls are copied only when the target job has protection enabled.
            if (clone.mJob.IsProtectionEnabled)
            {
                foreach (InputControl inputControl in InputControlFactory.GetFactory().GetBusinessObjects(this.mJob, "BusinessObjectUID", this.UID))
                {
                    if (inputControl.FactoryTableName == this.mFactory.TableName)
                    {
                        InputControlFactory.GetFactory().CreateInputControl(clone.mJob, clone, inputControl.ColumnName);
                    }
                }
            }
        }

		#endregion Clone

        public override string ToString()
        {
            string text = null;
            if (UniqueDescriptor == null)
            {
                text = ReadableName;
            }
            else
            {
                text = String.Format("{0} '{1}'", ReadableName, UniqueDescriptor);
            }
            return text;
        }

        /// <summary>
        /// Converts the unique descriptor of the current object to be unique.  If the
        /// current descriptor already exists in the database, a number will be appended to 
        /// the end of it.
        /// </summary>
        /// <param name="originalDescriptor"></param>
        public void MakeUnique(string originalDescriptor)
        {
            this.MakeUnique(originalDescriptor, false);
        }

        protected virtual void MakeUnique(string originalDescriptor, bool appendNumberToOriginalDescriptor)
        {
            // In the library job, where the descriptor is not unique, the original text is stored
            // without a suffix.
            if (mJob.IsLibraryJob && !mFactory.UniqueDescriptorColumnInfo.UniqueAppliesToLibrary)
            {
                SetColumnValueDirect(mFactory.UniqueDescriptorColumnInfo.mColumnName,
                                     originalDescriptor);
            }
            else
            {
                int suffixNumber = 1;
                StringBuilder uniqueDescriptor = new StringBuilder(originalDescriptor);

                while (true)
                {
                    // On the first pass the bare text is tried before any number is added. When
                    // appendNumberToOriginalDescriptor is set, the first pass adds " (1)" straight
                    // away.
                    if (!appendNumberToOriginalDescriptor)
                    {
                        BusinessObject potentialMatch = this.mFactory.GetPotentialMatch(this,
                            this.mFactory.UniqueDescriptorColumnInfo, uniqueDescriptor.ToString());

                        if (potentialMatch == null || potentialMatch == this)
                        {
                            break;
                        }
                    }

                    // The suffix from the last try is cut back to the original length, so suffixes
                    // replace each other instead of piling up, e.g. "Wall (2)" rather than "Wall
                    // (1) (2)".
                    if (suffixNumber > 1)
                        //Remove the old number, if the code's gone thru at least once
                        uniqueDescriptor.Remove(originalDescriptor.Length,
                                                uniqueDescriptor.Length - originalDescriptor.Length);

                    //Add the new number
                    uniqueDescriptor.AppendFormat(UniqueDescriptorSuffixNumberFormat, suffixNumber++);
                    appendNumberToOriginalDescriptor = false;
                }

                // If the result is longer than the column allows, the text is cut to fit and a
                // plain number is added inside that length. This second pass searches by
                // descriptor only.
                if (uniqueDescriptor.Length > mFactory.UniqueDescriptorColumnInfo.Length)
                {
                    uniqueDescriptor.Remove(mFactory.UniqueDescriptorColumnInfo.Length, uniqueDescriptor.Length -
                                                                                        mFactory.UniqueDescriptorColumnInfo.Length);

                    uniqueDescriptor = new StringBuilder(uniqueDescriptor.ToString().Trim());
                    suffixNumber = 0;

                    while (mFactory.GetBusinessObject(mJob, uniqueDescriptor.ToString()) != null)
                    {
                        // The text is padded to full width, its last digits are overwritten with
                        // the next number, e.g. a 10-wide "Concrete W" becomes "Concrete 1", then
                        // "Concrete 2". Each longer number takes one more character.
                        uniqueDescriptor.Append(' ',
                                                mFactory.UniqueDescriptorColumnInfo.Length - uniqueDescriptor.Length);

                        //find out how many characters the suffix occupies
                        int suffixLength = (++suffixNumber).ToString().Length;

                        //remove the suffix
                        uniqueDescriptor.Remove(uniqueDescriptor.Length - suffixLength, suffixLength);

                        //put it back, one larger
                        uniqueDescriptor.Append(suffixNumber);
                    }
                }

                SetColumnValueDirect(mFactory.UniqueDescriptorColumnInfo.mColumnName,
                                     uniqueDescriptor.ToString(), true);
            }
        }

        protected virtual string UniqueDescriptorSuffixNumberFormat
        {
            get { return " ({0})"; }
        }

        protected virtual string DefaultUniqueDescriptor
        {
            get
            {
                return String.Format("[Enter {0}]",
                                     mFactory.UniqueDescriptorColumnInfo?.InvariantCaption);
            }
        }

        protected virtual bool IsDefaultUniqueDescriptorNumbered
        {
            get { return false; }
        }

        /// <summary>
        /// Fills in a column with a default value.
        /// </summary>
        /// <param name="columnName">Column Name</param>
        protected virtual void PopulateRequiredField(string columnName)
		{
            ColumnInfo colInfo = mFactory.GetColumnInfo(columnName);
            // Only string columns get a placeholder; required columns of other types are left
            // unchanged.
            if (colInfo.mDotNetType != typeof(String))
            {
                return;
            }

            if (colInfo.IsUniqueDescriptor)
            {
                this.MakeUnique(DefaultUniqueDescriptor, IsDefaultUniqueDescriptorNumbered);
            }
            else
            {
                string colValue = String.Format("[Enter {0}]", colInfo.InvariantCaption);
                SetColumnValueDirect(columnName, colValue, true);
            }
		}

        /// <summary>
        /// Compares the objects based on their UIDs.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual int CompareTo(object obj)
        {
            int result = -1;
            if (obj is BusinessObject)
            {
                // Any object that is not a BusinessObject sorts before this one.
                result = this.UID.CompareTo(((BusinessObject)obj).UID);
            }
            return result;
        }

        public virtual bool IsValidated
        {
            get
            {
                return true;
            }
        }

        public ValidationResult ValidateChanges(ValidationResult result)
        {
            // Validation runs only when IsValidated is false, and mIsValidated becomes true again
            // only if there are no errors.
            if (!this.IsValidated)
            {
                Validate(result);

                if (!result.ContainsErrors)
                {
                    mIsValidated = true;
                }
            }

            return result;
        }

        public virtual void Validate(ValidationResult result)
        {
        }

        public virtual void UserHasEdited()
        {
            mIsValidated = false;
        }

        public virtual void UpdateSecurityFields()
        {
            UpdateSecurityFields(BusinessObjectFactory.CurrentBusinessRequest.UserName, BusinessObjectFactory.CurrentRequest.Time);
        }

        public virtual void UpdateSecurityFields(string userName, DateTime time)
        {
            if (this.mFactory.HasSecurityFields)
            {
                this.SetColumnValueDirect("LastChangedBy", userName);
                this.SetColumnValueDirect("LastChanged", time);
            }
        }

        #region Relation Interface
        public virtual BusinessObject Parent
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Gets the closest parent from the list provided.
        /// </summary>
        /// <param name="businessObjects">A list of business objects sorted with the IComparable interface. </param>
        /// <returns></returns>
        public BusinessObject GetFirstParent(ArrayList businessObjects)
        {
            BusinessObject parent = this.Parent;

            while (parent != null)
            {
                // The binary search needs the list sorted by CompareTo, which compares UIDs.
                if (businessObjects.BinarySearch(parent) > -1)
                {
                    break;
                }

                parent = parent.Parent;
            }

            return parent;
        }

        /// <summary>
        /// Returns true if the passed object is a child of this object.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public bool IsParentOf(BusinessObject child)
        {
            bool isParent = false;

            // Objects in different jobs are never parent and child.
            if (this.mJob == child.JobAttachedTo)
            {
                BusinessObject anObject = child.Parent;

                while (anObject != null && !isParent)
                {
                    if (anObject == this)
                    {
                        isParent = true;
                    }
                    else
                    {
                        anObject = anObject.Parent;
                    }
                }
            }

            return isParent;
        }

        public virtual bool IsDependentOn(BusinessObject bo)
        {
            return false;
        }

        /// <summary>
        /// Returns True if this is the owner of the potentialOwner object.
        /// </summary>
        /// <param name="potentialOwner">object to see if this is its owner</param>
        /// <returns>true if this is the owner of the potentialOwner object</returns>
        public virtual bool IsOwner(BusinessObject potentialOwner)
        {
            // Go thru all of the parent relationships of this BO.
            foreach (BusinessObjectRelation parentRelation in this.mFactory.ParentRelations)
            {
                // Get the ColumnInfo of the ChildColumn
                ColumnInfo info = BusinessObjectManager.Instance.GetFactory(
                    parentRelation.ChildTableName).GetColumnInfo(parentRelation.ChildColumnName);

                // Check whether the potentialOwner's UID exists in our ChildColumn.
                if (info.IsOwner && info.IsIncludedInSqlCommands)
                {
                    object cellValue = this.GetColumnValue(info.mColumnIndex);

                    if (potentialOwner.UID.Equals(cellValue))
                    {
                        // Found that the object is an owner.
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Relation Interface

        #region Undelete Info

        /// <summary>
        /// Returns the undelete info for this BO.
        /// </summary>
        /// <returns>UndeleteInfo of the BO</returns>
        public virtual UndeleteInfo GetUndeleteInfo()
		{
			return new UndeleteInfo(this);
		}

		#endregion
		
		#region Object Info

		public BusinessObjectFactory Factory
		{
			get { return mFactory; }
		}

		public virtual string ExtendedTypeIdentifier
		{
			get {  return GetType().Name; }
		}

		#endregion Object Info

        #region Property API

        public bool IsNullColumn(string columnName)
		{
			// Both null and an empty Guid count as a null column.
			if (mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]] != null)
			{
				return (Guid.Empty.Equals(mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]]));
			}

			return true;
		}

        protected internal void AcceptChanges()
		{
            // A deleted record stays deleted. All dirty column bits are cleared either way.
            if (mRecordState != BusinessObjectState.Deleted)
            {
                SetRecordStateInternal(BusinessObjectState.Unchanged);
            }
            mColumnStates = null;
            AcceptChangesEx();
        }

		protected virtual void AcceptChangesEx()
		{
		}
        #endregion Property API

		#region Edit Interface
        public bool IsEditInProgress
        {
            get
            {
                return (mInEditCounter > 0);
            }
        }

        public void BeginEdit()
        {
            // Off the BO thread, BeginEdit and EndEdit do nothing, so the counter counts nesting
            // on the BO thread only.
            if (BusinessObjectFactory.IsBusinessObjectThread)
            {
                mInEditCounter++;
                // Only the outermost BeginEdit and EndEdit run the hooks. Queued updated events
                // are raised once, at the final EndEdit.
                if (mInEditCounter == 1)
                {
                    BeginEditEx();
                }
            }
        }

        public virtual void BeginEditEx()
        {
        }

        public void EndEdit()
        {
            if (BusinessObjectFactory.IsBusinessObjectThread)
            {
                mInEditCounter--;
                if (mInEditCounter == 0)
                {
                    EndEditEx();
                }
            }
        }

        public virtual void EndEditEx()
        {
            this.OnBusinessObjectUpdated();
        }

        /// <summary>
        /// This method is not really useable in our implementation. 
        /// Do not call this method from the BO thread.
        /// </summary>
        public void CancelEdit()
        {
            if (BusinessObjectFactory.IsBusinessObjectThread)
            {
                // CancelEdit cannot roll anything back. It throws on the BO thread to catch misuse
                // and does nothing on other threads.
                throw new Exception("Do not call CancelEdit from the BO thread!!! This method does nothing.");
            }
        }
        #endregion Edit Interface
        
        #region Column Value Setters

        /// <summary>
        /// Only used for setting author for new objects
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="guid"></param>
        public void SetSafeDbGuidDirect(string fieldName, Guid guid)
        {
            SetColumnValueDirect(fieldName, guid);
        }

		protected virtual void PreSetColumnValueDirect(string columnName, object newValue)
		{
		}

        /// <summary>
        /// Sets the column value with the specified data type checking.  This also fires an
        /// updated event if the value has changed.
        /// </summary>
        /// <param name="columnName">Column to change the value on</param>
        /// <param name="newValue">new value to assign.</param>
        public bool SetColumnValueDirect(string columnName, object newValue) 
		{
            return this.SetColumnValueDirect(columnName, newValue, false);
		}

        public bool SetColumnValueDirect(string columnName, object newValue, bool alwaysFireEvent)
		{
            return this.SetColumnValueDirect(columnName, newValue, alwaysFireEvent, true);
        }

        protected bool SetColumnValueDirect(string columnName, object newValue, bool alwaysFireEvent, bool setDirty)
        {
            return this.SetColumnValueDirect(columnName, newValue, alwaysFireEvent, setDirty, false);
        }

        protected bool SetColumnValueDirect(string columnName, object newValue, bool alwaysFireEvent, bool setDirty, bool skipLinkCheck)
        {
            // Column values may only change on the BO thread. Other threads are limited to
            // proposed values.
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                throw BusinessObjectFactory.CreateBOThreadException("Attempt to set column value from non-BO thread", this.mJob, this.mFactory, this);
            }
            ColumnInfo info = mFactory.GetColumnInfo(columnName);
            object oldValue = GetColumnValue(info.mColumnIndex);

            if (!(newValue is IViewDependentValue))
            {
                // Guid columns are not converted, so Convert.ChangeType is never called with a
                // Guid.
                if (info.Type != SqlDbType.UniqueIdentifier && newValue != null && newValue.GetType() != info.mDotNetType)
                {
                    newValue = Convert.ChangeType(newValue, info.mDotNetType);
                }

                // A value equal to the default is replaced by the default instance itself, which
                // keeps later Object.Equals checks consistent.
                if (Object.Equals(newValue, info.DefaultValue))
                {
                    newValue = info.DefaultValue;
                }
                else
                {
                    // Strip the time from date only columns.
                    if (info.Type == SqlDbType.DateTime && info.IsDateOnly)
                    {
                        if (newValue is DateTime && ((DateTime)newValue).TimeOfDay != TimeSpan.Zero)
                        {
                            newValue = ((DateTime)newValue).Date;
                        }
                    }

                    // Trim strings to their max size & ensure that if the column is all caps the string value is all in caps
                    if (info.Type == SqlDbType.NVarChar)
                    {
                        string strValue = newValue as string;
                        if (strValue != null)
                        {
                            if (strValue.Length > info.Length)
                            {
                                // Strings are cut to the column length. The trim uses an empty
                                // character set, so it takes off whitespace only.
                                newValue = strValue.Substring(0, info.Length).TrimEnd(String.Empty.ToCharArray());
                            }

                            if (info.IsAllCaps)
                            {
                                newValue = ((string)newValue).ToUpper();
                            }

                            // An empty string is stored as null, so a non-null column then goes
                            // through the required-value handling below.
                            if (strValue == string.Empty)
                            {
                                newValue = null; // Treat an empty string as a null column.
                            }
                        }
                    }
                }
            }

            // This may replace newValue with the old value, or with a rewrapped view dependent
            // value, when the two differ only by rounding.
            bool modified = this.IsColumnValueDifferent(info, oldValue, ref newValue);
            if (modified)
            {
                // A required column cannot be cleared. The old value is put back with an event
                // forced so the view refreshes, or a placeholder is used if there was no value.
                // The call then returns false.
                if (!info.IsNullAllowed)
                {
                    if (newValue == null || newValue.ToString() == String.Empty)
                    {
                        if (oldValue != null && oldValue.ToString() != String.Empty)
                        {
                            this.SetColumnValueDirect(columnName, oldValue, true);
                        }
                        else
                        {
                            this.PopulateRequiredField(info.mColumnName);
                        }

                        return false;
                    }
                }

                if (info.IsUniqueField || info.IsMulticolumnUniqueField)
                {
                    if (info.UniqueAppliesToLibrary || !mJob.IsLibraryJob)
                    {
                        // Enabled keying for future unique constraint check.
                        if (mFactory.IsBatchDisablingContraints(this.mJob))
                        {
                            mFactory.AddPotentialUniqueConstraintViolator(this, info, newValue);
                        }
                        else
                        {
                            BusinessObject potentialMatch = mFactory.GetPotentialMatch(this, info, newValue);
                            if (potentialMatch != null && this != potentialMatch)
                            {
                                // On a unique clash the old value is put back with an event
                                // forced, so the grid shows the reverted value. The call returns
                                // true even though the new value was rejected.
                                this.SetColumnValueDirect(columnName, oldValue, true);

                                // The error is shown only when user interaction is allowed and the
                                // request is not an undo.
                                if (UIHelper.IsUserInteractionAllowed && !BusinessObjectRequestProcessor.IsCurrentRequestUndoRequest)
                                {
                                    BusinessObjectUniqueException boUniqueException =
                                        new BusinessObjectUniqueException(this, mFactory, 
                                        potentialMatch.GetUniqueConstraintViolatedText(columnName, newValue), null);

                                    ErrorHandler.Instance.ShowError(boUniqueException.Message, boUniqueException.DetailedMessage);
                                }
                                return true;
                            }
                        }
                    }
                }

                PreSetColumnValueDirect(columnName, newValue);
                SetColumnValueCore(info, oldValue, newValue, setDirty);
            }

            // alwaysFireEvent raises the updated event even when the value did not change.
            if (modified || alwaysFireEvent)
            {
                OnBusinessObjectUpdated(columnName, oldValue, newValue, alwaysFireEvent, skipLinkCheck);
            }

            return modified;
        }

        private void SetColumnValueCore(ColumnInfo info, object oldValue, object newValue, 
            bool setDirty)
        {
            // The object must leave the sorted lookups keyed on this column before the value
            // changes, because their keys are computed from the old value.
            if (info.mIsSortRecalculator)
            {
                //removes itself from all lookup lists based on this column right before they recalculate their keys.
                string[] lookupColumns = mFactory.GetSortedLookupColumnNames(info.mColumnName);

                foreach (string compositeColumn in lookupColumns)
                {
                    object lookupValue = GetColumnValue(compositeColumn);
                    mFactory.RemoveFromFastRetrievalCache(compositeColumn, lookupValue, this);
                }
            }

            // These lines of code were moved down a bit as they were
            // causing problems that caused the object not to be
            // removed/cached correctly
            if (info.mIsFastLookup)
            {
                mFactory.RemoveFromFastRetrievalCache(info.mColumnName, oldValue, this);
            }

            // The slot is written between the cache removal and the cache add, so each cache only
            // ever holds the key for the current value.
            mCurrentColumnValues[info.mColumnIndex] = newValue;

            if (info.mIsFastLookup)
            {
                mFactory.CacheForFastRetrieval(info.mColumnName, newValue, this);
            }

            //re-adds itself to all lookup lists based on this column right after they recalculate their keys.
            if (info.mIsSortRecalculator)
            {
                string[] lookupColumns = mFactory.GetSortedLookupColumnNames(info.mColumnName);

                foreach (string compositeColumn in lookupColumns)
                {
                    object lookupValue = GetColumnValue(compositeColumn);
                    mFactory.CacheForFastRetrieval(compositeColumn, lookupValue, this);
                }
            }

            // Columns that are not sent to the database are never marked dirty.
            if (setDirty && info.IsIncludedInSqlCommands)
            {
                SetDirty(info.mColumnIndex);
            }
        }

        /// <summary>
        /// Removes a proposed value for the column once it is no longer referenced.
        /// </summary>
        /// <param name="columnName"></param>
        internal void RemoveProposedValue(string columnName)
        {
            lock (mProposedColumnValuesLockObject)
            {
                if (mProposedColumnValues != null && mProposedColumnValues.ContainsKey(columnName))
                {
                    // Proposed values are reference counted. The value is dropped when the last
                    // holder releases it, and the dictionaries are dropped when empty.
                    int counter = mProposedColumnCounts[columnName];
                    counter--;

                    if (counter == 0)
                    {
                        mProposedColumnValues.Remove(columnName);
                        mProposedColumnCounts.Remove(columnName);
                        if (mProposedColumnValues.Count == 0)
                        {
                            mProposedColumnValues = null;
                            mProposedColumnCounts = null;
                        }
                    }
                    else
                    {
                        mProposedColumnCounts[columnName] = counter;
                    }
                }
            }
        }

        public object GetColumnValueOrProposedValue(string columnName)
		{
            bool isProposedValue;
            return GetColumnValueOrProposedValue(columnName, out isProposedValue);
		}

        public object GetColumnValueOrProposedValue(string columnName, out bool isProposedValue)
		{
			object value = null;

			bool proposedValueExists		= false;
			isProposedValue					= false;

			lock(mProposedColumnValuesLockObject)
			{
				// Proposed values are visible only on non-BO threads. The BO thread always reads
				// committed values.
				if (mProposedColumnValues != null && !BusinessObjectFactory.IsBusinessObjectThread)
				{
					proposedValueExists		= mProposedColumnValues.TryGetValue(columnName, out value);
					isProposedValue			= proposedValueExists;
				}
			}

			if (!proposedValueExists)
			{
				value = GetColumnValue(columnName);   
			}

			return value;
		}

        /// <summary>
        /// Finds objects that match this object that have matching values for 
        /// multicolumn keys.
        /// </summary>
        /// <param name="multiColumnKeyColumnName"></param>
        /// <param name="proposedValue"></param>
        /// <returns></returns>
        internal BusinessObject GetMultiColumnKeyLikeInstance(string multiColumnKeyColumnName, object proposedValue)
        {
            BusinessObject instance = null;

            ColumnInfo[] multiColumnKeyColumns = this.mFactory.GetMultiColumnUniqueFieldColumnInfos();

            foreach (BusinessObject matched in this.mFactory.GetBusinessObjects(this.mJob, multiColumnKeyColumnName, proposedValue))
            {
                if (matched != this)
                {
                    bool isMultiColumnKeys = true;
                    // Skip the first column because we know that it already matches.
                    foreach (ColumnInfo info in multiColumnKeyColumns)
                    {
                        if (info.mColumnName != multiColumnKeyColumnName)
                        {
                            int index = info.mColumnIndex;
                            object thisVal = this.GetColumnValue(index);
                            object matchedVal = matched.GetColumnValue(index);
                            // Text parts of the key are also compared ignoring case. A value that
                            // differs only in case still fails the Object.Equals check, so it
                            // counts as a mismatch.
                            if (!Object.Equals(thisVal, matchedVal) ||
                                info.Type == SqlDbType.NVarChar && String.Compare((string)thisVal, (string)matchedVal, true) != 0)
                            {
                                isMultiColumnKeys = false;
                                break;
                            }
                        }
                    }

                    if (isMultiColumnKeys)
                    {
                        instance = matched;
                        break;
                    }
                }
            }
            return instance;
        }

        public virtual string GetUniqueConstraintViolatedText(string columnName, object newValue)
        {
            return this.GetUniqueConstraintViolatedText(columnName, newValue, true);
        }

        protected string GetUniqueConstraintViolatedText(string columnName, object newValue, bool showMultiColumnKeys)
        {
            ColumnInfo info = mFactory.GetColumnInfo(columnName);

            if (info != null)
            {
                columnName = info.CleanCaption;
            }

            string columnValue = newValue == null ? String.Empty : newValue.ToString();

            // info is read here before its null check below, so an unknown column would throw at
            // this point.
            if (info.Factory != null && newValue is Guid)
            {
                BusinessObject theBo = info.Factory.GetBusinessObject(mJob, (Guid) newValue);

                if (theBo != null)
                {
                    columnValue = theBo.ToString();
                }
            }

            StringBuilder bldr = new StringBuilder();

            if (info == null || !info.IsMulticolumnUniqueField || !showMultiColumnKeys)
            {
                bldr.AppendFormat(UserInterface.UIContent.BusinessObjectErrorUniqueConstraintViolated,
                    this.ReadableName, 
                    columnName, 
                    columnValue);
            }
            else
            {
                StringBuilder bldr2 = new StringBuilder();
                ColumnInfo[] infos = this.mFactory.GetMultiColumnUniqueFieldColumnInfos();

                for (int i = 0; i < infos.Length; i++)
                {
                    // Example for three columns A, B, C: "A, B, and C". For two columns: "A and
                    // B".
                    if (i == infos.Length - 1)
                    {
                        bldr2.AppendFormat("{0} and ", (infos.Length == 2 ? "" : ","));
                    }
                    else if (i > 0)
                    {
                        bldr2.Append(", ");
                    }
                    bldr2.AppendFormat("{0}", infos[i].CleanCaption);
                }

                bldr.AppendFormat(UserInterface.UIContent.BusinessObjectErrorMultiKeyUniqueConstraintViolated,
                    mFactory.HumanReadableName, 
                    bldr2.ToString());
            }
            return bldr.ToString();
        }

        public virtual bool CanUndoColumnChangeRequest(ColumnChangeRequest request, ColumnChangeInfo changeInfo)
        {
            BusinessObject bo = this;
            string columnName = request.GetColumnName(changeInfo);
            ColumnInfo columnInfo = this.mFactory.GetColumnInfo(columnName);

            // When we undo the change, if the value is a unique identifier
            // and it is non-null guid, then we check to see if the base object
            // exists. This is to ensure that we do not set it to a non-existent
            // object when the said object gets deleted.
            if (columnInfo.Type == SqlDbType.UniqueIdentifier)
            {
                // Check if the proposed value is a guid representing a business object
                if (!Guid.Empty.Equals(changeInfo.mProposedValue) &&
                    changeInfo.mProposedValue != null)
                {
                    // The library job is loaded by name, and the undo is allowed only if the
                    // referenced object still exists and is not deleted.
                    Job job = columnInfo.UseLibraryJobInPickRegister ? Job.LoadJob("HDLibrary", true, false) : request.Job;
                    bo = columnInfo.Factory.GetBusinessObject(job, (Guid)changeInfo.mProposedValue);
                }
            }

            return (bo != null && !bo.IsDeleted);
        }

		public virtual bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
            if (mFactory.mUnitOfMeasureColumnInfo != null &&
				columnName == mFactory.UnitOfMeasureColumnName)
			{
				// In the as-entered view modes, the unit of measure column cannot be edited.
				if (BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.English ||
					BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Metric)
				{
					return false;
				}

                // Okay to be empty if undoing.
                if (proposedValue == null || proposedValue == DBNull.Value || Guid.Empty.Equals(proposedValue))
                {
                    return false;
                }

				if(BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Alternate && proposedValue is Guid)
				{
                    Guid umUID = GetColumnGuid(columnName);
                    UnitOfMeasure um = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, umUID);

                    // Nothing is done when the current unit is a unit-type measurement, or when
                    // the proposed unit is of a different measurement type than the current
                    // alternate.
                    if (um != null && um.MeasurementType.IsUnit)
                    {
                        return false;
                    }
                    
                    Guid altUmUID = GetColumnGuid(mFactory.AlternateUnitOfMeasureColumnName);
                    UnitOfMeasure altum = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, altUmUID);
                    UnitOfMeasure altUm = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, (Guid)proposedValue);

                    // If either unit is missing, the measurement type check is skipped.
                    if (altum != null && altUm != null && !Object.Equals(altum.MeasurementTypeUID, altUm.MeasurementTypeUID))
                    {
                        return false;
                    }
                }

			}
			else if (mFactory.mCurrencyColumnInfo != null &&
			         columnName == mFactory.CurrencyColumnName)
			{
                // A job-wide display currency locks record currencies against editing.
                if (!String.IsNullOrEmpty(BusinessObjectFactory.GetDisplayCurrencyName(this.mJob)))
                {
                    return false;
                }

				// Okay to be empty if undoing.
				if (proposedValue == null || proposedValue == DBNull.Value || Guid.Empty.Equals(proposedValue))
				{
					return false;
				}
			}

            if (!mFactory.ValidatePredefinedValue(columnName, inputSource, ref proposedValue, ref validationResult))
            {
                return false;
            }

			// The column is accepted only if both the predefined-value check and the read-only
			// check pass.
			return !IsColumnReadOnly(columnName, inputSource);
        }

        protected void SetColumnValue(String columnName, Object newValue)
        {
            SetColumnValue(columnName, newValue, -1);
        }

        protected void SetColumnValue(string columnName, Object newValue, int index)
        {
            SetColumnValue(columnName, newValue, index, false, true);
        }

        public void SetUnitOfMeasureColumnValue(Guid value)
        {
            if (mFactory.mUnitOfMeasureColumnInfo != null)
            {
                // The batch holds back the updated events from the cascade of dependent value
                // changes until everything is consistent.
                mFactory.BeginBatchOperation(this.mJob);
                SetColumnValue(mFactory.UnitOfMeasureColumnName, ConvertGuid(value), -1, true, false);
                mFactory.EndBatchOperation(this.mJob);
            }
        }

        public void SetCurrencyColumnValue(Guid value)
        {
            if (mFactory.mCurrencyColumnInfo != null)
            {
                mFactory.BeginBatchOperation(this.mJob);
                SetColumnValue(mFactory.CurrencyColumnName, ConvertGuid(value), -1, true, false);
                mFactory.EndBatchOperation(this.mJob);
            }
        }

		public virtual void SetColumnValue(string columnName, Object newValue, int index, bool handleViewColumn, bool requireAsEnteredMode)
		{
			if(IsDeleted)
			{
				return;
			}

			ColumnInfo info = mFactory.GetColumnInfo(columnName);

            if (info != null)
            {
                if (handleViewColumn && (info.IsUnitOfMeasureColumn ||
                                         info.mIsUnitOfMeasureDependentColumn ||
                                         info.IsCurrencyColumn ||
                                         info.mIsCurrencyDependentColumn))
                {
                    // Setting the dependent columns below comes back through this method; the flag
                    // stops that recursion. If an exception is thrown, the flag is not reset.
                    if (!mIsHandlingViewColumn) //ignore recursive triggers
                    {
                        mIsHandlingViewColumn = true;

                        // We need to call set column value first since we are
                        // no longer calling ViewDependentValue.Implicit
                        if (info.mIsUnitOfMeasureDependentColumn || info.mIsCurrencyDependentColumn)
                        {
                            SetColumnValue(columnName, newValue, index);
                        }
                        else if (info.IsUnitOfMeasureColumn)
                        {
                            UnitOfMeasureViewMode viewMode = BusinessObjectFactory.CurrentViewMode;
                            if (viewMode == UnitOfMeasureViewMode.Normal ||
                                viewMode == UnitOfMeasureViewMode.Alternate)
                            {
                                //Track our responses, so the user isn't asked over and over again the same questions
                                // (like when transfering to another package)
                                bool bWasUndo = BusinessObjectFactory.CurrentColumnChangeRequest != null &&
                                                BusinessObjectFactory.CurrentBusinessRequest.UndoOfRequestUID !=
                                                Guid.Empty;
                                // The user's earlier answers are reused, so one transfer asks once
                                // and not for every record.
                                bool bConvert = true.Equals(BusinessObjectFactory.GetUserResponse(ConvertUMDependentValuesResponseCode));
                                object oUMConvFactors = BusinessObjectFactory.GetUserResponse(UMConversionFactorResponseCode);
                                Guid myUid = this.UID;
                                // Secondary units keep their answers under the first linked main
                                // unit's UID, or under an empty Guid if there is none.
                                if (this is SecondaryUnit) //responses need to be associated with main units, not SUs
                                    myUid =
                                        this.GetUnitOfMeasureLinkedObjects().OfType<BusinessObject>().FirstOrDefault()
                                            ?.UID ?? Guid.Empty;
                                double fSavedConvFactor = oUMConvFactors != null && ((Hashtable)oUMConvFactors).Contains(myUid) ? (double)((Hashtable)oUMConvFactors)[myUid] : Double.NaN;
                                
                                // When the user chose not to convert, no undo inversion is
                                // applied.
                                if (!bConvert)
                                    bWasUndo = false;

                                // Typically, this method should only be called which passing
                                // a guid to a UM column, but not always.
                                UnitOfMeasure displayedUmThen = this.DisplayedUnitOfMeasure;
                                bool sufficientResponses;
                                if (viewMode == UnitOfMeasureViewMode.Normal)
                                {
                                    // In the normalized mode the primary unit changes and the
                                    // alternate follows the new primary's default. In Custom mode
                                    // only the alternate unit changes.
                                    SetColumnValue(columnName, newValue);

                                    UnitOfMeasure um = this.UnitOfMeasure;
                                    if (um != null)
                                    {
                                        SetColumnValue(mFactory.AlternateUnitOfMeasureColumnName,
                                                       um.DefaultAlternateUID);
                                    }
                                }
                                else
                                {
                                    SetColumnValue(mFactory.AlternateUnitOfMeasureColumnName,
                                                   newValue);

                                }
                                sufficientResponses = true;
                                // If conversion was declined, or a factor was saved before, the
                                // stored values are scaled. Otherwise the values stay stored and
                                // only the display is refreshed, reported with a factor of 1.
                                if (!bConvert || !double.IsNaN(fSavedConvFactor))
                                {
                                    UnitOfMeasure displayedUmNow = UnitOfMeasureFactory.GetFactory().
                                                            GetUnitOfMeasure(mJob, (Guid)newValue);

                                    fSavedConvFactor = ConvertUnitOfMeasureDependentColumnValues(
                                                        displayedUmThen,
                                                        displayedUmNow,
                                                        fSavedConvFactor,
                                                        bWasUndo);
                                    sufficientResponses = false;
                                }
                                if (sufficientResponses)
                                    RefreshUnitOfMeasureDependentColumns();

                                OnUnitOfMeasureColumnUpdated(sufficientResponses ? 1 : fSavedConvFactor);
                            }
                        }
                        else if (info.IsCurrencyColumn)
                        {
                            // Don't attempt to update view dependent values based on the displayed value if
                            // there is a display currency defined, as such values will be absolutely wrong
                            // to attempt to do so.
                            if (!requireAsEnteredMode || String.IsNullOrEmpty(BusinessObjectFactory.GetDisplayCurrencyName(mJob)))
                            {
                                // Maintain previous implementation if AsEntered mode isn't being used
                                bool sufficientResponses = !requireAsEnteredMode || true.Equals(
                                    BusinessObjectFactory.GetUserResponse(ConvertCurrencyDependentValuesResponseCode));
                                ICurrency currencyThen = (requireAsEnteredMode) ? this.DisplayedCurrency : this.Currency;
                                SetColumnValue(columnName, newValue);

                                double factor = 1;
                                if (!sufficientResponses)
                                {
                                    ICurrency currencyNow = CurrencyFactory.GetFactory().GetCurrency(mJob, (Guid)newValue);
                                    factor = ConvertCurrencyDependentColumnValues(currencyThen, currencyNow);
                                }

                                RefreshCurrencyDependentColumns();
                                OnCurrencyColumnUpdated(sufficientResponses ? 1 : factor);
                            }
                        }

                        mIsHandlingViewColumn = false;
                    }
                }
                else
                {
                    if (index >= 0)
                    {
                        info.SetPropertyOnBusinessObject(this, newValue, index);
                    }
                    else
                    {
                        info.SetPropertyOnBusinessObject(this, newValue);
                    }
                }
            }
            else
            {
                throw new BusinessObjectException(this, null, 
                    String.Format("Column '{0}' does not exist", columnName));
            }
		}

        protected virtual void OnUnitOfMeasureColumnUpdated(double factor)
        {
            if (this.UnitOfMeasureColumnUpdated != null)
            {
                this.UnitOfMeasureColumnUpdated(this, new ViewColumnUpdatedEventArgs(factor));
            }
        }

        protected virtual void OnCurrencyColumnUpdated(double factor)
        {
            if (this.CurrencyColumnUpdated != null)
            {
                this.CurrencyColumnUpdated(this, new ViewColumnUpdatedEventArgs(factor));
            }
        }

        public double ConvertUnitOfMeasureDependentColumnValues(
            UnitOfMeasure oldUm, UnitOfMeasure newUm, double factor, bool isUndo)
        {
            // On undo, the earlier factor is inverted, e.g. a saved 0.5 becomes 2.
            if (isUndo && !Double.IsNaN(factor))//Undoing.  Inverse of the factor propagated before.
                factor = 1 / factor;
            if (oldUm != null && newUm != null)
            {
                // The factor is the ratio of the unit factors, times any saved factor. For
                // example, old factor 1 and new factor 0.3048 give 0.3048. A NaN factor stays NaN
                // when either unit is missing.
                if (Double.IsNaN(factor))
                    factor = newUm.Factor / oldUm.Factor;
                else
                    factor = (newUm.Factor / oldUm.Factor) * factor;
            }

            ConvertUnitOfMeasureDependentColumnValues(this, factor);
            return factor;
        }

        protected internal virtual void ConvertUnitOfMeasureDependentColumnValues(BusinessObject umProvider, double factor)
        {
            using (new BatchHelper(this.mJob, mFactory))
            {
                this.PrepareCachedValues();

                // Only columns whose unit comes from umProvider are scaled, so linked objects that
                // use another provider are left alone.
                foreach (ColumnInfo info in this.mFactory.ColumnInfos)
                {
                    if (info.mIsUnitOfMeasureDependentColumn &&
                        Object.Equals(
                            this.GetUnitOfMeasureProvider(info.mColumnName), umProvider))
                    {
                        int index = (int)this.mFactory.mColumnValueIndices[info.mColumnName];

                        object value = mCurrentColumnValues[index];

                        if (info.mIsViewDependentValue)
                        {
                            value = ((IViewDependentValue)value).Clone();
							
							// The NaN check is only needed if we have a view dependent
							// value since ApplyFactor() does not update the value
							// when its usage depends on whether the value is specified or not.
							if (!Double.IsNaN(factor))
							{
								((IViewDependentValue)value).ApplyFactor(factor, false);
							}
                            this.SetColumnValueDirect(info.mColumnName, value);
                        }
                        else if (!Double.IsNaN(factor))
                        {
                            // Totals are multiplied and per-unit rates are divided. With a factor
                            // of 2, a quantity of 10 becomes 20 and a rate of 10 becomes 5.
                            if (!this.IsUnitValue(info))
                            {
                                value = (double)value * factor;
                            }
                            else
                            {
                                value = (double)value / factor;
                            }

                            this.SetColumnValueDirect(info.mColumnName, value);
                        }
                    }
                }

                this.CacheValues();

                ArrayList barr = this.GetUnitOfMeasureLinkedObjects();
                if (barr != null)
                {
                    // The linked objects are converted with the same provider and factor, inside
                    // one batch spanning their factories.
                    using (new BatchHelper(this.mJob, barr.OfType<BusinessObject>().Select(bo => bo.Factory).Distinct().ToArray()))
                    {
                        foreach (BusinessObject bo in barr)
                        {
                            bo.ConvertUnitOfMeasureDependentColumnValues(umProvider, factor);
                        }
                    }
                }
            }
        }

        protected void RefreshUnitOfMeasureDependentColumns()
        {
            List<BusinessObjectFactory> factoriesInBatch = null;
            RefreshUnitOfMeasureDependentColumnsRecursive(ref factoriesInBatch);

            if (factoriesInBatch != null)
            {
                // end the batch in reverse order.
                factoriesInBatch.Reverse();
                foreach (BusinessObjectFactory factory in factoriesInBatch)
                {
                    factory.EndBatchOperation(this.mJob);
                }
            }
        }

        private void RefreshUnitOfMeasureDependentColumnsRecursive(ref List<BusinessObjectFactory> factoriesInBatch)
        {
            if (factoriesInBatch == null)
            {
                factoriesInBatch = new List<BusinessObjectFactory>();
            }

            // Each factory's batch is begun only once for the whole walk, however many objects
            // share it.
            if (!factoriesInBatch.Contains(this.mFactory))
            {
                factoriesInBatch.Add(this.mFactory);
                this.mFactory.BeginBatchOperation(this.mJob);
            }

            foreach (ColumnInfo info in this.mFactory.UnitOfMeasureDependentColumnInfos)
            {
                object currentValue = this.GetPropertyValue(info);
                // Passing the same value as old and new, with the event forced, makes views redraw
                // without changing any data.
                this.OnBusinessObjectUpdated(info.mColumnName, currentValue, currentValue, true);
            }

            ArrayList barr = this.GetUnitOfMeasureLinkedObjects();
            if (barr != null)
            {
                foreach (BusinessObject bo in barr)
                {
                    bo.RefreshUnitOfMeasureDependentColumnsRecursive(ref factoriesInBatch);
                }
            }
        }

        protected internal void RefreshCurrencyDependentColumns()
        {
            List<BusinessObjectFactory> factoriesInBatch = null;

            RefreshCurrencyDependentColumnsRecursive(ref factoriesInBatch);

            if (factoriesInBatch != null && factoriesInBatch.Any())
            {
                // end the batch in reverse order.
                factoriesInBatch.Reverse();
                foreach( BusinessObjectFactory factory in factoriesInBatch)
                {
                    factory.EndBatchOperation( mJob );
                }
            }
        }

        private void RefreshCurrencyDependentColumnsRecursive(ref List<BusinessObjectFactory> factoriesInBatch )
        {
            if (factoriesInBatch == null)
            {
                factoriesInBatch = new List<BusinessObjectFactory>();
            }

            if (!factoriesInBatch.Contains(this.mFactory))
            {
                factoriesInBatch.Add(this.mFactory);
                this.mFactory.BeginBatchOperation(this.mJob);
            }

            foreach (ColumnInfo info in this.GetCurrencyDependentColumnsToRefresh())
            {
                object currentValue = this.GetPropertyValue(info);
                this.OnBusinessObjectUpdated(info.mColumnName, currentValue, currentValue, true);
            }

            ArrayList barr = this.GetCurrencyLinkedObjects();
            if (barr != null)
            {
                foreach (BusinessObject bo in barr)
                {
                    bo.RefreshCurrencyDependentColumnsRecursive(ref factoriesInBatch);
                }
            }
        }

        protected virtual List<ColumnInfo> GetCurrencyDependentColumnsToRefresh()
        {
            List<ColumnInfo> allCurrencyDependentColumnInfos = new List<ColumnInfo>();

            if (this.mFactory.CurrencyColumnInfo != null)
            {
                allCurrencyDependentColumnInfos.Add(this.mFactory.CurrencyColumnInfo);
            }
            
            allCurrencyDependentColumnInfos.AddRange(this.mFactory.CurrencyDependentColumnInfos);

            return allCurrencyDependentColumnInfos;
        }

        protected virtual ArrayList GetUnitOfMeasureLinkedObjects()
        {
            return null;
        }

        protected double ConvertCurrencyDependentColumnValues(ICurrency oldCurrency, ICurrency newCurrency)
        {
            double conversionFactor = 1.0;

            if (oldCurrency != null && newCurrency != null)
            {
                // The factor is the new rate over the old rate. For example, rates 1.0 and 1.25
                // give 1.25. If either currency is missing, the factor is 1 and nothing is
                // converted.
                conversionFactor = newCurrency.ConversionRate / oldCurrency.ConversionRate;

                this.ConvertCurrencyDependentColumnValues(this, conversionFactor);
            }

            return conversionFactor;
        }

        protected internal virtual void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
        {
            using (new BatchHelper(this.mJob, mFactory))     //function can be recursively called so pass in which bos we tell bo factory are changing
            {
                this.PrepareCachedValues();

                foreach (ColumnInfo info in this.mFactory.ColumnInfos)
                {
                    if (this.IsConvertCurrencyValueRequired(info, currencyProvider))
                    {
                        int index = (int)this.mFactory.mColumnValueIndices[info.mColumnName];
                        object value = mCurrentColumnValues[index];
                        
                        if (info.mIsViewDependentValue)
                        {
                            value = ((IViewDependentValue)value).Clone();
                            if (!double.IsNaN(factor))
                            {
                                ((IViewDependentValue)value).ApplyFactor(factor, true);
                            }
                            this.SetColumnValueDirect(info.mColumnName, value);
                        }
                        else if (!double.IsNaN(factor))
                        {
                            value = (double)value * factor;
                            SetColumnValueDirect(info.mColumnName, value);
                        }
                    }
                }

                this.PostConvertCurrencyDependentColumnValues(currencyProvider);

                this.CacheValues();

                ArrayList barr = this.GetCurrencyLinkedObjects();
                if (barr != null)
                {
                    using (new BatchHelper(this.mJob, barr.OfType<BusinessObject>().Select(bo => bo.Factory).Distinct().ToArray()))    
                    {
                        foreach (BusinessObject bo in barr)
                        {
                            bo.ConvertCurrencyDependentColumnValues(currencyProvider, factor);
                        }
                    }
                }
            }
        }

        protected virtual void PostConvertCurrencyDependentColumnValues(BusinessObject currencyProvider)
        {
        }

        protected virtual bool IsConvertCurrencyValueRequired(ColumnInfo info, BusinessObject currencyProvider)
        {
            return  info.CanWrite &&
                info.mIsCurrencyDependentColumn && 
                this.IsCorrectCurrencyProvider(info, currencyProvider) && 
                (this.mJob.DefaultCurrencyInfo != null || this.IsConvertCurrencyValueRequiredInternal(info, currencyProvider));
        }

        protected virtual bool IsCorrectCurrencyProvider(ColumnInfo info, BusinessObject currencyProvider)
        {
            return Object.Equals(this.GetCurrencyProvider(info.mColumnName), currencyProvider);
        }

        protected virtual bool IsConvertCurrencyValueRequiredInternal(ColumnInfo info, BusinessObject currencyProvider)
        {
            return true;
        }



        protected virtual ArrayList GetCurrencyLinkedObjects()
        {
            return null;
        }

        public virtual bool IsUnitOfMeasureUIDEnabled
        {
            get
            {
                UnitOfMeasureViewMode viewMode = BusinessObjectFactory.CurrentViewMode;

                return (viewMode == UnitOfMeasureViewMode.Normal
                        || viewMode == UnitOfMeasureViewMode.Alternate);
            }
        }

        public virtual bool IsCurrencyUIDEnabled
        {
            get
            {
                return String.IsNullOrEmpty(BusinessObjectFactory.GetDisplayCurrencyName(mJob));
            }
        }
        #endregion Column Value Setters

        #region Column Value Getters

        public virtual DisplayStyle GetDisplayStyle(string columnName)
        {
            DisplayStyle displayStyle = DisplayStyle.Normal;
            ColumnInfo colInfo = mFactory.GetColumnInfo(columnName);
            if (colInfo == null)
            {
                System.ComponentModel.PropertyDescriptor property = mFactory.PropertyDescriptors[columnName];
                if (property != null && property.IsReadOnly)
                {
                    displayStyle |= DisplayStyle.ReadOnly;
                }
            }
            else
            {
                if (colInfo.IsFloat)
                {
                    object columnValue = GetDisplayColumnValue(columnName);
                    // Values within ZeroEpsilon of zero are not styled as negative.
                    if (columnValue is double && ((double)columnValue) < 0 && !IsZero((double)columnValue))
                    {
                        displayStyle |= DisplayStyle.Negative;
                    }
                }
                if (IsColumnReadOnly(columnName, InputSource.Normal))
                {
                    displayStyle |= DisplayStyle.ReadOnly;
                }

                if (InputController.Instance.IsInputLockedIgnoringJobLock(this, columnName))
                {
                    displayStyle |= DisplayStyle.Protected;
                }

                if (colInfo.IsExcelLinkingAllowed)
                {
                    ExcelLink excelLink = ExcelLinkFactory.GetFactory().GetExcelLink(this.mJob, this.UID, columnName);
                    if (excelLink != null)
                    {
                        if (excelLink.IsPushToExcel)
                        {
                            displayStyle |= DisplayStyle.ExcelLinkedPush;
                        }
                        else
                        {
                            displayStyle |= DisplayStyle.ExcelLinked;
                        }

                        if (!excelLink.CellNameExists)
                        {
                            displayStyle |= DisplayStyle.ExcelLinkBroken;
                        }
                    }
                }

                if (colInfo.IsHyperlinkingAllowed)
                {
                    object linkText = GetDisplayColumnValue(columnName);
                    string urlString = linkText == null ? null : linkText.ToString();

                    if (mFactory.IsValidHyperlink(colInfo, urlString))
                    {
                        displayStyle |= DisplayStyle.HyperLinked;
                    }
                }

                if (JobAttachedTo.IsSnapshot)
                {
                    displayStyle |= DisplayStyle.Snapshot;
                }
            }

            return displayStyle;
        }

        /// <summary>
        /// Checks if the column is valid
        /// </summary>
        /// <param name="columnName">name of column to check</param>
        /// <returns>True/False</returns>
        public bool HasColumnValue(string columnName)
        {
            return mFactory.ColumnExists(columnName);
        }


        /// <summary>
        /// Gets the value of the column with the specified index
        /// </summary>
        /// <param name="columnIndex">Column index of the value to retrieve</param>
        /// <returns>The value of the specified column</returns>
        public object GetColumnValue(int columnIndex)
        {
            return mCurrentColumnValues[columnIndex];
        }

        /// <summary>
        /// Gets the value of the column with the specified name
        /// </summary>
        /// <param name="columnName">Column Name of the value to retrieve</param>
        /// <returns>The value of the specified column</returns>
        public object GetColumnValue(string columnName)
        {
            return mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        /// <summary>
        /// This helps us determine whether the call to GetDisplayColumnValue was in response
        /// to a filter being applied to a data grid. We sometimes want GetDisplayColumnValue to behave
        /// differently in this case.
        /// </summary>
        private bool mIsGuiThreadSeekingFilterValue = false;

        private bool mIsBoThreadSeekingFilterValue = false;

        /// <summary>
        /// This should be the value sent to a filtering mechanism from a pop-up filter list.
        /// This exists so that DateTimes are not converted to local time when
        /// they are sent to the filter, without the side effects of GetDisplayColumnValue
        /// which do not pertain to the job filter.
        /// </summary>
        /// <param name="columnName">The column to seek</param>
        /// <returns>The value that corresponds to that column</returns>
        public object GetFilterableColumnValue(string columnName)
        {
            bool isCalledFromBoThread = BusinessObjectFactory.IsBusinessObjectThread;

            // Set flag so that it can be handled correctly one level lower in the stack
            if (isCalledFromBoThread)
            {
                mIsBoThreadSeekingFilterValue = true;
            }
            else
            {
                mIsGuiThreadSeekingFilterValue = true;
            }

            try
            {
                return this.GetDisplayColumnValue(columnName);
            }
            finally
            {
                if (isCalledFromBoThread)
                {
                    mIsBoThreadSeekingFilterValue = false;
                }
                else
                {
                    mIsGuiThreadSeekingFilterValue = false;
                }
            }
        }

        public virtual string GetFilterableColumnString(string columnName)
        {
            return Convert.ToString(GetFilterableColumnValue(columnName));
        }

        /// <summary>
        /// Indicates whether a call to GetDisplayColumnValue is in response a request by a
        /// filtering functionality (such as in a pop-up filter list in a data grid header).
        /// </summary>
        protected bool IsSeekingFilterValue
        {
            get
            {
                if (BusinessObjectFactory.IsBusinessObjectThread)
                {
                    return mIsBoThreadSeekingFilterValue;
                }

                return mIsGuiThreadSeekingFilterValue;
            }
        }

        /// <summary>
        /// The view context set from the GUI thread. Returns null on the BO thread.
        /// </summary>
        public IViewContext ViewContext
        {
            get { return BusinessObjectFactory.IsBusinessObjectThread ? null : mGuiViewContext; }
            set
            {
                if (!BusinessObjectFactory.IsBusinessObjectThread)
                {
                    mGuiViewContext = value;
                }
            }
        }

        public string GetColumnValueText(String columnName)
        {
            return GetColumnValueText(columnName, true, true);
        }
        
        public string GetColumnValueText(String columnName, bool formatNumbers, bool useCurrencyFormat)
        {
            ColumnInfo info = null;

            Object columnValue = GetDisplayColumnValue(columnName);

            //display the lookup descriptor instead of the UID for foreign master data columns.
            info = mFactory.GetColumnInfo(columnName);
            if (info != null && info.Factory != null && columnValue is Guid)
            {
                Guid otherUid = (Guid)columnValue;
                columnValue = null;

                Job job = info.UseLibraryJobInPickRegister ? JobFactory.GetFactory().GetJob("HDLibrary") : JobAttachedTo;

                if (job != null)
                {
                    // A job that is not loaded may be loaded only off the BO thread; loading it on
                    // the BO thread could deadlock.
                    if (job.IsLoaded || (!BusinessObjectRequestProcessor.IsBusinessObjectThread && job.Load() != null))
                    {
                        BusinessObject master = info.Factory.GetBusinessObject(job, otherUid);
                        if (master != null)
                        {
                            columnValue = master.GetDisplayColumnValue(info.LookupDisplayMember);
                        }
                    }
                }
            }

            String displayValue = null;
            if (columnValue != null)
            {
                if (info != null && info.IsDateOnly && columnValue is DateTime)
                {
                    displayValue = ((DateTime)columnValue).ToString("d");
                }
                else if (info != null && info.IsTimeOnly && columnValue is DateTime)
                {
                    displayValue = ((DateTime)columnValue).ToString("t");
                }
                else if (info != null && info.IsFormatable)
                {
                    string formatString = null;
                    IFormatProvider provider = null;

                    if (formatNumbers)
                    {
                        DecimalPrecision decimalPrecision = this.GetDecimalPrecision(info);
                        FieldFormat fieldFormat = this.GetFieldFormat(info);
                        ICurrency displayedCurrency = this.GetDisplayedCurrency(info.mColumnName);

                        if (!useCurrencyFormat && formatNumbers && fieldFormat == FieldFormat.Currency)
                        {
                            fieldFormat = FieldFormat.Number;
                            displayedCurrency = null;
                        }

                        formatString = DecimalPrecisionController.GetFormatString(decimalPrecision,
                            fieldFormat, displayedCurrency, out provider);
                    }

                    if (info.mIsViewDependentValue && columnValue is Quantity)
                    {
                        displayValue = ((Quantity)columnValue).ToString(formatString, provider);
                    }
                    else if (columnValue is Double)
                    {
                        displayValue = ((Double)columnValue).ToString(formatString, provider);
                    }
                    else
                    {
                        displayValue = columnValue.ToString();
                    }
                }
                else if (info != null && info.UseRichTextEditor)
                {
                    displayValue = ConvertRichTextToPlainText(columnValue.ToString());
                }
                else
                {
                    displayValue = columnValue.ToString();
                }
            }

            return displayValue;
        }

        private static string ConvertRichTextToPlainText(string rtfText)
        {
            string plainText = rtfText;

            if (!string.IsNullOrEmpty(rtfText))
            {
                try
                {
                    using (var textConverter = new DevExpress.XtraRichEdit.RichEditDocumentServer())
                    {
                        // If the loaded attachment is invalid, keep the rtfText as is, to avoid overwriting the attachment
                        var isInvalid = false;
                        // Invalid RTF keeps the raw text, so a bad attachment is shown as it is
                        // and not overwritten.
                        textConverter.InvalidFormatException += (sender, e) => { isInvalid = true; };

                        textConverter.RtfText = rtfText;

                        if (!isInvalid)
                        {
                            plainText = textConverter.Text;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Conversion errors are logged only, and the raw text is returned.
                    LogManager.Log(Level.Information, ex);
                }
            }

            return plainText;
        }

        public virtual string MapColumnNameForPaste(string columnName)
        {
            return columnName;
        }
        
        public object GetDisplayColumnValue(string columnName)
		{
			if (IsDisposed)
			{
				// the factory is null if we are disposed
				return null;
			}
			return GetDisplayColumnValue(mFactory.GetColumnInfo(columnName), columnName);
		}

        /// <summary>
        /// This method is used to access the columns that come with each object.
        /// </summary>
        /// <returns>The value of the specified column</returns>
        public object GetDisplayColumnValue(ColumnInfo info, string columnName)
        {
            if (this.IsDisposed)
            {
                // the factory is null if we are disposed
                return null;
            }

            if (info == null || info.IsCustomColumn)
            {
                PropertyDescriptor columnDescriptor = this.mFactory.PropertyDescriptors.Find(columnName, true);

                if (columnDescriptor != null)
                {
                    return columnDescriptor.GetValue(this);
                }
                else
                {
                    this.LogGetDisplayColumnValueProblem(columnName, info);
                    return null;
                }
            }
            else
            {
                return GetDisplayColumnValueEx(info, columnName);
            }
        }

        /// <summary>
        /// Gets the display column value ex.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        protected virtual object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            if (this.IsDisposed)
            {
                // the factory is null if we are disposed
                return null;
            }

            Object proposedValue = null;

            bool proposedValueExists = false;

            lock (mProposedColumnValuesLockObject)
            {
                // Off the BO thread, a pending proposed value is shown in place of the committed
                // one, and the display-column redirect is skipped.
                if (mProposedColumnValues != null && !BusinessObjectFactory.IsBusinessObjectThread)
                {
                    proposedValueExists = mProposedColumnValues.TryGetValue(columnName, out proposedValue);
                }
            }

            if (!proposedValueExists)
            {
                //this will handle converting UID into reference ex. 'Custom System<GUID>' --> 'Custom System'
                if (info.mDisplayColumnName != null)
                {
                    columnName = info.mDisplayColumnName;
                    info = mFactory.GetColumnInfo(columnName);

                    if (info == null)
                    {
                        this.LogGetDisplayColumnValueProblem(columnName, info);
                        return null;
                    }
                }

                if (info.mIsDatabaseColumn)
                {
                    if (this.mCurrentColumnValues == null)
                    {
                        this.LogGetDisplayColumnValueProblem(info.mColumnName, info);
                        return null;
                    }

                    // Get info from this BO.
                    proposedValue = mCurrentColumnValues[info.mColumnIndex];
                }
                else
                {
                    proposedValue = GetPropertyValue(info);
                }
            }

            SqlDbType columnType = info.mSqlType;
            // Return null if empty
            if (columnType == SqlDbType.DateTime && proposedValue != null)
            {
                if (DataAccessManager.EmptyDateTime.Equals(proposedValue))
                {
                    proposedValue = null;
                }
                else
                {
                    // Convert stored date times to local time unless we are pulling values to filter on
                    if (!info.IsDateOnly && !this.IsSeekingFilterValue)
                    {
                        proposedValue = ((DateTime)proposedValue).ToLocalTime();
                    }
                }
            }
            else
            {
                if (info.mIsLocalized)
                {
                    if (proposedValue is string || proposedValue == null)
                    {
                        // Localized text is looked up only off the BO thread.
                        if (!BusinessObjectRequestProcessor.IsBusinessObjectThread)
                        {
                            // Try overriding the display value using the localization string, if present
                            string defaultValue = proposedValue as string;
                            string localizedValue = mFactory.MapLocalizedValue(columnName, defaultValue, false);

                            if (localizedValue != null)
                            {
                                proposedValue = localizedValue;
                            }
                        }
                    }
                }

                if (columnType == SqlDbType.UniqueIdentifier && Guid.Empty.Equals(proposedValue))
                {
                    proposedValue = null;
                }
            }

            // Unit and currency columns show the effective displayed UID, except when a proposed
            // value is pending.
            if (info.mIsUnitOfMeasureColumn && !proposedValueExists)
            {
                proposedValue = this.DisplayedUnitOfMeasureUID;
            }
            else if (info.mIsCurrencyColumn && !proposedValueExists)
            {
                proposedValue = this.DisplayedCurrencyUID;
            }
            else if (info.IsViewDependentColumn)
            {
                if (proposedValue is IViewDependentValue)
                {
                    IViewDependentValue viewDep = (IViewDependentValue)proposedValue;
                    proposedValue = viewDep.DisplayValue;
                }

                // Note: If there is a display currency defined and the user is not using the As Entered view mode,
                // the display value becomes useless, but we still want to show it so that the user has a feel for
                // how the worksheet is being affected by things like the exchange rates, even though the values will
                // also be incorrect.
                if (info.mIsCurrencyDependentColumn && proposedValue is double)
                {
                    ICurrency currency = this.GetDisplayedCurrency(info.mColumnName);

                    proposedValue = CurrencyValue.GetDisplayValue((double)proposedValue, currency);
                }
            }
            return proposedValue;
        }//GetDisplayColumnValueEx

        public virtual object GetPropertyValue(ColumnInfo info)
        {
            if (info.mIndex > -1)
            {
                return info.GetPropertyFromBusinessObject(this, info.mIndex);
            }
            return info.GetPropertyFromBusinessObject(this);
        }

        public virtual object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed)
        {
            return GetPropertyValue(info);
        }

        private void LogGetDisplayColumnValueProblem( String columnName, ColumnInfo info )
        {
            try
            {
                if (mFactory == null)
                {
                    string boText = string.Empty;
                    try
                    {
                        boText = this.ToString();
                    }
                    catch { }

                    LogManager.Log(Level.SevereError,
                        string.Format("Error in BusinessObject.GetDisplayColumnValueEx('{0}') --> [Class: '{1}'] [Object: '{2}'] <-- Disposed!!!", columnName, GetType().FullName, boText));
                }
                else
                {
                    LogManager.Log(Level.SevereError,
                        string.Format("Error in BusinessObject.GetDisplayColumnValueEx('{0}') --> [Class: '{1}'] [Object: '{2}'] [Factory: '{3}'] [IsBusinessObjectThread: {4}] [info == null: {5}] [mCurrentColumnValues == null: {6}] [mFactory.mColumnValueIndices.Contains(columnName): {7}]\r\n{8}",
                          columnName, GetType().FullName, this, mFactory.GetType().FullName, BusinessObjectFactory.IsBusinessObjectThread, info == null, mCurrentColumnValues == null, mFactory.mColumnValueIndices.Contains(columnName),
                          Environment.StackTrace));
                }
            }
            catch( Exception e )
            {
                LogManager.Log( Level.SevereError, String.Format(
                    "Exception caught in LogGetDisplayColumnValueProblem('{0}', '{1}')\n{2}", columnName, info, e) );
            }
        }

        /// <summary>
        /// Gets the the text of the foreign key's column's value.
        /// </summary>
        /// <param name="columnName">column with numerical type (guid, int, etc.)</param>
        /// <returns>foreign key's text column value.  Null if it has no key.</returns>
        public object GetHumanReadableForeignKeyColumnValue(string columnName)
        {
            object columnValue = null;

            ColumnInfo info = this.mFactory.GetColumnInfo(columnName);
            if (info.Factory != null)
            {
                object linkedID = this.GetDisplayColumnValue(columnName);
                if (linkedID != null)
                {
                    Job job = info.UseLibraryJobInPickRegister ? JobFactory.LibraryJob : this.mJob;

                    if (job != null)
                    {
                        if (job.IsLoaded || job.IsLoading)
                        {
                            try
                            {
                                // Only GUID keys are looked up; other keys are returned as they are.
                                if (linkedID is Guid)
                                {
                                    BusinessObject foreignData = info.Factory.GetBusinessObject(job, (Guid)linkedID);
                                    if (foreignData != null)
                                        columnValue = foreignData.GetDisplayColumnValue(info.LookupDisplayMember);
                                }
                                else
                                {
                                    columnValue = linkedID;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            return columnValue;
        }

        /// <summary>
        /// Returns the conversion factor between two units of measure.
        /// This is used when converting from stored unit of measure values into display unit of measure values.
        /// </summary>
        /// <param name="storedUM"></param>
        /// <param name="displayedUM"></param>
        /// <returns></returns>
        public double GetConversionFactor(UnitOfMeasure storedUM, UnitOfMeasure displayedUM)
        {
            double conversionFactor = 1.0;

            if (storedUM != null && displayedUM != null &&
                !Object.Equals(storedUM, displayedUM) &&
                Object.Equals(storedUM.MeasurementType, displayedUM.MeasurementType))
            {
                // The factor is the stored factor over the displayed factor, e.g. 1 / 0.3048 ≈
                // 3.28. Different measurement types, or a zero factor, give 1.
                conversionFactor = storedUM.Factor == 0 || displayedUM.Factor == 0 ? 1 : storedUM.Factor / displayedUM.Factor;
            }

            return conversionFactor;
        }

        public virtual bool IsOkToAskWhenChangingUnitOfMeasure
        {
            get { return true; }
        }

        public virtual bool IsOkToAskWhenChangingCurrency
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the unit of measure based on UnitOfMeasureUID from cache.
        /// If it doesn't exist there, then it is retrieved from the database
        /// and then cached.  You can set this property to update the 
        /// UnitOfMeasureUID.  You can use this property when a Unit of Measure
        /// column is a direct descendent which is not SecondaryUnitOfMeasuredBusinessObject.
        /// </summary>
        public virtual UnitOfMeasure UnitOfMeasure
        {
            get
            {
                return UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, this.UnitOfMeasureUID);
            }

            set
            {
                if (value == null)
                {
                    this.UnitOfMeasureUID = Guid.Empty;
                }
                else
                {
                    this.UnitOfMeasureUID = value.UID;
                }
            }
        }

        /// <summary>
        /// Returns the alternate unit of measure based on AlternateUnitOfMeasureUID from cache.
        /// If it doesn't exist there, then it is retrieved from the database
        /// and then cached.  You can set this property to update the 
        /// AlternateUnitOfMeasureUID.  You can use this property when a Unit of Measure
        /// column is a direct descendent which is not SecondaryUnitOfMeasuredBusinessObject.
        /// </summary>
        public virtual UnitOfMeasure AlternateUnitOfMeasure
        {
            get
            {
                return UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, this.AlternateUnitOfMeasureUID);
            }

            set
            {
                if (value == null)
                {
                    this.AlternateUnitOfMeasureUID = Guid.Empty;
                }
                else
                {
                    this.AlternateUnitOfMeasureUID = value.UID;
                }
            }
        }

        /// <summary>
        /// Returns the Unit of Measure in the View Mode.
        /// </summary>
        public UnitOfMeasure DisplayedUnitOfMeasure
        {
            get
            {
                if (this.DisplayedUnitOfMeasureUID.Equals(Guid.Empty))
                {
                    return null;
                }   
                else
                {
                    return UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, this.DisplayedUnitOfMeasureUID);
                }
            }
        }

        public virtual Guid UnitOfMeasureUID
        {
            get
            {
                if (mFactory.mUnitOfMeasureColumnInfo != null)
                {
                    return GetColumnGuid(mFactory.UnitOfMeasureColumnName);
                }
                else
                {
                    BusinessObject umProvider = this.DefaultUnitOfMeasureProvider;

                    if (umProvider != this)
                    {
                        return umProvider.UnitOfMeasureUID;
                    }
                    else
                    {
                        return Guid.Empty;
                    }
                }
            }

            set
            {
            }
        }

        public virtual Guid GetAlternateUnitOfMeasureUID(string unitOfMeasureColumnName)
        {
            return this.AlternateUnitOfMeasureUID;
        }

        public virtual Guid AlternateUnitOfMeasureUID
        {
            get
            {
                if (mFactory.mUnitOfMeasureColumnInfo != null)
                {
                    return GetColumnGuid(mFactory.AlternateUnitOfMeasureColumnName);
                }
                else
                {
                    BusinessObject umProvider = this.DefaultUnitOfMeasureProvider;

                    if (umProvider != this)
                    {
                        return umProvider.AlternateUnitOfMeasureUID;
                    }
                    else
                    {
                        return Guid.Empty;
                    }
                }
            }

            set
            {
            }
        }

        public Guid StoredUnitOfMeasureUID
        {
            get
            {
                return this.UnitOfMeasure?.BaseUnitOfMeasure?.UID ?? Guid.Empty;
            }
        }

        public Guid DisplayedUnitOfMeasureUID
        {
            get
            {
                Guid umUid = Guid.Empty;

                if (this.mFactory.mUnitOfMeasureColumnInfo != null)
                {
                    UnitOfMeasure um = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(this.mJob,
                        this.UnitOfMeasureUID);

                    if (um != null)
                    {
                        UnitOfMeasureViewMode viewMode = BusinessObjectFactory.CurrentViewMode;

                        if (viewMode == UnitOfMeasureViewMode.Normal)
                        {
                            umUid = this.UnitOfMeasureUID;
                        }
                        else if (viewMode == UnitOfMeasureViewMode.Alternate)
                        {
                            umUid = this.AlternateUnitOfMeasureUID;
                        }
                        else if (viewMode == UnitOfMeasureViewMode.English && um.MeasurementSystem.IsEnglish ||
                                 viewMode == UnitOfMeasureViewMode.Metric && um.MeasurementSystem.IsMetric)
                        {
                            umUid = this.UnitOfMeasureUID;
                        }
                        else
                        {
                            umUid = um.DefaultAlternateUID;
                        }
                    }
                }

                return umUid;
            }
        }

        public virtual BusinessObject DefaultUnitOfMeasureProvider
        {
            get { return this; }
        }

        public virtual BusinessObject GetUnitOfMeasureProvider(String columnName)
        {
            return this.DefaultUnitOfMeasureProvider;
        }

        #region Currency

        public virtual Job CurrencyJob
        {
            get { return this.mJob; }
        }

        /// <summary>
        /// UID of the currency that the value is stored in.  You can only set this for a BO that has a CurrencyColumn
        /// </summary>
        public virtual Guid CurrencyUID
        {
            get { return Guid.Empty; }
            set { }
        }

        /// <summary>
        /// UID of the currency that the value is displayed in.
        /// </summary>
        public virtual Guid DisplayedCurrencyUID
        {
            get
            {
                Guid displayedCurrencyUid = Guid.Empty;

                if (mFactory.mCurrencyColumnInfo != null && this.CurrencyJob != null && this.CurrencyJob.IsLoaded)
                {
                    // Precedence of the currencies: display currency > record currency
                    var displayCurrencyName = BusinessObjectFactory.GetDisplayCurrencyName(this.mJob);

                    // A job display currency overrides the record's own currency.
                    Currency displayedCurrency = (
                        String.IsNullOrEmpty(displayCurrencyName) ?
                        CurrencyFactory.GetFactory().GetCurrency(this.CurrencyJob, this.CurrencyUID) :
                        CurrencyFactory.GetFactory().GetCurrency(this.CurrencyJob, displayCurrencyName)
                    );

                    if (displayedCurrency != null)
                    {
                        displayedCurrencyUid = displayedCurrency.UID;
                    }
                }

                return displayedCurrencyUid;
            }
        }

        /// <summary>
        /// The currency that this value is stored in.  In the BO's that are not currency aware, it returns null.
        /// </summary>
        public virtual ICurrency Currency
        {
            get
            {
                if (this.mFactory.IsCurrencyAware && this.CurrencyJob != null && this.CurrencyJob.IsLoaded)
                {
                    // An empty currency UID falls back to the job's default currency.
                    if (!Guid.Empty.Equals(this.CurrencyUID))
                    {
                        return CurrencyFactory.GetFactory().GetCurrency(this.CurrencyJob, this.CurrencyUID);
                    }
                    else
                    {
                        return CurrencyFactory.GetFactory().GetDefaultCurrency(this.CurrencyJob);
                    }
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    this.CurrencyUID = value.UID;
                }
                else
                {
                    this.CurrencyUID = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// The ICurrency that this value is displayed in. (may be different from this.Currency)
        /// </summary>
        public virtual ICurrency DisplayedCurrency
        {
            get
            {
                if( CurrencyJob == null || !CurrencyJob.IsLoaded )
                    return null;

                return CurrencyFactory.GetFactory().GetCurrency(this.CurrencyJob, this.DisplayedCurrencyUID);
            }
        }

        public virtual BusinessObject DefaultCurrencyProvider
        {
            get { return this; }
        }

        public virtual BusinessObject GetCurrencyProvider(String columnName)
        {
            return this.DefaultCurrencyProvider;
        }

        public virtual ICurrency GetDisplayedCurrency(string columnName)
        {
            return this.DisplayedCurrency;
        }

        /// <summary>
        /// Retrieves the display value of a stored unit cost value.
        /// </summary>
        /// <param name="storedValue">A stored unit cost value.</param>
        /// <returns>The display value of a stored value.</returns>
        public double GetDisplayedUnitCostValue(double storedValue)
        {
            return CurrencyValue.GetDisplayValue(Quantity.GetDisplayValue(storedValue, 
                    this.DefaultUnitOfMeasureProvider, true, ViewDependentValueType.Stored),
                    this.DefaultCurrencyProvider, ViewDependentValueType.Stored);
        }

        /// <summary>
        /// Gets the displayed unit cost value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public double GetDisplayedUnitCostValue(UnitQuantity value)
        {
            // The cast picks the Quantity equality operator, so a null value gives 0.
            if ((Quantity)value != null)
            {
                return CurrencyValue.GetDisplayValue(value.DisplayValue, 
                    this.DefaultCurrencyProvider, ViewDependentValueType.Stored);
            }
            else
            {
                return 0.0;
            }
        }

        public double GetDisplayedTotalCostValue(double storedValue)
        {
            return CurrencyValue.GetDisplayValue(storedValue, this.DefaultCurrencyProvider,
                ViewDependentValueType.Stored);
        }

        /// <summary>
        /// Gets the stored currency value.
        /// </summary>
        /// <param name="displayValue">The display value.</param>
        /// <returns></returns>
        public double GetStoredUnitCostValue(double displayValue)
        {
            return CurrencyValue.GetStoredValue(Quantity.GetStoredValue(displayValue,
                    this.DefaultUnitOfMeasureProvider, true, ViewDependentValueType.Display),
                    this.DefaultCurrencyProvider, ViewDependentValueType.Display);
        }

        /// <summary>
        /// Gets the stored unit cost value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public double GetStoredUnitCostValue(UnitQuantity value)
        {
            return CurrencyValue.GetStoredValue(value.StoredValue, this.DefaultCurrencyProvider,
                ViewDependentValueType.Display);
        }

        public double GetStoredTotalCostValue(double displayValue)
        {
            return CurrencyValue.GetStoredValue(displayValue, this.DefaultCurrencyProvider,
                ViewDependentValueType.Display);
        }

        /// <summary>
        /// Gets the as entered unit cost value.
        /// </summary>
        /// <param name="storedValue">The stored value.</param>
        /// <returns></returns>
        public double GetAsEnteredUnitCostValue(double storedValue)
        {
            return CurrencyValue.GetNormalValue(Quantity.GetNormalValue(storedValue,
                    this.DefaultUnitOfMeasureProvider, true, ViewDependentValueType.Stored),
                    this.DefaultCurrencyProvider, ViewDependentValueType.Stored);
        }

        /// <summary>
        /// Gets the as entered unit cost value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public double GetAsEnteredUnitCostValue(UnitQuantity value)
        {
            if ((Quantity)value != null)
            {
                return CurrencyValue.GetNormalValue(value.Value, this.DefaultCurrencyProvider, 
                    ViewDependentValueType.Stored);
            }
            else
            {
                return 0.0;
            }
        }

        public double GetAsEnteredTotalCostValue(double storedValue)
        {
            return CurrencyValue.GetNormalValue(storedValue, this.DefaultCurrencyProvider,
                ViewDependentValueType.Stored );
        }

        #endregion Currency

        /// <summary>
        /// Controls whether or not custom summaries are calculated on the BO thread.  Some the more expensive ones
        /// which user nested loops should not be calculated on the BO thread because it can lock up the main thread.  This method
        /// is exists so custom summaries for specific BOs can be enabled or disabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsReadyForCustomSummary(string columnName, bool isUnitOfMeasureDependent, bool isCollapsed)
        {
            return true;
        }

        #endregion Column Value Getters

        #region Delta

		public virtual bool IsDelta
        {
            get
            {
                return false;
            }
            set
            {
                // Derived classes can override it if they want.
            }
        }

		public virtual bool HasDeltaIndicator
		{
			get
			{
				return this.IsDelta;
			}
		}

        /// <summary>
        /// Returns a custom delta indicator
        /// </summary>
        /// <returns>System.Drawing.Image with custom delta indicator</returns>
        public virtual Image CustomDeltaIndicator
        {
			get
			{
				return null;
			}
        }

        /// <summary>
        /// Returns a custom IsDelta text string to overwrite the default text
        /// in the Delta column's tooltip which tells the user why a record is a delta record.
        /// </summary>
        /// <returns>The custom text or null if there is no custom text</returns>
        public virtual string GetIsDeltaText()
        {
            return null;
		}

        /// <summary>
        /// Used by BidMaster to indicate that a specific field of a given record is different in the current
        /// package than it is in the other packages available to be compared with.
        /// </summary>
        /// <param name="fieldName">The name of the field to test</param>
        /// <returns>True if the field is designated as different between packages. False otherwise.</returns>
        public virtual bool GetFieldIsDelta(string fieldName)
        {
            return false;
        }

        #endregion Delta

        #region Utility Functions (Internal Use)
        internal void SetDisplayColumnValue(String columnName, Object proposedValue)
        {
            lock (mProposedColumnValuesLockObject)
            {
                if (mProposedColumnValues == null)
                {
                    mProposedColumnValues = new Dictionary<string, object>();
                    mProposedColumnCounts = new Dictionary<string, int>();
                }

                mProposedColumnValues[columnName] = proposedValue;
                int counter;
                if (mProposedColumnCounts.TryGetValue(columnName, out counter))
                {
                    mProposedColumnCounts[columnName] = counter+1;
                }
                else
                {
                    mProposedColumnCounts[columnName] = 1;
                }
            }
        }

        /// <summary>
        /// Retrieves the column values of this business object.
        /// </summary>
        /// <returns>this.mCurrentColumnValues</returns>
        public object[] GetColumnValues()
        {
            return mCurrentColumnValues;
        }

        /// <summary>
        /// Returns the column values keyed by column name.  This is
        /// used in the Copy Hooks to copy estimates from library jobs.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Object> GetColumnValuesByName()
        {
            Dictionary<string, Object> columnValues = new Dictionary<string, Object>();
            foreach (ColumnInfo info in mFactory.ColumnInfos)
            {
                columnValues.Add(info.mColumnName, this.GetColumnValue(info.mColumnIndex));
            }

            return columnValues;
        }

        /// <summary>
        /// Intended to be used for guid columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, Guid value)
        {
            // These overloads make up an old value that is sure to differ from the new one, so the
            // event is always queued. Example: int 5 gets the old value 4.
            return this.OnBusinessObjectUpdated(columnName, Guid.Empty.Equals(value) ? Guid.NewGuid() : Guid.Empty, value);
        }
        
        /// <summary>
        /// Intended to be used for bool columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, bool value)
        {
            return this.OnBusinessObjectUpdated(columnName, !value, value);
        }

        /// <summary>
        /// Intended to be used for int columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, int value)
        {
            return this.OnBusinessObjectUpdated(columnName, value - 1, value);
        }

        /// <summary>
        /// Intended to be used for double & quantity  columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, double value)
        {
            return this.OnBusinessObjectUpdated(columnName, value - 1, value);
        }

        /// <summary>
        /// Intended to be used for DateTime columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, DateTime value)
        {
            return this.OnBusinessObjectUpdated(columnName, DataAccessManager.EmptyDateTime.Equals(value) ? DateTime.UtcNow : DataAccessManager.EmptyDateTime, value);
        }

        /// <summary>
        /// Intended to be used for string columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, string value)
        {
            return this.OnBusinessObjectUpdated(columnName, value == null ? String.Empty : null, value);
        }

        /// <summary>
        /// Intended to be used for quantity columns with a single column Business object key column.
        /// 
        /// This method fires the businessObjectUpdated event
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, Quantity value)
        {
            return this.OnBusinessObjectUpdated(columnName, 
                value == null ? this.ZeroQuantityObject : null, 
                value);
        }

        /// <summary>
        /// This method fires the businessObjectUpdated event on the BO thread
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="oldValue"></param>
        /// <param name="newValue">The new value</param>
        /// <returns>True if the event was raised or queued</returns>
        protected bool OnBusinessObjectUpdated(string columnName, object oldValue, object newValue)
        {
            return this.OnBusinessObjectUpdated(columnName, oldValue, newValue, false);
        }

        /// <summary>
        /// This method fires the businessObjectUpdated event on the BO thread 
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="oldValue"></param>
        /// <param name="newValue">The new value</param>
        /// <param name="alwaysFireEvent"></param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, object oldValue, object newValue, bool alwaysFireEvent)
        {
            return this.OnBusinessObjectUpdated(columnName, oldValue, newValue, alwaysFireEvent, false);
        }

        /// <summary>
        /// This method fires the businessObjectUpdated event on the BO thread 
        /// directly without making sure Undo, etc. are not involved.
        /// </summary>
        /// <param name="columnName">Column name</param> 
        /// <param name="oldValue"></param>
        /// <param name="newValue">The new value</param>
        /// <param name="alwaysFireEvent"></param>
        /// <param name="skipLinkCheck"></param>
        /// <returns>True if the event was raised or queued</returns>
        public bool OnBusinessObjectUpdated(string columnName, object oldValue, object newValue, bool alwaysFireEvent, bool skipLinkCheck)
        {
            // A change to a column that pulls from Excel may remove the link (see ExcelLinkCheck),
            // but only once the job is ready.
            if (!skipLinkCheck)
            {
                if (mJob != null && mJob.IsJobReady)
                {
                    this.LinkCheck(columnName);
                }
            }

            OnBusinessObjectUpdatedEx(columnName, oldValue, newValue, alwaysFireEvent);

            // changed is always true, so every call here queues the column, unless events are
            // suppressed.
            bool changed = true;
            
            // While events are suppressed the change is not recorded at all, so nothing queued now
            // is raised later.
            if (mSuppressEvents)
            {
                return changed;
            }
            
            if (changed || alwaysFireEvent)
            {
                if (mUpdatedColumns == null)
                {
                    mUpdatedColumns = new Hashtable();
                }
			
                BusinessObjectUpdatedEventArgs.Column updatedColumn = (BusinessObjectUpdatedEventArgs.Column)mUpdatedColumns[columnName];
                // Repeated changes merge into one entry that keeps the first old value and the
                // latest new value.
                if (updatedColumn != null)
                {
                    updatedColumn.NewValue = newValue;
                }
                else
                {
                    updatedColumn = new BusinessObjectUpdatedEventArgs.Column(columnName, oldValue, newValue);
                }
                mUpdatedColumns[columnName] = updatedColumn;

                OnBusinessObjectUpdated();

                return changed;
            }

            return false;
        }

        protected virtual void OnBusinessObjectUpdatedEx(string columnName, object oldValue, object newValue, bool alwaysFireEvent)
        {
        }


        public void LinkCheck(string columnName)
        {
            ExcelLinkCheck(columnName);
            this.LinkCheckEx(columnName);
        }

        protected virtual void LinkCheckEx(string columnName)
        {
            
        }

        private void ExcelLinkCheck(string columnName)
        {
            if (!mFactory.GetColumnInfo(columnName).IsExcelLinkingAllowed)
                return;
            ExcelLink excelLink = ExcelLinkFactory.GetFactory().GetExcelLink(this.mJob, this.UID, columnName);
            if (excelLink != null && !excelLink.IsPushToExcel)
            {
                ColumnInfo info = mFactory.GetColumnInfo(columnName);
                if( mFactory.IsCurrencyFormatColumn( info ) )
                    CurrencyUtils.CreateCurrencyFormatProvider( this.DisplayedCurrency );
                object excelVal = GetExcelValue(excelLink, excelLink.ExcelValue, info);
                object currentVal = GetDisplayColumnValue(columnName);
                bool bEqual = false;
                if (info.IsFloat && excelVal is double && currentVal is double)
                {
                    //double values are confusing.
                    double diff = (double)excelVal - (double)currentVal;
                    // A difference smaller than ZeroEpsilon counts as equal, so rounding noise
                    // does not break a link.
                    if (BusinessObject.IsZero(diff))//filter out off-by-epsilon values.  
                        bEqual = true;
                }
                // A pulled value that no longer matches the cell means the user overrode it, so
                // the link is deleted.
                if (!bEqual && !Object.Equals(excelVal, currentVal))
                {
                    excelLink.Delete();
                    ShowExcelLinkDeletedMessage(columnName);
                }
            }
        }

        public virtual object GetExcelValue(ExcelLink excelLink, string rawValue, ColumnInfo info)
        {
            object val = rawValue;
            if (info.IsFloat)
            {
                string error = null;
                val = info.ConvertColumnValue(ThreadCultureHelper.InvariantCulture, val, out error);
            }
            return val;
        }
        
        public virtual object GetLinkedBusinessObjectValue(ExcelLink excelLink)
        {
            return this.GetDisplayColumnValue(excelLink.FieldName);
        }

        /// <summary>
        /// Prorating support function.
        /// </summary>
        /// <param name="fieldName">ColumnName</param>
        /// <returns>The appropriate ProratingAllowed value.</returns>
        public virtual  bool IsExcelProrateAllowed(string fieldName)
        {
            return false;
        }

        /// <summary>
        /// Prorating support function.
        /// </summary>
        public void CheckProratedExcelLinks()
        {
            //iterate thru a copy in case excel pushes a change and deletes our link.
            ArrayList links = new ArrayList(ExcelLinkFactory.GetFactory().GetBusinessObjects(this.mJob, ExcelLinkFactory.BoUidFieldName, UID));
            foreach (ExcelLink excelLink in links)
            {
                if (excelLink.Prorate)
                {
                   ExcelLinkCheck(excelLink.FieldName);
                }
            }
        }

        public virtual void ShowExcelLinkDeletedMessage(string columnName)
        {
            if (UIHelper.IsUserInteractionAllowed)
            {
                Func<string> getMessageForBoSummary =
                    delegate
                        {
                            string msg = ToString();
                            string colName = Utility.RemoveLineFeedCarriageReturn(GetHumanReadableColumnAlias(mFactory.GetColumnInfo(columnName)));
                            return msg + " - " + colName;
                        };
                ErrorHandler.Instance.AccumulateMessage("NeverDisplayBubbleHelpForExcelLinkDeleted", UIContent.Attention, UIContent.ExcelLinkedValueModified, getMessageForBoSummary);
            }
        }

        public virtual void OnUpdatedFromLink()
        {
        } 

        public bool GetHasExcelLinks()
        {
            return ExcelLinkFactory.GetFactory().GetBusinessObjectsCount(mJob, ExcelLinkFactory.BoUidFieldName, UID) > 0;
        }

		#endregion Utility Functions (Internal Use)

        #region Event Firing (Internal Use)
        protected internal BusinessObjectUpdatedEventArgs OnBusinessObjectUpdated()
        {
            BusinessObjectUpdatedEventArgs args = null;
            // Updates are held back while the job is missing, the object is suppressed, deleted or
            // in an edit, and are queued during a batch. The pending set is cleared only when the
            // event is raised.
            if (mJob != null && mUpdatedColumns != null && mUpdatedColumns.Count > 0 && !mSuppressEvents && !IsDeleted && !IsEditInProgress)
            {
                if (mFactory.IsBatchOperationInProgress(mJob) || mFactory.IsBatchOperationExInProgress(mJob))
                {
                    mFactory.CacheBusinessObjectUpdatedEvent(this);
                    return args;
                }

                args = new BusinessObjectUpdatedEventArgs(this, mUpdatedColumns);
                mUpdatedColumns = null;

                if (BusinessObjectUpdated != null)
                {
                    BusinessObjectUpdated(args);
                }
            }

            return args;
        }

        protected internal BusinessObjectDeletedEventArgs OnBusinessObjectDeleted()
        {
            BusinessObjectDeletedEventArgs args = null;
            if (mFactory.IsBatchOperationInProgress(mJob))
            {
                mFactory.CacheBusinessObjectDeletedEvent(this);
            }
            else
            {
                args = new BusinessObjectDeletedEventArgs(this, this.UID);
                if (BusinessObjectDeleted != null)
                {
                    BusinessObjectDeleted(args);
                }
            }

            return args;
        }
		#endregion Event Firing (Internal Use)

        #region "internal" methods
        /// <summary>
        /// Get/Sets the value of the column from out/in the cache
        /// </summary>
        [DatabaseColumn("UID", 
            SqlDbType.UniqueIdentifier, 16, IsKeyField=true, IsUnique=true, IsReadOnly=true)]
        public Guid UID
        {
            get { return GetColumnGuid(mFactory.mKeyColumnIndex); }
            set { this.SetSafeDbGuidDirect("UID", value); }
        }

        /// <summary>
        /// Get/Sets the value of the column from out/in the cache
        /// </summary>
        [DatabaseColumn("SaveID", 
            SqlDbType.Int, 4, IsReadOnly = true)]
        public int SaveID
        {
            get { return this.GetColumnInt(mFactory.mSaveIdColumnIndex); }
            set { this.SetColumnValueDirect("SaveID", value);}
		}

        public void SetDirty(string columnName)
        {
            // Only Unchanged and Modified records record column bits; Added and Deleted records
            // are saved whole.
            if (mRecordState == BusinessObjectState.Unchanged)
            {
                SetRecordStateInternal(BusinessObjectState.Modified);

                if (mColumnStates == null)
                {
                    // One bit per column, packed 64 to a ulong. For example, 70 columns need 2
                    // ulongs.
                    mColumnStates = new ulong[(int)Math.Ceiling(mFactory.mColumnValueIndices.Count / 64.0)];

                    // Speed up the auto save process
                    // Only the dirty columns are sent over the wire, so the save id
                    // column is always marked dirty.
                    SetColumnStateDirty(mFactory.mSaveIdColumnIndex);
                }

                SetColumnStateDirty((int)mFactory.mColumnValueIndices[columnName]);
            }
            else if (mRecordState == BusinessObjectState.Modified)
            {
                SetColumnStateDirty((int)mFactory.mColumnValueIndices[columnName]);
            }
        }

        public void SetDirty(int columnIndex)
        {
            if (mRecordState == BusinessObjectState.Unchanged)
            {
                SetRecordStateInternal(BusinessObjectState.Modified);

                if (mColumnStates == null)
                {
                    mColumnStates = new ulong[(int)Math.Ceiling(mFactory.mColumnValueIndices.Count / 64.0)];

                    // Speed up the auto save process
                    // Only the dirty columns are sent over the wire, so the save id
                    // column is always marked dirty.
                    SetColumnStateDirty(mFactory.mSaveIdColumnIndex);
                }

                SetColumnStateDirty(columnIndex);
            }
            else if (mRecordState == BusinessObjectState.Modified)
            {
                SetColumnStateDirty(columnIndex);
            }
        }

        private void SetColumnStateDirty(int columnIndex)
        {
            // The column states are packed as bits into an array of ulongs.
            int index1 = (int)(columnIndex / 64.0);
            // Example: column 70 sets bit 6 of word 1.
            mColumnStates[index1] = mColumnStates[index1] | (1UL << (columnIndex % 64));

            OnRecordDirtied();
        }

        internal void SetRecordState(BusinessObjectState recordState, ulong[] columnStates)
        {
            mColumnStates = columnStates;
            SetRecordStateInternal(recordState);
        }

        private void SetRecordStateInternal(BusinessObjectState recordState)
        {
            mRecordState = recordState;
            // Added and Deleted also tell the factory the record is dirty. Modified tells it
            // through the first dirty bit.
            if (mRecordState != BusinessObjectState.Unchanged && mRecordState != BusinessObjectState.Modified)
            {
                OnRecordDirtied();
            }
        }

        /// <summary>
        /// Notifies the factory that this object has been dirtied.
        /// </summary>     
        protected internal virtual void OnRecordDirtied()
        {
            mFactory.OnRecordDirtied(this);
        }

		/// <summary>
		/// Gets the record state of this object.
		/// </summary>
		public BusinessObjectState RecordState
		{
			get { return mRecordState; }
		}

		public ulong[] GetColumnStatesCompressed(bool clone)
		{
			return mColumnStates == null || !clone ? mColumnStates : (ulong[])mColumnStates.Clone();
		}

        /// <summary>
        /// Gets the state of the column with the specified column name.
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        /// <returns>A value indicating whether the column is dirty.</returns>
        public bool GetColumnState(string columnName)
        {
            bool columnState = false;

            if (mColumnStates != null)
            {
                int columnIndex = (int)mFactory.mColumnValueIndices[columnName];

                int index1 = (int)(columnIndex / 64.0);
                columnState = (mColumnStates[index1] & (1UL << (columnIndex % 64))) != 0;
            }

            return columnState;
        }

		/// <summary>
        /// Gets the column states.
		/// </summary>
		/// <returns></returns>
		public bool[] GetColumnStates()
		{
			return BusinessObject.GetColumnStates(mFactory.mColumnValueIndices.Count, mColumnStates);
		}
        
        public static bool[] GetColumnStates(int columnCount, ulong[] compressedColumnStates)
        {
            bool[] columnStates = null;

            if (compressedColumnStates != null)
            {
                columnStates = new bool[columnCount];
                int colIndex = 0;

                for (int i = 0; i < compressedColumnStates.Length; i++)
                {
                    // colIndex stops at columnCount, so unused bits in the last word are ignored.
                    for (int j = 0; j < 64 && colIndex < columnStates.Length; j++, colIndex++)
                    {
                        columnStates[colIndex] = (compressedColumnStates[i] & (1UL << j)) != 0;
                    }
                }
            }

            return columnStates;
        }

		public bool IsNew
		{
			get { return mRecordState == BusinessObjectState.Added; }
		}

		public bool IsDeleted
		{
			get { return mRecordState == BusinessObjectState.Deleted; }
		}

		public bool HasProposedValues
		{
			get
			{
				lock (mProposedColumnValuesLockObject)
				{
					return (mProposedColumnValues != null && mProposedColumnValues.Count > 0);
				}
			}
		}
		#endregion "internal" methods

        /// <summary>
        /// Determines if the object can be deleted.
        /// </summary>
        public virtual bool CanBeDeleted
        {
            get
            {
                return !mFactory.IsLockedFactory;
            }
        }

        public virtual void VerifyCanBeDeleted()
        {
            this.VerifyCanBeDeleted(null);
        }

        public virtual void VerifyCanBeDeleted(string[] childTablesToIgnore)
        {
            try
            {
                // The BO thread is locked during the whole check, so the relations cannot change
                // while they are inspected.
                BusinessObjectFactory.LockBusinessObjectThread();
                BusinessObjectCanBeDeletedEventArgs eventArgs = this.mFactory.OnBusinessObjectCanBeDeleted(this);

                if (!eventArgs.CanBeDeleted)
                {
                    if (eventArgs.Messages.Any())
                    {
                        foreach (KeyValuePair<string, List<string>> message in eventArgs.Messages)
                        {
                            // Only the first message group is thrown; the throw ends the loop.
                            throw new BusinessObjectDeleteException(string.IsNullOrEmpty(message.Key) ?
                                UIContent.BusinessObjectErrorCannotDelete : message.Key, string.Join("\n", message.Value.ToArray()));
                        }
                    }
                    else
                    {
                        throw new BusinessObjectDeleteException(true);
                    }
                }

                List<BusinessObject> blockers = new List<BusinessObject>();

                foreach (BusinessObjectRelation relation in this.mFactory.ChildRelations)
                {
                    if (childTablesToIgnore == null ||
                        Array.IndexOf(childTablesToIgnore, relation.ChildTableName) < 0)
                    {
                        BusinessObjectFactory factory =
                            BusinessObjectManager.Instance.GetFactory(relation.ChildTableName);

                        ColumnInfo info = factory.GetColumnInfo(relation.ChildColumnName);

                        if (info.IsIncludedInSqlCommands)
                        {
                            Job job = this.mJob;
                            // The child table is searched in BidMaster only when it is inactive in
                            // this job but active there.
                            if (!factory.IsActive(job) &&
                                factory.IsActive(BidMaster.Instance))
                            {
                                job = BidMaster.Instance;
                            }

                            // References the record does not own stop the delete. Owned children
                            // must themselves be deletable.
                            if (!info.IsOwner)
                            {
                                blockers.AddRange(
                                    factory.GetDependentObjects(
                                        job, info.mColumnName, this).OfType<BusinessObject>().Where(
                                            delegate(BusinessObject x) { return x != this; }));
                            }
                            else
                            {
                                try
                                {
                                    mIsDeleting = true;

                                    if (info.GetIsUnique(job))
                                    {
                                        BusinessObject child = factory.GetBusinessObject(job, info.mColumnName, this.UID);
                                        if (child != null)
                                        {
                                            child.VerifyCanBeDeleted();
                                        }
                                    }
                                    else
                                    {
                                        foreach (BusinessObject child in factory.GetBusinessObjects(job,
                                            info.mColumnName, this.UID))
                                        {
                                            child.VerifyCanBeDeleted();
                                        }
                                    }
                                }
                                finally
                                {
                                    mIsDeleting = false;
                                }
                            }
                        }
                    }
                }

                if (blockers.Any())
                {
                    StringBuilder bldr = new StringBuilder();

                    bldr.AppendFormat(UIContent.BusinessObjectErrorCannotDeleteDependentObjects, ReadableName);
                    bldr.Append("\n");

                    foreach (BusinessObject blocker in blockers.Distinct())
                    {
                        bldr.Append(
                            blocker).Append("\n");
                    }

                    throw new BusinessObjectDeleteException(String.Format(UIContent.BusinessObjectErrorCannotDeleteInUse, this.ReadableName),
                        bldr.ToString());
                }

                // The prompt about push links is shown only to an interactive user off the BO
                // thread, and only once unless the user's earlier answer is remembered.
                if (UIHelper.IsUserInteractionAllowed &&
                    !BusinessObjectRequestProcessor.IsBusinessObjectThread)
                {
                    ArrayList linkedColumns = new ArrayList();
                    foreach (ExcelLink link in ExcelLinkFactory.GetFactory().GetBusinessObjects(mJob, ExcelLinkFactory.BoUidFieldName, this.UID))
                    {
                        if (link.IsPushToExcel)
                        {
                            linkedColumns.Add(Utility.RemoveLineFeedCarriageReturn(this.mFactory.GetCaption(link.FieldName)));
                        }
                    }
                    if (linkedColumns.Count > 0)
                    {
                        bool[] excelDeleteLinkResponse = UserPreferences.GetUserResponse("ConfirmDeleteLinkedObject");
                        if (excelDeleteLinkResponse == null || excelDeleteLinkResponse.Length == 0)
                        {
                            string message =
                                String.Format(
                                    UIContent.BusinessObjectPromptConfirmDeleteExcelLinksExist, this,
                                    String.Join(", ", (string[])linkedColumns.ToArray(typeof(string))));

                            if (!BusinessObjectManager.Instance.GetConfirmationFromUser("ConfirmDeleteLinkedObject",
                                message, null, false, true))
                                throw new BusinessObjectDeleteException(true);
                        }
                    }
                }
            }
            finally
            {
                BusinessObjectFactory.UnlockBusinessObjectThread();
            }
        }

        /// <summary>
        /// Determines if the object can be displayed in a record.
        /// </summary>
        public virtual bool CanBeDisplayedInRecord
        {
            get
            {
                return (GetRecordDialogType() != null);
            }
        }

        /// <summary>
        /// Determines if the object is displayed in a record.
        /// </summary>
        public virtual bool IsDisplayedInRecord
        {
            get
            {
                return (RecordDialogController.GetVisibleDialog(this) != null);
            }
        }

        public void UpdateAttachmentsCount()
        {
            if (mFactory.CanHaveAttachments)
            {
                int old = mAttachmentsCount;
                mAttachmentsCount = AttachmentFactory.GetFactory().GetBusinessObjects(mJob, "BusinessObjectUID", UID).Count;
                OnBusinessObjectUpdated("AttachmentsCount", old, mAttachmentsCount);
            }
        }

        /// <summary>
		/// Indicates whether the object has changes. Setting it marks the cached values
		/// as needing to be stored.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return mRecordState != BusinessObjectState.Unchanged || mIsDirty;
			}

			set
			{
				mIsDirty = value;
			}
		}

		public Job JobAttachedTo
		{
			get { return mJob; }
		}

        /// <summary>
        /// Returns the model that the BO is a part of.
        /// </summary>
        /// <returns>the model that the BO is a part of</returns>
        public Job GetJob()
        {
            if (this is Job)
            {
                return ((Job)this);
            }
            else
            {
                return mJob;
            }
        }

        public virtual bool IsDefaultDragMove
        {
            get { return false; }
        }

        public virtual bool CanBeInserted
        {
            get { return false; }
        }

        #region delete BusinessObject

        protected internal bool IsReady
        {
            get { return mIsReady; }
        }

        public void Delete()
        {
            Delete(null);
        }

        public void Delete(object caller)
        {
            Delete(caller, false);
        }

        public void Delete(object caller, bool force)
        {
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                throw BusinessObjectFactory.CreateBOThreadException( "Attempt to Delete from non-BO thread.", this.mJob, this.mFactory, this);
            }
            // The bitwise | evaluates both sides, so CanBeDeleted is always read even when force
            // is set.
            if (PreDelete() && !IsDeleted && ( CanBeDeleted | force ))
            {
                // Verify first, because some things may refuse to be deleted.
                try
                {
                    // A refused verification is logged and the delete is silently dropped.
                    this.VerifyCanBeDeleted();
                }
                catch (BusinessObjectDeleteException bde)
                {
                    LogManager.Log(Level.Warning,
                        "A Delete() was started that cannot be finished!\n" + bde.ToString());
                    return;
                }

                try
                {
                    mIsDeleting = true;

                    // The UID is read before DeleteEx, because the cleanup after it needs the key.
                    Guid uidVal = this.UID;
                    object[] args = DeleteEx(caller);

                    ExcelLinkFactory.GetFactory().DeleteLinks(this.mJob, uidVal);
                    InputControlFactory.GetFactory().DeleteInputControls(this.mJob, uidVal);
                    mFactory.UnregisterBusinessObjectInstance( this, uidVal );
                    // A record that was never saved has no database row, so it is not added to the
                    // deleted list and no deleted-object marker is created.
                    if (!IsNew)
                    {
                        mFactory.AddBusinessObjectToDeletedList(mJob, this);
                        if (!(this is DeletedObject) &&  mFactory.IsJobStateCachingAllowed)
                        {
                            DeletedObjectFactory.GetFactory().CreateDeletedObject(this.mJob, mFactory.TableName, uidVal);
                        }
                    }
                    SetRecordStateInternal(BusinessObjectState.Deleted);
                    mColumnStates = null;
                    PostDelete(caller, args);
                    OnBusinessObjectDeleted();
                    mFactory.UnregisterBusinessObjectEvents(this);
                }
                finally
                {
                    mIsDeleting = false;
                }
            }
        }

        protected virtual bool PreDelete()
        {
            return true;
        }

    	public void CreateInputControls(string[] columnNames)
        {
            if (columnNames != null)
            {
                InputControlFactory.GetFactory().BeginBatchOperation(mJob);
                foreach (string columnName in columnNames)
                {
                    InputControlFactory.GetFactory().CreateInputControl(mJob, this, columnName);
                }
                InputControlFactory.GetFactory().EndBatchOperation(mJob);
            }
        }

        public bool IsDeleting
        {
            get { return mIsDeleting; }
        }

        protected virtual object[] DeleteEx(object caller)
        {
            return null;
        }

        protected virtual void PostDelete(object caller, object[] args)
        {
        }
        #endregion delete BusinessObject

		#region "private" methods and classes

        #region Getters
        public Guid GetColumnGuid([System.Runtime.CompilerServices.CallerMemberName] string columnName = null)
        {
            return (Guid)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public Guid GetColumnGuid(int columnIndex)
        {
            return (Guid)mCurrentColumnValues[columnIndex];
        }

        public string GetColumnString([System.Runtime.CompilerServices.CallerMemberName] string columnName = null)
        {
            return (string)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public string GetColumnString(int columnIndex)
        {
            return (string)mCurrentColumnValues[columnIndex];
        }

        public bool GetColumnBool([System.Runtime.CompilerServices.CallerMemberName] string columnName = null)
        {
            return (bool)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public bool GetColumnBool(int columnIndex)
        {
            return (bool)mCurrentColumnValues[columnIndex];
        }

        public int GetColumnInt(string columnName)
        {
            return (int)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public int GetColumnInt(int columnIndex)
        {
            return (int)mCurrentColumnValues[columnIndex];
        }

        public double GetColumnDouble([System.Runtime.CompilerServices.CallerMemberName] string columnName = null)
        {
            return (double)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public double GetColumnDouble(int columnIndex)
        {
            return (double)mCurrentColumnValues[columnIndex];
        }

        public byte[] GetColumnImage(string columnName)
        {
            return (byte[])mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public byte[] GetColumnImage(int columnIndex)
        {
            return (byte[])mCurrentColumnValues[columnIndex];
        }

        public DateTime GetColumnDateTime(string columnName)
        {
            return (DateTime)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public DateTime GetColumnDateTime(int columnIndex)
        {
            return (DateTime)mCurrentColumnValues[columnIndex];
        }

        public Quantity GetColumnQuantity([System.Runtime.CompilerServices.CallerMemberName] string columnName = null)
        {
            return (Quantity)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public Quantity GetColumnQuantity(int columnIndex)
        {
            return (Quantity)mCurrentColumnValues[columnIndex];
        }

        public UnitQuantity GetColumnUnitQuantity(string columnName)
        {
            return (UnitQuantity)mCurrentColumnValues[(int)mFactory.mColumnValueIndices[columnName]];
        }

        public UnitQuantity GetColumnUnitQuantity(int columnIndex)
        {
            return (UnitQuantity)mCurrentColumnValues[columnIndex];
        }
        #endregion

        public object ConvertGuid(Guid val)
        {
            return val;
        }

        /// <summary>
        /// This restores the guid of the column only if the object it is pointing to exists.
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool RestoreGuid(string columnName, Guid val)
        {
            bool restore = false;

            ColumnInfo info = mFactory.GetColumnInfo(columnName);

            if (info.Factory.GetBusinessObject(this.mJob, val) != null)
            {
                if (!Object.Equals(info.GetPropertyFromBusinessObject(this), val))
                    info.SetPropertyOnBusinessObject(this, val);
                restore = true;
            }

            return restore;
        }

        private bool RestoreUnitOfMeasureUIDs(string umColumnName, Guid umUID, string altUmColumnName, Guid altUmUID)
        {
            bool restore = false;

            ColumnInfo umColInfo = mFactory.GetColumnInfo(umColumnName);
            ColumnInfo altUmColInfo = mFactory.GetColumnInfo(altUmColumnName);

            if (umColInfo != null)
            {
                if (Guid.Empty.Equals(umUID)
                    || umColInfo.Factory.GetBusinessObject(this.mJob, umUID) != null)
                {
                    if (altUmColInfo != null)
                    {
                        if (Guid.Empty.Equals(altUmUID) ||
                            (altUmColInfo.Factory.GetBusinessObject(this.mJob, altUmUID) != null))
                        {
                            if (!Object.Equals(umColInfo.GetPropertyFromBusinessObject(
                                this), umUID))
                            {
                                umColInfo.SetPropertyOnBusinessObject(this, umUID);
                            }
                            if (!Object.Equals(altUmColInfo.GetPropertyFromBusinessObject(
                                this), altUmUID))
                            {
                                altUmColInfo.SetPropertyOnBusinessObject(this, altUmUID);
                            }

                            // Only set as restored if both fields get 
                            // restored.
                            restore = true;
                        }
                    }
                }
            }
            return restore;
        }

		protected virtual void CacheValues()
		{
		}

		protected internal void PrepareCachedValues()
		{
			if (mIsDirty)
			{
				StoreCachedValues();
				mIsDirty = false;
			}
		}

		protected virtual void StoreCachedValues()
		{
		}

        protected internal virtual void PrepareToSave()
        {
            PrepareCachedValues();
        }

		#endregion "private" methods and classes

        #region IColumnDataContainer Implementation
        
        public string GetHumanReadableName(string propertyName)
        {
            string propertyValue = null;

            ColumnInfo info = mFactory.GetColumnInfo(propertyName);
            if (info != null && info.IsHumanReadable)
            {
                propertyValue = info.CleanCaption;
            }
            else
            {
                propertyValue = Utility.FormatWord(propertyName);
            }
            return propertyValue;
        }

        public virtual string GetHumanReadableColumnAlias(ColumnInfo columnInfo)
        {
            if (columnInfo.mCaption == null)
            {
                return columnInfo.mColumnName;
            }
            return columnInfo.mCaption;
        }

		/// <summary>
		/// Returns the decimal precision of the column.  Typically, the child
		/// should take care of what its own field format and precision will be.
		/// </summary>
		/// <param name="columnInfo"></param>
		/// <returns></returns>
		public virtual DecimalPrecision GetDecimalPrecision(ColumnInfo columnInfo)
		{
			return columnInfo.DecimalPrecision;
		}

		/// <summary>
		/// Returns the field format of the column.
		/// </summary>
		/// <param name="columnInfo"></param>
		/// <returns></returns>
		public virtual FieldFormat GetFieldFormat(ColumnInfo columnInfo)
		{
			return columnInfo.FieldFormat;
		}

		public virtual bool IsPropertyReadOnly(string propertyName)
		{
			return false;
		}

		/// <summary>
		/// Note this is always used to check if the column can be edited in the GUI.
		/// </summary>
		/// <param name="columnName"></param>
		/// <returns></returns>
		public virtual bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
            ColumnInfo info = mFactory.GetColumnInfo(columnName);
            if (info != null)
			{
                if (info.IsReadOnly(this.mJob) || !this.IsColumnEnabled( info ))
				{
					return true;
				}
				
                if (inputSource != InputSource.InputController && 
                	InputController.Instance.IsInputLocked(this, columnName) )
                {
					return true;
				}

				if (inputSource == InputSource.Excel)
				{
					return false;
				}

				if (info.IsExcelLinkingAllowed)
				{
                    ExcelLink excelLink = ExcelLinkFactory.GetFactory().GetExcelLink(this.mJob, this.UID, columnName);
                    if (excelLink != null && !excelLink.IsPushToExcel)
                    {
                        return true;
                    }
                }
			}

			return false;
		}

        private bool IsColumnEnabled( ColumnInfo info )
        {
            return info.mEnablingPropertyInfo == null ||
                Convert.ToInt32( info.mEnablingPropertyInfo.GetValue( this, null ) ) != 0;
        }
		#endregion IColumnDataContainer Implementation

		#region Snapshots

        #region Public API
        public virtual bool UseSnapshots
        {
            get
            {
                // By default, assume that none of the columns can be snaphotted.
                return false;
            }
        }

        public void StoreSnapshot(Guid snapshotId)
        {
            if (UseSnapshots)
            {
                PrepareCachedValues();
                StoreSnapshotEx(snapshotId);
            }
        }

        protected virtual void StoreSnapshotEx(Guid snapshotId)
        {
            Snapshot s = new Snapshot();

            s.mColumnValues = (Object[]) mCurrentColumnValues.Clone();

            if (mSnapshots == null)
            {
                mSnapshots = new Hashtable();
            }
            mSnapshots[snapshotId] = s;
        }

        public void RestoreSnapshot(Guid snapshotId)
        {
            if (UseSnapshots)
            {
                RestoreSnapshotEx(snapshotId);
                CacheValues();
            }
        }

        protected virtual void RestoreSnapshotEx(Guid snapshotId)
        {
            RestoreSnapshot(snapshotId, null);
        }

        public void RestoreSnapshot(Guid snapshotId, Snapshot snapshot)
        {
            if (snapshot == null && mSnapshots != null)
            {
                snapshot = (Snapshot)mSnapshots[snapshotId];
            }

            if (snapshot != null && snapshot.mColumnValues != null)
            {
                bool restored = true;
                mFactory.BeginBatchOperation(mJob);

                // Make sure that the use of unit of measure and alternate unit of
                // measure columns is ok, so that dependency stuff doesn't
                // cause nulls to be set on the columns.
                if (mFactory.mUnitOfMeasureColumnInfo != null &&
                    mFactory.mUnitOfMeasureColumnInfo.IsDatabaseColumn)
                {
                    string umColName = mFactory.UnitOfMeasureColumnName;
                    string altUmColName = mFactory.AlternateUnitOfMeasureColumnName;
                    Guid umUid = (Guid)snapshot.mColumnValues[(int)mFactory.mColumnValueIndices[umColName]];
                    Guid altUmUid = (Guid)snapshot.mColumnValues[(int)mFactory.mColumnValueIndices[altUmColName]];
                    // If either unit UID no longer exists, the snapshot's other columns are not
                    // restored, so dependent values are not recomputed with null units.
                    restored = RestoreUnitOfMeasureUIDs(umColName, umUid, altUmColName, altUmUid);
                }

                if (restored)
                {
                    BeginEdit();
                    foreach (ColumnInfo info in mFactory.mColumns.Values)
                    {
                        // Only column names containing "@" are restored from a snapshot; the other
                        // values are kept.
                        if (info.mColumnName.IndexOf("@") > -1)
                        {
                            SetColumnValueDirect(info.mColumnName, snapshot.mColumnValues[(int)mFactory.mColumnValueIndices[info.mColumnName]]);
                        }
                    }
                    EndEdit();
                }

                mFactory.EndBatchOperation(mJob);
            }

            // A snapshot is removed once used, even if nothing was restored.
            if (mSnapshots != null)
            {
                mSnapshots.Remove(snapshotId);
                if (mSnapshots.Count == 0)
                {
                    mSnapshots = null;
                }
            }
        }

        /// <summary>
        /// Returns the snapshot hash used by the BO.
        /// This is available so the complete snapshot hash 
        /// can be restored at a later point in time.
        /// </summary>
        /// <value>The snapshots.</value>
        public Hashtable Snapshots
        {
            get
            {
                if (mSnapshots == null)
                {
                    mSnapshots = new Hashtable();
                }
                return mSnapshots;
            }
            set
            {
                mSnapshots = value;
            }
        }

        /// <summary>
        /// Removes the snapshot.  This is useful when you need to use the 
        /// snapshot hash directly.  If you use the StoredSnapshot/RestoreSnapshot method,
        /// the snapshot is removed automatically.
        /// </summary>
        /// <param name="snapshotId">The snapshot ID.</param>
        public virtual void RemoveSnapshot(Guid snapshotId)
        {
            if (UseSnapshots && this.mSnapshots != null)
            {
                mSnapshots.Remove(snapshotId);
                if (mSnapshots.Count == 0)
                {
                    mSnapshots = null;
                }
            }
        }

		/// <summary>
		/// Returns a copy of the object's data for sending.
		/// Note that isModifiedValuesOnly creates a smaller set containing only the dirty columns
		/// (AutoSave); if false, the whole set of data in the BO is returned.
		/// </summary>
        public BusinessObjectDataState GetModifiedObjectState(ModifiedJobState state,
            bool isModifiedValuesOnly, bool isForNewUser, out Hashtable snapshots)
        {
            snapshots = isForNewUser && mSnapshots != null ? BaseJobState.GetDeepHashtableClone( mSnapshots ) : null;
            if (!isModifiedValuesOnly || IsDirty)
            {
                bool[] columnStates = this.GetColumnStates();

                object[] columnValues = null;

                // A full copy is sent when asked, or when there are no dirty bits, as for Added
                // records.
                if (!isModifiedValuesOnly || columnStates == null)
                {
                    columnValues = (object[]) mCurrentColumnValues.Clone();
                }
                else
                {
                    columnValues = new Object[mCurrentColumnValues.Length];

                    // Make sure the key column and save id column are ALWAYS dirty so that they are
                    // included in the delta.
                    for (int i = 0; i < columnStates.Length; i++)
                    {
                        if (i == mFactory.mKeyColumnIndex || i == mFactory.mSaveIdColumnIndex 
                            || columnStates[i])
                        {
                            columnValues[i] = mCurrentColumnValues[i];
                        }
                    }
                }

                // Values are sent in stored units, not as view dependent objects.
                foreach (int i in this.mFactory.ViewDependentColumnIndices)
                {
                    if (columnValues[i] != null)
                    {
                        columnValues[i] = ((IViewDependentValue)columnValues[i]).StoredValue;
                    }
                }

                // Send the current save id for this object to the object on the client
                if (!isForNewUser && state != null)
                {
                    columnValues[mFactory.mSaveIdColumnIndex] = state.SaveID;
                }
                return new BusinessObjectDataState(columnValues, RecordState, GetColumnStatesCompressed(true));
            }
            else
            {
                return null;
            }
        }
        #endregion Public API


        #endregion Snapshots
		#region "floating point" functions

        protected bool IsPrecisionValid(params double[] values)
        {
            foreach (double value in values)
            {
                // Values above 15 digits (MaxPreciseNumber) cannot be held exactly as doubles.
                if (Math.Abs(value) > MaxPreciseNumber)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsColumnValueDifferent(ColumnInfo info, object oldValue, ref object newValue)
        {
            bool modified = !Object.Equals(oldValue, newValue);
			if (modified && info.Type == SqlDbType.Float)
			{
				double? oldDbl = null;
		        double? newDbl = null;
				if (info.mIsViewDependentValue)
				{
					newValue = this.ConvertViewDependentColumnValue(info, newValue);
				}
                if(oldValue is double && newValue is double)
                {
                    oldDbl = (double) oldValue;
                    newDbl = (double) newValue;
                }
                else if(oldValue is IViewDependentValue && newValue is IViewDependentValue)
                {
                    oldDbl = ((IViewDependentValue)oldValue).StoredValue;
                    newDbl = ((IViewDependentValue)newValue).StoredValue;
                }
				// Values within ZeroEpsilon that also print the same at G15 count as equal. The
				// old value is kept, so background calculations are not repeated for noise.
				if(oldDbl != null && newDbl != null && Math.Abs(((double)oldDbl) - ((double)newDbl)) < ZeroEpsilon)
				{
                    //filter extremely small floats that will not round to different values
                    //This is to prevent the background calcs from being uselessly repeated.
                    String oldNumAsRoundedString = ((double)oldDbl).ToString("G15", ThreadCultureHelper.InvariantCulture.NumberFormat); // This "round" is needed because string (G15 means 15 digits) representation differs from double value
                    String newNumAsRoundedString = ((double)newDbl).ToString("G15", ThreadCultureHelper.InvariantCulture.NumberFormat);
					if (String.Equals(oldNumAsRoundedString, newNumAsRoundedString, StringComparison.InvariantCultureIgnoreCase))
					{
						// This prevents round off errors
						newValue = oldValue;
						modified = false;
					}
				}
			}

            return modified;
        }

        public static bool IsZero(double value)
        {
            return Math.Abs(value) < ZeroEpsilon;
        }

        public static bool IsLessThanOrEqualToZero(double value)
        {
            // Values below ZeroEpsilon, including tiny positives, count as zero or less;
            // IsGreaterThanZero is their exact complement.
            return value < ZeroEpsilon;
        }

        public static bool IsGreaterThanZero(double value)
        {
            return value >= ZeroEpsilon;
        }

        public static bool IsZero(Quantity value)
        {
            return value == null || IsZero(value.StoredValue);
        }

        public static bool IsLessThanOrEqualToZero(Quantity value)
        {
            return value == null || value.StoredValue < ZeroEpsilon;
        }

        public virtual bool IsBadValue(double value)
        {
            return mFactory.IsBadValue(value);
        }

        public virtual double GetGoodValue(double value, double alternate)
        {
            return mFactory.GetGoodValue(value, alternate);
        }

        public virtual double GetGoodValue(double value)
        {
            return mFactory.GetGoodValue(value);
        }

        public virtual Quantity GetGoodValue(Quantity qty)
        {
            return mFactory.GetGoodValue(qty);
        }

        public virtual UnitQuantity GetGoodValue(UnitQuantity unitQty)
        {
            return mFactory.GetGoodValue(unitQty);
        }

        public double GetGoodDoubleValue(string columnName)
        {
            return GetGoodValue(GetColumnDouble(columnName));
        }

        public Quantity GetGoodQuantityValue(string columnName)
        {
            return GetGoodValue(GetColumnQuantity(columnName));
        }

        public UnitQuantity GetGoodUnitQuantityValue(string columnName)
        {
            return this.GetGoodValue(this.GetColumnUnitQuantity(columnName));
        }

        /// <summary>
        /// Quantity included as a convenience for defaulting purposes.
        /// </summary>
        public Quantity ZeroQuantityObject
        {
            get
            {
                if (mZeroQuantity == null)
                {
                    mZeroQuantity = new Quantity(this); // Defaults the value to 0.
                }
                return mZeroQuantity;
            }
        }

        /// <summary>
        /// Unit Quantity included as a convenience for defaulting purposes.
        /// </summary>
        public UnitQuantity ZeroUnitQuantityObject
        {
            get
            {
                if (mZeroUnitQuantity == null)
                {
                    mZeroUnitQuantity = new UnitQuantity(this); // Defaults the value to 0.
                }
                return mZeroUnitQuantity;
            }
        }
        #endregion "floating point" functions

	    #region event classes
	    /// <summary>
	    /// This event is used to notify all delegates that the business object has been deleted.  
	    /// The delegate call is made on the business object thread.
	    /// </summary>
	    public delegate void BusinessObjectDeletedEventHandler(BusinessObjectDeletedEventArgs arg);

	    /// <summary>
	    /// This event is used to notify all delegates that the business object has been updated.  
	    /// The delegate call is made on the business object thread.
	    /// </summary>
	    public delegate void BusinessObjectUpdatedEventHandler(BusinessObjectUpdatedEventArgs arg);
	    #endregion event classes
    }//BusinessObject
}
