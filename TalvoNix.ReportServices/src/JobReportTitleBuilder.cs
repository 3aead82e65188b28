/*
 * Carries the job code, description and report title used for header/footer text. The constants
 * match the placeholders the link replaces.
 */
namespace TalvoNix.ReportServices
{
    public class JobReportTitleBuilder
    {
        public const string HD_CompanyName = "[Company Name]";
        public const string HD_JobCodeDescription = "[Job]";
        public const string HD_RegisterName = "[Register Name]";
        public const string HD_Version = "[Version]";

        /// <summary>
        /// These fields start as empty strings, not null, so HDPrintHelper still appends "--" to an
        /// unset description.
        /// </summary>
        protected string mJobCode = string.Empty;
        protected string mJobDescription = string.Empty;
        protected string mJobReportTitle = string.Empty;

        public string JobCode
        {
            get { return mJobCode; }
            set { mJobCode = value; }
        }

        public string JobDescription
        {
            get { return mJobDescription; }
            set { mJobDescription = value; }
        }

        public string ReportTitle
        {
            get { return mJobReportTitle; }
            set { mJobReportTitle = value; }
        }
    }
}
