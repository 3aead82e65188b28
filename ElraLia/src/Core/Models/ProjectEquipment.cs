/*
 * Maps one piece of equipment assigned to a project in I8Core.ProjectEquipment, with an optional
 * unit cost, a currency, a unit of measure and a link to the ProjectEquipmentType row it falls
 * under. Navigations reach Equipment, Currency, ProjectEquipmentType, UOM, Project and both audit
 * users, and IDatabaseModel.Key maps onto ProjectEquipmentId.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.ProjectEquipment")]
    [Microsoft.OData.Client.EntityType]
    public class ProjectEquipment : IDatabaseModel
    {
        #region IDatabaseModel Implementation

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectEquipmentId { get; set; }
        public long EquipmentId { get; set; }
        public virtual Equipment Equipment { get; set; }
        /// <summary>
        /// UnitCost is nullable, so a row may carry no cost of its own, unlike
        /// ProjectEquipmentType.UnitCost, which always holds a value.
        /// </summary>
        public Nullable<decimal> UnitCost { get; set; }
        public long CurrencyId { get; set; }
        /// <summary>
        /// Foreign key to ProjectEquipmentType; that type's ProjectEquipment collection is the
        /// other side of this link.
        /// </summary>
        public long ProjectEquipmentTypeId { get; set; }
        public long UOMId { get; set; }
        public virtual Currency Currency { get; set; }
        public virtual ProjectEquipmentType ProjectEquipmentType { get; set; }
        public virtual UOM UnitOfMeasure { get; set; }
        public long AccountId { get; set; }
        public long ProjectId { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
        public virtual Project Project { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        object IDatabaseModel.Key
        {
            get { return this.ProjectEquipmentId; }
            set { this.ProjectEquipmentId = (long)value; }
        }

        #endregion IDatabaseModel Implementation
    }
}
