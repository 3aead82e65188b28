using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.ResourceServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// Factory for managing actions relating to timesheet expenses.
	/// </summary>
	public class TimesheetExpenseFactory : TSFactory, ITimesheetChildFactory, ICloudObsoleteFactory
    {
        #region class data

		private static readonly TimesheetExpenseFactory mInstance = new TimesheetExpenseFactory();

        #endregion // class data
        #region class methods

		/// <summary>
		/// Initializes the <see cref="TimesheetExpenseFactory"/> class by specifying the table within the database
		/// associated with it.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new TimesheetExpense(), "TimesheetExpenses");
            // Pairs each stored ExpenseType value with its localized display text. The stored
            // strings, such as "Ad-hoc", are the keys used by CreateTimesheetExpense.
            mInstance.AddLocalizedColumnValues("ExpenseType", new string[] {"Ad-hoc", UIContent.ExpenseTypeAdHoc,
				                                                           "Subcontract", UIContent.ExpenseTypeCostItemOrAccount,
			                                                               "Employee / Machine", UIContent.ExpenseTypeEmployeeMachine,
                                                                           "Resource", UIContent.ExpenseTypeResource});
		}

		#endregion // class methods
		#region member data

        private BusinessObjectFactory.BusinessObjectUidChangedHandler mCostItemProgressUidChangedHandler;
        private Dictionary<Guid, Guid> mCostItemProgressUidMap;
        private bool mSkipDetailCreation;

        private ArrayList mDirtyExpenses = new ArrayList();
        private int mRowNumberIndex = -1; //index into the column of the rownumbers in the business object data state

        #endregion // member data
        #region constructor

		private TimesheetExpenseFactory() 
		{ 
		}

        #endregion // constructor
        #region member methods

		/// <summary>
		/// Returns a reference to the timesheet expense factory.
		/// </summary>
		/// <returns>A reference to the timesheet expense factory.</returns>
		public static TimesheetExpenseFactory GetFactory()
		{
			return mInstance;
		}

        /// <summary>
        /// Performs after initialization operations.
        /// </summary>
        protected override void PostInit()
        {
            base.PostInit();

            // ResourceDescription is enabled or disabled according to ResourceUID and
            // IsResourceExpense.
            AddEnablingDependency("ResourceUID", new string[] {"ResourceDescription"});
            AddEnablingDependency("IsResourceExpense", new string[] {"ResourceDescription"});
        }

        /// <summary>
		/// Returns the type of object this factory is responsible for maintaining.
		/// </summary>
		/// <returns>A string representing the type of object this factory
		/// is a factory for.</returns>
		public override string ToString()
		{
			return "Timesheet Expense";
		}

        /// <summary>
        /// Gets the type of the register dialog for this factory,
        /// a register timesheet expense dialog in this case.
        /// </summary>
        /// <returns>The type of register timesheet expense dialog.</returns>
        public override Type GetRegisterDialogType()
        {
            return typeof(TimesheetExpenseRegisterDialog);
        }

        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
        {
            return new TimesheetExpenseFactoryActionConsumer(this);
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // A default expense needs a parent timesheet. Without one, null is returned and
            // nothing is created.
            Timesheet timesheet = DefaultParentBusinessObjects != null && DefaultParentBusinessObjects.Count > 0
                ? (Timesheet)DefaultParentBusinessObjects[0] : null;
            if(timesheet != null)
                return CreateTimesheetExpense(job, timesheet, "Ad-hoc");
            else
                return null;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new TimesheetExpense(job, columnValues, this);
        }

		/// <summary>
		/// Creates a new timesheet expense with the specified properties.
		/// </summary>
		/// <param name="job">The job to create the timesheet expense in.</param>
		/// <param name="timesheet">The timesheet the timesheet expense belongs to.</param>
		/// <param name="expenseType">The timesheet expense type.</param>
		/// <returns>The newly created timesheet expense.</returns>
		public TimesheetExpense CreateTimesheetExpense(Job job, Timesheet timesheet, string expenseType)
		{
			return (TimesheetExpense)CreateBusinessObject(job, new CreateCommand(job, timesheet, expenseType),
                new GetCommand());
		}

		/// <summary>
		/// Finds the timesheet expense with the given UID within the specified job.
		/// </summary>
		/// <param name="job">The job to look for the timesheet expense in.</param>
		/// <param name="UID">The UID to look for.</param>
		/// <returns>The timesheet expense with the given UID, if it exists within the given job; otherwise, <c>null</c>.</returns>
		public TimesheetExpense GetTimesheetExpense(Job job, Guid UID)
		{
			return (TimesheetExpense)GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Gets a sorted list of the timesheet expenses within the specified job and timesheet.
		/// </summary>
		/// <param name="job">The job containing the desired timesheet expenses.</param>
		/// <param name="timesheet">The timesheet containing the desired timesheet expenses.</param>
		/// <returns>The sorted list of expenses within the given timesheet.</returns>
		public ArrayList GetTimesheetExpenses(Job job, Timesheet timesheet)
		{
			// The result is copied into a new list before sorting, so sorting by RowNumber leaves
			// the factory's own list untouched.
			ArrayList expenses = new ArrayList(GetBusinessObjects(job, "TimesheetUID", timesheet.UID));

			expenses.Sort(BusinessObjectFieldComparer.RowNumberComparer);

			return expenses;
		}

		protected override void CacheColumnIndices()
		{
			base.CacheColumnIndices();

			mTimesheetUIDColumnIndex = (int)mColumnValueIndices["TimesheetUID"];
		}

        internal protected bool SkipDetailCreation
        {
            get { return mSkipDetailCreation; }
            set { mSkipDetailCreation = value; }
        }

        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);

            if(job.IsLibraryJob)
            {
                // Subscribes once to the static UID-changed event and starts the old-to-new UID
                // map that RestoreDeletedObject uses to resolve moved cost item progresses.
                if(mCostItemProgressUidChangedHandler == null)
                {
                    mCostItemProgressUidChangedHandler = new BusinessObjectFactory.
                        BusinessObjectUidChangedHandler(HandleCostItemProgressUidChanged);
                    BusinessObjectFactory.BusinessObjectUidChanged += mCostItemProgressUidChangedHandler;

                    mCostItemProgressUidMap = new Dictionary<Guid, Guid>();
                }
            }
        }

        public override void HandleJobClosing(Job job)
        {
            base.HandleJobClosing(job);

            // Unsubscribes from the static event and drops the map. A later PostJobLoaded
            // subscribes again and starts an empty map.
            if(job.IsLibraryJob && mCostItemProgressUidChangedHandler != null)
            {
                BusinessObjectFactory.BusinessObjectUidChanged -= mCostItemProgressUidChangedHandler;

                mCostItemProgressUidChangedHandler = null;
                mCostItemProgressUidMap = null;
            }
        }

        /// <summary>
        /// Dirty expenses are recalculated when the outer batch ends. Both factories are batched
        /// around the loop so changes from the recalculation are also deferred. The list is
        /// cleared, so expenses marked dirty during recalculation are not processed again here.
        /// </summary>
        protected override void EndBatchOperationEx(Job job)
        {
            if(job.IsLibraryJob && mDirtyExpenses.Count > 0)
            {
                BeginBatchOperation(job);
                TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(job);

                foreach(TimesheetExpense expense in mDirtyExpenses)
                    expense.Recalculate();

                mDirtyExpenses.Clear();

                TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(job);
                EndBatchOperation(job);
            }
        }

        /// <summary>
        /// Wrapping the insert in a batch makes sure EndBatchOperationEx runs, and the dirty
        /// expense is recalculated, even when no outer batch is open.
        /// </summary>
        internal void SetExpenseDirty(TimesheetExpense expense)
        {
            BeginBatchOperation(expense.JobAttachedTo);
                        
            //Insert the expense so that the order of sorted items is maintained.
            int ix = mDirtyExpenses.BinarySearch(expense);
            // Sorted insert through BinarySearch keeps each expense in the list only once.
            if(ix < 0)
                mDirtyExpenses.Insert(~ix, expense);

            EndBatchOperation(expense.JobAttachedTo);
        }

        private void HandleCostItemProgressUidChanged(Job job, BusinessObjectFactory factory, Guid oldUID,
            Guid newUID)
        {
            // Records only real UID changes of cost item progresses in library jobs. Later changes
            // of the same old UID overwrite earlier ones.
            if(job.IsLibraryJob && factory.Equals(CostItemProgressFactory.GetFactory()) && newUID != oldUID)
                mCostItemProgressUidMap[oldUID] = newUID;
        }

        #region IBidBuildChildFactory Members

        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            InsertActionFlags action = (InsertActionFlags)0;
            
            // Only moving an expense into a timesheet that can create expenses is allowed, whether
            // dropped on the timesheet or on another expense in it. Everything else returns no
            // action.
            if (source is TimesheetExpense)
            {
                Timesheet timesheet = null;

                if (dest is Timesheet)
                    timesheet = (Timesheet)dest;
                else if (dest is TimesheetExpense)
                    timesheet = ((TimesheetExpense)dest).Timesheet;

                if (timesheet != null && timesheet.CanCreateExpenses)
                    action = InsertActionFlags.Move;
            }

            return action;
        }

        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects,
            InsertActionFlags action, Hashtable userResponses)
        {
            //no children are inserted into a timesheet expense so no copying and renumbering
            //is necessary - simply clone the timesheet expense information into the parent timesheet

            ArrayList insertedObjects = new ArrayList();
            // curRowNumber is set only when dropping onto an expense. Dropped expenses then take
            // that expense's row number and the ones after it. Otherwise row numbers are left as
            // they are.
            bool move = (action & InsertActionFlags.Move) > 0;
            int curRowNumber = -1;

            foreach (object obj in objects)
            {
                foreach (object parentObj in parentObjects)
                {
                    Timesheet parentTimesheet = parentObj as Timesheet;

                    if (parentObj is TimesheetExpense)
                    {
                        parentTimesheet = ((TimesheetExpense)parentObj).Timesheet;
                        curRowNumber = ((TimesheetExpense)parentObj).RowNumber;
                    }

                    if (parentTimesheet != null && obj is TimesheetExpense)
                    {
                        TimesheetExpense newExpense = null;
                        TimesheetExpense oldExpense = (TimesheetExpense) obj;

                        // Moving within the same timesheet reuses the object and only its row
                        // number changes. Any other case clones the expense into the target
                        // timesheet.
                        if(move && oldExpense.Timesheet == parentTimesheet)
                        {
                            // should be the same job...
                            newExpense = oldExpense;
                        }
                        else
                        {
                            bool overridden;

                            newExpense = (TimesheetExpense) oldExpense.CloneTo(job, move, out overridden,
                                                               "TimesheetUID", parentTimesheet);
                        }

                        if (newExpense != null)
                        {
                            // change renumber according to parent
                            if(curRowNumber > -1)
                                newExpense.RowNumber = curRowNumber++;

                            // Moved expenses are not reported as inserted, so only copies are
                            // returned.
                            if (!move)
                                insertedObjects.Add(newExpense);
                        }
                    }
                }
            }

            return insertedObjects;
        }

        #endregion

        protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
        {
            // All undelete infos are assumed to belong to the first one's job. An empty list
            // throws here.
            Job job = ((UndeleteInfo)undeleteInfos[0]).Job;

            // The finally block keeps the batch counts balanced even if one restore throws.
            try
            {
                BeginBatchOperation(job);
                TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(job);

                foreach(UndeleteInfo undeleteInfo in undeleteInfos)
                    RestoreDeletedObject(undeleteInfo);
            }
            finally
            {
                TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(job);
                EndBatchOperation(job);
            }
        }

        private void RestoreDeletedObject(UndeleteInfo undeleteInfo)
        {
            Job job = undeleteInfo.Job;
            object[] columnValues = undeleteInfo.ColumnValues;

            Guid timesheetUID = (Guid) columnValues[(int) mColumnValueIndices["TimesheetUID"]];
            Timesheet timesheet = TimesheetFactory.GetFactory().GetTimesheet(job, timesheetUID);

            string expenseType = (string) columnValues[(int) mColumnValueIndices["ExpenseType"]];
            // A new expense is created with the saved type and then overwritten with the saved
            // values. A missing timesheet gives a null parent.
            TimesheetExpense expense = CreateTimesheetExpense(job, timesheet, expenseType);

            RestoreDeletedObjectCore(expense, undeleteInfo, false);

            TimesheetExpenseDetailFactory detailFactory = TimesheetExpenseDetailFactory.GetFactory();

			// restore child details
			foreach(UndeleteInfo detailUndeleteInfo in undeleteInfo.ChildUndeleteInfos)
			{
				// The map redirects a detail to the new UID of a cost item progress whose UID
				// changed after the delete.
				Guid costItemProgressUID = BusinessObjectFactory.RestoreParentObjectUID(mCostItemProgressUidMap,
                    detailUndeleteInfo, detailFactory, "CostItemProgressUID");

				detailFactory.RestoreDeletedObject(job, detailUndeleteInfo, 
                    expense.UID, costItemProgressUID);
			}
        }

        protected override string InsertUpdateCommandTextWhereClause
        {
            get 
            {
                // Expenses are only written when their timesheet exists.
                return "TimesheetUID in (select UID from Timesheet)";
            }
        }

        protected internal override void PostSave(SqlConnection connection, TransactionWrapper transaction,
            ArrayList addedBusinessObjectDataStates, ArrayList updatedBusinessObjectDataStates,
            ArrayList deletedBusinessObjectUids)
        {
            // renumbering must occur after all the updates(that may have changed the row numbers).
            if (updatedBusinessObjectDataStates != null)
            {
                #region (caching row number index)

                // cache the index into the row numbers
                if(mRowNumberIndex < 0)
                {
                    // Finds the RowNumber position among the command columns once, then caches it.
                    // If there is no such column the index stays -1 and the row-number check
                    // fails.
                    for (int i=0; mRowNumberIndex < 0 && i < DatabaseCommandColumnInfos.Length; i++)
                    {
                        if (DatabaseCommandColumnInfos[i].mColumnName == "RowNumber")
                            mRowNumberIndex = i;
                    }
                }
                #endregion 

                #region (detecting a renumber)

                // determine if an object was inserted or deleted, or if the row number for an object was changed.
                // if any of those are true, renumber all the rows in this timesheet accordingly.
                bool renumber = false;

                if((addedBusinessObjectDataStates != null && addedBusinessObjectDataStates.Count > 0) ||
                    (deletedBusinessObjectUids != null && deletedBusinessObjectUids.Count > 0))
                {
                    renumber=true;
                }
                else
                {
                    foreach (BusinessObjectDataState dataState in updatedBusinessObjectDataStates)
                    {
                        // has the row number been changed
                        if(BusinessObject.GetColumnStates(mColumnValueIndices.Count,
                            dataState.ColumnStates)[mRowNumberIndex])
                        {
                            renumber = true;
                            break;
                        }
                    }
                }

                #endregion

                #region (calling the stored procedure to update)

                //pass it to the store proc to renumber the expenses
                if (renumber)
                {
                    using (SqlCommand renumberCommand = DataAccessManager.CreateSqlCommand())
                    {
                        // The stored procedure takes no parameters, so it renumbers in the
                        // database on the same connection and transaction as the save.
                        renumberCommand.CommandText = "spRenumberTimesheetExpenses";
                        renumberCommand.CommandType = CommandType.StoredProcedure;
                        renumberCommand.Connection = connection;
                        if (transaction != null)
                            transaction.Assign(renumberCommand);

                        renumberCommand.ExecuteNonQuery();
                    }
                }
                #endregion
            }
        }

		public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{
			get { return true; }
		}

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Data saved before 2005.2 may have null row numbers. If any live expense in a
            // timesheet has a null, all its live expenses are numbered 1, 2, 3 in the order Select
            // returns them.
            if(UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.2"))
            {
                foreach(DataRow timesheetRow in table.DataSet.Tables[TimesheetFactory.GetFactory().TableName].Rows)
                {
                    if(timesheetRow.RowState == DataRowState.Deleted || timesheetRow.RowState == DataRowState.Detached)
                        continue;

                    // The filter is built from the timesheet UID text, so it matches on the Guid's
                    // string form.
                    DataRow[] expenseRows = table.Select("TimesheetUID='" + timesheetRow["UID"] + "'");

                    bool nullFound = false;
                    for(int i = 0; !nullFound && i < expenseRows.Length; i++)
                    {
                        if(expenseRows[i].RowState == DataRowState.Deleted || expenseRows[i].RowState == DataRowState.Detached)
                            continue;

                        if(Convert.IsDBNull(expenseRows[i]["RowNumber"]))
                        {
                            nullFound = true;
                        }
                    }

                    if(nullFound)
                    {
                        int lastUsedRowNumber = 0;

                        for(int i = 0; i < expenseRows.Length; i++)
                        {
                            if(expenseRows[i].RowState == DataRowState.Deleted || expenseRows[i].RowState == DataRowState.Detached)
                                continue;

                            expenseRows[i]["RowNumber"] = ++lastUsedRowNumber;
                        }
                    }
                }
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
            private Timesheet mTimesheet;
            private string mExpenseType;

            public CreateCommand(Job job, Timesheet timesheet, string expenseType)
            {
                mJob = job;
                mTimesheet = timesheet;
                mExpenseType = expenseType;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new TimesheetExpense(mJob, mTimesheet, mExpenseType, (TimesheetExpenseFactory)factory);
            }

            public override bool IsAlwaysCreateNew
            {
                get { return true; }
            }
        }

        #endregion // protected interface
    }
}
