/*
 * Maps a project type row in I8Core.ProjectType, with a required name of at most 50 characters,
 * audit fields, and the Projects that reference it through Project.ProjectTypeId.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.ProjectType")]
    [Microsoft.OData.Client.EntityType]
    public class ProjectType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectTypeId { get; set; }

        /// <summary>
        /// [MaxLength(50)] bounds the name, and [Required] rejects null or empty text on
        /// validation.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string ProjectTypeName { get; set; }
        public string ProjectTypeDescription { get; set; }
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// No constructor sets this, so it is null on a new instance until loaded or assigned.
        /// </summary>
        public virtual ICollection<Project> Projects { get; set; }
    }
}
