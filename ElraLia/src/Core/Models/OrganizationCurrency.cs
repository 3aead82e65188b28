/*
 * Entity Framework and OData client mapping of the I8Core.OrganizationCurrency table, with one row
 * per organization and currency pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    /// <summary>
    /// Links one organization to one currency it uses.
    /// </summary>
    [Table("I8Core.OrganizationCurrency")]
    [EntityType]
    public class OrganizationCurrency
    {
        /// <summary>
        /// The database generates this key on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long OrganizationCurrencyId { get; set; }
        public long OrganizationId { get; set; }
        public long CurrencyId { get; set; }
        /// <summary>
        /// OrganizationId and CurrencyId are the foreign keys of these virtual navigation
        /// properties by naming convention.
        /// </summary>
        public virtual Organization Organization { get; set; }
        public virtual Currency Currency { get; set; }
    }
}
