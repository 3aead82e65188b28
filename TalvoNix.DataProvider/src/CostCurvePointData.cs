/*
 * Holds one point of a cost curve: a row number plus duration and value percentages.
 */
namespace TalvoNix.DataProvider
{
    [MappedTable("CostCurvePoint", Entities=EntityFlags.CurrentEstimate | EntityFlags.PreliminaryActuals | EntityFlags.ProjectProperties, IsPublic=true)]
    public class CostCurvePointData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        [MappedProperty()]
        public int RowNumber { get; set; }

        /// <summary>
        /// The percentages are decimals, so a value such as 33.3 is kept exactly in base ten,
        /// unlike a double, and the XML carries the same digits.
        /// </summary>
        [MappedProperty(SetFromSource=false)]
        public decimal DurationPercent { get; set; }

        [MappedProperty(SetFromSource=false)]
        public decimal ValuePercent { get; set; }
    }
}
