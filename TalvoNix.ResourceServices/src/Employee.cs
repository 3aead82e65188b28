using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// An actual resource that is a person employed (a foreman, a laborer).
	/// </summary>
	[Serializable]
	public class Employee : ActualResource
	{
		/// <summary>The ActualResourceType value of employees.</summary>
		public const int ResourceTypeID = (int) ActualResourceTypes.Employee;

		protected internal Employee()
		{
		}

		protected internal Employee(Job job, string identificationNumber, ActualResourceFactory factory) : base(job, identificationNumber, ActualResourceTypes.Employee, factory)
		{
		}

		protected internal Employee(Job job, object[] columnValues, ActualResourceFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
