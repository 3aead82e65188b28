using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

/// <summary>
/// Stores information on the different statuses of Job.
/// </summary>
/// <exclude />
namespace TalvoNix.JobServices
{
	/// <summary>
	/// Factory class for JobStatus
	/// </summary>
	/// <exclude />
	public class JobStatusFactory : BusinessObjectFactory
	{
		/// <summary>
		/// Statuses used to be stored in the JobStatus table with all the rest of the fields in the Job table indicating
		/// whether or not a given Job had that status. Now, the statuses are stored in the BidMaster JobStatus table and
		/// the Jobs only store a reference to the JobStatus. However, we can't create the list of JobStatuses until we are
		/// in UpgradeData because it's only at this point that we know there are old jobs.
		/// </summary>
		private static Dictionary<string, JobStatusInfo> mOldStatusByDescription;
		/// <summary>
		/// Same entries as mOldStatusByDescription keyed by upper-cased description, so a stored
		/// status that differs only in case still maps to a known fixed UID.
		/// </summary>
		private static Dictionary<string, JobStatusInfo> mOldStatusByDescriptionUpperCase;

		/// <summary>
		/// Initializes the singleton instance of this BusinessObjectFactory and
		/// initializes the object properties that make use of the database or language selector.
		/// </summary>
		public static void Initialize()
		{
			// Init must run before AddLocalizedColumnValues, which refers to the "Type" column
			// that Init sets up from the JobStatus prototype.
			mInstance.Init(new JobStatus(), "JobStatuses");

			// Pairs are stored value then localized text, so the array length must stay even and
			// each stored string must match an entry of PredefinedStatusTypeChoices.
			mInstance.AddLocalizedColumnValues("Type", new string[] { "Non Applicable", UIContent.JobStatusTypeNone,
				"Awarded", UIContent.JobStatusTypeWon, "Not Awarded", UIContent.JobStatusTypeLost });
		}

		/// <summary>
		/// This singleton instance of this class.
		/// </summary>
		private static readonly JobStatusFactory mInstance = new JobStatusFactory();

		private JobStatusFactory()
		{
		}

		/// <summary>
		/// Gets the singleton instance of this BusinessObjectFactory.
		/// </summary>
		/// <returns>The singleton instance of this BusinessObjectFactory.</returns>
		public static JobStatusFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// JobStatuses are only active in the BidMaster.
		/// </summary>
		/// <param name="job">The Job to check.</param>
		/// <returns>True if the specified Job is the BidMaster.</returns>
		public override bool IsActive(Job job)
		{
			return job.IsBidMaster;
		}

		/// <summary>
		/// JobStatuses live in the BidMaster database and can always be saved.
		/// </summary>
		/// <param name="job">Not used. (This BusinessObject has no owner Job)</param>
		/// <returns>True if this BusinessObject can be saved to the specified Job.</returns>
		public override bool CanSave(Job job)
		{
			return true;
		}

		/// <summary>
		/// Since the JobStatuses save themselves in the BidMaster database, the database
		/// is already up to date and this will not need to be updated.
		/// </summary>
		/// <param name="job">The current Job (not used). (This BusinessObject has no owner Job)</param>
		/// <returns>True if the JobStatuses can be upgraded with the specified Job, but there is currently no
		/// reason why they shouldn't be able to.</returns>
		public override bool CanUpgrade(Job job)
		{
			return true;
		}

		/// <summary>
		/// Gets the prefix of tables that are created when Factory.Save() is called. For an empty prefix
		/// with Save() creating a table named "Jobs", this would return the empty string "". For a
		/// prefix of "HDX_" with Save() creating a table named "Jobs", this would return "HDX_". The default
		/// prefix is the empty string.
		/// </summary>
		/// <value>The prefix used when Factory.Save() creates tables for this
		/// BusinessObjectFactory.</value>
		public override string TablePrefix
		{
			get
			{
				return DataAccessManager.BidMasterTablePrefix;
			}
		}

