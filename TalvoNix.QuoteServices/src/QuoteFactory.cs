/*
 * Singleton factory for Quote records, bound to the Quotes table by Initialize.
 * QuoteLineItem.Quote goes through GetQuote to reach the quote that owns a line.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the quotes (table Quotes).
	/// </summary>
	public class QuoteFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteFactory";

		private static readonly QuoteFactory mInstance = new QuoteFactory();

		public static void Initialize()
		{
			mInstance.Init(new Quote(), "Quotes");
		}

		protected QuoteFactory()
		{
		}

		public static QuoteFactory GetFactory()
		{
			return mInstance;
		}

		public Quote GetQuote(Job job, Guid uid)
		{
			// A null result passes through the cast unchanged, and the line members guard against
			// it with ?. operators. An object of any other type would throw InvalidCastException.
			return (Quote) GetBusinessObject(job, uid);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Quote(job, columnValues, this);
		}
	}
}
