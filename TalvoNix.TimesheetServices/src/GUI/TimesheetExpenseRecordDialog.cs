/*
 * Edits a single timesheet expense and shows its cost details for each cost-item or account
 * progress row on the same timesheet, with one tab per progress row. Init attaches the dialog to
 * the main record controller and builds a child detail controller and a cost category tree.
 * Selecting a tab loads that tab's expense detail into both of them, creating the detail if it
 * does not yet exist. Factory change events, timesheet status updates, unit-of-measure mode
 * changes and display currency changes all rebuild the tabs or refresh the costs. Work that can
 * arrive off the GUI thread is re-posted through GuiThreadInvoker.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraTab;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.TimesheetServices.GUI
{
	public class TimesheetExpenseRecordDialog :
		TimesheetExpenseRecordForm,
		IRecordDialog,
		ICostChangedHandler,
		INavigableRecord
	{
		/// <summary>
		/// Main controller for the expense records; it is stored only on the first Init call and
		/// kept for the life of the dialog.
		/// </summary>
		private RecordDialogController mRecordDialogController;
		/// <summary>
		/// Child controller for the single expense detail of the selected tab, registered under the
		/// main controller's undo controller.
		/// </summary>
		private RecordDialogController mDetailRecordDialogController;
		private Job mJob;
		private Job[] mJobArray;
		private CostCategoryTreeController mCostTreeController;
		private Timesheet mTimesheet;
		/// <summary>
		/// Handler delegates are kept in fields so the same instances can be detached in Init and
		/// HandleFormAboutToClose.
		/// </summary>
		private EventHandler mFormAboutToCloseHandler;
		private EventHandler mBusinessObjectsSetHandler;
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mBusinessObjectsChangedHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mTimesheetsUpdatedHandler;
		private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> mUnitOfMeasureViewModeUpdatedHandler;
		private EventHandler<CurrentDisplayCurrencyChangedEventArgs> mCurrentDisplayCurrencyChangedHandler;
		private EventHandler mControlsUpdatedHandler;
		/// <summary>
		/// True only while the first Init runs; factory, configuration and tab subscriptions and
		/// property bindings are set up once, on that call.
		/// </summary>
		private bool mIsFirstTime = true;

		public TimesheetExpenseRecordDialog() : base()
		{
			mFormAboutToCloseHandler = HandleFormAboutToClose;
			mBusinessObjectsSetHandler = HandleBusinessObjectsSet;
			mBusinessObjectsChangedHandler = HandleBusinessObjectsChanged;
			mTimesheetsUpdatedHandler = HandleTimesheetsUpdated;
			mUnitOfMeasureViewModeUpdatedHandler = HandleUnitOfMeasureViewModeUpdated;
			mCurrentDisplayCurrencyChangedHandler = HandleCurrentDisplayCurrencyChanged;
			mControlsUpdatedHandler = HandleControlsUpdated;
		}

		public void Init(RecordDialogController controller)
		{
			// On a later call, the controller argument is not stored. The existing controller's
			// three handlers are detached and then attached again, so each is attached only once.
			mIsFirstTime = mRecordDialogController == null;

			if (!mIsFirstTime)
			{
				mRecordDialogController.FormAboutToClose -= mFormAboutToCloseHandler;
				mRecordDialogController.BusinessObjectsSet -= mBusinessObjectsSetHandler;
				mRecordDialogController.ControlsUpdated -= mControlsUpdatedHandler;
			}
			else
			{
				mRecordDialogController = controller;
			}

			mRecordDialogController.FormAboutToClose += mFormAboutToCloseHandler;
			mRecordDialogController.BusinessObjectsSet += mBusinessObjectsSetHandler;
			mRecordDialogController.ControlsUpdated += mControlsUpdatedHandler;

			mJob = mRecordDialogController.Job;
			mJobArray = mRecordDialogController.JobArray;
			// Null when there are no expenses; tab building and read-only checks then treat the
			// dialog as having no timesheet.
			mTimesheet = FirstExpense?.Timesheet;

			if (mIsFirstTime)
			{
				TimesheetExpenseFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mBusinessObjectsChangedHandler);
				TimesheetExpenseDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mBusinessObjectsChangedHandler);
				CostItemProgressFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mBusinessObjectsChangedHandler);
				TimesheetFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, mTimesheetsUpdatedHandler);

				mRecordDialogController.BindControlToProperty(lblTimesheetNumber, "TimesheetNumber");
				mRecordDialogController.BindControlToProperty(rbAdHoc, "IsAdHocExpense");
				mRecordDialogController.BindControlToProperty(rbCostItem, "IsCostItemOrAccountExpense");
				mRecordDialogController.BindControlToProperty(rbResource, "IsResourceExpense");
				mRecordDialogController.BindControlToProperty(txtNotes, "Note");
				mRecordDialogController.BindControlToProperty(txtDescription, "Description");
				mRecordDialogController.BindControlToProperty(lkupResource, "ResourceUID");
				mRecordDialogController.BindControlToProperty(lblResourceDescription, "ResourceDescription");
				mRecordDialogController.BindControlToProperty(lkupSeller, "ContactUID");
				mRecordDialogController.BindControlToProperty(lkupTag1, "UserTag1UID", lblTag1);
				mRecordDialogController.BindControlToProperty(lkupTag2, "UserTag2UID", lblTag2);
				mRecordDialogController.BindControlToProperty(lkupTag3, "UserTag3UID", lblTag3);

				tabItems.SelectedPageChanged += HandleSelectedTabIndexChanged;

				AppConfiguration.Instance.UnitOfMeasureViewModeUpdated += mUnitOfMeasureViewModeUpdatedHandler;
				AppConfiguration.Instance.CurrentDisplayCurrencyChanged += mCurrentDisplayCurrencyChangedHandler;
			}

			// The detail controller and cost tree are built once and reused on later Init calls.
			if (mDetailRecordDialogController == null)
			{
				mDetailRecordDialogController = new RecordDialogController(mJob, expenseControl, TimesheetExpenseDetailFactory.GetFactory(), typeof(TimesheetExpenseDetail));
				mRecordDialogController.UndoController.AddChildController(mDetailRecordDialogController);

				mDetailRecordDialogController.BindControlToProperty(expenseControl.chkBillable, "IsBillable");
				mDetailRecordDialogController.BindControlToProperty(expenseControl.chkIgnoreAccrual, "IgnoreAccrual");
				mDetailRecordDialogController.BindControlToProperty(expenseControl.txtQuantity, "Quantity");
				mDetailRecordDialogController.BindControlToProperty(expenseControl.lkupUM, "UnitOfMeasureUID");
				mDetailRecordDialogController.BindControlToProperty(expenseControl.lblUnitCost, "UnitCost");
				mDetailRecordDialogController.BindControlToProperty(expenseControl.lblTotalExpense, "TotalCost");
				mDetailRecordDialogController.BindControlToProperty(expenseControl.lkupCurrency, "CurrencyUID");
			}

			// Clears the detail controller so it holds no stale detail until a tab is chosen and
			// HandleSelectedTabIndexChanged loads one.
			mDetailRecordDialogController.SetBusinessObjects(new ArrayList(), false);

			if (mCostTreeController == null)
			{
				mCostTreeController = new CostCategoryTreeController(mJob, expenseControl.costTreeControl, this);
				mCostTreeController.ShowUnitCosts = true;
				mCostTreeController.ShowTotalCosts = true;
				mCostTreeController.ShowScales = false;
				mCostTreeController.ShowRates = false;
				mCostTreeController.ShowSubjectCosts = false;
				mCostTreeController.SetColumnCaption("TotalCost", UIContent.CostCategoryTreeControllerCaptionTotalCostLong);
			}

			AddRemoveCostsInfo();
			SetupItemTabs();

			// Forces a layout pass after grpCosts may have been added or removed.
			OnResize(EventArgs.Empty);
		}

		private void SetCategoryTreeReadOnly()
		{
			// Unit and total cost columns become read-only once the timesheet is no longer
			// pending; with no timesheet they stay editable.
			bool status = mTimesheet != null && !mTimesheet.IsPending;
			mCostTreeController.SetColumnReadOnly("UnitCost", status);
			mCostTreeController.SetColumnReadOnly("TotalCost", status);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Paired with DecrementOpenFormsCount in HandleFormAboutToClose.
			TimesheetFactory.IncrementOpenFormsCount();

			if (AppConfiguration.Instance.UMViewMode != 0)
			{
				BubbleHelp.Show("TimesheetUnitOfMeasure",
					UIContent.TimesheetFormUnitOfMeasureIgnore, this);
			}
		}

		/// <summary>
		/// Shows the item code description of the selected tab's detail, or blank when there is
		/// none. Reading CurrentExpenseDetail can create that detail.
		/// </summary>
		private void SetItemCodeDescription()
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(SetItemCodeDescription));
				}
				else
				{
					TimesheetExpenseDetail expenseDetail = CurrentExpenseDetail;
					lblItemCodeDescription.Text = expenseDetail != null ? expenseDetail.ItemCodeDescription : string.Empty;
				}
			}
		}

		/// <summary>
		/// Hides the costs group in multi-edit, where no single expense's costs apply, and adds it
		/// back for single edits.
		/// </summary>
		private void AddRemoveCostsInfo()
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(AddRemoveCostsInfo));
				}
				else
				{
					if (mRecordDialogController.IsMultiEdit && Contains(grpCosts))
					{
						Controls.Remove(grpCosts);
					}
					else if (!mRecordDialogController.IsMultiEdit && !Controls.Contains(grpCosts))
					{
						Controls.Add(grpCosts);
					}
				}
			}
		}

		private ArrayList Expenses => mRecordDialogController.GetBusinessObjects();

		private TimesheetExpense FirstExpense
		{
			get
			{
				ArrayList list = Expenses;
				return list == null || list.Count == 0 ? null : (TimesheetExpense)list[0];
			}
		}

		/// <summary>
		/// Rebuilds the tabs from the timesheet's non-empty progress rows and tries to keep the tab
		/// that was selected before. Multi-edit leaves the tabs untouched.
		/// </summary>
		private void SetupItemTabs()
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(SetupItemTabs));
				}
				else if (!mRecordDialogController.IsMultiEdit)
				{

					tabItems.SuspendLayout();

					CostItemProgress ci = CurrentCostItemProgress;
					// The selected progress UID is captured before the pages are cleared, because
					// clearing them loses the selection.
					Guid selectedCI = ci != null ? ci.UID : Guid.Empty;

					tabItems.TabPages.Clear();

					if (mTimesheet != null)
					{
						bool isMultiJob = mTimesheet.IsMultiJob;
						TabPageEx selectedTab = null;

						ArrayList progressList = new(
							CostItemProgressFactory.GetFactory().GetBusinessObjects(mJob, "TimesheetUID", mTimesheet.UID));
						// Sorted with the same comparer as TimesheetRecordDialog, so the tab order
						// follows that dialog's ordering.
						progressList.Sort(TimesheetRecordDialog.CostItemProgressComparer.Instance);

						foreach (CostItemProgress progress in progressList)
						{
							if (!progress.IsEmpty)
							{
								TabPageEx page = CreateItemTab(progress, isMultiJob);
								if (selectedTab == null && Equals(progress.UID, selectedCI))
								{
									selectedTab = page;
								}
								tabItems.TabPages.Add(page);
							}
						}

						if (selectedTab != null)
						{
							// The handler is detached while the saved tab is reselected, so the
							// detail load happens only once, through the explicit call below.
							tabItems.SelectedPageChanged -= HandleSelectedTabIndexChanged;
							tabItems.SelectedTabPage = selectedTab;
							tabItems.SelectedPageChanged += HandleSelectedTabIndexChanged;
						}
					}

					tabItems.ResumeLayout();

					// Always loads the detail for whichever tab ends up selected, including when
					// no tab matched the earlier selection.
					HandleSelectedTabIndexChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Tag holds the progress UID, which CurrentCostItemProgress casts back to a Guid to look
		/// up the row. For example, a multi-job timesheet with job code A12 and phase code 3.1
		/// gives "A12 - " followed by the cost item or account prefix and " 3.1".
		/// </summary>
		private TabPageEx CreateItemTab(CostItemProgress progress, bool isMultiJob)
		{
			TabPageEx page = new() { Name = "tp" + progress.UID, Tag = progress.UID };
			page.Text = isMultiJob ?
					$"{progress.JobCode} - {(progress.IsCostItem ? UIContent.TimesheetExpenseRecordTabPrefixCostItem : UIContent.TimesheetExpenseRecordTabPrefixAccount)} {progress.PhaseCode}" :
					$"{(progress.IsCostItem ? UIContent.TimesheetExpenseRecordTabPrefixCostItem : UIContent.TimesheetExpenseRecordTabPrefixAccount)} {progress.PhaseCode}";
			page.Tooltip = progress.Description;
			return page;
		}

		/// <summary>
		/// Runs when the main controller loads a new set of expenses. It refreshes the job and
		/// timesheet, clears the detail controller, then rebuilds the costs group and the tabs.
		/// </summary>
		protected void HandleBusinessObjectsSet(object sender, EventArgs e)
		{
			if (mRecordDialogController != null)
			{
				mJob = mRecordDialogController.Job;
				mJobArray = mRecordDialogController.JobArray;
			}

			mTimesheet = FirstExpense?.Timesheet;

			mDetailRecordDialogController.SetBusinessObjects(new ArrayList(), false);

			AddRemoveCostsInfo();
			SetupItemTabs();
		}

		/// <summary>
		/// Undoes every subscription made in Init and OnLoad. The factory handlers are removed with
		/// the current mJob, which must be the job they were added with.
		/// </summary>
		private void HandleFormAboutToClose(object sender, EventArgs e)
		{
			TimesheetFactory.DecrementOpenFormsCount();

			AppConfiguration.Instance.UnitOfMeasureViewModeUpdated -= mUnitOfMeasureViewModeUpdatedHandler;
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= mCurrentDisplayCurrencyChangedHandler;

			mRecordDialogController.FormAboutToClose -= mFormAboutToCloseHandler;
			mRecordDialogController.BusinessObjectsSet -= mBusinessObjectsSetHandler;
			mRecordDialogController.ControlsUpdated -= mControlsUpdatedHandler;

			if (mBusinessObjectsChangedHandler != null)
			{
				TimesheetExpenseFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mBusinessObjectsChangedHandler);
				TimesheetExpenseDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mBusinessObjectsChangedHandler);
				CostItemProgressFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mBusinessObjectsChangedHandler);
			}

			if (mTimesheetsUpdatedHandler != null)
			{
				TimesheetFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mTimesheetsUpdatedHandler);
			}
		}

		/// <summary>
		/// Runs on the GUI thread, re-posting itself if needed. Only changes to this timesheet's
		/// non-empty progress rows rebuild the tabs. Updates to a listed expense refresh the item
		/// code description and the costs, and updates to the selected detail refresh the costs
		/// only.
		/// </summary>
		private void HandleBusinessObjectsChanged(BusinessObjectsChangedEventArgs e)
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(mBusinessObjectsChangedHandler, e);
				}
				else if (FirstExpense != null)
				{
					bool updateDetails = false;
					bool updateTabs = false;
					bool updateCurrentDetails = false;

					bool createdItemProgress = false;
					bool deletedItemProgress = false;
					bool updatedItemProgress = false;

					// Each of the three scans stops at its first matching progress row, because
					// one match is enough to rebuild the tabs.
					if (mTimesheet != null && e.Factory.Equals(CostItemProgressFactory.GetFactory()))
					{
						foreach (object obj in e.CreatedArgsList)
						{
							if (((BusinessObjectCreatedEventArgs)obj).CreatedObject is CostItemProgress progress)
							{
								if (!progress.IsEmpty && Equals(progress.TimesheetUID, mTimesheet.UID))
								{
									createdItemProgress = true;
									break;
								}
							}
						}

						foreach (object obj in e.DeletedArgsList)
						{
							if (((BusinessObjectDeletedEventArgs)obj).DeletedObject is CostItemProgress progress)
							{
								if (!progress.IsEmpty && Equals(progress.TimesheetUID, mTimesheet.UID))
								{
									deletedItemProgress = true;
									break;
								}
							}
						}

						foreach (object obj in e.UpdatedArgsList)
						{
							if (((BusinessObjectUpdatedEventArgs)obj).UpdatedObject is CostItemProgress progress)
							{
								if (!progress.IsEmpty && Equals(progress.TimesheetUID, mTimesheet.UID))
								{
									updatedItemProgress = true;
									break;
								}
							}
						}
					}

					if (e.UpdatedArgsList.Count > 0)
					{
						ArrayList expenseList = Expenses;
						TimesheetExpenseDetail detail = CurrentExpenseDetail;

						foreach (BusinessObjectUpdatedEventArgs obj in e.UpdatedArgsList)
						{
							TimesheetExpense expense = obj.UpdatedObject as TimesheetExpense;
							TimesheetExpenseDetail expenseDetail = obj.UpdatedObject as TimesheetExpenseDetail;

							// An updated object counts as either an expense or a detail, not both,
							// and the loop stops once both flags are set.
							if (!updateTabs && expense != null && expenseList.Contains(expense))
							{
								updateTabs = true;
							}
							else if (!updateDetails && expenseDetail != null && expenseDetail.Equals(detail))
							{
								updateDetails = true;
							}
							if (updateTabs && updateDetails)
							{
								break;
							}
						}
					}

					if (createdItemProgress || deletedItemProgress || updatedItemProgress)
					{
						SetupItemTabs();
					}
					if (updateTabs)
					{
						SetItemCodeDescription();
					}
					if (updateTabs || updateDetails)
					{
						UpdateCostDetails();
					}
				}
			}
		}

		/// <summary>
		/// Looks for a status change on this dialog's own timesheet, compared by reference, and
		/// re-posts RefreshReadOnly to the GUI thread. Exceptions are logged, so none reach the
		/// factory raising the event.
		/// </summary>
		private void HandleTimesheetsUpdated(BusinessObjectsUpdatedEventArgs arg)
		{
			try
			{
				foreach (BusinessObjectUpdatedEventArgs ts in arg.UpdatedArgsList)
				{
					if (ts.IsChanged("TimesheetStatusUID") && ts.UpdatedObject == mTimesheet)
					{
						GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshReadOnly));
						break;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}
		}

		/// <summary>
		/// Once the timesheet has left the pending state, cancel is disabled and the controls are
		/// redrawn through UpdateControlGUI.
		/// </summary>
		private void RefreshReadOnly()
		{
			if (IsAlive && mTimesheet != null && !mTimesheet.IsPending)
			{
				mRecordDialogController.IsCancelSupported = false;
				mRecordDialogController.UpdateControlGUI(null);
			}
		}

		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			// Currency changes for other jobs are ignored. With no job, only an event with a null
			// job code passes.
			if (e.JobCode != mJob?.Code)
			{
				return;
			}

			UpdateCostDetails();
		}

		private void HandleUnitOfMeasureViewModeUpdated(object sender, UnitOfMeasureViewModeUpdatedEventArgs e)
		{
			UpdateCostDetails();
		}

		private void HandleControlsUpdated(object sender, EventArgs e)
		{
			OnResize(e);
		}

		/// <summary>
		/// Also called directly, with null arguments, from SetupItemTabs. It loads the selected
		/// tab's detail, which is an empty list if there is none, into the detail controller and
		/// the cost tree, then reapplies read-only columns.
		/// </summary>
		private void HandleSelectedTabIndexChanged(object sender, EventArgs e)
		{
			ArrayList expenseDetailList = CurrentExpenseDetails;

			SetItemCodeDescription();
			mDetailRecordDialogController.SetBusinessObjects(expenseDetailList, false);
			mCostTreeController.SetCostItems(expenseDetailList);
			SetCategoryTreeReadOnly();
		}

		/// <summary>
		/// Null in multi-edit, with no expenses, with no tabs, or when the selected tab's progress
		/// row is missing or empty.
		/// </summary>
		private CostItemProgress CurrentCostItemProgress
		{
			get
			{
				CostItemProgress progress = null;
				if (IsAlive)
				{
					if (!mRecordDialogController.IsMultiEdit)
					{
						if (FirstExpense != null)
						{
							TabPageEx page = tabItems.TabPages.Count > 0 ? (TabPageEx)tabItems.SelectedTabPage : null;
							if (page != null)
							{
								progress = (CostItemProgress)
									CostItemProgressFactory.GetFactory().GetBusinessObject(mJob, (Guid)page.Tag);
								if (progress != null && progress.IsEmpty)
								{
									progress = null;
								}
							}
						}
					}
				}
				return progress;
			}
		}

		/// <summary>
		/// When the selected progress row has no detail yet, reading this property creates one
		/// through a work request. It also pushes an undo request that deletes the new detail,
		/// linked to the creating request by UID, so undo can remove it.
		/// </summary>
		private TimesheetExpenseDetail CurrentExpenseDetail
		{
			get
			{
				TimesheetExpenseDetail detail = null;
				CostItemProgress progress = CurrentCostItemProgress;
				if (progress != null)
				{
					detail = TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetail(mJob, FirstExpense, progress);
					if (detail == null)
					{
						NetworkServices.Common.IRequest request = BusinessObjectFactory.GetWorkRequest(mJobArray,
							TimesheetExpenseDetailFactory.GetFactory(), nameof(TimesheetExpenseDetailFactory.CreateTimesheetExpenseDetail), false, true, true, false, "Enter new expense row", null, new object[] { mJob, FirstExpense, progress });
						detail = (TimesheetExpenseDetail)BusinessObjectFactory.RequestWorkCommon(request);

						NetworkServices.Common.IRequest undo = BusinessObjectFactory.GetWorkRequest(mJobArray,
							detail, nameof(BusinessObject.Delete), false, true, true, false, "Delete expense row", null);
						((IBusinessObjectRequestData)undo.Data).UndoOfRequestUID = request.UID;
						mRecordDialogController.UndoController.Push(undo);
					}
				}
				return detail;
			}
		}

		/// <summary>
		/// A list of zero or one detail, in the form SetBusinessObjects and SetCostItems take.
		/// </summary>
		private ArrayList CurrentExpenseDetails
		{
			get
			{
				ArrayList list = new();
				TimesheetExpenseDetail detail = CurrentExpenseDetail;
				if (detail != null)
				{
					list.Add(detail);
				}
				return list;
			}
		}

		private void UpdateCostDetails()
		{
			if (IsAlive)
			{
				if (!GuiThreadInvoker.InvokeRequired)
				{
					// The focused control is saved and refocused because reloading the cost tree
					// can move focus away from it.
					Control activeControl = ActiveControl != null && ActiveControl.Focused ? ActiveControl : null;
					mCostTreeController.SetCostItems(CurrentExpenseDetails);
					activeControl?.Focus();
				}
				else
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(UpdateCostDetails));
				}
			}
		}

		/// <summary>
		/// Called from the cost tree when a cost cell is edited. It sends the category index, the
		/// new amount and whether the unit cost column was edited, where false means total cost, to
		/// SetCostAmount, then marks the record dirty.
		/// </summary>
		public void HandleCostChanged(object sender, CostChangedEventArgs e)
		{
			TimesheetExpenseDetail expenseDetail = CurrentExpenseDetail;
			if (expenseDetail != null)
			{
				BusinessObjectFactory.RequestWork(mJobArray, expenseDetail, nameof(TimesheetExpenseDetail.SetCostAmount), false, true, null,
					e.CostCategory.Index, e.NewCost, e.ColumnName == "UnitCost");
				mRecordDialogController.SetRecordDirty();
			}
		}
	}
}
