/*
 * Manages the cost item add-ons of a job through one shared factory instance, which Initialize
 * registers under "CostItemAddOns". An add-on belongs to a dependent cost item and is found by
 * that item's UID together with a description that is matched case-insensitively. New add-ons are
 * built through a create command and a get command that carry the same cost item and description.
 * After a job loads, a zero-cost "Default" add-on on the markup item is removed. Restoring deleted
 * add-ons rebuilds each one with its cost columns, snapshots and input controls in a single batch,
 * then reports the UID change.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices
{
	public class CostItemAddOnFactory : BusinessObjectFactory
	{
		/*========================================= Static Functions =========================================*/
		public static void Initialize()
		{
			// Uses the instance created by the static field initializer, so it works regardless of
			// where that field is declared in the class.
			mInstance.Init(new CostItemAddOn(), "CostItemAddOns");
		}

		private CostItemAddOnFactory(): base()
		{
		}

        public static CostItemAddOnFactory GetFactory()
        {
            return mInstance;
        }

        /*===================================== General Transaction Functions =====================================*/

		protected override void VerifyIsActionVisible(Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isVisible)
		{
			// Hides the open, new and cut edit actions. For any other action, isVisible is left as
			// the caller passed it.
			if(action.Identifier == "EditOpen" ||
				action.Identifier == "EditNew" ||
                action.Identifier == "EditCut")
			{
				isVisible = false;
			}
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// No default add-on is created for a job; add-ons exist only through
			// CreateCostItemAddOn.
			return null;
		}
		
		public override void PostJobLoaded(Job job)
		{
			// Bid master jobs keep their markup add-ons. For other jobs, a "Default" markup add-on
			// whose TotalCost is exactly 0.0 is deleted before the base load handling runs.
			if(!job.IsBidMaster)
			{ 
				DependentCostItem markup = CostItemFactory.GetFactory().GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Markup) as DependentCostItem;
				if(markup != null)
				{
					CostItemAddOn costItemAddOn = GetCostItemAddOn(job, markup, "Default");
					if(costItemAddOn != null && costItemAddOn.TotalCost == 0.0)
					{
						costItemAddOn.Delete();
					}
				}
			}

			base.PostJobLoaded(job);
		}

		public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{
			get {return false;}
		}

		/*======================================= Misc Functions =======================================*/

		public CostItemAddOn CreateCostItemAddOn(Job job, DependentCostItem costItem, string description)
		{
			return (CostItemAddOn)this.CreateBusinessObject(job, new CreateCommand(job, costItem, description), new GetCommand(costItem, description));
		}

		public CostItemAddOn GetCostItemAddOn(Job job, DependentCostItem costItem, string description)
		{
			// Returns the first add-on whose description matches, ignoring case, so "default"
			// finds "Default". Returns null if none of the cost item's add-ons match.
			foreach(CostItemAddOn add in this.GetCostItemAddOns(job, costItem))
			{
				if(string.Compare(add.Description, description, true) == 0)
				{
					return add;
				}
			}
			return null;
		}
		
		public CostItemAddOn GetCostItemAddOn(Job job, Guid UID)
		{
			return (CostItemAddOn)this.GetBusinessObject(job, UID);
		}
		
		public ArrayList GetCostItemAddOns(Job job, DependentCostItem costItem)
		{
			return this.GetBusinessObjects(job, "CostItemUID", costItem.UID);
		}

		public override bool HasSecurityFields
		{
			get { return true; }
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
				return new CostItemAddOn(job, columnValues, this);
		}
		
		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{            
            // The job is read from the first entry, so the list must hold at least one item, and
            // every entry is assumed to belong to that job.
            Job job = ((UndeleteInfo)undeleteInfos[0]).Job;
            try
			{
				// All restores run inside one batch operation, and the finally block ends it even
				// if one restore throws.
				this.BeginBatchOperation(job);

                foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					object[] columnValues = undeleteInfo.ColumnValues;
					// The stored CostItemUID and Description rebuild the add-on through the normal
					// create path, which sets the parent link again.
					DependentCostItem costItem = CostItemFactory.GetFactory().GetCostItem(job, (Guid)columnValues[(int)mColumnValueIndices["CostItemUID"]]) as DependentCostItem;
					CostItemAddOn newAddOn = this.CreateCostItemAddOn(job, costItem, (string)columnValues[(int)mColumnValueIndices["Description"]]);

					foreach(ColumnInfo info in ColumnInfos)
					{
						if(info.IsHumanReadable && !info.IsReadOnly(job))
						{
							// Guid columns are restored through RestoreGuid rather than the
							// property setter. CostItemUID is skipped because creation has already
							// set it.
							if(info.Type != SqlDbType.UniqueIdentifier)
							{
								info.SetPropertyOnBusinessObject(newAddOn, columnValues[(int)mColumnValueIndices[info.mColumnName]]);
							}
							else if(info.mColumnName != "CostItemUID")
							{
								newAddOn.RestoreGuid(info.mColumnName, (Guid)columnValues[(int)mColumnValueIndices[info.mColumnName]]);
							}
						}
					}
					// The add-on's cost record is expected as the first child undelete entry.
					UndeleteInfo cost = undeleteInfo.ChildUndeleteInfos[0];
					object[] costColumnValues = cost.ColumnValues;
					foreach(ColumnInfo info in ColumnInfos)
					{
						// Each add-on column whose name contains "_Cost@" is copied to the cost
						// object's matching amount column by index. For example, a column with
						// mIndex 3 fills "_Amount@3", reading the child values by this factory's
						// column positions.
						if (info.mColumnName.IndexOf("_Cost@") > -1)
						{
							string columnName = "_Amount@" + info.mIndex.ToString();
							newAddOn.AddOnCost.SetColumnValueDirect(columnName, costColumnValues[(int)mColumnValueIndices[info.mColumnName]]);
						}
					}
					newAddOn.AddOnCost.Snapshots = cost.Snapshots;
					newAddOn.CreateInputControls(undeleteInfo.ProtectedColumnNames);
					newAddOn.AddOnCost.CreateInputControls(cost.ProtectedColumnNames);
					
					// Tells listeners that the deleted object's key has been replaced by the
					// restored add-on's new UID.
					OnBusinessObjectUidChanged(job, this, (Guid)columnValues[mKeyColumnIndex], newAddOn.UID);
				}
			}
			finally
			{
				this.EndBatchOperation(job);
			}
		}

		public override string ToString()
		{
			return "Cost Item Add On";
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if(BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.0.0.0"))
			{
				foreach(DataRow row in table.Rows)
				{
					if(Convert.IsDBNull(row["BillingPerManHour"]))
					{
						row["BillingPerManHour"] = row["CostPerManHour"];
					}
					if(Convert.IsDBNull(row["BillingPerEquipHour"]))
					{
						row["BillingPerEquipHour"] = row["CostPerEquipHour"];
					}
				}
			}
		}


		/*========================================= Command Classes =========================================*/
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(DependentCostItem costItem, string description)
			{
				// The cost item UID and the description together form the lookup key used when an
				// add-on is created.
				mColumnValues["CostItemUID"] = costItem.UID;
				mColumnValues["Description"] = description;
			}
		}

		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private DependentCostItem mCostItem;
			private string mDescription;

			public CreateCommand(Job job, DependentCostItem costItem, string description)
			{
				mJob = job;
				mDescription = description;
				mCostItem = costItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new CostItemAddOn(mJob, mCostItem, mDescription, (CostItemAddOnFactory)factory);
			}

			/// <summary>
			/// Reports that this create command always asks for a new object.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get { return true; }
			}
		}

		private static readonly CostItemAddOnFactory mInstance = new CostItemAddOnFactory();
	}
}
