/*
 * Keeps the assembly links on a cost item: three GUID columns for the assembly employment, the
 * source cost item and the sub-assembly relationship, plus read-only checks that classify the item
 * from those links and from PredefinedID. Also gives indexed access to WBS detail assignments, one
 * slot per WBS index, and walks a detail's parent chain up to a requested hierarchy level.
 * Declares shared constants, prompt response keys, cached column and category indices, and a
 * lookup table for as-built choices. Nested helpers add up employment quantities, keep a locked
 * map of cost calculators, work out a lazily cached total cost per cost source, and temporarily
 * suppress default-setup updates on employments.
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.DataFoundationServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.CostItemServices.Parametric;

namespace TalvoNix.CostItemServices
{
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem,
		ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		/// <summary>
		/// A fixed table of description strings whose first entry is empty; upper-case and
		/// mixed-case add-on names appear as separate entries, so any lookup by text must match
		/// case exactly.
		/// </summary>
		public static readonly string[] PredefinedItemDescriptions = new string[]
		{
			"",
			"JOB",
			"DIRECT COST ADD-ON",
			"INDIRECT COST ADD-ON",
			"DIRECT COST ESCALATION",
			"INDIRECT COST ESCALATION",
			"GENERAL EXPENSE",
			"JOB MANAGEMENT & EQUIPMENT",
			"TARGET PROFIT",
			"DIRECT COST MARKUP",
			"INDIRECT COST MARKUP",
			"PRICE % ADD-ON",
			"PRIME BOND",
			"JOB FINANCING",
			"Direct Cost Add-On",
			"Indirect Cost Add-On",
			"CBS Man Hour Add-On",
			"CBS Equipment Hour Add-On",
			"Resource Utilization Add-On",
			"Assembly Utilization Add-On"
		};

        /// <summary>
        /// The getter reads through the cached static index
        /// mCostItemAssemblyEmploymentUIDColumnIndex, while the setter writes by column name.
        /// IsCostItemAssemblyEmployment is true exactly when this value is not Guid.Empty, and
        /// DisconnectFromCostItemAssemblyEmployment clears it even though the attribute marks it
        /// read-only.
        /// </summary>
        [DatabaseColumn("CostItemAssemblyEmploymentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyEmploymentFactory", IsOwner = true, IsCloneable = false, IsReadOnly = true, HumanReadableIndex = 40.7f)]
        public Guid CostItemAssemblyEmploymentUID
        {
            get
            {
                return GetColumnGuid(mCostItemAssemblyEmploymentUIDColumnIndex);
            }
            set
            {
                SetColumnValueDirect("CostItemAssemblyEmploymentUID", value);
            }
        }

        /// <summary>
        /// Store a reference to the CostItem from the AssemblyMemberCostingLedger that this CostItem was copied from (if any)
        /// </summary>
        [DatabaseColumn("CostItemAssemblySourceCostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner=true, IsCloneable=false)]
        public Guid CostItemAssemblySourceCostItemUID
        {
            get
            {
                return GetColumnGuid(ColumnNames.CostItemAssemblySourceCostItemUID);
            }
            set
            {
                SetColumnValueDirect(ColumnNames.CostItemAssemblySourceCostItemUID, value);
            }
        }

        /// <summary>
        /// For component CostItems beneath Assemblies this is a reference to the essential
        /// link installed when an Assembly was employed. The value is used to navigate
        /// up and down the Assembly hierarchy, to reference the Assembly's CostItems in
        /// reports, and possibly to help evaluate whether the component can be removed.
        /// </summary>
        [DatabaseColumn("CostItemSubAssemblyRelationshipUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemSubAssemblyRelationshipFactory", IsOwner=true, IsCloneable=false)]
        public Guid CostItemSubAssemblyRelationshipUID
        {
            get
            {
                return GetColumnGuid(ColumnNames.CostItemSubAssemblyRelationshipUID);
            }
            set
            {
                SetColumnValueDirect(ColumnNames.CostItemSubAssemblyRelationshipUID, value);
            }
        }

        /// <summary>
        /// Return the <see cref="CostItemAssembly"/> that this CostItem is part of if any
        /// otherwise null.
        /// </summary>
        public CostItemAssembly GetCostItemAssembly()
        {
            // Nothing is stored on the item; each call goes back to the factory, so every property
            // below that uses this method does a fresh lookup.
            return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(mJob, CostItemAssemblyUID);
        }

        /// <summary>
        /// Get the source <see cref="CostItem"/> of this Assembly component
        /// </summary>
        public CostItem GetCostItemAssemblySourceCostItem()
        {
            return CostItemFactory.GetFactory().GetCostItem(mJob, CostItemAssemblySourceCostItemUID);
        }

        public bool IsRootCostItemAssemblyComponent
        {
            get
            {
                // Both conditions must hold. When no assembly is found, the null-conditional gives
                // a null Guid?, and UID.Equals(null) is false, so an orphaned component is never
                // reported as the root.
                return IsCostItemAssemblyComponent && UID.Equals(GetCostItemAssembly()?.RootCostItemUID);
            }
        }

        public bool IsCostItemAssemblyComponent
        {
            get
            {
                // Classification depends only on PredefinedID; none of the assembly GUID columns
                // are consulted here.
                return PredefinedID == (int)PredefinedItemIds.AssemblyComponent;
            }
        }

        public bool IsRootCostItemAssemblyEmployment
        {
            get
            {
                // Compares the source cost item UID rather than this item's own UID, because an
                // employed copy has a UID of its own and only its source link points to the
                // assembly's root. A missing employment or assembly at either step gives false.
                return IsCostItemAssemblyEmployment && CostItemAssemblySourceCostItemUID.Equals(GetCostItemAssemblyEmployment()?.GetCostItemAssembly()?.RootCostItemUID);
            }
        }

        public bool IsRootCostItemAssemblyEmploymentPreview
        {
            get
            {
                // Same test as IsRootCostItemAssemblyEmployment, but gated on the preview
                // PredefinedID instead of a non-empty employment UID.
                return IsCostItemAssemblyEmploymentPreview && CostItemAssemblySourceCostItemUID.Equals(GetCostItemAssemblyEmployment()?.GetCostItemAssembly()?.RootCostItemUID);
            }
        }

        public bool IsCostItemAssemblyEmploymentPreview
        {
            get
            {
                return PredefinedID == (int)PredefinedItemIds.AssemblyEmploymentPreview;
            }
        }

        public bool IsMergePreview
        {
            get
            {
                return PredefinedID == (int)PredefinedItemIds.MergePreview;
            }
        }

        /// <summary>
        /// Computed rather than stored (IsDatabaseColumn = false): it is true whenever the
        /// employment UID column holds any non-empty GUID.
        /// </summary>
        [DatabaseColumn("IsCostItemAssemblyEmployment", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsCostItemAssemblyEmployment
        {
            get
            {
                return CostItemAssemblyEmploymentUID != Guid.Empty;
            }
        }

        internal bool IsCostItemAssemblyEmploymentInProgress
        {
            get
            {
                // An item with no resolvable employment counts as not in progress.
                return GetCostItemAssemblyEmployment()?.IsEmploymentInProgress ?? false;
            }
        }

        /// <summary>
        /// Attempt to get the <see cref="CostItemAssemblyEmployment"/> that this CostItem is part of if any
        /// otherwise null.
        /// </summary>
        public CostItemAssemblyEmployment GetCostItemAssemblyEmployment()
        {
            return CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployment(mJob, CostItemAssemblyEmploymentUID);
        }

        /// <summary>
        /// Order matters: the root test reads CostItemAssemblySourceCostItemUID and the employment
        /// UID, so it must run before those are cleared; afterwards it would always be false and
        /// the quantity driver would never be swapped.
        /// </summary>
        internal void DisconnectFromCostItemAssemblyEmployment(bool setRootCostItemsToSuperiorQuantityDriver)
        {
            if (setRootCostItemsToSuperiorQuantityDriver && IsRootCostItemAssemblyEmployment)
            {
                // Only a fixed quantity driver is replaced, and only if the item allows the
                // change; a null driver fails the == true test and is left alone.
                if (QuantityDriver?.IsFixed == true && CanChangeQuantityDriver)
                {
                    QuantityDriver = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(mJob);
                }
            }
            CostItemAssemblyEmploymentUID = Guid.Empty;
            CostItemAssemblySourceCostItemUID = Guid.Empty;
            CostItemSubAssemblyRelationshipUID = Guid.Empty;
            // Each employment's own assembly links are cleared too, so no employment of this item
            // still points back into the assembly.
            foreach (Employment employment in Employments)
            {
                employment.CostItemAssemblyEmploymentUID = Guid.Empty;
                employment.CostItemAssemblySourceEmploymentUID = Guid.Empty;
            }
        }

        [DatabaseColumn("_WbsDetailUID@", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, IsCaptionDynamic=true, IsCloneable=false, NumberOfIndices=10, HumanReadableIndex = 6.85f, FactoryName = "TalvoNix.DataFoundationServices.WbsDetailFactory", IsDisplayedInLookUpEdit = false, PickRegisterImageName ="FoundationSetupData.svg", IsPickSettingColumnValue = true)]
        public Guid GetWbsDetailUID(int index)
        {
            WbsDetailAssignment detailAssignment = GetExistingWbsDetailAssignment(index);
            if (detailAssignment != null)
            {
                return detailAssignment.WbsDetailUID;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// An empty value deletes any existing assignment. A non-empty value must resolve to a
        /// WbsDetail, and then the existing assignment is updated or a new one is created under
        /// that detail's WbsUID.
        /// </summary>
        public void SetWbsDetailUID(int index, Guid value)
        {
            WbsDetailAssignment detailAssignment = GetExistingWbsDetailAssignment(index);
            // The old value is read before any change so the update event can report it; it is
            // Guid.Empty when no assignment existed.
            Guid oldValue = GetWbsDetailUID(index);
            if (value == Guid.Empty)
            {
                detailAssignment?.Delete();
            }
            else
            {
                WbsDetail detail = WbsDetailFactory.GetFactory().GetWbsDetail(mJob, value);
                if (detail == null)
                {
                    // An unknown detail UID changes nothing and raises no event.
                    return;
                }
                if (detailAssignment == null)
                {
                    detailAssignment = WbsDetailAssignmentFactory.GetFactory().CreateWbsDetailAssignment(mJob, detail.WbsUID, UID);
                }
                detailAssignment.WbsDetailUID = value;
            }

            if (value != oldValue)
            {
                // The event name carries the index; for example, setting slot 3 from empty to a
                // detail raises "_WbsDetailUID@3" with Guid.Empty as the old value.
                OnBusinessObjectUpdated("_WbsDetailUID@" + index, oldValue, value);
            }
        }

        [DatabaseColumn("_WbsDetailDescription@", SqlDbType.NVarChar, 300, IsDatabaseColumn=false, IsReadOnly=true, IsCaptionDynamic=true, NumberOfIndices=10, HumanReadableIndex = 6.8505f, IsDisplayedInLookUpEdit = false)]
        public string GetWbsDetailDescription(int index)
        {
            // Null when there is no assignment for this WBS or when its detail cannot be found.
            return GetExistingWbsDetailAssignment(index)?.GetWbsDetail()?.Description;
        }

        public Guid GetWbsUID(int index)
        {
            return WbsFactory.GetFactory().GetWbsUID(mJob, index);
        }

        private WbsDetailAssignment GetExistingWbsDetailAssignment(int index)
        {
            Guid wbsUID = GetWbsUID(index);
            // Returns the first assignment whose WbsUID matches the slot's WBS, or null if there
            // is none.
            return GetWbsDetailAssignments().FirstOrDefault((WbsDetailAssignment a) => a.WbsUID == wbsUID);
        }

        public IEnumerable<WbsDetailAssignment> GetWbsDetailAssignments()
        {
            // Finds this item's assignments by matching the CostItemUID column to this item's UID.
            return WbsDetailAssignmentFactory.GetFactory().GetBusinessObjects(mJob, ColumnNames.CostItemUID, UID).Cast<WbsDetailAssignment>();
        }

        /// <summary>
        /// Splits fieldName into a base column name and a target level, uses that column's index to
        /// pick the WBS, then starts at this item's assigned detail and walks up through its
        /// parents. For example, a detail at level 3 with a requested level 1 steps to its level-2
        /// parent, then to the level-1 grandparent, and returns that item's UID.
        /// </summary>
        internal object GetLevelDisplayValue(string fieldName)
        {
            var multiLevelGroupInfo = MultiLevelGroupUtil.GetParts(fieldName);
            string baseFieldName = multiLevelGroupInfo.Item1;
            int levelAtWhichToReturnUID = multiLevelGroupInfo.Item2;
            ColumnInfo columnInfo = Factory.GetColumnInfo(baseFieldName);
            int index = columnInfo.mIndex;
            Guid wbsUID = WbsFactory.GetFactory().GetWbsUID(mJob, index);
            Wbs wbs = WbsFactory.GetFactory().GetWbs(mJob, wbsUID);
            // No WBS or no assignment leaves collapsibleItem null, so the method returns null.
            var collapsibleItem = wbs == null ? null : (ICollapsibleItem)WbsDetailAssignmentFactory.GetFactory().GetWbsDetailAssignment(mJob, wbs.UID, UID)?.GetWbsDetail();
            object result = null;
            // Move up until we are at the level where we should stop. If there's no collapsible item along the way, then return null.
            if (collapsibleItem != null && collapsibleItem.HierarchyLevel >= levelAtWhichToReturnUID)
            {
                // If the parent chain ends before reaching the requested level, the loop exits
                // with a null item and nothing is returned from inside it.
                while (collapsibleItem != null)
                {
                    if (collapsibleItem.HierarchyLevel == levelAtWhichToReturnUID)
                    {
                        return collapsibleItem.UID;
                    }
                    collapsibleItem = collapsibleItem.ParentCollapsibleItem;
                }
            }
            return result;
        }

		/// <summary>
		/// OVERRIDE
		/// </summary>
		/// <value>0.0</value>
        [DatabaseColumn("DependentSubjectCost", SqlDbType.Float, 8, HumanReadableIndex = 6.1f, IsVisibleByDefault=false, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.Integer, FieldFormat=FieldFormat.Currency, IsReadOnly=true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("DependentSubjectCost", ViewDependency.Currency)]
		public virtual double DependentSubjectCost {
			// The base class always reports zero; because the property is virtual and not stored,
			// any subclass override supplies the displayed value.
			get {
				return 0.0;
            }
		}

		/// <summary>
		/// OVERRIDE
		/// </summary>
		/// <value>0.0</value>
        [DatabaseColumn("DependentSubjectCostRate", SqlDbType.Float, 8, HumanReadableIndex = 6.2f, IsVisibleByDefault=false, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.UnitCost, IsReadOnly=true, IsDisplayedInLookUpEdit = false)]
		public virtual double DependentSubjectCostRate {
			// Rate companion to DependentSubjectCost; it is also zero at this level and is
			// formatted with unit-cost precision.
			get {
				return 0.0;
            }
		}

		/// <summary>
		/// OVERRIDE
		/// </summary>
		/// <value>0.0</value>
        [DatabaseColumn("DependentSubjectBillingAmount", SqlDbType.Float, 8, HumanReadableIndex = 90.1f, IsVisibleByDefault=false, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.Integer, FieldFormat=FieldFormat.Currency, IsReadOnly=true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("DependentSubjectBillingAmount", ViewDependency.Currency)]
		public virtual double DependentSubjectBillingAmount {
			// Billing counterpart of DependentSubjectCost; it shares that property's zero default
			// and currency formatting.
			get {
                return 0.0;
            }
		}

		/// <summary>
		/// OVERRIDE
		/// </summary>
		/// <value>0.0</value>
        [DatabaseColumn("DependentSubjectBillingAmountRate", SqlDbType.Float, 8, HumanReadableIndex = 90.2f, IsVisibleByDefault=false, IsDatabaseColumn=false, DecimalPrecision=DecimalPrecision.UnitCost, IsReadOnly=true, IsDisplayedInLookUpEdit = false)]
		public virtual double DependentSubjectBillingAmountRate {
			get {
				return 0.0;
            }
		}

        #region ICollapsibleItem

        /// <summary>
        /// Explicit interface members forward to the class's single IsDeleted, so every interface
        /// that declares IsDeleted reports the same state.
        /// </summary>
        bool ICollapsibleItem.IsDeleted
        {
            get
            {
                return IsDeleted;
            }
        }
        #endregion

		/// <summary>
		/// Taken from UI content once, when the type is initialized.
		/// </summary>
		public static readonly string JobTotalCbsCode = UIContent.CostItemJobTotalCbsCode;

		/// <summary>
		/// Fixed string keys for prompt responses and behaviours; anything that compares against
		/// them depends on the exact text.
		/// </summary>
		public static readonly string MakeBranchResponseCode = "MakeCostItemBranch";
		public static readonly string MakeBranchResponseOriginalBudgetLeafCode = "MakeOriginalBudgetLeafBranch";
		public static readonly string ChangeTotalCostWhenTakeOffQuantityChangesCode = "ChangeTotalCostWhenTakeOffQuantityChanges";
		public static readonly string KeepSubordinateQuantityWhenUnitCostChangesCode = "KeepSubordinateQuantityWhenUnitCostChanges";
		public static readonly string KeepTakeOffQuantityWhenReproduce = "KeepTakeOffQuantityWhenReproduceCostItem";
		public static readonly string HoursToSetTotalCostCode = "HoursToSetTotalCost";
		public static readonly string PhaseCodeChangedResponseCode = "IgnorePhaseCodeChange";
		public static readonly string AdjustEmployedAssemblyMemberQuantityCode = "AdjustEmployedAssemblyMemberQuantity";

		/// <summary>
		/// Used when Changing the Quantity on a CostItem causes allocation
		/// quantities to change. It is a response to a question
		/// asked of the user when in this situation.
		/// </summary>
		public static readonly string ResetAllocationQuantityWhenAllocatingByQuantity = "ResetAllocationQuantityWhenAllocatingByQuantity";
		public static readonly string PromptSuspendAllocationTargetResponseCode = "PromptSuspendAllocationTarget";
		public static readonly string PromptAllocateByUnitCostResponseCode = "PromptAllocateByUnitCost";
        public static readonly string SuspendedTotalCostChangedResponseCode = "SuspendedTotalCostChanged";

        /// <summary>
        /// Static and shared by all instances; readonly fixes only the array references, not their
        /// contents.
        /// </summary>
        private static readonly double[] mDummyCostArray = new double[103];
		private static readonly bool[] mDummyFlagArray = new bool[103];

		/// <summary>
		/// Adds up employment quantities, split by whether the employment's cost driver is
		/// duration-based. Summary collects every quantity passed in.
		/// </summary>
		public class Count
		{
			public double Duration {
				get;
				private set;
			}

			public double TotalHours {
				get;
				private set;
			}

			public double NonDuration {
				get;
				private set;
			}

			public double NonDurationHours {
				get;
				private set;
			}

			public double NonDurationMaxHours {
				get;
				private set;
			}

			public double Summary {
				get;
				private set;
			}

			/// <summary>
			/// TotalHours is not set here but starts at zero as a default double.
			/// </summary>
			public Count()
			{
				this.Duration = 0.0;
				this.NonDuration = 0.0;
				this.Summary = 0.0;
				this.NonDurationHours = 0.0;
				this.NonDurationMaxHours = 0.0;
			}

			/// <summary>
			/// An employment with no cost driver adds only its quantity to Summary; its hours are
			/// ignored.
			/// </summary>
			public void AddEmployment(Employment emp)
			{
				if (emp.CostDriver != null)
				{
					if (emp.CostDriver.IsDuration)
					{
						this.AddDurationEmployment(emp.Quantity.Value, emp.ActualWorkHours);
					}
					else
					{
						this.AddNonDurationEmployment(emp.Quantity.Value, emp.ActualWorkHours);
					}
				}
				else
				{
					this.Summary += emp.Quantity.Value;
				}
			}

			public void AddDurationEmployment(double q, double hours)
			{
				this.Summary += q;
				this.Duration += q;
				this.TotalHours += hours;
			}

			/// <summary>
			/// NonDurationMaxHours keeps the largest hours-per-unit seen. For example, q = 4 with
			/// 10 hours gives 2.5, then q = 2 with 8 hours gives 4, so the maximum becomes 4. A
			/// zero quantity skips the ratio to avoid dividing by zero, but its hours still count
			/// toward NonDurationHours.
			/// </summary>
			public void AddNonDurationEmployment(double q, double hours)
			{
				this.Summary += q;
				this.NonDuration += q;
				this.NonDurationHours += hours;

				if (q != 0.0)
				{
					this.NonDurationMaxHours = Math.Max(this.NonDurationMaxHours, hours / q);
				}
			}
		}

		/// <summary>
		/// Wraps ListDictionary so that add, remove, clear and indexer access lock on SyncRoot.
		/// These members hide rather than override the base ones, so the locking applies only to
		/// calls made through a CostCalculatorDictionary reference.
		/// </summary>
		private class CostCalculatorDictionary : ListDictionary
		{
			public CostCalculatorDictionary()
				: base()
			{
			}

			new public void Add(object key, object value)
			{
				lock (this.SyncRoot)
				{
					base.Add(key, value);
				}
			}

			new public void Remove(object key)
			{
				lock (this.SyncRoot)
				{
					base.Remove(key);
				}
			}

			new public void Clear()
			{
				lock (this.SyncRoot)
				{
					base.Clear();
				}
			}

			new public CostCalculator this[object key] {
				get {
					lock (this.SyncRoot)
					{
						// A missing key returns null from ListDictionary; a stored value that is
						// not a CostCalculator throws InvalidCastException here.
						return (CostCalculator)base[key];
					}
				}
				set {
					lock (this.SyncRoot)
					{
						base[key] = value;
					}
				}
			}
		}

		/// <summary>
		/// Caches one item's total cost for one cost source. The dirty flag starts true, so the
		/// first TotalCost read computes the value, and setting IsDirty back to true forces a
		/// recompute on the next read.
		/// </summary>
		private class CostCalculator
		{
			private CostItem mCostItem;
			private Job mJob;
			private CostSource mCostSource;
			private double[] mImmediateUnadjustedCosts;
			private bool mCostsAreDirty;
			private double mTotalCost;

			public CostCalculator(CostItem costItem, CostSource costSource)
			{
				mCostItem = costItem;
				mJob = costItem.JobAttachedTo;
				mCostSource = costSource;
				mCostsAreDirty = true;
			}

			public bool IsDirty
			{
				get {
					return mCostsAreDirty;
				}

				set {
					mCostsAreDirty = value;
				}
			}

			public double TotalCost
			{
				get {
					if (mCostsAreDirty)
					{
						Calculate();
					}
					return mTotalCost;
				}
			}

			public UnitQuantity UnitCost
			{
				get {
					// Divides the total by the take-off quantity only when that quantity is
					// non-zero; otherwise it returns the item's zero unit-quantity object instead
					// of dividing by zero.
					if (!this.mCostItem.IsTakeOffQuantityZero)
						return this.TotalCost / this.mCostItem.TakeOffQuantity;

					return this.mCostItem.ZeroUnitQuantityObject;
				}
			}

			public void Dispose()
			{
				mCostItem = null;
				mJob = null;
				mCostSource = null;
				mImmediateUnadjustedCosts = null;
			}

			/// <summary>
			/// Fills the per-category unadjusted costs, applies any adjustments, adds up the item's
			/// own categories where that applies, then adds the totals of non-suspended children
			/// for detail sources.
			/// </summary>
			private void Calculate()
			{
				// Passed by ref so the manager can allocate or reset the array before it is
				// filled.
				CostCategoryManager.InitializeCostsArray(ref mImmediateUnadjustedCosts);
				if (!mCostSource.IsPlug)
				{
					mCostItem.CalculateImmediateUnadjustedCosts(mImmediateUnadjustedCosts, mCostSource, true, null);
				}
                else
                {
                    CostItemPlug plug = mCostItem.CostItemPlug;
                    if (plug != null)
                    {
                        double quantity = mCostItem.TakeOffQuantity.StoredValue;
                        // With a zero take-off quantity the array stays as initialized. Otherwise
                        // each category becomes plug value times quantity; for example, a plug
                        // value of 12.5 at a quantity of 40 gives 500.
                        if (!IsZero(quantity))
                        {
                            for (int i = 0; i < mImmediateUnadjustedCosts.Length; i++)
                                mImmediateUnadjustedCosts[i] = plug.GetPlugValue(i) * quantity;
                        }
                    }
                }
                double[] adjustedCosts = null;
				if (mCostItem.HasAdjustments)
				{
					// Adjustments are derived from the unadjusted costs, so they must be computed
					// after the array is filled.
					adjustedCosts = mCostItem.GetAdjustmentAmounts(mImmediateUnadjustedCosts);
				}
				double itemTotalCost = 0.0;
				// The item's own categories count only for plug or quote sources, or for a detail
				// item with no children. A detail item with children gets its total only from
				// those children.
				if (mCostSource.IsPlug || mCostSource.IsQuote ||
						(mCostSource.IsDetail && mCostItem.ChildCostItems.Length == 0))
				{
					foreach (int index in CostCategoryManager.ChildCostCategoryIndices)
					{
						if (mCostSource.IsDetail)
						{
							itemTotalCost += mImmediateUnadjustedCosts[index];
						}
						else if (mCostSource.IsQuote)
						{
							// Quote values are treated as per-unit and multiplied by quantity; for
							// example, 3 per unit at a quantity of 100 adds 300.
							itemTotalCost += mImmediateUnadjustedCosts[index] * mCostItem.TakeOffQuantity.StoredValue;
						}
						else if (mCostSource.IsPlug)
						{
							// The plug branch reads GetPluggedValue again rather than the array
							// filled above.
							itemTotalCost += mCostItem.GetPluggedValue(index) * mCostItem.TakeOffQuantity.StoredValue;
						}
						if (adjustedCosts != null)
						{
							itemTotalCost += adjustedCosts[index];
						}
                    }
				}
				mTotalCost = itemTotalCost;

				// A suspended detail item adds no child totals. Each child's TotalCost may itself
				// calculate recursively through its own calculator.
				if (mCostSource.IsDetail && !mCostItem.IsSuspendedForDetailCost)
				{
					foreach (CostItem childCostItem in mCostItem.ChildCostItems)
					{
						if (!childCostItem.IsSuspendedForDetailCost)
							mTotalCost += childCostItem.TotalCost;
					}
				}
				// Cleared only after the full total, including children, has been assigned.
				mCostsAreDirty = false;
			}
		}

			private static bool mIsShowSuspendedCostChangedWarningInvoked = false;

        /// <summary>
        /// Explicit IQuoteable members forward to the class's own display conversions for unit of
        /// measure, total cost and unit cost.
        /// </summary>
        TalvoNix.UnitConversionServices.UnitOfMeasure IQuoteable.DisplayedUnitOfMeasure
        {
            get
            {
                return DisplayedUnitOfMeasure;
            }
        }

        double IQuoteable.GetDisplayedTotalCostValue(double storedValue)
        {
            return GetDisplayedTotalCostValue(storedValue);
        }

        double IQuoteable.GetDisplayedUnitCostValue(double storedValue)
        {
            return GetDisplayedUnitCostValue(storedValue);
        }

        double IQuoteable.GetDisplayedUnitCostValue(UnitQuantity value)
        {
            return GetDisplayedUnitCostValue(value);
        }

        bool IQuoteable.IsDeleted
        {
            get
            {
                return IsDeleted;
            }
        }

        bool ITrackable.IsDeleted
        {
            get
            {
                return IsDeleted;
            }
        }

        /// <summary>
        /// Cached column positions; each starts at -1 and holds no valid position until it is
        /// assigned.
        /// </summary>
        internal static int mHiddenSortColumnIndex = -1;
        internal static int mWbsCodeColumnIndex = -1;
        internal static int mQuantityRollUpUIDColumnIndex = -1;
        internal static int mIsCbsItemIndex = -1;
        internal static int mIsSuspendedIndex = -1;
        internal static int mIsSuspendedByUserIndex = -1;
        internal static int mIsLeafColumnIndex = -1;
        internal static int mCurrencyUIDColumnIndex = -1;
        internal static int mPredefinedIDColumnIndex = -1;
        internal static int mIsLockedColumnIndex = -1;
        internal static int mAwardeeUIDColumnIndex = -1;
        internal static int mQuoteGroupUIDColumnIndex = -1;
        internal static int mDistributionSourceCostItemUIDColumnIndex = -1;
        internal static int mCostItemAssemblyEmploymentUIDColumnIndex = -1;

        /// <summary>
        /// Cost category positions, cached the same way with -1 as the starting value.
        /// </summary>
        private static int mCategoryIndexSubcontract = -1;
        private static int mCategoryIndexQuotedBond = -1;
        private static int mCategoryIndexQuotedPrice = -1;
        private static int mCategoryIndexQuotedTaxes = -1;
        private static int mCategoryIndexQuotedConditions = -1;

        /// <summary>
        /// Both 13x13 indicator images are loaded once, when the type is initialized, and shared by
        /// all instances.
        /// </summary>
        private static readonly System.Drawing.Image DeltaCostItemAssemblyIndicator = ImageUtility.GetImage("DeltaAlternativeReason.svg", new Size(13, 13), true);
        private static readonly System.Drawing.Image DeltaMultipleReasonsIndicator = ImageUtility.GetImage("DeltaMultipleReasons.svg", new Size(13, 13), true);

		/// <summary>
		/// A two-level lookup: the outer key selects an inner map, and the inner key gives the
		/// result, so map[Costs][All] is Quantities. Pairs not listed, such as Costs then
		/// Quantities, throw KeyNotFoundException through the indexer.
		/// </summary>
		private static readonly Dictionary<AllowAsBuiltChoices, Dictionary<AllowAsBuiltChoices, AllowAsBuiltChoices>> mAllowAsBuiltChoicesMap = new Dictionary<AllowAsBuiltChoices, Dictionary<AllowAsBuiltChoices, AllowAsBuiltChoices>> {
			{
				AllowAsBuiltChoices.All, new Dictionary<AllowAsBuiltChoices, AllowAsBuiltChoices> {
					{ AllowAsBuiltChoices.All, AllowAsBuiltChoices.None },
					{ AllowAsBuiltChoices.Costs, AllowAsBuiltChoices.None },
					{ AllowAsBuiltChoices.Quantities, AllowAsBuiltChoices.None }
				}
			}, {
				AllowAsBuiltChoices.Costs, new Dictionary<AllowAsBuiltChoices, AllowAsBuiltChoices> {
					{ AllowAsBuiltChoices.All, AllowAsBuiltChoices.Quantities },
					{ AllowAsBuiltChoices.Costs, AllowAsBuiltChoices.None }
				}
			}, {
				AllowAsBuiltChoices.Quantities, new Dictionary<AllowAsBuiltChoices, AllowAsBuiltChoices> {
					{ AllowAsBuiltChoices.All, AllowAsBuiltChoices.Costs },
					{ AllowAsBuiltChoices.Quantities, AllowAsBuiltChoices.None }
				}
			}
		};

        /// <summary>
        /// A using-scope helper. The constructor records each employment's IgnoreUpdateDefaultSetup
        /// flag and sets it to true; Dispose restores the recorded values. Nested scopes unwind
        /// correctly: an inner scope records true and restores true, and the outer scope then
        /// restores the original value.
        /// </summary>
        private class EmploymentSetupUpdater : IDisposable
        {
            private bool mUpdateSetupOnDispose;
            private Dictionary<Employment, bool> mOriginalIgnoreUpdates = new Dictionary<Employment, bool>();

            public EmploymentSetupUpdater(CostItem costItem, bool updateSetupOnDispose)
            {
                mUpdateSetupOnDispose = updateSetupOnDispose;
                // OfType skips entries that are not Employment. Only employments present at
                // construction are tracked, so ones added during the scope are never touched, and
                // ToDictionary throws ArgumentException if the same employment appears twice.
                var employments = costItem.Employments.OfType<Employment>();
                mOriginalIgnoreUpdates = employments.ToDictionary(e => e, e => e.IgnoreUpdateDefaultSetup);
                foreach (Employment employment in employments)
                {
                    employment.IgnoreUpdateDefaultSetup = true;
                }
            }

            public void Dispose()
            {
                if (mOriginalIgnoreUpdates != null)
                {
                    foreach (var kvp in mOriginalIgnoreUpdates)
                    {
                        // Flags are restored before UpdateIsDelta runs, so those updates see the
                        // original settings; deleted or deleting employments are skipped.
                        kvp.Key.IgnoreUpdateDefaultSetup = kvp.Value;
                    }
                    if (mUpdateSetupOnDispose)
                    {
                        foreach (Employment employment in mOriginalIgnoreUpdates.Keys)
                        {
                            if (!employment.IsDeleted && !employment.IsDeleting)
                                employment.UpdateIsDelta();
                        }
                    }
                }
            }
        }
	}
}
