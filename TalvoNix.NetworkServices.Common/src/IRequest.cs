using System;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// A message on the request bus. A request is routed to its RecipientUIDs, or, when there are
	/// none, to every consumer of its Type. Its response carries ResponseUID, so the sender can match
	/// it, and goes to ResponseRecipientUIDs.
	/// </summary>
	public interface IRequest
	{
		Guid UID { get; }
		string Type { get; }
		Guid RequestorUID { get; set; }

		/// <summary>
		/// The UID the answer to this request carries. A new request answers to its own UID; a
		/// response made by CreateResponse keeps the ResponseUID of the request it answers.
		/// </summary>
		Guid ResponseUID { get; }

		Guid[] RecipientUIDs { get; set; }
		Guid[] ResponseRecipientUIDs { get; set; }
		Guid[] JobsRequired { get; set; }
		Guid[] JobsAffected { get; set; }

		/// <summary>
		/// Processed at once (on a pool thread) instead of waiting in the consumer's queue.
		/// </summary>
		bool IsInstantResponse { get; set; }

		/// <summary>UTC time of the request.</summary>
		DateTime Time { get; set; }
		DateTime LocalTime { get; set; }

		object Data { get; set; }

		/// <summary>
		/// Size in bytes of the data as last sent or received (computed when it was neither).
		/// </summary>
		int SerializedDataLength { get; }

		object GetDataValue(string key);
		void AppendDataValue(string key, object value);

		IRequest CreateResponse(string type);
		IRequest Clone();
	}
}
