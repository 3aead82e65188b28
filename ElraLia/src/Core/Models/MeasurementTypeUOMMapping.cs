/*
 * Entity Framework and OData client mapping of the I8Core.MeasurementTypeUOMMapping table, pairing
 * one measurement type with one unit of measure.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// Links one measurement type to one unit of measure.
    /// </summary>
    [Table("I8Core.MeasurementTypeUOMMapping")]
    [EntityType]
    public class MeasurementTypeUOMMapping
    {
        /// <summary>
        /// The database generates this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long MeasurementTypeUOMMappingId { get; set; }
        public long MeasurementTypeId { get; set; }
        public long UOMId { get; set; }
        public virtual MeasurementType MeasurementType { get; set; }
        /// <summary>
        /// The navigation name UnitOfMeasure does not match UOMId by convention, so ForeignKey
        /// names the key explicitly.
        /// </summary>
        [ForeignKey("UOMId")]
        public virtual UOM UnitOfMeasure { get; set; }
    }
}
