using System;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
	/// <summary>
	/// Dialog for employing an assembly and modifying the calculating and preview the resulting
	/// set of cost items.
	/// </summary>
	public class CostItemAssemblyEmploymentRecordDialog : CostItemAssemblyEmploymentRecordForm, IRecordDialog
	{
		private const string SettingNameViewHiddenInputsAndCalculations = "ViewHiddenCostItemAssemblyInputs";

		private Job mJob;
		private RecordDialogController mController;
		private RegisterController mInputsRegisterController;
		private RegisterController mCalculationsRegisterController;
		private RegisterController mPreviewRegisterController;
		private CostItemAssemblyDialogUtility mDialogUtility;
		private CostItem mParentOrSiblingCostItem;
		private CostItemAssemblyEmployment mEmployment; // Shouldn't HAVE to keep track of this, but whatever, does make life easier for now.
		private bool mInsertBefore;
		private bool mViewHiddenInputsAndCalculations;

		public CostItemAssemblyEmploymentRecordDialog()
		{
		}

		internal void SetCostItem(CostItem parentOrSibling, bool insertBefore)
		{
			mParentOrSiblingCostItem = parentOrSibling;
			mInsertBefore = insertBefore;
		}

		/// <summary>
		/// Initializes the record dialog
		/// </summary>
		/// <param name="controller">Record Dialog Controller</param>
		public void Init(RecordDialogController controller)
		{
			// Wiring runs only on the first call, so calling Init again never doubles the
			// handlers; the controls are still reset each time below.
			if (mController == null)
			{
				mJob = controller.Job;
				mController = controller;
				mController.BusinessObjectsSet += new EventHandler(HandleBusinessObjectsSet);
				mController.PostValidate += new RecordDialogController.PostValidateEventHandler(HandlePostValidate);
				mController.ControlsUpdated += new EventHandler(HandleControlsUpdated);
				mController.PromptToCommitWhenClosing = false;
				mController.ControlToFocusRequested += delegate(RecordDialogController o, ControlToFocusRequestedEventArgs e)
				{
					// Make the inputs grid the default focused control when the dialog opens.
					e.ControlToFocus = gridInputs;
				};
				// The record is always reported dirty, so the controller always treats it as
				// having changes to commit.
				mController.IsRecordDirty2 += (x, y) =>
				{
					return true;
				};

				mController.BindControlToProperty(this.lkupAssembly, "CostItemAssemblyUID");
				mController.BindControlToProperty(this.txtNotes, "CostItemAssemblyNotes");

				InitializeInputsGrid();
				InitializeCalculationsGrid();
				InitializePreviewGrid();
				InitializeDialogUtility();
				this.txtNotes.ReadOnly = true; // Can't modify this.
				this.txtNotes.Enabled = true;
				// Whenever anything disables the notes box it is switched back on, so the
				// read-only notes can still be selected and scrolled.
				this.txtNotes.EnabledChanged += new EventHandler((o, e) => this.txtNotes.Enabled = true);
			}
			HandleBusinessObjectsSet(null, null); // reset controls
		}

		public override void PostInitMenu()
		{
			var viewHiddenInputs = UserPreferences.IsCheckedByDefault(SettingNameViewHiddenInputsAndCalculations, false);
			SetViewHiddenInputsAndCalculations(viewHiddenInputs);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mDialogUtility?.Dispose();
			}
			base.Dispose(disposing);
		}

		public override void HDDispose()
		{
			// The preview is dropped only for an employment that is still alive; a deleted one has
			// nothing left to remove.
			if (mEmployment != null && !mEmployment.IsDeleted)
			{
				mEmployment.RequestDeletePreview();
			}

			mInputsRegisterController.View.ListChanged -= HandleInputsViewListChanged;

			// We have to detach all these handlers since cost item assembly employment dialogs
			// operate in parallel. They all want documents from the same cost items, so
			// we have to detach their handlers - else all the record dialogs get slammed when one commits.
			mController.BusinessObjectsSet -= HandleBusinessObjectsSet;
			mController.PostValidate -= HandlePostValidate;
			mController.ControlsUpdated -= HandleControlsUpdated;
			gridInputs.ViewLoaded -= HandleInputsViewLoaded;
			base.HDDispose();
		}

		/// <summary>
		/// Provides the line item object value - one not affected by reordering or filtering or any other
		/// user-specified change to the grid.
		/// </summary>
		protected static GridViewEx.DomainSpecificRowIdentifierResult HandleGetDomainSpecificRowIdentifierRequest(object obj)
		{
			var costItem = obj as CostItem;
			if (costItem != null)
			{
				// The key joins the sub-assembly relationship with the source item, so a row keeps
				// the same identity after a reorder or a filter change.
				return new GridViewEx.DomainSpecificRowIdentifierResult() {
					DomainSpecificRowIdentifier = $"{costItem.CostItemSubAssemblyRelationshipUID}.{costItem.CostItemAssemblySourceCostItemUID}"
				};
			}

			var employment = obj as AssemblyEmployment;
			if (employment != null)
			{
				return new GridViewEx.DomainSpecificRowIdentifierResult() {
					DomainSpecificRowIdentifier = $"{employment.CostItem?.CostItemSubAssemblyRelationshipUID}.{employment.CostItemAssemblySourceEmploymentUID}"
				};
			}

			return null;
		}

		/// <summary>
		/// Registers for DomainSpecificRowIdentifier requests for all detail views.
		/// </summary>
		/// <param name="gridControl">The grid control of the cost item bo grid.</param>
		protected static void RegisterGridViewDomainSpecificRowIdentifierEventHandlers(GridControlEx gridControl)
		{
			gridControl.PrimaryView.DomainSpecificRowIdentifierRequested +=
				HandleGetDomainSpecificRowIdentifierRequest;

			// Detail views are created on demand, so each one is hooked up when it is registered
			// and unhooked when it is removed.
			gridControl.ViewRegistered += delegate (object sender, ViewOperationEventArgs e)
			{
				if (e.View.IsDetailView)
				{
					((GridViewEx) e.View).DomainSpecificRowIdentifierRequested +=
						HandleGetDomainSpecificRowIdentifierRequest;
				}
			};

			gridControl.ViewRemoved += delegate (object sender, ViewOperationEventArgs e)
			{
				if (e.View.IsDetailView)
				{
					((GridViewEx) e.View).DomainSpecificRowIdentifierRequested -=
						HandleGetDomainSpecificRowIdentifierRequest;
				}
			};
		}

		private void HandleViewDefaultDataBlocks(object sender, EventArgs e)
		{
			RestoreDefaultLayout();
		}

		private void HandleViewHiddenInputsAndCalculations(object sender, EventArgs e)
		{
			SetViewHiddenInputsAndCalculations(!mViewHiddenInputsAndCalculations);
		}

		private void SetViewHiddenInputsAndCalculations(bool viewHiddenInputsAndCalculations)
		{
			mViewHiddenInputsAndCalculations = viewHiddenInputsAndCalculations;
			// The choice is saved as the user's setting, so PostInitMenu brings it back the next
			// time the dialog opens.
			UserPreferences.SaveBooleanSetting(mViewHiddenInputsAndCalculations, SettingNameViewHiddenInputsAndCalculations, false);
			if (ActionManager.GetControl("ViewHiddenInputs",
				InterfaceFlags.MenuControl) is ToolStripMenuItem)
			{
				ActionManager.SetCheckStatus("ViewHiddenInputs",
					mViewHiddenInputsAndCalculations);
			}
			if (mViewHiddenInputsAndCalculations)
			{
				gridInputs.PrimaryView.ShowColumn("IsVisible");
				gridInputs.PrimaryView.ShowColumn("VisibilityCondition");
				// Both columns are placed at the end; VisibilityCondition is set second, so it
				// ends up after IsVisible.
				gridInputs.PrimaryView.Columns["IsVisible"].VisibleIndex = gridInputs.PrimaryView.Columns.Count;
				gridInputs.PrimaryView.Columns["VisibilityCondition"].VisibleIndex = gridInputs.PrimaryView.Columns.Count;
			}
			else
			{
				gridInputs.PrimaryView.HideColumn("IsVisible");
				gridInputs.PrimaryView.HideColumn("VisibilityCondition");
			}

			// The filters are applied again because they depend on whether hidden rows are shown.
			SetInputsRegisterFilter();
			SetCalculationsRegisterFilter();
		}

		/// <summary>
		/// Sets the default settings for the record dialog controls
		/// </summary>
		private void HandleBusinessObjectsSet(object sender, EventArgs e)
		{
			// The first employment among the business objects drives the dialog; with none, the
			// filters below get a null employment and no input is selected.
			mEmployment = mController.GetBusinessObjects()?.OfType<CostItemAssemblyEmployment>().FirstOrDefault();
			// A preview is requested for each new employment; HDDispose asks for it to be deleted
			// when the dialog goes away.
			mEmployment?.RequestCreatePreview();

			SetRegisterFilters();

			CostItemAssemblyEmploymentInput expandInput = mEmployment?.GetInputs().FirstOrDefault();
			if (expandInput != null)
			{
				mInputsRegisterController.SelectBusinessObjects(new ArrayList() { expandInput }, false);
			}
		}

		private void HandleControlsUpdated(object sender, EventArgs e)
		{
			gridInputs.PrimaryView.BestFitColumns();
			gridInputs.PrimaryView.Columns["Value"].Width = 120;
			gridCalculations.PrimaryView.BestFitColumns();

			Guid? employmentAssemblyUId =
				mController?.GetBusinessObjects()?.OfType<CostItemAssemblyEmployment>().FirstOrDefault()?.CostItemAssemblyUID;

			// OK is enabled only once an assembly is chosen; both a null and an empty Guid count
			// as none chosen.
			btnOk.Enabled = employmentAssemblyUId != null && Guid.Empty != employmentAssemblyUId;
		}

		private bool HandlePostValidate(Job job, ArrayList businessObjects)
		{
			return Employ();
		}

		private bool Employ()
		{
			if (mEmployment == null)
			{
				return false;
			}

			// An employment with no assembly picked cannot be applied, so the dialog is reset and
			// the commit fails.
			if (Guid.Empty.Equals(mEmployment.CostItemAssemblyUID))
			{
				mController.Reset(true);
				return false;
			}
			else if (!mEmployment.RequestEmployAssembly(mParentOrSiblingCostItem, mInsertBefore))
			{
				// When applying fails, validation runs against the same target and position so the
				// reasons can be shown; the commit still fails.
				mEmployment.ValidateEmployment(mParentOrSiblingCostItem, mInsertBefore);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Initializes the utility which handles the changing expand directions.
		/// </summary>
		private void InitializeDialogUtility()
		{
			mDialogUtility = new CostItemAssemblyDialogUtility(
				mController, mInputsRegisterController, mCalculationsRegisterController,
				null, "Value", "TableRowUID");
		}

		/// <summary>
		/// Initializes the inputs grid controls.
		/// </summary>
		private void InitializeInputsGrid()
		{
			mInputsRegisterController = new RegisterController(mJob, this,
				CostItemAssemblyEmploymentInputFactory.GetFactory(), gridInputs, null,
				false, "CostItemAssemblyEmploymentUID", Guid.Empty);
			mController.UndoController.AddChildController(mInputsRegisterController);

			// The current primary view is set up directly, because ViewLoaded only fires for views
			// that load after this handler is attached.
			HandleInputsViewLoaded(gridInputs.PrimaryView);
			gridInputs.ViewLoaded += HandleInputsViewLoaded;
			gridInputs.PrimaryView.Columns["DisplayOrder"].SortOrder = ColumnSortOrder.Ascending;

			gridInputs.ProcessGridKey += HandleGridInputsProcessGridKey;

			mInputsRegisterController.AddBusinessObjectReadOnlyHandler((BusinessObject bo, ColumnInfo info, ref bool readOnly) =>
			{
				// The formula is not editable.
				if (info?.mColumnName == "Formula")
				{
					readOnly = true;
				}
			});
			mInputsRegisterController.View.ListChanged += HandleInputsViewListChanged;
		}

		/// <summary>
		/// We disable column sorting upon view load and specialize what sort order will occur upon
		/// sort requests and then initialize the gridview to sort that special way.
		/// </summary>
		/// <param name="gridView">Grid view</param>
		private void HandleInputsViewLoaded(GridViewEx gridView)
		{
			if (gridView == gridInputs.PrimaryView)
			{
				gridView.Columns["Value"].OptionsFilter.AllowFilter = false;
				// Sorting by DisplayOrder goes through a hidden column, and user sorting is turned
				// off below, so inputs stay in their defined order.
				gridView.EnableHiddenSortColumn("HiddenSort", "DisplayOrder");

				foreach (GridColumn column in gridView.Columns)
				{
					column.OptionsColumn.AllowSort = DevExpress.Utils.DefaultBoolean.False;
				}
			}
		}

		/// <summary>
		/// Initializes the calculations grid controls.
		/// </summary>
		private void InitializeCalculationsGrid()
		{
			mCalculationsRegisterController = new RegisterController(mJob, this,
				CostItemAssemblyEmploymentCalculationFactory.GetFactory(), gridCalculations, null, false,
				"CostItemAssemblyEmploymentUID", Guid.Empty);
			mController.UndoController.AddChildController(mCalculationsRegisterController);

			gridCalculations.PrimaryView.Columns["Name"].SortOrder = ColumnSortOrder.Ascending;
		}

		/// <summary>
		/// Initializes the preview cost item grid controls.
		/// </summary>
		private void InitializePreviewGrid()
		{
			BusinessObjectFactory[] factoryAnduUids = {
				CostItemFactory.GetFactory(),
				EmploymentFactory.GetFactory(),
				EmploymentFactory.GetFactory()
			};

			// The preview register gets its own new Guid rather than Guid.Empty, unlike the inputs
			// and calculations registers.
			mPreviewRegisterController = new RegisterController(mJob, this, factoryAnduUids,
				gridAssemblyCostItems, null, true, "CostItemAssemblyEmploymentUID", Guid.NewGuid());
			// Preview rows are kept in WBS code order through a hidden sort column.
			gridAssemblyCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", ColumnSortOrder.Ascending, false);
			gridAssemblyCostItems.PrimaryView.HideColumn("IsAutoInclude");
			CostItemGUIUtils.HideFilterByColumns(gridAssemblyCostItems.PrimaryView);
			CostItemGUIUtils.HideWbsColumns(gridAssemblyCostItems.PrimaryView);
			CostItemGUIUtils.HideResourceUtilizationColumns(gridAssemblyCostItems.GetDetailView(0));

			// The same columns are hidden again on every view load, because a reloaded view brings
			// the hidden columns back.
			gridAssemblyCostItems.ViewLoaded += delegate(GridViewEx gridView)
			{
				if (gridView == gridAssemblyCostItems.PrimaryView)
				{
					gridView.HideColumn("IsAutoInclude");
					CostItemGUIUtils.HideFilterByColumns(gridView);
					CostItemGUIUtils.HideWbsColumns(gridView);
				}
				else
				{
					CostItemGUIUtils.HideResourceUtilizationColumns(gridView);
				}
			};

			RegisterGridViewDomainSpecificRowIdentifierEventHandlers(gridAssemblyCostItems);
		}

		private void SetRegisterFilters()
		{
			SetInputsRegisterFilter();
			SetCalculationsRegisterFilter();

			Filter filter = new Filter();
			filter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, 23);
			SetRegisterFilter(mPreviewRegisterController, filter);
		}

		private void SetInputsRegisterFilter()
		{
			Filter filter = null;
			if (!mViewHiddenInputsAndCalculations)
			{
				// Hide those not meant to be seen.
				filter = new Filter();
				filter.AddCondition("IsVisible", Condition.OperatorType.EQUAL, true);
			}
			SetRegisterFilter(mInputsRegisterController, filter);
		}

		private void SetCalculationsRegisterFilter()
		{
			// Only display calcs not meant to be hidden and only calcs not tied to a sub-assembly
			Filter filter = null;
			if (!mViewHiddenInputsAndCalculations)
			{
				// Hide those not meant to be seen.
				filter = new Filter();
				filter.AddCondition("CostItemSubAssemblyCode", Condition.OperatorType.BLANK, null);
				// Both conditions must hold: only visible calculations that have no sub-assembly
				// code are shown.
				filter.AddCondition("IsVisible", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true);
			}
			SetRegisterFilter(mCalculationsRegisterController, filter);
		}

		/// <summary>
		/// Sets the data table register filter, using the specified filter if supplied.
		/// </summary>
		/// <param name="controller">Register controller</param>
		/// <param name="xtraFilter">Filter created by caller</param>
		private void SetRegisterFilter(RegisterController controller, Filter xtraFilter = null)
		{
			string linkColumnName = "CostItemAssemblyEmploymentUID";
			// Each register is linked to the current employment, so its rows follow the employment
			// chosen in HandleBusinessObjectsSet.
			controller.SetDefaultFilter(linkColumnName, mEmployment, xtraFilter);
			controller.RecordBusinessObjects = mController.GetBusinessObjects();
		}

		/// <summary>
		/// As we tab past the end of the row, we can bring focus to a newly added input.
		/// </summary>
		private void HandleInputsViewListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType != ListChangedType.ItemAdded)
			{
				return;
			}

			// Get the added input.
			var itemIndex = e.NewIndex;
			// NewIndex is the position in the register view's list, so the cast assumes that view
			// only ever holds employment inputs.
			CostItemAssemblyEmploymentInput input = (CostItemAssemblyEmploymentInput) ((IList) mInputsRegisterController.View)[itemIndex];
			if (input == null)
			{
				return;
			}

			// If we check now it will probably fail due to the commit not occurring yet, so GuiThreadInvoker is used
			// (instead of timer polling or something ugly)
			GuiThreadInvoker.BeginInvoke(new Action<CostItemAssemblyEmploymentInput>(FocusAddedInput), input);
		}

		private void FocusAddedInput(CostItemAssemblyEmploymentInput input)
		{
			// The queued call can arrive after the dialog has closed, so it stops here instead of
			// touching a disposed grid.
			if (!IsAlive)
			{
				return;
			}
			var view = gridInputs.PrimaryView;
			int rowHandle = gridInputs.GetRowHandleByKey(view, input);
			// Focus only moves back to the new input when its row lies above the focused row; a
			// row that cannot be found or sits at or below it is left alone.
			if (rowHandle != GridControl.InvalidRowHandle && rowHandle < view.FocusedRowHandle)
			{
				// It is selected by default
				// so we need to unselect it so the record dialog does not select its row.
				view.ClearSelection();
				view.SelectRow(rowHandle);
				view.FocusedRowHandle = rowHandle;
				view.MakeRowVisible(rowHandle, true);
			}
		}

		private void HandleGridInputsProcessGridKey(object sender, KeyEventArgs e)
		{
			GridViewEx view = gridInputs.PrimaryView;
			// Only a plain Tab in the last column of the last visible row wraps; any other key or
			// Tab position keeps the grid's own handling.
			if (e.KeyData == Keys.Tab && e.Modifiers == 0 && view.IsLastVisibleRow &&
				view.FocusedColumn?.VisibleIndex == view.VisibleColumns.Count - 1)
			{
				// Tabbing past last visible column in last visible row moves first

				if (view.IsEditing)
				{
					// The open editor is closed first so its pending value is posted before focus
					// jumps to the first row.
					view.CloseEditor();
				}
				view.MoveFirst();
				e.Handled = true;
			}
		}
	}
}
