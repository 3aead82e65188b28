using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// What drives the quantity of an employment: the cost item's duration ("CI Duration"), its quantity ("CI Quantity"), nothing ("Fixed") or the resource's periods ("Periods").
	/// </summary>
	[Serializable]
	public class CostDriver : BusinessObject
	{
		protected internal CostDriver()
		{
		}

		protected internal CostDriver(Job job, string description, CostDriverFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal CostDriver(Job job, object[] columnValues, CostDriverFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The CostDriver with the same Description in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			return IsDeleted ? null : mFactory.GetBusinessObject(job, "Description", Description);
		}

		public override string ToString()
		{
			return Description ?? string.Empty;
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		public bool IsDuration
		{
			get { return Description == CostDriverFactory.DurationDescription; }
		}

		public bool IsQuantity
		{
			get { return Description == CostDriverFactory.QuantityDescription; }
		}

		public bool IsFixed
		{
			get { return Description == CostDriverFactory.FixedDescription; }
		}

		public bool IsPeriods
		{
			get { return Description == CostDriverFactory.PeriodsDescription; }
		}
	}
}
