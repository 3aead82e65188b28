/*
 * A single shared factory loads, creates, saves and upgrades the one notes record that belongs to
 * each Job, linked through its JobUID column. Initialize must run before use, because it binds
 * that shared instance to the "JobNotes" table. Lookups and creation go through BidMaster.Instance
 * rather than the job passed in. The factory reports itself active only for the BidMaster job, and
 * for any other job saving gathers just the note returned by job.GetNotes(). UpgradeData moves old
 * Notes out of the Job table for data older than 2004.2, and for BidMaster data older than 2005.3
 * it deletes notes whose JobUID matches no Job row.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for JobNoteFactory.
	/// </summary>
	public class JobNotesFactory : BusinessObjectFactory
	{
		#region Singleton

		private static readonly JobNotesFactory mInstance = new JobNotesFactory();

		public static void Initialize()
		{
			mInstance.Init(new JobNotes(), "JobNotes");
		}

		private JobNotesFactory()
		{
		}


		public static JobNotesFactory GetFactory()
		{
			return mInstance;
		}

		#endregion Singleton
		#region Implementation of BusinessObjectFactory


		public override bool IsActive(Job job)
		{
			return job.IsBidMaster;
		}


		public override bool CanSave(Job job)
		{
			return true;
		}


		public override bool CanUpgrade(Job job)
		{
			return true;
		}


		public override string TablePrefix
		{
			get { return DataAccessManager.BidMasterTablePrefix; }
		}


		protected internal override Hashtable GetBusinessObjectsToSave(Job job)
		{
			if (job.IsBidMaster)
			{
				return base.GetBusinessObjectsToSave(job);
			}

			// For a job other than the BidMaster, the result has at most one entry, keyed by
			// TablePrefix + TableName, whose list holds only that job's note; if the job has no
			// note, an empty table is returned.
			Hashtable retval = new Hashtable();
			JobNotes notes = job.GetNotes();
			if(notes != null)
			{
				retval.Add(TablePrefix + TableName, new ArrayList(new object[] {notes}));
			}
			return retval;
		}


		protected internal override void AddBusinessObjectToDeletedList(Job job, BusinessObject bo)
		{
			JobNotes notes = (JobNotes)bo;
			// The deletion is recorded against the note's own Job, looked up from its JobUID,
			// rather than against the job argument.
			base.AddBusinessObjectToDeletedList(notes.Job, bo);
		}


		public override void AcceptChangesOnJobReady(Job job)
		{
		}


		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new JobNotes(job, columnValues, this);
		}


		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// No default note is produced for a job.
			return null;
		}

		#endregion
		#region Methods Create Add Delete Commands


		//Create
		internal JobNotes CreateJobNotes(Job parentJob)
		{
			// GetCommand puts the parent job's UID into the JobUID column value that is passed
			// alongside the create command.
			return (JobNotes)CreateBusinessObject(BidMaster.Instance, new CreateCommand(parentJob), new GetCommand(parentJob));
		}


		private class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			internal CreateCommand(Job job)
			{
				mJob = job;
			}


			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new JobNotes(mJob, (JobNotesFactory)factory);
			}


			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				//We don't need to throw this Exception
				return null;
			}
		}


		//Get
		public JobNotes GetJobNotes(Job job)
		{
			// This overload matches on the JobUID column, while the Guid overload below looks a
			// note up by its own key.
			return (JobNotes)GetBusinessObject(BidMaster.Instance, "JobUID", job.UID);
		}

		public JobNotes GetJobNotes(Guid UID)
		{
			return (JobNotes)GetBusinessObject(BidMaster.Instance, UID);
		}


		private class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Job job)
			{
				mColumnValues["JobUID"] = job.UID;
			}
		}


		#endregion
		#region Upgrade


		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.2"))
			{
				// The Job table is taken from the same DataSet as the notes table, by the
				// JobFactory's table name.
				DataTable jobTable = table.DataSet.Tables[JobFactory.GetFactory().TableName];

				//If this is the BidMaster we may have to convert the Job table Notes into the JobNotes children of the Job table
				if (job.IsBidMaster && jobTable.Columns.Contains("Notes") && table.Rows.Count == 0)
				{
					// Each Job row becomes one new note with a fresh key, carrying that job's UID
					// and Notes text; for example, three job rows give three note rows.
					foreach(DataRow row in jobTable.Rows)
					{
						DataRow newRow = table.NewRow(); 
						newRow[KeyColumnName] = Guid.NewGuid();
						newRow["JobUID"] = row[KeyColumnName];
						newRow["Notes"] = row["Notes"];
						table.Rows.Add(newRow);
					}
				}
				//If this job is not the BidMaster and doesn't have any JobNotes records related to it then look in the Job table for those notes
				else 
				{
					// A note is copied only when none already exists for this job, and only from
					// the first Job row whose UID matches.
					if (table.Select("JobUID=" + DataAccessManager.PrepForSql(job.UID)).Length == 0)
					{
						DataRow[] jobRows = jobTable.Select("UID=" + DataAccessManager.PrepForSql(job.UID));

						if (jobRows.Length > 0)
						{
							DataRow jobRow = jobRows[0];
							DataRow newRow = table.NewRow();
							newRow[KeyColumnName] = Guid.NewGuid(); 
							newRow["JobUID"] = job.UID;
							newRow["Notes"] = jobRow["Notes"];
							table.Rows.Add(newRow);
						}
					}
				}
			}

			if (job.IsBidMaster && BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.3"))
			{
				//Some databases may have JobNotes that point to non-existant Jobs.  This should not happen, but it does
				//when some copy functions are messed up.
				ArrayList rowsToDelete = new ArrayList();
				// The job key list is built lazily on the first live note row, so the Job table is
				// read only when there is something to check.
				ArrayList jobUIDs = null;
				string jobTableName = JobFactory.GetFactory().TableName;
				foreach(DataRow row in table.Rows)
				{
					// Rows that are already deleted or detached are neither checked nor deleted
					// again.
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						if (jobUIDs == null)
						{
							jobUIDs = new ArrayList();
							DataTable jobTable = table.DataSet.Tables[jobTableName];
							// With no Job table, the list stays empty and every live note is
							// treated as orphaned.
							if (jobTable != null)
							{
								foreach(DataRow jobRow in jobTable.Rows)
								{
									jobUIDs.Add(jobRow[KeyColumnName]);
								}
							}
							// Sorting is required for BinarySearch; with job keys {A, C}, a note
							// whose JobUID is B gives a negative result and is queued for
							// deletion.
							jobUIDs.Sort();
						}

						if (jobUIDs.BinarySearch(row["JobUID"]) < 0)
						{
							rowsToDelete.Add(row);
						}
					}
				}

				// Rows are deleted only after the scan, since changing table.Rows inside the
				// foreach above would break the enumeration.
				table.BeginLoadData();
				foreach(DataRow row in rowsToDelete)
				{
					row.Delete();
				}
				table.EndLoadData();

				ConvertEmptyStringsToNull(table);
			}

		}


		#endregion
	}
}
