/*
 * Singleton factory for the points of cost curves, fetched per curve through CostCurveUID, with
 * its data copied into new jobs. CreateCostCurvePoint creates a point keyed by curve UID and row
 * number, then writes both percentages through the point's setters. There is no default point,
 * because a point needs a curve.
 */
using System;
using System.Collections;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the points of the cost curves (table CostCurvePoints).
	/// </summary>
	public class CostCurvePointFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.CostCurvePointFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly CostCurvePointFactory mInstance = new CostCurvePointFactory();

		public static void Initialize()
		{
			mInstance.Init(new CostCurvePoint(), "CostCurvePoints");
		}

		protected CostCurvePointFactory()
		{
		}

		public static CostCurvePointFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public ArrayList GetCostCurvePoints(Job job, CostCurve costCurve)
		{
			// Returns the points in the base lookup's order, not sorted. CostCurve.GetPoints sorts
			// them by RowNumber. A null curve fails when its UID is read.
			return GetBusinessObjects(job, "CostCurveUID", costCurve.UID);
		}

		public CostCurvePoint CreateCostCurvePoint(Job job, CostCurve costCurve, int rowNumber, double durationPercent, double valuePercent)
		{
			CostCurvePoint point = (CostCurvePoint) CreateBusinessObject(job, new CreateCommand(job, costCurve, rowNumber), new GetCommand(costCurve.UID, rowNumber));
			// The percentages are written after CreateBusinessObject returns, onto the object it
			// gave back.
			point.DurationPercent = durationPercent;
			point.ValuePercent = valuePercent;
			return point;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A point belongs to a curve, so none is made without one.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostCurvePoint(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid costCurveUID, int rowNumber)
			{
				// A point is matched by the pair of curve UID and row number, so row 0 of two
				// different curves never collide.
				mColumnValues["CostCurveUID"] = costCurveUID;
				mColumnValues["RowNumber"] = rowNumber;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly CostCurve mCostCurve;
			private readonly int mRowNumber;

			public CreateCommand(Job job, CostCurve costCurve, int rowNumber)
			{
				mJob = job;
				mCostCurve = costCurve;
				mRowNumber = rowNumber;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostCurvePoint(mJob, mCostCurve, mRowNumber, (CostCurvePointFactory) factory);
			}
		}
	}
}
