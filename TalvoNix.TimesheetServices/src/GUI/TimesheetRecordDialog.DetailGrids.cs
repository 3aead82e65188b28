/*
 * Rebuilds the dialog's detail grids (the employee-time and expense style tables whose columns
 * mirror the cost item grid) and their totals grids. Each rebuild detaches the grid and table
 * event handlers and records focus, editing and scroll state. It then replaces the DataTable, lets
 * a DetailGridBuilder fill it, recreates the columns, reattaches the handlers and restores that
 * state. The cost item grid part chooses a cell editor for each fixed row and narrows the phase
 * code lookup to the focused column's job. Disposal releases the pen and views and unsubscribes
 * from application-wide currency events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.TimesheetServices.GUI
{
    public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
    {
        #region Detail Grid

        /// <summary>
        /// Disposes the passed table and returns a brand new one, so the caller must store the
        /// result in place of the table it passed; returns null without touching anything once the
        /// dialog is no longer alive. The table gets one Guid key column plus one column for each
        /// pair of sorted progress and column info, and the builder fills its rows and the
        /// row-to-master map.
        /// </summary>
        private DataTable BuildDetailGrid(DetailGridBuilder detailGridBuilder, GridControlEx detailGrid, GridControlEx masterGrid, DataTable detailTable, Hashtable masterObjectsByDetailRow, string primaryKey, GridColumnInfo[] columnInfos, bool forceUpdate)
        {
            if (!IsAlive)
            {
                return null;
            }

            // Paired with DecrementGridBuildCount at the end; the early return above comes before
            // this increment, so it needs no matching decrement.
            IncrementGridBuildCount();

            // unattach the old gridview's event handlers
            if (detailGrid.PrimaryView != null)
            {
                // Unsubscribing here and subscribing again further down keeps each handler
                // attached once, however many times the grid is rebuilt.
                detailGrid.PrimaryView.ColumnWidthChanged -= this.mColumnWidthChangedHandler;
                detailGrid.PrimaryView.AfterBestFitColumns -= this.mAfterBestFitColumnsHandler;
                detailGrid.PrimaryView.LeftCoordChanged -= this.mLeftCoordChangedHandler;
                detailGrid.PrimaryView.TopRowChanged -= this.mTopCoordChangedHandler;
                detailGrid.PrimaryView.FocusedRowChanged -= this.mGridViewFocusedRowChangedHandler;
                detailGrid.FocusedCellChanged -= this.mFocusedCellChangedHandler;
                detailGrid.PrimaryView.CustomDrawCell -= this.mCustomDrawCellHandler;
                detailGrid.PrimaryView.CustomDrawColumnHeader -= this.mCustomDrawColumnHeaderHandler;
                detailGrid.PrimaryView.CustomColumnDisplayText -= this.mCustomColumnDisplayTextHandler;
                detailGrid.PrimaryView.CustomDrawFooterCell -= this.mCustomFooterCellDrawHandler;
                detailGrid.PrimaryView.CustomSummaryCalculate -= this.mCustomSummaryHandler;
            }

            // The column changed and changing delegates are created once and kept in fields, so
            // the same instances can later be removed from the old table before it is disposed.
            if (mDetailColumnChangedHandler == null)
            {
                mDetailColumnChangedHandler = HandleDetailColumnChanged;
                mDetailColumnChangingHandler = HandleDetailColumnChanging;
            }
            else
            {
                if (detailTable != null)
                {
                    detailTable.ColumnChanged -= mDetailColumnChangedHandler;
                    detailTable.ColumnChanging -= mDetailColumnChangingHandler;
                }
            }

            // The master list-changed handler stays off while the old table is thrown away and the
            // map is cleared, and comes back just before the builder creates rows.
            DetachMasterListChangedEventHandler(masterGrid);
            // Focus, editing, row count and top row are captured before the data source is
            // swapped, so they can be restored once the new columns exist.
            int focusedRowHandle = detailGrid.PrimaryView.FocusedRowHandle;
            string focusedColumn = detailGrid.PrimaryView.FocusedColumn == null ? null : detailGrid.PrimaryView.FocusedColumn.FieldName;
            bool wasEditing = detailGrid.PrimaryView.ActiveEditor != null;

            int rowCount = detailGrid.PrimaryView.RowCount;
            int topRowIndex = detailGrid.PrimaryView.TopRowIndex;

            if (forceUpdate)
            {
                // Matched by EndUpdate only when forceUpdate is set, so both calls must stay under
                // the same flag.
                detailGrid.BeginUpdate();
            }

            if (detailTable != null)
            {
                detailTable.Dispose();
            }

            detailTable = new DataTable();
            detailTable.PrimaryKey = new DataColumn[] { detailTable.Columns.Add(primaryKey, typeof(Guid)) };

            foreach (CostItemProgress progress in SortedCostItemProgresses)
            {
                foreach (GridColumnInfo columnInfo in columnInfos)
                {
                    // Column names are the info's field name followed by the progress UID in "N"
                    // form (32 hex digits, no hyphens). With 2 progresses and 3 column infos the
                    // table holds 1 key column plus 6 data columns.
                    detailTable.Columns.Add(columnInfo.FieldName + progress.UID.ToString("N"), columnInfo.Type);
                }
            }

            // The map's keys are rows of the disposed table, so it is emptied before the builder
            // adds entries for the new rows.
            masterObjectsByDetailRow.Clear();

            AttachMasterListChangedEventHandler(masterGrid);

            // BeginLoadData turns off notifications, index maintenance and constraints while the
            // builder bulk-adds rows; EndLoadData turns them back on.
            detailTable.BeginLoadData();

            detailGridBuilder.CreateDetailDataRows(masterGrid, detailTable, SortedCostItemProgresses, masterObjectsByDetailRow);

            detailTable.EndLoadData();

            foreach (GridColumn column in detailGrid.PrimaryView.Columns)
            {
                // Each old column is removed from the precision controller before the columns are
                // cleared below, so the controller drops columns that no longer exist.
                DecimalPrecisionController.RemoveGridColumn(column);
            }

            // Widths are saved before the columns are cleared, so CreateDetailColumn can get them
            // back through GetSavedColumnWidth.
            SaveCurrentColumnWidths(detailGrid);

            detailGrid.SetDataSource(detailTable);

            // Columns are recreated in the cost item grid's column order. visibleIndex starts at
            // -1 and goes up only for visible columns. Outside the tracking-code view only the
            // current item's detail columns show: with 3 column infos and the current item second,
            // the first item's columns get -1 and the second item's get 0, 1 and 2.
            detailGrid.PrimaryView.Columns.Clear();
            int visibleIndex = -1;
            foreach (GridColumn progressColumn in gridCostItems.PrimaryView.Columns)
            {
                bool hasVisibleColumn = mUseTrackingCodeColumnView || progressColumn.FieldName == mCurrentItemUid.ToString("N");
                foreach (GridColumnInfo columnInfo in columnInfos)
                {
                    if (hasVisibleColumn)
                    {
                        visibleIndex++;
                    }

                    CreateDetailColumn(detailGrid, progressColumn, columnInfo, visibleIndex, columnInfos.Length);
                }
            }

            // Takes the field names of every detail column just created, hidden ones included.
            ArrayList fieldNames = new ArrayList();
            foreach (GridColumn column in detailGrid.PrimaryView.Columns)
            {
                fieldNames.Add(column.FieldName);
            }

            detailGrid.ReadOnlyWhenInsertColumns = (string[])fieldNames.ToArray(typeof(string));

            // The same handler set detached at the top is attached again, so the rebuilt view
            // reacts as the old one did.
            detailGrid.PrimaryView.ColumnWidthChanged += mColumnWidthChangedHandler;
            detailGrid.PrimaryView.AfterBestFitColumns += mAfterBestFitColumnsHandler;
            detailGrid.PrimaryView.LeftCoordChanged += mLeftCoordChangedHandler;
            detailGrid.PrimaryView.TopRowChanged += mTopCoordChangedHandler;
            detailGrid.PrimaryView.FocusedRowChanged += mGridViewFocusedRowChangedHandler;
            detailGrid.FocusedCellChanged += mFocusedCellChangedHandler;
            detailGrid.PrimaryView.CustomDrawCell += mCustomDrawCellHandler;
            detailGrid.PrimaryView.CustomDrawColumnHeader += mCustomDrawColumnHeaderHandler;
            detailGrid.PrimaryView.CustomColumnDisplayText += mCustomColumnDisplayTextHandler;
            detailGrid.PrimaryView.CustomDrawFooterCell += mCustomFooterCellDrawHandler;

            // The custom summary handler is needed only when some column computes a Custom
            // summary; break keeps it to one subscription.
            foreach (GridColumnInfo columnInfo in columnInfos)
            {
                if (columnInfo.IsCustomSummary)
                {
                    detailGrid.PrimaryView.CustomSummaryCalculate += mCustomSummaryHandler;
                    break;
                }
            }

            // Attached only after loading, so the builder's row creation raises no change handling
            // on the new table.
            detailTable.ColumnChanged += mDetailColumnChangedHandler;
            detailTable.ColumnChanging += mDetailColumnChangingHandler;

            detailGrid.PrimaryView.InvalidateRows();
            detailGrid.PrimaryView.InvalidateColumnHeader(null);

            detailGrid.PrimaryView.ClearSelection();

            detailGrid.SelectRow((GridView)detailGrid.PrimaryView, focusedRowHandle);

            if (focusedColumn != null)
            {
                // If the previously focused field no longer exists, ColumnByFieldName yields null
                // and no column is focused.
                detailGrid.PrimaryView.FocusedColumn = detailGrid.PrimaryView.Columns.ColumnByFieldName(focusedColumn);
            }

            // The old top row index is reapplied only when the row count is unchanged, since
            // otherwise it may point at different rows.
            if (rowCount == detailGrid.PrimaryView.RowCount)
            {
                ((GridView)detailGrid.PrimaryView).TopRowIndex = topRowIndex;
            }

            // Matching the cost item grid's horizontal scroll keeps each group of detail columns
            // lined up under its cost item column.
            detailGrid.PrimaryView.LeftCoord = gridCostItems.PrimaryView.LeftCoord;

            if (forceUpdate)
            {
                detailGrid.EndUpdate();
            }

            if (wasEditing)
            {
                // Reopens the editor after EndUpdate when a cell was being edited before the
                // rebuild.
                detailGrid.PrimaryView.ShowEditor();
            }

            // Called directly so the state that depends on the focused cell and scroll position
            // follows the restored values, even when restoring them raised no event.
            HandleFocusedCellChanged(detailGrid, detailGrid.PrimaryView, detailGrid.PrimaryView.FocusedColumn);

            detailGridBuilder.RefreshTotalsCallback();

            HandleTopCoordChanged(detailGrid.PrimaryView, null);

            DecrementGridBuildCount();

            return detailTable;
        }

        /// <summary>
        /// Builds or updates the employee totals grid with straight time, overtime, double time,
        /// hours and an add-on currency total, then lets a disposable builder fill the totals from
        /// the employee grid. The returned table replaces the stored one.
        /// </summary>
        private void RefreshEmployeeTotals()
        {
            if (IsAlive)
            {
                IncrementGridBuildCount();

                mEmployeeTotalsTable = CreateTotalsGrid(
                    this.gridEmployeeTotals,
                    mEmployeeTotalsTable,
                    "TimesheetDetailUID",
                    new GridColumnInfo[] {
                        new GridColumnInfo("STHours", UIContent.TimesheetRecordColumnSTHours, typeof(double), "{0:n}"),
                        new GridColumnInfo("OTHours", UIContent.TimesheetRecordColumnOTHours, typeof(double), "{0:n}"),
                        new GridColumnInfo("DTHours", UIContent.TimesheetRecordColumnDTHours, typeof(double), "{0:n}"),
                        new GridColumnInfo("Hours", UIContent.TimesheetRecordColumnHours, typeof(double), "{0:n}"),
                        new GridColumnInfo("AddOnTotal", UIContent.TimesheetRecordColumnAddOnTotal, typeof(double), DecimalPrecision.CostSummary, FieldFormat.Currency, "{0:C}", false, true) });

                // The builder receives the flags that decide whether the overtime, double time and
                // billable columns are shown.
                using (EmployeeTimeDetailGridBuilder detailGridBuilder = new EmployeeTimeDetailGridBuilder(this, mShowOvertimeColumn, mShowDoubleTimeColumn, mShowBillableColumn))
                {
                    detailGridBuilder.RefreshTotals(gridEmployeeTotals, gridEmployees, mEmployeeTotalsTable, mCustomDrawCellHandler);
                }

                DecrementGridBuildCount();
            }
        }

        /// <summary>
        /// Same sequence as the employee totals, with quantity and total expense columns keyed by
        /// TimesheetExpenseUID.
        /// </summary>
        private void RefreshExpenseTotals()
        {
            if (IsAlive)
            {
                IncrementGridBuildCount();

                mExpenseTotalsTable = this.CreateTotalsGrid(
                    this.gridExpenseTotals,
                    mExpenseTotalsTable,
                    "TimesheetExpenseUID",
                    new GridColumnInfo[] {
                        new GridColumnInfo("Quantity", UIContent.TimesheetRecordColumnQuantity, typeof(double), DecimalPrecision.Quantity, FieldFormat.Number),
                        new GridColumnInfo("TotalExpense", UIContent.TimesheetRecordColumnTotalExpense, typeof(double), DecimalPrecision.CostSummary, FieldFormat.Currency, "{0:C}", true, false) });

                using (ExpenseDetailGridBuilder detailGridBuilder = new ExpenseDetailGridBuilder(this))
                {
                    detailGridBuilder.RefreshTotals(gridExpenseTotals, gridExpenses, mExpenseTotalsTable, mCustomDrawCellHandler);
                }

                DecrementGridBuildCount();
            }
        }

        /// <summary>
        /// Returns the passed table unchanged when the grid has no view. A new table is created
        /// only when the view has no columns yet, which is the first build; later calls keep the
        /// table and re-register the existing columns. Fewer handlers are used here than on detail
        /// grids: width, best-fit, focused-cell and header drawing are left out.
        /// </summary>
        private DataTable CreateTotalsGrid(GridControlEx grid, DataTable table, string primaryKeyColumnName, GridColumnInfo[] otherColumns)
        {
            if (grid.PrimaryView != null)
            {
                grid.PrimaryView.LeftCoordChanged -= mLeftCoordChangedHandler;
                grid.PrimaryView.TopRowChanged -= mTopCoordChangedHandler;
                grid.PrimaryView.CustomDrawCell -= mCustomDrawCellHandler;
                grid.PrimaryView.FocusedRowChanged -= mGridViewFocusedRowChangedHandler;
                grid.PrimaryView.CustomColumnDisplayText -= mCustomColumnDisplayTextHandler;
                grid.PrimaryView.CustomDrawFooterCell -= mCustomFooterCellDrawHandler;
                grid.PrimaryView.CustomSummaryCalculate -= mCustomSummaryHandler;

                bool isCustom = false;
                // An empty column collection marks the first build. For employee totals the first
                // call gives a table with TimesheetDetailUID as its key plus five data columns,
                // and later calls reuse it.
                if (grid.PrimaryView.Columns.Count == 0)
                {
                    table = new DataTable();
                    // A key column is added only for a non-empty name; without one, Rows.Find
                    // cannot be used on the table.
                    if (primaryKeyColumnName != null && primaryKeyColumnName.Length > 0)
                    {
                        table.PrimaryKey = new DataColumn[] { table.Columns.Add(primaryKeyColumnName, typeof(Guid)) };
                    }

                    foreach (GridColumnInfo columnInfo in otherColumns)
                    {
                        table.Columns.Add(columnInfo.FieldName, columnInfo.Type);
                        CreateTotalsGridColumn(grid, columnInfo);

                        if (!isCustom && columnInfo.IsCustomSummary)
                        {
                            isCustom = true;
                        }
                    }
                }
                else
                {
                    // Existing columns are found by field name in CreateTotalsGridColumn, so this
                    // branch adds no duplicates and only refreshes precision registration and the
                    // custom-summary flag.
                    foreach (GridColumnInfo columnInfo in otherColumns)
                    {
                        CreateTotalsGridColumn(grid, columnInfo);
                        if (!isCustom && columnInfo.IsCustomSummary)
                        {
                            isCustom = true;
                        }
                    }
                }

                grid.PrimaryView.LeftCoordChanged += mLeftCoordChangedHandler;
                grid.PrimaryView.TopRowChanged += mTopCoordChangedHandler;
                grid.PrimaryView.CustomDrawCell += mCustomDrawCellHandler;
                grid.PrimaryView.FocusedRowChanged += mGridViewFocusedRowChangedHandler;
                grid.PrimaryView.CustomColumnDisplayText += mCustomColumnDisplayTextHandler;
                grid.PrimaryView.CustomDrawFooterCell += mCustomFooterCellDrawHandler;
                if (isCustom)
                {
                    grid.PrimaryView.CustomSummaryCalculate += mCustomSummaryHandler;
                }
            }

            return table;
        }

        /// <summary>
        /// Creates and configures a column only when none has this field name, so repeated calls
        /// keep one column per field. Precision registration runs on every call, for new and
        /// existing columns alike. Columns flagged UseTimesheetCurrency get the timesheet's
        /// displayed currency, passed in both currency positions.
        /// </summary>
        private GridColumn CreateTotalsGridColumn(GridControlEx grid, GridColumnInfo columnInfo)
        {
            GridColumn column = grid.PrimaryView.Columns.ColumnByFieldName(columnInfo.FieldName);
            if (column == null)
            {
                column = grid.AddColumn((GridView)grid.PrimaryView, columnInfo.FieldName, columnInfo.Caption, null);
                column.OptionsFilter.AllowFilter = false;
                column.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
                column.OptionsColumn.AllowMove = false;
                column.OptionsColumn.AllowShowHide = false;
                column.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
                column.OptionsColumn.ShowInCustomizationForm = false;
                column.Tag = columnInfo;

                this.SetupSummaryItem(grid.PrimaryView, column, columnInfo.SummaryFormat, columnInfo.IsCustomSummary);
            }

            if (columnInfo.UseTimesheetCurrency)
            {
                DecimalPrecisionController.AddGridColumn(column, columnInfo.DecimalPrecision, columnInfo.FieldFormat, mTimesheet.DisplayedCurrency, mTimesheet.DisplayedCurrency);
            }
            else
            {
                DecimalPrecisionController.AddGridColumn(column, columnInfo.DecimalPrecision, columnInfo.FieldFormat);
            }

            return column;
        }

        /// <summary>
        /// The field name joins the info's field name with the cost item column's field name. It
        /// must match the table column names, which join the same field name with the progress UID
        /// in "N" form.
        /// </summary>
        private void CreateDetailColumn(GridControlEx grid, GridColumn progressColumn, GridColumnInfo columnInfo, int visibleIndex, int detailColumnCount)
        {
            string fieldName = columnInfo.FieldName + progressColumn.FieldName;
            GridColumn column = grid.PrimaryView.Columns.AddField(fieldName);

            column.Caption = columnInfo.Caption;
            column.OptionsFilter.AllowFilter = false;
            column.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            column.OptionsColumn.AllowMove = false;
            column.OptionsColumn.AllowShowHide = false;
            column.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
            column.OptionsColumn.ShowInCustomizationForm = false;
            column.Tag = columnInfo;
            if (mUseTrackingCodeColumnView || progressColumn.FieldName == mCurrentItemUid.ToString("N"))
            {
                column.VisibleIndex = visibleIndex;
            }
            else
            {
                column.VisibleIndex = -1;
            }
            // The width handed to GetSavedColumnWidth uses integer arithmetic from left to right:
            // for a cost item column 100 wide and 3 detail columns, 2*100/3 = 66, giving 100-66 =
            // 34 each.
            column.Width = GetSavedColumnWidth(column, progressColumn.VisibleIndex, progressColumn.Width - (detailColumnCount - 1) * progressColumn.Width / detailColumnCount);

            this.SetupSummaryItem(grid.PrimaryView, column, columnInfo.SummaryFormat, columnInfo.IsCustomSummary);

            DecimalPrecisionController.AddGridColumn(column, columnInfo.DecimalPrecision, columnInfo.FieldFormat);
        }

        /// <summary>
        /// Does nothing for a null or empty format. Otherwise it adds a group summary and a footer
        /// summary of the same type and shows the footer and group footers. A Custom type is
        /// computed through CustomSummaryCalculate, which is why that handler is attached only when
        /// some column asks for it.
        /// </summary>
        private void SetupSummaryItem(GridViewEx v, GridColumn column, string summaryFormat, bool isCustomSummary)
        {
            if (!string.IsNullOrEmpty(summaryFormat))
            {
                DevExpress.Data.SummaryItemType type = isCustomSummary ? DevExpress.Data.SummaryItemType.Custom : DevExpress.Data.SummaryItemType.Sum;
                v.GroupSummary.Add(type, column.FieldName, column, summaryFormat);
                v.OptionsView.ShowFooter = true;
                v.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
                column.SummaryItem.FieldName = column.FieldName;
                column.SummaryItem.SummaryType = type;
                column.SummaryItem.DisplayFormat = summaryFormat;
            }
        }

        private void CreateTimeRow(TimesheetDetail detail, DataTable table, Hashtable itemsByRow)
        {
            // Rows.Find uses the table's primary key, so a detail already in the table is skipped
            // and calling this twice adds no duplicate row.
            DataRow row = table.Rows.Find(detail.UID);
            if (row == null)
            {
                row = table.NewRow();
                row["TimesheetDetailUID"] = detail.UID;
                foreach (CostItemProgress progress in SortedCostItemProgresses)
                {
                    string guid = progress.UID.ToString("N");

                    EmployeeTime time = GetEmployeeTime(progress, detail);
                    // A progress with no recorded time gets zero hours in all three hour columns
                    // and is not billable, so every column has a value.
                    if (time == null)
                    {
                        row[StandardTimeColumnPrefix + guid] = 0.0;
                        row[OvertimeColumnPrefix + guid] = 0.0;
                        row[DoubleTimeColumnPrefix + guid] = 0.0;
                        row[BillableColumnPrefix + guid] = false;
                    }
                    else
                    {
                        row[StandardTimeColumnPrefix + guid] = time.Hours;
                        row[OvertimeColumnPrefix + guid] = time.Hours2;
                        row[DoubleTimeColumnPrefix + guid] = time.Hours3;
                        row[BillableColumnPrefix + guid] = time.IsBillable;
                    }
                }

                table.Rows.Add(row);
                // Only newly added rows are recorded in the map, keyed by the DataRow and pointing
                // to the detail.
                itemsByRow[row] = detail;
            }
        }

        /// <summary>
        /// Removes the employee-time rows whose key equals each detail's UID; details without a row
        /// are ignored, and nothing happens once the dialog is no longer alive.
        /// </summary>
        private void RemoveTimeRows(IList<TimesheetDetail> timesheetDetails)
        {
            if (IsAlive)
            {
                foreach (TimesheetDetail timesheetDetail in timesheetDetails)
                {
                    DataRow row = mEmployeeTimesTable.Rows.Find(timesheetDetail.UID);
                    if (row != null)
                    {
                        mEmployeeTimesTable.Rows.Remove(row);
                    }
                }
            }
        }

        #endregion Detail Grid

        private void FilterEmployeeOnly(string fieldName)
        {
            // Users can't manually choose equipment or materials in this dialog, so throw out those
            // records in the drop down
            BusinessObjectLookUpController lookUpController = mRecordDialogController.GetLookUpController(fieldName);
            // Fields without a lookup controller are left unfiltered; otherwise only records whose
            // ActualResourceType equals the employee resource type ID stay in the drop down.
            if (lookUpController != null)
            {
                Filter resourceFilter = new Filter();
                resourceFilter.AddCondition("ActualResourceType", Condition.OperatorType.EQUAL, ResourceServices.Employee.ResourceTypeID);
                lookUpController.RowFilter = resourceFilter;
            }
        }

        #region Cost Item Grid

        public override void HDDispose()
        {
            // Unsubscribing from the configuration and currency factory events stops these
            // long-lived sources from calling handlers on a disposed dialog.
            UtilityServices.Configuration.AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= this.HandleCurrentDisplayCurrencyChanged;
            UnitConversionServices.CurrencyFactory.GetFactory().JobDefaultCurrencyChanged -= this.HandleJobDefaultCurrencyChanged;
            if (mThick2LinePen != null)
            {
                mThick2LinePen.Dispose();
            }

            if (mJobCodeView != null)
            {
                mJobCodeView.Dispose();
            }

            if (mPhaseCodeView != null)
            {
                mPhaseCodeView.Dispose();
            }

            mDetachMasterListPendingCounts = null;

            base.HDDispose();
        }

        /// <summary>
        /// Picks the editor for each fixed row of the cost item grid. In read-only mode every row
        /// except the comment row gets the description editor set to read-only, and the comment row
        /// falls through to the comment editor, also read-only.
        /// </summary>
        private void PrimaryView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (mIsReadOnly && e.RowHandle != RowComment)
            {
                mPhaseDescriptionEditor.ReadOnly = true;
                e.RepositoryItem = mPhaseDescriptionEditor;
            }
            else
            {
                if (e.RowHandle == RowJobCode)
                {
                    CostItemProgress progress = GetCostItemProgress(e.Column);

                    // A non-empty progress whose job code matches no published job gets the
                    // description editor instead of the job code lookup.
                    if (progress != null && !progress.IsEmpty && PublishedJobFactory.GetFactory().GetBusinessObject(mJob, "Code", progress.JobCode) == null)
                    {
                        e.RepositoryItem = mPhaseDescriptionEditor;
                    }
                    else
                    {
                        UserInterface.GridControlEx.SetColumnReadOnly(e.Column, mIsReadOnly);
                        e.RepositoryItem = mJobCodeEditor;
                    }
                }
                else if (e.RowHandle == RowPhaseCode)
                {
                    CostItemProgress progress = GetCostItemProgress(e.Column);

                    // Orphan progresses show their phase as description text instead of through
                    // the phase code lookup.
                    if (progress != null && progress.IsOrphan)
                    {
                        e.RepositoryItem = mPhaseDescriptionEditor;
                    }
                    else
                    {
                        e.RepositoryItem = mPhaseCodeEditor;
                    }
                }
                else if (e.RowHandle == RowPeriodQuantity)
                {
                    e.RepositoryItem = mQuantityEditor;
                }
                else if (e.RowHandle == RowComment)
                {
                    mCommentEditor.ReadOnly = mIsReadOnly;
                    e.RepositoryItem = mCommentEditor;
                }
                else
                {
                    e.RepositoryItem = mPhaseDescriptionEditor;
                }
            }
        }

        private void FilterPhaseCodes()
        {
            DevExpress.XtraGrid.Columns.GridColumn focusedColumn = this.gridCostItems.PrimaryView.FocusedColumn;
            if (focusedColumn != null)
            {
                // The job code is read from the job code row of the cost items table, in the cell
                // under the focused column.
                FilterPhaseCodes(DataAccessManager.GetSafeDbString(mCostItemsTable.Rows[RowJobCode][focusedColumn.FieldName]));
            }
        }

        private void FilterPhaseCodes(string jobCode)
        {
            // An empty job code leaves the phase code filter and lookup columns as they are.
            if (!string.IsNullOrEmpty(jobCode))
            {
                // Items are reset only when SetDefaultFilter returns true.
                if (mPhaseCodeView.SetDefaultFilter("PublishedJobCode", jobCode))
                {
                    mPhaseCodeView.ResetItems();
                }

                // Modify the look up columns in the phase code editor so that WBS Code, Account Code and Pay Item Number
                // are hidden if the contractor tracks by accounts, and WBS Code is hidden if the job is not using phase codes
                if (mTempLookUp != null)
                {
                    PublishedJob job = (PublishedJob)PublishedJobFactory.GetFactory().GetBusinessObject(mJob, "Code", jobCode);
                    if (job != null)
                    {
                        bool isTrackingByAccounts = job.IsTrackingByAccounts;
                        bool isUsingPhaseCodes = job.IsUsingPhaseCodes;
                        List<DevExpress.XtraEditors.Controls.LookUpColumnInfo> columns = BusinessObjectLookUpController.CreateLookupColumns(
                            PublishedCostItemFactory.GetFactory(), this.DecimalPrecisionController);

                        for (int i = 0; i < columns.Count; i++)
                        {
                            if (!this.IsColumnDisplayedInLookUpEdit(columns[i].FieldName, isTrackingByAccounts, isUsingPhaseCodes))
                            {
                                // The post-decrement makes the loop check again the element that
                                // moved into the removed slot.
                                columns.RemoveAt(i--);
                            }
                        }

                        mTempLookUp.Columns.Clear();
                        mTempLookUp.Columns.AddRange(columns.ToArray());

                        // Automatically size columns
                        try
                        {
                            // A failing BestFit is ignored, and the popup is then sized from the
                            // widths the columns already have.
                            mTempLookUp.BestFit();
                        }
                        catch
                        {
                        }

                        // adjust the popup width to all the column widths
                        int width = 10;
                        foreach (DevExpress.XtraEditors.Controls.LookUpColumnInfo info in mTempLookUp.Columns)
                        {
                            if (info.Width > 300)
                            {
                                info.Width = 300;
                            }

                            width += info.Width;
                        }

                        mTempLookUp.PopupWidth = width;
                    }
                }
            }
        }

        /// <summary>
        /// When tracking by accounts, WbsCode, AccountCode and PayItemNumber are hidden; otherwise
        /// only WbsCode depends on the job, shown just when it uses phase codes. Every other column
        /// is always shown.
        /// </summary>
        private bool IsColumnDisplayedInLookUpEdit(string columnName, bool isTrackingByAccounts, bool isUsingPhaseCodes)
        {
            if (isTrackingByAccounts)
            {
                return columnName != "WbsCode" && columnName != "AccountCode" && columnName != "PayItemNumber";
            }

            return isUsingPhaseCodes || columnName != "WbsCode";
        }

        #endregion Cost Item Grid
    }
}
