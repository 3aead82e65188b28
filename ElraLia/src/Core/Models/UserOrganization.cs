using System;
using System.Collections.Generic;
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
    [Table("GalbeRia.UserOrganization")]
    [Microsoft.OData.Client.EntityType]
    public class UserOrganization : Platform.Models.IDatabaseModel
    {
        /// <summary>
        /// The identity key is assigned by the database on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long UserOrganizationId { get; set; }

        public long AccountId { get; set; }

        public long UserId { get; set; }

        public long OrganizationId { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        /// <summary>
        /// OrgCreatedUser and OrgModifiedUser pair with the OrganizationCreatedUsers and
        /// OrganizationModifiedUsers collections on User.
        /// </summary>
        public virtual User OrgCreatedUser { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public virtual User OrgModifiedUser { get; set; }

        public bool IsActive { get; set; }

        public virtual Organization Organization { get; set; }

        public virtual User User { get; set; }

        /// <summary>
        /// This collection is not initialized here, so it stays null until loaded or assigned.
        /// </summary>
        public virtual ICollection<UserRole> UserRoles { get; set; }

        #region Platform.Models.IDatabaseModel

        /// <summary>
        /// The setter casts the value to long and throws if it is another type.
        /// </summary>
        object Platform.Models.IDatabaseModel.Key
        {
            get { return UserOrganizationId; }
            set { UserOrganizationId = (long)value; }
        }

        #endregion Platform.Models.IDatabaseModel
    }
}
