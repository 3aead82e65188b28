/*
 * Serves one shared factory for the PriceCategoryAssignments table and builds assignment rows from
 * a price category UID and a cost category name. Initialize binds the shared instance to a
 * prototype assignment and the table name. CreatePriceCategoryAssignment pairs a CreateCommand,
 * which builds the new row, with a GetCommand keyed by the cost category name, the column that is
 * marked unique on the assignment.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Factory of the assignments of cost categories to price categories (table PriceCategoryAssignments).
	/// </summary>
	public class PriceCategoryAssignmentFactory : BusinessObjectFactory
	{
		/// <summary>
		/// Equals the namespace-qualified class name.
		/// </summary>
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.PriceCategoryAssignmentFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly PriceCategoryAssignmentFactory mInstance = new PriceCategoryAssignmentFactory();

		public static void Initialize()
		{
			mInstance.Init(new PriceCategoryAssignment(), "PriceCategoryAssignments");
		}

		protected PriceCategoryAssignmentFactory()
		{
		}

		public static PriceCategoryAssignmentFactory GetFactory()
		{
			return mInstance;
		}

		public PriceCategoryAssignment CreatePriceCategoryAssignment(Job job, Guid priceCategoryUid, string costCategoryName)
		{
			return (PriceCategoryAssignment)CreateBusinessObject(job, new CreateCommand(job, priceCategoryUid, costCategoryName), new GetCommand(costCategoryName));
		}

		/// <summary>An assignment always joins two categories, so no default one is made.</summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			// Wraps column values that were already loaded from the table, unlike the
			// CreateCommand path used for new rows.
			return new PriceCategoryAssignment(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string costCategoryName)
			{
				// Only the cost category name goes into the lookup, not the price category UID.
				mColumnValues["CostCategoryName"] = costCategoryName;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Guid mPriceCategoryUid;
			private readonly string mCostCategoryName;

			public CreateCommand(Job job, Guid priceCategoryUid, string costCategoryName)
			{
				mJob = job;
				mPriceCategoryUid = priceCategoryUid;
				mCostCategoryName = costCategoryName;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new PriceCategoryAssignment(mJob, mPriceCategoryUid, mCostCategoryName, (PriceCategoryAssignmentFactory)factory);
			}
		}
	}
}
