using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// The server side of the request bus. Requests handed to Enqueue are processed one at a time
	/// on the processor's thread: answers first resolve the dependencies waiting for them, then
	/// each request is preprocessed (a derived processor may split it into sub-requests) and
	/// routed: to its recipients when it names any, otherwise to the consumers of its type (of
	/// its required jobs, when it names jobs). The processor also keeps which consumer has which
	/// job open.
	/// </summary>
	public abstract class BaseServerProcessor : IRequestConsumerHost
	{
		private readonly IServerProxy mServerProxy;
		private readonly object mSyncRoot = new object();
		private readonly WaitQueue mQueue = new WaitQueue();
		private readonly Thread mThread;
		private volatile bool mIsShutDown;

		private readonly Hashtable mConsumersByUid = new Hashtable();
		private readonly Hashtable mJobUidsByConsumerUid = new Hashtable();
		private readonly Hashtable mConsumerUidsByJobUid = new Hashtable();

		/// <summary>
		/// Dependencies by the ResponseUID of each prerequisite they still wait for.
		/// </summary>
		private readonly Hashtable mDependenciesByResponseUid = new Hashtable();
		private readonly Hashtable mHeldRequestUids = new Hashtable();

		protected BaseServerProcessor(IServerProxy serverProxy)
		{
			mServerProxy = serverProxy;

			mThread = ThreadHelper.CreateThread(ThreadProc, GetType().Name);
			mThread.Start();
		}

		protected IServerProxy ServerProxy
		{
			get { return mServerProxy; }
		}

		#region Public members
		/// <summary>
		/// Queues a request for processing.
		/// </summary>
		public void Enqueue(IRequest request)
		{
			if (!mIsShutDown && request != null)
			{
				mQueue.Enqueue(request);
			}
		}

		public void RegisterConsumers(IRequest request, IRequestConsumer[] consumers)
		{
			lock (mSyncRoot)
			{
				RegisterConsumersWork(request, consumers);
			}
		}

		public void UnregisterConsumer(IRequest request, IRequestConsumer consumer)
		{
			lock (mSyncRoot)
			{
				UnregisterConsumerWork(request, consumer);
			}
		}

		/// <summary>
		/// Stops the processor's thread; requests not yet processed are dropped.
		/// </summary>
		public void ShutDown(int timeout)
		{
			mIsShutDown = true;
			mQueue.Dispose();

			if (Thread.CurrentThread != mThread)
			{
				mThread.Join(Math.Max(timeout, 0));
			}
		}

		/// <summary>
		/// The consumers that have the job open, or null when none have.
		/// </summary>
		public ArrayList GetJobConsumers(Guid jobUid)
		{
			return GetJobConsumers(jobUid, true);
		}
		#endregion

		#region Overridable members
		/// <summary>
		/// Called with each answer that came in, after the dependencies waiting for it were
		/// resolved.
		/// </summary>
		protected virtual void FulfillDependentRequestsEx(IRequest request)
		{
		}

		/// <summary>
		/// Called when a dependency has been resolved and its request released.
		/// </summary>
		protected virtual void RemoveConsumerDependencyEx(RequestDependency dependency)
		{
		}

		/// <summary>
		/// Returns the requests to route for a request that came in (null entries are skipped).
		/// The base routes the request itself.
		/// </summary>
		protected virtual IRequest[] PreprocessRequest(IRequest request)
		{
			return new IRequest[] { request };
		}

		protected virtual void RegisterConsumersWork(IRequest request, IRequestConsumer[] consumers)
		{
			foreach (IRequestConsumer consumer in consumers)
			{
				if (consumer != null)
				{
					mConsumersByUid[consumer.UID] = consumer;

					if (consumer is BaseRequestConsumer)
					{
						((BaseRequestConsumer)consumer).Host = this;
					}
				}
			}
		}

		/// <summary>
		/// Forgets the consumer: its jobs and the dependencies its requests led to.
		/// </summary>
		protected virtual void UnregisterConsumerWork(IRequest response, IRequestConsumer consumer)
		{
			if (consumer == null)
			{
				return;
			}

			ArrayList jobUids = GetConsumerJobUids(consumer, true);
			if (jobUids != null)
			{
				foreach (Guid jobUid in jobUids)
				{
					RemoveConsumerFromJob(consumer, jobUid);
				}
			}

			mConsumersByUid.Remove(consumer.UID);

			foreach (RequestDependency dependency in GetAllDependencies())
			{
				if (dependency.Consumer == consumer)
				{
					DropDependency(dependency);
				}
			}
		}

		/// <summary>
		/// Removes the job from the consumer's open jobs; false when it was not open.
		/// </summary>
		protected virtual bool RemoveConsumerFromJob(IRequestConsumer consumer, Guid jobUid)
		{
			if (consumer == null)
			{
				return false;
			}

			lock (mSyncRoot)
			{
				ArrayList jobUids = (ArrayList)mJobUidsByConsumerUid[consumer.UID];
				int index = (jobUids == null) ? -1 : jobUids.BinarySearch(jobUid);
				if (index < 0)
				{
					return false;
				}

				jobUids.RemoveAt(index);
				if (jobUids.Count == 0)
				{
					mJobUidsByConsumerUid.Remove(consumer.UID);
				}

				ArrayList consumerUids = (ArrayList)mConsumerUidsByJobUid[jobUid];
				if (consumerUids != null)
				{
					consumerUids.Remove(consumer.UID);
					if (consumerUids.Count == 0)
					{
						mConsumerUidsByJobUid.Remove(jobUid);
					}
				}

				return true;
			}
		}
		#endregion

		#region Helpers for derived processors
		protected void AddConsumerToJob(IRequestConsumer consumer, Guid jobUid)
		{
			if (consumer == null)
			{
				return;
			}

			lock (mSyncRoot)
			{
				ArrayList jobUids = (ArrayList)mJobUidsByConsumerUid[consumer.UID];
				if (jobUids == null)
				{
					jobUids = new ArrayList();
					mJobUidsByConsumerUid[consumer.UID] = jobUids;
				}

				int index = jobUids.BinarySearch(jobUid);
				if (index < 0)
				{
					// Kept sorted, so callers can BinarySearch the list.
					jobUids.Insert(~index, jobUid);
				}

				ArrayList consumerUids = (ArrayList)mConsumerUidsByJobUid[jobUid];
				if (consumerUids == null)
				{
					consumerUids = new ArrayList();
					mConsumerUidsByJobUid[jobUid] = consumerUids;
				}

				if (!consumerUids.Contains(consumer.UID))
				{
					consumerUids.Add(consumer.UID);
				}
			}
		}

		/// <summary>
		/// The UIDs of the consumers that have the job open, or null when none have; copy gives a
		/// list the caller may keep while the processor changes.
		/// </summary>
		protected ArrayList GetJobConsumerUids(Guid jobUid, bool copy)
		{
			lock (mSyncRoot)
			{
				ArrayList consumerUids = (ArrayList)mConsumerUidsByJobUid[jobUid];
				if (consumerUids == null || consumerUids.Count == 0)
				{
					return null;
				}

				return copy ? new ArrayList(consumerUids) : consumerUids;
			}
		}

		protected ArrayList GetJobConsumers(Guid jobUid, bool copy)
		{
			lock (mSyncRoot)
			{
				ArrayList consumerUids = GetJobConsumerUids(jobUid, false);
				if (consumerUids == null)
				{
					return null;
				}

				ArrayList consumers = new ArrayList();
				foreach (Guid consumerUid in consumerUids)
				{
					IRequestConsumer consumer = GetConsumer(consumerUid);
					if (consumer != null)
					{
						consumers.Add(consumer);
					}
				}

				return (consumers.Count == 0) ? null : consumers;
			}
		}

		/// <summary>
		/// The sorted UIDs of the jobs the consumer has open, or null when it has none.
		/// </summary>
		protected ArrayList GetConsumerJobUids(IRequestConsumer consumer, bool copy)
		{
			if (consumer == null)
			{
				return null;
			}

			lock (mSyncRoot)
			{
				ArrayList jobUids = (ArrayList)mJobUidsByConsumerUid[consumer.UID];
				if (jobUids == null || jobUids.Count == 0)
				{
					return null;
				}

				return copy ? new ArrayList(jobUids) : jobUids;
			}
		}

		protected IRequestConsumer GetConsumer(Guid consumerUid)
		{
			lock (mSyncRoot)
			{
				return (IRequestConsumer)mConsumersByUid[consumerUid];
			}
		}

		/// <summary>
		/// The number of consumers per open job.
		/// </summary>
		protected Hashtable GetCountOfConsumersByJobUid()
		{
			lock (mSyncRoot)
			{
				Hashtable counts = new Hashtable();
				foreach (DictionaryEntry entry in mConsumerUidsByJobUid)
				{
					counts[entry.Key] = ((ArrayList)entry.Value).Count;
				}

				return counts;
			}
		}

		/// <summary>
		/// Holds request back until every non-null prerequisite has been answered, or until the
		/// timeout (when not zero) has passed. A request without prerequisites is not held.
		/// </summary>
		protected void CreateDependency(IRequestConsumer consumer, IRequest request, TimeSpan timeout, params IRequest[] prerequisites)
		{
			if (request == null)
			{
				return;
			}

			RequestDependency dependency = new RequestDependency(consumer, request, timeout);
			if (prerequisites != null)
			{
				foreach (IRequest prerequisite in prerequisites)
				{
					if (prerequisite != null && !dependency.mOutstandingResponseUids.Contains(prerequisite.ResponseUID))
					{
						dependency.mOutstandingResponseUids.Add(prerequisite.ResponseUID);
					}
				}
			}

			if (dependency.IsResolved)
			{
				return;
			}

			lock (mSyncRoot)
			{
				mHeldRequestUids[request.UID] = dependency;
				foreach (Guid responseUid in dependency.mOutstandingResponseUids)
				{
					ArrayList dependencies = (ArrayList)mDependenciesByResponseUid[responseUid];
					if (dependencies == null)
					{
						dependencies = new ArrayList();
						mDependenciesByResponseUid[responseUid] = dependencies;
					}

					dependencies.Add(dependency);
				}
			}

			if (timeout > TimeSpan.Zero)
			{
				// The timeout is handled on the processor's thread like any request.
				dependency.mTimer = new Timer(state => { if (!mIsShutDown) mQueue.Enqueue(state); }, dependency, timeout,
					System.Threading.Timeout.InfiniteTimeSpan);
			}
		}

		/// <summary>
		/// Runs one request through the processor: resolves what waits for it, preprocesses it and
		/// routes the resulting requests.
		/// </summary>
		protected void ProcessRequest(IRequest request)
		{
			lock (mSyncRoot)
			{
				if (Utils.IsRequestLoggingEnabled)
				{
					Utils.Log(true, "ServerProcessor {0}", request);
				}

				if (request.UID != request.ResponseUID)
				{
					FulfillDependentRequests(request);
					FulfillDependentRequestsEx(request);
				}

				IRequest[] requests = PreprocessRequest(request);
				if (requests != null)
				{
					foreach (IRequest subRequest in requests)
					{
						if (subRequest != null && !mHeldRequestUids.ContainsKey(subRequest.UID))
						{
							EnqueueToConsumers(subRequest);
						}
					}
				}
			}
		}

		/// <summary>
		/// Hands the request to its recipients, or, when it names none, to the consumers of its
		/// type (only those with one of its required jobs open, when it names jobs).
		/// </summary>
		protected void EnqueueToConsumers(IRequest request)
		{
			List<IRequestConsumer> targets = new List<IRequestConsumer>();

			lock (mSyncRoot)
			{
				if (request.RecipientUIDs != null)
				{
					foreach (Guid recipientUid in request.RecipientUIDs)
					{
						IRequestConsumer consumer = GetConsumer(recipientUid);
						if (consumer != null && !targets.Contains(consumer))
						{
							targets.Add(consumer);
						}
					}
				}
				else
				{
					Guid[] jobsRequired = request.JobsRequired;
					foreach (IRequestConsumer consumer in mConsumersByUid.Values)
					{
						if (Array.IndexOf(consumer.GetTypesConsumed() ?? new string[0], request.Type) < 0)
						{
							continue;
						}

						if (jobsRequired != null && jobsRequired.Length > 0)
						{
							ArrayList jobUids = GetConsumerJobUids(consumer, false);
							bool hasJob = false;
							foreach (Guid jobUid in jobsRequired)
							{
								hasJob |= (jobUids != null) && (jobUids.BinarySearch(jobUid) > -1);
							}

							if (!hasJob)
							{
								continue;
							}
						}

						targets.Add(consumer);
					}
				}
			}

			if (targets.Count == 0 && Utils.IsRequestLoggingEnabled)
			{
				Utils.Log(true, "No consumer for {0}", request);
			}

			foreach (IRequestConsumer consumer in targets)
			{
				try
				{
					consumer.Enqueue(request);
				}
				catch (Exception ex)
				{
					Utils.Log(false, "Failed to enqueue {0} to consumer {1}: {2}", request.Type, consumer.UID, ex);
				}
			}
		}
		#endregion

		#region Dependencies
		private void FulfillDependentRequests(IRequest response)
		{
			ArrayList dependencies = (ArrayList)mDependenciesByResponseUid[response.ResponseUID];
			if (dependencies == null)
			{
				return;
			}

			mDependenciesByResponseUid.Remove(response.ResponseUID);

			foreach (RequestDependency dependency in dependencies)
			{
				dependency.mOutstandingResponseUids.Remove(response.ResponseUID);
				dependency.Request.AppendDataValue(response.Type, response.Data);

				if (dependency.IsResolved)
				{
					ReleaseDependency(dependency);
				}
			}
		}

		private void ReleaseDependency(RequestDependency dependency)
		{
			DropDependency(dependency);
			EnqueueToConsumers(dependency.Request);
			RemoveConsumerDependencyEx(dependency);
		}

		private void DropDependency(RequestDependency dependency)
		{
			if (dependency.mTimer != null)
			{
				dependency.mTimer.Dispose();
				dependency.mTimer = null;
			}

			mHeldRequestUids.Remove(dependency.Request.UID);

			foreach (Guid responseUid in dependency.mOutstandingResponseUids)
			{
				ArrayList dependencies = (ArrayList)mDependenciesByResponseUid[responseUid];
				if (dependencies != null)
				{
					dependencies.Remove(dependency);
					if (dependencies.Count == 0)
					{
						mDependenciesByResponseUid.Remove(responseUid);
					}
				}
			}
		}

		private List<RequestDependency> GetAllDependencies()
		{
			List<RequestDependency> dependencies = new List<RequestDependency>();
			foreach (RequestDependency dependency in mHeldRequestUids.Values)
			{
				dependencies.Add(dependency);
			}

			return dependencies;
		}
		#endregion

		/// <summary>
		/// A consumer registered here finished a request; its answer is processed like any
		/// request that came in.
		/// </summary>
		void IRequestConsumerHost.ReturnResponse(IRequestConsumer consumer, IRequest request, IRequest response, object result)
		{
			if (response != null)
			{
				Enqueue(response);
			}
		}

		private void ThreadProc()
		{
			while (!mIsShutDown)
			{
				object item = mQueue.WaitPeek();
				mQueue.Dequeue();

				try
				{
					if (item is IRequest)
					{
						ProcessRequest((IRequest)item);
					}
					else if (item is RequestDependency)
					{
						// The dependency timed out: release it with what has come so far.
						lock (mSyncRoot)
						{
							RequestDependency dependency = (RequestDependency)item;
							if (mHeldRequestUids[dependency.Request.UID] == dependency)
							{
								Utils.Log(false, "Dependency timed out: {0}", dependency);
								ReleaseDependency(dependency);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Utils.Log(false, "Server processor error: {0}", ex);
				}
			}
		}
	}
}
