using System;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Called once the answer to a request sent with BeginSend is in: the request sent, the
	/// result (the answer's data, or the local consumer's result) and the caller's context.
	/// </summary>
	public delegate void AsyncResponseEventHandler(IRequest request, object result, object context);

	/// <summary>
	/// A client's access to the request bus: requests go to the server (or, when isLocal, to the
	/// consumers registered in this process) and their answers come back.
	/// </summary>
	public interface IServerProxy
	{
		Guid ClientUID { get; }
		bool IsShutDown { get; }

		/// <summary>
		/// Sends the request and waits for its answer; returns the answer's result.
		/// </summary>
		object Send(IRequest request, bool isLocal);

		/// <summary>
		/// Sends the request without waiting for any answer.
		/// </summary>
		void Post(IRequest request, bool isLocal);

		/// <summary>
		/// Sends the request; the handler, when given, is called with the answer.
		/// </summary>
		void BeginSend(IRequest request, bool isLocal = false, object context = null, AsyncResponseEventHandler handler = null);

		void RegisterConsumers(params IRequestConsumer[] consumers);
		void Shutdown(int timeout);
	}

	/// <summary>
	/// Turns a BeginSend into a wait that can be done in slices (for example to keep a window
	/// painting while waiting).
	/// </summary>
	public class AsyncResponseHelper
	{
		private readonly ManualResetEvent mDoneEvent = new ManualResetEvent(false);
		private object mResult;

		public AsyncResponseEventHandler ResponseHandler
		{
			get { return HandleResponse; }
		}

		public object Result
		{
			get { return mResult; }
		}

		/// <summary>
		/// Waits up to timeoutMilliseconds; true once the answer is in.
		/// </summary>
		public bool WaitForResult(int timeoutMilliseconds)
		{
			return mDoneEvent.WaitOne(timeoutMilliseconds);
		}

		private void HandleResponse(IRequest request, object result, object context)
		{
			mResult = result;
			mDoneEvent.Set();
		}
	}
}
