/*
 * Entity model for a currency with a required code, name, entity text and symbol, an optional
 * owning account, and the equipment, equipment types, organization links, project equipment and
 * projects that use it. It implements IDatabaseModelWithDisplay explicitly, translating its
 * nullable account id to the interface's plain long and exposing the currency name as display
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.Currency")]
    [EntityTypeAttribute]
    public class Currency : IDatabaseModelWithDisplay
    {
        /// <summary>
        /// All six navigation collections start empty, so a new currency can be linked to other
        /// records before saving without null checks.
        /// </summary>
        public Currency()
        {
            Equipment = new HashSet<Equipment>();
            EquipmentTypes = new HashSet<EquipmentType>();
            OrganizationCurrencies = new HashSet<OrganizationCurrency>();
            ProjectEquipment = new HashSet<ProjectEquipment>();
            ProjectEquipmentTypes = new HashSet<ProjectEquipmentType>();
            Projects = new HashSet<Project>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long CurrencyId { get; set; }

        [Required]
        [StringLength(50)]
        public string CurrencyCode { get; set; }

        [Required]
        [StringLength(250)]
        public string CurrencyName { get; set; }

        [Required]
        [StringLength(500)]
		public string Entity { get; set; }

        [Required]
        [StringLength(10)]
        public string CurrencySymbol { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Null means no owning account is set.
        /// </summary>
        public long? AccountId { get; set; }

        public virtual ICollection<EquipmentType> EquipmentTypes { get; set; }
        public virtual ICollection<Equipment> Equipment { get; set; }
        public virtual ICollection<OrganizationCurrency> OrganizationCurrencies { get; set; }
        public virtual ICollection<ProjectEquipment> ProjectEquipment { get; set; }
        public virtual ICollection<ProjectEquipmentType> ProjectEquipmentTypes { get; set; }
        public virtual ICollection<Project> Projects { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        /// <summary>
        /// Maps between the nullable column and the interface's long, using -1 as the no-account
        /// value. A null AccountId reads as -1, writing -1 stores null, and writing 7 stores 7.
        /// </summary>
        long ElraLia.Platform.Models.IDatabaseModel.AccountId
        {
            get
            {
                return AccountId.HasValue ? AccountId.Value : -1;
            }

            set
            {
                AccountId = value == -1 ? default(long?) : value;
            }
        }

        /// <summary>
        /// The key setter unboxes to long, so the key must arrive as a boxed long.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return CurrencyId;
            }

            set
            {
                CurrencyId = (long)value;
            }
        }

        /// <summary>
        /// Display is the full CurrencyName, not the CurrencyCode or the symbol.
        /// </summary>
        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return CurrencyName;
            }

            set
            {
                CurrencyName = value;
            }
        }
    }
}
