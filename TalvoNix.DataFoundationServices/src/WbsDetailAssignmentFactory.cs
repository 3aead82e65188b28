using System;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Factory of the assignments of cost items to WBS details (table WbsDetailAssignments); a cost
	/// item has at most one assignment per WBS.
	/// </summary>
	public class WbsDetailAssignmentFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.WbsDetailAssignmentFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly WbsDetailAssignmentFactory mInstance = new WbsDetailAssignmentFactory();

		public static void Initialize()
		{
			mInstance.Init(new WbsDetailAssignment(), "WbsDetailAssignments");
		}

		protected WbsDetailAssignmentFactory()
		{
		}

		public static WbsDetailAssignmentFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>The cost item's assignment in the given WBS, or null.</summary>
		public WbsDetailAssignment GetWbsDetailAssignment(Job job, Guid wbsUid, Guid costItemUid)
		{
			return GetBusinessObjects(job, "CostItemUID", costItemUid).OfType<WbsDetailAssignment>()
				.FirstOrDefault(a => a.WbsUID == wbsUid && !a.IsDeleted);
		}

		/// <summary>The cost item's assignment in the given WBS; made when there is none yet.</summary>
		public WbsDetailAssignment CreateWbsDetailAssignment(Job job, Guid wbsUid, Guid costItemUid)
		{
			return (WbsDetailAssignment)CreateBusinessObject(job, new CreateCommand(job, wbsUid, costItemUid), new GetCommand(wbsUid, costItemUid));
		}

		/// <summary>An assignment always joins a cost item to a WBS, so no default one is made.</summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new WbsDetailAssignment(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid wbsUid, Guid costItemUid)
			{
				mColumnValues["WbsUID"] = wbsUid;
				mColumnValues["CostItemUID"] = costItemUid;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Guid mWbsUid;
			private readonly Guid mCostItemUid;

			public CreateCommand(Job job, Guid wbsUid, Guid costItemUid)
			{
				mJob = job;
				mWbsUid = wbsUid;
				mCostItemUid = costItemUid;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new WbsDetailAssignment(mJob, mWbsUid, mCostItemUid, (WbsDetailAssignmentFactory)factory);
			}
		}
	}
}
