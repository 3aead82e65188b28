/*
 * Record dialog for one job status. Init receives a RecordDialogController and binds the
 * description text box and status type combo box to JobStatus properties through it. The dialog
 * sets a fixed caption and saves through BidMaster.Instance after a commit that leaves the record
 * dirty. HDDispose detaches the commit handler.
 */
using System;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
    public class JobStatusRecordDialog : JobStatusForm, IRecordDialog
    {
        private RecordDialogController mController;

        public JobStatusRecordDialog()
        {
        }

        public void Init(RecordDialogController controller)
        {
            // Only the first controller is stored and bound, so later Init calls skip binding, but
            // the caption handler below is still added on every call.
            if (mController == null)
            {
                mController = controller;
                mController.Committed += HandleCommitted;

                mController.BindControlToProperty(txtDescription, nameof(JobStatus.Description));
                mController.BindControlToProperty(cboStatusType, nameof(JobStatus.Type));
            }

            mCaptionController.CustomizeFormCaption += mCaptionController_CustomizeFormCaption;
        }

        private string mCaptionController_CustomizeFormCaption(CaptionController sender, System.Windows.Forms.Form form, string proposedCaption)
        {
            return UIContent.JobStatusRecordDialogTitle;
        }

        private void HandleCommitted(object sender, EventArgs e)
        {
            if (mController.IsRecordDirty)
            {
                BidMaster.Instance.Save();
            }
        }

        public override void HDDispose()
        {
            if (mController != null)
            {
                mController.Committed -= HandleCommitted;
            }
            base.HDDispose();
        }
    }
}
