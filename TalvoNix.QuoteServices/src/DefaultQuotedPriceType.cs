using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A default quoted price type (table DefaultQuotedPriceTypes).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class DefaultQuotedPriceType : BusinessObject
	{
		protected internal DefaultQuotedPriceType()
		{
		}

		protected internal DefaultQuotedPriceType(Job job, DefaultQuotedPriceTypeFactory factory) : base(job, factory)
		{
		}

		protected internal DefaultQuotedPriceType(Job job, object[] columnValues, DefaultQuotedPriceTypeFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
