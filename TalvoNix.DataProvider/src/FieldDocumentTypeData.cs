/*
 * Carries only a code and description, both marked SetFromSource=false, and unlike the other types
 * here has no UID.
 */
using System.Xml.Serialization;
using TalvoNix;

namespace TalvoNix.DataProvider
{
	[MappedTable("FieldDocumentType",Entities=
		 EntityFlags.FieldDocumentTypes
		,IsPublic=true)]
	public class FieldDocumentTypeData : BusinessObjectData
	{
		[MappedProperty(SetFromSource=false)]
		public string Code { get; set; }
		[MappedProperty(SetFromSource=false)]
		public string Description { get; set; }
	}
}
