using System;

namespace TalvoNix.JobServices
{
	public interface ICustomSummaryObject
	{
		/// <summary>
		/// The attached job may be null.
		/// </summary>
		Job JobAttachedTo	{get;}	// The object may or may not be associated to a job.
		Guid DisplayedUnitOfMeasureUID	{get;}
		Guid DisplayedCurrencyUID	{get;}

		/// <summary>
		/// Lets a caller skip summary values that are not ready yet.
		/// </summary>
		bool IsReadyForCustomSummary(string fieldName, bool isUnitOfMeasureDependent, bool isCollapsed);
		object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed);
		BusinessObjectFactory Factory {get;}
	}
}
