/*
 * Record dialog for a pay item candidate. Init binds form controls to named properties through a
 * RecordDialogController, disables the alternate and suspend controls, and subscribes to two
 * controller events. When the controller asks for a new object, the handler finds an existing
 * change through the candidates' budget-item details and requests an InsertPayItem work item for
 * it. It then pushes a matching undo request and returns the new pay item. The earnings-drivers
 * tab is removed whenever the form becomes visible, and both event handlers are detached when the
 * controller reports the form is about to close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using System.Linq;

namespace TalvoNix.PayItemServices.Budget.GUI
{
  public class PayItemCandidateRecordDialog : PayItemRecordForm, IRecordDialog
  {
    /// <summary>
    /// Controller, job and job array, all taken from the controller in Init and used by the
    /// new-object handler.
    /// </summary>
    private RecordDialogController mRecordController;
    private Job mJob;
    private Job[] mJobArray;

    public PayItemCandidateRecordDialog()
    {
      this.Icon = TalvoNix.UserInterface.Utility.GetAppIcon();
    }
    protected override void OnVisibleChanged(EventArgs e)
    {
      base.OnVisibleChanged(e);
      if (Visible)
      {
        // Runs on every change to visible, not only the first.
        tabControlPayItemRecord.TabPages.Remove(tabPageEarningsDrivers);
      }
    }

    #region IRecordDialog Members

    /// <summary>
    /// initializes mRecordController and binds all the controls to the business object
    /// </summary>
    public void Init(RecordDialogController controller)
    {
      // The controller must be stored before the bindings below, which all go through it.
      mRecordController = controller;
      mJob = controller.Job;
      mJobArray = controller.JobArray;

      //Main Data
      mRecordController.BindControlToProperty(txtbxLineID, "LineID");
      mRecordController.BindControlToProperty(txtbxPayItemId, "PayItemID");
      mRecordController.BindControlToProperty(txtbxDescription, "Description");
      mRecordController.BindControlToProperty(txtbxNotes, "Notes");
      mRecordController.BindControlToProperty(lkupUnitOfMeasure, "UnitOfMeasureUID");
      // Quantity boxes bind to the Original* properties rather than to current quantities.
      mRecordController.BindControlToProperty(txtbxPayQuantity, "OriginalPayQuantity");
      mRecordController.BindControlToProperty(txtbxUnitPrice, "UnitPrice");
      mRecordController.BindControlToProperty(txtbxTotalPrice, "TotalPrice");
      mRecordController.BindControlToProperty(txtbxForecastQuantity, "OriginalForecastQuantity");

      //Alert settings
      mRecordController.BindControlToProperty(txtbxAlertJobMin, "AlertJobMin");
      mRecordController.BindControlToProperty(txtbxAlertJobMax, "AlertJobMax");
      mRecordController.BindControlToProperty(txtbxAlertPriceMin, "AlertPriceMin");
      mRecordController.BindControlToProperty(txtbxAlertPriceMax, "AlertPriceMax");
     
      //General Settigns
      SetControlEnabled(lkupAlternate, false);
      lkupAlternate.Properties.NullText = UIContent.AlternateBaseCode;
      SetControlEnabled(chkSuspend, false);
      mRecordController.BindControlToProperty(lkupAccount, "AccountUID");
      mRecordController.BindControlToProperty(lkupCurrency, "CurrencyUID");
      mRecordController.BindControlToProperty(lkupPaymentMethod, "PaymentMethodUID");

      //User Tags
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

      //User Defined  Fields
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

      //Proposal Subtotal
      mRecordController.BindControlToProperty(chkbxProposalSubtotal, "ProposalSubtotal");       
      mRecordController.BindControlToProperty(txtbxProposalDescription, "ProposalSubtotalDescription");
      mRecordController.BindControlToProperty(chkbxPriceLocked, "PriceLocked");
      mRecordController.BindControlToProperty(chkbxQuantityLocked, "QuantityLocked");
      mRecordController.BindControlToProperty(txtbxRoundingPrecision, "RoundingPrecision");
      mRecordController.BindControlToProperty(txtbxMarginPercentage, "Margin");
      // Variance values are bound to labels, so they display without being editable.
      mRecordController.BindControlToProperty(lblQtyVariance, "QtyVariance");
      mRecordController.BindControlToProperty(lblQtyVarianceGroup, "QtyVarianceGroup");
      mRecordController.BindControlToProperty(lblQtyVariancePercentage, "QtyVariancePercentage");

      // Removing before adding leaves exactly one subscription if Init runs again on the same
      // controller; removing a handler that was never added does nothing.
      mRecordController.FormAboutToClose -= this.HandleFormAboutToClose;
      mRecordController.NewBusinessObjectRequest -= HandleNewBusinessObjectRequest;

      mRecordController.FormAboutToClose += this.HandleFormAboutToClose;
      mRecordController.NewBusinessObjectRequest += HandleNewBusinessObjectRequest;
    }

    TalvoNix.JobServices.BusinessObject HandleNewBusinessObjectRequest(RecordDialogController sender)
    {
      // Takes the controller's PayItemCandidate objects and their non-null BudgetItem values, then
      // flattens their Details. It keeps details with IsPayItemOwner and takes the first one's
      // Change, or null if there is none.
      Change existingChange = mRecordController.GetBusinessObjects().OfType<PayItemCandidate>().Select(pi => pi.BudgetItem).Where(bi => bi != null).SelectMany(bi => bi.Details).Where(d => d.IsPayItemOwner).Select(d => d.Change).FirstOrDefault();
      // Without an existing change, no pay item is created and null is returned.
      if (existingChange != null)
      {
        // The result is cast directly, so a non-null result of another type would throw.
        ContractChangeDetail budget =
            (ContractChangeDetail) BusinessObjectRequestManager.RequestWork(mJobArray, ContractChangeDetailFactory.GetFactory(), "InsertPayItem",
                                        "Adding new Pay Item", new object[] { mJob, existingChange });


        // A null work result also ends with null.
        if (budget != null)
        {
          IPayItem newPayItem = budget.BudgetItem.CurrentPayItem;
          // The undo request targets UndoInsertPayItem with the new detail's UID, and its
          // description formats newPayItem through its ToString.
          IRequest undoRequest =
            BusinessObjectRequestManager.CreateWorkRequest(mJobArray, mJobArray, ContractChangeDetailFactory.GetFactory(), "UndoInsertPayItem", false, true, false, false, string.Format("Undo Add {0}", newPayItem), mJob, budget.UID);

          // Pushed only after a successful insert, so undo history matches what was created.
          mRecordController.UndoController.Push(undoRequest);
          // The as cast yields null when the pay item is not a BusinessObject.
          return newPayItem as TalvoNix.JobServices.BusinessObject;
        }
      }

      return null;
    }

    private void HandleFormAboutToClose(object sender, EventArgs e)
    {
      // Detaching both handlers stops the controller from calling into this form after it closes.
      mRecordController.FormAboutToClose -= this.HandleFormAboutToClose;
      mRecordController.NewBusinessObjectRequest -= HandleNewBusinessObjectRequest;
    }

    public override void HDDispose()
    {
      base.HDDispose();
    }

    #endregion
  }
}
