/*
 * Maps a currency and its rate to the ExchangeRate table for three entities; Rate has no Specified
 * flag and is always written.
 */
using System.Xml.Serialization;
using TalvoNix;

namespace TalvoNix.DataProvider
{
	[MappedTable("ExchangeRate",Entities=
		 EntityFlags.CurrentEstimate
		|EntityFlags.CurrentBudget
		|EntityFlags.OriginalBudget
		,IsPublic=true)]
	public class ExchangeRateBudgetData : BusinessObjectData
	{
		[MappedProperty(IsNullable=false)]
		public string Currency { get; set; }
		[MappedProperty]
		public double Rate { get; set; }
	}
}
