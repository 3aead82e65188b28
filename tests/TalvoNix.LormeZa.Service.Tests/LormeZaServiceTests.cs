using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using TalvoNix.DataAccess;
using TalvoNix.LormeZa.Common;
using TalvoNix.WebServices;
using Xunit;

namespace TalvoNix.LormeZa.Service.Tests
{
	/// <summary>
	/// Every class in the Cloud collection shares one FakeCloud on fixed ports. Tests in one
	/// collection never run in parallel, so they cannot mix each other's hits.
	/// </summary>
	[Collection("Cloud")]
	public class LormeZaServiceTests
	{
		private const string Bearer = "Bearer token-1";
		private const string Projects = "{\"@odata.context\":\"x\",\"value\":[" +
			"{\"ProjectDisplay\":\"A\",\"ProjectName\":\"Alpha\",\"SourceSystemId\":\"P-1\",\"ProjectStatusId\":1002}," +
			"{\"ProjectDisplay\":\"B\",\"ProjectName\":\"Beta\",\"SourceSystemId\":\"P-2\",\"ProjectStatusId\":1003}," +
			"{\"ProjectDisplay\":\"C\",\"ProjectName\":\"Gamma\",\"SourceSystemId\":\"P-3\",\"ProjectStatusId\":1001}]}";

		private readonly FakeCloud mCloud;

		public LormeZaServiceTests(FakeCloud cloud)
		{
			mCloud = cloud;
			// The fixture outlives each test, so routes, hits and API calls from an earlier test
			// are cleared first.
			mCloud.Reset();
		}

		/// <summary>
		/// The body must be a JSON array at top level.
		/// </summary>
		private static List<object> Json(Hit hit) => ((object[])new JavaScriptSerializer().DeserializeObject(hit.Text)).ToList();

		/// <summary>
		/// The reference must have exactly one key.
		/// </summary>
		private static string Key(ObjectReference reference) => reference.Keys.Single().Value;

		[Fact]
		public void AuthenticationInformationComesFromTheConfiguration()
		{
			var info = (Dictionary<string, string>)Service.Call("GetAuthenticationInformation");

			Assert.Equal("tenant-1", info["TenantId"]);
			Assert.Equal("client-1", info["ClientId"]);
			Assert.Equal("resource-1", info["ResourceId"]);
		}

		[Fact]
		public void ActiveProjectsAreQueriedFromTheCloudAndHandedOnSerialized()
		{
			mCloud.Routes["/projects"] = hit => Projects;

			// The answer is a BinaryFormatter-serialized List<SuiteProject>, not the projects
			// themselves.
			var bytes = (byte[])Service.Call("GetActiveProjects", Bearer);

			var projects = (List<SuiteProject>)new BinaryFormatter().Deserialize(new MemoryStream(bytes));
			// The fake answers all three projects whatever the query says, so only P-1 coming back
			// shows the service narrows the answer itself.
			Assert.Equal(new[] { "P-1" }, projects.Select(p => p.SourceSystemId));
			Assert.Equal("Alpha", projects[0].ProjectName);
			Hit query = mCloud.HitsOn("/projects").Single();
			Assert.Equal(Bearer, query.Headers["Authorization"]);
			// The listener unescapes the query, so the filter is compared as plain text.
			Assert.Contains("$filter=ProjectStatusId eq 1003 or ProjectStatusId eq 1002", query.Query);
			Assert.Contains("$select=ProjectDisplay, ProjectName, SourceSystemId, ProjectStatusId", query.Query);
		}

		[Fact]
		public void ProjectsThatCannotBeReadFailTheRequest()
		{
			// With no route the fake answers 500. The failure comes back as the call's value, an
			// ApplicationException, rather than being thrown. GetProjects throws exactly
			// Exception.
			Assert.IsType<ApplicationException>(Service.Call("GetActiveProjects", Bearer));
			Assert.Throws<Exception>(() => SuiteApiMethods.GetProjects(""));
		}

