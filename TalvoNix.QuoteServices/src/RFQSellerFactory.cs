/*
 * Holds the single RFQSellerFactory, created when the type loads and bound by Initialize to a
 * prototype RFQSeller and the RFQSellers table. CreateDefaultBusinessObject builds new records,
 * and CreateExistingBusinessObject wraps a stored row's column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the RFQSeller records (table RFQSellers), initialized by 015's start-up.
	/// </summary>
	public class RFQSellerFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.RFQSellerFactory";

		private static readonly RFQSellerFactory mInstance = new RFQSellerFactory();

		public static void Initialize()
		{
			mInstance.Init(new RFQSeller(), "RFQSellers");
		}

		protected RFQSellerFactory()
		{
		}

		public static RFQSellerFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new RFQSeller(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RFQSeller(job, columnValues, this);
		}
	}
}
