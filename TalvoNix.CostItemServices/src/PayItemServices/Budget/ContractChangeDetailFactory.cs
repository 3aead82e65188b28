/*
 * Creates, deletes and restores ContractChangeDetail objects that link a Change to a
 * PayItemBudgetItem, and keeps each detail's copies of its change's approval and type flags up to
 * date. A single private instance is reached through GetFactory, subscribes per job to
 * ChangeFactory updates in PostJobLoaded and unsubscribes in HandleJobClosing. InsertPayItem,
 * default creation, inserting existing items onto a Change and undelete all build details through
 * CreateContractChangeDetail and its CreateCommand. Work that touches several factories runs
 * inside BatchHelper scopes. InsertPayItem, UndoInsertPayItem and restore then ask the parent
 * change to recalculate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Budget.GUI;
using TalvoNix.UserInterface;
using System.Linq;

namespace TalvoNix.PayItemServices.Budget
{
	public class ContractChangeDetailFactory : BusinessObjectFactory, ICloudObsoleteFactory
	{
		/// <summary>
		/// Eagerly created and exposed only through GetFactory, since the constructor is private;
		/// Initialize passes Init a blank detail and the name ContractChangeDetails.
		/// </summary>
		private static readonly ContractChangeDetailFactory mInstance = new ContractChangeDetailFactory();

		public static void Initialize()
		{
			mInstance.Init(new ContractChangeDetail(), "ContractChangeDetails");
		}

		private ContractChangeDetailFactory()
		{
		}

		public static ContractChangeDetailFactory GetFactory()
		{
			return mInstance;
		}

		protected override void PostInit()
		{
			base.PostInit();
		}

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);

			// The handler is registered per job, so each loaded job gets its own subscription to
			// change updates.
			ChangeFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleChangesUpdated);
		}

		public override void HandleJobClosing(Job job)
		{
			// The same delegate is removed before base closing runs, so change updates stop
			// reaching this factory before the job is torn down.
			ChangeFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleChangesUpdated);
			base.HandleJobClosing(job);
		}

		/// <summary>
		/// Pushes ChangeStatus and ChangeType edits on a Change to every ContractChangeDetail whose
		/// ChangeUID matches it. Nothing happens while the job is not ready.
		/// </summary>
		private void HandleChangesUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			Job job = args.Job;
			if (job.IsJobReady)
			{
				// One batch over this factory groups all detail updates raised by a single event.
				using (new BatchHelper(job, this))
				{
					// Only updates that touch status or type are kept, so other edits to a Change
					// leave the details untouched.
					foreach (BusinessObjectUpdatedEventArgs e in from e1 in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
						where e1.IsChanged("ChangeStatus") || e1.IsChanged("ChangeType")
						select e1)
					{
						bool changeStatus = e.IsChanged("ChangeStatus");
						bool changeType = e.IsChanged("ChangeType");
						// The cast throws if the updated object is not a Change.
						Change change = (Change)e.UpdatedObject;
						bool isApproved = change.IsApproved;
						bool isRejected = change.IsRejected;
						bool isContractChange = change.IsContractChange;
						bool isContractUnitPriceChange = change.IsContractUnitPriceChange;
						foreach (ContractChangeDetail detail in GetBusinessObjects(job, "ChangeUID", e.UpdatedObject.UID).OfType<ContractChangeDetail>())
						{
							// For example, a status-only edit gives changeStatus true and
							// changeType false, so only IsApproved and IsRejected are passed to
							// each detail.
							if (changeStatus)
							{
								detail.OnBusinessObjectUpdated("IsApproved", isApproved);
								detail.OnBusinessObjectUpdated("IsRejected", isRejected);
							}
							if (changeType)
							{
								detail.OnBusinessObjectUpdated("IsContractChange", isContractChange);
								detail.OnBusinessObjectUpdated("IsContractUnitPriceChange", isContractUnitPriceChange);
							}
						}
					}
					// Returning inside the using block still disposes the batch.
					return;
				}
			}
		}

		/// <summary>
		/// When a budget item is being picked, only items with IsLeaf equal to true are offered;
		/// other columns fall back to the base filter.
		/// </summary>
		public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			if (columnInfo.mColumnName == "BudgetItemUID")
			{
				Filter filter = new Filter();
				filter.AddCondition("IsLeaf", Condition.OperatorType.EQUAL, true);

				return filter;
			}

			return base.GetValidChoicesFilter(job, columnInfo);
		}

		/// <summary>
		/// Builds a new default pay item candidate, wraps it in a new budget item and attaches that
		/// to the change with isPayItemOwner true. The batch spans all four factories this touches.
		/// </summary>
		public ContractChangeDetail InsertPayItem(Job job, Change change)
		{
			using (new BatchHelper(job, ChangeFactory.GetFactory(), PayItemCandidateFactory.GetFactory(), PayItemBudgetItemFactory.GetFactory(), this))
			{
				PayItemCandidate payItemCandidate = PayItemCandidateFactory.GetFactory().CreateDefaultBusinessObject(job, null) as PayItemCandidate;
				PayItemBudgetItem budgetItem = PayItemBudgetItemFactory.GetFactory().CreateBudgetItem(job, payItemCandidate);
				ContractChangeDetail detail = this.CreateContractChangeDetail(job, change, budgetItem, true);
				change.RequestCalculation();
				return detail;
			}
		}

		/// <summary>
		/// Undoes InsertPayItem by deleting the detail; an unknown uid does nothing. The change is
		/// read before Delete so it can still be recalculated once the detail is gone.
		/// </summary>
		public void UndoInsertPayItem(Job job, Guid detailUid)
		{
			ContractChangeDetail detail = GetBusinessObject(job, detailUid) as ContractChangeDetail;
			if (detail != null)
			{
				using (new BatchHelper(job, ChangeFactory.GetFactory(), PayItemCandidateFactory.GetFactory(), PayItemBudgetItemFactory.GetFactory(), this))
				{
					Change change = detail.Change;
					detail.Delete();
					if (change != null)
					{
						change.RequestCalculation();
					}
				}
			}
		}

		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new ContractChangeDetailFactoryActionConsumer(this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ContractChangeDetail(job, columnValues, this);
		}

		/// <summary>
		/// The parent is the first default parent when one exists, otherwise null; no budget item
		/// is set and the detail is not an owner.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			Change change = (DefaultParentBusinessObjects != null && DefaultParentBusinessObjects.Count > 0) ? ((Change)DefaultParentBusinessObjects[0]) : null;
			return this.CreateContractChangeDetail(job, change, null, false);
		}

		/// <summary>
		/// Shared creation path: CreateCommand carries the constructor arguments, and GetCommand
		/// adds nothing of its own.
		/// </summary>
		public ContractChangeDetail CreateContractChangeDetail(Job job, Change change, PayItemBudgetItem budgetItem, bool isPayItemOwner)
		{
			return (ContractChangeDetail)this.CreateBusinessObject(job, new CreateCommand(job, change, budgetItem, isPayItemOwner), new GetCommand());
		}

		public ContractChangeDetail GetBudgetChangeDetail(Job job, Guid uid)
		{
			return (ContractChangeDetail)this.GetBusinessObject(job, uid);
		}

		/// <summary>
		/// Same lookup as GetBudgetChangeDetail; the cast throws if the object found is not a
		/// ContractChangeDetail.
		/// </summary>
		public ContractChangeDetail GetContractChangeDetail(Job job, Guid uid)
		{
			return (ContractChangeDetail)this.GetBusinessObject(job, uid);
		}

		/// <summary>
		/// Entering a non-empty BudgetItemUID replaces normal creation: the chosen budget item is
		/// inserted under the default parents, and the details added are returned. For a null or
		/// empty-Guid value, or any other column, aborted stays false and null is returned. A
		/// non-empty value always sets aborted, even when there are no parents or no budget item is
		/// found.
		/// </summary>
		protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
		{
			List<BusinessObject> budgetItemChangeDetails = null;

			aborted = false;
			if (columnName == "BudgetItemUID" && proposedValue != null)
			{
				Guid emptyGuid = Guid.Empty;
				// Compares the boxed proposed value with Guid.Empty.
				if (!(emptyGuid.Equals(proposedValue)))
				{
					aborted = true;
					if (defaultParents != null && defaultParents.Count > 0)
					{
						PayItemBudgetItem budgetItem = PayItemBudgetItemFactory.GetFactory().GetBudgetItem(job, (Guid)proposedValue);
						if (budgetItem != null)
						{
							ArrayList objects = new ArrayList() { budgetItem };
							ArrayList addedObjects = base.InsertBusinessObjects(job, defaultParents, objects, BusinessObjectFactory.InsertActionFlags.IfRequired, false);
							if (addedObjects != null && addedObjects.Count > 0)
							{
								budgetItemChangeDetails = addedObjects.OfType<BusinessObject>().ToList();
							}
						}
					}
				}
			}

			return budgetItemChangeDetails;
		}

		/// <summary>
		/// The batch opened here comes back as args to PostDeleteBusinessObjects, which disposes
		/// it, so one scope covers the whole delete.
		/// </summary>
		protected override object PreDeleteBusinessObjects(Job job, ArrayList businessObjects)
		{
			return new BatchHelper(job, ChangeFactory.GetFactory(), PayItemBudgetItemFactory.GetFactory(), this);
		}

		protected override void PostDeleteBusinessObjects(Job job, object args)
		{
			((BatchHelper)args).Dispose();
		}

		/// <summary>
		/// Only pay items, candidates or budget items from the same job dropped onto a Change are
		/// allowed; anything else gets None.
		/// </summary>
		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			if (dest is Change && source is BusinessObject && ((BusinessObject)source).JobAttachedTo == job)
			{
				if (source is PayItem || source is PayItemCandidate || source is PayItemBudgetItem)
				{
					return InsertActionFlags.IfRequired;
				}
			}

			return InsertActionFlags.None;
		}

		/// <summary>
		/// Resolves each source object to its budget item and creates one non-owner detail per
		/// Change parent. For example, two pay items that both have budget items, dropped on three
		/// changes, give six details. Objects from another job, or without a budget item, are
		/// skipped.
		/// </summary>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			ArrayList addedObjects = new ArrayList();

			// Without the IfRequired bit, the returned list stays empty.
			if ((action & InsertActionFlags.IfRequired) > 0)
			{
				PayItemBudgetItemFactory budgetItemFactory = PayItemBudgetItemFactory.GetFactory();
				using (new BatchHelper(job, PayItemFactory.GetFactory(), PayItemCandidateFactory.GetFactory(), ChangeFactory.GetFactory(), budgetItemFactory, this))
				{
					foreach (BusinessObject obj in objects)
					{
						if (obj.JobAttachedTo == job)
						{
							PayItemBudgetItem budgetItem = null;
							if (obj is PayItem)
							{
								budgetItem = budgetItemFactory.GetBudgetItem(obj.JobAttachedTo, (PayItem)obj);
							}
							else if (obj is PayItemCandidate)
							{
								budgetItem = budgetItemFactory.GetBudgetItem(obj.JobAttachedTo, (PayItemCandidate)obj);
							}
							else
							{
								budgetItem = obj as PayItemBudgetItem;
							}

							if (budgetItem != null)
							{
								foreach (Change destParent in parentObjects.OfType<Change>())
								{
									addedObjects.Add(this.CreateContractChangeDetail(job, destParent, budgetItem, false));
								}
							}
						}
					}
				}
			}

			return addedObjects;
		}

		/// <summary>
		/// The batch takes its job from the first entry, so this expects at least one undelete
		/// info.
		/// </summary>
		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			using (new BatchHelper(((UndeleteInfo)undeleteInfos[0]).Job, this, ChangeFactory.GetFactory(), CompositeChangeDetailFactory.GetFactory()))
			{
				foreach (UndeleteInfo undeleteInfo in undeleteInfos)
				{
					RestoreDeletedContractChangeDetail(undeleteInfo);
				}
			}
		}

		/// <summary>
		/// Rebuilds one detail from saved column values. An owner detail recreates its pay item
		/// candidate from the first child undelete info and wraps it in a new budget item. Other
		/// details look up the saved budget item. A missing change or budget item returns null and
		/// shows an error only when user interaction is allowed.
		/// </summary>
		private ContractChangeDetail RestoreDeletedContractChangeDetail(UndeleteInfo undeleteInfo)
		{
			ContractChangeDetail contractChangeDetail = null;

			Job job = undeleteInfo.Job;
			object[] columnValues = undeleteInfo.ColumnValues;

			Guid changeUID = (Guid)columnValues[(int)mColumnValueIndices["ChangeUID"]];

			Change change = ChangeFactory.GetFactory().GetChange(job, changeUID);

			Guid budgetItemUID = Guid.Empty;
			PayItemBudgetItem budgetItem = null;

			// An owner with no child undelete info falls through to looking up the saved
			// BudgetItemUID.
			bool isPayItemOwner = (bool)columnValues[(int)mColumnValueIndices["IsPayItemOwner"]];
			if (isPayItemOwner && undeleteInfo.ChildUndeleteInfos != null && undeleteInfo.ChildUndeleteInfos.Length > 0)
			{
				UndeleteInfo childUndeleteInfo = undeleteInfo.ChildUndeleteInfos[0];

				PayItemCandidate payItemCandidate = PayItemCandidateFactory.GetFactory().CreateDefaultBusinessObject(job, null) as PayItemCandidate;
				PayItemCandidateFactory.GetFactory().RestoreDeletedObjectCore(payItemCandidate, childUndeleteInfo, false);
				budgetItem = PayItemBudgetItemFactory.GetFactory().CreateBudgetItem(job, payItemCandidate);
			}
			else
			{
				budgetItemUID = (Guid)columnValues[(int)mColumnValueIndices["BudgetItemUID"]];
				budgetItem = PayItemBudgetItemFactory.GetFactory().GetBudgetItem(job, budgetItemUID);
			}

			if (change == null)
			{
				if (UIHelper.IsUserInteractionAllowed)
				{
					ErrorHandler.Instance.ShowError(UIContent.ContractChangeDetailFactoryErrorCannotRestoreBecauseNoChange, null);
				}
			}
			else if (budgetItem == null)
			{
				if (UIHelper.IsUserInteractionAllowed)
				{
					ErrorHandler.Instance.ShowError(UIContent.ContractChangeDetailFactoryErrorCannotRestoreBecauseNoBudgetItem, null);
				}
			}
			else
			{
				contractChangeDetail = this.CreateContractChangeDetail(job, change, budgetItem, isPayItemOwner);
			}

			if (contractChangeDetail != null)
			{
				// Copies the saved column values onto the newly created detail.
				RestoreDeletedObjectCore(contractChangeDetail, undeleteInfo, false);
			}

			if (change != null)
			{
				// Runs whenever the change was found, even if restoring failed because the budget
				// item was missing.
				change.RequestCalculation();
			}

			return contractChangeDetail;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand()
			{
			}
		}

		/// <summary>
		/// Holds the arguments for NewBusinessObject, which casts the factory it receives to
		/// ContractChangeDetailFactory when building the detail.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Change mChange;
			private PayItemBudgetItem mBudgetItem;
			private bool mIsPayItemOwner;

			public CreateCommand(Job job, Change change, PayItemBudgetItem budgetItem, bool isPayItemOwner)
			{
				mJob = job;
				mChange = change;
				mBudgetItem = budgetItem;
				mIsPayItemOwner = isPayItemOwner;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new ContractChangeDetail(mJob, mChange, mBudgetItem, mIsPayItemOwner, (ContractChangeDetailFactory)factory);
			}
		}
	}
}
