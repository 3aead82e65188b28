using System;
using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	public abstract partial class BusinessObjectFactory
	{
		/// <summary>
		/// The loaded jobs with the given UIDs (a request's JobsAffected); unknown UIDs are skipped
		/// and a null input gives an empty array.
		/// </summary>
		protected static Job[] GetJobs(Guid[] jobUids)
		{
			List<Job> jobs = new List<Job>();

			if (jobUids != null)
				foreach (Guid jobUid in jobUids)
				{
					Job job = JobFactory.GetFactory().GetJob(jobUid);

					if (job != null)
						jobs.Add(job);
				}

			return jobs.ToArray();
		}
	}
}
