/*
 * Manages timesheet expense details through one shared factory instance: it binds the detail
 * table, builds new or loaded details through the nested create and get commands, and finds
 * details by UID or by their expense and cost item progress pair. For library jobs it listens for
 * cost item progress changes between job load and job close, and refreshes the unit of measure on
 * matching details inside a batch. It also re-links details to their expense's timesheet when
 * upgrading older data, hides zero-cost rows in this factory's views, and restores deleted details
 * while both this factory and the expense factory are batched. When currencies are converted, it
 * spreads each converted detail's factor to every detail of the same expense.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// Factory for managing actions relating to timesheet expense details.
	/// </summary>
	public class TimesheetExpenseDetailFactory : TSFactory, ITimesheetChildFactory, ICloudObsoleteFactory
    {
        #region class data

		/// <summary>
		/// Created when the type initializes; Initialize must still run to bind the table through
		/// Init.
		/// </summary>
		private static readonly TimesheetExpenseDetailFactory		mInstance = new TimesheetExpenseDetailFactory();

        #endregion // class data
        #region class methods

		/// <summary>
		/// Initializes the <see cref="TimesheetExpenseDetailFactory"/> class by specifying the table within the database
		/// associated with it.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new TimesheetExpenseDetail(), "TimesheetExpenseDetails");
		}
		#endregion // class methods
		#region member data

        /// <summary>
        /// Built once and kept, so the same delegate instance is both added when a job loads and
        /// removed when it closes.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemProgressChangedHandler;

        #endregion // member data
        #region constructor

		/// <summary>
		/// Private, so callers reach the factory only through GetFactory.
		/// </summary>
		private TimesheetExpenseDetailFactory() 
		{ 
		}

        #endregion // constructor
        #region member methods

		/// <summary>
		/// Returns a reference to the timesheet expense detail factory.
		/// </summary>
		/// <returns>A reference to the timesheet expense detail factory.</returns>
		public static TimesheetExpenseDetailFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Returns the type of object this factory is responsible for maintaining.
		/// </summary>
		/// <returns>A string representing the type of object this factory
		/// is a factory for.</returns>
		public override string ToString()
		{
			return "Timesheet Expense Detail";
		}

		/// <summary>
		/// Uses the job-only overload, so the default detail has no expense or progress, because
		/// CreateCommand receives nulls.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateTimesheetExpenseDetail(job);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new TimesheetExpenseDetail(job, columnValues, this);
		}

		protected override void CacheColumnIndices()
		{
			base.CacheColumnIndices();

			// Unboxing fails if the loaded table has no TimesheetUID column.
			mTimesheetUIDColumnIndex = (int)mColumnValueIndices["TimesheetUID"];
		}

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Runs only for data saved by a version older than the threshold; newer data is left
            // unchanged.
            if(UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2007.1"))
            {
                // Maps each expense UID to the UID of the timesheet that owns it.
                Dictionary<Guid, Guid> expenseTimesheetMap = new Dictionary<Guid, Guid>();
                foreach(DataRow expenseRow in table.DataSet.Tables[TimesheetExpenseFactory.GetFactory().TableName].Rows)
                {
                    // Deleted and detached rows are skipped because their current field values
                    // cannot be read.
                    if(expenseRow.RowState == DataRowState.Deleted || expenseRow.RowState == DataRowState.Detached)
                        continue;

                    Guid uid = DataAccessManager.GetSafeDbGuid(expenseRow["UID"]);
                    Guid timesheetUid = DataAccessManager.GetSafeDbGuid(expenseRow["TimesheetUID"]);

                    // Add throws if two live expense rows share a UID.
                    expenseTimesheetMap.Add(uid, timesheetUid);
                }

                foreach(DataRow detailRow in table.Rows)
                {
                    if(detailRow.RowState == DataRowState.Deleted || detailRow.RowState == DataRowState.Detached)
                        continue;

                    Guid timesheetUid = DataAccessManager.GetSafeDbGuid(detailRow["TimesheetUID"]);
                    Guid expenseUid = DataAccessManager.GetSafeDbGuid(detailRow["TimesheetExpenseUID"]);
                    Guid expenseTimesheetUid = Guid.Empty;
                    // A detail is re-linked only when its expense is known and points elsewhere: a
                    // detail on timesheet A whose expense maps to B gets B. Details whose expense
                    // is not in the map keep their value.
                    if(expenseTimesheetMap.TryGetValue(expenseUid, out expenseTimesheetUid) &&
                       !timesheetUid.Equals(expenseTimesheetUid))
                    {
                        detailRow["TimesheetUID"] = expenseTimesheetUid;
                    }
                }
            }
        }

        public override void HandleBusinessObjectViewCreated(IHDObjectView v)
        {	
            // Only views over this factory get the filter, which hides detail rows whose TotalCost
            // is zero.
            if(v.Factory == this)
            {
                Filter filter = new Filter();

                filter.AddCondition("TotalCost", Condition.OperatorType.NOT_EQUAL, 0);

                ((IBusinessObjectDataSource)v).RowFilter = filter;
            }
        }

        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);
            // Only library jobs get the subscription; it is removed again in HandleJobClosing.
            if(job.IsLibraryJob)
            {
                if(mCostItemProgressChangedHandler == null)
                {
                    mCostItemProgressChangedHandler
                        = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleCostItemProgressChanged);
                }

                CostItemProgressFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job,
                                                                       mCostItemProgressChangedHandler);
            }
        }

        public override void HandleJobClosing(Job job)
        {
            base.HandleJobClosing(job);
            if(job.IsLibraryJob)
            {
                CostItemProgressFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job,
                                                                        mCostItemProgressChangedHandler);
            }
        }

        /// <summary>
        /// Groups newly created progresses and progresses whose JobCode, PhaseCode or Description
        /// changed by their timesheet. It then calls SetUnitOfMeasure on each existing detail that
        /// pairs one of that timesheet's expenses with one of those progresses.
        /// </summary>
        private void HandleCostItemProgressChanged(BusinessObjectsChangedEventArgs e)
        {
			// is timesheet expense factory being used?
            if(TimesheetExpenseFactory.GetFactory().GetBusinessObjects(e.Job).Count <= 0)
                return;

            // Keys are timesheets and values are sorted ArrayLists of progresses without
            // duplicates, filled by AddCostItemProgress.
            Hashtable progresses = new Hashtable();

            foreach(BusinessObjectCreatedEventArgs args in e.CreatedArgsList)
            {
                AddCostItemProgress(args.CreatedObject as CostItemProgress, progresses);
            }

            foreach(BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList)
            {
                // Updates to any other field do not affect the details' unit of measure, so they
                // are ignored.
                if(args.IsChanged("JobCode") || args.IsChanged("PhaseCode") || args.IsChanged("Description"))
                    AddCostItemProgress(args.UpdatedObject as CostItemProgress, progresses);
            }

            // The batch groups all the unit-of-measure updates below.
            BeginBatchOperation(e.Job);

            foreach(Timesheet timesheet in progresses.Keys)
            {
                ArrayList progressList = (ArrayList)progresses[timesheet];
                if(progressList.Count <= 0)
                    continue;

                foreach(TimesheetExpense exp in TimesheetExpenseFactory.GetFactory().GetTimesheetExpenses(e.Job, timesheet))
                {
                    foreach(CostItemProgress progress in progressList)
                    {
                        // Only details that already exist are touched; none are created here.
                        TimesheetExpenseDetail det = GetTimesheetExpenseDetail(e.Job, exp, progress);
                        if(det != null)
                            det.SetUnitOfMeasure();
                    }
                }
            }

            EndBatchOperation(e.Job);
        }

        /// <summary>
        /// Skips objects that are not CostItemProgress, including nulls from the cast, and
        /// progresses without a timesheet.
        /// </summary>
        private void AddCostItemProgress(CostItemProgress progress, Hashtable progressesByTimesheet)
        {
            if(progress == null)
                return;

            Timesheet timesheet = progress.Timesheet;
            if(timesheet == null)
                return;

            ArrayList progresses = (ArrayList)progressesByTimesheet[timesheet];
            if(progresses == null)
            {
                progresses = new ArrayList();
                progressesByTimesheet[timesheet] = progresses;
            }
            // Relies on the default comparison of CostItemProgress. For the list [p1, p3], adding
            // p2 gives BinarySearch -2, and ~(-2) = 1 inserts it between them; a progress that is
            // already present is skipped.
            int ix = progresses.BinarySearch(progress);
            if(ix < 0)
                progresses.Insert(~ix, progress);
        }

        public TimesheetExpenseDetail CreateTimesheetExpenseDetail(Job job, TimesheetExpense expense, CostItemProgress progress)
		{
			// Passing both expense and progress makes CreateCommand build a linked detail.
			return (TimesheetExpenseDetail)CreateBusinessObject(job, new CreateCommand(job, expense, progress),
                new GetCommand());
		}

        public TimesheetExpenseDetail CreateTimesheetExpenseDetail(Job job)
        {
            return (TimesheetExpenseDetail)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
        }

		public TimesheetExpenseDetail GetTimesheetExpenseDetail(Job job, Guid UID)
		{
			return (TimesheetExpenseDetail)GetBusinessObject(job, UID);
		}

        public TimesheetExpenseDetail GetTimesheetExpenseDetail(Job job, Guid expenseUID, Guid progressUID)
        {
            // Scans the expense's details one by one and returns the first whose
            // CostItemProgressUID matches, or null if none does.
            ArrayList expenseDetails = GetBusinessObjects(job, "TimesheetExpenseUID", expenseUID);

            foreach(TimesheetExpenseDetail detail in expenseDetails)
            {
                if(detail.CostItemProgressUID == progressUID)
                    return detail;
            }

            return null;
        }

        public TimesheetExpenseDetail GetTimesheetExpenseDetail(Job job, TimesheetExpense expense, CostItemProgress progress)
        {
            // Both arguments must be non-null because their UIDs are read directly.
            return GetTimesheetExpenseDetail(job, expense.UID, progress.UID);
        }

        public ArrayList GetTimesheetExpenseDetails(Job job, TimesheetExpense expense)
        {
            return GetBusinessObjects(job, "TimesheetExpenseUID", expense.UID);
        }

        /// <summary>
        /// Called per child by the expense factory's undelete. It reuses the existing detail for
        /// the pair if there is one, otherwise creates a blank detail linked to the given UIDs. It
        /// then restores the saved column values and requests recalculation.
        /// </summary>
        internal TimesheetExpenseDetail RestoreDeletedObject(Job job, UndeleteInfo undeleteInfo, Guid timesheetExpenseUID,
            Guid costItemProgressUID)
        {
            // Both factories are batched and the batches are closed in reverse order after the
            // restore and recalculation request.
            BeginBatchOperation(job);
            TimesheetExpenseFactory.GetFactory().BeginBatchOperation(job);

            TimesheetExpenseDetail det = GetTimesheetExpenseDetail(job, timesheetExpenseUID, costItemProgressUID);
            if(det == null)
            {
                det = CreateTimesheetExpenseDetail(job);
                det.TimesheetExpenseUID = timesheetExpenseUID;
                det.CostItemProgressUID = costItemProgressUID;
            }

            RestoreDeletedObjectCore(det, undeleteInfo, true);
            det.RequestRecalculation();                                        

            TimesheetExpenseFactory.GetFactory().EndBatchOperation(job);
            EndBatchOperation(job);

            return det;
        }

		public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{
			get { return false; }
		}

        /// <summary>
        /// Keeps the link UIDs out of the restore so the restored values cannot overwrite the
        /// expense and progress UIDs that RestoreDeletedObject set.
        /// </summary>
        protected override bool IsRestorableColumn(ColumnInfo columnInfo)
        {
            return base.IsRestorableColumn(columnInfo) &&
                columnInfo.mColumnName != "TimesheetExpenseUID" &&
                columnInfo.mColumnName != "CostItemProgressUID";
        }

		/// <summary>
		/// The factors table maps detail UIDs to double factors and is changed in place. If detail
		/// d1 of expense E has 1.1 and E also holds d2 and d3, then d2 and d3 get 1.1 too. If one
		/// expense's details carry different factors, whichever is read last in Hashtable order
		/// wins.
		/// </summary>
		protected override Hashtable ModifyConversionFactors(Job job, Hashtable factors)
		{
			Hashtable factorsByExpense = new Hashtable();

			// Obtain the set of expenses that contain the details that were converted.
			foreach(Guid detailUID in factors.Keys)
			{
				TimesheetExpenseDetail detail = GetTimesheetExpenseDetail(job, detailUID);
				// Details that cannot be found, or that have no expense, add nothing.
				if(detail != null)
				{
					TimesheetExpense expense = detail.TimesheetExpense;
					if(expense != null)
						factorsByExpense[expense] = factors[detailUID];
				}
			}			

			// Associate all details with the conversion factor, so that all fields will be updated.
			foreach(TimesheetExpense expense in factorsByExpense.Keys)
			{				
				// The unboxing cast requires the stored factor to be a double.
				double conversionFactor = (double)factorsByExpense[expense];

				foreach(TimesheetExpenseDetail detail in expense.ExpenseDetails)
					factors[detail.UID] = conversionFactor;
			}

			return factors;
        }

        protected override string InsertUpdateCommandTextWhereClause
        {
            get 
            {
                // Limits insert and update commands to rows whose timesheet, cost item progress
                // and expense rows all exist.
                return "TimesheetUID in (select UID from Timesheet) AND CostItemProgressUID in (select UID from CostItemProgress) AND TimesheetExpenseUID in (select UID from TimesheetExpenses)";
            }
        }

        public override bool HasSecurityFields
        {
            get { return true; }
        }

        #endregion // member methods
        #region protected interface

        protected class GetCommand : GetBusinessObjectCommand
        {
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private TimesheetExpense mExpense;
            private CostItemProgress mProgress;

            #region constructors

            /// <summary>
            /// Chains with nulls, so NewBusinessObject picks the unlinked constructor.
            /// </summary>
            public CreateCommand(Job job) : this(job, null, null)
            {
            }

            public CreateCommand(Job job, TimesheetExpense expense, CostItemProgress progress)
            {
                mJob = job;
                mExpense = expense;
                mProgress = progress;
            }

            #endregion // constructors

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // The linked constructor is used only when both are set; if only one is given, the
                // detail is created unlinked.
                if(mExpense != null && mProgress != null)
                    return new TimesheetExpenseDetail(mJob, mExpense, mProgress, (TimesheetExpenseDetailFactory)factory);
                else
                    return new TimesheetExpenseDetail(mJob, (TimesheetExpenseDetailFactory)factory);
            }

            public override bool IsAlwaysCreateNew
            {
                get { return true; }
            }
        }

        #endregion // protected interface
    }
}
