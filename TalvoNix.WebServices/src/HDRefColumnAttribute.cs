/*
 * Marks a property with a column name held in ColumnName. A property can carry at most one, and
 * overriding properties do not inherit it.
 */
using System;

namespace TalvoNix.WebServices
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class HDRefColumnAttribute : Attribute
    {
        public string ColumnName { get; set; }

        public HDRefColumnAttribute(string columnName)
        {
            ColumnName = columnName;
        }
    }
}
