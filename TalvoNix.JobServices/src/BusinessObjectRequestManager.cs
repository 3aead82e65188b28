#region Using Directives

using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

using TalvoNix.NetworkServices.Common;
using TalvoNix.NetworkServices.BidBuild.Common;

using TalvoNix.UtilityServices.Configuration;

#endregion

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Manages the sending of business object request instances.
    /// </summary>
    public static class BusinessObjectRequestManager
    {
        #region Constants
        /// <summary>
        /// Milliseconds between main-window repaints while a blocking request waits.
        /// </summary>
        public const int BlockingRepaintInterval = 750;
        #endregion

        #region Internal Methods

        /// <summary>
        /// Must be called before any other member, because nearly all of them dereference
        /// mServerProxy.
        /// </summary>
        public static void Initialize(IBidBuildServerProxy serverProxy)
        {
            mServerProxy = serverProxy;
        }

        /// <summary>
        /// Gets the server proxy instance.
        /// </summary>
        public static IBidBuildServerProxy ServerProxy
        {
            get { return mServerProxy; }
        }

        /// <summary>
        /// Indicates whether the current request being processed is from a local client.
        /// </summary>
        public static bool IsCurrentRequestFromLocalClient
        {
            get 
            {
                IRequest currentRequest = BusinessObjectRequestProcessor.CurrentRequest;
                // Returns false when no request is being processed.
                return (currentRequest != null && currentRequest.RequestorUID == mServerProxy.ClientUID);
            }
        }

        internal static bool IsRequestFromLocalClient(Guid requestorUid)
        {
            return (requestorUid == mServerProxy.ClientUID);
        }

        /// <summary>
        /// Completes all pending requests on the background thread.
        /// </summary>
        /// <remarks>
        /// This should only be used when testing. This method will send a synchronous request
        /// to the business object thread. This request will not be processed until all pending
        /// requests are completed.
        /// </remarks>
        public static void CompletePendingRequests()
        {
            // This sync request is queued behind all earlier ones, so it returns only after they
            // finish.
            InternalSendRequestCommon(new Request(mServerProxy.ClientUID, "FlushBusinessObjectThreadRequest", false,
                new Guid[] { mServerProxy.ClientUID }, new Guid[] { mServerProxy.ClientUID }, null, null),
                true, false, null, null);
        }

        /// <summary>
        /// Creates a request.
        /// </summary>
        /// <param name="requestType">The type of request to create.</param>
        /// <param name="isResponseRecipientMe">
        /// Indicates whether or not this client is marked as the recipient of the response.
        /// </param>
        /// <param name="jobsAffected">Jobs affected by the request.</param>
        /// <param name="jobsRequired">Jobs required to perform the request.</param>
        /// <param name="useServerTime">Indicates whether or not to use the server's time in the
        /// request.</param>
        /// <returns>The newly created request.</returns>
        public static Request CreateRequest(string requestType, bool isResponseRecipientMe, Job[] jobsAffected,
            Job[] jobsRequired, bool useServerTime)
        {
            Guid[] jobUidsAffected = GetJobUids(jobsAffected);
            Guid[] jobUidsRequired = GetJobUids(jobsRequired);

            return CreateRequestInternal(requestType, isResponseRecipientMe, jobUidsAffected,
                jobUidsRequired, useServerTime);
        }

        private static Request CreateRequestInternal(string requestType, bool isResponseRecipientMe,
            Guid[] jobsAffected, Guid[] jobsRequired, bool useServerTime)
        {
            // A null recipient list means no response is routed back to this client.
            Guid[] responseRecipientUids = isResponseRecipientMe ?
                new Guid[] { mServerProxy.ClientUID } : null;

            Request request = new Request(mServerProxy.ClientUID, requestType, false, null,
                responseRecipientUids, jobsRequired, jobsAffected);

            if (useServerTime)
            {
                // The server time zone is fetched once and cached for the process. The UTC time is
                // fetched on every request.
                if (mServerTimeZone == null)
                {
                    mServerTimeZone = mServerProxy.GetTimeZone();
                }

                DateTime serverTime = mServerProxy.GetUtcTime();

                // Time holds server UTC and LocalTime holds that instant converted to the server's
                // zone, so both can differ from the client clock.
                request.Time = serverTime;
                request.LocalTime = mServerTimeZone.ToLocalTime(serverTime);
            }

            return request;
        }

        public static IRequest CreateWorkRequest(Job[] jobsAffected, Job[] jobsRequired, object instance, string memberName,
            bool isProperty, bool isBlocking, bool isLocalWork, bool useServerTime, string taskName, params object[] args)
        {
            // Exactly one of methodName and propName is set, depending on isProperty.
            string methodName = isProperty ? null : memberName;
            string propName = isProperty ? memberName : null;

            BusinessObjectWorkRequest data = new BusinessObjectWorkRequest(instance, methodName,
                propName, isBlocking, isLocalWork, taskName, args);

            // Required jobs are derived from the work data only when the caller passes none.
            if (jobsRequired == null)
            {
                jobsRequired = data.GetJobsRequired(jobsAffected);
            }

            Request request = CreateRequest("BusinessObjectWorkRequest", false, jobsAffected, jobsRequired, useServerTime);
            request.Data = data;

            return request;
        }

        public static IRequest CreateColumnChangeRequest(Job job, BusinessObjectFactory factory, InputSource inputSource,
            string columnName, int columnIndex, ArrayList columnChangeInfos, IRequest sourceRequest)
        {
            ColumnChangeRequest columnChangeRequest = new ColumnChangeRequest(job, factory, inputSource, columnName, columnIndex,
                columnChangeInfos);

            // need to cycle through all input instances that will be affected by this change
            // and get the new values for all input instances so we cache them up!
            columnChangeRequest.Factory.GetUserResponses(columnChangeRequest);

            ColumnInfo columnInfo = factory.GetColumnInfo(columnName);
            Job[] jobsRequired = columnChangeRequest.GetJobsRequired(columnInfo);

            Job[] jobsAffected = columnChangeRequest.GetJobsAffected();

            Request request = CreateRequest("ColumnChangeRequest", false, jobsAffected, jobsRequired, false);

            // A request replayed from a source request keeps its original requestor, time and user
            // identity, so it is reported as that user's change.
            if (sourceRequest != null)
            {
                IBusinessObjectRequestData sourceData = (IBusinessObjectRequestData)sourceRequest.Data;

                request.RequestorUID = sourceRequest.RequestorUID;
                request.Time = sourceRequest.Time;
                request.LocalTime = sourceRequest.LocalTime;

                columnChangeRequest.UserName = sourceData.UserName;
                columnChangeRequest.UserInfo = sourceData.UserInfo;
            }

            request.Data = columnChangeRequest;

            return request;
        }

        public static IRequest CreateColumnChangeUndoRequest(IRequest request)
        {
            ColumnChangeRequest dataUndoColumnChangeRequest =
                ((ColumnChangeRequest)request.Data).GetUndoRequest();
            // The undo is linked to the original request UID, so it can be matched to the change
            // it reverses.
            dataUndoColumnChangeRequest.UndoOfRequestUID = request.UID;

            // The undo reuses the original request's job UIDs directly, so no Job lookup is
            // needed.
            Request cellChangeUndoRequest = CreateRequestInternal("ColumnChangeRequest", false,
                request.JobsAffected, request.JobsRequired, false);
            cellChangeUndoRequest.Data = dataUndoColumnChangeRequest;

            return cellChangeUndoRequest;
        }

        public static void RequestLoadJob(Job job, bool loadStoredDataNotLiveJob,
            bool sendLoadFinishedNotification)
        {
            // Loads of a job other than the bid master on the server are logged at verbose level,
            // with a stack trace, to show what triggered them.
            if (BusinessObjectFactory.IsServer && (!job.IsBidMaster))
            {
                LogManager.Log(Level.Verbose, "Server is loading job '{0}' ({1}). Live Job={2}. Stack Trace=\n{3}",
                    job.Code, job.UID, !loadStoredDataNotLiveJob, new StackTrace().ToString());
            }

            // Instead of using a BusinessObjectWorkRequest request, just use the request directly
            // because we don't want to wrap it inside the one.
            // Note that we pass in useServerTime = false here so Request.Time not overwritten.
            if (!job.IsBidMaster)
            {
                JobOperationStatus.OperationFlags flags =
                    JobOperationStatus.OperationFlags.Load |
                    JobOperationStatus.OperationFlags.LoadingConfigurationRelatedData |
                    JobOperationStatus.OperationFlags.LoadingAccessToActivity;

                // The ConnectingToServer stage is shown only when the deployment is not
                // standalone.
                if (!AppConfiguration.Instance.IsStandaloneDeployment)
                {
                    flags |= JobOperationStatus.OperationFlags.ConnectingToServer;
                }

                SendLocalJobOperationStatusNotification(true, job.UID, flags, false);
            }

            try
            {

                Job[] jobs = new Job[] { job };

                Request request = CreateRequest("LoadJobRequest", true, null, jobs, false);
            
                // custom job related values that need to be sent to the client

                request.AppendDataValue("LoadStoredDataNotLiveJob", loadStoredDataNotLiveJob);
                request.AppendDataValue("JobBaseCurrencyInfo", job.BaseCurrencyInfo);
                request.AppendDataValue("JobDefaultCurrencyInfo", job.DefaultCurrencyInfo);
           
                InternalSendRequestCommon(request, true, false, null, null);
            }
            finally
            {
                // Because it runs in finally, the Ended notification is sent even if the load
                // throws. The plain & evaluates both operands, which is harmless here since both
                // are simple bools.
                if (!job.IsBidMaster & sendLoadFinishedNotification)
                {
                    // let the client know that the job operation is complete
                    SendLocalJobOperationStatusNotification(true, job.UID,
                        JobOperationStatus.OperationFlags.LoadingAccessToActivity, true);
                }
            }

        }
        
        public static void RequestCloseJob(Job job)
        {
            RequestCloseJob(job.UID);
        }

        internal static void RequestCloseJob(Guid jobUid)
        {
            Request request = CreateRequest("CloseJobRequest", true, null, null, false);
            request.Data = jobUid;

            InternalSendRequestCommon(request, true, false, null, null);
        }
        
        public static bool RequestSaveJob(Job job, bool sendJobSavedNotification)
        {
            return InternalSendSaveJobRequest(job, sendJobSavedNotification, true, null, null);
        }

        public static void BeginSendJobConsolidationServerRequest(Guid jobUid, string methodName,
            object context = null, AsyncResponseEventHandler handler = null) 
        {
            Request request = CreateRequest("JobConsolidationServerRequest", true, null, null, false);
            // The job UID is wrapped in a Guid array that becomes the method's single argument.
            request.Data = new WorkRequest(null, methodName, null, null, new object[] { new Guid[] { jobUid } });
            mServerProxy.BeginSend(request, false, context, handler);
        }

        public static void BeginRequestSaveJob(Job job, bool sendJobSavedNotification, object context,
            AsyncResponseEventHandler asyncCallback)
        {
            InternalSendSaveJobRequest(job, sendJobSavedNotification, false, context, asyncCallback);
        }

        private static bool InternalSendSaveJobRequest(Job job, bool sendJobSavedNotification,
            bool isBlocking, object context,
            AsyncResponseEventHandler asyncCallback)
        {
            // The save request also involves a backup. Since JobFolderManager is used for node level caching
            // as well as remote Data Extractor access, we don't want the file to be left in a semi-saved
            // state when the client instance is no longer responsible for it.
            if (isBlocking)
            {
                JobOperationStatus.OperationFlags flags =
                    JobOperationStatus.OperationFlags.SaveDatabase |
                    JobOperationStatus.OperationFlags.CreatingBackup;

                // Only send the dispatch when user has a live job
                if (!AppConfiguration.Instance.IsStandaloneDeployment)
                {
                    flags |= JobOperationStatus.OperationFlags.Upload;
                }

                SendLocalJobOperationStatusNotification(true, job.UID, flags, false);
            }

            try
            {
                // Save requests are keyed to the bid master, not to the saved job. The saved job
                // is identified only through the appended data values.
                Job[] jobs = new Job[] { BidMaster.Instance };

                Request request = CreateRequest("SaveJobRequest", false, jobs, jobs, false);

                // custom job related values that need to be sent to the client
                request.AppendDataValue("JobUID", job.UID);
                request.AppendDataValue("JobUniqueIdentifier", job.UniqueIdentifier);
                request.AppendDataValue("JobCode", job.Code);
                request.AppendDataValue("SendJobSavedNotification", sendJobSavedNotification);
                request.AppendDataValue("ShowJobOperationStatus", isBlocking); // always pass to client thread

                object response = InternalSendRequestCommon(request, isBlocking, false, context, asyncCallback);

                // The response is cast to bool only for a blocking call. An async save always
                // returns true, and its real outcome goes to asyncCallback.
                return isBlocking ? (bool)response : true;
            }
            finally
            {
                // The finish notification is paired with the Starting notification above. Both are
                // sent only for blocking saves.
                if (isBlocking)
                {
                    // let the client know that the job operation is complete
                    SendLocalJobOperationStatusNotification(true, job.UID,
                        JobOperationStatus.OperationFlags.CreatingBackup, true);
                }
            }

        }

        public static void RequestDeleteJob(Job job)
        {
            // Delete requests are also keyed to the bid master. The job being deleted travels in
            // the data values.
            Job[] jobs = new Job[] { BidMaster.Instance };

            Request request = CreateRequest("DeleteJobRequest", false, jobs, jobs, false);

            // custom job related values that need to be sent to the client
            request.AppendDataValue("JobUID", job.UID);
            request.AppendDataValue("JobUniqueIdentifier", job.UniqueIdentifier);
            request.AppendDataValue("JobCode", job.Code);
            request.AppendDataValue("IsTempJob", job.IsTempJob);

            InternalSendRequestCommon(request, true, false, null, null);
        }

        public static bool RequestUpgradeJob(Job job)
        {
            if (!job.IsBidMaster)
            {
                JobOperationStatus.OperationFlags flags =
                    JobOperationStatus.OperationFlags.UpgradeSchemaAndLoad |
                    JobOperationStatus.OperationFlags.UpgradeData |
                    JobOperationStatus.OperationFlags.UpgradeSave;

                if (job.IsUpgradeBackupNeeded)
                {
                    flags |= JobOperationStatus.OperationFlags.UpgradeBackup;
                }

                SendLocalJobOperationStatusNotification(true, job.UID, flags, false);
            }

            try
            {
                Request request = CreateRequest("UpgradeJobRequest", true, null, null, false);

                // custom job related values that need to be sent to the client
                request.AppendDataValue("JobUID", job.UID);
                request.AppendDataValue("IsUpgradeBackupNeeded", job.IsUpgradeBackupNeeded);

                // A blocking send is required because the cast to bool reads the response. A
                // non-bool response makes this throw InvalidCastException.
                return (bool)InternalSendRequestCommon(request, true, false, null, null);
            }
            finally
            {
                // The Ended notification names SavingUpgradedData, the last stage that was
                // started.
                if (!job.IsBidMaster)
                {
                    // let the client know that the job operation is complete
                    SendLocalJobOperationStatusNotification(true, job.UID,
                        JobOperationStatus.OperationFlags.UpgradeSave, true);
                }
            }
        }

        public static void BeginSendJobsPublishedNotification(ArrayList jobInfos)
        {
            IRequest request = CreateRequest("JobsPublishedNotification", false, null, null, false);
            request.AppendDataValue("JobInfos", jobInfos);
            mServerProxy.BeginSend(request, false, null, null);
        }

        public static void BeginSendJobsUnpublishedNotification(ArrayList jobInfos)
        {
            IRequest request = CreateRequest("JobsUnpublishedNotification", false, null, null, false);
            request.AppendDataValue("JobInfos", jobInfos);
            mServerProxy.BeginSend(request, false, null, null);
        }

        public static void BeginSendJobSavedNotification(Guid jobUniqueIdentifier,
            Guid jobUID, string jobCode)
        {
            IRequest request = CreateRequest("JobSavedNotification", false, null, null, false);
            request.AppendDataValue("JobUniqueIdentifier", jobUniqueIdentifier);
            request.AppendDataValue("JobUID", jobUID);
            request.AppendDataValue("JobCode", jobCode);
            
            mServerProxy.BeginSend(request, false, null, null);
        }

        public static void BeginSendJobDeletedNotification(Guid jobUID, string jobCode)
        {
            IRequest request = CreateRequest("JobDeletedNotification", false, null, null, false);
            request.AppendDataValue("JobUID", jobUID);
            request.AppendDataValue("JobCode", jobCode);

            mServerProxy.BeginSend(request, false, null, null);
        }

        internal static void PostLocalJobOperationFinishNotification(
            Guid jobUid, JobOperationStatus.OperationFlags operation)
        {
            SendLocalJobOperationStatusNotification(false, jobUid, operation, true);
        }

        internal static void SendLocalJobOperationStatusNotification(bool isBlocking, Guid jobUid,
            JobOperationStatus.OperationFlags operations, bool isComplete)
        {
            // This method is a special case. The regular JobsAffected/JobsRequired logic is
            // not used because we use the old thread processing technique. To send requests
            // to the server, the old thread will queue up a request on the new thread where it
            // processes the old thread's requests. This means that if we want to set the
            // IsInstantResponse boolean to true, we have to do it manually here.

            // If a user interaction isn't allowed. AKA we're in an unattended situation (a call
            // to ContentManager.LoadJobRequestFromDisk), don't bother sending this request.
            // It's useless to us.
            if (!UIHelper.IsUserInteractionAllowed)
                return;

            JobOperationStatus.OperationStage stage = isComplete ?
                JobOperationStatus.OperationStage.Finish : JobOperationStatus.OperationStage.Start;

            IRequest request = CreateRequest("JobOperationStatusNotification", true, null,
                null, false);
            // An instant response is used only for posted (non-blocking) notifications. A blocking
            // Send waits for the notification to be handled.
            request.IsInstantResponse = !isBlocking; // always true unless the call will block
            request.Data = new JobOperationStatus(jobUid, operations, stage);

            if (isBlocking)
            {
                mServerProxy.Send(request, true);
            }
            else
            {
                mServerProxy.Post(request, true);
            }
        }

        internal static void PostJobOperationFinishNotification(Guid jobUid, JobOperationStatus.OperationFlags operation,
            Guid[] recipientUids)
        {
            // When there are no recipients, nothing is sent.
            if (recipientUids == null)
                return;

            // The user's job is no longer available. We must remove all traces of the
            // status dialog since the new thread will not be calling Old_ContentManager.LoadBasedOnRequest
            // where it calls OnProcessingComplete when a Starting/Ending notification is recieved for
            // a local user.
            Request request = new Request(BusinessObjectFactory.ServerProxy.ClientUID,
                "JobOperationStatusNotification", true, recipientUids, null, null, null);
            request.IsInstantResponse = true;
            request.Data = new JobOperationStatus(jobUid, operation, JobOperationStatus.OperationStage.Finish);

            BusinessObjectFactory.ServerProxy.Post(request, false);
        }

        /// <summary>
        /// Creates a column change request using current values, sends it to the server, and returns a column
        /// change request that has reverse data from the current values (used to undo the change).
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="factory">The factory.</param>
        /// <param name="inputSource">The input source.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="columnIndex">The column index.</param>
        /// <param name="columnChangeInfos">The column change infos.</param>
        /// <param name="sourceRequest">The source request to use in lieu of generating a new one.</param>
        /// <returns>a column change request that has reverse data from the current values (used to undo the change)</returns>
        public static IRequest RequestColumnChange(Job job, BusinessObjectFactory factory, InputSource inputSource,
            string columnName, int columnIndex, ArrayList columnChangeInfos, IRequest sourceRequest)
        {
            IRequest request = CreateColumnChangeRequest(job, factory, inputSource, columnName, columnIndex,
                columnChangeInfos, sourceRequest);

            // The undo is built before the request is sent, so it captures values from before the
            // change.
            IRequest undoRequest = CreateColumnChangeUndoRequest(request);

            // SendRequestCommon treats a ColumnChangeRequest as non-blocking and non-local unless
            // the request is forced local.
            SendRequestCommon(request, null, null);

            return undoRequest;
        }

        public static IRequest RequestWorkOnProperty(Job[] jobsAffected, object instanceOrType, string propertyName,
            object newValue)
        {
            return InternalRequestWorkOnProperty(jobsAffected, instanceOrType, propertyName, true, false, false, 
                newValue, null, null);
        }

        public static IRequest RequestLocalWorkOnProperty(Job[] jobsAffected, bool useServerTime,
            object instanceOrType, string propertyName, object newValue)
        {
            return InternalRequestWorkOnProperty(jobsAffected, instanceOrType, propertyName,
                true, true, useServerTime, newValue, null, null);
        }

        public static IRequest BeginRequestWorkOnProperty(Job[] jobsAffected, object instanceOrType, string propertyName,
            object newValue, object context, AsyncResponseEventHandler completeHandler)
        {
            return InternalRequestWorkOnProperty(jobsAffected, instanceOrType, propertyName, false, false, false,
                newValue, context, completeHandler);
        }

        public static IRequest BeginRequestLocalWorkOnProperty(Job[] jobsAffected, bool useServerTime,
            object instanceOrType, string propertyName, object newValue, object context,
            AsyncResponseEventHandler completeHandler)
        {
            return InternalRequestWorkOnProperty(jobsAffected, instanceOrType, propertyName,
                false, true, useServerTime, newValue, context, completeHandler);
        }

        private static IRequest InternalRequestWorkOnProperty(Job[] jobsAffected, object instanceOrType, string propertyName,
            bool isBlocking, bool isLocal, bool useServerTime, object newValue, object context, AsyncResponseEventHandler completeHandler)
        {
            object oldValue = null;
            string redoLog = null;
            string undoLog = null;
            Type propertyType = null;

            if (instanceOrType is BusinessObject)
            {
                BusinessObject businessObject = (BusinessObject)instanceOrType;
                // For a business object, the job it is attached to replaces any jobsAffected
                // passed in, so the caller's array is ignored.
                jobsAffected = new Job[] { businessObject.JobAttachedTo };

                // A property that is missing or unreadable leaves oldValue and propertyType null.
                // The request is still built and sent, and undo then sets the property back to
                // null.
                try
                {
                    PropertyInfo businessObjectProp = businessObject.GetType().GetProperty(propertyName);
                    propertyType = businessObjectProp.PropertyType;
                    oldValue = businessObjectProp.GetValue(businessObject, null);
                }
                catch
                { 
                }

                // Log entries are built only when the attached job tracks changes and is ready.
                // Otherwise both requests carry a null task name.
                if (jobsAffected[0].IsTrackingChanges && jobsAffected[0].IsJobReady)
                {
                    redoLog = BusinessObjectFactory.ConstructFormattedLogEntry(businessObject, propertyName, oldValue, newValue, null);
                    undoLog = BusinessObjectFactory.ConstructFormattedLogEntry(businessObject, propertyName, newValue, oldValue, null);
                }
            }

            // Redo and undo are built crosswise: the redo request carries the new value and the
            // undo request carries the old one. When a value is null but the property type is
            // known, the Type object is passed in its place, so the receiver still learns which
            // property type to clear.
            object[] redoArgs = new object[] { (oldValue == null && propertyType != null) ? propertyType : oldValue };
            object[] undoArgs = new object[] { (newValue == null && propertyType != null) ? propertyType : newValue };
            
            // The redo request is given undoArgs, which hold newValue. Setting the property to
            // that value is the forward change.
            IRequest redoRequest = CreateWorkRequest(jobsAffected, jobsAffected, instanceOrType, propertyName, true,
                                                    isBlocking, isLocal, useServerTime, redoLog, undoArgs);

            // The undo request is given redoArgs, which hold oldValue, so running it restores the
            // value the property had before.
            IRequest undoRequest = CreateWorkRequest(jobsAffected, jobsAffected, instanceOrType, propertyName, true,
                                                    isBlocking, isLocal, useServerTime, undoLog, redoArgs);

            ((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = redoRequest.UID;

            // Only the redo request is sent. The undo request is returned unsent so the caller can
            // keep it for a later undo.
            SendRequestCommon(redoRequest, context, completeHandler);

            return undoRequest;
        }

        public static object RequestWork(Job[] jobsAffected, object instanceOrType,
            string methodName, string taskName, params object[] args)
        {
            return InternalRequestWorkCommon(jobsAffected, instanceOrType, methodName,
                false, true, false, false, taskName, null, null, args);
        }

        public static object RequestWork(Job jobAffected, object instanceOrType,
            string methodName, string taskName, params object[] args)
        {
            return RequestWork(new Job[] { jobAffected }, instanceOrType, methodName, taskName, args);
        }

        public static object RequestLocalWork(Job[] jobsAffected, object instanceOrType,
            bool useServerTime, string methodName, string taskName, params object[] args)
        {
            return InternalRequestWorkCommon(jobsAffected, instanceOrType, methodName,
                false, true, true, useServerTime, taskName, null, null, args);
        }

        public static void BeginRequestWork(Job[] jobsAffected, object instanceOrType,
            string methodName, string taskName, object context, AsyncResponseEventHandler completeHandler, params object[] args)
        {
            InternalRequestWorkCommon(jobsAffected, instanceOrType, methodName,
                false, false, false, false, taskName, context, completeHandler, args);
        }

        public static void BeginRequestLocalWork(Job[] jobsAffected, object instanceOrType,
            bool useServerTime, string methodName, string taskName, object context,
            AsyncResponseEventHandler completeHandler, params object[] args)
        {
            InternalRequestWorkCommon(jobsAffected, instanceOrType, methodName,
                false, false, true, useServerTime, taskName, context, completeHandler, args);
        }

        private static object InternalRequestWorkCommon(Job[] jobsAffected, object instance, string memberName,
            bool isProperty, bool isBlocking, bool isLocalWork, bool useServerTime, string taskName, object context,
            AsyncResponseEventHandler completeHandler, object[] args)
        {
            // Passing null for required jobs lets CreateWorkRequest derive them from the work
            // data.
            return InternalSendRequestCommon(CreateWorkRequest(jobsAffected, null, instance, memberName,
                isProperty, isBlocking, isLocalWork, useServerTime, taskName, args), isBlocking,
                isLocalWork, context, completeHandler);
        }

        public static object SendRequestCommon(IRequest request, object context,
            AsyncResponseEventHandler asyncCallback)
        {
            // Only BusinessObjectWorkRequest data supplies blocking and local flags. Any other
            // data is sent non-blocking and non-local.
            BusinessObjectWorkRequest workRequest = request.Data as BusinessObjectWorkRequest;
            bool isBlocking = (workRequest != null && workRequest.IsBlocking);
            bool isLocal = (workRequest != null && workRequest.IsLocalWork);

            return InternalSendRequestCommon(request, isBlocking, isLocal, context, asyncCallback);
        }

        #endregion

        #region Private Methods

        private static object InternalSendRequestCommon(IRequest r, bool isBlocking, bool isLocal,
            object context, AsyncResponseEventHandler asyncCallback)
        {
            // A caller cannot force a request to the server. Column changes, local work, and work
            // on any non-live job are always sent as local.
            if (!isLocal && IsRequestForcedLocal(r))
            {
                isLocal = true;
            }

            object resultData = null;

            // On the business object thread, the request is processed directly and synchronously.
            // The isBlocking, isLocal and callback arguments have no effect here, and the async
            // handler is never called.
            if (BusinessObjectRequestProcessor.IsBusinessObjectThread)
            {
                // Except for requests that need to be sent to the server (or the client want us
                // to use the local client), call the processor directly and have it process it
                // immediately and return. Otherwise, inform the server to delegate it.
                resultData = BusinessObjectRequestProcessor.Instance.ProcessRequestInternal(r);
            }
            else
            {
                // Proposed cell values are pushed into the displayed business objects before the
                // request leaves the main thread, so the grid shows the edit while the request is
                // still pending.
                if (r.Data is ColumnChangeRequest)
                {
                    SetProposedValues((ColumnChangeRequest)r.Data);
                }

                // If the send/post request is coming from the main thread, check
                // the state of the business object thread first.
                BusinessObjectRequestProcessor.CheckBusinessObjectThreadState();

                if (!isBlocking)
                {
                    // Non-blocking sends return null at once. The result is delivered only to
                    // asyncCallback.
                    mServerProxy.BeginSend(r, isLocal, context, asyncCallback);
                }
                else
                {
                    try
                    {
                        // Progress info is switched on before the send, and the finally block
                        // always switches it off, even if the wait throws.
                        BusinessObjectRequestProcessor.Instance.UpdateProgressInfo(true);

                        // We can't simply call mServerProxy.Send(r, false) because that will
                        // block this thread (the main thread). We need to call BeginSend so that
                        // we can get back an IAsyncResult object. With this blocking version, then we
                        // can repaint the main UI thread.
                        AsyncResponseHelper asyncHelper = new AsyncResponseHelper();
                        mServerProxy.BeginSend(r, isLocal, null, asyncHelper.ResponseHandler);

                        // The wait times out every BlockingRepaintInterval ms (750) so the main
                        // MDI window keeps repainting while the request is outstanding. A request
                        // that takes 3 seconds gives about four refreshes.
                        while (!asyncHelper.WaitForResult(BlockingRepaintInterval))
                        {
                            DialogManager.Instance.RefreshMainMdiWindow();
                        }

                        resultData = asyncHelper.Result;
                    }
                    finally
                    {
                        BusinessObjectRequestProcessor.Instance.UpdateProgressInfo(false);
                    }
                }
            }

            return resultData;
        }

        private static bool IsRequestForcedLocal(IRequest r)
        {
            // Work on the column change is always local.
            if (r.Data is ColumnChangeRequest && ((ColumnChangeRequest)r.Data).IsLocalWork)
            {
                return true;
            }

            // All business object work is always local.
            if (r.Data is BusinessObjectWorkRequest && ((BusinessObjectWorkRequest)r.Data).IsLocalWork)
            {
                return true;
            }
            
            // Check if it's a non-live job request.
            if ((r.Type == "ColumnChangeRequest" || r.Type == "BusinessObjectWorkRequest"))
            {
                if (r.JobsAffected != null)
                {
                    foreach (Guid jobUid in r.JobsAffected)
                    {
                        Job job = JobFactory.GetFactory().GetJob(jobUid);
                        if (job != null && (!job.IsLiveJob))
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }
       
        private static Guid[] GetJobUids(Job[] jobs)
        {
            Guid[] jobUids = null;

            // A null jobs array gives null, not an empty array.
            if (jobs != null)
            {
                jobUids = new Guid[jobs.Length];

                for (int i = 0; i < jobs.Length; i++)
                {
                    jobUids[i] = jobs[i].UID;
                }
            }

            return jobUids;
        }

        private static void SetProposedValues(ColumnChangeRequest columnChangeRequest)
        {
            foreach (ColumnChangeInfo columnChangeInfo in columnChangeRequest.ColumnChangeInfos)
            {
                BusinessObject businessObject = columnChangeRequest.GetBusinessObject(columnChangeInfo);
                // Infos whose business object cannot be resolved are skipped.
                if (businessObject != null)
                {
                    businessObject.SetDisplayColumnValue(
                        columnChangeRequest.GetColumnName(columnChangeInfo),
                        columnChangeInfo.mProposedValue);
                }
            }
        }

        #endregion

        #region Member Variables

        private static IBidBuildServerProxy mServerProxy;
        private static TimeZone mServerTimeZone = null;

        #endregion
    }
}
