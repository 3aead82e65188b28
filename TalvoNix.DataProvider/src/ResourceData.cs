/*
 * Holds one resource record as a property bag. MappedProperty attributes mark each mapped member
 * and can give it a different source-side name, while XmlSerializer attributes shape how the
 * record is written to and read from XML. Rate rows are nested in ResourceRates. Each double and
 * bool value has a companion XmlIgnore flag ending in Specified, and that flag decides whether
 * XmlSerializer writes the value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    /// <summary>
    /// CurrentEstimate is 1, one of the nine bits summed into Project = 511, so Project &amp;
    /// CurrentEstimate is nonzero while ResourceTypes &amp; CurrentEstimate is zero.
    /// </summary>
    [MappedTable("Resource", Entities = EntityFlags.CurrentEstimate, IsPublic = false)]
    public class ResourceData : BusinessObjectData
    {
        #region Properties

        /// <summary>
        /// UID and Code are the only members of this class flagged IsNullable = false.
        /// </summary>
        [MappedProperty(IsNullable = false)]
        public string UID { get; set; }

        [MappedProperty(IsNullable = false)]
        public string Code { get; set; }

        [MappedProperty]
        public string Description { get; set; }

        /// <summary>
        /// ResourceType, Quantity, the three tags, the four fuel members and Account are the
        /// members here marked SetFromSource = false.
        /// </summary>
        [MappedProperty(SetFromSource = false)]
        public string ResourceType { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double Quantity { get; set; }

        [MappedProperty]
        public double DefaultQuantity { get; set; }

        [MappedProperty]
        public double WastePercent { get; set; }

        [MappedProperty]
        public double ProductivityFactor { get; set; }

        [MappedProperty]
        public double UtilizationCount { get; set; }

        /// <summary>
        /// SourcePropertyName gives the source-side name where it differs from the property name.
        /// Here the property drops the UID suffix, so UnitOfMeasure is paired with
        /// UnitOfMeasureUID, and the next five lookups follow the same pattern.
        /// </summary>
        [MappedProperty(SourcePropertyName = "UnitOfMeasureUID")]
        public string UnitOfMeasure { get; set; }

        [MappedProperty(SourcePropertyName = "CurrencyUID")]
        public string Currency { get; set; }

        [MappedProperty(SourcePropertyName = "ResourceFileUID")]
        public string ResourceFile { get; set; }

        [MappedProperty(SourcePropertyName = "WageZoneUID")]
        public string WageZone { get; set; }

        [MappedProperty(SourcePropertyName = "OrganizationalCategoryUID")]
        public string OrganizationalCategory { get; set; }

        [MappedProperty(SourcePropertyName = "GeographicAreaUID")]
        public string GeographicArea { get; set; }

        /// <summary>
        /// The tag members are whole UserTagData objects, while their source names are the Tag1UID
        /// to Tag3UID identifiers.
        /// </summary>
        [MappedProperty(SourcePropertyName = "Tag1UID", SetFromSource = false)]
        public UserTagData Tag1 { get; set; }

        [MappedProperty(SourcePropertyName = "Tag2UID", SetFromSource = false)]
        public UserTagData Tag2 { get; set; }

        [MappedProperty(SourcePropertyName = "Tag3UID", SetFromSource = false)]
        public UserTagData Tag3 { get; set; }

        /// <summary>
        /// UserDefined1 to UserDefined10 are paired with UserField1 to UserField10 on the source
        /// side. The five UserDefined members of ResourceEmploymentData have no SourcePropertyName.
        /// </summary>
        [MappedProperty(SourcePropertyName = "UserField1")]
        public string UserDefined1 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField2")]
        public string UserDefined2 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField3")]
        public string UserDefined3 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField4")]
        public string UserDefined4 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField5")]
        public string UserDefined5 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField6")]
        public string UserDefined6 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField7")]
        public string UserDefined7 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField8")]
        public string UserDefined8 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField9")]
        public string UserDefined9 { get; set; }

        [MappedProperty(SourcePropertyName = "UserField10")]
        public string UserDefined10 { get; set; }

        /// <summary>
        /// DataSource names SourceSystemName as its source, the same name the SourceSystemName
        /// property below uses by default, so two members carry one source name.
        /// </summary>
        [MappedProperty(SourcePropertyName = "SourceSystemName")]
        public string DataSource { get; set; }

        [MappedProperty]
        public string SourceJobCode { get; set; }

        [MappedProperty]
        public string SourceSystemName { get; set; }

        [MappedProperty]
        public string SourceSystemID { get; set; }

        [MappedProperty(SourcePropertyName = "QuotedCompanyName")]
        public string Awardee { get; set; }

        #region Add-on Cost in New Theme

        /// <summary>
        /// Of the four fuel members, FuelConsumption and FuelUnitCost have Specified flags.
        /// FuelType and FuelCostCategoryCode are strings, so XmlSerializer leaves them out of the
        /// XML only when they are null.
        /// </summary>
        [MappedProperty(SetFromSource = false)]
        public string FuelType { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double FuelConsumption { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double FuelUnitCost { get; set; }

        [MappedProperty(SetFromSource = false)]
        public string FuelCostCategoryCode { get; set; }

        #endregion

        /// <summary>
        /// XmlElement on a list makes XmlSerializer write each ResourceRateData as its own Rate
        /// element directly under this element, with no wrapping element. An empty list writes no
        /// Rate elements. This member has no MappedProperty attribute.
        /// </summary>
        [XmlElement(ElementName = "Rate")]
        public List<ResourceRateData> ResourceRates { get; set; }

        /// <summary>
        /// These three members carry IsUsingWageScaleFactors, WageScale2Factor and WageScale3Factor
        /// as source names. There is no member for a scale 1 factor.
        /// </summary>
        [MappedProperty(SourcePropertyName = "IsUsingWageScaleFactors")]
        public bool UseBaseWageFactors { get; set; }

        [MappedProperty(SourcePropertyName = "WageScale2Factor")]
        public double BaseWageScale2Factor { get; set; }

        [MappedProperty(SourcePropertyName = "WageScale3Factor")]
        public double BaseWageScale3Factor { get; set; }

        [MappedProperty]
        public double MaintenanceManHours { get; set; }

        [MappedProperty(SourcePropertyName = "QuoteGroupUID")]
        public string QuoteGroup { get; set; }

        [MappedProperty(SetFromSource = false)]
        public AccountDescriptor Account { get; set; }

        [MappedProperty(SourcePropertyName = "CostDriverUID")]
        public string CostDriver { get; set; }

        [MappedProperty(SourcePropertyName = "CostCurveUID")]
        public string CostCurve { get; set; }

        [MappedProperty(SourcePropertyName = "MinorityGoalAllowance")]
        public double MinorityPercentage { get; set; }

        [MappedProperty(SourcePropertyName = "IsTaxStandard")]
        public bool ApplyStandardTax { get; set; }

        [MappedProperty]
        public double SalesTaxRate { get; set; }

        /// <summary>
        /// IsNonHourlyChargeRateEnabled is paired with IsNonHourlyPeriodEnabled, while PeriodType
        /// through HoursPerPeriod below keep their own names.
        /// </summary>
        [MappedProperty(SourcePropertyName = "IsNonHourlyPeriodEnabled")]
        public bool IsNonHourlyChargeRateEnabled { get; set; }

        [MappedProperty]
        public string PeriodType { get; set; }

        [MappedProperty]
        public double AmountPerPeriod { get; set; }

        [MappedProperty]
        public double UtilizedDays { get; set; }

        [MappedProperty]
        public double UtilizedWeeks { get; set; }

        [MappedProperty]
        public double UtilizedMonths { get; set; }

        [MappedProperty]
        public double UtilizedYears { get; set; }

        [MappedProperty]
        public double UtilizedPeriods { get; set; }

        [MappedProperty]
        public double HoursPerPeriod { get; set; }

        [MappedProperty]
        public string Notes { get; set; }

        /// <summary>
        /// The billing members come in three numbered slots, each with a rate, a markup, a markup
        /// percent and a driver string. The nine doubles each have a Specified flag and the three
        /// drivers do not.
        /// </summary>
        [MappedProperty]
        public double BillingRate1 { get; set; }

        [MappedProperty]
        public double BillingRate2 { get; set; }

        [MappedProperty]
        public double BillingRate3 { get; set; }

        [MappedProperty]
        public double BillingRateMarkup1 { get; set; }

        [MappedProperty]
        public double BillingRateMarkup2 { get; set; }

        [MappedProperty]
        public double BillingRateMarkup3 { get; set; }

        [MappedProperty]
        public double BillingRateMarkupPercent1 { get; set; }

        [MappedProperty]
        public double BillingRateMarkupPercent2 { get; set; }

        [MappedProperty]
        public double BillingRateMarkupPercent3 { get; set; }

        [MappedProperty]
        public string BillingInfoDriver1 { get; set; }

        [MappedProperty]
        public string BillingInfoDriver2 { get; set; }

        [MappedProperty]
        public string BillingInfoDriver3 { get; set; }

        /// <summary>
        /// Both source names here include Labor: AutoCalcMaintenanceLaborManHours and
        /// UseDefaultMaintenanceLaborAssembly.
        /// </summary>
        [MappedProperty(SourcePropertyName = "AutoCalcMaintenanceLaborManHours")]
        public bool AutoCalcMaintenanceManHours { get; set; }

        [MappedProperty(SourcePropertyName = "UseDefaultMaintenanceLaborAssembly")]
        public bool UseDefaultMaintenanceAssembly { get; set; }

        [MappedProperty]
        public double MaintenanceManHourFactor { get; set; }

        /// <summary>
        /// XmlSerializer treats a public bool named after a member plus Specified as that member's
        /// presence flag. When the flag is false the member is not written, and when XML is read
        /// the flag becomes true if the element was present; XmlIgnore keeps the flag itself out of
        /// the XML. For example, Quantity = 12.5 with QuantitySpecified false writes no Quantity
        /// element, and the element appears only once the flag is set true.
        /// </summary>
        [XmlIgnore]
        public bool QuantitySpecified { get; set; }
        
        [XmlIgnore]
        public bool DefaultQuantitySpecified { get; set; }

        [XmlIgnore]
        public bool WastePercentSpecified { get; set; }

        [XmlIgnore]
        public bool ProductivityFactorSpecified { get; set; }

        [XmlIgnore]
        public bool UtilizationCountSpecified { get; set; }

        [XmlIgnore]
        public bool FuelConsumptionSpecified { get; set; }

        [XmlIgnore]
        public bool FuelUnitCostSpecified { get; set; }

        /// <summary>
        /// Flags on bool members work the same way. UseBaseWageFactors = false with its flag true
        /// writes an explicit false, and with its flag false writes nothing. After reading, a false
        /// flag means the element was absent rather than false.
        /// </summary>
        [XmlIgnore]
        public bool UseBaseWageFactorsSpecified { get; set; }

        [XmlIgnore]
        public bool BaseWageScale2FactorSpecified { get; set; }

        [XmlIgnore]
        public bool BaseWageScale3FactorSpecified { get; set; }

        [XmlIgnore]
        public bool MaintenanceManHoursSpecified { get; set; }

        [XmlIgnore]
        public bool MinorityPercentageSpecified { get; set; }

        [XmlIgnore]
        public bool ApplyStandardTaxSpecified { get; set; }

        [XmlIgnore]
        public bool SalesTaxRateSpecified { get; set; }

        [XmlIgnore]
        public bool IsNonHourlyChargeRateEnabledSpecified { get; set; }

        [XmlIgnore]
        public bool AmountPerPeriodSpecified { get; set; }

        [XmlIgnore]
        public bool UtilizedDaysSpecified { get; set; }

        [XmlIgnore]
        public bool UtilizedWeeksSpecified { get; set; }

        [XmlIgnore]
        public bool UtilizedMonthsSpecified { get; set; }

        [XmlIgnore]
        public bool UtilizedYearsSpecified { get; set; }

        [XmlIgnore]
        public bool UtilizedPeriodsSpecified { get; set; }

        [XmlIgnore]
        public bool HoursPerPeriodSpecified { get; set; }

        [XmlIgnore]
        public bool BillingRate1Specified { get; set; }

        [XmlIgnore]
        public bool BillingRate2Specified { get; set; }

        [XmlIgnore]
        public bool BillingRate3Specified { get; set; }

        [XmlIgnore]
        public bool BillingRateMarkup1Specified { get; set; }

        [XmlIgnore]
        public bool BillingRateMarkup2Specified { get; set; }

        [XmlIgnore]
        public bool BillingRateMarkup3Specified { get; set; }

        [XmlIgnore]
        public bool BillingRateMarkupPercent1Specified { get; set; }

        [XmlIgnore]
        public bool BillingRateMarkupPercent2Specified { get; set; }

        [XmlIgnore]
        public bool BillingRateMarkupPercent3Specified { get; set; }

        [XmlIgnore]
        public bool AutoCalcMaintenanceManHoursSpecified { get; set; }

        [XmlIgnore]
        public bool UseDefaultMaintenanceAssemblySpecified { get; set; }

        [XmlIgnore]
        public bool MaintenanceManHourFactorSpecified { get; set; }

        #endregion
    }
}
