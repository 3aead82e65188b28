/*
 * Supplies LaborBurdenClass objects for the LaborBurdenClasses table through one static instance
 * that Initialize binds to a prototype and the table name. Unlike the group and category
 * factories, it does not override IsDataCopiedToNewJobs. Its default object comes straight from
 * the constructor, with no create or get command.
 */
using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the LaborBurdenClass records (table LaborBurdenClasses), initialized by 015's start-up.
	/// </summary>
	public class LaborBurdenClassFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.LaborBurdenClassFactory";

		private static readonly LaborBurdenClassFactory mInstance = new LaborBurdenClassFactory();

		public static void Initialize()
		{
			mInstance.Init(new LaborBurdenClass(), "LaborBurdenClasses");
		}

		protected LaborBurdenClassFactory()
		{
		}

		public static LaborBurdenClassFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new LaborBurdenClass(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new LaborBurdenClass(job, columnValues, this);
		}
	}
}
