/*
 * Unit tests of jobs built in memory through JobTestEnvironment. They check upgrade and read-only
 * state by stored version, dirty tracking, and concurrent counting in the open-jobs monitor. They
 * also check that quantities and job states survive serialization. AcrossRequest reproduces the
 * trip a value takes inside a request, so the job-state test sees what a receiver would get back.
 * All tests share the static environment that JobTestEnvironment starts once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class JobTests
	{
		[Fact]
		public void JobStoredByAnOlderVersionNeedsUpgradeAndIsReadOnlyUntilThen()
		{
			// Only the version passed differs between these jobs. The test expects an upgrade, and
			// a read-only Description, for the lower stored version, and none for the current
			// version or a higher one such as 99.0.0.0.
			Job oldJob = JobTestEnvironment.CreateLoadedJob("10.0.0.0");
			Job currentJob = JobTestEnvironment.CreateLoadedJob(AppConfiguration.CurrentVersion);

			Assert.True(oldJob.IsUpgradeNeeded);
			Assert.True(oldJob.IsColumnReadOnly("Description", InputSource.Normal));
			Assert.False(currentJob.IsUpgradeNeeded);
			Assert.False(JobTestEnvironment.CreateLoadedJob("99.0.0.0").IsUpgradeNeeded);
		}

		[Fact]
		public void LoadedJobIsCleanUntilAColumnIsMarkedDirty()
		{
			Job job = JobTestEnvironment.CreateLoadedJob(AppConfiguration.CurrentVersion);

			Assert.False(job.IsNew);
			Assert.False(job.IsDirty);

			job.SetDirty("Description");

			Assert.True(job.IsDirty);
			Assert.False(job.IsNew);
		}

		/// <summary>
		/// The server's monitor of open jobs takes its notifications on several threads at once.
		/// </summary>
		[Fact]
		public void ActiveDatabasesMonitorCountsEveryJobOpenedAtOnce()
		{
			// Only the getter matters here: it puts a BidMaster instance in place before the
			// monitor handles notifications.
			JobTestEnvironment.BidMasterJob.ToString();
			ActiveDatabasesMonitor monitor = new ActiveDatabasesMonitor();

			// Each notification carries a fresh Guid, so 5000 distinct job uids go in. A count
			// below 5000 afterwards would mean that notifications handled on different threads
			// lost updates to the set.
			for (int i = 0; i < 5000; i++)
				monitor.Enqueue(new Request(Guid.Empty, "FirstUserOpenedJobNotification", false, null, null, new[] { Guid.NewGuid() }, null));

			// Waits up to 60 seconds for the queue to drain before the set is read.
			Assert.True(SpinWait.SpinUntil(() => monitor.RequestCount == 0, 60000));
			Assert.Equal(5000, ((HashSet<Guid>)typeof(ActiveDatabasesMonitor).GetField("mActiveJobUids", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(monitor)).Count);
		}

		[Fact]
		public void QuantityWithoutOwnerSurvivesSerialization()
		{
			JobTestEnvironment.Start();
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				// A Quantity with a null owner and a Stored value must still give back 12.5 after
				// the round trip.
				formatter.Serialize(stream, new Quantity(null, 12.5, ViewDependentValueType.Stored));
				stream.Position = 0;

				Assert.Equal(12.5, ((Quantity)formatter.Deserialize(stream)).StoredValue);
			}
		}

		/// <summary>
		/// Wraps the value in a Request's Data, serializes it with RequestSerializer and reads it
		/// back. The result is what a receiver of that request would see.
		/// </summary>
		private static object AcrossRequest(object data)
		{
			using (MemoryStream stream = new MemoryStream(RequestSerializer.Serialize(new Request(Guid.Empty, "Test", false, null, null, null, null) { Data = data })))
				return RequestSerializer.Deserialize(stream).Data;
		}

		[Fact]
		public void JobStatesKeepTheirFormattedPartsAcrossARequest_AndRefuseOtherTypes()
		{
			DataTable costCategories = new DataTable("CostCategories");
			costCategories.Columns.Add("Name", typeof(string));
			costCategories.Rows.Add("Labor");
			StoredJobState stored = new StoredJobState("J1", true, false);
			stored.SetAdditionalData("CostCategories", costCategories);
			Guid uid = Guid.NewGuid(), snapshotId = Guid.NewGuid();
			// The column values mix kinds, including null and a UnitQuantity, and the extra-info
			// array holds one null entry, so each kind has to survive the trip.
			Snapshot snapshot = new Snapshot { mColumnValues = new object[] { uid, "Labor", 2.5, new DateTime(2026, 5, 4), null, new UnitQuantity(null, 3.5, ViewDependentValueType.Stored) }, mExtraInfo = new Snapshot[1] };
			ModifiedJobState modified = new ModifiedJobState("J1");
			modified.SetDeletedObjectUids("Tasks", new ArrayList { uid });
			// Snapshots are keyed first by object uid and then by snapshot id; the lookup after
			// the round trip follows the same two steps.
			modified.SetSnapshots("Tasks", new Hashtable { { uid, new Hashtable { { snapshotId, snapshot } } } });

			CompleteJobState copy = (CompleteJobState)AcrossRequest(new CompleteJobState(stored, modified));
			Assert.Equal(uid, copy.GetDeletedBusinessObjectUids("Tasks")[0]);
			Assert.Equal(snapshot.mColumnValues, ((Snapshot)((Hashtable)copy.GetSnapshotsByUID("Tasks")[uid])[snapshotId]).mColumnValues);
			Assert.Equal("Labor", ((DataTable)copy.GetAdditionalData("CostCategories")).Rows[0]["Name"]);
			Assert.Equal("Labor", ((DataTable)((StoredJobState)AcrossRequest(stored)).GetAdditionalData("CostCategories")).Rows[0]["Name"]);

			// Once a Uri is added, the serializer refuses it. The refusal surfaces as a
			// TargetInvocationException wrapping a SerializationException, both for additional
			// data in a stored state and for a uid list in a modified state.
			stored.SetAdditionalData("Link", new Uri("http://localhost/"));
			Assert.IsType<SerializationException>(Assert.Throws<TargetInvocationException>(() => AcrossRequest(stored)).InnerException);
			modified.SetDeletedObjectUids("Links", new ArrayList { new Uri("http://localhost/") });
			Assert.IsType<SerializationException>(Assert.Throws<TargetInvocationException>(() => AcrossRequest(modified)).InnerException);
		}
	}
}
