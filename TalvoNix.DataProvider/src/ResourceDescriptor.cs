/*
 * Carries a resource's Code and four lookup identifiers as a smaller reference object, which
 * ResourceEmploymentData holds in its Resource member. The lookups reuse the source names
 * ResourceFileUID, WageZoneUID, OrganizationalCategoryUID and GeographicAreaUID that ResourceData
 * uses.
 */
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("ResourceDescriptor", Entities = EntityFlags.CurrentEstimate, IsPublic = false)]
    public class ResourceDescriptor : BusinessObjectData
    {
        #region Properties

        [MappedProperty(IsNullable = false)]
        public string Code { get; set; }

        [MappedProperty(SourcePropertyName = "ResourceFileUID")]
        public string ResourceFile { get; set; }

        [MappedProperty(SourcePropertyName = "WageZoneUID")]
        public string WageZone { get; set; }
    
        [MappedProperty(SourcePropertyName = "OrganizationalCategoryUID")]
        public string OrganizationalCategory { get; set; }

        [MappedProperty(SourcePropertyName = "GeographicAreaUID")]
        public string GeographicArea { get; set; }
        #endregion
    }
}
