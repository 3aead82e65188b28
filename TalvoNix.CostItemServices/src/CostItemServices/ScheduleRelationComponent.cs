/*
 * Presents one side of a schedule relation between two cost items as a row owned by a single cost
 * item. Each row stores only the UID of its relation and the UID of its owning cost item, and
 * treats the other end of the relation as the "related" item. The columns marked IsDatabaseColumn
 * = false either read through to the related cost item or the relation, or write edits to the
 * related item, direction, type and lag back into the relation. The relation is loaded from
 * ScheduleRelationFactory on first use and then cached. Deleting a row is handed to the relation,
 * and afterwards the owning cost item is told to refresh its relation filter.
 */
using System;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
  [Serializable]
  public class ScheduleRelationComponent : BusinessObject
  {
    public const string RelationTextPredecessor = "Predecessor";
    public const string RelationTextSuccessor = "Successor";

    /// <summary>
    /// Cached relation. The creating constructor sets it; otherwise the Relation getter loads it
    /// from RelationUID the first time it is read.
    /// </summary>
    private ScheduleRelation mRelation;

    protected internal ScheduleRelationComponent()
    {
    }
    /// <summary>
    /// Used by the factory's CreateCommand for new rows. The relation is stored directly, so
    /// Relation never has to look it up.
    /// </summary>
    protected internal ScheduleRelationComponent(Job job, ScheduleRelation relation, Guid costItemUid, ScheduleRelationComponentFactory factory)
      : base(job, factory)
    {
      mRelation = relation;
      SetColumnValueDirect("RelationUID", relation.UID);
      // Goes through the CostItemUID setter rather than a direct column write, so the owning cost
      // item gets a FilterByScheduleRelation update when the value changes.
      CostItemUID = costItemUid;
    }
    /// <summary>
    /// Rebuilds a stored row from its column values; mRelation stays null until Relation is first
    /// read.
    /// </summary>
    protected internal ScheduleRelationComponent(Job job, object[] columnValues, ScheduleRelationComponentFactory factory)
      : base(job, columnValues, factory)
    {
    }
    protected override void Init()
    {
      base.Init();
    }
    protected override void CreateChildren()
    {
    }

    internal ScheduleRelation Relation
    {
      get
      {
        if (mRelation == null)
        {
          mRelation = ScheduleRelationFactory.GetFactory().GetScheduleRelation(mJob, RelationUID);
        }
        return mRelation;
      }
    }
    /// <summary>
    /// True when the owner is the relation's successor, which makes the related item the
    /// predecessor. For relation A→B (predecessor A, successor B), the row owned by B has
    /// CostItemUID == SuccessorUID, so its related item A is the predecessor.
    /// </summary>
    internal bool IsRelatedCostItemPredecessor
    {
      get
      {
        return CostItemUID == Relation.SuccessorUID;
      }
    }

    public override Type GetRecordDialogType()
    {
      return null;
    }
    /// <summary>
    /// If the relation is already being deleted, returns true and lets this row's delete proceed.
    /// Otherwise it starts the relation's delete with this row as caller and returns false, so this
    /// delete does not continue on its own.
    /// </summary>
    protected override bool PreDelete()
    {
      if (Relation.IsDeleting)
      {
        return true;
      }
      Relation.Delete(this, true);
      return false;
    }
    /// <summary>
    /// Captures the owning cost item before the row goes away; it arrives in PostDelete as args[0].
    /// </summary>
    protected override object[] DeleteEx(object caller)
    {
      return new object[] { CostItem };
    }
    protected override void PostDelete(object caller, object[] args)
    {
      CostItem costItem = args[0] as CostItem;
      // Skips the refresh when the owning cost item is itself deleted or being deleted.
      if (costItem != null && !costItem.IsDeleted && !costItem.IsDeleting)
      {
        costItem.OnBusinessObjectUpdated("FilterByScheduleRelation", string.Empty);
      }
    }
    public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
    {
      Filter filter = base.GetValidChoicesFilter(columnInfo);
      if (columnInfo.mColumnName == "RelatedCostItemUID")
      {
        // Removes the owning cost item from the pick list of related items, so an item cannot be
        // picked as related to itself.
        filter.AddCondition("UID", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, CostItemUID).IsLiteral = true;
      }
      return filter;
    }
    public override DisplayStyle GetDisplayStyle(string columnName)
    {
      DisplayStyle style = base.GetDisplayStyle(columnName);
      CostItem relatedCostItem = RelatedCostItem;
      if (relatedCostItem != null && relatedCostItem.IsSuspended)
      {
        // A suspended related item adds strikeout on top of the base style.
        style |= DisplayStyle.Strikeout;
      }
      return style;
    }
    public override string ToString()
    {
      CostItem relatedCostItem = RelatedCostItem;
      // Gives e.g. "<ReadableName> '1.2'". With no related item, string.Format renders the null as
      // empty quotes.
      return string.Format("{0} '{1}'", ReadableName, relatedCostItem == null ? null : relatedCostItem.ReadableWbsCode);
    }

    /// <summary>
    /// Looked up through the factory on every read; not cached like the relation.
    /// </summary>
    public CostItem CostItem
    {
      get
      {
        return CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID);
      }
    }
    public CostItem RelatedCostItem
    {
      get
      {
        return CostItemFactory.GetFactory().GetCostItem(mJob, RelatedCostItemUID);
      }
    }
    /// <summary>
    /// Predecessor and Successor return null when no relation can be loaded.
    /// </summary>
    private CostItem Predecessor
    {
      get
      {
        ScheduleRelation relation = Relation;
        if (relation != null)
        {
          return CostItemFactory.GetFactory().GetCostItem(mJob, relation.PredecessorUID);
        }
        return null;
      }
    }
    private CostItem Successor
    {
      get
      {
        ScheduleRelation relation = Relation;
        if (relation != null)
        {
          return CostItemFactory.GetFactory().GetCostItem(mJob, relation.SuccessorUID);
        }
        return null;
      }
    }

    [DatabaseColumn("RelationUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.ScheduleRelationFactory", IsOwner = true)]
    public Guid RelationUID
    {
      get
      {
        return GetColumnGuid("RelationUID");
      }
      set
      {
        SetColumnValueDirect("RelationUID", value);
      }
    }

    [DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
    public Guid CostItemUID
    {
      get
      {
        return GetColumnGuid("CostItemUID");
      }
      set
      {
        // The old owner is read before the change, so that both the old and the new owner can
        // refresh their relation filters. This happens only when SetColumnValueDirect reports a
        // change.
        CostItem oldCostItem = CostItem;
        if (SetColumnValueDirect("CostItemUID", value))
        {
          CostItem newCostItem = CostItem;
          if (oldCostItem != null)
          {
            oldCostItem.OnBusinessObjectUpdated("FilterByScheduleRelation", string.Empty);
          }
          if (newCostItem != null)
          {
            newCostItem.OnBusinessObjectUpdated("FilterByScheduleRelation", string.Empty);
          }
        }
      }
    }

    [DatabaseColumn("RelatedCostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsDatabaseColumn = false, IsOwner = true, IsNullAllowed = false, HumanReadableIndex = 0f, PickRegisterImageName = "CBS.svg", IsPickSettingColumnValue = true, Fixed = FixedColumn.Left)]
    public Guid RelatedCostItemUID
    {
      get
      {
        // Returns whichever end of the relation this row does not own.
        if (!IsRelatedCostItemPredecessor)
        {
          return Relation.SuccessorUID;
        }
        return Relation.PredecessorUID;
      }
      set
      {
        // The batch spans this factory and ScheduleRelationFactory, so the relation update and the
        // notifications that follow are grouped together.
        using (new BatchHelper(mJob, mFactory, ScheduleRelationFactory.GetFactory()))
        {
          bool isPredecessor = IsRelatedCostItemPredecessor;
          // Keeps the direction as it is and only replaces the related end. For relation A→B seen
          // from B, setting C gives C→B; seen from A, setting C gives A→C.
          Guid predecessorUid = isPredecessor ? value : CostItemUID;
          Guid successorUid = isPredecessor ? CostItemUID : value;
          Relation.UpdateRelation(predecessorUid, successorUid);
        }
      }
    }

    [DatabaseColumn("RelatedCostItemRelationText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, HumanReadableIndex = 2f)]
    public string RelatedCostItemRelationText
    {
      get
      {
        if (!IsRelatedCostItemPredecessor)
        {
          return RelationTextSuccessor;
        }
        return RelationTextPredecessor;
      }
      set
      {
        // Any value other than the predecessor text, null included, counts as successor.
        bool isPredecessor = value == RelationTextPredecessor;
        // During undo the requested direction is flipped. Example: undo with "Predecessor" while
        // the related item already is the predecessor gives false ≠ true, so the relation is
        // inverted.
        if (BusinessObjectRequestProcessor.IsCurrentRequestUndoRequest)
        {
          isPredecessor = !isPredecessor;
        }
        if (isPredecessor != IsRelatedCostItemPredecessor)
        {
          // InvertRelation toggles the direction, so it is called only when the wanted direction
          // differs from the current one.
          Relation.InvertRelation();
        }
      }
    }

    [DatabaseColumn("RelationTypeText", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true, IsNullAllowed = false, HumanReadableIndex = 3f)]
    public string RelationTypeText
    {
      get
      {
        // Returns the enum member name, which matches the invariant values the factory registers
        // from Enum.GetNames.
        return Enum.GetName(typeof(ScheduleRelation.RelationType), Relation.RelationTypeID);
      }
      set
      {
        // Null or unknown text falls back to FinishToStart. The parse is case-sensitive
        // (ignoreCase false).
        ScheduleRelation.RelationType relationType = ScheduleRelation.RelationType.FinishToStart;
        ScheduleRelation.RelationType parsed;
        if (Enum.TryParse<ScheduleRelation.RelationType>(value, false, out parsed))
        {
          relationType = parsed;
        }
        Relation.RelationTypeID = relationType;
      }
    }

    [DatabaseColumn("LagDays", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 4f, DecimalPrecision = UserInterface.DecimalPrecision.Two)]
    public double LagDays
    {
      get
      {
        // The relation stores lag in hours, and this converts it to days. Example: Lag 16 with 8
        // hours per day gives 2. Zero hours per day gives 0 instead of dividing.
        double hoursPerDay = GetScheduleHoursPerDay();
        if (!IsZero(hoursPerDay))
        {
          return Relation.Lag / hoursPerDay;
        }
        return 0d;
      }
      set
      {
        double hoursPerDay = GetScheduleHoursPerDay();
        // The reverse conversion, e.g. 1.5 days × 8 = 12 hours. With zero hours per day the stored
        // lag becomes 0.
        Relation.Lag = value * hoursPerDay;
      }
    }

    /// <summary>
    /// Uses the successor's schedule hours per day; when that is zero, it uses hours per shift ×
    /// shifts per day, e.g. 8 × 2 = 16. Returns 0 when there is no successor.
    /// </summary>
    private double GetScheduleHoursPerDay()
    {
      CostItem successor = Successor;
      if (successor == null)
      {
        return 0d;
      }
      double hoursPerDay = successor.WorkHoursPerDaySchedule;
      if (IsZero(hoursPerDay))
      {
        hoursPerDay = successor.HoursPerShift * successor.ShiftsPerDay;
      }
      return hoursPerDay;
    }

    /// <summary>
    /// Copies the related item's sort key, so rows sort the same way as their related cost items.
    /// </summary>
    [DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
    public string HiddenSort
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.HiddenSort;
        }
        return null;
      }
    }

    /// <summary>
    /// Read-only copy of the related item's description. The factory's ExecuteCustomHyperlink turns
    /// it into a link to that item.
    /// </summary>
    [DatabaseColumn("Description", SqlDbType.NVarChar, 5000, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, HumanReadableIndex = 1f, IsCustomHyperlink = true, Fixed = FixedColumn.Left, UseMemoEditor = false)]
    public string Description
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.Description;
        }
        return null;
      }
    }

    [DatabaseColumn("ScheduleID", SqlDbType.NVarChar, 20, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, HumanReadableIndex = 1.01f)]
    public string ScheduleID
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.ScheduleID;
        }
        return null;
      }
    }

    /// <summary>
    /// This and the following read-only columns copy values from the related cost item. Without one
    /// they return Quantity.Zero, Guid.Empty, 0 or DataAccessManager.EmptyDateTime.
    /// </summary>
    [DatabaseColumn("TakeOffQuantity", SqlDbType.Float, 8, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, DecimalPrecision = UserInterface.DecimalPrecision.Two, HumanReadableIndex = 5f)]
    [ViewDependentColumn("TakeOffQuantity", ViewDependency.UnitOfMeasure)]
    public Quantity TakeOffQuantity
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.TakeOffQuantity;
        }
        return Quantity.Zero;
      }
    }

    [DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, HumanReadableIndex = 6f)]
    public override Guid UnitOfMeasureUID
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.UnitOfMeasureUID;
        }
        return Guid.Empty;
      }
    }

    [DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsDatabaseColumn = false)]
    public override Guid AlternateUnitOfMeasureUID
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.AlternateUnitOfMeasureUID;
        }
        return Guid.Empty;
      }
    }

    [DatabaseColumn("Days", SqlDbType.Float, 8, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, DecimalPrecision = UserInterface.DecimalPrecision.Two, HumanReadableIndex = 7f)]
    public double Days
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.Days;
        }
        return 0d;
      }
    }

    [DatabaseColumn("Start", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, IsDateOnly = true, UseDateTimeEditor = true, HumanReadableIndex = 8f)]
    public DateTime Start
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.Start;
        }
        return DataAccessManager.EmptyDateTime;
      }
    }

    [DatabaseColumn("Finish", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsCaptionDynamic = true, IsReadOnly = true, IsDateOnly = true, UseDateTimeEditor = true, HumanReadableIndex = 9f)]
    public DateTime Finish
    {
      get
      {
        CostItem relatedCostItem = RelatedCostItem;
        if (relatedCostItem != null)
        {
          return relatedCostItem.Finish;
        }
        return DataAccessManager.EmptyDateTime;
      }
    }
  }
}
