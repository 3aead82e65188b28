/*
 * Owner-draws and formats the timesheet dialog's grids, decides which cells can be edited, and
 * keeps the expense currency, menu commands and layout in step with the dialog's state. Cell and
 * header handlers map each time or expense column back to its cost item column and
 * CostItemProgress. They use that to blank cells, draw a separator line before each visible cost
 * item group, and show a notes icon. Currency text and expense summaries take either the
 * timesheet's displayed currency or a single expense currency. That expense currency is cached in
 * mExpenseCurrencyUid under mExpenseCurrencyLock until SetExpenseCurrencyUidDirty clears it. A
 * build counter defers column-width syncing until nested grid builds finish.
 */
using System ;
using System.Data ;
using System.Windows.Forms ;
using System.Drawing ;
using System.Drawing.Drawing2D ;

using DevExpress.Data ;
using DevExpress.Utils ;
using DevExpress.XtraEditors ;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid ;
using DevExpress.XtraGrid.Columns ;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid ;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using TalvoNix.DataAccess ;
using TalvoNix.NetworkServices;
using TalvoNix.NetworkServices.Client ;
using TalvoNix.JobServices ;
using TalvoNix.ResourceServices ;
using TalvoNix.SecurityServices ;
using TalvoNix.UserInterface ;
using TalvoNix.UtilityServices ;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UnitConversionServices ;

namespace TalvoNix.TimesheetServices.GUI
{
	/// <summary>
	/// Dialog for viewing and editing a timesheet record.
	/// </summary>
	public partial class TimesheetRecordDialog : TalvoNix.UserInterface.TimesheetRecordForm, IRecordDialog, INavigableRecord
	{
        #region Event Handler Delegates

