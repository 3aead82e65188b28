using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// The status of equipment; the rows are the values of CoreStaticData.EquipmentStatuses.
    /// </summary>
    [Table("I8Core.EquipmentStatus")]
    [EntityType]
    public class EquipmentStatus
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long EquipmentStatusId { get; set; }
    }
}
