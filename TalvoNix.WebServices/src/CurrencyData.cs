/*
 * Holds a currency's name, code, exchange rate and number-formatting settings as a contract named
 * Currency, with serialization hints and no other logic.
 */
namespace TalvoNix.WebServices
{
    using System.Runtime.Serialization;

    [DataContract(Name = "Currency")]
    [ApiType("TalvoNix.ServiceProviders.Api.CurrencyData, ServiceProvidersApi")]
    [PluralName("Currencies")]
    public class CurrencyData : DataContractObject
    {
        #region ######### Inputs #########

        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Code { get; set; }

        /// <summary>
        /// The exchange rate is only stored. Nothing here converts amounts with it or rejects a
        /// zero or negative rate.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public double? ExchangeRate { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DecimalSeparator { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DigitGroupingSeparator { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int? NegativeValuePattern { get; set; }
        /// <summary>
        /// This mirrors EmitDefaultValue = false for serializers that honour the ShouldSerialize
        /// naming pattern, such as XmlSerializer, so those also skip a null pattern. A value of 0
        /// counts as set and is written.
        /// </summary>
        public bool ShouldSerializeNegativeValuePattern() => NegativeValuePattern.HasValue;

        [DataMember(EmitDefaultValue = false)]
        public int? PositiveValuePattern { get; set; }
        public bool ShouldSerializePositiveValuePattern() => PositiveValuePattern.HasValue;

        [DataMember(EmitDefaultValue = false)]
        public int? DigitGroupSize { get; set; }
        public bool ShouldSerializeDigitGroupSize() => DigitGroupSize.HasValue;

        #endregion
    }
}
