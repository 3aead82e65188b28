using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// A type of equipment, priced in a currency per unit of measure.
    /// </summary>
    [Table("I8Core.EquipmentType")]
    [EntityType]
    public class EquipmentType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EquipmentTypeId { get; set; }
        public long CurrencyId { get; set; }
        public long UOMId { get; set; }
        public virtual Currency Currency { get; set; }
        [ForeignKey("UOMId")]
        public virtual UOM UnitOfMeasure { get; set; }
    }
}
