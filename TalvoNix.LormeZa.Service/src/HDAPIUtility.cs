/*
 * Wraps a DataTransferService client to insert and update job tracking details, turning each call
 * into a true/false result plus an array of error strings. A failure is only examined further when
 * the thrown exception's InnerException is an ApiException. Its XML response body is then parsed
 * by the private helpers, which all go through TryParseResponse and give null for an empty or
 * non-XML body. After a failed insert, the records that the response marks as successfully
 * inserted TrackingDetail rows are deleted again. One lazily created instance, and so one client,
 * serves every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.WebServices;

namespace TalvoNix.LormeZa.Service
{
    public class HDAPIUtility
    {
        private readonly DataTransferService mClient;

        private static HDAPIUtility mInstance;

        /// <summary>
        /// Created on first access; the private constructor makes this the only way to get an
        /// instance, so every caller shares the same mClient.
        /// </summary>
        public static HDAPIUtility Instance => mInstance ?? (mInstance = new HDAPIUtility());

        private HDAPIUtility()
        {
            mClient = new DataTransferService();
        }

        public bool InsertJobTrackingDetailsWithExpenses(string jobCode, DataContractObject[] detailsWithExpenses, string bearer, out string[] errors)
        {
            // Starts empty so a successful call hands back an empty array; on an ApiException it
            // is replaced by the result of GetInsertErrors, which can be null.
            errors = new string[0];

            var insertedObjects = new List<DataContractObject>();

            var nameValues = new List<NameValuePair>();

            var parameters = new NameValuePair[0];

            try
            {
                var response = mClient.InsertObjects(jobCode, detailsWithExpenses, insertedObjects, ref nameValues, parameters);

                IntegrationLogger.LogInfoMessage($"Successfully imported actuals for Job: {jobCode} from {Tokens.Components.ProductNameCloudIntegration}{Environment.NewLine}Response:{Environment.NewLine}{response}", bearer);

                return true;
            }
            catch (Exception ex)
            {
                // Only an ApiException wrapped as the InnerException carries the server's response
                // body; any other failure is just logged and reported as false with an empty
                // errors array.
                var apiException = ex.InnerException as ApiException;

                if (apiException == null)
                {
                    IntegrationLogger.LogErrorMessage(jobCode, ex, bearer);
                }
                else
                {
                    IntegrationLogger.LogErrorMessage(jobCode, $"{Tokens.Components.ProductNameAPIShort} exception occurred while inserting Actuals from {Tokens.Components.ProductNameCloudIntegration}. {Tokens.Components.ProductNameShortEstimate} will attempt to Rollback the transaction", bearer);

                    // The record errors are read before the rollback runs on the same body; a
                    // rollback failure is logged inside RollbackPartiallySuccessfulApiRequest and
                    // does not change the false result.
                    var response = apiException.Response;

                    errors = GetInsertErrors(response);

                    RollbackPartiallySuccessfulApiRequest(response, bearer);
                }

                return false;
            }
        }

        public bool UpdateJobTrackingDetails(string jobCode, DataContractObject[] details, out string[] errors, out bool jobExists)
        {
            var updatedObjects = new List<DataContractObject>();

            var nameValues = new List<NameValuePair>();

            var parameters = new NameValuePair[0];

            errors = new string[0];

            // Stays true unless the error response contains CDATA text, even when the call fails
            // for some other reason.
            jobExists = true;

            try
            {
                var result = mClient.UpdateObjects(jobCode, details, updatedObjects, ref nameValues, parameters);

                LogManager.Log(Level.Verbose, $"{Tokens.Components.ProductNameCloudIntegration} - Invoice(s) updated for Job: {jobCode} from {Tokens.Components.ProductNameCloudIntegration}{Environment.NewLine}Response:{Environment.NewLine}{result}");

                return true;
            }
            catch (Exception ex)
            {
                var apiException = ex.InnerException as ApiException;

                if (apiException == null)
                {
                    IntegrationLogger.LogErrorMessage(jobCode, ex, null);
                }
                else
                {
                    IntegrationLogger.LogErrorMessage(jobCode, new[] { $"{Tokens.Components.ProductNameAPI} exception occurred while updating Invoices from {Tokens.Components.ProductNameCloudIntegration}." }, null, ex);

                    LogManager.Log(Level.Error, $"Request:{Environment.NewLine}{apiException.Request}{Environment.NewLine}Response:{Environment.NewLine}{apiException.Response}{Environment.NewLine}");

                    // Record-level errors are taken first, but any CDATA text in the response
                    // replaces them and marks the job as missing: a response with one failed
                    // Record and one CDATA section returns only the trimmed text of the element
                    // holding the CDATA.
                    errors = GetUpdateErrors(apiException.Response);

                    var detailUIDProbs = GetJobExistErrors(apiException.Response);

                    if (detailUIDProbs != null && detailUIDProbs.Any())
                    {
                        errors = detailUIDProbs;

                        jobExists = false;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Deletes, by UID, the tracking details that the insert response reports as stored, so a
        /// partly failed insert leaves none of them behind. It returns without any call when the
        /// body is empty or not XML, or when it lacks an Insert/Records element or a Job element
        /// with a Code attribute.
        /// </summary>
        private void RollbackPartiallySuccessfulApiRequest(string apiResponse, string bearer)
        {
            if (string.IsNullOrEmpty(apiResponse))
            {
                return;
            }

            // A response body that is not XML yields no document, and nothing is rolled back.
            var doc = TryParseResponse(apiResponse);

            if (doc == null)
            {
                return;
            }

            // Only the first Insert element anywhere below the root is used, and the job code
            // comes from the first Job element found.
            var insert = doc.Root?.Descendants("Insert").FirstOrDefault();

            var records = insert?.Element("Records");

            if (records == null)
            {
                return;
            }

            var jobAttr = doc.Root?.Descendants("Job").FirstOrDefault()?.Attribute("Code");

            if (jobAttr == null)
            {
                return;
            }

            var jobCode = jobAttr.Value;

            // Keeps Record elements with Type "TrackingDetail" and Success "true" that have a UID
            // child; TrackingDetailExpense records are not included, unlike in GetInsertErrors.
            // Each UID becomes a TrackingItemDetailData whose SelfRef points at that UID.
            var detailsWithExpenses = records.Elements("Record")
                                             .Where(recElement =>
                                             {
                                                 var recTypeAttr = recElement.Attribute("Type");

                                                 var recSuccessAttr = recElement.Attribute("Success");

                                                 return recSuccessAttr != null && recTypeAttr != null && recTypeAttr.Value == "TrackingDetail" && recSuccessAttr.Value == "true";
                                             })
                                             .Select(element => element.Element("UID"))
                                             .Where(element => element != null)
                                             .Select(element => element.Value)
                                             .ToList()
                                             .Select(id => new TrackingItemDetailData
                                             {
                                                 SelfRef = new ObjectReference("UID", id)
                                             })
                                             .Cast<DataContractObject>()
                                             .ToArray();

            var nameValues = new List<NameValuePair>();

            try
            {
                // An empty array is still sent when no record matched.
                var result = mClient.DeleteObjects(jobCode, detailsWithExpenses, ref nameValues, null);

                IntegrationLogger.LogInfoMessage("Successfully Rolled-back Actuals", bearer);

                LogManager.Log(Level.Verbose, $"Response:{Environment.NewLine}{result}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                // The failure is logged locally and remotely but not rethrown.
                IntegrationLogger.LogErrorMessage(jobCode, new[] { $"Failed Rollback of {Tokens.Components.ProductNameAPIShort} request" }, bearer, ex);

                LogManager.Log(Level.Error, ex);
            }
        }

        /// <summary>
        /// Collects the Error text of each Record of type TrackingDetail or TrackingDetailExpense
        /// with Success "false" under the first Insert/Records element. Records without an Error
        /// child add nothing. A body that is empty, not XML or lacking Insert/Records gives null
        /// rather than an empty array.
        /// </summary>
        private static string[] GetInsertErrors(string apiResponse)
        {
            var root = TryParseResponse(apiResponse)?.Root;

            var records = root?.Descendants("Insert").FirstOrDefault()?.Element("Records");

            var elemProbs = records?.Elements("Record").Where(recElement =>
            {
                XAttribute recTypeAttr = recElement.Attribute("Type");

                XAttribute recSuccessAttr = recElement.Attribute("Success");

                return recSuccessAttr != null && recTypeAttr != null && (recTypeAttr.Value == "TrackingDetail" || recTypeAttr.Value == "TrackingDetailExpense") && recSuccessAttr.Value == "false";
            });

            return elemProbs?.Select(element => element.Element("Error")).Where(element => element != null).Select(element => element.Value).ToArray();
        }

        /// <summary>
        /// Returns null instead of throwing for a null, empty or malformed body, so each caller can
        /// chain with ?. and treat all three cases alike.
        /// </summary>
        private static XDocument TryParseResponse(string apiResponse)
        {
            if (string.IsNullOrEmpty(apiResponse))
            {
                return null;
            }

            try
            {
                return XDocument.Parse(apiResponse);
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the trimmed text of the parent of every CDATA node anywhere in the response, in
        /// document order; a parsed body with no CDATA gives an empty array and an unparsable one
        /// gives null.
        /// </summary>
        private static string[] GetJobExistErrors(string apiResponse)
        {
            var root = TryParseResponse(apiResponse)?.Root;

            return root?.DescendantNodes().Where(el => el.NodeType == XmlNodeType.CDATA).Select(el => el.Parent?.Value.Trim()).ToArray();
        }

        /// <summary>
        /// Uses the same filter as GetInsertErrors, but under the first Update/Records element and
        /// for TrackingDetail records only.
        /// </summary>
        private static string[] GetUpdateErrors(string apiResponse)
        {
            var root = TryParseResponse(apiResponse)?.Root;

            var records = root?.Descendants("Update").FirstOrDefault()?.Element("Records");

            var elemProbs = records?.Elements("Record").Where(recElement =>
            {
                XAttribute recTypeAttr = recElement.Attribute("Type");

                XAttribute recSuccessAttr = recElement.Attribute("Success");

                return recSuccessAttr != null && recTypeAttr != null && recTypeAttr.Value == "TrackingDetail" && recSuccessAttr.Value == "false";
            });

            // AsParallel without AsOrdered does not keep document order, so the errors may come
            // back in a different order than the records.
            return elemProbs?.AsParallel().Select(element => element.Element("Error")).Where(element => element != null).Select(element => element.Value).ToArray();
        }
    }
}
