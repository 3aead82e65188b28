/*
 * Creates, finds and upgrades EmploymentCost objects through one shared factory instance, which
 * Initialize must set up before any other call. Each create or lookup hands the base factory a
 * CreateCommand and a GetCommand, and both carry the same employment and scale. After a job loads,
 * any employment that has a cost is flagged as overriding its resource cost. When loading rows
 * saved under older version numbers, it shifts or re-summarizes the unit-cost columns and picks
 * which factory supplies each unit-of-measure UID.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using TalvoNix.CostItemServices.GUI;
using Configuration = TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.CostItemServices
{
	public class EmploymentCostFactory : BusinessObjectFactory, IDirtyManager
	{
		/// <summary>
		/// Built once when the class loads; the private constructor stops other instances being
		/// made.
		/// </summary>
		private static readonly EmploymentCostFactory mInstance = new EmploymentCostFactory();

		public static void Initialize()
		{
			// Binds the shared instance to an EmploymentCost prototype and the "EmploymentCosts"
			// table.
			mInstance.Init(new EmploymentCost(), "EmploymentCosts");
		}

		private EmploymentCostFactory() {}

		// Get instance
		public static EmploymentCostFactory GetFactory()
		{
			return mInstance;
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(ResourceUtilizationRegisterDialog);
		}

		public override Type GetEnumeration(string columnName)
		{
			// Only the BillingInfoDriver column gets the BillingInfoDrivers enumeration; every
			// other column uses the base lookup.
			if (columnName == "BillingInfoDriver")
				return typeof(BillingInfoDrivers);

			return base.GetEnumeration(columnName);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateEmploymentCost(job);
		}

		public EmploymentCost CreateEmploymentCost(Job job)
		{
			// With no employment, the create command uses the job-only EmploymentCost constructor
			// and the get command matches on Scale alone.
			return (EmploymentCost) CreateBusinessObject(job,  new CreateCommand(job, null, 1), new GetCommand(null, 1));
		}

		public EmploymentCost CreateEmploymentCost(Job job, ResourceEmployment employment, int scale)
		{
			return (EmploymentCost) CreateBusinessObject(job, new CreateCommand(job, employment, scale), new GetCommand(employment, scale));
		}

		public EmploymentCost GetEmploymentCost(Job job, ResourceEmployment employment, int scale)
		{
			return (EmploymentCost) GetBusinessObject(job, new GetCommand(employment, scale));
		}

		public EmploymentCost GetEmploymentCost(Job job, Guid UID)
		{
			return (EmploymentCost) GetBusinessObject(job, UID);
		}

		public ArrayList GetEmploymentCosts(Job job, ResourceEmployment employment)
		{
			// Reads employment.UID directly, so a null employment throws.
			return GetBusinessObjects(job, "ResourceEmploymentUID", employment.UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new EmploymentCost(job, columnValues, this);
		}

		public override void PostJobLoaded(Job job)
		{
			// Registers this factory and EmploymentFactory with the batch, because the loop
			// changes employment objects; the batch is disposed before the base call runs.
			using (BatchHelper batch = new BatchHelper(job, new BusinessObjectFactory[] {this, EmploymentFactory.GetFactory()} ) )
			{
				foreach (EmploymentCost employmentCost in GetBusinessObjects(job))
				{
					ResourceEmployment employment = employmentCost.ResourceEmployment;

					// Sets the flag only where it is still false, so employments that are already
					// flagged are not written again.
					if (employment != null && !employment.OverridesResourceCost)
						employment.OverridesResourceCost = true;
				}
			}

			base.PostJobLoaded (job);
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2003.2") && job.NeedsSuppliesCostsShuffle)
			{
				foreach (DataRow row in table.Rows)
				{
					if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
						continue;

					// Runs from the top down so each source is read before it is overwritten: 108
					// takes 106's value, and 77 takes 75's. Counting upward would copy the same
					// value up the range.
					for (int categoryIndex = 108;categoryIndex >= 77; categoryIndex--)
					{
						row["_UnitCost@" + categoryIndex] = row["_UnitCost@" + (categoryIndex-2)];
					}

					// The two freed columns at the bottom are then set to zero.
					row["_UnitCost@75"] = 0d;
					row["_UnitCost@76"] = 0d;
				}
			}

			// Stored version strings ending in "2004.2" or "2004.2.1" are excluded, even though
			// they compare as older than "2004.2.5".
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.2.5") &&
				(!originalVersionNumber.EndsWith("2004.2")) && !originalVersionNumber.EndsWith("2004.2.1"))
			{
				// Holds one column name per cost category, where index i maps to "_UnitCost@i".
				string[] costColumns = CostCategoryManager.CreateArray<string>();

				for (int i = 0; i < costColumns.Length; i++)
				{
					costColumns[i] = "_UnitCost@" + i;
				}

				double[] childrenCosts = CostCategoryManager.CreateCostsArray();
				double[] parentCosts = CostCategoryManager.CreateCostsArray();

				foreach (DataRow row in table.Rows)
				{
					if (row.RowState == DataRowState.Detached || row.RowState == DataRowState.Deleted)
						continue;

					// Clears the child totals for each row, so the previous row's values do not
					// carry into this row's summary.
					Array.Clear(childrenCosts, 0, childrenCosts.Length);

					foreach(int categoryIndex in CostCategoryManager.ChildCostCategoryIndices)
					{
						childrenCosts[categoryIndex] = DataAccessManager.GetSafeDbDouble(row[costColumns[categoryIndex]]);
					}

					// Parent totals come from child values only, and just the parent columns are
					// written back to the row.
					CostCategoryManager.Summarize(childrenCosts, parentCosts);

					foreach(int categoryIndex in CostCategoryManager.ParentCategories)
					{
						row[costColumns[categoryIndex]] = parentCosts[categoryIndex];
					}
				}
			}
		}

		protected override BusinessObjectFactory GetUnitOfMeasureProviderFactory(string originalVersionNumber, string columnName)
		{
			// EmploymentFactory is the provider for data older than "2003.2" or data that needs no
			// unit-of-measure upgrade; otherwise this factory is.
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2003.2") || 
					!NeedsUnitOfMeasureUpgrade(originalVersionNumber))
				return EmploymentFactory.GetFactory();

			return this;
		}
		
		
		protected override Guid GetStoredUnitOfMeasureUID(DataTable table, DataRow row, string originalVersionNumber, string columnName)
		{
			Guid unitOfMeasureUID = Guid.Empty;

			if (GetUnitOfMeasureProviderFactory(originalVersionNumber, columnName) == this)
				unitOfMeasureUID = base.GetStoredUnitOfMeasureUID(table, row, originalVersionNumber, columnName);

			// An empty UID, either because this factory was not the provider or because its row
			// held none, falls back to the employment referenced by ResourceEmploymentUID.
			if (unitOfMeasureUID == Guid.Empty)
				unitOfMeasureUID = base.GetStoredUnitOfMeasureUID(EmploymentFactory.GetFactory(),"ResourceEmploymentUID", row, originalVersionNumber);

			return unitOfMeasureUID;
		}

		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(ResourceEmployment employment, int scale)
			{
				if (employment == null)
				{
					// With no employment, only Scale is set, to 666, and no UID is set.
					mColumnValues["Scale"] = 666;
					return;
				}

				mColumnValues["ResourceEmploymentUID"] = employment.UID;
				// The UID and scale together identify an existing cost for an employment.
				mColumnValues["Scale"] = scale;
			}
		}

		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private ResourceEmployment mEmployment;
			private int mScale;

			public CreateCommand(Job job, ResourceEmployment employment, int scale)
			{
				mJob = job;
				mEmployment = employment;
				mScale = scale;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// A null employment picks the job-only constructor, and the stored scale is
				// ignored.
				if (mEmployment == null)
					return new EmploymentCost(mJob, (EmploymentCostFactory) factory);

				return new EmploymentCost(mJob, mEmployment, mScale, (EmploymentCostFactory) factory);
			}

			/// <summary>
			/// Returning true tells the base factory this command always produces a new object.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get
				{
					return true;
				}
			}
		}
	}
}
