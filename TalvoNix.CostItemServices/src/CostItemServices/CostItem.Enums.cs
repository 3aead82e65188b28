/*
 * Declares the enumerations and the award-check delegate nested in the partial CostItem class, so
 * other code refers to them as CostItem.AllocationTypes, CostItem.CostItemTypes and so on. No
 * logic runs here. Each enum's numbers come from its explicit values or from counting up one by
 * one. For that reason, the position of a member without an explicit value decides its number.
 */
namespace TalvoNix.CostItemServices
{
    using TalvoNix.DataFoundationServices;
    using TalvoNix.JobServices;
    using TalvoNix.JobServices.BenchmarkServices;
    using TalvoNix.JobServices.GUI;
    using TalvoNix.PayItemServices.Alternates;
    using TalvoNix.CostItemServices.Parametric;
    using System;

    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        /// <summary>
        /// Explicit values 0 to 3 keep each member's number fixed even if members are reordered,
        /// and default(AllocationTypes) is Quantity.
        /// </summary>
        public enum AllocationTypes
        {
            Quantity = 0,
            Percentage = 1,
            Proportionately = 2,
            UnitCost = 3
        }

        /// <summary>
        /// Implicit values run None 0, Quantities 1, Costs 2, All 3, so a field that is never set
        /// holds None.
        /// </summary>
        public enum AllowAsBuiltChoices
        {
            None,
            Quantities,
            Costs,
            All
        }

        /// <summary>
        /// The cost items a job takes from its template job (PayItemFactory.CopyStandardCostItems),
        /// tested as bits of CostItemType: every bit is set, so items of any type are taken and the
        /// copy handles each kind (dependent, business tax, bond, markup) itself.
        /// </summary>
        public enum StandardOrBTType
        {
            /// <summary>
            /// For this int-based enum, ~0 evaluates to -1, whose binary form has all 32 bits set.
            /// </summary>
            Template = ~0
        }

        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member. The rest follow in
        /// order; for example, Dependent is 2 and CONTINGENCY_COST_BREAKDOWN is 18.
        /// </summary>
        public enum CostItemTypes
        {
            CostItem = 1,
            Dependent,
            Markup,
            BusinessTax,
            Bond,
            Finance,
            DependentDirectCost,
            DependentIndirectCost,
            DependentManHours,
            DependentEquipHours,
            DependentResourceUtilization,
            DependentAssemblyUtilization,
            Actual,
            Reference,
            UNION_BREAKDOWN,
            ADDITIVE_COST_BREAKDOWN,
            RATEED_QUANTITY_COST_BREAKDOWN,
            CONTINGENCY_COST_BREAKDOWN
        }

        /// <summary>
        /// A handler returns the award answer as its bool result and must assign
        /// hasSpecialConditions on every return path, since C# requires out parameters to be set
        /// before returning.
        /// </summary>
        public delegate bool IsAwardedToPackagePriceQuoteEventHandler(CostItem costItem, out bool hasSpecialConditions);

        /// <summary>
        /// Values count up from None at 0 (Job is 1, Markup is 8, WBSItem is 25), so they do not
        /// line up with CostItemTypes, where Markup is 3. Inserting a member here shifts every
        /// later value.
        /// </summary>
        public enum PredefinedItemIds
        {
            None = 0,
            Job,
            DirectCostAddOn,
            IndirectCostAddOn,
            DirectCostEscalation,
            IndirectCostEscalation,
            GeneralExpense,
            JobManagement,
            Markup,
            DirectCostMarkup,
            IndirectCostMarkup,
            BusinessTax,
            Bond,
            Finance,
            DependentDirectCost,
            DependentIndirectCost,
            DependentManHours,
            DependentEquipHours,
            DependentResourceUtilization,
            DependentAssemblyUtilization,
            Disconnected,
            ForecastDetail,
            AssemblyComponent,
            AssemblyEmploymentPreview,
            MergePreview,
            // Predefined markup subjects (see DependentCostItemBase.GetPredefinedFilter) and the WBS item.
            WBSItem,
            Subcontractor,
            SubMarkup,
            Labor,
            Overhead,
            NonLaborMarkup,
            IndirectMarkup,
            Material,
            MaterialMarkup,
            Travel,
            CollegeLabor,
            CollegeLaborMarkup,
            CollegeOverhead,
            CollegeOverheadMarkup,
            UndergraduateOverhead,
            CostDriver,
            Cost,
            LaborExtension,
            Quantity,
            RequiredEmploymentRuleGroup,
            ForecastItemFuelAccounts,
            BidDocumentExpense,
            BidVentureExpense,
            Mobilization,
            Demobilization,
            JobSupport,
            Loss,
            ContingencyContributor,
        }

        /// <summary>
        /// Hours is 0 and so is the default driver. The others follow one by one, up to
        /// TakeoffDriven at 18.
        /// </summary>
        public enum ProductionDrivers
        {
            Hours = 0,
            DaysPerUM,
            UMPerEquipHour,
            EquipHours,
            EquipHoursPerUM,
            Days,
            HoursPerUM,
            ManHours,
            ManHoursPerUM,
            Shifts,
            ShiftsPerUM,
            UMPerDay,
            UMPerHour,
            UMPerManHour,
            UMPerShift,
            FixedDuration,
            FixedProduction,
            Manual,
            TakeoffDriven
        }

        /// <summary>
        /// NotSpecified is 0, so it is the value of a field that has never been set.
        /// </summary>
        public enum SubjectCostTypes
        {
            NotSpecified = 0,
            ChargeRate,
            BillingRate
        }
    }
}
