/*
 * Edits one or more forecast cost items. It shows a header with quantity and costs, setup and
 * man-hour factor fields bound to the items, a cost summary tree with one row per cost category,
 * and a grid of the item's employments with a setup panel and a cost breakdown for the selected
 * rows. Init wires everything to the RecordDialogController: the first complete call creates
 * bindings and subscriptions, and every later call re-reads the selected items and refreshes.
 * Edits made in the tree and the breakdown are sent through BusinessObjectFactory.RequestWork,
 * which names static methods of this class. Update events from the factories come back, are passed
 * to the GUI thread when needed, and refresh the tree, tab captions and production indicators.
 * When several items are selected, employment editing is turned off and the tree shows a value
 * only where all items agree. HandleFormAboutToClose removes the subscriptions made on the shared
 * singletons and factories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;


using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.DataAccess;

namespace TalvoNix.CostItemServices.GUI {
	/// <summary>
	/// Builds on ForecastItemRecordForm, which supplies the controls used here (headerMain,
	/// tlCostSummary, gridEmployment, the setup and factor controls). It implements Init for
	/// IRecordDialog, HandleCostChanged for ICostChangedHandler (called back by the resource
	/// breakdown tree), RestoreDefaultDataBlocks and SetIsEditable.
	/// </summary>
	public class ForecastItemRecordDialog : ForecastItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord {
		#region Fields

		/// <summary>
		/// Used by SetCostSourceTabTitle to build the tab caption: the tab title, then " : ", then
		/// the formatted unit cost.
		/// </summary>
		private static readonly string TabFormatString = "{0} : {1}";

		private ProductionControlHelper mProductionControlHelper;

		/// <summary>
		/// Assigned on every Init call. While it is still null, Init also subscribes to the
		/// controller's FormAboutToClose and BusinessObjectsSet events, so that happens only on the
		/// first call.
		/// </summary>
		private RecordDialogController mDialogController;
		/// <summary>
		/// Exists only after a single-item Init. It is created once and then reused with a new
		/// filter and new record objects; GetSelectedEmployments reads the grid selection through
		/// it.
		/// </summary>
		private RegisterController mEmploymentRegisterController;
		/// <summary>
		/// Created on the first complete Init with the column names in TreeColumnNames. Later calls
		/// clear and refill its rows rather than replacing it, because the tree stays bound to this
		/// same instance as its DataSource.
		/// </summary>
		private DataTable mCostSummaryTable;

		/// <summary>
		/// Replaced together with mJobArray whenever the controller reports a different Job.
		/// Controllers that were built for the old job are recreated in Init when that happens.
		/// </summary>
		private Job mJob;
		private Job[] mJobArray;

		/// <summary>
		/// Binds the employment setup panel to whichever employments are selected in the grid. It
		/// is added as a child of the dialog's undo controller and is recreated when the job
		/// changes.
		/// </summary>
		private RecordDialogController mEmploymentSetupController;

		/// <summary>
		/// Drives the resource cost breakdown control. This dialog registers itself as its
		/// CostChangedHandler, so edits in that tree arrive in HandleCostChanged.
		/// </summary>
		private CostCategoryTreeController mResourceBreakdownController;

		/// <summary>
		/// Each of these fields holds a delegate created on first use by the matching property
		/// further down. Reusing one instance lets every -= in HandleFormAboutToClose remove
		/// exactly what was added. Several of these fields also serve as "already subscribed"
		/// checks in Init, and closing the form resets them all to null.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCostItemsUpdatedHandler;
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mEmploymentsChangedHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCurrenciesUpdatedHandler;
		private EventHandler mBusinessObjectsSetHandler;
		private EventHandler mCostsUpdatedHandler;
		private GetNodeDisplayValueEventHandler mNodeDisplayHandler;
		private GetCustomNodeCellStyleEventHandler mCellStyleHandler;
		private CellValueChangedEventHandler mCellValueChangedHandler;
		private FocusedNodeChangedEventHandler mFocusedNodeChangedHandler;
		private DevExpress.Data.SelectionChangedEventHandler mSelectionChangedHandler;
		private DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler mFocusedRowChangedHandler;
		private EventHandler mLookUpEditGotFocusHandler;
		private EventHandler mFormAboutToCloseHandler;
		private EventHandler<CurrentDisplayCurrencyChangedEventArgs> mCurrentDisplayCurrencyChangedHandler;
		private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> mUnitOfMeasureViewModeUpdatedHandler;
		private InputController.InputControlEventHandler mInputControlEventHandler;
		private InputController.InputStatusEventHandler mInputStatusChangedEventHandler;

		/// <summary>
		/// Filled lazily by the DetailView property from detail level 0 of gridEmployment.
		/// </summary>
		[NonDisposable(SetToNull = true)]
		private GridViewEx mDetailView;

		/// <summary>
		/// Created once in Init and added to tlCostSummary's repository. It draws the "Is Percent"
		/// cell as a checkbox with two images, with a 1x1 bitmap used for the grayed state.
		/// </summary>
		private RepositoryItemCheckEdit repositoryItemIndicator;

		/// <summary>
		/// Both images are disposed, and set to null, in Dispose and in HandleVisualStyleChanged.
		/// </summary>
		private Image mImageSuperior;
		private Image mImageLeaf;
		/// <summary>
		/// Holds the superior state that the current tree columns were built for. UpdateIsSuperior
		/// rebuilds the columns only when the freshly computed state differs from this one.
		/// </summary>
		private bool mIsSuperior;
		/// <summary>
		/// True when Init received more than one cost item. In that case employment editing, the
		/// resource breakdown and the two calculator actions are turned off.
		/// </summary>
		private bool mIsMultiselect;

		private BubbleHelp mManHourFactorsBubbleHelp;

		/// <summary>
		/// Stays true until the end of the first complete Init. If Init returns early because there
		/// are no cost items, it stays true, so the one-time setup runs on the next call.
		/// </summary>
		private bool mIsFirstTime = true;
		/// <summary>
		/// Both tab indices stay at -1 until the first complete Init looks up the pages.
		/// SetCostSourceTabTitle ignores a negative index, so no caption is written before then.
		/// </summary>
		private int mCostSummaryTabIndex = -1;
		private int mDetailTabIndex = -1;
		/// <summary>
		/// Layout key under which tlCostSummary stores its custom captions and layout;
		/// UpdateIsSuperior uses it on the first pass.
		/// </summary>
		private string mTreeLayoutKeyCostSummary = "ForecastItemDialog.tlCostSummary";

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Only sets the starting size to 805 by 463. Any failure is logged and then rethrown
		/// unchanged.
		/// </summary>
		public ForecastItemRecordDialog() {
			try {
				Size s = Size;
				s.Width = 805;
				s.Height = 463;
				Size = s;
			} catch (Exception e) {
				LogManager.Log(e);
				throw;
			}

		}

		#endregion

		#region IRecordDialog Members

		/// <summary>
		/// Called each time the controller loads records. It must run before the dialog's handlers
		/// do any work, because most of them read mDialogController, mJob and the controllers it
		/// creates.
		/// </summary>
		public void Init(RecordDialogController controller) {
			// Checks for a null controller so that these two subscriptions are added only once
			// over the dialog's lifetime, however many times Init runs.
			if (mDialogController == null) {
				controller.FormAboutToClose += FormAboutToCloseHandler;
				controller.BusinessObjectsSet += BusinessObjectsSetHandler;
			}
			mDialogController = controller;


			// Compares by reference. The first call always counts as a job change because mJob
			// starts as null.
			bool jobChanged = (mJob != controller.Job);
			if (jobChanged) {
				mJob = controller.Job;
				mJobArray = new Job[] { mJob };
			}

			ArrayList costItems = controller.GetBusinessObjects();

			// The early return comes after the controller has been stored and subscribed, so those
			// steps persist. Everything else, including the first-time setup, waits for a call
			// that brings at least one item.
			if (costItems == null || costItems.Count == 0) {
				// Do nothing
				return;
			}

			// One item means single edit; two or more mean multi-edit. The null check is redundant
			// here, since the empty case has already returned.
			mIsMultiselect = (costItems != null && costItems.Count > 1);

			// Employment grid, setup panel and breakdown are set up only for a single cost item;
			// in multi-edit they stay hidden or disabled.
			if (!mIsMultiselect) {
				if (mEmploymentRegisterController == null) {
					// Registered with the undo controller so that grid edits join the dialog's
					// undo history. The Insert key in the grid is routed to HandleInsertRequested.
					mEmploymentRegisterController = new RegisterController(mJob, this,
						new BusinessObjectFactory[] { EmploymentFactory.GetFactory(), EmploymentFactory.GetFactory(), },
						gridEmployment, costItems, false,
						/* Special criteria because the selected CostItems collection could
						   potential hold more than one CostItem, however, Employments only
						   fall under one CostItem so only that CostItem's Employements
						   are queried */
						"CostItemUID",
						CostItem.UID);
					mEmploymentRegisterController.InsertRequested += HandleInsertRequested;
					mDialogController.UndoController.AddChildController(mEmploymentRegisterController);
				} else {
					// On later calls the existing register is re-pointed at the current CostItem.
					// It shows only rows where ParentUID and OwnerEmploymentUID are both null.
					Filter filter = new Filter();
					filter.AddCondition("ParentUID", Condition.OperatorType.EQUAL, null);
					filter.AddCondition("OwnerEmploymentUID", Condition.OperatorType.EQUAL, null);
					mEmploymentRegisterController.SetDefaultFilter(
						"CostItemUID", this.CostItem, filter);

					mEmploymentRegisterController.RecordBusinessObjects = costItems;
				}

				if (mResourceBreakdownController != null & jobChanged) {
					mResourceBreakdownController.CostChangedHandler = null;
				}
				// A changed job discards the old breakdown controller, whose handler the previous
				// step cleared, and builds a new one bound to the new job.
				if (mResourceBreakdownController == null || jobChanged) {
					mResourceBreakdownController = new CostCategoryTreeController(mJob, mResourceCostBreakdownControl, this);
				}

				// Restores the dialog as cost-change handler after a rebuild, without adding it
				// twice.
				if (mResourceBreakdownController.CostChangedHandler == null) {
					mResourceBreakdownController.CostChangedHandler = this;
				}
				// Cleared here; HandleEmploymentSelectionChanged, called later in Init, fills it
				// from the current grid selection.
				mResourceBreakdownController.SetCostItems(new ArrayList());

				// Recreated only for a new job. The long list of bindings below therefore runs
				// once per job rather than on every Init.
				if (mEmploymentSetupController == null || jobChanged) {
					mEmploymentSetupController = new RecordDialogController(
						mJob, mEmploymentSetupControl, EmploymentFactory.GetFactory(), typeof(Employment));
					mDialogController.UndoController.AddChildController(mEmploymentSetupController);

					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtProductivityFactor, "ProductivityFactor");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtQuantity, "Quantity");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtQuantityPreWaste, "QuantityLessWaste");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtWastePercent, "WastePercent");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblResourceCode, "Code");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblDescription, "Description");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblType, "ResourceType");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtWorkHours, "WorkHours");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtPayHours, "PayHours");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblUnitCost, "UnitCost");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblTotalCost, "TotalCost");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblMaintUnitCost, "MaintenanceLaborUnitCost");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblMainTotalCost, "MaintenanceLaborTotalCost");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtScale1Composite, "Scale1Composite");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtScale2Composite, "Scale2Composite");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtScale3Composite, "Scale3Composite");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblLastChanged, "LastChanged");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lblLastChangedBy, "LastChangedBy");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupCostDriver, "CostDriverUID");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupAccountCode, "AccountUID");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupCurrency, "CurrencyUID");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupCostCurve, "CostCurveUID");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupWorkersComp, "WorkersCompOverrideUID");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupGeographicArea, "GeographicAreaUID");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtWorkersCompPercent, "WorkersCompRate");
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupUserTag1, "UserTag1UID", mEmploymentSetupControl.labelUserTag1);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupUserTag2, "UserTag2UID", mEmploymentSetupControl.labelUserTag2);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupUserTag3, "UserTag3UID", mEmploymentSetupControl.labelUserTag3);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined1, "UserDefined1", mEmploymentSetupControl.lblUserDefined1);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined2, "UserDefined2", mEmploymentSetupControl.lblUserDefined2);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined3, "UserDefined3", mEmploymentSetupControl.lblUserDefined3);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined4, "UserDefined4", mEmploymentSetupControl.lblUserDefined4);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined5, "UserDefined5", mEmploymentSetupControl.lblUserDefined5);
					mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupQuantityRollUp, "QuantityRollUpUID");

					CostItemGUIUtils.DisableNewObjectCreation(mEmploymentSetupController, "ResourceUID");
				}
				// Starts empty until the selection handler hands it the selected employments.
				mEmploymentSetupController.SetBusinessObjects(new ArrayList(), false);

				// The handler field is null both before the first subscription and after the form
				// closes, so the views are hooked once per open form.
				if (mSelectionChangedHandler == null) {
					DetailView.SelectionChanged += SelectionChangedHandler;
					DetailView.FocusedRowChanged += FocusedRowChangedHandler;
					gridEmployment.PrimaryView.SelectionChanged += SelectionChangedHandler;
					gridEmployment.PrimaryView.FocusedRowChanged += FocusedRowChangedHandler;
				}
				// Sorts by RowNumber only when no sort exists yet, so a sort the user or a
				// restored layout applied is kept.
				if (DetailView.SortedColumns.Count == 0) {
					CostItemGUIUtils.SetupGridSort(DetailView, "RowNumber", false);
				}
				if (gridEmployment.PrimaryView.SortedColumns.Count == 0) {
					CostItemGUIUtils.SetupGridSort(gridEmployment.PrimaryView, "RowNumber", false);
				}

			}


			// The table is built first, then UpdateIsSuperior creates matching tree columns, then
			// UpdateCostSummary fills the values. CreateCostSummaryTable reads costItems[0], which
			// the early return above guarantees exists.
			CreateCostSummaryTable();

			UpdateIsSuperior();

			// Marks the one-time subscription block. The field is set through
			// LookUpEditGotFocusHandler and cleared again when the form closes.
			if (mLookUpEditGotFocusHandler == null) {

				headerMain.lkupUM.GotFocus += LookUpEditGotFocusHandler;

				repositoryItemIndicator = new RepositoryItemCheckEdit();

				repositoryItemIndicator.ImageOptions.ImageUnchecked = Utility.GetImage("DriverRight.svg", true);
				repositoryItemIndicator.ImageOptions.ImageChecked = Utility.GetImage("DriverLeft.svg", true);
				repositoryItemIndicator.ImageOptions.ImageGrayed = new Bitmap(1, 1); // Some version of DevExpress don't like  null to be returned. This is the easiest work around
				repositoryItemIndicator.CheckBoxOptions.Style = DevExpress.XtraEditors.Controls.CheckBoxStyle.Custom;
				tlCostSummary.RepositoryItems.Add(repositoryItemIndicator);
				// Replaces the editor only when the current column set has an "Is Percent" column,
				// which UpdateIsSuperior adds only for non-superior items.
				if (tlCostSummary.Columns["Is Percent"] != null) {
					tlCostSummary.Columns["Is Percent"].ColumnEdit = repositoryItemIndicator;
				}


				// The cached handler properties are used here so that HandleFormAboutToClose can
				// remove the same delegate instances.
				tlCostSummary.GetNodeDisplayValue += NodeDisplayHandler;
				tlCostSummary.NodeCellStyle += CellStyleHandler;
				tlCostSummary.CellValueChanged += CellValueChangedHandler;
				tlCostSummary.FocusedNodeChanged += FocusedNodeChangedHandler;
				tlCostSummary.MouseMove += CostItemGUIUtils.MouseOverHandler;
				gridEmployment.MouseMove += CostItemGUIUtils.MouseOverHandler;
				gridEmployment.ViewLoaded += HandleEmploymentGridViewLoaded;
				// Stored in fields because the singletons outlive this dialog, and the matching
				// removal in HandleFormAboutToClose needs these exact instances.
				mCurrentDisplayCurrencyChangedHandler = new EventHandler<CurrentDisplayCurrencyChangedEventArgs>(HandleCurrentDisplayCurrencyChanged);
				AppConfiguration.Instance.CurrentDisplayCurrencyChanged += mCurrentDisplayCurrencyChangedHandler;
				AppConfiguration.Instance.UnitOfMeasureViewModeUpdated += UnitOfMeasureViewModeUpdatedHandler;
				mInputControlEventHandler = new InputController.InputControlEventHandler(HandleInputControlInfoRequested);
				mInputStatusChangedEventHandler = new InputController.InputStatusEventHandler(HandleInputStatusChanged);
				InputController.Instance.InputControlInfoRequested += mInputControlEventHandler;
				InputController.Instance.InputStatusChanged += mInputStatusChangedEventHandler;

				JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
			}

			// Fill in tree
			UpdateCostSummary();

			// Needs the tree's data and columns from the steps above, because it reads the focused
			// node's CostCategoryInstance value.
			UpdateReadOnlyTreeListColumns();

			// One-time setup. The factory handlers are registered against the job current at this
			// moment, and the header and setup controls are bound to the cost item's properties.
			if (mIsFirstTime) {
				base.ActionManager.AddActionConsumer(CostItemFactory.GetFactory().ActionConsumer);

				CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, CostItemsUpdatedHandler);
				EmploymentFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, EmploymentsChangedHandler);


				CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, CurrenciesUpdatedHandler);


				// Take-off quantity is the only editable header field. Unit cost, total cost and
				// unit of measure are bound read-only.
				mDialogController.BindControlToProperty(headerMain.txtToQuantity, "TakeOffQuantity");
				mDialogController.BindControlToProperty(headerMain.txtUnitCost, "UnitCost").IsReadOnly = true;
				mDialogController.BindControlToProperty(headerMain.txtTotalCost, "TotalCost").IsReadOnly = true;
				mDialogController.BindControlToProperty(headerMain.lkupUM, "UnitOfMeasureUID").IsReadOnly = true;


				//Create production controls
				mProductionControlHelper = new ProductionControlHelper(mDialogController, DecimalPrecisionController, mProductionControl);
				// ProductionControlHelper is created only here. Later steps in Init,
				// HandleBusinessObjectsSet and HandleViewModeChanged all assume it exists.
				mDockManager.ActivePanelChanged += HandleDockManagerActivePanelChanged;


				// Cost item defaults for hours, scales and shift pattern, shown in the setup
				// panel.
				mDialogController.BindControlToProperty(mSetupControl.txtWorkHours, "DefaultWorkHours");
				mDialogController.BindControlToProperty(mSetupControl.txtPayHours, "DefaultPayHours");
				mDialogController.BindControlToProperty(mSetupControl.txtScale1Composite, "DefaultScale1Composite");
				mDialogController.BindControlToProperty(mSetupControl.txtScale2Composite, "DefaultScale2Composite");
				mDialogController.BindControlToProperty(mSetupControl.txtScale3Composite, "DefaultScale3Composite");
				mDialogController.BindControlToProperty(mSetupControl.txtDaysPerWeek, "DaysPerPeriod");
                mDialogController.BindControlToProperty(mSetupControl.txtShiftsPerDay, "ShiftsPerDay");
                mDialogController.BindControlToProperty(mSetupControl.txtWorkHrsPerShift, "HoursPerShift");
				mDialogController.BindControlToProperty(mSetupControl.lblLastChanged, "LastChanged");
				mDialogController.BindControlToProperty(mSetupControl.lblLastChangedBy, "LastChangedBy");
				mDialogController.BindControlToProperty(mSetupControl.lkupWorkersComp, "WorkersCompOverrideUID");
				mDialogController.BindControlToProperty(mSetupControl.radioChangeDays, "ChangeDaysWhenManCountChanges");

				//Man Hour Factors
				mDialogController.BindControlToProperty(mFactorControl.txtFactor1, "ManHourFactor1", mFactorControl.lblFactor1);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor2, "ManHourFactor2", mFactorControl.lblFactor2);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor3, "ManHourFactor3", mFactorControl.lblFactor3);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor4, "ManHourFactor4", mFactorControl.lblFactor4);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor5, "ManHourFactor5", mFactorControl.lblFactor5);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor6, "ManHourFactor6", mFactorControl.lblFactor6);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor7, "ManHourFactor7", mFactorControl.lblFactor7);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor8, "ManHourFactor8", mFactorControl.lblFactor8);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor9, "ManHourFactor9", mFactorControl.lblFactor9);
				mDialogController.BindControlToProperty(mFactorControl.txtFactor10, "ManHourFactor10", mFactorControl.lblFactor10);
				mDialogController.BindControlToProperty(mFactorControl.lblFactorCompositeValue, "ManHourFactorComposite");



				// Attaches a tooltip to the "Is Percent" column, whose header caption is left
				// empty when UpdateIsSuperior creates it.
				tlCostSummary.SetColumnToolTip(TreeColumnNames.IsPercent, UIContent.ToolTipIsPercentTreeListColumn);

				// Looked up once. If either page is not in the tab control, IndexOf gives -1, and
				// that tab's caption is never updated.
				mCostSummaryTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mCostSummaryPage);
                mDetailTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mEmploymentsPage);
			}
			// Selects the first row of each employment view when it has one, so the setup panel
			// has something to show.
			if (!mIsMultiselect) {
				if (GridControlEx.IsValidRow(DetailView, 0)) {
					DetailView.SelectRow(0);
				}
				if (GridControlEx.IsValidRow(gridEmployment.PrimaryView, 0)) {
					gridEmployment.PrimaryView.SelectRow(0);
				}

				CostItemGUIUtils.DisableNewObjectCreation(DetailView, mEmploymentRegisterController, EmploymentFactory.GetFactory(), "ResourceUID");
				CostItemGUIUtils.DisableNewObjectCreation(gridEmployment.PrimaryView, mEmploymentRegisterController, EmploymentFactory.GetFactory(), "ResourceUID");
			}
			// On the first show, or whenever the user is not on the summary tab, the tab matching
			// the item's cost source is selected. A user already on the summary tab stays there.
			if (mIsFirstTime || mWorkspaceTabControl.SelectedTabPageIndex != this.mCostSummaryTabIndex) {
				mWorkspaceTabControl.SelectedTabPageIndex = GetCostSourceTabIndex();
			}
			// Images are refreshed before titles because both depend on the selected cost-source
			// index recalculated in GetCostSourceTabIndex.
			SetCostSourceTabImages();
			SetCostSourceTabTitles();

			//Update Resource tab
			if (mResourceBreakdownController != null && mEmploymentSetupController != null) {
				// Pushes the current grid selection into the setup and breakdown controllers, and
				// moves the CostsUpdated subscriptions to the selected resource employments.
				HandleEmploymentSelectionChanged(null, null);
			}

			// Applied on every Init, for the dialog controller's own WorkersCompOverrideUID
			// binding.
			CostItemGUIUtils.DisableNewObjectCreation(mDialogController, "WorkersCompOverrideUID");


			// Called directly so that the column hiding and the editable state also reach the view
			// that is already loaded, not only views that load later.
			HandleEmploymentGridViewLoaded(gridEmployment.PrimaryView);

			mProductionControlHelper.UpdateProductionIndicators();
			mProductionControlHelper.UpdateProductivityFactorIndicators();

			mProductionControlHelper.BestFitColumns();


			// Detail rows start expanded unless the application setting asks for them to stay
			// collapsed.
			if (!AppConfiguration.Instance.EmployedAssembliesCollapsed) {
				gridEmployment.ExpandAllDetails();
			}

			// Clears whatever the calls above selected and leaves only row 0 selected.
			gridEmployment.PrimaryView.ClearSelection();
			gridEmployment.PrimaryView.SelectRow(0);

			mDialogController.ControlToFocusRequested += HandleControlToFocusRequested;

			// Cleared last, so every mIsFirstTime check above, and in the methods called from
			// here, sees the first pass.
			mIsFirstTime = false;


		}

		/// <summary>
		/// Whenever the controller asks where focus should go, the employment grid is the answer.
		/// </summary>
		private void HandleControlToFocusRequested(RecordDialogController controller, ControlToFocusRequestedEventArgs e) {
			e.ControlToFocus = this.gridEmployment;
		}

		private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg) {
		}

		/// <summary>
		/// Runs each time gridEmployment loads a view. Resource utilisation columns are hidden and
		/// the current editable flag is reapplied to the new view.
		/// </summary>
		private void HandleEmploymentGridViewLoaded(GridViewEx gridView) {
			CostItemGUIUtils.HideResourceUtilizationColumns(gridView);

			RefreshIsEditable();
		}

		/// <summary>
		/// Defaults to the summary tab. The detail tab is chosen only when every selected item has
		/// the same cost source and that source is a detail source.
		/// </summary>
		private int GetCostSourceTabIndex() {
			// Default
			int index = mCostSummaryTabIndex;

			if (!mDialogController.HaveDifferentValues("CostSourceUID")) {
				// If no different values then use the actual Cost Source.
				index = GetCostSourceTabIndex(CostItem.CostSource, index);
			}

			return index;
		}

		/// <summary>
		/// Returns the given fallback index unchanged unless the source is a detail source.
		/// </summary>
		private int GetCostSourceTabIndex(CostSource costSource, int index) {
			if (costSource.IsDetail) {
				index = mDetailTabIndex;
			} 
			return index;
		}

		private void SetCostSourceTabImages() {
			int selectedIndex = GetCostSourceTabIndex();
			// Tab 0 is skipped. Tab i uses image i - 1, or i + 2 when it is the cost-source tab.
			// For example, with three tabs and tab 2 selected, tab 1 gets image 0 and tab 2 gets
			// image 4.
			for (int i = 1; i < mWorkspaceTabControl.TabPages.Count; i++) {
				mWorkspaceTabControl.TabPages[i].ImageIndex = i - 1 + ((i == selectedIndex) ? 3 : 0);
			}
		}

		/// <summary>
		/// Only a single item has a caption value. Failures are logged and swallowed so that a
		/// formatting problem does not break Init or the update handlers.
		/// </summary>
		private void SetCostSourceTabTitles() {
			try {
				if (!mIsMultiselect) {
					ColumnInfo ci = CostItemFactory.GetFactory().GetColumnInfo("UnitCost");
					ICurrency c = mDialogController.DisplayedCurrency;
					IFormatProvider formatProvider;
					// Formats the value the same way as the UnitCost column: its decimal precision
					// and field format, and the currency the dialog is displaying.
					string format = DecimalPrecisionController.GetFormatString(ci.DecimalPrecision, ci.FieldFormat, c, out formatProvider);
					SetCostSourceTabTitle(this.mDetailTabIndex, TabTitleDetail, CostItem.DisplayedDetailUnitCost, formatProvider, format);
				}
			} catch (Exception e) {
				LogManager.Log(e);
			}
		}

		/// <summary>
		/// Shows NaN as 0. A negative tab index, meaning the page was never found, leaves every
		/// caption untouched.
		/// </summary>
		private void SetCostSourceTabTitle(int tabIndex, string tabTitle, double costValue, IFormatProvider formatProvider, string format) {
			if (double.IsNaN(costValue)) {
				costValue = 0f;
			}
			if (tabIndex >= 0) {
				this.mWorkspaceTabControl.TabPages[tabIndex].Text = string.Format(TabFormatString, tabTitle, String.Format(formatProvider, format, costValue));
			}
		}

		/// <summary>
		/// Lets callers switch to the tab for a given cost source; anything that is not a detail
		/// source falls back to the summary tab.
		/// </summary>
		public void SetSelectedCostSourceTab(CostSource costSource) {
			mWorkspaceTabControl.SelectedTabPageIndex = GetCostSourceTabIndex(costSource, mCostSummaryTabIndex);
		}

		private void HandleHDSupportItemSelected(object sender, EventArgs e) {
			base.RestoreDefaultLayout();
		}

		/// <summary>
		/// Exposes the dialog's controller; it is null until the first Init.
		/// </summary>
		public RecordDialogController Controller { get { return mDialogController; } }

		public ArrayList CostItems { get { return mDialogController.GetBusinessObjects(); } }

		/// <summary>
		/// The first selected item, or null when nothing is selected. Several single-item code
		/// paths assume it is not null.
		/// </summary>
		private CostItem CostItem {
			get {
				ArrayList costItems = CostItems;
				return ((costItems != null && costItems.Count > 0) ? (CostItem)costItems[0] : null);
			}
		}

		private ArrayList GetEmployments(CostItem costItem) {
			return costItem.Employments;
		}

		/// <summary>
		/// True when there are no items, or when any selected item has child cost items. Only when
		/// every item is a leaf do the adjustment columns and the employment grid appear.
		/// </summary>
		private bool IsSuperior {
			get {
				ArrayList costItems = CostItems;
				if (costItems == null || costItems.Count == 0) return true;
				foreach (CostItem costItem in costItems) {
					if (costItem.ChildCostItems.Length != 0) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Raised by the controller after new records are set. It recomputes production and
		/// refreshes every bound control.
		/// </summary>
		private void HandleBusinessObjectsSet(object sender, EventArgs e) {
			mProductionControlHelper.UpdateProduction();

			HandleSuspendedChanged();
		}

		private void HandleSuspendedChanged() {
			mDialogController.UpdateControls();
		}

		/// <summary>
		/// Saves the tree layout each time the dialog is hidden, not only when it closes.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);

			if (!this.Visible) {
				tlCostSummary.SaveLayout();
			}
		}

		/// <summary>
		/// Saves the layout and then removes the subscriptions made in Init and in the selection
		/// handler. The cached handler fields are set back to null, so the Init checks that test
		/// them for null would subscribe again.
		/// </summary>
		private void HandleFormAboutToClose(object sender, EventArgs e) {
			base.SaveLayout();

			AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= mCurrentDisplayCurrencyChangedHandler;
			AppConfiguration.Instance.UnitOfMeasureViewModeUpdated -= UnitOfMeasureViewModeUpdatedHandler;
			InputController.Instance.InputControlInfoRequested -= mInputControlEventHandler;
			InputController.Instance.InputStatusChanged -= mInputStatusChangedEventHandler;

			// Unhooks CostsUpdated from every employment of every loaded item, not only the
			// selected ones, because the selection may have changed since the handlers were
			// attached.
			ArrayList costItems = CostItems;
			if (costItems != null) {
				foreach (CostItem costItem in costItems) {
					foreach (Employment employment in GetEmployments(costItem)) {
						employment.CostsUpdated -= CostsUpdatedHandler;
					}
				}
			}

			JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
			CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, CostItemsUpdatedHandler);
			EmploymentFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, EmploymentsChangedHandler);
			CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, CurrenciesUpdatedHandler);

			// These two are removed here, but Init adds them only while mDialogController is null,
			// so they are not added again for this controller.
			mDialogController.FormAboutToClose -= FormAboutToCloseHandler;
			mDialogController.BusinessObjectsSet -= BusinessObjectsSetHandler;

			if (mResourceBreakdownController != null) {
				mResourceBreakdownController.CostChangedHandler = null;
			}

			// DetailView is checked for null because the detail view may never have been created.
			if (DetailView != null) {
				DetailView.SelectionChanged -= SelectionChangedHandler;
				DetailView.FocusedRowChanged -= FocusedRowChangedHandler;
			}
			gridEmployment.PrimaryView.SelectionChanged -= SelectionChangedHandler;
			gridEmployment.PrimaryView.FocusedRowChanged -= FocusedRowChangedHandler;
			headerMain.lkupUM.GotFocus -= LookUpEditGotFocusHandler;
			tlCostSummary.GetNodeDisplayValue -= NodeDisplayHandler;
			tlCostSummary.NodeCellStyle -= CellStyleHandler;
			tlCostSummary.CellValueChanged -= CellValueChangedHandler;
			tlCostSummary.FocusedNodeChanged -= FocusedNodeChangedHandler;
			tlCostSummary.MouseMove -= CostItemGUIUtils.MouseOverHandler;
			gridEmployment.MouseMove -= CostItemGUIUtils.MouseOverHandler;

			gridEmployment.ViewLoaded -= HandleEmploymentGridViewLoaded;

			mFormAboutToCloseHandler = null;
			mCostItemsUpdatedHandler = null;
			mEmploymentsChangedHandler = null;
			mCurrenciesUpdatedHandler = null;
			mCostsUpdatedHandler = null;
			mSelectionChangedHandler = null;
			mFocusedRowChangedHandler = null;
			mLookUpEditGotFocusHandler = null;
			mNodeDisplayHandler = null;
			mCellStyleHandler = null;
			mCellValueChangedHandler = null;
			mFocusedNodeChangedHandler = null;
			mUnitOfMeasureViewModeUpdatedHandler = null;
			mCurrentDisplayCurrencyChangedHandler = null;

			mDialogController.ControlToFocusRequested -= HandleControlToFocusRequested;
		}

		#endregion

		#region ICostChangedHandler Members

		/// <summary>
		/// Callback for changes to the resource costs.
		/// </summary>
		/// <param name="sender">The object raising the event.</param>
		/// <param name="args">More information about the change.</param>
		public void HandleCostChanged(object sender, CostChangedEventArgs args) {
			// Acts only on the breakdown controller this dialog created, and only in single-item
			// mode, where a set of selected employments exists.
			if (!mIsMultiselect && sender == mResourceBreakdownController) {
				int scale = args.Scale;
				int categoryIndex = args.CostCategory.Index;
				double cost = args.NewCost;

				string taskName = GenerateEmploymentCostsTaskName(args.ColumnName, categoryIndex, scale, cost, false);
				// The cost change runs as a work request over the selected resource employments,
				// or the focused ones when none are selected, and marks the record dirty.
				BusinessObjectFactory.RequestWork(mDialogController.JobArray, this.GetType(), "SetEmploymentCostsWork", false, false, taskName, new object[] { mJob, GetSelectedResourceEmployments(true), scale, categoryIndex, cost });
				// Marks the record dirty as soon as the work is requested; the employments
				// themselves change inside SetEmploymentCostsWork.
				mDialogController.SetRecordDirty();
			}
		}

		private string GenerateEmploymentCostsTaskName(string fieldName, int categoryIndex, int scale, double value, bool isRate) {
			return "Set Employed Resource Cost";
		}

		/// <summary>
		/// Redraws both the breakdown and the employment grid after employment costs change.
		/// </summary>
		private void RefreshResourceCosts() {
			mResourceBreakdownController.DisplayCosts();
			InvalidateEmploymentGrid();
		}

		/// <summary>
		/// Exits if the dialog is no longer alive or the grid has been disposed. Called off the GUI
		/// thread, it re-posts itself only when the grid's handle exists; otherwise nothing is
		/// redrawn.
		/// </summary>
		private void InvalidateEmploymentGrid() {
			if (IsAlive && !gridEmployment.IsDisposed) {
				if (!GuiThreadInvoker.InvokeRequired) {
					gridEmployment.Invalidate();
				} else if (gridEmployment.IsHandleCreated) {
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(InvalidateEmploymentGrid));
				}
			}
		}


		/// <summary>
		/// Invoked by name through RequestWork, so its name and parameter order (job, employments,
		/// scale, categoryIndex, newValue) must match the object array built in HandleCostChanged.
		/// </summary>
		protected static void SetEmploymentCostsWork(Job job, ArrayList employments, int scale, int categoryIndex, double newValue) {
			// Every employment is changed inside one batch on the employment factory for this job,
			// opened here and closed after the loop.
			EmploymentFactory.GetFactory().BeginBatchOperation(job);

			foreach (Employment employment in employments) {
				employment.SetDisplayedUnitCost(scale, categoryIndex, newValue);
				employment.UpdateIsDelta();
			}

			EmploymentFactory.GetFactory().EndBatchOperation(job);
		}

		#endregion

		#region Cost Summary Grid Methods

		private void HandleLookUpEditGotFocus(object sender, EventArgs e) {
			if (tlCostSummary.ActiveEditor != null) {
				// Close the grid cell editor. This is necessary because IME churns the CPU when
				// a cell editor and a combo box are open at the same time.
				tlCostSummary.CloseEditor();
			}
		}

		/// <summary>
		/// Events from other threads are re-posted to the GUI thread through the cached handler. On
		/// the GUI thread, nothing is done once the tree has been disposed.
		/// </summary>
		private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs e) {
			if (IsAlive) {
				if (GuiThreadInvoker.InvokeRequired) {
					GuiThreadInvoker.BeginInvoke(CostItemsUpdatedHandler, new object[] { (e) });
				} else if (!tlCostSummary.IsDisposed) {

					ArrayList costItems = CostItems;
					bool checkSourceUpdate = false;
					bool checkCostUpdate = false;
					bool checkUOMUpdate = false;
					bool checkHoursPerUpdate = false;
					bool updated = false;
					bool checkManHours = false;
					bool checkParentUpdate = false;
					bool checkSuspended = false;
					bool checkUsePeriodQuantities = false;

					// Only updates to items currently in the dialog count. Each flag records which
					// kind of property changed, so that every refresh below runs at most once per
					// event, however many items changed.
					foreach (BusinessObjectUpdatedEventArgs a in e.UpdatedArgsList) {
						CostItem ci = a.UpdatedObject as CostItem;
						if (ci != null && costItems.Contains(ci)) {
							if (a.Contains("CostSourceUID")) {
								checkSourceUpdate = true;
							}
							if (a.Contains("TotalCost") || a.Contains("UnitCost")) {
								checkCostUpdate = true;
							}
							if (a.Contains("UnitOfMeasureUID")) {
								checkUOMUpdate = true;
							}
							if (a.Contains("Hours")) {
								checkHoursPerUpdate = true;
							}
							if (a.Contains("ManHoursSummary") || a.Contains("EquipHoursSummary")) {
								checkManHours = true;
							}
							if (a.Contains("ParentUID")) {
								checkParentUpdate = true;
							}
							if (a.Contains("IsSuspended")) {
								checkSuspended = true;
							}
							if (a.Contains("UsePeriodQuantities")) {
								checkUsePeriodQuantities = true;
								// Refreshed immediately inside the loop rather than being deferred
								// to the flag checks below.
								mDialogController.UpdateControl("DefaultCostCurveUID");
							}
							updated = true;
						}
					}
					// Nothing is refreshed when the event concerned only items that are not in
					// this dialog.
					if (updated) {
						if (checkSourceUpdate && this.CostItem.CostSource != null) {
							SetCostSourceTabImages();
						}
						if (checkCostUpdate) {
							UpdateCostSummary();
						}
						if (checkUOMUpdate && this.CostItem.UnitOfMeasure != null) {
							mProductionControlHelper.UpdateProduction();
						}

                        // Production indicators respond to a unit-of-measure change only when a
                        // unit is set, but to an hours change unconditionally.
                        if ((checkUOMUpdate && this.CostItem.UnitOfMeasure != null) || checkHoursPerUpdate) {
							mProductionControlHelper.UpdateProductionIndicators();
						}

						if (checkManHours) {
							mProductionControlHelper.UpdateProductivityFactorIndicators();
						}

						// A parent change reuses the full records-set refresh: production is
						// recomputed and the controls are updated.
						if (checkParentUpdate) {
							HandleBusinessObjectsSet(null, null);
						}

						if (checkSuspended) {
							HandleSuspendedChanged();
						}

						if (checkUsePeriodQuantities) {
							this.gridEmployment.RefreshLayout();
						}

						// Runs after every relevant update, because a child being added or removed
						// can flip superior status and with it the tree's column set.
						UpdateIsSuperior();

						UpdateReadOnlyTreeListColumns();

						SetCostSourceTabTitles();
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the summary only when the currency being displayed is among the updated
		/// objects and its Code changed.
		/// </summary>
		private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e) {
			if (IsAlive) {
				if (GuiThreadInvoker.InvokeRequired) {
					GuiThreadInvoker.BeginInvoke(CurrenciesUpdatedHandler, new object[] { (e) });
				} else if (!tlCostSummary.IsDisposed) {

					ArrayList costItems = CostItems;
					Currency c = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob);
					// Falls back to the first item's displayed currency when the factory returns
					// none, but only if all selected items share one CurrencyUID.
					if (c == null && !mDialogController.HaveDifferentValues("CurrencyUID")) {
						//Looks like there is a display currency, however, the dialog data is not is sync yet. dialog controller will update
						c = (Currency)this.CostItem.DisplayedCurrency;
					}
					if (c != null) {
						bool updated = false;
						foreach (BusinessObjectUpdatedEventArgs a in e.UpdatedArgsList) {
							if (c.Equals(a.UpdatedObject) && a.Contains("Code")) {
								updated = true;
								break;
							}
						}
						if (updated) {
							UpdateCostSummary();
						}
					}

				}
			}
		}

		/// <summary>
		/// Single-item mode only. Calls from other threads are re-posted to the GUI thread through
		/// the cached handler.
		/// </summary>
		private void HandleEmploymentsChanged(BusinessObjectsChangedEventArgs args) {
			if (IsAlive && !mIsMultiselect) {
				if (GuiThreadInvoker.InvokeRequired) {
					GuiThreadInvoker.BeginInvoke(EmploymentsChangedHandler, new object[] { (args) });
				} else if (!gridEmployment.IsDisposed) {
					bool gridMutated = (args.DeletedArgsList.Count != 0);

					// Collects newly created, non-deleted assembly employments of the current
					// item. BinarySearch followed by Insert(~index) keeps the list sorted by the
					// elements' default comparison and drops duplicates.
					ArrayList newAssemblyEmployments = new ArrayList();
					for (int n = 0; n < args.CreatedArgsList.Count; n++) {
						Employment employment = (Employment)((BusinessObjectCreatedEventArgs)args.CreatedArgsList[n]).CreatedObject;
						if (!employment.IsDeleted && employment.CostItem == this.CostItem && employment is AssemblyEmployment) {
							int index = newAssemblyEmployments.BinarySearch(employment);
							if (index < 0) {
								newAssemblyEmployments.Insert(~index, employment);
							}
						}
					}

					// Runs for any created, deleted or changed employment, not only for new
					// assemblies.
					RefreshResourceCosts();

					// Expansion is posted with BeginInvoke, so it runs after this handler returns,
					// and only when assemblies are set to start expanded.
					if (newAssemblyEmployments.Count > 0 && !AppConfiguration.Instance.EmployedAssembliesCollapsed) {
						GuiThreadInvoker.BeginInvoke(new ArrayListDelegate(ExpandAssemblyEmployments), new object[] { newAssemblyEmployments });
					}
				}
			}
		}

		/// <summary>
		/// Skips assemblies deleted between the posting and this run, and expands each remaining
		/// row together with all of its nested rows.
		/// </summary>
		private void ExpandAssemblyEmployments(ArrayList assemblyEmployments) {
			if (IsAlive) {
				foreach (AssemblyEmployment e in assemblyEmployments) {
					if (!e.IsDeleted) {
						int rowHandle = gridEmployment.GetRowHandleByKey(gridEmployment.PrimaryView, e);
						gridEmployment.ExpandRecursively(gridEmployment.PrimaryView, rowHandle);
					}
				}
			}
		}

		private void UpdateIsSuperior() {
			bool isSuperior = IsSuperior;
			// The columns are rebuilt only on the first pass or when superior status flips.
			// Otherwise only the currency formats of the existing columns are refreshed.
			if (mIsFirstTime || isSuperior != mIsSuperior) {
				tlCostSummary.BeginUpdate();

				// Clearing the columns drops any per-column state. The "Is Percent" editor that
				// Init assigns is set only when Init creates that editor, and the read-only flags
				// are reset below.
				tlCostSummary.Columns.Clear();
				mIsSuperior = isSuperior;

				// A superior item gets three read-only columns: Cost Category, Unit Cost and Total
				// Cost.
				TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Cost Category", TreeListColumnCaptionCostCategory, null, FieldFormat.Text), true);
				TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Unit Cost", TreeListColumnCaptionUnitCost, null, FieldFormat.Currency), true);
				TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Total Cost", TreeListColumnCaptionTotalCost, null, FieldFormat.Currency), true);

				// A leaf item gets four more, seven in all. Adjustment Rate and Adjustment Amount
				// are left editable; the "Is Percent" column is read-only and at least 36 pixels
				// wide.
				if (!mIsSuperior) {
					TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Detail Cost Total", TreeListColumnCaptionUnadjustedCostTotal, null, FieldFormat.Currency), true);
					AddTreeListColumn(tlCostSummary, "Adjustment Rate", TreeListColumnCaptionAdjustmentRate, repositoryItemPercents, FieldFormat.Number);
					TreeListEx.SetColumnReadOnly(AddTreeListColumn(tlCostSummary, "Is Percent", string.Empty, repositoryItemIsPercent, FieldFormat.Text, 36), true);
					AddTreeListColumn(tlCostSummary, "Adjustment Amount", TreeListColumnCaptionAdjustmentAmount, repositoryItemAmounts, FieldFormat.Currency);
				}

				tlCostSummary.EndUpdate();

				// Custom captions and the saved layout are loaded only after the first build,
				// under the dialog's layout key.
				if (mIsFirstTime) {
					tlCostSummary.InitCustomCaptions(mTreeLayoutKeyCostSummary, new string[] { TreeColumnNames.IsPercent });
					tlCostSummary.InitLayout(mTreeLayoutKeyCostSummary);

				}

				// The employment setup panel and the breakdown are usable only for a single leaf
				// item.
				mEmploymentSetupControl.Enabled = !mIsMultiselect && !mIsSuperior;
				mResourceCostBreakdownControl.Enabled = !mIsMultiselect && !mIsSuperior;
			} else {
				RefreshCurrencyDependentTreeColumns(tlCostSummary);
			}

			UpdateEmploymentGridVisibility();
		}

		private void UpdateEmploymentGridVisibility() {
			// The grid is shown only for a single leaf item. Otherwise the host panel is darkened
			// and an explanatory label takes the grid's place.
			gridEmployment.Visible = !mIsMultiselect && !mIsSuperior;
			gridEmployment.Parent.BackColor = gridEmployment.Visible ? SystemColors.Control : SystemColors.ControlDark;
			if (!gridEmployment.Visible) {
				Label lblRefScript = null;
				// The label carries no Name, and it is found again by that empty Name, so repeated
				// calls reuse one label instead of adding another.
				foreach (Control c in gridEmployment.Parent.Controls) {
					if (c is Label && c.Name == string.Empty) {
						lblRefScript = (Label)c;
						break;
					}
				}
				if (lblRefScript == null) {
					lblRefScript = new Label();
					lblRefScript.Location = new Point(10, 10);
					// Sized to the host panel less 12 pixels in each direction, and anchored on
					// all sides so it follows later resizes.
					lblRefScript.Size = new Size(gridEmployment.Parent.ClientSize.Width - 12, gridEmployment.Parent.ClientSize.Height - 12);
					lblRefScript.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
					gridEmployment.Parent.Controls.Add(lblRefScript);
				}

				// The multi-edit text differs from the superior text. The superior text adds a
				// hint chosen by whether the controller's Next button is present and enabled.
				if (mIsMultiselect) {
					lblRefScript.Text = UIContent.CostItemDialogLabelEmploymentsMultiEdit;
				} else {
					lblRefScript.Text = UIContent.CostItemDialogLabelEmploymentsSuperior + '\n';
					if (mDialogController.mNextButton != null && mDialogController.mNextButton.Enabled) {
						lblRefScript.Text += UIContent.CostItemDialogLabelEmploymentsOpenNext;
					} else {
						lblRefScript.Text += UIContent.CostItemDialogLabelEmploymentsOpenSubordinate;
					}
				}
			}
		}

		/// <summary>
		/// Captions are read from UIContent once, when the class is first used.
		/// </summary>
		private static readonly string TreeListColumnCaptionCostCategory = UIContent.CostItemDialogTreeColumnCostCategory;
		private static readonly string TreeListColumnCaptionTotalCost = UIContent.CostItemDialogTreeColumnTotalCost;
		private static readonly string TreeListColumnCaptionUnitCost = UIContent.CostItemDialogTreeColumnUnitCost;
		private static readonly string TreeListColumnCaptionUnadjustedCostTotal = UIContent.CostItemDialogTreeColumnUnadjustedCostTotal;
		private static readonly string TreeListColumnCaptionAdjustmentRate = UIContent.CostItemDialogTreeColumnAdjustmentRate;
		private static readonly string TreeListColumnCaptionAdjustmentAmount = UIContent.CostItemDialogTreeColumnAdjustmentAmount;

		/// <summary>
		/// Field names shared by the DataTable columns and the tree columns; the Is…Field helpers
		/// below classify a column by its field name.
		/// </summary>
		private static class TreeColumnNames {
			public const string CostCategoryUID = "CostCategoryUID";
			public const string ParentUID = "ParentUID";
			public const string CostCategory = "Cost Category";
			public const string CostCategoryInstance = "CostCategoryInstance";
			public const string UnitCost = "Unit Cost";
			public const string TotalCost = "Total Cost";
			public const string UnadjustedTotalCost = "Detail Cost Total";
			public const string AdjustmentRate = "Adjustment Rate";
			public const string IsPercent = "Is Percent";
			public const string AdjustmentAmount = "Adjustment Amount";

			public static bool IsIndicatorField(string fieldName) {
				return (fieldName == IsPercent);
			}

			public static bool IsPercentField(string fieldName) {
				return (fieldName == AdjustmentRate);
			}

			public static bool IsCurrencyField(string fieldName) {
				return (IsUnitField(fieldName) || IsTotalField(fieldName));
			}

			public static bool IsUnitField(string fieldName) {
				return (fieldName == UnitCost);
			}

			/// <summary>
			/// Adjustment Amount counts as a total field, so it is formatted with zero decimals
			/// like the other totals.
			/// </summary>
			public static bool IsTotalField(string fieldName) {
				return (fieldName == TotalCost || fieldName == UnadjustedTotalCost || fieldName == AdjustmentAmount);
			}

			/// <summary>
			/// Only these two columns are ever handed to the adjustment work or checked for input
			/// locks.
			/// </summary>
			public static bool IsEditableField(string fieldName) {
				return (fieldName == AdjustmentRate || fieldName == AdjustmentAmount);
			}
		}

		private delegate void ArrayListDelegate(ArrayList args);

		/// <summary>
		/// Runs after a tree cell is edited. The text is parsed using the focused column's format
		/// provider; a value that cannot be parsed is logged and then applied as 0.
		/// </summary>
		private void HandleTreeListColumnChanged(object sender, CellValueChangedEventArgs args) {
			ArrayList costItems = CostItems;
			TreeListEx tl = sender as TreeListEx;
			if (tl != null && tl.FocusedColumn != null && tl.FocusedNode != null) {
				string fieldName = tl.FocusedColumn.FieldName;
				double number = 0f;
				try {
					IFormatProvider fp = null;
					if (tl.FocusedColumn.Format != null) {
						fp = tl.FocusedColumn.Format.Format;
					}
					// Parse value according to column format
					number = NumberParser.ParseDouble(args.Value.ToString(), fp, NumberStyles.Float | NumberStyles.AllowThousands);
				} catch (Exception e) {
					LogManager.Log(Level.PROGRAM, string.Format("{0}: type: {1} value: {2}", args.Value.GetType().FullName, args.Value, e.Message));
					number = 0;
				}

				// The category is taken from the hidden CostCategoryInstance value of the focused
				// node, not from the edited cell.
				CostCategory costCategory = (tl.FocusedNode[TreeColumnNames.CostCategoryInstance] as CostCategory);
				if (sender == tlCostSummary) {
					SetAdjustmentValue(fieldName, costCategory.Index, number);
				}
			}
		}

		/// <summary>
		/// The change is applied to every selected item through SetAdjustmentValueWork, so in
		/// multi-edit a single cell edit sets the same adjustment on all items.
		/// </summary>
		private void SetAdjustmentValue(string fieldName, int categoryIndex, double val) {
			string taskName = GenerateAdjustmentTaskName(fieldName, categoryIndex, val, TreeColumnNames.IsPercentField(fieldName));
			BusinessObjectFactory.RequestWork(mDialogController.JobArray, this.GetType(), "SetAdjustmentValueWork", true, false, taskName, new object[] { mJob, CostItems, fieldName, categoryIndex, val });
			mDialogController.SetRecordDirty();
		}

		private string GenerateAdjustmentTaskName(string fieldName, int categoryIndex, double val, bool isRate) {
			return "Set Cost Item Adjustment";
		}

		/// <summary>
		/// Invoked by name through RequestWork. Any field other than Adjustment Rate or Adjustment
		/// Amount is ignored, so no batch is opened for it.
		/// </summary>
		protected static void SetAdjustmentValueWork(Job job, ArrayList costItems, string fieldName, int categoryIndex, double value) {
			if (TreeColumnNames.IsEditableField(fieldName)) {
				CostItemFactory.GetFactory().BeginBatchOperation(job);

				if (fieldName == TreeColumnNames.AdjustmentRate) {
					foreach (CostItem costItem in costItems) {
						costItem.SetAdjustmentRate(categoryIndex, value);
						costItem.SetImmediateCostDirty();
					}
				} else if (fieldName == TreeColumnNames.AdjustmentAmount) {
					foreach (CostItem costItem in costItems) {
						// The amount typed in the tree is a displayed value, so it is passed
						// through GetStoredTotalCostValue before it is stored. UpdateCostSummary
						// passes stored amounts through GetDisplayedTotalCostValue to show them.
						costItem.SetAdjustmentAmount(categoryIndex, costItem.GetStoredTotalCostValue(value));
						costItem.SetImmediateCostDirty();
					}
				}

				CostItemFactory.GetFactory().EndBatchOperation(job);
			}
		}


		private void HandleFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e) {
			UpdateReadOnlyTreeListColumns();
		}

		/// <summary>
		/// Chooses which tree columns the user may edit for the focused category. With no focused
		/// node, nothing changes.
		/// </summary>
		private void UpdateReadOnlyTreeListColumns() {
			if (tlCostSummary.FocusedNode != null) {
				if (((CostCategory)tlCostSummary.FocusedNode[TreeColumnNames.CostCategoryInstance]).Parent == null) {
					//The current implementation will loose Variation values. There is work todo before this can be allowed.
					foreach (DevExpress.XtraTreeList.Columns.TreeListColumn c in tlCostSummary.Columns) {
						TreeListEx.SetColumnReadOnly(c, true);
					}
					tlCostSummary.FocusedNode.Expanded = true;
				} else if (mDialogController.HaveDifferentValues("CurrencyUID")) {
					foreach (DevExpress.XtraTreeList.Columns.TreeListColumn c in tlCostSummary.Columns) {
						TreeListEx.SetColumnReadOnly(c, true);
					}
				} else if (InputController.Instance.IsEnabled(mJob.Code)) {
					int costCategoryUID = (int)tlCostSummary.FocusedNode[TreeColumnNames.CostCategoryUID];
					ArrayList bo = mDialogController.GetBusinessObjects();
					foreach (DevExpress.XtraTreeList.Columns.TreeListColumn c in tlCostSummary.Columns) {
						if (TreeColumnNames.IsEditableField(c.FieldName)) {
							string cn = GetProtectionColumnName(tlCostSummary, costCategoryUID, c.FieldName);
							bool ro = cn != null && InputController.Instance.IsInputLocked(bo, cn);
							TreeListEx.SetColumnReadOnly(c, ro);
						}
					}
				} else {
					foreach (DevExpress.XtraTreeList.Columns.TreeListColumn c in tlCostSummary.Columns) {
						if (TreeColumnNames.IsEditableField(c.FieldName)) {
							TreeListEx.SetColumnReadOnly(c, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Re-registers each currency column with the controller's currently displayed currency, so
		/// totals use the right symbol and format.
		/// </summary>
		private void RefreshCurrencyDependentTreeColumns(TreeListEx treeList) {
			foreach (DevExpress.XtraTreeList.Columns.TreeListColumn c in treeList.Columns) {
				DecimalPrecisionController.FormatInfo fi = mDpController.GetFormatInfo(c);
				if (fi != null && fi.IsCurrency) {
					mDpController.AddTreeListColumn(c, fi.DecimalPrecision, fi.FieldFormat, mDialogController.DisplayedCurrency);
				}
			}
		}

		private DevExpress.XtraTreeList.Columns.TreeListColumn AddTreeListColumn(TreeListEx treeListEx, string fieldName, string caption, RepositoryItem editor, FieldFormat fType) {
			return AddTreeListColumn(treeListEx, fieldName, caption, editor, fType, -1);
		}

		/// <summary>
		/// A minWidth of -1 leaves the column's minimum width as it is. A null editor means the
		/// column gets the shared read-only editor.
		/// </summary>
		private DevExpress.XtraTreeList.Columns.TreeListColumn AddTreeListColumn(TreeListEx treeListEx, string fieldName, string caption, RepositoryItem editor, FieldFormat fType, int minWidth) {
			DevExpress.XtraTreeList.Columns.TreeListColumn c = treeListEx.Columns.AddField(fieldName);
			c.Caption = caption;
			if (editor == null) {
				c.ColumnEdit = repositoryItemReadOnly;
			} else {
				c.ColumnEdit = editor;
			}
			// Setting VisibleIndex to the column count after adding the column puts each new
			// column last, so the order of the calls gives the display order.
			c.VisibleIndex = treeListEx.Columns.Count;
			c.BestFit();
			if (minWidth > -1) {
				c.MinWidth = minWidth;
			}

			// Precision by field: totals (including Adjustment Amount) get zero decimals,
			// Adjustment Rate gets three, and every other column gets two.
			DecimalPrecision precision = DecimalPrecision.Two;
			if (TreeColumnNames.IsTotalField(fieldName)) {
				precision = DecimalPrecision.Zero;
			} else if (TreeColumnNames.IsPercentField(fieldName)) {
				precision = DecimalPrecision.Three;
			}
			if (fType == FieldFormat.Currency) {
				mDpController.AddTreeListColumn(c, precision, fType, mDialogController.DisplayedCurrency);
			} else {
				mDpController.AddTreeListColumn(c, precision, fType);
			}
			SetTreeListColumnOptions(c);
			return c;
		}

		private void SetTreeListColumnOptions(DevExpress.XtraTreeList.Columns.TreeListColumn column) {
			// Do not allow the column to move by dragging
			column.OptionsColumn.AllowMove = false;
			// Do not allow the column to move by itself to the CustomizationForm
			column.OptionsColumn.AllowMoveToCustomizationForm = false;
			column.OptionsColumn.AllowSort = false;
			// Do not show the column in the CustomizationForm 
			column.OptionsColumn.ShowInCustomizationForm = false;
		}


		/// <summary>
		/// Formats cell text only. A DBNull value, which UpdateCostSummary writes where the
		/// selected items disagree, is shown as the variation text.
		/// </summary>
		private void HandleTreeListGetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e) {
			if (TreeColumnNames.IsIndicatorField(e.Column.FieldName)) {
				CostCategory cost = e.Node[TreeColumnNames.CostCategoryInstance] as CostCategory;
				// A category with children shows no "Is Percent" value at all, because adjustments
				// are set only on leaf categories.
				if (cost == null || cost.HasChildren) {
					// If this is a supperior find an handler the value to null
					e.Value = null;
				} else if (e.Value == null || Convert.IsDBNull(e.Value)) {
					e.Value = Variation.VariationText;
				}
			} else if (TreeColumnNames.IsPercentField(e.Column.FieldName)) {
				if (e.Value == null || Convert.IsDBNull(e.Value)) {
					e.Value = Variation.VariationText;
				} else if (e.Value is double) {
					double val = (double)e.Value;
					// A rate that is infinite or NaN is shown as the not-applicable abbreviation
					// instead of a number.
					if (double.IsInfinity(val) || double.IsNaN(val)) {
						e.Value = UIContent.NotApplicableAbbreviated;
					}
				}
			} else if (TreeColumnNames.IsCurrencyField(e.Column.FieldName)) {
				if (e.Value == null || Convert.IsDBNull(e.Value)) {
					e.Value = Variation.VariationText;
				}
			}
		}

		private void HandleCostSummaryGetCustomNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e) {
			// Only the Cost Category cell is tinted, and only when at least one selected item has
			// an adjustment on that category.
			if (!Convert.IsDBNull(e.Node[e.Column.FieldName]) && e.Column.FieldName == TreeColumnNames.CostCategory) {
				CostCategory c = (CostCategory)e.Node[TreeColumnNames.CostCategoryInstance];
				foreach (CostItem costItem in CostItems) {
					if (costItem.IsCategoryAdjusted(c)) {
						e.Appearance.Options.UseBackColor = true;
						e.Appearance.BackColor = Variation.ColorADJ;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Builds the category skeleton of the tree. Called off the GUI thread, it re-posts itself;
		/// a disposed tree is left alone.
		/// </summary>
		private void CreateCostSummaryTable() {
			if (IsAlive) {
				if (!GuiThreadInvoker.InvokeRequired) {
					if (!tlCostSummary.IsDisposed) {
						ArrayList costItems = CostItems;

						tlCostSummary.BeginUpdate();
						// Creates the schema on the first pass only; later passes clear the rows
						// and keep the same table.
						if (mIsFirstTime) {
							mCostSummaryTable = new DataTable("CostSummary");
							mCostSummaryTable.Columns.Add(TreeColumnNames.CostCategoryUID, typeof(int));
							mCostSummaryTable.Columns.Add(TreeColumnNames.ParentUID, typeof(int));
							mCostSummaryTable.Columns.Add(TreeColumnNames.CostCategory, typeof(string));
							mCostSummaryTable.Columns.Add(TreeColumnNames.UnitCost, typeof(double));
							mCostSummaryTable.Columns.Add(TreeColumnNames.TotalCost, typeof(double));
							mCostSummaryTable.Columns.Add(TreeColumnNames.UnadjustedTotalCost, typeof(double));
							mCostSummaryTable.Columns.Add(TreeColumnNames.AdjustmentRate, typeof(double));
							mCostSummaryTable.Columns.Add(TreeColumnNames.IsPercent, typeof(bool));
							mCostSummaryTable.Columns.Add(TreeColumnNames.AdjustmentAmount, typeof(double));
							mCostSummaryTable.Columns.Add(TreeColumnNames.CostCategoryInstance, typeof(CostCategory));
						} else {
							mCostSummaryTable.Rows.Clear();
						}
						mCostSummaryTable.BeginLoadData();

						bool multipleCurrency = mDialogController.HaveDifferentValues("CurrencyUID");
						CostItem costItem0 = (CostItem)costItems[0];


						//Fill table first with just Cost Caption
						foreach (CostCategory cat in CostCategoryManager.CostCategories) {
							int catIndex = cat.Index;
							DataRow row = mCostSummaryTable.NewRow();
							row[TreeColumnNames.CostCategoryUID] = cat.UID;
							// Root categories get -1 as their ParentUID, which matches the
							// RootValue set below, so they appear at the top level of the tree.
							row[TreeColumnNames.ParentUID] = (cat.Parent != null) ? cat.Parent.UID : -1;
							row[TreeColumnNames.CostCategory] = cat.Caption;
							row[TreeColumnNames.CostCategoryInstance] = cat;
							mCostSummaryTable.Rows.Add(row);
						}
						mCostSummaryTable.EndLoadData();

						tlCostSummary.EndUpdate();
						// Binding happens once. Later calls change the rows of the table that is
						// already bound, rather than rebinding the tree.
						if (mIsFirstTime) {
							tlCostSummary.ParentFieldName = TreeColumnNames.ParentUID;
							tlCostSummary.KeyFieldName = TreeColumnNames.CostCategoryUID;
							tlCostSummary.RootValue = -1;
							tlCostSummary.DataSource = mCostSummaryTable;
						}
					}
				} else {
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(CreateCostSummaryTable));
				}
			}
		}

		/// <summary>
		/// Fills in the cost values for each category row. When several items are selected, a cell
		/// gets a value only if every item agrees on it, and otherwise gets DBNull.
		/// </summary>
		private void UpdateCostSummary() {
			if (IsAlive) {
				if (GuiThreadInvoker.InvokeRequired) {
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(UpdateCostSummary));
				} else {
					ArrayList costItems = CostItems;
					if (costItems.Count > 0) {
						tlCostSummary.BeginUpdate();

						RefreshCurrencyDependentTreeColumns(tlCostSummary);

						// A differing cost source blanks all six values. A differing currency also
						// blanks the four currency-based values, but keeps the rate and the
						// percent flag.
						bool sameCurrency = !mDialogController.HaveDifferentValues("CurrencyUID");
						bool multipleQuantity = mDialogController.HaveDifferentValues("TakeOffQuantity");
						bool sameSources = !mDialogController.HaveDifferentValues("CostSourceUID");

						List<double[]> adjustmentRates = new List<double[]>(costItems.Count);
						List<bool[]> adjustmentIsPercents = new List<bool[]>(costItems.Count);
						List<double[]> adjustmentAmounts = new List<double[]>(costItems.Count);
						List<double[]> immediateCosts = new List<double[]>(costItems.Count);
						List<double[]> detailTotalCosts = new List<double[]>(costItems.Count);
						List<double[]> detailUnitCosts = new List<double[]>(costItems.Count);

						// Every array is fetched once per item and then indexed by the category's
						// Index, which must lie within each array.
						foreach (CostItem costItem in costItems) {
							adjustmentRates.Add(costItem.GetAdjustmentRates());
							adjustmentIsPercents.Add(costItem.GetAdjustmentIsPercents());
							adjustmentAmounts.Add(costItem.GetAdjustmentAmounts());
							immediateCosts.Add(costItem.GetImmediateCosts());
							detailTotalCosts.Add(costItem.GetDisplayedTotalCosts(-1));
							detailUnitCosts.Add(costItem.GetDisplayedUnitCosts(-1));
						}

						CostItem firstCostItem = (CostItem)costItems[0];
						// The unit cost in every row is computed from the first item's displayed
						// take-off quantity.
						double totalTakeOffQuantity = firstCostItem.DisplayedTakeOffQuantity;

						foreach (DataRow row in mCostSummaryTable.Rows) {
							int catIndex = ((CostCategory)row[TreeColumnNames.CostCategoryInstance]).Index;

							bool checkAdjustmentRate = sameSources;
							bool checkAdjustmentIsPercent = sameSources;
							bool checkAdjustmentAmount = sameSources && sameCurrency;
							bool checkDetailCostTotal = sameSources && sameCurrency;
							bool checkCostTotal = sameSources && sameCurrency;
							bool checkUnitCost = sameSources && sameCurrency;

							double displayedAdjustmentRate = adjustmentRates[0][catIndex];
							bool displayedAdjustmentIsPercent = adjustmentIsPercents[0][catIndex];
							double displayedAdjustmentAmount = firstCostItem.GetDisplayedTotalCostValue(adjustmentAmounts[0][catIndex]);
							double displayedDetailTotalCost = firstCostItem.GetDisplayedTotalCostValue(immediateCosts[0][catIndex]);
							double displayedTotalCost = detailTotalCosts[0][catIndex];
							double displayedUnitCost = detailUnitCosts[0][catIndex];

							// Stops scanning items as soon as every flag is false. For example,
							// with rates 5, 5 and 7 for one category, the third item clears
							// checkAdjustmentRate, and the cell shows the variation text.
							for (int i = 1; (checkAdjustmentRate || checkAdjustmentIsPercent || checkAdjustmentAmount || checkDetailCostTotal || checkCostTotal || checkUnitCost) && i < costItems.Count; i++) {
								CostItem costItem = (CostItem)costItems[i];

								if (checkAdjustmentRate && AreDifferent(adjustmentRates[i][catIndex], displayedAdjustmentRate)) {
									checkAdjustmentRate = false;
								}
								if (checkAdjustmentIsPercent && adjustmentIsPercents[i][catIndex] != displayedAdjustmentIsPercent) {
									checkAdjustmentIsPercent = false;
								}
								if (checkAdjustmentAmount && AreDifferent(costItem.GetDisplayedTotalCostValue(adjustmentAmounts[i][catIndex]), displayedAdjustmentAmount)) {
									checkAdjustmentAmount = false;
								}
								if (checkDetailCostTotal && AreDifferent(costItem.GetDisplayedTotalCostValue(immediateCosts[i][catIndex]), displayedDetailTotalCost)) {
									checkDetailCostTotal = false;
								}
								if (checkCostTotal && AreDifferent(detailTotalCosts[i][catIndex], displayedTotalCost)) {
									checkCostTotal = false;
								}
								if (checkUnitCost && AreDifferent(detailUnitCosts[i][catIndex], displayedUnitCost)) {
									checkUnitCost = false;
								}
							}

							// DBNull marks disagreement; HandleTreeListGetNodeDisplayValue later
							// turns it into the variation text.
							row[TreeColumnNames.AdjustmentRate] = checkAdjustmentRate ? displayedAdjustmentRate : Convert.DBNull;
							row[TreeColumnNames.IsPercent] = checkAdjustmentIsPercent ? displayedAdjustmentIsPercent : Convert.DBNull;
							row[TreeColumnNames.AdjustmentAmount] = checkAdjustmentAmount ? displayedAdjustmentAmount : Convert.DBNull;
							row[TreeColumnNames.UnadjustedTotalCost] = checkDetailCostTotal ? displayedDetailTotalCost : Convert.DBNull;
							row[TreeColumnNames.TotalCost] = checkCostTotal ? displayedTotalCost : Convert.DBNull;
							// The unit cost is the first item's displayed total divided by its
							// take-off quantity, passed through GetGoodValue. For example, a total
							// of 1500 over a quantity of 300 passes 5.
							row[TreeColumnNames.UnitCost] = checkUnitCost ? firstCostItem.GetGoodValue(displayedTotalCost / totalTakeOffQuantity) : Convert.DBNull;
						}
						tlCostSummary.EndUpdate();
					}
				}
			}
		}

		/// <summary>
		/// Treats values less than 1e-08 apart as equal. So 2.0 and 2.5 differ, while 2.0 and
		/// 2.000000001 count as the same.
		/// </summary>
		private bool AreDifferent(double v1, double v2) {
			return Math.Abs(v2 - v1) >= 1e-08;
		}

		/// <summary>
		/// Same as GetSelectedEmployments, but accepts only resource employments.
		/// </summary>
		private ArrayList GetSelectedResourceEmployments(bool includeFocused) {
			return GetSelectedEmployments(includeFocused, true);
		}

		private ArrayList GetSelectedEmployments(bool includeFocused) {
			return GetSelectedEmployments(includeFocused, false);
		}

		/// <summary>
		/// Falls back to the focused rows when there is no usable selection. That can add two
		/// employments, one from the detail view and one from the primary view.
		/// </summary>
		private ArrayList GetSelectedEmployments(bool includeFocused, bool onlyResources) {
			ArrayList selectedEmployments = mEmploymentRegisterController.GetSelectedBusinessObjects(true, false);

			// If there is a case where an employment is not a resource employment, the selected
			// employment collection is immediately thrown out by nulling it.
			if (selectedEmployments != null) {
				for (int i = 0; i < selectedEmployments.Count; i++) {
					if (onlyResources && !(selectedEmployments[i] is ResourceEmployment)) {
						selectedEmployments = null;
						break;
					}
				}
			}

			if (selectedEmployments == null) {
				selectedEmployments = new ArrayList();

				if (includeFocused) {
					Employment employment = (Employment)RegisterController.GetBusinessObjectFromRowHandle(DetailView, DetailView.FocusedRowHandle);
					if (employment != null) {
						if (!onlyResources || employment is ResourceEmployment) {
							selectedEmployments.Add(employment);
						}
					}
					employment = (Employment)RegisterController.GetBusinessObjectFromRowHandle(gridEmployment.PrimaryView, gridEmployment.PrimaryView.FocusedRowHandle);
					if (employment != null) {
						if (!onlyResources || employment is ResourceEmployment) {
							selectedEmployments.Add(employment);
						}
					}
				}
			}

			return selectedEmployments;
		}

		private void HandleEmploymentFocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e) {
			HandleEmploymentSelectionChanged(sender, null);
		}

		/// <summary>
		/// Single-item only. It reloads the setup panel with every selected employment, and the
		/// breakdown with the resource employments among them.
		/// </summary>
		private void HandleEmploymentSelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs args) {
			if (!mIsMultiselect && this.CostItem != null) {
				ArrayList selectedEmployments = GetSelectedEmployments(true);

				ArrayList selectedResourceEmployments = (ArrayList)selectedEmployments.Clone();
				for (int i = 0; i < selectedResourceEmployments.Count; i++) {
					if (!(selectedResourceEmployments[i] is ResourceEmployment)) {
						// The index is stepped back after RemoveAt so that the element that
						// shifted into slot i is checked too.
						selectedResourceEmployments.RemoveAt(i--);
					}
				}

				// Removing before adding leaves each employment with at most one CostsUpdated
				// subscription, and only the selected resource employments keep one.
				foreach (Employment employment in GetEmployments(this.CostItem)) {
					employment.CostsUpdated -= CostsUpdatedHandler;
					if (selectedResourceEmployments.Contains(employment)) {
						employment.CostsUpdated += CostsUpdatedHandler;
					}
				}
				mEmploymentSetupController.SetBusinessObjects(selectedEmployments, false);
				mResourceBreakdownController.SetCostItems(selectedResourceEmployments);
			}
		}

		/// <summary>
		/// Refreshes the breakdown only when the employment that raised the event is among the
		/// selected resource employments.
		/// </summary>
		private void HandleCostsUpdated(object sender, EventArgs e) {
			if (IsAlive && !mIsMultiselect) {
				if (GuiThreadInvoker.InvokeRequired) {
					GuiThreadInvoker.BeginInvoke(mCostsUpdatedHandler, new object[] { (sender), (e) });
				} else {
					ArrayList selectedEmployments = GetSelectedResourceEmployments(true);
					if (selectedEmployments.Contains(sender)) {
						mResourceBreakdownController.SetCostItems(selectedEmployments);
					}
				}
			}
		}

		/// <summary>
		/// Handles the input control info requested event. This event is raised by the input controller when a
		/// control has gotten focus or lost it.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		private void HandleInputControlInfoRequested(InputControlEventArgs e) {
			// The tree reports itself as disabled while it is loading or updating, or when no node
			// or column is focused, or when the focused column has no protection name.
			if (e.Control == tlCostSummary) {
				TreeListEx treeList = (TreeListEx)e.Control;
				if (!treeList.IsLoading && !treeList.IsUpdateDataSourceInProgress && !treeList.IsUpdateInProgress) {
					// When the control has focus, we add it's info.
					if (tlCostSummary.FocusedNode != null && tlCostSummary.FocusedColumn != null) {
						int costCategoryUID = (int)tlCostSummary.FocusedNode[TreeColumnNames.CostCategoryUID];
						e.ColumnName = GetProtectionColumnName(treeList, costCategoryUID, tlCostSummary.FocusedColumn.FieldName);
						if (e.ColumnName != null) {
							e.BusinessObjects = mDialogController.GetBusinessObjects();
						} else {
							e.Enabled = false;
						}
					} else {
						e.Enabled = false;
					}
				} else {
					e.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Reused buffer for GetProtectionColumnName; it is emptied at the start of each call.
		/// </summary>
		private StringBuilder mColumnBuilder = new StringBuilder();

		/// <summary>
		/// Builds "Adjustment" + field name + '@' + category UID; for example, Adjustment Rate on
		/// category 12 gives "AdjustmentAdjustment Rate@12". It returns null for a UID of zero or
		/// less, another tree, or a column that is not editable.
		/// </summary>
		private string GetProtectionColumnName(TreeList treeList, int costCategoryUID, string treeFieldName) {
			if (costCategoryUID > 0) {
				mColumnBuilder.Remove(0, mColumnBuilder.Length);
				if (treeList == this.tlCostSummary && TreeColumnNames.IsEditableField(treeFieldName)) {
					mColumnBuilder.Append("Adjustment");
				}
				if (mColumnBuilder.Length > 0) {
					mColumnBuilder.Append(treeFieldName);
					mColumnBuilder.Append('@');
					mColumnBuilder.Append(costCategoryUID);
					return mColumnBuilder.ToString();
				}
			}
			return null;
		}

		private void HandleInputStatusChanged(InputStatusEventArgs e) {
			if (IsAlive) {
				// Reacts only to status changes of the controls named "tlPlug" or "tlCostSummary"
				// that involve one of the current items, and re-evaluates which columns are
				// locked.
				if (e.ControlName == "tlPlug" || e.ControlName == "tlCostSummary") {
					if (e.ContainsAnyOf(CostItems)) {
						if (GuiThreadInvoker.InvokeRequired) {
							GuiThreadInvoker.BeginInvoke(new MethodInvoker(UpdateReadOnlyTreeListColumns));
						} else {
							UpdateReadOnlyTreeListColumns();
						}
					}
				}
			}
		}

		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e) {
			// Ignores currency changes for other jobs. When mJob is null, the comparison is
			// against null.
			if (e.JobCode != mJob?.Code) {
				return;
			}

			HandleViewModeChanged();
			mResourceBreakdownController?.DisplayCosts();
		}

		private void HandleUnitOfMeasureViewModeUpdated(object sender, UnitOfMeasureViewModeUpdatedEventArgs e) {
			HandleViewModeChanged();
		}

		/// <summary>
		/// Shared by the currency and unit-of-measure handlers, because both change how quantities
		/// and costs are displayed.
		/// </summary>
		private void HandleViewModeChanged() {
			UpdateCostSummary();
			mProductionControlHelper.UpdateProduction();
			SetCostSourceTabTitles();
		}


		/// <summary>
		/// Each handler property creates its delegate on first access and then returns the same
		/// instance. After HandleFormAboutToClose sets the fields back to null, the next access
		/// creates a fresh one.
		/// </summary>
		private EventHandler FormAboutToCloseHandler {
			get {
				if (mFormAboutToCloseHandler == null) {
					mFormAboutToCloseHandler = new EventHandler(HandleFormAboutToClose);
				}
				return mFormAboutToCloseHandler;
			}
		}

		private EventHandler BusinessObjectsSetHandler {
			get {
				if (mBusinessObjectsSetHandler == null) {
					mBusinessObjectsSetHandler = new EventHandler(HandleBusinessObjectsSet);
				}
				return mBusinessObjectsSetHandler;
			}
		}

		private GetNodeDisplayValueEventHandler NodeDisplayHandler {
			get {
				if (mNodeDisplayHandler == null) {
					mNodeDisplayHandler = new GetNodeDisplayValueEventHandler(HandleTreeListGetNodeDisplayValue);
				}
				return mNodeDisplayHandler;
			}
		}

		private GetCustomNodeCellStyleEventHandler CellStyleHandler {
			get {
				if (mCellStyleHandler == null) {
					mCellStyleHandler = new GetCustomNodeCellStyleEventHandler(HandleCostSummaryGetCustomNodeCellStyle);
				}
				return mCellStyleHandler;
			}
		}

		private CellValueChangedEventHandler CellValueChangedHandler {
			get {
				if (mCellValueChangedHandler == null) {
					mCellValueChangedHandler = new CellValueChangedEventHandler(HandleTreeListColumnChanged);
				}
				return mCellValueChangedHandler;
			}
		}

		private FocusedNodeChangedEventHandler FocusedNodeChangedHandler {
			get {
				if (mFocusedNodeChangedHandler == null) {
					mFocusedNodeChangedHandler = new FocusedNodeChangedEventHandler(HandleFocusedNodeChanged);
				}
				return mFocusedNodeChangedHandler;
			}
		}

		private DevExpress.Data.SelectionChangedEventHandler SelectionChangedHandler {
			get {
				if (mSelectionChangedHandler == null) {
					mSelectionChangedHandler = new DevExpress.Data.SelectionChangedEventHandler(HandleEmploymentSelectionChanged);
				}
				return mSelectionChangedHandler;
			}
		}

		private DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler FocusedRowChangedHandler {
			get {
				if (mFocusedRowChangedHandler == null) {
					mFocusedRowChangedHandler = new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(HandleEmploymentFocusedRowChanged);
				}
				return mFocusedRowChangedHandler;
			}
		}

		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler CostItemsUpdatedHandler {
			get {
				if (mCostItemsUpdatedHandler == null) {
					mCostItemsUpdatedHandler = new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleCostItemsUpdated);
				}
				return mCostItemsUpdatedHandler;
			}
		}

		private BusinessObjectFactory.BusinessObjectsChangedEventHandler EmploymentsChangedHandler {
			get {
				if (mEmploymentsChangedHandler == null) {
					mEmploymentsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleEmploymentsChanged);
				}
				return mEmploymentsChangedHandler;
			}
		}


		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler CurrenciesUpdatedHandler {
			get {
				if (mCurrenciesUpdatedHandler == null) {
					mCurrenciesUpdatedHandler = new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleCurrenciesUpdated);
				}
				return mCurrenciesUpdatedHandler;
			}
		}

		private EventHandler CostsUpdatedHandler {
			get {
				if (mCostsUpdatedHandler == null) {
					mCostsUpdatedHandler = new EventHandler(HandleCostsUpdated);
				}
				return mCostsUpdatedHandler;
			}
		}

		private EventHandler LookUpEditGotFocusHandler {
			get {
				if (mLookUpEditGotFocusHandler == null) {
					mLookUpEditGotFocusHandler = new EventHandler(HandleLookUpEditGotFocus);
				}
				return mLookUpEditGotFocusHandler;
			}
		}

		private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> UnitOfMeasureViewModeUpdatedHandler {
			get {
				if (mUnitOfMeasureViewModeUpdatedHandler == null) {
					mUnitOfMeasureViewModeUpdatedHandler = new EventHandler<UnitOfMeasureViewModeUpdatedEventArgs>(HandleUnitOfMeasureViewModeUpdated);
				}
				return mUnitOfMeasureViewModeUpdatedHandler;
			}
		}


		#endregion Cost Grid Summary Methods

		/// <summary>
		/// Dispose also stops input control for this dialog, releases the cached images and the
		/// dock manager, and disposes the tree's data source.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				InputController.Instance.RemoveControlee(this);

				if (mImageSuperior != null) {
					mImageSuperior.Dispose();
				}
				if (mImageLeaf != null) {
					mImageLeaf.Dispose();
				}

				mDockManager.Dispose();
				mDockManager = null;

				DataAccessManager.DisposeDataSource(tlCostSummary.DataSource);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// In multi-edit, the trench and shift-rate calculator actions are turned off, because both
		/// work on a single CostItem.
		/// </summary>
		public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e) {
			bool result = base.IsActionEnabled(action, e);
			if (result && mIsMultiselect) {
				if (e.Action.Identifier == "CostItemRecToolsTrenchCalculator" ||
					e.Action.Identifier == "CostItemRecToolsShiftRateCalculator") {
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Opens the trench calculator modally for the first selected item, and disposes it when it
		/// closes.
		/// </summary>
		private void HandleTrenchCalculator(object sender, EventArgs args) {
			using (TrenchCalculatorDialog dialog = new TrenchCalculatorDialog()) {
				dialog.Init(this.CostItem);
				dialog.ShowDialog(this);
			}
		}

		private void HandleShiftRateCalculator(object sender, EventArgs args) {
			ArrayList calculators = new ArrayList(ShiftRateCalculatorFactory.GetFactory().GetBusinessObjects(mJob, "CostItemUID", this.CostItem.UID));
			bool createdNewCalculator = false;
			// Uses the item's existing shift-rate calculators. If there are none, one is created
			// through a work request and the dialog opens it as new.
			if (calculators.Count == 0) {
				ShiftRateCalculator shiftRateCalc = (ShiftRateCalculator)BusinessObjectFactory.RequestWork(
					new Job[] { mJob },
					ShiftRateCalculatorFactory.GetFactory(),
					"CreateShiftRateCalculator",
					true,
					new object[] { mJob, BusinessObjectFactory.NamePropertyValue, this.CostItem.UID });
				calculators.Add(shiftRateCalc);
				createdNewCalculator = true;
			}

			ShiftRateCalculator calculator = null;
			// Only an OK result applies anything. The first calculator that is not deleted
			// supplies the values, and any others are ignored.
			if (DialogManager.Instance.ShowRecordDialog(mJob, calculators, null, createdNewCalculator, true).DialogResult == DialogResult.OK) {
				foreach (ShiftRateCalculator cal in calculators) {
					if (cal != null && !cal.IsDeleted) {
						//Just use first calculator
						calculator = cal;
						break;
					}
				}
			}

			if (calculator != null) {

				// The order here must match the indices read in ApplyShiftRates. Work hours per
				// shift fills both slot 0 (DefaultWorkHours) and slot 1 (HoursPerShift); slots 5
				// to 7 are the three scales.
				double[] newValues = new double[] {
				 calculator.GetColumnDouble("WorkHoursPerShift"),
				 calculator.GetColumnDouble("WorkHoursPerShift"),
				 calculator.GetColumnDouble("PayHoursPerShift"),
				 calculator.GetColumnDouble("ShiftsPerDay"),
				 calculator.GetColumnDouble("DaysPerWeek"),
				 calculator.GetColumnDouble("Scale1"),
				 calculator.GetColumnDouble("Scale2"),
				 calculator.GetColumnDouble("Scale3")};

				// The request returns the undo request built by ApplyShiftRates, which is pushed
				// onto the dialog's undo stack.
				IRequest undoRequest = (IRequest)BusinessObjectFactory.RequestWork(new Job[] { mJob }, this.GetType(), "ApplyShiftRates", true, false, "Shift / Rate Calculator on Cost Item " + this.CostItem.WbsCode, new object[] { this.CostItem, newValues });
				mDialogController.UndoController.Push(undoRequest);
				// Refreshes the eight bound controls that ApplyShiftRates changes, since the
				// values were set directly on the item.
				mDialogController.UpdateControlGUI(new string[] { "DefaultWorkHours", "HoursPerShift", "DefaultPayHours", "ShiftsPerDay", "DaysPerPeriod", "DefaultScale1Composite", "DefaultScale2Composite", "DefaultScale3Composite" });
			}
		}

		/// <summary>
		/// Invoked by name, both to apply and to undo. Each run returns a request that calls this
		/// method again with the values it replaced, so undoing it reverts the change.
		/// </summary>
		private static IRequest ApplyShiftRates(CostItem costItem, double[] newValues) {
			IRequest undoRequest = null;
			try {
				EmploymentFactory.GetFactory().BeginBatchOperation(costItem.JobAttachedTo);

				// Captures the current values in the same slot order as newValues, so the undo
				// request can pass them straight back.
				double[] previousValues = new double[] {
				  costItem.DefaultWorkHours,
				  costItem.HoursPerShift,
				  costItem.DefaultPayHours,
				  costItem.ShiftsPerDay,
				  costItem.DaysPerPeriod,
				  costItem.DefaultScale1Composite,
				  costItem.DefaultScale2Composite,
				  costItem.DefaultScale3Composite };

				costItem.DefaultWorkHours = newValues[0];
				costItem.HoursPerShift = newValues[1];
				costItem.DefaultPayHours = newValues[2];
				costItem.ShiftsPerDay = newValues[3];
				costItem.DaysPerPeriod = newValues[4];
				double[] newScales = new double[] {
					newValues[5], newValues[6], newValues[7] };

				// The three scales are validated before SetWageScales applies them. The finally
				// block below still closes the batch if validation throws.
				JobValidationUtilities.ValidateWageScale(0, newScales);
				costItem.SetWageScales(newScales);

				undoRequest = BusinessObjectFactory.GetWorkRequest(new Job[] { costItem.JobAttachedTo }, typeof(ForecastItemRecordDialog), "ApplyShiftRates", false, true, false, true, null, null, new object[] { costItem, previousValues });
			} finally {
				// Always closes the batch opened above, even when a step inside the try throws.
				EmploymentFactory.GetFactory().EndBatchOperation(costItem.JobAttachedTo);
			}
			return undoRequest;
		}

		#region Employment Tools Bar
		/// <summary>
		/// Handles the Insert key in the employment grid by running the register's InsertResource
		/// action, and marks the key as handled.
		/// </summary>
		private void HandleInsertRequested(object sender, KeyEventArgs e) {
			mEmploymentRegisterController.DoAction("InsertResource");
			e.Handled = true;
		}
		#endregion

		/// <summary>
		/// Releases the cached item images and sets them to null before the base class applies the
		/// new visual style.
		/// </summary>
		protected override void HandleVisualStyleChanged() {
			if (mImageLeaf != null) {
				mImageLeaf.Dispose();
				mImageLeaf = null;
			}
			if (mImageSuperior != null) {
				mImageSuperior.Dispose();
				mImageSuperior = null;
			}

			base.HandleVisualStyleChanged();
		}

		// DONT USE this doesnt work
		private Image txtCbsCode_CustomImageRequest(TextBoxEx sender) {
			ArrayList costItems = null;
			if (costItems != null && costItems.Count == 1) {
				CostItem costItem = (CostItem)costItems[0];
				if (costItem != null) {
					if (costItem.ChildCostItems.Length > 0) {
						if (mImageSuperior == null) {
							mImageSuperior = ImageUtility.GetImage("CostItemSuperior.svg", true);
						}
						return mImageSuperior;
					} else {
						if (mImageLeaf == null) {
							mImageLeaf = ImageUtility.GetImage("CostItemLeaf.svg", true);
						}
						return mImageLeaf;
					}
				}
			}
			return null;
		}


		#region Man Hour Factors
		/// <summary>
		/// Shows the bubble help when the "Man-Hour Factors" tab panel becomes active, and hides it
		/// when another tab panel becomes active. Panels that are not tabs are ignored.
		/// </summary>
		private void HandleDockManagerActivePanelChanged(object sender, DevExpress.XtraBars.Docking.ActivePanelChangedEventArgs e) {
			if (e.Panel?.IsTab ?? false) {
				if (e.Panel.Name == "Man-Hour Factors") {
					mManHourFactorsBubbleHelp = BubbleHelp.Show("ManHourFactorsTabSelected", UIContent.ManHourFactorsTabSelected, e.Panel);
				}
				else { 
					HideManHourFactorsBubbleHelp();
				}
			}
		}

		/// <summary>
		/// Hides the bubble help if it is visible, then disposes it, so the next activation creates
		/// a new one.
		/// </summary>
		private void HideManHourFactorsBubbleHelp() {
			if (mManHourFactorsBubbleHelp != null) {
				if (mManHourFactorsBubbleHelp.Visible) {
					mManHourFactorsBubbleHelp.Hide();
				}
				mManHourFactorsBubbleHelp.Dispose();
				mManHourFactorsBubbleHelp = null;
			}
		}
		#endregion

		/// <summary>
		/// Fetched on first use from detail level 0 of gridEmployment and then cached.
		/// </summary>
		private GridViewEx DetailView {
			get {
				if (mDetailView == null) {
					mDetailView = gridEmployment.GetDetailView(0);
				}
				return mDetailView;
			}
		}

		#region IQuoteableRecordDialog Members

		/// <summary>
		/// Restores the base form's default layout.
		/// </summary>
		public void RestoreDefaultDataBlocks() {
			HandleHDSupportItemSelected(null, null);
		}

		#endregion


		#region INavigableRecord Members

		private bool mEditable = true;
		/// <summary>
		/// Stores the flag, so that views loaded later (through HandleEmploymentGridViewLoaded) get
		/// the same setting, and then applies it.
		/// </summary>
		public void SetIsEditable(bool editable) {
			mEditable = editable;
			RefreshIsEditable();
		}

		private void RefreshIsEditable() {
			bool editable = mEditable;

			// Only the Panel children of these four controls are toggled; other direct children
			// keep their state.
			foreach (Control c in new Control[] { mEmploymentSetupControl, mProductionControl, mSetupControl, mFactorControl }) {
				foreach (Panel p in c.Controls.OfType<Panel>()) {
					p.Enabled = editable;
				}
			}

			headerMain.Enabled = editable;

			gridEmployment.PrimaryView.OptionsBehavior.Editable = editable;
			// Covers the detail view as well as the primary view, the cost summary tree and the
			// breakdown tree.
			gridEmployment.GetDetailView(0).OptionsBehavior.Editable = editable;
			tlCostSummary.OptionsBehavior.Editable = editable;
			mResourceCostBreakdownControl.treeListEx1.OptionsBehavior.Editable = editable;

		}



		#endregion
	}
}
