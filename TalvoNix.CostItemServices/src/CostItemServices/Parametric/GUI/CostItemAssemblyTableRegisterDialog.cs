/*
 * Register dialog that lists cost item assembly tables filtered by CostItemAssemblyUID. Its menu
 * copies tables to the library job, or from another job into this one, through
 * CopyCostItemAssemblyTablesDialog. The CopyToLibrary action is hidden when the dialog already
 * belongs to the library job.
 */
using System;
using DevExpress.Data;
using DevExpress.XtraEditors;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
    public class CostItemAssemblyTableRegisterDialog : StandardRegisterDialog
    {
        public CostItemAssemblyTableRegisterDialog()
        { }

        public override void Init(Job job, BusinessObjectFactory factory)
        {
            mJob = job;
            mFactory = factory;
            // The register filters on CostItemAssemblyUID, starting from Guid.Empty, and follows
            // the dialog's read-only state.
            mRegisterController = new RegisterController(mJob, this, mFactory, gridControl, null, IsRegisterReadOnly, "CostItemAssemblyUID", Guid.Empty);
        }

        private void mnuItemCopyToLibrary_Click(object sender, EventArgs e)
        {
            // With no library job available, the menu item does nothing.
            Job libraryJob = JobFactory.LibraryJob;
            if (libraryJob != null)
            {
                // Copies from the current job into the library job.
                using (var copyDialog = new CopyCostItemAssemblyTablesDialog(mJob, libraryJob))
                {
                    copyDialog.ShowDialog(this);
                }
            }
        }

        private void mnuItemCopyFromJob_Click(object sender, EventArgs e)
        {
            // The source job is chosen and loaded by the prompt. isOpenJob reports whether it was
            // already open before the prompt.
            Job sourceJob = CopyBusinessObjectsDialog.PromptForAndLoadSourceJob(this, mJob, out bool isOpenJob);
            if (sourceJob != null)
            {
                try
                {
                    // Copies from the chosen source job into the current job.
                    using (var copyDialog = new CopyCostItemAssemblyTablesDialog(sourceJob, mJob))
                    {
                        copyDialog.ShowDialog(this);
                    }
                }
                finally
                {
                    // ensure the source job is only closed if we opened it.
                    if (!isOpenJob)
                    {
                        sourceJob.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The base visibility is kept except for CopyToLibrary.
        /// </summary>
        public override bool IsActionVisible(Action action, ActionEventArgs e)
        {
            bool visible = base.IsActionVisible(action, e);
            if (visible && action.Identifier == "CopyToLibrary" && mJob.IsLibraryJob)
            {
                // hide the copy to library action if the current dialog is for the library job
                visible = false;
            }
            return visible;
        }
    }
}
