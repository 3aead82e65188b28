/*
 * Describes a platform user for Entity Framework and the OData client: name, contact and address
 * columns, audit fields naming the creating and modifying users, and navigation properties to
 * projects, organizations, roles, preferences, country, region and employee. The constructor
 * starts several collections empty so related rows can be added before saving. The explicit
 * IDatabaseModel.Key exposes UserId as an object, so code typed against that interface can read or
 * set the key without knowing the type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// A person that can successfully be authenticated and can access the platform.
    /// </summary>
    [Table("GalbeRia.Users")]
    [Microsoft.OData.Client.EntityType]
    public class User : Platform.Models.IDatabaseModel
    {
        /// <summary>
        /// Starts seven collection navigations as empty HashSets so a new user can take related
        /// rows before saving; ProjectCreatedUsers, ProjectModifiedUsers, OrganizationCreatedUsers
        /// and OrganizationModifiedUsers are not set here and stay null on a freshly constructed
        /// instance.
        /// </summary>
        public User()
        {
            Projects             = new HashSet<Project>();
            ProjectUsers         = new HashSet<ProjectUser>();
            UserOrganizations    = new HashSet<UserOrganization>();
            UserRoles            = new HashSet<UserRole>();
            CreatedByUsers       = new HashSet<User>();
            ModifiedByUsers      = new HashSet<User>();
            Preferences          = new HashSet<UserPreference>();
        }

        /// <summary>
        /// The database assigns this identity key on insert, so it stays 0 until the row is saved.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long UserId { get; set; }

        public long AccountId { get; set; }

        [Required]
        [StringLength(50)]
        public string FirstName { get; set; }

        [StringLength(50)]
        public string LastName { get; set; }

        /// <summary>
        /// The database computes this value, so EF reads it back after saving and does not write
        /// values set here.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string FullName { get; set; }

        [Required]
        [StringLength(100)]
        public string Email { get; set; }

        public DateTimeOffset? LastSignedInDateTime { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        [Required]
        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        [StringLength(12)]
        public string WorkNumber { get; set; }

        [StringLength(12)]
        public string MobileNumber { get; set; }

        [StringLength(50)]
        public string Address1 { get; set; }

        [StringLength(50)]
        public string Address2 { get; set; }

        [StringLength(100)]
        public string City { get; set; }

        /// <summary>
        /// This is the primary key when using the Region model. It eventually maps to the Region.fullCode field.
        /// </summary>
        [StringLength(10)]
        public string RegionISOCode { get; set; }

        /// <summary>
        /// This is the primary key when using the Country model.  It eventually maps to the Country.isoCode field.
        /// </summary>
        [StringLength(10)]
        public string CountryISOCode { get; set; }

        [StringLength(10)]
        public string ZipCode { get; set; }

        [StringLength(10)]
        public string CountryDisplayName { get; set; }

        /// <summary>
        /// This can help track the employee id from a restful service.
        /// </summary>
        [StringLength(50)]
        public string DisplayUserId { get; set; }

        /// <summary>
        /// This can store the original employee id from the source system that holds this record.
        /// </summary>
        [StringLength(50)]
        public string SourceSystemId { get; set; }

        public DateTimeOffset? TermsAcceptedOn { get; set; }

        public DateTimeOffset TermsUpdatedOn { get; set; }

        public long? EmployeeId { get; set; }

        [ForeignKey("CountryISOCode")]
        public virtual Country Country { get; set; }

        [ForeignKey("RegionISOCode")]
        public virtual Region Region { get; set; }

        public virtual ICollection<Project> Projects { get; set; }

        public virtual ICollection<ProjectUser> ProjectUsers { get; set; }

        public virtual ICollection<ProjectUser> ProjectCreatedUsers { get; set; }

        public virtual ICollection<ProjectUser> ProjectModifiedUsers { get; set; }

        public virtual ICollection<UserOrganization> UserOrganizations { get; set; }

        public virtual ICollection<UserOrganization> OrganizationCreatedUsers { get; set; }

        public virtual ICollection<UserOrganization> OrganizationModifiedUsers { get; set; }

        public virtual ICollection<UserRole> UserRoles { get; set; }

        public virtual ICollection<User> CreatedByUsers { get; set; }

        /// <summary>
        /// Points to another User row, which makes the table self-referencing; unlike Country or
        /// Employee, it carries no ForeignKey attribute.
        /// </summary>
        public virtual User CreatedBy { get; set; }

        public virtual ICollection<User> ModifiedByUsers { get; set; }

        public virtual User ModifiedBy { get; set; }

        /// <summary>
        /// EmployeeId is nullable, so the link is optional and Employee stays null for users
        /// without one.
        /// </summary>
        [ForeignKey("EmployeeId")]
        public virtual Employee Employee { get; set; }

        public virtual ICollection<UserPreference> Preferences { get; set; }

        /// <summary>
        /// NotMapped keeps this interface key out of the schema, since it only wraps UserId.
        /// </summary>
        [NotMapped]
        object Platform.Models.IDatabaseModel.Key
        {
            // Boxes the long UserId into an object.
            get { return UserId; }
            // The unboxing cast needs a boxed long: a boxed int or any other type throws
            // InvalidCastException, and null throws NullReferenceException.
            set { UserId = (long)value; }
        }
    }
}
