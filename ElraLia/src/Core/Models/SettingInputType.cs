/*
 * Lookup entity naming a setting input type by a caller-supplied key and a required name of at
 * most 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.SettingInputType")]
    [EntityTypeAttribute]
    public class SettingInputType
    {
        [Key]
        public long SettingInputTypeId { get; set; }

        [Required]
        [StringLength(50)]
        public string SettingInputTypeName { get; set; }
    }
}
