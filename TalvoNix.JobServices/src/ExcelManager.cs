/*
 * Drives one hidden Excel instance through COM interop for a spreadsheet base class, with each Job
 * tied to one open workbook in mWorkbooksByJob. CreateApplicationInstance must run first. It kills
 * invisible leftover Excel processes, starts Excel with alerts off, and hooks the close, save and
 * activate events that route user actions in Excel back into job handling. The open, activate,
 * close and save paths unhook the relevant event for the duration of their own COM call, then
 * rehook it, so the manager's actions do not re-enter its own handlers. Cells are reached through
 * workbook defined names, resolved to a worksheet index, a row and a column. ShutDownInstance lets
 * Excel go and clears both job maps.
 */
#region Using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
#endregion

namespace TalvoNix.JobServices {

    /// <summary>
    /// Used as a singleton through Instance; the private constructor keeps other code from creating
    /// more managers.
    /// </summary>
    public class ExcelManager : BaseSpreadsheetManager<Excel.Workbook> {

        /// <summary>
        /// Compared case-insensitively against each add-in's Name in ValidateAddIns.
        /// </summary>
        private const string BidScreenAddInName = "BidScreenXL.xla";
        /// <summary>
        /// Caps the attempts in OpenWorkbookFile and AfterOpenWorkbook. With the 1000 ms sleep
        /// after each failure, either loop waits about ten seconds at most before giving up.
        /// </summary>
        private const int MaxNumberOfOleRetries = 10;
        private const int FILE_FORMAT_XLSX = 51;

        /// <summary>
        /// Null until CreateApplicationInstance succeeds, and null again after ShutDownInstance or
        /// a failed start; InstanceExists and most members test it before any COM call.
        /// </summary>
        private Excel.Application mExcelApplication;
        private int mExcelProcessId;

        public override event ExcelUpdatedEventHandler ExcelUpdated;

        /// <summary>
        /// Entries are added when a workbook is opened for a job or when an activated workbook
        /// matches a loaded job's file. They are removed on close, by GetJob when a workbook's COM
        /// object stops answering, and all at once on shutdown.
        /// </summary>
        private Dictionary<Job, Excel.Workbook> mWorkbooksByJob = new Dictionary<Job, Excel.Workbook>();

        #region Constructors

        private ExcelManager() { }

        #endregion

        #region IExcelManager Members

        protected override string SpreadsheetProductID {
            get {
                return "Microsoft Excel";
            }
        }

        #region Is Excel Installed Stuff

        /// <summary>
        /// Boxed bool where null means not yet checked; being static, the registry is probed at
        /// most once per process.
        /// </summary>
        private static object mIsExcelInstalled = null;

        protected override bool IsApplicationInstalled {
            get {
                if (mIsExcelInstalled == null) {
                    try {
                        // The presence of the Excel.Application key under HKEY_CLASSES_ROOT is
                        // taken to mean Excel is installed.
                        mIsExcelInstalled = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Excel.Application") != null;
                    } catch (Exception ex) {
                        // Assume true
                        LogManager.Log(Level.Warning, ex);
                        // This result is cached like a real answer, so a registry failure is never
                        // retried; a later start failure then surfaces through
                        // CreateApplicationInstance.
                        mIsExcelInstalled = true;
                    }
                }
                return (bool)mIsExcelInstalled;
            }
        }

        #endregion

        protected override bool InstanceExists {
            // Reports no instance once processing has stopped, even while the COM reference is
            // still held.
            get { return !mStopProcessing && mExcelApplication != null; }
        }

        protected override void ActivateBidBuild(Form mainDialog) {
            ActivateWindow(mainDialog.Handle);
            mainDialog.Activate();
        }

        protected override void ActivateWorkbook(Excel.Workbook workbook) {
            // Returns early when there is nothing to activate or the workbook is already active,
            // which avoids a COM call and an activation event.
            if (workbook == null || mExcelApplication.ActiveWorkbook == workbook) {
                return;
            }

            // The activate handler is unhooked so this activation does not run
            // HandleWorkbookActivated and re-open the job; the finally rehooks it even if Activate
            // throws, and any activation failure is swallowed.
            try {
                SetWorkbookActivateHandlerEnabled(false);
                ((Excel._Workbook)workbook).Activate();
            } catch {
                workbook = null;
            } finally {
                SetWorkbookActivateHandlerEnabled(true);
            }
        }

        // This is a temporary fix to solve an issue where the active Excel window would get lost after the
        // window is hidden and shown again, either by switching jobs or by unminimizing the Main window.
        protected override void AfterMakeWorkbookVisible(Excel.Workbook workbook) {
            // Window collections are 1-based, so Windows[1] is the workbook's first window. If its
            // handle cannot be read, the application's main window is used instead, and a handle
            // of 0 is not activated.
            if (workbook.Windows.Count > 0) {
                int hWnd = 0;
                try {
                    hWnd = workbook.Windows[1].Hwnd;
                } catch {
                    hWnd = mExcelApplication.Hwnd;
                }
                if (hWnd > 0) {
                    ActivateWindow(new IntPtr(hWnd));
                }
            }
        }

