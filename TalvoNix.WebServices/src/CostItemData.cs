/*
 * Describes one cost item for data-contract serialization and has no behavior of its own: every
 * member is an auto-property that a caller fills and a serializer reads or writes. The item's
 * place in a tree of cost items is carried by parent, child and sibling references.
 * DataContractSerializer writes these even when they are null. Each linked entity appears twice,
 * once as an ObjectReference and once as an optional embedded object. The remaining members are
 * inputs, results, budget figures and free-text slots, and nearly all of them are left out of the
 * output when null. ID, InlineID and SelfRef come from DataContractObject.
 */
namespace TalvoNix.WebServices
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The contract is named CostItem, not after the class, so renaming the class leaves the
    /// serialized names unchanged, while changing this Name changes them. No Namespace is given, so
    /// the contract namespace is derived from the CLR namespace, and moving the class to another
    /// namespace changes the serialized form.
    /// </summary>
    [DataContract(Name = "CostItem")]
    [ApiType("TalvoNix.ServiceProviders.Api.CostItemData, ServiceProvidersApi")]
    public class CostItemData : DataContractObject
    {
        /// <summary>
        /// This is a plain DataMember without EmitDefaultValue = false, so a null parent is still
        /// written as a nil element rather than being left out.
        /// </summary>
        [DataMember]
        public ObjectReference ParentCostItemRef { get; set; }

        /// <summary>
        /// Also always emitted. A null list and an empty list serialize differently, as nil versus
        /// an empty collection, so readers must handle both. Child order is simply the list order,
        /// and nothing here keeps it consistent with the sibling references below.
        /// </summary>
        [DataMember]
        public List<ObjectReference> ChildCostItemRefs { get; set; }
        
        /// <summary>
        /// The sibling links are independent properties. Setting this one does not update the
        /// neighbouring item's opposite link, so a reorder needs both sides set by the caller.
        /// </summary>
        [DataMember]
        public ObjectReference PreviousSiblingRef { get; set; }

        /// <summary>
        /// Like the other three tree links, this is written as nil when null. Most members below it
        /// are instead omitted entirely when null.
        /// </summary>
        [DataMember]
        public ObjectReference NextSiblingRef { get; set; }

        #region Unit Of Measure

        /// <summary>
        /// This is the first of the reference-plus-object pairs that repeat through the class.
        /// HDRefColumn tags the ObjectReference with a column name and RefType tags it with its
        /// target type, and the matching full object sits in the next property. The two are
        /// separate auto-properties, so a caller may send either, both or neither, and nothing here
        /// checks that they agree.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef { get; set; }

        /// <summary>
        /// This is omitted when null, so a message that sets only UnitOfMeasureRef carries no
        /// UnitOfMeasure element at all.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure { get; set; }

        #endregion

        #region CBS Currency

        /// <summary>
        /// This is the same pairing for the item's currency, tagged with the CurrencyUID column.
        /// CurrencyData is also a KnownType of DataContractObject.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }
        #endregion

        #region User Tag 1

        /// <summary>
        /// User tag slots 1 through 20 follow one fixed pattern: each slot has its own reference,
        /// tagged with the column string UserTagNUID where N is the slot number, and its own
        /// embedded UserTagData. For slot 7 the column string is UserTag7UID. The property name,
        /// the column string and the region label are kept in step by hand, because nothing derives
        /// one from another.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag1UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }
        #endregion

        #region User Tag 2

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag2UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }
        #endregion

        #region User Tag 3

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag3UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }
        #endregion

        #region User Tag 4

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag4UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag4Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag4 { get; set; }
        #endregion

        #region User Tag 5

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag5UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag5Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag5 { get; set; }
        #endregion

        #region User Tag 6

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag6UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag6Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag6 { get; set; }
        #endregion

        #region User Tag 7

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag7UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag7Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag7 { get; set; }
        #endregion

        #region User Tag 8

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag8UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag8Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag8 { get; set; }
        #endregion

        #region User Tag 9

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag9UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag9Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag9 { get; set; }
        #endregion

        #region User Tag 10

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag10UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag10Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag10 { get; set; }
        #endregion

        #region User Tag 11

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag11UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag11Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag11 { get; set; }
        #endregion

        #region User Tag 12

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag12UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag12Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag12 { get; set; }
        #endregion

        #region User Tag 13

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag13UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag13Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag13 { get; set; }
        #endregion

        #region User Tag 14

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag14UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag14Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag14 { get; set; }
        #endregion

        #region User Tag 15

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag15UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag15Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag15 { get; set; }
        #endregion

        #region User Tag 16

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag16UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag16Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag16 { get; set; }
        #endregion

        #region User Tag 17
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag17UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag17Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag17 { get; set; }
        #endregion

        #region User Tag 18

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag18UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag18Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag18 { get; set; }
        #endregion

        #region User Tag 19

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag19UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag19Ref { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag19 { get; set; }
        #endregion

        #region User Tag 20

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag20UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag20Ref { get; set; }

        /// <summary>
        /// This is the last of the twenty user tag slots. All twenty point at the same UserTagData
        /// type, so in a message only the slot number tells them apart.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag20 { get; set; }
        #endregion

        #region Default Account

        /// <summary>
        /// The property is named AccountRef but its column string is DefaultAccountUID, unlike the
        /// user tag slots, where property and column names match. A text search for one name will
        /// not find the other.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("DefaultAccountUID")]
        [RefType(typeof(AccountData))]
        public ObjectReference AccountRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public AccountData Account { get; set; }
        #endregion
        #region Original budget unit of measure

        /// <summary>
        /// The original and current budgets each carry their own unit-of-measure and currency
        /// pairs, separate from UnitOfMeasureRef and CurrencyRef above. One item can therefore hold
        /// three units and three currencies at once, and nothing here converts between them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("OriginalBudgetUnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference OriginalBudgetUnitOfMeasureRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData OriginalBudgetUnitOfMeasure { get; set; }
        #endregion

        #region Original budget currency

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("OriginalBudgetCurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference OriginalBudgetCurrencyRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public CurrencyData OriginalBudgetCurrency { get; set; }
        #endregion

        #region Current budget unit of measure

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrentBudgetUnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference CurrentBudgetUnitOfMeasureRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData CurrentBudgetUnitOfMeasure { get; set; }
        #endregion

        #region Current budget currency

        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrentBudgetCurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrentBudgetCurrencyRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public CurrencyData CurrentBudgetCurrency { get; set; }
        #endregion

        #region Pay Item

        /// <summary>
        /// This is the pay item pair, tagged with the PayItemUID column. PayItemData is another
        /// KnownType of DataContractObject.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("PayItemUID")]
        [RefType(typeof(PayItemData))]
        public ObjectReference PayItemRef { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public PayItemData PayItem { get; set; }

        #endregion

        /// <summary>
        /// This embedded list has no reference counterpart and no column tag. EmitDefaultValue =
        /// false omits it only when it is null, so an empty list is still written as an empty
        /// element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ResourceEmploymentData> ResourceEmployments { get; set; }

        //////// INPUTS ////////

        [DataMember(EmitDefaultValue = false)]
        public string CbsCode { get; set; }

        /// <summary>
        /// String members are omitted only when null. An empty string is not the default for
        /// string, so Code = "" is still written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Code { get; set; }

        /// <summary>
        /// PhaseCode is the only input written even when null, as nil. CbsCode, Code and
        /// Description are omitted when null.
        /// </summary>
        [DataMember]
        public string PhaseCode { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }

        /// <summary>
        /// This is nullable so that an unset source is left out. A set value is always written,
        /// even one equal to the underlying type's default, because for a Nullable&lt;T&gt; member
        /// only null counts as the default.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public CostSource? CostSource { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public CostSegment? CostSegment { get; set; }

        /// <summary>
        /// The same rule applies to doubles. Null is omitted but 0.0 is written, so a receiver can
        /// tell an unset quantity from an explicit zero: TakeOffQuantity = 0 appears in the output,
        /// while null does not.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? TakeOffQuantity { get; set; }

        /// <summary>
        /// PayRules and ShiftArrangements are nested objects that are omitted when null. When
        /// present, each of their own members follows the same omit-when-null rule, so a PayRules
        /// with nothing set serializes as an element with no children.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public PayRules PayRules { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ShiftArrangements ShiftArrangements { get; set; }

        //////// OUTPUTS ////////

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? ActualFinish { get; set; }

        /// <summary>
        /// All eight dates are DateTime? and are omitted when null. Nothing in this class checks
        /// that a start precedes its finish, or that early dates precede late ones.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? ActualStart { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? EarlyFinish { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? EarlyStart { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? Finish { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? Start { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? LateFinish { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public System.DateTime? LateStart { get; set; }

        /// <summary>
        /// DurationDays is stored independently of Start and Finish, and nothing here derives it
        /// from them, so the three can disagree.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? DurationDays { get; set; }

        /// <summary>
        /// Nullable bools keep three states: null is omitted, while false is written just like
        /// true. A false here is therefore an explicit value, not an absence.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? IsWbsElement { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ForecastQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? PayQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? EquipCountQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? EquipHours { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? EquipHoursQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? EquipHoursSummary { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string HiddenSort { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? Hours { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? HoursPerShift { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? HoursQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? HoursSummary { get; set; }

        /// <summary>
        /// IsLeaf is a stored flag, not computed from ChildCostItemRefs, so the two can disagree if
        /// only one is set.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? IsLeaf { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? IsSuspended { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? IsScheduleTerminal { get; set; }

        /// <summary>
        /// A Level of 0 is written, since only null is omitted. Nothing here checks Level against
        /// the parent chain.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? Level { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManCountQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHours { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHoursSummaryWithMaintenance { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHoursQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHoursSummary { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? Quantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ScheduleID { get; set; }

        /// <summary>
        /// TotalCost and UnitCost are stored separately from Quantity, and the class does no
        /// arithmetic on them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? TotalCost { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? UnitCost { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string WbsCode { get; set; }

        /// <summary>
        /// The three wage scales are fixed slots, not a list, so the contract always has exactly
        /// three and adding a fourth changes the schema.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? WageScale1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? WageScale2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? WageScale3 { get; set; }

        #region Standard Fields

        /// <summary>
        /// These standard fields, like the other strings, are omitted only when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DataSource { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string RefNumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Notes { get; set; }

        #endregion

        #region User Defined Fields

        /// <summary>
        /// These are ten fixed free-text slots, each a separate contract member. An eleventh slot
        /// changes the schema, and each slot is written when empty but left out when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined3 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined4 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined5 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined6 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined7 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined8 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined9 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserDefined10 { get; set; }

        #endregion

        //################ Costs Calculated from Original BL (original budget) ################

        [DataMember(EmitDefaultValue = false)]
        public Costs Costs { get; set; }

        //############################## Reconciliation Adjustments from CBS ##############################

        [DataMember(EmitDefaultValue = false)]
        public List<Adjustment> Adjustments { get; set; }

        /// <summary>
        /// The ten man-hour factors are separate nullable doubles, and unset ones are left out. A
        /// message that sets only ManHourFactor3 carries just that one factor.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor1 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor2 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor3 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor4 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor5 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor6 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor7 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor8 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor9 { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ManHourFactor10 { get; set; }

        //************* Original Budget (for start of job) *************
        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetQuantity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetManHours { get; set; }

        /// <summary>
        /// Quantity, unit cost and total cost are independent values. With OriginalBudgetQuantity =
        /// 10 and OriginalBudgetUnitCost = 5.0, nothing here sets or checks OriginalBudgetTotalCost
        /// = 50.0.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetUnitCost { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetTotalCost { get; set; }

        //This is an additional cost breakdown that is generally not displayed to the user.
        //There are cost breakdowns for many job properties, this one is for the original budget.
        [DataMember(EmitDefaultValue = false)]
        public Costs OriginalBudgetCosts { get; set; }

        //************* Current Budget (Approved Cost Changes + Original Budget) *************
        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetQuantity { get; set; }

        /// <summary>
        /// The current budget figures are likewise plain stored values. Nothing here adds cost
        /// changes to the original budget to produce them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetManHours { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetUnitCost { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetTotalCost { get; set; }

        //This is an additional cost breakdown that is generally not displayed to the user.
        //There are cost breakdowns for many job properties, this one is for the current budget.
        [DataMember(EmitDefaultValue = false)]
        public Costs CurrentBudgetCosts { get; set; }

        //
        // Summary:
        //     Allow As Built choice ("false" or "true" or inherit)
        [DataMember(EmitDefaultValue = false)]
        public string AllowAsBuiltChoice { get; set; }
    }
}
