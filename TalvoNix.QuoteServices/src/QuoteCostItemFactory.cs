/*
 * Singleton factory for QuoteCostItem lines: GetFactory returns the one instance, and Initialize
 * binds it to a prototype and the QuoteCostItems table. Quote.QuoteGroupTags reads a quote's cost
 * lines through it by QuoteUID.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the QuoteCostItem records (table QuoteCostItems), initialized by 015's start-up.
	/// </summary>
	public class QuoteCostItemFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteCostItemFactory";

		private static readonly QuoteCostItemFactory mInstance = new QuoteCostItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteCostItem(), "QuoteCostItems");
		}

		protected QuoteCostItemFactory()
		{
		}

		public static QuoteCostItemFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Builds a new, empty cost line for the job, so this factory can create lines as well
			// as load them.
			return new QuoteCostItem(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteCostItem(job, columnValues, this);
		}
	}
}
