/*
 * Maps a project row in the I8Core.Project table for Entity Framework and the OData client. It
 * carries the project's scalar columns and audit fields, plus navigations to status, type,
 * location, currency and the join rows for equipment, employees and users. The constructor fills
 * four collections so a new project can take child rows before it is saved; the other two
 * collections stay null until loaded or assigned. Generic data code reaches it through
 * IDatabaseModel and IDatabaseModelWithDisplay, whose Key and Display members map onto ProjectId
 * and ProjectDisplay.
 */
namespace ElraLia.Core.Models
{
    using ElraLia.Platform.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("I8Core.Project")]
    [Microsoft.OData.Client.EntityType]
    public class Project : IDatabaseModelWithDisplay
    {
        /// <summary>
        /// Starting these four collections as empty HashSets lets callers add related rows without
        /// a null check. AvailableStatuses and Resources are not set here and stay null on a new
        /// instance.
        /// </summary>
        public Project()
        {
            this.ProjectEquipment = new HashSet<ProjectEquipment>();
            this.ProjectEmployees = new HashSet<ProjectEmployee>();
            this.ProjectUsers = new HashSet<ProjectUser>();
            this.ProjectEquipmentTypes = new HashSet<ProjectEquipmentType>();
        }

        /// <summary>
        /// Identity means the database assigns ProjectId on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ProjectId { get; set; }
        /// <summary>
        /// The interface declares a long AccountId, as UOM's explicit implementation shows, so this
        /// public property implements it implicitly.
        /// </summary>
        public long AccountId { get; set; }
        public long OrganizationId { get; set; }

        /// <summary>
        /// Required and capped at 200 characters; this is the value read and written through
        /// IDatabaseModelWithDisplay.Display.
        /// </summary>
        [Required]
        [StringLength(200)]
        public string ProjectDisplay { get; set; }

        public string ProjectNumber { get; set; }

        [Required]
        [StringLength(300)]
        public string ProjectName { get; set; }
        public long ProjectStatusId { get; set; }
        public long ProjectTypeId { get; set; }
        public Nullable<long> ProjectManagerId { get; set; }
        public Nullable<DateTimeOffset> StartDate { get; set; }
        public Nullable<DateTimeOffset> EndDate { get; set; }
        public long CreatedById { get; set; }
        /// <summary>
        /// [ForeignKey] binds the CreatedBy navigation to the CreatedById column, and the same
        /// pattern binds ModifiedBy to ModifiedById below.
        /// </summary>
        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
        [StringLength(100)]
        public string City { get; set; }
        /// <summary>
        /// RegionISOCode and CountryISOCode are capped at 10 characters, the same length as the
        /// RegionISOCode key and the CountryISOCode column on Region.
        /// </summary>
        [StringLength(10)]
        public string RegionISOCode { get; set; }
        [StringLength(10)]
        public string CountryISOCode { get; set; }
        [StringLength(10)]
        public string ZipCode { get; set; }
        [StringLength(250)]
        public string Address1 { get; set; }
        [StringLength(250)]
        public string Address2 { get; set; }
        public Nullable<double> Latitude { get; set; }
        public Nullable<double> Longitude { get; set; }
        public bool IsActive { get; set; }
        public string Notes { get; set; }
        public string ImageDataUrl { get; set; }
        [StringLength(50)]
        public string SourceSystemId { get; set; }
        public long CurrencyId { get; set; }

        public virtual Country Country { get; set; }
        [ForeignKey("ProjectStatusId")]
        public virtual ProjectStatus ProjectStatus { get; set; }
        public virtual ICollection<ProjectStatus> AvailableStatuses { get; set; }
        [ForeignKey("ProjectTypeId")]
        public virtual ProjectType ProjectType { get; set; }
        public virtual Organization Organization { get; set; }
        public virtual Region Region { get; set; }
        public virtual User User { get; set; }
        public virtual ICollection<ProjectResourceRollup> Resources { get; set; }
        public virtual ICollection<ProjectEquipment> ProjectEquipment { get; set; }
        public virtual ICollection<ProjectEmployee> ProjectEmployees { get; set; }
        public virtual ICollection<ProjectUser> ProjectUsers { get; set; }
        public virtual ICollection<ProjectEquipmentType> ProjectEquipmentTypes { get; set; }
        public virtual Currency Currency { get; set; }

        #region IDatabaseModel Implementation

        /// <summary>
        /// Exposes ProjectId boxed as object. The setter unboxes with (long), so it accepts only a
        /// boxed long and throws InvalidCastException for, say, a boxed int 5.
        /// </summary>
        object IDatabaseModel.Key
        {
            get { return this.ProjectId; }
            set { this.ProjectId = (long)value; }
        }

        #endregion IDatabaseModel Implementation

        #region IDatabaseModelWithDisplay Implementation

        string IDatabaseModelWithDisplay.Display
        {
            get { return this.ProjectDisplay; }
            set { this.ProjectDisplay = value; }
        }

        #endregion IDatabaseModelWithDisplay Implementation
    }
}
