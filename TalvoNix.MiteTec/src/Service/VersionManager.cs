using System;

namespace TalvoNix.MiteTec.Service
{
    /// <summary>
    /// A class used for comparing assembly versions.
    /// </summary>
    public class VersionManager
    {
        /// <summary>
        /// This is the minumum compatible hardcore version for Lasso compatibility.
        /// We must always check for compatibility with this hardcore version.
        /// Whenever hardcore version 12.1 or greater is used to retrieve a report, the report is checked for this particular hardcore version compatibility.
        /// If this particular hardcore version is incompatible with a report, we will not get compatible with that report.
        /// </summary>
        public const string MinumumHDCoreVersionCompatibleWithLasso = "12.0";
        /// <summary>
        /// This is the minimum compatible hardcore version.
        /// We must always check for compatibility with this hardcore version.
        /// Whenever hardcore version 12.1 or greater is used to retrieve a report..it will checks for compatibility with this minimum version.
        /// </summary>
        public const string MinumumHDCoreVersion12_1 = "12.1";

        /// <summary>
        /// This is the minimum compatible hardcore version.
        /// We must always check for compatibility with this hardcore version.
        /// Whenever hardcore version 13.1 or greater is used to retrieve a report..it will checks for compatibility with this minimum version.
        /// </summary>
        public const string MinimumHDCoreVersion13_1 = "13.1";

        /// <summary>
        /// Determines if the current version number is greater than or equal to the version we are comparing to
        /// </summary>
        /// <param name="CurrentVersion"></param>
        /// <param name="VersionToCompareTo"></param>
        /// <returns></returns>
        public static bool IsGreaterThanOrEqualTo(string CurrentVersion, string VersionToCompareTo)
        {
            // Both sides go through the same numeric encoding, so "12.1" and "v12.1.0" compare
            // equal; a null or unparsable string counts as 0 and is therefore never greater than a
            // real version.
            double currentVersionNumber = GetVersionNumber(CurrentVersion);
            double versionToCompareTo = GetVersionNumber(VersionToCompareTo);
            return currentVersionNumber >= versionToCompareTo;
        }

        /// <summary>
        /// Get the number representation of the version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private static double GetVersionNumber(string version)
        {
            double value = 0;

            if (!string.IsNullOrEmpty(version))
            {
                version = version.Trim();

                int pos = -1;
                // The loop stops at the first digit, so any leading text such as a "v" prefix is
                // skipped; a string with no digit at all gives 0.
                for (int index = 0; pos < 0 && index < version.Length; index++)
                {
                    if (char.IsDigit(version[index]))
                    {
                        pos = index;
                    }
                }

                if (pos >= 0)
                {
                    version = version.Substring(pos);
                    string[] parts = version.Split(new char[] { '.' });
                    int major = 0;
                    if (parts.Length > 0)
                    {
                        // A part that fails to parse leaves its field at 0 rather than throwing,
                        // so "12.x" reads as 12.0 and parts after the third are ignored.
                        int.TryParse(parts[0], out major);
                    }
                    int minor = 0;
                    if (parts.Length > 1)
                    {
                        int.TryParse(parts[1], out minor);
                    }
                    int build = 0;
                    if (parts.Length > 2)
                    {
                        int.TryParse(parts[2], out build);
                    }

                    // A year-style major such as 2013 is folded down to 13, so "2013.1" and "13.1"
                    // produce the same number.
                    if (major > 2000)
                    {
                        major -= 2000;
                    }
                    // Each part has its own decimal band: 12.1.5 gives 1200000 + 1000 + 5 =
                    // 1201005. A minor of 100 or more, or a build of 1000 or more, spills into the
                    // band above.
                    value = major * 100000d + minor * 1000d + build;
                }
            }

            return value;
        }
    }
}
