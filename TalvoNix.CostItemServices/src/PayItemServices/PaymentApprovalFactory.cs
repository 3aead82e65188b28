/*
 * Holds the one shared factory for PaymentApproval records. Initialize binds it to the
 * PaymentApprovals table through a prototype built with no job, and GetFactory returns it. It
 * builds each record for a job, either new or from stored column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Factory of the PaymentApproval records (table PaymentApprovals), initialized by 015's start-up.
	/// </summary>
	public class PaymentApprovalFactory : BusinessObjectFactory
	{
		/// <summary>
		/// PaymentApprovalDetail's owner column names this factory by this text.
		/// </summary>
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.PaymentApprovalFactory";

		private static readonly PaymentApprovalFactory mInstance = new PaymentApprovalFactory();

		public static void Initialize()
		{
			mInstance.Init(new PaymentApproval(), "PaymentApprovals");
		}

		protected PaymentApprovalFactory()
		{
		}

		public static PaymentApprovalFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new PaymentApproval(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PaymentApproval(job, columnValues, this);
		}
	}
}
