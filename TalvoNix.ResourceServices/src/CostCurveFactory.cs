/*
 * Singleton factory for CostCurve records, looked up by UID or by their unique Description, with
 * its data copied into new jobs. Four named curves are fetched on demand through
 * GetOrCreateCostCurve. When a curve is missing, it is created along with two points from
 * CostCurvePointFactory's instance. The default record is a curve described as Linear.
 */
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
	/// Factory of the CostCurve records (table CostCurves).
	/// </summary>
	public class CostCurveFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.CostCurveFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly CostCurveFactory mInstance = new CostCurveFactory();

		public static void Initialize()
		{
			mInstance.Init(new CostCurve(), "CostCurves");
		}

		protected CostCurveFactory()
		{
		}

		public static CostCurveFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public CostCurve GetCostCurve(Job job, Guid UID)
		{
			return (CostCurve) GetBusinessObject(job, UID);
		}

		public CostCurve CreateCostCurve(Job job, string description)
		{
			// The get command keys on Description, the unique column, so a curve is identified by
			// its text.
			return (CostCurve) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Only the curve row is created here. Unlike GetLinearCostCurve, no points are added.
			return CreateCostCurve(job, LinearDescription);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostCurve(job, columnValues, this);
		}

		/// <summary>
		/// These strings are the lookup keys. A job whose curve was renamed no longer finds it
		/// under these names, so the next call creates a fresh curve.
		/// </summary>
		public const string LinearDescription = "Linear";
		public const string CostItemPeriodsDescription = "Cost Item Periods";
		public const string EmployedCostItemDescription = "Employed Cost Item";
		public const string ResourcePeriodsDescription = "Resource Periods";

		public CostCurve GetCostCurve(Job job, string description)
		{
			return (CostCurve) GetBusinessObject(job, "Description", description);
		}

		/// <summary>
		/// The job's curve of the description; made when the job has none, as a straight line from
		/// (0, 0) to (100, 100).
		/// </summary>
		private CostCurve GetOrCreateCostCurve(Job job, string description)
		{
			CostCurve curve = GetCostCurve(job, description);
			if (curve == null)
			{
				// Row 0 gets 0 percent of both the duration and the value, and row 1 gets 100
				// percent of both, so a new curve has exactly these two points.
				curve = CreateCostCurve(job, description);
				CostCurvePointFactory.GetFactory().CreateCostCurvePoint(job, curve, 0, 0.0, 0.0);
				CostCurvePointFactory.GetFactory().CreateCostCurvePoint(job, curve, 1, 100.0, 100.0);
			}
			// An existing curve is returned as it is. Its points are neither checked nor added,
			// even if it has none.
			return curve;
		}

		public CostCurve GetLinearCostCurve(Job job)
		{
			return GetOrCreateCostCurve(job, LinearDescription);
		}

		/// <summary>The curve of employments spread by the periods of their cost item.</summary>
		public CostCurve GetCostItemPeriodsCostCurve(Job job)
		{
			return GetOrCreateCostCurve(job, CostItemPeriodsDescription);
		}

		/// <summary>The curve of employments spread like the cost item they employ.</summary>
		public CostCurve GetEmployedCostItemCostCurve(Job job)
		{
			return GetOrCreateCostCurve(job, EmployedCostItemDescription);
		}

		/// <summary>The curve of employments spread by the periods of their resource.</summary>
		public CostCurve GetResourcePeriodsCostCurve(Job job)
		{
			return GetOrCreateCostCurve(job, ResourcePeriodsDescription);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string description)
			{
				mColumnValues["Description"] = description;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mDescription;

			public CreateCommand(Job job, string description)
			{
				mJob = job;
				mDescription = description;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostCurve(mJob, mDescription, (CostCurveFactory) factory);
			}
		}
	}
}
