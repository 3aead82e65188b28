/*
 * Obsolete project states, as long values 1001 to 1003.
 */
namespace ElraLia.Platform.Models.Enums
{
    [System.Obsolete("Please use CoreStaticData.ProjectStatuses")]
    public enum ProjectStatuses : long
    {
        New = 1001,
        Active = 1002,
        Closed = 1003
    }
}
