using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A reason for ignoring a quote (table QuoteIgnoreReasons).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class QuoteIgnoreReason : BusinessObject
	{
		protected internal QuoteIgnoreReason()
		{
		}

		protected internal QuoteIgnoreReason(Job job, QuoteIgnoreReasonFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteIgnoreReason(Job job, object[] columnValues, QuoteIgnoreReasonFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
