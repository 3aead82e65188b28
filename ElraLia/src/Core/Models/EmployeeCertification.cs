/*
 * Entity model for a certification an employee holds for a qualification, with an optional
 * certificate number, a start date, an optional expiry date, a does-not-expire flag and audit
 * stamps. It satisfies IDatabaseModelWithDisplay with an explicit key property and a public
 * Display alias over the certificate number.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.EmployeeCertification")]
    [EntityTypeAttribute]
    public class EmployeeCertification : IDatabaseModelWithDisplay
	{
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EmployeeCertificationId { get; set; }

        public long EmployeeId { get; set; }

        [Required]
        public long QualificationId { get; set; }

        [StringLength(50)]
        public string CertificationId { get; set; }

        [Required]
        public DateTimeOffset StartDate { get; set; }

        /// <summary>
        /// ExpirationDate and DoesNotExpire are stored independently, and this class does not keep
        /// them consistent.
        /// </summary>
        public DateTimeOffset? ExpirationDate { get; set; }

        public bool DoesNotExpire { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        public virtual Qualification Qualification { get; set; }
        public virtual Employee Employee { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        /// <summary>
        /// The key setter unboxes to long, so only a boxed long is accepted.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return EmployeeCertificationId;
            }

            set
            {
                EmployeeCertificationId = (long)value;
            }
        }

        /// <summary>
        /// NotMapped keeps this property out of the table. As a public member, it implicitly
        /// implements the interface's Display by reading and writing CertificationId, so setting
        /// Display to "C-12" stores "C-12" in CertificationId.
        /// </summary>
        [NotMapped]
        [Column("CertificationId")]
        public string Display
        {
            get
            {
                return CertificationId;
            }

            set
            {
                CertificationId = value;
            }
        }
    }
}
