/*
 * Entity model describing a configurable setting, with its name, an optional parent setting and
 * required parent value, and a grouping name. It also records the levels the setting applies to
 * (account, organization, project), its input type, a required flag, numeric bounds, a default
 * value and a list source. It implements IDatabaseModelWithDisplay explicitly, reporting no
 * account and using the setting name as display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.SettingDefinition")]
    [EntityTypeAttribute]
    public class SettingDefinition : IDatabaseModelWithDisplay
    {
        public SettingDefinition()
        {
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long SettingDefinitionId { get; set; }

        [StringLength(150)]
        public string SettingName { get; set; }

        public long? ParentId { get; set; }

        [StringLength(150)]
        public string ParentValueReq { get; set; }

        /// <summary>
        /// The property is called Accordion in code but reads and writes the EntityName column.
        /// </summary>
        [Column("EntityName")]
        [StringLength(100)]
        public string Accordion { get; set; }

        public bool IsAccountLevel { get; set; }

        public bool IsOrganizationLevel { get; set; }

        public bool IsProjectLevel { get; set; }

        public long SettingInputTypeId { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// The bounds are nullable, and this class does not check that InputMin is below InputMax.
        /// </summary>
        public int? InputMin { get; set; }

        public int? InputMax { get; set; }

        public string DefaultValue { get; set; }

        public string SettingListSource { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual SettingInputType SettingInputType { get; set; }

        [ForeignKey("CreatedById")]
        public virtual User CreatedBy { get; set; }

        [ForeignKey("ModifiedById")]
        public virtual User ModifiedBy { get; set; }

        /// <summary>
        /// Always reports -1 and ignores assignments, so a definition never carries an account id
        /// through the interface.
        /// </summary>
        long IDatabaseModel.AccountId
        {
            get
            {
                return -1;
            }

            set
            {
            }
        }

        /// <summary>
        /// The key setter unboxes to long, so the key must be a boxed long.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return SettingDefinitionId;
            }

            set
            {
                SettingDefinitionId = (long)value;
            }
        }

        string IDatabaseModelWithDisplay.Display
        {
            get
            {
                return SettingName;
            }

            set
            {
                SettingName = value;
            }
        }

        public IEnumerable<string> SettingValue { get; set; }
    }
}
