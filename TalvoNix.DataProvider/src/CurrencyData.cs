/*
 * Holds one project currency with a required UID and name; ConversionRate is serialized only while
 * ConversionRateSpecified is true, by the XmlSerializer Specified rule.
 */
using System.Xml.Serialization;
using TalvoNix;

namespace TalvoNix.DataProvider
{
	[MappedTable("Currency",Entities=
		 EntityFlags.Project
		,IsPublic=true)]
	public class CurrencyData : BusinessObjectData
	{
		[MappedProperty(IsNullable=false)]
		public string UID { get; set; }
		[MappedProperty(IsNullable=false)]
		public string Name { get; set; }
		[MappedProperty]
		public string Code { get; set; }
		[MappedProperty]
		public double ConversionRate { get; set; }
		
		[XmlIgnore]
		public bool ConversionRateSpecified { get; set; }
	}
}
