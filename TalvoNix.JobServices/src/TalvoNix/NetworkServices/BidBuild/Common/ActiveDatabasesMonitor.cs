/*
 * Counts jobs that currently have at least one user, driven by first-open and last-close
 * notifications that add or remove the job uid in a set and log the running total. Requests can be
 * processed on several threads, so each set update and count happens under a lock on the set.
 */
using System;
using System.Collections.Generic;
using TalvoNix.NetworkServices.Common;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// Runs with multiple threads, so the shared set below is locked.
	/// </summary>
	public class ActiveDatabasesMonitor : BaseRequestConsumer
	{
		private HashSet<Guid> mActiveJobUids = new HashSet<Guid>();

		public ActiveDatabasesMonitor() : base(ThreadingModel.MultipleThreads)
		{}

		public override string[] GetTypesConsumed()
		{
			return new string[] {"FirstUserOpenedJobNotification",
								"LastUserClosedJobNotification"};
		}

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			response = null;
			result = null;
			// Only the first required job of the request is examined.
			Guid jobUid = request.JobsRequired[0];
			Job job = JobFactory.GetFactory().GetJob(jobUid);

			// Bid master jobs are ignored. A job that can no longer be loaded is still tracked and
			// is logged as "[Deleted]".
			if (job != null && job.IsBidMaster)
				return true;
			string jobCode = job?.Code ?? "[Deleted]";
			lock (mActiveJobUids)
			{
				if (request.Type == "FirstUserOpenedJobNotification")
				{
					mActiveJobUids.Add(jobUid);
					LogManager.LogImportant(Level.Information, string.Format("First user opened job: {0} - {1}", jobUid, jobCode));
				}
				else
				{
					// Remove returns false for a uid that was never added, so an unmatched close
					// is not logged as a close.
					if(mActiveJobUids.Remove(jobUid))
						LogManager.LogImportant(Level.Information, string.Format("Last user closed job: {0} - {1}", jobUid, jobCode));
				}
				LogManager.LogImportant(Level.Information, string.Format("# of Active Jobs: {0}", mActiveJobUids.Count));
			}
			return true;
		}
	}
}
