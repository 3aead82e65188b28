using ElraLia.Core.Models;

namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// Token validation result.
    /// </summary>
    public class TokenValidationResult
    {
        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the permissions.
        /// </summary>
        public UserPermission[] Permissions { get; set; }
    }
}
