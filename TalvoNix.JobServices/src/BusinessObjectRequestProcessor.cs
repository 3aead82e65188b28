using System;
using System.Threading;
using System.Collections;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime;
using System.Reflection;

using TalvoNix.CommonLogging;
using TalvoNix.DataAccess;

using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;

namespace TalvoNix.JobServices
{
	public class BusinessObjectRequestProcessor : BaseRequestConsumer
	{
		public delegate void ColumnValueUpdatedEventHandler(IRequest request, ColumnChangeInfo info);

		#region Constants

		private const ThreadingModel BusinessObjectThreadingModel = ThreadingModel.DedicatedThread;
		private const string BusinessObjectThreadName = "BusinessObjectThread";

		#endregion

		#region Private Constructor

		/// <summary>
		/// Private so that Initialize is the only way to create the singleton. Every handler must
		/// be registered here, before any request arrives, because the dictionaries are read
		/// unlocked.
		/// </summary>
		private BusinessObjectRequestProcessor(ExceptionEventHandler boThreadTerminatedHandler) : base(BusinessObjectThreadingModel)
		{
			if (boThreadTerminatedHandler != null)
				BusinessObjectThreadTerminated += boThreadTerminatedHandler;

			mBlockGuiHandler = BlockGuiInternal;

			// Register all the handlers for pre and post processing of deferred work requests
			// Individual handlers must be registered for every type of request that is going to go through
			// the BO thread for any kind of pre/post processing
			mRequestPreprocessors.Add("LoadJobResponse", new PreprocessRequestHandler(PreprocessLoadJobResponse));
			mRequestPreprocessors.Add("GetModifiedJobStateRequest", new PreprocessRequestHandler(PreprocessGetModifiedJobStateRequest));
			mRequestPreprocessors.Add("ClearModifiedJobStateRequest", new PreprocessRequestHandler(PreprocessClearModifiedJobStateRequest));
			mRequestPreprocessors.Add("GetCachedJobStateIdRequest", new PreprocessRequestHandler(PreprocessGetCachedJobStateIdRequest));
			mRequestPreprocessors.Add("CloseJobResponse", new PreprocessRequestHandler(PreprocessCloseJobResponse));
			mRequestPreprocessors.Add("IncrementUserCounterRequest", new PreprocessRequestHandler(PreprocessIncrementUserCounterRequest));
			mRequestPreprocessors.Add("DecrementUserCounterRequest", new PreprocessRequestHandler(PreprocessDecrementUserCounterRequest));
			mRequestPreprocessors.Add("PrepareForSaveJobRequest", new PreprocessRequestHandler(PreprocessPrepareForSaveJobRequest));
			mRequestPreprocessors.Add("SaveJobResponse", new PreprocessRequestHandler(PreprocessSaveJobResponse));
			mRequestPreprocessors.Add("DeleteJobResponse", new PreprocessRequestHandler(PreprocessDeleteJobResponse));
			mRequestPreprocessors.Add("FlushBusinessObjectThreadRequest", new PreprocessRequestHandler(PreprocessFlushBusinessObjectThreadRequest));
			mRequestPreprocessors.Add("ReconnectRejectedNotification", new PreprocessRequestHandler(PreprocessReconnectRejectedNotification));
			mRequestPreprocessors.Add("ServerShutdownNotification", new PreprocessRequestHandler(PreprocessServerShutdownNotification));
			mRequestPreprocessors.Add("UnregisterRemoteConsumerNotification", new PreprocessRequestHandler(PreprocessUnregisterRemoteConsumerNotification));

			mRequestPostprocessors.Add("GetModifiedJobStateRequest", new PostProcessRequestHandler(PostProcessGetModifiedJobStateRequest));
			mRequestPostprocessors.Add("PrepareForSaveJobRequest", new PostProcessRequestHandler(PostProcessPrepareForSaveRequest));
			mRequestPostprocessors.Add("GetCachedJobStateIdRequest", new PostProcessRequestHandler(PostProcessGetCachedJobStateIdRequest));
			mRequestPostprocessors.Add("DeleteJobResponse", new PostProcessRequestHandler(PostProcessDeleteJobResponse));
			mRequestPostprocessors.Add("FlushBusinessObjectThreadRequest", new PostProcessRequestHandler(PostProcessFlushBusinessObjectThreadRequest));
		}

		#endregion

		#region Protected Properties (BaseRequestConsumer Overrides)

		protected override string DedicatedThreadName
		{
			get { return BusinessObjectThreadName; }
		}

		/// <summary>
		/// Invariant culture keeps number and date formatting on the BO thread independent of the
		/// user's locale.
		/// </summary>
		protected override void OnDedicatedThreadCreated(Thread thread)
		{
			// The culture of the BO thread always matches the invariant culture.  Even if a user of
			// the application has a different culture, the last value in SQL Server 	will always 
			// be used.  Only BO thread code will be able to be invariant.
			thread.CurrentCulture = ThreadCultureHelper.InvariantCulture;
		}

		#endregion

		#region Static BusinessObject Factory Methods and Objects

		public static BusinessObjectRequestProcessor Instance
		{
			get { return mInstance; }
		}

		/// <summary>
		/// Calling this again replaces the singleton. A previous instance and its thread are not
		/// stopped here.
		/// </summary>
		public static void Initialize(ExceptionEventHandler boThreadTerminatedHandler)
		{
			// At this point, there might not be an event loop installed in Windows, so we need to
			// make sure that the BusinessObjectRequestProcessor constructor doesn't call any
			// Control.Invoke() methods, since our Control will not be able to respond with data when
			// it doesn't have a target handle.  Currently, the constructor does not call Invoke().
			mInstance = new BusinessObjectRequestProcessor(boThreadTerminatedHandler);
		}

