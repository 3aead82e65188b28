using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using TalvoNix.NetworkServices.BidBuild.Client;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Client;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.BidBuild.Client.Tests
{
	/// <summary>The server's own IBidBuildServerProxy: a client UID, and no users to drop.</summary>
	class ServerSideProxy : RealProxy
	{
		readonly Guid mClientUid = Guid.NewGuid();
		ServerSideProxy() : base(typeof(IBidBuildServerProxy)) { }
		public static IBidBuildServerProxy Create() => (IBidBuildServerProxy)new ServerSideProxy().GetTransparentProxy();

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			return new ReturnMessage(call.MethodName == "get_ClientUID" ? (object)mClientUid : null, null, 0, call.LogicalCallContext, call);
		}
	}

	/// <summary>The server end of one client connection, feeding the server processor.</summary>
	class RemoteClient : IRequestConsumer
	{
		readonly ITransport mConnection;
		string[] mTypes = new string[0];

		public RemoteClient(ITransport connection, BaseServerProcessor processor)
		{
			mConnection = connection;
			connection.OnReceiveData += (c, marker, uid) =>
			{
				IRequest request = RequestSerializer.Receive(c, marker, uid);
				if (request.Type == NetworkServerProxy.RegisterConsumersRequestType)
				{
					UID = request.RequestorUID;
					mTypes = (string[])request.Data;
					processor.RegisterConsumers(request, new IRequestConsumer[] { this });
				}
				else
				{
					processor.Enqueue(request);
				}
			};
		}

		public Guid UID { get; private set; }
		public bool IsConnected => mConnection.Connected;
		public string[] GetTypesConsumed() => mTypes;
		public void Shutdown(int timeout) { }
		public void Enqueue(IRequest request) => RequestSerializer.Send(mConnection, request);
		public void ReleaseWait(IRequest request) { }
		public void PulseQueue() { }
	}

	public class NetworkBidBuildServerProxyTests
	{
		[Fact]
		public void TwoClientsOnLoopbackShareTheServersJobLocks()
		{
			var portFinder = new TcpListener(IPAddress.Loopback, 0);
			portFinder.Start();
			int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
			portFinder.Stop();

			var serverProxy = ServerSideProxy.Create();
			var processor = new BidBuildServerProcessor(serverProxy, Guid.NewGuid(), true, null);
			BidBuildServerProxyUtility.Initialize(serverProxy);
			processor.RegisterConsumers(null, new IRequestConsumer[] { BidBuildServerProxyUtility.Instance });
			var listener = new TCPSocketConnection(TransportConnectionType.Listening, null, port, null);
			listener.OnConnectionCreated += (l, connection) => new RemoteClient(connection, processor);
			Assert.True(listener.Connect(true));

			var connectionString = new ConnectionString("127.0.0.1", port);
			var anna = new NetworkBidBuildServerProxy(connectionString, null, "HDLibrary");
			var ben = new NetworkBidBuildServerProxy(connectionString, null, "HDLibrary");
			try
			{
				anna.RegisterConsumers();
				ben.RegisterConsumers();
				var code = "J" + Guid.NewGuid().ToString("N");

				Assert.Equal(DateTime.UtcNow.Date, anna.GetUtcDate());
				Assert.True(anna.RequestJobLock(code, Guid.NewGuid(), null, false));
				Assert.True(anna.HasJobLock(code));
				Assert.False(ben.HasJobLock(code));
				Assert.NotNull(ben.IsJobLocked(code));
				Assert.False(ben.RequestJobLock(code, Guid.NewGuid(), null, false));

				anna.UnlockJob(code);
				Assert.Null(ben.IsJobLocked(code));
				Assert.True(ben.RequestJobLock(code, Guid.NewGuid(), null, false));
			}
			finally
			{
				anna.Shutdown(1000);
				ben.Shutdown(1000);
				listener.Disconnect();
				processor.ShutDown(1000);
			}
		}
	}
}
