/*
 * Edits cost item assemblies in a record dialog. Init binds the header controls to the record
 * controller, then builds one register controller per child grid: inputs, calculations, tables,
 * cost items, and sub-assemblies joined to their employment inputs. Whenever the controller's
 * business objects are set, HandleBusinessObjectsSet either filters every child grid to the single
 * selected assembly or, with any other count, clears the filters and switches the grids to their
 * multi-select display. InitCostItemsGrid sets up the cost item grid's columns, WBS captions,
 * drawing and indenting, and HDDispose detaches the handlers. Init must run before the handlers,
 * because they read mController and the register controllers that Init creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
	public class CostItemAssemblyRecordDialog : CostItemAssemblyRecordForm, IRecordDialog, INavigableRecord
	{
		#region Fields (10) 

		private Job mJob;
		private RecordDialogController mController;
		/// <summary>
		/// These register controllers each drive one child grid and stay null until Init runs;
		/// mCostItemRegisterController is created in InitCostItemsGrid rather than directly in
		/// Init.
		/// </summary>
		private RegisterController mInputsRegisterController;
		private RegisterController mCalculationsRegisterController;
		private RegisterController mCostItemRegisterController;
		private RegisterController mTablesRegisterController;
		private RegisterController mSubAssembliesRegisterController;
		/// <summary>
		/// Created in InitCostItemsGrid; its root parent UID, filter column and filter value are
		/// reset on every single-record selection in HandleBusinessObjectsSet.
		/// </summary>
		private CollapsibleGridController mCollapsibleGridController;
		private CostItemAssemblyCalculationLinkActionConsumer mCalculationLinkConsumer;
		/// <summary>
		/// Built from the record controller and the inputs, calculations and sub-assembly
		/// registers; it is disposed in Dispose, not in HDDispose.
		/// </summary>
		private CostItemAssemblyDialogUtility mDialogUtility;

		#endregion Fields 

		#region Properties (3) 

		/// <summary>
		/// Read through GetFactory on every access rather than held in a field.
		/// </summary>
		private CostItemFactory mCostItemFactory
		{
			get { return CostItemFactory.GetFactory(); }
		}

		private EmploymentFactory mEmploymentFactory
		{
			get { return EmploymentFactory.GetFactory(); }
		}

		public RecordDialogController Controller
		{
			get { return mController; }
		}

		#endregion Properties 

		#region Constructors (1) 

		public CostItemAssemblyRecordDialog()
		{
		}

		#endregion Constructors 

		#region Methods (24) 


		#region Public Methods (4) 

		/// <summary>
		/// The null check makes the wiring run once. A repeated call with another controller keeps
		/// the first controller, because the guard skips the assignment, and only reapplies the
		/// current selection.
		/// </summary>
		public void Init(RecordDialogController controller)
		{
			if (mController == null)
			{
				mJob = controller.Job;
				mController = controller;
				mController.BusinessObjectsSet += this.HandleBusinessObjectsSet;

				// InitCostItemsGrid must run before HandleBusinessObjectsSet, which dereferences
				// mCostItemRegisterController and mCollapsibleGridController.
				this.BindControls(mController);
				this.InitCostItemsGrid();

				// Inputs, calculations and tables each filter on CostItemAssemblyUID and are added
				// as children of the undo controller. The cost item register is not added, which
				// matches the bubble help shown in OnLoad.
				mInputsRegisterController = new RegisterController(mJob, this, CostItemAssemblyInputFactory.GetFactory(), this.gridInputs, null, false, "CostItemAssemblyUID", Guid.Empty);
				mController.UndoController.AddChildController(mInputsRegisterController);

				// ViewLoaded event won't fire for the primary view if this is a single record dialog
				HandleInputsViewLoaded(this.gridInputs.PrimaryView);

				// Views loaded after this point reach the same handler through the event.
				gridInputs.ViewLoaded += HandleInputsViewLoaded;

				mCalculationsRegisterController = new RegisterController(mJob, this, CostItemAssemblyCalculationFactory.GetFactory(), this.gridCalculations, null, false, "CostItemAssemblyUID", Guid.Empty);
				mController.UndoController.AddChildController(mCalculationsRegisterController);

				mTablesRegisterController = new RegisterController(mJob, this, CostItemAssemblyTableFactory.GetFactory(), this.gridTables, null, false, "CostItemAssemblyUID", Guid.Empty);
				mController.UndoController.AddChildController(mTablesRegisterController);

				// Parent and child use the same key column name, so the relation pairs each
				// sub-assembly row with the employment inputs that carry the same
				// CostItemAssemblyEmploymentUID.
				var parentKeyName = "CostItemAssemblyEmploymentUID";
				var childKeyName = "CostItemAssemblyEmploymentUID";

				var subAssembliesFactory = CostItemSubAssemblyFactory.GetFactory();
				var employmentInputsFactory = CostItemAssemblyEmploymentInputFactory.GetFactory();

				var relation = new BusinessObjectRelation(
					BusinessObjectFactory.BuildDataRelationName(subAssembliesFactory, employmentInputsFactory, childKeyName),
					subAssembliesFactory.TableName,
					parentKeyName,
					employmentInputsFactory.TableName,
					childKeyName);

				// This register holds two factories linked by the relation above. It filters on
				// ParentCostItemAssemblyUID instead of CostItemAssemblyUID, and
				// HandleBusinessObjectsSet uses the same column for it.
				mSubAssembliesRegisterController = new RegisterController(
					mJob, this, new BusinessObjectFactory[] { CostItemSubAssemblyFactory.GetFactory(), CostItemAssemblyEmploymentInputFactory.GetFactory() }, new IRelation[] { relation }, this.gridSubAssemblies,
					null, false, "ParentCostItemAssemblyUID", Guid.Empty);

				mController.UndoController.AddChildController(mSubAssembliesRegisterController);

				// Rows are ordered ascending by WbsCode through a hidden sort column, the same as
				// the cost item grid.
				this.gridSubAssemblies.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", DevExpress.Data.ColumnSortOrder.Ascending, false);

				mDialogUtility = new CostItemAssemblyDialogUtility(mController, mInputsRegisterController, mCalculationsRegisterController, mSubAssembliesRegisterController,
					"DefaultValue", "DefaultTableRowUID");

				((ActionManager)ActionManager).IsActionVisible += HandleIsActionVisible;
			}

			// Runs on every call, including repeats, so the child grids match the records the
			// controller holds right now instead of waiting for the next BusinessObjectsSet event.
			HandleBusinessObjectsSet(null, null);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Anchored to the cost items grid, whose register is the one child register left out
			// of the undo controller.
			BubbleHelp.Show("NDBHCostItemAssemblyRecordCannotUndoCostItems", UIContent.CostItemAssemblyRecordBubbleHelpCannotUndoCostItems,
				this.gridAssemblyCostItems, false, true);
		}

		/// <summary>
		/// Returns the CostItemAssemblies that this dialog has open for editing.
		/// </summary>
		public IEnumerable<CostItemAssembly> GetRecordDialogCostItemAssemblies()
		{
			// Copied to a local so that the null check and the call use the same reference. The
			// method returns null when Init has not run or the controller has no objects.
			var controller = mController;
			if (controller == null)
				return null;

			var businessObjects = controller.GetBusinessObjects();
			if (businessObjects == null)
				return null;

			return businessObjects.OfType<CostItemAssembly>();
		}

		#endregion Public Methods 

		#region Internal Methods (2) 

		/// <summary>
		/// The Calculations panel is brought forward first, so the row is on screen before the grid
		/// takes focus.
		/// </summary>
		internal void SelectCalculation(CostItemAssemblyCalculation calculation)
		{
			this.ShowAndSelectCalculationsGrid();

			this.gridCalculations.SelectRowByKey(this.gridCalculations.PrimaryView, calculation);

			this.gridCalculations.Select();
		}

		/// <summary>
		/// Unlike SelectCalculation, no dock panel is activated before the row is selected.
		/// </summary>
		internal void SelectCostItem(CostItem costItem)
		{
			this.gridAssemblyCostItems.SelectRowByKey(this.gridAssemblyCostItems.PrimaryView, costItem);

			this.gridAssemblyCostItems.Select();
		}

		#endregion Internal Methods 

		#region Private Methods (12) 

		/// <summary>
		/// If the Calculations grid is on a tab in the dockmanager, make it visible and select it.
		/// </summary>
		private void ShowAndSelectCalculationsGrid()
		{
			// Returns without change when the dock manager has no panel named Calculations.
			var calculationsPanel = this.mDockManager.Panels["Calculations"];

			if (calculationsPanel == null)
				return;

			calculationsPanel.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Visible;
			this.mDockManager.ActivePanel = calculationsPanel;
		}

		// block dialog actions on the multi-record dialog
		private void HandleIsActionVisible(BusinessObjectActionEventArgs e, ref bool currentValue)
		{
			// Actions with no grid and parent actions keep their current visibility. Only child
			// actions on a grid are hidden, and only while the controller is in multi-edit.
			if (e.Grid == null || e.Action.IsParent)
				return;

			if (mController.IsMultiEdit)
				currentValue = false;
		}

		/// <summary>
		/// Only the dialog utility is disposed here; event handlers are detached in HDDispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mDialogUtility?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Assumes Init has run, because mController is dereferenced without a null check. The WBS
		/// factory unsubscription stops job-wide WBS changes from reaching this form after it is
		/// torn down.
		/// </summary>
		public override void HDDispose()
		{
			mController.BusinessObjectsSet -= this.HandleBusinessObjectsSet;
			((ActionManager)ActionManager).IsActionVisible -= HandleIsActionVisible;

			WbsFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleWbsesChanged);

			gridInputs.ViewLoaded -= HandleInputsViewLoaded;
			this.gridAssemblyCostItems.PrimaryView.CustomDrawCell -= this.HandleCustomDrawCell;

			// Detail views received the same draw handler as the primary view in
			// InitCostItemsGrid, so each one is detached separately.
			foreach (var gridView in this.gridAssemblyCostItems.DetailViews)
			{
				gridView.CustomDrawCell -= this.HandleCustomDrawCell;
			}

			base.HDDispose();
		}

		private void HandleViewDefaultDataBlocks(object sender, EventArgs e)
		{
			this.RestoreDefaultLayout();
		}

		/// <summary>
		/// The cast assumes that the cost item factory's action consumer is a
		/// CostItemFactoryActionConsumer; any other type throws InvalidCastException.
		/// </summary>
		private CostItemFactoryActionConsumer GetCostItemFactoryActionConsumer()
		{
			return (CostItemFactoryActionConsumer)this.mCostItemFactory.ActionConsumer;
		}

		/// <summary>
		/// This and the handlers below pass sender and arguments unchanged to the factory's action
		/// consumer.
		/// </summary>
		private void HandleUpdateAssemblies(object sender, BusinessObjectActionEventArgs e)
		{
			this.GetCostItemFactoryActionConsumer().HandleUpdateAssemblies(sender, e);
		}

		private void HandleUpdateUniqueAssemblies(object sender, BusinessObjectActionEventArgs e)
		{
			this.GetCostItemFactoryActionConsumer().HandleUpdateUniqueAssemblies(sender, e);
		}

		private void SwapResource(object sender, BusinessObjectActionEventArgs e)
		{
			this.GetCostItemFactoryActionConsumer().SwapResource(sender, e);
		}

		private void SwapAssembly(object sender, BusinessObjectActionEventArgs e)
		{
			this.GetCostItemFactoryActionConsumer().SwapAssembly(sender, e);
		}

		private void RemoveResource(object sender, BusinessObjectActionEventArgs e)
		{
			this.GetCostItemFactoryActionConsumer().RemoveResource(sender, e);
		}

		private void RemoveAssembly(object sender, BusinessObjectActionEventArgs e)
		{
			this.GetCostItemFactoryActionConsumer().RemoveAssembly(sender, e);
		}

		/// <summary>
		/// Called when the current record changes in the dialog controller.
		/// </summary>
		private void HandleBusinessObjectsSet(object sender, EventArgs e)
		{
			var businessObjects = mController.GetBusinessObjects();

			// Exactly one record takes the single-record path. Any other count, including zero,
			// falls through to the multi-record path below.
			if (businessObjects.Count == 1)
			{
				var recordDialogCostItemAssembly = businessObjects.OfType<CostItemAssembly>().FirstOrDefault();

				// The collapsible grid is rooted at the parent of the assembly's root cost item.
				// If there is no assembly, no root, or no parent, both the root and the filter
				// value fall back to Guid.Empty.
				this.mCollapsibleGridController.RootParentUID = recordDialogCostItemAssembly?.GetRootCostItem()?.ParentUID ?? Guid.Empty;
				this.mCollapsibleGridController.FilterColumnName = "CostItemAssemblyUID";
				this.mCollapsibleGridController.FilterValue = recordDialogCostItemAssembly?.UID ?? Guid.Empty;

				this.EnableChildRegisterSingleRecordSelected(this.mInputsRegisterController, "CostItemAssemblyUID");
				this.EnableChildRegisterSingleRecordSelected(this.mCalculationsRegisterController, "CostItemAssemblyUID");
				this.EnableChildRegisterSingleRecordSelected(this.mCostItemRegisterController, "CostItemAssemblyUID");
				this.EnableChildRegisterSingleRecordSelected(this.mTablesRegisterController, "CostItemAssemblyUID");
				this.EnableChildRegisterSingleRecordSelected(this.mSubAssembliesRegisterController, "ParentCostItemAssemblyUID");
				return;
			}

			// With several records, each child register loses its filter and records and shows the
			// multi-select state instead of rows.
			this.DisableChildRegisterMultiRecordsSelected(this.mInputsRegisterController, "CostItemAssemblyUID");
			this.DisableChildRegisterMultiRecordsSelected(this.mCalculationsRegisterController, "CostItemAssemblyUID");
			this.DisableChildRegisterMultiRecordsSelected(this.mCostItemRegisterController, "CostItemAssemblyUID");
			this.DisableChildRegisterMultiRecordsSelected(this.mTablesRegisterController, "CostItemAssemblyUID");
			this.DisableChildRegisterMultiRecordsSelected(this.mSubAssembliesRegisterController, "ParentCostItemAssemblyUID");
		}

		/// <summary>
		/// Binds each header control to the named property on the controller's objects. The tag and
		/// user-field bindings also pass their label control to the controller.
		/// </summary>
		private void BindControls(RecordDialogController controller)
		{
			controller.BindControlToProperty(this.txtCode, "Code");
			controller.BindControlToProperty(this.txtDescription, "Description");
			controller.BindControlToProperty(this.lkupResourceFile, "ResourceFileUID");
			controller.BindControlToProperty(this.lkupGeographicArea, "GeographicAreaUID");
			controller.BindControlToProperty(this.lkupWageZone, "WageZoneUID");
			controller.BindControlToProperty(this.lkupOrgCategory, "OrganizationalCategoryUID");
			controller.BindControlToProperty(this.txtNotes, "Notes");

			controller.BindControlToProperty(this.lkupTag1, "UserTag1UID", this.lblTag1);
			controller.BindControlToProperty(this.lkupTag2, "UserTag2UID", this.lblTag2);
			controller.BindControlToProperty(this.lkupTag3, "UserTag3UID", this.lblTag3);
			controller.BindControlToProperty(this.lkupTag4, "UserTag4UID", this.lblTag4);
			controller.BindControlToProperty(this.lkupTag5, "UserTag5UID", this.lblTag5);
			controller.BindControlToProperty(this.lkupTag6, "UserTag6UID", this.lblTag6);
			controller.BindControlToProperty(this.lkupTag7, "UserTag7UID", this.lblTag7);
			controller.BindControlToProperty(this.lkupTag8, "UserTag8UID", this.lblTag8);
			controller.BindControlToProperty(this.lkupTag9, "UserTag9UID", this.lblTag9);
			controller.BindControlToProperty(this.lkupTag10, "UserTag10UID", this.lblTag10);

			controller.BindControlToProperty(this.txtUserField1, "UserDefined1", this.lblUserField1);
			controller.BindControlToProperty(this.txtUserField2, "UserDefined2", this.lblUserField2);
			controller.BindControlToProperty(this.txtUserField3, "UserDefined3", this.lblUserField3);
			controller.BindControlToProperty(this.txtUserField4, "UserDefined4", this.lblUserField4);
			controller.BindControlToProperty(this.txtUserField5, "UserDefined5", this.lblUserField5);
			controller.BindControlToProperty(this.txtUserField6, "UserDefined6", this.lblUserField6);
			controller.BindControlToProperty(this.txtUserField7, "UserDefined7", this.lblUserField7);
			controller.BindControlToProperty(this.txtUserField8, "UserDefined8", this.lblUserField8);
			controller.BindControlToProperty(this.txtUserField9, "UserDefined9", this.lblUserField9);
			controller.BindControlToProperty(this.txtUserField10, "UserDefined10", this.lblUserField10);

			controller.BindControlToProperty(this.lblLastChangedBy, "LastChangedBy");
			controller.BindControlToProperty(this.lblLastChangedOn, "LastChanged");

		}

		private void InitCostItemsGrid()
		{
			// All grid configuration sits between BeginUpdate and EndUpdate. The event
			// subscriptions are attached only after EndUpdate.
			this.gridAssemblyCostItems.BeginUpdate();

			// Support unsaved edits for RegisterControllers containing GeneratedBusinessObjects.  See ConfigurationDialog.InitResourceFileSpecRegister()
			// for more information.  Note: This GUID is only temporarily stored in the BusinessObject table.
			var duplicateGuid = Guid.NewGuid();
			// Three factories are passed, with the employment factory twice, and no relations. The
			// key value is the fresh duplicateGuid instead of the Guid.Empty used by the other
			// child registers.
			this.mCostItemRegisterController = new RegisterController(mJob, this,
				new BusinessObjectFactory[] {mCostItemFactory, mEmploymentFactory, mEmploymentFactory}, null, this.gridAssemblyCostItems,
				null, false, "CostItemAssemblyUID", duplicateGuid, false);

			// Insert requests on the cost items grid go through HandleCostItemsInsertRequested,
			// which picks between inserting a resource and inserting a cost item.
			this.mCostItemRegisterController.InsertRequested += this.HandleCostItemsInsertRequested;

			// Grid configuration that marks WbsCode as writable on insert, and
			// DisplayedAssemblyQuantity and PhaseCode as read-only on insert.
			this.gridAssemblyCostItems.WriteWhenInsertColumns = new[] { "WbsCode" };
			this.gridAssemblyCostItems.ReadOnlyWhenInsertColumns = new[] { "DisplayedAssemblyQuantity", "PhaseCode" };

			this.gridAssemblyCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", DevExpress.Data.ColumnSortOrder.Ascending, false);

			this.gridAssemblyCostItems.PrimaryView.HideColumn("IsAutoInclude");

			CostItemGUIUtils.HideFilterByColumns(this.gridAssemblyCostItems.PrimaryView);
			CostItemGUIUtils.HideResourceUtilizationColumns(this.gridAssemblyCostItems.GetDetailView(0));

			UpdateWbsColumnCaptions();

			// Reapplies the setup to views loaded later. The primary view gets IsAutoInclude and
			// the filter-by columns hidden and its captions refreshed; every other view only has
			// its resource utilization columns hidden.
			this.gridAssemblyCostItems.ViewLoaded += gridView =>
			{
				if (gridView == this.gridAssemblyCostItems.PrimaryView)
				{
					gridView.HideColumn("IsAutoInclude");
					CostItemGUIUtils.HideFilterByColumns(gridView);
					UpdateWbsColumnCaptions();
				}
				else
				{
					CostItemGUIUtils.HideResourceUtilizationColumns(gridView);
				}
			};

			// sort by paycode/resource code
			CostItemGUIUtils.SetPayItemSort(this.gridAssemblyCostItems.PrimaryView, this.mCostItemRegisterController);

			// Each detail view is checked against DetailViewCount before use, so a grid with fewer
			// levels skips that step.
			if (this.gridAssemblyCostItems.DetailViewCount > 0)
			{
				CostItemGUIUtils.DisableNewObjectCreation(this.gridAssemblyCostItems.GetDetailView(0), this.mCostItemRegisterController, this.mEmploymentFactory, "ResourceUID");
			}

			if (this.gridAssemblyCostItems.DetailViewCount > 1)
			{
				CostItemGUIUtils.DisableNewObjectCreation(this.gridAssemblyCostItems.GetDetailView(1), this.mCostItemRegisterController, this.mEmploymentFactory, "ResourceUID");
			}

			// New-object creation is switched off for the PayItemUID and WorkersCompOverrideUID
			// columns of the primary view.
			CostItemGUIUtils.DisableNewObjectCreation(this.gridAssemblyCostItems.PrimaryView, this.mCostItemRegisterController, this.mCostItemFactory, "PayItemUID");
			CostItemGUIUtils.DisableNewObjectCreation(this.gridAssemblyCostItems.PrimaryView, this.mCostItemRegisterController, this.mCostItemFactory, "WorkersCompOverrideUID");

			// The collapsible grid controller and the calculation link consumer both receive
			// actions from the cost item register. The link consumer is attached to the primary
			// view and the first two detail views.
			this.mCollapsibleGridController = new CollapsibleGridController(this.mJob, this.mCostItemRegisterController, this.mCostItemFactory);
			ActionManager.AddActionConsumer(this.mCollapsibleGridController, this.gridAssemblyCostItems.PrimaryView, this.mCostItemRegisterController);

			this.mCalculationLinkConsumer = new CostItemAssemblyCalculationLinkActionConsumer();
			ActionManager.AddActionConsumer(this.mCalculationLinkConsumer, this.gridAssemblyCostItems.PrimaryView, this.mCostItemRegisterController);
			ActionManager.AddActionConsumer(this.mCalculationLinkConsumer, this.gridAssemblyCostItems.GetDetailView(0), this.mCostItemRegisterController);
			ActionManager.AddActionConsumer(this.mCalculationLinkConsumer, this.gridAssemblyCostItems.GetDetailView(1), this.mCostItemRegisterController);

			this.gridAssemblyCostItems.EndUpdate();

			// WBS changes anywhere in the job trigger a caption refresh; HDDispose removes this
			// handler.
			WbsFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleWbsesChanged);
			this.gridAssemblyCostItems.PrimaryView.CustomDrawCell += this.HandleCustomDrawCell;
			this.gridAssemblyCostItems.PrimaryView.CellIndent += this.HandleCellIndent;

			foreach (var gridView in this.gridAssemblyCostItems.DetailViews)
			{
				gridView.CustomDrawCell += this.HandleCustomDrawCell;
				gridView.CellIndent += this.HandleCellIndent;
			}
		}

		private void HandleCellIndent(GridViewEx sender, GridViewEx.CellIndentEventArgs e)
		{
			CostItemGUIUtils.HandleCellIndentCommon(sender, e, false, null);
		}

		private void HandleCustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
		{
			CostItemGUIUtils.HandleCustomDrawCellCommon(((GridViewEx)sender), e, false, null);
		}

		/// <summary>
		/// When the focused view is a detail view that already has rows, Insert adds a resource.
		/// Otherwise it inserts a cost item only if the focused primary row is a CostItem that is
		/// not predefined. In every other case e.Handled is left unchanged.
		/// </summary>
		private void HandleCostItemsInsertRequested(object sender, KeyEventArgs e)
		{
			if (this.gridAssemblyCostItems.FocusedView.IsDetailView &&
			    ((DevExpress.XtraGrid.Views.Grid.GridView)this.gridAssemblyCostItems.FocusedView).RowCount > 0)
			{
				mCostItemRegisterController.DoAction("InsertResource");
				e.Handled = true;
			}
			else
			{
				var costItem = this.gridAssemblyCostItems.PrimaryView.GetFocusedRow() as CostItem;
				if (costItem != null && !costItem.IsPredefined)
				{
					mCostItemRegisterController.DoAction("Insert");
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Expects exactly one business object: the filter uses businessObjects[0] cast to
		/// CostItemAssembly, so an object of any other type throws.
		/// </summary>
		private void EnableChildRegisterSingleRecordSelected(RegisterController controller, string assemblyUidColumnName)
		{
			var businessObjects = mController.GetBusinessObjects();

			controller.SetDefaultFilter(assemblyUidColumnName,  (CostItemAssembly)businessObjects[0]);
			controller.RecordBusinessObjects = businessObjects;
			controller.GridControl.SetVisibleForMultiSelect(false, null);
		}

		/// <summary>
		/// Clears the filter and the records, then shows the multi-select state labelled with the
		/// factory's human-readable name.
		/// </summary>
		private void DisableChildRegisterMultiRecordsSelected(RegisterController controller, string assemblyUidColumnName)
		{
			controller.SetDefaultFilter(assemblyUidColumnName, null);
			controller.RecordBusinessObjects = null;
			controller.GridControl.SetVisibleForMultiSelect(true, controller.Factory.HumanReadableName);
		}

		/// <summary>
		/// Queued with BeginInvoke, so the caption refresh runs through the GUI thread invoker
		/// after this handler returns.
		/// </summary>
		private void HandleWbsesChanged(BusinessObjectsChangedEventArgs arg)
		{
			GuiThreadInvoker.BeginInvoke(new MethodInvoker(this.UpdateWbsColumnCaptions));
		}

		private void UpdateWbsColumnCaptions()
		{
			// The disposed check matters because a refresh queued by HandleWbsesChanged can run
			// after the form has closed.
			if (!this.IsDisposed)
			{
				CostItemGUIUtils.UpdateWbsColumnCaptions(mJob, this.gridAssemblyCostItems.PrimaryView);

				((IBusinessObjectDataSource)this.mCostItemRegisterController.View).ResetItems();
			}
		}

		/// <summary>
		/// Only the primary inputs view has filtering turned off on its DefaultValue column; any
		/// other view is left as it is.
		/// </summary>
		private void HandleInputsViewLoaded(GridViewEx gridView)
		{
			if (this.gridInputs.PrimaryView == gridView)
			{
				var defaultValueColumn = ((DevExpress.XtraGrid.Views.Base.ColumnView)gridView).Columns["DefaultValue"];
				defaultValueColumn.OptionsFilter.AllowFilter = false;
			}
		}

		#endregion Private Methods 


		#endregion Methods 
	}
}
