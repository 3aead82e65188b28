/*
 * Enumerates function kinds, with Unknown as the zero default value.
 */
namespace ElraLia.Estimate.Launcher
{
    internal enum LauncherFunctionType
    {
        Unknown,
        ShowContacts,
    }
}
