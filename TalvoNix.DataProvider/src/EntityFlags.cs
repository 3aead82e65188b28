/*
 * Defines combinable bit values that MappedTable attributes use to tag mapped classes. Single bits
 * combine with bitwise OR, and two members are ready-made unions: Project is 511, the sum of 1
 * through 256, and Global is 983040, the sum of 65536 through 524288.
 */
using System;

namespace TalvoNix.DataProvider
{
    [Flags]
    public enum EntityFlags : ulong
    {
        None = 0,
        CurrentEstimate = 1,
        CurrentBudget = 2,
        OriginalBudget = 4,
        Forecast = 8,
        PreliminaryActuals = 16,
        Changes = 32,
        EarnedValue = 64,
        ProjectProperties = 128,
        Schedule = 256,
        Project = 511,
        CostCategories = 65536,
        FieldDocumentTypes = 131072,
        ResourceTypes = 262144,
        ActualResources = 524288,
        Global = 983040,
        AccountUtilizations = 16777216,
        /// <summary>
        /// Values from here on are above 32 bits (4294967296 is 2^32), so they need the ulong
        /// underlying type.
        /// </summary>
        ProjectList = 4294967296,
        ActiveProjectsList = 8589934592,
        RequestedProjectList = 17179869184,
        Configuration = 34359738368,
        HealthCheck = 68719476736,
        EntityList = 137438953472
    }
}
