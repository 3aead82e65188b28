/*
 * Maintains the price breakdown tree of predefined and cost-item-linked PBS items for each job,
 * and keeps it consistent with the cost items it summarizes. A single factory instance listens for
 * cost item and job changes. It rebuilds the predefined tree from PBSOrderInfo, creates or deletes
 * items linked to cost items, and recalculates costs bottom-up. It then reruns the bond, business
 * tax and finance calculation through UpdateBond. Other helpers drive markup so that the target
 * price or margin reaches a requested value. During job upgrade, the target price is captured in
 * HandleJobReady and the warnings comparing old and new prices are reported there and in
 * HandlePostJobReady, which then clears that shared state.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;
using TalvoNix.ResourceServices;
using TalvoNix.DataAccess;
using Configuration = TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.PayItemServices
{
	public partial class PBSItemFactory : BusinessObjectFactory, IBareBonesFactory
	{
		/// <summary>
		/// The sole instance; its private constructor subscribes to job updates once for the whole
		/// process, so all jobs share this object and any per-job state lives in dictionaries keyed
		/// by Job.
		/// </summary>
		private static readonly PBSItemFactory mInstance = new PBSItemFactory();

		/// <summary>
		/// Created once on the first HandleJobReady and reused for every job, so HandleJobClosing
		/// can remove the same delegate it registered.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemsChangedHandler;
		/// <summary>
		/// Target price TotalCost captured at the start of HandleJobReady; the upgrade messages
		/// compare it with the recalculated price, and HandlePostJobReady resets it to null. It is
		/// shared across jobs, not keyed by job.
		/// </summary>
		private double? mOldTargetPriceBeforeUpgrade;

		/// <summary>
		/// These upgrade lists are read by the upgrade warning methods and emptied in
		/// HandlePostJobReady after each job is ready.
		/// </summary>
		public List<CostItem> mUpgradedCostItems = new List<CostItem>();
		public List<Resource> mUpgradedResources = new List<Resource>();
		/// <summary>
		/// Each tuple holds a dependent cost item, its old and new cost, and the cost items removed
		/// from and added to its dependencies, in that order as read by
		/// ShowUpgradedAllocationDependencyChanges.
		/// </summary>
		public List<(DependentCostItemBase, double, double, List<CostItem>, List<CostItem>)> mUpgradedAllocationDependencyChanges = new List<(DependentCostItemBase, double, double, List<CostItem>, List<CostItem>)>();

		/// <summary>
		/// Values are stored as ints in the PredefinedID column; the numbering has gaps, and
		/// UpgradeData deletes rows whose stored value is no longer defined here.
		/// </summary>
		public enum PredefinedID
		{
			TargetPrice = 0,
			Profit = 1,
			IndirectCostMarkup = 2,
			DirectCostMarkup = 3,
			Cost = 4,
			IndirectCost = 5,
			BusinessOverhead = 6,
			PrimeBond = 10,
			PriceAddOn = 11,
			JobFinancing = 12,
			JobOverhead = 14,
			JobOverheadList = 18,
			DirectCost = 19,
			BusinessOverheadList = 20,
			DirectCostList = 21,
			CostItem = 23,
			Markup = 24,
		}

		/// <summary>
		/// Stored in the PBSItemType column; CreateExistingBusinessObject uses it to pick the
		/// PBSItem subclass to build for a loaded row.
		/// </summary>
		public enum PBSItemType
		{
			Default = 0,
			BusinessTax = 4,
			Bond = 5,
			Finance = 6,
			DependentCostItem = 10,
			IndependentCostItem = 11,
			CostItemList = 12
		}

		#region Default PBS Item Descriptions
		/// <summary>
		/// Built on first use by GetPBSItemDefaultDescription and kept for the process.
		/// </summary>
		private static Dictionary<PredefinedID, string> mPBSItemDefaultDescriptions = null;

		/// <summary>
		/// set the default pbs item descriptions for predefined pbs items
		/// </summary>
		/// <param name="id">predefined item id</param>
		/// <returns>default pbs item description</returns>
		public static string GetPBSItemDefaultDescription(PredefinedID id)
		{
			// The map is filled lazily on the first call; an id with no entry here, such as
			// CostItem, makes the dictionary indexer throw KeyNotFoundException.
			if (mPBSItemDefaultDescriptions == null)
			{
				mPBSItemDefaultDescriptions = new Dictionary<PredefinedID, string>();

				mPBSItemDefaultDescriptions[PredefinedID.TargetPrice] = "Target Price";
				mPBSItemDefaultDescriptions[PredefinedID.Profit] = "Target Profit";
				mPBSItemDefaultDescriptions[PredefinedID.Markup] = "Markup";
				mPBSItemDefaultDescriptions[PredefinedID.IndirectCostMarkup] = "Indirect Cost Markup";
				mPBSItemDefaultDescriptions[PredefinedID.DirectCostMarkup] = "Direct Cost Markup";
				mPBSItemDefaultDescriptions[PredefinedID.Cost] = "Total Cost";
				mPBSItemDefaultDescriptions[PredefinedID.IndirectCost] = "Indirect Cost";
				mPBSItemDefaultDescriptions[PredefinedID.PrimeBond] = "Prime Bond";
				mPBSItemDefaultDescriptions[PredefinedID.PriceAddOn] = "Price % Add-On";
				mPBSItemDefaultDescriptions[PredefinedID.JobFinancing] = "Job Financing";
				mPBSItemDefaultDescriptions[PredefinedID.BusinessOverhead] = "Business Overhead";
				mPBSItemDefaultDescriptions[PredefinedID.BusinessOverheadList] = "Business Overhead Items";
				mPBSItemDefaultDescriptions[PredefinedID.JobOverhead] = "Job Overhead";
				mPBSItemDefaultDescriptions[PredefinedID.JobOverheadList] = "Job Overhead Items";
				mPBSItemDefaultDescriptions[PredefinedID.DirectCost] = "Direct Cost";
				mPBSItemDefaultDescriptions[PredefinedID.DirectCostList] = "Direct Cost Items";
			}

			return mPBSItemDefaultDescriptions[id];
		}
		#endregion

		/// <summary>
		/// Runs once for the singleton, so HandleJobsUpdated is registered exactly one time.
		/// </summary>
		private PBSItemFactory()
		{
			// handle job re-calc for target price
			JobFactory.GetFactory().BusinessObjectsUpdated +=
				new JobServices.BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleJobsUpdated);
		}

		public static void Initialize()
		{
			// Registers a prototype PBSItem and the backing table name with the base factory.
			mInstance.Init(new PBSItem(), "PBSItems");

			// Hands the description-row builder to the custom titles grid so it can lay out the
			// predefined rows without holding a factory reference.
			CustomTitlesManager.UpdatePbsDescriptionRows = UpdatePbsDescriptionRows;
		}

		public static PBSItemFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// When copied, all PBS items are always used
		/// </summary>
		public override bool IsDataCopiedToNewJobs
		{
			get 
			{
				return true;
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, System.Data.DataTable table)
		{
			// Applies only to jobs whose stored version number is older than the threshold checked
			// here; newer data passes through untouched.
			if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.1.0.0"))
			{
				List<System.Data.DataRow> deletedRows = new List<System.Data.DataRow>();
				// Remaps each row's PredefinedID and PBSItemType to the current scheme, turning
				// retired ids into generic cost-item entries.
				foreach (System.Data.DataRow row in table.Rows)
				{
					object value = row["PredefinedID"];
					// Rows whose PredefinedID is not a boxed int, such as DBNull, skip the
					// remapping.
					if (value is int)
					{
						var intValue = (int)value;
						if (intValue == 8 || // Prime Bond
							intValue == 9 || // Surety Bond
							intValue == 13 || // Bond Expenses
							intValue == 17) // Sales Tax
						{
							row["PredefinedID"] = (int)PredefinedID.CostItem;
							row["PBSItemType"] = (int)PBSItemType.DependentCostItem;
						}
						else if (intValue == 15 || // Bid Document Expenses
								 intValue == 16) // Bid Venture Expenses
						{
							row["PredefinedID"] = (int)PredefinedID.CostItem;
							row["PBSItemType"] = (int)PBSItemType.IndependentCostItem;
						}
						else
						{
							// delete rows for deleted enum values
							if (!Enum.IsDefined(typeof(PredefinedID), intValue))
							{
								// Collected rather than deleted inline, because deleting rows
								// while enumerating table.Rows can alter the collection during the
								// foreach.
								deletedRows.Add(row);
							}
							else
							{
								var enumValue = (PredefinedID)intValue;
								// CostItem rows keep whatever PBSItemType they already have; every
								// other defined id gets its type from GetPBSItemType.
								if (enumValue != PredefinedID.CostItem)
								{
									row["PBSItemType"] = (int)GetPBSItemType(enumValue);
								}
							}
						}
					}

					// if the PBS item uses the old populated TotalCost of 0 to represent an assignment value, copy it to the new colunn
					if (table.Columns.Contains("TotalCost") && (int)row["PredefinedID"] == 0) // PredefinedID.TargetPrice
					{
						row["AssignedTotalCost"] = (double)row["TotalCost"];
					}
				}

				// Deleting after the loop lets the enumeration above finish over the unchanged
				// Rows collection.
				foreach (System.Data.DataRow row in deletedRows)
				{
					row.Delete();
				}
			}
		}

		/// <summary>
		/// Maps a predefined id to the subclass kind used when creating or loading it; for example
		/// JobOverheadList gives CostItemList, and TargetPrice falls through to Default.
		/// </summary>
		private static PBSItemType GetPBSItemType(PredefinedID id)
		{
			if (id == PredefinedID.JobFinancing)
			{
				return PBSItemType.Finance;
			}
			else if (id == PredefinedID.PrimeBond)
			{
				return PBSItemType.Bond;
			}
			else if (id == PredefinedID.PriceAddOn)
			{
				return PBSItemType.BusinessTax;
			}
			else if (id == PredefinedID.CostItem)
			{
				return PBSItemType.DependentCostItem;
			}
			else if (id == PredefinedID.JobOverheadList || id == PredefinedID.BusinessOverheadList || id == PredefinedID.DirectCostList)
			{
				return PBSItemType.CostItemList;
			}
			return PBSItemType.Default;
		}

		private static void UpdatePbsDescriptionRows(System.Data.DataTable descriptionsTable)
		{
			// Keys each existing description row by PredefinedID; ToDictionary throws if two rows
			// share an id.
			var descriptionMapping = descriptionsTable.AsEnumerable().ToDictionary(row => (PredefinedID)DataAccessManager.GetSafeDbInt(row["PredefinedID"]));
			
			// Starts with every existing row; rows matched by the order below are removed, and
			// whatever is left is stale and deleted at the end.
			var controlRows = new HashSet<System.Data.DataRow>(descriptionMapping.Values);

			// Always lays out the tree with business overhead under indirect cost, whatever the
			// job's setting is.
			PBSOrderInfo[] order = PBSOrderInfo.GetPBSOrder(businessOverheadIsMarkup: false);
			foreach (PBSOrderInfo info in order)
			{
				if (info.ParentID == PredefinedID.Profit)
				{
					// Profit is not currently included in the customizable titles grid
					continue;
				}

				System.Data.DataRow row;
				// Missing rows get a new UID and are added to the mapping, so later children can
				// find this row as their parent.
				if (!descriptionMapping.TryGetValue(info.ID, out row))
				{
					row = descriptionsTable.NewRow();
					row["UID"] = Guid.NewGuid();
					row["PredefinedID"] = (int)info.ID;

					descriptionsTable.Rows.Add(row);

					descriptionMapping[info.ID] = row;
				}
				else
				{
					controlRows.Remove(row);
				}

				// PBSOrderInfo lists a parent before its children, so the parent's row, and its
				// UID, already exists in the mapping when a child reaches here.
				row["ParentUID"] = info.ParentID.HasValue ? descriptionMapping[info.ParentID.Value]["UID"] : Convert.DBNull;
				// The sort order is the index in the full order array, so the skipped children of
				// Profit leave gaps in the numbering.
				row["SortOrder"] = Array.IndexOf<PBSOrderInfo>(order, info);
				row["DefaultDescription"] = GetPBSItemDefaultDescription(info.ID);
			}

			// Rows whose PredefinedID no longer appears in the order are deleted.
			foreach (System.Data.DataRow row in controlRows)
			{
				row.Delete();
			}
		}

		#region Overrides

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);
		}

		/// <summary>
		/// The order matters: capture the old target price, recalculate or ready each item, refresh
		/// descriptions, hook cost item changes, update the bond, rebalance unit prices, accept
		/// changes, call base, hook the competitor, then report upgrade changes.
		/// </summary>
		public override void HandleJobReady(Job job)
		{
			// save the target price for comparing after the magic is complete.
			var targetPrice = GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);
			if (targetPrice != null)
			{
				// Saved before any recalculation so the upgrade warnings can show the before and
				// after prices.
				mOldTargetPriceBeforeUpgrade = targetPrice.TotalCost;

				if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) &&
					Configuration.BidBuildVersion.IsVersionOlder(
						job.OriginalVersionNumber, "21.1.0.0"))
				{
					// For jobs upgraded from older data, the assigned target price total is
					// cleared before the recalculation below rebuilds it.
					targetPrice.AssignedTotalCost = 0;
				}
			}

			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
			{
				// During upgrade the whole tree is rebuilt; passing all items as the reload list
				// recalculates every one of them.
				List<PBSItem> allPbsItemsForJob = GetAllPbsItemsForJob(job);
				RecalculatePbsItems(job, allPbsItemsForJob, allPbsItemsForJob, null, null, null);
			}
			else
			{
				// Otherwise each item is readied inside one batch, so any cost calculations they
				// queue run once at the end of the batch.
				using (var helper = new BatchHelper(job, this))
				{
					foreach (PBSItem item in GetBusinessObjects(job))
					{
						// methods on the pbs item like ResolveLinkedCostItem depend on a valid cost item
						// factory, which is not guaranteed before all factories have handled job ready
						item.HandleJobReady();
					}
				}
			}

			CustomTitlesManager.RefreshPBSDescriptions(job);
			
			// Created only once so the same delegate instance is both added here and removed in
			// HandleJobClosing.
			if (mCostItemsChangedHandler == null)
			{
				mCostItemsChangedHandler = new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleCostItemsChanged);
			}
			// From here on, cost item creation, deletion and update events for this job flow into
			// HandleCostItemsChanged.
			CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, mCostItemsChangedHandler);

			// Bond and business tax depend on the final target price, so they are recalculated
			// only after the tree is current.
			UpdateBond(job);
			
			// fix up possible bad unit prices after the target price may have changed
			PayItemFactory.GetFactory().CalculateBalancedUnitPrice(job);

			if (!BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
			{
				// Must reset the ChangedState after using the factory for calculations since that will mark objects as dirty causing the Save prompt
				CostItemFactory.GetFactory().AcceptChangesOnJobReady(job);
				PayItemFactory.GetFactory().AcceptChangesOnJobReady(job);
			}

			// The base is called only after the recalculations above, so the base handling runs on
			// settled totals.
			base.HandleJobReady(job);

			if (targetPrice != null)
			{
				// Update the estimated sale price in the CompetitorFactory
				targetPrice.BusinessObjectUpdated += new BusinessObject.BusinessObjectUpdatedEventHandler(CompetitorFactory.GetFactory().HandleTargetPriceUpdated);
				// Subscribing before pushing the value lets the competitor factory track later
				// target price updates as well as this initial one.
				CompetitorFactory.GetFactory().SetTargetPriceDirect(job, targetPrice.TotalCost);
			}

			// TargetPrice will change during upgrade.  Keep track and inform user of the change.
			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) &&
				targetPrice != null)
			{
				// Each method reports one kind of upgrade change and returns early when it has
				// nothing to show.
				ShowUpgradedZeroCostResources(job, targetPrice);
				ShowUpgradedUtilizationMessage(job, targetPrice);
				ShowUpgradedAwardedChildAllocationDistributions(job, targetPrice);
				ShowUpgradedAllocationDependencyChanges(job, targetPrice);
			}
 		}

		/// <summary>
		/// Builds one warning listing upgraded cost items and resources, and only shows it when the
		/// target price actually moved.
		/// </summary>
		public void ShowUpgradeSpecialConditionsPercentRecalc(Job job, PBSItem targetPrice)
		{
			// Returns without a message when the old and new target prices are equal within
			// IsZero.
			if (BusinessObject.IsZero(targetPrice.TotalCost - mOldTargetPriceBeforeUpgrade.Value))
			{
				return;
			}

			try
			{
				// Show the List of Cost Items having percent based and Zero rates that were converted.
				string oldPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
					job.DefaultCurrencyInfo, mOldTargetPriceBeforeUpgrade);
				string newPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
					job.DefaultCurrencyInfo, targetPrice.TotalCost);

				string costItems = string.Join(
					Environment.NewLine,
					mUpgradedCostItems.Select(x => $"  {x.WbsCode}").ToArray());

				string resources = string.Join(
					Environment.NewLine,
					mUpgradedResources.Select(x => $"  {x.Code}").ToArray());

				string warningMessage = string.Format(UIContent.WarningUpgradeTargetPriceChanged, job.Code, targetPrice.Description, oldPriceString, newPriceString);
				string warningCostItems = string.Format(UIContent.WarningUpgradedCostItemsTargetPriceChanged, costItems);
				string warningResources = string.Format(UIContent.WarningUpgradedNonUniqueEmploymentsTargetPriceChanged, resources);

				// Each list is appended only if it has entries, so the message never carries an
				// empty section.
				if (mUpgradedCostItems.Count > 0)
				{
					warningMessage = string.Join(Environment.NewLine, new string[] { warningMessage, warningCostItems });
				}

				if (mUpgradedResources.Count > 0)
				{
					warningMessage = string.Join(Environment.NewLine, new string[] { warningMessage, warningResources });
				}

				// Same routing as the other warnings: log when no user is present, queue with the
				// job upgrade messages when confirmations are suppressed, and otherwise show a
				// dialog.
				if (!UIHelper.IsUserInteractionAllowed)
				{
					Configuration.LogManager.Log(Level.Warning, UIContent.WarningUpgradedQuotedItemsWithScopeItems);
					Configuration.LogManager.Log(Level.Warning, warningMessage);
				}
				else if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
				{
					JobFactory.GetFactory().AddUpgradeMessage(UIContent.WarningUpgradedQuotedItemsWithScopeItems, warningMessage);
				}
				else
				{
					ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.WarningUpgradedQuotedItemsWithScopeItems, warningMessage);
				}
			}
			catch (Exception e)
			{
				Configuration.LogManager.Log(Level.Warning, "Error displaying upgraded cost items / resources for job '{0}':{1}{2}", job.Code, Environment.NewLine, e);
			}
		}

		public override void HandlePostJobReady(Job job)
		{
			// Runs after every factory has handled job ready, which is why this warning is shown
			// here rather than in HandleJobReady.
			PBSItem targetPrice = GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);

			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) && targetPrice != null)
			{
				if (mUpgradedCostItems.Any() || mUpgradedResources.Any())
				{
					ShowUpgradeSpecialConditionsPercentRecalc(job, targetPrice);
				}
			}

			// Clears the shared upgrade state so the next job loaded starts with empty lists and
			// no saved price.
			mUpgradedCostItems.Clear();
			mUpgradedResources.Clear();
			mUpgradedAllocationDependencyChanges.Clear();
			mOldTargetPriceBeforeUpgrade = null;

			base.HandlePostJobReady(job);
		}

		private void ShowUpgradedZeroCostResources(Job job, PBSItem targetPriceItem)
		{
			// Reports resources the resource factory marks as zero-cost upgrades, but only when
			// the target price changed.
			Resource[] zeroCostUpgradedResources = ResourceFactory.GetFactory().GetZeroCostUpgradedResources();
			if (zeroCostUpgradedResources.Any() && !BusinessObject.IsZero(targetPriceItem.TotalCost - mOldTargetPriceBeforeUpgrade.Value))
			{
				try
				{
					string oldPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
						job.DefaultCurrencyInfo, mOldTargetPriceBeforeUpgrade);
					string newPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
						job.DefaultCurrencyInfo, targetPriceItem.TotalCost);

					string message = string.Join(Environment.NewLine, zeroCostUpgradedResources.Select(x => $"  {x.Code}").ToArray());
					string warningMessage = string.Format(UIContent.WarningUpgradedResourcesTargetPriceChanged, job.Code, targetPriceItem.Description, oldPriceString, newPriceString, message);

					if (!UIHelper.IsUserInteractionAllowed)
					{
						Configuration.LogManager.Log(Level.Warning, UIContent.WarningUpgradedZeroCostResources);
						Configuration.LogManager.Log(Level.Warning, warningMessage);
					}
					else if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
					{
						JobFactory.GetFactory().AddUpgradeMessage(UIContent.WarningUpgradedZeroCostResources, warningMessage);
					}
					else
					{
						ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.WarningUpgradedZeroCostResources, warningMessage);
					}
				}
				catch (Exception e)
				{
					Configuration.LogManager.Log(Level.Warning, "Error displaying upgraded zero cost resources for job '{0}':{1}{2}", job.Code, Environment.NewLine, e);
				}
			}
		}
		
		private void ShowUpgradedUtilizationMessage(Job job, PBSItem targetPriceItem)
		{
			// Returns early when the resource factory reports no resources whose utilization
			// changed.
			var resources = ResourceFactory.GetFactory().GetUpgradedUtilizationResources();
			if (!resources.Any())
			{
				return;
			}

			// Comparing formatted strings rather than raw doubles ignores changes smaller than the
			// displayed currency precision.
			var oldPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
				job.DefaultCurrencyInfo, mOldTargetPriceBeforeUpgrade);
			var newPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
				job.DefaultCurrencyInfo, targetPriceItem.TotalCost);

			// deflated targetPrice doesn't represent user-affecting change
			if (string.Compare(oldPriceString, newPriceString, StringComparison.CurrentCultureIgnoreCase) == 0)
			{
				return;
			}

			// A resource is kept only if a utilization-dependent cost item uses it as a subject,
			// or it is an awarded resource; the rest are left out of the message.
			var utilizationDependents = CostItemFactory.GetFactory().GetDependentCostItems(job).OfType<UtilizationDependentCostItemBase>().ToList();
			var filteredResources = resources.Where(
				x => utilizationDependents.Any(
					dependent => dependent.HasSubjectItem(x.Key)) || ((x.Key as Resource)?.IsAwarded ?? false)).ToList();
			
			// since we didn't remove everything, the remaining items are actually misreported
			if (filteredResources.Any())
			{
				try
				{
					// Orders entries with company resources after the others, then by readable
					// name and code; each line uses the first two numbers of the entry's value,
					// formatted as quantities.
					string warningMessage = string.Format(UIContent.WarningUpgradedResourcesTargetPriceChanged, job.Code, targetPriceItem.Description,
						oldPriceString, newPriceString,
						string.Join(Environment.NewLine, filteredResources.OrderBy(x => ((IFilterable)x.Key).ResourceType == FilterableObjectTypes.CompanyResource ? 1 : 0)
							.ThenBy(x => x.Key.ReadableName)
							.ThenBy(x => x.Key.GetColumnString("Code"))
							.Select(x => string.Format(UIContent.WarningUpgradedItemChangeDetail, x.Key, DecimalPrecisionController.FormatValue(DecimalPrecision.Quantity, FieldFormat.Number, null, x.Value[0]), DecimalPrecisionController.FormatValue(DecimalPrecision.Quantity, FieldFormat.Number, null, x.Value[1])))));

					if (!UIHelper.IsUserInteractionAllowed)
					{
						Configuration.LogManager.Log(Level.Warning, UIContent.WarningUpgradedResourceUtilization);
						Configuration.LogManager.Log(Level.Warning, warningMessage);
					}
					else if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
					{
						JobFactory.GetFactory().AddUpgradeMessage(UIContent.WarningUpgradedResourceUtilization, warningMessage);
					}
					else
					{
						ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.WarningUpgradedResourceUtilization, warningMessage);
					}
				}
				catch (Exception e)
				{
					Configuration.LogManager.Log(Level.Warning, "Error displaying upgraded resource utilization for job '{0}':{1}{2}", job.Code, Environment.NewLine, e);
				}
			}
		}
		
		private void ShowUpgradedAwardedChildAllocationDistributions(Job job, PBSItem targetPriceItem)
		{
			// Null or empty results and an unchanged target price both end the method without a
			// message.
			string[] allocationAssignmentsWithAwardedChildren = AllocationAssignmentFactory.GetFactory().GetUpgradedAwardedChildAllocationDistributions();

			if (allocationAssignmentsWithAwardedChildren == null || allocationAssignmentsWithAwardedChildren.Length == 0)
			{
				return;
			}

			if (BusinessObject.IsZero(targetPriceItem.TotalCost - mOldTargetPriceBeforeUpgrade.Value))
			{
				return;
			}

			try
			{
				string oldPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
					job.DefaultCurrencyInfo, mOldTargetPriceBeforeUpgrade);
				string newPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency,
					job.DefaultCurrencyInfo, targetPriceItem.TotalCost);

				string message = string.Join(Environment.NewLine, allocationAssignmentsWithAwardedChildren.Select(wbsCode => $"  {wbsCode}").ToArray());

				string warningMessage = string.Format(UIContent.WarningUpgradedAwardedChildDistributionsTargetPriceChanged, job.Code, targetPriceItem.Description, oldPriceString, newPriceString, message);

				if (!UIHelper.IsUserInteractionAllowed)
				{
					Configuration.LogManager.Log(
						Level.Warning,
						UIContent.WarningUpgradedAwardedChildDistributions);

					Configuration.LogManager.Log(
						Level.Warning,
						warningMessage);
				}
				else if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
				{
					JobFactory.GetFactory().AddUpgradeMessage(
						UIContent.WarningUpgradedAwardedChildDistributions,
						warningMessage);
				}
				else
				{
					ErrorHandler.Instance.ShowError(
						UIContent.Attention,
						UIContent.WarningUpgradedAwardedChildDistributions,
						warningMessage);
				}
			}
			catch (Exception e)
			{
				Configuration.LogManager.Log(
					Level.Warning,
					"Error displaying upgraded awarded child allocation distributions for job '{0}':{1}{2}",
					job.Code, Environment.NewLine, e);
			}
		}
		
		private void ShowUpgradedAllocationDependencyChanges(Job job, PBSItem targetPriceItem)
		{
			// Nothing to report when the upgrade produced no dependency changes.
			if (mUpgradedAllocationDependencyChanges.Count == 0)
			{
				return;
			}

			try
			{
				var message = new StringBuilder();
				var oldPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency, job.DefaultCurrencyInfo, mOldTargetPriceBeforeUpgrade);
				var newPriceString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency, job.DefaultCurrencyInfo, targetPriceItem.TotalCost);
				// The target price header is added only when the displayed price string changed,
				// and the title text reflects whether it did.
				var totalTargetPriceChanged = oldPriceString != newPriceString;
				if (totalTargetPriceChanged)
				{
					message.AppendLine(string.Format(UIContent.WarningUpgradeTargetPriceChanged, job.Code, targetPriceItem.Description, oldPriceString, newPriceString));
					message.AppendLine();
				}

				var columnName = CostItemFactory.GetFactory().GetColumnInfo("TotalCost").CleanCaption;
				
				// Items are listed in HiddenSort order so the message follows the tree order.
				foreach (var affectedItem in mUpgradedAllocationDependencyChanges.OrderBy(x => x.Item1.HiddenSort))
				{
					var dependentCostItem = affectedItem.Item1;
					var oldCost = affectedItem.Item2;
					var newCost = affectedItem.Item3;
					var removed = affectedItem.Item4;
					var added = affectedItem.Item5;

					string costString;
					// Each item shows either an unchanged-cost line or its old and new cost in the
					// item's displayed TotalCost currency.
					if (TalvoNix.JobServices.BusinessObject.IsZero(oldCost - newCost))
					{
						costString = string.Format(UIContent.WarningUpgradeAllocationDependenciesChangedDetailCostUnaffected, dependentCostItem, columnName);
					}
					else
					{
						var targetCurrency = dependentCostItem.GetDisplayedCurrency("TotalCost");
						var oldCostString = DecimalPrecisionController.FormatValue( DecimalPrecision.CostSummary, FieldFormat.Currency, targetCurrency, oldCost);
						var newCostString = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Currency, targetCurrency, newCost);
						costString = string.Format(UIContent.WarningUpgradeAllocationDependenciesChangedDetailCostChange, dependentCostItem, columnName, oldCostString, newCostString);
					}
					message.AppendLine(costString);

					// Removed and added dependencies are sorted by HiddenSort and indented one per
					// line, or replaced by the none text when the list is empty.
					string removedString = removed.Count == 0
						? UIContent.WarningUpgradeAllocationDependenciesNone
						: string.Join(
						Environment.NewLine,
						removed.OrderBy(x => x.HiddenSort)
							.Select(x => string.Format("  {0} - {1}", x, x.Description)));

					string addedString = added.Count == 0
						? UIContent.WarningUpgradeAllocationDependenciesNone
						: string.Join(
						Environment.NewLine,
						added.OrderBy(x => x.HiddenSort)
							.Select(x => string.Format("  {0} - {1}", x, x.Description)));

					message.AppendLine(string.Format(UIContent.WarningUpgradeAllocationDependenciesRemovedAdded, removedString, addedString));
					message.AppendLine();
				}

				string warningMessage = string.Format(UIContent.WarningUpgradeAllocationDependenciesChanged, totalTargetPriceChanged ? UIContent.WarningUpgradeAffectedTargetPrice : UIContent.WarningUpgradeUnaffectedTargetPrice);

				if (!UIHelper.IsUserInteractionAllowed)
				{
					Configuration.LogManager.Log(
						Level.Warning,
						warningMessage);

					Configuration.LogManager.Log(
						Level.Warning,
						message.ToString());
				}
				else if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
				{
					JobFactory.GetFactory().AddUpgradeMessage(
						warningMessage,
						message.ToString());
				}
				else
				{
					ErrorHandler.Instance.ShowError(
						UIContent.Attention,
						warningMessage,
						message.ToString());
				}
			}
			catch (Exception e)
			{
				Configuration.LogManager.Log(
					Level.Warning,
					"Error displaying upgraded allocation dependency changes for job '{0}':{1}{2}",
					job.Code, Environment.NewLine, e);
			}
		}
		/// <summary>
		/// Forces the target price to new value
		/// </summary>
		/// <param name="job">The job being modified</param>
		/// <param name="newValue">The requested target price for the job</param>
		/// <returns>true if the target price value is the same as the requested value upon completion</returns>
		public bool ForceTargetPrice(Job job, double newValue)
		{
			// Reaches a requested target price by adjusting the markup total repeatedly, because
			// one markup change may not move the target price by the same amount.
			PBSItem targetPrice = GetPBSItem(job, PayItemServices.PBSItemFactory.PredefinedID.TargetPrice);
			MarkupCostItem markupItem = (MarkupCostItem)CostItemFactory.GetFactory().GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Markup);

			//Force up to 30 times until precise target doest not off by 0.01
			bool bStatus = true;
			int i = 0;
			// Stops once the price is within the 0.01 tolerance, after 30 attempts, or when
			// ForceMarkupTotal refuses a rate.
			while (bStatus && Math.Abs(targetPrice.TotalCost - newValue) > 0.01f)
			{
				// Each step moves the markup by 90% of the remaining gap; wanting 1100 from 1000
				// with markup 100 forces 190, and if the price follows one to one the gap falls to
				// 10, then 1.
				var TargetDiffAmounth = (newValue - targetPrice.TotalCost);
				var MakupTotalCost = markupItem.TotalCost;
				//Use 0.9, beacuse other wise overshhoting will occur easily
				bStatus = (i++ < 30 && ForceMarkupTotal(job, MakupTotalCost + TargetDiffAmounth * 0.9));
			}

			// After a successful convergence the markup item is switched back with SetIsCost
			// inside a batch.
			if (bStatus)
			{
				using (BatchHelper helper = new BatchHelper(job, this))
				{
					markupItem.SetIsCost();
				}
			}

			return bStatus;
		}

		/// <summary>
		/// Changes markup to attempt to target profit margin
		/// </summary>
		/// <param name="job">The job being modified</param>
		/// <param name="margin">Desired profit margin for the job</param>
		public void ForceMargin(Job job, double margin)
		{
			// A margin of 1 would divide by zero in the markup ratio, so it is ignored.
			if (margin == 1) return;

			PBSItem targetPrice = GetPBSItem(job, PayItemServices.PBSItemFactory.PredefinedID.TargetPrice);
			MarkupCostItem markupItem = (MarkupCostItem)CostItemFactory.GetFactory().GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Markup);
			double oldTargetPrice = double.NaN;
			// Converts a margin on price into a markup on cost; a margin of 0.2 gives 0.25, so a
			// cost of 800 gets a markup of 200 and a price of 1000, which is a 20% margin.
			double markupToForce = margin / (1 - margin);

			//This loop is needed only to handle cases in which there are loops in company resources, typically due to 
			//poorly set up resources (that is, resources with nonsense cost formula).  If a loop is present, then 
			//a change in markup will not change the target price in some cases.
			for (int i = 0; i < 20; i++)
			{
				// Cost is recomputed each pass as the target price minus the current markup.
				double TargetDiffAmount = targetPrice.TotalCost - markupItem.TotalCost;
				ForceMarkupTotal(job, TargetDiffAmount * markupToForce);

				// For homogeneous issues with processors/cpus, convert to int 64 representation to determine if really different.
				if (!IsDifferent(targetPrice.TotalCost, oldTargetPrice))
					break;

				// The loop stops once the target price no longer differs from the previous pass by
				// IsDifferent, or after 20 passes.
				oldTargetPrice = targetPrice.TotalCost;
			}
		}

		public bool ForceMarkupTotal(Job job, double cost)
		{
			// Spreads a requested markup total over every child markup item as one percentage of
			// the markup's total subject cost.
			MarkupCostItem markupItem = (MarkupCostItem)CostItemFactory.GetFactory().GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Markup);

			//Make sure every markup cost item's restructured and has add-ons (it should, if rates are unlocked)
			foreach (MarkupCostItem markupItemTemp in markupItem.ChildCostItems)
			{
				// Each child needs an add-on before ForceAllRates can apply a rate, so a default
				// one is created where none exists.
				if (markupItemTemp.AddOns.Count == 0)
				{
					CostItemAddOnFactory.GetFactory().CreateCostItemAddOn(job, markupItemTemp, "Default").GetSubjectCosts();
				}
			}

			bool status = true;
			// The rate is a percentage of subject cost; forcing 200 on a subject cost of 800 sets
			// every child to 25.
			double newRate = cost / markupItem.GetTotalSubjectCost(false) * 100;
			//it is possible to get an infinity and/or NaN.  This would be the case if TotalSubjectCost=0 and totalCost!=0
			//(In the event that totalCost is also 0, do nothing).
			//Setting to 0 would be incorrect because the markup may very well affect target price even when it starts at 0.
			if (double.IsNaN(newRate) || double.IsInfinity(newRate))
			{
				if (cost != 0)
					status = false;

				newRate = 0;
			}

			// The two batches are opened and closed in nested order, so recalculations triggered
			// by the rate changes run once when the batches end.
			if (status)
			{
				GetFactory().BeginBatchOperation(job);
				CostItemFactory.GetFactory().BeginBatchOperation(job);

				foreach (MarkupCostItem item in markupItem.ChildCostItems)
				{
					item.ForceAllRates(newRate);
				}

				CostItemFactory.GetFactory().EndBatchOperation(job);
				GetFactory().EndBatchOperation(job);
			}
			else
			{
				// A refused markup only produces bubble help when a user can see it; the false
				// return still reports the failure to the caller.
				if (UIHelper.IsUserInteractionAllowed)
				{
					BubbleHelp.Show("NDBHCantForceMarkup", UIContent.MarkupCostItemBubbleHelpCannotForceMarkup, null);
				}
			}

			return status;
		}

		public override void PrepareToSave(Job job)
		{
			if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
			{
				using (var helper = new BatchHelper(job, this))
				{
					foreach (PBSItem item in GetBusinessObjects(job))
					{
						// upgrade may save jobs without triggering HandleJobReady
						// methods on the pbs item like ResolveLinkedCostItem depend on a valid cost item
						// factory, which is not guaranteed before all factories have handled job ready
						item.HandleJobReady();
					}
				}
			}

			base.PrepareToSave(job);
		}

		/// <summary>
		/// Updates bond and bond add-ons by total job cost, without changing targe price.
		/// </summary>
		public void UpdateBond(Job job)
		{
			// Recalculates bond and business tax from the current target price; finance is
			// recalculated as well when it is scheduled, and bond and tax are then redone.
			var targetPricePbsItem = GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);
			var businessTaxPbsItem = (PBSItemBusinessTax)GetPBSItem(job, PBSItemFactory.PredefinedID.PriceAddOn);
			var financePbsItem = (PBSItemFinance)GetPBSItem(job, PBSItemFactory.PredefinedID.JobFinancing);
			var bondPbsItems = GetPBSItems(job, PBSItemFactory.PredefinedID.PrimeBond).Cast<PBSItemBond>().ToList();

			// This first pass uses the target price as it stands, before any finance change.
			CalculateBond(job, targetPricePbsItem, bondPbsItems, businessTaxPbsItem, targetPricePbsItem.TotalCost);

			if (financePbsItem != null)
			{
				var financeCostItem = GetLinkedCostItem<FinanceCostItem>(financePbsItem);
				// Finance is recomputed only for a detail-sourced finance item when it, any bond
				// or the business tax is scheduled.
				if (financeCostItem != null && financeCostItem.CostSource.IsDetail &&
					(financeCostItem.IsScheduled
					|| bondPbsItems.Any(b => b.IsScheduled)
					|| (businessTaxPbsItem != null && businessTaxPbsItem.IsScheduled)))
				{
					// The flag is set for the whole update and cleared in finally even if the
					// calculation throws.
					financePbsItem.mIsUpdating = true;
					try
					{
						double oldCost = financePbsItem.TotalCost;
						// A change within IsDifferent's tolerance leaves all finance values as
						// they were.
						double newCost = financeCostItem.CalculateFinanceCost(converge: true);
						if (IsDifferent(oldCost, newCost))
						{
							// The new cost goes either to the assigned or the unassigned total
							// depending on pay item assignment, and either to the plug or the
							// detail total; billing totals copy the assigned and unassigned
							// values.
							financePbsItem.AssignedTotalCost = financeCostItem.HasPayItemAssignment ? newCost : 0;
							financePbsItem.UnassignedTotalCost = financeCostItem.HasPayItemAssignment ? 0 : newCost;

							financePbsItem.DetailTotalCost = financePbsItem.IsPlug ? 0 : newCost;
							financePbsItem.PlugTotalCost = financePbsItem.IsPlug ? newCost : 0;
							financePbsItem.QuoteTotalCost = 0;

							financePbsItem.AssignedTotalCostBilling = financePbsItem.AssignedTotalCost;
							financePbsItem.UnassignedTotalCostBilling = financePbsItem.UnassignedTotalCost;

							// Target price will have changed due to changed finance cost
							CalculateBond(job, targetPricePbsItem, bondPbsItems, businessTaxPbsItem, targetPricePbsItem.TotalCost + (newCost - oldCost));

							// Cost item change events are ignored while the finance cost is
							// written back, so HandleCostItemsChanged does not start another
							// recalculation from this write.
							IgnoreCostItemChanges(job, true);
							CostItemFactory.GetFactory().BeginBatchOperation(job, false, true);
							try
							{
								financeCostItem.SetFinanceCost(financePbsItem.TotalCost);
							}
							finally
							{
								CostItemFactory.GetFactory().EndBatchOperation(job);
								IgnoreCostItemChanges(job, false);
							}
						}
					}
					finally
					{
						financePbsItem.mIsUpdating = false;
					}
				}
			}
		}

		private void CalculateBond(Job job, PBSItem targetPricePbsItem, List<PBSItemBond> bondPbsItems, PBSItemBusinessTax businessTaxPbsItem, double subtotal)
		{
			// Re-entry for the same job returns immediately, because writing bond and tax costs
			// below can lead back into this method.
			if (IsCalculatingBond(job))
			{
				return;
			}

			IsCalculatingBond(job, true);

			try
			{
				BusinessTaxCostItem businessTaxCostItem = null;
				// With no business tax item the tax and its rate stay zero, and only bonds are
				// solved.
				double bondTax = 0;
				double businessTaxRate = 0;

				if (businessTaxPbsItem != null)
				{
					bondTax = businessTaxPbsItem.TotalCost;

					businessTaxCostItem = GetLinkedCostItem<BusinessTaxCostItem>(businessTaxPbsItem);
					if (businessTaxCostItem != null && !businessTaxCostItem.IsSuspended)
					{
						// The rate is stored as a percentage; 5 becomes 0.05. A suspended tax item
						// contributes a rate of zero.
						businessTaxRate = businessTaxCostItem.TotalBusinessTaxRate / 100;
					}

					businessTaxPbsItem.mIsUpdating = true;
				}

				// The starting bond costs come from the current totals of bonds whose linked cost
				// item exists and is not suspended; the rest start at zero.
				Dictionary<PBSItem, double> bondCosts = new Dictionary<PBSItem, double>();
				foreach (PBSItemBond bondPbsItem in bondPbsItems)
				{
					bondCosts[bondPbsItem] = (GetLinkedCostItem<BondCostItem>(bondPbsItem) != null &&
						!GetLinkedCostItem<BondCostItem>(bondPbsItem).IsSuspended) ? bondPbsItem.TotalCost : 0;
				}

				// The increment is the part of the subtotal that is neither bond nor tax, which
				// stays fixed while the bonds are solved.
				double increment = subtotal - bondTax - bondCosts.Values.Sum();

				// The bond amount depends on a total that includes the bonds themselves, so six
				// passes feed each result back in to let the values settle.
				for (int i = 0; i < 6; i++)
				{
					foreach (PBSItemBond item in bondPbsItems)
					{
						double bondCost = 0;
						var bondCostItem = GetLinkedCostItem<BondCostItem>(item);
						if (bondCostItem != null && !bondCostItem.IsSuspended)
						{
							RateMaster rateMaster = RateMasterFactory.GetFactory().GetDefaultRateMaster(job, bondCostItem);
							if (rateMaster != null && !rateMaster.IsReservedTable)
							{
								item.BondTableName = rateMaster.TableName;
								// The bond is priced on the gross total, meaning the bonds plus
								// the increment, grossed up for business tax by dividing by one
								// minus the rate.
								bondCost = item.GetBondAmount((bondCosts.Values.Sum() + increment) / (1 - businessTaxRate));
							}

							// The manual adjustment is added even when no usable rate table
							// exists, so such a bond costs exactly its adjustment.
							bondCost += bondCostItem.BondAdjustmentAmount;
						}
						bondCosts[item] = bondCost;
					}
				}

				var newBondChanged = false;

				HashSet<PBSItem> parents = new HashSet<PBSItem>();

				foreach (PBSItemBond bondPbsItem in bondPbsItems)
				{
					var newBond = bondCosts[bondPbsItem];
					var bondCostItem = GetLinkedCostItem<BondCostItem>(bondPbsItem);
					// Totals are rewritten only when the solved bond differs from the linked cost
					// item's stored bond cost.
					if (bondCostItem != null && IsDifferent(bondCostItem.BondCost, newBond))
					{ 
						newBondChanged = true;

						bondPbsItem.AssignedTotalCost = bondCostItem.HasPayItemAssignment ? newBond : 0;
						bondPbsItem.UnassignedTotalCost = bondCostItem.HasPayItemAssignment ? 0 : newBond;

						// Bond totals are cleared from the detail, plug and quote segments here
						// and proportioned again further down.
						bondPbsItem.DetailTotalCost = bondPbsItem.PlugTotalCost = bondPbsItem.QuoteTotalCost = 0;

						bondPbsItem.AssignedTotalCostBilling = bondPbsItem.AssignedTotalCost;
						bondPbsItem.UnassignedTotalCostBilling = bondPbsItem.UnassignedTotalCost;
					}

					// Parents are collected so their totals can be recomputed after the children
					// change.
					var parent = bondPbsItem.Parent;
					parents.Add(parent as PBSItem);
				}

				var newBusinessTaxChanged = false;

				if (businessTaxPbsItem != null)
				{
					var businessTaxCost = bondCosts.Values.Sum();
					// The tax that makes the grossed-up total consistent; with an increment of
					// 900, bonds of 100 and a rate of 0.05, it is 1000 / 0.95 - 1000, about 52.63.
					var newBusinessTax = businessTaxRate == 0 ? 0 : ((increment + businessTaxCost) / (1 - businessTaxRate)) - increment - businessTaxCost;

					if (businessTaxCostItem != null && IsDifferent(businessTaxCostItem.TotalCost, newBusinessTax))
					{
						newBusinessTaxChanged = true;

						businessTaxPbsItem.AssignedTotalCost = businessTaxCostItem.HasPayItemAssignment ? newBusinessTax : 0;
						businessTaxPbsItem.UnassignedTotalCost = businessTaxCostItem.HasPayItemAssignment ? 0 : newBusinessTax;

						businessTaxPbsItem.DetailTotalCost = businessTaxPbsItem.PlugTotalCost = businessTaxPbsItem.QuoteTotalCost = 0;

						businessTaxPbsItem.AssignedTotalCostBilling = businessTaxPbsItem.AssignedTotalCost;
						businessTaxPbsItem.UnassignedTotalCostBilling = businessTaxPbsItem.UnassignedTotalCost;
					}

					var parent = businessTaxPbsItem.Parent;
					parents.Add(parent as PBSItem);
				}

				// Cost items and parent totals are touched only if a bond or the tax actually
				// changed.
				if (newBusinessTaxChanged || newBondChanged)
				{
					// Writes back to the bond and tax cost items with change handling suppressed,
					// so those writes do not cause another rebuild.
					IgnoreCostItemChanges(job, true);
					CostItemFactory.GetFactory().BeginBatchOperation(job, false, true);
					try
					{
						if (newBusinessTaxChanged)
						{
							businessTaxCostItem.BusinessTaxCost = businessTaxPbsItem.TotalCost;
						}

						foreach (PBSItemBond bondPbsItem in bondPbsItems)
						{
							BondCostItem bondItem = GetLinkedCostItem<BondCostItem>(bondPbsItem);
							if (bondItem != null && IsDifferent(bondItem.BondCost, bondPbsItem.TotalCost))
							{
								bondItem.BondCost = bondPbsItem.TotalCost;
							}
						}
					}
					finally
					{
						CostItemFactory.GetFactory().EndBatchOperation(job);
						IgnoreCostItemChanges(job, false);
					}

					// Parents are recalculated in descending order of PBSItem's own comparison,
					// and the same order is used for the parent source updates below.
					var orderToUpdateCostSegments = parents.OrderByDescending(p => p).ToArray();
					foreach (PBSItem parent in orderToUpdateCostSegments)
					{
						parent.CalculateCosts(true);
					}

					var bondOrTax = new List<PBSItem>(bondPbsItems);
					if (businessTaxPbsItem != null)
					{
						bondOrTax.Add(businessTaxPbsItem);
					}

					// Each bond or tax item takes a share of the target price's detail, plug and
					// quote totals in proportion to its cost over the target price without bond
					// and tax; a target of 1100 with bond 50 and tax 50 gives the bond 0.05 of
					// each.
					var totalAdjustment = targetPricePbsItem.TotalCost - bondOrTax.Sum(r => r.TotalCost);
					foreach (var item in bondOrTax)
					{
						// A zero base leaves every share at zero instead of dividing by zero.
						var totalScale = totalAdjustment == 0 ? 0 : (item.TotalCost / totalAdjustment);
						item.DetailTotalCost = totalScale * targetPricePbsItem.DetailTotalCost;
						item.PlugTotalCost = totalScale * targetPricePbsItem.PlugTotalCost;
						item.QuoteTotalCost = totalScale * targetPricePbsItem.QuoteTotalCost;
					}

					foreach (PBSItem pbsItem in orderToUpdateCostSegments)
					{
						pbsItem.UpdateParentCostSourceValues();
					}
				}
			}
			finally
			{
				// The guard and the tax item's updating flag are always released, even when the
				// calculation throws.
				IsCalculatingBond(job, false);
				if (businessTaxPbsItem != null)
				{
					businessTaxPbsItem.mIsUpdating = false;
				}
			}
		}

		/// <summary>
		/// Checks on deflated reported numbers for two doubles.
		/// 
		/// Small shifts in costs may look different, but statistically should not be.
		/// Additionally - doubles can look different, but actually be different due to processor architecture.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		/// <returns>
		/// True if according to deflated reporting these values should be different.
		/// </returns>
		private bool IsDifferent(double oldValue,double newValue)
		{
			//Numbers close enough to zero shouldn't be different
			if (BusinessObject.IsZero(Math.Abs(newValue - oldValue)))
			{
				// Values whose difference IsZero treats as zero are equal regardless of the bit
				// comparison.
				return false;
			}

			//Row id doesn't use fixed point notation, so convert to int 64 for bitwise operations
			var intOldValues = BitConverter.DoubleToInt64Bits(oldValue);
			// Compares the raw IEEE bit patterns; adjacent doubles differ by one, so the count
			// acts as a distance in representable values.
			var intNewValues = BitConverter.DoubleToInt64Bits(newValue);

			//First bit is sign.  If different sign, they really are different
			if ((intOldValues >> 63) != (intNewValues >> 63))
			{
				return true;
			}

			// Allow tiny shifts in the overall value simply due to processor architecture
			if (Math.Abs(intOldValues - intNewValues) < 50)
			{
				// Fewer than 50 representable steps apart counts as the same value; opposite signs
				// were already treated as different above.
				return false;
			}

			return true;
		}

		#endregion

		#region Batch Operations
		// handle target price updates
		private Dictionary<Job, ArrayList> mCachedCalcs = new Dictionary<Job, ArrayList>();
		/// <summary>
		/// Starting a batch discards calculations cached by an earlier batch for this job.
		/// </summary>
		protected override void BeginBatchOperationEx(Job job)
		{
			ArrayList list = null;
			if (mCachedCalcs.TryGetValue(job, out list) && list != null)
			{
				list.Clear();
			}
		}

		protected override void EndBatchOperationEx(Job job)
		{
			ArrayList list = null;
			if (mCachedCalcs.TryGetValue(job, out list) && list != null)
			{
				// Sorted and then calculated from last to first, with each queued item calculated
				// once, when the batch ends.
				list.Sort();
				for (int i = list.Count - 1; 0 <= i; i--)
				{
					((PBSItem)list[i]).CalculateCosts(false);
				}
			}
		}
		#endregion

		#region Clone Functionalities

		public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
		{
			// Only the cost item link needs extra rules; other relations use the base decision.
			if (columnName == "LinkedCostItemUID")
			{
				if (bo != null && bo.JobAttachedTo.IsCopyingBareBonesData)
				{
					return false;
				}
				// Links to library cost items that are not auto-include are dropped when copying
				// from a library into a normal job.
				if (existingParent != null && existingParent.JobAttachedTo.IsLibraryJob && !job.IsLibraryJob && existingParent is CostItem && !((CostItem)existingParent).IsAutoInclude)
				{
					return false;
				}
			}
			return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
		}

		protected override IEnumerable<BusinessObject> GetBusinessObjectsToClone(Job sourceJob, bool bareBones, bool overwrite)
		{
			// bare bones
			if (bareBones)
			{
				// Bare-bones copies take only the predefined tree, without any items linked to
				// cost items.
				return GetBusinessObjects(sourceJob).Cast<PBSItem>().Where(p => p.IsPredefined).ToList();
			}
			else if (sourceJob.IsLibraryJob)
			{
				// library items
				var objectsToClone = new ArrayList();
				// From a library, predefined items are always copied; linked items are copied only
				// if the cost item exists and is either not a CBS item or is auto-include.
				foreach (PBSItem item in GetBusinessObjects(sourceJob))
				{
					if (item.IsPredefined)
					{
						objectsToClone.Add(item);
					}
					else
					{
						Guid itemLinkedCostItemUID = Guid.Empty;
						// Items with an empty link are skipped, since there is no cost item to
						// check.
						if (!itemLinkedCostItemUID.Equals(item.LinkedCostItemUID))
						{
							CostItem linkedItem = CostItemFactory.GetFactory().GetCostItem(sourceJob, item.LinkedCostItemUID);
							if (linkedItem != null)
							{
								if (!linkedItem.IsCBSItem || linkedItem.IsAutoInclude)
								{
									objectsToClone.Add(item);
								}
							}
						}
					}
				}
				// Sorting by HiddenSort copies parents before their children in tree order.
				objectsToClone.Sort(new BusinessObjectFieldComparer("HiddenSort"));
				return objectsToClone.OfType<BusinessObject>();
			}
			else
			{
				// everything
				var bos = new ArrayList(GetBusinessObjects(sourceJob));

				bos.Sort(new BusinessObjectFieldComparer("HiddenSort"));

				return bos.OfType<BusinessObject>();
			}
		}

		#endregion

		#region Helpers
		public override Type GetEnumeration(string columnName)
		{
			// Tells the base factory which enum types interpret these two integer columns.
			if (columnName == "PredefinedID")
			{
				return typeof(PredefinedID);
			}

			if(columnName == "PBSItemType")
			{
				return typeof(PBSItemType);
			}

			return base.GetEnumeration(columnName);
		}

		public override void PreCurrencyExchangeRateUpdated(Job job)
		{
			// Suppresses cost item change handling while rates are being changed; the matching
			// decrement is in PostCurrencyExchangeRateUpdated.
			IgnoreCostItemChanges(job, true);
		}

		public override void PostCurrencyExchangeRateUpdated(Job job)
		{
			// The decrement comes first so that the full recalculation below is not skipped by the
			// ignore count.
			IgnoreCostItemChanges(job, false);

			// change the currency on the target price.
			List<PBSItem> allPbsItemsForJob = GetAllPbsItemsForJob(job);
			RecalculatePbsItems(job, allPbsItemsForJob, allPbsItemsForJob, null, null, null);

			// get target price PBSItem and refresh total cost in its current default currency.
			if (job.DefaultCurrencyInfo != null)
			{
				PBSItem targetPrice = GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);
				// Raises an update with the same old and new value, so listeners read the total
				// again in the new default currency.
				targetPrice.OnBusinessObjectUpdated("TotalCost", targetPrice.TotalCost, targetPrice.TotalCost, true);
				//fix up possible bad unit prices after the target price may have changed
				PayItemFactory.GetFactory().CalculateBalancedUnitPrice(job);
			}
		}
		#endregion

		#region Public Methods

		public void ToggleIncludeWhenAutoPricing(Job job, bool include)
		{
			// Calls off the business thread are queued by method name with the same arguments, and
			// the work then runs later on that thread.
			if (!IsBusinessObjectThread)
			{
				BusinessObjectFactory.RequestWork(new Job[] { job }, this, "ToggleIncludeWhenAutoPricing", true, job, include);

				return;
			}

			using (var helper = new BatchHelper(job, this))
			{
				// Walks the whole tree from the target price in one batch.
				RecurseToggleIncludeWhenAutoPricing(GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice), !include);
			}
		}

		private void RecurseToggleIncludeWhenAutoPricing(PBSItem item, bool include)
		{
			// Items with children are always set to false; only leaves receive the flag passed
			// down.
			if (item.Children.Count > 0)
			{
				item.IncludeWhenAutoPricing = false;
				foreach (PBSItem child in item.Children)
				{
					RecurseToggleIncludeWhenAutoPricing(child, include);
				}
			}
			else
			{
				item.IncludeWhenAutoPricing = include;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Nesting count per job; HandleCostItemsChanged ignores events while a job has an entry
		/// here.
		/// </summary>
		private System.Collections.Generic.Dictionary<Job, int> mIgnoreByJob = new Dictionary<Job,int>(); 
		/// <summary>
		/// Two ignore calls need two release calls; the entry is removed once the count drops to
		/// zero or below.
		/// </summary>
		protected internal void IgnoreCostItemChanges(Job job, bool ignore)
		{
			int count;
			mIgnoreByJob.TryGetValue(job, out count);
			if (ignore) count++;
			else count--;
			if (count > 0)
			{
				mIgnoreByJob[job] = count;
			}
			else
			{
				mIgnoreByJob.Remove(job);
			}
		}

		/// <summary>
		/// Per-job re-entry guard for CalculateBond; a missing entry means the job is not
		/// calculating.
		/// </summary>
		private System.Collections.Generic.Dictionary<Job, bool> mIsCalculatingBondByJob = new Dictionary<Job, bool>();
		private bool IsCalculatingBond(Job job)
		{
			return mIsCalculatingBondByJob.ContainsKey(job) && mIsCalculatingBondByJob[job];
		}

		private void IsCalculatingBond(Job job, bool value)
		{
			mIsCalculatingBondByJob[job] = value;
		}

		// dehook
		public override void HandleJobClosing(Job job)
		{
			// The handler is removed by a new delegate instance, which works because delegate
			// removal matches on target and method.
			PBSItem targetPrice = GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);

			if (targetPrice != null)
			{

				targetPrice.BusinessObjectUpdated -= new BusinessObject.BusinessObjectUpdatedEventHandler(CompetitorFactory.GetFactory().HandleTargetPriceUpdated);
			}

			// Drops every per-job entry so no state is kept for a closed job.
			mCachedCalcs.Remove(job);
			mIgnoreByJob.Remove(job);
			mIsCalculatingBondByJob.Remove(job);

			CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, mCostItemsChangedHandler);

			base.HandleJobClosing(job);
		}

		private List<PBSItem> GetAllPbsItemsForJob(Job job)
		{
			// Returns a new list each time, so callers may sort or add to it without touching the
			// factory's own collection.
			return GetBusinessObjects(job).Cast<PBSItem>().ToList();
		}
		
		private void HandleCostItemsChanged(BusinessObjectsChangedEventArgs args)
		{
			// Writes made by this factory itself, with changes ignored, end here without
			// triggering a recalculation.
			if (mIgnoreByJob.ContainsKey(args.Job))
			{
				return;
			}

			Job job = args.Job;

			List<PBSItem> allPbsItemsForJob = GetAllPbsItemsForJob(job);
			List<PBSItem> pbsItemsToReload = null;
			List<CostItem> createdLinkedCostItems = null;
			List<PBSItem> pbsItemsToDelete = null;
			// Before the job is ready every item is reloaded, since the tree may not yet be
			// consistent.
			if (!job.IsJobReady)
			{
				pbsItemsToReload = allPbsItemsForJob;
			}
			else if (args.CreatedArgsList.Count > 0)
			{
				// Created cost items flagged for the price breakdown that are not disconnected are
				// gathered in one list, and the whole tree is then reloaded.
				foreach (BusinessObjectCreatedEventArgs createdArgs in args.CreatedArgsList)
				{
					CostItem createdLinkedCostItem = createdArgs.CreatedObject as CostItem;
					if (createdLinkedCostItem != null && createdLinkedCostItem.IsPBSItem && !createdLinkedCostItem.IsDisconnected)
					{
						if (createdLinkedCostItems == null)
							createdLinkedCostItems = new List<CostItem>();

						// BinarySearch on the list kept sorted and inserting at the complement
						// index keeps it sorted and free of duplicates.
						int index = createdLinkedCostItems.BinarySearch(createdLinkedCostItem);
						if (index < 0)
						{
							createdLinkedCostItems.Insert(~index, createdLinkedCostItem);
						}
					}
				}
				pbsItemsToReload = allPbsItemsForJob;
			}
			else if (args.DeletedArgsList.Count > 0)
			{
				// For deletions, each item is checked against every deleted cost item: losing its
				// own linked item puts it on the delete list, and losing a linked or subject item
				// puts it on the reload list.
				foreach (PBSItem pbsItem in allPbsItemsForJob)
				{
					foreach (BusinessObjectDeletedEventArgs deletedArgs in args.DeletedArgsList)
					{
						CostItem deletedCostItem = deletedArgs.DeletedObject as CostItem;
						if (deletedCostItem != null && !deletedCostItem.IsDisconnected)
						{
							if (pbsItem.LinkedCostItem == deletedCostItem)
							{
								if (pbsItemsToDelete == null)
									pbsItemsToDelete = new List<PBSItem>();

								// The item is inserted at most once, and the inner loop stops once
								// the item is scheduled for deletion.
								int index = pbsItemsToDelete.BinarySearch(pbsItem);
								if (index >= 0)
								{
									break;
								}

								pbsItemsToDelete.Insert(~index, pbsItem);
								break;
							}
							else if (pbsItem.IsLinkedItem(deletedCostItem) || pbsItem.IsSubjectItem(deletedCostItem))
							{
								if (pbsItemsToReload == null)
									pbsItemsToReload = new List<PBSItem>();

								// Sorted insert without duplicates, the same as for the created
								// items.
								int index = pbsItemsToReload.BinarySearch(pbsItem);
								if (index < 0)
								{
									pbsItemsToReload.Insert(~index, pbsItem);
								}
							}
						}
					}
				}
			}

			// Updates are checked whether or not there were creations or deletions; an updated
			// object that is not a CostItem still passes this test.
			foreach (BusinessObjectUpdatedEventArgs updatedArgs in args.UpdatedArgsList)
			{
				CostItem updatedCostItem = updatedArgs.UpdatedObject as CostItem;
				if (updatedCostItem == null || !updatedCostItem.IsDisconnected)
				{
					// A change to any of these columns can move items within the tree, so it
					// forces a full reload and stops scanning further updates.
					bool updateReportParameters = updatedArgs.Contains("ParentUID") ||
											      updatedArgs.Contains("PayItemUID") ||
												  updatedArgs.Contains("IsLeaf") ||
												  updatedArgs.Contains("CostSegmentUID");

					if (updateReportParameters)
					{
						pbsItemsToReload = allPbsItemsForJob;
						break;
					}
					else if (updatedArgs.Contains("Description") || updatedArgs.Contains("HiddenSort"))
					{
						if (updatedCostItem != null && updatedCostItem.IsPBSItem)
						{
							// A rename or reorder reloads just the PBS item linked to that cost
							// item; the first match is taken.
							var pbsResults = GetBusinessObjects(job, "LinkedCostItemUID", updatedCostItem.UID);
							if (pbsResults.Count > 0)
							{
								PBSItem pbsItem = pbsResults[0] as PBSItem;
								if (pbsItem != null)
								{
									if (pbsItemsToReload == null)
										pbsItemsToReload = new List<PBSItem>();

									int index = pbsItemsToReload.BinarySearch(pbsItem);
									if (index < 0)
									{
										pbsItemsToReload.Insert(~index, pbsItem);
									}
								}
							}
						}
					}
				}
			}

			// Lists left null mean nothing specific to reload, delete or create;
			// RecalculatePbsItems still rebuilds the predefined tree.
			RecalculatePbsItems(job, allPbsItemsForJob, pbsItemsToReload, pbsItemsToDelete, createdLinkedCostItems, args);
		}

		private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs args)
		{
			foreach (BusinessObjectUpdatedEventArgs updatedArgs in args.UpdatedArgsList)
			{
				Job job = updatedArgs.UpdatedObject as Job;
				// Only ready jobs this factory holds that changed the business overhead setting
				// are rebuilt, which moves the BusinessOverhead branch to its new parent.
				if (job != null && job.IsJobReady && mInstances.ContainsKey(job) && updatedArgs.IsChanged("IsBusinessOverheadMarkup"))
				{
					using (var helper = new BatchHelper(job, this))
					{
						var allPbsItemsForJob = GetAllPbsItemsForJob(job);
						RecalculatePbsItems(job, allPbsItemsForJob, allPbsItemsForJob, null, null, null);
					}
				}
			}
		}

		private void RecalculatePbsItems(Job job, List<PBSItem> allPbsItemsForJob, List<PBSItem> pbsItemsToReload, List<PBSItem> pbsItemsToDelete, List<CostItem> createdLinkedCostItems, BusinessObjectsChangedEventArgs costItemsChangedArgs)
		{
			// One batch covers the whole rebuild; UpdateBond runs only after the batch has closed
			// and its cached calculations have run.
			using (var helper = new BatchHelper(job, this))
			{
				bool dirty = false;
				bool updated = false;
				pbsItemsToReload = pbsItemsToReload ?? new List<PBSItem>();


                HashSet<PBSItem> predefinedPbsItems = new HashSet<PBSItem>();
                // Uses the layout chosen by the job's business overhead setting, so toggling it
                // reparents the existing BusinessOverhead item.
                foreach (PBSOrderInfo info in PBSOrderInfo.GetPBSOrder(job.IsBusinessOverheadMarkup))
				{
					PBSItem item = GetFactory().GetPBSItem(job, info.ID);
					PBSItem parent = !info.ParentID.HasValue ? null : GetFactory().GetPBSItem(job, info.ParentID.Value);
					// A missing predefined item is created under its parent with the default
					// description; its parent comes earlier in the order, so it already exists.
					if (item == null)
					{
						item = CreatePBSItem(job, parent, info.ID);
						item.Description = GetPBSItemDefaultDescription(info.ID);
						dirty = true;
					}
					else
					{
						// An existing item is re-attached to its parent from the order, and the
						// root gets an empty parent UID.
						item.ParentUID = parent?.UID ?? Guid.Empty;
					}

					predefinedPbsItems.Add(item);

					// Items linked to cost items take their sort from the link later; only
					// unlinked predefined items use the order's HiddenSort.
					if (item.LinkedCostItem == null)
					{
					    item.HiddenSort = info.HiddenSort;
					}
				}

				pbsItemsToDelete = pbsItemsToDelete ?? new List<PBSItem>();

				// Predefined-style items that are not in the current tree are deleted, so only one
				// item per id stays in place.
				var orphanedPbsItems = GetBusinessObjects(job).OfType<PBSItem>()
											.Where(p => p.PBSItemType == (int)PBSItemType.Default || p.PBSItemType == (int)PBSItemType.CostItemList);
				foreach (PBSItem orphan in orphanedPbsItems)
				{
					if (!predefinedPbsItems.Contains(orphan))
					{
						pbsItemsToDelete.Add(orphan);
					}
				}

				//We use .Except to not repeat items we've already detected
				pbsItemsToReload.AddRange(predefinedPbsItems.Except(pbsItemsToReload));

				// A PBS item is created for each new cost item that no PBS item links to yet,
				// under the cost segment item for that cost item.
				if (createdLinkedCostItems != null && createdLinkedCostItems.Count > 0)
				{
					foreach (CostItem createdLinkedCostItem in createdLinkedCostItems)
					{
						if (createdLinkedCostItem.IsPBSItem && !createdLinkedCostItem.IsDisconnected && GetBusinessObjectsCount(job, "LinkedCostItemUID", createdLinkedCostItem.UID) == 0)
						{
							PBSItem costSegmentPbsItem = GetCostSegmentPbsItem(createdLinkedCostItem);
							if (CreatePBSItem(job, costSegmentPbsItem, createdLinkedCostItem) != null)
							{
								dirty = true;
							}
						}
					}
				}

				// Deletes from the front until the list is empty.
				while (pbsItemsToDelete.Count > 0)
				{
					updated = true;
					pbsItemsToDelete[0].Delete(this, true);
					pbsItemsToDelete.RemoveAt(0);
				}

				// Any creation or deletion makes the earlier lists out of date, so the full set is
				// fetched again and all of it is reloaded.
				if (dirty || updated)
				{
					allPbsItemsForJob = GetAllPbsItemsForJob(job);
					pbsItemsToReload = allPbsItemsForJob;
				}

				// Both lists are sorted so the reverse passes below process items in a fixed
				// order.
				if (allPbsItemsForJob != null)
					allPbsItemsForJob.Sort();

				if (pbsItemsToReload != null)
				{
					pbsItemsToReload.Sort();

					// For each item: resolve its link, delete it if the link was lost, reparent it
					// under its cost segment, refresh its sort and reload its subject items.
					foreach (PBSItem pbsItem in pbsItemsToReload)
					{
						Guid linkedCostItemUID = pbsItem.LinkedCostItemUID;
						pbsItem.ResolveLinkedCostItem(true);
						// A non-empty UID that no longer resolves means the cost item is gone, so
						// the PBS item is deleted.
						if (linkedCostItemUID != Guid.Empty && pbsItem.LinkedCostItem == null)
						{
							pbsItem.Delete(this, true);
						}
						// The target price, bond and price add-on items keep their place in the
						// tree; other linked items follow their cost item's cost segment.
						if (pbsItem.PredefinedID != (int)PBSItemFactory.PredefinedID.TargetPrice &&
							pbsItem.PredefinedID != (int)PBSItemFactory.PredefinedID.PrimeBond && 
							pbsItem.PredefinedID != (int)PBSItemFactory.PredefinedID.PriceAddOn &&
							pbsItem.LinkedCostItem != null)
						{
							pbsItem.Parent = GetCostSegmentPbsItem(pbsItem.LinkedCostItem);
						}
						pbsItem.RefreshHiddenSort();

						pbsItem.LoadSubjectItems(true);
					}

					//reassigns cost & update summaries
					for (int i = pbsItemsToReload.Count - 1; 0 <= i; i--)
					{
						// Costs are calculated from the end of the sorted list backward.
						pbsItemsToReload[i].CalculateCosts(false);
					}
				}

				if (costItemsChangedArgs != null)
				{
					//used in cost item factory during catchup, after costs are calculated, to fix up quotes that only occur in eh pbs
					for (int i = allPbsItemsForJob.Count - 1; 0 <= i; i--)
					{
						// Passes the original change arguments to each item after costs are
						// calculated, again from last to first.
						allPbsItemsForJob[i].HandleCostItemsChanged(costItemsChangedArgs);
					}
				}
			}

			// Runs outside the batch, so bond and tax are computed from the target price after the
			// batch's cached calculations have run.
			UpdateBond(job);
		}

		/// <summary>
		/// Gets the pbs item that represents the cost segment for a given cost item
		/// </summary>
		/// <param name="costItem"></param>
		/// <returns></returns>
		private PBSItem GetCostSegmentPbsItem(CostItem costItem)
		{
			// Direct, job overhead and business overhead segments map to their predefined items;
			// any other segment throws ArgumentException.
			PredefinedID id;
			if (costItem.CostSegment.IsDirectCost)
			{
				id = PredefinedID.DirectCost;
			}
			else if (costItem.CostSegment.IsJobOverhead)
			{
				id = PredefinedID.JobOverhead;
			}
			else if (costItem.CostSegment.IsBusinessOverhead)
			{
				id = PredefinedID.BusinessOverhead;
			}
			else
			{
				throw new ArgumentException();
			}

			return GetPBSItem(costItem.JobAttachedTo, id);
		}
		#endregion

		#region Background Thread
		/// <summary>
		/// Queues an item once per job for calculation when the current batch ends; the per-job
		/// list is created on first use.
		/// </summary>
		protected internal void CacheCostCalc(Job job, PBSItem item)
		{
			ArrayList list = null;
			if (!mCachedCalcs.TryGetValue(job, out list) || list == null)
			{
				list = new ArrayList();
				mCachedCalcs[job] = list;
			}
			if (!list.Contains(item))
				list.Add(item);
		}
		#endregion

		#region Public Methods

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// PBS items are predefined, so there will never be default ones
			return null;
		}

		/// <summary>
		/// Carries either a cost item or a predefined id for NewBusinessObject, depending on which
		/// constructor was used.
		/// </summary>
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			public Job Job { get; private set; }
			public PBSItem Parent { get; private set; }
			public CostItem CostItem { get; private set; }
			/// <summary>
			/// Left at its default of zero, which is TargetPrice, when the cost item constructor is
			/// used.
			/// </summary>
			public PredefinedID PredefinedID { get; private set; }

			public CreateCommand(Job job, PBSItem parent, CostItem costItem)
			{
				Job = job;
				Parent = parent;
				CostItem = costItem;
			}

			public CreateCommand(Job job, PBSItem parent, PredefinedID id)
			{
				Job = job;
				Parent = parent;
				PredefinedID = id;
			}

			/// <summary>
			/// The cost-item branch needs both Parent and CostItem; if either is null, the
			/// predefined-id branch is taken instead.
			/// </summary>
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Predefined items
				if (Parent != null && CostItem != null)
				{
					// The subclass follows the cost item's predefined kind; dependent cost items,
					// both custom and predefined, get the generic dependent wrapper.
					if (CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.Bond)
					{
						return new PBSItemBond(Job, Parent, CostItem, (PBSItemFactory)factory);
					}
					else if (CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.BusinessTax)
					{
						return new PBSItemBusinessTax(Job, Parent, CostItem, (PBSItemFactory)factory);
					}
					else if (CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.Finance)
					{
						return new PBSItemFinance(Job, Parent, CostItem, (PBSItemFactory)factory);
					}
					else if (CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.BidDocumentExpense || CostItem.PredefinedID == (int)CostItem.PredefinedItemIds.BidVentureExpense)
					{
						return new PBSItemIndependentCostItem(Job, Parent, CostItem, (PBSItemFactory)factory);
					}
					else if (CostItemFactory.GetFactory().IsCustomDependentCostItem(CostItem) || CostItemFactory.GetFactory().IsPredefinedDependentCostItem(CostItem))
					{
						return new PBSItemDependentCostItem(Job, Parent, CostItem, (PBSItemFactory)factory);
					}
				}
				else
				{
					// List ids get the list subclass; every other id becomes a plain PBSItem
					// carrying that id.
					if (GetPBSItemType(PredefinedID) == PBSItemType.CostItemList)
					{
						return new PBSItemCostItemList(Job, Parent, PredefinedID, (PBSItemFactory)factory);
					}

					return new PBSItem(Job, Parent, (PBSItemFactory)factory)
					{
						PredefinedID = (int)PredefinedID,
					};					
				}
				// A cost item of no recognized kind yields null, and CreatePBSItem passes that
				// null back to its caller.
				return null;
			}
		}

		public PBSItem CreatePBSItem(Job job, PBSItem parent, CostItem costItem)
		{
			// Both overloads go through the base CreateBusinessObject, which calls the command's
			// NewBusinessObject.
			return (PBSItem)CreateBusinessObject(job, new CreateCommand(job, parent, costItem), null);
		}

		public PBSItem CreatePBSItem(Job job, PBSItem parent, PredefinedID id)
		{
			return (PBSItem)CreateBusinessObject(job, new CreateCommand(job, parent, id), null);
		}

		public PBSItem GetPBSItem(Job job, PredefinedID id)
		{
			ArrayList objects = GetPBSItems(job, id);
			// Returns the first match or null, so a missing predefined item is reported as null,
			// not as an exception.
			return objects != null && objects.Count > 0 ? (PBSItem)objects[0] : null;
		}

		public PBSItem GetPBSItem(Job job, Guid UID)
		{
			return (PBSItem)GetBusinessObject(job, UID);
		}

		public ArrayList GetPBSItems(Job job, PredefinedID id)
		{
			// Several items may share an id, as with bonds, which UpdateBond reads as a list.
			return GetBusinessObjects(job, "PredefinedID", (int)id);
		}

		public ArrayList GetPBSItems(Job job, Guid parentUID)
		{
			// Returns the children of a parent by ParentUID.
			return GetBusinessObjects(job, "ParentUID", parentUID);
		}

		#endregion

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			PBSItem item = null;

			int pbsItemType = 0;
			// A null type column is read as Default, which builds a plain PBSItem.
			if (columnValues[(int)mColumnValueIndices["PBSItemType"]] != null)
			{
				pbsItemType = (int)columnValues[(int)mColumnValueIndices["PBSItemType"]];
			}

			if (pbsItemType == (int)PBSItemType.Default)
			{
				item = new PBSItem(job, columnValues, this);
			}
			else if (pbsItemType == (int)PBSItemType.BusinessTax)
			{
				item = new PBSItemBusinessTax(job, columnValues, this);
			}
			else if (pbsItemType == (int)PBSItemType.Bond)
			{
				item = new PBSItemBond(job, columnValues, this);
			}
			else if (pbsItemType == (int)PBSItemType.Finance)
			{
				item = new PBSItemFinance(job, columnValues, this);
			}
			else if (pbsItemType == (int)PBSItemType.DependentCostItem)
			{
				item = new PBSItemDependentCostItem(job, columnValues, this);
			}
			else if (pbsItemType == (int)PBSItemType.IndependentCostItem)
			{
				item = new PBSItemIndependentCostItem(job, columnValues, this);
			}
			else if (pbsItemType == (int)PBSItemType.CostItemList)
			{
				item = new PBSItemCostItemList(job, columnValues, this);
			}

			// A stored type with no matching branch returns null.
			return item;
		}

		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			// PBS items from the same job are moved and those from another job are inserted; any
			// other source allows nothing.
			InsertActionFlags flags = InsertActionFlags.None;
			if (source is PBSItem)
			{
				if (((PBSItem)source).JobAttachedTo == job)
				{
					flags = InsertActionFlags.Move;
				}
				else
				{
					flags = InsertActionFlags.Insert;
				}
			}
			return flags;
		}

		/// <summary>
		/// These methods will be called in a dedicated thread from the business thread queue
		/// </summary>
		protected override ArrayList InsertBusinessObjects(Job job,
														   ArrayList parentObjects, 
														   ArrayList objects, 
														   InsertActionFlags action, 
														   System.Collections.Hashtable userResponses)
		{
			using (BatchHelper helper = new BatchHelper(job, this))
			{
				ArrayList insertedObjects = new ArrayList();

				foreach (object o in objects)
				{
					if (o is PBSItem)
					{
						// Each PBS item is cloned into the target job, with the Insert flag
						// deciding the CloneTo mode; null results are left out of the returned
						// list.
						BusinessObject insertedObject = ((PBSItem)o).CloneTo(job,(action & InsertActionFlags.Insert) > 0);
						if (insertedObject != null)
						{
							insertedObjects.Add(insertedObject);
						}
					}
				}

				return insertedObjects;
			}
		}

		#region Helper Methods

		private T GetLinkedCostItem<T>(PBSItem pbsItem) where T : CostItem
		{
			// Null and deleted items give null; a link of the wrong type also gives null through
			// the as cast.
			T linkedCostItem = null;
			if (pbsItem != null)
			{
				if (!pbsItem.IsDeleted)
				{
					// some items (notably pbs item that extracts non-pbs items) may not have the cost item resolved
					// always try to resolve the link cost item (at least as long as there is supposed to be one), since the item may have been deleted out from under the pbs item
					linkedCostItem = pbsItem.LinkedCostItem as T;
					var empty = Guid.Empty;
					// Resolves again only when a link is expected, meaning the UID is not empty,
					// but the object is not loaded.
					if (linkedCostItem == null && empty.Equals(pbsItem.LinkedCostItemUID) == false)
					{
						pbsItem.ResolveLinkedCostItem(true);
						linkedCostItem = pbsItem.LinkedCostItem as T;
					}
				}
			}
			return linkedCostItem;
		}

		#endregion

		#region Overridden Methods

		public override string ToString()
		{
			return "PBS";
		}
		#endregion

		#region PBS Order

		/// <summary>
		/// Describes the position of a predefined pbs item in the pbs tree
		/// </summary>
		public class PBSOrderInfo
		{
			/// <summary>
			/// Null only for the root, TargetPrice.
			/// </summary>
			public PredefinedID? ParentID;
			public PredefinedID ID;
			/// <summary>
			/// Dotted path built from the parent's sort plus the item's position among its
			/// siblings.
			/// </summary>
			public string HiddenSort;

			/// <summary>
			/// Both layouts are built together on first use and cached for the process.
			/// </summary>
			private static PBSOrderInfo[] mPBSOrder;
			private static PBSOrderInfo[] mPBSOrderBusinessOverheadMoved;

			public PBSOrderInfo(PredefinedID? parentID, PredefinedID id)
			{
				ParentID = parentID;
				ID = id;
			}

			public static PBSOrderInfo[] GetPBSOrder(bool businessOverheadIsMarkup)
			{
				// Both arrays are filled at the same time, so testing one for null covers both.
				if (mPBSOrder == null)
				{
					mPBSOrder = GetList(false);
					mPBSOrderBusinessOverheadMoved = GetList(true);
				}

				return businessOverheadIsMarkup ? mPBSOrderBusinessOverheadMoved : mPBSOrder;
			}

			private static PBSOrderInfo[] GetList(bool businessOverheadIsMarkup)
			{
				var list = new List<PBSOrderInfo>();
				// A parent is always added before its children, which GetList and
				// UpdatePbsDescriptionRows rely on when they look up the parent.
				list.Add(new PBSOrderInfo(null, PredefinedID.TargetPrice));
				list.Add(new PBSOrderInfo(PredefinedID.TargetPrice, PredefinedID.Markup));
				list.Add(new PBSOrderInfo(PredefinedID.Markup, PredefinedID.Profit));
				list.Add(new PBSOrderInfo(PredefinedID.Profit, PredefinedID.IndirectCostMarkup));
				list.Add(new PBSOrderInfo(PredefinedID.Profit, PredefinedID.DirectCostMarkup));

				// With business overhead as markup, its branch follows Profit under Markup;
				// otherwise it sits first under IndirectCost.
				if (businessOverheadIsMarkup)
				{
					list.Add(new PBSOrderInfo(PredefinedID.Markup, PredefinedID.BusinessOverhead));
					list.Add(new PBSOrderInfo(PredefinedID.BusinessOverhead, PredefinedID.BusinessOverheadList));
				}

				list.Add(new PBSOrderInfo(PredefinedID.TargetPrice, PredefinedID.Cost));
				list.Add(new PBSOrderInfo(PredefinedID.Cost, PredefinedID.IndirectCost));

				if (!businessOverheadIsMarkup)
				{
					list.Add(new PBSOrderInfo(PredefinedID.IndirectCost, PredefinedID.BusinessOverhead));
					list.Add(new PBSOrderInfo(PredefinedID.BusinessOverhead, PredefinedID.BusinessOverheadList));
				}

				list.Add(new PBSOrderInfo(PredefinedID.IndirectCost, PredefinedID.JobOverhead));
				list.Add(new PBSOrderInfo(PredefinedID.JobOverhead, PredefinedID.JobOverheadList));
				list.Add(new PBSOrderInfo(PredefinedID.Cost, PredefinedID.DirectCost));
				list.Add(new PBSOrderInfo(PredefinedID.DirectCost, PredefinedID.DirectCostList));

				foreach (PBSOrderInfo info in list)
				{
					// The root gets "0".
					if (!info.ParentID.HasValue)
					{
						info.HiddenSort = "0";
					}
					else
					{
						// the parent precedes its children, so its sort is already assigned
						string parentSort = list.FirstOrDefault(i => i.ID == info.ParentID).HiddenSort;
						// Counts the siblings that already have a sort, so the first child of a
						// parent gets position 1 and the next gets 2.
						int siblingCount = list.Count(i => i.ParentID == info.ParentID && i.HiddenSort != null);
						// For example, Markup becomes "0." plus the sortable code of 1 and Cost
						// "0." plus that of 2, and their children extend those strings.
						info.HiddenSort = parentSort + "." + HiddenSortHelper.GetSortableCode((siblingCount + 1).ToString("D"));
					}
				}

				return list.ToArray();
			}
		}

		#endregion
	}
}
