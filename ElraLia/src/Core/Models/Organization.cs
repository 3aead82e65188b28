using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// An organization of an account; employees, equipment, projects and users belong to it.
    /// </summary>
    [Table("I8Core.Organization")]
    [EntityType]
    public class Organization
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long OrganizationId { get; set; }
    }
}
