/*
 * Keeps process-wide settings in one shared instance. Initialize stores the install path, the
 * license server host and port, and the license-reader flag, and the read-only properties return
 * those values. Before Initialize runs, the string properties return null and IsLicenseReader
 * returns true.
 */
using TalvoNix.NetworkServices;
using TalvoNix.NetworkServices.Client;
using TalvoNix.CommonStrings;

namespace TalvoNix.SecurityServices
{
    class AppConfiguration
    {
        public static readonly AppConfiguration Instance = new AppConfiguration();

        /// <summary>
        /// The private constructor makes Instance the only object, so every caller sees the values
        /// from the latest Initialize call.
        /// </summary>
        private AppConfiguration()
        {
        }

        public void Initialize(string installPath,
                               bool isLicenseReader,
                               string licenseServerHost,
                               string licenseServerPort)
        {
            mInstallPath = installPath;
            mIsLicenseReader = isLicenseReader;
            mLicenseServerHost = licenseServerHost;
            mLicenseServerPort = licenseServerPort;
        }

        #region Private data

        private string mInstallPath;
        /// <summary>
        /// Static, so Initialize on the instance sets it for the whole class, and the static
        /// IsLicenseReader reads it without going through Instance.
        /// </summary>
        private static bool mIsLicenseReader = true;
        private string mLicenseServerHost;
        private string mLicenseServerPort;

        #endregion

        #region The properties for the network timeouts

        public const int NetworkTimeoutShort = 5;

        public const int NetworkTimeoutLong = 30;

        #endregion

        #region The public properties

        public string InstallPath
        {
            get { return mInstallPath; }
        }

        public static bool IsLicenseReader
        {
            get { return mIsLicenseReader; }
        }
        public string LicenseServerHost
        {
            get { return mLicenseServerHost; }
        }

        public string LicenseServerPort
        {
            get { return mLicenseServerPort; }
        }

        #endregion
    }
}
