/*
 * Entity model for an approval record tied to an application, project, originator and change, with
 * an optional approver, a free-text status, an email flag and audit stamps. It implements
 * IDatabaseModelWithDisplay through explicit interface members, so generic code can reach its
 * identity key and display text without knowing the concrete type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.Approval")]
    [EntityTypeAttribute]
    public class Approval : IDatabaseModelWithDisplay
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ApprovalId { get; set; }

        public long ApplicationId { get; set; }

        public long ProjectId { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public long OriginatorId { get; set; }

        public string URL { get; set; }

        public string ApprovalDisplay { get; set; }

        /// <summary>
        /// Nullable, so an approval can exist before any approver is set.
        /// </summary>
        public long? ApproverId { get; set; }

        public string Status { get; set; }

        public long ChangeId { get; set; }

        public bool SendEmail { get; set; }

        public string Notes { get; set; }

        public int? WaitTime { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
        public long CreatedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }
        public long ModifiedById { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        /// <summary>
        /// The setter unboxes with (long)value, so the key must be passed as a boxed long; a boxed
        /// int such as 5 throws InvalidCastException.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return ApprovalId;
            }

            set
            {
                ApprovalId = (long)value;
            }
        }

        /// <summary>
        /// Display reads and writes ApprovalDisplay, not Description.
        /// </summary>
        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return ApprovalDisplay;
            }

            set
            {
                ApprovalDisplay = value;
            }
        }
    }
}
