using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// What a unit of measure measures (UOM.MeasurementTypeId).
    /// </summary>
    [Table("I8Core.MeasurementType")]
    [EntityType]
    public class MeasurementType
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long MeasurementTypeId { get; set; }
    }
}
