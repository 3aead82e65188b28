/*
 * Entity Framework and OData client mapping of the I8Core.QualificationType table, which declares
 * only its key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// The kind of a qualification (Qualification.QualificationTypeId).
    /// </summary>
    [Table("I8Core.QualificationType")]
    [EntityType]
    public class QualificationType
    {
        /// <summary>
        /// The database generates this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long QualificationTypeId { get; set; }
    }
}
