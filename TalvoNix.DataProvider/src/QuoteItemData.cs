/*
 * Declares one quote line as four string properties mapped to the QuoteItems table under the
 * Project entity flag; QuoteData holds a list of these. With no value-type members, it needs no
 * Specified flags.
 */
namespace TalvoNix.DataProvider
{
  [MappedTable("QuoteItems", Entities = EntityFlags.Project, IsPublic = true)]
  public class QuoteItemData : BusinessObjectData
  {
    /// <summary>
    /// "UID" 
    /// </summary>
    [MappedProperty(IsNullable = false, SetFromSource = false)]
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
    /// "Item", "ItemUID" 
    /// </summary>
    [MappedProperty(IsNullable = false, SetFromSource = false)]
    public string ItemUID { get; set; }    
  }
}
