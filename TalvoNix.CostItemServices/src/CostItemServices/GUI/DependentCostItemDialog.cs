/*
 * A dialog for editing dependent cost items: a source-items grid picks which cost items feed the
 * item, either row by row through an Include checkbox or through a saved column filter. An add-ons
 * grid drives two cost category trees, one for charge rate and one for billing rate, for the
 * focused add-on. A categorization tree picks a target leaf category, and further grids handle
 * schedule relations and allocations. Init builds the controllers once and retargets them on later
 * calls. User edits become paired do and undo work requests, with the undo pushed onto the dialog
 * controller's undo controller. Factory and currency events refresh the trees, marshalled to the
 * GUI thread, until HandleFormAboutToClose and HDDispose detach everything.
 */
namespace TalvoNix.CostItemServices.GUI
{
	using System;
using System.Drawing;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Net.Mime;
	using System.Reflection;
	using System.Windows.Forms;

	using DevExpress.Utils;
	using DevExpress.XtraBars.Docking;
	using DevExpress.XtraEditors.Repository;
	using DevExpress.XtraGrid;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraGrid.Views.Base;
	using DevExpress.XtraTab;
	using DevExpress.XtraTreeList;
	using DevExpress.XtraTreeList.Columns;
	using DevExpress.XtraTreeList.Nodes;

	using TalvoNix.CostItemServices;
	using TalvoNix.DataAccess;
	using TalvoNix.JobServices;
	using TalvoNix.NetworkServices.Common;
	using TalvoNix.UserInterface;
	using TalvoNix.UtilityServices.Configuration;

	/// <summary>
	/// Dialog for editing and viewing dependent cost item records
	/// </summary>
	public class DependentCostItemDialog : DependentCostItemRecordForm, IRecordDialog, ICostChangedHandler
	{
		/// <summary>
		/// Set by Init. CostItems and CostItem read the dialog's business objects through it, so
		/// nearly every member assumes Init has already run.
		/// </summary>
		private RecordDialogController mDialogController;            // Typed reference to DC from IRecordDialog

		/// <summary>
		/// Tree showing the focused add-on's AddOnCost. HandleCostChanged treats any sender other
		/// than the billing controller as this one.
		/// </summary>
		private CostCategoryTreeController mCostTreeControllerChargeRate;
		/// <summary>
		/// Tree showing the focused add-on's AddOnCostBilling, with its own column captions.
		/// </summary>
		private CostCategoryTreeController mCostTreeControllerBillingRate;
		/// <summary>
		/// Holds both tree controllers so their shared settings and handlers can be applied in one
		/// loop. HandleFormAboutToClose sets it to null.
		/// </summary>
		private CostCategoryTreeController[] mCostTreeControllers;

		/// <summary>
		/// Manages gridSourceItems over every cost item of the job. It is created on the first Init
		/// only, so its filter and read-only handlers are attached once.
		/// </summary>
		private RegisterController mSourceItemsRegisterController;
		/// <summary>
		/// Manages gridDetails, filtered to the add-ons whose CostItemUID is the current item's
		/// UID.
		/// </summary>
		private RegisterController mAddOnsRegisterController;
		private RegisterController mRelationRegisterController;
		private CostItemAllocationController mAllocationController;

		/// <summary>
		/// Taken from the controller in Init. mJobArray wraps it in a one-element array because
		/// every work request built here takes an array of jobs.
		/// </summary>
		private Job mJob;
		private Job[] mJobArray;

		/// <summary>
		/// The add-on on the focused row of gridDetails, or null when no row is focused. It decides
		/// what the two trees show and whether HandleCostChanged does anything.
		/// </summary>
		private CostItemAddOn mSelectedAddOn;

		private static object[] mEmptyObjectArray = new object[0];
		/// <summary>
		/// HideSourceItemsSummaryColumns hides any source column that carries a summary unless its
		/// field name is in this set.
		/// </summary>
		private static HashSet<string> mVisibleSourceSummaryColumns = new HashSet<string>(new string[]
			{
				"WbsCode",
				"TakeOffQuantity",
				"TotalCost",
				"Hours", "Days",
				"ManHours", "ManHoursSummary",
				"EquipHoursSummary",
				"_TopLevelCategoryTotalCost@0",
				"_TopLevelCategoryTotalCost@1",
				"_TopLevelCategoryTotalCost@2",
				"_TopLevelCategoryTotalCost@3",
				"_TopLevelCategoryTotalCost@4",
				"_TopLevelCategoryTotalCost@5",
				"_TopLevelCategoryTotalCost@6",
				"_TopLevelCategoryTotalCost@7",
				"_TopLevelCategoryTotalCost@8",
				"_TopLevelCategoryTotalCost@9"
			});

		/// <summary>
		/// These delegates are cached through the accessor properties, so the instance removed with
		/// -= is the same one that was added with +=.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemsChangedHandler = null;
		private System.EventHandler mLookUpEditGotFocusHandler = null;
		private FocusedRowChangedEventHandler mFocusedRowChangedHandler = null;
		private GridControlEx.ViewLoadedHandler mViewLoadedHandler = null;
		private EventHandler mDetailsGotFocusHandler = null;
		private EventHandler mTreeGotFocusHandler = null;
		private EventHandler mFormAboutToCloseHandler = null;
		private EventHandler mRadioButtonClickedHandler = null;
		private EventHandler mFilterChangedEventHandler;

		/// <summary>
		/// Set when gridDetails gains focus and cleared when the cost tree gains focus. It lets
		/// HandleTreeGotFocus close the grid editor only when the grid was the last control
		/// focused.
		/// </summary>
		private bool mGridWasFocused = false;
		/// <summary>
		/// Re-entrancy guard for HandleCostChanged. HandleCostItemsChanged also reads it, so it
		/// skips posting a tree reload while a cost change is being applied.
		/// </summary>
		private bool mHandlingBreakdownCostChange;

		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Init performs one-time subscriptions and property bindings only while this is true. The
		/// last step of a successful Init clears it.
		/// </summary>
		private bool mIsFirstTime = true;																		// Indicates first initializing the dialog
		protected System.Windows.Forms.Panel panel3;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnLast;
		protected System.Windows.Forms.Button btnNext;
		/// <summary>
		/// True while LoadLayout has hidden the schedule panel for a markup item. SaveLayout makes
		/// the panel visible again before base.SaveLayout runs.
		/// </summary>
		private bool mIsHidingSchedulePanel;
		/// <summary>
		/// The tab position the categorization page had before LoadLayout removed it, or -1 if it
		/// was not removed. SaveLayout reinserts the page at this position.
		/// </summary>
		private int mCostCategorizationPageIndex = -1;

		/// <summary>
		/// Backing table for tlCosts, with one row per CostCategory. The schema is created once,
		/// and later calls to CreateCostCategorizationTable rebuild only the rows.
		/// </summary>
		private DataTable mCostCategorizationTable;
		/// <summary>
		/// The key under which tlCosts loads its captions and layout.
		/// </summary>
		private const string mTreeLayoutKeyCostCategorization = "DependentCostItemDialog.CategorizationControl";
		/// <summary>
		/// Records that the source filter changed while a saved view was loading.
		/// HandleSavedViewLoaded replays the check once loading has finished.
		/// </summary>
		private bool mIsFilterChangedDuringSavedViewLoading = false;


		/// <summary>
		/// Constructor
		/// </summary>
		public DependentCostItemDialog ()
		{
			// Failures in InitializeComponent or the resize are logged and then rethrown, so the
			// caller still sees the exception.
			try
			{
				InitializeComponent ();

				// Size is a struct, so it is copied, changed and assigned back. The result is an
				// outer size of 792 by 463, which replaces the 612-high client size set in
				// InitializeComponent.
				Size s = this.Size;
				s.Width = 792;
				s.Height = 463;
				this.Size = s;
			}
			catch (Exception e)
			{
				LogManager.Log (e);
				throw;
			}

			// AppConfiguration.Instance outlives the dialog, so HDDispose removes this handler
			// again.
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;
		}

		/// <summary>
		/// Reacts only when the changed display currency belongs to this dialog's job. If the job
		/// codes differ, the trees are left alone.
		/// </summary>
		private void HandleCurrentDisplayCurrencyChanged (object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			if (e.JobCode != this.mJob?.Code)
			{
				return;
			}

			// Passes the add-on costs to both trees again so that they redraw with the new display
			// currency.
			this.ReloadSelectedAddOn ();
		}

