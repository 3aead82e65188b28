/*
 * Holds one line of a budget change: the affected cost item, the quantity, man-hour and total
 * budget changes, and per-category cost changes. The three numeric changes reach the XML only
 * while their XmlIgnore'd Specified flags are true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{   
    [MappedTable("BudgetChangeDetail", Entities=EntityFlags.Changes, IsPublic=true)]
    public class BudgetChangeDetailData : BusinessObjectData
    {
        [MappedProperty(IsNullable=false)]
        public string UID { get; set; }

        /// <summary>
        /// SetFromSource=false overrides the attribute's true default for this cost item reference.
        /// </summary>
        [MappedProperty(SetFromSource=false)]
        public CostItemDescriptor CostItem { get; set; }
        
        [MappedProperty()]
        public double QuantityChange { get; set; }

        [MappedProperty()]
        public double ManHourChange { get; set; }

        [MappedProperty()]
        public double TotalBudgetChange { get; set; }

        /// <summary>
        /// Serialized as repeated &lt;BudgetCostChange&gt; elements without a wrapper element.
        /// </summary>
        [XmlElement(ElementName="BudgetCostChange")]
        public List<CategoryCostData> BudgetCostChanges { get; set; }

        [XmlIgnore]
        public bool QuantityChangeSpecified { get; set; }

        [XmlIgnore]
        public bool ManHourChangeSpecified { get; set; }

        [XmlIgnore]
        public bool TotalBudgetChangeSpecified { get; set; }
    }
}
