/*
 * Drives DrarotroBatchSync through its life: adding details from a template, submitting, starting,
 * claiming details one by one, ending each with a server result and ending the batch. A batch's
 * final status and description are derived from its details. The tests also check that XML keeps
 * only the request and not the runtime state, and that SubmitBatch queues before it reaches the
 * database.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.BidBuild.Client;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.DrarotroIntegration.Common.Tests
{
	public class BatchSyncTests
	{
		/// <summary>
		/// Builds a batch labelled "Nightly" with one detail per job code, gives it a requestor and
		/// submits it; Submit throws without a requestor, so the requestor must be set first.
		/// </summary>
		private static DrarotroBatchSync NewSubmittedBatch(params string[] jobCodes)
		{
			var sync = new DrarotroBatchSync { Label = "Nightly" };
			sync.AddDetails(new DrarotroBatchSyncDetail("template"), jobCodes);
			sync.Requestor = new DirectoryEntryInfo(1L, "planner@site", "WinNT://site/planner", "planner@site", "site", "User", Guid.NewGuid(), "S-1-5-21-1");
			sync.Submit();
			return sync;
		}

		[Fact]
		public void Batch_ClaimsEachQueuedDetailOnceAndEndsWithTheFirstError()
		{
			var sync = new DrarotroBatchSync();
			// A template carrying a direction, two flags and plug days set to true, so that the
			// test can show these being copied onto each added detail.
			var template = new DrarotroBatchSyncDetail("template", DrarotroSyncDirection.P6toHD, DrarotroSyncFlags.CostItems | DrarotroSyncFlags.Actuals, true);
			Assert.Equal(2, sync.AddDetails(template, "J1", "J2").Length);
			// AddDetails returns only the details it actually added: J2 is already present, so
			// only J3 comes back.
			var added = sync.AddDetails(template, "J2", "J3");
			Assert.Equal(new[] { "J3" }, Array.ConvertAll(added, x => x.JobCode));
			Assert.Equal(DrarotroSyncDirection.P6toHD, added[0].Direction);
			Assert.True(added[0].UsePlugDays);
			// CheckFlag is true when any bit of the mask is set: Actuals is set and Tags is not,
			// so the combined mask gives true while Tags alone gives false.
			Assert.True(added[0].CheckFlag(DrarotroSyncFlags.Actuals | DrarotroSyncFlags.Tags));
			Assert.False(added[0].CheckFlag(DrarotroSyncFlags.Tags));

			sync.Requestor = new DirectoryEntryInfo(1L, "planner@site", "WinNT://site/planner", "planner@site", "site", "User", Guid.NewGuid(), "S-1-5-21-1");
			sync.Submit();
			// Submit records the requestor as SubmittedBy and moves the batch to InQueue; Start
			// then moves it to Processing.
			Assert.Equal("planner@site", sync.SubmittedBy);
			Assert.Equal(DrarotroSyncStatus.InQueue, sync.Status);
			sync.Start();
			Assert.Equal(DrarotroSyncStatus.Processing, sync.Status);

			// Details are claimed in the order they were added, each is marked Processing, and
			// FetchNextDetail returns null once all are claimed.
			var first = sync.FetchNextDetail();
			var second = sync.FetchNextDetail();
			var third = sync.FetchNextDetail();
			Assert.Equal(new[] { "J1", "J2", "J3" }, new[] { first.JobCode, second.JobCode, third.JobCode });
			Assert.Equal(DrarotroSyncStatus.Processing, first.Status);
			Assert.Null(sync.FetchNextDetail());

			var warned = new DrarotroServerResult();
			warned.AddWarning(new DrarotroUdfNotFoundException("HD", "Source"));
			// A result with a warning and no failure leaves the detail at Warning, with the joined
			// warnings text as its description.
			first.End(warned);
			second.End(new DrarotroServerResult { ReasonForFailure = new DrarotroProjectNotFoundException("P-22") });
			third.End(new DrarotroServerResult { ReasonForFailure = new DrarotroJobNotFoundException("J3") });
			sync.End();

			Assert.Equal(DrarotroSyncStatus.Warning, first.Status);
			Assert.Equal(warned.WarningsText, first.StatusDescription);
			// Two details failed and the batch takes the first failure, P-22 from the second
			// detail, as its Error description; the third detail's J3 error is not used.
			Assert.Equal(DrarotroSyncStatus.Error, sync.Status);
			Assert.Equal(string.Format(UIContent.DrarotroProjectNotFoundException, "P-22"), sync.StatusDescription);
		}

		[Fact]
		public void End_GivesWarningWithoutDescriptionOrSuccess_WhenNoDetailFailed()
		{
			// One detail warned and none failed, so the batch ends at Warning without a
			// description.
			var sync = NewSubmittedBatch("J1", "J2");
			var warned = new DrarotroServerResult();
			warned.AddWarning(new DrarotroServerException("late"));
			sync.FetchNextDetail().End(warned);
			sync.FetchNextDetail().End(new DrarotroServerResult());
			sync.End();
			Assert.Equal(DrarotroSyncStatus.Warning, sync.Status);
			Assert.Null(sync.StatusDescription);

			// A batch with no details at all ends at Success.
			var empty = new DrarotroBatchSync();
			empty.End();
			Assert.Equal(DrarotroSyncStatus.Success, empty.Status);
		}

		[Fact]
		public void Submit_WithoutRequestor_Throws()
		{
			var sync = new DrarotroBatchSync();
			sync.AddDetails(new DrarotroBatchSyncDetail("template"), "J1");
			Assert.Throws<InvalidOperationException>(() => sync.Submit());
			// The failed Submit leaves the detail at None, so no detail is queued without a
			// requestor.
			Assert.Equal(DrarotroSyncStatus.None, sync.Details[0].Status);
		}

		[Fact]
		public void Xml_KeepsRequestLabelAndDetails_ButNotRuntimeState()
		{
			var sync = NewSubmittedBatch("J1");
			sync.AddDetails(new DrarotroBatchSyncDetail("t", DrarotroSyncDirection.HDtoP6toHD, DrarotroSyncFlags.Tags | DrarotroSyncFlags.Relationships, true), "J2");

			// Round trip through XML: the request ID, label and detail settings survive, while
			// statuses and SubmittedBy do not.
			var back = DrarotroBatchSync.DeserializeFromXML(sync.SerializeToXML());

			Assert.Equal(sync.RequestUID, back.RequestUID);
			Assert.Equal("Nightly", back.Label);
			Assert.Equal(2, back.Details.Count);
			// The detail made from the name-only template comes back as HDtoP6, which is that
			// template's direction.
			Assert.Equal(DrarotroSyncDirection.HDtoP6, back.Details[0].Direction);
			Assert.Equal(DrarotroSyncDirection.HDtoP6toHD, back.Details[1].Direction);
			Assert.Equal(DrarotroSyncFlags.Tags | DrarotroSyncFlags.Relationships, back.Details[1].Flags);
			Assert.True(back.Details[1].UsePlugDays);
			Assert.Equal(DrarotroSyncStatus.None, back.Status);
			Assert.Equal(DrarotroSyncStatus.None, back.Details[0].Status);
			Assert.Null(back.SubmittedBy);
		}

		/// <summary>
		/// The batch status tables live in the BidMaster database on SQL Server: the database work
		/// is reached by name through the program's in-process proxy (StandaloneBidBuildServerProxy,
		/// 029) and stops there, as no database connection can be had.
		/// </summary>
		[Fact]
		public void SubmitBatch_QueuesTheBatch_AndItsDatabaseWorkStopsWithoutSqlServer()
		{
			if (!AppConfiguration.IsInitialized)
			{
				AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
				AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.DrarotroIntegration.Common.Tests.log", out bool _);
			}
			// GetUninitializedObject makes the proxy without running any constructor; any
			// exception from DataAccessManager.Initialize is swallowed, and the network must then
			// read as not alive.
			var proxy = (StandaloneBidBuildServerProxy)FormatterServices.GetUninitializedObject(typeof(StandaloneBidBuildServerProxy));
			try { DataAccessManager.Initialize(proxy); } catch (Exception) { }
			Assert.False(DataAccessManager.IsNetworkAlive);

			var sync = new DrarotroBatchSync();
			sync.AddDetails(new DrarotroBatchSyncDetail("template"), "J1");
			sync.Requestor = new DirectoryEntryInfo(1L, "planner@site", "WinNT://site/planner", "planner@site", "site", "User", Guid.NewGuid(), "S-1-5-21-1");

			var error = Assert.Throws<InvalidOperationException>(() => DrarotroBatchSyncDataUtility.SubmitBatch(sync));
			Assert.Contains("SubmitBatchWork", error.StackTrace);
			// Both the batch and its detail are InQueue after the throw, so the queued state is
			// set before the database work that fails.
			Assert.Equal(DrarotroSyncStatus.InQueue, sync.Status);
			Assert.Equal(DrarotroSyncStatus.InQueue, sync.Details[0].Status);
		}
	}
}
