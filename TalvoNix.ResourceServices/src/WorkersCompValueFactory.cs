/*
 * Supplies WorkersCompValue records through one shared factory instance bound to the
 * WorkersCompValues table. Records are built straight from their constructors rather than through
 * create commands. The class adds no lookup methods and does not override IsDataCopiedToNewJobs.
 */
using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the workers' compensation rates per geographic area (table WorkersCompValues).
	/// </summary>
	public class WorkersCompValueFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.WorkersCompValueFactory";

		private static readonly WorkersCompValueFactory mInstance = new WorkersCompValueFactory();

		public static void Initialize()
		{
			mInstance.Init(new WorkersCompValue(), "WorkersCompValues");
		}

		protected WorkersCompValueFactory()
		{
		}

		public static WorkersCompValueFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default record is built from the job and this factory alone, with no
			// description.
			return new WorkersCompValue(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new WorkersCompValue(job, columnValues, this);
		}
	}
}
