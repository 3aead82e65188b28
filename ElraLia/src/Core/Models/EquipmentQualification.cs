/*
 * Entity Framework and OData client mapping of the I8Core.EquipmentQualification table, with one
 * row per equipment and qualification pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// Links one piece of equipment to one qualification.
    /// </summary>
    [Table("I8Core.EquipmentQualification")]
    [EntityType]
    public class EquipmentQualification
    {
        /// <summary>
        /// The database generates this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EquipmentQualificationId { get; set; }
        public long EquipmentId { get; set; }
        public long QualificationId { get; set; }
        /// <summary>
        /// EquipmentId and QualificationId are the foreign keys of these virtual navigation
        /// properties by Entity Framework naming convention.
        /// </summary>
        public virtual Equipment Equipment { get; set; }
        public virtual Qualification Qualification { get; set; }
    }
}
