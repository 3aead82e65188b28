/*
 * Keeps one budget line that is linked to a pay item or to a pay item candidate. Setting a
 * non-empty UID for either link clears the other, so at most one is linked at a time. Original
 * quantities and price are stored when the item is built. Current values are worked out from them:
 * GetChangeValues adds the deltas of the selected contract change details to the originals, and
 * Calculate normalizes, validates and writes the result into the current columns. When a status
 * change alters those values, Calculate also pushes them back onto the linked item. Most displayed
 * columns are not stored but read through CurrentPayItem, and RequestCalculation defers the work
 * to the factory while a batch operation runs.
 */
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TalvoNix.PayItemServices.Budget
{
    /// <summary>
    /// Business object whose columns all report read-only, so values change only through the
    /// constructors, the link setters and Calculate, never through direct input.
    /// </summary>
    [Serializable]
    public class PayItemBudgetItem : BusinessObject
    {
        #region Constructires

        protected internal PayItemBudgetItem() : base() { }

        /// <summary>
        /// Rebuilds an item from stored column values; once the base has filled the columns, the
        /// resolved pay item gets this UID as its BudgetItemUID so it points back here. Nothing is
        /// written when PayItemUID resolves to nothing or to a deleted item, because PayItem then
        /// returns null.
        /// </summary>
        protected internal PayItemBudgetItem(Job job, object[] columnValues, PayItemBudgetItemFactory factory)
            : base(job, columnValues, factory)
        {
            if (PayItem != null)
            {
                PayItem.BudgetItemUID = UID;
            }
        }

        /// <summary>
        /// Builds a budget item for an existing pay item. For an original item, original and
        /// current columns are both seeded from the pay item's original pay and forecast quantities
        /// and its total price, so current equals original until change details are added. For a
        /// non-original item the quantity and price columns are not assigned here.
        /// </summary>
        public PayItemBudgetItem(Job job, PayItem payItem, bool isOriginal, PayItemBudgetItemFactory factory) 
            : base(job, factory)
        {
            IsOriginal = isOriginal;

            // Going through the setter clears any candidate link and raises the IsPending update,
            // since the UID is non-empty.
            PayItemUID = payItem.UID;

            if (isOriginal)
            {
                OriginalQuantity = new Quantity(this, payItem.OriginalPayQuantity);
                OriginalTakeOffQuantity = new Quantity(this, payItem.OriginalForecastQuantity);
                OriginalTotalPrice = payItem.TotalPrice;
                CurrentQuantity = new Quantity(this, payItem.OriginalPayQuantity);
                CurrentTakeOffQuantity = new Quantity(this, payItem.OriginalForecastQuantity);
                CurrentTotalPrice = payItem.TotalPrice;
            }

            payItem.BudgetItemUID = UID; // Get it filled do not save since we have save it already an instant ago, just hyperlink it first, then quantities might get linked upon further saving
            payItem.mAreQuantitiesLinked = false; // avoid recalculation of FBQ with FBI if item is from budget item but not from report or view
        }

        /// <summary>
        /// Builds a non-original item for a candidate with every original and current quantity and
        /// price at zero; the candidate gets this UID as its back-link.
        /// </summary>
        public PayItemBudgetItem(Job job, PayItemCandidate payItemCandidate, PayItemBudgetItemFactory factory)
            :base(job, factory)
        {
            IsOriginal = false;

            // The setter clears any pay item link because the candidate UID is non-empty.
            PayItemCandidateUID = payItemCandidate.UID;

            OriginalQuantity = ZeroQuantityObject;
            OriginalTakeOffQuantity = ZeroQuantityObject;
            OriginalTotalPrice = 0;

            CurrentQuantity = ZeroQuantityObject;
            CurrentTakeOffQuantity = ZeroQuantityObject;
            CurrentTotalPrice = 0;

            payItemCandidate.BudgetItemUID = UID;
        }

        #endregion //Constructires

        #region Fiels

        /// <summary>
        /// Cached pay item; the PayItem getter reloads it whenever its UID no longer equals
        /// PayItemUID and drops it when deleted.
        /// </summary>
        private PayItem mPayItem;
        private PayItemCandidate mPayItemCandidate;
        /// <summary>
        /// True from the moment a calculation is requested until Calculate starts;
        /// RequestCalculation uses it to queue only once while a batch operation runs.
        /// </summary>
        private bool mIsCalculationRequested;
        
        #endregion //Fiels

        #region Properties

        /// <summary>
        /// Link to the pay item. The setter acts only when SetColumnValueDirect reports a real
        /// change and the new value is non-empty: it then clears the candidate link and raises
        /// IsPending, which is read through CurrentPayItem. Clearing the candidate sets its UID to
        /// Guid.Empty, so the candidate setter does not come back here. Setting Guid.Empty leaves
        /// any candidate link in place.
        /// </summary>
        [DatabaseColumn(nameof(PayItemUID), SqlDbType.UniqueIdentifier, NativeForeignKey.WIDTH, IsUnique = true, IsOwner = true, IsNullAllowed = true, FactoryName = PayItemFactory.ASSEMBLY_AND_CLASS_NAME)]
        public Guid PayItemUID
        {
            get { return GetColumnGuid(); }
            set
            {
                if( SetColumnValueDirect(nameof(PayItemUID), value) )
				{
                    if (!Guid.Empty.Equals(PayItemUID))
                    {
                        PayItemCandidate = null;
                        OnBusinessObjectUpdated(nameof(IsPending), IsPending);
                    }
				}
            }
        }

        /// <summary>
        /// Link to the candidate, mirroring PayItemUID: a changed, non-empty value clears the pay
        /// item link and raises IsPending; Guid.Empty leaves the pay item link alone.
        /// </summary>
        [DatabaseColumn(nameof(PayItemCandidateUID), SqlDbType.UniqueIdentifier, NativeForeignKey.WIDTH, IsUnique = true, IsOwner = true, IsNullAllowed = true, FactoryName = PayItemCandidateFactory.ASSEMBLY_AND_CLASS_NAME)]
        public Guid PayItemCandidateUID
        {
            get { return GetColumnGuid(); }
            set
            {
                if( SetColumnValueDirect(nameof(PayItemCandidateUID), value) )
				{
                    if (!Guid.Empty.Equals(PayItemCandidateUID))
                    {
                        PayItem = null;
                        OnBusinessObjectUpdated(nameof(IsPending), IsPending);
                    }
				}
            }
        }

        [DatabaseColumn(nameof(IsOriginal), SqlDbType.Bit, 1)]
        public bool IsOriginal
        {
            get { return GetColumnBool(); }
            set { SetColumnValueDirect(nameof(IsOriginal), value); }
        }

        /// <summary>
        /// The getter always reads the unit from the current pay item or candidate and returns
        /// Guid.Empty when neither is linked; a value passed to the setter goes to the base but is
        /// not what the getter returns.
        /// </summary>
        [DatabaseColumn(nameof(UnitOfMeasureUID), SqlDbType.UniqueIdentifier, NativeForeignKey.WIDTH, IsNullAllowed = false, FactoryName = UnitConversionServices.UnitOfMeasureFactory.ASSEMBLY_AND_CLASS_NAME, IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 7, IsUnitOfMeasureColumn = true)]
        public override Guid UnitOfMeasureUID
        {
            get
            {
                if (CurrentPayItem == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return CurrentPayItem.UnitOfMeasureUID;
                }
            }
            set
            {
                base.UnitOfMeasureUID = value;
            }
        }

        /// <summary>
        /// Read from the current pay item or candidate like UnitOfMeasureUID, Guid.Empty when
        /// unlinked.
        /// </summary>
        [DatabaseColumn(nameof(AlternateUnitOfMeasureUID), SqlDbType.UniqueIdentifier, NativeForeignKey.WIDTH, FactoryName = UnitConversionServices.UnitOfMeasureFactory.ASSEMBLY_AND_CLASS_NAME, IsReadOnly = true, IsDatabaseColumn = false)]
        public override Guid AlternateUnitOfMeasureUID
        {
            get
            {
                if (CurrentPayItem == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return CurrentPayItem.AlternateUnitOfMeasureUID;
                }
            }
            set
            {
                base.AlternateUnitOfMeasureUID = value;
            }
        }

        /// <summary>
        /// Currency follows the current pay item or candidate, Guid.Empty when unlinked; the
        /// setter's value is not returned by the getter.
        /// </summary>
        [DatabaseColumn(nameof(CurrencyUID), SqlDbType.UniqueIdentifier, NativeForeignKey.WIDTH, IsNullAllowed = false, FactoryName = UnitConversionServices.CurrencyFactory.ASSEMBLY_AND_CLASS_NAME, IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 3, IsCurrencyColumn = true)]
        public override Guid CurrencyUID
        {
            get
            {
                if (CurrentPayItem == null)
                {
                    return Guid.Empty;
                }
                else
                {
                    return CurrentPayItem.CurrencyUID;
                }
            }
            set
            {
                base.CurrencyUID = value;
            }
        }

        /// <summary>
        /// Stored starting quantity; GetChangeValues adds detail deltas to this value, not to
        /// CurrentQuantity.
        /// </summary>
        [DatabaseColumn(nameof(OriginalQuantity), SqlDbType.Float, NativeFloat.WIDTH, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn(nameof(OriginalQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity OriginalQuantity
        {
            get { return GetColumnQuantity(); }
            set { SetColumnValueDirect(nameof(OriginalQuantity), value); }
        }

        /// <summary>
        /// Stored starting take-off quantity that GetChangeValues uses as the base for take-off
        /// deltas.
        /// </summary>
        [DatabaseColumn(nameof(OriginalTakeOffQuantity), SqlDbType.Float, NativeFloat.WIDTH, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn(nameof(OriginalTakeOffQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity OriginalTakeOffQuantity
        {
            get { return GetColumnQuantity(); }
            set { SetColumnValueDirect(nameof(OriginalTakeOffQuantity), value); }
        }

        /// <summary>
        /// Stored starting total price; besides being the base for price deltas, it is the lower
        /// bound that IsTotalPriceValid compares against.
        /// </summary>
        [DatabaseColumn(nameof(OriginalTotalPrice), SqlDbType.Float, NativeFloat.WIDTH, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn(nameof(OriginalTotalPrice), ViewDependency.Currency)]
        public double OriginalTotalPrice
        {
            get { return GetColumnDouble(); }
            set { SetColumnValueDirect(nameof(OriginalTotalPrice), value); }
        }

        /// <summary>
        /// Result column written by Calculate from OriginalQuantity plus the included detail
        /// deltas.
        /// </summary>
        [DatabaseColumn(nameof(CurrentQuantity), SqlDbType.Float, NativeFloat.WIDTH, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn(nameof(CurrentQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity CurrentQuantity
        {
            get { return GetColumnQuantity(); }
            set { SetColumnValueDirect(nameof(CurrentQuantity), value); }
        }

        /// <summary>
        /// Written by Calculate only when at least one included detail changes the take-off
        /// quantity; otherwise its previous value stays.
        /// </summary>
        [DatabaseColumn(nameof(CurrentTakeOffQuantity), SqlDbType.Float, NativeFloat.WIDTH, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn(nameof(CurrentTakeOffQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity CurrentTakeOffQuantity
        {
            get { return GetColumnQuantity(); }
            set { SetColumnValueDirect(nameof(CurrentTakeOffQuantity), value); }
        }

        /// <summary>
        /// Result column written by Calculate from OriginalTotalPrice plus the included price
        /// deltas.
        /// </summary>
        [DatabaseColumn(nameof(CurrentTotalPrice), SqlDbType.Float, NativeFloat.WIDTH, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn(nameof(CurrentTotalPrice), ViewDependency.Currency)]
        public double CurrentTotalPrice
        {
            get { return GetColumnDouble(); }
            set { SetColumnValueDirect(nameof(CurrentTotalPrice), value); }
        }

        /// <summary>
        /// Returns true for every column and every input source.
        /// </summary>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            return true;
        }

        /// <summary>
        /// Resolves the pay item lazily from the factory and returns null for a deleted item, so
        /// callers never see a deleted pay item through this property. The setter drops the cache
        /// and then sets PayItemUID, so assigning null writes Guid.Empty and leaves the candidate
        /// link as it is.
        /// </summary>
        public PayItem PayItem
        {
            get 
            {
                if (mPayItem == null || !mPayItem.UID.Equals(PayItemUID))
                {
                    mPayItem = PayItemFactory.GetFactory().GetPayItem(mJob, PayItemUID);
                }

                if (mPayItem != null && mPayItem.IsDeleted)
                {
                    mPayItem = null;
                }

                return mPayItem;
            }
            set
            {
                mPayItem = null;
                PayItemUID = value != null ? value.UID : Guid.Empty;
            }
        }

        /// <summary>
        /// Same lazy lookup and deleted-as-null rule as PayItem, keyed on PayItemCandidateUID.
        /// </summary>
        public PayItemCandidate PayItemCandidate
        {
            get
            {
                if (mPayItemCandidate == null || !mPayItemCandidate.UID.Equals(PayItemCandidateUID))
                {
                    mPayItemCandidate = PayItemCandidateFactory.GetFactory().GetPayItemCandidate(mJob, PayItemCandidateUID);
                }

                if (mPayItemCandidate != null && mPayItemCandidate.IsDeleted)
                {
                    mPayItemCandidate = null;
                }

                return mPayItemCandidate;
            }
            set
            {
                mPayItemCandidate = null;
                PayItemCandidateUID = value != null ? value.UID : Guid.Empty;
            }
        }
        
        /// <summary>
        /// Prefers the pay item and falls back to the candidate; null when neither is linked or
        /// both resolve to deleted objects. Most displayed columns read through this.
        /// </summary>
        public IPayItem CurrentPayItem
        {
            get
            {
                IPayItem payItem = (IPayItem)PayItem;
                return payItem ?? (IPayItem)PayItemCandidate;
            }
        }

		/// <summary>
		/// Working set for one calculation: it starts from the item's original values,
		/// GetChangeValues adds detail deltas to it, and the validity checks and messages compare
		/// the result with the unchanged starting copy.
		/// </summary>
		[Serializable]
		public class ChangeValues
		{
			/// <summary>
			/// Copy taken in the constructor right after the original values are set, before any
			/// delta is added and before the zero-take-off flag is set, so it holds the starting
			/// quantity, take-off and price.
			/// </summary>
			private ChangeValues mOriginalValues;

			public double Quantity { get; set; }
			public double TakeOffQuantity { get; set; }
			public double TotalPrice { get; set; }
			public bool IsOriginal { get; set; }
			public bool AnyNotCanHaveZeroTakeOffQuantity { get; set; }
			public bool IsChangingTakeOffQuantity { get; set; }

			/// <summary>
			/// The zero-take-off flag is true when the linked pay item has any cost item that
			/// cannot have a zero take-off quantity. It is false for an item linked only to a
			/// candidate, because PayItem is then null.
			/// </summary>
			public ChangeValues(PayItemBudgetItem budgetItem, bool isChangingStatus)
			{
				IsOriginal = budgetItem.IsOriginal;
				Quantity = budgetItem.OriginalQuantity.StoredValue;
				TakeOffQuantity = budgetItem.OriginalTakeOffQuantity.StoredValue;
				TotalPrice = budgetItem.OriginalTotalPrice;

				mOriginalValues = (ChangeValues)this.MemberwiseClone();

				AnyNotCanHaveZeroTakeOffQuantity = budgetItem.PayItem?.CostItems.Cast<CostItem>()
					.Any(c => !c.CanHaveZeroTakeOffQuantity) ?? false;
			}

			/// <summary>
			/// True only when quantity, total price and take-off quantity all pass their checks.
			/// </summary>
			public bool IsValid
			{
				get { return IsQuantityValid && IsTotalPriceValid && IsTakeOffQuantityValid; }
			}
			/// <summary>
			/// Example: Quantity -0.5 fails; a negative value close enough to zero for IsZero
			/// passes.
			/// </summary>
			private bool IsQuantityValid
			{
				// Is zero or not NEGATIVE
				get { return IsZero(Quantity) || Quantity > 0; }
            }
            internal bool IsTakeOffQuantityValid
            {
                // Take Off Quantity can be zero or any value when NOT AnyNotCanHaveZeroTakeOffQuantity
                // Otherwise we only have to check if IsChangingTakeOffQuantity and it's value IsZero (as it can't be negative neiter)...
                get { return !AnyNotCanHaveZeroTakeOffQuantity || !IsChangingTakeOffQuantity || !IsZero(TakeOffQuantity); }
            }
            /// <summary>
            /// Example for an original item starting at 100: a total of -20 after deltas is not
            /// zero, not positive and below 100, so it fails. Non-original items always pass.
            /// </summary>
            private bool IsTotalPriceValid
			{
				// ONLY FOR ORIGINAL:
				// Will not check any increase on original Total Price
				// Is ZERO or ...greater than 0 or ...GO or else (if this value check is only after Status change and it is test for increase or decrease always gets fullfilled)...
				get { return !IsOriginal || IsZero(TotalPrice) || TotalPrice > 0 || TotalPrice >= mOriginalValues.TotalPrice; }
			}

			/// <summary>
			/// Snaps near-zero values to exact zeros before validation and storage. A zero quantity
			/// also forces the price to 0: Quantity 1e-9 with TotalPrice 50 becomes 0 and 0, so a
			/// zero-quantity line can never fail the price check.
			/// </summary>
			public void Normalize()
			{
				if (IsZero(Quantity))
				{
					Quantity = 0;
					TotalPrice = 0;
				}
				if (IsZero(TakeOffQuantity))
				{
					TakeOffQuantity = 0;
				}
				if (IsZero(TotalPrice))
				{
					TotalPrice = 0;
				}
			}

			/// <summary>
			/// Maps each checked property to the ContractChangeDetail column whose caption and
			/// number format GetViolationMessage uses.
			/// </summary>
			private static readonly Dictionary<string, string> mColumnNameByPropertyName = new Dictionary<string, string>()
			{
				{ nameof(Quantity), nameof(ContractChangeDetail.PayItemQuantity) },
				{ nameof(TakeOffQuantity), nameof(ContractChangeDetail.TakeOffQuantity) },
				{ nameof(TotalPrice), nameof(ContractChangeDetail.PayItemTotalPrice) },
			};
			/// <summary>
			/// Returns null for a null or unknown property name, or when the factory has no column
			/// of that name.
			/// </summary>
			private ColumnInfo GetColumnInfo(string propertyName)
			{
				if (propertyName != null &&
					mColumnNameByPropertyName.TryGetValue(propertyName, out string columnName) &&
					columnName != null)
				{
					ColumnInfo result = ContractChangeDetailFactory.GetFactory().GetColumnInfo(columnName);
					if (result != null)
					{
						return result;
					}
				}

				return null;
			}

			/// <summary>
			/// Returns null when payItem is null, deleted, or every check passes. Otherwise it
			/// returns the pay item's text followed by one tab-indented line per failing property,
			/// showing the detail column caption and the summed value. payItem is cast to
			/// BusinessObject, so it must be one.
			/// </summary>
			public string GetViolationMessage(IPayItem payItem)
			{
				if (payItem != null && !((BusinessObject)payItem).IsDeleted && !IsValid)
				{
					List<string> lines = new List<string>();
					foreach (var property in new[]
					{
					new { Name = nameof(Quantity), Value = Quantity, OriginalValue = mOriginalValues.Quantity, IsValid = IsQuantityValid },
					new { Name = nameof(TakeOffQuantity), Value = TakeOffQuantity, OriginalValue = mOriginalValues.TakeOffQuantity, IsValid = IsTakeOffQuantityValid },
					new { Name = nameof(TotalPrice), Value = TotalPrice, OriginalValue = mOriginalValues.TotalPrice, IsValid = IsTotalPriceValid },
				})
					{
						if (!property.IsValid)
						{
							ColumnInfo info = GetColumnInfo(property.Name);
							lines.Add(string.Format("\t{0}: {1}", info.CleanCaption, FormatValue((BusinessObject)payItem, info, property.Value)));
						}
					}

					return string.Format("{0}:\n{1}", payItem, string.Join("\n", lines.ToArray()));
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Unit-dependent columns are first turned from stored into displayed units. If the
			/// absolute value is below one step of the column's precision, it is shown with six
			/// decimals so a tiny nonzero value does not print as zero. Example: when the precision
			/// is 2 the step is 0.01, so 0.004 prints with six decimals instead of as 0.
			/// </summary>
			private string FormatValue(BusinessObject payItem, ColumnInfo info, double value)
			{
				if (info.mIsUnitOfMeasureDependentColumn)
				{
					value = TalvoNix.JobServices.Quantity.GetDisplayValue(value, payItem, payItem.IsUnitValue(info), ViewDependentValueType.Stored);
				}

				if (Math.Abs(value - 0) < Math.Pow(10, -DecimalPrecisionController.FormatInfo.GetPrecision(info.DecimalPrecision, info.FieldFormat, out FieldFormat fieldFormat)))
				{
					return DecimalPrecisionController.FormatValue(DecimalPrecision.Six, info.FieldFormat, payItem.DisplayedCurrency, value);
				}
				else
				{
					return DecimalPrecisionController.FormatValue(info.DecimalPrecision, info.FieldFormat, payItem.DisplayedCurrency, value);
				}
			}
		}

        /// <summary>
        /// True when at least one contract change detail refers to this item's UID.
        /// </summary>
        internal bool HasChangesRecorded
            => ContractChangeDetailFactory.GetFactory().GetBusinessObjectsCount(mJob, nameof(ContractChangeDetail.BudgetItemUID), UID) > 0;

        /// <summary>
        /// Queries the factory anew on every access, so each call reflects details added or deleted
        /// since the last one.
        /// </summary>
        internal IEnumerable<ContractChangeDetail> Details
            => ContractChangeDetailFactory.GetFactory().GetBusinessObjects(mJob,
               nameof(ContractChangeDetail.BudgetItemUID), UID).OfType<ContractChangeDetail>();

		/// <summary>
		/// True when any related detail is marked as the owner of the pay item.
		/// </summary>
		internal bool IsPayItemOwnedByContractChange
		{
			get => Details.Any(d => d.IsPayItemOwner);
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, a detail is summed when it belongs to the
		/// given change, or is approved, or is the pay item owner while this item is pending.
		/// Example: original quantity 10, an approved detail of +5 and a detail of the given change
		/// of -2 give 13. The take-off flag turns on when any summed detail has a nonzero take-off
		/// delta.
		/// </summary>
		internal ChangeValues GetChangeValues(Change change, bool isChangingStatus)
		{
			return Details.Where(d => change != null && d.ChangeUID == change.UID || d.IsApproved || IsPending && d.IsPayItemOwner)
				.Aggregate(new ChangeValues(this, isChangingStatus), (total, d) =>
					{
						total.Quantity += d.QuantityChange.StoredValue;
						total.TakeOffQuantity += d.TakeOffQuantityChange.StoredValue;
						total.TotalPrice += d.TotalPriceChange;
						total.IsChangingTakeOffQuantity |= !IsZero(d.TakeOffQuantityChange);
						return total;
					});
		}

		/// <summary>
		/// True only while Calculate runs; reset in a finally block, so an exception cannot leave
		/// it set.
		/// </summary>
		public bool IsCalculating { get; private set; }

		/// <summary>
		/// Outside a batch this calculates immediately on every call. Inside a batch the first call
		/// sets the flag and queues the item with the factory, and later calls are ignored until
		/// Calculate clears the flag, so their isChangingStatus is not passed on.
		/// </summary>
		internal void RequestCalculation(bool isChangingStatus)
		{
			if (!mIsCalculationRequested || !mFactory.IsBatchOperationInProgress(mJob))
			{
				mIsCalculationRequested = true;

				if (mFactory.IsBatchOperationInProgress(mJob))
				{
					((PayItemBudgetItemFactory)mFactory).RequestRecalculation(this, isChangingStatus);
				}
				else
				{
					Calculate(isChangingStatus);
				}
			}
		}

		/// <summary>
		/// Recomputes the current columns from the originals and the approved details, plus the
		/// owner details while pending. If the normalized values fail validation, nothing is
		/// written and the current columns keep their old values. Each column write reports whether
		/// the value changed, and only a status change with at least one real change pushes the new
		/// values onto the pay item or candidate.
		/// </summary>
		internal void Calculate(bool isChangingStatus)
		{
			try
			{
				// Cleared first so a calculation requested while this one runs is queued or run
				// again instead of being swallowed.
				mIsCalculationRequested = false;

				IsCalculating = true;

				// With a null change, only approved details and, while pending, owner details are
				// summed.
				ChangeValues values = GetChangeValues(null, isChangingStatus);
				values.Normalize();

				if (values.IsValid)
				{
					// The sums are stored values, so they are wrapped with the Stored value type
					// rather than converted from display units.
					bool currentQuantityIsChanged = SetColumnValueDirect(nameof(CurrentQuantity), new Quantity(this, values.Quantity, ViewDependentValueType.Stored));
					bool currentTakeOffQuantityIsChanged = false;
					if (values.IsChangingTakeOffQuantity)
					{
						currentTakeOffQuantityIsChanged = SetColumnValueDirect(nameof(CurrentTakeOffQuantity), new Quantity(this, values.TakeOffQuantity, ViewDependentValueType.Stored));
					}
					bool currentTotalPriceIsChanged = SetColumnValueDirect(nameof(CurrentTotalPrice), values.TotalPrice);
					if (isChangingStatus && (currentQuantityIsChanged || currentTakeOffQuantityIsChanged || currentTotalPriceIsChanged))
					{
						IPayItem payItem = CurrentPayItem;
						if (payItem != null)
						{
							// The pay item or candidate writes below run inside one batch over the
							// pay item, candidate, budget item and contract change detail
							// factories.
							using (new BatchHelper(mJob, PayItemFactory.GetFactory(), PayItemCandidateFactory.GetFactory(), mFactory, ContractChangeDetailFactory.GetFactory()))
							{
								// Those quantities will be recalculated with respect to the current mAreQuantitiesLinked state (i.e. recalculated only in the case of linked quantities)
								if (currentQuantityIsChanged)
								{
									// A new Quantity owned by the pay item carries the value over
									// instead of reusing this item's Quantity object.
									payItem.OriginalPayQuantity = new Quantity((BusinessObject)payItem, CurrentQuantity);
								}
								if (currentTakeOffQuantityIsChanged)
								{
									payItem.OriginalForecastQuantity = new Quantity((BusinessObject)payItem, CurrentTakeOffQuantity);
								}
								if (currentTotalPriceIsChanged)
								{
									payItem.TotalPrice = CurrentTotalPrice;
								}
							}
						}
					}
				}
			}
			finally
			{
				IsCalculating = false;
			}
		}

        #region Displayed Persisted Columns

        /// <summary>
        /// Not stored; this and the columns below read the linked pay item or candidate and fall
        /// back to null, zero, false or Guid.Empty when neither is linked.
        /// </summary>
        [DatabaseColumn(nameof(PositionCode), SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsUnique = true, IsUniqueDescriptor = true, IsDisplayedInLookUpEdit = false, IsExcelLinkingAllowed = false, OverrideFixed = false, HumanReadableIndex = 1)]
        public string PositionCode
        {
            get
            {
                //We may have budget items after customizing that finally break their links
                return CurrentPayItem?.PositionCode;
            }
        }

        [DatabaseColumn(nameof(HiddenSort), SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
        public string HiddenSort => CurrentPayItem?.HiddenSort;        

        /// <summary>
        /// Reads only the real pay item, not a candidate, and counts as a leaf when there is none.
        /// </summary>
        [DatabaseColumn(nameof(IsLeaf), SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsLeaf
        {
            get { return PayItem?.IsLeaf ?? true; }
        }

        /// <summary>
        /// The empty setter ignores assignments; the value always comes from the current pay item
        /// or candidate.
        /// </summary>
        [DatabaseColumn(nameof(LineID), SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsNullAllowed = false, HumanReadableIndex = 2)]
        public string LineID
        {
            get 
            {
                return CurrentPayItem?.LineID;
            }
            set
            { }
        }

        [DatabaseColumn(nameof(PayItemID), SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsNullAllowed = false, IsDisplayField = true, HumanReadableIndex = 3)]
        public string PayItemID
        {
            get
            {
                return CurrentPayItem?.PayItemID;
            }
            set
            { }
        }

        [DatabaseColumn(nameof(Description), SqlDbType.NVarChar, 5000, IsDatabaseColumn = false, UseMemoEditor = false, HumanReadableIndex = 4)]
        public string Description
        {
            get
            {
                return CurrentPayItem?.Description;
            }
            set
            { }
        }

        [DatabaseColumn(nameof(Margin), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Number, HumanReadableIndex = 22)]
        public double Margin
        {
            get { return CurrentPayItem?.Margin ?? 0; }
            set { }
        }

        [DatabaseColumn(nameof(OriginalForecastQuantity), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 6)]
        [ViewDependentColumn(nameof(OriginalForecastQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity OriginalForecastQuantity
        {
            // A shared zero quantity object stands in when no pay item or candidate is linked.
            get { return CurrentPayItem?.OriginalForecastQuantity ?? ZeroQuantityObject; }
            set { }
        }

        [DatabaseColumn(nameof(OriginalPayQuantity), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 5)]
        [ViewDependentColumn(nameof(OriginalPayQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity OriginalPayQuantity
        {
            get { return CurrentPayItem?.OriginalPayQuantity ?? ZeroQuantityObject; }
            set { }
        }

        [DatabaseColumn(nameof(QtyVariance), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, IsExcelLinkingAllowed = false, HumanReadableIndex = 23)]
        [ViewDependentColumn(nameof(QtyVariance), ViewDependency.UnitOfMeasure)]
        public Quantity QtyVariance
        {
            get { return CurrentPayItem?.QtyVariance ?? ZeroQuantityObject; }
            set { }
        }

        [DatabaseColumn(nameof(QtyVarianceGroup), SqlDbType.NVarChar, 10, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, IsReadOnly = true, IsExcelLinkingAllowed = false, IsLocalized = true, HumanReadableIndex = 25)]
        public string QtyVarianceGroup
        {
            get { return CurrentPayItem?.QtyVarianceGroup; }
            set { }
        }

        [DatabaseColumn(nameof(QtyVariancePercentage), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Number, IsExcelLinkingAllowed = false, HumanReadableIndex = 24)]
        public double QtyVariancePercentage
        {
            get { return CurrentPayItem?.QtyVariancePercentage ?? 0; }
            set { }
        }

        [DatabaseColumn(nameof(PaymentMethodUID), SqlDbType.UniqueIdentifier, NativeForeignKey.WIDTH, IsDatabaseColumn = false, FactoryName = PaymentMethodFactory.ASSEMBLY_AND_CLASS_NAME, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 10)]
        public Guid PaymentMethodUID
        {
            get { return CurrentPayItem?.PaymentMethodUID ?? Guid.Empty; }                                                                                              
            set { }
        }

        [DatabaseColumn(nameof(PriceLocked), SqlDbType.Bit, 1, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 0.1F)]
        public bool PriceLocked
        {
            get { return CurrentPayItem?.PriceLocked ?? false; }                                                                                              
            set { }
        }

        [DatabaseColumn(nameof(QuantityLocked), SqlDbType.Bit, 1, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 0.05F)]
        public bool QuantityLocked
        {
            get { return CurrentPayItem?.QuantityLocked ?? false; }                                                                                              
            set { }
        }

        [DatabaseColumn(nameof(RoundingPrecision), SqlDbType.Int, NativeInteger.WIDTH, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 21)]
        public int RoundingPrecision
        {
            get { return CurrentPayItem?.RoundingPrecision ?? 0; }                                                                                              
            set { }
        }
        [DatabaseColumn(nameof(TotalPrice), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", HumanReadableIndex = 8.1F)]
        [ViewDependentColumn(nameof(TotalPrice), ViewDependency.Currency)]
        public double TotalPrice
        {
            get { return CurrentPayItem?.TotalPrice ?? 0; }                                                                                              
            set { }
        }

        [DatabaseColumn(nameof(UnitPrice), SqlDbType.Float, NativeFloat.WIDTH, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 8)]
        [ViewDependentColumn(nameof(UnitPrice), ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity UnitPrice
        {
            get { return CurrentPayItem?.UnitPrice ?? ZeroUnitQuantityObject; }                                                                                              
            set { }
        }

        /// <summary>
        /// Counts as pending when nothing is linked; GetChangeValues relies on this to include
        /// owner details, and both link setters raise its update.
        /// </summary>
        [DatabaseColumn(nameof(IsPending), SqlDbType.Bit, 1, IsDatabaseColumn = false, HumanReadableIndex = 1000)]
        public bool IsPending
        {
            get { return CurrentPayItem?.IsPending ?? true; }
        }

        /// <summary>
        /// Read-only display of the linked item's account, Guid.Empty when unlinked.
        /// </summary>
        [DatabaseColumn(nameof(AccountUID), SqlDbType.UniqueIdentifier, NativeGuid.WIDTH, IsDatabaseColumn = false, IsPickSettingColumnValue = true, FactoryName = DataFoundationServices.AccountFactory.ASSEMBLY_AND_CLASS_NAME, PickRegisterImageName = "FoundationSetupData.svg", HumanReadableIndex = 50)]
        public Guid AccountUID
        {
            get { return CurrentPayItem?.AccountUID ?? Guid.Empty; }
        }

        [DatabaseColumn(nameof(UserTag1UID), SqlDbType.UniqueIdentifier, NativeGuid.WIDTH, IsDatabaseColumn = false, FactoryName = TalvoNix.JobServices.UserTagFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 51.1F)]
        public Guid UserTag1UID
        {
            get { return CurrentPayItem?.UserTag1UID ?? Guid.Empty; }
        }

        [DatabaseColumn(nameof(UserTag2UID), SqlDbType.UniqueIdentifier, NativeGuid.WIDTH, IsDatabaseColumn = false, FactoryName = TalvoNix.JobServices.UserTagFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 51.2F)]
        public Guid UserTag2UID
        {
            get { return CurrentPayItem?.UserTag2UID ?? Guid.Empty; }
        }

        [DatabaseColumn(nameof(UserTag3UID), SqlDbType.UniqueIdentifier, NativeGuid.WIDTH, IsDatabaseColumn = false, FactoryName = TalvoNix.JobServices.UserTagFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 51.3F)]
        public Guid UserTag3UID
        {
            get { return CurrentPayItem?.UserTag3UID ?? Guid.Empty; }
        }

        #endregion //Displayed Persisted Columns

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Drops both cached link objects before the base disposes.
        /// </summary>
        protected override void Dispose()
        {
            mPayItem = null;
            mPayItemCandidate = null;

            base.Dispose();
        }

        /// <summary>
        /// Combines the readable name with the linked item's position code and pay item ID, which
        /// are empty when nothing is linked.
        /// </summary>
        public override string ToString()
        {
            return $"{ReadableName} {PositionCode} '{PayItemID}'";
        }

        /// <summary>
        /// Deletes a copy of the detail list, taken once because Details queries the factory again
        /// on each access, removing from the front until none remain. The linked candidate is
        /// deleted with this item as caller, while a linked pay item is not deleted. Always returns
        /// null.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            //when deleting the PBI, but not the PI in the same time
            //we have to adjust the related contract change details
            List<ContractChangeDetail> details = Details.ToList();
            while (details.Count > 0)
            {
                details[0].Delete(this);
                details.RemoveAt(0);
            }

            PayItemCandidate?.Delete(this);
            mPayItemCandidate = null;

            return null;
        }
        #endregion //Methods
    }
}
