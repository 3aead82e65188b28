/*
 * Describes an account as a serializable contract named Account. Each optional related record
 * (unit of measure, currency and three user tags) appears both as an ObjectReference tagged with a
 * column name and target type and as the full object. Members marked EmitDefaultValue=false are
 * left out of the output when null, while Quantity and AutoQuantity are always written.
 */
using System;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract(Name="Account")]
    [ApiType("TalvoNix.ServiceProviders.Api.AccountData, ServiceProvidersApi")]
    public class AccountData : DataContractObject
    {
        [DataMember(EmitDefaultValue=false)]
        public string Code { get; set; }
        [DataMember(EmitDefaultValue=false)]
        public string Description { get; set; }
        /// <summary>
        /// Plain double with default emission, so a quantity of 0 is still written as 0, unlike the
        /// nullable numbers in the other contracts.
        /// </summary>
        [DataMember]        
        public double Quantity { get; set; }
        [DataMember]
        public Boolean AutoQuantity { get; set; }
        /// <summary>
        /// The reference and the resolved object are separate members: either, both or neither may
        /// be set, and each is omitted on its own when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("UnitOfMeasureUID")]
        [RefType(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure { get; set; }
        [DataMember(EmitDefaultValue = false)]
        [HDRefColumn("CurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public CurrencyData Currency { get; set; }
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
    }
}
