using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One resource of a quote (table QuoteResourceItems): the seller's price for the resource that ItemUID names, in the
	/// quote group of QuoteGroupUID.
	/// </summary>
	[Serializable]
	public class QuoteResourceItem : QuoteLineItem
	{
		protected internal QuoteResourceItem()
		{
		}

		protected internal QuoteResourceItem(Job job, QuoteResourceItemFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteResourceItem(Job job, object[] columnValues, QuoteResourceItemFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
