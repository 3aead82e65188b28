using System;
using TalvoNix.DataAccess;

namespace TalvoNix.LormeZa.Common
{
    /// <summary>
    /// One actual of the cloud platform's Control benchmark, read from its JSON; ProjectId is the
    /// project's SourceSystemId, and the service fills in ProjectName. Filters name its columns by
    /// property names.
    /// </summary>
    [Serializable]
    public class ControlActual : IColumnDataContainer
    {
        [NonSerialized]
        private IViewContext mViewContext;

        public string ProjectId { get; set; }

        public string ProjectName { get; set; }

        public object GetFilterableColumnValue(string columnName)
        {
            return ColumnValues.Get(this, columnName);
        }

        public string GetFilterableColumnString(string columnName)
        {
            return Convert.ToString(GetFilterableColumnValue(columnName));
        }

        public object GetHumanReadableForeignKeyColumnValue(string columnName)
        {
            return GetFilterableColumnValue(columnName);
        }

        public IViewContext ViewContext
        {
            get { return mViewContext; }
            set { mViewContext = value; }
        }
    }
}
