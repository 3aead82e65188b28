/*
 * Holds a cost category's code, description and parent code, with SetFromSource switched off on
 * all three members.
 */
namespace TalvoNix.DataProvider
{
    [MappedTable("CostCategory", Entities=EntityFlags.CostCategories, IsPublic=true)]
    public class CostCategoryData : BusinessObjectData
    {
        [MappedProperty(SetFromSource=false)]
        public string Code { get; set; }
        
        [MappedProperty(SetFromSource=false)]
        public string Description { get; set; }

        [MappedProperty(SetFromSource=false)]
        public string ParentCode { get; set; }
    }
}
