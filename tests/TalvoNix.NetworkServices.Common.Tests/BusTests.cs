/*
 * Tests the in-process request bus: processor routing, dependencies with a timeout, job
 * membership, proxy dispatch under threading models, and reflection calls through WorkRequest.
 * SplittingProcessor turns a Start request into a prerequisite addressed to one worker plus an
 * answer held on it. LoopProxy captures whatever the proxy would send outward and lets tests
 * inject requests as if they came from the server.
 */
using System;
using System.Linq;
using System.Threading;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.Common.Tests
{
	/// <summary>Splits "Start" into a prerequisite for the worker and a held answer.</summary>
	class SplittingProcessor : BaseServerProcessor
	{
		/// <summary>
		/// Read inside PreprocessRequest, so it must be set before a Start request is processed.
		/// </summary>
		public Guid WorkerUid;
		/// <summary>
		/// Passed to CreateDependency; the timeout test sets 200 ms so the held answer is released
		/// without its prerequisite's answer.
		/// </summary>
		public TimeSpan Timeout = TimeSpan.Zero;

		public SplittingProcessor() : base(null) { }

		/// <summary>
		/// Exposes the protected AddConsumerToJob so a test can open a job for a chosen consumer.
		/// </summary>
		public void Open(IRequestConsumer consumer, Guid jobUid) => AddConsumerToJob(consumer, jobUid);

		protected override IRequest[] PreprocessRequest(IRequest request)
		{
			if (request.Type != "Start")
				return base.PreprocessRequest(request);

			IRequest prerequisite = new Request(Guid.Empty, "Prereq", false, new[] { WorkerUid }, null, null, null);
			IRequest answer = request.CreateResponse("StartResponse");
			// Ties the answer to the prerequisite before both are handed back, so the answer waits
			// until the prerequisite is answered or Timeout passes.
			CreateDependency(null, answer, Timeout, prerequisite, null);
			return new[] { answer, null, prerequisite };
		}
	}

	/// <summary>A proxy whose outgoing requests are recorded.</summary>
	class LoopProxy : BaseServerProxy
	{
		public readonly System.Collections.Concurrent.BlockingCollection<IRequest> Outgoing = new System.Collections.Concurrent.BlockingCollection<IRequest>();
		/// <summary>
		/// Nothing goes onto a network; every outgoing request lands in Outgoing, so a test can
		/// inspect it or check that none left.
		/// </summary>
		protected override void EnqueueOutgoing(IRequest request, bool isLocal) => Outgoing.Add(request);
		/// <summary>
		/// Simulates a request arriving from the server.
		/// </summary>
		public void Inbound(IRequest request) => ReceiveInbound(request);
	}

	public class BusTests
	{
		[Fact]
		public void AHeldRequestIsReleasedWithoutTheAnswerWhenItsTimeoutPasses()
		{
			var processor = new SplittingProcessor { Timeout = TimeSpan.FromMilliseconds(200) };
			// Takes Prereq but never answers it, so only the timeout can release the answer.
			var silentWorker = new RecordingConsumer("Prereq");
			var client = new RecordingConsumer();
			processor.WorkerUid = silentWorker.UID;
			processor.RegisterConsumers(null, new IRequestConsumer[] { silentWorker, client });
			try
			{
				processor.Enqueue(new Request(client.UID, "Start", false, null, new[] { client.UID }, null, null));

				Assert.Equal("Prereq", silentWorker.Take().Type);
				IRequest answer = client.Take();
				Assert.Equal("StartResponse", answer.Type);
				// A timed-out release carries no PrereqResponse value.
				Assert.Null(answer.GetDataValue("PrereqResponse"));
			}
			finally
			{
				processor.ShutDown(1000);
			}
		}

		[Fact]
		public void RequestsWithoutRecipientsGoToConsumersOfTheirTypeThatHaveARequiredJobOpen()
		{
			var processor = new SplittingProcessor();
			var inJob = new RecordingConsumer("Note");
			var notInJob = new RecordingConsumer("Note");
			var otherType = new RecordingConsumer("Other");
			var job = Guid.NewGuid();
			processor.RegisterConsumers(null, new IRequestConsumer[] { inJob, notInJob, otherType });
			processor.Open(inJob, job);
			processor.Open(otherType, job);
			try
			{
				// The first Note requires the job; the second requires none.
				processor.Enqueue(new Request(Guid.Empty, "Note", false, null, null, new[] { job }, null));
				processor.Enqueue(new Request(Guid.Empty, "Note", false, null, null, null, null));

				Assert.Equal(new[] { job }, inJob.Take().JobsRequired);
				Assert.Null(inJob.Take().JobsRequired);
				Assert.Null(notInJob.Take().JobsRequired);
				// Waits 200 ms to confirm that the job-bound Note never reaches a consumer without
				// the job open.
				Assert.False(notInJob.Received.TryTake(out _, 200));
				// otherType has the job open but consumes another type, so neither Note reaches
				// it.
				Assert.Equal(0, otherType.Received.Count);
				Assert.Single(processor.GetJobConsumers(job).Cast<object>().Where(c => c == inJob));
			}
			finally
			{
				processor.ShutDown(1000);
			}
		}

		[Fact]
		public void ADedicatedThreadConsumerRunsRequestsInOrderOnOneThread()
		{
			var proxy = new LoopProxy();
			var consumer = new AnsweringConsumer(ThreadingModel.DedicatedThread, "Work", r => r.Data);
			proxy.RegisterConsumers(consumer);

			// The Data values are 0 to 19, and the consumer answers with Data, so Send on the last
			// request returns 19.
			var requests = Enumerable.Range(0, 20).Select(i => new Request(proxy.ClientUID, "Work", false, null, null, null, null) { Data = i }).ToArray();
			foreach (var request in requests.Take(19))
				proxy.Post(request, true);
			Assert.Equal(19, proxy.Send(requests[19], true));

			// By the time Send returns, the dedicated thread has run all 20 requests in posting
			// order.
			Assert.Equal(requests.Select(r => r.UID), consumer.Order);
			Assert.Single(consumer.ThreadIds.Distinct());
			// Locally handled requests never reach EnqueueOutgoing.
			Assert.Equal(0, proxy.Outgoing.Count);
			proxy.Shutdown(1000);
		}

		[Fact]
		public void AFailedRequestAnswersWithTheExceptionAndARemoteRequestsAnswerGoesBackOut()
		{
			var proxy = new LoopProxy();
			var failing = new AnsweringConsumer(ThreadingModel.MultipleSeparateBackgroundThreads, "Fail", r => throw new InvalidOperationException("boom"));
			proxy.RegisterConsumers(failing);

			object reply = proxy.Send(new Request(proxy.ClientUID, "Fail", false, null, null, null, null), true);
			// Send returns the consumer's exception as its result rather than rethrowing it.
			Assert.Equal("boom", Assert.IsType<InvalidOperationException>(reply).Message);

			// A request from the server is answered back to the server.
			var fromServer = new Request(Guid.NewGuid(), "Fail", false, null, new[] { Guid.NewGuid() }, null, null);
			proxy.Inbound(fromServer);
			Assert.True(proxy.Outgoing.TryTake(out var answer, 5000));
			Assert.Equal(fromServer.UID, answer.ResponseUID);
			Assert.IsType<InvalidOperationException>(answer.Data);
			proxy.Shutdown(1000);
		}

		[Fact]
		public void ASentRequestWaitsForTheAnswerCarryingItsResponseUid()
		{
			var proxy = new LoopProxy();
			var request = new Request(proxy.ClientUID, "Ask", true, null, new[] { proxy.ClientUID }, null, null);
			var helper = new AsyncResponseHelper();
			proxy.BeginSend(request, false, null, helper.ResponseHandler);

			Assert.Same(request, proxy.Outgoing.Take());
			// An unrelated inbound request must not complete the pending send.
			proxy.Inbound(new Request(proxy.ClientUID, "Other", false, null, null, null, null));
			Assert.False(helper.WaitForResult(100));

			// CreateResponse sets ResponseUID to the request's UID, which is what matches this
			// answer to the pending send.
			IRequest answer = request.CreateResponse("AskResponse");
			answer.Data = "done";
			proxy.Inbound(answer);
			Assert.True(helper.WaitForResult(5000));
			Assert.Equal("done", helper.Result);
		}
	}

	public class WorkRequestTests
	{
		/// <summary>
		/// The two overloads differ only in parameter type, so a bare null argument cannot choose
		/// between them.
		/// </summary>
		public static string Describe(string text) => "string:" + (text ?? "null");
		public static string Describe(Uri uri) => "uri:" + (uri == null ? "null" : uri.ToString());

		[Fact]
		public void ATypeArgumentStandsForANullOfThatTypeAndPicksTheOverload()
		{
			// Passing typeof(string) stands for a null string and selects the string overload;
			// typeof(Uri) selects the Uri one.
			Assert.Equal("string:null", new WorkRequest(typeof(WorkRequestTests), "Describe", null, null, typeof(string)).Invoke());
			Assert.Equal("uri:null", new WorkRequest(typeof(WorkRequestTests), "Describe", null, null, typeof(Uri)).Invoke());
			Assert.Equal("string:x", new WorkRequest(typeof(WorkRequestTests), "Describe", null, null, "x").Invoke());
		}

		[Fact]
		public void TheCalledMethodsExceptionIsThrownAsItIs()
		{
			// "text" has 4 characters, so Substring(10) throws ArgumentOutOfRangeException, which
			// Invoke must let out as that type.
			var request = new WorkRequest("text", "Substring", null, null, 10);
			Assert.Throws<ArgumentOutOfRangeException>(() => request.Invoke());
		}
	}
}