		/// <summary>
		/// Both static accessors dereference mInstance and throw before Initialize has run.
		/// </summary>
		public static bool IsBusinessObjectThread
		{
			get { return mInstance.IsDedicatedReceiveThread; }
		}

		public static bool IsBusinessObjectThreadAlive
		{
			get
			{
				lock (mInstance.mIsBusinessObjectThreadAliveLockObject)
					return mInstance.mIsBusinessObjectThreadAlive;
			}
		}

		public static void CheckBusinessObjectThreadState()
		{
			if (!IsBusinessObjectThreadAlive)
			{
				LogManager.Log(Level.UserMessage,
					"CheckBusinessObjectThreadState() failed.  BusinessObjectThread ThreadState is invalid on this client.  No further processing can be performed.");

				throw new ApplicationException(UIContent.BusinessObjectRequestProcessorErrorInvalidThreadState);
			}
		}

		#endregion

		#region Public Properties (BaseRequestConsumer Overrides)

		public override string[] GetTypesConsumed()
		{
			return mRequestTypesConsumed;
		}

		/// <summary>
		/// This method is called when the BO Thread receives a request or an instantResponse request.
		/// All IRequests are dequeued before this method is called (don't need to access the Queue field)
		/// </summary>
		/// <param name="request"></param>
		/// <returns>True if the request should be dispatched to the client, false if this class is
		/// waiting to send another response later.</returns>
		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			// Instant-response requests take the thread-pool path and never touch the batch list
			// or the current-request context.
			if (!request.IsInstantResponse)
				result = ProcessRequestCommon(request, mBatches, true, out response);
			else
				result = ProcessThreadPoolRequest(request, out response);

			// Always true: every processed request's response, even a null one, is handed on right
			// away.
			return true;
		}

		protected override bool DequeueBeforeProcessRequest
		{
			get { return true; }
		}

		#endregion

		#region Static BO Filter Properties

		public static IRequest CurrentRequest
		{
			get { return mInstance.mCurrentRequest; }
		}

		public static IBusinessObjectRequestData CurrentRequestData
		{
			get { return mInstance.mCurrentRequestData; }
		}

		public static ColumnChangeRequest CurrentColumnChangeRequest
		{
			get { return mInstance.mCurrentColumnChangeRequest; }
		}
		
		public static ColumnChangeInfo CurrentColumnChangeInfo
		{
			get { return mInstance.mCurrentColumnChangeInfo; }
		}
		
		public static BusinessObjectWorkRequest CurrentWorkRequest
		{
			get { return mInstance.mCurrentWorkRequest; }
		}

		public static bool IsCurrentRequestUsingDisplaySettings
		{ 
			get
			{
				// The display-settings flag belongs to the BO thread's current request. Any other
				// thread gets InvalidOperationException.
				if (!IsBusinessObjectThread)
					throw new InvalidOperationException();

				return mInstance.mIsCurrentRequestUsingDisplaySettings;
			}
			set
			{
				if (!IsBusinessObjectThread)
					throw new InvalidOperationException();

				mInstance.mIsCurrentRequestUsingDisplaySettings = value;
			}
		}

		/// <summary>
		/// Off the BO thread, or with no current request, the app configuration applies. On the BO
		/// thread, requests not using display settings get the default mode.
		/// </summary>
		public static UnitOfMeasureViewMode CurrentViewMode
		{
			get
			{
				if (IsBusinessObjectThread && CurrentRequestData != null)
					if (IsCurrentRequestUsingDisplaySettings)
						return CurrentRequestData.UMViewMode;
					else
						return UnitOfMeasureViewMode.Normal;
				else
					return AppConfiguration.Instance.UMViewMode;
			}
		}

		public static string GetDisplayCurrencyName(string jobCode)
		{
			// Returns null, not the configured name, when a BO request has turned display settings
			// off.
			if (IsBusinessObjectThread &&  CurrentRequestData != null)
				if (IsCurrentRequestUsingDisplaySettings)
					return CurrentRequestData.GetDisplayCurrencyName(jobCode);
				else
					return null;
			else
				return AppConfiguration.Instance.GetDisplayCurrencyName(jobCode);
		}
		
		public static DecimalPrecisionValues GetCurrentDecimalPrecision()
		{
			if (IsBusinessObjectThread && CurrentRequestData != null)
				if (IsCurrentRequestUsingDisplaySettings)
					return CurrentRequestData.DecimalPrecision;
				else
					return new DecimalPrecisionValues();
			else
				return AppConfiguration.Instance.DecimalPrecision;
		}

		public static bool IsCurrentWorkRequestLocal
		{
			get { return (CurrentWorkRequest != null) ? CurrentWorkRequest.IsLocalWork : false; }
		}

		public static bool IsCurrentRequestFromLocalClient
		{
			// Throws if ServerProxy is null while a request is current.
			get { return (CurrentRequest != null) ? CurrentRequest.RequestorUID == BusinessObjectFactory.ServerProxy.ClientUID : false; }
		}

		public static bool IsCurrentRequestUndoRequest
		{
			get { return IsBusinessObjectThread && CurrentRequestData != null && CurrentRequestData.IsUndoRequest; }
		}

