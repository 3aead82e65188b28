/*
 * Moves project data between the local data provider, the suite services and the Estimate API. Job
 * data is zipped and uploaded, and active projects come back serialized as bytes. Daily plans and
 * Control actuals are pulled in and turned into tracking details. For eBilling invoices, the
 * Estimate insert or update results are posted back to the source service in a bounded retry loop.
 * Project lists are shared helpers for filtering, counting, batching and listing column values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.CommonStrings;
using TalvoNix.DataAccess;
using TalvoNix.LormeZa.Common;
using TalvoNix.ServiceProviders.Api;
using TalvoNix.WebServices;

namespace TalvoNix.LormeZa.Service
{
	/// <summary>
	///     Class to manage project import and export
	/// </summary>
	internal static class DataAdapter
	{
		/// <summary>
		///     Method to publish the data of a job to Core
		/// </summary>
		/// <param name="jobCode">Internal name of project</param>
		/// <param name="bearer">Bearer</param>
		/// <returns>True/False dependent on success</returns>
		internal static bool PublishJobDataToCore(string jobCode, string bearer)
		{
			DataProvider dataProvider = new DataProvider(ConfigurationUtility.DataProviderUrl);
			string zipData;
			bool success;
			// The upload is attempted only when the provider's project data can be turned into zip
			// data; otherwise the method returns false without calling the service.
			if (PayloadUtility.GetZipData(dataProvider.GetProjectData(jobCode), out zipData, jobCode))
			{
				try
				{
					// The service reports success as the value 1; any other number counts as
					// failure.
					success = SuiteApiMethods.UploadXmlZipFileToCore(zipData, jobCode, bearer) == 1;
				}
				catch (Exception exception)
				{
					// Any exception from the upload is logged against the job and turned into a
					// false result, so callers get a bool and no exception.
					IntegrationLogger.LogErrorMessage(jobCode,
						string.Format(
							"{0} - Unable to upload Job File to {1} (Core/Platform) for an unknown reason.{2} Exception:{3}{4}",
							Tokens.Components.ProductNameCloudIntegration,
							Tokens.Components.ProductNameCloudIntegrationShort, Environment.NewLine,
							Environment.NewLine, exception),
						bearer);
					success = false;
				}
			}
			else
			{
				return false;
			}
			return success;
		}

		/// <summary>
		///     Method to publish the data of a job to Control
		/// </summary>
		/// <param name="jobCode">Internal name of project</param>
		/// <param name="projectSourcesystemId">Source system id of the project</param>
		/// <param name="bearer">Bearer</param>
		/// <returns>True/False dependent on success</returns>
		internal static bool PublishJobDataToControl(string jobCode, string projectSourcesystemId, string bearer)
		{
			DataProvider dataProvider = new DataProvider(ConfigurationUtility.DataProviderUrl);
			string zipData;
			bool success;
			// Same flow as the Core publish, except that the project's source system id is passed
			// along so the upload targets the matching Control project.
			if (PayloadUtility.GetZipData(dataProvider.GetProjectData(jobCode), out zipData, jobCode))
			{
				try
				{
					success = SuiteApiMethods.UploadXmlZipFileToControl(zipData, jobCode, projectSourcesystemId, bearer) == 1;
				}
				catch (Exception exception)
				{
					IntegrationLogger.LogErrorMessage(jobCode,
						string.Format(
							"{0} - Unable to upload Job File to {1} (Control) for an unknown reason.{2} Exception:{3}{4}",
							Tokens.Components.ProductNameCloudIntegration,
							Tokens.Components.ProductNameCloudIntegrationShort, Environment.NewLine,
							Environment.NewLine, exception),
						bearer);
					success = false;
				}
			}
			else
			{
				return false;
			}
			return success;
		}

		/// <summary>
		///     Method to get the active projects
		/// </summary>
		/// <returns>Serialized projects</returns>
		internal static byte[] GetActiveProjects(string bearer)
		{
			try
			{
				// Only ArgumentException is caught here; other exceptions from the service or the
				// serializer reach the caller.
				return BinarySerializationUtility.Serialize(SuiteApiMethods.GetActiveProjects(bearer));
			}
			catch (ArgumentException exception)
			{
				IntegrationLogger.LogErrorMessage(string.Empty,
					string.Format(
						"{0} - Unable to download Projects from {1} for an unknown reason.{2} Exception:{3}{4}",
						Tokens.Components.ProductNameCloudIntegration,
						Tokens.Components.ProductNameCloudIntegrationShort, Environment.NewLine,
						Environment.NewLine, exception),
					bearer);

				// On failure the caller gets an empty byte array, not null.
				return new byte[0];
			}
		}

		/// <summary>
		///     Method to download Actuals
		/// </summary>
		/// <param name="jobCode">Internal name of project</param>
		/// <param name="bearer">Bearer</param>
		/// <returns>True/False dependent on success</returns>
		internal static bool DownloadActualsFromPlan(string jobCode, string bearer)
		{
			int iteration = 1;
			// Holds every plan id handled in any iteration so far, with its insert outcome; it
			// both detects duplicates across pages and decides the final logged status.
			Dictionary<int, bool> allInsertResults = new Dictionary<int, bool>();
			Dictionary<int, SuitePlan> plansFromService;

			do
			{
				// The iteration number is sent to the service, which is expected to return the
				// next set of plans; a null result means the call failed.
				plansFromService = SuiteApiMethods.GetPlansFromService(jobCode, bearer, iteration);
				if (plansFromService == null)
				{
					IntegrationLogger.LogErrorMessage(jobCode, "An error occurred when accessing data from endpoint to get Daily Plans", bearer);
					return false;
				}

				// An empty result ends the download as a success, even if earlier iterations had
				// insert failures.
				if (plansFromService.Count <= 0)
				{
					IntegrationLogger.LogInfoMessage("No Daily Plans were returned by the endpoint during this attempt", bearer);
					return true;
				}

				Dictionary<int, Tuple<bool, string[]>> plansDictForPost = new Dictionary<int, Tuple<bool, string[]>>();
				foreach (SuitePlan plan in plansFromService.Values)
				{
					// A plan id seen earlier, in this or a previous iteration, is skipped; without
					// this check the later Add calls would throw on the repeated key.
					if (allInsertResults.ContainsKey(plan.Id))
					{
						IntegrationLogger.LogErrorMessage(jobCode, string.Format("Duplicate Daily Plan: {0} found in collection of plans from endpoint. Skipping this plan for insertion", plan.Id), bearer);
						continue;
					}

					List<TrackingItemDetailData> trackingItemDetailDataList = new List<TrackingItemDetailData>();

					foreach (SuitePlanTask task in plan.Tasks)
					{
						// Each task becomes one direct tracking detail for the plan's date, with
						// the task quantity as the completed quantity for the period.
						TrackingDetailQuantityCompleted quantityCompleted = new TrackingDetailQuantityCompleted() { Period = task.Quantity };

						List<TrackingItemDetailExpenseData> expenses = new List<TrackingItemDetailExpenseData>();
						foreach (SuitePlanResource resource in task.Resources)
						{
							// Employee/machine resources carry the three hour fields and name/ID
							// details; all other resources carry only a quantity. Both are tied to
							// the plan's purchase order number as the commitment code. Null
							// strings are replaced with empty strings throughout.
							if (resource.IsEmployeeMachine)
							{
								TrackingItemDetailExpenseEmployeeMachine employeeMachine = new TrackingItemDetailExpenseEmployeeMachine()
								{
									Name = resource.Name ?? string.Empty,
									ID = resource.IdentificationNumber ?? string.Empty
								};

								expenses.Add(new TrackingItemDetailExpenseData()
								{
									ExpenseType = "Employee / Machine",
									ResourceRef = new ObjectReference("Code", resource.Code ?? string.Empty),
									Hours = resource.Hours1,
									Hours2 = resource.Hours2,
									Hours3 = resource.Hours3,
									EmployeeMachine = employeeMachine,
									CommitmentRef = new ObjectReference("Code", plan.PurchaseOrderNumber ?? string.Empty)
								});
							}
							else
							{
								expenses.Add(new TrackingItemDetailExpenseData()
								{
									ExpenseType = "Resource",
									ResourceRef = new ObjectReference("Code", resource.Code ?? string.Empty),
									Quantity = resource.Quantity,
									CommitmentRef = new ObjectReference("Code", plan.PurchaseOrderNumber ?? string.Empty)
								});
							}
						}

						trackingItemDetailDataList.Add(new TrackingItemDetailData()
						{
							DetailType = TrackingDetailType.Direct,
							TrackingItemRef = new ObjectReference("Code", task.Code ?? string.Empty),
							PeriodStart = plan.Date,
							PeriodEnd = plan.Date,
							QuantityCompleted = quantityCompleted,
							Note = string.Format("Plan Id: {0}{1}Plan Description: {2}", plan.Id, Environment.NewLine, plan.Description ?? string.Empty),
							Expenses = expenses,
							UserDefined1 = plan.Id.ToString(),
							UserDefined3 = plan.PurchaseOrderNumber ?? string.Empty,
							UserDefined4 = plan.CCNNumber ?? string.Empty,
							UserDefined5 = plan.CORNumber ?? string.Empty
						});
					}

					DataContractObject[] trackingObjects = trackingItemDetailDataList.Cast<DataContractObject>().ToArray();
					// All tasks of one plan are inserted in a single call, so the plan succeeds or
					// fails as a unit; the validation results go back to the plan service with
					// that outcome.
					var insertResult = HDAPIUtility.Instance.InsertJobTrackingDetailsWithExpenses(jobCode, trackingObjects, bearer, out string[] invoiceValidationResults);
					if (!insertResult)
					{
						IntegrationLogger.LogErrorMessage(jobCode, string.Format("Estimate was unable to insert Actuals for Plan: {0}.", plan.Id), bearer);
					}
					plansDictForPost.Add(plan.Id, new Tuple<bool, string[]>(insertResult, invoiceValidationResults));
					allInsertResults.Add(plan.Id, insertResult);
				}

				// Builds comma-separated id lists for the log, for example "12, 15" succeeded and
				// "14" failed, from this iteration's plans only.
				string plansSucceeded = string.Join(", ", plansDictForPost.Where(k => k.Value.Item1).Select(k => k.Key));
				string plansFailed = string.Join(", ", plansDictForPost.Where(k => !k.Value.Item1).Select(k => k.Key));

				IntegrationLogger.LogInfoMessage(string.Format("Successfully downloaded Daily Plan(s): [{0}] during iteration: {1}", plansSucceeded, iteration), bearer);
				IntegrationLogger.LogInfoMessage(string.Format("Failed to downloaded Daily Plan(s): [{0}] during iteration: {1}", plansFailed, iteration), bearer);

				// The count is zero only when every returned plan was a duplicate; then no
				// callback is sent.
				if (plansDictForPost.Count > 0)
				{
					var maxRetriesPostUploadResults = 3;
					var succeeded = false;
					// The status callback is tried up to three times. If all three fail, the
					// method returns false and the plans already inserted stay in place.
					for (int i = 0; i < maxRetriesPostUploadResults; i++)
					{
						if (SuiteApiMethods.PostCallbackToPlanService(jobCode, bearer, plansDictForPost))
						{
							succeeded = true;
							break;
						}

						IntegrationLogger.LogErrorMessage(jobCode, string.Format("Attempt Number {0} Failed to POST Daily Plan statuses to endpoint", i + 1), bearer);
					}

					if (!succeeded)
					{
						IntegrationLogger.LogErrorMessage(jobCode, "Exiting out of the Daily Plan download loop since callback to plan was not successful, inserted Daily Plans:[" + plansSucceeded + "] will not be rolled back", bearer);
						return false;
					}
				}

				iteration++;
			} while (plansFromService.Count > 0 && iteration < ConfigurationUtility.MaxIterationsPlans);

			// The logged SUCCESS/FAILED reflects whether any plan insert failed, while the method
			// still returns true once the loop ends.
			var results = !allInsertResults.ContainsValue(false);

			IntegrationLogger.LogInfoMessage("Downloaded Actual(s) from Daily Plan(s) for Job: " + jobCode + " - " + (results ? "[SUCCESS]" : "[FAILED]"), bearer);

			return true;
		}

		/// <summary>
		///     Method to download Actuals from Control
		/// </summary>
		/// <param name="bearer">Bearer</param>
		/// <param name="benchmarkJobFilter">Session's Benchmark Job Filter</param>
		/// <param name="benchmarkItemFilter">Session's Benchmark Item Filter</param>
		/// <returns>List of ControlActuals</returns>
		internal static List<ControlActual> DownloadActualsFromControl(string bearer, Filter benchmarkJobFilter, Filter benchmarkItemFilter)
		{
			var projects = SuiteApiMethods.GetActiveAndClosedProjects(bearer);

			// Projects are filtered by the job filter when one is given, then requested from
			// Control in batches of 10 source system ids.
			IEnumerable<List<SuiteProject>> projectsBatchedForControl = SplitList(benchmarkJobFilter != null ? projects.Where(benchmarkJobFilter.Evaluate).ToList() : projects, 10);
			var controlActuals = new List<ControlActual>();
			foreach (List<SuiteProject> projectsSingleBatch in projectsBatchedForControl)
			{
				var projectIds = projectsSingleBatch.Select(p => p.SourceSystemId).ToArray();
				ControlActual[] actuals = SuiteApiMethods.GetActualsFromControlService(bearer, projectIds);
				// Building the lookup throws if two projects in a batch share a source system id.
				// Each returned actual's ProjectId must be one of the batch ids, or the lookup
				// below throws.
				Dictionary<string, SuiteProject> suiteProjectsDictionary = projectsSingleBatch.ToDictionary(p => p.SourceSystemId);

				// Each parallel worker writes only to its own actual and only reads the shared
				// dictionary.
				actuals.AsParallel().ForAll(c => { c.ProjectName = suiteProjectsDictionary[c.ProjectId].ProjectName; });

				controlActuals.AddRange(actuals);
			}

			// The item filter is applied after all batches are collected, so Control is queried
			// for every matching project regardless of item filtering.
			return benchmarkItemFilter == null ? controlActuals : controlActuals.Where(benchmarkItemFilter.Evaluate).ToList();
		}

		public static List<string> GetProjectColumnValues(string bearer, string columnName)
		{
			// Values are turned into strings before Distinct, so duplicates are removed by their
			// string form. The sort then orders them with the default culture-aware string
			// comparison.
			List<string> projectColumnValues =
				SuiteApiMethods.GetActiveAndClosedProjects(bearer)
							   .Select(i => i.GetFilterableColumnValue(columnName).ToString()).Distinct().ToList();

			projectColumnValues.Sort();

			return projectColumnValues;
		}

		public static int GetNumberOfMatchingProjects(string bearer, Filter projectFilter)
		{
			var projects = SuiteApiMethods.GetActiveAndClosedProjects(bearer);

			// With no filter, every active and closed project is counted.
			return (projectFilter != null ? projects.Where(projectFilter.Evaluate).ToList() : projects).Count();
		}

		/// <summary>
		///     Method to download Invoices from eBilling to Estimate
		/// </summary>
		/// <returns>True or False depending on success</returns>
		internal static bool DownloadInvoicesFromEbill(string bearer)
		{
			// A null result means the service call failed, and no invoices are processed.
			dynamic invoicesAsODataArray = SuiteApiMethods.GetInvoicesFromService(bearer);
			if (invoicesAsODataArray == null)
			{
				return false;
			}

			// Invoices are grouped by their JobCode, so each job gets one update call and one
			// status callback.
			var invoices = CreateInvoiceDictionary(invoicesAsODataArray);

			foreach (var jobCode in invoices.Keys)
			{
				List<TrackingItemDetailData> trackingItemDetailDataList = new List<TrackingItemDetailData>();
				foreach (var invoice in invoices[jobCode])
				{
					// An invoice can carry several source system ids; each becomes its own
					// tracking detail, found by UID and stamped with the invoice number.
					foreach (var sourceSystemId in invoice.SourceSystemId)
					{
						trackingItemDetailDataList.Add(new TrackingItemDetailData
						{
							UserDefined2 = invoice.InvoiceNumber,
							SelfRef = new ObjectReference
							{
								Keys = new[] { new ObjectReferenceKey { Name = "UID", Value = sourceSystemId } }
							}
						});
					}
				}

				DataContractObject[] trackingObjects = trackingItemDetailDataList.Cast<DataContractObject>().ToArray();
				string[] invoiceValidationResults;
				bool jobExists;
				// The update reports whether the job exists; this decides how the validation
				// results are mapped to invoice statuses.
				bool insertResult = HDAPIUtility.Instance.UpdateJobTrackingDetails(jobCode, trackingObjects, out invoiceValidationResults, out jobExists);
				IntegrationLogger.LogInfoMessage(string.Format("Downloaded Invoices for Job {0} - [{1}]", jobCode, insertResult ? "SUCCESS" : "FAILED"), bearer, "ElraLia Estimate API");
				Dictionary<int, Tuple<bool, string[]>> jobsDictForPost;
				if (!jobExists)
				{
					// When the job is missing, the first validation result is used as the error
					// for every invoice of the job, so the array must have at least one entry.
					jobsDictForPost = (Dictionary<int, Tuple<bool, string[]>>)UpdateInvoicesSuccessfullyUpdatedJobDoesNotExist(invoices[jobCode], invoiceValidationResults[0]);
				}
				else
				{
					jobsDictForPost = (Dictionary<int, Tuple<bool, string[]>>)UpdateInvoicesSuccessfullyUpdated(invoices[jobCode], invoiceValidationResults);
				}

				var maxRetriesPostUploadResults = 3;
				var succeeded = false;
				// The callback is retried up to three times. A final failure is only logged, and
				// processing moves on to the next job.
				for (int i = 0; i < maxRetriesPostUploadResults; i++)
				{
					if (SuiteApiMethods.PostCallbackToEbillService(jobCode, bearer, jobsDictForPost))
					{
						succeeded = true;
						break;
					}

					IntegrationLogger.LogErrorMessage(jobCode, string.Format("Attempt Number {0} Failed to POST EBill statuses to endpoint", i + 1), bearer);
				}

				if (!succeeded)
				{
					IntegrationLogger.LogErrorMessage(jobCode, string.Format("Exiting out of attempting to POST callback status to EBill after {0} attempts", maxRetriesPostUploadResults), bearer);
				}
			}

			// Returns true whenever the invoice list was retrieved, whatever the per-job update or
			// callback results.
			return true;
		}

		/// <summary>
		///     Method to create the invoice dictionary
		/// </summary>
		/// <param name="invoices">Array of invoices from eBill</param>
		/// <returns>Dictionary of invoices</returns>
		private static Dictionary<string, List<dynamic>> CreateInvoiceDictionary(dynamic invoices)
		{
			// Grouping is done on the dynamic objects, so each invoice must expose a JobCode
			// convertible to string.
			return ((IEnumerable<dynamic>)invoices).GroupBy(invoice => (string)invoice.JobCode)
				.ToDictionary(x => x.Key, x => x.ToList());
		}

		/// <summary>
		///     Create a dictionary of integer timIds and their result
		/// </summary>
		/// <param name="invoices">Invoices</param>
		/// <param name="errors">String array</param>
		/// <returns>
		///     A dictionary of integer timIds and a tuple of bool and string array.
		///     If true, the bool is true and the string array is empty, if false the bool is false and the string array
		///     contains values
		/// </returns>
		private static Dictionary<int, Tuple<bool, string[]>> UpdateInvoicesSuccessfullyUpdated(dynamic invoices, string[] errors)
		{
			Dictionary<int, Tuple<bool, string[]>>
				timIds = new Dictionary<int, Tuple<bool, string[]>>();

			// Each error message is keyed by the 32 characters starting two characters after its
			// last colon. For "...UID: " followed by 32 characters, that skips the colon and space
			// and takes the id. Messages with fewer characters there make Substring throw, and two
			// messages with the same id make ToDictionary throw.
			var uidDictionary = errors.ToDictionary(error => error.Substring(error.LastIndexOf(":", StringComparison.Ordinal) + 2, 32));

			foreach (var invoice in invoices)
			{
				bool hasError = false;
				// An invoice is marked failed with the first of its source system ids that has an
				// error; later ids are not checked.
				foreach (var sourceSystemId in invoice.SourceSystemId)
				{
					if (!uidDictionary.ContainsKey(sourceSystemId))
					{
						continue;
					}

					string errorMessage = uidDictionary[sourceSystemId];
					timIds.Add(invoice.InvoiceId, new Tuple<bool, string[]>(false, new[] { errorMessage }));
					hasError = true;
					break;
				}

				if (hasError)
				{
					continue;
				}

				// Invoices with no matching error are marked successful with an empty message
				// array. An invoice id that appears twice makes Add throw.
				timIds.Add(invoice.InvoiceId, new Tuple<bool, string[]>(true, new string[0]));
			}

			return timIds;
		}

		/// <summary>
		///     Create a dictionary of integer timIds and their result
		/// </summary>
		/// <param name="invoices">Invoices</param>
		/// <param name="error">Error message</param>
		/// <returns>
		///     A dictionary of integer timIds and a tuple of bool and string array.
		///     The bool is false and the string array contains values
		/// </returns>
		private static Dictionary<int, Tuple<bool, string[]>> UpdateInvoicesSuccessfullyUpdatedJobDoesNotExist(dynamic invoices, string error)
		{
			Dictionary<int, Tuple<bool, string[]>>
				timIds = new Dictionary<int, Tuple<bool, string[]>>();

			foreach (var invoice in invoices)
			{
				// Every invoice gets the same single error message and a false status.
				timIds.Add(invoice.InvoiceId, new Tuple<bool, string[]>(false, new[] { error }));
			}

			return timIds;
		}

		/// <summary>
		/// Yields consecutive slices of at most size items; 23 items with size 10 give slices of
		/// 10, 10 and 3, and an empty list yields nothing. GetRange copies each slice into a new
		/// list.
		/// </summary>
		private static IEnumerable<List<T>> SplitList<T>(List<T> list, int size)
		{
			for (int i = 0; i < list.Count; i += size)
			{
				yield return list.GetRange(i, Math.Min(size, list.Count - i));
			}
		}
	}
}
