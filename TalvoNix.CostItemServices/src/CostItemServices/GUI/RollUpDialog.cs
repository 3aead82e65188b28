/*
 * Lets the user pick a quantity roll-up for one cost item and tick which of its child cost items
 * (or, for a cost item without children, which of its employments that can have a roll-up) should
 * be assigned to it. Init fills the header fields, wires the roll-up lookup and calls InitGrid,
 * which loads one DataTable row per item and binds it to the grid. A change to a row's Include
 * cell or to the lookup goes through HandleColumnChanged to Recalc, which refreshes the new-code
 * column and the previewed take-off quantity. The cell-indent and draw handlers place an up-arrow
 * in quantity cells using the same test, and the OK handler checks the choice before SelectedItems
 * is read. Init must run before SelectedRollUp or SelectedItems, because both read objects that
 * Init creates.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI {
    public class RollUpDialog : RollUpForm {
        /// <summary>
        /// Created in Init with the cost item's current roll-up preselected, and bound to
        /// lkupRollUp.
        /// </summary>
        BusinessObjectLookUpController mRollUpBoluc;
        /// <summary>
        /// One row per listed child cost item or employment, built by InitGrid; the
        /// SourceBusinessObject column keeps the business object behind each row.
        /// </summary>
        DataTable mDataTable;
        CostItem mCostItem;              
        /// <summary>
        /// Set while Recalc runs, so that cell writes made by Recalc do not start Recalc again.
        /// </summary>
        bool mHandlingColumnChange;
        DecimalPrecisionController.FormatInfo mQuantityFormatInfo;
        GridCellStyleController mStyleController;

        /// <summary>
        /// Null when nothing is selected or when the selected value is not a QuantityRollUp.
        /// </summary>
        public QuantityRollUp SelectedRollUp { get { return mRollUpBoluc.SelectedValue as QuantityRollUp; } }

        /// <summary>
        /// Builds a new array on each read, with one Result for every grid row, ticked or not, so
        /// its length equals the row count; an unticked row carries Guid.Empty as its roll-up UID.
        /// </summary>
        public Result[] SelectedItems {
            get {
                // With no roll-up selected, even ticked rows get Guid.Empty.
                Guid uid = SelectedRollUp?.UID ?? Guid.Empty;
                return mDataTable.AsEnumerable()
                    .Select(row => new Result {
                        RollingUpItem = (IQuantityRollUpItem)row["SourceBusinessObject"],
                        RollUpUID = (bool)row["Include"] ? uid : Guid.Empty,
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Pairs a listed item with the roll-up UID it should get: the selected roll-up's UID, or
        /// Guid.Empty if it is not to be included.
        /// </summary>
        public class Result {
            public IQuantityRollUpItem RollingUpItem;
            public Guid RollUpUID;
        }

        /// <summary>
        /// The label chosen here and the row type chosen in InitGrid both depend on HasChildren, so
        /// the text matches what the grid lists.
        /// </summary>
        public void Init(CostItem item) {
            if(item.HasChildren) {
                lblTop.Text = UIContent.RollUpDialog_LabelTextSuperiorCostItem;
            } else {
                lblTop.Text = UIContent.RollUpDialog_LabelTextTerminalCostItem;
            }

            mCostItem = item;
            mRollUpBoluc = new BusinessObjectLookUpController(item.JobAttachedTo,
                QuantityRollUpFactory.GetFactory(), item.QuantityRollUp, lkupRollUp, true);
            // A new lookup value changes what every ticked row rolls up to, so it reruns the whole
            // recalculation.
            mRollUpBoluc.BusinessObjectChanged += HandleBusinessObjectChanged;
            mRollUpBoluc.IsPickRegister = true;
            // Requests for a custom popup open the selection register instead of the lookup's own
            // list.
            mRollUpBoluc.CustomPopupRequest += HandleCustomPopupRequest;

            // The returned format info is reused in Recalc, so the recalculated quantity is shown
            // with the same precision as the starting value.
            mQuantityFormatInfo = mDpController.AddControl(txtTakeOffQty, DecimalPrecision.Quantity);

            txtCode.Text = mCostItem.ReadableWbsCode;
            txtDescription.Text = mCostItem.Description;
            txtUM.Text = GetUMText(mCostItem.UnitOfMeasure);
            txtTakeOffQty.Text = mCostItem.TakeOffQuantity.Value.ToString(
                mQuantityFormatInfo.FormatString, mQuantityFormatInfo.CurrencyFormatProvider);

            // Rows already assigned to the current roll-up start ticked, and InitGrid ends with a
            // first Recalc.
            InitGrid(mCostItem.QuantityRollUp);
            btnOk.Click += HandleOkClick;
        }

        void HandleBusinessObjectChanged(object sender, BusinessObject newValue) {
            // HandleColumnChanged ignores its arguments, so null is enough to force a
            // recalculation.
            HandleColumnChanged(null, null);
        }

        void HandleCustomPopupRequest(BusinessObjectLookUpController controller) {
            // Posts ShowPickRegister to the GUI thread's queue instead of opening the register
            // while the lookup's event is still being handled.
            GuiThreadInvoker.BeginInvoke(new Action(ShowPickRegister));
        }

        void ShowPickRegister() {
            var register = DialogManager.Instance.ShowSelectionRegisterDialog(
                mRollUpBoluc.Job, QuantityRollUpFactory.GetFactory(), false, this);

            // A cancelled register leaves the current selection as it was.
            if (!register.Cancelled) {
                mRollUpBoluc.SelectedValue = register.SelectedRow as BusinessObject;
            }
        }
        
        /// <summary>
        /// Recalc writes RollUpCodeNew cells, which raises ColumnChanged on mDataTable again; the
        /// flag makes those nested calls return at once, and finally clears it even if Recalc
        /// throws.
        /// </summary>
        void HandleColumnChanged(object sender, DataColumnChangeEventArgs e) {
            if(!mHandlingColumnChange) {
                try {
                    mHandlingColumnChange = true;
                    Recalc();
                } finally {
                    mHandlingColumnChange = false;
                }
            }
        }

        /// <summary>
        /// Shows the selected roll-up's description and unit, fills each row's new code, and sums
        /// the stored quantities of the ticked rows into the take-off quantity preview.
        /// </summary>
        private void Recalc() {
            QuantityRollUp rollUp = this.SelectedRollUp;
            // With no roll-up selected, both roll-up text boxes are cleared.
            txtRollUpDescription.Text = rollUp?.Description;
            txtRollUpUM.Text = GetUMText(rollUp?.UnitOfMeasure);

            // BeginUpdate/EndUpdate stop the grid repainting once per cell written in the loop.
            gridItems.BeginUpdate();
            double totalQty = 0;
            try {
                foreach(DataRow row in mDataTable.Rows) {
                    bool include = (bool)row["Include"];

                    if(include) {
                        row["RollUpCodeNew"] = rollUp?.Code;
                    } else {
                        row["RollUpCodeNew"] = "";
                    }

                    // If the roll-up's unit cannot contribute to the cost item's unit, no row is
                    // added and the preview shows 0.
                    if(rollUp != null &&
                            Account.CanContributeQuantity(rollUp.UnitOfMeasure, mCostItem.UnitOfMeasure)) {

                        var item = row["SourceBusinessObject"] as IQuantityRollUpItem;
                        if(item != null) {
                            // Only ticked rows pass a roll-up, so unticked rows add nothing to the
                            // total.
                            QuantityRollUp itemRollUp = include ? rollUp : null;
                            if(itemRollUp != null) {
                                totalQty += CalculateQuantity(rollUp, item, itemRollUp);
                            }
                        }
                    }
                }
            } finally {
                gridItems.EndUpdate();
            }

            // The sum is in stored values and is divided by the cost item unit's Factor for
            // display; for example, a stored total of 2500 with a Factor of 1000 shows as 2.5.
            txtTakeOffQty.Text = (totalQty / mCostItem.UnitOfMeasure.Factor).ToString(
                mQuantityFormatInfo.FormatString, mQuantityFormatInfo.CurrencyFormatProvider);
        }

        /// <summary>
        /// Walks the roll-up tree from rollUp down. The item adds its own stored quantity at each
        /// node whose UID equals itemRollUp's and whose unit it can contribute to, and each child's
        /// subtotal is added after scaling. In Recalc's call itemRollUp is rollUp itself, so the
        /// item is matched at the first level.
        /// </summary>
        static double CalculateQuantity(QuantityRollUp rollUp, IQuantityRollUpItem item, QuantityRollUp itemRollUp) {
            double qty = 0;

            if(itemRollUp.UID == rollUp.UID &&
                    Account.CanContributeQuantity(rollUp.UnitOfMeasure, item.UnitOfMeasure)) {

                // Employments add their quantity less waste; cost items add their take-off
                // quantity.
                var emp = item as Employment;
                if(emp != null) {
                    qty += emp.QuantityLessWaste.StoredValue;
                } else {
                    var costItem = item as CostItem;
                    // A cost item counts only when its IsSuspendedForRollUp matches its parent's.
                    if(costItem != null && costItem.IsSuspendedForRollUp == costItem.ParentCostItem.IsSuspendedForRollUp) {
                        qty += costItem.TakeOffQuantity.StoredValue;
                    }
                }
            }

            foreach(QuantityRollUp child in rollUp.Children) {
                // Same measurement type gives a factor of 1; otherwise it is the ratio of the unit
                // factors, e.g. parent Factor 1000 and child Factor 1 scale the child subtotal by
                // 1000.
                double conversionFactor =
                    rollUp.UnitOfMeasure.MeasurementTypeUID == child.UnitOfMeasure.MeasurementTypeUID ?
                        1 : (rollUp.UnitOfMeasure.Factor / child.UnitOfMeasure.Factor);
                qty += conversionFactor * CalculateQuantity(child, item, itemRollUp);
            }

            return qty;
        }

        /// <summary>Returns a value indicating whether the quantity grid should show an "up-green"
        /// arrow or not.</summary>
        bool CanShowRollUpIndicator(bool include, IQuantityRollUpItem source) {
            // True only for a ticked row with a roll-up selected whose unit can contribute to both
            // the dialog's cost item and the row's item; a cost item row also needs the same
            // IsSuspendedForRollUp as the dialog's cost item.
            QuantityRollUp rollUp = this.SelectedRollUp;
            if(rollUp != null && include &&
                    Account.CanContributeQuantity(rollUp.UnitOfMeasure, mCostItem.UnitOfMeasure) &&
                    Account.CanContributeQuantity(rollUp.UnitOfMeasure, source.UnitOfMeasure)) {

                var costItem = source as CostItem;
                return costItem == null || costItem.IsSuspendedForRollUp == mCostItem.IsSuspendedForRollUp;
            }

            return false;
        }

        /// <summary>
        /// Loads the rows between BeginLoadData and EndLoadData, sets up the columns and handlers,
        /// and runs a first recalculation.
        /// </summary>
        private void InitGrid(QuantityRollUp initialSelection) {
            mDataTable = new DataTable();
            mDataTable.BeginLoadData();
            bool showingEmployments;
            try {
                mDataTable.Columns.Add(ColumnNames.Include, typeof(bool));
                mDataTable.Columns.Add(ColumnNames.Code, typeof(string));
                // Only employment rows fill RowNumber, and its column is added only when
                // employments are shown.
                mDataTable.Columns.Add(ColumnNames.RowNumber, typeof(int));
                mDataTable.Columns.Add(ColumnNames.Description, typeof(string));
                mDataTable.Columns.Add(ColumnNames.Quantity, typeof(double));
                mDataTable.Columns.Add(ColumnNames.UnitOfMeasure, typeof(string));
                mDataTable.Columns.Add(ColumnNames.RollUpCodeExisting, typeof(string));
                mDataTable.Columns.Add(ColumnNames.RollUpCodeNew, typeof(string));
                // Typed as object so it can hold either a CostItem or an Employment;
                // SelectedItems, Recalc and the cell handlers read it back.
                mDataTable.Columns.Add(ColumnNames.SourceBusinessObject, typeof(object));

                if(mCostItem.HasChildren) {
                    showingEmployments = false;
                    foreach(CostItem childCostItem in mCostItem.ChildCostItems) {
                        DataRow row = mDataTable.NewRow();
                        row[ColumnNames.Code] = childCostItem.ReadableWbsCode;
                        row[ColumnNames.Description] = childCostItem.Description;
                        row[ColumnNames.Quantity] = childCostItem.TakeOffQuantity.Value;
                        row[ColumnNames.UnitOfMeasure] = GetUMText(childCostItem.UnitOfMeasure);
                        row[ColumnNames.RollUpCodeExisting] = childCostItem.QuantityRollUp?.Code ?? "";
                        // A row starts ticked when its current roll-up UID equals the roll-up
                        // preselected in the lookup.
                        row[ColumnNames.Include] = initialSelection?.UID == childCostItem.QuantityRollUpUID;
                        row[ColumnNames.SourceBusinessObject] = childCostItem;
                        mDataTable.Rows.Add(row);
                    }
                } else {
                    showingEmployments = true;
                    // Only employments that can have a roll-up are listed, in RowNumber order.
                    foreach(Employment employment in mCostItem.Employments.OfType<Employment>()
                            .Where(emp => emp.CanHaveRollUp)
                            .OrderBy(emp => emp.RowNumber)) {
                        DataRow row = mDataTable.NewRow();
                        row[ColumnNames.Code] = employment.Code;
                        row[ColumnNames.RowNumber] = employment.RowNumber;
                        row[ColumnNames.Description] = employment.Description;
                        row[ColumnNames.Quantity] = employment.QuantityLessWaste.Value;
                        row[ColumnNames.UnitOfMeasure] = GetUMText(employment.UnitOfMeasure);
                        row[ColumnNames.RollUpCodeExisting] = employment.QuantityRollUp?.Code ?? "";
                        row[ColumnNames.Include] = initialSelection?.UID == employment.QuantityRollUpUID;
                        row[ColumnNames.SourceBusinessObject] = employment;
                        mDataTable.Rows.Add(row);
                    }
                }
            } finally {
                mDataTable.EndLoadData();
            }

            // Grouping, filtering, sorting, the new-item row and the find panel are turned off, so
            // the grid shows just the loaded rows in load order.
            gridItems.PrimaryView.OptionsView.ShowGroupPanel = false;
            gridItems.PrimaryView.OptionsView.ColumnAutoWidth = true;
            gridItems.PrimaryView.OptionsView.NewItemRowPosition =
                    DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
            gridItems.PrimaryView.OptionsCustomization.AllowFilter = false;
            gridItems.PrimaryView.OptionsCustomization.AllowGroup = false;
            gridItems.PrimaryView.OptionsCustomization.AllowSort = false;
            gridItems.DisableFindControl = true;

            gridItems.BeginUpdate();
            try {
                // Include is the only column AddColumn leaves editable, and it uses the grid's
                // check editor.
                AddColumn(gridItems.PrimaryView, ColumnNames.Include,
                    UIContent.RollUpDialog_Include, 40, gridItems.CheckEditor);
                if(showingEmployments) {
                    AddColumn(gridItems.PrimaryView, ColumnNames.RowNumber,
                        DefaultColumnCaptions.ResourceEmployments_RowNumber, 40);
                }
                AddColumn(gridItems.PrimaryView, ColumnNames.Code,
                    showingEmployments ? DefaultColumnCaptions.ResourceEmployments_Code :
                        DefaultColumnCaptions.CostItems_WbsCode, 70);
                AddColumn(gridItems.PrimaryView, ColumnNames.Description,
                    showingEmployments ? DefaultColumnCaptions.ResourceEmployments_Description :
                        DefaultColumnCaptions.CostItems_Description, 250);
                DevExpress.XtraGrid.Columns.GridColumn quantityColumn = AddColumn(
                    gridItems.PrimaryView, ColumnNames.Quantity,
                    showingEmployments ? DefaultColumnCaptions.ResourceEmployments_QuantityLessWaste :
                        DefaultColumnCaptions.CostItems_TakeOffQuantity, 80);
                AddColumn(gridItems.PrimaryView, ColumnNames.UnitOfMeasure,
                    showingEmployments ? DefaultColumnCaptions.ResourceEmployments_UnitOfMeasureUID :
                        DefaultColumnCaptions.CostItems_UnitOfMeasureUID, 80);
                AddColumn(gridItems.PrimaryView, ColumnNames.RollUpCodeExisting,
                    UIContent.RollUpDialog_RollUpCodeExisting, 80);
                AddColumn(gridItems.PrimaryView, ColumnNames.RollUpCodeNew,
                    UIContent.RollUpDialog_RollUpCodeNew, 80);

                gridItems.SetDataSource(mDataTable);
                // Applies quantity precision to the grid's quantity column, as Init did for the
                // text box.
                mDpController.AddGridColumn(quantityColumn, DecimalPrecision.Quantity);

                mStyleController = new GridCellStyleController(gridItems, null, null);
                mStyleController.CustomDisplayStyle += HandleCustomDisplayStyle;
                // PostEditor sends each check-box click to the DataTable at once, so ColumnChanged
                // and Recalc run without waiting for the cell to lose focus.
                gridItems.CheckEditor.EditValueChanged += HandleEditValueChanged;
                // Subscribed after the rows are loaded, so loading starts no recalculation; the
                // explicit call below does the first one.
                mDataTable.ColumnChanged += HandleColumnChanged;

                gridItems.PrimaryView.CustomDrawCell += HandleCustomDrawCell;
                gridItems.PrimaryView.CellIndent += HandleCellIndent;

                HandleColumnChanged(null, null);
            } finally {
                gridItems.EndUpdate();
            }
        }

        /// <summary>
        /// Indents quantity text by the arrow's width plus one pixel on exactly the rows where
        /// HandleCustomDrawCell draws the arrow, so text and image do not overlap.
        /// </summary>
        void HandleCellIndent(GridViewEx sender, GridViewEx.CellIndentEventArgs e) {
            if(e.FieldName == ColumnNames.Quantity) {
                var dataBoundRow = sender.GetRow(e.RowHandle) as DataRowView;
                if(dataBoundRow != null &&
                        dataBoundRow["SourceBusinessObject"] is IQuantityRollUpItem source &&
                        CanShowRollUpIndicator((bool)dataBoundRow[ColumnNames.Include], source)) {
                    e.IndentPoints = CostItemGUIUtils.UpGreenImage.Width + 1;
                }
            }
        }

        void HandleCustomDrawCell(object sender, RowCellCustomDrawEventArgs e) {
            if(e.Column.FieldName == ColumnNames.Quantity) {
                var view = (DevExpress.XtraGrid.Views.Grid.GridView)sender;
                var dataBoundRow = view.GetRow(e.RowHandle) as DataRowView;
                if(dataBoundRow != null &&
                        dataBoundRow["SourceBusinessObject"] is IQuantityRollUpItem source &&
                        CanShowRollUpIndicator((bool)dataBoundRow[ColumnNames.Include], source) &&
                        (e.Cell as GridCellInfo)?.ViewInfo is TextEditViewInfo viewInfo) {
                    // Draws the cell normally, overlays the arrow 1 px from the cell's left edge
                    // and 2 px below its top, then sets Handled so the grid does not draw the cell
                    // again.
                    e.DefaultDraw();
                    Rectangle bounds = ((GridCellInfo)e.Cell).Bounds;
                    int x = bounds.X + 1;
                    e.Graphics.DrawImageUnscaled(CostItemGUIUtils.UpGreenImage, x, e.Bounds.Y + 2);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Setting VisibleIndex to AbsoluteIndex shows the columns in the order they are added.
        /// </summary>
        DevExpress.XtraGrid.Columns.GridColumn AddColumn(GridViewEx view, string fieldName,
                string caption, int width, DevExpress.XtraEditors.Repository.RepositoryItem editor = null) {
            DevExpress.XtraGrid.Columns.GridColumn col = view.Columns.AddField(fieldName);
            col.Name = "col" + fieldName;
            col.Caption = caption;
            col.VisibleIndex = col.AbsoluteIndex;
            col.Width = width;
            col.OptionsColumn.AllowEdit = fieldName == ColumnNames.Include;
            if(editor != null) {
                col.ColumnEdit = editor;
            }
            return col;
        }

        /// <summary>
        /// Commits the check editor's value to the bound row as soon as it changes.
        /// </summary>
        void HandleEditValueChanged(object sender, EventArgs e) {
            gridItems.FocusedView?.PostEditor();
        }

        /// <summary>
        /// Marks cost items suspended by the user, and styles every column but Include as
        /// read-only; a null column gets Normal.
        /// </summary>
        DisplayStyle HandleCustomDisplayStyle(DevExpress.XtraGrid.Columns.GridColumn column, object row) {
            var displayStyle = DisplayStyle.Normal;
            if(column != null) {
                DataRowView bindableRow = row as DataRowView;
                if(bindableRow != null && bindableRow["SourceBusinessObject"] is CostItem costItem &&
                        costItem.IsSuspendedByUser) {
                    displayStyle |= DisplayStyle.IsSuspendedByUser;
                }
                if(column.FieldName != ColumnNames.Include) {
                    displayStyle |= DisplayStyle.ReadOnly;
                }
            }
            return displayStyle;
        }

        /// <summary>
        /// Setting DialogResult to None on a failed check keeps the dialog open.
        /// </summary>
        void HandleOkClick(object sender, EventArgs e) {
            if(this.SelectedRollUp == null) {
                Utility.MessageBoxShow(UIContent.RollUpDialog_NoRollUpSelected);
                this.DialogResult = DialogResult.None;
                return;
            }

            // Length is zero only when the grid has no rows, and the user is asked to confirm
            // before going on.
            if(this.SelectedItems.Length == 0) {
                if(Utility.MessageBoxShow(this, UIContent.RollUpDialog_NoItems, UIContent.Attention,
                        MessageBoxButtons.YesNo) != DialogResult.Yes) {
                    this.DialogResult = DialogResult.None;
                    return;
                }

            } else if(this.SelectedItems.Any(r => (r.RollingUpItem as CostItem)?.QuantityDriver?.IsRollUp == true &&
                    r.RollUpUID != r.RollingUpItem.QuantityRollUpUID)) {
                /* If any rolled-up items would move, confirm the operation. */
                if(Utility.MessageBoxShow(this, UIContent.RollUpDialog_WarnChangingRolledUpItem,
                        UIContent.Attention, MessageBoxButtons.YesNo) != DialogResult.Yes) {
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a null unit or a null display value.
        /// </summary>
        static string GetUMText(UnitOfMeasure um) {
            return um?.GetDisplayColumnValue(nameof(UnitOfMeasure.Name))?.ToString() ?? "";
        }

        /// <summary>
        /// Returns false if the cost item cannot change its quantity driver, or if the roll-up UID
        /// is read-only on the cost item, on any child cost item, or on any employment that can
        /// have a roll-up. Children and employments are checked whichever of them the dialog will
        /// list.
        /// </summary>
        public static bool CanShow(CostItem costItem) {
            if(!costItem.CanChangeQuantityDriver) {
                return false;
            }

            if(costItem.IsColumnReadOnly(nameof(CostItem.QuantityRollUpUID), InputSource.Normal)) {
                return false;
            }

            /* If we're not showing child cost items, make sure its not possible we are
             * going to need to edit employments and risk data corruption later on. */
            if(costItem.ChildCostItems.Any(ch => ch.IsColumnReadOnly(
                    nameof(CostItem.QuantityRollUpUID), InputSource.Normal))) {
                return false;
            }
            if(costItem.Employments.OfType<Employment>().Any(emp => emp.CanHaveRollUp &&
                    emp.IsColumnReadOnly(nameof(Employment.QuantityRollUpUID), InputSource.Normal))) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// SelectedItems, Recalc and the cell handlers also use the literal names "Include",
        /// "RollUpCodeNew" and "SourceBusinessObject", so renaming a constant means changing those
        /// strings too.
        /// </summary>
        static class ColumnNames {
            public const string Include = "Include";
            public const string RowNumber = "RowNumber";
            public const string Code = "Code";
            public const string Description = "Description";
            public const string Quantity = "Quantity";
            public const string UnitOfMeasure = "UnitOfMeasure";
            public const string RollUpCodeExisting = "RollUpCodeExisting";
            public const string RollUpCodeNew = "RollUpCodeNew";
            public const string SourceBusinessObject = "SourceBusinessObject";
        }
    }
}
