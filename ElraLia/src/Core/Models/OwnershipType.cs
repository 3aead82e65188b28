using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// How equipment is held; the rows are the values of OwnershipTypes (Owned, Rented).
    /// </summary>
    [Table("I8Core.OwnershipType")]
    [EntityType]
    public class OwnershipType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long OwnershipTypeId { get; set; }
    }
}
