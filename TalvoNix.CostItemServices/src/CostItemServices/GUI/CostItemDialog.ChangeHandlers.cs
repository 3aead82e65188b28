/*
 * Handles the cost item dialog's reactions to user toggles, to edits in the resource cost
 * breakdown and to change notifications from the job's business object factories. The billing view
 * and the two delta-highlight options are each saved as a user preference and then pushed to the
 * grids, controllers and docking tab colours that display them. Edits made in the breakdown become
 * background work requests that carry a task name, which names the old value when the job tracks
 * changes. Factory notifications may arrive on another thread; each handler re-posts itself to the
 * GUI thread, works out which parts of the form are affected and refreshes only those.
 * HandleFormAboutToClose detaches every subscription so the closed dialog no longer receives these
 * callbacks.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClosedXML.Excel;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using JetBrains.Annotations;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using static TalvoNix.UtilityServices.Configuration.LogManager;
using static System.FormattableString;
using Color = System.Drawing.Color;

namespace TalvoNix.CostItemServices.GUI
{
    // ReSharper disable once UnusedMember.Global
    public partial class CostItemDialog : CostItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord
    {
        private void HandleToggleShowBilling(object sender, ActionEventArgs args)
        {
            // The new state is the inverse of the current billing view setting. It is applied to
            // the menu check, saved as a preference and then used to rebuild the summary columns
            // and the plug.
            var toggledOn = !GetIsBillingViewEnabled();
            ActionManager.SetCheckStatus(args.Action.Identifier, toggledOn);
            UserPreferences.SaveUserPreference(UserPrefViewBillling, toggledOn.ToString());

            UpdateCostSummaryColumns();
            UpdatePlug();
        }

        private void HandleToggleShowEmploymentDeltaInfo(object sender, BusinessObjectActionEventArgs e)
        {
            // The current state is read from the menu item's Checked flag, so the menu command
            // must be a ToolStripMenuItem or the cast throws InvalidCastException.
            var toggledOn = !((ToolStripMenuItem) e.ActionManager.GetMenuCommand(e.Action.Identifier)).Checked;
            ActionManager.SetCheckStatus(e.Action.Identifier, toggledOn);
            UserPreferences.SaveUserPreference(UserPrefEmploymentDeltaInfoVisible, toggledOn.ToString());

            // The new flag is pushed to each employment view in turn: the register's style
            // controller, the breakdown controller and a relayout of its tree, the setup controls,
            // and finally the docking tab colours.
            mEmploymentRegisterController.StyleController.Reset();
            mResourceBreakdownController.DeltaInfoIsVisible = toggledOn;
            mResourceCostBreakdownControl.treeListEx1.LayoutChanged();
            mEmploymentSetupController.UpdateControls();
            RefreshEmploymentTabColors(toggledOn);
        }

        private void HandleToggleShowCostItemDeltaInfo(object sender, BusinessObjectActionEventArgs e)
        {
            var toggledOn = !((ToolStripMenuItem) e.ActionManager.GetMenuCommand(e.Action.Identifier)).Checked;
            ActionManager.SetCheckStatus(e.Action.Identifier, toggledOn);
            UserPreferences.SaveUserPreference(UserPrefCostItemDeltaInfoVisible, toggledOn.ToString());

            // Updating the controls re-runs HandleCostItemSetupCustomizeControlStyle, which reads
            // the preference saved just above.
            mDialogController.UpdateControls();
            RefreshCostItemTabColors(toggledOn);
        }

        /// <summary>
        /// Both visibility getters read the saved preference and pass true to IsCheckedByDefault
        /// with the key. Every style and tab-colour handler below consults them, so a toggle takes
        /// effect on the next repaint or refresh.
        /// </summary>
        private bool GetIsEmploymentDeltaInfoVisible()
        {
            return UserPreferences.IsCheckedByDefault(UserPrefEmploymentDeltaInfoVisible, true);
        }

        private bool GetIsCostItemDeltaInfoVisible()
        {
            return UserPreferences.IsCheckedByDefault(UserPrefCostItemDeltaInfoVisible, true);
        }

        private void RefreshEmploymentTabColors()
        {
            RefreshEmploymentTabColors(GetIsEmploymentDeltaInfoVisible());
        }

        private void RefreshEmploymentTabColors(bool visible)
        {
            // Both flags stay false when visible is false, so the two tabs get Color.Empty and
            // lose their highlight.
            var browseDelta = false;
            var resDelta = false;

            if (visible)
            {
                // Only ResourceEmployment entries count; other employment types among the
                // selection never colour a tab. For example, with two selected resources where
                // only one has a cost delta, the setup tab is cleared and the breakdown tab is
                // coloured.
                var resources = GetSelectedEmployments(true).OfType<ResourceEmployment>().ToList();
                browseDelta = resources.Any(re => re.IsEmploymentSetupDelta);
                resDelta = resources.Any(re => re.IsEmploymentCostDelta);
            }

            SetDockingTabColor("Employment Setup", browseDelta ? Variation.ColorADJ : Color.Empty);
            SetDockingTabColor("Resource Cost Breakdown", resDelta ? Variation.ColorADJ : Color.Empty);
        }

        private void RefreshCostItemTabColors()
        {
            RefreshCostItemTabColors(GetIsCostItemDeltaInfoVisible());
        }

        private void RefreshCostItemTabColors(bool visible)
        {
            var delta = false;
            if (visible)
            {
                // One delta cost item among those being edited is enough to colour the setup tab.
                delta = CostItems.Cast<CostItem>().Any(c => c.IsDelta);
            }

            SetDockingTabColor("Cost Item Setup", delta ? Variation.ColorADJ : Color.Empty);
        }

        private void SetDockingTabColor(string id, Color color)
        {
            // A missing panel, or one that is not a CustomDockPanel, is ignored silently. The
            // colour is assigned only when it differs from the current one.
            if (mDockManager.Panels[id] is CustomDockPanel panel &&
                panel.TabColor != color)
            {
                panel.TabColor = color;
            }
        }

        private void HandleEmploymentCustomizeDisplayStyle(object sender, GridCellStyleController.CustomizeDisplayStyleEventArgs e)
        {
            if (GetIsEmploymentDeltaInfoVisible())
            {
                // The delta style is added only when the row is an Employment, a column is
                // present, the employment is marked as a delta, and that column's field is one of
                // its changed fields. The |= keeps any style flags that other handlers have
                // already set.
                if (e.Row is Employment emp && e.Column != null &&
                    emp.IsDelta && emp.GetFieldIsDelta(e.Column.FieldName))
                {
                    e.Style |= DisplayStyle.CostItemDelta;
                }
            }
        }

        private void HandleEmploymentSetupCustomizeControlStyle(object sender, CustomizeControlStyleEventArgs e)
        {
            // Several records can be bound to one control at once. If any one of them has a delta
            // on the bound property, the control is styled as a delta.
            if (GetIsEmploymentDeltaInfoVisible() &&
                e.BusinessObjects.Any(bo => bo.IsDelta && bo.GetFieldIsDelta(e.Binding.mPropertyInfo.Name)))
            {
                e.Style |= DisplayStyle.CostItemDelta;
            }
        }

        private void HandleCostItemSetupCustomizeControlStyle(object sender, CustomizeControlStyleEventArgs e)
        {
            if (GetIsCostItemDeltaInfoVisible() &&
                e.BusinessObjects.Any(bo => bo.IsDelta && bo.GetFieldIsDelta(e.Binding.mPropertyInfo.Name)))
            {
                e.Style |= DisplayStyle.CostItemDelta;
            }
        }

        private void HandleCostItemSetupControlsUpdated(object sender, EventArgs e)
        {
            // Controls are updated after records load or change, so the tab colour is recomputed
            // from the cost items in their current state.
            RefreshCostItemTabColors();
        }

        private void HandleFormAboutToClose(object sender, EventArgs e)
        {
            // The layout is saved before anything is detached, while the controls still hold their
            // state.
            SaveLayout();

            // These events live on application-wide singletons and on a static class. They keep a
            // reference to this dialog and keep calling it until they are removed.
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= mCurrentDisplayCurrencyChangedHandler;
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated -= UnitOfMeasureViewModeUpdatedHandler;
            InputController.Instance.InputControlInfoRequested -= mInputControlEventHandler;
            InputController.Instance.InputStatusChanged -= mInputStatusChangedEventHandler;
            Variation.CustomColorsChanged -= HandleCustomColorsChanged;

            var costItems = CostItems;
            if (costItems != null)
            {
                // Each employment of each cost item had CostsUpdatedHandler attached, so the same
                // nested walk is needed to detach it. The null check skips this when no cost items
                // were ever set.
                foreach (CostItem c in costItems)
                {
                    foreach (Employment emp in GetEmployments(c))
                    {
                        emp.CostsUpdated -= CostsUpdatedHandler;
                    }
                }
            }

            // The factory subscriptions are keyed by job, so they are removed with the same mJob
            // they were registered with.
            JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
            CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, CostItemsChangedHandler);
            EmploymentFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, EmploymentsChangedHandler);
            CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, CurrenciesUpdatedHandler);

            ((ActionManager)ActionManager).IsActionVisible -= HandleIsActionVisible;

            mDialogController.FormAboutToClose -= FormAboutToCloseHandler;
            mDialogController.BusinessObjectsSet -= BusinessObjectsSetHandler;
            mDialogController.CustomizeControlStyle -= HandleCostItemSetupCustomizeControlStyle;
            mDialogController.ControlsUpdated -= HandleCostItemSetupControlsUpdated;

            // The breakdown controller may not exist. When it does, clearing its handler stops it
            // from calling HandleCostChanged on this dialog.
            if (mResourceBreakdownController != null)
            {
                mResourceBreakdownController.CostChangedHandler = null;
            }

            // The detail view is optional. The employment grid's primary view is always cast to
            // ColumnView to detach the same two handlers.
            if (DetailView != null)
            {
                DetailView.SelectionChanged -= SelectionChangedHandler;
                DetailView.FocusedRowChanged -= FocusedRowChangedHandler;
            }

            var gridView = (ColumnView) gridEmployment.PrimaryView;
            gridView.SelectionChanged -= SelectionChangedHandler;
            gridView.FocusedRowChanged -= FocusedRowChangedHandler;

            headerMain.lkupCostSource.GotFocus -= LookUpEditGotFocusHandler;
            headerMain.lkupUM.GotFocus -= LookUpEditGotFocusHandler;

            tlCostSummary.GetNodeDisplayValue -= NodeDisplayHandler;
            tlCostSummary.NodeCellStyle -= CellStyleHandler;
            tlCostSummary.CellValueChanged -= CellValueChangedHandler;
            tlCostSummary.FocusedNodeChanged -= FocusedNodeChangedHandler;
            tlCostSummary.MouseMove -= CostItemGUIUtils.MouseOverHandler;

            tlPlug.GetNodeDisplayValue -= NodeDisplayHandler;
            tlPlug.CellValueChanged -= CellValueChangedHandler;
            tlPlug.FocusedNodeChanged -= FocusedNodeChangedHandler;
            tlPlug.MouseMove -= CostItemGUIUtils.MouseOverHandler;
            tlPlug.CustomNodeCellEdit -= HandlePlugCustomNodeCellEdit;

            gridEmployment.MouseMove -= CostItemGUIUtils.MouseOverHandler;

            gridEmployment.ViewLoaded -= HandleEmploymentGridViewLoaded;

            // The stored delegate fields are cleared only after all the unsubscriptions above,
            // which go through the matching handler members, have finished.
            mFormAboutToCloseHandler = null;
            mCostItemsChangedHandler = null;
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
        }

        public void HandleCostChanged(object sender, CostChangedEventArgs args)
        {
            // Breakdown edits apply only with a single record and only when they come from this
            // dialog's own breakdown controller; anything else is ignored.
            if (mIsMultiselect || sender != mResourceBreakdownController)
            {
                return;
            }

            var employments = GetSelectedResourceEmployments(true);
            // With no selected resource employments, nothing is queued and the record is not
            // marked dirty.
            if (employments == null || employments.Count == 0)
            {
                return;
            }

            var scale = args.Scale;
            if (args.CostCategory != null)
            {
                // A cost category means a unit cost cell was edited. isRate is false here, so the
                // task name formats each employment's old value in its own currency.
                var categoryIndex = args.CostCategory.Index;
                var val = args.NewCost;

                var taskName = GenerateEmploymentCostsTaskName(args.ColumnName, employments, categoryIndex, scale, val, false);
                // The work method is looked up by name through nameof. The object array must match
                // its parameters in order: job, employments, scale, category index and value.
                BusinessObjectFactory.RequestWork(mDialogController.JobArray, GetType(), nameof(SetEmploymentCostsWork), false, false, taskName, new object[] { mJob, employments, scale, categoryIndex, val });
            }
            else
            {
                // Without a category, the edited column is mapped to a billing driver. An
                // unrecognised column gives None, and then no work is queued, though the record is
                // still marked dirty below.
                var driver = BillingRateUtil.GetDriver(args.ID);
                if (driver != BillingInfoDrivers.None)
                {
                    var taskName = GenerateEmploymentBillingRatesTaskName(args.ColumnName, employments, driver, scale, args.NewCost);
                    // The argument order here matches SetEmploymentBillingRatesWork: job,
                    // employments, scale, driver and new value.
                    BusinessObjectFactory.RequestWork(mDialogController.JobArray, GetType(), nameof(SetEmploymentBillingRatesWork), false, false, taskName, new object[] { mJob, employments, scale, driver, args.NewCost });
                }
            }

            // The record is marked dirty right away, while the requested work has only been
            // queued.
            mDialogController.SetRecordDirty();
        }

        private string GenerateEmploymentBillingRatesTaskName(string fieldName, ArrayList employments, BillingInfoDrivers driver, int scale, double value)
        {
            // When the job is not tracking changes, a fixed generic name is used and no old value
            // is looked up.
            if (!mJob.IsTrackingChanges)
            {
                return "Set Employed Resource Billing Rate";
            }

            const string category = "Resource Cost Breakdown";

            // Only the first employment supplies the old value and the cost item, so the name
            // describes a single item even when several are selected. That element must be a
            // ResourceEmployment or the cast throws.
            ResourceEmployment emp = (ResourceEmployment) employments[0];
            double oldValue = GetOldEmploymentBillingRateValue(emp, driver, scale);

            IFormatProvider formatProvider;
            // The flag passed to GetFormatString is true only for MarkupPercent, the one driver
            // whose value is a percentage and not an amount.
            string formatString = GetFormatString(employments, driver == BillingInfoDrivers.MarkupPercent, out formatProvider);
            return GenerateFormattedTaskNameForOneCostItem(emp.CostItem, category, fieldName, BillingRateUtil.GetCaption(driver), value, oldValue, formatProvider, formatString);
        }

        private double GetOldEmploymentBillingRateValue(ResourceEmployment emp, BillingInfoDrivers driver, int scale)
        {
            // Rate and MarkupAmount are read as display-normalised values for the employment.
            // MarkupPercent is returned as stored. Any other driver yields 0.0.
            var val = 0.0;
            if (driver == BillingInfoDrivers.Rate)
            {
                val = emp.GetBillingRate(scale).Value.GetNormalValue(emp, ViewDependentValueType.Display);
            }
            else if (driver == BillingInfoDrivers.MarkupPercent)
            {
                val = emp.GetBillingRateMarkupPercent(scale);
            }
            else if (driver == BillingInfoDrivers.MarkupAmount)
            {
                val = emp.GetBillingRateMarkup(scale).Value.GetNormalValue(emp, ViewDependentValueType.Display);
            }

            return val;
        }

        [UsedImplicitly]
        protected static void SetEmploymentBillingRatesWork(Job job, ArrayList employments, int scale, BillingInfoDrivers driver, double newValue)
        {
            // The begin and end batch calls bracket all the employments, so the factory treats the
            // changes as one batch for the job.
            EmploymentFactory.GetFactory().BeginBatchOperation(job);
            // OfType skips anything that is not a ResourceEmployment. After each value is set,
            // UpdateIsDelta recomputes the delta flag that the highlighting reads.
            foreach (ResourceEmployment e in employments.OfType<ResourceEmployment>())
            {
                e.SetDisplayedBillingInfo(scale, driver, newValue);
                e.UpdateIsDelta();
            }

            EmploymentFactory.GetFactory().EndBatchOperation(job);
        }

        private string GenerateEmploymentCostsTaskName(string fieldName, ArrayList employments, int categoryIndex, int scale, double value, bool isRate)
        {
            if (!mJob.IsTrackingChanges)
            {
                return "Set Employed Resource Cost";
            }

            const string category = "Resource Cost Breakdown";
            // taskName starts empty, and exactly one of the two branches below assigns it.
            string taskName = "";

            IFormatProvider formatProvider;
            string formatString = GetFormatString(employments, isRate, out formatProvider);

            // For a single employment, its old value goes straight into the task name.
            if (employments.Count == 1)
            {
                var oldValue = GetOldEmploymentCost((Employment) employments[0], scale, categoryIndex);
                taskName = GenerateFormattedTaskNameForOneCostItem(category, fieldName, categoryIndex, value, oldValue, formatProvider, formatString);
            }
            else
            {
                // For several employments, each one's display text and old value go on their own
                // block, separated by "\r\r", and the block is passed as a single string.
                StringBuilder sb = new StringBuilder();
                foreach (Employment e in employments)
                {
                    var oldValue = GetOldEmploymentCost(e, scale, categoryIndex);
                    // The rate path uses the shared format string. The other path builds a
                    // Calculated-precision number format from each employment's displayed
                    // currency, so two employments in different currencies are each shown in their
                    // own.
                    if (isRate)
                    {
                        sb.AppendFormat("{0}    Old Value {1}\r\r", e, oldValue.ToString(formatString));
                    }
                    else
                    {
                        IFormatProvider mFormatProvider;
                        string mFormat = DecimalPrecisionController.GetFormatString(DecimalPrecision.Calculated, FieldFormat.Number, e.DisplayedCurrency, out mFormatProvider);
                        sb.AppendFormat("{0}    Old Value {1}\r\r", e, string.Format(mFormatProvider, mFormat, oldValue));
                    }
                }

                taskName = GenerateFormattedTaskNameForManyCostItems(category, fieldName, categoryIndex, value, sb.ToString(), formatProvider, formatString);
            }

            return taskName;
        }

        private double GetOldEmploymentCost(Employment employment, int scale, int categoryIndex)
        {
            // The unit cost for the given scale and category is converted to its display value for
            // the employment, which matches what the breakdown shows.
            return employment.GetUnitCost(scale, categoryIndex).Value.GetNormalValue(employment, ViewDependentValueType.Display);
        }

        private void RefreshResourceCosts()
        {
            // The breakdown is redrawn first, then the employment grid is repainted.
            mResourceBreakdownController.DisplayCosts();
            InvalidateEmploymentGrid();
        }

        private void InvalidateEmploymentGrid()
        {
            // if the form is not alive, there's no need to refresh
            if (IsAlive && !gridEmployment.IsDisposed)
            {
                // On the GUI thread the grid is invalidated directly.
                if (!GuiThreadInvoker.InvokeRequired)
                {
                    gridEmployment.Invalidate();
                    return;
                }

                // Off the GUI thread, the method posts itself back, which repeats the alive and
                // disposed checks on the GUI thread. Nothing is posted until the grid's window
                // handle exists.
                if (gridEmployment.IsHandleCreated)
                {
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(InvalidateEmploymentGrid));
                }
            }
        }

        [UsedImplicitly]
        protected static void SetEmploymentCostsWork(Job job, ArrayList employments, int scale, int categoryIndex, double newValue)
        {
            // This mirrors SetEmploymentBillingRatesWork, but here every element is cast to
            // Employment with no filtering, so a non-Employment entry throws.
            EmploymentFactory.GetFactory().BeginBatchOperation(job);
            foreach (Employment e in employments)
            {
                // Each employment gets the same value for this scale and category, and its delta
                // flag is recomputed afterwards.
                e.SetDisplayedUnitCost(scale, categoryIndex, newValue);
                e.UpdateIsDelta();
            }

            EmploymentFactory.GetFactory().EndBatchOperation(job);
        }

        private void HandleLookUpEditGotFocus(object sender, EventArgs e)
        {
            // we have to explicitly close the editor, 
            // otherwise the LookUpEdit will stay open if 
            // the dropdown is open when the user tabs into it
            if (tlCostSummary.ActiveEditor != null)
            {
                tlCostSummary.CloseEditor();
            }

            if (tlPlug.ActiveEditor != null)
            {
                tlPlug.CloseEditor();
            }
        }

        private void HandleCostItemsChanged(BusinessObjectsChangedEventArgs e)
        {
            // if the form is not alive, there's no need to refresh
            if (IsAlive)
            {
                // Off the GUI thread, the same arguments are re-posted through the stored delegate
                // and the method returns. All the work below then runs on the GUI thread.
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(CostItemsChangedHandler, e);
                    return;
                }

                // in some cases the dialog is not completely closed yet but its content (e.g. tlCostSummary) are already disposed
                if (tlCostSummary.IsDisposed)
                {
                    return;
                }

                // The list of items being edited is captured once, so every updated object in this
                // batch is compared against the same list.
                CostItem curCurCostItem = CostItem;
                ArrayList curCostItems = CostItems;

                bool costSourceChanged, totalCostChanged, umChanged, hoursChanged, totalHoursChanged, isLeafChanged, parentChanged, suspendedChanged, usePeriodQuantitiesChanged;
                bool wbsCodeChanged;
                bool formNeedsRefresh;

                costSourceChanged = totalCostChanged = umChanged = hoursChanged = totalHoursChanged = isLeafChanged = parentChanged = suspendedChanged = usePeriodQuantitiesChanged = false;
                // Only formNeedsRefresh decides whether any refresh runs at all. The other flags
                // pick which refreshes run.
                wbsCodeChanged = true;
                formNeedsRefresh = false;

                foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
                {
                    // Updates fall into three cases: items being edited, their superior or
                    // top-level items, and the merge source during a merge preview. Updates to any
                    // other cost item are ignored.
                    if (updatedArgs.UpdatedObject is CostItem updatedCostItem)
                    {
                        if (curCostItems.Contains(updatedCostItem))
                        {
                            if (updatedArgs.Contains(nameof(CostItem.CostSourceUID)))
                            {
                                costSourceChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.TotalCost)) ||
                                updatedArgs.Contains(nameof(CostItem.UnitCost)))
                            {
                                totalCostChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.UnitOfMeasureUID)))
                            {
                                umChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.Hours)))
                            {
                                hoursChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.ManHoursSummary)) ||
                                updatedArgs.Contains(nameof(CostItem.EquipHoursSummary)))
                            {
                                totalHoursChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.IsLeaf)))
                            {
                                isLeafChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.ParentUID)))
                            {
                                parentChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.IsSuspended)))
                            {
                                suspendedChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.UsePeriodQuantities)))
                            {
                                usePeriodQuantitiesChanged = true;
                                // The default cost curve control depends on period quantities, so
                                // it is updated as soon as the change is seen.
                                mDialogController.UpdateControl(nameof(CostItem.DefaultCostCurveUID));
                            }

                            if (updatedArgs.Contains(nameof(CostItem.WbsCode)))
                            {
                                wbsCodeChanged = true;
                            }

                            // Any update to an item being edited triggers the common refreshes
                            // below, even when none of the specific properties changed.
                            formNeedsRefresh = true;
                        }
                        else if (mSuperiorCostItems.Contains(updatedCostItem) || mTopLevelCostItems.Contains(updatedCostItem))
                        {
                            // For superior and top-level items, only the leaf and parent flags are
                            // recorded, and formNeedsRefresh is not set. These flags are acted on
                            // only if an item being edited also changed in the same batch.
                            if (updatedArgs.Contains(nameof(CostItem.IsLeaf)))
                            {
                                isLeafChanged = true;
                            }

                            if (updatedArgs.Contains(nameof(CostItem.ParentUID)))
                            {
                                parentChanged = true;
                            }
                        }
                        else if (mIsMergePreview && updatedCostItem == MergeSourceCostItem)
                        {
                            // If the merge source's subordinates no longer validate, the error is
                            // logged and the dialog is closed. The rest of the batch is then not
                            // processed.
                            if (!MergeUtil.ValidateMergeSubordinates(updatedCostItem, out var addedSubordinates))
                            {
                                Log(Level.Error, "Unable to merge cost items");
                                Close();
                                return;
                            }

                            // refreshing current cost must be done before refreshing contractor quote summary because the new code uses the current cost item cost to
                            // determine which column in the unit rate break down to color orange for the given quote.
                            RefreshCurrentCost();
                            RefreshDifference();
                            // The cancel prompt is shown only when the source's unit cost or total
                            // cost has changed.
                            if (updatedArgs.IsChanged(nameof(CostItem.UnitCost)) || updatedArgs.IsChanged(nameof(CostItem.TotalCost)))
                            {
                                PromptCancelMergeCostItemChanged();
                            }
                        }
                    }
                }

                if (mIsMergePreview)
                {
                    // If the merge source itself is deleted during a preview, the preview cannot
                    // continue, so the dialog closes.
                    foreach (BusinessObjectDeletedEventArgs obj in e.DeletedArgsList)
                    {
                        if (obj.DeletedObject is CostItem deletedCostItem &&
                            deletedCostItem == MergeSourceCostItem)
                        {
                            Close();
                            return;
                        }
                    }
                }

                if (formNeedsRefresh)
                {
                    // Each refresh below runs only for its own flag. A unit of measure change is
                    // acted on only when the current item still has a unit of measure.
                    if (costSourceChanged && CostItem.CostSource != null)
                    {
                        SetCostSourceTabImages();
                    }

                    if (totalCostChanged)
                    {
                        UpdateCostSummary();
                        if (CostItem.IsMergePreview)
                        {
                            RefreshCosts();
                        }
                    }

                    if (umChanged && CostItem.UnitOfMeasure != null)
                    {
                        mProductionControlHelper.UpdateProduction();
                    }

                    // Production indicators depend on both the unit of measure and the hours, so
                    // either change refreshes them.
                    if ((umChanged && CostItem.UnitOfMeasure != null) || hoursChanged)
                    {
                        mProductionControlHelper.UpdateProductionIndicators();
                    }

                    if (totalHoursChanged)
                    {
                        mProductionControlHelper.UpdateProductivityFactorIndicators();
                    }

                    if (isLeafChanged)
                    {
                        headerMain.txtCbsCode.Refresh();
                        headerMain.txtCbsCodeParent.Refresh();
                        headerMain.txtCbsCodeTop.Refresh();
                    }

                    if (parentChanged)
                    {
                        // A parent change re-runs the records-set handler with null arguments,
                        // which rebuilds everything that depends on the item's position in the
                        // hierarchy.
                        HandleBusinessObjectsSet(null, null);
                    }

                    if (suspendedChanged)
                    {
                        HandleSuspendedChanged();
                    }

                    if (usePeriodQuantitiesChanged)
                    {
                        gridEmployment.RefreshLayout();
                    }

                    if (wbsCodeChanged && CostItem.IsMergePreview)
                    {
                        RefreshWbsCode();
                    }

                    // These four updates run whenever any item being edited changed, whichever
                    // properties were involved.
                    UpdatePlug();

                    UpdateIsSuperior();

                    UpdateReadOnlyTreeListColumns();

                    SetCostSourceTabTitles();
                }
            }
        }

        private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (IsAlive)
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(CurrenciesUpdatedHandler, e);
                    return;
                }

                // in some cases the dialog is not completely closed yet but its content (e.g. tlCostSummary) are already disposed
                if (tlCostSummary.IsDisposed)
                {
                    return;
                }

                // The currency to watch is the job's display currency. Failing that, it is the
                // cost item's displayed currency, but only when every edited record shares the
                // same CurrencyUID; otherwise nothing is refreshed.
                Currency curr = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob);
                if (curr == null && !mDialogController.HaveDifferentValues(nameof(CostItem.CurrencyUID)))
                {
                    curr = (Currency) CostItem.DisplayedCurrency;
                }

                if (curr != null)
                {
                    var needsRefresh = false;
                    // Only a change to that currency's Code matters. The loop stops at the first
                    // match, and the summary and plug are refreshed once.
                    foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList)
                    {
                        if (Equals(curr, args.UpdatedObject) && args.Contains(nameof(Currency.Code)))
                        {
                            needsRefresh = true;
                            break;
                        }
                    }

                    if (needsRefresh)
                    {
                        UpdateCostSummary();
                        UpdatePlug();
                    }
                }
            }
        }

        private void HandleEmploymentsChanged(BusinessObjectsChangedEventArgs args)
        {
            // During multi-select the employment grid and breakdown are not driven by this
            // handler, so updates are skipped.
            if (IsAlive && !mIsMultiselect)
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(EmploymentsChangedHandler, args);
                    return;
                }

                //if the form is not alive, there's no need to refresh
                if (!gridEmployment.IsDisposed)
                {
                    // we need to know if any assembly employments were added so we can expand them after the 
                    // grid updates in case user preferences dictate they should be expanded
                    ArrayList assemblyEmployments = new ArrayList();
                    for (var i = 0; i < args.CreatedArgsList.Count; i++)
                    {
                        // Only live assembly employments created for the current cost item are
                        // collected.
                        if (((BusinessObjectCreatedEventArgs)args.CreatedArgsList[i]).CreatedObject is Employment emp &&
                            !emp.IsDeleted && emp.CostItem == CostItem && emp is AssemblyEmployment)
                        {
                            // The list is kept sorted and free of duplicates. A negative result
                            // marks the insertion point in complement form; for example, -3
                            // inserts at index 2. ArrayList.BinarySearch needs the elements to be
                            // comparable.
                            int index = assemblyEmployments.BinarySearch(emp);
                            if (index < 0)
                            {
                                assemblyEmployments.Insert(~index, emp);
                            }
                        }
                    }

                    for (var i = 0; i < args.DeletedArgsList.Count; i++)
                    {
                        // Every deleted object is cast to Employment. One deletion from the
                        // current item is enough to clear the selection, so the loop stops there.
                        if (((Employment)((BusinessObjectDeletedEventArgs)args.DeletedArgsList[i]).DeletedObject).CostItem == CostItem)
                        {
                            //need to clear selection
                            HandleEmploymentSelectionChanged(null, null);
                            break;
                        }
                    }

                    RefreshResourceCosts();

                    // Expansion is posted, not run here, so it happens after the refresh just
                    // triggered, and only when the application setting does not keep employed
                    // assemblies collapsed.
                    if (assemblyEmployments.Count > 0 && !AppConfiguration.Instance.EmployedAssembliesCollapsed)
                    {
                        GuiThreadInvoker.BeginInvoke(new ArrayListDelegate(ExpandAssemblyEmployments), assemblyEmployments);
                    }
                }
            }
        }

        private void ExpandAssemblyEmployments(ArrayList assemblyEmployments)
        {
            if (IsAlive)
            {
                foreach (AssemblyEmployment deletedEmp in assemblyEmployments)
                {
                    // Employments deleted between queueing and running are skipped. Each remaining
                    // one is found by its key in the primary view, and all its levels are
                    // expanded.
                    if (!deletedEmp.IsDeleted)
                    {
                        int handle = gridEmployment.GetRowHandleByKey((GridView)gridEmployment.PrimaryView, deletedEmp);
                        gridEmployment.ExpandRecursively((GridView)gridEmployment.PrimaryView, handle);
                    }
                }
            }
        }

        private void UpdateIsSuperior()
        {
            // IsSuperior is compared with the cached mIsSuperior, so the heavier column and
            // enablement rebuild runs only on the first call or when the status flips.
            var curIsSuperior = IsSuperior;

            if (mIsFirstTime || curIsSuperior != mIsSuperior)
            {
                mIsSuperior = curIsSuperior;
                // For example, outside multi-select, a cost item that becomes superior disables
                // both the employment setup and the breakdown controls, and they are enabled again
                // when it stops being superior.
                UpdateCostSummaryColumns();

                // if the cost item is becoming superior, we need to disable the register and breakdown
                mEmploymentSetupControl.Enabled = !mIsMultiselect && !mIsSuperior;
                mResourceCostBreakdownControl.Enabled = !mIsMultiselect && !mIsSuperior;
            }
            else
            {
                // When the status is unchanged, only the currency-dependent columns of the cost
                // summary tree are refreshed.
                RefreshCurrencyDependentTreeColumns(tlCostSummary);
            }

            // Grid visibility is updated on every call, whichever branch ran.
            UpdateEmploymentGridVisibility();
        }
    }
}
