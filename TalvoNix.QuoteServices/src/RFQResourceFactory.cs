/*
 * Holds the single RFQResourceFactory, created when the type loads and bound by Initialize to a
 * prototype RFQResource and the RFQResources table. CreateDefaultBusinessObject builds new
 * records, and CreateExistingBusinessObject wraps the column values of a stored row.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the RFQResource records (table RFQResources), initialized by 015's start-up.
	/// </summary>
	public class RFQResourceFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.RFQResourceFactory";

		private static readonly RFQResourceFactory mInstance = new RFQResourceFactory();

		public static void Initialize()
		{
			mInstance.Init(new RFQResource(), "RFQResources");
		}

		protected RFQResourceFactory()
		{
		}

		public static RFQResourceFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new RFQResource(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RFQResource(job, columnValues, this);
		}
	}
}
