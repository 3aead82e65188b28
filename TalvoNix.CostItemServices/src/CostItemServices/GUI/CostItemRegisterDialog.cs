/*
 * Runs the cost item register for one job. It shows a DevExpress master-detail grid of cost items
 * with employment detail views, next to an optional docked CBS tree bound to the same cost item
 * factory. Init builds the register controller and grid, then prepares the tree. OnLoad fills the
 * tree only when its dock panel is visible, and later dock visibility changes load or unload it.
 * The tree-filter flag decides whether focusing a node puts a hidden WBS-code filter on the grid
 * or opens that item's record. Column filters the grid cannot evaluate are checked row by row in
 * View_FilterFit while it is attached.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.ResourceServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.CostItemServices.BenchmarkServices;
using TalvoNix.JobServices.BenchmarkServices.GUI;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.PayItemServices.ImportExport;
using static TalvoNix.PayItemServices.ImportExport.BidWizard;
using TalvoNix.PayItemServices.Alternates.GUI;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Nearly every member reads mJob, which only Init assigns. Init must therefore run before the
    /// grid, the tree or any menu or event handler here is used.
    /// </summary>
    public class CostItemRegisterDialog : CostItemRegisterForm, IRegisterDialog
    {

        #region private member variables

        private Job                             mJob;
        /// <summary>
        /// One-element array wrapping mJob, built in Init alongside it.
        /// </summary>
        private Job[]                           mJobArray;
        private CostItemFactory                 mCostItemFactory;
        private EmploymentFactory               mEmploymentFactory;
        private RegisterController              mCostItemRegisterController;
        private BusinessObjectView              mTreeData;
        private DragDropHelper                  mTreeDragDropHelper;
        private CollapsibleGridController       mCollapsibleGridController;
        /// <summary>
        /// Placement of columns hidden through HideColumn, keyed by field name, so that
        /// RestoreColumn can put them back before the layout is saved on closing. It is cleared
        /// each time the primary view is loaded, so entries describe only the current layout.
        /// </summary>
        private Dictionary<string, GridColumnSavedState> mSavedGridColumnStates = new Dictionary<string, GridColumnSavedState>();
        /// <summary>
        /// Cleared whenever the custom colors change, just before the tree repaints.
        /// </summary>
        private Hashtable                       mStyles = new Hashtable();

        /// <summary>
        /// Snapshot of one column's placement, taken just before the column is hidden, so it can be
        /// returned to the same visible position and customization-form setting.
        /// </summary>
        private class GridColumnSavedState
        {
            public string FieldName
            {
                get;
                set;
            }
            
            public int VisibleIndex 
            { 
                get; 
                set; 
            }
            
            public bool ShowInCustomizationForm 
            { 
                get; 
                set; 
            }
        }

        /// <summary>
        /// Whichever of the grid or the tree last received focus. GetFocusedCostItem reads the
        /// focused item from the tree only when this is the tree; while it is still null the grid
        /// is used.
        /// </summary>
        internal Control mLastFocusedDentable;
        /// <summary>
        /// Snapshot of IsTreeDocked taken at load and at layout load; selection mode forces it to
        /// false.
        /// </summary>
        private bool                            mIsTreeDocked;
        /// <summary>
        /// True in filter mode, where focusing a tree node filters the grid, and false in
        /// navigation mode, where it opens the record. Combo index 0 maps to true and index 1 to
        /// false.
        /// </summary>
        private bool                            mIsTreeFilterActive;
        /// <summary>
        /// Raised between the tree data's before-update and updated events, so that focus changes
        /// the tree makes while rebuilding neither filter the grid nor open records.
        /// </summary>
        private bool                            mIgnoreTreeFocusedNodeChanged;
        /// <summary>
        /// Key under which a stored answer to the clear-filter confirmation is looked up in
        /// PromptClearFilter.
        /// </summary>
        private const string                    ClearFilterResponseCode = "ConfirmClearFilter";
        /// <summary>
        /// The handler fields below are created once in the constructor and kept, so each later -=
        /// uses the same instance that the matching += added.
        /// </summary>
        private EventHandler                    mDentableGotFocusHandler;
        private DevExpress.XtraGrid.ViewOperationEventHandler mViewRegisteredHandler;
        private DevExpress.XtraGrid.ViewOperationEventHandler mViewRemovedHandler;
        private GridControlEx.ViewLoadedHandler mViewLoadedHandler;
        private FilterFitEventHandler           mFilterFitHandler;
        /// <summary>
        /// Records whether mFilterFitHandler is attached to the controller's view.
        /// AddFilterFitHandler and RemoveFilterFitHandler use it so the handler is never attached
        /// twice or removed when absent.
        /// </summary>
        private bool                            mIsFilterFitHandler;
        private BusinessObjectViewUpdatedHandler mTreeDataBeforeUpdatedHandler;
        private BusinessObjectViewUpdatedHandler mTreeDataUpdatedHandler;
        private FocusedNodeChangedEventHandler  mTreeFocusedNodeChangedHandler;
        private EventHandler                    mTreeDoubleClickHandler;
        private KeyEventHandler                 mTreeKeyUpHandler;
        /// <summary>
        /// WBS code the grid's hidden filter currently targets. It is "0" after the filter was
        /// removed for a root or null node, and null before any tree filtering happened.
        /// </summary>
        private string                          mFilteredNode;
        private GetStateImageEventHandler       mTreeGetStateImageHandler;
        private GetSelectImageEventHandler      mTreeGetSelectImageHandler;
        private GetNodeDisplayValueEventHandler mTreeGetNodeDisplayValueHandler;
        private DragDropHelper.BusinessObjectsRequestEventHandler mTreeRequestDragObjectsHandler;
        private DragEventHandler                mTreeDragOverHandler;
        private GiveFeedbackEventHandler        mTreeGiveFeedbackHandler;
        private EventHandler                    mTreeDragLeaveHandler;
        private DragEventHandler                mTreeDragDropHandler;
        private RibbonPropertyBindingController mRpbcCostItems;
        /// <summary>
        /// Row handle remembered when a column filter turns on, and reselected when the filter
        /// turns off again.
        /// </summary>
        private int                             mCurrentSelectedRow;
        /// <summary>
        /// Guard that makes AttachTreeListEventHandlers and DetachTreeListEventHandlers idempotent,
        /// so repeated LoadTree and UnloadTree calls never double-subscribe or over-unsubscribe.
        /// </summary>
        private bool                            mIsListentingToTreeListEvents;
        /// <summary>
        /// Created once in OnLoad and then reused, so reloading the form does not add a second
        /// combo box to the register.
        /// </summary>
        private AlternateScenarioSelectionControl mAlternateSelectionControl;
        /// <summary>
        /// Static, so one status dialog reference is shared by every instance of this dialog;
        /// HandleRefreshBenchmarks passes it by ref so the helper can create or replace it.
        /// </summary>
        private static BenchmarkStatusDialog    mStatusDialog;
        private CostItemFactory.MaintainCBSStructureChangedEventHandler mMaintainCBSStructureChangedHandler;
        private GetCustomNodeCellStyleEventHandler mTreeNodeCellStyleHandler;
        private EventHandler                    mColumnPanelRowHeightChangedHandler;

        #endregion

        #region constructor

        /// <summary>
        /// Only builds delegates and subscribes to the form's Load event and the job factory. Grid
        /// and tree setup waits for Init, because no job is known yet.
        /// </summary>
        public CostItemRegisterDialog()
        {
            mDentableGotFocusHandler    = new EventHandler( HandleDentableGotFocus );
            mViewRegisteredHandler      = new DevExpress.XtraGrid.ViewOperationEventHandler( this.gridCostItems_ViewRegistered );
            mViewRemovedHandler         = new DevExpress.XtraGrid.ViewOperationEventHandler( this.gridCostItems_ViewRemoved );
            mViewLoadedHandler          = new GridControlEx.ViewLoadedHandler( this.gridCostItems_ViewLoaded );
            mFilterFitHandler           = new FilterFitEventHandler( this.View_FilterFit );
            mTreeDataBeforeUpdatedHandler = new BusinessObjectViewUpdatedHandler( this.mTreeData_BeforeBusinessObjectViewUpdated );
            mTreeDataUpdatedHandler     = new BusinessObjectViewUpdatedHandler( this.mTreeData_BusinessObjectViewUpdated );
            mTreeFocusedNodeChangedHandler = new FocusedNodeChangedEventHandler( this.treeCostItems_FocusedNodeChanged );
            mTreeDoubleClickHandler     = new EventHandler( this.treeCostItems_DoubleClick );
            mTreeKeyUpHandler           = new KeyEventHandler( this.treeCostItems_KeyUp );
            // These two fields are still null here, and += on a null delegate simply yields the
            // new delegate, so this acts as plain assignment.
            mTreeGetStateImageHandler   += new DevExpress.XtraTreeList.GetStateImageEventHandler( this.treeCostItems_GetStateImage );
            mTreeGetSelectImageHandler  += new DevExpress.XtraTreeList.GetSelectImageEventHandler( this.treeCostItems_GetSelectImage );
            mTreeGetNodeDisplayValueHandler = new GetNodeDisplayValueEventHandler( this.treeCostItems_GetNodeDisplayValue );
            mTreeRequestDragObjectsHandler = new DragDropHelper.BusinessObjectsRequestEventHandler( this.Drag_RequestObjects );
            mTreeDragOverHandler        = new DragEventHandler( this.treeCostItems_DragOver );
            mTreeGiveFeedbackHandler    = new GiveFeedbackEventHandler( this.treeCostItems_GiveFeedback );
            mTreeDragLeaveHandler       = new EventHandler( this.treeCostItems_DragLeave );
            mTreeDragDropHandler        = new DragEventHandler( this.treeCostItems_DragDrop );
            mTreeNodeCellStyleHandler   = new GetCustomNodeCellStyleEventHandler( HandleGetCustomNodeCellStyle );
            mMaintainCBSStructureChangedHandler = new CostItemFactory.MaintainCBSStructureChangedEventHandler( HandleMaintainCBSStructureChanged );
            mColumnPanelRowHeightChangedHandler = new EventHandler( HandleColumnPanelRowHeightChanged );

            Load += new EventHandler( HandleFormLoaded );
            // The job factory is obtained through GetFactory and outlives this form, so this
            // subscription stays in place until Dispose removes it.
            JobFactory.GetFactory().BusinessObjectsUpdated += new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler( HandleJobsUpdated );
        }


        /// <summary>
        /// Runs from base.OnLoad, before the rest of OnLoad. It therefore guarantees the
        /// CBSTreeFilterMode preference exists by the time OnLoad reads it through
        /// IsCBSTreeModeFilterInUserPreference.
        /// </summary>
        private void HandleFormLoaded( object sender, EventArgs e )
        {
            mRpbcCostItems = new RibbonPropertyBindingController();
            mRpbcCostItems.Init( this );
            // Binds the ribbon toggle to the job's IsQuantityFlagActive property once
            // SetBusinessObject below supplies the job.
            mRpbcCostItems.AddItem( "IsQuantityFlagActive", "ToggleIsQuantityFlagActive" );

            mRpbcCostItems?.SetBusinessObject( mJob );
            int selectIndex = 0;
            // The preference is a single byte. A zero first byte selects combo index 0 (filter
            // mode); any non-zero first byte selects index 1 (navigation). A missing preference is
            // written as one zero byte, so the first run defaults to filter mode.
            byte[] tempByteArray = UserPreferences.GetBinaryUserPreference( "CBSTreeFilterMode" );
            if( tempByteArray == null )
            {
                UserPreferences.SaveBinaryUserPreference( "CBSTreeFilterMode", new byte[ 1 ] );
            }
            else
            {
                if( BitConverter.ToBoolean( tempByteArray, 0 ) )
                {
                    selectIndex = 1;
                }
            }
            // The item order must match the stored byte: index 0 is the filter mode and index 1 is
            // navigation, as decoded in HandleCBSTreeFilterModeUpdated.
            string[] comboBoxItems = { UIContent.CBSTreeFilterModeFilter, UIContent.CBSTreeFilterModeNavigation };
            mRpbcCostItems.AddComboBox( "IsTreeFilterActive", comboBoxItems, selectIndex );
            mRpbcCostItems.ComboBoxUpdated += new EventHandler( HandleCBSTreeFilterModeUpdated );
        }

        /// <summary>
        /// Reacts only when this dialog's own job, loaded and ready, reports a change to
        /// IsOriginalBudgetEstablished. Updates to other jobs or other properties leave pay item
        /// creation unchanged.
        /// </summary>
        private void HandleJobsUpdated( BusinessObjectsUpdatedEventArgs arg )
        {
            if( arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any( e => {
                var job = ( Job )e.UpdatedObject;
                return job.IsLoaded && job.IsJobReady && job == mJob && e.IsChanged( "IsOriginalBudgetEstablished" );
            } ) )
            {
                UpdatePayItemCreation();
            }
        }

        /// <summary>
        /// May be reached from the job factory's event on a non-GUI thread. In that case it posts
        /// itself to the GUI thread and returns, and the posted call repeats the IsAlive check.
        /// Library jobs, or jobs whose original budget is established, block new pay item links in
        /// the primary view; other jobs allow them.
        /// </summary>
        private void UpdatePayItemCreation()
        {
            if( IsAlive )
            {
                if( GuiThreadInvoker.InvokeRequired )
                {
                    GuiThreadInvoker.BeginInvoke( new MethodInvoker( UpdatePayItemCreation ) );
                    return;
                }

                if( mJob.IsLibraryJob || mJob.IsOriginalBudgetEstablished )
                {
                    CostItemGUIUtils.DisableNewObjectCreation(
                        gridCostItems.PrimaryView,
                        mCostItemRegisterController,
                        mCostItemFactory,
                        "PayItemUID" );
                }
                else
                {
                    CostItemGUIUtils.EnableNewObjectCreation(
                        gridCostItems.PrimaryView,
                        mCostItemRegisterController,
                        mCostItemFactory,
                        "PayItemUID" );
                }
            }
        }

        #endregion

        #region IRegisterDialog Implementation

        /// <summary>
        /// Order matters here. PrepareAndLoadGrid creates mCostItemRegisterController, which the
        /// tree, the filter handlers and Dispose all rely on. The tree is prepared only outside
        /// selection mode, matching OnLoad, which also skips filling it there.
        /// </summary>
        public void Init( Job job, BusinessObjectFactory factory )
        {
            mJob                         = job;
            mJobArray                    = new Job[] { mJob };
            
            // Grid focus feeds HandleDentableGotFocus, which decides whether the grid or the tree
            // supplies the focused cost item.
            gridCostItems.GotFocus       += mDentableGotFocusHandler;
            mCostItemFactory             = CostItemFactory.GetFactory();
            mEmploymentFactory           = EmploymentFactory.GetFactory();

            PrepareAndLoadGrid();
            if( !IsSelectionModeActive )
            {
                PrepareTree();
            }
            
            // Recalc filters that reference WBS UIDs when a WBS changes
            WbsFactory.GetFactory().AddBusinessObjectsChangedEventHandler( job, new BusinessObjectFactory.BusinessObjectsChangedEventHandler( HandleWbsesChanged ) );

            // The column is hidden here and again in gridCostItems_ViewLoaded, so it stays hidden
            // after every primary view load.
            gridCostItems.PrimaryView.HideColumn("IsAllocationDistributionSubordinate");
        }

        /// <summary>
        /// All grid configuration runs between BeginUpdate and EndUpdate, so the grid refreshes
        /// once. gridCostItems_ViewLoaded is then called by hand for the already-loaded primary
        /// view. Tooltip, drawing, indent and CBS-structure handlers are attached afterwards.
        /// </summary>
        private void PrepareAndLoadGrid()
        {
            gridCostItems.BeginUpdate();

            // These two handlers give WBS columns their number of group levels and their per-level
            // unbound values.
            gridCostItems.PrimaryView.MultiLevelGroupColumn += HandleCustomGroupColumns;
            gridCostItems.PrimaryView.UnboundData += HandleUnboundData;
            // Register this grid with the register controller
            mCostItemRegisterController         = new RegisterController( mJob, this,
                new BusinessObjectFactory[] { mCostItemFactory, mEmploymentFactory, mEmploymentFactory }, null,
                gridCostItems, null, false, "IsCBSItem", true , false );
            // The controller built above receives the job, this dialog, the grid and a factory
            // list: the cost item factory, then the employment factory twice, the same factory the
            // two detail views are configured with below. Insert-key requests and read-only checks
            // are routed back to this dialog.
            mCostItemRegisterController.InsertRequested += new KeyEventHandler( HandleInsertRequested );
            mCostItemRegisterController.AddBusinessObjectReadOnlyHandler( HandleIsBusinessObjectReadOnly );

            // Detail view 0 is used here without checking DetailViewCount; later calls on detail
            // views do check it first.
            gridCostItems.GetDetailView( 0 ). OptionsCustomization.AllowFilter          = true;
            
            // Hookup vertical scroll to tell you where you are.
            gridCostItems.PrimaryView.VertScrollTipFieldName = "WbsCode";

            // Don't show 'new' row if the following is true
            mCostItemRegisterController.AllowNewItemRow = !mJob.IsMaintainingCBSStructure;
            // In CBS-structure maintenance mode the new-item row is hidden; otherwise WbsCode
            // stays writable while inserting. HandleMaintainCBSStructureChanged repeats these two
            // settings whenever that mode changes.
            if(!mJob.IsMaintainingCBSStructure )
            {
                gridCostItems.WriteWhenInsertColumns = new string[] { "WbsCode" };
            }
            // These two columns cannot be edited on a row that is still being inserted.
            gridCostItems.ReadOnlyWhenInsertColumns = new string[] { "DisplayedAssemblyQuantity", "PhaseCode" };

            // Hidden sort by WbsCode gives us the sort we need.  Use the hidden sort so that user can set sort
            gridCostItems.PrimaryView.EnableHiddenSortColumn( "HiddenSort", "WbsCode", DevExpress.Data.ColumnSortOrder.Ascending, false );
            // Multi-selection in the first detail view lets several employments be acted on at
            // once.
            if( gridCostItems.DetailViewCount > 0 )
            {
                gridCostItems.GetDetailView( 0 ).OptionsSelection.MultiSelect = true;
            }

            // Registered views get a default sort, and loaded views get column hiding and
            // filter-fit setup.
            gridCostItems.ViewRegistered += mViewRegisteredHandler;
            gridCostItems.ViewRemoved    += mViewRemovedHandler;
            gridCostItems.ViewLoaded     += mViewLoadedHandler;

            // Opening a filter popup shows a bubble-help warning, and filter changes save or
            // restore the selected row.
            gridCostItems.PrimaryView.ShowFilterPopupListBox += HandleShowFilterPopupListBox;
            gridCostItems.PrimaryView.ColumnFilterChanged += HandleColumnFilterChanged;
            
            // Sort by PayItemUID
            CostItemGUIUtils.SetPayItemSort( gridCostItems.PrimaryView, mCostItemRegisterController );
            
            // Disable new Employments and non-direct Assemblies/Resources in the detail views
            if( gridCostItems.DetailViewCount > 0 )
            {
                // The detail views block new rows that would pick a ResourceUID, so employments
                // cannot be created directly in them.
                CostItemGUIUtils.DisableNewObjectCreation(
                    gridCostItems.GetDetailView( 0 ),
                    mCostItemRegisterController,
                    mEmploymentFactory,
                    "ResourceUID" );
            }

            if( gridCostItems.DetailViewCount > 1 )
            {
                CostItemGUIUtils.DisableNewObjectCreation(
                    gridCostItems.GetDetailView( 1 ),
                    mCostItemRegisterController,
                    mEmploymentFactory,
                    "ResourceUID" );
            }

            // Applies the pay item rule for the job's current budget state; HandleJobsUpdated
            // calls it again when that state changes.
            UpdatePayItemCreation();

            // Disable new WorkersComp overrides in the main view
            CostItemGUIUtils.DisableNewObjectCreation(
                gridCostItems.PrimaryView,
                mCostItemRegisterController,
                mCostItemFactory,
                "WorkersCompOverrideUID" );

            // The collapsible controller acts on rows whose IsCBSItem equals true. It is
            // registered as an action consumer for the primary view, so the ActionManager can
            // route actions to it.
            mCollapsibleGridController = new CollapsibleGridController( mJob, mCostItemRegisterController, mCostItemFactory );
            mCollapsibleGridController.FilterColumnName = "IsCBSItem";
            mCollapsibleGridController.FilterValue      = true;
            ( ( TalvoNix.JobServices.ActionManager )ActionManager ).AddActionConsumer( mCollapsibleGridController, gridCostItems.PrimaryView, mCostItemRegisterController );

            // A change in column header height realigns the tree's header, so the tree rows line
            // up with the grid rows.
            gridCostItems.PrimaryView.ColumnPanelRowHeightChanged += mColumnPanelRowHeightChangedHandler;

            // Force an update by calling ResetItems (the data is already updated)
            if( gridCostItems.PrimaryView.DataSource is IHDObjectView )
            {
                ( ( IHDObjectView )gridCostItems.PrimaryView.DataSource ).ResetItems();
            }

            // The primary view is already loaded by now, so its ViewLoaded logic is run directly
            // after EndUpdate.
            gridCostItems.EndUpdate();
            gridCostItems_ViewLoaded( gridCostItems.PrimaryView );

            // Subscribes only for this job. HandleMaintainCBSStructureChanged then keeps the
            // new-item row and the WbsCode write rule in step with the job.
            mCostItemFactory.AddMaintainCBSStructureChangedEventHandler( mJob, mMaintainCBSStructureChangedHandler );

            gridCostItems.GetCustomToolTip += HandleCustomToolTip;

            // The primary view and every detail view share the same draw and indent handlers.
            // Dispose removes the CustomDrawCell subscriptions.
            gridCostItems.PrimaryView.CustomDrawCell += HandleCustomDrawCell;
            gridCostItems.PrimaryView.CellIndent += HandleCellIndent;
            foreach( GridViewEx detailGrid in gridCostItems.DetailViews )
            {
                detailGrid.CustomDrawCell += HandleCustomDrawCell;
                detailGrid.CellIndent += HandleCellIndent;
            }
        }

        /// <summary>
        /// Delegates to the common cost item indent logic with the same fixed arguments that
        /// HandleCustomDrawCell passes.
        /// </summary>
        private void HandleCellIndent( GridViewEx sender, GridViewEx.CellIndentEventArgs e )
        {
            CostItemGUIUtils.HandleCellIndentCommon( sender, e, true, null );
        }

        private void HandleCustomDrawCell( object sender, RowCellCustomDrawEventArgs e )
        {
            CostItemGUIUtils.HandleCustomDrawCellCommon( ( GridViewEx )sender, e, true, null );
        }
        
        /// <summary>
        /// Sets a custom tooltip only over primary-view cells whose row is a CostItem and whose
        /// field has tooltip text. In every other case the event stays unhandled and the grid's
        /// default tooltip applies.
        /// </summary>
        private void HandleCustomToolTip( GridControlEx sender, GetCustomToolTipEventArgs e )
        {
            var hoverInfo = e.HoverInfo;
            if( hoverInfo.Column == null || hoverInfo.Column.View != gridCostItems.PrimaryView )
            {
                return;
            }
            // Group rows and other non-cost-item rows return null here, which ends the handler.
            var costItem = hoverInfo.Column.View.GetRow( hoverInfo.RowHandle ) as CostItem;
            if( costItem == null )
            {
                return;
            }

            string toolTip = GetCustomTooltipText( hoverInfo.Column, costItem );
            if( toolTip == null )
            {
                return;
            }

            e.ToolTipText = toolTip;
            e.IsHandled = true;
        }

        /// <summary>
        /// Returns null for any column other than the two supported fields, which tells
        /// HandleCustomToolTip to keep the default.
        /// </summary>
        private string GetCustomTooltipText( GridColumn hoveredColumn, CostItem hoveredCostItem )
        {
            switch( hoveredColumn.FieldName )
            {
                case "QuantityFlagWarning":
                    return GetQuantityWarningTooltipText( hoveredCostItem );
                case "IsSuspendedByUser":
                    return GetIsSuspendedToolTipText( hoveredCostItem );
                default:
                    return null;
            }
        }
        /// <summary>
        /// Builds the warning tooltip from the actual quantities. For example, actual 12.5 with a
        /// zero secondary gives the tooltip prefix, "12.5" at Quantity precision and the unit text.
        /// A secondary of 3 then appends ", 3" and the secondary unit text.
        /// </summary>
        private static string GetQuantityWarningTooltipText( CostItem hoveredCostItem )
        {
            if( !hoveredCostItem.QuantityFlagWarning )
            {
                return null;
            }

            // Both the warning flag and HasQuantityFlagWarning must agree; if either is false, no
            // custom tooltip is shown.
            if( !hoveredCostItem.HasQuantityFlagWarning( out var actualQty, out var actualQty2 ) )
            {
                return null;
            }

            string toolTip = UIContent.CostItemQuantityFlagToolTip + " " +
                             DecimalPrecisionController.FormatValue(
                                 DecimalPrecision.Quantity,
                                 FieldFormat.Number,
                                 null,
                                 actualQty.DisplayValue ) + " " +
                             hoveredCostItem.GetColumnValueText( "UnitOfMeasureUID" );

            // The secondary quantity is appended only when it is non-zero, so single-unit items
            // show one value.
            if( !BusinessObject.IsZero( actualQty2 ) )
            {
                toolTip = toolTip + ", " +
                          DecimalPrecisionController.FormatValue(
                              DecimalPrecision.Quantity,
                              FieldFormat.Number,
                              null,
                              actualQty2.DisplayValue ) + " " +
                          hoveredCostItem.GetColumnValueText( "SecondaryUnitOfMeasureUID" );
            }

            return toolTip;
        }
        
        /// <summary>
        /// The suspended column's tooltip is the item's SuspendedReasons text.
        /// </summary>
        private static string GetIsSuspendedToolTipText( CostItem hoveredCostItem )
        {
            return hoveredCostItem.SuspendedReasons;
        }

        /// <summary>
        /// When a filter becomes active, a row handle is stored: the first selected handle if more
        /// than one row is selected, otherwise 0. When the filter goes off again, that stored
        /// handle is reselected.
        /// </summary>
        private void HandleColumnFilterChanged( object sender, EventArgs e )
        {
            if( gridCostItems.PrimaryView.ActiveFilterEnabled )
            {
                var focusedRows = gridCostItems.PrimaryView.GetSelectedRows();
                mCurrentSelectedRow = focusedRows != null && focusedRows.Length > 1 ? focusedRows[ 0 ] : 0;
            }
            else
            {
                gridCostItems.SelectRow( mCurrentSelectedRow );
            }
        }

        /// <summary>
        /// Shows the CBS column-filter warning bubble every time a column's filter list opens.
        /// </summary>
        private void HandleShowFilterPopupListBox( object sender, FilterPopupListBoxEventArgs e )
        {
            BubbleHelp.Show(
                "ColumnFilterCBSLegMix",
                UIContent.CBSColumnFilterWarning,
                gridCostItems,
                false,
                false );
        }

        /// <summary>
        /// Binds the tree by UID and ParentUID with Guid.Empty as root value, so cost items whose
        /// ParentUID is empty become top-level nodes. The drag helper lets dragging start from tree
        /// nodes.
        /// </summary>
        private void PrepareTree()
        {
            treeCostItems.KeyFieldName = "UID";
            treeCostItems.ParentFieldName = "ParentUID";
            treeCostItems.RootValue = Guid.Empty;

            mTreeDragDropHelper = new DragDropHelper( mJob, null, new object[] { mCostItemFactory, mEmploymentFactory } );
            mTreeDragDropHelper.EnableBeginDrag( treeCostItems );
        }

        /// <summary>
        /// Attaches the tree data events, tree control events, drag handlers and color and
        /// record-dialog listeners as one set. The flag guard lets LoadTree call it on every load
        /// without stacking duplicates.
        /// </summary>
        private void AttachTreeListEventHandlers()
        {
            if( !mIsListentingToTreeListEvents )
            {
                mIsListentingToTreeListEvents = true;

                mTreeData.BeforeBusinessObjectViewUpdated += mTreeDataBeforeUpdatedHandler;
                mTreeData.BusinessObjectViewUpdated       += mTreeDataUpdatedHandler;

                treeCostItems.FocusedNodeChanged                 += mTreeFocusedNodeChangedHandler;
                treeCostItems.DoubleClick                        += mTreeDoubleClickHandler;
                treeCostItems.KeyUp                              += mTreeKeyUpHandler;
                treeCostItems.GotFocus                           += mDentableGotFocusHandler;
                treeCostItems.GetStateImage                      += mTreeGetStateImageHandler;
                treeCostItems.GetSelectImage                     += mTreeGetSelectImageHandler;
                treeCostItems.GetNodeDisplayValue                += mTreeGetNodeDisplayValueHandler;
                treeCostItems.NodeCellStyle                      += mTreeNodeCellStyleHandler;

                // The drag helper exists only after PrepareTree, which is skipped in selection
                // mode, hence the null check.
                if( mTreeDragDropHelper != null )
                {
                    mTreeDragDropHelper.RequestSelectedBusinessObjects += mTreeRequestDragObjectsHandler;
                }
                treeCostItems.DragOver                           += mTreeDragOverHandler;
                treeCostItems.GiveFeedback                       += mTreeGiveFeedbackHandler;
                treeCostItems.DragLeave                          += mTreeDragLeaveHandler;
                treeCostItems.DragDrop                           += mTreeDragDropHandler;

                // The color and record-dialog listeners belong to the same attach/detach pair, so
                // they are active only while the tree is loaded.
                Variation.CustomColorsChanged += HandleCustomColorsChanged;

                RecordDialogController.RecordDialogActivated += RecordDialogController_RecordDialogActivated;
            }
        }

        /// <summary>
        /// Mirror of AttachTreeListEventHandlers. It removes exactly the same set and clears the
        /// flag last, so a second call does nothing.
        /// </summary>
        private void DetachTreeListEventHandlers()
        {
            if( mIsListentingToTreeListEvents )
            {
                mTreeData.BeforeBusinessObjectViewUpdated -= mTreeDataBeforeUpdatedHandler;
                mTreeData.BusinessObjectViewUpdated       -= mTreeDataUpdatedHandler;

                treeCostItems.FocusedNodeChanged                 -= mTreeFocusedNodeChangedHandler;
                treeCostItems.DoubleClick                        -= mTreeDoubleClickHandler;
                treeCostItems.KeyUp                              -= mTreeKeyUpHandler;
                treeCostItems.GotFocus                           -= mDentableGotFocusHandler;
                treeCostItems.GetStateImage                      -= mTreeGetStateImageHandler;
                treeCostItems.GetSelectImage                     -= mTreeGetSelectImageHandler;
                treeCostItems.GetNodeDisplayValue                -= mTreeGetNodeDisplayValueHandler;
                treeCostItems.NodeCellStyle                      -= mTreeNodeCellStyleHandler;

                if( mTreeDragDropHelper != null )
                {
                    mTreeDragDropHelper.RequestSelectedBusinessObjects -= mTreeRequestDragObjectsHandler;
                }
                treeCostItems.DragOver                           -= mTreeDragOverHandler;
                treeCostItems.GiveFeedback                       -= mTreeGiveFeedbackHandler;
                treeCostItems.DragLeave                          -= mTreeDragLeaveHandler;
                treeCostItems.DragDrop                           -= mTreeDragDropHandler;

                Variation.CustomColorsChanged                    -= HandleCustomColorsChanged;

                RecordDialogController.RecordDialogActivated     -= RecordDialogController_RecordDialogActivated;

                mIsListentingToTreeListEvents                    = false;
            }
        }

        /// <summary>
        /// base.OnLoad raises the Load event, so HandleFormLoaded has already stored the
        /// filter-mode preference before it is read below. In selection mode the tree is neither
        /// filled nor wired to dock visibility.
        /// </summary>
        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );

            // Tree filtering mode does not generate tree objects out in selection mode
            if( !IsSelectionModeActive )
            {
                // Now that tree is on the form, fill it
                var treeDockPanel = TreeContent;
                // A hidden tree panel is not filled now; HandleDockManagerVisibilityChanged loads
                // it when the panel is shown.
                if( treeDockPanel != null && treeDockPanel.Visible )
                {
                    LoadTree();
                }

                // Save current state
                mIsTreeDocked = IsTreeDocked;
                // Reads the preference that HandleFormLoaded wrote when it was missing, so the
                // byte array is present here.
                mIsTreeFilterActive = IsCBSTreeModeFilterInUserPreference;
                UpdateTreeContentTitle();

                // Connect the handler
                mDockManager.VisibilityChanged += HandleDockManagerVisibilityChanged;

                // Match tree to grid, which will have been loaded
                if( treeDockPanel != null )
                {
                    // Copies the grid's row height to the tree, so CBS rows in both controls line
                    // up.
                    treeCostItems.RowHeight = gridCostItems.PrimaryView.RowHeight;
                }

                if( mAlternateSelectionControl == null )
                {
                    // Add the Alternate Selection filter combo box to the Register
                    mAlternateSelectionControl = AlternateScenarioSelectionControl.AddToRegister( this, mJob );
                }
            }
            
        }

        #endregion

        #region GridControlEx event handlers

        /// <summary>
        /// A view that arrives with no sorted columns is sorted by RowNumber, so detail rows have a
        /// stable order.
        /// </summary>
        private void gridCostItems_ViewRegistered( object sender, DevExpress.XtraGrid.ViewOperationEventArgs e )
        {
            if( ((GridViewEx)e.View).SortedColumns.Count == 0 )
            {
                CostItemGUIUtils.SetupGridSort( (GridViewEx)e.View, "RowNumber", true );
            }
        }
        private void gridCostItems_ViewRemoved( object sender, DevExpress.XtraGrid.ViewOperationEventArgs e )
        {

        }
        
        /// <summary>
        /// Returns null when no state was saved for the field since the last view load.
        /// </summary>
        private GridColumnSavedState GetColumnState( string fieldName )
        {
            if( !this.mSavedGridColumnStates.ContainsKey( fieldName ) )
            {
                return null;
            }
            return this.mSavedGridColumnStates[ fieldName ];
        }

        /// <summary>
        /// Records only a column that exists and is visible, and overwrites any earlier record for
        /// the same field.
        /// </summary>
        private void SaveColumnState( string fieldName, GridViewEx gridView )
        {
            var column = gridView.Columns[ fieldName ];
            if( column != null && column.Visible )
            {
                this.mSavedGridColumnStates[ column.FieldName ] = new GridColumnSavedState { FieldName = column.FieldName, VisibleIndex = column.VisibleIndex, ShowInCustomizationForm = column.OptionsColumn.ShowInCustomizationForm };
            }
        }

        /// <summary>
        /// Hides the column, and if required, restores it when the grid is closed/disposed
        /// </summary>
        /// <param name="fieldName"></param>
        private void HideColumn( string fieldName, GridViewEx gridView )
        {
            // Only a visible column is hidden through the column overload, so the saved state
            // always describes a real visible position.
            var column = gridView.Columns[ fieldName ];
            if( column != null && column.Visible )
            {
                HideColumn( column, gridView );
            }

        }
        /// <summary>
        /// Hides the column, and if required, restores it when the grid is closed/disposed
        /// </summary>
        /// <param name="column"></param>
        private void HideColumn( GridColumn column, GridViewEx gridView )
        {
            {
                // Saves the placement before hiding, because hiding the column changes its
                // VisibleIndex and the original position would be lost.
                mSavedGridColumnStates[ column.FieldName ] = new GridColumnSavedState { FieldName = column.FieldName, VisibleIndex = column.VisibleIndex, ShowInCustomizationForm = column.OptionsColumn.ShowInCustomizationForm };
            }

            gridView.HideColumn( column.FieldName );
        }

        /// <summary>
        /// Restores a column hidden by HideColumn to its saved position
        /// </summary>
        private void RestoreColumn( string fieldName )
        {
            // Puts a column hidden through HideColumn back on the primary view; nothing happens if
            // the field was never saved or the column no longer exists. For example, IsAutoInclude
            // hidden from VisibleIndex 3 gets VisibleIndex 3 back.
            if( mSavedGridColumnStates.ContainsKey( fieldName ) )
            {
                var savedState = mSavedGridColumnStates[ fieldName ];
                if( savedState != null )
                {
                    var column = gridCostItems.PrimaryView.Columns[ fieldName ];
                    if( column != null )
                    {
                        column.OptionsColumn.ShowInCustomizationForm = savedState.ShowInCustomizationForm;
                        column.VisibleIndex = savedState.VisibleIndex;
                    }
                }
            }
        }
        #endregion

        #region view-related methods

        /// <summary>
        /// For the primary view it resets saved column states, hides the filter-by columns, sets up
        /// filter-fit handling, places IsAutoInclude and refreshes WBS captions. Other views only
        /// hide their resource utilization columns.
        /// </summary>
        private void gridCostItems_ViewLoaded( GridViewEx gridView )
        {
            if( gridView == gridCostItems.PrimaryView )
            {
                // A newly loaded layout makes earlier saved positions meaningless, so they are
                // dropped.
                mSavedGridColumnStates.Clear();
                bool needFilterFitHandler = false;

                // The filter-by columns are always hidden. If any of them still carries a
                // ColumnFilterInfoEx with a filter, for example a saved view with a
                // FilterByResource filter, View_FilterFit must run, so it is attached and the
                // items are reset to re-evaluate every row.
                foreach( var columnName in CostItemGUIUtils.GetFilterByColumns() )
                {
                    var column = gridView.Columns[ columnName ];
                    if( column != null )
                    {
                        gridView.HideColumn( columnName );
                        needFilterFitHandler |= column.FilterInfo is ColumnFilterInfoEx exInfo && exInfo.Filter != null;
                    }
                }

                if( needFilterFitHandler )
                {
                    AddFilterFitHandler();
                    mCostItemRegisterController.View.ResetItems();
                }
                else
                {
                    RemoveFilterFitHandler();
                }

                // IsAutoInclude is hidden for non-library jobs and restored on closing. For a
                // library job in the standard view it is moved to the first position instead.
                if( !mJob.IsLibraryJob )
                {
                    HideColumn( "IsAutoInclude", gridView );
                }
                else if( gridCostItems.SavedViewManager.ViewName == gridCostItems.SavedViewManager.StandardView )
                {
                    // move IsAutoInclude to the 1st column when the Standard view is open
                    var column = gridCostItems.PrimaryView.Columns[ "IsAutoInclude" ];
                    if( column != null )
                    {
                        column.VisibleIndex = 0;
                    }
                }

                //Update the wbs column headers now that the columns are created.
                UpdateWbsColumnCaptions( false );

                gridCostItems.PrimaryView.HideColumn("IsAllocationDistributionSubordinate");
            }
            else
            {
                CostItemGUIUtils.HideResourceUtilizationColumns( gridView );
            }
        }

        /// <summary>
        /// WBS changes may come from another thread, so the caption update is posted to the GUI
        /// thread with reset true, which also re-runs the filters.
        /// </summary>
        private void HandleWbsesChanged( BusinessObjectsChangedEventArgs arg )
        {
            GuiThreadInvoker.BeginInvoke( new Action<bool>( UpdateWbsColumnCaptions ), true );
        }

        /// <summary>
        /// Skipped once the form is disposed, because the posted call can arrive after closing.
        /// When reset is true the whole item list is recalculated, because changed column captions
        /// do not raise a filter change.
        /// </summary>
        private void UpdateWbsColumnCaptions( bool reset )
        {
            if( !IsDisposed )
            {
                var visibleColumnNames = new SortedDictionary<Guid, string>();
                CostItemGUIUtils.UpdateWbsColumnCaptions( mJob, gridCostItems.PrimaryView, visibleColumnNames );

                // Filter caption might be changed, OnFilterChanged not called when column visiblity changed
                // Force full recalculation of includefilter
                if( reset )
                {
                    mCostItemRegisterController.View.ResetItems();
                }
            }
        }

        #endregion
        
        #region TreeListEx event handlers

        /// <summary>
        /// WbsCode "0" is shown as the job total code and codes starting with "0." are shown blank;
        /// for example, "0.3" appears empty while "1.2" is unchanged. The ImageIndex column shows
        /// the computed node icon.
        /// </summary>
        private void treeCostItems_GetNodeDisplayValue( object sender, GetNodeDisplayValueEventArgs e )
        {
            // ----------------------------
            // WBS Code
            // ----------------------------
            if( e.Column.FieldName.Equals( "WbsCode" ) )
            {
                // This really means CBS root
                if( "0".Equals( e.Value ) )
                {
                    e.Value = CostItem.JobTotalCbsCode;
                }
                else if( e.Value is string && e.Value.ToString().StartsWith( "0." ) )
                {
                    e.Value = DBNull.Value;
                }
            }
            // ----------------------------
            // CostItem Image
            // ----------------------------
            else if( e.Column.FieldName.Equals( "ImageIndex" ) )
            {
                e.Value = GetImageIndex( e.Node );
            }
        }


        /// <summary>
        /// On Delete, if the focused tree item allows deletion, the shared EditDelete action runs;
        /// in filter mode the grid is then refiltered to the newly focused node. Exceptions are
        /// logged and rethrown.
        /// </summary>
        private void treeCostItems_KeyUp( object sender, KeyEventArgs e )
        {
            try {

                if( e.KeyData == Keys.Delete )
                {
                    BusinessObject obj = GetTreeObject( treeCostItems.FocusedNode );
                    if( obj != null && obj.CanBeDeleted )
                    {
                        ActionManager.DoAction( "EditDelete" );
                        if( mIsTreeFilterActive )
                        {
                            FilterGrid( treeCostItems.FocusedNode );
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                LogManager.Log( ex );
                throw;
            }
            
        }


        /// <summary>
        /// Supplies the object under the mouse-down point, which need not be the focused node. An
        /// empty area adds nothing, so no drag starts.
        /// </summary>
        private void Drag_RequestObjects( object sender, DragDropHelper.BusinessObjectsRequestEventArgs e )
        {
            BusinessObject obj = GetTreeObject( treeCostItems.CalcHitInfo( e.MouseDownPoint ).Node );
            if( obj != null )
            {
                e.BusinessObjects.Add( obj );
            }
        }

        /// <summary>
        /// Only data in the "BidBuildDragAndDropData" format is accepted. The effect starts as None
        /// and stays None while the tree is loading or updating. The cursor chosen here is read
        /// back by treeCostItems_DragDrop to decide between inserting a sibling and adding a child.
        /// </summary>
        private void treeCostItems_DragOver( object sender, DragEventArgs e )
        {
            e.Effect = DragDropEffects.None;

            if( e.Data.GetDataPresent( "BidBuildDragAndDropData" ) )
            {
                Point controlMousePosition = treeCostItems.PointToClient( new Point( e.X, e.Y ) );

                TreeListNode dropToNode = treeCostItems.CalcHitInfo( controlMousePosition ).Node;
                // Dropping over empty space below the nodes targets the first root node instead.
                if( dropToNode == null && treeCostItems.Nodes.Count > 0 )
                {
                    dropToNode = treeCostItems.Nodes[0];
                }

                if( dropToNode != null && !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
                {
                    // Get the dragged object
                    var dragObjects = DragDropHelper.GetArrayListFromArgs( e );
                    BusinessObject firstDragObject = ( BusinessObject )DragDropHelper.GetFirstObjectFromArgs( e );
                    // IsDefaultDragMove marks a direct drag. It changes whether a copy or move is
                    // offered in the cases below.
                    bool isDirectDrag = firstDragObject.IsDefaultDragMove;
            
                    // Get the parent object
                    BusinessObject firstParent = GetTreeObject(dropToNode);
                    BusinessObjectFactory firstFactory = firstParent.Factory;
                    
                    // We need to determine if the control key is held, how the current factory would react
                    bool isControlHeld  = DragDropHelper.IsControlHeld( e.KeyState );

                    var action = BusinessObjectFactory.InsertActionFlags.None;
                    // The parent's factory decides which overload it needs: the whole dragged
                    // list, or only the first object.
                    if( firstFactory.UseArrayListInGetAllowedInsertAction )
                    {
                        action = firstFactory.GetAllowedInsertAction( mJob, dragObjects, firstParent, isControlHeld );
                    }
                    else
                    {
                        action = firstFactory.GetAllowedInsertAction( mJob, firstDragObject, firstParent, isControlHeld );
                    }

                    // Did factory deem DragDrop is appropriate
                    if( action > BusinessObjectFactory.InsertActionFlags.None )
                    {
                        // The flags are tested in priority order Default, Copy, Move. A factory
                        // answer of Default gives Link. Copy gives Copy only for indirect drags or
                        // with Ctrl held. Move depends on the job and the keys.
                        if( ( action & BusinessObjectFactory.InsertActionFlags.Default ) > 0 )
                        {
                            // Default we know what to do
                            e.Effect = DragDropEffects.Link;
                        }
                        else if( ( action & BusinessObjectFactory.InsertActionFlags.Copy ) > 0 )
                        {
                            // Default is not to copy in the CostItemFactory and Copy is an alternative to default
                            if( !isDirectDrag || isControlHeld )
                            {
                                e.Effect = DragDropEffects.Copy;
                            }
                        }
                        else if( ( action & BusinessObjectFactory.InsertActionFlags.Move ) > 0 )
                        {
                            // Within the same job, a direct drag without Ctrl moves, and Shift
                            // without Ctrl also moves. Ctrl, an indirect drag or a different
                            // source job copies instead.
                            if( ( isDirectDrag && mJob == firstDragObject.JobAttachedTo ||
                                DragDropHelper.IsShiftHeld( e.KeyState ) ) && !isControlHeld )
                            {
                                // Move within job or shift key is held
                                e.Effect = DragDropEffects.Move;
                            }
                            else if( !isDirectDrag || isControlHeld || mJob != firstDragObject.JobAttachedTo )
                            {
                                // Copy between jobs or control key is held
                                e.Effect = DragDropEffects.Copy;
                            }
                        }
                        // With an effect chosen, the cursor shows insert-as-sibling versus
                        // add-as-child. Sibling insertion needs the AddSibling flag and the
                        // pointer on a row edge.
                        if( e.Effect != DragDropEffects.None )
                        {
                            // We have an insert effect now, show the user what we are about to do
                            bool insert = DragDropHelper.IsActionActive( BusinessObjectFactory.InsertActionFlags.AddSibling, action ) &&
                                treeCostItems.IsOnRowEdge( controlMousePosition );

                            // The CBS structure will never be changed by dragging a child over another, unless this is the default link
                            if( !insert && !firstDragObject.CanBeInserted && e.Effect != DragDropEffects.Link )
                            {
                                // A non-insertable object dragged onto a parent of its own type,
                                // or with no parent, is treated as an insert rather than becoming
                                // a child.
                                if( firstParent == null || firstParent.GetType() == firstDragObject.GetType() )
                                {
                                    insert = true;
                                }
                            }

                            // Use Insert cursor if copy alternative is not used, and if insert
                            if( !insert )
                            {
                                // If neither rule chose insert, the parent's factory has the final
                                // say; it is told whether the effect is Copy.
                                insert = firstFactory.UseInsertWhenDragDrop( firstDragObject, firstParent, e.Effect == DragDropEffects.Copy );
                            }

                            // The four cursors encode both the effect and insert versus child, and
                            // DragDrop reads the insert part back from the cursor.
                            if( insert )
                            {
                                if( e.Effect == DragDropEffects.Move )
                                {
                                    Cursor.Current = gridCostItems.MoveInsert;
                                }
                                else
                                {
                                    Cursor.Current = gridCostItems.CopyInsert;
                                }
                            }
                            else if( e.Effect == DragDropEffects.Move )
                            {
                                Cursor.Current = gridCostItems.MoveSubordinate;
                            }
                            else
                            {
                                Cursor.Current = gridCostItems.CopySubordinate;
                            }
                        }
                        else
                        {
                            // This branch cannot be reached with an effect other than None, so it
                            // resets the cursor before the final check sets the no-drop cursor.
                            SetCursorDefault();
                        }
                    }
                }
            }

            // If we cannot drag, set cursor
            if( e.Effect == DragDropEffects.None )
            {
                // Any path that left the effect as None, including a wrong data format or a busy
                // tree, ends with the no-drop cursor.
                Cursor.Current = Cursors.No;
            }
        }

        /// <summary>
        /// Keeps the cursor that DragOver set; with default cursors the insert and subordinate
        /// distinction would be lost.
        /// </summary>
        private void treeCostItems_GiveFeedback( object sender, GiveFeedbackEventArgs e )
        {
            e.UseDefaultCursors = false; // We change the cursor manually
        }

        /// <summary>
        /// Leaving the tree shows the no-drop cursor until another control's DragOver changes it.
        /// </summary>
        private void treeCostItems_DragLeave( object sender, EventArgs e )
        {
            Cursor.Current = Cursors.No; // End drag mode
        }

        private void SetCursorDefault()
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Insert mode is recovered from the cursor left by the last DragOver, so both handlers
        /// must use the same four cursors. AddSibling is then added to the action derived from the
        /// drop effect.
        /// </summary>
        private void treeCostItems_DragDrop( object sender, DragEventArgs e )
        {
            // Where are we dropping this object (and what is the hit object)?
            bool insert = ( Cursor.Current == gridCostItems.CopyInsert || Cursor.Current == gridCostItems.MoveInsert );
            // Switching to the wait cursor only after reading it keeps the insert decision intact.
            Cursor.Current = Cursors.WaitCursor;

            var action = DragDropHelper.GetActionFromEffect( e.Effect );

            if( insert )
            {
                action = action | BusinessObjectFactory.InsertActionFlags.AddSibling;
            }

            // We need a list of objects to check IsDefaultDragMove property and to check other flags if the drop here
            // is a valid target

            Point controlMousePosition = treeCostItems.PointToClient( new Point( e.X, e.Y ) );

            // The same empty-area fallback as in DragOver, so the drop lands on the node that
            // DragOver evaluated.
            TreeListNode dropToNode = treeCostItems.CalcHitInfo( controlMousePosition ).Node;
            if( dropToNode == null && treeCostItems.Nodes.Count > 0 )
            {
                dropToNode = treeCostItems.Nodes[0];
            }

            if( dropToNode != null && !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
            {
                BusinessObject firstParent = GetTreeObject( dropToNode );
                BusinessObjectFactory firstFactory = firstParent.Factory;

                // The factory receives a parent list, which here always holds exactly the one
                // drop-target object.
                ArrayList parents = new ArrayList();

                // Add more parents for multiple selection support
                parents.Add( firstParent );

                // Perform drag/drop        

                treeCostItems.BeginUpdate();
                // EndUpdate is in finally, so the tree leaves update mode even when
                // ProcessDragDrop throws. BusinessObjectException is shown as a warning; other
                // exceptions propagate after EndUpdate.
                try
                {
                    // The drag payload is completed with the job, the parent, the action and the
                    // target control and form before it is handed to the factory.
                    var args = DragDropHelper.GetDragDropDataFromArgs( e );

                    args.Job                = mJob;
                    args.ParentBusinessObjects   = parents;
                    args.InsertAction       = action;
                    args.DragToControl      = treeCostItems;
                    args.DragToForm         = treeCostItems.FindForm();

                    firstFactory.ProcessDragDrop( args );
                }
                catch( BusinessObjectException ex )
                {
                    Utility.MessageBoxShow( ex.Message, UIContent.WarningMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning );
                }
                finally 
                {
                    treeCostItems.EndUpdate();
                }
            }
            // Restore the cursor
            Cursor.Current = Cursors.Default;
        }
        
        #endregion

        #region tree/grid event handlers and methods

        /// <summary>
        /// Returns null while the tree is loading or updating, or when the node's UID is not a
        /// Guid. Otherwise it looks the item up by UID in the job, independent of any grid filter.
        /// </summary>
        private BusinessObject GetTreeObject( TreeListNode node )
        {
            BusinessObject obj = null;
            if( node != null && !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
            {
                if( node[ "UID" ] is Guid )
                {
                    obj = mCostItemFactory.GetCostItem( mJob, (Guid)node[ "UID" ] );
                }
            }
            return obj;
        }

        /// <summary>
        /// Does nothing unless the tree panel exists and is visible, which keeps the tree unloaded
        /// while hidden. The data view, column options and event handlers are rebuilt from scratch
        /// on each call.
        /// </summary>
        private void LoadTree()
        {
            if( TreeContent == null || !TreeContent.Visible )
            {
                return;
            }

            using( new WaitCursor() )
            {
                // Unloading first detaches the handlers and disposes the previous data view, so
                // reloading never leaves two views or double subscriptions.
                UnloadTree();

                // ItemChangedEventFilterColumns limits node reloads to changes in UID, ParentUID,
                // WbsCode, Description and IsLeaf. Edits to other columns do not rebuild the tree.
                mTreeData = new BusinessObjectView( mJob, mCostItemFactory, true, "IsCBSItem", true );

                // Tell tree list to reload nodes when these columns change
                mTreeData.ItemChangedEventFilterColumns = new string[] { "UID", "ParentUID", "WbsCode", "Description", "IsLeaf" };

                // Note that Hidden Sort performs same sorting as column order (it's the same calc, but is a
                // hidden column)

                mTreeData.Sort = "HiddenSort";
                mTreeData.ResetItems();
                // The view is reset and sorted before binding, so the tree builds its nodes in
                // HiddenSort order.
                treeCostItems.DataSource = mTreeData;
                // Adjust tree column settings
                foreach( TreeListColumn column in treeCostItems.Columns )
                {
                    // The tree is read-only for column layout and sorting, so the user can neither
                    // edit cells nor rearrange columns.
                    column.OptionsColumn.AllowEdit = false;
                    column.OptionsColumn.AllowMove = false;
                    column.OptionsColumn.AllowMoveToCustomizationForm = false;
                    column.OptionsColumn.AllowSort = false;
                    column.OptionsColumn.ReadOnly = false;
                    column.OptionsColumn.ShowInCustomizationForm = false;
                }
                // Expands the first root node so its top level of CBS items is visible straight
                // after loading.
                treeCostItems.Nodes.FirstNode.Expanded = true;

                // Handlers are attached only after binding and setup, so the initial population
                // does not trigger filtering or record opening.
                AttachTreeListEventHandlers();

                treeCostItems.LayoutChanged();
            }
        }

        /// <summary>
        /// Handlers are detached before the data view is disposed, so disposal raises nothing into
        /// this dialog. The data source is cleared inside an update block.
        /// </summary>
        private void UnloadTree()
        {
            DetachTreeListEventHandlers();
            if( mTreeData != null )
            {
                treeCostItems.BeginUpdate();

                treeCostItems.DataSource = null;
                mTreeData.Dispose();
                mTreeData = null;

                treeCostItems.EndUpdate();
            }
        }

        /// <summary>
        /// Switches into selection mode and hides the docked panels, including the tree.
        /// </summary>
        public override void ActivateSelectionMode( bool allowMultiSelect, Filter filter )
        {
            // Selection mode treats the tree as undocked and hides all panels.
            base.ActivateSelectionMode( allowMultiSelect, filter );

            mIsTreeDocked = false;

            // The visibility handler is removed first, so hiding the panels does not run
            // UnloadTree or FilterGrid.
            mDockManager.VisibilityChanged -= HandleDockManagerVisibilityChanged;
            Utility.HideAllPanels( mDockManager );
        }

        /// <summary>
        /// For each live assembly employment whose assembly's master row is already expanded, the
        /// employment row in detail view 0 is expanded recursively. Collapsed assemblies and
        /// deleted objects are skipped.
        /// </summary>
        private void ExpandAssemblyEmployments( ArrayList assemblyEmployments )
        {
            if( !IsDisposed && !IsHDDisposed )
            {
                foreach( AssemblyEmployment assemblyEmployment in assemblyEmployments )
                {
                    if( !assemblyEmployment.IsDeleted )
                    {
                        CostItem assembly = assemblyEmployment.CostItem;
                        if( assembly != null && !assembly.IsDeleted )
                        {
                            int assemblyHandle = gridCostItems.GetRowHandleByKey( gridCostItems.PrimaryView, assembly );
                            if( gridCostItems.PrimaryView.GetMasterRowExpandedEx( assemblyHandle, 0 ) )
                            {
                                if( gridCostItems.PrimaryView.GetDetailView( assemblyHandle, 0 ) is GridViewEx detailView )
                                {
                                    int assemblyEmploymentHandle = gridCostItems.GetRowHandleByKey( detailView, assemblyEmployment );
                                    gridCostItems.ExpandRecursively( detailView, assemblyEmploymentHandle );
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Saves the focused node's UID, the top visible index and the expanded keys in the tree's
        /// Tag, then starts an update. mTreeData_BusinessObjectViewUpdated restores them and calls
        /// the matching EndUpdate.
        /// </summary>
        private void mTreeData_BeforeBusinessObjectViewUpdated( IHDObjectView view )
        {
            // mIgnoreTreeFocusedNodeChanged will be turned off by mTreeData_BusinessObjectViewUpdated

            mIgnoreTreeFocusedNodeChanged = true;
            // A null Tag means nothing to restore, which is the result when no node is focused.
            treeCostItems.Tag = null;

            TreeListNode focusedNode = treeCostItems.FocusedNode;

            // Need to track both FocusedNode and last expanded node, because the tree gets created on demand,
            // so the expanded node is usually a partially-generated row that gets created after a grid filter change,
            // and the Focused Node does not survive the process.  We do not root UID node key

            if( focusedNode != null )
            {
                ArrayList expandedNodeKeys = treeCostItems.ExpandedNodeKeys;

                Guid? focusedNodeUid = focusedNode[ "UID" ] as Guid?;
                int topVisibleNodeIndex = treeCostItems.TopVisibleNodeIndex;
                
                // Example: focus on an item with 12 nodes scrolled off the top stores {that UID,
                // 12, expanded keys}.
                treeCostItems.Tag = new object[] { focusedNodeUid, topVisibleNodeIndex, expandedNodeKeys };
            }
            // The BeginUpdate here is balanced by the EndUpdate in the updated handler, so the two
            // view events must arrive in pairs.
            treeCostItems.BeginUpdate();
        }

        /// <summary>
        /// Re-applies the state saved before the update: expansion first, then the scroll position,
        /// then focus by UID. Focus is skipped when that item is no longer in the tree.
        /// </summary>
        private void mTreeData_BusinessObjectViewUpdated( IHDObjectView view )
        {
            // Unfortunately, the first time we click on the grid, and the view is updated, we will lose our
            // focusednode settings (the tree expands to a certain point and we focus on the first expanded node it comes across.

            object[] restoreFocusState = ( object[] )treeCostItems.Tag;
            // Without saved state, only the ignore flag is cleared before EndUpdate.
            if( restoreFocusState == null )
            {
                mIgnoreTreeFocusedNodeChanged = false;
            }
            else
            {
                Guid? focusedNodeUid = ( Guid? )restoreFocusState[ 0 ];
                int topVisibleNodeIndex = ( int )restoreFocusState[ 1 ];
                ArrayList expandedNodeKeys = ( ArrayList )restoreFocusState[ 2 ];

                // Clear the cache
                treeCostItems.Tag = null;

                // Attempt to expand using node keys
                treeCostItems.ForcePendingReloadNodes(); // Allow expanding into pending nodes

                // Attempt to reopen selected expanded nodes (if any)
                if( expandedNodeKeys != null )
                {
                    // The saved keys are applied after the pending nodes are forced to load, so
                    // expansion can reach nodes created on demand.
                    treeCostItems.ExpandedNodeKeys = expandedNodeKeys;
                }
                
                // The flag is cleared before focus is restored. In filter mode the restored focus
                // therefore reaches FilterGrid, which changes nothing when the WBS code matches
                // mFilteredNode.
                mIgnoreTreeFocusedNodeChanged = false;
                // The scroll position is restored before focusing, so MakeNodeVisible only scrolls
                // when the restored node is outside that view.
                treeCostItems.TopVisibleNodeIndex = topVisibleNodeIndex;

                // Reset focus
                if( focusedNodeUid != null )
                {
                    TreeListNode restoreFocusToNode = treeCostItems.FindNodeByKeyID( focusedNodeUid );
                    if( restoreFocusToNode != null )
                    {
                        treeCostItems.FocusedNode = restoreFocusToNode;
                        treeCostItems.MakeNodeVisible( restoreFocusToNode );
                    }
                }
            }

            treeCostItems.EndUpdate();
        }

        /// <summary>
        /// Icon choice: 0 for a root item or any item with child cost items; 2 for dependent items
        /// or the predefined business tax and bond items; 1 for every other UID, including one that
        /// is not found. -1 is returned only when the node has no Guid UID.
        /// </summary>
        private int GetImageIndex( TreeListNode node )
        {
            Guid? uid = node[ "UID" ] as Guid?;
            int imageIndex = -1;
            CostItem costItem;
            if( uid != null )
            {
                // Use get factory so we know its due to the update event, otherwise we might be editing
                // things that don't matter
                costItem = ( CostItem )mCostItemFactory.GetBusinessObject( mJob, (Guid)uid );

                // Get the image index
                if( costItem != null && (costItem.ParentUID == Guid.Empty || costItem.ChildCostItems.Length > 0) )
                {
                    imageIndex = 0;
                    return imageIndex;
                }
                else if( costItem != null && ( costItem is DependentCostItemBase || costItem.PredefinedID == (int)CostItem.PredefinedItemIds.BusinessTax || costItem.PredefinedID == (int)CostItem.PredefinedItemIds.Bond ))
                {
                    imageIndex = 2;
                    return imageIndex;
                }
                else
                {
                    imageIndex = 1;
                }
            }

            return imageIndex;
        }
        
        /// <summary>
        /// The state and select images both use GetImageIndex, so the icon stays the same when the
        /// node is selected.
        /// </summary>
        private void treeCostItems_GetStateImage( object sender, GetStateImageEventArgs e )
        {
            if( e.Node != null )
            {
                e.NodeImageIndex = GetImageIndex( e.Node );
            }
        }

        private void treeCostItems_GetSelectImage( object sender, GetSelectImageEventArgs e )
        {
            if( e.Node != null )
            {
                e.NodeImageIndex = GetImageIndex( e.Node );
            }
        }

        /// <summary>
        /// Ignored while the tree data is rebuilding. In filter mode the grid is filtered to the
        /// node and action availability refreshed. In navigation mode the node's record opens only
        /// when ResetVisibleDialog returns true for it.
        /// </summary>
        private void treeCostItems_FocusedNodeChanged( object sender, FocusedNodeChangedEventArgs e )
        {
            if( mIgnoreTreeFocusedNodeChanged )
            {
                return;
            }

            if( e.Node != null )
            {
                if( mIsTreeFilterActive )
                {
                    FilterGrid( e.Node );
                    ActionManager.UpdateActionAvailability();
                }
                else
                {
                    var costItem = GetTreeObject( e.Node ) as CostItem;
                    if( costItem != null && RecordDialogController.ResetVisibleDialog( costItem, typeof( CostItem ) ) )
                    {
                        OpenCostItemRecord( costItem );
                    }
                }
            }
        }

        /// <summary>
        /// Opens the record of the double-clicked cost item.
        /// </summary>
        private void treeCostItems_DoubleClick( object sender, EventArgs e )
        {
            // Uses the node under the current mouse position, so a double click on empty space
            // opens nothing.
            TreeListNode node = GetClickedCostItemNode();
            if( node != null && !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
            {
                var costItem = mCostItemFactory.GetCostItem( mJob, ( Guid )node[ "UID" ] );
                OpenCostItemRecord( costItem );
            }
        }

        /// <summary>
        /// Finance items open the job's cash flow dialog instead of a record. A null item is
        /// ignored.
        /// </summary>
        public void OpenCostItemRecord( CostItem costItem )
        {
            if( costItem is FinanceCostItem )
            {
                JobFactory.GetFactory().GetCashFlowController().ShowDialogFromRegister( mJob );
            }
            else if( costItem != null )
            {
                mCostItemRegisterController.OpenBusinessObjects( new ArrayList( new object[] { costItem } ) );
            }
            
        }

        /// <summary>
        /// Hit-tests the current mouse position. It returns null over an empty row, outside any
        /// node, or while the tree is loading or updating.
        /// </summary>
        private TreeListNode GetClickedCostItemNode()
        {
            TreeListNode node = null;

            if( !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
            {
                TreeListHitInfo hitInfo = treeCostItems.CalcHitInfo( treeCostItems.PointToClient( Control.MousePosition ) );
                if( hitInfo.HitInfoType != HitInfoType.EmptyRow && hitInfo.Node != null )
                {
                    node = hitInfo.Node;
                }
            }

            return node;
        }

        /// <summary>
        /// Sets or clears the grid's hidden filter for a tree node. A root node or null removes a
        /// WBS filter that was applied earlier. Any other node filters to its WBS code and all
        /// codes below it. Focus is handed back to the tree if the tree had it.
        /// </summary>
        private void FilterGrid( TreeListNode node )
        {
            try {

                using( new WaitCursor() )
                {
                    // The tree's focus is read before filtering, because changing the grid filter
                    // can move focus away.
                    bool treeFocused = false;
                    bool filterChanged = false;

                    if( node != null && !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
                    {
                        treeFocused = treeCostItems.Focused;
                    }

                    // 1) Check if root node selected
                    // 2) Implies no WbsCode
                    string wbsCode = node == null ? null : ( string )node[ "WbsCode" ];
                    // A null node, a node without WbsCode, or a root node means "show everything".
                    if( ( wbsCode == null ) || ( node.ParentNode == null ) )
                    {
                        // need to check if previously we added a hidden filter
                        if( ( mFilteredNode != null ) && ( mFilteredNode != "0" ) )
                        {
                            // restore hidden filter(ie. remove hidden filter in our case)
                            mFilteredNode = "0";

                            // The filter is cleared only if one is set; filterChanged then
                            // triggers the selection reset below.
                            if( gridCostItems.PrimaryView.HiddenFilter != null )
                            {
                                gridCostItems.PrimaryView.HiddenFilter = null;
                                filterChanged = true;
                            }
                        }
                    }
                    else
                    {
                        // Focusing a node with the same WBS code as the last filter does nothing,
                        // which avoids refiltering on repeated focus events.
                        if( wbsCode != mFilteredNode )
                        {
                            // save the filtered node
                            mFilteredNode = wbsCode;

                            // filter queries
                            // case 1: find a "current" node, just match the wbscode
                            string filter1Exp = wbsCode;

                            // case 2: others like children and grandchildren(if any), use regular expression
                            string filter2Exp = string.Format( @"^({0}\.)", wbsCode.Replace( ".", @"\." ) );

                            // create filter criteria objects

                            // case 1: find a "current" node, just match the wbscode
                            Filter filter1 = new Filter();
                            filter1.AddCondition( "WbsCode", Condition.OperatorType.EQUAL, filter1Exp );

                            // case 2: others like children and grandchildren(if any), use regular expression
                            Filter filter2 = new Filter();
                            filter2.AddCondition( "WbsCode", Condition.OperatorType.MATCH, filter2Exp );
                            // BooleanOp OR on the second filter makes the combined filter accept
                            // rows matching either condition.
                            filter2.BooleanOp = Condition.BooleanType.OR;

                            // combine the two filters in the OR logic
                            Filter filters = new Filter();
                            filters.AddFilter( filter1 );
                            filters.AddFilter( filter2 );

                            // set the grid filter
                            gridCostItems.PrimaryView.HiddenFilter = filters;
                            filterChanged = true;
                        }
                    }

                    if( filterChanged )
                    {
                        gridCostItems.PrimaryView.ClearSelection();
                        // Clears the selection and focuses row 0 when ungrouped, or handle -1, the
                        // first group row in DevExpress grids, when grouped.
                        gridCostItems.PrimaryView.FocusedRowHandle = gridCostItems.PrimaryView.GroupCount == 0 ? 0 : -1;
                    }

                    // Returns focus to the tree only if the tree had focus before the filter
                    // change.
                    if( treeFocused && !treeCostItems.Focused )
                    {
                        treeCostItems.Focus();
                    }
                }

            } catch( Exception ex )
            {
                // Exceptions are logged and swallowed, so a failed filter leaves the grid as it
                // was without surfacing an error.
                LogManager.Log( ex );
            }

            
        }
        #endregion

        #region Tree and Grid Layout methods

        /// <summary>
        /// Removes subscriptions to shared factories and to controllers that can outlive the form,
        /// then unloads the tree. base.Dispose runs in finally, even if one of these steps throws.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            try
            {
                if( disposing )
                {
                    // The job, WBS and cost item factories are obtained through GetFactory and
                    // outlive the form, so their handlers must be removed to release it.
                    Load -= HandleFormLoaded;
                    JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;
                    WbsFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler( mJob, HandleWbsesChanged );
                    mCostItemRegisterController.RemoveBusinessObjectReadOnlyHandler( HandleIsBusinessObjectReadOnly );

                    // UnloadTree detaches the tree handlers and disposes the tree data view.
                    UnloadTree();
                    mCostItemFactory.RemoveMaintainCBSStructureChangedEventHandler( mJob, mMaintainCBSStructureChangedHandler );
                    mDockManager.VisibilityChanged -= HandleDockManagerVisibilityChanged;

                    if( mRpbcCostItems != null )
                    {
                        mRpbcCostItems.ComboBoxUpdated -= new EventHandler( HandleCBSTreeFilterModeUpdated );
                    }
                    gridCostItems.PrimaryView.CustomDrawCell -= HandleCustomDrawCell;
                    foreach( GridViewEx detailView in gridCostItems.DetailViews )
                    {
                        detailView.CustomDrawCell -= HandleCustomDrawCell;
                    }
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
        }

        /// <summary>
        /// Detaches the tree handlers, then restores IsAutoInclude before SaveLayout. The saved
        /// layout thus keeps the column at the user's position instead of the hidden state this
        /// dialog imposed.
        /// </summary>
        protected override void OnFormClosing( FormClosingEventArgs e )
        {

            DetachTreeListEventHandlers();

            foreach( string columnName in new[] { "IsAutoInclude" } )
            {
                 RestoreColumn( columnName );
            }

            SaveLayout();
            base.OnFormClosing( e );
        }

        #endregion

        #region Method to open a pay item checker

        /// <summary>
        /// Existing-job wizard mode: replace cost items while the CBS structure is maintained,
        /// otherwise add them. For example, a non-maintained job with no items whose PredefinedID
        /// is 0 switches to copy mode. The focused grid item is passed to the wizard.
        /// </summary>
        private void mnuItemBidWizard_Click( object sender, EventArgs e )
        {
            var wizardType = WizardType.ExistingJob;
            var wizardSubType = mJob.IsMaintainingCBSStructure ? WizardSubType.ReplaceCostItems : WizardSubType.AddCostItems;
            if( mCostItemFactory.GetBusinessObjects( mJob, "PredefinedID", 0 ).Count == 0 &&
                wizardSubType == WizardSubType.AddCostItems )
            {
                // Forcing copy pay items for empty register.
                wizardSubType = WizardSubType.CopyCostItems;
            }
            var costItem = ( CostItem )RegisterController.GetBusinessObjectFromRowHandle( gridCostItems.PrimaryView, gridCostItems.PrimaryView.FocusedRowHandle );
            BidWizard.Instance.RunWizard( this, mJob, wizardType, wizardSubType, new object[] { costItem } );
        }


        /// <summary>
        /// Action availability only updates on form and row changes. It is refreshed here when
        /// focus moves between the grid and the tree, so tree-based actions see the right source.
        /// </summary>
        private void HandleDentableGotFocus( object sender, EventArgs e )
        {
            // We need to update actions after focus changes if the focused control is a dentable
            // Action UI is only updated on form change and new selected grid row changes
            if( mLastFocusedDentable != sender )
            {
                mLastFocusedDentable = ( Control )sender;
                ActionManager.UpdateActionAvailability();
            }
        }

        /// <summary>
        /// Takes the tree's focused node when the tree had focus last, otherwise the primary grid's
        /// focused row. Non-cost-item objects give null.
        /// </summary>
        internal CostItem GetFocusedCostItem()
        {
            BusinessObject obj = null;
            if( mLastFocusedDentable == treeCostItems )
            {
                obj = GetTreeObject( treeCostItems.FocusedNode );
            }
            else
            {
                obj = RegisterController.GetBusinessObjectFromRowHandle( gridCostItems.PrimaryView, gridCostItems.PrimaryView.FocusedRowHandle );
            }

            return obj as CostItem;
        }

        /// <summary>
        /// Looks up the focused tree node by UID, ignoring the grid's hidden filter. It returns
        /// null while the tree is loading or updating.
        /// </summary>
        private CostItem GetFocusedNodeCostItem()
        {
            CostItem costItem = null;

            if( !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
            {
                var node = treeCostItems.FocusedNode;
                if( node != null )
                {
                    // Get the cost item by UID without regard to the current hidden filter setting
                    costItem = mCostItemFactory.GetCostItem( mJob, ( Guid )node[ "UID" ] );
                }
            }

            return costItem;
        }

        /// <summary>
        /// In a detail view with rows, Insert adds an employment. Otherwise it inserts a cost item
        /// only when a non-predefined item has focus. Any other case leaves the key unhandled.
        /// </summary>
        private void HandleInsertRequested( object sender, KeyEventArgs e )
        {
            BaseView gridView = ( ( GridControl )gridCostItems ).FocusedView;
            if( ( gridView.IsDetailView ) && ( ( GridView )gridView ).RowCount > 0 )
            {
                // Employment (resource or assembly) is the new item
                mCostItemRegisterController.DoAction( "InsertResource" );
                e.Handled   = true;
            }
            else
            {
                CostItem costItem = GetFocusedCostItem();
                if( costItem != null && !costItem.IsPredefined )
                {
                    mCostItemRegisterController.DoAction( "Insert" );
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A null business object here means a job-level value. For AllowAsBuiltChoice, read-only
        /// then follows the job's IsTrackingAllowedForAnyItem, but only when nothing else has
        /// already made the cell read-only.
        /// </summary>
        private void HandleIsBusinessObjectReadOnly( BusinessObject businessObject, ColumnInfo info, ref bool readOnly )
        {
            // Allow Job level change even when CostItem is read only
            if( businessObject == null && !readOnly && info.mColumnName == "AllowAsBuiltChoice" )
            {
                readOnly = mJob.IsTrackingAllowedForAnyItem;
            }
        }

        /// <summary>
        /// Turns the total cost question back on in user preferences.
        /// </summary>
        private void HandleEnableCostQuestion( object sender, EventArgs e )
        {
            UserPreferences.AskTotalCostQuestion = true;
        }

        private TreeListNode FindTreeListNode( Guid uid )
        {
            return treeCostItems.FindNodeByKeyID( uid );
        }

        /// <summary>
        /// A null object returns null; otherwise the node is found by the object's UID.
        /// </summary>
        private TreeListNode FindTreeListNode( BusinessObject bo )
        {
            if( bo == null ) return null;
            return FindTreeListNode( bo.UID );
        }

        /// <summary>
        /// In navigation mode, focus follows the record dialog: when a dialog for one cost item of
        /// this job activates, the tree focuses that item's node.
        /// </summary>
        private void RecordDialogController_RecordDialogActivated( RecordDialogController controller )
        {
            if( !IsDisposed && !mIsTreeFilterActive && mJob.Equals( controller.Job ) && typeof( CostItem ).IsAssignableFrom( controller.BusinessObjectType ) )
            {
                ArrayList objects = controller.GetBusinessObjects();

                if( objects.Count == 1 && objects[ 0 ] is CostItem )
                {
                    TreeListNode node = FindTreeListNode( ( CostItem )objects[ 0 ] );
                    if( node != null )
                    {
                        // The focus handler is detached while setting focus, so moving the tree to
                        // match the dialog does not open the record again.
                        treeCostItems.FocusedNodeChanged -= mTreeFocusedNodeChangedHandler;
                        treeCostItems.FocusedNode = node;
                        treeCostItems.FocusedNodeChanged += mTreeFocusedNodeChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// The tree is loaded when its panel is shown and unloaded when hidden. Hiding also removes
        /// any WBS filter, so the grid is not left filtered by an invisible tree.
        /// </summary>
        private void HandleDockManagerVisibilityChanged( object sender, DevExpress.XtraBars.Docking.VisibilityChangedEventArgs e )
        {
            // Reduce energy consumption because tree is CPU heavy
            if( e.Visibility != DevExpress.XtraBars.Docking.DockVisibility.Hidden )
            {
                LoadTree();
            }
            else
            {
                UnloadTree();
                // optimization only, clear the grid filter when tree is hidden so standard grid view updates faster
                FilterGrid( null );
            }
            // Tree-only actions depend on panel visibility, so their availability is recalculated.
            ActionManager.UpdateActionAvailability();
        }

        /// <summary>
        /// Index 0 switches to filter mode and index 1 to navigation. For example, index 1 stores
        /// byte 1, sets the flag false and clears the WBS filter when the tree is visible.
        /// </summary>
        private void HandleCBSTreeFilterModeUpdated( object sender, EventArgs e )
        {
            int selectedIndex = ( ( DevExpress.XtraEditors.ComboBoxEdit )sender ).SelectedIndex;
            mIsTreeFilterActive = !Convert.ToBoolean( selectedIndex );

            // Store in preferences
            UserPreferences.SaveBinaryUserPreference( "CBSTreeFilterMode", new byte[] { ( byte )selectedIndex } );

            // Filter style only matters if tree is visible
            if( TreeContent != null && TreeContent.Visible )
            {
                // The panel title and grid filter are updated only when the tree is visible.
                // Otherwise only the flag and the preference change.
                UpdateTreeContentTitle();
                FilterGrid( mIsTreeFilterActive ? treeCostItems.FocusedNode : null );
            }
        }

        /// <summary>
        /// The panel title tells the user which of the two modes is active.
        /// </summary>
        private void UpdateTreeContentTitle()
        {
            if( TreeContent != null )
            {
                TreeContent.Text = ( mIsTreeFilterActive ? UIContent.CBSTreeFilter : UIContent.CBSTreeNavigation );
            }
        }

        /// <summary>
        /// The style cache is cleared and the tree repainted, so node colors pick up the new custom
        /// colors.
        /// </summary>
        private void HandleCustomColorsChanged( object sender, EventArgs e )
        {
            if( !IsHDDisposed )
            {
                mStyles.Clear();
                treeCostItems.Refresh();
            }
        }
        
        /// <summary>
        /// True when the two flag sets share at least one bit. For example, Level2|Bold checked
        /// against Level2 is true.
        /// </summary>
        private bool CheckStyle( DisplayStyle fullStyle, DisplayStyle check )
        {
            return (fullStyle & check) != 0;
        }

        /// <summary>
        /// Colors the WbsCode cell of cost item nodes by its level style, except on highlighted
        /// (selected) cells or when no level-1 color is set. BackColor2 is then set equal to
        /// BackColor, so gradient fills show a solid color.
        /// </summary>
        private void HandleGetCustomNodeCellStyle( object sender, GetCustomNodeCellStyleEventArgs e )
        {
            if( e.Appearance.ForeColor != SystemColors.HighlightText &&
                Variation.ColorL1 != Color.Empty )
            {
                BusinessObject businessObject = GetTreeObject( e.Node );
                if( businessObject != null )
                {
                    DisplayStyle displayStyle = 0;
                    if( businessObject is CostItem && e.Column.FieldName == "WbsCode" )
                    {
                        // Removes the non-level flags, so only level bits decide the color; a
                        // style with only those flags stays uncolored.
                        displayStyle = businessObject.GetDisplayStyle( e.Column.FieldName );
                        displayStyle &= ~DisplayStyle.Checked;
                        displayStyle &= ~DisplayStyle.Colored;
                        displayStyle &= ~DisplayStyle.Bold;
                        displayStyle &= ~DisplayStyle.ReadOnly;
                        displayStyle &= ~DisplayStyle.Italic;

                        if( displayStyle != 0 )
                        {
                            // Level1 is tested first, so a style carrying several level bits takes
                            // the lowest level's color.
                            if( CheckStyle( displayStyle, DisplayStyle.Level1 ) )
                            {
                                e.Appearance.BackColor = Variation.ColorL1;
                            }
                            else if( CheckStyle( displayStyle, DisplayStyle.Level2 ) )
                            {
                                e.Appearance.BackColor = Variation.ColorL2;
                            }
                            else if( CheckStyle( displayStyle, DisplayStyle.Level3 ) )
                            {
                                e.Appearance.BackColor = Variation.ColorL3;
                            }
                            else if( CheckStyle( displayStyle, DisplayStyle.Level4 ) )
                            {
                                e.Appearance.BackColor = Variation.ColorL4;
                            }
                            else if( CheckStyle( displayStyle, DisplayStyle.Level5 ) )
                            {
                                e.Appearance.BackColor = Variation.ColorL5;
                            }
                        }
                    }
                }
                // Not sure why the node isn't updating all cells
                e.Appearance.BackColor2 = e.Appearance.BackColor;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Docked means the tree panel exists, is not hidden and is not floating.
        /// </summary>
        private bool IsTreeDocked
        {
            get
            {
                return TreeContent != null && TreeContent.Visibility != DevExpress.XtraBars.Docking.DockVisibility.Hidden && TreeContent.Dock != DevExpress.XtraBars.Docking.DockingStyle.Float;
            }
        }

        /// <summary>
        /// Decodes the preference as filter mode when the first byte is zero; for example, byte 1
        /// gives false (navigation). The value is expected to exist; HandleFormLoaded writes it
        /// when missing.
        /// </summary>
        private bool IsCBSTreeModeFilterInUserPreference
        {
            get
            {
                byte[] userPreference = UserPreferences.GetBinaryUserPreference( "CBSTreeFilterMode" );
                return !BitConverter.ToBoolean( userPreference, 0 );
            }
        }


        #endregion

        #region Overridden load logic

        /// <summary>
        /// A reloaded layout can change the tree panel, so the docked state, filter mode and title
        /// are refreshed from it.
        /// </summary>
        protected override void LoadLayout()
        {
            base.LoadLayout();

            mIsTreeDocked = IsTreeDocked;
            mIsTreeFilterActive = IsCBSTreeModeFilterInUserPreference;
            UpdateTreeContentTitle();
        }

        /// <summary>
        /// Restores the form's default layout.
        /// </summary>
        private void menuItemDefaultTreeLayout_Click( object sender, EventArgs e )
        {
            RestoreDefaultLayout();
        }


        #endregion

        #region Filters

        /// <summary>
        /// Disables the tree actions when the tree is not visible.
        /// </summary>
        public override bool IsActionEnabled( TalvoNix.SecurityServices.Action action, ActionEventArgs e )
        {
            // The tree-only actions are disabled whenever the tree panel is missing or hidden, on
            // top of the base rules.
            bool isActionEnabled = base.IsActionEnabled( action, e );

            if( isActionEnabled )
            {
                if( action.Identifier == "ExpandTreeToLeaves" ||
                    action.Identifier == "CBSTreeFilterMode" )
                {
                    if( TreeContent == null || !TreeContent.Visible )
                    {
                        isActionEnabled = false;
                    }
                }
            }

            return isActionEnabled;
        }

        private void HandleOpenAccountUtilization( object sender, EventArgs e )
        {
            DialogManager.Instance.ShowRegisterDialog( mJob, AccountUtilizationFactory.GetFactory() );
        }

        private void HandleOpenWbsView( object sender, EventArgs e )
        {
            DialogManager.Instance.ShowRegisterDialog( mJob, TalvoNix.DataFoundationServices.WbsFactory.GetFactory() );
        }

        /// <summary>
        /// The wrappers below forward to the cost item factory's action consumer, which is cast to
        /// CostItemFactoryActionConsumer.
        /// </summary>
        private CostItemFactoryActionConsumer GetCostItemFactoryActionConsumer()
        {
            return (CostItemFactoryActionConsumer)CostItemFactory.GetFactory().ActionConsumer;
        }

        private void HandleUpdateAssemblies( object sender, BusinessObjectActionEventArgs e )
        {
            GetCostItemFactoryActionConsumer().HandleUpdateAssemblies( sender, e );
        }

        private void HandleUpdateUniqueAssemblies( object sender, BusinessObjectActionEventArgs e )
        {
            GetCostItemFactoryActionConsumer().HandleUpdateUniqueAssemblies( sender, e );
        }

        private void SwapResource(object sender, BusinessObjectActionEventArgs e)
        {
            GetCostItemFactoryActionConsumer().SwapResource( sender, e );
        }

        private void SwapAssembly( object sender, BusinessObjectActionEventArgs e )
        {
            GetCostItemFactoryActionConsumer().SwapAssembly( sender, e );
        }

        private void RemoveResource( object sender, BusinessObjectActionEventArgs e )
        {
            GetCostItemFactoryActionConsumer().RemoveResource( sender, e );
        }

        private void RemoveAssembly( object sender, BusinessObjectActionEventArgs e )
        {
            GetCostItemFactoryActionConsumer().RemoveAssembly( sender, e );
        }

        private void HandleRefreshBenchmarks( object sender, EventArgs e )
        {
            // The shared static status dialog is passed by ref, so the helper can reuse it or
            // store a new one.
            BenchmarkRefreshHelper.RefreshBenchmarks( mJob, CostItemBenchmarkFactory.GetFactory(), this, ref mStatusDialog );
        }

        /// <summary>
        /// Collapses first, then expands everything only if the tree is not loading or updating. A
        /// busy tree is left collapsed.
        /// </summary>
        private void menuItemExpandTreeToLeaves_Click( object sender, EventArgs e )
        {
            treeCostItems.CollapseAll();

            if( !treeCostItems.IsLoading && !treeCostItems.IsUpdateInProgress && !treeCostItems.IsUpdateDataSourceInProgress )
            {
                treeCostItems.ExpandAll();
            }
        }

        /// <summary>
        /// Delegates CBS-level filtering to CostItemGUIUtils with this grid and the collapsible
        /// controller.
        /// </summary>
        private void menuItemFilterCBSLevel_Click( object sender, EventArgs e )
        {
            CostItemGUIUtils.FilterToCbsLevel( this, gridCostItems, mCollapsibleGridController );
        }

        /// <summary>
        /// Clears the user's column filters inside one view update. In filter mode the tree's WBS
        /// filter is kept by refiltering to the focused node; in navigation mode the hidden filter
        /// is removed directly.
        /// </summary>
        private void menuItemFilterClear_Click( object sender, EventArgs e )
        {
            using( new WaitCursor() )
            {
                gridCostItems.PrimaryView.BeginUpdate();

                gridCostItems.ClearUserFilter( gridCostItems.PrimaryView );

                if( mIsTreeFilterActive )
                {
                    // Because of grid context buttons, this also serves as filter filter button in addition to clear button
                    FilterGrid( treeCostItems.FocusedNode );
                }
                else
                {
                    // Required even if FilterGrid called above, because if grid has no focus, focus event is not fired, and
                    // FilterGrid function won't get reliably called
                    gridCostItems.PrimaryView.HiddenFilter = null;
                }

                gridCostItems.PrimaryView.EndUpdate();
            }
        }

        /// <summary>
        /// Expands all rows first, so detail cost source rows are reachable, then filters the
        /// CostSourceUID column to "Detail" and shows the filter help.
        /// </summary>
        private void menuItemFilterDetails_Click( object sender, EventArgs e )
        {
            mCollapsibleGridController.SetAllExpanded( true );

            Filter filter = new Filter();
            filter.AddCondition( "CostSourceUID",
                Condition.OperatorType.EQUAL, Condition.BooleanType.AND, "Detail" );
            gridCostItems.PrimaryView.Columns[ "CostSourceUID" ].FilterInfo = new ColumnFilterInfoEx( filter, null );
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }

        /// <summary>
        /// Lets the user pick cost items that have schedule relations, then filters the grid to
        /// items related to them. Cancelling or choosing nothing leaves the grid unchanged.
        /// </summary>
        private void menuItemFilterRelations_Click( object sender, EventArgs e )
        {
            var filter = new Filter();
            filter.AddCondition( "HasScheduleRelations",
                Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true );
            var dialog = DialogManager.Instance.ShowSelectionRegisterDialog( mJob, CostItemFactory.GetFactory(), true, this, filter );
            if( dialog.Cancelled || dialog.SelectedRows == null || dialog.SelectedRows.Length == 0 )
            {
                return;
            }

            //Expand Cost Items grid
            mCollapsibleGridController.SetAllExpanded( true );
            // FilterByScheduleRelation is evaluated in View_FilterFit, so the handler must be
            // attached before the filter is set.
            AddFilterFitHandler();

            filter = new Filter();
            // One STARTS_WITH condition per selected item, joined by OR; for example, picks "1.2"
            // and "3.1" give two conditions.
            foreach( CostItem costItem in dialog.SelectedRows )
            {
                filter.AddCondition( "FilterByScheduleRelation",
                    Condition.OperatorType.STARTS_WITH, Condition.BooleanType.OR, costItem.WbsCode );
            }
            // Tag carries the selected items' UIDs in sorted order; View_FilterFit uses it to keep
            // only rows actually related to one of them.
            var filterInfo = new ColumnFilterInfoEx( filter, null );
            //we also need the Uids for post-processing
            //note: even though the filter query also returns ScheduleRelations which start with WbsCode, we only filter actual CostItems
            filterInfo.Tag = dialog.SelectedRows.OfType<CostItem>().Select( x => x.UID ).OrderBy( x => x ).ToArray();

            gridCostItems.PrimaryView.Columns[ "FilterByScheduleRelation" ].FilterInfo = filterInfo;
            
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }

        /// <summary>
        /// Pre-fills the dialog with the current resource filter value, or "" when none. If the
        /// user picks a resource, a FilterByResource condition is set, which View_FilterFit
        /// evaluates. Cancel leaves the filter unchanged.
        /// </summary>
        private void menuItemFilterResource_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fbrc = gridCostItems.PrimaryView.Columns[ "FilterByResource" ];
            ColumnFilterInfoEx filterInfo = fbrc == null ? null : fbrc.FilterInfo as ColumnFilterInfoEx;
            string filterResourceCode = filterInfo == null ? "" : Convert.ToString( filterInfo.GetFirstFilterValue() );
            Resource filterResource = null;

            using( FilterByResourceDialog dlg = new FilterByResourceDialog( mJob, filterResourceCode ) )
            {
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    filterResource = dlg.SelectedResource;
                }
            }

            if( filterResource != null )
            {
                // on the fly filter
                AddFilterFitHandler();
                Filter filter = new Filter();
                filter.AddCondition( "FilterByResource", Condition.OperatorType.STARTS_WITH, filterResource.Code );
                // Reuses fbrc, the column looked up at the top of the method; the dialog can only
                // return a resource if that lookup is relevant here.
                fbrc.FilterInfo = new ColumnFilterInfoEx( filter, null );
            }

        }

        /// <summary>
        /// Same pattern as the resource filter, for assemblies, evaluated in View_FilterFit against
        /// employment codes.
        /// </summary>
        private void menuItemFilterAssembly_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fbac = gridCostItems.PrimaryView.Columns[ "FilterByAssembly" ];
            ColumnFilterInfoEx filterInfo = fbac == null ? null : fbac.FilterInfo as ColumnFilterInfoEx;
            string filterAssemblyCode = filterInfo == null ? "" : Convert.ToString( filterInfo.GetFirstFilterValue() );
            ResourceAssembly filterAssembly = null;

            using( FilterByAssemblyDialog dlg = new FilterByAssemblyDialog( mJob, filterAssemblyCode ) )
            {
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    filterAssembly = dlg.SelectedAssembly;
                }
            }

            if( filterAssembly != null )
            {
                // on the fly filter
                AddFilterFitHandler();
                Filter filter = new Filter();
                filter.AddCondition( "FilterByAssembly", Condition.OperatorType.STARTS_WITH, filterAssembly.Code );
                fbac.FilterInfo = new ColumnFilterInfoEx( filter, null );
            }
        }

        private void menuItemFilterResourceAccount_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fbrac = gridCostItems.PrimaryView.Columns[ "FilterByResourceAccount" ];
            ColumnFilterInfoEx filterInfo = fbrac == null ? null : fbrac.FilterInfo as ColumnFilterInfoEx;
            // Here "no current filter" is passed to the dialog as null rather than "".
            string filterAccountCode = filterInfo == null ? null : Convert.ToString( filterInfo.GetFirstFilterValue() );
            Account filterResourceAccount = null;
            bool filterByBlank = false;

            using( FilterByAccountDialog dlg = new FilterByAccountDialog( mJob, filterAccountCode ) )
            {
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    filterResourceAccount = dlg.SelectedAccount;
                    filterByBlank = dlg.FilterByBlank;
                }
            }

            // The user can pick an account or choose to filter by blank. Either choice sets a
            // filter; cancelling sets none.
            if( filterResourceAccount != null || filterByBlank )
            {
                // on the fly filter
                AddFilterFitHandler();
                Filter filter = new Filter();
                // A blank choice stores an empty code, and the condition's text shows the BLANK
                // operator's name instead of the empty value.
                var condition = filter.AddCondition( "FilterByResourceAccount", Condition.OperatorType.STARTS_WITH, filterResourceAccount == null ? String.Empty : filterResourceAccount.Code );
                if( filterByBlank )
                {
                    condition.CustomFilterValueText = Condition.OperatorNames[ Condition.OperatorType.BLANK ];
                }
                fbrac.FilterInfo = new ColumnFilterInfoEx( filter, null );
            }

        }

        /// <summary>
        /// The current filter value is converted to an int for the dialog. The chosen type is
        /// stored with its caption as the displayed filter text.
        /// </summary>
        private void menuItemFilterResourceType_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fbrtc = gridCostItems.PrimaryView.Columns[ "FilterByResourceType" ];
            ColumnFilterInfoEx filterInfo = fbrtc == null ? null : fbrtc.FilterInfo as ColumnFilterInfoEx;
            int? filterResourceType = filterInfo == null ? ( int? )null : Convert.ToInt32( filterInfo.GetFirstFilterValue() );
            int? selectedResourceType = null;
            string selectedResourceTypeCaption = null;

            using( FilterByResourceTypeDialog dlg = new FilterByResourceTypeDialog( mJob, filterResourceType ) )
            {
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    selectedResourceType = dlg.SelectedResourceType;
                    selectedResourceTypeCaption = dlg.SelectedResourceTypeCaption;
                }
            }

            if( selectedResourceType != null )
            {
                // on the fly filter
                AddFilterFitHandler();
                Filter filter = new Filter();
                filter.AddCondition( "FilterByResourceType", Condition.OperatorType.STARTS_WITH, selectedResourceType ).CustomFilterValueText = selectedResourceTypeCaption;
                fbrtc.FilterInfo = new ColumnFilterInfoEx( filter, null );
            }
        }

        /// <summary>
        /// The filter value only marks the filter as active; View_FilterFit does the real per-row
        /// employment IsDelta test.
        /// </summary>
        private void menuItemFilterEmploymentIsDelta_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn feisd = gridCostItems.PrimaryView.Columns[ "FilterByEmploymentIsDelta" ];
            AddFilterFitHandler();
            Filter filter = new Filter();
            filter.AddCondition( feisd.FieldName, Condition.OperatorType.STARTS_WITH, true );
            feisd.FilterInfo = new ColumnFilterInfoEx( filter, null );
        }

        /// <summary>
        /// As above, the real test is the cost item's own IsDelta, checked in View_FilterFit.
        /// </summary>
        private void menuItemFilterCostItemIsDelta_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fcisd = gridCostItems.PrimaryView.Columns[ "FilterByCostItemIsDelta" ];
            AddFilterFitHandler();
            Filter filter = new Filter();
            filter.AddCondition( fcisd.FieldName, Condition.OperatorType.STARTS_WITH, true );
            fcisd.FilterInfo = new ColumnFilterInfoEx( filter, null );
        }

        /// <summary>
        /// No filter-fit handler is attached here, and View_FilterFit has no check for
        /// HasExcelLinks.
        /// </summary>
        private void menuItemFilterFilterHasExcelLink_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fhael = gridCostItems.PrimaryView.Columns[ "HasExcelLinks" ];
            Filter filter = new Filter();
            filter.AddCondition( fhael.FieldName, Condition.OperatorType.EQUAL, true );
            fhael.FilterInfo = new ColumnFilterInfoEx( filter, null );
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }

        /// <summary>
        /// Activation marker only; View_FilterFit tests FilterByResourcesWithWastePercentage on
        /// each item.
        /// </summary>
        private void menuResourcesWithWastePercentage_Click( object sender, BusinessObjectActionEventArgs e )
        {
            GridColumn fbrwpc = gridCostItems.PrimaryView.Columns[ "FilterByResourcesWithWastePercentage" ];
            AddFilterFitHandler();
            Filter filter = new Filter();
            filter.AddCondition( fbrwpc.FieldName, Condition.OperatorType.STARTS_WITH, true );
            fbrwpc.FilterInfo = new ColumnFilterInfoEx( filter, null );
        }

        private void AddFilterFitHandler()
        {
            if( !mIsFilterFitHandler )
            {
                mCostItemRegisterController.View.FilterFit += mFilterFitHandler;
                mIsFilterFitHandler = true;
            }
        }

        private void RemoveFilterFitHandler()
        {
            if( mIsFilterFitHandler )
            {
                mCostItemRegisterController.View.FilterFit -= mFilterFitHandler;
                mIsFilterFitHandler = false;
            }
        }

        /// <summary>
        /// Refines each row's IsFilterFit with one check per active filter-by column. Each check
        /// runs only while the row still fits, so active filters combine with AND. Once no such
        /// column has a filter, the handler removes itself.
        /// </summary>
        public void View_FilterFit( object sender, FilterFitEventArgs e )
        {
            // Every row passed in here is treated as a CostItem.
            CostItem costItem = ( CostItem )e.BusinessObject;

            GridColumn resourceColumn = gridCostItems.PrimaryView.Columns[ "FilterByResource" ];
            ColumnFilterInfoEx resourceColumnInfo = resourceColumn == null ? null : resourceColumn.FilterInfo as ColumnFilterInfoEx;
            bool hasResourceCodeFilter = resourceColumnInfo != null && resourceColumnInfo.Filter != null;
            // Only passes items with a non-dependent employment whose Code equals the first filter
            // value; for example, filter "R100" keeps an item employing R100 directly.
            if( e.IsFilterFit && hasResourceCodeFilter )
            {
                string filterResourceCode = Convert.ToString( resourceColumnInfo.GetFirstFilterValue() );
                e.IsFilterFit = costItem.Employments.OfType<Employment>().Any( employment => employment.Code == filterResourceCode && !employment.IsDependentEmployment );
            }

            GridColumn assemblyColumn = gridCostItems.PrimaryView.Columns[ "FilterByAssembly" ];
            ColumnFilterInfoEx assemblyColumnInfo = assemblyColumn == null ? null : assemblyColumn.FilterInfo as ColumnFilterInfoEx;
            bool hasAssemblyCodeFilter = assemblyColumnInfo != null && assemblyColumnInfo.Filter != null;
            if( e.IsFilterFit && hasAssemblyCodeFilter )
            {
                string filterAssemblyCode = Convert.ToString( assemblyColumnInfo.GetFirstFilterValue() );
                e.IsFilterFit = costItem.Employments.OfType<Employment>().Any( employment => employment.Code == filterAssemblyCode && !employment.IsDependentEmployment );
            }

            GridColumn filterByScheduleRelationColumn = gridCostItems.PrimaryView.Columns[ "FilterByScheduleRelation" ];
            ColumnFilterInfoEx filterByScheduleRelationColumnInfo = filterByScheduleRelationColumn == null ? null : filterByScheduleRelationColumn.FilterInfo as ColumnFilterInfoEx;
            bool hasRelationFilter = filterByScheduleRelationColumnInfo != null && filterByScheduleRelationColumnInfo.Filter != null && filterByScheduleRelationColumnInfo.Tag is Guid[];
            // Needs both a filter and the sorted UID array in Tag, which menuItemFilterRelations
            // stores.
            if( e.IsFilterFit && hasRelationFilter )
            { 
                var relatedCostItemUids = ( Guid[] )filterByScheduleRelationColumnInfo.Tag;
                var scheduleRelationComponents = ( ScheduleRelationComponentFactory.GetFactory().GetBusinessObjects( mJob, "CostItemUID", costItem.UID ) as ArrayList )?.OfType<ScheduleRelationComponent>();

                // An item passes when one of its schedule relation components has a
                // RelatedCostItemUID in the selected list. Items with no components fail.
                e.IsFilterFit = scheduleRelationComponents?.Any( x => {
                    var relatedCostItemUID = relatedCostItemUids.OrderBy( y => y ).Where( z => z == x.RelatedCostItemUID );
                    return ( relatedCostItemUID.Count() > 0 ) ? true : false;
                } ) ?? false;
            }

            GridColumn accountColumn = gridCostItems.PrimaryView.Columns[ "FilterByResourceAccount" ];
            ColumnFilterInfoEx accountColumnInfo = accountColumn == null ? null : accountColumn.FilterInfo as ColumnFilterInfoEx;
            bool hasAccountFilter = accountColumnInfo != null && accountColumnInfo.Filter != null;
            if( e.IsFilterFit && hasAccountFilter )
            {
                string filterAccountCode = Convert.ToString( accountColumnInfo.GetFirstFilterValue() );
                // The employment's account text is upper-cased, with null treated as "", and
                // compared with the filter code.
                e.IsFilterFit =  costItem.Employments.OfType<Employment>().Any( employment =>  Comparer.Default.Compare( ( employment.GetColumnValueText( "AccountUID" ) ?? "" ).ToUpper(), filterAccountCode ) == 0 && !employment.IsDependentEmployment );
            }

            GridColumn resourceTypeColumn = gridCostItems.PrimaryView.Columns[ "FilterByResourceType" ];
            ColumnFilterInfoEx resourceTypeColumnInfo = resourceTypeColumn == null ? null : resourceTypeColumn.FilterInfo as ColumnFilterInfoEx;
            bool hasResourceTypeFilter = resourceTypeColumnInfo != null && resourceTypeColumnInfo.Filter != null;
            // Only passes items with a non-dependent employment whose ResourceTypeUID equals the
            // stored type number.
            if( e.IsFilterFit && hasResourceTypeFilter )
            {
                int filterResourceTypeInt = Convert.ToInt32( resourceTypeColumnInfo.GetFirstFilterValue() );
                e.IsFilterFit = costItem.Employments.OfType<Employment>().Any( employment => employment.ResourceTypeUID == filterResourceTypeInt && !employment.IsDependentEmployment );
            }

            GridColumn employmentIsDeltaColumn = gridCostItems.PrimaryView.Columns[ "FilterByEmploymentIsDelta" ];
            ColumnFilterInfoEx employmentIsDeltaInfo = employmentIsDeltaColumn?.FilterInfo as ColumnFilterInfoEx;
            bool hasEmploymentIsDeltaFilter = employmentIsDeltaInfo?.Filter != null;
            // The null-conditional chain gives false when the column or its filter info is
            // missing.
            if( e.IsFilterFit && hasEmploymentIsDeltaFilter )
            {
                e.IsFilterFit = costItem.Employments.OfType<Employment>().Any( employment => employment.IsDelta && !employment.IsDependentEmployment );
            }

            GridColumn costItemIsDeltaColumn = gridCostItems.PrimaryView.Columns[ "FilterByCostItemIsDelta" ];
            ColumnFilterInfoEx costItemIsDeltaInfo = costItemIsDeltaColumn?.FilterInfo as ColumnFilterInfoEx;
            bool hasCostItemIsDeltaFilter = costItemIsDeltaInfo?.Filter != null;
            // Tested on the cost item itself, not on its employments.
            if( e.IsFilterFit && hasCostItemIsDeltaFilter )
            {
                e.IsFilterFit = costItem.IsDelta;
            }

            GridColumn resourcesWithWastePercentageeColumn = gridCostItems.PrimaryView.Columns[ "FilterByResourcesWithWastePercentage" ];
            ColumnFilterInfoEx resourcesWithWastePercentageInfo = resourcesWithWastePercentageeColumn?.FilterInfo as ColumnFilterInfoEx;
            bool hasResourcesWithWastePercentageFilter = resourcesWithWastePercentageInfo?.Filter != null;
            if( e.IsFilterFit && hasResourcesWithWastePercentageFilter )
            {
                e.IsFilterFit = costItem.FilterByResourcesWithWastePercentage;
            }

            // Remove the filter fit handler when all filters are clear
            if( !hasResourceCodeFilter 
                && !hasAssemblyCodeFilter 
                && !hasRelationFilter 
                && !hasAccountFilter 
                && !hasResourceTypeFilter 
                && !hasEmploymentIsDeltaFilter 
                && !hasCostItemIsDeltaFilter
                && !hasResourcesWithWastePercentageFilter)
            {
                // Once every filter-by column is clear the handler detaches. Setting a new such
                // filter, or loading a view that carries one, attaches it again.
                RemoveFilterFitHandler();
            }
        }

        /// <summary>
        /// Returns the primary view column's extended filter info, or null when the column is
        /// missing or its filter info is a different type.
        /// </summary>
        private ColumnFilterInfoEx GetFilterInfo( string fieldName )
        {
            var column = gridCostItems.PrimaryView.Columns[ fieldName ];
            return column == null ? null : column.FilterInfo as ColumnFilterInfoEx;
        }

        /// <summary>
        /// Delegates leaf filtering to CostItemGUIUtils with the collapsible controller.
        /// </summary>
        private void menuItemFilterLeaves_Click( object sender, EventArgs e )
        {
            CostItemGUIUtils.FilterToLeaves( gridCostItems, mCollapsibleGridController );
        }

        /// <summary>
        /// A non-empty stored response for ClearFilterResponseCode means the user has already
        /// agreed, so true is returned without asking; otherwise a confirmation is shown.
        /// </summary>
        internal static bool PromptClearFilter()
        {
            var userResponse = UserPreferences.GetUserResponse( ClearFilterResponseCode );
            if( userResponse != null && userResponse.Length != 0 )
            {
                return true;
            }
            return BusinessObjectManager.Instance.GetConfirmationFromUser(
                ClearFilterResponseCode,
                UIContent.PromptClearFilter,
                null,
                true,
                true,
                false
                );     
        }

        /// <summary>
        /// With any active filter, the user is asked before filters are cleared, and a refusal
        /// stops here. Indirect-only filtering is then applied.
        /// </summary>
        public void HandleProcessEstimateIndirectCosts()
        {
            if( gridCostItems.PrimaryView.ActiveFilter.Count > 0 )
            {
                // Clear filters first.
                if( !PromptClearFilter() )
                {
                    return;
                }
                menuItemFilterClear_Click( null, null );
            }
            // Show only indirect cost items.
            menuItemFilterIndirect_Click( null, null );
        }

        /// <summary>
        /// The direct and indirect filters compare against this display text (the "Direct Cost"
        /// segment's Description), not against a UID.
        /// </summary>
        private string GetDirectCostDisplayValue()
        {
            // Get IPN, Name for Direct Cost Cost Segment
            CostSegment directCostSegment = ( CostSegment )CostSegmentFactory.GetFactory().GetCostSegment( mJob, "Direct Cost" );
            return directCostSegment.GetDisplayColumnValue( "Description" ).ToString();
        }

        /// <summary>
        /// Expands everything, then keeps rows whose cost segment display equals the direct cost
        /// segment's description.
        /// </summary>
        private void menuItemFilterDirect_Click( object sender, EventArgs e )
        {
            mCollapsibleGridController.SetAllExpanded( true );

            Filter filter = new Filter();
            filter.AddCondition( "CostSegmentUID",
                Condition.OperatorType.EQUAL, Condition.BooleanType.AND, GetDirectCostDisplayValue() );
            gridCostItems.PrimaryView.Columns[ "CostSegmentUID" ].FilterInfo = new ColumnFilterInfoEx( filter, null );
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }

        /// <summary>
        /// Same comparison as the direct filter, negated, so every other segment passes.
        /// </summary>
        private void menuItemFilterIndirect_Click( object sender, EventArgs e )
        {
            mCollapsibleGridController.SetAllExpanded( true );

            Filter filter = new Filter();
            filter.AddCondition( "CostSegmentUID",
                Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, GetDirectCostDisplayValue() );
            gridCostItems.PrimaryView.Columns[ "CostSegmentUID" ].FilterInfo = new ColumnFilterInfoEx( filter, null );          
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }

        /// <summary>
        /// Expands all rows and filters CostSourceUID to "Quote".
        /// </summary>
        private void menuItemFilterQuotes_Click( object sender, EventArgs e )
        {
            mCollapsibleGridController.SetAllExpanded( true );

            Filter filter = new Filter();
            filter.AddCondition( "CostSourceUID",
                Condition.OperatorType.EQUAL, Condition.BooleanType.AND, "Quote" );
            gridCostItems.PrimaryView.Columns[ "CostSourceUID" ].FilterInfo = new ColumnFilterInfoEx( filter, null );
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }

        /// <summary>
        /// Expands all rows and filters CostSourceUID to "Plug".
        /// </summary>
        private void menuItemFilterPlugs_Click( object sender, EventArgs e )
        {
            mCollapsibleGridController.SetAllExpanded( true );

            Filter filter = new Filter();
            filter.AddCondition( "CostSourceUID",
                Condition.OperatorType.EQUAL, Condition.BooleanType.AND, "Plug" );
            gridCostItems.PrimaryView.Columns[ "CostSourceUID" ].FilterInfo = new ColumnFilterInfoEx( filter, null );
            HDBaseForm.ShowFilterHelp( gridCostItems );
        }


        /// <summary>
        /// Filtering IsAllocationDistributionSubordinate to false keeps only rows that are not
        /// subordinate. The filter is skipped when the column does not exist.
        /// </summary>
        private void mnuItemFilterAllocationDistributionsSubordinates_Click(object sender, EventArgs e)
        {
            string columnName = "IsAllocationDistributionSubordinate";
            var column = this.gridCostItems.PrimaryView.Columns[columnName];

            if (column != null)
            {
                var filter = new Filter();
                filter.AddCondition(columnName, Condition.OperatorType.EQUAL, Condition.BooleanType.AND, false);

                column.FilterInfo = new ColumnFilterInfoEx(filter, null);

                HDBaseForm.ShowFilterHelp(this.gridCostItems);
            }
        }

        /// <summary>
        /// Ignored once the dialog or controller is disposed. Calls from other threads are
        /// re-posted to the GUI thread. WriteWhenInsertColumns is only set when maintenance is off,
        /// as in PrepareAndLoadGrid.
        /// </summary>
        private void HandleMaintainCBSStructureChanged( Job job )
        {
            if( IsHDDisposed || mCostItemRegisterController.IsHDDisposed )
            {
                return;
            }

            if( GuiThreadInvoker.InvokeRequired )
            {
                GuiThreadInvoker.BeginInvoke( new Action<Job>( HandleMaintainCBSStructureChanged ), job );
                return;
            }

            gridCostItems.BeginUpdate();
            // Don't show 'new' row if the following is true
            mCostItemRegisterController.AllowNewItemRow = !mJob.IsMaintainingCBSStructure;
            if( !mJob.IsMaintainingCBSStructure )
            {
                gridCostItems.WriteWhenInsertColumns = new string[] { "WbsCode" };
            }
            gridCostItems.EndUpdate();
        }

        private void HandleColumnPanelRowHeightChanged( object sender, EventArgs e )
        {
            AlignTreeColumnHeader();
        }
        
        /// <summary>
        /// For WBS UID columns, the number of group levels is the WBS's MaxLevel, never below 1.
        /// For example, MaxLevel 3 gives three levels; a missing WBS or MaxLevel 0 gives one.
        /// </summary>
        private void HandleCustomGroupColumns( GridViewEx sender, GridViewEx.MultiLevelGroupColumnEventArgs e )
        {
            if( CostItemGUIUtils.IsWbsUIDColumn( e.ColumnName ) )
            { 
                var column = CostItemFactory.GetFactory().GetColumnInfo( e.ColumnName );
                // The column's index selects which of the job's WBSes it belongs to.
                var wbsUid = WbsFactory.GetFactory().GetWbsUID( mJob, column.mIndex );
                var wbs = WbsFactory.GetFactory().GetWbs( mJob, wbsUid );
                int maxLevel = wbs == null ? 1 : Math.Max( 1, wbs.MaxLevel );
                e.NumberOfLevels = maxLevel;
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Fills unbound level columns from the cost item at that row's index. Rows that are not
        /// cost items leave the value untouched.
        /// </summary>
        private void HandleUnboundData( GridViewEx sender, GridViewEx.UnboundDataEventArgs e )
        {
            var costItem = ( CostItem )mCostItemRegisterController.View.GetRow( e.RowIndex );
            if( costItem != null )
            {
                e.Value = costItem.GetLevelDisplayValue( e.ColumnName );
            }
        }
        
        #endregion
    }
}
