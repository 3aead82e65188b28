/*
 * Creates, looks up, refreshes and undeletes CostItemProgress records, which link a timesheet to a
 * job code, phase code and published cost item, through one shared instance. For library jobs,
 * PostJobLoaded subscribes to published cost item changes and to UID change notices, and
 * HandleJobClosing undoes this. The two UID maps exist only between those two calls. When
 * published cost items are created, or key fields on them change, the matching progress records
 * are refreshed inside a batch. Undelete rebuilds each progress record and its employee time and
 * expense detail children, and passes the UID maps along when resolving their parent UIDs.
 */
namespace TalvoNix.TimesheetServices
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using TalvoNix.JobServices;
	using TalvoNix.DataAccess;
	using TalvoNix.UtilityServices.Configuration;
	
	#endregion

	/// <summary>
	/// Summary description for CostItemProgressFactory.
	/// </summary>
	public class CostItemProgressFactory : TSFactory, ITimesheetChildFactory, ICloudObsoleteFactory
	{

		#region Fields (7)

		/// <summary>
		/// Created on the first library job load and then reused, so the same delegate instance can
		/// later be removed from the published cost item factory for that job.
		/// </summary>
		private BusinessObjectsChangedEventHandler mPublishedCostItemsChangedHandler;
		/// <summary>
		/// Non-null only while subscribed to BusinessObjectUidChanged; HandleJobClosing treats it
		/// as the sign that library-job state must be torn down.
		/// </summary>
		private BusinessObjectUidChangedHandler mBusinessObjectUidChangedHandler;
		/// <summary>
		/// Maps old to new UIDs of timesheet details that were renumbered in a library job, so
		/// restored employee time can find its parent; null outside a library job session.
		/// </summary>
		private Dictionary<Guid, Guid> mTimesheetDetailUidMap;
		/// <summary>
		/// Maps old to new UIDs of timesheet expenses, used when restoring expense details; it has
		/// the same lifetime as the detail map.
		/// </summary>
		private Dictionary<Guid, Guid> mTimesheetExpenseUidMap;

		#endregion Fields 

		#region Constructors and Destructors (1)

		/// <summary>
		/// Private, so mInstance, reached through GetFactory, is the only instance.
		/// </summary>
		private CostItemProgressFactory()
		{
		}

		#endregion Constructors and Destructors 

		#region Methods

		#region Public (14)

				public static CostItemProgressFactory GetFactory()
		{
			return mInstance;
		}

		public static void Initialize()
		{
			// Passes a prototype CostItemProgress and the name "CostItemProgress" to the base
			// Init.
			mInstance.Init(new CostItemProgress(), "CostItemProgress");
		}

		public void DeleteEmpties(Job job)
		{
			DeleteEmpties(job, GetBusinessObjects(job));
		}

		public void DeleteEmpties(Job job, ArrayList items)
		{
			// Only records that are not yet deleted and report IsEmpty are deleted, between this
			// factory's batch calls.
			BeginBatchOperation(job);
			foreach (CostItemProgress cip in items)
			{
				if (!cip.IsDeleted && cip.IsEmpty)
				{
					cip.Delete();
				}
			}
			EndBatchOperation(job);
		}

		public CostItemProgress GetCostItemProgress(Job job, Guid UID)
		{
			return (CostItemProgress)GetBusinessObject(job, UID);
		}

		public ArrayList GetCostItemProgresses(Job job, Timesheet timesheet)
		{
			return GetBusinessObjects(job, "TimesheetUID", timesheet.UID);
		}

		public ArrayList GetCostItemProgresses(Job job, string jobCode)
		{
			return GetBusinessObjects(job, "JobCode", jobCode);
		}

		public override Type GetRegisterDialogType()
		{
			return null;
		}

		public override void HandleJobClosing(Job job)
		{
			// Tear down only what PostJobLoaded set up for a library job; the published-items
			// delegate object is detached but kept for reuse.
			if (job.IsLibraryJob && (mBusinessObjectUidChangedHandler != null))
			{
				if (mPublishedCostItemsChangedHandler != null)
				{
					PublishedCostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, mPublishedCostItemsChangedHandler);
				}
				BusinessObjectUidChanged -= mBusinessObjectUidChangedHandler;
				mBusinessObjectUidChangedHandler = null;
				// Dropping the maps keeps stale UID pairs out of the next library job session.
				mTimesheetDetailUidMap = null;
				mTimesheetExpenseUidMap = null;
			}
			base.HandleJobClosing(job);
		}

		public override void PostJobLoaded(Job job)
		{
			if (job.IsLibraryJob)
			{
				if (mPublishedCostItemsChangedHandler == null)
				{
					mPublishedCostItemsChangedHandler = new BusinessObjectsChangedEventHandler(HandlePublishedCostItemsChanged);
				}
				PublishedCostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, mPublishedCostItemsChangedHandler);

				// The null check stops the UID subscription from being added twice and the maps
				// from being recreated while a session is open; the maps start empty.
				if (mBusinessObjectUidChangedHandler == null)
				{
					mBusinessObjectUidChangedHandler = new BusinessObjectUidChangedHandler(HandleBusinessObjectUidChanged);
					BusinessObjectUidChanged += mBusinessObjectUidChangedHandler;
					mTimesheetDetailUidMap = new Dictionary<Guid, Guid>();
					mTimesheetExpenseUidMap = new Dictionary<Guid, Guid>();
				}
			}
			base.PostJobLoaded(job);
		}

		public void Refresh(ArrayList jobInfos)
		{
			// Refresh loads the job from mDatabaseName itself rather than taking one from the
			// caller.
			Job job = Job.LoadJob(mDatabaseName, true, false, false);
			BeginBatchOperation(job);
			ArrayList timesheetsList = new ArrayList();
			// Every item in jobInfos must be a PublishedJobInfo, or the foreach cast throws
			// InvalidCastException.
			foreach (PublishedJobFactory.PublishedJobInfo jobInfo in jobInfos)
			{
				if (jobInfo.RefreshExistingTimesheets)
				{
					foreach (CostItemProgress cip in GetBusinessObjects(job, "JobCode", jobInfo.Code))
					{
						// Only records whose JobUID differs from the published job's UID are
						// refreshed, from the published cost item matched by job code and phase
						// code; records with no match are left unchanged.
						if (!Equals(cip.JobUID, jobInfo.UID))
						{
							PublishedCostItem pci = PublishedCostItemFactory.GetFactory().GetPublishedCostItem(job, jobInfo.Code, cip.PhaseCode);
							if (pci != null)
							{
								cip.Refresh(pci);
								Timesheet ts = cip.Timesheet;
								// timesheetsList stays sorted, so a negative BinarySearch result
								// is the complement of the insertion point (-3 means insert at 2)
								// and each timesheet is kept once; Timesheet must be IComparable.
								int index = timesheetsList.BinarySearch(ts);
								if (index < 0)
								{
									timesheetsList.Insert(~index, ts);
								}
							}
						}
					}
				}
			}
			// The touched timesheets are flagged IsDelta inside a Timesheet factory batch, nested
			// in this factory's batch.
			if (timesheetsList.Count > 0)
			{
				TimesheetFactory.GetFactory().BeginBatchOperation(job);
				foreach (Timesheet ts in timesheetsList)
				{
					ts.IsDelta = true;
				}
				TimesheetFactory.GetFactory().EndBatchOperation(job);
			}
			EndBatchOperation(job);
		}

		#endregion Public 

		#region Protected (6)

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateCostItemProgress(job);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, Object[] columnValues)
		{
			return new CostItemProgress(job, columnValues, this);
		}

		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			// The job is taken from the first entry and used for all of them; an empty list throws
			// ArgumentOutOfRangeException.
			Job job = ((UndeleteInfo)undeleteInfos[0]).Job;
			try
			{
				// Batches are opened for this factory and the three child factories restored with
				// it; the finally block closes them in reverse order even if a restore throws.
				BeginBatchOperation(job);
				EmployeeTimeFactory.GetFactory().BeginBatchOperation(job);
				TimesheetExpenseDetailFactory.GetFactory().BeginBatchOperation(job);
				TimesheetExpenseFactory.GetFactory().BeginBatchOperation(job);
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					RestoreDeletedCostItemProgress(undeleteInfo);
				}
			}
			finally
			{
				TimesheetExpenseFactory.GetFactory().EndBatchOperation(job);
				TimesheetExpenseDetailFactory.GetFactory().EndBatchOperation(job);
				EmployeeTimeFactory.GetFactory().EndBatchOperation(job);
				EndBatchOperation(job);
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			//AccountCode added in 2007.1
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2007.1"))
			{
				// The published cost item table must be in the same DataSet as the progress table.
				DataTable pciTable = table.DataSet.Tables[PublishedCostItemFactory.GetFactory().TableName];
				foreach (DataRow row in table.Rows)
				{
					string jobCode = Convert.ToString(row["JobCode"]);
					string phaseCode = Convert.ToString(row["PhaseCode"]);
					// Rows lacking a job code or a phase code are skipped.
					if (jobCode != null && jobCode.Length > 0 && phaseCode != null && phaseCode.Length > 0)
					{
						// Both codes pass through PrepForSql before entering the Select filter;
						// the first matching published item supplies AccountCode, and rows with no
						// match keep their value.
						DataRow[] pciRows = pciTable.Select(string.Format("PublishedJobCode={0} AND PhaseCode={1}",
							DataAccessManager.PrepForSql(jobCode),
							DataAccessManager.PrepForSql(phaseCode)));
						if (pciRows.Length > 0)
						{
							row["AccountCode"] = Convert.ToString(pciRows[0]["AccountCode"]);
						}
					}
				}
			}	
		}

		protected override void CacheColumnIndices()
		{
			base.CacheColumnIndices();
			// This runs after the base caching, because it reads the TimesheetUID position from
			// mColumnValueIndices, which the base fills.
			mTimesheetUIDColumnIndex = (int)mColumnValueIndices["TimesheetUID"];
		}

		#endregion Protected 

		#region Internal (1)

		/// <summary>
		/// Pairs each non-null, non-empty source with the first unpaired destination that is either
		/// the same object or has equal phase code, job code and period quantity. For example,
		/// sources A and B that are alike, with matching destinations X and Y, give A→X and then
		/// B→Y, since X is taken. A source with no free match is left out.
		/// </summary>
		internal Hashtable GetProgressItemMap(ArrayList sourceCostItemProgresses, ArrayList destCostItemProgresses)
		{
			Hashtable costItemMap = new Hashtable();
			foreach (CostItemProgress sourceCostItemProgress in sourceCostItemProgresses)
			{
				if ((sourceCostItemProgress != null) && (!sourceCostItemProgress.IsEmpty))
				{
					foreach (CostItemProgress destCostItemProgress in destCostItemProgresses)
					{
						if (!costItemMap.ContainsKey(destCostItemProgress))
						{
							if (destCostItemProgress == sourceCostItemProgress ||
								(destCostItemProgress.PhaseCode == sourceCostItemProgress.PhaseCode &&
								destCostItemProgress.JobCode == sourceCostItemProgress.JobCode &&
								destCostItemProgress.PeriodQuantity == sourceCostItemProgress.PeriodQuantity))
							{
								costItemMap.Add(destCostItemProgress, sourceCostItemProgress);
								break;
							}
						}
					}
				}
			}
			// costItemMap is keyed by destination so that no destination is used twice; reversing
			// it gives a source-keyed result. The sources must be distinct objects, because a
			// source listed twice could be paired twice and Add would then throw
			// ArgumentException.
			Hashtable costItemMapReverse = new Hashtable();
			foreach (DictionaryEntry entry in costItemMap)
			{
				costItemMapReverse.Add(entry.Value, entry.Key);
			}
			return costItemMapReverse;
		}

		#endregion Internal 

		#region Private (8)

		private void HandleBusinessObjectUidChanged(Job job, BusinessObjectFactory factory, Guid oldUID, Guid newUID)
		{
			// Only real UID changes in library jobs are recorded, and only for timesheet detail
			// and expense factories; a later change of the same old UID overwrites the earlier
			// one.
			if (job.IsLibraryJob && (newUID != oldUID))
			{
				if (factory.Equals(TimesheetDetailFactory.GetFactory()))
				{
					mTimesheetDetailUidMap[oldUID] = newUID;
				}
				else if (factory.Equals(TimesheetExpenseFactory.GetFactory()))
				{
					mTimesheetExpenseUidMap[oldUID] = newUID;
				}
			}
		}

		private void HandlePublishedCostItemsChanged(BusinessObjectsChangedEventArgs e)
		{
			//use a temporary sorted array list to compile a list of cost item UIDs needing refresh
			//we could potentially have the same cost item appear in the args more than once
			ArrayList costItemUIDsList = new ArrayList();
			// Every created published cost item queues its ItemUID; the sorted list and the
			// complement-insert step keep each UID once.
			foreach (BusinessObjectCreatedEventArgs args in e.CreatedArgsList)
			{
				PublishedCostItem pci = args.CreatedObject as PublishedCostItem;
				int index = costItemUIDsList.BinarySearch(pci.ItemUID);
				if (index < 0)
				{
					costItemUIDsList.Insert(~index, pci.ItemUID);
				}
			}
			foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList)
			{
				//Added CurrencyUID and modified if staments to use Contains method
				if (args.Contains("PhaseCode") ||
					args.Contains("Description") ||
					args.Contains("PlannedQuantity") ||
					args.Contains("PlannedUM") ||
					args.Contains("IsTimeExpensesItem") ||
					args.Contains("CurrencyUID"))
				{
					PublishedCostItem pci = args.UpdatedObject as PublishedCostItem;
					int index = costItemUIDsList.BinarySearch(pci.ItemUID);
					if (index < 0)
					{
						costItemUIDsList.Insert(~index, pci.ItemUID);
					}
				}
			}

			// When nothing qualifies, no batch is opened.
			if (costItemUIDsList.Count > 0)
			{
				try
				{
					BeginBatchOperation(e.Job);
					foreach (Guid costItemUID in costItemUIDsList)
					{
						// Each progress record with this ItemUID is refreshed from the first
						// published item with the same ItemUID whose PublishedJobUID equals its
						// JobUID; records without such an item are left unchanged.
						ArrayList cipList = GetBusinessObjects(e.Job, "ItemUID", costItemUID);
						if (cipList.Count > 0)
						{
							ArrayList pciList = PublishedCostItemFactory.GetFactory().
								GetBusinessObjects(e.Job, "ItemUID", costItemUID);
							if (pciList.Count > 0)
							{
								foreach (CostItemProgress cip in cipList)
								{
									PublishedCostItem pciToUse = null;
									foreach (PublishedCostItem pci in pciList)
									{
                                        if (pci.PublishedJobUID == cip.JobUID)
                                        {
                                            pciToUse = pci;
                                            break;
                                        }
									}
									if (pciToUse != null)
									{
										cip.Refresh(pciToUse);
									}
								}
							}
						}
					}
				}
				finally
				{
					// The batch is closed even if a refresh throws.
					EndBatchOperation(e.Job);
				}
			}
		}

		private void RestoreDeletedCostItemProgress(UndeleteInfo undeleteInfo)
		{
			Job job = undeleteInfo.Job;
			// A new default record is created and then filled from undeleteInfo by
			// RestoreDeletedObjectCore.
			CostItemProgress cip = CreateCostItemProgress(job);
			RestoreDeletedObjectCore(cip, undeleteInfo, false);
			EmployeeTimeFactory etFactory = EmployeeTimeFactory.GetFactory();
			TimesheetExpenseDetailFactory tedFactory = TimesheetExpenseDetailFactory.GetFactory();
			foreach (UndeleteInfo childUndeleteInfo in undeleteInfo.ChildUndeleteInfos)
            {
                // Children of other types are ignored; restored children get this record's new
                // UID, and employee time also gets its TimesheetUID.
                if (childUndeleteInfo.Type.Equals(typeof(EmployeeTime)))
                {
                    Guid parentUID = RestoreParentObjectUID(mTimesheetDetailUidMap, childUndeleteInfo, etFactory, "TimesheetDetailUID");
                    etFactory.RestoreDeletedObject(job, childUndeleteInfo, cip.TimesheetUID, parentUID, cip.UID);
                }
                else if (childUndeleteInfo.Type.Equals(typeof(TimesheetExpenseDetail)))
                {
                    Guid parentUID = RestoreParentObjectUID(mTimesheetExpenseUidMap, childUndeleteInfo, tedFactory, "TimesheetExpenseUID");
                    tedFactory.RestoreDeletedObject(job, childUndeleteInfo, parentUID, cip.UID);
                }
            }
			// The timesheet is marked dirty only after all of its children are restored.
			TimesheetFactory.GetFactory().SetTimesheetDirty(cip.Timesheet);
		}

		#endregion Private 

		#endregion Methods

		#region Instance deal (1)

		/// <summary>
		/// Built once when the type is initialized.
		/// </summary>
		private static readonly CostItemProgressFactory mInstance = new CostItemProgressFactory();

		#endregion Instance deal 

		#region Class GetCommand (1)

		/// <summary>
		/// Adds nothing to the base get command; a new one is passed with every create.
		/// </summary>
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{

			#region Constructors and Destructors (1)

			public GetCommand()
			{
			}

			#endregion Constructors and Destructors 

		}

		#endregion Class GetCommand 

		#region Class CreateCommand (1) 

		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{

			#region Fields (4)

			private Job mJob;
			private Timesheet mTimesheet;
			private PublishedCostItem mCostItem;

			#endregion Fields 

			#region Constructors and Destructors (3)

			public CreateCommand(Job job)
				: this(job, null, null)
			{
			}

			public CreateCommand(Job job, Timesheet timesheet)
				: this(job, timesheet, null)
			{
			}

			public CreateCommand(Job job, Timesheet timesheet, PublishedCostItem costItem)
			{
				mJob = job;
				mTimesheet = timesheet;
				mCostItem = costItem;
			}

			#endregion Constructors and Destructors


			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				return null;
			}

			public override bool IsAlwaysCreateNew
			{
				get { return true; }
			}


            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Constructor choice: timesheet and cost item use the full constructor, timesheet
				// only passes a null cost item, and no timesheet uses the job-only constructor.
				// CreateCommand(job, null, pci) therefore ignores pci.
				if (mTimesheet != null && mCostItem != null)
				{
					return new CostItemProgress(mJob, mTimesheet, mCostItem, (CostItemProgressFactory)factory);
				}
				else if (mTimesheet != null)
				{
					return new CostItemProgress(mJob, mTimesheet, null, (CostItemProgressFactory)factory);
				}
				else
				{
					return new CostItemProgress(mJob, (CostItemProgressFactory)factory);
				}
			}

		}

		#endregion Class CreateCommand 

		#region Create/Clone CostItemProgress (3)

		public CostItemProgress CreateCostItemProgress(Job job)
		{
			return (CostItemProgress)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
		}
	
		public CostItemProgress CreateCostItemProgress(Job job, Timesheet timesheet)
		{
			return (CostItemProgress)CreateBusinessObject(job, new CreateCommand(job, timesheet), new GetCommand());
		}

		public override bool HasSecurityFields
		{
			get { return true; }
		}

		public CostItemProgress CreateCostItemProgress(Job job, Timesheet timesheet, PublishedCostItem pci)
		{
			return (CostItemProgress)CreateBusinessObject(job, new CreateCommand(job, timesheet, pci), new GetCommand());
		}

		#endregion Create/Clone CostItemProgress 

		protected override string InsertUpdateCommandTextWhereClause
		{
			// An SQL condition given to the base for insert and update commands: only progress
			// rows whose TimesheetUID matches a Timesheet UID qualify.
			get
			{
				return "TimesheetUID in (select UID from Timesheet)";
			}
		}
	}
}
