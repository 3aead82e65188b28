/*
 * Singleton factory for QuoteItemPackage records of the QuoteItemPackages table. Its
 * ASSEMBLY_AND_CLASS_NAME constant is the factory name on QuoteLineItem.QuoteItemPackageUID, and
 * it can create a new package or wrap a loaded row.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the QuoteItemPackage records (table QuoteItemPackages), initialized by 015's start-up.
	/// </summary>
	public class QuoteItemPackageFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteItemPackageFactory";

		private static readonly QuoteItemPackageFactory mInstance = new QuoteItemPackageFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteItemPackage(), "QuoteItemPackages");
		}

		protected QuoteItemPackageFactory()
		{
		}

		public static QuoteItemPackageFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Builds a new package for the job instead of returning null, so packages can be
			// created here as well as loaded.
			return new QuoteItemPackage(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteItemPackage(job, columnValues, this);
		}
	}
}
