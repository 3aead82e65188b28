/*
 * Identifies another record by a Guid ID, an InlineID or an array of name/value keys, plus an
 * IsMultiple flag. The two-argument constructor builds a one-entry key array.
 */
using System;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract]
    public class ObjectReference
    {
        [DataMember(EmitDefaultValue = false)]
        public Guid? ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string InlineID { get; set; }
        [DataMember]
        public bool IsMultiple { get; set; }
        /// <summary>
        /// Serializers that follow the ShouldSerialize naming pattern, such as XmlSerializer and
        /// Json.NET, call this method and drop IsMultiple when it is false.
        /// </summary>
        public bool ShouldSerializeIsMultiple()
        {
            return IsMultiple;
        }
        [DataMember(EmitDefaultValue = false)]
        public ObjectReferenceKey[] Keys { get; set; }

        public ObjectReference()
        {
        }

        public ObjectReference(Guid id)
        {
            ID = id;
        }

        public ObjectReference(string keyName, string keyValue)
        {
            Keys = new ObjectReferenceKey[] { new ObjectReferenceKey() { Name = keyName, Value = keyValue } };
        }
    }

    [DataContract]
    public class ObjectReferenceKey
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Ref { get; set; }
    }
}
