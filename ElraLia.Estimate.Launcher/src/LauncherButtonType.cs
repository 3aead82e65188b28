/*
 * Enumerates button kinds; Unknown is zero, so unset values default to it.
 */
namespace ElraLia.Estimate.Launcher
{
    internal enum LauncherButtonType
    {
        Unknown,
        InnoSetup,
        Application,
        Directory,
        File,
        Browser,
        Function,
        Plugin,
    }
}
