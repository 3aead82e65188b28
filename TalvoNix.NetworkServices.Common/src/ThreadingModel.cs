namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// How a BaseRequestConsumer runs the requests given to it. Requests marked IsInstantResponse
	/// always run at once on a pool thread.
	/// </summary>
	public enum ThreadingModel
	{
		/// <summary>
		/// One thread of the consumer's own processes the requests one at a time, in order.
		/// </summary>
		DedicatedThread,

		/// <summary>
		/// Each request runs on a pool thread, several at once.
		/// </summary>
		MultipleThreads,

		/// <summary>
		/// Each request runs on a new background thread of its own.
		/// </summary>
		MultipleSeparateBackgroundThreads,
	}
}
