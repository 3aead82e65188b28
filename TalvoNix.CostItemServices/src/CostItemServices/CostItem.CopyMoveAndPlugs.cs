using ClosedXML.Excel;
using DevExpress.Utils;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Cost Items are the core of a cost estimation process. They represent costs to be spent, sold
	/// carried resources.
	/// </summary>
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent,
		ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		internal static CostItemAssemblyEmployment CurrentCostItemAssemblyEmployment { get; private set; }

	    internal static CostItemSubAssemblyRelationship CurrentCostItemSubAssemblyRelationship { get; private set; }

		internal static AllocationAssignment CurrentAllocationAssignment
		{
			get
			{
				// Off the business object thread, reads return null and writes are ignored.
				return BusinessObjectFactory.IsBusinessObjectThread ? mCurrentAllocationAssignment : null;
			}
			set
			{
				if (BusinessObjectFactory.IsBusinessObjectThread)
				{
					mCurrentAllocationAssignment = value;
				}
			}
		}

		internal CostItem CopyToAllocationTarget(AllocationAssignment allocationAssignment, bool copyChildren)
		{
			CostItem clonedCostItem = null;

			// The factory's reproduction settings are shared state. They are saved here and
			// restored in finally, so a failed copy does not leave KeepAll or IsInProgress
			// switched on for later operations.
			CostItemFactory.ReproductionInfo prevReproductionInfo = CostItemFactory.GetFactory().SavedReproductionInfo.Clone();
			try
			{
				mCurrentAllocationAssignment = allocationAssignment;
				CostItemFactory.GetFactory().SavedReproductionInfo.KeepAll();
				CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;

				// Remember index of like copy in target
				int? likeIndex = ((CostItem) GetLikeInstance(mJob, allocationAssignment.AllocationTarget))?.Index;

				// When moving between jobs the item must be the cloned before move because of the possibility of scheduling or Pay Rules violations.
				bool descendantsClonedToOtherJob;
				clonedCostItem = (CostItem) CloneTo(mJob, false, out descendantsClonedToOtherJob, "ParentUID", allocationAssignment.AllocationTarget);
				clonedCostItem = clonedCostItem.MoveTo(allocationAssignment.AllocationTarget, likeIndex, false);

				if (copyChildren)
				{
					CopyChildren(clonedCostItem);
				}
			}
			finally
			{
				mCurrentAllocationAssignment = null;
				CostItemFactory.GetFactory().SavedReproductionInfo.SetFromOther(prevReproductionInfo);
			}

			return clonedCostItem;
		}

		internal CostItem CopyToEmployCostItemAssembly(CostItemAssemblyEmployment employment,
			CostItemSubAssemblyRelationship relationship, CostItem parentOrSibling, bool insertBefore)
		{
			CostItem clonedCostItem = null;
			CostItemFactory.ReproductionInfo prevReproductionInfo = CostItemFactory.GetFactory().SavedReproductionInfo.Clone();
			try
			{
				CostItemFactory.GetFactory().SavedReproductionInfo.KeepAll();
				CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;

				// When inserting as a child, the copy target for the given parent is resolved
				// first. When inserting before a sibling, that sibling is used unchanged.
				if (!insertBefore)
				{
					parentOrSibling = CostItemFactory.GetFactory().GetCopyTarget(parentOrSibling);
				}

				// These statics are read during cloning and must be cleared in finally. Otherwise
				// a later unrelated clone would pick up the stale assembly employment.
				CurrentCostItemAssemblyEmployment = employment;
			    CurrentCostItemSubAssemblyRelationship = relationship;

				CostItem parent = null;
				CostItem nextSibling;
				if (insertBefore)
				{
					parent = (CostItem) parentOrSibling.Parent;
					nextSibling = parentOrSibling;
				}
				else
				{
					parent = parentOrSibling;
					nextSibling = null;
				}

				clonedCostItem = (CostItem) CloneTo(mJob, false);
				clonedCostItem.Parent = parent;
				clonedCostItem.MoveTo(parent, nextSibling);

				CopyChildren(clonedCostItem);
			}
			finally
			{
				CurrentCostItemAssemblyEmployment = null;
				CurrentCostItemSubAssemblyRelationship = null;
				CostItemFactory.GetFactory().SavedReproductionInfo.SetFromOther(prevReproductionInfo);
			}
			return clonedCostItem;
		}

		public CostItem CopyToWithoutChildren(CostItem parent)
		{
			bool descendantsClonedToOtherJob;
			CostItem clonedCostItem = (CostItem) CloneTo(parent.JobAttachedTo, false, out descendantsClonedToOtherJob, "ParentUID", parent);
			clonedCostItem.Parent = parent;

			return clonedCostItem;
		}

		public CostItem CopyTo(CostItem parent)
		{
			CostItem clonedCostItem = CopyToWithoutChildren(parent);

			// Pay rules and default properties depend on the new parent, so they are applied
			// before the children are copied.
			clonedCostItem.SetPayRules(clonedCostItem.KeepPayRules);
			if (!clonedCostItem.KeepDefaultProperties)
			{
				clonedCostItem.SetDefaultPropertiesBasedOnAnotherCostItem(parent);
			}

			CopyChildren(clonedCostItem);

			return clonedCostItem;
		}

		public CostItem CopyBefore(CostItem item)
		{
			return CopyBefore(item, true);
		}

		public CostItem CopyBefore(CostItem item, bool copyChildren)
		{
			bool descendantsClonedToOtherJob;
			CostItem clonedCostItem = (CostItem) CloneTo(item.JobAttachedTo, false, out descendantsClonedToOtherJob, "ParentUID", item);

			// Copying before a top-level item sets an infinite ratio, so MoveTo keeps the copy's
			// own quantity instead of deriving it from the job root.
			if (item.Parent.Parent == null)
			{
				// Top level item
				clonedCostItem.mCloningQuantityRatio = double.PositiveInfinity;
			}

			clonedCostItem.MoveTo((CostItem) item.Parent, item);

			if (copyChildren)
			{
				CopyChildren(clonedCostItem);
			}

			return clonedCostItem;
		}

		public CostItem MoveTo(CostItem parent, CostItem itemToGetIndexFrom)
		{
			bool destIsOnTop;
			if (IsPredefined)
			{
				if (itemToGetIndexFrom?.WbsCode == "1" && !itemToGetIndexFrom.IsPredefined)
				{
					destIsOnTop = true;
					itemToGetIndexFrom = null;
				}
				else if (itemToGetIndexFrom == null || (itemToGetIndexFrom.IsJobItem))
				{
					itemToGetIndexFrom = null;
					destIsOnTop = false;
				}
				else
				{
					destIsOnTop = itemToGetIndexFrom.IsPredefinedOnTop;
				}
			}
			else
			{
				destIsOnTop = false;
			}

			return MoveTo(parent, itemToGetIndexFrom?.Index, destIsOnTop);
		}

		/// <summary>
		/// Moves this Cost Item to a new location in the Cost Breakdown Structure.  Integrity checks for Quantity Drivers,
		/// Pay Item assignments, etc, are made based on the new location.
		/// </summary>
		/// <param name="parent">The new parent for this cost item.</param>
		/// <param name="nullableIndex">An integer representing the child index </param>
		public CostItem MoveTo(CostItem parent, int? nullableIndex, bool destIsOnTop)
		{
			CostItem item = this;

			Job targetJob = parent.JobAttachedTo;
			// Moving to another job is done by cloning into the target job and deleting this item
			// afterwards, so the returned item differs from this one whenever the jobs differ.
			bool clone = mJob != targetJob;
			bool deleteOriginal = false;
			bool isAttachedToRootBeforeMove = (Parent == null);

			try
			{
				// Batch operations are opened on the target job first and closed on it last in the
				// finally block. The source job gets its own batch only when cloning, and every
				// Begin must be matched by an End even when the move throws.
				EmploymentFactory.GetFactory().BeginBatchOperation(targetJob);
				Factory.BeginBatchOperation(targetJob, true);

				if (clone)
				{
					EmploymentFactory.GetFactory().BeginBatchOperation(mJob);
					Factory.BeginBatchOperation(mJob, true);
				}

				// A NaN ratio means no caller has preset one. Roll-up and fixed drivers keep no
				// ratio, so they are skipped. Example: take-off 20 under a parent quantity of 5
				// gives a ratio of 4. After the move, the item is recalculated as 4 times the new
				// parent's converted quantity.
				if (double.IsNaN(mCloningQuantityRatio) && !QuantityDriver.IsRollUp && !QuantityDriver.IsFixed)
				{
					if (QuantityDriver.IsSuperiorCI && Parent != null)
					{
						if (Parent.Parent == null)
						{
							// Top level item (graph is root -> job root -> top level item)
							mCloningQuantityRatio = 1;
						}
						else if (HasSavedQuantityRatio && IsTakeOffQuantityZero && ParentCostItem.IsTakeOffQuantityZero)
						{
							// Moving within CBS and both new and old parent has 0.0 quantity
							// Restore saved ratio
							mCloningQuantityRatio = SavedQuantityRatio.Value * ParentCostItem.UnitOfMeasure.Factor;
						}
						else
						{
							// Get ratio from Take-off quantities
							mCloningQuantityRatio = GetGoodValue(TakeOffQuantity / ConvertParentQuantity(), 1);
						}
					}
					else if (QuantityDriver.IsPayItem && (PayItem != null))
					{
						// To match Clear PI internal new approach to ratio to item quantities
						mCloningQuantityRatio = GetGoodValue(TakeOffQuantity / ConvertPayItemQuantity(), 1);
					}

					if (HasSavedQuantityRatio && Parent != null)
					{
						// The saved ratio is rescaled from the old parent's unit factor to the new
						// parent's. Example: a ratio of 2 with an old factor of 1 and a new factor
						// of 10 becomes 0.2.
						SavedQuantityRatio = SavedQuantityRatio * Parent.UnitOfMeasure.Factor / parent.UnitOfMeasure.Factor;
					}
				}

				if (clone)
				{
					// When moving between jobs the item must be the cloned before move because of the possibility of scheduling or Pay Rules violations.
					item = (CostItem) CloneTo(targetJob, false);
					deleteOriginal = true;
				}

				// The index is taken within the top or non-top group of predefined children. A
				// null index appends after the last child.
				List<CostItem> children = parent.GetIndexedChildCostItems(destIsOnTop).Cast<CostItem>().ToList();
				int index = nullableIndex ?? children.Count;
				// Work happens only when the position actually changes or the item was cloned.
				// Otherwise WBS codes, pay rules and costs are left untouched.
				if (parent != item.Parent || index != item.Index || destIsOnTop != item.IsPredefinedOnTop || clone)
				{
					if (item.Parent != null && item.Index >= 0)
					{
						// Existing item
						CostItem oldParent = (CostItem) item.Parent;
						item.ParentUID = Guid.Empty;
						// When an item moves to the end of its own parent, removing it shortens
						// the list by one, so the index is decremented. The last sibling's helper
						// index is set to -1 so its WBS code is refreshed in the renumbering loop.
						if (oldParent == parent && index >= children.Count && children.Count > 0)
						{
							// When moving down within the parent force refresh of WBS of the following parent in the upcoming loop
							index--;
							children[children.Count - 1].mTempHelperIndex = -1;
						}
						if (oldParent != parent)
						{
							// Dirty the WBSCodes of siblings when they are renumbered
							oldParent.SetChildWbsCodesDirty();
						}
					}

					if (parent.IsCostItemAssemblyComponent)
					{
						// Copying a Cost Item under a CI Assembly Component
						CostItemAssemblyUID = parent.CostItemAssemblyUID;
						PredefinedID = parent.PredefinedID;
						IsCBSItem = parent.IsCBSItem;
					}
					else if (parent.IsMergePreview)
					{
						// Merging
						PredefinedID = parent.PredefinedID;
						IsCBSItem = parent.IsCBSItem;
					}
					else if (IsCostItemAssemblyComponent && PredefinedItemId != PredefinedItemIds.AssemblyComponent
						&& parent.PredefinedID != (int)PredefinedItemIds.Disconnected)
					{
						// Copying a CI Assembly Component outside of a CI Assembly.
						CostItemAssemblyUID = Guid.Empty;
						PredefinedID = (int)PredefinedItemIds.None;
						IsCBSItem = true;
						// We are in an add, copy, move, or merge operation
						AssignAutoPhaseCode();
					}

					// Scheduling updates are suppressed while ParentUID and WbsCode change one at
					// a time, and are run once afterwards.
					mIsUpdateIsScheduledSuppressed = true;
					parent.SetChildWbsCodesDirty();

					item.ParentUID = parent.UID;

					string newWbsCode = GetWbsCode(parent.WbsCode, index, destIsOnTop);

					// Several items dragged to the same WBS code are told apart by an increasing
					// helper index. The new item takes the highest existing index plus one, or 1
					// when there is none.
					var existingDragItemsWithWBSCode =
							children.Where(c => c.mTempHelperIndex < MaxTempHelperIndex && c.WbsCode == newWbsCode)
								.ToList();
					double newHelperIndex = ((existingDragItemsWithWBSCode.Any()
													   ? existingDragItemsWithWBSCode.Max(c => c.mTempHelperIndex)
													   : 0)) + 1;

					item.WbsCode = newWbsCode;
					item.mTempHelperIndex = newHelperIndex;

					mIsUpdateIsScheduledSuppressed = false;

					UpdateIsScheduled();

					if (IsCostItemAssemblyComponent)
					{
						CostItemSubAssemblyFactory.GetFactory().UpdateSubAssemblyPositionReferences(this);
					}

					// Assigning pay rules depend on items new wbsCode
					item.SetPayRules(item.KeepPayRules);

					bool defaultPropertiesSet = !item.KeepDefaultProperties && item.SetDefaultPropertiesBasedOnAnotherCostItem(parent);

					// Copy the Pay Item assignment from the new target location
					if ((parent.JobAttachedTo.PayItemLocked && item.PayItemCreatorUID == Guid.Empty)
						|| isAttachedToRootBeforeMove
						|| clone)
					{
						Guid oldOrNewParentPI = parent.PayItemUID;
						if (!Guid.Empty.Equals(item.PayItemUID))
						{
							// An item with a pay item, moved to the top level where the parent has
							// none, gets an infinite ratio, which blocks the ratio-based quantity
							// recalculation below.
							if (Guid.Empty.Equals(oldOrNewParentPI) && parent.Parent == null)
							{
								mCloningQuantityRatio = double.PositiveInfinity;
							}
						}

						item.AssignToPayItemRecursively(oldOrNewParentPI, false);
					}

					// Units and Currencies should be equal for first level Cost Items so ignore this for them

					// Inherit any "dependent on" properties from the new parent
					if (isAttachedToRootBeforeMove && !IsReproductionInProgress && !item.IsLevelOne)
					{
						item.UnitOfMeasureUID = parent.UnitOfMeasureUID;
						item.AlternateUnitOfMeasureUID = parent.AlternateUnitOfMeasureUID;
						item.CostSegmentUID = parent.CostSegmentUID;
						item.CurrencyUID = parent.CurrencyUID;
					}

					// Limit ".. ratio" targets so we don't do it on an "allocation target job root" for example.
					if (!KeepQuantity && !double.IsNaN(mCloningQuantityRatio) && !double.IsInfinity(mCloningQuantityRatio))
					{
						if (item.QuantityDriver.IsSuperiorCI)
						{
							item.SetTakeOffQuantity(item.ConvertParentQuantity() * mCloningQuantityRatio);
						}
						else if (item.QuantityDriver.IsPayItem && (item.PayItem != null))
						{
							item.SetTakeOffQuantity(ConvertPayItemQuantity() * mCloningQuantityRatio);
						}
					}

					// Null out saved quantity ratio if target item is not "in CBS".
					if (!parent.IsTakeOffQuantityZero)
					{
						item.SavedQuantityRatio = item.ZeroQuantityObject;
					}

					if (defaultPropertiesSet)
					{
						foreach (CostItem newChild in item.Children)
						{
							newChild.SetDefaultPropertiesBasedOnAnotherCostItemRecursively(parent);
						}
					}
					item.SetCostsDirty();
				}

				// Reset flag
				mCloningQuantityRatio = double.NaN;

				// Now move the children, keeping their place, but just creating the new tree structure
				if (clone)
				{
					// Children of this item are moved under the clone in index order, keeping
					// their positions. Each recursive MoveTo clones that child into the target job
					// as well.
					foreach (CostItem child in IndexedChildCostItems)
					{
						child.MoveTo(item, child);
					}
				}

				if (deleteOriginal)
				{
					// The original is deleted only after its children have been cloned away from
					// it.
					base.Delete();
				}

				// Schedule must be calculated after all WBS codes are set
				CalcIsScheduleWBS();
				ValidateScheduleID();

				// Check Prorating
				base.CheckProratedExcelLinks();
			}
			catch (Exception e)
			{
				LogManager.Log(e);
				throw;
			}
			finally
			{
				// Sync Cached fields on the item and its children
				if (item != null)
				{
					item.UpdateSecurityFields();
				}

				if (clone)
				{
					EmploymentFactory.GetFactory().EndBatchOperation(mJob);
					Factory.EndBatchOperation(mJob);
				}

				EmploymentFactory.GetFactory().EndBatchOperation(targetJob);
				Factory.EndBatchOperation(targetJob);
			}

			return item;
		}

		public override bool IsDefaultDragMove
		{
			get
			{
				return true;
			}
		}

		public override bool CanBeInserted
		{
			get
			{
				return true;
			}
		}

		public CostItemPlug CostItemPlug
		{
			get
			{
				if (mCostItemPlug == null)
				{
					mCostItemPlug = CostItemPlugFactory.GetFactory().GetCostItemPlug(mJob, this);
				}

				// To make sure that mCostItemPlug is rebound
				if (mCostItemPlug != null && mCostItemPlug.IsDeleted)
				{
					mCostItemPlug = null;
				}

				return mCostItemPlug;
			}
		}

		public TrenchCalc GetTrenchCalc()
		{
			TrenchCalcFactory factory = TrenchCalcFactory.GetFactory();
			return factory.GetTrenchCalcForCostItem(mJob , UID);
		}

		protected override ArrayList GetUnitOfMeasureLinkedObjects()
		{
			ArrayList linkedObjects = new ArrayList();

			if (CostItemPlug != null)
			{
				linkedObjects.Add(CostItemPlug);
			}
			if (Adjustment != null)
			{
				linkedObjects.Add(Adjustment);
			}
			linkedObjects.AddRange(BusinessObjectManager.Instance.GetFactory("ProgressItems").GetBusinessObjects(mJob, "CostItemUID", UID));
			linkedObjects.AddRange(BusinessObjectManager.Instance.GetFactory("QuoteCostItems").GetBusinessObjects(mJob, "ItemUID", UID));
			linkedObjects.AddRange(BusinessObjectManager.Instance.GetFactory("RFQCostItems").GetBusinessObjects(mJob, "ItemUID", UID));
			linkedObjects.AddRange(GetAllocationSourceAssignments());

			if (BudgetItem != null)
			{
				linkedObjects.Add(BudgetItem);
				linkedObjects.AddRange(BudgetItem.Details.ToArray());
			}

			// The base objects are used only when the item has no linked objects of its own.
			if (linkedObjects.Count > 0)
			{
				return linkedObjects;
			}

			return base.GetUnitOfMeasureLinkedObjects();
		}

		protected override void ConvertUnitOfMeasureDependentColumnValues(BusinessObject umProvider, double factor)
		{
			base.ConvertUnitOfMeasureDependentColumnValues(umProvider, factor);

			using (new BatchHelper(mJob, mFactory))
			{
				foreach (CostItem costItem in ChildCostItems.Where(ci => ci.HasSavedQuantityRatio))
				{
					// Saved quantity ratios of children and employments are divided by the same
					// factor the parent's quantity is converted by, so the derived quantities stay
					// unchanged.
					costItem.SavedQuantityRatio = costItem.SavedQuantityRatio / factor;
				}

				foreach (Employment emp in Employments.OfType<Employment>().Where(emp => emp.HasSavedQuantityRatio))
				{
					emp.SavedQuantityRatio = emp.SavedQuantityRatio / factor;
				}
			}
		}

		public void ConvertUMExternal(double factor)
		{
			ConvertUnitOfMeasureDependentColumnValues(this, factor);
		}

		protected override ArrayList GetCurrencyLinkedObjects()
		{
			ArrayList linkedObjects = new ArrayList();
			if (CostItemPlug != null)
			{
				linkedObjects.Add(CostItemPlug);
			}
			if (HasAdjustments)
			{
				linkedObjects.Add(Adjustment);
			}

			if (BudgetItem != null)
			{
				linkedObjects.Add(BudgetItem);
				linkedObjects.AddRange(BudgetItem.Details.ToArray());
			}

			if (linkedObjects.Count > 0)
			{
				return linkedObjects;
			}

			return base.GetCurrencyLinkedObjects();
		}

		private CostItemNotes CostItemNotes
		{
			get
			{
				if (mCostItemNotes == null)
				{
					mCostItemNotes = CostItemNotesFactory.GetFactory().GetCostItemNotes(mJob, this);
				}
				return mCostItemNotes;
			}
		}

		/// <summary>
		/// Returns the displayed Plugged value for a calculation category.
		/// </summary>
		/// <param name="categoryIndex">The index of the calculation category</param>
		/// <returns>The displayed value</returns>
		public double GetPluggedValue(int categoryIndex)
		{
			return (CostItemPlug?.GetPlugValue(categoryIndex) ?? 0);
		}

		/// <summary>
		/// This is how you get the plugged values in an array of double.
		/// </summary>
		private double[] GetPluggedValues(int[] categoryIndices)
		{
			CostItemPlug costItemPlug = CostItemPlug;
			if (costItemPlug == null)
			{
				return null;
			}

			double[] plugValues = new double[categoryIndices.Length];

			for (int i = 0; i < plugValues.Length; i++)
			{
				int categoryIndex = categoryIndices[i];
				plugValues[i] = costItemPlug.GetPlugValue(categoryIndex);
			}

			return plugValues;
		}

		/// <summary>
		/// This is how you get the plugged values in an array of double.
		/// </summary>
		private double[] GetPluggedValues(int[] categoryIndices, double factor)
		{
			CostItemPlug costItemPlug = CostItemPlug;
			if (costItemPlug == null)
			{
				return null;
			}

			double[] plugValues = new double[categoryIndices.Length];

			// A zero factor leaves every value at 0 without reading the plug.
			if (!IsZero(factor))
			{
				for (int i = 0; i < plugValues.Length; i++)
				{
					int categoryIndex = categoryIndices[i];
					plugValues[i] = costItemPlug.GetPlugValue(categoryIndex) * factor;
				}
			}

			return plugValues;
		}

		private double[] GetPluggedValues(double factor)
		{
			CostItemPlug costItemPlug = CostItemPlug;
			if (costItemPlug == null)
			{
				return null;
			}

			return costItemPlug.GetPlugValues(factor);
		}

		/// <summary>
		/// Sets the Plug amount for a calculation category.
		/// </summary>
		/// <param name="categoryIndex">The index of the calculation category the plug is for.</param>
		/// <param name="newValue">The new value of the plug.</param>
		public void SetPluggedValue(int categoryIndex, double newValue)
		{
			SetPluggedValue(categoryIndex, newValue, false);
		}

		public void SetPluggedValue(int categoryIndex, double newValue, bool isDisplayValue)
		{
			if (CostItemPlug == null)
			{
				mCostItemPlug = CreateCostItemPlug(mJob, this);
			}

			// The plug cost calculator is marked dirty before the amounts change, so the next cost
			// calculation picks them up.
			CostCalculator calculator = mCostCalculators[CostSourceFactory.GetFactory().GetPlugCostSource(mJob)];
			if (calculator != null)
			{
				calculator.IsDirty = true;
			}
			mCostItemPlug.SetPlugAmount(categoryIndex, newValue, isDisplayValue);
			mCostItemPlug.RefreshBillingInfo();
		}

		public void SetPlugBillingRate(BillingInfoDrivers driver, double unitValue)
		{
			if (CostItemPlug == null)
			{
				mCostItemPlug = CreateCostItemPlug(mJob, this);
			}

			mCostItemPlug.SetBillingInfo(driver, unitValue);
		}

		/// <summary>
		/// Sets the Plug amounts for all calculation categories at once.
		/// </summary>
		/// <param name="values">The new values for the Plugs for all categories.</param>
		public void SetPluggedValues(double[] values)
		{
			SetPluggedValues(values, false);
		}

		public void SetPluggedValues(double[] values, bool isDisplayValue)
		{
			if (CostItemPlug == null)
			{
				mCostItemPlug = CreateCostItemPlug(mJob, this);
			}

			CostCalculator calculator = mCostCalculators[CostSourceFactory.GetFactory().GetPlugCostSource(mJob)];
			if (calculator != null)
			{
				calculator.IsDirty = true;
			}
			mCostItemPlug.SetPlugAmounts(values, isDisplayValue);
			mCostItemPlug.RefreshBillingInfo();
		}

		private static CostItemPlug CreateCostItemPlug(Job job, CostItem costItem)
		{
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				// Creation runs only on the business object thread. Other threads forward the
				// request there. An existing plug is reused rather than duplicated.
				return costItem.CostItemPlug ?? CostItemPlugFactory.GetFactory().CreateCostItemPlug(costItem.JobAttachedTo, costItem);
			}

			return (CostItemPlug)(BusinessObjectFactory.RequestWork(new[] { job }, typeof(CostItem), "CreateCostItemPlug", true, job, costItem));
		}

		/// <summary>
		/// Returns the displayed Plugged value for a calculation category.
		/// </summary>
		/// <param name="categoryIndex">The index of the calculation category.</param>
		/// <returns>The displayed value for that category.</returns>
		public double GetDisplayedPluggedValue(int categoryIndex)
		{
			if (CostItemPlug == null)
			{
				return 0;
			}

			return CostItemPlug.GetDisplayedPlugValue(categoryIndex);
		}

		private Employment [] EmploymentsArray
		{
			get
			{
				if (IsDeleted)
				{
					return new Employment[0];
				}
				return EmploymentFactory.GetFactory().GetEmployments(mJob,this);
			}
		}

		#region Snapshots

		public override bool UseSnapshots
		{
			get
			{
				return true;
			}
		}

		protected override void StoreSnapshotEx(Guid snapshotId)
		{
			base.StoreSnapshotEx(snapshotId);

			foreach (Employment employment in EmploymentsArray)
			{
				employment.StoreSnapshot(snapshotId);
			}

			if ((CostItemPlug != null) || (Adjustment != null))
			{
				Snapshot snapshot = (Snapshot) Snapshots[snapshotId];
				// Slot 0 holds the plug snapshot and slot 1 the adjustment snapshot. Either slot
				// may stay null, and RestoreSnapshotEx relies on this layout.
				snapshot.mExtraInfo = new Snapshot[2];

				if (CostItemPlug != null)
				{
					CostItemPlug.StoreSnapshot(snapshotId);
					((Snapshot[]) snapshot.mExtraInfo)[0] = (Snapshot) CostItemPlug.Snapshots[snapshotId];
				}

				if (Adjustment != null)
				{
					Adjustment.StoreSnapshot(snapshotId);
					((Snapshot[]) snapshot.mExtraInfo)[1] = (Snapshot) Adjustment.Snapshots[snapshotId];
				}
			}
		}

		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			using (new BatchHelper(mJob, EmploymentFactory.GetFactory(),
				CostItemPlugFactory.GetFactory(), CostItemAdjustmentFactory.GetFactory()))
			{
				Snapshot mainSnapshot = (Snapshot) Snapshots[snapshotId];

				base.RestoreSnapshotEx(snapshotId);

				foreach (Employment employment in EmploymentsArray)
				{
					employment.RestoreSnapshot(snapshotId);
				}

				// Hours that the base restore left at zero are reapplied from the stored column
				// values through SetHours.
				if (CanHaveHours && this.Hours == 0)
				{
					double? hours = ((object[])mainSnapshot.mColumnValues)[(int)mFactory.mColumnValueIndices["Hours"]] as double?;
					if (hours.HasValue && hours != 0)
					{
						SetHours(hours.Value);
					}
				}

				Snapshot[] extraInfo = mainSnapshot.mExtraInfo as Snapshot[];
				// When the snapshot holds no plug, any plug added since the snapshot was taken is
				// deleted, so the restored item matches its stored state.
				if (extraInfo == null || extraInfo.Length < 2 || extraInfo[0] == null)
				{
					// No plug inserted yet.
					DeletePlug();
				}
				else
				{
					if (CostItemPlug == null)
					{
						CreateCostItemPlug(mJob, this);
					}

					CostItemPlug.RestoreSnapshot(snapshotId, extraInfo[0]);
				}

				// The same rule applies to the adjustment: it is deleted when the snapshot has
				// none, and otherwise initialised and then restored.
				if (extraInfo == null || extraInfo.Length < 2 || extraInfo[1] == null)
				{
					if (Adjustment != null)
					{
						Adjustment.Delete(this);
						mAdjustment = null;
					}
				}
				else
				{
					InitAdjustments();

					Adjustment.RestoreSnapshot(snapshotId, extraInfo[1]);
				}

				SetCostsDirty();
			}
		}

		public override void RemoveSnapshot(Guid snapshotId)
		{
			base.RemoveSnapshot(snapshotId);

			foreach (Employment employment in EmploymentsArray)
			{
				employment.RemoveSnapshot(snapshotId);
			}

			if (CostItemPlug != null)
			{
				CostItemPlug.RemoveSnapshot(snapshotId);
			}
		}

		#endregion // Snapshots

		internal void DeletePlug()
		{
			if (CostItemPlug != null)
			{
				CostItemPlug.Delete(this);
				mCostItemPlug = null;
			}
		}

		internal void DeleteAdjustment()
		{
			if (Adjustment != null)
			{
				Adjustment.Delete(this);
				mAdjustment = null;
			}
		}
	}
}