		/// <summary>
		/// Indicates whether this Factory support Excel Linking.
		/// </summary>
		/// <remarks>
		/// JobStatus is not currently one of the Factories that is able to Add, Delete, or Distribute
		/// BusinessObjects in an Excel Link Workbook.
		/// </remarks>
		/// <value>False, since JobStatus is not currently one of the Factories that is able to Add, Delete,
		/// or Distribute BusinessObjects in an Excel Link Workbook.</value>
		public override bool IsExcelLinkingAllowed
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the BusinessObjects created by this Factory that need to be
		/// saved to the BidMaster database or the specified Job.
		/// JobStatuses are saved to the BidMaster database.
		/// </summary>
		/// <param name="job">The current job.</param>
		/// <returns>A mapping of table name to the tables of all BusinessObjects that need
		/// to be saved.</returns>
		protected internal override Hashtable GetBusinessObjectsToSave(Job job)
		{
			if (job.IsBidMaster)
			{
				return base.GetBusinessObjectsToSave(job);
			}

			Hashtable savedBusinessObjects = new Hashtable();
			// For an ordinary job only the one status it references is saved with it; when
			// StatusUID matches no status the job carries no status table at all.
			JobStatus jobStatus = GetJobStatus(job.StatusUID);
			if (jobStatus != null)
			{
				savedBusinessObjects.Add(TablePrefix + TableName, new ArrayList(new JobStatus[] { jobStatus }));
			}
			return savedBusinessObjects;
		}

		/// <summary>
		/// Adds the specified BusinessObject to a Job's DeletedObjects. The job will not be used, since 
		/// the JobStatuses are stored in BidMaster, not attached to a specific job.
		/// </summary>
		/// <param name="job">The current Job (not used). (This BusinessObject has no owner Job)</param>
		/// <param name="bo">The BusinessObject that is being deleted.</param>
		protected internal override void AddBusinessObjectToDeletedList(Job job, BusinessObject bo)
		{
			// Deletions always go to BidMaster's list, whichever job was passed in, because
			// statuses have no owner job.
			base.AddBusinessObjectToDeletedList(BidMaster.Instance, bo);
		}

		/// <summary>
		/// When a job is opened, hook up FKs, etc. Since JobStatuses are stored in the BidMaster
		/// database, they are always open, so we don't have to do anything.
		/// </summary>
		/// <param name="job">The current Job (not used). (This BusinessObject has no owner Job)</param>
		public override void AcceptChangesOnJobReady(Job job)
		{
		}

		/// <summary>
		/// Gets the type of the dialog that to register a Job with.
		/// </summary>
		public override Type GetRegisterDialogType()
		{
			return typeof(JobStatusRegisterDialog);
		}

		/// <summary>
		/// Creates a new instance of a JobStatusFactoryActionConsumer.
		/// </summary>
		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new JobStatusFactoryActionConsumer(this);
		}

