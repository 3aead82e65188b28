using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.ImportExport.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.ImportExport
{
    /// <summary>
    /// Provides methods for importing pay items
    /// </summary>
    public class PayItemImport
    {
        /// <summary>
        /// Shared instance; the public constructor still lets callers make their own, and the class
        /// holds no state between calls.
        /// </summary>
        public static readonly PayItemImport Instance = new PayItemImport();

        public PayItemImport()
        {
        }

        /// <summary>
        ///Import new Pay Items into XO
        /// </summary>
        /// <param name="parent"> The parent window of the PayItemImportDialog so that the dialog will be displayed in the right place</param>
        /// <param name="job">Job that the Pay Items will be imported into</param>
        public void ImportPayItems( Form parent, Job job )
        {
            // Stays null when the dialog is cancelled or no format is picked, which ends the
            // import before any file is chosen.
            ImportExportFormat format = null;
            ImportEngine engine;

            using (PayItemImportDialog payItemImportDialog = new PayItemImportDialog(job))
            {
                payItemImportDialog.ShowDialog(parent);

                if(!payItemImportDialog.Success)
                    return;

                if (payItemImportDialog.SelectedFormat != null)
                    format = payItemImportDialog.SelectedFormat;
            }

            if(format == null)
                return;

            // The engine is fetched before EngineType is checked, so a format without an engine
            // type still reaches GetImportEngine but stops here.
            engine = format.GetImportEngine();
            if(format.EngineType == null)
                return;

            string filter = format.FileFilter;

            //open file dialog
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = UIContent.PromptImportFileTitle;
            // The format's own filter comes first and FilterIndex 1 selects it, with an all-files
            // entry as the fallback.
            dlg.Filter = string.Format("{0}|{1} (*.*)|*.*", filter, UIContent.FileDescriptionAllFiles);
            dlg.FilterIndex = 1;

            //show open file dialog
            if(dlg.ShowDialog() != DialogResult.OK)
                return;

            //user did not cancel
            string path = dlg.FileName;

            // Lets the closed file dialog repaint away before the long read and the progress
            // dialog begin.
            Application.DoEvents();

            // The lock name is per job code, so two users can import into different bids at once
            // but not into the same bid.
            string noAgentTask = "Import " + job.Code;

            // Null if the lock was obtained, otherwise the name of the conflicting task
            string conflictingTaskName = BusinessObjectFactory.RequestTaskLock(noAgentTask);
            // Everything after a granted lock runs inside try/finally so every early return below
            // still releases it.
            if (conflictingTaskName == null)
            {
                try
                {
                    ArrayList payItemImportInfoList = this.GetPayItemInfo(path, engine);

                    // An unreadable or empty file has already been reported by StartEngine, so
                    // this returns quietly.
                    if (payItemImportInfoList == null || payItemImportInfoList.Count == 0)
                        return;

                    MergeInfo mergeInfo = this.HandleMergeAppend(job, payItemImportInfoList);

                    // Null means the user cancelled the merge/append choice or the merge itself
                    // failed; nothing is written.
                    if(mergeInfo == null)
                        return;

                    ArrayList modifiedBadUMs = null;
                    // Modified items are written before new ones are imported, and only when a
                    // merge found matches; append leaves this list null.
                    if(mergeInfo.ModifiedPayItemInfo != null && mergeInfo.ModifiedPayItemInfo.Count > 0)
                    {
                        modifiedBadUMs = (ArrayList) BusinessObjectFactory.RequestWork(
                            new Job[] { job }, PayItemFactory.GetFactory(), "ModifyPayItems", true, false,
                            job, mergeInfo.ModifiedPayItemInfo, format.Code); 
                    }

                    // Both calls return the units of measure that had to be added; the two lists
                    // are combined without duplicates so each unit is reported once.
                    ArrayList badUMs = (ArrayList)BusinessObjectFactory.RequestWork(
                        new Job[] { job }, PayItemFactory.GetFactory(), "ImportPayItems", true, false,
                        job, path, format.Code, mergeInfo.NewPayItemInfo);

                    if(badUMs != null)
                    {
                        if(modifiedBadUMs != null)
                        {
                            foreach (string badUM in modifiedBadUMs)
                            {
                                if(badUMs.IndexOf(badUM) < 0)
                                {
                                    badUMs.Add(badUM);
                                }
                            }
                        }

                        Application.DoEvents();
                        ShowBadUMDialog(job, badUMs);
                    }

                    // Per-item error messages are concatenated with no separator, so each message
                    // must carry its own line break.
                    StringBuilder sb = new StringBuilder();
                    foreach (PayItemImportInfo info in payItemImportInfoList)
                    {
                        if(info.mErrorMessage != null)
                        {
                            sb.Append(info.mErrorMessage);
                        }
                    }

                    if(sb.Length > 0)
                    {
                        Utility.MessageBoxShow(sb.ToString(), UIContent.Attention, MessageBoxButtons.OK);
                    }
                }
                finally
                {
                    BusinessObjectFactory.UnlockTask(noAgentTask);
                }
            }
            else
            {
                ErrorHandler.Instance.ShowError(UIContent.PayItemImportErrorOtherUserImporting,
                    string.Format(UIContent.PayItemImportErrorOtherUserImportingDetail, conflictingTaskName));
            }
        }

        /// <summary>
        /// Validates the unit of measures against what's in the database
        /// </summary>
        /// <param name="job">The destination job</param>
        /// <param name="mergeInfo">The merge result</param>
        /// <returns>Bad unit of measures</returns>
        public ArrayList ValidateUMs(Job job, MergeInfo mergeInfo)
        {
            // Each distinct unit is looked up once; ums remembers what has been checked, badUMs
            // only those the job lacks.
            ArrayList badUMs = new ArrayList();
            ArrayList ums = new ArrayList();
            ArrayList payItems = new ArrayList();
            if (mergeInfo.NewPayItemInfo != null)
            {
                payItems.AddRange(mergeInfo.NewPayItemInfo);
            }

            if (mergeInfo.ModifiedPayItemInfo != null)
            {
                payItems.AddRange(mergeInfo.ModifiedPayItemInfo);
            }

            foreach (PayItemImportInfo payItem in payItems)
            {
                // Matching here is case-sensitive, so "EA" and "ea" are looked up separately even
                // though the merge compares units case-insensitively.
                if(ums.IndexOf(payItem.mUnitOfMeasure) < 0)
                {
                    ums.Add(payItem.mUnitOfMeasure);

                    if(UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(job, payItem.mUnitOfMeasure) == null)
                    {
                        badUMs.Add(payItem.mUnitOfMeasure);
                    }
                }
            }

            return badUMs;
        }

        /// <summary>
        /// Pops up a message dialog for bad unit of measure
        /// </summary>
        /// <param name="destinationJob">The destination job</param>
        /// <param name="badUMs">Bad unit of measures</param>
        public void ShowBadUMDialog(Job destinationJob, ArrayList badUMs)
        {
            if(badUMs.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string badUM in badUMs)
                {
                    sb.AppendFormat(UIContent.PayItemImportMessageAddedMissingUnitOfMeasure, badUM, destinationJob.Code)
                        .Append("\n");
                }

                ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.UnitOfMeasureAddedMissing, sb.ToString());
            }
        }

        /// <summary>
        /// Handles merge append feature.
        /// </summary>
        /// <param name="job">Job to merge</param>
        /// <param name="payItemImportInfoList">Imported pay item list</param>
        /// <returns>Merge Info</returns>
        public MergeInfo HandleMergeAppend(Job job, ArrayList payItemImportInfoList)
        {
            ArrayList existingPayItems = job == null ? BusinessObjectFactory.mEmptyArrayList : PayItemFactory.GetFactory().GetPayItems(job, true);
            MergeInfo mergeInfo = null;

            // No existing pay items?
            if (existingPayItems.Count == 0)
            {
                mergeInfo = new MergeInfo();
                mergeInfo.NewPayItemInfo = payItemImportInfoList;
            }
            else
            {
                ArrayList existingPayItemInfoList = new ArrayList();
                foreach (PayItem payItem in existingPayItems)
                {
                    existingPayItemInfoList.Add(new PayItemImportInfo(payItem));
                }

                // Prompt user what to do next
                MergeAppendOptionDialog optionDialog = new MergeAppendOptionDialog(true); // pass in parameter whether or not allow merge
                // The option dialog is shown again until the user accepts the merge results or
                // chooses append.
                bool doneEnough = false;
                while(!doneEnough)
                {
                    optionDialog.ShowDialog();

                    // Cancel or escape hit?
                    if(!optionDialog.Success)
                    {
                        return null;
                    }

                    // Merge selected?
                    if (optionDialog.DoMerge)
                    {
                        // A fresh copy of the existing list is passed because Merge removes
                        // matched entries, so a retried merge starts from the full list.
                        mergeInfo = this.Merge(job, payItemImportInfoList, new ArrayList(existingPayItemInfoList), optionDialog);

                        if (mergeInfo == null)
                        {
                            return null;
                        }

                        doneEnough = this.ShowMergeResults(mergeInfo);
                    }
                    // Append selected
                    else
                    {
                        mergeInfo = new MergeInfo();
                        mergeInfo.NewPayItemInfo = payItemImportInfoList;
                        doneEnough = true;
                    }
                }
            }

            return mergeInfo;
        }

        /// <summary>
        /// Merges import items into existing pay items using merge options
        /// </summary>
        /// <param name="job">Job to merge</param>
        /// <param name="mergeDialog">The dialog that contains the merge info</param>
        /// <returns>MergeInfo - The info created after going through the existing Pay Items.</returns>
        private MergeInfo Merge(Job job, ArrayList payItemImportInfoList, ArrayList existingPayItemInfoList, MergeAppendOptionDialog mergeDialog )
            {
            bool success = false;
            MergeInfo mergeInfo = new MergeInfo();
            mergeInfo.UnchangedPayItemInfo = new ArrayList();
            mergeInfo.NewPayItemInfo = new ArrayList();
            mergeInfo.ModifiedPayItemInfo = new ArrayList();
            mergeInfo.RemovedPayItems = null;
            try
            {
                // Sort existing pay items
                MergeComparer comparer = new MergeComparer();
                comparer.UseLineID = mergeDialog.UseLineID;
                comparer.UsePayItemID = mergeDialog.UsePayItemID;
                comparer.UseDescription = mergeDialog.UseDescription;
                // BinarySearch below needs the list sorted by the same comparer; searching with a
                // different one would miss matches.
                existingPayItemInfoList.Sort(comparer);

                #region For each imported item, categorize into New, Modified, or Unchanged

                foreach (PayItemImportInfo newPayItemInfo in payItemImportInfoList)
                {
                    // Match item with existing item?
                    int index = existingPayItemInfoList.BinarySearch(newPayItemInfo, comparer);

                    // No match?
                    if(index < 0)
                    {
                        // Item is new
                        mergeInfo.NewPayItemInfo.Add(newPayItemInfo);
                    }
                    else
                    {
                        PayItemImportInfo existingPayItemInfo = (PayItemImportInfo) existingPayItemInfoList[index];
                        // Removing the match keeps it from being matched twice and from being
                        // listed as removed.
                        existingPayItemInfoList.RemoveAt(index);

                        // Compare some of the major fields in the pay item
                        if (Math.Abs(existingPayItemInfo.mQuantity - newPayItemInfo.mQuantity) > 0.00001
                            || existingPayItemInfo.mItemCode != newPayItemInfo.mItemCode
                            || existingPayItemInfo.mDescription != newPayItemInfo.mDescription
                            || existingPayItemInfo.mUnitOfMeasure.ToUpper() != newPayItemInfo.mUnitOfMeasure.ToUpper())
                        {
                            // Item has been modified
                            newPayItemInfo.ExistingUID = existingPayItemInfo.ExistingUID;
                            // The existing UID is copied so the modify step updates the existing
                            // pay item instead of creating one.
                            mergeInfo.ModifiedPayItemInfo.Add(newPayItemInfo);
                        }
                        else
                        {
                            // Item unchanged
                            mergeInfo.UnchangedPayItemInfo.Add(newPayItemInfo);
                        }
                    }
                }

                #endregion

                #region Populate remaining existing items list with the items not in the import file

                // All the remaining existing pay items that need to be deleted
                mergeInfo.RemovedPayItems = new PayItem[existingPayItemInfoList.Count];
                for (int mergeIndex = 0; mergeIndex < existingPayItemInfoList.Count; mergeIndex++)
                {
                    // Whatever is still unmatched is absent from the import file and is listed for
                    // removal.
                    mergeInfo.RemovedPayItems[mergeIndex] =
                        PayItemFactory.GetFactory().GetPayItem(job,
                            ((PayItemImportInfo) existingPayItemInfoList[mergeIndex]).ExistingUID);
                }

                #endregion

                success = true;
            }
            catch (Exception ex)
            {
                ErrorHandler.Instance.HandleException(ex);
                success = false;
            }

            // Any exception yields null so the caller cancels the whole import rather than using a
            // partial result.
            if (!success)
            {
                return null;
            }

            return mergeInfo;
        }

        /// <summary>
        /// Shows the merge results
        /// </summary>
        /// <param name="mergeInfo">mergeInfo</param>
        /// <returns>True if the user doesn't have to perform a merge differently</returns>
        private bool ShowMergeResults(MergeInfo mergeInfo)
        {
            ArrayList lines = new ArrayList();
            lines.Add(UIContent.PayItemImportMessageMergeResultsHeader);

            // Modified pay items
            if (mergeInfo.ModifiedPayItemInfo.Count > 0)
            {
                // The header is always added first, so this check always holds and a blank line
                // always separates sections.
                if (lines.Count > 0)
                    lines.Add("");

                // Header
                lines.Add(UIContent.PayItemImportMessageMergeResultsModifiedPayItems);

                // Info
                foreach (PayItemImportInfo info in mergeInfo.ModifiedPayItemInfo)
                {
                    lines.Add("  " + info.mLineNumber + "  " + info.mItemCode + "  " + info.mDescription);
                }
            }

            // New pay items
            if (mergeInfo.NewPayItemInfo.Count > 0)
            {
                // Spacer
                if (lines.Count > 0)
                    lines.Add("");

                // Header
                lines.Add(UIContent.PayItemImportMessageMergeResultsNewPayItems);

                // Info
                foreach (PayItemImportInfo info in mergeInfo.NewPayItemInfo)
                {
                    lines.Add("  " + info.mLineNumber + "  " + info.mItemCode + "  " + info.mDescription);
                }
            }

            // Removed pay items
            if (mergeInfo.RemovedPayItems.Length > 0)
            {
                // Spacer
                if (lines.Count > 0)
                    lines.Add("");

                // Header
                lines.Add(UIContent.PayItemImportMessageMergeResultsRemovedPayItems);

                // Info
                foreach (PayItem payItem in mergeInfo.RemovedPayItems)
                {
                    lines.Add("  " + payItem.LineID + "  " + payItem.PayItemID + "  " + payItem.Description);
                }
            }

            // Unchanged pay items
            if (mergeInfo.UnchangedPayItemInfo.Count > 0)
            {
                // Spacer
                if (lines.Count > 0)
                    lines.Add("");

                // Header
                lines.Add(UIContent.PayItemImportMessageMergeResultsUnchangedPayItems);

                // Info
                foreach (PayItemImportInfo info in mergeInfo.UnchangedPayItemInfo)
                {
                    lines.Add("  " + info.mLineNumber + "  " + info.mItemCode + "  " + info.mDescription);
                }
            }

            // Show message
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                sb.Append(line).Append("\r\n");
            }

            MergeResultsDialog mergeDialog = new MergeResultsDialog();
            mergeDialog.Message = sb.ToString();
            mergeDialog.ShowDialog();

            // False sends the user back to the option dialog to choose different merge settings.
            return mergeDialog.Success;
        }

        /// <summary>
        /// Reads the import file and returns the info in an ArrayList.
        /// </summary>
        /// <param name="importPath">path of import file</param>
        /// <returns>ArrayList - list of PayItemImportInfo objects</returns>
        public ArrayList GetPayItemInfo( string importPath, ImportEngine engine )
        {
            //make a copy to not lock original file
            using (TempStorage TS = new TempStorage())
            {
                // The engine reads a copy in temp storage so the user's file is not held open; the
                // copy is overwritten if present.
                string savedFile = TS.GetTempPath() + Path.GetFileName(importPath);
                File.Copy(importPath, savedFile, true);
                // Clears read-only and other attributes copied with the file so the temp copy can
                // be opened and later removed.
                File.SetAttributes(savedFile, FileAttributes.Normal);

                ArrayList payItemImportInfoList = StartEngine(engine, importPath, savedFile);
                
                // Both failure and an empty file come back as null so callers need only one check.
                if(payItemImportInfoList == null || payItemImportInfoList.Count <= 0)
                    return null;

                return payItemImportInfoList;
            }
        }

        /// <summary>
        /// Reads every record from the engine into PayItemImportInfo objects; returns null after
        /// reporting any read failure.
        /// </summary>
        private ArrayList StartEngine(ImportEngine engine, string origFile, string savedFile)
        {
            ArrayList payItemImportInfoList = new ArrayList();

            try
            {
                engine.Open(savedFile);

                // When the engine cannot tell its record count, 50 steps are used so the progress
                // bar still moves.
                ProgressBarDialog.Instance.Init(engine.Count > 0 ? engine.Count : 50, UIContent.PayItemImportProgressTitle);
                try
                {
                    while(engine.Next())
                    {
                        ProgressBarDialog.Instance.Step(engine.ItemCode);
                        payItemImportInfoList.Add(engine.GetPayItemImportInfo());
                    }
                }
                finally
                {
                    // The progress dialog is closed even when a record fails, before the error
                    // message appears.
                    ProgressBarDialog.Instance.WorkCompleted();
                }
            }
            catch (Exception ex)
            {
                ShowFailedFileMessage(origFile, ex);
                payItemImportInfoList = null;

                LogManager.Log(ex);
            }
            finally
            {
                // Close runs on success and failure alike so the temp copy is released before
                // TempStorage is disposed.
                if (engine != null) engine.Close();
            }

            return payItemImportInfoList;
        }

        /// <summary>
        /// Abstracted because this is a very common error message
        /// </summary>
        public static void ShowFailedFileMessage(string path, Exception ex)
        {
            string supportPhoneNumber = AppConfiguration.SupportPhoneNumber;
            string message1 = string.Format(UIContent.ErrorBoxMessage, supportPhoneNumber);
            string message2 = string.Format(UIContent.PayItemImportErrorReadingFile, path)
                + Environment.NewLine + Environment.NewLine + ex.Message;
            ErrorHandler.Instance.ShowError(null, message1, message2);
        }

        /// <summary>
        /// Holds information about the result of a merge
        /// </summary>
        public class MergeInfo
        {
            public ArrayList UnchangedPayItemInfo;
            public ArrayList NewPayItemInfo;
            public ArrayList ModifiedPayItemInfo;
            public PayItem[] RemovedPayItems;
        }

        /// <summary>
        /// This class provides the comparison logic to arrange our array list in whatever order we
        /// need it in.
        /// </summary>
        private class MergeComparer : IComparer
        {
            public bool UseLineID;
            public bool UsePayItemID; 
            public bool UseDescription;

            /// <summary>
            /// Compares two pay item import infos.
            /// </summary>
            /// <param name="o1">the first object</param>
            /// <param name="o2">the second object</param>
            /// <returns>a value indicating which object is larger and which is smaller Less
            /// than 0 - The first is less than the second 0 - The first is equals to the
            /// second. Greater than 0 - The first is greater than the second</returns>
            public int Compare(object o1, object o2)
            {
                PayItemImportInfo pii1 = (PayItemImportInfo) o1;
                PayItemImportInfo pii2 = (PayItemImportInfo) o2;

                int ret = 0;

                // Compare by line numbers first (upper case)
                if (this.UseLineID)
                {
                    // Null is treated as empty and text is upper-cased so matching ignores case,
                    // for example "a1" matches "A1".
                    string lineNumber1 = (pii1.mLineNumber == null) ? "" : pii1.mLineNumber.ToUpper();
                    string lineNumber2 = (pii2.mLineNumber == null) ? "" : pii2.mLineNumber.ToUpper();
                    ret = lineNumber1.CompareTo(lineNumber2);
                }

                // if Line IDs were the same, compare by Item Code next (upper case)
                if (ret == 0 && this.UsePayItemID)
                {
                    string itemCode1 = (pii1.mItemCode == null) ? "" : pii1.mItemCode.ToUpper();
                    string itemCode2 = (pii2.mItemCode == null) ? "" : pii2.mItemCode.ToUpper();
                    ret = itemCode1.CompareTo(itemCode2);
                }

                // if Item Code was the same, compare by Description next (upper case)
                if (ret == 0 && this.UseDescription)
                {
                    string description1 = (pii1.mDescription == null) ? "" : pii1.mDescription.ToUpper();
                    string description2 = (pii2.mDescription == null) ? "" : pii2.mDescription.ToUpper();
                    ret = description1.CompareTo(description2);
                }

                return ret;
            }
        }
    }
}
