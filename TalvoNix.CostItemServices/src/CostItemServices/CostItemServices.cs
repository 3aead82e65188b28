/*
 * Holds part of the CostItem business object: its cost columns (unit, total, immediate), cost
 * source, quote group, pay item assignment, period-quantity flags, notes and user tag columns, all
 * read and written through the base column accessors. A manual unit or total cost edit on an
 * editable detail item is not stored as given; SetTotalCost works out new hours with
 * AdjustTotalCost's repeated rescaling and applies them through SetHours. Other cost writes set
 * the column directly and, for suspended items, may queue a warning on the GUI thread. Cost source
 * and pay item changes run inside BatchHelper scopes and spread to children, employments, plugs
 * and earnings.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem,
		IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, Parametric.ICostItemAssemblyComponent, Parametric.ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		#region Business object overrides

		#region ShowSuspendedCostChangedWarning

		/// <summary>
		/// Queues at most one suspended-cost warning per column change request, and only for a user
		/// edit from the local client that has not yet recorded the "ChangingSuspendedCostItem"
		/// response.
		/// </summary>
		private void ShowSuspendedCostChangedWarning()
		{
			// The flag is set once the UI call is queued and cleared by
			// ShowSuspendedCostChangedWarningUi, so repeat calls before the dialog runs add
			// nothing.
			if (mIsShowSuspendedCostChangedWarningInvoked)
				return;

			if (!UIHelper.IsUserInteractionAllowed || !BusinessObjectRequestProcessor.IsCurrentRequestFromLocalClient || BusinessObjectRequestProcessor.CurrentColumnChangeRequest == null ||
				BusinessObjectFactory.GetUserResponse("ChangingSuspendedCostItem") != null)
				 return;

			// Disconnected, allocated or allocation-distribution items, and items with a current
			// allocation assignment, never raise the warning.
			if (IsDisconnected || IsAllocated || IsAllocationDistribution || CurrentAllocationAssignment != null)
				return;

			// A dependent item warns only when the request's changed object is this very item, not
			// when it is recalculated as a side effect of another item's edit.
			if (this is DependentCostItemBase)
			{
				if (BusinessObjectRequestProcessor.CurrentColumnChangeInfo == null ||
					!ReferenceEquals(BusinessObjectRequestProcessor.CurrentColumnChangeRequest.GetBusinessObject(BusinessObjectRequestProcessor.CurrentColumnChangeInfo), this))
				{
					return;
				}
			}

			// For bond and business tax items, toggling IsSuspendedByUser on the item itself is
			// not treated as a cost change to warn about.
			if (this is BondCostItem || this is BusinessTaxCostItem)
			{
				if (BusinessObjectRequestProcessor.CurrentColumnChangeInfo != null &&
					BusinessObjectRequestProcessor.CurrentColumnChangeRequest?.mColumnName == "IsSuspendedByUser" &&
					ReferenceEquals(BusinessObjectRequestProcessor.CurrentColumnChangeRequest.GetBusinessObject(BusinessObjectRequestProcessor.CurrentColumnChangeInfo), this))
				{
					return;
				}
			}

			// Recording the response on the request makes later cost items touched by the same
			// request fail the check above, so one edit shows one dialog.
			BusinessObjectFactory.CurrentColumnChangeRequest.SetUserResponse("ChangingSuspendedCostItem", true);

			// BeginInvoke runs the dialog later on the GUI thread, so the current change finishes
			// without waiting for the user.
			GuiThreadInvoker.BeginInvoke(new Action(ShowSuspendedCostChangedWarningUi));

			mIsShowSuspendedCostChangedWarningInvoked = true;
		}

		private void ShowSuspendedCostChangedWarningUi()
		{
			BusinessObjectManager.Instance.GetConfirmationFromUser(SuspendedTotalCostChangedResponseCode, UIContent.CostItemSuspendedTotalCostEntered, this, true, true, true);
			mIsShowSuspendedCostChangedWarningInvoked = false;
		}
		#endregion

		#region HasCostsIncludingSuspended

		/// <summary>
		/// True when this item has a nonzero stored unit cost or any employment with a nonzero
		/// employed quantity; otherwise it asks each child, depth first, and returns false for a
		/// leaf with neither.
		/// </summary>
		public bool HasCostsIncludingSuspended()
		{
			if (!IsZero(UnitCost.StoredValue) ||
			    HasEmployments && Employments.Cast<Employment>().Any(e => !IsZero(e.EmployedQuantity)))
			{
				return true;
			}

			return Children.Cast<CostItem>().Any(c => c.HasCostsIncludingSuspended());
		}

		#endregion

		#region  CalculateTotalCostChanges
		/// <summary>
		/// Rescales hours over and over until the recomputed cost is within 0.001 of the target,
		/// and returns the new hours, or 0 when no usable value is found. Example: hours 10,
		/// current 1000, target 1200 gives percentChange 0.2 and hours 12; the employments' costs
		/// at 12 hours become the new current cost for the next pass.
		/// </summary>
		protected internal double AdjustTotalCost(double hours, double currentTotalCost, double targetTotalCost)
		{
			ArrayList employments = Employments;

			double[] costsArray = null;
			// Amount on which each employment's payhours are based,
			double[] employedUnits = null;

			int iterations = 0;
			// The cutoff scales with small inputs: 10 hours gives 0.01, while 0.5 hours gives
			// 0.005.
			double minHourThreshold = hours >= 1 ? 0.01 : 0.01 * hours;
			while (hours > 0 && iterations < 100)
			{
				// Hours that shrink below the cutoff are treated as unreachable and the method
				// returns 0.
				if (hours < minHourThreshold)
				{
					hours = 0;
					break;
				}

				if (Math.Abs(targetTotalCost - currentTotalCost) < .001)
					break;

				double percentChange = (targetTotalCost - currentTotalCost) / currentTotalCost;

				hours *= 1 + percentChange;

				// The costs array is reset on every pass, because each pass adds up all employment
				// contributions again from nothing.
				CostCategoryManager.InitializeCostsArray(ref costsArray);
				if (iterations == 0)
				{
					// employedUnits is made once; fixed-unit employments fill it only on the first
					// pass and keep that value, while duration and maintenance-labor entries are
					// rewritten on every pass from the new hours.
					employedUnits = new double[employments.Count];
				}
				for (int i = 0; i < employments.Count; i++)
				{
					Employment employment = (Employment)employments[i];
					// For mlres, the employed units need to be based on the units of the associated resource and the
					// hours for this cost item. (Since every child mlre the parent mla points to has its own hours and calc.)
					if (employment is MaintenanceLaborResourceEmployment)
					{
						// For the purpose of calculating the total cost, we need to get proportional amount of time spent based on the aggregate employed quantities 
						// of the child items pointed by the mla. Note, all members of the mla will have the same employed quantity.
						employedUnits[i] = employment.Quantity.StoredValue;

						// The maintenance-labor share is spread by the assembly's summed member
						// quantities. Example: hours 8, factor 0.5 and summed quantity 4 give 1
						// hour each; times a parent quantity of 2 gives 2 units. A summed quantity
						// of 0 gives 0 units.
						MaintenanceLaborAssemblyEmployment mla = employment.Parent as MaintenanceLaborAssemblyEmployment;

						// assuming mla is not null.
						if (mla != null)
						{
							ResourceEmployment parent = EmploymentFactory.GetFactory().GetBusinessObject(mJob, mla.OwnerEmploymentUID) as ResourceEmployment;

							if (parent != null)
							{
								double aggregateEmployedQty = mla.MemberEmployments.OfType<MaintenanceLaborResourceEmployment>().Select(mlre => mlre.Quantity.Value).Sum();

								double aggregateHours = aggregateEmployedQty == 0 ? 0 : (hours * parent.Resource.MaintenanceManHourFactor) / aggregateEmployedQty;

								employedUnits[i] = aggregateHours * parent.Quantity.Value;
							}
						}
					}
					else if (employment.CostDriver.IsDuration)
					{
						// Duration-driven units follow hours linearly, scaled by quantity, the
						// composite man-hour factor, pay-hours ratio and productivity.
						employedUnits[i] = employment.Quantity.StoredValue * hours * ManHourFactorComposite * employment.PayHoursRatio * employment.ProductivityFactor;
					}
					else if (iterations == 0)
					{
						// Use the regular hours.
						if (employment.IsHourly)
						{
							employedUnits[i] = employment.ActualPayHours;
						}
						else
						{
							employedUnits[i] = employment.Quantity.StoredValue;
						}
					}
				}
					// Each employment adds its cost into costsArray by category using the units
					// worked out above.
					for (int i = 0; i < employments.Count; i++)
					{
						((Employment)employments[i]).GetCostContribution(costsArray, employedUnits[i]);
					}

					var categories = CostCategoryManager.CostCategories;
					double roundedCost = 0;
					// Only child category slots are added up, plus per-category adjustment amounts
					// when the item has adjustments, so the compared total matches how the item's
					// cost is built.
					if (HasAdjustments)
					{
						double[] adjustments = GetAdjustmentAmounts(costsArray);
						foreach (int childCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
						{
							roundedCost += costsArray[childCategoryIndex] + adjustments[childCategoryIndex];
						}
					}
					else
					{
						foreach (int childCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
						{
							roundedCost += costsArray[childCategoryIndex];
						}
					}

				// Re-do this calc again with the revised hours.
				currentTotalCost = roundedCost;
				iterations++;
			}
			// Failing to converge within 100 passes is reported as 0 hours, the same as the cutoff
			// case.
			if (iterations >= 100)
				hours = 0;

			return hours;
		}
		#endregion
		#endregion

		#region IsConvertCurrencyValueRequired

		/// <summary>
		/// Cost item columns never take the base class's currency conversion; false is returned for
		/// every column and provider.
		/// </summary>
		protected override bool IsConvertCurrencyValueRequiredInternal(ColumnInfo info, BusinessObject currencyProvider)
		{
			return false;
		}
		#endregion

		#region UnitCost

		[DatabaseColumn("UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 5, IsDisplayedInLookUpEdit = false,
			FieldFormat = TalvoNix.UserInterface.FieldFormat.Currency)]
		[ViewDependentColumn("UnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity UnitCost
		{
			get { return GetColumnUnitQuantity("UnitCost"); }
			// Assigning UnitCost is a manual edit; internal writes go through SetUnitCost with
			// manual false.
			set { SetUnitCost(value, true); }
		}

		public double DisplayedUnitCost
		{
			get { return UnitCost.DisplayValue; }
		}

		/// <summary>
		/// A manual unit cost becomes a total cost (unit times TakeOffQuantity, e.g. 5 times 100
		/// gives 500) and follows SetTotalCost's rules; a non-manual write stores the unit cost
		/// column as given.
		/// </summary>
		private void SetUnitCost(UnitQuantity newValue, bool manual)
		{
			if (manual)
			{
				SetTotalCost(newValue * this.TakeOffQuantity, manual);
			}
			else
				SetColumnValueDirect("UnitCost", newValue, true);
		}

		#endregion

		#region TotalCost

		[DatabaseColumn("TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 6,
			DecimalPrecision = TalvoNix.UserInterface.DecimalPrecision.CostSummary,
			FieldFormat = TalvoNix.UserInterface.FieldFormat.Currency,
			SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost
		{
			get
			{
				double returnVal = 0;

				// A deleted item returns the value cached in mTotalCost rather than reading its
				// column.
				if (IsDeleted)
				{
					returnVal = mTotalCost;
				}
				else
				{
					returnVal = GetColumnDouble("TotalCost");
				}

				return returnVal;
			}

			set { SetTotalCost(value, true); }
		}

		/// <summary>
		/// Cost editing that works through hours needs a detail cost source, a non-predefined item
		/// with immediate costs and nonzero hours, since AdjustTotalCost scales hours
		/// proportionally and returns 0 for zero hours.
		/// </summary>
		public bool CanEditUnitAndTotalCosts
		{
			get
			{
				return CostSource != null && CostSource.IsDetail && !IsPredefined && 
					HasImmediateCosts && CanHaveHours && Hours != 0;
			}
		}

		/// <summary>
		/// Manual edits on editable items change hours and let costs recalculate; all other writes
		/// store the total directly. HandleCostChanged is skipped on the hours path, where
		/// recalculation follows from SetCostsDirty.
		/// </summary>
		protected void SetTotalCost(double newValue, bool manual)
		{
			bool wasChangeApplied = true;
			if (manual && CanEditUnitAndTotalCosts)
			{
				wasChangeApplied = false;
				double currentTotalCost = TotalCost;
				double currentHours = Hours;

				double newHours = AdjustTotalCost(currentHours, currentTotalCost, newValue);
				// If the hours are zero to make the total cost zero, ignore. If greater than zero, make the change as is.
				if (newHours <= 0)
				{
					newHours = currentHours;
					if (UIHelper.IsUserInteractionAllowed)
					{
						ErrorHandler.Instance.ShowError(UIContent.WarningChangeFailed);
					}
				}

				// Hours and dirtied costs are applied in one employment batch.
				using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
				{
					if (newHours > 0)
					{
						SetHours(newHours, true);
					}

					SetCostsDirty();
				}

				// A custom undo entry restoring the previous hours is added only when the current
				// request is not itself an undo, so undoing does not record another undo.
				if (BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
				{
					mFactory.OnUndoCustomColumnChangeRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, UID, "Hours", Hours, currentHours);
				}
			}
			else
			{
				// SetColumnValueDirect returns whether the value changed; the follow-up marking
				// and warning happen only on a real change.
				if (SetColumnValueDirect("TotalCost", newValue, true))
				{
					SetDBECostsDirty();

					if (IsSuspended)
					{
						ShowSuspendedCostChangedWarning();
					}
				}
			}
			
			if (wasChangeApplied)
			{
				((CostItemFactory) mFactory).HandleCostChanged(mJob, this);
			}
		}

		#endregion

		#region ImmediateCost

		[DatabaseColumn("ImmediateCost", SqlDbType.Float, 8, IsReadOnly = true)]
		public double ImmediateCost
		{
			get
			{
				return GetColumnDouble("ImmediateCost");
			}

			set
			{
				SetColumnValueDirect("ImmediateCost", value);
			}
		}
		#endregion

		#region CostSourceUID

		[DatabaseColumn("CostSourceUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.CostSourceFactory",
			IsDisplayedInLookUpEdit = false, HumanReadableIndex = 23,
			EnablingProperty = "CanChangeCostSource")]
		public Guid CostSourceUID
		{
			get
			{
				return GetColumnGuid("CostSourceUID");
			}

			set
			{
				// The setter passes fromAward false, so a change to a quote source is only applied
				// when the previous source was a quote; each employment is then notified so its
				// LastChanged display refreshes.
				SetCostSourceUID(value, false);
				OnEmploymentsUpdated();
			}
		}

		private void OnEmploymentsUpdated()
		{
			foreach (Employment employment in Employments)
			{
				employment.OnBusinessObjectUpdated("LastChanged", employment.LastChanged);
			}
		}


		public bool CanChangeCostSource
		{
			get
			{
				// Items whose current source is a quote cannot change cost source; this is the
				// EnablingProperty named on CostSourceUID.
				if (CostSource?.IsQuote == true)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Switches the item's cost source inside one batch over pay items, cost items and
		/// resources, then refreshes children, plug and utilization counts.
		/// </summary>
		private void SetCostSourceUID(Guid newValue, bool fromAward)
		{
			using (new BatchHelper(mJob, PayItemFactory.GetFactory(), mFactory, ResourceFactory.GetFactory()))
			{
				var prevCostSourceUID = (Guid)GetColumnValue("CostSourceUID");
				var prevCostSource = CostSourceFactory.GetFactory().GetCostSource(mJob, prevCostSourceUID);
				var isPrevCostSourceQuote = prevCostSource?.IsQuote == true;

				var costSource = CostSourceFactory.GetFactory().GetCostSource(mJob, newValue);

				// Applied when called from an award, or when the new source exists and is either
				// not a quote or replaces a quote; otherwise the previous source and column value
				// are put back.
				var applyCostSourceUIDChange = fromAward || costSource != null && (!costSource.IsQuote || isPrevCostSourceQuote);

				// Suspension caches are marked dirty before the decision, so they are recomputed
				// whether or not the change is applied.
				SetIsSuspendedCachedValuesDirty(true);
				
				if (applyCostSourceUIDChange)
				{
					mCostSource = costSource;
					SetColumnValueDirect("CostSourceUID", ConvertGuid(newValue));
					SetCostsDirty();

					RecurseCalculateIsLeaf();
					CalculateAllocationSourceQuantityFromTarget();
				}
				else
				{
					mCostSource = prevCostSource;
					SetColumnValueDirect("CostSourceUID", ConvertGuid(prevCostSourceUID), true);
				}

				// Children refresh suspension and scheduling, which may depend on the parent's
				// source, and are marked cost-dirty with false passed.
				foreach (CostItem childItem in ChildCostItems)
				{
					childItem.UpdateIsSuspended();
					childItem.UpdateIsScheduled();

					childItem.SetCostsDirty(false);
				}

				// A plug source gets a plug created if missing; leaving a plug source deletes the
				// plug only when its value at index 0 is zero, so a nonzero plug value is kept.
				if (CostSource.IsPlug && CostItemPlug == null)
				{
					CreateCostItemPlug(mJob, this);
				}
				else if (!CostSource.IsPlug && CostItemPlug != null && CostItemPlug.GetPlugValue(0) == 0)
				{
					DeletePlug();
				}

				RecurseUpdateResourceUtilizationCount();
				UpdateDisplayedManAndEquipmentCount();
			}
		}

		/// <summary>
		/// Updates utilization counts for this item's employments and then recursively for each
		/// child; a batch is opened only when there is something to update.
		/// </summary>
		internal void RecurseUpdateResourceUtilizationCount()
		{
			ArrayList employments = Employments;
			CostItem[] children = ChildCostItems;

			if (employments.Count > 0 || children.Length > 0)
			{
				using (new BatchHelper(mJob, ResourceFactory.GetFactory()))
				{
					foreach (Employment employment in employments)
					{
						employment.UpdateResourceUtilizationCount();
					}

					foreach (CostItem item in ChildCostItems)
					{
						item.RecurseUpdateResourceUtilizationCount();
					}
				}
			}
		}
		#endregion

		#region public Guid QuoteGroupUID

		[DatabaseColumn("QuoteGroupUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.QuoteGroupTagFactory",
			IsDisplayedInLookUpEdit = false, HumanReadableIndex = 24,
			OverrideFixed = false)]
		public Guid QuoteGroupUID
		{
			get
			{
				return GetColumnGuid(mQuoteGroupUIDColumnIndex);
			}
			// On a real change, tag utilization moves from the old quote group to the new one.
			set
			{
				Guid oldQuoteGroupUID = QuoteGroupUID;
				if (SetColumnValueDirect("QuoteGroupUID", ConvertGuid(value)))
				{
					QuoteGroupTagFactory.GetFactory().UpdateUtilization(mFactory, mJob, oldQuoteGroupUID, mJob, QuoteGroupUID);
				}
			}
		}

		public QuoteGroupTag QuoteGroup
		{
			get
			{
				// An empty UID means no quote group and returns null without asking the factory.
				if (QuoteGroupUID.Equals(Guid.Empty))
				{
					return null;
				}
				else
				{
					return QuoteGroupTagFactory.GetFactory().GetQuoteGroupTag(mJob, QuoteGroupUID);
				}
			}
			set
			{
				if (value == null)
				{
					QuoteGroupUID = Guid.Empty;
				}
				else
				{
					QuoteGroupUID = value.UID;
				}
			}
		}
		#endregion

		#region HiddenSort

		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100)]
		public string HiddenSort
		{
			get
			{
				return (string)mCurrentColumnValues[mHiddenSortColumnIndex];
			}

			// A changed sort key triggers OnCanAllocateUpdated(false).
			set
			{
				if (SetColumnValueDirect("HiddenSort", value))
				{
					OnCanAllocateUpdated(false);
				}
			}
		}
		#endregion

		#region Notes

		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000, IsPlaceholder = true,
			HumanReadableIndex = 41, IsDisplayedInLookUpEdit = false, IsExcelLinkingAllowed = false)]
		public string Notes
		{
			get
			{
				return CostItemNotes.Text;
			}

			// The column stores the text read back from CostItemNotes after the assignment, not
			// the raw value passed in.
			set
			{
				CostItemNotes.Text = value;
				SetColumnValueDirect("Notes", CostItemNotes.Text);
			}
		}

		#endregion

		#region UsePeriodQuantities

		[DatabaseColumn("UsePeriodQuantities", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false)]
		public bool UsePeriodQuantities
		{
			get
			{
				return GetColumnBool("UsePeriodQuantities");
			}

			// After the flag changes, this item, its resource employments' cost curve fields and
			// all descendants are re-notified.
			set
			{
				SetColumnValueDirect("UsePeriodQuantities", value);

				RefreshUsePeriodQuantitiesEnabled();
			}
		}

		/// <summary>
		/// True when the parent whose schedule this item rolls up to uses period quantities.
		/// </summary>
		public bool GetIsUsingRolledUpPeriodQuantities()
		{
			CostItem parent = GetParentScheduleRolledUpTo();

			return parent != null && parent.UsePeriodQuantities;
		}

		public bool IsUsingCostItemPeriods
		{
			get { return UsePeriodQuantities || GetIsUsingRolledUpPeriodQuantities(); }
		}

		/// <summary>
		/// A non-leaf item can hold period quantities only when its schedule rolls up; a leaf can
		/// unless a rolled-up parent already uses them.
		/// </summary>
		public bool GetCanHavePeriodQuantities()
		{
			return (!IsLeaf && IsScheduleRolledUp) || (IsLeaf && !GetIsUsingRolledUpPeriodQuantities());
		}

		public void RefreshUsePeriodQuantitiesEnabled()
		{
			OnBusinessObjectUpdated("UsePeriodQuantities", UsePeriodQuantities, UsePeriodQuantities, true);

			foreach (ResourceEmployment emp in Employments.OfType<ResourceEmployment>())
			{
				emp.OnBusinessObjectUpdated("CostCurveUID", emp.CostCurveUID);
			}

			foreach (CostItem child in ChildCostItems)
			{
				child.RefreshUsePeriodQuantitiesEnabled();
			}
		}
		#endregion

		#region PeriodQuantityText

		[DatabaseColumn("PeriodQuantityText", SqlDbType.NVarChar, Int32.MaxValue, IsDisplayedInLookUpEdit = false)]
		public string PeriodQuantityText
		{
			get
			{
				return GetColumnString("PeriodQuantityText");
			}

			set
			{
				SetColumnValueDirect("PeriodQuantityText", value);
			}
		}

		#endregion

		#region PayItem
		
		#region CanBeReassignedToPayItem

		/// <summary>
		/// Reassignment needs unlocked pay items, a CBS non-job item, and a level-one ancestor that
		/// is either this item or has allocation disabled.
		/// </summary>
		public bool CanBeReassignedToPayItem => !mJob.PayItemLocked && IsCBSItem && !IsJobItem &&
		                                        GetLevelOneParentCostItem() is CostItem costItem &&
		                                        (ReferenceEquals(costItem, this) || !costItem.IsAllocationEnabled);

		/// <summary>
		/// Level one means directly under the root, whose Parent is null.
		/// </summary>
		public bool IsLevelOne => Parent != null && Parent.Parent == null;

		public void AssignToPayItem(PayItem payItem, bool createdByThisPayItem)
		{
			AssignToPayItem(payItem.UID, createdByThisPayItem, false);
		}

		/// <summary>
		/// Assigns the pay item UID, with Guid.Empty clearing it, and in one batch updates the
		/// creator UID, the quantity driver, display columns and earnings on both the new and old
		/// pay items.
		/// </summary>
		private void AssignToPayItem(Guid payItemUID, bool createdByThisPayItem, bool showMessage, bool keepPayItemCreatorUID = false)
		{
			using (new BatchHelper(mJob, mFactory, PayItemFactory.GetFactory()))
			{
				// Assigning any real pay item turns allocation off first.
				if (!Guid.Empty.Equals(payItemUID) && IsAllocationEnabled)
				{
					IsAllocationEnabled = false;
				}

				PayItem oldPayItem = PayItem;
				bool changed = false;

				if (SetColumnValueDirect("PayItemUID", ConvertGuid(payItemUID)))
				{
					// The cached pay item is cleared so the PayItem getter loads the new one;
					// suspension and subject items are then refreshed.
					mPayItem = null;
					
					UpdateIsSuspended();
					
					changed = true;

					FactoryLoadSubjectItems();
				}

				// The creator UID marks which pay item created this item; it is cleared on other
				// assignments unless keepPayItemCreatorUID asks to keep it.
				if (createdByThisPayItem)
				{
					SetColumnValueDirect("PayItemCreatorUID", ConvertGuid(payItemUID));
				}
				else if (!keepPayItemCreatorUID)
				{
					SetColumnValueDirect("PayItemCreatorUID", Guid.Empty);
				}

				// A quantity driver the new assignment does not allow is replaced by the default,
				// which also counts as a change.
				if (!CanHaveQuantityDriver(QuantityDriver))
				{
					QuantityDriver newQuantityDriver = GetDefaultQuantityDriver();
					if (SetColumnValueDirect("QuantityDriverUID", ConvertGuid(newQuantityDriver.UID)))
					{
						changed = true;
						mQuantityDriver = null;
					}
				}

				OnBusinessObjectUpdated("PayItemLineNumber", PayItemLineNumber);
				OnBusinessObjectUpdated("PayItemDescription", PayItemDescription);

				if (changed)
				{
					SetPayQuantity();

					// Show this message when we are setting a new pay item or when a pay quantity is set but we are using a not default earnings rule
					if (PayItem != null)
					{
						// A pay item with non-default earnings rules zeroes revenue percent on the
						// immediate children (false) and on this item (true), and shows bubble
						// help if interaction is allowed; imports skip this.
						if (!PayItem.UseDefaultEarningsRules && !JobFactory.GetFactory().IsImporting)
						{
							if (UIHelper.IsUserInteractionAllowed)
							{
								BubbleHelp.Show("PayItemNotUsingDefaultEarningsRules",
									UIContent.CostItemAssignedToPayItemNotUsingDefaultEarningsRules);
							}

							foreach (CostItem childItem in Children)
							{
								childItem.SetRevenuePercent(0, false);
							}

							SetRevenuePercent(0, true);
						}

						PayItem.RequestEarningsCalculation();
					}

					if (oldPayItem != null)
					{
						oldPayItem.RequestEarningsCalculation();
					}
				}
			}
		}

		/// <summary>
		/// Children whose PayItemCreatorUID is set keep their own assignment and stop the descent
		/// into their subtree.
		/// </summary>
		public void AssignToPayItemRecursively(Guid payItemUID, bool createdByThisPayItem)
		{
			AssignToPayItem(payItemUID, createdByThisPayItem, false);

			foreach (CostItem item in ChildCostItems)
			{
				if (item.PayItemCreatorUID == Guid.Empty)
					item.AssignToPayItemRecursively(payItemUID, false);
			}
		}

		internal void ClearPayItemAssignment(bool keepPayItemCreatorUID = false)
		{
			AssignToPayItem(Guid.Empty, false, false, keepPayItemCreatorUID);
		}

		public bool HasPayItemAssignment
		{
			get { return PayItem != null; }
		}

		/// <summary>
		/// Lazily loads and caches the pay item; the setter goes through PayItemUID and so through
		/// AssignToPayItem.
		/// </summary>
		public PayItem PayItem
		{
			get
			{
				if (mPayItem == null && PayItemUID != Guid.Empty)
				{
					mPayItem = PayItemFactory.GetFactory().GetPayItem(mJob, PayItemUID);
				}

				return mPayItem;
			}
			set
			{
				if (value == null)
				{
					PayItemUID = Guid.Empty;
				}
				else
				{
					PayItemUID = value.UID;
				}

				mPayItem = null;
			}
		}
		#endregion

		#region PayItemUID

		[DatabaseColumn("PayItemUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.PayItemServices.PayItemFactory", IsMainRelation = true,
			IsDisplayedInLookUpEdit = false, HumanReadableIndex = 25,
			EnablingProperty = "CanBeReassignedToPayItem", PickRegisterImageName = "Payitems.svg",
			IsPickSettingColumnValue = true)]
		public Guid PayItemUID
		{
			get
			{
				return GetColumnGuid("PayItemUID");
			}

			set
			{
				AssignToPayItem(value, false, true);
			}
		}
		#endregion

		#region PayItemPositionCode

		/// <summary>
		/// Not a database column; null when no pay item is assigned, like the line number and
		/// description below.
		/// </summary>
		[DatabaseColumn("PayItemPositionCode", SqlDbType.VarChar, 100, IsDisplayedInLookUpEdit = false,
			HumanReadableIndex = 25.3f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string PayItemPositionCode
		{
			get
			{
				return PayItem?.PositionCode;
			}
		}
		#endregion

		#region PayItemLineNumber
		[DatabaseColumn("PayItemLineNumber", SqlDbType.VarChar, 100, IsDisplayedInLookUpEdit = false,
			HumanReadableIndex = 25.5f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string PayItemLineNumber
		{
			get
			{
				return PayItem?.LineID;
			}
		}
		#endregion

		#region PayItemDescription

		[DatabaseColumn("PayItemDescription", SqlDbType.NVarChar, 5000, HumanReadableIndex = 25.7f, 
			IsReadOnly = true, IsDatabaseColumn = false, UseMemoEditor = false, IsDisplayedInLookUpEdit = false)]
		public string PayItemDescription
		{
			get
			{
				return PayItem?.Description;
			}
		}
		#endregion

		#region PayItemCreatorUID

		[DatabaseColumn("PayItemCreatorUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid PayItemCreatorUID
		{
			get
			{
				return GetColumnGuid("PayItemCreatorUID");
			}

			set
			{
				SetColumnValueDirect("PayItemCreatorUID", ConvertGuid(value));
			}
		}
		#endregion

		#region IsOwnedByPayItem
		/// <summary>
		/// Requires locked pay items and the assigned pay item's UID equal to the creator UID; with
		/// no pay item the comparison is false.
		/// </summary>
		public bool IsOwnedByPayItem
		{
			get
			{
				return mJob.PayItemLocked && PayItem?.UID == PayItemCreatorUID;
			}
		}
		#endregion
		#endregion

		#region FieldTagArray
		#region UserTag1UID
		/// <summary>
		/// Each of the eleven user tag columns stores a tag UID resolved through UserTagFactory and
		/// passes written values through ConvertGuid.
		/// </summary>
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.01f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag1UID
		{
			get
			{
				return GetColumnGuid("UserTag1UID");
			}

			set
			{
				SetColumnValueDirect("UserTag1UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag2UID
		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.02f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag2UID
		{
			get
			{
				return GetColumnGuid("UserTag2UID");
			}

			set
			{
				SetColumnValueDirect("UserTag2UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag3UID
		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.03f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag3UID
		{
			get
			{
				return GetColumnGuid("UserTag3UID");
			}

			set
			{
				SetColumnValueDirect("UserTag3UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag4UID
		[DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.04f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag4UID
		{
			get
			{
				return GetColumnGuid("UserTag4UID");
			}

			set
			{
				SetColumnValueDirect("UserTag4UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag5UID
		[DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.05f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag5UID
		{
			get
			{
				return GetColumnGuid("UserTag5UID");
			}

			set
			{
				SetColumnValueDirect("UserTag5UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag6UID
		[DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.06f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag6UID
		{
			get
			{
				return GetColumnGuid("UserTag6UID");
			}

			set
			{
				SetColumnValueDirect("UserTag6UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag7UID
		[DatabaseColumn("UserTag7UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.07f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag7UID
		{
			get
			{
				return GetColumnGuid("UserTag7UID");
			}

			set
			{
				SetColumnValueDirect("UserTag7UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag8UID
		[DatabaseColumn("UserTag8UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.08f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag8UID
		{
			get
			{
				return GetColumnGuid("UserTag8UID");
			}

			set
			{
				SetColumnValueDirect("UserTag8UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag9UID
		[DatabaseColumn("UserTag9UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.09f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag9UID
		{
			get
			{
				return GetColumnGuid("UserTag9UID");
			}

			set
			{
				SetColumnValueDirect("UserTag9UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag10UID
		[DatabaseColumn("UserTag10UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.1f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag10UID
		{
			get
			{
				return GetColumnGuid("UserTag10UID");
			}

			set
			{
				SetColumnValueDirect("UserTag10UID", ConvertGuid(value));
			}
		}
		#endregion

		#region UserTag11UID
		[DatabaseColumn("UserTag11UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.11f, IsDisplayedInLookUpEdit = false)]
		public Guid UserTag11UID
		{
			get
			{
				return GetColumnGuid("UserTag11UID");
			}

			set
			{
				SetColumnValueDirect("UserTag11UID", ConvertGuid(value));
			}
		}
		#endregion
		#endregion
	}
}
