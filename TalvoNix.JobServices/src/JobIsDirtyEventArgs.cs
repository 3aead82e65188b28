/*
 * Carries a Job through an event along with an IsDirty flag that starts false and that any handler
 * may set to true.
 */
using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for JobIsDirtyEventArgs.
	/// </summary>
	[Serializable]
	public class JobIsDirtyEventArgs: EventArgs
	{
		private Job mJob;
		private bool mIsDirty = false;

		public JobIsDirtyEventArgs(Job job)
		{
			mJob = job;
		}

		public Job Job
		{
			get
			{
				return mJob;
			}
		}

		public bool IsDirty
		{
			get { return mIsDirty; }
			set { mIsDirty = value; }
		}
	}
}
