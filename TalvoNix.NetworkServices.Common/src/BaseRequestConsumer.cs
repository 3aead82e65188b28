using System;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// A request consumer that queues the requests given to it and runs ProcessRequest for each
	/// on the threading model asked for. What ProcessRequest returns is handed to the proxy or
	/// server processor the consumer is registered with, which sends the response on.
	/// </summary>
	public abstract class BaseRequestConsumer : IRequestConsumer, IRequestCount
	{
		private readonly Guid mUID = Guid.NewGuid();
		private readonly ThreadingModel mThreadingModel;
		private readonly WaitQueue mQueue = new WaitQueue();
		private readonly object mLockObject = new object();
		private Thread mDedicatedThread;
		private int mActiveCount;
		private volatile bool mIsShutDown;

		[NonSerialized]
		private IRequestConsumerHost mHost;

		protected BaseRequestConsumer(ThreadingModel threadingModel)
		{
			mThreadingModel = threadingModel;
		}

		#region Members for derived classes
		/// <summary>
		/// The request types this consumer is given.
		/// </summary>
		public abstract string[] GetTypesConsumed();

		/// <summary>
		/// Handles one request. Returns false when the response will be sent later instead.
		/// </summary>
		protected abstract bool ProcessRequest(IRequest request, out IRequest response, out object result);

		protected virtual string DedicatedThreadName
		{
			get { return GetType().Name; }
		}

		protected virtual void OnDedicatedThreadCreated(Thread thread)
		{
		}

		/// <summary>
		/// When true, a request leaves the queue before it is processed, otherwise after.
		/// </summary>
		protected virtual bool DequeueBeforeProcessRequest
		{
			get { return false; }
		}

		/// <summary>
		/// True on the consumer's own thread (DedicatedThread model).
		/// </summary>
		protected bool IsDedicatedReceiveThread
		{
			get { return (mDedicatedThread != null) && (Thread.CurrentThread == mDedicatedThread); }
		}

		public ThreadingModel ThreadingModel
		{
			get { return mThreadingModel; }
		}
		#endregion

		#region IRequestConsumer
		public Guid UID
		{
			get { return mUID; }
		}

		public virtual bool IsConnected
		{
			get { return !mIsShutDown; }
		}

		/// <summary>
		/// Requests queued or being processed.
		/// </summary>
		public int RequestCount
		{
			get { return mQueue.Count + mActiveCount; }
		}

		internal IRequestConsumerHost Host
		{
			get { return mHost; }
			set { mHost = value; }
		}

		public void Enqueue(IRequest request)
		{
			if (mIsShutDown)
			{
				return;
			}

			if (request.IsInstantResponse)
			{
				Interlocked.Increment(ref mActiveCount);
				ThreadPool.QueueUserWorkItem(state => RunRequest((IRequest)state, false), request);
				return;
			}

			switch (mThreadingModel)
			{
				case ThreadingModel.DedicatedThread:
					lock (mLockObject)
					{
						if (mDedicatedThread == null)
						{
							mDedicatedThread = ThreadHelper.CreateThread(DedicatedThreadProc, DedicatedThreadName);
							OnDedicatedThreadCreated(mDedicatedThread);
							mDedicatedThread.Start();
						}
					}

					mQueue.Enqueue(request);
					break;

				case ThreadingModel.MultipleThreads:
					Interlocked.Increment(ref mActiveCount);
					ThreadPool.QueueUserWorkItem(state => RunRequest((IRequest)state, false), request);
					break;

				case ThreadingModel.MultipleSeparateBackgroundThreads:
					Interlocked.Increment(ref mActiveCount);
					Thread thread = ThreadHelper.CreateThread(state => RunRequest((IRequest)state, false), DedicatedThreadName);
					thread.Start(request);
					break;
			}
		}

		/// <summary>
		/// Wakes the consumer's thread so it looks at its queue again.
		/// </summary>
		public virtual void ReleaseWait(IRequest request)
		{
			PulseQueue();
		}

		public void PulseQueue()
		{
			mQueue.Pulse();
		}

		/// <summary>
		/// Stops taking requests, drops the queued ones and waits up to timeout milliseconds for
		/// the consumer's thread to end.
		/// </summary>
		public virtual void Shutdown(int timeout)
		{
			mIsShutDown = true;
			mQueue.Dispose();

			Thread thread = mDedicatedThread;
			if ((thread != null) && (thread != Thread.CurrentThread))
			{
				thread.Join(Math.Max(timeout, 0));
			}
		}
		#endregion

		private void DedicatedThreadProc()
		{
			while (!mIsShutDown)
			{
				IRequest request = mQueue.WaitPeek() as IRequest;
				if (request == null)
				{
					continue;
				}

				Interlocked.Increment(ref mActiveCount);
				if (DequeueBeforeProcessRequest)
				{
					mQueue.Dequeue();
				}

				RunRequest(request, !DequeueBeforeProcessRequest);
			}
		}

		private void RunRequest(IRequest request, bool dequeueAfter)
		{
			IRequest response = null;
			object result = null;
			bool isComplete = true;

			try
			{
				if (Utils.IsRequestLoggingEnabled)
				{
					Utils.Log(true, "{0} processing {1}", GetType().Name, request);
				}

				isComplete = ProcessRequest(request, out response, out result);
			}
			catch (Exception ex)
			{
				Utils.Log(false, "{0} failed to process {1}: {2}", GetType().Name, request.Type, ex);

				// The failure goes back to the requestor as the answer.
				result = ex;
				response = request.CreateResponse(request.Type + "Response");
				response.Data = ex;
			}
			finally
			{
				if (dequeueAfter)
				{
					mQueue.Dequeue();
				}

				Interlocked.Decrement(ref mActiveCount);
			}

			IRequestConsumerHost host = mHost;
			if (isComplete && (host != null))
			{
				try
				{
					host.ReturnResponse(this, request, response, result);
				}
				catch (Exception ex)
				{
					Utils.Log(false, ex.ToString());
				}
			}
		}
	}
}