		[Fact]
		public void ProjectColumnValuesAndMatchingProjectsCoverActiveAndClosedProjects()
		{
			mCloud.Routes["/projects"] = hit => Projects;
			var filter = new Filter();
			filter.AddCondition("ProjectName", Condition.OperatorType.EQUAL, "Beta");

			// Gamma, with status 1001, is not among the values.
			Assert.Equal(new[] { "Alpha", "Beta" }, (List<string>)Service.Call("GetProjectColumnValues", "ProjectName", Bearer));
			Assert.Equal(1, Service.Call("GetNumberOfMatchingProjects", Bearer, filter));
			// A Type in place of a filter counts both projects the service keeps, Alpha and Beta.
			Assert.Equal(2, Service.Call("GetNumberOfMatchingProjects", Bearer, typeof(Filter)));
		}

		[Fact]
		public void JobDataFromTheDataProviderIsZippedAndUploadedToCore()
		{
			// A unique job code lets the temp file of this test be found by pattern without
			// matching others.
			string jobCode = "J" + Guid.NewGuid().ToString("N").Substring(0, 8);
			mCloud.Routes["/mitetec"] = hit => "<Job Code=\"" + jobCode + "\" />";
			mCloud.Routes["/core/upload"] = hit => "{\"FileSuccessCount\":1,\"CorrelationId\":\"c-1\"}";

			Assert.Equal(true, Service.Call("PublishJobDataToCore", jobCode, Bearer));

			XElement order = XElement.Load(new MemoryStream(mCloud.HitsOn("/mitetec").Single().Body));
			Assert.Equal("GetData", (string)order.Attribute("RequestType"));
			Assert.Equal("Project", (string)order.Attribute("EntityName"));
			XElement parameter = order.Element("Parameters").Element("Parameter");
			Assert.Equal("ProjectCode", (string)parameter.Attribute("Name"));
			Assert.Equal(jobCode, (string)parameter.Element("Value"));

			// The zipped data stays in the temp folder as `<jobCode>_*.xml.gz`, and exactly one
			// must exist.
			string zipFile = Directory.GetFiles(Path.GetTempPath(), jobCode + "_*.xml.gz").Single();
			byte[] zipped = File.ReadAllBytes(zipFile);
			using (var unzip = new StreamReader(new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress)))
				Assert.Equal("<Job Code=\"" + jobCode + "\" />", unzip.ReadToEnd());
			Hit upload = mCloud.HitsOn("/core/upload").Single();
			Assert.Equal(Bearer, upload.Headers["Authorization"]);
			// ISO-8859-1 maps each byte to one character, so the gzip bytes can be looked for
			// inside the upload body as text.
			Assert.Contains(Encoding.GetEncoding("ISO-8859-1").GetString(zipped), Encoding.GetEncoding("ISO-8859-1").GetString(upload.Body));
			File.Delete(zipFile);
		}

		[Fact]
		public void JobDataSentWithoutAContentLengthIsReadToItsEnd()
		{
			string jobCode = "J" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// The data provider then answers without a Content-Length.
			mCloud.Chunked = true;
			mCloud.Routes["/mitetec"] = hit => "<Job Code=\"" + jobCode + "\" />";
			mCloud.Routes["/core/upload"] = hit => "{\"FileSuccessCount\":1,\"CorrelationId\":\"c-1\"}";

			Assert.Equal(true, Service.Call("PublishJobDataToCore", jobCode, Bearer));

			foreach (string file in Directory.GetFiles(Path.GetTempPath(), jobCode + "_*.xml.gz"))
				File.Delete(file);
		}

		[Fact]
		public void AnUploadToControlTheCloudDoesNotCountFails()
		{
			string jobCode = "J" + Guid.NewGuid().ToString("N").Substring(0, 8);
			mCloud.Routes["/mitetec"] = hit => "<Job />";
			mCloud.Routes["/control/upload/P-9"] = hit => "{\"FileSuccessCount\":0}";

			// A FileSuccessCount of 0 makes the publish return false after a single upload, with
			// no retry.
			Assert.Equal(false, Service.Call("PublishJobDataToControl", jobCode, "P-9", Bearer));
			Assert.Single(mCloud.HitsOn("/control/upload/P-9"));
			// Without a bearer nothing is uploaded.
			Assert.Equal(false, Service.Call("PublishJobDataToCore", jobCode, ""));
			Assert.Empty(mCloud.HitsOn("/core/upload"));
			foreach (string file in Directory.GetFiles(Path.GetTempPath(), jobCode + "_*.xml.gz"))
				File.Delete(file);
		}

