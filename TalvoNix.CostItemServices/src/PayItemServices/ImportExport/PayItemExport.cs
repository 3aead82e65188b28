/*
 * Runs the interactive pay item export for a job. It first asks whether to continue if any pay
 * item has a zero unit price. It then takes the format passed in, or asks for one in a dialog, and
 * shows a format-specific message. It opens an open or save file dialog depending on the engine's
 * UsesImportFile, and a FileOk handler checks that an existing target file can be opened
 * exclusively. Finally the engine writes the file, and any exception is logged and handed to the
 * error handler.
 */
using System;
using System.Windows.Forms;
using System.IO;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.ImportExport.GUI;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.ImportExport
{
    public class PayItemExport
    {
        /// <summary>
        /// A single shared instance. The private constructor stops others from being created.
        /// </summary>
        public static readonly PayItemExport Instance = new PayItemExport();

        #region Constructors and Destructors

        private PayItemExport()
        {
        }

        #endregion

        #region Public Methods

        public void ExportPayItems(Form parent, Job job, bool isStandard)
        {
            // Passing a null format makes the other overload show the format selection dialog.
            this.ExportPayItems(parent, job, null);
        }

        public void ExportPayItems(Form parent, Job job, ImportExportFormat selectedFormat)
        {
            // First load pay items
            bool hasZeroUnitPrice = false;
            // The scan stops at the first zero price. Answering No returns before any further
            // dialog appears.
            foreach (PayItem payItem in PayItemFactory.GetFactory().GetBusinessObjects(job))
            {
                if (payItem.UnitPrice.StoredValue == 0)
                {
                    hasZeroUnitPrice = true;
                    break;
                }
            }

            // Check for zero unit prices
            if (hasZeroUnitPrice && (Utility.MessageBoxShow(parent, UserInterface.UIContent.PayItemExportPromptContinueZeroUnitPrices, string.Empty, MessageBoxButtons.YesNo) == DialogResult.No))
            {
                return;
            }

            // If the dialog fails or has no selection, the format stays null and the method
            // returns at the next check.
            if (selectedFormat == null)
            {
                using (var exportForm = new TalvoNix.PayItemServices.ImportExport.GUI.PayItemExportDialog(job))
                {
                    exportForm.ShowDialog(parent);
                    if (exportForm.Success)
                    {
                        if (exportForm.SelectedFormat != null)
                        {
                            selectedFormat = exportForm.SelectedFormat;
                        }
                    }
                }
            }

            // Without an engine type, no engine can be created, so the export stops.
            if (selectedFormat == null || selectedFormat.EngineType == null)
                return;

            if (selectedFormat.Code == "UT DOT" || selectedFormat.Code == "WA DOT")
                Utility.MessageBoxShow(UIContent.ExportTerminalLevel1);
            else
                Utility.MessageBoxShow(UIContent.ExportTerminals);

            ExportEngine engine = selectedFormat.GetExportEngine();
            string fileFilter = selectedFormat.FileFilter;

            FileDialog fileDialog;
            // An engine that uses an import file gets an open dialog, so the user chooses an
            // existing file that Write receives. Otherwise a save dialog names a new file.
            if (engine.UsesImportFile)
            {
                fileDialog = new OpenFileDialog();
                fileDialog.Title = UIContent.ExportSelectTargetFileTitle;
            }
            else
            {
                fileDialog = new SaveFileDialog();
                fileDialog.Title = UIContent.ExportSaveExportFileTitle;
            }
            
            // The format's own filter comes first and "all files" second. FilterIndex 1
            // (one-based) selects the format's filter. Example: "Excel (*.xlsx)|*.xlsx" followed
            // by the all-files entry.
            fileDialog.Filter = string.Format("{0}|{1} (*.*)|*.*", fileFilter, UIContent.FileDescriptionAllFiles);
            fileDialog.FilterIndex = 1;
            // The handler runs before the dialog closes and can keep it open by cancelling.
            fileDialog.FileOk += new System.ComponentModel.CancelEventHandler(fileDialog_FileOk);
            if (fileDialog.ShowDialog() != DialogResult.OK)
                return;

            // The completion message appears only if Write returns without throwing.
            try
            {
                engine.Write(job, fileDialog.FileName);

                Utility.MessageBoxShow(UIContent.ExportMessageComplete);
            }
            catch (Exception e)
            {
                LogManager.Log(e);
                ErrorHandler.Instance.HandleException(e);
            }
        }
        #endregion

        // This check is here to try to make sure the file exists and is not locked.
        private void fileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An existing file is opened for ReadWrite with FileShare.None. Any failure, such as a
            // locked or read-only file, shows the exception message and cancels, so the dialog
            // stays open. A file that does not yet exist passes the check. The stream is closed in
            // finally, and errors during the close are ignored.
            FileDialog fileDialog = (FileDialog)sender;
            FileStream fs = null;
            try
            {
                if (File.Exists(fileDialog.FileName))
                {
                    fs = new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                Utility.MessageBoxShow(ex.Message);
                e.Cancel = true;
            }
            finally
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
