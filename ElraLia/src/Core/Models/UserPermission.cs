/*
 * Maps a row that ties one user role assignment to one role permission, carrying the user,
 * account, role and action, plus an optional organization or project scope. Unlike User, it has no
 * audit or IsActive columns and does not implement IDatabaseModel.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElraLia.Core.Models
{
    [Table("GalbeRia.UserPermissions")]
    [Microsoft.OData.Client.EntityType]
    public class UserPermission
    {
        /// <summary>
        /// Composite key: each UserRoleId and RolePermissionId pair may appear only once, in the
        /// order that Column Order sets.
        /// </summary>
        [Key, Column(Order = 0)]
        public long UserRoleId { get; set; }

        [Key, Column(Order = 1)]
        public long RolePermissionId { get; set; }

        public long UserId { get; set; }

        public long AccountId { get; set; }

        public long RoleId { get; set; }

        /// <summary>
        /// These are nullable, so a row may leave either scope link empty.
        /// </summary>
        public long? UserOrganizationId { get; set; }
        
        public long? ProjectUserId { get; set; }

        public long ActionId { get; set; }

        public long? OrganizationId { get; set; }        

        public long? ProjectId { get; set; }

        public virtual User User { get; set; }

        public virtual Role Role { get; set; }

        public virtual RolePermission RolePermission { get; set; }

        public virtual UserOrganization UserOrganization { get; set; }

        public virtual ProjectUser ProjectUser { get; set; }

        public virtual Project Project { get; set; }

        public virtual Organization Organization { get; set; }

        public virtual Action Action { get; set; }
    }
}
