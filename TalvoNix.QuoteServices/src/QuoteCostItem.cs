using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One cost item of a quote (table QuoteCostItems): the seller's price for the cost item that ItemUID names, in the
	/// quote group of QuoteGroupUID.
	/// </summary>
	[Serializable]
	public class QuoteCostItem : QuoteLineItem
	{
		protected internal QuoteCostItem()
		{
		}

		protected internal QuoteCostItem(Job job, QuoteCostItemFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteCostItem(Job job, object[] columnValues, QuoteCostItemFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
