/*
 * Maps rows of I8Core.VW_ProjectResourceRollup, each naming one resource of a project, reached
 * from Project.Resources.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.VW_ProjectResourceRollup")]
    public class ProjectResourceRollup
    {
        /// <summary>
        /// Three [Key] columns form a composite key in Order 1 to 3, so a lookup by key passes
        /// ProjectId, then ResourceId, then ResourceType.
        /// </summary>
        [Key]
        [Column("ProjectId", Order = 1)]
        public long ProjectId { get; set; }
        [Key]
        [Column("ResourceId", Order = 2)]
        public long ResourceId { get; set; }
        [Key]
        [Column("ResourceType", Order = 3)]
        public String ResourceType { get; set; }

        public virtual Project Project { get; set; }
    }
}
