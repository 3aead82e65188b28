/*
 * Holds a cost curve's identifier, description and points. XmlSerializer writes the points as
 * repeated <CostCurvePoint> elements directly under the curve, in list order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("CostCurve", Entities=EntityFlags.CurrentEstimate | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties, IsPublic=true)]
    public class CostCurveData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        [MappedProperty()]
        public string Description { get; set; }

        [XmlElement(ElementName="CostCurvePoint")]
        public List<CostCurvePointData> CostCurvePoints { get; set; }
    }
}
