/*
 * Defines the enumerations that the web service contracts share for cost categories, drivers,
 * segments, curves, payment methods, resource types, tracking and production measures. Enums
 * marked [DataContract] are serialized as the string in each [EnumMember] Value, so those strings,
 * not the C# names, are what clients see. Enums without the attribute are serialized by member
 * name, so renaming a member changes the wire form. No member sets an explicit number, so each
 * underlying value is the member's position, and 0, the first member, is the default of every enum
 * here.
 */
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    /// <summary>
    /// Represents all the different categories of costs in
    /// the system.
    /// </summary>
    [DataContract]
    public enum CostCategory
    {
        /// <summary>
        /// The 103 members run in case-insensitive alphabetical order of their wire strings and
        /// take values 0 through 102, so adding a category in its alphabetical place renumbers
        /// every member after it; for example, WorkersCompensation would move from 102 to 103. An
        /// unset CostCategory is AdjustmentAllowance, value 0.
        /// </summary>
        [EnumMember(Value = "Adjustment Allowance")]
        AdjustmentAllowance,

        [EnumMember(Value = "Allowance")]
        Allowance,

        [EnumMember(Value = "Apprenticeship")]
        Apprenticeship,

        /// <summary>
        /// The wire string holds an ampersand where the C# name spells out And, so code that
        /// matches category text must compare against the Value, not the member name.
        /// </summary>
        [EnumMember(Value = "Bodily Injury & Property Damage")]
        BodilyInjuryAndPropertyDamage,

        [EnumMember(Value = "Business Taxes")]
        BusinessTaxes,

        [EnumMember(Value = "Construction Supplies")]
        ConstructionSupplies,

        [EnumMember(Value = "Contingency Allowance")]
        ContingencyAllowance,

        [EnumMember(Value = "Custom Category1")]
        CustomCategory1,

        [EnumMember(Value = "Fees")]
        Fees,

        [EnumMember(Value = "Fees Undefined1")]
        FeesUndefined1,

        [EnumMember(Value = "FICA")]
        FICA,

        [EnumMember(Value = "Finance Expense")]
        FinanceExpense,

        [EnumMember(Value = "FUTA")]
        FUTA,

        [EnumMember(Value = "Health & Welfare")]
        HealthAndWelfare,

        [EnumMember(Value = "Holiday")]
        Holiday,

        [EnumMember(Value = "Installed Equipment")]
        InstalledEquipment,

        [EnumMember(Value = "Installed Materials")]
        InstalledMaterials,

        [EnumMember(Value = "Job Bond")]
        JobBond,

        [EnumMember(Value = "Job Insurance")]
        JobInsurance,

        [EnumMember(Value = "Labor")]
        Labor,

        [EnumMember(Value = "Labor Base")]
        LaborBase,

        [EnumMember(Value = "Labor Burden")]
        LaborBurden,

        [EnumMember(Value = "Labor Fringes")]
        LaborFringes,

        [EnumMember(Value = "Labor Insurance")]
        LaborInsurance,

        [EnumMember(Value = "Labor Taxes")]
        LaborTaxes,

        [EnumMember(Value = "Materials")]
        Materials,

        /// <summary>
        /// The parenthesised part belongs to the wire string only; the member name drops the
        /// brackets and spaces.
        /// </summary>
        [EnumMember(Value = "OE Cost of Facilities Capital (Cfc)")]
        OECostOfFacilitiesCapitalCfc,

        [EnumMember(Value = "OE Depreciation")]
        OEDepreciation,

        [EnumMember(Value = "OE Fuel")]
        OEFuel,

        [EnumMember(Value = "OE Ground Engaging Components")]
        OEGroundEngagingComponents,

        [EnumMember(Value = "OE Insurance")]
        OEInsurance,

        [EnumMember(Value = "OE License")]
        OELicense,

        [EnumMember(Value = "OE Lube")]
        OELube,

        [EnumMember(Value = "OE Operation")]
        OEOperation,

        [EnumMember(Value = "OE Overhaul Labor")]
        OEOverhaulLabor,

        [EnumMember(Value = "OE Overhaul Parts")]
        OEOverhaulParts,

        [EnumMember(Value = "OE Overhead")]
        OEOverhead,

        [EnumMember(Value = "OE Ownership")]
        OEOwnership,

        [EnumMember(Value = "OE Repair Labor")]
        OERepairLabor,

        [EnumMember(Value = "OE Repair Parts")]
        OERepairParts,

        [EnumMember(Value = "OE Taxes")]
        OETaxes,

        [EnumMember(Value = "OE Tires & Tracks")]
        OETiresAndTracks,

        [EnumMember(Value = "OE Undefined Operation1")]
        OEUndefinedOperation1,

        [EnumMember(Value = "OE Undefined Ownership1")]
        OEUndefinedOwnership1,

        [EnumMember(Value = "Owned Equipment")]
        OwnedEquipment,

        [EnumMember(Value = "Pension")]
        Pension,

        [EnumMember(Value = "Premium")]
        Premium,

        /// <summary>
        /// The RE members mirror many OE members, such as Fuel, Lube and Repair Labor, but only RE
        /// has the rent and rental members, and only OE has depreciation, ownership and
        /// cost-of-capital members.
        /// </summary>
        [EnumMember(Value = "RE Finance Expense")]
        REFinanceExpense,

        [EnumMember(Value = "RE Fuel")]
        REFuel,

        [EnumMember(Value = "RE Ground Engaging Components")]
        REGroundEngagingComponents,

        [EnumMember(Value = "RE Insurance")]
        REInsurance,

        [EnumMember(Value = "RE License")]
        RELicense,

        [EnumMember(Value = "RE Lube")]
        RELube,

        [EnumMember(Value = "RE Operation")]
        REOperation,

        [EnumMember(Value = "RE Overhaul Labor")]
        REOverhaulLabor,

        [EnumMember(Value = "RE Overhaul Parts")]
        REOverhaulParts,

        [EnumMember(Value = "RE Overhead")]
        REOverhead,

        [EnumMember(Value = "RE Rent Expense")]
        RERentExpense,

        [EnumMember(Value = "RE Rental")]
        RERental,

        [EnumMember(Value = "RE Rental Taxes")]
        RERentalTaxes,

        [EnumMember(Value = "RE Repair Labor")]
        RERepairLabor,

        [EnumMember(Value = "RE Repair Parts")]
        RERepairParts,

        [EnumMember(Value = "RE Tires & Tracks")]
        RETiresAndTracks,

        [EnumMember(Value = "RE Undefined Operation1")]
        REUndefinedOperation1,

        [EnumMember(Value = "RE Undefined Rent1")]
        REUndefinedRent1,

        [EnumMember(Value = "Rented Equipment")]
        RentedEquipment,

        [EnumMember(Value = "Risk Allowance")]
        RiskAllowance,

        [EnumMember(Value = "Sales Taxes")]
        SalesTaxes,

        [EnumMember(Value = "Savings")]
        Savings,

        [EnumMember(Value = "Subcontract")]
        Subcontract,

        [EnumMember(Value = "Subcontract Bond")]
        SubcontractBond,

        [EnumMember(Value = "Subcontract Conditions")]
        SubcontractConditions,

        [EnumMember(Value = "Subcontract Price")]
        SubcontractPrice,

        [EnumMember(Value = "Subcontract Taxes")]
        SubcontractTaxes,

        [EnumMember(Value = "Subsistence")]
        Subsistence,

        [EnumMember(Value = "Supplies")]
        Supplies,

        [EnumMember(Value = "SUTA")]
        SUTA,

        /// <summary>
        /// Total sits at its alphabetical place, value 77, not at the end of the list, so the last
        /// member is WorkersCompensation, not a total.
        /// </summary>
        [EnumMember(Value = "Total")]
        Total,

        [EnumMember(Value = "Travel")]
        Travel,

        /// <summary>
        /// Members whose wire strings start with "Undefined" form one unbroken run, values 79
        /// through 100; by contrast, FeesUndefined1 sorts under F.
        /// </summary>
        [EnumMember(Value = "Undefined Allowance")]
        UndefinedAllowance,

        [EnumMember(Value = "Undefined Fees")]
        UndefinedFees,

        [EnumMember(Value = "Undefined Fringe1")]
        UndefinedFringe1,

        [EnumMember(Value = "Undefined Fringe2")]
        UndefinedFringe2,

        [EnumMember(Value = "Undefined Insurance1")]
        UndefinedInsurance1,

        [EnumMember(Value = "Undefined Insurance2")]
        UndefinedInsurance2,

        [EnumMember(Value = "Undefined Labor")]
        UndefinedLabor,

        [EnumMember(Value = "Undefined Labor Burden")]
        UndefinedLaborBurden,

        [EnumMember(Value = "Undefined Labor Fringes")]
        UndefinedLaborFringes,

        [EnumMember(Value = "Undefined Labor Insurance")]
        UndefinedLaborInsurance,

        [EnumMember(Value = "Undefined Labor Taxes")]
        UndefinedLaborTaxes,

        [EnumMember(Value = "Undefined Materials")]
        UndefinedMaterials,

        [EnumMember(Value = "Undefined OE Operation")]
        UndefinedOEOperation,

        [EnumMember(Value = "Undefined OE Ownership")]
        UndefinedOEOwnership,

        [EnumMember(Value = "Undefined Owned Equipment")]
        UndefinedOwnedEquipment,

        [EnumMember(Value = "Undefined RE Operation")]
        UndefinedREOperation,

        [EnumMember(Value = "Undefined RE Rental")]
        UndefinedRERental,

        [EnumMember(Value = "Undefined Rented Equipment")]
        UndefinedRentedEquipment,

        [EnumMember(Value = "Undefined Subcontract")]
        UndefinedSubcontract,

        [EnumMember(Value = "Undefined Supplies")]
        UndefinedSupplies,

        [EnumMember(Value = "Undefined Tax1")]
        UndefinedTax1,

        [EnumMember(Value = "Undefined Total")]
        UndefinedTotal,

        [EnumMember(Value = "Vacation")]
        Vacation,

        [EnumMember(Value = "Workers Compensation")]
        WorkersCompensation

    }

    /// <summary>
    /// Has no DataContract attribute, so it is serialized by name: Amount is value 0 and Rate is
    /// value 1.
    /// </summary>
    public enum CategoryCostType
    {
        Amount,
        Rate
    }

    /// <summary>
    /// Describes the different pieces of data used to determine
    /// what the cost is based on.
    /// </summary>
    [DataContract]
    public enum CostDriver
    {
        /// <summary>
        /// Only these three members exist, so a client value other than "CI Duration", "CI
        /// Quantity" or "Fixed" does not map to any member.
        /// </summary>
        [EnumMember(Value = "CI Duration")]
        CIDuration,

        [EnumMember(Value = "CI Quantity")]
        CIQuantity,

        [EnumMember(Value = "Fixed")]
        Fixed
    }

    /// <summary>
    /// Listed alphabetically by wire string, so BusinessOverhead is 0 and is the default segment.
    /// </summary>
    [DataContract]
    public enum CostSegment
    {
        [EnumMember(Value = "Business Overhead")]
        BusinessOverhead,

        [EnumMember(Value = "Direct Cost")]
        DirectCost,

        [EnumMember(Value = "Job Overhead")]
        JobOverhead
    }

    /// <summary>
    /// BackLoaded is 0, so a CostCurve left unset reads as BackLoaded, not as Linear, which is last
    /// at 3.
    /// </summary>
    [DataContract]
    public enum CostCurve
    {
        [EnumMember(Value = "Back Loaded")]
        BackLoaded,

        [EnumMember(Value = "Bell Shaped")]
        BellShaped,

        [EnumMember(Value = "Front Loaded")]
        FrontLoaded,

        [EnumMember(Value = "Linear")]
        Linear
    }

    /// <summary>
    /// Serialized by name, since there is no DataContract attribute; Detail is value 0 and the
    /// default.
    /// </summary>
    public enum CostSource
    {
        Detail,
        Plug,
        Quote
    }

    /// <summary>
    /// Direct, value 0, is the default when nothing is set.
    /// </summary>
    public enum TrackingDetailType
    {
        Direct,
        Timesheet
    }

    /// <summary>
    /// Serialized by member name, so renaming any of these three members changes what clients send
    /// and receive.
    /// </summary>
    public enum IndirectCostsSpreadType
    {
        IndividualCostCategory,
        TopLevelCostCategory,
        DirectCostContribution
    }
	
	/// <summary>
	/// CurrentUnitProfits is 0 and ForecastPrice is 1; with no DataContract attribute, the names
	/// are the wire form.
	/// </summary>
	public enum ForecastProfitType
    {
        CurrentUnitProfits,
        ForecastPrice
	}

	/// <summary>
	/// The periods go from shortest to longest, so Daily is 0 and Yearly is 3.
	/// </summary>
	public enum NonHourlyPeriodType
    {
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    /// <summary>
    /// TimeAndExpense goes on the wire as "Time &amp; Expenses", which differs from the member name
    /// in both the ampersand and the plural.
    /// </summary>
    [DataContract]
    public enum PaymentMethod
    {
        [EnumMember(Value = "Fixed Final Price")]
        FixedFinalPrice,

        [EnumMember(Value = "Time & Expenses")]
        TimeAndExpense,

        [EnumMember(Value = "Unit Price")]
        UnitPrice
    }

    /// <summary>
    /// CbsCode, value 0, is the default tracking type.
    /// </summary>
    public enum JobTrackingType
    {
        CbsCode,
        PhaseCode,
        Account
    }

    /// <summary>
    /// Three groups of five: Days through EquipHours (values 0 to 4), the same five units under
    /// UMPer (5 to 9), and the same five PerUM (10 to 14). Inserting a unit shifts the values of
    /// the later groups.
    /// </summary>
    public enum ProductionType
    {
        Days,
        Shifts,
        Hours,
        ManHours,
        EquipHours,
        UMPerDay,
        UMPerShift,
        UMPerHour,
        UMPerManHour,
        UMPerEquipHour,
        DaysPerUM,
        ShiftsPerUM,
        HoursPerUM,
        ManHoursPerUM,
        EquipHoursPerUM
    }

    /// <summary>
    /// Unlike the other contract enums, each Value here equals the member name with no spaces, so
    /// "InstalledMaterial" is serialized as written.
    /// </summary>
    [DataContract]
    public enum ResourceType
    {
        [EnumMember(Value = "Labor")]
        Labor,

        [EnumMember(Value = "Equipment")]
        Equipment,

        [EnumMember(Value = "InstalledMaterial")]
        InstalledMaterial,

        [EnumMember(Value = "Supply")]
        Supply,

        [EnumMember(Value = "Unique")]
        Unique,

        [EnumMember(Value = "InstalledEquipment")]
        InstalledEquipment,

        [EnumMember(Value = "RentedEquipment")]
        RentedEquipment
    }
}
