/*
 * Enumerates plugin kinds, with Unknown as the zero default value.
 */
namespace ElraLia.Estimate.Launcher
{
    internal enum LauncherPluginType
    {
        Unknown,
        CheckForUpdate,
    }
}
