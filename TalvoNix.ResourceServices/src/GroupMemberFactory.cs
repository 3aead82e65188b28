/*
 * Reads and creates the rows that tie members to resource groups. A single static instance is
 * bound to the GroupMembers table by Initialize. GroupFactory.GetGroupMembers calls
 * GetGroupMembers here for each group it walks and resolves the returned member UIDs itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the members of the resource groups (table GroupMembers).
	/// </summary>
	public class GroupMemberFactory : BusinessObjectFactory
	{
		private static readonly GroupMemberFactory mInstance = new GroupMemberFactory();

		public static void Initialize()
		{
			mInstance.Init(new GroupMember(), "GroupMembers");
		}

		protected GroupMemberFactory()
		{
		}

		public static GroupMemberFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		/// <summary>The members of a group in their order.</summary>
		public List<GroupMember> GetGroupMembers(Job job, Group group)
		{
			// Rows are filtered on GroupUID and then sorted by RowNumber; OrderBy is stable, so
			// two members with the same RowNumber keep the order GetBusinessObjects gave them.
			// Example: row numbers 3, 1, 2 come out as 1, 2, 3. The group must not be null,
			// because its UID is read here.
			return GetBusinessObjects(job, "GroupUID", group.UID).Cast<GroupMember>().OrderBy(m => m.RowNumber).ToList();
		}

		public GroupMember CreateGroupMember(Job job, Group group, Guid memberUID, int rowNumber)
		{
			// The GetCommand is filled from the group UID and the member UID only; the row number
			// goes only into the CreateCommand.
			return (GroupMember) CreateBusinessObject(job, new CreateCommand(job, group, memberUID, rowNumber), new GetCommand(group.UID, memberUID));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// A member belongs to a group, so none is made without one.
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new GroupMember(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid groupUID, Guid memberUID)
			{
				mColumnValues["GroupUID"] = groupUID;
				mColumnValues["MemberUID"] = memberUID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Group mGroup;
			private readonly Guid mMemberUID;
			private readonly int mRowNumber;

			public CreateCommand(Job job, Group group, Guid memberUID, int rowNumber)
			{
				mJob = job;
				mGroup = group;
				mMemberUID = memberUID;
				mRowNumber = rowNumber;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new GroupMember(mJob, mGroup, mMemberUID, mRowNumber, (GroupMemberFactory) factory);
			}
		}
	}
}
