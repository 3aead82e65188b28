/*
 * Represents a published job record identified by a unique, read-only Code, and deletes the
 * published data attached to that code. Most properties are stored columns, but LastSaved and
 * AppVersion are not database columns: each read looks up the Job with the same Code through
 * JobFactory and takes the value from it. DeleteEx removes the PublishedCostItems,
 * PublishedCurrencies and actual resource assignments that match Code, keeping batch operations
 * open on the cost item and currency factories until the deletions finish.
 */
using System;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class PublishedJob : BusinessObject
	{
		#region constructors
		protected internal PublishedJob() : base() { }
		protected internal PublishedJob(Job job, PublishedJobFactory factory) : base(job, factory) { }
		/// <summary>
		/// Code is assigned after the base constructor runs, so the record begins with its unique
		/// key set.
		/// </summary>
		protected internal PublishedJob(Job job, string code, PublishedJobFactory factory) : base(job, factory)
		{
			Code = code;
		}
		protected internal PublishedJob(Job job, object[] columnValues, PublishedJobFactory factory) : base(job, columnValues, factory) { }
		#endregion

		public override Type GetRecordDialogType() { return null; }
		#region fields
		protected override void SetDefaultValues() { }
		public override bool CanBeDeleted
		{
			get { return true; }
		}
		/// <summary>
		/// Looks up the match in the given job by Code alone; parent is ignored.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return mFactory.GetBusinessObject(job, "Code", Code);
		}
		/// <summary>
		/// With ReadableName "Published Job" and Code "J1" this gives Published Job: 'J1'.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}: '{1}'", ReadableName, Code);
		}
		#endregion

		#region properties
		[DatabaseColumn("Code", SqlDbType.NVarChar, 200, IsUnique = true, HumanReadableIndex = 0,
			 IsUniqueDescriptor = true, IsDisplayField = true, IsReadOnly = true)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}
		[DatabaseColumn("Description", SqlDbType.NVarChar, 200, HumanReadableIndex = 1, IsReadOnly = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}
		[DatabaseColumn("IsTrackingByAccounts", SqlDbType.Bit, 1)]
		public bool IsTrackingByAccounts
		{
			get { return GetColumnBool("IsTrackingByAccounts"); }
			set { SetColumnValueDirect("IsTrackingByAccounts", value); }
		}
		
		[DatabaseColumn("IsUsingPhaseCodes", SqlDbType.Bit, 1)]
		public bool IsUsingPhaseCodes
		{
			get { return GetColumnBool("IsUsingPhaseCodes"); }
			set { SetColumnValueDirect("IsUsingPhaseCodes", value); }
		}
		[DatabaseColumn("JobUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid JobUID
		{
			get { return GetColumnGuid("JobUID"); }
			set { SetColumnValueDirect("JobUID", ConvertGuid(value)); }
		}
		[DatabaseColumn("LastPublishedDate", SqlDbType.DateTime, 8, HumanReadableIndex = 97, IsReadOnly = true)]
		public DateTime LastPublishedDate
		{
			get { return GetColumnDateTime("LastPublishedDate"); }
			set { SetColumnValueDirect("LastPublishedDate", value); }
		}

		[DatabaseColumn("LastSaved", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true,
			HumanReadableIndex = 98, CaptionFactoryName = "TalvoNix.JobServices.JobFactory")]
		public DateTime LastSaved
		{
			get
			{
				// With no Job for this Code, or no value, this returns
				// DataAccessManager.EmptyDateTime because a DateTime cannot be null.
				object value = GetJobColumnValue("LastSaved");
				if (value != null)
					return (DateTime)value;
				else
					return DataAccessManager.EmptyDateTime;
			}
		}
		[DatabaseColumn("AppVersion", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true,
			HumanReadableIndex = 99, CaptionFactoryName = "TalvoNix.JobServices.JobFactory")]
		public string AppVersion
		{
			// The as cast yields null when no Job matches, no value exists, or the value is not a
			// string.
			get { return GetJobColumnValue("AppVersion") as string; }
		}
		#endregion

		#region private methods
		private object GetJobColumnValue(string columnName)
		{
			object value = null;
			// Uses the global JobFactory and this record's Code rather than mJob, and every
			// property read repeats the lookup.
			Job job = JobFactory.GetFactory().GetJob(Code);
			if (job != null)
				value = job.GetColumnValue(columnName);
			return value;
		}
		#endregion
		protected override object[] DeleteEx(object caller)
		{
			try
			{
				// Delete all PublishedCostItems
				PublishedCostItemFactory.GetFactory().BeginBatchOperation(mJob);
				PublishedCurrencyFactory.GetFactory().BeginBatchOperation(mJob);

				// Results are copied into an ArrayList, so each loop walks its own list while
				// items are deleted.
				System.Collections.ArrayList costItems =
					new System.Collections.ArrayList(PublishedCostItemFactory.GetFactory().
						GetBusinessObjects(mJob, "PublishedJobCode", Code));
				foreach (PublishedCostItem item in costItems)
					item.Delete(this);

				// Delete all PublishedCurrencies
				System.Collections.ArrayList currencies =
					new System.Collections.ArrayList(PublishedCurrencyFactory.GetFactory().
						GetBusinessObjects(mJob, "PublishedJobCode", Code));
				foreach (PublishedCurrency item in currencies)
					item.Delete(this);

				// Delete all PublishedJobActualResourceAssignments
				System.Collections.ArrayList paras =
					new System.Collections.ArrayList(PublishedJobFactory.GetPublishedJobActualResourceAssignmentFactory().
						GetBusinessObjects(mJob, "JobCode", Code));
				// Resource assignments match on JobCode rather than PublishedJobCode, and their
				// factory has no batch operation open.
				foreach(BusinessObject para in paras)
					para.Delete(this);

			}
			finally
			{
				// Runs even if a deletion throws, ending the batches in reverse order of opening.
				PublishedCurrencyFactory.GetFactory().EndBatchOperation(mJob);
				PublishedCostItemFactory.GetFactory().EndBatchOperation(mJob);
			}
			return null;
		}
	}
}
