/*
 * Maps a role in I8Core.Roles for an account, with an admin level, audit users, and the
 * RolePermission and UserRole rows that belong to it. The constructor fills both collections so
 * permissions and user assignments can be added to a new role. Key maps onto RoleId, and Display
 * maps straight onto RoleName rather than onto a separate display column.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.Roles")]
    [Microsoft.OData.Client.EntityType]
    public class Role: IDatabaseModelWithDisplay
    {
        public Role()
        {
            this.RolePermissions = new HashSet<RolePermission>();
            this.UserRoles = new HashSet<UserRole>();
        }
        
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long RoleId { get; set; }
        public long AccountId { get; set; }
        public long AdminLevelId { get; set; }

        /// <summary>
        /// RoleName is required and capped at 100 characters. Because Display writes here, setting
        /// Display through the interface renames the role and is held to the same limits.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string RoleName { get; set; }

        [StringLength(250)]
        public string RoleDescription { get; set; }
        public long CreatedById { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
        [ForeignKey("AdminLevelId")]
        public virtual AdminLevel AdminLevel { get; set; }
        public virtual ICollection<RolePermission> RolePermissions { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }

        #region IDatabaseModel Implementation

        /// <summary>
        /// The setter unboxes with (long), so the value must be a boxed long.
        /// </summary>
        object IDatabaseModel.Key
        {
            get { return this.RoleId; }
            set { this.RoleId = (long)value; }
        }

        #endregion IDatabaseModel Implementation

        #region IDatabaseModelWithDisplay Implementation

        string IDatabaseModelWithDisplay.Display
        {
            get { return this.RoleName; }
            set { this.RoleName = value; }
        }

        #endregion IDatabaseModelWithDisplay Implementation
    }
}