		/// <summary>
		/// Initialize the dialog, will call when control been created
		/// </summary>
		/// <param name="controller"></param>
		public void Init (RecordDialogController controller)
		{
			// Init can run more than once on the same dialog. Controllers are built only when
			// their field is null and are otherwise retargeted at the new business objects.
			// Handlers and bindings that must not stack are guarded by mIsFirstTime.
			try
			{
				// The finally block pairs this with EndUpdate, including the early return taken
				// when the controller has no business objects.
				this.gridSourceItems.BeginUpdate ();

				//////////////////////////
				// Initialize Variables //
				//////////////////////////
				if (this.mDialogController != null)
				{
					// A repeated Init first detaches from the previous controller, so that
					// controller's close event no longer calls HandleFormAboutToClose on this
					// dialog.
					this.mDialogController.FormAboutToClose -= this.FormAboutToCloseHandler;
				}

				this.mDialogController = controller;
				this.mDialogController.FormAboutToClose += this.FormAboutToCloseHandler;
				// Markup items get no pay item panel. The binding code further down also skips pay
				// item and schedule fields for them.
				if (this.CostItem is MarkupCostItem)
				{
					this.mHeaderControl.HidePayItemPanel ();
				}

				this.mJob = controller.Job;
				this.mJobArray = new Job[] { this.mJob };

				ArrayList arrayListFromDC = controller.GetBusinessObjects ();
				// With no business objects, nothing past this point is set up. CostItem would be
				// null for the code that follows.
				if ((arrayListFromDC == null) || (arrayListFromDC.Count == 0))
				{
					return;
				}

				// Setup the name of the grid for man and equip hours
				if (this.CostItem.PredefinedID == (int)TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentEquipHours)
				{
					// The equip-hours and man-hours predefined items each get their own grid name.
					// Every other dependent item shares gridDetails.
					this.gridDetails.Name = "gridDetailsEquipHours";
				}
				else if (this.CostItem.PredefinedID == (int)TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentManHours)
				{
					this.gridDetails.Name = "gridDetailsManHours";
				}
				else
				{
					this.gridDetails.Name = "gridDetails";
				}

				if (this.mAllocationController == null)
				{
					// Created once. It receives the dialog controller through its own Init near
					// the end of this method.
					this.mAllocationController = new CostItemAllocationController (this, this.mAllocationControl, this.mWorkspaceTabControl, this.mAllocationPage);
				}

				///////////////////////////////////////////////
				// Set up register controllers to manage grid //
				///////////////////////////////////////////////
				// Source Items
				if (this.mSourceItemsRegisterController == null)
				{
					this.mSourceItemsRegisterController = new RegisterController (this.mJob, this, CostItemFactory.GetFactory (), this.gridSourceItems);

					// Set default UDTs
					this.mSourceItemsRegisterController.View.ViewContext = this.CostItem;

					// Exclude the predefined items that can't be dependency sources
					Filter f = new Filter ();
					// The six conditions are joined with AND, so a row passes only when its
					// PredefinedID differs from all six values.
					f.AddCondition ("PredefinedID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 8);
					f.AddCondition ("PredefinedID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 20);
					f.AddCondition ("PredefinedID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 21);
					f.AddCondition ("PredefinedID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 22);
					f.AddCondition ("PredefinedID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 23);
					f.AddCondition ("PredefinedID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 24);
					this.mSourceItemsRegisterController.View.SetRawFilter (f);

					// Makes all dependent cost item grids read-only
					this.mSourceItemsRegisterController.AddBusinessObjectReadOnlyHandler (this.HandleCostItemIsColumnReadOnly);

					// Turn off registration too early --> allow new to bring up pick pane and DragHelper to bring up pick pane but not actually do the assignment
					this.mSourceItemsRegisterController.DragHelper.IsEnabled = false;

					// This handler only ever sets readOnly to true. HandleCostItemIsColumnReadOnly
					// assigns readOnly outright.
					this.mSourceItemsRegisterController.AddBusinessObjectReadOnlyHandler (this.HandleSourceItemsColumnReadOnly);
				}

				// Sort List by WbsCode
				this.gridSourceItems.PrimaryView.Columns["WbsCode"].SortIndex = 0;
				// WbsCode is the first and only explicit sort, in ascending order.
				this.gridSourceItems.PrimaryView.Columns["WbsCode"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;

				// Source Items Layout
				this.rbUseInclude.Checked = !this.CostItem.UseFilter;
				// The radio buttons must reflect UseFilter before HandleRadioButtonClicked runs
				// further down and syncs the grid's filter.
				this.rbUseColumnFilter.Checked = this.CostItem.UseFilter;
				// The layout key depends on the item's predefined ID. For example, PredefinedID 3
				// gives "DependentSourceItems_3", the same key OnVisibleChanged saves under.
				string sourceItemPropertyName = "DependentSourceItems_" + this.CostItem.PredefinedID.ToString ();
				Utility.LoadGridLayout (sourceItemPropertyName, sourceItemPropertyName, this.gridSourceItems);
				if (this.CostItem.UseFilter)
				{
					// In filter mode, any user filter restored from the saved layout is cleared.
					// The cost item's own DependenceFilter, applied by UpdateFilter, then decides
					// which rows show.
					this.gridSourceItems.ClearUserFilter (this.gridSourceItems.PrimaryView);
				}


				// The view stays editable so the Include checkbox can be toggled. Per-cell locking
				// comes from the two read-only handlers.
				this.gridSourceItems.PrimaryView.ReadOnly = false;
				// A checkbox edit does not change data directly. HandleSourceItemColumnChanging
				// turns it into SetIsAssigned work requests with matching undos.
				this.gridSourceItems.PrimaryView.CellValueChanging += HandleSourceItemColumnChanging;
				this.gridSourceItems.PrimaryView.EnableHiddenSortColumn ("HiddenSort", "WbsCode");

				// Relative date filters are not wanted for dependent cost items
				this.gridSourceItems.PrimaryView.AllowRelativeDateFilters = false;

				// Add checkbox column at the beginning if there isn't one already
				GridColumn include = this.gridSourceItems.AddColumn (this.gridSourceItems.PrimaryView, "Include", UIContent.ColumnCaptionInclude, -1, this.gridSourceItems.CheckEditor, false);
				// The Include column is placed first and cannot be filtered.
				include.VisibleIndex = 0;
				include.OptionsFilter.AllowFilter = false;

				// A null sender marks the call as initialization. HandleRadioButtonClicked then
				// skips building requests and only syncs the filter and the radio buttons.
				this.HandleRadioButtonClicked (null, null);
				this.btnToggleIncludeAll.Click += this.btnToggleIncludeAll_Click;

				// Schedule Relations
				if (this.mRelationRegisterController == null)
				{
					// The relations controller gets the business objects and a default filter of
					// CostItemUID equal to this item's UID, so it lists only this item's
					// relations.
					this.mRelationRegisterController = new RegisterController (
						this.mJob,
						this.mScheduleSetupControl,
						ScheduleRelationComponentFactory.GetFactory (),
						this.mScheduleSetupControl.gridLogic,
						arrayListFromDC,
						false,
						"CostItemUID",
						this.CostItem.UID);

					// Subscribe to events on the register card
					this.mRelationRegisterController.NewBusinessObjectRequest += this.HandleScheduleRelationNewBusinessObjectRequest;

					// Add this to the undo list so changes are undone when user cancels
					this.mDialogController.UndoController.AddChildController (this.mRelationRegisterController);

					// When a row is inserted, every readable relation column except
					// RelatedCostItemUID is read-only. New rows come from the pick register in
					// HandleScheduleRelationNewBusinessObjectRequest.
					this.mScheduleSetupControl.gridLogic.ReadOnlyWhenInsertColumns = ScheduleRelationComponentFactory.GetFactory ().ReadableColumnNames.OfType<string> ().Where (x => x != "RelatedCostItemUID").ToArray ();
					this.mScheduleSetupControl.gridLogic.PrimaryView.EnableHiddenSortColumn ("HiddenSort", "RelatedCostItemUID");
				}
				else
				{
					// Notify rc's child tables of context update
					this.mRelationRegisterController.SetDefaultFilter ("CostItemUID", this.CostItem);
					// On later Init calls, the existing controller is pointed at the new cost item
					// and given the new record objects.
					this.mRelationRegisterController.RecordBusinessObjects = arrayListFromDC;
				}
				//////////////////////////////////////////
				// Setup Add Ons and Cost Distribution //
				//////////////////////////////////////////
				// Add ons register card
				if (this.mAddOnsRegisterController == null)
				{
					// Built like the relations controller: add-ons are limited to those whose
					// CostItemUID matches this item.
					this.mAddOnsRegisterController = new RegisterController (
						this.mJob,
						this,
						CostItemAddOnFactory.GetFactory (),
						this.gridDetails,
						arrayListFromDC,
						false,
						"CostItemUID",
						this.CostItem.UID);

					// Like the relations controller, it joins the dialog's undo controller.
					this.mDialogController.UndoController.AddChildController (this.mAddOnsRegisterController);
				}
				else
				{
					// Notify rc's child tables of context update
					this.mAddOnsRegisterController.SetDefaultFilter ("CostItemUID", this.CostItem);
					// Retargets the existing controller when a different cost item is loaded.
					this.mAddOnsRegisterController.RecordBusinessObjects = arrayListFromDC;
				}

				// In the event that we are switching dependent cost items
				this.mAddOnsRegisterController.View.ResetItems ();

				// Initialize AddOn's breakdown categories
				if (this.mCostTreeControllerChargeRate == null)
				{
					this.mCostTreeControllerChargeRate = new CostCategoryTreeController (this.mJob, this.mCostTreeControl, this);

					// Set name before initializing it, because it gets initialized just after instantiating, but we need the name right away
					this.mCostTreeControlBilling.Name = "CostTreeControlBilling";
					// The billing tree receives caption overrides for its SubjectCost and
					// TotalCost columns from GetBillingRateCostCategoryTreeColumnCaptions.
					this.mCostTreeControllerBillingRate = new CostCategoryTreeController (this.mJob, this.mCostTreeControlBilling, this, this.GetBillingRateCostCategoryTreeColumnCaptions ());

					this.mCostTreeControllers = new CostCategoryTreeController [] { this.mCostTreeControllerChargeRate, this.mCostTreeControllerBillingRate };
					// Both trees show subject, total and rate columns but no unit costs or scales,
					// and both allow the top-level node to be edited. Setting CostChangedHandler
					// to this sends every edit in either tree to HandleCostChanged.
					foreach (CostCategoryTreeController treeController in this.mCostTreeControllers)
					{
						treeController.ShowSubjectCosts = true;
						treeController.ShowUnitCosts = false;
						treeController.ShowTotalCosts = true;
						treeController.ShowRates = true;
						treeController.ShowScales = false;
						treeController.IsTopLevelNodeEditable = true;
						treeController.CostChangedHandler = this;
					}
				}
				//handle the events
				//handle when the row is selected
				if (this.mLookUpEditGotFocusHandler == null)
				{
					// Subscribed through the cached accessors, so HandleFormAboutToClose can
					// remove exactly these delegates.
					this.gridDetails.PrimaryView.FocusedRowChanged += this.FocusedRowChangedHandler;
					this.gridDetails.GotFocus += this.DetailsGotFocusHandler;
					this.mCostTreeControl.treeListEx1.GotFocus += this.TreeGotFocusHandler;
					// Handle mouse over events
					this.gridDetails.MouseMove += CostItemGUIUtils.MouseOverHandler;
					this.mCostTreeControl.MouseMove += CostItemGUIUtils.MouseOverHandler;
					this.mCostTreeControl.treeListEx1.MouseMove += CostItemGUIUtils.MouseOverHandler;
					this.gridSourceItems.MouseMove += CostItemGUIUtils.MouseOverHandler;
				}

				if (this.mIsFirstTime)
				{
					// Done once per dialog. Both subscriptions are removed in
					// HandleFormAboutToClose.
					CostItemFactory.GetFactory ().AddBusinessObjectsChangedEventHandler (this.mJob, this.CostItemsChangedHandler);

					JobFactory.GetFactory ().BusinessObjectsUpdated += this.HandleJobsUpdated;

					// Header
					controller.BindControlToProperty (this.mHeaderControl.lblCbsCode, "WbsCode");
					// The header, notes, setup and categorization bindings below are made only on
					// the first Init.
					controller.BindControlToProperty (this.mHeaderControl.txtDescription, "Description");
					controller.BindControlToProperty (this.mHeaderControl.lblTotalCost, "TotalCost");
					controller.BindControlToProperty (this.mHeaderControl.lkupAlternate, "AlternateUID");
					controller.BindControlToProperty (this.mHeaderControl.lkupCurrency, "CurrencyUID");

					// Notes
					controller.BindControlToProperty (this.mNotesControl.NotesEditor, "Notes");

					// Setup
					controller.BindControlToProperty (this.mSetupControl.lblLastChanged, "LastChanged");
					controller.BindControlToProperty (this.mSetupControl.lblLastChangedBy, "LastChangedBy");
					controller.BindControlToProperty (this.mSetupControl.lkupAccountCode, "DefaultAccountUID");
					controller.BindControlToProperty (this.mSetupControl.lkupCostCurve, "DefaultCostCurveUID");
					controller.BindControlToProperty (this.mSetupControl.lkupUserTag1, "UserTag1UID", this.mSetupControl.labelUserTag1);
					controller.BindControlToProperty (this.mSetupControl.lkupUserTag2, "UserTag2UID", this.mSetupControl.labelUserTag2);
					controller.BindControlToProperty (this.mSetupControl.lkupUserTag3, "UserTag3UID", this.mSetupControl.labelUserTag3);
					controller.BindControlToProperty (this.mSetupControl.txtPhaseCode, "PhaseCode");
					controller.BindControlToProperty (this.mSetupControl.chkIsSuspended, "IsSuspendedByUser");
					controller.BindControlToProperty (this.mSetupControl.cmbAllowAsBuilt, "AllowAsBuiltChoice", this.mSetupControl.lblAllowAsBuilt);
					controller.BindControlToProperty (this.mSetupControl.rbUsePayCosts, "UsesPayCost");
					controller.BindControlToProperty (this.mSetupControl.cmbSubjectCostType, "SubjectCostType");

					// Cost Categorization
					controller.BindControlToProperty (this.mCategorizationControl.rbCustom, "UseCustomCostCategorization");

					if (this.CostItem is MarkupCostItem)
					{
						// For markup items, RangeFrom and RangeTo become read-only when a row is
						// inserted in the add-ons grid. The pay item and schedule bindings in the
						// else branch are not made.
						this.gridDetails.ReadOnlyWhenInsertColumns = new string[] { "RangeFrom", "RangeTo" };
					}
					else
					{
						// Header
						controller.BindControlToProperty (this.mHeaderControl.lkupPayItem, "PayItemUID");
						controller.BindControlToProperty (this.mHeaderControl.lblPayItemLineNumber, "PayItemLineNumber");
						controller.BindControlToProperty (this.mHeaderControl.lblPayItemDescription, "PayItemDescription");
						controller.BindControlToProperty (this.mHeaderControl.lkupCostSegment, "CostSegmentUID");
						controller.BindControlToProperty (this.mHeaderControl.lblPayQuantity, "PayQuantity");

						// Schedule
						controller.BindControlToProperty (this.mScheduleSetupControl.txtScheduleID, "ScheduleID");
						controller.BindControlToProperty (this.mScheduleSetupControl.chkSchedule, "IsScheduled");
						controller.BindControlToProperty (this.mScheduleSetupControl.chkIsScheduleRolledUp, "IsScheduleRolledUp");
						controller.BindControlToProperty (this.mScheduleSetupControl.chkIsScheduleWBS, "IsScheduleWbsByUser");
						controller.BindControlToProperty (this.mScheduleSetupControl.chkSchedulePlugDays, "SchedulePlugDays");
						controller.BindControlToProperty (this.mScheduleSetupControl.txtPlugDays, "PlugDays");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtStart, "Start");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtFinish, "Finish");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtEarlyStart, "EarlyStart");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtEarlyFinish, "EarlyFinish");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtLateStart, "LateStart");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtLateFinish, "LateFinish");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtActualStart, "ActualStart");
						controller.BindControlToProperty (this.mScheduleSetupControl.dtActualFinish, "ActualFinish");
					}

					this.mCostTreeControl.treeListEx1.CustomDrawNodeCell += CostItemGUIUtils.HandleCustomDrawNodeCell;
				}

				// Clear the selection forcibly first. When user clicks on the second item, the first valid item is already selected, and no focus
				// changed event will be fired
				this.gridDetails.PrimaryView.ClearSelection ();
				// SelectRow(0) runs only when at least one add-on row exists. On an empty grid the
				// selection simply stays cleared.
				if (this.gridDetails.PrimaryView.RowCount > 0)
				{
					this.gridDetails.PrimaryView.SelectRow (0);
				}

				// Setup cost categorization tree
				this.CreateCostCategorizationTable ();
				// The categorization tree's handlers are attached only once.
				// CreateCostCategorizationTable above runs on every Init to refill the rows.
				if (this.mIsFirstTime)
				{
					this.mCategorizationControl.tlCosts.CustomNodeCellEdit += HandleCustomTreeNodeCellEdit;
					this.mCategorizationControl.tlCosts.CustomNodeCellEditForEditing += HandleCustomTreeNodeCellEdit;
					this.mCategorizationControl.tlCosts.CellValueChanged += HandleTreeCellValueChanged;
					this.mCategorizationControl.tlCosts.FocusedNodeChanged += HandleTreeListFocusedNodeChanged;
					this.mCategorizationControl.tlCosts.NodeCellStyle += HandleCostCategorizationTreeListNodeCellStyle;
				}

				// Fills the Total Cost and Use columns from the first cost item and expands the
				// branch that holds the chosen category.
				this.UpdateCostCategorization ();

				if (this.mAllocationController != null)
				{
					this.mAllocationController.Init (this.mDialogController);
				}

				// All returns true on an empty sequence, so with no DependentCostItem in the list,
				// the total and rate columns stay visible.
				foreach (var tree in this.mCostTreeControllers)
				{
					// If at least one composition cost item prevent editing, don't let the user edit the tree
					tree.ShowTotalCosts = tree.ShowRates = this.CostItems.OfType<DependentCostItem> ().All (ci => ci.CanAddCosts);
				}

				// Trigger the SelectionChanged handler to load the AddOn's breakdown categories
				this.HandleAddOnSelectionChanged (null, null);

				// Expand top level node
				this.mCostTreeControl.treeListEx1.Nodes.FirstNode.Expanded = true;

				DependentCostItemDialogUtils.UpdateDetailMethod (this.mSetupControl, this.CostItems.OfType<CostItem> ());
				// The handler is kept in a field so UpdateFilter and
				// HandleSourceItemsFilterChanged can detach and reattach it while they set the
				// filter themselves.
				this.mFilterChangedEventHandler = new EventHandler (HandleSourceItemsFilterChanged);
				this.gridSourceItems.PrimaryView.ColumnFilterChanged += this.mFilterChangedEventHandler;

				// One handler serves both grids. It tells the grids apart by the view passed in.
				this.mViewLoadedHandler = new GridControlEx.ViewLoadedHandler (this.HandleSavedViewLoaded);
				this.gridSourceItems.ViewLoaded += this.mViewLoadedHandler;
				this.gridDetails.ViewLoaded += this.mViewLoadedHandler;
				// With a null view, both grid branches run now. The restore-default prompt and the
				// deferred filter replay are skipped, because they need a non-null view.
				this.HandleSavedViewLoaded (null);
				this.HideSourceItemsSummaryColumns ();
				// Toggle-all is enabled only in include mode, matching the guard inside
				// btnToggleIncludeAll_Click.
				this.btnToggleIncludeAll.Enabled = !this.CostItem.UseFilter;

				this.mRadioButtonClickedHandler = new EventHandler (this.HandleRadioButtonClicked);
				// Only rbUseColumnFilter's CheckedChanged is hooked. It fires when that button
				// flips either way, so a mode switch in either direction reaches
				// HandleRadioButtonClicked.
				this.rbUseColumnFilter.CheckedChanged += this.mRadioButtonClickedHandler;
				CostItemGUIUtils.HideFilterByColumns (this.gridSourceItems.PrimaryView);
				CostItemGUIUtils.HideWbsColumns (this.gridSourceItems.PrimaryView);
				// Reloads the source rows so the grid reflects the current filter and Include
				// state.
				this.mSourceItemsRegisterController.View.ResetItems ();

				this.mCaptionController.CustomizeFormCaption += this.mCaptionController_CustomizeFormCaption;

				if (this.mIsFirstTime)
				{
					// Turns the allocation controller on or off as its tab gains or loses
					// selection.
					this.mWorkspaceTabControl.SelectedPageChanged += this.HandleWorkspaceTabPageSelectionChanged;
				}

				// We've finished at lease one first-time setup
				this.mIsFirstTime = false;
			}
			catch (Exception e)
			{
				LogManager.Log (e);
				throw;
			}
			finally
			{
				// Always paired with the BeginUpdate at the top of Init.
				this.gridSourceItems.EndUpdate ();
			}
		}

