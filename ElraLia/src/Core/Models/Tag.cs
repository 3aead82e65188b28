using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// A tag that account codes carry (AccountCodeTag.TagId).
    /// </summary>
    [Table("I8Core.Tag")]
    [EntityType]
    public class Tag
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long TagId { get; set; }
    }
}
