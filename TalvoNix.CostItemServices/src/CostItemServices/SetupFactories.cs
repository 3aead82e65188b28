/*
 * Bond rate tables and quantity drivers are defined here as business objects with factories.
 * QuantityDriverFactory looks up four named drivers once per job and caches them in a static
 * dictionary until that job closes. A RateMaster is a named rate table that owns a chain of
 * RateRange tiers, each with a begin, an end and a rate. RateMasterFactory finds tables by name or
 * UID and charges a value tier by tier. Editing a tier keeps the chain contiguous and marks the
 * bond cost items that use the table as dirty. RateRangeFactory.DeleteBypassMode lets a whole
 * table's tiers be removed without the last-row check or neighbour merging.
 */
namespace TalvoNix.CostItemServices
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using TalvoNix.CostItemServices.GUI;
	using TalvoNix.DataAccess;
	using TalvoNix.JobServices;
	using TalvoNix.UserInterface;
	using TalvoNix.UtilityServices.Configuration;

	#region QuantityDriverFactory

	/// <summary>
	/// Singleton factory for quantity driver rows. Besides the base create and get operations, it
	/// hands out the four built-in drivers "Fixed", "Superior CI", "Pay Item" and "Roll Up", which
	/// are found by their stored description.
	/// </summary>
	public class QuantityDriverFactory : BareDescriptionFactory
	{
		/// <summary>
		/// Private so that the static mInstance stays the only instance.
		/// </summary>
		private QuantityDriverFactory()
		{
		}

		/// <summary>
		/// Must run before GetFactory is used. It binds the prototype object and the
		/// "QuantityDrivers" table, then maps each stored English description to its localized UI
		/// text. The array alternates stored value and display text.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new QuantityDriver(), "QuantityDrivers");
			mInstance.AddLocalizedColumnValues("Description", new string[] {"Fixed",        UIContent.QuantityDriverDescriptionFixed,
																			"Superior CI",  UIContent.QuantityDriverDescriptionSuperiorCostItem,
																			"Pay Item",     UIContent.QuantityDriverDescriptionPayItem,
                                                                            "Roll Up",      UIContent.QuantityDriverDescriptionRollUp});
		}

		public static QuantityDriverFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Drops the cached driver set before the base handling runs. Without this, the static
		/// dictionary would keep the closed job and its drivers alive.
		/// </summary>
		public override void HandleJobClosing(Job job)
		{
			mPredefinedDrivers.Remove(job);
			base.HandleJobClosing(job);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateQuantityDriver(job, "");
		}

		public QuantityDriver CreateQuantityDriver(Job job, string description)
		{
			// Passes both a create command and a description-keyed get command to the base
			// CreateBusinessObject.
			return (QuantityDriver)CreateBusinessObject(job, new CreateCommand(job, description), new GetCommand(description));
		}

		public QuantityDriver GetQuantityDriver(Job job, string description)
		{
			return (QuantityDriver)GetBusinessObject(job, "Description", description);
		}

		public QuantityDriver GetQuantityDriver(Job job, Guid UID)
		{
			return (QuantityDriver)GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuantityDriver(job, columnValues, this);
		}

		public QuantityDriver GetFixedQuantityDriver(Job job)
		{
			return GetPredefinedDrivers(job).mFixedDriver;
		}

		public QuantityDriver GetSuperiorCIQuantityDriver(Job job)
		{
			return GetPredefinedDrivers(job).mSuperiorCIDriver;
		}

		public QuantityDriver GetPayItemQuantityDriver(Job job)
		{
			return GetPredefinedDrivers(job).mPayItemDriver;
		}

        public QuantityDriver GetRollUpQuantityDriver(Job job)
        {
            return GetPredefinedDrivers(job).mRollUpDriver;
        }

		/// <summary>
		/// Builds the set for a job on first request with four description lookups, then caches it.
		/// Later calls return the cached objects, so drivers added or renamed afterwards are not
		/// seen until HandleJobClosing clears the entry.
		/// </summary>
		private PredefinedDriversSet GetPredefinedDrivers(Job job)
		{
			PredefinedDriversSet pds;
			if (!mPredefinedDrivers.TryGetValue(job, out pds)) {
				pds = new PredefinedDriversSet();
				pds.mSuperiorCIDriver = GetQuantityDriver(job, "Superior CI");
				pds.mPayItemDriver    = GetQuantityDriver(job, "Pay Item");
				pds.mFixedDriver      = GetQuantityDriver(job, "Fixed");
                pds.mRollUpDriver     = GetQuantityDriver(job, "Roll Up");
				mPredefinedDrivers.Add(job, pds);
			}
			return pds;
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease,
			DataTable table)
		{
			base.UpgradeData(job, originalVersionNumber, isInternalRelease, table);

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "20.2.0.0") &&
                table.Select("Description=" + DataAccessManager.PrepForSql("Roll Up")).Length == 0) {
                DataRow row = table.NewRow();
                row["UID"] = Guid.NewGuid();
                row["Description"] = "Roll Up";
                table.Rows.Add(row);
			}
		}

		private static readonly QuantityDriverFactory mInstance = new QuantityDriverFactory();
        /// <summary>
        /// Static and keyed by Job, so it is shared by every caller in the process. Entries are
        /// added only by GetPredefinedDrivers and removed only by HandleJobClosing.
        /// </summary>
        private static Dictionary<Job, PredefinedDriversSet> mPredefinedDrivers = new Dictionary<Job, PredefinedDriversSet>();

		/// <summary>
		/// Produces a QuantityDriver instead of a plain description object when the base factory
		/// runs the command.
		/// </summary>
		private class CreateCommand : BareDescriptionFactory.CreateCommand
		{
			public CreateCommand(Job job, string description) : base (job, description)
			{
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new QuantityDriver(GetJob(), GetDescription(), (QuantityDriverFactory)factory);
			}
		}

		/// <summary>
		/// Plain holder for one job's four predefined drivers. It is filled once in
		/// GetPredefinedDrivers.
		/// </summary>
		private class PredefinedDriversSet
		{
			public QuantityDriver mSuperiorCIDriver;
			public QuantityDriver mPayItemDriver;
			public QuantityDriver mFixedDriver;
            public QuantityDriver mRollUpDriver;
		}
	}

	#endregion

	#region RateMaster

	[Serializable]
	public class RateMaster : BusinessObject
	{
		/// <summary>
		/// The name of the built-in table. It is compared case-insensitively by IsReservedTable and
		/// is the fallback in RateMasterFactory.GetDefaultRateMaster.
		/// </summary>
		public const string ReservedTableName = "No Bond Required";

		#region Constructors

		/// <summary>
		/// Parameterless form, used as the prototype passed to RateMasterFactory.Init.
		/// </summary>
		protected internal RateMaster()
		{
		}

		protected override void Dispose()
		{
			base.Dispose();
		}

		protected internal RateMaster(Job job, RateMasterFactory factory, string tableName) : base(job, factory)
		{
			SetColumnValueDirect("TableName", tableName);
		}

		protected internal RateMaster(Job job, object[] columnValues, RateMasterFactory factory)
			: base(job, columnValues, factory)
		{
		}

		public override System.Type GetRecordDialogType()
		{
			return typeof(BondRateNewTableDialog);
		}
		#endregion

		#region BusinessObject Overrides

		/// <summary>
		/// The reserved table's name is locked whatever the input source, because lookups by
		/// ReservedTableName depend on it.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			if ((columnName == "TableName") && IsReservedTable) {
				return true;
			}
			return base.IsColumnReadOnly(columnName, inputSource);
		}

		/// <summary>
		/// Adds a single 0-to-infinity tier at rate 0 if the table has no ranges. This means every
		/// value falls inside some tier. The infinite end is stored as 0 by RateRange's
		/// constructor.
		/// </summary>
		protected override void CreateChildren()
		{
			base.CreateChildren();
			if (RateRanges.Count == 0) {
				RateRangeFactory.GetFactory().CreateRateRange(mJob, UID, 0, double.PositiveInfinity, 0);
			}
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
			CurrencyUID = mJob.DefaultCurrencyUID;
		}

		/// <summary>
		/// The table's rate ranges are its currency-linked objects, so a currency change on the
		/// table reaches them.
		/// </summary>
		protected override ArrayList GetCurrencyLinkedObjects()
		{
			return new ArrayList(RateRanges);
		}
		#endregion

		#region Columns

		[DatabaseColumn("TableName", SqlDbType.NVarChar, 50,
			HumanReadableIndex = 0,
			IsDisplayField = true,
			IsUnique = true,
			IsUniqueDescriptor = true,
			IsLocalized = true)]
		public string TableName
		{
			get
			{
				return GetColumnString("TableName");
			}
			set
			{
				SetColumnValueDirect("TableName", value);
			}
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			IsNullAllowed = false,
			IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				return GetColumnGuid("CurrencyUID");
			}
			set
			{
				SetColumnValueDirect("CurrencyUID", value);
			}
		}

		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8,
			IsDateDefaultNow = true,
			IsReadOnly = true,
			IsDisplayedInLookUpEdit = false)]
		public DateTime LastChanged
		{
			get
			{
				return GetColumnDateTime("LastChanged");
			}
			set
			{
				// Stored as UTC, so a local time passed in is converted first.
				SetColumnValueDirect("LastChanged", value.ToUniversalTime());
			}
		}

		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50,
			IsReadOnly = true,
			IsDisplayedInLookUpEdit = false)]
		public string LastChangedBy
		{
			get
			{
				return GetColumnString("LastChangedBy");
			}
			set
			{
				SetColumnValueDirect("LastChangedBy", value);
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// After stamping itself, it also stamps every bond cost item that references this table.
		/// </summary>
		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			base.UpdateSecurityFields(userName, time);
			foreach (BondCostItem costItem in CostItemFactory.GetFactory().GetBondCostItemsFromRateMaster(mJob, UID)) {
				costItem.UpdateSecurityFields(userName, time);
			}
		}

		public bool IsReservedTable
		{
			get
			{
				// Case-insensitive, so "no bond required" also counts as the reserved table.
				return string.Compare(ReservedTableName, TableName, true) == 0;
			}
		}

		public override bool CanBeDeleted
		{
			get
			{
				return !IsReservedTable;
			}
		}

		/// <summary>
		/// Deletes every owned range with DeleteBypassMode on. This lets RateRange skip the "last
		/// row" check and the neighbour-merging in its own DeleteEx. The finally block clears the
		/// flag even if a delete throws. Returns no post-delete arguments.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			RateRangeFactory factory = RateRangeFactory.GetFactory();
			ArrayList rateRanges = RateRanges;
			if (rateRanges.Count > 0) {
				factory.DeleteBypassMode = true;
				try {
					for (int i = 0; i < rateRanges.Count; i++) {
						((RateRange)rateRanges[i]).Delete(this);
					}
				} finally {
					factory.DeleteBypassMode = false;
				}
			}
			return null;
		}

		public ArrayList RateRanges
		{
			get
			{
				// A deleted table returns BusinessObjectFactory.mEmptyArrayList instead of
				// querying the range factory.
				if (IsDeleted) {
					return BusinessObjectFactory.mEmptyArrayList;
				}
				return RateRangeFactory.GetFactory().GetRateRanges(mJob, UID);
			}
		}

		/// <summary>
		/// The base clone may already have a lone range, such as the 0-to-infinity default from
		/// CreateChildren. That range is removed under bypass mode so the source's ranges are not
		/// mixed with it. Each source range is then cloned inside a batch and re-pointed at the
		/// clone through "RateMasterUID".
		/// </summary>
		public override BusinessObject CloneTo(Job job, bool isMove)
		{
			bool isNew;
			RateMaster clone = (RateMaster)base.CloneTo(job, isMove, out isNew);
			if (clone != null) {
				RateRangeFactory factory = RateRangeFactory.GetFactory();
				ArrayList cloneRanges = clone.RateRanges;
				if ((cloneRanges != null) && (cloneRanges.Count == 1)) {
					factory.DeleteBypassMode = true;
					try {
						((RateRange)cloneRanges[0]).Delete();
					} finally {
						factory.DeleteBypassMode = false;
					}
				}
				factory.BeginBatchOperation(job);
				foreach (RateRange rateRange in RateRanges) {
					rateRange.CloneTo(job, isMove, out isNew, "RateMasterUID", clone);
				}
				factory.EndBatchOperation(job);
			}
			return clone;
		}

		/// <summary>
		/// UIDs differ between jobs, so for another job the matching table is found by TableName.
		/// Returns null if this table is deleted or no table of that name exists there.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			RateMaster likeInstance = null;
			if (!IsDeleted) {
				if (job == mJob) {
					likeInstance = this;
				} else {
					likeInstance = ((RateMasterFactory)mFactory).GetRateMaster(job, TableName);
				}
			}
			return likeInstance;
		}
		#endregion
	}

	#endregion

	#region RateMasterFactory

	public partial class RateMasterFactory : BusinessObjectFactory
	{
		private RateMasterFactory()
		{
		}

		/// <summary>
		/// Registers the "RateMaster" table and localizes the display of the reserved table name.
		/// Must run before GetFactory is used.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new RateMaster(), "RateMaster");
			mInstance.AddLocalizedColumnValues("TableName", new string[] { "No Bond Required", UIContent.RateMasterReservedTableName });
		}

		public static RateMasterFactory GetFactory()
		{
			return mInstance;
		}

        public override bool IsDataCopiedToNewJobs
        {
            get { return true; }
        }

        public override bool HasSecurityFields
        {
            get { return true; }
        }

		/// <summary>
		/// False, so currency-dependent column values are not converted when an exchange rate
		/// changes.
		/// </summary>
		public override bool CanConvertCurrencyDependentColumnValuesWhenRateChanges
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Data older than 2005.2 gets the reserved table if it is missing, stamped with the
		/// current UTC time. Data older than 10.0 that still has the LastUpdate column copies it
		/// into LastChanged. Deleted and detached rows are skipped because reading their values
		/// would throw.
		/// </summary>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease,
										   DataTable table)
		{
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.2") &&
				table.Select("TableName=" + DataAccessManager.PrepForSql("No Bond Required")).Length == 0) {
				DataRow row = table.NewRow();
				row["UID"] = Guid.NewGuid();
				row["TableName"] = "No Bond Required";
				row["LastUpdate"] = GetUTCTime();
				table.Rows.Add(row);
			}

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0") &&
                table.Columns.Contains("LastUpdate")) {
                foreach (DataRow row in table.Rows) {
					if ((row.RowState != DataRowState.Deleted) && (row.RowState != DataRowState.Detached))
						row["LastChanged"] = row["LastUpdate"];
				}
			}
    	}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RateMaster(job, columnValues, this);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateRateMaster(job, string.Empty);
		}

		public RateMaster CreateRateMaster(Job job, string tableName)
		{
			return (RateMaster)CreateBusinessObject(job, new CreateCommand(job, tableName), new GetCommand(tableName));
		}

		public RateMaster GetRateMaster(Job job, string tableName)
		{
			return (RateMaster)GetBusinessObject(job, "TableName", tableName);
		}

        public RateMaster GetRateMaster(Job job, Guid UID)
		{
			return (RateMaster)GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Works on a copy and drops rows with a null or empty name. The i-- keeps the index on the
		/// element that slid into the removed slot. For example, with [A, "", B], B is checked next
		/// instead of being skipped. The result is sorted by TableName.
		/// </summary>
		public ArrayList GetRateMasters(Job job)
		{
			ArrayList rateMasters = new ArrayList(GetBusinessObjects(job));
			for (int i = 0; i < rateMasters.Count; i++) {
				if (string.IsNullOrEmpty(((RateMaster)rateMasters[i]).TableName)) {
					rateMasters.RemoveAt(i--);
				}
			}
			rateMasters.Sort(new BusinessObjectFieldComparer(new string[] { "TableName" }));
			return rateMasters;
		}

		public string[] GetRateMasterNames(Job job)
		{
			List<string> names = new List<string>();
			foreach (RateMaster rateMaster in GetRateMasters(job)) {
				names.Add(rateMaster.TableName);
			}
			return names.ToArray();
		}

		/// <summary>
		/// Tiered charge. Each range whose begin is below rateValue contributes the part of
		/// rateValue that falls inside it, at Rate per 1000. For example, with [0–100000 at 10] and
		/// [100000–∞ at 5], a value of 150000 gives 100000×10/1000 + 50000×5/1000 = 1250. An
		/// open-ended range always uses rateValue − begin. A rateValue of 0 or less gives 0. A null
		/// name or an unknown table throws.
		/// </summary>
		public double GetRateLayerCost(Job job, string tableName, double rateValue)
		{
			if (tableName == null) {
				throw new ArgumentNullException("The rate table name is null.");
			}
			RateMaster rm = GetRateMaster(job, tableName);
			if (rm == null) {
				throw new ArgumentException(string.Format("The table name -> {0} was not found in the rate table list.", tableName));
			}
			ArrayList rateRanges = RateRangeFactory.GetFactory().GetRateRanges(job, rm.UID);
			double total = 0.0;
			for(int i = 0; i < rateRanges.Count; i++) {
				RateRange rr = (RateRange) rateRanges[i];
				if (rateValue > rr.BeginRange) {
					double amount = 0.0;
					if (rateValue > rr.EndRange) {
						amount = rr.EndRange - rr.BeginRange;
					} else {
						amount = rateValue - rr.BeginRange;
					}
					total += (rr.Rate / 1000.0) * amount;
				}
			}
			return total;
		}

		/// <summary>
		/// Resolves the table through GetDefaultRateMaster. It throws only when neither the item's
		/// table nor the reserved table exists.
		/// </summary>
		public double GetRateLayerCost(Job job, double rateValue, CostItem bondCostItem)
		{
			RateMaster rateMaster = GetDefaultRateMaster(job, bondCostItem);
			if (rateMaster == null) {
				throw new ApplicationException("The Bond Rate table is empty.");
			}
			return GetRateLayerCost(job, rateMaster.TableName, rateValue);
		}

		/// <summary>
		/// Uses the item's DefaultBondRateTable when it is set and still resolves. Otherwise it
		/// falls back to the reserved table. It returns null only if that is missing too.
		/// </summary>
		public RateMaster GetDefaultRateMaster(Job job, CostItem bondCostItem)
		{
            //set a default so that a cost item always points at a rate master
            //Also, this allows the user to delete a rate table from the table
			RateMaster rateMaster = null;
			Guid defaultUID = bondCostItem.DefaultBondRateTable;
			if (!defaultUID.Equals(Guid.Empty)) {
				rateMaster = GetRateMaster(job, defaultUID);
			}
			if (rateMaster == null) {
				rateMaster = GetRateMaster(job, RateMaster.ReservedTableName);
			}
			return rateMaster;
		}

		/// <summary>
		/// Flags every bond cost item that uses this table so its costs are recomputed. RateRange
		/// calls this after each begin, end or rate change.
		/// </summary>
		public void SetBondCostItemsDirty(Job job, RateMaster rateMaster)
		{
			foreach (BondCostItem costItem in CostItemFactory.GetFactory().GetBondCostItemsFromRateMaster(job, rateMaster.UID)) {
				costItem.SetCostsDirty();
			}
		}

		private static readonly RateMasterFactory mInstance = new RateMasterFactory();

		/// <summary>
		/// Holds the job and name until the base factory calls NewBusinessObject.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mTableName;

			public CreateCommand(Job job, string tableName)
			{
				mJob = job;
				mTableName = tableName;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			protected string GetTableName()
			{
				return mTableName;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new RateMaster(mJob, (RateMasterFactory) factory, mTableName);
			}
		}

		/// <summary>
		/// Lookup criterion for the create-or-get path. It matches an existing table by TableName.
		/// </summary>
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string tableName)
			{
				mColumnValues["TableName"] = tableName;
			}
		}
	}

	#endregion

	#region RateRangeFactory

	/// <summary>
	/// One tier of a rate table, covering BeginRange to EndRange and charging Rate per 1000. The
	/// last tier is open-ended. The EndRange setter and DeleteEx move neighbouring bounds so the
	/// tiers of a table stay joined end to begin.
	/// </summary>
	[Serializable]
	public class RateRange : BusinessObject, IComparable
	{
		/// <summary>
		/// Infinity is stored as 0, and ConvertEndRangeForUse maps 0 back to infinity. As a result,
		/// a real end of 0 reads back as open-ended.
		/// </summary>
		public static double ConvertEndRangeForStorage(double value)
		{
			return ((value == double.PositiveInfinity) ? 0 : value);
		}

		public static double ConvertEndRangeForUse(double value)
		{
			return ((value == 0) ? double.PositiveInfinity : value);
		}

		#region Constructors

		protected internal RateRange()
		{
		}

		/// <summary>
		/// The end value goes through ConvertEndRangeForStorage, so passing double.PositiveInfinity
		/// stores 0.
		/// </summary>
		protected internal RateRange(Job job, RateRangeFactory factory, Guid rateMasterUID, double beginRange, double endRange, double rate) : base(job, factory)
		{
			SetColumnValueDirect("BeginRange", beginRange);
			SetColumnValueDirect("EndRange", ConvertEndRangeForStorage(endRange));
			SetColumnValueDirect("Rate", rate);
			SetColumnValueDirect("RateMasterUID", ConvertGuid(rateMasterUID));
		}

		protected internal RateRange(Job job, object[] columnValues, RateRangeFactory factory)
			: base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Ranges of the same table order by BeginRange, and ranges of different tables by UID.
		/// Anything that is not a RateRange, including null, compares as less (-1).
		/// </summary>
		public override int CompareTo(object other)
		{
			int returnValue = -1;
			RateRange lest = other as RateRange;
			if (lest != null) {
				if (RateMasterUID == lest.RateMasterUID) {
					returnValue = BeginRange.CompareTo(((RateRange)other).BeginRange);
				} else {
					returnValue = UID.CompareTo(lest.UID);
				}
			}
			return returnValue;
		}

		public override System.Type GetRecordDialogType()
		{
			return null;
		}
		#endregion

		#region Currency

		/// <summary>
		/// The owning table supplies the currency. IsCorrectCurrencyProvider accepts only that
		/// table.
		/// </summary>
		public override BusinessObject DefaultCurrencyProvider
		{
			get
			{
				return RateMaster;
			}
		}

        protected override bool IsCorrectCurrencyProvider(ColumnInfo info,
			BusinessObject currencyProvider)
		{
			return object.Equals(currencyProvider, DefaultCurrencyProvider);
		}

		/// <summary>
		/// A nonzero begin is shown one cent above its stored value and rounded to 2 places. For
		/// example, a stored begin of 1000, which equals the previous tier's end, displays as
		/// 1000.01. A zero begin and other columns fall through to the base.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
            if (columnName == "EndRange") {
                return CurrencyValue.GetDisplayValue(EndRange, DefaultCurrencyProvider, ViewDependentValueType.Stored);
			} else if ((columnName == "BeginRange") && (BeginRange != 0)) {
                return Math.Round(CurrencyValue.GetDisplayValue(BeginRange, DefaultCurrencyProvider, ViewDependentValueType.Stored) + 0.01, 2);
			}
			return base.GetDisplayColumnValueEx(info, columnName);
		}

        // Needed so that the value used for formatting (in K, $, or K$ format) is correct.  
        // Same as CostItem.ColumnCurrencyUID
        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16,
            IsDatabaseColumn = false,
            FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
            IsNullAllowed = false,
			EnablingProperty = "IsCurrencyUIDEnabled",
			IsCurrencyColumn = true
            , IsReadOnly = true)]
        public override Guid CurrencyUID
        {
            get
            {
                RateMaster rm = RateMaster;
                // Guid.Empty when the owning table cannot be found.
                return rm == null ? Guid.Empty : rm.CurrencyUID;
            }
        }
        #endregion

		#region Columns

		/// <summary>
		/// Read-only to the user. It changes only through the previous tier's EndRange setter or
		/// through DeleteEx.
		/// </summary>
		[DatabaseColumn("BeginRange", SqlDbType.Float, 8,
			HumanReadableIndex = 0,
			IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated,
			FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("BeginRange", ViewDependency.Currency)]
		public double BeginRange
		{
			get
			{
				return GetColumnDouble("BeginRange");
			}
			set
			{
				SetRateValue("BeginRange", value);
			}
		}

		[DatabaseColumn("EndRange", SqlDbType.Float, 8,
			HumanReadableIndex = 1,
			DecimalPrecision = DecimalPrecision.Calculated,
			FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("EndRange", ViewDependency.Currency)]
		public double EndRange
		{
			get
			{
				// A stored 0 is reported as positive infinity.
				return ConvertEndRangeForUse(GetColumnDouble("EndRange"));
			}
			set
			{
				// Both factories batch, so the cascade below and the dirty-marking run as one
				// operation. The finally block ends them in reverse order even if the cascade
				// throws.
				CostItemFactory.GetFactory().BeginBatchOperation(mJob);
				mFactory.BeginBatchOperation(mJob);
				try {
					SetRateValue("EndRange", ConvertEndRangeForStorage(value));
					// The entry after this one in GetRateRangeList is treated as the next tier.
					int index = GetRateRangeIndex();
					ArrayList rateRanges = GetRateRangeList();
					if (index < (rateRanges.Count - 1)) {
						RateRange nextRange = (RateRange)rateRanges[index + 1];
						// Pulls the next tier's begin onto the new end when the new end lies below
						// that begin or more than a cent below the next tier's end. For example,
						// with the next tier at 1000–2000 and a new end of 1500, the next tier
						// becomes 1500–2000.
						if ((EndRange < nextRange.BeginRange) || (EndRange < Math.Round(nextRange.EndRange - 0.01, 2))) {
							nextRange.BeginRange = EndRange;
						}
					} else if ((index == (rateRanges.Count - 1)) && !Double.IsPositiveInfinity(EndRange)) {
						((RateRangeFactory)mFactory).CreateRateRange(mJob, RateMasterUID, EndRange, double.PositiveInfinity, 0);
					}
				} finally {
					mFactory.EndBatchOperation(mJob);
					CostItemFactory.GetFactory().EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Charged per 1000 of value in GetRateLayerCost.
		/// </summary>
		[DatabaseColumn("Rate", SqlDbType.Float, 8,
			HumanReadableIndex = 2,
			DecimalPrecision = DecimalPrecision.Calculated,
			FieldFormat = FieldFormat.Number)]
		public double Rate
		{
			get
			{
				return GetColumnDouble("Rate");
			}
			set
			{
				SetRateValue("Rate", value);
			}
		}

        [DatabaseColumn("RateMasterUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.RateMasterFactory",
			IsOwner = true)]
		public Guid RateMasterUID
		{
			get
			{
				return GetColumnGuid("RateMasterUID");
			}
			set
			{
				SetColumnValueDirect("RateMasterUID", ConvertGuid(value));
			}
		}
		#endregion

		#region BusinessObject Overrides
		/// <summary>
		/// Checks run only if the base accepts the value. Negative rates and bounds are rejected,
		/// and a begin must stay below its end. An end is also rejected if it would reach the next
		/// tier's begin and come within a cent of that tier's end, which would leave the next tier
		/// empty. For example, with the next tier at 1000–2000, 1999.99 fails and 1999.98 passes.
		/// </summary>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
			ref object proposedValue, ref ValidationResult validationResult)
		{
            bool returnValue = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
			if (returnValue) {
				if (columnName == "Rate") {
					if ((double)proposedValue < 0) {
						validationResult.AddError(columnName, ToString(), GetHumanReadableName(columnName),
							UIContent.ValidateNumericNegative);
						returnValue = false;
					}
				} else if (columnName == "BeginRange") {
					double beginRange = (double)proposedValue;
					if (beginRange < 0) {
						validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, UIContent.ValidateNumericNegative);
						returnValue = false;
					} else if (EndRange <= beginRange) {
						validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, string.Format(UIContent.ValidateNumericComparitive,
							mFactory.GetColumnInfo("EndRange").CleanCaption, mFactory.GetColumnInfo(columnName).CleanCaption));
						returnValue = false;
					}
				} else if (columnName == "EndRange") {
					double endRange = (double)proposedValue;
					if (endRange < 0.0) {
						validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, UIContent.ValidateNumericNegative);
						returnValue = false;
					} else if (endRange <= BeginRange) {
						validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, string.Format(UIContent.ValidateNumericComparitive,
							mFactory.GetColumnInfo(columnName).CleanCaption, mFactory.GetColumnInfo("BeginRange").CleanCaption));
						returnValue = false;
					} else {
						//let's see if the new end range is too close to the next one
						ArrayList rateRanges = GetRateRangeList();
						int index = GetRateRangeIndex(rateRanges);
						if (index < (rateRanges.Count - 1)) {
							double nextBegin = ((RateRange)rateRanges[index + 1]).BeginRange;
							double nextEnd = ((RateRange)rateRanges[index + 1]).EndRange;
							if ((endRange >= nextBegin) && (endRange >= Math.Round(nextEnd - 0.01, 2))) {
								// Used only in the error message text.
								double allowedDifference = 0.02;
								validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, string.Format(UIContent.RateRangeValidateEndRangeDifference,
									mFactory.GetColumnInfo(columnName).CleanCaption, allowedDifference,
									mFactory.GetColumnInfo(columnName).CleanCaption));
								returnValue = false;
							}
						}
					}
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Refuses to remove a table's only range. Bypass mode, or an owning table that is missing
		/// or being deleted, skips the check.
		/// </summary>
		public override void VerifyCanBeDeleted()
		{
			if (!((RateRangeFactory)mFactory).DeleteBypassMode && (RateMaster != null) &&
				!RateMaster.IsDeleting) {
				if (mFactory.GetBusinessObjectsCount(mJob, "RateMasterUID", RateMasterUID) == 1) {
					//can't delete the last row in the table
					throw new BusinessObjectDeleteException(UIContent.RateRangeErrorDeleteLastRow);
				}
			}
			base.VerifyCanBeDeleted();
		}

        /// <summary>
        /// Does not call the base. Instead it stamps the owning table, which in turn stamps its
        /// bond cost items.
        /// </summary>
        public override void UpdateSecurityFields(string userName, DateTime time)
        {
            RateMaster rateMaster = RateMaster;
            if ((rateMaster != null) && !rateMaster.IsDeleted)
            {
				rateMaster.UpdateSecurityFields(userName, time);
			}
		}

		/// <summary>
		/// Captures the owning table for PostDelete before deletion. Outside bypass mode with more
		/// than one tier, it closes the gap. Deleting the first tier makes the second start at 0,
		/// and deleting the open-ended tier makes the second-to-last open-ended. Deleting a middle
		/// tier extends the tier that ended at this begin, so 0–100 / 100–200 / 200–∞ minus 100–200
		/// becomes 0–200 / 200–∞.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			object[] args = new object[] {RateMaster};
			if (!((RateRangeFactory)mFactory).DeleteBypassMode) {
				ArrayList rateRanges = GetRateRangeList();
				if (rateRanges.Count != 1) {
					RateRange toBeChanged = null;
					if (BeginRange == 0) {
						toBeChanged = (RateRange)rateRanges[1];
						toBeChanged.BeginRange = 0;
					} else if (EndRange == double.PositiveInfinity) {
						toBeChanged = (RateRange)rateRanges[rateRanges.Count - 2];
						toBeChanged.EndRange = double.PositiveInfinity;
					} else {
						for (int i = 0; i < rateRanges.Count; i++) {
							toBeChanged = (RateRange)rateRanges[i];
							if (BeginRange == toBeChanged.EndRange) {
								toBeChanged.EndRange = EndRange;
								break;
							}
						}
					}
				}
			}
			return args;
		}

		/// <summary>
		/// Re-stamps the owning table after a range is removed, unless that table is itself deleted
		/// or being deleted.
		/// </summary>
		protected override void PostDelete(object caller, object[] args)
		{
			if ((args != null) && (args.Length > 0) && (args[0] is RateMaster) && !((RateMaster)args[0]).IsDeleted &&
                !((RateMaster)args[0]).IsDeleting)
            {
                ((RateMaster)args[0]).UpdateSecurityFields();
			}
		}
		#endregion

		#region Helpers

		/// <summary>
		/// All ranges that share this range's RateMasterUID, including this one.
		/// </summary>
		public ArrayList GetRateRangeList()
		{
			return ((RateRangeFactory)mFactory).GetRateRanges(mJob, RateMasterUID);
		}

		public int GetRateRangeIndex()
		{
			return GetRateRangeIndex(GetRateRangeList());
		}

		/// <summary>
		/// Linear search by UID. Returns -1 if this range is not in the list.
		/// </summary>
		private int GetRateRangeIndex(ArrayList rateRanges)
		{
			int rateRangeIndex = -1;
			for (int i = 0; i < rateRanges.Count; i++) {
				if (((RateRange)rateRanges[i]).UID.Equals(UID)) {
					rateRangeIndex = i;
					break;
				}
			}
			return rateRangeIndex;
		}

		/// <summary>
		/// Looked up through the factory on every access. Null if the table cannot be found.
		/// </summary>
		private RateMaster RateMaster
		{
			get
			{
				return RateMasterFactory.GetFactory().GetRateMaster(mJob, RateMasterUID);
			}
		}

		/// <summary>
		/// Formats as "TableName [begin - end]" in the displayed currency. Validation messages use
		/// this as the object description.
		/// </summary>
		public override string ToString()
		{
			UtilityServices.Configuration.ICurrency currency = DisplayedCurrency;
			IFormatProvider formatProvider;
			string formatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Calculated,
				FieldFormat.Currency, currency, out formatProvider);
			return string.Format("{0} [{1} - {2}]", RateMaster.TableName, string.Format(formatProvider,formatString, BeginRange), string.Format(formatProvider,formatString, EndRange));
		}

		/// <summary>
		/// Every change to begin, end or rate goes through here, so the table's bond cost items are
		/// marked for recomputation.
		/// </summary>
		private void SetRateValue(string fieldName, double value)
		{
			SetColumnValueDirect(fieldName, value);
			RateMasterFactory.GetFactory().SetBondCostItemsDirty(mJob, RateMaster);
		}

		private static readonly string mFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Calculated, FieldFormat.Currency);
		#endregion
	}

	#endregion
}
