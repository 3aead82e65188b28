/*
 * Hosts each job's workbook in an in-process SpreadsheetForm instead of an external spreadsheet
 * application, filling in the hooks of BaseSpreadsheetManager<IWorkbook>. OpenWorkbookFile creates
 * one form per Job and records it in mWorkbooksByJob, which the lookup, save, visibility and close
 * methods read, while GetJob maps a workbook back to its job through the Tag set on opening. A
 * user's attempt to close a form is cancelled, deferred to the GUI thread and confirmed with a
 * save prompt; CloseWorkbookFile detaches handlers and disposes the form, and
 * AfterJobWorkbookClosed then drops the map entries. Cell reads and writes go through workbook
 * defined names rather than raw addresses. A wrapped command factory swaps the control's save and
 * sheet-protection commands so saving runs through the manager and protection changes mark the
 * workbook modified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet;
using DevExpress.XtraSpreadsheet.Commands;
using DevExpress.XtraSpreadsheet.Services;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Level = TalvoNix.UtilityServices.Configuration.Level;

namespace TalvoNix.JobServices {
    //This class is used for controlling the Spreadsheet Applicaion instance during the runtime to use with the excel link. This class basically overrides the functionalities defined in the BaseSpreadsheetManager class, for instance, attaching Event handlers to the spreadsheets,the methods used to control the spreadsheet, the look and feel of the Spreasheet Form and the events defined in it.
    public class SpreadsheetManager : BaseSpreadsheetManager<IWorkbook> {
        /// <summary>
        /// Receives the job and whatever workbook GetWorkbook returns for it, which is null when
        /// the job has no form.
        /// </summary>
        public delegate void SpreadsheetUpdatedEventHandler(Job job, IWorkbook workbook);

        public event SpreadsheetUpdatedEventHandler SpreadsheetUpdated;

        /// <summary>
        /// One form per job, and the form owns the workbook. Dictionary.Add in OpenWorkbookFile
        /// throws for a job that already has an entry, so a job must be removed
        /// (AfterJobWorkbookClosed) before it is opened again.
        /// </summary>
        private Dictionary<Job, SpreadsheetForm> mWorkbooksByJob = new Dictionary<Job, SpreadsheetForm>();

        /// <summary>
        /// The private constructor plus the static Instance make the manager one shared object;
        /// SaveCommand reaches it through Instance.
        /// </summary>
        private SpreadsheetManager() { }

        public static SpreadsheetManager Instance { get; } = new SpreadsheetManager();

        public override event ExcelUpdatedEventHandler ExcelUpdated;

        #region Implementation of INetworkServicesComponent

        protected override string SpreadsheetProductID => "Spreadsheet Control";

        #endregion

        #region Implementation of BaseSpreadsheetManager

        protected override bool IsApplicationInstalled => true;

        /// <summary>
        /// True only while processing has not been stopped and at least one job form is registered.
        /// </summary>
        protected override bool InstanceExists => !mStopProcessing && mWorkbooksByJob.Any();

        /// <summary>
        /// No external process is involved, so creating the application instance always succeeds.
        /// </summary>
        protected override bool CreateApplicationInstance() { return true; }

        protected override void ActivateBidBuild(Form mainDialog) {
            mainDialog.Activate();
        }

        /// <summary>
        /// The workbook is mapped back to its job through GetJob; when no job matches, nothing is
        /// activated.
        /// </summary>
        protected override void ActivateWorkbook(IWorkbook workbook) {
            Job job = GetJob(workbook);
            if (job != null) {
                SpreadsheetForm spreadsheet = GetSpreadsheetForm(job);
                spreadsheet?.Activate();
            }
        }

        protected override void AfterMakeWorkbookVisible(IWorkbook workbook) { }

        /// <summary>
        /// Returns null when the job has no form, so callers must null-check before using the
        /// workbook.
        /// </summary>
        protected override IWorkbook GetWorkbook(Job job) {
            mWorkbooksByJob.TryGetValue(job, out SpreadsheetForm form);
            return form?.Workbook;
        }

        /// <summary>
        /// The document is loaded before the form is registered, so if LoadDocument throws the form
        /// never enters the map.
        /// </summary>
        protected override IWorkbook OpenWorkbookFile(Job job, string filePath, bool readOnly) {
            IWorkbook workbook = null;
            using (new WaitCursor()) {
                SpreadsheetForm spreadsheetForm = new SpreadsheetForm();
                workbook = spreadsheetForm.Workbook;
                workbook.LoadDocument(filePath);
                // The bare file name is the workbook's identity: GetJob matches on it and
                // SaveWorkbook uploads under it.
                workbook.Tag = Path.GetFileName(filePath);
                mWorkbooksByJob.Add(job, spreadsheetForm);
                spreadsheetForm.FormTitle = job.Code;
                spreadsheetForm.SpreadsheetControl.ReadOnly = readOnly;
                // Closing is intercepted so the user can be asked to save, and saves made inside
                // the control are routed back through the manager.
                spreadsheetForm.FormClosing += HandleSpreadsheetFormClosing;
                workbook.DocumentSaved += HandleDocumentSaved;
                // The control's existing factory is wrapped, so only the save and
                // protect/unprotect commands are replaced and every other command still comes from
                // the original.
                ISpreadsheetCommandFactoryService factory = spreadsheetForm.SpreadsheetControl.GetService(typeof(ISpreadsheetCommandFactoryService)) as ISpreadsheetCommandFactoryService;
                spreadsheetForm.SpreadsheetControl.ReplaceService<ISpreadsheetCommandFactoryService>(new CustomCommandFactoryService(factory, spreadsheetForm.SpreadsheetControl));
            }
            return workbook;
        }

        protected override void BeforeOpenWorkbook() { }

        protected override void AfterOpenWorkbook(IWorkbook workbook) { }

        /// <summary>
        /// Only detaches the two handlers and disposes the form; the map entry stays until
        /// AfterJobWorkbookClosed removes it. A job with no form returns quietly.
        /// </summary>
        protected override void CloseWorkbookFile(Job job, bool fireWorkbookActivated) {
            mWorkbooksByJob.TryGetValue(job, out SpreadsheetForm form);

            if (form == null) {
                return;
            }

            form.FormClosing -= HandleSpreadsheetFormClosing;
            form.Workbook.DocumentSaved -= HandleDocumentSaved;
            form.Dispose();
        }

        /// <summary>
        /// Removes the job from both the form map and the visibility map and returns true only when
        /// no workbook remains. Example: with two jobs open, closing the first returns false and
        /// closing the second returns true.
        /// </summary>
        protected override bool AfterJobWorkbookClosed(Job job) {
            mWorkbooksByJob.Remove(job);
            mVisibleWorkbooksByJob.Remove(job);
            return (mWorkbooksByJob.Count == 0);
        }

        /// <summary>
        /// Asks OpenWorkbook to load the workbook if it is not loaded yet, then requires it to
        /// exist, be visible and not be read-only.
        /// </summary>
        protected override bool IsWorkbookEditableAndVisible(Job job) {
            IWorkbook currentJobWorkBook = GetWorkbook(job);
            if (currentJobWorkBook == null) {
                currentJobWorkBook = OpenWorkbook(job, true);
            }
            return currentJobWorkBook != null && IsVisible(job) && !IsWorkbookReadOnly(job);
        }

        /// <summary>
        /// A read-only workbook never counts as dirty, even when its Modified flag is set.
        /// </summary>
        protected override bool IsWorkbookDirty(Job job) {
            SpreadsheetForm form = GetSpreadsheetForm(job);
            IWorkbook workbook = form?.Workbook;
            return workbook != null && !form.SpreadsheetControl.ReadOnly && workbook.Modified;
        }

        /// <summary>
        /// Saves only editable, modified workbooks. The path comes from job.Code; if no file is
        /// found an error is shown and nothing is written or uploaded. After writing as xlsm,
        /// Modified is cleared so the workbook is not seen as dirty again, and the file is uploaded
        /// under the Tag file name.
        /// </summary>
        protected override void SaveWorkbook(Job job) {
            IWorkbook workbook = GetWorkbook(job);
            if (workbook != null) {
                if (!IsWorkbookReadOnly(job) && workbook.Modified) {
                    string fileName = GetExistingExcelFileName(job.Code);
                    if (fileName == null) {
                        ErrorHandler.Instance.ShowError(string.Format(UIContent.SpreadsheetManagerWorkbookNotFoundError, job.ReadableCode), null);

                        return;
                    }
                    workbook.SaveDocument(fileName, DevExpress.Spreadsheet.DocumentFormat.Xlsm);
                    workbook.Modified = false;
                    BusinessObjectFactory.UploadJobFile(job, workbook.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Does nothing and returns true while processing is stopped. Otherwise jobs are collected
        /// first and closed afterwards, so the dictionary is not being enumerated while workbooks
        /// close. Read-only workbooks stay open. Returns false, closing nothing, when the save
        /// prompt is declined.
        /// </summary>
        protected override bool SaveBeforeHiding(Form saveDialogParent) {
            if (!mStopProcessing) {
                ArrayList jobsToSave = null;
                ArrayList jobsToClose = null;
                try {
                    foreach (var item in mWorkbooksByJob) {
                        Job job = item.Key;
                        SpreadsheetForm form = item.Value;

                        // jobsToClose gets every editable job, jobsToSave only those whose
                        // workbook is Modified. Example: three editable jobs with one modified
                        // gives one job offered for saving and three closed.
                        if (job != null && !form.SpreadsheetControl.ReadOnly) {
                            if (jobsToClose == null) {
                                jobsToClose = new ArrayList();
                            }
                            jobsToClose.Add(job);

                            if (form.Workbook.Modified) {
                                if (jobsToSave == null) {
                                    jobsToSave = new ArrayList();
                                }
                                jobsToSave.Add(job);
                            }
                        }
                    }
                } catch (Exception err) {
                    // A failure while scanning is logged, and the lists built up to that point are
                    // still used.
                    LogManager.Log(err);
                }
                if (jobsToSave != null) {
                    Job[] listOfDirtyWorkBooks = (Job[])jobsToSave.ToArray(typeof(Job));

                    if (!CheckListBoxController.Instance.SaveJob(saveDialogParent, listOfDirtyWorkBooks, UIContent.SavingDirtyWorkbooksMessage, false)) {
                        // just to be safe. If save and close is selected, we don't want to save all jobs that are alread closed.
                        return false;
                    }
                }
                if (jobsToClose != null) {
                    foreach (Job JobToClose in jobsToClose) {
                        CloseWorkbook(JobToClose, false, true);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the defined name to its reference, reads the range and formats the value with
        /// the invariant culture so the text does not depend on the user's locale. Any missing
        /// workbook, name or range yields an empty string.
        /// </summary>
        protected override string GetCellValue(Job job, string cellName) {
            IWorkbook workbook = GetWorkbook(job);
            if (workbook != null) {
                string cellNameReference = GetRangeCellName(job, cellName, false);
                if (cellNameReference != null) {
                    CellRange ranges = workbook.Range[cellNameReference];
                    if (ranges != null) {
                        return Convert.ToString(ranges.Value, ThreadCultureHelper.InvariantCulture);
                    }
                }
            }
            return string.Empty;
        }

        protected override void SetCellValue(Job job, string cellName, object newValue) {
            // Null is written as an empty string, which clears the cell; names that do not resolve
            // are ignored silently.
            if (newValue == null) {
                newValue = string.Empty;
            }
            // Get the cell name first as XL cell name can be out of synch
            IWorkbook workbook = GetWorkbook(job);
            if (workbook != null) {
                string cellNameReference = GetRangeCellName(job, cellName, false);
                if (cellNameReference != null) {
                    CellRange ranges = workbook.Range[cellNameReference];
                    if (ranges != null) {
                        ranges.SetValue(newValue);
                    }
                }
            }
        }

        protected override void RaiseApplicationUpdated(Job job) {
            if (SpreadsheetUpdated != null) {
                //Need to pass the current worksheet, otherwise default sheet values will be used.
                IWorkbook workbook = GetWorkbook(job);
                SpreadsheetUpdated(job, workbook);
            }
        }

        /// <summary>
        /// Returns the defined name's RefersTo as the address to read or write. Any exception,
        /// including one from a job with no workbook, becomes CellNameNotFoundException when
        /// throwException is set and null otherwise; when GetDefinedName returns null without
        /// throwing, the result is null even if throwException is set.
        /// </summary>
        protected override string GetRangeCellName(Job job, string cellName, bool throwException) {
            IWorkbook workbook = GetWorkbook(job);
            try {
                DefinedName name = workbook.DefinedNames.GetDefinedName(cellName);
                return name?.RefersTo;
            } catch {
                if (throwException) {
                    throw new CellNameNotFoundException(cellName);
                }
            }
            return null;
        }

        /// <summary>
        /// Checks only that the name exists; the job overload below also rejects names whose
        /// reference is broken.
        /// </summary>
        protected override bool ValidateExcelCellName(IWorkbook workbook, string cellName) {
            return workbook.DefinedNames.Contains(cellName);
        }

        /// <summary>
        /// Valid only when the name exists and its reference contains no "#REF", which marks a
        /// deleted target. Any exception counts as invalid.
        /// </summary>
        protected override bool ValidateExcelCellName(Job job, string excelCellName) {
            bool valid = false;
            IWorkbook workbook = GetWorkbook(job);
            try {
                DefinedName name = workbook.DefinedNames.GetDefinedName(excelCellName);
                if (name != null) {
                    valid = name.RefersTo != null && name.RefersTo.ToString().IndexOf("#REF") < 0;
                }
            } catch {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Switches to the worksheet that holds the named range, selects it, puts the window in
        /// normal state and focuses it so the user sees the cell. Names that do not resolve do
        /// nothing.
        /// </summary>
        protected override void SetActiveCell(Job job, string cellName) {
            string rangeCellName = GetRangeCellName(job, cellName, false);

            if (rangeCellName != null) {
                IWorkbook workbook = GetWorkbook(job);
                SpreadsheetForm spreadsheetForm = GetSpreadsheetForm(job);

                CellRange range = workbook.Range[rangeCellName];
                if (range != null) {
                    Worksheet sheet = range.Worksheet;
                    workbook.Worksheets.ActiveWorksheet = sheet;
                    sheet.SelectedCell = range;
                    spreadsheetForm.WindowState = FormWindowState.Normal;
                    spreadsheetForm.Focus();
                }
            }
        }

        protected override void HandleAllJobsClosing(object sender, EventArgs e) { }

        protected override void HandleAllJobsClosingFailed(object sender, EventArgs e) { }

        protected override bool IsWindowVisible(Job job) {
            return mWorkbooksByJob.TryGetValue(job, out SpreadsheetForm form) && form.Visible;
        }

        /// <summary>
        /// Returns false when the job has no form, telling the caller no window was changed.
        /// </summary>
        protected override bool SetWindowVisible(Job job, bool visible) {
            mWorkbooksByJob.TryGetValue(job, out SpreadsheetForm form);

            if (form == null) {
                return false;
            }

            form.Visible = visible;
            return true;
        }

        #endregion

        public override bool IsSafeToHideOrAccess => true;

        /// <summary>
        /// A job without a form is reported as not read-only.
        /// </summary>
        public override bool IsWorkbookReadOnly(Job job) {
            SpreadsheetForm spreadsheetForm = GetSpreadsheetForm(job);
            return spreadsheetForm != null && spreadsheetForm.SpreadsheetControl.ReadOnly;
        }

        /// <summary>
        /// Opens the workbook if needed and lists each defined name with a valid reference together
        /// with its worksheet name. The progress dialog appears only above 200 names. A failing
        /// name is logged and still advances the progress bar, labelled as an error, so the steps
        /// match the total passed to Init.
        /// </summary>
        public override List<CellInfo> GetWorkbookCellNames(Job job) {
            List<CellInfo> list = new List<CellInfo>();
            IWorkbook workbook = OpenWorkbook(job, true);
            bool showProgress = workbook.DefinedNames.Count > 200;
            if (showProgress) {
                ProgressBarDialog.Instance.Init(workbook.DefinedNames.Count, UIContent.ExcelLinkLoadingNames);
            }
            foreach (DefinedName name in workbook.DefinedNames) {
                try {
                    if (showProgress) {
                        ProgressBarDialog.Instance.Step(name.Name);
                    }
                    if (name.RefersTo.ToString().IndexOf("#REF") < 0) {//check if it is a valid cell
                        CellInfo info = new CellInfo(workbook.Range[name.RefersTo].Worksheet.Name, name.Name);
                        list.Add(info);
                    }
                } catch (Exception err) {
                    if (showProgress) {
                        ProgressBarDialog.Instance.Step(UIContent.Error);
                    }
                    LogManager.Log(err);
                }
            }
            if (showProgress) {
                ProgressBarDialog.Instance.WorkCompleted();
            }
            return list;
        }

        /// <summary>
        /// Reads the name of the control's selected cell; no workbook, no selection or a failure
        /// while reading Name all give an empty string.
        /// </summary>
        public override string GetActiveCellName(Job job) {
            IWorkbook workbook = GetWorkbook(job);
            SpreadsheetForm spreadsheetForm = GetSpreadsheetForm(job);
            if (workbook != null) {
                CellRange ranges = spreadsheetForm.SpreadsheetControl.SelectedCell;
                if (ranges != null) {
                    try {
                        return ranges.Name;
                    } catch {
                        // ignore
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The command is built from the job's own control, so the job must already have a form.
        /// </summary>
        public override void OpenDefineNameCellDialog(Job job) {
            GetWorkbook(job);
            DefineNameCommand command = new DefineNameCommand(GetSpreadsheetForm(job).SpreadsheetControl);
            command.Execute();
        }

        /// <summary>
        /// First offers to save and closes editable workbooks through SaveBeforeHiding with no
        /// dialog parent. Then it closes whatever is left, always taking the first entry, which
        /// relies on CloseWorkbook removing each entry from the map. Jobs that were editable are
        /// uploaded after closing. An exception is logged and ends the loop, and both maps are
        /// cleared in every case.
        /// </summary>
        public override void ShutDownInstance() {
            SaveBeforeHiding(null);
            Job currentJob = null;
            try {
                while (mWorkbooksByJob.Count > 0) {
                    KeyValuePair<Job, SpreadsheetForm> kvp = mWorkbooksByJob.ElementAt(0);
                    currentJob = kvp.Key;
                    bool save = !kvp.Value.SpreadsheetControl.ReadOnly;
                    CloseWorkbook(currentJob, false, true);
                    if (save && currentJob != null) {
                        BusinessObjectFactory.UploadJobFile(currentJob, GetExistingExcelFileNameNoPath(currentJob.Code));
                    }
                }
            } catch (Exception e) {
                LogManager.Log(Level.Error, e);
            }

            mVisibleWorkbooksByJob.Clear();
            mWorkbooksByJob.Clear();
        }
        #region Event Handlers
        /// <summary>
        /// Cancels the window close and posts the save-and-close step to the GUI thread, so the
        /// form stays open until the user decides. A form whose workbook maps to no job closes
        /// normally.
        /// </summary>
        private void HandleSpreadsheetFormClosing(object sender, FormClosingEventArgs e) {
            if (!(sender is SpreadsheetForm sheet)) {
                return;
            }

            Job job = GetJob(sheet.Workbook);
            if (job != null) {
                e.Cancel = true;
                GuiThreadInvoker.BeginInvoke(new JobEventHandler(HandleBeforeWorkbookCloseGUI), job);
            }
        }

        /// <summary>
        /// The form is looked up again because the job may have closed between posting and running.
        /// The prompt appears only for modified, editable workbooks; if it returns false the
        /// workbook stays open, since the original close was cancelled.
        /// </summary>
        private void HandleBeforeWorkbookCloseGUI(Job job) {
            mWorkbooksByJob.TryGetValue(job, out var spreadsheetform);
            if (spreadsheetform?.Workbook != null) {
                bool save = true;
                if (spreadsheetform.Workbook.Modified && !spreadsheetform.SpreadsheetControl.ReadOnly) {
                    //prompt the user to save
                    save = CheckListBoxController.Instance.SaveJob(DialogManager.Instance.GetMainDialog(job), new[] { job }, UIContent.SavingDirtyWorkbooksMessage, false);
                }

                if (save) {
                    HandleJobClosingGUI(job);
                }
            }
        }

        /// <summary>
        /// A save performed by the control is forwarded to SaveFromSpreadsheet.
        /// </summary>
        private void HandleDocumentSaved(object sender, EventArgs e) {
            SaveFromSpreadsheet();
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Finds the job whose workbook Tag equals the given workbook's Tag, or returns null.
        /// Entries whose workbook cannot be read are collected and closed after the loop rather
        /// than during it, so the dictionary is not being enumerated while they close.
        /// </summary>
        private Job GetJob(IWorkbook workbook) {
            List<Job> jobsToRemove = null;
            foreach (KeyValuePair<Job, SpreadsheetForm> kvp in mWorkbooksByJob) {
                try {
                    if (kvp.Value.Workbook.Tag == workbook.Tag) {
                        return kvp.Key;
                    }
                } catch { //held a reference too long.  The workbook has been garbage collected.
                    if (jobsToRemove == null) {
                        jobsToRemove = new List<Job>();
                    }
                    jobsToRemove.Add(kvp.Key);
                }
            }
            if (jobsToRemove != null) {
                foreach (Job job in jobsToRemove) {
                    CloseWorkbook(job, false, true);
                }
            }
            return null;
        }

        /// <summary>
        /// Lookup failures, such as a null job key, are logged and null is returned.
        /// </summary>
        private SpreadsheetForm GetSpreadsheetForm(Job job) {
            try {
                mWorkbooksByJob.TryGetValue(job, out SpreadsheetForm form);
                if (form != null) {
                    return form;
                }
            } catch (Exception err) {
                LogManager.Log(err);
            }
            return null;
        }
        #endregion
    }

    //to apply custom command factory.
    public class CustomCommandFactoryService : SpreadsheetCommandFactoryServiceWrapper {
        public CustomCommandFactoryService(ISpreadsheetCommandFactoryService service, SpreadsheetControl control) : base(service) {
            Control = control;
        }

        SpreadsheetControl Control { get; set; }

        /// <summary>
        /// The base command is always created first; the three listed ids get replacements bound to
        /// this control, and every other id returns the original command.
        /// </summary>
        public override SpreadsheetCommand CreateCommand(SpreadsheetCommandId id) {
            SpreadsheetCommand command = base.CreateCommand(id);
            if (id == SpreadsheetCommandId.FileSave) {
                return new SaveCommand(Control);
            }
            if (id == SpreadsheetCommandId.ReviewProtectSheetContextMenuItem) {
                return new ProtectSheet(Control);
            }
            if (id == SpreadsheetCommandId.ReviewUnprotectSheetContextMenuItem) {
                return new UnprotectSheet(Control);
            }
            return command;
        }
    }

    //wrapper for the ctrl +s save command and menu item
    public class SaveCommand : SaveDocumentCommand {
        public SaveCommand(ISpreadsheetControl control) : base(control) { }
        /// <summary>
        /// Ctrl+S and the save menu item go through the manager instead of the control's own
        /// document save.
        /// </summary>
        public override void Execute() {
            SpreadsheetManager.Instance.SaveFromSpreadsheet();
        }
    }

    public class ProtectSheet : ProtectSheetCommand {
        ISpreadsheetControl mControl;
        public ProtectSheet(ISpreadsheetControl control) : base(control) {
            mControl = control;
        }
        /// <summary>
        /// Modified is set only if the sheet is protected once the base command finishes; if it is
        /// not (for example the dialog was cancelled), the flag is left as it was. This makes a
        /// protection change count as unsaved work for IsWorkbookDirty and the save prompts.
        /// </summary>
        public override void Execute() {
            base.Execute();
            if (mControl.ActiveWorksheet.IsProtected) {
                mControl.ActiveWorksheet.Workbook.Modified = true;
            }
        }
    }

    public class UnprotectSheet : UnprotectSheetCommand {
        ISpreadsheetControl mControl;
        public UnprotectSheet(ISpreadsheetControl control) : base(control) {
            mControl = control;
        }
        /// <summary>
        /// Mirror of ProtectSheet: Modified is set only when the sheet ends up unprotected.
        /// </summary>
        public override void Execute() {
            base.Execute();

            if (!mControl.ActiveWorksheet.IsProtected) {
                mControl.ActiveWorksheet.Workbook.Modified = true;
            }
        }
    }
}
