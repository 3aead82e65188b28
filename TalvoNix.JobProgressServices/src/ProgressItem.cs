using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// An item whose progress is tracked on the job (table ProgressItems): quantities done and left, and the
	/// dated entries (details) with their expenses.
	/// </summary>
	[Serializable]
	public class ProgressItem : BusinessObject
	{
		protected internal ProgressItem()
		{
		}

		protected internal ProgressItem(Job job, object[] columnValues, ProgressItemFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory")]
		public Guid AccountUID
		{
			get { return GetColumnGuid("AccountUID"); }
			set { SetColumnValueDirect("AccountUID", value); }
		}

		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory")]
		public Guid CostItemUID
		{
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", value); }
		}

		[DatabaseColumn("IsSuspended", SqlDbType.Bit, 1)]
		public bool IsSuspended
		{
			get { return GetColumnBool("IsSuspended"); }
			set { SetColumnValueDirect("IsSuspended", value); }
		}

		[DatabaseColumn("QuantityComplete", SqlDbType.Float, 8)]
		public double QuantityComplete
		{
			get { return GetColumnDouble("QuantityComplete"); }
			set { SetColumnValueDirect("QuantityComplete", value); }
		}

		[DatabaseColumn("QuantityRemaining", SqlDbType.Float, 8)]
		public double QuantityRemaining
		{
			get { return GetColumnDouble("QuantityRemaining"); }
			set { SetColumnValueDirect("QuantityRemaining", value); }
		}

		[DatabaseColumn("ManHoursComplete", SqlDbType.Float, 8)]
		public double ManHoursComplete
		{
			get { return GetColumnDouble("ManHoursComplete"); }
			set { SetColumnValueDirect("ManHoursComplete", value); }
		}

		/// <summary>Man hours spent per unit done so far; 0 while nothing is done.</summary>
		public double ManHoursPerUMAverage
		{
			get { return QuantityComplete > 0 ? ManHoursComplete / QuantityComplete : 0; }
		}

		public Account Account
		{
			get { return AccountFactory.GetFactory().GetAccount(JobAttachedTo, AccountUID); }
		}

		public override Type GetRecordDialogType()
		{
			return typeof(GUI.CostItemTrackingRecordDialog);
		}

		/// <summary>The entries of this item in their sort order.</summary>
		public IEnumerable<ProgressItemDetail> SortedDetails
		{
			get { return ProgressItemDetailFactory.GetFactory().GetDetails(JobAttachedTo, this).OrderBy(d => d); }
		}

		/// <summary>The cost of the category spent so far: the sum of the expenses of all entries.</summary>
		public double GetTotalCost(int index)
		{
			return SortedDetails.SelectMany(d => d.Expenses).Sum(e => e.GetTotalCost(index));
		}

		/// <summary>
		/// The cost of the category at completion: the cost so far, plus the remaining quantity at the cost per
		/// unit done so far.
		/// </summary>
		public double GetTotalCostForecast(int index)
		{
			double cost = GetTotalCost(index);
			if (QuantityComplete > 0)
				cost += cost / QuantityComplete * QuantityRemaining;
			return cost;
		}
	}
}