		#endregion

		#region GUI Progress Methods

		internal void UpdateProgressInfo(bool increment)
		{
			// increment counts the request now starting, which is no longer in the queue. For
			// example, 2 queued plus this one shows "(3 ...)". A count of zero sends an empty
			// string, which clears the text.
			int requestCount = RequestCount + (increment ? 1 : 0);
			string formatString = string.Empty;

			if (requestCount > 0)
				formatString =
					string.Format("{0} ({1} {2})...",
									UIContent.BusinessObjectRequestProcessorWorking,
									requestCount,
									(requestCount == 1) ? 
										UIContent.BusinessObjectRequestProcessorRequestSingular :
										UIContent.BusinessObjectRequestProcessorRequestPlural);

			BusinessObjectManager.Instance.UpdateProgressInfo(formatString);
		}

		#endregion

		#region Static Data
		public static bool TrackChangesFromBusinessObjectThread = false;

		private static readonly string[] mRequestTypesConsumed =
			new string[] {	"BusinessObjectWorkRequest",
							"ColumnChangeRequest",
							"LoadJobResponse",
							"CloseJobResponse",
							"CreateJobResponse",
							"DeleteJobResponse",
							"PrepareForSaveJobRequest",
							"SaveJobResponse",
							"GetModifiedJobStateRequest",
							"ClearModifiedJobStateRequest",
							"GetCachedJobStateIdRequest",
							"IncrementUserCounterRequest",
							"DecrementUserCounterRequest",
							"FlushBusinessObjectThreadRequest",
							"ReconnectRejectedNotification",
							"ServerShutdownNotification",
							"UnregisterRemoteConsumerNotification" };

		private static bool mIsFirstLoad = true;
		#endregion

		#region Events and Event Args

		public event ColumnValueUpdatedEventHandler BeforeColumnValueUpdated;
		public event ColumnValueUpdatedEventHandler AfterColumnValueUpdated;
		public event RequestEventHandler BeforeWorkRequest;
		public event RequestEventHandler AfterWorkRequest;
		private event ExceptionEventHandler BusinessObjectThreadTerminated;

		#endregion
		
		#region Support Methods

		/// <summary>
		/// Unknown UIDs are skipped, and a null input gives an empty array, never null.
		/// </summary>
		private Job[] GetJobs(Guid[] jobUids)
		{
			ArrayList jobs = new ArrayList();

			if (jobUids != null)
				foreach (Guid jobUid in jobUids)
				{
					Job job = JobFactory.GetFactory().GetJob(jobUid);

					if (job != null)
						jobs.Add(job);
				}

			return (Job[])jobs.ToArray(typeof(Job));
		}
		#endregion
		
		#region Non-UI BO Thread Code

		#region Request Pre and Post Processing Methods

		private delegate object PreprocessRequestHandler(ref IRequest request);

		/// <summary>
		/// Runs on the receive thread, not the BO thread, so handlers must be quick. The ref lets a
		/// handler swap the request, as the unregister handler does.
		/// </summary>
		private object PreprocessRequest(ref IRequest request)
		{
			object result = null;

			// If this request is one of the requests that has a registered pre-process handler,
			// invoke it with a reference to the original request, and save any results returned
			// from the handler.
			//
			// The request can be changed in the request handler and should be as efficient as
			// possible since the pre-processing happens on the Remote Consumer Receive Thread
			// of the client and must return quickly so that all requests from a particular client
			// remain in the correct order.
			PreprocessRequestHandler handler = (PreprocessRequestHandler)mRequestPreprocessors[request.Type];

			if (handler != null)
				result = handler(ref request);

			return result;
		}

