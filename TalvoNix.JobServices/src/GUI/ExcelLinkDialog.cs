/*
 * Runs a small dialog, on a thread of its own, that lets the user push linked business-object
 * values to Excel or pull them back, or cancel. ShowInstance starts each dialog in its own message
 * loop and keeps the single current instance in a static field guarded by a lock. HideInstance and
 * a newer ShowInstance close the old dialog by posting Close to that dialog's thread. Button
 * clicks hand their work to GuiThreadInvoker, and the link manager performs the actual push, pull
 * or cancel and handles failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using TalvoNix.CommonStrings;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public class ExcelLinkDialog : ExcelLinkForm
    {
        #region Constants

        private const int LocationOffsetX = 100;
        private const int LocationOffsetY = 100;

        private const int MinimumMouseDrag = 3;

        #endregion

        #region Static Fields

        /// <summary>
        /// The thread and instance of the most recent dialog; mInstanceLock guards mInstance, and
        /// OnClosed clears it.
        /// </summary>
        private static Thread mThread;
        private static ExcelLinkDialog mInstance;
        private static object mInstanceLock = new object();

        #endregion

        #region Member Variables

        private IntPtr mMainDialogHwnd;
        private string mEditingJobCode;
        private bool mWasExcelVisible;
        private IEnumerable<BusinessObject> mLinkToBusinessObjects;
        private IEnumerable<string> mLinkToColumnNames;
        private bool mProrate;
        private BubbleHelp mBubbleHelp;
        private ISpreadsheetLinkIntegrator mLinkManager;

        #endregion

        #region Static Methods

        /// <summary>
        /// Posts Close to any live previous dialog, then creates the new one and runs it with
        /// Application.Run on a background thread, so the dialog has its own message loop and does
        /// not keep the process alive. The instance is created under the lock, but the thread is
        /// started outside it.
        /// </summary>
        public static void ShowInstance(IntPtr mainDialogHwnd, bool wasExcelVisible, IEnumerable<BusinessObject> linkToBusinessObjects,
            IEnumerable<string> linkToColumnNames, bool isPushOnly, bool prorate)
        {
            ExcelLinkDialog dialog;
            lock (mInstanceLock)
            {
                if (mInstance != null && !mInstance.IsDisposed && mInstance.IsHandleCreated)
                {
                    // BeginInvoke is used because the old dialog belongs to another thread; the
                    // close runs there without blocking this caller.
                    mInstance.BeginInvoke(new MethodInvoker(mInstance.Close));
                }
                dialog = mInstance = new ExcelLinkDialog(mainDialogHwnd, wasExcelVisible, linkToBusinessObjects, linkToColumnNames, isPushOnly, prorate);
            }
            mThread = new Thread(() => Application.Run(dialog));
            mThread.IsBackground = true;
            mThread.Name = "ExcelLinkDialogThread";
            ThreadCultureHelper.AssignCulture(mThread);
            mThread.Start();
        }

        /// <summary>
        /// Closes the current dialog only if it is linked to the given job code; errors are logged
        /// and not rethrown.
        /// </summary>
        public static void HideInstance(string jobCode)
        {
            try
            {
                lock (mInstanceLock)
                {
                    if ((mInstance != null) && !mInstance.IsDisposed && mInstance.IsHandleCreated && mInstance.mEditingJobCode == jobCode)
                    {
                        mInstance.BeginInvoke(new MethodInvoker(mInstance.Close));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        #endregion

        #region Constructors

        private ExcelLinkDialog(IntPtr mainDialogHwnd, bool wasExcelVisible, IEnumerable<BusinessObject> linkToBusinessObjects,
            IEnumerable<string> linkToColumnNames, bool isPushOnly, bool prorate)
        {
            mMainDialogHwnd = mainDialogHwnd;
            mWasExcelVisible = wasExcelVisible;
            mLinkToBusinessObjects = linkToBusinessObjects;
            // The job code comes from the first linked object, so linkToBusinessObjects must not
            // be empty, or First throws.
            mEditingJobCode = linkToBusinessObjects.First().JobAttachedTo.Code;
            mLinkToColumnNames = linkToColumnNames;
            mProrate = prorate;

            mLinkManager = JobFactory.GetFactory().SpreadsheetLinkProvider;

            if (isPushOnly)//If previous Link Options indicated that only push to Excel was applicable, disable btnUpdateTalvoNix.
            {
                btnUpdateTalvoNix.Enabled = false;
            }
            else            
            {
                btnUpdateTalvoNix.Click += btnUpdateTalvoNix_Click;
            }

            btnUpdateExcel.Click += btnUpdateExcel_Click;
            btnCancel.Click += btnCancel_Click;
        }

        #endregion

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                TopMost = true;
                // The hint is attached to the update-TalvoNix button when it is enabled, and to
                // the update-Excel button otherwise.
                mBubbleHelp = BubbleHelp.Show("NeverDisplayBubbleHelpForExcelWorkbookOpened",
                    UIContent.WorkbookOpened, 
                    btnUpdateTalvoNix.Enabled ? (Control)btnUpdateTalvoNix : btnUpdateExcel, true);
            }
        }

        #region Control Event Handlers

        /// <summary>
        /// The click handlers do no link work on this dialog's thread; they queue it through
        /// GuiThreadInvoker.
        /// </summary>
        private void btnUpdateExcel_Click(object sender, EventArgs e)
        {
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(LinkUpdateExcel));
        }

        private void btnUpdateTalvoNix_Click(object sender, EventArgs e)
        {
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(LinkUpdateTalvoNix));
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            GuiThreadInvoker.BeginInvoke(new MethodInvoker(Cancel));
        }

        #endregion

        #region Link Handlers

        private void LinkUpdateExcel()
        {
            Link(true);
        }

        private void LinkUpdateTalvoNix()
        {
            Link(false);
        }

        /// <summary>
        /// Does nothing while the link manager reports it is unsafe to access. If the active Excel
        /// cell has no name, it shows an error on the dialog's thread, opens the define-name dialog
        /// and leaves this dialog open. Otherwise it closes the dialog and lets the link manager
        /// perform the push or pull. Any exception goes to EmergencyShutdown.
        /// </summary>
        private void Link(bool pushToExcel)
        {
            try
            {
                if (!mLinkManager.IsSafeToHideOrAccess)
                {
                    return;
                }
                Job job = mLinkToBusinessObjects.First().JobAttachedTo;
                string activeCellName = mLinkManager.GetActiveCellName(job);
                if (activeCellName.Equals(""))
                {
                    // Invoke is needed because this code runs through GuiThreadInvoker, not on the
                    // thread that owns the dialog.
                    Invoke(new MethodInvoker(delegate
                    {
                        Utility.MessageBoxShow(this, string.Format(UIContent.ExcelLinkDialogErrorCellNotNamed, Tokens.Components.ProductNameEstimate), UIContent.Error, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }));
                    mLinkManager.OpenDefineNameCellDialog(job);
                    return;
                }

                if (!IsDisposed)
                {
                    BeginInvoke(new MethodInvoker(Close));
                }

                mLinkManager.RespondToSelectionRegister(mMainDialogHwnd, true, mWasExcelVisible, mLinkToBusinessObjects, mLinkToColumnNames,
                    pushToExcel, mProrate);
            }
            catch (Exception ex)
            {
                mLinkManager.EmergencyShutdown(ex);
            }
        }

        private void Cancel()
        {
            try
            {
                if (!mLinkManager.IsSafeToHideOrAccess)
                {
                    return;
                }

                if (!IsDisposed)
                {
                    BeginInvoke(new MethodInvoker(Close));
                }

                // false tells the link manager the selection was cancelled, so no push or prorate
                // takes place.
                mLinkManager.RespondToSelectionRegister(mMainDialogHwnd, false, mWasExcelVisible, mLinkToBusinessObjects, mLinkToColumnNames, false, false);
            }
            catch (Exception ex)
            {
                mLinkManager.EmergencyShutdown(ex);
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (mBubbleHelp != null)
            {
                mBubbleHelp.Close();
                mBubbleHelp = null;
            }

            lock (mInstanceLock)
            {
                // The static field is cleared only if it still points to this dialog, so a newer
                // dialog created by ShowInstance stays registered.
                if (mInstance == this)
                {
                    mInstance = null;
                }
            }
        }

        #endregion
    }
}
