using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// A ternary relationship definition between a User, an Organization, and a Role.
    /// This value, which will be claimed when the user logs into the platform, defines
    /// what the user is able to see and what the user can do, within the context of the
    /// organization (business such as contractor or owner).
    /// </summary>
    [Table("GalbeRia.UserRole")]
    [Microsoft.OData.Client.EntityType]
    public class UserRole : Platform.Models.IDatabaseModel
    {
        /// <summary>
        /// The identity key is assigned by the database on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long UserRoleId { get; set; }

        public long AccountId { get; set; }

        public long UserId { get; set; }

        public long RoleId { get; set; }

        /// <summary>
        /// Null when the role is not tied to an organization membership.
        /// </summary>
        public long? UserOrganizationId { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Null when the role is not tied to a project membership.
        /// </summary>
        public long? ProjectUserId { get; set; }

        public virtual ProjectUser ProjectUser { get; set; }

        public virtual Role Role { get; set; }

        public virtual User User { get; set; }

        public virtual UserOrganization UserOrganization { get; set; }

        #region Platform.Models.IDatabaseModel

        /// <summary>
        /// The setter casts the value to long and throws if it is another type.
        /// </summary>
        object Platform.Models.IDatabaseModel.Key
        {
            get { return UserRoleId; }
            set { UserRoleId = (long)value; }
        }

        #endregion Platform.Models.IDatabaseModel
    }
}
