/*
 * Entity model for one value in a setting list, linked to its list by SettingListId, with an
 * active flag and audit stamps. It implements IDatabaseModel directly, with an explicit key and an
 * account id fixed at -1.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ElraLia.Platform.Models;
using Microsoft.OData.Client;

namespace ElraLia.Core.Models
{
    [Table("I8Core.SettingListItem")]
    [EntityTypeAttribute]
    public class SettingListItem : ElraLia.Platform.Models.IDatabaseModel
    {
        [Key]
        public long SettingListItemId { get; set; }

        /// <summary>
        /// By naming convention this is the foreign key behind the SettingList navigation.
        /// </summary>
        public long SettingListId {  get; set; }

        public string Value { get; set; }

        public virtual SettingList SettingList { get; set; }

        public long CreatedById { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// The setter unboxes to long, so a boxed int throws InvalidCastException.
        /// </summary>
        object IDatabaseModel.Key
        {
            get
            {
                return SettingListItemId;
            }

            set
            {
                SettingListItemId = (long)value;
            }
        }

        /// <summary>
        /// Always -1, and the setter discards the value, so list items carry no account through the
        /// interface.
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
    }
}
