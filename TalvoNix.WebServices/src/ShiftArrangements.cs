/*
 * Holds hours per shift, shifts per day and days per period as optional numbers, each omitted when
 * null. Nothing here multiplies or checks them.
 */
namespace TalvoNix.WebServices
{
    using System.Runtime.Serialization;

    [DataContract]
    public class ShiftArrangements
    {
        [DataMember(EmitDefaultValue = false)]
        public double? HoursPerShift { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? ShiftsPerDay { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? DaysPerPeriod { get; set; }
    }
}
