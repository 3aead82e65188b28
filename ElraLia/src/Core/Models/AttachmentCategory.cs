/*
 * Entity model for an attachment category owned by an organization and an account, holding a
 * display name, a description, an active flag and audit stamps, plus the attachment types that
 * belong to it. Explicit IDatabaseModel and IDatabaseModelWithDisplay members expose its identity
 * key and display name to generic code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.AttachmentCategory")]
    [EntityTypeAttribute]
    public class AttachmentCategory : IDatabaseModelWithDisplay
    {
        /// <summary>
        /// Starts AttachmentTypes as an empty set, so a new category can have types added before it
        /// is saved without a null check.
        /// </summary>
        public AttachmentCategory()
        {
            AttachmentTypes = new HashSet<AttachmentType>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AttachmentCategoryId { get; set; }

        public string AttachmentCategoryDisplay { get; set; }

        public string AttachmentCategoryDescription { get; set; }

        public long OrganizationId { get; set; }
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        public virtual ICollection<AttachmentType> AttachmentTypes { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

		/// <summary>
		/// The key setter unboxes to long, so passing a boxed int throws InvalidCastException.
		/// </summary>
		object IDatabaseModel.Key
        {
            get
            {
                return AttachmentCategoryId;
            }

            set
            {
                AttachmentCategoryId = (long)value;
            }
        }

        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return AttachmentCategoryDisplay;
            }

            set
            {
                AttachmentCategoryDisplay = value;
            }
        }
    }
}
