using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.CostItemServices.BenchmarkServices;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// The business object factory for the CostItem.
	/// </summary>
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		private static Guid mJobMatchUID = new Guid("{08D5B6E8-D9DE-4977-9915-8391DDD3B342}");
		private static Guid mDirectCostAddOnMatchUID = new Guid("{CCE09B7A-E82A-4122-B434-8619CA68924A}");
		private static Guid mIndirectCostAddOnMatchUID = new Guid("{CDEB5BEC-E116-47bb-9580-9B59CB605A0D}");
		private static Guid mDirectCostEscalationMatchUID = new Guid("{E505FAE1-7168-4217-A231-219C7A0CA8DD}");
		private static Guid mJobOverheadEscalationMatchUID = new Guid("{D000DFC8-C6B6-4719-ACA8-CBB30E8EC03F}");
		private static Guid mGeneralExpenseMatchUID = new Guid("{84822095-7F63-4e17-8470-C29C71712EE2}");
		private static Guid mJobManagementMatchUID = new Guid("{DC0D5D01-3746-4e1a-9551-DC775899CFAA}");
		private static Guid mMarkupMatchUID = new Guid("{10733BD2-3DA4-4e08-99CB-C48B3A39977A}");
		private static Guid mDirectCostMarkupMatchUID = new Guid("{C778F191-7AFA-4cba-8049-248C6AE69F88}");
		private static Guid mIndirectCostMarkupMatchUID = new Guid("{7BA29035-7E95-47f0-85AF-36094850F1F0}");
		private static Guid mBusinessTaxMatchUID = new Guid("{117BC1C0-2B95-4e06-A747-4369417970DE}");
		private static Guid mPrimeBondMatchUID = new Guid("{3E628654-B636-49d4-A6F3-A3E760694C4B}");
		private static Guid mFinanceExpenseMatchUID = new Guid("{CA615C5B-43CE-40f0-BB8A-924104849B43}");

		public const string ScheduleIdPrefix = "HD.";
		public const string ScheduleIdNumericFormat = "0000000";

		private const int DependentCostItemCircularThreshold = 100;

		public static readonly CostItem.CostItemTypes[] CustomDependentCostItemTypes = new[]
		                                                                               	{
		                                                                               		CostItem.CostItemTypes.DependentDirectCost,
		                                                                               		CostItem.CostItemTypes.DependentEquipHours,
		                                                                               		CostItem.CostItemTypes.DependentIndirectCost,
		                                                                               		CostItem.CostItemTypes.DependentManHours,
		                                                                               		CostItem.CostItemTypes.DependentResourceUtilization,
		                                                                               		CostItem.CostItemTypes.DependentAssemblyUtilization
		                                                                               	};

		private static readonly CostItemFactory mInstance;

		public static readonly string[] PredefinedAllowAsBuiltChoices = new CostItem.AllowAsBuiltChoices[]
		                                                                	{
		                                                                		CostItem.AllowAsBuiltChoices.Quantities,
		                                                                		CostItem.AllowAsBuiltChoices.Costs,
		                                                                		CostItem.AllowAsBuiltChoices.All,
		                                                                		CostItem.AllowAsBuiltChoices.None
		                                                                	}.Select(c => Enum.GetName(c.GetType(), c)).ToArray();

		public static readonly string[] SubjectCostTypeChoices = new[]
		                                                         	{
		                                                         		CostItem.SubjectCostTypes.NotSpecified,
		                                                         		CostItem.SubjectCostTypes.ChargeRate,
		                                                         		CostItem.SubjectCostTypes.BillingRate
		                                                         	}.Select(c => Enum.GetName(c.GetType(), c)).ToArray();

		private const string SuspendScheduledCostItemResponseCode = "ConfirmSuspendScheduledCostItem";
		internal static bool SuppressSuspendScheduledCostItemWarning = false;
		private const string SetZeroQuantityResponseCode = "ConfirmSetZeroQuantity";

		/// <summary>
		/// Sorted once here because IsAllowedToCloneRelation looks names up with
		/// Array.BinarySearch, which only gives correct results on an ordinal-sorted array. Any
		/// name added to the list must stay inside this OrderBy.
		/// </summary>
		private static readonly string[] mNonCloneableRelationColumnNames = new List<string>
		                                                                    	{
		                                                                    		"ParentUID", "PayItemUID", "PayItemCreatorUID", "CostSegmentUID", "CostSourceUID",
		                                                                    		"QuantityDriverUID", "DefaultCostCurveUID", "BudgetItemUID", "CostItemAssemblyUID"
		                                                                    	}.OrderBy(s => s).ToArray();

		public static readonly string ProcessScheduleDataWorkMethodName = "ProcessScheduleDataWork";
		private const int MaxInsertBusinessObjectsProgressSteps = 100;
		private static readonly Dictionary<int, List<CostCategory>> mTerminalCostCategoriesDictionary = new Dictionary<int, List<CostCategory>>();

		public static event EventHandler<AllowAsBuiltChoiceEventArgs> IsAllowAsBuiltChoiceAllowed;
		public static event EventHandler<IsMoveAllowedEventArgs> IsMoveAllowed;
		public event JobEventHandler CostItemsMoving;
		public static event ScheduleProgressUpdatedEventHandler ScheduleProgressUpdated;

		private EventHandlerList mMaintainCBSStructureChangedEvents = new EventHandlerList();
		private EventHandlerList mCostItemLevelChangedEvents = new EventHandlerList();
		private EventHandlerList mCostItemsMovedEvents = new EventHandlerList();
		private EventHandlerList mDBETotalCostChangedEvents = new EventHandlerList();

		private Hashtable mCachedCostItemStateChanges = new Hashtable();
		private Hashtable mItemsBeingCloned = new Hashtable();

		//Since this could be huge, we cannot use StateInfo's
		private Hashtable mDBETotalCostsByJob = new Hashtable();
		private Hashtable mDBECostsDirtyByJob = new Hashtable();
		private Hashtable mRootCostItems = new Hashtable();
		private Dictionary<Job, int> mBatchScheduleID = new Dictionary<Job, int>();
		private Dictionary<Job, Dictionary<Guid, List<string>>> mDeletedExcelLinkColumnNames = new Dictionary<Job, Dictionary<Guid, List<string>>>();
		private Dictionary<Job, HashSet<Guid>> mUnRolledUpCostItems = new Dictionary<Job, HashSet<Guid>>();
		private Dictionary<Job, Dictionary<BusinessObjectFactory, List<string>>> mDependenceFilterColumnNames = new Dictionary<Job, Dictionary<BusinessObjectFactory, List<string>>>();
		private Hashtable mIsFilterColumnNamesDirtyByJob = new Hashtable();
		private readonly LinkedHashSet<string> mScheduleDateColumns = new LinkedHashSet<string>
		                                                              	{
		                                                              		"Start", "Finish", "EarlyStart", "EarlyFinish",
		                                                              		"LateStart", "LateFinish", "ActualStart", "ActualFinish"
		                                                              	};
		private HashSet<Job> mJobsWithDependentAssignmentReproductionSuppressed = new HashSet<Job>();

		private LinkedHashSet<string> mCurrentBudgetColumns;
		private LinkedHashSet<string> mOriginalBudgetColumns;
		private Filter mQuoteableFilter;
		private Filter mQuoteGroupFilter;
		private string[] mPredefinedAllocationProportionFields;
		private HashSet<string> mNonRollupAllocationProportionFields;

		internal bool mIsDeletingDuplicateSubAssemblyEmployment;
		private BusinessObjectFactory[] mFactoriesHandlingBatchOperationFinished;
		private Dictionary<DependentCostItemBase, (double, HashSet<CostItem>)> mUpgradeOldDependencies;
		private Dictionary<CostItem, bool> mUpgradeOldIsDependentSubjectItemLeaf;
		private bool mIsUpdatingDependenceFilterColumnNames;

		private HashSet<Job> mIsCalculatingPayItemsSuspended = new HashSet<Job>();
		private ReproductionInfo mReproductionInfo = new ReproductionInfo();
		private List<string> EmploymentWageScalesFields = new List<string>() { "Scale1Composite", "Scale2Composite", "Scale3Composite" };

		private Dictionary<Job, HashSet<CostItem>> mCostItemsContributingToRollUp = new Dictionary<Job, HashSet<CostItem>>();
		private Dictionary<Job, HashSet<Employment>> mEmploymentsContributingToRollUp = new Dictionary<Job, HashSet<Employment>>();

		private CostItemFactory()
		{
			SetupExternalFactoriesEventHandlers();
		}

		private void SetupExternalFactoriesEventHandlers()
		{
			JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
			JobFactory.GetFactory().MergeFinished += HandleJobMergeFinished;
			JobFactory.GetFactory().RemoveCostDetails += HandleRemoveCostDetails;
			ResourceAssemblyMemberFactory.IsEmployed += HandleIsEmployed;
			CurrencyFactory.GetFactory().JobDefaultCurrencyChanged += HandleJobDefaultCurrencyChanged;
			CostCurvePointFactory.GetFactory().BusinessObjectsUpdated += HandleCostCurvesUpdated;
			QuantityRollUpFactory.GetFactory().BusinessObjectsUpdated += HandleQuantityRollUpsUpdated;
			UnitOfMeasureFactory.GetFactory().BusinessObjectsUpdated += HandleUnitsOfMeasureUpdated;
		}

		/// <summary>
		/// Runs only for loaded jobs. The new default currency is written straight to the
		/// predefined items that carry it, and their costs are marked dirty so they get
		/// recalculated.
		/// </summary>
		private void HandleJobDefaultCurrencyChanged(Job job)
		{
			if (job.IsLoaded)
			{
				//Cascade the new currency to all dependent items
				Currency currency = CurrencyFactory.GetFactory().GetDefaultCurrency(job);
				// Job is added for every job type. The markup items are added only for libraries,
				// because only libraries hold those predefined items.
				List<CostItem.PredefinedItemIds> predefinedCostItemIds = new List<CostItem.PredefinedItemIds>();

				//All job types, a Job item is present
				predefinedCostItemIds.Add(CostItem.PredefinedItemIds.Job);
				//Only libraries have predefined markup items
				if (job.IsLibraryJob)
				{
					predefinedCostItemIds.Add(CostItem.PredefinedItemIds.DirectCostMarkup);
					predefinedCostItemIds.Add(CostItem.PredefinedItemIds.IndirectCostMarkup);
					//Libraries require this item to update the proposal markup items currency (as a result of financial approval)
					predefinedCostItemIds.Add(CostItem.PredefinedItemIds.Markup);
				}

				// All currency writes run in one batch for the job, so the item changes are
				// handled together when the batch ends.
				using (new BatchHelper(job, this))
				{
					foreach (CostItem.PredefinedItemIds predefinedId in predefinedCostItemIds)
					{
						// A predefined item may be missing from a job, so the lookup can return
						// null and must be checked.
						CostItem ci = GetCostItemFromPredefinedId(job, predefinedId); //May be null for projects
						if (ci != null)
						{
							//this smells like a whole method but I'm pretty sure there's only 4(max) items so having another method doesn't seem right.
							//if we decide to go another route we may want to make a method were we give it a list objects
							ci.SetColumnValueDirect("CurrencyUID", currency.UID);
							ci.SetCostsDirty();
						}
					}

					// In projects the Markup item does not take the default currency. It takes the
					// currency that MarkupCostItem.GetMarkupCurrencyUid works out for the job.
					if (!job.IsLibraryJob)
					{
						CostItem markupItem = GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Markup); //May be null for projects
						if (markupItem != null)
						{
							//This is only applicable during the JobFactory.LoadAllJobBusinessObjects when currency is set on a job after the job is initially created.                            
							bool ignored;
							//Give me the right currency
							var markupCurrencyuid = MarkupCostItem.GetMarkupCurrencyUid(job, out ignored);
							markupItem.SetColumnValueDirect("CurrencyUID", markupCurrencyuid);
							markupItem.SetCostsDirty();
						}
					}
				}
			}
		}

		public override Type GetRegisterDialogType()
		{
			return typeof (CostItemRegisterDialog);
		}

		public override bool AllowSelectionRegisterMultiSelect(ArrayList parentObjects, BusinessObjectFactory selectionRegisterFactory)
		{
			// Multi-select is turned off only when the selection register comes from the pay item
			// factory.
			return !(selectionRegisterFactory is PayItemFactory);
		}

		/// <summary>
		/// Create a controller to handle user actions
		/// </summary>
		protected override JobServices.GUI.BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new CostItemFactoryActionConsumer(this);
		}

		/// <summary>
		/// Sets up all the enabling dependencies for the CostItem.
		/// </summary>
		protected override void PostInit()
		{
			base.PostInit();
			// Important note: Only dependencies of type non event-driven or dependencies 
			//  with an event-driven callback method will work for permissions and indirect dependencies

			AddEnablingDependency("ParentUID", "IsScheduled");
			AddEnablingDependency("IsLeaf", "PlugDays", "SchedulePlugDays");
			AddEnablingDependency("CanEditUnitAndTotalCosts", "UnitCost", "TotalCost");
			AddEnablingDependency("IsSuspended", "IsSuspendedByUser");
			AddEnablingDependency("IsLeaf", "ManHourFactor1", "ManHourFactor2", "ManHourFactor3", "ManHourFactor4", "ManHourFactor5",
			                      "ManHourFactor6", "ManHourFactor7", "ManHourFactor8", "ManHourFactor9", "ManHourFactor10");
			AddEnablingDependency("RevenuePercent", "RevenueTotal");
			AddEnablingDependency("PayItemUID", "CostSegmentUID");
			AddEnablingDependency("IsAllocationEnabled", "AllocationProportionField");

			InitBatchOperationFinishedHandlers();
		}

		protected override string[] GetUnavailableColumnNames()
		{
			// Internal budget options are no longer made available to users eIS, in the same way that the internal budget is skinned behind the current budget for these users.
			// But we want to keep Original and Current budget columns/values, as they are used for communication between eIS and BIDBUILD, such as fetching the internal budget's total or
			// migrating from an Originalbudget value.
			if (AppConfiguration.Instance.IsCloudDeployment == false) return null;

			return OriginalBudgetColumnNames.Concat(CurrentBudgetColumnNames).ToArray();
		}

		/// <summary>
		/// Cache key column indices to avoid overhead of the parent class lookups.
		/// </summary>
		protected override void CacheColumnIndices()
		{
			// The casts throw if a column is missing from mColumnValueIndices, so every name here
			// must be a real CostItem column. The static indices are set before the base call so
			// they are ready for anything it triggers.
			CostItem.mHiddenSortColumnIndex = (int) mColumnValueIndices["HiddenSort"];
			CostItem.mWbsCodeColumnIndex = (int) mColumnValueIndices["WbsCode"];
			CostItem.mQuantityRollUpUIDColumnIndex = (int) mColumnValueIndices["QuantityRollUpUID"];
			CostItem.mIsCbsItemIndex = (int) mColumnValueIndices["IsCBSItem"];
			CostItem.mIsSuspendedIndex = (int) mColumnValueIndices["IsSuspended"];
			CostItem.mIsSuspendedByUserIndex = (int) mColumnValueIndices["IsSuspendedByUser"];
			CostItem.mIsLeafColumnIndex = (int) mColumnValueIndices["IsLeaf"];
			CostItem.mCurrencyUIDColumnIndex = (int) mColumnValueIndices["CurrencyUID"];
			CostItem.mPredefinedIDColumnIndex = (int) mColumnValueIndices["PredefinedID"];
			CostItem.mIsLockedColumnIndex = (int) mColumnValueIndices["IsLocked"];
			CostItem.mAwardeeUIDColumnIndex = (int) mColumnValueIndices["AwardeeUID"];
			CostItem.mQuoteGroupUIDColumnIndex = (int) mColumnValueIndices["QuoteGroupUID"];
			CostItem.mCostItemAssemblyEmploymentUIDColumnIndex = (int) mColumnValueIndices["CostItemAssemblyEmploymentUID"];
			CostItem.mDistributionSourceCostItemUIDColumnIndex = (int) mColumnValueIndices["DistributionSourceCostItemUID"];

			base.CacheColumnIndices();
		}

		public static CostItemFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// The static constructor runs before the first static member use, so GetFactory never
		/// returns null. The instance constructor subscribes to other factories' events, so those
		/// factories are touched as soon as this type is first used.
		/// </summary>
		static CostItemFactory()
		{
			mInstance = new CostItemFactory();
		}

		/// <summary>
		/// Init must run first: the localized values and fast lookups below read column info that
		/// Init sets up.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new CostItem(), "CostItems");
			mInstance.AddLocalizedColumnValues("AllowAsBuiltChoice", Enum.GetName(typeof (CostItem.AllowAsBuiltChoices), CostItem.AllowAsBuiltChoices.All),
			                                   UIContent.AllowAsBuiltChoiceAll, Enum.GetName(typeof (CostItem.AllowAsBuiltChoices), CostItem.AllowAsBuiltChoices.Costs), UIContent.AllowAsBuiltChoiceCosts,
			                                   Enum.GetName(typeof (CostItem.AllowAsBuiltChoices), CostItem.AllowAsBuiltChoices.None), UIContent.AllowAsBuiltChoiceNone, Enum.GetName(typeof (CostItem.AllowAsBuiltChoices), CostItem.AllowAsBuiltChoices.Quantities),
			                                   UIContent.AllowAsBuiltChoiceQuantities);
			mInstance.AddLocalizedColumnValues("SubjectCostType", Enum.GetName(typeof (CostItem.SubjectCostTypes), CostItem.SubjectCostTypes.NotSpecified),
			                                   UIContent.SubjectCostTypeUnspecified, Enum.GetName(typeof (CostItem.SubjectCostTypes), CostItem.SubjectCostTypes.ChargeRate), UIContent.SubjectCostTypeChargeRate,
			                                   Enum.GetName(typeof (CostItem.SubjectCostTypes), CostItem.SubjectCostTypes.BillingRate), UIContent.SubjectCostTypeBillingRate);
			// Each allocation proportion field is mapped to its own column caption, so the field
			// names must be real columns of this factory or GetColumnInfo fails here.
			mInstance.AddLocalizedColumnValues("AllocationProportionField", mInstance.PredefinedAllocationProportionFields.ToDictionary(x => x, x => mInstance.GetColumnInfo(x).CleanCaption));
			mInstance.AddFastLookup(mInstance.GetColumnInfo("ParentUID"));
			mInstance.AddFastLookup(mInstance.GetColumnInfo("PayItemUID"));
			// HiddenSort is registered as the sort column for the ParentUID and PayItemUID
			// lookups, so both lookups must already be added above.
			mInstance.AddFastLookupSortColumn(mInstance.GetColumnInfo("HiddenSort"), "ParentUID", "PayItemUID");
			mInstance.AddFastLookup(mInstance.GetColumnInfo("QuantityRollUpUID"));

			CostCategoryManager.CostCategoriesLoaded += HandleJobCostCategoriesLoaded;
			JobFactory.GetFactory().PreProcessDataColumnChanges += HandleJobFactoryPreProcessDataColumnChanges;
		}

		internal void AddLocalizedBenchmarkValues()
		{
			var byteWorkbookList = new List<string>();
			foreach (string field in BenchmarkSettingsHelper.GetXAxisFields())
			{
				byteWorkbookList.Add(field);
				byteWorkbookList.Add(CostItemDataPointFactory.GetFactory().GetColumnInfo(field).CleanCaption);
			}
			mInstance.AddLocalizedColumnValues("BenchmarkXAxisField", byteWorkbookList.ToArray());

			byteWorkbookList.Clear();
			foreach (string field in BenchmarkSettingsHelper.GetYAxisFields())
			{
				byteWorkbookList.Add(field);
				byteWorkbookList.Add(CostItemDataPointFactory.GetFactory().GetColumnInfo(field).CleanCaption);
			}
			mInstance.AddLocalizedColumnValues("BenchmarkYAxisField", byteWorkbookList.ToArray());
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
		{
			// BinarySearch returns a non-negative index only on an exact match, so "> -1" means
			// the column is in the non-cloneable list. Those relations are never cloned, whatever
			// the base rule says.
			if (Array.BinarySearch(mNonCloneableRelationColumnNames, columnName) > -1)
				return false;

			return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
		}

		public override bool HasDisplayLevels
		{
			get { return true; }
		}

		/// <summary>
		/// Only the allocation source text column turns into a link, and only when it holds text.
		/// An empty link is never treated as a hyperlink.
		/// </summary>
		public override bool IsValidCustomHyperlink(ColumnInfo info, string link)
		{
			return info.mColumnName == "AllocationSourceCostItemText" && !string.IsNullOrEmpty(link);
		}

		/// <summary>
		/// Each step returns without doing anything when the form is not a cost item register, the
		/// row is not a cost item, or there is no allocation source. Otherwise the grid moves to
		/// the source item's row.
		/// </summary>
		public override void ExecuteCustomHyperlink(Form parentForm, BusinessObject bo, ColumnInfo info, string link)
		{
			var registerDialog = parentForm as CostItemRegisterDialog;
			if (registerDialog == null)
				return;

			var costItem = bo as CostItem;
			if (costItem == null)
				return;

			CostItem sourceCostItem = costItem.AllocationSourceCostItem;
			if (sourceCostItem == null)
				return;

			registerDialog.GridView.GridControlEx.SelectRowByKey(registerDialog.GridView, sourceCostItem);
		}

		/// <summary>
		/// A default object is a plain CostItem with no WBS code.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateCostItem(job, null, CostItem.CostItemTypes.CostItem);
		}

		public CostItem CreateCostItem(Job job)
		{
			return CreateCostItem(job, null);
		}

		public CostItem CreateCostItem(Job job, string wbsCode)
		{
			// The same wbsCode is passed to both the create and the get commands, so the new item
			// can be fetched by that code.
			return (CostItem) CreateBusinessObject(job, new CreateCommand(job, wbsCode), new GetCommand(wbsCode, true));
		}

		public CostItem CreateCostItem(Job job, string wbsCode, CostItem.CostItemTypes costItemType)
		{
			return (CostItem) CreateBusinessObject(job, new CreateCommand(job, wbsCode, costItemType), new GetCommand(wbsCode, true));
		}

		/// <summary>
		/// The cast turns the stored PredefinedID into the enum. Any value outside the four cases
		/// below gives false.
		/// </summary>
		public bool IsPredefinedDependentCostItem(CostItem ci)
		{
			return IsPredefinedDependentCostItem((CostItem.PredefinedItemIds) ci.PredefinedID);
		}

		/// <summary>
		/// Only the four add-on and escalation items count as predefined dependent items.
		/// </summary>
		public bool IsPredefinedDependentCostItem(CostItem.PredefinedItemIds predefinedID)
		{
			switch (predefinedID)
			{
				case CostItem.PredefinedItemIds.IndirectCostAddOn:
				case CostItem.PredefinedItemIds.IndirectCostEscalation:
				case CostItem.PredefinedItemIds.DirectCostAddOn:
				case CostItem.PredefinedItemIds.DirectCostEscalation:
					return true;
			}
			return false;
		}

		public bool IsCustomDependentCostItem(CostItem ci)
		{
			// A null item gives false, not an exception.
			return ci != null && IsCustomDependentCostItem((CostItem.CostItemTypes) ci.CostItemType);
		}

		public bool IsCustomDependentCostItem(CostItem.CostItemTypes type)
		{
			return CustomDependentCostItemTypes.Contains(type);
		}

		public bool IsCustomDependentCostItem(CostItem.PredefinedItemIds predefinedID)
		{
			switch (predefinedID)
			{
				case CostItem.PredefinedItemIds.DependentDirectCost:
				case CostItem.PredefinedItemIds.DependentIndirectCost:
				case CostItem.PredefinedItemIds.DependentEquipHours:
				case CostItem.PredefinedItemIds.DependentManHours:
				case CostItem.PredefinedItemIds.DependentResourceUtilization:
				case CostItem.PredefinedItemIds.DependentAssemblyUtilization:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if another custom dependent cost item can be created in the specified job.
		/// Rule is that only one custom dependent cost item can exists per job.
		/// </summary>
		public bool CanCreateCustomDependentCostItem(Job job)
		{
			// In a library both kinds may exist together. In a project, a custom dependent item is
			// allowed only while the job holds no predefined dependent item.
			return job.IsLibraryJob || !GetPredefinedDependentCostItems(job).OfType<CostItem>().Any();
		}

		/// <summary>
		/// Determines if another predefined dependent cost item can be created in the specified job.
		/// Rule is that only one predefined dependent cost item can exists per job.
		/// </summary>		
		public bool CanCreatePredefinedDependentCostItem(Job job)
		{
			// This is the mirror rule: in a project, a predefined dependent item is allowed only
			// while the job holds no custom dependent item.
			return job.IsLibraryJob || !GetCustomDependentCostItems(job).OfType<CostItem>().Any();
		}

		/// <summary>
		/// Creates one new subordinate cost item from a superior cost item
		/// </summary>		
		public CostItem CreateSubordinate(CostItem superior)
		{
			// Gives null when the superior cannot take a subordinate or it has no job.
			return CreateSubordinates(new ArrayList {superior}).OfType<CostItem>().FirstOrDefault();
		}

		/// <summary>
		/// Creates subordinates for each item in the collection of superior cost items.
		/// </summary>				
		public ArrayList CreateSubordinates(ArrayList superiorCostItems)
		{
			var newCostItems = new ArrayList();
			// The job comes from the first cost item in the list. If there is none, or it has no
			// job, nothing is created and an empty list is returned. All superiors are taken to
			// belong to that same job.
			var job = superiorCostItems.OfType<CostItem>().Select(ci => ci.JobAttachedTo).FirstOrDefault();
			// The cost item and budget item factories are batched together, so the inserts and
			// their budget item side effects are handled when the batch ends.
			if (job != null)
				using (new BatchHelper(job, this, CostItemBudgetItemFactory.GetFactory()))
				{
					// This is shared across the loop so that GetCopyTarget can keep its sibling
					// adjustments over all the superiors.
					ArrayList adjustSiblings = null;
					foreach (CostItem superior in superiorCostItems)
					{
						CostItem newItem = null;
						if (superior.CanInsertSubordinate)
						{
							CostItem copyTarget = GetCopyTarget(superior, ref adjustSiblings);

							// The new code is the copy target's code plus one more than its child
							// count. For example, "2.3" with 4 children gives "2.3.5". A target
							// with no parent gives a top-level code with no prefix, such as "5".
							string wbsCode = null;
							if (copyTarget.Parent != null)
								wbsCode = copyTarget.WbsCode + ".";
							wbsCode += (copyTarget.IndexedChildCostItems.Count + 1).ToString();

							List<BusinessObject> newBusinessObjects = InsertNewObjects(copyTarget.JobAttachedTo, null, "WbsCode", wbsCode, false);
							if (newBusinessObjects != null && newBusinessObjects.Count > 0)
							{
								newItem = (CostItem) newBusinessObjects[0];
								if (newItem != null)
								{
									newItem.PayItem = superior.PayItem;
									// Unit, quantity, currency and setup are copied from the
									// superior only when the new item is not placed directly under
									// the job root item. Under the root these values are left as
									// they are.
									if (newItem.Parent != GetRootCostItem(newItem.JobAttachedTo))
									{
										//Only reset these if the parent is not Job Item
										//If the Job Item is the parent, these values would transfer
										//For actuals jobs the root gets it's units of measure
										newItem.UnitOfMeasureUID = superior.UnitOfMeasureUID;
										newItem.AlternateUnitOfMeasureUID = superior.AlternateUnitOfMeasureUID;
										newItem.TakeOffQuantity = superior.TakeOffQuantity;
										newItem.CurrencyUID = superior.CurrencyUID;
										newItem.CopySetupFromAnotherCostItem(superior);
									}

									//Ensure the sorted order.
									var insertAt = newCostItems.BinarySearch(newItem, mUidComparer);
									if (insertAt < 0)
									{
										// This will be negative if not found. The bitwise complement of that number is the 
										// right insert position for the new sort order but items may tend to drift to the bottom if they are created
										// from refreshing BOMs and other newly created items using EmploymentCostItemAssemblyMember.GetOrCreateCostItemWithCosts
										// method, though this may be natural for very large job trees that might have such an edge/performance case.
										// We should handle the InsertAt in these cases as well as since developers may access Subordinates array.
										newCostItems.Insert(~insertAt, newItem);
									}
								}
							}
						}
					}

					// This needs to be sorted now to maintain consistency according to the 
					// UID Comparer
					newCostItems.Sort();
				}
			return newCostItems;
		}

	}
}