		private object PreprocessLoadJobResponse(ref IRequest request)
		{
			using (HDMethodDependencyLogger logger = new HDMethodDependencyLogger("BusinessObjectRequestProcessor.PreprocessLoadJobResponse"))
			{
				logger.CustomProperties["RequestDataLength"] = request.SerializedDataLength;

				// The job must already exist in the factory. An unknown UID turns the load into an
				// empty work request.
				Guid jobUid = (Guid)request.GetDataValue("JobUID");
				Job job = JobFactory.GetFactory().GetJob(jobUid);

				// This works on the fact that a client cannot have more than one job open.
				// After the job is opened for the first check the cache to see if we have a cached
				// job state.  After we have the initial check we should no longer need to go to SQL
				// server since we will store the cached copy.
				if (job == null)
				{
					request.Data = BusinessObjectWorkRequest.Empty;
				}
				else
				{
                        // This will happen only when the first bid job is loaded (i.e. when profile needs to be loaded from IIS)
					    // If working with a second bid job then it will use the already loaded profile.
                        if (mIsFirstLoad && !job.IsBidMaster)
                        {
                            ProfileOptimization.StartProfile("LoadJob.Profile");
                            mIsFirstLoad = false;
                        }

					logger.CustomProperties["JobUID"] = jobUid;
					logger.CustomProperties["JobCode"] = job.Code;

					// If we don't have a local client, we don't have a UI to show the load progress.
					// To make the standalone process appear more natural, we post a response to the
					// local job operation finish.
					if (!AppConfiguration.Instance.IsStandaloneDeployment)
						BusinessObjectRequestManager.PostLocalJobOperationFinishNotification(jobUid, JobOperationStatus.OperationFlags.Load);

                    StoredJobState storedJobState = request.GetDataValue("GetStoredJobStateResponse") as StoredJobState;

                    // Full stored state is merged into the shared cache and the cached copy is
                    // used. Additional-data-only state bypasses the cache.
                    if (storedJobState != null && !storedJobState.IsAdditionalDataOnly)
                        storedJobState = (StoredJobState)CachedJobStateManager.Instance.Update(job.UniqueIdentifier, storedJobState);

					ModifiedJobState modifiedJobState = request.GetDataValue("GetModifiedJobStateResponse") as ModifiedJobState;
					// A Type object stands in for a missing value in the work request argument
					// list, likely to show the parameter's type when the value is null.
					object completeJobState = typeof(CompleteJobState);

					// If we have stored state or modified state that we're loading, create
					// a complete state from it.
                    if (storedJobState != null || modifiedJobState != null)
                        completeJobState = new CompleteJobState(storedJobState, modifiedJobState);

                    object numberOfUsersInJobs = request.GetDataValue("NumberOfUsersInJobs");
                    if (numberOfUsersInJobs == null)
                        numberOfUsersInJobs = typeof(Hashtable);

                    // These casts assume the response always carries both flags. A missing value
                    // throws on the receive thread.
                    bool loadedForAnotherJob = (bool)request.GetDataValue("IsLoadingForAnotherJob");
                    bool isJobLive = (bool)request.GetDataValue("IsJobLive");

                    object baseCurrencyInfo = request.GetDataValue("JobBaseCurrencyInfo");
                    if (baseCurrencyInfo == null)
                        baseCurrencyInfo = typeof(CurrencyInfo);

                    object defaultCurrencyInfo = request.GetDataValue("JobDefaultCurrencyInfo");
                    if (defaultCurrencyInfo == null)
                        defaultCurrencyInfo = typeof(CurrencyInfo);

                    request.Data = new BusinessObjectWorkRequest(job, "LoadWork", null, true, true, null,
                        completeJobState, loadedForAnotherJob, numberOfUsersInJobs, isJobLive, baseCurrencyInfo,
					    defaultCurrencyInfo
                        );
				}

				logger.Success = true;
			}

			// Does nothing in our case
			return null;
		}

		private object PreprocessGetModifiedJobStateRequest(ref IRequest request)
		{
			bool respondWithModifiedState = (bool)request.GetDataValue("RespondWithModifiedJobState");
			object originalRequestUid = request.GetDataValue("OriginalRequestUID");

			// It's possible that someone already generated the modified state, in which case we
			// can just continue processing.  Since we don't want to generate the state off this
			// thread though, we're going to just generate it here if we don't already have it.
			if (originalRequestUid == null)
			{
				originalRequestUid = request.UID;

				// JobsRequired is assumed to hold at least one job. An empty array throws here on
				// the receive thread.
				Guid jobUid = request.JobsRequired[0];
				Job job = JobFactory.GetFactory().GetJob(jobUid);

				bool sendModifiedStateNotification = true;

				request.Data = new BusinessObjectWorkRequest(typeof(ModifiedJobStateLoader),
						"CreateModifiedJobState", null, false, true, null, job, sendModifiedStateNotification);
			}
			else
			{
				// We're going to return an empty work request since we've already cached the state locally
				request.Data =  BusinessObjectWorkRequest.Empty;
			}

			// The array order must match the casts in PostProcessGetModifiedJobStateRequest: index
			// 0 is the respond flag and index 1 is the original request UID.
			return new object[] { respondWithModifiedState, originalRequestUid };
		}

		private object PreprocessClearModifiedJobStateRequest(ref IRequest request)
		{
			ModifiedJobStateLoader.ClearModifiedState((Guid)request.Data);
			request.Data = BusinessObjectWorkRequest.Empty;
			return null;
		}

		private object PreprocessGetCachedJobStateIdRequest(ref IRequest request)
		{
			Guid jobUid = (Guid)request.Data;
			Job job = JobFactory.GetFactory().GetJob(jobUid);

			if (job == null)
				request.Data = BusinessObjectWorkRequest.Empty;
			else
				request.Data = new BusinessObjectWorkRequest(CachedJobStateManager.Instance,
						"GetCacheStateId", null, false, true, null, job.UniqueIdentifier, job.Code);

			return null;
		}

		private object PreprocessCloseJobResponse(ref IRequest request)
		{
			Guid jobUid = (Guid)request.Data;
			Job job = JobFactory.GetFactory().GetJob(jobUid);
			request.Data = new BusinessObjectWorkRequest(job, "CloseWork", null, true, false, null);
			return null;
		}

		private object PreprocessIncrementUserCounterRequest(ref IRequest request)
		{
			Guid jobUid = (Guid)request.Data;
			Job job = JobFactory.GetFactory().GetJob(jobUid);
			request.Data = new BusinessObjectWorkRequest(job, "IncrementUserCounter", null, false, false, null);
			return null;
		}

		private object PreprocessDecrementUserCounterRequest(ref IRequest request)
		{
			Guid jobUid = (Guid)request.Data;
			Job job = JobFactory.GetFactory().GetJob(jobUid);
			request.Data = new BusinessObjectWorkRequest(job, "DecrementUserCounter", null, false, false, null);
			return null;
		}

		private object PreprocessPrepareForSaveJobRequest(ref IRequest request)
		{
			Guid jobUid = (Guid)request.GetDataValue("JobUID");
			Guid saveUid = (Guid)request.GetDataValue("SaveRequestUID");
			Guid requestorUid = (Guid)request.GetDataValue("SaveRequestorUID");

