/*
 * Entity model for an email record belonging to an account and an application, with sender,
 * recipients, subject, body, a sent flag with an optional sent time, and creator stamps. Unlike
 * most models here, it implements no IDatabaseModel interface and has no modified stamps or active
 * flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.Email")]
    [EntityTypeAttribute]
    public class Email
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EmailId { get; set; }

        public long AccountId { get; set; }

        public long ApplicationId { get; set; }

        [Required]
        [StringLength(300)]
        public string From { get; set; }

        /// <summary>
        /// To is required but has no length limit, unlike From.
        /// </summary>
        [Required]
        public string To { get; set; }

        public string CC { get; set; }

        public string BCC { get; set; }

        [StringLength(300)]
        public string Subject { get; set; }

        public string Body { get; set; }

        public bool IsSent { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public DateTimeOffset? SentOn { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
    }
}
