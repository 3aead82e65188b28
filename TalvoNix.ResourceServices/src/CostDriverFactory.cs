/*
 * Keeps one shared factory for the job's cost driver records and hands out four named drivers,
 * which are looked up by Description and created when the job lacks them. Initialize binds the
 * single instance to a blank CostDriver prototype and the CostDrivers table, and GetFactory
 * returns that same instance whether or not Initialize has run. Creation passes two commands
 * together: a CreateCommand, which builds the new CostDriver, and a GetCommand holding the same
 * description as its identifying column value.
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
	/// Factory of the CostDriver records (table CostDrivers).
	/// </summary>
	public class CostDriverFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.CostDriverFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Built once when the type is first used; the protected constructor keeps code outside
		/// this class and its subclasses from making a second instance.
		/// </summary>
		private static readonly CostDriverFactory mInstance = new CostDriverFactory();

		public static void Initialize()
		{
			mInstance.Init(new CostDriver(), "CostDrivers");
		}

		protected CostDriverFactory()
		{
		}

		public static CostDriverFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public CostDriver GetCostDriver(Job job, Guid UID)
		{
			return (CostDriver) GetBusinessObject(job, UID);
		}

		public CostDriver CreateCostDriver(Job job, string description)
		{
			return (CostDriver) CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default driver is described "Fixed", the same description GetFixedCostDriver
			// asks for.
			return CreateCostDriver(job, FixedDescription);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostDriver(job, columnValues, this);
		}

		public const string DurationDescription = "CI Duration";
		public const string QuantityDescription = "CI Quantity";
		public const string FixedDescription = "Fixed";
		public const string PeriodsDescription = "Periods";

		public CostDriver GetCostDriver(Job job, string description)
		{
			return (CostDriver) GetBusinessObject(job, "Description", description);
		}

		/// <summary>The job's driver of the description, made when the job has none.</summary>
		private CostDriver GetOrCreateCostDriver(Job job, string description)
		{
			// A null lookup falls through to creation. So the first call for "CI Duration" on a
			// job without it creates the driver, and later calls find it by Description.
			return GetCostDriver(job, description) ?? CreateCostDriver(job, description);
		}

		public CostDriver GetDurationCostDriver(Job job)
		{
			return GetOrCreateCostDriver(job, DurationDescription);
		}

		public CostDriver GetQuantityCostDriver(Job job)
		{
			return GetOrCreateCostDriver(job, QuantityDescription);
		}

		public CostDriver GetFixedCostDriver(Job job)
		{
			return GetOrCreateCostDriver(job, FixedDescription);
		}

		public CostDriver GetPeriodCostDriver(Job job)
		{
			return GetOrCreateCostDriver(job, PeriodsDescription);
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
				// The cast throws InvalidCastException if a factory other than a CostDriverFactory
				// is passed in.
				return new CostDriver(mJob, mDescription, (CostDriverFactory) factory);
			}
		}
	}
}
