/*
 * Pairs a production type with an optional value for data-contract serialization, omitting the
 * value when null.
 */
namespace TalvoNix.WebServices
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class CostItemProduction
    {
        /// <summary>
        /// Type is not nullable, so when it holds its type's default value, EmitDefaultValue =
        /// false leaves it out.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ProductionType Type { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public double? Value { get; set; }
    }
}
