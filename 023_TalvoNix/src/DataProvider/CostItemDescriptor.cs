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
	/// <summary>
	/// A short reference to a cost item, used for example by AllocationSourceCostItem. It is tagged
	/// with the CurrentEstimate entity set only.
	/// </summary>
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
		/// <summary>
		/// Exposed as CostCurve; CostItemData exposes the same source value as DefaultCostCurve.
		/// </summary>
		[MappedProperty(SourcePropertyName="DefaultCostCurveUID")]
		public string CostCurve { get; set; }
	}
}
