/*
 * Holds the one shared factory for PaymentStatus records. Initialize binds it to the
 * PaymentStatuses table, and GetFactory returns it. It builds each record for a job, either new or
 * from stored values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Factory of the payment statuses of pay items (table PaymentStatuses).
	/// </summary>
	public class PaymentStatusFactory : BusinessObjectFactory
	{
		/// <summary>
		/// PaymentStatusDetail's owner column refers to this factory by this text.
		/// </summary>
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.PaymentStatusFactory";

		private static readonly PaymentStatusFactory mInstance = new PaymentStatusFactory();

		public static void Initialize()
		{
			mInstance.Init(new PaymentStatus(), "PaymentStatuses");
		}

		protected PaymentStatusFactory()
		{
		}

		public static PaymentStatusFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new PaymentStatus(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PaymentStatus(job, columnValues, this);
		}
	}
}
