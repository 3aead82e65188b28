/*
 * Holds one cost amount for a category code in a currency, used in lists such as category totals
 * and budget cost changes. Cost reaches the XML only while CostSpecified is true.
 */
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{   
    [MappedTable("CategoryCost", Entities=EntityFlags.Project, IsPublic=true)]
    public class CategoryCostData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string Code { get; set; }

        [MappedProperty(IsNullable=false)]
        public string Category { get; set; }

        [MappedProperty()]
        public string Currency { get; set; }

        [MappedProperty()]
        public double Cost { get; set; }

        [XmlIgnore()]
        public bool CostSpecified { get; set; }
    }
}
