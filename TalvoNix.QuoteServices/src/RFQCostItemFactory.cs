/*
 * Holds the single RFQCostItemFactory, created when the type loads and bound by Initialize to a
 * prototype RFQCostItem and the RFQCostItems table. CreateDefaultBusinessObject builds new items,
 * and CreateExistingBusinessObject wraps a stored row's column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the cost items of requests for quotes (table RFQCostItems).
	/// </summary>
	public class RFQCostItemFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.RFQCostItemFactory";

		private static readonly RFQCostItemFactory mInstance = new RFQCostItemFactory();

		public static void Initialize()
		{
			mInstance.Init(new RFQCostItem(), "RFQCostItems");
		}

		protected RFQCostItemFactory()
		{
		}

		public static RFQCostItemFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new RFQCostItem(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RFQCostItem(job, columnValues, this);
		}
	}
}
