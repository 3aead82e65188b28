/*
 * Lists five registry root hives; the members take default values zero through four.
 */
using Microsoft.Win32;

namespace ElraLia.Core
{
    #region Registry Helper enum

    public enum Hive
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine,
        Users,
        CurrentConfig
    }

    #endregion
}
