/*
 * Edits one cost item whose cost depends on how much its source items are used: resources for a
 * resource-utilization item, resource assemblies for an assembly-utilization item. Init wires the
 * form to a RecordDialogController. It picks the source factory and grid from the cost item's type
 * and creates register controllers for schedule relations, employments and source items. It binds
 * header, setup and schedule controls to property names and subscribes to factory events, which
 * HandleFormAboutToClose removes again. User edits become work requests run through
 * BusinessObjectFactory, each with an undo request pushed onto the controller's undo stack.
 * Ref-counted disabler objects detach the filter and radio-button handlers while the dialog sets
 * those controls itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Besides the record-form base, it implements IRecordDialog, entered through Init, and
	/// ICostChangedHandler, so Init can install it as the CostChangedHandler of the cost category
	/// tree controller.
	/// </summary>
	public class UtilizationDependentCostItemDialog : TalvoNix.UserInterface.ResourceUtilizationDependentCostItemRecordForm, IRecordDialog, ICostChangedHandler
	{
		/// <summary>
		/// Set by Init. It supplies the business objects being edited, the undo stack, the
		/// displayed currency and the FormAboutToClose event that triggers cleanup.
		/// </summary>
		private RecordDialogController mDialogController;
		/// <summary>
		/// Chosen in Init from the cost item type: the resource factory or the assembly factory.
		/// Its TableName and dependence filter identify which source items this cost item depends
		/// on.
		/// </summary>
		private BusinessObjectFactory mSourceItemsFactory;
		/// <summary>
		/// Created once by InitSourceItemsGrid over mSourceItemsGridControl and reused on later
		/// Init calls. HandleDependentAssignmentsChanged resets its view when assignments for this
		/// cost item change.
		/// </summary>
		private RegisterController mSourceItemsRegisterController;
		/// <summary>
		/// "UtilizationCount" for resource items and "UtilizationHours" for assembly items.
		/// HandleCustomizeDisplayStyle appends "FromDependents" to this name to read the part of
		/// the utilization that comes from dependents.
		/// </summary>
		private string mSourceItemsUtilizationColumnName;
		private RegisterController mEmploymentRegisterController;
		/// <summary>
		/// Created on the first Init only. Later Init calls re-point it through SetDefaultFilter
		/// and RecordBusinessObjects instead of building a new controller.
		/// </summary>
		private RegisterController mRelationRegisterController;

		/// <summary>
		/// Shows the cost breakdown of the currently selected resource employments.
		/// HandleEmploymentSelectionChanged and HandleCostsUpdated feed it new item lists.
		/// </summary>
		private CostCategoryTreeController mResourceBreakdownController;

	    private Job mJob;
		/// <summary>
		/// One-element array holding mJob. It is passed as the job list to every work request the
		/// dialog builds.
		/// </summary>
		private Job[] mJobArray;
		private System.Windows.Forms.Panel panel2;
		protected System.Windows.Forms.Panel panel3;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnLast;
		protected System.Windows.Forms.Button btnNext;
		/// <summary>
		/// Backing rows for the categorization tree. The first CreateCostCategorizationTable call
		/// creates it; later calls clear and refill it. UpdateCostCategorization writes the Total
		/// Cost and Use cells.
		/// </summary>
		private DataTable mCostCategorizationTable;
		private const string mTreeLayoutKeyCostCategorization = "UtilizationDependentCostItemDialog.CategorizationControl";

        /// <summary>
        /// These two detail views are filled lazily by DetailEmploymentView and DetailAssemblyView.
        /// The grid field points at whichever designer grid Init chose for the source items.
        /// </summary>
        [NonDisposable(SetToNull = true)]
        private GridViewEx mDetailEmploymentView;
        [NonDisposable(SetToNull = true)]
        private GridViewEx mDetailAssemblyView;
        [NonDisposable(SetToNull = true)]
        private GridControlEx mSourceItemsGridControl;

        /// <summary>
        /// True until the first Init finishes. It guards the subscriptions and property bindings
        /// that must happen only once, because HandleFormAboutToClose removes each of them only
        /// once.
        /// </summary>
        private bool mIsFirstTime = true;

        /// <summary>
        /// The radio buttons whose CheckedChanged goes to HandleFilterRadioButtonChecked.
        /// FilterRadioButtonCheckedDisabler detaches and reattaches that handler over this array.
        /// The constructor fills it with rbUseInclude.
        /// </summary>
        private RadioButton[] mFilterRadioButtons;

		/// <summary>
		/// Nesting depth of the active ColumnFilterChangedDisabler and
		/// FilterRadioButtonCheckedDisabler scopes. A handler is detached when its count rises from
		/// 0 to 1 and reattached when it falls back to 0.
		/// </summary>
		private int mColumnFilterChangedRefCount;
		private int mFilterRadioButtonCheckedRefCount;
        /// <summary>
        /// Set when the source grid's filter changes while a saved view is still loading.
        /// HandleSavedViewLoaded clears it and replays the filter change once the load completes.
        /// </summary>
        private bool mIsFilterChangedDuringSavedViewLoading;

        private static object[] mEmptyObjectArray = new object[0];

		/// <summary>
		/// Builds the designer controls and then resizes the form to 792 by 463, overriding the
		/// designer's client size. Any exception is logged and rethrown, so construction still
		/// fails visibly.
		/// </summary>
		public UtilizationDependentCostItemDialog()
		{
		    try
		    {
                InitializeComponent();
                Size size = Size;
                size.Width = 792;
                size.Height = 463;
                Size = size;
                // Init checks one of these two radios to show which source type the cost item
                // uses. Both stay disabled, so the user cannot switch type.
                this.rbShowAssemblies.Enabled = this.rbShowResources.Enabled = false;
			    mFilterRadioButtons = new RadioButton[]
			    {
			        this.rbUseInclude
			    };

		        // Zero means both handler groups are attached, which matches the state after Init
		        // subscribes them.
		        this.mColumnFilterChangedRefCount = 0;
		        this.mFilterRadioButtonCheckedRefCount = 0;
		    }
		    catch (Exception ex)
		    {
		        LogManager.Log(ex);
		        throw;
		    }
        }

		/// <summary>
		/// Can run more than once on the same form. Each call re-reads the job and business
		/// objects. Work guarded by mIsFirstTime (factory subscriptions, property bindings, tree
		/// handlers) runs on the first call only. With no business objects it returns after the
		/// controller swap, before any grid is set up.
		/// </summary>
		public void Init(RecordDialogController controller)
		{
		    try
		    {
                // Detach from the previous controller first, so a reused dialog does not run close
                // handling for a stale controller, or twice for the same one.
                if (mDialogController != null)
                {
                    mDialogController.FormAboutToClose -= HandleFormAboutToClose;
                }

                mDialogController = controller;
                mDialogController.FormAboutToClose += HandleFormAboutToClose;

                mJob = controller.Job;
				mJobArray = new Job[] { mJob };
                ArrayList businessObjects = controller.GetBusinessObjects();
				if (businessObjects == null || businessObjects.Count == 0) return;

				// Read through the CostItem property, which re-queries the controller. It is the
				// first utilization-dependent object in the controller's list.
				UtilizationDependentCostItemBase costItem = CostItem;

				if (costItem is ResourceUtilizationDependentCostItem)
				{
					mSourceItemsFactory = ResourceFactory.GetFactory();
					mSourceItemsGridControl = gridSourceResources;
					// For example, a resource item highlights UtilizationCount cells whose
					// UtilizationCountFromDependents value is non-zero. An assembly item does the
					// same with UtilizationHours.
					mSourceItemsUtilizationColumnName = "UtilizationCount";
					// Only the grid matching the cost item type stays visible. The disabled radio
					// of the same type is checked to match.
					gridSourceAssemblies.Visible = rbShowAssemblies.Checked = false;
					gridSourceResources.Visible = rbShowResources.Checked = true;
				}
				else if (costItem is AssemblyUtilizationDependentCostItem)
				{
					mSourceItemsFactory = ResourceAssemblyFactory.GetFactory();
					mSourceItemsGridControl = gridSourceAssemblies;
					mSourceItemsUtilizationColumnName = "UtilizationHours";
					gridSourceResources.Visible = rbShowResources.Checked = false;
					gridSourceAssemblies.Visible = rbShowAssemblies.Checked = true;
				}

				if (mRelationRegisterController == null)
				{
					// The relation controller is filtered on CostItemUID equal to the edited
					// item's UID. It is registered with the dialog's undo controller so its edits
					// take part in undo.
					mRelationRegisterController = new RegisterController(mJob, this.mScheduleSetupControl, ScheduleRelationComponentFactory.GetFactory(), this.mScheduleSetupControl.gridLogic, businessObjects, 
						false, "CostItemUID", CostItem.UID);
					mRelationRegisterController.NewBusinessObjectRequest += HandleScheduleRelationNewBusinessObjectRequest;
                    mDialogController.UndoController.AddChildController(mRelationRegisterController);

					// In the insert row, every readable relation column except RelatedCostItemUID
					// is read-only. A new relation therefore starts by choosing the related cost
					// item.
					mScheduleSetupControl.gridLogic.ReadOnlyWhenInsertColumns = ScheduleRelationComponentFactory.GetFactory().ReadableColumnNames.OfType<string>().Where(x => x != "RelatedCostItemUID").ToArray();
					mScheduleSetupControl.gridLogic.PrimaryView.EnableHiddenSortColumn("HiddenSort", "RelatedCostItemUID");
				}
				else
				{
					mRelationRegisterController.SetDefaultFilter("CostItemUID", CostItem);
                	mRelationRegisterController.RecordBusinessObjects = businessObjects;
				}              

                // Rebuilt on every Init call. It is filtered on CostItemUID and added as a child
                // of the undo controller like the relation controller.
                mEmploymentRegisterController = new RegisterController(mJob, this, new BusinessObjectFactory[] { EmploymentFactory.GetFactory(), EmploymentFactory.GetFactory() }, this.gridEmployments, businessObjects,
					false, "CostItemUID", costItem.UID);
				// Pressing Insert on the employments grid runs the InsertResource action; see
				// HandleInsertRequested.
				mEmploymentRegisterController.InsertRequested += HandleInsertRequested;
                mDialogController.UndoController.AddChildController(mEmploymentRegisterController);

				// Every human-readable employment column except ResourceUID and
				// ResourceAssemblyUID is read-only in the insert row, so a new employment begins
				// by picking a resource or an assembly.
				gridEmployments.ReadOnlyWhenInsertColumns = EmploymentFactory.GetFactory().ColumnInfos.Where(info => info.IsHumanReadable).Select(info => info.mColumnName).Where(name => 
					name != "ResourceUID" && name != "ResourceAssemblyUID").ToArray();

				if (costItem is ResourceUtilizationDependentCostItem)
				{
					// The controller is passed by ref, so the first call stores the new controller
					// in the field and later calls reuse it.
					InitSourceItemsGrid(ref mSourceItemsRegisterController, ResourceFactory.GetFactory());
				}
				else if (costItem is AssemblyUtilizationDependentCostItem)
				{
					// Assembly items also pass the assembly member factory as a second factory,
					// which supplies the assembly grid's detail rows.
					InitSourceItemsGrid(ref mSourceItemsRegisterController, ResourceAssemblyFactory.GetFactory(), ResourceAssemblyMemberFactory.GetFactory());
				}

				// The radios are set from UseFilter before their CheckedChanged handler is
				// attached below, so this initial state does not issue a work request.
				rbUseInclude.Checked = !costItem.UseFilter;
				rbUseColumnFilter.Checked = costItem.UseFilter;

			    foreach (RadioButton rb in this.mFilterRadioButtons)
			    {
			        rb.CheckedChanged += this.HandleFilterRadioButtonChecked;
			    }

			    this.btnToggleIncludeAll.Click += this.HandleToggleIncludeAll;
			    // A null sender selects the initialization path of HandleFilterRadioButtonChecked.
			    // That path only applies the grid filter and radio state and builds no request.
			    this.HandleFilterRadioButtonChecked(null, null);

				foreach (GridControlEx grid in new[] 
				{
					gridEmployments,
					mSourceItemsGridControl,
				})
				{
					// HandleFormAboutToClose removes this handler from both grids.
					grid.MouseMove += CostItemGUIUtils.MouseOverHandler;
				}

				// Detach the handler before the checks below; on every call the dialog is then
				// reattached as the CostChangedHandler, so a reused tree controller does not keep
				// an earlier assignment.
				if (mResourceBreakdownController != null)
				{
					mResourceBreakdownController.CostChangedHandler = null;
				}
				if (mResourceBreakdownController == null)
				{
					mResourceBreakdownController = new CostCategoryTreeController(mJob, this.mCostTreeControl, this, true, null);
				}
				if (mResourceBreakdownController.CostChangedHandler == null)
				{
					mResourceBreakdownController.CostChangedHandler = this;
				}
				// The breakdown starts empty. The HandleEmploymentSelectionChanged call further
				// down fills it from the current selection.
				mResourceBreakdownController.SetCostItems(new ArrayList());

				// First call only: currency, cost item, employment, dependent assignment and job
				// events. HandleFormAboutToClose unsubscribes each of them.
				if (mIsFirstTime)
				{
					AppConfiguration.Instance.CurrentDisplayCurrencyChanged += HandleCurrentDisplayCurrencyChanged;
                    CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
                    EmploymentFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleEmploymentsChanged);
                    DependentAssignmentFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleDependentAssignmentsChanged);
                    ((BusinessObjectFactory)JobFactory.GetFactory()).BusinessObjectsUpdated += this.HandleJobsUpdated;

                    // Binds each header, notes, setup, categorization and schedule control to a
                    // cost item property by name. Where a third argument is given, the related
                    // label is passed along with the control.
                    controller.BindControlToProperty(this.mHeaderControl.lblCbsCode, "WbsCode");
                    controller.BindControlToProperty(this.mHeaderControl.txtDescription, "Description");
                    controller.BindControlToProperty(this.mHeaderControl.lblTotalCost, "TotalCost");

                    controller.BindControlToProperty(this.mHeaderControl.lkupCurrency, "CurrencyUID");
                    controller.BindControlToProperty(this.mHeaderControl.lkupCostSegment, "CostSegmentUID");
                    controller.BindControlToProperty(this.mHeaderControl.lkupPayItem, "PayItemUID");
                    controller.BindControlToProperty(this.mHeaderControl.lblPayItemLineNumber, "PayItemLineNumber");
                    controller.BindControlToProperty(this.mHeaderControl.lblPayItemDescription, "PayItemDescription");
                    controller.BindControlToProperty(this.mHeaderControl.lblPayQuantity, "PayQuantity");

                    controller.BindControlToProperty(this.mNotesControl.NotesEditor, "Notes");

                    controller.BindControlToProperty(this.mSetupControl.lblLastChanged, "LastChanged");
                    controller.BindControlToProperty(this.mSetupControl.lblLastChangedBy, "LastChangedBy");

                    controller.BindControlToProperty(this.mSetupControl.lkupAccountCode, "DefaultAccountUID");
                    controller.BindControlToProperty(this.mSetupControl.lkupCostCurve, "DefaultCostCurveUID");

                    controller.BindControlToProperty(this.mSetupControl.lkupUserTag1, "UserTag1UID", this.mSetupControl.labelUserTag1);
                    controller.BindControlToProperty(this.mSetupControl.lkupUserTag2, "UserTag2UID", this.mSetupControl.labelUserTag2);
                    controller.BindControlToProperty(this.mSetupControl.lkupUserTag3, "UserTag3UID", this.mSetupControl.labelUserTag3);

                    controller.BindControlToProperty(this.mSetupControl.txtPhaseCode, "PhaseCode");
                    controller.BindControlToProperty(this.mSetupControl.chkIsSuspended, "IsSuspendedByUser");

                    controller.BindControlToProperty(this.mSetupControl.cmbAllowAsBuilt, "AllowAsBuiltChoice", this.mSetupControl.lblAllowAsBuilt);
                    controller.BindControlToProperty(this.mSetupControl.rbUsePayCosts, "UsesPayCost");

                    controller.BindControlToProperty(this.mCategorizationControl.rbCustom, "UseCustomCostCategorization");

                    controller.BindControlToProperty(this.mScheduleSetupControl.txtScheduleID, "ScheduleID");
                    controller.BindControlToProperty(this.mScheduleSetupControl.chkSchedule, "IsScheduled");
                    controller.BindControlToProperty(this.mScheduleSetupControl.chkIsScheduleRolledUp, "IsScheduleRolledUp");
                    controller.BindControlToProperty(this.mScheduleSetupControl.chkIsScheduleWBS, "IsScheduleWbsByUser");
                    controller.BindControlToProperty(this.mScheduleSetupControl.chkSchedulePlugDays, "SchedulePlugDays");
                    controller.BindControlToProperty(this.mScheduleSetupControl.txtPlugDays, "PlugDays");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtStart, "Start");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtFinish, "Finish");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtEarlyStart, "EarlyStart");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtEarlyFinish, "EarlyFinish");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtLateStart, "LateStart");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtLateFinish, "LateFinish");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtActualStart, "ActualStart");
                    controller.BindControlToProperty(this.mScheduleSetupControl.dtActualFinish, "ActualFinish");
				}

				// Must run before UpdateCostCategorization, which walks the rows of
				// mCostCategorizationTable to fill the totals and the Use flags.
				CreateCostCategorizationTable();
				if (this.mIsFirstTime)
				{
					// Subscribed once. CustomNodeCellEdit and CustomNodeCellEditForEditing share
					// one handler, so a null Use cell gets a read-only editor both when shown and
					// when edited.
					this.mCategorizationControl.tlCosts.CustomNodeCellEdit += HandleCustomTreeNodeCellEdit;
					this.mCategorizationControl.tlCosts.CustomNodeCellEditForEditing += HandleCustomTreeNodeCellEdit;
					this.mCategorizationControl.tlCosts.CellValueChanged += HandleTreeCellValueChanged;
					this.mCategorizationControl.tlCosts.FocusedNodeChanged += HandleTreeListFocusedNodeChanged;
					this.mCategorizationControl.tlCosts.NodeCellStyle += HandleCostCategorizationTreeListNodeCellStyle;
				}

				UpdateCostCategorization();

				this.mIsFirstTime = false;

                DependentCostItemDialogUtils.UpdateDetailMethod(mSetupControl, CostItems.OfType<CostItem>());

			    // Both grids re-run HandleSavedViewLoaded after every saved layout load. The
			    // direct call with null applies the same customization to both grids now.
			    this.mSourceItemsGridControl.ViewLoaded += this.HandleSavedViewLoaded;
			    this.mSourceItemsGridControl.PrimaryView.AllowRelativeDateFilters = false;
                this.gridEmployments.ViewLoaded += this.HandleSavedViewLoaded;
                this.HandleSavedViewLoaded(null);
				CostItemGUIUtils.HideFilterByColumns(mSourceItemsGridControl.PrimaryView);
                this.mSourceItemsRegisterController.View.ResetItems();

				RefreshDependentUtilizationAsterisk();
				mCaptionController.CustomizeFormCaption += HandleCustomizeFormCaption;

				// Employment selection and focus changes both drive the resource breakdown. The
				// detail view is skipped when GetDetailView returned null.
				foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView })
				{
					if (view == null) continue;

					view.SelectionChanged += HandleEmploymentSelectionChanged;
					view.FocusedRowChanged += HandleEmploymentFocusedRowChanged;
				}

				// A default RowNumber sort is set only on views that have no sorted column, so a
				// sort restored from a saved layout is kept. Assembly items also sort the assembly
				// detail view.
				if (costItem is ResourceUtilizationDependentCostItem)
				{
					foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView })
					{
						if (view == null) continue;

						if (view.SortedColumns.Count == 0)
							CostItemGUIUtils.SetupGridSort(view, "RowNumber", false);
					}
				}
				else if (costItem is AssemblyUtilizationDependentCostItem)
				{
					foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView, DetailAssemblyView })
					{
						if (view == null) continue;

						if (view.SortedColumns.Count == 0)
							CostItemGUIUtils.SetupGridSort(view, "RowNumber", false);
					}
				}

				foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView })
				{
					CostItemGUIUtils.DisableNewObjectCreation(view, mEmploymentRegisterController, EmploymentFactory.GetFactory(), "ResourceUID");
				}

				// Employment details start expanded unless the configuration keeps employed
				// assemblies collapsed.
				if (!AppConfiguration.Instance.EmployedAssembliesCollapsed)
					gridEmployments.ExpandAllDetails();
				

				// Seeds the cost breakdown from the selection as it stands before the first row is
				// selected below.
				if (mResourceBreakdownController != null)
					HandleEmploymentSelectionChanged(null, null);

				// Starts each view on its first row, when a row exists, so selection-driven
				// displays begin on a concrete item. Assembly items also select in the assembly
				// detail view and the source assembly grid.
				if (costItem is ResourceUtilizationDependentCostItem)
				{
					foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView })
					{
						if (view == null) continue;

						view.ClearSelection();
						if (GridControlEx.IsValidRow(view, 0))
							view.SelectRow(0);
					}
				}
				else if (costItem is AssemblyUtilizationDependentCostItem)
				{
					foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView, DetailAssemblyView, gridSourceAssemblies.PrimaryView })
					{
						if (view == null) continue;

						view.ClearSelection();
						if (GridControlEx.IsValidRow(view, 0))
							view.SelectRow(0);
					}
				}
			}
		    catch (Exception ex)
		    {
		        LogManager.Log(ex);
		        throw;
            }
		}

        /// <summary>
        /// Asks for the employment grid's first detail view and caches it. While GetDetailView
        /// returns null, the ?? makes every access ask again until a view exists.
        /// </summary>
        private GridViewEx DetailEmploymentView
        {
            get { return mDetailEmploymentView ?? (mDetailEmploymentView = gridEmployments.GetDetailView(0)); }
        }

        private GridViewEx DetailAssemblyView
        {
            get { return mDetailAssemblyView ?? (mDetailAssemblyView = gridSourceAssemblies.GetDetailView(0)); }
        }

		/// <summary>
		/// Creates the source register controller only when the ref argument is null, so later Init
		/// calls reuse it. It restores the layout saved under "DependentSourceItems_" plus the
		/// predefined ID, the same key OnVisibleChanged saves to. The Include check column is added
		/// after the layout load, placed first and excluded from filtering, so a dependence filter
		/// never involves it.
		/// </summary>
		private void InitSourceItemsGrid(ref RegisterController controller, params BusinessObjectFactory[] factories)
		{
            this.mSourceItemsGridControl.BeginUpdate();
			if (controller == null)
			{
                controller = new RegisterController(mJob, this, factories, this.mSourceItemsGridControl);
                ((BusinessObjectView)(object)controller.View).ViewContext = this.CostItem;
				// Drag is off and cell read-only state goes through
				// HandleSourceItemsColumnReadOnly, so Include is the only cell the user can
				// change.
				controller.DragHelper.IsEnabled = false;
				controller.AddBusinessObjectReadOnlyHandler(HandleSourceItemsColumnReadOnly);
				controller.StyleController.CustomizeDisplayStyle += this.HandleCustomizeDisplayStyle;
			}

            // Code becomes the sort column only if no sort came from an earlier setup or layout.
            if (this.mSourceItemsGridControl.PrimaryView.SortedColumns.Count == 0)
				CostItemGUIUtils.SetupGridSort(this.mSourceItemsGridControl.PrimaryView, "Code", false);

			// In filter mode, any user filter is cleared here. UpdateFilter later puts the stored
			// dependence filter on the view.
			if (CostItem.UseFilter)
                this.mSourceItemsGridControl.ClearUserFilter(this.mSourceItemsGridControl.PrimaryView);

            this.mSourceItemsGridControl.PrimaryView.ReadOnly = false;
            // Include edits are turned into assignment requests as the cell value changes; see
            // HandleSourceItemColumnChanging.
            this.mSourceItemsGridControl.PrimaryView.CellValueChanging += this.HandleSourceItemColumnChanging;

            Utility.LoadGridLayout("DependentSourceItems_" + CostItem.PredefinedID.ToString(), "DependentSourceItems_" + CostItem.PredefinedID.ToString(), this.mSourceItemsGridControl);
            GridColumn checkColumn = this.mSourceItemsGridControl.AddColumn(this.mSourceItemsGridControl.PrimaryView, "Include", UIContent.ColumnCaptionInclude, -1, this.mSourceItemsGridControl.CheckEditor, false);
			checkColumn.VisibleIndex = 0;
			checkColumn.OptionsFilter.AllowFilter = false;

            this.mSourceItemsGridControl.PrimaryView.ColumnFilterChanged += this.HandleSourceItemsFilterChanged;
            this.mSourceItemsGridControl.EndUpdate();
        }

		/// <summary>
		/// Adds the background style to a source item's utilization cell when part of that
		/// utilization comes from dependents. The value is read as a double or as a Quantity's
		/// StoredValue. For example, UtilizationCountFromDependents = 2 highlights the cell and 0
		/// does not. A null or other value type throws before the style changes; the exception is
		/// logged and painting goes on.
		/// </summary>
		private void HandleCustomizeDisplayStyle(object sender, GridCellStyleController.CustomizeDisplayStyleEventArgs e)
		{
		    try
		    {
				if (e.Column == null || e.Column.FieldName != this.mSourceItemsUtilizationColumnName)
					return;

                var bo = e.Row as BusinessObject;				
				if (bo == null)
					return;

				string dependentUtilizationColumn = mSourceItemsUtilizationColumnName + "FromDependents";
				object val = bo.GetColumnValue(dependentUtilizationColumn);
				if (!BusinessObject.IsZero(val is double ? (double)val : ((Quantity)val).StoredValue))
				{
					e.Style |= DisplayStyle.BackColor;
				}
			}
		    catch (Exception ex)
		    {
                LogManager.Log(ex);
			}
		}

		/// <summary>
		/// Shows the asterisk and its explanation together when the cost item has subject
		/// utilization from dependents. The IsAlive check matters because HandleCostItemsUpdated
		/// posts this call to the GUI thread.
		/// </summary>
		private void RefreshDependentUtilizationAsterisk()
		{
			if (!IsAlive)
				return;

			this.lblDependencyUtilizationAsterisk.Visible =
				this.lblDependencyUtilizationAsteriskExplanation.Visible = CostItem.HasSubjectUtilizationFromDependents;
		}

		/// <summary>
		/// In custom categorization mode, colours the Cost Category cell of the node whose category
		/// Index equals TargetCostCategoryIndex. Rows with a null Cost Category cell are skipped
		/// before the instance is read.
		/// </summary>
		private void HandleCostCategorizationTreeListNodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
		{
			if (!Convert.IsDBNull(e.Node[e.Column.FieldName]) && e.Column.FieldName == "Cost Category")
			{
				if(CostItem.UseCustomCostCategorization)
				{
					var cc = (CostCategory)e.Node["CostCategoryInstance"];
					if(CostItem.TargetCostCategoryIndex == cc.Index)
					{
						e.Appearance.Options.UseBackColor = true;
						e.Appearance.BackColor = Variation.ColorADJ;
					}
				}
			}
		}

		/// <summary>
		/// On the GUI thread it builds or refills the categorization table. From any other thread
		/// it reposts itself, or does nothing if the form has no handle yet. Only Cost Category and
		/// the category instance are filled here; Total Cost and Use wait for
		/// UpdateCostCategorization.
		/// </summary>
		private void CreateCostCategorizationTable()
		{
			if (!IsAlive)
				return;

			if (!GuiThreadInvoker.InvokeRequired)
			{
				// A null table means this is the first run. Only then are the schema, the tree key
				// fields and the columns set up; later runs just clear the rows and refresh
				// currency formatting.
				bool customizeTreeList = (mCostCategorizationTable == null);
				this.mCategorizationControl.tlCosts.BeginUpdate();

				if (customizeTreeList)
				{
					mCostCategorizationTable = new DataTable("Plug");
					mCostCategorizationTable.Columns.Add("CostCategoryUID", typeof(int));
					mCostCategorizationTable.Columns.Add("ParentUID", typeof(int));
					mCostCategorizationTable.Columns.Add("Cost Category", typeof(string));
					mCostCategorizationTable.Columns.Add("Total Cost", typeof(double));
					mCostCategorizationTable.Columns.Add("Use", typeof(bool));
					mCostCategorizationTable.Columns.Add("CostCategoryInstance", typeof(CostCategory));

					// CostCategoryUID is the key the tree uses through KeyFieldName and
					// FindNodeByKeyID. With BeginLoadData, a duplicate UID surfaces as a
					// constraint error at EndLoadData.
					mCostCategorizationTable.PrimaryKey = new[] { mCostCategorizationTable.Columns["CostCategoryUID"] };
				}
				else
				{
					mCostCategorizationTable.Rows.Clear();
				}

				mCostCategorizationTable.BeginLoadData();

				foreach (CostCategory cc in CostCategoryManager.CostCategories)
				{
				    Int32 Index = cc.Index;

					DataRow row = mCostCategorizationTable.NewRow();
					row["CostCategoryUID"] = cc.UID;
					// Top-level categories get -1, which matches the tree's RootValue below. For
					// example, a category whose parent has UID 5 is nested under node 5, while one
					// with no parent shows at root level.
					row["ParentUID"] = cc.Parent != null ? cc.Parent.UID : -1;
					row["Cost Category"] = cc.Caption;
					row["CostCategoryInstance"] = cc;
					mCostCategorizationTable.Rows.Add(row);
				}
				mCostCategorizationTable.EndLoadData();

				if (customizeTreeList)
				{
					this.mCategorizationControl.tlCosts.ParentFieldName = "ParentUID";
					this.mCategorizationControl.tlCosts.KeyFieldName = "CostCategoryUID";
					this.mCategorizationControl.tlCosts.RootValue = -1;

					this.mCategorizationControl.tlCosts.DataSource = mCostCategorizationTable;
                    this.mCategorizationControl.tlCosts.Columns.Clear();

					// Cost Category and Total Cost are read-only. Only Use, a checkbox with no
					// caption, is editable. Total Cost alone gets currency formatting through
					// mDpController.
					TreeListEx.SetColumnReadOnly(AddTreeListColumn(null, this.mCategorizationControl.tlCosts, "Cost Category", UIContent.CostItemDialogTreeColumnCostCategory, null, FieldFormat.None, DecimalPrecision.None), true);
					TreeListEx.SetColumnReadOnly(AddTreeListColumn(this.mDpController, this.mCategorizationControl.tlCosts, "Total Cost", UIContent.CostItemDialogTreeColumnTotalCost, this.mCategorizationControl.repositoryItemTextEdit, FieldFormat.Currency, DecimalPrecision.None), true);
					AddTreeListColumn(null, this.mCategorizationControl.tlCosts, "Use", String.Empty, this.mCategorizationControl.repositoryItemCheckEdit, FieldFormat.None, DecimalPrecision.None);

					// The layout key is the constant also used when OnVisibleChanged calls
					// SaveLayout on hide.
					this.mCategorizationControl.tlCosts.InitCustomCaptions(mTreeLayoutKeyCostCategorization, Array.Empty<string>());
				    this.mCategorizationControl.tlCosts.InitLayout(mTreeLayoutKeyCostCategorization);
				}
				else
				{
					// On later runs the columns already exist, so only the currency formatting is
					// refreshed to the displayed currency.
					RefreshCurrencyDependentTreeColumns(this.mCategorizationControl.tlCosts);
				}

                this.mCategorizationControl.tlCosts.EndUpdate();
			}
			else
			{
				if (IsHandleCreated)
				{
				    GuiThreadInvoker.BeginInvoke((MethodInvoker)CreateCostCategorizationTable);
                }
			}
		}

		/// <summary>
		/// Updates the cost categorization based 
		/// on the current state of the cost item
		/// </summary>
		private void UpdateCostCategorization()
		{
			if (!IsAlive)
				return;

			if (!GuiThreadInvoker.InvokeRequired)
			{
				// Does nothing when the controller holds no utilization-dependent item.
				UtilizationDependentCostItemBase costItem = CostItems.FirstOrDefault();
				if (costItem != null)
				{
                    this.mCategorizationControl.tlCosts.BeginUpdate();

					try
					{
						RefreshCurrencyDependentTreeColumns(this.mCategorizationControl.tlCosts);

						// Totals are indexed by category Index, so each row reads
						// totals[cc.Index].
						double[] totals = costItem.GetDisplayedTotalCosts(-1);
						CostCategory displayCC = null;

						foreach (DataRow row in this.mCostCategorizationTable.Rows)
						{
							CostCategory cc = (CostCategory)row["CostCategoryInstance"];
						    Int32 Index = cc.Index;

							row["Total Cost"] = totals[Index];

							// In custom mode, Use is true only on the leaf category whose Index
							// equals TargetCostCategoryIndex. Every other row gets false, so at
							// most one leaf is ticked. Otherwise Use is DBNull, which the
							// cell-edit and focus handlers turn into a read-only cell.
							if (costItem.UseCustomCostCategorization)
							{
								if (!cc.HasChildren && Index == costItem.TargetCostCategoryIndex)
								{
									row["Use"] = true;
									displayCC = cc;
								}
								else
								{
									row["Use"] = false;
								}
							}
							else
							{
								row["Use"] = Convert.DBNull;
							}
                        }

						this.mCategorizationControl.tlCosts.Columns["Total Cost"].BestFit();

						// The first root node is always opened so the top of the hierarchy shows.
						if (this.mCategorizationControl.tlCosts.Nodes.FirstNode != null)
						{
							this.mCategorizationControl.tlCosts.Nodes.FirstNode.Expanded = true;
						}

						// Walks from the target node up to the root and then opens nodes root
						// first. For leaf C under B under root A, the list [C, B, A] is reversed
						// to [A, B, C], so each node is opened after its parent.
						if (displayCC != null)
						{
						    List<TreeListNode> treeListNodeList = new List<TreeListNode>();

                            for (TreeListNode nd = this.mCategorizationControl.tlCosts.FindNodeByKeyID(displayCC.UID); nd != null; nd = nd.ParentNode)
							    treeListNodeList.Add(nd);
						    
                            treeListNodeList.Reverse();

						    foreach (TreeListNode nd in treeListNodeList)
						    {
						        nd.Expanded = true;
						    }
						}

                        // The explanatory tooltip appears on the Use and Total Cost headers only
                        // when custom categorization is off.
                        var toolTip = costItem.UseCustomCostCategorization ? null : UIContent.DependentCostItemDialogToolTipCostCategorization;
						this.mCategorizationControl.tlCosts.SetColumnToolTip("Use", toolTip);
						this.mCategorizationControl.tlCosts.SetColumnToolTip("Total Cost", toolTip);
					}
					finally
					{
						this.mCategorizationControl.tlCosts.EndUpdate();
					}
				}
			}
			else
			{
				if (IsHandleCreated)
				{
					// Off the GUI thread, totals are recalculated on the calling thread and the
					// table update is then posted to the GUI thread.
					UtilizationDependentCostItemBase costItem = CostItems.FirstOrDefault();
					if (costItem != null)
					{
						costItem.CalculateTotalCosts();
					}

				    GuiThreadInvoker.BeginInvoke((MethodInvoker)UpdateCostCategorization);
				}
			}
		}

        /// <summary>
        /// Re-registers each currency-formatted column with the dialog's displayed currency.
        /// Columns with no format info, or a non-currency one, are left unchanged.
        /// </summary>
        private void RefreshCurrencyDependentTreeColumns(TreeListEx treeList)
        {
			foreach (TreeListColumn c in treeList.Columns)
			{
                DecimalPrecisionController.FormatInfo info = mDpController.GetFormatInfo(c);
                if (info != null && info.IsCurrency)
                {
                    mDpController.AddTreeListColumn(c, info.DecimalPrecision, info.FieldFormat, mDialogController.DisplayedCurrency);
                }
			}
		}

        /// <summary>
        /// Appends a tree column by setting its VisibleIndex to the column count right after adding
        /// it. With no dpController the column gets no number formatting. Currency columns also get
        /// the displayed currency. Users cannot move, sort or customize these columns, which keeps
        /// the layout the code expects.
        /// </summary>
        private TreeListColumn AddTreeListColumn(DecimalPrecisionController dpController, TreeListEx treeListEx, String fieldName, String caption, RepositoryItem editor, FieldFormat fType, DecimalPrecision dp)
        {
			TreeListColumn col = treeListEx.Columns.AddField(fieldName);
			col.Caption = caption;
			col.ColumnEdit = editor;
			col.VisibleIndex = treeListEx.Columns.Count;

            if (dpController != null)
            {
                if (fType == FieldFormat.Currency)
                {
                    dpController.AddTreeListColumn(col, dp, fType, mDialogController.DisplayedCurrency);
                }
                else
                {
                    dpController.AddTreeListColumn(col, dp, fType);
                }
            }

			col.OptionsColumn.AllowMove = false;
			col.OptionsColumn.AllowMoveToCustomizationForm = false;
			col.OptionsColumn.AllowSort = false;
			col.OptionsColumn.ShowInCustomizationForm = false;

			col.BestFit();

			return col;
		}

		/// <summary>
		/// Swaps in the read-only editor for any cell whose value is DBNull, which in practice is
		/// Use when custom categorization is off.
		/// </summary>
		private void HandleCustomTreeNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
		{
			if (e.RepositoryItem != null)
			{
				if (Convert.IsDBNull(e.Node[e.Column.FieldName]))
				{
					e.RepositoryItem = this.mCategorizationControl.repositoryItemReadOnly;
				}
			}
		}

		/// <summary>
		/// Reacts only when a Use cell becomes true. A category with children is replaced by its
		/// Other category; if Other is null, no request is made. The request sets
		/// TargetCostCategoryIndex to the chosen index and is pushed onto the undo stack. Any
		/// failure is logged and shown to the user.
		/// </summary>
		private void HandleTreeCellValueChanged(object sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e)
		{
		    try
		    {
                if (e.Column.FieldName == "Use")
                {
                    if (true.Equals(e.Value))
                    {
                        CostCategory cc = (CostCategory)e.Node["CostCategoryInstance"];
                        if (cc.HasChildren)
                        {
                            cc = cc.Other;
                        }

                        if (cc != null)
                        {
                            int newIndex = cc.Index;
                            IRequest request = BusinessObjectFactory.RequestWorkOnProperty(mJobArray, CostItem, "TargetCostCategoryIndex", true, newIndex);
                            mDialogController.UndoController.Push(request);
                        }

                        // Redraws the tree so the highlight style follows the new target.
                        // Unticking is not handled here, because the focus handler makes a ticked
                        // cell read-only.
                        this.mCategorizationControl.tlCosts.Refresh();
                    }
                }
            }
		    catch (Exception ex)
		    {
                LogManager.Log(TalvoNix.UtilityServices.Configuration.Level.ErrorUI, ex);
                ErrorHandler.Instance.ShowError(UIContent.RepositoryItemUnexpectedError, ex.Message);
		    }
		}

		/// <summary>
		/// Makes Use read-only for the focused node when its cell is DBNull (not custom mode) or
		/// already true. The user can therefore only tick an unticked category, which makes Use act
		/// as a single choice.
		/// </summary>
		private void HandleTreeListFocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
		{
			if (e.Node != null)
			{
				TreeListColumn col = ((sender as TreeListEx).Columns)["Use"];
				if (col != null)
				{
					TreeListEx.SetColumnReadOnly(col, Convert.IsDBNull(e.Node[col.FieldName]) || true.Equals(e.Node[col.FieldName]));
				}
			}
		}
		/// <summary>
		/// When shown, bubble help points at the employments grid. When hidden, it saves the source
		/// grid layout under the key InitSourceItemsGrid loads from, and saves the categorization
		/// tree layout.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (Visible)
			{
				BubbleHelp.Show("DependentCostItemDialogOpen", UIContent.DependentCostItemDialogResourceUtilizationAddOnBubbleHelpInstructions, this.gridEmployments, true, true);
			}
			else
			{
				Utility.SaveGridLayout("DependentSourceItems_" + CostItem.PredefinedID.ToString(), "DependentSourceItems_" + CostItem.PredefinedID.ToString(), mSourceItemsGridControl, false);
				this.mCategorizationControl.tlCosts.SaveLayout();
			}
		}

		/// <summary>
		/// Builds the caption from the first business object's readable name plus " Record", with
		/// the job code and description added. It returns null when the controller holds no
		/// objects.
		/// </summary>
		private string HandleCustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
		{
			ArrayList boDependentList = mDialogController.GetBusinessObjects();
			if (boDependentList != null && boDependentList.Count > 0)
			{
				return CaptionController.AddJobInfoToCaption(((BusinessObject)boDependentList[0]).ReadableName + " Record", mJob.ReadableCode, mJob.Description);
			}

			return null;
		}

		/// <summary>
		/// Every source column except Include is read-only. Include is also read-only in filter
		/// mode, where the filter decides assignment, and for items the cost item does not allow to
		/// be assigned. Otherwise readOnly keeps the value it came in with.
		/// </summary>
		private void HandleSourceItemsColumnReadOnly(BusinessObject businessObject, ColumnInfo info, ref bool readOnly)
		{
			if (info.mColumnName != "Include")
			{
				readOnly = true;
			}
			else
			{
				if (CostItem.UseFilter)
				{
					readOnly = true;
				}
				else if (!CostItem.IsAssignmentAllowed(businessObject))
				{
					readOnly = true;
				}
			}
		}

        private void HandleSourceItemsFilterChanged(object sender, EventArgs args)
        {
            this.HandleSourceItemsFilterChangedInternal(sender as GridViewEx);
        }

        /// <summary>
        /// While a saved view loads, it only sets the replay flag. Otherwise it compares the string
        /// forms of the grid's total filter and the cost item's dependence filter. If they differ,
        /// or either is null, and the item is in filter mode, it warns and stores the grid filter
        /// through SetCostItemFilter. In include mode a grid filter only narrows the view and is
        /// not stored.
        /// </summary>
        private void HandleSourceItemsFilterChangedInternal(GridViewEx gridView)
		{
            if (gridView == null)
            {
                return;
            }

            if (gridView.IsViewLoading)
            {
                this.mIsFilterChangedDuringSavedViewLoading = true;
                return;
            }

            var filter = gridView.TotalFilter;
            FilterComposite dependenceFilter = GetDependenceFilter();
            if (filter == null || dependenceFilter == null || !filter.ToString().Equals(dependenceFilter.ToString()))
			{
				if (CostItem.UseFilter)
				{
					BubbleHelp.Show("WarnDependentFilter", UIContent.DependentCostItemDialogBubbleHelpFilter, mSourceItemsGridControl);
                    // This handler stays detached while the filter is stored and the rows repaint,
                    // so a resulting filter change does not re-enter it.
                    using (new ColumnFilterChangedDisabler(this))
                    {
                        SetCostItemFilter(dependenceFilter, filter);
                        gridView.InvalidateRows();
                    }
				}
			}
		}

        /// <summary>
        /// Any updated job whose PayItemLocked changed makes the controller refresh its controls.
        /// The job is not compared with mJob.
        /// </summary>
        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            if (arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(e => e.IsChanged("PayItemLocked")))
            {
                this.mDialogController.UpdateControls();
            }
        }

        private FilterComposite GetDependenceFilter()
        {
            return CostItem.GetDependenceFilter(mSourceItemsFactory);
        }

        /// <summary>
        /// A null view means apply to both grids, which is how Init calls it. A load on the
        /// employments grid re-hides its columns. A load on the source grid's primary view, but not
        /// a detail view, restores the Include column. It then either offers to restore the
        /// predefined dependency for the standard view or replays a filter change deferred during
        /// loading.
        /// </summary>
        private void HandleSavedViewLoaded(GridViewEx gridView)
        {
            if (gridView == null || gridView.GridControlEx == this.gridEmployments)
            {
                this.CustomizeEmploymentsGrid();
            }

            if (gridView == null || (gridView.GridControlEx == this.mSourceItemsGridControl && !gridView.IsDetailView))
            {
                // A saved layout may not contain the Include column, so it is re-added first when
                // missing.
                var checkColumn = this.mSourceItemsGridControl.PrimaryView.Columns.ColumnByFieldName("Include");
                if (checkColumn == null)
                {
                    checkColumn = this.mSourceItemsGridControl.AddColumn(this.mSourceItemsGridControl.PrimaryView, "Include", UIContent.ColumnCaptionInclude, -1, this.mSourceItemsGridControl.CheckEditor, false);
                    checkColumn.VisibleIndex = 0;
                }

                // this ensures that even loaded grid layouts will not show this column in filter UI
                checkColumn.OptionsFilter.AllowFilter = false;

                if (gridView != null)
                {
                    // Loading the standard view asks whether to restore the predefined dependency.
                    // Only when that is declined or not asked is a deferred filter change
                    // replayed.
                    if (gridView.GridControlEx.SavedViewManager.ViewName == PreDefinedSpecialView.Instance.DisplayStandardView &&
                        DialogResult.Yes == Utility.MessageBoxShow(UIContent.DependentCostItemDialogPromptRestoreDefault, UIContent.DependentCostItemDialogPromptRestoreDefaultTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        this.SetPredefinedDependency(false);
                    }
                    else if (this.mIsFilterChangedDuringSavedViewLoading)
                    {
                        this.mIsFilterChangedDuringSavedViewLoading = false;
                        this.HandleSourceItemsFilterChanged(gridView, EventArgs.Empty);
                    }
                }
            }
        }

		/// <summary>
		/// Hides cost-driver, hours, scale and workers' compensation columns on both employment
		/// views. The detail view also hides SubjectUtilization and AddOnQuantity. It runs after
		/// every layout load, so a saved layout cannot show them again.
		/// </summary>
		private void CustomizeEmploymentsGrid()
		{
            GridViewEx[] views = new[] { gridEmployments.PrimaryView, DetailEmploymentView };

            foreach (GridViewEx view in views)
			{
				if (view == null)
					continue;
				
				foreach (string columnName in new[] { "CostDriverUID", "WorkHours", "PayHours", "Scale1Composite", "Scale2Composite", "Scale3Composite", "WorkersCompOverrideUID", "WorkersCompRate" })
				{
					view.HideColumn(columnName);
				}

				if (view.IsDetailView)
				{
					foreach (string columnName in new[] { "SubjectUtilization", "AddOnQuantity" })
					{
						view.HideColumn(columnName);
					}
				}
			}
        }

		/// <summary>
		/// Builds two SetDependenceFilter requests on the cost item for the source factory: the
		/// forward one with the new filter and the undo one with the old filter. The undo is linked
		/// through UndoOfRequestUID; the forward request runs immediately and the undo is pushed
		/// onto the stack.
		/// </summary>
		private void SetCostItemFilter(FilterComposite oldValue, FilterComposite newValue)
		{
			IRequest request = BusinessObjectFactory.GetWorkRequest(mJobArray, CostItem,
				"SetDependenceFilter", false, true, false, false, "Set Dependent Cost Item Filter", null, 
				new object[] {mSourceItemsFactory, newValue, true});
			IRequest undoRequest = BusinessObjectFactory.GetWorkRequest(mJobArray, CostItem,
				"SetDependenceFilter", false, true, false, false, "Undo Dependent Cost Item Filter", null,
				new object[] { mSourceItemsFactory, oldValue, true });
			((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = request.UID;
			BusinessObjectFactory.RequestWorkCommon(request);
			mDialogController.UndoController.Push(undoRequest);
		}

		private void HandleHDSupportItemSelected(object sender, EventArgs e)
		{
            base.RestoreDefaultLayout();
		}


        /// <summary>
        /// ResetToPredefinedFilter returns a request for the cost item, which is pushed onto the
        /// dialog's undo stack.
        /// </summary>
        private void SetPredefinedDependency(bool clearUserFilter)
        {
			IRequest request = CostItem.ResetToPredefinedFilter();
            mDialogController.UndoController.Push(request);
        }

		/// <summary>
		/// A one-entry map from the source table name to the current dependence filter.
		/// HandleFilterRadioButtonChecked uses it as the undo state of a mode switch.
		/// </summary>
		private Dictionary<string, FilterComposite> GetDependenceFilters()
		{
			return new Dictionary<string, FilterComposite> { { mSourceItemsFactory.TableName, GetDependenceFilter() } };
		}

        private void HandleDefaultDependencies(object sender, EventArgs e)
        {
            this.SetPredefinedDependency(true);
        }

        /// <summary>
        /// Re-queried on every access, so it always reflects the controller's current business
        /// objects. Objects of other types are dropped.
        /// </summary>
        private IEnumerable<UtilizationDependentCostItemBase> CostItems
        {
            get { return mDialogController.GetBusinessObjects().OfType<UtilizationDependentCostItemBase>(); }
        }

        /// <summary>
        /// The first utilization-dependent object, or null when there is none. Most handlers
        /// dereference it without a null check.
        /// </summary>
        private UtilizationDependentCostItemBase CostItem
        {
            get { return CostItems.FirstOrDefault(); }
        }

        /// <summary>
        /// Ignored until the form has a handle. Only updates whose object is this cost item, by
        /// reference, count. They are folded into four flags by OR-ing, so each refresh runs at
        /// most once per event. For example, one update touching TotalCost and another changing
        /// UseFilter set the categorization and filter flags and leave the other two false.
        /// </summary>
        private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs e)
        {
			if (IsHandleCreated)
			{
                UtilizationDependentCostItemBase costItem = CostItem;
                var args = e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().
                    Where(args2 => ReferenceEquals(costItem, args2.UpdatedObject)).Aggregate(new
                    {
                        UpdateCostCategorization = false,
                        UpdateUseFilter = false,
                        RefreshDependentUtilizationAsterisk = false,
                        UpdateControls = false
                    }, (total, args1) => new
                    {
                        UpdateCostCategorization = total.UpdateCostCategorization ||
                                                   args1.Contains("TotalCost") ||
                                                   args1.Contains("CurrencyUID") ||
                                                   args1.Contains("UseCustomCostCategorization") ||
                                                   args1.Contains("TargetCostCategoryIndex"),
                        UpdateUseFilter = total.UpdateUseFilter || args1.IsChanged("UseFilter"),
                        RefreshDependentUtilizationAsterisk = total.RefreshDependentUtilizationAsterisk || args1.IsChanged("HasSubjectUtilizationFromDependents"),
                        UpdateControls = total.UpdateControls || args1.IsChanged("IsSuspended")
                    });

                if (args.UpdateCostCategorization)
                {
                    this.UpdateCostCategorization();
                }

                // Posting the handler with a null sender takes the initialization path. An undone
                // or external UseFilter change therefore syncs the grid filter and radios without
                // issuing a new request.
                if (args.UpdateUseFilter)
                {
                    GuiThreadInvoker.BeginInvoke(new EventHandler(this.HandleFilterRadioButtonChecked), null, null);
                }

                if (args.RefreshDependentUtilizationAsterisk)
                {
                    GuiThreadInvoker.BeginInvoke(new Action(this.RefreshDependentUtilizationAsterisk));
                }

                if (args.UpdateControls)
                {
                    this.mDialogController.UpdateControls();
                }
			}
		}

		/// <summary>
		/// Undoes Init's subscriptions in the same groups: currency, factory and job events, the
		/// controller event, the grid mouse handlers, the breakdown handler link, employment
		/// selection handlers and tree handlers. The layout is saved first, before anything is
		/// detached.
		/// </summary>
		private void HandleFormAboutToClose(object sender, EventArgs e)
		{
            this.SaveLayout();
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= HandleCurrentDisplayCurrencyChanged;
			CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
			EmploymentFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleEmploymentsChanged);
			DependentAssignmentFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleDependentAssignmentsChanged);
			((BusinessObjectFactory)JobFactory.GetFactory()).BusinessObjectsUpdated -= this.HandleJobsUpdated;
            this.mDialogController.FormAboutToClose -= this.HandleFormAboutToClose;

			foreach (GridControlEx grid in new[]
			{
				gridEmployments,
				mSourceItemsGridControl,
			})
			{
				grid.MouseMove -= CostItemGUIUtils.MouseOverHandler;
			}

			if (mResourceBreakdownController != null)
			{
				mResourceBreakdownController.CostChangedHandler = null;
			}

			foreach (GridViewEx view in new[] { DetailEmploymentView, gridEmployments.PrimaryView })
			{
				if (view == null)
					continue;

				view.SelectionChanged -= HandleEmploymentSelectionChanged;
				view.FocusedRowChanged -= HandleEmploymentFocusedRowChanged;
			}

			this.mCategorizationControl.tlCosts.CustomNodeCellEdit -= HandleCustomTreeNodeCellEdit;
			this.mCategorizationControl.tlCosts.CustomNodeCellEditForEditing -= HandleCustomTreeNodeCellEdit;
			this.mCategorizationControl.tlCosts.CellValueChanged -= HandleTreeCellValueChanged;
			this.mCategorizationControl.tlCosts.FocusedNodeChanged -= HandleTreeListFocusedNodeChanged;		
			this.mCategorizationControl.tlCosts.NodeCellStyle -= HandleCostCategorizationTreeListNodeCellStyle;
        }

        /// <summary>
        /// Turns an Include edit into requests. The pair SetIsAssigned(bo, new value) with undo
        /// SetIsAssigned(bo, old value) is followed by LoadSubjectItems(false) with an identical
        /// undo. Both forward requests run in order, and the undos are pushed in reverse order, as
        /// in HandleToggleIncludeAll. For example, ticking an unassigned row gives set1 (bo, true)
        /// and undo1 (bo, false).
        /// </summary>
        private void HandleSourceItemColumnChanging(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs args)
        {
			var view = sender as GridViewEx;
			if(view == null) return;
			
			if (args.Column.FieldName == "Include")
			{
				var bo = RegisterController.GetBusinessObjectFromRowHandle(view, args.RowHandle);
				if (bo == null)
					return;

				UtilizationDependentCostItemBase costItem = CostItem;
				// The current assignment is captured before any request runs, so the undo restores
				// the state as it was before this edit.
				bool oldValue = costItem.IsAssigned(bo, true);

				IRequest undo1 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "SetIsAssigned",
					false, false, false, false, "Undo Dependent Cost Item Dependency", null, new object[] { bo, oldValue, true });

				IRequest set1 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "SetIsAssigned",
					false, false, false, false, "Set Dependent Cost Item Dependency", null, new object[] { bo, (bool)args.Value, true });

				((IBusinessObjectRequestData)undo1.Data).UndoOfRequestUID = set1.UID;

				IRequest undo2 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "LoadSubjectItems",
					false, false, false, false, "Undo Dependent Cost Item Dependency", null, new object[] { false });
				IRequest set2 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "LoadSubjectItems",
					false, false, false, false, "Set Dependent Cost Item Dependency", null, new object[] { false });
				((IBusinessObjectRequestData)undo2.Data).UndoOfRequestUID = set2.UID;

				BusinessObjectFactory.RequestWorkCommon(set1);
				BusinessObjectFactory.RequestWorkCommon(set2);
				mDialogController.UndoController.Push(undo2);
				mDialogController.UndoController.Push(undo1);

                view.InvalidateRows();
			}
        }

		/// <summary>
		/// Adding a schedule relation opens a pick register of cost items on the relation grid
		/// instead of creating a blank record. The handler returns null, so no object is made
		/// directly.
		/// </summary>
		private BusinessObject HandleScheduleRelationNewBusinessObjectRequest(RegisterController sender, BusinessObjectFactory factory, ArrayList defaultParents)
		{
			sender.ShowPickRegister(mJob, CostItemFactory.GetFactory(), (GridViewEx)sender.GridControl.PrimaryView, false, false);

			return null;
		}

		/// <summary>
		/// Builds a 40-pixel bottom panel with a right-docked strip holding OK, Cancel, Prev and
		/// Next. OK and Cancel are the form's accept and cancel buttons. The constructor later
		/// overrides the size set here.
		/// </summary>
		private void InitializeComponent()
		{
		    this.panel2 = new System.Windows.Forms.Panel();
		    this.panel3 = new System.Windows.Forms.Panel();
		    this.btnCancel = new System.Windows.Forms.Button();
		    this.btnOK = new System.Windows.Forms.Button();
		    this.btnLast = new System.Windows.Forms.Button();
		    this.btnNext = new System.Windows.Forms.Button();
		    this.panel2.SuspendLayout();
		    this.panel3.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // panel2
		    // 
		    this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.panel3});
		    this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.panel2.Location = new System.Drawing.Point(0, 572);
		    this.panel2.Name = "panel2";
		    this.panel2.Size = new System.Drawing.Size(792, 40);
		    this.panel2.TabIndex = 16;
		    // 
		    // panel3
		    // 
		    this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.btnNext,
            this.btnLast,
            this.btnCancel,
            this.btnOK});
		    this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
		    this.panel3.Location = new System.Drawing.Point(432, 0);
		    this.panel3.Name = "panel3";
		    this.panel3.Size = new System.Drawing.Size(360, 40);
		    this.panel3.TabIndex = 0;
		    // 
		    // btnCancel
		    // 
		    this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		    this.btnCancel.Location = new System.Drawing.Point(95, 8);
		    this.btnCancel.Name = "btnCancel";
		    this.btnCancel.TabIndex = 1;
		    this.btnCancel.Text = UIContent.ButtonCancelText;
		    // 
		    // btnOK
		    // 
		    this.btnOK.Location = new System.Drawing.Point(8, 8);
		    this.btnOK.Name = "btnOK";
		    this.btnOK.TabIndex = 0;
		    this.btnOK.Text = UIContent.ButtonOkText;
		    // 
		    // btnLast
		    // 
		    this.btnLast.Location = new System.Drawing.Point(182, 8);
		    this.btnLast.Name = "btnLast";
		    this.btnLast.TabIndex = 2;
		    this.btnLast.Text = UIContent.ButtonPrev;
		    // 
		    // btnNext
		    // 
		    this.btnNext.Location = new System.Drawing.Point(272, 8);
		    this.btnNext.Name = "btnNext";
		    this.btnNext.TabIndex = 3;
		    this.btnNext.Text = UIContent.ButtonNext;
		    // 
		    // UtilizationDependentCostItemDialog
		    // 
		    this.AcceptButton = this.btnOK;
		    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		    this.CancelButton = this.btnCancel;
		    this.ClientSize = new System.Drawing.Size(792, 612);
		    this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.panel2});
		    this.Name = "UtilizationDependentCostItemDialog";
		    this.panel2.ResumeLayout(false);
		    this.panel3.ResumeLayout(false);
		    this.ResumeLayout(false);

        }

        /// <summary>
        /// Does nothing in filter mode, where the filter decides assignment. Otherwise it sets
        /// every eligible row to one value in a single SetIsAssigned request over a list, and pairs
        /// it with a LoadSubjectItems request. The undo sets the same list back to the opposite
        /// value. That is exact, because the list holds only rows whose state differed from the
        /// target.
        /// </summary>
        private void HandleToggleIncludeAll(object sender, EventArgs e)
        {
            UtilizationDependentCostItemBase costItem = this.CostItem;
            if (costItem.UseFilter)
            {
                return;
            }

            List<IRequest> lstSet = new List<IRequest>();
            List<IRequest> lstUndo = new List<IRequest>();

            ArrayList boList = null;
            // For example, with eligible rows A assigned, B unassigned and C unassigned, A decides
            // the direction. boolSetTo becomes false and the list is [A], so the undo sets A back
            // to true.
            bool boolSetTo = this.GetBusinessObjectsToToggleSelection(ref boList);

            IRequest undo1 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "SetIsAssigned",
                false, true, false, false, "Undo Dependent Cost Item Dependency", null, new object[] { boList, !boolSetTo, true });
            IRequest set1 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "SetIsAssigned",
                false, true, false, false, "Set Dependent Cost Item Dependency", null, new object[] { boList, boolSetTo, true });

            ((IBusinessObjectRequestData)undo1.Data).UndoOfRequestUID = set1.UID;

            lstSet.Add(set1);
            lstUndo.Add(undo1);

            IRequest undo2 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "LoadSubjectItems",
                false, false, false, false, "Undo Dependent Cost Item Dependency", null, new object[] { false });
            IRequest set2 = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "LoadSubjectItems",
                false, false, false, false, "Set Dependent Cost Item Dependency", null, new object[] { false });
            ((IBusinessObjectRequestData)undo2.Data).UndoOfRequestUID = set2.UID;

            lstSet.Add(set2);
            lstUndo.Add(undo2);

            lstUndo.Reverse();   // because we add from most undone to least undone

            // Both forward requests run before any undo is pushed, so the undo stack only holds
            // entries for work that has been requested.
            foreach (IRequest set in lstSet)
            {
                BusinessObjectFactory.RequestWorkCommon(set);
            }

            foreach (IRequest undo in lstUndo)
            {
                this.mDialogController.UndoController.Push(undo);
            }

            this.mSourceItemsGridControl.PrimaryView.InvalidateRows();
        }

        /// <summary>
        /// The first eligible row among the primary view's row handles sets the direction: if it is
        /// assigned, the toggle clears, otherwise it sets. Rows already at the target value are
        /// left out of the list. When there are no eligible rows, the target is true and the list
        /// is empty.
        /// </summary>
        private bool GetBusinessObjectsToToggleSelection(ref ArrayList boList)
        {
            if (boList == null)
            {
                boList = new ArrayList();
            }

            bool? boolSetTo = null;

            UtilizationDependentCostItemBase costItem = this.CostItem;

            for (int i = 0; i < this.mSourceItemsGridControl.PrimaryView.RowCount && !boolSetTo.HasValue; i++)
            {
                var bo = RegisterController.GetBusinessObjectFromRowHandle(this.mSourceItemsGridControl.PrimaryView, i);
                if (bo != null && costItem.IsAssignmentAllowed(bo))
                {
                    boolSetTo = !costItem.IsAssigned(bo, true);
                    break;
                }
            }

            if (!boolSetTo.HasValue)
            {
                boolSetTo = true;
            }

            for (int i = 0; i < this.mSourceItemsGridControl.PrimaryView.RowCount; i++)
            {
                var bo = RegisterController.GetBusinessObjectFromRowHandle(this.mSourceItemsGridControl.PrimaryView, i);
                if (bo != null && costItem.IsAssignmentAllowed(bo))
                {
                    if (boolSetTo != costItem.IsAssigned(bo, true))
                    {
                        boList.Add(bo);
                    }
                }
            }

            return boolSetTo.Value;
        }

        /// <summary>
        /// On a user click it runs FilterModeChangedWork as a request and pushes an undo that calls
        /// SetDependenceFilters with the current filters and UseFilter. Both values are read before
        /// the work runs, so they hold the pre-switch state. Inside that branch isInitializing is
        /// false, so the work reloads subject items with keepExisting false. Both paths then sync
        /// the grid filter and radios from UseFilter.
        /// </summary>
        private void HandleFilterRadioButtonChecked(object sender, EventArgs e)
        {
            if (!this.IsAlive)
            {
                return;
            }

            bool isInitializing = sender == null;
            if (!isInitializing)
            {
                UtilizationDependentCostItemBase costItem = this.CostItem;
                bool useFilter = this.rbUseColumnFilter.Checked;
                // The request targets the dialog type and names the static FilterModeChangedWork
                // method, passing the cost item as its first argument.
                IRequest work = BusinessObjectFactory.GetWorkRequest(mJobArray, this.GetType(), "FilterModeChangedWork",
                    false, true, false, false, "Set Dependent Cost Item Dependency", null, new object[] { costItem, useFilter, isInitializing });
                IRequest undo = BusinessObjectFactory.GetWorkRequest(mJobArray, costItem, "SetDependenceFilters",
                    false, true, false, false, "Undo Default Dependencies", null, new object[] { this.GetDependenceFilters(), costItem.UseFilter, isInitializing });

                ((IBusinessObjectRequestData)undo.Data).UndoOfRequestUID = work.UID;
                BusinessObjectFactory.RequestWorkCommon(work);
                this.mDialogController.UndoController.Push(undo);
            }

            this.UpdateFilter();
            this.UpdateRadioButtons();
        }

        /// <summary>
        /// Filter mode puts the cost item's dependence filter on the grid. Include mode clears it
        /// to null, so every source item shows. The filter handler is detached meanwhile, so this
        /// change is not stored back on the cost item.
        /// </summary>
        private void UpdateFilter()
        {
            FilterComposite fc = this.CostItem.UseFilter ? this.GetDependenceFilter() : null;

            this.mSourceItemsGridControl.BeginUpdate();
            using (new ColumnFilterChangedDisabler(this))
            {
                this.mSourceItemsGridControl.ClearUserFilter(this.mSourceItemsGridControl.PrimaryView);
                this.mSourceItemsGridControl.PrimaryView.TotalFilter = fc;
            }
            this.mSourceItemsGridControl.EndUpdate();
        }

        /// <summary>
        /// Radio handlers are detached while the buttons are set, so mirroring UseFilter does not
        /// issue another mode request. The toggle-all button works only in include mode.
        /// </summary>
        private void UpdateRadioButtons()
        {
            bool useFilter = this.CostItem.UseFilter;
            using (new FilterRadioButtonCheckedDisabler(this))
            {
                this.btnToggleIncludeAll.Enabled = !useFilter;
                this.rbUseInclude.Checked = !useFilter;
                this.rbUseColumnFilter.Checked = useFilter;
            }
        }

        /// <summary>
        /// Runs inside a batch over dependent assignments and employments. When
        /// SetColumnValueDirect reports a change to UseFilter, the job's dependence filter column
        /// names are updated. Subject items are always reloaded.
        /// </summary>
        private static void FilterModeChangedWork(UtilizationDependentCostItemBase costItem, bool useFilter, bool keepExisting)
        {
            using (new BatchHelper(costItem.JobAttachedTo, DependentAssignmentFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                if (costItem.SetColumnValueDirect("UseFilter", useFilter))
                {
                    CostItemFactory.GetFactory().UpdateDependenceFilterColumnNames(costItem.JobAttachedTo);
                }

                costItem.LoadSubjectItems(keepExisting);
            }
        }

        /// <summary>
        /// Replaces the grid's default insert with the InsertResource action and marks the key
        /// handled.
        /// </summary>
        private void HandleInsertRequested(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            this.mEmploymentRegisterController.DoAction("InsertResource");
            e.Handled = true;
        }

        /// <summary>
        /// Detaches the source grid's filter-changed handler for the lifetime of a using scope.
        /// Both overrides do nothing once the dialog is gone or no longer alive.
        /// </summary>
        private sealed class ColumnFilterChangedDisabler : EventDisabler
        {
            public ColumnFilterChangedDisabler(UtilizationDependentCostItemDialog dialog)
                : base(dialog)
            {
            }

            protected override void Enable()
            {
                if (this.Dialog != null && this.Dialog.IsAlive)
                {
                    this.Dialog.EnableColumnFilterChangedEvent();
                }
            }

            protected override void Disable()
            {
                if (this.Dialog != null && this.Dialog.IsAlive)
                {
                    this.Dialog.DisableColumnFilterChangedEvent();
                }
            }
        }

        /// <summary>
        /// Detaches the filter radio buttons' CheckedChanged handler for the lifetime of a using
        /// scope, with the same liveness checks.
        /// </summary>
        private sealed class FilterRadioButtonCheckedDisabler : EventDisabler
        {
            public FilterRadioButtonCheckedDisabler(UtilizationDependentCostItemDialog dialog)
                : base(dialog)
            {
            }

            protected override void Enable()
            {
                if (this.Dialog != null && this.Dialog.IsAlive)
                {
                    this.Dialog.EnableFilterRadioButtonCheckedEvent();
                }
            }

            protected override void Disable()
            {
                if (this.Dialog != null && this.Dialog.IsAlive)
                {
                    this.Dialog.DisableFilterRadioButtonCheckedEvent();
                }
            }
        }

        /// <summary>
        /// Disposes the dock manager and drops the radio array before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.mDockManager.Dispose();
                this.mDockManager = null;

                this.mFilterRadioButtons = null;
            }

            base.Dispose(disposing);
        }

		/// <summary>
		/// Removes the read-only handler that InitSourceItemsGrid added to the source register
		/// controller, then continues with the base cleanup.
		/// </summary>
		public override void HDDispose()
		{
			this.mSourceItemsRegisterController.RemoveBusinessObjectReadOnlyHandler(this.HandleSourceItemsColumnReadOnly);
		    base.HDDispose();
		}

        /// <summary>
        /// The constructor calls Disable and Dispose calls Enable, so a using block restores the
        /// handler even when its body throws. Dispose also clears Dialog. A second Dispose then
        /// finds Dialog null, and both subclasses skip Enable.
        /// </summary>
        private abstract class EventDisabler : IDisposable
        {
            protected EventDisabler(UtilizationDependentCostItemDialog dialog)
            {
                this.Dialog = dialog;

                this.Disable();
            }

            public void Dispose()
            {
                this.Enable();
                this.Dialog = null;
            }

            public UtilizationDependentCostItemDialog Dialog
            {
                get;
                private set;
            }

            protected abstract void Enable();
            protected abstract void Disable();
        }

		#region ICostChangedHandler Members

		public void HandleCostChanged(object sender, CostChangedEventArgs e)
		{
		}

		#endregion

		/// <summary>
		/// The resource-only variant, used by the cost breakdown.
		/// </summary>
		private IEnumerable<Employment> GetSelectedResourceEmployments(bool includeFocused)
		{
			return GetSelectedEmployments(includeFocused, true);
		}

		private IEnumerable<Employment> GetSelectedEmployments(bool includeFocused)
		{
			return GetSelectedEmployments(includeFocused, false);
		}

		/// <summary>
		/// Takes the selected employments, dropping dependent ones and, when onlyResources is set,
		/// non-resource ones. If that leaves nothing and includeFocused is set, it falls back to
		/// the focused row of the detail and primary views, filtered the same way. The result is a
		/// lazy query, so it is evaluated again on each enumeration.
		/// </summary>
		private IEnumerable<Employment> GetSelectedEmployments(bool includeFocused, bool onlyResources)
		{			
			IEnumerable<Employment> e1 = null;

			ArrayList boList = mEmploymentRegisterController.GetSelectedBusinessObjects(true, false);
			if (boList != null)
			{
				e1 = boList.OfType<Employment>().Where(e => !e.IsDependentEmployment && (!onlyResources || e is ResourceEmployment));
			}

			if ((e1 == null || !e1.Any()) && includeFocused)
			{
                e1 = new[] { DetailEmploymentView, gridEmployments.PrimaryView }.Select(gv => {
                    var e = (Employment)RegisterController.GetBusinessObjectFromRowHandle(gv, gv.FocusedRowHandle);
                    if (e != null)
                    {
                        if (e.IsDependentEmployment || (onlyResources && !(e is ResourceEmployment)))
                            e = null;
                    }

                    return e;
                }).Where(e => e != null);
			}

			return e1;
		}

		/// <summary>
		/// Focus moves are treated as selection changes, because the fallback above uses focused
		/// rows.
		/// </summary>
		private void HandleEmploymentFocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
		{
			HandleEmploymentSelectionChanged(sender, null);
		}
		
		/// <summary>
		/// Every non-dependent employment of the cost item loses its CostsUpdated handler and only
		/// selected ones get it back. Each employment therefore holds at most one subscription, and
		/// only selected ones report cost changes. The breakdown then shows the selected resource
		/// employments.
		/// </summary>
		private void HandleEmploymentSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if (CostItem == null)
				return;

			var selected = GetSelectedResourceEmployments(true);

			foreach (var employment in CostItem.Employments.OfType<Employment>().Where(e => !e.IsDependentEmployment))
			{
				employment.CostsUpdated -= HandleCostsUpdated;
				if (selected.Contains(employment))
					employment.CostsUpdated += HandleCostsUpdated;
			}

			mResourceBreakdownController.SetCostItems(selected.ToList());
		}

		/// <summary>
		/// Marshals itself to the GUI thread. It refreshes the breakdown only if the employment
		/// that changed is still among the selected ones.
		/// </summary>
		private void HandleCostsUpdated(object sender, EventArgs e)
		{
			if (!IsAlive || !(sender is Employment))
				return;

			if (GuiThreadInvoker.InvokeRequired)
			{
                GuiThreadInvoker.BeginInvoke(new EventHandler(HandleCostsUpdated), sender, e);
				return;
			}
			
			var selected = GetSelectedResourceEmployments(true);
			if (selected.Contains(sender as Employment))
			{
				mResourceBreakdownController.SetCostItems(selected.ToList());
			}
		}

		/// <summary>
		/// Redisplays the breakdown with its current items and repaints the employments grid.
		/// </summary>
		private void RefreshResourceCosts()
		{
			mResourceBreakdownController.DisplayCosts();
			InvalidateEmploymentGrid();
		}

		/// <summary>
		/// Off the GUI thread it reposts itself, but only if the grid has a handle. Otherwise the
		/// repaint is dropped.
		/// </summary>
		private void InvalidateEmploymentGrid()
		{
			if (!IsAlive || gridEmployments.IsDisposed)
				return;

			if (!GuiThreadInvoker.InvokeRequired)
			{
				gridEmployments.Invalidate();
			}
			else
			{
				if (gridEmployments.IsHandleCreated)
					GuiThreadInvoker.BeginInvoke((MethodInvoker)InvalidateEmploymentGrid);
			}
		}

		/// <summary>
		/// Only currency changes for this dialog's job code refresh the breakdown. mJob?.Code is
		/// null when no job is set.
		/// </summary>
		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			if (e.JobCode != mJob?.Code)
				return;

		    if (this.mResourceBreakdownController != null)
		    {
		        this.mResourceBreakdownController.DisplayCosts();
		    }
		}

		/// <summary>
		/// Marshals itself to the GUI thread with the same arguments. Only non-dependent
		/// employments of this cost item count: created and not deleted, deleted, or updated and
		/// not deleted. Any such change refreshes the resource costs.
		/// </summary>
		private void HandleEmploymentsChanged(BusinessObjectsChangedEventArgs args)
		{
            if (!IsAlive)
                return;

		    if (GuiThreadInvoker.InvokeRequired)
		    {
                GuiThreadInvoker.BeginInvoke((Action<BusinessObjectsChangedEventArgs>)HandleEmploymentsChanged, args);
                return;
		    }
			
            if (gridEmployments.IsDisposed)
                return;

            var costItem = CostItem;
            var employments = args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Select(e1 => e1.CreatedObject as Employment).Where(e => e != null && !e.IsDeleted && !e.IsDependentEmployment && ReferenceEquals(e.CostItem, costItem));
            var deleted = args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Select(e1 => e1.DeletedObject as Employment).Any(e => e != null && !e.IsDependentEmployment && ReferenceEquals(e.CostItem, costItem));
            var updated = args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Select(e1 => e1.UpdatedObject as Employment).Any(e => e != null && !e.IsDeleted && !e.IsDependentEmployment && ReferenceEquals(e.CostItem, costItem));

            if (employments.Any() || deleted || updated)
            {
                this.RefreshResourceCosts();
            }

            // New assembly employments are expanded in a posted call that runs after this handler.
            // Items deleted by then are skipped, as is the whole call when the dialog is no longer
            // alive.
            if (!AppConfiguration.Instance.EmployedAssembliesCollapsed)
            {
                var assemblyEmployments = employments.OfType<AssemblyEmployment>();
                if (assemblyEmployments.Any())
                {
                    GuiThreadInvoker.BeginInvoke((Action<IEnumerable<AssemblyEmployment>>)(employments1 =>
                    {
                        if (!IsAlive)
                            return;

                        foreach (var e in employments1)
                        {
                            if (e.IsDeleted)
                                continue;

                            int rh = this.gridEmployments.GetRowHandleByKey(this.gridEmployments.PrimaryView, e);
                            this.gridEmployments.ExpandRecursively(this.gridEmployments.PrimaryView, rh);
                        }
                    }), assemblyEmployments);
                }
            }
		}

		/// <summary>
		/// When a dependent assignment for this cost item and its source table changes, the source
		/// grid's items are reset in a posted call that first checks that the dialog is still
		/// alive.
		/// </summary>
		private void HandleDependentAssignmentsChanged(BusinessObjectsChangedEventArgs args)
		{
			if (!IsAlive)
				return;

			UtilizationDependentCostItemBase costItem = CostItem;

			if (IsResetSourceItemsNeeded(args, costItem, mSourceItemsFactory.TableName))
			{
                  GuiThreadInvoker.BeginInvoke((Action<RegisterController>)((controller) =>
                  {
				      if (this.IsAlive)
				      {
                          controller.View.ResetItems();
				      }
				  }), this.mSourceItemsRegisterController);
			}
		}

		/// <summary>
		/// True if any dependent assignment for this cost item and table was deleted or created, or
		/// was updated with IsStatic changed. Updates to other columns do not trigger a reset.
		/// </summary>
		private bool IsResetSourceItemsNeeded(BusinessObjectsChangedEventArgs args, UtilizationDependentCostItemBase costItem, string tableName)
		{
			return args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Any(e =>
			{
				var da = e.DeletedObject as DependentAssignment;
				return da != null && da.DependentCostItemUID == costItem.UID && da.SubjectTableName == tableName;
			})
            || args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Any(e =>
            {
                var da = e.CreatedObject as DependentAssignment;
                return da != null && da.DependentCostItemUID == costItem.UID && da.SubjectTableName == tableName;
            })
			|| args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(e =>
			{
				var da = e.UpdatedObject as DependentAssignment;
				return da != null && da.DependentCostItemUID == costItem.UID && da.SubjectTableName == tableName && e.IsChanged("IsStatic");
			});
		}

		/// <summary>
		/// Reference-counted detach. For example, two nested disablers move the count 0 to 1, which
		/// detaches, then 1 to 2, which does nothing. On release 2 to 1 does nothing and 1 to 0
		/// reattaches.
		/// </summary>
		private void DisableColumnFilterChangedEvent()
		{
		    if (this.mColumnFilterChangedRefCount++ == 0)
		    {
                this.mSourceItemsGridControl.PrimaryView.ColumnFilterChanged -= this.HandleSourceItemsFilterChanged;
            }
		}

		/// <summary>
		/// At zero it does nothing, so an unmatched Enable cannot attach the handler twice.
		/// </summary>
		private void EnableColumnFilterChangedEvent()
		{
			if (this.mColumnFilterChangedRefCount > 0)
			{
                if (--this.mColumnFilterChangedRefCount == 0)
                {
                    this.mSourceItemsGridControl.PrimaryView.ColumnFilterChanged += this.HandleSourceItemsFilterChanged;
                }
			}
		}

		/// <summary>
		/// Same counting as the column filter pair, applied to every radio button in
		/// mFilterRadioButtons.
		/// </summary>
		private void DisableFilterRadioButtonCheckedEvent()
		{
		    if (this.mFilterRadioButtonCheckedRefCount++ == 0)
		    {
                foreach (var rb in this.mFilterRadioButtons)
                {
                    rb.CheckedChanged -= this.HandleFilterRadioButtonChecked;
                }
		    }
		}

		/// <summary>
		/// Reattaches only when the count returns to zero, and ignores calls when the count is
		/// already zero.
		/// </summary>
		private void EnableFilterRadioButtonCheckedEvent()
		{
            if (this.mFilterRadioButtonCheckedRefCount > 0)
            {
                if (--this.mFilterRadioButtonCheckedRefCount == 0)
                {
                    foreach (var rb in this.mFilterRadioButtons)
                    {
                        rb.CheckedChanged += this.HandleFilterRadioButtonChecked;
                    }
                }
            }
		}
	}
}
