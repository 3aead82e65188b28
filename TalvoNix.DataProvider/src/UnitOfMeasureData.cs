/*
 * Holds one unit of measure record: identifier lookups, names, a factor and three user fields. It
 * is tagged with the composite Project mask, 511, rather than the single CurrentEstimate bit that
 * the resource classes use.
 */
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("UnitOfMeasure", Entities = EntityFlags.Project, IsPublic = false)]
    public class UnitOfMeasureData : BusinessObjectData
    {
        #region Properties

        [MappedProperty(IsNullable = false)]
        public string UID { get; set; }

        [MappedProperty(IsNullable = false)]
        public string Name { get; set; }

        [MappedProperty(SourcePropertyName = "MeasurementTypeUID")]
        public string MeasurementType { get; set; }

        [MappedProperty(SourcePropertyName = "MeasurementSystemUID")]
        public string MeasurementSystem { get; set; }

        [MappedProperty(SourcePropertyName = "DefaultAlternateUID")]
        public string DefaultAlternate { get; set; }

        [MappedProperty]
        public string BaseName { get; set; }

        [MappedProperty]
        public double Factor { get; set; }

        [MappedProperty]
        public string UserDefined1 { get; set; }

        [MappedProperty]
        public string UserDefined2 { get; set; }

        [MappedProperty]
        public string UserDefined3 { get; set; }

        /// <summary>
        /// Factor is omitted from the XML until FactorSpecified is true, whatever its value. After
        /// reading, a false flag tells a missing factor apart from an explicit 0.
        /// </summary>
        [XmlIgnore]
        public bool FactorSpecified { get; set; }

        #endregion
    }
}
