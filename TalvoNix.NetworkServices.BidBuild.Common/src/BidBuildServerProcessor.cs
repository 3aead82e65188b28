using System;
using System.Collections;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// This class represents the main business logic for the Calc Network Services Server Processor.  It will manage
	/// the queue of requests for a given BidMaster.
	/// </summary>
	public class BidBuildServerProcessor : BaseServerProcessor
	{
		#region Helper Classes
		/// <summary>
		/// This class keeps the properties related to a particular StoredJobStateConsumer, which is required
		/// to process requests for the job (like its Business Logic) when the BidMaster client is not loaded (but yet
		/// we need to read/write the state to/from a stored-procedure).
		/// </summary>
		private class StoredJobStateConsumerInfo
		{
			/// <summary>
			/// The job whose stored state this consumer handles.
			/// </summary>
			public Guid mJobUID;
			public IRequestConsumer mConsumer;
			/// <summary>
			/// Response UIDs still pending for this consumer. Shutdown happens when the list
			/// becomes empty.
			/// </summary>
			public ArrayList mOutstandingRequestUids = new ArrayList();

			public StoredJobStateConsumerInfo(Guid jobUid, IRequestConsumer consumer)
			{
				mJobUID		= jobUid;
				mConsumer	= consumer;
			}
		}

		/// <summary>
		/// Records a job that was force-loaded for one consumer because another request needed it,
		/// and the affected jobs that keep it open.
		/// </summary>
		private class ForcedJobLoadInfo
		{
			public Guid mRequestorUID;
			public Guid mForcedConsumerUID;
			public Guid mJobUID;
			private ArrayList mJobsAffected;

			public ForcedJobLoadInfo(Guid requestorUid, Guid forcedConsumerUid, Guid jobUid, Guid[] jobsAffected)
			{
				mRequestorUID		= requestorUid;
				mForcedConsumerUID	= forcedConsumerUid;
				mJobUID				= jobUid;
				// The list is sorted so that IsJobAffected can use BinarySearch.
				mJobsAffected		= new ArrayList(jobsAffected);
				mJobsAffected.Sort();
			}

			public bool IsJobAffected(Guid jobUid)
			{
				return (mJobsAffected.BinarySearch(jobUid) > -1);
			}

			/// <summary>
			/// Returns true once no affected jobs remain, which means the forced job can be closed.
			/// </summary>
			public bool RemoveJobAffected(Guid jobUid)
			{
				mJobsAffected.Remove(jobUid);

				return (mJobsAffected.Count == 0);
			}
		}

		#endregion Helper Classes

		#region Local Data Members
		/// <summary>
		/// Factory for the per-job consumer that reads and writes stored job state when no live
		/// client has the job.
		/// </summary>
		public delegate IRequestConsumer CreateStoredJobStateHandler(Guid jobUid);

		private static readonly Guid[] EmptyGuidArray = new Guid[0];

		private IBidBuildServerProxy mBidBuildServerProxy;

		private Guid mClientUID;

		private Guid mBidMasterUID;
		private Guid[] mBidMasterUidArray;

		private bool mIsNetworkServer;

		// Consumer info for stored job state, keyed by job UID and by request UIDs for job states (for fast access during dependency resolution).
		private CreateStoredJobStateHandler mCreateStoredJobStateHandler;
		private Hashtable mStoredJobStateConsumerInfosByJobUID		= new Hashtable();
		private Hashtable mStoredJobStateConsumerInfosByRequestUID	= new Hashtable();

		// This collector gets the subjobs require to preprocess a request, keyed by request type (for fast access).
		// We may end up having interdepency issues, so the dictionary maps the request type to a delegate that gets
		// the subjobs required for that type.
		private delegate IRequest[] PreprocessRequestHandler(IRequest request);
		private Hashtable mPreprocessRequestHandlerByType = new Hashtable();

		private ArrayList mForcedJobLoadInfos = new ArrayList();

		private ArrayList mDirtyJobUIDs = new ArrayList();
		#endregion Local Data Members

		#region Constructor
		/// <summary>
		/// Constructs a new BidBuildServerProcessor object.  This object is used to managing 
		/// and attending to all synchronized tasks that are performed to ensure integretity of BidBuild data.
		/// </summary>
		public BidBuildServerProcessor(IBidBuildServerProxy localServerProxy, Guid bidMasterJobUid, bool isNetworkServer,
			CreateStoredJobStateHandler createStoredJobStateHandler) : base(localServerProxy)
		{
			mBidBuildServerProxy = localServerProxy;
			mClientUID = mBidBuildServerProxy.ClientUID;

			mBidMasterUID = bidMasterJobUid;
			mBidMasterUidArray = new Guid[] { mBidMasterUID };

			mIsNetworkServer = isNetworkServer;
			mCreateStoredJobStateHandler = createStoredJobStateHandler;

			// Request types without an entry here fall back to the base class preprocessing.
			mPreprocessRequestHandlerByType.Add("LoadJobRequest", new PreprocessRequestHandler(PreprocessLoadJobRequest));
			mPreprocessRequestHandlerByType.Add("CloseJobRequest", new PreprocessRequestHandler(PreprocessCloseJobRequest));
			mPreprocessRequestHandlerByType.Add("SaveJobRequest", new PreprocessRequestHandler(PreprocessSaveJobRequest));
			mPreprocessRequestHandlerByType.Add("DeleteJobRequest", new PreprocessRequestHandler(PreprocessDeleteJobRequest));
		}
		#endregion Constructor

		#region Overridden Members
		protected override void FulfillDependentRequestsEx(IRequest request)
		{
			// Only requests routed through PrepareJobHandler have an entry here, so fulfilled
			// requests for other consumers are ignored.
			StoredJobStateConsumerInfo consumerInfo = (StoredJobStateConsumerInfo)mStoredJobStateConsumerInfosByRequestUID[request.ResponseUID];

			if (consumerInfo != null)
			{
				consumerInfo.mOutstandingRequestUids.Remove(request.ResponseUID);
				mStoredJobStateConsumerInfosByRequestUID.Remove(request.ResponseUID);

				// The stored job state consumer lives only while it has outstanding requests. When
				// its last request is fulfilled, it is unregistered, dropped from the job map and
				// shut down, and the next request for that job creates a new one.
				if (consumerInfo.mOutstandingRequestUids.Count == 0)
				{
					// No more requests need this StoredJobState consumer, so we don't need any more updates to it.  Shut it down.
					UnregisterConsumerWork(null, consumerInfo.mConsumer);
					mStoredJobStateConsumerInfosByJobUID.Remove(consumerInfo.mJobUID);
					consumerInfo.mConsumer.Shutdown(0);
				}
			}
		}

		protected override void RemoveConsumerDependencyEx(RequestDependency dependency)
		{
			// Once a load response's dependency is resolved, the recipients are told that reading
			// the job's data is complete.
			if (dependency.Request.Type == "LoadJobResponse")
			{
				IRequest jobOperationRequest = new Request(mClientUID, "JobOperationStatusNotification", true,
					dependency.Request.RecipientUIDs, null, null, null);
				// JobsRequired[0] is the job loaded. PreprocessLoadJobRequest treats the first
				// required job as the only one.
				jobOperationRequest.Data = new JobOperationStatus(dependency.Request.JobsRequired[0], JobOperationStatus.OperationFlags.ReadData,
					JobOperationStatus.OperationStage.Finish);

				EnqueueToConsumers(jobOperationRequest);
			}
		}

		/// <summary>
		/// This routine takes a request and spliits it up into are smaller requests that are "sub-jobs" processed 
		/// type requests on the server.
		/// </summary>
		/// <param name="request">Request to retrieve job load/save requests from.</param>
		/// <returns>Array of IRequest objects that are jobs required from another source.</returns>
		protected override IRequest[] PreprocessRequest(IRequest request)
		{
			// Forced loads come first, so their sub-requests are enqueued ahead of those for the
			// request itself.
			ArrayList requestsToEnqueue = PrepareRequiredJobLoadRequests(request);
			PreprocessRequestHandler preprocessRequestHandler = (PreprocessRequestHandler)mPreprocessRequestHandlerByType[request.Type];
			if (preprocessRequestHandler != null)
			{
				requestsToEnqueue.AddRange(preprocessRequestHandler(request));
			}
			else
			{
				requestsToEnqueue.AddRange(base.PreprocessRequest(request));
			}

			// A job is marked dirty only if some consumer already has it open.
			// RemoveConsumerFromJob clears the mark once the last consumer leaves.
			SetJobsDirty(requestsToEnqueue);

			return (IRequest[])(requestsToEnqueue.ToArray(typeof(IRequest)));
		}

		private void SetJobsDirty(ArrayList requestsToEnqueue)
		{
			foreach (IRequest preprocessedRequest in requestsToEnqueue)
			{
				if ((preprocessedRequest != null) && (preprocessedRequest.JobsAffected != null))
				{
					foreach (Guid jobUid in preprocessedRequest.JobsAffected)
					{
						int index = mDirtyJobUIDs.BinarySearch(jobUid);

						if (index < 0)
						{
							ArrayList consumerUids = GetJobConsumerUids(jobUid, false);

							if ((consumerUids != null) && (consumerUids.Count > 0))
							{
								// BinarySearch returned the bitwise complement of the insertion
								// point, so inserting at ~index keeps mDirtyJobUIDs sorted, which
								// every later BinarySearch on it relies on.
								mDirtyJobUIDs.Insert(~index, jobUid);
							}
						}
					}
				}
			}
		}

		private void ClearJobDirty(Guid jobUid)
		{
			int index = mDirtyJobUIDs.BinarySearch(jobUid);

			if (index > -1)
			{
				mDirtyJobUIDs.RemoveAt(index);
			}
		}

		private ArrayList PrepareRequiredJobLoadRequests(IRequest request)
		{
			ArrayList subRequests = new ArrayList();

			if ((request.JobsAffected != null) && (request.JobsRequired != null) && (request.JobsAffected.Length > 0) &&
				(request.JobsRequired.Length > 0))
			{
				// A single required job equal to the single affected job needs no forced loads.
				// Only when a request needs jobs beyond the one it affects are other consumers of
				// the affected jobs made to load the missing ones.
				if ((request.JobsRequired.Length > 1) || (!CompareGuidArrays(request.JobsAffected, request.JobsRequired)))
				{
					foreach (Guid jobAffected in request.JobsAffected)
					{
						ArrayList jobConsumers = GetJobConsumers(jobAffected, false);

						if (jobConsumers != null)
						{
							foreach (IRequestConsumer otherConsumer in jobConsumers)
							{
								ArrayList otherConsumerJobUids = GetConsumerJobUids(otherConsumer, false);

								foreach (Guid jobUid in request.JobsRequired)
								{
									// BinarySearch assumes the consumer's job UID list is kept
									// sorted by the base class.
									if (otherConsumerJobUids.BinarySearch(jobUid) < 0)
									{
										// We need to force a job open since other consumers of the affected job require it but
										// it is not in their job consumers list.  Keep track of this fact so we can force
										// a job close when the affected job closes or the requestor goes away.
										if (otherConsumer.UID == mClientUID)
										{
											try
											{
												// Logging failures are swallowed so that they never
												// abort preprocessing.
												LogManager.Log(Level.Debug, "Local machine force loaded job '{0}' for request:\n{1}", jobUid.ToString(), request.ToString());
											}
											catch
											{
											}
										}

										IRequest loadJobRequest = new Request(otherConsumer.UID, "LoadJobRequest", false, null, 
											new Guid[] { otherConsumer.UID }, new Guid[] { jobUid }, null);
										// Forced loads are live loads, so the forced consumer is
										// registered as a user of the job.
										loadJobRequest.AppendDataValue("LoadStoredDataNotLiveJob", false);
										subRequests.AddRange(PreprocessLoadJobRequest(loadJobRequest, request));
										// The record lets CheckForcedLoad skip a later duplicate
										// load and lets CheckForcedLoadClosing close the forced
										// job when the requestor or the affected jobs go away.
										mForcedJobLoadInfos.Add(new ForcedJobLoadInfo(request.RequestorUID, otherConsumer.UID, jobUid, request.JobsAffected));
									}
								}
							}
						}
					}
				}
			}

			return subRequests;
		}

		private IRequest[] PreprocessLoadJobRequest(IRequest request)
		{
			return PreprocessLoadJobRequest(request, null);
		}

		private IRequest[] PreprocessLoadJobRequest(IRequest request, IRequest loadForRequest)
		{
			ArrayList subRequests = new ArrayList();
			Guid[] jobsRequired = request.JobsRequired;
			// Only the first required job is loaded. An empty JobsRequired array throws here.
			Guid jobRequiredUid = jobsRequired[0];
			bool isBidMasterClient = (jobRequiredUid == mBidMasterUID);
			// The unboxing cast throws if the request carries no LoadStoredDataNotLiveJob value.
			bool loadStoredDataNotLiveJob = (bool)request.GetDataValue("LoadStoredDataNotLiveJob");
			Hashtable numberOfConsumersByJobUid = null;
			IRequest flushRequest = null;
			IRequest cachedJobStateIdRequest = null;
			IRequest gatherModifiedJobStateRequest = null;
			IRequest getModifiedJobStateRequest = null;
			IRequest getStoredJobState = null;
			IRequest incrementJobCounter = null;
			IRequest firstUserOpenedJobNotification = null;
			IRequest loadJobResponse = null;

			// A forced-load helper request (loadForRequest set) always runs the full load. A
			// direct load from a consumer whose job was already force-loaded only consumes that
			// forced record and skips the counter, consumer registration and state fetches,
			// because the job is already open for it.
			if ((loadForRequest != null) || (!CheckForcedLoad(request.RequestorUID, jobRequiredUid)))
			{
				if (isBidMasterClient)
				{
					// User counts per job are gathered only for the BidMaster load and returned in
					// the response. Otherwise the response carries null.
					numberOfConsumersByJobUid = GetCountOfConsumersByJobUid();
				}

				ArrayList jobConsumers = GetJobConsumers(jobRequiredUid, false);

				// This is a newly opened job if no other running job has used it yet.  We must check if someone else
				// already requested it because the job may have been opened before, then closed but with
				// a close data check that takes a long time, so the job still resides in the server processor.
				if (jobConsumers != null)
				{
					if (isBidMasterClient)
					{
						// Get the modified job state IDs of all of the clients that are using this job.  Also, 
						// have the BidMaster client update its job state cache to what is stored in the db in the case
						// where a new user has just gained access to the job.  Although the BidMaster client
						// already took care of updating its own local state for the given request, TheBidMaster client
						// could be out of date with the job state in the DB because it hadn't
						// received a change notification for the associated save yet.  Using a GetModifiedJobStateRequest
						// instead of a GetCachedJobStateIdRequest guarantees that we update the BidMaster job state
						// with the latest from the job state.
						getModifiedJobStateRequest = new Request(mClientUID, "GetModifiedJobStateRequest", false, new Guid[] { mClientUID },
							null, jobsRequired, null);
						getModifiedJobStateRequest.AppendDataValue("RespondWithModifiedJobState", true);
					}
					else if (!loadStoredDataNotLiveJob)
					{
						// Non-BidMaster live loads ask every current user of the job for its
						// modified state, and the gather request combines their answers for the
						// new user.
						Guid[] consumerUidsWithConnection = (Guid[])(GetJobConsumerUids(jobRequiredUid, false).ToArray(typeof(Guid)));
						getModifiedJobStateRequest = new Request(mClientUID, "GetModifiedJobStateRequest", false, consumerUidsWithConnection,
							null, jobsRequired, null);
						getModifiedJobStateRequest.AppendDataValue("RespondWithModifiedJobState", false);
						gatherModifiedJobStateRequest = new Request(mClientUID, "GatherModifiedJobStateRequest", true, null, null, null, null);
						gatherModifiedJobStateRequest.AppendDataValue("OriginalRequestUID", getModifiedJobStateRequest.UID);
						gatherModifiedJobStateRequest.AppendDataValue("RemoteConsumers", jobConsumers);
						gatherModifiedJobStateRequest.AppendDataValue("JobUID", jobRequiredUid);
					}
				}

				if (!isBidMasterClient)
				{
					// If the request is not for the bidmaster, get the cached job state id of the live stored job, if
					// there is one.
					cachedJobStateIdRequest = new Request(mClientUID, "GetCachedJobStateIdRequest", false, request.ResponseRecipientUIDs,
						null, null, null);
					cachedJobStateIdRequest.Data = jobRequiredUid;
				}

				flushRequest = new Request(mClientUID, "FlushBusinessObjectThreadRequest", false, new Guid[] { mClientUID },
					new Guid[] { mClientUID }, null, null);

				// Retrieve the job state of the stored job if the client's job state is not null (i.e. it was not cached before ex. in BidGrid).
				// If it was cached before, this request is useless since we got the latest copy already with the request processed
				// above for getting the live job state -- the only caveat is that this cached copy may have been from a different BidGrid.
				getStoredJobState = new Request(mClientUID, "GetStoredJobStateRequest", false, null, null, jobsRequired, null);
				// When the BidMaster already receives live modified state, the stored state
				// request only needs to supply the additional data.
				getStoredJobState.AppendDataValue("IsAdditionalDataOnly", (isBidMasterClient && (getModifiedJobStateRequest != null)));
				getStoredJobState.AppendDataValue("ProgressRecipientUIDs", request.ResponseRecipientUIDs);
				getStoredJobState.AppendDataValue("IsLiveUser", (loadStoredDataNotLiveJob == false));

				if (!loadStoredDataNotLiveJob)
				{
					incrementJobCounter = new Request(mClientUID, "IncrementUserCounterRequest", false, null, null, mBidMasterUidArray, mBidMasterUidArray);
					incrementJobCounter.Data = jobRequiredUid;

					// We must check if someone else already requested it because the job may have been opened before, then closed but with
					// a close data check that takes a long time, so the job still resides in the server processor.
					if (GetJobConsumerUids(jobRequiredUid, false) == null)
					{
						firstUserOpenedJobNotification = new Request(mClientUID, "FirstUserOpenedJobNotification", false,
							null, null, new Guid[] { jobRequiredUid }, null);
					}

					// Only live loads register the requestor as a consumer. A stored-data-only
					// load never counts as an open user.
					AddConsumerToJob(GetConsumer(request.RequestorUID), jobRequiredUid);
				}
			}

			loadJobResponse = request.CreateResponse("LoadJobResponse");
			loadJobResponse.AppendDataValue("JobUID", jobRequiredUid);
			loadJobResponse.AppendDataValue("IsLoadingForAnotherJob", (loadForRequest != null));
			loadJobResponse.AppendDataValue("NumberOfUsersInJobs", numberOfConsumersByJobUid);
			loadJobResponse.AppendDataValue("IsJobLive", (loadStoredDataNotLiveJob == false));

			if (!isBidMasterClient)
			{
				loadJobResponse.AppendDataValue("JobBaseCurrencyInfo", request.GetDataValue("JobBaseCurrencyInfo"));
				loadJobResponse.AppendDataValue("JobDefaultCurrencyInfo", request.GetDataValue("JobDefaultCurrencyInfo"));
			}

			// Re-targets getStoredJobState to this job's stored job state consumer. A skipped
			// forced load passes null, which is ignored.
			PrepareJobHandler(getStoredJobState, jobRequiredUid);

			IRequestConsumer consumer = GetConsumer(request.RequestorUID);
			// The stored state fetch waits for the business object thread flush and the cached
			// state ID. The response waits for the stored state and either the gathered or direct
			// modified state.
			CreateDependency(consumer, getStoredJobState, Timeouts.ClientGetCachedStateIdTimeout, flushRequest, cachedJobStateIdRequest);
			CreateDependency(consumer, loadJobResponse, TimeSpan.Zero, getStoredJobState, (gatherModifiedJobStateRequest != null) ? gatherModifiedJobStateRequest :
				getModifiedJobStateRequest);

			// Add all prerequisite requests.
			subRequests.Add(flushRequest);
			subRequests.Add(cachedJobStateIdRequest);
			subRequests.Add(getModifiedJobStateRequest);
			subRequests.Add(gatherModifiedJobStateRequest);
			subRequests.Add(getStoredJobState);
			subRequests.Add(loadJobResponse);
			subRequests.Add(incrementJobCounter);

			if (firstUserOpenedJobNotification != null)
			{
				subRequests.Add(firstUserOpenedJobNotification);
			}

			return (IRequest[])(subRequests.ToArray(typeof(IRequest)));
		}

		private IRequest[] PreprocessCloseJobRequest(IRequest request)
		{
			return PreprocessCloseJobRequest(request, false);
		}

		private IRequest[] PreprocessCloseJobRequest(IRequest request, bool isForcedClose)
		{
			ArrayList subRequests = new ArrayList();
			// A CloseJobRequest carries the job UID as its Data, not in JobsRequired.
			Guid jobRequiredUid = (Guid)request.Data;

			// A forced close does not look for further forced loads. This prevents recursion from
			// CheckForcedLoadClosing.
			if (!isForcedClose)
			{
				subRequests.AddRange(CheckForcedLoadClosing(request.RequestorUID, jobRequiredUid));
			}

			IRequest closeJobResponse = request.CreateResponse("CloseJobResponse");
			IRequest decrementJobCounter = null;
			IRequest lastUserClosedJobRequest = null;
			IRequest lastUserClosedJobNotification = null;

			closeJobResponse.Data = jobRequiredUid;

			// Check if the job is really open, else do nothing (mainly to save the DecrementJobCounter request from
			// being called multiple times for the same consumer/job combination with several closes in a
			// row without any loading in case the user has closed and reopened the job in quick succession).
			if (RemoveConsumerFromJob(GetConsumer(request.RequestorUID), jobRequiredUid))
			{
				decrementJobCounter = new Request(mClientUID, "DecrementUserCounterRequest", false, null, null, mBidMasterUidArray, mBidMasterUidArray);
				decrementJobCounter.Data = jobRequiredUid;
			}

			// Check if it's the last consumer of the job - if so, we must perform some last-minute actions (like preparing
			// the job in the job cache for check-in) before allowing the job to be fully unloaded.
			if (GetJobConsumerUids(jobRequiredUid, false) == null)
			{
				lastUserClosedJobRequest = new Request(mClientUID, "LastUserClosedJobRequest", false, null, null, new Guid[] { jobRequiredUid }, null);

				PrepareJobHandler(lastUserClosedJobRequest, jobRequiredUid);

				// This is a notification request.
				lastUserClosedJobNotification = new Request(mClientUID, "LastUserClosedJobNotification", false, null, null,
					new Guid[] { jobRequiredUid }, null);
			}

			subRequests.Add(closeJobResponse);
			subRequests.Add(decrementJobCounter);
			subRequests.Add(lastUserClosedJobRequest);
			subRequests.Add(lastUserClosedJobNotification);

			return (IRequest[])(subRequests.ToArray(typeof(IRequest)));
		}

		private IRequest[] PreprocessSaveJobRequest(IRequest request)
		{
			Guid jobRequiredUid = (Guid)request.GetDataValue("JobUID");
			Guid jobUniqueIdentifier = (Guid)request.GetDataValue("JobUniqueIdentifier");
			string jobCode = (string)request.GetDataValue("JobCode");
			bool sendJobSavedNotification = (bool)request.GetDataValue("SendJobSavedNotification");
			IRequest jobSavingNotificationRequest = new Request(mClientUID, "JobSavingNotification", true, null, null,
				new Guid[] { jobRequiredUid }, null);
			IRequest prepareForSaveJobRequest = new Request(mClientUID, "PrepareForSaveJobRequest", false, null, null,
				mBidMasterUidArray, mBidMasterUidArray);
			IRequest storeJobStateRequest = request.CreateResponse("StoreJobStateRequest");

			prepareForSaveJobRequest.AppendDataValue("JobUID", jobRequiredUid);
			prepareForSaveJobRequest.AppendDataValue("SaveRequestUID", request.UID);
			prepareForSaveJobRequest.AppendDataValue("SaveRequestorUID", request.RequestorUID);

			storeJobStateRequest.AppendDataValue("JobUID", jobRequiredUid);
			storeJobStateRequest.AppendDataValue("JobUniqueIdentifier", jobUniqueIdentifier);
			storeJobStateRequest.AppendDataValue("JobCode", jobCode);
			storeJobStateRequest.AppendDataValue("RequestorUID", request.RequestorUID);
			storeJobStateRequest.AppendDataValue("SendJobSavedNotification", sendJobSavedNotification);

			PrepareJobHandler(storeJobStateRequest, jobRequiredUid);

			// Order of pre-saving operations cannot be controlled, so we order the StoredJobState save request
			// as a dependency of the prepare-for-save request.
			IRequestConsumer consumer = GetConsumer(request.RequestorUID);
			// The store request runs only after the BidMaster has prepared for the save.
			CreateDependency(consumer, storeJobStateRequest, TimeSpan.Zero, prepareForSaveJobRequest);

			// Return the request for the job save notification, the prepare-for-save request, and the store-job-state request.
			return new IRequest[] { jobSavingNotificationRequest, prepareForSaveJobRequest, storeJobStateRequest };
		}

		private IRequest[] PreprocessDeleteJobRequest(IRequest request)
		{
			Guid jobRequiredUid = (Guid)request.GetDataValue("JobUID");
			Guid jobUniqueIdentifier = (Guid)request.GetDataValue("JobUniqueIdentifier");
			string jobCode = (string)request.GetDataValue("JobCode");
			bool isTempJob = (bool)request.GetDataValue("IsTempJob");
			IRequest deleteJobResponse = request.CreateResponse("DeleteJobResponse");
			// The store request is addressed to the same recipients as the delete response.
			// PrepareJobHandler then re-targets it to the job's stored state handler.
			IRequest storeJobStateRequest = new Request(mClientUID, "StoreJobStateRequest", false, null, deleteJobResponse.RecipientUIDs, null, null);

			deleteJobResponse.AppendDataValue("JobUID", jobRequiredUid);
			// The client can match the delete response to the store request's eventual response.
			deleteJobResponse.AppendDataValue("SaveRequestUID", storeJobStateRequest.ResponseUID);

			storeJobStateRequest.AppendDataValue("JobUID", jobRequiredUid);
			storeJobStateRequest.AppendDataValue("JobUniqueIdentifier", jobUniqueIdentifier);
			storeJobStateRequest.AppendDataValue("JobCode", jobCode);
			storeJobStateRequest.AppendDataValue("RequestorUID", request.RequestorUID);
			storeJobStateRequest.AppendDataValue("IsTempJob", isTempJob);
			storeJobStateRequest.AppendDataValue("IsDeleteJob", true);

			PrepareJobHandler(storeJobStateRequest, jobRequiredUid);

			IRequestConsumer consumer = GetConsumer(request.RequestorUID);
			// The state store runs only after the delete response is resolved.
			CreateDependency(consumer, storeJobStateRequest, TimeSpan.Zero, deleteJobResponse);

			// Return the delete response and the store-job-state request.
			return new IRequest[] { deleteJobResponse, storeJobStateRequest };
		}

		protected override void UnregisterConsumerWork(IRequest response, IRequestConsumer consumer)
		{
			// Each open job is closed through the normal close path before the base class
			// unregisters the consumer, so counters and forced loads are released.
			ArrayList consumerJobUids = GetConsumerJobUids(consumer, true);

			if (consumerJobUids != null)
			{
				Guid consumerUid = consumer.UID;

				foreach (Guid jobUid in consumerJobUids)
				{
					IRequest closeJobRequest = new Request(consumerUid, "CloseJobRequest", false, null, new Guid[] { consumerUid }, null, null);
					closeJobRequest.Data = jobUid;
					ProcessRequest(closeJobRequest);
				}
			}

			base.UnregisterConsumerWork(response, consumer);
		}

		protected override bool RemoveConsumerFromJob(IRequestConsumer consumer, Guid jobUid)
		{
			bool result = base.RemoveConsumerFromJob(consumer, jobUid);

			// Clears the dirty mark only when the consumer was actually removed and was the last
			// one.
			if ((result) && (GetJobConsumerUids(jobUid, false) == null))
			{
				ClearJobDirty(jobUid);
			}

			return result;
		}
		#endregion Overridden Members

		#region Helper Methods
		private bool CompareGuidArrays(Guid[] arrayA, Guid[] arrayB)
		{
			bool equal;

			if (arrayA == null)
			{
				arrayA = EmptyGuidArray;
			}
			else
			{
				// Both arrays are sorted in place, so the caller's JobsAffected and JobsRequired
				// arrays end up reordered. For example, {B, A} and {A, B} compare equal after
				// sorting.
				Array.Sort(arrayA);
			}

			if (arrayB == null)
			{
				arrayB = EmptyGuidArray;
			}
			else
			{
				Array.Sort(arrayB);
			}

			equal = (arrayA.Length == arrayB.Length);

			// The loop updates equal after each index, so it stops at the first mismatch. Two null
			// or empty arrays compare equal.
			for (int index = 0; equal && (index < arrayA.Length); equal = (arrayA[index] == arrayB[index]), index++) ;

			return equal;
		}

		private void PrepareJobHandler(IRequest request, Guid jobUid)
		{
			if (request != null)
			{
				StoredJobStateConsumerInfo consumerInfo = (StoredJobStateConsumerInfo)mStoredJobStateConsumerInfosByJobUID[jobUid];

				if (consumerInfo == null)
				{
					IRequestConsumer consumer = mCreateStoredJobStateHandler(jobUid);

					// Register the stored job state consumer.  We will never unregister it, but we will shut it down when
					// the job close request goes through fulfillment after all other requests for this consumer have been fulfilled.
					RegisterConsumersWork(null, new IRequestConsumer[] { consumer });

					// Add the stored job state consumer information for this job session UID for future use by other requests.
					consumerInfo = new StoredJobStateConsumerInfo(jobUid, consumer);
					mStoredJobStateConsumerInfosByJobUID.Add(jobUid, consumerInfo);
				}

				// Keep track of outstanding requests by job session UID (for fulfillment, dependency resolution and shutdown).
				consumerInfo.mOutstandingRequestUids.Add(request.ResponseUID);
				// Hashtable.Add throws if the same response UID is prepared twice.
				mStoredJobStateConsumerInfosByRequestUID.Add(request.ResponseUID, consumerInfo);

				// Re-target this request to the stored job state consumer for the job.
				request.RecipientUIDs = new Guid[] { consumerInfo.mConsumer.UID };
			}
		}

		private bool CheckForcedLoad(Guid forcedConsumerUid, Guid jobUid)
		{
			bool foundForcedLoad = false;

			// Only the first matching record is removed. Each forced load is consumed by one
			// direct load.
			for (int i = 0; (!foundForcedLoad && (i < mForcedJobLoadInfos.Count)); i++)
			{
				ForcedJobLoadInfo forcedJobLoadInfo = (ForcedJobLoadInfo)mForcedJobLoadInfos[i];

				if ((forcedJobLoadInfo.mForcedConsumerUID == forcedConsumerUid) && (forcedJobLoadInfo.mJobUID == jobUid))
				{
					foundForcedLoad = true;
					mForcedJobLoadInfos.RemoveAt(i);
				}
			}

			return foundForcedLoad;
		}

		private IRequest[] CheckForcedLoadClosing(Guid consumerUid, Guid jobUid)
		{
			ArrayList requests = new ArrayList();

			for (int i = 0; (i < mForcedJobLoadInfos.Count); i++)
			{
				ForcedJobLoadInfo forcedJobLoadInfo = (ForcedJobLoadInfo)mForcedJobLoadInfos[i];
				// A consumerMatch means the requestor is closing the very job that was
				// force-loaded for it, so the forced record is released at once.
				bool consumerMatch = (consumerUid == forcedJobLoadInfo.mRequestorUID) && (jobUid == forcedJobLoadInfo.mJobUID);
				// RemoveJobAffected is evaluated only when the consumer matches without being the
				// job's own close, so the short-circuit keeps unrelated records' affected lists
				// intact. A record is closed once its last affected job has been removed.
				bool jobMatch = (!consumerMatch && ((consumerUid == forcedJobLoadInfo.mRequestorUID) || (consumerUid == forcedJobLoadInfo.mForcedConsumerUID)) &&
					forcedJobLoadInfo.RemoveJobAffected(jobUid));

				if (consumerMatch || jobMatch)
				{
					IRequest closeJobRequest = new Request(forcedJobLoadInfo.mForcedConsumerUID, "CloseJobRequest", false, null, 
						new Guid[] { forcedJobLoadInfo.mForcedConsumerUID }, null, null);
					closeJobRequest.Data = forcedJobLoadInfo.mJobUID;
					requests.AddRange(PreprocessCloseJobRequest(closeJobRequest, true));
					// Decrementing i after RemoveAt makes the next pass look at the element that
					// slid into the removed slot, so no record is skipped.
					mForcedJobLoadInfos.RemoveAt(i--);
				}
			}

			return (IRequest[])(requests.ToArray(typeof(IRequest)));
		}
		#endregion Helper Methods
	}
}
