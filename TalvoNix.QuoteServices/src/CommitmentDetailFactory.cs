/*
 * Holds a single CommitmentDetailFactory, created on first use of the class and returned by
 * GetFactory whether or not Initialize has run. Initialize gives it a prototype detail and the
 * CommitmentDetails table name. Loaded rows become CommitmentDetail objects through
 * CreateExistingBusinessObject, and GetCommitmentDetails is how Commitment.GetDetails lists a
 * commitment's details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the CommitmentDetail records (table CommitmentDetails).
	/// </summary>
	public class CommitmentDetailFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.CommitmentDetailFactory";

		private static readonly CommitmentDetailFactory mInstance = new CommitmentDetailFactory();

		public static void Initialize()
		{
			mInstance.Init(new CommitmentDetail(), "CommitmentDetails");
		}

		protected CommitmentDetailFactory()
		{
		}

		public static CommitmentDetailFactory GetFactory()
		{
			return mInstance;
		}

		public IEnumerable<CommitmentDetail> GetCommitmentDetails(Job job, Commitment commitment)
		{
			// commitment must not be null, because its UID is read directly. OfType drops any
			// result that is not a CommitmentDetail, including nulls.
			return GetBusinessObjects(job, "CommitmentUID", commitment.UID).OfType<CommitmentDetail>();
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// Nothing in this service creates one without its data.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new CommitmentDetail(job, columnValues, this);
		}
	}
}