		#region Cost Categorization

		/// <summary>
		/// Highlights a category cell only in custom mode, only in the non-empty Cost Category
		/// column, and only on the row whose category Index equals the item's
		/// TargetCostCategoryIndex.
		/// </summary>
		private void HandleCostCategorizationTreeListNodeCellStyle (object sender, GetCustomNodeCellStyleEventArgs e)
		{
			// Only highlight cost category columns
			// Only highlight cost category values
			// Only highlight if use custom is checked
			if (!Convert.IsDBNull (e.Node [e.Column.FieldName]) &&
				 e.Column.FieldName == "Cost Category" &&
				 this.CostItem.UseCustomCostCategorization)
			{
				CostCategory expanded = (CostCategory)e.Node ["CostCategoryInstance"];
				if (this.CostItem.TargetCostCategoryIndex == expanded.Index)
				{
					e.Appearance.Options.UseBackColor = true;
					e.Appearance.BackColor = Variation.ColorADJ;
				}
			}
		}

		/// <summary>
		/// Builds or refreshes the rows behind the categorization tree from
		/// CostCategoryManager.CostCategories. If the form is no longer alive, nothing happens. A
		/// call from another thread is reposted to the GUI thread, or dropped if the handle does
		/// not exist yet.
		/// </summary>
		private void CreateCostCategorizationTable ()
		{
			if (!this.IsAlive)
			{
				return;
			}

			// Marshal to main gui thread
			if (GuiThreadInvoker.InvokeRequired)
			{
				if (this.IsHandleCreated)
				{
					GuiThreadInvoker.BeginInvoke (new MethodInvoker (this.CreateCostCategorizationTable));
				}

				return;
			}

			bool firstTime = this.mCostCategorizationTable == null;
			this.mCategorizationControl.tlCosts.BeginUpdate ();
			if (firstTime)
			{
				// Only the first call creates the schema. Total Cost and Use stay empty here and
				// are filled later by UpdateCostCategorization.
				this.mCostCategorizationTable = new DataTable ("Plug");
				this.mCostCategorizationTable.Columns.Add ("CostCategoryUID", typeof (int));
				this.mCostCategorizationTable.Columns.Add ("ParentUID", typeof (int));
				this.mCostCategorizationTable.Columns.Add ("Cost Category", typeof (string));
				this.mCostCategorizationTable.Columns.Add ("Total Cost", typeof (double));
				this.mCostCategorizationTable.Columns.Add ("Use", typeof (bool));
				this.mCostCategorizationTable.Columns.Add ("CostCategoryInstance", typeof (CostCategory));

				// CostCategoryUID is the primary key, so two categories with the same UID would
				// make Rows.Add throw.
				this.mCostCategorizationTable.PrimaryKey = new DataColumn[] { this.mCostCategorizationTable.Columns ["CostCategoryUID"] };
			}
			else
			{
				this.mCostCategorizationTable.Rows.Clear ();
			}

			// BeginLoadData suspends constraint checks and notifications until EndLoadData, which
			// keeps the bulk refill cheap.
			this.mCostCategorizationTable.BeginLoadData ();
			foreach (CostCategory cc in CostCategoryManager.CostCategories)
			{
				int index = cc.Index;

				DataRow newRow = this.mCostCategorizationTable.NewRow ();
				newRow ["CostCategoryUID"] = cc.UID;
				// Top-level categories get ParentUID -1, which matches the RootValue of -1 set
				// below, so they appear as root nodes.
				newRow ["ParentUID"] = cc.Parent != null ? cc.Parent.UID : -1;
				newRow ["Cost Category"] = cc.Caption;
				newRow ["CostCategoryInstance"] = cc;
				this.mCostCategorizationTable.Rows.Add (newRow);
			}

			this.mCostCategorizationTable.EndLoadData ();

			if (firstTime)
			{
				// The tree is bound once. Later calls only refresh rows, and the bound DataSource
				// picks up the new data.
				this.mCategorizationControl.tlCosts.ParentFieldName = "ParentUID";
				this.mCategorizationControl.tlCosts.KeyFieldName = "CostCategoryUID";
				this.mCategorizationControl.tlCosts.RootValue = -1;
				this.mCategorizationControl.tlCosts.DataSource = this.mCostCategorizationTable;
				this.mCategorizationControl.tlCosts.Columns.Clear ();
				// Cost Category and Total Cost are read-only. Only Total Cost is registered with
				// mDpController as a currency column, and Use is the one editable checkbox column,
				// with an empty caption.
				TreeListEx.SetColumnReadOnly (this.AddTreeListColumn (null, this.mCategorizationControl.tlCosts, "Cost Category", UIContent.CostItemDialogTreeColumnCostCategory, null, FieldFormat.None, DecimalPrecision.None), true);
				TreeListEx.SetColumnReadOnly (this.AddTreeListColumn (this.mDpController, this.mCategorizationControl.tlCosts, "Total Cost", UIContent.CostItemDialogTreeColumnTotalCost, this.mCategorizationControl.repositoryItemTextEdit, FieldFormat.Currency, DecimalPrecision.None), true);
				this.AddTreeListColumn (null, this.mCategorizationControl.tlCosts, "Use", string.Empty, this.mCategorizationControl.repositoryItemCheckEdit, FieldFormat.None, DecimalPrecision.None);

				// The captions and layout restored here are saved back through tlCosts.SaveLayout
				// when the dialog hides.
				this.mCategorizationControl.tlCosts.InitCustomCaptions (mTreeLayoutKeyCostCategorization);
				this.mCategorizationControl.tlCosts.InitLayout (mTreeLayoutKeyCostCategorization);
			}
			else
			{
				// On a rebuild, the Total Cost column is re-registered with the currently
				// displayed currency.
				this.RefreshCurrencyDependentTreeColumns (this.mCategorizationControl.tlCosts);
			}

			this.mCategorizationControl.tlCosts.EndUpdate ();
		}

