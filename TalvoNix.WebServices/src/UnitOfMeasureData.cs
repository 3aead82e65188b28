/*
 * Defines the serialized shape of a unit of measure, which expense records carry either by
 * reference or as a full sub-object.
 */
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
	/// <summary>
	/// Unlike the other members, MeasurementType and MeasurementSystem lack EmitDefaultValue =
	/// false, so they are always written, even at their enum default; every other member is left
	/// out when null.
	/// </summary>
	[DataContract(Name = "UnitOfMeasure")]
	[ApiType("TalvoNix.ServiceProviders.Api.UnitOfMeasureData, ServiceProvidersApi")]
	[PluralName("UnitsOfMeasure")]
	public class UnitOfMeasureData : DataContractObject
	{
		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public string Name { get; set; }

		// [UnitOfMeasureModel]
		[DataMember]
		public MeasureType MeasurementType { get; set; }

		// [UnitOfMeasureModel]
		[DataMember]
		public MeasureSystem MeasurementSystem { get; set; }

		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public double? Factor { get; set; }

		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public string DefaultAlternate { get; set; }

		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public string Agency { get; set; }

		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined1 { get; set; }

		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined2 { get; set; }

		// [UnitOfMeasureModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined3 { get; set; }
	}
}
