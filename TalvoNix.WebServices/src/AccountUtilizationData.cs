/*
 * Carries one account utilization entry as a serializable contract named AccountUtilization. It
 * holds links to a parent, children and neighbouring siblings, an account reference, twenty
 * user-tag slots, ten free-text fields, and quantity, man-hour and cost figures for an original
 * and a current budget. Each related record appears twice, as an ObjectReference tagged with a
 * column name and target type and as the full object, and either form is dropped from output when
 * null. Nearly all scalar values are nullable, so null means the value is not sent, while a zero
 * is still written.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract(Name = "AccountUtilization")]
    [ApiType("TalvoNix.ServiceProviders.Api.AccountUtilizationData, ServiceProvidersApi")]
    public class AccountUtilizationData : DataContractObject
    {
        /// <summary>
        /// The four structural links have no EmitDefaultValue setting, so they are written even
        /// when null; an entry with no parent still shows ParentAccountUtilizationRef as an
        /// explicit null.
        /// </summary>
        [DataMember]
        public ObjectReference ParentAccountUtilizationRef { get; set; }
        /// <summary>
        /// A null list and an empty list serialize differently, one as an explicit null and the
        /// other as a collection with no items, so readers must handle both.
        /// </summary>
        [DataMember]
        public List<ObjectReference> ChildAccountUtilizationRefs { get; set; }
        /// <summary>
        /// Sibling neighbours are referenced directly, and as with the parent link a missing
        /// neighbour is sent as null rather than omitted.
        /// </summary>
        [DataMember]
        public ObjectReference PreviousSiblingRef { get; set; }
        [DataMember]
        public ObjectReference NextSiblingRef { get; set; }
        /// <summary>
        /// UnitOfMeasureRef and UnitOfMeasure describe the same related record in two shapes; the
        /// HDRefColumn string gives its column name and RefType names a type matching that of the
        /// paired property.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure { get; set; }
        /// <summary>
        /// The currency pair follows the same pattern: a response may fill the reference, the
        /// resolved object, both or neither, and only non-null members reach the output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }
        /// <summary>
        /// Twenty user-tag slots follow, numbered 1 to 20, each a reference plus a resolved
        /// UserTagData with column name UserTagNUID. Adding a slot means adding both members and
        /// keeping the number in the property names and the column string in step.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag1UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag2UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag3UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag4UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag4Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag4 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag5UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag5Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag5 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag6UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag6Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag6 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag7UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag7Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag7 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag8UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag8Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag8 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag9UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag9Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag9 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag10UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag10Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag10 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag11UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag11Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag11 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag12UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag12Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag12 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag13UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag13Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag13 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag14UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag14Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag14 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag15UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag15Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag15 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag16UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag16Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag16 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag17UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag17Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag17 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag18UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag18Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag18 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag19UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag19Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag19 { get; set; }
        /// <summary>
        /// Last user-tag slot; the numbering stops at 20 here, while AccountData and CommitmentData
        /// declare only three.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag20UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag20Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag20 { get; set; }
        /// <summary>
        /// Link to the account this entry uses, as a reference and as a full AccountData, which is
        /// the same contract that carries its own code, description and tags.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("AccountUID")]
        [RefType(typeof(AccountData))]
        public ObjectReference AccountRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public AccountData Account { get; set; }
        /// <summary>
        /// The original and current budgets each carry their own unit-of-measure and currency
        /// pairs, separate from the top-level UnitOfMeasure and Currency, so the contract can
        /// express the two budgets in units or currencies different from each other and from the
        /// entry itself.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("OriginalBudgetUnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference OriginalBudgetUnitOfMeasureRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData OriginalBudgetUnitOfMeasure { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("OriginalBudgetCurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference OriginalBudgetCurrencyRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData OriginalBudgetCurrency { get; set; }
        /// <summary>
        /// The current-budget unit and currency pairs mirror the original-budget ones, with their
        /// own column names.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrentBudgetUnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference CurrentBudgetUnitOfMeasureRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData CurrentBudgetUnitOfMeasure { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrentBudgetCurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrentBudgetCurrencyRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData CurrentBudgetCurrency { get; set; }

        /// <summary>
        /// AccountCode and Description are plain strings; an empty string is not the default value,
        /// so only null is omitted and "" is still written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string AccountCode { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string HiddenSort { get; set; }
        /// <summary>
        /// Nullable flag: with EmitDefaultValue=false only null is dropped and false is still
        /// written, so to a reader an absent flag and false mean different things.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Boolean? IsLeaf { get; set; }
        /// <summary>
        /// Nullable doubles behave the same way: a Quantity of 0.0 is emitted as 0, while a null
        /// Quantity leaves the element out entirely.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? ManHoursSummaryWithMaintenance { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? ManHoursSummary { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? Quantity { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? TotalCost { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? UnitCost { get; set; }
        /// <summary>
        /// Ten free-text slots with no type or format imposed by the contract, each omitted when
        /// null.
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
        /// <summary>
        /// The original-budget figures are quantity, man-hours, unit cost and total cost as
        /// separate nullable numbers, plus breakdowns in Costs objects. No member ties TotalCost to
        /// Quantity times UnitCost, so any such relation must be kept by whatever fills the object.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetQuantity { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetManHours { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetUnitCost { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? OriginalBudgetTotalCost { get; set; }
        /// <summary>
        /// OriginalBudgetCosts and NodeOriginalBudgetCosts are distinct members of the same Costs
        /// type; both may be present at once, and each is omitted when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Costs OriginalBudgetCosts { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Costs NodeOriginalBudgetCosts { get; set; }
        /// <summary>
        /// The current-budget figures repeat the original-budget layout member for member.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetQuantity { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetManHours { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetUnitCost { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? CurrentBudgetTotalCost { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Costs CurrentBudgetCosts { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public Costs NodeCurrentBudgetCosts { get; set; }
        /// <summary>
        /// NodeCurrentEstimateCosts has no unprefixed counterpart here and is the only estimate
        /// figure in this contract.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Costs NodeCurrentEstimateCosts { get; set; }
        /// <summary>
        /// These Node-prefixed man-hour values sit beside the unprefixed ManHoursSummary,
        /// ManHoursSummaryWithMaintenance and budget man-hours, and the contract keeps the two sets
        /// as independent fields.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? NodeManHoursSummary { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? NodeManHoursSummaryWithMaintenance { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? NodeCurrentBudgetManHours { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? NodeOriginalBudgetManHours { get; set; }
    }
}
