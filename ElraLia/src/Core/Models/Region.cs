/*
 * Maps a region row in I8Core.Region, keyed by its ISO code string and tied to a Country through
 * CountryISOCode.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.Region")]
    [Microsoft.OData.Client.EntityType]
    public class Region
    {
        /// <summary>
        /// The key is a string of up to 10 characters with no DatabaseGenerated attribute, so
        /// RegionISOCode must be set before insert.
        /// </summary>
        [Key]
        [StringLength(10)]
        public string RegionISOCode { get; set; }
        [Required]
        [StringLength(100)]
        public string RegionName { get; set; }
        [Required]
        [StringLength(10)]
        public string CountryISOCode { get; set; }
        [Required]
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }

        public virtual Country Country { get; set; }
    }
}
