/*
 * Maps one row of the Commitments table to typed properties: each getter reads a named column
 * through the BusinessObject helpers and each setter writes it back with SetColumnValueDirect, so
 * the name in the attribute and the string passed to the helpers must stay the same. The
 * parameterless constructor is the prototype that CommitmentFactory.Initialize passes to Init. The
 * three-argument constructor is how that factory wraps a loaded row. GetDetails hands this
 * commitment and its job to the CommitmentDetailFactory singleton, which looks up the details by
 * their CommitmentUID column.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A commitment to a seller (table Commitments), with its details per job item.
	/// </summary>
	[Serializable]
	public class Commitment : BusinessObject
	{
		/// <summary>
		/// Takes no job and no column values; CommitmentFactory.Initialize uses one of these as its
		/// prototype.
		/// </summary>
		protected internal Commitment()
		{
		}

		/// <summary>
		/// Called from CommitmentFactory.CreateExistingBusinessObject with the loaded row's column
		/// values.
		/// </summary>
		protected internal Commitment(Job job, object[] columnValues, CommitmentFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Code and Description carry HumanReadableIndex 0 and 1, which gives their order among the
		/// readable columns.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 255, HumanReadableIndex = 1)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>
		/// The contact factory is named by a literal type-name string rather than a constant.
		/// Quote.HasCommitments counts commitments by this column.
		/// </summary>
		[DatabaseColumn("ContactUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ContactFactory")]
		public Guid ContactUID
		{
			get { return GetColumnGuid("ContactUID"); }
			set { SetColumnValueDirect("ContactUID", value); }
		}

		[DatabaseColumn("CommitDate", SqlDbType.DateTime, 8)]
		public DateTime CommitDate
		{
			get { return GetColumnDateTime("CommitDate"); }
			set { SetColumnValueDirect("CommitDate", value); }
		}

		/// <summary>
		/// The six tag slots are separate columns that share one factory, so code that walks them
		/// must name each of UserTag1UID to UserTag6UID.
		/// </summary>
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag1UID
		{
			get { return GetColumnGuid("UserTag1UID"); }
			set { SetColumnValueDirect("UserTag1UID", value); }
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag2UID
		{
			get { return GetColumnGuid("UserTag2UID"); }
			set { SetColumnValueDirect("UserTag2UID", value); }
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag3UID
		{
			get { return GetColumnGuid("UserTag3UID"); }
			set { SetColumnValueDirect("UserTag3UID", value); }
		}

		[DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag4UID
		{
			get { return GetColumnGuid("UserTag4UID"); }
			set { SetColumnValueDirect("UserTag4UID", value); }
		}

		[DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag5UID
		{
			get { return GetColumnGuid("UserTag5UID"); }
			set { SetColumnValueDirect("UserTag5UID", value); }
		}

		[DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag6UID
		{
			get { return GetColumnGuid("UserTag6UID"); }
			set { SetColumnValueDirect("UserTag6UID", value); }
		}

		public IEnumerable<CommitmentDetail> GetDetails()
		{
			// The factory lookup runs on every call. The OfType filter inside is applied only as
			// the result is enumerated.
			return CommitmentDetailFactory.GetFactory().GetCommitmentDetails(JobAttachedTo, this);
		}
	}
}
