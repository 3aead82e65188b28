using System;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Something requests can be handed to: a local consumer, or a proxy that stands for the
	/// consumers of another process.
	/// </summary>
	public interface IRequestConsumer
	{
		Guid UID { get; }
		bool IsConnected { get; }
		string[] GetTypesConsumed();
		void Shutdown(int timeout);
		void Enqueue(IRequest request);
		void ReleaseWait(IRequest request);
		void PulseQueue();
	}

	/// <summary>
	/// A consumer that reports how many requests it has queued or in progress.
	/// </summary>
	public interface IRequestCount
	{
		int RequestCount { get; }
	}

	/// <summary>
	/// Where a consumer hands the outcome of each request it processed.
	/// </summary>
	internal interface IRequestConsumerHost
	{
		void ReturnResponse(IRequestConsumer consumer, IRequest request, IRequest response, object result);
	}

	public delegate void RequestEventHandler(IRequest request);

	/// <summary>
	/// Thrown by request processing to stop the application.
	/// </summary>
	[Serializable]
	public class ForceShutdownException : ApplicationException
	{
		public ForceShutdownException(string message) : base(message)
		{
		}

		protected ForceShutdownException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
