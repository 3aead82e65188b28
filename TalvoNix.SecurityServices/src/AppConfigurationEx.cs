namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// Public entry to this assembly's licence settings (<see cref="AppConfiguration"/>); hooked to
    /// TalvoNix.UtilityServices.Configuration.AppConfiguration.LicenseConfigurationChanged.
    /// </summary>
    public static class AppConfigurationEx
    {
        public static void Initialize(string installPath, bool isLicenseReader, string licenseServerHost, string licenseServerPort)
        {
            AppConfiguration.Instance.Initialize(installPath, isLicenseReader, licenseServerHost, licenseServerPort);
        }
    }
}
