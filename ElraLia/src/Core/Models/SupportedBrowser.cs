/*
 * Maps a row of I8Core.SupportedBrowser, holding a browser name, an integer version and audit
 * fields, keyed by a database-generated BrowserTypeId.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.SupportedBrowser")]
    [Microsoft.OData.Client.EntityType]
    public class SupportedBrowser
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long BrowserTypeId { get; set; }

        [Required]
        [StringLength(100)]
        public string BrowserName { get; set; }

        /// <summary>
        /// BrowserVersion is a whole number, so a version such as 120.0.1 can only be stored as
        /// 120.
        /// </summary>
        [Required]
        public int BrowserVersion { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
    }
}
