/*
 * Carries the arguments of a request to load timesheet details. It holds either a flag to load all
 * details or a set of record timesheet UIDs, and the UIDs default to an empty array rather than
 * null.
 */
using System;

namespace TalvoNix.TimesheetServices
{
	#region IsTimesheetDetaisLoadRequestedEventArgs

	[Serializable]

	public class IsTimesheetDetaisLoadRequestedEventArgs : EventArgs 
	{
		public IsTimesheetDetaisLoadRequestedEventArgs()
		{
			this.mLoadAllDetails = false;
			this.mRecordTimesheetUids = new Guid[0];
		}

		public bool LoadAllDetails 
		{
			get {return this.mLoadAllDetails;} 
			set {this.mLoadAllDetails = value;}
		}

		public Guid[] RecordTimesheetUids 
		{
			get {return this.mRecordTimesheetUids;} 
			set {this.mRecordTimesheetUids = value;}
		}

		private bool mLoadAllDetails;

		private Guid[] mRecordTimesheetUids;

	}

	 
	#endregion
}
