/*
 * Manages a cost item's place in the estimate tree and the resources it employs. Setting Parent
 * moves the item under a new parent inside batch operations on both jobs. It then deletes the new
 * parent's own visible employments and adjustments and resets its man hour factors, so a parent
 * does not keep direct resources once it has children. Leaf status comes from the cost source and
 * from suspension, allocation and alternate flags checked up the ancestor chain, and it drives
 * resource utilization counts, plug-day scheduling and the dependent-subject leaf flag. Employing
 * resources or assemblies goes through VerifyEmployability, which refuses items that already have
 * child cost items, and PreProcessDataColumnEvent checks each proposed column value before the
 * base class sees it.
 */
#region Using Directives
#pragma warning disable 1591

using TalvoNix.JobServices;
using System;
using System.Collections;
using System.Collections.Generic;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.ResourceServices;
using TalvoNix.JobServices.GUI;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.UserInterface;
using DevEx = DevExpress.XtraGrid;
using TalvoNix.UnitConversionServices;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataFoundationServices;
#endregion
namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Represents an individual cost item within the bid grid of the estimate.
	/// </summary>
	public partial class CostItem
		: BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem,
		IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem,
		ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		#region Properties

		#region Other

		/// <summary>
		/// Below the top level every child is returned; at the top level (no Parent) only cost
		/// items whose WbsCode is set and does not start with "0" are returned. Children with a
		/// null WbsCode appear in neither top-level list, and each call builds a new ArrayList.
		/// </summary>
		protected internal ArrayList IndexedChildCostItems
		{
			get
			{
				if (Parent != null)
				{
					return new ArrayList(Children);
				}
				else
				{
					return new ArrayList(Children.OfType<CostItem>().Where(ci => ci.WbsCode != null && !ci.WbsCode.StartsWith("0")).ToList());
				}
			}
		}

		/// <summary>
		/// Holds the "0"-prefixed children that IndexedChildCostItems leaves out at the top level.
		/// </summary>
		private ArrayList IndexedPredefinedChildCostItems
		{
			get
			{
				return new ArrayList(Children.OfType<CostItem>().Where(ci => ci.WbsCode != null && ci.WbsCode.StartsWith("0")).ToList());
			}
		}

		/// <summary>
		/// With isOnTop false below the top level, the "0"-prefixed children are included as well,
		/// because IndexedChildCostItems does not filter there.
		/// </summary>
		protected internal ArrayList GetIndexedChildCostItems(bool isOnTop)
		{
			return isOnTop ? this.IndexedPredefinedChildCostItems : this.IndexedChildCostItems;
		}

		#endregion
		#region Public
		/// <summary>
		/// Gets or Sets the Parent, as type CostItem instead of BusinessObject
		/// </summary>
		public CostItem ParentCostItem
		{
			// The as-cast yields null when Parent is not a CostItem.
			get { return this.Parent as CostItem; }
			// Assigning here runs the full Parent setter below, including the move and the cleanup
			// of the new parent.
			set { this.Parent = value; }
		}

		public ICollapsibleItem ParentCollapsibleItem
		{
			get { return this.ParentCostItem; }
		}

		public bool IsVisible { get; set; } = true;

		public override BusinessObject Parent
		{
			get
			{
				// The cached parent is reloaded from the factory when it is empty or its UID no
				// longer matches ParentUID, so a changed ParentUID column is picked up on next
				// read. For deleted items the cached parent is kept even if ParentUID differs.
				if (mParent == null || (!IsDeleted && mParent.UID != ParentUID)) mParent = CostItemFactory.GetFactory().GetCostItem(JobAttachedTo, ParentUID);
				return mParent;
			}
			set
			{
				// The value must be a non-null CostItem: any other type fails the cast, and null
				// fails when JobAttachedTo is read.
				var newParent = (CostItem)value;
				bool jobsMatch = newParent.JobAttachedTo == mJob;
				// Batches are opened for this item's job, and also for the new parent's job when
				// it differs, so every change that follows is grouped. They are closed below in
				// reverse order.
				EmploymentFactory.GetFactory().BeginBatchOperation(mJob);
				Factory.BeginBatchOperation(mJob, true);
				if (!jobsMatch)
				{
					EmploymentFactory.GetFactory().BeginBatchOperation(newParent.JobAttachedTo);
					Factory.BeginBatchOperation(newParent.JobAttachedTo, true);
				}
				// Disconnected and Markup predefined lines pass true as the third MoveTo argument;
				// every other item passes false.
				bool predefinedLine = PredefinedID == (int)PredefinedItemIds.Disconnected || PredefinedID == (int)PredefinedItemIds.Markup;
				MoveTo(newParent, null, predefinedLine);
				// mIsPositioned makes only the first placement copy unit of measure, quantity and
				// currency from the new parent. Later moves keep the item's own values.
				if (!mIsPositioned)
				{
					SetQuantityPerUnitOfMeasureValues(newParent);
					Currency = newParent.Currency;
					mIsPositioned = true;
				}
				// Each immediate visible employment is deleted and then dropped from the local
				// list, so the loop ends once the list is empty. This matches VerifyEmployability,
				// which does not let an item with children employ resources.
				var employments = newParent.GetImmediateVisibleEmployments(false);
				while (employments.Count > 0)
				{
					employments[0].Delete();
					employments.RemoveAt(0);
				}
				newParent.DeleteAdjustments();
				// Reset the Man Hour Factor values to 1.
				newParent.SetColumnValueDirect(@"ManHourFactor1", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor2", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor3", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor4", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor5", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor6", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor7", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor8", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor9", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactor10", 1d);
				newParent.SetColumnValueDirect(@"ManHourFactorComposite", 1d);
				// Closes the other job's batches first, mirroring the order in which they were
				// opened.
				if (!jobsMatch)
				{
					Factory.EndBatchOperation(newParent.JobAttachedTo);
					EmploymentFactory.GetFactory().EndBatchOperation(newParent.JobAttachedTo);
				}
				Factory.EndBatchOperation(mJob);
				EmploymentFactory.GetFactory().EndBatchOperation(mJob);
			}
		}

		/// <summary>
		/// Plug and quote sources always count as leaves, and a detail source counts only while no
		/// child cost items exist. Any other source counts as not a leaf.
		/// </summary>
		private Boolean GetIsLeaf()
		{
			return (CostSource.IsPlug || CostSource.IsQuote || (CostSource.IsDetail && this.ChildCostItems.Length == 0));
		}

		/// <summary>
		/// A job-item parent gives one-each defaults; any other parent passes on its own unit of
		/// measure and take-off quantity.
		/// </summary>
		private void SetQuantityPerUnitOfMeasureValues(CostItem newParent)
		{
			if (newParent.IsJobItem)
			{
				SetQuantityPerUnitOfMeasureValuesAsOneEachDefaults(newParent); 
			}
			else
			{
				SetQuantityPerUnitOfMeasureValuesFromParentCostItem(newParent);
			}
		}

		private void SetQuantityPerUnitOfMeasureValuesAsOneEachDefaults(CostItem newParent)
		{
			UnitOfMeasure = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob);
			// Sets a stored take-off quantity of 1 to go with the Each unit.
			TakeOffQuantity = new Quantity(this, 1, ViewDependentValueType.Stored);
		}

		private void SetQuantityPerUnitOfMeasureValuesFromParentCostItem(CostItem newParent)
		{
			UnitOfMeasure = newParent.UnitOfMeasure;
			TakeOffQuantity = newParent.TakeOffQuantity;
		}

		/// <summary>
		/// Sets the IsLeaf Flag for the CostItem
		/// If there is a change then Recurse up and Down the Employment Hirarchy.
		/// </summary>
		protected internal void CalculateIsLeaf()
		{
			// The old value is kept so the later steps can tell whether the flag changed.
			Boolean oldIsLeaf = this.IsLeaf;
			Boolean currentIsLeaf = (this.GetIsLeaf() &&
				!this.IsSuspendedByUser &&
				!this.IsAllocated  &&
				!IsPayItemSuspended &&
				this.Alternate.IsActive &&
				!this.IsOverriddenByAlternate);
			if (currentIsLeaf == true)
			{
				// Walks every ancestor up to the root. The item stops being a leaf if any ancestor
				// is itself a leaf, is suspended or allocated, has an inactive or overriding
				// alternate, or CausesChildSuspension reports true for this item. Example: a
				// childless detail item under a plug parent that is a leaf is not a leaf. Because
				// ancestors' IsLeaf is read, parents must be computed before children, as
				// RecurseCalculateIsLeaf does.
				CostItem pParent = (CostItem)this.Parent;
				while (pParent != null)
				{
					if (pParent.IsLeaf ||
						pParent.IsSuspendedByUser ||
						pParent.IsAllocated ||
						pParent.IsPayItemSuspended ||
						!pParent.Alternate.IsActive ||
						pParent.IsOverriddenByAlternate ||
						pParent.CausesChildSuspension(this))
					{
						currentIsLeaf = false;
						break;
					}
					pParent = (CostItem)pParent.Parent;
				}
			}
			this.IsLeaf = currentIsLeaf;
			// Runs whenever the item was a leaf, but SchedulePlugDaysIfNeeded returns at once
			// while IsLeaf is still true, so it acts only when the item has just stopped being a
			// leaf.
			if (oldIsLeaf)
			{
				SchedulePlugDaysIfNeeded();
			}

			// Utilization counts are refreshed only when the leaf state actually changed.
			if (currentIsLeaf != oldIsLeaf)
			{
				this.RecurseUpdateResourceUtilizationCount();
			}

			// When the state is unchanged and the job schedules suspended items, CalcIsScheduleWBS
			// is recalculated instead.
			if ((currentIsLeaf == oldIsLeaf) && (JobAttachedTo.GetIsScheduleSuspendedItems()))
			{
				CalcIsScheduleWBS();
			}

			// QuantityFlag is cleared on every level-1 item each time the leaf state is
			// recalculated.
			if (Level == 1)
			{
				QuantityFlag = false;
			}

			// Runs last because it reads the IsLeaf value just set.
			this.CalculateIsDependentSubjectItemLeaf();
		}

		/// <summary>
		/// A leaf qualifies when it is not an allocation distribution or its allocation source is
		/// an Actual item. A non-leaf qualifies only when it is allocated, not of Actual type,
		/// would be a leaf by cost source, is not suspended, has an active and non-overridden
		/// alternate, and has a parent. AnyParentInclusive is then called on that parent with a
		/// predicate that matches a parent that is a dependent-subject leaf, a leaf, suspended, not
		/// detail-sourced, or has a zero take-off quantity while this item does not. Any match
		/// clears the flag. A leaf allocation distribution from a non-Actual source ends up false,
		/// because the second expression requires !IsLeaf.
		/// </summary>
		internal void CalculateIsDependentSubjectItemLeaf()
		{
			if (this.IsLeaf)
			{
				if (!this.IsAllocationDistribution || this.AllocationSourceCostItem?.CostItemType == (int)CostItemTypes.Actual)
				{
					IsDependentSubjectItemLeaf = true;
					return;
				}
			}
			IsDependentSubjectItemLeaf = IsAllocated && CostItemType != (int)CostItemTypes.Actual && !IsLeaf && GetIsLeaf()
				 && !IsSuspendedByUser && !IsPayItemSuspended && Alternate.IsActive && !IsOverriddenByAlternate && Parent != null
				 && !AnyParentInclusive((CostItem)Parent, parent => !(!parent.IsDependentSubjectItemLeaf && !parent.IsLeaf && !parent.IsSuspendedByUser
				 && !parent.IsPayItemSuspended && parent.Alternate.IsActive && !parent.IsOverriddenByAlternate)
				 || parent.CostSource?.IsDetail != true || (parent.IsTakeOffQuantityZero && !IsTakeOffQuantityZero));
		}

		/// <summary>
		/// Only ever sets SchedulePlugDays to true and never clears it. It returns without change
		/// if the flag is already set, the item is still a leaf, or the item or any ancestor is
		/// suspended. Otherwise the item is scheduled if it is itself scheduled or the parent
		/// returned by GetParentScheduleRolledUpTo is scheduled.
		/// </summary>
		private void SchedulePlugDaysIfNeeded()
		{
			// yay, early out
			if (SchedulePlugDays || IsLeaf || IsSuspended)
				return;

			CostItem parentFinder = (CostItem)this.Parent;
			while (parentFinder != null)
			{
				if (parentFinder.IsSuspended)
					return;

				parentFinder = parentFinder.Parent as CostItem;
			}

			bool shouldBeScheduled = IsScheduled;
			if (!shouldBeScheduled)
			{
				CostItem rollUpStopsAt = GetParentScheduleRolledUpTo();
				shouldBeScheduled = rollUpStopsAt != null && rollUpStopsAt.IsScheduled;
			}

			if (shouldBeScheduled)
			{
				SchedulePlugDays = true;
			}
		}

		/// <summary>
		/// Depth first: this item is marked before its children, and each child before its own
		/// children.
		/// </summary>
		internal void RecurseSetCostsDirty()
		{
			SetCostsDirty();
			foreach (var child in this.ChildCostItems)
			{
				child.RecurseSetCostsDirty();
			}
		}

		/// <summary>
		/// Each level computes itself before recursing, so children see their parent's new IsLeaf
		/// in the ancestor walk. Every recursion level opens its own BatchHelper inside the
		/// caller's.
		/// </summary>
		private void RecurseCalculateIsLeaf()
		{
			using (new BatchHelper(mJob, PayItemServices.PayItemFactory.GetFactory(), ResourceFactory.GetFactory()))
			{
				this.CalculateIsLeaf();
				foreach (var childCostItem in this.ChildCostItems)
				{
					childCostItem.RecurseCalculateIsLeaf();
				}
			}
		}

		protected internal bool IsReadyToBranch
		{
			get
			{
				// Ready means it already branches, or it has no employments and is not an original
				// budget leaf, so adding children loses nothing. Otherwise the user has to
				// confirm.
				return this.ChildCostItems.Length != 0 || (this.EmploymentsArray.Length == 0 && !IsOriginalBudgetLeaf);
			}
		}

		/// <summary>
		/// Finds out if the user wants to "Branch" an item.
		/// </summary>
		/// <returns>True if the item is ready</returns>
		protected internal bool GetBranchDecision(bool onlyIfNotCloned)
		{            
            // Ready items return true without a prompt. With onlyIfNotCloned set, items the
            // factory reports as already cloned also return true without asking.
            if (!this.IsReadyToBranch)
			{
				if (!onlyIfNotCloned || !((CostItemFactory)mFactory).IsCostAlreadyCloned(this))
				{
					return GetBranchDecisionShort();
				}
			}
			return true;
		}

		protected internal bool GetBranchDecisionShort()
		{
			// On the business object thread no prompt is shown and the answer is yes.
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				return true;
			}

			// Original budget leaves get a separate message that includes the original budget
			// title. Both prompts pass this item and their own response code.
			if (IsOriginalBudgetLeaf)
			{
				return BusinessObjectManager.Instance.GetConfirmationFromUser(
					MakeBranchResponseOriginalBudgetLeafCode,
					string.Format(TalvoNix.UserInterface.UIContent.ConfirmationGetBranchDecisionOriginalBudgetLeafSingle,
						ReadableWbsCode, CustomTitlesManager.OriginalBudgetTitle),
					this, false, true);
			}
			else
			{
				return BusinessObjectManager.Instance.GetConfirmationFromUser(
					MakeBranchResponseCode,
					string.Format(TalvoNix.UserInterface.UIContent.ConfirmationGetBranchDecisionSingle,
						ReadableWbsCode),
					this, false, true);
			}
		}

        /// <summary>
        /// Returns a message text when the change must be refused and null otherwise. Detail
        /// sources always pass. A non-detail source is refused when children with current budget
        /// exist, or when the pay item has children; the first check wins.
        /// </summary>
        public string ValidateCostSource(CostSource costSource)
        {
            // if we're violating that a component type cost item is the only member other tan the assembly comp,
            // we need to ask this question before unsuspending by changing cost source

            if (!costSource.IsDetail)
            {
                if (this.HasChildrenWithCurrentBudget)
                {
                    return TalvoNix.UserInterface.UIContent.CostItemSuspendChildrenWithBudgetExist;
                }
                else if (PayItem?.HasChildren == true)
                {
                    return TalvoNix.UserInterface.UIContent.CostItemPlugQuoteSuperiorPayItem;
                }
            }

            return null;
        }

		/// <summary>
		/// Validates child - parent, Pay Item validation against other valid cost items, etc.
		/// </summary>
		/// <param name="columnInfo"></param>
		/// <returns></returns>
		public override DataAccess.Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			// The default cost curve may be any curve except the three system curves
			// CostCurveFactory returns for this job: employed cost item, cost item periods and
			// resource periods.
			if (columnInfo.mColumnName == "DefaultCostCurveUID")
			{
				DataAccess.Filter filter;
				filter = new DataAccess.Filter();
				filter.AddCondition(
						"UID",
						DataAccess.Condition.OperatorType.NOT_EQUAL,
						DataAccess.Condition.BooleanType.AND,
						CostCurveFactory.GetFactory().GetEmployedCostItemCostCurve(this.JobAttachedTo).UID).IsLiteral = true;
				filter.AddCondition(
						"UID",
						DataAccess.Condition.OperatorType.NOT_EQUAL,
						DataAccess.Condition.BooleanType.AND,
						CostCurveFactory.GetFactory().GetCostItemPeriodsCostCurve(this.JobAttachedTo).UID).IsLiteral = true;
				filter.AddCondition(
						"UID",
						DataAccess.Condition.OperatorType.NOT_EQUAL,
						DataAccess.Condition.BooleanType.AND,
						CostCurveFactory.GetFactory().GetResourcePeriodsCostCurve(this.JobAttachedTo).UID).IsLiteral = true;
				return filter;
			}

			// Indexed WBS UID columns (index 0 or above) offer only entries whose WbsUID matches
			// the one this item holds at that index.
			if (columnInfo.mIndex >= 0 && GUI.CostItemGUIUtils.IsWbsUIDColumn(columnInfo.mColumnName))
			{
				Guid wbsUID = GetWbsUID(columnInfo.mIndex);
				DataAccess.Filter wbsFilter = new DataAccess.Filter();
				wbsFilter.AddCondition(
						"WbsUID",
						DataAccess.Condition.OperatorType.EQUAL,
						DataAccess.Condition.BooleanType.AND,
						wbsUID).IsLiteral = true;
				return wbsFilter;
			}

			// Pay item choices are limited to leaf pay items.
			if (columnInfo.mColumnName == "PayItemUID")
			{
				DataAccess.Filter payItemFilter = new DataAccess.Filter();
				payItemFilter.AddCondition("IsLeaf", DataAccess.Condition.OperatorType.EQUAL, true);
				return payItemFilter;
			}

			return base.GetValidChoicesFilter(columnInfo);
		}

		#region PostInterface Implementation
		/// <summary>
		/// One batch covers all insertions. The result is null rather than empty when no resource
		/// produced an employment, including for an empty input list.
		/// </summary>
		public ArrayList InsertResources(ArrayList resources)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				ArrayList addedEmployments = null;
				foreach (Resource resource in resources)
				{
					Employment employment = InsertResource(resource);
					if (employment != null)
					{
						if (addedEmployments == null)
						{
							addedEmployments = new ArrayList();
						}
						addedEmployments.Add(employment);
					}
				}
				return addedEmployments;
			}
		}

		public Employment InsertResource(Resource resource)
		{
			return InsertResource(resource, null);
		}

		/// <summary>
		/// A resource from another job is replaced by a like instance in this job, or cloned into
		/// it when none exists, so the employment refers to a resource of this job. With
		/// assemblyEmployment the employment is created under that assembly employment, and null is
		/// returned when VerifyEmployability refuses.
		/// </summary>
		public Employment InsertResource(Resource resource, Employment assemblyEmployment)
		{
			Employment insertedEmployment = null;
			if (VerifyEmployability(resource))
			{
				Resource costItemsResource = resource;
				if (costItemsResource.JobAttachedTo != mJob)
				{
					costItemsResource = (Resource)resource.GetLikeInstance(mJob);
					if (costItemsResource == null)
					{
						costItemsResource = (Resource)resource.CloneTo(mJob, false);
					}
				}
				if (assemblyEmployment == null)
				{
					insertedEmployment = EmploymentFactory.GetFactory().CreateEmployment(mJob, costItemsResource, this);
				}
				else
				{
					insertedEmployment = EmploymentFactory.GetFactory().CreateEmployment(
						mJob, costItemsResource, assemblyEmployment, this);
				}
			}
			return insertedEmployment;
		}

		public virtual bool VerifyEmployability(params BusinessObject[] boList)
		{
			return VerifyEmployability(false, boList);
		}

		/// <summary>
		/// The check is whether the item has child cost items. The exception is thrown and caught
		/// locally so its message can be shown, which happens only when not silent and user
		/// interaction is allowed. The method then returns false.
		/// </summary>
		public virtual bool VerifyEmployability(bool silent, params BusinessObject[] boList)
		{
			try
			{
				if (ChildCostItems.Length > 0)
				{
					throw new BusinessObjectException(
						String.Format(TalvoNix.UserInterface.UIContent.WarningBranchResourceEmployment,
						ReadableWbsCode));
				}
			}
			catch (BusinessObjectException ex)
			{
				if (!silent && UIHelper.IsUserInteractionAllowed)
				{
					ErrorHandler.Instance.ShowError(ex.Message, ex.DetailedMessage);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Gathers each resource's employments, dependents included, into one list, and returns
		/// null when nothing was added.
		/// </summary>
		public ArrayList EmployResources(ArrayList resources)
		{
			using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
			{
				ArrayList employments = null;
				foreach (Resource resource in resources)
				{
					ArrayList addedEmployments = EmployResource(resource);
					if (addedEmployments != null && addedEmployments.Count > 0)
					{
						if (employments == null)
						{
							employments = new ArrayList();
						}
						employments.AddRange(addedEmployments);
					}
				}
				return employments;
			}
		}

		public ArrayList EmployResource(Resource resource)
		{
			return EmployResource(resource, null);
		}

		/// <summary>
		/// Unlike InsertResource, the result holds the new employment followed by its
		/// DependentEmployments. It is null when verification fails, because the list is only
		/// created after the check passes.
		/// </summary>
		public ArrayList EmployResource(Resource resource, Employment assemblyEmployment)
		{
			using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
			{
				ArrayList employments = null;
				if (VerifyEmployability(resource))
				{
					employments = new ArrayList();
					Resource costItemsResource = resource;
					if (costItemsResource.JobAttachedTo != mJob)
					{
						costItemsResource = (Resource)resource.GetLikeInstance(mJob);
						if (costItemsResource == null)
						{
							costItemsResource = (Resource)resource.CloneTo(mJob, false);
						}
					}
					ResourceEmployment newEmployment = null;
					if (assemblyEmployment == null)
					{
						newEmployment = EmploymentFactory.GetFactory().CreateEmployment(mJob, costItemsResource, this);
					}
					else
					{
						newEmployment = EmploymentFactory.GetFactory().CreateEmployment(
							mJob, costItemsResource, assemblyEmployment, this);
					}
					employments.Add(newEmployment);
					employments.AddRange(newEmployment.DependentEmployments.ToList());
				}
				return employments;
			}
		}

		public ArrayList EmployAssembly(ResourceAssembly assembly)
		{
			return EmployAssembly(assembly, 1);
		}

		/// <summary>
		/// An assembly from another job is always cloned; there is no like-instance lookup as for
		/// resources. The result lists the assembly employment, then its member employments, then
		/// each member's dependents, and it is null when empty. The overload without a quantity
		/// passes 1.
		/// </summary>
		public ArrayList EmployAssembly(ResourceAssembly assembly, double quantity)
		{
			ArrayList employments = new ArrayList();
			if (VerifyEmployability(assembly))
			{
				if (assembly.JobAttachedTo != mJob)
				{
					assembly = (ResourceAssembly)assembly.CloneTo(mJob, false);
				}
				AssemblyEmployment newEmployment = EmploymentFactory.GetFactory().CreateEmployment(
					mJob, assembly, quantity, this);
				employments.Add(newEmployment);
				employments.AddRange(newEmployment.MemberEmployments);
				foreach (ResourceEmployment memberEmployment in newEmployment.MemberEmployments)
				{
					employments.AddRange(memberEmployment.DependentEmployments.ToList());
				}
			}
			return (employments.Count != 0) ? employments : null;
		}
		#endregion


		/// <summary>
		/// Lazy pre-order walk over Children: this item first, then each child subtree in turn.
		/// </summary>
		public IEnumerable<CostItem> GetAllChildCostItemsInclusive()
		{
			yield return this;
			foreach (var child in Children.OfType<CostItem>().SelectMany(x => x.GetAllChildCostItemsInclusive()))
				yield return child;
		}

		/// <summary>
		/// Queries the factory on every access, so recursive callers such as TotalChildCount fetch
		/// again at each level.
		/// </summary>
		public CostItem[] ChildCostItems { get { return CostItemFactory.GetFactory().GetCostItems(mJob, this); } }

		private IEnumerable<CostItem> ChildCostItemsToSummarize
		{
			get
			{
				// User-suspended children are always left out. Suspended children are kept only
				// when this item is suspended, and disconnected children only when this item is
				// disconnected. Example: a connected parent skips its disconnected children.
				bool includeDisconnectedChildren = IsDisconnected;
				bool includeSuspendedChildren = IsSuspended;
				return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "ParentUID", UID).OfType<CostItem>().Where(child =>
					 !child.IsSuspendedByUser && (includeSuspendedChildren || !child.IsSuspended) &&
					 (includeDisconnectedChildren || !child.IsDisconnected));
			}
		}

		/// <summary>
		/// Counts descendants without the item itself. Example: two children, one of which has
		/// three children, gives 2 + 3 = 5.
		/// </summary>
		public int TotalChildCount
		{
			get
			{
				CostItem[] tChilds = this.ChildCostItems;
				int tTotal = tChilds.Length;
				foreach (CostItem tChild in tChilds)
				{
					tTotal += tChild.TotalChildCount;
				}
				return tTotal;
			}
		}

		/// <summary>
		/// Logic to determine if there is a secondary dataset.
		/// </summary>
		public bool HasChildren
		{
			get
			{
				// && binds tighter than ||, so this is true for any item with children, and also
				// for a non-leaf, non-suspended item with none.
				return !this.IsLeaf && !this.IsSuspended || this.Children.Count > 0;
			}
		}

		public bool HasImmediateCosts
		{
			get { return this.IsLeaf || this.Children.Count == 0; }
		}

		#endregion
		#endregion

		/// <summary>
		/// Returns false to reject the proposed value. Some branches add a validation error first,
		/// while others reject without one (an empty cost source or segment GUID, a declined
		/// branch). Only the first matching column branch runs. The manual-schedule date checks
		/// apply to columns not named earlier, and only in manual-schedule jobs.
		/// </summary>
		public override bool PreProcessDataColumnEvent(string columnName,
		                                               InputSource inputSource,
		                                               ref object proposedValue,
		                                               ref ValidationResult validationResult)
		{
			if (columnName == "WbsCode")
			{
				string wbsCode = proposedValue as string;

				if (wbsCode != null)
				{
					// A derived parent code equal to the proposed code means there is no parent to
					// check. If the parent exists but is not ready to branch, the user's branch
					// decision becomes the result directly, and base processing is not reached.
					string parentWbsCode = ((CostItemFactory)mFactory).GetParentWbsCode(mJob, wbsCode);
					if (wbsCode != parentWbsCode)
					{
						CostItem parentCostItem = ((CostItemFactory)mFactory).GetCostItem(mJob, parentWbsCode);
						if (parentCostItem != null && !parentCostItem.IsReadyToBranch)
						{
							return parentCostItem.GetBranchDecision(true);
						}
					}
				}
			}
            else if (columnName == "TakeOffQuantity")
            {
	            // Only an exact stored zero is rejected, and only when CanHaveZeroTakeOffQuantity
	            // is false.
	            if (((Quantity) proposedValue).StoredValue.Equals(0.0d)
	                && !CanHaveZeroTakeOffQuantity)
	            {
					validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, UIContent.CostItemZeroQuantity);
					return false;
				}
			}
			else if (columnName == "PhaseCode")
			{
				// The confirmation appears only off the business object thread, when a phase code
				// is already set and the item is not an assembly component.
				if (!BusinessObjectFactory.IsBusinessObjectThread && PhaseCode != null && !IsCostItemAssemblyComponent)
				{
					BusinessObjectManager.Instance.GetConfirmationFromUser(PhaseCodeChangedResponseCode, UIContent.CostItemPhaseCodeChanged, this, true, true, true);
				}
			}
			else if (columnName == "CostSourceUID")
			{
				// An empty GUID is rejected silently. An unknown cost source (null from the
				// factory) passes on to base processing.
				if (object.Equals(proposedValue, Guid.Empty))
				{
					return false;
				}
				CostSource costSource = CostSourceFactory.GetFactory().GetCostSource(mJob, (Guid)proposedValue);
                if (costSource != null)
                {
					var message = ValidateCostSource(costSource);
					if (message != null)
					{
						validationResult.AddError(columnName, ToString(), mFactory.GetColumnInfo(columnName).CleanCaption, message);
						return false;
                    }
                }
			}
			else if (columnName == "DaysPerPeriod")
			{
				double daysPerPeriod = (double)proposedValue;

				// Both bounds are inclusive, so the minimum and maximum themselves are accepted;
				// the same holds for shifts and hours below.
				if (daysPerPeriod < ValidateMinDaysPerPeriod
				    || daysPerPeriod > ValidateMaxDaysPerPeriod)
				{
					validationResult.AddError("DaysPerPeriod",
						mFactory.GetColumnInfo("DaysPerPeriod").CleanCaption,
						String.Format(UIContent.ValidateNumericRange, ValidateMinDaysPerPeriod, ValidateMaxDaysPerPeriod));
					return false;
				}
			}
			else if (columnName == "ShiftsPerDay")
			{
				double shiftsPerDay = (double)proposedValue;

				if (shiftsPerDay < ValidateMinShiftsPerDay
				    || shiftsPerDay > ValidateMaxShiftsPerDay)
				{
					validationResult.AddError("ShiftsPerDay",
						mFactory.GetColumnInfo("ShiftsPerDay").CleanCaption,
						String.Format(UIContent.ValidateNumericRange,
						ValidateMinShiftsPerDay, ValidateMaxShiftsPerDay));
					return false;
				}
			}
			else if (columnName == "HoursPerShift")
			{
				double hoursPerShift = (double)proposedValue;

				if (hoursPerShift < ValidateMinHoursPerShift || hoursPerShift > ValidateMaxHoursPerShift)
				{
					validationResult.AddError("HoursPerShift",
						mFactory.GetColumnInfo("HoursPerShift").CleanCaption,
							String.Format(UIContent.ValidateNumericRange, ValidateMinHoursPerShift, ValidateMaxHoursPerShift));
					return false;
				}
			}
			else if (columnName.StartsWith("ManHourFactor"))
			{
				// Covers every column with this prefix, the composite included. Zero is rejected,
				// which is why the Parent setter resets factors to 1 rather than 0.
				double factor = (double)proposedValue;

				if (factor <= 0)
				{
					validationResult.AddError(columnName, ToString(),
						mFactory.GetColumnInfo(columnName).CleanCaption,
						UIContent.ValidateNumericValueMustBePositive);
					return false;
				}
			}
			else if (columnName == "RevenuePercent")
			{
				if (PayItem == null)
				{
					validationResult.AddError(columnName, ToString(),
						mFactory.GetColumnInfo(columnName).CleanCaption,
						UIContent.CostItemValidateRevenuePercentAssigned);
					return false;
				}
				else if ((double)proposedValue < 0)
				{
					validationResult.AddError(columnName, ToString(),
						mFactory.GetColumnInfo(columnName).CleanCaption,
						UIContent.ValidateNumericValueMustBePositive);
					return false;
				}
				else
				{
					// Starting from proposed minus current cancels this item's old share when it
					// is one of the pay item's leaves. Example: this leaf holds 0.3, another leaf
					// 0.5, proposed 0.4: 0.4 − 0.3 + 0.3 + 0.5 = 0.9, which is then compared with
					// ValidateMaxRevenuePercent.
					var revPercentSum = (double)proposedValue - RevenuePercent;
					foreach (CostItem payItemCostItem in PayItem.CostItems)
					{
						if (payItemCostItem.IsLeaf)
						{
							revPercentSum += payItemCostItem.RevenuePercent;
						}
					}

					if (revPercentSum > ValidateMaxRevenuePercent)
					{
						validationResult.AddError(columnName, ToString(),
						mFactory.GetColumnInfo(columnName).CleanCaption,
						String.Format(UIContent.CostItemValidateRevenuePercentMax, 1d));
						return false;
					}
				}

			}
			else if (columnName == "CostSegmentUID")
			{
				if (object.Equals(proposedValue, Guid.Empty))
				{
					return false;
				}
			}
			else if (columnName == "IsAutoInclude")
			{
				// In library jobs, auto include is allowed in only one group at a time. Turning it
				// on for a custom dependent item while a predefined one has it, or the reverse,
				// quietly changes the proposed value to false instead of raising an error.
				if (object.Equals(proposedValue, true) && mJob.IsLibraryJob)
				{
					var libraryFactory = (CostItemFactory)mFactory;
					if (libraryFactory.IsCustomDependentCostItem(this))
					{
						var predefinedDependentCostItems = libraryFactory.GetPredefinedDependentCostItems(mJob);
						if (predefinedDependentCostItems.Any(ci => ci != this && ci.IsAutoInclude))
						{
							proposedValue = false;
						}
					}
					else if (libraryFactory.IsPredefinedDependentCostItem(this))
					{
						var customDependentCostItems = libraryFactory.GetCustomDependentCostItems(mJob);
						if (customDependentCostItems.Any(ci => ci != this && ci.IsAutoInclude))
						{
							proposedValue = false;
						}
					}
				}
			}
			else if (mJob.IsManualSchedule)
			{
				(string StartColumnName, string FinishColumnName)[] combos =
				{
					("Start", "Finish"),
					("EarlyStart", "EarlyFinish"),
					("LateStart", "LateFinish"),
					("ActualStart", "ActualFinish"),
				};

				// Only the pair that contains columnName gets real dates. The other pairs keep
				// EmptyDateTime and pass every check.
				for (int i = 0; i < combos.Length; i++)
				{
					string errorMessage = null;
					string startColumnName = combos[i].StartColumnName;
					string finishColumnName = combos[i].FinishColumnName;
					DateTime start = TalvoNix.DataAccess.DataAccessManager.EmptyDateTime;
					DateTime finish = TalvoNix.DataAccess.DataAccessManager.EmptyDateTime;
					if (columnName == startColumnName)
					{
						start = (DateTime)proposedValue;
						finish = GetColumnDateTime(finishColumnName);
					}
					else if (columnName == finishColumnName)
					{
						start = GetColumnDateTime(startColumnName);
						finish = (DateTime)proposedValue;
					}

					// Start after finish is rejected. Otherwise the start may not be later than
					// the earliest child start, and the finish may not be earlier than the latest
					// child finish; children with empty dates are ignored. Example: child starts
					// on the 3rd and 5th make a parent start on the 4th fail. If both child checks
					// fail, the finish message is kept.
					if (!start.Equals(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime) && !finish.Equals(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime) && start > finish)
					{
						errorMessage = String.Format(TalvoNix.UserInterface.UIContent.CostItemAddOnDateRangeNegative, GetHumanReadableName(startColumnName), GetHumanReadableName(finishColumnName));
					}
					else
					{
						if (!start.Equals(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime))
						{
							var childStarts = Children.OfType<CostItem>().Select(ci => ci.GetColumnDateTime(startColumnName)).Where(dt => !dt.Equals(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime));
							if (childStarts.Any() && childStarts.Min() < start)
							{
								errorMessage = String.Format(TalvoNix.UserInterface.UIContent.CostItemManualScheduleParentStartValidationErrorFormat, GetHumanReadableName(startColumnName), mFactory);
							}
						}

						if (!finish.Equals(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime))
						{
							var childFinishes = Children.OfType<CostItem>().Select(ci => ci.GetColumnDateTime(finishColumnName)).Where(dt => !dt.Equals(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime));
							if (childFinishes.Any() && childFinishes.Max() > finish)
							{
								errorMessage = String.Format(TalvoNix.UserInterface.UIContent.CostItemManualScheduleParentFinishValidationErrorFormat, GetHumanReadableName(finishColumnName), mFactory);
							}
						}
					}

					if (!string.IsNullOrEmpty(errorMessage))
					{
						validationResult.AddError(columnName, ToString(), GetHumanReadableName(columnName), errorMessage);
						return false;
					}
				}
			}


			// Values that pass every check here still go through the base class checks.
			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		
		/// <summary>
		/// hasSpecialConditions stays false unless the delegate is invoked. The result is false
		/// when the item is not awarded or no delegate is set.
		/// </summary>
		public bool GetIsAwardedToPackagePriceQuote(out bool hasSpecialConditions)
		{
			hasSpecialConditions = false;
			return IsAwarded && IsAwardedToPackagePriceQuote != null && IsAwardedToPackagePriceQuote.Invoke(this, out hasSpecialConditions);
		}
	}
}
