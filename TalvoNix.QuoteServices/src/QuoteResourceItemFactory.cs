/*
 * Holds the single QuoteResourceItemFactory, created when the type loads and bound by Initialize
 * to a prototype QuoteResourceItem and the QuoteResourceItems table. New objects come from
 * CreateDefaultBusinessObject. Objects for stored rows come from CreateExistingBusinessObject,
 * which wraps the row's column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the QuoteResourceItem records (table QuoteResourceItems), initialized by 015's start-up.
	/// </summary>
	public class QuoteResourceItemFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteResourceItemFactory";

		private static readonly QuoteResourceItemFactory mInstance = new QuoteResourceItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteResourceItem(), "QuoteResourceItems");
		}

		protected QuoteResourceItemFactory()
		{
		}

		public static QuoteResourceItemFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new QuoteResourceItem(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteResourceItem(job, columnValues, this);
		}
	}
}
