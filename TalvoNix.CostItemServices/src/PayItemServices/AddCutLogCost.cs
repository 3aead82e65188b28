/*
 * Records, for one add-cut log entry, the cost before and after a change: direct cost, indirect
 * cost and profit in charge and billing forms, plus eight groups of eleven indexed totals. The
 * factory builds a record from two ChangeInfo snapshots through a CreateCommand, and the
 * constructor scales every old value by a factor taken from the old snapshot while copying new
 * values unchanged. Indexed totals live in columns named like "_JobOldTotalCost@3". Init builds
 * those names once into static arrays that all instances share, and the constructor, the accessors
 * and the summarizing code all look columns up through them. When a job is upgraded, the factory
 * writes into slot 0 of each group the sum of slots 1 to 10 wherever slot 0 is zero, and
 * UpgradeData adds one cost row per add-cut log row for older data.
 */
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using System;
using System.Data;

namespace TalvoNix.PayItemServices
{
  // adding and cutting log costs
  public class AddCutLogCost : BusinessObject
  {
    // column names of the indexed cost columns
    internal static string[] mJobOldTotalCostColumnNames;
    /// <summary>
    /// Each array holds eleven column names, where entry i is the group prefix followed by i, for
    /// example "_JobNewTotalCost@0" to "_JobNewTotalCost@10". The arrays are static, so every
    /// instance shares them, and they stay null until Init fills them.
    /// </summary>
    internal static string[] mJobNewTotalCostColumnNames;
    internal static string[] mJobOldTotalCostBillingColumnNames;
    internal static string[] mJobNewTotalCostBillingColumnNames;
    internal static string[] mCostItemOldChargeRateTotalCostColumnNames;
    internal static string[] mCostItemNewChargeRateTotalCostColumnNames;
    internal static string[] mCostItemOldBillingRateTotalCostColumnNames;
    internal static string[] mCostItemNewBillingRateTotalCostColumnNames;

    // adding and cutting log that this cost is for
    private AddCutLog mAddAddCutLog;

    /// <summary>
    /// Creates a new <see cref="AddCutLogCost"/> object.
    /// </summary>
    protected internal AddCutLogCost()
      : base()
      { }

    /// <summary>
    /// Creates a new <see cref="AddCutLogCost"/> object.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="columnValues"></param>
    protected internal AddCutLogCost(
      Job job,
      object[] columnValues,
      AddCutLogCostFactory factory)
      : base(
      job,
      columnValues,
      factory)
      { }

    /// <summary>
    /// Builds a new record from snapshots taken before and after a change. Only the old values are
    /// multiplied by the factor; the new values are stored exactly as given. For example, if
    /// oldInfo.mDirectCost is 200 and the factor is 0.5, OldDirectCost becomes 100, while
    /// NewDirectCost copies newInfo.mDirectCost unchanged.
    /// </summary>
    protected internal AddCutLogCost(
      Job job,
      AddCutLog addCutLog,
      AddCutLogFactory.ChangeInfo oldInfo,
      AddCutLogFactory.ChangeInfo newInfo,
      AddCutLogCostFactory factory)
      : base(
        job,
        factory)
    {
      // calculate factor
      double _factor = oldInfo.GetFactor(mJob);

      // set references
      SetColumnValueDirect("AddCutLogUID", addCutLog.UID);

      // set global cost info
      SetColumnValueDirect("OldDirectCost", oldInfo.mDirectCost * _factor);
      // Each Old/New pair is written from the same field of the two snapshots, so that the old and
      // new columns of a pair can be compared directly.
      SetColumnValueDirect("NewDirectCost", newInfo.mDirectCost);
      SetColumnValueDirect("OldIndirectCost", oldInfo.mIndirectCost * _factor);
      SetColumnValueDirect("NewIndirectCost", newInfo.mIndirectCost);
      SetColumnValueDirect("OldProfit", oldInfo.mMarkup * _factor);
      SetColumnValueDirect("NewProfit", newInfo.mMarkup);
      SetColumnValueDirect("OldDirectCostBilling", oldInfo.mDirectCostBilling * _factor);
      SetColumnValueDirect("NewDirectCostBilling", newInfo.mDirectCostBilling);
      SetColumnValueDirect("OldIndirectCostBilling", oldInfo.mIndirectCostBilling * _factor);
      SetColumnValueDirect("NewIndirectCostBilling", newInfo.mIndirectCostBilling);
      SetColumnValueDirect("OldProfitBilling", oldInfo.mMarkupBilling * _factor);
      SetColumnValueDirect("NewProfitBilling", newInfo.mMarkupBilling);

      // set indexed cost info
      for (int i = 0; i < 11; i++)
      {
        // The loop indexes the static name arrays, so Init must have filled them before this runs;
        // a null array would throw here. Each ChangeInfo cost array must hold at least eleven
        // entries.
        SetColumnValueDirect(mJobOldTotalCostColumnNames[i], oldInfo.mJobChargeRateCosts[i] * _factor);
        SetColumnValueDirect(mJobNewTotalCostColumnNames[i], newInfo.mJobChargeRateCosts[i]);
        SetColumnValueDirect(mJobOldTotalCostBillingColumnNames[i], oldInfo.mJobBillingRateCosts[i] * _factor);
        SetColumnValueDirect(mJobNewTotalCostBillingColumnNames[i], newInfo.mJobBillingRateCosts[i]);
        SetColumnValueDirect(mCostItemOldChargeRateTotalCostColumnNames[i], oldInfo.mCostItemChargeRateCosts[i] * _factor);
        SetColumnValueDirect(mCostItemNewChargeRateTotalCostColumnNames[i], newInfo.mCostItemChargeRateCosts[i]);
        SetColumnValueDirect(mCostItemOldBillingRateTotalCostColumnNames[i], oldInfo.mCostItemBillingRateCosts[i] * _factor);
        SetColumnValueDirect(mCostItemNewBillingRateTotalCostColumnNames[i], newInfo.mCostItemBillingRateCosts[i]);
      }
    }

