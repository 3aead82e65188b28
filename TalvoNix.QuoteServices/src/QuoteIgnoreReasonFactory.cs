/*
 * Singleton factory for QuoteIgnoreReason records. The instance exists from first use of the
 * class, and Initialize gives it a prototype and the QuoteIgnoreReasons table. It can build both a
 * fresh record for a job and one from loaded column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the QuoteIgnoreReason records (table QuoteIgnoreReasons), initialized by 015's start-up.
	/// </summary>
	public class QuoteIgnoreReasonFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteIgnoreReasonFactory";

		private static readonly QuoteIgnoreReasonFactory mInstance = new QuoteIgnoreReasonFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteIgnoreReason(), "QuoteIgnoreReasons");
		}

		protected QuoteIgnoreReasonFactory()
		{
		}

		public static QuoteIgnoreReasonFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new QuoteIgnoreReason(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteIgnoreReason(job, columnValues, this);
		}
	}
}
