/*
 * Runs job data upgrades on request. For an "UpgradeJobRequest" it first completes pending
 * business-object requests, then upgrades the job named by the JobUID data value, with or without
 * a backup. It replies with an "UpgradeJobResponse" whose data is the upgrade result.
 */
using System;

using TalvoNix;
using TalvoNix.NetworkServices.Common;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    public class UpgradeManager : BaseRequestConsumer
    {
        //
        // Constructors
        //
        public UpgradeManager()
            : base(ThreadingModel.DedicatedThread)
        {
        }


        //
        // Consumer Requests
        //
        public override string[] GetTypesConsumed()
        {
            return new string[] { "UpgradeJobRequest" };
        }

        protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
        {
            response = null;
            result   = null;

            // Any other type leaves response and result null, and true is still returned.
            if (request.Type == "UpgradeJobRequest")
            {
                BusinessObjectFactory.CompletePendingRequests();

                // Both data values must be present with these types; a missing or mistyped one
                // fails the unboxing cast.
                bool isUpgradeBackupNeeded = (bool) request.GetDataValue("IsUpgradeBackupNeeded");
                Guid jobUID                = (Guid) request.GetDataValue("JobUID");
                result   = BusinessObjectManager.Instance.UpgradeData(jobUID, request.RequestorUID, isUpgradeBackupNeeded);
                response = request.CreateResponse("UpgradeJobResponse");
                response.Data = result;
            }

            return true;
        }
    }
}