		/// <summary>
		/// [Client-side] Processes a valid request created by the server's ProjectorEventSource.
		/// </summary>
		/// <param name="job">The job to create the BusinessObject on.</param>
		/// <param name="columnValues">The values for the columns in the new
		/// BusinessObject.</param>
		/// <remarks>
		/// The JobStatus is always created in BidMaster, not attached to a Job.
		/// </remarks>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new JobStatus(BidMaster.Instance, columnValues, this);
		}

		/// <summary>
		/// Creates a default BusinessObject with this Factory. This is useful for creating
		/// an empty BusinessObject.
		/// </summary>
		/// <param name="job">The current Job (not used). (This BusinessObject has no owner Job)</param>
		/// <returns>A JobStatus with an empty description.</returns>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// don't forget to make the description non-blank before saving it!
			return CreateJobStatus(string.Empty, "Non Applicable");
		}

		/// <summary>
		/// Gets the predefined values for one of this BusinessObjectFactory's columns.
		/// </summary>
		/// <param name="columnName">The name of the column to get the predefined
		/// values for.</param>
		/// <returns>The set of predefined values for the column. If there are no
		/// predefined values set for the specified column, null will be
		/// returned.</returns>
		protected override object[] GetPredefinedValuesInternal(string columnName)
		{
			if (columnName == "Type")
			{
				return PredefinedStatusTypeChoices;
			}

			return null;
		}

		/// <summary>
		/// Used to create the job status if it doesn't already exist.
		/// </summary>
		private class CreateCommand : CreateBusinessObjectCommand
		{
			private string mDescription;
			private string mType;

			public CreateCommand(string description) : this(description, "Non Applicable")
			{
			}

			public CreateCommand(string description, string type)
			{
				mDescription = description;
				mType = type;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new JobStatus(mDescription, mType, (JobStatusFactory)factory);
			}

			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				// Returning null for the message means an existing status with the same
				// description comes back without an error, so creating a duplicate description is
				// harmless.
				return null;
			}
		}

		/// <summary>
		/// Creates a JobStatus with the specified description and from this Factory.
		/// </summary>
		/// <param name="description">The description of the JobStatus.</param>
		/// <returns>A JobStatus with the specified description and from this Factory.</returns>
		internal JobStatus CreateJobStatus(string description)
		{
			return (JobStatus)base.CreateBusinessObject(BidMaster.Instance, new CreateCommand(description), new GetCommand(description));
		}

		/// <summary>
		/// Creates a JobStatus with the specified description and type from this Factory.
		/// </summary>
		/// <param name="description">The description of the JobStatus.</param>
		/// <param name="type">The type of the JobStatus.</param>
		/// <returns>A JobStatus with the specified description and type.</returns>
		internal JobStatus CreateJobStatus(string description, string type)
		{
			return (JobStatus)base.CreateBusinessObject(BidMaster.Instance, new CreateCommand(description, type), new GetCommand(description));
		}

		/// <summary>
		/// Gets a predefined list of JobStatusTypes.
		/// These Job status types cannot be changed, they are used by
		/// the administrators when setting up job statuses for bidding.
		/// </summary>
		public static readonly string[] PredefinedStatusTypeChoices = { "Awarded", "Not Awarded", "Non Applicable" };

		private class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string description)
			{
				mColumnValues["Description"] = description;
			}
		}

		/// <summary>
		/// Gets the business object with the specified Description from this Factory.
		/// </summary>
		/// <param name="description">The JobStatus's description.</param>
		/// <returns>The JobStatus with the specified Description or null if
		/// no JobStatus with the specified Description exists.</returns>
		public JobStatus GetJobStatus(string description)
		{
			return (JobStatus)GetBusinessObject(BidMaster.Instance, "Description", description);
		}

		/// <summary>
		/// Gets the business object with the specified Description from this Factory.
		/// </summary>
		/// <param name="description">The JobStatus's description.</param>
		/// <param name="ignoreCase">Whether or not to ignore the description case.</param>
		/// <returns>The JobStatus with the specified Description or null if
		/// no JobStatus with the specified Description exists.</returns>
		public JobStatus GetJobStatus(string description, bool ignoreCase)
		{
			// The exact match is tried first so the full scan below runs only when the cheap
			// lookup misses.
			JobStatus jobStatus = (JobStatus)GetBusinessObject(BidMaster.Instance, "Description", description);
			if (jobStatus != null)
			{
				return jobStatus;
			}

			if (ignoreCase)
			{
				foreach (JobStatus jobStatus1 in GetBusinessObjects(BidMaster.Instance))
				{
					// The third argument true makes the comparison case-insensitive; the first
					// status found in enumeration order wins when several differ only by case.
					if (string.Compare(jobStatus1.Description, description, true) == 0)
					{
						return jobStatus1;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the business object with the specified UID from this Factory.
		/// </summary>
		/// <param name="UID">The JobStatus's UID.</param>
		/// <returns>The JobStatus with the specified UID or null if
		/// no JobStatus with the specified UID exists.</returns>
		public JobStatus GetJobStatus(Guid UID)
		{
			return (JobStatus)GetBusinessObject(BidMaster.Instance, UID);
		}

		/// <summary>
		/// Initializes the StatusUID column of the job with a describing the status.
		/// </summary>
		/// <param name="job">The job being opened.</param>
		/// <param name="originalVersionNumber">The version number of the original release the saved jobs for this job.</param>
		/// <param name="isInternalRelease">True if the job is being converted from an internal release; false for official
		/// releases.</param>
		/// <param name="table">The DataTable with the job's JobStatuses to upgrade.</param>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// The conversion runs only once: for jobs older than 2009.0, on BidMaster, and only
			// while the status table is still empty, so a second upgrade pass adds no duplicates.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2009.0") && job.IsBidMaster && table.Rows.Count == 0)
			{
				List<string> allOldStatuses = new List<string>(OldStatusesByDescription.Keys);
				// Sorting gives a stable insertion order; the dictionary's own enumeration order
				// is not guaranteed.
				allOldStatuses.Sort();
				foreach (string oldStatus in allOldStatuses)
				{
					JobStatusInfo oldStatusInfo = OldStatusesByDescription[oldStatus];
					if (oldStatusInfo != null)
					{
						DataRow newRow = table.NewRow();
						// The fixed UIDs from OldStatusesByDescription are written here so every
						// old database converts the six standard statuses to the same keys.
						newRow[KeyColumnName] = oldStatusInfo.UID;
						newRow["Description"] = oldStatusInfo.Description;
						newRow["Type"] = oldStatusInfo.Type;
						newRow["OldDescription"] = oldStatusInfo.Description;
						table.Rows.Add(newRow);
					}
				}

				// Assumes the job table sits in the same DataSet as the status table; a missing
				// table would throw on the column check below.
				DataTable jobTable = table.DataSet.Tables[JobFactory.GetFactory().TableName];
				if (jobTable.Columns.Contains("Status") && jobTable.Columns.Contains("StatusUID"))
				{
					Dictionary<string, JobStatusInfo> additionalStatuses = null;
					foreach (DataRow row in jobTable.Rows)
					{
						// Deleted and detached rows are skipped because reading their values would
						// throw.
						if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
						{
							string oldStatus = DataAccessManager.GetSafeDbString(row["Status"]);
							if (string.IsNullOrEmpty(oldStatus))
							{
								// A blank old status is treated as "Bidding", so such jobs still
								// receive a real StatusUID.
								oldStatus = "Bidding";
							}
							JobStatusInfo oldStatusInfo = GetOldStatus(oldStatus);
							if (oldStatusInfo == null)
							{
								// may be the case that someone entered their own status locally
								// try to find an existing one with the same description before making a new one!
								if (additionalStatuses == null || !additionalStatuses.TryGetValue(oldStatus.ToUpper(), out oldStatusInfo))
								{
									// make a new row in memory
									if (additionalStatuses == null)
									{
										additionalStatuses = new Dictionary<string, JobStatusInfo>();
									}
									// A status outside the standard six gets a fresh random UID
									// and the neutral "Non Applicable" type.
									oldStatusInfo = new JobStatusInfo(Guid.NewGuid(), oldStatus, "Non Applicable");

									DataRow newRow = table.NewRow();
									newRow[KeyColumnName] = oldStatusInfo.UID;
									newRow["Description"] = oldStatusInfo.Description;
									newRow["Type"] = oldStatusInfo.Type;
									newRow["OldDescription"] = oldStatusInfo.Description;
									table.Rows.Add(newRow);

									additionalStatuses[oldStatus.ToUpper()] = oldStatusInfo;
								}
							}
							// oldStatusInfo is always set by this point, so Guid.Empty is only a
							// fallback.
							row["StatusUID"] = oldStatusInfo != null ? oldStatusInfo.UID : Guid.Empty;
						}
					}
				}
			}
		}

		private Dictionary<string, JobStatusInfo> OldStatusesByDescription
		{
			get
			{
				if (mOldStatusByDescription == null)
				{
					// Built lazily and held in a static field, so every factory instance and every
					// upgraded database shares one set of UIDs.
					mOldStatusByDescription = new Dictionary<string, JobStatusInfo>();
					// creating the JobStatus list for backwards compatibility
					mOldStatusByDescription["Bidding"] = new JobStatusInfo(new Guid("{876856DE-4F19-491e-9E68-46CAC769ABD1}"), "Bidding", "Non Applicable");
					mOldStatusByDescription["Awarded"] = new JobStatusInfo(new Guid("{85ADEE30-321B-4f22-AFB4-3D55366C1D13}"), "Awarded", "Awarded");
					mOldStatusByDescription["Underway"] = new JobStatusInfo(new Guid("{76A4E49C-D79A-4045-8890-BCA6A24B7AEE}"), "Underway", "Awarded");
					mOldStatusByDescription["Submitted"] = new JobStatusInfo(new Guid("{B534EA40-AF47-4fc5-9430-180729A5E655}"), "Submitted", "Non Applicable");
					mOldStatusByDescription["Completed"] = new JobStatusInfo(new Guid("{1FBFB285-1265-408e-8B68-D186C82FAA0F}"), "Completed", "Awarded");
					mOldStatusByDescription["Lost"] = new JobStatusInfo(new Guid("{19774123-9AF6-462b-904C-F0065E7BDD64}"), "Lost", "Not Awarded");
				}
				return mOldStatusByDescription;
			}
		}

		private Dictionary<string, JobStatusInfo> OldStatusesByDescriptionUpperCase
		{
			get
			{
				if (mOldStatusByDescriptionUpperCase == null)
				{
					mOldStatusByDescriptionUpperCase = new Dictionary<string, JobStatusInfo>();
					foreach (KeyValuePair<string, JobStatusInfo> entry in OldStatusesByDescription)
					{
						mOldStatusByDescriptionUpperCase[entry.Key.ToUpper()] = entry.Value;
					}
				}
				return mOldStatusByDescriptionUpperCase;
			}
		}

		/// <summary>
		/// Gets an UID for a JobStatus from the old BidMaster database. Used to upgrade older versions to
		/// the new system with JobStatuses
		/// </summary>
		/// <param name="description">The description of the OldJobStatus.</param>
		/// <returns>An UID corresponding to the description.</returns>
		/// <exclude />
		public Guid GetOldStatusUid(string description)
		{
			JobStatusInfo info = GetOldStatus(description);
			return info == null ? Guid.Empty : info.UID;
		}

		/// <summary>
		/// Null is treated as the empty string, which matches no key and so returns null. An exact
		/// match is tried before the case-insensitive table.
		/// </summary>
		private JobStatusInfo GetOldStatus(string description)
		{
			if (description == null)
			{
				description = string.Empty;
			}
			JobStatusInfo info;
			if (OldStatusesByDescription.TryGetValue(description, out info) ||
				OldStatusesByDescriptionUpperCase.TryGetValue(description.ToUpper(), out info))
			{
				return info;
			}
			return null;
		}

		/// <summary>
		/// Used to create and cache JobStatuses for some old jobs where the old Status was not an empty string,
		/// but we don't have the JobStatus.
		/// </summary>
		private class JobStatusInfo
		{
			private Guid mUid;
			private string mDescription;
			private string mType;

			public JobStatusInfo(Guid uid, string description, string type)
			{
				mUid = uid;
				mDescription = description;
				mType = type;
			}

			public Guid UID
			{
				get
				{
					return mUid;
				}
			}

			public string Description
			{
				get
				{
					return mDescription;
				}
			}

			public string Type
			{
				get
				{
					return mType;
				}
			}
		}
	}

	/// <summary>
	/// Static checks and repairs for job codes, version strings, three-part splits and benchmark
	/// ranges.
	/// </summary>
	public class JobValidationUtilities
	{
		/// <summary>
		/// Maximum length of a database name that is specifiable.
		/// </summary>
		public const int DatabaseNameLengthLimit = 120;
    /// <summary>
		/// This function compares whether a job is newer than the current application.
		///
		/// NOTE: This function was lifted from BidBuildHelper.IsVersionTooNew() and refactored 
		///		  out to reside in a Service Layer assembly to avoid cross-tier security demands.
		///
		/// </summary>
		/// <param name="jobVersion">The other version to compare against the currently running version.</param>
		public static bool IsVersionTooNew(string jobVersion)
		{
			// A null or blank version is never treated as too new.
			jobVersion = jobVersion == null ? string.Empty : jobVersion.Trim();
			if (!string.Empty.Equals(jobVersion) &&
				BidBuildVersion.IsVersionOlder(AppConfiguration.CurrentVersion, jobVersion))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Makes adjustments to wage scales so that they put together to equal
		/// 100. The adjustments assume that the percent in the specified index
		/// is valid and so should not be changed.
		/// </summary>
		/// <param name="index">The index of the index in the array to stay
		/// unchanged.</param>
		/// <param name="wageScales">The array of wage scales (low, high, average).</param>
		public static void ValidateWageScale(int index, double[] wageScales)
		{
			ValidateValues(index, wageScales, 100);
		}

		/// <summary>
		/// Makes adjustments to values so that they put together to equal a total.
		/// The adjustments assume that the specified index's value is valid
		/// and so should not be changed.
		/// </summary>
		/// <param name="index">The index of the index in the array to stay
		/// unchanged.</param>
		/// <param name="values">The array of values.</param>
		/// <param name="total">The total of the values.</param>
		public static void ValidateValues(int index, double[] values, double total)
		{
			// Exactly three entries, low, med and high, are required; the index chooses the one
			// kept fixed.
			if (values == null || values.Length != 3)
			{
				throw new ArgumentException("JobValidationUtilities.ValidateValue(): invalid argument");
			}

			double low = values[0], med = values[1], high = values[2];
			switch (index)
			{
				case 0:
					// A fixed value at or above the total takes the whole total and the other two
					// become zero; e.g. low=120 gives 100, 0, 0.
					if (low >= total)
					{
						low = total;
						med = high = 0;
					}
					else
					{
						// the (low + med + high) == 100 test is an optimization for when setting values of 33.333333, 33.333333, 33.333334
						// which otherwise would change to 33.333334, 33.333332, 33.333334 (and really, should it?) If we set
						// low to 33.333333, it sets low to 100 and clears both med and high, which is wrong because med does not == 0;
						if (low + med + high != total)
						{
							// Default is to adjust the middle value; e.g. index 0 with 20, 50, 10
							// becomes med = 100 - 30 = 70.
							if (low + high < total)
							{
								// This branch runs only when low + high < total, so med comes out
								// positive and the negative check after it never fires.
								med = total - (low + high);
								if (med < 0)
								{
									// reduced the high, so increment by med
									high += med;
									med = 0;
								}
							}
							else
							{
								// Otherwise high is adjusted; e.g. 60, 30, 50 gives high = 100 -
								// 90 = 10. When low + med exceeds the total, high goes negative
								// and that shortfall is taken from med.
								high = total - (low + med);
								if (high < 0)
								{
									// reduced the med, so increment by high
									med += high;
									high = 0;
								}
							}
						}
					}
					break;
				case 1:
					if (med >= total)
					{
						low = 0;
						med = total;
						high = 0;
					}
					else
					{
						if (low + med + high != total)
						{
							if (med + high < total)
							{
								// Here low and high are the ones adjusted, so med keeps its value;
								// e.g. 10, 40, 20 gives high = 100 - 50 = 50.
								high = total - (med + low);
								if (high < 0)
								{
									// reduced the low, so increment by high
									low += high;
									high = 0;
								}
							}
							else
							{
								low = total - (med + high);
								if (low < 0)
								{
									// reduced the high, so increment by low
									high += low;
									low = 0;
								}
							}
						}
					}
					break;
				case 2:
					if (high >= total)
					{
						low = 0;
						med = 0;
						high = total;
					}
					else
					{
						if (low + med + high != total)
						{
							// When high is the fixed value, med absorbs the difference first; low
							// only changes when high + med already reach the total.
							if (high + low < total)
							{
								med = total - (high + low);
								if (med < 0)
								{
									// reduced the low, so increment by med
									low += med;
									med = 0;
								}
							}
							else
							{
								low = total - (high + med);
								if (low < 0)
								{
									// reduced the med, so increment by low
									med += low;
									low = 0;
								}
							}
						}
					}
					break;
				default:
					throw new ArgumentException("JobValidationUtilities.ValidateValue(): index = " + index);
			}

			values[0] = low;
			values[1] = med;
			values[2] = high;
		}

		/// <summary>
		/// Ensures the Low Range is &lt; the Med Range &lt; High Range.
		/// </summary>
		/// <remarks>Based on what one of these range values is changed, this will
		/// adjust the other range values, since it is assumed that the
		/// specified change was a valid change.</remarks>
		/// <param name="columnName">The name of column changed.</param>
		/// <param name="interval">The minimum interval between one range value
		/// and the other.</param>
		/// <param name="values">The new values from the three range values in the DataRowView. 
		/// Low Range, Med Range and High Range.</param>
		public static void ValidateBenchmarkClasses(string columnName, double interval, double[] values)
		{
			// Assumes three values, low, med and high; a shorter array throws
			// IndexOutOfRangeException.
			double low = values[0], med = values[1], high = values[2];
			// Only the column that was edited is trusted; the others are pushed out by interval,
			// e.g. Low=50 with interval 5 and med=40 gives med=55 and, if needed, high=60.
			if (columnName.EndsWith("Low"))
			{
				// don't change the low, med, or high if it's already correct
				if (med <= low)
				{
					med = low + interval;
				}
				if (high <= med)
				{
					high = med + interval;
				}
			}
			if (columnName.EndsWith("Med"))
			{
				// change the Low value
				if (low >= med)
				{
					low = med - interval;
				}
				// change the High value
				if (med >= high)
				{
					high = med + interval;
				}
			}
			// columnName ends with "High"
			if (columnName.EndsWith("High"))
			{
				// change the med value
				if (med >= high)
				{
					med = high - interval;
				}
				// change the Low value
				if (low >= med)
				{
					low = med - interval;
				}
			}
			// The clamps run after the push, so the interval is not guaranteed near 0 or 100; high
			// is not floored and low is not capped.
			if (low < 0)
			{
				low = 0;
			}
			if (med < 0)
			{
				med = 0;
			}
			if (med > 100)
			{
				med = 100;
			}
			if (high > 100)
			{
				high = 100;
			}
			values[0] = low;
			values[1] = med;
			values[2] = high;
		}

		/// <summary>
		/// Verifies whether the specified code is a valid Job code.
		/// </summary>
		/// <param name="code">The code to be validated as a valid Job code.</param>
		/// <param name="errorIfJobCodeExists">Whether or not to show an error if a Job with the same code as the
		/// specified code already exists.</param>
		/// <returns>True if the specified code is a valid Job code. If <c>errorIfJobCodeExists</c> is true, then
		/// this will only return true if a Job with the same code as the specified code doesn't already exist.</returns>
		public static bool ValidateJobCode(string code, bool errorIfJobCodeExists)
		{
			return ValidateJobCode(code, false, errorIfJobCodeExists);
		}

		/// <summary>
		/// Verifies whether the specified code is a valid Job code.
		/// </summary>
		/// <param name="code">The code to be validated as a valid Job code.</param>
		/// <param name="allowLibraryCode">Whether or not to allow a Job code to be "HDLibrary" on Create New Local Job.</param>
		/// <param name="errorIfJobCodeExists">Whether or not to show an error if a Job with the same code as the
		/// specified code already exists.</param>
		/// <returns>True if the specified code is a valid Job code. If <c>errorIfJobCodeExists</c> is true, then
		/// this will only return true if a Job with the same code as the specified code doesn't already exist.</returns>
		public static bool ValidateJobCode(string code, bool allowLibraryCode, bool errorIfJobCodeExists)
		{
			ValidationResult validationResult = ValidateJobCodeInternal(code, allowLibraryCode, errorIfJobCodeExists);
			if (validationResult.ContainsErrors)
			{
				ErrorHandler.Instance.ShowAttentionValidationError(UIContent.Attention, UIContent.JobPropertiesValidation, validationResult);
			}
			return !validationResult.ContainsErrors;
		}

		/// <summary>
		/// Verifies whether the specified code is a valid Job code.
		/// </summary>
		/// <param name="code">The code to be validated as a valid Job code.</param>
		/// <param name="allowLibraryCode">Whether or not to allow a Job code to be "HDLibrary" when creating new jobs.</param>
		/// <param name="errorIfJobCodeExists">Whether or not to show an error if a Job with the same code as the
		/// specified code already exists.</param>
		/// <returns>The result of the validation, holding the errors found.</returns>
		public static ValidationResult ValidateJobCodeInternal(string code, bool allowLibraryCode, bool errorIfJobCodeExists)
		{
			String jobCodeColumnName = JobFactory.GetFactory().GetColumnInfo("Code").CleanCaption;
			ValidationResult result = new ValidationResult();
			// Throws NullReferenceException on a null code. Checks run in order and only the first
			// failing rule is reported.
			if (code.Length == 0)
			{
				result.AddError("Code", jobCodeColumnName, string.Format(UIContent.ErrorJobCodeBlank, jobCodeColumnName));
			}
      else if (code.Length > JobValidationUtilities.DatabaseNameLengthLimit)                                                                
      {
        result.AddError("Code", jobCodeColumnName, string.Format(UIContent.ErrorJobCodeLength, jobCodeColumnName, JobValidationUtilities.DatabaseNameLengthLimit));
      }
			else
			{
				StringBuilder invalidChars = new StringBuilder();
				foreach (char ch in code)
				{
					// Letters, digits, whitespace and '-' are allowed; anything else is listed
					// back in the error message.
					if (!(char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch) || ch.ToString().Equals("-")))                            // PTS 57486
					{
						invalidChars.Append(ch);
					}
				}
				// The job lookup happens whether or not its result is needed below.
				Job existingJob = JobFactory.GetFactory().GetJob(code);

				if (invalidChars.Length > 0)
				{
					result.AddError("Code", jobCodeColumnName, string.Format(UIContent.ErrorJobCodeInvalid, jobCodeColumnName, invalidChars.ToString()));
				}
				else if (IsReservedName(code, allowLibraryCode))
				{
					result.AddError("Code", jobCodeColumnName, UIContent.ErrorJobCodeReserved);
				}
				else if (errorIfJobCodeExists && existingJob != null)
				{
					result.AddError("Code", jobCodeColumnName, string.Format(existingJob.IsTemplate ? UIContent.ErrorTemplateCodeInUse : UIContent.ErrorJobCodeInUse, code));
				}
				else if (IsDatabaseNameInUse(code))
				{
					result.AddError("Code", jobCodeColumnName, string.Format(UIContent.ErrorDatabaseNameInUse, code));
				}
			}
			return result;
		}

		/// <summary>
		/// Replaces invalid characters in the job code and limits its length.
		/// </summary>
		/// <param name="code">The Job code to fix.</param>
		/// <returns>The corrected Job code.</returns>
		public static string FixJobCode(string code)
		{
			StringBuilder builder = new StringBuilder(code);
			// Each disallowed character is replaced by a space, not removed, so the length stays
			// the same until it is cut to the limit.
			for (int i = 0; i < builder.Length; ++i)
			{
				char ch = builder[i];
				if (!(char.IsLetterOrDigit(ch) || char.IsWhiteSpace(ch) || ch.ToString().Equals("-")))                            // PTS 57486
				{
					builder[i] = ' ';
				}
			}

      // Limit job code length to valid length.                                                                                         
      if (builder.Length > JobValidationUtilities.DatabaseNameLengthLimit)                                                              
      {                                                                                                                                 
        // Truncation happens before Trim, so the result can end up shorter than the limit once
        // trailing spaces are removed.
        builder.Length = JobValidationUtilities.DatabaseNameLengthLimit;                                                                
      }                                                                                                                                 

			string correctedCode = builder.ToString().Trim();
			if (correctedCode.Length == 0)
			{
				// a code can't be all empty spaces, so we'll just make a valid code
				correctedCode = builder.Length.ToString() + " spaces";
			}

			return correctedCode;
		}

		private static bool IsReservedName(string code, bool allowLibraryCode)
		{
			// Comparison is case-insensitive; "hdlibrary" is allowed only when allowLibraryCode is
			// true.
			string codeLower = code.ToLower();
			return
				codeLower.Equals("bidmaster") ||
				(!allowLibraryCode && codeLower.Equals("hdlibrary")) ||
				codeLower.Equals("templatejob") ||
				codeLower.Equals("master") ||
				codeLower.Equals("model") ||
				codeLower.Equals("msdb") ||
				codeLower.Equals("tempdb") ||
				codeLower.Equals("hdwarehouse") ||
				codeLower.Equals("hdexecute") ||
				codeLower.Equals("hdmaster") ||
				codeLower.Equals("hdreports");
		}
		private static bool IsDatabaseNameInUse(string code)
		{
			// If another SQL client using the shared SQL server has a database with the same name
			// that Job Name will be rejected here.
			if (!AppConfiguration.Instance.IsDatabaseServerOwnedByBidBuild)
			{
				HashSet<string> cachedJobCodes = new HashSet<string>(
					JobFactory.GetFactory().GetCachedKeys(BidMaster.Instance, "Code")
					.OfType<string>().Select(jobCode => jobCode), StringComparer.OrdinalIgnoreCase);
				HashSet<string> allDatabaseNames = new HashSet<string>(
					DataAccessManager.GetAllDatabaseNames(false).Select(dbName => dbName));

				// A name that belongs to a job already in the cache is not a collision. The cached
				// codes are compared ignoring case, the database names with the default comparer.
				if (allDatabaseNames.Contains(code) && !cachedJobCodes.Contains(code)) // no name collision when switching to and editting an existing job.
				{
					return true;
				}
			}
			return false;
		}
	}
}
