/*
 * Holds the one shared factory for PaymentApprovalDetail records. Initialize binds it to the
 * PaymentApprovalDetails table with a prototype record built with no job, and GetFactory returns
 * that same instance. The two overrides build records tied to a job and to this factory, either
 * new or from stored column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Factory of the PaymentApprovalDetail records (table PaymentApprovalDetails), initialized by 015's start-up.
	/// </summary>
	public class PaymentApprovalDetailFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.PaymentApprovalDetailFactory";

		private static readonly PaymentApprovalDetailFactory mInstance = new PaymentApprovalDetailFactory();

		public static void Initialize()
		{
			mInstance.Init(new PaymentApprovalDetail(), "PaymentApprovalDetails");
		}

		protected PaymentApprovalDetailFactory()
		{
		}

		public static PaymentApprovalDetailFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new PaymentApprovalDetail(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PaymentApprovalDetail(job, columnValues, this);
		}
	}
}