    /// <summary>
    /// Fills the shared column-name arrays the first time any instance initializes. Only the first
    /// array is tested for null because all eight are created and filled together in this block.
    /// </summary>
    protected override void Init()
    {
      base.Init();

      // initialize the static column name members
      if (mJobOldTotalCostColumnNames == null)
      {
        // Eleven matches the loop bounds in the constructor and in the summarizer, and
        // NumberOfIndices = 11 on the column attributes.
        mJobOldTotalCostColumnNames = new string[11];
        mJobNewTotalCostColumnNames = new string[11];
        mJobOldTotalCostBillingColumnNames = new string[11];
        mJobNewTotalCostBillingColumnNames = new string[11];
        mCostItemOldChargeRateTotalCostColumnNames = new string[11];
        mCostItemNewChargeRateTotalCostColumnNames = new string[11];
        mCostItemOldBillingRateTotalCostColumnNames = new string[11];
        mCostItemNewBillingRateTotalCostColumnNames = new string[11];

        for (int i = 0; i < 11; i++)
        {
          // string.Format appends the index to the prefix, so i = 7 gives "_JobOldTotalCost@7".
          // This must match the "_JobOldTotalCost@" prefix declared on the accessor's column
          // attribute.
          mJobOldTotalCostColumnNames[i] = string.Format("_JobOldTotalCost@{0}", i);
          mJobNewTotalCostColumnNames[i] = string.Format("_JobNewTotalCost@{0}", i);
          mJobOldTotalCostBillingColumnNames[i] = string.Format("_JobOldTotalCostBilling@{0}", i);
          mJobNewTotalCostBillingColumnNames[i] = string.Format("_JobNewTotalCostBilling@{0}", i);
          mCostItemOldChargeRateTotalCostColumnNames[i] = string.Format("_CostItemOldChargeRateTotalCost@{0}", i);
          mCostItemNewChargeRateTotalCostColumnNames[i] = string.Format("_CostItemNewChargeRateTotalCost@{0}", i);
          mCostItemOldBillingRateTotalCostColumnNames[i] = string.Format("_CostItemOldBillingRateTotalCost@{0}", i);
          mCostItemNewBillingRateTotalCostColumnNames[i] = string.Format("_CostItemNewBillingRateTotalCost@{0}", i);
        }
      }
    }

    protected override void Dispose()
    {
      // Drops the cached log reference before the base class tears down the record.
      mAddAddCutLog = null;
      base.Dispose();
    }

    /// <summary>
    /// No record dialog type is provided for this business object.
    /// </summary>
    public override Type GetRecordDialogType()
    {
      return null;
    }


