/*
 * Entity model for an employee of an organization, with a craft, pay rates and factors, a PIN, a
 * time-reporting flag, a unit of measure, audit stamps, and links to project assignments and
 * certifications. Explicit interface members expose its identity key and EmployeeDisplay to
 * generic code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.Employee")]
    [EntityTypeAttribute]
    public class Employee : IDatabaseModelWithDisplay
    {
        /// <summary>
        /// Only EmployeeCertifications starts as an empty set; ProjectEmployees stays null on a new
        /// instance until it is assigned or loaded.
        /// </summary>
        public Employee()
        {
            EmployeeCertifications = new HashSet<EmployeeCertification>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EmployeeId { get; set; }

        [StringLength(50)]
        public string EmployeeDisplay { get; set; }

        /// <summary>
        /// ImageData is an unbounded string with no length attribute.
        /// </summary>
        public string ImageData { get; set; }

        [StringLength(255)]
        public string EmployeeName { get; set; }

        public long OrganizationId { get; set; }

        public long CraftId { get; set; }

        /// <summary>
        /// The rate and factor values below are all nullable decimals, so an unset rate is distinct
        /// from a rate of zero.
        /// </summary>
        public decimal? AllScale { get; set; }

        public decimal? StraightTimeRate { get; set; }

        public decimal? OverTimeRate { get; set; }

        public decimal? DoubleTimeRate { get; set; }

        public decimal? OverTimeFactor { get; set; }

        public decimal? DoubleTimeFactor { get; set; }

        public bool IsOverTimeFactorActivated { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        [StringLength(64)]
        public string EmployeePIN { get; set; }

        public long UOMId { get; set; }

        public bool CanReportTime { get; set; }

        public virtual Craft Craft { get; set; }
        public virtual Organization Organization { get; set; }
        public virtual ICollection<ProjectEmployee> ProjectEmployees { get; set; }
        public virtual ICollection<EmployeeCertification> EmployeeCertifications { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
        public virtual UOM UnitOfMeasure { get; set; }

        /// <summary>
        /// The key setter unboxes to long, so a boxed int throws InvalidCastException.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return EmployeeId;
            }

            set
            {
                EmployeeId = (long)value;
            }
        }

        /// <summary>
        /// Display is EmployeeDisplay, capped at 50 characters, not the longer EmployeeName.
        /// </summary>
        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return EmployeeDisplay;
            }

            set
            {
                EmployeeDisplay = value;
            }
        }
    }
}
