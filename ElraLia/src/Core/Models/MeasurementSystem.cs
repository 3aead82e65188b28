using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// The system a unit of measure belongs to (UOM.MeasurementSystemId).
    /// </summary>
    [Table("I8Core.MeasurementSystem")]
    [EntityType]
    public class MeasurementSystem
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long MeasurementSystemId { get; set; }
    }
}