		[Fact]
		public void ClaimedQuantitiesAreReadItemByItemAndABadDateSkipsOnlyItsItem()
		{
			// The first item's unreadable date drops only that item, so one of the two is
			// returned.
			mCloud.Routes["/claimed"] = hit => "[{\"Id\":1,\"DailyPlanId\":7,\"InstallDate\":\"someday\",\"InstallQuantity\":3,\"WBSCode\":\"1.1\"}," +
				"{\"Id\":2,\"DailyPlanId\":7,\"InstallDate\":\"2026-03-02T00:00:00\",\"InstallQuantity\":4.5,\"WBSCode\":\"1.2\"}]";

			Assert.Single(SuiteApiMethods.GetClaimedQuantititiesFromService("J1", Bearer));
		}

		private const string Plan = "[{\"PlanId\":7,\"PlanTitle\":\"Day 1\",\"CommitmentCode\":\"PO-1\",\"PlanDate\":\"2026-03-02T00:00:00\"," +
			"\"DailyPlanNote\":[{\"Description\":\"CCN-5\",\"DailyPlanNoteTag\":[{\"TagCode\":\"CCN\"}]}]," +
			"\"DailyPlanCostItem\":[{\"WBSCode\":\"1.1\"," +
			"\"DailyPlanCostItemEquipment\":[{\"EquipmentType\":\"EXC\",\"ApprovedStandardHours\":8,\"ResourceId\":\"Excavator\",\"EquipmentId\":12}]," +
			"\"DailyPlanCostItemEmployee\":[{\"CraftCode\":\"OP\",\"ApprovedStandardHours\":8,\"ApprovedOvertimeHours\":2,\"ApprovedDoubletimeHours\":null,\"ResourceId\":\"Jo\",\"EmployeeId\":3}]," +
			"\"DailyPlanCostItemComponent\":[{\"ComponentType\":\"Material\",\"ResourceId\":\"PIPE\",\"InstalledQuantity\":12.5},{\"ComponentType\":\"Tool\",\"ResourceId\":\"X\",\"InstalledQuantity\":1}]}]}]";

		private void ServePlanOnce()
		{
			int served = 0;
			// Only the first request gets the plan; later ones get an empty list, so the plan is
			// handled once however often it is asked for.
			mCloud.Routes["/plans"] = hit => System.Threading.Interlocked.Increment(ref served) == 1 ? Plan : "[]";
			mCloud.Routes["/plans/callback"] = hit => "ok";
		}

		[Fact]
		public void DailyPlansBecomeActualsInTheJobAndTheirStatusIsPostedBack()
		{
			ServePlanOnce();

			Assert.Equal(true, Service.Call("DownloadActualsFromPlan", "J1", Bearer));

			ApiCall insert = mCloud.Api.Calls.Single();
			Assert.Equal("Insert", insert.Operation);
			Assert.Equal("J1", insert.JobCode);
			var detail = (TrackingItemDetailData)insert.Objects.Single();
			Assert.Equal("1.1", Key(detail.TrackingItemRef));
			// UserDefined1 carries the plan id, and UserDefined4 the description of the note
			// tagged CCN.
			Assert.Equal("7", detail.UserDefined1);
			Assert.Equal("CCN-5", detail.UserDefined4);
			// Expenses come in the order equipment, employee, then material; the Tool component
			// gives none. Each takes its key from EquipmentType, CraftCode or ResourceId.
			Assert.Equal(new[] { "EXC", "OP", "PIPE" }, detail.Expenses.Select(e => Key(e.ResourceRef)));
			Assert.Equal(12.5, detail.Expenses[2].Quantity);
			Assert.Equal("PO-1", Key(detail.Expenses[0].CommitmentRef));
			Assert.Contains("JobCode='J1'", mCloud.HitsOn("/plans")[0].Query);

			var status = (Dictionary<string, object>)Json(mCloud.HitsOn("/plans/callback").Single()).Single();
			Assert.Equal("7", status["SourceSystemId"]);
			Assert.Equal("FINL", status["StatusCode"]);

			// Each step is also logged to the cloud's app log, with the caller's bearer.
			Hit log = mCloud.WaitFor("/logs");
			Assert.Equal(Bearer, log.Headers["Authorization"]);
			var entry = (Dictionary<string, object>)Json(log)[0];
			Assert.Equal("Estimate", entry["Domain"]);
		}

