/*
 * Snapshot of a sync job's progress. Identity and flags are fixed at construction, and Step
 * replaces the current section, operation type and count/total pair. Until the first Step, the
 * section and type are None and both counts are zero.
 */
using System;

namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroSyncProgress
    {
        public Guid RequestUID { get; private set; }
        public Guid ServerUID { get; private set; }
        public string JobCode { get; private set; }
        public DrarotroSyncFlags SyncFlags { get; private set; }
        public int Count { get; private set; }
        public int Total { get; private set; }
        public DrarotroSyncProgressSection Section { get; private set; }
        public DrarotroSyncProgressType Type { get; private set; }
        /// <summary>
        /// This is the only member callers can set directly; everything else changes through the
        /// constructor or Step.
        /// </summary>
        public bool ShowFinishingIcon { get; set; }

        public DrarotroSyncProgress(Guid requestUid, Guid serverUid, string jobCode, DrarotroSyncFlags flags)
        {
            RequestUID = requestUid;
            ServerUID = serverUid;
            JobCode = jobCode;
            SyncFlags = flags;
        }

        /// <summary>
        /// Overwrites all four values at once, and the earlier step is not kept. Count and total
        /// are stored as given, without checking that count is not greater than total.
        /// </summary>
        public void Step(DrarotroSyncProgressSection section, DrarotroSyncProgressType type, int count, int total)
        {
            Section = section;
            Type = type;
            Count = count;
            Total = total;
        }
    }

    /// <summary>
    /// Part of the sync that a step belongs to. The values are explicit, from None = 0 to
    /// ActivityCodeAssignments = 12.
    /// </summary>
    public enum DrarotroSyncProgressSection
    {
        None = 0,
        Job = 1,
        WBS = 2,
        Activities = 3,
        Roles = 4,
        Resources = 5,
        ResourceAssignments = 6,
        ActivityExpenses = 7,
        Actuals = 8,
        Relationships = 9,
        Tags = 10,
        UDFValues = 11,
        ActivityCodeAssignments = 12,
    }

    /// <summary>
    /// Kind of work done in the current section.
    /// </summary>
    public enum DrarotroSyncProgressType
    {
        None = 0,
        Load = 1,
        Calculate = 2,
        Create = 3,
        Update = 4,
        Delete = 5,
    }
}