		/// <summary>
		/// Uses only the first cost item. It writes each category's displayed total and sets Use to
		/// true on the single leaf whose Index equals TargetCostCategoryIndex, or to DBNull for
		/// every row when custom categorization is off.
		/// </summary>
		private void UpdateCostCategorization ()
		{
			if (!this.IsAlive)
			{
				return;
			}

			// Marshal to main gui thread
			if (GuiThreadInvoker.InvokeRequired)
			{
				if (this.IsHandleCreated)
				{
					GuiThreadInvoker.BeginInvoke (new MethodInvoker (this.UpdateCostCategorization));
				}

				return;
			}

			DependentCostItem first = this.CostItems.FirstOrDefault ();
			if (first == null)
			{
				return;
			}

			this.mCategorizationControl.tlCosts.BeginUpdate ();
			try
			{
				this.RefreshCurrencyDependentTreeColumns (this.mCategorizationControl.tlCosts);

				// The totals array is indexed by CostCategory.Index, so it needs an entry for
				// every category in the table.
				double [] totals = first.GetDisplayedTotalCosts (-1);
				CostCategory useCategory = null;
				foreach (DataRow row in this.mCostCategorizationTable.Rows)
				{
					CostCategory cc = (CostCategory)row ["CostCategoryInstance"];
					int index = cc.Index;
					row ["Total Cost"] = totals [index];

					if (first.UseCustomCostCategorization)
					{
						// A parent category is never marked. For example, if
						// TargetCostCategoryIndex is 4 and category 4 has children, no row is true
						// and useCategory stays null.
						if (cc.HasChildren == false && index == first.TargetCostCategoryIndex)
						{
							row ["Use"] = true;
							useCategory = cc;
						}
						else
						{
							row ["Use"] = false;
						}
					}
					else
					{
						// DBNull means not applicable. HandleCustomTreeNodeCellEdit and
						// HandleTreeListFocusedNodeChanged both treat it as read-only.
						row ["Use"] = DBNull.Value;
					}
				}

				this.mCategorizationControl.tlCosts.Columns ["Total Cost"].BestFit ();

				if (this.mCategorizationControl.tlCosts.Nodes.FirstNode != null)
				{
					this.mCategorizationControl.tlCosts.Nodes.FirstNode.Expanded = true;
				}

				// Walks from the chosen node up to the root, then expands in reverse, so each
				// ancestor opens before its child.
				if (useCategory != null)
				{
					// Expand all parents
					List<TreeListNode> parents = new List<TreeListNode> ();
					TreeListNode node = this.mCategorizationControl.tlCosts.FindNodeByKeyID (useCategory.UID);
					while (node != null)
					{
						parents.Add (node);
						node = node.ParentNode;
					}

					parents.Reverse ();
					foreach (TreeListNode p in parents)
					{
						p.Expanded = true;
					}
				}

				// The tooltip is set on Use and Total Cost only while custom categorization is
				// off. In custom mode, null is passed instead.
				string toolTip = first.UseCustomCostCategorization
					? null
					: UIContent.DependentCostItemDialogToolTipCostCategorization;

				this.mCategorizationControl.tlCosts.SetColumnToolTip ("Use", toolTip);
				this.mCategorizationControl.tlCosts.SetColumnToolTip ("Total Cost", toolTip);
			}
			finally
			{
				this.mCategorizationControl.tlCosts.EndUpdate ();
			}
		}

		/// <summary>
		/// Only columns registered with mDpController as currency are touched. Each one is
		/// re-registered with its existing precision and format under the dialog's current
		/// DisplayedCurrency.
		/// </summary>
		private void RefreshCurrencyDependentTreeColumns (TreeListEx treeList)
		{
			foreach (TreeListColumn col in treeList.Columns)
			{
				DecimalPrecisionController.FormatInfo fi = this.mDpController.GetFormatInfo (col);
				if (fi != null && fi.IsCurrency)
				{
					this.mDpController.AddTreeListColumn (col, fi.DecimalPrecision, fi.FieldFormat, this.mDialogController.DisplayedCurrency);
				}
			}
		}

		/// <summary>
		/// Adds a locked tree column that cannot be moved, sorted or customized. VisibleIndex is
		/// read after AddField, so each new column sorts after those added before it. A null
		/// dpController leaves the column unformatted.
		/// </summary>
		private TreeListColumn AddTreeListColumn (DecimalPrecisionController dpController, TreeListEx treeListEx, string fieldName, string caption, RepositoryItem editor, FieldFormat fType, DecimalPrecision dp)
		{
			TreeListColumn newcol = treeListEx.Columns.AddField (fieldName);
			newcol.Caption = caption;
			newcol.ColumnEdit = editor;
			newcol.VisibleIndex = treeListEx.Columns.Count;
			if (dpController != null)
			{
				if (fType == FieldFormat.Currency)
				{
					// Currency columns take the dialog's displayed currency. All other formats are
					// registered without one.
					dpController.AddTreeListColumn (newcol, dp, fType, this.mDialogController.DisplayedCurrency);
				}
				else
				{
					dpController.AddTreeListColumn (newcol, dp, fType);
				}
			}

			newcol.OptionsColumn.AllowMove = false;
			newcol.OptionsColumn.AllowMoveToCustomizationForm = false;
			newcol.OptionsColumn.AllowSort = false;
			newcol.OptionsColumn.ShowInCustomizationForm = false;
			newcol.BestFit ();
			return newcol;
		}

		/// <summary>
		/// Swaps in the read-only editor for any cell whose value is DBNull. With custom
		/// categorization off, the Use cells cannot be checked.
		/// </summary>
		private void HandleCustomTreeNodeCellEdit (object sender, GetCustomNodeCellEditEventArgs e)
		{
			// Suppress edit operation if the cell is readonly case of NA due to not using custom anymore
			if (e.RepositoryItem != null && Convert.IsDBNull (e.Node [e.Column.FieldName]))
			{
				e.RepositoryItem = this.mCategorizationControl.repositoryItemReadOnly;
			}
		}

