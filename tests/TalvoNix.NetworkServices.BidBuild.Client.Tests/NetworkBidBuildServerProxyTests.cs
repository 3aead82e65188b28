/*
 * Runs a real server and two network clients over loopback. A BidBuildServerProcessor, with the
 * proxy utility as its consumer, sits behind a listening TCP connection that wraps each accepted
 * connection in a RemoteClient. Two NetworkBidBuildServerProxy clients then ask for the same job
 * lock, and only the first is granted it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using TalvoNix.NetworkServices.BidBuild.Client;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Client;
using TalvoNix.NetworkServices.Client.Tests;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.BidBuild.Client.Tests
{
	public class NetworkBidBuildServerProxyTests
	{
		[Fact]
		public void TwoClientsOnLoopbackShareTheServersJobLocks()
		{
			// Binding port 0 picks a free port, which is released for the server's listener.
			var portFinder = new TcpListener(IPAddress.Loopback, 0);
			portFinder.Start();
			int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
			portFinder.Stop();

			var serverProxy = ServerSideProxy.Create();
			var processor = new BidBuildServerProcessor(serverProxy, Guid.NewGuid(), true, null);
			// The utility is set up with the server proxy before it is registered as the
			// processor's consumer.
			BidBuildServerProxyUtility.Initialize(serverProxy);
			processor.RegisterConsumers(null, new IRequestConsumer[] { BidBuildServerProxyUtility.Instance });
			var listener = new TCPSocketConnection(TransportConnectionType.Listening, null, port, null);
			// Each accepted connection becomes a RemoteClient that feeds the processor.
			listener.OnConnectionCreated += (l, connection) => new RemoteClient(connection, processor);
			Assert.True(listener.Connect(true));

			var connectionString = new ConnectionString("127.0.0.1", port);
			var anna = new NetworkBidBuildServerProxy(connectionString, null, "HDLibrary");
			var ben = new NetworkBidBuildServerProxy(connectionString, null, "HDLibrary");
			try
			{
				anna.RegisterConsumers();
				ben.RegisterConsumers();
				// A fresh code, so locks held in the shared utility by other tests do not decide
				// the result.
				var code = "J" + Guid.NewGuid().ToString("N");

				Assert.True(anna.RequestJobLock(code, Guid.NewGuid(), null, false));
				Assert.False(ben.RequestJobLock(code, Guid.NewGuid(), null, false));
			}
			finally
			{
				// The clients shut down first, then the listener, then the processor.
				anna.Shutdown(1000);
				ben.Shutdown(1000);
				listener.Disconnect();
				processor.ShutDown(1000);
			}
		}
	}
}
