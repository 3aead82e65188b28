using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;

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
}
