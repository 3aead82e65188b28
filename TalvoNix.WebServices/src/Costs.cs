/*
 * Pairs a string Value with an optional list of CostData entries, and each member is omitted from
 * output when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    [DataContract]
    public class Costs
    {
        [DataMember(EmitDefaultValue=false)]
        public string Value { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<CostData> CostValues { get; set; }
    }
}