			Job job = JobFactory.GetFactory().GetJob(jobUid);

			// A save is "requested" here when this client started it. Only then does
			// postprocessing reply with the prepared state.
			bool saveWasRequested = BusinessObjectFactory.ServerProxy.ClientUID.Equals(requestorUid);

			if (job == null)
			{
				request.Data = BusinessObjectWorkRequest.Empty;
			}
			else
			{
				request.Data = new BusinessObjectWorkRequest(typeof(PendingSaveStateManager),
						"PrepareForSave", null, false, false, null, job, saveUid, saveWasRequested);
			}

			// This bool is passed as preprocessArgs to PostProcessPrepareForSaveRequest, which
			// casts it back.
			return saveWasRequested;
		}

		private object PreprocessSaveJobResponse(ref IRequest request)
		{
			bool storeSavedState = (bool)request.GetDataValue("StoreJobStateResponse");
			Guid requestorUid = (Guid)request.GetDataValue("RequestorUID");
			// Comparing against true.Equals treats a missing or non-bool IsDeleteJob value as
			// false instead of failing the cast.
			bool isDeleteJob = true.Equals(request.GetDataValue("IsDeleteJob"));
			bool isFromLocalClient = BusinessObjectRequestManager.IsRequestFromLocalClient(requestorUid);

			Guid saveRequestUid = request.ResponseUID;
			// The job is found through the pending save keyed by the response UID. If no save is
			// pending, the request becomes an empty work request.
			Job job = PendingSaveStateManager.GetJob(saveRequestUid);


			if (job == null)
			{
				request.Data = BusinessObjectWorkRequest.Empty;
			}
			else
			{
				request.Data = new BusinessObjectWorkRequest(typeof(PendingSaveStateManager),
						"SaveComplete", null, true, true, null,
						job, saveRequestUid, storeSavedState, isDeleteJob, isFromLocalClient);
			}

			return null;
		}

		private object PreprocessDeleteJobResponse(ref IRequest request)
		{
			Guid saveRequestUid = (Guid)request.GetDataValue("SaveRequestUID");
			Guid jobUid = (Guid)request.GetDataValue("JobUID");

			Job job = JobFactory.GetFactory().GetJob(jobUid);

			// Set the request.Data so that it will clean up the BO after everything's done.
			request.Data = new BusinessObjectWorkRequest(job, "Delete", null, true, false, null);

			return saveRequestUid;
		}		

		private object PreprocessFlushBusinessObjectThreadRequest(ref IRequest request)
		{
			// This is just a no-op meant to return a response after everything is finished
			request.Data = new BusinessObjectWorkRequest(null, null, null, false, true, null);
			return null;
		}

		private object PreprocessReconnectRejectedNotification(ref IRequest request)
		{
			// Throwing a ForceShutdownException from preprocessing reaches the non-application
			// branch of ProcessRequestCommon. That marks the BO thread dead and raises the
			// terminated event.
			string message = "The server has rejected the request to reconnect.  The connection may have been lost for too long, or the server may have been restarted.";
			LogManager.Log(Level.UserMessage, message);
			message = UIContent.BusinessObjectRequestProcessorErrorReconnectRejected;
			throw new ForceShutdownException(message);
		}

		private object PreprocessServerShutdownNotification(ref IRequest request)
		{
			// The logged text is built in English. The user message comes from the localized
			// resource with the same two arguments.
			string message = String.Format("The server on {0} is shutting down.  {1} will need to be restarted.  Please contact your system administrator.",
				AppConfiguration.Instance.BidServerHost, CommonStrings.Tokens.Components.ProductNameEstimate);
			LogManager.Log(Level.UserMessage, message);
			message = String.Format(UIContent.BusinessObjectRequestProcessorErrorServerShutdown,
				AppConfiguration.Instance.BidServerHost, CommonStrings.Tokens.Components.ProductNameEstimate);
			throw new ForceShutdownException(message);
		}

		private object PreprocessUnregisterRemoteConsumerNotification(ref IRequest request)
		{
			Guid remoteClientUid = Guid.Empty;
			NetworkUserInfo remoteUserInfo = request.Data as NetworkUserInfo;

			if (remoteUserInfo != null)
				remoteClientUid = remoteUserInfo.ClientUID;

			// The request is cloned before Data is replaced, so the original notification object
			// is left unchanged for other consumers. The ref parameter passes the clone back to
			// the caller.
			request = request.Clone();
			request.Data = new BusinessObjectWorkRequest(typeof(BusinessObjectFactory),
				"ProcessConsumerUnregistered", null, true, false, null, remoteClientUid);

			return null;
		}

		internal object ProcessRequestInternal(IRequest request)
		{
			if (BusinessObjectFactory.IsLoggingRequests)
				LogManager.Log(Level.BusinessObjectException, "Invoking Request Directly from BO Thread -> {0}", request);

			IRequest response;
			return ProcessRequestCommon(request, new ArrayList(), false, out response);
		}

		private object ProcessRequestCommon(IRequest request, ArrayList batches, bool isRequestFromQueue, out IRequest response)
		{
			response = null;
			object result = null;

			bool showMessages = false;

