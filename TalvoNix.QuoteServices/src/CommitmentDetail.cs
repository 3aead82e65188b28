/*
 * Maps one CommitmentDetails row: the commitment it belongs to, the cost item it covers, and how
 * much of that item is committed, as a cost, a percent and a quantity. CommitmentUID is the column
 * that CommitmentDetailFactory.GetCommitmentDetails filters on.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// The part of a job item a commitment covers (table CommitmentDetails).
	/// </summary>
	[Serializable]
	public class CommitmentDetail : BusinessObject
	{
		protected internal CommitmentDetail()
		{
		}

		protected internal CommitmentDetail(Job job, object[] columnValues, CommitmentDetailFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// IsOwner and IsMainRelation tie this row to its Commitment. The factory name comes from
		/// CommitmentFactory's constant, so it follows that class's full name.
		/// </summary>
		[DatabaseColumn("CommitmentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = CommitmentFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid CommitmentUID
		{
			get { return GetColumnGuid("CommitmentUID"); }
			set { SetColumnValueDirect("CommitmentUID", value); }
		}

		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory")]
		public Guid CostItemUID
		{
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", value); }
		}

		[DatabaseColumn("CommittedCost", SqlDbType.Float, 8)]
		public double CommittedCost
		{
			get { return GetColumnDouble("CommittedCost"); }
			set { SetColumnValueDirect("CommittedCost", value); }
		}

		[DatabaseColumn("CommittedPercent", SqlDbType.Float, 8)]
		public double CommittedPercent
		{
			get { return GetColumnDouble("CommittedPercent"); }
			set { SetColumnValueDirect("CommittedPercent", value); }
		}

		/// <summary>
		/// The cost and percent are plain doubles, but the quantity is read as a Quantity and is
		/// marked as depending on the unit of measure.
		/// </summary>
		[DatabaseColumn("CommittedQuantity", SqlDbType.Float, 8)]
		[ViewDependentColumn("CommittedQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity CommittedQuantity
		{
			get { return GetColumnQuantity("CommittedQuantity"); }
			set { SetColumnValueDirect("CommittedQuantity", value); }
		}
	}
}
