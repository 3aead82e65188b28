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
	/// A curve spreading a cost over the duration: points of (percent of duration, percent of value).
	/// </summary>
	[Serializable]
	public class CostCurve : BusinessObject
	{
		protected internal CostCurve()
		{
		}

		protected internal CostCurve(Job job, string description, CostCurveFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("Description", description);
		}

		protected internal CostCurve(Job job, object[] columnValues, CostCurveFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The CostCurve with the same Description in the given job.</summary>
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

		/// <summary>The points of the curve in row order.</summary>
		public CostCurvePoint[] GetPoints()
		{
			return CostCurvePointFactory.GetFactory().GetCostCurvePoints(mJob, this).Cast<CostCurvePoint>().OrderBy(point => point.RowNumber).ToArray();
		}
	}
}
