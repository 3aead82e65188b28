/*
 * Init connects a cost item dialog to the RecordDialogController that owns its records, then
 * refreshes every pane for the records that controller returns. It can run more than once. Null
 * checks on each sub-controller and the mIsFirstTime flag keep most construction, event
 * subscriptions and control bindings to the first pass. Later passes re-point the existing
 * controllers at the new records and job. The records flow into the employment and schedule
 * relation registers, the resource breakdown tree, the benchmark chart, and the cost summary and
 * plug tables. Tab choice, allocation and production indicators are updated after that.
 * Single-record setup is skipped when several records are selected, and a merge preview record
 * switches the dialog into preview mode.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix;
using TalvoNix.CostItemServices.BenchmarkServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.Utils;

namespace TalvoNix.CostItemServices.GUI
{
    public partial class CostItemDialog : TalvoNix.UserInterface.CostItemRecordForm,
          TalvoNix.JobServices.IRecordDialog,
          TalvoNix.JobServices.ICostChangedHandler, TalvoNix.JobServices.IQuoteableRecordDialog,
          TalvoNix.JobServices.INavigableRecord
    {
        /// <summary>
        /// Builds or refreshes the whole dialog from controller. If the controller returns no
        /// records, the method leaves after updating the job fields, so sub-controllers, bindings
        /// and mIsFirstTime stay as they were.
        /// </summary>
        public void Init(TalvoNix.JobServices.RecordDialogController controller)
        {
            // The four controller events are subscribed only while mDialogController is still
            // unset, which is the first call. mDialogController is assigned just below on every
            // call, so a later call with another controller object does not subscribe that
            // object's events.
            if (mDialogController == null)
            {
                // Register Hookups.
                controller.FormAboutToClose += FormAboutToCloseHandler;
                controller.BusinessObjectsSet += BusinessObjectsSetHandler;
                controller.CustomizeControlStyle += HandleCostItemSetupCustomizeControlStyle;
                controller.ControlsUpdated += HandleCostItemSetupControlsUpdated;
            }

            // Hookup and SetBusinessObjects dependent on mJob
            mDialogController = controller;
            // isSameJob later decides whether the resource breakdown and employment setup
            // controllers are rebuilt. For example, if a second call brings a different job, both
            // are recreated for it; with the same job they are kept.
            bool isSameJob = controller.Job == mJob;
            if (!isSameJob)
            {
                mJob = controller.Job;
                // mJobArray is a one-element array that is replaced together with mJob, so both
                // always refer to the same job after this block.
                mJobArray = new TalvoNix.JobServices.Job[] { mJob };
            }

            // The records come from the controller on every call, so each register below is fed
            // the current selection rather than an earlier one.
            ArrayList boArrayList = controller.GetBusinessObjects();
            // Check for invalid selected business objects
            if (boArrayList == null || boArrayList.Count == 0)
            {
                // A null or empty list returns before mIsFirstTime is cleared at the end of Init.
                // All first-pass bindings and subscriptions then wait for the next call that
                // brings records.
                return;
            }

            // A single record gives false and two or more give true; for example, Count 1 gives
            // false and Count 3 gives true. When true, the registers, breakdown tree, employment
            // setup and row selection below are skipped, while benchmarks, tables and tabs still
            // refresh.
            mIsMultiselect = boArrayList != null && boArrayList.Count > 1;

            if (mAllocationController == null)
            {
                // The allocation controller is created once and for any selection size. It gets
                // the tab control and page it lives on, and its Init runs each call near the end
                // of this method.
                mAllocationController = new CostItemAllocationController(this, mAllocationControl, mWorkspaceTabControl, mAllocationPage);
            }

            if (!mIsMultiselect)
            {
                bool isEmploymentDeltaInfoVisible;

                // The first single-record call builds the employment register on gridEmployment,
                // filtered by CostItemUID equal to the current CostItem's UID. It also registers
                // that register with the dialog's undo controller. Later calls take the else
                // branch and only reset the filter and the records.
                if (mEmploymentRegisterController == null)
                {
                    // Employments
                    mEmploymentRegisterController = new TalvoNix.JobServices.RegisterController(mJob,
                                                                           this,
                                                                           new BusinessObjectFactory[] { EmploymentFactory.GetFactory(), EmploymentFactory.GetFactory() },
                                                                           this.gridEmployment,
                                                                           boArrayList,
                                                                           false,
                                                                           "CostItemUID", CostItem.UID);
                    // Need to handle clicking on the New Row.
                    mEmploymentRegisterController.InsertRequested += HandleInsertRequested;
                    // Row display styling of the employment grid is routed through the register's
                    // style controller to HandleEmploymentCustomizeDisplayStyle.
                    mEmploymentRegisterController.StyleController.CustomizeDisplayStyle += HandleEmploymentCustomizeDisplayStyle;

                    // Hookup undo.
                    mDialogController.UndoController.AddChildController(mEmploymentRegisterController);
                }
                else
                {
                    // On repeat calls a fresh Filter is built for the current CostItem, so the
                    // register does not keep a filter from the previously shown item.
                    TalvoNix.DataAccess.Filter filter = new TalvoNix.DataAccess.Filter();

                    // The filter asks that ParentUID and OwnerEmploymentUID both be blank,
                    // together with the CostItemUID default passed to SetDefaultFilter.
                    filter.AddCondition("ParentUID", DataAccess.Condition.OperatorType.BLANK, null);
                    filter.AddCondition("OwnerEmploymentUID", DataAccess.Condition.OperatorType.BLANK, null);
                    mEmploymentRegisterController.SetDefaultFilter("CostItemUID", CostItem, filter);

                    // The record list is replaced only after the default filter is in place.
                    mEmploymentRegisterController.RecordBusinessObjects = boArrayList;
                }

                // This runs on every single-record call, after the employment register holds the
                // current records.
                UpdateEmploymentsEnabledForAllocationDistribution();

                if (mRelationRegisterController == null)
                {
                    // The schedule relation register uses mScheduleSetupControl as its owner and
                    // its gridLogic grid. It is filtered by CostItemUID and built once, like the
                    // employment register.
                    mRelationRegisterController = new TalvoNix.JobServices.RegisterController(mJob,
                                                                                 mScheduleSetupControl,
                                                                                 ScheduleRelationComponentFactory.GetFactory(),
                                                                                 mScheduleSetupControl.gridLogic,
                                                                                 boArrayList,
                                                                                 false,
                                                                                 "CostItemUID", CostItem.UID);

                    // When the grid asks for a new relation object,
                    // HandleScheduleRelationNewBusinessObjectRequest supplies it.
                    mRelationRegisterController.NewBusinessObjectRequest += new TalvoNix.JobServices.RegisterController.NewBusinessObjectRequestEventHandler(HandleScheduleRelationNewBusinessObjectRequest);
                    // The register joins undo. The columns made read-only next are every readable
                    // relation column except RelatedCostItemUID, so a row being inserted lets only
                    // the related cost item be chosen.
                    mDialogController.UndoController.AddChildController(mRelationRegisterController);

                    // Columns that should be readonly when inserting
                    mScheduleSetupControl.gridLogic.ReadOnlyWhenInsertColumns = ScheduleRelationComponentFactory.GetFactory().ReadableColumnNames.OfType<string>()
                        .Where(x => x != "RelatedCostItemUID")
                        .ToArray();
                    // A hidden column named HiddenSort, based on RelatedCostItemUID, is turned on
                    // in the relation grid's primary view.
                    mScheduleSetupControl.gridLogic.PrimaryView.EnableHiddenSortColumn("HiddenSort", "RelatedCostItemUID");
                }
                else
                {
                    // Repeat calls only change the default CostItemUID filter and the records; the
                    // read-only columns and hidden sort set above stay.
                    mRelationRegisterController.SetDefaultFilter("CostItemUID", CostItem);
                    mRelationRegisterController.RecordBusinessObjects = boArrayList;
                }

                // The value is computed once per call and used both for a newly built breakdown
                // controller and for the employment tab colours.
                isEmploymentDeltaInfoVisible = GetIsEmploymentDeltaInfoVisible();

                // When the job changed, the old breakdown controller's CostChangedHandler is
                // cleared before a new controller replaces it, which unhooks this dialog from it.
                if ((mResourceBreakdownController != null) & !isSameJob)
                {
                    mResourceBreakdownController.CostChangedHandler = null;
                }

                // A breakdown controller is built when none exists or the job changed. With the
                // same job and an existing controller, it is kept and its DeltaInfoIsVisible is
                // not reset here.
                if ((mResourceBreakdownController == null) | !isSameJob)
                {
                    // The controller is built for the current mJob, shows the resource cost
                    // breakdown in mResourceCostBreakdownControl, and gets this dialog as its
                    // third argument.
                    mResourceBreakdownController = new TalvoNix.JobServices.CostCategoryTreeController(mJob, mResourceCostBreakdownControl, this);
                    mResourceBreakdownController.ShowBillingRates = true;
                    mResourceBreakdownController.ShowDeltaInfo = true;
                    mResourceBreakdownController.DeltaInfoIsVisible = isEmploymentDeltaInfoVisible;
                }

                // The handler is assigned only when empty, which covers a newly built controller
                // and one cleared above.
                if (mResourceBreakdownController.CostChangedHandler == null)
                {
                    mResourceBreakdownController.CostChangedHandler = this;
                }

                // The breakdown starts each call with an empty cost item list. The direct call to
                // HandleEmploymentSelectionChanged near the end of Init then runs once this and
                // the employment setup controller both exist.
                mResourceBreakdownController.SetCostItems(new ArrayList());
                RefreshEmploymentTabColors(isEmploymentDeltaInfoVisible);

                // The employment setup controller edits Employment records in
                // mEmploymentSetupControl. It is rebuilt per job, in the same way as the breakdown
                // controller, and each new one is added to undo.
                if ((mEmploymentSetupController == null) | !isSameJob)
                {
                    mEmploymentSetupController = new TalvoNix.JobServices.RecordDialogController(mJob, mEmploymentSetupControl, EmploymentFactory.GetFactory(), typeof(Employment));
                    mDialogController.UndoController.AddChildController(mEmploymentSetupController);

                    // Each call maps an editor to an Employment property by name; the names must
                    // match that type's properties.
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

                    // The lookup editors are bound to UID properties, so they hold the key of the
                    // chosen record rather than its text.
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupCostDriver, "CostDriverUID");
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupAccountCode, "AccountUID");
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupCurrency, "CurrencyUID");
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupCostCurve, "CostCurveUID");

                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupWorkersComp, "WorkersCompOverrideUID");
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupGeographicArea, "GeographicAreaUID");
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtWorkersCompPercent, "WorkersCompRate");
                    // The third argument passes the caption label of each user tag and user
                    // defined field to the binding with its editor.
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupUserTag1, "UserTag1UID", mEmploymentSetupControl.labelUserTag1);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupUserTag2, "UserTag2UID", mEmploymentSetupControl.labelUserTag2);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupUserTag3, "UserTag3UID", mEmploymentSetupControl.labelUserTag3);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined1, "UserDefined1", mEmploymentSetupControl.lblUserDefined1);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined2, "UserDefined2", mEmploymentSetupControl.lblUserDefined2);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined3, "UserDefined3", mEmploymentSetupControl.lblUserDefined3);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined4, "UserDefined4", mEmploymentSetupControl.lblUserDefined4);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.txtUserDefined5, "UserDefined5", mEmploymentSetupControl.lblUserDefined5);
                    mEmploymentSetupController.BindControlToProperty(mEmploymentSetupControl.lkupQuantityRollUp, "QuantityRollUpUID");

                    // The CBS code box of the main header uses txtCbsCode_CustomImageRequest. The
                    // parent and top-level code boxes hook the same handler further down.
                    headerMain.txtCbsCode.CustomImageRequest += txtCbsCode_CustomImageRequest;
                    // New records cannot be created through the ResourceUID property of the
                    // employment setup controller.
                    CostItemGUIUtils.DisableNewObjectCreation(mEmploymentSetupController, "ResourceUID");
                    // Control styling of the employment setup pane goes to
                    // HandleEmploymentSetupCustomizeControlStyle.
                    mEmploymentSetupController.CustomizeControlStyle += HandleEmploymentSetupCustomizeControlStyle;
                }
                mEmploymentSetupController.SetBusinessObjects(new ArrayList(), false);  // Must do this to prevent the register from attempting to bring up records that it shouldn't.

                // DetailView and the employment grid's primary view share the same two handlers
                // for selection and focused row changes. The subscriptions are made only while
                // mSelectionChangedHandler is null.
                if (mSelectionChangedHandler == null)
                {
                    DetailView.SelectionChanged += SelectionChangedHandler;
                    DetailView.FocusedRowChanged += FocusedRowChangedHandler;

                    gridEmployment.PrimaryView.SelectionChanged += SelectionChangedHandler;
                    gridEmployment.PrimaryView.FocusedRowChanged += FocusedRowChangedHandler;
                }

                // RowNumber sorting is applied only when the view has no sorted column, so a sort
                // already on the view is kept on repeat calls.
                if (DetailView.SortedColumns.Count == 0)
                {
                    CostItemGUIUtils.SetupGridSort(DetailView, "RowNumber", false);
                }

                // The employment grid's primary view gets the same RowNumber default under the
                // same rule.
                if (gridEmployment.PrimaryView.SortedColumns.Count == 0)
                {
                    CostItemGUIUtils.SetupGridSort(gridEmployment.PrimaryView, "RowNumber", false);
                }
            }

            // Benchmarks
            if (mBenchmarkChartController == null)
            {
                // The benchmark chart controller is built once. Its benchmarked objects are reset
                // on every call from CostItems, including when several records are selected.
                mBenchmarkChartController = new BenchmarkChartController(mBenchmarkControl, CostItemBenchmarkFactory.GetFactory());
            }
            mBenchmarkChartController.SetBenchmarkedObjects(CostItems);

            // Cost item tab colours are refreshed on every call, whatever the selection size.
            RefreshCostItemTabColors();

            if (mIsFirstTime)
            {
                // The indicator editor is a custom-style check box for tlCostSummary. Unchecked
                // shows DriverRight, checked shows DriverLeft, and the grayed state shows a blank
                // 1 by 1 bitmap. It is created and added to the tree list only on the first pass.
                repositoryItemIndicator = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit
                {
                    ImageOptions =
                    {
                        ImageUnchecked = Utility.GetImage("DriverRight.svg", true),
                        ImageChecked = Utility.GetImage("DriverLeft.svg", true),
                        ImageGrayed = new Bitmap(1, 1)
                    },
                    CheckBoxOptions = { Style = DevExpress.XtraEditors.Controls.CheckBoxStyle.Custom }
                };
                // The editor is added to the tree list's own repository.
                tlCostSummary.RepositoryItems.Add(repositoryItemIndicator);
            }

            // Both tables are rebuilt on every call before UpdateCostSummary and UpdatePlug fill
            // them below.
            CreateCostSummaryTable();
            CreatePlugTable();
            // The superior state is recomputed on every call, together with the tables.
            UpdateIsSuperior();

            // The tree list, grid, configuration and input subscriptions below are made only while
            // mLookUpEditGotFocusHandler is null.
            if (mLookUpEditGotFocusHandler == null)
            {
                // The cost source and unit of measure lookups in the main header share one
                // GotFocus handler.
                headerMain.lkupCostSource.GotFocus += LookUpEditGotFocusHandler;
                headerMain.lkupUM.GotFocus += LookUpEditGotFocusHandler;

                // The cost summary tree alone gets NodeCellStyle and a column header height of 40.
                // It shares the display, value change, focus and mouse move handlers with the plug
                // tree.
                tlCostSummary.GetNodeDisplayValue += NodeDisplayHandler;
                tlCostSummary.NodeCellStyle += CellStyleHandler;
                tlCostSummary.CellValueChanged += CellValueChangedHandler;
                tlCostSummary.FocusedNodeChanged += FocusedNodeChangedHandler;
                tlCostSummary.MouseMove += CostItemGUIUtils.MouseOverHandler;
                tlCostSummary.ColumnPanelRowHeight = 40;

                tlPlug.GetNodeDisplayValue += NodeDisplayHandler;
                tlPlug.CellValueChanged += CellValueChangedHandler;
                tlPlug.FocusedNodeChanged += FocusedNodeChangedHandler;
                tlPlug.MouseMove += CostItemGUIUtils.MouseOverHandler;
                // The plug tree alone picks its cell editors per node through
                // HandlePlugCustomNodeCellEdit.
                tlPlug.CustomNodeCellEdit += new GetCustomNodeCellEditEventHandler(HandlePlugCustomNodeCellEdit);

                gridEmployment.MouseMove += CostItemGUIUtils.MouseOverHandler;

                // The employment grid reports loaded views to HandleEmploymentGridViewLoaded. Init
                // also calls that handler directly with the primary view further down.
                gridEmployment.ViewLoaded += HandleEmploymentGridViewLoaded;

                // The currency delegate is kept in mCurrentDisplayCurrencyChangedHandler before it
                // is added to the AppConfiguration singleton, so that same instance stays
                // available to the dialog.
                mCurrentDisplayCurrencyChangedHandler = new EventHandler<CurrentDisplayCurrencyChangedEventArgs>(HandleCurrentDisplayCurrencyChanged);
                TalvoNix.UtilityServices.Configuration.AppConfiguration.Instance.CurrentDisplayCurrencyChanged += mCurrentDisplayCurrencyChangedHandler;
                // Changes to the unit of measure view mode in the shared configuration go to
                // UnitOfMeasureViewModeUpdatedHandler.
                TalvoNix.UtilityServices.Configuration.AppConfiguration.Instance.UnitOfMeasureViewModeUpdated += UnitOfMeasureViewModeUpdatedHandler;

                // Both InputController delegates are kept in fields before being added to the
                // singleton's InputControlInfoRequested and InputStatusChanged events.
                mInputControlEventHandler = new TalvoNix.JobServices.InputController.InputControlEventHandler(HandleInputControlInfoRequested);
                mInputStatusChangedEventHandler = new TalvoNix.JobServices.InputController.InputStatusEventHandler(HandleInputStatusChanged);
                TalvoNix.JobServices.InputController.Instance.InputControlInfoRequested += mInputControlEventHandler;
                TalvoNix.JobServices.InputController.Instance.InputStatusChanged += mInputStatusChangedEventHandler;

                // Updates to Job business objects from the job factory are handled by
                // HandleJobsUpdated.
                JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
            }

            // The two tables and the read-only tree list columns are refreshed after the tables
            // are rebuilt and their handlers attached.
            UpdateCostSummary();
            UpdatePlug();
            UpdateReadOnlyTreeListColumns();

            if (mIsFirstTime)
            {
                // The cost item action consumer is registered once. The cast to
                // JobServices.ActionManager for IsActionVisible throws InvalidCastException if
                // ActionManager is another type.
                ActionManager.AddActionConsumer(CostItemFactory.GetFactory().ActionConsumer);
                ((TalvoNix.JobServices.ActionManager)ActionManager).IsActionVisible += HandleIsActionVisible;

                // The change handlers for cost items, employments and currencies are registered
                // for the job held in mJob on this first pass.
                CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, CostItemsChangedHandler);
                EmploymentFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, EmploymentsChangedHandler);
                CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, CurrenciesUpdatedHandler);

                ((TextBoxPropertyBinding)controller.BindControlToProperty(headerMain.txtCbsCode, "WbsCode")).mIsLevelStyleUsed = true;
                // The WbsCode binding just above is cast to TextBoxPropertyBinding to turn on
                // mIsLevelStyleUsed. The main header then binds the editable cost item fields
                // through the dialog's own controller.
                controller.BindControlToProperty(headerMain.txtCode, "Code");
                controller.BindControlToProperty(headerMain.txtDescription, "Description");
                controller.BindControlToProperty(headerMain.lkupPayItemAssign, "PayItemUID");
                controller.BindControlToProperty(headerMain.txtPILineNumber, "PayItemLineNumber");
                controller.BindControlToProperty(headerMain.txtPIDescription, "PayItemDescription");
                controller.BindControlToProperty(headerMain.txtToQuantity, "TakeOffQuantity");
                controller.BindControlToProperty(headerMain.lblPayQty, "PayQuantity");
                controller.BindControlToProperty(headerMain.txtUnitCost, "UnitCost");
                controller.BindControlToProperty(headerMain.txtTotalCost, "TotalCost");
                controller.BindControlToProperty(headerMain.lkupUM, "UnitOfMeasureUID");
                controller.BindControlToProperty(headerMain.lkupCurrency, "CurrencyUID");
                controller.BindControlToProperty(headerMain.lkupCostSource, "CostSourceUID");
                controller.BindControlToProperty(headerMain.lkupAlternate, "AlternateUID");
                controller.BindControlToProperty(headerMain.lkupCostSegment, "CostSegmentUID");

                // Superior.
                mSuperiorDialogController = new TalvoNix.JobServices.RecordDialogController(mJob, headerMain, CostItemFactory.GetFactory(), typeof(CostItem));
                // A second RecordDialogController over headerMain shows the superior cost item's
                // fields. Its WbsCode binding uses level styling like the main one, and every
                // binding is read-only.
                ControlPropertyBinding cb1 = mSuperiorDialogController.BindControlToProperty(headerMain.txtCbsCodeParent, "WbsCode");
                ((TextBoxPropertyBinding)cb1).mIsLevelStyleUsed = true;
                cb1.IsReadOnly = true;
                // Each parent field binding is marked read-only as soon as it is created, so the
                // parent record cannot be edited from this header.
                mSuperiorDialogController.BindControlToProperty(headerMain.txtCodeParent, "Code").IsReadOnly = true;
                mSuperiorDialogController.BindControlToProperty(headerMain.txtDescriptionParent, "Description").IsReadOnly = true;
                mSuperiorDialogController.BindControlToProperty(headerMain.txtToQuantityParent, "TakeOffQuantity").IsReadOnly = true;
                mSuperiorDialogController.BindControlToProperty(headerMain.txtUnitCostParent, "UnitCost").IsReadOnly = true;
                mSuperiorDialogController.BindControlToProperty(headerMain.txtTotalCostParent, "TotalCost").IsReadOnly = true;
                mSuperiorDialogController.BindControlToProperty(headerMain.lkupUMParent, "UnitOfMeasureUID").IsReadOnly = true;
                mSuperiorDialogController.BindControlToProperty(headerMain.lkupCurrencyParent, "CurrencyUID").IsReadOnly = true;
                headerMain.txtCbsCodeParent.CustomImageRequest += txtCbsCode_CustomImageRequest;

                // Top level
                mTopLevelDialogController = new TalvoNix.JobServices.RecordDialogController(mJob, headerMain, CostItemFactory.GetFactory(), typeof(CostItem));
                // A third controller over headerMain shows the top-level cost item in the same
                // read-only way, with its own WbsCode level styling.
                ControlPropertyBinding cb2 = mTopLevelDialogController.BindControlToProperty(headerMain.txtCbsCodeTop, "WbsCode");
                ((TextBoxPropertyBinding)cb2).mIsLevelStyleUsed = true;
                cb2.IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.txtCodeTop, "Code").IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.txtDescriptionTop, "Description").IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.txtToQuantityTop, "TakeOffQuantity").IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.txtUnitCostTop, "UnitCost").IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.txtTotalCostTop, "TotalCost").IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.lkupUMTop, "UnitOfMeasureUID").IsReadOnly = true;
                mTopLevelDialogController.BindControlToProperty(headerMain.lkupCurrencyTop, "CurrencyUID").IsReadOnly = true;
                // The top-level code box shares txtCbsCode_CustomImageRequest with the main and
                // parent code boxes.
                headerMain.txtCbsCodeTop.CustomImageRequest += txtCbsCode_CustomImageRequest;

                // The production helper is created only on the first pass. The indicator and
                // best-fit calls on it run on every call that gets past the empty-selection
                // return.
                mProductionControlHelper = new ProductionControlHelper(mDialogController, base.DecimalPrecisionController, mProductionControl);
                // Changes to the dock manager's active panel go to
                // HandleDockManagerActivePanelChanged.
                mDockManager.ActivePanelChanged += HandleDockManagerActivePanelChanged;

                // Notes.
                controller.BindControlToProperty(mNotesControl.NotesEditor, "Notes");

                // Setup
                controller.BindControlToProperty(mSetupControl.txtWorkHours, "DefaultWorkHours");
                // The setup pane binds the default hours and scale composites that the item
                // carries for its employments.
                controller.BindControlToProperty(mSetupControl.txtPayHours, "DefaultPayHours");
                controller.BindControlToProperty(mSetupControl.txtScale1Composite, "DefaultScale1Composite");
                controller.BindControlToProperty(mSetupControl.txtScale2Composite, "DefaultScale2Composite");
                controller.BindControlToProperty(mSetupControl.txtScale3Composite, "DefaultScale3Composite");

                // The days, shifts and hours editors bind DaysPerPeriod, ShiftsPerDay and
                // HoursPerShift.
                controller.BindControlToProperty(mSetupControl.txtDaysPerWeek, "DaysPerPeriod");
                controller.BindControlToProperty(mSetupControl.txtShiftsPerDay, "ShiftsPerDay");
                controller.BindControlToProperty(mSetupControl.txtWorkHrsPerShift, "HoursPerShift");

                controller.BindControlToProperty(mSetupControl.txtMGA, "MinorityGoalAllowance");
                controller.BindControlToProperty(mSetupControl.lblLastChanged, "LastChanged");
                controller.BindControlToProperty(mSetupControl.lblLastChangedBy, "LastChangedBy");

                controller.BindControlToProperty(mSetupControl.lkupAccountCode, "DefaultAccountUID");
                controller.BindControlToProperty(mSetupControl.lkupCostCurve, "DefaultCostCurveUID");

                controller.BindControlToProperty(mSetupControl.lkupWorkersComp, "WorkersCompOverrideUID");

                controller.BindControlToProperty(mSetupControl.lkupQuantityDriver, "QuantityDriverUID");
                controller.BindControlToProperty(mSetupControl.lkupQuantityRollUp, "QuantityRollUpUID");

                // Twenty-five user tag lookups are bound to UserTag1UID through UserTag25UID.
                // Their caption labels are named labelUserTagN for 1 to 5 and lblUserTagN for 6 to
                // 25.
                controller.BindControlToProperty(mSetupControl.lkupUserTag1, "UserTag1UID", mSetupControl.labelUserTag1);
                controller.BindControlToProperty(mSetupControl.lkupUserTag2, "UserTag2UID", mSetupControl.labelUserTag2);
                controller.BindControlToProperty(mSetupControl.lkupUserTag3, "UserTag3UID", mSetupControl.labelUserTag3);
                controller.BindControlToProperty(mSetupControl.lkupUserTag4, "UserTag4UID", mSetupControl.labelUserTag4);
                controller.BindControlToProperty(mSetupControl.lkupUserTag5, "UserTag5UID", mSetupControl.labelUserTag5);
                controller.BindControlToProperty(mSetupControl.lkupUserTag6, "UserTag6UID", mSetupControl.lblUserTag6);
                controller.BindControlToProperty(mSetupControl.lkupUserTag7, "UserTag7UID", mSetupControl.lblUserTag7);
                controller.BindControlToProperty(mSetupControl.lkupUserTag8, "UserTag8UID", mSetupControl.lblUserTag8);
                controller.BindControlToProperty(mSetupControl.lkupUserTag9, "UserTag9UID", mSetupControl.lblUserTag9);
                controller.BindControlToProperty(mSetupControl.lkupUserTag10, "UserTag10UID", mSetupControl.lblUserTag10);
                controller.BindControlToProperty(mSetupControl.lkupUserTag11, "UserTag11UID", mSetupControl.lblUserTag11);
                controller.BindControlToProperty(mSetupControl.lkupUserTag12, "UserTag12UID", mSetupControl.lblUserTag12);
                controller.BindControlToProperty(mSetupControl.lkupUserTag13, "UserTag13UID", mSetupControl.lblUserTag13);
                controller.BindControlToProperty(mSetupControl.lkupUserTag14, "UserTag14UID", mSetupControl.lblUserTag14);
                controller.BindControlToProperty(mSetupControl.lkupUserTag15, "UserTag15UID", mSetupControl.lblUserTag15);
                controller.BindControlToProperty(mSetupControl.lkupUserTag16, "UserTag16UID", mSetupControl.lblUserTag16);
                controller.BindControlToProperty(mSetupControl.lkupUserTag17, "UserTag17UID", mSetupControl.lblUserTag17);
                controller.BindControlToProperty(mSetupControl.lkupUserTag18, "UserTag18UID", mSetupControl.lblUserTag18);
                controller.BindControlToProperty(mSetupControl.lkupUserTag19, "UserTag19UID", mSetupControl.lblUserTag19);
                controller.BindControlToProperty(mSetupControl.lkupUserTag20, "UserTag20UID", mSetupControl.lblUserTag20);
                controller.BindControlToProperty(mSetupControl.lkupUserTag21, "UserTag21UID", mSetupControl.lblUserTag21);
                controller.BindControlToProperty(mSetupControl.lkupUserTag22, "UserTag22UID", mSetupControl.lblUserTag22);
                controller.BindControlToProperty(mSetupControl.lkupUserTag23, "UserTag23UID", mSetupControl.lblUserTag23);
                controller.BindControlToProperty(mSetupControl.lkupUserTag24, "UserTag24UID", mSetupControl.lblUserTag24);
                controller.BindControlToProperty(mSetupControl.lkupUserTag25, "UserTag25UID", mSetupControl.lblUserTag25);

                controller.BindControlToProperty(mSetupControl.lkupQuoteGroupTag, "QuoteGroupUID");
                // The radio group binds ChangeDaysWhenManCountChanges, and the check box binds
                // IsSuspendedByUser.
                controller.BindControlToProperty(mSetupControl.radioChangeDays, "ChangeDaysWhenManCountChanges");
                controller.BindControlToProperty(mSetupControl.chkIsSuspended, "IsSuspendedByUser");

                controller.BindControlToProperty(mSetupControl.txtPhaseCode, "PhaseCode");
                controller.BindControlToProperty(mSetupControl.cbUsePeriodQuantities, "UsePeriodQuantities");
                // The period quantities button is wired by a Click handler rather than a binding;
                // its check box binds UsePeriodQuantities.
                mSetupControl.btnEditPeriodQuantities.Click += btnEditPeriodQuantities_Click;

                // The as-built combo box binds AllowAsBuiltChoice with lblAllowAsBuilt as its
                // caption.
                controller.BindControlToProperty(mSetupControl.cmbAllowAsBuilt, "AllowAsBuiltChoice", mSetupControl.lblAllowAsBuilt);

                // Quote summary.
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteCompany, "QuotedCompanyName");
                // The quote summary labels show the quoted company, contact, phone, price, bond,
                // conditions, taxes and total of the cost item.
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteContact, "QuotedContactName");
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuotePhoneNumber, "QuotedBusinessPhoneNumber");
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteSummaryUnitPriceValue, "QuotedPrice");
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteSummaryBondValue, "QuotedBond");
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteSummaryConditionsValue, "QuotedConditions");
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteSummaryTaxesValue, "QuotedTaxes");
                controller.BindControlToProperty(mCostItemQuoteSummaryControl.lblQuoteSummaryTotalValue, "QuotedTotal");

                // Schedule
                controller.BindControlToProperty(mScheduleSetupControl.txtScheduleID, "ScheduleID");
                // The schedule pane binds the schedule flags and plug days to the same controller
                // as the header.
                controller.BindControlToProperty(mScheduleSetupControl.chkSchedule, "IsScheduled");

                controller.BindControlToProperty(mScheduleSetupControl.chkIsScheduleRolledUp, "IsScheduleRolledUp");
                controller.BindControlToProperty(mScheduleSetupControl.chkIsScheduleWBS, "IsScheduleWbsByUser");
                controller.BindControlToProperty(mScheduleSetupControl.chkSchedulePlugDays, "SchedulePlugDays");
                controller.BindControlToProperty(mScheduleSetupControl.txtPlugDays, "PlugDays");

                // Dates.
                controller.BindControlToProperty(mScheduleSetupControl.dtStart, "Start");
                // The eight date editors cover the start and finish pairs of the planned, early,
                // late and actual dates.
                controller.BindControlToProperty(mScheduleSetupControl.dtFinish, "Finish");
                controller.BindControlToProperty(mScheduleSetupControl.dtEarlyStart, "EarlyStart");
                controller.BindControlToProperty(mScheduleSetupControl.dtEarlyFinish, "EarlyFinish");
                controller.BindControlToProperty(mScheduleSetupControl.dtLateStart, "LateStart");
                controller.BindControlToProperty(mScheduleSetupControl.dtLateFinish, "LateFinish");
                controller.BindControlToProperty(mScheduleSetupControl.dtActualStart, "ActualStart");
                controller.BindControlToProperty(mScheduleSetupControl.dtActualFinish, "ActualFinish");

                // Factor
                controller.BindControlToProperty(mFactorControl.txtFactor1, "ManHourFactor1", mFactorControl.lblFactor1);
                // Ten factor editors bind ManHourFactor1 through ManHourFactor10 with their
                // labels, and one label shows ManHourFactorComposite.
                controller.BindControlToProperty(mFactorControl.txtFactor2, "ManHourFactor2", mFactorControl.lblFactor2);
                controller.BindControlToProperty(mFactorControl.txtFactor3, "ManHourFactor3", mFactorControl.lblFactor3);
                controller.BindControlToProperty(mFactorControl.txtFactor4, "ManHourFactor4", mFactorControl.lblFactor4);
                controller.BindControlToProperty(mFactorControl.txtFactor5, "ManHourFactor5", mFactorControl.lblFactor5);
                controller.BindControlToProperty(mFactorControl.txtFactor6, "ManHourFactor6", mFactorControl.lblFactor6);
                controller.BindControlToProperty(mFactorControl.txtFactor7, "ManHourFactor7", mFactorControl.lblFactor7);
                controller.BindControlToProperty(mFactorControl.txtFactor8, "ManHourFactor8", mFactorControl.lblFactor8);
                controller.BindControlToProperty(mFactorControl.txtFactor9, "ManHourFactor9", mFactorControl.lblFactor9);
                controller.BindControlToProperty(mFactorControl.txtFactor10, "ManHourFactor10", mFactorControl.lblFactor10);

                controller.BindControlToProperty(mFactorControl.lblFactorCompositeValue, "ManHourFactorComposite");

                // User defined.
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined1, "UserDefined1", mUserDefinedControl.lblUserDefined1);
                // Fifteen user defined editors bind UserDefined1 through UserDefined15, each with
                // its caption label.
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined2, "UserDefined2", mUserDefinedControl.lblUserDefined2);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined3, "UserDefined3", mUserDefinedControl.lblUserDefined3);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined4, "UserDefined4", mUserDefinedControl.lblUserDefined4);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined5, "UserDefined5", mUserDefinedControl.lblUserDefined5);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined6, "UserDefined6", mUserDefinedControl.lblUserDefined6);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined7, "UserDefined7", mUserDefinedControl.lblUserDefined7);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined8, "UserDefined8", mUserDefinedControl.lblUserDefined8);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined9, "UserDefined9", mUserDefinedControl.lblUserDefined9);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined10, "UserDefined10", mUserDefinedControl.lblUserDefined10);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined11, "UserDefined11", mUserDefinedControl.lblUserDefined11);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined12, "UserDefined12", mUserDefinedControl.lblUserDefined12);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined13, "UserDefined13", mUserDefinedControl.lblUserDefined13);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined14, "UserDefined14", mUserDefinedControl.lblUserDefined14);
                controller.BindControlToProperty(mUserDefinedControl.txtUserDefined15, "UserDefined15", mUserDefinedControl.lblUserDefined15);

                // Both percent columns of the cost summary tree get the same tool tip text.
                tlCostSummary.SetColumnToolTip("Is Percent", TalvoNix.UserInterface.UIContent.ToolTipIsPercentTreeListColumn);
                tlCostSummary.SetColumnToolTip("Is Percent Billing", TalvoNix.UserInterface.UIContent.ToolTipIsPercentTreeListColumn);

                //Calculate page ids.
                this.mCostSummaryTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mCostSummaryPage);
                // The tab indexes are looked up once on the first pass. The tab choice check below
                // compares against mCostSummaryTabIndex and mAllocationTabIndex on every call.
                this.mDetailTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mEmploymentsPage);
                this.mPlugTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mPlugPage);
                this.mQuoteTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mQuoteSummaryPage);
                this.mAllocationTabIndex = mWorkspaceTabControl.TabPages.IndexOf(mAllocationPage);

                // Changes of the selected workspace tab go to
                // HandleWorkspaceTabPageSelectionChanged, and changes to the custom colours of
                // Variation go to HandleCustomColorsChanged.
                mWorkspaceTabControl.SelectedPageChanged += HandleWorkspaceTabPageSelectionChanged;
                TalvoNix.JobServices.Variation.CustomColorsChanged += HandleCustomColorsChanged;
            }

            if (!mIsMultiselect)
            {
                // Make sure there's a row selected.
                if (GridControlEx.IsValidRow(DetailView, 0))
                {
                    // Row 0 is selected only when IsValidRow reports it valid, so an empty
                    // DetailView is left without a selection.
                    DetailView.SelectRow(0);
                }
                if (GridControlEx.IsValidRow(gridEmployment.PrimaryView, 0))
                {
                    gridEmployment.PrimaryView.SelectRow(0);
                }

                // The ResourceUID column of both employment views cannot create new Employment
                // records through the employment register.
                CostItemGUIUtils.DisableNewObjectCreation(DetailView, mEmploymentRegisterController, EmploymentFactory.GetFactory(), "ResourceUID");
                CostItemGUIUtils.DisableNewObjectCreation(gridEmployment.PrimaryView, mEmploymentRegisterController, EmploymentFactory.GetFactory(), "ResourceUID");
            }

            // The first pass always opens the cost source tab. On later calls the dialog stays on
            // the cost summary or allocation tab; from any other tab it switches to the cost
            // source tab. For example, a second call made while the employments tab is shown moves
            // to GetCostSourceTabIndex.
            if (mIsFirstTime || (mWorkspaceTabControl.SelectedTabPageIndex != mCostSummaryTabIndex
                && mWorkspaceTabControl.SelectedTabPageIndex != mAllocationTabIndex))
            {
                mWorkspaceTabControl.SelectedTabPageIndex = GetCostSourceTabIndex();
            }

            // The cost source tab images and titles are refreshed after a tab has been chosen.
            SetCostSourceTabImages();
            SetCostSourceTabTitles();

            if (mAllocationController != null) {
                // The allocation controller is initialised each call with the dialog controller
                // that was just assigned.
                mAllocationController.Init(mDialogController);
            }

            if (mResourceBreakdownController != null && mEmploymentSetupController != null) {
                // The employment selection handler is called directly with null sender and
                // arguments. This happens only once the breakdown and employment setup controllers
                // exist, which takes a single-record call.
                HandleEmploymentSelectionChanged(null, null);
            }

            // The pay item sort, pay item creation state and the ban on creating
            // WorkersCompOverrideUID records through the dialog controller are applied on every
            // call.
            CostItemGUIUtils.SetPayItemSort(controller);
            UpdatePayItemCreation();
            CostItemGUIUtils.DisableNewObjectCreation(mDialogController, "WorkersCompOverrideUID");

            // This handler runs here for the current primary view as well as through the
            // ViewLoaded subscription.
            HandleEmploymentGridViewLoaded(this.gridEmployment.PrimaryView);

            // The production and productivity factor indicators and the column widths are
            // refreshed after the employment grid is set up.
            mProductionControlHelper.UpdateProductionIndicators();
            mProductionControlHelper.UpdateProductivityFactorIndicators();
            mProductionControlHelper.BestFitColumns();

            if (!AppConfiguration.Instance.EmployedAssembliesCollapsed)
            {
                // Employment details are expanded unless the configuration keeps employed
                // assemblies collapsed.
                gridEmployment.ExpandAllDetails();
            }

            // After the selection is cleared, only row 0 of the employment grid is selected, on
            // every call that reaches this point, including when several records are selected.
            gridEmployment.PrimaryView.ClearSelection();
            gridEmployment.PrimaryView.SelectRow(0);

            // mIsFirstTime is cleared only here, so an early return for an empty selection keeps
            // the first-pass work pending. mIsMergePreview is reset and set again below when the
            // item is a merge preview.
            mIsFirstTime = false;
            mIsMergePreview = false;

            // The read-only state of assembly components is refreshed after all bindings and grids
            // are in place.
            UpdateCostItemAssemblyReadOnlyComponents();

            if (CostItem.IsMergePreview)
            {
                mIsMergePreview = true;
                mPreviewItemControl.Visible = true;
                // In merge preview the dialog does not prompt to commit on close, and the Prev and
                // Next buttons are hidden below.
                mDialogController.PromptToCommitWhenClosing = false;

                CostItemFactory.MergeCostItemInfo mergeInfo = CostItem.MergeCostItemInfo;
                // Each preview option is enabled from the merge info; for example,
                // chkMergeAwardees is usable only when HasAwardedItems is true.
                mPreviewItemControl.chkMergeAwardees.Enabled = mergeInfo.HasAwardedItems;
                mPreviewItemControl.tlpQuantities.Enabled = mergeInfo.HasAnySubSameMeasurementType;
                mPreviewItemControl.tlpUnitOfMeasure.Enabled = mergeInfo.HasSameUMSubsDiffParent;
                // Duration choices are enabled only when the cost source is detail and both
                // CopyProduction and CopyWageShiftArrangements are true.
                mPreviewItemControl.tlpDuration.Enabled = CostItem.CostSource.IsDetail && mergeInfo.CopyProduction && mergeInfo.CopyWageShiftArrangements;
                // The two duration radio buttons are set from one flag, so exactly one is checked.
                // UseTotalDuration true checks rbTotalDuration.
                mPreviewItemControl.rbTotalDuration.Checked = mergeInfo.UseTotalDuration;
                mPreviewItemControl.rbLongestDuration.Checked = !mergeInfo.UseTotalDuration;
                // An empty Warning leaves txtWarning unchanged; a non-empty one is copied in and
                // shown.
                if (mergeInfo.Warning.Length > 0)
                {
                    mPreviewItemControl.txtWarning.Text = mergeInfo.Warning;
                    mPreviewItemControl.txtWarning.Visible = true;
                }
                // The WBS code and costs are refreshed, then the merge control handlers are
                // attached and the OK button is relabelled with the merge text.
                RefreshWbsCode();
                RefreshCosts();
                AttachMergeControlEventHandlers();
                btnPrev.Visible = false;
                btnNext.Visible = false;
                btnOK.Text = TalvoNix.UserInterface.UIContent.MergeButton;
            }
            else
            {
                mPreviewItemControl.Visible = false;
                // Outside preview the preview panel is hidden and headerMain is moved to the top
                // left corner, at 0, 0.
                headerMain.Location = new Point(0, 0);
            }

            // The plug editor gets the DriverRight image and is added to tlPlug's repository on
            // every call.
            repositoryItemPlug.ContextImageOptions.Image = Utility.GetImage("DriverRight.svg", true);
            tlPlug.RepositoryItems.Add(repositoryItemPlug);
        }
    }
}
