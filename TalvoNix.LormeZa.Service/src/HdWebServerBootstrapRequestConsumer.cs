/*
 * Exposes a request consumer that runs queued work items against itself, along with a set of
 * authentication and data operations that those work items can target. The constructor copies the
 * authentication settings from ConfigurationUtility into fields and sets up the integration
 * logger. ProcessRequest takes the WorkRequest carried in each request, points it at this instance
 * and invokes it. The work item can then call the public methods, which forward to the static
 * DataAdapter methods with the caller's bearer string.
 */
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.LormeZa.Common;
using System.Collections.Generic;

namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// A <see cref="BaseRequestConsumer"/> that interacts with the local components of the
    /// Webserver level.
    /// </summary>
    public class HdWebServerBootstrapRequestConsumer : BaseRequestConsumer
    {
        #region Fields

        /// <summary>
        /// These five values are read once, in the constructor, so later configuration changes are
        /// not seen by this instance.
        /// </summary>
        private readonly string mTenantId;
        private readonly string mClientId;
        private readonly string mResourceId;
        private readonly string mRedirectUri;
        private readonly string mAuthContextString;

        #endregion

        #region AIP Request Consumer
        /// <summary>
        /// Instantiates a new instance of this <see cref="HdWebServerBootstrapRequestConsumer"/> class.
        /// </summary>
        public HdWebServerBootstrapRequestConsumer()
            : base(ThreadingModel.MultipleThreads)
        {
            mTenantId = ConfigurationUtility.TenantId;
            mClientId = ConfigurationUtility.ClientId;
            mResourceId = ConfigurationUtility.ResourceId;
            mRedirectUri = ConfigurationUtility.RedirectUri;
            mAuthContextString = ConfigurationUtility.AuthContextString;

            // The logger is initialized once per consumer, after the fields are set.
            InitializeCloudLogger();
        }
        #endregion

        /// <summary>
        /// Returns the names of the request types this consumer handles.
        /// </summary>
        /// <returns>The full type name of this consumer.</returns>
        public override string[] GetTypesConsumed()
        {
            // The only request type this consumer accepts is its own full type name.
            string[] types =
                {
                    typeof (HdWebServerBootstrapRequestConsumer).FullName
                };

            return types;
        }

        #region Public Methods

        protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
        {
            // The response type name is built from DataAdapter's full name plus "Response", not
            // from this consumer's name.
            response = request.CreateResponse($"{typeof(DataAdapter).FullName}Response");
            // If request.Data is not a WorkRequest, this cast throws InvalidCastException and no
            // result is produced.
            var workRequest = (WorkRequest)request.Data;
            // The work item must be bound to this instance before Invoke, so the target it calls
            // is this consumer.
            workRequest.SetTarget(this);
            // The same invocation result becomes both the response payload and the out result, and
            // the method then returns true.
            response.Data = result = workRequest.Invoke();
            return true;
        }

        public Dictionary<string, string> GetAuthenticationInformation()
        {
            // A new dictionary is built on each call, holding the five values captured at
            // construction under fixed key names.
            return new Dictionary<string, string>
            {
                {"TenantId", mTenantId},
                {"ClientId", mClientId},
                {"ResourceId", mResourceId},
                {"RedirectUri", mRedirectUri},
                {"AuthContextString", mAuthContextString }
            };
        }

        public byte[] GetActiveProjects(string bearer)
        {
            return DataAdapter.GetActiveProjects(bearer);
        }

        public bool PublishJobDataToCore(string jobCode, string bearer)
        {
            return DataAdapter.PublishJobDataToCore(jobCode, bearer);
        }

        public bool DownloadActualsFromPlan(string jobCode, string bearer)
        {
            return DataAdapter.DownloadActualsFromPlan(jobCode, bearer);
        }

        public bool DownloadInvoicesFromEbill(string bearer)
        {
            return DataAdapter.DownloadInvoicesFromEbill(bearer);
        }

        public bool PublishJobDataToControl(string jobCode, string projectSourcesystemId, string bearer)
        {
            return DataAdapter.PublishJobDataToControl(jobCode, projectSourcesystemId, bearer);
        }

        public List<ControlActual> DownloadActualsFromControl(string bearer, Filter benchmarkJobFilter, Filter benchmarkItemFilter)
        {
            return DataAdapter.DownloadActualsFromControl(bearer, benchmarkJobFilter, benchmarkItemFilter);
        }

        public List<string> GetProjectColumnValues(string columnName, string bearer)
        {
            // The bearer is passed before columnName, the reverse of this method's own parameter
            // order.
            return DataAdapter.GetProjectColumnValues(bearer, columnName);
        }

        public int GetNumberOfMatchingProjects(string bearer, Filter projectFilter)
        {
            return DataAdapter.GetNumberOfMatchingProjects(bearer, projectFilter);
        }

        #endregion

        #region Private Methods

        private void InitializeCloudLogger()
        {
            IntegrationLogger.Initialize();
        }

        #endregion
    }

}
