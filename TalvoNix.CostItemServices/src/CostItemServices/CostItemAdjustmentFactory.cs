/*
 * Manages cost item adjustments through one shared factory instance, which Initialize registers
 * under "CostItemAdjustments". An adjustment is either tied to one cost item through its UID or,
 * when no cost item is given, applies to the job as a whole. Each create call pairs a create
 * command with a get command keyed on the same cost item. The job's default object is the
 * adjustment without a cost item.
 */
using System;
using System.Data.SqlClient;

using TalvoNix.JobServices;
using TalvoNix.SecurityServices;

namespace TalvoNix.CostItemServices
{
	public class CostItemAdjustmentFactory : BusinessObjectFactory, IDirtyManager
	{
		
		/*========================================= Static Functions =========================================*/
		public static void Initialize()
		{
			mInstance.Init(new CostItemAdjustment(), "CostItemAdjustments");
		}

		private CostItemAdjustmentFactory(): base()
		{
		}

		public static CostItemAdjustmentFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default object for a job is the adjustment that is not linked to any cost item.
			return this.CreateCostItemAdjustment(job);
		}

		/*========================================= Misc Functions =========================================*/
		public CostItemAdjustment CreateCostItemAdjustment(Job job)
		{
			return (CostItemAdjustment)this.CreateBusinessObject(job, new CreateCommand(job, null), new GetCommand(null));
		}

		public CostItemAdjustment CreateCostItemAdjustment(Job job, CostItem costItem)
		{
			return (CostItemAdjustment)this.CreateBusinessObject(job, new CreateCommand(job, costItem), new GetCommand(costItem));
		}
    
		public CostItemAdjustment GetCostItemAdjustment(Job job, CostItem costItem)
		{
			// A null cost item is looked up with a null CostItemUID value. Any other cost item is
			// looked up by its UID.
			return (CostItemAdjustment)this.GetBusinessObject(job, "CostItemUID", costItem == null ? (object)null : (object)costItem.UID);
		}
		
		public CostItemAdjustment GetCostItemAdjustment(Job job, Guid UID)
		{
			return (CostItemAdjustment)this.GetBusinessObject(job, UID);
		}
		
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemAdjustment(job, columnValues, this);
		}

		/*========================================= Command Classes =========================================*/
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(CostItem costItem)
			{
				// A null cost item is keyed as Guid.Empty here.
				mColumnValues["CostItemUID"] = (costItem == null ? Guid.Empty : costItem.UID);
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private CostItem mCostItem;

			public CreateCommand(Job job, CostItem costItem)
			{
				mJob = job;
				mCostItem = costItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Chooses the constructor for a job-level adjustment when no cost item was given,
				// and the cost-item constructor otherwise.
				if(mCostItem == null)
				{
					return new CostItemAdjustment(mJob, (CostItemAdjustmentFactory)factory);
				}

				return new CostItemAdjustment(mJob, mCostItem, (CostItemAdjustmentFactory)factory);
			}
		}
		
		private static readonly CostItemAdjustmentFactory mInstance = new CostItemAdjustmentFactory();
	}
}
