/*
 * Holds the setup and cached-data side of a timesheet record dialog: layout constants,
 * per-instance state, stored event handler delegates, the Init routine that attaches a
 * RecordDialogController, and a sorted cache of cost item progress records. The constructor
 * creates the handler delegates once, so the same instances can later be both subscribed and
 * removed. Init can run more than once. Its first call binds controls, builds the employee and
 * expense register grids, hooks business object events and creates the cell style controllers.
 * Later calls only move the controller subscriptions and refresh the job, timesheet, read-only
 * state and grid visibility. Currency change events end in the decimal precision handler after the
 * expense currency is marked dirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.TimesheetServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.TimesheetServices.GUI
{
	/// <summary>
	/// TimesheetRecordDialog contains the dialog to activate the Timesheet Record.
	/// </summary>
	public partial class TimesheetRecordDialog : TimesheetRecordForm, IRecordDialog, INavigableRecord
	{
		#region Class Data
		/// <summary>
		/// Nine header captions, one per Row* constant below; the index is the constant's value.
		/// For example, RowPlannedQuantity (3) reads "Qty" and RowPeriodTotalCost (7) reads "Period
		/// $". The description row (2) and the unit of measure row (4) have empty captions.
		/// </summary>
		private static readonly string[] RowHeaders = { "Code", "Code", "", "Qty", "", "Qty", "Plan $", "Period $", "Comments" };

		/// <summary>
		/// The per-user layout file lives under the user app data folder. The default on the next
		/// line has the same file name but lives under the common app data folder, so the two paths
		/// differ only by folder.
		/// </summary>
		private static readonly string mLayoutFilePath = System.IO.Path.Combine(Application.UserAppDataPath, "TimesheetLayout.xml");
		private static readonly string mDefaultLayoutFilePath = System.IO.Path.Combine(Application.CommonAppDataPath, "TimesheetLayout.xml");
		private static readonly string DeleteColumnMenu = LocalizedStrings.DeleteCostItemProgressTransactions;
		/// <summary>
		/// Prefixes used to form cost item column names, one per kind of value: standard, overtime,
		/// double time, billable, quantity, unit cost and total expense.
		/// </summary>
		private const string StandardTimeColumnPrefix = "ST";
		private const string OvertimeColumnPrefix = "OT";
		private const string DoubleTimeColumnPrefix = "DT";
		private const string BillableColumnPrefix = "BL";
		private const string QuantityColumnPrefix = "QY";
		private const string UnitCostColumnPrefix = "UC";
		private const string TotalExpenseColumnPrefix = "TE";

		/// <summary>
		/// Row indices used to read RowHeaders; keep them in step with that array's order and
		/// length.
		/// </summary>
		private const int RowJobCode = 0;
		private const int RowPhaseCode = 1;
		private const int RowPhaseDescription = 2;
		private const int RowPlannedQuantity = 3;
		private const int RowPlannedUM = 4;
		private const int RowPeriodQuantity = 5;
		private const int RowPlannedTotalCost = 6;
		private const int RowPeriodTotalCost = 7;
		private const int RowComment = 8;

		private static readonly string NewItemColumnName = LocalizedStrings.AddNewCostItem;
		/// <summary>
		/// Lists five of the seven prefixes declared above: UC and TE are not included, so any code
		/// that loops over this array does not visit those two.
		/// </summary>
		private static readonly string[] AllColumnPrefixes = new string[] { "ST", "OT", "DT", "BL", "QY" };

		/// <summary>
		/// Static, so one array is shared by every dialog instance; it is filled lazily the first
		/// time EmployeeTimeDatabaseColumnNames is read.
		/// </summary>
		private static string[] mEmployeeTimeDatabaseColumnNames;
		#endregion

		#region Instance Variables
		/// <summary>
		/// Per-grid counter keyed by grid control; the constructor seeds entries for gridEmployees
		/// and gridExpenses at zero.
		/// </summary>
		private System.Collections.Generic.Dictionary<GridControlEx, int> mDetachMasterListPendingCounts = new Dictionary<GridControlEx, int>();
		/// <summary>
		/// Stays null until the first Init call, and Init uses that null to decide whether it is
		/// running for the first time.
		/// </summary>
		internal RecordDialogController mRecordDialogController = null;
		private Hashtable mEmployeesByTimeRow = new Hashtable();
		private Hashtable mExpensesByDetailRow = new Hashtable();
		private Job mJob;
		private Job[] mJobArray;
		private Timesheet mTimesheet;
		/// <summary>
		/// Cost item progress records for the current timesheet, kept in CostItemProgressComparer
		/// order; SortedCostItemProgresses hands out copies of this list.
		/// </summary>
		private List<CostItemProgress> mSortedCostItemProgresses;
		private bool mIsReadOnly;
		private RegisterController mEmployeesRegisterController;
		private RegisterController mExpensesRegisterController;
		private int mGridBuildingCounter;
		private DataTable mCostItemsTable;
		private DataTable mCostItemTotalsTable;
		private DataTable mEmployeeTimesTable;
		private DataTable mEmployeeTotalsTable;
		private DataTable mExpenseDetailsTable;
		private DataTable mExpenseTotalsTable;
		private RepositoryItemLookUpEdit mJobCodeEditor = null;
		private RepositoryItemLookUpEdit mPhaseCodeEditor = null;
		private RepositoryItemTextEdit mPhaseDescriptionEditor = null;
		private RepositoryItemTextEdit mQuantityEditor = null;
		private RepositoryItemLookUpEdit mTempLookUp = null;
		private RepositoryItemMemoExEdit mCommentEditor;
		private Image mNotesImage;
		private Image mEmptyNotesImage;
		/// <summary>
		/// Set by every Init call; it is true only while no controller had been attached before
		/// that call.
		/// </summary>
		private bool mIsFirstTime = true;
		private bool mIsDisplayTotalCosts = true;
		private bool mShowOvertimeColumn = true;
		private bool mShowDoubleTimeColumn = true;
		private bool mShowBillableColumn = true;
		private System.Collections.Generic.Dictionary<string, object[]> mSplitterDistances = new Dictionary<string, object[]>();

		// These are integrated with the business object event handlers.
		private DataColumnChangeEventHandler mDetailColumnChangingHandler;
		private DataColumnChangeEventHandler mDetailColumnChangedHandler;
		private ListChangedEventHandler mMasterListChangedHandler;
		private EventHandler mLeftCoordChangedHandler;
		private EventHandler mTopCoordChangedHandler;
		private ColumnEventHandler mColumnWidthChangedHandler;
		private EventHandler mAfterBestFitColumnsHandler;
		private DataRowChangeEventHandler mCostItemsRowChangedHandler;
		private DataColumnChangeEventHandler mCostItemsColumnChangedHandler;
		private BusinessObjectFactory.BusinessObjectsDeletedEventHandler mTimesheetDetailsDeletedHandler;
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemProgressChangedHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mTimesheetExpenseDetailsUpdatedHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mTimesheetsUpdatedHandler;
		private TimesheetFactory.RefreshCompleteHandler mRefreshCompleteHandler;
		private EventHandler mFormAboutToCloseHandler;
		private EventHandler mBusinessObjectsSetHandler;
		private RecordDialogController.IsRecordDirtyEventHandler mIsRecordDirtyHandler;
		private EventHandler mControlsUpdatedHandler;
		private EventHandler mDecimalPrecisionChangedHandler;
		private FocusedColumnChangedEventHandler mGridViewFocusedColumnChangedHandler;
		private FocusedRowChangedEventHandler mGridViewFocusedRowChangedHandler;
		private GridControlEx.FocusedCellChangedHandler mFocusedCellChangedHandler;
		private CancelEventHandler mQueryPopUpHandler;
		private CloseUpEventHandler mPhaseCodeEditorCloseUpHandler;
		private CancelEventHandler mShowingEditorHandler;
		private EventHandler mShownEditorHandler;
		private EventHandler mHiddenEditorHandler;
		private RowCellCustomDrawEventHandler mCustomDrawCellHandler;
		private ColumnHeaderCustomDrawEventHandler mCustomDrawColumnHeaderHandler;
		private CustomColumnDisplayTextEventHandler mCustomColumnDisplayTextHandler;
		private FooterCellCustomDrawEventHandler mCustomFooterCellDrawHandler;
		private GridCellStyleController.CustomDisplayStyleHandler mCustomDisplayStyleHandler;
		private CustomSummaryEventHandler mCustomSummaryHandler;
		private EventHandler mColumnPanelRowHeightChangedHandler;
		private RegisterController.SummaryItemCurrencyEventHandler mSummaryItemCurrencyEventHandler;

		private BusinessObjectView mPhaseCodeView;
		private BusinessObjectView mJobCodeView;

		private bool mIsMultiselect;

		/// <summary>
		/// Starts at int.MinValue, the value the DevExpress grid uses as its invalid row handle, so
		/// no real row is matched before one is recorded.
		/// </summary>
		private int mNewItemFocusedRowHandle = int.MinValue;
		private Guid mCurrentItemUid = Guid.Empty;

		private string mQuantityFormatString;

		private ToolStripMenuItem cxmDeleteCostItem;

		private GridCellStyleController mCostItemGridCellStyleController;
		private GridCellStyleController mCostItemTotalsGridCellStyleController;
		private GridCellStyleController mEmployeeTimeGridCellStyleController;
		private GridCellStyleController mEmployeeTotalsGridCellStyleController;
		private GridCellStyleController mExpenseDetailsGridCellStyleController;
		private GridCellStyleController mExpenseTotalsGridCellStyleController;

		private Pen mThick2LinePen;

		// Column Width
		private GridColumnWidthManager mColumnViewWidthManager;
		private GridColumnWidthManager mTabViewWidthManager;
		private string mNewItemJobCode = null;
		private string mNewItemColumnName = null;

		/// <summary>
		/// Init holds this true from the point it reads the new business objects until the tab page
		/// has been forced, and sets it false afterwards.
		/// </summary>
		private bool mHandlingColumnWidth;

		// Expense Calculations
		private object mExpenseCurrencyUid;
		private object mExpenseCurrencyLock = new object();

		// Delegates
		private RemoveTimeRowsDelegate mRemoveTimeRowsHandler;
		private AddRemoveCostItemColumnDelegate mRemoveCostItemColumnHandler;
		private AddRemoveCostItemColumnDelegate mAddCostItemColumnHandler;
		private UpdateCostItemColumnsDelegate mUpdateCostItemColumnsHandler;
		private bool mHandlingLeftCoordChanged;
		private bool mIsHandlingTopCoordChanged;
		private RefreshCostItemProgressHandler mRefreshCostItemProgressHandler;
		#endregion

		#region Constructor
		/// <summary>
		/// Creates every handler delegate up front and keeps each in a field, so a later -= gets
		/// the exact instance that was added. It also subscribes to the app-wide currency change
		/// events and applies the visual style.
		/// </summary>
		public TimesheetRecordDialog()
		{
			// Seeds the counters for the two register grids so later reads of these keys find zero
			// instead of a missing entry.
			mDetachMasterListPendingCounts[gridEmployees] = 0;
			mDetachMasterListPendingCounts[gridExpenses] = 0;

			btnPrev.Text = UIContent.ButtonPrev;
			btnNext.Text = UIContent.ButtonNext;
			btnNew.Text = UIContent.ButtonNew;

			// Define the business object event handlers.

			mLeftCoordChangedHandler = new EventHandler(HandleLeftCoordChanged);
			mTopCoordChangedHandler = new EventHandler(HandleTopCoordChanged);
			mColumnWidthChangedHandler = new ColumnEventHandler(HandleColumnWidthChanged);
			mAfterBestFitColumnsHandler = new EventHandler(HandleAfterBestFitColumns);
			mCostItemsRowChangedHandler = new DataRowChangeEventHandler(HandleCostItemsRowChanged);
			mCostItemsColumnChangedHandler = new DataColumnChangeEventHandler(HandleCostItemsColumnChanged);
			mTimesheetDetailsDeletedHandler = new BusinessObjectFactory.BusinessObjectsDeletedEventHandler(HandleTimesheetDetailsDeleted);
			mCostItemProgressChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleCostItemProgressChanged);
			mTimesheetExpenseDetailsUpdatedHandler = new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleTimesheetExpenseDetailsUpdated);
			mTimesheetsUpdatedHandler = new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleTimesheetsUpdated);
			mRefreshCompleteHandler = new TimesheetFactory.RefreshCompleteHandler(HandleWarehouseRefreshComplete);

			mFormAboutToCloseHandler = new EventHandler(HandleFormAboutToClose);
			mBusinessObjectsSetHandler = new EventHandler(HandleBusinessObjectsSet);
			mIsRecordDirtyHandler = new RecordDialogController.IsRecordDirtyEventHandler(HandleIsRecordDirty);
			mControlsUpdatedHandler = new EventHandler(HandleControlsUpdated);
			mDecimalPrecisionChangedHandler = new EventHandler(HandleDecimalPrecisionChanged);
			mGridViewFocusedColumnChangedHandler = new FocusedColumnChangedEventHandler(HandleGridViewFocusedColumnChanged);
			mGridViewFocusedRowChangedHandler = new FocusedRowChangedEventHandler(HandleGridViewFocusedRowChanged);
			mFocusedCellChangedHandler = new GridControlEx.FocusedCellChangedHandler(HandleFocusedCellChanged);

			//Cell Editing Handlers
			mQueryPopUpHandler = new CancelEventHandler(HandleQueryPopUp);
			mPhaseCodeEditorCloseUpHandler = new CloseUpEventHandler(HandlePhaseCodeEditorCloseUp);
			mShowingEditorHandler = new CancelEventHandler(HandleShowingEditor);
			mShownEditorHandler = new EventHandler(HandleShownEditor);
			mHiddenEditorHandler = new EventHandler(HandleHiddenEditor);
			mCustomDrawCellHandler = new RowCellCustomDrawEventHandler(HandleCustomDrawCellEvent);
			mCustomDrawColumnHeaderHandler = new ColumnHeaderCustomDrawEventHandler(HandleCustomDrawColumnHeader);
			mCustomColumnDisplayTextHandler = new CustomColumnDisplayTextEventHandler(HandleCustomColumnDisplayText);
			mCustomFooterCellDrawHandler = new FooterCellCustomDrawEventHandler(HandleCustomDrawFooterCell);
			mCustomSummaryHandler = new CustomSummaryEventHandler(HandleCustomSummaryCalculate);
			mCustomDisplayStyleHandler = new GridCellStyleController.CustomDisplayStyleHandler(HandleCustomDisplayStyle);
			mColumnPanelRowHeightChangedHandler = new EventHandler(HandleColumnPanelRowHeightChanged);
			mSummaryItemCurrencyEventHandler = new RegisterController.SummaryItemCurrencyEventHandler(HandleSummaryItemCurrency);
			// Both width managers are built on gridCostItems.
			mColumnViewWidthManager = new GridColumnWidthManager(gridCostItems);
			mTabViewWidthManager = new GridColumnWidthManager(gridCostItems);

			// These sources are application-wide and hold this dialog through its handlers, so
			// each handler checks IsAlive before doing any work.
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;
			CurrencyFactory.GetFactory().JobDefaultCurrencyChanged += HandleJobDefaultCurrencyChanged;

			//Sets Custom Colors and Styles
			HandleVisualStyleChanged();
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Reacts only when the changed job is the dialog's own job. Off the GUI thread it
		/// re-queues itself through BeginInvoke with the same job; on the GUI thread it reuses the
		/// display currency handler.
		/// </summary>
		private void HandleJobDefaultCurrencyChanged(Job job)
		{
			if (IsAlive && job == mJob)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new Action<Job>(HandleJobDefaultCurrencyChanged), job);
				}
				else
				{
					// Passing null for sender and args is fine here, because the display currency
					// handler reads neither.
					HandleCurrentDisplayCurrencyChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Marks the cached expense currency as dirty first, then runs the decimal precision
		/// handler, so the redisplay that follows uses the new currency.
		/// </summary>
		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			if (this.IsAlive)
			{
				/// Force the recalculation of the expense details - their currencies will 
				/// have to be reevaluated to accurately compute the prices.
				SetExpenseCurrencyUidDirty();
				HandleDecimalPrecisionChanged(null, EventArgs.Empty);
			}
		}
		#endregion

		#region Record Dialog
		/// <summary>
		/// Init is used by all record dialogs.  It will instantiate a <see cref="RecordDialogController"/>, which is used to encapsulate
		/// a lot of the data binding and record handling functionality.
		/// </summary>
		public void Init(RecordDialogController controller)
		{
			// A null controller field means this is the first call. Every later call must undo the
			// old controller's subscriptions before attaching the new one.
			mIsFirstTime = mRecordDialogController == null;

			if (!mIsFirstTime)
			{
				// Removing the handlers from the previous controller stops its events from
				// reaching this dialog and keeps the handlers from being attached twice.
				mRecordDialogController.FormAboutToClose -= mFormAboutToCloseHandler;
				mRecordDialogController.BusinessObjectsSet -= mBusinessObjectsSetHandler;
				mRecordDialogController.IsRecordDirty2 -= mIsRecordDirtyHandler;
				mRecordDialogController.ControlsUpdated -= mControlsUpdatedHandler;
				// This handler is added and removed as a method group. The removal still works,
				// because delegates with the same target and method compare equal.
				mRecordDialogController.ControlToFocusRequested -= HandleControlToFocusRequested;
			}

			mRecordDialogController = controller;
			mRecordDialogController.FormAboutToClose += mFormAboutToCloseHandler;
			mRecordDialogController.BusinessObjectsSet += mBusinessObjectsSetHandler;
			mRecordDialogController.IsRecordDirty2 += mIsRecordDirtyHandler;
			mRecordDialogController.ControlsUpdated += mControlsUpdatedHandler;
			mRecordDialogController.ControlToFocusRequested += HandleControlToFocusRequested;

			mJob = mRecordDialogController.Job;
			mJobArray = mRecordDialogController.JobArray;
			ArrayList businessObjects = mRecordDialogController.GetBusinessObjects();
			// Two or more selected records turn on multiselect, and the first one becomes the
			// displayed timesheet. For example, three selected gives multiselect true with record
			// 0 shown; an empty or null list leaves mTimesheet null.
			mIsMultiselect = businessObjects != null && businessObjects.Count > 1;
			mTimesheet = businessObjects != null && businessObjects.Count > 0 ? (Timesheet)businessObjects[0] : null;
			mHandlingColumnWidth = true;

			// Recomputed on every Init, so a change in quantity precision between record loads is
			// picked up.
			mQuantityFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Quantity, FieldFormat.Number);

			// Control binding, grid construction and event subscription happen only once per
			// dialog, because repeating them would bind controls twice and add handlers twice.
			if (mIsFirstTime)
			{
				mRecordDialogController.BindControlToProperty(lblTimesheetNo, "TimesheetNumber");
				mRecordDialogController.BindControlToProperty(datePeriodStart, "PeriodStart");
				mRecordDialogController.BindControlToProperty(datePeriodEnd, "PeriodEnd");
				mRecordDialogController.BindControlToProperty(txtShiftStart, "ShiftStart");
				mRecordDialogController.BindControlToProperty(txtShiftEnd, "ShiftEnd");
				mRecordDialogController.BindControlToProperty(lblStatus, "StatusDescription");
				mRecordDialogController.BindControlToProperty(txtComments, "Comment");
				mRecordDialogController.BindControlToProperty(txtStatusNotes, "StatusNotes");
				mRecordDialogController.BindControlToProperty(lblPreparedBy, "PreparedByUser");
				mRecordDialogController.BindControlToProperty(lkupForeman, "ForemanUID");
				mRecordDialogController.BindControlToProperty(lblPublishedOn, "PublishedDate");
				// From here on, each lookup is bound together with its caption label as the third
				// argument.
				mRecordDialogController.BindControlToProperty(lkupWeather, "WeatherTagUID", lblWeather);
				mRecordDialogController.BindControlToProperty(lkupTag1, "UserTag1UID", lblTag1);
				mRecordDialogController.BindControlToProperty(lkupTag2, "UserTag2UID", lblTag2);
				mRecordDialogController.BindControlToProperty(lkupTag3, "UserTag3UID", lblTag3);
				mRecordDialogController.BindControlToProperty(lkupTag4, "UserTag4UID", lblTag4);
				mRecordDialogController.BindControlToProperty(lkupTag5, "UserTag5UID", lblTag5);
				mRecordDialogController.BindControlToProperty(lkupTag6, "UserTag6UID", lblTag6);
				mRecordDialogController.BindControlToProperty(lkupTag7, "UserTag7UID", lblTag7);
				mRecordDialogController.BindControlToProperty(lkupTag8, "UserTag8UID", lblTag8);
				mRecordDialogController.BindControlToProperty(lkupTag9, "UserTag9UID", lblTag9);
				mRecordDialogController.BindControlToProperty(lkupTag10, "UserTag10UID", lblTag10);
				mRecordDialogController.BindControlToProperty(lkupTag11, "UserTag11UID", lblTag11);
				mRecordDialogController.BindControlToProperty(lkupTag12, "UserTag12UID", lblTag12);
				mRecordDialogController.BindControlToProperty(lkupTag13, "UserTag13UID", lblTag13);
				mRecordDialogController.BindControlToProperty(lkupTag14, "UserTag14UID", lblTag14);
				mRecordDialogController.BindControlToProperty(lkupTag15, "UserTag15UID", lblTag15);

				// The same configured date format is applied to both the edit and the display
				// formats of both period pickers, so a date looks the same while edited and while
				// shown.
				String timesheetDateFormat = AppConfiguration.Instance.TimesheetsDateFormat;
				datePeriodStart.Properties.EditFormat.FormatString = timesheetDateFormat;
				datePeriodEnd.Properties.EditFormat.FormatString = timesheetDateFormat;
				datePeriodStart.Properties.DisplayFormat.FormatString = timesheetDateFormat;
				datePeriodEnd.Properties.DisplayFormat.FormatString = timesheetDateFormat;

				FilterEmployeeOnly("PreparedByUID");
				FilterEmployeeOnly("ForemanUID");

				((GridView)gridEmployees.Views[0]).OptionsView.ShowGroupPanel = false;
				((GridView)gridEmployeeTimes.Views[0]).OptionsView.ShowGroupPanel = false;

				// Needs mTimesheet to be set, because the rebuild calls LoadChildren on it. In
				// Init this cache is built only on the first call.
				RebuildLocalBusinessObjectCache();

				// The existing controller field is passed in and the result is stored back, so the
				// loader can reuse or replace it.
				mEmployeesRegisterController = LoadResourceGrid(mEmployeesRegisterController, gridEmployees, ActualResourceTypes.Employee);
				mExpensesRegisterController = LoadExpenseGrid(mExpensesRegisterController, gridExpenses);

				// Set the caption for the master column
				gridEmployees.PrimaryView.Columns["ActualResourceUID"].Caption = UIContent.TimesheetRecordColumnEmployeeMachine;

				// A static event, so the subscription stays in place until it is explicitly
				// removed.
				DecimalPrecisionController.Changed += mDecimalPrecisionChangedHandler;

				AddBusinessObjectEventHandlers();

				// Turns off automatic header height on every related view under both the employee
				// and expense primary views.
				foreach (GridViewEx primaryView in new GridViewEx[] { gridEmployees.PrimaryView, gridExpenses.PrimaryView })
				{
					foreach (GridViewEx relationView in GetOtherViews(primaryView))
					{
						relationView.OptionsView.ColumnHeaderAutoHeight = DefaultBoolean.False;
					}
				}
			}

			// Runs on every Init, so the read-only state follows the newly attached controller.
			SetReadOnly();

			GridControlEx upper = gridCostItems;
			GridControlEx lower = gridCostItemTotals;
			bool canShowGrids = CanShowGrids;
			// All four grids share one visibility flag read from CanShowGrids.
			gridEmployees.Visible = gridExpenses.Visible = lower.Visible = upper.Visible = canShowGrids;

			ForceTabPage((TabPageEx)tabControl1.SelectedTabPage);

			// Column width handling is turned back on only after the tab page has been forced and
			// the grids are laid out.
			mHandlingColumnWidth = false;

			SetupContextMenus();

			// Sorts ascending by ActualResource1UID only when no sort is already in place, so a
			// sort the user chose is kept across record loads.
			if (gridEmployees.PrimaryView.SortedColumns.Count == 0)
			{
				gridEmployees.PrimaryView.Columns["ActualResource1UID"].SortOrder = ColumnSortOrder.Ascending;
			}

			// A second first-call block that runs after the context menus are set up. It creates
			// six style controllers: cost items and employee times get their factories, while the
			// four total and expense grids get none.
			if (mIsFirstTime)
			{
				ActionManager.AddActionConsumer(TimesheetFactory.GetFactory().ActionConsumer);
				CreateGridCellStyleController(ref mCostItemGridCellStyleController, gridCostItems, CostItemProgressFactory.GetFactory());
				CreateGridCellStyleController(ref mCostItemTotalsGridCellStyleController, gridCostItemTotals, null);
				CreateGridCellStyleController(ref mEmployeeTimeGridCellStyleController, gridEmployeeTimes, EmployeeTimeFactory.GetFactory());
				CreateGridCellStyleController(ref mEmployeeTotalsGridCellStyleController, gridEmployeeTotals, null);
				CreateGridCellStyleController(ref mExpenseDetailsGridCellStyleController, gridExpenseDetails, null);
				CreateGridCellStyleController(ref mExpenseTotalsGridCellStyleController, gridExpenseTotals, null);
			}

			// Runs on every Init, so grids added since the last call also get their find control
			// disabled.
			RecurseDisableFindControl(this);
		}

		/// <summary>
		/// Recursively disable the find control for all grid controls.
		/// </summary>
		/// <param name="parentControl">The parent control.</param>
		private void RecurseDisableFindControl(Control parentControl)
		{
			// A grid control gets its flag set and is not searched further. Any other control with
			// children is searched recursively, so grids nested in panels and tabs are found.
			foreach (Control control in parentControl.Controls)
			{
				if (control is GridControlEx)
				{
					((GridControlEx)control).DisableFindControl = true;
				}
				else if (control.HasChildren)
				{
					RecurseDisableFindControl(control);
				}
			}
		}

		/// <summary>
		/// Whatever the controller asks, focus always goes to the foreman lookup.
		/// </summary>
		private void HandleControlToFocusRequested(RecordDialogController controller, ControlToFocusRequestedEventArgs e)
		{
			e.ControlToFocus = lkupForeman;
		}

		/// <summary>
		/// Creates a controller only when the ref is still null, so a second call for the same
		/// field leaves the existing one alone. A non-null factory selects the factory-aware
		/// constructor. The shared style handler is created lazily if missing and attached to each
		/// new controller.
		/// </summary>
		private void CreateGridCellStyleController(ref GridCellStyleController controller, GridControlEx gridControl, BusinessObjectFactory factory)
		{
			if (controller == null)
			{
				if (factory != null)
				{
					controller = new GridCellStyleController(gridControl, factory);
				}
				else
				{
					controller = new GridCellStyleController(gridControl);
				}
				if (mCustomDisplayStyleHandler == null)
				{
					mCustomDisplayStyleHandler = new GridCellStyleController.CustomDisplayStyleHandler(HandleCustomDisplayStyle);
				}
				controller.CustomDisplayStyle += mCustomDisplayStyleHandler;
			}
		}

		/// <summary>
		/// Only detaches the style handler. The controller is neither disposed nor cleared, so a
		/// later CreateGridCellStyleController on the same field will not replace it.
		/// </summary>
		private void ReleaseGridCellStyleController(GridCellStyleController controller)
		{
			if (controller != null)
			{
				if (mCustomDisplayStyleHandler != null)
				{
					controller.CustomDisplayStyle -= mCustomDisplayStyleHandler;
				}
			}
		}
		#endregion

		#region Utility Methods
		/// <summary>
		/// Rebuild the cache of CostItemProgress objects pulled from the database.  We cache these
		/// in this dialog so that some of the expensive calculations are only done on a load rather
		/// than each time.
		/// </summary>
		private void RebuildLocalBusinessObjectCache()
		{
			// Reuses the existing list when there is one, so references to it stay valid. The list
			// is then refilled from the job's progress records whose TimesheetUID matches the
			// current timesheet.
			if (mSortedCostItemProgresses != null)
			{
				mSortedCostItemProgresses.Clear();
			}
			else
			{
				mSortedCostItemProgresses = new List<CostItemProgress>();
			}

			// The children are loaded before the timesheet is queued for SetTimesheetDirty and
			// before the progress records are read.
			mTimesheet.LoadChildren();
			RequestWork(TimesheetFactory.GetFactory(), "SetTimesheetDirty", null, new Object[] { mTimesheet });
			foreach (CostItemProgress progress in CostItemProgressFactory.GetFactory().GetBusinessObjects(mJob,
				"TimesheetUID", mTimesheet.UID))
			{
				mSortedCostItemProgresses.Add(progress);
			}

			// Sorted once after every record has been added, rather than kept sorted during
			// insertion.
			mSortedCostItemProgresses.Sort(CostItemProgressComparer.Instance);
		}

		/// <summary>
		/// Clear the CostItemProgress cache.
		/// </summary>
		private void ClearLocalBusinessObjectCache()
		{
			// Empties the list but keeps the instance, so the next rebuild fills the same object.
			if (mSortedCostItemProgresses != null)
			{
				mSortedCostItemProgresses.Clear();
			}
		}

		/// <summary>
		/// Get the list of internally used CostItemProgress objects.
		/// </summary>
		private IList<CostItemProgress> SortedCostItemProgresses
		{
			// Returns a shallow copy: callers can reorder or shrink the result without touching
			// the cache, but the elements are the same objects. It returns null if the cache was
			// never built.
			get
			{
				if (mSortedCostItemProgresses != null)
				{
					return new List<CostItemProgress>(mSortedCostItemProgresses);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Update the cache of CostItemProgress objects pulled from the database.  This is done because
		/// the number of these objects is fairly low, so the performance hit will not be noticable.
		/// </summary>
		/// <param name="deletedList"></param>
		/// <param name="createdList"></param>
		/// <param name="updatedList"></param>
		private void UpdateLocalBusinessObjectCache(IList<CostItemProgress> deletedList, IList<CostItemProgress> createdList,
			IList<CostItemProgress> updatedList)
		{
			// All three lists must be non-null. Any change at all triggers a full reload instead
			// of applying the individual changes; for example, one updated item and no deletes or
			// creates still reloads the whole cache.
			if (deletedList.Count > 0 || createdList.Count > 0 || updatedList.Count > 0)
			{
				RebuildLocalBusinessObjectCache();
			}
		}

		/// <summary>
		/// Returns null for a missing progress or detail without querying the factory.
		/// </summary>
		internal EmployeeTime GetEmployeeTime(CostItemProgress progress, TimesheetDetail detail)
		{
			if (progress == null || detail == null)
			{
				return null;
			}

			return EmployeeTimeFactory.GetFactory().GetEmployeeTime(progress, detail);
		}

		/// <summary>
		/// A null detail yields a new empty list rather than null, so callers can loop over the
		/// result without a check.
		/// </summary>
		internal ArrayList GetEmployeeTimes(TimesheetDetail detail)
		{
			if (detail == null)
			{
				return new ArrayList();
			}

			return EmployeeTimeFactory.GetFactory().GetEmployeeTimes(detail);
		}

		/// <summary>
		/// The job passed to the factory is taken from the progress record, not from mJob, so in
		/// multi-job use the lookup follows the job the record belongs to.
		/// </summary>
		internal TimesheetExpenseDetail GetExpenseDetail(CostItemProgress progress, TimesheetExpense expense)
		{
			if (progress == null || expense == null)
			{
				return null;
			}

			return TimesheetExpenseDetailFactory.GetFactory().GetTimesheetExpenseDetail(progress.JobAttachedTo, expense, progress);
		}

		/// <summary>
		/// Gets the column names from TimesheedDetail when an insert or update statement is
		/// needed for this table.
		/// </summary>
		private string[] EmployeeTimeDatabaseColumnNames
		{
			// Built on first read from the employee time factory's command column infos, one name
			// per info in factory order. Later reads from any instance return the same cached
			// array.
			get
			{
				if (mEmployeeTimeDatabaseColumnNames == null)
				{
					List<string> columnNames = new List<string>();

					foreach (ColumnInfo columnInfo in EmployeeTimeFactory.GetFactory().DatabaseCommandColumnInfos)
					{
						columnNames.Add(columnInfo.mColumnName);
					}

					mEmployeeTimeDatabaseColumnNames = columnNames.ToArray();
				}

				return mEmployeeTimeDatabaseColumnNames;
			}
		}
		#endregion
	}
}
