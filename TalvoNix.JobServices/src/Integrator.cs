/*
 * Links the application's jobs to spreadsheet workbooks. SpreadsheetIntegrator picks the job or
 * jobs an action targets and hands each one to the ISpreadsheetLinkIntegrator. A job can be the
 * library job loaded by the name "HDLibrary", the main dialog's current job (which may prompt), or
 * every open job from DialogManager. The link integrator then shows the workbook, copies data
 * either way, or synchronizes links. CellInfo holds a sheet and cell name that cannot change, and
 * CellNameNotFoundException builds and logs its message as it is created.
 */
using System;
using System.Windows.Forms;

using TalvoNix;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.CommonStrings;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    public class CellInfo
    {
        public CellInfo(string worksheetName, string cellName)
        {
            CellName = cellName;
            SheetName = worksheetName;
        }

        public string CellName { get; }

        public string SheetName { get; }
    }

    public class CellNameNotFoundException : ApplicationException
    {
        public CellNameNotFoundException(string cellName)
        {
            // Logging happens in the constructor, so each exception object is logged once when it
            // is created, whether or not it is thrown.
            Message = string.Format(UIContent.ExcelManagerErrorCellNameNotFound, cellName);
            LogManager.Log(Level.Exception, Message);
        }

        #region Properties

        /// <summary>
        /// Overrides Message because the base constructor is called without the formatted text.
        /// </summary>
        public override string Message { get; }

        #endregion
    }

    public class SpreadsheetIntegrator : ISpreadsheetIntegrator
    {
        #region Constructors

        public SpreadsheetIntegrator(string productID, ISpreadsheetLinkIntegrator linkIntegrator)
        {
            mProductID = productID;
            mLinkIntegrator = linkIntegrator;
        }

        #endregion

        #region Properties

        /// <summary>
        /// An explicit implementation, so the product ID can be read only through an
        /// ISpreadsheetIntegrator reference.
        /// </summary>
        string ISpreadsheetIntegrator.ProductID
        {
            get { return mProductID; }
        }

        private Job LibraryJob
        {
            // Calls Job.LoadJob on every access; nothing is cached here.
            get { return Job.LoadJob("HDLibrary", true, false); }
        }

        #endregion

        #region Methods

        private void OpenWorkbook(Form mainDialog, Job job)
        {
            // When no job is obtained, the call does nothing at all.
            if (job != null)
            {
                if (mLinkIntegrator.WorkbookAccessible)
                {
                    mLinkIntegrator.ShowWorkbook(mainDialog, job);
                }
                else
                {
                    // If the workbook is not accessible, users who have the Takeoff module see a
                    // disabled notice, and others see an error with a purchase prompt.
                    if (SecurityManager.Instance.HasModule(ModuleFlags.Takeoff))
                    {
                        ErrorHandler.Instance.ShowMessage(UIContent.WorkbookDisabled);
                    }
                    else
                    {
                        ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.ExcelIntegratorErrorExcelNotInitialized,
                            UIContent.TakeoffModulePurchasePrompt);
                    }
                }
            }
        }

        #region ISpreadsheetIntegrator Impl

        public void OpenLibraryWorkbook(Form mainDialog)
        {
            OpenWorkbook(mainDialog, LibraryJob);
        }

        public void OpenJobWorkbook(Form mainDialog)
        {
            // The form must implement IMainDialog, or the cast throws InvalidCastException.
            Job job = ((IMainDialog) mainDialog).GetCurrentJobOrPrompt();
            OpenWorkbook(mainDialog, job);
        }

        public void UpdateLibraryFromWorkbook(Form mainForm)
        {
            Job job = LibraryJob;

            if (job != null)
            {
                mLinkIntegrator.UpdateTalvoNixFromExcel(job);
            }
        }

        public void UpdateCurrentJobFromWorkbook(Form mainForm)
        {
            Job job = ((IMainDialog) mainForm).GetCurrentJobOrPrompt();

            if (job != null)
            {
                mLinkIntegrator.UpdateTalvoNixFromExcel(job);
            }
        }

        public void UpdateAllJobsFromWorkbooks(Form mainForm)
        {
            Job[] jobs = GetOpenJobs();

            // Each job from GetOpenJobs is pulled from its workbook in turn, in array order.
            foreach (Job job in jobs)
            {
                mLinkIntegrator.UpdateTalvoNixFromExcel(job);
            }
        }

        public void UpdateWorkbookFromLibrary(Form mainFor)
        {
            Job job = LibraryJob;

            if (job != null)
            {
                mLinkIntegrator.UpdateExcelFromTalvoNix(job);
            }
        }

        public void UpdateWorkbookFromCurrentJob(Form mainForm)
        {
            Job job = ((IMainDialog) mainForm).GetCurrentJobOrPrompt();

            if (job != null)
            {
                mLinkIntegrator.UpdateExcelFromTalvoNix(job);
            }
        }

        public void UpdateWorkbooksFromAllJobs(Form mainForm)
        {
            Job[] jobs = GetOpenJobs();

            foreach (Job job in jobs)
            {
                mLinkIntegrator.UpdateExcelFromTalvoNix(job);
            }
        }

        public void UpdateAllLinks(Form mainForm)
        {
            Job[] jobs = GetOpenJobs();

            foreach (Job job in jobs)
            {
                mLinkIntegrator.SynchLinks(job);
            }

            // Repaints the main form once, after every job's links have been synchronized.
            mainForm.Refresh();
        }

        public Job[] GetOpenJobs()
        {
            // Every library, current-job and all-jobs action that works on open jobs gets its list
            // here.
            return DialogManager.Instance.GetMainDialogJobs();
        }

        #endregion

        #endregion

        #region Fields

        private readonly string mProductID;
        private readonly ISpreadsheetLinkIntegrator mLinkIntegrator;

        #endregion
    }
}
