using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	#region CostItemFactory
	/// <summary>
	/// This class provides all the service logic for the benefiting
	/// business object CostItem.  The object passed back from methods
	/// calls to create and get objects from this factory class is of type
	/// BusinessObject.  Because the CostItem class inherits
	/// BusinessObject, the handles can be safely cast from the generic
	/// BusinessObject to CostItem.
	/// </summary>
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		#region MergeCostItemInfo Class

		public partial class MergeCostItemInfo
		{
			/// <summary>
			/// An empty list leaves both totals at zero, so zero is copied and Duration becomes
			/// zero.
			/// </summary>
			public void CopyProductionInfo(List<CostItem> subCostItems)
			{
				double duration = 0.0;
				double productionDriverValue = 0.0;
				string nonDuration = Enum.GetName(typeof(CostItem.ProductionDrivers), 0);

				foreach (CostItem ci in subCostItems)
				{
					// The driver at enum position zero is read from every sub item, whatever
					// production driver the merge uses.
					object opValue = ci.GetColumnValue(nonDuration);
					double DriverValue = GetFactory().GetDouble(opValue);

					// Without total duration, the sub item with the largest non-duration driver
					// wins and its production value is kept, e.g. values 4, 9 and 6 keep the item
					// with 9.
					if (!UseTotalDuration)
					{
						if (DriverValue > productionDriverValue)
						{
							productionDriverValue = DriverValue;
							object productionValue = ci.GetColumnValue(ProductionDriverName);
							duration = GetFactory().GetDouble(productionValue);
						}
					}
					else
					{
						// With total duration, driver values add up, e.g. 4 + 9 + 6 = 15;
						// production values add only when all subs share the driver.
						productionDriverValue += DriverValue;

						if (HasSameProductionDriver)
						{
							object productionValue = ci.GetColumnValue(ProductionDriverName);
							duration += GetFactory().GetDouble(productionValue);
						}
					}
				}

				// Duration always takes the driver total or maximum, not the summed production
				// values.
				Duration = productionDriverValue;
				
				// When the drivers differ, the driver value is copied in place of a production
				// value.
				var copiedValue = HasSameProductionDriver
					? duration
					: productionDriverValue;
				
				// Overwritten rather than added so the method can run again without a duplicate
				// key error.
				if (mCopiedFields.ContainsKey(ProductionDriver))
				{
					mCopiedFields[ProductionDriver] = copiedValue;
				}
				else
				{
					mCopiedFields.Add(ProductionDriver, copiedValue);
				}
			}

			public void SetSuperirorProduction(CostItem costItem)
			{
				// Needs a public settable property whose name matches ProductionDriverName and
				// whose type takes the stored double, or reflection throws.
				costItem.GetType().GetProperty(ProductionDriverName).SetValue(costItem, mCopiedFields[ProductionDriver]);
			}

			public void CopyFieldsInfo(CostItem subCostItem, List<string> fieldsToCopy)
			{
				foreach(string fieldToCopy in fieldsToCopy)
				{
					// Add throws on a field already copied, so each field can be copied once
					// between calls to Clear.
					mCopiedFields.Add(fieldToCopy, subCostItem.GetColumnValue(fieldToCopy));
				}
			}

			public void SetSuperiorFields(CostItem costItem, List<string> fieldsToCopy)
			{
				foreach(string fieldToCopy in fieldsToCopy)
				{
					// Each field must have been copied first and must name a public settable
					// property of CostItem.
					costItem.GetType().GetProperty(fieldToCopy).SetValue(costItem, mCopiedFields[fieldToCopy]);
				}
			}

			/// <summary>
			/// Resets the production and wage settings and the copied values; other options and
			/// Duration keep their values.
			/// </summary>
			public void Clear()
			{
				CopyProduction = false;
				ProductionDriverName = "";
				ProductionDriver = 0;
				HasSameProductionDriver = false;
				HasSameNonDurationProductionDriver = false;

				CopyWageShiftArrangements = false;
				CopyManHourFactors = false;
				ChangeEmploymentCostDriverToFixed = false;

				mCopiedFields.Clear();
			}

			public MergeCostItemInfo()
			{
			}

			public MergeCostItemInfo(CostItem costItem)
				: this()
			{
				var job = costItem.JobAttachedTo;
				CostItemUID = costItem.UID;
				KeepSuperiorQty = true;
				MergeAwardees = true;
				AppendNotes = true;
				KeepSuperiorUM = true;
				// The job's roll-up setting picks whether sub item durations add up or the largest
				// one is used.
				UseTotalDuration = job.IsScheduleRollUpPlugDaysTotal;
			}

			public bool HasSameProductionDriver { get; set; }
			public bool HasSameNonDurationProductionDriver { get; set; }
			public double Duration { get; set; }
			
			public bool CopyWageShiftArrangements { get; set; }
			public bool CopyManHourFactors { get; set; }
			public bool ChangeEmploymentCostDriverToFixed { get; set; }

			public bool HasAwardedItems { get; set; }
			public bool HasSameMeasurementType { get; set; }
			public bool HasAnySubSameMeasurementType { get; set; }
			public bool HasSameUMSubsDiffParent { get; set; }
			public string Warning { get; set; }
			public Guid CostSourceUID { get; set; }
			public bool ExplodeResourceAssemblies { get; set; }

			public Hashtable mCopiedFields = new Hashtable();
		}
		#endregion

		#region Enums

		/// <summary>
		/// Flags values can be combined, so each must stay a distinct power of two.
		/// </summary>
		[Flags]
		public enum StateChange
		{
			CostsDirty = 0x1,
			CBSCodeObsolete = 0x2,
			SourceItems = 0x4,
			SourceItemsKeepExisting = 0x8,
			SubjectCosts = 0x10,
			PayCosts = 0x20,
			PlugDays = 0x40,
			PlugDaysRecalcChildren = 0x80,
			ScheduleID = 0x100,
			ScheduleDates = 0x200,
			QuantityFlag = 0x400,
			UpdateProduction = 0x800,
			Allocated = 0x1000,
			ManAndEquipmentCount = 0x2000,
		}

		[Flags]
		public enum CostTypes
		{
			None = 0x0,
			Labor = 0x1,
			Equipment = 0x2,
			Material = 0x4,
			Other = 0x8,
		}

		#endregion

		#region Events

		#region LevelChanged
		public delegate void CostItemLevelChangedEventHandler(CostItem costItem, bool indent);
		#endregion

		#region MaintainCBSStructureChanged
		public delegate void MaintainCBSStructureChangedEventHandler(Job job);
		#endregion

		#region CostItemsMoved
		public delegate void CostItemsMovedEventHandler(Job job, ArrayList costItems);
		#endregion

		#region ScheduleProgressUpdated
		public delegate string ScheduleProgressUpdatedEventHandler(Job job, string schedule, CostItem costItem, double percentComplete);
		#endregion

		#region DBETotalCostChangedEventHandler
		public delegate void DBETotalCostChangedEventHandler(DBETotalCostChangedEventArgs e);
		#endregion

		#endregion
	}
	#endregion
	#region CostItemNotesFactory

	public class CostItemNotesFactory : NotesFactory
	{

		private static readonly CostItemNotesFactory mInstance = new CostItemNotesFactory();

		/// <summary>
		/// This method must be called ONCE before any other methods
		/// in the class.  The initialization has been moved to an explicit
		/// method call rather than using the a static constructor.  This allows
		/// much better control over the timing of the initialization and
		/// removes various side effects.
		/// </summary>
		public static void Initialize()
		{
			// Binds the shared instance to the CostItemNotes table; the lookup and create methods
			// depend on it.
			mInstance.Init(new CostItemNotes(), "CostItemNotes");
		}

		/// <summary>
		/// Private so the only instance is the shared one from GetFactory.
		/// </summary>
		private CostItemNotesFactory() { }

		public static CostItemNotesFactory GetFactory()
		{
			return mInstance;
		}

		public CostItemNotes CreateCostItemNotes(Job job)
		{
			// Without a cost item the create command builds an unpaired notes record.
			return CreateCostItemNotes(job, null);
		}

		public CostItemNotes CreateCostItemNotes(Job job, CostItem costItem)
		{
			return (CostItemNotes)CreateNotes(job, costItem);
		}

		public CostItemNotes GetCostItemNotes(Job job, CostItem costItem)
		{
			return (CostItemNotes)GetNotes(job, costItem);
		}

		public CostItemNotes GetCostItemNotes(Job job, Guid UID)
		{
			return (CostItemNotes)GetNotes(job, UID);
		}

		#region Abstract Class Implementations
		protected override Notes CreateNotes(Job job, BusinessObject parent)
		{
			return (Notes)CreateBusinessObject(job, new MyCreateCommand(job, parent),
				new NotesFactory.GetCommand(parent));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CostItemNotes(job, columnValues, this);
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			// This is the first release of wun, which required all CostItemNotes records to have
			// a UID that is not Guid.Empty.  We have to fix up any records we find that do not
			// conform to this rule, however we must be careful not to do anything that would
			// upset the deleted rows.  Another scenario is if the records in the .xml file
			// do not match the records in the database table, this will be detected when
			// the data is actually loaded.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2007.1"))
			{
				// these rows are in the .xml file, but there is no corresponding row
				// in the database.  we use the strategy of marking the rows as deleted, this
				// will work out well for the EndLoadData recognized this scenario.
				ArrayList toDelete = new ArrayList();

				ArrayList sortedCostItemUIDs = null;
				ArrayList unparentedCostItemUIDs = null;
				string costItemTableName = CostItemFactory.GetFactory().TableName;
				foreach (DataRow row in table.Rows)
				{
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						// The cost item UID lists are built lazily on the first live note row, so
						// an upgrade with no live rows skips the scan here and builds the
						// unparented list after the deletions.
						if (sortedCostItemUIDs == null)
						{
							// Initialize sortedCostItemUIDs & unparentedCostItemUIDs
							sortedCostItemUIDs = new ArrayList();
							unparentedCostItemUIDs = new ArrayList();
							DataTable costItemTable = table.DataSet.Tables[costItemTableName];
							if (costItemTable != null)
							{
								foreach (DataRow costItemRow in costItemTable.Rows)
								{
									Guid costItemUID = DataAccessManager.GetSafeDbGuid(costItemRow["UID"]);
									sortedCostItemUIDs.Add(costItemUID);
									// A cost item counts as unparented when no note row points at
									// it, so it gets a fresh notes record below.
									if (table.Select("ParentUID=" + DataAccessManager.PrepForSql(costItemUID)).Length == 0)
									{
										unparentedCostItemUIDs.Add(costItemUID);
									}
								}
							}

							sortedCostItemUIDs.Sort();
						}

						// The UID list is sorted once above so each note row costs one binary
						// search; a null ParentUID, or an orphan one that gives a negative result,
						// has its row dropped.
						if (row.IsNull("ParentUID") || sortedCostItemUIDs.BinarySearch(row["ParentUID"]) < 0)
						{
							// CostItemNotes with ParentUID that is either null or does not point
							// to a valid CostItem.
							toDelete.Add(row);
						}
					}
				}

				// mark the specified notes for deletion
				table.BeginLoadData();
				// Rows are only marked deleted, not removed, so the load step can still match them
				// against the database.
				foreach (DataRow row in toDelete)
				{
					row.Delete();
				}
				table.EndLoadData();

				// Still null only when no live note row was seen; every cost item is then checked
				// here so each one still gets a notes record.
				if (unparentedCostItemUIDs == null)
				{
					unparentedCostItemUIDs = new ArrayList();

					DataTable costItemTable = table.DataSet.Tables[costItemTableName];
					if (costItemTable != null)
					{
						foreach (DataRow costItemRow in costItemTable.Rows)
						{
							Guid costItemUID = DataAccessManager.GetSafeDbGuid(costItemRow["UID"]);
							if (table.Select("ParentUID=" + DataAccessManager.PrepForSql(costItemUID)).Length == 0)
							{
								unparentedCostItemUIDs.Add(costItemUID);
							}
						}
					}
				}

				// create a CostItemNotes record for each CostItem that has no Notes record
				if (unparentedCostItemUIDs.Count > 0)
				{
					table.BeginLoadData();
					foreach (Guid costItemUID in unparentedCostItemUIDs)
					{
						// New rows always get a non-empty UID, the rule this upgrade enforces.
						DataRow row = table.NewRow();
						row["UID"] = Guid.NewGuid();
						row["ParentUID"] = costItemUID;
						table.Rows.Add(row);
					}
					table.EndLoadData();
				}

				// Runs only for data older than the upgrade version; newer data is left as loaded.
				ConvertEmptyStringsToNull(table);
			}
		}
		#endregion

		protected class MyCreateCommand : CreateCommand
		{
			public MyCreateCommand(Job job, BusinessObject parent)
				: base(job, parent)
			{
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				if (this.Parent == null)
				{
					// constructor for "unpaired" cost item notes
					return new CostItemNotes(this.Job, (CostItemNotesFactory)factory);
				}

				// constructor for cost item notes paired with a cost item
				return new CostItemNotes(this.Job, (CostItem)this.Parent, (CostItemNotesFactory)factory);
			}
		}
	}

	#endregion
}
