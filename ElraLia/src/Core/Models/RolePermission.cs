/*
 * Maps one permission entry in I8Core.RolePermission, linking a role to an action id, with audit
 * fields and a Role navigation.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.RolePermission")]
    [Microsoft.OData.Client.EntityType]
    public class RolePermission
    {
        /// <summary>
        /// No [Key] attribute is given; Entity Framework's convention of type name plus Id makes
        /// RolePermissionId the key.
        /// </summary>
        public long RolePermissionId { get; set; }
        public long AccountId { get; set; }
        public long ActionId { get; set; }
        public long RoleId { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }

        public virtual Role Role { get; set; }
    }
}
