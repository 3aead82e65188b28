/*
 * Builds the cost-items grid as a transposed table and keeps the tracking-item tabs and detail
 * grids in step with it. Each cost item progress becomes one string column, named by its UID in
 * "N" format, followed by a new-item column. Nine fixed rows hold job code, phase code,
 * description, quantities, costs and comment. The first build creates the table, editors and event
 * subscriptions; a rebuild saves scroll, focus and column widths, clears and refills the columns,
 * then puts them back. Choosing a tab hides every column in the cost, employee-time and expense
 * grids except those whose field names end with that item's UID text. Focus restoration is posted
 * to the GUI thread so it runs after the build ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraTab;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using RepositoryItemTextEdit = DevExpress.XtraEditors.Repository.RepositoryItemTextEdit;
using System.Data.Common;
using DevExpress.XtraGrid;

namespace TalvoNix.TimesheetServices.GUI
{
	public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
	{
        /// <summary>
        /// Takes one of two paths depending on whether mCostItemsTable exists yet. The first build
        /// creates the table, rows, lookup editors and view handlers. A rebuild reuses all of these
        /// and only swaps columns and data, carrying scroll and focus across.
        /// </summary>
        private void BuildCostItemsGrid()
        {
            // Paired with DecrementGridBuildCount near the end of the method, so the counter is
            // raised for the whole build.
            IncrementGridBuildCount();
            #region CREATE COLUMNS IN THE TABLE
            // Int32.MinValue is the "no pending row" sentinel, so focus is grabbed only in tab
            // view when a caller has set a row to restore.
            bool grabFocus = !this.mUseTrackingCodeColumnView && this.mNewItemFocusedRowHandle != Int32.MinValue;

            bool rebuilding = false;

            // value used to reinitialize the focused row in the grid
            int focusedRowHandleToRestore = this.mNewItemFocusedRowHandle;

            int leftCoord = -1;
            int topCoord = -1;
            string focusedColumn = this.mNewItemColumnName;

            // A Guid parsed from the pending column name picks the tab to reselect. If parsing
            // fails, the exception is swallowed and Guid.Empty is kept, so BuildTrackingItemTabs
            // keeps the current tab instead.
            Guid itemUidToRestore = Guid.Empty;
            try
            {
                // parse the guid value stored in the field
                if (!string.IsNullOrEmpty(this.mNewItemColumnName))
                {
                    // Cost-item columns are named by their progress UID in "N" format, so a
                    // pending column name that refers to an item column parses back into that
                    // item's UID.
                    itemUidToRestore = new Guid(this.mNewItemColumnName);
                }
            }
            catch { }

            // A null table marks the first build, which is the only time the totals table is
            // built.
            if (this.mCostItemsTable == null)
            {
                this.mCostItemsTable = new DataTable();
                this.BuildCostItemTotalsTable();
            }
            else
            {
                rebuilding = true;

                // With no pending row handle, a rebuild keeps the row the user currently has
                // focused.
                if (focusedRowHandleToRestore == int.MinValue)
                {
                    focusedRowHandleToRestore = this.gridCostItems.PrimaryView.FocusedRowHandle;
                }

                if (focusedColumn == null && this.gridCostItems.PrimaryView.FocusedColumn != null)
                {
                    focusedColumn = this.gridCostItems.PrimaryView.FocusedColumn.FieldName;
                }

                // Horizontal and vertical scroll positions are taken before the columns are
                // cleared. LeftCoord is put back after repopulating, and TopRowIndex once the tabs
                // are rebuilt.
                leftCoord = ((GridView)this.gridCostItems.PrimaryView).LeftCoord;
                topCoord = ((GridView)this.gridCostItems.PrimaryView).TopRowIndex;

                // Widths are saved here so GetSavedColumnWidth can give each repopulated column
                // its previous width.
                SaveCurrentColumnWidths(this.gridCostItems);

                // The table handlers are detached so that clearing and refilling cells does not
                // raise ColumnChanged or RowChanged. They are attached again after the fill.
                this.mCostItemsTable.ColumnChanged -= this.mCostItemsColumnChangedHandler;
                this.mCostItemsTable.RowChanged -= this.mCostItemsRowChangedHandler;

                // Matched by the EndUpdate in the rebuild branch below.
                this.gridCostItems.BeginUpdate();

                // Only the columns are cleared. The nine rows created on the first build survive,
                // so the refill writes into existing rows.
                this.mCostItemsTable.Columns.Clear();
            }

            // Every progress gets a column, including empty ones, whose cells are simply left
            // unset below.
            foreach (CostItemProgress progress in this.SortedCostItemProgresses)
            {
                this.mCostItemsTable.Columns.Add(progress.UID.ToString("N"), typeof(String));
            }
            // The new-item column is added last, after all item columns.
            this.mCostItemsTable.Columns.Add(NewItemColumnName, typeof(String));

            // The nine rows are added once. Each Row* constant indexes into them, so every one
            // must be below nine.
            if (!rebuilding)
            {
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
                this.mCostItemsTable.Rows.Add(this.mCostItemsTable.NewRow());
            }

            foreach (CostItemProgress progress in this.SortedCostItemProgresses)
            {
                // Empty progresses are skipped here, leaving their column's cells null.
                if (!progress.IsEmpty)
                {
                    string columnName = progress.UID.ToString("N");

                    this.mCostItemsTable.Rows[RowJobCode][columnName] = progress.JobCode;
                    this.mCostItemsTable.Rows[RowPhaseCode][columnName] = progress.PhaseCode;
                    this.mCostItemsTable.Rows[RowPhaseDescription][columnName] = progress.Description;
                    // Cells are strings, so quantities are formatted here with
                    // mQuantityFormatString rather than by the grid.
                    this.mCostItemsTable.Rows[RowPlannedQuantity][columnName] = progress.PlannedQuantity.ToString(this.mQuantityFormatString);
                    // A null PlannedUM leaves the unit-of-measure cell empty.
                    if (progress.PlannedUM != null)
                    {
                        this.mCostItemsTable.Rows[RowPlannedUM][columnName] = progress.PlannedUM.ToString();
                    }
                    this.mCostItemsTable.Rows[RowPeriodQuantity][columnName] = progress.PeriodQuantity.ToString(this.mQuantityFormatString);

                    ICurrency displayedCurrency = progress.DisplayedCurrency;
                    // The total-cost mode uses DecimalPrecision.Two, and the unit-cost mode
                    // uses DecimalPrecision.CostSummary. Both format through the item's own displayed
                    // currency.
                    if (this.mIsDisplayTotalCosts)
                    {
                        IFormatProvider formatProvider;
                        string formatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Two, FieldFormat.Currency, displayedCurrency, out formatProvider);

                        // In both modes the values go into the RowPlannedTotalCost and
                        // RowPeriodTotalCost rows. In unit-cost mode those same rows hold planned
                        // and actual unit costs.
                        this.mCostItemsTable.Rows[RowPlannedTotalCost][columnName] = String.Format(formatProvider, formatString,
                            CurrencyValue.GetDisplayValue(progress.PlannedToDateTotalCost, displayedCurrency));
                        this.mCostItemsTable.Rows[RowPeriodTotalCost][columnName] = String.Format(formatProvider, formatString,
                            CurrencyValue.GetDisplayValue(progress.ActualTotalCost, displayedCurrency));
                    }
                    else
                    {
                        IFormatProvider formatProvider;
						string formatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.CostSummary, FieldFormat.Currency, displayedCurrency, out formatProvider);

						this.mCostItemsTable.Rows[RowPlannedTotalCost][columnName] = String.Format(formatProvider, formatString,
                            CurrencyValue.GetDisplayValue(progress.PlannedUnitCost, displayedCurrency));
                        this.mCostItemsTable.Rows[RowPeriodTotalCost][columnName] = String.Format(formatProvider, formatString,
                            CurrencyValue.GetDisplayValue(progress.ActualUnitCost, displayedCurrency));
                    }
                    
                    this.mCostItemsTable.Rows[RowComment][columnName] = progress.Comment;
                }
            }

            // Only the job code is prefilled in the new-item column; its other rows stay blank.
            this.mCostItemsTable.Rows[RowJobCode][NewItemColumnName] = this.mNewItemJobCode;
            #endregion

            #region INITIALIZE COLUMNS IN VIEW ON FIRST BUILD
            // On a rebuild the repository editors and view handlers from the first build are still
            // attached. Only the data source is reset and the columns repopulated.
            if (rebuilding)
            {
                this.gridCostItems.SetDataSource(this.mCostItemsTable);
                this.gridCostItems.PrimaryView.PopulateColumns();

                foreach (GridColumn column in this.gridCostItems.PrimaryView.Columns)
                {
                    // A column with no saved width gets 150.
                    column.Width = this.GetSavedColumnWidth(column, column.VisibleIndex, 150);
                }

                ((GridView)this.gridCostItems.PrimaryView).LeftCoord = leftCoord;
                // If the focused column no longer exists, for example because its item was
                // removed, ColumnByFieldName returns null and the focus is left as it is.
                if (focusedColumn != null)
                {
                    GridColumn gridColumn = this.gridCostItems.PrimaryView.Columns.ColumnByFieldName(focusedColumn);
                    if (gridColumn != null)
                    {
                        this.gridCostItems.PrimaryView.FocusedColumn = gridColumn;
                        ((GridView)this.gridCostItems.PrimaryView).MakeColumnVisible(gridColumn);
                    }
                }

                if (focusedRowHandleToRestore != Int32.MinValue)
                {
                    this.gridCostItems.SelectRow((GridView)this.gridCostItems.PrimaryView, focusedRowHandleToRestore);
                }
                // Closes the BeginUpdate opened before the columns were cleared.
                this.gridCostItems.EndUpdate();

                // The pending new-item state is consumed here on a rebuild. On a first build it
                // stays set for RestoreCostItemGridFocus, which is posted below and reads it.
                this.mNewItemColumnName = null;
                this.mNewItemFocusedRowHandle = Int32.MinValue;
            }
            else
            {
                // The view handlers below are attached only in this branch, because attaching them
                // again on a rebuild would subscribe them twice.
                this.gridCostItems.BeginUpdate();

                this.gridCostItems.SetDataSource(this.mCostItemsTable);
                this.gridCostItems.PrimaryView.PopulateColumns();

                foreach (GridColumn column in this.gridCostItems.PrimaryView.Columns)
                {
                    column.Width = this.GetSavedColumnWidth(column, column.VisibleIndex, 150);
                }

                ((GridView)this.gridCostItems.PrimaryView).LeftCoordChanged += this.mLeftCoordChangedHandler;

                // Job codes come from a view sorted by Code, and Code serves as both the display
                // value and the stored value.
                this.mJobCodeView = new BusinessObjectView(this.mJob, PublishedJobFactory.GetFactory(), true);
                this.mJobCodeView.Sort = "Code";
                this.mJobCodeView.ResetItems();

                this.mJobCodeEditor = new RepositoryItemLookUpEdit();
                this.mJobCodeEditor.Name = "JobCodeEditor";
                this.mJobCodeEditor.AllowFocused = false;
                this.mJobCodeEditor.AutoHeight = false;
                this.mJobCodeEditor.BorderStyle = BorderStyles.NoBorder;
                // A combo drop-down button is added only when the editor has no buttons yet.
                if (this.mJobCodeEditor.Buttons.Count == 0)
                {
                    this.mJobCodeEditor.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo));
                }
                this.mJobCodeEditor.ImmediatePopup = true;
                this.mJobCodeEditor.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup;
                this.mJobCodeEditor.DataSource = this.mJobCodeView;
                this.mJobCodeEditor.DisplayMember = "Code";
                this.mJobCodeEditor.ValueMember = "Code";
                this.mJobCodeEditor.NullText = "";
                this.mJobCodeEditor.Columns.Clear();
                this.mJobCodeEditor.Columns.AddRange(BusinessObjectLookUpController.CreateLookupColumns(PublishedJobFactory.GetFactory(), this.DecimalPrecisionController).ToArray());
                this.gridCostItems.RepositoryItems.Add(this.mJobCodeEditor);

                // The phase-code lookup is sorted by HiddenSort and stores PhaseCode as its value.
                // The editor is read-only with no buttons, and its CloseUp handler receives popup
                // closes.
                this.mPhaseCodeView = new BusinessObjectView(this.mJob, PublishedCostItemFactory.GetFactory(), true, "PublishedJobCode", Guid.NewGuid().ToString("N"));
                this.mPhaseCodeView.Sort = "HiddenSort";
                this.mPhaseCodeView.ResetItems();

                this.mPhaseCodeEditor = new RepositoryItemLookUpEdit();
                this.mPhaseCodeEditor.Name = "PhaseCodeEditor";
                this.mPhaseCodeEditor.AllowFocused = false;
                this.mPhaseCodeEditor.AutoHeight = false;
                this.mPhaseCodeEditor.BorderStyle = BorderStyles.NoBorder;
                this.mPhaseCodeEditor.Buttons.Clear();
                this.mPhaseCodeEditor.ImmediatePopup = true;
                this.mPhaseCodeEditor.DataSource = this.mPhaseCodeView;
                this.mPhaseCodeEditor.DisplayMember = "PhaseCode";
                this.mPhaseCodeEditor.ValueMember = "PhaseCode";
                this.mPhaseCodeEditor.NullText = "";
                this.mPhaseCodeEditor.PopupWidth = 600;
                this.mPhaseCodeEditor.ReadOnly = true;
                this.mPhaseCodeEditor.CloseUp += this.mPhaseCodeEditorCloseUpHandler;
                this.gridCostItems.RepositoryItems.Add(this.mPhaseCodeEditor);

                // Quantity and description cells are read-only. The comment editor is editable
                // unless the whole dialog is read-only.
                this.mQuantityEditor = new RepositoryItemTextEdit();
                this.mQuantityEditor.Name = "QuantityEditor";
                this.mQuantityEditor.BorderStyle = BorderStyles.NoBorder;
                this.mQuantityEditor.ReadOnly = true;
                this.gridCostItems.RepositoryItems.Add(this.mQuantityEditor);

                this.mPhaseDescriptionEditor = new RepositoryItemTextEdit();
                this.mPhaseDescriptionEditor.Name = "PhaseDescriptionEditor";
                this.mPhaseDescriptionEditor.BorderStyle = BorderStyles.NoBorder;
                this.mPhaseDescriptionEditor.ReadOnly = true;
                this.gridCostItems.RepositoryItems.Add(this.mPhaseDescriptionEditor);

                this.mCommentEditor = new RepositoryItemMemoExEdit();
                // Passes the name as it stands.
                this.mCommentEditor.Name = "PhaseDescriptionEditor";
                this.mCommentEditor.BorderStyle = BorderStyles.NoBorder;
                this.mCommentEditor.ReadOnly = this.mIsReadOnly;
                this.mCommentEditor.ScrollBars = ScrollBars.Vertical;
                // The Notes image goes into an ImageList assigned to the memo editor's Images.
                Image commentImage = ImageUtility.GetImage("Notes.svg", true);
                ImageList notes = new ImageList();
                notes.Images.Add(commentImage);
                this.mCommentEditor.Images = notes;
                this.gridCostItems.RepositoryItems.Add(this.mCommentEditor);

                this.gridCostItems.PrimaryView.ShowingEditor += this.mShowingEditorHandler;
                this.gridCostItems.PrimaryView.ShownEditor += this.mShownEditorHandler;
                this.gridCostItems.PrimaryView.HiddenEditor += this.mHiddenEditorHandler;
                ((GridView)this.gridCostItems.PrimaryView).CustomRowCellEdit += new CustomRowCellEditEventHandler(PrimaryView_CustomRowCellEdit);
                this.gridCostItems.PrimaryView.FocusedColumnChanged += this.mGridViewFocusedColumnChangedHandler;
                this.gridCostItems.PrimaryView.FocusedRowChanged += this.mGridViewFocusedRowChangedHandler;
                ((GridView)this.gridCostItems.PrimaryView).CustomDrawCell += this.mCustomDrawCellHandler;
                ((GridView)this.gridCostItems.PrimaryView).TopRowChanged += this.mTopCoordChangedHandler;
                this.gridCostItems.EndUpdate();
            }
            #endregion

            // Attached only after the data is written, so only later cell changes reach these
            // handlers, on both the first build and a rebuild.
            this.mCostItemsTable.ColumnChanged += this.mCostItemsColumnChangedHandler;
            this.mCostItemsTable.RowChanged += this.mCostItemsRowChangedHandler;

            // Totals are refreshed from the refilled cost-item data.
            this.RefreshCostItemTotalsTable();

            // Tabs are rebuilt after the columns exist, because selecting a tab filters columns by
            // UID suffix.
            this.BuildTrackingItemTabs(itemUidToRestore);

            if (rebuilding)
            {
                ((GridView)this.gridCostItems.PrimaryView).TopRowIndex = topCoord;
            }
            else
            {
                // position the view on the first column
                if (this.gridCostItems.PrimaryView.Columns.Count > 0)
                {
                    // Editors are set up for the first column's job code, phase code and period
                    // quantity rows before focus is restored.
                    this.UpdateColumnEditors(this.gridCostItems.PrimaryView.Columns[0], RowJobCode);
                    this.UpdateColumnEditors(this.gridCostItems.PrimaryView.Columns[0], RowPhaseCode);
                    this.UpdateColumnEditors(this.gridCostItems.PrimaryView.Columns[0], RowPeriodQuantity);

                    // Posted so it runs after this build returns. It reads the pending new-item
                    // state, which the first build leaves set.
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(RestoreCostItemGridFocus));
                }

                ((GridView)this.gridCostItemTotals.PrimaryView).TopRowChanged += this.mTopCoordChangedHandler;
                ((GridView)this.gridCostItemTotals.PrimaryView).CustomDrawCell += this.mCustomDrawCellHandler;
            }

            // Ends the build counted at the top of the method.
            this.DecrementGridBuildCount();

            if (grabFocus)
            {
                // Posted rather than called directly, so the grid is selected after the current
                // message is processed.
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(FocusCostItemGrid));
            }
        }

        /// <summary>
        /// The posted call runs later, so the dialog is checked to still be alive and to have a
        /// handle before its grid is selected.
        /// </summary>
        private void FocusCostItemGrid()
        {
            if (this.IsAlive && this.IsHandleCreated)
            {
                this.gridCostItems.Select();
            }
        }

        private void BuildTrackingItemTabs()
        {
            // Guid.Empty means "keep whichever tab is selected now".
            this.BuildTrackingItemTabs(Guid.Empty);
        }

        /// <summary>
        /// An empty UID is replaced by the selected tab's UID, and useEmptyItem is then set.
        /// Example: item X's tab is selected and X has since been removed. No page matches, so the
        /// new-item tab is chosen. If the caller passed a UID that matches no page, the first tab
        /// is chosen instead. A selected new-item tab has Tag Guid.Empty, so it stays selected.
        /// </summary>
        private void BuildTrackingItemTabs(Guid selectedProgressUid)
        {
            bool useEmptyItem = false;

            if (Guid.Empty.Equals(selectedProgressUid) &&
                this.tabControlItems.SelectedTabPage != null &&
                this.tabControlItems.SelectedTabPage.Tag is Guid)
            {
                selectedProgressUid = (Guid)this.tabControlItems.SelectedTabPage.Tag;
                useEmptyItem = true;
            }

            // Detached so that clearing and re-adding pages does not filter the grids repeatedly.
            // It is reattached before the final selection.
            this.tabControlItems.Selected -= this.HandleTrackingItemTabSelected;
            this.tabControlItems.TabPages.Clear();

            // The tab control stays hidden in column view or when CanShowGrids is false. In that
            // case nothing is selected.
            this.tabControlItems.Visible = false;
            TabPageEx tabPageToSelect = null;

            if (!this.mUseTrackingCodeColumnView && this.CanShowGrids)
            {
                this.tabControlItems.Visible = true;

                foreach (CostItemProgress progress in this.SortedCostItemProgresses)
                {
                    // Empty progresses get no tab, matching the cost grid, where their cells are
                    // left blank.
                    if (progress.IsEmpty)
                        continue;

                    TabPageEx tabPage = this.CreateTrackingItemPage(progress);
                    if ((selectedProgressUid).Equals(progress.UID))
                    {
                        tabPageToSelect = tabPage;
                    }

                    this.tabControlItems.TabPages.Add(tabPage);
                }

                // The designer's new-item page is reused on every rebuild, tagged Guid.Empty and
                // always placed last.
                this.tabPageNewItem.Tag = Guid.Empty;
                this.tabControlItems.TabPages.Add(this.tabPageNewItem);

                // Selection is cleared here and set only after Selected is reattached, so the
                // final choice is made with the handler in place.
                this.tabControlItems.SelectedTabPage = null;

                if (tabPageToSelect == null)
                {
                    // TabPages[0] always exists at this point, because the new-item page was just
                    // added.
                    tabPageToSelect = useEmptyItem ? this.tabPageNewItem : (TabPageEx)this.tabControlItems.TabPages[0];
                }
            }

            this.tabControlItems.Selected += this.HandleTrackingItemTabSelected;

            if (tabPageToSelect != null)
            {
                this.tabControlItems.SelectedTabPage = tabPageToSelect;
            }
        }
        /// <summary>
        /// The page's Tag holds the progress UID as a boxed Guid. The lookup, update and remove
        /// methods all match pages by comparing against it.
        /// </summary>
        private TabPageEx CreateTrackingItemPage(CostItemProgress progress)
        {
            TabPageEx tabPage = new TabPageEx();
            tabPage.Name = "tabPage" + progress.UID.ToString("N");
            tabPage.Tag = progress.UID;
            this.SetTrackingItemTabCaption(tabPage, progress);
            tabPage.Margin = new System.Windows.Forms.Padding(0);

            return tabPage;
        }

        private void HandleTrackingItemTabSelected(object sender, TabPageEventArgs e)
        {
            if (!this.mUseTrackingCodeColumnView)
            {
                // A null event argument comes from direct calls such as RemoveTrackingItemTab; the
                // currently selected page is used instead.
                TabPageEx tabPage = (TabPageEx)(e == null ? this.tabControlItems.SelectedTabPage : e.Page);
                this.mCurrentItemUid = tabPage == null ? Guid.Empty : (Guid)tabPage.Tag;
                this.FilterGridsToCurrentItem(this.mCurrentItemUid);
            }
        }

        /// <summary>
        /// Hides every column in the three grids, then shows only those whose field name ends with
        /// the item's UID text. These are numbered consecutively in their existing order. Example:
        /// columns A_x, B_y, C_x with suffix x become visible as A_x at index 0 and C_x at index 1.
        /// </summary>
        private void FilterGridsToCurrentItem(Guid itemUid)
        {
            string columnSuffix = itemUid.ToString("N");

            GridControlEx[] grids = new GridControlEx[] { this.gridCostItems, this.gridEmployeeTimes,  this.gridExpenseDetails };
            foreach (GridControlEx grid in grids)
            {
                grid.BeginUpdate();

                foreach (GridColumn column in grid.PrimaryView.Columns)
                {
                    column.Visible = false;
                }

                int i = 0;
                foreach (GridColumn column in grid.PrimaryView.Columns)
                {
                    if (column.FieldName.EndsWith(columnSuffix))
                    {
                        column.VisibleIndex = i++;
                    }
                }

                grid.EndUpdate();
            }
        }

        /// <summary>
        /// Refreshes the caption of every page whose Tag equals the UID. Object.Equals compares the
        /// boxed Guid values, not references.
        /// </summary>
        private void UpdateTrackingItemTab(CostItemProgress progress)
        {
            if (!this.mUseTrackingCodeColumnView)
            {
                foreach (TabPageEx tabPage in this.tabControlItems.TabPages)
                {
                    if (Object.Equals(tabPage.Tag, progress.UID))
                    {
                        this.SetTrackingItemTabCaption(tabPage, progress);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the first matching page and then reruns the selection handler, so the grids
        /// are refiltered to whichever page is now selected.
        /// </summary>
        private void RemoveTrackingItemTab(CostItemProgress progress)
        {
            if (!this.mUseTrackingCodeColumnView)
            {
                for (int i = 0; i < this.tabControlItems.TabPages.Count; i++)
                {
                    if (Object.Equals(this.tabControlItems.TabPages[i].Tag, progress.UID))
                    {
                        this.tabControlItems.TabPages.RemoveAt(i);
                        this.HandleTrackingItemTabSelected(null, null);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null in column view or when no page carries that UID.
        /// </summary>
        private TabPageEx GetTrackingItemTab(Guid progressUid)
        {
            if (!this.mUseTrackingCodeColumnView)
            {
                foreach (TabPageEx tabPage in this.tabControlItems.TabPages)
                {
                    if (Object.Equals(tabPage.Tag, progressUid))
                    {
                        return tabPage;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The full "phase : description" text becomes the tooltip, and the caption is cut to 30
        /// characters. Example: "0100" and "Concrete footings and walls" give 34 characters, so the
        /// caption is " 0100 : Concrete footings and w... ". Shorter text is padded with one space
        /// on each side.
        /// </summary>
        private void SetTrackingItemTabCaption(TabPageEx tabPage, CostItemProgress progress)
        {
            string tabCaption = string.Format("{0} : {1}", progress.PhaseCode, progress.Description);
            tabPage.Tooltip = tabCaption;

            if (tabCaption.Length > 30)
            {
                tabCaption = string.Format(" {0}... ", tabCaption.Substring(0, 30));
            }
            else
            {
                tabCaption = string.Format(" {0} ", tabCaption);
            }
            tabPage.Text = tabCaption;
        }

		// some ugliness for focus and active editor stuff
        private void RestoreCostItemGridFocus()
        {
            // Runs after a first build. If a new-item column is pending, it focuses that column,
            // uses the pending row handle and clears the pending state. Otherwise the current row
            // is kept.
            if (this.IsAlive)
            {
                int focusedRowHandle = this.gridCostItems.PrimaryView.FocusedRowHandle;

                if (this.mNewItemColumnName != null)
                {
                    // restore the active column
                    GridColumn column = this.gridCostItems.PrimaryView.Columns.ColumnByFieldName(this.mNewItemColumnName);
                    if (column != null)
                    {
                        this.gridCostItems.PrimaryView.FocusedColumn = column;
                    }

                    // restore the active row
                    focusedRowHandle = this.mNewItemFocusedRowHandle;

                    this.mNewItemColumnName = null;
                    this.mNewItemFocusedRowHandle = Int32.MinValue;
                }

                // UGLY - reinitialize the focused row
                this.gridCostItems.PrimaryView.FocusedRowHandle = Int32.MinValue;
                // Passing through Int32.MinValue makes this assignment a real change of the
                // focused row, even when the handle is the same as before.
                this.gridCostItems.PrimaryView.FocusedRowHandle = focusedRowHandle;
            }
        }

		private void BuildEmployeeTimeGrid()
		{
            // Calls the overload with forceUpdate set to true.
            this.BuildEmployeeTimeGrid(true);
		}

		private void BuildExpenseDetailsGrid()
		{
            // Calls the overload with forceUpdate set to true.
            this.BuildExpenseDetailsGrid(true);
		}

        /// <summary>
        /// Standard-time hours are always included. Overtime, double-time and billable columns are
        /// added only when their flags are set, and hour columns use the "{0:n}" format.
        /// BuildDetailGrid returns the table that replaces mEmployeeTimesTable.
        /// </summary>
        private void BuildEmployeeTimeGrid(bool forceUpdate)
        {
            if (this.IsAlive)
            {
                #region CREATE COLUMNS IN THE TABLE
                List<GridColumnInfo> infoList = new List<GridColumnInfo>();
                infoList.Add(new GridColumnInfo(StandardTimeColumnPrefix, UIContent.TimesheetRecordColumnSTHours, typeof(double), "{0:n}"));
                if (this.mShowOvertimeColumn)
                {
                    infoList.Add(new GridColumnInfo(OvertimeColumnPrefix, UIContent.TimesheetRecordColumnOTHours, typeof(double), "{0:n}"));
                }
                if (this.mShowDoubleTimeColumn)
                {
                    infoList.Add(new GridColumnInfo(DoubleTimeColumnPrefix, UIContent.TimesheetRecordColumnDTHours, typeof(double), "{0:n}"));
                }
                if (this.mShowBillableColumn)
                {
                    infoList.Add(new GridColumnInfo(BillableColumnPrefix, UIContent.TimesheetRecordColumnIsBillable, typeof(bool)));
                }
                #endregion

                // The builder receives the same three flags as the column list, so both describe
                // the same columns. The using block disposes it once the grid is built.
                using (DetailGridBuilder builder = new EmployeeTimeDetailGridBuilder(this, this.mShowOvertimeColumn, this.mShowDoubleTimeColumn, this.mShowBillableColumn))
                {
                    this.mEmployeeTimesTable = this.BuildDetailGrid(builder, this.gridEmployeeTimes, this.gridEmployees
                        , this.mEmployeeTimesTable, this.mEmployeesByTimeRow, "TimesheetDetailUID", infoList.ToArray(), forceUpdate);
                }
            }
        }

        /// <summary>
        /// Expense grids always get quantity, unit cost, total expense and billable columns. Unlike
        /// the employee-time grid, billable here does not depend on a flag. The returned table
        /// replaces mExpenseDetailsTable.
        /// </summary>
        private void BuildExpenseDetailsGrid(bool forceUpdate)
        {
            if (this.IsAlive)
            {
                using (DetailGridBuilder builder = new ExpenseDetailGridBuilder(this))
                {
                    this.mExpenseDetailsTable = this.BuildDetailGrid(builder, this.gridExpenseDetails, this.gridExpenses
                        , this.mExpenseDetailsTable, this.mExpensesByDetailRow, "TimesheetExpenseUID",
                        new GridColumnInfo[] {
						 	new GridColumnInfo(QuantityColumnPrefix, UIContent.TimesheetRecordColumnQuantity, typeof(double), DecimalPrecision.Quantity, FieldFormat.Number),
                            new GridColumnInfo(UnitCostColumnPrefix, UIContent.TimesheetRecordColumnUnitCost, typeof(double), DecimalPrecision.CostSummary, FieldFormat.Currency)
							, new GridColumnInfo(TotalExpenseColumnPrefix, UIContent.TimesheetRecordColumnTotalExpense, typeof(double), DecimalPrecision.Two, FieldFormat.Currency, "{0:C}", true, false)
							, new GridColumnInfo(BillableColumnPrefix, UIContent.TimesheetRecordColumnIsBillable, typeof(bool))
						}, forceUpdate);
                }
            }
        }
	}
}
