/*
 * Entity classes describe rows of tables in the I8Configuration and I8Core schemas. Schema
 * attributes give each class its table, key, length limits and required fields, and the OData
 * client attribute marks it as an entity type. Classes link to each other through an id property
 * paired with a virtual navigation property, and one-to-many links appear as ICollection
 * properties, some of which constructors start as empty HashSets. Every class but
 * SettingLocalValue carries the same audit set: CreatedById, CreatedDate, ModifiedById,
 * ModifiedDate and IsActive. The five classes that implement IDatabaseModel also carry an
 * AccountId and expose their long id as an object Key.
 */
using System;
using System.Collections.Generic;
using Microsoft.OData.Client;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ElraLia.Core.Models
{
    #region Tables

    /// <summary>
    /// Lookup of access types; each ServerInfo refers to one through AccessTypeId, and ServerInfoes
    /// is the reverse side listing the servers of a given type.
    /// </summary>
    [Table("I8Configuration.AccessType")]
    [EntityType]
    public class AccessType
    {
        /// <summary>
        /// Starts ServerInfoes as an empty HashSet so servers can be added to a new AccessType
        /// without a null check. ServerInfo does not override Equals, so the set compares by
        /// reference: adding the same object twice keeps one entry, while two distinct objects with
        /// the same ServerInfoId are both kept.
        /// </summary>
        public AccessType()
        {
            ServerInfoes = new HashSet<ServerInfo>();
        }

        /// <summary>
        /// Identity key: the database assigns the value on insert, so a new object is built with
        /// the long default of 0 here.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AccessTypeId { get; set; }

        /// <summary>
        /// Required rejects null and, by default, empty or whitespace-only strings; StringLength
        /// caps the name at 50 characters, so a 51-character name fails validation.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string AccessTypeName { get; set; }

        [Required]
        [StringLength(250)]
        public string AccessTypeDescription { get; set; }

        /// <summary>
        /// Required on a long can never fail, because a long is never null; an unset value of 0
        /// passes validation.
        /// </summary>
        [Required]
        public long CreatedById { get; set; }

        /// <summary>
        /// DateTimeOffset is a struct, so nothing marks an unset date as missing; it simply holds
        /// the type's default value.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        /// <summary>
        /// IsActive starts false on a new object unless assigned.
        /// </summary>
        public bool IsActive { get; set; }

        public virtual ICollection<ServerInfo> ServerInfoes { get; set; }
    }

    /// <summary>
    /// An account belongs to one Reseller through ResellerId and owns ServerInfo rows. There is no
    /// constructor, so ServerInfoes is null on a new Account until assigned, unlike the HashSet
    /// that AccessType sets up.
    /// </summary>
    [Table("I8Configuration.Account")]
    [EntityType]
    public class Account
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AccountId { get; set; }

        [Required]
        [StringLength(50)]
        public string AccountName { get; set; }

        [Required]
        [StringLength(50)]
        public string ContactName { get; set; }

        /// <summary>
        /// Not Required, so a null logo is accepted, and no attribute limits the byte count.
        /// </summary>
        public byte[] CompanyLogo { get; set; }

        /// <summary>
        /// Non-nullable, so every account carries an expiration value, even if only the type's
        /// default.
        /// </summary>
        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// Optional: StringLength accepts null and only limits non-null values to 250 characters.
        /// </summary>
        [StringLength(250)]
        public string WebSiteURL { get; set; }

        /// <summary>
        /// Non-nullable, so each Account holds a reseller id; the Reseller navigation below is the
        /// object form of the same link.
        /// </summary>
        public long ResellerId { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual Reseller Reseller { get; set; }

        public virtual ICollection<ServerInfo> ServerInfoes { get; set; }
    }

    /// <summary>
    /// Inside ElraLia.Core.Models the name Action resolves to this class rather than System.Action,
    /// because types of the enclosing namespace win over those brought in by using directives;
    /// ActionGroup's ICollection&lt;Action&gt; therefore holds these rows.
    /// </summary>
    [Table("I8Core.Action")]
    [EntityType]
    public class Action
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ActionId { get; set; }

        public long ActionGroupId { get; set; }

        [StringLength(150)]
        public string ActionName { get; set; }

        /// <summary>
        /// PermissionName and EntityName have neither a length nor a Required attribute, so any
        /// string, null included, passes validation.
        /// </summary>
        public string PermissionName { get; set; }

        public string EntityName { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// AdminLevelId is a bare id; this class has no navigation property for it.
        /// </summary>
        public long AdminLevelId { get; set; }
        /// <summary>
        /// Object form of ActionGroupId; ActionGroup.Actions is the reverse side of this link.
        /// </summary>
        public virtual ActionGroup ActionGroup { get; set; }
    }

    /// <summary>
    /// Groups Action rows and belongs to one Application of the I8Core schema.
    /// </summary>
    [Table("I8Core.ActionGroup")]
    [EntityType]
    public class ActionGroup
    {
        /// <summary>
        /// Starts Actions empty so actions can be attached to a new group directly.
        /// </summary>
        public ActionGroup()
        {
            Actions = new HashSet<Action>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ActionGroupId { get; set; }

        public long ApplicationId { get; set; }

        [StringLength(50)]
        public string ActionGroupName { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public int ViewOrder { get; set; }

        public virtual ICollection<Action> Actions { get; set; }

        /// <summary>
        /// ForeignKey pins this navigation to ApplicationId; its type is Application, the I8Core
        /// class, not ConfigApplication, although both tables key on a column of the same name.
        /// </summary>
        [ForeignKey(nameof(ApplicationId))]
        public virtual Application Application { get; set; }
    }

    /// <summary>
    /// Links two action-item ids, ActionItemId and ActionItemChildId, as plain long columns; there
    /// are no navigation properties, so nothing in this class resolves either id to an object.
    /// </summary>
    [Table("I8Core.ActionItemDependency")]
    [EntityType]
    public class ActionItemDependency
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ActionItemDependencyId { get; set; }
        public long ActionItemId { get; set; }
        public long ActionItemChildId { get; set; }
        public string DependencyDescription { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsActive { get; set; }
        public long CreatedById { get; set; }
        public DateTimeOffset CreatedDate { get; set; }
        public long ModifiedById { get; set; }
        public DateTimeOffset ModifiedDate { get; set; }
    }

    /// <summary>
    /// Application record of the I8Configuration schema, separate from the Application class mapped
    /// to I8Core.Applications; both key on ApplicationId, so an id value alone does not tell which
    /// table it came from.
    /// </summary>
    [Table("I8Configuration.Applications")]
    [EntityType]
    public class ConfigApplication
    {
        /// <summary>
        /// Both collections start empty so licenses and servers can be attached to a new
        /// application before it is saved.
        /// </summary>
        public ConfigApplication()
        {
            AppLicenses = new HashSet<AppLicense>();
            ServerInfoes = new HashSet<ServerInfo>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ApplicationId { get; set; }

        [Required]
        [StringLength(50)]
        public string ApplicationName { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ICollection<AppLicense> AppLicenses { get; set; }

        public virtual ICollection<ServerInfo> ServerInfoes { get; set; }
    }

    /// <summary>
    /// I8Core counterpart of ConfigApplication, owning ActionGroups instead of licenses and
    /// servers.
    /// </summary>
    [Table("I8Core.Applications")]
    [EntityType]
    public class Application
    {
        public Application()
        {
            ActionGroups = new HashSet<ActionGroup>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ApplicationId { get; set; }

        [Required]
        [StringLength(50)]
        public string ApplicationName { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ICollection<ActionGroup> ActionGroups { get; set; }
    }

    /// <summary>
    /// Grants an account a number of licenses for one ConfigApplication; NumberOfLicenses is a long
    /// with no range attribute, so nothing here limits its value.
    /// </summary>
    [Table("I8Configuration.AppLicense")]
    [EntityType]
    public class AppLicense
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AppLicenseId { get; set; }

        public long AccountId { get; set; }

        public long ApplicationId { get; set; }

        public long NumberOfLicenses { get; set; }

        [Required]
        [StringLength(50)]
        public string ConnectionName { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual Account Account { get; set; }

        /// <summary>
        /// Typed as ConfigApplication, the I8Configuration table, and pinned to ApplicationId by
        /// ForeignKey; the Account navigation above carries no ForeignKey attribute.
        /// </summary>
        [ForeignKey(nameof(ApplicationId))]
        public virtual ConfigApplication Application { get; set; }
    }

    /// <summary>
    /// Lookup of host kinds referenced by ServerInfo.HostTypeId; both name and description are
    /// Required.
    /// </summary>
    [Table("I8Configuration.HostType")]
    [EntityType]
    public class HostType
    {
        public HostType()
        {
            ServerInfoes = new HashSet<ServerInfo>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long HostTypeId { get; set; }

        [Required]
        [StringLength(50)]
        public string HostTypeName { get; set; }

        [Required]
        [StringLength(250)]
        public string HostTypeDescription { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ICollection<ServerInfo> ServerInfoes { get; set; }
    }

    /// <summary>
    /// Owns many Accounts. Most of its text fields are optional and only length-limited, and
    /// ContactNumber allows at most 10 characters, so a 12-character value such as 555-123-4567
    /// fails validation.
    /// </summary>
    [Table("I8Configuration.Reseller")]
    [EntityType]
    public class Reseller
    {
        public Reseller()
        {
            Accounts = new HashSet<Account>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ResellerId { get; set; }

        [Required]
        [StringLength(50)]
        public string ResellerName { get; set; }

        [StringLength(250)]
        public string ResellerDescription { get; set; }

        [StringLength(250)]
        public string WebsiteURL { get; set; }

        [StringLength(10)]
        public string ContactNumber { get; set; }

        /// <summary>
        /// No Required attribute here, unlike most classes, but as a long it is always present
        /// anyway.
        /// </summary>
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ICollection<Account> Accounts { get; set; }
    }

    /// <summary>
    /// Holds a user name and password for one ServerInfo, linked by ServerInfoId; both strings are
    /// Required, so empty or whitespace values fail validation, and they are capped at 100 and 50
    /// characters.
    /// </summary>
    [Table("I8Configuration.ServerAccessInfo")]
    [EntityType]
    public class ServerAccessInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ServerAcceessInfoId { get; set; }

        [Required]
        [StringLength(100)]
        public string User { get; set; }

        [Required]
        [StringLength(50)]
        public string Password { get; set; }

        public long ServerInfoId { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ServerInfo ServerInfo { get; set; }
    }

    /// <summary>
    /// Ties an Account and a ConfigApplication to a server address and port, classified by HostType
    /// and AccessType, and owns the ServerAccessInfo and SMPServerInfo rows under it.
    /// </summary>
    [Table("I8Configuration.ServerInfo")]
    [EntityType]
    public class ServerInfo
    {
        /// <summary>
        /// Only the two child collections are created; the single-object navigations stay null
        /// until assigned.
        /// </summary>
        public ServerInfo()
        {
            ServerAccessInfoes = new HashSet<ServerAccessInfo>();
            SMPServerInfoes = new HashSet<SMPServerInfo>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ServerInfoId { get; set; }

        public long AccountId { get; set; }

        public long ApplicationId { get; set; }

        [Required]
        [StringLength(250)]
        public string Description { get; set; }

        public long HostTypeId { get; set; }

        [Required]
        [StringLength(100)]
        public string ServerAddress { get; set; }

        /// <summary>
        /// Port is text of up to 10 characters, not a number, so 8080 is held as the string "8080"
        /// and no numeric range is checked.
        /// </summary>
        [Required]
        [StringLength(10)]
        public string Port { get; set; }

        public long AccessTypeId { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual AccessType AccessType { get; set; }

        public virtual Account Account { get; set; }

        /// <summary>
        /// Same pattern as AppLicense: a ConfigApplication navigation pinned to ApplicationId.
        /// </summary>
        [ForeignKey(nameof(ApplicationId))]
        public virtual ConfigApplication Application { get; set; }

        public virtual HostType HostType { get; set; }

        public virtual ICollection<ServerAccessInfo> ServerAccessInfoes { get; set; }

        public virtual ICollection<SMPServerInfo> SMPServerInfoes { get; set; }
    }

    /// <summary>
    /// One backend connection belonging to an SMPServerInfo through SMPServerInfoId; ServerRootName
    /// is Required and at most 100 characters, while ConnectionDescription may be null.
    /// </summary>
    [Table("I8Configuration.SMPBackendConnection")]
    [EntityType]
    public class SMPBackendConnection
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long BackendConnectionId { get; set; }

        public long SMPServerInfoId { get; set; }

        [Required]
        [StringLength(100)]
        public string ServerRootName { get; set; }

        [StringLength(250)]
        public string ConnectionDescription { get; set; }

        public bool IsHttps { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual SMPServerInfo SMPServerInfo { get; set; }
    }

    /// <summary>
    /// Detail row under one ServerInfo, with Required version strings of up to 50 characters each;
    /// MBOFarmId is optional.
    /// </summary>
    [Table("I8Configuration.SMPServerInfo")]
    [EntityType]
    public class SMPServerInfo
    {
        /// <summary>
        /// Starts SMPBackendConnections empty so connections can be added to a new record directly.
        /// </summary>
        public SMPServerInfo()
        {
            SMPBackendConnections = new HashSet<SMPBackendConnection>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long SMPServerInfoId { get; set; }

        public long ServerInfoId { get; set; }

        [Required]
        [StringLength(200)]
        public string DomainName { get; set; }

        [StringLength(200)]
        public string MBOFarmId { get; set; }

        [Required]
        [StringLength(50)]
        public string SMPServerVersion { get; set; }

        [Required]
        [StringLength(50)]
        public string SMPSDKVersion { get; set; }

        [Required]
        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public virtual ServerInfo ServerInfo { get; set; }

        public virtual ICollection<SMPBackendConnection> SMPBackendConnections { get; set; }
    }

    /// <summary>
    /// Message sent by one User, optionally tied to a Project, with per-recipient read state kept
    /// in NotificationReceipt rows.
    /// </summary>
    [Table("I8Core.Notification")]
    [EntityType]
    public class Notification : ElraLia.Platform.Models.IDatabaseModel
    {
        [Key]
        public long NotificationId { get; set; }

        public long SentById { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Nullable, so a notification need not belong to a project.
        /// </summary>
        public long? ProjectId { get; set; }

        public string Url { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public long AccountId { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Public Key exposes NotificationId as object for IDatabaseModel. The setter unboxes with
        /// a cast to long, so it needs a boxed long: assigning 5L works, a boxed int 5 throws
        /// InvalidCastException, and null throws NullReferenceException.
        /// </summary>
        public object Key { get => NotificationId; set => NotificationId = (long)value; }
        /// <summary>
        /// Three User navigations share one target type, so each ForeignKey names the id it reads:
        /// SentById, CreatedById and ModifiedById.
        /// </summary>
        [ForeignKey(nameof(SentById))]
        public virtual User SentBy { get; set; }

        [ForeignKey(nameof(CreatedById))]
        public virtual User CreatedBy { get; set; }

        [ForeignKey(nameof(ModifiedById))]
        public virtual User ModifiedBy { get; set; }

        [ForeignKey(nameof(ProjectId))]
        public virtual Project Project { get; set; }

        /// <summary>
        /// No constructor creates this collection, so it is null on a new Notification until
        /// assigned.
        /// </summary>
        public virtual ICollection<NotificationReceipt> NotificationReceipts { get; set; }
    }

    /// <summary>
    /// Read state of one notification for one recipient; IsRead starts false on a new object.
    /// </summary>
    [Table("I8Core.NotificationReceipt")]
    [EntityType]
    public class NotificationReceipt : ElraLia.Platform.Models.IDatabaseModel
    {
        [Key]
        public long NotificationReceiptId { get; set; }

        public long NotificationId { get; set; }

        public long RecipientId { get; set; }

        public bool IsRead { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public long AccountId { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Same public Key pattern as Notification, backed by NotificationReceiptId and needing a
        /// boxed long on set.
        /// </summary>
        public object Key { get => NotificationReceiptId; set => NotificationReceiptId = (long)value; }
        [ForeignKey(nameof(RecipientId))]
        public virtual User Recipient { get; set; }

        [ForeignKey(nameof(NotificationId))]
        public virtual Notification Notification { get; set; }

        [ForeignKey(nameof(CreatedById))]
        public virtual User CreatedBy { get; set; }

        [ForeignKey(nameof(ModifiedById))]
        public virtual User ModifiedBy { get; set; }
    }

    /// <summary>
    /// Carries ClientId and TenantId strings and an ImpersonateUserId; with no navigation
    /// properties, none of these ids is resolved to an object in this class.
    /// </summary>
    [Table("I8Core.ServiceClient")]
    [EntityType]
    public class ServiceClient
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ServiceClientId { get; set; }

        public string ServiceClientName { get; set; }

        public string ClientId { get; set; }

        public string TenantId { get; set; }

        public long ImpersonateUserId { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Join row pairing one AccountCode with one Tag through AccountCodeId and TagId.
    /// </summary>
    [Table("I8Core.AccountCodeTag")]
    [EntityType]
    public class AccountCodeTag : ElraLia.Platform.Models.IDatabaseModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AccountCodeTagId { get; set; }
        public long AccountCodeId { get; set; }
        public long TagId { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        [ForeignKey(nameof(CreatedById))]
        public virtual User CreatedBy { get; set; }

        [ForeignKey(nameof(ModifiedById))]
        public virtual User ModifiedBy { get; set; }

        public virtual AccountCode AccountCode { get; set; }

        public virtual Tag Tag { get; set; }
        /// <summary>
        /// Explicit implementation: Key is reachable only through an IDatabaseModel reference, as
        /// in ((IDatabaseModel)row).Key, not as row.Key; the setter needs a boxed long, as in
        /// Notification.
        /// </summary>
        object ElraLia.Platform.Models.IDatabaseModel.Key { get => AccountCodeTagId; set => AccountCodeTagId = (long)value; }
    }

    /// <summary>
    /// Account code in a self-referencing hierarchy through ParentId and Children. It carries a
    /// required primary unit and an optional secondary one, each with its own auto-quantity flag,
    /// plus a currency and five short text tags.
    /// </summary>
    [Table("I8Core.AccountCode")]
    [EntityType]
    public class AccountCode : ElraLia.Platform.Models.IDatabaseModelWithDisplay, ElraLia.Platform.Models.IDatabaseModel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AccountCodeId { get; set; }

        public string AccountCodeDisplay { get; set; }

        public string AccountCodeDescription { get; set; }

        /// <summary>
        /// Null marks a code with no parent; a non-null value is another AccountCodeId.
        /// </summary>
        public long? ParentId { get; set; }

        /// <summary>
        /// PrimaryUOMId is non-nullable while SecondaryUOMId is long?, so every code has a primary
        /// unit and may lack a secondary one.
        /// </summary>
        public long PrimaryUOMId { get; set; }

        public bool PrimaryAutoQuantity { get; set; }

        public long? SecondaryUOMId { get; set; }

        public bool SecondaryAutoQuantity { get; set; }

        public long CreatedById { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        public long CurrencyId { get; set; }

        /// <summary>
        /// Five fixed tag slots of at most 25 characters each, separate from the Tag rows linked
        /// through AccountCodeTag.
        /// </summary>
        [StringLength(25)]
        public string AccountCodeTag1 { get; set; }

        [StringLength(25)]
        public string AccountCodeTag2 { get; set; }

        [StringLength(25)]
        public string AccountCodeTag3 { get; set; }

        [StringLength(25)]
        public string AccountCodeTag4 { get; set; }

        [StringLength(25)]
        public string AccountCodeTag5 { get; set; }

        [ForeignKey(nameof(CreatedById))]
        public virtual User CreatedBy { get; set; }

        [ForeignKey(nameof(ModifiedById))]
        public virtual User ModifiedBy { get; set; }

        [ForeignKey(nameof(ParentId))]
        public virtual AccountCode Parent { get; set; }

        [ForeignKey(nameof(CurrencyId))]
        public virtual Currency Currency { get; set; }
        [ForeignKey(nameof(PrimaryUOMId))]
        public virtual UOM PrimaryUOM { get; set; }

        [ForeignKey(nameof(SecondaryUOMId))]
        public virtual UOM SecondaryUOM { get; set; }

        /// <summary>
        /// No constructor creates Children, so it is null on a new AccountCode until assigned.
        /// </summary>
        public virtual ICollection<AccountCode> Children { get; set; }

        /// <summary>
        /// Explicit Key over AccountCodeId, with the same boxed-long rule on set.
        /// </summary>
        object ElraLia.Platform.Models.IDatabaseModel.Key { get => AccountCodeId; set => AccountCodeId = (long)value; }

        /// <summary>
        /// Display reads and writes AccountCodeDisplay, so both names always show the same value;
        /// NotMapped keeps Display out of the table mapping, so the value is stored once, through
        /// AccountCodeDisplay.
        /// </summary>
        [NotMapped]
        [Column("AccountCodeDisplay")]
        public string Display { get => AccountCodeDisplay; set => AccountCodeDisplay = value; }
    }

    /// <summary>
    /// Plain holder with no table or key attributes, pairing a setting name with a sequence of
    /// string values; unlike the SettingValue class, its SettingValue property is a list, not one
    /// string.
    /// </summary>
    public class SettingLocalValue
    {
        public string SettingName { get; set; }

        public IEnumerable<string> SettingValue { get; set; }
    }

    /// <summary>
    /// Stores one value for a setting definition; OrganizationId and ProjectId are nullable, so a
    /// row may carry either, both or neither, and Value has no length limit.
    /// </summary>
    [Table("I8Core.SettingValue")]
    [EntityType]
    public class SettingValue : ElraLia.Platform.Models.IDatabaseModel
    {
        [Key]
        public long SettingValueId { get; set; }

        public long SettingDefinitionId { get; set; }

        public long? OrganizationId { get; set; }

        public long? ProjectId { get; set; }

        public string Value { get; set; }

        public long CreatedById { get; set; }

        public long ModifiedById { get; set; }

        public DateTimeOffset ModifiedDate { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public bool IsActive { get; set; }

        public long AccountId { get; set; }

        /// <summary>
        /// Explicit Key over SettingValueId; assigning anything but a boxed long throws on the
        /// cast.
        /// </summary>
        object ElraLia.Platform.Models.IDatabaseModel.Key { get => SettingValueId; set => SettingValueId = (long)value; }
    }

    #endregion
}
