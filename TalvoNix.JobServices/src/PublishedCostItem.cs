/*
 * Exposes one published cost item row as a business object whose typed properties read and write
 * named columns through the base class's column accessors. The DatabaseColumn attributes tell the
 * rest of the system each column's SQL type, size and display order, and flag the properties that
 * are computed rather than stored. Three currency properties decide which currency the item is
 * stored in and which it is shown in; the cost text properties format their values in the
 * displayed currency. The two hidden sort properties derive a version of the stored sort keys with
 * the job-code prefix removed, and cache it per instance.
 */
namespace TalvoNix.JobServices
{
    /// <summary>
    /// Each stored column follows the same pattern: the getter reads by the column name given in
    /// the attribute, and the setter writes by that same string through SetColumnValueDirect.
    /// Renaming a column means changing the attribute and both accessor strings together.
    /// </summary>
    public class PublishedCostItem : BusinessObject
    {
        /// <summary>
        /// Caches for HiddenSortNoJob and HiddenSort2NoJob; null means not yet computed, and
        /// GetHiddenSortNoJob fills them on first read.
        /// </summary>
        private string mHiddenSortNoJob;
        private string mHiddenSort2NoJob;

        /// <summary>
        /// Constructors are protected internal, so items are created inside this assembly or by
        /// subclasses, normally through PublishedCostItemFactory.
        /// </summary>
        protected internal PublishedCostItem()
        {
        }

        protected internal PublishedCostItem(Job job, PublishedCostItemFactory factory)
            : base(job, factory)
        {
        }