        /// <summary>
        /// Only looks the job up in the map and never opens anything; callers such as GetRangeAt
        /// fall back to OpenWorkbook when this returns null. A COM failure is logged and yields
        /// null.
        /// </summary>
        protected override Excel.Workbook GetWorkbook(Job job) {
            Excel.Workbook workbook = null;
            try {
                mWorkbooksByJob.TryGetValue(job, out workbook);
                workbook = workbook == null || workbook.ReadOnly ? workbook : workbook;
            } catch (Exception ex) {
                workbook = null;
                LogManager.Log(Level.Error, ex.ToString());
            }
            return workbook;
        }

        /// <summary>
        /// Calls Workbooks.Open with UpdateLinks 0 (external links not refreshed), the requested
        /// ReadOnly flag and IgnoreReadOnlyRecommended true. It retries up to MaxNumberOfOleRetries
        /// times, one second apart, under a wait cursor.
        /// </summary>
        protected override Excel.Workbook OpenWorkbookFile(Job job, string filePath, bool readOnly) {
            Excel.Workbook workbook = null;
            int retryCount = 0;
            using (new WaitCursor()) {
                Exception lastException = null;
                while (workbook == null && retryCount < MaxNumberOfOleRetries) {
                    try {
                        workbook = mExcelApplication.Workbooks.Open(filePath, 0, readOnly, Missing.Value, Missing.Value,
                            Missing.Value, true, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                            Missing.Value, Missing.Value, Missing.Value);
                        // The job is mapped before control returns, so GetJob can already find it
                        // when Excel raises events for this workbook.
                        mWorkbooksByJob[job] = workbook;
                        // Clearing the error means a success after earlier failures returns
                        // normally. After ten straight failures the loop ends with workbook still
                        // null and the last error is thrown.
                        lastException = null;
                    } catch (Exception ex) {
                        lastException = ex;
                        ++retryCount;
                        Thread.Sleep(1000);
                    }
                }
                if (lastException != null) {
                    throw lastException;
                }
            }
            return workbook;
        }

        protected override void BeforeOpenWorkbook() {
            // Pairs with AfterOpenWorkbook: activation events stay unhooked from here until that
            // method has activated the new workbook.
            SetWorkbookActivateHandlerEnabled(false);
        }

        protected override void AfterOpenWorkbook(Excel.Workbook workbook) {
            if (workbook != null) {
                int retryCount = 0;
                // Retries Activate up to ten times, a second apart, and stops at the first
                // success. If every attempt fails it gives up silently; the handler is rehooked in
                // every case, including a null workbook.
                while (retryCount < MaxNumberOfOleRetries) {
                    try {
                        ((Excel._Workbook)workbook).Activate();
                    } catch {
                        ++retryCount;
                        Thread.Sleep(1000);
                        continue;
                    }
                    break;
                }
            }
            SetWorkbookActivateHandlerEnabled(true);
        }

        protected override bool AfterJobWorkbookClosed(Job job) {
            // Drops the job from both maps; Dictionary.Remove on a missing key is a no-op, so a
            // repeated close is harmless.
            mWorkbooksByJob.Remove(job);
            mVisibleWorkbooksByJob.Remove(job);

            // if all workbooks are removed from mWorkbooksByJob return true
            return mWorkbooksByJob.Count == 0;
        }

        protected override bool IsWorkbookEditableAndVisible(Job job) {
            // A job with no mapped workbook is opened through the base OpenWorkbook; it then
            // counts only if it is visible and not read-only.
            Excel.Workbook workbook = GetWorkbook(job);
            if (workbook == null) {
                // attempt to get it
                workbook = OpenWorkbook(job, true);

            }
            return workbook != null && IsVisible(job) && !workbook.ReadOnly;
        }

        protected override bool IsWorkbookDirty(Job job) {
            Excel.Workbook workbook = GetWorkbook(job);
            // A read-only workbook never counts as dirty, even if its cells were edited.
            return workbook != null && !workbook.ReadOnly && !workbook.Saved;
        }

