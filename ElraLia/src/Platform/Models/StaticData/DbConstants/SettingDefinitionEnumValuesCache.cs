/*
 * Defines one named long constant per setting definition: each key in the constructor's literal
 * becomes an EnumValue<long> carrying that name and number. That value is stored in the base
 * class's name-keyed dictionary and, where a public property has the same name, in that property
 * too. The constructor's Hydrate call resolves the Key and Value members of KeyValuePair<string,
 * long>, then passes every pair through Set, so the properties are only filled once construction
 * finishes. Callers read a setting as a typed property, by string through the base indexer, or by
 * enumerating the base collection.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using ElraLia.Platform.Models.Enums;

namespace ElraLia.Platform.Models.StaticData.DbConstants
{
    // ReSharper disable InconsistentNaming
    public class SettingDefinitionEnumValuesCache : EnumValuesObject<long>
    {
        /// <summary>
        /// Runs after the base class's field initializer has created the name-keyed dictionary, so
        /// Set can store into it during hydration. Every new instance repeats the reflection work
        /// for each entry. An empty key would make the base Hydrate throw ArgumentException, and
        /// any entries after it would not be applied.
        /// </summary>
        public SettingDefinitionEnumValuesCache()
        {
          // The collection initializer calls Add for each pair, so repeating a key throws
          // ArgumentException before Hydrate runs. Both lambdas must stay plain member accesses,
          // because Hydrate keeps only the member names, here Key and Value, and reads those by
          // reflection from each boxed pair. A key that matches no property below is still kept in
          // the base dictionary and reachable by string, but has no typed property.
          Hydrate(new Dictionary<string, long>
                                    {
                                        { "DummyPlatformSetting", 0L },
                                        { "SAPSalesOrderNumber", 1L },
                                        { "District", 2L },
                                        { "OpportunityId", 3L },
                                        { "Country", 4L },
                                        { "StateProvince", 5L },
                                        { "Owner", 6L },
                                        { "BenchmarkApprover", 7L },
                                        { "BenchmarkingStatus", 8L },
                                        { "EstimateClassification", 9L },
                                        { "Industry", 10L },
                                        { "Market", 11L },
                                        { "SubMarket", 12L },
                                        { "BenchmarkApprovedDate", 13L },
                                        { "AdditionalJobDescription", 14L },
                                        { "BenchmarkingStatuses", 15L },
                                        { "AllowProjectForecastMethods", 16L },
                                        { "RestrictHigherLevelProgressToForecastMethods", 17L },
                                        { "RestrictHigherLevelCostToForecastMethods", 18L },
                                        { "IntegrationRecurrenceBudget", 19L },
                                        { "IntegrationReccurenceBudgetWeekDay", 20L },
                                        { "IntegrationRecurrenceBudgetMonthDay", 21L },
                                        { "IntegrationRecurrenceBudgetTime", 22L },
                                        { "IntegrationRecurrenceForecast", 23L },
                                        { "IntegrationRecurrenceForecastWeekDay", 24L },
                                        { "IntegrationRecurrenceForecastMonthDay", 25L },
                                        { "IntegrationRecurrenceForecastTime", 26L },
                                        { "IntegrationRecurrenceQuantities", 27L },
                                        { "IntegrationRecurrenceQuantitiesWeekDay", 28L },
                                        { "IntegrationRecurrenceQuantitiesMonthDay", 29L },
                                        { "IntegrationRecurrenceQuantitiesTime", 30L },
                                        { "IntegrationRecurrenceSAPActuals", 31L },
                                        { "IntegrationRecurrenceSAPActualsWeekDay", 32L },
                                        { "IntegrationRecurrenceSAPActualsMonthDay", 33L },
                                        { "IntegrationRecurrenceSAPActualsTime", 34L },
                                        { "IntegrationRecurrenceWBS", 35L },
                                        { "IntegrationRecurrenceWBSWeekDay", 36L },
                                        { "IntegrationRecurrenceWBSMonthDay", 37L },
                                        { "IntegrationRecurrenceWBSTime", 38L },
                                        { "AccountCodeTag01Values", 39L },
                                        { "AccountCodeTag02Values", 40L },
                                        { "AccountCodeTag03Values", 41L },
                                        { "AccountCodeTag04Values", 42L },
                                        { "AccountCodeTag05Values", 43L },
                                        { "ControlNotificationAssignmentMethod", 44L },
                                        { "ControlNotificationAssignmentRoles", 45L },
                                        { "ControlNotificationAssignmentUsers", 46L },
                                        { "FiscalWeekEndDay", 47L },
                                        { "FiscalMonthEndDay", 48L },
                                        { "FiscalLastWeekday", 49L },
                                        { "FiscalPeriodClosingDay", 50L },
                                        { "FiscalMonthEndPlusDays", 51L },
                                        { "FiscalYearStartMonth", 52L },
                                        { "TrackJobProgressBy", 53L },
                                        { "PhaseCodesReadOnlyWhenAsBuilt", 54L },
                                        { "AutomaticPhaseCodeGeneration", 55L },
                                        { "AutomaticPhaseCodeGenerationMethod", 56L },
                                        { "AutomaticPhaseCodeGenerationStartValue", 57L },
                                        { "PercentCompleteRollUpMethod", 58L },
                                        { "PercentCompleteRollUpWeightMethod", 59L },
                                        { "CalculateManHoursRollUpBySumofContributingItems", 60L },
                                        { "CalculateCostItemPercentCompleteMethod", 61L },
                                        { "CapPercentageCompleteAt100", 62L },
                                        { "CBSMaintainedByLevel", 63L },
                                        { "CBSMaintenanceLevel", 64L },
                                        { "ControlCurrencyDecimals", 65L },
                                        { "ControlCostSummaryDecimals", 66L },
                                        { "ControlUnitCostDecimals", 67L },
                                        { "ControlQuantityDecimals", 68L },
                                        { "ControlPercentageDecimals", 69L },
                                        { "AllowCustomtInspectionOrg", 70L },
                                        { "AllowCustomInspectionProject", 71L },
                                        { "CustomInspectionTypes", 72L },
                                        { "DailyPlanningTimeCalculations", 73L },
                                        { "DailyPlanCurrencyDisplay", 74L },
                                        { "DailyPlanningWeekStartDay", 75L },
                                        { "DailyPlanningSignOutEnabled", 76L },
                                        { "DailyPlanningSignOutRequiredByEmployee", 77L },
                                        { "DailyPlanningSignOutAuthorizedAllowed", 78L },
                                        { "DailyPlanningSignOutDefaultNote", 79L },
                                        { "ProgressPastDaysForPlans", 80L },
                                        { "ProgressFutureDaysForPlans", 81L },
                                        { "EmployeeRegisterLowHours", 82L },
                                        { "EmployeeRegisterHighHours", 83L },
                                        { "RequireSignOutEquipment", 84L },
                                        { "AllowEquipmentInspectionOrg", 85L },
                                        { "AllowEquipmentInspectionProject", 86L },
                                        { "EquipmentInspectionTypes", 87L },
                                        { "InspectionReviewDays", 88L },
                                        { "PlanNotificationAssignmentMethod", 89L },
                                        { "PlanNotificationAssignmentRoles", 90L },
                                        { "PlanNotificationAssignmentUsers", 91L },
                                        { "CBSRiskLevels", 92L },
                                        { "CBSCCOValues", 93L },
                                        { "CBSStatusControlValues", 94L },
                                        { "CBSRollupCompareValues", 95L },
                                        { "CBSAreas", 96L },
                                        { "CBSPhases", 97L },
                                        { "CBSWorkTypes", 98L },
                                        { "CBSEstimators", 99L },
                                        { "CBSEstimateTag01Values", 100L },
                                        { "CBSEstimateTag02Values", 101L },
                                        { "CBSDGroups", 102L },
                                        { "CBSTag08Values", 103L },
                                        { "CBSIssueNumbers", 104L },
                                        { "CBSWBSClientCode01Values", 105L },
                                        { "CBSWBSClientCode02Values", 106L },
                                        { "CBSReworkValues", 107L },
                                        { "CBSTag16Values", 108L },
                                        { "CBSTag17Values", 109L },
                                        { "CBSTag18Values", 110L },
                                        { "CBSTag19Values", 111L },
                                        { "CBSTag21Values", 112L },
                                        { "CBSTag22Values", 113L },
                                        { "CBSTag23Values", 114L },
                                        { "CBSTag24Values", 115L },
                                        { "CBSTag25Values", 116L },
                                        { "PayItemBillingMethods", 117L },
                                        { "PayItemChangeOrders", 118L },
                                        { "PayItemTag03Values", 119L },
                                        { "FiscalPeriodClosingTime", 120L },
                                        { "FiscalPeriodClosingTimeZone", 121L },
                                        { "CECompleteThresholdforDeltafromStraightLineCalculation", 122L }
                                    },
                                    items => items.Key, items => items.Value);
        }

        /// <summary>
        /// Holds 0, which equals default(long), so the base Hydrate's early-exit check never fires
        /// for this pair and the loop reads both members to the end. The entry is still set,
        /// because only an empty name is rejected.
        /// </summary>
        public EnumValue<long> DummyPlatformSetting { get; protected set; }

        /// <summary>
        /// Through the explicit casts, (long)cache.SAPSalesOrderNumber gives 1 and
        /// (string)cache.SAPSalesOrderNumber gives its name; ToString returns the same name.
        /// </summary>
        public EnumValue<long> SAPSalesOrderNumber { get; protected set; }

        /// <summary>
        /// EnumValue is a struct, so this getter returns a copy, and assigning to
        /// cache.District.Value does not compile. The number is changed through the public Set,
        /// e.g. Set("District", 20L), which replaces both this property and the dictionary entry.
        /// </summary>
        public EnumValue<long> District { get; protected set; }

        public EnumValue<long> OpportunityId { get; protected set; }

        /// <summary>
        /// cache["Country"] finds this public property before looking in the dictionary and returns
        /// its value as a nullable whose Value is 4. A name that is neither a property nor a
        /// dictionary key returns null.
        /// </summary>
        public EnumValue<long> Country { get; protected set; }
        
        public EnumValue<long> StateProvince { get; protected set; }

        /// <summary>
        /// A derived class can assign this protected setter directly, but that bypasses the base
        /// dictionary. The indexer would then return the new value because it checks properties
        /// first, while enumeration still yields the hydrated one, 6.
        /// </summary>
        public EnumValue<long> Owner { get; protected set; }

        /// <summary>
        /// If its key were removed from the literal, this property would stay
        /// default(EnumValue&lt;long&gt;) with a null Name and a Value of 0. Casting that to string
        /// throws InvalidOperationException, and the indexer still returns it rather than null.
        /// </summary>
        public EnumValue<long> BenchmarkApprover { get; protected set; }

        public EnumValue<long> BenchmarkingStatus { get; protected set; }

        public EnumValue<long> EstimateClassification { get; protected set; }

        public EnumValue<long> Industry { get; protected set; }

        public EnumValue<long> Market { get; protected set; }
        
        public EnumValue<long> SubMarket { get; protected set; }

        public EnumValue<long> BenchmarkApprovedDate { get; protected set; }

        public EnumValue<long> AdditionalJobDescription { get; protected set; }

        /// <summary>
        /// Separate from BenchmarkingStatus (8). Reflection and the dictionary both compare names
        /// exactly and case-sensitively, so each spelling is its own entry with its own number,
        /// here 15.
        /// </summary>
        public EnumValue<long> BenchmarkingStatuses { get; protected set; }

        public EnumValue<long> AllowProjectForecastMethods { get; protected set; }

        public EnumValue<long> RestrictHigherLevelProgressToForecastMethods { get; protected set; }

        public EnumValue<long> RestrictHigherLevelCostToForecastMethods { get; protected set; }

        /// <summary>
        /// Starts a run of four consecutively numbered entries: the plain, WeekDay, MonthDay and
        /// Time entries here take 19 to 22. The Forecast, Quantities, SAPActuals and WBS runs
        /// follow the same pattern up to 38.
        /// </summary>
        public EnumValue<long> IntegrationRecurrenceBudget { get; protected set; }

        /// <summary>
        /// Its spelling matches its key in the literal, and that match is what binds value 20 here.
        /// Renaming only one side leaves this property at its default, with 20 kept only in the
        /// dictionary under the key's name.
        /// </summary>
        public EnumValue<long> IntegrationReccurenceBudgetWeekDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceBudgetMonthDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceBudgetTime { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceForecast { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceForecastWeekDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceForecastMonthDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceForecastTime { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceQuantities { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceQuantitiesWeekDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceQuantitiesMonthDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceQuantitiesTime { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceSAPActuals { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceSAPActualsWeekDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceSAPActualsMonthDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceSAPActualsTime { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceWBS { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceWBSWeekDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceWBSMonthDay { get; protected set; }

        public EnumValue<long> IntegrationRecurrenceWBSTime { get; protected set; }

        /// <summary>
        /// The tag number in these names feeds no calculation; the five AccountCodeTag entries
        /// simply take the literal values 39 to 43.
        /// </summary>
        public EnumValue<long> AccountCodeTag01Values { get; protected set; }

        public EnumValue<long> AccountCodeTag02Values { get; protected set; }

        public EnumValue<long> AccountCodeTag03Values { get; protected set; }

        public EnumValue<long> AccountCodeTag04Values { get; protected set; }

        public EnumValue<long> AccountCodeTag05Values { get; protected set; }

        public EnumValue<long> ControlNotificationAssignmentMethod { get; protected set; }

        public EnumValue<long> ControlNotificationAssignmentRoles { get; protected set; }

        public EnumValue<long> ControlNotificationAssignmentUsers { get; protected set; }

        public EnumValue<long> FiscalWeekEndDay { get; protected set; }

        public EnumValue<long> FiscalMonthEndDay { get; protected set; }

        public EnumValue<long> FiscalLastWeekday { get; protected set; }

        /// <summary>
        /// Numbers come only from the literal, not from similar names. This entry is 50, while the
        /// similarly named FiscalPeriodClosingTime and FiscalPeriodClosingTimeZone are 120 and 121
        /// near the end of the list.
        /// </summary>
        public EnumValue<long> FiscalPeriodClosingDay { get; protected set; }

        public EnumValue<long> FiscalMonthEndPlusDays { get; protected set; }

        public EnumValue<long> FiscalYearStartMonth { get; protected set; }

        public EnumValue<long> TrackJobProgressBy { get; protected set; }

        public EnumValue<long> PhaseCodesReadOnlyWhenAsBuilt { get; protected set; }

        public EnumValue<long> AutomaticPhaseCodeGeneration { get; protected set; }

        public EnumValue<long> AutomaticPhaseCodeGenerationMethod { get; protected set; }

        public EnumValue<long> AutomaticPhaseCodeGenerationStartValue { get; protected set; }

        public EnumValue<long> PercentCompleteRollUpMethod { get; protected set; }

        public EnumValue<long> PercentCompleteRollUpWeightMethod { get; protected set; }

        public EnumValue<long> CalculateManHoursRollUpBySumofContributingItems { get; protected set; }

        public EnumValue<long> CalculateCostItemPercentCompleteMethod { get; protected set; }

        /// <summary>
        /// The 100 is only part of the identifier; the stored value is 62.
        /// </summary>
        public EnumValue<long> CapPercentageCompleteAt100 { get; protected set; }

        public EnumValue<long> CBSMaintainedByLevel { get; protected set; }

        public EnumValue<long> CBSMaintenanceLevel { get; protected set; }

        public EnumValue<long> ControlCurrencyDecimals { get; protected set; }

        public EnumValue<long> ControlCostSummaryDecimals { get; protected set; }

        public EnumValue<long> ControlUnitCostDecimals { get; protected set; }

        public EnumValue<long> ControlQuantityDecimals { get; protected set; }

        public EnumValue<long> ControlPercentageDecimals { get; protected set; }

        /// <summary>
        /// Spelt exactly as its key, so Set binds value 70 here. AllowCustomInspectionProject (71)
        /// is a separate key, and a string lookup must use each spelling exactly as written.
        /// </summary>
        public EnumValue<long> AllowCustomtInspectionOrg { get; protected set; }

        public EnumValue<long> AllowCustomInspectionProject { get; protected set; }

        public EnumValue<long> CustomInspectionTypes { get; protected set; }

        public EnumValue<long> DailyPlanningTimeCalculations { get; protected set; }

        public EnumValue<long> DailyPlanCurrencyDisplay { get; protected set; }

        public EnumValue<long> DailyPlanningWeekStartDay { get; protected set; }

        public EnumValue<long> DailyPlanningSignOutEnabled { get; protected set; }

        public EnumValue<long> DailyPlanningSignOutRequiredByEmployee { get; protected set; }

        public EnumValue<long> DailyPlanningSignOutAuthorizedAllowed { get; protected set; }

        public EnumValue<long> DailyPlanningSignOutDefaultNote { get; protected set; }

        public EnumValue<long> ProgressPastDaysForPlans { get; protected set; }

        public EnumValue<long> ProgressFutureDaysForPlans { get; protected set; }

        public EnumValue<long> EmployeeRegisterLowHours { get; protected set; }

        public EnumValue<long> EmployeeRegisterHighHours { get; protected set; }

        public EnumValue<long> RequireSignOutEquipment { get; protected set; }

        public EnumValue<long> AllowEquipmentInspectionOrg { get; protected set; }

        public EnumValue<long> AllowEquipmentInspectionProject { get; protected set; }

        public EnumValue<long> EquipmentInspectionTypes { get; protected set; }

        /// <summary>
        /// Enumerating the cache yields the dictionary's copies of all hydrated entries, so a
        /// foreach meets this one as Name InspectionReviewDays with Value 88. Dictionary
        /// enumeration order should not be relied on.
        /// </summary>
        public EnumValue<long> InspectionReviewDays { get; protected set; }

        public EnumValue<long> PlanNotificationAssignmentMethod { get; protected set; }

        public EnumValue<long> PlanNotificationAssignmentRoles { get; protected set; }

        public EnumValue<long> PlanNotificationAssignmentUsers { get; protected set; }

        public EnumValue<long> CBSRiskLevels { get; protected set; }

        public EnumValue<long> CBSCCOValues { get; protected set; }

        public EnumValue<long> CBSStatusControlValues { get; protected set; }

        public EnumValue<long> CBSRollupCompareValues { get; protected set; }

        public EnumValue<long> CBSAreas { get; protected set; }

        public EnumValue<long> CBSPhases { get; protected set; }

        public EnumValue<long> CBSWorkTypes { get; protected set; }

        public EnumValue<long> CBSEstimators { get; protected set; }

        public EnumValue<long> CBSEstimateTag01Values { get; protected set; }

        public EnumValue<long> CBSEstimateTag02Values { get; protected set; }

        public EnumValue<long> CBSDGroups { get; protected set; }

        /// <summary>
        /// Tag numbers in the CBS names jump (08, then 16 to 19, then 21 to 25), but the stored
        /// values stay contiguous: this is 103, CBSTag16Values is 108, and CBSTag21Values follows
        /// CBSTag19Values as 112 after 111.
        /// </summary>
        public EnumValue<long> CBSTag08Values { get; protected set; }

        public EnumValue<long> CBSIssueNumbers { get; protected set; }

        public EnumValue<long> CBSWBSClientCode01Values { get; protected set; }

        public EnumValue<long> CBSWBSClientCode02Values { get; protected set; }

        public EnumValue<long> CBSReworkValues { get; protected set; }

        public EnumValue<long> CBSTag16Values { get; protected set; }

        public EnumValue<long> CBSTag17Values { get; protected set; }

        public EnumValue<long> CBSTag18Values { get; protected set; }

        public EnumValue<long> CBSTag19Values { get; protected set; }

        public EnumValue<long> CBSTag21Values { get; protected set; }

        public EnumValue<long> CBSTag22Values { get; protected set; }

        public EnumValue<long> CBSTag23Values { get; protected set; }

        public EnumValue<long> CBSTag24Values { get; protected set; }

        public EnumValue<long> CBSTag25Values { get; protected set; }

        public EnumValue<long> PayItemBillingMethods { get; protected set; }

        public EnumValue<long> PayItemChangeOrders { get; protected set; }

        public EnumValue<long> PayItemTag03Values { get; protected set; }

        public EnumValue<long> FiscalPeriodClosingTime { get; protected set; }

        public EnumValue<long> FiscalPeriodClosingTimeZone { get; protected set; }

        /// <summary>
        /// Adding a setting after this one means adding a key and value to the constructor's
        /// literal and, for typed access, a property with the identical name. Without the property,
        /// the entry is reachable only by string through the indexer or by enumeration.
        /// </summary>
        public EnumValue<long> CECompleteThresholdforDeltafromStraightLineCalculation { get; protected set; }
    }
    // ReSharper restore InconsistentNaming
}
