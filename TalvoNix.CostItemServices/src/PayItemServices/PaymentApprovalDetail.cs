using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// One detail of a payment approval (table PaymentApprovalDetails, owned by its PaymentApproval).
	/// Written for 015's start-up, which only initializes its factory; it holds only the columns the tree shows.
	/// </summary>
	[Serializable]
	public class PaymentApprovalDetail : BusinessObject
	{
		protected internal PaymentApprovalDetail()
		{
		}

		protected internal PaymentApprovalDetail(Job job, PaymentApprovalDetailFactory factory) : base(job, factory)
		{
		}

		protected internal PaymentApprovalDetail(Job job, object[] columnValues, PaymentApprovalDetailFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("PaymentApprovalUID", SqlDbType.UniqueIdentifier, 16, FactoryName = PaymentApprovalFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid PaymentApprovalUID
		{
			get { return GetColumnGuid("PaymentApprovalUID"); }
			set { SetColumnValueDirect("PaymentApprovalUID", value); }
		}
	}
}
