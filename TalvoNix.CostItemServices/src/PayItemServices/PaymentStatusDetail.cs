using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// One detail of a pay item's payment status (table PaymentStatusDetails, found by
	/// PaymentStatusUID; while any exist the pay item cannot be deleted). Written for 015's start-up
	/// from that caller; it holds only the column the caller uses.
	/// </summary>
	[Serializable]
	public class PaymentStatusDetail : BusinessObject
	{
		protected internal PaymentStatusDetail()
		{
		}

		protected internal PaymentStatusDetail(Job job, PaymentStatusDetailFactory factory) : base(job, factory)
		{
		}

		protected internal PaymentStatusDetail(Job job, object[] columnValues, PaymentStatusDetailFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("PaymentStatusUID", SqlDbType.UniqueIdentifier, 16, FactoryName = PaymentStatusFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid PaymentStatusUID
		{
			get { return GetColumnGuid("PaymentStatusUID"); }
			set { SetColumnValueDirect("PaymentStatusUID", value); }
		}
	}
}
