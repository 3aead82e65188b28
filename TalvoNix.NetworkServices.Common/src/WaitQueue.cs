using System;
using System.Collections;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// A thread-safe FIFO queue whose readers can wait for an item. Dispose wakes every waiting
	/// reader, which then gets null.
	/// </summary>
	public class WaitQueue : IDisposable
	{
		private readonly Queue mQueue = new Queue();
		private bool mIsDisposed;

		public int Count
		{
			get { lock (mQueue) return mQueue.Count; }
		}

		public bool IsDisposed
		{
			get { lock (mQueue) return mIsDisposed; }
		}

		public void Enqueue(object item)
		{
			lock (mQueue)
			{
				if (mIsDisposed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}

				mQueue.Enqueue(item);
				Monitor.PulseAll(mQueue);
			}
		}

		/// <summary>
		/// Removes and returns the first item, or null when the queue is empty.
		/// </summary>
		public object Dequeue()
		{
			lock (mQueue)
			{
				return (mQueue.Count > 0) ? mQueue.Dequeue() : null;
			}
		}

		/// <summary>
		/// Returns the first item without removing it, or null when the queue is empty.
		/// </summary>
		public object Peek()
		{
			lock (mQueue)
			{
				return (mQueue.Count > 0) ? mQueue.Peek() : null;
			}
		}

		/// <summary>
		/// Waits until an item is queued and returns it without removing it; null once disposed.
		/// </summary>
		public object WaitPeek()
		{
			return WaitPeek(Timeout.Infinite);
		}

		/// <summary>
		/// As WaitPeek, but gives up after timeoutMilliseconds (and after a Pulse) with null.
		/// </summary>
		public object WaitPeek(int timeoutMilliseconds)
		{
			lock (mQueue)
			{
				if (!mIsDisposed && mQueue.Count == 0)
				{
					Monitor.Wait(mQueue, timeoutMilliseconds);
				}

				return (!mIsDisposed && mQueue.Count > 0) ? mQueue.Peek() : null;
			}
		}

		/// <summary>
		/// Wakes the waiting readers without queueing anything.
		/// </summary>
		public void Pulse()
		{
			lock (mQueue)
			{
				Monitor.PulseAll(mQueue);
			}
		}

		public void Clear()
		{
			lock (mQueue)
			{
				mQueue.Clear();
			}
		}

		public void Dispose()
		{
			lock (mQueue)
			{
				mIsDisposed = true;
				mQueue.Clear();
				Monitor.PulseAll(mQueue);
			}
		}
	}
}
