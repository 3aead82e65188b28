/*
 * Declares the unit enums the services use. MeasureSystem has no DataContract, so it is serialized
 * by member name.
 */
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
    public enum MeasureSystem { English, Metric, Both };

    /// <summary>
    /// With [DataContract], each member goes on the wire as its Value string, so DepthLength
    /// appears as "Depth Length".
    /// </summary>
    [DataContract]
    public enum MeasureType
    {
        [EnumMember(Value = "Area")] Area,
        [EnumMember(Value = "Depth Length")] DepthLength,
        [EnumMember(Value = "Length")] Length,
        [EnumMember(Value = "Liquid Volume")] LiquidVolume,
        [EnumMember(Value = "Power")] Power,
        [EnumMember(Value = "Torque")] Torque,
        [EnumMember(Value = "Unit")] Unit,
        [EnumMember(Value = "Volume")] Volume,
        [EnumMember(Value = "Weight")] Weight
    };
}
