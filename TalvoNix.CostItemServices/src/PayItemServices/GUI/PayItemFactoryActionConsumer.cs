/*
 * Adapts the generic business-object action handling to pay items. IsActionEnabled starts from the
 * base answer and mostly only turns actions off, except in its last switch, where the lock
 * toggles, insert and insert subordinate are recomputed from job and selection counts. Structural
 * edits are blocked once the original budget is established or inside a competitor register. In a
 * register, opening, deleting and pasting outside competitor columns are blocked as well. The
 * handlers warn before deleting pay items whose cost items are driven by a pay item, and they
 * route insert, insert subordinate and suspend toggling through the factory.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.GUI
{
  public class PayItemFactoryActionConsumer : BusinessObjectFactoryActionConsumer
  {
    public PayItemFactoryActionConsumer(PayItemFactory factory)
      : base(factory)
    {
    }

    public override bool IsActionEnabled(Action action, ActionEventArgs e)
    {
      bool enabled = base.IsActionEnabled(action, e);
      if (enabled)
      {
        // Direct cast, so any other EventArgs type throws InvalidCastException here.
        BusinessObjectActionEventArgs boae = (BusinessObjectActionEventArgs)e;
        CompetitorRegisterDialog register = boae.ParentForm as CompetitorRegisterDialog;
        if (boae.Job.IsOriginalBudgetEstablished || register != null)
        {
          // Paste is blocked only when a grid exists with block selection off. If the view or grid
          // is null the comparison is false, and paste is left alone.
          if (action.Identifier == Actions.EditNew.Identifier || 
               action.Identifier == Actions.EditCut.Identifier || 
              (action.Identifier == Actions.EditPaste.Identifier && boae.View?.GridControlEx?.IsBlockSelectEnabled == false) || 
               action.Identifier == Actions.ToggleSuspended.Identifier)
            enabled = false;
          else if (action.Identifier == Actions.EditDelete.Identifier &&
            (boae.IsEmptySelection || boae.SelectedObjects.OfType<PayItem>().Any(payItem => payItem.HasCurrentBudget)))
            enabled = false;
          else if (action.Identifier == Actions.Insert.Identifier || 
                   action.Identifier == Actions.InsertSubordinate.Identifier)
            enabled = false;
        }

        // Filter actions for Pay Item dialogs that do not allow full editing
        if (register != null)
        {
          // Paste is blocked here only when a column is focused and that column is not a
          // competitor pay item column.
          if (action.Identifier == Actions.EditOpen.Identifier ||
              action.Identifier == Actions.EditDelete.Identifier ||
              (action.Identifier == Actions.EditPaste.Identifier && boae.View?.FocusedColumn != null && !PayItem.IsCompetitorPayItemColumn(boae.View?.FocusedColumn.FieldName)))
            enabled = false;
        }

        // Filter actions for multiselection
        if (enabled)
        {
          // Reached only if nothing above disabled the action. The lock toggles need at least one
          // pay item in the job. Insert subordinate needs a selection in which every pay item
          // allows it, and insert needs exactly one selected object.
          switch (action.Identifier)
          {
            case Actions.ToggleSuspended.Identifier:
              if (boae.IsEmptySelection)
                enabled = false;
              break;
            case Actions.TogglePriceLocks.Identifier:
            case Actions.ToggleQuantityLocks.Identifier:
              enabled = PayItemFactory.GetFactory().GetBusinessObjectsCount(boae.Job) > 0;
              break;
            case Actions.InsertSubordinate.Identifier:
              enabled = boae.SelectedObjectCount > 0 && !boae.SelectedObjects.OfType<PayItem>().Any(pi => !pi.CanInsertSubordinate);
              break;
            case Actions.Insert.Identifier:
              enabled = boae.SelectedObjectCount == 1;
              break;
          }
        }
      }

      return enabled;
    }

    /// <summary>
    /// When showing a confirmation message for deleting a Pay Item with Post-Estimate CIs, inject the descendants first
    /// </summary>
    protected override void HandleActionDelete(object sender, BusinessObjectActionEventArgs e)
    {
      // The warning is skipped when the job's pay items are locked.
      if (!e.Job.PayItemLocked)
      {
        HashSet<PayItem> pis = new HashSet<PayItem>();

        // Collects the selection and all its descendants. The HashSet keeps an item reached twice,
        // such as a child selected together with its parent, from being checked twice.
        void addChildren(HashSet<PayItem> result, IEnumerable<PayItem> items)
        {
          foreach (PayItem i in items)
          {
            result.Add(i);
            addChildren(result, i.ChildPayItems);
          }
        }

        addChildren(pis, e.SelectedObjects.OfType<PayItem>());
        // Sorting by HiddenSort makes the scan follow that sort order.
        var orderObjects = pis.OrderBy(p => p.HiddenSort);

        // At most one confirmation is shown: the first cost item whose quantity driver is a pay
        // item triggers it, and both loops then stop.
        bool found = false;
        foreach (PayItem payItem in orderObjects)
        {
          foreach (CostItemServices.CostItem ci in payItem.CostItems)
          {
            if (ci.QuantityDriver.IsPayItem)
            {
              found = true;
              string msg = string.Format(UIContent.PayItemFactoryActionConsumerPromptResetQuantityDriver, "Superior CI");
              BusinessObjectManager.Instance.GetConfirmationFromUser("PayItemDeletedCostItemReset", msg, e.FirstObject, true, true, true);
              break;
            }
          }
          if (found)
          {
            break;
          }
        }
      }

      // The base delete runs in every case, after any confirmation.
      base.HandleActionDelete(sender, e);
    }

    private void HandleToggleSuspended(object sender, BusinessObjectActionEventArgs e)
    {
      if (!e.IsEmptySelection)
      {
        // A mixed selection is split so that each item flips: unsuspended items are set to
        // suspended and suspended ones are cleared, in two separate factory calls.
        var notSuspendedItems = e.SelectedObjects.OfType<PayItem>().Where(x => !x.IsSuspended).ToArray();
        var suspendedItems= e.SelectedObjects.OfType<PayItem>().Where(x => x.IsSuspended).ToArray();

        bool suspended;
        if (notSuspendedItems.Any())
          mFactory.ProcessDataColumnEvent(new ArrayList(notSuspendedItems.ToArray()), "IsSuspendedByUser", true, InputSource.Either, out suspended);
        if (suspendedItems.Any())
          mFactory.ProcessDataColumnEvent(new ArrayList(suspendedItems.ToArray()), "IsSuspendedByUser", false, InputSource.Either, out suspended);
      }
    }

    private void HandleInsert(object sender, BusinessObjectActionEventArgs e)
    {
      PayItem payItem = e.FirstObject as PayItem;
      if (payItem != null)
      {
        // The job and the first selected pay item are passed to the factory's InsertPayItem work;
        // a returned item is then selected.
        PayItem newItem = (PayItem)BusinessObjectFactory.RequestWork(e.JobArray, PayItemFactory.GetFactory(),
          "InsertPayItem", true, false, "Insert Pay Item", new object[] { e.Job, payItem });
        if (newItem != null)
          e.Controller.SelectBusinessObjects(new ArrayList { newItem }, true, true);
      }
    }
    private void HandleInsertSubordinate(object sender, BusinessObjectActionEventArgs e)
    {
      if (e.IsEmptySelection)
        return;

      // Nothing is created unless GetBranchDecision returns true for the selected pay items.
      if (((PayItemFactory) this.mFactory).GetBranchDecision(e.SelectedObjects.OfType<PayItem>().ToArray()))
      {
        var names = string.Join(", ",
                                e.SelectedObjects.OfType<PayItem>().Select(p => BusinessObjectFactory.ConstructLogDescriptor(p)).ToArray());
        // The log entry lists the descriptors of the selected pay items, joined with commas.
        string logEntryText = BusinessObjectFactory.ConstructFormattedLogEntry(((object) mFactory).ToString(), names.ToString(),
                                                                          "Insert Subordinate", null, null);
        ArrayList createdPayItems = (ArrayList) BusinessObjectFactory.RequestWork(e.JobArray, mFactory, "CreateSubordinates", true, false, logEntryText,
                                           new object[] { e.SelectedObjects });
        if (createdPayItems != null && createdPayItems.Count > 0 && e.Controller != null)
          e.Controller.SelectBusinessObjects(createdPayItems, true, true);
      }
    }
  }
}