			try
			{
				// Only queued requests are preprocessed, because preprocessing replaces
				// request.Data with the work request. Internal calls already carry a ready-made
				// work request.
				object preprocessArgs = isRequestFromQueue ? PreprocessRequest(ref request) : null;
				
				try
				{
					Job[] affectedJobs = GetJobs(request.JobsAffected);
		
					if (affectedJobs != null)
					{
						bool acquiredLock = false;
						// Internal requests run through ProcessRequestInternal while a queued
						// request is in progress must not overwrite or clear the current request
						// context. They only set it when nothing else is current.
						bool setCurrentRequestInfo = isRequestFromQueue || mCurrentRequest == null;
		
						try
						{
							IBusinessObjectRequestData requestData = (IBusinessObjectRequestData)request.Data;
							BusinessObjectWorkRequest workRequest = requestData as BusinessObjectWorkRequest;
							ColumnChangeRequest columnChangeRequest = requestData as ColumnChangeRequest;
							BusinessObjectFactory factory = requestData.Factory;
		
							// This will skip setting the current request info if it's some internal request
							if (setCurrentRequestInfo)
							{
								mCurrentRequest = request;
								mCurrentRequestData = requestData;
								mCurrentWorkRequest = workRequest;
								mCurrentColumnChangeRequest = columnChangeRequest;
								mCurrentColumnChangeInfo = null;
		
								showMessages = UIHelper.IsUserInteractionAllowed;
		
								UpdateProgressInfo(true);

								acquiredLock = BlockGuiIfNeeded();
							}
		
							foreach (Job affectedJob in affectedJobs)
							{
								if (affectedJob != null && factory != null && affectedJob.IsLoaded && !affectedJob.IsTrackingChanges)
								{
									bool alreadyHaveBatch = false;
		
									foreach (BatchOp op in batches)
									{
										// At most one batch is opened per job and factory pair.
										// Jobs that are not loaded, or that are tracking changes,
										// get no outer batch.
										alreadyHaveBatch = op.mJob == affectedJob && op.mFactory == factory;
										if (alreadyHaveBatch)
											break;
									}
		
									if (!alreadyHaveBatch)
									{
										factory.BeginBatchOperation(affectedJob);
										BatchOp op = new BatchOp();
										op.mFactory = factory;
										op.mJob = affectedJob;
										batches.Add(op);
									}
								}
							}
		
							try
							{
								if (columnChangeRequest != null)
								{
									int columnIndex = columnChangeRequest.mColumnIndex;
									// Change tracking follows only the first affected job. When it
									// is on, each column edit gets its own begin and end batch,
									// presumably so that each edit is tracked as its own step.
									bool allowTrackingChanges = affectedJobs[0].IsTrackingChanges;
									bool hasSecurityFields = factory.HasSecurityFields;
		
									foreach (ColumnChangeInfo info in columnChangeRequest.ColumnChangeInfos)
									{
										mCurrentColumnChangeInfo = info;
		
										BusinessObject bizObj = columnChangeRequest.GetBusinessObject(info);
		
										if (bizObj != null)
										{
											if (BeforeColumnValueUpdated != null)
												BeforeColumnValueUpdated(request, info);
		
											if (allowTrackingChanges)
												factory.BeginBatchOperation(affectedJobs[0]);
		
											try
											{
												string columnName = columnChangeRequest.GetColumnName(info);
												// The pending proposed value is dropped before the
												// read-only check. A rejected edit on a read-only
												// column still loses its proposed value.
												bizObj.RemoveProposedValue(columnName);
		
												if (!bizObj.IsColumnReadOnly(columnName, columnChangeRequest.mInputSource))
												{
													bizObj.SetColumnValue(columnName, info.mProposedValue, columnIndex, true, true);
													if (hasSecurityFields)
														bizObj.UpdateSecurityFields(columnChangeRequest.UserName, request.Time);
												}
											}
											finally
											{
												// The end-batch call and the after-event both run
												// even if SetColumnValue throws, keeping the Before
												// and After events paired for each edited object.
												if (allowTrackingChanges)
													factory.EndBatchOperation(affectedJobs[0]);
		
												if (AfterColumnValueUpdated != null)
													AfterColumnValueUpdated(request, info);
											}
										}
									}
								}
								else
								{
									try
									{
										if (BeforeWorkRequest != null)
											BeforeWorkRequest(request);
		
										// Each job is bracketed by its own begin/end batch around
										// the invoke, nested inside any outer batch opened above.
										if (factory != null)
											foreach (Job job in affectedJobs)
												factory.BeginBatchOperation(job);
		
										// workRequest is not null-checked. A request whose Data is
										// not a BusinessObjectWorkRequest and not a
										// ColumnChangeRequest fails here with a
										// NullReferenceException, which takes the non-application
										// error path.
										result = workRequest.Invoke();
									}
									finally
									{
										if (factory != null)
											foreach (Job job in affectedJobs)
												factory.EndBatchOperation(job);
		
										if (AfterWorkRequest != null)
											AfterWorkRequest(request);
									}
								}
							}
							finally
							{
								// Every batch opened for this request is closed even when the work
								// fails. The list is then cleared so the shared mBatches never
								// carries batches into the next queued request.
								foreach (BatchOp op in batches)
									op.mFactory.EndBatchOperation(op.mJob);
		
								batches.Clear();
		
								// After Clear the count is always zero, so the progress text is
								// always recomputed without the increment added earlier.
								if (batches.Count == 0)
									UpdateProgressInfo(false);
		
								// Client-cached UIDs for this request are cleared in every case,
								// including nested internal calls.
								BusinessObjectFactory.ServerProxy.ClearClientCachedUids(request.UID);
		
								if (setCurrentRequestInfo)
								{
									// Messages collected during the request are shown once at the
									// end, and only by the outermost request.
									if (UIHelper.IsUserInteractionAllowed)
										ErrorHandler.Instance.ShowAccumulatedMessages();
		
									mCurrentRequest = null;
									mCurrentRequestData = null;
									mCurrentColumnChangeRequest = null;
									mCurrentColumnChangeInfo = null;
									mCurrentWorkRequest = null;
									// Change tracking requested from the BO thread is reset only
									// when the outermost request finishes.
									TrackChangesFromBusinessObjectThread = false;
								}
							}
						}
						finally
						{
							if (acquiredLock)
								UnblockGUI();
						}
					}
				}
				finally
				{
					// Postprocessing runs in a finally block so queued requests still produce
					// their response when the work itself throws. If the postprocessor throws,
					// that exception replaces the original one.
					if (isRequestFromQueue)
						PostProcessRequest(request, preprocessArgs, ref result, out response);
				}
			}
			catch (Exception ex)
			{
				// To remove as much stack trace info as possible, peel away the reflection exceptions.
				while (ex is TargetInvocationException)
					ex = ex.InnerException;

				// BusinessObjectExceptions are logged and shown only when the request came from
				// this client. The same failure replayed from another client's request is
				// swallowed silently.
				if (ex is BusinessObjectException)
				{
					if (BusinessObjectRequestManager.IsRequestFromLocalClient(request.RequestorUID))
					{
						BusinessObjectException boEx = (BusinessObjectException)ex;

						// Unique-constraint failures are shown to the user but kept out of the
						// log.
						if (!(ex is BusinessObjectUniqueException))
							LogManager.Log(Level.BusinessObjectException, ex);

						if (showMessages)
							ErrorHandler.Instance.ShowError(boEx.Message, boEx.DetailedMessage);
					}
				}
				else if (ex is ApplicationException)
				{
					if (showMessages)
						ErrorHandler.Instance.ShowError("Error", ex.Message, ex.ToString());
					else
						LogManager.Log(Level.BusinessObjectException, ex);
				}
				else
				{
					// Any exception that is neither a BusinessObjectException nor an
					// ApplicationException marks the BO thread dead. After this,
					// CheckBusinessObjectThreadState throws for every caller and the terminated
					// handler is raised once per such failure.
					lock (mIsBusinessObjectThreadAliveLockObject)
						mIsBusinessObjectThreadAlive = false;

					if (ex is ForceShutdownException)
						LogManager.Log(Level.UserMessage, ex.Message);
					else
					{
						LogManager.Log(Level.UserMessage, "BUSINESSOBJECTFACTORY: Exception while executing work request:");
						LogManager.Log(ex);
					}

					if (BusinessObjectThreadTerminated != null)
						BusinessObjectThreadTerminated(ex);

					// Rethrows the unwrapped inner exception, not the original
					// TargetInvocationException, so callers see the real fault type; the stack
					// trace restarts here.
					throw ex;
				}
			}

