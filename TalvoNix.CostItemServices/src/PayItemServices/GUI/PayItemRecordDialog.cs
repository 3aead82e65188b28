/*
 * Runs the edit dialog for one or more pay items. Init(controller) binds the form's controls to
 * pay item properties through a RecordDialogController. When exactly one pay item is edited, it
 * also fills an earning-rules grid filtered to that item. On the first Init call the dialog
 * subscribes to pay item, budget item, contract change detail and job factory events; HDDispose
 * removes those handlers. Each handler moves its work onto the GUI thread with GuiThreadInvoker,
 * then refreshes the bound controls, the earnings tab or the New button.
 */
#region Imports

using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data;
using DevExpress.XtraTab;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;

#endregion

namespace TalvoNix.PayItemServices.GUI
{
	public class PayItemRecordDialog : PayItemRecordForm, IRecordDialog, INavigableRecord
	{
		#region Fields

		/// <summary>
		/// Stored on the first Init call only; the controller passed to any later Init call is
		/// ignored.
		/// </summary>
		private RecordDialogController mRecordController;
		/// <summary>
		/// Created the first time Init sees exactly one pay item, then reused, with its filter and
		/// records replaced on later calls.
		/// </summary>
		private RegisterController mEarningRulesRegisterController;
		/// <summary>
		/// Read from the controller on every Init. It keys the factory subscriptions and decides
		/// whether the New button is enabled.
		/// </summary>
		private Job mJob;
		/// <summary>
		/// Overwritten at the start of each Init, so it is true only while the first Init call
		/// runs.
		/// </summary>
		private bool mFirstPass = true;

		#endregion

		#region Constructors

		public PayItemRecordDialog()
            : base()
		{

			// Sets only the button captions here; all work that needs the controller waits for
			// Init(controller).
			Init();

		}

		#endregion

		#region Methods

