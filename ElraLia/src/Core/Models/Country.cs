/*
 * Entity model for a country keyed by its ISO code, with a required name, an active flag, audit
 * stamps and the regions that belong to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.Country")]
    [EntityTypeAttribute]
    public class Country
    {
        /// <summary>
        /// The primary key is the code string itself, supplied by the caller and limited to 10
        /// characters, so no identity value is generated.
        /// </summary>
        [Column("CountryISOCode")]
        [Key]
        [StringLength(10)]
        public string CountryISOCode { get; set; }

        [Required]
        [StringLength(50)]
        public string CountryName { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ICollection<Region> Regions { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
    }
}
