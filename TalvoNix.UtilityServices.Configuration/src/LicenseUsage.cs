/*
 * Enumerates license usage modes with explicit integer values from 0 to 3.
 */
namespace TalvoNix.UtilityServices.Configuration
{
    public enum LicenseUsage : int
    {
        Client = 0,
        Server = 1,
        None = 2,
        Multiuser = 3
    }
}
