/*
 * Holds one cost scale's category costs and their total, which ResourceEmploymentData lists as
 * repeated Cost elements. It has the same members as ResourceRateData but does not derive from
 * BusinessObjectData.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("Cost", Entities = EntityFlags.CurrentEstimate, IsPublic = false)]
    public class ResourceEmploymentCostData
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
