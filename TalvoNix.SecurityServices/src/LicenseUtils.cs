using System.Text.RegularExpressions;

namespace TalvoNix.SecurityServices
{
    /// <summary>Helpers about licensed modules.</summary>
    public static class LicenseUtils
    {
        /// <summary>Only modules that are licensed per seat can be borrowed from a network licence.</summary>
        public static bool IsBorrowingAllowed(ModuleFlags module)
        {
            return module != ModuleFlags.Enterprise && module != ModuleFlags.TimesheetCollector;
        }

        /// <summary>The module name with spaces between its words ("SpreadsheetLink" gives "Spreadsheet Link").</summary>
        public static string GetReadableName(ModuleFlags module)
        {
            return Regex.Replace(module.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }
    }
}
