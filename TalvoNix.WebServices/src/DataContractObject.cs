/*
 * Abstract base for the service's data contracts, giving each one an optional ID, InlineID and
 * SelfRef. The KnownType list lets DataContractSerializer accept a listed subclass where
 * DataContractObject is declared. A subclass not made known this way or another way fails to
 * deserialize there. Each member is left out when empty in two ways: through EmitDefaultValue for
 * data-contract serialization, and through a ShouldSerialize method for serializers that use that
 * naming pattern.
 */
namespace TalvoNix.WebServices
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [KnownType(typeof(JobPropertiesData))]
    [KnownType(typeof(AccountData))]
    [KnownType(typeof(ContactData))]
    [KnownType(typeof(CommitmentData))]
    [KnownType(typeof(CostItemData))]
    [KnownType(typeof(CurrencyData))]
    [KnownType(typeof(JobData))]
    [KnownType(typeof(ResourceData))]
    [KnownType(typeof(UnitOfMeasureData))]
    [KnownType(typeof(UserTagData))]
    [KnownType(typeof(PayItemData))]
    [KnownType(typeof(PayRequestData))]
    [KnownType(typeof(PayRequestDetailData))]
    [KnownType(typeof(ResourceData))]
    [KnownType(typeof(ResourceAssemblyData))]
    [KnownType(typeof(TrackingItemDetailData))]
    [KnownType(typeof(TrackingItemDetailExpenseData))]
    [KnownType(typeof(JobSettingData))]
    [KnownType(typeof(TrackingItemData))]
    [KnownType(typeof(AccountUtilizationData))]
    [KnownType(typeof(ResourceEmploymentData))]
    [DataContract]
    public abstract class DataContractObject
    {
        [DataMember(EmitDefaultValue = false)]
        public Guid? ID { get; set; }

        public bool ShouldSerializeID()
        {
            return this.ID.HasValue;
        }

        [DataMember(EmitDefaultValue = false)]
        public string InlineID { get; set; }

        /// <summary>
        /// This is stricter than EmitDefaultValue. With InlineID = "", this method returns false,
        /// so pattern-following serializers skip the member, but DataContractSerializer still
        /// writes it because it omits only null.
        /// </summary>
        public bool ShouldSerializeInlineID()
        {
            return !string.IsNullOrEmpty(this.InlineID);
        }

        [DataMember(EmitDefaultValue = false)]
        public ObjectReference SelfRef { get; set; }

        public bool ShouldSerializeSelfRef()
        {
            return this.SelfRef != null;
        }
    }
}
