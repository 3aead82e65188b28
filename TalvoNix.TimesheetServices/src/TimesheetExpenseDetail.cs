using System;
using System.Data;

using TalvoNix;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.TimesheetServices
{
  /// <summary>
  /// Manages data for a TimesheetExpenseDetail.
  /// </summary>
  public class TimesheetExpenseDetail : TSObject, ICostItem
  {
    private const int NumberOfCategories = 103;

    private TimesheetExpense mTimesheetExpense;
    private CostItemProgress mCostItemProgress;
    private Timesheet mTimesheet;

    /// <summary>
    /// Construction for a new TimesheetExpenseDetail.  Created with the factory.
    /// </summary>
    protected internal TimesheetExpenseDetail() { }

    /// <summary>
    /// Construction for a new TimesheetExpenseDetail.  Created with the factory.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="factory"></param>
    protected internal TimesheetExpenseDetail(Job job, TimesheetExpenseDetailFactory factory)
      : base(job, factory)
    {
    }

    /// <summary>
    /// Init method called when this object is created.  This should be the ONLY
    /// call to add event listeners!
    /// </summary>
    protected override void Init()
    {
      // This is the only place the unit-of-measure listener is attached; Clear detaches it.
      base.UnitOfMeasureColumnUpdated += HandleUnitOfMeasureColumnUpdated;
    }

    /// <summary>
    /// Construction for a new TimesheetExpenseDetail setup with required fields.
    /// </summary>
    protected internal TimesheetExpenseDetail(Job job, TimesheetExpense expense, CostItemProgress progress,
      TimesheetExpenseDetailFactory factory)
      : base(job, factory)
    {
      TimesheetExpenseUID = expense.UID;
      CostItemProgressUID = progress.UID;
      TimesheetUID = progress.Timesheet.UID;
      // At this point CostItemProgressUID is already set, so CostItemProgress resolves through the
      // factory lookup.
      IsBillable = CostItemProgress != null && CostItemProgress.IsTimeExpensesItem;
      SetUnitOfMeasure();
    }

    /// <summary>
    /// Construction for an expense detail.  These are loaded from the
    /// database with the factory.
    /// </summary>
    protected internal TimesheetExpenseDetail(Job job, object[] columnValues, TimesheetExpenseDetailFactory factory)
      : base(job, columnValues, factory)
    {
    }

    #region Object Methods

    /// <summary>
    /// Cleanup this object before it is discarded.
    /// </summary>
    protected override void Dispose()
    {
      Clear();
      base.Dispose();
    }

    /// <summary>
    /// Clean up all references to objects so we don't have chained memory problems.
    /// </summary>
    protected override void Clear()
    {
      // remove event listeners before cleanup
      UnitOfMeasureColumnUpdated -= HandleUnitOfMeasureColumnUpdated;

      // call this last after other cleanups have been done
      mTimesheetExpense = null;
      mCostItemProgress = null;
      mTimesheet = null;

      mImmediateCosts = null;
      mSummarizedCosts = null;

      mColumnCostValues = null;
    }

    #endregion

    /// <summary>
    /// Return the system type of the dialog that is used to view and edit this object.
    /// </summary>
    public override Type GetRecordDialogType()
    {
      return null;
    }

    /// <summary>
    /// Determine if a column is ReadOnly.
    /// </summary>
    /// <param name="columnName">Name of the column to check.</param>
    /// <param name="inputSource">Who is asking for whether the column is readOnly (important because it allows for different override permissions for different users).</param>
    /// <returns>true if the column is readOnly, false if the column can be edited.</returns>
    public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
    {
      // get the base flag
      bool flag = base.IsColumnReadOnly(columnName, inputSource);

      // if base says it is editable with this InputSource, check our regular rules
      if (!flag)
      {
        // disable editing when timesheet is no longer pending
        if (TimesheetExpense != null && TimesheetExpense.Timesheet != null && !TimesheetExpense.Timesheet.IsPending)
          flag = true;
      }

      return flag;
    }

    double[] mColumnCostValues;
    static int[] mCostValueColumnIndices;
    protected override void CacheValues()
    {
      // The column indices are static and filled once, so every instance shares them. The factory
      // must define a "_CostValue@n" column for each n from 0 to NumberOfCategories - 1, or the
      // cast fails.
      if (mCostValueColumnIndices == null)
      {
        // this gets called lots of times during calculations.  Storing the index values in the cost table increases performance.
        mCostValueColumnIndices = new int[NumberOfCategories];
        for (int i = 0; i < NumberOfCategories; i++)
          mCostValueColumnIndices[i] = (int)mFactory.mColumnValueIndices["_CostValue@" + i.ToString()];
      }

      if (mColumnCostValues == null)
        mColumnCostValues = CostCategoryManager.CreateCostsArray();

      // Copy each stored cost column into the working array; GetCostValue and SetCostValue read
      // and write only this array.
      for (int i = 0; i < NumberOfCategories; i++)
        mColumnCostValues[i] = GetColumnDouble(mCostValueColumnIndices[i]);
    }

    /// <summary>
    /// Write back only the categories whose cached value differs from the column, so only changed
    /// columns are marked dirty.
    /// </summary>
    protected override void StoreCachedValues()
    {
      for (int i = 0; i < NumberOfCategories; i++)
      {
        if (mColumnCostValues[i] != GetColumnDouble(mCostValueColumnIndices[i]))
        {
          mCurrentColumnValues[mCostValueColumnIndices[i]] = mColumnCostValues[i];
          SetDirty(mCostValueColumnIndices[i]);
        }
      }
    }

    /// <summary>
    /// Determine which UserDataCache should be used for this business object.
    /// Return true to use the current user data cache, false to use the job data cache.
    /// </summary>
    public override bool UseSnapshots
    {
      get { return true; }
    }

    /// <summary>
    /// Method called when a new business object is created, or when values replaced by database.
    /// </summary>
    protected override void SetDefaultValues()
    {
      SetColumnValueDirect("UnitOfMeasureUID", UnitOfMeasureFactory.GetFactory().GetEachUM(mJob).UID);
      SetColumnValueDirect("AlternateUnitOfMeasureUID", UnitOfMeasureUID);

      SetColumnValueDirect("Quantity", CreateViewDependentValue("Quantity", 1.0, ViewDependentValueType.Stored));
      IsBillable = false;
      IgnoreAccrual = false;

      base.SetDefaultValues();
    }

    /// <summary>
    /// Delete this object
    /// </summary>
    /// <param name="caller">Who asked for the object to be deleted.</param>
    protected override object[] DeleteEx(object caller)
    {
      // Registering the deletion with the owning timesheet lets it be saved with the timesheet's
      // other changes.
      TimesheetFactory.GetFactory().AddDirtyChild(Timesheet, this);
      // The parent expense is passed to PostDelete, because the relation may no longer resolve
      // once this object is deleted.
      return new object[] { TimesheetExpense };
    }

    /// <summary>
    /// Method called after the object has been deleted.
    /// </summary>
    /// <param name="caller">Who asked for the object to be deleted.</param>
    /// <param name="args">Any objects returned from the Delete call.</param>
    protected override void PostDelete(object caller, object[] args)
    {
      TimesheetExpense expense = args[0] as TimesheetExpense;
      // An expense that was deleted as well is skipped, so no deleted object is marked for
      // recalculation.
      if (expense != null && !expense.IsDeleted)
      {
        TimesheetExpenseFactory.GetFactory().SetExpenseDirty(expense);
      }
    }

    #region Column Accessors

    /// <summary>
    /// ForeignKey to Timesheet.
    /// </summary>
    [DatabaseColumn("TimesheetUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.TimesheetServices.TimesheetFactory", IsOwner = true)]
    public Guid TimesheetUID
    {
      get { return GetColumnGuid("TimesheetUID"); }
      set
      {
        // Changing a foreign key drops the cached related object, so the next read looks it up
        // again by the new UID.
        mTimesheet = null;
        SetColumnValueDirect("TimesheetUID", ConvertGuid(value));
      }
    }

    /// <summary>
    /// Get the Timesheet owning this TimesheetExpenseDetail.
    /// </summary>
    public Timesheet Timesheet
    {
      get
      {
        mTimesheet = (Timesheet)GetCachedTSObject(TimesheetFactory.GetFactory(), mTimesheet, TimesheetUID);
        return mTimesheet;
      }
    }

    /// <summary>
    /// ForeignKey to TimesheetExpense.
    /// </summary>
    [DatabaseColumn("TimesheetExpenseUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.TimesheetServices.TimesheetExpenseFactory", IsMainRelation = true)]
    public Guid TimesheetExpenseUID
    {
      get { return GetColumnGuid("TimesheetExpenseUID"); }
      set
      {
        mTimesheetExpense = null;
        SetColumnValueDirect("TimesheetExpenseUID", ConvertGuid(value));
      }
    }

    /// <summary>
    /// ForeignKey to CostItemProgress.
    /// </summary>
    [DatabaseColumn("CostItemProgressUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.TimesheetServices.CostItemProgressFactory", IsOwner = true)]
    public Guid CostItemProgressUID
    {
      get { return GetColumnGuid("CostItemProgressUID"); }
      set
      {
        mCostItemProgress = null;
        SetColumnValueDirect("CostItemProgressUID", ConvertGuid(value));
      }
    }

    /// <summary>
    /// The quantity for this TimesheetExpenseDetail in the primary unit of measure.
    /// </summary>
    [DatabaseColumn("Quantity", SqlDbType.Float, 8, HumanReadableIndex = 7,
      DecimalPrecision = DecimalPrecision.Two)]
    [ViewDependentColumn("Quantity", ViewDependency.UnitOfMeasure)]
    public Quantity Quantity
    {
      get { return GetColumnQuantity("Quantity"); }
      set
      {
        try
        {
          // Both factories are held in a batch so the detail and its expense are updated together;
          // the finally block always closes them in the reverse order.
          mFactory.BeginBatchOperation(mJob);
          TimesheetExpenseFactory.GetFactory().BeginBatchOperation(mJob);

          // Read the quantity before and after the write so the old-to-new ratio can rescale the
          // existing costs; the stored value is compared, not the displayed one.
          double originalQuantity = Quantity.StoredValue;
          SetColumnValueDirect("Quantity", value);
          double newQuantity = Quantity.StoredValue;

          TimesheetExpense expense = TimesheetExpense;
          // Going from zero to a non-zero quantity cannot be rescaled from zero costs, so resource
          // expenses rebuild their costs from the resource rates instead.
          if (originalQuantity == 0 && newQuantity != 0
              && expense.IsResourceExpense && expense.Resource != null)
          {
            SetCosts();
          }
          else
          {
            // A quantity of zero on a non-resource expense leaves the category costs as they are
            // and only asks the expense to recalculate.
            if (newQuantity == 0 && (!expense.IsResourceExpense || expense.Resource == null))
            {
              RequestRecalculation();
            }
            else
            {
              // Scale every category by new/old, e.g. quantity 4 to 6 gives factor 1.5 and a cost
              // of 200 becomes 300. Dividing by a zero original quantity falls back to a factor of
              // 1 through GetGoodValue.
              double factor = GetGoodValue(newQuantity / originalQuantity, 1);
              foreach (CostCategory costCategory in CostCategoryManager.CostCategories)
              {
                SetCostValue(costCategory.Index, GetCostValue(costCategory.Index) * factor);
              }
              RequestRecalculation();
            }
          }
        }
        finally
        {
          TimesheetExpenseFactory.GetFactory().EndBatchOperation(mJob);
          mFactory.EndBatchOperation(mJob);
        }
      }
    }

    /// <summary>
    /// The UID to the unit of measure for this TimesheetExpenseDetail.
    /// </summary>
    [DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 8,
      FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory",
      IsNullAllowed = false, EnablingProperty = "IsUnitOfMeasureUIDEnabled",
      IsUnitOfMeasureColumn = true)]
    public override Guid UnitOfMeasureUID
    {
      get { return GetColumnGuid("UnitOfMeasureUID"); }
      set
      {
        try
        {
          mFactory.BeginBatchOperation(mJob);
          TimesheetExpenseFactory.GetFactory().BeginBatchOperation(mJob);

          // The third argument makes the call report whether the value actually changed, so an
          // ad-hoc expense is updated only on a real change.
          if (SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value), true))
          {
            // unit of measure was actually changed (not just set to the current value);
            // also update the unit of measure on the TimesheetExpense (if it is an ad-hoc expense)
            TimesheetExpense expense = TimesheetExpense;
            if (expense != null && expense.IsAdHocExpense)
              expense.SetUnitOfMeasureColumnValue(UnitOfMeasureUID);
          }
        }
        finally
        {
          TimesheetExpenseFactory.GetFactory().EndBatchOperation(mJob);
          mFactory.EndBatchOperation(mJob);
        }
      }
    }

    /// <summary>
    /// The UID to the alternate unit of measure for this TimesheetExpenseDetail.
    /// </summary>
    [DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
    public override Guid AlternateUnitOfMeasureUID
    {
      get { return GetColumnGuid("AlternateUnitOfMeasureUID"); }
      set { SetColumnValueDirect("AlternateUnitOfMeasureUID", ConvertGuid(value)); }
    }

    public override bool IsUnitOfMeasureUIDEnabled
    {
      // The unit can be edited only for ad-hoc expenses, and then only when the base class also
      // allows it.
      get { return base.IsUnitOfMeasureUIDEnabled && TimesheetExpense != null && TimesheetExpense.IsAdHocExpense; }
    }

    /// <summary>
    /// Unit Cost.
    /// </summary>
    [DatabaseColumn("UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 9, IsReadOnly = true,
      DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("UnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
    public UnitQuantity UnitCost
    {
      get { return GetColumnUnitQuantity("UnitCost"); }
      set { SetColumnValueDirect("UnitCost", value); }
    }

    /// <summary>
    /// Total Cost.
    /// </summary>
    [DatabaseColumn("TotalCost", SqlDbType.Float, 8, HumanReadableIndex = 10, IsReadOnly = true,
      DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("TotalCost", ViewDependency.Currency)]
    public double TotalCost
    {
      get { return GetColumnDouble("TotalCost"); }
      set
      {
        // Skips near-equal writes, with the same 1e-08 tolerance used for the cost values.
        if (Math.Abs(TotalCost - value) >= 1e-08)
          SetColumnValueDirect("TotalCost", value);
      }
    }

    /// <summary>
    /// Is this work order item billable for calculating customer invoices?
    /// </summary>
    [DatabaseColumn("IsBillable", SqlDbType.Bit, 1, HumanReadableIndex = 7.5f)]
    public bool IsBillable
    {
      get { return GetColumnBool("IsBillable"); }
      set { SetColumnValueDirect("IsBillable", value); }
    }

    /// <summary>
    /// Ignore for accrual only detail.
    /// </summary>
    [DatabaseColumn("IgnoreAccrual", SqlDbType.Bit, 1, HumanReadableIndex = 7.5f)]
    public bool IgnoreAccrual
    {
      get { return GetColumnBool("IgnoreAccrual"); }
      set { SetColumnValueDirect("IgnoreAccrual", value); }
    }

    /// <summary>
    /// Get the specified cost value.
    /// </summary>
    [DatabaseColumn("_CostValue@", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency,
      NumberOfIndices = NumberOfCategories)]
    [ViewDependentColumn("_CostValue@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
    public double GetCostValue(int index)
    {
      return mColumnCostValues[index];
    }

    /// <summary>
    /// Set the specified cost value.
    /// </summary>
    public void SetCostValue(int index, double value)
    {
      // Changes smaller than 1e-08 are ignored, so rounding noise does not mark the object dirty.
      if (Math.Abs(mColumnCostValues[index] - value) >= 1e-08)
      {
        mIsDirty = true;
        mColumnCostValues[index] = value;
      }
    }

    public void SetCostAmount(int categoryIndex, double value, bool isUnitCost)
    {
      try
      {
        mFactory.BeginBatchOperation(mJob);
        TimesheetExpenseFactory.GetFactory().BeginBatchOperation(mJob);
        BeginEdit();

        // A unit cost is turned into a total by multiplying it by the stored quantity, e.g. a unit
        // cost of 12.5 with a quantity of 8 stores 100.
        if (isUnitCost)
          value = GetStoredUnitCostValue(value) * Quantity.StoredValue;
        else
          value = GetStoredTotalCostValue(value);

        CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);
        CostCategory other = category.Other;
        // When the category has an Other category, the value moves there, and this category and
        // all of its descendants are zeroed, so no amount is counted twice.
        if (other != null)
        {
          // value does not belong in this category: put into other and clear this category
          SetCostValue(categoryIndex, 0);
          ClearChildCosts(category);
          SetCostValue(other.Index, value);
        }
        else
        {
          // value belongs in this category, set it
          SetCostValue(categoryIndex, value);
        }

        EndEdit();
        RequestRecalculation();
      }
      finally
      {
        TimesheetExpenseFactory.GetFactory().EndBatchOperation(mJob);
        mFactory.EndBatchOperation(mJob);
      }
    }

    public UnitQuantity GetUnitCost(int index)
    {
      return GetGoodValue(GetCostValue(index) / Quantity);
    }

    public double GetTotalCost(int index)
    {
      return GetCostValue(index);
    }

    /// <summary>
    /// Recursively zeros every descendant of the parent category, leaving the parent itself alone.
    /// </summary>
    private void ClearChildCosts(CostCategory parent)
    {
      foreach (CostCategory category in parent.Children)
      {
        SetCostValue(category.Index, 0);
        ClearChildCosts(category);
      }
    }
    #endregion

    #region Calculation

    double[] mImmediateCosts;
    double[] mSummarizedCosts;
    /// <summary>
    /// Rolls the per-category costs up through the category tree and writes the summarized totals
    /// back, so parent categories hold the sum of their children.
    /// </summary>
    private void SummarizeCosts()
    {
      if (mImmediateCosts == null)
        mImmediateCosts = CostCategoryManager.CreateCostsArray();

      if (mSummarizedCosts == null)
        mSummarizedCosts = CostCategoryManager.CreateCostsArray();

      // Copy first so that Summarize reads the immediate values while the summarized array is
      // being filled.
      for (int i = 0; i < mImmediateCosts.Length; i++)
        mImmediateCosts[i] = GetCostValue(i);

      CostCategoryManager.Summarize(mImmediateCosts, mSummarizedCosts);

      for (int i = 0; i < mSummarizedCosts.Length; i++)
        SetCostValue(i, mSummarizedCosts[i]);
    }

    /// <summary>
    /// Cost item and account expenses use the planned unit of CostItemProgress, and other expenses
    /// use the expense's own unit. When neither can be found, "each" is the fallback, so a unit is
    /// always set.
    /// </summary>
    internal void SetUnitOfMeasure()
    {
      UnitOfMeasure um = null;
      if (TimesheetExpense.IsCostItemOrAccountExpense && CostItemProgress != null)
        um = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, CostItemProgress.PlannedUM);
      else
        um = TimesheetExpense.UnitOfMeasure;

      if (um == null)
        um = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob);

      SetUnitOfMeasureColumnValue(um.UID);
    }

    /// <summary>
    /// Take the cost item, and tabify it into the daily TimesheetExpenseDetail Costs 
    /// for the day the expense happened.
    /// </summary>
    private void SetCosts()
    {
      // Non-resource expenses, and resources that are missing, get all categories set to zero
      // rather than keeping the old costs.
      Resource resource = TimesheetExpense.IsResourceExpense ? TimesheetExpense.Resource : null;
      if (resource != null)
      {
        foreach (CostCategory category in CostCategoryManager.CostCategories)
        {
          // Each category cost is the resource's displayed unit cost for one unit times the
          // displayed quantity, converted back to a stored total.
          double costValue = resource.GetDisplayedUnitCostValue(resource.GetUnitCost(1, category.Index)) * Quantity.DisplayValue;
          costValue = resource.GetStoredTotalCostValue(costValue);
          SetCostValue(category.Index, costValue);
        }
      }
      else
      {
        foreach (CostCategory category in CostCategoryManager.CostCategories)
        {
          SetCostValue(category.Index, 0);
        }
      }
      RequestRecalculation();      
    }

    /// <summary>
    /// Category 0 serves as the overall total once the costs are summarized; the unit cost is the
    /// total divided by the quantity, guarded by GetGoodValue against a zero quantity.
    /// </summary>
    internal void UpdateCosts()
    {
      SummarizeCosts();
      TotalCost = GetCostValue(0);
      UnitCost = GetGoodValue(TotalCost / Quantity);
    }

    internal void RequestRecalculation()
    {
      TimesheetExpenseFactory.GetFactory().SetExpenseDirty(TimesheetExpense);
    }

    #endregion

    #region Relations & Validation

    /// <summary>
    /// Get TimesheetExpense associated with this TimesheetExpenseDetail.
    /// </summary>
    public TimesheetExpense TimesheetExpense
    {
      get
      {
        mTimesheetExpense = (TimesheetExpense)GetCachedTSObject(TimesheetExpenseFactory.GetFactory(), mTimesheetExpense, TimesheetExpenseUID);
        return mTimesheetExpense;
      }
    }

    /// <summary>
    /// Get the CostItemProgress associated with this TimesheetExpenseDetail.
    /// </summary>
    public CostItemProgress CostItemProgress
    {
      get
      {
        mCostItemProgress = (CostItemProgress)GetCachedTSObject(CostItemProgressFactory.GetFactory(), mCostItemProgress, CostItemProgressUID);
        return mCostItemProgress;
      }
    }

    /// <summary>
    /// Get the child PublishedCostItem linked to this CostItemProgress.
    /// </summary>
    public PublishedCostItem PublishedCostItem
    {
      get
      {
        PublishedCostItem publishedCostItem = null;

        CostItemProgress item = CostItemProgress;
        if (item != null)
        {
          // Match the published item by phase code first and then by job code; the first match
          // wins, and null is returned when nothing matches.
          foreach (PublishedCostItem pubItem in PublishedCostItemFactory.GetFactory().GetBusinessObjects(CostItemProgress.JobAttachedTo, "PhaseCode", item.PhaseCode))
          {
            if (object.Equals(item.JobCode, pubItem.PublishedJobCode))
            {
              publishedCostItem = pubItem;
              break;
            }
          }
        }

        return publishedCostItem;
      }
    }

    public string ItemCodeDescription
    {
      get
      {
        CostItemProgress item = CostItemProgress;
        if (item != null)
          return string.Format("{0}  {1}", item.PhaseCode, item.Description);
        return string.Empty;
      }
    }

    /// <summary>
    /// Get JobCode of CostItemProgress associated with this TimesheetExpenseDetail.
    /// </summary>
    [DatabaseColumn("JobCode", SqlDbType.NVarChar, 200, IsDatabaseColumn = false, HumanReadableIndex = 1)]
    public string JobCode
    {
      get
      {
        CostItemProgress item = CostItemProgress;
        if (item == null)
          return null;

        return item.JobCode;
      }
    }

    /// <summary>
    /// Get PhaseCode of CostItemProgress associated with this TimesheetExpenseDetail.
    /// </summary>
    [DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, HumanReadableIndex = 2)]
    public string PhaseCode
    {
      get
      {
        CostItemProgress item = CostItemProgress;
        if (item == null)
          return null;

        return item.PhaseCode;
      }
    }

    /// <summary>
    /// Get Description of CostItemProgress associated with this TimesheetExpenseDetail.
    /// </summary>
    [DatabaseColumn("Description", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, HumanReadableIndex = 3)]
    public string Description
    {
      get
      {
        CostItemProgress item = CostItemProgress;
        if (item == null)
          return null;

        return item.Description;
      }
    }

    /// <summary>
    /// Scheduled date to do item.
    /// </summary>
    [DatabaseColumn("StartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 4,
      IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
    public DateTime StartDate
    {
      get
      {
        PublishedCostItem item = PublishedCostItem;
        if (item != null)
          return item.StartDate;
        return DataAccessManager.EmptyDateTime;
      }
    }

    /// <summary>
    /// Scheduled date to do item.
    /// </summary>
    [DatabaseColumn("EarlyStartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 5,
      IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
    public DateTime EarlyStartDate
    {
      get
      {
        PublishedCostItem item = PublishedCostItem;
        if (item != null)
          return item.EarlyStartDate;
        return DataAccessManager.EmptyDateTime;
      }
    }

    /// <summary>
    /// Scheduled date to do item.
    /// </summary>
    [DatabaseColumn("LateStartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 6,
      IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
    public DateTime LateStartDate
    {
      get
      {
        PublishedCostItem item = PublishedCostItem;
        if (item != null)
          return item.LateStartDate;
        return DataAccessManager.EmptyDateTime;
      }
    }

    /// <summary>
    /// Actual date item started.
    /// </summary>
    [DatabaseColumn("ActualStartDate", SqlDbType.DateTime, 8, HumanReadableIndex = 7,
      IsReadOnly = true, UseDateTimeEditor = true, IsDateOnly = true, IsDatabaseColumn = false)]
    public DateTime ActualStartDate
    {
      get
      {
        PublishedCostItem item = PublishedCostItem;
        if (item != null)
          return item.ActualStartDate;
        return DataAccessManager.EmptyDateTime;
      }
    }

    /// <summary>
    /// Check to see if this detail is empty (has no progress or cost).
    /// </summary>
    [DatabaseColumn("IsEmpty", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
    public bool IsEmpty
    {
      get
      {
        CostItemProgress progress = CostItemProgress;
        return progress == null || progress.IsEmpty;
      }
    }

    /// <summary>
    /// The currency comes from the parent expense. CurrencyUID reads and writes the expense's
    /// value, and it is empty when there is no expense.
    /// </summary>
    public override BusinessObject DefaultCurrencyProvider
    {
      get { return TimesheetExpense; }
    }

    /// <summary>
    /// Foreign key to Currency.
    /// </summary>
    [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
        IsDatabaseColumn = false, HumanReadableIndex = 100, IsCurrencyColumn = true)]
    public override Guid CurrencyUID
    {
      get
      {
        TimesheetExpense expense = TimesheetExpense;
        if (expense == null)
          return Guid.Empty;
        return expense.CurrencyUID;
      }
      set
      {
        TimesheetExpense expense = TimesheetExpense;
        if (expense != null)
          expense.CurrencyUID = value;
      }
    }

    public override bool IsOkToAskWhenChangingCurrency
    {
      get
      {
        TimesheetExpense expense = TimesheetExpense;
        return expense != null && expense.IsOkToAskWhenChangingCurrency;
      }
    }

    protected override bool IsCorrectCurrencyProvider(ColumnInfo info, BusinessObject currencyProvider)
    {
      return currencyProvider == this || currencyProvider == TimesheetExpense;
    }

    protected override void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
    {
      base.ConvertCurrencyDependentColumnValues(currencyProvider, factor);
      // A recalculation is requested only when this object is the currency provider, not when the
      // change comes through the expense.
      if (currencyProvider == this)
        RequestRecalculation();
    }

    #endregion

    public override bool CanBeSaved
    {
      // Details with no progress or cost are never saved.
      get { return base.CanBeSaved && !IsEmpty; }
    }

    public bool CanBeDownloaded
    {
      // Download needs both progress and a non-zero total cost.
      get { return !IsEmpty && TotalCost != 0; }
    }

    #region ICostItem Members

    // Maintained for compatibility with calculator
    public int GetNumberOfScales()
    {
      return 0;
    }

    public void SetUnitCost(int scale, int costCategoryIndex, double newCost)
    {
    }

    public void SetDisplayedUnitCost(int scale, int costCategoryIndex, double newCost)
    {
    }

    public void SetTotalCost(int scale, int costCategoryIndex, double newCost)
    {
    }

    #endregion

    #region Event Processing

    private void HandleUnitOfMeasureColumnUpdated(object sender, ViewColumnUpdatedEventArgs e)
    {
      // Only a real conversion of the unit of measure (a positive factor that is not 1 and not
      // NaN) triggers a recalculation; refresh-only updates and identity factors do not.
      if (!e.RefreshOnly && !double.IsNaN(e.Factor) && e.Factor > 0 && e.Factor != 1.0)
        RequestRecalculation();
    }

    public override void UpdateSecurityFields(string userName, DateTime time)
    {
      Timesheet timesheet = Timesheet;
      if (timesheet != null)
        timesheet.UpdateSecurityFields(userName, time);
    }

    #endregion

    /// <summary>
    /// Helper method to get the TSObject from an existing reference or to look it up!
    /// </summary>
    /// <param name="factory">The factory to look up the object.</param>
    /// <param name="existingObject">The object we already have.</param>
    /// <param name="uid">The uid of the object we would like to load.</param>
    /// <returns>The object at the uid if it the object is null.  If the object is non-zero it will return that.</returns>
    public TSObject GetCachedTSObject(TSFactory factory, TSObject existingObject, Guid uid)
    {
      TSObject result = existingObject;
      Guid emptyUID = Guid.Empty;
      // The empty UID returns the existing reference unchanged, and no lookup is made. A deleted
      // object always comes back as null, so callers need a null check.
      if (!emptyUID.Equals(uid) && result == null)
        result = (TSObject)factory.GetBusinessObject(mJob, uid);
      if (result != null && result.IsDeleted)
        result = null;
      return result;
    }

    public double[] GetDisplayedTotalCosts(int scale)
    {
      // Works on a clone so the conversion to displayed values never changes the cached stored
      // costs. The scale argument is not used.
      double[] totalCosts = (double[])mColumnCostValues.Clone();
      for (int i = 0; i < totalCosts.Length; i++)
      {
        totalCosts[i] = GetDisplayedTotalCostValue(totalCosts[i]);
      }
      return totalCosts;
    }

    public double[] GetDisplayedUnitCosts(int scale)
    {
      double[] unitCosts = CostCategoryManager.CreateCostsArray();
      for (int i = 0; i < NumberOfCategories; i++)
      {
        // Unit costs are derived from total divided by quantity for each category, not stored.
        unitCosts[i] = GetDisplayedUnitCostValue(GetUnitCost(i));
      }
      return unitCosts;
    }
  }
}
