/*
 * Obsolete equipment availability states, as long values 1 and 2.
 */
namespace ElraLia.Platform.Models.Enums
{
    [System.Obsolete("Please use CoreStaticData.EquipmentStatuses")]
    public enum EquipmentStatuses : long
    {
        Available   = 1,
        Unavailable = 2,
    }
}
