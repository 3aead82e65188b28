/*
 * Maps a qualification row in I8Core.Qualification, holding a short display text, a longer name
 * and its QualificationType. It also holds the equipment category, equipment, equipment type and
 * employee certification rows that refer to it. The constructor fills all four of those
 * collections so a new qualification can take child rows before saving. Through IDatabaseModel and
 * IDatabaseModelWithDisplay, Key maps onto QualificationId and Display onto QualificationDisplay.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.Qualification")]
    [Microsoft.OData.Client.EntityType]
    public class Qualification : IDatabaseModelWithDisplay
    {
        public Qualification()
        {
            this.EquipmentCategoryQualifications = new HashSet<EquipmentCategoryQualification>();
            this.EquipmentQualifications = new HashSet<EquipmentQualification>();
            this.EquipmentTypeQualifications = new HashSet<EquipmentTypeQualification>();
            this.EmployeeCertifications = new HashSet<EmployeeCertification>();
        }

        #region IDatabaseModel Implementation

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long QualificationId { get; set; }
        /// <summary>
        /// Display text is capped at 100 characters while QualificationName allows 250. A value
        /// copied from the name into Display can therefore fail length validation; a 150-character
        /// name is one example.
        /// </summary>
        [Required]
        [StringLength(100)]
        public string QualificationDisplay { get; set; }
        [Required]
        [StringLength(250)]
        public string QualificationName { get; set; }
        public long QualificationTypeId { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
        public long AccountId { get; set; }

        public virtual QualificationType QualificationType { get; set; }
        public virtual ICollection<EquipmentCategoryQualification> EquipmentCategoryQualifications { get; set; }
        public virtual ICollection<EquipmentQualification> EquipmentQualifications { get; set; }
        public virtual ICollection<EquipmentTypeQualification> EquipmentTypeQualifications { get; set; }
        public virtual ICollection<EmployeeCertification> EmployeeCertifications { get; set; }

        /// <summary>
        /// The (long) unbox in the setter means only a boxed long is accepted.
        /// </summary>
        object IDatabaseModel.Key
        {
            get { return this.QualificationId; }
            set { this.QualificationId = (long)value; }
        }

        #endregion IDatabaseModel Implementation

        #region IDatabaseModelWithDisplay Implementation

        string IDatabaseModelWithDisplay.Display
        {
            get { return this.QualificationDisplay; }
            set { this.QualificationDisplay = value; }
        }

        #endregion IDatabaseModelWithDisplay Implementation
    }
}
