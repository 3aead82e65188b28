using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Kinds of object that the resource filters can be applied to.
	/// </summary>
	public enum FilterableObjectTypes
	{
		Unknown,
		CompanyResource,
		CostItemAssembly,
		CostItemAssemblyTable,
	}

	/// <summary>
	/// An object that the resource filters can be applied to: it tells its kind and gives the
	/// foreign keys the filter compares.
	/// </summary>
	public interface IFilterable
	{
		FilterableObjectTypes ResourceType { get; }

		Guid GetColumnGuid(string columnName);
	}

	/// <summary>
	/// A factory whose objects the resource filters can be applied to.
	/// </summary>
	public interface IFilterableFactory
	{
		System.Collections.ArrayList GetBusinessObjects(Job job, FilterableObjectTypes resourceType);
	}
}
