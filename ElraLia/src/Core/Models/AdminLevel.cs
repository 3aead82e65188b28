/*
 * Entity model for an admin level row: a required name of up to 100 characters, an optional
 * description of up to 250, a numeric level, an active flag, and creator and modifier audit
 * stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.AdminLevel")]
    [EntityTypeAttribute]
    public class AdminLevel
    {
        /// <summary>
        /// Unlike the identity keys on the other models here, this key has no DatabaseGenerated
        /// attribute.
        /// </summary>
        [Key]
        public long AdminLevelId { get; set; }

        [Required]
        [StringLength(100)]
        public string AdminLevelName { get; set; }

        [StringLength(250)]
        public string AdminLevelDescription { get; set; }

        public int AdminLevelNum { get; set; }

        public bool IsActive { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }
    }
}
