/*
 * Creates and positions cost items, looks them up by column value, builds the right subclass from
 * a loaded row, and manages per-job state across job load and close. PostJobLoaded runs
 * version-gated upgrade passes for jobs being upgraded and refreshes scheduling flags. It then
 * subscribes change handlers on this factory and on the resource and resource-assembly factories.
 * HandleJobClosing removes those same handlers and clears the per-job dictionaries. Dependent cost
 * items hold lists of subject items, and the handlers here reload those lists or recalculate costs
 * when subjects change or are deleted. Most changes run inside BatchHelper scopes over the
 * factories they touch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using TalvoNix.SecurityServices;
using TalvoNix.DataAccess;
using System.Data.SqlClient;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using UserInterface = TalvoNix.UserInterface;
using System.Linq;
using System.Data.SqlTypes;
using TalvoNix.UserInterface;
using Configuration = TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	public partial class CostItemFactory
		: BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		/// <summary>
		/// Creates a default cost item and places it before costItem under the same parent. Returns
		/// null when costItem is null, when an item cannot be inserted before it, or when default
		/// creation yields nothing. Creation, move and property copies all run inside one
		/// BatchHelper scope on this factory.
		/// </summary>
		public CostItem InsertCostItem(CostItem costItem)
		{
			CostItem newCostItem = null;
			if (costItem != null && costItem.CanInsertBefore)
			{
				using (new BatchHelper(costItem.JobAttachedTo, this))
				{
					newCostItem = (CostItem)CreateDefaultBusinessObject(costItem.JobAttachedTo);
					if (newCostItem != null)
					{
						newCostItem.MoveTo((CostItem)costItem.Parent, costItem);
						// Items placed directly under the job's root inherit nothing. Under any
						// other parent, the new item takes the parent's segment, pay item, both
						// units, take-off quantity, currency and setup, so it starts out matching
						// the parent.
						if (costItem.Parent != this.GetRootCostItem(newCostItem.JobAttachedTo))
						{
							CostItem parent = (CostItem)costItem.Parent;
							newCostItem.CostSegment = parent.CostSegment;
							newCostItem.PayItem = parent.PayItem;
							newCostItem.UnitOfMeasure = parent.UnitOfMeasure;
							newCostItem.AlternateUnitOfMeasure = parent.AlternateUnitOfMeasure;
							newCostItem.TakeOffQuantity = parent.TakeOffQuantity;
							newCostItem.CurrencyUID = parent.CurrencyUID;
							newCostItem.CopySetupFromAnotherCostItem(parent);
						}
					}
				}
			}
			return newCostItem;
		}


		/// <summary>
		/// Convenience overload that discards the list of inserted copies.
		/// </summary>
		internal CostItem GetCopyTarget(CostItem costItem)
		{
			ArrayList insertedObjects = null;
			return GetCopyTarget(costItem, ref insertedObjects);
		}

		/// <summary>
		/// For an original-budget leaf that has a parent, inserts a copy before it, makes the
		/// original a child of that copy, and returns the copy. Any other input, including null, is
		/// returned unchanged. The copy is appended to insertedObjects, which is created on first
		/// use so callers may pass null.
		/// </summary>
		internal CostItem GetCopyTarget(CostItem costItem, ref ArrayList insertedObjects)
		{
			if (costItem != null && costItem.Parent != null && costItem.IsOriginalBudgetLeaf)
			{
				// The reproduction settings are snapshotted and restored in finally, so KeepAll
				// and IsInProgress apply only during this copy, even if it throws.
				ReproductionInfo savedAtStart = this.SavedReproductionInfo.Clone();
				try
				{
					this.SavedReproductionInfo.KeepAll();
					this.SavedReproductionInfo.IsInProgress = true;

					// Ownership and pay item are captured before the copy and reparenting so the
					// original values can be reapplied below.
					bool copyIsOwnedByPayItem = costItem.IsOwnedByPayItem;
					PayItem copyPayItem = costItem.PayItem;

					CostItem copy = costItem.CopyBefore(costItem, false);
					// A copy whose cost source is not a detail source is switched to the job's
					// detail cost source.
					if (!copy.CostSource.IsDetail)
						copy.CostSource = CostSourceFactory.GetFactory().GetDetailCostSource(copy.JobAttachedTo);
					if (insertedObjects == null)
						insertedObjects = new ArrayList();
					insertedObjects.Add(copy);


					// The original now sits under its copy, which takes its place in the tree.
					costItem.Parent = copy;

					// Both items are reassigned to the captured pay item: the original without
					// ownership, the copy with whatever ownership the original had.
					if (copyPayItem != null)
					{
						using (new BatchHelper(costItem.JobAttachedTo, PayItemFactory.GetFactory()))
						{
							costItem.AssignToPayItem(copyPayItem, false);
							copy.AssignToPayItem(copyPayItem, copyIsOwnedByPayItem);
						}
					}
					costItem = copy;
				}
				finally
				{
					this.SavedReproductionInfo.SetFromOther(savedAtStart);
				}
			}
			return costItem;
		}

		public CostItem GetCostItem(Job job, string wbsCode)
		{
			return (CostItem)this.GetBusinessObject(job, "WbsCode", wbsCode);
		}

		public CostItem GetCostItem(Job job, Guid UID)
		{
			return (CostItem)this.GetBusinessObject(job, UID);
		}

		/// <summary>Get the immediate children of <paramref name="parentCostItem"/></summary>
		public CostItem[] GetCostItems(Job job, CostItem parentCostItem)
		{
			// A null parentCostItem throws here because its UID is read.
			return this.ConvertArray(this.GetBusinessObjects(job, "ParentUID", parentCostItem.UID));
		}

		/// <summary>
		/// Same lookup as the child query above, but over the PBSParentUID column.
		/// </summary>
		public CostItem[] GetPBSCostItems(Job job, CostItem parentCostItem)
		{
			return this.ConvertArray(this.GetBusinessObjects(job, "PBSParentUID", parentCostItem.UID));
		}

		public ArrayList GetCostItems(Job job, CostSegment costSegment)
		{
			// A null segment returns the mEmptyArrayList field instead of querying, so changes a
			// caller makes to that list persist across calls.
			if (costSegment == null)
				return mEmptyArrayList;
			else
				return this.GetBusinessObjects(job, "CostSegmentUID", ((BusinessObject)costSegment).UID);
		}

		public CostItem[] GetUnassignedCostItems(Job job)
		{
			// Unassigned means PayItemUID equals Guid.Empty.
			return (CostItem[])this.GetBusinessObjects(job, "PayItemUID", Guid.Empty).ToArray(typeof(CostItem));
		}

		/// <summary>
		/// Lazily caches, per job in mRootCostItems, the item whose WbsCode is "0";
		/// HandleJobClosing clears the cache. If no such item exists, null is stored and the lookup
		/// repeats on every call.
		/// </summary>
		public CostItem GetRootCostItem(Job job)
		{
			if (mRootCostItems[job] == null)
				mRootCostItems[job] = this.GetBusinessObject(job, "WbsCode", "0");

			return (CostItem)mRootCostItems[job];
		}

		/// <summary>
		/// For non-library jobs the Bond id returns null without a lookup. Otherwise the first item
		/// matching PredefinedID is returned, or null if none match.
		/// </summary>
		public CostItem GetCostItemFromPredefinedId(Job job, CostItem.PredefinedItemIds predefinedId)
		{
			if (!job.IsLibraryJob && predefinedId == CostItem.PredefinedItemIds.Bond)
				return null;

			ArrayList costItems = this.GetBusinessObjects(job, "PredefinedID", (int)predefinedId);
			return (costItems.Count <= 0) ? null : (CostItem)costItems[0];
		}

		/// <summary>
		/// An id is unique when it is not a custom dependent and is not Bond, except that Bond is
		/// also unique in library jobs.
		/// </summary>
		public bool IsUniqueDependentCostItem(Job job, CostItem.PredefinedItemIds predefinedID)
		{
			return
				!IsCustomDependentCostItem(predefinedID) &&
				(predefinedID != CostItem.PredefinedItemIds.Bond || job.IsLibraryJob);
		}

		/// <summary>
		/// ToArray throws InvalidCastException if any item with the Bond predefined id is not a
		/// BondCostItem.
		/// </summary>
		public BondCostItem[] GetBondCostItems(Job job)
		{
			return (BondCostItem[])this.GetBusinessObjects
				(job, "PredefinedID", (int)CostItem.PredefinedItemIds.Bond).ToArray(typeof(BondCostItem));
		}

		public BondCostItem[] GetBondCostItemsFromRateMaster(Job job, Guid rateMasterGuid)
		{
			// Matches the DefaultBondRateTable column against the given rate master id.
			return (BondCostItem[])this.GetBusinessObjects(job, "DefaultBondRateTable", rateMasterGuid).ToArray(typeof(BondCostItem));
		}

		private CostItem[] ConvertArray(ArrayList costItems)
		{
			// Throws InvalidCastException if any element is not a CostItem.
			return (CostItem[])costItems.ToArray(typeof(CostItem));
		}


		/// <summary>
		/// Picks the concrete class from the row's CostItemType column. The dependent, markup,
		/// business tax, bond and finance types each map to their own subclass, while a null value
		/// or any other type yields a plain CostItem. For example, a value equal to
		/// CostItemTypes.Bond produces a BondCostItem.
		/// </summary>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			CostItem ci = null;
			object CostItem_TYPE = columnValues[(int)this.mColumnValueIndices["CostItemType"]];
			if (CostItem_TYPE != null)
			{
				if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.Dependent)
					ci = new DependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentDirectCost)
					ci = new DirectCostDependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentIndirectCost)
					ci = new IndirectCostDependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentManHours)
					ci = new ManHoursDependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentEquipHours)
					ci = new EquipHoursDependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentResourceUtilization)
					ci = new ResourceUtilizationDependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentAssemblyUtilization)
					ci = new AssemblyUtilizationDependentCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.Markup)
					ci = new MarkupCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.BusinessTax)
					ci = new BusinessTaxCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.Bond)
					ci = new BondCostItem(job, columnValues, this);
				else if ((int)CostItem_TYPE == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.Finance)
					ci = new FinanceCostItem(job, columnValues, this);
				else
					ci = new CostItem(job, columnValues, this);
			}
			else
			{
				ci = new CostItem(job, columnValues, this);
			}

			return ci;
		}

		/// <summary>
		/// Chooses what to clone from sourceJob: for bareBones, only items with CanBeDeleted false;
		/// for a library job, only auto-include items; otherwise all items. The result is copied
		/// into a new list before sorting by HiddenSort, so the lookup's list is not reordered.
		/// </summary>
		protected override IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
		{
			ArrayList objects = null;

			if (bareBones)
				objects = new ArrayList(this.GetBusinessObjects(sourceJob, "CanBeDeleted", false));
			else if (sourceJob.IsLibraryJob)
				objects = new ArrayList(this.GetBusinessObjects(sourceJob, "IsAutoInclude", true));
			else
				objects = new ArrayList(this.GetBusinessObjects(sourceJob));

			objects.Sort(new FastBusinessObjectFieldComparer(this, "HiddenSort"));

			return objects.OfType<BusinessObject>();
		}

		public override bool HasSecurityFields
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Drops every per-job cache this part of the factory keeps and unhooks the three change
		/// handlers added in PostJobLoaded before running the base cleanup.
		/// </summary>
		public override void HandleJobClosing(Job job)
		{
			mCachedCostItemStateChanges.Remove(job);
			mItemsBeingCloned.Remove(job);
			mCostItemsContributingToRollUp.Remove(job);
			mEmploymentsContributingToRollUp.Remove(job);
			mDBETotalCostsByJob.Remove(job);
			mDBECostsDirtyByJob.Remove(job);
			mRootCostItems.Remove(job);
			mDependenceFilterColumnNames.Remove(job);
			mIsFilterColumnNamesDirtyByJob.Remove(job);
			mBatchScheduleID.Remove(job);
			mDeletedExcelLinkColumnNames.Remove(job);
			mUnRolledUpCostItems.Remove(job);
			mJobsWithDependentAssignmentReproductionSuppressed.Remove(job);
			
			this.RemoveBusinessObjectsChangedEventHandler(job, HandleCostItemsChanged);
			ResourceFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleUtilizationSubjectItemsChanged);
			ResourceAssemblyFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleUtilizationSubjectItemsChanged);

			base.HandleJobClosing(job);
		}


		public override void PostJobLoaded(Job job)
		{
			// The base load runs first, so other factories' data is available to the upgrade
			// passes below.
			base.PostJobLoaded(job);

			/*
			 * This is the best time to perform upgrade routines that need to access data in other factories
			 * when loading an older job
			 */
			bool isJobLoading = BusinessObjectManager.Instance.IsJobUpgrading(job.Code);
			// Both upgrade sections are gated on the job upgrading, not merely loading.
			if (isJobLoading)
			{
				// Jobs older than this version get IsDependentSubjectItemLeaf recalculated over
				// all items in sorted order.
				if (Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "21.1.0.4"))
				{
					ArrayList costItems = this.GetBusinessObjects(job);
					costItems.Sort();
					using (new BatchHelper(job, PayItemFactory.GetFactory(), this))
					{
						foreach (CostItem ci in costItems)
							ci.CalculateIsDependentSubjectItemLeaf();
					}
				}

				if (Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "19.1.0.0"))
				{
					//set all the CI's with the (lump sum) driver type to Fixed Quantity
					Guid fixedDriver = QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(job).UID;

					Guid superiorDriver = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(job).UID;

					// Only items on the superior cost item driver whose unit is lump sum are moved
					// to the fixed driver; a null unit counts as not lump sum.
					var subordinates = this.GetBusinessObjects(job, "QuantityDriverUID", superiorDriver)
						.OfType<CostItem>()
						.Where(ci => ci.UnitOfMeasure?.IsLumpSum ?? false)
						.ToArray();

					using (new BatchHelper(job, this))
					{
						foreach (CostItem ci in subordinates)
							ci.SetQuantityDriverUID(fixedDriver, true);
					}
				}
			}

			// Runs on every load: direct children of the root refresh their scheduled state, then
			// every item recalculates its schedule WBS flag.
			using (new BatchHelper(job, this))
			{
				CostItem rootCostItem = this.GetRootCostItem(job);

				// A job with no WbsCode "0" item skips the child refresh but still runs the WBS
				// pass.
				if (rootCostItem != null)
				{
					ArrayList costItems = this.GetBusinessObjects(job, "ParentUID", rootCostItem.UID);

					foreach (CostItem ci in costItems)
						ci.UpdateIsScheduled();
				}

				ArrayList allCostItems = this.GetBusinessObjects(job);
				foreach (CostItem ci in allCostItems)
					ci.CalcIsScheduleWBS();
			}

			if (isJobLoading)
			{
				/// Upgrade the old calculation and columns
				List<CostItem> costItems = this.GetBusinessObjects(job).Cast<CostItem>().ToList();
				costItems.Sort();
				bool isDeltaCalc = Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "19.2.0.27");

				if (Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "25.5.0.0"))
				{
					//New IsDRP logic relies on the state of this calculation before DownRollDirtyCostItems;
					InitializeDependentSubjectItems(job);
					// Snapshots each item's leaf flag, plus the total cost and subject set of each
					// non-utilization dependent, into fields for later upgrade logic.
					mUpgradeOldIsDependentSubjectItemLeaf = costItems.ToDictionary(ci => ci, ci => ci.IsDependentSubjectItemLeaf);
					mUpgradeOldDependencies = new Dictionary<DependentCostItemBase, (double, HashSet<CostItem>)>();
					foreach (var dependent in this.GetDependentCostItems(job))
					{
						if (dependent is UtilizationDependentCostItemBase)
							continue;
						var subjects = dependent.SubjectItems.OfType<CostItem>().ToHashSet();
						var totalCost = dependent.TotalCost;
						mUpgradeOldDependencies.Add(dependent, (totalCost, subjects));
					}
				}
				using (new BatchHelper(job, PayItemFactory.GetFactory(), this))
				{
					foreach (CostItem ci in costItems)
					{
						// CostItemPlug may be null; items without a plug are skipped.
						if (isDeltaCalc)
							ci.CostItemPlug?.SummarizePlugs();

						//need to set before setting isLeaf or isDelta (when setting isleaf it checks isSuspended)
						ci.UpdateIsSuspended(false);

						// In library jobs, items that are neither predefined nor dependent have
						// their auto-include flag updated.
						if (job.IsLibraryJob && !ci.IsPredefined && !(ci is DependentCostItemBase))
							ci.UpdateIsAutoInclude(false);
						// The order is fixed: suspended state first, then leaf, then delta, and
						// finally costs are marked dirty.
						ci.CalculateIsLeaf();
						ci.UpdateIsDelta();

						// Force a recalculation of dirty costs
						ci.SetCostsDirty(false);
					}

					// Once every item is updated, the root recomputes its pay quantity.
					CostItem root = this.GetRootCostItem(job);
					if (root != null)
						root.SetPayQuantity();
				}
			}

			// Attached only at the end of loading; HandleJobClosing removes these same three
			// handlers.
			this.AddBusinessObjectsChangedEventHandler(job, HandleCostItemsChanged);
			ResourceFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleUtilizationSubjectItemsChanged);
			ResourceAssemblyFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleUtilizationSubjectItemsChanged);
		}


		/// <summary>
		/// Removes the deleted item from every dependent's subject list. It then deletes dependent
		/// assignments that name it as subject, except any whose dependent is the item itself. A
		/// null item does nothing.
		/// </summary>
		internal void OnSubjectItemDeleted(BusinessObject subjectItem)
		{
			if (subjectItem != null)
			{
				// remove the deleted item as a subject item of each dependent cost item
				foreach (DependentCostItemBase dep in this.GetDependentCostItems(subjectItem.JobAttachedTo))
					dep.RemoveSubjectItem(subjectItem);

				// delete all of the dependent assignments where deleted item was a subject item
				var depAssignments = DependentAssignmentFactory.GetFactory()
					.GetBusinessObjects(subjectItem.JobAttachedTo, "SubjectItemUID", subjectItem.UID)
					.OfType<DependentAssignment>()
					.Where(da => subjectItem != da.Dependent);

				// ToList materializes the query before deleting, so the source collection is not
				// enumerated while assignments are removed.
				foreach (DependentAssignment depAssignment in depAssignments.ToList())
					depAssignment.Delete(this, true);
			}
		}

		/// <summary>
		/// A null list means all dependent items in the job. Items are loaded in reverse list
		/// order, last to first, inside one batch.
		/// </summary>
		internal void LoadSubjectItems(Job job, List<DependentCostItemBase> dependentItems, bool keepExisting)
		{
			using (new BatchHelper(job, this))
			{
				if (dependentItems == null)
					dependentItems = this.GetDependentCostItems(job);

				for (int i = dependentItems.Count - 1; 0 <= i; i--)
					dependentItems[i].LoadSubjectItems(keepExisting);
			}
		}

		/// <summary>
		/// DRPTP Phase 5:  Generates a list of descriptions for dependent item costitems that are
		/// mutually dependent on one another.
		/// </summary>
		/// <example>For CIs 'ConsultingContract' and 'Managers' mutually dependent upon one another,
		/// list output would be:
		///		ConsultingContract - Managers
		///		Managers           - ConsultingContract
		/// </example>
		private List<string> GetCircularDependencyDescriptions(IEnumerable<DependentCostItemBase> dependentCostItems)
		{
			// A dependent is listed when one of its subjects is a dependent that in turn lists it
			// as a subject. Only direct two-way pairs are found, not longer cycles.
			return dependentCostItems
				.Where(depCi => depCi.SubjectItems
					.OfType<DependentCostItemBase>()
					.Where(dci => dci.SubjectItems.Contains(depCi))
					.Any())
				.Select(depCi => depCi.Description)
				.ToList();
		}

		private void HandleJobMergeFinished(Job job)
		{
			// After a merge, every cost in the job is marked dirty.
			this.SetCostsDirty(job);
		}

		private void HandleRemoveCostDetails(Job job)
		{
			// Queues RemoveCostDetailsWork as business-object work and DeleteReadTablesWork as
			// database work, by method name, each receiving the job as its only argument.
			BusinessObjectRequestManager.RequestWork(new[] { job }, this, "RemoveCostDetailsWork", null, new object[] { job });
			DataAccessManager.RequestDatabaseWork(this, "DeleteReadTablesWork", new object[] { job });
		}

		/// <summary>
		/// Skips assembly components. Dependent items lose all their add-ons; other items lose
		/// their visible employments, adjustment and plug, and are marked cost-dirty.
		/// </summary>
		private void RemoveCostDetailsWork(Job job)
		{
			// check if this was called in error (called job is not initialized)
			if (!job.IsLoaded)
				return;

			using (new BatchHelper(job, EmploymentFactory.GetFactory()))
			{
				foreach (CostItem costItem in this.GetBusinessObjects(job))
				{
					// only do work if CI is not a component of an AC
					if (costItem.IsCostItemAssemblyComponent)
						continue;

					if (costItem is DependentCostItem)
					{
						DependentCostItem depCostItem = (DependentCostItem)costItem;

						ArrayList addOns = CostItemAddOnFactory.GetFactory().GetCostItemAddOns(job, depCostItem);
						while (addOns.Count > 0)
							((CostItemAddOn)addOns[0]).Delete(depCostItem);
					}
					else
					{
						List<Employment> imvEmployments = costItem.GetImmediateVisibleEmployments(false);

						// Each employment is deleted and then removed from the local list, until
						// the list is empty.
						while (imvEmployments.Count > 0)
						{
							imvEmployments[0].Delete(this);
							imvEmployments.RemoveAt(0);
						}

						// remove the costitem work adjustment, if one exists
						costItem.DeleteAdjustment();

						// remove the cost item plug, if one exists
						costItem.DeletePlug();

						// need to recalc costs since we removed detail
						costItem.SetCostsDirty();
					}
				}
			}
		}

		/// <summary>
		/// Drops the Reads and ReadCostItems user tables if they exist. Each drop is wrapped
		/// separately, so a failure is logged and the next table is still attempted.
		/// </summary>
		private void DeleteReadTablesWork(Job job)
		{
			using (SqlConnection connection = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
			{
				string[] tableNames = new string[] { "Reads", "ReadCostItems" };

				foreach (string tableName in tableNames)
				{
					using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(
						string.Format("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'U')) DROP TABLE [dbo].[{0}]", tableName)))
					{
						try
						{
							cmd.Connection = connection;
							cmd.ExecuteNonQuery();
						}
						catch (Exception ex)
						{
							Configuration.LogManager.Log(ex);
						}
					}
				}
			}
		}

		public bool IsDependentAssignmentReproductionSuppressed(Job job)
		{
			// Both accessors lock the same set; setting true adds the job, and false removes it.
			lock (mJobsWithDependentAssignmentReproductionSuppressed)
				return mJobsWithDependentAssignmentReproductionSuppressed.Contains(job);
		}

		public void IsDependentAssignmentReproductionSuppressed(Job job, bool value)
		{
			lock (mJobsWithDependentAssignmentReproductionSuppressed)
			{
				if (value)
					mJobsWithDependentAssignmentReproductionSuppressed.Add(job);
				else
					mJobsWithDependentAssignmentReproductionSuppressed.Remove(job);
			}
		}

		internal static string GetCopyDependentCustomMessage(Job job)
		{
			// Fills the copy-dependent message with the library description for library jobs, or
			// with the job's readable code in single quotes otherwise.
			return string.Format(
					UserInterface.UIContent.CostItemCopyDependentCustom,
					job.IsLibraryJob ? UserInterface.UIContent.LibraryDescription : string.Format("'{0}'", job.ReadableCode));
		}

		/// <summary>
		/// Reloads subject items twice, first with IgnoreSubjectCosts set and then with it cleared.
		/// The flag is static, so it affects all DependentCostItem instances during the first pass.
		/// The finally resets it if a load throws.
		/// </summary>
		public override void PostCurrencyExchangeRateUpdated(Job job, Guid currencyUid)
		{
			try
			{
				List<DependentCostItemBase> dependents = this.GetDependentCostItems(job);
				DependentCostItem.IgnoreSubjectCosts = true;
				LoadSubjectItems(job, dependents, true);
				DependentCostItem.IgnoreSubjectCosts = false;
				LoadSubjectItems(job, dependents, true);
			}
			finally
			{
				DependentCostItem.IgnoreSubjectCosts = false;
			}
		}

		/// <summary>
		/// Maps the sending factory to a utilization column and dependent type. Resources use
		/// UtilizationCount with resource-utilization dependents, and assemblies use
		/// UtilizationHours with assembly-utilization dependents. Events from any other factory are
		/// ignored.
		/// </summary>
		private void HandleUtilizationSubjectItemsChanged(BusinessObjectsChangedEventArgs args)
		{
			string utilizationColumnName = null;
			CostItem.CostItemTypes depCostItemType = CostItem.CostItemTypes.CostItem;



			if (args.Factory == ResourceFactory.GetFactory())
			{
				utilizationColumnName = "UtilizationCount";
				depCostItemType = CostItem.CostItemTypes.DependentResourceUtilization;
			}
			else if (args.Factory == ResourceAssemblyFactory.GetFactory())
			{
				utilizationColumnName = "UtilizationHours";
				depCostItemType = CostItem.CostItemTypes.DependentAssemblyUtilization;
			}

			if (string.IsNullOrEmpty(utilizationColumnName))
				return;

			Job job = args.Job;

			var costItems = this.GetBusinessObjects(job, "CostItemType", (int)depCostItemType).OfType<DependentCostItemBase>();
			// Nothing happens when the job has no dependents of the matching type.
			if (costItems.Any())
			{
				// A full reload is needed if any subject was created or deleted, or if a changed
				// column is used in the job's dependence filter.
				bool recalcRequired =
					args.CreatedArgsList.Count > 0 ||
					args.DeletedArgsList.Count > 0 ||
					args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(
						e => e.ColumnNames.OfType<string>().Any(columnName =>
							e.IsChanged(columnName) && IsColumnNameUsedInDependenceFilter(job, args.Factory, columnName)));


				using (new BatchHelper(job, EmploymentFactory.GetFactory(), ResourceFactory.GetFactory(), ResourceAssemblyFactory.GetFactory()))
				{
					// Deletions are processed before the reload, then all matching dependents are
					// reloaded in sorted order.
					if (recalcRequired)
					{
						//take care of previous subject item deletions
						foreach (BusinessObject subjectItem in
							args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Select(e => e.DeletedObject))
						{
							this.OnSubjectItemDeleted(subjectItem);
						}

						List<DependentCostItemBase> dependents = costItems
							.OfType<DependentCostItemBase>()
							.ToList();
						dependents.Sort();
						this.LoadSubjectItems(job, dependents, true);
						return;
					}
					else
					{
						/// recalc if the updated bo/column is within the dependency chain of the dependent cost item
						var dependentsToLoad = args.UpdatedArgsList
							.OfType<BusinessObjectUpdatedEventArgs>()
							.Where(e => e.IsChanged(utilizationColumnName))
							.SelectMany(e => costItems.Where(ci => ci.IsDependentOn(e.UpdatedObject))) //in the case that a change is detected on a specific row/column
							.Distinct()
							.ToList();
						// Each affected dependent appears once after Distinct and recalculates its
						// cost in sorted order; if none changed, nothing is recalculated.
						if (dependentsToLoad.Any())
						{
							dependentsToLoad.Sort();
							foreach (var dependent in dependentsToLoad)
								dependent.RecalcCost();
						}
					}
				}
			}
		}
	}
}
