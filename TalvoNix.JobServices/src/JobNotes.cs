using System;
using System.Data;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for JobNote.
	/// </summary>
	[Serializable]
	public class JobNotes : BusinessObject
	{
		/// <summary>
		/// This constructor is for Serialization only.
		/// </summary>
		internal JobNotes() : base()
		{
		}

		/// <summary>
		/// Create a new JobNotes
		/// </summary>
		internal JobNotes(Job parentJob, JobNotesFactory factory) : base(BidMaster.Instance, factory)
		{
			// The new note is owned by the parent job through its UID, while the base object is
			// created in the BidMaster context.
			JobUID = parentJob.UID;
		}

		/// <summary>
		/// Create an "existing" JobNotes
		/// </summary>
		internal JobNotes(Job job, object[] columnValues, JobNotesFactory factory) : base(job, columnValues, factory)
		{
		}

		#region Methods


		/// <summary>
		/// Notes are never copied as a like instance, so this returns null.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return null;
		}

		public override Type GetRecordDialogType()
		{
			return null;
		}

		#endregion Methods

		#region Columns


		/// <summary>
		/// Unique and owner: each job has at most one notes row, and that row belongs to the job
		/// named here.
		/// </summary>
		[DatabaseColumn("JobUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.JobFactory", IsUnique = true, IsOwner = true)]
		public Guid JobUID
		{
			get { return GetColumnGuid("JobUID"); }
			set { SetColumnValueDirect("JobUID", ConvertGuid(value)); }
		}


		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000)]
		public string Notes
		{
			get { return GetColumnString("Notes"); }
			set { SetColumnValueDirect("Notes", value); }
		}


		#endregion Columns
		#region Miscellaneous


		/// <summary>
		/// Gets the Job associated with this note
		/// </summary>
		public Job Job
		{
			// Looked up on each access, so a note whose job no longer exists yields whatever the
			// job factory returns for an unknown UID.
			get { return JobFactory.GetFactory().GetJob(JobUID); }
		}


		public override string ToString()
		{
			// Returns null when no notes are set.
			return this.Notes;
		}


		#endregion Miscellaneous
	}
}
