/*
 * Entity Framework and OData client mapping of the I8Core.EquipmentTypeQualification table, with
 * one row per equipment type and qualification pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// Links one equipment type to one qualification.
    /// </summary>
    [Table("I8Core.EquipmentTypeQualification")]
    [EntityType]
    public class EquipmentTypeQualification
    {
        /// <summary>
        /// The database generates this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EquipmentTypeQualificationId { get; set; }
        public long EquipmentTypeId { get; set; }
        public long QualificationId { get; set; }
        /// <summary>
        /// EquipmentTypeId and QualificationId are the foreign keys of these virtual navigation
        /// properties by naming convention.
        /// </summary>
        public virtual EquipmentType EquipmentType { get; set; }
        public virtual Qualification Qualification { get; set; }
    }
}
