/*
 * Tracks when each open job was last saved and forces a save once the configured interval passes
 * without one. Which requests it consumes depends on deployment: a server takes open, close and
 * saving notifications, a standalone install takes those plus ForceSaveJobRequest, and other
 * clients take only ForceSaveJobRequest. A one-minute timer scans the shared save-time map under a
 * lock and, for each overdue job, sends ForceSaveJobRequest to the consumer in that job with the
 * fewest pending requests. That consumer's ProcessRequest calls ForceSave, which starts an
 * asynchronous save if the job is dirty and savable.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.JobStates
{
	/// <summary>
	/// Listens for open job notifications and force saves the job every m minutes.
	/// </summary>
	public class AutoSaveManager : BaseRequestConsumer
	{
		#region Fields
		private string[] mRequestTypesConsumed;
		
		private IBidBuildServerProxy mServerProxy;
		/// <summary>
		/// Maps job UID to last save time; it is shared by the request thread and the timer thread,
		/// so every access holds mLockObject.
		/// </summary>
		private Dictionary<Guid, DateTime> mLastSavedTimes = new Dictionary<Guid, DateTime>();
		private TimeSpan mSaveInterval;
		private System.Timers.Timer mTimer;
		private object mLockObject = new Object();
		/// <summary>
		/// Breaks ties between equally loaded consumers.
		/// </summary>
		private Random mRandom = new Random();
		#endregion

		#region Constructors
		internal AutoSaveManager()
			: base(ThreadingModel.DedicatedThread)
		{
			Initialize();
		}
		#endregion

		#region Methods
		public override string[] GetTypesConsumed()
		{
			return mRequestTypesConsumed;
		}

		private void Initialize()
		{
			bool autoSaveOpenJobs = false;

			if (BusinessObjectFactory.IsServer)
			{
				autoSaveOpenJobs = true;
				mRequestTypesConsumed = new string[] { "FirstUserOpenedJobNotification",
					"LastUserClosedJobNotification", "JobSavingNotification" };
			}
			else if (AppConfiguration.Instance.IsStandaloneDeployment)
			{
				autoSaveOpenJobs = true;
				mRequestTypesConsumed = new string[] { "ForceSaveJobRequest", "FirstUserOpenedJobNotification",
					"LastUserClosedJobNotification", "JobSavingNotification" };
			}
			else
			{
				mRequestTypesConsumed = new string[] { "ForceSaveJobRequest" };
			}

			// With an interval of zero or less no timer starts and mServerProxy stays null, so the
			// map is kept up to date but nothing ever triggers a save.
			if (autoSaveOpenJobs && AppConfiguration.Instance.ForceSaveIntervalMinutes > 0)
			{
				mServerProxy = BusinessObjectFactory.ServerProxy;
				mSaveInterval = new TimeSpan(0, AppConfiguration.Instance.ForceSaveIntervalMinutes, 0);
				mTimer = new System.Timers.Timer();
				// Jobs are checked once a minute, so one saved 30 s into a 10-minute interval
				// becomes due at 630 s and is sent at the 660 s tick.
				mTimer.Interval = 60000; // every minute
				mTimer.Elapsed += new ElapsedEventHandler(HandleTimerElapsed);
				mTimer.Start();
			}
		}

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			response = null;
			result = null;

			try
			{
				// Only the first job UID of the request is used.
				Guid jobUid = request.JobsRequired[0];

				if (jobUid == BidMaster.StaticUID) // short cut to weed out job factory calls...
					return true;

				lock (mLockObject)
				{
					if (request.Type == "FirstUserOpenedJobNotification")
					{
						// A repeated open notification does not reset the clock for a job already
						// tracked.
						if (!mLastSavedTimes.ContainsKey(jobUid))
							mLastSavedTimes[jobUid] = DateTime.Now;
					}
					else if (request.Type == "JobSavingNotification")
					{
						// Only jobs already tracked as open get their time refreshed.
						if (mLastSavedTimes.ContainsKey(jobUid))
							mLastSavedTimes[jobUid] = DateTime.Now;
					}
					else if (request.Type == "LastUserClosedJobNotification")
					{
						mLastSavedTimes.Remove(jobUid);
					}
					else if (request.Type == "ForceSaveJobRequest")
					{
						ForceSave(jobUid);
					}
				}
			}
			catch (Exception exc)
			{
				// Every request is reported as handled, even on failure.
				LogManager.Log(exc); // don't throw exceptions because this is a timer operation
			}

			return true;
		}

		private void ForceSave(Guid jobUid)
		{
			Job job = JobFactory.GetFactory().GetJob(jobUid);

			if (job == null || !job.CanSave || !job.IsJobDirty)
				return;

			BusinessObjectRequestManager.BeginRequestSaveJob(job, true, null, null);
		}

		private void HandleTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Find all the jobs that need forced saves.
			List<Guid> jobUids = new List<Guid>();
			// UIDs are gathered under the lock and the sends happen after it is released, so
			// network calls never hold the lock.
			lock (mLockObject)
			{
				foreach (KeyValuePair<Guid, DateTime> pair in mLastSavedTimes)
				{
					Job job = JobFactory.GetFactory().GetJob(pair.Key);
					if (job == null || !job.IsAutoSaveEnabled)
						continue;

					// This loop never updates the stored time; only a JobSavingNotification does,
					// so a due job is requested again on each tick until one arrives.
					if (DateTime.Now.Subtract(pair.Value) >= mSaveInterval)
						jobUids.Add(pair.Key);
				}
			}

			foreach (Guid jobUid in jobUids)
			{
				try
				{
					// Find a new consume with the least amount of work.
					IRequestConsumer[] consumers = mServerProxy.GetConsumersInJob(jobUid);
					if (consumers != null && consumers.Length > 0)
					{
						IRequestConsumer fastConsumer = GetFastConsumer(consumers);
						Guid[] to = new Guid[] { fastConsumer.UID };
						Guid[] from = new Guid[] { this.UID };

						IRequest forceSave = new Request(mServerProxy.ClientUID,
							"ForceSaveJobRequest", false, to, from, new Guid[] { jobUid }, null);
						mServerProxy.BeginSend(forceSave, false, null, null);
					}
				}
				catch (Exception exc)
				{
					LogManager.Log(exc); // don't throw exceptions because this is a timer operation
				}
			}
		}

		private IRequestConsumer GetFastConsumer(IRequestConsumer[] consumers)
		{
			// Consumers without IRequestCount are skipped. Counts 3, 1, 1 keep the two with 1 and
			// pick one at random; if none report a count, the pick is random among all of them.
			int minCount = Int32.MaxValue;
			List<IRequestConsumer> chooseFrom = new List<IRequestConsumer>();
			foreach (IRequestConsumer consumer in consumers)
			{
				IRequestCount counter = consumer as IRequestCount;
				if (counter == null)
					continue;

				int count = counter.RequestCount;
				if (count == minCount)
					chooseFrom.Add(consumer);
				else if (count < minCount)
				{
					chooseFrom.Clear();
					chooseFrom.Add(consumer);
					minCount = count;
				}
			}

			if (chooseFrom.Count > 0)
				consumers = chooseFrom.ToArray();

			int index = mRandom.Next(0, consumers.Length);
			return consumers[index];
		}
		#endregion
	}
}
