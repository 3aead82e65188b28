/*
 * Singleton factory that builds SecondaryUnit proxies only on request. Initialize must run before
 * use to register the prototype and table name. CreateSecondaryUnit then goes through
 * CreateBusinessObject with a command bound to the parent object. The factory reports itself
 * inactive and not upgradable, and its default and existing-row hooks return null.
 */
namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for SecondaryUnitFactory.
	/// </summary>
	public class SecondaryUnitFactory : BusinessObjectFactory
	{
		private static readonly SecondaryUnitFactory mInstance = new SecondaryUnitFactory();

		private SecondaryUnitFactory()
		{
		}

		public static void Initialize()
		{
			mInstance.Init(new SecondaryUnit(), "SecondaryUnits");
		}

		public static SecondaryUnitFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsActive(Job job)
		{
			return false;
		}

		public override bool CanUpgrade(Job job)
		{
			return false;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return null;
		}

		public SecondaryUnit CreateSecondaryUnit(BusinessObject parentObject)
		{
			// The new unit is attached to the parent's own job.
			return (SecondaryUnit) CreateBusinessObject(parentObject.JobAttachedTo, new CreateCommand(parentObject), null);
		}

		private class CreateCommand : CreateBusinessObjectCommand
		{
			private BusinessObject mParentObject;

			public CreateCommand(BusinessObject parentObject)
			{
				mParentObject = parentObject;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new SecondaryUnit(mParentObject);
			}

			public override bool IsAlwaysCreateNew
			{
				get{return true;}
			}
		}
	}
}
