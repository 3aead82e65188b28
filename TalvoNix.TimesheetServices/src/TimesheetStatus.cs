/*
 * A description-based timesheet status whose four Is flags report which of the Pending, Submitted,
 * Rejected or Approved descriptions it carries. Init sets the flags by exact, case-sensitive
 * comparison of Description with the constants, so at most one flag is true, and all stay false
 * for any other description. GetLikeInstance looks up the status with the same description in
 * another job.
 */
using System;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
	public class TimesheetStatus : BareDescription
	{
		#region Constants (4)

		public const string Pending = "Pending";
		public const string Submitted = "Submitted";
		public const string Rejected = "Rejected";
		public const string Approved = "Approved";

		#endregion Constants

		#region Fields (4)

		/// <summary>
		/// Set only by Init; until it runs, every flag reads false.
		/// </summary>
		private bool mIsPending;
		private bool mIsSubmitted;
		private bool mIsRejected;
		private bool mIsApproved;

		#endregion Fields

		#region Constructors (3)

		protected internal TimesheetStatus()
		{
		}

		protected internal TimesheetStatus(Job job, string description, TimesheetStatusFactory factory)
			: base(job, description, factory)
		{
		}

		protected internal TimesheetStatus(Job job, object[] columnValues, TimesheetStatusFactory factory)
			: base(job, columnValues, factory)
		{
		}

		#endregion Constructors

		#region Members
		public bool IsPending  
		{
			get
			{
				return mIsPending;
			}
		}

		public bool IsSubmitted  
		{
			get
			{
				return mIsSubmitted;
			}
		}

		public bool IsRejected  
		{
			get
			{
				return mIsRejected;
			}
		}

		public bool IsApproved  
		{
			get
			{
				return mIsApproved;
			}
		}		
		#endregion Members

		#region Methods (2)

		// Public Methods (1) 

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// The parent argument is ignored; the match is made on the description alone.
			return TimesheetStatusFactory.GetFactory().GetTimesheetStatus(job, this.Description);
		}


		// Protected Methods (1) 

		protected override void Init()
		{
			mIsPending = Pending.Equals(this.Description);
			mIsSubmitted = Submitted.Equals(this.Description);
			mIsRejected = Rejected.Equals(this.Description);
			mIsApproved = Approved.Equals(this.Description);
		}
		#endregion Methods
	}
}
