/*
 * Edits one or more budget change details in a record form, including a cost category tree whose
 * edits become undoable data column requests. Init binds the form fields and shows either account
 * fields or CBS and phase fields, based on the first detail's change. It also builds the tree
 * controller once and subscribes to factory and display currency events that refresh the tree.
 * Tree edits arrive through ICostChangedHandler.HandleCostChanged, which passes them to
 * SetTotalCost and marks the record dirty. HandleFormAboutToClose removes the subscriptions, and
 * Init removes the previous ones first when it is called again.
 */
namespace TalvoNix.PayItemServices.Budget.GUI
{
	using System;
	using System.Collections;
	using System.Linq;
	using System.Windows.Forms;

	using TalvoNix.DataAccess;
	using TalvoNix.JobServices;
	using TalvoNix.UserInterface;
	using TalvoNix.NetworkServices.Common;
	using TalvoNix.UtilityServices.Configuration;

	public class BudgetChangeDetailRecordDialog : BudgetChangeDetailRecordForm, IRecordDialog, ICostChangedHandler, INavigableRecord
	{
		public BudgetChangeDetailRecordDialog()
		{
		}

		public void Init(RecordDialogController controller)
		{
			// A repeated Init first detaches the handlers bound to the previous controller and
			// job, so no handler ends up attached twice.
			if (this.mRecordController != null) {
				this.mRecordController.FormAboutToClose -= this.HandleFormAboutToClose;
				this.mRecordController.BusinessObjectsSet -= this.HandleBusinessObjectsSet;
				BudgetChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(this.mJob, this.HandleBudgetChangeDetailsChanged);
				AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= this.HandleCurrentDisplayCurrencyChanged;
			}
			this.mRecordController = controller;
			this.mRecordController.FormAboutToClose += this.HandleFormAboutToClose;
			this.mRecordController.BusinessObjectsSet += this.HandleBusinessObjectsSet;

			this.mJob = controller.Job;
			this.mJobArray = new Job[] { this.mJob };
			ArrayList selectedObjects = controller.GetBusinessObjects();
			// With no selection, the close handlers stay attached, but the tree, the factory and
			// currency handlers and the field bindings are skipped.
			if (selectedObjects.Count == 0)	{
				return;
			}

			// Only the first detail decides the layout, so a mixed selection shows the fields of
			// whichever detail comes first.
			bool isAccountBased = ((BudgetChangeDetail)selectedObjects[0]).Change.BudgetItemsAreAccounts;
			this.lblAccountCodeCaption.Visible = this.txtAccountCode.Visible = isAccountBased;
			this.lblCbsCodeCaption.Visible = this.txtCbsCode.Visible = this.lblPhaseCodeCaption.Visible = this.txtPhaseCode.Visible = !isAccountBased;

			// maintain cost tree
			if (this.mCostCategoryTreeController == null)
			{
				// The tree is configured only once; later Init calls reuse it.
				this.mCostCategoryTreeController = new CostCategoryTreeController(this.mJob, this.costTreeTotal, this);
				this.mCostCategoryTreeController.IsEnabledWhenMultiselect = false;
				this.mCostCategoryTreeController.IsTopLevelNodeEditable = true;
				this.mCostCategoryTreeController.ShowRates = false;
				this.mCostCategoryTreeController.ShowScales = false;
				this.mCostCategoryTreeController.ShowSubjectCosts = true;
				this.mCostCategoryTreeController.ShowTotalCosts = true;
				this.mCostCategoryTreeController.ShowUnitCosts = false;

				this.mCostCategoryTreeController.SetColumnCaption("TotalCost", UIContent.BudgetChangeDetailRecordDialog_CostTreeTotalCostColumnCaption);
				this.mCostCategoryTreeController.SetColumnCaption("SubjectCost", string.Format(UIContent.BudgetChangeDetailRecordDialog_CostTreeSubjectCostColumnCaption, CustomTitlesManager.CurrentBudgetAbbreviatedTitle));
				this.mCostCategoryTreeController.SetColumnWidth("TotalCost", 120);
				this.mCostCategoryTreeController.SetColumnWidth("SubjectCost", 120);
			}
			else
			{
				this.mCostCategoryTreeController.IsTopLevelColumnReadOnly -= this.HandleCostCategoryTreeControllerIsTopLevelColumnReadOnly;
				// Restores the cost handler that HandleFormAboutToClose clears, and removes the
				// read-only handler before it is added again below.
				this.mCostCategoryTreeController.CostChangedHandler = this;
			}
			this.mCostCategoryTreeController.IsTopLevelColumnReadOnly += this.HandleCostCategoryTreeControllerIsTopLevelColumnReadOnly;

			this.mCostCategoryTreeController.SetCostItems(selectedObjects);
			// Rechecked on each Init because the new selection may lock or unlock the total
			// column.
			this.mCostCategoryTreeController.SetColumnReadOnly("TotalCost", this.IsTotalCostColumnReadOnly);

			BudgetChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(this.mJob, this.HandleBudgetChangeDetailsChanged);
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged += this.HandleCurrentDisplayCurrencyChanged;

			this.mRecordController.BindControlToProperty(this.txtCbsCode, "WbsCode");
			this.mRecordController.BindControlToProperty(this.txtPhaseCode, "PhaseCode");
			this.mRecordController.BindControlToProperty(this.txtAccountCode, "AccountCode");
			this.mRecordController.BindControlToProperty(this.txtDescription, "Description");
			this.mRecordController.BindControlToProperty(this.txtQtyChange, "QuantityChange");
			this.mRecordController.BindControlToProperty(this.lkupUM, "UnitOfMeasureUID");
			this.mRecordController.BindControlToProperty(this.txtManHourChange, "ManHourChange");
			this.mRecordController.BindControlToProperty(this.txtTotalBudgetChange, "TotalBudgetChange");
			this.mRecordController.BindControlToProperty(this.lkupCurrency, "CurrencyUID");
		}