			return result;
		}
		#endregion

		#region Dedicated Thread Pool Code
		private object ProcessThreadPoolRequest(IRequest request, out IRequest response)
		{
			response = null;
			object result = null;

			//This is a relic of checkin/checkout code that will post a response to the
			//original requestor when this request returns.
			if (request.Type == "GetModifiedJobStateRequest")
			{
				bool sendResponse = (bool)request.GetDataValue("RespondWithModifiedJobState");
				object originalRequest = request.GetDataValue("OriginalRequestUID");

				if (sendResponse && originalRequest != null)
				{
					result = ModifiedJobStateLoader.GetModifiedState((Guid)originalRequest);
					response = request.CreateResponse("GetModifiedJobStateResponse");
					response.Data = result;
					return result;
				}
			}

			LogManager.Log(Level.UserMessage, "BusinessObjectRequestProcessor.ProcessThreadPoolRequest() ignoring unrecognized ThreadPool request: {0}", request);
			return result;
		}
		#endregion

		#region Dedicated Thread Post Processing Methods

		private delegate void PostProcessRequestHandler(IRequest request, object preprocessArgs, ref object result, out IRequest response);

		private void PostProcessRequest(IRequest request, object preprocessArgs, ref object result, out IRequest response)
		{
			response = null;

			// If this request is one of the requests that has a registered post-process handler,
			// invoke it
			PostProcessRequestHandler handler = (PostProcessRequestHandler)mRequestPostprocessors[request.Type];

			if (handler != null)
				handler(request, preprocessArgs, ref result, out response);
		}

		private void PostProcessGetModifiedJobStateRequest(IRequest request, object preprocessArgs, ref object result, out IRequest response)
		{
			// preprocessArgs is the two-element array built by
			// PreprocessGetModifiedJobStateRequest.
			object[] args = (object[])preprocessArgs;
			bool respondWithModifiedState = (bool)args[0];
			Guid originalRequest = (Guid)args[1];

			// Checkin/Checkout Code:
			//
			// If we're respond with a requestor notification, we're going to post a response to the
			// originator of the original request. 
			if (!respondWithModifiedState)
			{
				ModifiedJobStateLoader.SetModifiedState(originalRequest, (ModifiedJobState)result);
				IRequest notifyRequest = BusinessObjectRequestManager.CreateRequest("ModifiedJobStateReadyNotification", false, null, null, false);
				notifyRequest.Data = originalRequest;
				BusinessObjectRequestManager.ServerProxy.BeginSend(notifyRequest);
				response = null;
				return;
			}

			// If noone else has generated the state, we'll just generate it and send it to the
            // user that made the original request.
			if (result == null)
				result = ModifiedJobStateLoader.GetModifiedState(originalRequest);

			response = request.CreateResponse("GetModifiedJobStateResponse");
			response.Data = result;
		}

