/*
 * Exercises BidBuildServerProcessor and the static BidBuildServerProxyUtility in process with the
 * fakes. An InProcessProxy feeds the processor directly, Answerer consumers stand in for the
 * business-object side and record what they receive, and FakeBidBuildServerProxy records consumer
 * drops. The lock tests share the utility singleton, which Utility's static constructor sets up
 * once. Each lock test therefore uses fresh job codes and users, so locks left by other tests do
 * not interfere.
 */
using System;
using System.Linq;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.BidBuild.Common.Tests
{
	public class BidBuildServerProcessorTests
	{
		[Fact]
		public void ALoadJobRequestSentThroughTheProxyIsAnsweredAfterItsPrerequisites()
		{
			var proxy = new InProcessProxy();
			var bidMaster = Guid.NewGuid();
			var job = Guid.NewGuid();
			// The server proxy reports the client proxy's UID as its own.
			var server = FakeBidBuildServerProxy.Create(proxy.ClientUID, out _);
			Answerer stored = null;
			// The processor calls this function with a job UID to get a stored-state consumer;
			// keeping the Answerer in stored lets the test inspect what it received.
			var processor = new BidBuildServerProcessor(server, bidMaster, false,
				jobUid => stored = new Answerer(r => "stored state of " + jobUid, false, "GetStoredJobStateRequest"));
			proxy.Processor = processor;

			// Answers both the flush and the cached-state-id requests with 5. loadResponses
			// returns each request it receives as its result, and status only records.
			var businessObjects = new Answerer(r => 5, false, "FlushBusinessObjectThreadRequest", "GetCachedJobStateIdRequest");
			var loadResponses = new Answerer(null, true, "LoadJobResponse");
			var status = new Answerer(null, false, "JobOperationStatusNotification");
			proxy.RegisterConsumers(businessObjects, loadResponses, status);
			// Registering the proxy as a consumer routes requests for its client back into
			// ReceiveInbound.
			processor.RegisterConsumers(null, new IRequestConsumer[] { proxy });
			try
			{
				var load = new Request(proxy.ClientUID, "LoadJobRequest", false, null, new[] { proxy.ClientUID }, new[] { job }, new[] { job });
				load.AppendDataValue("LoadStoredDataNotLiveJob", false);

				// The cast holds because loadResponses gives back the LoadJobResponse it received.
				var response = (IRequest)proxy.Send(load, false);

				Assert.Equal("LoadJobResponse", response.Type);
				Assert.Equal(load.UID, response.ResponseUID);
				Assert.Equal(job, response.GetDataValue("JobUID"));
				Assert.Equal(true, response.GetDataValue("IsJobLive"));
				// The stored-state Answerer's text reaches the load response under
				// GetStoredJobStateResponse.
				Assert.Equal("stored state of " + job, response.GetDataValue("GetStoredJobStateResponse"));
				// The stored state was fetched only after the cached state id had come in.
				Assert.Equal(5, stored.Received.Take().GetDataValue("GetCachedJobStateIdResponse"));
				var operation = (JobOperationStatus)status.Received.Take().Data;
				Assert.Equal(JobOperationStatus.OperationFlags.ReadData, operation.Operations);
				Assert.Equal(JobOperationStatus.OperationStage.Finish, operation.Stage);
				Assert.Single(processor.GetJobConsumers(job).Cast<object>());
				// The stored state consumer lives only while it has requests outstanding.
				var deadline = DateTime.UtcNow.AddSeconds(5);
				// The consumer disconnects asynchronously, so this polls for up to 5 seconds.
				while (stored.IsConnected && DateTime.UtcNow < deadline)
					System.Threading.Thread.Sleep(20);
				Assert.False(stored.IsConnected);
			}
			finally
			{
				// Both shut down even when an assert fails, the proxy first.
				proxy.Shutdown(1000);
				processor.ShutDown(1000);
			}
		}
	}

	public class WorkRequestGuidTests
	{
		[Fact]
		public void GuidsAskedForAgainFromInsideTheCachedListComeAsAFullChunk()
		{
			Guid request = Guid.NewGuid();
			Guid job = Guid.NewGuid();
			// Asks for the GUID chunk from index 0.
			Guid[] first = BidBuildServerProxyUtility.GetGuidsForWorkRequest(request, 0, job);

			Guid[] again = BidBuildServerProxyUtility.GetGuidsForWorkRequest(request, 100, job);

			Assert.Equal(first.Length, again.Length);
			// Asking again from index 100 gives a chunk of the same length whose entries begin
			// where the first chunk's entry 100 is, for example again[0] equals first[100].
			Assert.Equal(first.Skip(100), again.Take(first.Length - 100));
		}
	}

	/// <summary>The utility singleton, set up once for all tests with a recording server proxy.</summary>
	static class Utility
	{
		public static readonly FakeBidBuildServerProxy Fake;

		/// <summary>
		/// Runs once, the first time Utility is touched.
		/// </summary>
		static Utility()
		{
			BidBuildServerProxyUtility.Initialize(FakeBidBuildServerProxy.Create(Guid.NewGuid(), out Fake));
		}

		/// <summary>
		/// Empty; calling it only makes sure the static constructor has run.
		/// </summary>
		public static void Initialize() { }
	}

	public class LockTests
	{
		/// <summary>
		/// Reading Utility.Fake runs Utility's static constructor before any lock test.
		/// </summary>
		static readonly FakeBidBuildServerProxy mFake = Utility.Fake;

		/// <summary>
		/// Each user gets a new client UID; the holder text "anna (PC-anna)" comes from the name
		/// and the machine.
		/// </summary>
		static NetworkUserInfo User(string name) => new NetworkUserInfo(Guid.NewGuid(), name, "D", "PC-" + name);

		[Fact]
		public void AJobLockIsCountedForItsHolderAndRefusedToOthers()
		{
			var code = "job" + Guid.NewGuid().ToString("N");
			var job = Guid.NewGuid();
			var anna = User("anna");
			var ben = User("ben");

			// Null means granted; the same holder asking again with the code in upper case is also
			// granted, so codes match without regard to case.
			Assert.Null(BidBuildServerProxyUtility.RequestJobLockWork(new JobLockInfo(code, job, anna, "{0} edits")));
			Assert.Null(BidBuildServerProxyUtility.RequestJobLockWork(new JobLockInfo(code.ToUpper(), job, anna, "{0} edits")));
			// Refused, with "{0}" filled by the holder's name and machine.
			Assert.Equal("anna (PC-anna) edits", BidBuildServerProxyUtility.RequestJobLockWork(new JobLockInfo(code, job, ben, "{0} edits")));
			// Refusing ben led the utility to ask the proxy to drop anna's consumer.
			Assert.Contains("DropDisconnectedConsumer:" + anna.ClientUID, mFake.Drops);

			var annaLock = new JobLockInfo(code, Guid.Empty, anna, null);
			var benLock = new JobLockInfo(code, Guid.Empty, ben, null);
			Assert.True(BidBuildServerProxyUtility.HasJobLockWork(annaLock));
			// Anna asked twice, so she holds two counts. Ben's unlock changes nothing, anna's
			// first unlock leaves one count (2 to 1), and her second frees the job (1 to 0).
			BidBuildServerProxyUtility.UnlockJobWork(benLock);
			BidBuildServerProxyUtility.UnlockJobWork(annaLock);
			Assert.NotNull(BidBuildServerProxyUtility.IsJobLockedWork(benLock));
			BidBuildServerProxyUtility.UnlockJobWork(annaLock);
			Assert.Null(BidBuildServerProxyUtility.IsJobLockedWork(benLock));
		}

		[Fact]
		public void InternalUpgradeLocksAreListedAndTaskLocksBelongToOneClient()
		{
			var code = "up" + Guid.NewGuid().ToString("N");
			var anna = User("anna");
			var ben = User("ben");

			// The final true marks an internal-upgrade lock.
			BidBuildServerProxyUtility.RequestJobLockWork(new JobLockInfo(code, Guid.NewGuid(), anna, null, true));
			Assert.Contains(code, BidBuildServerProxyUtility.GetJobCodesLockedForInternalUpgrade());
			// Locked for others but not for the holder.
			Assert.True(BidBuildServerProxyUtility.IsJobLockedForInternalUpgradeWork(new JobLockInfo(code, Guid.Empty, ben, null)));
			Assert.False(BidBuildServerProxyUtility.IsJobLockedForInternalUpgradeWork(new JobLockInfo(code, Guid.Empty, anna, null)));

			var task = "task" + Guid.NewGuid();
			Assert.Null(BidBuildServerProxyUtility.RequestTaskLockWork(new LockInfo(task, anna, null)));
			Assert.Equal("anna (PC-anna)", BidBuildServerProxyUtility.RequestTaskLockWork(new LockInfo(task, ben, null)));
			// Ben's unlock of anna's task lock is ignored, so ben is still refused; only anna's
			// unlock frees it.
			BidBuildServerProxyUtility.UnlockTaskWork(new LockInfo(task, ben, null));
			Assert.NotNull(BidBuildServerProxyUtility.RequestTaskLockWork(new LockInfo(task, ben, null)));
			BidBuildServerProxyUtility.UnlockTaskWork(new LockInfo(task, anna, null));
			Assert.Null(BidBuildServerProxyUtility.RequestTaskLockWork(new LockInfo(task, ben, null)));
		}

		[Fact]
		public void ADroppedUserLosesAllItsLocks()
		{
			var code = "drop" + Guid.NewGuid().ToString("N");
			var anna = User("anna");
			var ben = User("ben");
			BidBuildServerProxyUtility.RequestJobLockWork(new JobLockInfo(code, Guid.NewGuid(), anna, null));

			var proxy = new InProcessProxy();
			var processor = new BidBuildServerProcessor(FakeBidBuildServerProxy.Create(proxy.ClientUID, out _), Guid.NewGuid(), true, null);
			proxy.Processor = processor;
			Utility.Initialize();
			// Both the proxy and the utility are consumers, so the utility receives the
			// notification posted below.
			processor.RegisterConsumers(null, new IRequestConsumer[] { proxy, BidBuildServerProxyUtility.Instance });
			try
			{
				// Unregistering anna's user info makes the utility release every lock anna holds.
				var notification = new Request(proxy.ClientUID, "UnregisterRemoteConsumerNotification", false, null, null, null, null);
				notification.Data = anna;
				proxy.Post(notification, false);

				// Handling is asynchronous, so this polls for up to 5 seconds.
				var deadline = DateTime.UtcNow.AddSeconds(5);
				while (BidBuildServerProxyUtility.IsJobLockedWork(new JobLockInfo(code, Guid.Empty, ben, null)) != null && DateTime.UtcNow < deadline)
					System.Threading.Thread.Sleep(20);
				Assert.Null(BidBuildServerProxyUtility.IsJobLockedWork(new JobLockInfo(code, Guid.Empty, ben, null)));
			}
			finally
			{
				proxy.Shutdown(1000);
				processor.ShutDown(1000);
			}
		}
	}
}