		private bool IsTotalCostColumnReadOnly
		{
			get
			{
				// One locked detail locks the column for every selected detail. A detail is locked
				// if it is approved or rejected, has no budget item or one that cannot take a cost
				// change, has no change, or belongs to a quantity change.
				return this.mRecordController.GetBusinessObjects().OfType<BudgetChangeDetail>()
										.Any(d => d.IsApproved || d.IsRejected || d.BudgetItem == null || !d.BudgetItem.CanHaveCostChange || d.Change == null || d.Change.IsQuantityChange);
			}
		}

		private void HandleCostCategoryTreeControllerIsTopLevelColumnReadOnly(object sender, IsTopLevelColumnReadOnlyEventArgs e)
		{
			// Every top-level column except TotalCost is read-only, and TotalCost follows the
			// selection rule above.
			e.IsReadOnly = e.Column.FieldName != "TotalCost" || this.IsTotalCostColumnReadOnly;
		}

		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
		{
			// Ignores currency changes for other jobs; the null-conditional lets the comparison
			// run even before a job is set.
			if (e.JobCode != this.mJob?.Code) {
				return;
			}

			this.mCostCategoryTreeController.DisplayCosts();
		}

		private void HandleBudgetChangeDetailsChanged(BusinessObjectsChangedEventArgs e)
		{
			if (this.IsAlive) {
				// Factory events can arrive off the GUI thread, so the handler re-posts itself and
				// returns; the posted call then passes this check and refreshes.
				if (GuiThreadInvoker.InvokeRequired) {
					GuiThreadInvoker.BeginInvoke(new Action<BusinessObjectsChangedEventArgs>(this.HandleBudgetChangeDetailsChanged), e);
					return;
				}
				// An approval or rejection can change the lock, so the read-only state is
				// recomputed before costs are redrawn.
				this.mCostCategoryTreeController.SetColumnReadOnly("TotalCost", this.IsTotalCostColumnReadOnly);
				this.mCostCategoryTreeController.DisplayCosts();
			}
		}

		private void HandleFormAboutToClose(object sender, EventArgs e)
		{
			this.mRecordController.FormAboutToClose -= this.HandleFormAboutToClose;
			this.mRecordController.BusinessObjectsSet -= this.HandleBusinessObjectsSet;
			if (this.mCostCategoryTreeController != null) {
				// Clearing CostChangedHandler stops tree edits from reaching this form once it
				// starts closing; Init sets it again if the dialog is reused.
				this.mCostCategoryTreeController.CostChangedHandler = null;
				this.mCostCategoryTreeController.IsTopLevelColumnReadOnly -= this.HandleCostCategoryTreeControllerIsTopLevelColumnReadOnly;
			}
			BudgetChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(this.mJob, this.HandleBudgetChangeDetailsChanged);
			AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= this.HandleCurrentDisplayCurrencyChanged;
		}

