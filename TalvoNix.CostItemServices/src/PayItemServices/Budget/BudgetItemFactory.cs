/*
 * Creates and deletes a job's original budget by building or removing cost-item, pay-item and
 * account budget items and keeping the job's IsOriginalBudgetEstablished flag in step. The public
 * Establish and Delete methods run on the caller's thread: they take a per-job task lock, check
 * preconditions, then hand the heavy work to the business-object thread through
 * BusinessObjectRequestManager by method name. Only after that work reports true is the job flag
 * changed, in a second request over BidMaster.JobArray. A per-job set records deletions in
 * progress so that re-entrant deletes for the same job are skipped and other code can ask whether
 * one is running. Removal of a job's cost details also triggers an unconditional budget delete
 * through an event handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.Budget
{
    /// <summary>
    /// Singleton factory; it never builds BudgetItem objects itself, since both create overrides
    /// return null, and only coordinates the concrete budget item factories.
    /// </summary>
    public class BudgetItemFactory : BusinessObjectFactory, ILockedFactory, ICloudObsoleteFactory
    {
        /// <summary>
        /// Built during static initialisation, so the constructor's event subscription exists as
        /// soon as the type is first used.
        /// </summary>
        static private readonly BudgetItemFactory mInstance = new BudgetItemFactory();
        public static void Initialize()
        {
            mInstance.Init(new BudgetItem(), "BudgetItems");
        }

        private BudgetItemFactory()
        {
            // Subscribes once for the process lifetime; the singleton means the handler is never
            // attached twice.
            JobFactory.GetFactory().RemoveCostDetails += HandleRemoveCostDetails;
        }

        public static BudgetItemFactory GetFactory()
        {
            return mInstance;
        }

        public override bool IsActive(Job job)
        {
            return false;
        }

        public override bool CanUpgrade(Job job)
        {
            return false;
        }

        /// <summary>
        /// Jobs whose budget delete is currently running; guarded by HashSet.Add so a nested delete
        /// for the same job returns false instead of recursing.
        /// </summary>
        private HashSet<Job> mIsDeletingBudgetByJob = new HashSet<Job>();

        public override void HandleJobClosing(Job job)
        {
            // Drops any stale in-progress marker so a closed job leaves nothing in the set.
            mIsDeletingBudgetByJob.Remove(job);

            base.HandleJobClosing(job);
        }        

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return null;
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }        

        private void HandleRemoveCostDetails(Job job)
        {
            // Passes false for onlyIfBudgetEstablished, so budget items are removed even when the
            // job flag says no budget exists, and no task lock is taken here. true.Equals is false
            // for null or any non-bool result, so the flag update only follows a work result of
            // exactly true.
            if (true.Equals(BusinessObjectRequestManager.RequestWork(new Job[] { job }, this, "DeleteOriginalBudgetWork", string.Format("Deleting original budget for the job '{0}'", job.ReadableName), new object[] { job, false })))
            {
                // The flag is cleared in a separate request over all jobs rather than inside the
                // delete work for the job.
                BusinessObjectRequestManager.RequestWork(BidMaster.JobArray, this, "UpdateJobPropertiesOnDeleteBudget", string.Empty, new object[] { job });                                        
            }
        }

        public void EstablishOriginalBudget(Job job, bool saveJob)
        {
            // Must run off the business-object thread, because it blocks waiting for work it
            // queues there.
            if (IsBusinessObjectThread)
            {
                throw new InvalidOperationException("EstablishOriginalBudget cannot be called from the BO thread.");
            }

            if (job.IsLoaded)
            {
                // Budget uses a task lock so that BO thread is not locked during long budget operations.                

                string result = null;

                try
                {
                    // A null result means the lock was obtained; the finally block relies on this
                    // to release only a lock it holds.
                    result = RequestBudgetTaskLock(job);

                    if (result == null && !job.IsOriginalBudgetEstablished)
                    {
                        // All four lists are gathered up front, but only the first non-empty one
                        // in the check order below is reported; for example, with no allocated
                        // items but two suspended CBS cost items, only those two are listed,
                        // sorted by HiddenSort and joined with newlines.
                        List<CostItem> allocatedCostItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "IsAllocationEnabled", true).Cast<CostItem>().Where(ci => ci.IsCBSItem).ToList();
                        List<CostItem> suspendedCostItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "IsSuspended", true).Cast<CostItem>().Where(ci => ci.IsCBSItem).ToList();

                        List<PayItem> suspendedPayItems = PayItemFactory.GetFactory().GetBusinessObjects(job, "IsSuspended", true).Cast<PayItem>().ToList();
                        List<PayItem> subordinatePayItems = PayItemFactory.GetFactory().GetBusinessObjects(job).Cast<PayItem>().Where(p => p.HierarchyLevel > 1).ToList();

                        if (allocatedCostItems.Count > 0)
                        {
                            // When user interaction is not allowed, a failed precondition ends the
                            // method silently with no budget created and no save.
                            if (UIHelper.IsUserInteractionAllowed)
                            {
                                ErrorHandler.Instance.ShowError(string.Format(UIContent.OriginalBudgetEstablishErrorAllocatedCostItems, CustomTitlesManager.OriginalBudgetTitle), string.Join("\n", allocatedCostItems.OrderBy(ci => ci.HiddenSort).Select(ci => ci.ToString()).ToArray()));
                            }
                        }
                        else if (suspendedCostItems.Count > 0)
                        {
                            if (UIHelper.IsUserInteractionAllowed)
                            {
                                ErrorHandler.Instance.ShowError(string.Format(UIContent.OriginalBudgetEstablishErrorSuspendedCostItems, CustomTitlesManager.OriginalBudgetTitle), string.Join("\n", suspendedCostItems.OrderBy(ci => ci.HiddenSort).Select(ci => ci.ToString()).ToArray()));
                            }
                        }
                        else if (suspendedPayItems.Count > 0)
                        {
                            if (UIHelper.IsUserInteractionAllowed)
                            {
                                ErrorHandler.Instance.ShowError(string.Format(UIContent.OriginalBudgetEstablishErrorSuspendedPayItems, CustomTitlesManager.OriginalBudgetTitle), string.Join("\n", suspendedPayItems.OrderBy(pi => pi.HiddenSort).Select(pi => pi.ToString()).ToArray()));
                            }
                        }
                        else if (subordinatePayItems.Count > 0)
                        {
                            if (UIHelper.IsUserInteractionAllowed)
                            {
                                ErrorHandler.Instance.ShowError(string.Format(UIContent.OriginalBudgetEstablishErrorSubordinatePayItems, CustomTitlesManager.OriginalBudgetTitle), string.Join("\n", subordinatePayItems.OrderBy(pi => pi.HiddenSort).Select(ci => ci.ToString()).ToArray()));
                            }
                        }
                        else
                        {
                            using (new WaitCursor())
                            {
                                // The string names the private EstablishOriginalBudgetWork method
                                // below, and the object array supplies its single job argument.
                                if (true.Equals(BusinessObjectRequestManager.RequestWork(new Job[] { job }, this, "EstablishOriginalBudgetWork", string.Format("Creating original budget for the job '{0}'", job.ReadableName), new object[] { job })))
                                {
                                    // Set only after the work returned true, so a failed or
                                    // partial build leaves the job marked as having no budget.
                                    BusinessObjectRequestManager.RequestWorkOnProperty(BidMaster.JobArray, job, "IsOriginalBudgetEstablished", true);
                                }
                                else
                                {
                                    // Prevents saving a job whose budget work did not succeed.
                                    saveJob = false;
                                }
                            }

                            if (saveJob)
                            {
                                job.Save(true);
                            }

                            // Runs after any attempted build, whether it succeeded or not, but not
                            // when a precondition failed.
                            DialogManager.Instance.RefreshMainMdiWindow();
                        }
                    }
                }
                finally
                {
                    // Releases only the lock this call acquired; when another user holds it,
                    // result is non-null and the lock is left alone.
                    if (result == null)
                    {
                        UnlockTask(CreateBudgetTaskName(job));
                    }               
                }
            }                        
        }

        /// <summary>
        /// Runs on the business-object thread; returns false without changes when the job is
        /// unloaded or already has an original budget.
        /// </summary>
        private bool EstablishOriginalBudgetWork(Job job)
        {
            bool result = false;

            if (job.IsLoaded && !job.IsOriginalBudgetEstablished)
            {
                // We must pay special attention to the order in which we create budget items to not violate backlink constraints.
                                
                CostItemBudgetItemFactory costItemBudgetItemFactory = CostItemBudgetItemFactory.GetFactory();
                AccountBudgetItemFactory accountBudgetItemFactory = AccountBudgetItemFactory.GetFactory();
                PayItemBudgetItemFactory payItemBudgetItemFactory = PayItemBudgetItemFactory.GetFactory();

                CostItemFactory costItemFactory = CostItemFactory.GetFactory();
                PayItemFactory payItemFactory = PayItemFactory.GetFactory();
                AccountFactory accountFactory = AccountFactory.GetFactory();

                // Refreshes account utilisation before the account loop reads
                // IsUtilizedByCbsRecursive.
                AccountUtilizationFactory.GetFactory().RefreshWork(job, true, false);

                // Batches changes across the budget factories and their source factories, so the
                // three loops are grouped under one BatchHelper scope.
                using (new BatchHelper(job, costItemBudgetItemFactory, accountBudgetItemFactory, payItemBudgetItemFactory, costItemFactory, payItemFactory, accountFactory))
                {
                    // Disconnected cost items get no budget item; the rest are put in their own
                    // Sort order before creation.
                    List<CostItem> sortedCostItems = costItemFactory.GetBusinessObjects(job).Cast<CostItem>().Where(c => !c.IsDisconnected).ToList();
                    sortedCostItems.Sort();

                    foreach (CostItem costItem in sortedCostItems)
                    {
                        // Existing budget items are skipped, so rerunning after a partial build
                        // only fills the gaps.
                        if (costItemBudgetItemFactory.GetBudgetItem(job, costItem) == null)
                        {
                            costItemBudgetItemFactory.CreateBudgetItem(job, costItem, true);
                        }
                    }                    

                    foreach (PayItem payItem in payItemFactory.GetBusinessObjects(job))
                    {
                        if (payItemBudgetItemFactory.GetBudgetItem(job, payItem) == null)
                        {
                            payItemBudgetItemFactory.CreateBudgetItem(job, payItem, true);
                        }
                    }

                    foreach (Account account in AccountFactory.GetFactory().GetBusinessObjects(job).Cast<Account>().OrderBy(a => a.HiddenSort))
                    {
                        if (accountBudgetItemFactory.GetBudgetItem(job, account) == null)
                        {
                            // Accounts are processed by HiddenSort, and the third argument comes
                            // from each account's recursive CBS utilisation.
                            accountBudgetItemFactory.CreateBudgetItem(job, account, account.IsUtilizedByCbsRecursive);
                        }
                    }

                    // Reached only when every loop finished without an exception.
                    result = true;
                }
            }

            return result;
        }

        public void DeleteOriginalBudget(Job job, bool saveJob)
        {
            if (IsBusinessObjectThread)
            {
                throw new InvalidOperationException("DeleteOriginalBudget cannot be called from the BO thread.");
            }

            if (job.IsLoaded)
            {
                // Budget uses a task lock so that BO thread is not locked during long budget operations.

                string result = null;

                try
                {
                    result = RequestBudgetTaskLock(job);
                                        
                    // Unlike establishing, this path requires the flag to be set, and the work
                    // below is asked to check it again with onlyIfBudgetEstablished true.
                    if (result == null && job.IsOriginalBudgetEstablished)
                    {
                        using (new WaitCursor())
                        {
                            // On success the flag is cleared by UpdateJobPropertiesOnDeleteBudget;
                            // on failure the job keeps its flag and is not saved.
                            if (true.Equals(BusinessObjectRequestManager.RequestWork(new Job[] { job }, this, "DeleteOriginalBudgetWork", string.Format("Deleting original budget for the job '{0}'", job.ReadableName), new object[] { job, true })))
                            {
                                BusinessObjectRequestManager.RequestWork(BidMaster.JobArray, this, "UpdateJobPropertiesOnDeleteBudget", string.Empty, new object[] { job });
                            }
                            else
                            {
                                saveJob = false;
                            }
                        }

                        if (saveJob)
                        {
                            job.Save(true);
                        }

                        DialogManager.Instance.RefreshMainMdiWindow();
                    }
                }
                finally
                {
                    if (result == null)
                    {
                        // Same release rule as in EstablishOriginalBudget: only a lock obtained by
                        // this call is unlocked.
                        UnlockTask(CreateBudgetTaskName(job));
                    }               
                }
            }            
        }

        /// <summary>
        /// Returns true only when deletion ran to the end; an unloaded job, an unset flag when
        /// checking is requested, or a delete already in progress for this job all yield false.
        /// </summary>
        private bool DeleteOriginalBudgetWork(Job job, bool onlyIfBudgetEstablished)
        {
            bool result = false;

            if (job.IsLoaded)
            {
                if ((!onlyIfBudgetEstablished) || job.IsOriginalBudgetEstablished)
                {
                    // Add returns false if the job is already present, so a delete started from
                    // inside another delete of the same job does nothing.
                    if (mIsDeletingBudgetByJob.Add(job))
                    {
                        try
                        {
                            using (new BatchHelper(job, CostItemBudgetItemFactory.GetFactory(), AccountBudgetItemFactory.GetFactory(), PayItemBudgetItemFactory.GetFactory(), ChangeFactory.GetFactory(), BudgetChangeDetailFactory.GetFactory(), ContractChangeDetailFactory.GetFactory(), CostItemFactory.GetFactory(), PayItemFactory.GetFactory(), AccountFactory.GetFactory()))
                            {
                                // Changes are deleted before any budget item; each list is copied
                                // with ToList so deleting does not iterate a collection that
                                // Delete may alter.
                                foreach (Change change in ChangeFactory.GetFactory().GetBusinessObjects(job).OfType<Change>().ToList())
                                {
                                    change.Delete();
                                }

                                // Budget items are then deleted by kind: cost item, account, then
                                // pay item.
                                foreach (CostItemBudgetItem budgetItem in CostItemBudgetItemFactory.GetFactory().GetBusinessObjects(job).OfType<CostItemBudgetItem>().ToList())
                                {
                                    budgetItem.Delete();
                                }

                                foreach (AccountBudgetItem budgetItem in AccountBudgetItemFactory.GetFactory().GetBusinessObjects(job).OfType<AccountBudgetItem>().ToList())
                                {
                                    budgetItem.Delete();
                                }

                                foreach (PayItemBudgetItem budgetItem in PayItemBudgetItemFactory.GetFactory().GetBusinessObjects(job).OfType<PayItemBudgetItem>().ToList())
                                {
                                    budgetItem.Delete();
                                }

                                result = true;
                            }
                        }
                        finally
                        {
                            // Runs even when a Delete throws, so a failure never leaves the job
                            // marked as deleting.
                            mIsDeletingBudgetByJob.Remove(job);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs as separate work over all jobs and changes only the job flag, batched against the
        /// job factory.
        /// </summary>
        private void UpdateJobPropertiesOnDeleteBudget(Job job)
        {
            using (new BatchHelper(BidMaster.Instance, JobFactory.GetFactory()))
            {
                job.IsOriginalBudgetEstablished = false;
            }
        }

        /// <summary>
        /// The lock name depends only on job.Code, so establishing and deleting for the same job
        /// code exclude each other.
        /// </summary>
        private string CreateBudgetTaskName(Job job)
        {
            return string.Format(UIContent.BudgetTaskName, job.Code);
        }

        private string RequestBudgetTaskLock(Job job)
        {
            // A non-null value means the lock is held elsewhere; that value is passed into the
            // details message shown to the user.
            string result = RequestTaskLock(CreateBudgetTaskName(job));

            if ((result != null) && UIHelper.IsUserInteractionAllowed)
            {
                ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.BudgetAnotherUserCreatingOrDeleting, string.Format(UIContent.BudgetAnotherUserCreatingOrDeletingDetails, result, job.Code));
            }

            return result;
        }

        /// <summary>
        /// Lets other code know whether DeleteOriginalBudgetWork is currently running for this job.
        /// </summary>
        internal bool IsDeletingOriginalBudget(Job job)
        {
            return mIsDeletingBudgetByJob.Contains(job);
        }
    }
}
