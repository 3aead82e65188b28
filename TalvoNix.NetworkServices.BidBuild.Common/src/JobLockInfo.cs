using System;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// A class that wraps information about a job lock.
	/// </summary>
	[Serializable]
	public class JobLockInfo : LockInfo
	{
		#region Properties
		/// <summary>
		/// Gets the job code of the job.
		/// </summary>
		public string JobCode { get; }

		/// <summary>
		/// Gets the unique identifier of the job.
		/// </summary>
		public Guid JobUID { get; }

		/// <summary>
		/// Gets whether the job item is locked for an internal upgrade
		/// </summary>
		public bool IsInternalUpgrade { get; }

		/// <summary>
		/// Gets or sets the counter for the job lock.  The same user can have the same job
		/// lock multiple times and it won't show as another user or lock the data again.  So,
		/// a counter refers to how many times the same client has that job.
		/// </summary>
		public int Counter { get; set; }
		#endregion Properties

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="JobLockInfo"/> class.
		/// </summary>
		/// <param name="jobCode">The easily human readable unique identifier of the job.</param>
		/// <param name="jobUid">The unique identifier GUID of the job.</param>
		/// <param name="user">The id of the user who locks this job.</param>
		/// <param name="reason">The reason for locking this job.</param>
		/// <param name="isInternalUpgrade">If this lock is for an internal upgrade.</param>
		public JobLockInfo(string jobCode, Guid jobUid, NetworkUserInfo user, string reason, bool isInternalUpgrade = false)
			: base(jobCode.ToUpper(), user, reason)
		{
			// The base Key is jobCode.ToUpper(), so "ab12" and "AB12" both give Key "AB12", while
			// JobCode keeps the caller's casing. A null jobCode throws in that base call, before
			// this body runs.
			JobCode = jobCode;
			JobUID = jobUid;
			// Creating the lock is the first hold, so Counter starts at 1, not 0.
			Counter = 1;
			IsInternalUpgrade = isInternalUpgrade;
		}
		#endregion Construction
	}
}
