using System;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A role an employee can hold (table EmployeeRoles).
	/// Written for 015's start-up, which only initializes its factory; nothing in the tree shows its columns,
	/// so it holds only the UID (and SaveID) every business object has.
	/// </summary>
	[Serializable]
	public class EmployeeRole : BusinessObject
	{
		protected internal EmployeeRole()
		{
		}

		protected internal EmployeeRole(Job job, EmployeeRoleFactory factory) : base(job, factory)
		{
		}

		protected internal EmployeeRole(Job job, object[] columnValues, EmployeeRoleFactory factory) : base(job, columnValues, factory)
		{
		}
	}
}
