/*
 * Obsolete project type codes, as long values 2001 and 2002.
 */
using System;

namespace ElraLia.Platform.Models.Enums
{
    [Obsolete("Please use CoreStaticData.ProjectTypes")]
    public enum ProjectTypes : long
    {
        Inspection = 2001,
        Transportation = 2002
    }
}
