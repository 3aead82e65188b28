/*
 * Describes one actual resource by code, description, name, type, note and active flag, tagged for
 * the ActualResources entity set, with no logic of its own.
 */
using System;

namespace TalvoNix.DataProvider
{   
    [MappedTable("ActualResource", Entities=EntityFlags.ActualResources, IsPublic=true)]
    public class ActualResourceData : BusinessObjectData
    {
        /// <summary>
        /// In XML this is written as &lt;Code&gt;, while SourcePropertyName records
        /// IdentificationNumber as the source name.
        /// </summary>
        [MappedProperty(SourcePropertyName="IdentificationNumber")]
        public string Code { get; set; }

        [MappedProperty()]
        public string Description { get; set; }

        [MappedProperty()]
        public string Name { get; set; }

        [MappedProperty(SetFromSource=false)]
        public string Type { get; set; }

        [MappedProperty()]
        public string Note  { get; set; }

        [MappedProperty()]
        public bool IsActive { get; set; }
    }
}
