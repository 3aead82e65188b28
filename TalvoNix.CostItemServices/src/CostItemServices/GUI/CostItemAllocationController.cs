/*
 * Runs the allocation tab of a cost item dialog: a grid of other cost items that can receive the
 * selected item's allocation, plus radio buttons, checkboxes and a summary of allocated versus
 * take-off quantity. The constructor stores the controls, adds a check image to the tab control
 * and covers the tab with a loading panel. Init binds the option controls to the dialog controller
 * on its first call, and PrepareGrid builds the grid lazily, only while the tab is active.
 * mIsActive records whether the tab is shown and mIsCurrent whether the grid matches the current
 * selection, and SetActive uses both to rebuild a stale grid when the tab is opened. Cell edits
 * and include toggles become requests pushed on the dialog's undo controller, and cost item change
 * events refresh the summary and tab image through UpdateAllocationControls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.CommonStrings;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// This controls the allocation target list on the cost item detail form.
    /// </summary>
    public class CostItemAllocationController : DisposableBaseController, IActionConsumer
    {
        /// <summary>
        /// Allocation-specific grid columns; HandleRemovingCustomColumn cancels any attempt by the
        /// register controller to remove a column whose field name is in this set, so these columns
        /// survive layout changes.
        /// </summary>
        internal static readonly HashSet<string> CustomColumnNames = new HashSet<string>()
        {
            AllocationAssignmentFactory.ColumnNames.IncludeAllocationTarget,
            AllocationAssignmentFactory.ColumnNames.AllocationQuantity,
            AllocationAssignmentFactory.ColumnNames.PercentOfQuantity,
            AllocationAssignmentFactory.ColumnNames.PercentOfTotalCost,
            AllocationAssignmentFactory.ColumnNames.AllocationTotalCost,
        };

        #region Constructor

        /// <summary>
        /// Only stores references and prepares the tab visuals; no cost item data is read until
        /// Init supplies the dialog controller.
        /// </summary>
        public CostItemAllocationController(
            HDBaseForm parentForm,
            CostItemAllocationControl allocationControl,
            TabControlEx workspaceTabControl,
            TabPageEx allocationTabPage)
        {
            mParentForm = parentForm;
            mAllocationControl = allocationControl;
            mAllocationTabPage = allocationTabPage;
            mWorkspaceTabControl = workspaceTabControl;

            PrepareControls();

            // Unsubscribed in HDDispose; the handler re-adds the check image and recomputes the
            // tab's image index when the visual style changes.
            VisualStyleHelper.VisualStyleChanged += this.HandleVisualStyleChanged;
        }

        /// <summary>
        /// InitTabImage appends a fresh image and moves mCheckImageIndex to it, so the tab image
        /// must then be reapplied with the new index.
        /// </summary>
        private void HandleVisualStyleChanged(object sender, EventArgs e)
        {
            this.InitTabImage();
            this.UpdateAllocationTabImage();
        }

        /// <summary>
        /// Leaves mCheckImageIndex unchanged when there is no tab control or the image can't be
        /// loaded; with the initial -1 this makes UpdateAllocationTabImage skip the tab entirely.
        /// </summary>
        private void InitTabImage()
        {
            if (mWorkspaceTabControl != null)
            {
                var image = Utility.GetImage("GreenCheck.svg", true);
                if (image != null)
                {
                    // The cast assumes the tab control's Images holds an ImageList; one is created
                    // here when none is set yet.
                    if (mWorkspaceTabControl.Images == null) mWorkspaceTabControl.Images = new ImageList();
                    ((ImageList)mWorkspaceTabControl.Images).Images.Add(image);
                    // The just-added image is the last entry, so its index is Count - 1; with two
                    // images already present it becomes 2.
                    mCheckImageIndex = ((ImageList)mWorkspaceTabControl.Images).Images.Count - 1;
                }
            }
        }

        /// <summary>
        /// The loading panel fills the allocation control and sits on top, hiding the real controls
        /// while the grid is stale; SetActive shows and hides it.
        /// </summary>
        private void PrepareControls()
        {
            this.InitTabImage();

            mLoadingPanel = new Panel();
            mLoadingPanel.Dock = DockStyle.Fill;
            mAllocationControl.Controls.Add(mLoadingPanel);
            mLoadingPanel.BringToFront();
        }

        #endregion Constructor

        #region Public Members

        /// <summary>
        /// mIsCurrent is set before anything else: if the tab is active now the grid is rebuilt
        /// below, otherwise it is marked stale so the next SetActive(true) rebuilds it. Bindings
        /// run only on the first call, detected by mDialogController still being null.
        /// </summary>
        public void Init(RecordDialogController controller)
        {
            mIsCurrent = mIsActive;

            bool init = mDialogController == null;
            mDialogController = controller;

            mJob = mDialogController.Job;
            mJobArray = mDialogController.JobArray;

            ArrayList costItems = this.CostItems;
            // With no selected cost items the controller stays unbound and the grid untouched,
            // although the dialog controller and job are already stored.
            if (costItems == null || costItems.Count == 0) return;

            // More than one selected item switches the tab to multiselect mode, where the grid
            // shows no rows and the controls are disabled.
            mIsMultiselect = costItems != null && costItems.Count > 1;

            if (init)
            {
                controller.BindControlToProperty(mAllocationControl.chkAllocate, "IsAllocationEnabled");
                controller.BindControlToProperty(mAllocationControl.chkInheritPayItem, "IsAllocationPayItemInherited");

                controller.BindControlToProperty(this.mAllocationControl.rbAllocationMethodPercent, "IsAllocationTypePercentage");
                controller.BindControlToProperty(this.mAllocationControl.rbAllocationMethodQuantity, "IsAllocationTypeQuantity");
                controller.BindControlToProperty(this.mAllocationControl.rbAllocationMethodProportional, "IsAllocationTypeProportionately");
                controller.BindControlToProperty(this.mAllocationControl.rbAllocationMethodUnitCost, "IsAllocationTypeUnitCost");
                controller.BindControlToProperty(this.mAllocationControl.cboAllocationProportionField, "AllocationProportionField");

                // The unit cost option's text embeds the clean caption of the take-off quantity
                // column.
                this.mAllocationControl.rbAllocationMethodUnitCost.Text = String.Format(UIContent.AllocationControlUnitCostRadioButtonText,
                    CostItemFactory.GetFactory().GetColumnInfo(CostItem.ColumnNames.TakeOffQuantity).CleanCaption);
            }

            // PrepareGrid does nothing while the tab is inactive, so Init on a hidden tab only
            // stores state.
            this.PrepareGrid();
            this.UpdateAllocationControls();
        }

        /// <summary>
        /// Acts only on a real change. Hiding a stale tab shows the loading panel; showing a stale
        /// tab marks it current, then rebuilds the grid and controls under a wait cursor before
        /// hiding the panel. Showing or hiding a tab that is already current only flips the flag.
        /// </summary>
        public void SetActive(bool active)
        {
            if (mIsActive == active) return;

            mIsActive = active;

            if (!mIsActive && !mIsCurrent)
            {
                mLoadingPanel.Visible = true;
            }
            else if (mIsActive && !mIsCurrent)
            {
                mIsCurrent = true;

                using (new WaitCursor())
                {
                    mLoadingPanel.Visible = true;
                    this.PrepareGrid();
                    this.UpdateAllocationControls();
                    mLoadingPanel.Visible = false;
                }
            }
        }

        /// <summary>
        /// The first active call builds the register controller and all grid wiring; later calls
        /// only reset the view context and reload rows. BeginUpdate and EndUpdate bracket both
        /// paths so the grid repaints once.
        /// </summary>
        private void PrepareGrid()
        {
            if (!mIsActive) return;

            mAllocationControl.gridAllocation.BeginUpdate();
            if (mAllocationRegisterController == null)
            {
                // The handler is kept in a field so HDDispose can unregister the same delegate and
                // HandleCostItemsChanged can repost it to the GUI thread.
                mCostItemsChangedHandler = this.HandleCostItemsChanged;
                CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, mCostItemsChangedHandler);
                ((ActionManager)mParentForm.ActionManager).IsActionVisible += HandleIsActionVisible;

                // Saved views are switched off while columns are built and switched back on just
                // before LoadLayout, so the layout is applied to a fully configured grid.
                mAllocationControl.gridAllocation.AllowSavedViews = false;

                mAllocationRegisterController = new RegisterController(mJob, mParentForm, CostItemFactory.GetFactory(), mAllocationControl.gridAllocation);
                // Registering as a child of the dialog's undo controller ties the grid's edits to
                // the dialog's undo history.
                mDialogController.UndoController.AddChildController(mAllocationRegisterController);

                mAllocationRegisterController.AllowNewItemRow = false;
                mAllocationRegisterController.RemovingCustomColumn += this.HandleRemovingCustomColumn;

                // The raw filter adds BLANK conditions on PredefinedID and IsAllocated;
                // HandleAllocationViewFilterFit then narrows the rows further for each item.
                Filter filter = new Filter();
                filter.AddCondition(CostItem.ColumnNames.PredefinedID, Condition.OperatorType.BLANK, Condition.BooleanType.AND, 0);
                filter.AddCondition(CostItem.ColumnNames.IsAllocated, Condition.OperatorType.BLANK, Condition.BooleanType.AND, false);
                mAllocationRegisterController.View.SetRawFilter(filter);

                mAllocationRegisterController.View.FilterFit += this.HandleAllocationViewFilterFit;
                mAllocationRegisterController.View.CancelSetRowValue += this.HandleAllocationViewCancelSetRowValue;

                // HandleAllocationIsColumnReadOnly decides per cell whether the allocation columns
                // can be edited.
                mAllocationRegisterController.AddBusinessObjectReadOnlyHandler(HandleAllocationIsColumnReadOnly);

                mAllocationRegisterController.DragHelper.IsEnabled = false;
                mAllocationRegisterController.StyleController.CustomizeDisplayStyle += HandleCustomizeDisplayStyle;

                mAllocationControl.gridAllocation.PrimaryView.ReadOnly = false;

                mAllocationControl.gridAllocation.PrimaryView.EnableHiddenSortColumn(CostItem.ColumnNames.HiddenSort, CostItem.ColumnNames.WbsCode);
                // ViewLoaded is hooked before LoadLayout, so a layout loaded there goes through
                // HandleSavedViewLoaded and gets the custom columns back.
                mAllocationControl.gridAllocation.ViewLoaded += this.HandleSavedViewLoaded;

                this.SetupGridView(false);

                mAllocationControl.gridAllocation.AllowSavedViews = true;
                mAllocationRegisterController.LoadLayout();

                // Registering as action consumer makes the IActionConsumer members below answer
                // for this grid; CreateInterface rebuilds the action UI to include it.
                mParentForm.ActionManager.AddActionConsumer(this, mAllocationControl.gridAllocation.PrimaryView, mAllocationRegisterController);
                mParentForm.ActionManager.CreateInterface();
            }

            // A single selection becomes the view context; in multiselect it is null. ResetItems
            // reloads the rows, which runs HandleAllocationViewFilterFit for each candidate.
            mAllocationRegisterController.View.ViewContext = (mIsMultiselect) ? null : this.CostItem;
            mAllocationRegisterController.View.ResetItems();
            mAllocationControl.gridAllocation.EndUpdate();
        }

        /// <summary>
        /// On the allocation grid every action except EditCopy and ToggleIncluded is hidden; other
        /// grids are left alone. The handler only ever lowers currentValue to false and never makes
        /// an action visible.
        /// </summary>
        private void HandleIsActionVisible(BusinessObjectActionEventArgs e, ref bool currentValue)
        {
            if (e.Grid == mAllocationControl.gridAllocation)
            {
                if (e.Action.Identifier != CostItemFactory.ActionNames.EditCopy &&
                    e.Action.Identifier != CostItemFactory.ActionNames.ToggleIncluded)
                {
                    currentValue = false;
                }
            }
        }

        /// <summary>
        /// A saved layout decides column positions, so setup reruns with isLoadingSavedView true to
        /// restore the custom columns without moving them, then the controls are refreshed.
        /// </summary>
        private void HandleSavedViewLoaded(GridViewEx gridView)
        {
            this.SetupGridView(true);
            this.UpdateAllocationControls();
        }

        /// <summary>
        /// Hides the filter-by and WBS columns, then for each of the four custom columns reuses an
        /// existing grid column or adds one, fixes its position only on first setup, enables
        /// filtering and sorting, registers decimal formatting, records its handle and adds sum
        /// summaries.
        /// </summary>
        private void SetupGridView(bool isLoadingSavedView)
        {
            mAllocationControl.gridAllocation.BeginUpdate();

            GridViewEx gridView = mAllocationControl.gridAllocation.PrimaryView;

            foreach (string propertyName in CostItemGUIUtils.GetFilterByColumns()) gridView.HideColumn(propertyName);
            CostItemGUIUtils.HideWbsColumns(gridView);

            GridColumn column;

            // The ?? keeps a column that a saved layout already restored instead of adding a
            // duplicate.
            column = mAllocationControl.gridAllocation.PrimaryView.Columns["IncludeAllocationTarget"] ??
                mAllocationControl.gridAllocation.AddColumn(mAllocationControl.gridAllocation.PrimaryView, "IncludeAllocationTarget", UIContent.ColumnCaptionInclude,
                        -1, mAllocationControl.gridAllocation.CheckEditor, false);
            // Default visible positions are 2 for Include and 6 to 9 for quantity, percent of
            // quantity, percent of cost and total cost; on a saved view the stored positions win.
            if (!isLoadingSavedView) column.VisibleIndex = 2;
            column.OptionsFilter.AllowFilter = true;
            column.OptionsColumn.AllowSort = DefaultBoolean.True;

            column = gridView.Columns["AllocationQuantity"] ?? mAllocationControl.gridAllocation.AddColumn(
                gridView, "AllocationQuantity", CostItemFactory.GetFactory().GetCaption("AllocationQuantity"),
                -1, mAllocationControl.gridAllocation.TextEditor, false);
            if (!isLoadingSavedView) column.VisibleIndex = 6;
            column.OptionsFilter.AllowFilter = true;
            column.OptionsColumn.AllowSort = DefaultBoolean.True;

            // Registering with the form's precision controller makes the column follow the
            // dialog's quantity precision.
            mParentForm.DecimalPrecisionController.AddGridColumn(column, DecimalPrecision.Quantity, FieldFormat.Number);
            mAllocationColumnHandleQuantity = column.ColumnHandle;

            // Each value column gets both a group summary and a footer summary summing the same
            // field; the percent columns use "{0:n}", and total cost uses the currency format
            // "{0:C}".
            gridView.GroupSummary.Add(DevExpress.Data.SummaryItemType.Sum, "AllocationQuantity", column, "{0:n}");
            column.SummaryItem.FieldName = "AllocationQuantity";
            column.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            column.SummaryItem.DisplayFormat = "{0:n}";

            column = mAllocationControl.gridAllocation.PrimaryView.Columns["PercentOfQuantity"] ?? mAllocationControl.gridAllocation.AddColumn(
                gridView, "PercentOfQuantity", CostItemFactory.GetFactory().GetCaption("PercentOfQuantity"),
                -1, mAllocationControl.gridAllocation.TextEditor, false);
            if (!isLoadingSavedView) column.VisibleIndex = 7;
            column.OptionsFilter.AllowFilter = true;
            column.OptionsColumn.AllowSort = DefaultBoolean.True;

            // Both percent columns use short percent precision with percent formatting.
            mParentForm.DecimalPrecisionController.AddGridColumn(column, DecimalPrecision.ShortPercent, FieldFormat.Percent);
            mAllocationColumnHandlePercentOfQuantity = column.ColumnHandle;

            gridView.GroupSummary.Add(DevExpress.Data.SummaryItemType.Sum, "PercentOfQuantity", column, "{0:n}");
            column.SummaryItem.FieldName = "PercentOfQuantity";
            column.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            column.SummaryItem.DisplayFormat = "{0:n}";

            column = mAllocationControl.gridAllocation.PrimaryView.Columns["PercentOfTotalCost"] ?? mAllocationControl.gridAllocation.AddColumn(
                gridView, "PercentOfTotalCost", CostItemFactory.GetFactory().GetCaption("PercentOfTotalCost"),
                -1, mAllocationControl.gridAllocation.TextEditor, true);
            if (!isLoadingSavedView) column.VisibleIndex = 8;
            column.OptionsFilter.AllowFilter = true;
            column.OptionsColumn.AllowSort = DefaultBoolean.True;

            mParentForm.DecimalPrecisionController.AddGridColumn(column, DecimalPrecision.ShortPercent, FieldFormat.Percent);
            mAllocationColumnHandlePercentOfCost = column.ColumnHandle;

            gridView.GroupSummary.Add(DevExpress.Data.SummaryItemType.Sum, "PercentOfTotalCost", column, "{0:n}");
            column.SummaryItem.FieldName = "PercentOfTotalCost";
            column.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            column.SummaryItem.DisplayFormat = "{0:n}";

            column = mAllocationControl.gridAllocation.PrimaryView.Columns["AllocationTotalCost"] ?? mAllocationControl.gridAllocation.AddColumn(
                gridView, "AllocationTotalCost", CostItemFactory.GetFactory().GetCaption("AllocationTotalCost"),
                -1, mAllocationControl.gridAllocation.TextEditor, true);
            if (!isLoadingSavedView) column.VisibleIndex = 9;
            column.OptionsFilter.AllowFilter = true;
            column.OptionsColumn.AllowSort = DefaultBoolean.True;

            // Total cost is formatted as currency at cost summary precision.
            mParentForm.DecimalPrecisionController.AddGridColumn(column, DecimalPrecision.CostSummary, FieldFormat.Currency);
            mAllocationColumnHandleTotalCost = column.ColumnHandle;

            gridView.GroupSummary.Add(DevExpress.Data.SummaryItemType.Sum, "AllocationTotalCost", column, "{0:C}");
            column.SummaryItem.FieldName = "AllocationTotalCost";
            column.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            column.SummaryItem.DisplayFormat = "{0:C}";

            mAllocationControl.gridAllocation.EndUpdate();
        }

        /// <summary>
        /// Cancelling the event keeps the allocation columns; any other column may be removed
        /// normally.
        /// </summary>
        private void HandleRemovingCustomColumn(RegisterController sender, GridView view, BusinessObjectFactory factory, GridColumn column, CancelEventArgs e)
        {
            if (CostItemAllocationController.CustomColumnNames.Contains(column.FieldName))
                e.Cancel = true;
        }

        /// <summary>
        /// Returns early when disposal is already done or under way, so handlers are not removed
        /// twice. The cost item handler is only removed if PrepareGrid ever registered it.
        /// </summary>
        public override void HDDispose()
        {
            if (this.IsHDDisposed || this.IsHDDisposing)
                return;

            VisualStyleHelper.VisualStyleChanged -= this.HandleVisualStyleChanged;

            if (mCostItemsChangedHandler != null)
            {
                CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, mCostItemsChangedHandler);
                mCostItemsChangedHandler = null;
            }

            base.HDDispose();
        }

        #region Actions

        /// <summary>
        /// True only while the controller is not disposed and every selected cost item has
        /// allocation enabled; for an empty selection All yields true.
        /// </summary>
        internal bool IsBreakAllocationLinkEnabled =>
            !this.IsHDDisposed &&
            !this.IsHDDisposing &&
            this.CostItems.OfType<CostItem>().All(x => x.IsAllocationEnabled);

        /// <summary>
        /// Rechecks the enabled condition, then needs the user's confirmation before asking the
        /// factory to break the allocation link for every selected cost item.
        /// </summary>
        internal void HandleBreakAllocationLink()
        {
            if (!this.IsBreakAllocationLinkEnabled)
                return;

            if (!BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.CostItemAllocation_PromptBreakAllocationLink,
                null))
                return;

            AllocationAssignmentFactory.GetFactory().RequestBreakAllocationLink(mJob, this.CostItems);
        }
        #endregion

        #endregion Public Members

        #region Handlers

        /// <summary>
        /// Read from the dialog controller on each access, so it always reflects the current
        /// selection.
        /// </summary>
        private ArrayList CostItems => mDialogController.GetBusinessObjects();

        /// <summary>
        /// The first selected item, or null when nothing is selected; callers check mIsMultiselect
        /// separately before treating it as the allocation source.
        /// </summary>
        private CostItem CostItem
        {
            get
            {
                ArrayList costItems = this.CostItems;
                return costItems == null || costItems.Count <= 0 ? null : (CostItem)costItems[0];
            }
        }

        /// <summary>
        /// Ignored while the tab is inactive or the form is gone. Calls from other threads are
        /// reposted to the GUI thread with the same delegate and return, so the body runs only
        /// there. A refresh is triggered by any created, deleted or updated cost item that names
        /// the current single item as its allocation source, or by an update to a selected item
        /// touching one of the listed allocation fields.
        /// </summary>
        private void HandleCostItemsChanged(BusinessObjectsChangedEventArgs e)
        {
            if (!mIsActive || mParentForm == null || !mParentForm.IsAlive)
                return;

            if (GuiThreadInvoker.InvokeRequired)
            {
                GuiThreadInvoker.BeginInvoke(mCostItemsChangedHandler, new object[] { e });
                return;
            }

            CostItem costItem = this.CostItem;
            var costItems = this.CostItems;

            // In multiselect or with no item the UID is Guid.Empty, which turns off the
            // allocation-source test below.
            Guid costItemUid = mIsMultiselect || costItem == null ? Guid.Empty : costItem.UID;

            // The cast to CostItem relies on the handler being registered with the cost item
            // factory in PrepareGrid. Example: single item A is open and target B is updated with
            // AllocationSourceCostItemUID equal to A.UID, so the tab refreshes.
            bool forceRefresh = Guid.Empty != costItemUid && e.CreatedArgsList.OfType<BusinessObjectEventArgs>()
                .Concat(e.DeletedArgsList.OfType<BusinessObjectEventArgs>())
                .Concat(e.UpdatedArgsList.OfType<BusinessObjectEventArgs>())
                .Select(boArgs => (CostItem)boArgs.AffectedBusinessObject)
                .Any(affectedCostItem => affectedCostItem.AllocationSourceCostItemUID == costItemUid);

            if (!forceRefresh)
            {
                // Only updates to selected items matter here, and only the allocation flag,
                // allocation type, unit of measure, take-off quantity or IsAllocated fields; the
                // first match is enough, hence the break.
                foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
                {
                    CostItem updatedCostItem = (CostItem)updatedArgs.UpdatedObject;

                    if (costItems.Contains(updatedCostItem))
                    {
                        if (updatedArgs.Contains(CostItem.ColumnNames.IsAllocationEnabled) ||
                            updatedArgs.Contains(CostItem.ColumnNames.AllocationType) ||
                            updatedArgs.Contains(CostItem.ColumnNames.UnitOfMeasureUID) ||
                            updatedArgs.Contains(CostItem.ColumnNames.TakeOffQuantity) ||
                            updatedArgs.Contains(CostItem.ColumnNames.IsAllocated))
                        {
                            forceRefresh = true;
                            break;
                        }
                    }
                }
            }

            // Refreshes controls, captions, the summary and the tab image; the grid rows are not
            // reloaded here.
            if (forceRefresh)
            {
                this.UpdateAllocationControls();
            }
        }

        /// <summary>
        /// Flags the AllocationQuantity cell with a warning when the target is assigned to the
        /// current single item but its unit's measurement type differs from the source's, for
        /// example a length unit allocated to a weight unit. Exceptions are logged and swallowed,
        /// leaving the cell's style unchanged.
        /// </summary>
        private void HandleCustomizeDisplayStyle(object sender, GridCellStyleController.CustomizeDisplayStyleEventArgs e)
        {
            try
            {
                CostItem row = e.Row as CostItem;
                if (row == null) return;

                CostItem costItem = this.CostItem;
                if (mIsMultiselect || costItem == null) return;

                if (e.Column.FieldName == AllocationAssignmentFactory.ColumnNames.AllocationQuantity &&
                    AllocationAssignmentFactory.GetFactory().GetIsAssigned(mJob, costItem, row))
                {
                    if (!row.UnitOfMeasure.MeasurementTypeUID.Equals(costItem.UnitOfMeasure.MeasurementTypeUID))
                        e.Style |= DisplayStyle.Warning;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// Sets readOnly only to true, so it can restrict but never unlock a column. Everything is
        /// locked in multiselect or when allocation is off. Include stays editable unless the
        /// target is an allocation distribution; AllocationQuantity needs quantity or unit cost
        /// allocation and an existing assignment; PercentOfQuantity needs percentage allocation and
        /// an assignment. Any other column, or any failure, locks the cell.
        /// </summary>
        private void HandleAllocationIsColumnReadOnly(BusinessObject businessObject, ColumnInfo columnInfo, ref bool readOnly)
        {
            try
            {
                CostItem allocationTarget = businessObject as CostItem;
                if (allocationTarget == null)
                {
                    readOnly = true;
                    return;
                }

                CostItem costItem = this.CostItem;
                if (mIsMultiselect || costItem == null || !costItem.IsAllocationEnabled)
                {
                    readOnly = true;
                }
                else if (columnInfo.mColumnName == AllocationAssignmentFactory.ColumnNames.IncludeAllocationTarget)
                {
                    if (allocationTarget.IsAllocationDistribution)
                        readOnly = true;
                }
                else if (columnInfo.mColumnName == AllocationAssignmentFactory.ColumnNames.AllocationQuantity)
                {
                    if (!(costItem.IsAllocationTypeQuantity || costItem.IsAllocationTypeUnitCost) ||
                        !AllocationAssignmentFactory.GetFactory().GetIsAssigned(mJob, costItem, allocationTarget))
                    {
                        readOnly = true;
                    }
                }
                else if (columnInfo.mColumnName == AllocationAssignmentFactory.ColumnNames.PercentOfQuantity)
                {
                    if (!costItem.IsAllocationTypePercentage ||
                        !AllocationAssignmentFactory.GetFactory().GetIsAssigned(mJob, costItem, allocationTarget))
                    {
                        readOnly = true;
                    }
                }
                else
                {
                    readOnly = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                readOnly = true;
            }
        }

        /// <summary>
        /// Flips the assignment of each selected target, pushing every resulting request on the
        /// undo controller. A null request while trying to assign stops the loop and leaves the
        /// remaining targets alone; a null request while unassigning just moves on. Rows are
        /// repainted only if at least one request was pushed.
        /// </summary>
        private void HandleToggleIncluded(object sender, BusinessObjectActionEventArgs e)
        {
            bool push = false;

            foreach (CostItem allocationTarget in e.SelectedObjects)
            {
                bool isAssigned = AllocationAssignmentFactory.GetFactory().GetAllocationAssignment(mJob, this.CostItem, allocationTarget) != null;
                IRequest request = AllocationAssignmentFactory.GetFactory().RequestSetIsAssigned(mJob, this.CostItem, allocationTarget, !isAssigned);

                if (request != null)
                {
                    mDialogController.UndoController.Push(request);
                    push = true;
                }
                else if (!isAssigned)
                { // Problem has occured stop processing
                    break;
                }
            }

            if (push)
            {
                mAllocationControl.gridAllocation.PrimaryView.InvalidateRows();
            }
        }

        /// <summary>
        /// Intercepts cell writes. An Include edit becomes a set-assigned request; a quantity or
        /// percent edit is routed through ProcessDataColumnEvent on the existing assignment and its
        /// request pushed on the undo controller. Quantity or percent edits on unassigned targets
        /// are dropped, and the result is true for every cell, handled or not.
        /// </summary>
        private bool HandleAllocationViewCancelSetRowValue(IHDObjectView sender, int rowHandle, int columnHandle, object newValue)
        {
            BusinessObjectView view = (BusinessObjectView)sender;

            CostItem allocationTarget = view.GetRow(rowHandle) as CostItem;
            // The handle check keeps a column handle beyond the view's column list from indexing
            // past it.
            if (allocationTarget != null && columnHandle < view.GetColumns().Count)
            {
                string columnName = view.GetColumns()[columnHandle].Name;
                if (columnName == AllocationAssignmentFactory.ColumnNames.IncludeAllocationTarget)
                {
                    IRequest request = AllocationAssignmentFactory.GetFactory().RequestSetIsAssigned(mJob, this.CostItem, allocationTarget, (bool)newValue);
                    if (request != null)
                    {
                        mDialogController.UndoController.Push(request);
                        mAllocationControl.gridAllocation.PrimaryView.InvalidateRows();
                    }
                }
                else if (columnName == AllocationAssignmentFactory.ColumnNames.AllocationQuantity ||
                    columnName == AllocationAssignmentFactory.ColumnNames.PercentOfQuantity)
                {
                    AllocationAssignment allocation = AllocationAssignmentFactory.GetFactory().GetAllocationAssignment(mJob, this.CostItem, allocationTarget);
                    if (allocation != null)
                    {
                        bool valueWasModified;
                        IRequest request = AllocationAssignmentFactory.GetFactory().ProcessDataColumnEvent(allocation,
                            columnName, newValue, InputSource.Normal, out valueWasModified);
                        mDialogController.UndoController.Push(request);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only rows already passing the raw filter are examined. While inactive every row is
        /// rejected and the grid marked stale, so the next activation rebuilds it. In multiselect
        /// no row fits. With no source item the result is left as it came.
        /// </summary>
        private void HandleAllocationViewFilterFit(object sender, FilterFitEventArgs e)
        {
            if (!e.IsFilterFit) return;

            if (!mIsActive)
            {
                e.IsFilterFit = false;
                mIsCurrent = false;
                return;
            }

            if (mIsMultiselect)
            {
                e.IsFilterFit = false;
                return;
            }

            CostItem costItem = this.CostItem;
            if (costItem == null)
                return;

            // Rows are accepted by default; the checks below remove the source itself, targets
            // whose allocation is enabled recursively, and descendants of the source.
            e.IsFilterFit = true;

            CostItem allocationTarget = (CostItem)e.BusinessObject;
            if (allocationTarget == null || allocationTarget == costItem ||
                (allocationTarget.IsAllocationEnabledRecursive || costItem.IsParentOf(allocationTarget)))
            {
                // Don't allow selecting itself.
                // Do not allow allocating a CostItem that is triggering the 
                // allocation or that is descended from it.
                e.IsFilterFit = false;
            }
        }

        /// <summary>
        /// Skipped once disposal has begun. While active it enables the option groups, sets the
        /// quantity caption with the unit's name and grid editability, then refreshes the summary.
        /// The tab image is refreshed even when inactive. Errors are logged and reported, and the
        /// finally block still sets whether the whole control is enabled: only when active and
        /// single select.
        /// </summary>
        private void UpdateAllocationControls()
        {
            if (this.IsHDDisposed || this.IsHDDisposing)
                return;

            try
            {
                if (mIsActive)
                {
                    CostItem costItem = this.CostItem;
                    bool isAllocationEnabled = !mIsMultiselect && costItem != null && costItem.IsAllocationEnabled;

                    // The groups won't get the enabled visual cue unless we
                    // explicitly change the enabled status of the controls inside them.
                    mAllocationControl.grpAllocationMethod.Enabled = mAllocationControl.grpAllocationDetails.Enabled = isAllocationEnabled;

                    // The caption embeds the source item's unit of measure name.
                    mAllocationControl.gridAllocation.PrimaryView.Columns["AllocationQuantity"].Caption =
                        String.Format(DefaultColumnCaptions.CostItems_AllocationQuantity,
                        costItem.UnitOfMeasure.Name);

                    mAllocationControl.gridAllocation.PrimaryView.OptionsBehavior.Editable = isAllocationEnabled;

                    this.UpdateAllocationDetails();
                }

                this.UpdateAllocationTabImage();
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                ErrorHandler.HandleExceptionStatic(ex);
            }
            finally
            {
                mAllocationControl.Enabled = mIsActive && !mIsMultiselect;
            }
        }

        /// <summary>
        /// Leaves the tab untouched when no check image was loaded. Otherwise the check shows when
        /// FirstOrDefault over the distinct IsAllocationEnabled values of the selection yields
        /// true; an empty selection yields false and sets index -1, which clears the image.
        /// </summary>
        private void UpdateAllocationTabImage()
        {
            if (mCheckImageIndex == -1) return;

            int imageIndex = -1;

            if (this.CostItems.OfType<CostItem>().Select(x => x.IsAllocationEnabled).Distinct().FirstOrDefault())
                imageIndex = mCheckImageIndex;

            mAllocationTabPage.ImageIndex = imageIndex;
        }

        /// <summary>
        /// Both percent columns are made visible again on every call. The details group is hidden
        /// unless a single item with allocation enabled is selected. Both summary lines use the
        /// pattern cost ÷ quantity unit = unit cost/unit. Example: total cost 1000 and take-off 50
        /// m gives "1000 ÷ 50 m = 20/m", amounts shown with their currency formatting.
        /// </summary>
        private void UpdateAllocationDetails()
        {
            CostItem costItem = this.CostItem;
            bool isUnitCost = costItem?.IsAllocationTypeUnitCost ?? false;
            mAllocationControl.gridAllocation.PrimaryView.Columns["PercentOfQuantity"].Visible = true;
            mAllocationControl.gridAllocation.PrimaryView.Columns["PercentOfTotalCost"].Visible = true;

            if (mIsMultiselect || costItem == null || !costItem.IsAllocationEnabled)
            {
                mAllocationControl.grpAllocationDetails.Visible = false;
                return;
            }

            string unitOfMeasure = costItem.GetColumnValueText(CostItem.ColumnNames.UnitOfMeasureUID);
            string format = "{0} ÷ {1} {2} = {3}/{2}";

            mAllocationControl.lblToBeAllocated.Text = String.Format(
                format,
                DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency, costItem.DisplayedCurrency, costItem.GetDisplayColumnValue(CostItem.ColumnNames.TotalCost)),
                DecimalPrecisionController.FormatValue(DecimalPrecision.Quantity, FieldFormat.Number, null, costItem.TakeOffQuantity.DisplayValue),
                unitOfMeasure,
                DecimalPrecisionController.FormatValue(DecimalPrecision.UnitCost, FieldFormat.Currency, costItem.DisplayedCurrency, costItem.GetDisplayColumnValue(CostItem.ColumnNames.UnitCost)));

            // Cost counts as allocated only when the item's IsAllocated flag is set, otherwise 0.
            // Allocated quantity sums the assignment quantities, skipping targets that are
            // suspended or non-detail.
            double costBeingAllocated = costItem.IsAllocated ? Convert.ToDouble(costItem.GetDisplayColumnValue(CostItem.ColumnNames.TotalCost)) : 0;
            double quantityBeingAllocated = costItem.GetAllocationSourceAssignments().Sum(x => x.AllocationTarget.IsSuspendedOrNonDetail ? 0 : x.AllocationQuantity.DisplayValue);

            // When no quantity is allocated the unit cost shows the not-applicable text, so the
            // division by zero never happens.
            mAllocationControl.lblCurrentAllocation.Text = String.Format(
                format,
                DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency, costItem.DisplayedCurrency, costBeingAllocated),
                DecimalPrecisionController.FormatValue(DecimalPrecision.Quantity, FieldFormat.Number, null, quantityBeingAllocated),
                unitOfMeasure,
                BusinessObject.IsZero(quantityBeingAllocated) ? UIContent.NotApplicableAbbreviated :
                    DecimalPrecisionController.FormatValue(DecimalPrecision.UnitCost, FieldFormat.Currency, costItem.DisplayedCurrency, costBeingAllocated / quantityBeingAllocated));

            // Difference is take-off minus allocated: 50 m take-off with 45 m allocated gives 5
            // and the under-allocation text; 55 m allocated gives -5 and the over-allocation text,
            // both showing 5 since the value is made absolute.
            double quantityDifference = costItem.TakeOffQuantity.DisplayValue - quantityBeingAllocated;
            if (BusinessObject.IsZero(quantityDifference))
            {
                mAllocationControl.lblUnderAllocation.Text = UIContent.AllocationControlFullyAllocatedText;
                mAllocationControl.lblUnderAllocation.ForeColor = Color.Green;
            }
            else
            {
                mAllocationControl.lblUnderAllocation.ForeColor = Color.Red;

                if (BusinessObject.IsZero(quantityBeingAllocated))
                {
                    mAllocationControl.lblUnderAllocation.Text = UIContent.AllocationControlNoAllocationTargetQuantityLabelText;
                }
                else
                {
                    FieldFormat fieldFormat;
                    int finalPrecision = DecimalPrecisionController.FormatInfo.GetPrecision(DecimalPrecision.Quantity, FieldFormat.Number, out fieldFormat);

                    // Raises the precision until rounding no longer changes the difference, so a
                    // small residue doesn't print as zero. Example: quantity precision 2 and
                    // difference 0.004 round to 0.00 at 2 digits, so the loop stops at 3 and shows
                    // 0.004.
                    while (!BusinessObject.IsZero(quantityDifference - Math.Round(quantityDifference, finalPrecision)))
                        finalPrecision++;

                    string formattedDifference = DecimalPrecisionController.FormatValue(finalPrecision, FieldFormat.Number, null, Math.Abs(quantityDifference));
                    mAllocationControl.lblUnderAllocation.Text = String.Format(
                        quantityDifference > 0 ? UIContent.AllocationControlUnderAllocationLabelText : UIContent.AllocationControlOverAllocationLabelText,
                        formattedDifference,
                        unitOfMeasure);
                }
            }

            mAllocationControl.grpAllocationDetails.Visible = true;
        }

        #endregion Handlers

        #region IActionConsumer Members

        /// <summary>
        /// Gets a value indicating whether the GUI should set focus to the consumer related to this object.
        /// </summary>
        /// <value>Always <see langword="true"/> for this class.</value>
        public bool IsFocusRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Every action is reported available; the allocation grid's visible actions are narrowed
        /// by HandleIsActionVisible on the action manager.
        /// </summary>
        public bool IsActionAvailable(Action action)
        {
            return true;
        }

        public bool IsActionVisible(Action action, ActionEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Actions are enabled only while the allocation method group is enabled, which
        /// UpdateAllocationControls allows only for a single selected item with allocation enabled.
        /// </summary>
        public bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            return mAllocationControl.grpAllocationMethod.Enabled;
        }

        /// <summary>
        /// Returns the action's own destination dialog type unchanged.
        /// </summary>
        public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
        {
            return action.DestinationDialogType;
        }
        #endregion IActionConsumer Members

        #region Data Members

        /// <summary>
        /// Taken from the dialog controller in Init; passed to every factory and assignment call.
        /// </summary>
        private Job mJob;
        private Job[] mJobArray;
        [NonDisposable(SetToNull = true)]
        private HDBaseForm mParentForm;
        [NonDisposable(SetToNull = true)]
        private RecordDialogController mDialogController;
        private CostItemAllocationControl mAllocationControl;
        private TabControlEx mWorkspaceTabControl;
        private TabPageEx mAllocationTabPage;

        /// <summary>
        /// Index of the check image in the tab control's image list; -1 means no image is available
        /// and the tab image is never changed.
        /// </summary>
        private int mCheckImageIndex = -1;

        /// <summary>
        /// Created on the first active PrepareGrid; a non-null value means the grid wiring has been
        /// done and later calls only reload rows.
        /// </summary>
        private RegisterController mAllocationRegisterController;
        /// <summary>
        /// Column handles recorded in SetupGridView; -1 until the grid has been set up.
        /// </summary>
        private int mAllocationColumnHandlePercentOfQuantity = -1;
        private int mAllocationColumnHandlePercentOfCost = -1;
        private int mAllocationColumnHandleQuantity = -1;
        private int mAllocationColumnHandleTotalCost = -1;
        /// <summary>
        /// Same delegate used to register, repost to the GUI thread and unregister the cost item
        /// change handler.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemsChangedHandler = null;
        /// <summary>
        /// Set in Init when more than one cost item is selected; disables editing, the grid rows
        /// and the summary.
        /// </summary>
        private bool mIsMultiselect = false;
        /// <summary>
        /// Whether the allocation tab is currently shown, as last reported to SetActive.
        /// </summary>
        private bool mIsActive = false;
        /// <summary>
        /// Whether the grid and controls reflect the current selection; cleared when Init or a
        /// filter pass runs while the tab is hidden.
        /// </summary>
        private bool mIsCurrent = false;
        /// <summary>
        /// Covers the allocation control while its contents are stale; created in PrepareControls.
        /// </summary>
        private Panel mLoadingPanel = null;
        #endregion Data Members
    }
}
