/*
 * Backs a partial Job business object with optional project columns, cost-spreading, markup and
 * pricing option flags, and benchmark settings. Most properties read and write a named column
 * through GetColumnX and SetColumnValueDirect, while several boolean pairs keep a single stored
 * bit and expose its inverse as an unstored column. Benchmark filters are stored as serialized
 * images, and each filter has a derived text column whose update is raised whenever the filter is
 * set. Changing a benchmark data source, outside of an undo, snapshots that mode's filters and
 * per-object overrides into a work request handed to the factory's undo hook, and then clears them
 * all.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
  public partial class Job : BusinessObject, IBenchmarkJobSettings
  {
    #region Columns

    /// <summary>
    /// Each stored property repeats the same column name in its attribute, getter and setter, so a
    /// rename must change all three together. HumanReadableIndex values do not follow declaration
    /// order: OptNew5 is 60, after the date columns at 50 to 59.
    /// </summary>
    [DatabaseColumn("OptCity", DbType = SqlDbType.NVarChar, DbLength = 200, HumanReadableIndex = 39, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
    public string OptCity
    {
      get { return GetColumnString("OptCity"); }
      set { SetColumnValueDirect("OptCity", value); }
    }

    /// <summary>
    /// Predefined values are offered, but IsLimitedToPredefinedValues is false, so any free text up
    /// to 200 characters can still be stored.
    /// </summary>
    [DatabaseColumn("OptState", DbType = SqlDbType.NVarChar, DbLength = 200, HumanReadableIndex = 40, IsDisplayedInLookUpEdit = false, UsePredefinedValues = true,
        IsLimitedToPredefinedValues = false, IsCaptionDynamic = true, IsLocalized = true)]
    public string OptState
    {
      get { return GetColumnString("OptState"); }
      set { SetColumnValueDirect("OptState", value); }
    }

    /// <summary>
    /// Not a database column and read-only; its caption is looked up from the current OptState on
    /// every read, so it follows OptState without its own storage.
    /// </summary>
    [DatabaseColumn("OptStateText", DbType = SqlDbType.NVarChar, DbLength = 200, IsDatabaseColumn = false, IsReadOnly = true)]
    public string OptStateText
    {
      get { return GeographicName.GetCaption(OptState); }
    }

    [DatabaseColumn("OptOldContract", DbType = SqlDbType.NVarChar, DbLength = 200, HumanReadableIndex = 41, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
    public string OptOldContract
    {
      get { return GetColumnString("OptOldContract"); }
      set { SetColumnValueDirect("OptOldContract", value); }
    }

    [DatabaseColumn("OptNewContract", DbType = SqlDbType.NVarChar, DbLength = 200, HumanReadableIndex = 42, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
    public string OptNewContract
    {
      get { return GetColumnString("OptNewContract"); }
      set { SetColumnValueDirect("OptNewContract", value); }
    }

    [DatabaseColumn("OptSWO", DbType = SqlDbType.NVarChar, DbLength = 200, HumanReadableIndex = 43, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
    public string OptSWO
    {
      get { return GetColumnString("OptSWO"); }
      set { SetColumnValueDirect("OptSWO", value); }
    }

    [DatabaseColumn("OptNew5", DbType = SqlDbType.NVarChar, DbLength = 200, HumanReadableIndex = 60, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
    public string OptNew5
    {
      get { return GetColumnString("OptNew5"); }
      set { SetColumnValueDirect("OptNew5", value); }
    }

    /// <summary>
    /// The date columns share one pattern: a DateTime column edited date-only, with
    /// HumanReadableIndex 50 to 56, 58 and 59. Because the property type is a non-nullable
    /// DateTime, how an unset value reads back depends entirely on GetColumnDateTime.
    /// </summary>
    [DatabaseColumn("OptBidDueDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 50, IsDisplayedInLookUpEdit = false, UseDateTimeEditor = true, IsDateOnly = true, IsCaptionDynamic = true)]
    public DateTime OptBidDueDate
    {
      get { return GetColumnDateTime("OptBidDueDate"); }
      set { SetColumnValueDirect("OptBidDueDate", value); }
    }

    [DatabaseColumn("OptProposalExpirationDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 51, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptProposalExpirationDate
    {
      get { return GetColumnDateTime("OptProposalExpirationDate"); }
      set { SetColumnValueDirect("OptProposalExpirationDate", value); }
    }

    [DatabaseColumn("OptMobilizationStartDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 52, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptMobilizationStartDate
    {
      get { return GetColumnDateTime("OptMobilizationStartDate"); }
      set { SetColumnValueDirect("OptMobilizationStartDate", value); }
    }

    [DatabaseColumn("OptOutageStartDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 53, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptOutageStartDate
    {
      get { return GetColumnDateTime("OptOutageStartDate"); }
      set { SetColumnValueDirect("OptOutageStartDate", value); }
    }

    [DatabaseColumn("OptOutageFinishDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 54, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptOutageFinishDate
    {
      get { return GetColumnDateTime("OptOutageFinishDate"); }
      set { SetColumnValueDirect("OptOutageFinishDate", value); }
    }

    [DatabaseColumn("OptDemobilizationEndDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 55, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptDemobilizationEndDate
    {
      get { return GetColumnDateTime("OptDemobilizationEndDate"); }
      set { SetColumnValueDirect("OptDemobilizationEndDate", value); }
    }

    [DatabaseColumn("OptPrepareDate", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 56, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptPrepareDate
    {
      get { return GetColumnDateTime("OptPrepareDate"); }
      set { SetColumnValueDirect("OptPrepareDate", value); }
    }

    [DatabaseColumn("OptNew3Date", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 58, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptNew3Date
    {
      get { return GetColumnDateTime("OptNew3Date"); }
      set { SetColumnValueDirect("OptNew3Date", value); }
    }

    [DatabaseColumn("OptNew4Date", DbType = SqlDbType.DateTime, DbLength = 8, HumanReadableIndex = 59, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true, UseDateTimeEditor = true, IsDateOnly = true)]
    public DateTime OptNew4Date
    {
      get { return GetColumnDateTime("OptNew4Date"); }
      set { SetColumnValueDirect("OptNew4Date", value); }
    }

    /// <summary>
    /// Stored as a float, and its HumanReadableIndex of 57 places it between OptPrepareDate (56)
    /// and OptNew3Date (58) in display order.
    /// </summary>
    [DatabaseColumn("OptWorkDays", DbType = SqlDbType.Float, DbLength = 8, HumanReadableIndex = 57, IsDisplayedInLookUpEdit = false, IsCaptionDynamic = true)]
    public double OptWorkDays
    {
      get { return GetColumnDouble("OptWorkDays"); }
      set { SetColumnValueDirect("OptWorkDays", value); }
    }

    /// <summary>
    /// Each of the three spreading flags is its own stored bit, and setting one leaves the other
    /// two unchanged.
    /// </summary>
    [DatabaseColumn("IsSpreadingIndirectCostsByIndividualCostCategory", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsSpreadingIndirectCostsByIndividualCostCategory
    {
      get { return GetColumnBool("IsSpreadingIndirectCostsByIndividualCostCategory"); }
      set { SetColumnValueDirect("IsSpreadingIndirectCostsByIndividualCostCategory", value); }
    }

    [DatabaseColumn("IsSpreadingIndirectCostsByTopLevelCostCategory", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsSpreadingIndirectCostsByTopLevelCostCategory
    {
      get { return GetColumnBool("IsSpreadingIndirectCostsByTopLevelCostCategory"); }
      set { SetColumnValueDirect("IsSpreadingIndirectCostsByTopLevelCostCategory", value); }
    }

    [DatabaseColumn("IsSpreadingIndirectCostsByDirectCostContribution", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsSpreadingIndirectCostsByDirectCostContribution
    {
      get { return GetColumnBool("IsSpreadingIndirectCostsByDirectCostContribution"); }
      set { SetColumnValueDirect("IsSpreadingIndirectCostsByDirectCostContribution", value); }
    }

    /// <summary>
    /// The two forecast-profit flags are also independent stored bits; neither setter touches the
    /// other.
    /// </summary>
    [DatabaseColumn("IsForecastProfitBasedOnCurrentUnitProfits", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsForecastProfitBasedOnCurrentUnitProfits
    {
      get { return GetColumnBool("IsForecastProfitBasedOnCurrentUnitProfits"); }
      set { SetColumnValueDirect("IsForecastProfitBasedOnCurrentUnitProfits", value); }
    }

    [DatabaseColumn("IsForecastProfitBasedOnForecastPrice", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsForecastProfitBasedOnForecastPrice
    {
      get { return GetColumnBool("IsForecastProfitBasedOnForecastPrice"); }
      set { SetColumnValueDirect("IsForecastProfitBasedOnForecastPrice", value); }
    }

    [DatabaseColumn("IsBusinessOverheadMarkup", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsBusinessOverheadMarkup
    {
      get { return GetColumnBool("IsBusinessOverheadMarkup"); }
      set { SetColumnValueDirect("IsBusinessOverheadMarkup", value); }
    }

    /// <summary>
    /// Not stored: this reads and writes the inverse of IsBusinessOverheadMarkup, so the two always
    /// read as opposites. For example, setting this to true stores false in
    /// IsBusinessOverheadMarkup.
    /// </summary>
    [DatabaseColumn("IsBusinessOverheadIndirectCost", DbType = SqlDbType.Bit, DbLength = 1, IsDatabaseColumn = false)]
    public bool IsBusinessOverheadIndirectCost
    {
      get { return !IsBusinessOverheadMarkup; }
      set { IsBusinessOverheadMarkup = !value; }
    }

    [DatabaseColumn("IsDependentMarkupKeptWithSource", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsDependentMarkupKeptWithSource
    {
      get { return GetColumnBool("IsDependentMarkupKeptWithSource"); }
      set { SetColumnValueDirect("IsDependentMarkupKeptWithSource", value); }
    }

    /// <summary>
    /// Unstored inverse of IsDependentMarkupKeptWithSource; assigning false here stores true in
    /// that column.
    /// </summary>
    [DatabaseColumn("IsDependentMarkupDistributed", DbType = SqlDbType.Bit, DbLength = 1, IsDatabaseColumn = false)]
    public bool IsDependentMarkupDistributed
    {
      get { return !IsDependentMarkupKeptWithSource; }
      set { IsDependentMarkupKeptWithSource = !value; }
    }

    [DatabaseColumn("IsPriceCalcUsingBillingRates", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsPriceCalcUsingBillingRates
    {
      get { return GetColumnBool("IsPriceCalcUsingBillingRates"); }
      set { SetColumnValueDirect("IsPriceCalcUsingBillingRates", value); }
    }

    /// <summary>
    /// Unstored inverse of IsPriceCalcUsingBillingRates; the pair always reads as opposites because
    /// only the billing-rates bit is persisted.
    /// </summary>
    [DatabaseColumn("IsPriceCalcUsingChargeRates", DbType = SqlDbType.Bit, DbLength = 1, IsDatabaseColumn = false)]
    public bool IsPriceCalcUsingChargeRates
    {
      get { return !IsPriceCalcUsingBillingRates; }
      set { IsPriceCalcUsingBillingRates = !value; }
    }

    [DatabaseColumn("BenchmarkDataSourceAsEstimated", DbType = SqlDbType.NVarChar, DbLength = 50, UsePredefinedValues = true, IsLocalized = true)]
    public string BenchmarkDataSourceAsEstimated
    {
      get { return GetColumnString("BenchmarkDataSourceAsEstimated"); }
      set
      {
        // Filters are cleared only when SetColumnValueDirect returns true, a current column change
        // request exists, and its UndoOfRequestUID is Guid.Empty. With no current request the
        // pattern fails and the filters are kept.
        if (SetColumnValueDirect("BenchmarkDataSourceAsEstimated", value) && BusinessObjectFactory.CurrentColumnChangeRequest is {UndoOfRequestUID: var requestUid} && requestUid == Guid.Empty)   // when the request is not undo request
          ClearBenchmarkAsEstimatedFilters();
      }
    }

    [DatabaseColumn("BenchmarkDataSourceAsBuilt", DbType = SqlDbType.NVarChar, DbLength = 50, UsePredefinedValues = true, IsLocalized = true)]
    public string BenchmarkDataSourceAsBuilt
    {
      get { return GetColumnString("BenchmarkDataSourceAsBuilt"); }
      set
      {
        // Same gate as the as-estimated source: clearing runs only for a non-undo change that
        // SetColumnValueDirect reports as applied.
        if (SetColumnValueDirect("BenchmarkDataSourceAsBuilt", value) && BusinessObjectFactory.CurrentColumnChangeRequest is {UndoOfRequestUID: var requestUid} && requestUid == Guid.Empty)   // when the request is not undo request
          ClearBenchmarkAsBuiltFilters();
      }
    }

    /// <summary>
    /// Resolves the stored source name through the job factory; callers in this class use ?. on the
    /// result, so they treat a missing source as possible.
    /// </summary>
    public IBenchmarkDataSource GetBenchmarkDataSourceAsEstimated()
    {
      return JobFactory.GetFactory().GetBenchmarkDataSource(BenchmarkDataSourceAsEstimated);
    }

    public IBenchmarkDataSource GetBenchmarkDataSourceAsBuilt()
    {
      return JobFactory.GetFactory().GetBenchmarkDataSource(BenchmarkDataSourceAsBuilt);
    }

    /// <summary>
    /// Only the exact, case-sensitive string "None" yields false; any other value, null included,
    /// counts as benchmarking enabled.
    /// </summary>
    [DatabaseColumn("IsBenchmarkAsBuilt", DbType = SqlDbType.Bit, DbLength = 1, IsDatabaseColumn = false)]
    public bool IsBenchmarkAsBuilt => BenchmarkDataSourceAsBuilt != "None";

    [DatabaseColumn("IsBenchmarkAsEstimated", DbType = SqlDbType.Bit, DbLength = 1, IsDatabaseColumn = false)]
    public bool IsBenchmarkAsEstimated => BenchmarkDataSourceAsEstimated != "None";

    /// <summary>
    /// Stored as a serialized image of up to int.MaxValue length, and each read rebuilds the Filter
    /// from that image.
    /// </summary>
    [DatabaseColumn("BenchmarkAsEstimatedCostItemFilter", DbType = SqlDbType.Image, DbLength = int.MaxValue)]
    public Filter BenchmarkAsEstimatedCostItemFilter
    {
      get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkAsEstimatedCostItemFilter")); }
      set
      {
        // A filter with zero conditions is normalized to null, so the column holds null rather
        // than an empty filter, and the getter's null checks treat both cases alike.
        if (value is not null && value.Conditions.Count == 0)
          value = null;
        SetColumnValueDirect("BenchmarkAsEstimatedCostItemFilter", value?.GetImage());
        // The text column is computed rather than stored, so its update is raised explicitly after
        // every assignment, even when SetColumnValueDirect made no change.
        OnBusinessObjectUpdated("BenchmarkAsEstimatedItemFilterText", BenchmarkAsEstimatedItemFilterText);
      }
    }

    [DatabaseColumn("BenchmarkAsEstimatedItemFilterText", DbType = SqlDbType.NVarChar, DbLength = 4000, IsDatabaseColumn = false)]
    public string BenchmarkAsEstimatedItemFilterText
    {
      // Captions come from the CostItems factory cast to ICaptionProvider. When there is no filter
      // the result is null, unlike the job-filter text, which falls back to an all-jobs message.
      get { return BenchmarkAsEstimatedCostItemFilter?.ToString((ICaptionProvider)BusinessObjectManager.Instance.GetFactory("CostItems")); }
    }

    [DatabaseColumn("BenchmarkAsBuiltCostItemFilter", DbType = SqlDbType.Image, DbLength = int.MaxValue)]
    public Filter BenchmarkAsBuiltCostItemFilter
    {
      get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkAsBuiltCostItemFilter")); }
      set
      {
        if (value is not null && value.Conditions.Count == 0)
          value = null;
        SetColumnValueDirect("BenchmarkAsBuiltCostItemFilter", value?.GetImage());
        OnBusinessObjectUpdated("BenchmarkAsBuiltItemFilterText", BenchmarkAsBuiltItemFilterText);
      }
    }

    [DatabaseColumn("BenchmarkAsBuiltItemFilterText", DbType = SqlDbType.NVarChar, DbLength = 4000, IsDatabaseColumn = false)]
    public string BenchmarkAsBuiltItemFilterText
    {
      get { return BenchmarkAsBuiltCostItemFilter?.ToString((ICaptionProvider)BusinessObjectManager.Instance.GetFactory("CostItems")); }
    }

    [DatabaseColumn("BenchmarkAsEstimatedAccountFilter", DbType = SqlDbType.Image, DbLength = int.MaxValue)]
    public Filter BenchmarkAsEstimatedAccountFilter
    {
      get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkAsEstimatedAccountFilter")); }
      set
      {
        if (value is not null && value.Conditions.Count == 0)
          value = null;
        SetColumnValueDirect("BenchmarkAsEstimatedAccountFilter", value?.GetImage());
        OnBusinessObjectUpdated("BenchmarkAsEstimatedAccountFilterText", BenchmarkAsEstimatedAccountFilterText);
      }
    }

    [DatabaseColumn("BenchmarkAsEstimatedAccountFilterText", DbType = SqlDbType.NVarChar, DbLength = 4000, IsDatabaseColumn = false)]
    public string BenchmarkAsEstimatedAccountFilterText
    {
      // Account filter captions come from the Accounts factory instead of CostItems; the text is
      // null when no filter is set.
      get { return BenchmarkAsEstimatedAccountFilter?.ToString((ICaptionProvider)BusinessObjectManager.Instance.GetFactory("Accounts")); }
    }

    [DatabaseColumn("BenchmarkAsBuiltAccountFilter", DbType = SqlDbType.Image, DbLength = int.MaxValue)]
    public Filter BenchmarkAsBuiltAccountFilter
    {
      get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkAsBuiltAccountFilter")); }
      set
      {
        if (value is not null && value.Conditions.Count == 0)
          value = null;
        SetColumnValueDirect("BenchmarkAsBuiltAccountFilter", value?.GetImage());
        OnBusinessObjectUpdated("BenchmarkAsBuiltAccountFilterText", BenchmarkAsBuiltAccountFilterText);
      }
    }

    [DatabaseColumn("BenchmarkAsBuiltAccountFilterText", DbType = SqlDbType.NVarChar, DbLength = 4000, IsDatabaseColumn = false)]
    public string BenchmarkAsBuiltAccountFilterText
    {
      get { return BenchmarkAsBuiltAccountFilter?.ToString((ICaptionProvider)BusinessObjectManager.Instance.GetFactory("Accounts")); }
    }

    [DatabaseColumn("BenchmarkAsEstimatedJobFilter", DbType = SqlDbType.Image, DbLength = int.MaxValue)]
    public Filter BenchmarkAsEstimatedJobFilter
    {
      get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkAsEstimatedJobFilter")); }
      set
      {
        if (value is not null && value.Conditions.Count == 0)
          value = null;
        SetColumnValueDirect("BenchmarkAsEstimatedJobFilter", value?.GetImage());
        OnBusinessObjectUpdated("BenchmarkAsEstimatedJobFilterText", BenchmarkAsEstimatedJobFilterText);
      }
    }

    [DatabaseColumn("BenchmarkAsEstimatedJobFilterText", DbType = SqlDbType.NVarChar, DbLength = 4000, IsDatabaseColumn = false)]
    public string BenchmarkAsEstimatedJobFilterText
    {
      get
      {
        Filter              filter           = BenchmarkAsEstimatedJobFilter;
        // Job columns belong to the selected data source, so captions come from it; if no source
        // resolves, a null caption provider is passed to ToString.
        ICaptionProvider    captionProvider  = GetBenchmarkDataSourceAsEstimated()?.GetJobColumnCaptionProvider();

        // A null filter, which includes one that was emptied by the setter, is shown as the
        // all-jobs text instead of an empty string.
        return filter is not null ? filter.ToString(captionProvider) : UIContent.BenchmarkFilterTextAllJobs;
      }
    }

    [DatabaseColumn("BenchmarkAsBuiltJobFilter", DbType = SqlDbType.Image, DbLength = int.MaxValue)]
    public Filter BenchmarkAsBuiltJobFilter
    {
      get { return Filter.ConstructFromImage(GetColumnImage("BenchmarkAsBuiltJobFilter")); }
      set
      {
        if (value is not null && value.Conditions.Count == 0)
          value = null;
        SetColumnValueDirect("BenchmarkAsBuiltJobFilter", value?.GetImage());
        OnBusinessObjectUpdated("BenchmarkAsBuiltJobFilterText", BenchmarkAsBuiltJobFilterText);
      }
    }

    [DatabaseColumn("BenchmarkAsBuiltJobFilterText", DbType = SqlDbType.NVarChar, DbLength = 4000, IsDatabaseColumn = false)]
    public string BenchmarkAsBuiltJobFilterText
    {
      get
      {
        Filter              filter           = BenchmarkAsBuiltJobFilter;
        // As-built counterpart: the captions come from the as-built data source, with the same
        // all-jobs fallback.
        ICaptionProvider    captionProvider  = GetBenchmarkDataSourceAsBuilt()?.GetJobColumnCaptionProvider();
        return filter is not null ? filter.ToString(captionProvider) : UIContent.BenchmarkFilterTextAllJobs;
      }
    }

    /// <summary>
    /// Snapshots every as-estimated filter and the per-object overrides on cost items and account
    /// utilizations, registers a work request that replays them through
    /// SetBenchmarkAsEstimatedFilters, and then clears everything. The snapshot must be built
    /// before the clearing call, or the request would capture only nulls.
    /// </summary>
    private void ClearBenchmarkAsEstimatedFilters()
    {
      // A filter that is currently null goes into the argument list as typeof(Filter) rather than
      // as a null reference.
      object noArg = typeof (Filter);
      object[] args = new object[] { BenchmarkAsEstimatedCostItemFilter ?? noArg, BenchmarkAsEstimatedAccountFilter ?? noArg, BenchmarkAsEstimatedJobFilter ?? noArg, GetBenchmarkedObjectFilters("CostItems", "BenchmarkJobFilterOverrideAsEstimated"), GetBenchmarkedObjectFilters("AccountUtilizations", "BenchmarkJobFilterOverrideAsEstimated") };
      // The request names SetBenchmarkAsEstimatedFilters on this object and passes args in that
      // method's parameter order: three filters followed by the cost-item and account override
      // dictionaries.
      IRequest undoRequest = BusinessObjectRequestManager.CreateWorkRequest(new Job[] { mJob }, null,
          this, "SetBenchmarkAsEstimatedFilters", false /*isReversible*/, false /*trackedAsOpenRequest*/,
          false, false, null, args);

      // The work request is tied to the UID of BusinessObjectFactory.CurrentRequest, the request
      // in which the data source change is being made.
      mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, undoRequest);

      // Passing null dictionaries makes SetBenchmarkedObjectFilters write null to the override
      // column of every benchmarked object of this job, not just those that had overrides.
      SetBenchmarkAsEstimatedFilters(null, null, null, null, null);
    }

    private void ClearBenchmarkAsBuiltFilters()
    {
      // Same order as the as-estimated path: capture the as-built filters and the overrides,
      // register the replay request, then clear.
      object noArg = typeof (Filter);
      object[] args = new object[] { BenchmarkAsBuiltCostItemFilter ?? noArg, BenchmarkAsBuiltAccountFilter ?? noArg, BenchmarkAsBuiltJobFilter ?? noArg, GetBenchmarkedObjectFilters("CostItems", "BenchmarkJobFilterOverrideAsBuilt"), GetBenchmarkedObjectFilters("AccountUtilizations", "BenchmarkJobFilterOverrideAsBuilt") };
      IRequest undoRequest = BusinessObjectRequestManager.CreateWorkRequest(new Job[] { mJob }, null,
          this, "SetBenchmarkAsBuiltFilters", false /*isReversible*/, false /*trackedAsOpenRequest*/,
          false, false, null, args);

      mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, undoRequest);

      SetBenchmarkAsBuiltFilters(null, null, null, null, null);
    }

    /// <summary>
    /// Assigns through the property setters so that empty-filter normalization and the text-column
    /// updates apply, and then applies the override dictionaries to the two benchmarked object
    /// factories.
    /// </summary>
    private void SetBenchmarkAsEstimatedFilters(Filter costItemFilter, Filter accountFilter, Filter jobFilter,
        Dictionary<Guid, Filter> overrideCostItemFilters, Dictionary<Guid, Filter> overrideAccountFilters)
    {
      BenchmarkAsEstimatedCostItemFilter = costItemFilter;
      BenchmarkAsEstimatedAccountFilter = accountFilter;
      BenchmarkAsEstimatedJobFilter = jobFilter;

      SetBenchmarkedObjectFilters("CostItems", "BenchmarkJobFilterOverrideAsEstimated", overrideCostItemFilters);
      SetBenchmarkedObjectFilters("AccountUtilizations", "BenchmarkJobFilterOverrideAsEstimated", overrideAccountFilters);
    }

    private void SetBenchmarkAsBuiltFilters(Filter costItemFilter, Filter accountFilter, Filter jobFilter,
        Dictionary<Guid, Filter> overrideCostItemFilters, Dictionary<Guid, Filter> overrideAccountFilters)
    {
      BenchmarkAsBuiltCostItemFilter = costItemFilter;
      BenchmarkAsBuiltAccountFilter = accountFilter;
      BenchmarkAsBuiltJobFilter = jobFilter;

      SetBenchmarkedObjectFilters("CostItems", "BenchmarkJobFilterOverrideAsBuilt", overrideCostItemFilters);
      SetBenchmarkedObjectFilters("AccountUtilizations", "BenchmarkJobFilterOverrideAsBuilt", overrideAccountFilters);
    }

    /// <summary>
    /// Returns an empty dictionary when the job is not loaded. Otherwise it maps each of this job's
    /// objects from the named factory to its filter, skipping objects whose column image is null.
    /// Dictionary.Add throws if the factory yields the same UID twice.
    /// </summary>
    private Dictionary<Guid, Filter> GetBenchmarkedObjectFilters(string benchmarkedObjectFactoryName, string columnName)
    {
      Dictionary<Guid, Filter> filters = new Dictionary<Guid, Filter>();

      if (IsLoaded)
      {
        foreach (BusinessObject benchmarkedObject in BusinessObjectManager.Instance.GetFactory(benchmarkedObjectFactoryName).GetBusinessObjects(this))
        {
          byte[] filterImageAsBytes = benchmarkedObject.GetColumnImage(columnName);

          if (filterImageAsBytes is not null)
            filters.Add(benchmarkedObject.UID, Filter.ConstructFromImage(filterImageAsBytes));
        }
      }

      return filters;
    }

    /// <summary>
    /// A null dictionary clears the column on every object of the factory, an empty dictionary
    /// changes nothing, and a non-empty one writes only the listed UIDs. For example, replaying a
    /// snapshot that had no overrides passes an empty dictionary and leaves the already-cleared
    /// columns as they are.
    /// </summary>
    private void SetBenchmarkedObjectFilters(string benchmarkedObjectFactoryName, string columnName, Dictionary<Guid, Filter> filters)
    {
      // Nothing is written for a job that is not loaded, which matches GetBenchmarkedObjectFilters
      // returning nothing in that state.
      if (!IsLoaded)
        return;

      if (filters is not null && !filters.Any())
        return;

      BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(benchmarkedObjectFactoryName);
      ColumnInfo columnInfo = factory.GetColumnInfo(columnName);

      // All writes to the factory's objects happen inside one BatchHelper scope, which the using
      // block disposes even if a write throws.
      using (new BatchHelper(this, new BusinessObjectFactory[] { factory }))
      {
        // Keys are sorted by UID because Dictionary enumeration order is not defined, so objects
        // are updated in a repeatable order. UIDs that the factory no longer resolves are dropped
        // by the null filter.
        var benchmarkedObjects = filters is null ? factory.GetBusinessObjects(this).OfType<BusinessObject>() : filters.Keys.OrderBy(uid => uid).Select(uid => factory.GetBusinessObject(this, uid)).Where(bo => bo is not null);

        foreach (BusinessObject benchmarkedObject in benchmarkedObjects)
        {
          Filter filter = null;

          // When filters is null the lookup is skipped and filter stays null, which is how the
          // clear-all path writes null.
          filters?.TryGetValue(benchmarkedObject.UID, out filter);

          // The value is set through the column's ColumnInfo with a Filter object, rather than by
          // writing image bytes directly as the Job setters do.
          columnInfo.SetPropertyOnBusinessObject(benchmarkedObject, filter);
        }
      }
    }

    /// <summary>
    /// Axis field names come from a localized predefined list and can be up to 100 characters.
    /// </summary>
    [DatabaseColumn("BenchmarkXAxisField", DbType = SqlDbType.NVarChar, DbLength = 100, UsePredefinedValues = true, IsLocalized = true)]
    public string BenchmarkXAxisField
    {
      get { return GetColumnString("BenchmarkXAxisField"); }
      set { SetColumnValueDirect("BenchmarkXAxisField", value); }
    }

    [DatabaseColumn("BenchmarkYAxisField", DbType = SqlDbType.NVarChar, DbLength = 100, UsePredefinedValues = true, IsLocalized = true)]
    public string BenchmarkYAxisField
    {
      get { return GetColumnString("BenchmarkYAxisField"); }
      set { SetColumnValueDirect("BenchmarkYAxisField", value); }
    }

    /// <summary>
    /// The benchmark display flags that follow are separate stored bits, and setting one does not
    /// change the others.
    /// </summary>
    [DatabaseColumn("IsBenchmarkAverageWeighted", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsBenchmarkAverageWeighted
    {
      get { return GetColumnBool("IsBenchmarkAverageWeighted"); }
      set { SetColumnValueDirect("IsBenchmarkAverageWeighted", value); }
    }

    [DatabaseColumn("IsBenchmarkCostPerUnit", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsBenchmarkCostPerUnit
    {
      get { return GetColumnBool("IsBenchmarkCostPerUnit"); }
      set { SetColumnValueDirect("IsBenchmarkCostPerUnit", value); }
    }

    [DatabaseColumn("IsBenchmarkManHoursPerUnit", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsBenchmarkManHoursPerUnit
    {
      get { return GetColumnBool("IsBenchmarkManHoursPerUnit"); }
      set { SetColumnValueDirect("IsBenchmarkManHoursPerUnit", value); }
    }

    [DatabaseColumn("IsBenchmarkUnitsPerManHour", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsBenchmarkUnitsPerManHour
    {
      get { return GetColumnBool("IsBenchmarkUnitsPerManHour"); }
      set { SetColumnValueDirect("IsBenchmarkUnitsPerManHour", value); }
    }

    [DatabaseColumn("IsBenchmarkFlagStandardDeviation", DbType = SqlDbType.Bit, DbLength = 1)]
    public bool IsBenchmarkFlagStandardDeviation
    {
      get { return GetColumnBool("IsBenchmarkFlagStandardDeviation"); }
      set { SetColumnValueDirect("IsBenchmarkFlagStandardDeviation", value); }
    }

    /// <summary>
    /// Read-only inverse of IsBenchmarkFlagStandardDeviation. Unlike the other inverse pairs, it
    /// has no setter and no DatabaseColumn attribute.
    /// </summary>
    public bool IsBenchmarkFlagPercent => !IsBenchmarkFlagStandardDeviation;

    #endregion Columns
  }
}
