/*
 * Point row owned by its curve through CostCurveUID, ordered by RowNumber and holding two
 * percentages. GetLikeInstance finds the matching point in another job in two steps: it first
 * resolves the like curve, then looks for the point with the same RowNumber in that curve.
 */
using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// One point of a cost curve: at DurationPercent of the duration, ValuePercent of the value is
	/// spent.
	/// </summary>
	[Serializable]
	public class CostCurvePoint : BusinessObject
	{
		protected internal CostCurvePoint()
		{
		}

		protected internal CostCurvePoint(Job job, CostCurve costCurve, int rowNumber, CostCurvePointFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("CostCurveUID", costCurve.UID);
			SetColumnValueDirect("RowNumber", rowNumber);
		}

		protected internal CostCurvePoint(Job job, object[] columnValues, CostCurvePointFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The point of the same row of the like curve in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// A CostCurve parent is used as is. Otherwise the point's own curve is found in its
			// own job and matched by Description in the target job. Null at either step gives
			// null.
			CostCurve curve = (parent as CostCurve) ?? (CostCurve) CostCurveFactory.GetFactory().GetCostCurve(mJob, CostCurveUID)?.GetLikeInstance(job, null);
			if (curve == null)
			{
				return null;
			}

			// Linear scan; if two points share a row number, whichever is returned first wins.
			foreach (CostCurvePoint point in ((CostCurvePointFactory) mFactory).GetCostCurvePoints(job, curve))
			{
				if (point.RowNumber == RowNumber)
				{
					return point;
				}
			}

			return null;
		}

		[DatabaseColumn("CostCurveUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.CostCurveFactory", IsOwner = true, IsMainRelation = true)]
		public Guid CostCurveUID
		{
			get { return GetColumnGuid("CostCurveUID"); }
			set { SetColumnValueDirect("CostCurveUID", value); }
		}

		[DatabaseColumn("RowNumber", SqlDbType.Int, 4, HumanReadableIndex = 0)]
		public int RowNumber
		{
			get { return GetColumnInt("RowNumber"); }
			set { SetColumnValueDirect("RowNumber", value); }
		}

		/// <summary>
		/// Both percentages are stored as given, with no check that they lie from 0 to 100.
		/// </summary>
		[DatabaseColumn("DurationPercent", SqlDbType.Float, 8, HumanReadableIndex = 1, DecimalPrecision = DecimalPrecision.Two)]
		public double DurationPercent
		{
			get { return GetColumnDouble("DurationPercent"); }
			set { SetColumnValueDirect("DurationPercent", value); }
		}

		[DatabaseColumn("ValuePercent", SqlDbType.Float, 8, HumanReadableIndex = 2, DecimalPrecision = DecimalPrecision.Two)]
		public double ValuePercent
		{
			get { return GetColumnDouble("ValuePercent"); }
			set { SetColumnValueDirect("ValuePercent", value); }
		}
	}
}
