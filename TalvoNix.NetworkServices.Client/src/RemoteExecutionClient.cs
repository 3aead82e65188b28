using System;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.Client
{
	/// <summary>
	/// Runs static methods in another process through the request bus: ExecuteMethodRemotely sends
	/// a RemoteExecutionRequest and waits for its answer; as a consumer, it runs the
	/// RemoteExecutionRequests that reach this process and answers them.
	/// </summary>
	public class RemoteExecutionClient : BaseRequestConsumer
	{
		public const string RequestType = "RemoteExecutionRequest";
		public const string ResponseType = "RemoteExecutionResponse";

		private readonly IServerProxy mServerProxy;

		public RemoteExecutionClient(IServerProxy serverProxy) : base(ThreadingModel.MultipleThreads)
		{
			mServerProxy = serverProxy;
		}

		public override string[] GetTypesConsumed()
		{
			return new string[] { RequestType };
		}

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			result = ((WorkRequest)request.Data).Invoke();
			response = request.CreateResponse(ResponseType);
			response.Data = result;
			return true;
		}

		/// <summary>
		/// Runs targetType.staticMethodName(serializableParameters) where the request is consumed
		/// and returns its result. A failure there comes back as the Exception object. Waits at
		/// most timeoutMilliseconds (no limit when 0 or less).
		/// </summary>
		public object ExecuteMethodRemotely(int timeoutMilliseconds, Type targetType, string staticMethodName, params object[] serializableParameters)
		{
			Request request = new Request(mServerProxy.ClientUID, RequestType, false, null, new Guid[] { mServerProxy.ClientUID }, null, null);
			request.Data = new WorkRequest(targetType, staticMethodName, null, null, serializableParameters);

			AsyncResponseHelper helper = new AsyncResponseHelper();
			mServerProxy.BeginSend(request, false, null, helper.ResponseHandler);

			if (!helper.WaitForResult(timeoutMilliseconds > 0 ? timeoutMilliseconds : System.Threading.Timeout.Infinite))
			{
				throw new TimeoutException(string.Format("{0}.{1} did not answer within {2} ms.", targetType.FullName, staticMethodName, timeoutMilliseconds));
			}

			return helper.Result;
		}
	}
}
