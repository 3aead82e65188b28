/*
 * Gives out one shared WbsDetailFactory that loads WbsDetail rows of a job by UID and makes new
 * details for a WBS and a code. Initialize must run first, since it ties the instance to the
 * WbsDetail prototype and the WbsDetails table.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Factory of the details of the work breakdown structures of a job (table WbsDetails).
	/// </summary>
	public class WbsDetailFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.WbsDetailFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// Built once, on first use of the type; Initialize and GetFactory both work on this one
		/// instance.
		/// </summary>
		private static readonly WbsDetailFactory mInstance = new WbsDetailFactory();

		public static void Initialize()
		{
			mInstance.Init(new WbsDetail(), "WbsDetails");
		}

		protected WbsDetailFactory()
		{
		}

		public static WbsDetailFactory GetFactory()
		{
			return mInstance;
		}

		public WbsDetail GetWbsDetail(Job job, Guid uid)
		{
			// An empty UID returns null without any lookup. Any other result is cast to WbsDetail,
			// and the cast throws if the lookup gives another type.
			return uid == Guid.Empty ? null : (WbsDetail)GetBusinessObject(job, uid);
		}

		public WbsDetail CreateWbsDetail(Job job, Guid wbsUid, string code)
		{
			// The CreateCommand builds the new WbsDetail from the job, WBS and code. The
			// GetCommand carries the same WBS and code as WbsUID and Code column values.
			return (WbsDetail)CreateBusinessObject(job, new CreateCommand(job, wbsUid, code), new GetCommand(wbsUid, code));
		}

		/// <summary>A detail always belongs to a WBS, so no default detail is made.</summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return null;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new WbsDetail(job, columnValues, this);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid wbsUid, string code)
			{
				mColumnValues["WbsUID"] = wbsUid;
				mColumnValues["Code"] = code;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Guid mWbsUid;
			private readonly string mCode;

			public CreateCommand(Job job, Guid wbsUid, string code)
			{
				mJob = job;
				mWbsUid = wbsUid;
				mCode = code;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new WbsDetail(mJob, mWbsUid, mCode, (WbsDetailFactory)factory);
			}
		}
	}
}
