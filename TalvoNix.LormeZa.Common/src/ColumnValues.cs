namespace TalvoNix.LormeZa.Common
{
    /// <summary>
    /// Reads a column of a cloud record: the public property of that name, or null when there is none.
    /// </summary>
    internal static class ColumnValues
    {
        internal static object Get(object record, string columnName)
        {
            var property = record.GetType().GetProperty(columnName);
            return property == null ? null : property.GetValue(record);
        }
    }
}
