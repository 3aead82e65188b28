/*
 * Serializable name/value string pair; null members are omitted from the message, and the
 * parameterless constructor leaves both null.
 */
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract]
    public class NameValuePair
    {
        [DataMember(EmitDefaultValue=false)]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue=false)]
        public string Value { get; set; }

        /// <summary>
        /// Stores both arguments as given, including null.
        /// </summary>
        public NameValuePair(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public NameValuePair()
        {

        }
    }
}
