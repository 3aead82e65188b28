/*
 * Runs one end-to-end exchange over loopback TCP between a server and a client. On the server
 * side, a listening TCPSocketConnection wraps each accepted connection in a RemoteClient that
 * feeds a BidBuildServerProcessor. On the client side, a NetworkServerProxy connects to that
 * listener. The test first sends a work request and expects today's UTC date back, then enqueues a
 * notification on the processor and waits for the client's Recorder to get it. Cleanup shuts down
 * the client, then the listener, then the processor.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Client;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.Client.Tests
{
	/// <summary>
	/// Queues every request it is given and answers nothing; it claims only the notification type
	/// the test enqueues.
	/// </summary>
	class Recorder : BaseRequestConsumer
	{
		public readonly BlockingCollection<IRequest> Received = new BlockingCollection<IRequest>();
		public Recorder() : base(ThreadingModel.DedicatedThread) { }
		public override string[] GetTypesConsumed() => new[] { "LogOptionsChangedNotification" };

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			Received.Add(request);
			response = null;
			result = null;
			return true;
		}
	}

	public class NetworkServerProxyTests
	{
		/// <summary>
		/// Binds to port 0 so the OS picks a free loopback port, reads the assigned number, and
		/// releases the port before returning it.
		/// </summary>
		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void RequestsOverTcpReachTheServerProcessorAndTheirAnswersComeBack()
		{
			int port = FreePort();
			var serverProxy = ServerSideProxy.Create();
			var processor = new BidBuildServerProcessor(serverProxy, Guid.NewGuid(), true, null);
			BidBuildServerProxyUtility.Initialize(serverProxy);
			processor.RegisterConsumers(null, new IRequestConsumer[] { BidBuildServerProxyUtility.Instance });

			var listener = new TCPSocketConnection(TransportConnectionType.Listening, null, port, null);
			// The RemoteClient is not stored anywhere; the connection's receive handler captures
			// it, which is how it stays reachable.
			listener.OnConnectionCreated += (l, connection) => new RemoteClient(connection, processor);
			Assert.True(listener.Connect(true));

			var client = new NetworkServerProxy(new ConnectionString("Host=127.0.0.1;Port=" + port));
			try
			{
				var recorder = new Recorder();
				client.RegisterConsumers(recorder);
				var utilityRequest = new Request(client.ClientUID, "ServerUtilityWorkRequest", true, null, new[] { client.ClientUID }, null, null);
				utilityRequest.Data = new WorkRequest(typeof(BidBuildServerProxyUtility), "GetUtcDateWork", null, null);
				// Send blocks for the answer, and only the date part is compared against the
				// expected value.
				Assert.Equal(DateTime.UtcNow.Date, client.Send(utilityRequest, false));

				// A request the server sends out by type reaches the client's consumer.
				processor.Enqueue(new Request(Guid.Empty, "LogOptionsChangedNotification", false, null, null, null, null));
				Assert.True(recorder.Received.TryTake(out var notification, 5000));
				Assert.Equal("LogOptionsChangedNotification", notification.Type);
			}
			finally
			{
				client.Shutdown(1000);
				listener.Disconnect();
				processor.ShutDown(1000);
			}
		}
	}
}
