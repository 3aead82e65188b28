
/*
 * Persists job status changes made by delete, cut and paste actions by calling
 * BidMaster.Instance.Save(). Delete saves only on success. Cut and paste always save after the
 * base handling runs.
 */
namespace TalvoNix.JobServices.GUI
{
    public class JobStatusFactoryActionConsumer : BusinessObjectFactoryActionConsumer
    {
        public JobStatusFactoryActionConsumer(BusinessObjectFactory factory) : base(factory)
        {
        }

        protected override void HandleActionDelete(object sender, BusinessObjectActionEventArgs e)
        {
            // Save only when DeleteBusinessObjects returns true, so a false result writes nothing.
            if (e.Controller.DeleteBusinessObjects(e.SelectedObjects, true))
            {
                BidMaster.Instance.Save();
            }
        }

        protected override void HandleActionCut(object sender, BusinessObjectActionEventArgs e)
        {
            base.HandleActionCut(sender, e);
            BidMaster.Instance.Save();
        }

        protected override void HandleActionPaste(object sender, BusinessObjectActionEventArgs e)
        {
            base.HandleActionPaste(sender, e);
            BidMaster.Instance.Save();
        }
    }
}