    // methods to get class properties of this object
    public AddCutLog AddCutLog
    {
      get
      {
        // Re-fetches the cached log when there is none yet, when the stored AddCutLogUID no longer
        // matches it, or when the cached log has been deleted.
        if (mAddAddCutLog == null
        || !mAddAddCutLog.UID.Equals(AddCutLogUID)
        || mAddAddCutLog.IsDeleted)
        {
          // With an empty AddCutLogUID no lookup is made, and the getter returns whatever is
          // cached, which can be null.
          if (!Guid.Empty.Equals(AddCutLogUID))
            mAddAddCutLog = AddCutLogFactory.GetFactory().GetAddCutLog(mJob, AddCutLogUID);
        }

        return mAddAddCutLog;
      }
    }

    // for Cost Summary
    [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsNullAllowed = false, EnablingProperty = "IsCurrencyUIDEnabled", IsCurrencyColumn = true, IsReadOnly = true)]
    public override Guid CurrencyUID
    {
      get
      {
        // The currency is taken from the owning log rather than stored, which the attribute's
        // IsDatabaseColumn = false reflects. If AddCutLog returns null, this line throws.
        return AddCutLog.CurrencyUID;
      }
    }

    public override BusinessObject DefaultCurrencyProvider
    {
      get
      {
        // The owning log also supplies currency defaults, which keeps this record consistent with
        // CurrencyUID.
        return AddCutLog;
      }
    }




    // AddCutLogUID
    [DatabaseColumn("AddCutLogUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.AddCutLogFactory", IsOwner = true, IsUnique = true)]
    public Guid AddCutLogUID
    {
      get
      {
        return GetColumnGuid("AddCutLogUID");
      }
      set
      {
        // ConvertGuid normalizes the value before it is written straight into the column. The
        // attribute marks this column as the owner link and as unique, which gives one cost record
        // per log.
        SetColumnValueDirect("AddCutLogUID", ConvertGuid(value));
      }
    }



