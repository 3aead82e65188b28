/*
 * Exposes a single shared factory that creates, finds and upgrades the rate ranges belonging to a
 * rate master. Lookups go through a GetCommand keyed by master UID, BeginRange and EndRange, with
 * EndRange converted to its stored form. RateRange objects are built by CreateCommand or from
 * stored column values. The factory hides the new, cut and paste actions and aborts row creation
 * started from the EndRange or Rate column or from no column. UpgradeData rewrites older saved
 * tables: it removes ranges with no master, re-stores infinite EndRange values, and makes each
 * range begin where the previous one ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.SecurityServices;

namespace TalvoNix.CostItemServices
{
	public partial class RateRangeFactory : BusinessObjectFactory
	{
		#region Constructors
		/// <summary>
		/// Registers the shared instance under the name "RateRange" with a prototype RateRange;
		/// GetFactory hands back that same instance.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new RateRange(), "RateRange");
		}

		/// <summary>
		/// Prevent outside instantiation.
		/// </summary>
		private RateRangeFactory()
		{}
		
		public static RateRangeFactory GetFactory()
		{
			return mInstance;
		}
		#endregion Constructors

		#region BusinessObjectFactory Overrides

		public override bool HasSecurityFields { get { return true; } }

		/// <summary>
		/// Hides the EditNew, EditCut and EditPaste actions. For any other action, isVisible keeps
		/// whatever value the caller passed in.
		/// </summary>
		protected override void VerifyIsActionVisible(
			SecurityServices.Action action,
			bool isDetail,
			InterfaceFlags chosenInterface,
			ref bool isVisible)
		{
			if (action.Identifier == "EditNew" ||
				action.Identifier == "EditCut" ||
				action.Identifier == "EditPaste")
			{
				isVisible = false;
			}
		}

		// This flag determines whether value conversion should take
		// place when the UnitConversionServices.ConversionChanged event
		// is raised.
		public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{
			get { return false; }
		}

		protected override BusinessObject CreateExistingBusinessObject(
			Job job, 
			object [] columnValues)
		{
			return new RateRange(job, columnValues, this);
		}
		
		protected override BusinessObject CreateDefaultBusinessObject(
			Job job)
		{
			// The default object has an empty master UID and zero for its begin, end and rate.
			return CreateRateRange(job, System.Guid.Empty, 0, 0, 0);
		}

		/// <summary>
		/// Sets aborted when the column driving creation is EndRange, Rate or null, so creation
		/// started from those columns stops. It returns no pre-created objects in every case.
		/// </summary>
		protected override List<BusinessObject> PreCreateBusinessObjects(
			Job job,
			ArrayList defaultParents,
			string columnName,
			ref object proposedValue,
			out bool aborted)
		{
			Debug.Assert(!(columnName == "EndRange" && proposedValue is double),
				"EndRange is stored as an int and should not be set using a double.");
			aborted = (columnName == "EndRange" || 
				columnName == "Rate" ||
				columnName == null);

			return null;
		}

		#endregion

		#region Public

		/// <summary>
		/// The create command builds the object, and the get command, keyed on the same master,
		/// begin and end values, finds an existing match.
		/// </summary>
		public RateRange CreateRateRange(
			Job job, System.Guid rateMasterUid, double beginRange, double endRange, double rate) 
		{
			return (RateRange) CreateBusinessObject(job, 
				new CreateCommand(job, rateMasterUid, beginRange, endRange, rate),
				new GetCommand(rateMasterUid, beginRange, endRange));
		}

		public RateRange GetRateRange(Job job, System.Guid rateMasterUid, double beginRange, double endRange)
		{
			return (RateRange) GetBusinessObject(job, new GetCommand(rateMasterUid, beginRange, endRange));
		}

		public RateRange GetRateRange(Job job, System.Guid UID)
		{
			return (RateRange) GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Copies the master's ranges into a new list, so sorting it leaves the factory's own
		/// collection order untouched.
		/// </summary>
		public ArrayList GetRateRanges(Job job, System.Guid rateMasterUid) 
		{
			ArrayList rateRanges = new ArrayList(GetBusinessObjects(job, "RateMasterUID", rateMasterUid));
			rateRanges.Sort(); // calls RateRange.CompareTo.
			return rateRanges;
		}
		
		/// <summary>
		/// Uses the cost item's default bond rate table as the master. Unlike the overload above,
		/// the result is not sorted.
		/// </summary>
		public RateRange [] GetRateRanges(Job job, CostItem bondCostItem) 
		{
			Guid rateMasterUid = bondCostItem.DefaultBondRateTable;
			return (RateRange [])
				GetBusinessObjects(job, "RateMasterUID", rateMasterUid).ToArray(typeof(RateRange));
		}

		/// <summary>
		/// Overwrites the EndRange and Rate of the last range in BeginRange order and adds no new
		/// range. For example, ranges starting at 0 and 100 with upperBound 500 end up with the
		/// second range reaching 500. An empty table is left unchanged.
		/// </summary>
		public void AppendNewRate(Job job, System.Guid rateMasterUid, double upperBound, double rate)
		{
			ArrayList rateRanges = GetRateRanges(job, rateMasterUid);
			if (rateRanges.Count > 0)
			{
				RateRange lastRange = (RateRange) rateRanges[rateRanges.Count - 1];
				lastRange.EndRange = upperBound;
				lastRange.Rate = rate;
			}
		}

		public override string ToString()
		{
			return "Bond Rate Layer";
		}

		/// <summary> The RateTableController will set this property when it is about to
		/// delete all objects from the factory. Otherwise the factory will not allow the
		/// last rate range to be deleted because the rate table cannot be empty. This property
		/// should never be set to true outside of the RateTableController and should always
		/// be reset to false immediately after its use.</summary>
		public bool DeleteBypassMode
		{
			get { return mDeleteBypassMode; }
			set { mDeleteBypassMode = value; }
		}
		#endregion Public
		
		#region Message Handling

		protected override void UpgradeData(
			Job job,
			string originalVersionNumber,
			bool isInternalRelease,
			DataTable table)
		{
			// For older jobs, this deletes ranges whose RateMasterUID matches no row in the rate
			// master table. It also rewrites EndRange values still held as a double infinity into
			// their storage form.
			if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(
				job.OriginalVersionNumber, "2006.2"))
			{
				DataTable rateMasterTable =
					table.DataSet.Tables[RateMasterFactory.GetFactory().TableName];

				ArrayList orphans = new ArrayList();

				foreach (DataRow row in table.Rows)
				{
					// Rows already deleted or detached are skipped, since reading their columns
					// would fail.
					if (row.RowState == DataRowState.Deleted ||
						row.RowState == DataRowState.Detached)
					{
						continue;
					}

					DataRow rateMasterRow = rateMasterTable.Rows.Find(row["RateMasterUID"]);
					if (rateMasterRow == null)
					{
						orphans.Add(row);
					}
					else 
					{
						double infinity = double.PositiveInfinity;
						// double.Equals(object) is true only for a boxed double equal to infinity,
						// so values already converted for storage are left alone.
						if (infinity.Equals(row["EndRange"]))
						{
							row["EndRange"] = RateRange.ConvertEndRangeForStorage(
								double.PositiveInfinity);
						}
					}
				}

				// Deletion happens after the loop, so table.Rows is never changed while it is
				// being enumerated.
				foreach (DataRow row in orphans) 
				{
					row.Delete();
				}
			}

			if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(
				job.OriginalVersionNumber, "2007.1"))
			{
				foreach (DataRow row in table.Rows)
				{
					if (row.RowState == DataRowState.Deleted ||
						row.RowState == DataRowState.Detached)
					{
						continue;
					}
					double infinity = double.PositiveInfinity;
					if (infinity.Equals(row["EndRange"]))
					{
						row["EndRange"] = RateRange.ConvertEndRangeForStorage(
							double.PositiveInfinity);
					}
				}
			}

			// Re-chains the ranges so they leave no gaps or overlaps. For example, ranges 0–100,
			// 90–200 and 210–end become 0–100, 100–200 and 200–end.
			if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber,
				"10.0"))
			{
				// Get all the RateRange records for each RateTable. Then, for each
				// RateTable, sort the RateRanges by BeginRange. For each RateRange
				// after the first, force its BeginRange == the EndRange of the
				// previous RateRange.
				DataRow[] rows = table.Select(string.Empty, "RateMasterUID, BeginRange");
				if (rows.Length > 0)
				{
					// Group the rows by RateMasterUID.
					Dictionary<Guid, List<DataRow>> rateMasterUidToRows =
						new Dictionary<Guid, List<DataRow>>();
					foreach (DataRow row in rows)
					{
						Guid rateMasterUid = DataAccessManager.GetSafeDbGuid(row["RateMasterUID"]);
						List<DataRow> rowsByRateMasterUid;
						// Groups rows by master UID, creating each group's list the first time its
						// UID is seen.
						if (rateMasterUidToRows.TryGetValue(rateMasterUid, out rowsByRateMasterUid) &&
							rowsByRateMasterUid != null)
						{
							// Found.
						}
						else
						{
							rowsByRateMasterUid = new List<DataRow>();
							rateMasterUidToRows[rateMasterUid] = rowsByRateMasterUid;
						}
						rowsByRateMasterUid.Add(row);
					}

					// Fix all rows so that the BeginRange for each range after the
					// first within each group equals the EndRange of the previous
					// range.
					foreach (Guid rateMasterUid in rateMasterUidToRows.Keys)
					{
						List<DataRow> rowsByRateMasterUid = rateMasterUidToRows[rateMasterUid];
						// A group with a single range has no previous range to chain to.
						if (rowsByRateMasterUid.Count <= 1)
						{
							continue;
						}
						// Sorting again by BeginRange, read through GetSafeDbDouble, fixes the
						// order used for chaining within each group.
						rowsByRateMasterUid.Sort(RateRangeRowComparer.Instance);
						for (int i = 1; i < rowsByRateMasterUid.Count; i++)
						{
							DataRow previousRow = rowsByRateMasterUid[i - 1];
							// Only BeginRange is rewritten. Each EndRange and Rate keeps its
							// stored value.
							rowsByRateMasterUid[i]["BeginRange"] = previousRow["EndRange"];
						}
					}
				}
			}
		}
		#endregion Message Handling
		#region Private

		/// <summary>
		/// Orders rows by BeginRange read as a double. A null row sorts before any non-null row.
		/// </summary>
		private class RateRangeRowComparer : IComparer<DataRow>
		{
			public RateRangeRowComparer()
			{}

			public static readonly RateRangeRowComparer Instance = new RateRangeRowComparer();

			public int Compare(DataRow x, DataRow y)
			{
				if (ReferenceEquals(x, y))
				{
					return 0;
				}
				else if (x == null)
				{
					return -1;
				} 
				else if (y == null)
				{
					return 1;
				}

				return DataAccessManager.GetSafeDbDouble(x["BeginRange"]).CompareTo(
					DataAccessManager.GetSafeDbDouble(y["BeginRange"]));
			}
		}

		#endregion

		#region Classes and Structs
		/// <summary>
		/// Holds the values for one new range until the factory asks for the object. The factory
		/// passed in is cast to RateRangeFactory.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			public CreateCommand(Job job, System.Guid rateMasterUID, double beginRange, double endRange, double rate)
			{
				mJob = job;
				mBeginRange = beginRange;
				mEndRange = endRange;
				mRate = rate;
				mRateMasterUID = rateMasterUID;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new RateRange(mJob, (RateRangeFactory) factory, mRateMasterUID, mBeginRange, mEndRange, mRate);
			}

			private Job mJob;
			private double mBeginRange;
			private double mEndRange;
			private double mRate;
			private System.Guid mRateMasterUID;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(System.Guid rateMasterUID, double beginRange, double endRange)
			{
				mColumnValues["RateMasterUID"] = rateMasterUID;
				mColumnValues["BeginRange"] = beginRange;
				// EndRange goes through ConvertEndRangeForStorage so that the lookup key matches
				// the form EndRange has in the table.
				mColumnValues["EndRange"] = RateRange.ConvertEndRangeForStorage(endRange);
			}
		}
		#endregion Classes and Structs
		#region Fields

		/// <summary> When true, all rate range objects will be deleted by this factory.
		/// Typically set when the user is going to switch back to the fixed bond rate
		/// type. </summary>
		private bool mDeleteBypassMode;

        /// <summary>Column names for use in user error prompts.</summary>
        protected struct ErrorPromptColumnNames
        {
            public string BeginRangeDisplayName;
            public string EndRangeDisplayName;
            public string RateDisplayName;

            public ErrorPromptColumnNames(string beginRangeDisplayName,
                string endRangeDisplayName, string rateDisplayName)
            {
                this.BeginRangeDisplayName = beginRangeDisplayName;
                this.EndRangeDisplayName = endRangeDisplayName;
                this.RateDisplayName = rateDisplayName;
            }
        }

		/// <summary>
		/// Created once when the type is first used and shared by every caller of GetFactory.
		/// </summary>
		private static readonly RateRangeFactory mInstance = new RateRangeFactory();

		#endregion Fields
	}
}