		[Fact]
		public void ARefusedInsertIsRolledBackAndReportedAsFailed()
		{
			ServePlanOnce();
			// Deletes succeed, and any other operation is refused. The fault's message is the
			// response XML: the detail was inserted as u-1 and its expense failed.
			mCloud.Api.Answer = call => call.Operation == "Delete" ? "<Result />" : throw new FaultException(
				"<Response><Job Code=\"J1\" /><Insert><Records>" +
				"<Record Type=\"TrackingDetail\" Success=\"true\"><UID>u-1</UID></Record>" +
				"<Record Type=\"TrackingDetailExpense\" Success=\"false\"><Error>Unknown resource PIPE</Error></Record>" +
				"</Records></Insert></Response>");

			// The call still returns true; the failure is reported through the plan callback.
			Assert.Equal(true, Service.Call("DownloadActualsFromPlan", "J1", Bearer));

			ApiCall rollback = mCloud.Api.Calls.Single(c => c.Operation == "Delete");
			Assert.Equal("J1", rollback.JobCode);
			// The rollback deletes exactly the detail that had been inserted.
			Assert.Equal("u-1", Key(((TrackingItemDetailData)rollback.Objects.Single()).SelfRef));
			var status = (Dictionary<string, object>)Json(mCloud.HitsOn("/plans/callback").Single()).Single();
			Assert.Equal("FAIL", status["StatusCode"]);
			Assert.Equal(new object[] { "Unknown resource PIPE" }, (object[])status["Errors"]);
		}

		[Fact]
		public void InvoicesFromEbillAreMarkedOnTheirTrackingDetailsAndConfirmed()
		{
			const string uid = "0123456789abcdef0123456789abcdef";
			mCloud.Routes["/invoices"] = hit => "[{\"JobCode\":\"J1\",\"InvoiceId\":31,\"InvoiceNumber\":\"INV-1\",\"SourceSystemId\":[\"" + uid + "\"]}]";
			mCloud.Routes["/invoices/callback"] = hit => "ok";

			Assert.Equal(true, Service.Call("DownloadInvoicesFromEbill", Bearer));

			ApiCall update = mCloud.Api.Calls.Single();
			Assert.Equal("Update", update.Operation);
			var detail = (TrackingItemDetailData)update.Objects.Single();
			Assert.Equal("INV-1", detail.UserDefined2);
			Assert.Equal(uid, Key(detail.SelfRef));
			var status = (Dictionary<string, object>)Json(mCloud.HitsOn("/invoices/callback").Single()).Single();
			// Id is the InvoiceId, 31.
			Assert.Equal(31, status["Id"]);
			Assert.Equal("SUCCESS", status["Status"]);
			Assert.Equal(Bearer, mCloud.WaitFor("/logs", "Downloaded Invoices for Job J1").Headers["Authorization"]);
		}

		[Fact]
		public void ActualsFromControlAreAskedForTheFilteredProjectsAndNamedAfterThem()
		{
			mCloud.Routes["/projects"] = hit => Projects;
			mCloud.Routes["/control/benchmark"] = hit => "[{\"ProjectId\":\"P-2\"}]";
			var jobFilter = new Filter();
			jobFilter.AddCondition("ProjectName", Condition.OperatorType.EQUAL, "Beta");

			// Only projects matching jobFilter are asked for, and each actual takes the project's
			// name.
			var actuals = (List<ControlActual>)Service.Call("DownloadActualsFromControl", Bearer, jobFilter, typeof(Filter));

			Assert.Equal("Beta", actuals.Single().ProjectName);
			// The benchmark request body is the array of matching project ids: Beta gives P-2.
			Assert.Equal(new object[] { "P-2" }, (object[])new JavaScriptSerializer().DeserializeObject(mCloud.HitsOn("/control/benchmark").Single().Text));
		}
	}
}
