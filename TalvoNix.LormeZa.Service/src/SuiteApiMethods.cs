/*
 * Connects the integration service to remote web endpoints. It uploads job zip files, downloads
 * daily plans, claimed quantities, invoices, actuals and projects, and posts per-plan and
 * per-invoice status callbacks. Every network call creates its own WebClient and sends bearer as
 * the Authorization header; the only shared inputs are the configured URLs and status ids. Failure
 * handling differs by method: uploads log and rethrow, most downloads log and return null, actuals
 * throw ApplicationException, and callbacks return false. Private helpers turn the dynamic JSON
 * from Json.Decode into SuitePlan objects, and GetCleanDoubleValue maps null numbers to 0.0.
 */
using Components = TalvoNix.CommonStrings.Tokens.Components;
using TalvoNix.LormeZa.Common;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using ElraLia.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Helpers;
using System.Web.Script.Serialization;


namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// Static, with no fields except string constants, so concurrent calls share no mutable state;
    /// each method disposes its WebClient through a using block before returning or throwing.
    /// </summary>
    public static class SuiteApiMethods
    {
        /// <summary>
        /// The platform's plan callback expects these status codes. The e-bill callback uses its
        /// own pair below.
        /// </summary>
        private const string PLAN_STATUS_CODE_SUCCESS = "FINL";
        /// <summary>
        /// Both failure constants hold the same text. Each one is used only by its own callback, so
        /// editing one changes only that callback's payload.
        /// </summary>
        private const string PLAN_STATUS_CODE_FAILURE = "FAIL";
        /// <summary>
        /// Used only by PostCallbackToEbillService, where it becomes the Status field of an invoice
        /// whose tuple has Item1 true.
        /// </summary>
        private const string EBILL_STATUS_CODE_SUCCESS = "SUCCESS";
        private const string EBILL_STATUS_CODE_FAILURE = "FAIL";


        /// <summary>
        /// Sends the file at filePath to the configured core upload URL with WebClient.UploadFile
        /// and returns the FileSuccessCount read from the JSON reply. Nothing is caught silently:
        /// an empty bearer throws before any request, and every later failure is logged against
        /// jobCode and rethrown to the caller.
        /// </summary>
        public static int UploadXmlZipFileToCore(string filePath, string jobCode, string bearer)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // The empty-bearer check runs before any request is built, so no call ever goes
                // out without credentials.
                IntegrationLogger.LogErrorMessage(jobCode, Components.ProductNameCloudIntegration + " - Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegrationShort, null);
                // This is a plain Exception, not ApplicationException, so a caller that catches
                // only ApplicationException will not stop it.
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }

            // The using block disposes the client on every path, including the rethrows in both
            // catch blocks.
            using (WebClient webClient = new WebClient())
            {
                // The bearer value is sent as the whole Authorization header. It must therefore
                // already include any scheme prefix the service expects.
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                // The same three headers are set on every upload. Accept asks the service for the
                // JSON reply that is decoded below.
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/form-data");
                webClient.Headers.Add(HttpRequestHeader.Accept, "application/json");

                // The URL is read from configuration on each call, so a changed setting applies to
                // the next upload without any cached value.
                string suiteUploadUrl = ConfigurationUtility.SuiteUploadFileToCoreUrl;

                try
                {
                    // The response bytes are decoded as ASCII, so any non-ASCII character in the
                    // reply becomes '?' before JSON parsing.
                    var response = Json.Decode(Encoding.ASCII.GetString(webClient.UploadFile(suiteUploadUrl, filePath)));

                    // The response is dynamic. If FileSuccessCount is missing, the null cannot
                    // convert to int and a runtime binder exception is raised. The general catch
                    // below logs it and rethrows it.
                    int fileSuccessCount = response.FileSuccessCount;
                    // CorrelationId is read from the same dynamic reply. A missing member yields
                    // null, which string.Format prints as empty text, so unlike FileSuccessCount
                    // it does not throw.
                    LogManager.Log(
                        Level.Information,
                        string.Format("{0} - Job: {1} successfully uploaded to {2}. CorrelationId: {3}",
                            Components.ProductNameCloudIntegration,
                            jobCode,
                            Components.ProductNameCloudIntegrationShort,
                            response.CorrelationId)
                    );

                    // The returned count comes from the server as is; this method does not compare
                    // it with how many files the zip holds.
                    return fileSuccessCount;
                }
                catch (WebException webEx)
                {
                    // The bearer is handed to the logger as its third argument, as in every error
                    // log in this class. The message places Status, Response and the full
                    // exception in sections separated by blank lines.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("{0} - Unable to upload Job data to {1} (Core/Platform). Status: {2}.{3}Response:{4}{5}{6}Exception:{7}{8}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // A bare throw rethrows with the original stack trace. Callers of the upload
                    // methods get the exception after it is logged, not a return code.
                    throw;
                }
                catch (Exception ex)
                {
                    // Reached for errors outside the web request itself, such as JSON decoding of
                    // the reply or the int conversion of FileSuccessCount. The message has no
                    // Status or Response section because those exist only on WebException.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("{0} - Unable to upload Job data from {1} (Core/Platform) for an unknown reason.{2} Exception:{3}{4}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Rethrown like the web case, so both failure kinds reach the caller after a
                    // single log entry.
                    throw;
                }
            }
        }
        /// <summary>
        /// Same flow as UploadXmlZipFileToCore, but the target is the Control upload URL with
        /// projectSourcesystemId appended, and every log message is tagged Control and names the
        /// project on success. It returns the server's FileSuccessCount and rethrows every failure
        /// after logging.
        /// </summary>
        internal static int UploadXmlZipFileToControl(string filePath, string jobCode, string projectSourcesystemId, string bearer)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // The error is logged with a null third argument because the bearer being checked
                // is empty at this point.
                IntegrationLogger.LogErrorMessage(jobCode, Components.ProductNameCloudIntegration + " - Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegrationShort + " (Control)", null);
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }

            // A new client per call means the Authorization header set below never carries over
            // into another request.
            using (WebClient webClient = new WebClient())
            {
                // Headers match the core upload, so both upload paths send identical credentials
                // and content type.
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/form-data");
                webClient.Headers.Add(HttpRequestHeader.Accept, "application/json");

                // The project id is appended directly to the configured base URL. That URL must
                // therefore already end with whatever separator the id path needs.
                string suiteUploadUrl = ConfigurationUtility.SuiteUploadFileToControlUrl + projectSourcesystemId;

                try
                {
                    // The reply is decoded as ASCII and parsed by Json.Decode, the same way as the
                    // core upload.
                    var response = Json.Decode(Encoding.ASCII.GetString(webClient.UploadFile(suiteUploadUrl, filePath)));

                    // Read before the success log is written, so a reply without FileSuccessCount
                    // ends in the general catch and nothing is logged as successful.
                    int fileSuccessCount = response.FileSuccessCount;
                    LogManager.Log(
                       Level.Information,
                        string.Format("{0} - Job: {1} successfully uploaded to {2} (Control) for Project: {3}. CorrelationId: {4}",
                            Components.ProductNameCloudIntegration,
                            jobCode,
                            Components.ProductNameCloudIntegrationShort,
                            projectSourcesystemId,
                            response.CorrelationId)
                    );

                    // Returned only after the success log entry, which includes the project id and
                    // the reply's CorrelationId.
                    return fileSuccessCount;
                }
                catch (WebException webEx)
                {
                    // The bearer goes to the logger here too; the message labels the target
                    // Control rather than Core/Platform.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("{0} - Unable to upload Job data to {1} (Control). Status: {2}.{3}Response:{4}{5}{6}Exception:{7}{8}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // Rethrown unchanged after logging, the same as the core upload.
                    throw;
                }
                catch (Exception ex)
                {
                    // Covers decoding and conversion errors, as the general catch in the core
                    // upload does.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("{0} - Unable to upload Job data from {1} (Control) for an unknown reason.{2} Exception:{3}{4}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Rethrown, so the caller cannot tell a parse failure from a network failure
                    // by return value alone.
                    throw;
                }
            }
        }

        /// <summary>
        /// Downloads the claimed quantities for one job with a GET, logs the raw JSON, then builds
        /// one SuitePlan per usable item. Network failures return null, but decoding and mapping
        /// run outside the try block, so their errors reach the caller.
        /// </summary>
        public static SuitePlan[] GetClaimedQuantititiesFromService(string jobCode, string bearer)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // The log and exception text reuse the upload wording even though this method
                // downloads.
                IntegrationLogger.LogErrorMessage(jobCode, Components.ProductNameCloudIntegration + " - Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegrationShort, null);
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }

            // Declared outside the try so it can be used after it; both catch blocks return, so
            // the value is always assigned when parsing starts.
            string result;
            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                // A Content-Type header is set even though DownloadString sends no body.
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // The job code is wrapped in single quotes and appended as is. A job code
                // containing quotes, '&' or spaces is sent without URL encoding.
                string suiteQueryPlansUrl = ConfigurationUtility.SuiteDownloadClaimedQuantitiesUrl + "?JobCode='" + jobCode + "'";

                // Only the download and the raw-JSON log are guarded; anything after the catch
                // blocks is unguarded.
                try
                {
                    // Get the list of claimed quantities
                    result = webClient.DownloadString(suiteQueryPlansUrl);

                    // Log results
                    TalvoNix.UtilityServices.Configuration.LogManager.Log(
                        TalvoNix.UtilityServices.Configuration.Level.Information,
                            "Claimed Quantities JSON from endpoint" + Environment.NewLine + result + Environment.NewLine
                    );
                }
                catch (WebException webEx)
                {
                    // Logged against jobCode with the HTTP status and exception before the null
                    // return below.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("{0} - Unable to download Claimed Quantities from {1}. Status: {2}.{3}Response:{4}{5}{6}Exception:{7}{8}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // Download failures return null instead of throwing. Callers must tell null
                    // (the call failed) from an empty array (nothing to claim).
                    return null;
                }
                catch (Exception ex)
                {
                    // Also returns null, so callers see the same result for a web error and for
                    // any other failure during the download.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("{0} - Unable to download Claimed Quantities from {1} for an unknown reason.{2} Exception:{3}{4}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Null here means the request itself failed; no partial data is returned.
                    return null;
                }

                // Parsing happens outside the try block, so malformed JSON throws to the caller
                // instead of returning null.
                dynamic suiteClaimedQuantitiesApiObject = Json.Decode(result);

                // Passes the decoded dynamic value straight to the mapper; the array it returns
                // can be empty when every item was skipped or the reply held none.
                return CreateCollectionOfSuitePlansFromSuiteClaimedQuantitiesApiObject(suiteClaimedQuantitiesApiObject, bearer);
            }

        }

        /// <summary>
        /// Downloads the daily plans for a job and returns them keyed by plan id. attemptNumber
        /// appears only in the two info log messages, letting repeated calls be told apart in the
        /// log. Returns null on a download failure, and throws on an empty bearer or on malformed
        /// JSON.
        /// </summary>
        public static Dictionary<int, SuitePlan> GetPlansFromService(string jobCode, string bearer, int attemptNumber)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // Unlike the other methods, the bearer itself is passed to the logger here, though
                // it is null or empty at this point.
                IntegrationLogger.LogErrorMessage(jobCode, "Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration, bearer);
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }

            // Created before the download so the mapper can fill it in place; it is discarded if
            // the download fails.
            Dictionary<int, SuitePlan> suitePlans = new Dictionary<int, SuitePlan>();

            // Logged before the request, so the log shows an attempt even when the download then
            // fails.
            IntegrationLogger.LogInfoMessage(string.Format("Iteration[{0}]: attempting to download Daily Plan(s) from endpoint", attemptNumber), bearer);

            // Declared outside the try; both catch blocks return, so it is assigned whenever the
            // decode below runs.
            string result;
            using (WebClient webClient = new WebClient())
            {
                // The same header pair as the claimed-quantities query.
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // The job code is wrapped in single quotes and appended as is, without URL
                // encoding, the same as in the claimed-quantities query.
                string suiteQueryPlansUrl = ConfigurationUtility.SuiteDownloadPlansUrl + "?JobCode='" + jobCode + "'";

                // The try covers only the GET and the log of the raw JSON.
                try
                {
                    // Get the list of plans
                    result = webClient.DownloadString(suiteQueryPlansUrl);

                    // Log results
                    LogManager.Log(Level.Information, "Plans JSON from endpoint:" + Environment.NewLine + result + Environment.NewLine);
                }
                catch (WebException webEx)
                {
                    // These messages name only the product, without the short name used in the
                    // other download methods.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("Unable to download Daily Plan(s) from {0}. Status: {1}.{2}Response:{3}{4}{5}Exception:{6}{7}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // Returns null on a failed download, as distinct from an empty dictionary when
                    // the service simply returned no plans.
                    return null;
                }
                catch (Exception ex)
                {
                    // Any non-web failure in the download is also turned into a null return after
                    // logging.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("Unable to download Daily Plan(s) from {0} for an unknown reason.{1} Exception:{2}{3}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Null here, as in the WebException catch, means no plan data was obtained.
                    return null;
                }

                // Json.Decode of an empty or non-JSON body is not caught here. The error leaves
                // the method instead of producing the null return used for network failures.
                dynamic suitePlansApiObject = Json.Decode(result);

                // Fills suitePlans in place. Plans with an unreadable date or a repeated PlanId
                // are left out, so the dictionary may hold fewer entries than the reply.
                CreateCollectionOfHdSuitePlansFromHdSuitePlanApiObject(suitePlansApiObject, suitePlans, bearer);

                // Logged only after mapping succeeds; a mapping exception skips this line.
                IntegrationLogger.LogInfoMessage(string.Format("Iteration[{0}]: added Daily Plan(s) to the collection to be processed", attemptNumber), bearer);

                // The dictionary can be empty when the service returned an empty array or every
                // plan was skipped.
                return suitePlans;
            }
        }

        /// <summary>
        /// Returns false if the callback POST fails and true otherwise. An empty dictionary still
        /// posts an empty JSON array.
        /// </summary>
        public static bool PostCallbackToPlanService(string jobCode, string bearer, Dictionary<int, Tuple<bool, string[]>> plansInsertedSuccess)
        {
            // Turns each plan result into one JSON object and POSTs the list to the plan callback
            // URL. There is no bearer check before the request; the header is added with whatever
            // value bearer holds. A null dictionary throws from the loop before the try block is
            // reached.
            List<object> completes = new List<object>();

            foreach (var plan in plansInsertedSuccess)
            {
                // Example: key 42 with (true, null) becomes SourceSystemId "42", StatusCode FINL
                // and Errors []. The coalescing to an empty array keeps Errors from being
                // serialized as null.
                completes.Add(new
                {
                    SourceSystemId = plan.Key.ToString(),
                    StatusCode = plan.Value.Item1 ? PLAN_STATUS_CODE_SUCCESS : PLAN_STATUS_CODE_FAILURE,
                    Errors = plan.Value.Item2 ?? new string[] { }
                });
            }

            // JavaScriptSerializer writes the anonymous objects using their property names, which
            // therefore form the field names the callback receives.
            var jsonSerialiser = new JavaScriptSerializer();
            var json = jsonSerialiser.Serialize(completes);

            // The third argument is the same text in both callback methods, so log entries from
            // the two cannot be told apart by it.
            IntegrationLogger.LogInfoMessage(
                 "POSTing to callback endpoint of " + Components.ProductNameCloudIntegration,
                 bearer,
                 "SuiteApiMethods.PostCallbackToService"
             );

            // The full payload is logged before sending, so it appears in the log even when the
            // POST then fails.
            LogManager.Log(Level.Information, Components.ProductNameCloudIntegration + " - JSON Payload POSTed to Plan's callback endpoint:" + Environment.NewLine + json + Environment.NewLine);

            // The client is disposed before the final return true runs.
            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                // Accept is set because the response body is read and logged below.
                webClient.Headers.Add(HttpRequestHeader.Accept, "application/json");

                try
                {
                    // UploadString with no method argument sends a POST; the reply is used only
                    // for logging.
                    string result = webClient.UploadString(ConfigurationUtility.SuiteCallbackPlansUrl, json);

                    // The callback's reply is logged at Result level and not inspected; any reply
                    // without an exception counts as success.
                    LogManager.Log(Level.Result, Components.ProductNameCloudIntegration + " - Result from POSTing to Plan's callback: " + result);
                }
                catch (WebException webEx)
                {
                    // WebClient raises WebException for error status codes as well as for
                    // connection failures, so a rejected callback also lands here.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("Unable to call callback endpoint for {0} (Plan). Status: {1}.{2}Response:{3}{4}{5}Exception:{6}{7}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // False is the only failure signal; callers must check it, because nothing is
                    // rethrown.
                    return false;
                }
                catch (Exception ex)
                {
                    // Catches every other failure of the POST and turns it into the same false
                    // result.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("Unable to call callback endpoint for {0} (Plan). for an unknown reason.{1} Exception:{2}{3}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Returns false, matching the WebException catch, so callers cannot tell the
                    // two kinds of failure apart by the result.
                    return false;
                }
            }

            // Reached only when UploadString returned without throwing.
            return true;
        }

        /// <summary>
        /// Returns false if the POST fails and true otherwise. Each invoice's status is SUCCESS or
        /// FAIL, taken from Item1 of its tuple.
        /// </summary>
        public static bool PostCallbackToEbillService(string jobCode, string bearer, Dictionary<int, Tuple<bool, string[]>> invoices)
        {
            // Builds one object per invoice and POSTs the list to the invoice callback URL. It
            // differs from the plan callback in three ways: the key stays an int under Id, the
            // status field is named Status, and Errors is not coalesced. Example: key 7 with
            // (false, null) becomes Id 7, Status FAIL and Errors null. No bearer check runs before
            // the request.
            List<object> completes = new List<object>();

            foreach (var invoice in invoices)
            {
                // Errors takes Item2 directly, so a null array is serialized as JSON null rather
                // than [].
                completes.Add(new
                {
                    Id = invoice.Key,
                    Status = invoice.Value.Item1 ? EBILL_STATUS_CODE_SUCCESS : EBILL_STATUS_CODE_FAILURE,
                    Errors = invoice.Value.Item2
                });
            }

            // Serialized the same way as the plan payload, so the anonymous property names Id,
            // Status and Errors become the JSON fields.
            var jsonSerialiser = new JavaScriptSerializer();
            var json = jsonSerialiser.Serialize(completes);

            // Shares its log source text with the plan callback, although this entry is for
            // invoices.
            IntegrationLogger.LogInfoMessage(
                 "POSTing to callback endpoint of " + Components.ProductNameCloudIntegration,
                 bearer,
                 "SuiteApiMethods.PostCallbackToService"
             );

            // The payload is logged before the POST, as in the plan callback.
            LogManager.Log(Level.Information, Components.ProductNameCloudIntegration + " - JSON Payload POSTed to EBill's callback endpoint:" + Environment.NewLine + json + Environment.NewLine);

            // Disposed before the final true is returned.
            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                webClient.Headers.Add(HttpRequestHeader.Accept, "application/json");

                try
                {
                    // POSTed to the invoice callback URL taken from configuration.
                    string result = webClient.UploadString(ConfigurationUtility.SuiteCallbackInvoiceUrl, json);

                    // Only logged; the reply content does not affect the returned value.
                    LogManager.Log(Level.Result, Components.ProductNameCloudIntegration + " - Result from POSTing to EBill's callback: " + result);
                }
                catch (WebException webEx)
                {
                    // Logged against jobCode with the status and exception, then reported to the
                    // caller only as false.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("Unable to call callback endpoint for {0} (EBill). Status: {1}.{2}Response:{3}{4}{5}Exception:{6}{7}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // Nothing is rethrown from either catch block.
                    return false;
                }
                catch (Exception ex)
                {
                    // Covers every failure that is not a WebException during the POST.
                    IntegrationLogger.LogErrorMessage(jobCode,
                                                      string.Format("Unable to call callback endpoint for {0} (EBill). for an unknown reason.{1} Exception:{2}{3}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Same false result as a web failure.
                    return false;
                }
            }

            // True means only that the POST completed without an exception.
            return true;
        }

        /// <summary>
        /// Downloads the invoice list with a GET and returns Json.Decode's dynamic result, with no
        /// mapping into typed objects. It takes no job code, so logs use "None" or an empty string
        /// in its place. Failures during the download return null; a malformed body throws from the
        /// final decode.
        /// </summary>
        public static dynamic GetInvoicesFromService(string bearer)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // Logged with the fixed job code "None" and a null bearer.
                IntegrationLogger.LogErrorMessage("None", Components.ProductNameCloudIntegration + " - Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegrationShort, null);
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }


            // Declared outside the try; both catches return, so the decode below always has a
            // value.
            string result;
            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // The URL comes straight from configuration with no query string added.
                string suiteQueryProjectsUrl = ConfigurationUtility.SuiteDownloadInvoicesUrl;

                // Guards only the GET and the raw-JSON log.
                try
                {
                    // Get the list of invoices
                    result = webClient.DownloadString(suiteQueryProjectsUrl);

                    // Log results
                    TalvoNix.UtilityServices.Configuration.LogManager.Log(
                        TalvoNix.UtilityServices.Configuration.Level.Information,
                        "Invoices JSON from endpoint" + Environment.NewLine + result + Environment.NewLine
                    );
                }
                catch (WebException webEx)
                {
                    // An empty string stands in for the job code in this log.
                    IntegrationLogger.LogErrorMessage(string.Empty,
                                                      string.Format("{0} - Unable to download Approved Invoices from {1}. Status: {2}.{3}Response:{4}{5}{6}Exception:{7}{8}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // Null marks a failed download; no partial result is returned.
                    return null;
                }
                catch (Exception ex)
                {
                    // Every other failure in the download is logged the same way and returns null.
                    IntegrationLogger.LogErrorMessage(string.Empty,
                                                      string.Format("{0} - Unable to download Approved Invoices from {1} for an unknown reason.{2} Exception:{3}{4}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Same null result as the web failure.
                    return null;
                }
                // The decoded result is returned as dynamic, so callers depend on the service's
                // field names at run time. Null means the download failed.
                return Json.Decode(result);
            }
        }

        /// <summary>
        /// POSTs the project ids to the Control actuals URL and deserializes the reply into a typed
        /// ControlActual array. Unlike the other download methods, every failure, including
        /// parsing, is logged and rethrown as ApplicationException, so this method never returns
        /// null because of an error.
        /// </summary>
        public static ControlActual[] GetActualsFromControlService(string bearer, string[] projectSoucesystemIds)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // Logged with the fixed job code "None"; the thrown message below reuses the
                // upload wording.
                IntegrationLogger.LogErrorMessage("None", Components.ProductNameCloudIntegration + " - Unable to Authorize to download actuals to " + Components.ProductNameCloudIntegrationShort + " (Control)", null);
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }

            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // No query is appended; the ids travel in the request body instead.
                string suiteQueryActualsUrl = ConfigurationUtility.SuiteDownloadActualsFromControlUrl;

                // Deserialization sits inside this try, so a malformed reply goes to the general
                // catch rather than escaping as its own exception type.
                try
                {
                    // The ids are sent as a JSON array in a POST body. A null array encodes as
                    // JSON null.
                    string result = webClient.UploadString(suiteQueryActualsUrl, Json.Encode(projectSoucesystemIds));

                    // Log results
                    TalvoNix.UtilityServices.Configuration.LogManager.Log(
                        TalvoNix.UtilityServices.Configuration.Level.Information,
                        "Actuals JSON from Control endpoint" + Environment.NewLine + result + Environment.NewLine
                    );
                    // JavaScriptSerializer rejects JSON longer than its default MaxJsonLength of
                    // 2,097,152 characters. Raising it to int.MaxValue lets large actuals
                    // responses deserialize.
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    // The field names in the reply must match ControlActual's properties for
                    // values to be filled.
                    return serializer.Deserialize<ControlActual[]>(result);
                }
                catch (WebException webEx)
                {
                    // Logged with an empty job code, because this call is not tied to a single
                    // job.
                    IntegrationLogger.LogErrorMessage(string.Empty,
                                                      string.Format("{0} - Unable to download actuals from {1} (Control). Status: {2}.{3}Response:{4}{5}{6}Exception:{7}{8}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // The caught exception is logged, then replaced by an ApplicationException.
                    // Callers see only this message, and the original detail is kept only in the
                    // log.
                    throw new ApplicationException(Components.ProductNameCloudIntegration + " - Unable to download actuals from " + Components.ProductNameCloudIntegrationShort + " (Control) due to an error in calling the API.");
                }
                catch (Exception ex)
                {
                    // Reached for non-web errors such as deserialization failures.
                    IntegrationLogger.LogErrorMessage(string.Empty,
                                                      string.Format("{0} - Unable to download actuals from {1} (Control) for an unknown reason.{2} Exception:{3}{4}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // The replacement exception carries no inner exception, so the cause is found
                    // only in the log entry written just above.
                    throw new ApplicationException(Components.ProductNameCloudIntegration + " - Unable to download actuals from " + Components.ProductNameCloudIntegrationShort + " (Control) for an unknown reason.");
                }
            }
        }

        /// <summary>
        /// Queries the projects API with an OData filter for the configured active and closed
        /// status ids, selecting only four fields, and maps each row to a SuiteProject. Download
        /// failures return null, while deserialization and mapping errors throw. The two wrappers
        /// below are the ones that turn null into an exception.
        /// </summary>
        public static List<SuiteProject> GetProjects(string bearer)
        {
            // Check to make sure bearer exists in the packet
            // If none...? Throw an error
            if (string.IsNullOrEmpty(bearer))
            {
                // A null job code is passed to the logger here, where other methods pass "None" or
                // an empty string.
                IntegrationLogger.LogErrorMessage(null, Components.ProductNameCloudIntegration + " - Unable to Authorize to get list of Projects from " + Components.ProductNameCloudIntegrationShort, null);
                // Thrown as a plain Exception; the wrappers below do not catch it.
                throw new Exception("Unable to Authorize to upload Job Data to " + Components.ProductNameCloudIntegration);
            }

            // Declared before the using block because the deserialization happens after the client
            // is disposed.
            string result;
            // Only the download happens inside this using block; parsing follows after it.
            using (WebClient webClient = new WebClient())
            {
                // Querying the API without the fields we don't need
                string fields = String.Format("$filter=ProjectStatusId eq {0} or ProjectStatusId eq {1}", ConfigurationUtility.SuiteClosedProjectStatusId, ConfigurationUtility.SuiteActiveProjectStatusId) + "&$select=ProjectDisplay, ProjectName, SourceSystemId, ProjectStatusId";

                // Setting Query replaces any query already present on the configured URL, and the
                // value needs no leading '?'.
                UriBuilder builder = new UriBuilder(ConfigurationUtility.SuiteProjectsApiUrl);
                // Example: with closed id 2 and active id 1 the query reads
                // "$filter=ProjectStatusId eq 2 or ProjectStatusId eq 1&$select=ProjectDisplay,
                // ProjectName, SourceSystemId, ProjectStatusId".
                builder.Query = fields;
                // AbsoluteUri escapes the spaces in the filter and select text, so the string sent
                // is URL-safe.
                string suiteQueryProjectsUrl = builder.Uri.AbsoluteUri;

                // Headers are added after the URL is built; the order does not matter because the
                // request is sent only at DownloadString.
                webClient.Headers.Add(HttpRequestHeader.Authorization, bearer);
                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // The try covers the GET and the log of the raw JSON only.
                try
                {
                    // Get the list of projects
                    result = webClient.DownloadString(suiteQueryProjectsUrl);

                    // Log results
                    TalvoNix.UtilityServices.Configuration.LogManager.Log(
                        TalvoNix.UtilityServices.Configuration.Level.Information,
                        "Projects JSON from endpoint" + Environment.NewLine + result + Environment.NewLine
                    );
                }
                catch (WebException webEx)
                {
                    // Logged with an empty job code, as in the other job-independent downloads.
                    IntegrationLogger.LogErrorMessage(string.Empty,
                                                      string.Format("{0} - Unable to download Projects from {1}. Status: {2}.{3}Response:{4}{5}{6}Exception:{7}{8}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    webEx.Status,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx.Response,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    webEx),
                                                      bearer);
                    // Null here is what GetActiveProjects and GetActiveAndClosedProjects check
                    // for.
                    return null;
                }
                catch (Exception ex)
                {
                    // Any other download failure also becomes a null return after logging.
                    IntegrationLogger.LogErrorMessage(string.Empty,
                                                      string.Format("{0} - Unable to download Projects from {1} for an unknown reason.{2} Exception:{3}{4}",
                                                                    Components.ProductNameCloudIntegration,
                                                                    Components.ProductNameCloudIntegrationShort,
                                                                    Environment.NewLine,
                                                                    Environment.NewLine,
                                                                    ex),
                                                      bearer);
                    // Same null result, so the wrappers treat both failure kinds alike.
                    return null;
                }
            }

            // The limit is raised for the same reason as for actuals, since the project list can
            // be large.
            var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            // Value holds the OData result array. If it is missing from the response, result2 is
            // null and the Select below throws.
            Project[] result2 = serializer.Deserialize<ODataResult<Project>>(result).Value;
            // Each OData row becomes a SuiteProject with the four selected fields, in the order
            // the service returned them.
            return result2.Select(value =>
                new SuiteProject(
                     value.ProjectDisplay,
                     value.ProjectName,
                     value.SourceSystemId,
                     value.ProjectStatusId
                )).ToList();
        }

        /// <summary>
        /// A null from GetProjects means the call failed. That is turned into an exception here, so
        /// this method never returns null.
        /// </summary>
        public static List<SuiteProject> GetActiveProjects(string bearer)
        {
            // Exceptions thrown by GetProjects during parsing pass through unchanged; only its
            // null result is translated below.
            List<SuiteProject> projects = GetProjects(bearer);

            // Null can only mean the download failed; an empty list passes this check and yields
            // an empty result.
            if (projects == null)
            {
                // ApplicationException lets callers tell this failure apart from the plain
                // Exception that GetProjects throws for an empty bearer.
                throw new ApplicationException("Unable to retrieve project information. The API may not be responsive, or may not be configured correctly.");
            }

            // The status filter is applied again on the client. That keeps the result correct when
            // the server returns both closed and active rows.
            return projects.Where(
                p => p.ProjectStatusId == ConfigurationUtility.SuiteActiveProjectStatusId).ToList();
        }

        /// <summary>
        /// Like GetActiveProjects, this throws rather than return null when the projects download
        /// fails.
        /// </summary>
        public static List<SuiteProject> GetActiveAndClosedProjects(string bearer)
        {
            // The same call and null handling as GetActiveProjects, with a wider status filter.
            List<SuiteProject> projects = GetProjects(bearer);

            // Only a failed download is turned into an exception; an empty list is returned as it
            // is.
            if (projects == null)
            {
                // The message matches GetActiveProjects, so the log does not show which wrapper
                // raised it.
                throw new ApplicationException("Unable to retrieve project information. The API may not be responsive, or may not be configured correctly.");
            }

            // Keeps rows whose status equals either configured id; this matches the server filter,
            // so rows normally pass unless the server returned others.
            return projects.Where(
                p => p.ProjectStatusId == ConfigurationUtility.SuiteActiveProjectStatusId || p.ProjectStatusId == ConfigurationUtility.SuiteClosedProjectStatusId).ToList();
        }

        /// <summary>
        /// Walks the decoded plan array and adds one SuitePlan per usable plan to the caller's
        /// dictionary. Each plan's notes set CCN and COR numbers, and each cost item becomes a task
        /// with equipment, employee and material resources. Missing collections or ids throw at run
        /// time through the dynamic binder and stop the whole walk, while bad dates and repeated
        /// ids skip only that plan.
        /// </summary>
        private static void CreateCollectionOfHdSuitePlansFromHdSuitePlanApiObject(dynamic hdSuitePlansApiObject, Dictionary<int, SuitePlan> plans, string bearer)
        {
            // Tag codes and the component type are compared with ==; on dynamic strings this is an
            // exact, case-sensitive comparison.
            const string costCodeIndicatorForLabour = "CCN";
            const string costCodeIndicatorForEquipment = "COR";
            const string costCodeIndicatorForMaterial = "Material";

            // The dynamic value must be enumerable; Json.Decode yields an array here when the
            // reply is a JSON array.
            foreach (var suitePlanApiObject in hdSuitePlansApiObject) //Dates
            {
                var suitePlan = new SuitePlan();
                // PlanId is converted to the Id property's type at run time; a missing PlanId
                // fails that conversion and throws out of the method.
                suitePlan.Id = suitePlanApiObject.PlanId;
                suitePlan.Description = suitePlanApiObject.PlanTitle;
                // PurchaseOrderNumber is set only when CommitmentCode is present; otherwise it
                // keeps whatever SuitePlan sets by default.
                if (suitePlanApiObject.CommitmentCode != null)
                { suitePlan.PurchaseOrderNumber = suitePlanApiObject.CommitmentCode; }

                // Filled by TryParse below; its value is read only when the parse succeeded.
                DateTime dailyDate;
                // The date must parse, or the plan cannot be used. DateTime.TryParse follows the
                // current culture, so the same text can parse differently on machines with
                // different regional settings.
                if (DateTime.TryParse(suitePlanApiObject.PlanDate, out dailyDate))
                {
                    suitePlan.Date = dailyDate;
                }
                else
                {
                    // An empty string is passed as the job code, because the plan object carries
                    // no job code.
                    string projInfo = string.Empty;
                    IntegrationLogger.LogErrorMessage(projInfo, string.Format("Unable to use date provided by Daily Plan:{0}. Value supplied: {1}", suitePlan.Id, suitePlanApiObject.PlanDate), bearer);
                    // Only this plan is skipped. Every later plan in the response is still read.
                    continue;
                }

                // The per-plan loops that follow throw if DailyPlanNote or any nested array is
                // missing from the plan.
                foreach (var dailyPlanNoteApiObject in suitePlanApiObject.DailyPlanNote)
                {
                    // The break below leaves only this tag loop, so within one note the first CCN
                    // or COR tag wins.
                    foreach (var dailyPlanNoteTagApiObject in dailyPlanNoteApiObject.DailyPlanNoteTag)
                    {
                        // Only interested in the notes tagged 'CCN' or 'COR'
                        if (dailyPlanNoteTagApiObject.TagCode == costCodeIndicatorForLabour)
                        {
                            // A later note with the same tag overwrites this value. Example: notes
                            // A and B both tagged CCN leave CCNNumber equal to B's description.
                            suitePlan.CCNNumber = dailyPlanNoteApiObject.Description;
                            break;
                        }

                        // Checked only after the CCN test fails for this tag, so a tag cannot set
                        // both numbers at once.
                        if (dailyPlanNoteTagApiObject.TagCode == costCodeIndicatorForEquipment)
                        {
                            // As with CCN, the last matching note across the plan decides
                            // CORNumber.
                            suitePlan.CORNumber = dailyPlanNoteApiObject.Description;
                            break;
                        }
                    }
                }

                // Each cost item becomes one task, built in the order the items appear.
                foreach (var suitePlanTaskApiObject in suitePlanApiObject.DailyPlanCostItem) //Tasks
                {
                    // Resources from all three categories below are added to this one task's
                    // Resources list.
                    var suitePlanTask = new SuitePlanTask();
                    // WBSCode goes through ToString on a dynamic member. If the member is missing
                    // it is null, and the call throws out of the whole method.
                    suitePlanTask.Code = suitePlanTaskApiObject.WBSCode.ToString();

                    // Equipment rows carry only standard hours, which go into Hours1.
                    foreach (var suitePlanResourceApiObject in suitePlanTaskApiObject.DailyPlanCostItemEquipment) // Equipment
                    {
                        var suitePlanResource = new SuitePlanResource();
                        // The equipment type string becomes the resource code.
                        suitePlanResource.Code = suitePlanResourceApiObject.EquipmentType;
                        // Equipment and employee rows are both flagged true. Only material rows
                        // further down are flagged false, and only material rows set Quantity
                        // instead of hours.
                        suitePlanResource.IsEmployeeMachine = true;

                        // A null hours value is recorded as 0.0 with a warning instead of failing
                        // the plan.
                        suitePlanResource.Hours1 = GetCleanDoubleValue(suitePlanResourceApiObject.ApprovedStandardHours, "Daily Plan Cost Item Equipment's Approved Standard Hours", bearer);
                        suitePlanResource.Name = suitePlanResourceApiObject.ResourceId;
                        // EquipmentId is converted with ToString, so a missing id throws out of
                        // the whole method.
                        suitePlanResource.IdentificationNumber = suitePlanResourceApiObject.EquipmentId.ToString();

                        // Equipment is added before employees and materials, so Resources keeps
                        // that order.
                        suitePlanTask.Resources.Add(suitePlanResource);
                    }

                    // Employee rows fill all three hour slots: standard, overtime and doubletime.
                    foreach (var suitePlanResourceApiObject in suitePlanTaskApiObject.DailyPlanCostItemEmployee) // Employee (Employee also has Hour1, Hour2, & Hour3)
                    {
                        var suitePlanResource = new SuitePlanResource();
                        // The craft code, not a resource id, becomes the code for employee rows.
                        suitePlanResource.Code = suitePlanResourceApiObject.CraftCode;
                        suitePlanResource.IsEmployeeMachine = true;

                        // Each hour slot defaults to 0.0 on null independently; for example, an
                        // employee with 8 standard hours and null overtime gets Hours1 8 and
                        // Hours2 0.0.
                        suitePlanResource.Hours1 = GetCleanDoubleValue(suitePlanResourceApiObject.ApprovedStandardHours, "Daily Plan Cost Item Employee's Approved Standard Hours", bearer);
                        suitePlanResource.Hours2 = GetCleanDoubleValue(suitePlanResourceApiObject.ApprovedOvertimeHours, "Daily Plan Cost Item Employee's Approved Overtime Hours", bearer);
                        suitePlanResource.Hours3 = GetCleanDoubleValue(suitePlanResourceApiObject.ApprovedDoubletimeHours, "Daily Plan Cost Item Employee's Approved Doubletime Hours", bearer);
                        suitePlanResource.Name = suitePlanResourceApiObject.ResourceId;
                        // EmployeeId is also converted with ToString and throws if missing.
                        suitePlanResource.IdentificationNumber = suitePlanResourceApiObject.EmployeeId.ToString();

                        suitePlanTask.Resources.Add(suitePlanResource);
                    }

                    // Components are filtered by type; only rows whose ComponentType equals
                    // "Material" become resources.
                    foreach (var suitePlanResourceApiObject in suitePlanTaskApiObject.DailyPlanCostItemComponent) // Nuts & Bolts
                    {
                        // Only interested in the Material Resources
                        if (suitePlanResourceApiObject.ComponentType != costCodeIndicatorForMaterial)
                        {
                            // Non-material components are dropped without any log entry.
                            continue;
                        }

                        var suitePlanResource = new SuitePlanResource();
                        // Material resources use ResourceId as the code and get no name or
                        // identification number.
                        suitePlanResource.Code = suitePlanResourceApiObject.ResourceId;
                        suitePlanResource.IsEmployeeMachine = false;

                        // Installed quantity defaults to 0.0 when null, with a warning logged.
                        suitePlanResource.Quantity = GetCleanDoubleValue(suitePlanResourceApiObject.InstalledQuantity, "Daily Plan Cost Item Component's (Material) Installed Quantity", bearer);

                        suitePlanTask.Resources.Add(suitePlanResource);
                    }

                    // The task is added even when it has no resources.
                    suitePlan.Tasks.Add(suitePlanTask);
                }

                // Catches only the duplicate-key case; other exceptions from Add are not expected,
                // since the key is an int.
                try
                {
                    // Dictionary.Add throws ArgumentException when the key already exists. So if a
                    // PlanId repeats, the first plan is kept and the later one is only logged.
                    plans.Add(suitePlan.Id, suitePlan);
                }
                catch (ArgumentException)
                {
                    // Logged with an empty job code; the dictionary keeps the first plan with this
                    // id.
                    IntegrationLogger.LogErrorMessage(string.Empty, string.Format("Attempted to create Actuals from Daily Plan: {0}, which is already included in this attempt. Plan will be skipped", suitePlan.Id), bearer);
                }
            }
        }

        /// <summary>
        /// Turns each decoded claimed-quantity item into a SuitePlan holding exactly one task with
        /// the claimed quantity and WBS code. Items with an empty DailyPlanId or an unparsable
        /// InstallDate are skipped; a missing WBSCode or Id throws out of the method. The returned
        /// array keeps the order of the remaining items.
        /// </summary>
        private static SuitePlan[] CreateCollectionOfSuitePlansFromSuiteClaimedQuantitiesApiObject(dynamic hdSuiteClaimedQuantitiesApiObject, string bearer)
        {
            // A list is used because the number of kept items is not known until the loop ends.
            List<SuitePlan> suitePlans = new List<SuitePlan>();

            // Requires an enumerable dynamic value; a JSON object at the top level would not give
            // the expected items.
            foreach (var hdSuiteClaimedQuantityApiObject in hdSuiteClaimedQuantitiesApiObject) // Claimed Quantity
            {
                // DailyPlanId is read from each item. If it is null or empty, that item is
                // skipped.
                if (string.IsNullOrEmpty(Convert.ToString(hdSuiteClaimedQuantityApiObject.DailyPlanId)))
                {
                    // DailyPlanId should have a value. Skip this item
                    continue;
                }
                // Created only after the DailyPlanId check, so skipped items build no plan.
                var suitePlan = new SuitePlan();

                // Filled by TryParse; read only when parsing succeeded.
                DateTime installDate;
                // When InstallDate cannot be parsed, only this item is skipped. Plans built from
                // earlier and later items are still returned.
                if (DateTime.TryParse(hdSuiteClaimedQuantityApiObject.InstallDate, out installDate))
                {
                    // TryParse uses the current culture here too, as in the daily-plan mapper.
                    suitePlan.Date = installDate;
                }
                else
                {
                    // Written as a warning through LogManager rather than IntegrationLogger, so no
                    // job code or bearer is attached.
                    LogManager.Log(Level.Warning, string.Format("{0} - Unable to use date provided by Claimed Quantity. Value supplied: {1}", Components.ProductNameCloudIntegration, hdSuiteClaimedQuantityApiObject.InstallDate));
                    // A single bad date skips only this record.
                    continue;
                }

                // Each claimed item produces exactly one task.
                var suitePlanTask = new SuitePlanTask();
                // The claimed install quantity goes on the task itself, not on a resource as in
                // the daily plans.
                suitePlanTask.Quantity = GetCleanDoubleValue(hdSuiteClaimedQuantityApiObject.InstallQuantity, "Claimed Quantity's Install Quantity", bearer);
                // WBSCode goes through ToString, so a missing code throws and stops the whole
                // conversion.
                suitePlanTask.Code = hdSuiteClaimedQuantityApiObject.WBSCode.ToString();
                // The task is attached before Id is set, so only complete plans reach the list.
                suitePlan.Tasks.Add(suitePlanTask);

                // Id is assigned last. A dynamic conversion failure here happens after the task
                // was built, but before the plan is added to the list.
                suitePlan.Id = hdSuiteClaimedQuantityApiObject.Id;

                // Plans are not checked for repeated ids here, unlike the daily-plan mapper;
                // duplicates all stay in the array.
                suitePlans.Add(suitePlan);
            }
            // Can return an empty array when every item was skipped.
            return suitePlans.ToArray();
        }

        private static double GetCleanDoubleValue(object value, string objectName, string bearer)
        {
            if (value == null)
            {
                // The warning uses an empty job code and names the field through objectName, so
                // the log shows which value was defaulted.
                IntegrationLogger.LogWarningMessage("", Components.ProductNameCloudIntegration + " - " + objectName + " is null. Defaulting value to 0.0", bearer);
                return 0.0;
            }

            // Numeric values from Json.Decode convert directly; the result is returned with no
            // rounding or range check.
            return Convert.ToDouble(value);
        }
    }
}
