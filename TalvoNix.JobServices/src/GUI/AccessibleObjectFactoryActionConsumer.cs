using DevExpress.XtraBars;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
    /// <summary>
    /// Manages GUI processing in response to business object factory action events.
    /// </summary>
    public class AccessibleObjectFactoryActionConsumer : BusinessObjectFactoryActionConsumer
    {
		/// <summary>
		/// Creates a new consumer for the specified factory.
		/// </summary>
		public AccessibleObjectFactoryActionConsumer(AccessibleObjectFactory factory)
			: base(factory)
		{
		}   

		/// <summary>
		/// Handles the update access control action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void HandleUpdateAccessControl(object sender, BusinessObjectActionEventArgs args)
		{
			Job job = args.Job;
			// The final false is passed through to RequestJobLock; when the lock is refused,
			// nothing is refreshed or requested.
			if (BusinessObjectFactory.RequestJobLock(job.Code, job.UID, UIContent.AccessibleObjectsUpdatingJobLockReason, false))
			{
				try
				{
					// Want this initiated first so that other consumers (like the role assignment factory)
					// will be able to refresh cached accessible objects...
					TreeItemUtil.RefreshReportList();
					BusinessObjectRequestManager.RequestWork(args.JobArray, AccessibleObjectFactory.GetFactory(),
						"UpdateAccessibleObjects", null, new object[] { args.Job });
				}
				finally
				{
					// The unlock runs right after the work is queued, not when it completes.
					BusinessObjectFactory.UnlockJob(job.Code);
				}
			}
		}
	}
}