        /// <summary>
        /// Saves dirty workbooks and closes all Excel workbooks.
        /// </summary>
        /// <returns>Returns true if the jobs are successfully saved and closed; returns false if an exception occurs or
        /// a save is cancelled.</returns>
        protected override bool SaveBeforeHiding(Form saveDialogParent) {
            // Once processing has stopped, nothing is saved or closed and the method reports
            // success.
            if (!mStopProcessing) {
                ArrayList jobsToSave = null;
                ArrayList allOpenJobs = null;
                // Walks Excel's own Workbooks collection, not the map, so only workbooks that
                // GetJob ties to a job are saved or closed per job. A failure on one workbook is
                // logged and the rest are still checked.
                foreach (Excel.Workbook workbook in mExcelApplication.Workbooks) {
                    try {
                        Job job = GetJob(workbook);
                        if (job != null && !workbook.ReadOnly) {
                            if (allOpenJobs == null) {
                                allOpenJobs = new ArrayList();
                            }
                            allOpenJobs.Add(job);

                            if (!workbook.Saved) {
                                if (jobsToSave == null) {
                                    jobsToSave = new ArrayList();
                                }
                                jobsToSave.Add(job);
                            }
                        }
                    } catch (Exception ex) {
                        LogManager.Log(ex);
                    }
                }

                if (jobsToSave != null) {
                    // if user cancels it will throw an exception
                    Job[] jobs = (Job[])jobsToSave.ToArray(typeof(Job));
                    // If SaveJob returns false, the method stops here and leaves every workbook
                    // open.
                    if (!CheckListBoxController.Instance.SaveJob(saveDialogParent, jobs, UIContent.SavingDirtyWorkbooksMessage, false)) {
                        return false;
                    }
                }

                // close all remaining workbooks
                if (allOpenJobs != null) {
                    foreach (Job job in allOpenJobs) {
                        // Each job workbook is closed through the base CloseWorkbook; whatever
                        // Excel still has open afterwards is closed by Workbooks.Close below.
                        CloseWorkbook(job, false, true);
                    }
                }

                try {
                    // Only a COMException is turned into false; any other exception propagates to
                    // the caller.
                    mExcelApplication.Workbooks.Close();
                } catch (COMException) {
                    // someone stopped it
                    return false;
                }
            }

            return true;
        }

        #region Cell Value Read/Write

        protected override string GetCellValue(Job job, string cellName) {
            // Resolves the defined name without throwing. An unknown name or an empty cell both
            // give an empty string.
            Excel.Range range = GetRangeAt(job, cellName, false);
            if (range != null && range.Value2 != null) {
                // Value2 is the raw value without currency or date formatting. It is converted
                // with the invariant culture, so 1234.5 becomes "1234.5" whatever the thread
                // culture.
                return Convert.ToString(range.Value2, ThreadCultureHelper.InvariantCulture);
            } else {
                return string.Empty;
            }
        }

        protected override void SetCellValue(Job job, string cellName, object newValue) {
            if (newValue == null) {
                // Null is written as an empty string so the cell is cleared. An unknown name is
                // silently ignored.
                newValue = string.Empty;
            }
            Excel.Range range = GetRangeAt(job, cellName, false);
            if (range != null) {
                range.Value2 = newValue;
            }
        }

        #endregion

        protected override void RaiseApplicationUpdated(Job job) {
            // The workbook is fetched only when there are subscribers; it may be null if the job
            // has none mapped.
            if (ExcelUpdated != null) {
                Excel.Workbook workbook = GetWorkbook(job);
                ExcelUpdated.Invoke(job, workbook);
            }
        }

        protected override string GetRangeCellName(Job job, string cellName, bool throwException) {
            Excel.Range range = GetRangeAt(job, cellName, throwException);
            // GetRangeAt narrows a name to its top-left cell, so a name over B3:D9 gives that
            // cell's A1 address. With the row and column absolute defaults, that address is
            // "$B$3".
            return range == null ? string.Empty : range.get_Address(Missing.Value, Missing.Value, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value);
        }

