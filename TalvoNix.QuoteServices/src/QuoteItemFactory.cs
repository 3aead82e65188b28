/*
 * Singleton factory for QuoteItem rows of the QuoteItems table. Initialize binds the prototype and
 * table, CreateExistingBusinessObject wraps loaded rows, and GetQuoteItems gives Quote.QuoteItems
 * the items of one quote. It is the only factory here without an ASSEMBLY_AND_CLASS_NAME constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the quote items (table QuoteItems).
	/// </summary>
	public class QuoteItemFactory : BusinessObjectFactory
	{
		private static readonly QuoteItemFactory mInstance = new QuoteItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteItem(), "QuoteItems");
		}

		protected QuoteItemFactory()
		{
		}

		public static QuoteItemFactory GetFactory()
		{
			return mInstance;
		}

		public IEnumerable<QuoteItem> GetQuoteItems(Job job, Quote quote)
		{
			// quote must not be null, because its UID is read directly. OfType drops any result
			// that is not a QuoteItem.
			return GetBusinessObjects(job, "QuoteUID", quote.UID).OfType<QuoteItem>();
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteItem(job, columnValues, this);
		}
	}
}
