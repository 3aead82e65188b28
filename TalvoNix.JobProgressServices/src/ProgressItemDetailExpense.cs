/*
 * Records the quantity of one resource that a progress item entry spent, optionally against a
 * commitment, and prices it. ProgressItemDetailUID ties the expense to its entry.
 * ProgressItemDetail.Expenses feeds these expenses into ProgressItem's cost totals.
 */
using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// What an entry of a progress item spent on one resource (table ProgressItemDetailExpenses), possibly
	/// against a commitment.
	/// </summary>
	[Serializable]
	public class ProgressItemDetailExpense : BusinessObject
	{
		protected internal ProgressItemDetailExpense()
		{
		}

		protected internal ProgressItemDetailExpense(Job job, object[] columnValues, ProgressItemDetailExpenseFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("ProgressItemDetailUID", SqlDbType.UniqueIdentifier, 16, FactoryName = ProgressItemDetailFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid ProgressItemDetailUID
		{
			get { return GetColumnGuid("ProgressItemDetailUID"); }
			set { SetColumnValueDirect("ProgressItemDetailUID", value); }
		}

		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ResourceFactory")]
		public Guid ResourceUID
		{
			get { return GetColumnGuid("ResourceUID"); }
			set { SetColumnValueDirect("ResourceUID", value); }
		}

		[DatabaseColumn("Quantity", SqlDbType.Float, 8)]
		public double Quantity
		{
			get { return GetColumnDouble("Quantity"); }
			set { SetColumnValueDirect("Quantity", value); }
		}

		[DatabaseColumn("CommitmentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.QuoteServices.CommitmentFactory")]
		public Guid CommitmentUID
		{
			get { return GetColumnGuid("CommitmentUID"); }
			set { SetColumnValueDirect("CommitmentUID", value); }
		}

		public Resource Resource
		{
			get { return ResourceFactory.GetFactory().GetResource(JobAttachedTo, ResourceUID); }
		}

		/// <summary>The cost of the category: the quantity at the resource's unit cost of that category.</summary>
		public double GetTotalCost(int index)
		{
			// The resource is read once into a local so that the lookup runs a single time. A
			// missing resource costs zero. Example: a quantity of 4 at a unit cost of 12.5 gives
			// 50.
			Resource resource = Resource;
			return resource == null ? 0 : resource.GetResourceCostValue(0, index) * Quantity;
		}
	}
}
