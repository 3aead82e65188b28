/*
 * Maps a project status row in I8Core.ProjectStatus, with a required name of at most 50
 * characters, audit fields, and the Projects that use it through Project.ProjectStatusId.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.ProjectStatus")]
    [Microsoft.OData.Client.EntityType]
    public class ProjectStatus
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectStatusId { get; set; }

        [Required]
        [MaxLength(50)]
        public string ProjectStatusName { get; set; }
        public string ProjectStatusDescription { get; set; }
        /// <summary>
        /// [ForeignKey] names CreatedById as the column behind CreatedBy, even though the attribute
        /// sits on the navigation and the key property follows it.
        /// </summary>
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
        public virtual ICollection<Project> Projects { get; set; }
    }
}
