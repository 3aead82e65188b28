/*
 * Singleton factory for DefaultQuotedPriceType records. The instance exists from first use of the
 * class, and Initialize binds it to a prototype and the DefaultQuotedPriceTypes table. The two
 * overrides build either a new record for a job or one from loaded column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the DefaultQuotedPriceType records (table DefaultQuotedPriceTypes), initialized by 015's start-up.
	/// </summary>
	public class DefaultQuotedPriceTypeFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.DefaultQuotedPriceTypeFactory";

		private static readonly DefaultQuotedPriceTypeFactory mInstance = new DefaultQuotedPriceTypeFactory();

		public static void Initialize()
		{
			mInstance.Init(new DefaultQuotedPriceType(), "DefaultQuotedPriceTypes");
		}

		protected DefaultQuotedPriceTypeFactory()
		{
		}

		public static DefaultQuotedPriceTypeFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Unlike the quote, commitment and quote item factories, which return null here, this
			// one builds a real new record for the job.
			return new DefaultQuotedPriceType(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new DefaultQuotedPriceType(job, columnValues, this);
		}
	}
}
