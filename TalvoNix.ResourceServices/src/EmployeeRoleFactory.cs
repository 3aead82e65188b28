/*
 * Keeps one shared factory for EmployeeRole records. Initialize binds it to a blank prototype and
 * the EmployeeRoles table, and GetFactory hands it out.
 */
using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the EmployeeRole records (table EmployeeRoles), initialized by 015's start-up.
	/// </summary>
	public class EmployeeRoleFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.EmployeeRoleFactory";

		private static readonly EmployeeRoleFactory mInstance = new EmployeeRoleFactory();

		public static void Initialize()
		{
			mInstance.Init(new EmployeeRole(), "EmployeeRoles");
		}

		protected EmployeeRoleFactory()
		{
		}

		public static EmployeeRoleFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A default role needs no key value, so it is built directly with no column set.
			return new EmployeeRole(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new EmployeeRole(job, columnValues, this);
		}
	}
}
