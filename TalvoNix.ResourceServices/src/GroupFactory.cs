/*
 * Loads and creates resource groups, and flattens a group into the actual resources it holds. One
 * static instance serves every caller: Initialize binds it to a prototype Group and the Groups
 * table, and GetFactory hands it out. GetGroupMembers reads each group's members through
 * GroupMemberFactory and resolves each member UID, first as an actual resource and otherwise as a
 * nested group. It records the results in a Hashtable the caller owns, keyed by group UID.
 */
using System;
using System.Collections;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the resource groups (table Groups).
	/// </summary>
	public class GroupFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.GroupFactory";

		private static readonly GroupFactory mInstance = new GroupFactory();

		public static void Initialize()
		{
			mInstance.Init(new Group(), "Groups");
		}

		protected GroupFactory()
		{
		}

		public static GroupFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		public Group GetGroup(Job job, Guid uid)
		{
			return (Group) GetBusinessObject(job, uid);
		}

		/// <summary>
		/// Puts the actual resources of a group, in member order, under the group's UID in
		/// members; a member that is a group adds its own entry the same way (each group once).
		/// </summary>
		public void GetGroupMembers(Group group, Hashtable members)
		{
			if (group == null || members.ContainsKey(group.UID))
			{
				return;
			}

			ArrayList resources = new ArrayList();
			// The entry goes in before any member is read, so a group that comes round again
			// through nesting hits the ContainsKey check and stops instead of recursing forever.
			// Example: A holds B and B holds A; A's walk visits B, B's walk reaches A, finds A's
			// key and returns.
			members[group.UID] = resources;

			Job job = group.JobAttachedTo;
			foreach (GroupMember member in GroupMemberFactory.GetFactory().GetGroupMembers(job, group))
			{
				ActualResource resource = ActualResourceFactory.GetFactory().GetActualResource(job, member.MemberUID);
				if (resource != null)
				{
					resources.Add(resource);
				}
				else
				{
					// A UID that is no actual resource reaches GetGroup; when that yields null,
					// the recursive call returns at once.
					GetGroupMembers(GetGroup(job, member.MemberUID), members);
				}
			}
		}

		public Group CreateGroup(Job job, string id)
		{
			return (Group) CreateBusinessObject(job, new CreateCommand(job, id), new GetCommand(id));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateGroup(job, "");
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Group(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string id)
			{
				mColumnValues["ID"] = id;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mId;

			public CreateCommand(Job job, string id)
			{
				mJob = job;
				mId = id;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new Group(mJob, mId, (GroupFactory) factory);
			}
		}
	}
}
