/*
 * Maps a project-level entry for an equipment type in I8Core.ProjectEquipmentType, with a unit
 * cost, unit of measure and currency. It holds the ProjectEquipment rows that point to it through
 * ProjectEquipmentTypeId, and IDatabaseModel.Key maps onto ProjectEquipmentTypeId.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.ProjectEquipmentType")]
    [Microsoft.OData.Client.EntityType]
    public class ProjectEquipmentType : IDatabaseModel
    {
        /// <summary>
        /// An empty HashSet lets new equipment rows be added to this type before it is saved.
        /// </summary>
        public ProjectEquipmentType()
        {
            this.ProjectEquipment = new HashSet<ProjectEquipment>();
        }

        #region IDatabaseModel Implementation

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectEquipmentTypeId { get; set; }
        /// <summary>
        /// ProjectId and EquipmentTypeId are plain long columns that back the Project and
        /// EquipmentType navigations below.
        /// </summary>
        public long ProjectId { get; set; }
        public long EquipmentTypeId { get; set; }
        public long AccountId { get; set; }
        /// <summary>
        /// Non-nullable decimal, so a new instance starts at 0 until a cost is set.
        /// </summary>
        public decimal UnitCost { get; set; }
        public long UOMId { get; set; }
        public long CurrencyId { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
        public virtual Currency Currency { get; set; }
        public virtual EquipmentType EquipmentType { get; set; }
        public virtual Project Project { get; set; }
        public virtual ICollection<ProjectEquipment> ProjectEquipment { get; set; }
        public virtual UOM UnitOfMeasure { get; set; }
        public virtual User CreatedBy { get; set; }
        public virtual User ModifiedBy { get; set; }

        object IDatabaseModel.Key
        {
            get { return this.ProjectEquipmentTypeId; }
            set { this.ProjectEquipmentTypeId = (long)value; }
        }

        #endregion IDatabaseModel Implementation
    }
}
