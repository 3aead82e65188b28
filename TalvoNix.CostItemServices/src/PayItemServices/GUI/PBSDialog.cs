/*
 * Shows one job's price breakdown items in an editable DevExpress tree, next to summary panels for
 * markup rates, participation goals, cost totals and subcontractor and vendor lists. Init builds a
 * DataTable with one row per item, hung under a generated root row, and binds it to the tree. The
 * rows are rebuilt or refreshed when the item factory, currencies, display currency or decimal
 * precision raise change events, and events raised off the GUI thread are re-queued onto it. Edits
 * to the Cost or percent-of-target cells are parsed, converted from displayed to stored values and
 * sent as requested work to the business factories. Those factories then raise the change events
 * that refresh the rows. OnLoad and every handler use the job stored by Init, and HDDispose
 * detaches the global subscriptions Init made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.GUI {
	/// <summary>
	/// Holds one job's tree state: the job, the bound table, its generated root key and the handler
	/// delegates, which are kept in fields so HDDispose can remove the same instances it added.
	/// </summary>
	public class PBSDialog : PBSForm {
		/// <summary>
		/// Each constant is both a DataTable column name and the FieldName of the tree column bound
		/// to it, so the two uses must stay equal. PercentOfTarget and its billing twin map to the
		/// field names "Rate" and "RateBilling".
		/// </summary>
		private static class PBSTreeColumns {
			public const string UID = "UID";
			public const string ParentUID = "ParentUID";
			/// <summary>
			/// Read by the tree through ImageIndexFieldName. The PBSItem column below holds the
			/// item object itself, so every handler can reach the business object from a node.
			/// </summary>
			public const string ImageIndex = "ImageIndex";
			public const string PBSItemInstance = "PBSItem";

			public const string Description = "Description";
			public const string Assigned = "Assigned";
			public const string Unassigned = "Unassigned";
			public const string Cost = "Cost";
			public const string PercentOfTarget = "Rate";
			public const string PercentOfSubject = "PercentOfSubject";
			public const string AssignedBilling = "AssignedBilling";
			public const string UnassignedBilling = "UnassignedBilling";
			public const string CostBilling = "CostBilling";
			public const string PercentOfTargetBilling = "RateBilling";
			public const string PercentOfSubjectBilling = "PercentOfSubjectBilling";

			/// <summary>
			/// Covers the six amount fields, cost, assigned and unassigned in both the cost and
			/// billing views. HandleGetNodeDisplayValue formats only these fields as currency, and
			/// HandleNodeCellStyle colors only these fields when negative.
			/// </summary>
			public static bool IsCurrencyField(string fieldName) {
				return fieldName == Cost || fieldName == Assigned || fieldName == Unassigned
					   || fieldName == CostBilling || fieldName == AssignedBilling || fieldName == UnassignedBilling;
			}

			/// <summary>
			/// True for the five columns of the billing view, the ones whose field names end in
			/// Billing.
			/// </summary>
			public static bool IsBillingField(string fieldName) {
				return fieldName == AssignedBilling || fieldName == UnassignedBilling
					   || fieldName == CostBilling || fieldName == PercentOfTargetBilling || fieldName == PercentOfSubjectBilling;
			}
		}

		/// <summary>
		/// Values run from 0 to 11 in declaration order. GetImageIndex stores them as ints, and the
		/// tree uses those ints as positions in imagesWBS, so reordering members changes which icon
		/// each row shows.
		/// </summary>
		internal enum ImageIndex {
			TargetPrice,
			BusinessOverhead,
			TotalCost,
			DirectCostMarkup,
			DirectCost,
			IndirectCostMarkup,
			IndirectCost,
			JobOverhead,
			Profit,
			CostItemPredefined,
			CostItemLeaf,
			CostItemSuperior
		}

		/// <summary>
		/// The order matches the combo items built in InitBillingViewModeControl (0 Cost, 1
		/// Billing, 2 Both), since the selected index and the enum are cast into each other. The
		/// preference stores the member name, so renaming a member makes saved choices fall back to
		/// Cost.
		/// </summary>
		private enum ViewOption {
			Cost,
			Billing,
			Both
		}

		private Job mJob;
		private Job[] mJobArray;
		/// <summary>
		/// The tree's data source, keyed by item UID, with one extra root row that is not an item.
		/// </summary>
		private DataTable mPBSItemsTable;
		/// <summary>
		/// Stays Guid.Empty until the first LoadPBSItems creates the root row. It then serves as
		/// the tree's RootValue and as the ParentUID of every item that has no parent.
		/// </summary>
		private Guid mDummyParentUID;
		/// <summary>
		/// A one-slot key buffer reused by LoadPBSItem for each Rows.Find, so no array is allocated
		/// per item.
		/// </summary>
		private object[] mPrimaryKey = new object[1];

		/// <summary>
		/// Stored so the same delegate instances can be passed to the factories' Remove methods in
		/// HDDispose.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mPbsItemsChangedHandler;
		private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCurrenciesUpdatedHandler;

		private DirectReportPrintManager mPrintManager;
		private ContextMenu mContextMenu;
		private MenuItem mContextMenuOpen;

		private ExpandCollapseController mExpandCollapseController;
		/// <summary>
		/// The last mouse-down position in tree coordinates. GetFocusedPBSItem hit-tests this point
		/// to tell whether a click landed on a real node.
		/// </summary>
		private Point mLastDownPoint = Point.Empty;

		/// <summary>
		/// Stored for unsubscription from the InputController singleton in HDDispose.
		/// </summary>
		private InputController.InputControlEventHandler mInputControlEventHandler;
		private InputController.InputStatusEventHandler mInputStatusChangedEventHandler;

		private AlternateScenarioSelectionControl mAlternateSelectionControl;

		private RibbonPropertyBindingController mRibbonPropertyController;

		/// <summary>
		/// Key handed to GetConfirmationFromUser together with the target-price prompt in
		/// HandleCellValueChanged.
		/// </summary>
		private const string TargetPriceManualResponseCode = "TargetPriceManual";
		/// <summary>
		/// Shared key for the tree's custom captions and saved layout.
		/// </summary>
		private const string mTreeLayoutKey = "PBSDialog.treeListEx1";
		/// <summary>
		/// User preference key under which the ViewOption name is saved.
		/// </summary>
		private const string UserPrefViewBillling = "PBSDialogViewBilllingOption";
		/// <summary>
		/// Compared with cost item PredefinedID values. Matching items open the cash-flow dialog
		/// instead of a record dialog, and they count as openable even when CanBeDisplayedInRecord
		/// is false.
		/// </summary>
		private const int PredefinedIDCashFlow = 13;
		public const string RibbonID_ViewOptionsLabel = "ViewOptionsLabel";
		/// <summary>
		/// Ribbon combo identifier registered in InitBillingViewModeControl.
		/// </summary>
		public const string RibbonID_ViewOptionsList = "ViewOptionsList";

		/// <summary>
		/// Static and built on first use by GetImageIndex, so all dialogs share one map.
		/// </summary>
		private static Dictionary<PBSItemFactory.PredefinedID, ImageIndex> mImageIndexMap;

		/// <summary>
		/// Does nothing; all setup waits for Init because it needs the job.
		/// </summary>
		public PBSDialog()
		{
		}

		/// <summary>
		/// Wires the dialog to one job. The order matters: the table must exist before LoadPBSItems
		/// fills it and creates the root row, and the precision controls must be registered before
		/// UpdateCurrentPanel formats amounts through them.
		/// </summary>
		public void Init(Job job)
		{
			mJob = job;
			// RequestWork takes an array of jobs, so one single-element array is built here and
			// reused for every edit.
			mJobArray = new[] { mJob };

			// The print manager and the expand/collapse controller act on treeListEx1 and receive
			// commands as action consumers.
			mPrintManager = new DirectReportPrintManager(treeListEx1, mJob.ReadableCode, mJob.Description, DefaultFormCaptions.PBSDialog);
			mExpandCollapseController = new ExpandCollapseController(treeListEx1);

			ActionManager.AddActionConsumer(mPrintManager);
			ActionManager.AddActionConsumer(mExpandCollapseController);

			mInputControlEventHandler = HandleInputControlInfoRequested;
			mInputStatusChangedEventHandler = HandleInputStatusChanged;
			// The input controller asks this dialog whether the tree's focused cell can take
			// input, and reports lock changes that make the dialog recompute cell read-only state.
			InputController.Instance.InputControlInfoRequested += mInputControlEventHandler;
			InputController.Instance.InputStatusChanged += mInputStatusChangedEventHandler;

			CreateDataTable();

			LoadPBSItems();
			SetUpMenu();
			// This call only queues the work through BeginInvoke, so the columns exist only once
			// the queued SetupTreeWork has run.
			SetupTree(false);
			SetMinorityLabels();

			// Passing false also registers the percent and count controls; later refreshes pass
			// true and re-register only the amount controls.
			SetDecimalPrecisionControls(false);

			mPbsItemsChangedHandler = HandlePbsItemsChanged;
			// The subscription is scoped to this job, so edits to other jobs' items do not reach
			// HandlePbsItemsChanged.
			PBSItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mPbsItemsChangedHandler);
			mCurrenciesUpdatedHandler = HandleCurrenciesUpdated;
			CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, mCurrenciesUpdatedHandler);

			btnRefresh.Click += RefreshButton_Click;

			// Both items are fetched to put their descriptions into label captions. The labels are
			// customized only when a target price item exists.
			var targetPrice = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);
			var markup = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.Markup);

			if (targetPrice != null) {
				label30.Text = string.Format(UIContent.PBSDialogLabelTextPercentOf, targetPrice.Description);
				lblTargetPrice.Text = targetPrice.Description;
				lblPercentOfJobSub.Text = string.Format(UIContent.PBSDialogLabelTextPercentOf, targetPrice.Description);
				lblMarkupAllCosts.Text = string.Format(UIContent.PBSDialogLabelTextAllMarkupCosts, targetPrice.Description, markup.Description);
				// The cost category captions are looked up by fixed category name and formatted
				// into the markup labels.
				lblMarkupAllLabor.Text = string.Format(UIContent.PBSDialogLabelTextAllCategoryCosts, CostCategoryManager.GetCostCategory("Labor").Caption);
				lblMarkupAllDirectLabor.Text = string.Format(UIContent.PBSDialogLabelTextAllDirectCategoryCosts, CostCategoryManager.GetCostCategory("Labor").Caption);
				lblMarkupAllIndirectLabor.Text = string.Format(UIContent.PBSDialogLabelTextAllIndirectCategoryCosts, CostCategoryManager.GetCostCategory("Labor").Caption);
				lblMarkupAllEquipment.Text = string.Format(UIContent.PBSDialogLabelTextAllCategory1And2Costs, CostCategoryManager.GetCostCategory("Owned Equipment").Caption,
					CostCategoryManager.GetCostCategory("Rented Equipment").Caption);
				lblMarkupAllEquipOwn.Text = string.Format(UIContent.PBSDialogLabelTextAllCategory1And2Costs, CostCategoryManager.GetCostCategory("OE Ownership").Caption,
					CostCategoryManager.GetCostCategory("RE Rental").Caption);
				lblMarkupAllEquipOp.Text = string.Format(UIContent.PBSDialogLabelTextAllCategory1And2Costs, CostCategoryManager.GetCostCategory("OE Operation").Caption,
					CostCategoryManager.GetCostCategory("RE Operation").Caption);
				lblMarkupAllMaterial.Text = string.Format(UIContent.PBSDialogLabelTextAllCategoryCosts, CostCategoryManager.GetCostCategory("Materials").Caption);
				lblMarkupAllSupplies.Text = string.Format(UIContent.PBSDialogLabelTextAllCategoryCosts, CostCategoryManager.GetCostCategory("Supplies").Caption);
				lblMarkupAllSubcontract.Text = string.Format(UIContent.PBSDialogLabelTextAllCategoryCosts, CostCategoryManager.GetCostCategory("Subcontract").Caption);
			}

			// Lets the caption controller append the job's code and description to the window
			// title.
			mCaptionController.CustomizeFormCaption += mCaptionController_CustomizeFormCaption;

			UpdateCommandAvailability();

			// Fills every summary panel once at startup; afterwards it runs again from
			// RefreshDisplay and the refresh button.
			UpdateCurrentPanel();

			// Global singleton events. They must be removed in HDDispose or the singletons keep
			// this form reachable.
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;
			AppConfiguration.Instance.DecimalPrecisionUpdated += HandleDecimalPrecisionUpdated;
			CurrencyFactory.GetFactory().JobDefaultCurrencyChanged += HandleJobDefaultCurrencyChanged;
		}

		/// <summary>
		/// Runs the base load first, then adds the alternate selector and the view-mode combo. Each
		/// is guarded by a null check, so a second load does not add duplicates.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			InitAlternateSelectionControl();
			InitBillingViewModeControl();
		}

		private void InitAlternateSelectionControl()
		{
			// AddToRegister is called only once per dialog instance.
			if (mAlternateSelectionControl == null) {
				mAlternateSelectionControl = AlternateScenarioSelectionControl.AddToRegister(this, mJob);
			}
		}

		/// <summary>
		/// Uses a reference comparison against the job. The null arguments route through
		/// HandleCurrentDisplayCurrencyChanged without its job-code filter.
		/// </summary>
		private void HandleJobDefaultCurrencyChanged(Job job)
		{
			if (job == mJob) {
				HandleCurrentDisplayCurrencyChanged(null, null);
			}
		}

		/// <summary>
		/// Only a change to a currency's Code triggers a refresh. The loop stops at the first one,
		/// so a batch with many changed codes refreshes once.
		/// </summary>
		private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList) {
				if (args.Contains("Code")) {
					HandleCurrentDisplayCurrencyChanged(null, null);
					break;
				}
			}
		}

		/// <summary>
		/// A null e marks an internal call and skips the filter. Events raised for other job codes
		/// are ignored.
		/// </summary>
		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			if (e != null) {
				if (e.JobCode != mJob?.Code) {
					return;
				}
			}

			// BeginInvoke queues the refresh without waiting, so a background caller never blocks
			// on the GUI thread.
			if (GuiThreadInvoker.InvokeRequired) {
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshDisplay));
			}
			else {
				RefreshDisplay();
			}
		}

		/// <summary>
		/// Any precision change refreshes the display. Like the currency handler, it runs on the
		/// GUI thread by queuing when needed.
		/// </summary>
		private void HandleDecimalPrecisionUpdated(object sender, DecimalPrecisionUpdatedEventArgs e)
		{
			if (GuiThreadInvoker.InvokeRequired) {
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshDisplay));
			}
			else {
				RefreshDisplay();
			}
		}

		/// <summary>
		/// Each participation label takes the caption the job's factory holds for the column of the
		/// same name.
		/// </summary>
		private void SetMinorityLabels()
		{
			SetCustomLabel(lblDBE, "DBE");
			SetCustomLabel(lblMBE, "MBE");
			SetCustomLabel(lblWBE, "WBE");
			SetCustomLabel(lblOBE1, "OBE1");
			SetCustomLabel(lblOBE2, "OBE2");
			SetCustomLabel(lblOBE3, "OBE3");
			SetCustomLabel(lblOBE4, "OBE4");
			SetCustomLabel(lblOBE5, "OBE5");
			SetCustomLabel(lblOBE6, "OBE6");
			SetCustomLabel(lblOBE7, "OBE7");
		}

		/// <summary>
		/// Leaves the label unchanged when the column info is missing or its caption is blank. For
		/// example, if the label currently reads "X Share:" and the formatted text lacks a trailing
		/// colon, a colon is appended so the layout keeps its colon style.
		/// </summary>
		private void SetCustomLabel(Control labelOrControlWithText, string columnName)
		{
			var info = mJob.Factory.GetColumnInfo(columnName);
			if (!string.IsNullOrWhiteSpace(info?.CleanCaption)) {
				var customText = string.Format(UIContent.CustomizeTitleMinorityPBSShareFormat, info.CleanCaption);
				if (!customText.EndsWith(":") && labelOrControlWithText.Text.Trim().EndsWith(":")) {
					customText = customText + ":";
				}
				labelOrControlWithText.Text = customText;
			}
		}

		/// <summary>
		/// Registers each summary control with the decimal precision controller. Percentages use
		/// three decimals, most amounts one, hours and days two, and subcontractor and vendor
		/// totals zero. With currencyOnly true only the amount controls are re-registered, with the
		/// current display currency.
		/// </summary>
		private void SetDecimalPrecisionControls(bool currencyOnly)
		{
			// The display currency is fetched once here and applied to every amount control below.
			var displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

			if (!currencyOnly) {
				// Percent controls carry no currency, so a currency change does not require
				// registering them again.
				mDpController.AddControl(lblAllCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllLabor, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllLaborDirect, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllLaborIndirect, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllEquipment, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllEquipmentOwnership, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllEquipmentOperating, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllMaterial, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllSupplies, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblAllSubcontract, DecimalPrecision.Three, FieldFormat.Percent);
			}

			// Amount controls are tied to the display currency, which is why RefreshDisplay calls
			// this again after a currency change.
			mDpController.AddControl(lblManhour, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblEquipmentHour, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(TargetPrice, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(CurrentPrice, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(Difference, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalDbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalWbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalMbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe1Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe2Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe3Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe4Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe5Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe6Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalObe7Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblGoalTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);

			if (!currencyOnly) {
				mDpController.AddControl(lblGoalDbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalWbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalMbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe1Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe2Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe3Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe4Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe5Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe6Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalObe7Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblGoalTotalPercent, DecimalPrecision.Three, FieldFormat.Percent);
			}

			mDpController.AddControl(lblCurrentDbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentWbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentMbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe1Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe2Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe3Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe4Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe5Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe6Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentObe7Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblCurrentTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);

			if (!currencyOnly) {
				mDpController.AddControl(lblCurrentDbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentWbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentMbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe1Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe2Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe3Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe4Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe5Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe6Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentObe7Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblCurrentTotalPercent, DecimalPrecision.Three, FieldFormat.Percent);
			}

			mDpController.AddControl(lblVarianceDbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceWbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceMbeAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe1Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe2Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe3Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe4Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe5Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe6Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceObe7Amount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblVarianceTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);

			if (!currencyOnly) {
				mDpController.AddControl(lblVarianceDbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceWbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceMbePercent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe1Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe2Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe3Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe4Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe5Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe6Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceObe7Percent, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblVarianceTotalPercent, DecimalPrecision.Three, FieldFormat.Percent);
			}

			mDpController.AddControl(lblTotalTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblTotalTotalDirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblTotalTotalIndirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblDetailTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblDetailTotalDirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblDetailTotalIndirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);

			if (!currencyOnly) {
				mDpController.AddControl(lblDetailPercentOfTotalCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblDetailPercentOfDirectCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblDetailPercentOfIndirectCosts, DecimalPrecision.Three, FieldFormat.Percent);
			}

			mDpController.AddControl(lblPlugTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblPlugTotalDirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblPlugTotalIndirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);

			if (!currencyOnly) {
				mDpController.AddControl(lblPlugPercentOfTotalCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblPlugPercentOfDirectCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblPlugPercentOfIndirectCosts, DecimalPrecision.Three, FieldFormat.Percent);
			}

			mDpController.AddControl(lblQuoteTotalAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblQuoteTotalDirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblQuoteTotalIndirectCostAmount, DecimalPrecision.One, FieldFormat.Amount, displayCurrency);

			if (!currencyOnly) {
				mDpController.AddControl(lblQuotePercentOfTotalCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblQuotePercentOfDirectCosts, DecimalPrecision.Three, FieldFormat.Percent);
				mDpController.AddControl(lblQuotePercentOfIndirectCosts, DecimalPrecision.Three, FieldFormat.Percent);
				// Day and hour totals are plain numbers with two decimals and no currency.
				mDpController.AddControl(TotalDays, DecimalPrecision.Two, FieldFormat.None);
				mDpController.AddControl(TotalEquipmentHours, DecimalPrecision.Two, FieldFormat.None);
				mDpController.AddControl(TotalManHours, DecimalPrecision.Two, FieldFormat.None);
				mDpController.AddControl(TotalShiftHours, DecimalPrecision.Two, FieldFormat.None);
				mDpController.AddControl(TotalScheduleDays, DecimalPrecision.Two, FieldFormat.None);
			}

			// These three controls are registered again in UpdateCurrentPanel with the
			// subcontractor and vendor currencies. That method runs after this one in both Init
			// and RefreshDisplay.
			mDpController.AddControl(lblTotalSubAmount, DecimalPrecision.Zero, FieldFormat.Amount, displayCurrency);
			mDpController.AddControl(lblSubBond, DecimalPrecision.Zero, FieldFormat.Amount, displayCurrency);
			if (!currencyOnly) {
				mDpController.AddControl(lblPercentSub, DecimalPrecision.Three, FieldFormat.Percent);
			}

			mDpController.AddControl(lblTotalVendorAmount, DecimalPrecision.Zero, FieldFormat.Amount, displayCurrency);
			if (!currencyOnly) {
				mDpController.AddControl(lblPercentVendorOfTarget, DecimalPrecision.Three, FieldFormat.Percent);
			}
		}

		/// <summary>
		/// Returns null when no job is set, otherwise the proposed caption with the job's code and
		/// description added.
		/// </summary>
		private string mCaptionController_CustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
		{
			if (mJob != null)
				return CaptionController.AddJobInfoToCaption(proposedCaption, mJob.ReadableCode, mJob.Description);

			return null;
		}

		/// <summary>
		/// The single "Open" item reuses HandleDoubleClick. The menu itself is attached to the tree
		/// only by treeListEx1_MouseDown, and only when there is something to open.
		/// </summary>
		private void SetUpMenu()
		{
			mContextMenu = new ContextMenu();
			mContextMenuOpen = new MenuItem();
			mContextMenuOpen.Text = UIContent.PBSDialogContextMenuOpen;
			mContextMenuOpen.Click += HandleDoubleClick;
			mContextMenu.MenuItems.Add(mContextMenuOpen);
		}

		/// <summary>
		/// Always queues the work, even on the GUI thread, so setup runs after the current message
		/// finishes.
		/// </summary>
		private void SetupTree(bool reload)
		{
			// Note: sometimes SetupTree is invoked as a result of MenuBarFactory receiving
			// a JobEvent... but if the jobs are asynchronously sent in (or not sent in), sometimes
			// SetupTree can be called when the module hasn't been instantiated yet.
			GuiThreadInvoker.BeginInvoke(new Action<bool>(SetupTreeWork), reload);
		}

		/// <summary>
		/// On the first call it creates the columns and binds the table; with reload true it
		/// reapplies expansion and the view option to the rebound rows. In both modes the event
		/// handlers end up attached exactly once.
		/// </summary>
		private void SetupTreeWork(bool reload)
		{
			if (!IsAlive || !IsHandleCreated) {
				// This prevents initialization from occuring if the dialog has been disposed.
				// ie. On iteration 1, we close the app before the job even opens.  Since we are
				// running on a separate thread, Init() will be called twice.  Once by the Load event
				// (because the dialog is visibile) and then again by the PayItemServices mdi parent.
				return;
			}

			// The block at the end of this method attaches these handlers again. Detaching them
			// here first keeps each handler from being attached twice across reloads.
			if (reload) {
				// avoid calling the init logic as we raise events or create new columns
				treeListEx1.GetNodeDisplayValue -= HandleGetNodeDisplayValue;
				treeListEx1.ShownEditor -= HandleShownEditor;

				treeListEx1.DoubleClick -= HandleDoubleClick;

				treeListEx1.FocusedNodeChanged -= HandleFocusedNodeChanged;
				treeListEx1.CellValueChanged -= HandleCellValueChanged;
				treeListEx1.MouseDown -= treeListEx1_MouseDown;

				repositoryItemReadOnly.DoubleClick -= HandleDoubleClick;
			}
			else {
				// Columns are created in display order. AddColumn gives each the next visible
				// index and makes it read-only.
				var firstDescriptionCol = AddColumn(PBSTreeColumns.Description, UIContent.PBSDialogTreeColumnDescription, repositoryItemReadOnly, FieldFormat.None);
				firstDescriptionCol.Width = 225;
				AddColumn(PBSTreeColumns.Assigned, UIContent.PBSDialogTreeColumnAssigned, repositoryItemCostEdit, FieldFormat.Amount);
				AddColumn(PBSTreeColumns.Unassigned, UIContent.PBSDialogTreeColumnUnassigned, repositoryItemCostEdit, FieldFormat.Amount);
				AddColumn(PBSTreeColumns.Cost, UIContent.PBSDialogTreeColumnCost, repositoryItemCostEdit, FieldFormat.Amount);
				AddColumn(PBSTreeColumns.PercentOfTarget, UIContent.PBSDialogTreeColumnPercentOfTarget, repositoryItemPercentEdit, FieldFormat.Percent);
				AddColumn(PBSTreeColumns.PercentOfSubject, UIContent.PBSDialogTreeColumnPercentOfSubject, repositoryItemPercentEdit, FieldFormat.Percent);
				AddColumn(PBSTreeColumns.AssignedBilling, UIContent.PBSDialogTreeColumnAssignedBilling, repositoryItemCostEdit, FieldFormat.Amount);
				AddColumn(PBSTreeColumns.UnassignedBilling, UIContent.PBSDialogTreeColumnUnassignedBilling, repositoryItemCostEdit, FieldFormat.Amount);
				AddColumn(PBSTreeColumns.CostBilling, UIContent.PBSDialogTreeColumnCostBilling, repositoryItemCostEdit, FieldFormat.Amount);
				AddColumn(PBSTreeColumns.PercentOfTargetBilling, UIContent.PBSDialogTreeColumnPercentOfTargetBilling, repositoryItemPercentEdit, FieldFormat.Percent);
				AddColumn(PBSTreeColumns.PercentOfSubjectBilling, UIContent.PBSDialogTreeColumnPercentOfSubjectBilling, repositoryItemPercentEdit, FieldFormat.Percent);

				// Items with no parent are given mDummyParentUID as ParentUID in LoadPBSItem,
				// which is the value set here as RootValue.
				treeListEx1.KeyFieldName = PBSTreeColumns.UID;
				treeListEx1.ParentFieldName = PBSTreeColumns.ParentUID;
				treeListEx1.RootValue = mDummyParentUID;
				treeListEx1.ImageIndexFieldName = PBSTreeColumns.ImageIndex;
				treeListEx1.SelectImageList = imagesWBS;
				treeListEx1.DataSource = mPBSItemsTable;
			}

			// The display and editor hooks are attached in both modes, after the detach step on
			// reload.
			treeListEx1.GetNodeDisplayValue += HandleGetNodeDisplayValue;
			treeListEx1.ShownEditor += HandleShownEditor;

			// Expansion and column styling are batched inside one update, so the tree redraws
			// once.
			treeListEx1.BeginUpdate();
			// Every node is expanded recursively, so the whole breakdown is visible after each
			// load or reload.
			foreach (TreeListNode node in treeListEx1.Nodes) {
				RecurseExpandNodes(node);
			}

			// Gives the Cost column a white background and gray border, separate from the per-cell
			// styling in HandleNodeCellStyle.
			treeListEx1.Columns[PBSTreeColumns.Cost].AppearanceCell.BackColor = Color.White;
			treeListEx1.Columns[PBSTreeColumns.Cost].AppearanceCell.Options.UseBackColor = true;
			treeListEx1.Columns[PBSTreeColumns.Cost].AppearanceCell.BorderColor = Color.Gray;

			// Applies the saved view option, so a reload keeps the user's column choice.
			UpdateBillingViewEnabled(GetBillingViewOption());

			// Only on the first call: restores captions and the saved layout. NodeCellStyle is
			// attached only here because it is never detached on reload.
			if (!reload) {
				treeListEx1.InitCustomCaptions(mTreeLayoutKey);
				treeListEx1.InitLayout(mTreeLayoutKey);
				treeListEx1.NodeCellStyle += HandleNodeCellStyle;
			}

			treeListEx1.EndUpdate();

			if (!reload) {
				// Sizes the tree to fit all visible columns plus 2 pixels. For example, column
				// widths of 225, 100 and 100 give 427, and the vertical scroll bar width is added
				// when it shows.
				var sum = Enumerable.Sum(treeListEx1.Columns, x => x.VisibleWidth) + 2;
				if (treeListEx1.IsVScrollVisible()) {
					// If the vertical scroll bar is visible, we add its extra width too...
					sum += treeListEx1.ScrollInfoPublic.VScrollWidth;
				}
				treeListEx1.Width = sum;
			}

			// Interaction handlers are attached last, so none of them fire during the column and
			// layout work above.
			treeListEx1.DoubleClick += HandleDoubleClick;

			treeListEx1.FocusedNodeChanged += HandleFocusedNodeChanged;
			treeListEx1.CellValueChanged += HandleCellValueChanged;
			treeListEx1.MouseDown += treeListEx1_MouseDown;

			repositoryItemReadOnly.DoubleClick += HandleDoubleClick;
		}

		/// <summary>
		/// Colors cells by editability and sign. Only Cost and percent-of-target cells of editable
		/// items count as editable, and selection overrides the sign color. For example, an
		/// unselected editable Cost cell holding -12.4 keeps its default background but gets ColorN
		/// as its text color.
		/// </summary>
		private void HandleNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
		{
			bool isReadOnly = true;
			bool foreIsColorCoded = false;
			// Cells of a selected node count as highlighted except the cell in the focused column,
			// which keeps the tree's own focus look.
			bool isSelectedOrFocused = e.Node.Selected && e.Column != treeListEx1.FocusedColumn;

			string columnName = e.Column.FieldName;

			// Check editable cost fields
			if (columnName == PBSTreeColumns.Cost || columnName == PBSTreeColumns.PercentOfTarget) {
				var pbsItem = e.Node[PBSTreeColumns.PBSItemInstance] as PBSItem;
				if (pbsItem != null && IsFieldEditable(pbsItem, columnName)) {
					isReadOnly = false;
				}
			}

			// Check for negative currency fields
			if (PBSTreeColumns.IsCurrencyField(columnName)) {
				object value = e.Node[columnName];
				if (value is double dValue) {
					// IsZero keeps tiny negative values from rounding out of the negative color.
					if (dValue < 0 && !BusinessObject.IsZero(dValue)) {
						foreIsColorCoded = true;
					}
				}
			}

			//Get cell highlight color, if needed, and change the cell appearance.
			var colorCode = (Color?)null;
			// Selected cells get ColorHR when read-only and ColorHSB when editable. Unselected
			// read-only cells get ColorR, and unselected editable cells keep the default
			// background.
			if (isSelectedOrFocused) {
				if (isReadOnly) {
					colorCode = Variation.ColorHR;
				}
				else {
					colorCode = Variation.ColorHSB;
				}
			}
			else if (isReadOnly) {
				colorCode = Variation.ColorR;
			}

			if (colorCode != null) {
				e.Appearance.Options.UseBackColor = true;
				e.Appearance.BackColor = colorCode.Value;
			}

			//Get cell foreground color, and change the cell appearance.
			colorCode = null;
			if (isSelectedOrFocused) { // isSelectedOrFocused overrides fore colors
				colorCode = Variation.ColorHS;
			}
			else if (foreIsColorCoded) {
				colorCode = Variation.ColorN;
			}

			if (colorCode != null) {
				e.Appearance.Options.UseForeColor = true;
				e.Appearance.ForeColor = colorCode.Value;
			}
		}

		/// <summary>
		/// When a Cost editor opens, it replaces the rounded display text with the item's displayed
		/// total in round-trip format. Editing therefore starts from the full value, for example
		/// 1234.567 rather than the zero-decimal text, using the currency's separators.
		/// </summary>
		private void HandleShownEditor(object sender, EventArgs e)
		{
			if (treeListEx1.ActiveEditor != null && treeListEx1.FocusedColumn.FieldName == PBSTreeColumns.Cost) {
				if (treeListEx1.FocusedNode[PBSTreeColumns.PBSItemInstance] is PBSItem pbsItem) {
					double dispValue = pbsItem.GetDisplayedTotalCostValue(pbsItem.TotalCost);
					DecimalPrecisionController.GetFormatString(DecimalPrecision.Zero, FieldFormat.Amount, pbsItem.DisplayedCurrency, out var formatProvider);
					treeListEx1.ActiveEditor.EditValue = dispValue.ToString("r", formatProvider);
				}
			}
		}

		/// <summary>
		/// Formats amount cells with zero decimals in each item's displayed currency. The root row
		/// has no PBSItem, so its values pass through unchanged.
		/// </summary>
		private void HandleGetNodeDisplayValue(object sender, GetNodeDisplayValueEventArgs e)
		{
			if (e.Value is double && PBSTreeColumns.IsCurrencyField(e.Column.FieldName)) {
				if (e.Node != null) {
					if (e.Node[PBSTreeColumns.PBSItemInstance] is PBSItem pbsItem) {
						if (e.Column.FieldName == PBSTreeColumns.Assigned) {
							// For items whose PredefinedID is 1, 2 or 3 the Assigned cell shows
							// blank; their other columns are still formatted.
							if (pbsItem.PredefinedID == 3
								|| pbsItem.PredefinedID == 2
								|| pbsItem.PredefinedID == 1) {
								// Hide these sums for now.
								e.Value = null;
								return;
							}
						}
						e.Value = DecimalPrecisionController.FormatValue(DecimalPrecision.Zero, FieldFormat.Amount, pbsItem.DisplayedCurrency, e.Value);
					}
				}
			}
		}

		/// <summary>
		/// Recurses once per level, so the stack depth equals the depth of the breakdown.
		/// </summary>
		private void RecurseExpandNodes(TreeListNode node)
		{
			node.Expanded = true;
			foreach (TreeListNode childNode in node.Nodes) {
				RecurseExpandNodes(childNode);
			}
		}

		/// <summary>
		/// Occurs after editing the specified cell value of the specified node.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void HandleCellValueChanged(object sender, CellValueChangedEventArgs args)
		{
			// Takes an edited Cost or percent value, parses it, and dispatches by item kind:
			// finance items, items linked to a markup cost item, and the target price item. Each
			// path either requests the change as work or writes the old value back into the cell.
			// Rows for other items are ignored.
			PBSItem item = null;
			if (args.Node != null) {
				item = args.Node[PBSTreeColumns.PBSItemInstance] as PBSItem;
			}

			if (item == null) {
				return;
			}

			// NaN marks "not parsed", so the checks below can reject bad input without a separate
			// flag.
			double newDispValue = double.NaN;

			try {
				IFormatProvider formatProvider = null;
				// Cost text is parsed with the currency's format provider, matching what
				// HandleShownEditor wrote into the editor. Other columns pass a null provider,
				// which makes double.Parse use the current culture.
				if (args.Column.FieldName == PBSTreeColumns.Cost) {
					DecimalPrecisionController.GetFormatString(DecimalPrecision.Zero, FieldFormat.Amount, item.DisplayedCurrency, out formatProvider);
				}

				// A null value or unparseable text throws, the catch swallows it, and NaN remains,
				// so the edit is dropped.
				newDispValue = double.Parse(args.Value.ToString(), formatProvider);
			}
			catch {
				// allow if still double.NaN
			}

			// Rejects values that did not parse and any that parsed to infinity, before anything
			// is sent to the factories.
			if (double.IsNaN(newDispValue) || double.IsInfinity(newDispValue)) {
				return;
			}

			// Skip the rest if there is no real change in the value
			double dispCurValue;
			// Only Cost edits are checked for no real change. For example, a current 1000 and an
			// entered 1000.000000001 differ by less than 1e-8, so the cell is reset to 1000 and
			// nothing is requested.
			if (args.Column.FieldName == PBSTreeColumns.Cost) {
				dispCurValue = item.GetDisplayedTotalCostValue(item.TotalCost);
				if (Math.Abs(dispCurValue - newDispValue) < 1e-8) {
					// put value back to its correct value incase anything (like a Query) changed it.
					args.Node.SetValue(args.Column.FieldName, dispCurValue);
					return;
				}
			}

			// Finance items accept only Cost edits, and only when a linked cost item exists. A
			// plug source receives SetFinanceCost; otherwise the displayed total is restored and
			// the edit is discarded.
			if (item is PBSItemFinance) {
				if (args.Column.FieldName == PBSTreeColumns.Cost
					&& item.LinkedCostItem != null) {
					if (item.LinkedCostItem.CostSource.IsPlug) {
						// The task name is built before conversion, so the log entry shows the
						// value as the user typed it.
						string taskName = GetTaskName(item, newDispValue, "Set Finance Cost");
						// The displayed value is converted back to the stored value by the linked
						// cost item before it is sent.
						newDispValue = item.LinkedCostItem.GetStoredTotalCostValue(newDispValue);
						// A wait cursor shows while the request is issued.
						using (var wait = new WaitCursor()) {
							BusinessObjectFactory.RequestWork(mJobArray, item.LinkedCostItem, "SetFinanceCost", true, false, taskName, new object[] { newDispValue });
						}
					}
					else {
						// put value back to its correct value if this is not plug
						args.Node.SetValue(args.Column.FieldName, item.GetDisplayedTotalCostValue(item.TotalCost));
						return; // No need to update...
					}
				}
			}
			else if (item.LinkedCostItem is MarkupCostItem) {
				if (args.Column.FieldName == PBSTreeColumns.Cost) {
					string taskName = GetTaskName(item, newDispValue, "Plug Job Profit Amount");
					newDispValue = item.LinkedCostItem.GetStoredTotalCostValue(newDispValue);
					using (var wait = new WaitCursor()) {
						// Both requests carry the same task name, so they appear as one logical
						// change.
						BusinessObjectFactory.RequestWork(mJobArray, item.Factory, "ForceMarkupTotal", true, false, taskName, new object[] { mJob, newDispValue });
						BusinessObjectFactory.RequestWork(mJobArray, item.LinkedCostItem, "SetIsCost", true, false, taskName);
					}
				}
				else if (args.Column.FieldName == PBSTreeColumns.PercentOfTarget) {
					// Percent edits must lie within plus or minus 90. For example, 95 shows an
					// error and restores the cell to 100 times the stored fraction, while 12.5
					// passes.
					const double MaximumAbsoluteChange = 90;
					if (newDispValue < -MaximumAbsoluteChange || newDispValue > MaximumAbsoluteChange) {
						ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.InvalidDataEntered,
							string.Format(UIContent.PBSPercentOfTargetRange, -MaximumAbsoluteChange, MaximumAbsoluteChange));
						args.Node.SetValue(args.Column.FieldName, 100 * item.PercentOfTargetPrice);
						return;
					}

					// The cell shows percent and the factory takes a fraction, so 12.5 is sent as
					// 0.125.
					BusinessObjectFactory.RequestWork(mJobArray, item.Factory, "ForceMargin", true, false, "Plug Job Profit Rate", new object[] { mJob, newDispValue / 100.0 });
				}

				// Rewrites this item's row at once from the business object, for either column.
				RefreshRow(item);
			}
			else if (item.IsTargetPricePBSItem) {
				try {
					if (args.Column.FieldName == PBSTreeColumns.Cost) {
						// The generic prompt names "Target Price", so that text is replaced with
						// this item's own description.
						string message = UIContent.ConfirmTargetPrice.Replace("Target Price", item.Description);
						bool isOk = BusinessObjectManager.Instance.GetConfirmationFromUser(TargetPriceManualResponseCode, message,
							item, false, true, false);
						if (isOk) {
							string taskName = GetTaskName(item, newDispValue, "Plug " + item.Description);
							newDispValue = item.GetStoredTotalCostValue(newDispValue);
							using (var wait = new WaitCursor()) {
								isOk = (bool)BusinessObjectFactory.RequestWork(mJobArray, PBSItemFactory.GetFactory(), "ForceTargetPrice", true, false, taskName, new object[] { mJob, newDispValue });
							}
						}

						if (!isOk) {
							// put value back to its correct value
							args.Node.SetValue(args.Column.FieldName, item.GetDisplayedTotalCostValue(item.TotalCost));
						}
					}
				}
				catch (Exception ex) {
					LogManager.Log(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Builds the undo/log entry from the old and new displayed values, formatted with zero
		/// decimals in the item's currency. Target price entries use the item's own description and
		/// total. Other entries pass no description and take the old value from the linked cost
		/// item, which callers reach only when that item is non-null.
		/// </summary>
		private string GetTaskName(PBSItem pbsItem, double newDispValue, string logDescr)
		{
			string formatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Zero, FieldFormat.Amount, pbsItem.DisplayedCurrency, out var formatProvider);

			if (pbsItem.IsTargetPricePBSItem) {
				return BusinessObjectFactory.ConstructFormattedLogEntry(pbsItem.Factory.ToString(), logDescr, pbsItem.Description,
					pbsItem.GetDisplayedTotalCostValue(pbsItem.TotalCost), newDispValue, null, formatProvider, formatString);
			}

			return BusinessObjectFactory.ConstructFormattedLogEntry(pbsItem.Factory.ToString(), logDescr, null,
				pbsItem.LinkedCostItem.GetDisplayedTotalCostValue(pbsItem.LinkedCostItem.TotalCost), newDispValue, null, formatProvider, formatString);
		}

		/// <summary>
		/// Recomputes which editable columns are writable for the newly focused node. The setting
		/// applies to the whole column, so it is reset on every focus change. A null node returns
		/// before the columns are touched.
		/// </summary>
		private void HandleFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs args)
		{
			if (args.Node == null) {
				return;
			}

			UpdateCommandAvailability();

			bool isCostColumnReadonly = true;
			bool isRateColumnReadonly = true;

			PBSItem pbsItem = args.Node[PBSTreeColumns.PBSItemInstance] as PBSItem;
			if (pbsItem != null) {
				// Finance Cost is read-only when its TotalCost input is locked, when it has no
				// linked item, or when that item's source is not a plug.
				if (pbsItem is PBSItemFinance) {
					isCostColumnReadonly = InputController.Instance.IsInputLocked(pbsItem, "TotalCost")
						|| pbsItem.LinkedCostItem == null || !pbsItem.LinkedCostItem.CostSource.IsPlug;
				}
				else {
					switch ((PBSItemFactory.PredefinedID)pbsItem.PredefinedID) {
						// Target price allows only Cost, subject to its lock. The rate column
						// stays read-only.
						case PBSItemFactory.PredefinedID.TargetPrice:
							isCostColumnReadonly = InputController.Instance.IsInputLocked(pbsItem, "TotalCost");
							break;

						// Markup allows both columns, each subject to the lock on its own
						// property.
						case PBSItemFactory.PredefinedID.Markup:
							isCostColumnReadonly = InputController.Instance.IsInputLocked(pbsItem, "TotalCost");
							isRateColumnReadonly = InputController.Instance.IsInputLocked(pbsItem, "PercentOfTargetPrice");
							break;
					}
				}
			}

			// update readonly status of decimalEdit
			TreeListEx.SetColumnReadOnly(treeListEx1.Columns[PBSTreeColumns.Cost], isCostColumnReadonly);
			TreeListEx.SetColumnReadOnly(treeListEx1.Columns[PBSTreeColumns.PercentOfTarget], isRateColumnReadonly);
		}

		/// <summary>
		/// Opens the focused item's linked cost item. cellOnly is true, so double clicks outside
		/// any node open nothing.
		/// </summary>
		private void HandleDoubleClick(object sender, EventArgs args)
		{
			CostItem item = GetCostItemToOpen(true);
			if (item != null) {
				// Cash-flow items open the cash-flow dialog for their job instead of a record
				// dialog.
				if (item.PredefinedID == PredefinedIDCashFlow) {
					JobFactory.GetFactory().GetCashFlowController().ShowDialogFromRegister(item.JobAttachedTo);
					return;
				}

				// ShowRecordDialog takes a list, so the single item is wrapped in an ArrayList.
				var items = new ArrayList();
				items.Add(item);
				DialogManager.Instance.ShowRecordDialog(mJob, items, null, false, false);
			}
		}

		/// <summary>
		/// Creates the ribbon view combo once. Its items follow the ViewOption order, and the
		/// starting index comes from the saved preference.
		/// </summary>
		private void InitBillingViewModeControl()
		{
			if (mRibbonPropertyController == null) {
				string[] listItems = { UIContent.PBSDialog_ViewCost, UIContent.PBSDialog_ViewBilling, UIContent.PBSDialog_ViewBoth };
				int selectedIndex = (int)GetBillingViewOption();

				mRibbonPropertyController = new RibbonPropertyBindingController();
				mRibbonPropertyController.Init(this);
				mRibbonPropertyController.AddComboBox(RibbonID_ViewOptionsList, listItems, selectedIndex);
				mRibbonPropertyController.ComboBoxUpdated += HandleBilingViewModeUpdated;
			}
		}

		/// <summary>
		/// A SelectedIndex of -1, meaning no selection, is clamped to 0 and read as Cost. The
		/// choice is saved by name before the columns are rearranged.
		/// </summary>
		private void HandleBilingViewModeUpdated(object sender, EventArgs e)
		{
			var setting = (ViewOption)Math.Max(0, ((DevExpress.XtraEditors.ComboBoxEdit)sender).SelectedIndex);

			UserPreferences.SaveUserPreference(UserPrefViewBillling, setting.ToString());

			UpdateBillingViewEnabled(setting);
		}

		/// <summary>
		/// A missing or unparseable preference gives Cost.
		/// </summary>
		private ViewOption GetBillingViewOption()
		{
			ViewOption option;
			if (!Enum.TryParse(UserPreferences.GetUserPreference(UserPrefViewBillling), out option)) {
				return ViewOption.Cost;
			}

			return option;
		}

		/// <summary>
		/// Saves the tree layout whenever the form is hidden, before the base class raises
		/// VisibleChanged.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (!Visible) {
				treeListEx1.SaveLayout();
			}

			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// Places the columns right after Description and hides the rest with -1. In Cost mode the
		/// loop gives PercentOfSubject a slot and the next line then sets it to -1. In Both mode,
		/// with Description at 0, the cost columns take 1–4, PercentOfSubject 6, billing 7–10, and
		/// PercentOfSubjectBilling 11.
		/// </summary>
		private void UpdateBillingViewEnabled(ViewOption setting)
		{
			bool showSubjective = setting == ViewOption.Cost || setting == ViewOption.Both;
			bool showBilling = setting == ViewOption.Billing || setting == ViewOption.Both;

			// Set columns affected by viewOption setting
			int visibleIndex = treeListEx1.Columns[PBSTreeColumns.Description].VisibleIndex + 1;
			foreach (var colName in new[] { PBSTreeColumns.Assigned, PBSTreeColumns.Unassigned, PBSTreeColumns.Cost, PBSTreeColumns.PercentOfTarget, PBSTreeColumns.PercentOfSubject }) {
				treeListEx1.Columns[colName].VisibleIndex = showSubjective ? visibleIndex++ : -1;
			}

			treeListEx1.Columns[PBSTreeColumns.PercentOfSubject].VisibleIndex = showSubjective && showBilling ? visibleIndex++ : -1;

			foreach (var colName in new[] { PBSTreeColumns.AssignedBilling, PBSTreeColumns.UnassignedBilling, PBSTreeColumns.CostBilling, PBSTreeColumns.PercentOfTargetBilling }) {
				treeListEx1.Columns[colName].VisibleIndex = showBilling ? visibleIndex++ : -1;
			}

			treeListEx1.Columns[PBSTreeColumns.PercentOfSubjectBilling].VisibleIndex = showSubjective && showBilling ? visibleIndex++ : -1;
		}

		/// <summary>
		/// With cellOnly false, the focused item counts wherever the last click landed;
		/// IsActionEnabled uses this overload.
		/// </summary>
		private CostItem GetCostItemToOpen()
		{
			return GetCostItemToOpen(false);
		}

		private CostItem GetCostItemToOpen(bool cellOnly)
		{
			return GetCostItemToOpen(GetFocusedPBSItem(cellOnly));
		}

		/// <summary>
		/// Returns the linked cost item, or null when there is no item or no link. A linked item
		/// that cannot be shown in a record is also dropped, unless it is a cash-flow item.
		/// </summary>
		private CostItem GetCostItemToOpen(PBSItem pbsItem)
		{
			CostItem budgetCostItem = null;

			if (pbsItem != null) {
				budgetCostItem = pbsItem.LinkedCostItem;

				if (budgetCostItem != null) {
					if (budgetCostItem.PredefinedID != PredefinedIDCashFlow && !budgetCostItem.CanBeDisplayedInRecord) {
						budgetCostItem = null;
					}
				}
			}

			return budgetCostItem;
		}

		/// <summary>
		/// Returns the focused node's item. With cellOnly true, the last mouse-down point must hit
		/// a cell, a node or an empty area, or null is returned.
		/// </summary>
		private PBSItem GetFocusedPBSItem(bool cellOnly)
		{
			var pbsItem = treeListEx1.FocusedNode?[PBSTreeColumns.PBSItemInstance] as PBSItem;

			if (pbsItem != null && cellOnly) {
				// If the mouse has been right clicked at specific location ... make sure the click was on a valid
				// item's cell and not on an empty node (eg.  on the fron edge of the PBS string)
				var hit = treeListEx1.CalcHitInfo(mLastDownPoint);
				if (hit.HitInfoType != HitInfoType.Cell && hit.HitInfoType != HitInfoType.Node
					&& hit.HitInfoType != HitInfoType.Empty) {
					// Sadly clicks performed outside any existing cell (eg. at the bottom, above the horizontal scrollbar), will return the
					// the focused node as if it was clicked on.  Therefore, we only return pbsItem is there was a legitimate click...
					pbsItem = null;
				}
			}

			return pbsItem;
		}

		/// <summary>
		/// The base class decides first. EditOpenItem then also requires an openable cost item for
		/// the focused node.
		/// </summary>
		public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
		{
			bool valid = base.IsActionEnabled(action, e);
			if (valid) {
				if (action.Identifier == "EditOpenItem") {
					valid = GetCostItemToOpen() != null;
				}
			}

			return valid;
		}

		/// <summary>
		/// Makes the action manager query availability again, which calls IsActionEnabled.
		/// </summary>
		private void UpdateCommandAvailability()
		{
			ActionManager.UpdateActionAvailability();
		}

		/// <summary>
		/// Builds the bound table. Amounts and percentages are doubles, ImageIndex is an int and
		/// the PBSItem column holds the object itself.
		/// </summary>
		private void CreateDataTable()
		{
			mPBSItemsTable = new DataTable();
			DataColumn primaryKey = mPBSItemsTable.Columns.Add( PBSTreeColumns.UID, typeof(Guid));
			var keys = new[] { primaryKey };
			mPBSItemsTable.Columns.Add(PBSTreeColumns.ParentUID, typeof(Guid));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.Description, typeof(string));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.Assigned, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.Unassigned, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.Cost, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.PercentOfTarget, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.PercentOfSubject, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.AssignedBilling, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.UnassignedBilling, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.CostBilling, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.PercentOfTargetBilling, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.PercentOfSubjectBilling, typeof(double));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.ImageIndex, typeof(int));
			mPBSItemsTable.Columns.Add(PBSTreeColumns.PBSItemInstance, typeof(PBSItem));
			// The UID primary key is what lets LoadPBSItem and RefreshRow find rows with
			// Rows.Find.
			mPBSItemsTable.PrimaryKey = keys;
		}

		/// <summary>
		/// use mJob to LoadPBSItems; but only on the first call: after that must call SetupTree(true)
		/// </summary>
		private void LoadPBSItems()
		{
			// Only the first call finds no root key and creates the root row. Later calls reuse
			// the rows, updating them in place.
			bool dummyReady = mDummyParentUID != Guid.Empty;

			// Get a collection of the existing Rows (besides the Root row)
			var cleanCheckUps = new HashSet<DataRow>(
				mPBSItemsTable.Select(string.Format("{0} <> '{1}'", PBSTreeColumns.UID, mDummyParentUID)));

			// cleanCheckUps holds every row except the root; on the first call the table is still
			// empty. Each loaded item removes its row from the set, and the rows left belong to
			// items the factory no longer returns.
			treeListEx1.BeginUpdate();
			try {
				// Handle (or Create) the Root Row
				if (!dummyReady) {
					DataRow row = mPBSItemsTable.NewRow();
					// A fresh Guid that no item has, so the root row's key cannot collide with an
					// item row.
					mDummyParentUID = Guid.NewGuid(); // teh root DataRow; must not match any PBSItems
					row[PBSTreeColumns.UID] = mDummyParentUID;
					row[PBSTreeColumns.Description] = DefaultFormCaptions.PBSDialog;
					mPBSItemsTable.Rows.Add(row);
				}

				var pbsItemList = PBSItemFactory.GetFactory().GetBusinessObjects(mJob);
				// Sorting by HiddenSort means new rows are added in that order, and the tree shows
				// siblings in that order.
				pbsItemList.Sort(new BusinessObjectFieldComparer("HiddenSort"));

				foreach (PBSItem pbsItem in pbsItemList) {
					var row = LoadPBSItem(pbsItem);
					cleanCheckUps.Remove(row);
				}

				// Delete any rows that were not updated by above logic
				foreach (var row in cleanCheckUps) {
					// Rows for removed items are deleted inside the same update batch.
					row.Delete();
				}
			}
			finally {
				// EndUpdate sits in finally, so a failed load still leaves the tree able to
				// redraw.
				treeListEx1.EndUpdate();
			}
		}

		/// <summary>
		/// Finds the item's row by UID or creates one, fills it, and adds a new row only after it
		/// is filled. Returns the row so LoadPBSItems can strike it from the stale set.
		/// </summary>
		private DataRow LoadPBSItem(PBSItem item)
		{
			bool newRow = false;

			mPrimaryKey[0] = item.UID;
			DataRow row = mPBSItemsTable.Rows.Find(mPrimaryKey);
			if (row == null) {
				row = mPBSItemsTable.NewRow();
				newRow = true;
			}

			row[PBSTreeColumns.UID] = item.UID;
			UpdateValuesCommon(item, row);
			row[PBSTreeColumns.PBSItemInstance] = item;
			row[PBSTreeColumns.ImageIndex] = GetImageIndex(item);

			// Items with no parent are hung under the generated root row.
			row[PBSTreeColumns.ParentUID] = item.ParentUID == Guid.Empty ? mDummyParentUID : item.ParentUID;

			if (newRow) {
				mPBSItemsTable.Rows.Add(row);
			}

			return row;
		}

		/// <summary>
		/// Reloads the table and tree when items are added, removed, moved or resorted; otherwise
		/// it refreshes values in place. Calls made after disposal, or before the handle exists,
		/// are ignored.
		/// </summary>
		private void HandlePbsItemsChanged(BusinessObjectsChangedEventArgs args)
		{
			if (!IsAlive || !IsHandleCreated) {
				return;
			}

			// Off the GUI thread, the same stored handler is queued with the same arguments, and
			// the work runs on the second pass.
			if (!GuiThreadInvoker.InvokeRequired) {
				// Creates, deletes, or changes to ParentUID or HiddenSort alter the tree's shape,
				// so only a full LoadPBSItems plus SetupTree(true) covers them.
				bool addOrDelete = args.CreatedArgsList.Count > 0 || args.DeletedArgsList.Count > 0
					|| args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
						.Any(e => e.IsChanged("ParentUID", "HiddenSort"));

				if (addOrDelete) {
					LoadPBSItems();
					SetupTree(true);
				}
				else {
					var focusedRow = treeListEx1.FocusedNode;
					// A change to IsPlug on a finance item can flip whether its Cost cell is
					// editable, so this applies when the focused node is a finance item.
					bool isFinance = focusedRow != null && focusedRow[PBSTreeColumns.PBSItemInstance] is PBSItemFinance;
					bool updateFocused = false;

					bool updateRows = false;
					treeListEx1.BeginUpdate();

					foreach (BusinessObjectUpdatedEventArgs bizArgs in args.UpdatedArgsList) {
						if (!updateFocused && isFinance && bizArgs.UpdatedObject is PBSItemFinance) {
							if (bizArgs.Contains("IsPlug")) {
								updateFocused = true;
							}
						}

						// One matching property is enough: all rows and the direct/indirect labels
						// are refreshed, so the scan stops there.
						if (updateFocused
							|| bizArgs.Contains("TotalCost") || bizArgs.Contains("TotalCostBilling")
							|| bizArgs.Contains("CurrencyUID") || bizArgs.Contains("Description")) {
							updateRows = true;

							// No further checking required...
							break;
						}
					}

					if (updateRows) {
						RefreshRows();
						RefreshDirectIndirectCostLabels();
					}

					// Re-running the focus handler on the same node recomputes the Cost column's
					// read-only state after the plug flag changed.
					if (updateFocused) {
						// causes the cost cell in the grid to be updated as needed
						HandleFocusedNodeChanged(treeListEx1, new FocusedNodeChangedEventArgs(focusedRow, focusedRow));
					}

					treeListEx1.EndUpdate();
				}
			}
			else
				GuiThreadInvoker.BeginInvoke(mPbsItemsChangedHandler, args);
		}

		/// <summary>
		/// Re-registers amount controls with the current currency, redraws the panels and rewrites
		/// every row. It runs after currency or precision changes and does nothing once the form is
		/// no longer alive.
		/// </summary>
		private void RefreshDisplay()
		{
			if (IsAlive) {
				SetDecimalPrecisionControls(true);
				UpdateCurrentPanel();
				RefreshRows();
			}
		}

		private void RefreshRows()
		{
			// The root row holds no PBSItem, so the cast gives null and the row is skipped.
			foreach (DataRow row in mPBSItemsTable.Rows) {
				PBSItem item = row[PBSTreeColumns.PBSItemInstance] as PBSItem;
				if (item != null) {
					UpdateValuesCommon(item, row);
				}
			}
		}

		private void RefreshRow(PBSItem pbsItem)
		{
			// Rows.Find is called with the UID alone, which suits the single-column key.
			DataRow row = mPBSItemsTable.Rows.Find(pbsItem.UID);
			UpdateValuesCommon(pbsItem, row);
		}

		/// <summary>
		/// Copies an item's values into its row. Amounts go through GetDisplayedTotalCostValue into
		/// the displayed currency, and fractions are multiplied by 100 for the percent columns.
		/// </summary>
		private void UpdateValuesCommon(PBSItem pbsItem, DataRow row)
		{
			row[PBSTreeColumns.Description] = pbsItem.Description;
			row[PBSTreeColumns.Assigned] = pbsItem.GetDisplayedTotalCostValue(pbsItem.AssignedTotalCost);
			row[PBSTreeColumns.Unassigned] = pbsItem.GetDisplayedTotalCostValue(pbsItem.UnassignedTotalCost);
			row[PBSTreeColumns.Cost] = pbsItem.GetDisplayedTotalCostValue(pbsItem.TotalCost);
			row[PBSTreeColumns.PercentOfTarget] = pbsItem.PercentOfTargetPrice * 100;
			row[PBSTreeColumns.Cost] = pbsItem.GetDisplayedTotalCostValue(pbsItem.TotalCost);
			row[PBSTreeColumns.PercentOfTarget] = pbsItem.PercentOfTargetPrice * 100;

			row[PBSTreeColumns.AssignedBilling] = pbsItem.GetDisplayedTotalCostValue(pbsItem.AssignedTotalCostBilling);
			row[PBSTreeColumns.UnassignedBilling] = pbsItem.GetDisplayedTotalCostValue(pbsItem.UnassignedTotalCostBilling);
			row[PBSTreeColumns.CostBilling] = pbsItem.GetDisplayedTotalCostValue(pbsItem.TotalCostBilling);
			row[PBSTreeColumns.PercentOfTargetBilling] = pbsItem.PercentOfTargetPriceBilling * 100;

			// Keeps the parent link current, using the same root mapping as LoadPBSItem.
			row[PBSTreeColumns.ParentUID] = pbsItem.ParentUID == Guid.Empty ? mDummyParentUID : pbsItem.ParentUID;

			// Percent-of-subject values are written only for markup-linked items. Other rows keep
			// what they had, which is DBNull for a new row.
			if (pbsItem.LinkedCostItem is MarkupCostItem) {
				row[PBSTreeColumns.PercentOfSubject] = pbsItem.PercentOfSubjectCost * 100.0;
				row[PBSTreeColumns.PercentOfSubjectBilling] = pbsItem.PercentOfSubjectCostBilling * 100;
			}
		}

		/// <summary>
		/// Adds a bound column with a null editor meaning the read-only one. Amount columns get
		/// zero decimals and percent columns four. Columns cannot be moved or sorted, and every
		/// column starts read-only until HandleFocusedNodeChanged opens the editable ones.
		/// </summary>
		private TreeListColumn AddColumn(string fieldName, string caption, RepositoryItem editor, FieldFormat fType)
		{
			TreeListColumn tlc = treeListEx1.Columns.AddField(fieldName);
			tlc.Caption = caption;
			tlc.ColumnEdit = editor != null ? editor : repositoryItemReadOnly;
			// The count already includes the new column, so each column goes after those added
			// before it.
			tlc.VisibleIndex = treeListEx1.Columns.Count;
			tlc.OptionsColumn.AllowMove = false;
			tlc.OptionsColumn.AllowSort = false;

			DecimalPrecision? precision = null;
			if (fType == FieldFormat.Percent) {
				precision = DecimalPrecision.Four;
			}
			else if (fType == FieldFormat.Amount) {
				precision = DecimalPrecision.Zero;
			}

			if (precision != null) {
				mDpController.AddTreeListColumn(tlc, (DecimalPrecision)precision, fType);
			}

			TreeListEx.SetColumnReadOnly(tlc, true);
			return tlc;
		}

		/// <summary>
		/// Records the click point for later hit tests. A right click first moves focus to the node
		/// under the pointer. Then the context menu is attached only when that focus has something
		/// to open.
		/// </summary>
		private void treeListEx1_MouseDown(object sender, MouseEventArgs e)
		{
			mLastDownPoint.X = e.X;
			mLastDownPoint.Y = e.Y;

			// When the treeList menu is requested, it takes me to the cell where
			// the user right clicked.  But focus is set to what is currently selected.
			if (e.Button == MouseButtons.Right) {
				TreeListHitInfo hit = treeListEx1.CalcHitInfo(new Point(e.X, e.Y));
				if (hit.Node != null) {
					treeListEx1.SetFocusedNode(hit.Node);
				}
			}

			treeListEx1.ContextMenu = GetCostItemToOpen(true) != null ? mContextMenu : null;
		}

		/// <summary>
		/// Detaches the global and factory subscriptions Init made, but only while the form is
		/// Enabled, and then always runs the base disposal.
		/// </summary>
		public override void HDDispose()
		{
			if (Enabled) {
				AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
				AppConfiguration.Instance.DecimalPrecisionUpdated -= HandleDecimalPrecisionUpdated;
				CurrencyFactory.GetFactory().JobDefaultCurrencyChanged -= HandleJobDefaultCurrencyChanged;
				repositoryItemReadOnly.DoubleClick -= HandleDoubleClick;

				if (mPbsItemsChangedHandler != null) {
					PBSItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mPbsItemsChangedHandler);
				}

				if (mCurrenciesUpdatedHandler != null) {
					CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mCurrenciesUpdatedHandler);
				}

				InputController.Instance.InputControlInfoRequested -= mInputControlEventHandler;
				InputController.Instance.InputStatusChanged -= mInputStatusChangedEventHandler;
			}

			base.HDDispose();
		}

		/// <summary>
		/// Answers the input controller for the tree only. The answer is no unless the focused cell
		/// is an editable Cost or percent-of-target cell. In that case it also names the business
		/// property, TotalCost or PercentOfTargetPrice, and the item involved.
		/// </summary>
		private void HandleInputControlInfoRequested(InputControlEventArgs e)
		{
			if (e.Control == treeListEx1) {
				e.Enabled = false;

				if (treeListEx1.FocusedColumn != null) {
					var columnName = treeListEx1.FocusedColumn.FieldName;
					if (columnName == PBSTreeColumns.Cost || columnName == PBSTreeColumns.PercentOfTarget) {
						if (treeListEx1.FocusedNode != null) {
							if (treeListEx1.FocusedNode[PBSTreeColumns.PBSItemInstance] is PBSItem pbsItem) {
								e.Enabled = IsFieldEditable(pbsItem, columnName);
								if (e.Enabled) {
									e.ColumnName = columnName == PBSTreeColumns.Cost ? "TotalCost" : "PercentOfTargetPrice";
									e.BusinessObjects = new ArrayList(new[] { pbsItem });
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Finance items allow only Cost, and only with a plug linked item. Target price allows
		/// only Cost. Markup allows either column. Any other item is not editable.
		/// </summary>
		private bool IsFieldEditable(PBSItem pbsItem, string columnName)
		{
			bool editable = false;

			var financeItem = pbsItem as PBSItemFinance;
			if (financeItem != null) {
				editable = columnName == PBSTreeColumns.Cost && pbsItem.LinkedCostItem != null && pbsItem.LinkedCostItem.CostSource.IsPlug;
			}
			else {
				switch ((PBSItemFactory.PredefinedID)pbsItem.PredefinedID) {
					case PBSItemFactory.PredefinedID.TargetPrice:
						editable = columnName == PBSTreeColumns.Cost;
						break;

					case PBSItemFactory.PredefinedID.Markup:
						editable = true;
						break;
				}
			}

			return editable;
		}

		/// <summary>
		/// Raises the focused-node event again when locks on the tree change, so
		/// HandleFocusedNodeChanged recomputes column read-only state. It is skipped after disposal
		/// and queued onto the GUI thread when needed.
		/// </summary>
		private void HandleInputStatusChanged(InputStatusEventArgs e)
		{
			if (!IsHDDisposed && e.Control == treeListEx1) {
				if (!GuiThreadInvoker.InvokeRequired) {
					treeListEx1.RaiseFocusedNodeChanged();
				}
				else {
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(treeListEx1.RaiseFocusedNodeChanged));
				}
			}
		}

		/// <summary>
		/// Takes a new PBSInfo snapshot of the job and writes every summary label and both list
		/// views from it. Amount labels are formatted through their registered precision, and
		/// percent and count labels use plain ToString.
		/// </summary>
		private void UpdateCurrentPanel()
		{
			PBSInfo pbsInfoObj = new PBSInfo(mJob);

			// These three amounts are re-registered with the subcontractor and vendor currencies
			// before SetCurrencyText reads their format info below.
			mDpController.AddControl(lblTotalSubAmount, DecimalPrecision.Zero, FieldFormat.Amount, pbsInfoObj.SubcontractorCurrency);
			mDpController.AddControl(lblSubBond, DecimalPrecision.Zero, FieldFormat.Amount, pbsInfoObj.SubcontractorCurrency);
			mDpController.AddControl(lblTotalVendorAmount, DecimalPrecision.Zero, FieldFormat.Amount, pbsInfoObj.VendorCurrency);

			lblAllCosts.Text = pbsInfoObj.MarkupAllCosts.ToString();
			lblAllLabor.Text = pbsInfoObj.MarkupAllLabor.ToString();
			lblAllLaborDirect.Text = pbsInfoObj.MarkupAllLaborDirect.ToString();
			lblAllLaborIndirect.Text = pbsInfoObj.MarkupAllLaborIndirect.ToString();
			lblAllEquipment.Text = pbsInfoObj.MarkupAllEquipment.ToString();
			lblAllEquipmentOperating.Text = pbsInfoObj.MarkupAllEquipmentOperating.ToString();
			lblAllEquipmentOwnership.Text = pbsInfoObj.MarkupAllEquipmentOwnership.ToString();
			lblAllMaterial.Text = pbsInfoObj.MarkupAllMaterial.ToString();
			lblAllSupplies.Text = pbsInfoObj.MarkupAllSupplies.ToString();
			lblAllSubcontract.Text = pbsInfoObj.MarkupAllSubcontract.ToString();
			SetCurrencyText(lblManhour, pbsInfoObj.MarkupPerManHour);
			SetCurrencyText(lblEquipmentHour, pbsInfoObj.MarkupPerEquipmentHour);
			SetCurrencyText(TargetPrice, pbsInfoObj.TargetPrice);
			SetCurrencyText(CurrentPrice, pbsInfoObj.CurrentPrice);
			SetCurrencyText(Difference, pbsInfoObj.Difference);
			SetCurrencyText(lblGoalDbeAmount, pbsInfoObj.GoalDBEAmount);
			SetCurrencyText(lblGoalWbeAmount, pbsInfoObj.GoalWBEAmount);
			SetCurrencyText(lblGoalMbeAmount, pbsInfoObj.GoalMBEAmount);
			SetCurrencyText(lblGoalObe1Amount, pbsInfoObj.GoalOBE1Amount);
			SetCurrencyText(lblGoalObe2Amount, pbsInfoObj.GoalOBE2Amount);
			SetCurrencyText(lblGoalObe3Amount, pbsInfoObj.GoalOBE3Amount);
			SetCurrencyText(lblGoalObe4Amount, pbsInfoObj.GoalOBE4Amount);
			SetCurrencyText(lblGoalObe5Amount, pbsInfoObj.GoalOBE5Amount);
			SetCurrencyText(lblGoalObe6Amount, pbsInfoObj.GoalOBE6Amount);
			SetCurrencyText(lblGoalObe7Amount, pbsInfoObj.GoalOBE7Amount);
			SetCurrencyText(lblGoalTotalAmount, pbsInfoObj.GoalTotalAmount);
			lblGoalDbePercent.Text = pbsInfoObj.GoalDBEPercent.ToString();
			lblGoalWbePercent.Text = pbsInfoObj.GoalWBEPercent.ToString();
			lblGoalMbePercent.Text = pbsInfoObj.GoalMBEPercent.ToString();
			lblGoalObe1Percent.Text = pbsInfoObj.GoalOBE1Percent.ToString();
			lblGoalObe2Percent.Text = pbsInfoObj.GoalOBE2Percent.ToString();
			lblGoalObe3Percent.Text = pbsInfoObj.GoalOBE3Percent.ToString();
			lblGoalObe4Percent.Text = pbsInfoObj.GoalOBE4Percent.ToString();
			lblGoalObe5Percent.Text = pbsInfoObj.GoalOBE5Percent.ToString();
			lblGoalObe6Percent.Text = pbsInfoObj.GoalOBE6Percent.ToString();
			lblGoalObe7Percent.Text = pbsInfoObj.GoalOBE7Percent.ToString();
			lblGoalTotalPercent.Text = pbsInfoObj.GoalTotalPercent.ToString();
			SetCurrencyText(lblCurrentDbeAmount, pbsInfoObj.CurrentDBEAmount);
			SetCurrencyText(lblCurrentWbeAmount, pbsInfoObj.CurrentWBEAmount);
			SetCurrencyText(lblCurrentMbeAmount, pbsInfoObj.CurrentMBEAmount);
			SetCurrencyText(lblCurrentObe1Amount, pbsInfoObj.CurrentOBE1Amount);
			SetCurrencyText(lblCurrentObe2Amount, pbsInfoObj.CurrentOBE2Amount);
			SetCurrencyText(lblCurrentObe3Amount, pbsInfoObj.CurrentOBE3Amount);
			SetCurrencyText(lblCurrentObe4Amount, pbsInfoObj.CurrentOBE4Amount);
			SetCurrencyText(lblCurrentObe5Amount, pbsInfoObj.CurrentOBE5Amount);
			SetCurrencyText(lblCurrentObe6Amount, pbsInfoObj.CurrentOBE6Amount);
			SetCurrencyText(lblCurrentObe7Amount, pbsInfoObj.CurrentOBE7Amount);
			SetCurrencyText(lblCurrentTotalAmount, pbsInfoObj.CurrentTotalAmount);
			lblCurrentDbePercent.Text = pbsInfoObj.CurrentDBEPercent.ToString();
			lblCurrentWbePercent.Text = pbsInfoObj.CurrentWBEPercent.ToString();
			lblCurrentMbePercent.Text = pbsInfoObj.CurrentMBEPercent.ToString();
			lblCurrentObe1Percent.Text = pbsInfoObj.CurrentOBE1Percent.ToString();
			lblCurrentObe2Percent.Text = pbsInfoObj.CurrentOBE2Percent.ToString();
			lblCurrentObe3Percent.Text = pbsInfoObj.CurrentOBE3Percent.ToString();
			lblCurrentObe4Percent.Text = pbsInfoObj.CurrentOBE4Percent.ToString();
			lblCurrentObe5Percent.Text = pbsInfoObj.CurrentOBE5Percent.ToString();
			lblCurrentObe6Percent.Text = pbsInfoObj.CurrentOBE6Percent.ToString();
			lblCurrentObe7Percent.Text = pbsInfoObj.CurrentOBE7Percent.ToString();
			lblCurrentTotalPercent.Text = pbsInfoObj.CurrentTotalPercent.ToString();
			SetCurrencyText(lblVarianceTotalAmount, pbsInfoObj.VarianceTotalAmount);
			SetCurrencyText(lblVarianceDbeAmount, pbsInfoObj.VarianceDBEAmount);
			SetCurrencyText(lblVarianceWbeAmount, pbsInfoObj.VarianceWBEAmount);
			SetCurrencyText(lblVarianceMbeAmount, pbsInfoObj.VarianceMBEAmount);
			SetCurrencyText(lblVarianceObe1Amount, pbsInfoObj.VarianceOBE1Amount);
			SetCurrencyText(lblVarianceObe2Amount, pbsInfoObj.VarianceOBE2Amount);
			SetCurrencyText(lblVarianceObe3Amount, pbsInfoObj.VarianceOBE3Amount);
			SetCurrencyText(lblVarianceObe4Amount, pbsInfoObj.VarianceOBE4Amount);
			SetCurrencyText(lblVarianceObe5Amount, pbsInfoObj.VarianceOBE5Amount);
			SetCurrencyText(lblVarianceObe6Amount, pbsInfoObj.VarianceOBE6Amount);
			SetCurrencyText(lblVarianceObe7Amount, pbsInfoObj.VarianceOBE7Amount);
			lblVarianceDbePercent.Text = pbsInfoObj.VarianceDBEPercent.ToString();
			lblVarianceWbePercent.Text = pbsInfoObj.VarianceWBEPercent.ToString();
			lblVarianceMbePercent.Text = pbsInfoObj.VarianceMBEPercent.ToString();
			lblVarianceObe1Percent.Text = pbsInfoObj.VarianceOBE1Percent.ToString();
			lblVarianceObe2Percent.Text = pbsInfoObj.VarianceOBE2Percent.ToString();
			lblVarianceObe3Percent.Text = pbsInfoObj.VarianceOBE3Percent.ToString();
			lblVarianceObe4Percent.Text = pbsInfoObj.VarianceOBE4Percent.ToString();
			lblVarianceObe5Percent.Text = pbsInfoObj.VarianceOBE5Percent.ToString();
			lblVarianceObe6Percent.Text = pbsInfoObj.VarianceOBE6Percent.ToString();
			lblVarianceObe7Percent.Text = pbsInfoObj.VarianceOBE7Percent.ToString();
			lblVarianceTotalPercent.Text = pbsInfoObj.VarianceTotalPercent.ToString();

			// Caption refresh for the direct and indirect cost labels, done before the totals are
			// written.
			RefreshDirectIndirectCostLabels();

			SetCurrencyText(lblTotalTotalAmount, pbsInfoObj.TotalTotalAmount);
			SetCurrencyText(lblTotalTotalDirectCostAmount, pbsInfoObj.TotalTotalDirectCostAmount);
			SetCurrencyText(lblTotalTotalIndirectCostAmount, pbsInfoObj.TotalTotalIndirectCostAmount);
			SetCurrencyText(lblDetailTotalAmount, pbsInfoObj.DetailTotalAmount);
			SetCurrencyText(lblDetailTotalDirectCostAmount, pbsInfoObj.DetailTotalDirectCostAmount);
			SetCurrencyText(lblDetailTotalIndirectCostAmount, pbsInfoObj.DetailTotalIndirectCostAmount);
			lblDetailPercentOfTotalCosts.Text = pbsInfoObj.DetailPercentOfTotalCosts.ToString();
			lblDetailPercentOfDirectCosts.Text = pbsInfoObj.DetailPercentOfDirectCosts.ToString();
			lblDetailPercentOfIndirectCosts.Text = pbsInfoObj.DetailPercentOfIndirectCosts.ToString();
			SetCurrencyText(lblPlugTotalAmount, pbsInfoObj.PlugTotalAmount);
			SetCurrencyText(lblPlugTotalDirectCostAmount, pbsInfoObj.PlugTotalDirectCostAmount);
			SetCurrencyText(lblPlugTotalIndirectCostAmount, pbsInfoObj.PlugTotalIndirectCostAmount);
			lblPlugPercentOfTotalCosts.Text = pbsInfoObj.PlugPercentOfTotalCosts.ToString();
			lblPlugPercentOfDirectCosts.Text = pbsInfoObj.PlugPercentOfDirectCosts.ToString();
			lblPlugPercentOfIndirectCosts.Text = pbsInfoObj.PlugPercentOfIndirectCosts.ToString();
			SetCurrencyText(lblQuoteTotalAmount, pbsInfoObj.QuoteTotalAmount);
			SetCurrencyText(lblQuoteTotalDirectCostAmount, pbsInfoObj.QuoteTotalDirectCostAmount);
			SetCurrencyText(lblQuoteTotalIndirectCostAmount, pbsInfoObj.QuoteTotalIndirectCostAmount);
			lblQuotePercentOfTotalCosts.Text = pbsInfoObj.QuotePercentOfTotalCosts.ToString();
			lblQuotePercentOfDirectCosts.Text = pbsInfoObj.QuotePercentOfDirectCosts.ToString();
			lblQuotePercentOfIndirectCosts.Text = pbsInfoObj.QuotePercentOfIndirectCosts.ToString();
			TotalDays.Text = pbsInfoObj.TotalDays.ToString();
			TotalEquipmentHours.Text = pbsInfoObj.TotalEquipmentHours.ToString();
			TotalManHours.Text = pbsInfoObj.TotalManHours.ToString();
			TotalShiftHours.Text = pbsInfoObj.TotalShiftHours.ToString();
			TotalScheduleDays.Text = pbsInfoObj.TotalScheduleDays.ToString();
			lblNumberSubs.Text = pbsInfoObj.NumberOfSubcontractors.ToString();
			lblPercentSub.Text = pbsInfoObj.SubcontractorPercent.ToString();
			lblNumberOfVendors.Text = pbsInfoObj.NumberOfVendors.ToString();
			lblPercentVendorOfTarget.Text = pbsInfoObj.VendorPercent.ToString();
			SetCurrencyText(lblTotalSubAmount, pbsInfoObj.SubcontractorTotalAmount);
			SetCurrencyText(lblSubBond, pbsInfoObj.SubcontractorBond);
			SetCurrencyText(lblTotalVendorAmount, pbsInfoObj.VendorTotalAmount);

			// Both lists are cleared and refilled from the snapshot, so old entries never linger.
			PopulateListView(listViewSubcontract, pbsInfoObj.Subcontractors);
			PopulateListView(listViewVendor, pbsInfoObj.Vendors);
		}

		/// <summary>
		/// Uses each predefined item's description, or the default caption when the description is
		/// null.
		/// </summary>
		private void RefreshDirectIndirectCostLabels()
		{
			lblDirectCost.Text = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.DirectCost).Description ?? UIContent.PBSCaption_Direct_Cost;
			lblIndirectCost.Text = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.IndirectCost).Description ?? UIContent.PBSCaption_Indirect_Cost;
		}

		/// <summary>
		/// Formats with whatever precision and currency the control was last registered with in the
		/// decimal precision controller.
		/// </summary>
		private void SetCurrencyText(Control control, double value)
		{
			var fInfo = DecimalPrecisionController.GetFormatInfo(control);
			control.Text = fInfo.Format(value);
		}

		/// <summary>
		/// Builds one row per company. The sub-item order must match the list view's column order,
		/// since the columns are filled by position.
		/// </summary>
		private void PopulateListView(ListView listView, IList<PBSInfo.VendorInfo> infoList)
		{
			// Percent shares use three decimals; amounts use zero decimals in each entry's
			// currency.
			string formatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Three, FieldFormat.Percent);

			listView.Items.Clear();
			foreach (PBSInfo.VendorInfo info in infoList) {
				ListViewItem item = new ListViewItem(info.CompanyName);

				item.SubItems.Add(info.Contact);
				item.SubItems.Add(info.Phone);
				item.SubItems.Add(DecimalPrecisionController.FormatValue(DecimalPrecision.Zero, FieldFormat.Amount, info.DisplayCurrency, info.Amount));
				item.SubItems.Add(info.DisplayCurrency.Name);
				item.SubItems.Add(info.Percent.ToString(formatString));
				item.SubItems.Add(info.StreetAddress);
				item.SubItems.Add(info.City);
				item.SubItems.Add(info.State);
				item.SubItems.Add(info.Zip);
				item.SubItems.Add(info.Country);
				item.SubItems.Add(info.Licensor);
				item.SubItems.Add(info.LicenseNumber);
				item.SubItems.Add(info.BondCompany);
				item.SubItems.Add(info.InsuranceCompany);
				item.SubItems.Add(info.DBE);
				item.SubItems.Add(info.MBE);
				item.SubItems.Add(info.WBE);
				item.SubItems.Add(info.OBE1);
				item.SubItems.Add(info.OBE2);
				item.SubItems.Add(info.OBE3);
				item.SubItems.Add(info.OBE4);
				item.SubItems.Add(info.OBE5);
				item.SubItems.Add(info.OBE6);
				item.SubItems.Add(info.OBE7);

				listView.Items.Add(item);
			}
		}

		/// <summary>
		/// Recomputes only the summary panels; the tree rows are left as they are.
		/// </summary>
		private void RefreshButton_Click(object sender, EventArgs e)
		{
			UpdateCurrentPanel();
		}

		/// <summary>
		/// Picks a row icon, testing the cost-item subclasses first. Any other item is looked up by
		/// its PredefinedID.
		/// </summary>
		public static int GetImageIndex(PBSItem item)
		{
			ImageIndex imageIndex;

			if (item is PBSItemDependentCostItem) {
				imageIndex = ImageIndex.CostItemPredefined;
			}
			else if (item is PBSItemIndependentCostItem) {
				imageIndex = ImageIndex.CostItemLeaf;
			}
			else if (item is PBSItemCostItemList) {
				imageIndex = ImageIndex.CostItemSuperior;
			}
			else {
				// Built on first use. Markup and Profit share the Profit icon.
				if (mImageIndexMap == null) {
					mImageIndexMap = new Dictionary<PBSItemFactory.PredefinedID, ImageIndex> {
						[PBSItemFactory.PredefinedID.TargetPrice] = ImageIndex.TargetPrice,
						[PBSItemFactory.PredefinedID.Profit] = ImageIndex.Profit,
						[PBSItemFactory.PredefinedID.Markup] = ImageIndex.Profit,
						[PBSItemFactory.PredefinedID.IndirectCostMarkup] = ImageIndex.IndirectCostMarkup,
						[PBSItemFactory.PredefinedID.DirectCostMarkup] = ImageIndex.DirectCostMarkup,
						[PBSItemFactory.PredefinedID.Cost] = ImageIndex.TotalCost,
						[PBSItemFactory.PredefinedID.IndirectCost] = ImageIndex.IndirectCost,
						[PBSItemFactory.PredefinedID.BusinessOverhead] = ImageIndex.BusinessOverhead,
						[PBSItemFactory.PredefinedID.JobOverhead] = ImageIndex.JobOverhead,
						[PBSItemFactory.PredefinedID.DirectCost] = ImageIndex.DirectCost
					};
				}

				// The dictionary indexer throws KeyNotFoundException for a PredefinedID that is
				// not in the map.
				imageIndex = mImageIndexMap[(PBSItemFactory.PredefinedID)item.PredefinedID];
			}

			return (int)imageIndex;
		}
	}
}
