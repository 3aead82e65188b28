/*
 * Keeps a log of changes to a job's price, cost and billing totals. Before each column update or
 * named work request it stores a snapshot of the job's totals in a per-job ChangeInfo held in
 * mChangeInfoByJob. Afterwards it compares the current totals with that snapshot. When any of them
 * moved by at least ZeroEpsilon, it queues a CreateAddCutLog work request that builds an AddCutLog
 * entry from the old and new snapshots, and then takes a fresh snapshot. Edits to job properties
 * and switching tracking on or off are logged through the same post-request path. The factory also
 * supplies before, after and difference column captions, formats logged values and can offer, on
 * the GUI thread, to show the new record or the register.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

using Registry = Microsoft.Win32.Registry;
using PredefinedID = TalvoNix.PayItemServices.PBSItemFactory.PredefinedID;

namespace TalvoNix.PayItemServices;

public class AddCutLogFactory : BusinessObjectFactory, ILockedFactory
{
  #region Private attributes

  /// <summary>
  /// The single shared factory. Initialize, every event registration and the ChangeInfo price
  /// lookups all work through this instance.
  /// </summary>
  static readonly AddCutLogFactory mInstance = new();

  public static string[] NonChangeManagementColumnNames = new[]
  {
    "ChangedAt", "ChangedBy", "NewPropertyValue", "NewTargetPrice", "Notes",
    "OldPropertyValue", "OldTargetPrice", "Property", "TableName", "UniqueDescriptor"
  };

  /// <summary>
  /// Delegate for PromptShowRecord. It is created on first use in CreateAddCutLog and reused for
  /// every later GUI-thread prompt.
  /// </summary>
  PromptShowRecordHandler mPromptShowRecordHandler;

  #endregion

  #region Public attributes

  /// <summary>
  /// Key under which the user's answer to the show-change prompt is stored. While UserPreferences
  /// holds a non-empty response for it, PromptShowRecord does not ask again.
  /// </summary>
  public const string DisplayChangeRecordResponseCode = "PromptToDisplayChangeRecord";

  #endregion

  #region Constructors

  /// <summary>
  /// Intialize the business object
  /// </summary>

  public static void Initialize()
  {
    // Registers the prototype log object and its table name with the base factory before the
    // subscriptions below start routing requests here.
    mInstance.Init(new AddCutLog(), "AddCutLogs");
    GetFactory().InitHandlers();
    // The Before handlers store a snapshot of the job's totals. The matching After handlers
    // compare against that snapshot and write a log entry when the totals moved.
    BusinessObjectRequestProcessor.Instance.BeforeColumnValueUpdated += mInstance.HandlePreColumnValueUpdated;
    BusinessObjectRequestProcessor.Instance.AfterColumnValueUpdated += mInstance.HandlePostColumnValueUpdated;
    BusinessObjectRequestProcessor.Instance.BeforeWorkRequest += mInstance.HandlePreWorkRequest;
    BusinessObjectRequestProcessor.Instance.AfterWorkRequest += mInstance.HandlePostWorkRequest;
    // A job-level request to discard the log is queued as work rather than done inline (see
    // HandleRemovePbsChanges).
    JobFactory.GetFactory().RemovePBSChanges += mInstance.HandleRemovePbsChanges;
  }

  /// <summary>
  /// When true, pre- and post-request handling runs for every request and job, even with no task
  /// name and no tracking. A request without a task name that moves the totals then produces a
  /// warning instead of a log entry.
  /// </summary>
  static bool mCheckTaskName = false;

  /// <summary>
  /// Reads a value from the company subkey under HKEY_LOCAL_MACHINE. Only the exact string "true"
  /// gives true; a missing key, a non-string value or any exception gives false.
  /// </summary>
  private static bool GetRegistryValue(string registryKey)
  {
    var returnValue = false;
    try
    {
      using var registryKeyHKLM =
                Registry.LocalMachine.OpenSubKey(TalvoNix.CommonStrings.Tokens.Registry.SubKeyCompany);

      if (registryKeyHKLM?.GetValue(registryKey) as string == "true")
      {
        returnValue = true;
      }
    }
    catch { }
    return returnValue;
  }

  void InitHandlers()
  {
    // The job's snapshot is refreshed before a job edit and compared after it, so property edits
    // that move the totals are recorded.
    JobFactory.GetFactory().PreJobUpdated += HandlePreJobChanged;
    JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
    // The indexed captions are built from cost category captions, so they are reloaded whenever
    // categories load.
    CostCategoryManager.CostCategoriesLoaded += HandleJobCostCategoriesLoaded;
  }

  public override Type GetRegisterDialogType() => typeof(AddCutLogRegisterDialog);

  /// <summary>
  /// Maps each open Job to its latest ChangeInfo snapshot, which serves as the 'before' state
  /// checked after each request. Entries are added on job ready or lazily in GetChangeInfo, and
  /// removed on close.
  /// </summary>
  Hashtable mChangeInfoByJob = new();
  /// <summary>
  /// Cache of caption arrays per base column, built by the indexed GetCaption overload and cleared
  /// by a full ReloadCaptions.
  /// </summary>
  ListDictionary mIndexedColumnCaptions = new();

  #endregion

  #region Constructors

  private AddCutLogFactory() { }

  #endregion

  #region Public static members

  public static AddCutLogFactory GetFactory() => mInstance;

  static void HandleJobCostCategoriesLoaded(object sender, EventArgs e) => GetFactory().ReloadCaptions();

  #endregion Public static members

  #region Public members

  /// <summary>
  /// A dynamic, non-indexed caption is the description of the PBS item chosen by the column-name
  /// suffix, then a line break and a before/after/difference label in parentheses. For example,
  /// "OldTargetPrice" gives the TargetPrice description with the before prefix. With no cost
  /// categories, a static caption or an indexed column, the base caption is returned.
  /// </summary>
  public override string GetCaption(Job job, string columnName)
  {
    ColumnInfo columnInfo = GetColumnInfo(columnName);

    string result = null;
    if (columnInfo.IsCaptionDynamic && CostCategoryManager.NumberOfCostCategories > 0 && columnInfo.mIndex < 0)
    {
      // The suffix tests run in order, so a later match overrides an earlier one. A name matching
      // no suffix leaves the key null, and the caption text then starts with the literal "null".
      PredefinedID? percededPBSItemKey = null;
      if (columnName.EndsWith("TargetPrice")) { percededPBSItemKey = PredefinedID.TargetPrice; }
      if (columnName.EndsWith("Profit")) { percededPBSItemKey = PredefinedID.Markup; }
      if (columnName.EndsWith("TotalCost")) { percededPBSItemKey = PredefinedID.Cost; }
      if (columnName.EndsWith("IndirectCost")) { percededPBSItemKey = PredefinedID.IndirectCost; }
      if (columnName.EndsWith("DirectCost")) { percededPBSItemKey = PredefinedID.DirectCost; }
      // A name starting with Old gets the before label, New gets the after label, and anything
      // else gets the difference label.
      string prefix = columnName.StartsWith("Old") ? UIContent.AddCutLogColumnPrefixBefore
        : columnName.StartsWith("New") ? UIContent.AddCutLogColumnPrefixAfter : UIContent.AddCutLogColumnPrefixDifference;
      result = (percededPBSItemKey == null ? "null" : CustomTitlesManager.GetPbsDescription((int) percededPBSItemKey.Value)) + "\n(" + prefix + ")";
    }
    return result ?? base.GetCaption(job, columnName);
  }

  /// <summary>
  /// Indexed captions for a base column are built once and cached for every job. Slot 0 is cost
  /// category 0 and slot i+1 is the i-th top-level category, so index runs 0 to 10. With three
  /// top-level categories, indexes 1 to 3 hold their captions and 4 to 10 stay null.
  /// </summary>
  public override string GetCaption(Job job, string baseColumnName, int index)
  {
    string[] captions = (string[]) mIndexedColumnCaptions[baseColumnName];

    // With no cost categories nothing is cached, and the base caption is returned.
    if (captions == null && CostCategoryManager.NumberOfCostCategories > 0)
    {
      // Job totals, job billing totals, charge-rate totals and billing-rate totals each get their
      // own first-line label; other columns get no prefix.
      string prefix = string.Empty;
      if (baseColumnName == "JobOldTotalCost" ||
        baseColumnName == "JobNewTotalCost" ||
        baseColumnName == "JobDiffTotalCost") { prefix = UIContent.AddCutLogColumnPrefixJobTotalCost + "\n"; }
      if (baseColumnName == "JobOldTotalCostBilling" ||
        baseColumnName == "JobNewTotalCostBilling" ||
        baseColumnName == "JobDiffTotalCostBilling") { prefix = UIContent.AddCutLogColumnPrefixJobTotalCostBilling + "\n"; }
      else if (
        baseColumnName == "CostItemOldChargeRateTotalCost" ||
        baseColumnName == "CostItemNewChargeRateTotalCost" ||
        baseColumnName == "CostItemDiffChargeRateTotalCost") { prefix = UIContent.AddCutLogColumnPrefixChargeRateTotal + "\n"; }
      else if (
        baseColumnName == "CostItemOldBillingRateTotalCost" ||
        baseColumnName == "CostItemNewBillingRateTotalCost" ||
        baseColumnName == "CostItemDiffBillingRateTotalCost") { prefix = UIContent.AddCutLogColumnPrefixBillingRateTotal + "\n"; }

      // Old is tested before Diff, and a name with neither counts as after. IndexOf matches
      // anywhere in the name, unlike the StartsWith tests in the other overload.
      string suffix = " " + (baseColumnName.IndexOf("Old") > -1 ? UIContent.AddCutLogColumnSuffixBefore
          : baseColumnName.IndexOf("Diff") > -1 ? UIContent.AddCutLogColumnSuffixDifference : UIContent.AddCutLogColumnSuffixAfter);

      captions = new string[11];
      captions[0] = prefix + CostCategoryManager.GetCostCategory(0).Caption + suffix;
      for (int i = 0; i < CostCategoryManager.TopLevelCategoryIndices.Length; ++i)
      {
        captions[i + 1] = prefix + CostCategoryManager.GetCostCategory(CostCategoryManager.TopLevelCategoryIndices[i]).Caption + suffix;
      }

      mIndexedColumnCaptions.Add(baseColumnName, captions);
    }

    return captions == null ? base.GetCaption(job, baseColumnName, index) : captions[index];
  }

  /// <summary>
  /// Passing no specific column drops every cached indexed caption, so each one is rebuilt from the
  /// current category captions on its next request. A single-column reload keeps the cache.
  /// </summary>
  public override void ReloadCaptions(BusinessObjectFactory providerFactory, string specificColumnName)
  {
    if (specificColumnName == null)
    {
      mIndexedColumnCaptions.Clear();
    }
    base.ReloadCaptions(providerFactory, specificColumnName);
  }

  public override void HandleJobReady(Job job)
  {
    // Library jobs get no initial snapshot. Hashtable.Add throws on an existing key, so this must
    // run before anything creates the job's snapshot through GetChangeInfo.
    if (!job.IsLibraryJob)
    {
      mChangeInfoByJob.Add(job, new ChangeInfo(job, null, null));
    }
    base.HandleJobReady(job);
  }

  /// <summary>
  /// Removes the job's snapshot; Hashtable.Remove does nothing for a missing key.
  /// </summary>
  public override void HandleJobClosing(Job job)
  {
    mChangeInfoByJob.Remove(job);
    base.HandleJobClosing(job);
  }

  /// <summary>
  /// Serializable copy of a cost item's 25 user tag codes and 15 user-defined texts. It is attached
  /// to each log entry and holds the values read at the time the entry was built.
  /// </summary>
  [Serializable]
  public class CBSTags
  {
    public string mTag1;
    public string mTag2;
    public string mTag3;
    public string mTag4;
    public string mTag5;
    public string mTag6;
    public string mTag7;
    public string mTag8;
    public string mTag9;
    public string mTag10;
    public string mTag11;
    public string mTag12;
    public string mTag13;
    public string mTag14;
    public string mTag15;
    public string mTag16;
    public string mTag17;
    public string mTag18;
    public string mTag19;
    public string mTag20;
    public string mTag21;
    public string mTag22;
    public string mTag23;
    public string mTag24;
    public string mTag25;

    public string mUserDefined1;
    public string mUserDefined2;
    public string mUserDefined3;
    public string mUserDefined4;
    public string mUserDefined5;
    public string mUserDefined6;
    public string mUserDefined7;
    public string mUserDefined8;
    public string mUserDefined9;
    public string mUserDefined10;
    public string mUserDefined11;
    public string mUserDefined12;
    public string mUserDefined13;
    public string mUserDefined14;
    public string mUserDefined15;

    /// <summary>
    /// Job used to look up tag codes. Only the cost-item constructor sets it, so Set depends on
    /// that constructor having run first.
    /// </summary>
    Job job;

    public CBSTags() { }

    /// <summary>
    /// A null cost item leaves every tag and user-defined field null.
    /// </summary>
    public CBSTags(CostItem costItem)
    {
      if (costItem != null)
      {
        job = costItem.JobAttachedTo;
        Set(costItem);
      }
    }

    /// <summary>
    /// An empty UID means no tag and gives null. For any other UID the tag must exist in the job,
    /// because its Code is read directly.
    /// </summary>
    string GetUserTagCode(Job job, Guid userTagUID)
    {
      return userTagUID == Guid.Empty ? null : UserTagFactory.GetFactory().GetUserTag(job, userTagUID).Code;
    }

    /// <summary>
    /// Tag UIDs are converted to their tag codes, while the user-defined fields are copied as they
    /// are.
    /// </summary>
    public void Set(CostItem costItem)
    {
      mTag1 = GetUserTagCode(job, costItem.UserTag1UID);
      mTag2 = GetUserTagCode(job, costItem.UserTag2UID);
      mTag2 = GetUserTagCode(job, costItem.UserTag2UID);
      mTag3 = GetUserTagCode(job, costItem.UserTag3UID);
      mTag4 = GetUserTagCode(job, costItem.UserTag4UID);
      mTag5 = GetUserTagCode(job, costItem.UserTag5UID);
      mTag6 = GetUserTagCode(job, costItem.UserTag6UID);
      mTag7 = GetUserTagCode(job, costItem.UserTag7UID);
      mTag8 = GetUserTagCode(job, costItem.UserTag8UID);
      mTag9 = GetUserTagCode(job, costItem.UserTag9UID);
      mTag10 = GetUserTagCode(job, costItem.UserTag10UID);
      mTag11 = GetUserTagCode(job, costItem.UserTag11UID);
      mTag12 = GetUserTagCode(job, costItem.UserTag12UID);
      mTag13 = GetUserTagCode(job, costItem.UserTag13UID);
      mTag14 = GetUserTagCode(job, costItem.UserTag14UID);
      mTag15 = GetUserTagCode(job, costItem.UserTag15UID);
      mTag16 = GetUserTagCode(job, costItem.UserTag16UID);
      mTag17 = GetUserTagCode(job, costItem.UserTag17UID);
      mTag18 = GetUserTagCode(job, costItem.UserTag18UID);
      mTag19 = GetUserTagCode(job, costItem.UserTag19UID);
      mTag20 = GetUserTagCode(job, costItem.UserTag20UID);
      mTag21 = GetUserTagCode(job, costItem.UserTag21UID);
      mTag22 = GetUserTagCode(job, costItem.UserTag22UID);
      mTag23 = GetUserTagCode(job, costItem.UserTag23UID);
      mTag24 = GetUserTagCode(job, costItem.UserTag24UID);
      mTag25 = GetUserTagCode(job, costItem.UserTag25UID);
      mUserDefined1 = costItem.UserDefined1;
      mUserDefined2 = costItem.UserDefined2;
      mUserDefined3 = costItem.UserDefined3;
      mUserDefined4 = costItem.UserDefined4;
      mUserDefined5 = costItem.UserDefined5;
      mUserDefined6 = costItem.UserDefined6;
      mUserDefined7 = costItem.UserDefined7;
      mUserDefined8 = costItem.UserDefined8;
      mUserDefined9 = costItem.UserDefined9;
      mUserDefined10 = costItem.UserDefined10;
      mUserDefined11 = costItem.UserDefined11;
      mUserDefined12 = costItem.UserDefined12;
      mUserDefined13 = costItem.UserDefined13;
      mUserDefined14 = costItem.UserDefined14;
      mUserDefined15 = costItem.UserDefined15;
    }
  }

  #region public class ChangeInfo

  /// <summary>
  /// This class is used to store item change information. Careful -
  /// do NOT change the definition of this class since it is serialized!
  /// To change the definition of this class always make a deep copy
  /// of the old version and create a new old version.
  /// </summary>
  [Serializable]
  public class ChangeInfo
  {
    /// <summary>
    /// Shared factory used for every price lookup in Set.
    /// </summary>
    [NonSerialized] static AddCutLogFactory mAddCutLogFactory = GetFactory();

    /// <summary>
    /// Conversion rate of the job's default currency at snapshot time, or 1 when the job has none.
    /// The getters divide by it, so snapshots taken under different rates compare in
    /// default-currency terms.
    /// </summary>
    public double mJobDefaultCurrencyExchangeRate;
    /// <summary>
    /// Display value of the changed column, supplied by the caller. The logging code may later
    /// replace it with formatted text.
    /// </summary>
    public object mColumnValue;
    public string mJobStatus;

    /// <summary>
    /// True when the snapshot was taken for a specific cost item, meaning the cost-item arrays hold
    /// that item's totals.
    /// </summary>
    public bool mIsCostItemChange;
    public double mTargetPrice;
    public double mDirectCost;
    public double mIndirectCost;
    public double mMarkup;

    public double mTargetPriceBilling;
    public double mDirectCostBilling;
    public double mIndirectCostBilling;
    public double mMarkupBilling;

    public double mManHours;
    public double mEquipHours;
    public double mManHoursMaintenance;

    /// <summary>
    /// Eleven slots each. Slot 0 is the job total less markup items; slots 1 to 10 are the
    /// top-level category totals less markup, one slot past the category index.
    /// </summary>
    public double[] mJobChargeRateCosts = new double[11];
    public double[] mJobBillingRateCosts = new double[11];
    /// <summary>
    /// Same layout, but for the single changed cost item. All slots are zero when there is no cost
    /// item or it is suspended.
    /// </summary>
    public double[] mCostItemChargeRateCosts = new double[11];
    public double[] mCostItemBillingRateCosts = new double[11];

    public ChangeInfo() { }

    public ChangeInfo(Job job, object columnValue, CostItem costItem)
    {
      Set(job, columnValue, costItem);
    }

    /// <summary>
    /// Overwrites every field in place, so reusing one instance fully replaces the earlier
    /// snapshot. Prices are read through the shared factory.
    /// </summary>
    public void Set(Job job, object columnValue, CostItem costItem)
    {
      Currency defaultCurrency = CurrencyFactory.GetFactory().GetDefaultCurrency(job);
      mJobDefaultCurrencyExchangeRate = defaultCurrency == null ? 1 : defaultCurrency.ConversionRate;

      mColumnValue = columnValue;
      mJobStatus = job.Status;

      mTargetPrice = mAddCutLogFactory.GetCurrentTargetPrice(job);
      mDirectCost = mAddCutLogFactory.GetPbsItemPrice(job, PredefinedID.DirectCost);
      mIndirectCost = mAddCutLogFactory.GetPbsItemPrice(job, PredefinedID.JobOverhead);
      // Business overhead is added either to indirect cost or to markup, never both, depending on
      // IsBusinessOverheadMarkup. Example: job overhead 100, business overhead 40, profit 60. With
      // the flag off, indirect is 140 and markup 60; with it on, indirect is 100 and markup 100.
      if (!job.IsBusinessOverheadMarkup)
      {
        mIndirectCost += mAddCutLogFactory.GetPbsItemPrice(job,
         PredefinedID.BusinessOverhead);
      }
      mMarkup = mAddCutLogFactory.GetPbsItemPrice(job, PredefinedID.Profit);
      if (job.IsBusinessOverheadMarkup)
      {
        mMarkup += mAddCutLogFactory.GetPbsItemPrice(job, PredefinedID.BusinessOverhead);
      }

      mTargetPriceBilling = mAddCutLogFactory.GetCurrentTargetPriceBilling(job);
      mDirectCostBilling = mAddCutLogFactory.GetPbsItemPriceBilling(job,
        PredefinedID.DirectCost);
      mIndirectCostBilling = mAddCutLogFactory.GetPbsItemPriceBilling(job,
        PredefinedID.JobOverhead);
      if (!job.IsBusinessOverheadMarkup)
      {
        mIndirectCostBilling += mAddCutLogFactory.GetPbsItemPriceBilling(job,
          PredefinedID.BusinessOverhead);
      }
      mMarkupBilling = mAddCutLogFactory.GetPbsItemPriceBilling(job, PredefinedID.Profit);
      if (job.IsBusinessOverheadMarkup)
      {
        mMarkupBilling += mAddCutLogFactory.GetPbsItemPriceBilling(job, PredefinedID.BusinessOverhead);
      }

      // Slot 0 starts at the root total, and each markup item's total is subtracted from it. A
      // root of 1000 with markup items of 50 and 30 gives 920.
      CostItem root = CostItemFactory.GetFactory().GetRootCostItem(job);
      mJobChargeRateCosts[0] = root.TotalCost;
      mJobBillingRateCosts[0] = root.GetTotalCostBilling(0);
      bool firstMarkupItem = true;
      foreach (CostItem markupItem in GetMarkupCostItems(job))
      {
        mJobChargeRateCosts[0] -= markupItem.TotalCost;
        mJobBillingRateCosts[0] -= markupItem.GetTotalCostBilling(0);

        // On the first markup item each category slot starts from the root's category total; later
        // items subtract from the running value. With no markup items this loop never runs, and
        // the category slots keep their earlier values.
        for (int j = 1; j < mJobChargeRateCosts.Length; ++j)
        {
          mJobChargeRateCosts[j] = (firstMarkupItem ? root.GetTopLevelCategoryTotalCost(j - 1)
            : mJobChargeRateCosts[j]) - markupItem.GetTopLevelCategoryTotalCost(j - 1);
          mJobBillingRateCosts[j] = (firstMarkupItem ? root.GetTopLevelCategoryTotalCostBilling(j - 1)
            : mJobBillingRateCosts[j])
            - markupItem.GetTopLevelCategoryTotalCostBilling(j - 1);
        }
        firstMarkupItem = false;
      }
      mManHours = root.ManHoursSummary;
      mEquipHours = root.EquipHoursSummary;
      mManHoursMaintenance = root.ManHoursMaintenance;

      if (costItem != null)
      {
        mIsCostItemChange = true;
        // The arrays are cleared first, so a suspended cost item records zeros rather than the
        // previous snapshot's values.
        Array.Clear(mCostItemChargeRateCosts, 0, mCostItemChargeRateCosts.Length);
        Array.Clear(mCostItemBillingRateCosts, 0, mCostItemBillingRateCosts.Length);
        if (!costItem.IsSuspended)
        {
          mCostItemChargeRateCosts[0] = costItem.TotalCost;
          mCostItemBillingRateCosts[0] = costItem.TotalCostBilling;
          for (int i = 1; i < mCostItemChargeRateCosts.Length; ++i)
          {
            mCostItemChargeRateCosts[i] = costItem.GetTopLevelCategoryTotalCost(i - 1);
            mCostItemBillingRateCosts[i] = costItem.GetTopLevelCategoryTotalCostBilling(i - 1);
          }
        }
      }
      else
      {
        mIsCostItemChange = false;
        Array.Clear(mCostItemChargeRateCosts, 0, mCostItemChargeRateCosts.Length);
        Array.Clear(mCostItemBillingRateCosts, 0, mCostItemBillingRateCosts.Length);
      }
    }

    /// <summary>
    /// Converts the stored value to the job's default currency; a zero rate returns the raw value.
    /// Example: 1200 at rate 1.2 gives 1000.
    /// </summary>
    public double GetTargetPriceInJobDefaultCurrency(Job job)
    {
      return mJobDefaultCurrencyExchangeRate != 0 ? mTargetPrice / mJobDefaultCurrencyExchangeRate : mTargetPrice;
    }

    public double GetTargetPriceBillingInJobDefaultCurrency(Job job)
    {
      return mJobDefaultCurrencyExchangeRate != 0 ? mTargetPriceBilling / mJobDefaultCurrencyExchangeRate : mTargetPriceBilling;
    }

    public double GetTotalCostInJobDefaultCurrency(Job job)
    {
      return mJobDefaultCurrencyExchangeRate != 0 ? mJobChargeRateCosts[0] / mJobDefaultCurrencyExchangeRate : mJobChargeRateCosts[0];
    }

    public double GetTotalCostBillingInJobDefaultCurrency(Job job)
    {
      return mJobDefaultCurrencyExchangeRate != 0 ? mJobBillingRateCosts[0] / mJobDefaultCurrencyExchangeRate : mJobBillingRateCosts[0];
    }

    /// <summary>
    /// Ratio of the default currency's current rate to the rate captured in the snapshot; captured
    /// 1.2 and now 1.5 gives 1.25. It stays 1 when the captured rate is zero or the job has no
    /// default currency.
    /// </summary>
    public double GetFactor(Job job)
    {
      double factor = 1;

      if (!(mJobDefaultCurrencyExchangeRate == 0))
      {
        Currency defaultCurrency = CurrencyFactory.GetFactory().GetDefaultCurrency(job);
        if (defaultCurrency != null)
        {
          factor = defaultCurrency.ConversionRate / mJobDefaultCurrencyExchangeRate;
        }
      }

      return factor;
    }
  }

  #endregion

  #endregion

  #region Business object factory methods

  /// <summary>
  /// Routes the change through the job's column event processing, but only when the job can track
  /// changes and the flag actually differs.
  /// </summary>
  public void SetTrackingChanges(Job job, bool trackingChanges)
  {
    if (job.CanTrackChanges && trackingChanges != job.TrackingChanges)
    {
      job.Factory.ProcessDataColumnEvent(job, "TrackingChanges",
        trackingChanges, InputSource.Normal, out _);
    }
  }

  /// <summary>
  /// Deletion is queued as a work request on the job. The work method is found by the name
  /// "RemovePBSChangesWork", so renaming that method breaks this call.
  /// </summary>
  public void HandleRemovePbsChanges(Job job)
  {
    BusinessObjectRequestManager.RequestWork(new[] { job }, this, "RemovePBSChangesWork",
      null, new object[] { job });
  }

  /// <summary>
  /// Deletes every log entry of a loaded job inside one batch. An unloaded job or an empty log is
  /// left as it is.
  /// </summary>
  private void RemovePBSChangesWork(Job job)
  {
    if (!job.IsLoaded)
    {
      return;
    }

    using (new BatchHelper(job, this))
    {
      ArrayList logs = GetBusinessObjects(job);
      if (logs.Count > 0)
      {
        DeleteBusinessObjects(job, logs, false, true);
      }
    }
  }

  /// <summary>
  /// Sum of every entry's target-price difference; 0 when there are no entries.
  /// </summary>
  public double GetTotalAddCut(Job job)
  {
    double totalAddCut = 0;
    foreach (AddCutLog log in GetBusinessObjects(job))
    {
      totalAddCut += log.DiffTargetPrice;
    }
    return totalAddCut;
  }

  #endregion

  #region Job event handlers

  /// <summary>
  /// Runs before a column value is written. Unless tracking from the business-object thread is
  /// enabled, only the request currently being processed is handled. The column's current (old)
  /// display value and the job's totals are stored as the 'before' snapshot.
  /// </summary>
  void HandlePreColumnValueUpdated(IRequest request, ColumnChangeInfo info)
  {
    var ccr = (ColumnChangeRequest) request.Data;
    if (!BusinessObjectRequestProcessor.TrackChangesFromBusinessObjectThread && BusinessObjectRequestProcessor.CurrentRequestData != ccr) return;

    Job job = ccr.Job;
    if (job.IsTrackingChanges && job.IsJobReady)
    {
      string columnName = ccr.GetColumnName(info);
      BusinessObject businessObject = ccr.GetBusinessObject(info);

      string _ = null;
      object columnValue = GetColumnValue(businessObject, columnName, ref _);

      SaveChangeInfo(job, columnValue, GetCostItem(ccr, businessObject));
    }
  }

  /// <summary>
  /// Returns the display value, except for a Guid foreign key. That is replaced by the referenced
  /// object's display-member value, where Guid.Empty becomes "NA", and an empty caption is filled
  /// from the display column. Columns marked for the library pick register resolve against the
  /// "HDLibrary" job.
  /// </summary>
  object GetColumnValue(BusinessObject businessObject, string columnName, ref string caption)
  {
    object columnValue = businessObject.GetDisplayColumnValue(columnName);
    if (columnValue != null && columnValue is Guid)
    {
      ColumnInfo columnInfo = businessObject.Factory.GetColumnInfo(columnName);
      Job job = columnInfo.UseLibraryJobInPickRegister ? JobFactory.GetFactory().GetJob("HDLibrary") : businessObject.JobAttachedTo;
      BusinessObject foreignBusinessObject = ConvertForeignKeyGuidToBusinessObject(job, columnInfo, (Guid) columnValue,
        out ColumnInfo foreignKeyColumnInfo);
      if (foreignBusinessObject != null && foreignKeyColumnInfo != null)
      {
        columnValue = foreignBusinessObject.GetColumnValue(foreignKeyColumnInfo.mColumnName);
        if (columnValue != null && columnValue.Equals(Guid.Empty))
        {
          columnValue = "NA";
        }
        if (string.IsNullOrEmpty(caption))
        {
          caption = foreignKeyColumnInfo.CleanCaption;
        }
      }
    }

    return columnValue;
  }

  /// <summary>
  /// Works like GetColumnValue, but for both sides of a job update: the old value comes from the
  /// event and the new value from the object. Both sides must be Guids to be resolved. When a
  /// display column exists, a side whose object is missing or whose value is Guid.Empty becomes
  /// "NA".
  /// </summary>
  object[] GetColumnValues(BusinessObjectUpdatedEventArgs e, string columnName, ref string caption)
  {
    var col = e.GetColumn(columnName);

    BusinessObject businessObject = e.UpdatedObject;

    object before = col.OldValue;
    object after = businessObject.GetDisplayColumnValue(columnName);
    if (before is Guid && after is Guid)
    {
      ColumnInfo columnInfo = businessObject.Factory.GetColumnInfo(columnName);
      Job job = businessObject is Job ? (Job) businessObject : businessObject.JobAttachedTo;

      BusinessObject oldBo = ConvertForeignKeyGuidToBusinessObject(job, columnInfo, (Guid) before, out ColumnInfo _);
      BusinessObject newBo = ConvertForeignKeyGuidToBusinessObject(job, columnInfo,
        (Guid) after, out ColumnInfo foreignKeyColumnInfo);

      if (foreignKeyColumnInfo != null)
      {
        if (oldBo != null)
        {
          before = oldBo.GetColumnValue(foreignKeyColumnInfo.mColumnName);
          if (before != null && before.Equals(Guid.Empty))
          {
            before = "NA";
          }
        }
        else
        {
          before = "NA";
        }
        if (newBo != null)
        {
          after = newBo.GetColumnValue(foreignKeyColumnInfo.mColumnName);
          if (after != null && after.Equals(Guid.Empty))
          {
            after = "NA";
          }
        }
        else
        {
          after = "NA";
        }
        if (string.IsNullOrEmpty(caption))
        {
          caption = foreignKeyColumnInfo.CleanCaption;
        }
      }
    }

    return new[] { before, after };
  }

  /// <summary>
  /// Runs after the column write. If tracking is on and the totals differ from the pre-update
  /// snapshot, it builds the caption, format and descriptor, takes a new snapshot holding the new
  /// value and the cost item's tags, and queues the log entry. It then refreshes the stored
  /// snapshot, so the next change is compared against this one's result.
  /// </summary>
  void HandlePostColumnValueUpdated(IRequest request, ColumnChangeInfo info)
  {
    var ccr = (ColumnChangeRequest) request.Data;
    if (!BusinessObjectRequestProcessor.TrackChangesFromBusinessObjectThread && BusinessObjectRequestProcessor.CurrentRequestData != ccr) return;

    Job job = ccr.Job;
    if (job.IsTrackingChanges && job.IsJobReady)
    {
      ChangeInfo oi = GetChangeInfo(job);
      if (oi != null && HasChanged(job, oi))
      {
        string columnName = ccr.GetColumnName(info);
        BusinessObject businessObject = ccr.GetBusinessObject(info);
        ColumnInfo columnInfo = businessObject.Factory.GetColumnInfo(columnName);
        string caption = columnInfo.mCaption;
        // A column whose name starts with an underscore takes its caption from the owning
        // factory's GetCaption.
        if (columnInfo.mColumnName.StartsWith("_"))
        {
          caption = businessObject.Factory.GetCaption(job, columnInfo.mColumnName);
        }
        object columnValue = GetColumnValue(businessObject, columnName, ref caption);
        // A caption that is still missing falls back to a formatted form of the column name; line
        // breaks are then removed from it.
        if (caption == null)
        {
          caption = Utility.FormatWord(columnInfo.mColumnName);
        }
        caption = Utility.RemoveLineFeedCarriageReturn(caption);
        string formatString = null;
        IFormatProvider formatProvider = null;
        // Only formatable columns get a format string and provider, derived from the object's
        // decimal precision, field format and displayed currency. CreateAddCutLog uses them to
        // format numeric old and new values.
        if (columnInfo.IsFormatable)
        {
          ICurrency currency = businessObject.GetDisplayedCurrency(columnInfo.mColumnName);
          formatString = DecimalPrecisionController.GetFormatString(businessObject.GetDecimalPrecision(columnInfo),
            businessObject.GetFieldFormat(columnInfo), currency, out formatProvider);
        }

        string descriptor = ConstructLogDescriptor(businessObject);
        CostItem ci = GetCostItem(businessObject);
        ChangeInfo ni = new(job, columnValue, ci);
        CBSTags t = new(ci);
        CreatePBSChangesLogEntry(job, ccr.UserName,
          request.Time, businessObject.Factory.ToString(), descriptor, caption,
          oi, ni, String.Empty, formatProvider, formatString, t);

        SaveCurrentTargetPrice(job);
      }
    }
  }
  /// <summary>
  /// Rate used to bring current totals into default-currency terms. It is 1 when the job has no
  /// default currency, the same as in ChangeInfo.Set.
  /// </summary>
  double GetJobDefaultCurrencyExchangeRate(Job job)
  {
    Currency defaultCurrency = CurrencyFactory.GetFactory().GetDefaultCurrency(job);
    return defaultCurrency == null ? 1 : defaultCurrency.ConversionRate;
  }

  void HandlePreJobChanged(Job job) => SaveCurrentTargetPrice(job);

  /// <summary>
  /// Handles ready, non-library jobs after a job update. When tracking is on, the changed
  /// price-contributing columns are collected into one notes text and logged as a job-properties
  /// entry, the snapshot is refreshed, and switching tracking on is logged. When tracking is off,
  /// switching it off is logged.
  /// </summary>
  void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
  {
    foreach (BusinessObjectUpdatedEventArgs e in arg.UpdatedArgsList)
    {
      var job = (Job) e.UpdatedObject;
      if (job.IsJobReady && !job.IsLibraryJob)
      {
        IRequest request = CurrentRequest;
        IBusinessObjectRequestData businessObjectRequestData = CurrentBusinessRequest;

        if (job.IsTrackingChanges)
        {
          var changes = new StringBuilder();
          foreach (string columnName in e.ColumnNames)
          {
            if (JobFactory.GetFactory().IsPriceContributingColumn(columnName) && e.IsChanged(columnName))
            {
              string caption = null;
              object[] values = GetColumnValues(e, columnName, ref caption);
              if (caption == null)
              {
                ColumnInfo info = JobFactory.GetFactory().GetColumnInfo(columnName);
                if (info == null || info.mCaption == null)
                {
                  caption = Utility.FormatWord(columnName);
                }
                else
                {
                  caption = info.mCaption;
                }
              }
              // Adds one line per changed column, such as "Markup: 10 >> 12" followed by CR LF.
              // The header line is inserted only when at least one such line exists.
              changes.Append(caption).Append(": ").Append(values[0]).Append(" >> ").Append(values[1]).Append("\r\n");
            }
          }

          if (changes.Length > 0)
          {
            changes.Insert(0, "Column: [Before] >> [After]\r\n");
            CreateJobPropertiesLogEntry(job, businessObjectRequestData.UserName, request.Time,
              "Job Properties", "See Notes", "See Notes", true, changes.ToString());
          }

          // The snapshot is refreshed after the property entry, so later changes compare against
          // the updated totals.
          SaveCurrentTargetPrice(job);

          if (e.IsChanged("TrackingChanges"))
            CreateJobPropertiesLogEntry(job, businessObjectRequestData.UserName, request.Time,
              UIContent.TaskNamePBSChangesLogActivated, null, null, false, null);
        }
        else if (e.IsChanged("TrackingChanges"))
        {
          CreateJobPropertiesLogEntry(job, businessObjectRequestData.UserName, request.Time,
            UIContent.TaskNamePBSChangesLogDeactivated, null, null, false, null);
        }
      }
    }
  }

  /// <summary>
  /// Builds a work request for the job with a formatted descriptor and passes it straight to the
  /// post-request handler with isFromEventHandler false. That skips the current-request check and
  /// the final snapshot refresh. With trackingChangesOnly true, the tracking flag and a change in
  /// totals are both required; with false, neither is.
  /// </summary>
  void CreateJobPropertiesLogEntry(Job job, string userName, DateTime updateTime, string columnName, object oldValue, object newValue, bool trackingChangesOnly, string notes)
  {
    string descriptor = ConstructFormattedLogEntry("Job", job.ReadableCode, columnName, oldValue, newValue, notes);
    IRequest request = BusinessObjectRequestManager.CreateWorkRequest(new[] { job }, null, null,
      null, false, true, true, false, descriptor, null);

    HandlePostWorkRequest(request, userName, updateTime, false, trackingChangesOnly);
  }

  public void SaveCurrentTargetPrice(Job job) => SaveCurrentTargetPrice(job, null);

  /// <summary>
  /// A snapshot is taken only for ready jobs that are tracking; otherwise the stored snapshot is
  /// left unchanged.
  /// </summary>
  public void SaveCurrentTargetPrice(Job job, CostItem costItem)
  {
    if (job.IsTrackingChanges && job.IsJobReady)
    {
      SaveChangeInfo(job, null, costItem);
    }
  }

  /// <summary>
  /// Overwrites the job's stored snapshot object in place rather than replacing it.
  /// </summary>
  void SaveChangeInfo(Job job, object originalValue, CostItem costItem) => GetChangeInfo(job).Set(job, originalValue, costItem);

  /// <summary>
  /// Never returns null: a missing entry is created from the current totals and stored.
  /// </summary>
  ChangeInfo GetChangeInfo(Job job)
  {
    ChangeInfo oi = (ChangeInfo) mChangeInfoByJob[job];
    if (oi == null)
    {
      oi = new ChangeInfo(job, null, null);
      mChangeInfoByJob.Add(job, oi);
    }

    return oi;
  }

  /// <summary>
  /// Before a named work request, or before every request when mCheckTaskName is set, stores a
  /// snapshot for each affected tracking job, together with the cost item the request targets. It
  /// uses the same current-request guard as the column handler.
  /// </summary>
  void HandlePreWorkRequest(IRequest request)
  {
    var data = (BusinessObjectWorkRequest) request.Data;
    if (!BusinessObjectRequestProcessor.TrackChangesFromBusinessObjectThread && BusinessObjectRequestProcessor.CurrentRequestData != data) return;

    if (data.TaskName != null || mCheckTaskName)
    {
      foreach (Job job in GetJobs(request.JobsAffected))
      {
        if (job.IsTrackingChanges || mCheckTaskName)
        {
          SaveCurrentTargetPrice(job, GetCostItem(data, data.Target as BusinessObject));
        }
      }
    }
  }

  /// <summary>
  /// Event entry point: uses the request's user and time, applies the current-request guard,
  /// requires tracking and a change in totals, and refreshes the snapshot at the end.
  /// </summary>
  void HandlePostWorkRequest(IRequest request) => HandlePostWorkRequest(request, ((BusinessObjectWorkRequest)request.Data).UserName, request.Time, true, true);

  /// <summary>
  /// For each affected ready job that passes the tracking and change tests, reads the log fields
  /// from the task name and resolves the property caption and new value. It then queues one entry,
  /// with the stored snapshot as old info and a fresh snapshot as new info.
  /// </summary>
  void HandlePostWorkRequest(IRequest request, string userName, DateTime updateTime, bool isFromEventHandler, bool trackingChangesOnly)
  {
    var data = (BusinessObjectWorkRequest) request.Data;
    if (isFromEventHandler
      && !BusinessObjectRequestProcessor.TrackChangesFromBusinessObjectThread
      && BusinessObjectRequestProcessor.CurrentRequestData != data) return;

    if (data.TaskName != null || mCheckTaskName)
    {
      foreach (Job job in GetJobs(request.JobsAffected))
      {
        if (!trackingChangesOnly || job.IsTrackingChanges || mCheckTaskName)
        {
          if (job.IsJobReady)
          {
            ChangeInfo oi = GetChangeInfo(job);
            if (oi != null)
            {
              if (!trackingChangesOnly || HasChanged(job, oi))
              {
                // With mCheckTaskName on, a request that moved the totals without a task name
                // cannot be logged. It is reported, and the method returns, so later jobs in the
                // same request are not processed.
                if (mCheckTaskName && data.TaskName == null)
                {
                  string message = "WARNING! Request Task Name not specified for a request which modified the job's Cost, Price, or Billing Rate." + Environment.NewLine + "This change can not be recorded in the PBS Changes Log.";
                  LogManager.Log(Level.Major, message);
                  LogManager.Log(Level.Major, $"Request = {request}");

                  if (UIHelper.IsUserInteractionAllowed)
                  {
                    ErrorHandler.Instance.ShowError(message, request.ToString());
                  }

                  return;
                }

                string tableName = null;
                string uniqueDescriptor = data.TaskName;
                string property = null;
                string oldValue = null;
                string newValue = null;
                string notes = null;
                string formatString = null;
                IFormatProvider fp = null;
                // A task name whose first token equals the fixed token holds these fields in
                // order: table, descriptor, property, old value, new value, notes, format string
                // and format-provider text. That requires at least nine tokens. Any other task
                // name is used whole as the descriptor, with every other field null.
                string[] taskTokens = ParseTaskMembers(data.TaskName);
                if (taskTokens[0].Equals("{82E469EF-EBF2-490a-A52E-872A251E97EE}"))
                {
                  tableName = taskTokens[1];
                  uniqueDescriptor = taskTokens[2];
                  property = taskTokens[3];
                  oldValue = taskTokens[4];
                  newValue = taskTokens[5];
                  notes = taskTokens[6];
                  formatString = taskTokens[7];
                  fp = CurrencyUtils.FormatProviderFromString(taskTokens[8]);
                }

                string propertyCaption = null;
                if (!string.IsNullOrEmpty(property))
                {
                  // With no business-object target, the property name is formatted for display.
                  // With one, the object supplies its readable name, and for an existing column
                  // with no new value given, its current display value becomes the new value.
                  if (!(data.Target is BusinessObject bo))
                  {
                    propertyCaption = Utility.FormatWord(property);
                  }
                  else
                  {
                    propertyCaption = bo.GetHumanReadableName(property);
                    if (bo.Factory.GetColumnInfo(property) != null && string.IsNullOrEmpty(newValue))
                    {
                      object uidValue = bo.GetDisplayColumnValue(property);
                      if (uidValue != null) newValue = uidValue.ToString();
                    }
                  }
                }
                // Notes are cut to the Notes column length with an ellipsis.
                notes = Utility.AddEllipses(notes, GetColumnInfo("Notes").Length);

                // Writes the parsed old value into the stored snapshot itself, and that snapshot
                // is what gets passed as the old info.
                oi.mColumnValue = oldValue;

                CostItem ci = GetCostItem(data, data.Target as BusinessObject);
                ChangeInfo ni = new(job, newValue, ci);
                CBSTags t = new(ci);
                CreatePBSChangesLogEntry(job, userName, updateTime,
                  tableName, uniqueDescriptor, propertyCaption, oi, ni, notes, fp, formatString, t);

                if (isFromEventHandler)
                {
                  SaveCurrentTargetPrice(job);
                }
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// True when the target price, billing target price, total cost or billing total cost moved by
  /// 0.00001 or more since the snapshot. Current values are divided by the current rate and the
  /// snapshot by its captured rate.
  /// </summary>
  bool HasChanged(Job job, ChangeInfo changeInfo)
  {
    var exchangeRate = GetJobDefaultCurrencyExchangeRate(job);
    return
      !IsZero(GetCurrentTargetPrice(job, exchangeRate) - changeInfo.GetTargetPriceInJobDefaultCurrency(job))
      || !IsZero(GetCurrentTargetPriceBilling(job, exchangeRate) - changeInfo.GetTargetPriceBillingInJobDefaultCurrency(job))
      || !IsZero(GetCurrentTotalCost(job, exchangeRate) - changeInfo.GetTotalCostInJobDefaultCurrency(job))
      || !IsZero(GetCurrentTotalCostBilling(job, exchangeRate) - changeInfo.GetTotalCostBillingInJobDefaultCurrency(job));
  }

  /// <summary>
  /// Compares two snapshots on the same four totals. targetPriceChanged is reported separately so
  /// the prompt can name the target price. If either snapshot is null, the result is false.
  /// </summary>
  private bool HasChanged(Job job, ChangeInfo oldInfo, ChangeInfo newInfo, out bool targetPriceChanged)
  {
    targetPriceChanged = false;
    if (oldInfo != null && newInfo != null)
    {
      targetPriceChanged = !IsZero(oldInfo.GetTargetPriceInJobDefaultCurrency(job) - newInfo.GetTargetPriceInJobDefaultCurrency(job));
      if (targetPriceChanged || !IsZero(oldInfo.GetTargetPriceBillingInJobDefaultCurrency(job) - newInfo.GetTargetPriceBillingInJobDefaultCurrency(job))
        || !IsZero(oldInfo.GetTotalCostInJobDefaultCurrency(job) - newInfo.GetTotalCostInJobDefaultCurrency(job))
        || !IsZero(oldInfo.GetTotalCostBillingInJobDefaultCurrency(job) - newInfo.GetTotalCostBillingInJobDefaultCurrency(job)))
      {
        return true;
      }
    }
    return false;
  }

  CostItem GetCostItem(ColumnChangeRequest ccr, BusinessObject businessObject) => GetCostItem(businessObject);

  /// <summary>
  /// When the target itself yields no cost item, the request's arguments are searched. Inserts,
  /// deletes and employment cost or billing-rate work use the first element of Args[1]. Other
  /// requests use the first argument that is a cost item, or an ArrayList whose first element is
  /// one.
  /// </summary>
  CostItem GetCostItem(BusinessObjectWorkRequest workRequest, BusinessObject businessObject)
  {
    CostItem ci = GetCostItem(businessObject);
    if (ci == null)
    {
      if (workRequest.MethodName == "InsertBusinessObjectsWork" && workRequest.Args != null && workRequest.Args[1] is ArrayList args1)
      {
        if (args1 is { Count: > 0 })
        {
          ci = args1[0] as CostItem;
        }
      }
      else if (workRequest.MethodName == "DeleteBusinessObjects" && workRequest.Args != null && workRequest.Args[1] is ArrayList objects)
      {
        if (objects is { Count: > 0 })
        {
          //they're assumed to all be cost items from the same cost tree
          ci = GetCostItem(objects[0] as BusinessObject);
        }
      }
      else
      {
        if (workRequest.MethodName == "SetEmploymentCostsWork"
          || workRequest.MethodName == "SetEmploymentBillingRatesWork")
        {
          if (workRequest.Args != null && workRequest.Args[1] is ArrayList employmentArgs)
          {
            if (employmentArgs is { Count: > 0 })
            {
              ci = GetCostItem(employmentArgs[0] as BusinessObject);
            }
            // Employment work returns here even when no cost item was found, skipping the general
            // argument scan.
            return ci;
          }
        }

        foreach (object workRequestArg in workRequest.Args)
        {
          if (workRequestArg is CostItem item)
          {
            ci = item;
            break;
          }
          else if (workRequestArg is ArrayList argAsAL && argAsAL.Count > 0 && argAsAL[0] is CostItem item1)
          {
            ci = item1;
            break;
          }
        }
      }
    }

    return ci;
  }

  /// <summary>
  /// A cost item is returned as is. Other objects are resolved through a non-empty CostItemUID
  /// column, and a rate range only when its rate master has exactly one bond cost item. Null input
  /// gives null.
  /// </summary>
  CostItem GetCostItem(BusinessObject businessObject)
  {
    CostItem ci = businessObject as CostItem;
    if (ci == null && businessObject != null)
    {
      if (businessObject.HasColumnValue("CostItemUID"))
      {
        object value = businessObject.GetDisplayColumnValue("CostItemUID");
        if (value is Guid)
        {
          if (!Guid.Empty.Equals(value))
          {
            ci = CostItemFactory.GetFactory().GetCostItem(businessObject.JobAttachedTo, (Guid) value);
          }
        }
      }
      else
      {
        RateRange rr = businessObject as RateRange;
        if (rr != null)
        {
          BondCostItem[] bonds = CostItemFactory.GetFactory().GetBondCostItemsFromRateMaster(rr.JobAttachedTo, rr.RateMasterUID);
          if (bonds.Length == 1) ci = bonds.First();
        }
      }
    }
    return ci;
  }

  /// <summary>
  /// Resolves only Guid columns that have a property, an owning factory and a lookup display
  /// member. foreignKeyColumnInfo is the display column and can be set even when no object with
  /// that Guid exists.
  /// </summary>
  BusinessObject ConvertForeignKeyGuidToBusinessObject(Job job, ColumnInfo columnInfo, Guid foreignKeyGuid,
    out ColumnInfo foreignKeyColumnInfo)
  {
    foreignKeyColumnInfo = null;
    BusinessObject foreignBusinessObject = null;

    BusinessObjectFactory bof = columnInfo.Factory;
    if (bof != null && columnInfo.mPropertyInfo != null && columnInfo.Type == SqlDbType.UniqueIdentifier)
    {
      string foreignKeyColumnName = columnInfo.LookupDisplayMember;
      if (foreignKeyColumnName != null)
      {
        foreignKeyColumnInfo = bof.GetColumnInfo(foreignKeyColumnName);
        foreignBusinessObject = bof.GetBusinessObject(job, foreignKeyGuid);
      }
    }
    return foreignBusinessObject;
  }

  /// <summary>
  /// Splits the task name on a fixed token and replaces each token equal to another fixed token
  /// with an empty string. A name without the split token yields one token holding the whole name.
  /// </summary>
  string[] ParseTaskMembers(string taskName)
  {
    string[] taskTokens = Regex.Split(taskName, "{CA483BE2-2FE5-4f77-9F69-B3757A267E8F}");
    for (int i = 0; i < taskTokens.Length; ++i)
    {
      if (taskTokens[i] == "{AD4349B2-388D-4309-A058-6C6A0056E1A3}")
      {
        taskTokens[i] = string.Empty;
      }
    }
    return taskTokens;
  }

  #region prices

  /// <summary>
  /// Total of a predefined PBS item, or 0 when the job lacks that item.
  /// </summary>
  public double GetPbsItemPrice(Job job, PredefinedID pbsItemID)
  {
    PBSItem pbsItem = PBSItemFactory.GetFactory().GetPBSItem(job, pbsItemID);
    return pbsItem == null ? 0 : pbsItem.TotalCost;
  }

  public double GetPbsItemPriceBilling(Job job, PredefinedID pbsItemID)
  {
    PBSItem pbsItem = PBSItemFactory.GetFactory().GetPBSItem(job, pbsItemID);
    return pbsItem == null ? 0 : pbsItem.TotalCostBilling;
  }

  public double GetCurrentTargetPrice(Job job) => GetPbsItemPrice(job, PredefinedID.TargetPrice);

  /// <summary>
  /// Divides by the rate to reach default-currency terms; a zero rate leaves the price unchanged.
  /// </summary>
  double GetCurrentTargetPrice(Job job, double exchangeRate)
  {
    double price = GetCurrentTargetPrice(job);
    if (exchangeRate != 0)
    {
      price = price / exchangeRate;
    }
    return price;
  }

  public double GetCurrentTargetPriceBilling(Job job) => GetPbsItemPriceBilling(job, PredefinedID.TargetPrice);

  double GetCurrentTargetPriceBilling(Job job, double exchangeRate)
  {
    double price = GetCurrentTargetPriceBilling(job);
    if (exchangeRate != 0)
    {
      price = price / exchangeRate;
    }
    return price;
  }

  /// <summary>
  /// Job total at charge rates minus every markup item's total; this is the figure ChangeInfo
  /// stores in slot 0.
  /// </summary>
  public double GetCurrentTotalCost(Job job)
  {
    double cost = CostItemFactory.GetFactory().GetRootCostItem(job).TotalCost;
    foreach (CostItem markupItem in GetMarkupCostItems(job))
    {
      cost -= markupItem.TotalCost;
    }
    return cost;
  }

  /// <summary>
  /// Selects leaf, non-suspended items that are markup cost items or, when business overhead counts
  /// as markup, belong to a business-overhead segment.
  /// </summary>
  private static List<CostItem> GetMarkupCostItems(Job job)
  {
    var includeBusinessOverhead = job.IsBusinessOverheadMarkup;
    return CostItemFactory.GetFactory().GetBusinessObjects(job)
      .Cast<CostItem>()
      .Where(ci => (ci is MarkupCostItem
        || includeBusinessOverhead && ci.CostSegment.IsBusinessOverhead)
          && ci.IsLeaf && !ci.IsSuspended).ToList();
  }

  double GetCurrentTotalCost(Job job, double exchangeRate)
  {
    double cost = GetCurrentTotalCost(job);
    if (exchangeRate != 0)
    {
      cost = cost / exchangeRate;
    }
    return cost;
  }

  /// <summary>
  /// Billing counterpart of GetCurrentTotalCost, using the same markup items.
  /// </summary>
  public double GetCurrentTotalCostBilling(Job job)
  {
    double cost = CostItemFactory.GetFactory().GetRootCostItem(job).TotalCostBilling;
    foreach (CostItem markupItem in GetMarkupCostItems(job))
    {
      cost -= markupItem.TotalCostBilling;
    }
    return cost;
  }

  double GetCurrentTotalCostBilling(Job job, double exchangeRate)
  {
    double cost = GetCurrentTotalCostBilling(job);
    if (exchangeRate != 0)
    {
      cost = cost / exchangeRate;
    }
    return cost;
  }

  /// <summary>
  /// Differences below 0.00001 in absolute value count as no change; 0.000004 is zero, 0.00002 is
  /// not.
  /// </summary>
  const double ZeroEpsilon = 0.00001;
  public static bool IsZero(double value) => Math.Abs(value) < ZeroEpsilon;

  #endregion

  #endregion

  #region Public methods

  #region Add Cut Log methods and commands

  /// <summary>
  /// No default log object is created for a job.
  /// </summary>
  protected override BusinessObject CreateDefaultBusinessObject(Job job) => null;

  /// <summary>
  /// Queues entry creation as a work request, dispatched to CreateAddCutLog by name. The argument
  /// order must match that method's parameters, with notes and tags before the format provider and
  /// format string. Null arguments are passed as their parameter's Type.
  /// </summary>
  public void CreatePBSChangesLogEntry(Job job, string username, DateTime time,
    string table, string descriptor, string property, AddCutLogFactory.ChangeInfo oldInfo,
    AddCutLogFactory.ChangeInfo newInfo, string notes, IFormatProvider formatProvider,
    string formatString, CBSTags cbsTags)
  {
    RequestWork(new[]{ job}, this, "CreateAddCutLog", true, false, job, username, time,
      GetSafeStringArg(table), GetSafeStringArg(descriptor), GetSafeStringArg(property)
      ,oldInfo, newInfo, GetSafeStringArg(notes), (object) cbsTags ?? typeof(CBSTags)
      ,GetSafeFormatProviderArg(formatProvider), GetSafeStringArg(formatString));
  }

  object GetSafeStringArg(string arg)
  {
    return arg != null ? arg : typeof(string);
  }

  object GetSafeObjectArg(object arg)
  {
    return arg ?? typeof(object);
  }

  object GetSafeFormatProviderArg(IFormatProvider arg)
  {
    return arg != null ? arg : typeof(IFormatProvider);
  }

  /// <summary>
  /// The next number is one more than the job's stored entry count, so four entries give 5. A job
  /// with no table starts at 1.
  /// </summary>
  private int GetNextChangeNumber(Job job)
  {
    Hashtable table = (Hashtable)mInstances[job];
    if (table != null)
    {
      return table.Count + 1;
    }
    return 1;
  }

  /// <summary>
  /// Work method behind CreatePBSChangesLogEntry. When a format string is given, numeric old and
  /// new values are formatted first. It then numbers the entry, trims the descriptor and notes, and
  /// creates the log. If the totals changed, it queues at most one user prompt at a time on the GUI
  /// thread.
  /// </summary>
  AddCutLog CreateAddCutLog(Job job, string username, DateTime time, string table, string descriptor, string property, AddCutLogFactory.ChangeInfo oldInfo, AddCutLogFactory.ChangeInfo newInfo, string notes, CBSTags cbsTags, IFormatProvider formatProvider, string formatString)
  {
    if (formatString != null)
    {
      if (oldInfo.mColumnValue is double)
      {
        oldInfo.mColumnValue = FormatValue((double)oldInfo.mColumnValue, formatProvider, formatString);
      }
      else if (oldInfo.mColumnValue is Quantity)
      {
        oldInfo.mColumnValue = FormatValue((Quantity)oldInfo.mColumnValue, formatProvider, formatString);
      }
      else if (oldInfo.mColumnValue is string)
      {
        // A string that does not parse as a double keeps its text; the parse exception is
        // swallowed.
        try
        {
          double d = double.Parse((string)oldInfo.mColumnValue);
          oldInfo.mColumnValue = FormatValue(d, formatProvider, formatString);
        }
        catch { }
      }

      if (newInfo.mColumnValue is double)
      {
        newInfo.mColumnValue = FormatValue((double)newInfo.mColumnValue, formatProvider, formatString);
      }
      if (newInfo.mColumnValue is Quantity)
      {
        newInfo.mColumnValue = FormatValue((Quantity)newInfo.mColumnValue, formatProvider, formatString);
      }
      else if (newInfo.mColumnValue is string)
      {
        try
        {
          double d = double.Parse((string)newInfo.mColumnValue);
          newInfo.mColumnValue = FormatValue(d, formatProvider, formatString);
        }
        catch { }
      }
    }

    int changeNumber = GetNextChangeNumber(job);

    // Lengths come from the column definitions, so the stored text fits its columns.
    int uniqueDescriptorLength = GetColumnInfo("UniqueDescriptor").Length;
    int notesLength = GetColumnInfo("Notes").Length;
    descriptor = Utility.AddEllipses(descriptor, uniqueDescriptorLength);
    notes = Utility.AddEllipses(notes, notesLength);

    AddCutLog addCutLog = (AddCutLog)CreateBusinessObject(job,
      new CreateCommand(job, changeNumber, username, time, table, descriptor, property, oldInfo, newInfo, notes, cbsTags), new GetCommand());

    // mShowRecordHandlerInvoked stays set until PromptShowRecord runs, so entries created in the
    // meantime queue no further prompts. mShowRegister selects the register instead of the single
    // record while a multi-row block is being inserted.
    if (!mShowRecordHandlerInvoked && addCutLog != null && UIHelper.IsUserInteractionAllowed
        && HasChanged(job, oldInfo, newInfo, out var targetPriceChanged))
    {
      if (mPromptShowRecordHandler == null)
      {
        mPromptShowRecordHandler = PromptShowRecord;
      }

      mShowRecordHandlerInvoked = true;
      mShowRegister = IsInsertingMultiRowBlock;
      GuiThreadInvoker.BeginInvoke(mPromptShowRecordHandler, new object[] { job, addCutLog, targetPriceChanged });
    }

    return addCutLog;
  }
  /// <summary>
  /// A format with both braces is a composite format for string.Format, such as "{0:N2}". Anything
  /// else is a numeric format passed to ToString, such as "N2".
  /// </summary>
  bool IsCustomFormat(string formatString)
  {
    return !string.IsNullOrEmpty(formatString) && formatString.IndexOf("{") >= 0 && formatString.IndexOf("}") >= 0;
  }
  string FormatValue(double value, IFormatProvider formatProvider, string formatString)
  {
    if (formatString != null)
    {
      if (IsCustomFormat(formatString))
        return string.Format(formatProvider, formatString, value);
      else
        return value.ToString(formatString, formatProvider);
    }
    return string.Empty;
  }

  /// <summary>
  /// A null quantity, or one without a parent object, formats as empty text.
  /// </summary>
  string FormatValue(Quantity value, IFormatProvider formatProvider, string formatString)
  {
    if (value != null && value.ParentObject != null)
      return FormatValue(value.DisplayValue, formatProvider, formatString);
    else
      return string.Empty;
  }

  /// <summary>
  /// Set when a prompt is queued and cleared when it runs.
  /// </summary>
  bool mShowRecordHandlerInvoked;
  bool mShowRegister;

  /// <summary>
  /// Plain get command passed alongside CreateCommand to CreateBusinessObject.
  /// </summary>
  class GetCommand : GetBusinessObjectCommand
  {
    public GetCommand() { }
  }

  /// <summary>
  /// Holds the arguments for one new log entry until the base factory asks for the object.
  /// IsAlwaysCreateNew makes every request produce a new object.
  /// </summary>
  class CreateCommand : CreateBusinessObjectCommand
  {
    Job mJob;
    int mChangeNumber;
    string mUsername;
    DateTime mTime;
    string mTable;
    string mDescriptor;
    string mProperty;
    AddCutLogFactory.ChangeInfo mOldInfo;
    AddCutLogFactory.ChangeInfo mNewInfo;
    string mNotes;
    CBSTags mCBSTags;

    public CreateCommand(Job job, int changeNumber, string username, DateTime time, string table, string descriptor, string property, AddCutLogFactory.ChangeInfo oldInfo, AddCutLogFactory.ChangeInfo newInfo, string notes, CBSTags cbsTags)
    {
      mJob = job;
      mChangeNumber = changeNumber;
      mUsername = username;
      mTime = time;
      // Plural table names become singular: "CostItems" gives "CostItem" and "Categories" gives
      // "Category". Other names, and null, pass through unchanged.
      if (table != null && table.EndsWith("s"))
      {
        if (table.EndsWith("ies"))
        {
          mTable = table.Substring(0, table.Length - 3) + "y";
        }
        else
        {
          mTable = table.Substring(0, table.Length - 1);
        }
      }
      else
      {
        mTable = table;
      }
      mDescriptor = descriptor;
      mProperty = property;
      mOldInfo = oldInfo;
      mNewInfo = newInfo;
      mNotes = notes;
      mCBSTags = cbsTags;
    }

    public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
    {
      return new AddCutLog(mJob, mChangeNumber, mUsername, mTime, mTable, mDescriptor, mProperty, mOldInfo, mNewInfo, mNotes, mCBSTags, (AddCutLogFactory)factory);
    }

    public override bool IsAlwaysCreateNew
    {
      get { return true; }
    }
  }

  private delegate void PromptShowRecordHandler(Job job, AddCutLog log, bool isTargetPriceChanged);

  /// <summary>
  /// Runs on the GUI thread. For a loaded job with no saved answer, it asks whether to show the
  /// change, naming either the target price or the business overhead description. A yes opens the
  /// register or just the new record.
  /// </summary>
  void PromptShowRecord(Job job, AddCutLog log, bool isTargetPriceChanged)
  {
    if (job.IsLoaded)
    {
      string target = CustomTitlesManager.GetPbsDescription((int)(isTargetPriceChanged ? PredefinedID.TargetPrice : PredefinedID.BusinessOverhead));
      string recordType = mShowRegister ? DefaultFormCaptions.AddCutLogRegisterDialog : DefaultFormCaptions.AddCutLogRecordDialog;
      string message = string.Format(UIContent.AddCutLogPromptShowChange,
        target, job.ReadableCode, recordType);
      string dontPromptAgain = UIContent.AddCutLogPromptDeactivate;

      if (UserPreferences.GetUserResponse(DisplayChangeRecordResponseCode).Length == 0 &&
        BusinessObjectManager.Instance.GetConfirmationFromUser(DisplayChangeRecordResponseCode,
        message, null, false, true, false, dontPromptAgain,
        35))
      {
        if (mShowRegister)
        {
          DialogManager.Instance.ShowRegisterDialog(job, this);
        }
        else
        {
          ArrayList selectedRows = new ArrayList();
          selectedRows.Add(log);
          DialogManager.Instance.ShowRecordDialog(job, selectedRows, false, false);
        }
      }
      // Clearing both flags lets the next log entry queue a prompt again.
      mShowRecordHandlerInvoked = mShowRegister = false;
    }
  }
  public AddCutLog GetAddCutLog(Job job, Guid UID)
  {
    return (AddCutLog)GetBusinessObject(job, UID);
  }

  /// <summary>
  /// Rebuilds a stored log entry from its column values.
  /// </summary>
  protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
  {
    return new AddCutLog(job, columnValues, this);
  }

  #endregion

  #region Code to upgrade data from older file versions

  /// <summary>
  /// Rows are numbered 1, 2, 3 and so on in table order, overwriting any existing ChangeNumber;
  /// three rows get 1 to 3.
  /// </summary>
  protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
  {
    // Set the ChangeNumbers when upgrading from a pre-2003.2 file
    if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2003.2"))
    {
      int number = 0;
      foreach (DataRow row in table.Rows)
      {
        row["ChangeNumber"] = ++number;
      }
    }
  }

  #endregion

  #endregion
}
