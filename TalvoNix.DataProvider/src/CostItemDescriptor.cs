/*
 * Gives a compact cost item reference, with UID, WBS and phase codes and a cost curve renamed from
 * DefaultCostCurveUID, held by CostItemData.AllocationSourceCostItem.
 */
using System.Xml.Serialization;
using TalvoNix;

namespace TalvoNix.DataProvider
{
	[MappedTable("CostItemDescriptor",Entities=
		 EntityFlags.CurrentEstimate
		,IsPublic=true)]
	public class CostItemDescriptor : BusinessObjectData
	{
		[MappedProperty(IsNullable=false)]
		public string UID { get; set; }
		[MappedProperty]
		public string WbsCode { get; set; }
		[MappedProperty]
		public string PhaseCode { get; set; }
		[MappedProperty(SourcePropertyName="DefaultCostCurveUID")]
		public string CostCurve { get; set; }
	}
}
