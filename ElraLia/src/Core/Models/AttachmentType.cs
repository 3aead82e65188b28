/*
 * Entity model for an attachment type within an attachment category, with a required short display
 * name, a description, unit of measure text, an active flag and audit stamps. Its explicit
 * interface members give generic code the identity key and display name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.AttachmentType")]
    [EntityTypeAttribute]
    public class AttachmentType : IDatabaseModelWithDisplay
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AttachmentTypeId { get; set; }

        /// <summary>
        /// Validation requires a value of at most 30 characters.
        /// </summary>
        [Required]
        [StringLength(30)]
        public string AttachmentTypeDisplay { get; set; }

        public string AttachmentTypeDescription { get; set; }

        public string UOM { get; set; }

        /// <summary>
        /// By naming convention this column is the foreign key behind the AttachmentCategory
        /// navigation, linking each type to one category.
        /// </summary>
        public long AttachmentCategoryId { get; set; }
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
          public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        public virtual AttachmentCategory AttachmentCategory {  get; set; }

        /// <summary>
        /// The key setter unboxes to long, so any other boxed numeric type throws
        /// InvalidCastException.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return AttachmentTypeId;
            }

            set
            {
                AttachmentTypeId = (long)value;
            }
        }

        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return AttachmentTypeDisplay;
            }

            set
            {
                AttachmentTypeDisplay = value;
            }
        }
    }
}
