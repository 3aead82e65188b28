/*
 * Holds the event handlers, toolbar actions and helpers of the cost item dialog. Cost-update and
 * input-status notifications that arrive off the GUI thread are re-posted through GuiThreadInvoker
 * before they touch controls. Display-currency and unit-of-measure changes both go through
 * HandleViewModeChanged, which refreshes the plug tree, the cost summary tree, production and the
 * tab titles. The shift/rate calculator action shows a calculator record and copies its values
 * onto the cost item through a work request, then pushes the result onto the dialog's undo
 * controller. TreeColumnNames holds the tree field names and the rules for which fields are
 * editable.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.BenchmarkServices;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.GUI
{
    public partial class CostItemDialog : CostItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord 
	{
        #region Field(s)

        /// <summary>
        /// Composite format with two placeholders, so arguments "A" and "B" give "A : B".
        /// </summary>
        private static readonly string TabFormatString = "{0} : {1}";
        /// <summary>
        /// Localized tree column captions, read from UIContent once when the class is initialized
        /// and shared by every dialog instance.
        /// </summary>
        private static readonly string TreeListColumnCaptionCostCategory = UIContent.CostItemDialogTreeColumnCostCategory;
        private static readonly string TreeListColumnCaptionTotalCost = UIContent.CostItemDialogTreeColumnTotalCost;
        private static readonly string TreeListColumnCaptionUnitCost = UIContent.CostItemDialogTreeColumnUnitCost;
        private static readonly string TreeListColumnCaptionUnadjustedCostTotal = UIContent.CostItemDialogTreeColumnUnadjustedCostTotal;
        private static readonly string TreeListColumnCaptionAdjustmentRate = UIContent.CostItemDialogTreeColumnAdjustmentRate;
        private static readonly string TreeListColumnCaptionAdjustmentAmount = UIContent.CostItemDialogTreeColumnAdjustmentAmount;
        private static readonly string TreeListColumnCaptionTotalCostBilling = UIContent.CostItemDialogTreeColumnTotalCostBilling;
        private static readonly string TreeListColumnCaptionUnitCostBilling = UIContent.CostItemDialogTreeColumnUnitCostBilling;
        private static readonly string TreeListColumnCaptionUnadjustedTotalBilling = UIContent.CostItemDialogTreeColumnUnadjustedTotalCostBilling;
        private static readonly string TreeListColumnCaptionAdjustmentRateBilling = UIContent.CostItemDialogTreeColumnAdjustmentRateBilling;
        private static readonly string TreeListColumnCaptionAdjustmentAmountBilling = UIContent.CostItemDialogTreeColumnAdjustmentAmountBilling;
        private static readonly string TreeListColumnCaptionBillingMarkup = UIContent.CostItemDialogTreeColumnBillingMarkup;
        private static readonly string TreeListColumnCaptionBillingMarkupPercent = UIContent.CostItemDialogTreeColumnBillingMarkupPercent;

        /// <summary>
        /// Starts true for a new dialog; nothing in this part of the class resets it.
        /// </summary>
        private bool mIsFirstTime = true;

        /// <summary>
        /// Cost item lists behind the parent and top-level CBS code boxes;
        /// txtCbsCode_CustomImageRequest picks its icon from these.
        /// </summary>
        private ArrayList mSuperiorCostItems = new ArrayList();
        private ArrayList mTopLevelCostItems = new ArrayList();

        /// <summary>
        /// Tab positions start at -1 and hold that value until a tab index is assigned.
        /// </summary>
        private int mCostSummaryTabIndex = -1;
        private int mDetailTabIndex      = -1;
        private int mPlugTabIndex        = -1;
        private int mQuoteTabIndex       = -1;
        private int mAllocationTabIndex  = -1;

        /// <summary>
        /// Keys under which the layouts of the cost summary and plug trees are stored.
        /// </summary>
        private string mTreeLayoutKeyCostSummary = "CostItemDialog.tlCostSummary";
        private string mTreeLayoutKeyPlug        = "CostItemDialog.tlPlug";

        /// <summary>
        /// Scratch buffer reused by every GetProtectionColumnName call; it is cleared at the start
        /// of each call and the result is copied out with ToString.
        /// </summary>
        private StringBuilder mColumnBuilder = new StringBuilder();

        #endregion

        #region Constructor(s)

        public CostItemDialog()
        {
        }

        #endregion

        #region Property(s)

        /// <summary>
        /// Fetches the first detail view of the employment grid on first access and caches it in
        /// mDetailView. A null result is not cached, so the next access asks the grid again.
        /// </summary>
        private GridViewEx DetailView
        {
            get
            {
                if(mDetailView == null)
                    mDetailView = gridEmployment.GetDetailView(0);

                return mDetailView;
            }
        }

        #endregion

        #region Event methods

		/// <summary>
		/// Runs when an employment reports new costs. It does nothing once the dialog is no longer
		/// alive or when several cost items are selected. Off the GUI thread it re-posts itself
		/// through mCostsUpdatedHandler, the delegate cached by CostsUpdatedHandler, and returns.
		/// The breakdown tree and tab colors are refreshed only if the sender is one of the
		/// currently selected employments, which avoids redraws for unrelated employments.
		/// </summary>
		private void HandleCostsUpdated(object sender, System.EventArgs e)
		{
            if(!IsAlive || mIsMultiselect)
                return;

            if(GuiThreadInvoker.InvokeRequired)
            {
                GuiThreadInvoker.BeginInvoke(mCostsUpdatedHandler, sender, e);
                return;
            }

            // The true argument is passed through to GetSelectedResourceEmployments unchanged. The
            // same list is used both for the membership test and as the new contents of the
            // breakdown controller.
            ArrayList updatedListOfResources = this.GetSelectedResourceEmployments(true);

            if(updatedListOfResources.Contains(sender))
            {
                mResourceBreakdownController.SetCostItems(updatedListOfResources);
                RefreshEmploymentTabColors();
            }
		}

        /// <summary>
        /// Tells the input controller which protected column the focused tree cell maps to.
        /// Requests for controls other than the two trees are left untouched.
        /// </summary>
        private void HandleInputControlInfoRequested(InputControlEventArgs e)
        {
            if(e.Control == tlPlug ||
                e.Control == tlCostSummary)
            {
                TreeListEx treeList = (TreeListEx)e.Control;

                // The cell is disabled while the tree is loading, rebinding or updating, or when
                // no node or column has focus. The focused node may not be stable in those states.
                if(treeList.IsLoading == false &&
                    treeList.IsUpdateDataSourceInProgress == false &&
                    treeList.IsUpdateInProgress == false)
                {
                    if(treeList.FocusedNode != null &&
                        treeList.FocusedColumn != null)
                    {
                        // Every tree row carries its category UID in this column, and the column
                        // name is built from it.
                        int costCategoryUID = (int)treeList.FocusedNode[TreeColumnNames.CostCategoryUID];

                        e.ColumnName = GetProtectionColumnName(treeList,
                            costCategoryUID,
                            treeList.FocusedColumn.FieldName);

                        // Business objects are supplied only when the cell maps to a protected
                        // column. Any other cell is disabled for input.
                        if(e.ColumnName != null)
                            e.BusinessObjects = mDialogController.GetBusinessObjects();
                        else
                            e.Enabled = false;
                    }
                    else
                        e.Enabled = false;
                }
                else
                    e.Enabled = false;
            }
        }

        /// <summary>
        /// Builds the protection column name for one tree cell. The name is a prefix, then the tree
        /// field name, then "@" and the category UID. For example, the plug tree with "Unit Cost"
        /// and UID 42 gives "PlugUnit Cost@42". The cost summary tree with "Adjustment Rate" and
        /// UID 7 gives "AdjustmentAdjustment Rate@7". The method returns null when the UID is zero
        /// or negative, when the tree is neither tlPlug nor tlCostSummary, or when the field is not
        /// editable in that tree.
        /// </summary>
        private string GetProtectionColumnName(TreeList treeList, int costCategoryUID, string treeFieldName)
        {
            mColumnBuilder.Remove(0, mColumnBuilder.Length);

            if(costCategoryUID > 0)
            {
                if(treeList == tlPlug)
                {
                    if(TreeColumnNames.IsEditablePlugField(treeFieldName))
                    {
                        mColumnBuilder.Remove(0, mColumnBuilder.Length);
                        mColumnBuilder.Append("Plug");
                    }
                }
                else if(treeList == tlCostSummary)
                {
                    if(TreeColumnNames.IsEditableCostSummaryField(treeFieldName))
                    {
                        mColumnBuilder.Remove(0, mColumnBuilder.Length);
                        mColumnBuilder.Append("Adjustment");
                    }
                }

                // A non-empty buffer here means one of the two prefixes was appended, so the field
                // is editable in this tree.
                if(mColumnBuilder.Length > 0)
                {
                    mColumnBuilder.Append(treeFieldName);
                    mColumnBuilder.Append("@");
                    mColumnBuilder.Append(costCategoryUID);

                    return mColumnBuilder.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Reacts when protection status changes for either tree. The status is matched by control
        /// name rather than by control reference. The read-only columns are recomputed only if the
        /// change involves one of this dialog's cost items. Off the GUI thread the recompute is
        /// posted with BeginInvoke instead of being run directly.
        /// </summary>
        private void HandleInputStatusChanged(InputStatusEventArgs e)
        {
            if(IsAlive == true)
            {
                if(e.ControlName == "tlPlug" ||
                    e.ControlName == "tlCostSummary")
                {
                    if(e.ContainsAnyOf(CostItems) == true)
                    {
                        if(GuiThreadInvoker.InvokeRequired == true)
                            GuiThreadInvoker.BeginInvoke((MethodInvoker)this.UpdateReadOnlyTreeListColumns);
                        else
                            UpdateReadOnlyTreeListColumns();
                    }
                }
			}
		}

        //---------------------------------------------------------------------------------------

        private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            // Currency changes for other jobs are ignored. When mJob is null its code compares as
            // null, so the handler continues only if the event's job code is also null.
            if(e.JobCode != mJob?.Code)
                return;

            HandleViewModeChanged();

            // Tree controller must manually update because cost updates are deferred when
            // displays are dependent on the live update mode for employments.
            mResourceBreakdownController.DisplayCosts();
        }

        /// <summary>
        /// A unit-of-measure mode change needs the same refresh as a display currency change, so
        /// both handlers share HandleViewModeChanged.
        /// </summary>
        private void HandleUnitOfMeasureViewModeUpdated(object sender, UnitOfMeasureViewModeUpdatedEventArgs e)
        {
            HandleViewModeChanged();
        }

        /// <summary>
        /// Redraws every view whose values depend on the display currency or unit mode. The tab
        /// titles are set last, after the plug, cost summary and production displays have been
        /// updated.
        /// </summary>
        private void HandleViewModeChanged()
        {
            UpdatePlug();

            UpdateCostSummary();
            mProductionControlHelper.UpdateProduction();

            SetCostSourceTabTitles();
        }

        #endregion

        #region Event handler(s)

        /// <summary>
        /// Each property below creates its delegate on first access and caches it in a backing
        /// field. Every later subscribe or unsubscribe through the property then uses the same
        /// delegate instance.
        /// </summary>
        private EventHandler FormAboutToCloseHandler
        {
            get
            {
                if(mFormAboutToCloseHandler == null)
                    mFormAboutToCloseHandler = new EventHandler(HandleFormAboutToClose);
                return mFormAboutToCloseHandler;
            }
        }

        private EventHandler BusinessObjectsSetHandler
        {
            get
            {
                if(mBusinessObjectsSetHandler == null)
                    mBusinessObjectsSetHandler = new EventHandler(HandleBusinessObjectsSet);

                return mBusinessObjectsSetHandler;
            }
        }

        private GetNodeDisplayValueEventHandler NodeDisplayHandler
        {
            get
            {
                if(mNodeDisplayHandler == null)
                    mNodeDisplayHandler = new GetNodeDisplayValueEventHandler(HandleTreeListGetNodeDisplayValue);

                return mNodeDisplayHandler;
            }
        }

        private GetCustomNodeCellStyleEventHandler CellStyleHandler
        {
            get
            {
                if(mCellStyleHandler == null)
                    mCellStyleHandler = new GetCustomNodeCellStyleEventHandler(HandleCostSummaryGetCustomNodeCellStyle);

                return mCellStyleHandler;
            }
        }

        private DevExpress.XtraTreeList.CellValueChangedEventHandler CellValueChangedHandler
        {
            get
            {
                if(mCellValueChangedHandler == null)
                    mCellValueChangedHandler = new DevExpress.XtraTreeList.CellValueChangedEventHandler(HandleTreeListColumnChanged);

                return mCellValueChangedHandler;
            }
        }

        private FocusedNodeChangedEventHandler FocusedNodeChangedHandler
        {
            get
            {
                if(mFocusedNodeChangedHandler == null)
                    mFocusedNodeChangedHandler = new FocusedNodeChangedEventHandler(HandleFocusedNodeChanged);

                return mFocusedNodeChangedHandler;
            }
        }

        private DevExpress.Data.SelectionChangedEventHandler SelectionChangedHandler
        {
            get
            {
                if(mSelectionChangedHandler == null)
                    mSelectionChangedHandler = new DevExpress.Data.SelectionChangedEventHandler(HandleEmploymentSelectionChanged);

                return mSelectionChangedHandler;
            }
        }

        private FocusedRowChangedEventHandler FocusedRowChangedHandler
        {
            get
            {
                if(mFocusedRowChangedHandler == null)
                    mFocusedRowChangedHandler = new FocusedRowChangedEventHandler(HandleEmploymentFocusedRowChanged);

                return mFocusedRowChangedHandler;
            }
        }

        private BusinessObjectFactory.BusinessObjectsChangedEventHandler CostItemsChangedHandler
        {
            get
            {
                if(mCostItemsChangedHandler == null)
                    mCostItemsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleCostItemsChanged);

                return mCostItemsChangedHandler;
            }
        }

        private BusinessObjectFactory.BusinessObjectsChangedEventHandler EmploymentsChangedHandler
        {
            get
            {
                if(mEmploymentsChangedHandler == null)
                    mEmploymentsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleEmploymentsChanged);

                return mEmploymentsChangedHandler;
            }
        }

        private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler CurrenciesUpdatedHandler
        {
            get
            {
                if(mCurrenciesUpdatedHandler == null)
                    mCurrenciesUpdatedHandler = new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleCurrenciesUpdated);

                return mCurrenciesUpdatedHandler;
            }
        }

        /// <summary>
        /// HandleCostsUpdated re-posts through the backing field of this property. That field is
        /// filled only when this getter has run at least once.
        /// </summary>
        private EventHandler CostsUpdatedHandler
        {
            get
            {
                if(mCostsUpdatedHandler == null)
                    mCostsUpdatedHandler = new EventHandler(HandleCostsUpdated);

                return mCostsUpdatedHandler;
            }
        }

        private EventHandler LookUpEditGotFocusHandler
        {
            get
            {
                if(mLookUpEditGotFocusHandler == null)
                    mLookUpEditGotFocusHandler = new EventHandler(HandleLookUpEditGotFocus);
                return mLookUpEditGotFocusHandler;
            }
        }

        private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> UnitOfMeasureViewModeUpdatedHandler
        {
            get
            {
                if(mUnitOfMeasureViewModeUpdatedHandler == null)
                    mUnitOfMeasureViewModeUpdatedHandler = new EventHandler<UnitOfMeasureViewModeUpdatedEventArgs>(
                        HandleUnitOfMeasureViewModeUpdated);
                return mUnitOfMeasureViewModeUpdatedHandler;
            }
        }

        #endregion

		#region Method(s)

        /// <summary>
        /// Unregisters the dialog from the InputController before releasing the chart controller,
        /// the cached CBS icons and both tree data sources. After that, protection queries and
        /// status changes no longer reach a dialog whose trees have been released. base.Dispose
        /// runs in every case, including the finalizer path where disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                InputController.Instance.RemoveControlee(this);

                #region Dispose fields we're responsible for

                if(mBenchmarkChartController != null)
                    mBenchmarkChartController.Dispose();

                if(mImageSuperior != null)
                    mImageSuperior.Dispose();

                if(mImageLeaf != null)
                    mImageLeaf.Dispose();

                DataAccessManager.DisposeDataSource(tlCostSummary.DataSource);
                DataAccessManager.DisposeDataSource(tlPlug.DataSource);

                #endregion
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts from the base decision and can only turn an action off. In a merge preview, only
        /// the four viewing actions listed stay available, so "CostItemRecViewDB" remains enabled
        /// while the trench calculator is disabled.
        /// </summary>
        public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
        {
            bool enabled = base.IsActionEnabled(action, e);

            if(enabled == true && CostItem.IsMergePreview == true
                && e.Action.Identifier != "CostItemRecViewDB"
                && e.Action.Identifier != "CostItemRecShowBilling"
                && e.Action.Identifier != "CostItemRecShowEmploymentDeltaInfo"
                && e.Action.Identifier != "CostItemRecShowCostItemDeltaInfo")
                return false;

            if(enabled == true)
            {
                if(e.Action.Identifier == "CostItemRecToolsTrenchCalculator"
                    || e.Action.Identifier == "CostItemRecToolsShiftRateCalculator")
                {
                    // && binds tighter than ||, so the calculators are disabled for any
                    // multiselect. For a single item they are disabled only when it is an
                    // allocation distribution or an assembly employment.
                    if(mIsMultiselect || CostItem != null
                        && (CostItem.IsAllocationDistribution || CostItem.IsCostItemAssemblyEmployment))
                        enabled = false;
                }
                
            }
            if(enabled == true && e.Action.Identifier == "EditResourcePeriods")
            {
                if(mIsMultiselect || PeriodResourceQuantityDialog.IsMenuEnabled(CostItem) == false)
                    enabled = false;
            }
            if(enabled == true && e.Action.Identifier == "ToolsBreakCostAllocationLink")
            {
                // Breaking an allocation link needs an allocation controller that reports the link
                // can be broken. Without a controller the action is off.
                if(mAllocationController == null
                    || mAllocationController.IsBreakAllocationLinkEnabled == false)
                    enabled = false;
            }

            return enabled;
        }

        /// <summary>
        /// Does nothing when no allocation controller exists; IsActionEnabled also keeps the action
        /// disabled in that case.
        /// </summary>
        private void HandleBreakAllocationLink(object sender, EventArgs e)
        {
            if(mAllocationController != null)
                mAllocationController.HandleBreakAllocationLink();
        }

        /// <summary>
        /// The using block disposes the modal trench calculator once it closes, whatever result the
        /// dialog returns.
        /// </summary>
        private void HandleTrenchCalculator(object sender, EventArgs args)
        {
            using(TrenchCalculatorDialog dialog = new TrenchCalculatorDialog())
            {
                dialog.Init(CostItem);
                dialog.ShowDialog(this);
            }
        }

        private void HandleShiftRateCalculator(object sender, EventArgs args)
        {
            // We retrieve the instance here since a user could have deleted it from a linked job.
            ArrayList shiftRateCalculators = new ArrayList(ShiftRateCalculatorFactory.GetFactory().GetBusinessObjects(mJob, "CostItemUID", CostItem.UID));
            bool isNew = false;

            // When the cost item has no calculator yet, one is created through a work request on
            // the job. It is then shown as a new record.
            if(shiftRateCalculators.Count == 0)
            {
                ShiftRateCalculator newCalculator = (ShiftRateCalculator)BusinessObjectFactory.RequestWork(
                    new Job[] { mJob },
                    ShiftRateCalculatorFactory.GetFactory(),
                    "CreateShiftRateCalculator",
                    true,
                    mJob,
                    "",
                    CostItem.UID);

                shiftRateCalculators.Add(newCalculator);

                isNew = true;
            }

            ShiftRateCalculator selectedCalculator = null;

            // The first calculator that is not null and not deleted after OK is used. A cancelled
            // dialog leaves selectedCalculator null, so nothing is applied.
            if(DialogManager.Instance.ShowRecordDialog(mJob, shiftRateCalculators, null, isNew, true).DialogResult == DialogResult.OK)
            {
                foreach(ShiftRateCalculator newCalculator in shiftRateCalculators)
                {
                    if(newCalculator != null && !newCalculator.IsDeleted)
                    {
                        selectedCalculator = newCalculator;
                        break;
                    }
                }
            }

            if(selectedCalculator != null)
            {
                // These become the newValues of ApplyShiftRates, position by position. Index 0
                // sets DefaultWorkHours and index 1 sets HoursPerShift, and both are read from
                // WorkHoursPerShift. PayHoursPerShift goes to DefaultPayHours, ShiftsPerDay and
                // DaysPerWeek go to ShiftsPerDay and DaysPerPeriod, and Scale1 to Scale3 become
                // the wage scales.
                double[] originalValues = new double[] { 
                    selectedCalculator.GetColumnDouble("WorkHoursPerShift"),
                    selectedCalculator.GetColumnDouble("WorkHoursPerShift"),
                    selectedCalculator.GetColumnDouble("PayHoursPerShift"),
                    selectedCalculator.GetColumnDouble("ShiftsPerDay"),
                    selectedCalculator.GetColumnDouble("DaysPerWeek"),
                    selectedCalculator.GetColumnDouble("Scale1"),
                    selectedCalculator.GetColumnDouble("Scale2"),
                    selectedCalculator.GetColumnDouble("Scale3") };

                // Runs the static ApplyShiftRates on this type by name. The description includes
                // the cost item's readable WBS code.
                IRequest request = (IRequest)BusinessObjectFactory.RequestWork(
                    new Job[] { mJob },
                    GetType(),
                    "ApplyShiftRates",
                    true,
                    false,
                    "Shift / Rate Calculator on Cost Item " + CostItem.ReadableWbsCode,
                    new object[] { CostItem
                    , originalValues });

                // The IRequest returned by the work request is pushed onto the undo controller,
                // and the eight affected controls are then refreshed.
                mDialogController.UndoController.Push(request);

                mDialogController.UpdateControlGUI(
                     "DefaultWorkHours",
                     "HoursPerShift",
                     "DefaultPayHours",
                     "ShiftsPerDay",
                     "DaysPerPeriod",
                     "DefaultScale1Composite",
                     "DefaultScale2Composite",
                     "DefaultScale3Composite");
            }
        }

        /// <summary>
        /// Copies the eight values onto the cost item inside an employment batch operation on the
        /// item's job. Before writing, it records the current values in the same order. The request
        /// it builds names this same method with those recorded values, so running that request
        /// writes the previous values back. Entries 5 to 7 go through ValidateWageScale before
        /// SetWageScales. If anything throws, the finally block still ends the batch operation.
        /// </summary>
        private static IRequest ApplyShiftRates(CostItem costItem, double[] newValues)
        {
            IRequest request = null;

            try
            {
                EmploymentFactory.GetFactory().BeginBatchOperation(costItem.JobAttachedTo);
                double[] originalValues = new double[] { 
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
                double[] scaleValue = new double[] { newValues[5], newValues[6], newValues[7] };
                JobValidationUtilities.ValidateWageScale(0, scaleValue);
                costItem.SetWageScales(scaleValue);

                request = BusinessObjectFactory.GetWorkRequest(
                    new Job[] { costItem.JobAttachedTo },
                    typeof(CostItemDialog),
                    "ApplyShiftRates",
                    false,
                    true, // dialog updates its own GUI
                    false,
                    true, // Append Parent Item Description
                    null, /* no updated display object */
                    null, /* no refresh record dialog */
                    costItem,
                    originalValues);
            }
            finally
            {
                EmploymentFactory.GetFactory().EndBatchOperation(costItem.JobAttachedTo);
            }

            return request;
        }

		/// <summary>
		/// The Insert key inserts a resource through the employment register. Marking the key
		/// handled stops further processing of that key.
		/// </summary>
		private void HandleInsertRequested(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            mEmploymentRegisterController.DoAction("InsertResource");
            e.Handled = true;
		}

		/// <summary>
		/// Instead of creating an object, this opens a pick register of cost items on the sender's
		/// primary grid view. It returns null, so the caller creates nothing itself.
		/// </summary>
		private BusinessObject HandleScheduleRelationNewBusinessObjectRequest(RegisterController sender, BusinessObjectFactory factory, ArrayList defaultParents)
        {
            sender.ShowPickRegister(mJob,
                CostItemFactory.GetFactory(),
                (GridView)sender.GridControl.PrimaryView,
                false,
                false);

            return null;
        }

        /// <summary>
        /// Drops the cached CBS icons when the visual style changes. txtCbsCode_CustomImageRequest
        /// then reloads them on its next call, under the new style.
        /// </summary>
        protected override void HandleVisualStyleChanged()
        {
            if(mImageLeaf != null)
            {
                mImageLeaf.Dispose();
                mImageLeaf = null;
            }

            if(mImageSuperior != null)
            {
                mImageSuperior.Dispose();
                mImageSuperior = null;
            }

            base.HandleVisualStyleChanged();
        }

        /// <summary>
        /// Chooses an icon for one of the three CBS code boxes. An icon appears only when exactly
        /// one cost item backs the box. A cost item that has child cost items gets the superior
        /// icon, and any other item gets the leaf icon. Both images are loaded once and cached
        /// until the visual style changes. Senders that are not among the three boxes get null.
        /// </summary>
        private Image txtCbsCode_CustomImageRequest(TextBoxEx sender)
        {
            ArrayList items = null;

            if(sender == headerMain.txtCbsCode)
                items = CostItems;
            else if(sender == headerMain.txtCbsCodeParent)
                items = mSuperiorCostItems;
            else if(sender == headerMain.txtCbsCodeTop)
                items = mTopLevelCostItems;

            if(items != null && items.Count == 1)
            {
                CostItem costItem = (CostItem)items[0];

                if(costItem != null)
                {
                    if(costItem.ChildCostItems.Length > 0)
                    {
                        if(mImageSuperior == null)
                            mImageSuperior = ImageUtility.GetImage("CostItemSuperior.svg", true);

                        return mImageSuperior;
                    }
                    if(mImageLeaf == null)
                        mImageLeaf = ImageUtility.GetImage("CostItemLeaf.svg", true);

                    return mImageLeaf;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the allocation controller active only while the allocation tab page is selected.
        /// </summary>
        private void HandleWorkspaceTabPageSelectionChanged(object sender, EventArgs e)
        {
            if(mAllocationController != null)
                mAllocationController.SetActive(
                    mWorkspaceTabControl.SelectedTabPage == mAllocationPage);
        }

        /// <summary>
        /// A null panel counts as not a tab. Activating a non-tab panel leaves any bubble help as
        /// it is. Selecting the panel named "Man-Hour Factors" shows the bubble, and selecting any
        /// other tab panel hides it.
        /// </summary>
        private void HandleDockManagerActivePanelChanged(object sender, ActivePanelChangedEventArgs e)
        {
            if(e.Panel?.IsTab ?? false)
            {
                if(e.Panel.Name == "Man-Hour Factors")
                    mManHourFactorsBubbleHelp = BubbleHelp.Show(
                        "ManHourFactorsTabSelected", UIContent.ManHourFactorsTabSelected, e.Panel);
                else
                    HideManHourFactorsBubbleHelp();
            }
        }

        /// <summary>
        /// Hides the bubble if it is visible, disposes it and clears the field. Calling this again
        /// afterwards does nothing.
        /// </summary>
        private void HideManHourFactorsBubbleHelp()
        {
            if(mManHourFactorsBubbleHelp != null)
            {
                if(mManHourFactorsBubbleHelp.Visible)
                    mManHourFactorsBubbleHelp.Hide();

                mManHourFactorsBubbleHelp.Dispose();
                mManHourFactorsBubbleHelp = null;
            }
        }

        #endregion

        #region Nested type(s)

        /// <summary>
        /// Field names of the tree data columns. Display names contain spaces, while the UID,
        /// parent and instance fields do not. The predicates sort fields for formatting and
        /// editing.
        /// </summary>
        private static class TreeColumnNames
        {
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

            public const string UnitCostBilling = "Unit Cost Billing";
            public const string TotalCostBilling = "Total Cost Billing";
            public const string UnadjustedTotalCostBilling = "Detail Cost Total Billing";
            public const string AdjustmentRateBilling = "Adjustment Rate Billing";
            public const string IsPercentBilling = "Is Percent Billing";
            public const string AdjustmentAmountBilling = "Adjustment Amount Billing";

            public const string BillingMarkup = "Billing Markup";
            public const string BillingMarkupPercent = "Billing Markup Percent";

            /// <summary>
            /// The two "Is Percent" fields are flags rather than numbers.
            /// </summary>
            public static bool IsIndicatorField(string fieldName)
            {
                return fieldName == IsPercent || fieldName == IsPercentBilling;
            }

            /// <summary>
            /// These fields are rates shown as percentages. BillingMarkup counts as a currency
            /// amount, while BillingMarkupPercent counts as a rate.
            /// </summary>
            public static bool IsPercentField(string fieldName)
            {
                return fieldName == AdjustmentRate
                    || fieldName == AdjustmentRateBilling
                    || fieldName == BillingMarkupPercent;
            }

            /// <summary>
            /// A currency field is any unit or total field, seven totals plus the two unit costs.
            /// </summary>
            public static bool IsCurrencyField(string fieldName)
            {
                return IsUnitField(fieldName) || IsTotalField(fieldName);
            }

            public static bool IsUnitField(string fieldName)
            {
                return fieldName == UnitCost || fieldName == UnitCostBilling ;
            }

            public static bool IsTotalField(string fieldName)
            {
                return fieldName == TotalCost
                    || fieldName == UnadjustedTotalCost
                    || fieldName == AdjustmentAmount
                    || fieldName == TotalCostBilling
                    || fieldName == UnadjustedTotalCostBilling
                    || fieldName == AdjustmentAmountBilling
                    || fieldName == BillingMarkup;
            }

            /// <summary>
            /// Only the adjustment rate and amount, in cost and billing form, can be edited in the
            /// cost summary. GetProtectionColumnName gives these the "Adjustment" prefix.
            /// </summary>
            public static bool IsEditableCostSummaryField(string fieldName)
            {
                return fieldName == AdjustmentRate
                    || fieldName == AdjustmentRateBilling
                    || fieldName == AdjustmentAmount
                    || fieldName == AdjustmentAmountBilling;
            }

            /// <summary>
            /// Only the non-billing unit and total cost can be edited in the plug tree.
            /// GetProtectionColumnName gives them the "Plug" prefix.
            /// </summary>
            public static bool IsEditablePlugField(string fieldName)
            {
                return fieldName == UnitCost || fieldName == TotalCost;
            }
        }

        private delegate void ArrayListDelegate(ArrayList args);

        #endregion
	}
}
