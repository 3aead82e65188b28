/*
 * Defines the cost item business object: how it is built, filled with defaults, torn down, and
 * filled from another cost item. New items are set up by SetDefaultValues inside one BatchHelper,
 * with IgnoreUpdateIsDelta raised so that UpdateIsDelta runs once at the end. The pay-rule copy
 * methods use the same pattern. They wrap their setters in an EmploymentSetupUpdater and use
 * try/finally, so delta tracking is restored and a production update is requested even if a setter
 * throws. The copy helpers build on each other: CopyDetailsFromAnotherCostItem may call the
 * pay-rule and default-property copies before it replaces employments, hours, plugged values and
 * man-hour factors. Cached cost arrays and dirty flags are released in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.UtilityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.SecurityServices;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.PayItemServices;
namespace TalvoNix.CostItemServices
{
#region class CostItem
public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings,
	IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, DataFoundationServices.IQuantityRollUpItem
{
	#region fields
	#region constants

	/// <summary>
	/// Upper bound of the 1-based UserTag{n}UID loops, so columns UserTag1UID through UserTag25UID
	/// are compared and copied.
	/// </summary>
	private const int UserTagCount = 25;
	/// <summary>
	/// Upper bound of the 1-based UserDefined{n} loop in SetUserDefinedBasedOnAnotherCostItem,
	/// covering UserDefined1 through UserDefined15.
	/// </summary>
	private const int UserDefinedCount = 15;

	/// <summary>
	/// Limits for employment setup values: days per period 1 to 7, shifts per day 1 to 5, hours per
	/// shift 0 to 24, and revenue percent at most 100.
	/// </summary>
	private const int ValidateMinDaysPerPeriod = 1;
	private const int ValidateMaxDaysPerPeriod = 7;
	private const int ValidateMinShiftsPerDay = 1;
	private const int ValidateMaxShiftsPerDay = 5;
	private const int ValidateMinHoursPerShift = 0;
	private const int ValidateMaxHoursPerShift = 24;
	private const double ValidateMaxRevenuePercent = 100.0;

	internal const string WbsDetailColumnNamePrefix = "_WbsDetail";

	// costs: cached aggregate and derived values

	private bool mIsCostDirty;
	/// <summary>
	/// Per-category cost arrays are reference fields that Dispose sets to null, so any code that
	/// reads them must not run after disposal.
	/// </summary>
	private double [] mTotalCosts;
	private bool mIsManualScheduleCostsDirty;
	protected double[] mImmediateUnadjustedCosts;
	// quoted cost, which is used in add-on's for changing the value in such a way that the unit cost can never
	// reach the book cost.
	private bool mIsQuantityFlagDirty;
	internal bool mFactoryHandlingCostChanged;
	protected double[] mQuotedCosts;
	protected double[] mImmediateQuotedCosts;

	protected double[] mUnadjustedBillingRateCosts;
	protected double[] mAdjustedBillingRateCosts;

	private CostItemAdjustment mAdjustment;
	private double[] mPayTotalCosts;
	private double[] mPayTotalCostsBilling;
	private bool mInitialized;
	private bool mIsUpdateProductionRequested;

	// optimization: set by the factory when it set the costItem into delta mode

	private bool? mIsSuspendedInQuotes;
	private bool? mIsSuspendedForRollup;
	private bool? mIsSuspendedForDetailCost;

	// internal plug

	private CostItemPlug mCostItemPlug;

	private CostItemNotes mCostItemNotes;

	// database defined plug over internal plug

	private PayItem mPayItem;

	// optimization: set by the factory when it loads the object

	private QuantityDriver mQuantityDriver;
	private CostSource mCostSource;
	private CostSegment mCostSegment;
	private PayItemServices.Budget.CostItemBudgetItem mBudgetItem;

	// set by the factory when it loads the object
	internal SecondaryUnit mSecondaryUmProvider;

	// optimization: stored to reduce database accesses

	private DataFoundationServices.Account mDefaultAccount;

	private TalvoNix.JobServices.BenchmarkServices.Benchmark mBenchmark;

	private double mTotalCost;
	private double mPayCost;
	private bool mIsUpdateIsScheduledSuppressed;
	private bool mIsPendingChildScheduleIdValidation;
	private ArrayList mSuperiorChildrenPendingScheduleIdValidation;
	private ArrayList mTerminalChildrenPendingScheduleIdValidation;
	/// <summary>
	/// Static, so a single assignment is shared by every cost item in the process rather than held
	/// per item.
	/// </summary>
	private static AllocationAssignment mCurrentAllocationAssignment;
	protected HashSet<string> mDeltaFields;
	protected string mIsDeltaText;
	private bool mIgnoreManEquipCountChanged;
	private int mIgnoreManEquipCountChangedLevel;
	private bool mIsHandleManCountChangedPending;
	private bool mIsUpdateProductionPending;
	private bool mIsUpdateDisplayedCountsPending;
	private bool mIsDisplayedAssemblyQuantityLinkCheckDeferred;
	/// <summary>
	/// Static and internal, so the value is visible to every cost item and to other types in the
	/// assembly, not to one instance.
	/// </summary>
	internal static PredefinedItemIds? CreatedPredefinedItemId;
	private bool mIsUpdatingAutoInclude;

	/// <summary>
	/// These dirty flags start true, so the first read of each cached value computes it instead of
	/// returning an unset default.
	/// </summary>
	private bool mImmediateUnadjustedCostsAreDirty = true;
	private bool mTotalCostIsDirty = true;
	private bool mTotalCostsIsDirty = true;
	private bool mImmediateCostIsDirty = true;
	private bool mUnitCostIsDirty = true;
	/// <summary>
	/// These quantities start as NaN, which compares unequal to every value including itself, so
	/// any test of them needs double.IsNaN rather than ==.
	/// </summary>
	private double mCloningQuantityRatio = double.NaN;
	private bool mPayCostsAreDirty = true;
	/// <summary>
	/// Starts true, but SetDefaultValues sets it to false before it tests it.
	/// </summary>
	private bool mIsPositioned = true;
	private double mManCountQuantity = double.NaN;
	private double mEquipCountQuantity = double.NaN;

	/// <summary>
	/// The statics below are shared by all cost items, so changing one of them affects every
	/// instance at once.
	/// </summary>
	private static bool mIsUpdatingSuspended;
	private static FastBusinessObjectFieldComparer mScheduleIdComparer;
	private static HashSet<string> mVisibleColumnNamesForJob;
	private static HashSet<string> mVisibleTotalColumnNamesForJob;
	private static HashSet<string> mVisibleColumnNamesForPredefined;
	private static HashSet<string> mTopLevelUnitCostNamesFast;
	private static HashSet<string> mTopLevelTotalCostNamesFast;
	private static HashSet<string> mTopLevelTotalCostBillingNamesFast;
	private static HashSet<string> mSumDetailOnlyColumnNames;
	private static HashSet<string> mEditableColumnNamesForPredefined;
	private static HashSet<string> mAdjustmentColumns;

	/// <summary>
	/// A static event: subscribers are held by the type itself, not by a cost item, and stay
	/// attached until they are removed.
	/// </summary>
	public static event IsAwardedToPackagePriceQuoteEventHandler IsAwardedToPackagePriceQuote;

	#endregion
	#region temp helper index

	private const double MaxTempHelperIndex = 9999999.0;
	/// <summary>
	/// Every item starts at MaxTempHelperIndex until something assigns a smaller index.
	/// </summary>
	protected internal double mTempHelperIndex = MaxTempHelperIndex;
	private static bool mUseHelperIndex;
	#endregion
	#region attributes

	#region constant value arrays

	/// <summary>
	/// SetDefaultValues indexes mTopLevelUnitCostNames and mTopLevelTotalCostNames by top-level
	/// category position, so these arrays must be filled, with at least
	/// TopLevelCategoryIndices.Length entries, before any defaults are set.
	/// </summary>
	private static string[] mTopLevelUnitCostNames;
	private static string[] mTopLevelTotalCostNames;
	private static string[] mTopLevelAdjustmentAmountsNames;
	private static string[] mTopLevelAdjustmentAmountsBillingNames;
	private static string[] mTopLevelAdjustmentRatesNames;
	private static string[] mTopLevelAdjustmentRatesBillingNames;
	private static string[] mTopLevelTotalCostBillingNames;
	private static string[] mOriginalBudgetTotalCostNames;
	private static string[] mCurrentBudgetTotalCostNames;
	#endregion
	#region local data caching
	/// <summary>
	/// Cached parent reference, cleared in Dispose together with the other cached related objects.
	/// </summary>
	protected CostItem mParent;

	/// <summary>
	/// Each instance gets its own dictionary. Dispose disposes every calculator in it and then sets
	/// the field to null.
	/// </summary>
	private CostCalculatorDictionary mCostCalculators = new CostCalculatorDictionary();
	#endregion
	#endregion
	#region helper types

	protected const int MaxNumberOfCategories = 103;
	#endregion
	#endregion
	#region constructors/destructor
	/// <summary>
	/// Takes no job or factory and only sets up indexers, so mSecondaryUmProvider stays null for
	/// objects built this way.
	/// </summary>
	protected internal CostItem()
	{
		InitIndexers();
	}

	/// <summary>
	/// Releases the cached arrays and related-object references first. It then disposes the cost
	/// calculators and calls base.Dispose last, so the base class is torn down after this object's
	/// own state.
	/// </summary>
	protected override void Dispose()
	{
		// complex types
		mImmediateUnadjustedCosts = null;
		mTotalCosts = null;
		mQuotedCosts = null;
		mImmediateQuotedCosts = null;
		mAdjustedBillingRateCosts = null;
		mUnadjustedBillingRateCosts = null;

		// local data caching: helper performance optimization to avoid excessively polling the database

		mParent = null;
		mPayTotalCosts = null;
		mPayTotalCostsBilling = null;
		mCostItemPlug = null;
		mCostItemNotes = null;
		mPayItem = null;
		mQuantityDriver = null;
		mCostSource = null;
		mCostSegment = null;
		mSuperiorChildrenPendingScheduleIdValidation = null;
		mTerminalChildrenPendingScheduleIdValidation = null;
		mSecondaryUmProvider = null;
		mDefaultAccount = null;
		mBudgetItem = null;

		// Enumerates under the dictionary's SyncRoot so that other code locking the same root
		// cannot change the collection during the loop.
		lock (mCostCalculators.SyncRoot)
		{
			foreach (CostCalculator costCalculator in mCostCalculators.Values)
			{
				costCalculator.Dispose();
			}
		}
		mCostCalculators = null;

		base.Dispose();
	}
	/// <summary>
	/// Each instance gets its own MergeCostItemInfo object at construction instead of a shared one.
	/// </summary>
	public CostItemFactory.MergeCostItemInfo MergeCostItemInfo { get; set; } = new CostItemFactory.MergeCostItemInfo();

	/// <summary>
	/// Used for a new item. The secondary unit provider is created first, WbsCode is assigned only
	/// when a code is passed, and CanHaveHours is then computed from the resulting state.
	/// </summary>
	protected internal CostItem(Job job, string wbsCode, CostItemFactory factory)
		: base(job, factory)
	{
		mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit(this);
		if (wbsCode != null)
		{
			WbsCode = wbsCode;
		}

		CalculateCanHaveHours();
	}

	/// <summary>
	/// Used for an item built from column values. IsJobItem is true only when the loaded WbsCode is
	/// exactly "0".
	/// </summary>
	protected internal CostItem(Job job, object[] columnValues, CostItemFactory factory)
		: base(job, columnValues, factory)
	{
		mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit(this);
		CalculateCanHaveHours();
		IsJobItem = (WbsCode == "0");
	}
	#endregion
	#region defaults

	#region instance methods
	/// <summary>
	/// Fills a new item with defaults inside one BatchHelper. It raises IgnoreUpdateIsDelta so that
	/// the many setters do not each recompute delta state. It then restores the flag and calls
	/// UpdateIsDelta once, after base.SetDefaultValues and the factory load.
	/// </summary>
	protected override void SetDefaultValues()
	{
		using (var batch = new BatchHelper(mJob, mFactory))
		{
			// Lowered again near the end of this method, just before UpdateIsDelta is called.
			IgnoreUpdateIsDelta = true;
			// Set to false here, so the later !mIsPositioned checks take their default branches
			// unless something in between sets it again.
			mIsPositioned = false;
			IsLeaf = true;
			IsDelta = false;
			UseCustomCostCategorization = false;
			TargetCostCategoryIndex = DefaultTargetCostCategoryIndex;
			SetColumnValueDirect("PredefinedID", (int)PredefinedItemId);
			SetColumnValueDirect("CanBeDeleted", true);
			SetColumnValueDirect("IsPBSItem", 0);
			SetColumnValueDirect("IsCBSItem", 1);

			// providing sample code where we can put specific factory defaults

			String wbsCode = WbsCode;
			// When the factory's first default parent is a CostItemAssembly, the item becomes an
			// assembly component. It is no longer a CBS item, it gets the AssemblyComponent
			// predefined id, and it is linked to that assembly's UID.
			if (mFactory.DefaultParentBusinessObjects != null && mFactory.DefaultParentBusinessObjects[0] is TalvoNix.CostItemServices.Parametric.CostItemAssembly)
			{
				TalvoNix.CostItemServices.Parametric.CostItemAssembly costItemAssembly = (mFactory.DefaultParentBusinessObjects[0] as TalvoNix.CostItemServices.Parametric.CostItemAssembly);
				IsCBSItem = false;
				PredefinedID = (int)PredefinedItemIds.AssemblyComponent;
				CostItemAssemblyUID = costItemAssembly.UID;
				CostItem rootCostItem = costItemAssembly.GetRootCostItem();
				String rootCostItemWbs = rootCostItem.WbsCode;
				// The prefix includes the dot. With root WBS "3.2", the code "3.2.1" is kept, but
				// "3.20" is rejected and a new code is generated from the root's current child
				// count.
				if (wbsCode == null || !wbsCode.StartsWith(rootCostItemWbs + ".")) // if wbs code is null or not some variant of the rootCostItemWbs, use the other routine to generate it
				{
					wbsCode = GetWbsCode(rootCostItemWbs, rootCostItem.Children.Count, false);
				}
			}

			// The detail cost source is set before WbsCode is assigned and before the cost
			// defaults below.
			SetCostSource(TalvoNix.JobServices.CostSourceFactory.GetFactory().GetDetailCostSource(mJob), false);

			if (wbsCode == null)
			{
				// With no code from the caller or the assembly branch, the item gets the
				// placeholder WBS code "99999".
				wbsCode = (99999L).ToString();
			}
			WbsCode = wbsCode;
			AssignAutoPhaseCode();

			// phase code special case

			if (UniqueIdentifier == Guid.Empty)
			{
				// An unset UniqueIdentifier (Guid.Empty) takes this object's own UID.
				UniqueIdentifier = UID;
			}

			// quantity information

			if (!mIsPositioned)
			{
				// Pay and take-off quantities start at 1 rather than 0.
				SetColumnValueDirect("PayQuantity", 1);
				SetColumnValueDirect("TakeOffQuantity", 1);
			}

			// production information
			SetColumnValueDirect("Hours", 0);
			SetColumnValueDirect("Shifts", 0);
			SetColumnValueDirect("Days", 0);
			// Plug days are reset only when SchedulePlugDays is false, so an item that plugs its
			// days keeps them.
			if (!SchedulePlugDays)
			{
				ResetPlugDays();
			}

			SetColumnValueDirect("ManHours", 0);
			SetColumnValueDirect("EquipHours", 0);

			// Each production rate starts at zero in its plain, Quantity, Summary and Factored
			// columns.
			SetColumnValueDirect("UMPerDay", 0);
			SetColumnValueDirect("UMPerShift", 0);
			SetColumnValueDirect("UMPerHour", 0);
			SetColumnValueDirect("UMPerManHour", 0);
			SetColumnValueDirect("UMPerEquipHour", 0);
			SetColumnValueDirect("DaysPerUM", 0);
			SetColumnValueDirect("ShiftsPerUM", 0);
			SetColumnValueDirect("HoursPerUM", 0);
			SetColumnValueDirect("ManHoursPerUM", 0);
			SetColumnValueDirect("EquipHoursPerUM", 0);

			SetColumnValueDirect("HoursQuantity", 0);
			SetColumnValueDirect("UMPerDayQuantity", 0);
			SetColumnValueDirect("UMPerShiftQuantity", 0);
			SetColumnValueDirect("UMPerHourQuantity", 0);
			SetColumnValueDirect("UMPerManHourQuantity", 0);
			SetColumnValueDirect("UMPerEquipHourQuantity", 0);
			SetColumnValueDirect("DaysPerUMQuantity", 0);
			SetColumnValueDirect("ShiftsPerUMQuantity", 0);
			SetColumnValueDirect("HoursPerUMQuantity", 0);
			SetColumnValueDirect("ManHoursPerUMQuantity", 0);
			SetColumnValueDirect("EquipHoursPerUMQuantity", 0);

			SetColumnValueDirect("HoursSummary", 0);
			SetColumnValueDirect("UMPerDaySummary", 0);
			SetColumnValueDirect("UMPerShiftSummary", 0);
			SetColumnValueDirect("UMPerHourSummary", 0);
			SetColumnValueDirect("UMPerManHourSummary", 0);
			SetColumnValueDirect("UMPerEquipHourSummary", 0);
			SetColumnValueDirect("DaysPerUMSummary", 0);
			SetColumnValueDirect("ShiftsPerUMSummary", 0);
			SetColumnValueDirect("HoursPerUMSummary", 0);
			SetColumnValueDirect("ManHoursPerUMSummary", 0);
			SetColumnValueDirect("EquipHoursPerUMSummary", 0);

			SetColumnValueDirect("HoursFactored", 0);
			SetColumnValueDirect("ShiftsFactored", 0);
			SetColumnValueDirect("DaysFactored", 0);
			SetColumnValueDirect("ManHoursFactored", 0);
			SetColumnValueDirect("EquipHoursFactored", 0);
			SetColumnValueDirect("UMPerDayFactored", 0);
			SetColumnValueDirect("UMPerShiftFactored", 0);
			SetColumnValueDirect("UMPerHourFactored", 0);
			SetColumnValueDirect("UMPerManHourFactored", 0);
			SetColumnValueDirect("UMPerEquipHourFactored", 0);
			SetColumnValueDirect("DaysPerUMFactored", 0);
			SetColumnValueDirect("ShiftsPerUMFactored", 0);
			SetColumnValueDirect("HoursPerUMFactored", 0);
			SetColumnValueDirect("ManHoursPerUMFactored", 0);
			SetColumnValueDirect("EquipHoursPerUMFactored", 0);

			SetColumnValueDirect("WorkHoursPerDay", 0);
			SetColumnValueDirect("WorkHoursPerDaySchedule", 0);

			// costs
			SetColumnValueDirect("UnitCost", 0);
			SetColumnValueDirect("TotalCost", 0);

			// employment options
			SetPayRulesDefaultValues();

			SetColumnValueDirect("MinorityGoalAllowance", 100);

			// Unit of measure and currency are replaced whenever any of the listed conditions
			// holds, including when the item is level one or has no parent.
			if (!mIsPositioned || UnitOfMeasure == null
				|| Currency == null || Parent == null || IsLevelOne)
			{
				UnitOfMeasure unitOfMeasure = null;
				// Predefined items skip the Each unit and go straight to Lump Sum. Other items
				// also fall back to Lump Sum when no Each unit is returned.
				if (!IsPredefined)
				{
					unitOfMeasure = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob);
				}

				if (unitOfMeasure == null)
				{
					unitOfMeasure = UnitOfMeasureFactory.GetFactory().GetLumpSumUM(mJob);
				}
				UnitOfMeasure = unitOfMeasure;

				Currency = UnitConversionServices.CurrencyFactory.GetFactory().GetDefaultCurrency(mJob);
			}

			// defaults

			DefaultCostCurveUID = ResourceServices.CostCurveFactory.GetFactory().GetLinearCostCurve(mJob).UID;
			// these are needed to update 'Cost Item Type' and 'Is Activity' before any books or predefined schedules
			// are created
			CostItemType = (int)CostItemTypes.CostItem; // Item
			// A cost segment that is already set is kept. Only a missing one defaults to the job
			// overhead segment.
			if (CostSegment == null)
			{
				CostSegment = CostSegmentFactory.GetFactory().GetJobOverheadSegment(mJob);
			}

			// Zeroes the stored unit and total cost for each top-level category, pairing each loop
			// position with the same position in the two name arrays.
			for (var index = 0; index < CostCategoryManager.TopLevelCategoryIndices.Length; index++)
			{
				SetColumnValueDirect(mTopLevelUnitCostNames[index], 0.0);
				SetColumnValueDirect(mTopLevelTotalCostNames[index], 0.0);
			}

			CalculateCanHaveHours();

			// 6.28.0
			// initialize ManHourFactor's to 1
			SetColumnValueDirect("ManHourFactor1", 1.0);
			SetColumnValueDirect("ManHourFactor2", 1.0);
			SetColumnValueDirect("ManHourFactor3", 1.0);
			SetColumnValueDirect("ManHourFactor4", 1.0);
			SetColumnValueDirect("ManHourFactor5", 1.0);
			SetColumnValueDirect("ManHourFactor6", 1.0);
			SetColumnValueDirect("ManHourFactor7", 1.0);
			SetColumnValueDirect("ManHourFactor8", 1.0);
			SetColumnValueDirect("ManHourFactor9", 1.0);
			SetColumnValueDirect("ManHourFactor10", 1.0);
			SetColumnValueDirect("ManHourFactorComposite", 1.0);

			// 201.16.0
			// initialize Revenue Timing
			RevenueTimingUID = RevenueTimingFactory.GetFactory().GetPercentCompleteRevenueTiming(mJob).UID;
			// Revenue starts at 0 percent under the percent-complete revenue timing assigned just
			// above.
			RevenuePercent = 0.0;

			AllowAsBuiltChoiceId = (int)AllowAsBuiltChoices.None;

			IsAllocationPayItemInherited = true;

			// The base defaults run after this class's own defaults, and before the factory load
			// and the delta update below.
			base.SetDefaultValues();

			// only locked jobs maintain a loaded object cache
			FactoryLoadSubjectItems();

			// Delta tracking is turned back on and recomputed once, covering all the changes made
			// above.
			IgnoreUpdateIsDelta = false;
			UpdateIsDelta();

			// The schedule WBS flag is computed before the schedule ID is validated, and the
			// production driver is set to Manual last.
			CalcIsScheduleWBS();

			ValidateScheduleID();

			ProductionDriver = (int)ProductionDrivers.Manual;
		}
	}

	/// <summary>
	/// Skips the factory load for a disconnected item. Otherwise it asks the cost item factory to
	/// load subject items for the whole job.
	/// </summary>
	private void FactoryLoadSubjectItems()
	{
		if (IsDisconnected)
		{
			return;
		}

		((CostItemFactory)mFactory).LoadSubjectItems(mJob, null, true);
	}

	/// <summary>
	/// Delegates the calculation-link check for the changed column to the assembly calculation link
	/// factory.
	/// </summary>
	protected override void LinkCheckEx(String columnName)
	{
		CostItemAssemblyCalculationLinkFactory.GetFactory().CalculationLinkCheck(this, columnName);
	}

	#endregion
	#endregion

	#region predefined columns

	#region Public statics

	/// <summary>
	/// Uses the enum's integer value as the index, so PredefinedItemDescriptions must be ordered to
	/// match the PredefinedItemIds values.
	/// </summary>
	public static string GetPredefinedItemDescription(PredefinedItemIds id)
	{
		return PredefinedItemDescriptions[(int)id];
	}

	#endregion
	#endregion

	#region Employment defaults

	/// <summary>
	/// Copies job-level employment defaults into this item. Both HoursPerShift and DefaultWorkHours
	/// come from the job's WorkHoursPerShift.
	/// </summary>
	public void SetPayRulesDefaultValues()
	{
		// The finally block lowers IgnoreUpdateIsDelta, recomputes delta state and requests a
		// production update even when a setter throws.
		try
		{
			IgnoreUpdateIsDelta = true;
			// The updater is disposed before the finally block runs, so its scope closes before
			// the delta state is recomputed.
			using (new EmploymentSetupUpdater(this, true))
			{
				DaysPerPeriod = mJob.DaysPerWeek;

				HoursPerShift = mJob.WorkHoursPerShift;

				DefaultWorkHours = mJob.WorkHoursPerShift;
				ShiftsPerDay = mJob.ShiftsPerDay;

				DefaultScale1Composite = mJob.WageScale1;
				DefaultScale2Composite = mJob.WageScale2;
				DefaultScale3Composite = mJob.WageScale3;
				DefaultPayHours = mJob.PayHoursPerShift;

				ChangeDaysWhenManCountChanges = mJob.IsChangeDaysWhenManCountChanges;
			}
		}
		finally
		{
			IgnoreUpdateIsDelta = false;
			UpdateIsDelta();
			RequestUpdateProduction(true);
		}
	}

	/// <summary>
	/// Copies the same pay-rule fields as SetPayRulesDefaultValues, taken from another cost item
	/// instead of from the job, with the same finally handling.
	/// </summary>
	public void SetPayRulesBasedOnAnotherCostItem(CostItem costItem)
	{
		try
		{
			IgnoreUpdateIsDelta = true;
			using (new EmploymentSetupUpdater(this, true))
			{
				DaysPerPeriod = costItem.DaysPerPeriod;

				HoursPerShift = costItem.HoursPerShift;

				DefaultWorkHours = costItem.DefaultWorkHours;
				ShiftsPerDay = costItem.ShiftsPerDay;

				DefaultScale1Composite = costItem.DefaultScale1Composite;
				DefaultScale2Composite = costItem.DefaultScale2Composite;
				DefaultScale3Composite = costItem.DefaultScale3Composite;
				DefaultPayHours = costItem.DefaultPayHours;

				ChangeDaysWhenManCountChanges = costItem.ChangeDaysWhenManCountChanges;
			}
		}
		finally
		{
			IgnoreUpdateIsDelta = false;
			UpdateIsDelta();
			RequestUpdateProduction(true);
		}
	}

	/// <summary>
	/// Checks the attributes that propagation compares, stopping at the first difference. A
	/// different QuantityDriverUID counts only when that column is editable for Normal input.
	/// </summary>
	public bool HasDifferentDefaultProperties(CostItem costItem)
	{
		bool differenceFound =

						(this.DefaultAccountUID != costItem.DefaultAccountUID)
					 || (this.DefaultCostCurveUID != costItem.DefaultCostCurveUID)
					 || ((this.QuantityDriverUID != costItem.QuantityDriverUID)
										 && !IsColumnReadOnly("QuantityDriverUID", InputSource.Normal))
					 || (this.QuoteGroupUID != costItem.QuoteGroupUID)
					 || (this.MinorityGoalAllowance != costItem.MinorityGoalAllowance)
					 || (this.PhaseCode != costItem.PhaseCode)
					 || (this.ChangeDaysWhenManCountChanges != costItem.ChangeDaysWhenManCountChanges)
			;

		// The tag loop runs only while no difference has been found. For example, if only
		// UserTag7UID differs, the loop stops after index 7.
		for (int index = 1; !differenceFound && (index <= UserTagCount); index++)
		{
			string columnName = "UserTag" + index + "UID";
			differenceFound = this.GetColumnGuid(columnName) != costItem.GetColumnGuid(columnName);
		}

		// deliberately exclude UserDefined: The WBS UserDefined columns are not included in the Propagate> Filter Attributes options.

		return differenceFound;
	}

	/// <summary>
	/// Copies the default attributes only when the job maintains the CBS structure and the source
	/// has a parent, and returns whether anything was copied. The recursive variant uses that
	/// result to decide whether to go on to the children.
	/// </summary>
	public bool SetDefaultPropertiesBasedOnAnotherCostItem(CostItem costItem)
	{
		//only if mIsMaintaingCBS

		if (mJob.IsMaintainingCBSStructure && costItem.Parent != null)
		{
			DefaultAccountUID = costItem.DefaultAccountUID;
			DefaultCostCurveUID = costItem.DefaultCostCurveUID;

			// we can no longer assume this is settable
			QuantityDriverUID = costItem.QuantityDriverUID;

			QuoteGroupUID = costItem.QuoteGroupUID;
			MinorityGoalAllowance = costItem.MinorityGoalAllowance;

			// PhaseCode is copied only when the source belongs to a different Job instance (a
			// reference comparison). A source in the same job leaves the phase code unchanged.
			if (!ReferenceEquals(costItem.JobAttachedTo, mJob))
			{
				PhaseCode = costItem.PhaseCode;
			}

			ChangeDaysWhenManCountChanges = costItem.ChangeDaysWhenManCountChanges;

			SetUserTagsBasedOnAnotherCostItem(costItem);

			// deliberately exclude UserDefined: The WBS UserDefined columns are not included in the Propagate> Filter Attributes options.

			return true;
		}

		return false;
	}

	/// <summary>
	/// Writes each tag with SetColumnValueDirect for all 25 tag columns, including tags that are
	/// empty on the source.
	/// </summary>
	internal void SetUserTagsBasedOnAnotherCostItem(CostItem costItem)
	{
		for (int index = 1; index <= UserTagCount; index++)
		{
			string columnName = $"UserTag{index}UID";
			SetColumnValueDirect(columnName, costItem.GetColumnGuid(columnName));
		}
	}

	/// <summary>
	/// Copies UserDefined1 through UserDefined15 as strings with SetColumnValueDirect.
	/// </summary>
	internal void SetUserDefinedBasedOnAnotherCostItem(CostItem costItem)
	{
		for (int index = 1; index <= UserDefinedCount; index++)
		{
			String columnName = $"UserDefined{index}";
			SetColumnValueDirect(columnName, costItem.GetColumnString(columnName));
		}
	}

	/// <summary>
	/// Applies the same source item to this item and then to every descendant. It stops going down
	/// a branch when the copy is declined or the job's pay items are locked.
	/// </summary>
	private void SetDefaultPropertiesBasedOnAnotherCostItemRecursively(CostItem costItem)
	{
		// optimized for the case, where the other cost item is a parent of this one

		if (SetDefaultPropertiesBasedOnAnotherCostItem(costItem)
			&& !mJob.PayItemLocked)
		{
			// WbsCode != "0" implicitely checked by SetDefaultPropertiesBasedOnAnotherCostItem()

			foreach (CostItem childCostItem in Children)
			{
				childCostItem.SetDefaultPropertiesBasedOnAnotherCostItemRecursively(costItem);
			}
		}
	}

	/// <summary>
	/// Walks the tree from this item down. Unless keepOriginal is set, level-one items take job
	/// defaults and other items copy from their parent. A parent is updated before its children, so
	/// each child copies values already refreshed.
	/// </summary>
	public void SetPayRules(
		bool keepOriginal)
	{
		using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
		{
			if (!keepOriginal)
			{
				IgnoreUpdateIsDelta = true;

				if (!IsLevelOne)
				{
					// SetPayRulesBasedOnAnotherCostItem lowers IgnoreUpdateIsDelta in its own
					// finally block, so the flag is already false before the next assignment
					// below.
					SetPayRulesBasedOnAnotherCostItem((CostItem)Parent);
				}
				else
				{
					SetPayRulesDefaultValues();
				}

				IgnoreUpdateIsDelta = false;
			}

			// Delta state is recomputed for every item, even when keepOriginal leaves its pay
			// rules unchanged.
			UpdateIsDelta();

			// Recursion through ChildCostItems nests one employment BatchHelper for each level of
			// the tree.
			foreach (CostItem childCostItem in ChildCostItems)
			{
				childCostItem.SetPayRules(keepOriginal);
			}
		}
	}

	/// <summary>
	/// Copy the parameters that disable employment if they don't match their defaults in costItem.
	/// </summary>
	/// <param name="costItem">The item to copy the set pay rules</param>
	public void CopySetupFromAnotherCostItem(CostItem costItem)
	{
		// Unlike SetDefaultPropertiesBasedOnAnotherCostItem, this copies without the CBS or parent
		// condition. It also covers all three default accounts, suspension, auto-include, the
		// workers comp override and WBS detail assignments.
		SetPayRulesBasedOnAnotherCostItem(costItem);

		DefaultAccountUID = costItem.DefaultAccountUID;
		DefaultAccount2UID = costItem.DefaultAccount2UID;
		DefaultAccount3UID = costItem.DefaultAccount3UID;
		DefaultCostCurveUID = costItem.DefaultCostCurveUID;

		for (int index = 1; index <= UserTagCount; index++)
		{
			String columnName = ($"UserTag{index}UID");
			SetColumnValueDirect(columnName, costItem.GetColumnGuid(columnName));
		}

		QuoteGroupUID = costItem.QuoteGroupUID;

		IsSuspendedByUser = costItem.IsSuspendedByUser;
		IsAutoInclude = costItem.IsAutoInclude;
		ChangeDaysWhenManCountChanges = costItem.ChangeDaysWhenManCountChanges;
		MinorityGoalAllowance = costItem.MinorityGoalAllowance;

		WorkersCompOverrideUID = costItem.WorkersCompOverrideUID;

		CopyWbsDetailFromAnotherCostItem(costItem);
	}

	/// <summary>
	/// Clones each WBS detail assignment of the source and points the copy's CostItemUID at this
	/// item, all within one batch. The replaced flag is not used.
	/// </summary>
	internal void CopyWbsDetailFromAnotherCostItem(CostItem src)
	{
		using (new BatchHelper(mJob, DataFoundationServices.WbsDetailAssignmentFactory.GetFactory()))
		{
			foreach (var wbsDetailAssignment in src.GetWbsDetailAssignments())
			{
				wbsDetailAssignment.CloneTo(mJob, false, out var replaced, "CostItemUID", this);
			}
		}
	}

	#endregion

	#region Employment Helpers

	/// <summary>
	/// Defaults adjustAssemblyQuantities to false. The next overload takes the three keep flags
	/// from this item's KeepPayRules, KeepDefaultProperties and KeepQuantity.
	/// </summary>
	internal void CopyDetailsFromAnotherCostItem(CostItem sourceCostItem)
	{
		CopyDetailsFromAnotherCostItem(sourceCostItem, false);
	}

	internal void CopyDetailsFromAnotherCostItem(
		CostItem sourceCostItem, bool adjustAssemblyQuantities)
	{
		CopyDetailsFromAnotherCostItem(
			sourceCostItem, adjustAssemblyQuantities,
			KeepPayRules, KeepDefaultProperties, KeepQuantity);
	}

	/// <summary>
	/// The order matters. Pay rules and defaults come first, then this item's visible employments
	/// are deleted and the cost source is chosen, then the source employments are cloned. Hours,
	/// plugged values, quote prices and man-hour factors are set last.
	/// </summary>
	internal void CopyDetailsFromAnotherCostItem(
		CostItem sourceCostItem, bool adjustAssemblyQuantities, bool keepPayRules, bool keepDefaultProperties, bool keepQuantity)
	{
		if (keepPayRules)
		{
			SetPayRulesBasedOnAnotherCostItem(sourceCostItem);
		}

		// The defaults come from this item's own parent, not from sourceCostItem.
		if (!keepDefaultProperties)
		{
			//18.0 for 37.0 - QuoteItems copied into jobs only use first group default values
			SetDefaultPropertiesBasedOnAnotherCostItem((CostItem)Parent);
		}

		// delete previous employments, because data foundation factory does
		// not allow setting ID and the other as well.

		foreach (Employment previousEmployment in GetImmediateVisibleEmployments(false))
		{
			previousEmployment.Delete();
		}

		// A detail source or a WBS item always ends up with the detail cost source. Every other
		// source makes this item use the plug cost source.
		if (sourceCostItem.CostSource.IsDetail || PredefinedID == (int)PredefinedItemIds.WBSItem)
		{
			// 19.0.0: Prevent overrides
			CostSource = TalvoNix.JobServices.CostSourceFactory.GetFactory().GetDetailCostSource(mJob);
		}
		else
		{
			// 19.0.0: copied from source
			CostSource = TalvoNix.JobServices.CostSourceFactory.GetFactory().GetPlugCostSource(mJob);
		}

		// Each cloned employment is attached to this item, with keepQuantity and
		// adjustAssemblyQuantities passed through.
		foreach (Employment sourceEmployment in sourceCostItem.GetImmediateVisibleEmployments(true))
		{
			sourceEmployment.CloneTo(mJob, false, out var employmentWasReplaced, this, keepQuantity, adjustAssemblyQuantities);
		}

		if (sourceCostItem.CanHaveHours)
		{
			CalculateCanHaveHours();

			// 5.25.2: Fixed bug that overrode query results with default value in assemblies that use query calculation links

			if (CanHaveHours)
			{
				// Hours are scaled by the ratio of take-off quantities. For example, source hours
				// 40 with quantities 50 here and 200 on the source give a ratio of 0.25, so 10
				// hours.
				double presourceHours = sourceCostItem.Hours;
				double presource2AssemblyQuantityRatio = 1.0;

				if (!keepQuantity)
				{
					presource2AssemblyQuantityRatio = GetGoodValue(TakeOffQuantity / sourceCostItem.TakeOffQuantity);

					// preserve a reasonable value upon errors

					if (presource2AssemblyQuantityRatio == 0.0)
					{
						// A zero ratio, for example when this item's take-off quantity is 0, falls
						// back to 1.0, so the source hours are copied unscaled.
						presource2AssemblyQuantityRatio = 1.0;
					}
				}

				// 6.0.3: fixed bug that did not adjust hours in assemblies, when assembly quantity was changed
				SetHours(presourceHours * presource2AssemblyQuantityRatio);

				// The production driver is copied only on this path, where both items can have
				// hours.
				ProductionDriver = sourceCostItem.ProductionDriver;
			}
		}

		if (sourceCostItem.CostItemPlug != null)
		{
			// Uses this item's unit factor when the source unit converts to it, and the source
			// unit's own factor otherwise. The factor is passed to GetPluggedValues.
			double presource2PresentUMFactor = sourceCostItem.UnitOfMeasure.IsConvertible(UnitOfMeasure)
											? UnitOfMeasure.Factor : sourceCostItem.UnitOfMeasure.Factor;

			SetPluggedValues(sourceCostItem.GetPluggedValues(presource2PresentUMFactor), true);
		}

		if (sourceCostItem.CostSource.IsQuote)
		{
			//price,bond,conditions and taxes as direct plug costs
			SetPluggedValue(0, 0.0);

			// The four subcontract categories are found by name, and their plugged values take the
			// source's stored quoted amounts after category index 0 is zeroed.
			CostCategory price = CostCategoryManager.GetCostCategory("Subcontract Price");
			CostCategory bond = CostCategoryManager.GetCostCategory("Subcontract Bond");
			CostCategory conditions = CostCategoryManager.GetCostCategory("Subcontract Conditions");
			CostCategory taxes = CostCategoryManager.GetCostCategory("Subcontract Taxes");

			//16.15.3: fixed dropping the price from the subsequent baseline
			SetPluggedValue(price.Index, sourceCostItem.QuotedPrice.StoredValue);
			SetPluggedValue(bond.Index, sourceCostItem.QuotedBond.StoredValue);
			SetPluggedValue(conditions.Index, sourceCostItem.QuotedConditions.StoredValue);
			SetPluggedValue(taxes.Index, sourceCostItem.QuotedTaxes.StoredValue);
		}

		// 7.0.5: fixed bug that ManHourFactors were not copied by the detail dialog
		SetManHourFactors(sourceCostItem);
	}

	#region adjustments


	/// <summary>
	/// Does nothing when the source has no adjustment. Otherwise it clones the adjustment onto this
	/// item through CostItemUID and calls CacheValues so the cached values reflect it.
	/// </summary>
	internal void CopyAdjustmentFromAnotherCostItem(CostItem sourceCostItem)
	{
		CostItemAdjustment sourceCostItemAdjustment = sourceCostItem.Adjustment;
		if (sourceCostItemAdjustment != null)
		{
			bool itemReplaced;
			sourceCostItemAdjustment.CloneTo(mJob, false, out itemReplaced, "CostItemUID", this);
			CacheValues();
		}
	}
	#endregion

	#endregion

	#region IBusinessObject members

	/// <summary>
	/// A job item has no record dialog, so null is returned for it.
	/// </summary>
	public override Type GetRecordDialogType()
	{
		return IsJobItem ? null : typeof(CostItemDialog);
	}

	#endregion


}
#endregion
}
