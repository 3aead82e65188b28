/*
 * Handles the timesheet record dialog's buttons, keeps its grids aligned and filters the resources
 * offered for selection. The scroll handlers copy the top row or horizontal offset of the view
 * that moved to the views grouped with it. The column-width methods size the employee-time and
 * expense-detail columns from each cost item column, building their names by adding a prefix to
 * the cost item field name. Guard flags stop all three handlers from re-entering. Each Clear
 * button first pushes a request onto the controller's undo stack that carries the current state,
 * then hands the change to RequestWork, naming a worker such as SetHours, SetPeriodQuantity or
 * DeleteBusinessObjects by string. Adding cost items instead pushes the Delete requests that
 * CreateCostItemProgresses returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

using TalvoNix.UserInterface;
using TalvoNix.NetworkServices.Common;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.TimesheetServices.GUI
{
	public partial class TimesheetRecordDialog : TalvoNix.UserInterface.TimesheetRecordForm, TalvoNix.JobServices.IRecordDialog, TalvoNix.JobServices.INavigableRecord
	{
        /// <summary>
        /// Filter resources by type
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="actualResourceType"></param>
        private void FilterResources(RegisterController controller, ActualResourceTypes actualResourceType )
        {
            // A null or empty type array leaves the lookup's existing RowFilter untouched, so
            // nothing is filtered.
            int[] resourceTypes = ActualResourceFactory.GetFactory().GetSupportedResourceTypes();
            if (resourceTypes != null && resourceTypes.Length > 0)
            {
                // Finds the lookup controller bound to the ResourceUID column of the grid's
                // primary view; if there is none, no filter is applied.
                BusinessObjectLookUpController boluc = controller.GetBoluc((GridView)controller.GridControl.PrimaryView, TimesheetDetailFactory.GetFactory(), "ResourceUID");
                if (boluc != null)
                {
                    Filter filter = new Filter();
                    // The first condition has no boolean operator and each later one is joined
                    // with OR, so types {1, 4, 7} give ResourceType = 1 OR ResourceType = 4 OR
                    // ResourceType = 7.
                    filter.AddCondition("ResourceType", Condition.OperatorType.EQUAL, resourceTypes[0]);
                    for (int i = 1; i < resourceTypes.Length; ++i)
                    {
                        filter.AddCondition("ResourceType", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, resourceTypes[i]);
                    }
                    boluc.RowFilter = filter;
                }
            }
        }

		#region eventHandlers

		// Prevent erie snap back shakes
		private void HandleLeftCoordChanged(object sender, System.EventArgs e)
		{
			// The flag blocks re-entry: if assigning HScrollPosition on another view raises this
			// same event, the nested call sees the flag set and returns instead of bouncing
			// positions between grids.
			if (mHandlingLeftCoordChanged == false)
			{
				mHandlingLeftCoordChanged = true;
				if (sender is GridViewEx)
				{
					// Every listed grid takes the sender's offset, the sender included;
					// gridEmployees, gridExpenses and gridCostItemTotals are not moved
					// horizontally.
					int scrollpos = ((GridViewEx)sender).HScrollPosition;

					gridCostItems.PrimaryView.HScrollPosition = scrollpos;
					gridEmployeeTimes.PrimaryView.HScrollPosition = scrollpos;
					gridEmployeeTotals.PrimaryView.HScrollPosition = scrollpos;

					gridExpenseDetails.PrimaryView.HScrollPosition = scrollpos;
					gridExpenseTotals.PrimaryView.HScrollPosition = scrollpos;
				}
				mHandlingLeftCoordChanged = false;
			}
		}
		
		// Prevent erie snap back shakes
		private void HandleTopCoordChanged(object sender, System.EventArgs e)
		{
			// Same re-entry guard as the horizontal handler, so setting TopRowIndex on the other
			// views cannot recurse back here.
			if (mIsHandlingTopCoordChanged == false)
			{
				mIsHandlingTopCoordChanged = true;

				GridViewEx theSender = sender as GridViewEx;

				// Views outside the known groups get an empty array, so the loop below does
				// nothing for them.
				GridViewEx[] otherViews = GetOtherViews(theSender);

				foreach (GridViewEx otherView in otherViews)
				{
					((GridView)otherView).TopRowIndex = ((GridView)theSender).TopRowIndex;
				}

				// Only the cost item grids also scroll the pnlTopLeft panel, shifting its content
				// up by TopRowIndex times 21; for example TopRowIndex 4 gives a Y of -84.
				if ((theSender == gridCostItems.PrimaryView) || (theSender == gridCostItemTotals.PrimaryView))
				{
					Rectangle pnlTopLeftDisplayRectangle = pnlTopLeft.DisplayRectangle;

					base.ScrollScrollableControl(pnlTopLeft, new Rectangle(pnlTopLeftDisplayRectangle.X,
						-(((GridView)theSender).TopRowIndex * 21), pnlTopLeftDisplayRectangle.Width, pnlTopLeftDisplayRectangle.Height), false);
				}

				mIsHandlingTopCoordChanged = false;
			}
		}

		/// <summary>
		/// Maps a view to the views that must share its top row: the two cost item views pair with
		/// each other, while the employee and expense views each form a group of three in which
		/// every member returns the other two.
		/// </summary>
		private GridViewEx[] GetOtherViews(GridViewEx sourceView)
		{
			GridViewEx[] otherViews = null;

			if (sourceView == gridCostItems.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridCostItemTotals.PrimaryView };
			}
			else if (sourceView == gridCostItemTotals.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridCostItems.PrimaryView };
			}
			else if (sourceView == gridEmployeeTimes.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridEmployees.PrimaryView, gridEmployeeTotals.PrimaryView };
			}
			else if (sourceView == gridEmployees.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridEmployeeTimes.PrimaryView, gridEmployeeTotals.PrimaryView };
			}
			else if (sourceView == gridEmployeeTotals.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridEmployees.PrimaryView, gridEmployeeTimes.PrimaryView };
			}
			else if (sourceView == gridExpenses.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridExpenseDetails.PrimaryView, gridExpenseTotals.PrimaryView };
			}
			else if (sourceView ==  gridExpenseDetails.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridExpenses.PrimaryView, gridExpenseTotals.PrimaryView };
			}
			else if (sourceView == gridExpenseTotals.PrimaryView)
			{
				otherViews = new GridViewEx[] { gridExpenses.PrimaryView, gridExpenseDetails.PrimaryView };
			}
			else
			{
				otherViews = new GridViewEx[0];
			}

			return otherViews;
		}

		#endregion

		#region Publish

		internal void PublishTimesheets()
		{
			// The request that the factory returns for publishing all the controller's business
			// objects is pushed onto the undo stack.
			IRequest request = TimesheetFactory.GetFactory().PublishTimesheets(mJob, mRecordDialogController.GetBusinessObjects(), false, false, false);
			mRecordDialogController.UndoController.Push(request);
		}

		#endregion Publish

		#region Button Handlers

		#region 1st Row

		private void HandleAddItems(object sender, System.EventArgs args)
		{
            SelectionRegister items = DialogManager.Instance.ShowSelectionRegisterDialog(mJob, PublishedCostItemFactory.GetFactory(), true, this );
			// HandlePhaseCodePickFinished itself ignores a cancelled pick or a null selection, so
			// the result is passed on unchecked.
			this.HandlePhaseCodePickFinished(items , items.SelectedRows, items.Cancelled);

		}

        private void HandleAddEmployeesMachines(object sender, EventArgs e)
		{
			GridViewEx primaryView = mEmployeesRegisterController.GridControl.PrimaryView;

			// Clearing the selection and focusing the new-item row happen inside
			// BeginUpdate/EndUpdate, and the finally block ends the update even if either step
			// throws, so the pick register opens with the new-item row focused.
			primaryView.BeginUpdate();
			try
			{
				primaryView.ClearSelection();
				primaryView.FocusedRowHandle = GridControl.NewItemRowHandle;
			}
			finally
			{
				primaryView.EndUpdate();
			}
            mEmployeesRegisterController.ShowPickRegister(mJob, ActualResourceFactory.GetFactory(), primaryView, false, false); 

		}

        /// <summary>
        /// Sets every billable cell of every non-empty cost item to one shared value, in the
        /// employee times table and in the expense details table when each is shown.
        /// </summary>
        private void HandleToggleBillable(object sender, EventArgs args)
        {
            // This should never happen
            if (mSortedCostItemProgresses == null || mEmployeeTimesTable == null || mExpenseDetailsTable == null)
            {
                return;
            }

            // A cell that does not hold a true bool, DBNull included, counts as a no.
            int noCount = 0;
            int yesCount = 0;

            // Get a total count for all yes and no
            //
            foreach (CostItemProgress cp in this.SortedCostItemProgresses)
            {

                if (!cp.IsEmpty)
                {
                    string fieldName = string.Concat(TimesheetRecordDialog.BillableColumnPrefix, cp.UID.ToString("N"));

                    if (mShowBillableColumn)
                    {
                        foreach (DataRow timesRow in mEmployeeTimesTable.Rows)
                        {
                            if ((timesRow[fieldName] is bool) && ((bool)timesRow[fieldName]))
                            { yesCount += 1; }
                            else
                            { noCount += 1; }
                        }
                    }

                    if (mShowExpenses)
                    {
                        foreach (DataRow expenseRow in mExpenseDetailsTable.Rows)
                        {
                            if ((expenseRow[fieldName] is bool) && ((bool)expenseRow[fieldName]))
                            {
                                yesCount += 1;
                            }
                            else
                            { noCount += 1; }
                        }
                    }
                }
            }

            // Majority rule: when the no-cells are at least as many as the yes-cells everything
            // becomes true, otherwise false. 3 no and 2 yes sets all true; 2 no and 3 yes sets all
            // false; with no cells at all, 0 >= 0 also gives true.
            bool allTrue = (noCount >= yesCount);

            // Get the active grids, and stop the editor so we don't mess with the toggle
            GridViewEx timesGrid = (GridViewEx)gridEmployeeTimes.FocusedView;
            if (mShowBillableColumn)
            {
                // Hiding the active editor first stops an open checkbox editor from writing its
                // own value back over the bulk change.
                timesGrid.HideEditor();
            }

            GridViewEx expenseGrid = (GridViewEx)gridExpenseDetails.FocusedView;
            if (mShowExpenses)
            {
                expenseGrid.HideEditor();
            }

            // Put the grid data sources in batch mode
            if (mShowBillableColumn)
            {
                // BeginLoadData suspends notifications, index upkeep and constraints while many
                // cells are written; each call is matched below by an EndLoadData under the same
                // flag.
                mEmployeeTimesTable.BeginLoadData();
            }

            if (mShowExpenses)
            {
                mExpenseDetailsTable.BeginLoadData();
            }

            // Cycle through the active grids and set their toggle to the correct state
            foreach (CostItemProgress cp in this.SortedCostItemProgresses)
            {
                // Create the correct field name
                if (!cp.IsEmpty)
                {
                    string fieldName = string.Concat(TimesheetRecordDialog.BillableColumnPrefix, cp.UID.ToString("N"));

                    if (mShowBillableColumn)
                    {
                        foreach (DataRow timesRow in mEmployeeTimesTable.Rows)
                        {
                            timesRow[fieldName] = allTrue;
                        }
                    }

                    if (mShowExpenses)
                    {
                        foreach (DataRow expenseRow in mExpenseDetailsTable.Rows)
                        {
                            expenseRow[fieldName] = allTrue;
                        }
                    }
                }
            }

            // Take data sources out of batch mode
            if (mShowBillableColumn)
            {
                mEmployeeTimesTable.EndLoadData();
            }
            if (mShowExpenses)
            {
                mExpenseDetailsTable.EndLoadData();
            }

            // Refresh active grids on exit
            if (mShowBillableColumn)
            {
                // RefreshData makes the views show the values that were written straight into the
                // tables.
                timesGrid.RefreshData();
            }
            if (mShowExpenses)
            {
                expenseGrid.RefreshData();
            }
        }
			
		#endregion

		#region 2nd Row

		private void HandleCopyTimesheet(object sender, EventArgs e)
		{
			TimesheetCopyData copyData = null;

			// The using block disposes the copy dialog before any work runs; copyData stays null
			// unless the dialog returns OK, which skips the copy.
			using (TimesheetCopyDialog copyDialog = new TimesheetCopyDialog(mJob, mTimesheet))
			{
				if (copyDialog.ShowDialog(this) == DialogResult.OK)
				{
					copyDialog.SaveCopyOptions();
					copyData = copyDialog.CopyData;
				}
			}

			if (copyData != null)
			{
				using (new WaitCursor())
				{
					// close any open editors before operating on timesheet.
					this.CloseGridEditors();

					// The copy is created at once through RequestWorkCommon, so the new timesheet
					// exists before the Delete request that targets it is built.
					IRequest createWork = GetWorkRequest(TimesheetFactory.GetFactory(), "CopyTimesheet", "Copy Timesheet",
						new object[] { mJob, mTimesheet, copyData });

					Timesheet copiedTimesheet = BusinessObjectFactory.RequestWorkCommon(createWork) as Timesheet;

					IRequest deleteWork = GetWorkRequest(copiedTimesheet, "Delete", "Delete timesheet", new object[0]);

					// The create and delete requests go to RequestWork together, and the dialog
					// then navigates to the copied timesheet.
					RequestWork(createWork, deleteWork, false);

					this.mRecordDialogController.NavigateToBusinessObject(new ArrayList( new Timesheet[] { copiedTimesheet }) , true);
				}
			}
		}

		#endregion

		#region 3rd Row

		private void HandleClearTrackingCodes(object sender, EventArgs e)
		{
			// With no cost item progresses there is nothing to clear and no undo entry is pushed.
			if (this.SortedCostItemProgresses.Count > 0)
			{
				ArrayList undeleteInfoList = new ArrayList();

				foreach (CostItemProgress progress in this.SortedCostItemProgresses)
				{
					// Undelete info is taken from every item before the delete runs, so the
					// restore request carries their state from before the clear.
					undeleteInfoList.Add(progress.GetUndeleteInfo());
				}

                IRequest restoreWork = GetWorkRequest(CostItemProgressFactory.GetFactory(), "RestoreDeletedObjects", "Restored deleted Cost Item Progress", new object[] { undeleteInfoList });

				this.mRecordDialogController.UndoController.Push(restoreWork);

				// A new ArrayList copy is passed, so the delete work gets a fixed list even if
				// mSortedCostItemProgresses changes afterwards.
				RequestWork(CostItemProgressFactory.GetFactory(), "DeleteBusinessObjects", "Clear Tracking Codes", new object[] { mJob, new ArrayList(mSortedCostItemProgresses) });
			}
		}

        private void HandleClearQuantitiesComplete(object sender, EventArgs e)
        {
            // The restore request is built first, while each item still holds its current
            // PeriodQuantity.
            IRequest restoreWork = GetRestoreCostItemProgressPeriodQuantityWorkRequest();
            this.mRecordDialogController.UndoController.Push(restoreWork);

            // A new double array is zero-filled, so every item's period quantity is set to 0; for
            // 5 items the array is {0, 0, 0, 0, 0}.
            RequestWork(typeof(TimesheetRecordDialog), "SetPeriodQuantity", "Clear Quantities Complete", new object[] { this.mJob, new ArrayList( mSortedCostItemProgresses) , new double[ this.mSortedCostItemProgresses.Count  ] });
        }

		private IRequest GetRestoreCostItemProgressPeriodQuantityWorkRequest()
		{
			List<double>quantityList = new List<double>();
			foreach (CostItemProgress progress in mSortedCostItemProgresses)
			{
				quantityList.Add(progress.PeriodQuantity);
			}

			// Quantities are listed in the same order as the copied item list, and
			// SetPeriodQuantity pairs the two by index.
			return GetWorkRequest(typeof(TimesheetRecordDialog), "SetPeriodQuantity", "Cancel", new object[] { mJob, new ArrayList(mSortedCostItemProgresses), quantityList.ToArray() });
		}

		private static void SetPeriodQuantity(Job job, ArrayList progressList, double[] quantityList)
		{
			using (new TimesheetBatchHelper(job))
			{
                // Item i gets quantityList[i], so the array must be at least as long as the list.
                // Every assignment runs inside the TimesheetBatchHelper scope, which is disposed
                // when the loop ends, even after an exception.
                for (int i = 0; i < progressList.Count; ++i)
				{
					((CostItemProgress)progressList[i]).PeriodQuantity = quantityList[i];
				}
			}
		}

		private void HandleClearEmployeesMachines(object sender, EventArgs e)
		{
            // Same pattern as clearing tracking codes: collect undelete info, push the restore
            // request, then delete; an empty list does nothing.
            ArrayList timesheetDetails = TimesheetDetailFactory.GetFactory().GetTimesheetDetails(mJob, mTimesheet);

			if (timesheetDetails.Count > 0)
			{
				ArrayList undeleteInfoList = new ArrayList();

				foreach (TimesheetDetail timesheetDetail in timesheetDetails)
				{
					undeleteInfoList.Add(timesheetDetail.GetUndeleteInfo());
				}

				IRequest restoreWork = GetWorkRequest(TimesheetDetailFactory.GetFactory(), "RestoreDeletedObjects", "Restored deleted Employees and Machines", new object[] { undeleteInfoList });

				this.mRecordDialogController.UndoController.Push(restoreWork);

				// The list read at the start is the one passed to the delete, so the restore and
				// the delete cover the same details.
				RequestWork(TimesheetDetailFactory.GetFactory(), "DeleteBusinessObjects", "Clear Employees and Machines", new object[] { mJob, timesheetDetails });
			}
		}

        private void HandleClearHours(object sender, EventArgs e)
		{
			ArrayList employeeTimes = EmployeeTimeFactory.GetFactory().GetBusinessObjects( mJob , "TimesheetUID", mTimesheet.UID );
			IRequest restoreWork = GetRestoreHoursWorkRequest(employeeTimes);
			this.mRecordDialogController.UndoController.Push(restoreWork);

			// An empty hours list makes SetHours take its else branch for every record, zeroing
			// all three hour fields.
			RequestWork(typeof(TimesheetRecordDialog), "SetHours", "Clear Hours", new object[] { mJob, employeeTimes, new ArrayList() });
		}

		private IRequest GetRestoreHoursWorkRequest(ArrayList employeeTimes)
		{
			ArrayList hours = new ArrayList();
			foreach (EmployeeTime employeeTime in employeeTimes)
			{
				// Each entry is a three-element array in the order Hours, Hours2, Hours3, matching
				// the indices SetHours reads.
				hours.Add(new double[] { employeeTime.Hours, employeeTime.Hours2, employeeTime.Hours3});
			}

			return GetWorkRequest(typeof(TimesheetRecordDialog), "SetHours", "Cancel", new object[] { mJob, employeeTimes, hours });
		}

		private static void SetHours(Job job, ArrayList employeeTimes, ArrayList hours)
		{
			using (new TimesheetBatchHelper(job))
			{
                for (int i = 0; i < employeeTimes.Count; ++i)
				{
					// A record with a saved triple gets it back; any record past the end of the
					// hours list is set to 0 in all three fields.
					if (i < hours.Count)
					{
						double[] otherHours = (double[])hours[i];
						((EmployeeTime)employeeTimes[i]).Hours = otherHours[0];
						((EmployeeTime)employeeTimes[i]).Hours2 = otherHours[1];
						((EmployeeTime)employeeTimes[i]).Hours3 = otherHours[2];
					}
					else
					{
						((EmployeeTime)employeeTimes[i]).Hours = 0.0;
						((EmployeeTime)employeeTimes[i]).Hours2 = 0.0;
						((EmployeeTime)employeeTimes[i]).Hours3 = 0.0;
					}
				}
			}
		}

		private void HandleClearExpenses(object sender, EventArgs e)
		{
			ArrayList expenseList = TimesheetExpenseFactory.GetFactory().GetTimesheetExpenses(mJob, mTimesheet);

			// When the timesheet has no expenses, nothing is deleted and no undo entry is pushed.
			if (expenseList.Count > 0)
			{
				ArrayList undeleteInfoList = new ArrayList();

				foreach (TimesheetExpense expense in expenseList)
				{
					undeleteInfoList.Add(expense.GetUndeleteInfo());
				}

				IRequest restoreWork = GetWorkRequest(TimesheetExpenseFactory.GetFactory(), "RestoreDeletedObjects", "Restored Deleted Expenses", new object[] { undeleteInfoList });

				this.mRecordDialogController.UndoController.Push(restoreWork);

				RequestWork(TimesheetExpenseFactory.GetFactory(), "DeleteBusinessObjects", "Clear Expenses", new object[] { mJob, expenseList });
			}
		}

		#endregion

		#endregion

        #region Tracking Code Column

        private void HandlePhaseCodePickFinished(SelectionRegister register, IEditableObject[] selectedRows, bool cancelled)
		{
			// A cancelled pick or a null selection leaves the timesheet unchanged.
			if (!cancelled && (selectedRows != null))
			{
				Guid lastProgressUID = Guid.Empty;

				ArrayList publishedCostItems = new ArrayList(selectedRows);

				// CreateCostItemProgresses returns one Delete request per created item, and each
				// is pushed onto the undo stack below.
				ArrayList requestArray = (ArrayList)RequestWork(GetType(), "CreateCostItemProgresses", "Create CostItem Progresses", new object[] { mJob, mTimesheet, publishedCostItems });
				foreach (IRequest request in requestArray)
				{
					if (!mUseTrackingCodeColumnView)
					{
						// Only the first request whose data targets a CostItemProgress sets
						// lastProgressUID; once the UID is set, later requests are skipped. In
						// tracking code column view no UID is recorded, so no tab is selected.
						if (lastProgressUID.Equals(Guid.Empty) && (request.Data is BusinessObjectWorkRequest))
						{
							CostItemProgress requestCpt = ((BusinessObjectWorkRequest)request.Data).Target as CostItemProgress;
							if (requestCpt != null)
							{
								lastProgressUID = requestCpt.UID;
							}
						}
					}

					this.mRecordDialogController.UndoController.Push(request);
				}

				// Select tracking code tab
				if (!lastProgressUID.Equals(Guid.Empty))
				{
					// Tab selection is queued through GuiThreadInvoker instead of running inline,
					// so it happens after this handler returns.
					UserInterface.GuiThreadInvoker.BeginInvoke(
						new System.Action<Guid>(this.SelectProgressTab),
						new object[] { lastProgressUID });
				}
			}
		}

		private static ArrayList CreateCostItemProgresses(Job job, Timesheet timesheet, ArrayList publishedCostItems)
		{
			// Begin and EndBatchOperation bracket all creations; the finally block ends the batch
			// even if a creation throws, and in that case no request list is returned.
			CostItemProgressFactory.GetFactory().BeginBatchOperation(job);

			try
			{
				ArrayList requestArray = new ArrayList();

				foreach (PublishedCostItem publishedCostItem in publishedCostItems)
				{
					CostItemProgress costItemProgress = CostItemProgressFactory.GetFactory().CreateCostItemProgress(job, timesheet, publishedCostItem);

					// Each new item is paired with a Delete request targeting it, built for this
					// job.
					requestArray.Add(GetWorkRequest(new Job[] { job }, costItemProgress, "Delete", "Delete Timesheet Item", new object[0]));
				}

				return requestArray;
			}
			finally
			{
				CostItemProgressFactory.GetFactory().EndBatchOperation(job);
			}
		}

		// This glorified macro is meant to be called from HandlePhaseCodePickFinished
		// to get around TalvoNix.UserInterface.GuiThreadInvoker idiosyncrasies.
		private void SelectProgressTab(Guid progressUid)
		{
			// The queued call checks IsAlive and the view mode again, since either may have
			// changed before it runs; a UID with no matching tab is ignored.
			if (IsAlive && !mUseTrackingCodeColumnView)
			{
				if (!Guid.Empty.Equals(progressUid))
				{
					UserInterface.TabPageEx progressTab = this.GetTrackingItemTab(progressUid);
					if (progressTab != null)
					{
						this.tabControlItems.SelectedTabPage = progressTab;
					}
				}
			}
		}

		/// <summary>
		/// Selects an already known tab directly, under the same alive and view-mode checks, and
		/// ignores a null tab.
		/// </summary>
		private void SelectProgressTab(UserInterface.TabPageEx tabPage)
		{
			if (this.IsAlive && !mUseTrackingCodeColumnView && tabPage != null)
			{
				this.tabControlItems.SelectedTabPage = tabPage;
			}
		}

		#endregion Timesheet Item

		#region column width sync

		/// <summary>
		/// Copies every width tied to one cost item column onto another. Detail column names come
		/// from each prefix plus the field name, so source and destination get matching employee
		/// and expense columns. Nothing happens when either column is null or both are the same.
		/// </summary>
		private void SyncColumnWidths(DevExpress.XtraGrid.Columns.GridColumn srcCostItemColumn, DevExpress.XtraGrid.Columns.GridColumn dstCostItemColumn)
		{
			if ((srcCostItemColumn != null) && (dstCostItemColumn != null) && (srcCostItemColumn != dstCostItemColumn))
			{
				DevExpress.XtraGrid.Columns.GridColumn srcEmployeeTimeColumn, dstEmployeeTimeColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcEmployeeOvertimeColumn, dstEmployeeOvertimeColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcEmployeeDoubleTimeColumn, dstEmployeeDoubleTimeColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcEmployeeBillableColumn, dstEmployeeBillableColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcExpenseQuantityColumn, dstExpenseQuantityColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcExpenseUnitCostColumn, dstExpenseUnitCostColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcExpenseTotalCostColumn, dstExpenseTotalCostColumn;
				DevExpress.XtraGrid.Columns.GridColumn srcExpenseBillableColumn, dstExpenseBillableColumn;
				string columnFieldName;
				string stLookUpColumnName, otLookUpColumnName, dtLookUpColumnName, blLookUpColumnName;
				string quantityColumnName, unitCostColumnName, totalExpenseColumnName;

				columnFieldName = srcCostItemColumn.FieldName;
				stLookUpColumnName = StandardTimeColumnPrefix + columnFieldName;
				otLookUpColumnName = OvertimeColumnPrefix + columnFieldName;
				dtLookUpColumnName = DoubleTimeColumnPrefix + columnFieldName;
				blLookUpColumnName = BillableColumnPrefix + columnFieldName;
				quantityColumnName = QuantityColumnPrefix + columnFieldName;
				unitCostColumnName = UnitCostColumnPrefix + columnFieldName;
				totalExpenseColumnName = TotalExpenseColumnPrefix + columnFieldName;

				srcEmployeeTimeColumn = gridEmployeeTimes.PrimaryView.Columns[stLookUpColumnName];
				// Overtime, double time and employee billable columns are looked up only when
				// shown; a null on either side skips that width copy below.
				srcEmployeeOvertimeColumn = mShowOvertimeColumn ? gridEmployeeTimes.PrimaryView.Columns[otLookUpColumnName] : null;
				srcEmployeeDoubleTimeColumn = mShowDoubleTimeColumn ? gridEmployeeTimes.PrimaryView.Columns[dtLookUpColumnName] : null;
				srcEmployeeBillableColumn = mShowBillableColumn ? gridEmployeeTimes.PrimaryView.Columns[blLookUpColumnName] : null;
				srcExpenseQuantityColumn = gridExpenseDetails.PrimaryView.Columns[quantityColumnName];
				srcExpenseUnitCostColumn = gridExpenseDetails.PrimaryView.Columns[unitCostColumnName];
				srcExpenseTotalCostColumn = gridExpenseDetails.PrimaryView.Columns[totalExpenseColumnName];
				srcExpenseBillableColumn = gridExpenseDetails.PrimaryView.Columns[blLookUpColumnName];

				columnFieldName = dstCostItemColumn.FieldName;
				stLookUpColumnName = StandardTimeColumnPrefix + columnFieldName;
				otLookUpColumnName = OvertimeColumnPrefix + columnFieldName;
				dtLookUpColumnName = DoubleTimeColumnPrefix + columnFieldName;
				blLookUpColumnName = BillableColumnPrefix + columnFieldName;
				quantityColumnName = QuantityColumnPrefix + columnFieldName;
				unitCostColumnName = UnitCostColumnPrefix + columnFieldName;
				totalExpenseColumnName = TotalExpenseColumnPrefix + columnFieldName;

				dstEmployeeTimeColumn = gridEmployeeTimes.PrimaryView.Columns[stLookUpColumnName];
				dstEmployeeOvertimeColumn = mShowOvertimeColumn ? gridEmployeeTimes.PrimaryView.Columns[otLookUpColumnName] : null;
				dstEmployeeDoubleTimeColumn = mShowDoubleTimeColumn ? gridEmployeeTimes.PrimaryView.Columns[dtLookUpColumnName] : null;
				dstEmployeeBillableColumn = mShowBillableColumn ? gridEmployeeTimes.PrimaryView.Columns[blLookUpColumnName] : null;
				dstExpenseQuantityColumn = gridExpenseDetails.PrimaryView.Columns[quantityColumnName];
				dstExpenseUnitCostColumn = gridExpenseDetails.PrimaryView.Columns[unitCostColumnName];
				dstExpenseTotalCostColumn = gridExpenseDetails.PrimaryView.Columns[totalExpenseColumnName];
				dstExpenseBillableColumn = gridExpenseDetails.PrimaryView.Columns[blLookUpColumnName];

				if (dstEmployeeTimeColumn != null && srcEmployeeTimeColumn != null)
				{
					dstEmployeeTimeColumn.Width = srcEmployeeTimeColumn.Width;
				}
				if (dstEmployeeOvertimeColumn != null && srcEmployeeOvertimeColumn != null)
				{
					dstEmployeeOvertimeColumn.Width = srcEmployeeOvertimeColumn.Width;
				}
				if (dstEmployeeDoubleTimeColumn != null && srcEmployeeDoubleTimeColumn != null)
				{
					dstEmployeeDoubleTimeColumn.Width = srcEmployeeDoubleTimeColumn.Width;
				}
				if (dstEmployeeBillableColumn != null && srcEmployeeBillableColumn != null)
				{
					dstEmployeeBillableColumn.Width = srcEmployeeBillableColumn.Width;
				}
				if (dstExpenseQuantityColumn != null && srcExpenseQuantityColumn != null)
				{
					dstExpenseQuantityColumn.Width = srcExpenseQuantityColumn.Width;
				}
				if (dstExpenseUnitCostColumn != null && srcExpenseUnitCostColumn != null)
				{
					dstExpenseUnitCostColumn.Width = srcExpenseUnitCostColumn.Width;
				}
				if (dstExpenseTotalCostColumn != null && srcExpenseTotalCostColumn != null)
				{
					dstExpenseTotalCostColumn.Width = srcExpenseTotalCostColumn.Width;
				}
				if (dstExpenseBillableColumn != null && srcExpenseBillableColumn != null)
				{
					dstExpenseBillableColumn.Width = srcExpenseBillableColumn.Width;
				}

				// The cost item column itself is copied last, after its detail columns.
				dstCostItemColumn.Width = srcCostItemColumn.Width;
			}
		}

		/// <summary>
		/// Rebalances one cost item's widths after a detail column changes in srcDetailView: the
		/// cost item column becomes the sum of that grid's detail columns, and the other detail
		/// grid's columns are spread evenly to fill the same width.
		/// </summary>
		private void SyncColumnWidths(GridViewEx srcDetailView, DevExpress.XtraGrid.Columns.GridColumn srcDetailColumn, DevExpress.XtraGrid.Columns.GridColumn costItemColumn)
		{
			if ((srcDetailColumn != null) || (costItemColumn != null))
			{
				DevExpress.XtraGrid.Columns.GridColumn employeeTimeColumn;
				DevExpress.XtraGrid.Columns.GridColumn employeeOvertimeColumn;
				DevExpress.XtraGrid.Columns.GridColumn employeeDoubleTimeColumn;
				DevExpress.XtraGrid.Columns.GridColumn employeeBillableColumn;
				DevExpress.XtraGrid.Columns.GridColumn expenseQuantityColumn;
				DevExpress.XtraGrid.Columns.GridColumn expenseUnitCostColumn;
				DevExpress.XtraGrid.Columns.GridColumn expenseTotalCostColumn;
				DevExpress.XtraGrid.Columns.GridColumn expenseBillableColumn;
				string columnFieldName;
				string stLookUpColumnName, otLookUpColumnName, dtLookUpColumnName, blLookUpColumnName;
				string quantityColumnName, unitCostColumnName, totalExpenseColumnName;

				// Without a cost item column, the field name is the detail column's field name
				// minus its first two characters, and the cost item column is then looked up by
				// that name.
				columnFieldName = costItemColumn != null ? costItemColumn.FieldName : srcDetailColumn.FieldName.Substring(2);
				stLookUpColumnName = StandardTimeColumnPrefix + columnFieldName;
				otLookUpColumnName = OvertimeColumnPrefix + columnFieldName;
				dtLookUpColumnName = DoubleTimeColumnPrefix + columnFieldName;
				blLookUpColumnName = BillableColumnPrefix + columnFieldName;
				quantityColumnName = QuantityColumnPrefix + columnFieldName;
				unitCostColumnName = UnitCostColumnPrefix + columnFieldName;
				totalExpenseColumnName = TotalExpenseColumnPrefix + columnFieldName;

				employeeTimeColumn = gridEmployeeTimes.PrimaryView.Columns[stLookUpColumnName];
				employeeOvertimeColumn = mShowOvertimeColumn ? gridEmployeeTimes.PrimaryView.Columns[otLookUpColumnName] : null;
				employeeDoubleTimeColumn = mShowDoubleTimeColumn ? gridEmployeeTimes.PrimaryView.Columns[dtLookUpColumnName] : null;
				employeeBillableColumn = mShowBillableColumn ? gridEmployeeTimes.PrimaryView.Columns[blLookUpColumnName] : null;
				expenseQuantityColumn = gridExpenseDetails.PrimaryView.Columns[quantityColumnName];
				expenseUnitCostColumn = gridExpenseDetails.PrimaryView.Columns[unitCostColumnName];
				expenseTotalCostColumn = gridExpenseDetails.PrimaryView.Columns[totalExpenseColumnName];
				expenseBillableColumn = gridExpenseDetails.PrimaryView.Columns[blLookUpColumnName];

				if (costItemColumn == null)
				{
					costItemColumn = gridCostItems.PrimaryView.Columns[columnFieldName];
				}

				if (srcDetailView == gridEmployeeTimes.PrimaryView)
				{
					// A resized time column gives standard, overtime and double time the same
					// width; a resized billable column keeps its width and only changes the total.
					if (srcDetailColumn != null && !srcDetailColumn.FieldName.StartsWith(BillableColumnPrefix))
					{
						int width = srcDetailColumn.Width;
						employeeTimeColumn.Width = width;
						if (mShowOvertimeColumn)
						{
							employeeOvertimeColumn.Width = width;
						}
						if (mShowDoubleTimeColumn)
						{
							employeeDoubleTimeColumn.Width = width;
						}
					}

					costItemColumn.Width = employeeTimeColumn.Width;
					if (mShowOvertimeColumn)
					{
						costItemColumn.Width += employeeOvertimeColumn.Width;
					}
					if (mShowDoubleTimeColumn)
					{
						costItemColumn.Width += employeeDoubleTimeColumn.Width;
					}
					if (mShowBillableColumn)
					{
						costItemColumn.Width += employeeBillableColumn.Width;
					}

					// The expense columns share what is left after the billable column, and total
					// cost takes the remainder: a cost item width of 301 with billable 30 gives
					// width2 271, split 90, 90 and 91.
					int width2 = costItemColumn.Width;
					if (mShowBillableColumn)
					{
						expenseBillableColumn.Width = employeeBillableColumn.Width;
					}
					width2 -= expenseBillableColumn.Width;
					int uniformWidth = width2 / 3;

					expenseQuantityColumn.Width = uniformWidth;
					expenseUnitCostColumn.Width = uniformWidth;
					expenseTotalCostColumn.Width = width2 - expenseQuantityColumn.Width - expenseUnitCostColumn.Width;
				}
				else if (srcDetailView == gridExpenseDetails.PrimaryView)
				{
					if (srcDetailColumn != null && !srcDetailColumn.FieldName.StartsWith(BillableColumnPrefix))
					{
						// A resized expense value column gives quantity, unit cost and total cost
						// its width.
						expenseQuantityColumn.Width =
						expenseUnitCostColumn.Width =
						expenseTotalCostColumn.Width = srcDetailColumn.Width;
					}

					costItemColumn.Width = expenseQuantityColumn.Width + expenseUnitCostColumn.Width + expenseTotalCostColumn.Width + expenseBillableColumn.Width;

					int width2 = costItemColumn.Width;
					if (mShowBillableColumn && (employeeBillableColumn != null))
					{
						employeeBillableColumn.Width = expenseBillableColumn.Width;
						width2 -= employeeBillableColumn.Width;
					}

					System.Collections.Generic.List<DevExpress.XtraGrid.Columns.GridColumn> columns = new System.Collections.Generic.List<DevExpress.XtraGrid.Columns.GridColumn>();
					columns.Add(employeeTimeColumn);
					if (mShowOvertimeColumn && (employeeOvertimeColumn != null))
					{
						columns.Add(employeeOvertimeColumn);
					}
					if (mShowDoubleTimeColumn && (employeeDoubleTimeColumn != null))
					{
						columns.Add(employeeDoubleTimeColumn);
					}

					// Time columns split the width evenly and the last shown column takes the
					// remainder: 100 over three columns gives 33, 33 and 34.
					int uniformWidth = width2 / columns.Count;
					employeeTimeColumn.Width = uniformWidth;
					int count = columns.Count - 1;
					for (int i = 0; i <= count; i++)
					{
						columns[i].Width = i < count ? uniformWidth : width2 - uniformWidth * count;
					}
				}
			}
		}

		private void HandleAfterBestFitColumns(object sender, System.EventArgs e)
		{
			// The flag, cleared in the finally block, keeps width changes made during the sync
			// from starting a nested sync.
			if (!mHandlingColumnWidth)
			{
				try {
					mHandlingColumnWidth = true;
					if ((gridEmployeeTimes != null) && (gridEmployeeTimes.PrimaryView != null) && (gridExpenseDetails != null) && (gridExpenseDetails.PrimaryView != null))
					{
						foreach (GridColumn column in gridCostItems.PrimaryView.Columns)
						{
							// A null detail column means no detail width is copied; each cost item
							// column is only recomputed from the detail widths of the grid that
							// raised the event, and its other grid's columns are spread to match.
							SyncColumnWidths(sender as GridViewEx, null, column);
						}
					}
				}
				finally
				{
					mHandlingColumnWidth = false;
				}
			}
		}
		#endregion
	}
}
