/*
 * Owned and rented ownership kinds, as long values 1 and 2.
 */
namespace ElraLia.Platform.Models
{
    public enum OwnershipTypes : long
    {
        Owned = 1,
        Rented = 2
    }
}
