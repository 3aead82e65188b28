/*
 * Maps the I8Core.Craft table to an entity type for both data annotations and the OData client,
 * with one key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// The craft of an employee (Employee.CraftId).
    /// </summary>
    [Table("I8Core.Craft")]
    [EntityType]
    public class Craft
    {
        /// <summary>
        /// CraftId is an identity key that the database assigns on insert, so a new Craft need not
        /// set it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long CraftId { get; set; }
    }
}
