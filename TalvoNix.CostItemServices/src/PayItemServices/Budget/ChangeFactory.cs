/*
 * Keeps one shared factory that creates, looks up and lists Change objects per job, and supplies
 * enumeration types, fixed value lists and localized captions for the ChangeStatus and ChangeType
 * columns. Work requested while a job's batch is open is held in two per-job collections: jobs
 * whose changes need renumbering and changes awaiting Calculate. EndBatchOperationEx drains both,
 * and HandleJobClosing discards a closing job's entries. CreateCompensatingChanges turns each
 * budget item's current quantity, man-hour and cost deltas into budget change details, grouped
 * under one change or one change per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TalvoNix.DataFoundationServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;
using System.Collections;
using System.Runtime.InteropServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.Budget {
	/// <summary>
	/// ChangeFactory is responsible for List and Validation of Change Business Objects.
	/// </summary>
	public class ChangeFactory : BusinessObjectFactory, ICloudObsoleteFactory {
		/// <summary>
		/// Created when the type initializes, so the constructor's subscription to the currency
		/// event is made once for the process.
		/// </summary>
		private static readonly ChangeFactory mInstance = new ChangeFactory();
		/// <summary>
		/// All names of ChangeStatuses, returned as the predefined values of the ChangeStatus
		/// column.
		/// </summary>
		internal static readonly string[] mPredefinedChangeStatuses = Enum.GetNames(typeof(Change.ChangeStatuses));
		/// <summary>
		/// Only these four change types, in this order, are offered as predefined values of the
		/// ChangeType column.
		/// </summary>
		internal static readonly string[] mPredefinedChangeTypes = new[] {
																			(Change.ChangeTypes.BudgetMove),
																			(Change.ChangeTypes.QuantityChange),
																			(Change.ChangeTypes.ContractChange),
																			(Change.ChangeTypes.ContractUnitPriceChange)
																		 }.Select(driver =>
																					  Enum.GetName(typeof(Change.ChangeTypes), driver)).ToArray();

		/// <summary>
		/// Jobs whose renumbering was asked for during a batch; EndBatchOperationEx removes a job
		/// and renumbers its changes.
		/// </summary>
		private HashSet<Job> mJobsToReorder = new HashSet<Job>();
		/// <summary>
		/// Per job, the changes waiting for Calculate, kept sorted by RequestCalculation so a
		/// change is listed once.
		/// </summary>
		private Dictionary<Job, ArrayList> mChangesToCalculate = new Dictionary<Job, ArrayList>();

		private ChangeFactory() {
			{
				CurrencyFactory.GetFactory().JobDefaultCurrencyChanged +=
					HandleJobDefaultCurrencyChanged;
			}
		}

		public static void Initialize() {
			mInstance.Init(new Change(), "Changes");

			// The array alternates enum name and localized caption, so each name is followed by
			// its display text.
			mInstance.AddLocalizedColumnValues("ChangeType", new[] {
				Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.BudgetMove),
				UIContent.ChangeTypeBudgetMove,
				Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.ContractChange),
				UIContent.ChangeTypeContractChange,
				Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.QuantityChange),
				UIContent.ChangeTypeQuantityChange,
				Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.ContractUnitPriceChange), 
				UIContent.ChangeTypeContractUnitPriceChange
			});

			mInstance.AddLocalizedColumnValues("ChangeStatus", new[] {
				Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Pending),
				UIContent.ChangeStatusPending,
				Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Approved),
				UIContent.ChangeStatusApproved,
				Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Rejected),
				UIContent.ChangeStatusRejected
			});
		}

		public static ChangeFactory GetFactory() {
			return mInstance;
		}

		protected override void PostInit() {
			base.PostInit();
			AddEnablingDependency("IsApproved", "IsRejected", "ChangeStatus",
				"ChangeStatusId", "ChangeType", "ChangeTypeId", 
				"Description", "Note", "UserTag1UID", "UserTag2UID", 
				"UserTag3UID", "UserDefined1", "UserDefined2", "UserDefined3");
		}

		/// <summary>
		/// The pending renumbering and calculation entries are dropped so no deferred work runs for
		/// a job that is closing.
		/// </summary>
		public override void HandleJobClosing(Job job) {
			CompositeChangeDetailFactory.GetFactory().HandleJobClosing(job);
			mJobsToReorder.Remove(job);
			mChangesToCalculate.Remove(job);
			base.HandleJobClosing(job);
		}

		public override void HandleJobReady(Job job) {
			CompositeChangeDetailFactory.GetFactory().PostJobLoaded(job);
			base.HandleJobReady(job);
		}

		private void HandleJobDefaultCurrencyChanged(Job job) {
			// Jobs that are not loaded are skipped.
			if (job.IsLoaded) {
				CurrencyFactory.GetFactory().GetDefaultCurrency(job);
				// The batch groups the per-change update notifications raised in the loop.
				using ( BatchHelper batch = new BatchHelper(job, this) ) {
					foreach ( Change change in GetBusinessObjects(job).OfType<Change>() ) {
						change.OnBusinessObjectUpdated("CurrencyUID", change.CurrencyUID);
						change.OnBusinessObjectUpdated("DisplayedCurrencyName", change.DisplayedCurrencyName);
					}
				}
			}
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
			return new Change(job, columnValues, this);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job) {
			return CreateChange(job, -1);
		}

		public Change CreateChange(Job job, int id) {
			return (Change)CreateBusinessObject(job, new CreateCommand(job, id), new GetCommand(id));
		}

		public Change GetChange(Job job, int id) {
			return (Change)GetBusinessObject(job, new GetCommand(id));
		}

		public Change GetChange(Job job, Guid uid) {
			return (Change)GetBusinessObject(job, uid);
		}

		/// <summary>
		/// descending takes precedence over sort: sort=false with descending=true still yields
		/// descending ChangeID order; with both false the factory's own order is returned.
		/// </summary>
		public IEnumerable<Change> GetChanges(Job job, bool sort = false, bool descending = false) {
			var changes = GetBusinessObjects(job).OfType<Change>();
			if ( descending )
				return changes.OrderByDescending(c => c.ChangeID);
			return sort ? changes.OrderBy(c => c.ChangeID) : changes;
		}

		protected override void BeginBatchOperationEx(Job job) {
			CompositeChangeDetailFactory.GetFactory().BeginBatchOperation(job);
		}

		/// <summary>
		/// Order is renumbering, then calculation, then ending the detail factory's batch.
		/// </summary>
		protected override void EndBatchOperationEx(Job job) {
			if ( mJobsToReorder.Remove(job) )
				ReorderChanges(job);

			ArrayList changes;
			if ( mChangesToCalculate.TryGetValue(job, out changes) && changes != null ) {
				// The entry is removed before the loop, so any request made during Calculate goes
				// into a new list rather than the one being enumerated.
				mChangesToCalculate.Remove(job);
				using ( BatchHelper b = new BatchHelper(job, this) ) {
					foreach ( Change change in changes )
						change.Calculate();
				}
			}

			CompositeChangeDetailFactory.GetFactory().EndBatchOperation(job);
		}

		public override Type GetEnumeration(string columnName) {
			switch ( columnName ) {
				case "ChangeStatusId":
					return typeof(Change.ChangeStatuses);
				case "ChangeTypeId":
					return typeof(Change.ChangeTypes);
			}
			return base.GetEnumeration(columnName);
		}

		protected override object[] GetPredefinedValuesInternal(string columnName) {
			switch ( columnName ) {
				case "ChangeStatus":
					return mPredefinedChangeStatuses;
				case "ChangeType":
					return mPredefinedChangeTypes;
			}
			return base.GetPredefinedValuesInternal(columnName);
		}

		public override bool CanRemoveAttentionFromDisplayStyle { get { return false; } }

		/// <summary>
		/// Batches both detail factories for the whole delete; the helper is handed back as args
		/// and disposed in PostDeleteBusinessObjects.
		/// </summary>
		protected override object PreDeleteBusinessObjects(Job job, ArrayList businessObjects) {
			return new BatchHelper(job, BudgetChangeDetailFactory.GetFactory(), ContractChangeDetailFactory.GetFactory());
		}

		protected override void PostDeleteBusinessObjects(Job job, object args) {
			((BatchHelper)args).Dispose();
		}

		public override bool HasSecurityFields { get { return true; } }

		public override void ReloadCaptions(BusinessObjectFactory providerFactory, string specificColumnName) {
			base.ReloadCaptions(providerFactory, specificColumnName);
		}

		/// <summary>
		/// Must run on the business object thread, otherwise it throws. Returns an empty list when
		/// all three flags are false or items is empty. items is sorted in place, so the caller's
		/// list is reordered.
		/// </summary>
		public ArrayList CreateCompensatingChanges(Job job, ArrayList items, bool separateChangePerItem, bool includeQuantity, bool includeManHours, bool includeTotalCost) {
			if (!IsBusinessObjectThread)
				throw CreateBOThreadException("Calling CreateCompensatingChanges() from the non-BO Thread", job, this, null);

			ArrayList changes = new ArrayList();
			if ( (includeQuantity || includeManHours || includeTotalCost) && items.Count > 0 ) {
				using ( BatchHelper batch = new BatchHelper(job, CostItemFactory.GetFactory(), CompositeChangeDetailFactory.GetFactory(), this, BudgetChangeDetailFactory.GetFactory()) ) {
					Change change = null;
					items.Sort();
					foreach (BusinessObject b in items) {
						CostItem costItem = b as CostItem;
						Account account = b as Account;

						IBudgetItem budgetItem = null;
						if ( costItem != null ) {
							// Allocation distributions are always skipped; when quantity is not
							// included, non-leaf cost items are skipped too.
							if ( costItem.IsAllocationDistribution || (!includeQuantity && !costItem.IsLeaf) )
								continue;
							budgetItem = costItem.BudgetItem;
						} else if ( account != null )
							budgetItem = (IBudgetItem)account.BudgetItem;

						if ( budgetItem != null ) {
							// Per item, detail starts null, so every item gets its own detail;
							// localChange starts null when each item needs its own change, else it
							// reuses the shared change.
							Change localChange = separateChangePerItem ? null : change;
							BudgetChangeDetail detail = null;
							if ( includeQuantity ) {
								// Quantity alone makes a QuantityChange; combined with man-hours
								// or cost, the overload defaults to ContractChange.
								if ( !includeManHours && !includeTotalCost )
									CreateCompensatingChange(job, budgetItem, budgetItem.GetCurrentBudgetQuantityDelta().StoredValue, (d, delta) => d.QuantityChange = new Quantity(d, delta, ViewDependentValueType.Stored), ref localChange, ref detail, Change.ChangeTypes.QuantityChange);
								else
									CreateCompensatingChange(job, budgetItem, budgetItem.GetCurrentBudgetQuantityDelta().StoredValue, (d, delta) => d.QuantityChange = new Quantity(d, delta, ViewDependentValueType.Stored), ref localChange, ref detail);
							}
							if ( includeManHours ) {
								CreateCompensatingChange(job, budgetItem, budgetItem.GetCurrentBudgetManHoursDelta(), (d, delta) => d.ManHourChange = delta, ref localChange, ref detail);
							}
							if ( includeTotalCost ) {
								var totalCostDeltaArray = budgetItem.GetCurrentBudgetTotalCostDelta();
								// One call per child cost category, each writing that category's
								// delta onto the same detail.
								foreach ( var childIndex in CostCategoryManager.ChildCostCategoryIndices )
									CreateCompensatingChange(job, budgetItem, totalCostDeltaArray[childIndex], (d, delta) => d.SetTotalCost(childIndex, delta), ref localChange, ref detail);
							}
							if ( localChange != null ) {
								changes.Add(localChange);
								// With a shared change, the change created for an earlier item
								// carries over to the next.
								if ( !separateChangePerItem ) change = localChange;
							}
						}
					}
				}
			}
			return changes;
		}

		private void CreateCompensatingChange(Job job, IBudgetItem budgetItem, double delta, Action<BudgetChangeDetail, double> valueSetter, ref Change change, ref BudgetChangeDetail detail) {
			CreateCompensatingChange(job, budgetItem, delta, valueSetter, ref change, ref detail, Change.ChangeTypes.ContractChange);
		}

		private void CreateCompensatingChange(Job job, IBudgetItem budgetItem, double delta, Action<BudgetChangeDetail, double> valueSetter, ref Change change, ref BudgetChangeDetail detail, Change.ChangeTypes changeType) {
			// Deltas of 1e-8 or less count as zero; for example 5e-9 creates nothing. The change
			// and detail are created only for the first delta above that.
			if ( Math.Abs(delta) > 0.00000001 ) {
				if ( detail == null ) {
					if ( change == null ) {
						change = (Change)CreateDefaultBusinessObject(job);
						// Type and BudgetItemsAreAccounts are set only when the change is created,
						// so a reused change keeps the values from the item that created it.
						change.ChangeTypeId = (int)changeType;
						change.BudgetItemsAreAccounts = (budgetItem is AccountBudgetItem);
					}
					detail = BudgetChangeDetailFactory.GetFactory().CreateBudgetChangeDetail(job, change, budgetItem);
				}
				valueSetter(detail, delta);
			}
		}

		private void ReorderChanges(Job job) {
			// During a batch the job is only recorded; EndBatchOperationEx performs the
			// renumbering later.
			if ( IsBatchOperationInProgress(job) ) { mJobsToReorder.Add(job); return; }
			ReorderChanges(job, GetChanges(job, true).ToList());
		}

		/// <summary>
		/// Renumbers ChangeID from 1 in list order, written directly with constraints disabled; for
		/// example sorted IDs 3, 7, 9 become 1, 2, 3.
		/// </summary>
		internal void ReorderChanges(Job job, IList<Change> changes) {
			using ( BatchHelper b = new BatchHelper(job, true, this) ) {
				b.DisableConstraints(this);
				b.BeginBatchOperation();
				for ( int position = 0; position < changes.Count; position++ ) {
					changes[position].SetColumnValueDirect("ChangeID", position + 1);
				}
			}
		}

		internal void RequestCalculation(Change change) {
			ArrayList changes;
			// The per-job list is created on first request.
			if ( !mChangesToCalculate.TryGetValue(change.JobAttachedTo, out changes) || changes == null ) {
				changes = new ArrayList();
				mChangesToCalculate[change.JobAttachedTo] = changes;
			}
			// A negative result is the complement of the insert position, so inserting at ~i keeps
			// the list sorted; for [A, C] and B, the search returns ~1 and B goes in at 1. A
			// change already present is found and not added again.
			int i = changes.BinarySearch(change);
			if ( i < 0 )
				changes.Insert(~i, change);
		}

		protected class GetCommand : GetBusinessObjectCommand {
			public GetCommand(int id) {
				// Looks up a change by its ChangeID.
				mColumnValues["ChangeID"] = id;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand {
			private Job mJob;
			private int mID;

			public CreateCommand(Job job, int id) {
				mJob = job;
				mID = id;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
				// Builds the Change from the job and id stored by the constructor, using the
				// factory passed in.
				return new Change(mJob, mID, (ChangeFactory)factory);
			}
		}
	}
}
