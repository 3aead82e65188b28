/*
 * Holds one rate scale's category costs and their total, which ResourceData lists as repeated Rate
 * elements. Scale and TotalCost have no Specified flags, so XmlSerializer always writes them,
 * zeros included.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("Rate", Entities = EntityFlags.CurrentEstimate, IsPublic = false)]
    public class ResourceRateData : BusinessObjectData
    {
        #region Properties

        [MappedProperty(SetFromSource = false)]
        public int Scale { get; set; }

        [XmlElement(ElementName = "ResourceCost")]
        public List<CategoryCostData> ResourceCosts { get; set; }

        [XmlElement(ElementName = "TotalCost")]
        public double TotalCost { get; set; }

        #endregion
    }
}
