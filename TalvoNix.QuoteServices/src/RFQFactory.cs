/*
 * Holds the single RFQFactory, bound by Initialize to a prototype RFQ and the RFQs table. The two
 * overrides build a new RFQ or wrap a stored row's column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the requests for quotes (table RFQs).
	/// </summary>
	public class RFQFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.RFQFactory";

		private static readonly RFQFactory mInstance = new RFQFactory();

		public static void Initialize()
		{
			mInstance.Init(new RFQ(), "RFQs");
		}

		protected RFQFactory()
		{
		}

		public static RFQFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new RFQ(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RFQ(job, columnValues, this);
		}
	}
}
