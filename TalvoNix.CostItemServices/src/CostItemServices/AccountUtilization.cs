/*
 * Keeps one grid row per account, plus an unassigned row whose Account is null and whose
 * AccountUID is empty. Each row mirrors its account's fields and works out how much cost, pay
 * cost, man hours and schedule span land on that account. Refresh runs three steps in order:
 * RefreshItems brings the child cost-item and employment utilization rows in line with what
 * charges the account, Recalculate fills the roll-up columns from GetTotalsForAccount and the
 * stored totals of child accounts, and UpdateAccountTotalCostsAndManHours writes each item's and
 * employment's share onto those child rows. Recalculate reads the columns already stored on child
 * accounts, so children must be refreshed before their parents. The indexed cost columns read
 * static name and index arrays, which InitColumnIndexCaches must build first. Benchmark filters
 * and axis fields are inherited up the ParentUID chain, and budget values come from a cached
 * AccountBudgetItem that is checked again on every read.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.CostItemServices.BenchmarkServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.DataFoundationServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using System.Windows.Forms;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Budget;

namespace TalvoNix.CostItemServices
{
	[Serializable]
	public partial class AccountUtilization : BusinessObject, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings
	{
		/// <summary>
		/// Number of top-level cost categories. It sizes the top-level arrays and loops in this
		/// class. The top-level column attributes also declare NumberOfIndices = 10, so the two
		/// values must stay equal.
		/// </summary>
		private const int TopLevelCategoryCount = 10;
		/// <summary>
		/// Sort key for the unassigned row: a long run of 'z' so it compares after account sort
		/// keys.
		/// </summary>
		private static readonly string UnassignedHiddenSort = new string('z', 1000);
		/// <summary>
		/// Shared zero array returned when there is no budget item; its length is
		/// NumberOfCategories.
		/// </summary>
		private static readonly double[] mDummyCostArray = new double[CostCategoryManager.NumberOfCategories];
		/// <summary>
		/// Column names shared by every instance. They stay null until InitColumnIndexCaches fills
		/// them. The indexed setters write through these names.
		/// </summary>
		private static string[] mTopLevelUnitCostNames, mTopLevelTotalCostNames, mTotalCostNames, mPayCostNames;
		/// <summary>
		/// Column positions resolved once from the factory's column info for the names above. The
		/// indexed getters read through these positions, so each entry must line up with the name
		/// at the same index.
		/// </summary>
		private static int[] mTopLevelUnitCostIndexes, mTopLevelTotalCostIndexes, mTotalCostIndexes, mPayCostIndexes;

		/// <summary>
		/// Null for the unassigned row. Only the constructors assign it. Most mirrored properties
		/// below test it and fall back to an empty, zero or null value when it is missing.
		/// </summary>
		private Account mAccount;
		/// <summary>
		/// Filled only by the Benchmark getter. Once a benchmark is found, it stays cached for the
		/// lifetime of this instance.
		/// </summary>
		private Benchmark mBenchmark;
		/// <summary>
		/// Created by the two main constructors with this row as owner. It supplies the unit for
		/// SecondaryQuantity and receives writes to SecondaryUnitOfMeasureUID. DeleteEx deletes it,
		/// and Dispose only drops the reference.
		/// </summary>
		internal SecondaryUnit mSecondaryUmProvider;
		/// <summary>
		/// Cache behind the BudgetItem property. That getter checks it against the account's
		/// BudgetItemUID on every read and reloads it when they differ.
		/// </summary>
		private AccountBudgetItem mBudgetItem;

		/// <summary>
		/// Unlike the other constructors, this one neither creates the secondary unit provider nor
		/// writes AccountUID.
		/// </summary>
		protected internal AccountUtilization() {}

		#region Constructors

		/// <summary>
		/// A null account gives an empty AccountUID, which marks the unassigned row.
		/// </summary>
		protected internal AccountUtilization(Job job, Account account, AccountUtilizationFactory factory)
			: this(job, account == null ? Guid.Empty : account.UID, factory)
		{
			// The chained constructor runs first, so Account is still null while that constructor
			// creates the secondary unit provider. The account is attached only here.
			mAccount = account;
		}

		/// <summary>
		/// This overload writes the UID but never resolves mAccount. Called on its own, it
		/// therefore gives a row whose Account is null even when accountUid is not empty.
		/// </summary>
		protected internal AccountUtilization(Job job, Guid accountUid, AccountUtilizationFactory factory)
			: base(job, factory)
		{
			// The provider is built with this row as its owner, and SecondaryQuantity later reads
			// its unit from this provider.
			mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit(this);
			// Writes the key column directly. The AccountUID setter writes the same way, and
			// RefreshItems calls it again later.
			SetColumnValueDirect("AccountUID", accountUid);
		}

		/// <summary>
		/// Rows loaded from stored values resolve their Account from the stored AccountUID.
		/// </summary>
		protected internal AccountUtilization(Job job, object[] columnValues, AccountUtilizationFactory factory)
			: base(job, columnValues, factory)
		{
			// The loaded-row path creates its own provider, because it does not chain through the
			// UID constructor.
			mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit(this);
			// The base constructor has already loaded the stored columns, so AccountUID can be
			// read here to look the account up through the factory.
			mAccount = AccountFactory.GetFactory().GetAccount(mJob, AccountUID);
		}
		#endregion

		#region Instance Methods

		/// <summary>
		/// Init and SetDefaultValues only call the base class and add nothing for this row type.
		/// </summary>
		protected override void Init()
		{
			base.Init();
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
		}

		protected override void Dispose()
		{
			// Only the reference is dropped here. The provider object itself is removed only by
			// DeleteEx.
			mSecondaryUmProvider = null;
			base.Dispose();
		}

		/// <summary>
		/// Opening a record dialog on this row shows the account dialog rather than one for the
		/// utilization row.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return typeof(AccountRecordDialog);
		}

		/// <summary>
		/// The dialog edits the Account object, so for the unassigned row this returns null.
		/// </summary>
		public override BusinessObject GetRecordDialogBusinessObject()
		{
			return Account;
		}

		/// <summary>
		/// The unassigned row is entirely read-only. Quantities that the account calculates cannot
		/// be typed over.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			if (Account == null)
			{
				return true;
			}

			// Calculated quantities are read-only, and only the hand-entered case stays editable.
			// For example, if the account calculates its Quantity, a typed value is refused here.
			if (columnName == "Quantity" && IsQuantityCalculated)
			{
				return true;
			}

			if (columnName == "SecondaryQuantity" && IsSecondaryQuantityCalculated)
			{
				return true;
			}

			// Any column not caught above follows the base class rules.
			return base.IsColumnReadOnly(columnName, inputSource);
		}

		/// <summary>
		/// The unassigned row shows a fixed caption and blank quantities. The secondary unit is
		/// shown through the account.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			if (Account == null)
			{
				if (columnName == "Code")
				{
					// Code returns null when there is no account, so the unassigned row gets its
					// fixed caption here instead.
					return UIContent.AccountUtilizationUnassigned;
				}

				// Returning null shows blank cells. The Quantity getter itself still reports
				// Quantity.Zero for these rows.
				if (columnName == "Quantity" || columnName == "SecondaryQuantity")
				{
					return null;
				}
			}
			else if (columnName == "SecondaryUnitOfMeasureUID")
			{
				// The display text of the secondary unit comes from the account, which owns that
				// column. This row only mirrors the account's value.
				return Account.GetDisplayColumnValue("SecondaryUnitOfMeasureUID");
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			// The base style comes first. The account-level style is then layered on using the
			// hierarchy level, and level 1 is passed for the unassigned row.
			DisplayStyle ds = base.GetDisplayStyle(columnName);
			ds = Account.GetDisplayStyle(ds, Account == null ? 1 : Account.HierarchyLevel);

			// Quantities entered by hand, rather than calculated, are highlighted, as are units
			// that do not match.
			if (columnName == "Quantity" && !IsQuantityCalculated)
			{
				// The checks form an else-if chain, so a column picks up at most one flag here.
				// IsQuantityCalculated is false when there is no account, so the unassigned row's
				// Quantity cell always gets Attention.
				ds |= DisplayStyle.Attention;
			}
			else if (columnName == "SecondaryQuantity" && !IsSecondaryQuantityCalculated)
			{
				ds |= DisplayStyle.Attention;
			}
			else if (columnName == "UnitOfMeasureUID" && Account != null && Account.HasMismatchedPrimaryUnits)
			{
				ds |= DisplayStyle.Attention;
			}
			else if (columnName == "SecondaryUnitOfMeasureUID" && Account != null && Account.HasMismatchedSecondaryUnits)
			{
				ds |= DisplayStyle.Attention;
			}
			else if (columnName.StartsWith("Benchmark"))
			{
				// The prefix test matches every column whose name starts with "Benchmark",
				// including the filter-text and axis columns, and leaves it to the CostItem helper
				// to pick the style.
				ds |= CostItem.GetBenchmarkClassDisplayStyle(this, columnName);
			}

			return ds;
		}

		/// <summary>
		/// Removes the secondary unit provider and every dependent utilization row, passing this
		/// object as the caller.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			// The provider goes first, then each dependent cost-item row and employment row is
			// deleted with this row as caller and the second argument true.
			mSecondaryUmProvider.Delete();
			// CostItemUtilizations returns a fresh array, so deleting rows inside the loop does
			// not disturb the enumeration.
			foreach (AccountCostItemUtilization costItemUtilization in CostItemUtilizations)
			{
				costItemUtilization.Delete(this, true);
			}
			foreach (AccountEmploymentUtilization employmentUtilization in EmploymentUtilizations)
			{
				employmentUtilization.Delete(this, true);
			}

			// No further objects are handed back to the caller of DeleteEx.
			return null;
		}
		#endregion

		#region Properties

		public Account Account
		{
			get { return mAccount; }
		}

		public AccountCostItemUtilization[] CostItemUtilizations
		{
			get
			{
				// No cache: each read queries the factory for rows whose AccountUtilizationUID
				// equals this UID and builds a new array. Loops that read this property more than
				// once repeat the query.
				return AccountCostItemUtilizationFactory.GetFactory().GetBusinessObjects(mJob, "AccountUtilizationUID", UID).OfType<AccountCostItemUtilization>().ToArray();
			}
		}

		public AccountEmploymentUtilization[] EmploymentUtilizations
		{
			get
			{
				// Same query pattern as CostItemUtilizations, for employment rows. A new array is
				// built on every access.
				return AccountEmploymentUtilizationFactory.GetFactory().GetBusinessObjects(mJob, "AccountUtilizationUID", UID).OfType<AccountEmploymentUtilization>().ToArray();
			}
		}

		/// <summary>
		/// Builds the static column names and indexes once per process. The indexed getters and
		/// setters below read these arrays, so this must run before any of them.
		/// </summary>
		internal static void InitColumnIndexCaches()
		{
			// The first names array doubles as the built-once flag. Once it is non-null, the whole
			// block is skipped and the existing names and indexes are kept.
			if (mTopLevelUnitCostNames == null)
			{
				mTopLevelUnitCostNames = new string[TopLevelCategoryCount];
				mTopLevelTotalCostNames = new string[TopLevelCategoryCount];
				mTopLevelUnitCostIndexes = new int[TopLevelCategoryCount];
				mTopLevelTotalCostIndexes = new int[TopLevelCategoryCount];

				// For example, i = 2 produces "_TopLevelCategoryUnitCost@2" and
				// "_TopLevelCategoryTotalCost@2". Their positions are then read from the factory,
				// which must know every such indexed name.
				for (int i = 0; i < TopLevelCategoryCount; ++i)
				{
					mTopLevelUnitCostNames[i] = "_TopLevelCategoryUnitCost@" + i;
					mTopLevelTotalCostNames[i] = "_TopLevelCategoryTotalCost@" + i;
					mTopLevelUnitCostIndexes[i] = AccountUtilizationFactory.GetFactory().GetColumnInfo(mTopLevelUnitCostNames[i]).mColumnIndex;
					mTopLevelTotalCostIndexes[i] = AccountUtilizationFactory.GetFactory().GetColumnInfo(mTopLevelTotalCostNames[i]).mColumnIndex;
				}

				// The full category arrays use NumberOfCostCategories, not TopLevelCategoryCount,
				// so their length follows the category manager.
				mTotalCostNames = new string[CostCategoryManager.NumberOfCostCategories];
				mPayCostNames = new string[CostCategoryManager.NumberOfCostCategories];
				mTotalCostIndexes = new int[CostCategoryManager.NumberOfCostCategories];
				mPayCostIndexes = new int[CostCategoryManager.NumberOfCostCategories];

				// Builds "_CategoryTotalCost@i" and "_CategoryPayCost@i" for each category and
				// resolves their positions the same way as the top-level loop.
				for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; ++i)
				{
					mTotalCostNames[i] = "_CategoryTotalCost@" + i;
					mPayCostNames[i] = "_CategoryPayCost@" + i;
					mTotalCostIndexes[i] = AccountUtilizationFactory.GetFactory().GetColumnInfo(mTotalCostNames[i]).mColumnIndex;
					mPayCostIndexes[i] = AccountUtilizationFactory.GetFactory().GetColumnInfo(mPayCostNames[i]).mColumnIndex;
				}
			}
		}

		/// <summary>
		/// Order matters: membership rows first, then the totals, then the per-row shares. The
		/// account's budget is notified last.
		/// </summary>
		internal void Refresh(bool calculateAllCostCategories, bool calculatePayCosts)
		{
			RefreshItems();
			Recalculate(calculateAllCostCategories, calculatePayCosts);
			UpdateAccountTotalCostsAndManHours();

			// The unassigned row has no account to notify, so the budget notification is skipped
			// for it.
			if (Account != null)
			{
				// Both flags are passed as true.
				Account.OnBudgetUpdated(true, true);
			}
		}

		/// <summary>
		/// Brings the utilization rows in line with what charges this account. Existing rows are
		/// kept by being removed from the delete sets. Whatever is left in those sets after the
		/// loops is deleted at the end.
		/// </summary>
		internal void RefreshItems()
		{
			// Re-syncs the key column from the held account. Every factory query below filters on
			// AccountUID, so they all see the same value.
			AccountUID = mAccount == null ? Guid.Empty : mAccount.UID;

			// Every existing cost-item row starts out marked for deletion. Rows that are still
			// wanted are taken out of this set during the loops.
			var costItemUtilizationsToDelete = new LinkedHashSet<AccountCostItemUtilization>(CostItemUtilizations);
			// Existing employment rows are marked the same way. The factory calls below remove the
			// ones they find.
			var employmentUtilizationsToDelete = new LinkedHashSet<AccountEmploymentUtilization>(EmploymentUtilizations);

			// Items charged by default are always included, even for the unassigned row.
			var includedCostItems = new List<CostItem>(CostItemFactory.GetFactory().GetBusinessObjects(mJob, "DefaultAccountUID", AccountUID).OfType<CostItem>().Where(x => x.IsCBSItem && x.WbsCode != "0"));
			// Items whose default account is elsewhere are included only when an employment, fuel,
			// add-on or tax add-on points here. The unassigned row never gathers these.
			if (AccountUID != Guid.Empty)
			{
				// Employments charged here through either their main account or their fuel account
				// are gathered into one list.
				var employments = new ArrayList();
				employments.AddRange(EmploymentFactory.GetFactory().GetBusinessObjects(mJob, "AccountUID", AccountUID));
				if (AccountUID != Guid.Empty)
				{
					employments.AddRange(EmploymentFactory.GetFactory().GetBusinessObjects(mJob, "FuelAccountUID", AccountUID));
				}
				// When maintenance is summarized to the employment's account, dependent
				// employments do not pull their item in on their own.
				var reasonForInclusionEmployments = employments.OfType<ResourceEmployment>().Where(x => x.CostItem.IsCBSItem && (!mJob.IsMaintenanceSummarizedToEmploymentAccount || !x.IsDependentEmployment) &&
					(x.CostItem.DefaultAccountUID != x.AccountUID || (x.FuelAccountUID != Guid.Empty && x.CostItem.DefaultAccountUID != x.FuelAccountUID)));
				// Distinct only removes repeats within this source. The same item can also arrive
				// from an add-on or the default query, so the main loop may visit it twice, and
				// the second visit then finds the row made on the first.
				includedCostItems.AddRange(reasonForInclusionEmployments.Select(x => x.CostItem).Distinct());

				// Items whose default account is this one were already gathered by the default
				// query. Only add-ons that redirect an item from elsewhere to this account are
				// kept.
				var reasonForInclusionAddOns = CostItemAddOnFactory.GetFactory().GetBusinessObjects(mJob, "AccountUID", AccountUID).OfType<CostItemAddOn>().Where(x => CostItemFactory.GetFactory().GetCostItem(mJob, x.CostItemUID).DefaultAccountUID != x.AccountUID);
				// Each qualifying add-on contributes its cost item, looked up by CostItemUID.
				// Distinct keeps one entry per item from this source.
				includedCostItems.AddRange(reasonForInclusionAddOns.Select(x => CostItemFactory.GetFactory().GetCostItem(mJob, x.CostItemUID)).Distinct());

				// Tax add-ons follow the same rule: only those whose item defaults to another
				// account bring that item in.
				var reasonForInclusionTaxAddOns = TaxAddOnFactory.GetFactory().GetBusinessObjects(mJob, "AccountUID", AccountUID).OfType<TaxAddOn>().Where(x => x.CostItem.DefaultAccountUID != x.AccountUID);
				includedCostItems.AddRange(reasonForInclusionTaxAddOns.Select(x => x.CostItem).Distinct());
			}

			// Creates or keeps one cost-item row per included item, and one employment row per
			// non-dependent employment of that item.
			foreach (CostItem costItem in includedCostItems)
			{
				// Looks up an existing row for this account and item. A null result means none
				// exists yet.
				AccountCostItemUtilization utilization = AccountCostItemUtilizationFactory.GetFactory().GetAccountCostItemUtilization(mJob, this, costItem);
				if (utilization != null)
				{
					// A matched row survives, because only what is left in the set gets deleted at
					// the end.
					costItemUtilizationsToDelete.Remove(utilization);
				}
				else
				{
					// Newly created rows were never in the delete set, so they cannot be removed
					// by the deletion loops below.
					utilization = AccountCostItemUtilizationFactory.GetFactory().CreateAccountCostItemUtilization(mJob, this, costItem);

					// Contributor flags are set only on rows created here with a matching default
					// account. Existing rows keep whatever the user chose.
					if (AccountUID != Guid.Empty && AccountUID == costItem.DefaultAccountUID)
					{
						utilization.IsQuantityContributorPrimary = true;
						utilization.IsQuantityContributorSecondary = true;
					}
				}

				// Dependent employments are skipped here, so only top-level assembly employments
				// get their own rows.
				foreach (AssemblyEmployment employment in costItem.Employments.OfType<AssemblyEmployment>().Where(x => !x.IsDependentEmployment))
				{
					// Rows found here are taken out of employmentUtilizationsToDelete by the
					// factory call.
					AccountEmploymentUtilizationFactory.GetFactory().GetOrCreateAccountEmploymentUtilization(mJob, utilization, employment, employmentUtilizationsToDelete);
				}

				// Non-dependent resource employments are handled separately because their creation
				// must be known to set the contributor flag.
				foreach (ResourceEmployment employment in costItem.Employments.OfType<ResourceEmployment>().Where(x => !x.IsDependentEmployment))
				{
					bool wasCreated;
					// wasCreated is true only when the factory made a new row, which keeps an
					// existing row's contributor flag as the user left it.
					AccountEmploymentUtilization employmentUtilization = AccountEmploymentUtilizationFactory.GetFactory().GetOrCreateAccountEmploymentUtilization(mJob, utilization, employment, employmentUtilizationsToDelete, out wasCreated);
					// A resource employment charged here, on an item defaulting elsewhere, becomes
					// a primary quantity contributor only on its first creation.
					if (wasCreated && AccountUID == employment.AccountUID && employment.AccountUID != costItem.DefaultAccountUID)
					{
						employmentUtilization.IsQuantityContributorPrimary = true;
					}
				}
			}

			// Deletion runs after all lookups, so a row still matched by a later item is never
			// deleted by mistake.
			foreach (AccountCostItemUtilization deleteCostItem in costItemUtilizationsToDelete)
			{
				// Leftover rows no longer charge this account. Each is deleted with this row as
				// caller and the second argument true, matching DeleteEx.
				deleteCostItem.Delete(this, true);
			}
			// Employment rows not found by any factory call in the loops above are removed in the
			// same way.
			foreach (AccountEmploymentUtilization deleteEmployment in employmentUtilizationsToDelete)
			{
				deleteEmployment.Delete(this, true);
			}
		}

		/// <summary>
		/// Recomputes this row's cost, pay, hour and date columns. The Node* hour columns keep only
		/// this account's own items, while the other columns add every child's already stored
		/// totals. Children must therefore be recalculated before their parent.
		/// </summary>
		private void Recalculate(bool calculateAllCostCategories, bool calculatePayCosts)
		{
			// Top-level arrays always exist, so the top-level totals and TotalCost are computed on
			// every call, whatever the two flags say.
			int topLevelIndicesLength = TopLevelCategoryCount;
			var topLevelTotalCosts = new double[topLevelIndicesLength];
			// A null array switches that measure off in GetTotalsForAccount and AddValues, and
			// also leaves the matching columns unwritten below.
			double[] totalCosts = calculateAllCostCategories ? new double[CostCategoryManager.NumberOfCostCategories] : null;
			double[] payCosts = calculatePayCosts ? new double[CostCategoryManager.NumberOfCostCategories] : null;
			// Index 0 is man hours, 1 is maintenance man hours and 2 is equipment hours, as filled
			// by GetTotalsForAccount.
			var hours = new double[3];

			// Only leaf, non-suspended items whose default account is this one start the totals.
			// Costs they send to other accounts are subtracted, and costs other items charge here
			// are added, inside GetTotalsForAccount.
			List<CostItem> costItems = CostItemUtilizations.Select(u => u.CostItem).Where(c => c.DefaultAccountUID == AccountUID && c.IsLeaf && !c.IsSuspended).ToList();
			GetTotalsForAccount(mJob, AccountUID, costItems, topLevelTotalCosts, totalCosts, payCosts, hours);

			// Only indexes 0 and 1 are read back here.
			double manHours = hours[0];
			double manHoursMaintenance = hours[1];
			// For example, 40 own man hours and 8 maintenance hours give 48 with maintenance.
			double manHoursWithMaintenance = manHours + manHoursMaintenance;

			// The Node* columns are written before the child loop, so they hold this account's own
			// hours only. For example, own 40 h plus children 25 h gives NodeManHours 40 and
			// ManHours 65.
			NodeManHours = manHours;
			NodeManHoursMaintenance = manHoursMaintenance;
			NodeManHoursWithMaintenance = manHoursWithMaintenance;

			// Own total before children, as the sum of the ten top-level categories. For example,
			// 700 and 300 in two categories give 1000.
			double totalCost = topLevelTotalCosts.Sum();

			// The unassigned row has an empty AccountUID and never rolls up children.
			if (AccountUID != Guid.Empty)
			{
				// Children are found through ParentUID, and their stored columns are read as they
				// are. Stale child values would flow straight into this row.
				foreach (AccountUtilization child in Children)
				{
					for (int i = 0; i < topLevelIndicesLength; ++i)
					{
						// For example, own category value 1000 plus children at 300 and 200 gives
						// 1500 for that category.
						topLevelTotalCosts[i] += child.GetTopLevelCategoryTotalCost(i);
					}
					// The child's TotalCost is added separately from its category columns, so
					// totalCost stays the sum of top-level categories across the whole subtree.
					totalCost += child.TotalCost;

					if (calculateAllCostCategories)
					{
						// totalCosts is non-null whenever this flag is true, because it was
						// allocated under the same flag above.
						for (int i = 0; i < totalCosts.Length; ++i)
						{
							totalCosts[i] += child.GetCategoryTotalCost(i);
						}
					}

					if (calculatePayCosts)
					{
						for (int i = 0; i < payCosts.Length; ++i)
						{
							payCosts[i] += child.GetCategoryPayCost(i);
						}
					}

					// Children's ManHours already include their own children, so grandchildren
					// reach this row through their parent.
					manHours += child.ManHours;
					manHoursMaintenance += child.ManHoursMaintenance;
					manHoursWithMaintenance += child.ManHoursWithMaintenance;
				}
			}

			// The column writes are bracketed by BeginEdit/EndEdit. The early return that avoids
			// writes when nothing changed has to stay inside this bracket.
			BeginEdit();
			// Each top-level slot gets both its total and its per-unit cost, the latter computed
			// from the same total over Quantity.
			for (int i = 0; i < topLevelIndicesLength; ++i)
			{
				SetTopLevelCategoryTotalCost(i, topLevelTotalCosts[i]);
				// A zero Quantity has its quotient passed through GetGoodValue. For example, 1200
				// over 40 units gives 30 per unit.
				SetTopLevelCategoryUnitCost(i, GetGoodValue(topLevelTotalCosts[i] / Quantity));
			}

			// For example, a total of 5000 over a Quantity of 200 gives a UnitCost of 25.
			UnitCost = GetGoodValue(totalCost / Quantity);
			// TotalCost includes child accounts, while NodeManHours above kept only own hours.
			TotalCost = totalCost;

			// When the flag is false, the category columns keep whatever values they held before
			// this call.
			if (calculateAllCostCategories)
			{
				for (int i = 0; i < totalCosts.Length; ++i)
				{
					SetCategoryTotalCost(i, totalCosts[i]);
				}
			}

			// Pay-cost columns are likewise written only when pay costs were gathered.
			if (calculatePayCosts)
			{
				for (int i = 0; i < payCosts.Length; ++i)
				{
					SetCategoryPayCost(i, payCosts[i]);
				}

				// The PayCost column takes index 0 of the pay-cost categories, not the sum of all
				// categories.
				PayCost = payCosts[0];
			}

			// These hold own plus child hours, unlike the Node* columns written before the child
			// loop.
			ManHours = manHours;
			ManHoursMaintenance = manHoursMaintenance;
			ManHoursWithMaintenance = manHoursWithMaintenance;

			// Dates use the same filter as the costs but do not include child accounts. Only this
			// account's own leaf items set its schedule span.
			var dates = CostItemUtilizations.Select(u => u.CostItem).Where(c => c.IsLeaf && !c.IsSuspended && c.DefaultAccountUID == AccountUID).ToList();
			// Start takes the earliest date and Finish the latest. Each pair below follows the
			// same rule for its own kind of date.
			Start = MinDate(dates, c => c.Start);
			// MaxDate keeps empty dates, unlike MinDate, so an item without a Finish still takes
			// part in the comparison.
			Finish = MaxDate(dates, c => c.Finish);
			EarlyStart = MinDate(dates, c => c.EarlyStart);
			EarlyFinish = MaxDate(dates, c => c.EarlyFinish);
			LateStart = MinDate(dates, c => c.LateStart);
			LateFinish = MaxDate(dates, c => c.LateFinish);
			ActualStart = MinDate(dates, c => c.ActualStart);
			ActualFinish = MaxDate(dates, c => c.ActualFinish);

			// Closes the edit bracket opened before the column writes.
			EndEdit();
		}

		private DateTime MinDate(List<CostItem> costItems, Func<CostItem, DateTime> selector)
		{
			// Empty dates are dropped before taking the minimum, so a single unset item date does
			// not pull Start down to the empty value. If no item has a date, the result is the
			// empty date.
			var dates = costItems.Select(c => selector(c)).Where(d => d != DataAccessManager.EmptyDateTime);

			// No items, or only items with empty dates, lead here.
			if (!dates.Any())
			{
				return DataAccessManager.EmptyDateTime;
			}

			// The earliest remaining date among the items is returned.
			return dates.Min();
		}

		private DateTime MaxDate(List<CostItem> costItems, Func<CostItem, DateTime> selector)
		{
			// Unlike MinDate, empty dates are not filtered out, so they take part in the maximum.
			var dates = costItems.Select(c => selector(c));
			// note: An EmptyDateTime is useful for dates where it is valid to have a date that is eariler than EmptyDateTime
			// that is the case here, since dates are not specified for budgeted costs, but must be specified for earned costs

			if (!dates.Any())
			{
				// This branch is reached only when the item list is empty.
				return DataAccessManager.EmptyDateTime;
			}

			// The latest of all selected dates is returned, empty ones included.
			return dates.Max();
		}

		/// <summary>
		/// Adds into the caller's arrays: first each item charged to this account by default, then
		/// the costs other items charge here. Any array may be null to skip that measure. hours
		/// holds man hours, maintenance man hours and equipment hours, at indexes 0, 1 and 2.
		/// </summary>
		public static void GetTotalsForAccount(Job job, Guid accountUID, List<CostItem> costItems, double[] topLevelTotalCosts, double[] totalCosts, double[] payCosts, double[] hours)
		{
			// The caller chooses the items. Recalculate passes only leaf, non-suspended items
			// whose default account is this one.
			foreach (CostItem costItem in costItems)
			{
				// Each cast gives null for items of other types, so the add-on blocks below run
				// only for the matching subtype.
				DependentCostItem dependentCostItem = costItem as DependentCostItem;
				BusinessTaxCostItem businessTaxCostItem = costItem as BusinessTaxCostItem;

				if (topLevelTotalCosts != null)
				{
					for (int i = 0; i < TopLevelCategoryCount; ++i)
					{
						// The whole item's top-level totals are added first. Parts sent to other
						// accounts are subtracted afterwards.
						topLevelTotalCosts[i] += costItem.GetTopLevelCategoryTotalCost(i);
					}
				}

				if (totalCosts != null)
				{
					// The loop bound is the item's array length, so totalCosts must be at least
					// that long.
					double[] costItemTotalCost = costItem.GetTotalCosts();
					for (int i = 0; i < costItemTotalCost.Length; ++i)
					{
						totalCosts[i] += costItemTotalCost[i];
					}
				}

				if (payCosts != null)
				{
					// Same rule for pay costs: the caller's array must be at least as long as the
					// item's pay-cost array.
					double[] costItemPayCost = costItem.GetPayCosts();
					for (int i = 0; i < costItemPayCost.Length; ++i)
					{
						payCosts[i] += costItemPayCost[i];
					}
				}

				// Only detail-sourced items carry employments whose costs can sit on another
				// account. Items with other cost sources count whole.
				if (costItem.CostSource.IsDetail)
				{
					if (hours != null)
					{
						// The item's summary hours are added in full. Hours of employments charged
						// elsewhere are subtracted below by AddValues.
						hours[0] += costItem.ManHoursSummary;
						hours[1] += costItem.ManHoursMaintenance;
						// Equipment hours go to index 2. Recalculate does not read this slot.
						hours[2] += costItem.EquipHoursSummary;
					}

					// Only resource employments can carry their own main and fuel accounts. ToList
					// takes a snapshot before the loop.
					foreach (Employment employment in costItem.Employments.OfType<ResourceEmployment>().ToList())
					{
						// nonFuelCost here means the employment's main cost goes to a different
						// account, so it leaves this total. fuelCost means either there is no
						// separate fuel, or the fuel also goes elsewhere.
						bool nonFuelCost = employment.GetUtilizationAccountUID() != costItem.DefaultAccountUID;
						bool fuelCost = !employment.HasFuelCost || employment.GetFuelAccountUID() != costItem.DefaultAccountUID;

						if (nonFuelCost)
						{
							// If both parts leave, all employed costs are subtracted. If only the
							// main part leaves, the fuel stays here and only the non-fuel costs
							// are subtracted.
							AddValues(fuelCost ? employment.GetEmployedCosts() : employment.GetEmployedNonFuelCosts(), topLevelTotalCosts, totalCosts, payCosts, hours, employment, true);
						}

						// If the fuel alone goes elsewhere, only the fuel is subtracted. hours is
						// null because the work hours remain on this account.
						if (fuelCost && !nonFuelCost)
						{
							AddValues(employment.GetEmployedFuelCosts(), topLevelTotalCosts, totalCosts, payCosts, null, employment, true);
						}
					}
				}

				// Dependent items can route add-ons to other accounts, so those amounts leave this
				// total.
				if (dependentCostItem != null)
				{
					// Add-ons with an empty AccountUID follow the item's default account and stay
					// in its total. Only add-ons pointed at another account are taken out.
					foreach (CostItemAddOn addOn in dependentCostItem.AddOns.OfType<CostItemAddOn>().Where(x => x.AccountUID != Guid.Empty && x.AccountUID != costItem.DefaultAccountUID))
					{
						// Subtracted with null hours and null employment, so only the cost arrays
						// change and the pay factor is 1.
						AddValues(addOn.GetTotalCosts(), topLevelTotalCosts, totalCosts, payCosts, null, null, true);
					}
				}
				if (businessTaxCostItem != null)
				{
					// Business-tax items do the same for tax add-ons that point to another
					// account.
					foreach (TaxAddOn addOn in businessTaxCostItem.TaxAddOns.OfType<TaxAddOn>().Where(x => x.AccountUID != Guid.Empty && x.AccountUID != costItem.DefaultAccountUID))
					{
						AddValues(addOn.GetTotalCosts(), topLevelTotalCosts, totalCosts, payCosts, null, null, true);
					}
				}
			}

			// Second pass, the mirror of the first: costs that employments and add-ons of other
			// accounts' items charge to this account are added. An empty AccountUID collects
			// nothing here.
			if (accountUID != Guid.Empty)
			{
				// From here, employments on other accounts' items that charge this account through
				// either their main or their fuel account are added.
				var employments = new ArrayList();
				// Main-account and fuel-account matches are gathered by two separate queries.
				employments.AddRange(EmploymentFactory.GetFactory().GetBusinessObjects(job, "AccountUID", accountUID));
				employments.AddRange(EmploymentFactory.GetFactory().GetBusinessObjects(job, "FuelAccountUID", accountUID));
				// Only CBS, non-suspended, detail-sourced items whose default account is elsewhere
				// qualify. Items defaulting here were handled in the first pass.
				var externalEmployments = employments.OfType<ResourceEmployment>().Where(x => x.CostItem.IsCBSItem && !x.CostItem.IsSuspended && x.CostItem.CostSource.IsDetail && x.CostItem.DefaultAccountUID != accountUID).ToList();
				// An employment whose main and fuel accounts are both this one comes back from
				// both queries. Distinct keeps it from being added twice.
				externalEmployments = externalEmployments.Distinct().ToList();

				// An index loop is needed because maintenance labour members are appended to the
				// list while it is walked. A foreach would throw, and the appended members are
				// processed later in this same loop.
				for (int i = 0; i < externalEmployments.Count; ++i)
				{
					// Appended maintenance members are read here too, so their own dependent
					// employments are also scanned when the job summarizes maintenance to the
					// employment account.
					ResourceEmployment employment = externalEmployments[i];

					// With this job setting on, maintenance labour members follow the equipment
					// employment's account and are added here along with it.
					if (job.IsMaintenanceSummarizedToEmploymentAccount)
					{
						foreach (MaintenanceLaborAssemblyEmployment dependentEmployment in employment.DependentEmployments.OfType<MaintenanceLaborAssemblyEmployment>())
						{
							foreach (MaintenanceLaborResourceEmployment memberEmployment in dependentEmployment.MemberEmployments.OfType<MaintenanceLaborResourceEmployment>())
							{
								// Each appended member is checked later in this loop by the same
								// account tests as any other employment.
								externalEmployments.Add(memberEmployment);
							}
						}
					}

					// These are the inverse tests of the first pass: a part counts here when its
					// account equals this account.
					bool nonFuelCost = employment.GetUtilizationAccountUID() == accountUID;
					bool fuelCost = !employment.HasFuelCost || employment.GetFuelAccountUID() == accountUID;

					if (nonFuelCost)
					{
						// Example: main account here and fuel elsewhere gives nonFuelCost true and
						// fuelCost false, so only the non-fuel costs and the hours are added.
						AddValues(fuelCost ? employment.GetEmployedCosts() : employment.GetEmployedNonFuelCosts(), topLevelTotalCosts, totalCosts, payCosts, hours, employment, false);
					}

					// Only the fuel is charged here, so the hours (null) stay with the main
					// account.
					if (fuelCost && !nonFuelCost)
					{
						// Example: main account elsewhere and fuel here gives nonFuelCost false
						// and fuelCost true, so only the fuel costs are added.
						AddValues(employment.GetEmployedFuelCosts(), topLevelTotalCosts, totalCosts, payCosts, null, employment, false);
					}
				}

				// Add-ons whose own AccountUID is this account are added whole.
				foreach (CostItemAddOn addOn in CostItemAddOnFactory.GetFactory().GetBusinessObjects(job, "AccountUID", accountUID))
				{
					// The parent item decides whether the add-on counts. A suspended parent
					// contributes nothing.
					CostItem parentItem = addOn.ParentItem;
					// Suspended parents contribute nothing, and add-ons of items whose default
					// account is this one were already counted in the first pass.
					if (!parentItem.IsSuspended && parentItem.DefaultAccountUID != accountUID)
					{
						// Added with null employment, so the pay factor is 1 and hours are
						// untouched.
						AddValues(addOn.GetTotalCosts(), topLevelTotalCosts, totalCosts, payCosts, null, null, false);
					}
				}
				// Tax add-ons pointing here follow the same rule as cost-item add-ons.
				foreach (TaxAddOn taxAddOn in TaxAddOnFactory.GetFactory().GetBusinessObjects(job, "AccountUID", accountUID))
				{
					CostItem parentItem = taxAddOn.CostItem;
					if (!parentItem.IsSuspended && parentItem.DefaultAccountUID != accountUID)
					{
						AddValues(taxAddOn.GetTotalCosts(), topLevelTotalCosts, totalCosts, payCosts, null, null, false);
					}
				}
			}

			// Repeated additions and subtractions can leave floating-point residue. Values that
			// IsZero accepts are snapped to exactly 0 so a fully moved cost shows as zero.
			foreach (double[] arrayOfCategories in new double[][] {topLevelTotalCosts, totalCosts, payCosts, hours})
			{
				// Arrays the caller passed as null are skipped.
				if (arrayOfCategories != null)
				{
					for (int i = 0; i < arrayOfCategories.Length; i++)
					{
						// Values that are already exactly zero skip the IsZero check.
						if (arrayOfCategories[i] != 0)
						{
							if (IsZero(arrayOfCategories[i]))
							{
								arrayOfCategories[i] = 0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds source into each non-null array, or subtracts it when subtract is true.
		/// topLevelTotalCosts reads source through TopLevelCategoryIndices. The other arrays read
		/// source by matching index.
		/// </summary>
		private static void AddValues(double[] source, double[] topLevelTotalCosts, double[] totalCosts, double[] payCosts, double[] hours, Employment employment, bool subtract)
		{
			// Subtraction reuses the same loops, with every term multiplied by -1.
			int sign = subtract ? -1 : 1;
			if (topLevelTotalCosts != null)
			{
				for (int i = 0; i < TopLevelCategoryCount; ++i)
				{
					// Slot i reads source at the position TopLevelCategoryIndices[i], so the
					// top-level slots can map to any positions in the full category array.
					topLevelTotalCosts[i] += sign * source[CostCategoryManager.TopLevelCategoryIndices[i]];
				}
			}

			if (totalCosts != null)
			{
				for (int i = 0; i < totalCosts.Length; ++i)
				{
					// The full category arrays copy source position for position, so source must
					// be at least as long as totalCosts.
					totalCosts[i] += sign * source[i];
				}
			}

			if (payCosts != null)
			{
				try
				{
					// Pay costs are scaled by PayQuantity / TakeOffQuantity unless the pay item is
					// fixed final pay or any link is null, in which case the factor is 1. For
					// example, pay 80 over take-off 100 scales costs by 0.8. GetGoodValue falls
					// back to 0.
					double paymentFactor = employment != null && employment.CostItem != null && employment.CostItem.PayItem != null && employment.CostItem.PayItem.PaymentMethod != null && !employment.CostItem.PayItem.PaymentMethod.IsFixedFinalPay ? employment.GetGoodValue(employment.CostItem.PayQuantity / employment.CostItem.TakeOffQuantity, 0) : 1;
					// The factor is computed once and applied to every pay category.
					for (int i = 0; i < payCosts.Length; ++i)
					{
						// For example, a subtraction with factor 0.8 and a source value of 500
						// takes 400 off that pay category.
						payCosts[i] += sign * paymentFactor * source[i];
					}
				}
				catch (Exception e)
				{
					// Any failure here is logged and swallowed, so pay categories already added
					// before the throw stay added while the cost and hour arrays are still
					// updated.
					LogManager.Log(e);
				}
			}

			// Add-ons pass a null employment and therefore never move hours.
			if (employment != null && hours != null)
			{
				// Each hour kind is moved by its own helper, so a single employment adds to only
				// the slots that its flags select.
				hours[0] += sign * GetManHours(employment);
				hours[1] += sign * GetManHoursMaintenance(employment);
				hours[2] += sign * GetEquipHours(employment);
			}
		}

		/// <summary>
		/// Only man-count contributors that are not dependent employments count as direct man
		/// hours.
		/// </summary>
		private static double GetManHours(Employment employment)
		{
			// For example, a non-dependent man-count contributor with 40 actual work hours adds 40
			// here and 0 to maintenance.
			if (employment.IsManCountContributor && !employment.IsDependentEmployment)
			{
				return employment.ActualWorkHours;
			}

			return 0;
		}

		/// <summary>
		/// Dependent man-count contributors, such as maintenance labour, are counted as maintenance
		/// hours instead.
		/// </summary>
		private static double GetManHoursMaintenance(Employment employment)
		{
			if (employment.IsManCountContributor && employment.IsDependentEmployment)
			{
				return employment.ActualWorkHours;
			}

			return 0;
		}

		/// <summary>
		/// Counts any man-count contributor, dependent or not, so for one employment this equals
		/// GetManHours plus GetManHoursMaintenance.
		/// </summary>
		private static double GetManHoursWithMaintenance(Employment employment)
		{
			if (employment.IsManCountContributor)
			{
				return employment.ActualWorkHours;
			}

			return 0;
		}

		/// <summary>
		/// Sums the maintenance hours of the maintenance labour members hanging under an equipment
		/// employment. Employments that are not equipment contributors give 0.
		/// </summary>
		private static double GetManHoursMaintenanceForEquipment(ResourceEmployment employment)
		{
			// Non-equipment employments have no maintenance labour to sum.
			if (!employment.IsEquipmentCountContributor)
			{
				return 0;
			}

			var maintenanceHours = 0.0;

			// Each member's hours count only if GetManHoursMaintenance accepts it, that is, if it
			// is a dependent man-count contributor.
			foreach (MaintenanceLaborAssemblyEmployment dependentEmployment in employment.DependentEmployments.OfType<MaintenanceLaborAssemblyEmployment>())
			{
				foreach (MaintenanceLaborResourceEmployment memberEmployment in dependentEmployment.MemberEmployments.OfType<MaintenanceLaborResourceEmployment>())
				{
					maintenanceHours += GetManHoursMaintenance(memberEmployment);
				}
			}

			return maintenanceHours;
		}

		/// <summary>
		/// Equipment contributors report their actual work hours. Everything else gives 0.
		/// </summary>
		private static double GetEquipHours(Employment employment)
		{
			if (employment.IsEquipmentCountContributor)
			{
				return employment.ActualWorkHours;
			}

			return 0;
		}

		/// <summary>
		/// Fills the per-item and per-employment share of this account shown in the utilization
		/// grids. Every employment row is reset first, so rows that no longer charge here show zero
		/// rather than stale values.
		/// </summary>
		private void UpdateAccountTotalCostsAndManHours()
		{
			// Each cost-item row is worked out on its own. Its total is the sum of its
			// employments' shares plus any adjustment, or the item total for other cost sources.
			foreach (AccountCostItemUtilization costItemUtilization in CostItemUtilizations)
			{
				foreach (AccountEmploymentUtilization employmentUtilization in costItemUtilization.EmploymentUtilizations)
				{
					// Every employment row is reset first, including assembly rows and rows the
					// resource loop below never reaches.
					employmentUtilization.AccountTotalCost = 0;
					employmentUtilization.IncludeNonFuelCost = false;
					employmentUtilization.IncludeFuelCost = false;
					employmentUtilization.AccountTotalManHours = 0;
					employmentUtilization.AccountTotalManHoursMaintenance = 0;
					employmentUtilization.AccountTotalManHoursWithMaintenance = 0;
				}

				// The item is read from the row. The job is taken from the item rather than from
				// this row.
				CostItem costItem = costItemUtilization.CostItem;
				// The job setting for maintenance summarizing is read from the item's job.
				Job job = costItem.JobAttachedTo;
				double accountTotalCost = 0;
				double accountTotalManHours = 0;
				double accountTotalManHoursMaintenance = 0;
				double accountTotalManHoursWithMaintenance = 0;

				// Suspended items leave every share at zero, so their rows show nothing.
				if (!costItem.IsSuspended)
				{
					// Only plain cost items go through the employment breakdown. Dependent and
					// business-tax items use their add-ons instead.
					if (costItem.CostItemType == (int)CostItem.CostItemTypes.CostItem)
					{
						// Detail-sourced items are split per employment. Other cost sources give
						// their whole total to the default account.
						if (costItem.CostSource.IsDetail)
						{
							// Shares are worked out for each resource employment row on the item.
							foreach (AccountEmploymentUtilization employmentUtilization in costItemUtilization.EmploymentUtilizations)
							{
								// Assembly rows give null here and are skipped. They are filled
								// from their dependents further down.
								ResourceEmployment employment = employmentUtilization.Employment as ResourceEmployment;

								if (employment != null)
								{
									// true when the employment's main cost is charged to this
									// account.
									bool nonFuelCost = employment.GetUtilizationAccountUID() == AccountUID;
									// fuelCost here compares with this account.
									// fuelCostOrNoFuelCost also holds when the employment has no
									// separate fuel, in which case the whole employment follows
									// its main account.
									bool fuelCost = employment.GetFuelAccountUID() == AccountUID;
									bool fuelCostOrNoFuelCost = !employment.HasFuelCost || fuelCost;
									double accountTotalEmploymentCost = 0;
									double accountTotalEmploymentManHours = 0;
									double accountTotalEmploymentManHoursMaintenance = 0;
									double accountTotalEmploymentManHoursWithMaintenance = 0;

									// Three cases: both parts here gives the full cost. Only the
									// main part here gives total minus fuel. Only the fuel here
									// gives the fuel cost alone.
									if (fuelCostOrNoFuelCost && nonFuelCost)
									{
										accountTotalEmploymentCost = employment.TotalCost;
									}

									else if (nonFuelCost)
									{
										// For example, an employment total of 1000 with 200 from
										// GetEmployedFuelCost(0) leaves 800 on this account.
										accountTotalEmploymentCost = employment.TotalCost - employment.GetEmployedFuelCost(0);
									}

									else if (fuelCostOrNoFuelCost)
									{
										// This is the case where the fuel alone is charged here,
										// and this account receives only the fuel part.
										accountTotalEmploymentCost = employment.GetEmployedFuelCost(0);
									}

									// Hours follow the main account only, never the fuel account.
									if (nonFuelCost)
									{
										// Hours are taken through the same helpers as
										// GetTotalsForAccount, so the two places count hours
										// alike.
										accountTotalEmploymentManHours = GetManHours(employment);
										accountTotalEmploymentManHoursMaintenance = GetManHoursMaintenance(employment);
										accountTotalEmploymentManHoursWithMaintenance = GetManHoursWithMaintenance(employment);
									}

									// When maintenance is summarized to the employment's account,
									// its maintenance labour cost and hours ride along with the
									// equipment.
									if (nonFuelCost && job.IsMaintenanceSummarizedToEmploymentAccount)
									{
										// The maintenance labour total rides on the equipment
										// employment's share on this account.
										accountTotalEmploymentCost += employment.MaintenanceLaborTotalCost;

										// Maintenance hours from the equipment's labour members
										// count as both maintenance hours and hours with
										// maintenance.
										double maintenanceHours = GetManHoursMaintenanceForEquipment(employment);
										accountTotalEmploymentManHoursMaintenance += maintenanceHours;
										accountTotalEmploymentManHoursWithMaintenance += maintenanceHours;
									}

									// The row shows this account's share, not the employment's
									// full cost.
									employmentUtilization.AccountTotalCost = accountTotalEmploymentCost;
									employmentUtilization.IncludeNonFuelCost = nonFuelCost;
									// IncludeFuelCost is taken from the strict fuel test, so an
									// employment with no separate fuel shows false here even when
									// its whole cost is included.
									employmentUtilization.IncludeFuelCost = fuelCost;
									// Each employment's share adds into the item-level total
									// written at the end.
									accountTotalCost += accountTotalEmploymentCost;

									employmentUtilization.AccountTotalManHours = accountTotalEmploymentManHours;
									employmentUtilization.AccountTotalManHoursMaintenance = accountTotalEmploymentManHoursMaintenance;
									employmentUtilization.AccountTotalManHoursWithMaintenance = accountTotalEmploymentManHoursWithMaintenance;
									accountTotalManHours += accountTotalEmploymentManHours;
									accountTotalManHoursMaintenance += accountTotalEmploymentManHoursMaintenance;
									accountTotalManHoursWithMaintenance += accountTotalEmploymentManHoursWithMaintenance;
								}
							}

							// The item's adjustment amount is credited only to its default
							// account.
							if (costItem.DefaultAccountUID == AccountUID)
							{
								// The adjustment is credited only on the default account, so it is
								// never counted twice across accounts.
								accountTotalCost += costItem.GetAdjustmentAmount(0);
							}

							// Must run after the loop above: assembly rows are filled from the
							// child rows that were just computed, matched by
							// ParentEmploymentUtilizationUID.
							foreach (AccountEmploymentUtilization assemblyUtilization in costItemUtilization.EmploymentUtilizations.Where(e => e.Employment is AssemblyEmployment))
							{
								// Dependent rows are matched to their assembly row through
								// ParentEmploymentUtilizationUID.
								var dependentEmploymentUtilizations = costItemUtilization.EmploymentUtilizations.Where(e => e.ParentEmploymentUtilizationUID == assemblyUtilization.UID).ToList();

								// For example, dependents showing 300 and 200 give the assembly
								// row 500.
								assemblyUtilization.AccountTotalCost = dependentEmploymentUtilizations.Sum(e => e.AccountTotalCost);
								// The assembly row shows an inclusion flag if any of its
								// dependents has that flag set.
								assemblyUtilization.IncludeNonFuelCost = dependentEmploymentUtilizations.Any(e => e.IncludeNonFuelCost);
								assemblyUtilization.IncludeFuelCost = dependentEmploymentUtilizations.Any(e => e.IncludeFuelCost);

								assemblyUtilization.AccountTotalManHours = dependentEmploymentUtilizations.Sum(e => e.AccountTotalManHours);
								assemblyUtilization.AccountTotalManHoursMaintenance = dependentEmploymentUtilizations.Sum(e => e.AccountTotalManHoursMaintenance);
								assemblyUtilization.AccountTotalManHoursWithMaintenance = dependentEmploymentUtilizations.Sum(e => e.AccountTotalManHoursWithMaintenance);
							}

							// When maintenance is not summarized, maintenance labour employments
							// are charged to their own account directly. This is the complement of
							// the branch at 756, so each is counted once.
							if (!job.IsMaintenanceSummarizedToEmploymentAccount)
							{
								// Every maintenance labour resource employment on the item is
								// checked against this account.
								foreach (Employment employment in costItem.Employments.OfType<MaintenanceLaborResourceEmployment>())
								{
									// Those charged to this account add their full cost and hours
									// to the item's share.
									if (employment.GetUtilizationAccountUID() == AccountUID)
									{
										accountTotalCost += employment.TotalCost;
										accountTotalManHours += GetManHours(employment);
										accountTotalManHoursMaintenance += GetManHoursMaintenance(employment);
										accountTotalManHoursWithMaintenance += GetManHoursWithMaintenance(employment);
									}
								}
							}
						}
						else if (costItem.DefaultAccountUID == AccountUID)
						{
							// Non-detail items cannot split by employment, so the default account
							// receives the whole TotalCost.
							accountTotalCost += costItem.TotalCost;
						}
					}
					else if (costItemUtilization.CostItem is DependentCostItem)
					{
						// A dependent item's share here is the sum of the add-ons whose
						// utilization account is this one.
						DependentCostItem dependentCostItem = (DependentCostItem) costItemUtilization.CostItem;
						// Each add-on is checked on its own, so one item can split its cost across
						// several accounts.
						foreach (CostItemAddOn addOn in dependentCostItem.AddOns)
						{
							if (addOn.GetUtilizationAccountUID() == AccountUID)
							{
								accountTotalCost += addOn.TotalCost;
							}
						}
					}
					else if (costItemUtilization.CostItem is BusinessTaxCostItem)
					{
						// Business-tax items are summed the same way over their tax add-ons.
						BusinessTaxCostItem dependentCostItem = (BusinessTaxCostItem) costItemUtilization.CostItem;
						foreach (TaxAddOn addOn in dependentCostItem.TaxAddOns)
						{
							if (addOn.GetUtilizationAccountUID() == AccountUID)
							{
								accountTotalCost += addOn.TotalCost;
							}
						}
					}
					else if (costItem.DefaultAccountUID == AccountUID)
					{
						// Any other item type counts whole, and only on its default account.
						accountTotalCost += costItem.TotalCost;
					}
				}

				// Written after all branches, so a suspended or unmatched item gets zeros here.
				costItemUtilization.AccountTotalCost = accountTotalCost;
				costItemUtilization.AccountTotalManHours = accountTotalManHours;
				costItemUtilization.AccountTotalManHoursMaintenance = accountTotalManHoursMaintenance;
				costItemUtilization.AccountTotalManHoursWithMaintenance = accountTotalManHoursWithMaintenance;
			}
		}

		#endregion

		#region Database Columns

		/// <summary>
		/// The one stored key, marked unique and owner. It is empty for the unassigned row.
		/// </summary>
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", IsUnique = true, IsReadOnly = true, IsOwner = true)]
		public Guid AccountUID
		{
			get { return GetColumnGuid("AccountUID"); }
			set { SetColumnValueDirect("AccountUID", value); }
		}

		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0.1f, IsDisplayField = true, IsUniqueDescriptor = true, IsReadOnly = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string Code
		{
			// Not a stored column. For the unassigned row the display override supplies the
			// caption.
			get { return Account == null ? null : Account.Code; }
		}

		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 1000, IsDatabaseColumn = false)]
		public string HiddenSort
		{
			// Mirrors the account's sort key. The unassigned row uses the long run of 'z' instead.
			get { return Account == null ? UnassignedHiddenSort : Account.HiddenSort; }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 300, HumanReadableIndex = 1.0f, IsReadOnly = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string Description
		{
			get { return Account == null ? null : Account.Description; }
		}

		[DatabaseColumn("IsQuantityCalculated", SqlDbType.Bit, 1, HumanReadableIndex = 1.99f, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public bool IsQuantityCalculated
		{
			// Mirrors the account flag. It reports false with no account, which marks the
			// unassigned row's quantities for Attention.
			get { return Account != null && Account.IsQuantityCalculated; }
			set
			{
				// Writes on the unassigned row are dropped without notice, since there is no
				// account to hold them.
				if (Account != null)
				{
					Account.IsQuantityCalculated = value;
				}
			}
		}

		[DatabaseColumn("IsSecondaryQuantityCalculated", SqlDbType.Bit, 1, HumanReadableIndex = 3.001f, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public bool IsSecondaryQuantityCalculated
		{
			get { return Account != null && Account.IsSecondaryQuantityCalculated; }
			set
			{
				if (Account != null)
				{
					Account.IsSecondaryQuantityCalculated = value;
				}
			}
		}

		/// <summary>
		/// Quantity lives on the account. This row stores no copy of it.
		/// </summary>
		[DatabaseColumn("Quantity", SqlDbType.Float, 8, HumanReadableIndex = 2.0f, DecimalPrecision = DecimalPrecision.Quantity, SummaryFormat = "{0:n}", IsCustomSummary = true, IsDatabaseColumn = false, IsCaptionDynamic = true), ViewDependentColumn("Quantity", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity
		{
			get
			{
				// Quantity.Zero for the unassigned row, so the per-unit columns that divide by it
				// go through GetGoodValue.
				return Account == null ? Quantity.Zero : Account.Quantity;
			}
			set
			{
				if (Account != null)
				{
					Account.Quantity = value;
				}
			}
		}

		[DatabaseColumn("IsLeaf", SqlDbType.Bit, 1, HumanReadableIndex = 2.9f, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsLeaf
		{
			// Each read runs the Children query through HasChildren.
			get { return !HasChildren; }
		}

		public bool IsQuantityContributorPrimaryAllowed
		{
			// These three flags act as the EnablingProperty of the contributor columns below and
			// are false when there is no account.
			get { return Account != null && Account.IsQuantityContributorPrimaryAllowed; }
		}

		public bool IsQuantityContributorPrimaryToSecondaryAllowed
		{
			get { return Account != null && Account.IsQuantityContributorPrimaryToSecondaryAllowed; }
		}

		public bool IsQuantityContributorSecondaryAllowed
		{
			get { return Account != null && Account.IsQuantityContributorSecondaryAllowed; }
		}

		[DatabaseColumn("IsQuantityContributorPrimary", SqlDbType.Bit, 1, EnablingProperty = "IsQuantityContributorPrimaryAllowed", HumanReadableIndex = 99.0f, Fixed = FixedColumn.Hide, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public bool IsQuantityContributorPrimary
		{
			// Contributor flags are read from and written to the account. RefreshItems sets the
			// utilization rows' flags, not these.
			get { return Account != null && Account.IsQuantityContributorPrimary; }
			set
			{
				if (Account != null)
				{
					Account.IsQuantityContributorPrimary = value;
				}
			}
		}

		[DatabaseColumn("IsQuantityContributorPrimaryToSecondary", SqlDbType.Bit, 1, EnablingProperty = "IsQuantityContributorPrimaryToSecondaryAllowed", HumanReadableIndex = 99.1f, Fixed = FixedColumn.Hide, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public bool IsQuantityContributorPrimaryToSecondary
		{
			get { return Account != null && Account.IsQuantityContributorPrimaryToSecondary; }
			set
			{
				if (Account != null)
				{
					Account.IsQuantityContributorPrimaryToSecondary = value;
				}
			}
		}

		[DatabaseColumn("IsQuantityContributorSecondary", SqlDbType.Bit, 1, EnablingProperty = "IsQuantityContributorSecondaryAllowed", HumanReadableIndex = 99.2f, Fixed = FixedColumn.Hide, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public bool IsQuantityContributorSecondary
		{
			get { return Account != null && Account.IsQuantityContributorSecondary; }
			set
			{
				if (Account != null)
				{
					Account.IsQuantityContributorSecondary = value;
				}
			}
		}

		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 9.01f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag1UID
		{
			// UserTag1UID to UserTag20UID all follow this pattern: read from the account with
			// Guid.Empty for the unassigned row, and writes dropped when there is no account.
			get { return Account == null ? Guid.Empty : Account.UserTag1UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag1UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 26, HumanReadableIndex = 9.02f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag2UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag2UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag2UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.03f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag3UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag3UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag3UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.04f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag4UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag4UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag4UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.05f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag5UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag5UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag5UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.06f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag6UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag6UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag6UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag7UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.07f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag7UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag7UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag7UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag8UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.08f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag8UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag8UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag8UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag9UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.09f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag9UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag9UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag9UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag10UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.1f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag10UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag10UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag10UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag11UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.11f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag11UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag11UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag11UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag12UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.12f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag12UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag12UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag12UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag13UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.13f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag13UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag13UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag13UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag14UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.14f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag14UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag14UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag14UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag15UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.15f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag15UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag15UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag15UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag16UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.16f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag16UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag16UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag16UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag17UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.17f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag17UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag17UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag17UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag18UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.18f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag18UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag18UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag18UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag19UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.19f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag19UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag19UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag19UID = value;
				}
			}
		}

		[DatabaseColumn("UserTag20UID", SqlDbType.UniqueIdentifier, 36, HumanReadableIndex = 9.2f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid UserTag20UID
		{
			get { return Account == null ? Guid.Empty : Account.UserTag20UID; }
			set
			{
				if (Account != null)
				{
					Account.UserTag20UID = value;
				}
			}
		}

		[DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.51f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined1
		{
			// UserDefined1 to UserDefined10 follow the same pattern for strings, with null for the
			// unassigned row.
			get { return Account == null ? null : Account.UserDefined1; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined1 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.52f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined2
		{
			get { return Account == null ? null : Account.UserDefined2; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined2 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.53f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined3
		{
			get { return Account == null ? null : Account.UserDefined3; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined3 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.54f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined4
		{
			get { return Account == null ? null : Account.UserDefined4; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined4 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.55f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined5
		{
			get { return Account == null ? null : Account.UserDefined5; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined5 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined6", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.56f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined6
		{
			get { return Account == null ? null : Account.UserDefined6; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined6 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined7", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.57f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined7
		{
			get { return Account == null ? null : Account.UserDefined7; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined7 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined8", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.58f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined8
		{
			get { return Account == null ? null : Account.UserDefined8; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined8 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined9", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.59f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined9
		{
			get { return Account == null ? null : Account.UserDefined9; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined9 = value;
				}
			}
		}

		[DatabaseColumn("UserDefined10", SqlDbType.NVarChar, 250, HumanReadableIndex = 9.6f, IsHyperlinkingAllowed = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public string UserDefined10
		{
			get { return Account == null ? null : Account.UserDefined10; }
			set
			{
				if (Account != null)
				{
					Account.UserDefined10 = value;
				}
			}
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 3.0f, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsNullAllowed = false, IsUnitOfMeasureColumn = true, IsReadOnly = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public override Guid UnitOfMeasureUID
		{
			// The unit comes from the account. This row has no unit of its own.
			get { return Account == null ? Guid.Empty : Account.UnitOfMeasureUID; }
		}

		[DatabaseColumn("IsMismatchedUnitOfMeasureUID", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 100.0f, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsMismatchedUnitOfMeasureUID
		{
			// Backs the Attention style on the UnitOfMeasureUID column.
			get { return Account != null && Account.HasMismatchedPrimaryUnits; }
		}

		[DatabaseColumn("IsMismatchedSecondaryUnitOfMeasureUID", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 100.0f, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsMismatchedSecondaryUnitOfMeasureUID
		{
			get { return Account != null && Account.HasMismatchedSecondaryUnits; }
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsReadOnly = true, IsDatabaseColumn = false)]
		public override Guid AlternateUnitOfMeasureUID
		{
			// Mirrors the account's alternate unit, with Guid.Empty for the unassigned row.
			get { return Account == null ? Guid.Empty : Account.AlternateUnitOfMeasureUID; }
		}

		/// <summary>
		/// Secondary quantities take their unit from the separate secondary provider rather than
		/// from this row.
		/// </summary>
		public override BusinessObject GetUnitOfMeasureProvider(string columnName)
		{
			if (columnName == "SecondaryQuantity")
			{
				return mSecondaryUmProvider;
			}

			return base.GetUnitOfMeasureProvider(columnName);
		}

		public override Guid GetAlternateUnitOfMeasureUID(string unitOfMeasureColumnName)
		{
			if (unitOfMeasureColumnName == "SecondaryUnitOfMeasureUID")
			{
				// The secondary unit column has its own alternate unit, while every other unit
				// column uses the base class lookup.
				return AlternateSecondaryUnitOfMeasureUID;
			}

			return base.GetAlternateUnitOfMeasureUID(unitOfMeasureColumnName);
		}

		protected override IViewDependentValue CreateViewDependentValue(ColumnInfo info, double columnValue, ViewDependentValueType valueType)
		{
			if (info.mColumnName == "SecondaryQuantity")
			{
				// Values of the SecondaryQuantity column are wrapped in a SecondaryQuantity object
				// bound to this row. Other view-dependent columns use the base wrapper.
				return new SecondaryQuantity(this, columnValue, valueType, info.mColumnName);
			}

			return base.CreateViewDependentValue(info, columnValue, valueType);
		}

		/// <summary>
		/// Setting the secondary unit is routed to the provider's UnitOfMeasureUID and never stored
		/// on this row.
		/// </summary>
		public override void SetColumnValue(string columnName, object newValue, int index, bool handleViewColumn, bool requireAsEnteredMode)
		{
			if (columnName == "SecondaryUnitOfMeasureUID")
			{
				// The new value is handed on with the same index and mode arguments, then the
				// method returns without touching this row's columns.
				mSecondaryUmProvider.SetColumnValue("UnitOfMeasureUID", newValue, index, handleViewColumn, requireAsEnteredMode);
				return;
			}

			base.SetColumnValue(columnName, newValue, index, handleViewColumn, requireAsEnteredMode);
		}

		[DatabaseColumn("SecondaryQuantity", SqlDbType.Float, 8, HumanReadableIndex = 3.01f, DecimalPrecision = DecimalPrecision.Quantity, SummaryFormat = "{0:n}", IsCustomSummary = true, IsDatabaseColumn = false, IsCaptionDynamic = true), ViewDependentColumn("SecondaryQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity SecondaryQuantity
		{
			// Read from the account, with Quantity.Zero for the unassigned row. Writes go to the
			// account.
			get { return Account == null ? Quantity.Zero : Account.SecondaryQuantity; }
			set
			{
				if (Account != null)
				{
					Account.SecondaryQuantity = value;
				}
			}
		}

		[DatabaseColumn("SecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 3.02f, IsReadOnly = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public Guid SecondaryUnitOfMeasureUID
		{
			// Read-only mirror of the account's secondary unit. Writes arrive through
			// SetColumnValue and go to the provider.
			get { return Account == null ? Guid.Empty : Account.SecondaryUnitOfMeasureUID; }
		}

		[DatabaseColumn("AlternateSecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsReadOnly = true, IsDatabaseColumn = false)]
		public Guid AlternateSecondaryUnitOfMeasureUID
		{
			get { return Account == null ? Guid.Empty : Account.AlternateSecondaryUnitOfMeasureUID; }
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", HumanReadableIndex = 3.0f, IsNullAllowed = false, IsCurrencyColumn = true, IsReadOnly = true, IsDatabaseColumn = false, IsCaptionDynamic = true)]
		public override Guid CurrencyUID
		{
			// The unassigned row falls back to the job's default currency, so its cost columns
			// still have a currency.
			get { return Account == null ? mJob.DefaultCurrencyUID : Account.CurrencyUID; }
		}

		[DatabaseColumn("UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 7.0f, DecimalPrecision = DecimalPrecision.UnitCost, FieldFormat = FieldFormat.Currency, IsReadOnly = true, IsDatabaseColumn = false), ViewDependentColumn("UnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity UnitCost
		{
			// Stored only by Recalculate. The attribute marks it read-only for users.
			get { return GetColumnUnitQuantity("UnitCost"); }
			set { SetColumnValueDirect("UnitCost", value); }
		}

		[DatabaseColumn("TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 8.0f, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false), ViewDependentColumn("TotalCost", ViewDependency.Currency)]
		public double TotalCost
		{
			// Holds own plus child costs, as written by Recalculate.
			get { return GetColumnDouble("TotalCost"); }
			set { SetColumnValueDirect("TotalCost", value); }
		}

		[DatabaseColumn("PayCost", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false), ViewDependentColumn("PayCost", ViewDependency.Currency)]
		public double PayCost
		{
			// Holds pay category 0 only, as written by Recalculate.
			get { return GetColumnDouble("PayCost"); }
			set { SetColumnValueDirect("PayCost", value); }
		}

		[DatabaseColumn("_TopLevelCategoryUnitCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, HumanReadableIndex = 90.0f, FieldFormat = FieldFormat.Currency, IsReadOnly = true), ViewDependentColumn("_TopLevelCategoryUnitCost@", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true, NumberOfIndices = 10)]
		public UnitQuantity GetTopLevelCategoryUnitCost(int index)
		{
			// index runs from 0 to 9. The cached position array must already exist, as built by
			// InitColumnIndexCaches.
			return GetColumnUnitQuantity(mTopLevelUnitCostIndexes[index]);
		}

		public void SetTopLevelCategoryUnitCost(int index, UnitQuantity value)
		{
			// Setters write by name while getters read by cached position, so both arrays must
			// describe the same columns.
			SetColumnValueDirect(mTopLevelUnitCostNames[index], value);
		}

		[DatabaseColumn("_TopLevelCategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, HumanReadableIndex = 91.0f, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsReadOnly = true), ViewDependentColumn("_TopLevelCategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = 10)]
		public double GetTopLevelCategoryTotalCost(int index)
		{
			// Children's values read through this getter feed their parent's Recalculate.
			return GetColumnDouble(mTopLevelTotalCostIndexes[index]);
		}

		public void SetTopLevelCategoryTotalCost(int index, double value)
		{
			SetColumnValueDirect(mTopLevelTotalCostNames[index], value);
		}

		[DatabaseColumn("_CategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = CostCategoryManager.NumberOfCategories, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsReadOnly = true), ViewDependentColumn("_CategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = CostCategoryManager.NumberOfCategories)]
		public double GetCategoryTotalCost(int index)
		{
			// index must be below NumberOfCostCategories, the length of the cached array.
			return GetColumnDouble(mTotalCostIndexes[index]);
		}

		public void SetCategoryTotalCost(int index, double value)
		{
			SetColumnValueDirect(mTotalCostNames[index], value);
		}

		[DatabaseColumn("_CategoryPayCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = CostCategoryManager.NumberOfCategories, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsReadOnly = true), ViewDependentColumn("_CategoryPayCost@", ViewDependency.Currency, NumberOfIndices = CostCategoryManager.NumberOfCategories)]
		public double GetCategoryPayCost(int index)
		{
			// Pay costs are read by cached position like the other category columns.
			return GetColumnDouble(mPayCostIndexes[index]);
		}

		public void SetCategoryPayCost(int index, double value)
		{
			SetColumnValueDirect(mPayCostNames[index], value);
		}

		[DatabaseColumn("ManHours", SqlDbType.Float, 8, HumanReadableIndex = 10.0f, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false)]
		public double ManHours
		{
			// Rolled-up man hours, including child accounts.
			get { return GetColumnDouble("ManHours"); }
			set { SetColumnValueDirect("ManHours", value); }
		}

		[DatabaseColumn("NodeManHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false)]
		public double NodeManHours
		{
			// Own man hours only, written before the child loop in Recalculate.
			get { return GetColumnDouble("NodeManHours"); }
			set { SetColumnValueDirect("NodeManHours", value); }
		}

		[DatabaseColumn("ManHoursMaintenance", SqlDbType.Float, 8, HumanReadableIndex = 10.001f, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false)]
		public double ManHoursMaintenance
		{
			get { return GetColumnDouble("ManHoursMaintenance"); }
			// The value is passed through GetGoodValue before it is stored. The three other
			// maintenance-hour setters below do the same.
			set { SetColumnValueDirect("ManHoursMaintenance", GetGoodValue(value)); }
		}

		[DatabaseColumn("NodeManHoursMaintenance", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false)]
		public double NodeManHoursMaintenance
		{
			get { return GetColumnDouble("NodeManHoursMaintenance"); }
			set { SetColumnValueDirect("NodeManHoursMaintenance", GetGoodValue(value)); }
		}

		[DatabaseColumn("ManHoursWithMaintenance", SqlDbType.Float, 8, HumanReadableIndex = 10.021f, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false)]
		public double ManHoursWithMaintenance
		{
			get { return GetColumnDouble("ManHoursWithMaintenance"); }
			set { SetColumnValueDirect("ManHoursWithMaintenance", GetGoodValue(value)); }
		}

		[DatabaseColumn("NodeManHoursWithMaintenance", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true, IsDatabaseColumn = false)]
		public double NodeManHoursWithMaintenance
		{
			get { return GetColumnDouble("NodeManHoursWithMaintenance"); }
			set { SetColumnValueDirect("NodeManHoursWithMaintenance", GetGoodValue(value)); }
		}

		[DatabaseColumn("ManHoursPerUM", SqlDbType.Float, 8, HumanReadableIndex = 20.0f, DecimalPrecision = DecimalPrecision.ManHoursPerUnit, IsReadOnly = true, IsDatabaseColumn = false), ViewDependentColumn("ManHoursPerUM", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity ManHoursPerUM
		{
			// A zero quantity has its quotient passed through GetGoodValue.
			get { return GetGoodValue(ManHours / Quantity); }
		}

		[DatabaseColumn("UMPerManHour", SqlDbType.Float, 8, HumanReadableIndex = 15.0f, DecimalPrecision = DecimalPrecision.UnitsPerManHour, IsReadOnly = true, IsDatabaseColumn = false), ViewDependentColumn("UMPerManHour", ViewDependency.UnitOfMeasure)]
		public Quantity UMPerManHour
		{
			// For example, 200 units over 50 man hours gives 4 units per man hour.
			get { return GetGoodValue(Quantity / ManHours); }
		}

		[DatabaseColumn("TotalCostPerManHour", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 20.1f, DecimalPrecision = DecimalPrecision.UnitCost, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false), ViewDependentColumn("TotalCostPerManHour", ViewDependency.Currency)]
		public double TotalCostPerManHour
		{
			// For example, a total cost of 6000 over 120 man hours gives 50 per man hour.
			get { return GetGoodValue(TotalCost / ManHours); }
		}

		[DatabaseColumn("LaborCostPerManHour", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 20.2f, DecimalPrecision = DecimalPrecision.UnitCost, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false), ViewDependentColumn("LaborCostPerManHour", ViewDependency.Currency)]
		public double LaborCostPerManHour
		{
			// Category 0 of the top-level totals is divided by man hours.
			get { return GetGoodValue(GetTopLevelCategoryTotalCost(0) / ManHours); }
		}

		[DatabaseColumn("PrimaryQuantityRatio", SqlDbType.Float, 8, HumanReadableIndex = 95.0f, DecimalPrecision = DecimalPrecision.UnitsPerManHour, IsReadOnly = true, IsDatabaseColumn = false)]
		public double PrimaryQuantityRatio
		{
			get
			{
				// Display values are used, so the ratio follows the units currently shown. For
				// example, 200 over 50 gives 4.
				return GetGoodValue(Quantity.DisplayValue / SecondaryQuantity.DisplayValue);
			}
		}

		[DatabaseColumn("SecondaryQuantityRatio", SqlDbType.Float, 8, HumanReadableIndex = 95.1f, DecimalPrecision = DecimalPrecision.UnitsPerManHour, IsReadOnly = true, IsDatabaseColumn = false)]
		public double SecondaryQuantityRatio
		{
			get
			{
				// The inverse ratio: for example, 50 over 200 gives 0.25.
				return GetGoodValue(SecondaryQuantity.DisplayValue / Quantity.DisplayValue);
			}
		}

		/// <summary>
		/// Children are subtracted below, so summary values are always available whether or not the
		/// row is collapsed.
		/// </summary>
		public override bool IsReadyForCustomSummary(string columnName, bool isUnitOfMeasureDependent, bool isCollapsed)
		{
			return true;
		}

		/// <summary>
		/// When the row is expanded, its children's values are subtracted so the grid summary does
		/// not count them twice. For example, parent 100 with children 30 and 20 reports 50.
		/// </summary>
		public override object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed)
		{
			// The base value comes first. Only double values are reduced, and collapsed rows keep
			// their full rolled-up figure.
			object value = base.GetPropertyValueForCustomSummary(info, isCollapsed);
			if (!isCollapsed && value is double)
			{
				double result = (double) value;
				// Each child's own rolled-up value is subtracted, so the expanded parent reports
				// only its own share.
				foreach (AccountUtilization child in Children)
				{
					object childValue = child.GetPropertyValue(info);
					if (childValue is double)
					{
						double childResult = (double) childValue;
						result -= childResult;
					}
				}

				value = result;
			}
			return value;
		}

		public override BusinessObject Parent
		{
			// The parent is looked up through the same factory by ParentUID, and callers cast it
			// to AccountUtilization.
			get { return mFactory.GetBusinessObject(mJob, ParentUID); }
		}

		public override string ToString()
		{
			// For example, a row whose ReadableName is X and whose Code is 100 prints as: X '100'.
			// The unassigned row prints an empty code.
			return string.Format("{0} '{1}'", ReadableName, Code);
		}

		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", IsReadOnly = true, IsOwner = true)]
		public Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}

		public ICollapsibleItem ParentCollapsibleItem
		{
			get { return Parent as ICollapsibleItem; }
		}

		/// <summary>
		/// An in-memory flag starting as true. It is not a column and is not stored.
		/// </summary>
		public bool IsVisible { get; set; } = true;

		public ArrayList Children
		{
			get
			{
				// A new factory query runs on every read. HasChildren, IsLeaf and every roll-up
				// loop call it again.
				return mFactory.GetBusinessObjects(mJob, "ParentUID", UID);
			}
		}

		public bool HasChildren
		{
			// The result is true when at least one row has this row's UID as its ParentUID.
			get { return Children.Count > 0; }
		}

		int ICollapsibleItem.HierarchyLevel
		{
			// The unassigned row reports level 0 here, though the display style above uses level 1
			// for it.
			get { return Account == null ? 0 : Account.HierarchyLevel; }
		}

		[DatabaseColumn("SecondaryMeasurementTypeName", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true)]
		public string SecondaryMeasurementTypeName
		{
			get
			{
				string measurementTypeName = null;

				// No secondary unit, or a unit the factory cannot find, leaves the name null.
				Guid secondaryUnitUID = SecondaryUnitOfMeasureUID;
				if (secondaryUnitUID != Guid.Empty)
				{
					UnitOfMeasure unit = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, secondaryUnitUID);
					if (unit != null)
					{
						measurementTypeName = unit.MeasurementType.Name;
					}
				}

				return measurementTypeName;
			}
		}

		[DatabaseColumn("BenchmarkLastUpdated", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 80.99f)]
		public DateTime BenchmarkLastUpdated
		{
			get
			{
				// Without a benchmark the column shows the empty date rather than a timestamp.
				if (!ShowBenchmark)
				{
					return DataAccessManager.EmptyDateTime;
				}

				// The cached benchmark supplies the last update time when one exists.
				return Benchmark.LastUpdated;
			}
		}

		// NOTE: This property is for the UI only, do not adjust for Datasource binding.
		// This property exists separately from IsBenchmarkAssignedDataPoints which is
		// used for generic datasource stuff, so that the two radio buttons can be correctly
		// tied to the same column (one being the reverse of the other.
		[DatabaseColumn("IsBenchmarkAllDataPoints", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsBenchmarkIncludeAllDataPoints
		{
			// Inverse view of IsBenchmarkAssignedDataPoints, so two radio buttons can bind to one
			// stored value.
			get { return !IsBenchmarkAssignedDataPoints; }
			// Writing true here stores false in IsBenchmarkAssignedDataPoints, and writing false
			// stores true.
			set { IsBenchmarkAssignedDataPoints = !value; }
		}

		[DatabaseColumn("IsBenchmarkAssignedDataPoints", SqlDbType.Bit, 1)]
		public bool IsBenchmarkAssignedDataPoints
		{
			// The stored flag that backs both radio buttons.
			get { return GetColumnBool("IsBenchmarkAssignedDataPoints"); }
			set { SetColumnValueDirect("IsBenchmarkAssignedDataPoints", value); }
		}

		/// <summary>
		/// The inherited filter starts at the parent, so it shows what this row would use without
		/// its own override.
		/// </summary>
		public Filter BenchmarkJobFilterInheritedAsEstimated
		{
			// The walk starts at the parent, so this row's own override is ignored. If Parent is
			// null, the job filter is returned.
			get { return GetBenchmarkJobFilterAsEstimated((AccountUtilization)Parent); }
		}

		[DatabaseColumn("BenchmarkJobFilterInheritedAsEstimatedText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterInheritedAsEstimatedText
		{
			get
			{
				// The caption source may be null when the job has no as-estimated data source. The
				// text is still built from the filter.
				ICaptionProvider captionSource = mJob.GetBenchmarkDataSourceAsEstimated() == null ? null : mJob.GetBenchmarkDataSourceAsEstimated().GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterInheritedAsEstimated, captionSource, UIContent.BenchmarkFilterTextAllJobs);
			}
		}

		[DatabaseColumn("BenchmarkJobFilterOverrideAsEstimated", SqlDbType.Image, Int32.MaxValue)]
		public Filter BenchmarkJobFilterOverrideAsEstimated
		{
			// Each read rebuilds the filter from the stored image. A null image stands for no
			// override, so the parents are searched.
			get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkJobFilterOverrideAsEstimated")); }
			set
			{
				// Notifications are raised only when the stored image actually changed. The
				// recursion refreshes descendants, which inherit this override.
				if (SetColumnValueDirect("BenchmarkJobFilterOverrideAsEstimated", value == null ? null : value.GetImage()))
				{
					OnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsEstimatedText", BenchmarkJobFilterOverrideAsEstimatedText);
					RecurseOnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsEstimated");
				}
			}
		}

		[DatabaseColumn("BenchmarkJobFilterOverrideAsEstimatedText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterOverrideAsEstimatedText
		{
			get
			{
				ICaptionProvider captionSource = mJob.GetBenchmarkDataSourceAsEstimated() == null ? null : mJob.GetBenchmarkDataSourceAsEstimated().GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterOverrideAsEstimated, captionSource, UIContent.BenchmarkFilterTextNoOverride);
			}
		}

		[DatabaseColumn("BenchmarkItemFilterAsEstimatedText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkItemFilterAsEstimatedText
		{
			// With no item filter, the text is an empty string.
			get { return GetItemFilterText(BenchmarkItemFilterAsEstimated, ""); }
		}

		public Filter BenchmarkItemFilterAsEstimated
		{
			// The job's account filter is copied and filled with this account's values.
			get { return GetBenchmarkItemFilter(mJob.BenchmarkAsEstimatedAccountFilter); }
		}

		public Filter BenchmarkJobFilterAsEstimated
		{
			// Starts the walk at this row, so its own override takes priority.
			get { return GetBenchmarkJobFilterAsEstimated(this); }
		}

		/// <summary>
		/// Walks up the parents and uses the first override found. If no ancestor has one, the
		/// job-wide filter applies.
		/// </summary>
		private Filter GetBenchmarkJobFilterAsEstimated(AccountUtilization account)
		{
			Filter estimatedFilter = null;

			// The walk stops at the first row that has an override, or when Parent becomes null at
			// the root.
			for (; estimatedFilter == null && account != null; account = (AccountUtilization)account.Parent)
			{
				estimatedFilter = account.BenchmarkJobFilterOverrideAsEstimated;
			}

			if (estimatedFilter == null)
			{
				// No override anywhere up the chain, so the job-wide filter applies.
				estimatedFilter = mJob.BenchmarkAsEstimatedJobFilter;
			}

			return estimatedFilter;
		}

		public Filter BenchmarkJobFilterInheritedAsBuilt
		{
			// As-built mirror of the inherited as-estimated filter, starting at the parent.
			get { return GetBenchmarkJobFilterAsBuilt((AccountUtilization)Parent); }
		}

		[DatabaseColumn("BenchmarkJobFilterInheritedAsBuiltText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterInheritedAsBuiltText
		{
			get
			{
				ICaptionProvider captionSource = mJob.GetBenchmarkDataSourceAsBuilt() == null ? null : mJob.GetBenchmarkDataSourceAsBuilt().GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterInheritedAsBuilt, captionSource, UIContent.BenchmarkFilterTextAllJobs);
			}
		}

		[DatabaseColumn("BenchmarkJobFilterOverrideAsBuilt", SqlDbType.Image, Int32.MaxValue)]
		public Filter BenchmarkJobFilterOverrideAsBuilt
		{
			get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkJobFilterOverrideAsBuilt")); }
			set
			{
				// Same change-only notification and descendant refresh as the as-estimated
				// override.
				if (SetColumnValueDirect("BenchmarkJobFilterOverrideAsBuilt", value == null ? null : value.GetImage()))
				{
					OnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsBuiltText", BenchmarkJobFilterOverrideAsBuiltText);
					RecurseOnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsBuilt");
				}
			}
		}

		[DatabaseColumn("BenchmarkJobFilterOverrideAsBuiltText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterOverrideAsBuiltText
		{
			get
			{
				ICaptionProvider captionSource = mJob.GetBenchmarkDataSourceAsBuilt() == null ? null : mJob.GetBenchmarkDataSourceAsBuilt().GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterOverrideAsBuilt, captionSource, UIContent.BenchmarkFilterTextNoOverride);
			}
		}

		[DatabaseColumn("BenchmarkItemFilterAsBuiltText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkItemFilterAsBuiltText
		{
			get { return GetItemFilterText(BenchmarkItemFilterAsBuilt, ""); }
		}

		public Filter BenchmarkItemFilterAsBuilt
		{
			get { return GetBenchmarkItemFilter(mJob.BenchmarkAsBuiltAccountFilter); }
		}

		public Filter BenchmarkJobFilterAsBuilt
		{
			get { return GetBenchmarkJobFilterAsBuilt(this); }
		}

		private Filter GetBenchmarkJobFilterAsBuilt(AccountUtilization account)
		{
			Filter builtFilter = null;

			// Same parent walk as the as-estimated filter, reading the as-built override.
			for (; builtFilter == null && account != null; account = (AccountUtilization)account.Parent)
			{
				builtFilter = account.BenchmarkJobFilterOverrideAsBuilt;
			}

			if (builtFilter == null)
			{
				builtFilter = mJob.BenchmarkAsBuiltJobFilter;
			}

			return builtFilter;
		}

		/// <summary>
		/// The job filter is cloned before the condition values are filled from this account, so
		/// the shared job filter is not changed.
		/// </summary>
		private Filter GetBenchmarkItemFilter(Filter filter)
		{
			if (filter != null)
			{
				// Working on a copy keeps the job's filter unchanged for other accounts.
				filter = (Filter) filter.Clone();
				foreach (Condition condition in filter.Conditions)
				{
					// Columns without a lookup factory take the account's raw value, while lookup
					// columns take its display text.
					if (mFactory.GetColumnInfo(condition.FieldName).Factory == null)
					{
						condition.FilterValue = Account.GetColumnValue(condition.FieldName);
					}
					else
					{
						condition.FilterValue = Account.GetColumnValueText(condition.FieldName);
					}
				}
			}

			return filter;
		}

		private string GetItemFilterText(Filter filter, string nullText)
		{
			if (filter != null)
			{
				// Item filters are captioned through the account factory's column names.
				return filter.ToString(AccountFactory.GetFactory(), true);
			}

			return nullText;
		}

		private string GetJobFilterText(Filter filter, ICaptionProvider captionProvider, string nullText)
		{
			if (filter != null)
			{
				// Job filters use the given caption provider, which may be null.
				return filter.ToString(captionProvider, true);
			}

			return nullText;
		}

		/// <summary>
		/// Raises the update for this row and every descendant, so inherited values are redrawn
		/// down the tree.
		/// </summary>
		internal void RecurseOnBusinessObjectUpdated(string columnName)
		{
			// The current value is passed as both old and new, with true as the last argument.
			object value = GetColumnValue(columnName);
			OnBusinessObjectUpdated(columnName, value, value, true);
			// Each child repeats the call, so every descendant is refreshed.
			foreach (object obj in Children)
			{
				((AccountUtilization) obj).RecurseOnBusinessObjectUpdated(columnName);
			}
		}

		[DatabaseColumn("BenchmarkXAxisFieldOverride", SqlDbType.NVarChar, 100)]
		public string BenchmarkXAxisFieldOverride
		{
			// Null means no override, so the getters below look to the parent.
			get { return GetColumnString("BenchmarkXAxisFieldOverride"); }
			set { SetColumnValueDirect("BenchmarkXAxisFieldOverride", value); }
		}

		[DatabaseColumn("BenchmarkYAxisFieldOverride", SqlDbType.NVarChar, 100)]
		public string BenchmarkYAxisFieldOverride
		{
			get { return GetColumnString("BenchmarkYAxisFieldOverride"); }
			set { SetColumnValueDirect("BenchmarkYAxisFieldOverride", value); }
		}

		[DatabaseColumn("BenchmarkXAxisField", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true)]
		public string BenchmarkXAxisField
		{
			// Reads go through inheritance, while writes set only this row's override.
			get { return GetBenchmarkAxisField("BenchmarkXAxisFieldOverride", mJob.BenchmarkXAxisField); }
			// After writing, reading can still give an inherited value if the written value is
			// null.
			set { BenchmarkXAxisFieldOverride = value; }
		}

		[DatabaseColumn("BenchmarkYAxisField", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true)]
		public string BenchmarkYAxisField
		{
			get { return GetBenchmarkAxisField("BenchmarkYAxisFieldOverride", mJob.BenchmarkYAxisField); }
			set { BenchmarkYAxisFieldOverride = value; }
		}

		/// <summary>
		/// Same inheritance as the filters: the nearest ancestor's non-null override wins,
		/// otherwise the job default applies.
		/// </summary>
		private string GetBenchmarkAxisField(string columnName, string defaultValue)
		{
			string result = null;
			// An empty string is not null, so it counts as an override and stops the walk.
			for (AccountUtilization account = this; result == null && account != null; account = (AccountUtilization)account.Parent)
			{
				result = account.GetColumnString(columnName);
			}

			// The job's axis field is the last fallback.
			return result == null ? defaultValue : result;
		}

		[DatabaseColumn("BenchmarkManHoursPerUnitLow", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.ManHoursPerUnit, HumanReadableIndex = 80.0f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkManHoursPerUnitLow", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity BenchmarkManHoursPerUnitLow
		{
			// Without a benchmark, each benchmark value column shows a shared zero object instead
			// of a value.
			get { return ShowBenchmark ? Benchmark.ManHoursPerUnitLow : ZeroUnitQuantityObject; }
		}

		[DatabaseColumn("BenchmarkManHoursPerUnitHigh", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.ManHoursPerUnit, HumanReadableIndex = 80.01f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkManHoursPerUnitHigh", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity BenchmarkManHoursPerUnitHigh
		{
			get { return ShowBenchmark ? Benchmark.ManHoursPerUnitHigh : ZeroUnitQuantityObject; }
		}

		[DatabaseColumn("BenchmarkManHoursPerUnitAverage", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.ManHoursPerUnit, HumanReadableIndex = 80.02f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkManHoursPerUnitAverage", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity BenchmarkManHoursPerUnitAverage
		{
			get { return ShowBenchmark ? Benchmark.ManHoursPerUnitAverage : ZeroUnitQuantityObject; }
		}

		[DatabaseColumn("BenchmarkManHoursPerUnitVariance", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Variance, HumanReadableIndex = 80.03f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkManHoursPerUnitVariance
		{
			get
			{
				// Compares this row's man hours per unit with the benchmark average, both as plain
				// quantity values.
				return GetBenchmarkVariance(((Quantity)ManHoursPerUM).Value, ((Quantity)BenchmarkManHoursPerUnitAverage).Value);
			}
		}

		[DatabaseColumn("BenchmarkManHoursPerUnitStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.StdDev, HumanReadableIndex = 80.031f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkManHoursPerUnitStdDev
		{
			get
			{
				// The standard deviation falls to 0 without a benchmark, and GetBenchmarkStdDev
				// then returns 0.
				return GetBenchmarkStdDev(((Quantity)ManHoursPerUM).Value, ((Quantity)BenchmarkManHoursPerUnitAverage).Value, ShowBenchmark ? ((Quantity)Benchmark.ManHoursPerUnitStdDev).Value : 0);
			}
		}

		[DatabaseColumn("BenchmarkUnitsPerManHourLow", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.UnitsPerManHour, HumanReadableIndex = 80.04f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkUnitsPerManHourLow", ViewDependency.UnitOfMeasure)]
		public Quantity BenchmarkUnitsPerManHourLow
		{
			// Units-per-hour benchmarks use the zero quantity object when there is no benchmark.
			get { return ShowBenchmark ? Benchmark.UnitsPerManHourLow : ZeroQuantityObject; }
		}

		[DatabaseColumn("BenchmarkUnitsPerManHourHigh", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.UnitsPerManHour, HumanReadableIndex = 80.05f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkUnitsPerManHourHigh", ViewDependency.UnitOfMeasure)]
		public Quantity BenchmarkUnitsPerManHourHigh
		{
			get { return ShowBenchmark ? Benchmark.UnitsPerManHourHigh : ZeroQuantityObject; }
		}

		[DatabaseColumn("BenchmarkUnitsPerManHourAverage", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.UnitsPerManHour, HumanReadableIndex = 80.06f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkUnitsPerManHourAverage", ViewDependency.UnitOfMeasure)]
		public Quantity BenchmarkUnitsPerManHourAverage
		{
			get { return ShowBenchmark ? Benchmark.UnitsPerManHourAverage : ZeroQuantityObject; }
		}

		[DatabaseColumn("BenchmarkUnitsPerManHourVariance", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Variance, HumanReadableIndex = 80.07f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitsPerManHourVariance
		{
			get
			{
				// Compares the row's units per man hour with the benchmark average.
				return GetBenchmarkVariance(UMPerManHour.Value, BenchmarkUnitsPerManHourAverage.Value);
			}
		}

		[DatabaseColumn("BenchmarkUnitsPerManHourStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.StdDev, HumanReadableIndex = 80.071f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitsPerManHourStdDev
		{
			get
			{
				// Same distance measure for units per man hour.
				return GetBenchmarkStdDev(UMPerManHour.Value, BenchmarkUnitsPerManHourAverage.Value, ShowBenchmark ? Benchmark.UnitsPerManHourStdDev.Value : 0);
			}
		}

		[DatabaseColumn("BenchmarkUnitCostLow", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 80.08f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkUnitCostLow", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BenchmarkUnitCostLow
		{
			get { return ShowBenchmark ? Benchmark.UnitCostLow : ZeroUnitQuantityObject; }
		}

		[DatabaseColumn("BenchmarkUnitCostHigh", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 80.09f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkUnitCostHigh", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BenchmarkUnitCostHigh
		{
			get { return ShowBenchmark ? Benchmark.UnitCostHigh : ZeroUnitQuantityObject; }
		}

		[DatabaseColumn("BenchmarkUnitCostAverage", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 80.1f, IsDisplayedInLookUpEdit = false), ViewDependentColumn("BenchmarkUnitCostAverage", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BenchmarkUnitCostAverage
		{
			get { return ShowBenchmark ? Benchmark.UnitCostAverage : ZeroUnitQuantityObject; }
		}

		[DatabaseColumn("BenchmarkUnitCostVariance", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Variance, HumanReadableIndex = 80.11f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitCostVariance
		{
			get
			{
				// Compares the row's unit cost with the benchmark average unit cost.
				return GetBenchmarkVariance(((Quantity)UnitCost).Value, ((Quantity)BenchmarkUnitCostAverage).Value);
			}
		}

		[DatabaseColumn("BenchmarkUnitCostStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.StdDev, HumanReadableIndex = 80.111f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitCostStdDev
		{
			get
			{
				return GetBenchmarkStdDev(((Quantity)UnitCost).Value, ((Quantity)BenchmarkUnitCostAverage).Value, ShowBenchmark ? ((Quantity)Benchmark.UnitCostStdDev).Value : 0);
			}
		}

		[DatabaseColumn("BenchmarkNumberOfDataPoints", SqlDbType.Int, 4, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 80.12f, IsDisplayedInLookUpEdit = false)]
		public int BenchmarkNumberOfDataPoints
		{
			// 0 data points when there is no benchmark.
			get { return ShowBenchmark ? Benchmark.NumberOfDataPoints : 0; }
		}

		/// <summary>
		/// Percent difference from the benchmark average. For example, value 12 against average 10
		/// gives 20. It is 0 without a benchmark or with a zero average, and tiny results are
		/// snapped to 0.
		/// </summary>
		private double GetBenchmarkVariance(double value, double average)
		{
			if (average == 0 || !ShowBenchmark)
			{
				return 0;
			}

			// For example, value 8 against average 10 gives -20.
			double variance = ((value - average)/average)*100;

			// Absolute percentages below 0.00000001 are reported as exactly 0.
			return Math.Abs(variance) < 0.00000001 ? 0 : variance;
		}

		/// <summary>
		/// Distance from the average in standard deviations. For example, value 13, average 10 and
		/// deviation 2 give 1.5. A near-zero deviation gives 0 instead of dividing.
		/// </summary>
		private double GetBenchmarkStdDev(double value, double average, double stdDev)
		{
			// The test is true when the deviation's magnitude is below 0.0000001, for example
			// 0.00000005.
			if (Math.Abs(stdDev) / 10 < 0.00000001)
			{
				return 0;
			}

			// The result is an absolute distance, so it has no sign for a positive deviation.
			return Math.Abs(value - average) / stdDev;
		}

		public string MeasurementTypeName
		{
			// The name comes from the row's primary unit of measure.
			get { return UnitOfMeasure.MeasurementType.Name; }
		}

		public string[] SpecificDataPointKeys
		{
			get
			{
				// Data point assignments are looked up by this row's UID.
				ArrayList assignments = CostItemDataPointAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "BenchmarkedObjectUID", UID);

				var keys = new List<string>();
				foreach (BenchmarkDataPointAssignment assignment in assignments)
				{
					keys.Add(assignment.DataPointKey);
				}

				return keys.ToArray();
			}
		}

		#endregion

		#region IBenchmarkObject Members

		Guid IBenchmarkObjectSettings.BenchmarkedObjectUID
		{
			// The benchmark settings are keyed by the account's UID.
			get { return AccountUID; }
		}

		/// <summary>
		/// The benchmark is loaded lazily and cached. A null result means ShowBenchmark is false,
		/// and every benchmark column falls back to zero.
		/// </summary>
		public Benchmark Benchmark
		{
			get
			{
				if (mBenchmark == null)
				{
					// A null result is not cached, so the factory is asked again on each read
					// until it returns a benchmark.
					mBenchmark = AccountBenchmarkFactory.GetFactory().GetBenchmark(mJob, this);
				}

				return mBenchmark;
			}
		}

		public bool ShowBenchmark
		{
			// Every benchmark column and variance checks this flag before reading Benchmark.
			get { return Benchmark != null; }
		}

		bool IBenchmarkedObject.CanBenchmark
		{
			// The unassigned row cannot be benchmarked.
			get { return Account != null; }
		}

		string IBenchmarkedObject.BenchmarkXAxisField
		{
			get { return BenchmarkXAxisField; }
		}

		string IBenchmarkedObject.BenchmarkYAxisField
		{
			get { return BenchmarkYAxisField; }
		}

		double IBenchmarkedObject.ManHours
		{
			// Rolled-up man hours, including children, are passed to the benchmark.
			get { return ManHours; }
		}

		/// <summary>
		/// Stored values, not display values, are given to the benchmark so the comparison does not
		/// depend on the view's units.
		/// </summary>
		double IBenchmarkedObject.PrimaryQuantity
		{
			get { return Quantity.StoredValue; }
		}

		double IBenchmarkedObject.SecondaryQuantity
		{
			// Stored value, like PrimaryQuantity, so the comparison does not depend on the view's
			// units.
			get { return SecondaryQuantity.StoredValue; }
		}

		double IBenchmarkedObject.TotalCost
		{
			// Rolled-up total cost, including child accounts.
			get { return TotalCost; }
		}

		#endregion

		#region Schedule Dates

		[DatabaseColumn("Start", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime Start
		{
			get
			{
				return GetColumnDateTime("Start");
			}
			set
			{
				// In a manual schedule, a changed Start is copied to EarlyStart.
				if (SetColumnValueDirect("Start", value, true) && mJob.IsManualSchedule)
				{
					EarlyStart = Start;
				}
			}
		}

		[DatabaseColumn("Finish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime Finish
		{
			get { return GetColumnDateTime("Finish"); }
			// Finish and the other dates below are plain stored columns that Recalculate writes.
			set { SetColumnValueDirect("Finish", value); }
		}

		[DatabaseColumn("EarlyStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime EarlyStart
		{
			get { return GetColumnDateTime("EarlyStart"); }
			set { SetColumnValueDirect("EarlyStart", value); }
		}

		[DatabaseColumn("EarlyFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime EarlyFinish
		{
			get { return GetColumnDateTime("EarlyFinish"); }
			set { SetColumnValueDirect("EarlyFinish", value); }
		}

		[DatabaseColumn("LateStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime LateStart
		{
			get { return GetColumnDateTime("LateStart"); }
			set { SetColumnValueDirect("LateStart", value); }
		}

		[DatabaseColumn("LateFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime LateFinish
		{
			get { return GetColumnDateTime("LateFinish"); }
			set { SetColumnValueDirect("LateFinish", value); }
		}

		[DatabaseColumn("ActualStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime ActualStart
		{
			get { return GetColumnDateTime("ActualStart"); }
			set { SetColumnValueDirect("ActualStart", value); }
		}

		[DatabaseColumn("ActualFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCloneable = false)]
		public DateTime ActualFinish
		{
			get { return GetColumnDateTime("ActualFinish"); }
			set { SetColumnValueDirect("ActualFinish", value); }
		}
		#endregion

		#region Budget

		/// <summary>
		/// The cached budget item is reloaded when the account's BudgetItemUID changes. It is
		/// dropped when the account has none or the item is deleted, so a stale item is never
		/// returned.
		/// </summary>
		public AccountBudgetItem BudgetItem
		{
			get
			{
				// The account is read once so every test below uses the same object.
				Account account = Account;
				if (account == null || account.BudgetItemUID == Guid.Empty)
				{
					mBudgetItem = null;
				}
				else if (mBudgetItem == null || mBudgetItem.UID != account.BudgetItemUID)
				{
					// Reloads when nothing is cached or the cached UID no longer matches the
					// account's BudgetItemUID.
					mBudgetItem = AccountBudgetItemFactory.GetFactory().GetBudgetItem(mJob, account);
				}

				// The deleted check also applies to an item that was just loaded.
				if (mBudgetItem != null && mBudgetItem.IsDeleted)
				{
					mBudgetItem = null;
				}

				return mBudgetItem;
			}
		}

		[DatabaseColumn("CurrentBudgetQuantity", SqlDbType.Float, 8, HumanReadableIndex = 10000.06f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, SummaryFormat = "{0:n}", IsCustomSummary = true), ViewDependentColumn("CurrentBudgetQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity CurrentBudgetQuantity
		{
			// Budget value columns fall back to zero objects or 0 when there is no budget item.
			get { return BudgetItem == null ? ZeroQuantityObject : BudgetItem.CurrentQuantity; }
		}

		[DatabaseColumn("CurrentBudgetUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.07f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", DisplayColumnName = "UnitOfMeasureUID")]
		public Guid CurrentBudgetUnitOfMeasureUID
		{
			// The current budget unit always matches this row's unit.
			get { return UnitOfMeasureUID; }
		}

		[DatabaseColumn("CurrentBudgetManHours", SqlDbType.Float, 8, HumanReadableIndex = 10000.08f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true)]
		public double CurrentBudgetManHours
		{
			// Current budget man hours, or 0 without a budget item.
			get { return BudgetItem == null ? 0 : BudgetItem.CurrentManHours; }
		}

		[DatabaseColumn("CurrentBudgetUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.09f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency), ViewDependentColumn("CurrentBudgetUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity CurrentBudgetUnitCost
		{
			get { return BudgetItem == null ? ZeroUnitQuantityObject : BudgetItem.CurrentUnitCost; }
		}

		[DatabaseColumn("CurrentBudgetTotalCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.1f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true), ViewDependentColumn("CurrentBudgetTotalCost", ViewDependency.Currency)]
		public double CurrentBudgetTotalCost
		{
			get { return BudgetItem == null ? 0 : BudgetItem.CurrentTotalCost; }
		}

		[DatabaseColumn("_CurrentBudgetTotalCostValue@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = CostCategoryManager.NumberOfCategories, FieldFormat = FieldFormat.Currency), ViewDependentColumn("_CurrentBudgetTotalCostValue@", ViewDependency.Currency, NumberOfIndices = CostCategoryManager.NumberOfCategories)]
		public double GetCurrentBudgetTotalCost(int categoryIndex)
		{
			// categoryIndex is passed straight to the budget item. It is 0 when there is none.
			return BudgetItem == null ? 0 : BudgetItem.GetCurrentTotalCostValue(categoryIndex);
		}

		[DatabaseColumn("CurrentBudgetCurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.11f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", DisplayColumnName = "CurrencyUID")]
		public Guid CurrentBudgetCurrencyUID
		{
			// Budget currency columns reuse this row's currency.
			get { return CurrencyUID; }
		}

		[DatabaseColumn("OriginalBudgetQuantity", SqlDbType.Float, 8, HumanReadableIndex = 10000.0f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, SummaryFormat = "{0:n}", IsCustomSummary = true), ViewDependentColumn("OriginalBudgetQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity OriginalBudgetQuantity
		{
			get { return BudgetItem == null ? ZeroQuantityObject : BudgetItem.OriginalQuantity; }
		}

		[DatabaseColumn("OriginalBudgetUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.01f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", DisplayColumnName = "UnitOfMeasureUID")]
		public Guid OriginalBudgetUnitOfMeasureUID
		{
			// The original budget unit falls back to the row's unit when there is no budget item.
			get { return BudgetItem == null ? UnitOfMeasureUID : BudgetItem.UnitOfMeasureUID; }
		}

		[DatabaseColumn("OriginalBudgetManHours", SqlDbType.Float, 8, HumanReadableIndex = 10000.02f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.ManHours, SummaryFormat = "{0:n}", IsCustomSummary = true)]
		public double OriginalBudgetManHours
		{
			get { return BudgetItem == null ? 0 : BudgetItem.OriginalManHours; }
		}

		[DatabaseColumn("OriginalBudgetUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.03f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency), ViewDependentColumn("OriginalBudgetUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity OriginalBudgetUnitCost
		{
			get { return BudgetItem == null ? ZeroUnitQuantityObject : BudgetItem.OriginalUnitCost; }
		}

		[DatabaseColumn("OriginalBudgetTotalCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.04f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true), ViewDependentColumn("OriginalBudgetTotalCost", ViewDependency.Currency)]
		public double OriginalBudgetTotalCost
		{
			get { return BudgetItem == null ? 0 : BudgetItem.OriginalTotalCost; }
		}

		[DatabaseColumn("_OriginalBudgetTotalCostValue@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = CostCategoryManager.NumberOfCategories, FieldFormat = FieldFormat.Currency), ViewDependentColumn("_OriginalBudgetTotalCostValue@", ViewDependency.Currency, NumberOfIndices = CostCategoryManager.NumberOfCategories)]
		public double GetOriginalBudgetTotalCost(int categoryIndex)
		{
			return BudgetItem == null ? 0 : BudgetItem.GetOriginalTotalCostValue(categoryIndex);
		}

		[DatabaseColumn("OriginalBudgetCurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.05f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", DisplayColumnName = "CurrencyUID")]
		public Guid OriginalBudgetCurrencyUID
		{
			get { return CurrencyUID; }
		}

		public double[] GetOriginalBudgetTotalCosts(ref double[] costs)
		{
			// Only the getter differs between the original and current budget variants. Filling
			// and fallback are shared.
			return GetBudgetTotalCosts(ref costs, (budgetItem, index) => budgetItem.GetOriginalTotalCostValue(index));
		}

		public double[] GetCurrentBudgetTotalCosts(ref double[] costs)
		{
			// The current-budget variant reads current values for each category.
			return GetBudgetTotalCosts(ref costs, (budgetItem, index) => budgetItem.GetCurrentTotalCostValue(index));
		}

		/// <summary>
		/// Fills costs only when a budget item exists, allocating it if null, so a reused array
		/// keeps its values otherwise. With no budget, the one static zero array shared by every
		/// instance is returned and costs is left untouched.
		/// </summary>
		private double[] GetBudgetTotalCosts(ref double[] costs, Func<AccountBudgetItem, int, double> getter)
		{
			AccountBudgetItem budgetItem = BudgetItem;
			if (budgetItem != null)
			{
				if (costs == null)
				{
					// Allocated only when a budget item exists. Without one, a null costs stays
					// null.
					costs = CostCategoryManager.CreateCostsArray();
				}

				// Categories are filled up to NumberOfCostCategories.
				for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; ++i)
				{
					costs[i] = getter(budgetItem, i);
				}
				return costs;
			}

			// Every instance returns this one array, so callers must not write into the result
			// when there is no budget.
			return mDummyCostArray;
		}

		private double[] GetUtilizationTotalCosts(ref double[] costs, Func<AccountUtilization, int, double> getter)
		{
			// Unlike the budget variant, this always returns a filled array, allocating one if
			// needed.
			if (costs == null)
			{
				costs = CostCategoryManager.CreateCostsArray();
			}

			for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; ++i)
			{
				// The getter receives this row and the category index.
				costs[i] = getter(this, i);
			}

			return costs;
		}

		/// <summary>
		/// This account's own share of a category: its rolled-up value minus each child's. For
		/// example, 500 minus 300 and 150 gives 50.
		/// </summary>
		[DatabaseColumn("_NodeCategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = CostCategoryManager.NumberOfCategories, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsReadOnly = true), ViewDependentColumn("_NodeCategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = CostCategoryManager.NumberOfCategories)]
		public double GetNodeCategoryTotalCost(int index)
		{
			double totalCosts = GetCategoryTotalCost(index);
			// Children's rolled-up values are subtracted, leaving this node's own share.
			foreach (AccountUtilization child in Children)
			{
				totalCosts -= child.GetCategoryTotalCost(index);
			}
			return totalCosts;
		}

		/// <summary>
		/// Same node subtraction for man hours. excludeMaintenance selects ManHours instead of
		/// ManHoursWithMaintenance.
		/// </summary>
		public double GetNodeCurrentEstimateManHours(bool excludeMaintenance)
		{
			// For example, 120 hours with maintenance minus children at 50 and 30 leaves 40.
			double manHours = (excludeMaintenance ? ManHours : ManHoursWithMaintenance);

			foreach (AccountUtilization child in Children)
			{
				// The child measure matches the one chosen for the parent.
				manHours -= (excludeMaintenance ? child.ManHours : child.ManHoursWithMaintenance);
			}
			return manHours;
		}

		public double[] GetNodeCurrentEstimateTotalCosts(ref double[] costs)
		{
			// Fills costs with this node's own category totals, one per category.
			return GetUtilizationTotalCosts(ref costs, (util, index) => util.GetNodeCategoryTotalCost(index));
		}

		public double[] GetNodeOriginalBudgetTotalCosts(ref double[] costs)
		{
			// Node budget values come from the budget item's node getters and share the same
			// zero-array fallback.
			return GetBudgetTotalCosts(ref costs, (budgetItem, index) => budgetItem.GetNodeOriginalTotalCostValue(index));
		}

		public double[] GetNodeCurrentBudgetTotalCosts(ref double[] costs)
		{
			return GetBudgetTotalCosts(ref costs, (budgetItem, index) => budgetItem.GetNodeCurrentTotalCostValue(index));
		}

		public double GetNodeOriginalBudgetManHours()
		{
			AccountBudgetItem budgetItem = BudgetItem;
			// 0 without a budget item.
			return budgetItem == null ? 0 : budgetItem.NodeOriginalManHours;
		}

		public double GetNodeCurrentBudgetManHours()
		{
			AccountBudgetItem budgetItem = BudgetItem;
			// The current node man hours come from a method on the budget item.
			return budgetItem == null ? 0 : budgetItem.GetNodeCurrentManHours();
		}

		[DatabaseColumn("OriginalBudgetStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetStart
		{
			// Budget dates fall back to the empty date when there is no budget item.
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalStart; }
		}

		[DatabaseColumn("OriginalBudgetFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetFinish
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalFinish; }
		}

		[DatabaseColumn("OriginalBudgetEarlyStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetEarlyStart
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalEarlyStart; }
		}

		[DatabaseColumn("OriginalBudgetEarlyFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetEarlyFinish
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalEarlyFinish; }
		}

		[DatabaseColumn("OriginalBudgetLateStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetLateStart
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalLateStart; }
		}

		[DatabaseColumn("OriginalBudgetLateFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetLateFinish
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalLateFinish; }
		}

		[DatabaseColumn("OriginalBudgetActualStart", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetActualStart
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalActualStart; }
		}

		[DatabaseColumn("OriginalBudgetActualFinish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
		public DateTime OriginalBudgetActualFinish
		{
			get { return BudgetItem == null ? DataAccessManager.EmptyDateTime : BudgetItem.OriginalActualFinish; }
		}

		[DatabaseColumn("IsUtilizedByCbsRecursive", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true)]
		public bool IsUtilizedByCbsRecursive
		{
			// The unassigned row reports true for these recursive flags.
			get { return Account == null || Account.IsUtilizedByCbsRecursive; }
		}

		[DatabaseColumn("HasAccountProgressRecorded", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true)]
		public bool HasAccountProgressRecorded
		{
			// The unassigned row reports true, as for the recursive CBS flag.
			get { return Account == null || Account.HasTrackingProgressRecorded; }
		}

		[DatabaseColumn("HasAccountProgressRecordedRecursive", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true)]
		public bool HasAccountProgressRecordedRecursive
		{
			// The recursive form also reports true for the unassigned row.
			get { return Account == null || Account.HasTrackingProgressRecordedRecursive; }
		}

		#endregion

		#region ICollapsibleItem Members

		bool ICollapsibleItem.IsDeleted
		{
			// Explicit interface member that reports the row's own IsDeleted.
			get { return IsDeleted; }
		}

		#endregion
	}
}
