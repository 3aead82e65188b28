/*
 * Works out which actions are enabled for selected account cost item utilization rows and carries
 * out the open, insert, insert-subordinate and job-tracking actions for them. IsActionEnabled
 * starts from the base result and changes it only for actions that belong to this consumer type.
 * The insert handlers ask CostItemFactory for new cost items, give each new item the account of
 * the selected row, and then reload an AccountUtilizationRegisterDialog host. The static
 * OpenJobTrackingRecord finds the progress item factory by its type name and calls GetProgressItem
 * through reflection. AccountUtilizationFactoryConsumer calls the same method.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.GUI
{
    public class AccountCostItemUtilizationFactoryConsumer : BusinessObjectFactoryActionConsumer
    {
        public AccountCostItemUtilizationFactoryConsumer(AccountCostItemUtilizationFactory factory)
            : base(factory)
        { }

        public override bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            var args = (BusinessObjectActionEventArgs)e;

            bool isEnabled = base.IsActionEnabled(action, e);

            // Actions owned by other consumer types keep the base result unchanged.
            if (action.TypeOfConsumer == GetType())
            {
                // An empty selection disables every action of this consumer, so the later branches
                // can rely on at least one selected object being present.
                if (args.IsEmptySelection)
                {
                    isEnabled = false;
                }
                else if (action.Identifier == "OpenJobTrackingRecord")
                {
                    // Job tracking depends only on the job's setting, whatever the number of
                    // selected rows.
                    isEnabled = args.Job.IsJobTrackingActive;
                }
                else if (args.SelectedObjects.Count == 1)
                {
                    // Every selected object is assumed to be an AccountCostItemUtilization,
                    // because the cast throws otherwise.
                    AccountCostItemUtilization item = (AccountCostItemUtilization)args.FirstObject;
                    // With one row selected, Insert and InsertSubordinate follow the flags of that
                    // row's cost item, and other actions keep the base result.
                    if (action.Identifier == "Insert")
                    {
                        isEnabled = item.CostItem.CanInsertBefore;
                    }
                    else if (action.Identifier == "InsertSubordinate")
                    {
                        isEnabled = item.CostItem.CanInsertSubordinate;
                    }
                }
                else if (action.Identifier == "InsertSubordinate")
                {
                    // With several rows selected, InsertSubordinate is enabled only if every cost
                    // item allows it, and the first one that does not disables it and stops the
                    // loop. Insert with several rows keeps the base result.
                    foreach (AccountCostItemUtilization item in args.SelectedObjects)
                    {
                        if (!item.CostItem.CanInsertSubordinate)
                        {
                            isEnabled = false;
                            break;
                        }
                    }
                }
            }

            return isEnabled;
        }

        /// <summary>
        /// A single selected finance cost item opens the job's cash flow dialog in place of the
        /// usual record dialog, and the return keeps the base handler from also opening one.
        /// </summary>
        protected override void HandleActionOpen(object sender, BusinessObjectActionEventArgs e)
        {
            if (e.SelectedObjectCount == 1)
            {
                if (e.SelectedObjects[0] is AccountCostItemUtilization item && item.CostItem is FinanceCostItem)
                {
                    JobFactory.GetFactory().GetCashFlowController().ShowDialogFromRegister(e.Job);
                    return;
                }
            }

            base.HandleActionOpen(sender, e);
        }

        private void HandleInsert(object sender, BusinessObjectActionEventArgs e)
        {
            if (e.FirstObject is AccountCostItemUtilization accountCostItem)
            {
                // The selected row's cost item is passed as the argument to the factory's
                // InsertCostItem work request.
                CostItem newCostItem =
                    (CostItem)BusinessObjectFactory.RequestWork(e.JobArray, CostItemFactory.GetFactory(), "InsertCostItem", true, false, "Insert Cost Item", new object[] { accountCostItem.CostItem });
                // A null result means no item was created, so no account is defaulted and nothing
                // is refreshed.
                if (newCostItem != null)
                {
                    // The new cost item takes the account of the row it was inserted relative to.
                    BusinessObjectRequestManager.RequestWorkOnProperty(e.JobArray, newCostItem, "DefaultAccountUID", accountCostItem.AccountUID);
                    Refresh(e, accountCostItem.AccountUtilization, new ArrayList { newCostItem });
                }
            }
        }

        private void HandleInsertSubordinate(object sender, BusinessObjectActionEventArgs e)
        {
            if (e.IsEmptySelection)
            {
                return;
            }

            // The cast throws if any selected object is not an AccountCostItemUtilization.
            var accountCostItems = e.SelectedObjects.Cast<AccountCostItemUtilization>().ToList();
            var costItems = new ArrayList(accountCostItems.Select(aci => aci.CostItem).ToList());

            // This repeats the enable rule from IsActionEnabled: if any item disallows
            // subordinates, the handler returns without doing anything.
            foreach (CostItem costItem in costItems)
            {
                if (!costItem.CanInsertSubordinate)
                {
                    return;
                }
            }

            // Subordinates are created only when the branch decision for the whole set of cost
            // items returns true.
            bool isBranch = CostItemFactory.GetFactory().GetBranchDecision(costItems, false);

            if (isBranch)
            {
                // This builds a comma-separated descriptor list. For three items it first gives
                // "A, B, C, " and the Remove below trims the last two characters to "A, B, C". The
                // selection is known to be non-empty here, so the Remove is always given a valid
                // range.
                var sb = new StringBuilder();
                for (int i = 0; i < costItems.Count; i++)
                {
                    sb.Append(BusinessObjectFactory.ConstructLogDescriptor((CostItem)costItems[i])).Append(", ");
                }
                sb.Remove(sb.Length - 2, 2);

                // The formatted entry built from the factory name, the descriptors and "Insert
                // Subordinate" is used as the action name of the work request.
                string actionName = BusinessObjectFactory.ConstructFormattedLogEntry(CostItemFactory.GetFactory().ToString(), sb.ToString(), "Insert Subordinate");
                var newCostItems = (ArrayList)BusinessObjectFactory.RequestWork(e.JobArray, CostItemFactory.GetFactory(), "CreateSubordinates", true, false, actionName, new object[] { costItems });
                if (newCostItems == null)
                {
                    return;
                }
                // All new items get the first selected row's account, even when the selection
                // spans several accounts.
                foreach (CostItem newCostItem in newCostItems)
                {
                    // default the account uid to the parent's account uid
                    BusinessObjectRequestManager.RequestWorkOnProperty(e.JobArray, newCostItem, "DefaultAccountUID", accountCostItems.First().AccountUID);
                }

                // The first selected row's utilization is passed along for the refresh.
                Refresh(e, accountCostItems.First().AccountUtilization, newCostItems);
            }
        }

        /// <summary>
        /// Opens the job tracking record for the cost item of each selected row, one after another.
        /// </summary>
        private void HandleOpenJobTrackingRecord(object sender, BusinessObjectActionEventArgs e)
        {
            // handle each of the objects, but there should only be one anyways
            foreach (AccountCostItemUtilization accountCostItem in e.SelectedObjects)
            {
                OpenJobTrackingRecord(e.Job, accountCostItem.CostItem);
            }
        }

        /// <summary>
        /// The factory is looked up by its full type name string, and GetProgressItem(Job,
        /// ITrackable) is found and invoked through reflection.
        /// </summary>
        public static void OpenJobTrackingRecord(Job job, ITrackable trackable)
        {
            // search the ProgressItem factory for corresponding progress item and if one exists, show it.
            BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactoryByTypeName("TalvoNix.JobProgressServices.ProgressItemFactory");
            BusinessObject progressItem = (BusinessObject)
                factory.GetType().GetMethod("GetProgressItem", new Type[] { typeof(Job), typeof(ITrackable) }).Invoke(factory, new object[] { job, trackable });
            // When no matching progress item is returned, no dialog is shown.
            if (progressItem != null)
            {
                DialogManager.Instance.ShowRecordDialog(job, new ArrayList { progressItem }, true, false);
            }
        }

        /// <summary>
        /// Does nothing unless the parent form is an AccountUtilizationRegisterDialog, in which
        /// case that whole form reloads its data.
        /// </summary>
        private void Refresh(BusinessObjectActionEventArgs e, AccountUtilization accountUtilization, ArrayList costItemsToSelect)
        {
            // in case the form is the tree form, the tree only contains roots.  So refreshing is needed each time a subordinate is inserted
            if (e.ParentForm is AccountUtilizationRegisterDialog form)
            {
                form.RefreshData();
            }
        }
    }
}
