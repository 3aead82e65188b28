/*
 * Shared fixtures for the Common tests. They are a free-port helper, request data with its own
 * binary form, and two consumers. RecordingConsumer only queues what the bus gives it, so a test
 * can wait on it with a timeout. AnsweringConsumer runs under a chosen threading model, records
 * the thread and order of each request, and answers with a response whose type is its own type
 * plus Response.
 */
using Xunit;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.Common.Tests
{
	static class Ports
	{
		public static int Free()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}

	/// <summary>Request data that travels through its own Serialize and (Stream) constructor.</summary>
	class PointData : IRequestData
	{
		public int X { get; }
		public string Name { get; }

		public PointData(int x, string name) { X = x; Name = name; }

		/// <summary>
		/// Reads the fields in the order Serialize writes them, an Int32 then a length-prefixed
		/// string; both sides must change together.
		/// </summary>
		protected PointData(Stream stream)
		{
			var reader = new BinaryReader(stream);
			X = reader.ReadInt32();
			Name = reader.ReadString();
		}

		void IRequestData.Serialize(Stream stream)
		{
			var writer = new BinaryWriter(stream);
			writer.Write(X);
			// BinaryWriter.Write(string) throws on null, so Name must be non-null to serialize.
			writer.Write(Name);
			// Flushes instead of disposing, since disposing a BinaryWriter closes the caller's
			// stream.
			writer.Flush();
		}
	}

	/// <summary>A consumer that only records what it is given.</summary>
	class RecordingConsumer : IRequestConsumer
	{
		public readonly BlockingCollection<IRequest> Received = new BlockingCollection<IRequest>();
		private readonly string[] mTypes;

		/// <summary>
		/// With no arguments it consumes no types and only gets requests addressed to its UID.
		/// </summary>
		public RecordingConsumer(params string[] types) { mTypes = types; }

		public Guid UID { get; } = Guid.NewGuid();
		public bool IsConnected => true;
		public string[] GetTypesConsumed() => mTypes;
		public void Shutdown(int timeout) { }
		public void Enqueue(IRequest request) => Received.Add(request);
		public void ReleaseWait(IRequest request) { }
		public void PulseQueue() { }

		public IRequest Take()
		{
			// Waits up to 5 seconds, then fails the test with a message.
			Assert.True(Received.TryTake(out var request, 5000), "nothing received");
			return request;
		}
	}

	/// <summary>A consumer answering its type with a fixed value, or by throwing.</summary>
	class AnsweringConsumer : BaseRequestConsumer
	{
		private readonly string mType;
		private readonly Func<IRequest, object> mAnswer;
		public readonly ConcurrentQueue<int> ThreadIds = new ConcurrentQueue<int>();
		public readonly ConcurrentQueue<Guid> Order = new ConcurrentQueue<Guid>();

		public AnsweringConsumer(ThreadingModel model, string type, Func<IRequest, object> answer) : base(model)
		{
			mType = type;
			mAnswer = answer;
		}

		public override string[] GetTypesConsumed() => new[] { mType };

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			// Recorded before the answer runs, so a throwing answer still leaves its thread and
			// order.
			ThreadIds.Enqueue(System.Threading.Thread.CurrentThread.ManagedThreadId);
			Order.Enqueue(request.UID);
			// An exception from mAnswer leaves ProcessRequest; the bus tests expect it to come
			// back as the answer.
			result = mAnswer(request);
			response = request.CreateResponse(mType + "Response");
			response.Data = result;
			return true;
		}
	}
}
