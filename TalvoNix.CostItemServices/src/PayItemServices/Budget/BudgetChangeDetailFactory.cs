/*
 * Manages budget change detail records for each job through one shared factory instance, with
 * captions rebuilt whenever cost categories load. After a job loads, edits to a change's status or
 * type flow to that change's details as approval flags or column refreshes; the subscription is
 * dropped when the job closes. New details pair a change with a budget item, either when cost
 * items or accounts are dropped onto a change or when a cost item or account UID is typed into a
 * new row. Deletes and undeletes run inside batches, and an undelete rebuilds a fresh detail from
 * the saved column values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.DataFoundationServices;
using TalvoNix.CostItemServices;
using TalvoNix.PayItemServices.Budget.GUI;

namespace TalvoNix.PayItemServices.Budget
{
  public class BudgetChangeDetailFactory : BusinessObjectFactory, ICloudObsoleteFactory
  {
    /// <summary>
    /// The only instance, since the constructor is private; GetFactory and the static event handler
    /// both reach it.
    /// </summary>
    private static readonly BudgetChangeDetailFactory mInstance = new BudgetChangeDetailFactory();

		public static void Initialize()
    {
      mInstance.Init(new BudgetChangeDetail(), "BudgetChangeDetails");
			// Top-level category captions depend on the loaded category list, so they are rebuilt
			// each time categories load.
			CostCategoryManager.CostCategoriesLoaded += new EventHandler(HandleJobCostCategoriesLoaded);
    }

    private static void HandleJobCostCategoriesLoaded(object sender, EventArgs e)
    {
			GetFactory().ReloadCaptions();
    }

    private BudgetChangeDetailFactory()
    { }

    public static BudgetChangeDetailFactory GetFactory()
    {
      return (mInstance);
    }

    protected override void PostInit()
    {
      base.PostInit();
			// Names ending in @ are per-category column families, as in the restore code that
			// appends a category index to _TotalCost@.
			AddEnablingDependency("IsApproved", new string[]
        { "IsRejected",
					"CostItemUID", "QuantityChange", "ManHourChange",
          "_TotalCost@", "_TopLevelCategoryTotalCost@"
				});
    }

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);

      var changeFactory = ChangeFactory.GetFactory();

			// Paired with the removal in HandleJobClosing, so each loaded job has its own
			// subscription for the time it is open.
			changeFactory.AddBusinessObjectsUpdatedEventHandler(job, HandleChangesUpdated);
		}

		public override void HandleJobClosing(Job job)
		{
			var changeFactory = ChangeFactory.GetFactory();
			
			// Removed before the base closing runs, mirroring the order used on load.
			changeFactory.RemoveBusinessObjectsUpdatedEventHandler(job, HandleChangesUpdated);

			base.HandleJobClosing(job);
		}

		public override void HandleJobReady(Job job)
		{
			// Top-level category costs are recomputed for every detail before the base ready
			// handling runs.
			foreach (var x in GetBusinessObjects(job))
			{
				((BudgetChangeDetail) x).UpdateTopLevelCategoryCosts();
			}

			base.HandleJobReady(job);
		}

		/// <summary>
		/// Keeps only updates where a change's ChangeStatus or ChangeType changed, then visits the
		/// details whose ChangeUID matches that change; a status edit pushes the change's approved
		/// and rejected flags onto each detail as updates, and a type edit refreshes its change
		/// columns. For example, a change edited only in type gets RefreshChangeColumns on its
		/// details and no flag updates. The batch groups all of these updates.
		/// </summary>
		private void HandleChangesUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			var job = args.Job;
			using (new BatchHelper(job, this))
			{
        // OfType skips entries of other argument types instead of failing on the cast.
        var statusChanges = from e1 in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                            select new
                              {
                                Change = (Change) e1.UpdatedObject,
                                IsStatusChanged = e1.IsChanged("ChangeStatus"),
                                IsTypeChanged = e1.IsChanged("ChangeType")
                              }
                            into c
                            where c.IsStatusChanged || c.IsTypeChanged
                            select c;
				
				foreach (var x in statusChanges)
				{
          // Read once per change rather than once per detail.
          var changeIsApproved = x.Change.IsApproved;
          var changeIsRejected = x.Change.IsRejected;
					
					foreach (BudgetChangeDetail i in GetBusinessObjects(job, "ChangeUID", x.Change.UID).OfType<BudgetChangeDetail>())
					{
						if (x.IsStatusChanged)
						{
							i.OnBusinessObjectUpdated("IsApproved", changeIsApproved);
							i.OnBusinessObjectUpdated("IsRejected", changeIsRejected);
						}

						if (x.IsTypeChanged)
              i.RefreshChangeColumns();
					}
				}
			}
		}

		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return (new BudgetChangeDetailFactoryActionConsumer(this));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return (new BudgetChangeDetail(job, columnValues, this));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      // The first default parent is used as the change; with no parents the detail is created with
      // a null change and a null budget item.
      Change parent = ((DefaultParentBusinessObjects != null) && (DefaultParentBusinessObjects.Count > 0))
        ? (Change) DefaultParentBusinessObjects[0]
        : null;

      return (CreateBudgetChangeDetail(job, parent, null));
    }

		public BudgetChangeDetail CreateBudgetChangeDetail(Job job, Change change, IBudgetItem budgetItem)
    {
			// CreateCommand carries the arguments until the base factory calls NewBusinessObject.
			return ((BudgetChangeDetail) CreateBusinessObject(job, new CreateCommand(job, change, budgetItem), new GetCommand()));
    }

		public BudgetChangeDetail GetBudgetChangeDetail(Job job, Guid uid)
		{
			return ((BudgetChangeDetail) GetBusinessObject(job, uid));
		}

    /// <summary>
    /// Intercepts a new row whose first entry is a non-empty CostItemUID or AccountUID: aborted is
    /// set so the plain row is not created, and details are inserted under every default parent
    /// instead. Null is returned, with aborted still true, when there are no parents, the item is
    /// not found or it has no budget item; any other column leaves aborted false and returns null.
    /// </summary>
    protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
    {
      List<BusinessObject> createdBudgetChangeDetails = null;
      aborted = false;
      
      if (columnName == "CostItemUID" && proposedValue != null && (Guid) proposedValue != Guid.Empty)
      {
        aborted = true;

        if (defaultParents != null && defaultParents.Count > 0)
        {
          // Get the cost item.
          CostItem costItem = CostItemFactory.GetFactory().GetCostItem(job, (Guid) proposedValue);
          
          if (costItem != null && costItem.BudgetItem != null)
          {
            // If its a cost item with a budget item. Insert Budget Change Detail for the Cost Item.
            ArrayList list = new ArrayList();
            list.Add(costItem);

            var result = InsertBusinessObjects(job, defaultParents, list, InsertActionFlags.ModeL, false);
            if (result != null && result.Count > 0)
              createdBudgetChangeDetails = result.OfType<BusinessObject>().ToList();
          }
        }
      }
      else if (columnName == "AccountUID" && proposedValue != null && (Guid) proposedValue != Guid.Empty)
      {
        aborted = true;

        if (defaultParents != null && defaultParents.Count > 0)
        {
          Account account = AccountFactory.GetFactory().GetAccount(job, (Guid) proposedValue);

          // Only the UID is checked here; InsertBusinessObjects skips the account if that UID does
          // not resolve to an AccountBudgetItem.
          if (account != null && account.BudgetItemUID != Guid.Empty)
          {
            // If its an account with a budget item. Insert Budget Change Detail for the Account.
            ArrayList list = new ArrayList();
            list.Add(account);

						var result = InsertBusinessObjects(job, defaultParents, list, InsertActionFlags.ModeL, false);
						if (result != null && result.Count > 0)
              createdBudgetChangeDetails = result.OfType<BusinessObject>().ToList();
          }
        }
      }

      return createdBudgetChangeDetails;
		}

    /// <summary>
    /// The helper is handed back as the args of PostDeleteBusinessObjects, which disposes it, so
    /// the batch spans the whole delete.
    /// </summary>
    protected override object PreDeleteBusinessObjects(Job job, ArrayList businessObjects)
    {
      // BatchHelper is used to ensure that the necessary objects are charged when the batch helper is disposed.
      return new BatchHelper(job, ChangeFactory.GetFactory(), CostItemBudgetItemFactory.GetFactory(), this);
    }

    protected override void PostDeleteBusinessObjects(Job job, object args)
    {
      ((BatchHelper) args).Dispose();
    }
    
    #region Drag and Drop

		/// <summary>
		/// Dropping is allowed only for a cost item or account from this same job onto a change;
		/// anything else gets None.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
    {
			InsertActionFlags action = InsertActionFlags.None;
      if (source is CostItem || source is Account)
      {
        if (((BusinessObject) source).JobAttachedTo == job && dest is Change)
          action = InsertActionFlags.ModeL;
      }
			return action;
		}

		/// <summary>
		/// Creates one detail per Change parent for each cost item whose budget item is a
		/// CostItemBudgetItem and each account whose BudgetItemUID resolves to an
		/// AccountBudgetItem. For example, two such cost items dropped on three changes give six
		/// details. Without ModeL an empty list is returned, not null.
		/// </summary>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, System.Collections.Hashtable userResponses)
		{
      var retVal = new ArrayList();
			if ((action & InsertActionFlags.ModeL) > 0)
			{
				using (new BatchHelper(job, this))
				{
          // Adding a Budget Change Detail for a Cost Item with a Budget Item.
					foreach (CostItem costItem in objects.OfType<CostItem>())
            if (costItem.BudgetItem is CostItemBudgetItem budgetItem)
              foreach (Change parentChange in parentObjects.OfType<Change>())
                retVal.Add(CreateBudgetChangeDetail(job, parentChange, budgetItem));

          // Adding a Budget Change Detail for an Account with a Budget Item.
					foreach (Account account in objects.OfType<Account>())
						if (AccountBudgetItemFactory.GetFactory().GetBusinessObject(job, account.BudgetItemUID) is AccountBudgetItem budgetItem)
							foreach (Change parentChange in parentObjects.OfType<Change>())
                retVal.Add(CreateBudgetChangeDetail(job, parentChange, budgetItem));
        }
      }
			return retVal;
		}

		#endregion
		
		/// <summary>
		/// With categories loaded, the two top-level category cost columns get captions built from
		/// the category that index maps to through TopLevelCategoryIndices; any other case falls
		/// back to the base caption.
		/// </summary>
		public override string GetCaption(Job job, string baseColumnName, int index)
    {
      string overriddenCaption = null;

      if (CostCategoryManager.NumberOfCostCategories > 0)
      {
        if (baseColumnName == "TopLevelCategoryTotalCost")
        {
          CostCategory costCategory = CostCategoryManager.GetCostCategory((CostCategoryManager.TopLevelCategoryIndices[index]));
          overriddenCaption = String.Format(UserInterface.UIContent.BudgetChangeDetailColumnCaptionCostCategoryTotalCost, costCategory.Caption);
        }
        else if (baseColumnName == "CurrentTopLevelCategoryTotalCost")
        {
          CostCategory costCategory = CostCategoryManager.GetCostCategory((CostCategoryManager.TopLevelCategoryIndices[index]));
          overriddenCaption = String.Format(UserInterface.UIContent.BudgetChangeDetailColumnCaptionCostCategoryCurrentTotalCost, CustomTitlesManager.CurrentBudgetAbbreviatedTitle, costCategory.Caption);
        }
      }

      return overriddenCaption ?? base.GetCaption(job, baseColumnName, index);
		}

		#region Delete Support

    protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
    {
			// The batch is opened for the first entry's job, so the list must not be empty.
			using (new BatchHelper(((UndeleteInfo) undeleteInfos[0]).Job, this, ChangeFactory.GetFactory(), CompositeChangeDetailFactory.GetFactory()))
			{
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
					RestoreDeletedBudgetChangeDetail(undeleteInfo);
			}
    }

		#region Cut Support

		/// <summary>
		/// Adds nothing to the base get command.
		/// </summary>
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand() { }
		}

		/// <summary>
		/// Holds the job, change and budget item until the factory asks for the new object.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Change mChange;
			private IBudgetItem mBudgetItem;

			public CreateCommand(Job job, Change change, IBudgetItem budgetItem)
			{
				mJob = job;
				mChange = change;
				mBudgetItem = budgetItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return (new BudgetChangeDetail(mJob, mChange, mBudgetItem, (BudgetChangeDetailFactory) factory));
			}
		}

		/// <summary>
		/// Fails, showing an error when user interaction is allowed, if the saved change or a saved
		/// budget item no longer exists, and returns null. Otherwise it creates a fresh detail,
		/// reports the old UID to new UID mapping, and copies snapshots, input controls, quantity,
		/// man hours and per-category totals back from the saved values.
		/// </summary>
		private BudgetChangeDetail RestoreDeletedBudgetChangeDetail(UndeleteInfo undeleteInfo)
		{
			BudgetChangeDetail budgetChangeDetail = null;
			Job job = undeleteInfo.Job;
			var columnValues = undeleteInfo.ColumnValues;

			Guid changeUID = (Guid) columnValues[(int) mColumnValueIndices["ChangeUID"]];
			Change change = ChangeFactory.GetFactory().GetChange(job, changeUID);

      Guid costItemBudgetItemUID = (Guid) columnValues[(int) mColumnValueIndices["CostItemBudgetItemUID"]];
			var costItemBudgetItem = costItemBudgetItemUID == Guid.Empty
				? null
        : CostItemBudgetItemFactory.GetFactory().GetBudgetItem(job, costItemBudgetItemUID);
			
			Guid accountBudgetItemUID = (Guid) columnValues[(int) mColumnValueIndices["AccountBudgetItemUID"]];
			var accountBudgetItem = accountBudgetItemUID == Guid.Empty
				? null
				: AccountBudgetItemFactory.GetFactory().GetBudgetItem(job, accountBudgetItemUID);

			if (changeUID != Guid.Empty && change == null)
			{
				// The change corresponding to the budget change detail is not present.
				// Therefore, restoring the budget change is not possible.
				if (UIHelper.IsUserInteractionAllowed)
					UserInterface.ErrorHandler.Instance.ShowError(UserInterface.UIContent.BudgetChangeDetailFactoryErrorCannotRestoreBecauseNoChange, null);
			}
			else if ((costItemBudgetItemUID != Guid.Empty && costItemBudgetItem == null) ||
				(accountBudgetItemUID != Guid.Empty && accountBudgetItem == null))
			{
				// The budget item corresponding to the budget change detail is not present.
				// Therefore, restoring the budget change is not possible.
				if (UIHelper.IsUserInteractionAllowed)
					UserInterface.ErrorHandler.Instance.ShowError(UserInterface.UIContent.BudgetChangeDetailFactoryErrorCannotRestoreBecauseNoBudgetItem, null);
			}
			else
			{
				// The cost item budget item wins when present; with both UIDs empty the detail
				// gets a null budget item.
				budgetChangeDetail = CreateBudgetChangeDetail(job, change, (IBudgetItem) costItemBudgetItem ?? (IBudgetItem) accountBudgetItem);
			}

			if (budgetChangeDetail != null)
			{
				// The key column holds the UID the deleted detail had, so references to it can
				// follow to the new object.
				BusinessObjectFactory.OnBusinessObjectUidChanged(job, this, (Guid) columnValues[mKeyColumnIndex], budgetChangeDetail.UID);

				budgetChangeDetail.Snapshots = undeleteInfo.Snapshots;
				budgetChangeDetail.CreateInputControls(undeleteInfo.ProtectedColumnNames);

				var quantityChange = (Quantity) columnValues[(int) mColumnValueIndices["QuantityChange"]];
				// A new Quantity owned by the new detail is built from the stored value instead of
				// reusing the saved object.
				budgetChangeDetail.QuantityChange = new Quantity(budgetChangeDetail, quantityChange.StoredValue, ViewDependentValueType.Stored);
				
				budgetChangeDetail.ManHourChange = (double) columnValues[(int) mColumnValueIndices["ManHourChange"]];

				string baseTotalCostColumnName = "_TotalCost@";
				for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; ++i)
				{
					double amount = (double) columnValues[(int) mColumnValueIndices[baseTotalCostColumnName + i]];
					// Only totals that differ from what creation produced are set.
					if (budgetChangeDetail.GetTotalCost(i) != amount)
						budgetChangeDetail.SetTotalCost(i, amount);
				}
				
				// Runs after all per-category totals are restored so it sees the final values.
				budgetChangeDetail.UpdateTopLevelCategoryCosts();

				// The category 0 total becomes the detail's total budget change.
				budgetChangeDetail.TotalBudgetChange = budgetChangeDetail.GetTotalCost(0);
			}

			return budgetChangeDetail;
		}

		#endregion  // Cut Support

		#endregion  // Delete Support

		#region Cloud Upgrade Support

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
    {
      if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "13.1.0.9"))
      {
        foreach (DataRow row in table.Rows)
          if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
            row["CostItemBudgetItemUID"] = row["BudgetItemUID"];
      }
    }

		#endregion
  }
}
