using System.Xml.Serialization;
namespace TalvoNix.DataProvider
{
  /// <summary>
  /// Member of a resource assembly, mapped to ResourceAssemblyMember for the CurrentEstimate set,
  /// as its assembly is.
  /// </summary>
  [MappedTable("ResourceAssemblyMember", Entities = EntityFlags.CurrentEstimate, IsPublic = true)]
  public class ResourceAssemblyMemberData : BusinessObjectData
  {
    /// <summary>
    /// "UID"
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string UID { get; set; }

    /// <summary>
    /// "Resource", "ResourceUID"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public ResourceDescriptor Resource { get; set; }

    /// <summary>
    /// "Quantity"
    /// </summary>
    [MappedProperty()]
    public double Quantity { get; set; }

    /// <summary>
    /// "UnitCost"
    /// </summary>
    [MappedProperty()]
    public double UnitCost { get; set; }

    /// <summary>
    /// "CostDriver", "CostDriverUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "CostDriverUID")]
    public string CostDriver { get; set; }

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
    /// XmlSerializer "Specified" flags: while false, Quantity or UnitCost is left out, so an
    /// unpriced member is absent rather than 0.
    /// </summary>
    [XmlIgnore]
    public bool QuantitySpecified { get; set; }
    [XmlIgnore]
    public bool UnitCostSpecified { get; set; }
  }
}
