/*
 * Maps a typed priced entry with unit and currency onto the Resource table, the only table here
 * marked IsPublic=false.
 */
using System;
using System.Xml.Serialization;
using TalvoNix;

namespace TalvoNix.DataProvider
{
	[MappedTable("Resource",Entities=
		 EntityFlags.CurrentEstimate
		,IsPublic=false)]
	public class FuelData : BusinessObjectData
	{
		[MappedProperty(IsNullable=false)]
		public string UID { get; set; }
		/// <summary>
		/// Holds an AccountDescriptor object marked SetFromSource=false, where CostItemData keeps
		/// Account as a string.
		/// </summary>
		[MappedProperty(SetFromSource=false)]
		public AccountDescriptor Account { get; set; }
		[MappedProperty(IsNullable=false)]
		public string Type { get; set; }
		/// <summary>
		/// UnitCost is mapped from a source named Cost.
		/// </summary>
		[MappedProperty(SourcePropertyName="Cost")]
		public double UnitCost { get; set; }
		[MappedProperty(SourcePropertyName="UnitOfMeasureUID")]
		public string UnitOfMeasure { get; set; }
		[MappedProperty(SourcePropertyName="CurrencyUID")]
		public string Currency { get; set; }
	}
}
