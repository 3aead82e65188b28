/*
 * Tags a data class with a table name, a public flag and entity flags. The name is fixed at
 * construction because its setter is private.
 */
using System;


namespace TalvoNix.DataProvider
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class MappedTableAttribute : Attribute
    {
        public MappedTableAttribute(string tableName)
        {
            this.TableName = tableName;
            // IsPublic defaults to true and Entities to None, so a bare MappedTable("X") matches
            // no entity flag until flags are set.
            this.IsPublic = true;
            this.Entities = EntityFlags.None;
        }

        public string TableName { get; private set; }
        public bool IsPublic { get; set; }
        public EntityFlags Entities { get; set; }
    }
}
