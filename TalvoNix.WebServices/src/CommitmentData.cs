/*
 * Describes a commitment as a serializable contract named Commitment. It holds a code and
 * description, a status and committed amounts, three user-tag slots (each a reference plus the
 * resolved object) and three free-text fields. Every member is omitted from output when null.
 */
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract(Name = "Commitment")]
    [ApiType("TalvoNix.ServiceProviders.Api.CommitmentData, ServiceProvidersApi")]
    public class CommitmentData : DataContractObject
    {
        [DataMember(EmitDefaultValue = false)]
        public string Code { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }
        /// <summary>
        /// Nullable int, so a status of 0 is still written and only null is dropped; the same holds
        /// for IsCommitted, where false is emitted.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? CommitmentStatusId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool? IsCommitted { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public double? CommittedCost { get; set; }
        /// <summary>
        /// Unlike CommittedCost, the committed quantity and percentage are carried as text, so the
        /// contract imposes no numeric format or range on them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string CommittedQuantity { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string CommittedPercentage { get; set; }
        /// <summary>
        /// The user-tag pairs follow the same reference-plus-object pattern, with column names
        /// UserTag1UID to UserTag3UID.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag1UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag1Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag2UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag2Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UserTag3UID")]
        [RefType(typeof(UserTagData))]
        public ObjectReference UserTag3Ref { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UserTagData UserTag3 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined2 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string UserDefined3 { get; set; }
    }
}
