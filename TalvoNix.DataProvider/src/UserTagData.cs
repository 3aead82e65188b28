/*
 * Holds a user tag's UID, code, description and field and register identifiers. ResourceData and
 * ResourceEmploymentData embed it as Tag1 to Tag3.
 */
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    [MappedTable("UserTag", Entities = EntityFlags.Project, IsPublic = true)]
    public class UserTagData : BusinessObjectData
    {
        #region Properties

        [MappedProperty(IsNullable = false)]
        public string UID { get; set; }

        [MappedProperty(IsNullable = false)]
        public string Code { get; set; }

        [MappedProperty]
        public string Description { get; set; }

        /// <summary>
        /// FieldName and RegisterName are paired with the FieldUID and RegisterUID source names.
        /// </summary>
        [MappedProperty(SourcePropertyName = "FieldUID")]
        public string FieldName { get; set; }

        [MappedProperty(SourcePropertyName = "RegisterUID")]
        public string RegisterName {get;set;}

        #endregion
    }
}
