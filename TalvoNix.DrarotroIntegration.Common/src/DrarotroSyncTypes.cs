/*
 * Sync directions, plus the flags that choose which data a sync covers.
 */
using System;

namespace TalvoNix.DrarotroIntegration.Common
{
    public enum DrarotroSyncDirection
    {
        None = 0,
        HDtoP6 = 1,
        P6toHD = 2,
        HDtoP6toHD = 3,
        P6toHDtoP6 = 4,
    }

    /// <summary>
    /// Flags combine by bitwise OR, so CostItems | Relationships is 1 + 32 = 33, and None (0)
    /// selects nothing.
    /// </summary>
    [Flags]
    public enum DrarotroSyncFlags
    {
        None = 0,
        CostItems = 1,
        Resources = 2,
        Expenses = 4,
        Actuals = 8,
        Tags = 16,
        Relationships = 32,
    }
}
