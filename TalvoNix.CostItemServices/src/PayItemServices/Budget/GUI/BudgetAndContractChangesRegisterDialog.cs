/*
 * Shows the register of budget and contract changes for one job and creates new changes from it.
 * Init wires a RegisterController to the grid, orders rows by CostItemUID through a hidden sort
 * column, hides rows whose IsVisible is false, and listens for job updates. When the controller
 * asks for a new record, a ChangeCreator built on first use shows NewChangeDialog. Depending on
 * the choice, it either inserts a blank change or opens a cost item or account picker, and the
 * picked rows become compensating changes. HDDispose detaches the controller and job factory
 * handlers that Init attached.
 */
namespace TalvoNix.PayItemServices.Budget.GUI
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Forms;
	using TalvoNix.CostItemServices;
	using TalvoNix.DataAccess;
	using TalvoNix.DataFoundationServices;
	using TalvoNix.JobServices;
	using TalvoNix.JobServices.GUI;
	using TalvoNix.SecurityServices;
	using TalvoNix.UserInterface;

	public class BudgetAndContractChangesRegisterDialog : StandardRegisterDialog
	{
		public BudgetAndContractChangesRegisterDialog()
		{
			// Sets the dialog icon at construction by calling the override directly.
			this.HandleVisualStyleChanged();
		}

		protected override void HandleVisualStyleChanged()
		{
			this.Icon = Utility.GetIcon("BudgetContractChanges.svg");
		}

		/// <summary>
		/// Stores the job and factory that the handlers below read, so it must run before the grid
		/// or the new-record request is used.
		/// </summary>
		public override void Init(Job job, BusinessObjectFactory factory)
		{
			this.mJob = job;
			this.mFactory = factory;

			this.mRegisterController = new RegisterController(this.mJob, this, factory, this.gridControl, null, false);
			this.mRegisterController.NewBusinessObjectRequest += this.HandleNewBusinessObjectRequest;

			// Keeps rows in descending CostItemUID order through a column the user does not see.
			this.gridControl.PrimaryView.EnableHiddenSortColumn("HiddenSort",
				"CostItemUID", DevExpress.Data.ColumnSortOrder.Descending, false);
			this.gridControl.ViewLoaded += this.HandleViewLoaded;
			// Applies the filter to the primary view now, without waiting for ViewLoaded to fire.
			this.HandleViewLoaded(this.gridControl.PrimaryView);

			// The shared job factory holds a reference to this dialog through the handler until
			// HDDispose removes it.
			JobFactory.GetFactory().BusinessObjectsUpdated += this.HandleJobUpdated;
		}

		private void HandleJobUpdated(BusinessObjectsUpdatedEventArgs arg)
		{
			// Reacts only to loaded, ready jobs with the same Code whose
			// IsOriginalBudgetEstablished changed. The close is posted to the GUI thread and
			// checks IsAlive there, because the dialog may already be gone when the posted action
			// runs.
			if (this.mJob != null) {
				foreach (BusinessObjectUpdatedEventArgs updateArgs in arg.UpdatedArgsList) {
					Job j = (Job)updateArgs.UpdatedObject;
					if (j.IsLoaded && j.IsJobReady && this.mJob.Code == j.Code && updateArgs.IsChanged("IsOriginalBudgetEstablished")) {
						GuiThreadInvoker.BeginInvoke(new System.Action(() => {
							if (this.IsAlive) { this.Close(); }
						}));
					}
				}
			}
		}

		private void HandleViewLoaded(GridViewEx gridView)
		{
			// Only the primary view gets the hidden IsVisible filter; other views loaded into the
			// grid are left alone by this handler.
			if (gridView == this.gridControl.PrimaryView) {
				Filter filter = new Filter();
				filter.AddCondition("IsVisible", Condition.OperatorType.EQUAL, true);
				gridView.HiddenFilter = filter;
			}
		}

		private BusinessObject HandleNewBusinessObjectRequest(RegisterController sender, BusinessObjectFactory factory, ArrayList defaultParents)
		{
			// Built on the first request and then reused, so its include flags keep their values
			// until the next NewChangeDialog confirmed with OK overwrites them.
			if (this.mChangeCreator == null) {
				this.mChangeCreator = new ChangeCreator(this.mJob, new Job[] { this.mJob }, this);
			}

			return this.mChangeCreator.HandleNewBusinessObjectRequest(defaultParents);
		}

		public override void HDDispose()
		{
			// Guarded because HDDispose can run when Init never created the controller.
			if (this.mRegisterController != null) {
				this.mRegisterController.NewBusinessObjectRequest -= this.HandleNewBusinessObjectRequest;
			}
			JobFactory.GetFactory().BusinessObjectsUpdated -= this.HandleJobUpdated;
			base.HDDispose();
		}

		/// <summary>
		/// Turns the choices made in NewChangeDialog into new change records for one job. mJobArray
		/// holds the jobs passed to the RequestWork calls, which this dialog sets to that single
		/// job.
		/// </summary>
		internal class ChangeCreator : DisposableBaseController
		{
			public ChangeCreator(Job job, Job[] jobArray, Form parentForm)
			{
				this.mJob = job;
				this.mJobArray = jobArray;
				this.mParentForm = parentForm;
				this.mChangeFactory = ChangeFactory.GetFactory();
			}

			public BusinessObject HandleNewBusinessObjectRequest(ArrayList defaultParents)
			{
				BusinessObject newObject = null;
				// Returns an object only on the from-scratch path. On the CBS path the picker is
				// posted to the GUI thread and runs after this method returns, so the result is
				// null and any changes are created later in HandleSelectionFinished. Cancelling
				// also returns null, and the main MDI window is refreshed in every case.
				using (NewChangeDialog dialog = new NewChangeDialog(this.mJob)) {
					if (dialog.ShowDialog(this.mParentForm) == DialogResult.OK) {
						dialog.SaveUserPreferences();

						// The checkbox states are copied into fields because the posted picker
						// reads them after the dialog has been disposed.
						this.mIncludeQuantity = dialog.IsQuantityChecked;
						this.mIncludeManHours = dialog.IsManHoursChecked;
						this.mIncludeTotalCost = dialog.IsTotalCostChecked;
						this.mSeparateChangePerCostItem = dialog.IsSeparateChangeChecked;

						if (dialog.IsCreateFromCbs) {
							BusinessObjectFactory businessObjectFactory;
							// Account mode picks from accounts and the other mode from cost items;
							// ShowPickRegisterWork adds a different row filter for each.
							if (!dialog.IsBudgetTypeModeAccount) {
								businessObjectFactory = CostItemFactory.GetFactory();
							} else {
								businessObjectFactory = AccountFactory.GetFactory();
							}
							this.ShowPickRegister(this.mJob, businessObjectFactory);
						} else if (dialog.IsCreateFromScratch) {
							List<BusinessObject> businessObjectList = this.mChangeFactory.InsertNewObjects(this.mJob, defaultParents);
							// Only the first inserted object is returned; a null or empty insert
							// result leaves newObject null.
							if (businessObjectList != null && businessObjectList.Any()) {
								newObject = businessObjectList[0];
							}

							// Sets BudgetItemsAreAccounts on the new change, the flag the detail
							// record dialog reads to show account fields instead of CBS and phase
							// fields.
							if (dialog.IsBudgetTypeModeAccount) {
								BusinessObjectFactory.RequestWorkOnProperty(this.mJobArray, newObject, "BudgetItemsAreAccounts", true, true);
							}
						}
					}
				}
				DialogManager.Instance.RefreshMainMdiWindow();
				return newObject;
			}

			private void ShowPickRegister(Job job, BusinessObjectFactory factory)
			{
				// Deferred through BeginInvoke so the picker opens after NewChangeDialog has
				// closed and the new-record request has returned.
				GuiThreadInvoker.BeginInvoke(new Action<Job, BusinessObjectFactory>(this.ShowPickRegisterWork), job, factory);
			}

			private void ShowPickRegisterWork(Job job, BusinessObjectFactory factory)
			{
				// Skips the picker if the register dialog was closed before the posted call ran.
				if (!this.mParentForm.IsDisposed) {
					Filter filter = new Filter();
					// Each checked kind adds an OR condition on its delta flag, so a row qualifies
					// when any checked flag is true. With none checked, only the AND condition
					// below applies.
					if (this.mIncludeQuantity == true)
						filter.AddCondition("IsCurrentBudgetQuantityDelta", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, true);
					if (this.mIncludeManHours == true)
						filter.AddCondition("IsCurrentBudgetManHoursDelta", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, true);
					if (this.mIncludeTotalCost == true)
						filter.AddCondition("IsCurrentBudgetTotalCostDelta", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, true);

					// leave only rows that are real cost items or account, not CBS distribution
					if (factory is CostItemFactory)
						filter.AddCondition("IsAllocationDistribution", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, false);
					else if (factory is AccountFactory) {
						// The account utilization data for the job is refreshed before the
						// register that filters on IsUtilizedByCbsRecursive opens.
						filter.AddCondition("IsUtilizedByCbsRecursive", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true);
						AccountUtilizationFactory.GetFactory().Refresh(job);
					}

					SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(job, factory, true, this.mParentForm, filter);
					this.HandleSelectionFinished(register, register.SelectedRows, register.Cancelled);
				}
			}

			private void HandleSelectionFinished(SelectionRegister register, IEditableObject[] selectedRows, bool cancelled)
			{
				// Cancel or an empty pick does nothing. Otherwise a single
				// CreateCompensatingChanges request gets, in order, the job, the picks, the
				// separate-per-item flag and the three include flags. A null result shows nothing,
				// zero shows a no-changes message, exactly one opens its record dialog, and more
				// shows the count, so 3 changes gives the message formatted with 3.
				if (!cancelled && selectedRows != null && selectedRows.Length > 0) {
					ArrayList selectedObjects = new ArrayList(selectedRows);
					ArrayList createdChanges = (ArrayList)BusinessObjectFactory.RequestWork(this.mJobArray, this.mChangeFactory,
						"CreateCompensatingChanges", true, new object[] { this.mJob, selectedObjects, this.mSeparateChangePerCostItem,
							this.mIncludeQuantity, this.mIncludeManHours, this.mIncludeTotalCost });
					if (createdChanges != null) {
						if (createdChanges.Count == 0) {
							Utility.MessageBoxShow(this.mParentForm, UIContent.AutoChangeCreateNoChangesCreated);
						} else if (createdChanges.Count == 1) {
							DialogManager.Instance.ShowRecordDialog(this.mJob, createdChanges, true, false);
						} else {
							Utility.MessageBoxShow(this.mParentForm, string.Format(UIContent.AutoChangeCreateChangesCreated, createdChanges.Count));
						}
					}
				}
			}

			/// <summary>
			/// Copied from NewChangeDialog on OK and read later by the posted picker and by
			/// CreateCompensatingChanges.
			/// </summary>
			internal bool mIncludeQuantity;
			internal bool mIncludeManHours;
			internal bool mIncludeTotalCost;
			internal bool mSeparateChangePerCostItem;

			private Job mJob;
			private Job[] mJobArray;

			[NonDisposable(SetToNull = true)]
			private Form mParentForm;

			private ChangeFactory mChangeFactory;
		}

		/// <summary>
		/// Null until the first new-record request.
		/// </summary>
		internal ChangeCreator mChangeCreator;
	}
}
