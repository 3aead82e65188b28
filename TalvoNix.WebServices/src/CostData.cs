/*
 * Defines a cost entry that pairs a category with a value, an Adjustment that adds a type, and a
 * lookup from a category to its serialized enum-member name.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract]
    public class CostData
    {
        [DataMember]
        public CostCategory Category { get; set; }
        [DataMember]
        public double Value { get; set; }
    }

    [DataContract]
    public class Adjustment : CostData
    {
        [DataMember]
        public CategoryCostType Type { get; set; }
    }

    public static class CostCategoryExtensions
    {
        /// <summary>
        /// Requires costCategory to be a declared member carrying EnumMember: ToString gives the
        /// field name, GetMember finds that field, and the attribute's Value is returned.
        /// </summary>
        public static string GetContractName(this CostCategory costCategory)
        {
            System.Runtime.Serialization.EnumMemberAttribute attr = Attribute.GetCustomAttribute(typeof(CostCategory).GetMember(costCategory.ToString()).First(), typeof(System.Runtime.Serialization.EnumMemberAttribute)) as System.Runtime.Serialization.EnumMemberAttribute;
            return attr.Value;
        }
    }
}
