using System;
using DevExpress.XtraBars;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using System.Linq;
using System.Collections;

namespace TalvoNix.PayItemServices.Budget.GUI
{
	/// <summary>
	/// This class contains the logic for the changes on CBS.
	/// The methods are called from the ChangeRegisterc on the CBS,
	/// </summary>
	public class CbsChangeHelper : DisposableBaseController
	{
		#region Private variables

        /// <summary>
        /// Collapsed items made visible while a pick register is open. They are restored and
        /// cleared by HandlePostShowPickRegister.
        /// </summary>
        private ArrayList mHiddenCollapsibleItems = null;

		/// <summary>
		/// The callback is responsible for providing the needed objects for the logic.
		/// </summary>
		[NonDisposable(SetToNull = true)]
		private ICbsChangeHelperCallback mCallback = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="callback">The parent user control containing the callback.</param>
		public CbsChangeHelper(ICbsChangeHelperCallback callback)
		{
			mCallback = callback;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// This method is to be called from the event on a change register
		/// so we can set the correct filter on ist
		/// </summary>
		/// <param name="sender">The opening register</param>
		/// <param name="e">The event args, which contains the common data we need</param>
		public void HandlePreShowPickRegister(object sender, ShowPickRegisterEventArgs e)
		{
			// Only registers for this helper's job are touched, so other jobs' pick lists stay
			// unchanged.
			if(e.Job == mCallback.Job)
			{
                // Child items hidden by collapsing are shown first so the register can list them.
                // Root items, with an empty ParentUID, are not included.
                mHiddenCollapsibleItems =
                    new ArrayList(e.Factory.GetBusinessObjects(mCallback.Job).OfType<ICollapsibleItem>()
                        .Where(costItem => costItem.ParentUID != Guid.Empty && !costItem.IsVisible).ToList());
                SetItemsVisible(mHiddenCollapsibleItems, true);

                // IsHandled stops a second handler from adding its own filter to the same
                // cost-item register.
                if (e.Factory == CostItemFactory.GetFactory() && !e.IsHandled)
				{
					var creator = sender as BudgetAndContractChangesRegisterDialog.ChangeCreator;

					// Conditions are added to an existing filter rather than replacing it, so
					// earlier conditions still apply.
					if (e.Filter == null)
					{
						e.Filter = new Filter();
					}

					// Get all subitems which are not SYS, since we only want to change those.
					if ((mCallback.Change != null && mCallback.Change.IsQuantityChange) ||
						(creator != null && creator.mIncludeQuantity))
					{
						// Quantity changes should also be allowed for SYS items, they are "unsuspended".
						e.Filter.AddCondition(CostItem.kIsSuspendedPropertyName, Condition.OperatorType.EQUAL, Condition.BooleanType.AND, false);
					}
					else
					{
						// Only allow LEAVES to be selected.
						e.Filter.AddCondition(CostItem.kIsLeafPropertyName, Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true);
					}
					
					e.IsHandled = true;
				}
			}
		}

        public void HandlePostShowPickRegister(object sender, ShowPickRegisterEventArgs e)
        {
            // The job check matches the one in HandlePreShowPickRegister, so only items hidden for
            // this job are restored.
            if(e.Job == mCallback.Job)
            {
                // Hiding is deferred through the GUI thread queue so it runs after the register
                // has finished with the items. The list is cleared afterwards so a later call does
                // not hide the same items again.
                GuiThreadInvoker.BeginInvoke((Action)(() =>
                {
                    SetItemsVisible(mHiddenCollapsibleItems, false);
                    mHiddenCollapsibleItems = null;
                }));
            }
        }

        /// <summary>
        /// Does nothing for a null or empty list. Off the business-object thread, the work is
        /// re-queued to that thread with the same arguments.
        /// </summary>
        private void SetItemsVisible(ArrayList items, bool isVisible)
        {
            if(items == null || items.Count <= 0)
                return;

            
            if(BusinessObjectFactory.IsBusinessObjectThread)
            {
                // A batch groups the visibility changes on the cost-item factory for this job.
                using(new BatchHelper(mCallback.Job, CostItemFactory.GetFactory()))
                {
                    foreach(ICollapsibleItem item in items)
                    {
                        // NOTE: This can happen if business objects are removed from the factories.
                        if (item.IsDeleted) continue;

                        item.IsVisible = isVisible;
                    }
                }
            }
            else
            {
                // Re-enters this method by name on the business-object thread. Renaming
                // SetItemsVisible breaks this call.
                BusinessObjectRequestManager.RequestLocalWork(null, this, false, "SetItemsVisible", null, items, isVisible);
            }
        }

        #endregion
	}

	/// <summary>
	/// Interface for the callback
	/// </summary>
	public interface ICbsChangeHelperCallback
	{
		/// <summary>
		/// The change
		/// </summary>
		Change Change { get; }

		/// <summary>
		/// The job
		/// </summary>
		Job Job { get; }
	}
}
