/*
 * An account of a job that derives its position in the account tree, its display style and its
 * calculated quantities from the accounts around it. Parent and Children are looked up through the
 * factory on every read, so the tree always reflects the stored ParentUID values. When a quantity,
 * unit, contributor flag or ParentUID really changes (SetColumnValueDirect returns true), the
 * setter calls OnUtilizationUpdated on this account or its parent. That call recalculates
 * quantities one account at a time up to the top-level account. RecalculateQuantities stores its
 * results directly and records unit mismatches in two fields, which GetDisplayStyle turns into
 * warnings.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// An account (cost code) of a job. Accounts form a hierarchy through ParentUID; when the
	/// account code separator is set, a code such as "100.20" is placed under the account "100".
	/// An account's quantities are entered, or calculated from what it utilizes (cost items,
	/// employments, child accounts) when IsQuantityCalculated/IsSecondaryQuantityCalculated is set.
	/// </summary>
	[Serializable]
	public class Account : BusinessObject, ITrackable
	{
		/// <summary>
		/// These names tie the Quantity and SecondaryQuantity columns to display warnings,
		/// recalculation, unit providers and view-dependent values, so renaming one means changing
		/// the attributes that use them as well.
		/// </summary>
		public const string QuantityColumnName = "Quantity";
		public const string SecondaryQuantityColumnName = "SecondaryQuantity";

		/// <summary>Set by the last calculation of each quantity: some utilized units could not be added.</summary>
		private bool mHasMismatchedPrimaryUnits;
		/// <summary>
		/// Written through the out parameter in RecalculateQuantities and read only through
		/// HasMismatchedSecondaryUnits. That property masks the field when the secondary quantity
		/// is no longer calculated, so a value left from an earlier calculation is not shown.
		/// </summary>
		private bool mHasMismatchedSecondaryUnits;
		/// <summary>
		/// Created on first request in GetUnitOfMeasureProvider and then reused, so each account
		/// has at most one secondary unit provider.
		/// </summary>
		private SecondaryUnit mSecondaryUmProvider;

		protected internal Account()
		{
		}

		/// <summary>
		/// Code is set through the property rather than stored directly, so a code such as "100.20"
		/// can already attach the new account under "100" during construction.
		/// </summary>
		protected internal Account(Job job, string code, AccountFactory factory) : base(job, factory)
		{
			Code = code;
		}

		/// <summary>
		/// This constructor does not go through the Code setter, so no parent is derived from the
		/// code here; ParentUID comes from the stored column values.
		/// </summary>
		protected internal Account(Job job, object[] columnValues, AccountFactory factory) : base(job, columnValues, factory)
		{
		}

		#region Hierarchy

		/// <summary>The account this one sits under; null for a top-level account.</summary>
		public override BusinessObject Parent
		{
			// Guid.Empty marks a top-level account. Setting the parent goes through the ParentUID
			// setter, so both the old and the new parent recalculate.
			get { return ParentUID == Guid.Empty ? null : AccountFactory.GetFactory().GetAccount(mJob, ParentUID); }
			set { ParentUID = value == null ? Guid.Empty : value.UID; }
		}

		/// <summary>The accounts directly under this one.</summary>
		public ArrayList Children
		{
			// Each read queries the factory again and skips deleted accounts. It copies the result
			// into a new ArrayList, so callers can change the list without affecting the tree;
			// recursive properties such as IsUtilizedByCbsRecursive repeat this query at every
			// level.
			get { return new ArrayList(mFactory.GetBusinessObjects(mJob, "ParentUID", UID).OfType<Account>().Where(a => !a.IsDeleted).ToArray()); }
		}

		public bool HasChildren
		{
			get { return Children.Count > 0; }
		}

		/// <summary>1 for a top-level account, one more for each level below.</summary>
		public int HierarchyLevel
		{
			get
			{
				Account parent = Parent as Account;
				// Walks up one parent per call. For example, "100" is level 1, "100.20" is level 2
				// and "100.20.5" is level 3.
				return parent == null ? 1 : parent.HierarchyLevel + 1;
			}
		}

		/// <summary>
		/// Sorts each account after its parent and before the parent's next sibling. Codes compare
		/// part by part when the account code separator is set.
		/// </summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 1000, IsDatabaseColumn = false)]
		public string HiddenSort
		{
			get
			{
				// A null sortable code becomes empty, so the concatenation below never includes
				// the text "null".
				string sortableCode = HiddenSortHelper.GetNonNumericSortableCode(Code, AccountFactory.HierarchySeparator) ?? string.Empty;
				Account parent = Parent as Account;
				// Each key starts with the whole key of its parent followed by a space. With
				// parent key P and child key C the result is "P C", and a grandchild gets "P C G",
				// so a string sort keeps each subtree directly behind its root.
				return parent == null ? sortableCode : parent.HiddenSort + " " + sortableCode;
			}
		}

		/// <summary>The account styles of the hierarchy levels (AccountLevel1 to AccountLevel5, repeating).</summary>
		public static DisplayStyle GetDisplayStyle(DisplayStyle style, int hierarchyLevel)
		{
			// The levels cycle through five styles. Level 1 gives (0 % 5) = 0, which is
			// AccountLevel1; level 6 gives 5 % 5 = 0 and is AccountLevel1 again; level 7 gives
			// AccountLevel2. A level of 0 or less gives a negative remainder in C# and falls to
			// AccountLevel5.
			switch ((hierarchyLevel - 1) % 5)
			{
				case 0: return style | DisplayStyle.AccountLevel1;
				case 1: return style | DisplayStyle.AccountLevel2;
				case 2: return style | DisplayStyle.AccountLevel3;
				case 3: return style | DisplayStyle.AccountLevel4;
				default: return style | DisplayStyle.AccountLevel5;
			}
		}

		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			DisplayStyle style = base.GetDisplayStyle(columnName);
			// && binds tighter than ||, so each quantity column is paired with its own mismatch
			// flag. A mismatch only shows while that quantity is calculated.
			if (columnName == QuantityColumnName && HasMismatchedPrimaryUnits ||
				columnName == SecondaryQuantityColumnName && HasMismatchedSecondaryUnits)
			{
				style |= DisplayStyle.Warning;
			}
			// The level style is added last, on top of the base style and any warning.
			return GetDisplayStyle(style, HierarchyLevel);
		}

		#endregion

		#region Quantity contribution

		/// <summary>
		/// Whether a quantity in the source unit can be added to a quantity in the target unit: the
		/// same unit, or units of one measurement type that convert into each other.
		/// </summary>
		public static bool CanContributeQuantity(UnitOfMeasure target, UnitOfMeasure source)
		{
			// If either account has no unit, nothing can contribute between them.
			if (target == null || source == null)
			{
				return false;
			}
			// The same unit is accepted before IsConvertible is asked, so it does not depend on
			// how a unit converts to itself.
			return target.UID == source.UID || target.IsConvertible(source);
		}

		/// <summary>A child's primary quantity can add to this parent's primary quantity.</summary>
		public bool IsQuantityContributorPrimaryAllowed
		{
			get
			{
				Account parent = Parent as Account;
				// The parent's unit is the target and this account's unit is the source. The
				// EnablingProperty of IsQuantityContributorPrimary names this property, so a
				// rename has to be made in both places. A top-level account always gets false.
				return parent != null && CanContributeQuantity(parent.UnitOfMeasure, UnitOfMeasure);
			}
		}

		/// <summary>A child's primary quantity can add to the parent's secondary quantity.</summary>
		public bool IsQuantityContributorPrimaryToSecondaryAllowed
		{
			get
			{
				Account parent = Parent as Account;
				// The parent's secondary unit is the target and this account's primary unit is the
				// source; this enables IsQuantityContributorPrimaryToSecondary.
				return parent != null && CanContributeQuantity(parent.SecondaryUnitOfMeasure, UnitOfMeasure);
			}
		}

		/// <summary>A child's secondary quantity can add to the parent's secondary quantity.</summary>
		public bool IsQuantityContributorSecondaryAllowed
		{
			get
			{
				Account parent = Parent as Account;
				// Compares secondary unit with secondary unit; this enables
				// IsQuantityContributorSecondary.
				return parent != null && CanContributeQuantity(parent.SecondaryUnitOfMeasure, SecondaryUnitOfMeasure);
			}
		}

		public bool HasMismatchedPrimaryUnits
		{
			// Hides a stale mismatch once IsQuantityCalculated has been turned off, because
			// RecalculateQuantities then no longer updates the field.
			get { return IsQuantityCalculated && mHasMismatchedPrimaryUnits; }
		}

		public bool HasMismatchedSecondaryUnits
		{
			get { return IsSecondaryQuantityCalculated && mHasMismatchedSecondaryUnits; }
		}

		/// <summary>
		/// Told by what this account utilizes that it changed: the calculated quantities are worked
		/// out again, and the parent, whose calculated quantities add this one's, is told in turn.
		/// With recalcIsUtilized the utilization flags are refreshed too.
		/// </summary>
		public void OnUtilizationUpdated(bool recalcQuantity, bool recalcIsUtilized)
		{
			if (recalcIsUtilized)
			{
				// The utilization flags are refreshed before the quantities, and both happen on
				// this account before the parent is called.
				RefreshIsUtilized();
			}
			if (recalcQuantity)
			{
				// Recalculating the child before calling the parent lets the parent's sum see the
				// child's new quantity. For example, a change on "100.20.5" recalculates 100.20.5,
				// then 100.20, then 100.
				RecalculateQuantities();
			}

			Account parent = Parent as Account;
			if (parent != null)
			{
				// The recursion continues up to the top-level account; only that account reaches
				// the else branch.
				parent.OnUtilizationUpdated(recalcQuantity, recalcIsUtilized);
			}
			else if (recalcIsUtilized)
			{
				// Only the top-level account publishes the recursive utilization value, and only
				// when the utilization flags were refreshed.
				OnBusinessObjectUpdated("IsUtilizedByCbsRecursive", IsUtilizedByCbsRecursive);
			}
		}

		/// <summary>Sets the calculated quantities from what the account utilizes.</summary>
		internal void RecalculateQuantities()
		{
			// The cast requires this account's factory to be an AccountFactory.
			AccountFactory factory = (AccountFactory)mFactory;
			if (IsQuantityCalculated)
			{
				// The mismatch field is written through the out parameter even when no quantity
				// comes back. A null quantity leaves the stored value as it was.
				Quantity quantity = factory.OnCalculateAccountQuantity(this, UnitOfMeasure, QuantityColumnName, out mHasMismatchedPrimaryUnits);
				if (quantity != null)
				{
					// Stored directly rather than through the Quantity setter, so the setter's
					// call to the parent does not run. The walk up the tree is done once, by
					// OnUtilizationUpdated.
					SetColumnValueDirect(QuantityColumnName, quantity);
				}
			}
			if (IsSecondaryQuantityCalculated)
			{
				// Same as the primary quantity, but in the secondary unit and written to the
				// secondary column and mismatch field.
				Quantity quantity = factory.OnCalculateAccountQuantity(this, SecondaryUnitOfMeasure, SecondaryQuantityColumnName, out mHasMismatchedSecondaryUnits);
				if (quantity != null)
				{
					SetColumnValueDirect(SecondaryQuantityColumnName, quantity);
				}
			}
		}

		#endregion

		#region Utilization

		/// <summary>Stores whether cost items of the cost breakdown structure use this account.</summary>
		internal void RefreshIsUtilized()
		{
			// Asks the factory for the full set of utilized account UIDs on every call. The
			// IsUtilized setter only stores the value and notifies nobody.
			IsUtilized = ((AccountFactory)mFactory).GetAccountUIDsUtilizedByCbs(mJob).Contains(UID);
		}

		/// <summary>This account or one below it is used by the cost breakdown structure.</summary>
		[DatabaseColumn("IsUtilizedByCbsRecursive", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public bool IsUtilizedByCbsRecursive
		{
			// Searches the whole subtree depth-first and stops at the first utilized account.
			get { return IsUtilized || Children.OfType<Account>().Any(a => a.IsUtilizedByCbsRecursive); }
		}

		/// <summary>Progress has been recorded against this account in job tracking.</summary>
		public bool HasTrackingProgressRecorded
		{
			// Counts the progress items recorded for this account's UID in its job.
			get { return AccountFactory.GetProgressItemCount(mJob, UID) > 0; }
		}

		public bool HasTrackingProgressRecordedRecursive
		{
			// Searches the subtree like IsUtilizedByCbsRecursive, with the same query of Children
			// at each level.
			get { return HasTrackingProgressRecorded || Children.OfType<Account>().Any(a => a.HasTrackingProgressRecordedRecursive); }
		}

		#endregion

		#region Job tracking

		/// <summary>
		/// Job tracking records an account's progress (its quantities done and left) against the account itself;
		/// as-built costs and progress are chosen on cost items (AllowAsBuiltChoiceId), which accounts do not have.
		/// </summary>
		public bool IsAllowedAsBuiltCosts
		{
			get { return false; }
		}

		public bool IsAllowedAsBuiltCostsParent
		{
			get { return false; }
		}

		public bool IsAllowedAsBuiltProgress
		{
			get { return false; }
		}

		public bool IsAllowedAsBuiltProgressParent
		{
			get { return false; }
		}

		/// <summary>This account, an account above it or one below it (through ParentUID), of the same job.</summary>
		public bool IsSameLeg(ITrackable other)
		{
			Account account = other as Account;
			// Only a straight line through the tree counts. For example, "100" and "100.20" are on
			// the same leg, while the siblings "100.10" and "100.20" are not. An argument that is
			// not an Account, or that belongs to another job, is never on the same leg.
			return account != null && account.mJob == mJob && (account == this || IsAbove(account) || account.IsAbove(this));
		}

		private bool IsAbove(Account other)
		{
			// Starts at other's parent, so other itself is not matched here; IsSameLeg checks
			// equality separately. The walk ends at the top-level account.
			for (Account parent = other.Parent as Account; parent != null; parent = parent.Parent as Account)
			{
				if (parent == this)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Budget

		/// <summary>The budget item of this account, from the factory of the AccountBudgetItems table.</summary>
		public IAccountBudgetItem BudgetItem
		{
			get
			{
				// The factory is looked up by table name on each read. If none is registered, or
				// it does not implement IAccountBudgetItemFactory, the result is null.
				IAccountBudgetItemFactory factory = BusinessObjectManager.Instance.GetFactory("AccountBudgetItems") as IAccountBudgetItemFactory;
				// An empty BudgetItemUID means the account has no budget item, and the factory is
				// not asked.
				return BudgetItemUID == Guid.Empty || factory == null ? null : factory.GetIAccountBudgetItem(mJob, this);
			}
		}

		/// <summary>
		/// The account's budget values were recalculated: the flags that compare the account with
		/// its current budget are refreshed.
		/// </summary>
		public void OnBudgetUpdated(bool plannedViewChanged, bool currentViewChanged)
		{
			// Only a change of the current budget view raises the three delta notifications; the
			// values are read again from the budget item.
			if (currentViewChanged)
			{
				OnBusinessObjectUpdated("IsCurrentBudgetQuantityDelta", IsCurrentBudgetQuantityDelta);
				OnBusinessObjectUpdated("IsCurrentBudgetManHoursDelta", IsCurrentBudgetManHoursDelta);
				OnBusinessObjectUpdated("IsCurrentBudgetTotalCostDelta", IsCurrentBudgetTotalCostDelta);
			}
		}

		/// <summary>The account's quantity differs from its current budget quantity.</summary>
		[DatabaseColumn("IsCurrentBudgetQuantityDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsCurrentBudgetQuantityDelta
		{
			get { return IsBudgetItemFlagSet("IsCurrentBudgetQuantityDelta"); }
		}

		[DatabaseColumn("IsCurrentBudgetManHoursDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsCurrentBudgetManHoursDelta
		{
			get { return IsBudgetItemFlagSet("IsCurrentBudgetManHoursDelta"); }
		}

		[DatabaseColumn("IsCurrentBudgetTotalCostDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsCurrentBudgetTotalCostDelta
		{
			get { return IsBudgetItemFlagSet("IsCurrentBudgetTotalCostDelta"); }
		}

		/// <summary>A flag column of the budget item (the budget item works out the deltas).</summary>
		private bool IsBudgetItemFlagSet(string columnName)
		{
			BusinessObject budgetItem = BudgetItem as BusinessObject;
			// The budget item must also be a BusinessObject. If its factory does not know the
			// column, info is null and the flag reads as false.
			ColumnInfo info = budgetItem == null ? null : budgetItem.Factory.GetColumnInfo(columnName);
			// true.Equals gives false for null and for values that are not bool, so a missing or
			// unset value reads as not set.
			return info != null && true.Equals(budgetItem.GetPropertyValue(info));
		}

		#endregion

		#region Overrides

		public override Type GetRecordDialogType()
		{
			return typeof(GUI.AccountRecordDialog);
		}

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// Matches by Code rather than UID, so finding the same account in another job depends
			// on Code being unique (IsUnique on the Code column).
			return mFactory.GetBusinessObject(job, "Code", Code);
		}

		public override BusinessObject GetUnitOfMeasureProvider(string columnName)
		{
			// The secondary quantity's unit comes from a provider over this account's secondary
			// unit columns; every other column uses the base provider.
			if (columnName == SecondaryQuantityColumnName)
			{
				// The secondary unit is provided by a view over this account's secondary unit columns.
				if (mSecondaryUmProvider == null)
				{
					mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit(this);
				}
				return mSecondaryUmProvider;
			}
			return base.GetUnitOfMeasureProvider(columnName);
		}

		public override Guid GetAlternateUnitOfMeasureUID(string unitOfMeasureColumnName)
		{
			// The secondary unit column maps to its own alternate unit column; other unit columns
			// use the base lookup.
			return unitOfMeasureColumnName == "SecondaryUnitOfMeasureUID" ? AlternateSecondaryUnitOfMeasureUID : base.GetAlternateUnitOfMeasureUID(unitOfMeasureColumnName);
		}

		protected override IViewDependentValue CreateViewDependentValue(ColumnInfo info, double columnValue, ViewDependentValueType valueType)
		{
			// The secondary quantity is wrapped in a SecondaryQuantity so that it converts with
			// the secondary unit rather than the primary one.
			if (info.mColumnName == SecondaryQuantityColumnName)
			{
				return new SecondaryQuantity(this, columnValue, valueType, info.mColumnName);
			}
			return base.CreateViewDependentValue(info, columnValue, valueType);
		}

		public override string ToString()
		{
			return Code;
		}

		#endregion

		#region Database Columns

		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0f, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, IsNullAllowed = false)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set
			{
				// The parent is derived only when SetColumnValueDirect returns true.
				if (SetColumnValueDirect("Code", value))
				{
					// With a separator set, the code names its parent: "100.20" goes under "100".
					string separator = AccountFactory.HierarchySeparator;
					// An ordinal search for the last separator. With "." and "100.20.5" the index
					// is 6, so the parent code is "100.20". A null or empty separator, or a null
					// code, gives -1.
					int index = string.IsNullOrEmpty(separator) || value == null ? -1 : value.LastIndexOf(separator, StringComparison.Ordinal);
					// Index 0, as in ".5", is skipped, so no account is looked up under an empty
					// code.
					if (index > 0)
					{
						// The parent must already exist; if no account has that code, ParentUID
						// keeps its current value.
						Account parent = AccountFactory.GetFactory().GetAccount(mJob, value.Substring(0, index));
						// The check against this stops an account from becoming its own parent.
						if (parent != null && parent != this)
						{
							// Set through the property, so both the old and the new parent
							// recalculate their quantities.
							ParentUID = parent.UID;
						}
					}
				}
			}
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 300, HumanReadableIndex = 1f)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = AccountFactory.ASSEMBLY_AND_CLASS_NAME, HumanReadableIndex = 1.5f)]
		public Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set
			{
				// The old parent is read before the write, because afterwards Parent resolves to
				// the new one.
				Account oldParent = Parent as Account;
				if (SetColumnValueDirect("ParentUID", value))
				{
					// The old and new parents' calculated quantities add this account's.
					if (oldParent != null)
					{
						// The old parent's calculated quantities must drop this account's
						// contribution, so it recalculates and passes the change upward.
						oldParent.OnUtilizationUpdated(true, false);
					}
					Account parent = Parent as Account;
					if (parent != null)
					{
						// The new parent now adds this account, so it recalculates too. Both calls
						// happen only when the value actually changed.
						parent.OnUtilizationUpdated(true, false);
					}
				}
			}
		}

		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000, HumanReadableIndex = 20f, UseMemoEditor = true)]
		public string Notes
		{
			get { return GetColumnString("Notes"); }
			set { SetColumnValueDirect("Notes", value); }
		}

		[DatabaseColumn("IsQuantityCalculated", SqlDbType.Bit, 1, HumanReadableIndex = 1.99f)]
		public bool IsQuantityCalculated
		{
			get { return GetColumnBool("IsQuantityCalculated"); }
			set
			{
				// Only turning the flag on starts a recalculation. Turning it off leaves the last
				// calculated quantity stored and hides the mismatch warning.
				if (SetColumnValueDirect("IsQuantityCalculated", value) && value)
				{
					OnUtilizationUpdated(true, false);
				}
			}
		}

		[DatabaseColumn(QuantityColumnName, SqlDbType.Float, 8, HumanReadableIndex = 2f, DecimalPrecision = DecimalPrecision.Quantity, SummaryFormat = "{0:n}", IsCustomSummary = true)]
		[ViewDependentColumn(QuantityColumnName, ViewDependency.UnitOfMeasure)]
		public Quantity Quantity
		{
			get { return GetColumnQuantity(QuantityColumnName); }
			set
			{
				// When RecalculateQuantities sets this column, it bypasses the setter; this branch
				// runs for values written through the property.
				if (SetColumnValueDirect(QuantityColumnName, value))
				{
					Account parent = Parent as Account;
					if (parent != null)
					{
						// The parent is told because its calculated quantity may add this
						// account's quantity.
						parent.OnUtilizationUpdated(true, false);
					}
				}
			}
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 3f, IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			set
			{
				if (SetColumnValueDirect("UnitOfMeasureUID", value))
				{
					// A new unit changes both the conversion of this account's calculated quantity
					// and what its parent can add, so the walk starts at this account.
					OnUtilizationUpdated(true, false);
				}
			}
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get { return GetColumnGuid("AlternateUnitOfMeasureUID"); }
			// Unlike UnitOfMeasureUID, changing the alternate unit triggers no recalculation.
			set { SetColumnValueDirect("AlternateUnitOfMeasureUID", value); }
		}

		[DatabaseColumn("IsSecondaryQuantityCalculated", SqlDbType.Bit, 1, HumanReadableIndex = 3.001f)]
		public bool IsSecondaryQuantityCalculated
		{
			get { return GetColumnBool("IsSecondaryQuantityCalculated"); }
			set
			{
				// As with IsQuantityCalculated, only turning the flag on recalculates.
				if (SetColumnValueDirect("IsSecondaryQuantityCalculated", value) && value)
				{
					OnUtilizationUpdated(true, false);
				}
			}
		}

		[DatabaseColumn(SecondaryQuantityColumnName, SqlDbType.Float, 8, HumanReadableIndex = 3.01f, DecimalPrecision = DecimalPrecision.Quantity, SummaryFormat = "{0:n}", IsCustomSummary = true)]
		[ViewDependentColumn(SecondaryQuantityColumnName, ViewDependency.UnitOfMeasure)]
		public Quantity SecondaryQuantity
		{
			get { return GetColumnQuantity(SecondaryQuantityColumnName); }
			set
			{
				if (SetColumnValueDirect(SecondaryQuantityColumnName, value))
				{
					Account parent = Parent as Account;
					if (parent != null)
					{
						// The parent's calculated secondary quantity may add this one, depending
						// on IsQuantityContributorSecondary.
						parent.OnUtilizationUpdated(true, false);
					}
				}
			}
		}

		[DatabaseColumn("SecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 3.02f)]
		public Guid SecondaryUnitOfMeasureUID
		{
			get { return GetColumnGuid("SecondaryUnitOfMeasureUID"); }
			set
			{
				if (SetColumnValueDirect("SecondaryUnitOfMeasureUID", value))
				{
					// Recalculates this account and then its parents, as the primary unit setter
					// does.
					OnUtilizationUpdated(true, false);
				}
			}
		}

		public UnitOfMeasure SecondaryUnitOfMeasure
		{
			// Resolved through the factory on each read; RecalculateQuantities and the contributor
			// checks use this value.
			get { return UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, SecondaryUnitOfMeasureUID); }
		}

		[DatabaseColumn("AlternateSecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public Guid AlternateSecondaryUnitOfMeasureUID
		{
			get { return GetColumnGuid("AlternateSecondaryUnitOfMeasureUID"); }
			// Returned by GetAlternateUnitOfMeasureUID for the secondary unit column.
			set { SetColumnValueDirect("AlternateSecondaryUnitOfMeasureUID", value); }
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", HumanReadableIndex = 3.5f, IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				Guid currencyUid = GetColumnGuid("CurrencyUID");
				// An empty stored value falls back to the job's default currency, so storing
				// Guid.Empty makes the account follow that default.
				return currencyUid == Guid.Empty ? mJob.DefaultCurrencyUID : currencyUid;
			}
			set { SetColumnValueDirect("CurrencyUID", value); }
		}

		[DatabaseColumn("IsQuantityContributorPrimary", SqlDbType.Bit, 1, EnablingProperty = "IsQuantityContributorPrimaryAllowed", HumanReadableIndex = 99.0f)]
		public bool IsQuantityContributorPrimary
		{
			get { return GetColumnBool("IsQuantityContributorPrimary"); }
			// The EnablingProperty links each contributor flag to its matching Allowed property.
			set { SetContributorFlag("IsQuantityContributorPrimary", value); }
		}

		[DatabaseColumn("IsQuantityContributorPrimaryToSecondary", SqlDbType.Bit, 1, EnablingProperty = "IsQuantityContributorPrimaryToSecondaryAllowed", HumanReadableIndex = 99.1f)]
		public bool IsQuantityContributorPrimaryToSecondary
		{
			get { return GetColumnBool("IsQuantityContributorPrimaryToSecondary"); }
			set { SetContributorFlag("IsQuantityContributorPrimaryToSecondary", value); }
		}

		[DatabaseColumn("IsQuantityContributorSecondary", SqlDbType.Bit, 1, EnablingProperty = "IsQuantityContributorSecondaryAllowed", HumanReadableIndex = 99.2f)]
		public bool IsQuantityContributorSecondary
		{
			get { return GetColumnBool("IsQuantityContributorSecondary"); }
			set { SetContributorFlag("IsQuantityContributorSecondary", value); }
		}

		/// <summary>A contributor flag decides what the parent's calculated quantities add.</summary>
		private void SetContributorFlag(string columnName, bool value)
		{
			// Only the parent recalculates, since the flag changes what the parent adds and not
			// this account's own quantity.
			if (SetColumnValueDirect(columnName, value))
			{
				Account parent = Parent as Account;
				if (parent != null)
				{
					parent.OnUtilizationUpdated(true, false);
				}
			}
		}

		[DatabaseColumn("IsUtilized", SqlDbType.Bit, 1, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public bool IsUtilized
		{
			// Written by RefreshIsUtilized. The column is marked read-only for display, but the
			// setter itself stores any value.
			get { return GetColumnBool("IsUtilized"); }
			set { SetColumnValueDirect("IsUtilized", value); }
		}

		[DatabaseColumn("BudgetItemUID", SqlDbType.UniqueIdentifier, 16, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
		public Guid BudgetItemUID
		{
			// BudgetItem treats Guid.Empty as no budget item and returns null.
			get { return GetColumnGuid("BudgetItemUID"); }
			set { SetColumnValueDirect("BudgetItemUID", value); }
		}

		#region User tags and user defined fields

		/// <summary>
		/// Twenty tag columns whose HumanReadableIndex 9.01 to 9.20 keeps them in order; the
		/// captions are supplied dynamically.
		/// </summary>
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.01f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag1UID { get { return GetColumnGuid("UserTag1UID"); } set { SetColumnValueDirect("UserTag1UID", value); } }
		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.02f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag2UID { get { return GetColumnGuid("UserTag2UID"); } set { SetColumnValueDirect("UserTag2UID", value); } }
		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.03f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag3UID { get { return GetColumnGuid("UserTag3UID"); } set { SetColumnValueDirect("UserTag3UID", value); } }
		[DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.04f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag4UID { get { return GetColumnGuid("UserTag4UID"); } set { SetColumnValueDirect("UserTag4UID", value); } }
		[DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.05f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag5UID { get { return GetColumnGuid("UserTag5UID"); } set { SetColumnValueDirect("UserTag5UID", value); } }
		[DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.06f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag6UID { get { return GetColumnGuid("UserTag6UID"); } set { SetColumnValueDirect("UserTag6UID", value); } }
		[DatabaseColumn("UserTag7UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.07f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag7UID { get { return GetColumnGuid("UserTag7UID"); } set { SetColumnValueDirect("UserTag7UID", value); } }
		[DatabaseColumn("UserTag8UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.08f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag8UID { get { return GetColumnGuid("UserTag8UID"); } set { SetColumnValueDirect("UserTag8UID", value); } }
		[DatabaseColumn("UserTag9UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.09f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag9UID { get { return GetColumnGuid("UserTag9UID"); } set { SetColumnValueDirect("UserTag9UID", value); } }
		[DatabaseColumn("UserTag10UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.10f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag10UID { get { return GetColumnGuid("UserTag10UID"); } set { SetColumnValueDirect("UserTag10UID", value); } }
		[DatabaseColumn("UserTag11UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.11f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag11UID { get { return GetColumnGuid("UserTag11UID"); } set { SetColumnValueDirect("UserTag11UID", value); } }
		[DatabaseColumn("UserTag12UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.12f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag12UID { get { return GetColumnGuid("UserTag12UID"); } set { SetColumnValueDirect("UserTag12UID", value); } }
		[DatabaseColumn("UserTag13UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.13f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag13UID { get { return GetColumnGuid("UserTag13UID"); } set { SetColumnValueDirect("UserTag13UID", value); } }
		[DatabaseColumn("UserTag14UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.14f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag14UID { get { return GetColumnGuid("UserTag14UID"); } set { SetColumnValueDirect("UserTag14UID", value); } }
		[DatabaseColumn("UserTag15UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.15f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag15UID { get { return GetColumnGuid("UserTag15UID"); } set { SetColumnValueDirect("UserTag15UID", value); } }
		[DatabaseColumn("UserTag16UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.16f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag16UID { get { return GetColumnGuid("UserTag16UID"); } set { SetColumnValueDirect("UserTag16UID", value); } }
		[DatabaseColumn("UserTag17UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.17f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag17UID { get { return GetColumnGuid("UserTag17UID"); } set { SetColumnValueDirect("UserTag17UID", value); } }
		[DatabaseColumn("UserTag18UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.18f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag18UID { get { return GetColumnGuid("UserTag18UID"); } set { SetColumnValueDirect("UserTag18UID", value); } }
		[DatabaseColumn("UserTag19UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.19f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag19UID { get { return GetColumnGuid("UserTag19UID"); } set { SetColumnValueDirect("UserTag19UID", value); } }
		[DatabaseColumn("UserTag20UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.20f, FactoryName = UserTagFactory.FactoryName, IsCaptionDynamic = true)]
		public Guid UserTag20UID { get { return GetColumnGuid("UserTag20UID"); } set { SetColumnValueDirect("UserTag20UID", value); } }

		/// <summary>
		/// Ten free-text columns of 250 characters, ordered after the tags by HumanReadableIndex
		/// 9.51 to 9.60.
		/// </summary>
		[DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.51f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined1 { get { return GetColumnString("UserDefined1"); } set { SetColumnValueDirect("UserDefined1", value); } }
		[DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.52f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined2 { get { return GetColumnString("UserDefined2"); } set { SetColumnValueDirect("UserDefined2", value); } }
		[DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.53f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined3 { get { return GetColumnString("UserDefined3"); } set { SetColumnValueDirect("UserDefined3", value); } }
		[DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.54f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined4 { get { return GetColumnString("UserDefined4"); } set { SetColumnValueDirect("UserDefined4", value); } }
		[DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.55f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined5 { get { return GetColumnString("UserDefined5"); } set { SetColumnValueDirect("UserDefined5", value); } }
		[DatabaseColumn("UserDefined6", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.56f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined6 { get { return GetColumnString("UserDefined6"); } set { SetColumnValueDirect("UserDefined6", value); } }
		[DatabaseColumn("UserDefined7", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.57f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined7 { get { return GetColumnString("UserDefined7"); } set { SetColumnValueDirect("UserDefined7", value); } }
		[DatabaseColumn("UserDefined8", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.58f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined8 { get { return GetColumnString("UserDefined8"); } set { SetColumnValueDirect("UserDefined8", value); } }
		[DatabaseColumn("UserDefined9", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.59f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined9 { get { return GetColumnString("UserDefined9"); } set { SetColumnValueDirect("UserDefined9", value); } }
		[DatabaseColumn("UserDefined10", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.60f, IsHyperlinkingAllowed = true, IsCaptionDynamic = true)]
		public string UserDefined10 { get { return GetColumnString("UserDefined10"); } set { SetColumnValueDirect("UserDefined10", value); } }

		#endregion

		#endregion
	}
}