		private void HandleBusinessObjectsSet(object sender, EventArgs e)
		{
		}

		void ICostChangedHandler.HandleCostChanged(object sender, CostChangedEventArgs e)
		{
			// Edits from any other sender are ignored and do not dirty the record.
			if (sender == this.mCostCategoryTreeController) {
				int cctype = e.CostCategory.Index;
				double proposedValue = e.NewCost;
				string columnName = TotalCostValueColumnName;

				// Example for one detail with a total of 100 split 60 and 40 across two child
				// categories: entering 150 gives 150*60/100 = 90 and 150*40/100 = 60, so the split
				// keeps its ratio.
				if (cctype == TotalCostCategoryIndex) {  // when changing total cost for all cost category indices, distribute total budgetChange among child cost categories
					int[] costIndices = CostCategoryManager.ChildCostCategoryIndices;
					// A zero total clears every child category across all selected details, with
					// one request per category.
					if (BusinessObject.IsZero(proposedValue)) {
						foreach (int index in costIndices) {
							this.SetTotalCost(null, index, 0);
						}
					} else {
						foreach (BudgetChangeDetail detail in this.mRecordController.GetBusinessObjects()) {
							double originalTotalCost = detail.GetCurrentTotalCost(TotalCostCategoryIndex);
							// A detail with no current total has no ratio to keep, so the value is
							// written to the total category itself.
							if (BusinessObject.IsZero(originalTotalCost)) {
								this.SetTotalCost(detail, TotalCostCategoryIndex, proposedValue);
							} else {
								object obtainedValue = proposedValue;
								ValidationResult vr = null;
								// The proposed value first goes through the detail's own
								// pre-processing for the total column, which may change it, and
								// the split uses that result.
								detail.PreProcessDataColumnEvent(columnName, InputSource.Normal, ref obtainedValue, ref vr);

								foreach (int index in costIndices) {
									double val = detail.GetCurrentTotalCost(index);
									// Children at zero stay zero, so a new total never spreads
									// into empty categories.
									double newCost = BusinessObject.IsZero(val) ? 0 : (((double)obtainedValue) * val) / originalTotalCost;
									this.SetTotalCost(detail, index, newCost);
								}
							}
						}
					}
				} else {
					// An edit to a child category is applied directly to all selected details.
					this.SetTotalCost(null, cctype, proposedValue);
				}

				// The record is marked dirty after any edit from this tree.
				this.mRecordController.SetRecordDirty();
			}
		}

		/// <summary>
		/// Writes one category total through the factory. A null detail targets every business
		/// object in the record controller; otherwise only that detail is changed. Each returned
		/// request goes onto the undo stack, so a split total can leave several undo entries.
		/// </summary>
		private void SetTotalCost(BudgetChangeDetail detail, int categoryIndex, double proposedValue)
		{
			// Column names are _TotalCost@ followed by the category index, so index 3 gives
			// _TotalCost@3.
			string totalCostValueColumnName = "_TotalCost@" + categoryIndex;

			bool cancelRequested;
			IRequest request = detail != null ? BudgetChangeDetailFactory.GetFactory().ProcessDataColumnEvent(detail, totalCostValueColumnName, proposedValue,
				InputSource.Normal, out cancelRequested)
				: BudgetChangeDetailFactory.GetFactory().ProcessDataColumnEvent(this.mRecordController.GetBusinessObjects(), totalCostValueColumnName, proposedValue,
				InputSource.Normal, out cancelRequested);
			if (request != null) {
				this.mRecordController.UndoController.Push(request);
			}
		}

		/// <summary>
		/// Index 0 is the total over all categories; the child indices come from
		/// CostCategoryManager.
		/// </summary>
		private const int TotalCostCategoryIndex = 0;

		private static readonly string TotalCostValueColumnName = "_TotalCost@" + TotalCostCategoryIndex;

		private Job mJob;
		private Job[] mJobArray;
		private RecordDialogController mRecordController;
		private CostCategoryTreeController mCostCategoryTreeController;
	}
}