    // global cost info
    [DatabaseColumn("OldDirectCost", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("OldCost", ViewDependency.Currency)]
    public double OldDirectCost
    {
      get
      {
        return GetColumnDouble("OldDirectCost");
      }
      set
      {
        SetColumnValueDirect("OldDirectCost", value);
      }
    }

    [DatabaseColumn("NewDirectCost", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("NewDirectCost", ViewDependency.Currency)]
    public double NewDirectCost
    {
      get
      {
        return GetColumnDouble("NewDirectCost");
      }
      set
      {
        SetColumnValueDirect("NewDirectCost", value);
      }
    }

    [DatabaseColumn("OldIndirectCost", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("OldIndirectCost", ViewDependency.Currency)]
    public double OldIndirectCost
    {
      get
      {
        return GetColumnDouble("OldIndirectCost");
      }
      set
      {
        SetColumnValueDirect("OldIndirectCost", value);
      }
    }

    [DatabaseColumn("NewIndirectCost", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("NewIndirectCost", ViewDependency.Currency)]
    public double NewIndirectCost
    {
      get
      {
        return GetColumnDouble("NewIndirectCost");
      }
      set
      {
        SetColumnValueDirect("NewIndirectCost", value);
      }
    }

    [DatabaseColumn("OldProfit", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("OldProfit", ViewDependency.Currency)]
    public double OldProfit
    {
      get
      {
        return GetColumnDouble("OldProfit");
      }
      set
      {
        SetColumnValueDirect("OldProfit", value);
      }
    }

    [DatabaseColumn("NewProfit", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("NewProfit", ViewDependency.Currency)]
    public double NewProfit
    {
      get
      {
        return GetColumnDouble("NewProfit");
      }
      set
      {
        SetColumnValueDirect("NewProfit", value);
      }
    }

    [DatabaseColumn("OldDirectCostBilling", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("OldCostBilling", ViewDependency.Currency)]
    public double OldDirectCostBilling
    {
      get
      {
        return GetColumnDouble("OldDirectCostBilling");
      }
      set
      {
        SetColumnValueDirect("OldDirectCostBilling", value);
      }
    }

    [DatabaseColumn("NewDirectCostBilling", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("NewDirectCostBilling", ViewDependency.Currency)]
    public double NewDirectCostBilling
    {
      get
      {
        return GetColumnDouble("NewDirectCostBilling");
      }
      set
      {
        SetColumnValueDirect("NewDirectCostBilling", value);
      }
    }

    [DatabaseColumn("OldIndirectCostBilling", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("OldIndirectCostBilling", ViewDependency.Currency)]
    public double OldIndirectCostBilling
    {
      get
      {
        return GetColumnDouble("OldIndirectCostBilling");
      }
      set
      {
        SetColumnValueDirect("OldIndirectCostBilling", value);
      }
    }

    [DatabaseColumn("NewIndirectCostBilling", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("NewIndirectCostBilling", ViewDependency.Currency)]
    public double NewIndirectCostBilling
    {
      get
      {
        return GetColumnDouble("NewIndirectCostBilling");
      }
      set
      {
        SetColumnValueDirect("NewIndirectCostBilling", value);
      }
    }

    [DatabaseColumn("OldProfitBilling", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("OldProfitBilling", ViewDependency.Currency)]
    public double OldProfitBilling
    {
      get
      {
        return GetColumnDouble("OldProfitBilling");
      }
      set
      {
        SetColumnValueDirect("OldProfitBilling", value);
      }
    }

    [DatabaseColumn("NewProfitBilling", SqlDbType.Float, 8, IsReadOnly = true,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
    [ViewDependentColumn("NewProfitBilling", ViewDependency.Currency)]
    public double NewProfitBilling
    {
      get
      {
        return GetColumnDouble("NewProfitBilling");
      }
      set
      {
        SetColumnValueDirect("NewProfitBilling", value);
      }
    }



    // indexed cost info
    [DatabaseColumn("_JobOldTotalCost@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat="{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_JobOldTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetJobOldTotalCost(int index)
    {
      // Index must be from 0 to 10; any other value throws IndexOutOfRangeException on the name
      // array before any column is read. Every indexed getter and setter below follows the same
      // rule.
      return GetColumnDouble(mJobOldTotalCostColumnNames[index]);
    }

    /// <summary>
    /// Writes through SetColumnValueDirect, as the constructor does. The summarizer passes this
    /// method as a delegate.
    /// </summary>
    public void SetJobOldTotalCost(int index, double value)
    {
      SetColumnValueDirect(mJobOldTotalCostColumnNames[index], value);
    }


    // JobNewTotalCost@
    [DatabaseColumn("_JobNewTotalCost@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_JobNewTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetJobNewTotalCost(int index)
    {
      return GetColumnDouble(mJobNewTotalCostColumnNames[index]);
    }

    public void SetJobNewTotalCost(int index, double value)
    {
      SetColumnValueDirect(mJobNewTotalCostColumnNames[index], value);
    }


    // JobOldTotalCostBilling@
    [DatabaseColumn("_JobOldTotalCostBilling@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_JobOldTotalCostBilling@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetJobOldTotalCostBilling(int index)
    {
      return GetColumnDouble(mJobOldTotalCostBillingColumnNames[index]);
    }

    public void SetJobOldTotalCostBilling(int index, double value)
    {
      SetColumnValueDirect(mJobOldTotalCostBillingColumnNames[index], value);
    }


    // JobNewTotalCostBilling@
    [DatabaseColumn("_JobNewTotalCostBilling@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_JobNewTotalCostBilling@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetJobNewTotalCostBilling(int index)
    {
      return GetColumnDouble(mJobNewTotalCostBillingColumnNames[index]);
    }

    public void SetJobNewTotalCostBilling(int index, double value)
    {
      SetColumnValueDirect(mJobNewTotalCostBillingColumnNames[index], value);
    }


    // CostItemOldChargeRateTotalCost@
    [DatabaseColumn("_CostItemOldChargeRateTotalCost@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_CostItemOldChargeRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetCostItemOldChargeRateTotalCost(int index)
    {
      return GetColumnDouble(mCostItemOldChargeRateTotalCostColumnNames[index]);
    }

    public void SetCostItemOldChargeRateTotalCost(int index, double value)
    {
      SetColumnValueDirect(mCostItemOldChargeRateTotalCostColumnNames[index], value);
    }


    // CostItemNewChargeRateTotalCost@
    [DatabaseColumn("_CostItemNewChargeRateTotalCost@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_CostItemNewChargeRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetCostItemNewChargeRateTotalCost(int index)
    {
      return GetColumnDouble(mCostItemNewChargeRateTotalCostColumnNames[index]);
    }

    public void SetCostItemNewChargeRateTotalCost(int index, double value)
    {
      SetColumnValueDirect(mCostItemNewChargeRateTotalCostColumnNames[index], value);
    }


    // CostItemOldBillingRateTotalCost@
    [DatabaseColumn("_CostItemOldBillingRateTotalCost@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_CostItemOldBillingRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetCostItemOldBillingRateTotalCost(int index)
    {
      return GetColumnDouble(mCostItemOldBillingRateTotalCostColumnNames[index]);
    }

    public void SetCostItemOldBillingRateTotalCost(int index, double value)
    {
      SetColumnValueDirect(mCostItemOldBillingRateTotalCostColumnNames[index], value);
    }


    // CostItemNewBillingRateTotalCost@
    [DatabaseColumn("_CostItemNewBillingRateTotalCost@", SqlDbType.Float, 8, IsReadOnly = true, NumberOfIndices = 11,
       DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
    [ViewDependentColumn("_CostItemNewBillingRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
    public double GetCostItemNewBillingRateTotalCost(int index)
    {
      return GetColumnDouble(mCostItemNewBillingRateTotalCostColumnNames[index]);
    }

    public void SetCostItemNewBillingRateTotalCost(int index, double value)
    {
      SetColumnValueDirect(mCostItemNewBillingRateTotalCostColumnNames[index], value);
    }
  } // public class AddCutLogCost : BusinessObject

  /// <summary>
  /// Singleton factory that creates, loads, finds and upgrades AddCutLogCost records for a job.
  /// </summary>
  public class AddCutLogCostFactory : BusinessObjectFactory
  {
    #region Singleton

    /// <summary>
    /// Created when the type is first used; Initialize must still be called before the factory can
    /// work with the "AddCutLogCosts" table.
    /// </summary>
    private static readonly AddCutLogCostFactory mInstance = new AddCutLogCostFactory();

    public static void Initialize()
    {
      // Registers an instance built with the parameterless constructor, together with the table
      // name this factory manages.
      mInstance.Init(new AddCutLogCost(), "AddCutLogCosts");
    }

    /// <summary>
    /// A private constructor, so GetFactory is the only way to reach the factory.
    /// </summary>
    private AddCutLogCostFactory()
    {
    }

    public static AddCutLogCostFactory GetFactory()
    {
      return mInstance;
    }

    /// <summary>
    /// Returns null, so this factory supplies no default record for a job.
    /// </summary>
    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      return null;
    }
    #endregion

    #region Create/Get/Check Methods

    public AddCutLogCost CreateAddCutLogCost(
      Job job,
      AddCutLog addCutLog,
      AddCutLogFactory.ChangeInfo oldInfo,
      AddCutLogFactory.ChangeInfo newInfo)
    {
      // The arguments travel inside a CreateCommand, and the base factory later calls its
      // NewBusinessObject to run the costing constructor. The null third argument is passed
      // through as is.
      return (AddCutLogCost)CreateBusinessObject(job, new CreateCommand(job, addCutLog, oldInfo, newInfo), null);
    }

    public AddCutLogCost GetAddCutLogCost(Job job, AddCutLog addCutLog)
    {
      // Finds the record by its AddCutLogUID column. The addCutLog argument must not be null,
      // since its UID is read here.
      return (AddCutLogCost)GetBusinessObject(job, "AddCutLogUID", addCutLog.UID);
    }

    public AddCutLogCost GetAddCutLogCost(Job job, Guid UID)
    {
      // Finds the record by the cost record's own UID, not by the log's UID.
      return (AddCutLogCost)GetBusinessObject(job, UID);
    }

    /// <summary>
    /// Holds the arguments of a create request until the base factory asks for the object.
    /// </summary>
    protected class CreateCommand : CreateBusinessObjectCommand
    {
      private Job mJob;
      private AddCutLog mAddCutLog;
      private AddCutLogFactory.ChangeInfo mOldInfo;
      private AddCutLogFactory.ChangeInfo mNewInfo;

      public CreateCommand(Job job,
        AddCutLog addCutLog,
        AddCutLogFactory.ChangeInfo oldInfo,
        AddCutLogFactory.ChangeInfo newInfo)
      {
        mJob = job;
        mAddCutLog = addCutLog;
        mOldInfo = oldInfo;
        mNewInfo = newInfo;
      }

      public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        // Casts the factory back to AddCutLogCostFactory, so the command must only be used with
        // this factory.
        return new AddCutLogCost(mJob, mAddCutLog, mOldInfo, mNewInfo, (AddCutLogCostFactory)factory);
      }

      public override bool IsAlwaysCreateNew
      {
        get
        {
          // Always reports true, so every create request asks for a new record.
          return true;
        }
      }

      public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
      {
        // Supplies no message for the already-exists case.
        return null;
      }
    }
    #endregion

    protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
    {
      // Rebuilds a record from column values loaded for the job, without the costing constructor.
      return new AddCutLogCost(job, columnValues, this);
    }

    /// <summary>
    /// Runs the base post-load step first, then summarizes only for a job that is being upgraded
    /// and whose original version is older than the one named in the check.
    /// </summary>
    public override void PostJobLoaded(Job job)
    {
      base.PostJobLoaded(job);

      // only summarize if this is upgrading from an older version
      if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) && UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "19.2.0.27")) // first version with summary
      {
        SummarizeIndexedValues(job);
      }
    }

    /// <summary>
    /// Back-fills slot 0 of each of the eight indexed groups from slots 1 to 10. The BatchHelper in
    /// the using block is disposed once the loop finishes, even if an exception is thrown.
    /// </summary>
    private void SummarizeIndexedValues(Job job)
    {
      // get a batch helper since we will be editing a lot of AddCutLogCosts
      using (new BatchHelper(job, this))
      {
        // Handles every AddCutLogCost record of the job, one record at a time.
        foreach (AddCutLogCost lAddCutLogCost in GetBusinessObjects(job))
        {
          // A single lambda handles any group, because it takes the group's getter and setter as
          // delegates. It captures no loop state and only works through the two delegates it is
          // given.
          Action<Func<int, double>, Action<int, double>> summarizeGroup = ((getCost, setCost) =>
          {
            // Only an empty slot 0 is filled, so a total that already exists is never overwritten
            // and a second run adds nothing. IsZero decides what counts as zero.
            if (BusinessObject.IsZero(getCost(0)))
            {
              double lOldCost = 0;
              // Starting at 1 leaves slot 0 out of its own sum. For example, slots 1 to 10 of 5,
              // 0, 3 and then seven zeros give 8, which is written to slot 0.
              for (int i = 1; i < 11; i++)
              {
                lOldCost += getCost(i);
              }
              // only set this *new* total if it is NOT 0
              if (!BusinessObject.IsZero(lOldCost))
              {
                // If slots 1 to 10 also sum to zero, nothing is written, so slot 0 keeps its
                // existing value.
                setCost(0, lOldCost);
              }
            }
          });

          // The four old-value groups are summarized first. The groups are independent of each
          // other, so the order does not change any result.
          summarizeGroup(lAddCutLogCost.GetJobOldTotalCost, lAddCutLogCost.SetJobOldTotalCost);
          summarizeGroup(lAddCutLogCost.GetJobOldTotalCostBilling, lAddCutLogCost.SetJobOldTotalCostBilling);
          summarizeGroup(lAddCutLogCost.GetCostItemOldChargeRateTotalCost, lAddCutLogCost.SetCostItemOldChargeRateTotalCost);
          summarizeGroup(lAddCutLogCost.GetCostItemOldBillingRateTotalCost, lAddCutLogCost.SetCostItemOldBillingRateTotalCost);

          // The four new-value groups get the same treatment as the old ones.
          summarizeGroup(lAddCutLogCost.GetJobNewTotalCost, lAddCutLogCost.SetJobNewTotalCost);
          summarizeGroup(lAddCutLogCost.GetJobNewTotalCostBilling, lAddCutLogCost.SetJobNewTotalCostBilling);
          summarizeGroup(lAddCutLogCost.GetCostItemNewChargeRateTotalCost, lAddCutLogCost.SetCostItemNewChargeRateTotalCost);
          summarizeGroup(lAddCutLogCost.GetCostItemNewBillingRateTotalCost, lAddCutLogCost.SetCostItemNewBillingRateTotalCost);
        }
      }
    }

    /// <summary>
    /// For data older than the checked version, creates one cost row per AddCutLog row in the same
    /// DataSet. The AddCutLog table must be present in that DataSet; looking up a table name that
    /// is absent returns null, and the loop would then throw.
    /// </summary>
    protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
    {
      // create AddCutLogCost for each AddCutLog
      if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.3"))
      {
        // get AddCutLogs from the dataset
        foreach (DataRow lRow in table.DataSet.Tables[AddCutLogFactory.GetFactory().TableName].Rows)
        {
          // Only UID and AddCutLogUID are set, so every other column of the new row keeps the
          // DataTable's default value.
          System.Data.DataRow lNewRow = table.NewRow();
          // A fresh Guid gives each new cost row its own identity.
          lNewRow["UID"] = Guid.NewGuid();
          // Links the new cost row to the add-cut log row it came from, which matches the unique
          // owner column AddCutLogUID.
          lNewRow["AddCutLogUID"] = lRow["UID"];

          // add the row
          table.Rows.Add(lNewRow);
        }
      }
    }
  } // public class AddCutLogCostFactory : BusinessObjectFactory
} // namespace TalvoNix.PayItemServices
