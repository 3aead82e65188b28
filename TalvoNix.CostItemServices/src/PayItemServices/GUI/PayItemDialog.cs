/*
 * Shows a job's pay items in a master-detail grid whose detail rows are cost items, and offers
 * auto-pricing with undo, price and quantity lock toggles, comparison columns for priced alternate
 * scenarios, and price-category breakdown columns. Init must run before the form is used: it
 * builds the RegisterController around the grid, sets up sorting and drag rules, subscribes to
 * factory and configuration events, and fills the proposal recap and pay item recap panels. Change
 * events can arrive off the GUI thread, so they are routed to refresh methods that use flags to
 * collapse bursts into a single BeginInvoke. Subscriptions made here are removed again in
 * HDDispose and Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataFoundationServices;
using TalvoNix.DataFoundationServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.Alternates.GUI;
using TalvoNix.PayItemServices.ImportExport;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using JetBrains.Annotations;

namespace TalvoNix.PayItemServices.GUI
{
    /// <summary>
    /// IsColumnHidden is the IHideRegisterColumns member and decides which alternate-scenario,
    /// competitor and price-category columns stay out of the grid, so it must agree with the
    /// visibility state the scenario and price-category code keeps in the fields below.
    /// </summary>
    public class PayItemDialog : PayItemForm, IRegisterDialog, IRegisterForm, IHideRegisterColumns
    {
        // DATA MEMBERS
        private PayItemFactory mPayItemFactory;
        /// <summary>
        /// Binds the job, this form, the pay item and cost item factories and the grid together;
        /// its RebuildColumns discards and recreates columns, so any column width, caption or
        /// position set here has to be set after that call.
        /// </summary>
        private RegisterController mRegisterController;
        private Job mJob;
        /// <summary>
        /// One-element array holding mJob, passed as the job list to every
        /// BusinessObjectFactory.RequestWork call made by this form.
        /// </summary>
        private Job[] mJobArray;
        private AutoPriceWarningDialog mWarningDialog;
        private AlternateScenarioSelectionControl mAlternateSelectionControl;
        /// <summary>
        /// True while an auto-price request is running, so HandleBusinessObjectsChanged skips its
        /// per-change refreshes; PostAutoPricing or the error path resets it and PostAutoPricing
        /// then refreshes once.
        /// </summary>
        private bool mAutoPricing = false;
        /// <summary>
        /// Maps each PayItem to a cloned unit price taken just before the last auto price;
        /// HandleUndoAutoPricing writes these values back.
        /// </summary>
        private Hashtable mSavedUnitPrices;
        /// <summary>
        /// Each of these three flags marks that a BeginInvoke for its refresh method is already
        /// queued, so a burst of change events produces one queued call; the refresh method clears
        /// its flag when it runs.
        /// </summary>
        private bool mIsRefreshPayItemRecapInvoked;
        private bool mIsUpdateProposalPricesInvoked;
        private bool mIsScenariosChangedInvoked;
        /// <summary>
        /// Whether the alternate scenario comparison columns are shown; changed only through
        /// SetAlternateScenariosVisible so event subscriptions stay in step with it.
        /// </summary>
        private bool mIsViewAlternateScenarios;
        /// <summary>
        /// Stays true until the first Init completes, which keeps InitHandlers from subscribing its
        /// handlers a second time if Init is called again.
        /// </summary>
        private bool mIsFirstTime = true;
        private List<ColumnInfo> mPriceCategoryColumnInfos;
        /// <summary>
        /// Upper bound for the best-fit width given to a scenario comparison column that has no
        /// remembered width.
        /// </summary>
        private static readonly int MaxComparisonColumnWidth = 300;
        private CollapsibleGridController mCollapsibleGridController;
        private PayItemRecapTreeController mPayItemRecapTreeController;
        /// <summary>
        /// Field names of the unit and total price columns for every priced scenario currently
        /// shown; rebuilt by RefreshVisibleAlternateScenarioColumns and read by IsColumnHidden to
        /// let those columns through.
        /// </summary>
        private HashSet<string> mVisibleAlternateScenarioColumns = new HashSet<string>();
        /// <summary>
        /// Keying by scenario UID instead of column name lets a remembered width follow its
        /// scenario even when the scenario's position in the priced list, and so its column name,
        /// changes.
        /// </summary>
        private Dictionary<string, int> mAlternateScenarioColumnWidths = new Dictionary<string, int>(); // Scenario UID + column type - width
        /// <summary>
        /// Guards the proposal-price and pay-item-recap invoke flags and the bodies of those two
        /// refreshes.
        /// </summary>
        private object mLock = new object();
        /// <summary>
        /// Set when the focused row changes during a grid update; HandleEndUpdateCompleted then
        /// performs the postponed recap refresh.
        /// </summary>
        private bool mNeedsRefresh;
        /// <summary>
        /// Number of price categories whose columns IsColumnHidden lets through; it starts at 10,
        /// the number of category slots built in UpdatePriceCategoryColumns, and is replaced by the
        /// real count on the first update.
        /// </summary>
        private int mPriceCategoryVisibleCount = 10;

        // CONSTRUCTOR
        public PayItemDialog()
        {
        }

        /// <summary>
        /// Sets up the form for one job; the parameter named factory is not read here, the pay item
        /// and cost item factories are fetched directly.
        /// </summary>
        public void Init(Job job, BusinessObjectFactory factory)
        {
            // The proposal recap refresh button is hidden because this form keeps that panel
            // current from change events.
            proposalRecapControl.SetRefreshVisible(false);
            using (new WaitCursor())
            {
                // mJob is set first because every later step, from the RegisterController to the
                // event registrations, is scoped to it.
                mJob = job;
                mJobArray = new[] { mJob };
                mPayItemFactory = PayItemFactory.GetFactory();

                // Setup the Register Controller
                mRegisterController = new RegisterController(mJob, this, new BusinessObjectFactory[] { mPayItemFactory, CostItemFactory.GetFactory() }, gridPayItems);
                // Lets HandleInsertRequested turn the Insert key into an insert of a cost item
                // when a detail view is focused.
                mRegisterController.InsertRequested += HandleInsertRequested;

                // Setup the grid
                mRegisterController.GridControl.ViewLoaded += HandleGridViewLoaded;
                // The primary view already exists before the ViewLoaded subscription, so the
                // handler is run once by hand to strip old scenario columns and build the current
                // scenario and price-category columns.
                HandleGridViewLoaded(gridPayItems.PrimaryView);
                gridPayItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", PayItemFactory.FIELD_PayItems_PositionCode, ColumnSortOrder.Ascending, false);
                // Supplies the suspended-reason tooltip for the suspended column.
                gridPayItems.GetCustomToolTip += HandleCustomToolTip;

                // The collapsible controller hides details on superior rows and is registered as
                // an action consumer for the primary view so its actions reach that view.
                mCollapsibleGridController = new CollapsibleGridController(job, mRegisterController, PayItemFactory.GetFactory(), true, false)
                {
                    HideDetailsOnSuperiors = true,
                };
                ((JobServices.ActionManager)ActionManager).AddActionConsumer(
                    mCollapsibleGridController,
                    gridPayItems.PrimaryView, (RegisterController)null);
                // subscribe to modify drag action to not allow cost item to be be a root
                // in the grid
                if (mRegisterController.DragHelper != null)
                {
                    // Refuses drops that would place a cost item anywhere but under a pay item.
                    mRegisterController.DragHelper.ModifyDragAction += HandleModifyDragAction;
                }

                // initialize grid info (sorts etc)
                InitGrid();

                // handle events
                if (mIsFirstTime)
                {
                    // Application, currency, job and PBS item subscriptions are made only on the
                    // first call; a second Init would otherwise deliver each event twice.
                    InitHandlers();
                }

                // Control initializations
                InitProposalRecapControl();
                // Runs after InitProposalRecapControl so both recap panels are filled once the
                // grid and handlers exist.
                InitPayItemRecapControl();

                // initialize price categories & events
                PriceCategoryFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandlePriceCategoriesChanged);

                // Later Init calls now skip InitHandlers.
                mIsFirstTime = false;
            }
        }

        /// <summary>
        /// Replaces the grid tooltip only when GetPayItemToolTipText returns text; otherwise
        /// e.IsHandled stays false and the grid shows its normal tooltip.
        /// </summary>
        void HandleCustomToolTip(GridControlEx sender, GetCustomToolTipEventArgs e)
        {
            // Stays null when the pointer is not over a column or the row under it is not a
            // PayItem, such as a cost item detail row.
            string toolTipText = null;
            GridColumn hoveredColumn = e.HoverInfo.Column;

            PayItem hoveredPayItem = (hoveredColumn != null)
                ? e.HoverInfo.Column.View.GetRow(e.HoverInfo.RowHandle) as PayItem
                : null;
            if (hoveredPayItem != null)
            {
                toolTipText = GetPayItemToolTipText(hoveredColumn, hoveredPayItem);
            }

            if (toolTipText != null)
            {
                e.ToolTipText = toolTipText;
                e.IsHandled = true;
            }
        }

        /// <summary>
        /// Only the user-suspended column has a custom tooltip, which lists the pay item's
        /// suspended reasons; every other column returns null.
        /// </summary>
        private string GetPayItemToolTipText(GridColumn hoveredColumn, PayItem hoveredPayItem)
        {
            if (hoveredColumn.FieldName == PayItemFactory.FIELD_PayItems_IsSuspendedByUser)
                return hoveredPayItem.SuspendedReasons;
            return null;
        }

        /// <summary>
        /// Drag rule: a cost item may only be dropped onto a pay item. Dropping it on anything
        /// else, including a null destination, sets the effect to None so the drop is refused.
        /// </summary>
        private void HandleModifyDragAction(object sender, DragEventArgs e,
            BusinessObjectFactory factory, BusinessObject source, BusinessObject destination)
        {
            if (source is CostItem && !(destination is PayItem))
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Runs for every view the grid loads. Detail views get cost item columns hidden; the
        /// primary view has old scenario columns removed and then rebuilt from the current state,
        /// followed by the price-category columns.
        /// </summary>
        private void HandleGridViewLoaded(GridViewEx gridView)
        {

            // Make sure detail views can't manipulate Filter By columns
            if (gridView.IsDetailView)
            {
                // Filter By, WBS and auto-include columns are hidden on each detail view as it
                // loads, matching what InitGrid does for the first detail view.
                CostItemGUIUtils.HideFilterByColumns(gridView);
                CostItemGUIUtils.HideWbsColumns(gridView);
                gridView.HideColumn(CostItemFactory.FIELD_CostItems_IsAutoInclude);
            }
            else
            {
                // Scenario columns restored from a saved layout are collected first so they can be
                // disposed; RefreshVisibleAlternateScenarioColumns then recreates only the ones
                // for currently priced scenarios.
                List<GridColumn> alternateScenarioColumns = gridView.Columns.Where(x => PayItem.IsAlternateScenarioPriceColumn(x.FieldName)).ToList();
                if (alternateScenarioColumns.Count > 0)
                {
                    // BeginUpdate and EndUpdate bracket the removals so the view redraws once
                    // rather than after each disposed column.
                    gridView.BeginUpdate();
                    //because we cannot control how many columns we should delete, we need to catch NullReferenceException
                    foreach (var alternateScenarioColumn in alternateScenarioColumns)
                    {
                        try
                        {
                            alternateScenarioColumn.Dispose();
                        }
                        catch (NullReferenceException)
                        { }
                    }
                    gridView.EndUpdate();
                }
                RefreshVisibleAlternateScenarioColumns();
                // Price-category columns are placed after Balanced Total Price only when the saved
                // view is the predefined price category breakdown view.
                UpdatePriceCategoryColumns(gridPayItems.SavedViewManager.ViewName == PreDefinedSpecialView.DisplayView_PayItems_Price_Category_Breakdown_View);
            }
        }

        /// <summary>
        /// Toggles comparison columns from the toolbar button. Turning them on needs at least one
        /// priced scenario; if there is none a message is shown and the button and state are left
        /// as they were. Turning them off is always allowed.
        /// </summary>
        private void mnuToggleViewAlternateScenarios_Click(object sender, ActionEventArgs e)
        {
            // The button's current check state is read and inverted, so a checked button means the
            // user is switching the columns off.
            bool toggleStatus = !((ToolStripButton)ActionManager.GetToolBarButton(Actions.PayItemDialog.ToggleViewAlternateScenarios)).Checked;
            if (toggleStatus)
            {
                List<AlternateScenario> pricedScenarios = AlternateScenarioFactory.GetFactory().GetPricedAlternateScenarios(mJob);
                if (!pricedScenarios.Any())
                {
                    string message = string.Format(UIContent.PayItemDialogMessageNoAlternatesToCompare,
                        UIContent.ReadableNamePayItem, UIContent.HumanReadableNameAlternateScenarioFactory,
                        UIContent.HumanReadableNameAlternateFactory, UIContent.ReadableNameAlternateScenario, UIContent.HumanReadableNamePayItemFactory);
                    Utility.MessageBoxShow(this, message, UIContent.Attention,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
            }

            // The button is checked only after the priced-scenario test has passed, so its state
            // matches what SetAlternateScenariosVisible is told.
            ActionManager.SetCheckStatus(Actions.PayItemDialog.ToggleViewAlternateScenarios, toggleStatus);
            SetAlternateScenariosVisible(toggleStatus);
        }

        /// <summary>
        /// Applies the comparison-column state. It returns early when the state is unchanged, which
        /// keeps the three scenario handlers from being subscribed twice or removed when not
        /// subscribed, then rebuilds the scenario columns either way.
        /// </summary>
        private void SetAlternateScenariosVisible(bool visible)
        {
            if (visible == mIsViewAlternateScenarios)
            {
                return;
            }

            mIsViewAlternateScenarios = visible;
            if (mIsViewAlternateScenarios)
            {
                // While columns are shown, active-scenario, priced-scenario and scenario object
                // changes all trigger a column rebuild; Dispose removes these if the form closes
                // with the columns still on.
                AlternateScenarioFactory.GetFactory().ActiveScenarioChanged += HandleScenariosChanged;
                AlternateScenarioFactory.GetFactory().PricedScenariosChanged += HandleScenariosChanged;
                AlternateScenarioFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleAlternateScenariosChanged);
            }
            else
            {
                AlternateScenarioFactory.GetFactory().ActiveScenarioChanged -= HandleScenariosChanged;
                AlternateScenarioFactory.GetFactory().PricedScenariosChanged -= HandleScenariosChanged;
                AlternateScenarioFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleAlternateScenariosChanged);
            }
            RefreshVisibleAlternateScenarioColumns();
        }

        /// <summary>
        /// Reacts only to changes for this form's job and only when no rebuild is already queued;
        /// the rebuild itself is deferred to the GUI thread.
        /// </summary>
        private void HandleScenariosChanged(Job job)
        {
            if (!mIsScenariosChangedInvoked && job == mJob && !IsDisposed)
            {
                mIsScenariosChangedInvoked = true;
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshVisibleAlternateScenarioColumns));
            }
        }

        /// <summary>
        /// Registered per job, so no job test is needed; it shares the queued-rebuild flag with
        /// HandleScenariosChanged so both sources together queue at most one rebuild.
        /// </summary>
        private void HandleAlternateScenariosChanged(BusinessObjectsChangedEventArgs e)
        {
            if (!mIsScenariosChangedInvoked && !IsDisposed)
            {
                mIsScenariosChangedInvoked = true;
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshVisibleAlternateScenarioColumns));
            }
        }

        /// <summary>
        /// Rebuilds the comparison columns: records which columns to show, saves the widths of the
        /// existing scenario columns, lets RebuildColumns recreate the column set through
        /// IsColumnHidden, then positions, captions and sizes the shown columns after Total Price.
        /// </summary>
        private void RefreshVisibleAlternateScenarioColumns()
        {
            if (!IsAlive)
            {
                return;
            }
            try
            {
                // Cleared first so a change event arriving during this rebuild can queue a fresh
                // one.
                mIsScenariosChangedInvoked = false;
                gridPayItems.BeginUpdate();
                // Emptied before the loop; with comparisons off it stays empty and IsColumnHidden
                // then hides every scenario column.
                mVisibleAlternateScenarioColumns.Clear();

                Dictionary<string, Guid> columnName2Uid = new Dictionary<string, Guid>();
                // Create columns only for layouted Alternates. It reduces the process time.
                if (mIsViewAlternateScenarios)
                {
                    List<AlternateScenario> pricedScenarios = AlternateScenarioFactory.GetFactory().GetPricedAlternateScenarios(mJob);
                    foreach (var scenario in pricedScenarios.OrderBy(x => x.Code))
                    {
                        // The column name uses the scenario's position in the list as returned by
                        // the factory, not its position in the Code ordering; with scenarios
                        // returned as B then A, A is visited first but gets index 1.
                        int scenarioIndex = pricedScenarios.IndexOf(scenario);
                        string unitPriceColumnName = PayItem.GetAlternateScenarioUnitPriceColumnName(scenarioIndex);
                        string totalPriceColumnName = PayItem.GetAlternateScenarioTotalPriceColumnName(scenarioIndex);
                        mVisibleAlternateScenarioColumns.Add(unitPriceColumnName);
                        mVisibleAlternateScenarioColumns.Add(totalPriceColumnName);
                        columnName2Uid.Add(unitPriceColumnName, scenario.UID);
                        columnName2Uid.Add(totalPriceColumnName, scenario.UID);
                    }
                }

                // Only scenario columns carry a Guid tag, set below on the previous rebuild, so
                // this saves their widths before RebuildColumns discards them.
                foreach (GridColumn column in gridPayItems.PrimaryView.Columns.OfType<GridColumn>().Where(x => x.Tag is Guid))
                {
                    Guid uid = (Guid)column.Tag;
                    string columnKey = GetScenarioColumnKey(uid, column.FieldName);
                    mAlternateScenarioColumnWidths[columnKey] = column.Width;
                }

                // IsColumnHidden is consulted while columns are rebuilt, which is why
                // mVisibleAlternateScenarioColumns has to be filled before this call.
                mRegisterController.RebuildColumns(gridPayItems.PrimaryView, PayItemFactory.GetFactory());

                if (mVisibleAlternateScenarioColumns.Count > 0)
                {
                    // set visible index of alternate columns after TotalPrice column
                    int visibleIndex = gridPayItems.PrimaryView.Columns[PayItemFactory.FIELD_PayItems_TotalPrice].VisibleIndex;
                    if (visibleIndex < 0)   // TotalPrice column is not visible. Add at the end.
                    {
                        // Starting at the last visible index means the pre-increment below puts
                        // the first comparison column right after the last visible column.
                        visibleIndex = gridPayItems.PrimaryView.VisibleColumns.Count -1;
                    }

                    // Columns that RebuildColumns did not create are skipped by the null filter.
                    foreach (var column in mVisibleAlternateScenarioColumns.Select(x => gridPayItems.PrimaryView.Columns[x]).Where(x => x != null))
                    {
                        column.VisibleIndex = ++visibleIndex;
                        column.Caption = PayItemFactory.GetFactory().GetCaption(mJob, column.FieldName);
                        // Every shown column name was added to columnName2Uid in the loop above,
                        // so this lookup finds its scenario.
                        Guid scenarioUid = columnName2Uid[column.FieldName];
                        string columnWidthKey = GetScenarioColumnKey(scenarioUid, column.FieldName);
                        int columnWidth;
                        // A remembered width wins; otherwise the best-fit width is used, capped at
                        // MaxComparisonColumnWidth, so a best fit of 420 becomes 300.
                        if (!mAlternateScenarioColumnWidths.TryGetValue(columnWidthKey, out columnWidth))
                        {
                            columnWidth = Math.Min(column.GetBestWidth(), MaxComparisonColumnWidth);
                        }

                        column.Width = columnWidth;
                        // Tagging with the scenario UID lets the next rebuild find this column and
                        // remember its width.
                        column.Tag = scenarioUid;
                    }
                }
            }
            finally
            {
                // EndUpdate is in finally so the grid leaves update mode even if the rebuild
                // throws.
                gridPayItems.EndUpdate();
            }
        }

        /// <summary>
        /// Builds the width key from the scenario UID plus TOTAL for names starting with the
        /// alternate scenario total price prefix, or UNIT for any other name, so each scenario
        /// keeps two widths.
        /// </summary>
        private string GetScenarioColumnKey(Guid scenarioUid, string columnName)
        {
            return string.Format("{0}-{1}", scenarioUid, columnName.StartsWith("_AlternateScenarioTotalPrice@") ? "TOTAL" : "UNIT");
        }

        /// <summary>
        /// Decides per column whether the register leaves it out. PayItems scenario columns are
        /// hidden unless comparisons are on and the column is in the shown set; competitor columns
        /// are always hidden; price-category columns are hidden from mPriceCategoryVisibleCount
        /// upward.
        /// </summary>
        public bool IsColumnHidden(Job job, ColumnInfo info)
        {
            bool isHiddenAlternateScenarioColumn = info != null
                && !info.IsCustomColumn
                && info.mChildFactory != null
                // must be a PayItem
                && info.mChildFactory.TableName == "PayItems"
                // is an Alternate Scenario column
                && info.mColumnName.IndexOf("AlternateScenario", StringComparison.InvariantCultureIgnoreCase) > -1
                // either not viewing Alternate Scenarios
                && (!mIsViewAlternateScenarios
                    // or this column is not in the quick list
                    || !mVisibleAlternateScenarioColumns.Contains(info.mColumnName));

            // Any column whose name contains CompetitorPayItem, in any letter case, is hidden
            // regardless of the scenario state.
            if (!isHiddenAlternateScenarioColumn && info != null && info.mColumnName.IndexOf("CompetitorPayItem", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                isHiddenAlternateScenarioColumn = true;
            }

            // With 3 price categories, slots with mIndex 0 to 2 pass and slots 3 to 9 are hidden.
            if (!isHiddenAlternateScenarioColumn && info != null && info.mColumnName.StartsWith("_TopLevelCategory"))
            {
                isHiddenAlternateScenarioColumn = info.mIndex >= mPriceCategoryVisibleCount;
            }

            return isHiddenAlternateScenarioColumn;
        }

        /// <summary>
        /// Backed by the OverwriteLockedPrices user preference, default false; it supplies the
        /// overwrite choice for the four fixed auto-price commands.
        /// </summary>
        private bool IsOverwriteLockedPrices
        {
            get
            {
                return UserPreferences.IsCheckedByDefault("OverwriteLockedPrices", false);
            }

            set
            {
                UserPreferences.SaveBooleanSetting(value, "OverwriteLockedPrices", false);
            }
        }

        // PRIVATE METHODS
        private void InitHandlers()
        {
            // handle changes in app config
            AppConfiguration.Instance.DecimalPrecisionUpdated += HandleDecimalPrecisionUpdated;
            // Unit-of-measure view changes only affect the pay item recap, so that handler just
            // refreshes it.
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated += HandleUnitOfMeasureViewModeUpdated;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;

            // listen to currency changes so that we update the grid
            CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCurrenciesUpdated);

            // listen to job changes so the we update grid if something needs to change
            JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;

            // Only PBS item description changes matter here; HandlePBSItemsUpdated refreshes the
            // recap for those.
            PBSItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandlePBSItemsUpdated);
        }

        /// <summary>
        /// The recap panel shows PBS item descriptions, so an update touching the description field
        /// triggers a refresh; other PBS updates are ignored here.
        /// </summary>
        private void HandlePBSItemsUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (e.GetAffectedBusinessObjects(new[] { PBSItemFactory.FIELD_PBSItems_Description }, null).Any())
            {
                RefreshPayItemRecapControl();
            }
        }

        /// <summary>
        /// Handles updates for this form's job only. The branches form an else-if chain, so when
        /// several of these fields change in one update only the first matching branch runs.
        /// </summary>
        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs args)
        {
            // search for the relevant job
            foreach (BusinessObjectUpdatedEventArgs jobArgs in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(x => (Job)x.UpdatedObject == mJob))
            {
                if (jobArgs.IsChanged(JobFactory.FIELD_Jobs_IsOriginalBudgetEstablished))
                {
                    // Establishing the original budget changes which actions IsActionEnabled
                    // allows, so availability is recomputed.
                    UpdateActionAvailability();
                }
                else if (jobArgs.IsChanged(JobFactory.FIELD_Jobs_IsBusinessOverheadMarkup))
                {
                    RefreshPayItemRecapControl();
                }
                else if (jobArgs.IsChanged(JobFactory.FIELD_Jobs_IsForecastProfitBasedOnForecastPrice, JobFactory.FIELD_Jobs_IsForecastProfitBasedOnCurrentUnitProfits))
                {
                    // The forecast markup changes only when one of the two forecast-profit options
                    // is on, so proposal prices are recomputed only then.
                    if (mJob.IsForecastProfitBasedOnCurrentUnitProfits || mJob.IsForecastProfitBasedOnForecastPrice) // additional check
                    {
                        UpdateProposalPrices();
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes action availability and whether the grid offers a new-item row. Called off
        /// the GUI thread, it re-queues itself there and returns.
        /// </summary>
        private void UpdateActionAvailability()
        {
            if (IsAlive)
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(UpdateActionAvailability));
                    return;
                }
                ActionManager.UpdateActionAvailability();
                // The new-item row follows the pay item action consumer, so it is turned off when
                // editing new rows is not allowed.
                mRegisterController.AllowNewItemRow = mPayItemFactory.ActionConsumer.IsEditNewAllowed(mJob, this, gridPayItems.PrimaryView);
            }
        }

        /// <summary>
        /// Sets the grid's edit rules and sorts: pay items by position code, and cost items in the
        /// first detail view by WBS code, with cost item creation blocked in that detail view.
        /// </summary>
        private void InitGrid()
        {
            // we can edit margin when there are estimates assigned (changes unit price)
            mRegisterController.GridControl.ReadOnlyWhenInsertColumns = new string[] { PayItemFactory.FIELD_PayItems_Margin };
            // we can edit the position code so that the rows get sorted correctly when first entered
            mRegisterController.GridControl.WriteWhenInsertColumns = new string[] { PayItemFactory.FIELD_PayItems_PositionCode };

            // setup the grid
            GridColumnCollection columns = mRegisterController.GridControl.PrimaryView.Columns;
            // Position code is made the first sort key, ascending, so pay items appear in position
            // order.
            columns[PayItemFactory.FIELD_PayItems_PositionCode].SortIndex = 0;
            columns[PayItemFactory.FIELD_PayItems_PositionCode].SortOrder = ColumnSortOrder.Ascending;
            mRegisterController.GridControl.PrimaryView.EnableHiddenSortColumn("HiddenSort",
                PayItemFactory.FIELD_PayItems_PositionCode, ColumnSortOrder.Ascending, false);

            // Detail view 0 holds the cost items; when it is absent only the primary view is set
            // up.
            GridViewEx detailView = mRegisterController.GridControl.GetDetailView(0);
            if (detailView != null)
            {
                GridColumnCollection detailColumns = detailView.Columns;
                // Cost item rows are ordered by WBS code, ascending.
                detailColumns[CostItemFactory.FIELD_CostItems_WbsCode].SortIndex = 0;
                detailColumns[CostItemFactory.FIELD_CostItems_WbsCode].SortOrder = ColumnSortOrder.Ascending;

                // Make sure we don't show wbs fields that should not be displayed by default
                CostItemGUIUtils.HideFilterByColumns(detailView);
                CostItemGUIUtils.HideWbsColumns(detailView);

                detailView.EnableHiddenSortColumn("HiddenSort",
                    CostItemFactory.FIELD_CostItems_WbsCode, ColumnSortOrder.Ascending, false);
                detailView.HideColumn(CostItemFactory.FIELD_CostItems_IsAutoInclude);

                // this will sort rows after they are moved, added or deleted
                CostItemGUIUtils.SetPayItemSort(detailView, mRegisterController);

                // make sure that we can only edit cost items from Job dialog
                CostItemGUIUtils.DisableNewObjectCreation(detailView, mRegisterController,
                    CostItemFactory.GetFactory(), CostItemFactory.FIELD_CostItems_WorkersCompOverrideUID);
            }
        }

        /// <summary>
        /// Best-fits the detail view's Total Cost column, then adds 40 pixels plus 7 per cost
        /// summary decimal; with precision 2 the column gains 54 pixels beyond best fit.
        /// </summary>
        private void SetTotalCostColumnWidth()
        {
            GridColumn column = mRegisterController.GridControl.GetDetailView(0).Columns[CostItemFactory.FIELD_CostItems_TotalCost];
            if (column != null)
            {
                column.BestFit();
                column.Width += 40 + (AppConfiguration.Instance.CostSummaryPrecision * 7);
            }
        }

        private void HandleDecimalPrecisionUpdated(object sender, DecimalPrecisionUpdatedEventArgs e)
        {
            // A cost summary precision change affects both the Total Cost column width and the
            // rounding used in the proposal recap.
            if (e.IsSet(DecimalPrecisionSettings.CostSummary))
            {
                SetTotalCostColumnWidth();
                UpdateProposalPrices();
            }

            // The recap is refreshed when the change matches the combined UnitCost and
            // ShortPercent mask.
            if (e.IsSet(DecimalPrecisionSettings.UnitCost | DecimalPrecisionSettings.ShortPercent))
            {
                RefreshPayItemRecapControl();
            }
        }

        /// <summary>
        /// When a detail view with at least one row is focused, the Insert key runs the register
        /// Insert action and the key is marked handled; in any other case the key is left for
        /// default handling.
        /// </summary>
        private void HandleInsertRequested(object sender, KeyEventArgs e)
        {
            if (gridPayItems.FocusedView.IsDetailView &&
                ((GridView)gridPayItems.FocusedView).RowCount > 0)
            {
                mRegisterController.DoAction(Actions.Register.Insert);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts the bid wizard in existing-job mode to copy pay items into this job.
        /// </summary>
        private void mnuItemBidWizard_Click(object sender, EventArgs e)
        {
            if (mJob != null)
            {
                BidWizard.Instance.RunWizard(this, mJob, BidWizard.WizardType.ExistingJob, BidWizard.WizardSubType.CopyPayItems);
            }
        }

        /// <summary>
        /// Runs the pay item import under a wait cursor; any exception is passed to the error
        /// handler rather than escaping the menu handler.
        /// </summary>
        private void mnuImport_Click(object sender, EventArgs e)
        {
            using (new WaitCursor())
            {
                try
                {
                    if (mJob != null)
                    {
                        // unsubscribe selection changed event to avoid persisting issues
                        mRegisterController.GridControl.PrimaryView.FocusedRowChanged -= HandlePayItemRecapControlSelectionChanged;
                        // The recap's focused-row handler is detached while the import runs and
                        // reattached after a normal return.
                        PayItemImport.Instance.ImportPayItems(this, mJob);
                        mRegisterController.GridControl.PrimaryView.FocusedRowChanged += HandlePayItemRecapControlSelectionChanged;
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandler.Instance.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Custom auto price: closes editors, creates preferences through a work request, shows
        /// them for editing, and only on an OK result runs the custom auto price with the
        /// preferences' own overwrite-locked setting.
        /// </summary>
        private void menuItemCustom_Click(object sender, EventArgs e)
        {
            if (RecurseCloseEditors())
            {
                // Retrieve the AutoPriceCustomPreferencesFactory
                AutoPriceCustomPreferencesFactory factory = AutoPriceCustomPreferencesFactory.GetFactory();
                // The name of the factory method the work request runs to create the preferences
                // object for mJob.
                string createProc = "CreateAutoPriceCustomPreferences";
                // send so that we can wait for the work to be done
                AutoPriceCustomPreferences preferences = (AutoPriceCustomPreferences)BusinessObjectFactory.RequestWork(mJobArray, factory, createProc, true, false, null, new object[] { mJob });
                // The record dialog takes a list, so the single preferences object is wrapped in
                // one.
                ArrayList array = new ArrayList();
                array.Add(preferences);


                // show the AutoPriceCustomPreferences to allow the estimator to set guidelines
                Form dialog = DialogManager.Instance.ShowRecordDialog(mJob, array, false, true);

                // if the estimator accepts our assumptions, then continue as expected
                if (dialog != null)
                {
                    // A null dialog or any result other than OK ends the command with nothing
                    // priced.
                    if (dialog.DialogResult.Equals(DialogResult.OK))
                    {
                        // Editors were already closed at the top of this method, so closeEditors
                        // is false.
                        ProcessAutoPriceClick(PayItemFactory.METHOD_AutoPriceUnitPricesCustom, "Auto Price Custom", false, preferences.OverwriteLockedItems);
                    }
                }
            }
        }
        /// <summary>
        /// These four menu handlers differ only in the factory pricing method and the task name;
        /// each uses the OverwriteLockedPrices preference through the two-argument overload.
        /// </summary>
        private void mnuDirectCost_Click(object sender, ActionEventArgs e)
        {
            ProcessAutoPriceClick(PayItemFactory.METHOD_AutoPriceUnitPricesBasedOnDirectCosts, "Auto Price Direct Cost");
        }

        private void mnuBalancedUnitPrice_Click(object sender, ActionEventArgs e)
        {
            ProcessAutoPriceClick(PayItemFactory.METHOD_AutoPriceUnitPricesBasedOnAllCosts, "Auto Price All Costs");
        }

        private void mnuBalancedHitTarget_Click(object sender, ActionEventArgs e)
        {
            ProcessAutoPriceClick(PayItemFactory.METHOD_AutoPriceUnitPricesBasedOnHighQuantity, "Auto Price High Quantity");
        }

        private void mnuUnBalancedHitTarget_Click(object sender, ActionEventArgs e)
        {
            ProcessAutoPriceClick(PayItemFactory.METHOD_AutoPriceUnitPricesBasedOnUnbalancedMethod, "Auto Price Unbalanced");
        }

        private void ProcessAutoPriceClick(string methodName, string taskName)
        {
            // Uses the saved user preference for whether locked prices may be overwritten and asks
            // for editors to be closed.
            ProcessAutoPriceClick(methodName, taskName, true, IsOverwriteLockedPrices);
        }

        /// <summary>
        /// Shared auto-price path. It asks for confirmation when locked prices would be
        /// overwritten, closes editors when asked to, saves unit prices for undo, runs the pricing
        /// method as a work request with the job and overwrite flag, then refreshes and checks the
        /// result.
        /// </summary>
        private void ProcessAutoPriceClick(string methodName, string taskName, bool closeEditors,
            bool overwriteLocked)
        {
            // Returning here when the user declines leaves prices untouched and no undo snapshot
            // taken.
            if (overwriteLocked && !ProcessLockedItemsDialog())
            {
                return;
            }
            if (!closeEditors || RecurseCloseEditors())
            {
                using (new WaitCursor())
                {
                    try
                    {
                        // Set before the request so the flood of change events from repricing does
                        // not trigger a refresh for each one.
                        mAutoPricing = true;
                        // prepare to undo auto price
                        SaveCurrentUnitPrices();

                        // get the auto price result
                        PriceCalculatorRedux.Result autoPriceResult = (PriceCalculatorRedux.Result)BusinessObjectFactory.RequestWork(mJobArray,
                            PayItemFactory.GetFactory(), methodName, true, false, taskName, new object[] { mJob, overwriteLocked });

                        // post processing steps
                        PostAutoPricing(autoPriceResult);
                    }
                    catch (Exception ex)
                    {
                        // On failure the flag is reset here because PostAutoPricing is never
                        // reached.
                        mAutoPricing = false;
                        ErrorHandler.Instance.HandleException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots every pay item's unit price before auto pricing; the table is reused and
        /// cleared each time, so only the most recent run can be undone.
        /// </summary>
        private void SaveCurrentUnitPrices()
        {
            if (mSavedUnitPrices == null)
            {
                mSavedUnitPrices = new Hashtable();
            }

            mSavedUnitPrices.Clear();
            foreach (PayItem pi in PayItemFactory.GetFactory().GetBusinessObjects(mJob))
            {
                // clone the unit price so that it does not change
                mSavedUnitPrices.Add(pi, (UnitQuantity)pi.UnitPrice.Clone());
            }
        }

        /// <summary>
        /// Undo from the warning dialog: closes the dialog, collects saved prices for pay items not
        /// deleted since the snapshot, and sends them through a work request that runs
        /// SetUnitPricesWork by name.
        /// </summary>
        private void HandleUndoAutoPricing(object sender, EventArgs e)
        {
            ShutDownWarningDialog(true);
            if (mSavedUnitPrices != null)
            {
                ArrayList payItems = new ArrayList();
                ArrayList unitPrices = new ArrayList();

                foreach (DictionaryEntry entry in mSavedUnitPrices)
                {
                    PayItem pi = (PayItem)entry.Key;

                    // Deleted pay items are dropped here so the two lists stay aligned index by
                    // index.
                    if (!pi.IsDeleted)
                    {
                        payItems.Add(pi);
                        unitPrices.Add(entry.Value);
                    }
                }

                BusinessObjectFactory.RequestWork(mJobArray, GetType(), nameof(SetUnitPricesWork), true, false, "Undo Auto Price", new object[] { mJob, payItems, unitPrices });
            }
        }

        /// <summary>
        /// Reached only by name through RequestWork. It writes prices back only when both lists are
        /// non-null, non-empty and equal in length, inside one BatchHelper scope for the pay item
        /// factory.
        /// </summary>
        [UsedImplicitly]
        private static void SetUnitPricesWork(Job job, ArrayList payItems, ArrayList unitPrices)
        {
            // validate
            if (payItems != null && unitPrices != null && payItems.Count > 0 && unitPrices.Count == payItems.Count)
            {
                using (new BatchHelper(job, new BusinessObjectFactory[] { PayItemFactory.GetFactory() }))
                {
                    for (int i = 0; i < payItems.Count; i++)
                    {
                        // Deletion is checked again because an item may be deleted between
                        // building the lists and this work running.
                        if (!((BusinessObject)payItems[i]).IsDeleted)
                        {
                            ((PayItem)payItems[i]).UnitPrice = (UnitQuantity)unitPrices[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the auto-pricing flag before refreshing so later change events are handled
        /// normally, then refreshes both recaps and shows any warnings.
        /// </summary>
        private void PostAutoPricing(PriceCalculatorRedux.Result autoPriceResult)
        {
            mAutoPricing = false;
            UpdateProposalPrices();
            RefreshPayItemRecapControl();
            ValidateAutoPricing(autoPriceResult);
        }

        /// <summary>
        /// Collects warnings for pay items whose unit price ended up zero, negative, infinite or
        /// NaN, except a zero price on a suspended item, and opens the warning dialog when there
        /// are such items or the result asks for a variance message the user has not turned off.
        /// </summary>
        private void ValidateAutoPricing(PriceCalculatorRedux.Result autoPriceResult)
        {
            // collect warning
            SortedList warnings = new SortedList();

            // close any previous window
            ShutDownWarningDialog(false);

            // copy array so that it does not interfere with any other thread
            var copyOfAllItems = PayItemFactory.GetFactory().GetBusinessObjects(mJob);

            // Items are visited in LineID order; the SortedList keeps the warnings ordered by
            // position code.
            copyOfAllItems.Sort(new BusinessObjectFieldComparer(PayItemFactory.FIELD_PayItems_LineID));

            foreach (PayItem pi in copyOfAllItems)
            {
                // value from business object
                double unitPrice = pi.UnitPrice.StoredValue;

                // Example: a price of -5 warns; a price of 0 warns unless the item is suspended.
                if (unitPrice <= 0 || double.IsInfinity(unitPrice) || double.IsNaN(unitPrice))
                {
                    // exceptions:
                    // zero unit price and suspended pay item => OK
                    if (!BusinessObject.IsZero(unitPrice) || !pi.IsSuspended)
                    {
                        // add warning
                        LinkLabel link = new LinkLabel();
                        // Each warning is a link whose text is the position code padded to 20
                        // characters followed by the pay item ID, with the PayItem stored as link
                        // data so a click can select its row.
                        link.AutoSize = true;
                        link.Dock = DockStyle.Top;
                        link.Text = pi.PositionCode.PadRight(20) + pi.PayItemID;
                        link.Padding = new Padding(40, 0, 0, 0);
                        link.AutoSize = false;
                        link.Height = 18; // so that it fits with the font
                        link.Links[0].LinkData = pi;
                        link.LinkClicked += HandleLinkedLabelClicked;
                        warnings.Add(pi.PositionCode, link);
                    }
                }
            }



            // The variance message is wanted only when the pricing result says so and the user has
            // not saved a false response for ShowAutoPriceVarianceMessage.
            bool messageRequired = autoPriceResult.IsWarningNeeded;
            if (messageRequired)
            {
                bool[] messageAllowed = UserPreferences.GetUserResponse("ShowAutoPriceVarianceMessage");

                // A missing or empty saved response keeps the message on; only a saved false as
                // the first value turns it off.
                if (messageAllowed != null && messageAllowed.Length != 0 &&
                    !messageAllowed[0])
                {
                    messageRequired = false;
                }
            }

            // The dialog opens when there is at least one warning, or when the variance message is
            // still required with no warnings.
            if (warnings.Count > 0 |
                messageRequired)
            {
                mWarningDialog = new AutoPriceWarningDialog(mJob, autoPriceResult.OriginalJobPriceVariance, autoPriceResult.CurrentJobPriceVariance,
                    messageRequired, autoPriceResult.DecimalPrecision, warnings);
                // The dialog's undo request restores the snapshot taken by SaveCurrentUnitPrices.
                mWarningDialog.UndoAutoPricing += HandleUndoAutoPricing;
                mWarningDialog.Closing += HandleWarningDialogClosing;
                mWarningDialog.Show();
            }
        }

        /// <summary>
        /// Stores the do-not-show choice, then cancels the window's own close and shuts it down
        /// through ShutDownWarningDialog, which detaches this handler before closing so that second
        /// close goes through.
        /// </summary>
        private void HandleWarningDialogClosing(object sender, CancelEventArgs e)
        {
            if (mWarningDialog.IsVarianceMessageNotAllowed)
            {
                UserPreferences.SaveUserResponse("ShowAutoPriceVarianceMessage", false);
            }

            e.Cancel = true;
            ShutDownWarningDialog(true);
        }

        /// <summary>
        /// Selects the clicked pay item's row in the primary view; a maximized warning dialog is
        /// restored to normal and brought to front so it does not cover the grid.
        /// </summary>
        private void HandleLinkedLabelClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            gridPayItems.SelectRowByKey((GridView)gridPayItems.PrimaryView, e.Link.LinkData);
            if (mWarningDialog.WindowState == FormWindowState.Maximized)
            {
                mWarningDialog.WindowState = FormWindowState.Normal;
                mWarningDialog.BringToFront();
            }
        }

        /// <summary>
        /// Closes the warning dialog if one is open: saves a do-not-show choice, detaches both
        /// handlers, closes it and clears the field. With refresh true the form is repainted
        /// afterwards.
        /// </summary>
        private void ShutDownWarningDialog(bool refresh)
        {
            if (mWarningDialog != null && !mWarningDialog.IsDisposed)
            {
                if (mWarningDialog.IsVarianceMessageNotAllowed)
                {
                    UserPreferences.SaveUserResponse("ShowAutoPriceVarianceMessage", false);
                }

                mWarningDialog.UndoAutoPricing -= HandleUndoAutoPricing;
                mWarningDialog.Closing -= HandleWarningDialogClosing;
                mWarningDialog.Close();
                mWarningDialog = null;
                if (refresh)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Saves the recap tree layout and, outside selection mode, the grid layout with row
        /// validation suspended, then closes any warning dialog; validation is restored in finally
        /// even if saving throws.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                mPayItemRecapTreeController?.SaveTreeLayout();
                // ensure that no editor issues on validation row before creating layout
                mRegisterController.IsRowValidationSuspended = true;

                if (!IsSelectionModeActive)
                {
                    SaveLayout();
                }
                ShutDownWarningDialog(false);
            }
            finally
            {
                mRegisterController.IsRowValidationSuspended = false;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Removes the application, currency, job, price-category and PBS subscriptions made in
        /// InitHandlers, InitProposalRecapControl and Init; scenario handlers are removed in
        /// Dispose.
        /// </summary>
        public override void HDDispose()
        {
            AppConfiguration.Instance.DecimalPrecisionUpdated -= HandleDecimalPrecisionUpdated;
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated -= HandleUnitOfMeasureViewModeUpdated;
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
            CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCurrenciesUpdated);

            // remove handlers for proposal recap control
            PayItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            PBSItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
            PriceCategoryFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandlePriceCategoriesChanged);
            PBSItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandlePBSItemsUpdated);

            base.HDDispose();
        }

        /// <summary>
        /// After the base load, adds the alternate selection control outside selection mode and
        /// syncs both lock-all buttons with the current pay item lock states.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsSelectionModeActive)
            {
                InitAlternateSelectionControl();
            }

            // update check status of lock all controls with server values
            RefreshLockAllPriceCheckboxState();
            RefreshLockAllQuantityCheckboxState();
        }

        /// <summary>
        /// Adds the alternate scenario selection control only once, even if OnLoad runs again.
        /// </summary>
        private void InitAlternateSelectionControl()
        {

            if (mAlternateSelectionControl == null)
            {
                // add in the selection control for alternates
                mAlternateSelectionControl = AlternateScenarioSelectionControl.AddToRegister(this, mJob);
            }
        }

        // PAY ITEM RECAP
        private void InitPayItemRecapControl()
        {
            // The recap tree is bound to this job; the handlers below keep it on the focused pay
            // item and the initial refresh uses row handle 0, the first row.
            mPayItemRecapTreeController = new PayItemRecapTreeController();
            mPayItemRecapTreeController.Init(mJob, payItemRecapControl.TreeList);
            mRegisterController.GridControl.PrimaryView.FocusedRowChanged += HandlePayItemRecapControlSelectionChanged;
            mRegisterController.GridControl.EndUpdateCompleted += HandleEndUpdateCompleted;
            payItemRecapControl.VisibleChanged += HandlePayItemRecapControlVisibleChanged;
            RefreshPayItemRecapControl(0);
        }

        /// <summary>
        /// While the grid is updating, the refresh is postponed by setting mNeedsRefresh;
        /// HandleEndUpdateCompleted performs it once the update ends.
        /// </summary>
        void HandlePayItemRecapControlSelectionChanged(object sender, FocusedRowChangedEventArgs e)
        {
            if (gridPayItems.IsUpdateInProgress)
            {
                mNeedsRefresh = true;
                return;
            }

            RefreshPayItemRecapControl();
        }

        /// <summary>
        /// Thread-safe recap refresh. Off the GUI thread it queues one call to itself, and only
        /// once the window handle exists; on the GUI thread it clears the queued flag and refreshes
        /// with the focused row.
        /// </summary>
        private void RefreshPayItemRecapControl()
        {
            if (!IsDisposed)
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    if (IsHandleCreated)
                    {
                        lock (mLock)
                        {
                            // A call queued earlier and not yet run means this request can be
                            // dropped, since the queued run reads the focused row when it
                            // executes.
                            if (!mIsRefreshPayItemRecapInvoked)
                            {
                                mIsRefreshPayItemRecapInvoked = true;
                                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshPayItemRecapControl));
                            }
                        }
                    }
                }
                else
                {
                    lock (mLock)
                    {
                        mIsRefreshPayItemRecapInvoked = false;
                        // Skips the refresh when the register controller is missing or its grid
                        // has been disposed.
                        if (mRegisterController != null && !mRegisterController.GridControl.IsDisposed)
                            RefreshPayItemRecapControl(mRegisterController.GridControl.PrimaryView.FocusedRowHandle);
                    }
                }

            }
        }

        /// <summary>
        /// Shows the pay item at rowHandle in the recap tree and retitles the item recap dock
        /// panel; a row that is not a PayItem passes null and leaves the plain title.
        /// </summary>
        private void RefreshPayItemRecapControl(int rowHandle)
        {
            if (!payItemRecapControl.Visible)
            {
                // HandlePayItemRecapControlVisibleChanged refreshes the panel when it becomes
                // visible again, so skipping here loses nothing.
                return; // since controller does not implement IAutoRefreshControl, avoid the needless refresh
            }

            PayItem payItem = RegisterController.GetBusinessObjectFromRowHandle(mRegisterController.GridControl.PrimaryView, rowHandle) as PayItem;

            mPayItemRecapTreeController.SetPayItem(payItem);

            // Update floating panel title
            DockPanel dataBlockItemRecap = mDockManager.Panels[Data.View.DataBlocksPanes.Item_Recap];
            if (dataBlockItemRecap != null)
            {
                if (payItem != null)
                {
                    // Example title: the recap title, then a dash, then the pay item ID and
                    // description separated by a space.
                    dataBlockItemRecap.Text = UIContent.DataBlockItemRecapTitle + " - " + payItem.PayItemID + " " + payItem.Description;
                }
                else
                {
                    dataBlockItemRecap.Text = UIContent.DataBlockItemRecapTitle;
                }
            }
        }

        /// <summary>
        /// Refreshes only when the job's display currency itself had its Code changed; updates to
        /// other currencies or other fields are ignored.
        /// </summary>
        private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (IsAlive)
            {
                Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
                if (displayCurrency != null)
                {
                    bool foundUpdate = false;
                    // search for our currency
                    foreach (BusinessObjectUpdatedEventArgs argsItem in e.UpdatedArgsList)
                    {
                        if (object.Equals(displayCurrency, argsItem.UpdatedObject) &&
                            argsItem.Contains(CurrencyFactory.FIELD_Currencies_Code))
                        {
                            foundUpdate = true;
                            break;
                        }
                    }

                    if (foundUpdate)
                    {
                        // Null arguments pass the job check in
                        // HandleCurrentDisplayCurrencyChanged, so both recaps are refreshed.
                        HandleCurrentDisplayCurrencyChanged(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Null event args count as applying to this job; otherwise the event is ignored unless its
        /// JobCode matches this job's code.
        /// </summary>
        private void HandleCurrentDisplayCurrencyChanged(object sender,
            CurrentDisplayCurrencyChangedEventArgs e)
        {
            if (e != null && e.JobCode != mJob?.Code)
            {
                return;
            }

            RefreshPayItemRecapControl();
            UpdateProposalPrices();
        }

        private void HandleUnitOfMeasureViewModeUpdated(object sender,
            UnitOfMeasureViewModeUpdatedEventArgs e)
        {
            RefreshPayItemRecapControl();
        }

        // PRIVATE METHODS - PROPOSAL RECAP MEMBERS
        private void InitProposalRecapControl()
        {
            UpdateProposalPrices();

            // handle change in costs
            PayItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            PBSItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            PayItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);
            PBSItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleBusinessObjectsChanged);

            Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

            // The price and markup labels are registered with unit-cost precision in the display
            // currency, and the three margin labels with short-percent precision.
            DecimalPrecisionController.AddControl(proposalRecapControl.lblCurrentPrice, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblTargetPrice, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblForecastPrice, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblCurrentMarkup, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblTargetMarkup, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblForecastMarkup, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblCurrentMargin, DecimalPrecision.ShortPercent, FieldFormat.Percent);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblTargetMargin, DecimalPrecision.ShortPercent, FieldFormat.Percent);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblForecastMargin, DecimalPrecision.ShortPercent, FieldFormat.Percent);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblVariancePrice, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblVarianceMarkup, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
            DecimalPrecisionController.AddControl(proposalRecapControl.lblVarianceMargin, DecimalPrecision.UnitCost, FieldFormat.Currency, displayCurrency);
        }

        /// <summary>
        /// Recomputes the proposal recap with the same thread handling as
        /// RefreshPayItemRecapControl: off the GUI thread it queues one call once the handle
        /// exists, and on the GUI thread it clears the flag and does the work under mLock.
        /// </summary>
        private void UpdateProposalPrices()
        {
            if (!IsDisposed)
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    if (IsHandleCreated)
                    {
                        lock (mLock)
                        {
                            if (!mIsUpdateProposalPricesInvoked)
                            {
                                mIsUpdateProposalPricesInvoked = true;
                                GuiThreadInvoker.BeginInvoke(new MethodInvoker(UpdateProposalPrices));
                            }
                        }
                    }
                    
                }
                else
                {
                    lock (mLock)
                    {
                        mIsUpdateProposalPricesInvoked = false;
                        // The display currency is fetched on each run so a currency change is
                        // reflected.
                        Currency currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
                        DecimalPrecisionController.FormatInfo format = new DecimalPrecisionController.FormatInfo(DecimalPrecision.UnitCost, FieldFormat.Currency, currency);

                        // get some prices
                        double currentPrice = PayItemFactory.GetFactory().GetCurrentPrice(mJob, false);
                        // Target price comes from the job's predefined target price PBS item,
                        // using its billing total when the job prices with billing rates and its
                        // cost total otherwise.
                        PBSItem targetItem = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.TargetPrice);
                        double targetPrice = (mJob.IsPriceCalcUsingBillingRates) ? targetItem.TotalCostBilling : targetItem.TotalCost;
                        double forecastPrice = PayItemFactory.GetFactory().GetForecastPrice(mJob);


                        // get some markups
                        var currentMarkup = GetCurrentMarkup(mJob);
                        // Target markup comes from the predefined markup PBS item, with the same
                        // billing or cost choice as the target price.
                        PBSItem targetMarkupItem = PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.Markup);
                        var targetMarkup = (mJob.IsPriceCalcUsingBillingRates) ? targetMarkupItem.TotalCostBilling : targetMarkupItem.TotalCost;
                        var forecastMarkup = GetForecastMarkup(mJob, forecastPrice);


                        // take the correct number of decimal places into account
                        // this recreates a lot of the rounding that was occurring in the old version
                        currentPrice = Math.Round(currentPrice, AppConfiguration.Instance.CostSummaryPrecision);
                        targetPrice = Math.Round(targetPrice, AppConfiguration.Instance.CostSummaryPrecision);
                        forecastPrice = Math.Round(forecastPrice, AppConfiguration.Instance.CostSummaryPrecision);
                        // The price variance compares current with target price, while the markup
                        // variance below compares forecast with target markup.
                        var priceVariance = Math.Abs(currentPrice - targetPrice);


                        currentMarkup = Math.Round(currentMarkup, AppConfiguration.Instance.CostSummaryPrecision);
                        targetMarkup = Math.Round(targetMarkup, AppConfiguration.Instance.CostSummaryPrecision);
                        forecastMarkup = Math.Round(forecastMarkup, AppConfiguration.Instance.CostSummaryPrecision);
                        var markupVariance = Math.Abs(forecastMarkup - targetMarkup);

                        // Margins are markup as a percentage of price, with 0 when the price is 0;
                        // markup 100 on price 1000 gives 10.
                        var currentMargin = ((currentPrice == 0) ? 0 : (currentMarkup / currentPrice * 100));
                        var targetMargin = ((targetPrice == 0) ? 0 : (targetMarkup / targetPrice * 100));
                        var forecastMargin = ((forecastPrice == 0) ? 0 : (forecastMarkup / forecastPrice * 100));


                        // The rate comes from the target margin. Example: target margin 10 gives
                        // 0.1; with forecast price 1000 and forecast markup 80 the amount is (100
                        // - 80) / 0.9, about 22.22.
                        double ForecastMarginRate = targetMargin / 100;
                        double VarianceMarginRate = 0F;
                        try
                        {
                            VarianceMarginRate = ((ForecastMarginRate * forecastPrice) - forecastMarkup) / (1 - ForecastMarginRate);
                        }
                        catch
                        { VarianceMarginRate = 0; }
                        // The variance is shown as a positive amount regardless of which side is
                        // higher.
                        VarianceMarginRate = Math.Abs(VarianceMarginRate);

                        // set control text
                        proposalRecapControl.lblCurrentPrice.Text = format.Format(CurrencyValue.GetDisplayValue(currentPrice, currency));
                        proposalRecapControl.lblTargetPrice.Text = format.Format(CurrencyValue.GetDisplayValue(targetPrice, currency));
                        proposalRecapControl.lblForecastPrice.Text = format.Format(CurrencyValue.GetDisplayValue(forecastPrice, currency));
                        proposalRecapControl.lblVariancePrice.Text = format.Format(CurrencyValue.GetDisplayValue(priceVariance, currency));
                        proposalRecapControl.lblCurrentMarkup.Text = format.Format(CurrencyValue.GetDisplayValue(currentMarkup, currency));
                        proposalRecapControl.lblTargetMarkup.Text = format.Format(CurrencyValue.GetDisplayValue(targetMarkup, currency));
                        proposalRecapControl.lblForecastMarkup.Text = format.Format(CurrencyValue.GetDisplayValue(forecastMarkup, currency));
                        proposalRecapControl.lblVarianceMarkup.Text = format.Format(CurrencyValue.GetDisplayValue(markupVariance, currency));

                        // Margin labels are written with plain ToString, unlike the
                        // currency-formatted price and markup labels.
                        proposalRecapControl.lblCurrentMargin.Text = currentMargin.ToString();
                        proposalRecapControl.lblTargetMargin.Text = targetMargin.ToString();
                        proposalRecapControl.lblForecastMargin.Text = forecastMargin.ToString();
                        proposalRecapControl.lblVarianceMargin.Text = format.Format(
                            CurrencyValue.GetDisplayValue(VarianceMarginRate, currency));

                        // Current above target shows the Cut text and below shows the Add text;
                        // the markup and margin labels below apply the same rule to forecast
                        // against target.
                        if (currentPrice == targetPrice)
                        {
                            proposalRecapControl.lblPriceAddCut.Text = "";
                        }
                        else if (currentPrice > targetPrice)
                        {
                            proposalRecapControl.lblPriceAddCut.Text = UIContent.PayItemDialogLabelTextCut;
                        }
                        else
                        {
                            proposalRecapControl.lblPriceAddCut.Text = UIContent.PayItemDialogLabelTextAdd;
                        }

                        if (forecastMarkup == targetMarkup)
                        {
                            proposalRecapControl.lblMarkupAddCut.Text = "";
                        }
                        else if (forecastMarkup > targetMarkup)
                        {
                            proposalRecapControl.lblMarkupAddCut.Text = UIContent.PayItemDialogLabelTextCut;
                        }
                        else
                        {
                            proposalRecapControl.lblMarkupAddCut.Text = UIContent.PayItemDialogLabelTextAdd;
                        }

                        if (forecastMargin == targetMargin)
                        {
                            proposalRecapControl.lblMarginAddCut.Text = "";
                        }
                        else if (forecastMargin > targetMargin)
                        {
                            proposalRecapControl.lblMarginAddCut.Text = UIContent.PayItemDialogLabelTextCut;
                        }
                        else
                        {
                            proposalRecapControl.lblMarginAddCut.Text = UIContent.PayItemDialogLabelTextAdd;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to pay item, cost item and PBS item changes. Outside auto pricing, deletions or
        /// changes to total price, balanced total price, total cost or current markup recompute
        /// proposal prices; identity or currency changes refresh the item recap. Lock changes
        /// always resync the lock-all buttons.
        /// </summary>
        private void HandleBusinessObjectsChanged(BusinessObjectsChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            if (!mAutoPricing)
            {
                // Any deletion forces a proposal price update and skips the field scan, so a
                // deletion alone does not refresh the item recap.
                bool updateCosts = (e.DeletedArgsList.Count > 0);
                bool updatePayItemRecap = false;
                if (!updateCosts)
                {
                    // check if any updates given, including Total Price or Current Markup

                    // save iterations when we know we need to update
                    foreach (BusinessObjectUpdatedEventArgs argsItem in e.UpdatedArgsList)
                    {
                        if (argsItem.Contains(PayItemFactory.FIELD_PayItems_TotalPrice)
                            || argsItem.Contains(PayItemFactory.FIELD_PayItems_BalancedTotalPrice)
                            || argsItem.Contains(CostItemFactory.FIELD_CostItems_TotalCost) || argsItem.Contains(PayItemFactory.FIELD_PayItems_CurrentMarkup))
                        {
                            // A price or cost change needs both refreshes, so scanning stops at
                            // the first one found.
                            updateCosts = true;
                            updatePayItemRecap = true;
                            break;
                        }

                        // Description, ID or currency changes only need the item recap, and
                        // scanning continues in case a later item has a price change.
                        if (argsItem.Contains(PayItemFactory.FIELD_PayItems_Description) || argsItem.Contains(PayItemFactory.FIELD_PayItems_PayItemID) || argsItem.Contains(PayItemFactory.FIELD_PayItems_CurrencyUID))
                        {
                            updatePayItemRecap = true;
                        }
                    }
                }

                if (updateCosts)
                {
                    UpdateProposalPrices();
                }
                if (updatePayItemRecap)
                {
                    RefreshPayItemRecapControl();
                }
            }

            // Lock state changes are checked even during auto pricing and are queued to the GUI
            // thread to update the lock-all buttons.
            if (e.GetAffectedBusinessObjects(new[] { PayItemFactory.FIELD_PayItems_PriceLocked }, null).Any())
            {
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshLockAllPriceCheckboxState));
            }

            if (e.GetAffectedBusinessObjects(new[] { PayItemFactory.FIELD_PayItems_QuantityLocked }, null).Any())
            {
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshLockAllQuantityCheckboxState));
            }
        }

        /// <summary>
        /// Sums current markup over leaf pay items that are not suspended, so parent rows and
        /// suspended items add nothing.
        /// </summary>
        private double GetCurrentMarkup(Job job)
        {
            double totalCurrentMarkup = 0;
            // loop through each pay item
            foreach (PayItem payItem in PayItemFactory.GetFactory().GetBusinessObjects(job))
            {
                if (payItem.IsLeaf && !payItem.IsSuspended)
                {
                    totalCurrentMarkup += payItem.CurrentMarkup;
                }
            }

            return totalCurrentMarkup;
        }

        /// <summary>
        /// Forecast markup for the recap, worked out by the first enabled job option: scaled unit
        /// profits, or forecast price minus CBS total cost; with neither option on it is 0.
        /// </summary>
        private double GetForecastMarkup(Job job, double forecastPrice)
        {
            // initialize the result
            double markup = 0;

            // don't do any calculations if the property is disabled
            if (job.IsForecastProfitBasedOnCurrentUnitProfits)
            {
                // loop through each pay item
                foreach (PayItem payItem in PayItemFactory.GetFactory().GetBusinessObjects(job))
                {
                    if (payItem.IsLeaf && !payItem.IsSuspended)
                    {
                        // Only unit-cost payment methods scale by quantity; every other method
                        // keeps a ratio of 1.
                        double qtyRatio = 1;
                        // ensure that qty is not zero
                        if (payItem.PaymentMethod.TypeName == PaymentMethod.UnitCostTypeName)
                        {
                            // Example: forecast quantity 120 over pay quantity 100 gives 1.2, so a
                            // current markup of 50 contributes 60.
                            qtyRatio = payItem.OriginalForecastQuantity /
                                       payItem.OriginalPayQuantity;

                            // A ratio that IsBadValue rejects, such as one from a zero pay
                            // quantity, falls back to 1 so the item contributes its plain markup.
                            if (payItem.IsBadValue(qtyRatio))
                            {
                                // change qtyRatio to not break calculations
                                qtyRatio = 1;
                            }
                        }

                        markup += qtyRatio * payItem.CurrentMarkup;
                    }
                }
            }
            else if (job.IsForecastProfitBasedOnForecastPrice)
            {

                // Total cost uses billing rates when the job prices with billing rates, matching
                // the basis used for the target figures.
                markup = forecastPrice - CostItemFactory.GetFactory().GetCbsTotalCost(job,
                    job.IsPriceCalcUsingBillingRates);
            }

            return markup;
        }

        /// <summary>
        /// Loads the saved layout outside selection mode and titles the proposal recap panel with
        /// the job's readable code; row validation is suspended during loading and restored in
        /// finally.
        /// </summary>
        protected override void LoadLayout()
        {
            try
            {
                // avoid issues to display TimeSpan Editors on primary view when first loading layout, after inserting unfinished 
                // a new item
                mRegisterController.IsRowValidationSuspended = true;

                if (!IsSelectionModeActive)
                {
                    base.LoadLayout();


                    DockPanel dataBlockItemRecap = mDockManager.Panels[Data.View.DataBlocksPanes.ProposalRecap];
                    if (dataBlockItemRecap != null)
                    {
                        dataBlockItemRecap.Text = $"{UIContent.DataBlockProposalRecapTitle} - {mJob.ReadableCode}";
                    }
                }
            }
            finally
            {
                mRegisterController.IsRowValidationSuspended = false;
            }
        }

        /// <summary>
        /// Restores the default layout for this form.
        /// </summary>
        private void mnuResetLayout_Click(object sender, EventArgs e)
        {
            RestoreDefaultLayout();
        }

        /// <summary>
        /// Updates the Business Object property of <see cref="PayItem.PriceLocked"/> to opposite value of the current value of
        /// the lock all price checkbox.
        /// All that is really going on here is toggling all of the Pay Items' PriceLocked
        /// to the opposite of the <see cref="ActionEventArgs.ChosenControl"/>'s
        /// <see cref="ActionManager.GetCheckedStatus(object)"/>.
        /// </summary>
        /// <param name="sender">Event Sender.</param>
        /// <param name="e">Event args.</param>
        /// <seealso cref="HandleBusinessObjectsChanged"/>
        public void TogglePriceLocks_Click(object sender, ActionEventArgs e)
        {
            // must have editors closed to do this
            if (!RecurseCloseEditors())
                return;

            // get old value so we can toggle it
            bool checkStatus = JobServices.ActionManager.GetCheckedStatus(e.ChosenControl);
            // Menu items and toolbar buttons report the state before the click, so it is inverted;
            // for any other control the read state is used unchanged.
            if (e.ChosenControl is ToolStripMenuItem || e.ChosenControl is ToolStripButton)
            {
                checkStatus = !checkStatus;
            }
            // set the value in the core API
            PayItemFactory.GetFactory().SetAllPriceLock(mJob, checkStatus);
        }

        /// <summary>
        /// Updates the Business Object property of <see cref="PayItem.QuantityLocked"/> to opposite value of the current value of
        /// the lock all quantity checkbox.
        /// All that is really going on here is toggling all of the Pay Items' QuantityLocked
        /// to the opposite of the <see cref="ActionEventArgs.ChosenControl"/>'s
        /// <see cref="ActionManager.GetCheckedStatus(object)"/>.
        /// </summary>
        /// <param name="sender">Event Sender.</param>
        /// <param name="e">Event args.</param>
        /// <seealso cref="HandleBusinessObjectsChanged"/>
        public void ToggleQuantityLocks_Click(object sender, ActionEventArgs e)
        {
            // must have editors closed to do this
            if (!RecurseCloseEditors())
                return;

            // get old value so we can toggle it
            bool checkStatus = JobServices.ActionManager.GetCheckedStatus(e.ChosenControl);
            if (e.ChosenControl is ToolStripMenuItem || e.ChosenControl is ToolStripButton)
            {
                checkStatus = !checkStatus;
            }
            // set the value in the core API
            PayItemFactory.GetFactory().SetAllQuantityLock(mJob, checkStatus);
            // After locking all quantities, a bubble help names the ribbon path of this action so
            // the user can find where to unlock them.
            if (checkStatus)
            {
                var message = JobServices.AccessibleObject.GetRibbonPath(GetType(), e.Action);
                BubbleHelp.Show("ToggleQuantityLockNotification", string.Format(UIContent.PayItemDialogBubbleHelpQuantityLock, message, DefaultFormCaptions.PayItemDialog), this);
            }
        }

        /// <summary>
        /// Syncs the lock-all price button with the pay items; it is also queued from
        /// HandleBusinessObjectsChanged when price locks change.
        /// </summary>
        private void RefreshLockAllPriceCheckboxState()
        {
            RefreshLockAllCheckboxState(Actions.PayItemDialog.TogglePriceLocks, PayItemFactory.FIELD_PayItems_PriceLocked);
        }

        /// <summary>
        /// Used by name through a MethodInvoker when quantity locks change, as well as from OnLoad.
        /// </summary>
        [UsedImplicitly]
        private void RefreshLockAllQuantityCheckboxState()
        {
            RefreshLockAllCheckboxState(Actions.PayItemDialog.ToggleQuantityLocks, PayItemFactory.FIELD_PayItems_QuantityLocked);
        }

        /// <summary>
        /// Sets the lock-all button from the distinct lock values of the job's pay items: mixed or
        /// all locked gives checked; all unlocked or no pay items gives unchecked.
        /// </summary>
        private void RefreshLockAllCheckboxState(string actionId, string payItemProperty)
        {
            if (IsDisposed)
                return;

            var payItemLockStates = PayItemFactory.GetFactory().GetBusinessObjects(mJob).OfType<PayItem>()
                .Select(pi => pi.GetColumnBool(payItemProperty)).Distinct();

            // Two distinct values means some items are locked and some are not, which still shows
            // as checked.
            if (payItemLockStates.Count() == 2)
            {
                ActionManager.SetCheckStatus(actionId, true);
            }
            else if (payItemLockStates.Count() > 0 && payItemLockStates.First() == true)
            {
                ActionManager.SetCheckStatus(actionId, true);
            }
            else
            {
                ActionManager.SetCheckStatus(actionId, false);
            }
        }

        /// <summary>
        /// Resets the job's rounding precision through the pay item factory.
        /// </summary>
        private void mnuRoundingPrecision_Click(object sender, EventArgs e)
        {
            PayItemFactory.GetFactory().ResetRoundingPrecision(mJob);
        }

        /// <summary>
        /// Inverts the menu item's current check state, then applies it to the menu and saves it as
        /// the OverwriteLockedPrices preference used by later auto prices.
        /// </summary>
        private void mnuItemOverwriteLockedPrices_Click(object sender, ActionEventArgs e)
        {
            bool toggleValue = !((ToolStripMenuItem)((BusinessObjectActionEventArgs)e).ActionManager.GetMenuCommand(e.Action.Identifier)).Checked;

            ActionManager.SetCheckStatus(e.Action.Identifier, toggleValue);
            IsOverwriteLockedPrices = toggleValue;
        }

        /// <summary>
        /// Returns true straight away when no pay item price is locked; otherwise the result is the
        /// user's answer to the overwrite-locked-prices prompt.
        /// </summary>
        private bool ProcessLockedItemsDialog()
        {
            return !PayItemFactory.GetFactory().IsAnyPayItemPriceLocked(mJob) || BusinessObjectManager.Instance.GetConfirmationFromUser("ConfirmPayItemPriceLocked2", UIContent.PayItemDialogPromptOverwriteLockedPrices, null, true, true);
        }

        /// <summary>
        /// Runs the recap refresh postponed by HandlePayItemRecapControlSelectionChanged, clearing
        /// the flag first so it runs once.
        /// </summary>
        private void HandleEndUpdateCompleted(object sender, EventArgs e)
        {
            if (mNeedsRefresh)
            {
                mNeedsRefresh = false;
                RefreshPayItemRecapControl();
            }
        }

        /// <summary>
        /// Catches up on refreshes skipped while the recap panel was hidden.
        /// </summary>
        private void HandlePayItemRecapControlVisibleChanged(object sender, EventArgs e)
        {
            if (payItemRecapControl.Visible)
            {
                RefreshPayItemRecapControl();
            }
        }

        /// <summary>
        /// Scenario handlers are detached only when comparisons are still on, because
        /// SetAlternateScenariosVisible already removed them when they were turned off; the dock
        /// manager is disposed and cleared before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && mIsViewAlternateScenarios)
            {
                AlternateScenarioFactory.GetFactory().ActiveScenarioChanged -= HandleScenariosChanged;
                AlternateScenarioFactory.GetFactory().PricedScenariosChanged -= HandleScenariosChanged;
                AlternateScenarioFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleAlternateScenariosChanged);
            }

            if (disposing)
            {
                mDockManager.Dispose();
                mDockManager = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Once the original budget is established, Data menu actions, Tools menu actions other
        /// than activating an alternate scenario, and the auto-price commands are disabled. The
        /// OverwriteLockedPrices action is also re-checked from the saved preference each time it
        /// is evaluated.
        /// </summary>
        public override bool IsActionEnabled(SecurityServices.Action action, ActionEventArgs e)
        {
            var isActionEnabled = base.IsActionEnabled(action, e);
            if (isActionEnabled && mJob.IsOriginalBudgetEstablished)
            {
                if (action.ParentIdentifier == Actions.Menu.Data || 
                    (action.ParentIdentifier == Actions.Menu.Tools && action.Identifier != Actions.PayItemDialog.ActivateAlternateScenario))
                {
                    isActionEnabled = false;
                    return isActionEnabled;
                }
            }

            if (isActionEnabled && mJob.IsOriginalBudgetEstablished)
            {
                if (action.Identifier == "DirectCost" ||
                    action.Identifier == "BalancedBid" ||
                    action.Identifier == "BalancedHitTarget" ||
                    action.Identifier == "BalancedUnitPrice" ||
                    action.Identifier == "UnBalancedHitTarget" ||
                    action.Identifier == "Custom")
                {
                    isActionEnabled = false;
                    return isActionEnabled;
                }
            }
            
            // Reached only while the action is still enabled or no budget rule applied, so the
            // menu check keeps matching the saved preference.
            if (action.Identifier == "OverwriteLockedPrices")
            {
                ActionManager.SetCheckStatus(action.Identifier, IsOverwriteLockedPrices);
            }

            return isActionEnabled;
        }

        protected override bool ShowSelectionModeInvalidChoices => true;

        /// <summary>
        /// Opens price category configuration for this job; resulting changes come back through
        /// HandlePriceCategoriesChanged.
        /// </summary>
        private void HandleConfigurePriceCategories(object sender, ActionEventArgs e)
        {
            PriceCategoryDialog.HandleConfigurePriceCategories(mJob);
        }

        /// <summary>
        /// Price category changes are queued to the GUI thread and rebuild the columns as if not in
        /// the price category view, so existing positions are kept except for newly added
        /// categories.
        /// </summary>
        private void HandlePriceCategoriesChanged(BusinessObjectsChangedEventArgs arg)
        {
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(() => UpdatePriceCategoryColumns(false)));
        }

        /// <summary>
        /// Rebuilds price-category columns: updates the visible category count used by
        /// IsColumnHidden, builds the 60 slot definitions once, rebuilds the grid columns, updates
        /// captions, and moves columns into place after an anchor column.
        /// </summary>
        private void UpdatePriceCategoryColumns(bool isPriceCategoryView)
        {
            if (!IsAlive)
            {
                return;
            }

            int oldPriceCategoryVisibleCount = mPriceCategoryVisibleCount;
            // Read before RebuildColumns because IsColumnHidden uses it to hide slots beyond the
            // current category count.
            mPriceCategoryVisibleCount = PriceCategoryFactory.GetFactory().GetBusinessObjectsCount(mJob);

            // Create ColumnInfo list once
            if (mPriceCategoryColumnInfos == null)
            {
                // Six measure fields for each of 10 category slots give 60 column definitions,
                // named with an underscore, the field, an at sign and the slot index.
                string[] priceCategoryMeasureFields = { PayItem.TOP_LEVEL_CATEGORY_ASSIGNED, PayItem.TOP_LEVEL_CATEGORY_DISTRIBUTED, PayItem.TOP_LEVEL_CATEGORY_MARKUP,
                    PayItem.TOP_LEVEL_CATEGORY_MARKUP_PERCENT, PayItem.TOP_LEVEL_CATEGORY_BALANCED_TOTAL_PRICE, PayItem.TOP_LEVEL_CATEGORY_CURRENT};
                mPriceCategoryColumnInfos = new List<ColumnInfo>();
                for (int index = 0; index < 10; index++)
                {
                    foreach (var field in priceCategoryMeasureFields)
                    {
                        mPriceCategoryColumnInfos.Add(PayItemFactory.GetFactory().GetColumnInfo(string.Format("_{0}@{1}", field, index)));
                    }
                }
            }

            try
            {
                gridPayItems.BeginUpdate();

                GridColumn anchorColumn = null;
                // In the price category view the columns follow Balanced Total Price; otherwise
                // they move only when categories were added, starting after the last visible
                // category column.
                if (isPriceCategoryView)
                {
                    // Start right after Balanced Total Price
                    anchorColumn = gridPayItems.PrimaryView.Columns[PayItemFactory.FIELD_PayItems_BalancedTotalPrice];
                }
                else if (mPriceCategoryVisibleCount > oldPriceCategoryVisibleCount)
                {
                    // Apparently new price categories added, so start right after last visible price category column
                    anchorColumn =
                        gridPayItems.PrimaryView.VisibleColumns.Cast<GridColumn>().LastOrDefault(col => col.FieldName.StartsWith("_TopLevelCategory") && col.Visible);
                }

                // Rebuild columns using updated column infos
                mRegisterController.RebuildColumns(gridPayItems.PrimaryView, PayItemFactory.GetFactory());
                // Without a visible anchor, positioning starts at the end of the visible columns.
                int visibleIndex = (anchorColumn != null) && anchorColumn.Visible
                    ? anchorColumn.VisibleIndex + 1
                    : gridPayItems.PrimaryView.VisibleColumns.Count;
                foreach (var info in mPriceCategoryColumnInfos)
                {
                    GridColumn column = gridPayItems.PrimaryView.Columns[info.mColumnName];
                    if (column != null)
                    {
                        bool bestFit = false;
                        // Add summary captions
                        string displayName = PayItemFactory.GetFactory().GetCaption(mJob, info.mColumnName);
                        if (column.Caption != displayName)
                        {
                            column.Caption = displayName;
                        }

                        // Order columns
                        if (isPriceCategoryView || (anchorColumn != null && info.mIndex >= oldPriceCategoryVisibleCount))
                        {
                            column.VisibleIndex = visibleIndex++;
                            bestFit = true;
                        }

                        if (bestFit)
                        {
                            column.BestFit();
                        }
                    }
                }
            }
            finally
            {
                // EndUpdate is in finally so the grid leaves update mode even if the rebuild
                // throws.
                gridPayItems.EndUpdate();
            }
        }
    }
}
