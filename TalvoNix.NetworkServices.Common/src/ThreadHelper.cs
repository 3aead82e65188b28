using System;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Creates the threads of the request bus and announces each one, so the application can set
	/// it up (for example give it the user's culture) before it starts.
	/// </summary>
	public static class ThreadHelper
	{
		public delegate void ThreadCreatedEventHandler(object sender, Thread thread);

		/// <summary>
		/// Raised for each thread created here, before it starts.
		/// </summary>
		public static event ThreadCreatedEventHandler ThreadCreated;

		public static Thread CreateThread(ThreadStart start, string name)
		{
			return Announce(new Thread(start), name);
		}

		public static Thread CreateThread(ParameterizedThreadStart start, string name)
		{
			return Announce(new Thread(start), name);
		}

		private static Thread Announce(Thread thread, string name)
		{
			thread.IsBackground = true;
			thread.Name = name;

			ThreadCreatedEventHandler handler = ThreadCreated;
			if (handler != null)
			{
				handler(null, thread);
			}

			return thread;
		}
	}
}
