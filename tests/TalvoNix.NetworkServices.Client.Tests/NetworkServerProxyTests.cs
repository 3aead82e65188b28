using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Client;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.Client.Tests
{
	/// <summary>An IBidBuildServerProxy knowing only its client UID (for the server processor).</summary>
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

	/// <summary>
	/// The server end of one client connection: the client's requests go into the processor, and
	/// what the processor routes to the client goes back over the connection.
	/// </summary>
	class RemoteClient : IRequestConsumer
	{
		readonly ITransport mConnection;
		readonly BaseServerProcessor mProcessor;
		string[] mTypes = new string[0];

		public RemoteClient(ITransport connection, BaseServerProcessor processor)
		{
			mConnection = connection;
			mProcessor = processor;
			connection.OnReceiveData += (c, marker, uid) =>
			{
				IRequest request = RequestSerializer.Receive(c, marker, uid);
				if (request.Type == NetworkServerProxy.RegisterConsumersRequestType)
				{
					UID = request.RequestorUID;
					mTypes = (string[])request.Data;
					mProcessor.RegisterConsumers(request, new IRequestConsumer[] { this });
				}
				else
				{
					mProcessor.Enqueue(request);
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
			listener.OnConnectionCreated += (l, connection) => new RemoteClient(connection, processor);
			Assert.True(listener.Connect(true));

			var client = new NetworkServerProxy(new ConnectionString("Host=127.0.0.1;Port=" + port));
			try
			{
				// Answered even before any consumer is registered.
				var utilityRequest = new Request(client.ClientUID, "ServerUtilityWorkRequest", true, null, new[] { client.ClientUID }, null, null);
				utilityRequest.Data = new WorkRequest(typeof(BidBuildServerProxyUtility), "GetUtcDateWork", null, null);
				Assert.Equal(DateTime.UtcNow.Date, client.Send(utilityRequest, false));
				var recorder = new Recorder();
				client.RegisterConsumers(recorder);

				var lockRequest = new Request(client.ClientUID, "ServerUtilityWorkRequest", true, null, new[] { client.ClientUID }, null, null);
				var code = "net" + Guid.NewGuid().ToString("N");
				lockRequest.Data = new WorkRequest(typeof(BidBuildServerProxyUtility), "RequestJobLockWork", null, null,
					new JobLockInfo(code, Guid.NewGuid(), NetworkUserInfo.GetNetworkUserInfo(client), null));
				Assert.Null(client.Send(lockRequest, false));
				Assert.True(BidBuildServerProxyUtility.HasJobLockWork(new JobLockInfo(code, Guid.Empty, NetworkUserInfo.GetNetworkUserInfo(client), null)));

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

		[Fact]
		public void AConnectionStringNamesHostAndPort()
		{
			var connection = new ConnectionString("port=8004; HOST=server1");
			Assert.Equal("server1", connection.Host);
			Assert.Equal(8004, connection.Port);
			Assert.Equal("Host=server1;Port=8004", connection.ToString());
			Assert.Throws<ArgumentException>(() => new ConnectionString("Host=server1"));
		}
	}
}
