using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// The client side of the request bus. Outgoing requests go to EnqueueOutgoing (the transport
	/// of the derived proxy); what comes in goes to ReceiveInbound, which answers waiting senders
	/// and hands requests to the local consumers registered for them. The answers of local
	/// consumers to requests from the server go back out.
	/// </summary>
	public abstract class BaseServerProxy : IServerProxy, IRequestConsumerHost
	{
		/// <summary>
		/// A sender waiting for the answer to one request.
		/// </summary>
		private class PendingResponse
		{
			public IRequest Request;
			public object Context;
			public AsyncResponseEventHandler Handler;
			public ManualResetEvent DoneEvent;
			public object Result;
		}

		private Guid mClientUID = Guid.NewGuid();
		private volatile bool mIsShutDown;
		private readonly object mLockObject = new object();
		private readonly List<IRequestConsumer> mConsumers = new List<IRequestConsumer>();
		private readonly Dictionary<Guid, PendingResponse> mPendingResponses = new Dictionary<Guid, PendingResponse>();
		private readonly Dictionary<Guid, bool> mLocalRequestUids = new Dictionary<Guid, bool>();

		protected BaseServerProxy()
		{
		}

		public Guid ClientUID
		{
			get { return mClientUID; }
			protected set { mClientUID = value; }
		}

		public bool IsShutDown
		{
			get { return mIsShutDown; }
		}

		/// <summary>
		/// Every request type the registered consumers take.
		/// </summary>
		protected string[] RequestTypesConsumed
		{
			get
			{
				List<string> types = new List<string>();
				lock (mLockObject)
				{
					foreach (IRequestConsumer consumer in mConsumers)
					{
						foreach (string type in consumer.GetTypesConsumed() ?? new string[0])
						{
							if (!types.Contains(type))
							{
								types.Add(type);
							}
						}
					}
				}

				return types.ToArray();
			}
		}

		/// <summary>
		/// Sends a request on to the server.
		/// </summary>
		protected abstract void EnqueueOutgoing(IRequest request, bool isLocal);

		public virtual void RegisterConsumers(params IRequestConsumer[] consumers)
		{
			lock (mLockObject)
			{
				foreach (IRequestConsumer consumer in consumers)
				{
					if (consumer != null && !mConsumers.Contains(consumer))
					{
						mConsumers.Add(consumer);
						if (consumer is BaseRequestConsumer)
						{
							((BaseRequestConsumer)consumer).Host = this;
						}
					}
				}
			}
		}

		/// <summary>
		/// The registered consumers that take the request type, or null when none do.
		/// </summary>
		protected ArrayList GetConsumers(string type)
		{
			ArrayList consumers = new ArrayList();
			lock (mLockObject)
			{
				foreach (IRequestConsumer consumer in mConsumers)
				{
					if (Array.IndexOf(consumer.GetTypesConsumed() ?? new string[0], type) > -1)
					{
						consumers.Add(consumer);
					}
				}
			}

			return (consumers.Count == 0) ? null : consumers;
		}

		/// <summary>
		/// Shuts down the local consumers and wakes every sender still waiting (they get null).
		/// </summary>
		public virtual void Shutdown(int timeout)
		{
			mIsShutDown = true;

			IRequestConsumer[] consumers;
			PendingResponse[] pending;
			lock (mLockObject)
			{
				consumers = mConsumers.ToArray();
				mConsumers.Clear();
				pending = new PendingResponse[mPendingResponses.Count];
				mPendingResponses.Values.CopyTo(pending, 0);
				mPendingResponses.Clear();
			}

			foreach (IRequestConsumer consumer in consumers)
			{
				try
				{
					consumer.Shutdown(timeout);
				}
				catch (Exception ex)
				{
					Utils.Log(false, ex.ToString());
				}
			}

			foreach (PendingResponse response in pending)
			{
				Complete(response, null);
			}
		}

		#region Sending
		public object Send(IRequest request, bool isLocal)
		{
			PendingResponse pending = new PendingResponse();
			pending.Request = request;
			pending.DoneEvent = new ManualResetEvent(false);

			Dispatch(request, isLocal, pending);
			pending.DoneEvent.WaitOne();

			return pending.Result;
		}

		public void Post(IRequest request, bool isLocal)
		{
			Dispatch(request, isLocal, null);
		}

		public void BeginSend(IRequest request, bool isLocal = false, object context = null, AsyncResponseEventHandler handler = null)
		{
			PendingResponse pending = null;
			if (handler != null)
			{
				pending = new PendingResponse();
				pending.Request = request;
				pending.Context = context;
				pending.Handler = handler;
			}

			Dispatch(request, isLocal, pending);
		}

		private void Dispatch(IRequest request, bool isLocal, PendingResponse pending)
		{
			if (mIsShutDown)
			{
				Complete(pending, null);
				return;
			}

			if (pending != null)
			{
				lock (mLockObject)
				{
					mPendingResponses[request.ResponseUID] = pending;
				}
			}

			if (isLocal)
			{
				lock (mLockObject)
				{
					mLocalRequestUids[request.UID] = true;
				}

				if (!EnqueueToLocalConsumers(request))
				{
					// Nobody here takes it, so nobody will answer.
					lock (mLockObject)
					{
						mLocalRequestUids.Remove(request.UID);
					}

					CompleteResponse(request.ResponseUID, null);
				}
			}
			else
			{
				try
				{
					EnqueueOutgoing(request, isLocal);
				}
				catch
				{
					lock (mLockObject)
					{
						mPendingResponses.Remove(request.ResponseUID);
					}

					throw;
				}
			}
		}
		#endregion

		#region Receiving
		/// <summary>
		/// Takes a request that came in for this client: answers the sender waiting for it and
		/// hands it to the local consumers it is for.
		/// </summary>
		protected void ReceiveInbound(IRequest request)
		{
			if (Utils.IsRequestLoggingEnabled)
			{
				Utils.Log(true, "ReceiveInbound {0}", request);
			}

			if (!EnqueueToLocalConsumers(request))
			{
				// An answer nobody here processes goes straight to its waiting sender.
				if (request.UID != request.ResponseUID)
				{
					CompleteResponse(request.ResponseUID, request.Data);
				}
			}
		}

		/// <summary>
		/// Hands the request to the local consumers named in its recipients, or, when it names
		/// none of them, to those that take its type. False when no consumer got it.
		/// </summary>
		private bool EnqueueToLocalConsumers(IRequest request)
		{
			List<IRequestConsumer> targets = new List<IRequestConsumer>();
			lock (mLockObject)
			{
				if (request.RecipientUIDs != null)
				{
					foreach (IRequestConsumer consumer in mConsumers)
					{
						if (Array.IndexOf(request.RecipientUIDs, consumer.UID) > -1)
						{
							targets.Add(consumer);
						}
					}
				}

				if (targets.Count == 0)
				{
					foreach (IRequestConsumer consumer in mConsumers)
					{
						if (Array.IndexOf(consumer.GetTypesConsumed() ?? new string[0], request.Type) > -1)
						{
							targets.Add(consumer);
						}
					}
				}
			}

			foreach (IRequestConsumer consumer in targets)
			{
				consumer.Enqueue(request);
			}

			return targets.Count > 0;
		}

		/// <summary>
		/// A local consumer finished a request: its result answers the sender waiting for the
		/// request, and the response to a request from the server goes back out.
		/// </summary>
		void IRequestConsumerHost.ReturnResponse(IRequestConsumer consumer, IRequest request, IRequest response, object result)
		{
			bool isLocal;
			lock (mLockObject)
			{
				isLocal = mLocalRequestUids.Remove(request.UID);
			}

			CompleteResponse(request.ResponseUID, result);

			if (response != null && !isLocal && !mIsShutDown)
			{
				EnqueueOutgoing(response, false);
			}
		}

		private void CompleteResponse(Guid responseUid, object result)
		{
			PendingResponse pending;
			lock (mLockObject)
			{
				if (mPendingResponses.TryGetValue(responseUid, out pending))
				{
					mPendingResponses.Remove(responseUid);
				}
			}

			Complete(pending, result);
		}

		private static void Complete(PendingResponse pending, object result)
		{
			if (pending == null)
			{
				return;
			}

			pending.Result = result;

			if (pending.DoneEvent != null)
			{
				pending.DoneEvent.Set();
			}

			if (pending.Handler != null)
			{
				try
				{
					pending.Handler(pending.Request, result, pending.Context);
				}
				catch (Exception ex)
				{
					Utils.Log(false, ex.ToString());
				}
			}
		}
		#endregion
	}
}
