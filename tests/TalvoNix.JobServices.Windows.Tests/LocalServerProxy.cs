using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Proxies;
using TalvoNix.NetworkServices.BidBuild.Client;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices.Windows.Tests
{
	/// <summary>
	/// The standalone server proxy (029) without its constructor, which needs SQL Server
	/// (DatabaseServer.Initialize): the request bus is a BaseServerProxy (030) whose requests, local or
	/// for the server, go to its local consumers (the business object request processor); the other members
	/// run StandaloneBidBuildServerProxy's own code on an instance whose constructor did not run.
	/// </summary>
	internal class LocalServerProxy : RealProxy
	{
		private class LocalOnly : BaseServerProxy
		{
			public LocalOnly() { ClientUID = Guid.NewGuid(); }
			// The server hands a job's requests to the clients in that job; here that is this one.
			// Requests for the server itself (SaveJobRequest: its StoredJobStateManager writes to
			// SQL Server) are noted and refused.
			protected override void EnqueueOutgoing(IRequest request, bool isLocal)
			{
				if (Array.IndexOf(BusinessObjectRequestProcessor.Instance.GetTypesConsumed(), request.Type) >= 0)
				{
					ReceiveInbound(request);
					return;
				}
				ServerRequests.Add(request);
				throw new NotSupportedException("The server's part needs SQL Server: " + request.Type);
			}
		}

		/// <summary>The requests sent for the server's own processing.</summary>
		public static readonly System.Collections.Generic.List<IRequest> ServerRequests = new System.Collections.Generic.List<IRequest>();

		private readonly LocalOnly mInner = new LocalOnly();

		private readonly object mStandalone = FormatterServices.GetUninitializedObject(typeof(StandaloneBidBuildServerProxy));

		private LocalServerProxy() : base(typeof(IBidBuildServerProxy))
		{
			// The field initializer that the skipped constructor would have run.
			typeof(StandaloneBidBuildServerProxy).GetField("mIsLoggingByKey", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(mStandalone, new System.Collections.Specialized.ListDictionary());
		}

		public static IBidBuildServerProxy Create() { return (IBidBuildServerProxy)new LocalServerProxy().GetTransparentProxy(); }

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			MethodBase method = call.MethodBase;
			object target = method.DeclaringType.IsAssignableFrom(typeof(LocalOnly)) ? mInner : mStandalone;
			try
			{
				return new ReturnMessage(method.Invoke(target, call.Args), null, 0, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException e)
			{
				return new ReturnMessage(e.InnerException, call);
			}
		}
	}
}
