/*
 * Carries work hours and pay hours as two optional numbers, each left out of output when null.
 */
namespace TalvoNix.WebServices
{
    using System.Runtime.Serialization;

    [DataContract]
    public class PayRules
    {
        [DataMember(EmitDefaultValue = false)]
        public double? WorkHours { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? PayHours { get; set; }
    }
}
