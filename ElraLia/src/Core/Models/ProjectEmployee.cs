/*
 * Maps one assignment of an employee to a project in I8Core.ProjectEmployee, holding pay rates, a
 * unit of measure, audit fields and navigations to Project, Employee, both audit users and UOM. It
 * implements only IDatabaseModel, with Key mapped onto ProjectEmployeeId.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.ProjectEmployee")]
    [Microsoft.OData.Client.EntityType]
    public class ProjectEmployee : IDatabaseModel
    {
        #region IDatabaseModel Implementation

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectEmployeeId { get; set; }
        public long EmployeeId { get; set; }
        public long AccountId { get; set; }
        public long ProjectId { get; set; }
        /// <summary>
        /// StraightTimeRate and the two factors are written by the application. The overtime and
        /// double-time rates below are Computed, so Entity Framework leaves them out of inserts and
        /// updates and reads the database's values back after a save.
        /// </summary>
        public Nullable<decimal> StraightTimeRate { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public Nullable<decimal> OverTimeRate { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public Nullable<decimal> DoubleTimeRate { get; set; }
        public Nullable<decimal> OverTimeFactor { get; set; }
        public Nullable<decimal> DoubleTimeFactor { get; set; }
        public long UOMId { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        public bool IsActive { get; set; }
        public virtual Project Project { get; set; }
        public virtual Employee Employee { get; set; }
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
        public virtual UOM UnitOfMeasure { get; set; }

        /// <summary>
        /// The Key setter unboxes with (long) and so needs a boxed long value.
        /// </summary>
        object IDatabaseModel.Key
        {
            get { return this.ProjectEmployeeId; }
            set { this.ProjectEmployeeId = (long)value; }
        }

        #endregion IDatabaseModel Implementation
    }
}
