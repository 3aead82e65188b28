using System.Xml.Serialization;
using TalvoNix;
using TalvoNix.Globalization;
using TalvoNix.Services;
using TalvoNix.Services.DataFoundation;
using TalvoNix.Services.Quote;
using TalvoNix.Services.Job;
using TalvoNix.Services.Configuration;
using TalvoNix.ResourceManagement;
using TalvoNix.Services.Resource;
using TalvoNix.Services.Period;

namespace TalvoNix.DataProvider
{
	[MappedTable("FieldDocumentType",Entities=
		 EntityFlags.FieldDocumentTypes
		,IsPublic=true)]
	public class FieldDocumentTypeData : BusinessObjectData
	{
		/// <summary>
		/// Neither field is filled from the source. Both must be assigned explicitly, or they stay
		/// null.
		/// </summary>
		[MappedProperty(SetFromSource=false)]
		public string Code { get; set; }
		[MappedProperty(SetFromSource=false)]
		public string Description { get; set; }
	}
}
