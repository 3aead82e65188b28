/*
 * Entity Framework and OData client mapping of the I8Core.EquipmentCategoryQualification table,
 * with one row per category and qualification pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// Links one equipment category to one qualification.
    /// </summary>
    [Table("I8Core.EquipmentCategoryQualification")]
    [EntityType]
    public class EquipmentCategoryQualification
    {
        /// <summary>
        /// The database generates this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EquipmentCategoryQualificationId { get; set; }
        /// <summary>
        /// Only the id is declared here; there is no category navigation property.
        /// </summary>
        public long EquipmentCategoryId { get; set; }
        public long QualificationId { get; set; }
        /// <summary>
        /// Virtual so Entity Framework can lazy-load it. QualificationId is its foreign key by
        /// naming convention.
        /// </summary>
        public virtual Qualification Qualification { get; set; }
    }
}
