
/*
 * Carries only the UID and Code of a resource employment, so ResourceEmploymentData can refer to
 * maintained equipment without nesting a full record.
 */
namespace TalvoNix.DataProvider
{
    [MappedTable("ResourceEmploymentDescriptor", Entities = EntityFlags.CurrentEstimate, IsPublic = true)]
    public class ResourceEmploymentDescriptor : BusinessObjectData
    {
        #region Properties
        
        [MappedProperty(IsNullable = false)]
        public string UID { get; set; }

        [MappedProperty]
        public string Code { get; set; }

        #endregion
    }
}
