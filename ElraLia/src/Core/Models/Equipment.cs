/*
 * Entity model for a piece of equipment owned by an organization and an account. It has a required
 * name and description, manufacturer details, costs in a currency, a unit of measure, status,
 * type, ownership type, last inspection and audit stamps. The constructor gives new equipment a
 * starting status and empty qualification and project-equipment sets. Explicit interface members
 * expose its identity key and EquipmentDisplay to generic code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using ElraLia.Platform.Models.StaticData;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.Equipment")]
    [EntityTypeAttribute]
    public class Equipment : IDatabaseModelWithDisplay
	{
        public Equipment()
        {
            // New equipment starts in the Available status. The enum is cast to int and then
            // widens to the long EquipmentStatusId, so a record built in code and never given a
            // status is stored as Available rather than 0.
            EquipmentStatusId = (int)CoreStaticData.EquipmentStatuses.Available;
            EquipmentQualifications = new HashSet<EquipmentQualification>();
            ProjectEquipment = new HashSet<ProjectEquipment>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EquipmentId { get; set; }

        [Required]
        [StringLength(100)]
        public string EquipmentDisplay { get; set; }

        [Required]
        [StringLength(1000)]
        public string EquipmentDescription { get; set; }

        [StringLength(200)]
        public string Manufacturer { get; set; }

        public int? ConstructionYear { get; set; }

        [StringLength(50)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Cost and value fields are nullable decimals, so an unknown value differs from zero.
        /// </summary>
        public decimal? AquisitionValue { get; set; }

        public string ImageDataUrl { get; set; }

        public bool IsActive { get; set; }

        public decimal? UnitCost { get; set; }

        public long UOMId { get; set; }

        public long AccountId { get; set; }

        public long EquipmentStatusId { get; set; }

        public long OrganizationId { get; set; }

        public long EquipmentTypeId { get; set; }

        public long OwnershipTypeId { get; set; }

        public long CurrencyId { get; set; }

        /// <summary>
        /// The last inspection points at an Employee, not a User like the audit stamps, and both
        /// this id and its date are nullable, so either can be empty.
        /// </summary>
        public long? LastInspectedById { get; set; }

        public DateTimeOffset? LastInspectedDate { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool DoT { get; set; }

        public virtual Account Account { get; set; }
        /// <summary>
        /// The attribute explicitly names EquipmentStatusId as this navigation's foreign key.
        /// </summary>
        [ForeignKey("EquipmentStatusId")]
        public virtual EquipmentStatus EquipmentStatus { get; set; }

        [ForeignKey("LastInspectedById")]
		public virtual Employee LastInspectedBy { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        public virtual Organization Organization { get; set; }
        public virtual EquipmentType EquipmentType { get; set; }
        public virtual OwnershipType OwnershipType { get; set; }
        public virtual Currency Currency { get; set; }
        public virtual UOM UnitOfMeasure { get; set; }
        public virtual ICollection<EquipmentQualification> EquipmentQualifications { get; set; }
        public virtual ICollection<ProjectEquipment> ProjectEquipment { get; set; }

		/// <summary>
		/// The key setter unboxes to long, so a boxed int throws InvalidCastException.
		/// </summary>
		object IDatabaseModel.Key
        {
            get
            {
                return EquipmentId;
            }

            set
            {
                EquipmentId = (long)value;
            }
        }

        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return EquipmentDisplay;
            }

            set
            {
                EquipmentDisplay = value;
            }
        }
    }
}
