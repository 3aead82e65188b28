/*
 * Maps a user's membership in a project in I8Core.ProjectUser. It has navigations to the project,
 * the user, the creating and modifying users, and the UserRoles attached to that membership.
 * Unlike the other join models here, it implements no IDatabaseModel interface.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.ProjectUser")]
    [Microsoft.OData.Client.EntityType]
    public class ProjectUser
    {
        /// <summary>
        /// Starting UserRoles as an empty HashSet lets roles be added to a new membership without a
        /// null check.
        /// </summary>
        public ProjectUser()
        {
            this.UserRoles = new HashSet<UserRole>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectUserId { get; set; }
        public long ProjectId { get; set; }
        public long UserId { get; set; }
        public long AccountId { get; set; }
        [Required]
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }

        public virtual Project Project { get; set; }
        public virtual User User { get; set; }
        public virtual User CreatedUser { get; set; }
        public virtual User ModifiedUser { get; set; }
        public virtual ICollection<UserRole> UserRoles { get; set; }
    }
}
