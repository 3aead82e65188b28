/*
 * Maintains a tree of PBS items whose cost columns are sums over their linked cost item, their
 * subject cost items and their children's stored totals, and derives percentages, a currency and a
 * sort key from those values. When the job is ready, the linked cost item is resolved and the
 * subject items are loaded. Costs are then calculated, and each recalculation climbs to the root
 * through the parent chain; during a batch operation the items are handed to the factory to
 * calculate later. The subject-item set is shared state guarded by a lock, and recalculating the
 * target price item also updates the prime bond through the factory. Two subclasses supply subject
 * items from a cost segment, or a single linked cost item with a derived sort key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.PayItemServices
{
	[Serializable] 
	public class PBSItem : BusinessObject
	{
		/// <summary>
		/// Guards the subject-item set against Dispose setting it to null; CalculateCosts and
		/// CurrencyUID copy the set under this lock and then iterate the copy outside it.
		/// </summary>
		object
			mSubjectItemsLock = new object();		// Protects following
		/// <summary>
		/// Filled only by LoadSubjectItems from GetSubjectItems; being a HashSet, a cost item
		/// returned twice is held once.
		/// </summary>
		HashSet<CostItem> 
			mSubjectItems = new HashSet<CostItem>();
		/// <summary>
		/// -1 means not yet computed; the Depth getter fills it on first read and keeps that value
		/// afterwards, and the Parent setter does not clear it.
		/// </summary>
		int		
			mDepth = -1;						// Depth in PBS hierarchy
		/// <summary>
		/// Resolved from the LinkedCostItemUID column by ResolveLinkedCostItem; the LinkedCostItem
		/// setter keeps the column and this reference in step.
		/// </summary>
		CostItem 
			mLinkedCostItem;
		/// <summary>
		/// mParent is a cache that the Parent getter refills when it is null or its UID no longer
		/// matches ParentUID.
		/// </summary>
		PBSItem 
			mParent,								
			mTargetPriceItem;				// Use only via property TargetPriceItem
		/// <summary>
		/// True only while UpdateBond runs, so a nested RecalculateBond call made during that time
		/// returns at once.
		/// </summary>
		bool
			mHandlingBondCalculation;
		/// <summary>
		/// While true, CalculateCosts does nothing at all, not even the propagation to the parent.
		/// </summary>
		protected internal
			bool mIsUpdating;		//  Set true when we are in the middle of updating

        // Compared to epsilon rather than zero to 
        // avoid certain rounding problems
        private const double mDoubleDataEpsilon = 1.0e-7;

        protected internal PBSItem()
        { }
        /// <summary>
        /// Nulls the subject set under the lock, so a CalculateCosts already past its null check
        /// keeps its own copy and a later one sees an empty list; the cached references are dropped
        /// before the base class disposes.
        /// </summary>
        protected override void Dispose()
        {
            lock (mSubjectItemsLock)
            {
                mSubjectItems = null;
            }
            mLinkedCostItem = null;
            mParent = null;
            mTargetPriceItem = null;
            base.Dispose();
        }

        #region Construction

        /// <summary>
        /// A root item gets an empty ParentUID and IncludeWhenAutoPricing true; a child copies its
        /// parent's IncludeWhenAutoPricing at creation time.
        /// </summary>
        protected internal PBSItem(Job job, PBSItem parent, PBSItemFactory factory)
			: base(job, factory)
		{
			ParentUID = (parent == null) ? Guid.Empty : parent.UID;
			// Default value is correct, because it's inherited from the parent
			IncludeWhenAutoPricing = (parent == null) ? true : parent.IncludeWhenAutoPricing;
		}

		protected internal PBSItem(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{ }

		public override Type GetRecordDialogType()
		{
			return null;
		}

		protected override void Init()
		{ }

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
		}

		#endregion // Construction

		#region General

		/// <summary>
		/// Only a predefined item that is not deleted has a counterpart, found in the other job by
		/// the same PredefinedID; in any other case this returns null.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			PBSItem pbsItem = null;

			if (!IsDeleted  &&  IsPredefined)
				pbsItem = ((PBSItemFactory)mFactory).GetPBSItem(
					job, (PBSItemFactory.PredefinedID)PredefinedID);
	
			return pbsItem;
		}
	
		/// <summary>
		/// Sets all the cost columns according to the adjusted CostItems/PayItems
		/// </summary>
        protected internal virtual void CalculateCosts(bool calculateParent)
        {
            // The whole calculation, parent propagation included, is skipped while this item is
            // updating.
            if (!mIsUpdating)
            {
                // In a batch, no totals are computed now; the item is cached with the factory, but
                // the parent propagation below still runs, so each ancestor is cached as well.
                if (mFactory.IsBatchOperationInProgress(mJob))
                {
                    // Add to the list of PBSItems to calculate when batch is done
                    ((PBSItemFactory)mFactory).CacheCostCalc(mJob, this);
                }
                else
                {
                    // The cost values are accumulated in the following variables via inner method.
                    // Although we could accumulate directly into UnassignedTotalCost, AssignedTotalCost, DetailTotalCost,
                    // PlugTotalCost, QuoteTotalCost and their billing counterparts, the lengthy set process with property
                    // set events being raised every time that call RecalculateBond() (which calls some lengthy and expensive
                    // database queries) turned to be too costly.

                    // Direct cost values
                    double totalAssigned = 0.0;
                    double totalUnassigned = 0.0;
                    double totalAssignedBilling = 0.0;
                    double totalUnassignedBilling = 0.0;
                    double totalDetail = 0.0;
                    double totalPlug = 0.0;
                    double totalQuote = 0.0;

                    // Inner method
                    void addCost(CostItem ci)
                    {
                        // A null or non-leaf cost item adds nothing. PayCost goes to the cost
                        // totals and TotalCostBilling to the billing totals, into the assigned or
                        // the unassigned side.
                        if (ci?.IsLeaf == true)
                        {
                            // The value of AssignedTotalCost(Billing) and UnassignedTotalCost(Billing) is updated
                            // solely based on the value of its inner property HasPayItemAssignment
                            if (ci.HasPayItemAssignment)
                            {
                                totalAssigned += ci.PayCost;
                                totalAssignedBilling += ci.TotalCostBilling;
                            }
                            else
                            {
                                totalUnassigned += ci.PayCost;
                                totalUnassignedBilling += ci.TotalCostBilling;
                            }

                            // A dependent cost item splits its pay cost by asking for it once per
                            // detail, plug and quote source; any other item puts its whole PayCost
                            // in the one bucket its CostSource names. Example: a plug item with
                            // PayCost 100 and a pay item assignment adds 100 to totalAssigned and
                            // 100 to totalPlug. A mobilization item with PayCost 50 and no
                            // assignment adds 50 to totalUnassigned and to no bucket, so
                            // detail+plug+quote can be lower than TotalCost.
                            var dependentCostItem = ci as DependentCostItem;

                            if (dependentCostItem != null)
                            {
                                totalDetail += dependentCostItem.GetPayCost(0, CostSourceFactory.GetFactory().GetDetailCostSource(mJob));
                                totalPlug += dependentCostItem.GetPayCost(0, CostSourceFactory.GetFactory().GetPlugCostSource(mJob));
                                totalQuote += dependentCostItem.GetPayCost(0, CostSourceFactory.GetFactory().GetQuoteCostSource(mJob));
                            }
                            else if (ci.PredefinedID != (int)CostItem.PredefinedItemIds.Mobilization  &&  // Mobilization is fixed final pay, not schedule driven, so it shouldn't be counted towards the detail cost items
                                ci.PredefinedID != (int)CostItem.PredefinedItemIds.Demobilization) // Demobilization is fixed final pay, not schedule driven, so it shouldn't be counted towards the detail cost items
                            {
                                if (ci.CostSource.IsPlug)
                                    totalPlug += ci.PayCost;
                                else if (ci.CostSource.IsQuote)
                                    totalQuote += ci.PayCost;
                                else
                                    totalDetail += ci.PayCost;
                            }
                        }
                    }

                    // The linked cost item is counted first, and the subject loop below skips it
                    // so that it is never added twice.
                    if (LinkedCostItem != null)
                    {
                        addCost(LinkedCostItem);
                    }

                    // Copied under mSubjectItemsLock. A disposed item has no subject items.
                    List<CostItem> subjectItems;
                    // A disposed item (null set) yields an empty copy, so only the linked item and
                    // the children contribute.
                    lock (mSubjectItemsLock)
                        subjectItems = (mSubjectItems == null) ? new List<CostItem>() : new List<CostItem>(mSubjectItems);
                    foreach (CostItem ci in subjectItems)
                    {
                        if (ci != LinkedCostItem)
                        {
                            addCost(ci);
                        }
                    }

                    // Add in the values for children
                    foreach (PBSItem child in Children)
                    {
                        // The children's stored totals are read as they are, not recalculated, so
                        // a child must be current before its parent; the upward propagation of
                        // CalculateCosts gives that bottom-up order.
                        totalAssigned += child.AssignedTotalCost;
                        totalUnassigned += child.UnassignedTotalCost;
                        totalAssignedBilling += child.AssignedTotalCostBilling;
                        totalUnassignedBilling += child.UnassignedTotalCostBilling;

                        totalDetail += child.DetailTotalCost;
                        totalPlug += child.PlugTotalCost;
                        totalQuote += child.QuoteTotalCost;
                    }

                    // Each setter raises its column event only when SetColumnValueDirect reports a
                    // change, and the Assigned/Unassigned setters also raise a TotalCost event;
                    // setting each value once here limits those events to one per column.
                    AssignedTotalCost = totalAssigned;
                    UnassignedTotalCost = totalUnassigned;

                    DetailTotalCost = totalDetail;
                    PlugTotalCost = totalPlug;
                    QuoteTotalCost = totalQuote;

                    AssignedTotalCostBilling = totalAssignedBilling;
                    UnassignedTotalCostBilling = totalUnassignedBilling;

                    if (IsTargetPricePBSItem)
                    {
                        // Keep the bond correct
                        var bond = (PBSItemBond)((PBSItemFactory)mFactory).GetPBSItem(
                            mJob, PBSItemFactory.PredefinedID.PrimeBond);

                        // protect is decided from the bond's total before the first recalculation.
                        // When that total fails IsPrecisionValid, the bond is recalculated four
                        // times in all; otherwise once.
                        bool protect = bond != null  &&  !IsPrecisionValid(bond.TotalCost);
						RecalculateBond();
                        // Repeated recalculation prevents the bond taken off from drifting by rounding
                        if (protect)
                        {
                            // This should handle up to DoubleDataEpsilon * 1,000,000 difference count, which is more than enough in practice.
                            for (int i = 0; i < 3; i++)
                                RecalculateBond();
                        }
                    }
                } 

                // The parent uses the parameterless overload, which again passes true, so the
                // recalculation climbs level by level to the root, each level summing its
                // children's fresh totals.
                if (calculateParent  &&  Parent != null)
                {
                    ((PBSItem)Parent).CalculateCosts();
                }
            }
        }

        /// <summary>
        /// Refreshes only the detail, plug and quote totals, taken from the children alone (this
        /// item's own linked and subject items are not counted), then repeats the same step for
        /// each ancestor up to the root; the assigned and unassigned totals stay as they are.
        /// </summary>
        internal void UpdateParentCostSourceValues()
        {
            double totalDetail = 0.0;
            double totalPlug = 0.0;
            double totalQuote = 0.0;

            foreach (PBSItem child in Children)
            {
                totalDetail += child.DetailTotalCost;
                totalPlug += child.PlugTotalCost;
                totalQuote += child.QuoteTotalCost;
            }

            DetailTotalCost = totalDetail;
            PlugTotalCost = totalPlug;
            QuoteTotalCost = totalQuote;

            if (Parent != null)
            {
                ((PBSItem)Parent).UpdateParentCostSourceValues();
            }
        }

		/// <summary>
		/// The flag is reset after UpdateBond returns, so bond updates are not nested within one
		/// item.
		/// </summary>
		private void RecalculateBond()
		{
			// Don't allow recursive recalculations
			if (mHandlingBondCalculation)
				return;

			mHandlingBondCalculation = true;

			((PBSItemFactory)mFactory).UpdateBond(mJob);
				
			mHandlingBondCalculation = false;
		}	
	
		#endregion // General
		#region Properties

		/// <summary>
		/// Counts ancestors: a root is 0 and a grandchild of the root is 2; the result is computed
		/// on the first read and cached.
		/// </summary>
		public int Depth
		{
			get
			{
				if (mDepth == -1)
				{
					mDepth = 0;
					for (PBSItem p = Parent as PBSItem; p != null; p = p.Parent as PBSItem )
						++mDepth;
				}

				return mDepth;
			}
		}

		public bool IsTargetPricePBSItem
		{
			get
			{
				return (PredefinedID == (int) PBSItemFactory.PredefinedID.TargetPrice);
			}
		}

		/// <summary>
		/// Looked up once through the static factory and cached for the PercentOfTargetPrice
		/// getters.
		/// </summary>
		private PBSItem TargetPriceItem
		{
			get
			{
				if (mTargetPriceItem == null)
					mTargetPriceItem = PBSItemFactory.GetFactory().GetPBSItem(
						mJob, PBSItemFactory.PredefinedID.TargetPrice);

				return mTargetPriceItem;
			}
		}
		#endregion // Properties
		#region Workflow

        /// <summary>
        /// Recalculates this item and then every ancestor.
        /// </summary>
        protected internal virtual void CalculateCosts()
        {
            CalculateCosts(true);
        }
        /// <summary>
        /// Recalculates right away, or caches the item when a batch is in progress; it does not
        /// only set a flag.
        /// </summary>
        public void SetCostsDirty()
        {
            CalculateCosts();
        }

		/// <summary>
		/// The linked item is resolved without a calculation so that the one CalculateCosts run
		/// from LoadSubjectItems sees both the linked item and the subject items.
		/// </summary>
		protected internal virtual void HandleJobReady()
		{
			ResolveLinkedCostItem(false);
			LoadSubjectItems( true );
		}
		#endregion // Workflow
		#region Subject items

		/// <summary>
		/// Reads the set directly, without taking the lock.
		/// </summary>
		protected internal bool IsSubjectItem(CostItem costItem)
		{
			return mSubjectItems.Contains(costItem);
		}

		protected internal virtual bool IsLinkedItem(CostItem costItem)
		{
			return costItem == LinkedCostItem;
		}

		/// <summary>
		/// The base item has no subject items; subclasses override this to supply them.
		/// </summary>
		public virtual IEnumerable<CostItem> GetSubjectItems()
		{
			return Enumerable.Empty<CostItem>();
		}

		/// <summary>
		/// GetSubjectItems runs outside the lock, and the set's contents are then replaced in one
		/// locked step; calculateCosts false lets callers defer the recalculation.
		/// </summary>
		internal void LoadSubjectItems(bool calculateCosts)
		{
			var items = GetSubjectItems();
			lock (mSubjectItemsLock)
			{
				mSubjectItems.Clear();
				mSubjectItems.UnionWith(items);
			}

			if (calculateCosts)
			{
				CalculateCosts();
			}
		}
		#endregion // Subject items
        #region Cost item changes

		/// <summary>
		/// Only events for the linked item or for a subject item count. A CurrencyUID change
		/// matters for a subject item only when the currency comes from subject items, but it
		/// always matters for the linked item, since &amp;&amp; binds tighter than ||.
		/// </summary>
		protected internal virtual void HandleCostItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            if (args.UpdatedArgsList.Count > 0)
            {
                bool recalculate = false;
                bool currencyChanged = false;

                foreach (BusinessObjectUpdatedEventArgs evArgs in args.UpdatedArgsList)
                {
                    CostItem ci = (CostItem)evArgs.UpdatedObject;
                    bool isLinked = IsLinkedItem(ci);
                    bool isSubject = IsSubjectItem(ci);

                    if (!currencyChanged  &&   evArgs.Contains("CurrencyUID"))
                    {
                        // CurrencyUID property changed, notify clients
                        if (isSubject && IsCurrencyFromSubjectItems || isLinked)
                        {
                            currencyChanged = true;
                        }
                    }

                    if (isLinked || isSubject)
                    {
                        // PayQuantity is tested with Contains, the other columns with IsChanged; a
                        // TakeOffQuantity change counts only when the item's pay item uses a fixed
                        // final pay method. The first match is enough, so the loop stops there.
                        if (evArgs.Contains("PayQuantity")
                            || evArgs.IsChanged("TotalCost")
                            || evArgs.IsChanged("TotalCostBilling")
                            || evArgs.IsChanged("PayItemUID")
                            || (evArgs.IsChanged("TakeOffQuantity") && ci.PayItem != null
                            && ci.PayItem.PaymentMethod.IsFixedFinalPay))
                        {
                            // Recalculate
                            recalculate = true;
                            break;
                        }
                    }
                }

                if (recalculate)
                {
                    CalculateCosts();
                }

                // An ancestor's CurrencyUID can come from its children, so every item up to the
                // root refreshes its currency-dependent columns.
                if (currencyChanged)
                {
                    RefreshCurrencyDependentColumns();

                    // Now notify up the PBS hierarchy
                    for (PBSItem p = Parent as PBSItem; p != null; p = p.Parent as PBSItem)
                    {
                        p.RefreshCurrencyDependentColumns();
                    }
                }
            }
        }
        #endregion // Cost item changes

        /// <summary>
        /// Fetched from the factory by this item's UID on every access and never cached, so
        /// repeated reads, as in the CurrencyUID loop, query again each time.
        /// </summary>
        public ArrayList Children
		{
			get{ return PBSItemFactory.GetFactory().GetPBSItems(mJob, UID); }
		}

		// This item's cost percent of target price
		public double PercentOfTargetPrice
		{
			// This is a fraction, not a percentage: TotalCost 25 with a target price total of 200
			// gives 0.125, and a zero target total gives 0.
			get{ return Div(TotalCost, TargetPriceItem.TotalCost); }
		}

		// This item's cost percent of target price (Billing)
		public double PercentOfTargetPriceBilling
		{
			get { return Div(TotalCostBilling, TargetPriceItem.TotalCostBilling); }
		}

		// This item's cost percent of subject cost
		public double PercentOfSubjectCost
		{
			get{ return Div(TotalCost, GetSubjectCost( false )); }
		}

		// This item's cost percent of subject cost (Billing)
		public double PercentOfSubjectCostBilling
		{
			get{ return Div(TotalCostBilling, GetSubjectCost( true  )); }
		}

		// This item's cost percent of total detail cost
		public double DetailPercentOfTotal
		{
			get{ return Div( DetailTotalCost, TotalCost ); }
		}

		// This item's cost percent of total plug cost
		public double PlugPercentOfTotal
		{
			get{ return Div( PlugTotalCost, TotalCost ); }
		}

		// This item's cost percent of total quote cost
		public double QuotePercentOfTotal
		{
			get{ return Div( QuoteTotalCost, TotalCost ); }
		}

		/// <summary>
		/// Only an exact 0.0 denominator is guarded and returns 0; a tiny nonzero denominator still
		/// divides.
		/// </summary>
		private double Div(double n, double d)
		{
			return (d != 0.0)
				? n / d
				: 0.0;
		}

		/// <summary>
		/// Only a linked markup cost item has a subject cost; in any other case this is 0, which
		/// makes PercentOfSubjectCost 0 as well.
		/// </summary>
		public double GetSubjectCost(bool isBilling)
		{
			MarkupCostItem mci = LinkedCostItem as MarkupCostItem;

			return (mci != null) ? mci.GetTotalSubjectCost(isBilling) : 0.0;
		}

		/// <summary>
		/// Setting the same reference does nothing; otherwise the UID column is written first
		/// (Guid.Empty for null), then the cache.
		/// </summary>
		public CostItem LinkedCostItem
		{
			get{ return mLinkedCostItem; }

			set
			{
				if (value != mLinkedCostItem)
				{
					if (value == null)
						LinkedCostItemUID = Guid.Empty;
					else
						LinkedCostItemUID = value.UID;
					mLinkedCostItem = value;
				}
			}
		}

		/// <summary>
		/// An empty LinkedCostItemUID clears the link. Every item except the predefined Cost item
		/// takes the linked item's Description, overwriting its own.
		/// </summary>
		protected internal void ResolveLinkedCostItem(bool calculateCosts)
		{
			if (LinkedCostItemUID != Guid.Empty)
				LinkedCostItem = CostItemFactory.GetFactory().GetCostItem(
					mJob, LinkedCostItemUID);
			else
				LinkedCostItem = null;

			if( PredefinedID != (int)PBSItemFactory.PredefinedID.Cost && LinkedCostItem != null )
				Description = LinkedCostItem.Description;

			if( calculateCosts )
				CalculateCosts();
		}

		#region Database columns
		[DatabaseColumn("CurrencyUID",
			 SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false,
			 FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			 IsNullAllowed = false,
			 EnablingProperty = "IsCurrencyUIDEnabled",
			 IsCurrencyColumn = true,
			 IsReadOnly = true)]
		public override Guid CurrencyUID
		{
			// The currency comes from the first source that applies: the subject items, the linked
			// item, or the children. Items that disagree give Guid.Empty, which falls back to the
			// job's default currency; for example, subject currencies A, A, B give the default
			// currency, and the scan stops at the first mismatch.
			get
			{
				// Note that updates are done by its parent PBSItem, which in deal uses the one of
				// the sibling PBSItems, or the child PBSItems.
				// NOTE: Therefore, it cannot be updated using setter.

				Guid result = Guid.Empty;
				if (IsCurrencyFromSubjectItems)
				{
					// all subject items must have the same currency, otherwise return Guid.Empty
					List<CostItem> subjectItems;
					lock (mSubjectItemsLock)
						subjectItems = new List<CostItem>(mSubjectItems);
					if (subjectItems.Count > 0)
					{
						result = subjectItems[0].CurrencyUID;
						for (int i = 1; result != Guid.Empty && i < subjectItems.Count; i++)
						{
							if (result != subjectItems[i].CurrencyUID)
							{
								result = Guid.Empty;
							}
						}
					}
				}
				else if (LinkedCostItem != null)
				{
					// for PBSItemSingle, it will have a single linked cost item
					result = LinkedCostItem.CurrencyUID;
				}
				else if (Children.Count > 0)
				{
					// for PBSItemParent, it will use one of the child items' currency UID
					result = ((PBSItem)Children[0]).CurrencyUID;
					for (int i = 1; result != Guid.Empty && i < Children.Count; i++)
					{
						if (result != ((PBSItem)Children[i]).CurrencyUID)
						{
							result = Guid.Empty;
						}
					}
				}

				// fallback value
				if (result == Guid.Empty)
					result = ((BusinessObject)CurrencyFactory.GetFactory().GetDefaultCurrency(mJob)).UID;

				return result;
			}
		}

		/// <summary>
		/// False here, so the linked item or the children decide the currency; the cost-item-list
		/// subclass overrides it to true.
		/// </summary>
		protected virtual bool IsCurrencyFromSubjectItems
		{
			get
			{
				return false;
			}
		}

		[DatabaseColumn("Description",
			 SqlDbType.NVarChar, 50,
			 HumanReadableIndex = 0, IsDisplayField = true, IsUniqueDescriptor = true)]
		public string Description
		{
			get{ return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("AssignedTotalCost", SqlDbType.Float, 8)]
		[ViewDependentColumn("AssignedTotalCost", ViewDependency.Currency)]
		public double AssignedTotalCost
		{
			get{ return GetColumnDouble("AssignedTotalCost"); }
			set
			{
				// The old sum is read before the write so the event carries both totals: Assigned
				// 30 and Unassigned 20, with Assigned set to 40, raise TotalCost 50 -> 60.
				double oldValue = TotalCost;
				if (SetColumnValueDirect("AssignedTotalCost", value))
				{
					// Add UpdatedTotalCost event so AssignedTotalCost and UnassignedTotalCost can trigger an update on TotalCost.
					OnBusinessObjectUpdated("TotalCost", oldValue, TotalCost);
				}
			}
		}

		[DatabaseColumn("UnassignedTotalCost", SqlDbType.Float, 8)]
		[ViewDependentColumn("UnassignedTotalCost", ViewDependency.Currency)]
		public double UnassignedTotalCost
		{
			get{ return GetColumnDouble("UnassignedTotalCost"); }
			set
			{
				double oldValue = TotalCost;
				if (SetColumnValueDirect("UnassignedTotalCost", value))
				{
					// Add UpdatedTotalCost event so AssignedTotalCost and UnassignedTotalCost can trigger an update on TotalCost.
					OnBusinessObjectUpdated("TotalCost", oldValue, TotalCost);
				}
			}
		}

		[DatabaseColumn("TotalCost", SqlDbType.Float, 8,
			IsDatabaseColumn = false,
			HumanReadableIndex = 1)]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost
		{
			// Not stored; it is always the sum of the two stored columns.
			get{ return AssignedTotalCost + UnassignedTotalCost; }
		}

		[DatabaseColumn("AssignedTotalCostBilling", SqlDbType.Float, 8,
			 IsDatabaseColumn = false)]
		[ViewDependentColumn("AssignedTotalCostBilling", ViewDependency.Currency)]
		public double AssignedTotalCostBilling
		{
			get{ return GetColumnDouble("AssignedTotalCostBilling"); }
			set
			{
				double oldValue = TotalCostBilling;
				if (SetColumnValueDirect("AssignedTotalCostBilling", value))
				{
					// Add UpdatedTotalCost event so AssignedTotalCostBilling and UnassignedTotalCostBilling can trigger an update on TotalCostBilling.
					OnBusinessObjectUpdated("TotalCostBilling", oldValue, TotalCostBilling);
				}
			}
		}

		[DatabaseColumn("UnassignedTotalCostBilling", SqlDbType.Float, 8,
			 IsDatabaseColumn = false)]
		[ViewDependentColumn("UnassignedTotalCostBilling", ViewDependency.Currency)]
		public double UnassignedTotalCostBilling
		{
			get{ return GetColumnDouble("UnassignedTotalCostBilling"); }
			set
			{
				double oldValue = TotalCostBilling;
				if (SetColumnValueDirect("UnassignedTotalCostBilling", value))
				{
					// Add UpdatedTotalCost event so AssignedTotalCostBilling and UnassignedTotalCostBilling can trigger an update on TotalCostBilling.
					OnBusinessObjectUpdated("TotalCostBilling", oldValue, TotalCostBilling);
				}
			}
		}

		[DatabaseColumn("TotalCostBilling", SqlDbType.Float, 8,
			 IsDatabaseColumn = false)]
		[ViewDependentColumn("TotalCostBilling", ViewDependency.Currency)]
		public double TotalCostBilling
		{
			get{ return AssignedTotalCostBilling + UnassignedTotalCostBilling; }
		}

		[DatabaseColumn("DetailTotalCost", SqlDbType.Float, 8,
			 IsDatabaseColumn = false)]
		[ViewDependentColumn("DetailTotalCost", ViewDependency.Currency)]
		public double DetailTotalCost
		{
			get{ return GetColumnDouble("DetailTotalCost"); }
			set { SetColumnValueDirect("DetailTotalCost", value); }
		}

		[DatabaseColumn("PlugTotalCost", SqlDbType.Float, 8,
			 IsDatabaseColumn = false)]
		[ViewDependentColumn("PlugTotalCost", ViewDependency.Currency)]
		public double PlugTotalCost
		{
			get{ return GetColumnDouble("PlugTotalCost"); }
			set { SetColumnValueDirect("PlugTotalCost", value); }
		}

		[DatabaseColumn("QuoteTotalCost", SqlDbType.Float, 8,
			 IsDatabaseColumn = false)]
		[ViewDependentColumn("QuoteTotalCost", ViewDependency.Currency)]
		public double QuoteTotalCost
		{
			get{ return GetColumnDouble("QuoteTotalCost"); }
			set { SetColumnValueDirect("QuoteTotalCost", value); }
		}

		[DatabaseColumn("LinkedCostItemUID",
			 SqlDbType.UniqueIdentifier, 16,
			 FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid LinkedCostItemUID
		{
			get{ return GetColumnGuid("LinkedCostItemUID"); }
			set { SetColumnValueDirect("LinkedCostItemUID", ConvertGuid(value)); }
		}

		[DatabaseColumn("ParentUID",
			 SqlDbType.UniqueIdentifier, 16,
			 FactoryName = "TalvoNix.PayItemServices.PBSItemFactory")]
		public Guid ParentUID
		{
			get{ return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", ConvertGuid(value)); }
		}

		[DatabaseColumn("PredefinedID", SqlDbType.Int, 4,
			 IsEnumeration = true)]
		public int PredefinedID
		{
			get{ return GetColumnInt("PredefinedID"); }
			set { SetColumnValueDirect("PredefinedID", value); }
		}

		[DatabaseColumn("PBSItemType", SqlDbType.Int, 4, IsEnumeration = true)]
		public int PBSItemType
		{
			get{ return GetColumnInt("PBSItemType"); }
			set { SetColumnValueDirect("PBSItemType", value); }
		}

		[DatabaseColumn("IncludeWhenAutoPricing", SqlDbType.Bit, 1,
			IsDisplayedInLookUpEdit = false)]
		public bool IncludeWhenAutoPricing
		{
			get { return GetColumnBool("IncludeWhenAutoPricing"); }
			set { SetColumnValueDirect("IncludeWhenAutoPricing", value); }
		}

		// Sets the IncludeWhenAutoPricing recursively for an entire tree
		public void SetIncludeWhenAutoPricingRecursively(bool value)
		{
			// Sets this item before its children (pre-order); each recursive call opens its own
			// BatchHelper inside this one.
			using (new BatchHelper(mJob, mFactory))
			{
				IncludeWhenAutoPricing = value;
				foreach (PBSItem child in Children)
					child.SetIncludeWhenAutoPricingRecursively(value);
			}
			// The view is not refreshed here: when IncludeWhenAutoPricing is set to true over
			// one of the parents that was false, refreshing only this visible object might
			// catch the descendents that changed but miss the parent that changed.
		}

		[DatabaseColumn("IsPlug", SqlDbType.Bit, 1,
			 IsDatabaseColumn = false,  IsDisplayedInLookUpEdit = false)]
		public bool IsPlug
		{
			get
			{ 
				// False when there is no linked item, whatever the subject items are.
				return LinkedCostItem != null  &&  LinkedCostItem.CostSource.IsPlug;
			}
		}

        [DatabaseColumn("HiddenSort",
             SqlDbType.NVarChar, 200)]
        public string HiddenSort
        {
            get { return GetColumnString("HiddenSort"); }
            set { SetColumnValueDirect("HiddenSort", value); }
        }

		public virtual bool IsPredefined
		{
			get
			{
				return true;
			}
		}
		#endregion // Database columns

		/// <summary>
		/// Does nothing for a root item or for an item without a linked cost item.
		/// </summary>
		public void RefreshHiddenSort()
		{
			PBSItem parent = Parent as PBSItem;
			if (parent != null && LinkedCostItem != null)
				SetHiddenSort(parent, LinkedCostItem);
		}

		protected void SetHiddenSort(PBSItem parent, CostItem linkedCostItem)
		{
			// Joins the parent's key and this item's linked cost item key with ".0.": parent "A"
			// and linked "B" give "A.0.B", so children sort right after their parent.
			HiddenSort = string.Format("{0}.0.{1}", parent.HiddenSort, LinkedCostItem.HiddenSort);
		}

		/// <summary>
		/// A deleted item keeps its cached parent even when ParentUID differs; a live item
		/// refetches the parent whenever the UIDs disagree.
		/// </summary>
		public override BusinessObject Parent
		{
			get
			{
				if (mParent == null ||
					(!IsDeleted  &&  mParent.UID != ParentUID))
					mParent = ((PBSItemFactory)mFactory).GetPBSItem(mJob, ParentUID);
				return mParent;
			}
			// Only ParentUID is written; the cache is cleared so the next read fetches the new
			// parent.
			set
			{
				if (value != null)
					ParentUID = value.UID;
				else
					ParentUID = Guid.Empty;
				mParent = null;
			}
		}

		public bool IsScheduled
		{
			get
			{				
				return LinkedCostItem != null && LinkedCostItem.IsScheduled;
			}
		}

		public override string ToString()
		{
			return "PBS Item: " + Description;
		}

		/// <summary>
		/// Any non-PBSItem, null included, sorts after this item; two PBS items are ordered by the
		/// string comparison of their HiddenSort keys.
		/// </summary>
		public override int CompareTo(object obj)
		{
			PBSItem otherItem = obj as PBSItem;
			// If type doesn't match, then this should be before the other object.
			if (otherItem == null)
				return -1;

			return HiddenSort.CompareTo(otherItem.HiddenSort);
		}
	}

	/// <summary>
	/// A predefined list item whose subject items are the cost items of one cost segment, and whose
	/// currency comes from those items.
	/// </summary>
	public class PBSItemCostItemList : PBSItem
	{
		protected internal PBSItemCostItemList() { }

		/// <summary>
		/// The id selects the segment in GetSubjectItems, so it must be one of the three list ids.
		/// </summary>
		protected internal PBSItemCostItemList(Job job, PBSItem parent,
			PBSItemFactory.PredefinedID id, PBSItemFactory factory) : base(job, parent, factory)
		{
			PredefinedID = (int)id;
		}

		protected internal PBSItemCostItemList(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{ }

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
			// Marks the record as the cost-item-list kind after the base defaults are set.
			PBSItemType = (int)PBSItemFactory.PBSItemType.CostItemList;
		}

		public override IEnumerable<CostItem> GetSubjectItems()
		{
			var items = new List<CostItem>();

			CostSegment segment;
			// Only DirectCostList, JobOverheadList and BusinessOverheadList are accepted; any
			// other PredefinedID throws ArgumentException.
			if (PredefinedID == (int)PBSItemFactory.PredefinedID.DirectCostList)
				segment = CostSegmentFactory.GetFactory().GetDirectCostSegment(mJob);
			else if (PredefinedID == (int)PBSItemFactory.PredefinedID.JobOverheadList)
				segment = CostSegmentFactory.GetFactory().GetJobOverheadSegment(mJob);
			else if (PredefinedID == (int)PBSItemFactory.PredefinedID.BusinessOverheadList)
				segment = CostSegmentFactory.GetFactory().GetBusinessOverheadSegment(mJob);
			else
				throw new ArgumentException("GetSubjectItems unexpected PredefinedID: " + ((PBSItemFactory.PredefinedID)PredefinedID).ToString());

			// A segment cost item is kept only if it is a leaf, is not a PBS item and is not
			// disconnected.
			foreach (CostItem ci in CostItemFactory.GetFactory().GetBusinessObjects(mJob, "CostSegmentUID", segment.UID))
			{
				// Cost Items must be Leaf Level Item, must not have a child to be included in the CostSegment
				// item's child.
				if (!ci.IsPBSItem && !ci.IsDisconnected && ci.IsLeaf)
					items.Add(ci);
			}

			return items;
		}

		protected override bool IsCurrencyFromSubjectItems
		{
			get
			{
				return true;
			}
		}
	}

	/// <summary>
	/// A non-predefined item built around one cost item, taking its description and sort key from
	/// that cost item.
	/// </summary>
	public abstract class PBSItemDynamic : PBSItem
	{
		protected internal PBSItemDynamic() { }

		/// <summary>
		/// costItem must not be null, since its UID is read at once, and parent must not be null
		/// when the cost item resolves, because SetHiddenSort reads parent.HiddenSort.
		/// </summary>
		protected internal PBSItemDynamic(Job job, PBSItem parent, CostItem costItem, PBSItemFactory factory)
			: base(job, parent, factory)
		{
			LinkedCostItemUID = costItem.UID;
			ResolveLinkedCostItem(false);

			if (LinkedCostItem != null)
			{
				Description = LinkedCostItem.Description;
				SetHiddenSort(parent, LinkedCostItem);
			}
		}

		protected internal PBSItemDynamic(Job job, object[] columnValues, PBSItemFactory factory)
			: base(job, columnValues, factory)
		{ }

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
			// Every dynamic item carries the CostItem predefined id; because IsPredefined is
			// false, GetLikeInstance returns null for it.
			PredefinedID = (int)PBSItemFactory.PredefinedID.CostItem;
		}

		public override bool IsPredefined
		{
			get
			{
				return false;
			}
		}
	}
}
