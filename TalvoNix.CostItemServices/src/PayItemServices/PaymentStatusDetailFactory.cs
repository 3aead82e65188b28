/*
 * Holds the one shared factory for PaymentStatusDetail records. Initialize binds it to the
 * PaymentStatusDetails table with a prototype built with no job, and GetFactory returns that
 * instance. The overrides build records tied to a job and to this factory, either new or from
 * stored column values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Factory of the details of the payment statuses (table PaymentStatusDetails).
	/// </summary>
	public class PaymentStatusDetailFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.PaymentStatusDetailFactory";

		private static readonly PaymentStatusDetailFactory mInstance = new PaymentStatusDetailFactory();

		public static void Initialize()
		{
			mInstance.Init(new PaymentStatusDetail(), "PaymentStatusDetails");
		}

		protected PaymentStatusDetailFactory()
		{
		}

		public static PaymentStatusDetailFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new PaymentStatusDetail(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PaymentStatusDetail(job, columnValues, this);
		}
	}
}
