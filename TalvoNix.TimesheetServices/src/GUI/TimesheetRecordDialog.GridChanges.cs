/*
 * Keeps the timesheet dialog's three grids consistent with each other and with the timesheet's
 * business objects. The cost-item grid is transposed: each tracking item is a column named by its
 * UID in "N" format, and each field (job code, phase code, quantities, costs, comment) is a fixed
 * row handle. The employee-time and expense-detail grids use column names made of a prefix plus
 * that same UID. Focus handlers decide cell editability and mirror row focus across views. Edits
 * in the backing DataTables become undoable work requests, and business-object change
 * notifications are sorted and then queued onto the GUI thread with GuiThreadInvoker.BeginInvoke
 * to add, remove or rewrite columns.
 */
using System;
using System.Collections;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices.GUI
{
    public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
    {
        #region gridview handling

        /// <summary>
        /// Sets the read-only state of the focused cost-item cell. Because items are columns and
        /// fields are rows, the decision needs both the column and the row handle. In the New Item
        /// column, a row other than job code, phase code or comment falls through every branch, so
        /// its read-only state is left as it was.
        /// </summary>
        private void UpdateColumnEditors(GridColumn focusedColumn, int focusedRowHandle)
        {
            if (focusedColumn != null)
            {
                if (focusedColumn.FieldName == NewItemColumnName)
                {
                    if (focusedRowHandle == RowJobCode)
                    {
                        GridControlEx.SetColumnReadOnly(focusedColumn, mIsReadOnly);
                    }
                    else if (focusedRowHandle == RowPhaseCode)
                    {
                        // The New Item phase code stays locked until HandleCostItemsColumnChanged
                        // has stored a job code in mNewItemJobCode. For example, with an editable
                        // dialog and mNewItemJobCode still null, readOnly is true.
                        bool readOnly = mIsReadOnly || mNewItemJobCode == null;
                        GridControlEx.SetColumnReadOnly(focusedColumn, readOnly);

                        mPhaseCodeEditor.ReadOnly = readOnly;

                        if (readOnly)
                        {
                            // A locked phase editor loses its drop-down button. When it is
                            // unlocked, a button is added only if none is present, so repeated
                            // focus changes never stack buttons.
                            mPhaseCodeEditor.Buttons.Clear();
                        }
                        else
                        {
                            if (mPhaseCodeEditor.Buttons.Count == 0)
                            {
                                mPhaseCodeEditor.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo));
                            }
                        }
                    }
                    else if (focusedRowHandle == RowComment)
                    {
                        GridControlEx.SetColumnReadOnly(focusedColumn, true);
                    }
                }
                else
                {
                    // progressInvalid is true when no item matches the column or the item has no
                    // job code. It is tested before progress.IsOrphan in the conditions below, so
                    // a null progress is never dereferenced.
                    CostItemProgress progress = GetCostItemProgress(focusedColumn);
                    bool progressInvalid = (progress == null || string.IsNullOrEmpty(progress.JobCode));

                    // The job-code row is editable when there is no item, the item is empty, or
                    // its job code still resolves to a published job in mJob. If the code does not
                    // resolve, none of the later row checks match the job-code row, so it reaches
                    // the final else and is locked.
                    if (focusedRowHandle == RowJobCode &&
                        (progress == null || progress.IsEmpty || PublishedJobFactory.GetFactory().GetBusinessObject(mJob, "Code", progress.JobCode) != null))
                    {
                        // Job Code
                        GridControlEx.SetColumnReadOnly(focusedColumn, mIsReadOnly);
                    }
                    else if (focusedRowHandle == RowPhaseCode)
                    {
                        // Phase Code
                        bool readOnly = mIsReadOnly || progressInvalid || progress.IsOrphan;
                        // Phase code is locked when the dialog is read-only, the item has no job
                        // code, or the item is orphaned.
                        GridControlEx.SetColumnReadOnly(focusedColumn, readOnly);

                        mPhaseCodeEditor.ReadOnly = readOnly;

                        if (readOnly)
                        {
                            mPhaseCodeEditor.Buttons.Clear();
                        }
                        else
                        {
                            if (mPhaseCodeEditor.Buttons.Count == 0)
                            {
                                mPhaseCodeEditor.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo));
                            }
                        }
                    }
                    else if (focusedRowHandle == RowPeriodQuantity)
                    {
                        // Frequency Quantity
                        bool readOnly = mIsReadOnly || progressInvalid || string.IsNullOrEmpty(progress.PhaseCode) || progress.IsOrphan;
                        // Period quantity also needs a phase code, so its lock condition is the
                        // phase-code condition plus an empty PhaseCode check.
                        GridControlEx.SetColumnReadOnly(focusedColumn, readOnly);

                        mQuantityEditor.ReadOnly = readOnly;
                    }
                    else if (focusedRowHandle == RowComment)
                    {
                        // The comment row depends only on whether the item has a job code, not on
                        // mIsReadOnly.
                        GridControlEx.SetColumnReadOnly(focusedColumn, progressInvalid);
                    }
                    else
                    {
                        // Every remaining row, such as descriptions, planned values and costs, is
                        // always locked.
                        GridControlEx.SetColumnReadOnly(focusedColumn, true);
                    }
                }
            }
        }

        /// <summary>
        /// The delete-cost-item menu entry is enabled only when a column is focused and the dialog
        /// is editable. Editor state is then recomputed from the sender view's current row.
        /// </summary>
        private void HandleGridViewFocusedColumnChanged(object sender, FocusedColumnChangedEventArgs e)
        {
            if (cxmDeleteCostItem != null)
            {
                cxmDeleteCostItem.Enabled = e.FocusedColumn != null && !mIsReadOnly;
            }

            UpdateColumnEditors(e.FocusedColumn, ((GridViewEx)sender).FocusedRowHandle);
        }

        private void HandleGridViewFocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            // Handling is skipped while mGridBuildingCounter is nonzero. The body is bracketed by
            // the same Increment/Decrement pair used around grid rebuilds, so focus changes raised
            // by the selection syncing below do not start another round of syncing.
            if (mGridBuildingCounter == 0)
            {
                IncrementGridBuildCount();

                // In the cost-item grid, a row change only changes which field row is focused, so
                // only the editor state needs updating.
                if (sender == gridCostItems.PrimaryView)
                {
                    UpdateColumnEditors(
                        ((GridViewEx)sender).FocusedColumn,
                        e.FocusedRowHandle);
                }
                else if (sender == gridEmployees.PrimaryView || sender == gridExpenses.PrimaryView)
                {
                    // The previous mIsHandlingTopCoordChanged value is saved and restored rather
                    // than reset to false. That keeps the state of any outer handler that had
                    // already set it.
                    bool handlingCoord = mIsHandlingTopCoordChanged;
                    mIsHandlingTopCoordChanged = true;
                    // Need to sync both cost item and other grid.

                    foreach (GridViewEx viewEx in GetOtherViews(sender as GridViewEx))
                    {
                        // Rows from the employee or expense grid are mirrored into the other views
                        // together with the scroll position (top row index).
                        SyncGridViews((GridViewEx)sender, viewEx, true);
                    }

                    mIsHandlingTopCoordChanged = handlingCoord;
                }
                else
                {
                    // From any other view, only the selection is mirrored and the scroll position
                    // is left alone.
                    foreach (GridViewEx viewEx in GetOtherViews(sender as GridViewEx))
                    {
                        SyncGridViews((GridViewEx)sender, viewEx, false);
                    }
                }

                DecrementGridBuildCount();
            }
        }

        /// <summary>
        /// Decides whether the focused cell in the employee-time or expense-detail grid is
        /// editable. readOnly starts true and is cleared only when all checks pass. The checks are:
        /// a valid row, a value column, a usable tracking item, a DataRowView behind the row, and
        /// an existing backing record.
        /// </summary>
        private void HandleFocusedCellChanged(GridControlEx sender, GridViewEx focusedView, GridColumn focusedColumn)
        {
            if (focusedColumn != null)
            {
                bool readOnly = true;

                if (GridControlEx.IsValidRow(focusedView, focusedView.FocusedRowHandle))
                {
                    // Only standard, overtime, double-time, billable and quantity columns can be
                    // edited. Unit-cost and total-expense columns are not in this list, so they
                    // stay read-only.
                    if (focusedColumn.FieldName.StartsWith(StandardTimeColumnPrefix) ||
                        focusedColumn.FieldName.StartsWith(OvertimeColumnPrefix) ||
                        focusedColumn.FieldName.StartsWith(DoubleTimeColumnPrefix) ||
                        focusedColumn.FieldName.StartsWith(BillableColumnPrefix) ||
                        focusedColumn.FieldName.StartsWith(QuantityColumnPrefix))
                    {
                        CostItemProgress progress = GetCostItemProgress(focusedColumn);
                        if (progress != null && !progress.IsEmpty && !progress.IsOrphan)
                        {
                            DataRowView drv = focusedView.GetRow(focusedView.FocusedRowHandle) as DataRowView;

                            if (drv != null)
                            {
                                if (sender == gridEmployeeTimes)
                                {
                                    // An employee row is editable only when its TimesheetDetailUID
                                    // cell is not Guid.Empty.
                                    if (!Guid.Empty.Equals(drv["TimesheetDetailUID"]))
                                    {
                                        readOnly = false;
                                    }
                                }
                                else if (sender == gridExpenseDetails)
                                {
                                    // An expense cell is editable only when a stored expense
                                    // detail exists for this row's expense and this column's
                                    // tracking item.
                                    if (TimesheetExpenseDetailExists(progress, drv))
                                    {
                                        readOnly = false;
                                    }
                                }
                            }
                        }
                    }
                }

                GridControlEx.SetColumnReadOnly(focusedColumn, readOnly);
            }
        }

        /// <summary>
        /// Returns true only when the item is usable, the row carries a non-empty
        /// TimesheetExpenseUID, and the factory finds a detail for that expense UID and the item's
        /// UID. The item checks are repeated here, so the method gives the same answer when called
        /// on its own.
        /// </summary>
        private bool TimesheetExpenseDetailExists(CostItemProgress progress, DataRowView drv)
        {
            if (progress != null && !progress.IsEmpty && !progress.IsOrphan)
            {
                Guid uid = DataAccessManager.GetSafeDbGuid(drv["TimesheetExpenseUID"]);
                if (Guid.Empty.Equals(uid) == false)
                {
                    if (TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetail(mJob, uid, progress.UID) != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Selects in dstView the row with the same handle that is focused in srcView. Rows are
        /// matched by handle, so the grids must list their rows in the same order. Nothing happens
        /// while the form is disposing.
        /// </summary>
        private void SyncGridViews(GridViewEx srcView, GridViewEx dstView, bool syncTopRowIndex)
        {
            if (Disposing == false)
            {
                dstView.ClearSelection();
                dstView.GridControlEx.SelectRow(dstView, srcView.FocusedRowHandle);

                if (syncTopRowIndex)
                {
                    dstView.TopRowIndex = srcView.TopRowIndex;
                }
            }
        }
        #endregion

        /// <summary>
        /// Any row change in the cost-item table can change the item set, so both dependent grids
        /// are rebuilt inside one Increment/Decrement bracket.
        /// </summary>
        private void HandleCostItemsRowChanged(object sender, DataRowChangeEventArgs e)
        {
            IncrementGridBuildCount();
            BuildEmployeeTimeGrid();
            BuildExpenseDetailsGrid();
            DecrementGridBuildCount();
        }

        /// <summary>
        /// Only a change to IsBillable on an expense detail of this timesheet matters, since cost
        /// values are read-only here. The method returns at the first match, so a batch queues at
        /// most one expense-grid rebuild.
        /// </summary>
        private void HandleTimesheetExpenseDetailsUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (mTimesheet == null)
            {
                return;
            }

            Guid timesheetUID = mTimesheet.UID;

            foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList)
            {
                TimesheetExpenseDetail timesheetExpenseDetail = args.UpdatedObject as TimesheetExpenseDetail;

                // No need to worry about the cost since it is read only.
                if (timesheetExpenseDetail.TimesheetExpense != null &&
                    timesheetExpenseDetail.TimesheetExpense.TimesheetUID == timesheetUID &&
                    args.Contains("IsBillable"))
                {
                    // The rebuild is queued with BeginInvoke, so grid work runs on the GUI thread
                    // no matter which thread raised the notification.
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(BuildExpenseDetailsGrid));
                    return;
                }
            }
        }

        /// <summary>
        /// Collects deleted timesheet details that belong to the open timesheet and queues
        /// RemoveTimeRows with them on the GUI thread. Nothing is queued when none match.
        /// </summary>
        private void HandleTimesheetDetailsDeleted(BusinessObjectsDeletedEventArgs args)
        {
            if (mTimesheet == null)
            {
                return;
            }

            Guid timesheetUID = mTimesheet.UID;

            List<TimesheetDetail> deletedList = new List<TimesheetDetail>();

            foreach (BusinessObjectDeletedEventArgs eventArgs in args.DeletedArgsList)
            {
                TimesheetDetail timesheetDetail = (TimesheetDetail)eventArgs.DeletedObject;
                if (timesheetDetail.TimesheetUID == timesheetUID)
                {
                    deletedList.Add(timesheetDetail);
                }
            }

            if (deletedList.Count > 0)
            {
                if (mRemoveTimeRowsHandler == null)
                {
                    // The delegate is created on first use and kept in a field, so later calls
                    // reuse it.
                    mRemoveTimeRowsHandler = RemoveTimeRows;
                }
                GuiThreadInvoker.BeginInvoke(mRemoveTimeRowsHandler, deletedList);
            }
        }

        /// <summary>
        /// Sorts a change batch into deleted, created and updated tracking items that belong to
        /// this timesheet. The local cache and totals are updated in the calling thread, and the
        /// matching grid column work is queued on the GUI thread.
        /// </summary>
        private void HandleCostItemProgressChanged(BusinessObjectsChangedEventArgs e)
        {
            if (mTimesheet == null)
            {
                return;
            }

            Guid timesheetUID = mTimesheet.UID;

            List<CostItemProgress> deletedProgressList = new List<CostItemProgress>();
            List<CostItemProgress> createdProgressList = new List<CostItemProgress>();
            List<CostItemProgress> updatedProgressList = new List<CostItemProgress>();

            if (e.DeletedArgsList.Count > 0)
            {
                foreach (BusinessObjectDeletedEventArgs eventArgs in e.DeletedArgsList)
                {
                    CostItemProgress CostItemProgress = (CostItemProgress)eventArgs.DeletedObject;
                    if (CostItemProgress.TimesheetUID == timesheetUID)
                    {
                        deletedProgressList.Add(CostItemProgress);
                    }
                }
            }

            if (e.CreatedArgsList.Count > 0)
            {
                foreach (BusinessObjectCreatedEventArgs eventArgs in e.CreatedArgsList)
                {
                    CostItemProgress CostItemProgress = (CostItemProgress)eventArgs.CreatedObject;
                    // Empty items are ignored on creation, so they never get a column through this
                    // path.
                    if (CostItemProgress.IsEmpty == false && CostItemProgress.TimesheetUID == timesheetUID)
                    {
                        createdProgressList.Add(CostItemProgress);
                    }
                }
            }

            if (e.UpdatedArgsList.Count > 0)
            {
                foreach (BusinessObjectUpdatedEventArgs eventArgs in e.UpdatedArgsList)
                {
                    // Updates count only when a property shown in the cost-item grid changed.
                    // Changes to other properties, for example Comment, do not queue a column
                    // rewrite.
                    if (eventArgs.Contains("JobCode") ||
                        eventArgs.Contains("PhaseCode") ||
                        eventArgs.Contains("Description") ||
                        eventArgs.Contains("PlannedQuantity") ||
                        eventArgs.Contains("PlannedUM") ||
                        eventArgs.Contains("PeriodQuantity") ||
                        eventArgs.Contains("PlannedTotalCost") ||
                        eventArgs.Contains("PlannedUnitCost") ||
                        eventArgs.Contains("PlannedToDateTotalCost") ||
                        eventArgs.Contains("ActualTotalCost") ||
                        eventArgs.Contains("ActualUnitCost"))
                    {
                        CostItemProgress CostItemProgress = (CostItemProgress)eventArgs.UpdatedObject;
                        if (CostItemProgress.TimesheetUID == timesheetUID)
                        {
                            // Make sure not in the collection.
                            int index = updatedProgressList.BinarySearch(CostItemProgress);
                            // BinarySearch with the default comparer keeps updatedProgressList
                            // sorted and free of duplicates. For example, in [A, C] a search for B
                            // returns ~1 (−2), and ~(−2) inserts B at index 1. A second update for
                            // C returns an index of 0 or more and is skipped.
                            if (index < 0)
                            {
                                updatedProgressList.Insert(~index, CostItemProgress);
                            }
                        }
                    }
                }
            }


            // Nothing runs when all three lists are empty. Otherwise the GUI work is queued in the
            // order remove, add, update.
            if (deletedProgressList.Count > 0 || createdProgressList.Count > 0 || updatedProgressList.Count > 0)
            {
                UpdateLocalBusinessObjectCache(deletedProgressList, createdProgressList, updatedProgressList);

                RefreshCostItemTotalsTable();

                if (deletedProgressList.Count > 0)
                {
                    if (mRemoveCostItemColumnHandler == null)
                    {
                        mRemoveCostItemColumnHandler = RemoveCostItemProgressColumns;
                    }
                    GuiThreadInvoker.BeginInvoke(mRemoveCostItemColumnHandler, deletedProgressList);
                }

                if (createdProgressList.Count > 0)
                {
                    if (mAddCostItemColumnHandler == null)
                    {
                        mAddCostItemColumnHandler = AddCostItemProgressColumns;
                    }
                    GuiThreadInvoker.BeginInvoke(mAddCostItemColumnHandler, createdProgressList);
                }

                if (updatedProgressList.Count > 0)
                {
                    if (mUpdateCostItemColumnsHandler == null)
                    {
                        mUpdateCostItemColumnsHandler = UpdateCostItemColumns;
                    }
                    GuiThreadInvoker.BeginInvoke(mUpdateCostItemColumnsHandler, updatedProgressList);
                }
            }
        }

        /// <summary>
        /// Columns are not added one by one. If any created item has no column yet, the whole
        /// dialog is rebuilt once and the loop stops. The IsAlive check covers a dialog that was
        /// closed before the queued call ran.
        /// </summary>
        private void AddCostItemProgressColumns(IList<CostItemProgress> progressList)
        {
            if (!IsAlive)
            {
                return;
            }

            foreach (CostItemProgress progress in progressList)
            {
                if (gridCostItems.PrimaryView.Columns[progress.UID.ToString("N")] == null)
                {
                    RebuildAll();
                    return;
                }
            }
        }

        /// <summary>
        /// Removes every column tied to each deleted item and its tracking-item tab, then refreshes
        /// all three sets of totals. All of this runs inside a grid-build bracket, so the focus
        /// handlers ignore the intermediate states.
        /// </summary>
        private void RemoveCostItemProgressColumns(IList<CostItemProgress> progressList)
        {
            if (!IsAlive)
            {
                return;
            }

            IncrementGridBuildCount();

            foreach (CostItemProgress progress in progressList)
            {
                // ToString("N") gives the 32 hex digits of the GUID without hyphens, the same
                // suffix used when the columns were named.
                string suffix = progress.UID.ToString("N");

                // An empty prefix is passed because cost-item columns are named by the UID alone.
                RemoveGridColumn(gridCostItems.PrimaryView, string.Empty, suffix);

                RemoveGridColumn(gridEmployeeTimes.PrimaryView, StandardTimeColumnPrefix, suffix);
				RemoveGridColumn(gridEmployeeTimes.PrimaryView, OvertimeColumnPrefix, suffix);
				RemoveGridColumn(gridEmployeeTimes.PrimaryView, DoubleTimeColumnPrefix, suffix);
                RemoveGridColumn(gridEmployeeTimes.PrimaryView, BillableColumnPrefix, suffix);

                RemoveGridColumn(gridExpenseDetails.PrimaryView, QuantityColumnPrefix, suffix);
				RemoveGridColumn(gridExpenseDetails.PrimaryView, UnitCostColumnPrefix, suffix);
				RemoveGridColumn(gridExpenseDetails.PrimaryView, TotalExpenseColumnPrefix, suffix);
                RemoveGridColumn(gridExpenseDetails.PrimaryView, BillableColumnPrefix, suffix);

                RemoveTrackingItemTab(progress);
            }

            RefreshCostItemTotalsTable();
            RefreshEmployeeTotals();
            RefreshExpenseTotals();

            DecrementGridBuildCount();
        }

        /// <summary>
        /// Looks up the column by prefix plus suffix and ignores a missing one. The column is
        /// unregistered from the DecimalPrecisionController before it is removed from the view.
        /// </summary>
        private void RemoveGridColumn(GridViewEx view, string prefix, string suffix)
        {
            GridColumn column = view.Columns[prefix + suffix];
            if (column != null)
            {
                base.DecimalPrecisionController.RemoveGridColumn(column);
                view.Columns.Remove(column);
            }
        }
        
        /// <summary>
        /// Rewrites the cells of each updated item's cost-item column from the item's current
        /// values. If any item has no column, the dialog is rebuilt once instead.
        /// </summary>
        private void UpdateCostItemColumns(IList<CostItemProgress> progressList)
        {
            if (!IsAlive)
            {
                return;
            }
            
            foreach (CostItemProgress progress in progressList)
            {
                if (gridCostItems.PrimaryView.Columns[progress.UID.ToString("N")] == null)
                {
                    RebuildAll();
                    return;
                }
            }

            // The table's change handlers are detached while the cells are written. Otherwise each
            // write would reach HandleCostItemsColumnChanged, which issues work requests, and
            // HandleCostItemsRowChanged, which rebuilds the other grids.
            mCostItemsTable.ColumnChanged -= mCostItemsColumnChangedHandler;
            mCostItemsTable.RowChanged -= mCostItemsRowChangedHandler;

            gridCostItems.BeginUpdate();

            foreach (CostItemProgress progress in progressList)
            {
                DataColumn column = mCostItemsTable.Columns[progress.UID.ToString("N")];
                if (column != null)
                {
                    int ordinal = column.Ordinal;

                    mCostItemsTable.Rows[RowJobCode][ordinal] = progress.JobCode;
                    mCostItemsTable.Rows[RowPhaseCode][ordinal] = progress.PhaseCode;
                    mCostItemsTable.Rows[RowPhaseDescription][ordinal] = progress.Description;
                    // Quantities are stored as text formatted with mQuantityFormatString.
                    mCostItemsTable.Rows[RowPlannedQuantity][ordinal] = progress.PlannedQuantity.ToString(mQuantityFormatString);
                    mCostItemsTable.Rows[RowPlannedUM][ordinal] = progress.PlannedUM;
                    mCostItemsTable.Rows[RowPeriodQuantity][ordinal] = progress.PeriodQuantity.ToString(mQuantityFormatString);

                    ICurrency currency = progress.DisplayedCurrency;

                    // mIsDisplayTotalCosts chooses between planned-to-date and actual totals, or
                    // planned and actual unit costs. Both choices go into the same two cost rows,
                    // formatted for the item's displayed currency.
                    if (mIsDisplayTotalCosts)
                    {
                        IFormatProvider provider;
                        string fmt = DecimalPrecisionController.GetFormatString(DecimalPrecision.CostSummary, FieldFormat.Currency, currency, out provider);
                        mCostItemsTable.Rows[RowPlannedTotalCost][ordinal] = String.Format(provider, fmt, CurrencyValue.GetDisplayValue(progress.PlannedToDateTotalCost, currency));
                        mCostItemsTable.Rows[RowPeriodTotalCost][ordinal] = String.Format(provider, fmt, CurrencyValue.GetDisplayValue(progress.ActualTotalCost, currency));
                    }
                    else
                    {
                        IFormatProvider provider;
                        string fmt = DecimalPrecisionController.GetFormatString(DecimalPrecision.CostSummary, FieldFormat.Currency, currency, out provider);
                        mCostItemsTable.Rows[RowPlannedTotalCost][ordinal] = String.Format(provider, fmt, CurrencyValue.GetDisplayValue(progress.PlannedUnitCost, currency));
                        mCostItemsTable.Rows[RowPeriodTotalCost][ordinal] = String.Format(provider, fmt, CurrencyValue.GetDisplayValue(progress.ActualUnitCost, currency));
                    }

                    mCostItemsTable.Rows[RowComment][ordinal] = progress.Comment;

                    UpdateTrackingItemTab(progress);
                }
            }

            // Phase-code filtering is refreshed before EndUpdate, so the grid repaints once with
            // both the new values and the new filter.
            FilterPhaseCodes();

            gridCostItems.EndUpdate();

            mCostItemsTable.ColumnChanged += mCostItemsColumnChangedHandler;
            mCostItemsTable.RowChanged += mCostItemsRowChangedHandler;
        }

        /// <summary>
        /// Turns a user edit in the cost-item table into a work request with an undo request. The
        /// proposed value is first converted to a string; if conversion throws, the edit is
        /// ignored. A null result is replaced by typeof(object), a non-null marker that the 'as
        /// string' casts below turn back into null.
        /// </summary>
        private void HandleCostItemsColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            object proposedVal = null;
            try
            {
                proposedVal = DataAccessManager.GetSafeDbString(e.ProposedValue);
                if (proposedVal == null)
                {
                    proposedVal = typeof(object);
                }
            }
            catch
            {
                return;
            }

            // ColumnChanged is detached while the edit is processed, so the requests cannot
            // re-enter this handler. The finally block reattaches it even if a request throws.
            mCostItemsTable.ColumnChanged -= mCostItemsColumnChangedHandler;
            try
            {
                string columnName = e.Column.ColumnName;

                CostItemProgress progress = GetCostItemProgress(columnName);
                if (progress != null)
                {
                    // We are modifying a column corresponding to a tracking item.
                    if (e.Row == mCostItemsTable.Rows[RowJobCode])
                    {
                        // The proposed code is looked up as a published job in mJob. A request is
                        // issued only when the code or the resolved JobUID differs from the
                        // item's, so re-entering the same code does nothing. The undo request
                        // captures every current value before the change.
                        PublishedJob publishedJob = (PublishedJob)PublishedJobFactory.GetFactory().GetBusinessObject(mJob, "Code", proposedVal);

                        if (!object.Equals(proposedVal, progress.JobCode) || !object.Equals((publishedJob == null ? Guid.Empty : publishedJob.JobUID), progress.JobUID))
                        {
                            IRequest undoRequest = GetRestoreCostItemProgressWorkRequest(progress);
                            IRequest request = GetWorkRequest(progress, "ResetJobCode", "Selected new job code",
                                new object[] { (proposedVal == null ? string.Empty : proposedVal), (publishedJob == null ? Guid.Empty : publishedJob.JobUID) });

                            RequestWork(request, undoRequest, true);
                        }
                    }
                    else if (e.Row == mCostItemsTable.Rows[RowPhaseCode])
                    {
                        IRequest undoRequest = GetRestoreCostItemProgressWorkRequest(progress);
                        IRequest request = GetWorkRequest(progress, "ResetPhaseCode", "Selected new phase code",
                            new object[] { (proposedVal == null ? string.Empty : proposedVal) });

                        RequestWork(request, undoRequest, true);
                    }
                    else if (e.Row == mCostItemsTable.Rows[RowPeriodQuantity])
                    {
                        // Frequency Quantity
                        double doubleVal = 0;
                        try
                        {
                            // Text that cannot be parsed leaves doubleVal at 0, so the period
                            // quantity is set to zero. The change is local work pushed straight
                            // onto the undo controller.
                            doubleVal = NumberParser.ParseDouble(DataAccessManager.GetSafeDbString(e.ProposedValue), null, NumberStyles.Float | NumberStyles.AllowThousands);
                        }
                        catch
                        {
                        }

                        mRecordDialogController.UndoController.Push(BusinessObjectRequestManager.RequestLocalWorkOnProperty(mJobArray, false, progress, "PeriodQuantity", doubleVal));
                    }
                    else if (e.Row == mCostItemsTable.Rows[RowComment])
                    {
                        // Comment
                        string val = DataAccessManager.GetSafeDbString(e.ProposedValue);
                        mRecordDialogController.UndoController.Push(BusinessObjectRequestManager.RequestLocalWorkOnProperty(mJobArray, false, progress, "Comment", val));
                    }
                }
                else if (columnName == NewItemColumnName)
                {
                    // This is the 'New Item' column.
                    if (e.Row == mCostItemsTable.Rows[RowJobCode])
                    {
                        // The user set a value for the 'New Item' Job Code row.
                        // Store it off for later.
                        mNewItemJobCode = proposedVal as string;
                    }
                    else if (e.Row == mCostItemsTable.Rows[RowPhaseCode])
                    {
                        // A new tracking item is created only when the stored job code and the
                        // entered phase code match a published cost item. RequestWorkCommon runs
                        // the create request so the new item can supply its own Delete request as
                        // the undo. mNewItemColumnName then holds the new item's column name.
                        PublishedCostItem publishedCostItem = PublishedCostItemFactory.GetFactory().GetPublishedCostItem(mJob, mNewItemJobCode, proposedVal as string);
                        if (publishedCostItem != null)
                        {
                            IRequest request = GetWorkRequest(CostItemProgressFactory.GetFactory(), "CreateCostItemProgress", "Enter new phase code",
                                new object[] { mJob, mTimesheet, publishedCostItem });
                            CostItemProgress cp = BusinessObjectFactory.RequestWorkCommon(request) as CostItemProgress;

                            IRequest undoRequest = GetWorkRequest(cp, "Delete", "Delete timesheet item", new object[0]);

                            RequestWork(request, undoRequest, false);

                            mNewItemJobCode = null;
                            mNewItemColumnName = cp.UID.ToString("N");
                            mNewItemFocusedRowHandle = 2;
                        }
                    }
                }
                // Totals are recomputed after every edit, including edits that issued no request.
                RefreshCostItemTotalsTable();
            }
            finally
            {
                mCostItemsTable.ColumnChanged += mCostItemsColumnChangedHandler;
            }
        }

        /// <summary>
        /// Captures all of the item's current values as a SetValues request, so running it restores
        /// the item. Null strings pass through GetStringParameter.
        /// </summary>
        private IRequest GetRestoreCostItemProgressWorkRequest(CostItemProgress progress)
        {
            return GetWorkRequest(progress, "SetValues", "Cancel",
                new object[]
                {
                    GetStringParameter(progress.JobCode),
                    progress.JobUID,
                    progress.ItemUID,
                    progress.IsCostItem,

                    GetStringParameter(progress.PhaseCode),
                    GetStringParameter(progress.Description),
                    progress.PlannedQuantity,
                    GetStringParameter(progress.PlannedUM),
                    progress.PeriodQuantity,
                    progress.PlannedTotalCost,

                    progress.IsTimeExpensesItem,
                    GetStringParameter(progress.AccountCode),
                    progress.CurrencyUID
                });
        }

        /// <summary>
        /// Returns the value itself, or typeof(string) in place of null.
        /// </summary>
        private object GetStringParameter(string value)
        {
            if (value != null)
            {
                return value;
            }

            return typeof(string);
        }

        /// <summary>
        /// When the row is detached, the proposed value is cleared to null.
        /// </summary>
        private void HandleDetailColumnChanging(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row.RowState == DataRowState.Detached)
            {
                e.ProposedValue = null;
            }
        }

        /// <summary>
        /// Writes an edit in the employee-time or expense-detail grid to the matching business
        /// object. The row is mapped to its TimesheetDetail or TimesheetExpense through a
        /// hashtable, and the column is mapped to its tracking item. A missing record is created
        /// first when allowed, and the property change is pushed onto the undo controller.
        /// </summary>
        private void HandleDetailColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            BusinessObject detail = null;
            string propertyName = null;
            object propertyVal = null;

            CostItemProgress progress = null;
            TimesheetDetail timesheetDetail = null;
            TimesheetExpense timesheetExpense = null;

            if (sender == mEmployeeTimesTable)
            {
                // The hashtable field is read into a local once, and nothing is mapped when it is
                // null.
                Hashtable employeesByTimeRow = mEmployeesByTimeRow;

                if (employeesByTimeRow != null)
                {
                    progress = GetCostItemProgress(e.Column);
                    if (progress != null)
                    {
                        timesheetDetail = (TimesheetDetail)employeesByTimeRow[e.Row];
                        if (timesheetDetail != null)
                        {
                            detail = GetEmployeeTime(progress, timesheetDetail);
                        }
                    }
                }
            }
            else if (sender == mExpenseDetailsTable)
            {
                Hashtable expensesByDetailRow = mExpensesByDetailRow;

                if (expensesByDetailRow != null)
                {
                    progress = GetCostItemProgress(e.Column);
                    if (progress != null)
                    {
                        timesheetExpense = (TimesheetExpense)expensesByDetailRow[e.Row];
                        if (timesheetExpense != null)
                        {
                            detail = GetExpenseDetail(progress, timesheetExpense);
                        }
                    }
                }
            }

            // Billable columns set IsBillable as a bool. Every other column is read as a double:
            // first by direct conversion, then by parsing the text with thousands separators, and
            // finally as 0.0 when both fail.
            if (e.Column.ColumnName.StartsWith(BillableColumnPrefix))
            {
                propertyName = "IsBillable";
                propertyVal = DataAccessManager.GetSafeDbBool(e.ProposedValue);
            }
            else
            {
                try
                {
                    propertyVal = DataAccessManager.GetSafeDbDouble(e.ProposedValue);
                }
                catch
                {
                    try
                    {
                        propertyVal = NumberParser.ParseDouble(DataAccessManager.GetSafeDbString(e.ProposedValue), null, NumberStyles.Float | NumberStyles.AllowThousands);
                    }
                    catch
                    {
                        propertyVal = 0.0;
                    }
                }

                // The prefix picks the property: standard time is Hours, overtime is Hours2,
                // double time is Hours3, and quantity is Quantity. Unit-cost and total-expense
                // columns leave propertyName null, so nothing is written.
                if (e.Column.ColumnName.StartsWith(StandardTimeColumnPrefix))
                {
                    propertyName = "Hours";
                }
				else if (e.Column.ColumnName.StartsWith(OvertimeColumnPrefix))
				{
					propertyName = "Hours2";
				}
				else if (e.Column.ColumnName.StartsWith(DoubleTimeColumnPrefix))
				{
					propertyName = "Hours3";
				}
                else if (e.Column.ColumnName.StartsWith(QuantityColumnPrefix))
                {
                    propertyName = "Quantity";
                }
            }
            
            if (propertyName != null)
            {
                if (detail == null && progress != null)
                {
                    if (sender == mEmployeeTimesTable)
                    {
                        // An employee time record is created only for an hours column with a
                        // nonzero value. Typing 0, or changing billable, in a cell with no record
                        // creates nothing.
                        if (timesheetDetail != null && 
                            (propertyName == "Hours" || propertyName == "Hours2" || propertyName == "Hours3") && 
                            propertyVal is double && 
                            (double)propertyVal != 0.0)
                        {
                            IRequest request = GetWorkRequest(EmployeeTimeFactory.GetFactory(), "CreateEmployeeTime", "Enter new time", new object[] { mJob, mTimesheet, progress, timesheetDetail });
                            EmployeeTime et = BusinessObjectFactory.RequestWorkCommon(request) as EmployeeTime;

                            IRequest undoRequest = GetWorkRequest(et, "Delete", "Delete time", new object[0]);

                            RequestWork(request, undoRequest, false);
                            detail = et;
                        }
                    }
                    else if (sender == mExpenseDetailsTable)
                    {
                        // An expense detail, by contrast, is created for any recognised property,
                        // including a zero quantity or a billable flag.
                        if (timesheetExpense != null)
                        {
                            IRequest request = GetWorkRequest(TimesheetExpenseDetailFactory.GetFactory(), "CreateTimesheetExpenseDetail", "Enter new expense row",
                                new object[] { mJob, timesheetExpense, progress });
                            TimesheetExpenseDetail ted = BusinessObjectFactory.RequestWorkCommon(request) as TimesheetExpenseDetail;

                            IRequest undoRequest = GetWorkRequest(ted, "Delete", "Delete expense row", new object[0]);

                            RequestWork(request, undoRequest, false);
                            detail = ted;
                        }
                    }
                }

                if (detail != null)
                {
                    if (propertyName == "Quantity")
                    {
                        // The (double) cast holds because Quantity is only set in the numeric
                        // branch. The value is converted to its stored form before it is written.
                        propertyVal = detail.CreateViewDependentValue(propertyName, (double)propertyVal, ViewDependentValueType.Stored);
                    }
                    mRecordDialogController.UndoController.Push(BusinessObjectRequestManager.RequestLocalWorkOnProperty(mJobArray, false, detail, propertyName, propertyVal));
                }

                // Employee totals are refreshed whenever a property was recognised. Expense totals
                // are not refreshed here.
                if (sender == mEmployeeTimesTable)
                {
                    RefreshEmployeeTotals();
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid whose master list changed, identified by the view's factory. Before an
        /// expense rebuild, the expense currency UID is marked dirty.
        /// </summary>
        private void HandleMasterListChanged(object sender, ListChangedEventArgs e)
        {
            if (!IsAlive)
            {
                return;
            }

            IHDObjectView v = sender as IHDObjectView;
            if (v != null)
            {
                if (v.Factory.Equals(TimesheetDetailFactory.GetFactory()))
                {
                    BuildEmployeeTimeGrid();
                }
                else if (v.Factory.Equals(TimesheetExpenseFactory.GetFactory()))
                {
                    SetExpenseCurrencyUidDirty();
                    BuildExpenseDetailsGrid();
                }
            }
        }
    }
}
