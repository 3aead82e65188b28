using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the Commitment records (table Commitments).
	/// </summary>
	public class CommitmentFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.CommitmentFactory";

		private static readonly CommitmentFactory mInstance = new CommitmentFactory();

		public static void Initialize()
		{
			mInstance.Init(new Commitment(), "Commitments");
		}

		protected CommitmentFactory()
		{
		}

		public static CommitmentFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Commitment(job, columnValues, this);
		}
	}
}
