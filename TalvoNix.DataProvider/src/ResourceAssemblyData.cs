using System.Collections.Generic;
using System.Xml.Serialization;
namespace TalvoNix.DataProvider
{
  /// <summary>
  /// Resource assembly, mapped to ResourceAssembly for the CurrentEstimate set; its members are
  /// serialized as AssemblyMember elements.
  /// </summary>
  [MappedTable("ResourceAssembly", Entities = EntityFlags.CurrentEstimate, IsPublic = true)]
  public class ResourceAssemblyData : BusinessObjectData
  {
    /// <summary>
    /// "UID"
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string UID { get; set; }

    /// <summary>
    /// "Code" 
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string Code { get; set; }

    /// <summary>
    /// "Description"
    /// </summary>
    [MappedProperty()]
    public string Description { get; set; }

    /// <summary>
    /// "Quantity"
    /// </summary>
    [MappedProperty()]
    public double Quantity { get; set; }

    /// <summary>
    /// "UnitOfMeasure", "UnitOfMeasureUID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UnitOfMeasureUID")]
    public string UnitOfMeasure { get; set; }

    /// <summary>
    /// "Currency", "CurrencyUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "CurrencyUID")]
    public string Currency { get; set; }

    /// <summary>
    /// "ResourceFile", "ResourceFileUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "ResourceFileUID")]
    public string ResourceFile { get; set; }

    /// <summary>
    /// "WageZone", "WageZoneUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "WageZoneUID")]
    public string WageZone { get; set; }

    /// <summary>
    /// "OrganizationalCategory", "OrganizationalCategoryUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "OrganizationalCategoryUID")]
    public string OrganizationalCategory { get; set; }

    /// <summary>
    /// "GeographicArea", "GeographicAreaUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "GeographicAreaUID")]
    public string GeographicArea { get; set; }

    /// <summary>
    /// "Tag1" of type UserTagDescriptor, "Tag1UID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "Tag1UID", SetFromSource = false)]
    public UserTagData Tag1 { get; set; }

    /// <summary>
    /// "Tag2" of type UserTagDescriptor, "Tag2UID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "Tag2UID", SetFromSource = false)]
    public UserTagData Tag2 { get; set; }

    /// <summary>
    /// "Tag3" of type UserTagDescriptor, "Tag3UID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "Tag3UID", SetFromSource = false)]
    public UserTagData Tag3 { get; set; }

    /// <summary>
    /// "ManCount"
    /// </summary>
    [MappedProperty()]
    public double ManCount { get; set; }

    /// <summary>
    /// "EquipmentCount"
    /// </summary>
    [MappedProperty()]
    public double EquipmentCount { get; set; }

    /// <summary>
    /// "UtilizationCount"
    /// </summary>
    [MappedProperty()]
    public double UtilizationCount { get; set; }

    /// <summary>
    /// "UtilizationHours"
    /// </summary>
    [MappedProperty()]
    public double UtilizationHours { get; set; }

    /// <summary>
    /// "AssemblyMember"
    /// </summary>
    [XmlElement(ElementName = "AssemblyMember")]
    public List<ResourceAssemblyMemberData> AssemblyMembers { get; set; }

    /// <summary>
    /// XmlSerializer "Specified" flags: while false, Quantity and the count and utilization values
    /// are left out on write, so 0 is sent only when a flag is set.
    /// </summary>
    [XmlIgnore]
    public bool QuantitySpecified { get; set; }
    [XmlIgnore]
    public bool ManCountSpecified { get; set; }
    [XmlIgnore]
    public bool EquipmentCountSpecified { get; set; }
    [XmlIgnore]
    public bool UtilizationCountSpecified { get; set; }
    [XmlIgnore]
    public bool UtilizationHoursSpecified { get; set; }
  }
}
