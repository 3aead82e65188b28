using System;
using System.Collections.Generic;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// A request held back by the server processor until the answers to its prerequisite
	/// requests are in (or its timeout has passed). Each answer's data is appended to the held
	/// request under the answer's type.
	/// </summary>
	public class RequestDependency
	{
		private readonly IRequestConsumer mConsumer;
		private readonly IRequest mRequest;
		private readonly TimeSpan mTimeout;
		internal readonly List<Guid> mOutstandingResponseUids = new List<Guid>();
		internal Timer mTimer;

		internal RequestDependency(IRequestConsumer consumer, IRequest request, TimeSpan timeout)
		{
			mConsumer = consumer;
			mRequest = request;
			mTimeout = timeout;
		}

		/// <summary>
		/// The consumer whose request led to the dependency.
		/// </summary>
		public IRequestConsumer Consumer
		{
			get { return mConsumer; }
		}

		/// <summary>
		/// The request held back.
		/// </summary>
		public IRequest Request
		{
			get { return mRequest; }
		}

		/// <summary>
		/// How long the request waits at most; TimeSpan.Zero waits without limit.
		/// </summary>
		public TimeSpan Timeout
		{
			get { return mTimeout; }
		}

		/// <summary>
		/// True once every prerequisite has been answered.
		/// </summary>
		public bool IsResolved
		{
			get { return mOutstandingResponseUids.Count == 0; }
		}

		public override string ToString()
		{
			return string.Format("RequestDependency [Request={0} Outstanding={1}]", mRequest.Type, mOutstandingResponseUids.Count);
		}
	}
}
