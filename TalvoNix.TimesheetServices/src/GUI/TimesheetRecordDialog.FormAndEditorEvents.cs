/*
 * Handles form-level and grid-editor events for the timesheet record dialog. It keeps column
 * widths, header heights and horizontal scrolling aligned across the cost item, employee time and
 * expense grids. It deletes cost item progress columns from the tab or grid context menu, pushing
 * an undo request before the delete request. When the controller supplies new business objects, it
 * reloads the local cache and grids, and it rewrites cost item cells when decimal precision
 * changes. On close it saves the live timesheets, then detaches every handler and disposes the
 * tables. Most methods share mJob, mTimesheet, mCostItemsTable with its fixed row indexes, and
 * mTempLookUp, which passes the phase code editor from the shown-editor handler to the popup and
 * hidden-editor handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.TimesheetServices.GUI
{
	public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
	{
		#region Column Width Sync
		/// <summary>
		/// The key step of ensuring column sizes are synchronized across all of the tables
		/// that are being displayed by this dialog.
		/// </summary>
		/// <param name="sender">The dev express grid reporting the column changed event.</param>
		/// <param name="e">Dev express grid event args for the event details.</param>
		private void HandleColumnWidthChanged(object sender, DevExpress.XtraGrid.Views.Base.ColumnEventArgs e)
		{
			// SyncColumnWidths resizes columns in other views, and that raises this event again;
			// the flag makes those nested calls return at once, so one user resize gives one pass,
			// and the finally block clears it even if a sync throws.
			if (!mHandlingColumnWidth && e.Column != null)
			{
				try
				{
					mHandlingColumnWidth = true;

					// Nothing is synced until both detail grids exist and have primary views, so
					// resizes that happen while the dialog is still being built are ignored.
					if (gridEmployeeTimes != null && gridEmployeeTimes.PrimaryView != null &&
						gridExpenseDetails != null && gridExpenseDetails.PrimaryView != null)
					{
						SyncColumnWidths(sender as GridViewEx, e.Column, null);

						//Need to widen the cost item column width.
						if (!mUseTrackingCodeColumnView)
						{
							// The cost item column is found by the changed column's field name
							// with its first two characters dropped, so that field name must be at
							// least two characters long.
							DevExpress.XtraGrid.Columns.GridColumn theColumn = 
								gridCostItems.PrimaryView.Columns[e.Column.FieldName.Substring(2)];
							if (theColumn != null)
							{
								// Every other cost item column takes the width of the matched
								// column, so in the progress-tab view all cost item columns end up
								// the same width.
								foreach (DevExpress.XtraGrid.Columns.GridColumn gridColumn in gridCostItems.PrimaryView.Columns)
								{
									//Skip the one we are syncing to.  
									//Their current width is "where we want them".  
									//We do not want circular syncs.
									if (gridColumn != theColumn)
									{
										SyncColumnWidths(theColumn, gridColumn);
									}
								}
							}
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

		/// <summary>
		/// Acts only in the progress-tab view. A right click opens the delete menu for a tab tagged
		/// with a cost item UID. A left click on the already selected new-item tab, which is tagged
		/// Guid.Empty, starts adding items when the dialog is editable.
		/// </summary>
		protected override void ShowItemContextMenu(TabPageEx tabPage, MouseEventArgs e)
		{
			if (!mUseTrackingCodeColumnView)
			{
				if (e.Button == MouseButtons.Right)
				{
					// The menu item is looked up by the same name it is given below, so it is
					// created once and reused on later right clicks instead of being added again.
					ToolStripMenuItem menuItem = (ToolStripMenuItem)contextMenuStripItems.Items[DeleteColumnMenu];

					if (menuItem == null)
					{
						menuItem = new ToolStripMenuItem(DeleteColumnMenu, Utility.GetImage("EditDelete.svg", true), HandleDeleteCostItem);
						menuItem.Name = DeleteColumnMenu;
						contextMenuStripItems.Items.Add(menuItem);
					}

					Guid costItemUID = (Guid)tabPage.Tag;
					// The new-item tab carries Guid.Empty, so it gets no delete menu.
					if (!Guid.Empty.Equals(costItemUID))
					{
						// The tag carries the cost item UID to HandleDeleteCostItem, which reads
						// it back to find the column and the progress record.
						menuItem.SetTag(costItemUID);
						contextMenuStripItems.Show(tabControlItems, e.Location);
						// Tab selection is queued through GuiThreadInvoker rather than run inline
						// while the context menu is being shown.
						GuiThreadInvoker.BeginInvoke(new Action<TabPageEx>(SelectProgressTab), tabPage);
					}
				}
				else if (e.Button == MouseButtons.Left && !mIsReadOnly && tabControlItems.SelectedTabPage == tabPage)
				{
					Guid costItemUID = (Guid)tabPage.Tag;	//item is null for new cost item tab
					// Because this branch requires the tab to be selected already, the first left
					// click only selects the new-item tab and a second click adds items.
					if (Guid.Empty.Equals(costItemUID))
					{
						HandleAddItems(null, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Adds the shared delete item to the cost item grid's menu when no item with that name is
		/// present yet. Its enabled state is refreshed from mIsReadOnly on every call.
		/// </summary>
		private void SetupContextMenus()
		{
			if (gridCostItems.ContextMenuStrip.Items[DeleteColumnMenu] == null)
			{
				if (cxmDeleteCostItem == null)
				{
					cxmDeleteCostItem = new ToolStripMenuItem(DeleteColumnMenu, Utility.GetImage("EditDelete.svg", true), HandleDeleteCostItem);
					cxmDeleteCostItem.SetVisible(true);
				}
				gridCostItems.ContextMenuStrip.Items.Add(cxmDeleteCostItem);
			}
			cxmDeleteCostItem.Enabled = !mIsReadOnly;
			gridEmployeeTimes.AllowFixMenus = false;
		}

		/// <summary>
		/// Disposes the old notes images before loading new ones for the current style, then
		/// refreshes the delete icon and gives the comment editor a new image list holding the
		/// notes image before the base class runs.
		/// </summary>
		protected override void HandleVisualStyleChanged()
		{
			if (mNotesImage != null) mNotesImage.Dispose();
			if (mEmptyNotesImage != null) mEmptyNotesImage.Dispose();
			mNotesImage = ImageUtility.GetImage("Notes.svg", true);
			mEmptyNotesImage = ImageUtility.GetImage("NotesEmpty.svg", true);

			if (cxmDeleteCostItem != null)
			{
				cxmDeleteCostItem.Image = ImageUtility.GetImage("EditDelete.svg", true);
			}

			if (mCommentEditor != null)
			{
				Image img = ImageUtility.GetImage("Notes.svg", true);
				ImageList imgList = new ImageList();
				imgList.Images.Add(img);
				mCommentEditor.Images = imgList;
			}

			base.HandleVisualStyleChanged();
		}

		/// <summary>
		/// Handles two senders. For the grid menu item, the target is the focused column. For the
		/// tab menu item, it is the column whose field name is the tag's UID. The new-item column
		/// is never removed; its job code and comment cells are cleared instead. Any other column
		/// is removed from the view, and its progress record is deleted.
		/// </summary>
		private void HandleDeleteCostItem(object sender, EventArgs args)
		{
			CostItemProgress progress = null;
			GridColumn column = null;
			bool bDeleteNew = false;

			if (sender == cxmDeleteCostItem)
			{
				if (gridCostItems.PrimaryView.FocusedColumn != null)
				{
					if (gridCostItems.PrimaryView.FocusedColumn.FieldName != NewItemColumnName)
					{
						column = gridCostItems.PrimaryView.FocusedColumn;
						progress = GetCostItemProgress(column);
					}
					else
					{
						bDeleteNew = true;
					}
				}
			}
			else
			{
				// A tag that is not a Guid matches neither case, so nothing is deleted.
				object costItemUID = ((ToolStripMenuItem)sender).GetTag();
				if (costItemUID is Guid)
				{
					Guid uidCostItemProgress = (Guid)costItemUID;
					if (!Guid.Empty.Equals(uidCostItemProgress))
					{
						// Format "N" writes the UID as 32 hex digits without hyphens, which is how
						// cost item columns are named here.
						column = gridCostItems.PrimaryView.Columns.ColumnByFieldName(uidCostItemProgress.ToString("N"));
						progress = CostItemProgressFactory.GetFactory().GetCostItemProgress(mJob, uidCostItemProgress);
					}
					else
					{
						bDeleteNew = true;
					}
				}
			}

			if (bDeleteNew)
			{
				mCostItemsTable.Rows[RowJobCode][NewItemColumnName] = null;
				mCostItemsTable.Rows[RowComment][NewItemColumnName] = null;
				return;
			}

			if (column != null)
			{
				// Closes any open editor before removing the column, so no edit is left pending in
				// the removed column.
				gridCostItems.PrimaryView.CloseEditor();
				gridCostItems.PrimaryView.Columns.Remove(column);
			}

			if (progress != null)
			{
				DeleteProgressItem(progress);
			}
		}

		/// <summary>
		/// Delete requested cost item progress item.
		/// </summary>
		/// <param name="progress">Cost item progress to delete</param>
		private void DeleteProgressItem(CostItemProgress progress)
		{
			// The undelete info is captured and pushed as a RestoreDeletedObjects request on the
			// undo stack before the delete is requested, while the progress record is still
			// intact.
			if (progress != null)
			{
				//Since we are deleting, we need to create an undo item.
				ArrayList args = new ArrayList();
				args.Add(progress.GetUndeleteInfo());
				IRequest request = GetWorkRequest(CostItemProgressFactory.GetFactory(), "RestoreDeletedObjects", "Restored deleted Cost Item Progress", new Object[] { args });
				mRecordDialogController.UndoController.Push(request);

				//Request the work to be done.
				RequestWork(progress, "Delete", "Delete Cost Item Progress");
			}
		}

		private void HandleFormAboutToClose(object sender, EventArgs e)
        {
			// Order matters here: layout and timesheet saves run before any handler is detached or
			// any table is disposed.
			TimesheetFactory.DecrementOpenFormsCount();

			SaveLayout();

			//Save any new records/changes to the database before we exit.
			List<Guid> timesheetUIDs = new List<Guid>();
			// Disposed timesheets are skipped, so only UIDs of live records are passed to Save for
			// the current job.
			foreach (Timesheet timesheet in mRecordDialogController.GetBusinessObjects())
			{
				if (!timesheet.IsDisposed)
				{
					timesheetUIDs.Add(timesheet.UID);
				}
			}

			TimesheetFactory.GetFactory().Save(mJob, timesheetUIDs, false, true);

			//Detach event handlers while unloading it all...
			if (mDecimalPrecisionChangedHandler != null) DecimalPrecisionController.Changed -= mDecimalPrecisionChangedHandler;
			if (mFormAboutToCloseHandler != null) mRecordDialogController.FormAboutToClose -= mFormAboutToCloseHandler;
			if (mBusinessObjectsSetHandler != null) mRecordDialogController.BusinessObjectsSet -= mBusinessObjectsSetHandler;
			if (mIsRecordDirtyHandler != null) mRecordDialogController.IsRecordDirty2 -= mIsRecordDirtyHandler;

			//Low level table clean-up
			if (mCostItemsTable != null)
			{
				if (mCostItemsRowChangedHandler != null) mCostItemsTable.RowChanged -= mCostItemsRowChangedHandler;
				if (mCostItemsColumnChangedHandler != null) mCostItemsTable.ColumnChanged -= mCostItemsColumnChangedHandler;
				mCostItemsTable.Dispose();
			}

			if (mEmployeeTimesTable != null)
			{
				if (mDetailColumnChangedHandler != null) mEmployeeTimesTable.ColumnChanged -= mDetailColumnChangedHandler;
				if (mDetailColumnChangingHandler != null) mEmployeeTimesTable.ColumnChanged -= mDetailColumnChangingHandler;
				mEmployeeTimesTable.Dispose();
			}

			if (mExpenseDetailsTable != null)
			{
				if (mDetailColumnChangedHandler != null) mExpenseDetailsTable.ColumnChanged -= mDetailColumnChangedHandler;
				if (mDetailColumnChangingHandler != null) mExpenseDetailsTable.ColumnChanged -= mDetailColumnChangingHandler;
				mExpenseDetailsTable.Dispose();
			}

			if (mCostItemTotalsTable != null)
			{
				mCostItemTotalsTable.Dispose();
			}

			if (mEmployeeTotalsTable != null)
			{
				mEmployeeTotalsTable.Dispose();
			}

			if (mExpenseTotalsTable != null)
			{
				mExpenseTotalsTable.Dispose();
			}

			//Clean up master list change item notification event handlers.
			DetachMasterListChangedEventHandler(gridEmployees);
			DetachMasterListChangedEventHandler(gridExpenses);
			mDetachMasterListPendingCounts.Clear();

			//Remove Business Object event handlers
			if (mTimesheetDetailsDeletedHandler != null)
			{
				TimesheetDetailFactory.GetFactory().BusinessObjectsDeleted -= mTimesheetDetailsDeletedHandler;
			}

			if (mCostItemProgressChangedHandler != null)
			{
				CostItemProgressFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mCostItemProgressChangedHandler);
			}

			if (mTimesheetExpenseDetailsUpdatedHandler != null)
			{
				TimesheetExpenseDetailFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mTimesheetExpenseDetailsUpdatedHandler);
			}

			if (mTimesheetsUpdatedHandler != null)
			{
				TimesheetFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mTimesheetsUpdatedHandler);
			}

			if (mRefreshCompleteHandler != null)
			{
				TimesheetFactory.GetFactory().RefreshComplete -= mRefreshCompleteHandler;
			}

			//Get rid of the Cell Style Controllers
			ReleaseGridCellStyleController(mCostItemGridCellStyleController);
			ReleaseGridCellStyleController(mCostItemTotalsGridCellStyleController);
			ReleaseGridCellStyleController(mEmployeeTimeGridCellStyleController);
			ReleaseGridCellStyleController(mEmployeeTotalsGridCellStyleController);
			ReleaseGridCellStyleController(mExpenseDetailsGridCellStyleController);
			ReleaseGridCellStyleController(mExpenseTotalsGridCellStyleController);

			//Clean up the local business object cache...
			ClearLocalBusinessObjectCache();
		}

		/// <summary>
		/// Runs whenever the controller supplies a new set of timesheets. Handlers tied to the old
		/// cache are detached before the cache and grids are rebuilt and reattached afterwards, so
		/// the rebuild does not run through handlers bound to stale objects. With no controller,
		/// only mTimesheet is cleared, but the read-only state, grid visibility and tab still
		/// refresh.
		/// </summary>
		protected void HandleBusinessObjectsSet(object sender, EventArgs e)
        {
            if (mRecordDialogController != null)
            {
                //Cache the jobs...
                mJob = mRecordDialogController.Job;
                mJobArray = mRecordDialogController.JobArray;

                //Now we get the list of objects
                ArrayList businessObjects = mRecordDialogController.GetBusinessObjects();
                // Selecting more than one timesheet sets multiselect; mTimesheet is then the first
                // one, but CanShowGrids hides the grids.
                mIsMultiselect = ((businessObjects != null) && (businessObjects.Count > 1));

                //Cache the business object.
                mTimesheet = businessObjects == null || businessObjects.Count == 0 ? null : (Timesheet)businessObjects[0];

                //Detach any lingering handlers.. to the local business object cache.
                DetachMasterListChangedEventHandler(gridEmployees);
                DetachMasterListChangedEventHandler(gridExpenses);
                RemoveBusinessObjectEventHandlers();

                //Recreate the local business object cache..
                RebuildLocalBusinessObjectCache();

                //Load the other grids....

                this.mEmployeesRegisterController = LoadResourceGrid(this.mEmployeesRegisterController, this.gridEmployees, ActualResourceTypes.SubcontractorEmployee);
                this.mExpensesRegisterController = LoadExpenseGrid(this.mExpensesRegisterController, this.gridExpenses);

                // Clearing the remembered job code lets the next new item start without a preset
                // code.
                mNewItemJobCode = null;         //user may want new job code next time...

                RebuildAll();

                //Need to display the first item, the progress...
                if (!mUseTrackingCodeColumnView)
                {
                    this.tabControlItems.SelectedTabPageIndex = 0;
                }

                //Reattach change event handlers to the listbox.
                AttachMasterListChangedEventHandler(gridEmployees);
                AttachMasterListChangedEventHandler(gridExpenses);

                AddBusinessObjectEventHandlers();
            }
            else
            {
                mTimesheet = null;
            }

            SetReadOnly();

			//Set visibility
            gridCostItems.Visible = gridCostItemTotals.Visible = gridEmployees.Visible = gridExpenses.Visible = CanShowGrids;

            this.ForceTabPage((TabPageEx)tabControl1.SelectedTabPage);

            //This is a total hack...but it seems to work.
            gridCostItems.BeginUpdate();
            // Focus moves to row 0 and back to the same row inside Begin/EndUpdate, so the view
            // handles a focus change without the visible selection moving; if the focused row is
            // already 0, both assignments set the same value.
            int currentIndex = gridCostItems.PrimaryView.FocusedRowHandle;
            this.gridCostItems.PrimaryView.FocusedRowHandle = 0;
            this.gridCostItems.PrimaryView.FocusedRowHandle = currentIndex;
            gridCostItems.EndUpdate();
        }

        /// <summary>
        /// Can we show the grids with the current dialog, such that all dependencies are met?
        /// </summary>
        protected override bool CanShowGrids
        {
            get
            {
                // True only for exactly one timesheet: an empty list leaves mTimesheet null, and
                // two or more set multiselect.
                return (mTimesheet != null) && !mIsMultiselect;
            }
        }

        /// <summary>
        /// Marshals the call to determine if the form is dirty or not.
        /// </summary>
        private bool HandleIsRecordDirty(BusinessObject[] businessObjects,
                                          System.Guid[] snapshots)
        {
            // Returns true at the first timesheet that is not disposed and is dirty itself or has
            // dirty children. Disposed records are skipped, and an empty array gives false.
            foreach (Timesheet timesheet in businessObjects)
            {
                if (!timesheet.IsDisposed)
                {
                    if (timesheet.IsDirty || timesheet.HasDirtyChildren)
                    {
                        return (true);
                    }
                }
            }

            return (false);
        }

        /// <summary>
        /// Rewrites the cost item cells in the new precision. The table's change handlers are
        /// removed first so the rewrites do not trigger change handling, and they are restored
        /// afterwards. The employee and expense grids are then rebuilt and the totals refreshed
        /// inside one grid-build count.
        /// </summary>
        private void HandleDecimalPrecisionChanged(object sender, EventArgs e)
        {
            this.mQuantityFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Quantity, FieldFormat.Number);

            //need to remove the event handler
            mCostItemsTable.RowChanged -= this.mCostItemsRowChangedHandler;
            mCostItemsTable.ColumnChanged -= this.mCostItemsColumnChangedHandler;

            //need to just set the two values, the planned and used quantities.
            gridCostItems.BeginUpdate();
            foreach (GridColumn column in gridCostItems.PrimaryView.Columns)
            {
                string fieldName = column.FieldName;

                //We need to catch the empty values in case they are strings and cannot be parsed..
                try
                {
                    // A blank cell, a DBNull value that fails the string cast, or text that cannot
                    // be parsed throws into the empty catch, so that cell keeps its old contents.
                    // For example, "12.5" would become "12.50" under a format of 0.00.
                    double planned = double.Parse((string)mCostItemsTable.Rows[RowPlannedQuantity][fieldName]);
                    mCostItemsTable.Rows[RowPlannedQuantity][fieldName] = planned.ToString(this.mQuantityFormatString);
                }
                catch
                {
                }
                try
                {
                    double used = double.Parse((string)mCostItemsTable.Rows[RowPeriodQuantity][fieldName]);
                    mCostItemsTable.Rows[RowPeriodQuantity][fieldName] = used.ToString(this.mQuantityFormatString);
                }
                catch
                {
                }

				// Columns with a progress record get their cost rows recomputed from the record in
				// its displayed currency: to-date and actual total costs when mIsDisplayTotalCosts
				// is set, otherwise planned and actual unit costs.
				CostItemProgress progress = GetCostItemProgress(fieldName);
                if (progress != null)
                {
                    ICurrency currency = progress.DisplayedCurrency;
                    if (mIsDisplayTotalCosts)
                    {
                        string format = DecimalPrecisionController.GetFormatString(DecimalPrecision.CostSummary, FieldFormat.Number, currency, out IFormatProvider provider);
                        mCostItemsTable.Rows[RowPlannedTotalCost][fieldName] = string.Format(provider, format, CurrencyValue.GetDisplayValue(progress.PlannedToDateTotalCost, currency));
                        mCostItemsTable.Rows[RowPeriodTotalCost][fieldName] = string.Format(provider, format, CurrencyValue.GetDisplayValue(progress.ActualTotalCost, currency));
                    }
                    else
                    {
                        string format = DecimalPrecisionController.GetFormatString(DecimalPrecision.CostSummary, FieldFormat.Number, currency, out IFormatProvider provider);
                        mCostItemsTable.Rows[RowPlannedTotalCost][fieldName] = string.Format(provider, format, CurrencyValue.GetDisplayValue(progress.PlannedUnitCost, currency));
                        mCostItemsTable.Rows[RowPeriodTotalCost][fieldName] = string.Format(provider, format, CurrencyValue.GetDisplayValue(progress.ActualUnitCost, currency));
                    }
                }
                else
                {
                    // Columns without a progress record, such as the new-item column, only have
                    // their existing cost text reparsed and reformatted.
                    string costFormat = DecimalPrecisionController.GetFormatString(mIsDisplayTotalCosts ? DecimalPrecision.CostSummary : DecimalPrecision.CostSummary, FieldFormat.Number);
                    try
                    {
                        double plannedCost = double.Parse((string)mCostItemsTable.Rows[RowPlannedTotalCost][fieldName]);
                        mCostItemsTable.Rows[RowPlannedTotalCost][fieldName] = plannedCost.ToString(costFormat);
                    }
                    catch
                    {
                    }
                    try
                    {
                        double actualCost = double.Parse((string)mCostItemsTable.Rows[RowPeriodTotalCost][fieldName]);
                        mCostItemsTable.Rows[RowPeriodTotalCost][fieldName] = actualCost.ToString(costFormat);
                    }
                    catch
                    {
                    }
                }
            }
            gridCostItems.EndUpdate();

            //restore event handlers
            mCostItemsTable.RowChanged += this.mCostItemsRowChangedHandler;
            mCostItemsTable.ColumnChanged += this.mCostItemsColumnChangedHandler;

            // The two detail grid rebuilds and the totals refresh run inside one
            // Increment/DecrementGridBuildCount pair.
            IncrementGridBuildCount();
            BuildEmployeeTimeGrid( true );
            BuildExpenseDetailsGrid( true );
            
            // The two Build calls above ran with the Number quantity format set at the top; the
            // totals refresh below and later uses see the Currency variant.
            this.mQuantityFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Quantity, FieldFormat.Currency);
            
            RefreshTotals();

            DecrementGridBuildCount();
        }

		public Job Job
		{
			get { return mJob; }
		}

		/// <summary>
		/// When the phase code lookup closes on the value it already holds, and the focused
		/// column's job and phase code resolve to a published cost item with a different ItemUID, a
		/// refresh of that progress record is queued with the published item.
		/// </summary>
		private void HandlePhaseCodeEditorCloseUp(object sender, CloseUpEventArgs e)
		{
			if (gridCostItems.PrimaryView.FocusedColumn != null)
			{
				var progress = GetCostItemProgress(gridCostItems.PrimaryView.FocusedColumn);
				if (progress != null)
				{
					var pci = PublishedCostItemFactory.GetFactory().GetPublishedCostItem(mJob, progress.JobCode, progress.PhaseCode);
					if (pci != null && !Equals(progress.ItemUID, pci.ItemUID))
					{
						var rilue = ((LookUpEdit)gridCostItems.PrimaryView.ActiveEditor).Properties;
						if (rilue != null && rilue.OwnerEdit != null &&
							rilue.OwnerEdit.EditValue != null && !DBNull.Value.Equals(rilue.OwnerEdit.EditValue) &&
							rilue.OwnerEdit.EditValue.Equals(e.Value))
						{
							// The delegate is created once and reused for later queued refreshes.
							if (mRefreshCostItemProgressHandler == null)
							{
								mRefreshCostItemProgressHandler = RefreshCostItemProgress;
							}
							GuiThreadInvoker.BeginInvoke(mRefreshCostItemProgressHandler, progress, pci);
						}
					}
				}
			}
		}

		private void RefreshCostItemProgress(CostItemProgress progress, PublishedCostItem pci)
		{
			// The refresh runs later through the invoker, so it checks that the dialog is still
			// alive before requesting work.
			if (IsAlive)
			{
				RequestWork(progress, "Refresh", null, pci);
			}
		}

		// Fix column panel heights as they change
		private void HandleColumnPanelRowHeightChanged(object sender, System.EventArgs e)
		{
			// Every other view gets the sender's actual header height, so the column headers stay
			// level across the grids.
			GridViewEx view = sender as GridViewEx;
			foreach (GridViewEx otherView in GetOtherViews(view))
			{
				otherView.ColumnPanelRowHeight = view.ActualColumnPanelRowHeight;
			}
		}

		private void HandleShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Don't allow the calculated rows to be edited
			GridViewEx view = sender as GridViewEx;
			// The phase description, planned quantity, planned UM and both total cost rows are
			// display values, so editing is cancelled on those rows in every column.
			if (view.FocusedRowHandle == RowPhaseDescription ||
                view.FocusedRowHandle == RowPlannedQuantity ||
                view.FocusedRowHandle == RowPlannedTotalCost ||
                view.FocusedRowHandle == RowPlannedUM ||
                view.FocusedRowHandle == RowPeriodTotalCost)
			{
				e.Cancel = true;
				return;
			}

            // Only the label rows of the new item column can be edited.
            if ((view.FocusedColumn != null) && (view.FocusedColumn.FieldName == NewItemColumnName) && (view.FocusedRowHandle != RowJobCode) && (view.FocusedRowHandle != RowPhaseCode))
            {
                e.Cancel = true;
            }
		}

		/// <summary>
		/// Only the phase code lookup is handled, recognized by sharing mPhaseCodeEditor's data
		/// source. It is kept in mTempLookUp so the popup and hidden-editor handlers can reach it,
		/// and it is filtered and has its remembered prefix cleared as soon as it is shown.
		/// </summary>
		private void HandleShownEditor(object sender, System.EventArgs e)
		{
			GridViewEx view = sender as GridViewEx;
			if (view.ActiveEditor is LookUpEdit && ((LookUpEdit)view.ActiveEditor).Properties.DataSource.Equals(mPhaseCodeEditor.DataSource))
			{
				mTempLookUp = ((LookUpEdit)gridCostItems.PrimaryView.ActiveEditor).Properties;
				mTempLookUp.QueryPopUp += mQueryPopUpHandler;
				FilterPhaseCodes();
                RefreshPopupFormFilter();
			}
		}

		private void HandleHiddenEditor(object sender, System.EventArgs e)
		{
			// Removes the QueryPopUp subscription added when the editor was shown, so hiding and
			// showing the editor again does not stack handlers.
			if (mTempLookUp != null)
            {
				mTempLookUp.QueryPopUp -= mQueryPopUpHandler;
            }

			//also happens on deletion of a column.
			if (sender == gridCostItems.PrimaryView)
			{
				// Realize that the horizontal scrolling has changed.
				GuiThreadInvoker.BeginInvoke(new System.Windows.Forms.MethodInvoker(ScrollOtherPanelsInSyncWithCostItems));
			}
		}

		private void HandleQueryPopUp(object sender, CancelEventArgs e)
		{
			// The phase codes are filtered again each time the popup is about to open.
			if (mTempLookUp != null)
            {
				FilterPhaseCodes();
            }
		}

		// Synchronize panel scrolling programmatically
		private void ScrollOtherPanelsInSyncWithCostItems()
		{
			// mIsForcedScrollInProgress stops a new sync while a programmatic scroll is already
			// running.
			if (IsAlive && !mIsForcedScrollInProgress)
			{
				ScrollHorizonalSplitterPanel(splitContHorCenter.Panel1);
			}
		}

		/// <summary>
		/// The popup form is a separate member of the LookUpEdit
		/// that treats the filter prefix value as "remembered".
		/// We need to manually override that.
		/// </summary>
		private void RefreshPopupFormFilter()
        {
            // PopupForm is read by reflection. DeclaredOnly limits the search to properties
            // declared on the editor's own runtime type, and the property must be of type
            // PopupLookUpEditForm with no index parameters. If it is not found there, the filter
            // is left unchanged.
            if (mTempLookUp != null && mTempLookUp.OwnerEdit != null)
            {
                PropertyInfo pi = mTempLookUp.OwnerEdit.GetType().GetProperty(
                    "PopupForm", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, typeof(DevExpress.XtraEditors.Popup.PopupLookUpEditForm), new Type[0], null);
                if (pi != null)
                {
                    DevExpress.XtraEditors.Popup.PopupLookUpEditForm popupFilter =
                        pi.GetValue(mTempLookUp.OwnerEdit, null) as DevExpress.XtraEditors.Popup.PopupLookUpEditForm;
                    if (popupFilter != null)
                    {
                        DevExpress.XtraEditors.ListControls.ILookUpDataFilter filter = popupFilter.Filter;
                        if (filter != null)
                        {
                            // A null prefix drops text the user typed earlier, so the popup opens
                            // without applying that old filter.
                            filter.FilterPrefix = null;
                        }
                    }
                }
            }
        }

	}
}
