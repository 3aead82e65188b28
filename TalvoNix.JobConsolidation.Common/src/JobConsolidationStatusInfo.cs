/*
 * Holds one job's consolidation and ODS sync state and orders such records by job UID, then by
 * inclusion, auto-update flag and consolidation status.
 */
using System;
using TalvoNix.DataAccess;

namespace TalvoNix.JobConsolidation.Common
{
	#region Enums

	/// <summary>
	/// A new JobConsolidationStatusInfo starts at NotAvailable, the first member, because its
	/// status field is never set in the constructor.
	/// </summary>
	public enum JobConsolidationStatus
	{
		NotAvailable,
		NotIncluded,
		InQueue,
		Updating,
		Current,
		OutOfDate,
		Removing
	}

	public enum ODSSyncStatus
	{
		NotIncluded,
		OutOfDate,
		Pending,
		Processing,
		Failed,
		Current
	}

	#endregion

	[Serializable]
	public class JobConsolidationStatusInfo : IComparable<JobConsolidationStatusInfo>
	{
		Guid mJobUID;
		string mJobCode;
		JobConsolidationStatus mStatus;
		ODSSyncStatus mODSSyncStatus;
		bool mIsIncluded;
		bool mIsAutoUpdate;
		/// <summary>
		/// Starts at DataAccessManager.EmptyDateTime rather than the DateTime default until
		/// LastUpdate is assigned.
		/// </summary>
		DateTime mLastUpdate = DataAccessManager.EmptyDateTime;

		public JobConsolidationStatusInfo(Guid jobUid, string jobCode)
		{
			mJobUID = jobUid;
			mJobCode = jobCode;
		}

		public Guid JobUID
		{
			get { return mJobUID; }
		}

		public string JobCode
		{
			get { return mJobCode; }
		}

		public JobConsolidationStatus Status
		{
			get { return mStatus; }
			set { mStatus = value; }
		}

		public ODSSyncStatus ODSSyncStatus
		{
			get { return mODSSyncStatus; }
			set { mODSSyncStatus = value; }
		}

		public bool IsIncluded
		{
			get { return mIsIncluded; }
			set { mIsIncluded = value; }
		}

		public bool IsAutoUpdate
		{
			get { return mIsAutoUpdate; }
			set { mIsAutoUpdate = value; }
		}

		public DateTime LastUpdate
		{
			get { return mLastUpdate; }
			set { mLastUpdate = value; }
		}

		/// <summary>
		/// JobCode, ODSSyncStatus and LastUpdate are ignored, so records differing only in those
		/// compare as equal; for both flags false sorts before true.
		/// </summary>
		public int CompareTo(JobConsolidationStatusInfo other)
		{
			int result = JobUID.CompareTo(other.JobUID);
			if (result == 0)
			{
				result = IsIncluded.CompareTo(other.IsIncluded);
				if (result == 0)
				{
					result = IsAutoUpdate.CompareTo(other.IsAutoUpdate);
					if (result == 0)
					{
						// Enum comparison follows declaration order, so InQueue sorts before
						// Current and Removing sorts last.
						result = Status.CompareTo(other.Status);
					}
				}
			}
			return result;
		}

	}
}
