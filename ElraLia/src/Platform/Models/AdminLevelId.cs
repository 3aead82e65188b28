/*
 * Obsolete admin tiers with explicit long values; 1 and 2 are left unused.
 */
using System;

namespace ElraLia.Platform.Models
{
    [Obsolete("Please use CoreStaticData.AdminLevelId")]
    public enum AdminLevelId : long
    {
        Base         = 0,
        ProjectAdmin = 3,
        OrganizationAdmin = 4,
        AccountAdmin = 5
    }
}