		public void Init(RecordDialogController controller)
		{
			// The first pass is detected by whether a controller has been stored yet, not by this
			// field's starting value.
			mFirstPass = (mRecordController == null);

			if (mFirstPass)
			{
				mRecordController = controller;
				// Bindings go through the stored controller, so they are created once and not
				// repeated on later Init calls.
				BindControls();
			}

			mJob = mRecordController.Job;

			ArrayList payItems = mRecordController.GetBusinessObjects();

			// The grid is built or refreshed only for a single pay item. With zero items, or for
			// example three items in a multi-edit, it is left unchanged.
			if (payItems != null && payItems.Count == 1)
			{
				Filter filter = new Filter();
				// Limits grid rows to those whose PayItemUID equals the single edited item's UID.
				// IsLiteral is set on the condition that AddCondition returns.
				filter.AddCondition("PayItemUID", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, this.FirstPayItem.UID).IsLiteral = true;

				if (mEarningRulesRegisterController == null)
				{
					mEarningRulesRegisterController = new RegisterController(mJob, this, CostItemFactory.GetFactory(), this.gridEarningRules, payItems, false);
					mEarningRulesRegisterController.InsertRequested += this.HandleInsertRequested;
					// The filter is applied before ResetItems so the first load contains only this
					// pay item's rules.
					mEarningRulesRegisterController.View.SetRawFilter(filter);
					mEarningRulesRegisterController.View.ResetItems();
					this.gridEarningRules.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", ColumnSortOrder.Ascending, true);
					this.ActionManager.AddActionConsumer(this, gridEarningRules.PrimaryView, mEarningRulesRegisterController);
					// Registers the grid's controller as an undo child so edits in the grid are
					// undone together with the record.
					mRecordController.UndoController.AddChildController(mEarningRulesRegisterController);
                    this.mEarningRulesRegisterController.GridControl.ViewLoaded += GridControl_ViewLoaded;
                    mEarningRulesRegisterController.DragHelper.ModifyDragAction += this.HandleModifyDragAction;
				}
				else
				{
					// The items are reloaded only when SetRawFilter returns true.
					if (mEarningRulesRegisterController.View.SetRawFilter(filter))
					{
						mEarningRulesRegisterController.View.ResetItems();
					}
					mEarningRulesRegisterController.RecordBusinessObjects = payItems;
				}
				mEarningRulesRegisterController.AllowNewItemRow = false;
			}
			// The grid is disabled in multi-edit mode even when it was not rebuilt during this
			// call.
			gridEarningRules.Enabled = !mRecordController.IsMultiEdit;
            // The handler also runs on later ViewLoaded events; calling it here hides the columns
            // on the view that is already loaded.
            GridControl_ViewLoaded(gridEarningRules.PrimaryView);

			SetupEarningsRulesTab();

			// These subscriptions run only on the first pass, and HDDispose
			// removes each handler once.
			if (mFirstPass)
			{
				// Every subscription is keyed to mJob as it stands on the first pass.
				PayItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandlePayItemsUpdated);
				PayItemBudgetItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleBudgetItemsChanged);
				ContractChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleContractChangeDetailsChanged);
				JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
			}

			RefreshNewButtonEnabled();
		}

		private void HandleModifyDragAction(object sender, DragEventArgs e, BusinessObjectFactory factory, BusinessObject source, BusinessObject destination)
		{
			// Every drag over the earning-rules grid gets no drop effect, so rows cannot be
			// dropped there.
			e.Effect = DragDropEffects.None;
		}

		private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			// Refreshes only when this dialog's own job reports a change to
			// IsOriginalBudgetEstablished; entries of other argument types are skipped by OfType.
			if (args.UpdatedArgsList
				.OfType<BusinessObjectUpdatedEventArgs>()
				.Any(e => Equals(mJob, e.UpdatedObject) && e.IsChanged("IsOriginalBudgetEstablished")))
			{
				RefreshNewButtonEnabled();
			}
		}

		private void RefreshNewButtonEnabled()
		{
			// Skips the work once the dialog is no longer alive. Off the GUI thread the method
			// queues itself and returns.
			if (this.IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshNewButtonEnabled));
				}
				else
				{
					// New stays enabled only until the job's original budget is established.
					btnNew.Enabled = !mJob.IsOriginalBudgetEstablished;
				}
			}
		}

        void GridControl_ViewLoaded(GridViewEx gridView)
        {
            CostItemGUIUtils.HideFilterByColumns(gridView);
            CostItemGUIUtils.HideWbsColumns(gridView);
            // This column is hidden on the primary view regardless of which view was passed in.
            gridEarningRules.PrimaryView.HideColumn("IsAutoInclude");
        }

        private void HandleInsertRequested(object sender, KeyEventArgs e)
		{
			// Runs the grid's Insert action only when the focused view has rows. Otherwise
			// e.Handled stays false and the key keeps its default handling.
			if (((GridView)gridEarningRules.FocusedView).RowCount > 0)
			{
				mEarningRulesRegisterController.DoAction("Insert");
				e.Handled = true;
			}
		}
		private void SetupEarningsRulesTab()
		{
			// IsHDDisposed is checked before queuing and IsDisposed after, because the queued call
			// can run after the dialog has closed.
			if (!this.IsHDDisposed)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(SetupEarningsRulesTab));
				}
				else
				{
					if (!this.IsDisposed)
					{
						bool visible = true;
						ArrayList payItems = mRecordController.GetBusinessObjects();
						if (payItems != null)
						{
							foreach (PayItem payItem in payItems)
							{
								// One time-and-expenses item is enough to hide the tab. For
								// example, two items with one of them time-and-expenses hides it.
								if (payItem.PaymentMethod.IsTimeAndExpenses)
								{
									visible = false;
									break;
								}
							}
						}

						tabPageEarningsDrivers.PageVisible = visible;
					}
				}
			}
		}



		#endregion

		#region Properties

		private PayItem FirstPayItem
		{
			get
			{
				ArrayList payItems = mRecordController.GetBusinessObjects();
				// Returns null when the controller has no business objects, or an empty list.
				return (payItems == null || payItems.Count <= 0) ? null : (PayItem)payItems[0];
			}
		}

		#endregion

		#region EventHandlers

		private void HandlePayItemsUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new Action<BusinessObjectsUpdatedEventArgs>(HandlePayItemsUpdated), e);
				}
				else
				{
					bool pymtMtdsUpdated = false;
					bool alertsUpdated = false;

					ArrayList payItems = mRecordController.GetBusinessObjects();
					if (payItems != null)
					{
						// The loop stops after the first entry for an edited item that sets either
						// flag. One entry can still set both flags.
						for (int i = 0; !pymtMtdsUpdated && !alertsUpdated && i < e.UpdatedArgsList.Count; i++)
						{
							BusinessObjectUpdatedEventArgs args = (BusinessObjectUpdatedEventArgs)e.UpdatedArgsList[i];
							// Only updates to pay items currently open in this dialog count.
							if (payItems.Contains(args.UpdatedObject))
							{
								if (!pymtMtdsUpdated)
								{
									if (args.Contains("PaymentMethodUID"))
									{
										pymtMtdsUpdated = true;
									}
								}

								if (!alertsUpdated)
								{
									if (args.Contains("AlertJobMin") ||
										args.Contains("AlertJobMax") ||
										args.Contains("AlertPriceMin") ||
										args.Contains("AlertPriceMax"))
									{
										alertsUpdated = true;
									}
								}
							}
						}
					}

					if (pymtMtdsUpdated)
					{
						// A change of payment method can change whether the earnings tab is shown.
						SetupEarningsRulesTab();
					}

					if (alertsUpdated)
					{
						// A change to any alert bound is shown by refreshing the bound controls.
						mRecordController.UpdateControls();
					}

				}
			}
		}

		private void HandleBudgetItemsChanged(BusinessObjectsChangedEventArgs args)
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new Action<BusinessObjectsChangedEventArgs>(HandleBudgetItemsChanged), args);
				}
				else
				{
					ArrayList payItems = mRecordController.GetBusinessObjects();

					// Checks whether a created budget item points to any edited pay item by
					// matching PayItemUID against each edited item's UID.
					bool payItemFound = args.CreatedArgsList
						.OfType<BusinessObjectCreatedEventArgs>()
						.Any(e =>
						{
							var budgetItem = e.CreatedObject as PayItemBudgetItem;
							return budgetItem != null && payItems.OfType<PayItem>().Any(payItem => payItem.UID == budgetItem.PayItemUID);
						});

					// Deleted items are searched only if no created item already matched.
					payItemFound = payItemFound || args.DeletedArgsList
						.OfType<BusinessObjectDeletedEventArgs>()
						.Any(e =>
						{
							var budgetItem = e.DeletedObject as PayItemBudgetItem;
							return budgetItem != null && payItems.OfType<PayItem>().Any(payItem => payItem.UID == budgetItem.PayItemUID);
						});

					// For example, deleting one budget item whose PayItemUID matches the second of
					// two edited items is enough to refresh the controls.
					if (payItemFound)
					{
						mRecordController.UpdateControls();
					}
				}
			}
		}

		private void HandleContractChangeDetailsChanged(BusinessObjectsChangedEventArgs args)
		{
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new Action<BusinessObjectsChangedEventArgs>(HandleContractChangeDetailsChanged), args);
				}
				else
				{
					ArrayList payItems = mRecordController.GetBusinessObjects();

					bool payItemFound = args.CreatedArgsList
						.OfType<BusinessObjectCreatedEventArgs>()
						.Any(e =>
						{
							var detail = e.CreatedObject as ContractChangeDetail;
							// A detail is linked to a pay item through its BudgetItem's
							// PayItemUID, not directly.
							return detail != null && payItems.OfType<PayItem>().Any(payItem => payItem.UID == detail.BudgetItem.PayItemUID);
						});

					// As with budget items, deletions are searched only when no creation matched.
					payItemFound = payItemFound || args.DeletedArgsList
						.OfType<BusinessObjectDeletedEventArgs>()
						.Any(e =>
						{
							var detail = e.DeletedObject as ContractChangeDetail;
							return detail != null && payItems.OfType<PayItem>().Any(payItem => payItem.UID == detail.BudgetItem.PayItemUID);
						});

					if (payItemFound)
					{
						mRecordController.UpdateControls();
					}
				}
			}
		}

		#endregion

		#region Methods

		private void Init()
		{

			// The captions come from the record controller's shared text fields, so they match
			// other record dialogs.
			btnNew.Text = RecordDialogController.mNewText;
			btnPrevious.Text = RecordDialogController.mPrevText;
			btnNext.Text = RecordDialogController.mNextText;

		}

		private void BindControls()
		{
			// Each call links a control to the named pay item property on the controller's
			// business objects.
			mRecordController.BindControlToProperty(txtbxLineID, "LineID");
			mRecordController.BindControlToProperty(txtbxPayItemId, "PayItemID");
			mRecordController.BindControlToProperty(txtbxDescription, "Description");
			mRecordController.BindControlToProperty(txtbxNotes, "Notes");
			mRecordController.BindControlToProperty(lkupUnitOfMeasure, "UnitOfMeasureUID");

			mRecordController.BindControlToProperty(txtbxPayQuantity, "OriginalPayQuantity");
			mRecordController.BindControlToProperty(txtbxUnitPrice, "UnitPrice");
			mRecordController.BindControlToProperty(txtbxTotalPrice, "TotalPrice");
			mRecordController.BindControlToProperty(txtbxForecastQuantity, "OriginalForecastQuantity");

			mRecordController.BindControlToProperty(txtbxAlertJobMin, "AlertJobMin");
			mRecordController.BindControlToProperty(txtbxAlertJobMax, "AlertJobMax");
			mRecordController.BindControlToProperty(txtbxAlertPriceMin, "AlertPriceMin");
			mRecordController.BindControlToProperty(txtbxAlertPriceMax, "AlertPriceMax");

			mRecordController.BindControlToProperty(lkupAlternate, "AlternateUID");
			mRecordController.BindControlToProperty(chkSuspend, "IsSuspendedByUser");

			mRecordController.BindControlToProperty(lkupAccount, "AccountUID");
			mRecordController.BindControlToProperty(lkupCurrency, "CurrencyUID");
			mRecordController.BindControlToProperty(lkupPaymentMethod, "PaymentMethodUID");

			// The three-argument form also passes the label that belongs to the user tag or
			// user-defined field.
			mRecordController.BindControlToProperty(lkupUserTag1, "UserTag1UID", lblUserTag1);
			mRecordController.BindControlToProperty(lkupUserTag2, "UserTag2UID", lblUserTag2);
			mRecordController.BindControlToProperty(lkupUserTag3, "UserTag3UID", lblUserTag3);
			mRecordController.BindControlToProperty(lkupUserTag4, "UserTag4UID", lblUserTag4);
			mRecordController.BindControlToProperty(lkupUserTag5, "UserTag5UID", lblUserTag5);
			mRecordController.BindControlToProperty(lkupUserTag6, "UserTag6UID", lblUserTag6);
			mRecordController.BindControlToProperty(lkupUserTag7, "UserTag7UID", lblUserTag7);
			mRecordController.BindControlToProperty(lkupUserTag8, "UserTag8UID", lblUserTag8);
			mRecordController.BindControlToProperty(lkupUserTag9, "UserTag9UID", lblUserTag9);
			mRecordController.BindControlToProperty(lkupUserTag10, "UserTag10UID", lblUserTag10);

			mRecordController.BindControlToProperty(txtUdf1, "UserDefined1", lblUdf1);
			mRecordController.BindControlToProperty(txtUdf2, "UserDefined2", lblUdf2);
			mRecordController.BindControlToProperty(txtUdf3, "UserDefined3", lblUdf3);
			mRecordController.BindControlToProperty(txtUdf4, "UserDefined4", lblUdf4);
			mRecordController.BindControlToProperty(txtUdf5, "UserDefined5", lblUdf5);
			mRecordController.BindControlToProperty(txtUdf6, "UserDefined6", lblUdf6);
			mRecordController.BindControlToProperty(txtUdf7, "UserDefined7", lblUdf7);
			mRecordController.BindControlToProperty(txtUdf8, "UserDefined8", lblUdf8);
			mRecordController.BindControlToProperty(txtUdf9, "UserDefined9", lblUdf9);
			mRecordController.BindControlToProperty(txtUdf10, "UserDefined10", lblUdf10);

			mRecordController.BindControlToProperty(chkbxProposalSubtotal, "ProposalSubtotal");
			mRecordController.BindControlToProperty(txtbxProposalDescription, "ProposalSubtotalDescription");

			mRecordController.BindControlToProperty(chkbxPriceLocked, "PriceLocked");
			mRecordController.BindControlToProperty(chkbxQuantityLocked, "QuantityLocked");
			mRecordController.BindControlToProperty(txtbxRoundingPrecision, "RoundingPrecision");

			mRecordController.BindControlToProperty(txtbxMarginPercentage, "Margin");
			// The variance and earnings figures are bound to labels, not to editable text boxes.
			mRecordController.BindControlToProperty(lblQtyVariance, "QtyVariance");
			mRecordController.BindControlToProperty(lblQtyVarianceGroup, "QtyVarianceGroup");
			mRecordController.BindControlToProperty(lblQtyVariancePercentage, "QtyVariancePercentage");

			mRecordController.BindControlToProperty(lblAssignedPercent, "AssignedEarningsPercent");
			mRecordController.BindControlToProperty(lblAssignedAmount, "AssignedEarningsAmount");
			mRecordController.BindControlToProperty(lblUnassignedPercent, "UnassignedEarningsPercent");
			mRecordController.BindControlToProperty(lblUnassignedAmount, "UnassignedEarningsAmount");
			mRecordController.BindControlToProperty(chkUseDefaultEarningsRules, "UseDefaultEarningsRules");
		}

		public override void HDDispose()
		{
		    // Removes the four handlers added on the first Init pass before the base class
		    // disposes the form.
		    PayItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandlePayItemsUpdated);
		    PayItemBudgetItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleBudgetItemsChanged);
		    ContractChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleContractChangeDetailsChanged);
		    JobFactory.GetFactory().BusinessObjectsUpdated -= HandleJobsUpdated;

		    base.HDDispose();
		}

    #endregion
  
  }
}
