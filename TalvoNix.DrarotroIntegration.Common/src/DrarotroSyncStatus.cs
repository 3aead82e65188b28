/*
 * Sync outcome codes. Negative values mean queued or running, and positive values mean finished.
 */
namespace TalvoNix.DrarotroIntegration.Common
{
    public enum DrarotroSyncStatus
    {
        InQueue = -2,
        Processing = -1,
        None = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
    }
}
