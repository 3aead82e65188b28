/*
 * Carries one tracking item across the service boundary as a data contract: a flat set of
 * auto-properties with no behaviour of its own. Most related records appear twice, once as an
 * ObjectReference tagged with a column name and target type and once as an optional full object of
 * that type, so a payload can hold either form, both or neither. Measures come in families for
 * days, man-hours, equipment-hours, hours, shifts, cost and profit, mostly with planned, to-date,
 * forecast, average, most-recent and variance members. Nothing here computes, validates or links
 * any value; outside code fills and reads every member.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Timers;
using System.Xml.Serialization;

namespace TalvoNix.WebServices
{
    /// <summary>
    /// The contract name is TrackingItem, not the class name, so payloads and any schema generated
    /// from this type use TrackingItem. Renaming the class leaves the wire format alone, while
    /// changing Name changes it for every client. ApiType names a type in another assembly as a
    /// plain string, so the compiler does not check it when that type is moved or renamed.
    /// </summary>
    [DataContract( Name = "TrackingItem" )]
    [ApiType( "TalvoNix.ServiceProviders.Api.TrackingItemData, ServiceProvidersApi" )]
    public class TrackingItemData : DataContractObject
    {
        /// <summary>
        /// Every DataMember in this class sets EmitDefaultValue to false, so a member holding null
        /// is left out of the payload instead of being written as nil, and a receiver cannot tell
        /// "not sent" from "sent as null". HDRefColumn holds the column name
        /// AlternateUnitOfMeasureUID and RefType the target type UnitOfMeasureData; only code that
        /// reads these attributes acts on them.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Alternate Unit Of Measure" )]
        [HDRefColumn( "AlternateUnitOfMeasureUID" )]
        [RefType( typeof( UnitOfMeasureData ) )]
        public ObjectReference AlternateUnitOfMeasureRef { get; set; }

        /// <summary>
        /// Full-object companion of AlternateUnitOfMeasureRef. It has no Description, HDRefColumn
        /// or RefType, so attribute-driven code sees only the Ref member. Nothing ties the two
        /// together, and nothing checks that they agree when both are filled.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public UnitOfMeasureData AlternateUnitOfMeasure { get; set; }

        /// <summary>
        /// Primary unit of measure reference. It has the same target type as the alternate one
        /// above, so only the property name tells them apart in code.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Of Measure" )]
        [HDRefColumn( "UnitOfMeasureUID" )]
        [RefType( typeof( UnitOfMeasureData ) )]
        public ObjectReference UnitOfMeasureRef { get; set; }

        /// <summary>
        /// Expanded form of UnitOfMeasureRef. It stays null unless the sender fills it, and an
        /// unfilled object adds nothing to the payload.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public UnitOfMeasureData UnitOfMeasure { get; set; }

        /// <summary>
        /// This pair holds the only currency members on the type. The cost, revenue and profit
        /// amounts further down are plain Double values with no currency of their own.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Currency" )]
        [HDRefColumn( "CurrencyUID" )]
        [RefType( typeof( CurrencyData ) )]
        public ObjectReference CurrencyRef { get; set; }

        /// <summary>
        /// Full currency object paired with CurrencyRef. As with the other pairs, it may be present
        /// without the reference or the reference without it.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public CurrencyData Currency { get; set; }

        /// <summary>
        /// A third reference to UnitOfMeasureData, beside the primary and alternate ones. Unlike
        /// most references it has no Description attribute, so code that reads DescriptionAttribute
        /// finds none here. It shares its CurrentBudget prefix with the members near the end of the
        /// class.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [HDRefColumn( "CurrentBudgetUnitOfMeasureUID" )]
        [RefType( typeof( UnitOfMeasureData ) )]
        public ObjectReference CurrentBudgetUnitOfMeasureRef { get; set; }

        /// <summary>
        /// Companion object for CurrentBudgetUnitOfMeasureRef; it carries no attributes beyond
        /// DataMember.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public UnitOfMeasureData CurrentBudgetUnitOfMeasure { get; set; }

        /// <summary>
        /// Twenty user tag pairs start here, each an ObjectReference to UserTagData with column
        /// UserTagNUID plus a full object. They are declared in string order (10 to 19, then 1, 20,
        /// 2 to 9). DataContractSerializer writes members that have no Order value in alphabetical
        /// order after base-class members, so declaration order has no effect on the wire, and
        /// moving them around is harmless. Alphabetical order also puts UserTag10 before UserTag2,
        /// because '1' sorts before '2'.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag10" )]
        [HDRefColumn( "UserTag10UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag10Ref { get; set; }

        /// <summary>
        /// Full UserTagData object for slot 10. Like every tag object, it is independent of its Ref
        /// member.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag10 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag11" )]
        [HDRefColumn( "UserTag11UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag11Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag11 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag12" )]
        [HDRefColumn( "UserTag12UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag12Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag12 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag13" )]
        [HDRefColumn( "UserTag13UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag13Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag13 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag14" )]
        [HDRefColumn( "UserTag14UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag14Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag14 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag15" )]
        [HDRefColumn( "UserTag15UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag15Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag15 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag16" )]
        [HDRefColumn( "UserTag16UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag16Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag16 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag17" )]
        [HDRefColumn( "UserTag17UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag17Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag17 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag18" )]
        [HDRefColumn( "UserTag18UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag18Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag18 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag19" )]
        [HDRefColumn( "UserTag19UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag19Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag19 { get; set; }

        /// <summary>
        /// UserTag1 comes after UserTag19 because of the string ordering described at UserTag10.
        /// Its column name, UserTag1UID, follows the same pattern as the others.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag1" )]
        [HDRefColumn( "UserTag1UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag1Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag1 { get; set; }

        /// <summary>
        /// UserTag20 is the highest slot. There are exactly twenty tag pairs, numbered 1 through 20
        /// with no gaps.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag20" )]
        [HDRefColumn( "UserTag20UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag20Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag20 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag2" )]
        [HDRefColumn( "UserTag2UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag2Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag2 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag3" )]
        [HDRefColumn( "UserTag3UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag3Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag3 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag4" )]
        [HDRefColumn( "UserTag4UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag4Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag4 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag5" )]
        [HDRefColumn( "UserTag5UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag5Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag5 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag6" )]
        [HDRefColumn( "UserTag6UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag6Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag6 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag7" )]
        [HDRefColumn( "UserTag7UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag7Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag7 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag8" )]
        [HDRefColumn( "UserTag8UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag8Ref { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag8 { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "User Tag9" )]
        [HDRefColumn( "UserTag9UID" )]
        [RefType( typeof( UserTagData ) )]
        public ObjectReference UserTag9Ref { get; set; }

        /// <summary>
        /// Last user tag object. After it come the parent and account references.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public UserTagData UserTag9 { get; set; }

        /// <summary>
        /// The only reference with no RefType attribute and no full-object companion, so the parent
        /// travels only as an ObjectReference and any resolution happens outside this class. Level
        /// and IsLeaf further down are the other hierarchy-related members, and nothing here keeps
        /// them consistent with this reference.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Parent" )]
        [HDRefColumn( "ParentUID" )]
        public ObjectReference ParentRef { get; set; }

        /// <summary>
        /// One of two separate references to AccountData. Nothing here sets one from the other, so
        /// a payload may carry a default account without an account, or the reverse.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Account" )]
        [HDRefColumn( "AccountUID" )]
        [RefType( typeof( AccountData ) )]
        public ObjectReference AccountRef { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public AccountData Account { get; set; }

        /// <summary>
        /// Default account reference. It has the same target type as AccountRef and is serialized
        /// independently of it.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Default Account" )]
        [HDRefColumn( "DefaultAccountUID" )]
        [RefType( typeof( AccountData ) )]
        public ObjectReference DefaultAccountRef { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public AccountData DefaultAccount { get; set; }

        /// <summary>
        /// Last ObjectReference member on the type. All members after CostItem are scalar values or
        /// Costs objects.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Cost Item" )]
        [HDRefColumn( "CostItemUID" )]
        [RefType( typeof( CostItemData ) )]
        public ObjectReference CostItemRef { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public CostItemData CostItem { get; set; }

        /// <summary>
        /// Nullable flags like this one have three states, but only two reach the wire.
        /// EmitDefaultValue compares against the default of Boolean?, which is null, not false. So
        /// CanRecordCosts = false is written to the payload, while CanRecordCosts = null is
        /// omitted.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Can Record Costs" )]
        public Boolean? CanRecordCosts { get; set; }

        /// <summary>
        /// Stored independently of HasProgressRecorded: going by their labels, one says progress
        /// may be recorded and the other that it has been. Nothing here derives either from the
        /// other.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Can Record Progress" )]
        public Boolean? CanRecordProgress { get; set; }

        /// <summary>
        /// Stored exactly as supplied; no ratio is computed here. A Double? can hold NaN or
        /// infinity as well as null, so a reader cannot assume a finite value.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Cost Performance Index (CPI)" )]
        public Double? CostPerformanceIndex { get; set; }

        /// <summary>
        /// First member of the Days family. The Days, EquipHours, Hours, ManHours and Shifts
        /// families share a naming pattern (complete, per-unit average, forecast, most recent,
        /// planned, variance), but not every family has every member.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Days Complete" )]
        public Double? DaysComplete { get; set; }

        /// <summary>
        /// The type does not fix whether this percentage is a fraction or a value out of a hundred;
        /// the producer decides.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Days % Complete" )]
        public Double? DaysCompletePercent { get; set; }

        /// <summary>
        /// Days per unit, the inverse direction of UMPerDayAverage further down. Both are carried
        /// separately, and nothing here keeps them reciprocal; for example, 0.5 here does not force
        /// 2 there.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Days/Unit)" )]
        public Double? DaysPerUMAverage { get; set; }

        /// <summary>
        /// Each per-unit group pairs Average and MostRecent with a Variance and a VariancePercent.
        /// The type stores these without recording which baseline they were measured against.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Days PerUM Average Variance" )]
        public Double? DaysPerUMAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Days PerUM Average Variance Percent" )]
        public Double? DaysPerUMAverageVariancePercent { get; set; }

        /// <summary>
        /// Forecast rate in days per unit. It is independent of whichever ForecastMethod flag is
        /// set at the end of the class.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Days/Unit)" )]
        public Double? DaysPerUMForecast { get; set; }

        /// <summary>
        /// Latest rate, as opposed to the average above. Both may be present, and neither is
        /// derived here.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Days/Unit)" )]
        public Double? DaysPerUMMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Days PerUM Most Recent Variance" )]
        public Double? DaysPerUMMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Days PerUM Most Recent Variance Percent" )]
        public Double? DaysPerUMMostRecentVariancePercent { get; set; }

        /// <summary>
        /// Planned rate in days per unit. It sits beside DaysPlanned, which is a total rather than
        /// a rate.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Days/Unit)" )]
        public Double? DaysPerUMPlanned { get; set; }

        /// <summary>
        /// DaysPlanned and DaysPlannedToDate are separate totals. Nothing checks that the to-date
        /// value stays at or below the full plan.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Days Planned" )]
        public Double? DaysPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Days Planned To Date" )]
        public Double? DaysPlannedToDate { get; set; }

        /// <summary>
        /// Stored as given, not computed from DaysPlanned and DaysComplete. For example, 10 planned
        /// and 4 complete may arrive with any remaining value.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Days Remaining" )]
        public Double? DaysRemaining { get; set; }

        /// <summary>
        /// Variance pair for the Days totals. Unlike EquipHours and ManHours, the Days family has
        /// no separate to-date and at-completion variances.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Days Variance" )]
        public Double? DaysVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Days Variance Percent" )]
        public Double? DaysVariancePercent { get; set; }

        /// <summary>
        /// An item data property that happens to share the name of the DescriptionAttribute on it.
        /// The attribute is fixed metadata for the label, while the property holds per-item text;
        /// the two are unrelated.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Description" )]
        public String Description { get; set; }

        /// <summary>
        /// Start of the equipment-hour family, the fullest resource family. Unlike Days, it has
        /// forecast members with at-completion variances and separate to-date variances.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Expended Equip-Hours (to-date)" )]
        public Double? EquipHoursComplete { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% of Planned Equip-Hours Expended" )]
        public Double? EquipHoursCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecasted Equip-Hours" )]
        public Double? EquipHoursForecast { get; set; }

        /// <summary>
        /// Labelled as the variance at completion, as opposed to EquipHoursVarianceToDate further
        /// on. The two are separate values, and neither is computed from the other.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Equip-Hour Variance (at completion)" )]
        public Double? EquipHoursForecastVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Equip-Hour Variance (at completion)" )]
        public Double? EquipHoursForecastVariancePercent { get; set; }

        /// <summary>
        /// Per-unit production group for equipment-hours, laid out like the Days group: average,
        /// variance, variance percent, forecast, most recent, their variances and planned.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Equipment-Hours/Unit)" )]
        public Double? EquipHoursPerUMAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Equip Hours PerUM Average Variance" )]
        public Double? EquipHoursPerUMAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Equip Hours PerUM Average Variance Percent" )]
        public Double? EquipHoursPerUMAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Equipment-Hours/Unit)" )]
        public Double? EquipHoursPerUMForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Equipment-Hours/Unit)" )]
        public Double? EquipHoursPerUMMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Equip Hours PerUM Most Recent Variance" )]
        public Double? EquipHoursPerUMMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Equip Hours PerUM Most Recent Variance Percent" )]
        public Double? EquipHoursPerUMMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Equipment-Hours/Unit)" )]
        public Double? EquipHoursPerUMPlanned { get; set; }

        /// <summary>
        /// Planned total at completion. EquipHoursPlannedToDate below is the planned amount up to
        /// now, and both are set independently.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Equip-Hours (at completion)" )]
        public Double? EquipHoursPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Equip-Hours (to-date)" )]
        public Double? EquipHoursPlannedToDate { get; set; }

        /// <summary>
        /// Remaining planned equipment-hours, held as its own value rather than derived from
        /// planned and complete.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Equip-Hours Remaining" )]
        public Double? EquipHoursRemaining { get; set; }

        /// <summary>
        /// To-date variance. Its percentage label contains a double space, which is copied into any
        /// display that uses the attribute text.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Equip-Hour Variance (to-date)" )]
        public Double? EquipHoursVarianceToDate { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Equip-Hour Variance  (to-date)" )]
        public Double? EquipHoursVarianceToDatePercent { get; set; }

        /// <summary>
        /// Despite the FilterBy name, this is item data like every other member, labelled Employed
        /// Resource Assembly. No filtering happens in this class.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Employed Resource Assembly" )]
        public String FilterByAssembly { get; set; }

        /// <summary>
        /// Labelled Employed Resource; it is a plain string that this class does not check against
        /// any reference.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Employed Resource" )]
        public String FilterByResource { get; set; }

        /// <summary>
        /// DateTime? values keep whatever Kind the sender gave them. Nothing here converts to UTC,
        /// so comparing actual and planned dates from different sources depends on how they were
        /// produced.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Actual Finish" )]
        public DateTime? FinishActual { get; set; }

        /// <summary>
        /// Planned finish. No ordering against StartPlanned is enforced, so a finish before the
        /// start passes through.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Finish" )]
        public DateTime? FinishPlanned { get; set; }

        /// <summary>
        /// Going by its label, this says costs exist, while CanRecordCosts says recording is
        /// allowed. The two are stored separately, and either may be true without the other.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Has Costs Recorded" )]
        public Boolean? HasCostsRecorded { get; set; }

        /// <summary>
        /// Stored independently of ForecastMethodIsPlug and of the ForecastMethod string near the
        /// end of the class; nothing here keeps them in step.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Has Plug Forecast" )]
        public Boolean? HasPlugForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Has Progress Recorded" )]
        public Boolean? HasProgressRecorded { get; set; }

        /// <summary>
        /// A string, so any sort on it is a text comparison. For example, "10" sorts before "9".
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Hidden Sort" )]
        public String HiddenSort { get; set; }

        /// <summary>
        /// The Hours family is the smallest time family: a completed total plus per-unit rates,
        /// with no planned total, forecast total or remaining member.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Hours Complete" )]
        public Double? HoursComplete { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Hours/Unit)" )]
        public Double? HoursPerUMAverage { get; set; }

        /// <summary>
        /// The only member of this group without a Description attribute, so code that reads
        /// DescriptionAttribute finds none here.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Double? HoursPerUMAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Hours PerUM Average Variance Percent" )]
        public Double? HoursPerUMAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Hours/Unit)" )]
        public Double? HoursPerUMForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Hours/Unit)" )]
        public Double? HoursPerUMMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Hours PerUM Most Recent Variance" )]
        public Double? HoursPerUMMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Hours PerUM Most Recent Variance Percent" )]
        public Double? HoursPerUMMostRecentVariancePercent { get; set; }

        /// <summary>
        /// Planned rate in hours per unit. With no HoursPlanned total on the type, only rates are
        /// available for planning comparisons in this family.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Hours/Unit)" )]
        public Double? HoursPerUMPlanned { get; set; }

        /// <summary>
        /// Stored apart from AccountRef. Nothing here derives it from whether an account reference
        /// is present.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Is Account" )]
        public Boolean? IsAccount { get; set; }

        /// <summary>
        /// Leaf status is supplied, not computed from children, and this type holds no list of
        /// children.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Is Leaf" )]
        public Boolean? IsLeaf { get; set; }

        /// <summary>
        /// The label reads Suspend and IsUtilized's label reads Utilized. Description-driven
        /// displays therefore show these shorter labels, not the property names.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Suspend" )]
        public Boolean? IsSuspended { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Utilized" )]
        public Boolean? IsUtilized { get; set; }

        /// <summary>
        /// Visibility flag. As with the other Boolean? members, false is written to the payload and
        /// null is omitted.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Is Visible" )]
        public Boolean? IsVisible { get; set; }

        /// <summary>
        /// Being Int32?, a value of 0 is written to the payload and only null is omitted. A depth
        /// of 0, if the producer uses one, therefore still appears.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Level" )]
        public Int32? Level { get; set; }

        /// <summary>
        /// Start of the man-hour family, which has the same set of members as the equipment-hour
        /// family, with ManHours in place of EquipHours.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Expended Man-Hours (to-date)" )]
        public Double? ManHoursComplete { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% of Planned Man-Hours Expended" )]
        public Double? ManHoursCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecasted Man-Hours" )]
        public Double? ManHoursForecast { get; set; }

        /// <summary>
        /// At-completion man-hour variance, kept apart from ManHoursVarianceToDate further down.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Man-Hour Variance (at completion)" )]
        public Double? ManHoursForecastVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Man-Hour Variance (at completion)" )]
        public Double? ManHoursForecastVariancePercent { get; set; }

        /// <summary>
        /// Per-unit man-hour rates, the inverse direction of the UMPerManHour group further down.
        /// Nothing here keeps them reciprocal.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Man-Hours/Unit)" )]
        public Double? ManHoursPerUMAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Man Hours PerUM Average Variance" )]
        public Double? ManHoursPerUMAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Man Hours PerUM Average Variance Percent" )]
        public Double? ManHoursPerUMAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Man-Hours/Unit)" )]
        public Double? ManHoursPerUMForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Man-Hours/Unit)" )]
        public Double? ManHoursPerUMMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Man Hours PerUM Most Recent Variance" )]
        public Double? ManHoursPerUMMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Man Hours PerUM Most Recent Variance Percent" )]
        public Double? ManHoursPerUMMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Man-Hours/Unit)" )]
        public Double? ManHoursPerUMPlanned { get; set; }

        /// <summary>
        /// Planned man-hours at completion. ManHoursPlannedToDate and ManHoursRemaining are
        /// separate values beside it.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Man-Hours (at completion)" )]
        public Double? ManHoursPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Man-Hours (to-date)" )]
        public Double? ManHoursPlannedToDate { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Man-Hours Remaining" )]
        public Double? ManHoursRemaining { get; set; }

        /// <summary>
        /// To-date variance pair for man-hours. Its percent member ends the family.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Man-Hour Variance (to-date)" )]
        public Double? ManHoursVarianceToDate { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Man-Hour Variance (to-date)" )]
        public Double? ManHoursVarianceToDatePercent { get; set; }

        /// <summary>
        /// OptionalCode and PhaseCode are free strings with no format checked here.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Optional Code" )]
        public String OptionalCode { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Phase Code" )]
        public String PhaseCode { get; set; }

        /// <summary>
        /// The label text is "PredefinedI D" exactly as written, and displays built from the
        /// attribute show it that way.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "PredefinedI D" )]
        public Int32? PredefinedID { get; set; }

        /// <summary>
        /// Held as a bare Int32?, not an enum, so any integer passes through serialization. Its
        /// meaning rests with whoever reads it.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Production Driver" )]
        public Int32? ProductionDriver { get; set; }

        /// <summary>
        /// The quantity members are independent values. Nothing checks that complete plus remaining
        /// equals planned, so 40 complete and 70 remaining against 100 planned would pass through
        /// unchanged.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Quantity Complete" )]
        public Double? QuantityComplete { get; set; }

        /// <summary>
        /// Labelled Percent Complete, so displays show that label rather than a quantity-specific
        /// one.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Percent Complete" )]
        public Double? QuantityCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Quantity" )]
        public Double? QuantityPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Quantity Remaining" )]
        public Double? QuantityRemaining { get; set; }

        /// <summary>
        /// Schedule identifier as a string; it is unrelated to the ObjectReference members.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Schedule ID" )]
        public String ScheduleID { get; set; }

        /// <summary>
        /// The Shifts family has the same shape as Hours: a completed total plus per-unit rates,
        /// with no planned or remaining total.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Shifts Complete" )]
        public Double? ShiftsComplete { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Shifts/Unit)" )]
        public Double? ShiftsPerUMAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Shifts PerUM Average Variance" )]
        public Double? ShiftsPerUMAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Shifts PerUM Average Variance Percent" )]
        public Double? ShiftsPerUMAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Shifts/Unit)" )]
        public Double? ShiftsPerUMForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Shifts/Unit)" )]
        public Double? ShiftsPerUMMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Shifts PerUM Most Recent Variance" )]
        public Double? ShiftsPerUMMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Shifts PerUM Most Recent Variance Percent" )]
        public Double? ShiftsPerUMMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Shifts/Unit)" )]
        public Double? ShiftsPerUMPlanned { get; set; }

        /// <summary>
        /// Actual start. It may be present while FinishActual is null, and nothing here requires
        /// the other dates.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Actual Start" )]
        public DateTime? StartActual { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Start" )]
        public DateTime? StartPlanned { get; set; }

        /// <summary>
        /// Revenue appears only as two totals, actual and forecast. Unlike cost and profit, it has
        /// no planned, remaining or variance members.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Total Actual Revenue" )]
        public Double? TotalActualRevenue { get; set; }

        /// <summary>
        /// Start of the total cost family, labelled As-Built: actual, percent expended, forecast
        /// with its variance, planned at completion and to date, remaining, and variance. No
        /// currency is attached beyond CurrencyRef.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "As-Built Total Cost" )]
        public Double? TotalCostActual { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% of Total Cost Expended" )]
        public Double? TotalCostCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Total Cost" )]
        public Double? TotalCostForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Total Cost Variance" )]
        public Double? TotalCostForecastVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast % Total Cost Variance" )]
        public Double? TotalCostForecastVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Total Cost (at completion)" )]
        public Double? TotalCostPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Total Cost (to-date)" )]
        public Double? TotalCostPlannedToDate { get; set; }

        /// <summary>
        /// Remaining cost and its percentage are supplied values. For example, a planned cost of
        /// 1000 and an actual of 400 do not force 600 here.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Total Cost Remaining" )]
        public Double? TotalCostRemaining { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% of Total Cost Remaining" )]
        public Double? TotalCostRemainingPercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Total Cost Variance" )]
        public Double? TotalCostVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Total Cost Variance" )]
        public Double? TotalCostVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Total Forecast Revenue" )]
        public Double? TotalForecastRevenue { get; set; }

        /// <summary>
        /// Start of the total profit family, which mirrors the cost members. Profit is stored
        /// directly, not computed from revenue minus cost.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "As-Built Total Profit (to date)" )]
        public Double? TotalProfitActual { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% of Total Profit Remaining" )]
        public Double? TotalProfitCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Total Profit" )]
        public Double? TotalProfitForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Profit Variance" )]
        public Double? TotalProfitForecastVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast % Profit Variance" )]
        public Double? TotalProfitForecastVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Total Profit (at completion)" )]
        public Double? TotalProfitPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Total Profit (to date)" )]
        public Double? TotalProfitPlannedToDate { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Total Profit Remaining" )]
        public Double? TotalProfitRemaining { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Total Profit Variance" )]
        public Double? TotalProfitVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Total Profit Variance" )]
        public Double? TotalProfitVariancePercent { get; set; }

        /// <summary>
        /// Start of the six UMPer families (day, equipment-hour, hour, man-hour, shift), which are
        /// units per resource unit. Each has average, most recent, forecast, planned and two
        /// variance pairs.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Units/Day)" )]
        public Double? UMPerDayAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Day Average Variance" )]
        public Double? UMPerDayAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Day Average Variance Percent" )]
        public Double? UMPerDayAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Units/Day)" )]
        public Double? UMPerDayForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Units/Day)" )]
        public Double? UMPerDayMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Day Most Recent Variance" )]
        public Double? UMPerDayMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Day Most Recent Variance Percent" )]
        public Double? UMPerDayMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Units/Day)" )]
        public Double? UMPerDayPlanned { get; set; }

        /// <summary>
        /// Units per equipment-hour, the counterpart of the EquipHoursPerUM group.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Units/Equipment-Hour)" )]
        public Double? UMPerEquipHourAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Equip Hour Average Variance" )]
        public Double? UMPerEquipHourAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Equip Hour Average Variance Percent" )]
        public Double? UMPerEquipHourAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Units/Equipment-Hour)" )]
        public Double? UMPerEquipHourForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Units/Equipment-Hour)" )]
        public Double? UMPerEquipHourMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Equip Hour Most Recent Variance" )]
        public Double? UMPerEquipHourMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Equip Hour Most Recent Variance Percent" )]
        public Double? UMPerEquipHourMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Units/Equipment-Hour)" )]
        public Double? UMPerEquipHourPlanned { get; set; }

        /// <summary>
        /// Units per hour. The most-recent label further down contains a double space that is
        /// copied into displays.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Units/Hour)" )]
        public Double? UMPerHourAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Hour Average Variance" )]
        public Double? UMPerHourAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Hour Average Variance Percent" )]
        public Double? UMPerHourAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Units/Hour)" )]
        public Double? UMPerHourForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built  Production (Units/Hour)" )]
        public Double? UMPerHourMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Hour Most Recent Variance" )]
        public Double? UMPerHourMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Hour Most Recent Variance Percent" )]
        public Double? UMPerHourMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Units/Hour)" )]
        public Double? UMPerHourPlanned { get; set; }

        /// <summary>
        /// Units per man-hour, the counterpart of the ManHoursPerUM group.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Units/Man-Hour)" )]
        public Double? UMPerManHourAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Man Hour Average Variance" )]
        public Double? UMPerManHourAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Man Hour Average Variance Percent" )]
        public Double? UMPerManHourAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Units/Man-Hour)" )]
        public Double? UMPerManHourForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Units/Man-Hour)" )]
        public Double? UMPerManHourMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Man Hour Most Recent Variance" )]
        public Double? UMPerManHourMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Man Hour Most Recent Variance Percent" )]
        public Double? UMPerManHourMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Units/Man-Hour)" )]
        public Double? UMPerManHourPlanned { get; set; }

        /// <summary>
        /// Units per shift, the last UMPer family.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Avg As-Built Production (Units/Shift)" )]
        public Double? UMPerShiftAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Shift Average Variance" )]
        public Double? UMPerShiftAverageVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Shift Average Variance Percent" )]
        public Double? UMPerShiftAverageVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Production (Units/Shift)" )]
        public Double? UMPerShiftForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Latest As-Built Production (Units/Shift)" )]
        public Double? UMPerShiftMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Shift Most Recent Variance" )]
        public Double? UMPerShiftMostRecentVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "UM Per Shift Most Recent Variance Percent" )]
        public Double? UMPerShiftMostRecentVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Production (Units/Shift)" )]
        public Double? UMPerShiftPlanned { get; set; }

        /// <summary>
        /// Start of the unit cost family, which mirrors the total cost family per unit of measure.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "As-Built Unit Cost" )]
        public Double? UnitCostActual { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Cost Complete Percent" )]
        public Double? UnitCostCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Unit Cost" )]
        public Double? UnitCostForecast { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast Unit Cost Variance" )]
        public Double? UnitCostForecastVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Forecast % Unit Cost Variance" )]
        public Double? UnitCostForecastVariancePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Unit Cost (at completion)" )]
        public Double? UnitCostPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Unit Cost (to-date)" )]
        public Double? UnitCostPlannedToDate { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Cost Remaining" )]
        public Double? UnitCostRemaining { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Cost Variance" )]
        public Double? UnitCostVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Unit Cost Variance" )]
        public Double? UnitCostVariancePercent { get; set; }

        /// <summary>
        /// A bare Double factor. Nothing in this class applies it to any quantity or unit.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Of Measure Factor" )]
        public Double? UnitOfMeasureFactor { get; set; }

        /// <summary>
        /// Start of the unit profit family. Unlike total profit, it has no forecast members.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "As-Built Unit Profit (to date)" )]
        public Double? UnitProfitActual { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% of Unit Profit Remaining" )]
        public Double? UnitProfitCompletePercent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Unit Profit (at completion)" )]
        public Double? UnitProfitPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Planned Unit Profit (to date)" )]
        public Double? UnitProfitPlannedToDate { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Profit Remaining" )]
        public Double? UnitProfitRemaining { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "Unit Profit Variance" )]
        public Double? UnitProfitVariance { get; set; }

        [DataMember( EmitDefaultValue = false )]
        [Description( "% Unit Profit Variance" )]
        public Double? UnitProfitVariancePercent { get; set; }

        /// <summary>
        /// The label is just "Code", so displays show "Code" rather than a name mentioning WBS.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        [Description( "Code" )]
        public String WbsCode { get; set; }

        /// <summary>
        /// The CurrentBudget members carry no Description attributes, unlike most of the class.
        /// Together with CurrentBudgetUnitOfMeasureRef they form their own group.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Double? CurrentBudgetQuantity { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Double? CurrentBudgetManHours { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Double? CurrentBudgetUnitCost { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Double? CurrentBudgetTotalCost { get; set; }

        /// <summary>
        /// A Costs object, not a number. When null it is omitted like the other members.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Costs CurrentBudgetCosts { get; set; }

        /// <summary>
        /// The forecast method as a free string, with seven ForecastMethodIs flags below it.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public String ForecastMethod { get; set; }

        /// <summary>
        /// Nothing in this class keeps the seven ForecastMethodIs flags consistent with
        /// ForecastMethod or with each other. A payload may have several true, none true, or all
        /// omitted.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsPlanned { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsAverage { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsMostRecent { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsPlug { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsCurrentBudget { get; set; }

        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsSubordinates { get; set; }

        /// <summary>
        /// A false value here is written to the payload, while null is omitted, so "not None" and
        /// "unknown" stay distinguishable on the wire.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Boolean? ForecastMethodIsNone { get; set; }

        /// <summary>
        /// Free-text notes beside the forecast method, with no link to any particular flag.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public String ForecastMethodChangeNotes { get; set; }

        /// <summary>
        /// A second Costs object, kept separate from CurrentBudgetCosts.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Costs ForecastCosts { get; set; }

        /// <summary>
        /// Supplied separately from ManHoursComplete. A positive ManHoursComplete does not set this
        /// flag here.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Boolean? HasManHoursRecorded { get; set; }

        /// <summary>
        /// Last member. It mirrors HasManHoursRecorded for equipment-hours and is independent of
        /// EquipHoursComplete.
        /// </summary>
        [DataMember( EmitDefaultValue = false )]
        public Boolean? HasEquipHoursRecorded { get; set; }

    }

}