        protected override bool ValidateExcelCellName(Excel.Workbook workbook, string cellName) {
            try {
                Excel.Name name = workbook.Names.Item(cellName, Missing.Value, Missing.Value);
                // A name passes only if it refers to a range and its RefersTo text has no "#REF",
                // which Excel writes once the referenced cells are deleted. An unknown name makes
                // Names.Item throw, which yields false.
                return name != null && name.RefersToRange != null && name.RefersTo.ToString().IndexOf("#REF") < 0;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Same test as the workbook overload, but it first opens the job's workbook if none is
        /// mapped, and returns false when that still fails.
        /// </summary>
        protected override bool ValidateExcelCellName(Job job, string excelCellName) {
            bool foundCellName = false;
            Excel.Workbook workbook = GetWorkbook(job);
            if (workbook == null) {
                workbook = OpenWorkbook(job, true);
            }
            if (workbook != null) {
                try {
                    Excel.Name name = workbook.Names.Item(excelCellName, Missing.Value, Missing.Value);
                    if (name != null) {
                        foundCellName = name.RefersToRange != null && name.RefersTo.ToString().IndexOf("#REF") < 0;
                    }
                } catch {
                    foundCellName = false;
                }
            }

            return foundCellName;
        }

        protected override void SetActiveCell(Job job, string cellName) {
            Excel.Range range = GetRangeAt(job, cellName, false);
            if (range != null) {
                // Splits the name into sheet index, row and column for the overload below; an
                // unknown name does nothing.
                SetActiveCell(job, ((Excel._Worksheet)range.Worksheet).Index, (double)range.Row, range.Column);
            }
        }

        /// <summary>
        /// Activates in order: workbook, then sheet, then cell, because a range on an inactive
        /// sheet cannot be activated. The workbook activation here is not unhooked, so
        /// HandleWorkbookActivated runs for it. A failure during the sheet or cell step is
        /// swallowed after a one-second pause.
        /// </summary>
        private void SetActiveCell(Job job, object workSheet, double row, object column) {
            Excel.Workbook workbook = OpenWorkbook(job, true);
            if (!mExcelApplication.ActiveWorkbook.Equals(workbook)) {
                ((Excel._Workbook)workbook).Activate();
            }
            Excel.Range range = GetRangeAt(job, workSheet, row, column);
            if (range != null) {
                try {
                    if ((object)workbook.ActiveSheet != (object)range.Worksheet) {
                        ((Excel._Worksheet)range.Worksheet).Activate();
                    }
                    range.Activate();
                } catch {
                    Thread.Sleep(1000);
                }
            }
        }

        protected override void HandleAllJobsClosing(object sender, EventArgs e) {
            // Unhooks the activate handler while all jobs close, so each close does not re-open a
            // job through HandleWorkbookActivated. Any error is ignored.
            if (mStopProcessing) {
                return;
            }
            try {
                SetWorkbookActivateHandlerEnabled(false);
            } catch {
            }
        }

        protected override void HandleAllJobsClosingFailed(object sender, EventArgs e) {
            if (mStopProcessing) {
                return;
            }
            try {
                // This is necessary when all jobs save but exit Bid Build is cancelled.  Without these lines,
                // we no longer respond to the WorkbookActivated event.
                SetWorkbookActivateHandlerEnabled(true);
            } catch {
            }
        }

        protected override bool IsWindowVisible(Job job) {
            // Excel's visibility is application-wide; the job argument is not used, so every job
            // gets the same answer.
            return InstanceExists && mExcelApplication.Visible;
        }

        public override bool IsSafeToHideOrAccess {
            get {
                bool safe = !mStopProcessing;
                if (safe && mExcelApplication != null) {
                    // The property read is a COM call; if Excel does not answer, the catch reports
                    // the instance as unsafe.
                    try {
                        bool enableSound = mExcelApplication.EnableSound;
                        mIsChildDialogVisible = false;
                        if (!mStopProcessing) {
                            // Win32 EnumWindows stops as soon as the callback returns false.
                            Win32.EnumWindows(new Win32.EnumChildProcCallback(EnumExcelChildren), IntPtr.Zero);
                        }
                        safe = !mIsChildDialogVisible;
                    } catch {
                        safe = false;
                    }
                }
                return safe;
            }
        }

        private bool mIsChildDialogVisible;

        /// <summary>
        /// Callback for EnumWindows. It stops the enumeration and clears the flag when the instance
        /// is gone; otherwise it continues while no child dialog has been flagged.
        /// </summary>
        private bool EnumExcelChildren(IntPtr hwnd, IntPtr lParam) {
            if (!InstanceExists) {
                mIsChildDialogVisible = false;
                return false;
            }

            return !mIsChildDialogVisible;
        }

        protected override bool SetWindowVisible(Job job, bool visible) {
            if (mExcelApplication == null) {
                return false;
            }
            // Shows or hides the whole Excel application, not one job's window, so the job
            // argument is not used.
            mExcelApplication.Visible = visible;
            return true;
        }

        public override bool IsWorkbookReadOnly(Job job) {
            Excel.Workbook workbook = GetWorkbook(job);
            return workbook != null && workbook.ReadOnly;
        }

        public override List<CellInfo> GetWorkbookCellNames(Job job) {
            List<CellInfo> cellInfos = new List<CellInfo>();
            Excel.Workbook workbook = OpenWorkbook(job, true);
            // The progress dialog is shown only above 200 names; with 150 names the loop runs
            // without it.
            bool useProgressBar = workbook.Names.Count > 200;
            if (useProgressBar) {
                ProgressBarDialog.Instance.Init(workbook.Names.Count, UIContent.ExcelLinkLoadingNames);
            }

            // Names is 1-based, so indexes run from 1 through Count; Count is read again on every
            // pass.
            for (int tempIndex = 1;
                    workbook != null && tempIndex < workbook.Names.Count + 1; tempIndex++) {
                try {
                    Excel.Name name = workbook.Names.Item(tempIndex, null, null);
                    if (useProgressBar) {
                        ProgressBarDialog.Instance.Step(name.Name);
                    }
                    // Names containing "#REF" are skipped. The rest are recorded with their sheet
                    // name. A name whose RefersToRange cannot be read throws a COMException, which
                    // is logged, shown as an error step, and the loop goes on.
                    if (name.RefersTo.ToString().IndexOf("#REF") < 0) {
                        CellInfo info = new CellInfo(
                            ((Excel._Worksheet)name.RefersToRange.Worksheet).Name, name.Name);
                        cellInfos.Add(info);
                    }
                } catch (COMException comEx) {
                    if (useProgressBar) {
                        ProgressBarDialog.Instance.Step(UIContent.Error);
                    }
                    LogManager.Log(comEx);
                }
            }
            if (useProgressBar) {
                ProgressBarDialog.Instance.WorkCompleted();
            }
            return cellInfos;
        }



        public override string GetActiveCellName(Job job) {
            if (GetWorkbook(job) != null) {
                // ActiveCell is Excel's current cell and may lie in another workbook. The job only
                // gates that it has a workbook at all. Range.Name throws when the cell carries no
                // defined name.
                Excel.Range range = mExcelApplication.ActiveCell;
                if (range != null) {
                    try {
                        return ((Excel.Name)range.Name).Name;
                    } catch {
                        // no name, just return string.Empty below
                    }
                }
            }

            return string.Empty;
        }

        public override void OpenDefineNameCellDialog(Job job) {
            try {
                // Walks the menu bar path Insert > Name > Define... and runs that command after
                // showing the job's workbook. Any failure, including a missing menu entry, is
                // swallowed.
                CommandBarPopup customMenuPopup = (CommandBarPopup)CommandBars["Worksheet Menu Bar"].
                    Controls["Insert"];
                CommandBarPopup defineCellNamePopup = (CommandBarPopup)customMenuPopup.Controls["Name"];

                MakeWorkbookVisible(job);

                defineCellNamePopup.Controls["Define..."].Execute();
            } catch {
                // return silently
            }
        }

        public bool IsExcel2007OrNewer(Excel.Application application) {
            int versionNumber;
            // Takes the major part before the first dot: "12.0" gives 12 and true, "11.0" gives
            // false, and text that does not parse leaves 0 and gives false.
            int.TryParse(application.Version.Split('.')[0], out versionNumber);
            return versionNumber >= 12; // Excel 2007 or higher
        }

        /// <summary>
        /// Validates the add-in such that a registry entry is created.
        /// </summary>
        private void ValidateAddIns() {
            try {
                // Only the first installed add-in with the matching name is switched off and on
                // again; an add-in that is not installed is left alone. Failures are logged as
                // warnings.
                foreach (Excel.AddIn addIn in mExcelApplication.AddIns) {
                    if (string.Compare(addIn.Name, BidScreenAddInName, true) == 0 && addIn.Installed) {
                        addIn.Installed = false;
                        addIn.Installed = true;
                        break;
                    }
                }
            } catch (Exception ex) {
                // do not want to degrade the use of Bid Build
                LogManager.Log(Level.Warning, ex);
            }
        }

        /// <summary>
        /// Kills any Excel instances that are not visible; those instances are
        /// considered to be "dead".  This method eliminates any instances of
        /// Excel that may have occurred unintentionally prior to running the application.
        /// </summary>
        private void TerminateDeadExcelInstances() {
            // When the security manager reports multiple instances, no process is killed here.
            if (SecurityManager.Instance.CheckForMultipleInstances()) {
                // let the security manager take care of the dead instance
                return;
            }

            Process[] processes = null;
            try {
                // Looks Excel processes up by process name; on failure the method returns without
                // killing anything.
                processes = Process.GetProcessesByName("excel");
            } catch {
                // Mac: The native client doesn't run on a mac and therefore doesn't have the process class.
                // we need to return and not execute anything below.
                return;
            }

            // Process Id 0 is skipped. A process whose MainModule cannot be read is also skipped.
            // Only processes whose main module is excel.exe (case-insensitive) and whose main
            // window is not visible are killed.
            for (int i = 0, loopTo = processes.GetLength(0) - 1; i <= loopTo; i++) {
                ProcessModule module;
                if (processes[i].Id != 0) {
                    try {
                        module = processes[i].MainModule;
                    } catch {
                        continue;
                    }
                    if (module != null && module.ModuleName != null && module.ModuleName.ToLower().Equals("excel.exe")) {
                        try {
                            if (!UserInterface.Win32.IsWindowVisible(processes[i].MainWindowHandle)) {
                                // kill the dead instance
                                processes[i].Kill();
                            }
                        } catch (InvalidOperationException) { // ignore
                        } catch (NotSupportedException) { // ignore
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For job workbooks, Excel's own close is cancelled. The save prompt and close are queued
        /// on the GUI thread through GuiThreadInvoker instead of running inside the event.
        /// Workbooks with no job close normally.
        /// </summary>
        private void HandleBeforeWorkbookClose(Excel.Workbook workbook, ref bool cancel) {
            // Stop excel closing by itself just cos the user decides to press the close button in the top right of
            // a workbook
            Job job = GetJob(workbook);
            if (job != null) {
                cancel = true;
                GuiThreadInvoker.BeginInvoke(new JobEventHandler(HandleBeforeWorkbookCloseGUI), new object[] { job });
            }
        }

        private void HandleBeforeWorkbookCloseGUI(Job job) {
            Excel.Workbook workbook;
            // The job is looked up again because its workbook may have been closed between the
            // event and this call; if it is gone, nothing happens.
            mWorkbooksByJob.TryGetValue(job, out workbook);
            if (workbook != null) {
                // Ask the user if they want to save the workbook, otherwise all the changes get lost
                bool saveSuccessful = true;
                // Only a dirty, writable workbook prompts. If the user cancels the save, the job
                // stays open; otherwise HandleJobClosingGUI closes it.
                if (!workbook.Saved && !workbook.ReadOnly) {
                    saveSuccessful = CheckListBoxController.Instance.SaveJob(DialogManager.Instance.GetMainDialog(job), new Job[] { job }, UIContent.SavingDirtyWorkbooksMessage, false);
                }

                if (saveSuccessful) {
                    HandleJobClosingGUI(job);
                }
            }
        }

        private void HandleBeforeWorkbookSave(Excel.Workbook workbook, bool saveAsUi, ref bool cancel) {
            // Excel's save is cancelled for job workbooks and routed to SaveFromSpreadsheet.
            // SaveWorkbook unhooks this handler so that its own Save is not cancelled in turn.
            if (GetJob(workbook) != null) { // files that this app didn't open should save as normal
                cancel = true;
                SaveFromSpreadsheet();
            }
        }

        private void HandleWorkbookActivated(Excel.Workbook workbook) {
            try {
                // A known workbook is re-opened for its job with the flag derived from IsVisible.
                // An unknown workbook is compared by full path, case-insensitively, with each
                // loaded job's existing Excel file. The first match is mapped and opened. All
                // errors are swallowed.
                Job job = GetJob(workbook);
                if (job != null) {
                    OpenWorkbook(job, !IsVisible(job));
                } else {
                    // the workbook was activated, load it up
                    foreach (Job loadedJob in JobFactory.GetFactory().GetLoadedJobs()) {
                        string existingExcelFile = GetExistingExcelFileName(loadedJob.Code);
                        if (existingExcelFile != null && existingExcelFile.ToUpper() == workbook.FullName.ToUpper()) {
                            job = loadedJob;
                            mWorkbooksByJob[job] = workbook;
                            bool readOnly = workbook.ReadOnly;
                            OpenWorkbook(job, !IsVisible(job));
                            break;
                        }
                    }
                }
            } catch {
                // return silently
            }
        }

        private CommandBars CommandBars {
            // Read from the live Excel instance on every access.
            get { return mExcelApplication.CommandBars; }
        }

        private void ActivateWindow(IntPtr hwnd) {
            // The window is restored before being brought to the foreground, so a minimized window
            // comes back.
            Win32.RestoreHwnd(hwnd);
            Win32.SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Resolves a defined name to the top-left cell of the range it refers to. With
        /// throwException set, a missing name or any failure (including a null workbook) becomes
        /// CellNameNotFoundException; otherwise the result is null.
        /// </summary>
        private Excel.Range GetRangeAt(Job job, string cellName, bool throwException) {
            Excel.Workbook workbook = GetWorkbook(job);
            if (workbook == null) {
                workbook = OpenWorkbook(job, true);
            }

            try {
                Excel.Name name = workbook.Names.Item(Missing.Value, cellName, Missing.Value);
                if (name != null) {
                    // For example, a name on the second sheet at C5 becomes sheet index 2, row
                    // 5.0, column 3.
                    return GetRangeAt(workbook, ((Excel._Worksheet)name.RefersToRange.Worksheet).Index,
                        (double)name.RefersToRange.Row, name.RefersToRange.Column);
                } else if (throwException) {
                    throw new CellNameNotFoundException(cellName);
                }
            } catch {
                if (throwException) {
                    throw new CellNameNotFoundException(cellName);
                }
            }
            return null;
        }

        private Excel.Range GetRangeAt(Job job, object workSheet, double row, object column) {
            // Always goes through OpenWorkbook, even when the job already has a mapped workbook.
            Excel.Workbook workbook = OpenWorkbook(job, true);
            return GetRangeAt(workbook, workSheet, row, column);
        }

        /// <summary>
        /// Logs its message when constructed, so each instance logs once whether or not it is
        /// thrown. Message returns the localized text instead of the base default.
        /// </summary>
        public class CellNameNotFoundException : ApplicationException {

            private string mMessage = "";

            public CellNameNotFoundException(string cellName) {
                string message = string.Format(UIContent.ExcelManagerErrorCellNameNotFound, cellName);
                mMessage = message;
                LogManager.Log(Level.Error, message);
            }

            public override string Message => mMessage;
        }

        private Excel.Range GetRangeAt(Excel.Workbook workbook, object workSheet, double row, object column) {
            // Sheets accepts either an index or a sheet name, which is why workSheet is typed
            // object.
            Excel.Worksheet sheet = (Excel.Worksheet)workbook.Sheets[workSheet];
            if (sheet == null) {
                throw WorkSheetNotFoundException(workSheet.ToString());
            }

            // The sheet's COM wrapper is released in the finally whether or not a cell is found;
            // the caller keeps only the returned range.
            try {
                Excel.Range range = sheet.Cells[row, column] as Excel.Range;
                if (range == null) {
                    throw CellNotFoundException(row.ToString(), column.ToString());
                }
                return range;
            } finally {
                Marshal.ReleaseComObject(sheet);
                sheet = null;
            }
        }

        /// <summary>
        /// Matches a workbook to its job by comparing FullName strings, which is case-sensitive.
        /// Entries whose workbook throws when read are collected and removed after the loop,
        /// because removing them during the foreach would break the enumerator.
        /// </summary>
        private Job GetJob(Excel.Workbook workbook) {
            List<Job> removedJobs = null;

            foreach (KeyValuePair<Job, Excel.Workbook> pair in mWorkbooksByJob) {
                try {
                    if ((pair.Value).FullName == workbook.FullName) {
                        return pair.Key;
                    }
                } catch {
                    if (removedJobs == null) {
                        removedJobs = new List<Job>();
                    }
                    removedJobs.Add(pair.Key);
                }
            }

            if (removedJobs != null) {
                foreach (Job job in removedJobs) {
                    mWorkbooksByJob.Remove(job);
                    if (mVisibleWorkbooksByJob.Contains(job)) {
                        mVisibleWorkbooksByJob.Remove(job);
                    }
                }
            }

            return null;
        }

        #region Application instance

        /// <summary>
        /// Starts Excel (hidden, no alerts) once, after clearing dead instances, and listens to its
        /// workbook events.
        /// </summary>
        protected override bool CreateApplicationInstance() {
            // After a stop this returns false. An existing instance returns true without a
            // restart. A start failure resets the field and throws ExcelNotLoadedException.
            if (mStopProcessing) {
                return false;
            }
            if (mExcelApplication != null) {
                return true;
            }

            TerminateDeadExcelInstances();
            try {
                mExcelApplication = new Excel.Application();
                // Alerts off keeps Excel from showing its own prompts, such as save-changes
                // dialogs.
                mExcelApplication.DisplayAlerts = false;
                mExcelApplication.Visible = false;
                mExcelApplication.WorkbookBeforeClose += HandleBeforeWorkbookClose;
                mExcelApplication.WorkbookBeforeSave += HandleBeforeWorkbookSave;
                // Hooked through the helper so the tracking flag matches the actual subscription.
                SetWorkbookActivateHandlerEnabled(true);
                ValidateAddIns();
                LogManager.Log(Level.Information, "Excel version: " + mExcelApplication.Version);
            } catch (Exception ex) {
                LogManager.Log(ex);
                mExcelApplication = null;
                throw ExcelNotLoadedException();
            }
            return true;
        }

        /// <summary>
        /// Closes every workbook without saving and lets Excel go.
        /// </summary>
        public override void ShutDownInstance() {
            // With no instance there is nothing to do. Handlers are unhooked before the workbooks
            // close, so HandleBeforeWorkbookClose cannot cancel these closes. Any failure is
            // logged, and the finally clears state either way.
            if (mExcelApplication == null) {
                return;
            }
            try {
                SetWorkbookActivateHandlerEnabled(false);
                mExcelApplication.WorkbookBeforeClose -= HandleBeforeWorkbookClose;
                mExcelApplication.WorkbookBeforeSave -= HandleBeforeWorkbookSave;
                mExcelApplication.Workbooks.Close();
                mExcelApplication.Quit();
            } catch (Exception ex) {
                LogManager.Log(Level.Warning, ex);
            } finally {
                mExcelApplication = null;
                mWorkbooksByJob.Clear();
                mVisibleWorkbooksByJob.Clear();
            }
        }

        /// <summary>
        /// Closes the job's workbook without saving. The activate handler is off meanwhile unless
        /// the activation of the next workbook is to be handled.
        /// </summary>
        protected override void CloseWorkbookFile(Job job, bool fireWorkbookActivated) {
            // Nothing happens if the job has no mapped workbook or there is no instance. The map
            // entry itself is not removed here.
            Excel.Workbook workbook;
            mWorkbooksByJob.TryGetValue(job, out workbook);
            if (workbook == null || mExcelApplication == null) {
                return;
            }

            // Unhooked so HandleBeforeWorkbookClose does not cancel this close. Close(false)
            // discards unsaved changes, and the finally rehooks the handler even if Close throws.
            mExcelApplication.WorkbookBeforeClose -= HandleBeforeWorkbookClose;
            if (!fireWorkbookActivated) {
                SetWorkbookActivateHandlerEnabled(false);
            }
            try {
                workbook.Close(false, Missing.Value, Missing.Value);
            } finally {
                mExcelApplication.WorkbookBeforeClose += HandleBeforeWorkbookClose;
                if (!fireWorkbookActivated) {
                    SetWorkbookActivateHandlerEnabled(true);
                }
            }
        }

        /// <summary>
        /// Saves the job's workbook to its file when it is writable and changed, then uploads the
        /// file with the job.
        /// </summary>
        protected override void SaveWorkbook(Job job) {
            // Read-only or unchanged workbooks are neither saved nor uploaded.
            Excel.Workbook workbook = GetWorkbook(job);
            if (workbook == null || workbook.ReadOnly || workbook.Saved) {
                return;
            }

            // Our own save must not be redirected to the application's save.
            mExcelApplication.WorkbookBeforeSave -= HandleBeforeWorkbookSave;
            try {
                workbook.Save();
            } finally {
                mExcelApplication.WorkbookBeforeSave += HandleBeforeWorkbookSave;
            }
            // The upload names the file by the job code's Excel file name, without its path.
            BusinessObjectFactory.UploadJobFile(job, GetExistingExcelFileNameNoPath(job.Code));
        }

        private bool mIsWorkbookActivateHandlerEnabled;

        /// <summary>
        /// The flag stops a double subscription, which would run the handler twice, and stops a
        /// removal of a handler that is not attached. With no instance, neither the event nor the
        /// flag changes.
        /// </summary>
        private void SetWorkbookActivateHandlerEnabled(bool enabled) {
            if (mExcelApplication == null || enabled == mIsWorkbookActivateHandlerEnabled) {
                return;
            }
            if (enabled) {
                mExcelApplication.WorkbookActivate += HandleWorkbookActivated;
            } else {
                mExcelApplication.WorkbookActivate -= HandleWorkbookActivated;
            }
            mIsWorkbookActivateHandlerEnabled = enabled;
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Each factory logs the English text, then returns an exception carrying the localized
        /// message; throwing it is left to the caller.
        /// </summary>
        public ApplicationException WorkSheetNotFoundException(string worksheetIdentifier) {
            string logEntry = string.Format("Excel Worksheet {0} not found.", worksheetIdentifier);
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorWorksheetNotFound, worksheetIdentifier);
            return new ApplicationException(logEntry);
        }

        public ApplicationException CellNotFoundException(string row, string column) {
            string logEntry = string.Format("Excel cell at row {0}, column {1} not found.", row, column);
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorCellNotFound, row, column);
            return new ApplicationException(logEntry);
        }

        public ApplicationException ExcelFileAlreadyExistsException(string workbookFilePath) {
            string logEntry = string.Format("Can't create file.  Excel file {0} already exists.", workbookFilePath);
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorFileAlreadyExists, workbookFilePath);
            return new ApplicationException(logEntry);
        }

        public ApplicationException ExcelFileNotFoundException(string workbookFilePath) {
            string logEntry = string.Format("Excel file {0} not found.", workbookFilePath);
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorFileNotFound, workbookFilePath);
            return new ApplicationException(logEntry);
        }

        public ApplicationException ExcelWorkbookNotOpenException(Job job) {
            string logEntry = string.Format("Excel doesn't have a workbook open for job - {0}.", job.Code);
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorWorkbookNotOpen, job.Code);
            return new ApplicationException(logEntry);
        }

        public ApplicationException ExcelNotLoadedException() {
            string logEntry = string.Format("Excel failed to load.");
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorCannotLoadExcel);
            return new ApplicationException(logEntry);
        }

        public ApplicationException ExcelWorkbookAlreadyOpenException(Job job) {
            string logEntry = string.Format("Workbook already open for Job - {0}.", job.Code);
            LogManager.Log(Level.Error, logEntry);
            logEntry = string.Format(UIContent.ExcelManagerErrorWorkbookAlreadyOpen, job.Code);
            return new ApplicationException(logEntry);
        }

        #endregion

        #region SingleTon

        /// <summary>
        /// Created eagerly by the static initializer; this is the only instance the private
        /// constructor allows.
        /// </summary>
        public static ExcelManager Instance { get; } = new ExcelManager();


        #endregion

        #endregion
    }


}
