/*
 * Lets the user spread a cost item's take-off quantity over cash-flow periods. A grid shows one
 * row per period and is backed by a four-column DataTable. Init reads the first cost item and
 * derives a default period count, builds the grid columns, then loads values parsed from the
 * item's PeriodQuantityText, or an even split when there are none. Editing a quantity or percent
 * raises ColumnChanged, and ProcessColumnChange then recomputes the other column and the total and
 * remaining labels. The mHandlingColumnChange flag stops it reacting to its own writes. OK keeps
 * the dialog open unless the rounded remaining quantity is zero.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices.GUI
{
    public class PeriodQuantityDialog : PeriodQuantityForm
    {
        Job mJob;

        /// <summary>
        /// DataAccessManager.EmptyDateTime means the item has no schedule, so there are 5 default
        /// points and the schedule text is empty.
        /// </summary>
        DateTime mStartDate = DataAccessManager.EmptyDateTime;
        DateTime mEndDate = DataAccessManager.EmptyDateTime;

        /// <summary>
        /// Created on the first RefreshData call; later refreshes only clear it, so its columns and
        /// ColumnChanged handler stay attached.
        /// </summary>
        DataTable mPointsTable;
        /// <summary>
        /// Divisor for every percent, so a zero take-off quantity gives non-finite percentages in
        /// plain double arithmetic.
        /// </summary>
        double mCostItemQuantity;
        /// <summary>
        /// Used both for the initial even split and by the Adjust button, which resets to this
        /// count whatever the point box holds.
        /// </summary>
        int mDefaultNumberOfPoints;
        const int MAX_ROWS = 20000;

        const string COL_ROW_NUMBER = "RowNumber";
        const string COL_SCHEDULE = "Schedule";
        const string COL_QTY = "Quantity";
        const string COL_VALUE_PCT = "ValuePercent";

        /// <summary>
        /// Re-entrancy guard: while true, ProcessColumnChange returns at once, so writes made
        /// during recalculation or row creation don't cascade.
        /// </summary>
        bool mHandlingColumnChange;

        public PeriodQuantityDialog()
        {
            gridPoints.AllowSavedViews = false;
            gridPoints.AllowFixMenus = false;
            gridPoints.SetSavedViewManagerVisible(false);

            GridViewEx view = gridPoints.PrimaryView;

            // Turn off filter/groupins/sorting
            view.OptionsCustomization.AllowFilter = false;
            view.OptionsCustomization.AllowGroup = false;
            view.OptionsCustomization.AllowSort = false;
            view.OptionsCustomization.AllowColumnMoving = false;
            view.OptionsCustomization.AllowQuickHideColumns = false;
            view.OptionsSelection.EnableAppearanceHideSelection = false;
            view.OptionsView.ColumnAutoWidth = true;
            view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Never;
            view.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            // RowCellStyle tints non-editable columns, and Layout keeps the total/remaining labels
            // lined up under the quantity column.
            view.RowCellStyle += new RowCellStyleEventHandler(HandleRowCellStyle);
            view.Layout += new EventHandler(HandleViewLayout);

            txtNumberOfPoints.Validating += new CancelEventHandler(txtNumberOfPoints_Validating);
            btnOk.Click += new EventHandler(btnOk_Click);
            btnAdjustQuantities.Click += new EventHandler(btnAdjustQuantities_Click);
            
        }

        public void Init(Job job, ArrayList costItems)
        {
            mJob = job;
            // Only the first element is read, so an empty list throws here.
            CostItem costItem = (CostItem)costItems[0];

            mCostItemQuantity = costItem.TakeOffQuantity.Value;
            mStartDate = costItem.Start;
            mEndDate = costItem.Finish;

            // The finish's period number relative to the start, plus one; for example, a period
            // number of 3 gives 4 points.
            mDefaultNumberOfPoints = (mStartDate != DataAccessManager.EmptyDateTime) ? (PeriodQuantityUtil.GetPeriodNumber(mJob, mStartDate, mEndDate) + 1) : 5;

            ConfigureView();

            RefreshData(mJob, PeriodQuantityUtil.GetPeriodQuantityValues(costItem.PeriodQuantityText));

            if (costItem.IsColumnReadOnly("PeriodQuantityText", InputSource.Normal))
                RecurseSetReadOnly();
        }

        void ConfigureView()
        {
            RepositoryItemTextEdit edit = gridPoints.TextEditor;
            // The two descriptive columns get true and the two numeric columns false; only edits
            // to the numeric columns trigger recalculation.
            gridPoints.AddColumn(gridPoints.PrimaryView, COL_ROW_NUMBER, UIContent.PeriodQuantityDialogRowNumber, edit, true);
            gridPoints.AddColumn(gridPoints.PrimaryView, COL_SCHEDULE, UIContent.PeriodQuantityDialogSchedule, edit, true);
            GridColumn column = gridPoints.AddColumn(gridPoints.PrimaryView, COL_QTY, UIContent.PeriodQuantityDialogQuantity, edit, false);
            column.DisplayFormat.FormatType = FormatType.Numeric;
            column.DisplayFormat.FormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.ShortPercent, FieldFormat.Number);

            AddSummary(gridPoints.PrimaryView, column);

            GridColumn column2 = gridPoints.AddColumn(gridPoints.PrimaryView, COL_VALUE_PCT, UIContent.PeriodQuantityDialogValuePercent, edit, false);
            column2.DisplayFormat.FormatType = FormatType.Numeric;
            column2.DisplayFormat.FormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Statistics, FieldFormat.Percent);

            AddSummary(gridPoints.PrimaryView, column2);
        }

        void AddSummary(GridView v, GridColumn column)
        {
            // Doubled braces escape to literal braces, so a display format such as n2 becomes
            // {0:n2}.
            string formatString = string.Format("{{0:{0}}}", column.DisplayFormat.FormatString);
            v.GroupSummary.Add(SummaryItemType.Sum, column.FieldName, column, formatString);
            v.OptionsView.ShowFooter = true;
            v.OptionsBehavior.AutoUpdateTotalSummary = true;
            v.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;
            // Add total
            column.SummaryItem.FieldName = column.FieldName;
            column.SummaryItem.DisplayFormat = formatString;
            column.SummaryItem.SummaryType = SummaryItemType.Sum;
        }

        string GetCaption(string fieldName)
        {
            return ColumnCaptionManager.GetColumnCaption(CostCurvePointFactory.GetFactory().TableName, fieldName);
        }

        void RefreshData(Job job, double[] quantities)
        {
            if (mPointsTable != null) //Refresh data
            {
                mPointsTable.Clear();
            }
            else //New data
            {
                this.mPointsTable = new DataTable();
                mPointsTable.Columns.Add(COL_ROW_NUMBER, typeof(int));
                mPointsTable.Columns.Add(COL_SCHEDULE, typeof(string));
                mPointsTable.Columns.Add(COL_QTY, typeof(double));
                mPointsTable.Columns.Add(COL_VALUE_PCT, typeof(double));

                mPointsTable.ColumnChanged += new DataColumnChangeEventHandler(HandleColumnChanged);
            }
            // Null or empty input falls back to an even split; for example, quantity 100 over 4
            // points gives 25 per row.
            if (quantities != null && quantities.Length != 0)
            {
                for (int i = 0; i < quantities.Length; i++)
                {
                    AddRow(i + 1, quantities[i]);
                }
            }
            else // Provide default set of evenly distributed points
            {
                for (int i = 0; i < mDefaultNumberOfPoints; i++)
                {
                    AddRow(i + 1, mCostItemQuantity / mDefaultNumberOfPoints);
                }
            }
            // Set row count
            txtNumberOfPoints.Text = mPointsTable.Rows.Count.ToString();
            // AddRow suppresses recalculation, so the percent column and the labels are filled
            // here in a single pass over all rows.
            ProcessColumnChange(COL_QTY);

            // Sorting by row number makes the DefaultView order, which ProcessColumnChange walks,
            // match the period order.
            mPointsTable.DefaultView.Sort = COL_ROW_NUMBER;
            // Binds only on the first load; later refreshes reuse the same table instance.
            if (gridPoints.DataSource != mPointsTable)
            {
                gridPoints.SetDataSource(mPointsTable);
            }

            Utility.OnHideAllSelectionRegisters();
        }

        DataRow AddRow(int rowNumber, double quantityValue)
        {
            // Raised so column-change events fired while filling the row skip recalculation; the
            // percent cell stays empty until the caller runs ProcessColumnChange.
            mHandlingColumnChange = true;
            DataRow row = mPointsTable.NewRow();

            row[COL_ROW_NUMBER] = rowNumber;
            row[COL_SCHEDULE] = GetDateText(rowNumber);
            row[COL_QTY] = quantityValue;

            mPointsTable.Rows.Add(row);

            mHandlingColumnChange = false;

            return row;
        }

        /// <summary>
        /// Shrinking deletes rows numbered above the new count, and growing appends zero-quantity
        /// rows; equal counts do nothing. For example, going from 5 to 3 deletes rows 4 and 5.
        /// </summary>
        void SetNumberOfRows(int newRowCount)
        {
            int currentRowCount = mPointsTable.Rows.Count;

            if (newRowCount < currentRowCount) // Remove extra rows
            {
                // The rows are materialised with ToList first because deleting rows that were
                // added and never accepted removes them from the collection being enumerated.
                foreach (DataRow row in mPointsTable.AsEnumerable()
                    .Where(r => (int)r[PeriodQuantityDialog.COL_ROW_NUMBER] > newRowCount)
                    .ToList())
                {
                    row.Delete();
                }
                ProcessColumnChange(COL_QTY);
            }
            else if (newRowCount > currentRowCount) // Add rows
            {
                // New rows continue the numbering, which relies on the existing rows being
                // numbered 1 to currentRowCount.
                for (int i = currentRowCount; i < newRowCount; i++)
                {
                    AddRow(i + 1, 0);
                }
                ProcessColumnChange(COL_QTY);
            }
        }

        string GetDateText(int rowNumber)
        {
            string text;
            if (mStartDate != DataAccessManager.EmptyDateTime)
            {
                // The row number is turned into a zero-based period index, and the day offset from
                // the start date marks that period's end.
                int days = PeriodQuantityUtil.GetPeriodEnd(mJob, mStartDate, rowNumber - 1);
                DateTime d = mStartDate.AddDays(days);
                CashFlowPeriodType per = (CashFlowPeriodType)mJob.CashFlowPeriodID;
                if (per == CashFlowPeriodType.Year)
                {
                    text = d.ToString("yyyy");
                }
                else if (per == CashFlowPeriodType.Quarter)
                {
                    // Quarter from month, for example August: (8 - 1) / 3 + 1 = 3, giving Q3 and
                    // the year.
                    text = "Q" + ((d.Month - 1) / 3 + 1).ToString() + " " + d.ToString("yyyy");
                }
                else if (per == CashFlowPeriodType.Month)
                {
                    text = d.ToString("MMMM yyyy");
                }
                else
                {
                    text = d.ToString("MM-dd-yyyy");
                }
            }
            else
            {
                text = "";
            }
            return text;
        }

        #region UI Event handlers

        void txtNumberOfPoints_Validating(object sender, CancelEventArgs e)
        {
            int iValue;
            // On bad input the box reverts to the current row count and shows a message, but the
            // event is not cancelled, so focus may still leave.
            if (!int.TryParse(txtNumberOfPoints.Text, out iValue) || iValue < 1 || iValue > MAX_ROWS)
            {
                string msg = string.Format(UIContent.ApiValidateNumericRange, 1, MAX_ROWS);
                Utility.MessageBoxShow(this, msg, UIContent.Attention);
                txtNumberOfPoints.Text = mPointsTable.Rows.Count.ToString();
                return;
            }
            // Valid input between 1 and MAX_ROWS resizes the table immediately.
            SetNumberOfRows(iValue);
        }

        void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            ProcessColumnChange(e.Column.ColumnName);
        }

        void ProcessColumnChange(string columnName)
        {
            if (mHandlingColumnChange)
                return;

            mHandlingColumnChange = true;
            double total = 0;
            if (columnName == COL_QTY)
            {
                // Walking DefaultView skips deleted rows, because its default state filter shows
                // only current rows.
                for (int i = 0; i < mPointsTable.DefaultView.Count; i++)
                {
                    DataRowView row = mPointsTable.DefaultView[i];
                    double quantityValue = DataAccessManager.GetSafeDbDouble(row[COL_QTY]);
                    // Percent of take-off; for example, take-off 200 and quantity 50 give 25.
                    row[COL_VALUE_PCT] = quantityValue * 100 / mCostItemQuantity;
                    total += quantityValue;
                }
            }
            else if (columnName == COL_VALUE_PCT)
            {
                for (int i = 0; i < mPointsTable.DefaultView.Count; i++)
                {
                    DataRowView row = mPointsTable.DefaultView[i];
                    double valuePercent = DataAccessManager.GetSafeDbDouble(row[COL_VALUE_PCT]);
                    // Inverse of the quantity branch: 25 percent of 200 gives 50, and the written
                    // quantity is what enters the total.
                    double quantity = mCostItemQuantity * valuePercent / 100;
                    row[COL_QTY] = quantity;
                    total += quantity;
                }
            }

            if (columnName == COL_QTY || columnName == COL_VALUE_PCT)
            {
                // Calculate remaining quantity
                double remainingQty = GetRoundedQuantity(mCostItemQuantity - total);
                lblQuantityTotalValue.Text = GetRoundedQuantity(mCostItemQuantity).ToString();
                lblQuantityRemainingValue.Text = remainingQty.ToString();
            }

            mHandlingColumnChange = false;
        }

        /// <summary>
        /// For example, take-off 12,500 has Log10 4.09, which truncates to 4, giving 8 decimals;
        /// quantities below 10 keep 12.
        /// </summary>
        double GetRoundedQuantity(double quantity)
        {
            // 12 decimals, one fewer for each further integer digit of the take-off quantity, so
            // the summing error of a large quantity split over periods rounds away.
            return Math.Round(quantity, Math.Max(0, 12 - (int)Math.Log10(Math.Max(1, Math.Abs(mCostItemQuantity)))));
        }

        double[] GetValues()
        {
            // Percentages come back as fractions in row-number order, so 25 becomes 0.25.
            return mPointsTable.AsEnumerable().OrderBy(r => r[COL_ROW_NUMBER]).Select(r => (double)r[COL_VALUE_PCT] / 100).ToArray();
        }

        public double[] GetQuantities()
        {
            // Ordered by row number rather than table position, so the array index matches the
            // period even after rows were appended or removed.
            return mPointsTable.AsEnumerable().OrderBy(r => r[COL_ROW_NUMBER]).Select(r => DataAccessManager.GetSafeDbDouble(r[COL_QTY])).ToArray();
        }


        void btnOk_Click(object sender, EventArgs e)
        {
            bool isValid = true;

            double[] quantities = GetQuantities();

            // Check for 100% coverage
            double total = quantities.Sum();
            // Uses the same rounding as the remaining label, so the dialog closes
            // exactly when that label reads 0. Any other total keeps the dialog open.
            if (GetRoundedQuantity(mCostItemQuantity - total) != 0)
            {
                Utility.MessageBoxShow(this, UIContent.PeriodQuantityDialogValidationTotal, UIContent.Attention);
                isValid = false;
            }
            if (!isValid)
                DialogResult = DialogResult.None;
        }

        void btnAdjustQuantities_Click(object sender, EventArgs e)
        {
            // Any edits and any changed point count are discarded; for example, take-off 90 with 3
            // default points gives 30, 30, 30.
            int rowCount = mDefaultNumberOfPoints;
            double[] adjustedQuantities = new double[mDefaultNumberOfPoints];
            for (int i = 0; i < rowCount; i++)
            {
                adjustedQuantities[i] = mCostItemQuantity / rowCount;
            }
            RefreshData(mJob, adjustedQuantities);
        }
        #endregion


        #region Set color for read-only columns
        void HandleRowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            GridViewEx view = (GridViewEx)sender;
            // Columns that cannot be edited get a fixed tint, with a separate shade when the cell
            // currently carries the selection highlight colour.
            if (e.Column.OptionsColumn.AllowEdit == false)
            {
                Color color = e.Appearance.BackColor;
                bool isSelected = color.ToArgb() == SystemColors.Highlight.ToArgb();
                e.Appearance.BackColor = isSelected ? Variation.ColorHR : Variation.ColorR;
            }
        }
        #endregion

        #region Move labels

        void HandleViewLayout(object sender, EventArgs e)
        {
            MoveLabels();
        }

        /// <summary>
        /// Labels are repositioned before every paint as well as on grid layout, so they follow
        /// column resizing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            MoveLabels();
            base.OnPaint(e);
        }

        void MoveLabels()
        {
            GridColumn c = gridPoints.PrimaryView.Columns[COL_QTY];
            if (c != null)
            {
                // The header bounds of the quantity column come from the view info and are
                // relative to the grid.
                GridColumnInfoArgs args = ((GridViewInfo)gridPoints.PrimaryView.GetViewInfo()).ColumnsInfo[c];
                Rectangle rect = args.Bounds;

                // Shifted by panel1.Left to convert the grid-relative x into the labels'
                // coordinates.
                int left = rect.Left + panel1.Left;

                lblQuantityRemainingValue.Left = lblQuantityTotalValue.Left = left + 1;
                // Inset one pixel on each side and clamped to at least 1, so a very narrow column
                // never gives a zero or negative width.
                lblQuantityRemainingValue.Width = lblQuantityTotalValue.Width = Math.Max(1, c.VisibleWidth - 2);
            }
        }
        #endregion
    }
}