        /// <summary>
        /// Paints one grid cell. Whenever this sets e.Handled the grid skips its own painting of
        /// that cell, so every path that sets it must fill the background and draw any text itself.
        /// Paths that return without setting it leave the default drawing in place.
        /// </summary>
        private void HandleCustomDrawCellEvent(object sender, RowCellCustomDrawEventArgs e)
        {
            GridViewEx view = sender as GridViewEx ;

            // For time and expense grids the cost item column is found by dropping the first two
            // characters of the field name. The separator flag is true only for a cost item column
            // shown after the first visible one: a hidden column has VisibleIndex -1, and the
            // leftmost has 0.
            if (view == gridCostItems.PrimaryView ||
                view == gridEmployeeTimes.PrimaryView ||
                view == gridExpenseDetails.PrimaryView)
            {
                // Reference column on ProjectCostItem for layout and billable information, 
                // which is common to all views.
                //
                // When determining whether to outline the cell, the CostItemProgressGridSheetRow
                // is used as the 0th row in all grids except gridCostItems in which case e.RowHandle
                // is used instead.  e.RowHandle = 0 indicates this is the CostItemProgressGridSheetRow

                GridColumn columnCostItem =
                    view == gridCostItems.PrimaryView ? e.Column : gridCostItems.PrimaryView.Columns.ColumnByFieldName(e.Column.FieldName.Substring(2));

                // Check for billable status (and no default empty value to avoid outlining ([Unspecified]). 
                bool isBillable =
                    columnCostItem != null &&
                    (columnCostItem.VisibleIndex > 0) ;

                // Draw the cell
                bool outlinedCell = false;
                bool emptyCell = false;
                Image notesImage = null ;

               
                #region CostItems

                // In the cost items grid e.Column is already the cost item column, so the row
                // handle decides the special rows.
                if (view == gridCostItems.PrimaryView)
                {
                    // Special case for the notes row, which displays a notes image
                    // depending on whether a note is set.
                    if (columnCostItem != null &&
                        e.RowHandle == RowComment )
                    {
                        // The comment row never shows text, because emptyCell outranks
                        // outlinedCell when drawing. When the item is null or IsEmpty it also gets
                        // no icon, so it paints as plain background.
                        emptyCell = true;
                        CostItemProgress item = GetCostItemProgress(columnCostItem);

                        if ( item != null && !item.IsEmpty )
                        {
                            // A null, DBNull or empty-string note selects mEmptyNotesImage; any
                            // other value selects mNotesImage.
                            notesImage = (e.CellValue == null || e.CellValue == DBNull.Value || String.Empty.Equals(e.CellValue) ) ? mEmptyNotesImage : mNotesImage ;
                        }
                    }

                    // Every row except the job code row takes the custom text path. The job code
                    // row takes it only for a column past the first visible one.
                    outlinedCell = isBillable || (e.RowHandle != RowJobCode);
                }

                #endregion // CostItems

                #region Times

                else if (view == gridEmployeeTimes.PrimaryView)
                {
                    // Only the standard-time column of each cost item group gets the separator
                    // line, so each group has one line at its left edge.
                    if (!e.Column.FieldName.StartsWith(StandardTimeColumnPrefix))
                    {
                        isBillable = false;
                    }

                    // A cell is blank for an orphan column with no CostItemProgress, for an empty
                    // item, or for a boxed double of exactly 0. A DBNull value does not count as 0
                    // here.
                    CostItemProgress costItemProgress = GetCostItemProgress(columnCostItem);

                    // Empty cell if (costItemProgress == null (orphan)), costItemProgress.IsEmpty ([Unspecified] time record), or (e.CellValue = 0 ([Empty])) 
                    emptyCell =
                        costItemProgress == null ||
                        costItemProgress.IsEmpty ||
                        (e.CellValue is double && (double)e.CellValue == 0d);

                    // Blank cells are never outlined, so their text is suppressed even in a
                    // separator column.
                    outlinedCell = isBillable && !emptyCell;
                }

                #endregion // Times

                #region Expenses

                else if (view == gridExpenseDetails.PrimaryView)
                {
                    // Same rule as the times grid, but the separator belongs to the quantity
                    // column of each group.
                    if (!e.Column.FieldName.StartsWith(QuantityColumnPrefix))
                    {
                        isBillable = false;
                    }

                    // Unlike the times grid, a zero value here does not blank the cell; only a
                    // missing or empty item does.
                    CostItemProgress costItemProgress = GetCostItemProgress(columnCostItem);

                    // Empty cell if (costItemProgress == null (orphan)) or costItemProgress.IsEmpty ([Unspecified] time record) 
                    emptyCell = costItemProgress == null || costItemProgress.IsEmpty;

                    outlinedCell = isBillable && !emptyCell;
                }

                #endregion // Expenses

                // When no flag is set, the cell is left to the default painter. For example, an
                // overtime cell of a non-empty item in the times grid has all flags false.
                if (outlinedCell || emptyCell || isBillable || notesImage != null)
                {
                    // The background is filled first so that the text, the separator and the icon
                    // all draw over it.
                    e.Graphics.FillRectangle(e.Appearance.GetBackBrush(e.Cache), e.Bounds);
                    
                    if (emptyCell)
                    {
                        // Fill cell with nothing
                        e.Graphics.DrawString("", e.Appearance.Font, e.Appearance.GetForeBrush(e.Cache), e.Bounds, e.Appearance.GetStringFormat());
                    }
                    else if (outlinedCell)
                    {
                        string text = e.DisplayText ;
                        // The phase code row shows the item's PhaseCode instead of the grid's
                        // display text. When no item is found, the display text stays.
                        if (view == gridCostItems.PrimaryView && e.RowHandle == RowPhaseCode)
                        {
                            CostItemProgress costItemProgress = GetCostItemProgress(e.Column);
                            if (costItemProgress != null)
                            {
                                text = costItemProgress.PhaseCode ;
                            }
                        }

                        // Numeric columns are right-aligned and others left-aligned. This is set
                        // on e.Appearance before GetStringFormat is read below.
                        if (e.Column.DisplayFormat.FormatType == FormatType.Numeric) {
                            e.Appearance.TextOptions.HAlignment = HorzAlignment.Far ;
                        }
                        else
                        {
                            e.Appearance.TextOptions.HAlignment = HorzAlignment.Near ;
                        }

                        // The text rectangle is shifted 2 pixels right and narrowed by 2, which
                        // keeps the text off the left edge where the separator is drawn.
                        e.Graphics.DrawString(
                            text, 
                            e.Appearance.Font, 
                            e.Appearance.GetForeBrush(e.Cache), 
                            new RectangleF(
                                e.Bounds.X + 2, 
                                e.Bounds.Y, 
                                e.Bounds.Width - 2, 
                                e.Bounds.Height), 
                            e.Appearance.GetStringFormat());
                    }

                    if (isBillable)
                    {
                        // A single 2-pixel pen is created on first use and then shared by every
                        // cell and header drawn afterwards.
                        if (mThick2LinePen == null)
                        {
                            mThick2LinePen = new Pen(SystemColors.ControlDarkDark, 2.0F);
                        }

                        // The line sits one pixel left of the cell and runs one pixel past its top
                        // and bottom, so lines in stacked cells join. For example, bounds
                        // Left=100, Top=20, Bottom=40 give a line from (99,19) to (99,41).
                        e.Graphics.DrawLine(mThick2LinePen, e.Bounds.Left - 1, e.Bounds.Top - 1, e.Bounds.Left - 1, e.Bounds.Bottom + 1);
                    }

                    if (notesImage != null)
                    {
                        // The icon is centred horizontally and top-aligned at its native size. For
                        // example, a 60-pixel cell and a 16-pixel image give an x offset of 22. An
                        // image wider than the cell gives a negative offset.
                        int drawableImageX = e.Bounds.Left + ((e.Bounds.Width - notesImage.Width) / 2);
                        int drawableImageY = e.Bounds.Top;

                        e.Graphics.DrawImageUnscaled(notesImage, drawableImageX, drawableImageY);
                    }

                    e.Handled = true;
                    return;
                }
            }
            else if (view == gridEmployeeTotals.PrimaryView || view == gridExpenseTotals.PrimaryView)
            {
                // The totals grids are custom-drawn only for rows backed by a DataRow; other rows
                // keep the default painting.
                if (view.GetDataRow(e.RowHandle) != null)
                {
                    Brush backBrush = e.Appearance.GetBackBrush(e.Cache);
                    Brush foreBrush = e.Appearance.GetForeBrush(e.Cache);

                    e.Graphics.FillRectangle(backBrush, e.Bounds);

                    if (e.Column.DisplayFormat.FormatType == FormatType.Numeric)
                    {
                        e.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
                    }
                    else
                    {
                        e.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
                    }

                    // object.Equals uses Double.Equals, which treats NaN as equal to NaN (the ==
                    // operator would not). So a NaN total shows Variation.VariationText instead of
                    // a number.
                    if (object.Equals(e.CellValue, double.NaN))
                    {
                        e.Graphics.DrawString(Variation.VariationText, e.Appearance.Font, foreBrush, e.Bounds, e.Appearance.GetStringFormat());
                    }
                    else
                    {
                        e.Graphics.DrawString(e.DisplayText, e.Appearance.Font, foreBrush, e.Bounds, e.Appearance.GetStringFormat());
                    }

                    e.Handled = true;
                    return;
                }
            }
            else if (view == gridCostItemTotals.PrimaryView)
            {
                // The cost item totals grid always draws left-aligned text, whatever the column
                // format.
                if (view.GetDataRow(e.RowHandle) != null)
                {
                    Brush backBrush = e.Appearance.GetBackBrush(e.Cache);
                    Brush foreBrush = e.Appearance.GetForeBrush(e.Cache);

                    e.Graphics.FillRectangle(backBrush, e.Bounds);

                    e.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
                    e.Graphics.DrawString(e.DisplayText, e.Appearance.Font, foreBrush, e.Bounds, e.Appearance.GetStringFormat());

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Header counterpart of the cell separator. It draws the normal header through the painter
        /// first, then adds the line only over the columns whose cells get it: standard-time
        /// columns in the times grid and quantity columns in the expense grid, whose cost item
        /// column is visible past the first position.
        /// </summary>
        private void HandleCustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
        {
            if (e.Column != null)
            {
                GridViewEx view = sender as GridViewEx;

                if (view == gridEmployeeTimes.PrimaryView || view == gridExpenseDetails.PrimaryView)
                {
                    GridColumn columnCostItem = gridCostItems.PrimaryView.Columns.ColumnByFieldName(e.Column.FieldName.Substring(2));
                    bool isBillable = columnCostItem != null && (columnCostItem.VisibleIndex > 0);

                    if (isBillable &&
                        ((view == gridEmployeeTimes.PrimaryView &&
                        e.Column.FieldName.StartsWith(StandardTimeColumnPrefix)) ||
                        (view == gridExpenseDetails.PrimaryView &&
                        e.Column.FieldName.StartsWith(QuantityColumnPrefix))))
                    {
                        e.Painter.DrawObject(e.Info);

                        if (mThick2LinePen == null)
                        {
                            mThick2LinePen = new Pen(SystemColors.ControlDarkDark, 2.0F);
                        }

                        // The header line starts at Left rather than Left-1 as in the cells. It
                        // still extends one pixel above and below.
                        e.Graphics.DrawLine(mThick2LinePen, e.Bounds.Left, e.Bounds.Top - 1, e.Bounds.Left, e.Bounds.Bottom + 1);

                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the text of currency-formatted double cells with a currency-aware format.
        /// Columns without a GridColumnInfo tag, non-currency columns, non-double values, invalid
        /// rows and rows that are not DataRowViews keep the grid's own text.
        /// </summary>
        private void HandleCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            GridViewEx view = (GridViewEx)sender;

            if (e.Column == null)
            {
                return;
            }

            GridColumnInfo gridColumnInfo = e.Column.Tag as GridColumnInfo ;
            if (gridColumnInfo == null || gridColumnInfo.FieldFormat != FieldFormat.Currency)
            {
                return;
            }

            if (!(e.Value is double))
            {
                return;
            }

            // The event gives a data-source index, which must be mapped to a view row handle
            // before the row can be read.
            int rowHandle = view.GetRowHandle(e.ListSourceRowIndex);
            if (!GridControlEx.IsValidRow(view, rowHandle))
            {
                return ;
            }

            DataRowView dataRowView = view.GetRow(rowHandle) as DataRowView;
            if (dataRowView == null)
            {
                return ;
            }

            ICurrency operandCurrency = null;

            // When UseTimesheetCurrency is false, each row uses its own expense's displayed
            // currency. A row with no expense keeps the default text.
            if (!gridColumnInfo.UseTimesheetCurrency)
            {
                TimesheetExpense expense = GetExpense(view, rowHandle);
                if (expense != null)
                {
                    operandCurrency = expense.DisplayedCurrency ;
                }
            }
            else if (mTimesheet != null)
            {
                operandCurrency = mTimesheet.DisplayedCurrency;
            }

            if (operandCurrency != null)
            {
                // FormatValue combines the column's decimal precision and field format with the
                // chosen currency.
                e.DisplayText = DecimalPrecisionController.FormatValue(gridColumnInfo.DecimalPrecision, gridColumnInfo.FieldFormat, operandCurrency, e.Value) ;
            }
        }

        /// <summary>
        /// Looks up the expense behind a grid row through its TimesheetExpenseUID column. It
        /// returns null for a non-DataRowView row or when the UID read is Guid.Empty, and in both
        /// cases makes no factory call.
        /// </summary>
        private TimesheetExpense GetExpense(GridViewEx view, int rowHandle)
        {
            TimesheetExpense item = null;

            DataRowView drv = view.GetRow(rowHandle) as DataRowView ;
            if (drv != null)
            {
                Guid expenseUID = DataAccessManager.GetSafeDbGuid(drv["TimesheetExpenseUID"]);
                if (!Guid.Empty.Equals(expenseUID))
                {
                    item = TimesheetExpenseFactory.GetFactory().GetTimesheetExpense(mJob, expenseUID);
                }
            }

            return item ;
        }

        /// <summary>
        /// Custom summary for the two expense grids, driven by the grid's Start, Calculate and
        /// Finalize phases. Start resets the total to null. Calculate adds each non-zero, non-null
        /// cell converted through its expense's GetStoredTotalCostValue. Finalize turns a non-zero
        /// total into a display value in the shared expense currency.
        /// </summary>
        private void HandleCustomSummaryCalculate(object sender, CustomSummaryEventArgs e)
        {
            GridViewEx view = (GridViewEx)sender ;

            if (view == gridExpenseDetails.PrimaryView ||
                view == gridExpenseTotals.PrimaryView)
            {
                string fieldName = ((GridSummaryItem)e.Item).FieldName ;

                if (e.SummaryProcess == CustomSummaryProcess.Start)
                {
                    // A null total marks "no expense rows seen"; it stays null when no row has an
                    // expense.
                    e.TotalValue = null ;
                }
                else if (e.SummaryProcess == CustomSummaryProcess.Calculate)
                {
                    TimesheetExpense expense = GetExpense(view, e.RowHandle);

                    if (expense != null )
                    {
                        // The total becomes 0 as soon as one row has an expense, even if every
                        // value in that row is skipped.
                        if (e.TotalValue == null )
                        {
                            e.TotalValue = 0d;
                        }

                        object rowValue = ((DataRowView)e.Row)[fieldName];
                        // Null, DBNull and exactly 0 are skipped. For example, rows holding 10 and
                        // 0 give a total of GetStoredTotalCostValue(10).
                        if (rowValue != null && rowValue != DBNull.Value && ! object.Equals(rowValue, (double)0))
                        {
                            e.TotalValue = (double)e.TotalValue + expense.GetStoredTotalCostValue((double)rowValue);
                        }
                    }
                }
                else if (e.SummaryProcess == CustomSummaryProcess.Finalize)
                {
                    ICurrency totalCostCurrency = GetExpenseCurrency();

                    // A null or zero total is left unconverted.
                    if (e.TotalValue != null && !object.Equals(e.TotalValue, 0.0d))
                    {
                        e.TotalValue = CurrencyValue.GetDisplayValue((double)e.TotalValue, totalCostCurrency);
                    }
                }
            }
        }

        /// <summary>
        /// Formats currency footer summaries. Unlike cell text, expense columns use the single
        /// currency from GetExpenseCurrency rather than a per-row one, which matches the conversion
        /// in the summary's Finalize phase.
        /// </summary>
        private void HandleCustomDrawFooterCell(object sender, FooterCellCustomDrawEventArgs e)
        {
            GridColumnInfo gridColumnInfo = e.Column.Tag as GridColumnInfo;
            if (e.Column.SummaryItem == null || gridColumnInfo == null)
            {
                return ;
            }
            
            if (gridColumnInfo.FieldFormat == FieldFormat.Currency)
            {
                ICurrency operandCurrency = null;

                if (!gridColumnInfo.UseTimesheetCurrency)
                {
                    operandCurrency = GetExpenseCurrency() ;
                }
                else if (mTimesheet != null)
                {
                    operandCurrency = mTimesheet.DisplayedCurrency;
                }

                if (operandCurrency != null)
                {
                    e.Info.DisplayText = DecimalPrecisionController.FormatValue(gridColumnInfo.DecimalPrecision, gridColumnInfo.FieldFormat, operandCurrency, e.Info.Value);
                }
            }
        }

        /// <summary>
        /// Chooses Normal or ReadOnly for a cell. Everything is read-only when the dialog is
        /// read-only, when the column has no view, or when the column is in any totals grid. Other
        /// cells are read-only only when one of the cases below matches.
        /// </summary>
        private DisplayStyle HandleCustomDisplayStyle(GridColumn column, object row)
        {
            DisplayStyle displayStyle = DisplayStyle.Normal;

            if (!mIsReadOnly && 
                column.View != null && 
                column.View.GridControl != gridCostItemTotals &&
                column.View.GridControl != gridEmployeeTotals &&
                column.View.GridControl != gridExpenseTotals)
            {
                if (column.View.GridControl == gridCostItems)
                {
                    // The index is the row's position in the underlying DataTable, not in the
                    // view. A row that is not a DataRowView gives -1 and matches none of the fixed
                    // indexes.
                    int index = GetIndex(row as DataRowView);

                    // Rows at table positions 2, 3, 4, 6 and 7 are read-only in every cost item
                    // column.
                    if ( index == 2 ||
                         index == 3 ||
                         index == 4 ||
                         index == 6 ||
                         index == 7 )
                    {
                        displayStyle = DisplayStyle.ReadOnly;
                    }
                    else
                    {
                        CostItemProgress costItemProgress = GetCostItemProgress(column);

                        if (costItemProgress != null)
                        {
                            // With an item present, row 1 locks when the item has no JobCode and
                            // row 5 locks when the item is empty. Any row of an orphan item locks.
                            if (index == 1 && String.IsNullOrEmpty(costItemProgress.JobCode))
                            {
                                displayStyle = DisplayStyle.ReadOnly;
                            }
                            else if (index == 5 && costItemProgress.IsEmpty)
                            {
                                displayStyle = DisplayStyle.ReadOnly;
                            }
                            else if (costItemProgress.IsOrphan)
                            {
                                displayStyle = DisplayStyle.ReadOnly;
                            }
                        }
                        else
                        {
                            if (index == 5)
                            {
                                // The [Unspecified] column is never editable - the value is always read
                                displayStyle = DisplayStyle.ReadOnly;
                            }
                            else if (index == 1 && mNewItemJobCode == null)
                            {
                                // Without a cost item, the code is only editable once a new item code has been set.
                                displayStyle = DisplayStyle.ReadOnly;
                            }
                        }
                    }
                }
                else if (column.View.GridControl == gridEmployeeTimes ||
                         column.View.GridControl == gridExpenseDetails)
                {
                    // Unit-cost and total-expense columns are always read-only in the time and
                    // expense grids.
                    if (column.FieldName.StartsWith(UnitCostColumnPrefix) || column.FieldName.StartsWith(TotalExpenseColumnPrefix))
                    {
                        displayStyle = DisplayStyle.ReadOnly;
                    }
                    else
                    {
                        CostItemProgress costItemProgress = GetCostItemProgress(column);

                        // Columns whose cost item is missing, empty or orphaned cannot be edited.
                        if (costItemProgress == null || costItemProgress.IsEmpty || costItemProgress.IsOrphan)
                        {
                            displayStyle = DisplayStyle.ReadOnly;
                        }
                        else
                        {
                            DataRowView rowView = row as DataRowView;
                            if (rowView != null)
                            {
                                // Guid.Empty.Equals(object) is true only for a boxed Guid equal to
                                // Guid.Empty. A DBNull TimesheetDetailUID therefore does not lock
                                // the row.
                                if (column.View.GridControl == gridEmployeeTimes &&
                                    Guid.Empty.Equals(rowView["TimesheetDetailUID"]))
                                {
                                    displayStyle = DisplayStyle.ReadOnly;
                                }
                                else if (column.View.GridControl == gridExpenseDetails &&
                                         !TimesheetExpenseDetailExists(costItemProgress, rowView))
                                {
                                    displayStyle = DisplayStyle.ReadOnly;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                displayStyle = DisplayStyle.ReadOnly;
            }

            return displayStyle;
        }

        /// <summary>
        /// Fills in a summary currency only when the caller passed null; a currency already set is
        /// left alone. The employees controller gets the timesheet's displayed currency, the
        /// expenses controller gets the shared expense currency, and other senders are untouched.
        /// </summary>
        private void HandleSummaryItemCurrency(RegisterController sender, BusinessObjectFactory factory, bool isDetailView, string columnName , ref ICurrency currency) 
        {
            // For the master time sheet, currency is derived from the timesheet. 
            // For the expense detail sheets (which are identical to the master 
            // time sheet), they are all the same, but the using the settings 
            // column to get the currency proved problematic.
            //
            // For expenses, the sheets are all the same, expectation is there should
            // be only one currency.
            if ( currency == null )
            {
                if (sender == mEmployeesRegisterController )
                {
                    currency = mTimesheet.DisplayedCurrency;
                }
                else if (sender == mExpensesRegisterController)
                {
                    currency = GetExpenseCurrency() ;
                }
            }
        }

        /// <summary>
        /// Resolves one currency for all expenses and caches its UID. The scan stops at the first
        /// conflict. Example: rows with currencies A, A cache A. Rows A, B set the cache to
        /// Guid.Empty, which ends the loop, and then fall back to the job's display currency, whose
        /// UID is cached. With no rows the same fallback applies.
        /// </summary>
        private ICurrency GetExpenseCurrency()
        {
            lock (mExpenseCurrencyLock)
            {
                // Quick check to see if the currency has not been determined
                // and determine it, otherwise just use what is there to
                // build the currency object.
                ICurrency expenseCurrency = null;

                // A null cache means the UID is unknown, and only then are the rows scanned. A
                // cached value is reused until SetExpenseCurrencyUidDirty resets it.
                if (mExpenseCurrencyUid == null)
                {
                    Guid expenseCurrencyUid = Guid.Empty;

                    for (int i = 0; mExpenseCurrencyUid == null && i < mExpensesRegisterController.View.Count; i++)
                    {
                        Guid displayedCurrencyUID = ((TimesheetExpense)mExpensesRegisterController.View.GetRow(i)).DisplayedCurrencyUID ;
                        // A row whose currency UID is Guid.Empty does not count as a conflict; the
                        // next non-empty UID becomes the reference.
                        if (expenseCurrencyUid == Guid.Empty)
                        {
                            expenseCurrencyUid = displayedCurrencyUID;
                        }
                        else if (expenseCurrencyUid != displayedCurrencyUID)
                        {
                            mExpenseCurrencyUid = Guid.Empty;
                        }
                    }

                    if (Guid.Empty.Equals(expenseCurrencyUid) || Guid.Empty.Equals(mExpenseCurrencyUid))
                    {
                        expenseCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
                        mExpenseCurrencyUid = expenseCurrency.UID;
                    }
                    else
                    {
                        mExpenseCurrencyUid = expenseCurrencyUid;
                    }
                }

                // This call skips the second lookup only when it has just built the fallback
                // currency; otherwise the currency is fetched by the cached UID.
                if (expenseCurrency == null)
                {
                    expenseCurrency = CurrencyFactory.GetFactory().GetCurrency(mJob, (Guid)mExpenseCurrencyUid);
                }

                return expenseCurrency;
            }
        }

        /// <summary>
        /// Clears the cache under the same lock, so the next GetExpenseCurrency call rescans the
        /// rows.
        /// </summary>
        private void SetExpenseCurrencyUidDirty()
        {
            lock (mExpenseCurrencyLock)
            {
                mExpenseCurrencyUid = null;
            }
        }

        #endregion // Event Handler Delegates

        #region Utility Methods

        /// <summary>
        /// Returns the row's position in its DataTable's Rows. It returns -1 for a null row, and
        /// DataRowCollection.IndexOf also returns -1 for a row not in the table.
        /// </summary>
        private int GetIndex(DataRowView rowView)
        {
            if (rowView != null)
            {
                return rowView.Row.Table.Rows.IndexOf(rowView.Row);
            }

            return -1;
        }

        /// <summary>
        /// Column names in grids other than gridCostItems carry two leading characters that are
        /// removed before the lookup. A null column returns null.
        /// </summary>
        private CostItemProgress GetCostItemProgress(GridColumn column)
        {
            if (column != null)
            {
                string columnName = column.FieldName;
                if ( column.View.GridControl != gridCostItems)
                {
                    columnName = columnName.Substring(2);
                }

                return GetCostItemProgress(columnName);
            }

            return null ;
        }

        /// <summary>
        /// Same mapping for data columns: only columns of tables other than mCostItemsTable lose
        /// their first two characters.
        /// </summary>
        private CostItemProgress GetCostItemProgress(DataColumn column)
        {
            if (column != null)
            {
                string columnName = column.ColumnName;
                if ( column.Table != mCostItemsTable)
                {
                    columnName = columnName.Substring(2);
                }

                return GetCostItemProgress(columnName);
            }

            return null ;
        }

    
        /// <summary>
        /// The column name must be a GUID string. new Guid throws FormatException for any other
        /// name, so only cost-item-derived columns should reach here.
        /// </summary>
        private CostItemProgress GetCostItemProgress(string columnName)
        {
            return (CostItemProgress)CostItemProgressFactory.GetFactory().GetBusinessObject(mJob, new Guid(columnName));
        }

        /// <summary>
        /// Each subscription here has a matching removal in RemoveBusinessObjectEventHandlers that
        /// uses the same delegate field, so removal detaches what was attached. Keep the two lists
        /// in step when adding one.
        /// </summary>
        private void AddBusinessObjectEventHandlers()
        {
            TimesheetDetailFactory.GetFactory().BusinessObjectsDeleted += mTimesheetDetailsDeletedHandler;
            CostItemProgressFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mCostItemProgressChangedHandler);
            TimesheetExpenseDetailFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, mTimesheetExpenseDetailsUpdatedHandler);
            TimesheetFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, mTimesheetsUpdatedHandler);
            TimesheetFactory.GetFactory().RefreshComplete += mRefreshCompleteHandler;
        }

        private void RemoveBusinessObjectEventHandlers()
        {
            TimesheetDetailFactory.GetFactory().BusinessObjectsDeleted -= mTimesheetDetailsDeletedHandler;
            CostItemProgressFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mCostItemProgressChangedHandler);
            TimesheetExpenseDetailFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mTimesheetExpenseDetailsUpdatedHandler);
            TimesheetFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mTimesheetsUpdatedHandler);
            TimesheetFactory.GetFactory().RefreshComplete -= mRefreshCompleteHandler;
        }

        #endregion // Utility Methods

        #region Security

        /// <summary>
        /// Can only narrow what the base allows: when the base disables an action it stays
        /// disabled. Changes apply only when the action's menu command is a ToolStripMenuItem.
        /// </summary>
        public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
        {
            bool isEnabled = base.IsActionEnabled(action, e);
            if (isEnabled)
            {
                // Editing commands need a writable dialog, a loaded timesheet and a single
                // selection.
                bool allowCommandsEnabled =
                    !mIsReadOnly &&
                    mTimesheet != null &&
                    !mIsMultiselect;

                System.Windows.Forms.ToolStripMenuItem menuItem = ((BusinessObjectActionEventArgs)e).ActionManager.GetMenuCommand(action.Identifier) as System.Windows.Forms.ToolStripMenuItem ;
                if (menuItem != null)
                {
                    switch (e.Action.Identifier)
                    {
                        case "AddExpense":
                            isEnabled = mShowExpenses && allowCommandsEnabled;
                            break;

                        case "ToggleBillable":
                            isEnabled = (mShowBillableColumn || mShowExpenses) && allowCommandsEnabled ;
                            break;

                        case "AddItems":
                        case "AddEmployeesMachines":
                        case "ClearExpenses":
                        case "ClearEmployeesMachines":
                        case "ClearQuantitiesComplete":
                        case "ClearTrackingCodes":
                        case "ClearHours":
                            isEnabled = allowCommandsEnabled ;
                            break ;

                        // The view and toggle actions keep the base result for enabling and only
                        // update their check marks. The paired items UseColumnView/UseTabView and
                        // ViewUnitCosts/ViewTotalCosts are checked from the same flag, so they
                        // show opposite states.
                        case "ViewUnitCosts":
                            ActionManager.SetCheckStatus(e.Action.Identifier, !mIsDisplayTotalCosts);
                            break;

                        case "ViewTotalCosts":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mIsDisplayTotalCosts);
                            break;

                        case "UseColumnView":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mUseTrackingCodeColumnView);
                            break;

                        case "UseTabView":
                            ActionManager.SetCheckStatus(e.Action.Identifier, !mUseTrackingCodeColumnView);
                            break;

                        case "ToggleExpenses":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mShowExpenses);
                            break;

                        case "ToggleTotals":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mShowTotals);
                            break;

                        case "ToggleOvertimeColumn":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mShowOvertimeColumn);
                            break;

                        case "ToggleDoubleTimeColumn":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mShowDoubleTimeColumn);
                            break;

                        case "ToggleBillableColumn":
                            ActionManager.SetCheckStatus(e.Action.Identifier, mShowBillableColumn);
                            break;
                    }
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// Opens a new expense only when the timesheet allows expenses. Otherwise it shows bubble
        /// help anchored at pnlTopCenter, and with no timesheet it does nothing.
        /// </summary>
        protected void HandleAddExpense(object sender, System.EventArgs e)
        {
            if (mTimesheet != null)
            {
                if (mTimesheet.CanCreateExpenses)
                {
                    mExpensesRegisterController.CreateNewBusinessObjectAndOpen();
                }
                else
                {
                    BubbleHelp.Show("TimesheetExpenseNoItems", UIContent.TimesheetRecordBubbleHelpSelectItemToCreateExpense, pnlTopCenter);
                }
            }
        }

        #endregion // Security

        #region Layout

        /// <summary>
        /// Build calls nest: each increment must be matched by a DecrementGridBuildCount call.
        /// </summary>
        private void IncrementGridBuildCount()
        {
            mGridBuildingCounter++;
        }

        /// <summary>
        /// The counter never drops below zero. For example, two increments then two decrements go 2
        /// to 1 with no sync, then 1 to 0 with the sync. A decrement at 0 stays at 0 but still runs
        /// the sync.
        /// </summary>
        private void DecrementGridBuildCount()
        {
            if (mGridBuildingCounter > 0) 
            {
                mGridBuildingCounter--;
            }

            // The sync runs only while the form is alive and all three grids and their primary
            // views exist.
            if (this.mGridBuildingCounter == 0 && (this.IsAlive && (gridEmployeeTimes != null && gridEmployeeTimes.PrimaryView != null && gridExpenseDetails != null && gridExpenseDetails.PrimaryView != null && this.gridCostItems != null && this.gridCostItems.PrimaryView != null)))
            {
                foreach (GridColumn column in gridCostItems.PrimaryView.Columns)
                {
                    // Each cost item column's width is replayed onto the expense column named
                    // BillableColumnPrefix plus that column's field name, through the normal
                    // width-change handler.
                    GridColumn expenseColumn = gridExpenseDetails.PrimaryView.Columns[BillableColumnPrefix + column.FieldName];
                    HandleColumnWidthChanged(gridExpenseDetails.PrimaryView, new ColumnEventArgs(expenseColumn));
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible)
            {
                // BeginInvoke queues the refresh to run after the current message is processed,
                // once the maximized window has been laid out.
                if (WindowState == FormWindowState.Maximized)
                {
                    // Refresh once the window is shown maximized so the components
                    // reflect the restored preferences.
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(Refresh));
                }

                LoadLayout();
              
                // Row heights are synced on a later message, after LoadLayout has queued
                // RestoreAll.
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(SyncGridColumnPanelRowHeights));
            }
        }

        /// <summary>
        /// Re-runs the row-height sync after each caption refresh.
        /// </summary>
        private void HandleCaptionsRefreshed(object sender, System.EventArgs e)
        {
            SyncGridColumnPanelRowHeights() ;
        }

        private void LoadLayout()
        {
            // The default layout is tried only when the user layout fails to load. Splitter
            // positions are stored only when neither load returns true.
            if (!LoadSavedLayout(mLayoutFilePath) && !LoadSavedLayout(mDefaultLayoutFilePath))
            {
                StoreDefaultSplitterPositions();
            }

            // RestoreAll is queued in every case, so it runs after either loaded layout or the
            // stored defaults.
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(RestoreAll));
        }

        #endregion // Layout
    }
}
