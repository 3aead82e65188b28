/*
 * Manages employee time records, each tying one timesheet, one timesheet detail and one cost item
 * progress together, through one shared factory instance. For library jobs it listens for new cost
 * item progresses and creates any missing employee time for every pairing of a new progress with
 * its timesheet's details, then marks those timesheets dirty. Lookups go through the base
 * factory's queries by TimesheetDetailUID or TimesheetUID. Export dates are written straight to
 * the database and also queued as local work that updates loaded objects. Data upgrades fill in
 * missing pairings and move export dates out of proposal settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.ImportExport;
using TalvoNix.UtilityServices.Configuration;
using System.Data;

namespace TalvoNix.TimesheetServices
{
	public class EmployeeTimeFactory : TSFactory, ITimesheetChildFactory, ICloudObsoleteFactory
	{
		/// <summary>
		/// Created on first use and then reused, so HandleJobClosing removes the same delegate
		/// instance that PostJobLoaded added.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsCreatedEventHandler mCostItemProgressCreatedHandler = null;
		/// <summary>
		/// The constructor is private, so GetFactory always returns this instance; Initialize must
		/// run before the factory is used.
		/// </summary>
		private static readonly EmployeeTimeFactory mInstance = new EmployeeTimeFactory();

		#region Class Methods
		public static void Initialize()
		{
			// Registers a prototype object and the name with the base factory, which the other
			// members depend on.
			mInstance.Init(new EmployeeTime(), "EmployeeTime");
		}

		private EmployeeTimeFactory()
		{
		}

		public static EmployeeTimeFactory GetFactory()
		{
			return mInstance;
		}
		
		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new TalvoNix.TimesheetServices.GUI.EmployeeTimeFactoryActionConsumer(this);
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(TimesheetServices.GUI.EmployeeTimeRegisterDialog);
		}

		protected override void CacheColumnIndices()
		{
			base.CacheColumnIndices();

			// Reads the column position from the base's name-to-index map; the unboxing cast
			// throws if no TimesheetUID column was mapped.
			mTimesheetUIDColumnIndex = (int)mColumnValueIndices["TimesheetUID"];
		}

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);

			// Only library jobs subscribe to progress creation; other jobs get no automatic
			// employee times from this path.
			if (job.IsLibraryJob)
			{
				if (mCostItemProgressCreatedHandler == null)
				{
					mCostItemProgressCreatedHandler = new BusinessObjectFactory.BusinessObjectsCreatedEventHandler(HandleCostItemProgressCreated);
				}

				// The subscription is per job, so each loaded library job gets its own
				// registration of the shared handler.
				CostItemProgressFactory.GetFactory().AddBusinessObjectsCreatedEventHandler(job, mCostItemProgressCreatedHandler);
			}
		}

		public override void HandleJobClosing(Job job)
		{
			base.HandleJobClosing(job);

			if (job.IsLibraryJob)
			{
				CostItemProgressFactory.GetFactory().RemoveBusinessObjectsCreatedEventHandler(job, mCostItemProgressCreatedHandler);
			}
		}

		/// <summary>
		/// Groups the new progresses by timesheet, then creates employee times for each timesheet
		/// detail and progress pair that has none, inside one batch operation. It is skipped when
		/// the job has no timesheet details, since there would be nothing to pair with.
		/// </summary>
		private void HandleCostItemProgressCreated(BusinessObjectsCreatedEventArgs e)
		{
			// When cost items are added, we need to look up
			// the list of related timesheet details and make
			// employee times with the association. So once again
			// we need to handle this in a map reduce fashion.
			if (TimesheetDetailFactory.GetFactory().GetBusinessObjects(e.Job).Count > 0)
			{
				// First, lets create a map of timesheets to new progresses
				Hashtable map = new Hashtable();

				foreach (BusinessObjectCreatedEventArgs args in e.CreatedArgsList)
				{
					CostItemProgress progress = args.CreatedObject as CostItemProgress;
					// Progresses with no timesheet are left out of the map and get no employee
					// times.
					Timesheet timesheet = progress.Timesheet;

					if (timesheet != null)
					{
						// Map the timesheet to arraylist of cost items
						ArrayList progressList = map[timesheet] as ArrayList;

						if (progressList == null)
						{
							progressList = new ArrayList();
							map[timesheet] = progressList;
						}

						// Same thing, but make sure we don't get duplicate progress references.
						int insertIndex = progressList.BinarySearch(progress);

						if (insertIndex < 0)
						{
							progressList.Insert(~insertIndex, progress); // Don't double insert.
						}
					}
				}

				// Now we have a nice map, and we can safely add this in his full state because if this is getting added it can't be saved yet, so
				// we want the most recent version.
				ArrayList timesheetList = new ArrayList(map.Keys);
				// Sorting gives a fixed processing order; Timesheet has to be comparable for this
				// to work.
				timesheetList.Sort();

				// Every creation below happens inside this batch, which is closed only after all
				// timesheets have been handled.
				BeginBatchOperation(e.Job);

				foreach (Timesheet timesheet in timesheetList)
				{
					bool dirtiedTimesheet = false;

					// With each timesheet, get the new progress list and associated timesheet details
					ArrayList progressList = map[timesheet] as ArrayList;

					if (progressList.Count > 0)
					{
						// Each detail is paired with each new progress, so 2 details and 3
						// progresses can produce up to 6 employee times.
						foreach (TimesheetDetail detail in TimesheetDetailFactory.GetFactory().GetTimesheetDetails(e.Job, timesheet))
						{
							foreach (CostItemProgress progress in progressList)
							{
								// The check is needed because CreateCommand always makes a new
								// object, so an existing pair would otherwise be duplicated.
								if (GetEmployeeTime(progress, detail) == null)
								{
									CreateEmployeeTime(e.Job, timesheet, progress, detail);
									dirtiedTimesheet = true;
								}
							}
						}
					}

					if (dirtiedTimesheet)
					{
						// We need to dirty the timesheet
						TimesheetFactory.GetFactory().SetTimesheetDirty(timesheet);
					}
				}

				EndBatchOperation(e.Job);
			}
		}

		public EmployeeTime GetEmployeeTime(Job job, Guid UID)
		{
			return (EmployeeTime) GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Fetches the employee times for the detail and returns the first one whose progress UID
		/// matches, or null if none does.
		/// </summary>
		public EmployeeTime GetEmployeeTime(Job job, Guid costItemProgressUID, Guid timesheetDetailUID)
		{
			ArrayList map = GetBusinessObjects(job, "TimesheetDetailUID", timesheetDetailUID);

			foreach (EmployeeTime time in map)
			{
				if (time.CostItemProgressUID == costItemProgressUID)
				{
					return time;
				}
			}

			return null;
		}

		public EmployeeTime GetEmployeeTime(CostItemProgress progress, TimesheetDetail detail)
		{
			// Looks the record up in the job the progress is attached to.
			return GetEmployeeTime(progress.JobAttachedTo, progress.UID, detail.UID);
		}

		public ArrayList GetEmployeeTimes(TimesheetDetail detail)
		{
			return GetBusinessObjects(detail.JobAttachedTo, "TimesheetDetailUID", detail.UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new EmployeeTime(job, columnValues, this);
		}

		/// <summary>
		/// Default creation assigns no keys; callers such as RestoreDeletedObject set them
		/// afterwards.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateEmployeeTime(job);
		}

		public EmployeeTime CreateEmployeeTime(Job job)
		{
			return (EmployeeTime) CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
		}

		public EmployeeTime CreateEmployeeTime(Job job, Timesheet timesheet, CostItemProgress progress, TimesheetDetail detail)
		{
			return (EmployeeTime) CreateBusinessObject(job, 
				new CreateCommand(job, timesheet, progress, detail),
				new GetCommand());
		}

		/// <summary>
		/// The three link columns are not restored from undelete data; when RestoreDeletedObject
		/// has to create the record, it sets them itself.
		/// </summary>
		protected override bool IsRestorableColumn(ColumnInfo info)
		{

			return base.IsRestorableColumn(info) &&
				info.mColumnName != "TimesheetDetailUID" && info.mColumnName != "CostItemProgressUID" && info.mColumnName != "TimesheetUID";
		}

		/// <summary>
		/// Opens batches on this factory and on the detail factory, and closes them in reverse
		/// order. It reuses the employee time for the progress and detail pair if one exists;
		/// otherwise it creates one and sets its keys before restoring the other fields and
		/// recalculating totals.
		/// </summary>
		internal EmployeeTime RestoreDeletedObject(Job job, UndeleteInfo undeleteInfo, Guid timesheetUID, Guid timesheetDetailUID, Guid costItemProgressUID)
		{
			BeginBatchOperation(job);
			TimesheetDetailFactory.GetFactory().BeginBatchOperation(job);

			EmployeeTime time = GetEmployeeTime(job, costItemProgressUID, timesheetDetailUID);

			if (time == null)
			{
				time = CreateEmployeeTime(job);
				time.TimesheetDetailUID = timesheetDetailUID;
				time.CostItemProgressUID = costItemProgressUID;
				time.TimesheetUID = timesheetUID;
			}

			RestoreDeletedObjectCore(time, undeleteInfo, false);
			time.UpdateTotals(false);

			TimesheetDetailFactory.GetFactory().EndBatchOperation(job);
			EndBatchOperation(job);
			
			return time;
		}

		/// <summary>
		/// With forceDelete the base handles everything. Otherwise only records that cannot be
		/// saved, are still in the Added state and are flagged for recreation are deleted, and each
		/// is recreated when both its detail and its progress are still live.
		/// </summary>
		protected internal override void DeleteNonSavableChildren(Job job, ArrayList timesheets, bool forceDelete)
		{
			if (forceDelete)
			{
				base.DeleteNonSavableChildren(job, timesheets, forceDelete);
				return;
			}

			foreach (Timesheet timesheet in timesheets)
			{
				// The results are copied into a new list so the loop runs over a snapshot while
				// Delete changes the factory's records.
				ArrayList bos = new ArrayList(GetBusinessObjects(job, "TimesheetUID", timesheet.UID));

				for (int i = 0; i < bos.Count; ++i)
				{
					// We want to also check children that we are not planning to
					// manually recreate in the commit handler.
					EmployeeTime time = (EmployeeTime) bos[i];

					if (!time.CanBeSaved
						&& time.RecordState == BusinessObjectState.Added && time.mRecreateOnDelete)
					{
						// The detail and progress are read before Delete, because they are needed
						// afterwards to recreate the record.
						TimesheetDetail detail = time.TimesheetDetail;
						CostItemProgress progress = time.CostItemProgress;
						time.Delete();

						if (detail != null && progress != null && !detail.IsDeleted && !progress.IsDeleted)
						{
							// This could only have been deleted because the cost item progress
							// became un-saveable. So when deleting the record, we can reasonably
							// be sure that the other factories wouldn't have deleted this.
							CreateEmployeeTime(job, timesheet, progress, detail);

							// We need to dirty the timesheet
							TimesheetFactory.GetFactory().SetTimesheetDirty(timesheet);
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects the UIDs and hands them on, so the export date is applied by UID and not by the
		/// object references.
		/// </summary>
		public void SetLastExportDate(Job job, IEnumerable employeeTimes, DateTime date)
		{
			List<Guid> uids = new List<Guid>();

			foreach (EmployeeTime time in employeeTimes)
			{
				uids.Add(time.UID);
			}

			SetEmployeeTimeLastExportDate(job, uids.ToArray(), date);
		}

		public void SetEmployeeTimeLastExportDate(Job job, Guid[] uids, DateTime date)
		{
			// Queues the database update by method name with its arguments, and also queues a
			// local refresh so loaded objects show the same date.
			DataAccessManager.RequestDatabaseWork(this, "SetLastExportDatesWork", job, uids, date);
			BusinessObjectRequestManager.RequestLocalWork(new Job[] { job }, this, false, "RefreshLastExportDateWork", null, job, uids, date);
		}

		/// <summary>
		/// UIDs that do not match a loaded employee time are skipped, and all changes happen in one
		/// batch.
		/// </summary>
		private void RefreshLastExportDateWork(Job job, Guid[] uids, DateTime date)
		{
			BeginBatchOperation(job);

			for (int i = 0; i < uids.Length; ++i)
			{
				EmployeeTime time = GetEmployeeTime(job, uids[i]);

				if (time != null)
				{
					time.LastExportDate = date;
				}
			}

			EndBatchOperation(job);
		}

		/// <summary>
		/// Uses one prepared UPDATE and runs it once per UID, changing only the UID parameter each
		/// time; an empty array runs no updates.
		/// </summary>
		private void SetLastExportDatesWork(Job job, Guid[] uids, DateTime date)
		{
			// We execute this in a direct connection, otherwise it will timeout
			using (SqlConnection connection = job.GetDatabaseConnection())
			{
				using (SqlCommand command = DataAccessManager.CreateSqlCommand())
				{
					command.Connection = connection;
					command.CommandText = String.Format("UPDATE {0} SET LastExportDate=@LastExportDate WHERE {1}=@UID", TableName, "UID");
					command.Parameters.Add("@LastExportDate", System.Data.SqlDbType.DateTime, 8).Value = date;
					SqlParameter uidParam = command.Parameters.Add("@UID", SqlDbType.UniqueIdentifier, 16);

					command.Prepare();

					for (int i = 0; i < uids.Length; ++i)
					{
						uidParam.Value = uids[i];
						command.ExecuteNonQuery();
					}
				}
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// The timesheet, detail and progress tables are taken from the same DataSet as the
			// employee time table.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.3"))
			{
				DataTable timesheets = table.DataSet.Tables[TimesheetFactory.GetFactory().TableName];
				DataTable timesheetDetails = table.DataSet.Tables[TimesheetDetailFactory.GetFactory().TableName];
				DataTable progresses = table.DataSet.Tables[CostItemProgressFactory.GetFactory().TableName];

				// We should create an employee time for every detail and progress for a timesheet .
				foreach (DataRow row in timesheets.Rows)
				{
					// Rows that are deleted or detached are ignored here and in the loops below.
					if (row.RowState == DataRowState.Deleted ||
						row.RowState == DataRowState.Detached)
					{
						continue;
					}

					// Get all the details and progresses now.
					Guid guid = DataAccessManager.GetSafeDbGuid(row["UID"]);
					DataRow[] details = timesheetDetails.Select(String.Format("TimesheetUID='{0}'", guid));
					DataRow[] progressRows = progresses.Select(String.Format("TimesheetUID='{0}'", guid));

					ArrayList detailUIDs = new ArrayList();
					foreach (DataRow detail in details)
					{
						if (detail.RowState == DataRowState.Deleted ||
							detail.RowState == DataRowState.Detached)
						{
							continue;
						}

						detailUIDs.Add(DataAccessManager.GetSafeDbGuid(detail["UID"]));
					}

					ArrayList progressUIDs = new ArrayList();
					foreach (DataRow progressRow in progressRows)
					{
						if (progressRow.RowState == DataRowState.Deleted ||
							progressRow.RowState == DataRowState.Detached)
						{
							continue;
						}

						progressUIDs.Add(DataAccessManager.GetSafeDbGuid(progressRow["UID"]));
					}

					// Makes one employee time per detail and progress pair on the timesheet,
					// leaving out pairs that already have a row; 2 details and 2 progresses give
					// up to 4 rows.
					if (detailUIDs.Count > 0 && progressUIDs.Count > 0)
					{
						// Now point them all to eachother.
						foreach (Guid detailUID in detailUIDs)
						{
							foreach (Guid progressUID in progressUIDs)
							{
								if (table.Select(String.Format("TimesheetDetailUID='{0}' AND CostItemProgressUID='{1}'", detailUID, progressUID)).Length == 0)
								{
									DataRow time = table.NewRow();

									time["UID"] = System.Guid.NewGuid();
									time["TimesheetUID"] = guid;
									time["TimesheetDetailUID"] = detailUID;
									time["CostItemProgressUID"] = progressUID;
									// New rows start with zero hours and are marked as not
									// billable.
									time["Hours"] = 0.0;
									time["Hours2"] = 0.0;
									time["IsBillable"] = false;

									table.Rows.Add(time);
								}
							}
						}
					}
				}
			}

			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2006.2"))
			{
				// Proposal settings owned by "EmployeeTimeExport" hold an employee time UID in
				// FieldName and an export date in FieldValue.
				DataTable proposalSettings = table.DataSet.Tables[ProposalSettingFactory.GetFactory().TableName];
				ArrayList deleted = new ArrayList();

				foreach (DataRow setting in proposalSettings.Rows)
				{
					if (setting.RowState != DataRowState.Deleted &&
						setting.RowState != DataRowState.Detached &&
						DataAccessManager.GetSafeDbString(setting["OwnerCode"]) == "EmployeeTimeExport")
					{
						if (!setting.IsNull("FieldValue"))
						{
							string name = DataAccessManager.GetSafeDbString(setting["FieldName"]);

							if (name.Length > 0)
							{
								object timeValue = setting["FieldValue"];

								// Copies the stored date onto the LastExportDate of the matching
								// employee time row.
								foreach (DataRow t in table.Select(String.Format("UID='{0}'", name)))
								{
									t["LastExportDate"] = timeValue;
								}
							}
						}

						// Every matching setting is marked for deletion, including those with no
						// value or an empty name.
						deleted.Add(setting);
					}
				}

				// Deleting after the scan keeps the Rows collection unchanged while it is being
				// enumerated.
				foreach (object obj in deleted)
				{
					((DataRow)obj).Delete();
				}
			}
		}

		public override bool HasSecurityFields
		{
			get
			{
				return true;
			}
		}

		protected override string InsertUpdateCommandTextWhereClause
		{
			get
			{
				// Inserts and updates only apply where the timesheet, progress and detail UIDs all
				// exist in their parent tables.
				return "TimesheetUID in (select UID from Timesheet) AND CostItemProgressUID in (select UID from CostItemProgress) AND TimesheetDetailUID in (select UID from TimesheetDetail)";
			}
		}

		#endregion

		#region Protected Classes

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand()
			{
			}
		}

		/// <summary>
		/// Holds the keys for a new employee time; when any one of them is null, the object is
		/// created without keys.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Timesheet mTimesheet;
			private CostItemProgress mProgress;
			private TimesheetDetail mDetail;

			public CreateCommand(Job job) : this(job, null, null, null)
			{
			}

			public CreateCommand(Job job, Timesheet timesheet, CostItemProgress progress, TimesheetDetail detail)
			{
				mJob = job;
				mTimesheet = timesheet;
				mProgress = progress;
				mDetail = detail;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// If timesheet, progress or detail is null, we want to defer
				// the key assignment, so we call the default CreateEmployeeTime
				// constructor.
				if (mTimesheet != null && mProgress != null && mDetail != null)
				{
					return new EmployeeTime(mJob, mTimesheet, mProgress, mDetail, (EmployeeTimeFactory) factory);
				}
				else
				{
					return new EmployeeTime(mJob, (EmployeeTimeFactory) factory);
				}
			}

			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				// Returns no message; since IsAlwaysCreateNew is true, creation always makes a new
				// object.
				return null;
			}

			public override bool IsAlwaysCreateNew
			{
				get
				{
					// We need to force create because we might be auto-creating
					// employeetimes, and the gettimesheetdetail stuff will accidentally create
					// duplicates if forceCreate is not set.
					return true;
				}
			}
		}
		#endregion
	}
}
