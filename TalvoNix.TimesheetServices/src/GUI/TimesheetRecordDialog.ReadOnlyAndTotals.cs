/*
 * Works out whether the timesheet dialog is read-only, from the status of the timesheets it holds,
 * and reacts to changes made to those timesheets elsewhere. It also sets up the resource and
 * expense register grids, fills the cost item totals table and routes column-width saving and
 * restoring. The shared flag mIsReadOnly is set only by SetReadOnly, and RefreshComments,
 * RefreshReadOnly and CloseGridEditors read it. HandleTimesheetsUpdated only decides what needs
 * refreshing; it posts RefreshTotals or RefreshReadOnly to the GUI thread, and RefreshReadOnly
 * then calls SetReadOnly and redraws. The column-width helpers all pass through the manager that
 * CurrentColumnWidthManager picks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices.GUI
{
	public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
	{
		#region Private methods

		/// <summary>
		/// The dialog turns read-only as soon as any timesheet held by the controller is not
		/// pending, and the loop stops at the first one found. If the controller holds no objects,
		/// the dialog stays editable.
		/// </summary>
		private void SetReadOnly()
		{
			// Reset this flag.
			mIsReadOnly = false;

			foreach (var @object in mRecordDialogController.GetBusinessObjects())
			{
				var timesheet = (Timesheet)@object;
				if (!timesheet.IsPending)
				{
					mIsReadOnly = true;
					break;
				}
			}

			gridEmployees.PrimaryView.ReadOnly = mIsReadOnly;
			gridEmployeeTimes.PrimaryView.ReadOnly = mIsReadOnly;

			gridExpenses.PrimaryView.ReadOnly = mIsReadOnly;
			gridExpenseDetails.PrimaryView.ReadOnly = mIsReadOnly;

			// When the dialog is editable, the two actual resource columns are left out of the
			// list, so they can still be edited on a new row. When it is read-only, every readable
			// detail column is read-only on insert.
			ArrayList columnNames = new ArrayList(TimesheetDetailFactory.GetFactory().ReadableColumnNames);
			if (!mIsReadOnly)
			{
				columnNames.Remove("ActualResourceUID");
				columnNames.Remove("ActualResource1UID");
			}

			// by default master record is not ReadOnly so we can added ReadOnlyWhenInsert columns
			gridEmployees.ReadOnlyWhenInsertColumns = (string[])columnNames.ToArray(typeof(string));

			// Cancel is offered only while the timesheets can still be edited.
			mRecordDialogController.IsCancelSupported = !mIsReadOnly;

			RefreshComments();
		}

		/// <summary>
		/// ReadOnly follows mIsReadOnly, but Enabled is always set to true, so the box is never
		/// left disabled, even when it is read-only.
		/// </summary>
		private void RefreshComments()
		{
			txtComments.ReadOnly = mIsReadOnly;

			txtComments.Enabled = true;
			txtComments.Refresh();
		}

		private void HandleControlsUpdated(object sender, EventArgs e)
		{
			RefreshComments();
		}

		/// <summary>
		/// Watches updates to business objects and reacts only to timesheets held by this dialog. A
		/// change to TimesheetStatusUID requests a read-only refresh, and a change to CurrencyUID
		/// requests a totals refresh. The loop ends early once both are requested: for example,
		/// with three updates where the first changes the status and the second the currency, the
		/// third is never examined. Failures are logged and not rethrown.
		/// </summary>
		private void HandleTimesheetsUpdated(BusinessObjectsUpdatedEventArgs arg)
		{
			try
			{
				bool updateReadOnly = false;
				bool updateTotals = false;

				ArrayList controllerObjects = mRecordDialogController.GetBusinessObjects();
				// BinarySearch below needs the list sorted with the same comparer it searches
				// with, or matches can be missed.
				controllerObjects.Sort(arg.Factory.mUidComparer);

				for (int i = 0; (!updateReadOnly || !updateTotals) && i < arg.UpdatedArgsList.Count; i++)
				{
					BusinessObjectUpdatedEventArgs uargs = (BusinessObjectUpdatedEventArgs)arg.UpdatedArgsList[i];
					if (controllerObjects.BinarySearch(uargs.UpdatedObject, arg.Factory.mUidComparer) > -1)
					{
						if (!updateReadOnly && uargs.Contains("TimesheetStatusUID"))
						{
							updateReadOnly = true;
						}

						if (!updateTotals && uargs.Contains("CurrencyUID"))
						{
							updateTotals = true;
						}
					}
				}

				if (updateTotals)
				{
					// The refreshes are posted with BeginInvoke rather than called directly, so
					// they run on the GUI thread. Totals are queued before read-only.
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshTotals));
				}

				if (updateReadOnly)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshReadOnly));
				}
			}
			catch (Exception e)
			{
				LogManager.Log(e);
			}
		}

		/// <summary>
		/// The view and details arguments are ignored. The local cache is rebuilt before RebuildAll
		/// so that the rebuild reads the refreshed objects.
		/// </summary>
		private void HandleWarehouseRefreshComplete(TimesheetView view, bool details)
		{
			RebuildLocalBusinessObjectCache();
			RebuildAll();
		}

		/// <summary>
		/// Closes the active editor in all five grids first, so pending cell edits are committed.
		/// The comment text is pushed to the controller only if the dialog is editable and the
		/// controller exists and is not disposing or disposed.
		/// </summary>
		internal void CloseGridEditors()
		{
			gridEmployees.PrimaryView.CloseEditor();
			gridEmployeeTimes.PrimaryView.CloseEditor();
			gridExpenses.PrimaryView.CloseEditor();
			gridExpenseDetails.PrimaryView.CloseEditor();
			gridCostItems.PrimaryView.CloseEditor();

			if (mIsReadOnly || mRecordDialogController == null
				|| mRecordDialogController.IsHDDisposing || mRecordDialogController.IsHDDisposed)
			{
				return;
			}

			// Grab Comments text if needed.
			if (txtComments.Modified)
			{
				mRecordDialogController.SetPropertyValue(txtComments, txtComments.Text, new CancelEventArgs());
			}
		}

		/// <summary>
		/// The IsAlive check matters because this runs later through BeginInvoke, and the dialog
		/// may have closed in the meantime.
		/// </summary>
		private void RefreshReadOnly()
		{
			if (!IsAlive)
			{
				return;
			}

			SetReadOnly();
			if (mIsReadOnly)
			{
				// If current column is ReadOnly ...
				UpdateColumnEditors(gridCostItems.PrimaryView.FocusedColumn, gridCostItems.PrimaryView.FocusedRowHandle);

				// Memo box editor can NOT be changed this on-the-fly due to its implementation.
				// Simply turn it off in this case. All previews created before will be
				// affected too. Because their editors are the same as RepositoryItemMemoEditor.
				if (mCommentEditor != null)
					mCommentEditor.ReadOnly = true;

				// Re-paint.
				gridCostItems.Invalidate();
			}

			// Runs whether or not the dialog became read-only, so the controls and action
			// availability match the new state either way.
			mRecordDialogController.UpdateControlGUI(null);
			ActionManager.UpdateActionAvailability();
		}

		/// <summary>
		/// Counts this form as open in TimesheetFactory, and shows the unit-of-measure bubble help
		/// only when the view mode is not Normal.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			TimesheetFactory.IncrementOpenFormsCount();

			if (AppConfiguration.Instance.UMViewMode != UnitOfMeasureViewMode.Normal)
				BubbleHelp.Show("TimesheetUnitOfMeasure", UIContent.TimesheetFormUnitOfMeasureIgnore, this);
		}

		/// <summary>
		/// On the first call (controller is null), creates a detail register filtered to
		/// mTimesheet, registers it under the dialog's undo controller and wires the grid events.
		/// On later calls, the existing controller is only re-pointed at the current mTimesheet.
		/// The caller must keep the returned controller so that setup is not repeated.
		/// </summary>
		private RegisterController LoadResourceGrid(RegisterController controller, GridControlEx grid, ActualResourceTypes actualResourceTypeID)
		{
			ArrayList timesheets = new ArrayList();
			timesheets.Add(mTimesheet);

			if (controller == null)
			{
				controller = new RegisterController(mJob, this, TimesheetDetailFactory.GetFactory(), grid, timesheets, false, "TimesheetUID", mTimesheet.UID);

				controller.SummaryItemCurrency += mSummaryItemCurrencyEventHandler;
				mRecordDialogController.UndoController.AddChildController(controller);

				grid.PrimaryView.OptionsCustomization.AllowGroup = false;
				grid.PrimaryView.OptionsView.ShowFooter = true;
				grid.PrimaryView.TopRowChanged += mTopCoordChangedHandler;
				grid.PrimaryView.FocusedRowChanged += mGridViewFocusedRowChangedHandler;
				grid.PrimaryView.ColumnPanelRowHeightChanged += mColumnPanelRowHeightChangedHandler;
				grid.AllowWordWrap = false;
				grid.CaptionsRefreshed += HandleCaptionsRefreshed;

				// Insure that actual resource columns show the correct lookup resources
				FilterResources(controller, actualResourceTypeID);

				// No phase assigned at all - remove the corresponding column then.
				if (GroupFactory.GetFactory().GetBusinessObjectsCount(mJob) == 0)
					grid.PrimaryView.Columns.Remove(grid.PrimaryView.Columns.ColumnByFieldName("GroupCode"));
			}
			else
			{
				controller.SetDefaultFilter("TimesheetUID", mTimesheet);
				controller.RecordBusinessObjects = timesheets;
			}

			return controller;
		}

		/// <summary>
		/// Same pattern as LoadResourceGrid, but for expenses. Every readable expense column is
		/// made read-only on insert, with no exclusions, and no resource filtering or group column
		/// removal takes place.
		/// </summary>
		private RegisterController LoadExpenseGrid(RegisterController controller, GridControlEx grid)
		{
			ArrayList timesheets = new ArrayList();
			timesheets.Add(mTimesheet);

			if (controller == null)
			{
				controller = new RegisterController(mJob, this, TimesheetExpenseFactory.GetFactory(), grid, timesheets, false, "TimesheetUID", mTimesheet.UID);

				controller.SummaryItemCurrency += mSummaryItemCurrencyEventHandler;
				mRecordDialogController.UndoController.AddChildController(controller);

				grid.PrimaryView.OptionsCustomization.AllowGroup = false;
				grid.PrimaryView.OptionsView.ShowFooter = true;
				grid.PrimaryView.TopRowChanged += mTopCoordChangedHandler;
				grid.PrimaryView.FocusedRowChanged += mGridViewFocusedRowChangedHandler;
				grid.PrimaryView.ColumnPanelRowHeightChanged += mColumnPanelRowHeightChangedHandler;
				grid.AllowWordWrap = false;
				grid.CaptionsRefreshed += HandleCaptionsRefreshed;

				ArrayList columnNames = new ArrayList(TimesheetExpenseFactory.GetFactory().ReadableColumnNames);

				// by default master record is not ReadOnly so we can added ReadOnlyWhenInsert columns
				grid.ReadOnlyWhenInsertColumns = (string[])columnNames.ToArray(typeof(string));
			}
			else
			{
				controller.SetDefaultFilter("TimesheetUID", mTimesheet);
				controller.RecordBusinessObjects = timesheets;
			}

			// Runs on both first and later calls, so the read-only columns are re-applied each
			// time the grid is loaded.
			grid.UpdateReadOnlyColumns(grid.PrimaryView);
			return controller;
		}

		/// <summary>
		/// Calls the controller again on every access rather than caching the list.
		/// </summary>
		private ArrayList Timesheets
		{
			get
			{
				return mRecordDialogController.GetBusinessObjects();
			}
		}

		/// <summary>
		/// Builds one text column and one empty row per entry in RowHeaders. The rows are then
		/// addressed by the Row* indexes. RefreshCostItemTotalsTable does nothing until this table
		/// exists.
		/// </summary>
		private void BuildCostItemTotalsTable()
		{
			mCostItemTotalsTable = new DataTable();
			mCostItemTotalsTable.Columns.Add("Totals");
			for (var i = 0; i < RowHeaders.Length; i++)
			{
				var newRow = mCostItemTotalsTable.NewRow();
				mCostItemTotalsTable.Rows.Add(newRow);
			}

			gridCostItemTotals.SetDataSource(mCostItemTotalsTable);
		}

		private void RefreshCostItemTotalsTable()
		{
			if (!IsAlive)
			{
				return;
			}

			// When called off the GUI thread, the method re-posts itself and returns, so the table
			// is only ever touched on the GUI thread.
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshCostItemTotalsTable));
				return;
			}

			if (mCostItemTotalsTable == null || mCostItemTotalsTable.Rows.Count == 0)
				return;

			var emptyText = Variation.VariationText;
			string accountNumber = null;
			string subAccountNumber = null;
			string subAccountDescription = null;
			string subAccountPlannedQuantityUM = null;
			ICurrency subCurrency = null;
			var subAccountPlannedQuantity = 0.0;
			var subAccountPeriodQuantity = 0.0;
			var subAccountPlannedToDateTotalCost = 0.0;
			var subAccountActualTotalCost = 0.0;
			var canShowPeriodQuantity = true;
			var canShowTotalCosts = true;
			bool hasAccountInfo = false;

			// Only progresses that are not empty and that have a cost grid column count toward the
			// totals; the column is keyed by the UID in "N" format. For each text field, the first
			// value is kept, and any later value that differs replaces it with the variation text.
			// For example, job codes A, A, B show the variation text.
			foreach (var cip in SortedCostItemProgresses)
			{
				if (cip.IsEmpty || gridCostItems.PrimaryView.Columns[cip.UID.ToString("N")] == null)
					continue;

				hasAccountInfo = true;
				if (accountNumber == null)
					accountNumber = cip.JobCode;
				else if (!accountNumber.Equals(cip.JobCode))
					accountNumber = emptyText;

				if (subAccountNumber == null)
					subAccountNumber = cip.PhaseCode;
				else if (!subAccountNumber.Equals(cip.PhaseCode))
					subAccountNumber = emptyText;

				if (subAccountDescription == null)
					subAccountDescription = cip.Description;
				else if (!subAccountDescription.Equals(cip.Description))
					subAccountDescription = emptyText;

				// If the units differ, both the planned and the period quantities show the
				// variation text, because sums across different units would mislead.
				if (subAccountPlannedQuantityUM == null)
					subAccountPlannedQuantityUM = cip.PlannedUM;
				else if (!subAccountPlannedQuantityUM.Equals(cip.PlannedUM))
				{
					subAccountPlannedQuantityUM = emptyText;
					canShowPeriodQuantity = false;
				}

				subAccountPlannedQuantity += cip.PlannedQuantity;
				subAccountPeriodQuantity += cip.PeriodQuantity;

				// Costs are comparable only if every currency has the same conversion rate and
				// symbol as the first one. A single mismatch hides both cost totals, although the
				// sums are still added up.
				var currency = cip.DisplayedCurrency;
				if (subCurrency == null)
					subCurrency = currency;
				else if (subCurrency.ConversionRate != currency.ConversionRate || CurrencyUtils.GetCurrencySymbol(subCurrency) != CurrencyUtils.GetCurrencySymbol(currency))
					canShowTotalCosts = false;

				if (mIsDisplayTotalCosts)
				{
					subAccountPlannedToDateTotalCost += cip.GetDisplayedTotalCostValue(cip.PlannedToDateTotalCost);
					subAccountActualTotalCost += cip.GetDisplayedTotalCostValue(cip.ActualTotalCost);
				}
			}

			// BeginUpdate and BeginLoadData bracket the writes, so the totals grid redraws once
			// after all eight rows are set.
			gridCostItemTotals.BeginUpdate();
			mCostItemTotalsTable.BeginLoadData();

			if (hasAccountInfo)
			{
				mCostItemTotalsTable.Rows[RowJobCode][0] = accountNumber;
				mCostItemTotalsTable.Rows[RowPhaseCode][0] = subAccountNumber;
				mCostItemTotalsTable.Rows[RowPhaseDescription][0] = subAccountDescription;
				mCostItemTotalsTable.Rows[RowPlannedQuantity][0] = canShowPeriodQuantity ? subAccountPlannedQuantity.ToString(mQuantityFormatString) : emptyText;
				// The unit can still be null if the contributing items have no planned unit, so
				// null is shown as blank.
				mCostItemTotalsTable.Rows[RowPlannedUM][0] = subAccountPlannedQuantityUM ?? string.Empty;
				mCostItemTotalsTable.Rows[RowPeriodQuantity][0] = canShowPeriodQuantity ? subAccountPeriodQuantity.ToString(mQuantityFormatString) : emptyText;
				if (mIsDisplayTotalCosts)
				{
					IFormatProvider fmtP;
					// The cost format comes from the cost summary precision and the first item's
					// currency, which matches all the others whenever the costs are shown.
					var fmt = DecimalPrecisionController.GetFormatString(DecimalPrecision.CostSummary, FieldFormat.Number, subCurrency, out fmtP);
					mCostItemTotalsTable.Rows[RowPlannedTotalCost][0] = canShowTotalCosts ? string.Format(fmtP, fmt, subAccountPlannedToDateTotalCost) : emptyText;
					mCostItemTotalsTable.Rows[RowPeriodTotalCost][0] = canShowTotalCosts ? string.Format(fmtP, fmt, subAccountActualTotalCost) : emptyText;
				}
				else
				{
					mCostItemTotalsTable.Rows[RowPlannedTotalCost][0] = string.Empty;
					mCostItemTotalsTable.Rows[RowPeriodTotalCost][0] = string.Empty;
				}
			}
			else
			{
				// When no cost item contributes, all eight totals rows are cleared.
				mCostItemTotalsTable.Rows[RowJobCode][0] =
				mCostItemTotalsTable.Rows[RowPhaseCode][0] =
				mCostItemTotalsTable.Rows[RowPhaseDescription][0] =
				mCostItemTotalsTable.Rows[RowPlannedQuantity][0] =
				mCostItemTotalsTable.Rows[RowPlannedUM][0] =
				mCostItemTotalsTable.Rows[RowPeriodQuantity][0] =
				mCostItemTotalsTable.Rows[RowPlannedTotalCost][0] =
				mCostItemTotalsTable.Rows[RowPeriodTotalCost][0] = string.Empty;
			}

			mCostItemTotalsTable.EndLoadData();
			gridCostItemTotals.EndUpdate();
		}

		/// <summary>
		/// The tracking-code column view and the tab view keep separate width managers. Widths
		/// saved in one mode are therefore restored only in that same mode.
		/// </summary>
		private GridColumnWidthManager CurrentColumnWidthManager
		{
			get
			{
				if (mUseTrackingCodeColumnView)
					return mColumnViewWidthManager;
				else
					return mTabViewWidthManager;
			}
		}

		/// <summary>
		/// Only the cost item, employee time and expense detail grids have their widths saved, and
		/// RestoreColumnWidths covers the same three.
		/// </summary>
		private void SaveCurrentColumnWidths()
		{
			SaveCurrentColumnWidths(gridCostItems);
			SaveCurrentColumnWidths(gridEmployeeTimes);
			SaveCurrentColumnWidths(gridExpenseDetails);
		}

		private void SaveCurrentColumnWidths(GridControlEx grid)
		{
			SaveCurrentColumnWidths(CurrentColumnWidthManager, grid);
		}

		/// <summary>
		/// The overloads that take a manager write to it directly; the shorter ones default to the
		/// current mode's manager.
		/// </summary>
		private void SaveCurrentColumnWidths(GridColumnWidthManager columnWidthManager, GridControlEx grid)
		{
			columnWidthManager.SaveCurrentColumnWidths(grid);
		}

		private void SaveColumnWidth(string gridName, int visibleIndex, string columnPrefix, int columnWidth)
		{
			SaveColumnWidth(CurrentColumnWidthManager, gridName, visibleIndex, columnPrefix, columnWidth);
		}

		private void SaveColumnWidth(GridColumnWidthManager columnWidthManager, string gridName, int visibleIndex, string columnPrefix, int columnWidth)
		{
			columnWidthManager.SaveColumnWidth(gridName, visibleIndex, columnPrefix, columnWidth);
		}

		private int GetSavedColumnWidth(GridColumn column, int visibleIndex, int defaultWidth)
		{
			return GetSavedColumnWidth(CurrentColumnWidthManager, column, visibleIndex, defaultWidth);
		}

		private int GetSavedColumnWidth(GridColumnWidthManager columnWidthManager, GridColumn column, int visibleIndex, int defaultWidth)
		{
			return columnWidthManager.GetSavedColumnWidth(column, visibleIndex, defaultWidth);
		}

		private void RestoreColumnWidths()
		{
			CurrentColumnWidthManager.RestoreColumnWidths(gridCostItems);
			CurrentColumnWidthManager.RestoreColumnWidths(gridEmployeeTimes);
			CurrentColumnWidthManager.RestoreColumnWidths(gridExpenseDetails);
		}

		#endregion
	}
}
