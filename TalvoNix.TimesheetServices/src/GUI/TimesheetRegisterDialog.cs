/*
 * Shows one job's timesheets in a register grid and ties this form to a
 * TimesheetRegisterController, the shared TimesheetFactory and DialogManager. Init must run before
 * the form loads: it builds the controller and subscribes the handler delegates the constructor
 * stored, and HDDispose later removes those same instances. Closing outside selection mode saves
 * dirty timesheets, hands the close over to TimesheetWarehouseContext for every timesheet dialog
 * of the job and cancels this close. mIsChildDialogLoading is raised while child registers open or
 * filters load, so the view's details-load query asks for all details. Factory refresh
 * notifications are posted back to the UI thread before the grid or status bar is touched.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Reflection;
using System.ComponentModel;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.TimesheetServices.GUI
{
	public class TimesheetRegisterDialog : TimesheetRegisterForm, IRegisterDialog
	{
	
		private Job mJob;
		private TimesheetRegisterController mRegisterController;
		/// <summary>
		/// Each handler is kept in a field so that the delegate added in Init is the same instance
		/// HDDispose removes.
		/// </summary>
		private GridControlEx.ViewLoadedHandler mViewLoadedHandler;
		private RegisterController.BusinessObjectReadOnlyEventHandler mBusinessObjectReadOnlyHandler;
		private RegisterController.OpenBusinessObjectsRequestEventHandler mOpenBusinessObjectsHandler;
		private System.Windows.Forms.FormClosingEventHandler mFormClosingHandler;
		private TimesheetView.IsTimesheetDetaisLoadRequestedHandler mIsTimesheetDetailsLoadRequested;
		private TimesheetFactory.RefreshCompleteHandler mRefreshCompleteHandler;
		private DialogManager.CloseAllDialogsEventHandler mCloseAllDialogsHandler;
		private EventHandler mRefreshRequestedHandler;
		private TimesheetFilterInfo mFilterInfo;
		/// <summary>
		/// True only while OpenChildDialog, OpenChildDialogs, LoadDetails with setFlag, or
		/// SetTimesheetFilter with refreshDetails is running; HandleIsTimesheetDetaisLoadRequested
		/// reads it to force LoadAllDetails.
		/// </summary>
		private bool mIsChildDialogLoading;

		#region Constructors

        /// <summary>
        /// Only creates the delegates; nothing outside the form is subscribed until Init, because
        /// the job and controller are not known yet.
        /// </summary>
        public TimesheetRegisterDialog()
        {
			mViewLoadedHandler = new GridControlEx.ViewLoadedHandler(HandleViewLoaded);
			mBusinessObjectReadOnlyHandler = new RegisterController.BusinessObjectReadOnlyEventHandler(HandleBusinessObjectReadOnly);
			mOpenBusinessObjectsHandler = new RegisterController.OpenBusinessObjectsRequestEventHandler(HandleOpenTimesheetsRequest);
			mFormClosingHandler = new System.Windows.Forms.FormClosingEventHandler(HandleFormClosing);
			mIsTimesheetDetailsLoadRequested = new TimesheetView.IsTimesheetDetaisLoadRequestedHandler(HandleIsTimesheetDetaisLoadRequested);
			mRefreshCompleteHandler = new TimesheetFactory.RefreshCompleteHandler(HandleRefreshComplete);
			mCloseAllDialogsHandler = new DialogManager.CloseAllDialogsEventHandler(HandleCloseAllDialogs);
			mRefreshRequestedHandler = new EventHandler(HandleRefreshRequested);

			// The button passes itself as sender, so HandleFilterTimesheets later calls
			// LoadDetails with setFlag false.
			btnTimesheetFilter.Click += HandleTimesheetFilter;
        }

		#endregion Constructors
	
		#region Methods

		/// <summary>
		/// Init the data Timesheets Register from the TalvoNix.TimesheetServices library
		/// </summary>
		public void Init(Job job)
		{
			mJob = job;
			mRegisterController = new TimesheetRegisterController(job, this, gridTimesheets, false);
			// The filter starts as the controller's; HandleFilterTimesheets and SetTimesheetFilter
			// replace it later.
			mFilterInfo = mRegisterController.TimesheetFilterInfo;
			mRegisterController.AddBusinessObjectReadOnlyHandler(mBusinessObjectReadOnlyHandler);
			mRegisterController.OpenBusinessObjectsRequest += mOpenBusinessObjectsHandler;

			gridTimesheets.ViewLoaded += mViewLoadedHandler;
			// The handler is called directly for the primary view and the first detail view so
			// their columns get adjusted now; ViewLoaded covers views loaded after this point.
			HandleViewLoaded(gridTimesheets.PrimaryView);
			HandleViewLoaded(gridTimesheets.GetDetailView(0));
			this.TimesheetView.IsTimesheetDetaisLoadRequested += mIsTimesheetDetailsLoadRequested;
			TimesheetFactory.GetFactory().RefreshRequested += mRefreshRequestedHandler;
			TimesheetFactory.GetFactory().RefreshComplete += mRefreshCompleteHandler;
			DialogManager.Instance.CloseAllDialogs += mCloseAllDialogsHandler;
			this.FormClosing += mFormClosingHandler;

			FilterForeman();
			// Ascending TimesheetNumber is applied only when the view has no sort already, so an
			// existing sort is kept.
			if (gridTimesheets.PrimaryView.SortedColumns.Count == 0)
			{
				gridTimesheets.PrimaryView.Columns["TimesheetNumber"].SortOrder = ColumnSortOrder.Ascending;
			}
		}

		/// <summary>
		/// The register is opened for a job (DialogManager); the factory is always the timesheets'.
		/// </summary>
		void IRegisterDialog.Init(Job job, BusinessObjectFactory factory)
		{
			// The factory argument is ignored; this dialog always works on TimesheetFactory.
			Init(job);
		}

		#region ActivateSelectionMode
			
		public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
		{
			base.ActivateSelectionMode(allowMultiSelect, filter);
			// Pairs with OnFormClosed, which in selection mode only clears IsAlive instead of
			// removing the job's timesheet instances.
			this.TimesheetView.IsAlive = true;
		}

		#endregion ActivateSelectionMode

		#region SelectedRows

		public override IEditableObject[] SelectedRows 
		{ 
			get
			{
				IEditableObject[] rows = base.SelectedRows;

				//-- Needed for when Timesheet has chosen from a Lookup;
				//--   this will automatically load all the Timesheet's children,
				//--   which are used to update the values in the parent row 
				//--   (specifically it needs the selected Tracking Codes to 
				//--   report Project costs in the Phase Register after save)
				TimesheetFactory.GetFactory().LoadTimesheetChildren(rows);

				return rows;
			}
		}
			
		#endregion SelectedRows
			
		#region SelectedRow

		public override IEditableObject SelectedRow
		{
			get
			{
				IEditableObject selRow = base.SelectedRow;

				//-- Needed for when Timesheet has chosen from a Lookup;
				//--   this will automatically load all the Timesheet's children,
				//--   which are used to update the values in the parent row 
				//--   (specifically it needs the selected Tracking Codes to 
				//--   report Project costs in the Phase Register after save)
				TimesheetFactory.GetFactory().LoadTimesheetChildren(selRow as Timesheet);

				return selRow;
			}
		}
			
		#endregion SelectedRow

		#region HandleTimesheetFilter
            
		private void HandleTimesheetFilter(object sender, EventArgs e)
		{
			HandleFilterTimesheets(sender, null);
		}

		#endregion HandleTimesheetFilter

		/// <summary>
		/// Returns false only when a non-blank operator's string value cannot be converted to the
		/// column's .NET type, e.g. "abc" against an int column makes Convert.ChangeType throw,
		/// while "12" passes. Null conditions, unknown columns, lookup columns (Factory set) and
		/// null values all return true.
		/// </summary>
		private bool HandleIsValidCondition(object sender, Condition condition)
		{
			if (condition != null)
			{
				if (condition.OpType != Condition.OperatorType.BLANK && condition.OpType != Condition.OperatorType.NOT_BLANK)
				{
					string fieldName = condition.FieldName;
					ColumnInfo colInfo = TimesheetFactory.GetFactory().GetColumnInfo(fieldName);
					if (colInfo != null)
					{
						// when column has a DisplayColumnName, get that ColumnInfo
						if (!String.IsNullOrEmpty(colInfo.DisplayColumnName))
						{
							// A column that shows another column's value is validated against the
							// displayed column's type.
							colInfo = TimesheetFactory.GetFactory().GetColumnInfo(colInfo.DisplayColumnName);
						}
						if (colInfo != null && colInfo.Factory == null)     // only optimize regular filtering
						{
							// when value is not the same type as the column (that's it's string, for instance)
							object filterValue = condition.FilterValue;
							if (filterValue != null)
							{
								Type type = colInfo.mDotNetType;
								if (filterValue is string && type != typeof(string))
								{
									try
									{
										Convert.ChangeType(filterValue, type);
									}
									catch
									{
										// the value can't be converted to the column's type
										return false;
									}
								}
							}
						}
					}
				}
			}

			return true;
		}

		private void HandleCloseAllDialogs(object sender, CloseAllDialogsEventArgs e)
		{
			// Reacts only when the library job is being closed or library forms are requested to
			// close.
			if (e.JobCode == "HDLibrary" || e.CloseLibraryForms)
			{
				// CloseReason.None skips the user warning in HandleFormClosing; the handler is
				// then detached so the later real FormClosing does not run the save and cancel a
				// second time.
				HandleFormClosing(this, new System.Windows.Forms.FormClosingEventArgs(System.Windows.Forms.CloseReason.None, false));
				this.FormClosing -= mFormClosingHandler;
			}
		}

		private void HandleIsTimesheetDetaisLoadRequested(TimesheetView view, IsTimesheetDetaisLoadRequestedEventArgs e)
		{
			// All details are requested while a child dialog is loading or while the context
			// reports any register open for the job.
			e.LoadAllDetails = mIsChildDialogLoading || TimesheetWarehouseContext.IsAnyRegisterOpen(mJob, true);
			e.RecordTimesheetUids = TimesheetWarehouseContext.GetRecordTimesheetUids(mJob);
		}
					  
		private void HandleRefreshComplete(TimesheetView view, bool details)
		{
			// BeginInvoke needs a live window handle, so notifications that arrive after disposal
			// or before the handle exists are dropped.
			if (!this.IsDisposed && this.IsHandleCreated)
			{
				BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshStatus));
			}
		}
		
		private void HandleFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Outside selection mode, and only when the context reports timesheet forms open for
			// this job.
			if (!this.IsSelectionModeActive && TimesheetWarehouseContext.IsAnyFormOpen(mJob, true))
			{
				List<System.Windows.Forms.Form> openRecordForms = TimesheetWarehouseContext.GetOpenRecordDialogs(mJob, false);
				if (openRecordForms != null && openRecordForms.Count > 0)
				{
					// The warning is shown only for a user-initiated close, but the save below
					// runs for any close reason.
					if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
					{
						BubbleHelp.Show("ConfirmCloseAllTimesheetForms", UIContent.TimesheetWarehouseCloseWarehouseOtherFormsOpen, null);
					}
					TimesheetFactory.GetFactory().Save(mJob, false, true);
				}

				// This close is cancelled; closing is done later by CloseAllTimesheetDialogs
				// through the message queue, after the handler has returned.
				this.BeginInvoke(new Action<Job>(TimesheetWarehouseContext.CloseAllTimesheetDialogs), mJob);
				e.Cancel = true;
			}
		}

		protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
		{
			// A normal register drops every cached timesheet of the job from the factory; a
			// selection-mode instance only marks its view as no longer alive.
			if (!this.IsSelectionModeActive)
			{
				using (new UserInterface.WaitCursor())
				{
					TimesheetFactory.GetFactory().RemoveAllInstances(mJob, true);
				}
			}
			else
			{
				this.TimesheetView.IsAlive = false;
			}
			// Balances IncrementOpenFormsCount in OnLoad.
			TimesheetFactory.DecrementOpenFormsCount();
			base.OnFormClosed(e);
		}
		
		private void HandleOpenTimesheetsRequest(
			object sender,
			System.Collections.ArrayList businessObjects,
			bool isNew)
		{
			// Null or empty requests are ignored.
			if (businessObjects != null && businessObjects.Count > 0)
			{
				System.Collections.ArrayList unsavedTimesheets = new System.Collections.ArrayList();

				// The first element's type picks the branch, and the foreach then casts every
				// element to that type.
				if (businessObjects[0] is Timesheet)
				{
					foreach (Timesheet timesheet in businessObjects)
					{
						timesheet.LoadChildren();
						// Children are loaded for every timesheet, but new timesheets are never
						// collected as unsaved.
						if (!isNew && (timesheet.IsDirty || timesheet.HasDirtyChildren))
						{
							unsavedTimesheets.Add(timesheet);
						}
					}
				}
				else if (businessObjects[0] is TimesheetDetail)
				{
					foreach (TimesheetDetail detail in businessObjects)
					{
						// A detail counts through its parent timesheet; details without a parent
						// are skipped.
						Timesheet timesheet = detail.Timesheet;
						if (timesheet != null && (timesheet.IsDirty || timesheet.HasDirtyChildren))
						{
							unsavedTimesheets.Add(timesheet);
						}
					}
				}

				// save all unsaved timesheets to register a record before creating a new timesheet form
				if (unsavedTimesheets.Count > 0)
				{
					// Dirty timesheets are saved before their forms are opened.
					TimesheetFactory.GetFactory().Save(mJob, unsavedTimesheets, false, true);
				}

				mRegisterController.OpenBusinessObjectsShort(businessObjects, isNew);
				base.ActionManager.UpdateActionAvailability();
			}
		}

		/// <summary>
		/// Only ever sets readOnly to true, for a timesheet, or a detail's timesheet, that is
		/// displayed in a record; otherwise the value from other handlers stands.
		/// </summary>
		private void HandleBusinessObjectReadOnly(BusinessObject businessObject, ColumnInfo columnInfo, ref bool readOnly)
		{
			Timesheet timesheet = businessObject as Timesheet;
			if (timesheet == null && businessObject is TimesheetDetail)
			{
				timesheet = ((TimesheetDetail)businessObject).Timesheet;
			}
			if (timesheet != null && timesheet.IsDisplayedInRecord)
			{
				readOnly = true;
			}
		}

		private void FilterForeman()
		{
			// Returns without change when Init has not created the controller or no lookup exists
			// for ForemanUID.
			BusinessObjectLookUpController boluc = mRegisterController?.GetBoluc(gridTimesheets.PrimaryView as GridView, TimesheetFactory.GetFactory(), "ForemanUID");
			if (boluc != null)
			{
				Filter memberFilter = new Filter();
				// The foreman lookup lists only rows whose resource type is Employee.
				memberFilter.AddCondition("ActualResourceType", Condition.OperatorType.EQUAL, Employee.ResourceTypeID);

				boluc.RowFilter = memberFilter;
			}
		}

		///	<summary>
		/// 	<para>Called when this instance is being disposed.</para>
		///		<para>Use for releasing resources in addition to <see cref="BeginHDDispose" />.</para>
		///	</summary>
		///	<seealso cref="TalvoNix.UtilityServices.ITalvoNixDisposable.HDDispose()" />
		public override void HDDispose()
		{
			// Repeated calls return at once, so handlers are not removed twice.
			if (IsHDDisposed) return;

			TimesheetView.IsTimesheetDetaisLoadRequested -= mIsTimesheetDetailsLoadRequested;
			DialogManager.Instance.CloseAllDialogs -= mCloseAllDialogsHandler;
			TimesheetFactory.GetFactory().RefreshRequested -= mRefreshRequestedHandler;
			TimesheetFactory.GetFactory().RefreshComplete -= mRefreshCompleteHandler;
			mRegisterController.RemoveBusinessObjectReadOnlyHandler(mBusinessObjectReadOnlyHandler);
			mRegisterController.OpenBusinessObjectsRequest -= mOpenBusinessObjectsHandler;

			base.HDDispose();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Balanced by DecrementOpenFormsCount in OnFormClosed.
			TimesheetFactory.IncrementOpenFormsCount();
			// Warns when the unit-of-measure view mode is anything other than Normal.
			if (AppConfiguration.Instance.UMViewMode != TalvoNix.UtilityServices.Configuration.UnitOfMeasureViewMode.Normal)
			{
				BubbleHelp.Show("TimesheetUnitOfMeasure", UIContent.TimesheetFormUnitOfMeasureIgnore, this);
			}
			RefreshStatus();
		}

		private void HandleViewLoaded(GridViewEx gridView)
		{
			// If there are no groups then remove the column.
			if (GroupFactory.GetFactory().GetBusinessObjectsCount(mJob) == 0)
			{
				GridColumn groupCodeColumn = gridView.Columns.ColumnByFieldName("GroupCode");
				if (groupCodeColumn != null)
				{
					gridView.Columns.Remove(groupCodeColumn);
				}
			}
			GridColumn column = gridView.Columns.ColumnByFieldName("FilterableJobCodes");
			if (column != null)
			{
				// FilterableJobCodes stays in the view but is hidden and kept out of the column
				// customization list.
				column.OptionsColumn.ShowInCustomizationForm = false;
				column.VisibleIndex = -1;
			}
			string[] datesCols = new string[] { "PeriodStart", "PeriodEnd" };
			foreach (string colName in datesCols)
			{
				GridColumn gridCol = gridView.Columns.ColumnByFieldName(colName);
				if (gridCol != null)
				{
					// Both period columns use the configured timesheet date format for display and
					// for editing.
					string format = AppConfiguration.Instance.TimesheetsDateFormat;
					gridCol.ColumnEdit.DisplayFormat.FormatString = format;
					gridCol.ColumnEdit.EditFormat.FormatString = format;
				}
			}
			GridColumn currencyUid = gridView.Columns.ColumnByFieldName("CurrencyUID");
			if (currencyUid != null)
			{
				// Currency cannot be sorted or filtered from the grid.
				currencyUid.OptionsColumn.AllowSort = DefaultBoolean.False;
				currencyUid.OptionsFilter.AllowFilter = false;
			}
		}

		private void menuItemEmployeeTime_Click(object sender, TalvoNix.JobServices.BusinessObjectActionEventArgs e)
		{
			OpenChildDialog(EmployeeTimeFactory.GetFactory());
		}
		private void menuItemTimesheetExpenses_Click(object sender, TalvoNix.JobServices.BusinessObjectActionEventArgs e)
		{
			OpenChildDialog(TimesheetExpenseFactory.GetFactory());
		}
		internal void OpenChildDialog(BusinessObjectFactory childFactory)
		{
			using (new UserInterface.WaitCursor())
			{
				// Set before the refresh so a details-load query raised while the child register
				// opens loads all details; cleared once it is shown.
				mIsChildDialogLoading = true;
				// Timesheets are refreshed only when their details are not loaded yet.
				if (!this.TimesheetView.AreTimesheetDetailsLoaded)
				{
					RefreshTimesheets();
				}
				DialogManager.Instance.ShowRegisterDialog(mJob, childFactory);
				mIsChildDialogLoading = false;
			}
		}
		internal void OpenChildDialogs(ICollection<BusinessObjectFactory> childFactories)
		{
			if (childFactories != null && childFactories.Count > 0)
			{
				using (new UserInterface.WaitCursor())
				{
					mIsChildDialogLoading = true;
					if (!this.TimesheetView.AreTimesheetDetailsLoaded)
					{
						RefreshTimesheets();
					}
					foreach (BusinessObjectFactory childFactory in childFactories)
					{
						DialogManager.Instance.ShowRegisterDialog(mJob, childFactory);
					}
					mIsChildDialogLoading = false;
				}
			}
		}

		private void RefreshTimesheets()
		{
			if (this.TimesheetView != null)
			{
				using (new UserInterface.WaitCursor())
				{
					this.TimesheetView.RefreshList();
				}
				base.ActionManager.UpdateActionAvailability();
			}
		}
		
		private void HandleRefreshRequested(object sender, EventArgs e)
		{
			// Posted through GuiThreadInvoker so RefreshTimesheets runs on the UI thread.
			GuiThreadInvoker.BeginInvoke(new System.Windows.Forms.MethodInvoker(RefreshTimesheets));
		}

		private void HandleRefresh(object sender, EventArgs e)
		{
			RefreshTimesheets();
		}

		private void HandleFilterTimesheets(object sender, BusinessObjectActionEventArgs e)
		{
			bool filterChanged = false;
			// The dialog opens with the current filter; on OK the result replaces mFilterInfo even
			// when the dialog reports no change.
			using (TimesheetJobFilterDialog dlg = new TimesheetJobFilterDialog(mJob, mFilterInfo))
			{
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					mFilterInfo = dlg.GetFilterInfo();
					// SaveAsDefault persists the filter; IsChanged only marks the warehouse
					// context as changed.
					if (dlg.SaveAsDefault)
					{
						mFilterInfo.Save();
					}
					if (dlg.IsChanged)
					{
						TimesheetWarehouseContext.WasChanged = true;
					}
					filterChanged = true;
				}
			}
			if (filterChanged)
			{
				// force reloads regardless of loaded state; the flag is set only when called with
				// a null sender, as ChangeFilterSettings does.
				LoadDetails(true, sender == null);
			}
		}

		private void LoadDetails(bool force, bool setFlag)
		{
			// Without force, the filter is applied only when details are not loaded yet.
			if (force || !this.TimesheetView.AreTimesheetDetailsLoaded)
			{
				try
				{
					if (setFlag) { mIsChildDialogLoading = true; }
					SetTimesheetFilter(mFilterInfo);
				}
				finally
				{
					// The flag is cleared in finally so a failing SetTimesheetFilter cannot leave
					// it set.
					if (setFlag) { mIsChildDialogLoading = false; }
				}
			}
		}

		internal static void ChangeFilterSettings(bool silent)
		{
			// Does nothing unless the HDLibrary job loads.
			if (Job.LoadJob("HDLibrary", true, false, false) != null)
			{
				Job job = JobFactory.LibraryJob;
				// An open library register is reused: non-silent runs its filter dialog, silent
				// applies its current filter only if details are not loaded.
				TimesheetRegisterDialog dialog = DialogManager.Instance.GetRegisterDialog(job, TimesheetFactory.GetFactory()) as TimesheetRegisterDialog;
				if (dialog != null && !dialog.IsDisposed)
				{
					if (!silent)
					{
						dialog.HandleFilterTimesheets(null, null);
					}
					else
					{
						dialog.LoadDetails(false, true);
					}
				}
				else
				{
					// With no open register, the saved filter is restored; in non-silent mode
					// Cancel sets info to null and nothing is fetched.
					TimesheetFilterInfo info = TimesheetFilterInfo.Restore();
					if (!silent)
					{
						using (TimesheetJobFilterDialog dlg = new TimesheetJobFilterDialog(job, info))
						{
							if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							{
								info = dlg.GetFilterInfo();
								if (dlg.SaveAsDefault)
								{
									info.Save();
								}
								if (dlg.IsChanged)
								{
									TimesheetWarehouseContext.WasChanged = true;
								}
							}
							else
							{
								info = null;
							}
						}
					}
					if (info != null)
					{
						// Fetches the library job's timesheets into the factory, sorted by
						// descending TimesheetNumber.
						TimesheetFactory.GetFactory().GetTimesheetData(job, null, info, "TimesheetNumber DESC", Guid.Empty, true);
					}
				}
			}
		}

		internal void SetTimesheetFilter(TimesheetFilterInfo info)
		{
			SetTimesheetFilter(info, null, false);
		}

		/// <summary>
		/// Does nothing before Init, when there is no view.
		/// </summary>
		internal void SetTimesheetFilter(TimesheetFilterInfo info, FilterComposite filter, bool refreshDetails)
		{
			if (this.TimesheetView != null)
			{
				mFilterInfo = info;
				using (new WaitCursor())
				{
					// BeginUpdate/EndUpdate group the filter assignment and TotalFilter change
					// into one grid update.
					gridTimesheets.BeginUpdate();
					if (refreshDetails) { mIsChildDialogLoading = true; }
					this.TimesheetView.TimesheetFilterInfo = mFilterInfo;
					if (filter != null)
					{
						// A null filter keeps the grid's current TotalFilter.
						gridTimesheets.PrimaryView.TotalFilter = filter;
					}
					if (refreshDetails) { mIsChildDialogLoading = false; }
					gridTimesheets.EndUpdate();
				}
			}
		}

		internal TimesheetFilterInfo GetTimesheetFilterInfo()
		{
			// Returns null before Init, when there is no view.
			if (this.TimesheetView == null) return null;
			return this.TimesheetView.TimesheetFilterInfo;
		}

		internal FilterComposite GetFilter()
		{
			return gridTimesheets.PrimaryView.TotalFilter;
		}

		#endregion Methods

		#region Properties

		private TimesheetView TimesheetView
		{
			// Null until Init creates the controller, or when the controller's view is not a
			// TimesheetView.
			get { return mRegisterController?.View as TimesheetView; }
		}

		#region RefreshStatus
		
		private void RefreshStatus()
		{
			// Dereferences TimesheetView without a check, so Init must have run before OnLoad
			// calls this.
			status.UpdateStatus(DateTime.Now, this.TimesheetView.IsMaxNumberOfTimesheetsExceeded, this.TimesheetView.MaxTimesheetCount, "TWMCE");
		}
		
		#endregion RefreshStatus

		#endregion Properties

    }
}
