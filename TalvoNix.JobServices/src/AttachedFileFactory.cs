#define TRACE
#define DEBUG
using System;
using System.Collections;
using Microsoft.Win32;
using System.IO;


using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// The AttachedFileFactory for the AttachedFile Business Object.
    /// </summary>
    public class AttachedFileFactory : BusinessObjectFactory
    {
        /// <summary>
        /// Single shared instance; Initialize must run before GetFactory returns a usable factory.
        /// </summary>
        private static readonly AttachedFileFactory mInstance = new AttachedFileFactory();

        #region Command Defs
        /// <summary>
        /// Default Get Batch Command
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            /// <summary>
            /// Instantiates a get business object command.
            /// </summary>
            public GetCommand()
            {
            }
        }

        /// <summary>
        /// Create Business Object Command
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;

            /// <summary>
            /// Instantiates a create business object command.
            /// </summary>
            /// <param name="job">the job the business object will be bound to.</param>
            public CreateCommand(Job job)
            {
                mJob = job;
            }

            /// <summary>
            /// Returns the job of the BusinessObject that will be created by the command.
            /// </summary>
            /// <returns>a <see cref="T:TalvoNix.JobServices.Job" /></returns>
            /// <remarks>Ensure that the Batch is in effect before calling this method.</remarks>
            protected Job GetJob()
            {
                return mJob;
            }

            /// <summary>
            /// Creates a new instance of the item.
            /// </summary>
            /// <param name="factory"></param>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AttachedFile(mJob, (AttachedFileFactory)factory);
            }
        }
        #endregion

        /// <summary>
        /// Prepares for use of the AttachmentFactory.
        /// </summary>
        /// <remarks>Once this method is called, then the <see cref="M:TalvoNix.JobServices.AttachedFileFactory.GetFactory" /> method can be called. <b>Used by the <see cref="!:JobServices" /> framework.</b></remarks>
        public static void Initialize()
        {
            mInstance.Init(new AttachedFile(), "AttachedFiles");
        }

        /// <summary>
        /// <b>Implementation Note</b> - Overridden bt subclasses.
        /// </summary>
        /// <returns><b>Implementation Note</b> - Overridden by subclasses.</returns>
        public override Type GetRegisterDialogType()
        {
            // Attached files have no register dialog of their own.
            return null;
        }


        #region constructors
        /// <summary>
        /// Private so that the shared instance is the only one built this way; subclasses use the
        /// protected constructor.
        /// </summary>
        private AttachedFileFactory()
        {
        }

        /// <summary>
        /// Instantiates a AttachedFileFactory.
        /// </summary>
        /// <param name="prototype">the prototypical object</param>
        /// <param name="tableName">associated table</param>
        /// <remarks>If you use this constructor, then only the <see cref="M:TalvoNix.JobServices.BusinessObjectFactory.Schedule(TalvoNix.JobServices.BusinessObjectFactory.BatchSubmissionCommand,System.Boolean,System.Object)" /> method should be called
        /// (<see cref="M:TalvoNix.JobServices.BusinessObjectFactory.CreateBusinessObject(TalvoNix.JobServices.Job,TalvoNix.JobServices.BusinessObjectFactory.CreateBusinessObjectCommand,TalvoNix.JobServices.BusinessObjectFactory.GetBusinessObjectCommand)" /> and <see cref="M:TalvoNix.JobServices.BusinessObjectFactory.Cancel(System.Collections.ArrayList)" /> may not be used). If you wish to call
        /// these methods, you must call the <see cref="M:TalvoNix.JobServices.BusinessObjectFactory.Init(TalvoNix.JobServices.BusinessObject,System.String)" /> in a subclass of this
        /// factory and define two such methods in the factory that call the base's.  This is the only way the
        /// BusinessObject base can determine the difference between create and get commands for use in optimizing
        /// the call.</remarks>
        protected AttachedFileFactory(AttachedFile prototype, string tableName)
        {
            Init(prototype, tableName);
        }

        #endregion

        #region pump and dump

        /// <summary>
        /// Returns an instance of the factory. You will need to cast it to an AttachedFileFactory in Calling Code.
        /// Used by the <see cref="!:JobServices" /> framework.
        /// </summary>
        /// <returns></returns>
        public static AttachedFileFactory GetFactory()
        {
            return mInstance;
        }

        #endregion


        #region create and get business objects

        /// <summary>
        /// Creates a default instance of the AttachedFile Business object and returns it.  <b>Used internally by the factory framework.</b>
        /// </summary>
        /// <param name="job"></param>
        /// <returns>a BusinessObject</returns>
        /// <remarks>Ensure that the appropriate <see cref="M:TalvoNix.JobServices.BusinessObjectFactory.BeginBatchOperation(TalvoNix.JobServices.Job)" /> and <see cref="M:TalvoNix.JobServices.BusinessObjectFactory.EndBatchOperation(TalvoNix.JobServices.Job)" /> has been called prior to
        /// calling this method.</remarks>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return CreateAttachedFile(job);
        }


        /// <summary>
        /// This method creates a new AttachedFile business object.  Must be called within the scope of a Batch Instruction.
        /// </summary>
        /// <param name="job">the Job the object will be bound to</param>
        /// <returns>a <see cref="T:TalvoNix.JobServices.AttachedFile" /></returns>
        public AttachedFile CreateAttachedFile(Job job)
        {
            return (AttachedFile)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
        }

        /// <summary>
        /// Creates an existing business obejcts. This method is called internally by the
        /// factory infrastructure and should not be called by any external clients.
        /// </summary>
        /// <param name="job">The job to whom the object should be bound</param>
        /// <param name="columnValues">a hashtable describing the property that identifies the object.</param>
        /// <returns>a TalvoNix.JobServices.AttachedFile</returns>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new AttachedFile(job, columnValues, this);
        }

        #endregion


        #region re-using existing attached file that shares the same file name

        /// <summary>
        /// Matches by file name first and then narrows the results. In job-folder mode only copies
        /// stored in the job are kept; otherwise the directory must match the original path's
        /// directory exactly, as a case-sensitive string comparison.
        /// </summary>
        public ArrayList GetAttachedFiles(Job job, FileReference originalPath, bool useJobFolder)
        {
            string fileName = originalPath.FileName;
            string directory = useJobFolder ? null : Path.GetDirectoryName(originalPath.PhysicalPath);
            ArrayList result = new ArrayList();

            foreach (AttachedFile file in GetBusinessObjects(job, "FileName", fileName))
            {
                if (useJobFolder)
                {
                    if (file.IsStoredInJob)
                    {
                        result.Add(file);
                    }
                }
                else if (file.Directory == directory)
                {
                    result.Add(file);
                }
            }

            return result;
        }

        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            ArrayList sourceList = source as ArrayList;

            // Attached files, whether given alone or as a list led by one, may only be copied.
            // Only the first list item is checked here.
            if (source is AttachedFile)
            {
                return InsertActionFlags.Copy;
            }
            else if (sourceList != null && sourceList.Count > 0 && sourceList[0] is AttachedFile)
            {
                return InsertActionFlags.Copy;
            }

            if (sourceList != null && sourceList.Count > 0 && sourceList[0] != null)
            {
                // Diagnostic output only, listing the type of any other source before the base
                // rules decide.
                Console.WriteLine("sourceObjects[0] is " + sourceList[0].GetType().ToString());
            }
            return base.GetAllowedInsertAction(job, source, dest);
        }

        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            return base.InsertBusinessObjects(job, parentObjects, objects, action, userResponses);
        }

        protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            // Rejects the whole insert if any item is not an AttachedFile; an empty list passes.
            foreach (object o in objects)
            {
                if (!(o is AttachedFile))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an existing or new attachment record for the file, or null if the user cancels
        /// or the copy fails. It shows dialogs, so it must run on the UI thread and never on the
        /// business object thread.
        /// </summary>
        internal AttachedFile GetOrCreateAttachedFile(Job job, FileReference originalPath, bool useJobFolder)
        {
            if (BusinessObjectFactory.IsBusinessObjectThread)
            {
                throw new ApplicationException("Attempt to call AttachmentFileFactory.GetOrCreateAttachedFile() from Business Object Thread");
            }

            AttachedFile result = null;
            bool isReady = false;

            if (!useJobFolder)
            {
                // When linking in place, nothing is copied; the first record with the same name
                // and directory is reused, even if several match.
                ArrayList attachedFiles = GetAttachedFiles(job, originalPath, false);
                if (attachedFiles.Count > 0)
                {
                    result = (AttachedFile)attachedFiles[0];
                }
                else
                {
                    result = CreateAttachedFile(job, originalPath, false);
                }
                isReady = true;
            }
            else
            {
                string fileName = originalPath.FileName;
                // Clashes are checked against the target path inside the job's attachments folder,
                // not against the source path.
                JobAttachmentsFolder attachmentFolder = AttachmentFactory.GetFactory().GetAttachmentsPath(job);
                FileReference path = attachmentFolder.GetFileAttachment(fileName);
                ArrayList attachedFiles = GetAttachedFiles(job, path, true);
                if (attachedFiles.Count > 0)
                {
                    string newFileName = fileName;

                    // Keeps asking until the user picks a name that is free, chooses to reuse the
                    // existing record, or cancels.
                    while (!isReady)
                    {
                        AttachmentExistsDecisionForm findform = new AttachmentExistsDecisionForm(newFileName);
                        findform.NewFileName = newFileName;

                        if (findform.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // The existing record is the default result; choosing to overwrite
                            // keeps it and only copies the file over the existing one.
                            result = (AttachedFile)attachedFiles[0];
                            if (findform.UseExisting)
                            {
                                isReady = true;
                            }
                            else
                            {
                                // rename, if we have been provided with a different name, then
                                // retrieve
                                if (findform.Rename)
                                {
                                    FileReference renamed = attachmentFolder.GetFileAttachment(findform.NewFileName);
                                    // A new name that also clashes re-opens the dialog with that
                                    // name filled in.
                                    if (GetAttachedFiles(job, renamed, true).Count > 0)
                                    {
                                        UserInterface.Utility.MessageBoxShow(UIContent.AttachedFileFactoryErrorFileNameInUse);
                                        newFileName = findform.NewFileName;
                                        continue; // try again
                                    }
                                    else
                                    {
                                        // Clearing the result makes a fresh record get created
                                        // after the copy to the renamed path.
                                        result = null; // now new
                                        path = renamed;
                                    }
                                }

                                try
                                {
                                    // CopyFile has already told the user about the failure, so the
                                    // loop ends with a null result and no second prompt.
                                    if (!CopyFile(originalPath, path))
                                    {
                                        isReady = false;
                                        break;
                                    }
                                    if (result == null)
                                    {
                                        result = CreateAttachedFile(job, path, true);
                                    }
                                    isReady = true;
                                }
                                catch (Exception e)
                                {
                                    UserInterface.Utility.MessageBoxShow(e.Message);
                                    LogManager.Log(e);
                                    // The loop goes round again, so the user is asked once more
                                    // after an error.
                                    isReady = false;
                                }
                            }
                        }
                        else
                        {
                            // cancel or something else has happened.
                            break;
                        }
                    }
                }
                else
                {
                    if (CopyFile(originalPath, path))
                    {
                        result = CreateAttachedFile(job, path, true);
                        isReady = true;
                    }
                    else
                    {
                        // With no clash, a failed copy leaves no record behind.
                        return null;
                    }
                }
            }
            return isReady ? result : null;
        }



        #endregion

        #region preference attachments
        /// <summary>
        /// Creates a new instance of an AttachedFile business object.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="fullPath">the full path to the object</param>
        /// <param name="useJobFolder"></param>
        /// <returns>a <see cref="T:TalvoNix.JobServices.AttachedFile" /></returns>
        public AttachedFile CreateAttachedFile(Job job, FileReference fullPath, bool useJobFolder)
        {
            // Registry lookups and file checks run here on the calling thread; only the record
            // creation is handed to the business object thread through RequestWork.
            if (BusinessObjectFactory.IsBusinessObjectThread)
            {
                throw new ApplicationException("Attempt to call AttachmentFileFactory.CreateAttachedFile() from Business Object Thread");
            }

            string path = string.Empty;
            string fileName = string.Empty;
            // Job-folder files are given the literal directory "Job Folder" and not a physical
            // path.
            string directory = (useJobFolder ? "Job Folder" : string.Empty);
            string fileType = string.Empty;
            int fileSize = 0;

            // A missing file still gets a record, but with empty path, name, and type, and a size
            // of zero.
            if (fullPath.Exists)
            {
                path = fullPath.DisplayPath;
                fileName = fullPath.FileName;

                if (!useJobFolder)
                    directory = Path.GetDirectoryName(fullPath.PhysicalPath);
                // The size is capped to fit an int column; for example, a 3 GB file is stored as
                // 2147483647.
                fileSize = (int)Math.Min(fullPath.FileSize, int.MaxValue);
                string description = null;
                string extension = Path.GetExtension(fullPath.FileName);
                if (extension == null || extension.Length == 0)
                    description = "File";
                else
                {
                    RegistryKey key = Registry.ClassesRoot;
                    // Looks up the file type the same way Windows does: the extension key gives a
                    // handler name, and that handler's default value is the display text.
                    string handler = key.OpenSubKey(extension)?.GetValue(string.Empty) as string;
                    if (handler != null)
                        description = key.OpenSubKey(handler)?.GetValue(string.Empty) as string;
                    if (description == null || description.Trim().Length == 0)
                        description = extension.ToUpper() + " File";
                }
                fileType = description;
            }

            // The object array must match the order of the CreateAttachedFileWork parameters,
            // because the method is invoked by name.
            return (AttachedFile)RequestWork(new Job[] { job }, this, "CreateAttachedFileWork", true, false, new object[] { job, path, fileName, directory, fileType, fileSize, useJobFolder });
        }

        private AttachedFile CreateAttachedFileWork(Job job, string path, string fileName, string directory, string fileType, int fileSize, bool isStoredInJob)
        {
            // The batch must surround CreateAttachedFile(job), which may only be called within a
            // batch.
            BeginBatchOperation(job);

            AttachedFile attachment = CreateAttachedFile(job);
            attachment.FileName = fileName;
            attachment.IsStoredInJob = isStoredInJob;
            attachment.Directory = directory;
            attachment.FileSize = fileSize;
            attachment.FileType = fileType;

            EndBatchOperation(job);

            return attachment;
        }



        /// <summary>
        /// Failures are reported to the user and logged here, so callers only need the true or
        /// false result.
        /// </summary>
        private static bool CopyFile(FileReference oldFile, FileReference newFile)
        {
            bool result = false;

            try
            {
                oldFile.CopyTo(newFile);
                result = true;
            }
            catch (Exception e)
            {
                UserInterface.Utility.MessageBoxShow(e.Message);
                LogManager.Log(e);
            }

            return result;
        }



        /// <summary>
        /// Copies only the immediate subfolders of source, one level deep, and their files into
        /// destination, overwriting files of the same name. Files directly in source are skipped,
        /// and a missing source does nothing.
        /// </summary>
        public static void CopyAttachments(string source, string destination)
        {
            if (Directory.Exists(source))
            {
                if (!destination.EndsWith(@"\"))
                {
                    destination += @"\";
                }
                string[] subDirectories = Directory.GetDirectories(source);
                ProgressBarDialog.Instance.Init(subDirectories.Length, UIContent.AttachedFileFactoryProgressMovingTitle);
                try
                {
                    foreach (string sourceSubdirectory in subDirectories)
                    {
                        ProgressBarDialog.Instance.Step(sourceSubdirectory);
                        string destinationDirectory = destination + sourceSubdirectory.Substring(sourceSubdirectory.LastIndexOf(@"\") + 1);
                        if (!destinationDirectory.EndsWith(@"\"))
                        {
                            destinationDirectory += @"\";
                        }
                        if (!Directory.Exists(destinationDirectory))
                        {
                            Directory.CreateDirectory(destinationDirectory);
                        }
                        string[] files = Directory.GetFiles(sourceSubdirectory);

                        // Resets the shared progress dialog for each subfolder. The inner
                        // WorkCompleted closes this stage and the outer one closes the whole run.
                        ProgressBarDialog.Instance.Init(files.Length, "");

                        try
                        {
                            foreach (string fileName in files)
                            {
                                ProgressBarDialog.Instance.Step(Path.GetFileName(fileName));
                                File.Copy(fileName, destinationDirectory + Path.GetFileName(fileName), true);
                            }
                        }
                        finally
                        {
                            ProgressBarDialog.Instance.WorkCompleted();
                        }
                    }
                }
                finally
                {
                    ProgressBarDialog.Instance.WorkCompleted();
                }
            }
        }
        #endregion

    }
}
