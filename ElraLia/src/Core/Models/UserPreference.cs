/*
 * Entity Framework and OData client mapping of the I8Core.UserPreference table, with each row tied
 * to one user.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// One preference of a user.
    /// </summary>
    [Table("I8Core.UserPreference")]
    [EntityType]
    public class UserPreference
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long UserPreferenceId { get; set; }
        /// <summary>
        /// By naming convention, this is the foreign key of the virtual User navigation property.
        /// </summary>
        public long UserId { get; set; }
        public virtual User User { get; set; }
    }
}
