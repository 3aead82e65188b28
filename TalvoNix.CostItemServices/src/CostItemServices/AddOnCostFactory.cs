/*
 * Single shared factory for AddOnCost records stored in the AddOnCosts table. Lookups and creation
 * match on the pair of CostItemAddOnUID and IsBilling through GetCommand. CreateCommand builds the
 * object, initializing it from the add-on when one is given. Rows already in the table are turned
 * into objects by the column-values constructor. UpgradeData adjusts rows that came from older
 * data.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	public class AddOnCostFactory : BusinessObjectFactory, IDirtyManager
	{
		#region Initialization

		private static readonly AddOnCostFactory mInstance = new AddOnCostFactory();
		public static void Initialize()
		{
			// Binds the shared instance to the AddOnCosts table using a bare AddOnCost. This has
			// to run before any create or get call.
			mInstance.Init(new AddOnCost(), "AddOnCosts");
		}

		private AddOnCostFactory() { }

		public static AddOnCostFactory GetFactory()
		{
			return mInstance;
		}

        /// <summary>
        /// Add-on cost amounts are not converted when a currency rate changes.
        /// </summary>
        public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
        {
            get { return false; }
        }
		#endregion

		#region Overrides

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateAddOnCost(job);
		}

		#endregion

		#region Create, Get, and Factories

		public AddOnCost CreateAddOnCost(Job job)
		{
			// Without an add-on, the created object is not initialized and the lookup matches
			// Guid.Empty.
			return (AddOnCost)CreateBusinessObject(
				job,
				new CreateCommand(job, null, false),
				new GetCommand(null, false));
		}

		public AddOnCost CreateAddOnCost(Job job, CostItemAddOn addon, bool isBilling)
		{
			return (AddOnCost)CreateBusinessObject(
				job,
				new CreateCommand(job, addon, isBilling),
				new GetCommand(addon, isBilling));
		}

		public AddOnCost GetAddOnCost(Job job, CostItemAddOn addon, bool isBilling)
		{
			return (AddOnCost)GetBusinessObject(job, new GetCommand(addon, isBilling));
		}

		public AddOnCost GetAddOnCost(Job job, Guid UID)
		{
			return (AddOnCost) GetBusinessObject(job, UID);
		}

		public ArrayList GetAddOnCosts(Job job, CostItemAddOn addon)
		{
			// This throws if addon is null.
			return GetBusinessObjects(job, "CostItemAddOnUID", addon.UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new AddOnCost(job, columnValues, this);
		}

		#endregion

		#region Security Methods

		public override bool HasSecurityFields
		{
			get { return true; }
		}

		#endregion

		#region Upgrade Methods

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2003.2"))
			{
				if (job.NeedsSuppliesCostsShuffle)
				{
					foreach (DataRow row in table.Rows)
					{
						// Moves each IsPercent and Amount pair up two positions, working downward
						// so that no value is overwritten before it is copied. For example, index
						// 75 goes to 77. The two freed positions are then cleared.
						for (int i = 108; i >= 77; i--)
						{
							row["_IsPercent@" + i] = row["_IsPercent@" + (i - 2)];
							row["_Amount@" + i] = row["_Amount@" + (i - 2)];
						}
						//clear shuffled values
						row["_IsPercent@75"] = false;
						row["_IsPercent@76"] = false;
						row["_Amount@75"] = 0.0;
						row["_Amount@76"] = 0.0;
					}
				}
			}
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "16.0.0.25"))//creates addoncosts for each addon
			{
				// Adds one billing AddOnCost row with a new UID for each existing add-on row.
				// Columns other than UID, IsBilling and CostItemAddOnUID are not set here.
				foreach (DataRow existingAddOnCost in table.DataSet.Tables["CostItemAddOns"].Rows)
				{
					DataRow newAddOnCost = table.NewRow();
					newAddOnCost["UID"] = Guid.NewGuid();
					newAddOnCost["IsBilling"] = 1;
					newAddOnCost["CostItemAddOnUID"] = existingAddOnCost["UID"];
					table.Rows.Add(newAddOnCost);
				}
			}
		}
		#endregion

		#region Commands

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(CostItemAddOn addon, bool isBilling)
			{
				// These are the key columns for matching: a null add-on matches Guid.Empty.
				mColumnValues["CostItemAddOnUID"] = addon == null ? Guid.Empty : addon.UID;
				mColumnValues["IsBilling"] = isBilling;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private CostItemAddOn mAddon;
			private bool mIsBilling;

			public CreateCommand(Job job, CostItemAddOn addon, bool isBilling)
			{
				mJob = job;
				mAddon = addon;
				mIsBilling = isBilling;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// With no add-on, this uses the constructor that skips Init, so no costs are
				// computed.
				if (mAddon == null)
					return new AddOnCost(mJob, (AddOnCostFactory)factory);
				return new AddOnCost(mJob, mAddon, mIsBilling, (AddOnCostFactory)factory);
			}

			/// <summary>
			/// Creation always builds a new object instead of returning a match from GetCommand.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get { return true; }
			}
		}

		#endregion
	}
}