        /// <summary>
        /// Builds an item from an array of column values, which the base constructor consumes
        /// together with the job and factory.
        /// </summary>
        protected internal PublishedCostItem(Job job, object[] columnValues, PublishedCostItemFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Returns null, so this type supplies no record dialog type.
        /// </summary>
        public override System.Type GetRecordDialogType()
        {
            return null;
        }

        /// <summary>
        /// Intentionally empty: a new item gets no defaults beyond whatever the base class sets.
        /// </summary>
        protected override void SetDefaultValues()
        {
        }

        public override string ToString()
        {
            // The format string comes from the UI resources; PublishedJobCode is argument 0 and
            // PhaseCode is argument 1.
            return string.Format(UserInterface.UIContent.PublishedCostItemToString, PublishedJobCode, PhaseCode);
        }

        /// <summary>
        /// HumanReadableIndex orders columns for display. Fractional values place a column between
        /// whole-number ones; for example, WbsCode at 1.2 falls between PhaseCode (1) and
        /// AccountCode (2).
        /// </summary>
        [DatabaseColumn("PublishedJobCode", System.Data.SqlDbType.NVarChar, 200, HumanReadableIndex = 0)]
        public string PublishedJobCode
        {
            get { return GetColumnString("PublishedJobCode"); }
            set { SetColumnValueDirect("PublishedJobCode", value); }
        }

        [DatabaseColumn("PublishedJobUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public System.Guid PublishedJobUID
        {
            get { return GetColumnGuid("PublishedJobUID"); }
            // Guid values pass through ConvertGuid before storage, as they do for ItemUID.
            set { SetColumnValueDirect("PublishedJobUID", ConvertGuid(value)); }
        }

        /// <summary>
        /// PhaseCode is the only column here marked IsDisplayField, and ToString also uses it.
        /// </summary>
        [DatabaseColumn("PhaseCode", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 1, IsDisplayField = true)]
        public string PhaseCode
        {
            get { return GetColumnString("PhaseCode"); }
            set { SetColumnValueDirect("PhaseCode", value); }
        }

        [DatabaseColumn("WbsCode", System.Data.SqlDbType.NVarChar, 200, HumanReadableIndex = 1.2f)]
        public string WbsCode
        {
            get { return GetColumnString("WbsCode"); }
            set { SetColumnValueDirect("WbsCode", value); }
        }

        [DatabaseColumn("Description", System.Data.SqlDbType.NVarChar, 5000, HumanReadableIndex = 1.5f, UseMemoEditor = false)]
        public string Description
        {
            get { return GetColumnString("Description"); }
            set { SetColumnValueDirect("Description", value); }
        }

        /// <summary>
        /// PlannedQuantity and CurrentBudgetQuantity share index 1.6; the attributes do not show
        /// how such ties are ordered.
        /// </summary>
        [DatabaseColumn("PlannedQuantity", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 1.6f, DecimalPrecision = UserInterface.DecimalPrecision.Two)]
        public double PlannedQuantity
        {
            get { return GetColumnDouble("PlannedQuantity"); }
            set { SetColumnValueDirect("PlannedQuantity", value); }
        }

        [DatabaseColumn("PlannedUM", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 1.7f)]
        public string PlannedUM
        {
            get { return GetColumnString("PlannedUM"); }
            set { SetColumnValueDirect("PlannedUM", value); }
        }

        /// <summary>
        /// The stored value is a plain double. LookUpEditDisplayColumnName points lookup editors at
        /// the formatted Text companion below, and ViewDependentColumn marks the column as
        /// depending on the currency view.
        /// </summary>
        [DatabaseColumn("PlannedLaborEquipmentTotalCost", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 1.8f, 
            DecimalPrecision = UserInterface.DecimalPrecision.Zero, FieldFormat = UserInterface.FieldFormat.Currency,
            LookUpEditDisplayColumnName = "PlannedLaborEquipmentTotalCostText")]
        [ViewDependentColumn("PlannedLaborEquipmentTotalCost", ViewDependency.Currency)]
        public double PlannedLaborEquipmentTotalCost
        {
            get { return GetColumnDouble("PlannedLaborEquipmentTotalCost"); }
            set { SetColumnValueDirect("PlannedLaborEquipmentTotalCost", value); }
        }

        /// <summary>
        /// IsDatabaseColumn = false: this is a computed, read-only column with no setter and no
        /// stored value. It formats the cost through GetDisplayedTotalCostValue in
        /// DisplayedCurrency, with zero decimals and currency format.
        /// </summary>
        [DatabaseColumn("PlannedLaborEquipmentTotalCostText", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false)]
        public string PlannedLaborEquipmentTotalCostText
        {
            get
            {
                return UserInterface.DecimalPrecisionController.FormatValue(UserInterface.DecimalPrecision.Zero,
                    UserInterface.FieldFormat.Currency, DisplayedCurrency, GetDisplayedTotalCostValue(PlannedLaborEquipmentTotalCost));
            }
        }

        /// <summary>
        /// CurrentBudgetUnitCost and CurrentBudgetTotalCost both use index 1.81.
        /// </summary>
        [DatabaseColumn("CurrentBudgetUnitCost", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 1.81f,
            DecimalPrecision = UserInterface.DecimalPrecision.Zero, FieldFormat = UserInterface.FieldFormat.Currency,
            LookUpEditDisplayColumnName = "CurrentBudgetUnitCostText")]
        [ViewDependentColumn("CurrentBudgetUnitCost", ViewDependency.Currency)]
        public double CurrentBudgetUnitCost
        {
            get { return GetColumnDouble("CurrentBudgetUnitCost"); }
            set { SetColumnValueDirect("CurrentBudgetUnitCost", value); }
        }

        [DatabaseColumn("CurrentBudgetUnitCostText", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false)]
        public string CurrentBudgetUnitCostText
        {
            get
            {
                // Uses the same GetDisplayedTotalCostValue conversion and zero-decimal currency
                // format as the two total-cost text properties.
                return UserInterface.DecimalPrecisionController.FormatValue(UserInterface.DecimalPrecision.Zero,
                    UserInterface.FieldFormat.Currency, DisplayedCurrency, GetDisplayedTotalCostValue(CurrentBudgetUnitCost));
            }
        }

        [DatabaseColumn("CurrentBudgetTotalCost", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 1.81f,
            DecimalPrecision = UserInterface.DecimalPrecision.Zero, FieldFormat = UserInterface.FieldFormat.Currency,
            LookUpEditDisplayColumnName = "CurrentBudgetTotalCostText")]
        [ViewDependentColumn("CurrentBudgetTotalCost", ViewDependency.Currency)]
        public double CurrentBudgetTotalCost
        {
            get { return GetColumnDouble("CurrentBudgetTotalCost"); }
            set { SetColumnValueDirect("CurrentBudgetTotalCost", value); }
        }

        [DatabaseColumn("CurrentBudgetTotalCostText", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false)]
        public string CurrentBudgetTotalCostText
        {
            get
            {
                return UserInterface.DecimalPrecisionController.FormatValue(UserInterface.DecimalPrecision.Zero,
                    UserInterface.FieldFormat.Currency, DisplayedCurrency, GetDisplayedTotalCostValue(CurrentBudgetTotalCost));
            }
        }

        /// <summary>
        /// Man-hours use two decimals, like the quantity columns, and have no currency dependency.
        /// </summary>
        [DatabaseColumn("CurrentBudgetManHours", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 1.82f,
            DecimalPrecision = UserInterface.DecimalPrecision.Two)]
        public double CurrentBudgetManHours
        {
            get { return GetColumnDouble("CurrentBudgetManHours"); }
            set { SetColumnValueDirect("CurrentBudgetManHours", value); }
        }

        [DatabaseColumn("CurrentBudgetQuantity", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 1.6f, DecimalPrecision = UserInterface.DecimalPrecision.Two)]
        public double CurrentBudgetQuantity
        {
            get { return GetColumnDouble("CurrentBudgetQuantity"); }
            set { SetColumnValueDirect("CurrentBudgetQuantity", value); }
        }

        [DatabaseColumn("AccountCode", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 2)]
        public string AccountCode
        {
            get { return GetColumnString("AccountCode"); }
            set { SetColumnValueDirect("AccountCode", value); }
        }

        [DatabaseColumn("PayItemNumber", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 3)]
        public string PayItemNumber
        {
            get { return GetColumnString("PayItemNumber"); }
            set { SetColumnValueDirect("PayItemNumber", value); }
        }

        /// <summary>
        /// The four date columns are date-only, are edited with a date-time editor, and are hidden
        /// from lookup editors.
        /// </summary>
        [DatabaseColumn("StartDate", System.Data.SqlDbType.DateTime, 8, HumanReadableIndex = 4, IsDateOnly = true, UseDateTimeEditor = true, IsDisplayedInLookUpEdit = false)]
        public System.DateTime StartDate
        {
            get { return GetColumnDateTime("StartDate"); }
            set { SetColumnValueDirect("StartDate", value); }
        }

        [DatabaseColumn("EarlyStartDate", System.Data.SqlDbType.DateTime, 8, HumanReadableIndex = 5, IsDateOnly = true, UseDateTimeEditor = true, IsDisplayedInLookUpEdit = false)]
        public System.DateTime EarlyStartDate
        {
            get { return GetColumnDateTime("EarlyStartDate"); }
            set { SetColumnValueDirect("EarlyStartDate", value); }
        }

        [DatabaseColumn("LateStartDate", System.Data.SqlDbType.DateTime, 8, HumanReadableIndex = 6, IsDateOnly = true, UseDateTimeEditor = true, IsDisplayedInLookUpEdit = false)]
        public System.DateTime LateStartDate
        {
            get { return GetColumnDateTime("LateStartDate"); }
            set { SetColumnValueDirect("LateStartDate", value); }
        }

        [DatabaseColumn("ActualStartDate", System.Data.SqlDbType.DateTime, 8, HumanReadableIndex = 7, IsDateOnly = true, UseDateTimeEditor = true, IsDisplayedInLookUpEdit = false)]
        public System.DateTime ActualStartDate
        {
            get { return GetColumnDateTime("ActualStartDate"); }
            set { SetColumnValueDirect("ActualStartDate", value); }
        }

        /// <summary>
        /// Tag1 through Tag15 are identical 50-character text columns at indexes 8 to 22, all
        /// hidden from lookup editors.
        /// </summary>
        [DatabaseColumn("Tag1", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 8, IsDisplayedInLookUpEdit = false)]
        public string Tag1
        {
            get { return GetColumnString("Tag1"); }
            set { SetColumnValueDirect("Tag1", value); }
        }

        [DatabaseColumn("Tag2", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 9, IsDisplayedInLookUpEdit = false)]
        public string Tag2
        {
            get { return GetColumnString("Tag2"); }
            set { SetColumnValueDirect("Tag2", value); }
        }

        [DatabaseColumn("Tag3", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 10, IsDisplayedInLookUpEdit = false)]
        public string Tag3
        {
            get { return GetColumnString("Tag3"); }
            set { SetColumnValueDirect("Tag3", value); }
        }

        [DatabaseColumn("Tag4", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 11, IsDisplayedInLookUpEdit = false)]
        public string Tag4
        {
            get { return GetColumnString("Tag4"); }
            set { SetColumnValueDirect("Tag4", value); }
        }

        [DatabaseColumn("Tag5", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 12, IsDisplayedInLookUpEdit = false)]
        public string Tag5
        {
            get { return GetColumnString("Tag5"); }
            set { SetColumnValueDirect("Tag5", value); }
        }

        [DatabaseColumn("Tag6", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 13, IsDisplayedInLookUpEdit = false)]
        public string Tag6
        {
            get { return GetColumnString("Tag6"); }
            set { SetColumnValueDirect("Tag6", value); }
        }

        [DatabaseColumn("Tag7", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 14, IsDisplayedInLookUpEdit = false)]
        public string Tag7
        {
            get { return GetColumnString("Tag7"); }
            set { SetColumnValueDirect("Tag7", value); }
        }

        [DatabaseColumn("Tag8", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 15, IsDisplayedInLookUpEdit = false)]
        public string Tag8
        {
            get { return GetColumnString("Tag8"); }
            set { SetColumnValueDirect("Tag8", value); }
        }

        [DatabaseColumn("Tag9", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 16, IsDisplayedInLookUpEdit = false)]
        public string Tag9
        {
            get { return GetColumnString("Tag9"); }
            set { SetColumnValueDirect("Tag9", value); }
        }

        [DatabaseColumn("Tag10", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 17, IsDisplayedInLookUpEdit = false)]
        public string Tag10
        {
            get { return GetColumnString("Tag10"); }
            set { SetColumnValueDirect("Tag10", value); }
        }

        [DatabaseColumn("Tag11", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 18, IsDisplayedInLookUpEdit = false)]
        public string Tag11
        {
            get { return GetColumnString("Tag11"); }
            set { SetColumnValueDirect("Tag11", value); }
        }

        [DatabaseColumn("Tag12", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 19, IsDisplayedInLookUpEdit = false)]
        public string Tag12
        {
            get { return GetColumnString("Tag12"); }
            set { SetColumnValueDirect("Tag12", value); }
        }

        [DatabaseColumn("Tag13", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 20, IsDisplayedInLookUpEdit = false)]
        public string Tag13
        {
            get { return GetColumnString("Tag13"); }
            set { SetColumnValueDirect("Tag13", value); }
        }

        [DatabaseColumn("Tag14", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 21, IsDisplayedInLookUpEdit = false)]
        public string Tag14
        {
            get { return GetColumnString("Tag14"); }
            set { SetColumnValueDirect("Tag14", value); }
        }

        [DatabaseColumn("Tag15", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 22, IsDisplayedInLookUpEdit = false)]
        public string Tag15
        {
            get { return GetColumnString("Tag15"); }
            set { SetColumnValueDirect("Tag15", value); }
        }

        /// <summary>
        /// IsCostItem and IsTimeExpensesItem are stored as SQL bit columns and exposed as bools.
        /// </summary>
        [DatabaseColumn("IsCostItem", System.Data.SqlDbType.Bit, 1)]
        public bool IsCostItem
        {
            get { return GetColumnBool("IsCostItem"); }
            set { SetColumnValueDirect("IsCostItem", value); }
        }

        [DatabaseColumn("ItemUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public System.Guid ItemUID
        {
            get { return GetColumnGuid("ItemUID"); }
            set { SetColumnValueDirect("ItemUID", ConvertGuid(value)); }
        }

        /// <summary>
        /// HiddenSort and HiddenSort2 hold the full sort keys as stored. The NoJob properties below
        /// derive from them, so both must be loaded before the derived values are first read.
        /// </summary>
        [DatabaseColumn("HiddenSort", System.Data.SqlDbType.NVarChar, 200)]
        public string HiddenSort
        {
            get { return GetColumnString("HiddenSort"); }
            set { SetColumnValueDirect("HiddenSort", value); }
        }

        [DatabaseColumn("HiddenSort2", System.Data.SqlDbType.NVarChar, 200)]
        public string HiddenSort2
        {
            get { return GetColumnString("HiddenSort2"); }
            set { SetColumnValueDirect("HiddenSort2", value); }
        }

        /// <summary>
        /// Computed, not stored. The result is fixed after the first read returns non-null, so
        /// later changes to HiddenSort or PublishedJobCode on the same instance are not reflected.
        /// </summary>
        [DatabaseColumn("HiddenSortNoJob", System.Data.SqlDbType.NVarChar, 200, IsDatabaseColumn = false)]
        public string HiddenSortNoJob
        {
            get { return GetHiddenSortNoJob(ref mHiddenSortNoJob, HiddenSort); }
        }

        [DatabaseColumn("HiddenSort2NoJob", System.Data.SqlDbType.NVarChar, 200, IsDatabaseColumn = false)]
        public string HiddenSort2NoJob
        {
            get { return GetHiddenSortNoJob(ref mHiddenSort2NoJob, HiddenSort2); }
        }

        /// <summary>
        /// The first parameter is the cache field passed by reference, and the second is the
        /// current stored sort key. Work is done only while the cache is null. The key is copied
        /// into the cache, and a leading "PublishedJobCode." is removed if present. For example,
        /// with job code "J100" and key "J100.02.10", the cache becomes "02.10"; with key "K7.02"
        /// it stays "K7.02".
        /// </summary>
        private string GetHiddenSortNoJob(ref string noJobPropertyName, string propertyName)
        {
            // If the stored key is null, the cache stays null and the computation is repeated on
            // the next read. An empty key is cached as empty.
            if (noJobPropertyName == null)
            {
                noJobPropertyName = propertyName;
                if (!string.IsNullOrEmpty(noJobPropertyName))
                {
                    // The trailing dot is part of the match, so job code "J1" does not strip a key
                    // such as "J10.05".
                    string sg = PublishedJobCode + ".";
                    if (noJobPropertyName.StartsWith(sg))
                    {
                        noJobPropertyName = noJobPropertyName.Remove(0, sg.Length);
                    }
                }
            }
            return noJobPropertyName;
        }

        [DatabaseColumn("IsTimeExpensesItem", System.Data.SqlDbType.Bit, 1)]
        public bool IsTimeExpensesItem
        {
            get { return GetColumnBool("IsTimeExpensesItem"); }
            set { SetColumnValueDirect("IsTimeExpensesItem", value); }
        }

        /// <summary>
        /// The attribute links this column to PublishedCurrencyFactory, disallows null, and marks
        /// it as the item's currency column.
        /// </summary>
        [DatabaseColumn("CurrencyUID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.PublishedCurrencyFactory",
            HumanReadableIndex = 100, IsNullAllowed = false, IsCurrencyColumn = true)]
        public override System.Guid CurrencyUID
        {
            get { return GetColumnGuid("CurrencyUID"); }
            set { SetColumnValueDirect("CurrencyUID", value); }
        }

        /// <summary>
        /// Returns null when the factory is not currency-aware, or when CurrencyJob is missing or
        /// not loaded. Otherwise it resolves the stored currency.
        /// </summary>
        public override UtilityServices.Configuration.ICurrency Currency
        {
            get
            {
                if (!mFactory.IsCurrencyAware || CurrencyJob == null || !CurrencyJob.IsLoaded)
                {
                    return null;
                }

                // Guid.Empty in CurrencyUID means no specific currency is stored, so the job's
                // default currency from CurrencyFactory is used. Any other value is looked up
                // among the published currencies of CurrencyJob.
                System.Guid cu = System.Guid.Empty;
                if (!cu.Equals(CurrencyUID))
                {
                    return PublishedCurrencyFactory.GetFactory().GetPublishedCurrency(CurrencyJob, CurrencyUID);
                }
                return UnitConversionServices.CurrencyFactory.GetFactory().GetDefaultCurrency(CurrencyJob);
            }
            // Setting the currency is left entirely to the base class; this override only changes
            // how the value is read.
            set { base.Currency = value; }
        }

        /// <summary>
        /// Resolves which currency the item is shown in. The result stays Guid.Empty when the
        /// factory has no currency column info, when CurrencyJob is missing or not loaded, or when
        /// the lookup finds nothing.
        /// </summary>
        public override System.Guid DisplayedCurrencyUID
        {
            get
            {
                System.Guid displayedCurrencyUID = System.Guid.Empty;
                if (mFactory.mCurrencyColumnInfo != null && CurrencyJob != null && CurrencyJob.IsLoaded)
                {
                    // The display currency name is read for mJob, while both lookups below run
                    // against CurrencyJob.
                    string displayCurrencyName = BusinessObjectFactory.GetDisplayCurrencyName(mJob);
                    // With no display currency name configured, the item is shown in its own
                    // stored currency, looked up by CurrencyUID. With a name, the currency is
                    // looked up by that name within this item's PublishedJobCode.
                    UtilityServices.Configuration.ICurrency displayedCurrency = string.IsNullOrEmpty(displayCurrencyName) ?
                        PublishedCurrencyFactory.GetFactory().GetPublishedCurrency(CurrencyJob, CurrencyUID) :
                        PublishedCurrencyFactory.GetFactory().GetPublishedCurrency(CurrencyJob, PublishedJobCode, displayCurrencyName);
                    if (displayedCurrency != null)
                    {
                        displayedCurrencyUID = displayedCurrency.UID;
                    }
                }
                return displayedCurrencyUID;
            }
        }

        /// <summary>
        /// Returns null when CurrencyJob is missing or not loaded. Otherwise it looks up whatever
        /// DisplayedCurrencyUID resolves to, which may be Guid.Empty; the Text properties pass this
        /// value to FormatValue.
        /// </summary>
        public override UtilityServices.Configuration.ICurrency DisplayedCurrency
        {
            get
            {
                if (CurrencyJob == null || !CurrencyJob.IsLoaded)
                {
                    return null;
                }

                return PublishedCurrencyFactory.GetFactory().GetPublishedCurrency(CurrencyJob, DisplayedCurrencyUID);
            }
        }
    }
}
