/*
 * Holds a licensed module's seat counts and user names as read-only values set once in the
 * constructor, with its two name properties derived from the module on each read.
 */
namespace TalvoNix.SecurityServices
{
    /// <summary>A licensed module with its seat counts and the users holding it.</summary>
    public class ModuleInfo
    {
        public ModuleInfo(ModuleFlags module, int numberOfLicenses, int numberAvailable, string[] userNames)
        {
            Module = module;
            NumberOfLicenses = numberOfLicenses;
            NumberAvailable = numberAvailable;
            // Stored as passed and may be null; the borrowed-module subclass passes null here.
            UserNames = userNames;
        }

        public ModuleFlags Module { get; }

        public string ModuleName { get { return Module.ToString(); } }

        /// <summary>
        /// Splits the enum name where a lowercase letter meets an uppercase one, so SpreadsheetLink
        /// reads as Spreadsheet Link.
        /// </summary>
        public string ReadableName { get { return LicenseUtils.GetReadableName(Module); } }

        public int NumberOfLicenses { get; }

        public int NumberAvailable { get; }

        public string[] UserNames { get; }
    }
}
