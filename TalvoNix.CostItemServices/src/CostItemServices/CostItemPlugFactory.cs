/*
 * Creates, looks up and upgrades plug records that belong to cost items, through one shared
 * factory instance that the base factory drives with command objects and version-aware upgrade
 * hooks. Upgrades rewrite plug rows in place: one step shifts stored plug values up two slots,
 * another deletes duplicate plugs so each cost item keeps one. Unit-of-measure lookups fall back
 * from the plug row to its cost item row. Two serializable carriers hold a cost item's schedule
 * values and schedule relations, and a cost segment type picks its display title from three fixed
 * descriptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;

namespace TalvoNix.CostItemServices
{
	public class CostItemPlugFactory : BusinessObjectFactory, IDirtyManager
	{
		/// <summary>
		/// The only instance; the constructor is private, so every caller shares it through
		/// GetFactory.
		/// </summary>
		private static readonly CostItemPlugFactory mInstance = new CostItemPlugFactory();

		public static void Initialize()
		{
			// Passes a prototype plug and the table name to the base Init; GetFactory returns the
			// same instance whether or not this has run.
			mInstance.Init(new CostItemPlug(), "CostItemPlugs");
		}

		private CostItemPlugFactory()
		{
		}

		public static CostItemPlugFactory GetFactory()
		{
			return mInstance;
		}

		public override Type GetEnumeration(string columnName)
		{
			switch (columnName)
			{
                // Lets the base factory treat this column as an enumeration of BillingInfoDrivers;
                // every other column falls through to the base mapping.
                case "BillingInfoDriver":
                    return typeof(BillingInfoDrivers);
				default:
					return base.GetEnumeration(columnName);
			}
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return this.CreateCostItemPlug(job); 
		}

		public CostItemPlug CreateCostItemPlug(Job job)
		{
            // With a null cost item, CreateCommand builds an unattached plug and GetCommand seeds
            // CostItemUID as Guid.Empty.
            return (CostItemPlug)CreateBusinessObject(job, new CreateCommand(job, null), new GetCommand(null));
		}

		public CostItemPlug CreateCostItemPlug(Job job, CostItem costItem)
		{
            return (CostItemPlug)CreateBusinessObject(job, new CreateCommand(job, costItem), new GetCommand(costItem));	
		}

		public CostItemPlug GetCostItemPlug(Job job, CostItem costItem)
		{
            // Looks up by the CostItemUID column; a null cost item passes a null key instead of
            // reading UID.
            return (CostItemPlug)GetBusinessObject(job, "CostItemUID", costItem == null ? null : (object)costItem.UID);
		}

		public CostItemPlug GetCostItemPlug(Job job, Guid UID)
		{
            return (CostItemPlug)GetBusinessObject(job, UID);
        }

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemPlug(job, columnValues, this);
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// Added plug values to shuffle
			if (TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2003.2"))
			{
				if (job.NeedsSuppliesCostsShuffle)
				{
					foreach (DataRow row in table.Rows)
					{
						// Shifts slots 75 to 106 up by two, so the old 75 lands in 77 and the old
						// 106 in 108, and the old 107 and 108 are overwritten. The loop runs
						// downward so each source slot is read before it is written.
						for (int i = 108; i >= 77; --i)
							row["_PlugValue@" + i.ToString()] = row["_PlugValue@" + (i - 2).ToString()];

						// The two freed slots start at zero.
						row["_PlugValue@75"] = 0.0;
						row["_PlugValue@76"] = 0.0;
					}
				}
			}

			// Upgrade to ignore actual duplicate CostItemPlugs on Cost Items.  
			// Reason: we don't want to double count costs, it's too confusing.  
			// Only keep 1 actual duplicate and set it to the plug value closest to the unit cost.
			// If the user manually did this back in the day, the unit cost as well as the plug values 
			// should be identical anyway, but this is a guarantee.
			if (TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2008.2"))
			{
				Dictionary<Guid, List<DataRow>> rowsByCostItemUid = new Dictionary<Guid, List<DataRow>>();
				foreach (DataRow row in table.Rows)
				{
					// Rows already detached or deleted are left out, so they neither count as
					// duplicates nor get deleted again.
					if (row.RowState == DataRowState.Detached || row.RowState == DataRowState.Deleted)
						continue;

					Guid costItemUid = DataAccessManager.GetSafeDbGuid(row["CostItemUID"]);
					List<DataRow> rows;
					// Makes a list for a cost item the first time it is seen, or if a null list
					// was stored.
					if (!rowsByCostItemUid.TryGetValue(costItemUid, out rows) || rows == null)
					{
						rows = new List<DataRow>();
						rowsByCostItemUid[costItemUid] = rows;
					}

					rows.Add(row);
				}

				List<Guid> costItemUidsWithDuplicates;
				// ReSharper disable once RedundantAssignment  - code consistency between upgrade steps
				costItemUidsWithDuplicates = new List<Guid>();
				foreach (KeyValuePair<Guid, List<DataRow>> kvp in rowsByCostItemUid)
				{
					// A cost item with one plug needs no change.
					if (kvp.Value.Count <= 1)
						continue;

					costItemUidsWithDuplicates.Add(kvp.Key);
				}

				if (costItemUidsWithDuplicates.Count > 0)
				{
					// Reads the cost item table from the same DataSet, so unit costs come from the
					// data being upgraded.
					DataTable costItemsTable = table.DataSet.Tables[CostItemFactory.GetFactory().TableName];
					foreach (Guid costItemUid in costItemUidsWithDuplicates)
					{
						// Rows.Find searches by the cost item table's primary key; a cost item
						// that is missing or deleted leaves its plugs as they are.
						DataRow costItemRow = costItemsTable.Rows.Find(costItemUid);
						if (costItemRow == null || costItemRow.RowState == DataRowState.Detached || costItemRow.RowState == DataRowState.Deleted)
							continue;

						double unitCost = DataAccessManager.GetSafeDbDouble(costItemRow["UnitCost"]);

						double minimumDifferenceFromUnitCost = double.MaxValue;
						DataRow rowWithMinimumDifferenceFromUnitCost = null;

						List<DataRow> rowsForCostItem = rowsByCostItemUid[costItemUid];
						foreach (DataRow row in rowsForCostItem)
						{
							// Slot 0 is the value compared with the cost item's unit cost.
							double actualValue = DataAccessManager.GetSafeDbDouble(row["_PlugValue@0"]);
							double differenceFromUnitCost = Math.Abs(unitCost - actualValue);
							// Strict less-than keeps the first row on a tie. Example: unit cost 10
							// with plug values 9, 12 and 10.5 gives differences 1, 2 and 0.5, so
							// the 10.5 row is kept.
							if (differenceFromUnitCost < minimumDifferenceFromUnitCost)
							{
								minimumDifferenceFromUnitCost = differenceFromUnitCost;
								rowWithMinimumDifferenceFromUnitCost = row;
							}
						}

						foreach (DataRow row in rowsForCostItem)
						{
							if (row != rowWithMinimumDifferenceFromUnitCost)
							{
								// Delete only marks each row as deleted, and the loop walks a
								// separate list, so the table's row collection is not changed
								// while it is being enumerated.
								row.Delete();
							}
						}
					}
				}
			}
		}

		protected override BusinessObjectFactory GetUnitOfMeasureProviderFactory(string originalVersionNumber, string columnName)
		{
			// Data older than 2003.2, or data that needs no unit-of-measure upgrade, takes its
			// unit of measure from the cost item factory; otherwise the plug factory supplies it.
			if (TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2003.2") || !this.NeedsUnitOfMeasureUpgrade(originalVersionNumber))
				return CostItemFactory.GetFactory();

			return this;
		}

		protected override Guid GetStoredUnitOfMeasureUID(DataTable table, DataRow row, string originalVersionNumber, string columnName)
		{
			Guid uid = Guid.Empty;
			// Reads the plug row's own stored unit only when this factory is the provider.
			if (this.GetUnitOfMeasureProviderFactory(originalVersionNumber, columnName) == this)
				uid = base.GetStoredUnitOfMeasureUID(table, row, originalVersionNumber, columnName);

			// An empty result, including the case where the own column was skipped, falls back to
			// the unit stored on the cost item that CostItemUID points to.
			if (uid == Guid.Empty)
				uid = base.GetStoredUnitOfMeasureUID(CostItemFactory.GetFactory(), "CostItemUID", row, originalVersionNumber);

			return uid;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(CostItem costItem)
			{
				// Seeds the CostItemUID lookup value, with Guid.Empty standing for no cost item.
				this.mColumnValues["CostItemUID"] = costItem == null ? Guid.Empty : costItem.UID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private CostItem mCostItem;

			public CreateCommand(Job job, CostItem costItem)
			{
				this.mJob = job;
				this.mCostItem = costItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Chooses the CostItemPlug constructor by whether a cost item was given; the
				// factory argument is cast, so it must be a CostItemPlugFactory.
				if (this.mCostItem == null)
					return new CostItemPlug(this.mJob, (CostItemPlugFactory)factory);

				return new CostItemPlug(this.mJob, this.mCostItem, (CostItemPlugFactory)factory);
			}
		}
	}

	// This is just a simple Serializable class that's used to hold schedule data pulled from P6 for a specific cost item.
	// This is done so that multiple cost items can be updated simultaneously without jumping back & forth from P6 to Bid Build to get that info.
	[Serializable]
	public class CostItemScheduleData
	{
		/// <summary>
		/// Gives each array slot its column name: index 0 is Description and index 13 is
		/// ScheduleID, matching the indexes the setters use.
		/// </summary>
		public static readonly string[] ColumnNames = new[] { "Description", "SchedulePlugDays", "Days", "PlugDays", "Start", "Finish", "EarlyStart", "EarlyFinish", "LateStart", "LateFinish", "ActualStart", "ActualFinish", "WorkHoursPerDaySchedule", "ScheduleID" };

		private Guid mCostItemUID;
		private object[] mValues;
		/// <summary>
		/// Keeps track of which slots were set, so a slot set to null, such as a null description,
		/// still counts as having a value.
		/// </summary>
		private bool[] mHasValues;

		public double PercentComplete { get; set; }

		public CostItemScheduleData(Guid costItemUID)
		{
			this.mCostItemUID = costItemUID;

			this.mValues = new object[CostItemScheduleData.ColumnNames.Length];
			this.mHasValues = new bool[CostItemScheduleData.ColumnNames.Length];

			// NaN means that no percent complete was supplied.
			this.PercentComplete = Double.NaN;
		}

		public void SetDescription(string description)
		{
			if (description != null)
				description = description.Trim();
			this.mValues[0] = description;
			this.mHasValues[0] = true;
		}

		public void SetSchedulePlugDays(bool schedulePlugDays)
		{
			this.mValues[1] = schedulePlugDays;
			this.mHasValues[1] = true;
		}

		public void SetDays(double days)
		{
			this.mValues[2] = days;
			this.mHasValues[2] = true;
		}

		public void SetPlugDays(double plugDays)
		{
			this.mValues[3] = plugDays;
			this.mHasValues[3] = true;
		}

		public void SetStart(DateTime start)
		{
			this.mValues[4] = start;
			this.mHasValues[4] = true;
		}

		public void SetFinish(DateTime finish)
		{
			this.mValues[5] = finish;
			this.mHasValues[5] = true;
		}

		public void SetEarlyStart(DateTime start)
		{
			this.mValues[6] = start;
			this.mHasValues[6] = true;
		}

		public void SetEarlyFinish(DateTime finish)
		{
			this.mValues[7] = finish;
			this.mHasValues[7] = true;
		}

		public void SetLateStart(DateTime start)
		{
			this.mValues[8] = start;
			this.mHasValues[8] = true;
		}

		public void SetLateFinish(DateTime finish)
		{
			this.mValues[9] = finish;
			this.mHasValues[9] = true;
		}

		public void SetActualStart(DateTime start)
		{
			this.mValues[10] = start;
			this.mHasValues[10] = true;
		}

		public void SetActualFinish(DateTime finish)
		{
			this.mValues[11] = finish;
			this.mHasValues[11] = true;
		}

		public void SetWorkHoursPerDaySchedule(double workHoursPerDaySchedule)
		{
			this.mValues[12] = workHoursPerDaySchedule;
			this.mHasValues[12] = true;
		}

		public void SetScheduleID(string scheduleID)
		{
			this.mValues[13] = scheduleID;
			this.mHasValues[13] = true;
		}

		public Guid CostItemUID
		{
			get { return this.mCostItemUID; }
		}

		public bool HasAnyValues
		{
			// Any real percent complete counts as a value. While it is NaN, the result depends on
			// whether any slot is marked as set.
			get
			{
				if (double.IsNaN(this.PercentComplete))
					return this.mHasValues.Any(x => x);

				return true;
			}
		}

		public bool HasValue(int index)
		{
			// The index must be within ColumnNames; any other index throws
			// IndexOutOfRangeException, as it does in GetValue and RemoveValue.
			return this.mHasValues[index];
		}

		public object GetValue(int index)
		{
			return this.mValues[index];
		}

		public void RemoveValue(int index)
		{
			// Clears both the value and its flag, so the slot no longer counts in HasAnyValues.
			this.mValues[index] = null;
			this.mHasValues[index] = false;
		}
	}

	[Serializable]
	public class CostItemScheduleRelationData
	{
		/// <summary>
		/// Copies the identifiers, relation type and lag from the relation; RelationshipObjectId is
		/// not set here and stays 0 until it is assigned.
		/// </summary>
		public CostItemScheduleRelationData(ScheduleRelation relation)
		{
			this.RelationUID      = relation.UID;
			this.PredecessorUID   = relation.PredecessorUID;
			this.SuccessorUID     = relation.SuccessorUID;
			this.RelationType     = relation.RelationTypeID;
			this.Lag              = relation.Lag;
		}

		public CostItemScheduleRelationData()
		{
		}

		public int    RelationshipObjectId { get; set; }
		public Guid   RelationUID          { get; set; }
       	public Guid   PredecessorUID       { get; set; }
		public Guid   SuccessorUID         { get; set; }
		public ScheduleRelation.RelationType RelationType { get; set; }
		public double Lag                  { get; set; }
    }

	public class CostSegment : BareDescription
	{
		protected internal CostSegment()
		{
		}

		protected internal CostSegment(Job job, string description, CostSegmentFactory factory)
			: base(job, description, factory)
		{
		}

		protected internal CostSegment(Job job, object[] columnValues, CostSegmentFactory factory)
			: base(job, columnValues, factory)
		{
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Finds the segment with the same description in the given job; the parent is not
			// used.
			return CostSegmentFactory.GetFactory().GetCostSegment(job, this.Description);
		}

		public bool IsDirectCost
		{
			// Segment kinds are found by exact, case-sensitive description text, so renaming a
			// stored description changes the result.
			get { return this.Description == "Direct Cost"; }
		}

		public bool IsJobOverhead
		{
			get { return this.Description == "Job Overhead"; }
		}

		public bool IsBusinessOverhead
		{
			get { return this.Description == "Business Overhead"; }
		}

		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// While a filter value is being sought, the raw description is returned, so filters
			// compare the stored text and not the custom title.
			if (columnName == "Description" && !this.IsSeekingFilterValue)
			{
				// The three fixed segments show their custom titles, found by the predefined item
				// IDs; any other description falls through to the base display value.
				if (this.IsDirectCost)
					return CustomTitlesManager.GetPbsDescription((int)PayItemServices.PBSItemFactory.PredefinedID.DirectCost);
				else if (this.IsBusinessOverhead)
					return CustomTitlesManager.GetPbsDescription((int)PayItemServices.PBSItemFactory.PredefinedID.BusinessOverhead);
				else if (this.IsJobOverhead)
					return CustomTitlesManager.GetPbsDescription((int)PayItemServices.PBSItemFactory.PredefinedID.JobOverhead);
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}
	}
}
