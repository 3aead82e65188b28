using System;

using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// A payment approval (table PaymentApprovals).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class PaymentApproval : BusinessObject
	{
		protected internal PaymentApproval()
		{
		}

		protected internal PaymentApproval(Job job, PaymentApprovalFactory factory) : base(job, factory)
		{
		}

		protected internal PaymentApproval(Job job, object[] columnValues, PaymentApprovalFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
