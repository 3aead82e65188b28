/*
 * Register dialog for job statuses. It tracks edits with an UndoController built on the register
 * controller and enables Cancel once an undo is queued. OK closes editors, saves via
 * BidMaster.Instance, clears the undo history and closes the form, while Cancel undoes the edits
 * and closes. If the form closes with pending undo and no chosen action, the user is asked whether
 * to save, discard or keep the form open.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
    public class JobStatusRegisterDialog : StandardRegisterDialog
    {
        private UndoController mUndoController;
        /// <summary>
        /// Set by the OK and Cancel handlers, so the form's own Close call does not trigger the
        /// save prompt in HandleClosing again.
        /// </summary>
        private bool mIsActionChosen;

        public override void Init(Job job, BusinessObjectFactory factory)
        {
            base.Init(job, factory);
            mUndoController = new UndoController(mRegisterController);
            mUndoController.UndoQueued += HandleUndoQueued;

            btnOk.Click += HandleSave;
            // Starts disabled; HandleUndoQueued enables it once there is something to undo.
            btnCancel.Enabled = false;
            btnCancel.Click += HandleCancel;
            Closing += HandleClosing;
            ShowButtons();
            mCaptionController.CustomizeFormCaption += mCaptionController_CustomizeFormCaption;
        }

        private string mCaptionController_CustomizeFormCaption(CaptionController sender, System.Windows.Forms.Form form, string proposedCaption)
        {
            return UIContent.JobStatusRegisterDialogTitle;
        }

        private void HandleUndoQueued(object sender, System.EventArgs e)
        {
            if (!IsHDDisposed && !btnCancel.Enabled)
            {
                btnCancel.Enabled = true;
            }
        }

        private void HandleSave(object sender, EventArgs e)
        {
            mIsActionChosen = Commit(true);
        }

        private void HandleCancel(object sender, EventArgs e)
        {
            mIsActionChosen = true;
            Reset(true);
        }

        private void HandleClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            if (!mIsActionChosen && mUndoController.HasUndo)
            {
                switch (Utility.MessageBoxShow(this,
                    UIContent.JobRegisterDialogPromptSaveText,
                    UIContent.Attention,
                    MessageBoxButtons.YesNoCancel))
                {
                    case DialogResult.Yes:
                        // Commit(false) is used because the form is already closing, and closing
                        // is cancelled when Commit returns false.
                        args.Cancel = !Commit(false);
                        break;
                    case DialogResult.No:
                        Reset(false);
                        break;
                    case DialogResult.Cancel:
                        args.Cancel = true;
                        break;
                }
            }
        }

        private bool Commit(bool closeForm)
        {
            bool success = false;

            // If RecurseCloseEditors returns false, nothing is saved, the undo history is kept and
            // false is returned.
            if (RecurseCloseEditors())
            {
                success = true;
                try
                {
                    BidMaster.Instance.Save();
                }
                finally
                {
                    // In finally, so the undo history is cleared even when Save throws.
                    mUndoController.ClearUndo();
                }

                if (closeForm)
                {
                    Close();
                }
            }

            return success;
        }

        private void Reset(bool closeForm)
        {
            if (!IsHDDisposed)
            {
                mUndoController.Undo();
                if (closeForm)
                {
                    Close();
                }
            }
        }
    }
}
