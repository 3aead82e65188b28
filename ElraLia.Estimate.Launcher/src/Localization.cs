namespace ElraLia.Estimate.Launcher
{
    /// <summary>
    /// The launcher's own strings (Localization.resx), looked up through a ResourceManager like
    /// ElraLia.Core's Localization, which is internal to that assembly.
    /// </summary>
    internal class Localization
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("ElraLia.Estimate.Launcher.Localization", typeof(Localization).Assembly));

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name) => ResourceManager.GetString(name, Culture);

        /// <summary>Caption of error boxes.</summary>
        internal static string CaptionError => Get(nameof(CaptionError));
        /// <summary>Caption of the code-signing error box.</summary>
        internal static string CriticalErrorCaption => Get(nameof(CriticalErrorCaption));
        /// <summary>Shown when a button's action fails; MainForm adds the cause on its own line.</summary>
        internal static string MessageUnexpectedError => Get(nameof(MessageUnexpectedError));
        /// <summary>Shown when the launcher is not run as an administrator.</summary>
        internal static string RunAs => Get(nameof(RunAs));
        internal static string ContactTitle => Get(nameof(ContactTitle));
        internal static string CompanyName => Get(nameof(CompanyName));
        internal static string CompanyHomeUrl => Get(nameof(CompanyHomeUrl));
        internal static string CompanySupportEmail => Get(nameof(CompanySupportEmail));
        internal static string LicenseTitle => Get(nameof(LicenseTitle));
        internal static string LicenseAccept => Get(nameof(LicenseAccept));
        internal static string LicenseDecline => Get(nameof(LicenseDecline));
        internal static string SelectionTitle => Get(nameof(SelectionTitle));
    }
}
