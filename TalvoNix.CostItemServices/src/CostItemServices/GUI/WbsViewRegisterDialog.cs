/*
 * Shows a read-only view of one WBS: a lookup picks the WBS, a grid lists its details that are
 * used by the CBS, an optional tree narrows that grid to one branch, and a second grid lists the
 * cost items. Init wires everything in order, reloads the WBS remembered for the current user, and
 * saves each new choice. Picking a tree node sets mTreeFilterWbsCode, which the detail grid's
 * FilterFit handler checks against each detail and its ancestors. Choosing exactly one detail row
 * sets mSelectedDetail, which limits the cost item grid to items assigned to that detail and is
 * passed to the shared cell drawing and indent helpers.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.ImportExport;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices.GUI
{
    //This class holds the wbs view register dialog.
    //The top frame is the WBS Look Up.
    //The middle frame is the WBS Details splitting two tab pages.
    //The bottom frame is the Cost Items.
    public class WbsViewRegisterDialog : WbsViewRegisterForm, IRegisterDialog, ICustomRegisterDialog, ICustomCurrencyColumnRegisterDialog
    {
        private Job mJob;
        /// <summary>
        /// Per-user owner key for the proposal setting, so each user gets their own remembered WBS;
        /// it is combined with mWbsSetting in LoadPrevious and SavePrevious.
        /// </summary>
        private string mProposalOwner = $"WbsView!{DirectoryEntryInfo.CurrentUserNameForPreferences}";
        private string mWbsSetting = "SelectedWbsUID";
        protected BusinessObjectLookUpController mWbsBoluc;
        private RegisterController mWbsDetailRegisterController;
        private RegisterController mCostItemRegisterController;
        private CollapsibleGridController mCollapsibleGridController;
        private Filter mUtilizedFilter;
        private BusinessObject mCurrentWbs;
        /// <summary>
        /// View behind the tree; it is created by LoadTree and disposed and cleared by UnloadTree.
        /// </summary>
        private BusinessObjectView mTreeData;
        private WbsDetailFactory mWbsDetailFactory;
        private Filter mIsVisibleFilter;
        /// <summary>
        /// Code of the tree node that filters the detail grid; null means no tree filter, which is
        /// the case for a root node or when the tree is hidden.
        /// </summary>
        private string mTreeFilterWbsCode;
        /// <summary>
        /// Guards against attaching the tree handlers twice or detaching them when they are not
        /// attached.
        /// </summary>
        private bool mIsListentingToTreeListEvents;
        /// <summary>
        /// The detail set only when exactly one detail row is selected or focused; otherwise null,
        /// which turns off the cost item filter.
        /// </summary>
        private WbsDetail mSelectedDetail;

        #region Constructor & Initialization

        public WbsViewRegisterDialog() : base()
        {
        }

        public void Init(Job job, BusinessObjectFactory factory)
        {
            // Must be set first, because LoadPrevious and every controller built below read mJob.
            mJob = job;

            Wbs previousWbs = LoadPrevious();
            // The lookup starts on the remembered WBS, or on nothing if no setting exists.
            mWbsBoluc = new BusinessObjectLookUpController(mJob, WbsFactory.GetFactory(), previousWbs, SelectionControl.LookUp, false);
            mWbsBoluc.CanDisplayNewButton = false;
            mWbsBoluc.BusinessObjectChanged += HandleWbsChanged;

            mWbsDetailFactory = WbsDetailFactory.GetFactory();
            mWbsDetailRegisterController = new RegisterController(mJob, this, WbsDetailFactory.GetFactory(), gridDetails, null, false);
            mWbsDetailRegisterController.View.FilterFit += HandleGridDetailsFilterFit;
            // Sorting on the hidden column keyed by Code keeps details in code order unless the
            // user sorts differently.
            gridDetails.PrimaryView.EnableHiddenSortColumn("HiddenSort", "Code", ColumnSortOrder.Ascending, false);

            //We only want to display WbsDetails that have already been utilized.
            mUtilizedFilter = new Filter();
            mUtilizedFilter.AddCondition("IsUtilizedByCbsRecursive", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true);
            mCollapsibleGridController = new CollapsibleGridController(mJob, mWbsDetailRegisterController, WbsDetailFactory.GetFactory(), true, true);

            mIsVisibleFilter = gridDetails.PrimaryView.HiddenFilter;
            // Applies the default filter for the starting WBS and tries to load the tree before
            // the cost item controller exists, which is why UpdateSelectedWbsDetail reaches that
            // controller only through null-conditional access.
            HandleWbsChanged(null, previousWbs);

            gridDetails.ViewLoaded += HandleWbsDetailsGridViewLoaded;
            // The primary view is already loaded at this point, so the handler is called directly;
            // the ViewLoaded subscription above only covers views loaded later.
            HandleWbsDetailsGridViewLoaded(gridDetails.PrimaryView);
            mWbsDetailRegisterController.AddBusinessObjectReadOnlyHandler(HandleDetailColumnReadOnly);
            // Drag is turned off here, and the ModifyDragAction handler also sets the effect to
            // none for any drag that still starts.
            mWbsDetailRegisterController.DragHelper.IsEnabled = false;
            mWbsDetailRegisterController.DragHelper.ModifyDragAction += HandleModifyDragAction;
            gridDetails.PrimaryView.FocusedRowChanged += HandleFocusedRowChanged;
            gridDetails.PrimaryView.SelectionChanged += HandleSelectionChanged;

            //Prevent changes on this register dialog
            mWbsDetailRegisterController.AllowNewItemRow = false;

            BusinessObjectFactory[] factories = { CostItemFactory.GetFactory(), EmploymentFactory.GetFactory(), EmploymentFactory.GetFactory() }; // Required becuase of a type cast on the grid side.
            mCostItemRegisterController = new RegisterController(mJob, this, factories, gridCostItems, null, true, "IsCBSItem", true);
            gridCostItems.ViewLoaded += HandleCostItemGridViewLoaded;
            HandleCostItemGridViewLoaded(gridCostItems.PrimaryView);
            // Runs the same setup on every detail view that already exists, since ViewLoaded only
            // fires for views loaded after the subscription.
            for (int i = 0; i < gridCostItems.DetailViewCount; i++)
            {
                HandleCostItemGridViewLoaded(gridCostItems.GetDetailView(i));
            }

            gridCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", ColumnSortOrder.Ascending, false);
            mCostItemRegisterController.View.FilterFit += HandleCostItemsFilterFit;
            ((JobServices.ActionManager)(object)ActionManager).AddActionConsumer(mCollapsibleGridController, gridDetails.PrimaryView, mWbsDetailRegisterController);

            // Sets the key and parent fields only; the nodes are filled in later by LoadTree.
            PrepareTree();

            // Both grids share the same draw and indent handlers, so the highlighting based on
            // mSelectedDetail looks the same in each.
            gridDetails.PrimaryView.CustomDrawCell += HandleCustomDrawCell;
            gridDetails.PrimaryView.CellIndent += HandleCellIndent;
            gridCostItems.PrimaryView.CustomDrawCell += HandleCustomDrawCell;
            gridCostItems.PrimaryView.CellIndent += HandleCellIndent;
            
            // Forced so the cost item view is reset once now that its controller exists, even if
            // the selected detail is still null and so appears unchanged.
            UpdateSelectedWbsDetail(true);
        }

        private void HandleCellIndent(GridViewEx sender, GridViewEx.CellIndentEventArgs e)
        {
            // Passes the currently selected single detail, or null, to the shared indent logic.
            CostItemGUIUtils.HandleCellIndentCommon(sender, e, false, mSelectedDetail);
        }

        private void HandleModifyDragAction(object sender, DragEventArgs e, BusinessObjectFactory factory, BusinessObject source, BusinessObject destination)
        {
            // This is a read only gird so don't allow the drag operation.
            e.Effect = DragDropEffects.None;
        }

        private void HandleCustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            CostItemGUIUtils.HandleCustomDrawCellCommon((GridViewEx)sender, e, false, mSelectedDetail);
        }

        // Called when the panels visibility is changed.
        private void HandleDockManagerVisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            // Only the tree panel matters here, but action availability is refreshed for every
            // panel change.
            if (e.Panel == TreeContent)
            {
                if (e.Visibility != DockVisibility.Hidden)
                {
                    LoadTree();
                }
                else
                {
                    // Hiding the tree also drops its filter: FilterGrid(null) sets the filter code
                    // to null and the detail grid shows all utilized details again.
                    UnloadTree();
                    FilterGrid(null);
                }
            }

            ActionManager.UpdateActionAvailability();
        }

        //Called when the filter on the tree wbs details changes.
        void TreeWbsDetails_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            // A null node can arrive while focus is cleared; it is ignored so the current filter
            // stays in place.
            if (e.Node != null)
            {
                FilterGrid(e.Node);
                ActionManager.UpdateActionAvailability();
            }
        }

        // When the cell styles change either to be a group or the style for the cell has been selected within the assembly, grid.
        void TreeWbsDetails_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            BusinessObject bo = GetTreeObject(e.Node);
            if (bo != null)
            {
                DisplayStyle style = DisplayStyle.Normal;
                // Only the Code cell of a WBS detail gets colored; the flags are checked from
                // level 1 down, so the first matching level decides the color.
                if (bo is WbsDetail && e.Column.FieldName == "Code")
                {
                    style = bo.GetDisplayStyle(e.Column.FieldName);
                    if (style.HasFlag(DisplayStyle.AccountLevel1))
                    {
                        e.Appearance.BackColor = Variation.ColorAL1;
                    }
                    else if (style.HasFlag(DisplayStyle.AccountLevel2))
                    {
                        e.Appearance.BackColor = Variation.ColorAL2;
                    }
                    else if (style.HasFlag(DisplayStyle.AccountLevel3))
                    {
                        e.Appearance.BackColor = Variation.ColorAL3;
                    }
                    else if (style.HasFlag(DisplayStyle.AccountLevel4))
                    {
                        e.Appearance.BackColor = Variation.ColorAL4;
                    }
                    else if (style.HasFlag(DisplayStyle.AccountLevel5))
                    {
                        e.Appearance.BackColor = Variation.ColorAL5;
                    }
                }
            }
        }

        // Gets the business object based on the selected node.
        private BusinessObject GetTreeObject(TreeListNode node)
        {
            BusinessObject bo = null;
            // Reads no node values while the tree is loading or updating, and returns null when
            // the UID cell holds no Guid.
            if (node != null && !treeWbsDetails.IsLoading && !treeWbsDetails.IsUpdateInProgress && !treeWbsDetails.IsUpdateDataSourceInProgress
                && node?.GetValue("UID") is Guid uid)
            {
                bo = mWbsDetailFactory.GetWbsDetail(mJob, uid);
            }

            return bo;
        }

        private void PrepareTree()
        {
            treeWbsDetails.KeyFieldName = "UID";
            // The tree is built from the flat view by matching each row's ParentUID to another
            // row's UID.
            treeWbsDetails.ParentFieldName = "ParentUID";
            // Rows whose ParentUID is Guid.Empty become root nodes.
            treeWbsDetails.RootValue = Guid.Empty;
        }

        private TreeListColumn AddTreeListColumn(TreeListEx treeListEx, string fieldName, string caption)
        {
            TreeListColumn column = treeListEx.Columns.AddField(fieldName);
            column.Caption = caption;
            // The column was just added, so Count is its position and it is placed after the
            // existing columns.
            column.VisibleIndex = treeListEx.Columns.Count;
            column.OptionsColumn.AllowMove = false;
            column.OptionsColumn.AllowMoveToCustomizationForm = false;
            column.OptionsColumn.AllowSort = false;
            column.OptionsColumn.ShowInCustomizationForm = false;
            // Tree columns cannot be moved, sorted, hidden through customization or edited.
            column.OptionsColumn.AllowEdit = false;
            column.OptionsColumn.ReadOnly = false;
            column.BestFit();
            return column;
        }

        //Loads the Tree.
        private void LoadTree()
        {
            // Skips the load when the tree panel is missing or hidden, or when no WBS has been
            // chosen yet; OnLoad and the visibility handler call this again later.
            if (TreeContent == null || !TreeContent.Visible || mCurrentWbs == null)
            {
                return;
            }

            using (new WaitCursor())
            {
                // Handlers stay detached while the data source and columns are rebuilt, so style
                // and focus events do not fire against a half-built tree.
                DetachTreeListEventHandlers();
                // The view holds only the details of the current WBS, sorted by the hidden sort
                // column and limited to details used by the CBS, as in the grid.
                mTreeData = new BusinessObjectView(mJob, WbsDetailFactory.GetFactory(), true, "WbsUID", mCurrentWbs.UID);
                mTreeData.Sort = "HiddenSort";
                mTreeData.RowFilter = mUtilizedFilter;
                mTreeData.ResetItems();
                treeWbsDetails.ClearNodes();
                // Columns are rebuilt on every load, so only Code and Description are shown,
                // whatever layout came before.
                treeWbsDetails.Columns.Clear();

                AddTreeListColumn(treeWbsDetails, "Code", WbsDetailFactory.GetFactory().GetCaption("Code"));
                AddTreeListColumn(treeWbsDetails, "Description", WbsDetailFactory.GetFactory().GetCaption("Description"));

                treeWbsDetails.DataSource = mTreeData;
                treeWbsDetails.BestFitColumns();
                AttachTreeListEventHandlers();
                treeWbsDetails.LayoutChanged();

                // Focuses and expands the first root; because a root has no parent, FilterGrid
                // sets the filter code to null and the grid is left unfiltered.
                if (treeWbsDetails.Nodes.Count > 0)
                {
                    treeWbsDetails.Nodes.FirstNode.Expanded = true;
                    treeWbsDetails.FocusedNode = treeWbsDetails.Nodes.FirstNode;
                    FilterGrid(treeWbsDetails.Nodes.FirstNode);
                }
            }
        }

        //Unloads the Tree.
        private void UnloadTree()
        {
            // Detaches first so clearing the data source raises no tree events into this dialog.
            DetachTreeListEventHandlers();
            if (mTreeData != null)
            {
                // The data source is cleared before the view is disposed, so the tree never holds
                // a disposed source.
                treeWbsDetails.BeginUpdate();
                treeWbsDetails.DataSource = null;
                mTreeData.Dispose();
                mTreeData = null;
                treeWbsDetails.EndUpdate();
            }
        }

        // Tree view events
        private void AttachTreeListEventHandlers()
        {
            if (!mIsListentingToTreeListEvents)
            {
                mIsListentingToTreeListEvents = true;
                treeWbsDetails.NodeCellStyle += TreeWbsDetails_NodeCellStyle;
                treeWbsDetails.FocusedNodeChanged += TreeWbsDetails_FocusedNodeChanged;
            }
        }

        // Tree view events
        private void DetachTreeListEventHandlers()
        {
            if (mIsListentingToTreeListEvents)
            {
                treeWbsDetails.NodeCellStyle -= TreeWbsDetails_NodeCellStyle;
                treeWbsDetails.FocusedNodeChanged -= TreeWbsDetails_FocusedNodeChanged;
                mIsListentingToTreeListEvents = false;
            }
        }

        //Filters the Grdi based on the node.
        private void FilterGrid(TreeListNode node)
        {
            try
            {
                using (new WaitCursor())
                {
                    bool treeViewHadFocus = false;
                    // Focus is recorded only when the tree is idle, so it can be given back after
                    // the grid reset below, which may move focus to the grid.
                    if ((node != null) && (!treeWbsDetails.IsLoading) && (!treeWbsDetails.IsUpdateInProgress) && (!treeWbsDetails.IsUpdateDataSourceInProgress))
                    {
                        treeViewHadFocus = treeWbsDetails.Focused;
                    }

                    // Example: a root node gives null (no filter), while a child node with Code
                    // "1.2" gives "1.2", which keeps "1.2" and its descendants.
                    string filterWbsCode = node?.ParentNode == null ? null : (string)node["Code"];
                    // The grid is rebuilt only when the code actually changes, so focusing another
                    // root or the same node again does not reset the rows.
                    if (filterWbsCode != mTreeFilterWbsCode)
                    {
                        mTreeFilterWbsCode = filterWbsCode;
                        mWbsDetailRegisterController.View.ResetItems();
                        gridDetails.PrimaryView.ClearSelection();
                        // With no grouping, row 0 is the first data row; when grouped, DevExpress
                        // gives group rows negative handles, so -1 is used instead.
                        gridDetails.PrimaryView.FocusedRowHandle = gridDetails.PrimaryView.GroupCount == 0 ? 0 : -1;
                    }

                    // Not forced: the cost item view resets only if the selected detail changed.
                    UpdateSelectedWbsDetail(false);

                    if (treeViewHadFocus && !treeWbsDetails.Focused)
                    {
                        treeWbsDetails.Focus();
                    }
                }
            }
            catch (Exception er)
            {
                // Errors are logged and not rethrown, so a failed filter does not break the event
                // that triggered it.
                UtilityServices.Configuration.LogManager.Log(er);
            }
        }

        private void HandleGridDetailsFilterFit(object sender, FilterFitEventArgs e)
        {
            // Only override the filter if the grid detail is visible.
            if (e.IsFilterFit && (mTreeFilterWbsCode != null))
            {
                // Only the children of the tree node need to be included.
                bool found = false;
                // Walks from the row up through its parent details; a row is kept if it or any
                // ancestor has the tree code. Example: with "1.2", a row "1.2.3" whose parent is
                // "1.2" is kept, and "1.3" is dropped.
                for (WbsDetail detail = e.BusinessObject as WbsDetail; detail != null; detail = detail.ParentDetail)
                {
                    // An ordinal comparison, so codes must match exactly, including case.
                    if (string.Compare(detail.Code, mTreeFilterWbsCode, StringComparison.Ordinal) == 0)
                    {
                        found = true;
                        break;
                    }
                }
                // This can only narrow the base filter result, because the block runs only when
                // the row already fits.
                e.IsFilterFit = found;
            }
        }
        #endregion Constructor & Initialization
        #region Proposal - Loading and Saving

        //Gets the previous WBS
        private Wbs LoadPrevious()
        {
            // Empty or missing means nothing was saved for this user.
            string value = ProposalSettingFactory.GetFactory().GetSetting(mJob, mProposalOwner, mWbsSetting);
            if (!string.IsNullOrEmpty(value))
            {
                // new Guid throws a FormatException if the stored text is not in a GUID format.
                return WbsFactory.GetFactory().GetWbs(mJob, new Guid(value));
            }
            return null;
        }

        //Saves the given WBS as the previous WBS.
        private void SavePrevious(BusinessObject wbs)
        {
            Wbs currentWbs = LoadPrevious();
            // Writes only when the chosen WBS differs from the stored one, which avoids a save
            // each time the same WBS is picked again.
            if (currentWbs != wbs)
            {
                // A null WBS is stored as the text of Guid.Empty.
                ProposalSettingFactory.GetFactory().SaveSetting(mJob, mProposalOwner, mWbsSetting, (wbs == null ? Guid.Empty : wbs.UID).ToString());
            }
        }
        #endregion Proposal - Loading and Saving
        #region Event Handling

        //This is called when the WBS has been changed via the look up.
        private void HandleWbsChanged(object sender, BusinessObject newValue)
        {
            // Read before the new default filter is set, because clearing the filter afterwards
            // depends on whether one was applied to the old WBS.
            bool hasVisibleFilter = WbsItemGUIUtils.HasFilterApplied(gridDetails.PrimaryView);
            // The detail grid is limited to the chosen WBS plus the utilized filter; this happens
            // even when newValue is null.
            mWbsDetailRegisterController.SetDefaultFilter("WbsUID", newValue, mUtilizedFilter);

            // With no new WBS, the tree and mCurrentWbs are left as they were.
            if (newValue != null)
            {
                mCurrentWbs = newValue;
                // Unloading first disposes the old view before LoadTree builds one for the new
                // WBS.
                UnloadTree();
                LoadTree();
            }
            SavePrevious(newValue);

            if (hasVisibleFilter)
            {
                // A filter set up for the previous WBS is cleared so it does not apply to the new
                // one.
                HandleFilterClear(null, null);
            }
        }

        private void HandleFocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            UpdateSelectedWbsDetail();
        }
        
        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedWbsDetail();
        }

        private void UpdateSelectedWbsDetail(bool force = false)
        {
            // The grid's multi-selection is used first; if it is empty, the focused row stands in
            // as a single selection.
            var multiSelection = gridDetails.GetSelectedRows();
            if (multiSelection == null || multiSelection.Length == 0)
            {
                var focusedRow = gridDetails.PrimaryView.GetFocusedRow();
                if (focusedRow is IEditableObject)
                {
                    multiSelection = new[] { (IEditableObject) focusedRow };
                }
                else if (multiSelection == null)
                {
                    // Ensures the length check below never sees null.
                    multiSelection = Array.Empty<IEditableObject>();
                }
            }

            // Only a selection of exactly one row counts; selecting none or two or more rows sets
            // null, and the cost items are then shown unfiltered.
            WbsDetail selectedDetail = multiSelection.Length == 1 ? (WbsDetail)multiSelection[0] : null;
            if (force || mSelectedDetail != selectedDetail)
            {
                mSelectedDetail = selectedDetail;

                // Resetting makes the cost item grid run HandleCostItemsFilterFit again against
                // the new detail.
                mCostItemRegisterController?.View?.ResetItems();
            }
        }

        private void HandleDetailColumnReadOnly(BusinessObject businessObject, ColumnInfo info, ref bool readOnly)
        {
            if (info != null && businessObject != null)
            {
                // A column is read-only unless it is Quantity, QuantityRollUpUID or
                // IsQuantityRolledUp, and even those are read-only when the business object
                // reports them read-only for normal input.
                if (info.mColumnName != "Quantity" && info.mColumnName != "QuantityRollUpUID" &&
                    info.mColumnName != "IsQuantityRolledUp" || businessObject.IsColumnReadOnly(info.mColumnName, InputSource.Normal))
                {
                    readOnly = true;
                }
            }
        }

        private void HandleWbsDetailsGridViewLoaded(GridViewEx gridView)
        {
            // Columns change inside BeginUpdate, and the finally block makes sure EndUpdate runs
            // even if adding a column throws.
            gridView.BeginUpdate();
            try
            {
                gridView.HideColumn("IsUtilized");

                // One display currency is looked up and used for every added currency column.
                Currency currency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
                // Each custom property on WBS details takes its caption, editor, summary and
                // format from the cost item column named by SourcePropertyName.
                foreach (CustomPropertyDescriptor descriptor in mWbsDetailFactory.PropertyDescriptors.OfType<CustomPropertyDescriptor>())
                {
                    ColumnInfo sourceColumnInfo = CostItemFactory.GetFactory().GetColumnInfo(descriptor.SourcePropertyName);
                    AddColumnIfMissing(gridView, descriptor.Name, sourceColumnInfo, RegisterController.GetDefaultEditor(gridView.GridControlEx, sourceColumnInfo), currency);
                }
                gridView.RefreshColumnHeaderHeight();
            }
            finally
            {
                gridView.EndUpdate();
            }
        }

        private GridColumn AddColumnIfMissing(GridViewEx view, string columnName, ColumnInfo sourceColumnInfo, RepositoryItem editor, Currency currency)
        {
            // If the column already exists, for example from a saved layout, it is reused and its
            // caption and editor are refreshed instead of adding a second column.
            GridColumn column = view.Columns.ColumnByFieldName(columnName);
            if (column == null)
            {
                column = view.GridControlEx.AddColumn(view, columnName, sourceColumnInfo.mCaption, editor);
                column.BestFit();
            }
            else
            {
                column.Caption = sourceColumnInfo.mCaption;
                column.ColumnEdit = editor;
            }
            // Summary and format settings run on both paths, so a reused column gets the current
            // settings too.
            SetupSummaryItem(view, column, sourceColumnInfo);
            if (sourceColumnInfo.IsFormatable)
            {
                // The same currency is passed twice, once for each currency argument.
                mWbsDetailRegisterController.DecimalPrecisionController.AddGridColumn(column, sourceColumnInfo.DecimalPrecision, sourceColumnInfo.FieldFormat, currency, currency);
            }
            return column;
        }

        // Sets up the summary item or group summary item for the column of the grid.
        // If the info summary format is null then it is assumed that only the adjusted amount needs to be set, but not the group summary needs to be added.
        // Note that if the summary type is set to be set by the column then the setting of the column type overrides the grid control one setting.
        // This was the only way I could find that the behavior with the grid summary collection and the grid column collection can coexist.
        private void SetupSummaryItem(GridViewEx v, GridColumn column, ColumnInfo info)
        {
            SummaryItemType summary = SummaryItemType.None;
            string summaryFormat = info.SummaryFormat;
            // A non-null SummaryFormat is the only thing that turns on summing; otherwise the type
            // stays None.
            if (summaryFormat != null)
            {
                summary = SummaryItemType.Sum;
            }

            if (summary != SummaryItemType.None)
            {
                // An existing group summary for the same field is removed first, so repeated view
                // loads do not add duplicate summaries.
                GridSummaryItem item = v.GroupSummary.FirstOrDefault(x => {return x.FieldName == info.mColumnName;});
                if (item != null)
                {
                    v.GroupSummary.Remove(item);
                }
                v.GroupSummary.Add(summary, info.mColumnName, column, summaryFormat);
                column.SummaryItem.FieldName = info.mColumnName;
            }
            // Also runs when summary is None, which clears any summary a reused column had before.
            column.SummaryItem.SummaryType = summary;
        }
        #endregion Event Handling

        bool ICustomRegisterDialog.IsCustomColumn(BusinessObjectFactory factory, string columnName)
        {
            // A column counts as custom when the factory has a custom property descriptor with
            // exactly that name.
            return factory.PropertyDescriptors.OfType<CustomPropertyDescriptor>().Any(x => x.Name == columnName);
        }

        bool ICustomCurrencyColumnRegisterDialog.IsCurrencyFormatColumn(BusinessObjectFactory factory, BusinessObject bo, string columnName, out ICurrency currency,
                                                                        out DecimalPrecision precision, out FieldFormat format)
        {
            // The precision and format defaults are returned through the out parameters even when
            // the column is not a currency column.
            bool isCurrency = false;
            currency = null;
            precision = DecimalPrecision.UnitCost;
            format = FieldFormat.Currency;

            ColumnInfo sourceColumnInfo = CostItemFactory.GetFactory().GetColumnInfo(columnName);
            // Whether a column is a currency column is decided by the cost item column of the same
            // name, not by the factory passed in.
            if (sourceColumnInfo != null && sourceColumnInfo.mIsCurrencyDependentColumn)
            {
                isCurrency = true;
                precision = sourceColumnInfo.DecimalPrecision;
                format = sourceColumnInfo.FieldFormat;
                // A null business object gives a null currency even for a currency column.
                currency = bo?.DisplayedCurrency;
            }
            return isCurrency;
        }

        private void HandleCostItemGridViewLoaded(GridViewEx gridView)
        {
            // The primary view hides the filter-by and WBS columns; every detail view instead
            // hides the resource utilization columns.
            if (gridView == gridCostItems.PrimaryView)
            {
                CostItemGUIUtils.HideFilterByColumns(gridView);
                CostItemGUIUtils.HideWbsColumns(gridView);
            }
            else
            {
                CostItemGUIUtils.HideResourceUtilizationColumns(gridView);
            }
        }

        private void HandleCostItemsFilterFit(object sender, FilterFitEventArgs e)
        {
            // Filtering applies only when exactly one detail is selected, and rows that are not
            // cost items are never removed here.
            if (e.IsFilterFit && mSelectedDetail != null)
            {
                CostItem costItem = e.BusinessObject as CostItem;
                if (costItem != null)
                {
                    // The assignment is looked up within the selected detail's WBS.
                    var assignment = WbsDetailAssignmentFactory.GetFactory().GetWbsDetailAssignment(mJob, mSelectedDetail.WbsUID, costItem.UID);
                    // A cost item is dropped if it has no assignment in that WBS or if it is
                    // assigned to a different detail; descendants of the selected detail do not
                    // count.
                    if (assignment == null || assignment.WbsDetailUID != mSelectedDetail.UID)
                    {
                        e.IsFilterFit = false;
                    }
                }
            }
        }

        public override void HDDispose()
        {
            // Removes the handlers that Init and OnLoad attached, so the controllers and grids no
            // longer call back into this dialog.
            mWbsBoluc.BusinessObjectChanged -= HandleWbsChanged;
            mCostItemRegisterController.View.FilterFit -= HandleCostItemsFilterFit;
            gridDetails.PrimaryView.FocusedRowChanged -= HandleFocusedRowChanged;
            gridDetails.PrimaryView.SelectionChanged -= HandleSelectionChanged;
            gridCostItems.ViewLoaded -= HandleCostItemGridViewLoaded;
            gridDetails.ViewLoaded -= HandleWbsDetailsGridViewLoaded;
            gridDetails.PrimaryView.CustomDrawCell -= HandleCustomDrawCell;
            gridCostItems.PrimaryView.CustomDrawCell -= HandleCustomDrawCell;

            mWbsDetailRegisterController.RemoveBusinessObjectReadOnlyHandler(HandleDetailColumnReadOnly);
            mWbsDetailRegisterController.DragHelper.ModifyDragAction -= HandleModifyDragAction;

            // The tree view is disposed here, before the base class disposes its own resources.
            UnloadTree();
            mDockManager.VisibilityChanged -= HandleDockManagerVisibilityChanged;
            DetachTreeListEventHandlers();
            base.HDDispose();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The dock manager restores panel visibility before this point, so the tree is loaded
            // now if its panel is shown.
            DockPanel panel = TreeContent;
            if (panel != null && panel.Visible)
            {
                LoadTree();
            }
            // Subscribed only after the first load, so later panel show and hide events are the
            // only ones that load or unload the tree.
            mDockManager.VisibilityChanged += HandleDockManagerVisibilityChanged;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                mWbsDetailRegisterController.IsRowValidationSuspended = true; // Prevent the re calcs from happening. On close we will not validate the WBS details before they were.
                base.OnClosing(e);
            }
            finally
            {
                // Set back in finally, so validation resumes even if base.OnClosing throws.
                mWbsDetailRegisterController.IsRowValidationSuspended = false;
            }
        }

        protected override void LoadLayout()
        {
            try
            {
                mWbsDetailRegisterController.IsRowValidationSuspended = true; // Prevent the re calcs from happening. On load the grid is refreshed which causes validation on all columns.
                base.LoadLayout();
                // The rows are refreshed while validation is still suspended, so the refresh
                // triggers no recalculation.
                gridDetails.PrimaryView.DoRefreshRows();
            }
            finally
            {
                mWbsDetailRegisterController.IsRowValidationSuspended = false;
            }
        }

        private void mnuResetLayout_Click(object sender, EventArgs e)
        {
            RestoreDefaultLayout();
        }

        private void HandleFilterWBSLevel(object sender, System.EventArgs e)
        {
            // The level filter uses the WBS saved in the setting, not mCurrentWbs.
            Wbs previousWbs = LoadPrevious();
            // The selected detail is refreshed only when the helper reports that it changed the
            // grid.
            if (WbsItemGUIUtils.FilterToWbsLevel(this, gridDetails, mCollapsibleGridController, previousWbs))
            {
                UpdateSelectedWbsDetail();
            }
        }

        private void HandleFilterClear(object sender, System.EventArgs e)
        {
            // Clears the level filter in the detail grid and collapsible controller;
            // HandleWbsChanged also calls this with null arguments when the WBS changes.
            WbsItemGUIUtils.FilterClear(this, gridDetails, mCollapsibleGridController);
        }
    }
}
