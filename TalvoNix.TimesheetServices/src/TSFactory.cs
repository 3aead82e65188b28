/*
 * Base factory for timesheet objects and timesheet child objects, which are kept local to the
 * client and written to the database through staging tables. It tracks the grid views built on it,
 * so that a job's views can be put in find mode and later reset together. For reads,
 * GetObjectColumnValues turns the rows of a SqlCommand into column-value arrays laid out by
 * ColumnInfos. CreateObjects then turns those arrays into registered TSObjects, reusing or
 * replacing existing instances and unregistering children that were not returned. For saves,
 * CopyIntoStagingTables bulk-copies deleted UIDs into _TW_D_ tables and added rows into _TW_I_
 * tables, tagging them with one transaction UID, and CopyFromStagingTable then applies them to the
 * real table using the statements that BuildInsertCommandText prepares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// Shared base for the timesheet factory and its child factories. A subclass acts as a child
	/// when it implements ITimesheetChildFactory, and that changes how CreateObjects,
	/// RemoveOrphans, OnRecordDirtied and TableAlias behave.
	/// </summary>
	public abstract class TSFactory : BusinessObjectFactory
	{
		protected TSFactory()
			: base()
		{
		}

        #region Views

        // The grid views of this factory's objects, so that a bulk rebuild of the timesheets
        // (GetTimesheetDataWork) holds their updates and resets them once at the end.
        private readonly List<BusinessObjectView> mViews = new List<BusinessObjectView>();

        /// <summary>
        /// Only BusinessObjectViews whose Factory is this instance are recorded, and any other view
        /// is ignored. Disposed views are pruned on each add, so the list does not keep closed
        /// grids. The lock guards mViews against add and GetViews calls running at the same time.
        /// </summary>
        public override void HandleBusinessObjectViewCreated(IHDObjectView view)
        {
            base.HandleBusinessObjectViewCreated(view);
            BusinessObjectView businessObjectView = view as BusinessObjectView;
            if (businessObjectView != null && view.Factory == this)
            {
                lock (mViews)
                {
                    mViews.RemoveAll(v => v.IsDisposed);
                    mViews.Add(businessObjectView);
                }
            }
        }

        /// <summary>
        /// Returns a new list built under the lock, so callers can iterate it while other views are
        /// being added.
        /// </summary>
        private List<BusinessObjectView> GetViews(Job job)
        {
            lock (mViews)
            {
                return mViews.FindAll(v => !v.IsDisposed && v.Job == job);
            }
        }

        /// <summary>
        /// Holds the updates of the job's views of this factory until OnViewsReset.
        /// </summary>
        public void OnViewsSuspended(Job job)
        {
            foreach (BusinessObjectView view in GetViews(job))
            {
                view.IsFindMode = true;
            }
        }

        /// <summary>
        /// Lets the job's views of this factory follow it again and reads their rows anew.
        /// </summary>
        public void OnViewsReset(Job job)
        {
            foreach (BusinessObjectView view in GetViews(job))
            {
                // Find mode is cleared before the rows are read again. Calling this without an
                // earlier OnViewsSuspended simply rereads the views' items.
                view.IsFindMode = false;
                view.ResetItems();
            }
        }

        #endregion

        #region "Db Methods"

		/// <summary>
		/// Name passed to GetDatabaseConnection whenever this factory opens its own connection.
		/// </summary>
		protected const string mDatabaseName = "HDLibrary";
        /// <summary>
        /// Column of the staging tables that tags the rows of one save. CopyFromStagingTable only
        /// touches rows carrying the current save's value.
        /// </summary>
        protected const string TransactionUidColumnName = "TransactionUID";

		/// <summary>
		/// Static, so it is shared by every TSFactory subclass. CanSave returns true only while it
		/// is set.
		/// </summary>
		protected static bool mIsPreparingToSave;

        /// <summary>
        /// Both strings are built in BuildInsertCommandText and still contain a {0} placeholder
        /// that is replaced by the table name when they are used.
        /// </summary>
        private string mInsertFromBulkCommandText;
        private string mInsertIntoBulkCommandText;
 
        #endregion

        private ColumnInfo[] mBulkCopyColumns;
        /// <summary>
        /// Built once per factory from the columns of the staging table _TW_I_{TableName}, in their
        /// column order. Each column this factory knows gets a new ColumnInfo copy, so the
        /// renumbering below leaves ColumnInfos untouched. TransactionUID, when the factory has no
        /// column of that name, is appended last, and other unknown columns are skipped. Example:
        /// staging columns UID, TimesheetUID, TransactionUID, Hours become UID=0, TimesheetUID=1,
        /// Hours=2, TransactionUID=3. The result is cached, so later schema changes are not picked
        /// up.
        /// </summary>
        public ColumnInfo[] BulkCopyColumns
        {
            get
            {
                if (mBulkCopyColumns == null)
                {
                    List<ColumnInfo> columnInfos = new List<ColumnInfo>();
                    ColumnInfo columnInfo = null;

                    // A separate connection is opened for this schema lookup, outside any save
                    // transaction.
                    using (SqlConnection connection = DataAccessManager.GetDatabaseConnection(mDatabaseName, true, false) )
                    {
                        using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                        {
                            command.CommandText = string.Format("select c.name FROM dbo.syscolumns c inner join dbo.sysobjects t on c.id = t.id where t.name = '_TW_I_{0}' order by c.colorder", TableName);
                            command.Connection = connection;

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    string columnName = reader.GetString(0);

                                    if (!string.IsNullOrEmpty(columnName))
                                    {
                                        ColumnInfo currInfo = GetColumnInfo(columnName);

                                        if (currInfo != null)
                                        {
                                            ColumnInfo newInfo = new ColumnInfo(this, currInfo.mColumnName, currInfo.mDatabaseColumn, currInfo.mPropertyInfo, currInfo.mIndexerPropertyInfo, currInfo.mIndex);
                                            columnInfos.Add(newInfo);
                                        }
                                        else if (columnName == TransactionUidColumnName)
                                        {
                                            columnInfo = new ColumnInfo(this, new DatabaseColumn(TransactionUidColumnName, SqlDbType.UniqueIdentifier, 16), null);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (columnInfo != null)
                    {
                        columnInfos.Add(columnInfo);
                    }

                    // mColumnIndex is rewritten to each column's position in this array, not its
                    // position in the factory's value arrays.
                    for (int i = 0; i < columnInfos.Count; i++)
                    {
                        columnInfos[i].mColumnIndex = i;
                    }

                    mBulkCopyColumns = columnInfos.ToArray();
                }

                return mBulkCopyColumns;
            }
        }

        private string[] mBulkCopyColumnNames;
        /// <summary>
        /// Names in the same order as BulkCopyColumns, so position i names BulkCopyColumns[i].
        /// </summary>
        public string[] BulkCopyColumnNames
        {
            get
            {
                if (mBulkCopyColumnNames == null)
                {
                    mBulkCopyColumnNames = new string[BulkCopyColumns.Length];
                    for (int i = 0; i < BulkCopyColumns.Length; i++)
                    {
                        mBulkCopyColumnNames[i] = BulkCopyColumns[i].mColumnName;
                    }
                }

                return mBulkCopyColumnNames;
            }
        }

        private List<SqlBulkCopyColumnMapping> mBulkCopyColumnMappings;
        /// <summary>
        /// Each staging column is mapped to a column of the same name. The data reader's column
        /// names must therefore match the staging table exactly.
        /// </summary>
        public List<SqlBulkCopyColumnMapping> BulkCopyColumnMappings
        {
            get
            {
                if (mBulkCopyColumnMappings == null)
                {
                    mBulkCopyColumnMappings = new List<SqlBulkCopyColumnMapping>();
                    foreach (string columnName in BulkCopyColumnNames)
                    {
                        mBulkCopyColumnMappings.Add(new SqlBulkCopyColumnMapping(columnName, columnName));
                    }
                }

                return mBulkCopyColumnMappings;
            }
        }

        private Dictionary<string, int> mBulkCopyColumnIndexes;
        /// <summary>
        /// Maps each staging column name to its position in BulkCopyColumns. Add throws on a
        /// repeated name, but syscolumns lists each name only once per table.
        /// </summary>
        public Dictionary<string, int> BulkCopyColumnIndexes
        {
            get
            {
                if (mBulkCopyColumnIndexes == null)
                {
                    mBulkCopyColumnIndexes = new Dictionary<string, int>();
                    foreach (ColumnInfo columnInfo in BulkCopyColumns)
                    {
                        mBulkCopyColumnIndexes.Add(columnInfo.mColumnName, columnInfo.mColumnIndex);
                    }
                }

                return mBulkCopyColumnIndexes;
            }
        }

        private Dictionary<int, int> mBulkCopyColumnIndexes2;
        /// <summary>
        /// Maps a position in the bulk-copy row to the index of the same column in
        /// mColumnValueIndices, or to -1 when that name is not found there. Following the earlier
        /// example, Hours at position 2 maps to its value-array index, and TransactionUID at
        /// position 3 maps to -1 unless the factory defines such a column.
        /// </summary>
        public Dictionary<int, int> BulkCopyColumnIndexes2
        {
            get
            {
                if (mBulkCopyColumnIndexes2 == null)
                {
                    mBulkCopyColumnIndexes2 = new Dictionary<int, int>();
                    foreach (KeyValuePair<string, int> pair in BulkCopyColumnIndexes)
                    {
                        if (mColumnValueIndices.ContainsKey(pair.Key))
                        {
                            mBulkCopyColumnIndexes2[pair.Value] = (int)mColumnValueIndices[pair.Key];
                        }
                        else
                        {
                            mBulkCopyColumnIndexes2[pair.Value] = -1;
                        }
                    }
                }

                return mBulkCopyColumnIndexes2;
            }
        }

		public virtual bool IsTSChild
		{
			// True for factories implementing ITimesheetChildFactory, and subclasses may override
			// it. TableAlias uses it to pick "tc" instead of "t".
			get { return this is JobServices.ITimesheetChildFactory; }
		}

		public virtual string GetDatabaseColumnName(string columnName)
		{
            return columnName;
		}

		public virtual bool CanSortColumn(string columnName)
		{
			return true;
		}

		public virtual bool CanGroupColumn(string columnName)
		{
			return true;
		}

		public virtual string GetCustomTableAlias(string columnName)
		{
			return null;
		}

		/// <summary>
		/// When GetCustomTableAlias returns null or empty, the factory-wide TableAlias is used
		/// instead.
		/// </summary>
		public virtual string GetTableAlias(string columnName)
		{
			string customAlias = GetCustomTableAlias(columnName);
			if (string.IsNullOrEmpty(customAlias))
			{
				return TableAlias;
			}
			return customAlias;
		}

        /// <summary>
        /// Position of the TimesheetUID column in the column-value arrays, -1 until a subclass sets
        /// it. For child factories, CreateObjects reads objectValues at this index, so it must be
        /// set before that runs.
        /// </summary>
        protected int mTimesheetUIDColumnIndex = -1;

        /// <summary>
        /// After the base handling, a child object whose RecordState is still Unchanged is
        /// registered with the timesheet factory under its timesheet UID. Timesheet objects
        /// themselves and objects that are already changed are not passed on.
        /// </summary>
        protected override void OnRecordDirtied(BusinessObject bo)
        {
            base.OnRecordDirtied(bo);
            TSObject tso = bo as TSObject;
            if ((this is JobServices.ITimesheetChildFactory) && tso != null && tso.RecordState == BusinessObjectState.Unchanged)
            {
                TimesheetFactory.GetFactory().AddDirtyChild(tso.GetTimesheetUID(), tso);
            }
        }

		#region "Factory Methods"
		public override bool IsExcelLinkingAllowed
		{
			get { return false; }
		}

        protected override object PreDeleteBusinessObjects(Job job, ArrayList businessObjects)
        {
            return base.PreDeleteBusinessObjects(job, businessObjects);
        }

        public override bool HandleJobIsDirty(JobIsDirtyEventArgs args)
        {
            // The dirty flag from the event arguments is returned unchanged.
            return args.IsDirty;
        }

        public override bool CanCacheSelectionRegister
        {
            get
            {
                return false;
            }
        }


        #endregion

        /// <summary>
        /// Runs the command and returns one object[] per data row, indexed by each ColumnInfo's
        /// mColumnIndex. When getTotalCount is set, the first column of the first row is read as
        /// the total count and reading moves on to the next result set. A maxObjectCount of zero or
        /// less reads every row. With a null connection the method opens its own connection and
        /// transaction, commits and closes them itself. Otherwise the caller's connection and
        /// transaction are used and left open. On any failure the partial list is cleared and an
        /// ApplicationException is thrown.
        /// </summary>
        public List<object[]> GetObjectColumnValues(SqlConnection connection, TransactionWrapper transaction, SqlCommand command, int maxObjectCount, bool getTotalCount, out int totalCount)
        {
            // Checked before any connection is opened or used.
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                throw new DatabaseAccessNotAllowedException();
            }

			totalCount = 0;
            // True when no count is wanted, so the very first row is treated as data.
            bool totalCountRetrieved = !getTotalCount;

            List<object[]> objectColumnsValues = new List<object[]>();
            try
            {
                bool connectionWasNull = connection == null;

                if (connectionWasNull)
                {
                    connection = DataAccessManager.GetDatabaseConnection(mDatabaseName, true, false);
                }

                try
                {
                    if (connectionWasNull)
                    {
                        transaction = DataAccessManager.BeginTransaction(connection);
                    }

                    command.Connection = connection;

                    if (transaction != null)
                    {
                        transaction.Assign(command);
                    }
                    
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        ColumnInfo[] returnedColumns = null;

                        while (dr.Read())
                        {
                            if (!totalCountRetrieved)
                            {
                                totalCount = dr.GetInt32(0); // Get the total count - it will be the column in the first recordset
                                totalCountRetrieved = true;
                                if (!dr.NextResult()) // Advance to the next recordset if it exists
                                {
                                    // When there is no second result set, only the count is
                                    // returned and the list stays empty.
                                    break;
                                }
                            }
                            else
                            {
                                // Checked before a row is added, so exactly maxObjectCount rows
                                // come back. Example: with 50, the 51st read stops the loop
                                // without adding that row.
                                if (maxObjectCount > 0 && objectColumnsValues.Count >= maxObjectCount)
                                {
                                    break;
                                }

                                // The mapping from reader columns to ColumnInfo is resolved once,
                                // from the column names of the first data row. Columns this
                                // factory does not know resolve to null and are dropped.
                                if (returnedColumns == null)
                                {
                                    returnedColumns = new ColumnInfo[dr.FieldCount];
                                    for (int i = 0; i < returnedColumns.Length; i++)
                                    {
                                        returnedColumns[i] = GetColumnInfo(dr.GetName(i));
                                    }
                                }

                                // Slots for factory columns that the query did not return stay
                                // null.
                                object[] resultObjectColumns = new object[ColumnInfos.Length];
                                object[] resultDatabaseColumns = new object[returnedColumns.Length];
                                dr.GetValues(resultDatabaseColumns);

                                for (int i = 0; i < returnedColumns.Length; i++)
                                {
                                    ColumnInfo columnInfo = returnedColumns[i];
                                    if (columnInfo != null)
                                    {
                                        object databaseColumnValue = resultDatabaseColumns[i];
                                        // Both DBNull and any value equal to the column's default
                                        // are replaced by the DefaultValue object itself. For
                                        // example, a NULL in the database reads as the column's
                                        // default.
                                        if (Convert.IsDBNull(databaseColumnValue) || Object.Equals(databaseColumnValue, columnInfo.DefaultValue))
                                        {
                                            databaseColumnValue = columnInfo.DefaultValue;
                                        }

                                        resultObjectColumns[columnInfo.mColumnIndex] = databaseColumnValue;
                                    }
                                }

                                objectColumnsValues.Add(resultObjectColumns);
                            }
                        }
                    }
                }
                finally
                {
                    // This runs whether reading succeeded or not, but only when the method opened
                    // the connection itself. The transaction it began is committed, a commit
                    // failure is only logged, and the inner finally always closes the connection.
                    if (connectionWasNull)
                    {
                        try
                        {
                            DataAccessManager.CommitTransaction(transaction);
                        }
                        catch (SqlException see)
                        {
							LogManager.LogSqlException(see, command.CommandText);
                        }
                        catch (InvalidOperationException ioe)
                        {
                            // An InvalidOperationException carrying this completed-transaction
                            // message is ignored. Any other is logged.
                            if (ioe.Message.IndexOf("This TransactionWrapper has completed; it is no longer usable") < 0)
                            {
                                LogManager.Log(ioe);
                            }
                        }
                        finally
                        {
                            DataAccessManager.CloseDatabaseConnection(connection);
                        }
                    }
                }
            }
            catch (SqlException se)
            {
				// The SqlException is logged with the command text and rethrown wrapped, so
				// callers see an ApplicationException in both catch paths.
				LogManager.LogSqlException(se, command.CommandText);
				objectColumnsValues.Clear();
				throw new ApplicationException(se.Message, se);
            }
            catch (Exception e)
            {
				LogManager.Log(Level.Error, "Exception: {0} Command: {1}", e, command);
				objectColumnsValues.Clear();
				throw new ApplicationException(e.Message, e);
            }

            return objectColumnsValues;
        }

		#region "Invoked by TimesheetFactory.CreateObjects()"

		/// <summary>
		/// Builds TSObjects from data states. timesheetUids and objectUids2Keep must be sorted
		/// ascending, because they are searched with BinarySearch. An existing instance with the
		/// same UID is refreshed through SetColumnValues only when its UID is in objectUids2Keep.
		/// Otherwise it is unregistered and a new object is created. Everything runs inside a
		/// BatchHelper over all timesheet and child factories. For child factories, each timesheet
		/// that received rows then loses any registered child not among them. Timesheets with no
		/// rows in this call keep their children.
		/// </summary>
		protected internal List<TSObject> CreateObjects(Job job, ArrayList businessObjectDataStates, List<Guid> objectUids2Keep, List<Guid> timesheetUids)
		{
			// A null or empty input returns an empty list, and nothing is unregistered.
			if (businessObjectDataStates == null || businessObjectDataStates.Count == 0)
			{
				return new List<TSObject>();
			}

            List<BusinessObjectFactory> tsFactories = new List<BusinessObjectFactory>();
            foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
            {
                if (factory is JobServices.ITimesheetFactory || factory is JobServices.ITimesheetChildFactory)
                {
                    tsFactories.Add(factory);
                }
            }

			List<TSObject> tsObjects = new List<TSObject>(businessObjectDataStates.Count);
            // A null or empty timesheetUids means every row is used, with no filter.
            bool doTimesheetUidCheck = (this is JobServices.ITimesheetChildFactory) && timesheetUids != null && timesheetUids.Count > 0;
            using (BatchHelper batchHelper = new BatchHelper(job, tsFactories.ToArray()))
			{
				// Keep track of the TimsheetUIDs that have children created, so
				// that we can remove any children that are no longer valid.
                Dictionary<Guid, List<Guid>> timesheetUid2ChildTsUids = null;

                foreach (BusinessObjectDataState businessObjectDataState in businessObjectDataStates)
				{
					object[] objectValues = businessObjectDataState.ColumnValues;
                    // The timesheet factory uses Guid.Empty here. A child factory casts the value
                    // at mTimesheetUIDColumnIndex, which therefore has to hold a Guid.
                    Guid timesheetUid = (this is JobServices.ITimesheetChildFactory) ? (Guid)objectValues[mTimesheetUIDColumnIndex] : Guid.Empty;
                    if (!doTimesheetUidCheck || timesheetUids.BinarySearch(timesheetUid) >= 0)
					{
						Guid uid = (Guid)objectValues[mKeyColumnIndex];
						TSObject tsObject = (TSObject)GetBusinessObject(job, uid);
						if (tsObject != null)
						{
							// A null objectUids2Keep keeps no instance, so every existing object
							// is replaced by a new one.
							if (objectUids2Keep == null || objectUids2Keep.BinarySearch(uid) < 0)
							{
								UnregisterTSObject(tsObject);
								tsObject = null;
							}
						}

						if (tsObject == null)
						{
							tsObject = (TSObject)CreateBusinessObject(job, objectValues);
						}
						else
						{
							tsObject.SetColumnValues(objectValues);
						}
						tsObjects.Add(tsObject);

						if (this is JobServices.ITimesheetChildFactory)
						{
                            // Keep track of the TimsheetUIDs that have children created, so
                            // that we can remove any children that are no longer valid.

                            if (timesheetUid2ChildTsUids == null)
                            {
                                timesheetUid2ChildTsUids = new Dictionary<Guid, List<Guid>>();
                            }

                            List<Guid> childTsUids;
                            // Each timesheet's list is kept sorted by inserting at ~index, so
                            // BinarySearch works both here and in the cleanup, and a repeated UID
                            // is added only once. Example: with [A,C] and uid B, BinarySearch
                            // returns -2, so B is inserted at 1, giving [A,B,C].
                            if (!timesheetUid2ChildTsUids.TryGetValue(timesheetUid, out childTsUids) || childTsUids == null)
                            {
                                childTsUids = new List<Guid>();
                                timesheetUid2ChildTsUids[timesheetUid] = childTsUids;
                            }

                            int index = childTsUids.BinarySearch(uid);
                            if (index < 0)
                            {
                                childTsUids.Insert(~index, uid);
                            }
						}
					}
				}

                // Remove any children that are no longer valid
                if (timesheetUid2ChildTsUids != null)
                {
                    foreach (KeyValuePair<Guid, List<Guid>> kvp in timesheetUid2ChildTsUids)
                    {
                        Guid timesheetUid = kvp.Key;
                        List<Guid> childTsUids = kvp.Value;

                        // The children are copied into a new ArrayList, so the loop walks a fixed
                        // list while children are unregistered.
                        ArrayList childTsObjects = new ArrayList(GetBusinessObjects(job, "TimesheetUID", timesheetUid));
                        foreach (TSObject childTsObject in childTsObjects)
                        {
                            if (childTsUids.BinarySearch(childTsObject.UID) < 0)
                            {
                                UnregisterTSObject(childTsObject);
                            }
                        }
                    }
                }
			}

			return tsObjects;
		}

        /// <summary>
        /// Only child factories act here: every registered object whose TimesheetUID is not in
        /// timesheetUids is unregistered. The caller's array is sorted in place. An empty array
        /// orphans every child. Orphans are collected first and removed afterwards, so the registry
        /// is not changed while it is being walked.
        /// </summary>
        protected internal void RemoveOrphans(Job job, Guid[] timesheetUids)
        {
            if (timesheetUids == null)
            {
                // on error of core database load then timesheetuids will be null
                return;
            }

            if (this is JobServices.ITimesheetChildFactory)
            {
                Array.Sort(timesheetUids);
    
                List<TSObject> orphanObjects = new List<TSObject>();
                foreach (TSObject obj in GetBusinessObjects(job))
                {
                    Guid timesheetUID = obj.GetColumnGuid("TimesheetUID");
                    if (Array.BinarySearch(timesheetUids, timesheetUID) < 0)
                    {
                        orphanObjects.Add(obj);
                    }
                }

                foreach (TSObject orphanObject in orphanObjects)
                {
                    UnregisterTSObject(orphanObject);
                }
            }
        }

        #endregion

		#region UnregisterTSObject(s)
		/// <summary>
		/// A null object is ignored. Otherwise the object leaves the instance registry and its
		/// events are detached before its deleted notification is raised.
		/// </summary>
		protected internal void UnregisterTSObject(TSObject tsObject)
		{
			if (tsObject != null)
			{
				UnregisterBusinessObjectInstance(tsObject, tsObject.UID);
				UnregisterBusinessObjectEvents(tsObject);
				tsObject.OnBusinessObjectDeleted();
			}
		}

		/// <summary>
		/// When dispose is false, each object gets its deleted notification before the bulk
		/// unregistration. When dispose is true, no per-object notification is raised here.
		/// </summary>
		protected internal void UnregisterAllTSObjects(Job job, bool dispose)
		{
			if (!dispose)
			{
				foreach (TSObject tsObject in this.GetBusinessObjects(job))
				{
					tsObject.OnBusinessObjectDeleted();
				}
			}

			UnregisterAllBusinessObjectInstances(job, dispose);
		}
		#endregion

		/// <summary>
		/// Called off the business object thread, it queues itself by name through RequestWork and
		/// returns at once, passing typeof(ArrayList) in place of a null list. On that thread it
		/// accepts each object's changes and then clears the job's deleted UIDs.
		/// </summary>
		protected internal void AcceptChanges(Job job, ArrayList tsObjects)
		{
			if (!IsBusinessObjectThread)
			{
				Job[] jobs = new Job[] { job };
				RequestWork(jobs, this, "AcceptChanges", true, true, job, tsObjects != null ? (object)tsObjects : typeof(ArrayList));
            }
            else
            {
                foreach (TSObject tsObject in tsObjects)
                {
                    tsObject.AcceptChanges();
                }

                ClearDeletedBusinessObjectUids(job);
            }
        }

		/// <summary>
		/// Removes every instance of the job except those whose UID is in objectUids2Keep, which
		/// must be sorted. When nothing is kept, all instances are unregistered in one base call
		/// that honours dispose. When at least one is kept, the rest are unregistered one by one
		/// without dispose. Example: with three objects and one kept, two go through
		/// UnregisterTSObject. Changes are always accepted before removal.
		/// </summary>
		protected internal void RemoveAllInstancesWork(Job job, List<Guid> objectUids2Keep, bool dispose)
		{
			bool removeWithDispose = true;
			ArrayList tsObjects2Remove = GetBusinessObjects(job);
			if (objectUids2Keep != null && objectUids2Keep.Count > 0)
			{
				tsObjects2Remove = new ArrayList(tsObjects2Remove);
				if (tsObjects2Remove.Count > 0)
				{
					for (int i = 0; i < tsObjects2Remove.Count; i++)
					{
						if (objectUids2Keep.BinarySearch(((TSObject)tsObjects2Remove[i]).UID) >= 0)
						{
							// The i-- makes the loop look at the element that RemoveAt has just
							// moved into position i.
							tsObjects2Remove.RemoveAt(i--);
							removeWithDispose = false;
						}
					}
				}
			}

			if (tsObjects2Remove.Count > 0)
			{
				AcceptChanges(job, tsObjects2Remove);

				if (removeWithDispose)
				{
					// If there are no guids to keep in tact, then we can use the old method
					UnregisterAllBusinessObjectInstances(job, dispose);
				}
				else
				{
					// Else, do the one off removal
					for (int i = 0; i < tsObjects2Remove.Count; i++)
					{
						UnregisterTSObject((TSObject)tsObjects2Remove[i]);
					}
				}
			}
		}

		/// <summary>
		/// Returns the sorted UIDs of objects to keep, meaning objects whose timesheet is in
		/// timesheetUids2Keep or that cannot be unloaded. The timesheet of an object kept for the
		/// second reason is inserted, in sorted order, into timesheetUids2Keep, so the list has to
		/// be sorted and grows for the caller. Objects of that timesheet visited later are then
		/// kept too. A null list is replaced by a new one that the caller receives.
		/// </summary>
		internal List<Guid> GetInstanceUidsToKeep(Job job, ref List<Guid> timesheetUids2Keep)
		{
			List<Guid> objectUids2Keep = new List<Guid>();

			if (timesheetUids2Keep == null)
			{
				timesheetUids2Keep = new List<Guid>();
			}

			foreach (TSObject tsObject in GetBusinessObjects(job))
			{
				Guid tsObjTsUid = tsObject.GetTimesheetUID();
				int tempIndex = timesheetUids2Keep.BinarySearch(tsObjTsUid);
				if (tempIndex >= 0 || !tsObject.CanBeUnloaded)
				{
					int index = objectUids2Keep.BinarySearch(tsObject.UID);
					if (index < 0)
					{
						objectUids2Keep.Insert(~index, tsObject.UID);
					}

					if (tempIndex < 0)
					{
						timesheetUids2Keep.Insert(~tempIndex, tsObjTsUid);
					}
				}
			}

			return objectUids2Keep;
		}

		#region "Save methods"
		protected internal virtual void DeleteNonSavableChildren(Job job, ArrayList timesheets, bool forceDelete)
		{
			foreach (Timesheet timesheet in timesheets)
			{
				// Copied so the loop walks a fixed list while objects are deleted. Only objects
				// whose CanBeSaved is false are deleted.
				ArrayList tsObjects = new ArrayList(GetBusinessObjects(job, "TimesheetUID", timesheet.UID));
				for (int i = 0; i < tsObjects.Count; i++)
				{
					TSObject tsObject = (TSObject)tsObjects[i];
					if (!tsObject.CanBeSaved)
					{
						tsObject.Delete();
					}
				}
			}
		}

		/// <summary>
		/// Deleted UIDs are bulk-copied into _TW_D_{TableName} and added data states into
		/// _TW_I_{TableName}, both tagged with transactionUid. Deletes are copied first. Null or
		/// empty collections are skipped, and the flags report which copies ran, for
		/// CopyFromStagingTable. Each failure is logged and rethrown as an ApplicationException
		/// naming the staging table.
		/// </summary>
		internal void CopyIntoStagingTables(SqlConnection connection, TransactionWrapper transaction, Guid transactionUid, ICollection addedBusinessObjectDataStates, ICollection deletedBusinessObjectUids, out bool anyDeleted, out bool anyInserted)
        {
            anyDeleted = false;
            anyInserted = false;

            if (deletedBusinessObjectUids != null && deletedBusinessObjectUids.Count > 0)
            {
                try
                {
                    using (DeletedTSDataReader dr = new DeletedTSDataReader(deletedBusinessObjectUids, transactionUid))
                    {
                        DoBulkCopy(connection, transaction, string.Format("dbo._TW_D_{0}", TableName), DeletedTSDataReader.BulkCopyColumnMappings, dr);
                    }

                    anyDeleted = true;
                }
                catch (Exception e)
                {
                    LogManager.Log(e);
                    throw new ApplicationException(string.Format("Bulk Delete from dbo._TW_D_{0} has failed...", TableName), e);
                }
            }

            if (addedBusinessObjectDataStates != null && addedBusinessObjectDataStates.Count > 0)
            {
                try
                {
                    using (TSDataReader dr = new TSDataReader(addedBusinessObjectDataStates, this, transactionUid))
                    {
                        DoBulkCopy(connection, transaction, string.Format("dbo._TW_I_{0}", TableName), BulkCopyColumnMappings, dr);
                    }

                    anyInserted = true;
                }
                catch (Exception e)
                {
                    LogManager.Log(e);
                    throw new ApplicationException(string.Format("Bulk Insert into dbo._TW_I_{0} has failed...", TableName), e);
                }
            }
        }

        internal void CopyFromStagingTable(SqlConnection connection, TransactionWrapper transaction, Guid transactionUid, bool anyDeleted, bool anyInserted)
        {
            using (SqlCommand command = DataAccessManager.CreateSqlCommand())
            {
                command.Parameters.Add("@TransactionUID", SqlDbType.UniqueIdentifier, 16).Value = transactionUid;
                command.Connection = connection;

                if (transaction != null)
                {
                    transaction.Assign(command);
                }

                if (anyDeleted)
                {
                    command.CommandText = string.Format("DELETE {0} FROM {0} x INNER JOIN _TW_D_{0} y on x.UID = y.UID WHERE y.TransactionUID = @TransactionUID", TableName);
                    command.ExecuteNonQuery();
                }

                if (anyInserted)
                {
                    command.CommandText = string.Format(InsertFromBulkCommandText, TableName);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A BatchSize of 0 sends the whole reader as one batch, and the timeout is given in
        /// seconds. With a transaction, the copy enlists in its explicit transaction. With no
        /// mappings, SqlBulkCopy matches columns by ordinal.
        /// </summary>
        private void DoBulkCopy(SqlConnection connection, TransactionWrapper transaction, string tableName, ICollection<SqlBulkCopyColumnMapping> bulkCopyMappings, IDataReader reader)
        {
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction != null ? transaction.GetExplicitTransaction() : null))
            {
                bulkCopy.BatchSize = 0;
                bulkCopy.BulkCopyTimeout = 100000;
                bulkCopy.DestinationTableName = tableName;

                if (bulkCopyMappings != null && bulkCopyMappings.Count > 0)
                {
                    foreach (SqlBulkCopyColumnMapping mapping in bulkCopyMappings)
                    {
                        bulkCopy.ColumnMappings.Add(mapping);
                    }
                }

                bulkCopy.WriteToServer(reader);
            }
        }

        /// <summary>
        /// Hook that does nothing by default. Subclasses can add work after a save, using the same
        /// connection and transaction.
        /// </summary>
        protected internal virtual void PostSave(SqlConnection connection, TransactionWrapper transaction, ArrayList addedBusinessObjectDataStates, ArrayList updatedBusinessObjectDataStates, ArrayList deletedBusinessObjectUids)
        {
        }
        #endregion

        #region "Variable exposure methods"

        public string TableAlias
        {
            get { return GetTableAlias(IsTSChild); }
        }

        private string GetTableAlias(bool isChild)
		{
			return (!isChild) ? "t" : "tc";
		}

        /// <summary>
        /// Doubles braces so the value passes through string.Format literally. Example: "a{b}"
        /// becomes "a{{b}}". Null and empty values are returned as they are.
        /// </summary>
        private string PrepForFormat(string val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                return val.Replace("{", "{{").Replace("}", "}}");
            }
            return val;
        }
        #endregion

        public override bool IsLocalOnly
        {
            get
            {
                return true;
            }
        }

        protected override bool IsJobStateCachingAllowed
        {
            get { return false; }
        }

        public override bool CanSave(Job job)
        {
            // Saving is allowed only while the shared preparing flag is set and the call is on the
            // business object thread.
            return mIsPreparingToSave && IsBusinessObjectThread;
        }

        public override bool CanUpgrade(Job job)
        {
            return false;
        }

        public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
        {
            get { return false; }
        }

        protected override void BuildSelectCommandText()
        {
            // The doubled braces survive formatting as {0}, which the column list fills later.
            // Example: TableName X gives "SELECT {0} FROM X".
            SelectCommandText = string.Format("SELECT {{0}} FROM {0}", TableName);
        }

        protected override void BuildInsertCommandText()
        {
            base.BuildInsertCommandText();

            List<string> columnNames = new List<string>();
            foreach (ColumnInfo colInfo in DatabaseCommandColumnInfos)
            {
                columnNames.Add( colInfo.mColumnName);
            }

            // Joined before TransactionUID is added, so the insert into the real table leaves that
            // column out.
            string columnNamesString = string.Join(",", columnNames.ToArray());
            columnNames.Add(TransactionUidColumnName);
            string columnNamesString2 = string.Join(",", columnNames.ToArray());
            for (int i = 0; i < columnNames.Count; i++)
            {
                columnNames[i] = "@" + columnNames[i];
            }

            string columnNamesString3 = string.Join(",", columnNames.ToArray());

            mInsertIntoBulkCommandText = string.Format("INSERT INTO _TW_I_{{0}} ({0}) VALUES ({1})", columnNamesString2, columnNamesString3);
            mInsertFromBulkCommandText = string.Format("INSERT INTO {{0}} ({0}) SELECT {0} FROM _TW_I_{{0}} WHERE TransactionUID = @TransactionUID", columnNamesString);
            if (!string.IsNullOrEmpty(InsertUpdateCommandTextWhereClause))
            {
                mInsertFromBulkCommandText = string.Format("{0} AND {1}", mInsertFromBulkCommandText, InsertUpdateCommandTextWhereClause);
            }
        }

        protected override void BuildUpdateCommandText()
        {
            base.BuildUpdateCommandText();

            // The update statement gets the same extra condition as the staging copy.
            if (!string.IsNullOrEmpty(InsertUpdateCommandTextWhereClause))
            {
                mUpdateCommandText = string.Format("{0} AND {1}", mUpdateCommandText, InsertUpdateCommandTextWhereClause);
            }
        }

        protected virtual string InsertUpdateCommandTextWhereClause
        {
            // Empty by default, which adds no condition.
            get { return string.Empty; }
        }

        public string InsertIntoBulkCommandText
        {
            get { return mInsertIntoBulkCommandText; }
        }

        public string InsertFromBulkCommandText
        {
            get { return mInsertFromBulkCommandText; }
        }

        public string InsertCommandText
        {
            get { return base.InsertCommandText; }
        }
	}
}
