/*
 * Backs the record dialog for a single budget / contract change: it binds the change's fields to
 * controls and hosts two detail grids, one for budget change details and one for contract change
 * details. Init is called for each record set the controller supplies. It moves the job's
 * change-updated subscription to the current job and sets up the detail grid controllers once,
 * then refilters them to the current change on later calls. Read-only rules for inserting rows,
 * new-row visibility and cancel support all come from the change's status and type, and they are
 * refreshed whenever those properties change. The Approve, Reject and Revise handlers each run a
 * work request and push a linked inverse request onto the undo stack.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;

using DevExpress.XtraGrid.Columns;

using TalvoNix.ActiveDirectoryServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices;
using TalvoNix.UserInterface;

using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.PayItemServices.Budget.GUI
{
	public class BudgetAndContractChangesRecordDialog : BudgetAndContractChangesRecordForm, IRecordDialog
	{
		JobServices.Job mJob;
		/// <summary>
		/// Single-element array holding mJob, reused as the job list in every work request this
		/// dialog builds.
		/// </summary>
		JobServices.Job[] mJobArray;
		RecordDialogController mRecordController;
		/// <summary>
		/// Guards the one-time control bindings and caption handler in Init, so calling Init again
		/// does not bind or subscribe twice.
		/// </summary>
		bool mIsFirstTime = true;
		
		RegisterController mBudgetDetailsController;
		RegisterController mContractDetailsController;

		private static object[] mEmptyObjectArray = new object[0];

		public void Init(RecordDialogController controller)
		{
			// Unsubscribing from the previous job first means re-initialising with another job
			// leaves no handler on the old job.
			if (mJob != null)
			{
				ChangeFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleChangesUpdated);
			}
			mJob = controller.Job;
			mJobArray = new[] { mJob };
			mRecordController = controller;

			ChangeFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleChangesUpdated);

			ArrayList records = controller.GetBusinessObjects();
			// With no records, Init returns here and skips the bindings and the read-only refresh
			// below.
			if (records.Count == 0)
			{
				return;
			}
			if (records.Count == 1)
			{
				// The detail controllers are built only on the first single-record Init; later
				// calls just refilter them by ChangeUID to the current change.
				if (mBudgetDetailsController == null)
				{
					mBudgetDetailsController = new RegisterController(mJob, this, BudgetChangeDetailFactory.GetFactory(), gridBudgetDetails, records, false, "ChangeUID", Change.UID);
					mBudgetDetailsController.AddBusinessObjectReadOnlyHandler(HandleIsBusinessObjectReadOnly);
					mRecordController.UndoController.AddChildController(mBudgetDetailsController);

					// On a new row only the insert column stays editable. For example, when the
					// change's budget items are accounts, every budget detail column except
					// AccountUID is read-only until the row is inserted.
					var insertColumnName = ((Change)records[0]).BudgetItemsAreAccounts ? "AccountUID" : "CostItemUID";
					gridBudgetDetails.ReadOnlyWhenInsertColumns = gridBudgetDetails.PrimaryView.Columns.OfType<GridColumn>().Select(gc => gc.FieldName).Where(name => name != insertColumnName).ToArray();
					gridBudgetDetails.PrimaryView.EnableHiddenSortColumn("HiddenSort", insertColumnName, DevExpress.Data.ColumnSortOrder.Ascending);
				}
				else
				{
					mBudgetDetailsController.SetDefaultFilter("ChangeUID", Change);
				}
				if (mContractDetailsController == null)
				{
					mContractDetailsController = new RegisterController(mJob, this, ContractChangeDetailFactory.GetFactory(), gridContractDetails, records, false, "ChangeUID", Change.UID);
					mContractDetailsController.AddBusinessObjectReadOnlyHandler(HandleIsBusinessObjectReadOnly);
					mRecordController.UndoController.AddChildController(mContractDetailsController);

					// In the contract grid, a new row can only set BudgetItemUID; all other
					// columns are read-only until it is inserted.
					gridContractDetails.ReadOnlyWhenInsertColumns = gridContractDetails.PrimaryView.Columns.OfType<GridColumn>().Select(gc => gc.FieldName).Where(name => name != "BudgetItemUID").ToArray();
					gridContractDetails.PrimaryView.EnableHiddenSortColumn("HiddenSort", "PositionCode", DevExpress.Data.ColumnSortOrder.Descending, true);
				}
				else
				{
					mContractDetailsController.SetDefaultFilter("ChangeUID", Change);
				}
			}

			if (mIsFirstTime)
			{
				mRecordController.BindControlToProperty(lblChangeID, "ChangeID");
				mRecordController.BindControlToProperty(txtDescription, "Description");
				mRecordController.BindControlToProperty(lblChangeStatus, "ChangeStatus");
				mRecordController.BindControlToProperty(cmbChangeType, "ChangeType");
				mRecordController.BindControlToProperty(lblApprovedBy, "ApprovedBy");
				mRecordController.BindControlToProperty(lblApprovedDate, "ApprovedDate");
				mRecordController.BindControlToProperty(lblCreateDate, "CreateDate");
				mRecordController.BindControlToProperty(lkupTag1, "UserTag1UID", lblTag1Caption);
				mRecordController.BindControlToProperty(lkupTag2, "UserTag2UID", lblTag2Caption);
				mRecordController.BindControlToProperty(lkupTag3, "UserTag3UID", lblTag3Caption);
				mRecordController.BindControlToProperty(txtNote, "Note");
				mRecordController.BindControlToProperty(lblNetBudgetChange, "NetBudgetChange");
				mRecordController.BindControlToProperty(lblNetContractChange, "NetContractChange");
				mRecordController.BindControlToProperty(lblNetMHChange, "NetManHourChange");
				mRecordController.BindControlToProperty(lblCurrency, "DisplayedCurrencyName");
				mRecordController.BindControlToProperty(txtUdf1, "UserDefined1", lblUdf1Caption);
				mRecordController.BindControlToProperty(txtUdf2, "UserDefined2", lblUdf2Caption);
				mRecordController.BindControlToProperty(txtUdf3, "UserDefined3", lblUdf3Caption);

				mCaptionController.CustomizeFormCaption += HandleCustomizeFormCaption;
				
				mIsFirstTime = false;
			}

			RefreshReadOnlyColumns();
			UpdateNetChangeToolTips();
		}

		
		string HandleCustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
		{
			if (mJob != null)
			{
				return CaptionController.AddJobInfoToCaption(DefaultFormCaptions.BudgetAndContractChangesRecordDialog, mJob.ReadableCode, mJob.Description);
			}

			return null;
		}

		/// <summary>
		/// Adjusts only the new-item row, for which businessObject is null. A value that is already
		/// read-only is kept, and with no current change everything is read-only.
		/// </summary>
		void HandleIsBusinessObjectReadOnly(BusinessObject businessObject, ColumnInfo info, ref bool readOnly)
		{
			// Only inserting rows is potentially read only, not editing existing rows.
			if (businessObject == null)
			{
				if (readOnly)
				{
					return;
				}
				if (Change == null)
				{
					readOnly = true;
					return;
				}
				if (info.mColumnName == "BudgetItemUID")
				{
					// BudgetItemUID is editable on a new row only for a pending contract or
					// contract unit price change. An approved contract change, or a pending change
					// of any other type, makes it read-only.
					readOnly = Change.IsRejected || Change.IsApproved || !(Change.IsContractChange || Change.IsContractUnitPriceChange);
				}
				else if (info.mColumnName == "CostItemUID")
				{
					// CostItemUID stays editable on a new row while the change is neither approved
					// nor rejected; other columns keep the incoming value.
					readOnly = Change.IsRejected || Change.IsApproved;
				}
			}
		}

		/// <summary>
		/// Re-reads the controller's records on every access and yields the first one as a Change,
		/// or null when there are no records or the first is not a Change.
		/// </summary>
		Change Change
		{
			get
			{
				ArrayList records = mRecordController.GetBusinessObjects();
				if (records.Count == 0)
				{
					return null;
				}
				else
				{
					return records[0] as Change;
				}
			}
		}

		void HandleChangesUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			// Keeps only updates to the current change. The query is lazy, so each Any below
			// re-evaluates it.
			var relevantChangedArgs = args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(e => e.UpdatedObject == Change)
				.Select(e => new
				{
					IsRefreshReadOnlyColumns = e.IsChanged("ChangeTypeId", "ChangeStatusId", "IsPayItemOwner"),
					IsUpdateCurrencyDependentColumns = e.IsChanged("CurrencyUID")
				});

			if (relevantChangedArgs.Any(y => y.IsRefreshReadOnlyColumns))
			{
				// BeginInvoke in case we're on a background thread
				GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshReadOnlyColumns));
			}

			if (relevantChangedArgs.Any(y => y.IsUpdateCurrencyDependentColumns))
			{
				// A currency change only affects the currency name and the two money totals, so
				// just those controls are redrawn.
				mRecordController.UpdateControls(true, "DisplayedCurrencyName", "NetBudgetChange", "NetContractChange");
			}
		}

		private void RefreshReadOnlyColumns()
		{
			// Skipped once the dialog is no longer alive. Off the GUI thread the call re-posts
			// itself and returns, so the grid work always runs on the GUI thread.
			if (IsAlive)
			{
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshReadOnlyColumns));
					return;
				}
			
				gridBudgetDetails.UpdateReadOnlyColumns();
				// When Change is null grayOutRow is true, and the || below short-circuits before
				// Change is dereferenced.
				bool grayOutRow = Change == null || Change.IsApproved || Change.IsRejected;
				// The budget grid hides its new-item row for a missing, approved or rejected
				// change and for contract unit price changes.
				gridBudgetDetails.PrimaryView.OptionsView.NewItemRowPosition = grayOutRow || Change.IsContractUnitPriceChange ? NewItemRowPosition.None : NewItemRowPosition.Bottom;

				gridContractDetails.UpdateReadOnlyColumns();
				// The contract grid shows its new-item row only for pending contract or contract
				// unit price changes.
				gridContractDetails.PrimaryView.OptionsView.NewItemRowPosition = grayOutRow || (!Change.IsContractChange && !Change.IsContractUnitPriceChange) ? NewItemRowPosition.None : NewItemRowPosition.Bottom;

				// Cancel is allowed on any existing record, but on a new record only while there
				// is a change that is neither approved nor rejected.
				mRecordController.IsCancelSupported = !mRecordController.IsNew || Change != null && !Change.IsApproved && !Change.IsRejected;
			}
		}

		private void UpdateNetChangeToolTips()
		{
		}

		/// <summary>
		/// Detaches the read-only handlers and the job subscription before the base disposal.
		/// </summary>
		public override void HDDispose()
		{
			if (mContractDetailsController != null)
			{
				mContractDetailsController.RemoveBusinessObjectReadOnlyHandler(HandleIsBusinessObjectReadOnly);
			}
			if (mBudgetDetailsController != null)
			{
				mBudgetDetailsController.RemoveBusinessObjectReadOnlyHandler(HandleIsBusinessObjectReadOnly);
			}

			ChangeFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleChangesUpdated);

			base.HDDispose();
		}

		public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
		{
			// Can only narrow what the base allows. Every action is disabled unless exactly one
			// record is shown, and the approve, revise, reject and new-pay-item actions also need
			// the change's matching Can flag.
			bool enabled = base.IsActionEnabled(action, e);
			if (enabled)
			{
				if (mRecordController.GetBusinessObjects().Count != 1 ||
					(e.Action.Identifier == "EditApprove" && !Change.CanApprove) ||
					(e.Action.Identifier == "EditRevise" && !Change.CanRevise) ||
					(e.Action.Identifier == "EditReject" && !Change.CanReject) ||
					(e.Action.Identifier == "EditNewPayItem" && !Change.CanCreatePayItem))
				{
					enabled = false;
				}
			}
			return enabled;
		}
		
		private void HandleApprove(object sender, EventArgs e)
		{
			if (Change.CanApprove && Change.VerifyCanApprove())
			{
				// Both requests are built before running: the Revise request is the inverse and is
				// linked through UndoOfRequestUID. The approve runs first, and its inverse is
				// pushed only after it.
				IRequest approveRequestToUndo = BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
					Change, "Approve", false, true, false, false, "Approve Budget / Contract Changes");

				IRequest undoRequest = BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
					Change, "Revise", false, true, false, false, "Undo Approve Budget / Contract Changes");

				((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = approveRequestToUndo.UID;

				BusinessObjectFactory.RequestWorkCommon(approveRequestToUndo);
				mRecordController.UndoController.Push(undoRequest);
			}
		}

		private void HandleReject(object sender, EventArgs e)
		{
			if (Change.CanReject)
			{
				// Same pattern as HandleApprove, with Revise as the undo of Reject.
				IRequest rejectRequestToUndo = BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
					Change, "Reject", false, true, false, false, "Reject Budget / Contract Changes");

				IRequest undoRequest = BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
					Change, "Revise", false, true, false, false, "Undo Reject Budget / Contract Changes");

				((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = rejectRequestToUndo.UID;

				BusinessObjectFactory.RequestWorkCommon(rejectRequestToUndo);
				mRecordController.UndoController.Push(undoRequest);
			}
		}

		private void HandleRevise(object sender, EventArgs e)
		{
			if (Change.CanRevise && Change.VerifyCanRevise())
			{
				// The current state is captured before the revise runs. The undo then rejects
				// again or re-approves with the original approval date and approver, falling back
				// to the current user's display name when ApprovedBy is null.
				bool isRejected = Change.IsRejected;
				DateTime approvedDate = Change.ApprovedDate;
				string approvedBy = Change.ApprovedBy ?? DirectoryEntryInfo.CurrentUserNameForDisplay;
				IRequest reviseRequestToUndo = BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
					Change, "Revise", false, true, false, false, "Undo Approve Budget / Contract Changes");

				string methodName = isRejected ? "Reject" : "Approve";
				IRequest undoRequest = isRejected ?
					BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
						Change, methodName, false, true, false, false, "Approve Budget / Contract Changes") :
					BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
						Change, methodName, false, true, false, false, "Approve Budget / Contract Changes", approvedDate, approvedBy);

				((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = reviseRequestToUndo.UID;

				BusinessObjectFactory.RequestWorkCommon(reviseRequestToUndo);
				mRecordController.UndoController.Push(undoRequest);
			}
		}

		private void HandleNewPayItem(object sender, EventArgs e)
		{
			// A null result means no detail was inserted, and nothing is pushed. Otherwise the
			// undo removes the inserted detail by its UID, and the new pay item's dialog opens
			// only when the detail's budget item has a current pay item.
			ContractChangeDetail detail = (ContractChangeDetail)BusinessObjectRequestManager.RequestWork(mJobArray, ContractChangeDetailFactory.GetFactory(), "InsertPayItem", "Adding new Pay Item", mJob, Change);
			if (detail != null)
			{
				IPayItem payItem = detail.BudgetItem.CurrentPayItem;
				IRequest undoRequest = BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray,
					ContractChangeDetailFactory.GetFactory(), "UndoInsertPayItem", false, true, false, false,
					string.Format("Undo Add {0}", payItem), mJob, detail.UID);
				mRecordController.UndoController.Push(undoRequest);
				if (payItem != null)
				{
					DialogManager.Instance.ShowRecordDialog(mJob, new ArrayList { payItem }, true, true);
				}
			}
		}
	}
}
