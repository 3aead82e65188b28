/*
 * Keeps one shared factory for FuelCost records, bound by Initialize to a blank prototype and the
 * FuelCosts table and returned by GetFactory. CreateFuelCost passes a CreateCommand, which builds
 * the record with its Type, and a GetCommand keyed on the same Type column.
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
	/// Factory of the FuelCost records (table FuelCosts).
	/// </summary>
	public class FuelCostFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.FuelCostFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly FuelCostFactory mInstance = new FuelCostFactory();

		public static void Initialize()
		{
			mInstance.Init(new FuelCost(), "FuelCosts");
		}

		protected FuelCostFactory()
		{
		}

		public static FuelCostFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Fuel costs are flagged for copying into new jobs.
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public FuelCost GetFuelCost(Job job, Guid UID)
		{
			return (FuelCost) GetBusinessObject(job, UID);
		}

		public FuelCost CreateFuelCost(Job job, string type)
		{
			return (FuelCost) CreateBusinessObject(job, new CreateCommand(job, type), new GetCommand(type));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default fuel cost is created with an empty Type.
			return CreateFuelCost(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new FuelCost(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string type)
			{
				// Keyed on "Type", the column FuelCost marks unique.
				mColumnValues["Type"] = type;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mType;

			public CreateCommand(Job job, string type)
			{
				mJob = job;
				mType = type;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Throws InvalidCastException when given a factory that is not a FuelCostFactory.
				return new FuelCost(mJob, mType, (FuelCostFactory) factory);
			}
		}
	}
}
