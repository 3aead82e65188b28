
/*
 * Holds a resource type's code and description. It is tagged with the ResourceTypes bit, 262144,
 * which falls inside the Global mask rather than Project.
 */
namespace TalvoNix.DataProvider
{
    [MappedTable("ResourceType", Entities = EntityFlags.ResourceTypes, IsPublic = true)]
    public class ResourceTypeData : BusinessObjectData
    {
        #region Properties

        [MappedProperty(SetFromSource = false)]
        public string Code { get; set; }

        [MappedProperty(SetFromSource = false)]
        public string Description { get; set; }

        #endregion
    }
}
