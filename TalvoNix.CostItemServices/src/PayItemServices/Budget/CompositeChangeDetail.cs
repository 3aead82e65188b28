/*
 * Wraps one Change with an optional budget change detail and an optional contract change detail,
 * and shows them as a single read-only grid row. None of the columns is stored; each getter reads
 * straight from the wrapped objects. When one side is missing, its columns return Guid.Empty,
 * zero, a zero quantity or null. The display override blanks those columns in the grid unless a
 * filter value is being sought. Editing and delete checks are handed to the Change, and every
 * column reports itself read-only.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.DataFoundationServices;
using TalvoNix.CostItemServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.PayItemServices.Budget {
    /// <summary>
    /// The change passed in must not be null, because the constructor reads change.JobAttachedTo.
    /// ChangeUID, ChangeID, Description, ChangeType, ChangeStatus, ApprovedDate and ApprovedBy also
    /// read mChange without a null check.
    /// </summary>
    public class CompositeChangeDetail : BusinessObject {
        /// <summary>
        /// The change that owns this row. Change-level columns such as dates, status and user
        /// fields come from it.
        /// </summary>
        private Change mChange;
        /// <summary>
        /// May be null when the change has no budget-side line for this row. Cost item, budget
        /// total, man-hour and category columns come from it.
        /// </summary>
        private BudgetChangeDetail mBudgetDetail;
        /// <summary>
        /// May be null when the change has no contract-side line. Pay item, price and pay item tag
        /// columns come from it.
        /// </summary>
        private ContractChangeDetail mContractDetail;

        /// <summary>
        /// Leaves all three references null. In that state only the getters that test for null,
        /// such as CreateDate or the user tags, return defaults.
        /// </summary>
        internal CompositeChangeDetail() { }

        /// <summary>
        /// Calls the base with the change's job, which later supplies mJob to CurrencyUID and
        /// CostItem. Each UID setter stores the value as a column value, but the getters read the
        /// UIDs back from the wrapped objects. A detail's UID is only written when that detail is
        /// present.
        /// </summary>
        public CompositeChangeDetail(Change change, BudgetChangeDetail budgetDetail, ContractChangeDetail contractDetail, CompositeChangeDetailFactory factory) : base(change.JobAttachedTo, factory) {
            mChange = change;
            ChangeUID = mChange.UID;

            mBudgetDetail = budgetDetail;
            if(mBudgetDetail != null) {
                BudgetChangeDetailUID = mBudgetDetail.UID;
            }

            mContractDetail = contractDetail;
            if(mContractDetail != null) {
                ContractChangeDetailUID = mContractDetail.UID;
            }
        }

        /// <summary>
        /// Only drops the references to the change and the details. It does not call Dispose on
        /// them, then lets the base finish its own cleanup.
        /// </summary>
        protected override void Dispose() {
            mChange = null;
            mBudgetDetail = null;
            mContractDetail = null;
            base.Dispose();
        }

        /// <summary>
        /// Opening the record dialog on this row opens the whole Change rather than this composite.
        /// </summary>
        public override BusinessObject GetRecordDialogBusinessObject() {
            return mChange;
        }

        /// <summary>
        /// Supplies the dialog type that is paired with the Change returned by
        /// GetRecordDialogBusinessObject.
        /// </summary>
        public override Type GetRecordDialogType() {
            return typeof(TalvoNix.PayItemServices.Budget.GUI.BudgetAndContractChangesRecordDialog);
        }

        /// <summary>
        /// Whether this row can be deleted is decided entirely by the wrapped Change. When mChange
        /// is null, nothing is checked and no exception is raised.
        /// </summary>
        public override void VerifyCanBeDeleted() {
            if(mChange != null) {
                mChange.VerifyCanBeDeleted();
            }
        }

        /// <summary>
        /// The getter always reads mChange.UID, so a value given to the setter is stored as a
        /// column value but is not what the getter returns.
        /// </summary>
        [DatabaseColumn("ChangeUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.PayItemServices.Budget.ChangeFactory", IsNullAllowed=false, IsOwner=true)]
        public Guid ChangeUID {
            get { return mChange.UID; }
            set { SetColumnValueDirect("ChangeUID", value); }
        }

        /// <summary>
        /// Returns Guid.Empty when no budget detail is wrapped.
        /// </summary>
        [DatabaseColumn("BudgetChangeDetailUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.PayItemServices.Budget.BudgetChangeDetailFactory", IsNullAllowed=true, IsOwner=true)]
        public Guid BudgetChangeDetailUID {
            get {
                if(mBudgetDetail == null) {
                    return Guid.Empty;
                }
                return mBudgetDetail.UID;
            }
            set { SetColumnValueDirect("BudgetChangeDetailUID", value); }
        }

        /// <summary>
        /// Returns Guid.Empty when no contract detail is wrapped.
        /// </summary>
        [DatabaseColumn("ContractChangeDetailUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.PayItemServices.Budget.ContractChangeDetailFactory", IsNullAllowed=true, IsOwner=true)]
        public Guid ContractChangeDetailUID {
            get {
                if(mContractDetail == null) {
                    return Guid.Empty;
                }
                return mContractDetail.UID;
            }
            set { SetColumnValueDirect("ContractChangeDetailUID", value); }
        }

        /// <summary>
        /// Read-only pass-through of the change number. It throws if mChange is null.
        /// </summary>
        [DatabaseColumn("ChangeID", SqlDbType.Int, 4, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=1.0f, Fixed=FixedColumn.Width)]
        public int ChangeID {
            get { return mChange.ChangeID; }
        }

        [DatabaseColumn("Description", SqlDbType.NVarChar, 300, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=2.0f, Fixed=FixedColumn.Width)]
        public string Description {
            get { return mChange.Description; }
        }

        [DatabaseColumn("ChangeType", SqlDbType.NVarChar, 50, IsDatabaseColumn=false, UsePredefinedValues=true, IsLocalized=true, IsReadOnly=true, HumanReadableIndex=3.0f)]
        public string ChangeType {
            get { return mChange.ChangeType; }
        }

        [DatabaseColumn("ChangeStatus", SqlDbType.NVarChar, 50, IsDatabaseColumn=false, UsePredefinedValues=true, IsLocalized=true, IsReadOnly=true, HumanReadableIndex=4.0f)]
        public string ChangeStatus {
            get { return mChange.ChangeStatus; }
        }

        /// <summary>
        /// Falls back to DataAccessManager.EmptyDateTime instead of throwing when there is no
        /// change.
        /// </summary>
        [DatabaseColumn("CreateDate", SqlDbType.DateTime, 8, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=4.5f)]
        public DateTime CreateDate {
            get {
                if(mChange == null) {
                    return DataAccess.DataAccessManager.EmptyDateTime;
                }

                return mChange.CreateDate;
            }
        }

        /// <summary>
        /// Comes from the budget detail only. It is Guid.Empty when there is none, and
        /// GetDisplayColumnValueEx then blanks it in the grid.
        /// </summary>
        [DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.CostItemServices.CostItemFactory", IsReadOnly=true, HumanReadableIndex=6.0f)]
        public Guid CostItemUID {
            get {
                if(mBudgetDetail == null) {
                    return Guid.Empty;
                }
                return mBudgetDetail.CostItemUID;
            }
        }

        /// <summary>
        /// Looks the cost item up through the factory on every call, using this row's job and
        /// CostItemUID. With no budget detail, the lookup is made with Guid.Empty.
        /// </summary>
        public CostItem CostItem {
            get { 
                return CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID);
            }
        }

        /// <summary>
        /// Taken from the budget detail's BudgetItem description. It is null when either the detail
        /// or its BudgetItem is missing.
        /// </summary>
        [DatabaseColumn("CostItemDescription", SqlDbType.NVarChar, 5000, IsDatabaseColumn=false, UseMemoEditor=false, IsReadOnly=true, HumanReadableIndex=6.25f)]
        public string CostItemDescription {
            get { 
                if(mBudgetDetail != null && mBudgetDetail.BudgetItem != null) {
                    return mBudgetDetail.BudgetItem.Description;
                }
                return null;
            }
        }

        /// <summary>
        /// Budget-side phase code, null without a budget detail.
        /// </summary>
        [DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 50, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=6.1f)]
        public string PhaseCode {
            get {
                if(mBudgetDetail == null) {
                    return null;
                }
                return mBudgetDetail.PhaseCode;
            }
        }

        /// <summary>
        /// The budget detail's account wins when both sides exist. The contract detail's account is
        /// used only when there is no budget detail. For example, a row with only a contract detail
        /// shows the contract account, and a row with neither shows Guid.Empty.
        /// </summary>
        [DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=6.2f, FactoryName="TalvoNix.DataFoundationServices.AccountFactory", PickRegisterImageName="FoundationSetupData.svg", IsPickSettingColumnValue=true)]
        public Guid AccountUID {
            get {
                if(mBudgetDetail == null) {
                    if (mContractDetail == null)
                    {
                        return Guid.Empty;
                    }
                    return mContractDetail.AccountUID;
                }
                return mBudgetDetail.AccountUID;
            }
        }

        /// <summary>
        /// Budget-side sort key with no display index. It is null when there is no budget detail.
        /// </summary>
        [DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
        public string HiddenSort
        {
            get
            {
                if (mBudgetDetail == null)
                {
                    return null;
                }
                return mBudgetDetail.HiddenSort;
            }
        }

        /// <summary>
        /// Despite the column name, the value is the contract detail's BudgetItemUID. It resolves
        /// through PayItemBudgetItemFactory.
        /// </summary>
        [DatabaseColumn("PayItemUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.PayItemServices.Budget.PayItemBudgetItemFactory", IsReadOnly=true, HumanReadableIndex=7.0f)]
        public Guid PayItemUID {
            get {
                if(mContractDetail == null) {
                    return Guid.Empty;
                }
                return mContractDetail.BudgetItemUID;
            }
        }

        /// <summary>
        /// Contract-side line ID, null without a contract detail.
        /// </summary>
        [DatabaseColumn("PayItemLineID", SqlDbType.NVarChar, 100, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=7.1f)]
        public string PayItemLineID {
            get { 
                if(mContractDetail == null) {
                    return null;
                }
                return mContractDetail.LineID;
            }
        }

        /// <summary>
        /// Walks from the contract detail to its BudgetItem and then its PayItem, returning null if
        /// any link in that chain is missing.
        /// </summary>
        [DatabaseColumn("PayItemDescription", SqlDbType.NVarChar, 5000, IsDatabaseColumn=false, UseMemoEditor=false, IsReadOnly=true, HumanReadableIndex=7.2f)]
        public string PayItemDescription {
            get { 
                if(mContractDetail != null && mContractDetail.BudgetItem != null && mContractDetail.BudgetItem.PayItem != null) {
                    return mContractDetail.BudgetItem.PayItem.Description;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the base's ZeroQuantityObject rather than null when there is no budget detail,
        /// so totals always have a Quantity to work with. In the grid, GetDisplayColumnValueEx
        /// still shows that case as blank.
        /// </summary>
        [ViewDependentColumn("CostItemQuantityChange", ViewDependency.Total)]
        [DatabaseColumn("CostItemQuantityChange", SqlDbType.Float, 8, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.Two, IsReadOnly=true, HumanReadableIndex=7.5f, SummaryFormat="{0:n}", IsCustomSummary=true)]
        public Quantity CostItemQuantityChange {
            get { 
                if(mBudgetDetail == null) {
                    return ZeroQuantityObject;
                }
                return mBudgetDetail.QuantityChange;
            }
        }

        /// <summary>
        /// Contract-side counterpart of CostItemQuantityChange, with the same zero-quantity
        /// fallback.
        /// </summary>
        [ViewDependentColumn("PayItemQuantityChange", ViewDependency.Total)]
        [DatabaseColumn("PayItemQuantityChange", SqlDbType.Float, 8, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.Two, IsReadOnly=true, HumanReadableIndex=7.6f, SummaryFormat="{0:n}", IsCustomSummary=true)]
        public Quantity PayItemQuantityChange {
            get { 
                if(mContractDetail == null) {
                    return ZeroQuantityObject;
                }
                return mContractDetail.QuantityChange;
            }
        }

        /// <summary>
        /// The unit comes from the budget detail when present, otherwise from the contract detail,
        /// otherwise Guid.Empty. The setter passes the value to the base, but the getter never
        /// reads it back.
        /// </summary>
        [DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsReadOnly=true, HumanReadableIndex=7.7f, IsUnitOfMeasureColumn=true)]
        public override Guid UnitOfMeasureUID {
            get { 
                if(mBudgetDetail == null) {
                    if(mContractDetail == null) {
                        return Guid.Empty;
                    }

                    return mContractDetail.UnitOfMeasureUID;
                }

                return mBudgetDetail.UnitOfMeasureUID;
            }
            set {
                base.UnitOfMeasureUID = value;
            }
        }

        /// <summary>
        /// Uses the same budget-first, then contract, then Guid.Empty order as UnitOfMeasureUID.
        /// </summary>
        [DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsReadOnly=true)]
        public override Guid AlternateUnitOfMeasureUID {
            get { 
                if(mBudgetDetail == null) {
                    if(mContractDetail == null) {
                        return Guid.Empty;
                    }

                    return mContractDetail.AlternateUnitOfMeasureUID;
                }

                return mBudgetDetail.AlternateUnitOfMeasureUID;
            }
            set {
                base.AlternateUnitOfMeasureUID = value;
            }
        }

        /// <summary>
        /// Returns 0.0 without a budget detail. For example, a contract-only row yields 0.0 here,
        /// which sums correctly, but the grid shows it blank.
        /// </summary>
        [ViewDependentColumn("TotalBudgetChange", ViewDependency.Currency)]
        [DatabaseColumn("TotalBudgetChange", SqlDbType.Float, 8, IsDatabaseColumn=false, FieldFormat=FieldFormat.Currency, DecimalPrecision=DecimalPrecision.Zero, IsReadOnly=true, HumanReadableIndex=8.0f, SummaryFormat="{0:C}", IsCustomSummary=true)]
        public double TotalBudgetChange {
            get {
                if(mBudgetDetail == null) {
                    return 0.0;
                }
                return mBudgetDetail.TotalBudgetChange;
            }
        }

        /// <summary>
        /// Returns 0.0 without a contract detail, so a budget-only row adds nothing to the price
        /// total.
        /// </summary>
        [ViewDependentColumn("TotalPriceChange", ViewDependency.Currency)]
        [DatabaseColumn("TotalPriceChange", SqlDbType.Float, 8, IsDatabaseColumn=false, FieldFormat=FieldFormat.Currency, DecimalPrecision=DecimalPrecision.Zero, IsReadOnly=true, HumanReadableIndex=9.0f, SummaryFormat="{0:C}", IsCustomSummary=true)]
        public double TotalPriceChange {
            get {
                if(mContractDetail == null) {
                    return 0.0;
                }
                return mContractDetail.TotalPriceChange;
            }
        }

        /// <summary>
        /// Always the job's default currency, whichever details are wrapped.
        /// </summary>
        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.CurrencyFactory", IsReadOnly=true, HumanReadableIndex=10.0f, IsNullAllowed=false, IsCurrencyColumn=true)]
		public override Guid CurrencyUID {
			get {
				return mJob.DefaultCurrencyUID;
			}
		}

        /// <summary>
        /// Budget-side man-hours, 0.0 when there is no budget detail.
        /// </summary>
        [DatabaseColumn("ManHourChange", SqlDbType.Float, 8, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.Two, IsReadOnly=true, HumanReadableIndex=10.1f, SummaryFormat="{0:n}", IsCustomSummary=true)]
        public double ManHourChange {
            get {
                if(mBudgetDetail == null) {
                    return 0.0;
                }
                return mBudgetDetail.ManHourChange;
            }
        }

        /// <summary>
        /// An indexed column with ten slots. The "@" name is matched by prefix in
        /// GetDisplayColumnValueEx. The index is passed to the budget detail without a range check
        /// here, and the result is 0 when there is no budget detail.
        /// </summary>
        [ViewDependentColumn("_TopLevelCategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = 10)]
        [DatabaseColumn("_TopLevelCategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, FieldFormat = FieldFormat.Currency, DecimalPrecision = DecimalPrecision.Zero, IsReadOnly = true, HumanReadableIndex = 10.2f, SummaryFormat = "{0:C}", IsCustomSummary = true)]
        public double GetTopLevelCategoryTotalCost(int index) {
            if (mBudgetDetail == null)
            {
                return 0;
            }
            return mBudgetDetail.GetTopLevelCategoryTotalCost(index);
        }
        /// <summary>
        /// Accepts and discards any value. The total is always read back from the budget detail.
        /// </summary>
        public void SetTopLevelCategoryTotalCost(int index, double value) { }

        /// <summary>
        /// Read straight from mChange, with no null fallback unlike CreateDate.
        /// </summary>
        [DatabaseColumn("ApprovedDate", SqlDbType.DateTime, 8, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=11.0f)]
        public DateTime ApprovedDate {
            get { return mChange.ApprovedDate; }
        }

        /// <summary>
        /// Read straight from mChange, with no null fallback.
        /// </summary>
        [DatabaseColumn("ApprovedBy", SqlDbType.NVarChar, 50, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=12.0f)]
        public string ApprovedBy {
            get { return mChange.ApprovedBy; }
        }

        /// <summary>
        /// Change-level tag. It is Guid.Empty only when there is no change.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.JobServices.UserTagFactory", IsReadOnly=true, HumanReadableIndex=13.0f)]
        public Guid UserTag1UID {
            get {
                if(mChange == null) {
                    return Guid.Empty;
                }
                return mChange.UserTag1UID;
            }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.JobServices.UserTagFactory", IsReadOnly=true, HumanReadableIndex=14.0f)]
        public Guid UserTag2UID {
            get {
                if(mChange == null) {
                    return Guid.Empty;
                }
                return mChange.UserTag2UID;
            }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.JobServices.UserTagFactory", IsReadOnly=true, HumanReadableIndex=15.0f)]
        public Guid UserTag3UID {
            get {
                if(mChange == null) {
                    return Guid.Empty;
                }
                return mChange.UserTag3UID;
            }
        }

        /// <summary>
        /// Change-level free text that may be shown as a hyperlink. It is null when there is no
        /// change.
        /// </summary>
        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=16.0f, IsHyperlinkingAllowed=true)]
        public string UserDefined1 {
            get { 
                if(mChange == null) {
                    return null;
                }
                return mChange.UserDefined1;
            }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=17.0f, IsHyperlinkingAllowed=true)]
        public string UserDefined2 {
            get { 
                if(mChange == null) {
                    return null;
                }
                return mChange.UserDefined2;
            }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=18.0f, IsHyperlinkingAllowed=true)]
        public string UserDefined3 {
            get { 
                if(mChange == null) {
                    return null;
                }
                return mChange.UserDefined3;
            }
        }

        /// <summary>
        /// Marked to default to the current date. The getter itself returns EmptyDateTime when
        /// there is no change.
        /// </summary>
        [DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsDatabaseColumn=false, IsReadOnly=true, IsDateDefaultNow=true, HumanReadableIndex=19.0f)]
        public DateTime LastChanged {
            get { 
                if(mChange == null) {
                    return DataAccess.DataAccessManager.EmptyDateTime;
                }
                return mChange.LastChanged;
            }
        }

        /// <summary>
        /// Null when there is no change.
        /// </summary>
        [DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, IsDatabaseColumn=false, IsReadOnly=true, HumanReadableIndex=20.0f)]
        public string LastChangedBy {
            get { 
                if(mChange == null) {
                    return null;
                }
                return mChange.LastChangedBy;
            }
        }

        /// <summary>
        /// Tag taken from the contract detail. Its caption settings point at the pay item's
        /// UserTag1UID column.
        /// </summary>
        [DatabaseColumn("PayItemUserTag1UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.JobServices.UserTagFactory", CaptionFactoryName="TalvoNix.PayItemServices.PayItemFactory", CaptionColumnName="UserTag1UID", IsReadOnly=true, HumanReadableIndex=50.1f)]
        public Guid PayItemUserTag1UID {
            get {
                if(mContractDetail == null) {
                    return Guid.Empty;
                }

                return mContractDetail.UserTag1UID;
            }
        }

        /// <summary>
        /// Tag taken from the contract detail. Its caption settings point at the pay item's
        /// UserTag2UID column.
        /// </summary>
        [DatabaseColumn("PayItemUserTag2UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.JobServices.UserTagFactory", CaptionFactoryName="TalvoNix.PayItemServices.PayItemFactory", CaptionColumnName="UserTag2UID", IsReadOnly=true, HumanReadableIndex=50.2f)]
        public Guid PayItemUserTag2UID {
            get {
                if(mContractDetail == null) {
                    return Guid.Empty;
                }

                return mContractDetail.UserTag2UID;
            }
        }

        /// <summary>
        /// Tag taken from the contract detail. Its caption settings point at the pay item's
        /// UserTag3UID column.
        /// </summary>
        [DatabaseColumn("PayItemUserTag3UID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.JobServices.UserTagFactory", CaptionFactoryName="TalvoNix.PayItemServices.PayItemFactory", CaptionColumnName="UserTag3UID", IsReadOnly=true, HumanReadableIndex=50.3f)]
        public Guid PayItemUserTag3UID {
            get {
                if(mContractDetail == null) {
                    return Guid.Empty;
                }

                return mContractDetail.UserTag3UID;
            }
        }

        /// <summary>
        /// A row is visible if it wraps either detail. It is also visible if it wraps neither but
        /// the change has no details at all, so a change without lines still gets one row. A row
        /// wrapping neither detail for a change that does have details is hidden.
        /// </summary>
        [DatabaseColumn("IsVisible", SqlDbType.Bit, 1, IsDatabaseColumn=false)]
        public bool IsVisible {
            get {
                return mBudgetDetail != null || mContractDetail != null || (mChange != null && !mChange.HasDetails);
            }
        }

        /// <summary>
        /// Every column is read-only for every input source. Data here only changes through the
        /// wrapped objects.
        /// </summary>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource) {
            return true;
        }

        /// <summary>
        /// Starts from the base style and adds FilterListByPresence only for ChangeStatus. Other
        /// columns keep the base style unchanged.
        /// </summary>
        public override DisplayStyle GetDisplayStyle(String columnName) {
            var displayStyle = base.GetDisplayStyle(columnName);
            if (columnName == nameof(ChangeStatus))
            {
                displayStyle |= DisplayStyle.FilterListByPresence;
            }
            return displayStyle;
        }

        /// <summary>
        /// While a filter value is being sought, the base value is returned unchanged, so a missing
        /// side reads as zero or Guid.Empty. Otherwise each missing side's numeric and ID columns
        /// return null so the grid leaves them blank. For example, with no budget detail,
        /// TotalBudgetChange displays blank even though the property returns 0.0. Columns that
        /// already return null, such as PhaseCode or PayItemDescription, are not listed here.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, String columnName) {
            if(!IsSeekingFilterValue) {
                if(mBudgetDetail == null) {
                    // StartsWith covers all ten indexed category-cost column names at once.
                    if(
                        columnName == "CostItemUID" ||
                        columnName == "CostItemQuantityChange" ||
                        columnName == "TotalBudgetChange" ||
                        columnName == "ManHourChange" ||
                        columnName.StartsWith("_TopLevelCategoryTotalCost@")
                    ) {
                        return null;
                    }
                }

                // PayItemDescription is not in this list because its getter already returns null
                // when there is no contract detail.
                if(mContractDetail == null) {
                    if(
                        columnName == "PayItemUID" ||
                        columnName == "PayItemLineID" ||
                        columnName == "PayItemQuantityChange" ||
                        columnName == "TotalPriceChange" ||
                        columnName == "PayItemUserTag1UID" ||
                        columnName == "PayItemUserTag2UID" ||
						columnName == "PayItemUserTag3UID"
					)
					{
                        return null;
                    }
                }
            }

            // Reached for every column not blanked above, including all change-level ones.
            return base.GetDisplayColumnValueEx(info,columnName);
        }

        /// <summary>
        /// Compares the status string to the enum member's name. It reads ChangeStatus, so it needs
        /// a non-null change.
        /// </summary>
        public bool IsApproved {
            get { return ChangeStatus == Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Approved); }
        }

        /// <summary>
        /// Same string comparison as IsApproved, against the Rejected member's name.
        /// </summary>
        public bool IsRejected {
            get { return ChangeStatus == Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Rejected); }
        }
    }
}
