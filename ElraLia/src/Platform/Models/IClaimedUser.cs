/*
 * Read-only account and user ids that identify a claimed user.
 */
namespace ElraLia.Platform.Models
{
    public interface IClaimedUser
    {
        long AccountId { get; }
        long UserId { get; }
    }
}