		/// <summary>
		/// Only checking a Use box does anything, and unchecking is ignored. The target index
		/// changes through a property request pushed onto the undo controller. The resulting item
		/// change reaches HandleCostItemsChanged, which reruns UpdateCostCategorization and clears
		/// the previous check.
		/// </summary>
		private void HandleTreeCellValueChanged (object sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e)
		{
			try
			{
				if (e.Column.FieldName == "Use")
				{
					if (true.Equals (e.Value))
					{
						CostCategory cc = (CostCategory)e.Node ["CostCategoryInstance"];

						// Only leaf categories can be used
						if (cc.HasChildren)
						{
							// A parent row is redirected to its Other category. If that is null,
							// no request is made and only the refresh runs.
							cc = cc.Other;
						}

						if (cc != null)
						{
							int index = cc.Index;
							IRequest request = BusinessObjectFactory.RequestWorkOnProperty (this.mJobArray, this.CostItem, "TargetCostCategoryIndex", true, index);
							this.mDialogController.UndoController.Push (request);
						}

						this.mCategorizationControl.tlCosts.Refresh ();
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and shown to the user but not rethrown, so the tree's event
				// stays intact.
				LogManager.Log (Level.Exception, ex);
				ErrorHandler.Instance.ShowError (UIContent.RepositoryItemUnexpectedError, ex.Message);
			}
		}

		/// <summary>
		/// On every focus move, locks the Use cell when it is DBNull or already true. The checked
		/// row therefore cannot be unchecked; the user moves the check by ticking another row.
		/// </summary>
		private void HandleTreeListFocusedNodeChanged (object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
		{
			if (e.Node != null)
			{
				TreeListColumn c = (sender as TreeListEx)?.Columns ["Use"];
				if (c != null)
				{
					TreeListEx.SetColumnReadOnly (c, Convert.IsDBNull (e.Node [c.FieldName]) || true.Equals (e.Node [c.FieldName]));
				}
			}
		}

		#endregion Cost Categorization

		/// <summary>
		/// The allocation controller is active only while the allocation tab is the selected page.
		/// </summary>
		private void HandleWorkspaceTabPageSelectionChanged (object sender, EventArgs e)
		{
			if (this.mAllocationController != null)
			{
				this.mAllocationController.SetActive (this.mWorkspaceTabControl.SelectedTabPage == this.mAllocationPage);
			}
		}

		#region IActionContextHandler Members

		/// <summary>
		/// Override TalvoNix.IActionHandler.IsActionEnabled for toolbar
		/// </summary>
		/// <param name="action"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		public override bool IsActionEnabled (TalvoNix.SecurityServices.Action action, TalvoNix.SecurityServices.ActionEventArgs e)
		{
			// The base result is computed first and can only be narrowed.
			// ToolsBreakCostAllocationLink is disabled when there is no allocation controller or
			// when it reports that breaking the link is not enabled.
			bool result = base.IsActionEnabled (action, e);

			if (result)
			{
				switch (e.Action.Identifier)
				{
					case "ToolsBreakCostAllocationLink":
						if (this.mAllocationController == null || !this.mAllocationController.IsBreakAllocationLinkEnabled)
						{
							result = false;
						}

						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Hands off to the allocation controller, and does nothing when there is none.
		/// </summary>
		private void HandleBreakAllocationLink (object sender, EventArgs e)
		{
			if (this.mAllocationController != null)
			{
				this.mAllocationController.HandleBreakAllocationLink ();
			}
		}
		#endregion

		#region BubbleHelper Members

		/// <summary>
		/// Displays the user instructions in form of bubble
		/// </summary>
		/// <param name="e"></param>
		protected override void OnVisibleChanged (EventArgs e)
		{
			// Hiding the dialog saves the source grid layout under the same PredefinedID-based key
			// that Init loads, plus the categorization tree layout. Showing it displays bubble
			// help chosen by CostItemType. All four cases use the DependentCostItemDialogOpen key
			// with different text.
			base.OnVisibleChanged (e);

			if (!this.Visible)
			{
				string sourceItemPropertyName = "DependentSourceItems_" + this.CostItem.PredefinedID.ToString ();
				Utility.SaveGridLayout (sourceItemPropertyName, sourceItemPropertyName, this.gridSourceItems, false);
				this.mCategorizationControl.tlCosts.SaveLayout ();				
			}
			else
			{
				switch (this.CostItem.CostItemType)
				{
					case (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentDirectCost:
						BubbleHelp.Show ("DependentCostItemDialogOpen", UIContent.DependentCostItemDialogCostAddOnBubbleHelpInstructions, this.gridDetails, true, true);
						break;
					case (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentManHours:
						BubbleHelp.Show ("DependentCostItemDialogOpen", UIContent.DependentCostItemDialogManHourAddOnBubbleHelpInstructions, this.gridDetails, true, true);
						break;
					case (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentEquipHours:
						BubbleHelp.Show ("DependentCostItemDialogOpen", UIContent.DependentCostItemDialogEquipHourAddOnBubbleHelpInstructions, this.gridDetails, true, true);
						break;
					default:
						BubbleHelp.Show ("DependentCostItemDialogOpen", UIContent.DependentCostItemDialogBubbleHelpInstructions, this.gridDetails, true, true);
						break;
				}
			}
		}

		/// <summary>
		/// Builds the caption from the first business object's ReadableName plus " Record" and the
		/// job's code and description. With no business objects it returns null.
		/// </summary>
		private string mCaptionController_CustomizeFormCaption (CaptionController sender, Form form, string proposedCaption)
		{
			ArrayList arrayListFromDC = this.mDialogController.GetBusinessObjects ();

			if ((arrayListFromDC != null) && (arrayListFromDC.Count > 0))
			{
				return CaptionController.AddJobInfoToCaption (((BusinessObject)arrayListFromDC [0]).ReadableName + " Record", this.mJob.ReadableCode, this.mJob.Description);
			}
			else
			{
				return null;
			}
		}


		#endregion

		#region CostItem

		/// <summary>
		/// Every column except Include is read-only. Include is read-only in filter mode. For
		/// example, Include with UseFilter false stays editable, while WbsCode is always locked.
		/// </summary>
		private void HandleCostItemIsColumnReadOnly (BusinessObject businessObject, ColumnInfo columnInfo, ref bool readOnly)
		{
			readOnly = columnInfo.mColumnName != "Include" || this.CostItem.UseFilter;
		}

		/// <summary>
		/// Prevents the user from including cost items that can't be assigned as a dependency
		/// </summary>
		/// <param name="businessObject"></param>
		/// <param name="info"></param>
		/// <param name="readOnly"></param>
		private void HandleSourceItemsColumnReadOnly (BusinessObject businessObject, ColumnInfo info, ref bool readOnly)
		{
			// Locks a row when the object is not a cost item that this dependent item is allowed
			// to be assigned. In every other case the value already decided is left unchanged.
			CostItem ci = (CostItem)businessObject;
			if (ci == null || !this.CostItem.IsAssignmentAllowed (ci))
			{
				readOnly = true;
			}
		}

		/// <summary>
		/// Refreshes the bound controls only when some job update in the batch changed
		/// PayItemLocked.
		/// </summary>
		private void HandleJobsUpdated (BusinessObjectsUpdatedEventArgs arg)
		{
			if (arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs> ().Any (e => e.IsChanged ("PayItemLocked")))
			{
				this.mDialogController.UpdateControls ();
			}
		}

		/// <summary>
		/// While a saved view is loading, the check is only flagged for later. After that, the
		/// grid's TotalFilter is compared with the stored DependenceFilter by their string forms.
		/// In filter mode, a difference warns the user and stores the grid filter on the item. In
		/// include mode, a differing filter only narrows what is shown.
		/// </summary>
		private void HandleSourceItemsFilterChanged (object sender, EventArgs args)
		{
			if (this.gridSourceItems.PrimaryView.IsViewLoading)
			{
				this.mIsFilterChangedDuringSavedViewLoading = true;
				return;
			}

			FilterComposite fc = this.gridSourceItems.PrimaryView.TotalFilter;
			if (fc == null || fc.ToString () != this.CostItem.DependenceFilter.ToString ())
			{
				// User Filter changed
				if (this.CostItem.UseFilter)
				{
					BubbleHelp.Show (
						"WarnDependentFilter",
						UIContent.DependentCostItemDialogBubbleHelpFilter,
						this.gridSourceItems);

					// The handler is detached around the push, so any filter change that the push
					// triggers does not re-enter this method.
					this.gridSourceItems.PrimaryView.ColumnFilterChanged -= this.mFilterChangedEventHandler;
					this.SetCostItemFilter ();
					this.gridSourceItems.PrimaryView.ColumnFilterChanged += this.mFilterChangedEventHandler;
				}
			}
		}

		/// <summary>
		/// A null view means both grids, which is how Init calls this. A view belonging to
		/// gridDetails reapplies the hours-column rules, and one belonging to gridSourceItems
		/// reapplies hidden columns and restores the Include column when the loaded view lacks it.
		/// </summary>
		private void HandleSavedViewLoaded (GridViewEx gridView)
		{
			if (gridView == null || gridView.GridControlEx == this.gridDetails)
			{
				this.CustomizeDetaisGrid ();
			}

			if (gridView == null || gridView.GridControlEx == this.gridSourceItems)
			{
				CostItemGUIUtils.HideFilterByColumns (this.gridSourceItems.PrimaryView);
				CostItemGUIUtils.HideWbsColumns (this.gridSourceItems.PrimaryView);
				this.gridSourceItems.PrimaryView.HideColumn ("IsAutoInclude");
				GridColumn include = this.gridSourceItems.PrimaryView.Columns.ColumnByFieldName ("Include");
				if (include == null)
				{
					include = this.gridSourceItems.AddColumn (this.gridSourceItems.PrimaryView, "Include", UIContent.ColumnCaptionInclude, -1, this.gridSourceItems.CheckEditor, false);
					include.VisibleIndex = 0;
				}

				include.OptionsFilter.AllowFilter = false;

				if (gridView != null)
				{
					// Loading the standard view hides the extra summary columns and offers to
					// reset the dependencies. Answering Yes pushes the reset and returns straight
					// away.
					if (this.gridSourceItems.SavedViewManager.ViewName == PreDefinedSpecialView.Instance.DisplayStandardView)
					{
						this.HideSourceItemsSummaryColumns ();
						if (DialogResult.Yes == Utility.MessageBoxShow (
							UIContent.DependentCostItemDialogPromptRestoreDefault,
							UIContent.DependentCostItemDialogPromptRestoreDefaultTitle,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question))
						{
							this.SetPredefinedDependency ();
							return;
						}
					}

					// Runs the filter check that was deferred while the view was loading, now that
					// the view's filter is in place.
					if (this.mIsFilterChangedDuringSavedViewLoading)
					{
						this.mIsFilterChangedDuringSavedViewLoading = false;
						this.HandleSourceItemsFilterChanged (null, null);
					}
				}
			}
		}

		/// <summary>
		/// Columns without a summary, or with SummaryItemType.None, are never hidden here. For
		/// example, a column with a Sum summary named TotalCost stays visible, while a summed field
		/// not in the set is hidden.
		/// </summary>
		private void HideSourceItemsSummaryColumns ()
		{
			foreach (GridColumn gc in this.gridSourceItems.PrimaryView.Columns)
			{
				if (gc.SummaryItem != null
					&& gc.SummaryItem.SummaryType != DevExpress.Data.SummaryItemType.None
					&& !mVisibleSourceSummaryColumns.Contains (gc.FieldName))
				{
					gc.Visible = false;
				}
			}
		}

		/// <summary>
		/// Each of the six hours columns is offered only when the item's PredefinedID matches the
		/// ID paired with it. For a man-hours item, TotalManHours and its siblings stay available,
		/// while the three equip-hours columns are hidden and removed from the customization form.
		/// </summary>
		private void CustomizeDetaisGrid ()
		{
			if (this.CostItem != null)
			{
				// These columns only apply to the matching predefined dependent cost item
				var needHideIfMatch =
					new[]
					{
						new { FieldName = "TotalManHours", ID = TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentManHours },
						new { FieldName = "CostPerManHour", ID = TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentManHours },
						new { FieldName = "BillingPerManHour", ID = TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentManHours },
						new { FieldName = "TotalEquipHours", ID = TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentEquipHours },
						new { FieldName = "CostPerEquipHour", ID = TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentEquipHours },
						new { FieldName = "BillingPerEquipHour", ID = TalvoNix.CostItemServices.CostItem.PredefinedItemIds.DependentEquipHours }
					};

				foreach (var assocToShow in needHideIfMatch)
				{
					GridColumn col = this.gridDetails.PrimaryView.Columns [assocToShow.FieldName];
					if (col != null)
					{
						if (this.CostItem.PredefinedID == (int)assocToShow.ID)
						{
							col.OptionsColumn.ShowInCustomizationForm = true;
						}
						else
						{
							col.OptionsColumn.ShowInCustomizationForm = false;
							col.VisibleIndex = -1;
						}
					}
				}
			}

			// IsAutoInclude is hidden in every case, even when CostItem is null.
			this.gridDetails.PrimaryView.HideColumn ("IsAutoInclude");
		}

		/// <summary>
		/// Creates a request to set the filter for this cost item to the current
		/// filter on the source item grid view and then pushed onto the undo 
		/// controller.
		/// </summary>
		private void SetCostItemFilter ()
		{
			// Takes the grid's whole TotalFilter, including a null one, as the new
			// DependenceFilter.
			FilterComposite f = this.gridSourceItems.PrimaryView.TotalFilter;

			IRequest request = BusinessObjectFactory.RequestWorkOnProperty (this.mJobArray, this.CostItem, "DependenceFilter", true, f);
			this.mDialogController.UndoController.Push (request);
		}

		/// <summary>
		/// Falls back to the base form's default layout.
		/// </summary>
		private void HandleHDSupportItemSelected (object sender, EventArgs e)
		{
			base.RestoreDefaultLayout ();
		}

		/// <summary>
		/// Creates a request to reset the dependencies back to default (predefined)
		/// </summary>
		private void SetPredefinedDependency ()
		{
			// The cost item builds the reset request itself. This method only pushes it, so the
			// reset can be undone with the rest of the dialog's changes.
			IRequest request = this.CostItem.ResetToPredefinedFilter ();
			this.mDialogController.UndoController.Push (request);
		}

		private void HandleDefaultDependencies (object sender, EventArgs e)
		{
			this.SetPredefinedDependency ();
		}

		#endregion

		#region UI Events

		/// <summary>
		/// Closes the add-ons grid editor when the cost tree receives focus after the grid.
		/// </summary>
		/// <param name="sender">The tree control that received the event.</param>
		/// <param name="args">Empty event argument -- do not use.</param>
		private void HandleTreeGotFocus (object sender, EventArgs args)
		{
			// Closes the add-ons editor only when the grid was focused last. The flag is cleared
			// first, so later tree focus events do nothing.
			if (this.mGridWasFocused)
			{
				this.mGridWasFocused = false;
				this.gridDetails.PrimaryView.CloseEditor ();
			}
		}

		/// <summary>
		/// Sets a flag to tell whether the grid with the add-ons grid has focus
		/// </summary>
		/// <param name="sender">The add-ons grid that received the event.</param>
		/// <param name="args">Empty event argument -- do not use.</param>
		private void HandleDetailsGotFocus (object sender, EventArgs args)
		{
			this.mGridWasFocused = true;
		}

		#endregion

		#region Cost Changed

		/// <summary>
		/// Handler for cost changed events for source cost tree, not Breakdown, which does its own work
		/// </summary>
		/// <param name="sender">Tree</param>
		/// <param name="args">Args including the affected category, scale, and new cost</param>
		public void HandleCostChanged (object sender, CostChangedEventArgs args)
		{
			// Returns at once when a change is already being applied. Otherwise it builds a redo
			// and an undo for the focused add-on's cost in the sending tree, runs the redo,
			// reloads the trees, pushes the undo, and always clears the guard in finally. With no
			// focused add-on, nothing changes.
			if (this.mHandlingBreakdownCostChange)
			{
				return;
			}

			this.mHandlingBreakdownCostChange = true;
			try
			{
				// The trees are told apart by reference. Any sender other than the billing
				// controller is treated as the charge-rate tree.
				bool isBilling = sender == this.mCostTreeControllerBillingRate;

				if (this.mSelectedAddOn != null)
				{
					AddOnCost addOnCost = isBilling
						? this.mSelectedAddOn.AddOnCostBilling
						: this.mSelectedAddOn.AddOnCost;

					int index = args.CostCategory.Index;
					// Edits in the Rate column set a percentage. Edits in any other column set an
					// amount.
					bool isRate = args.ColumnName == "Rate";

					string costType = isBilling ? "Billing Rate" : "Charge Rate";
					string detail = string.Format ("Set Dependent Cost Item '{0}' ['{1}'] {2}", this.CostItem.Description, this.mSelectedAddOn.Description, costType);

					// The undo arguments built next record the category's current percent flag and
					// its current total cost at this scale, so the undo replays the category as it
					// stood.
					string oldNewLog = null;

					// Old: IsRate, scale, category, old value
					object [] undoArgs = new object [] { this.mJob, addOnCost, addOnCost.GetIsPercent (index), args.Scale, index, addOnCost.GetTotalCost (args.Scale, index) };

					// New: IsRate, scale, category, new value
					object [] doArgs = null;

					if (isRate)
					{
						// The log entry for rates compares the old percent with the new value at
						// three decimals, formatted as a percentage.
						string category = string.Format ("{0} - Rate", args.CostCategory.Caption); string format = DecimalPrecisionController.GetFormatString (DecimalPrecision.Three, FieldFormat.Percent);
						double oldRate = addOnCost.GetPercent (index);
						oldNewLog = BusinessObjectFactory.ConstructFormattedLogEntry ("CostItem", detail, category, oldRate, args.NewCost, null, null, format);
						doArgs = new object [] { this.mJob, addOnCost, true, args.Scale, index, args.NewCost };
					}
					else
					{
						string category = string.Format ("{0} - Amount", args.CostCategory.Caption); ICurrency currency = this.CostItem.Currency; IFormatProvider formatProvider; string format = DecimalPrecisionController.GetFormatString (DecimalPrecision.Zero, FieldFormat.Currency, currency, out formatProvider);
						double unpaid = addOnCost.GetTotalCost (args.Scale, index);
						// Both sides of the log entry are converted to normal values, the old one
						// from stored and the new one from displayed, so they are in the same
						// currency.
						double unpaidNormalized = CurrencyValue.GetNormalValue (unpaid, this.CostItem, ViewDependentValueType.Stored);
						double newCostNormalized = CurrencyValue.GetNormalValue (args.NewCost, this.CostItem, ViewDependentValueType.Display);
						// The new cost is in the displayed currency, so convert it to the stored value of its owner
						double storedCost = CurrencyValue.GetStoredValue (args.NewCost, this.CostItem, ViewDependentValueType.Display);
						oldNewLog = BusinessObjectFactory.ConstructFormattedLogEntry ("CostItem", detail, category, unpaidNormalized, newCostNormalized, null, formatProvider, format);
						// The redo carries the stored-currency amount, because
						// SetCostItemAddOnValue writes the stored total.
						doArgs = new object [] { this.mJob, addOnCost, false, args.Scale, index, storedCost };
					}

					// Both requests name SetCostItemAddOnValue on this type by string. Renaming it
					// or changing its parameter list breaks them without any compile error.
					IRequest undo = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.GetType (), "SetCostItemAddOnValue", false, true, false, false, oldNewLog, null, undoArgs);
					IRequest redo = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.GetType (), "SetCostItemAddOnValue", false, true, false, false, oldNewLog, null, doArgs);
					((IBusinessObjectRequestData)undo.Data).UndoOfRequestUID = redo.UID;
					// Only the redo runs now. The undo is pushed unexecuted, and its
					// UndoOfRequestUID links it to the redo.
					BusinessObjectFactory.RequestWorkCommon (redo);

					// Reloads before the push so the trees already show the value just written.
					this.ReloadSelectedAddOn ();
					this.mDialogController.UndoController.Push (undo);

					// Warn about amount change updating categories in auto mode
					if (!isRate && args.CostCategory.HasChildren)
					{
						BubbleHelp.Show ("DependentAmountChange", UIContent.DependentAmountWarning, this.mCostTreeControl.treeListEx1, false, true);
					}
				}
			}
			finally
			{
				this.mHandlingBreakdownCostChange = false;
			}
		}


		/// <summary>
		/// Sets a value on an add-on category cost
		/// </summary>
		/// <param name="job"> The job the cost belongs to</param>
		/// <param name="addOnCost">The add-on cost to change</param>
		/// <param name="isRate">Whether to set a rate or cost</param>
		/// <param name="scale">The scale of the cost (BF, EF, or Tot)</param>
		/// <param name="categoryIndex">The index of the cost category</param>
		/// <param name="val">The value to set</param>
		protected static void SetCostItemAddOnValue (Job job, AddOnCost addOnCost, bool isRate, int scale, int categoryIndex, double val)
		{
			// Runs inside a BatchHelper scope over the cost item and add-on factories for the job.
			// It writes a percent or a total for one category, then marks the owning cost item's
			// costs dirty.
			using (new BatchHelper (job, CostItemFactory.GetFactory (), CostItemAddOnFactory.GetFactory ()))
			{
				if (isRate)
				{
					addOnCost.SetPercent (categoryIndex, val);
				}
				else
				{
					addOnCost.SetTotalCost (categoryIndex, val);
				}

				addOnCost.CostItem.SetCostsDirty ();
			}
		}

		#endregion Cost Changed

		#region Breakdown Column Selection

		/// <summary>
		/// Event handler for when selection changes in the add ons grid, shows breakdown view
		/// </summary>
		/// <param name="sender">The grid control</param>
		/// <param name="args">Only tall that a selection change happened, even if the row is the same</param>
		private void HandleAddOnSelectionChanged (object sender, FocusedRowChangedEventArgs args)
		{
			// The guard is needed because HandleCostItemsChanged posts this handler through
			// BeginInvoke, so it can run after the form is gone.
			if (this.IsDisposed)
			{
				return;
			}

			// Reads the business object from the focused row. It can be null, for example on an
			// empty grid, and ReloadSelectedAddOn then clears both trees.
			this.mSelectedAddOn = (CostItemAddOn)RegisterController.GetBusinessObjectFromRowHandle (this.gridDetails.PrimaryView, this.gridDetails.PrimaryView.FocusedRowHandle);
			this.ReloadSelectedAddOn ();
		}

		/// <summary>
		/// Hands the selected add-on's charge cost and billing cost to the trees as one-element
		/// arrays, or null to empty them. A call from another thread is reposted to the GUI thread.
		/// </summary>
		private void ReloadSelectedAddOn ()
		{
			if (!this.IsAlive)
			{
				return;
			}

			// Marshal to main gui thread
			if (GuiThreadInvoker.InvokeRequired)
			{
				GuiThreadInvoker.BeginInvoke (new MethodInvoker (this.ReloadSelectedAddOn));
				return;
			}

			if (this.mSelectedAddOn != null)
			{
				this.mCostTreeControllerChargeRate.SetCostItems (new AddOnCost [] { this.mSelectedAddOn.AddOnCost });
				this.mCostTreeControllerBillingRate.SetCostItems (new AddOnCost [] { this.mSelectedAddOn.AddOnCostBilling });
			}
			else
			{
				this.mCostTreeControllerChargeRate.SetCostItems (null);
				this.mCostTreeControllerBillingRate.SetCostItems (null);
			}
		}

		#endregion

		#region Cost Item Selections

		/// <summary>
		/// A live query of the controller's current business objects, run again on every access.
		/// Items that are not DependentCostItem are skipped.
		/// </summary>
		private IEnumerable<DependentCostItem> CostItems
		{
			get { return this.mDialogController.GetBusinessObjects ().OfType<DependentCostItem> (); }
		}

		/// <summary>
		/// The first dependent item, or null when there is none. Most members use it without a null
		/// check.
		/// </summary>
		private DependentCostItem CostItem
		{
			get { return this.CostItems.FirstOrDefault (); }
		}

		/// <summary>
		/// Runs only once the handle exists. It scans the updates for items in the dialog's current
		/// set and sets four flags, stopping early when all four are set. It then refreshes
		/// controls, posts a tree reload and rebuilds the categorization totals, or posts a filter
		/// resync, as the flags require.
		/// </summary>
		private void HandleCostItemsChanged (BusinessObjectsChangedEventArgs e)
		{	// This function handles changed cost items
			if (this.IsHandleCreated)
			{
				// Live set in case it changes underneath us, for example if we assign a new one, or go to the next one
				IEnumerable<DependentCostItem> costItems = this.CostItems;

				bool shouldUpdateCostColumns = false;
				bool shouldUpdateFilterColumns = false;
				bool shouldUpdateControl = false;
				bool shouldUpdateMethodView = false;
				foreach (BusinessObjectUpdatedEventArgs bo in e.UpdatedArgsList)
				{
					// Only items in the dialog's current set count. Changes to other dependent
					// items of the job are ignored.
					if (bo.UpdatedObject is DependentCostItem cs)
					{
						// Don't set the cost items until the late stage
						if (costItems.Contains (cs))
						{
							// Update control if the item changes because we don't want to rely on edit control event,
							// which we need to suppress most of the time
							if (bo.Contains ("IsSuspended"))
							{
								shouldUpdateControl = true;
							}

							if (bo.Contains ("TotalCost")
								|| bo.Contains ("TotalCostBilling")
								|| bo.Contains ("CurrencyUID")
								|| bo.Contains ("UseCustomCostCategorization")
								|| bo.Contains ("TargetCostCategoryIndex"))
							{
								// Update displayed cost scales if something in the category cost distribution changes, which affects current cost
								shouldUpdateCostColumns = true;
							}

							if (bo.IsChanged ("UseFilter"))
							{
								shouldUpdateFilterColumns = true;
							}

							if (bo.IsChanged ("UsesPayCost") ||
								 bo.IsChanged ("SubjectCostTypeId"))
							{
								shouldUpdateMethodView = true;
							}

							// Once all four flags are set, the remaining updates cannot change
							// anything, so the loop stops.
							if (shouldUpdateControl && shouldUpdateCostColumns && shouldUpdateFilterColumns && shouldUpdateMethodView)
							{
								break;
							}
						}
					}
				}

				if (shouldUpdateControl)
				{
					this.mDialogController.UpdateControls ();
				}

				if (shouldUpdateCostColumns || shouldUpdateMethodView)
				{
					// Skipped while HandleCostChanged is running, because it reloads the trees
					// itself right after its redo.
					if (!this.mHandlingBreakdownCostChange)
					{
						GuiThreadInvoker.BeginInvoke (this.FocusedRowChangedHandler, null, null);
					}

					this.UpdateCostCategorization ();
				}

				if (shouldUpdateFilterColumns)
				{
					// Posted with a null sender, so HandleRadioButtonClicked takes the
					// initialization path. It resyncs the grid filter and radio buttons without
					// creating another request.
					GuiThreadInvoker.BeginInvoke (this.mRadioButtonClickedHandler, null, null);
				}
			}
		}

		#endregion

		/// <summary>
		/// After the base layout loads, the schedule panel is hidden for markup items and the
		/// categorization tab is removed for items that are neither custom nor predefined dependent
		/// ones. What was changed is recorded so SaveLayout can undo it.
		/// </summary>
		protected override void LoadLayout ()
		{
			base.LoadLayout ();
			this.mIsHidingSchedulePanel = false;
			DockPanel schedPanel = this.mDockManager.Panels ["Schedule"];
			if (this.CostItem is MarkupCostItem && schedPanel.Visible)
			{
				this.mIsHidingSchedulePanel = true;
				schedPanel.Visibility = DockVisibility.Hidden;
			}

			this.mCostCategorizationPageIndex = -1;
			if (!CostItemFactory.GetFactory ().IsCustomDependentCostItem (this.CostItem) && !CostItemFactory.GetFactory ().IsPredefinedDependentCostItem (this.CostItem))
			{
				// The page index is remembered only if the page was present. An index of -1 means
				// nothing was removed.
				this.mCostCategorizationPageIndex = this.mWorkspaceTabControl.TabPages.IndexOf (this.mCostCategorizationPage);
				if (this.mCostCategorizationPageIndex >= 0)
				{
					this.mWorkspaceTabControl.TabPages.Remove (this.mCostCategorizationPage);
				}
			}

			// Expand top level node
			this.mCostTreeControl.treeListEx1.Nodes.FirstNode.Expanded = true;
			Utility.ActivatePanelByName (this.mDockManager, "Dependency Cost Breakdown");
		}

		/// <summary>
		/// Reverses the changes LoadLayout made, restoring the schedule panel and reinserting the
		/// tab at its old index, before the base class saves.
		/// </summary>
		protected override void SaveLayout ()
		{
			if (this.mIsHidingSchedulePanel)
			{
				this.mDockManager.Panels ["Schedule"].Visibility = DockVisibility.Visible;
				this.mIsHidingSchedulePanel = false;
			}

			// Restore the categorization tab, not able to serialize its in-memery position
			if (this.mCostCategorizationPageIndex >= 0 && this.mWorkspaceTabControl.TabPages.IndexOf (this.mCostCategorizationPage) < 0)
			{
				this.mWorkspaceTabControl.TabPages.Insert (this.mCostCategorizationPageIndex, this.mCostCategorizationPage);
				this.mCostCategorizationPageIndex = -1;
			}

			base.SaveLayout ();
		}

		/// <summary>
		/// Saves the layout, then removes every subscription that Init made through the cached
		/// delegates or the factories. It also detaches the cost trees from this dialog and drops
		/// the controller array.
		/// </summary>
		private void HandleFormAboutToClose (object sender, EventArgs e)
		{
			this.SaveLayout ();

			CostItemFactory.GetFactory ().RemoveBusinessObjectsChangedEventHandler (this.mJob, this.CostItemsChangedHandler);
			JobFactory.GetFactory ().BusinessObjectsUpdated -= this.HandleJobsUpdated;

			this.mDialogController.FormAboutToClose -= this.FormAboutToCloseHandler;

			if (this.mCostTreeControllers != null)
			{
				foreach (CostCategoryTreeController tree in this.mCostTreeControllers)
				{
					// Clearing CostChangedHandler stops either tree from calling HandleCostChanged
					// after close.
					tree.CostChangedHandler = null;
				}

				this.mCostTreeControllers = null;
			}

			this.gridDetails.PrimaryView.FocusedRowChanged -= this.FocusedRowChangedHandler;
			this.gridDetails.GotFocus -= this.DetailsGotFocusHandler;
			this.mCostTreeControl.treeListEx1.GotFocus -= this.TreeGotFocusHandler;

			// Handle mouse over events
			this.gridDetails.MouseMove -= CostItemGUIUtils.MouseOverHandler;
			this.mCostTreeControl.MouseMove -= CostItemGUIUtils.MouseOverHandler;
			this.mCostTreeControl.treeListEx1.MouseMove -= CostItemGUIUtils.MouseOverHandler;
			this.gridSourceItems.MouseMove -= CostItemGUIUtils.MouseOverHandler;

			// Cost Categorization
			this.mCategorizationControl.tlCosts.CustomNodeCellEdit -= this.HandleCustomTreeNodeCellEdit;
			this.mCategorizationControl.tlCosts.CustomNodeCellEditForEditing -= this.HandleCustomTreeNodeCellEdit;
			this.mCategorizationControl.tlCosts.CellValueChanged -= this.HandleTreeCellValueChanged;
			this.mCategorizationControl.tlCosts.FocusedNodeChanged -= this.HandleTreeListFocusedNodeChanged;
			this.mCategorizationControl.tlCosts.NodeCellStyle -= this.HandleCostCategorizationTreeListNodeCellStyle;

			// Nulling the cached delegates means the accessors build fresh ones if handlers are
			// attached again.
			this.mLookUpEditGotFocusHandler = null;
			this.mFocusedRowChangedHandler = null;
			this.mDetailsGotFocusHandler = null;
			this.mTreeGotFocusHandler = null;
			this.mFormAboutToCloseHandler = null;
		}

		#region Accessors

		/// <summary>
		/// Each accessor creates its delegate on first use and returns the same instance
		/// afterwards, so += and -= always pass the same delegate.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler CostItemsChangedHandler
		{
			get
			{
				if (this.mCostItemsChangedHandler == null)
				{
					this.mCostItemsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler (this.HandleCostItemsChanged);
				}

				return this.mCostItemsChangedHandler;
			}
		}

		private FocusedRowChangedEventHandler FocusedRowChangedHandler
		{
			get
			{
				if (this.mFocusedRowChangedHandler == null)
				{
					this.mFocusedRowChangedHandler = new FocusedRowChangedEventHandler (this.HandleAddOnSelectionChanged);
				}

				return this.mFocusedRowChangedHandler;
			}
		}

		private EventHandler DetailsGotFocusHandler
		{
			get
			{
				if (this.mDetailsGotFocusHandler == null)
				{
					this.mDetailsGotFocusHandler = new EventHandler (this.HandleDetailsGotFocus);
				}

				return this.mDetailsGotFocusHandler;
			}
		}

		private EventHandler TreeGotFocusHandler
		{
			get
			{
				if (this.mTreeGotFocusHandler == null)
				{
					this.mTreeGotFocusHandler = new EventHandler (this.HandleTreeGotFocus);
				}

				return this.mTreeGotFocusHandler;
			}
		}

		private EventHandler FormAboutToCloseHandler
		{
			get
			{
				if (this.mFormAboutToCloseHandler == null)
				{
					this.mFormAboutToCloseHandler = new EventHandler (this.HandleFormAboutToClose);
				}

				return this.mFormAboutToCloseHandler;
			}
		}

		/// <summary>
		/// Handles only the Include column. It builds a do and an undo SetIsAssigned request, plus
		/// a matching LoadSubjectItems pair, for the row's cost item. It runs the do requests now
		/// and pushes only the undo requests. For example, checking an unassigned row gives
		/// oldAssigned false, so the do sets true and the undo sets false.
		/// </summary>
		private void HandleSourceItemColumnChanging (object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs args)
		{
			if (args.Column.FieldName == "Include")
			{
				CostItem costItem = (CostItem)RegisterController.GetBusinessObjectFromRowHandle (this.gridSourceItems.PrimaryView, args.RowHandle);
				if (costItem != null)
				{
					Job [] jobs = this.mJobArray;

					// Current value
					bool oldAssigned = this.CostItem.IsAssigned (costItem, true);

					// If we are about to add a dependency, and the new dependent cost item (owner of the allocation card) has
					// allocation distributions, ask the user to confirm
					if (!oldAssigned && (bool)args.Value && costItem.HasDependentCostItemAllocationDistributionsRecursive)
					{
						// The confirmation is asked only when an unassigned item is being assigned
						// and that item has dependent allocation distributions somewhere below it.
						BusinessObjectManager.Instance.GetConfirmationFromUser (
							"ConfirmDependentAllocation",
							UIContent.CostItemAllocation_WarningDependentDistributions,
							this.CostItem,
							true,
							true,
							true);
					}

					// Undo for current action
					IRequest undoSetIsAssignedRequest = BusinessObjectFactory.GetWorkRequest (jobs, this.CostItem, "SetIsAssigned", false, false, false, false, "Set Dependent Cost Item Dependency", null, costItem, oldAssigned, true);

					// The same set is assigned request that does the actual work -- the state doesn't really change when using a request
					// to do its own undo because the Boolean state value is saved and set back by the request
					IRequest doSetIsAssignedRequest = BusinessObjectFactory.GetWorkRequest (jobs, this.CostItem, "SetIsAssigned", false, false, false, false, "Set Dependent Cost Item Dependency", null, costItem, (bool)args.Value, true);

					// Make it an undo of itself
					((IBusinessObjectRequestData)undoSetIsAssignedRequest.Data).UndoOfRequestUID = doSetIsAssignedRequest.UID;

					IRequest undoLoadSubjectItemsRequest = BusinessObjectFactory.GetWorkRequest (jobs, this.CostItem, "LoadSubjectItems", false, false, false, false, "Set Dependent Cost Item Dependency", null, false);
					IRequest doLoadSubjectItemsRequest = BusinessObjectFactory.GetWorkRequest (jobs, this.CostItem, "LoadSubjectItems", false, false, false, false, "Set Dependent Cost Item Dependency", null, false);
					((IBusinessObjectRequestData)undoLoadSubjectItemsRequest.Data).UndoOfRequestUID = doLoadSubjectItemsRequest.UID;

					// Do the work on the set is assigned request
					BusinessObjectFactory.RequestWorkCommon (doSetIsAssignedRequest);
					BusinessObjectFactory.RequestWorkCommon (doLoadSubjectItemsRequest);

					// Now, instead of pushing the set is assigned request onto the undo controller and doing the work again in the controller,
					// we push a non-work undo that will resync our work request
					this.mDialogController.UndoController.Push (undoLoadSubjectItemsRequest);
					// The two undos are pushed but not executed here, because the do requests
					// above already changed the data.
					this.mDialogController.UndoController.Push (undoSetIsAssignedRequest);

					// refresh current view
					this.gridSourceItems.PrimaryView.InvalidateRows ();
				}
			}
		}

		/// <summary>
		/// Intercepts logic registration to show and control pick screen
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="factory"></param>
		/// <param name="defaultParents"></param>
		/// <returns></returns>
		private BusinessObject HandleScheduleRelationNewBusinessObjectRequest (RegisterController sender, BusinessObjectFactory factory, ArrayList defaultParents)
		{
			// Opens the pick register of the job's cost items over the relations grid. The chosen
			// item then becomes the new relation's related item.
			sender.ShowPickRegister (this.mJob, CostItemFactory.GetFactory (), (DevExpress.XtraGrid.Views.Grid.GridView)sender.GridControl.PrimaryView, false, false);

			// Indicates that the bo from pick pane should be used for creation, instead of instantiating a new bo
			return null;
		}

		#endregion Accessors

		#region Windows Designed Code

		/// <summary>
		/// Designer layout. It adds a 40-high bottom panel with a right-docked button strip holding
		/// OK, Cancel, Prev and Next. OK and Cancel become the form's Accept and Cancel buttons.
		/// </summary>
		private void InitializeComponent ()
		{
			this.panel2 = new System.Windows.Forms.Panel ();
			this.panel3 = new System.Windows.Forms.Panel ();
			this.btnCancel = new System.Windows.Forms.Button ();
			this.btnOK = new System.Windows.Forms.Button ();
			this.btnLast = new System.Windows.Forms.Button ();
			this.btnNext = new System.Windows.Forms.Button ();
			this.panel2.SuspendLayout ();
			this.panel3.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange (new System.Windows.Forms.Control[] {
            this.panel3});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point (0, 572);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size (792, 40);
			this.panel2.TabIndex = 16;
			// 
			// panel3
			// 
			this.panel3.Controls.AddRange (new System.Windows.Forms.Control[] {
            this.btnNext,
            this.btnLast,
            this.btnCancel,
            this.btnOK});
			this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel3.Location = new System.Drawing.Point (432, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size (360, 40);
			this.panel3.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point (95, 8);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = UIContent.ButtonCancelText;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point (8, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = UIContent.ButtonOkText;
			// 
			// btnLast
			// 
			this.btnLast.Location = new System.Drawing.Point (182, 8);
			this.btnLast.Name = "btnLast";
			this.btnLast.TabIndex = 2;
			this.btnLast.Text = UIContent.ButtonPrev;
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point (272, 8);
			this.btnNext.Name = "btnNext";
			this.btnNext.TabIndex = 3;
			this.btnNext.Text = UIContent.ButtonNext;
			// 
			// DependentCostItemDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size (5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size (792, 612);
			this.Controls.AddRange (new System.Windows.Forms.Control[] {
            this.panel2});
			this.Name = "DependentCostItemDialog";
			this.panel2.ResumeLayout (false);
			this.panel3.ResumeLayout (false);
			this.ResumeLayout (false);
		}

		#endregion

		#region Toggle Include All

		/// <summary>
		/// Works only in include mode. It checks every visible row if any visible row is unassigned
		/// but allowed, and otherwise unchecks all visible rows. For example, with A assigned and B
		/// unassigned and allowed, the first click assigns B alone. A second click finds nothing
		/// left to add and unassigns both A and B.
		/// </summary>
		private void btnToggleIncludeAll_Click (object sender, EventArgs e)
		{
			if (!this.CostItem.UseFilter)
			{
				CostItem [] allRows = this.gridSourceItems.PrimaryView.GetVisibleRows ().Cast<CostItem> ().ToArray ();
				bool selectAll = allRows.Any (ci => !this.CostItem.IsAssigned (ci, true) && this.CostItem.IsAssignmentAllowed (ci));
				// Only rows whose state differs from the target go into the requests, so the
				// undo's !selectAll restores exactly those rows.
				ArrayList changedItems = new ArrayList (allRows.Where (ci => selectAll != this.CostItem.IsAssigned (ci, true)).ToArray ());

				// Undo for current action
				IRequest undoSetIsAssignedRequest = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.CostItem, "SetIsAssigned", false, true, false, false, "Undo Dependent Cost Item Dependency", null, changedItems, !selectAll, true);

				// The same set is assigned request that does the actual work -- the state doesn't really change when using a request
				// to do its own undo because the Boolean state value is saved and set back by the request
				IRequest doSetIsAssignedRequest = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.CostItem, "SetIsAssigned", false, true, false, false, "Undo Dependent Cost Item Dependency", null, changedItems, selectAll, true);

				// Make it an undo of itself
				((IBusinessObjectRequestData)undoSetIsAssignedRequest.Data).UndoOfRequestUID = doSetIsAssignedRequest.UID;

				IRequest undoLoadSubjectItemsRequest = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.CostItem, "LoadSubjectItems", false, false, false, false, "Set Dependent Cost Item Dependency", null, false);
				IRequest doLoadSubjectItemsRequest = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.CostItem, "LoadSubjectItems", false, false, false, false, "Set Dependent Cost Item Dependency", null, false);

				((IBusinessObjectRequestData)undoLoadSubjectItemsRequest.Data).UndoOfRequestUID = doLoadSubjectItemsRequest.UID;

				// Do the work on the set is assigned request
				BusinessObjectFactory.RequestWorkCommon (doSetIsAssignedRequest);
				BusinessObjectFactory.RequestWorkCommon (doLoadSubjectItemsRequest);

				// Now, instead of pushing the set is assigned request onto the undo controller and doing the work again in the controller,
				// we push a non-work undo that will resync our work request
				this.mDialogController.UndoController.Push (undoLoadSubjectItemsRequest);
				this.mDialogController.UndoController.Push (undoSetIsAssignedRequest);

				// Reloads the source rows so the Include checkboxes show the new assignments.
				this.mSourceItemsRegisterController.View.ResetItems ();
			}
		}

		#endregion

		#region Filter Radio Buttons

		/// <summary>
		/// A null sender comes from Init or from HandleCostItemsChanged and only resyncs the grid.
		/// A real click builds a FilterModeChangedWork request from the button state, plus an undo
		/// holding the item's current mode and filter. It runs the request and pushes the undo.
		/// </summary>
		private void HandleRadioButtonClicked (object sender, EventArgs e)
		{
			if (!this.IsAlive)
			{
				return;
			}

			bool isInitializing = sender == null;
			if (!isInitializing)
			{
				IRequest request = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.GetType (), "FilterModeChangedWork", false, true, false, false, "Set Dependent Cost Item Dependency", null, this.CostItem, this.rbUseColumnFilter.Checked, isInitializing);
				// The undo's arguments are read before the request runs below, so they capture the
				// mode and filter from before the switch.
				IRequest undo = BusinessObjectFactory.GetWorkRequest (this.mJobArray, this.GetType (), "UndoFilterModeChangedWork", false, true, false, false, "Undo Default Dependencies", null, this.CostItem, this.CostItem.UseFilter, this.CostItem.DependenceFilter, isInitializing);
				((IBusinessObjectRequestData)undo.Data).UndoOfRequestUID = request.UID;
				BusinessObjectFactory.RequestWorkCommon (request);
				this.mDialogController.UndoController.Push (undo);
			}

			this.UpdateFilter ();
			this.UpdateRadioButtons ();
		}

		/// <summary>
		/// Shows the item's DependenceFilter in filter mode and no filter in include mode. The
		/// change handler is detached so this programmatic change is not stored back as a user edit
		/// through SetCostItemFilter.
		/// </summary>
		private void UpdateFilter ()
		{
			this.gridSourceItems.BeginUpdate ();
			DependentCostItem cs = this.CostItem;
			FilterComposite fc = cs.UseFilter ? cs.DependenceFilter : null;

			this.gridSourceItems.PrimaryView.ColumnFilterChanged -= this.mFilterChangedEventHandler;

			// clear current UserFilter Values
			this.gridSourceItems.ClearUserFilter (this.gridSourceItems.PrimaryView);
			this.gridSourceItems.PrimaryView.TotalFilter = fc;

			this.gridSourceItems.PrimaryView.ColumnFilterChanged += this.mFilterChangedEventHandler;

			this.gridSourceItems.EndUpdate ();
		}

		/// <summary>
		/// CheckedChanged is detached while the buttons are set, so syncing them does not re-enter
		/// HandleRadioButtonClicked and push another request.
		/// </summary>
		private void UpdateRadioButtons ()
		{
			bool isUsingFilter = this.CostItem.UseFilter;
			this.rbUseColumnFilter.CheckedChanged -= this.mRadioButtonClickedHandler;
			this.btnToggleIncludeAll.Enabled = !isUsingFilter;
			this.rbUseInclude.Checked = !isUsingFilter;
			this.rbUseColumnFilter.Checked = isUsingFilter;
			this.rbUseColumnFilter.CheckedChanged += this.mRadioButtonClickedHandler;
		}

		/// <summary>
		/// Maps the billing tree's SubjectCost and TotalCost columns to billing-rate captions.
		/// </summary>
		private Hashtable GetBillingRateCostCategoryTreeColumnCaptions ()
		{
			return new Hashtable ()
			{
				{ "SubjectCost", UIContent.CostCategoryTreeControllerCaptionSubjectCostBillingRate },
				{ "TotalCost", UIContent.CostCategoryTreeControllerCaptionTotalCostBillingRate }
			};
		}

		/// <summary>
		/// Restores the earlier mode and filter together, then reloads the subject items inside one
		/// BatchHelper scope for the item's job. It is called by name from
		/// HandleRadioButtonClicked's undo request.
		/// </summary>
		private static void UndoFilterModeChangedWork (DependentCostItem costItem, bool useFilter, FilterComposite totalFilter, bool keepExisting)
		{
			using (new BatchHelper (costItem.JobAttachedTo, new BusinessObjectFactory[] { CostItemFactory.GetFactory () }))
			{
				costItem.UseFilter = useFilter;
				costItem.DependenceFilter = totalFilter;
				costItem.LoadSubjectItems (keepExisting);
			}
		}

		/// <summary>
		/// Sets the mode and reloads the subject items. It returns the stored DependenceFilter in
		/// filter mode and null in include mode. HandleRadioButtonClicked passes its isInitializing
		/// value as keepExisting, which is false on that path.
		/// </summary>
		private static FilterComposite FilterModeChangedWork (DependentCostItem costItem, bool useFilter, bool keepExisting)
		{
			using (new BatchHelper (costItem.JobAttachedTo, new BusinessObjectFactory[] { CostItemFactory.GetFactory () }))
			{
				FilterComposite currentFilter = null;
				costItem.UseFilter = useFilter;
				if (useFilter)
				{
					currentFilter = costItem.DependenceFilter;
				}

				costItem.LoadSubjectItems (keepExisting);

				return currentFilter;
			}
		}

		#endregion
		#region ClassifyDispose

		/// <summary>
		/// Removes the global currency subscription and both read-only handlers that Init attached
		/// to the source controller, before the base class disposes the rest.
		/// </summary>
		public override void HDDispose ()
		{
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= this.HandleCurrentDisplayCurrencyChanged;
			this.mSourceItemsRegisterController.RemoveBusinessObjectReadOnlyHandler (this.HandleCostItemIsColumnReadOnly);
			this.mSourceItemsRegisterController.RemoveBusinessObjectReadOnlyHandler (this.HandleSourceItemsColumnReadOnly);
			base.HDDispose ();
		}

		#endregion
	}
}
