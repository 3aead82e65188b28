/*
 * Holds one commitment line that links an item, by ItemUID, to its committed cost, quantity and
 * percent.
 */
namespace TalvoNix.DataProvider
{   
    [MappedTable("CommitmentDetails", Entities=EntityFlags.Project, IsPublic=true)]
    public class CommitmentDetailData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        [MappedProperty()]
        public string Description { get; set; }

        [MappedProperty(IsNullable=false)]
        public string ItemUID { get; set; }

        /// <summary>
        /// DataType="double" matches the member type for XmlSerializer. The three committed values
        /// opt out of SetFromSource and, lacking Specified flags, are always written, as 0 when
        /// never set.
        /// </summary>
        [MappedProperty(SetFromSource=false, DataType="double")]
        public double CommittedCost { get; set; }

        [MappedProperty(SetFromSource = false, DataType = "double")]
        public double CommittedQuantity { get; set; }

        [MappedProperty(SetFromSource=false, DataType="double")]
        public double CommittedPercent { get; set; }
    }
}
