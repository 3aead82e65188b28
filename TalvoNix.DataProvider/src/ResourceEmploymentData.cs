/*
 * Holds one resource employment record: a resource reference, quantity, hours, unit and total
 * costs, billing values, tags and maintenance fields. It is annotated for the mapping attributes
 * and for XmlSerializer. It points at its resource through a ResourceDescriptor and at maintained
 * equipment through a ResourceEmploymentDescriptor, and nests per-scale costs as repeated Cost
 * elements. Value members pair with XmlIgnore flags ending in Specified, which control whether
 * XmlSerializer writes them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    /// <summary>
    /// This table is marked IsPublic = true, as are ResourceEmploymentDescriptor, ResourceTypeData
    /// and UserTagData. ResourceData and ResourceDescriptor are marked false.
    /// </summary>
    [MappedTable("ResourceEmployment", Entities = EntityFlags.CurrentEstimate, IsPublic = true)]
    public class ResourceEmploymentData : BusinessObjectData
    {
        #region Properties
        
        [MappedProperty(IsNullable = false)]
        public string UID { get; set; }

        /// <summary>
        /// Code is both non-nullable and SetFromSource = false, while UID keeps the default
        /// SetFromSource.
        /// </summary>
        [MappedProperty(SetFromSource = false, IsNullable = false)]
        public string Code { get; set; }

        [MappedProperty]
        public string Description { get; set; }

        /// <summary>
        /// Resource is a ResourceDescriptor, so only the resource's code and lookup identifiers are
        /// nested here, not a full ResourceData.
        /// </summary>
        [MappedProperty(SetFromSource = false)]
        public ResourceDescriptor Resource { get; set; }

        [MappedProperty(SetFromSource = false)]
        public string Assembly { get; set; }

        [MappedProperty(SetFromSource = false)]
        public AccountDescriptor Account { get; set; }

        /// <summary>
        /// ResourceCurve carries CostCurveUID as its source name, the same one that ResourceData's
        /// CostCurve uses.
        /// </summary>
        [MappedProperty(SourcePropertyName = "CostCurveUID")]
        public string ResourceCurve { get; set; }

        [MappedProperty(SourcePropertyName = "CostDriverUID")]
        public string CostDriver { get; set; }

        /// <summary>
        /// WorkersCompOverride is a string yet has its own Specified flag, so it is omitted while
        /// that flag is false even when a value is set. WorkersCompOverridePercent is paired with
        /// WorkersCompRate.
        /// </summary>
        [MappedProperty(SourcePropertyName = "WorkersCompOverrideUID")]
        public string WorkersCompOverride { get; set; }

        [MappedProperty(SourcePropertyName = "WorkersCompRate")]
        public double WorkersCompOverridePercent { get; set; }

        [MappedProperty]
        public double QuantityLessWaste { get; set; }

        [MappedProperty]
        public double Quantity { get; set; }
        
        [MappedProperty(SourcePropertyName = "UnitOfMeasureUID", SetFromSource = false)]
        public string UnitOfMeasure { get; set; }

        [MappedProperty]
        public double WastePercent { get; set; }

        [MappedProperty]
        public double ProductivityFactor { get; set; }

        [MappedProperty]
        public double UnitCost { get; set; }

        [MappedProperty]
        public double TotalCost { get; set; }

        [MappedProperty(SourcePropertyName = "CurrencyUID")]
        public string Currency { get; set; }

        /// <summary>
        /// The hour members cross over. WorkHours and PayHours take the source names
        /// ActualWorkHours and ActualPayHours, while DefaultWorkHours and DefaultPayHours take
        /// WorkHours and PayHours. So a source WorkHours value is paired with DefaultWorkHours, not
        /// with the WorkHours property.
        /// </summary>
        [MappedProperty(SourcePropertyName = "ActualWorkHours")] 
        public double WorkHours { get; set; }

        [MappedProperty(SourcePropertyName = "ActualPayHours")] 
        public double PayHours { get; set; }

        [MappedProperty(SourcePropertyName = "WorkHours")] 
        public double DefaultWorkHours { get; set; }

        [MappedProperty(SourcePropertyName = "PayHours")] 
        public double DefaultPayHours { get; set; }

        [MappedProperty]
        public double Scale1Composite { get; set; }

        [MappedProperty]
        public double Scale2Composite { get; set; }

        [MappedProperty]
        public double Scale3Composite { get; set; }

        /// <summary>
        /// LaborHours, EquipHours, LaborCount and EquipCount are SetFromSource = false, like the
        /// nine billing rate values below.
        /// </summary>
        [MappedProperty(SetFromSource = false)]
        public double LaborHours { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double EquipHours { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double LaborCount { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double EquipCount { get; set; }

        /// <summary>
        /// Each ResourceEmploymentCostData is written as its own Cost element directly under this
        /// element, with no wrapper. The list has no MappedProperty attribute.
        /// </summary>
        [XmlElement(ElementName="Cost")]
        public List<ResourceEmploymentCostData> EmploymentCosts { get; set; }

        /// <summary>
        /// These two billing totals carry a plain MappedProperty, unlike the nine billing rate
        /// values that follow, which are SetFromSource = false.
        /// </summary>
        [MappedProperty]
        public double UnitCostBilling { get; set; }

        [MappedProperty]
        public double TotalCostBilling { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRate1 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRate2 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRate3 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRateMarkup1 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRateMarkup2 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRateMarkup3 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRateMarkupPercent1 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRateMarkupPercent2 { get; set; }

        [MappedProperty(SetFromSource = false)]
        public double BillingRateMarkupPercent3 { get; set; }

        /// <summary>
        /// The tag source names here are UserTag1UID to UserTag3UID, not the Tag1UID to Tag3UID
        /// used by ResourceData.
        /// </summary>
        [MappedProperty(SourcePropertyName = "UserTag1UID", SetFromSource = false)]
        public UserTagData Tag1 { get; set; }
        
        [MappedProperty(SourcePropertyName = "UserTag2UID", SetFromSource = false)]
        public UserTagData Tag2 { get; set; }
        
        [MappedProperty(SourcePropertyName = "UserTag3UID", SetFromSource = false)]
        public UserTagData Tag3 { get; set; }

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

        /// <summary>
        /// IsMaintenanceLaborResourceEmployment and IsDelta are bools with no Specified flag, so
        /// XmlSerializer always writes them, including when they are false.
        /// </summary>
        [MappedProperty(SetFromSource = false)]
        public bool IsMaintenanceLaborResourceEmployment { get; set; }

        [MappedProperty(SetFromSource = false)]
        public ResourceEmploymentDescriptor MaintainedEquipmentResourceEmployment { get; set; }

        /// <summary>
        /// MaintenanceUnitCost and MaintenanceTotalCost are paired with MaintenanceLaborUnitCost
        /// and MaintenanceLaborTotalCost on the source side.
        /// </summary>
        [MappedProperty(SourcePropertyName = "MaintenanceLaborUnitCost")]
        public double MaintenanceUnitCost { get; set; }

        [MappedProperty(SourcePropertyName = "MaintenanceLaborTotalCost")] 
        public double MaintenanceTotalCost { get; set; }

        [MappedProperty]
        public bool IsDelta { get; set; }

        [MappedProperty(SetFromSource = false)]
        public string DeltaFields { get; set; }

        /// <summary>
        /// These are presence flags for XmlSerializer. A member is written only while its flag is
        /// true, and reading XML sets the flag when the element appears. For example, TotalCost = 0
        /// with TotalCostSpecified false emits no TotalCost element, so set the flag whenever a
        /// zero must appear.
        /// </summary>
        [XmlIgnore]
        public bool WorkersCompOverrideSpecified { get; set; }

        [XmlIgnore]
        public bool WorkersCompOverridePercentSpecified { get; set; }

        [XmlIgnore]
        public bool QuantityLessWasteSpecified { get; set; }

        [XmlIgnore]
        public bool WastePercentSpecified { get; set; }

        [XmlIgnore]
        public bool ProductivityFactorSpecified { get; set; }

        [XmlIgnore]
        public bool UnitCostSpecified { get; set; }

        [XmlIgnore]
        public bool TotalCostSpecified { get; set; }

        [XmlIgnore]
        public bool WorkHoursSpecified { get; set; }

        [XmlIgnore]
        public bool PayHoursSpecified { get; set; }

        [XmlIgnore]
        public bool DefaultWorkHoursSpecified { get; set; }

        [XmlIgnore]
        public bool DefaultPayHoursSpecified { get; set; }

        [XmlIgnore]
        public bool Scale1CompositeSpecified { get; set; }

        [XmlIgnore]
        public bool Scale2CompositeSpecified { get; set; }

        [XmlIgnore]
        public bool Scale3CompositeSpecified { get; set; }

        [XmlIgnore]
        public bool UnitCostBillingSpecified { get; set; }

        [XmlIgnore]
        public bool TotalCostBillingSpecified { get; set; }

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
        public bool MaintenanceUnitCostSpecified { get; set; }

        [XmlIgnore]
        public bool MaintenanceTotalCostSpecified { get; set; }

        [XmlIgnore]
        public bool LaborHoursSpecified { get; set; }

        [XmlIgnore]
        public bool EquipHoursSpecified { get; set; }

        [XmlIgnore]
        public bool LaborCountSpecified { get; set; }

        [XmlIgnore]
        public bool EquipCountSpecified { get; set; }

        /// <summary>
        /// Flags match their member by name, not by position, so QuantitySpecified governs Quantity
        /// even though it is declared far from it.
        /// </summary>
        [XmlIgnore]
        public bool QuantitySpecified { get; set; }
       
        #endregion
    }
}
