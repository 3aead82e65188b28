/*
 * Holds the single QuoteScopeItemFactory, created when the type loads and bound by Initialize to a
 * prototype QuoteScopeItem and the QuoteScopeItems table. CreateDefaultBusinessObject builds new
 * items, and CreateExistingBusinessObject wraps the column values of a stored row.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the QuoteScopeItem records (table QuoteScopeItems), initialized by 015's start-up.
	/// </summary>
	public class QuoteScopeItemFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteScopeItemFactory";

		private static readonly QuoteScopeItemFactory mInstance = new QuoteScopeItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteScopeItem(), "QuoteScopeItems");
		}

		protected QuoteScopeItemFactory()
		{
		}

		public static QuoteScopeItemFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new QuoteScopeItem(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteScopeItem(job, columnValues, this);
		}
	}
}
