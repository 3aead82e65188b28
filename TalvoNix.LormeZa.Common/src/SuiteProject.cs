using System;
using TalvoNix.DataAccess;

namespace TalvoNix.LormeZa.Common
{
    /// <summary>
    /// A project of the cloud platform, as the LormeZa service reads it (ProjectDisplay,
    /// ProjectName, SourceSystemId, ProjectStatusId) and hands it on binary serialized. Filters
    /// name its columns by these property names.
    /// </summary>
    [Serializable]
    public class SuiteProject : IColumnDataContainer
    {
        [NonSerialized]
        private IViewContext mViewContext;

        public SuiteProject(string projectDisplay, string projectName, string sourceSystemId, long projectStatusId)
        {
            ProjectDisplay = projectDisplay;
            ProjectName = projectName;
            SourceSystemId = sourceSystemId;
            ProjectStatusId = projectStatusId;
        }

        public string ProjectDisplay { get; }

        public string ProjectName { get; }

        public string SourceSystemId { get; }

        public long ProjectStatusId { get; }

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
