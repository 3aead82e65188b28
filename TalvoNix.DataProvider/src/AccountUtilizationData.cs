/*
 * Holds one account's utilization figures as plain auto-properties with no logic. These cover
 * codes and units, primary and secondary quantities, costs, twenty user tags, ten user-defined
 * strings, man-hour figures, benchmark statistics and quantity-contribution switches, plus nested
 * lists of category costs and utilized cost items. MappedTable and MappedProperty hold mapping
 * metadata for whatever reads them, and because MappedProperty derives from XmlElementAttribute,
 * the same attributes also set the XML element names XmlSerializer uses. Many numeric values have
 * a matching XmlIgnore'd ...Specified flag that starts false, so code that builds an instance for
 * export must set those flags for each value it wants written.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{   
    /// <summary>
    /// Entities combines two flags with bitwise OR, so a test for either flag matches this table;
    /// IsPublic=true restates the MappedTableAttribute default.
    /// </summary>
    [MappedTable("AccountUtilization", Entities=EntityFlags.CurrentEstimate | EntityFlags.AccountUtilizations, IsPublic=true)]
    public class AccountUtilizationData : BusinessObjectData
    {
       

        /// <summary>
        /// With IsNullable=false, XmlSerializer leaves out the UID element when the value is null
        /// instead of writing an xsi:nil element; the setting is also visible to any code that
        /// reads the attribute.
        /// </summary>
        [MappedProperty(IsNullable=false)]
        public string UID	{ get; set; }

        [MappedProperty(IsNullable=false)]
        public string Code { get; set; }

        [MappedProperty()]
        public string Description { get; set; }

        /// <summary>
        /// ElementName renames only the XML element, so this property is read and written as
        /// &lt;AutoQuantityPrimary&gt; while code keeps using IsQuantityCalculated;
        /// AutoQuantitySecondary below works the same way.
        /// </summary>
        [MappedProperty(ElementName="AutoQuantityPrimary")]
        public bool IsQuantityCalculated { get; set; }

        /// <summary>
        /// Quantity is written only while QuantitySpecified is true; for example, with Quantity =
        /// 12.5 and the flag left at its default false, no &lt;Quantity&gt; element is emitted, and
        /// reading a document that contains one sets the flag to true.
        /// </summary>
        [MappedProperty()]
        public double Quantity { get; set; }

        /// <summary>
        /// SourcePropertyName is a MappedProperty setting that XmlSerializer does not use, so the
        /// XML element keeps the member name UnitOfMeasure while the attribute records
        /// UnitOfMeasureUID as the source name; the other unit and currency members follow the same
        /// pattern.
        /// </summary>
        [MappedProperty(SourcePropertyName="UnitOfMeasureUID")]
        public string UnitOfMeasure { get; set; }

        [MappedProperty(SourcePropertyName="AlternateUnitOfMeasureUID")]
        public string AlternateUnitOfMeasure { get; set; }

        [XmlIgnore()]
        [XmlElement("IsTerminal")]
        public bool IsLeaf { get; set; }

        [MappedProperty(ElementName="AutoQuantitySecondary")]
        public bool IsSecondaryQuantityCalculated { get; set; }

        /// <summary>
        /// SecondaryQuantity is emitted only while SecondaryQuantitySpecified is true, just as
        /// Quantity depends on QuantitySpecified.
        /// </summary>
        [MappedProperty()]
        public double SecondaryQuantity { get; set; }

        [MappedProperty(SourcePropertyName="SecondaryUnitOfMeasureUID")]
        public string SecondaryUnitOfMeasure { get; set; }

        [MappedProperty(SourcePropertyName="AlternateSecondaryUnitOfMeasureUID")]
        public string AlternateSecondaryUnitOfMeasure { get; set; }

        [MappedProperty(SourcePropertyName="CurrencyUID")]
        public string Currency { get; set; }

        /// <summary>
        /// UnitCost and TotalCost are written only while UnitCostSpecified and TotalCostSpecified
        /// are true; this class does not derive TotalCost from Quantity and UnitCost, so each holds
        /// whatever was assigned or read.
        /// </summary>
        [MappedProperty()]
        public double UnitCost { get; set; }

        [MappedProperty()]
        public double TotalCost { get; set; }

        /// <summary>
        /// All twenty tags follow one pattern: each is a nested UserTagData element named Tag1 to
        /// Tag20 in XML, SourcePropertyName records the matching UserTagNUID name, and
        /// SetFromSource=false overrides the true default that the MappedPropertyAttribute
        /// constructor sets.
        /// </summary>
        [MappedProperty(SourcePropertyName="UserTag1UID", SetFromSource=false)]
        public UserTagData Tag1 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag2UID", SetFromSource=false)]
        public UserTagData Tag2 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag3UID", SetFromSource=false)]
        public UserTagData Tag3 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag4UID", SetFromSource=false)]
        public UserTagData Tag4 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag5UID", SetFromSource=false)]
        public UserTagData Tag5 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag6UID", SetFromSource=false)]
        public UserTagData Tag6 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag7UID", SetFromSource=false)]
        public UserTagData Tag7 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag8UID", SetFromSource=false)]
        public UserTagData Tag8 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag9UID", SetFromSource=false)]
        public UserTagData Tag9 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag10UID", SetFromSource=false)]
        public UserTagData Tag10 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag11UID", SetFromSource=false)]
        public UserTagData Tag11 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag12UID", SetFromSource=false)]
        public UserTagData Tag12 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag13UID", SetFromSource=false)]
        public UserTagData Tag13 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag14UID", SetFromSource=false)]
        public UserTagData Tag14 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag15UID", SetFromSource=false)]
        public UserTagData Tag15 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag16UID", SetFromSource=false)]
        public UserTagData Tag16 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag17UID", SetFromSource=false)]
        public UserTagData Tag17 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag18UID", SetFromSource=false)]
        public UserTagData Tag18 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag19UID", SetFromSource=false)]
        public UserTagData Tag19 { get; set; }

        [MappedProperty(SourcePropertyName="UserTag20UID", SetFromSource=false)]
        public UserTagData Tag20 { get; set; }

        /// <summary>
        /// The ten user-defined strings are written as User1 to User10 elements, so the member
        /// names UserDefined1 to UserDefined10 never appear in the XML.
        /// </summary>
        [MappedProperty(ElementName="User1")]
        public string UserDefined1 { get; set; }

        [MappedProperty(ElementName="User2")]
        public string UserDefined2 { get; set; }

        [MappedProperty(ElementName="User3")]
        public string UserDefined3 { get; set; }

        [MappedProperty(ElementName="User4")]
        public string UserDefined4 { get; set; }

        [MappedProperty(ElementName="User5")]
        public string UserDefined5 { get; set; }

        [MappedProperty(ElementName="User6")]
        public string UserDefined6 { get; set; }

        [MappedProperty(ElementName="User7")]
        public string UserDefined7 { get; set; }

        [MappedProperty(ElementName="User8")]
        public string UserDefined8 { get; set; }

        [MappedProperty(ElementName="User9")]
        public string UserDefined9 { get; set; }

        [MappedProperty(ElementName="User10")]
        public string UserDefined10 { get; set; }

        /// <summary>
        /// The man-hour and rate values from here through SecondaryQuantityRatio are stored
        /// doubles, not computed here. Each has a ...Specified flag below with the same member
        /// name, so a value reaches the XML only while its flag is true.
        /// </summary>
        [MappedProperty()]
        public double ManHours { get; set; }

        [MappedProperty()]
        public double NodeManHours { get; set; }

        [MappedProperty()]
        public double ManHoursMaintenance { get; set; }

        [MappedProperty()]
        public double NodeManHoursMaintenance { get; set; }

        [MappedProperty()]
        public double ManHoursWithMaintenance { get; set; }

        [MappedProperty()]
        public double NodeManHoursWithMaintenance { get; set; }

        [MappedProperty()]
        public double ManHoursPerUM { get; set; }

        [MappedProperty()]
        public double UMPerManHour { get; set; }

        [MappedProperty()]
        public double TotalCostPerManHour { get; set; }

        [MappedProperty()]
        public double LaborCostPerManHour { get; set; }

        [MappedProperty()]
        public double PrimaryQuantityRatio { get; set; }

        [MappedProperty()]
        public double SecondaryQuantityRatio { get; set; }

        /// <summary>
        /// XmlElement on a list writes each item as its own &lt;CategoryTotalCost&gt; element
        /// directly inside the account element, with no wrapping element; three CategoryCostData
        /// entries give three sibling elements, and a null list writes none.
        /// </summary>
        [XmlElement(ElementName="CategoryTotalCost")]
        public List<CategoryCostData> CategoryTotalCosts { get; set; }

        /// <summary>
        /// Utilized cost items are unwrapped the same way, one &lt;UtilizedCostItem&gt; element per
        /// list entry.
        /// </summary>
        [XmlElement(ElementName="UtilizedCostItem")]
        public List<AccountCostItemUtilizationData> UtilizedCostItems { get; set; }

        /// <summary>
        /// The fifteen benchmark statistics and the data-point count are stored values only;
        /// nothing here checks that Low, Average and High are ordered or that the figures agree
        /// with each other. Each is serialized only while its ...Specified flag is true.
        /// </summary>
        [MappedProperty()]
        public double BenchmarkManHoursPerUnitLow { get; set; }

        [MappedProperty()]
        public double BenchmarkManHoursPerUnitHigh { get; set; }

        [MappedProperty()]
        public double BenchmarkManHoursPerUnitAverage { get; set; }

        [MappedProperty()]
        public double BenchmarkManHoursPerUnitVariance { get; set; }

        [MappedProperty()]
        public double BenchmarkManHoursPerUnitStdDev { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitsPerManHourLow { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitsPerManHourHigh { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitsPerManHourAverage { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitsPerManHourVariance { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitsPerManHourStdDev { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitCostLow { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitCostHigh { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitCostAverage { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitCostVariance { get; set; }

        [MappedProperty()]
        public double BenchmarkUnitCostStdDev { get; set; }

        /// <summary>
        /// As an int, the count defaults to 0 and is written as a 0 element only once
        /// BenchmarkNumberOfDataPointsSpecified is set.
        /// </summary>
        [MappedProperty()]
        public int BenchmarkNumberOfDataPoints { get; set; }
        
        /// <summary>
        /// The three contribution switches use XML names of the form ContributeXToYQuantity; for
        /// example, IsQuantityContributorPrimaryToSecondary is read and written as
        /// &lt;ContributePrimaryToSecondaryQuantity&gt;.
        /// </summary>
        [MappedProperty(ElementName="ContributePrimaryToPrimaryQuantity")]
        public bool IsQuantityContributorPrimary { get; set; }

        [MappedProperty(ElementName="ContributePrimaryToSecondaryQuantity")]
        public bool IsQuantityContributorPrimaryToSecondary { get; set; }

        [MappedProperty(ElementName="ContributeSecondaryToSecondaryQuantity")]
        public bool IsQuantityContributorSecondary { get; set; }

        /// <summary>
        /// PayCost, the three category-cost lists after it and HiddenSort carry XmlIgnore and no
        /// MappedProperty, so they are never written to or read from XML and hold only what code
        /// assigns in memory.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public double PayCost { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public List<CategoryCostData> CategoryPayCosts { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public List<CategoryCostData> CurrentBudgetTotalCosts { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public List<CategoryCostData> OriginalBudgetTotalCosts { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public string HiddenSort { get; set; }
        
        /// <summary>
        /// The ...Specified flags are themselves XmlIgnore'd, so they never appear as elements.
        /// Each starts false as a bool default and changes only when code sets it, or, where its
        /// name matches a member, when the serializer finds that element.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool AutoQuantityPrimarySpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool QuantitySpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool AutoQuantitySecondarySpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool SecondaryQuantitySpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool UnitCostSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool TotalCostSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ManHoursSpecified { get; set; }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool NodeManHoursSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ManHoursMaintenanceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool NodeManHoursMaintenanceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ManHoursWithMaintenanceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool NodeManHoursWithMaintenanceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ManHoursPerUMSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool UMPerManHourSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool TotalCostPerManHourSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool LaborCostPerManHourSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool PrimaryQuantityRatioSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool SecondaryQuantityRatioSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkManHoursPerUnitLowSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkManHoursPerUnitHighSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkManHoursPerUnitAverageSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkManHoursPerUnitVarianceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkManHoursPerUnitStdDevSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitsPerManHourLowSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitsPerManHourHighSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitsPerManHourAverageSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitsPerManHourVarianceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitsPerManHourStdDevSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitCostLowSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitCostHighSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitCostAverageSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitCostVarianceSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkUnitCostStdDevSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BenchmarkNumberOfDataPointsSpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ContributePrimaryToPrimaryQuantitySpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ContributePrimaryToSecondaryQuantitySpecified { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool ContributeSecondaryToSecondaryQuantitySpecified { get; set; }
    }
}
