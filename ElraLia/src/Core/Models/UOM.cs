/*
 * Maps a unit of measure in I8Core.UnitOfMeasure, with its measurement type and system, a
 * conversion factor, a base-unit flag and an optional link to an alternate unit in the same table.
 * It also holds the equipment, equipment type, mapping and project equipment rows that use it.
 * AccountId is nullable here, and the explicit IDatabaseModel.AccountId turns null into -1 and
 * back, so generic code always sees a long. Key maps onto UOMId and Display onto UOMName.
 */
namespace ElraLia.Core.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using ElraLia.Platform.Models;

    [Table("I8Core.UnitOfMeasure")]
    [Microsoft.OData.Client.EntityType]
    public class UOM : IDatabaseModelWithDisplay
    {
        /// <summary>
        /// Six collections start empty, including the self-referencing AlternateMeasurements, so a
        /// new unit can gain related rows before it is saved.
        /// </summary>
        public UOM()
        {
            this.Equipment = new HashSet<Equipment>();
            this.EquipmentTypes = new HashSet<EquipmentType>();
            this.MeasurementTypeUOMMappings = new HashSet<MeasurementTypeUOMMapping>();
            this.ProjectEquipment = new HashSet<ProjectEquipment>();
            this.ProjectEquipmentTypes = new HashSet<ProjectEquipmentType>();
            this.AlternateMeasurements = new HashSet<UOM>();
        }

        #region IDatabaseModel Implementation

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long UOMId { get; set; }

        [Required]
        [StringLength(255)]
        public string UOMName { get; set; }

        public long MeasurementTypeId { get; set; }

        public long MeasurementSystemId { get; set; }

        /// <summary>
        /// Nullable self-reference: when set, it names another UOM row, reached through
        /// AlternateMeasurement; null means no alternate unit.
        /// </summary>
        public long? AlternateUOMId { get; set; }

        [Column(TypeName = "numeric")]
        public decimal ConversionFactor { get; set; }

        public bool IsBaseUoM { get; set; }

        public long? AccountId { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// A null AccountId reads as -1 through the interface, and writing -1 stores null; any
        /// other value passes through, so 5 reads and writes as 5. A real AccountId of -1 therefore
        /// cannot be stored through this path.
        /// </summary>
        long IDatabaseModel.AccountId
        {
            get
            {
                return this.AccountId.HasValue ? this.AccountId.Value : -1L;
            }

            set
            {
                this.AccountId = value != -1L ? (long?)value : null;
            }
        }

        /// <summary>
        /// The setter unboxes with (long), so a boxed long is required.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return this.UOMId;
            }

            set
            {
                this.UOMId = (long)value;
            }
        }

        #endregion IDatabaseModel Implementation

        #region IDatabaseModelWithDisplay Implementation

        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return this.UOMName;
            }

            set
            {
                this.UOMName = value;
            }
        }

        #endregion IDatabaseModelWithDisplay Implementation

        #region Additional properties

        /// <summary>
        /// Computed: Entity Framework does not write these two columns and reads them back from the
        /// database after an insert or update.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string BaseUOMName { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string DefaultAlternateMeasurement { get; set; }

        public virtual MeasurementSystem MeasurementSystem { get; set; }

        public virtual MeasurementType MeasurementType { get; set; }
        
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        public virtual ICollection<UOM> AlternateMeasurements { get; set; }

        public virtual UOM AlternateMeasurement { get; set; }

        public virtual ICollection<MeasurementTypeUOMMapping> MeasurementTypeUOMMappings { get; set; }

        public virtual ICollection<Equipment> Equipment { get; set; }

        public virtual ICollection<EquipmentType> EquipmentTypes { get; set; }

        public virtual ICollection<ProjectEquipment> ProjectEquipment { get; set; }

        public virtual ICollection<ProjectEquipmentType> ProjectEquipmentTypes { get; set; }

        #endregion Additional properties
    }
}
