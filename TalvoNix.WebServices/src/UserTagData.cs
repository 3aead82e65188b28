/*
 * Defines the serialized shape of a user tag, which tracking details and expenses attach through
 * their numbered tag references.
 */
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
	[DataContract(Name = "UserTag")]
	[ApiType("TalvoNix.ServiceProviders.Api.UserTagData, ServiceProvidersApi")]
	public class UserTagData : DataContractObject
	{
		/// <summary>
		/// Each of the four strings is left out of the output when null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string Code { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Description { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Register { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Field { get; set; }
	}
}
