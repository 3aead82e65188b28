using System;
using System.Collections.Concurrent;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.BidBuild.Common.Tests
{
	/// <summary>
	/// An IBidBuildServerProxy that knows its client UID and records the drop calls; every other
	/// member answers the default of its type.
	/// </summary>
	class FakeBidBuildServerProxy : RealProxy
	{
		public readonly Guid ClientUID;
		public readonly ConcurrentQueue<string> Drops = new ConcurrentQueue<string>();

		FakeBidBuildServerProxy(Guid clientUid) : base(typeof(IBidBuildServerProxy)) { ClientUID = clientUid; }

		public static IBidBuildServerProxy Create(Guid clientUid, out FakeBidBuildServerProxy fake)
		{
			fake = new FakeBidBuildServerProxy(clientUid);
			return (IBidBuildServerProxy)fake.GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			object result = null;
			if (call.MethodName == "get_ClientUID")
				result = ClientUID;
			else if (call.MethodName.StartsWith("DropDisconnectedConsumer"))
				Drops.Enqueue(call.MethodName + ":" + call.Args[0]);
			else
			{
				var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
				result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
			}

			return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
		}
	}

	/// <summary>
	/// An in-process client proxy wired to a server processor, the way the standalone proxy is:
	/// outgoing requests go into the processor, and the processor hands this proxy's requests back
	/// through its consumer side.
	/// </summary>
	class InProcessProxy : BaseServerProxy, IRequestConsumer
	{
		public BaseServerProcessor Processor;

		protected override void EnqueueOutgoing(IRequest request, bool isLocal) => Processor.Enqueue(request);

		Guid IRequestConsumer.UID => ClientUID;
		bool IRequestConsumer.IsConnected => true;
		string[] IRequestConsumer.GetTypesConsumed() => RequestTypesConsumed;
		void IRequestConsumer.Shutdown(int timeout) { }
		void IRequestConsumer.Enqueue(IRequest request) => ReceiveInbound(request);
		void IRequestConsumer.ReleaseWait(IRequest request) { }
		void IRequestConsumer.PulseQueue() { }
	}

	/// <summary>Answers its types by a function giving the response data; records what it got.</summary>
	class Answerer : BaseRequestConsumer
	{
		private readonly string[] mTypes;
		private readonly Func<IRequest, object> mAnswer;
		private readonly bool mReturnsRequest;
		public readonly BlockingCollection<IRequest> Received = new BlockingCollection<IRequest>();

		public Answerer(Func<IRequest, object> answer, bool returnsRequest, params string[] types) : base(ThreadingModel.DedicatedThread)
		{
			mTypes = types;
			mAnswer = answer;
			mReturnsRequest = returnsRequest;
		}

		public override string[] GetTypesConsumed() => mTypes;

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			Received.Add(request);
			response = null;
			result = mReturnsRequest ? request : null;
			if (mAnswer != null)
			{
				response = request.CreateResponse(request.Type.Replace("Request", "Response"));
				response.Data = mAnswer(request);
			}

			return true;
		}
	}
}
