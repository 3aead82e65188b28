/*
 * Describes one cost item as a flat set of auto-properties, read both by the
 * MappedProperty/MappedTable attribute mapping and by the .NET XmlSerializer, with no logic of its
 * own. Scalar members carry MappedProperty attributes; some rename their source through
 * SourcePropertyName, and some narrow Entities to one of the five flags on the table attribute.
 * Lists hold category costs for the current estimate, plug costs and both budgets, plus child
 * items of this same class, so one instance can head a whole tree. XmlIgnore'd bool flags at the
 * end decide, member by member, whether a value is serialized at all.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TalvoNix;

namespace TalvoNix.DataProvider
{
	/// <summary>
	/// Five entity flags are listed here; members whose own attribute sets Entities to Schedule,
	/// OriginalBudget or CurrentBudget name just one of them, and the rest give no Entities value
	/// of their own.
	/// </summary>
	[MappedTable("CostItem",Entities=
		 EntityFlags.CurrentEstimate
		|EntityFlags.CurrentBudget
		|EntityFlags.OriginalBudget
		|EntityFlags.Changes
		|EntityFlags.Schedule,IsPublic=true)]
	public class CostItemData : BusinessObjectData
	{
		/// <summary>
		/// UID and WbsCode are the only members here marked IsNullable=false; CostItemDescriptor
		/// marks only its UID that way, so WbsCode is optional there but required here.
		/// </summary>
		[MappedProperty(IsNullable=false)]
		public string UID { get; set; }
		[MappedProperty(IsNullable=false)]
		public string WbsCode { get; set; }
		[MappedProperty]
		public string Code { get; set; }
		[MappedProperty]
		public string Description { get; set; }
		[MappedProperty]
		public string PhaseCode { get; set; }
		[MappedProperty]
		public string HiddenSort { get; set; }
		[MappedProperty]
		public string ScheduleID { get; set; }
		/// <summary>
		/// PlugDays has a PlugDaysSpecified flag further down, but this bool has none, so
		/// XmlSerializer writes SchedulePlugDays on every item, false included.
		/// </summary>
		[MappedProperty]
		public bool SchedulePlugDays { get; set; }
		[MappedProperty]
		public double PlugDays { get; set; }
		[MappedProperty]
		public bool IsScheduled { get; set; }
		[MappedProperty]
		public bool IsScheduleRolledUp { get; set; }
		/// <summary>
		/// Besides SourcePropertyName this attribute also sets CaptionPropertyName to
		/// IsScheduleWbsByUser, the only caption name given anywhere in these files.
		/// </summary>
		[MappedProperty(SourcePropertyName="IsScheduleWBS",CaptionPropertyName="IsScheduleWbsByUser")]
		public bool IsWbsElement { get; set; }
		/// <summary>
		/// The member name and its source name differ (IsTerminal against IsLeaf), so a search for
		/// IsLeaf reaches this member only through the attribute.
		/// </summary>
		[MappedProperty(SourcePropertyName="IsLeaf")]
		public bool IsTerminal { get; set; }
		
		[MappedProperty]
		public bool IsDelta { get; set; }
		/// <summary>
		/// Like RelativeDepth, the 25 user tags, AllocationSourceCostItem and SuspendedReasons,
		/// this member is marked SetFromSource=false, while IsDelta just above is mapped with
		/// defaults.
		/// </summary>
		[MappedProperty(SetFromSource=false)]
		public string DeltaFields { get; set; }
		
		/// <summary>
		/// Level and RelativeDepth are ints with no Specified flag, so both are written even when
		/// left at 0.
		/// </summary>
		[MappedProperty]
		public int Level { get; set; }
		[MappedProperty(SetFromSource=false)]
		public int RelativeDepth { get; set; }
		/// <summary>
		/// This member and the next three have Specified flags; since a flag starts false, setting
		/// ForecastQuantity = 12.5 alone writes nothing, and setting ForecastQuantitySpecified =
		/// true as well writes 12.5.
		/// </summary>
		[MappedProperty(SourcePropertyName="TakeOffQuantity")]
		public double ForecastQuantity { get; set; }
		[MappedProperty]
		public double PayQuantity { get; set; }
		/// <summary>
		/// The source name here is Days, yet a separate Days member further down has no
		/// SourcePropertyName; DurationDays and Days are distinct properties of this class.
		/// </summary>
		[MappedProperty(SourcePropertyName="Days")]
		public double DurationDays { get; set; }
		/// <summary>
		/// Mapped from a source named DaysPerPeriod, although the member name speaks of weeks.
		/// </summary>
		[MappedProperty(SourcePropertyName="DaysPerPeriod")]
		public double DaysPerWeek { get; set; }
		[MappedProperty]
		public double ShiftsPerDay { get; set; }
		[MappedProperty]
		public double HoursPerShift { get; set; }
		[MappedProperty]
		public double Hours { get; set; }
		[MappedProperty]
		public double HoursQuantity { get; set; }
		[MappedProperty]
		public double HoursSummary { get; set; }
		[MappedProperty]
		public double ManHours { get; set; }
		[MappedProperty]
		public double ManHoursQuantity { get; set; }
		/// <summary>
		/// ManHoursMaintenance is the only hours, days or shifts figure in this run with no
		/// Specified flag, so it is always written, 0 included.
		/// </summary>
		[MappedProperty]
		public double ManHoursMaintenance { get; set; }
		[MappedProperty]
		public double ManHoursSummary { get; set; }
		[MappedProperty]
		public double EquipHours { get; set; }
		[MappedProperty]
		public double EquipHoursQuantity { get; set; }
		[MappedProperty]
		public double EquipHoursSummary { get; set; }
		[MappedProperty]
		public double Days { get; set; }
		[MappedProperty]
		public double DaysQuantity { get; set; }
		[MappedProperty]
		public double Shifts { get; set; }
		[MappedProperty]
		public double ShiftsQuantity { get; set; }
		[MappedProperty]
		public double ShiftsSummary { get; set; }
		/// <summary>
		/// Each of the five UMPer rates and the five PerUM figures has its own Specified flag, and
		/// nothing here keeps the pairs consistent: setting UMPerHour to 4 leaves HoursPerUM at
		/// whatever it already held.
		/// </summary>
		[MappedProperty]
		public double UMPerDay { get; set; }
		[MappedProperty]
		public double UMPerShift { get; set; }
		[MappedProperty]
		public double UMPerHour { get; set; }
		[MappedProperty]
		public double UMPerManHour { get; set; }
		[MappedProperty]
		public double UMPerEquipHour { get; set; }
		[MappedProperty]
		public double DaysPerUM { get; set; }
		[MappedProperty]
		public double ShiftsPerUM { get; set; }
		[MappedProperty]
		public double HoursPerUM { get; set; }
		[MappedProperty]
		public double ManHoursPerUM { get; set; }
		[MappedProperty]
		public double EquipHoursPerUM { get; set; }
		[MappedProperty]
		public double ManCountQuantity { get; set; }
		[MappedProperty]
		public double EquipCountQuantity { get; set; }
		/// <summary>
		/// The three composite scale values have no Specified flags, so they are written on every
		/// item.
		/// </summary>
		[MappedProperty]
		public double DefaultScale1Composite { get; set; }
		[MappedProperty]
		public double DefaultScale2Composite { get; set; }
		[MappedProperty]
		public double DefaultScale3Composite { get; set; }
		[MappedProperty]
		public double DefaultWorkHours { get; set; }
		[MappedProperty]
		public double DefaultPayHours { get; set; }
		[MappedProperty]
		public double MinorityGoalAllowance { get; set; }
		/// <summary>
		/// All eight schedule dates carry Entities=Schedule and DataType "date" and each has a
		/// Specified flag; a DateTime cannot be null, so an unset date holds DateTime.MinValue and
		/// only its flag keeps it out of the XML.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime Start { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime Finish { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime EarlyStart { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime EarlyFinish { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime LateStart { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime LateFinish { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime ActualStart { get; set; }
		[MappedProperty(Entities=EntityFlags.Schedule,DataType="date")]
		public DateTime ActualFinish { get; set; }
		[MappedProperty]
		public bool HasAdjustmentValues { get; set; }
		/// <summary>
		/// These string references map from source names ending in UID; being reference types,
		/// XmlSerializer leaves them out when null, so they need no Specified flag.
		/// </summary>
		[MappedProperty(SourcePropertyName="UnitOfMeasureUID")]
		public string UnitOfMeasure { get; set; }
		[MappedProperty(SourcePropertyName="CurrencyUID")]
		public string Currency { get; set; }
		[MappedProperty(SourcePropertyName="CostSourceUID")]
		public string CostSource { get; set; }
		[MappedProperty(SourcePropertyName="CostSegmentUID")]
		public string CostSegment { get; set; }
		[MappedProperty(SourcePropertyName="QuantityDriverUID")]
		public string QuantityDriver { get; set; }
		[MappedProperty(SourcePropertyName="DefaultCostCurveUID")]
		public string DefaultCostCurve { get; set; }
		[MappedProperty(SourcePropertyName="WorkersCompOverrideUID")]
		public string WorkersCompOverride { get; set; }
		/// <summary>
		/// RevenuePercent and RevenueTotal each have a Specified flag; the class does not derive
		/// one from the other.
		/// </summary>
		[MappedProperty]
		public double RevenuePercent { get; set; }
		[MappedProperty(SourcePropertyName="RevenueTimingUID")]
		public string RevenueTiming { get; set; }
		[MappedProperty]
		public double RevenueTotal { get; set; }
		[MappedProperty(SourcePropertyName="PayItemUID")]
		public string PayItem { get; set; }
		[MappedProperty]
		public string PayItemLineNumber { get; set; }
		[MappedProperty]
		public string PayItemDescription { get; set; }
		/// <summary>
		/// The source name is QuotedCompanyName while the member is Awardee, so the two names match
		/// only through this attribute.
		/// </summary>
		[MappedProperty(SourcePropertyName="QuotedCompanyName")]
		public string Awardee { get; set; }
		/// <summary>
		/// Here Account is a string mapped from DefaultAccountUID, whereas FuelData holds an
		/// AccountDescriptor object under the same member name.
		/// </summary>
		[MappedProperty(SourcePropertyName="DefaultAccountUID")]
		public string Account { get; set; }
		[MappedProperty(SourcePropertyName="QuoteGroupUID")]
		public string QuoteGroup { get; set; }
		/// <summary>
		/// Each of the 25 tags is typed as a UserTagData object although its source name ends in
		/// UID, and each is marked SetFromSource=false; a null tag is simply omitted from the XML.
		/// </summary>
		[MappedProperty(SourcePropertyName="UserTag1UID",SetFromSource=false)]
		public UserTagData Tag1 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag2UID",SetFromSource=false)]
		public UserTagData Tag2 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag3UID",SetFromSource=false)]
		public UserTagData Tag3 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag4UID",SetFromSource=false)]
		public UserTagData Tag4 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag5UID",SetFromSource=false)]
		public UserTagData Tag5 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag6UID",SetFromSource=false)]
		public UserTagData Tag6 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag7UID",SetFromSource=false)]
		public UserTagData Tag7 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag8UID",SetFromSource=false)]
		public UserTagData Tag8 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag9UID",SetFromSource=false)]
		public UserTagData Tag9 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag10UID",SetFromSource=false)]
		public UserTagData Tag10 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag11UID",SetFromSource=false)]
		public UserTagData Tag11 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag12UID",SetFromSource=false)]
		public UserTagData Tag12 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag13UID",SetFromSource=false)]
		public UserTagData Tag13 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag14UID",SetFromSource=false)]
		public UserTagData Tag14 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag15UID",SetFromSource=false)]
		public UserTagData Tag15 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag16UID",SetFromSource=false)]
		public UserTagData Tag16 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag17UID",SetFromSource=false)]
		public UserTagData Tag17 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag18UID",SetFromSource=false)]
		public UserTagData Tag18 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag19UID",SetFromSource=false)]
		public UserTagData Tag19 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag20UID",SetFromSource=false)]
		public UserTagData Tag20 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag21UID",SetFromSource=false)]
		public UserTagData Tag21 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag22UID",SetFromSource=false)]
		public UserTagData Tag22 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag23UID",SetFromSource=false)]
		public UserTagData Tag23 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag24UID",SetFromSource=false)]
		public UserTagData Tag24 { get; set; }
		[MappedProperty(SourcePropertyName="UserTag25UID",SetFromSource=false)]
		public UserTagData Tag25 { get; set; }
		/// <summary>
		/// The fifteen UserDefined strings and the three text members after them map under their
		/// own names, with no source renaming.
		/// </summary>
		[MappedProperty]
		public string UserDefined1 { get; set; }
		[MappedProperty]
		public string UserDefined2 { get; set; }
		[MappedProperty]
		public string UserDefined3 { get; set; }
		[MappedProperty]
		public string UserDefined4 { get; set; }
		[MappedProperty]
		public string UserDefined5 { get; set; }
		[MappedProperty]
		public string UserDefined6 { get; set; }
		[MappedProperty]
		public string UserDefined7 { get; set; }
		[MappedProperty]
		public string UserDefined8 { get; set; }
		[MappedProperty]
		public string UserDefined9 { get; set; }
		[MappedProperty]
		public string UserDefined10 { get; set; }
		[MappedProperty]
		public string UserDefined11 { get; set; }
		[MappedProperty]
		public string UserDefined12 { get; set; }
		[MappedProperty]
		public string UserDefined13 { get; set; }
		[MappedProperty]
		public string UserDefined14 { get; set; }
		[MappedProperty]
		public string UserDefined15 { get; set; }
		[MappedProperty]
		public string DataSource { get; set; }
		[MappedProperty]
		public string ReferenceNumber { get; set; }
		[MappedProperty]
		public string Notes { get; set; }
		[MappedProperty]
		public bool UsePeriodQuantities { get; set; }
		/// <summary>
		/// Neither TotalCost nor UnitCost has a Specified flag, so both are written on every item,
		/// and nothing in the class computes one from the other or from a quantity.
		/// </summary>
		[MappedProperty]
		public double TotalCost { get; set; }
		[MappedProperty]
		public double UnitCost { get; set; }
		
		// child entities
		[XmlElement(ElementName="CECost")]
		public List<CategoryCostData> CurrentEstimateCosts { get; set; }
		
		/// <summary>
		/// Both current estimate lists hold CategoryCostData and differ only in element name,
		/// CECost or CEPlugCost, so that name alone routes an element to its list; XmlElement
		/// writes each entry as an unwrapped sibling element, and the lists carry no
		/// MappedProperty.
		/// </summary>
		[XmlElement(ElementName="CEPlugCost")]
		public List<CategoryCostData> CurrentEstimatePlugCosts { get; set; }
		
		/// <summary>
		/// Every mapped member in the original budget block sets Entities=OriginalBudget and keeps
		/// its own dates, quantity, man-hours, cost, unit and currency apart from the current
		/// estimate values above.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.OriginalBudget)]
		public bool HasOriginalBudget { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget)]
		public bool IsOriginalBudgetLeaf { get; set; }
		/// <summary>
		/// As with the schedule dates, an unset budget date holds DateTime.MinValue and is left out
		/// only while its Specified flag is false.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetStart { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetFinish { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetEarlyStart { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetEarlyFinish { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetLateStart { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetLateFinish { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetActualStart { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,DataType="date")]
		public DateTime OriginalBudgetActualFinish { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget)]
		public double OriginalBudgetQuantity { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget)]
		public double OriginalBudgetManHours { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget)]
		public double OriginalBudgetTotalCost { get; set; }
		/// <summary>
		/// The budget unit and currency are stored separately from UnitOfMeasure and Currency
		/// above, so a budget can differ from the current estimate in both.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.OriginalBudget,SourcePropertyName="OriginalBudgetUnitOfMeasureUID")]
		public string OriginalBudgetUnitOfMeasure { get; set; }
		[MappedProperty(Entities=EntityFlags.OriginalBudget,SourcePropertyName="OriginalBudgetCurrencyUID")]
		public string OriginalBudgetCurrency { get; set; }
		
		// child entities
		[XmlElement(ElementName="OriginalBudgetCost")]
		public List<CategoryCostData> OriginalBudgetCosts { get; set; }
		
		/// <summary>
		/// HasCurrentBudget and HasChildrenWithCurrentBudget are independent flags, each with its
		/// own Specified flag; nothing here sets the parent's value from its children.
		/// </summary>
		[MappedProperty(Entities=EntityFlags.CurrentBudget)]
		public bool HasCurrentBudget { get; set; }
		[MappedProperty(Entities=EntityFlags.CurrentBudget)]
		public bool HasChildrenWithCurrentBudget { get; set; }
		[MappedProperty(Entities=EntityFlags.CurrentBudget)]
		public double CurrentBudgetQuantity { get; set; }
		[MappedProperty(Entities=EntityFlags.CurrentBudget)]
		public double CurrentBudgetManHours { get; set; }
		[MappedProperty(Entities=EntityFlags.CurrentBudget)]
		public double CurrentBudgetTotalCost { get; set; }
		[MappedProperty(Entities=EntityFlags.CurrentBudget,SourcePropertyName="CurrentBudgetUnitOfMeasureUID")]
		public string CurrentBudgetUnitOfMeasure { get; set; }
		[MappedProperty(Entities=EntityFlags.CurrentBudget,SourcePropertyName="CurrentBudgetCurrencyUID")]
		public string CurrentBudgetCurrency { get; set; }
		
		// child entities
		[XmlElement(ElementName="CurrentBudgetCost")]
		public List<CategoryCostData> CurrentBudgetCosts { get; set; }
		
		// child entities
		[XmlElement(ElementName="CostItem")]
		public List<CostItemData> CostItems { get; set; }
		
		/// <summary>
		/// The CostItem list just above nests instances of this same class, so serializing one item
		/// walks its whole subtree; resource employments and account utilizations follow as
		/// unwrapped sibling elements of each item.
		/// </summary>
		[XmlElement(ElementName="ResourceEmployment")]
		public List<ResourceEmploymentData> ResourceEmployments { get; set; }
		
		[XmlElement(ElementName="AccountUtilization")]
		public List<AccountUtilizationData> AccountUtilizations { get; set; }
		
		[MappedProperty]
		public bool IsAllocated { get; set; }
		/// <summary>
		/// Holds a CostItemDescriptor, the four-member type in the next file, rather than a full
		/// CostItemData, and like the user tags is marked SetFromSource=false.
		/// </summary>
		[MappedProperty(SetFromSource=false)]
		public CostItemDescriptor AllocationSourceCostItem { get; set; }
		[MappedProperty]
		public bool IsAllowAsBuiltChoiceByUser { get; set; }
		[MappedProperty]
		public string AllowAsBuiltChoice { get; set; }
		[MappedProperty]
		public double DisplayedAssemblyQuantity { get; set; }
		/// <summary>
		/// DaysSummary is declared here, apart from the other days figures, but its
		/// DaysSummarySpecified flag sits with the rest in the block below.
		/// </summary>
		[MappedProperty]
		public double DaysSummary { get; set; }
		[MappedProperty]
		public bool HasResourcePeriods { get; set; }
		[MappedProperty]
		public bool HasPeriodCountMismatch { get; set; }
		[MappedProperty]
		public bool QuantityFlag { get; set; }
		[MappedProperty]
		public bool QuantityFlagWarning { get; set; }
		/// <summary>
		/// SecondaryQuantity has no Specified flag, unlike the main quantities, so it is always
		/// written.
		/// </summary>
		[MappedProperty]
		public double SecondaryQuantity { get; set; }
		[MappedProperty(SourcePropertyName="SecondaryUnitOfMeasureUID")]
		public string SecondaryUnitOfMeasure { get; set; }
		/// <summary>
		/// IsSuspended and IsSuspendedByUser are separate mapped bools, while SuspendedReasons is
		/// marked SetFromSource=false.
		/// </summary>
		[MappedProperty]
		public bool IsSuspended { get; set; }
		[MappedProperty]
		public bool IsSuspendedByUser { get; set; }
		[MappedProperty(SetFromSource=false)]
		public string SuspendedReasons { get; set; }
		/// <summary>
		/// These last three doubles have no Specified flags and are always serialized.
		/// </summary>
		[MappedProperty]
		public double WorkHoursPerDay { get; set; }
		[MappedProperty]
		public double WorkHoursPerDaySchedule { get; set; }
		[MappedProperty]
		public double ManHoursSummaryWithMaintenance { get; set; }
		
		/// <summary>
		/// XmlSerializer treats a public bool named after a member plus "Specified" as that
		/// member's presence flag: while false the member is skipped on write, and on read it is
		/// set true when the element appeared. XmlIgnore keeps the flags themselves out of the XML.
		/// They are plain auto-properties, so assigning PlugDays = 3 leaves PlugDaysSpecified false
		/// and nothing is written.
		/// </summary>
		[XmlIgnore]
		public bool PlugDaysSpecified { get; set; }
		[XmlIgnore]
		public bool ForecastQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool PayQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool StartSpecified { get; set; }
		[XmlIgnore]
		public bool FinishSpecified { get; set; }
		[XmlIgnore]
		public bool EarlyStartSpecified { get; set; }
		[XmlIgnore]
		public bool EarlyFinishSpecified { get; set; }
		[XmlIgnore]
		public bool LateStartSpecified { get; set; }
		[XmlIgnore]
		public bool LateFinishSpecified { get; set; }
		[XmlIgnore]
		public bool ActualStartSpecified { get; set; }
		[XmlIgnore]
		public bool ActualFinishSpecified { get; set; }
		/// <summary>
		/// These two bools have flags, so, unlike SchedulePlugDays or IsScheduled, a false value
		/// can be told apart from a missing one after reading.
		/// </summary>
		[XmlIgnore]
		public bool HasOriginalBudgetSpecified { get; set; }
		[XmlIgnore]
		public bool IsOriginalBudgetLeafSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetStartSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetFinishSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetEarlyStartSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetEarlyFinishSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetLateStartSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetLateFinishSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetActualStartSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetActualFinishSpecified { get; set; }
		/// <summary>
		/// A flag pairs with a member by exact name: DurationDaysSpecified belongs to DurationDays,
		/// not to the Days source name in its attribute, and renaming one side alone breaks the
		/// pairing.
		/// </summary>
		[XmlIgnore]
		public bool DurationDaysSpecified { get; set; }
		[XmlIgnore]
		public bool DaysPerWeekSpecified { get; set; }
		[XmlIgnore]
		public bool ShiftsPerDaySpecified { get; set; }
		[XmlIgnore]
		public bool HoursPerShiftSpecified { get; set; }
		[XmlIgnore]
		public bool HoursSpecified { get; set; }
		[XmlIgnore]
		public bool HoursQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool HoursSummarySpecified { get; set; }
		[XmlIgnore]
		public bool ManHoursSpecified { get; set; }
		[XmlIgnore]
		public bool ManHoursQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool ManHoursSummarySpecified { get; set; }
		[XmlIgnore]
		public bool EquipHoursSpecified { get; set; }
		[XmlIgnore]
		public bool EquipHoursQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool EquipHoursSummarySpecified { get; set; }
		[XmlIgnore]
		public bool DaysSpecified { get; set; }
		[XmlIgnore]
		public bool DaysQuantitySpecified { get; set; }
		/// <summary>
		/// Pairs with DaysSummary, declared far above after the child lists; the pairing goes by
		/// name, not by position.
		/// </summary>
		[XmlIgnore]
		public bool DaysSummarySpecified { get; set; }
		[XmlIgnore]
		public bool ShiftsSpecified { get; set; }
		[XmlIgnore]
		public bool ShiftsQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool ShiftsSummarySpecified { get; set; }
		[XmlIgnore]
		public bool UMPerDaySpecified { get; set; }
		[XmlIgnore]
		public bool UMPerShiftSpecified { get; set; }
		[XmlIgnore]
		public bool UMPerHourSpecified { get; set; }
		[XmlIgnore]
		public bool UMPerManHourSpecified { get; set; }
		[XmlIgnore]
		public bool UMPerEquipHourSpecified { get; set; }
		[XmlIgnore]
		public bool DaysPerUMSpecified { get; set; }
		[XmlIgnore]
		public bool ShiftsPerUMSpecified { get; set; }
		[XmlIgnore]
		public bool HoursPerUMSpecified { get; set; }
		[XmlIgnore]
		public bool ManHoursPerUMSpecified { get; set; }
		[XmlIgnore]
		public bool EquipHoursPerUMSpecified { get; set; }
		[XmlIgnore]
		public bool ManCountQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool EquipCountQuantitySpecified { get; set; }
		/// <summary>
		/// No flags exist for the three composite scale values declared between these members, so
		/// those are always written.
		/// </summary>
		[XmlIgnore]
		public bool DefaultWorkHoursSpecified { get; set; }
		[XmlIgnore]
		public bool DefaultPayHoursSpecified { get; set; }
		[XmlIgnore]
		public bool MinorityGoalAllowanceSpecified { get; set; }
		[XmlIgnore]
		public bool RevenuePercentSpecified { get; set; }
		[XmlIgnore]
		public bool RevenueTotalSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetManHoursSpecified { get; set; }
		[XmlIgnore]
		public bool OriginalBudgetTotalCostSpecified { get; set; }
		[XmlIgnore]
		public bool HasCurrentBudgetSpecified { get; set; }
		[XmlIgnore]
		public bool HasChildrenWithCurrentBudgetSpecified { get; set; }
		[XmlIgnore]
		public bool CurrentBudgetQuantitySpecified { get; set; }
		[XmlIgnore]
		public bool CurrentBudgetManHoursSpecified { get; set; }
		/// <summary>
		/// Value-type members without a flag here, such as TotalCost, UnitCost, Level and
		/// WorkHoursPerDay, are written unconditionally; the budget unit and currency strings need
		/// no flag.
		/// </summary>
		[XmlIgnore]
		public bool CurrentBudgetTotalCostSpecified { get; set; }
	}
}
