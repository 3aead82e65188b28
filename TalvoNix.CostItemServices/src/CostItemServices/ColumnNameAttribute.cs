using System;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Marks a string parameter that holds a column name of the business object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ColumnNameAttribute : Attribute
	{
	}
}