		private void PostProcessPrepareForSaveRequest(IRequest request, object preprocessArgs, ref object result, out IRequest response)
		{
			response = null;

			if ((bool)preprocessArgs)
			{
				response = request.CreateResponse("GetModifiedJobStateResponse");
				response.Data = result;
			}
		}

		private void PostProcessGetCachedJobStateIdRequest(IRequest request, object preprocessArgs, ref object result, out IRequest response)
		{
			response = request.CreateResponse("GetCachedJobStateIdResponse");
			response.Data = result;
		}

		private void PostProcessDeleteJobResponse(IRequest request, object preprocessArgs, ref object result, out IRequest response)
		{
			BusinessObjectWorkRequest requestData = (BusinessObjectWorkRequest)request.Data;
			Job job = (Job)requestData.Target;

			// Only the local client receives the modified state of a deleted job. It is built
			// synchronously through ProcessRequestInternal so it exists before the job is torn
			// down.
			if (!BusinessObjectRequestManager.IsRequestFromLocalClient(request.RequestorUID))
			{
				response = null;
			}
			else
			{
				response = request.CreateResponse("GetModifiedJobStateResponse");
				response.Time = request.Time;
				response.LocalTime = request.LocalTime;

				// Create the modified state for the current job that's going to be deleted.  We send out
				// the response ourselves to force it to be instantaneous.  Handle modified SR requests
				// separately.
				if (job != null)
				{
					response.Data = new BusinessObjectWorkRequest(typeof(ModifiedJobStateLoader),
							"CreateModifiedJobState", null, true, true, null, job, false);

					// The response's Data is first the work request and then replaced by its
					// result.
					response.Data = ProcessRequestInternal(response);
				}
			}

			//// Send out a request to make sure that we have the pending save state queue removed at the same
			//// time as the actual deletion is happening.  If we don't do it this way, we could conceivably
			//// run into the case where someone deletes a job and then deletes the last part of the job's
			//// pending save state simultaneously, and we remove the job upon the last part's request.  This
			//// isn't possible since requests are pre-processed on the remote client consumer thread, so they
			//// should arrive in the correct order and be consolidated at that time.
			if (job != null)
			{
				// preprocessArgs is the save request UID returned by PreprocessDeleteJobResponse.
				Guid saveRequestUid = (Guid)preprocessArgs;
				// Sending a PrepareForSave with the final flag false keeps the pending save state
				// in step with the delete. The original time stamps are copied so the follow-up
				// orders with the delete.
				IRequest prepareDeleteRequest = BusinessObjectRequestManager.CreateWorkRequest(null, null, typeof(PendingSaveStateManager),
						"PrepareForSave", false, true, true, false, null, job, saveRequestUid, false);

				prepareDeleteRequest.Time = request.Time;
				prepareDeleteRequest.LocalTime = request.LocalTime;

				BusinessObjectRequestManager.SendRequestCommon(prepareDeleteRequest, null, null);
			}
		}

		private void PostProcessFlushBusinessObjectThreadRequest(IRequest request, object preprocessArgs, ref object result, out IRequest response)
		{
			response = request.CreateResponse("FlushBusinessObjectThreadResponse");
		}

		#endregion

		#region Instance Data

		private object mIsBusinessObjectThreadAliveLockObject = new object();
		private bool mIsBusinessObjectThreadAlive = true;

		private ListDictionary mRequestPreprocessors = new ListDictionary();
		private ListDictionary mRequestPostprocessors = new ListDictionary();
		private ArrayList mBatches = new ArrayList();

		private IRequest mCurrentRequest;
		private IBusinessObjectRequestData mCurrentRequestData;
		private BusinessObjectWorkRequest mCurrentWorkRequest;
		private ColumnChangeRequest mCurrentColumnChangeRequest;
		private ColumnChangeInfo mCurrentColumnChangeInfo;

		private bool mIsCurrentRequestUsingDisplaySettings = true;

		private object mGuiLockObject = new object();
		private int mGuiLockCounter;
		#endregion
		#endregion

		#region Singleton Data

		private static BusinessObjectRequestProcessor mInstance;

		private class BatchOp
		{
			public BusinessObjectFactory mFactory;
			public Job mJob;
		}

		#endregion

		#region GUI Assist Methods

		/// <summary>
		/// Always returns false, so UnblockGUI is never reached from ProcessRequestCommon.
		/// </summary>
		private bool BlockGuiIfNeeded()
		{
			return false;
		}

		private delegate void MethodInvoker();
		private MethodInvoker mBlockGuiHandler;

		private void BlockGuiInternal()
		{
			lock (mGuiLockObject)
			{
				// Block until some non-BOThread processing wakes us up, at least every 750ms to update the main menu.
				while (mGuiLockCounter > 0 && !Monitor.Wait(mGuiLockObject, 750))
					DialogManager.Instance.RefreshMainMdiWindow();
			}
		}

		private void UnblockGUI()
		{
			lock (mGuiLockObject)
			{
				mGuiLockCounter--;

				// Pulse wakes the blocked waiter only when the last outstanding lock is released.
				if (mGuiLockCounter == 0)
					Monitor.Pulse(mGuiLockObject);
			}
		}
		#endregion
	}
}
