/*
 * Manages Attachment records, each linking an attached file to one business object in a job,
 * through a singleton factory that Initialize binds to the "Attachments" table.
 * ProcessNewAttachments runs on the UI side: it picks files, asks for a description, registers
 * each file through AttachedFileFactory, and passes the linking to CreateAttachments through
 * RequestWork, which runs it on the business object thread inside a batch operation. After a job
 * loads, PostJobLoaded reconnects each attachment to its target object and deletes any whose
 * target is gone; HandleJobClosing drops those links. DeleteAttachments confirms with the user,
 * removes files stored in the job folder, then requests deletion of the records, while
 * CheckNeedToCopy and CopyFiles handle relocating the attachments root folder.
 */
using System;
using System.Linq;
using System.Collections;
using System.IO;

using System.Windows.Forms;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix.ActiveDirectoryServices;

using TalvoNix.DataAccess;

using TalvoNix.UserInterface;

using TalvoNix.JobServices.GUI;

using TalvoNix.UtilityServices.Configuration;
using DevExpress.XtraBars;
using TalvoNix.CommonStrings;

namespace TalvoNix.JobServices
{
	public class AttachmentFactory : BusinessObjectFactory
    {
        /// <summary>
        /// Must run before the singleton is used, because the instance is built by the
        /// parameterless constructor and gets its Attachment prototype and table name only here.
        /// </summary>
        public static void Initialize()
		{
			mInstance.Init(new Attachment(), "Attachments"); 
		}
	
        /// <summary>
        /// Shared instance returned by GetFactory; it stays unbound until Initialize calls Init on
        /// it.
        /// </summary>
        private static readonly AttachmentFactory mInstance = new AttachmentFactory();

        public override Type GetRegisterDialogType()
        {
            return typeof(AttachmentRegisterDialog);
        }

        private AttachmentFactory() {}

        /// <summary>
        /// Lets a subclass bind itself to its own prototype and table at construction, instead of
        /// through Initialize.
        /// </summary>
        protected AttachmentFactory(Attachment prototype, string tableName)
        {
            Init(prototype, tableName);
        }

        public static AttachmentFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// The default object is a bare attachment from CreateAttachment(job), with no attached
        /// file and no target object set.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return CreateAttachment(job);
        }

        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
        {
            return new AttachmentFactoryActionConsumer(this);
        }

        /// <summary>
        /// Target resolution per attachment: with no Factory record for FactoryUID, the job's own
        /// factory is searched by BusinessObjectUID; with a factory whose table differs from the
        /// job table, the registered factory for that table is searched; with a factory for the job
        /// table itself, subObjectFactory stays null and the job becomes the target.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            foreach( Attachment attachment in GetBusinessObjects(job) )
            {
                Factory subFactory = FactoryFactory.GetFactory().GetFactory(job, attachment.FactoryUID);
                BusinessObjectFactory subObjectFactory = null;
                if( subFactory == null )
                {
                    subObjectFactory = job.Factory;
                }
                else if( subFactory.TableName != JobFactory.GetFactory().TableName )
                {
                    subObjectFactory = BusinessObjectManager.Instance.GetFactory(subFactory.TableName);
                }
                BusinessObject anBusinessObj = subObjectFactory != null? subObjectFactory.GetBusinessObject(job, attachment.BusinessObjectUID): job;
                // An attachment whose target UID is not found in the resolved factory is deleted,
                // so no attachment is left pointing at a missing object.
                if( anBusinessObj != null )
                {
                    attachment.SetBusinessObject(anBusinessObj);
                }
                else
                {
                    attachment.Delete();
                }
            }

        }

        /// <summary>
        /// Links are cleared on every attachment before the base class closes the job.
        /// </summary>
        public override void HandleJobClosing(Job job)
        {
            foreach( Attachment attachment in GetBusinessObjects(job) )
            {
                attachment.ClearBusinessObject();
            }
            base.HandleJobClosing(job);
        }

        /// <summary>
        /// Carries no column criteria of its own and is passed to CreateBusinessObject together
        /// with a CreateCommand.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand()
            {
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            public CreateCommand(Job job)
            {
                mJob = job;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            /// <summary>
            /// Builds the new attachment for the job captured in the constructor, casting the
            /// supplied factory to AttachmentFactory.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new Attachment(mJob, (AttachmentFactory) factory);
            }
        }
		
        public Attachment CreateAttachment(Job job)
        {
            return (Attachment) CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new Attachment(job, columnValues, this);
        }

        /// <summary>
        /// Attachments are never accepted as a paste or drop target: every source and destination
        /// gives None.
        /// </summary>
        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            return InsertActionFlags.None;
        }

        /// <summary>
        /// Returns null, after logging, when the root folder is unavailable, does not exist, or the
        /// job folder cannot be created; otherwise the job's folder, created if needed.
        /// </summary>
        public JobAttachmentsFolder GetAttachmentsPath(Job job)
        {
            AttachmentsRootFolder attachmentsRootFolder = BusinessObjectFactory.GetAttachmentsPath();
            if( attachmentsRootFolder == null )
            {
				LogManager.Log(Level.Error, "GetAttachmentsPath: returned null");
				return null;
            }
            if( !attachmentsRootFolder.Exists )
            {
                LogManager.Log(Level.Error, "GetAttachmentsPath: Directory.Exists returned false for " + attachmentsRootFolder);
                return null;
            }
            // The job folder is chosen from the job code and whether the job is temporary.
            JobAttachmentsFolder jobAttachmentsFolder = attachmentsRootFolder.GetJobAttachmentsFolder(job.Code, job.IsTempJob);
            try
            {
                jobAttachmentsFolder.CreateIfNotExists();
            }
            catch( Exception e )
            {
                LogManager.Log(e);
				// Dialogs appear only when user interaction is allowed; in either case the error
				// is logged and null is returned.
				if( UIHelper.IsUserInteractionAllowed )
				{
					// The message is lowercased so the check is case-insensitive; for example
					// "Logon Error: ... Bad Password" contains both phrases and gets the
					// authentication prompt rather than the generic error.
					string msg = e.Message.ToLower();
					if( msg.IndexOf("logon error") >= 0 && msg.IndexOf("bad password") >= 0 )
					{
						Utility.MessageBoxShow(UIContent.AttachmentFactoryErrorAuthenticationRequired);
					}
					else
					{
						ErrorHandler.Instance.ShowError(
							UIContent.Error, 
							string.Format(UIContent.AttachmentFactoryErrorCreatingFolder, jobAttachmentsFolder),
							e.Message + "\n" +  e.StackTrace);
					}
				}
                return null;
            }
            return jobAttachmentsFolder;
        }

        /// <summary>
        /// Returns null when objects is null or empty or the description form is cancelled, an
        /// empty list when the file dialog is cancelled, and otherwise the attachments that
        /// CreateAttachments reports for each chosen file.
        /// </summary>
        public ArrayList ProcessNewAttachments(Job job, BusinessObject[] objects)
        {
            if ( objects == null || objects.Length == 0 ) return null;
			if ( job is BidMaster && objects[0] is Job ) job = (Job) objects[0];	// split jobs always attach to tjob

            OpenFileDialog fileDlg = new OpenFileDialog();
            fileDlg.Multiselect = true;

            ArrayList attachments = new ArrayList();

            if ( fileDlg.ShowDialog() == DialogResult.OK )
            {
                if( fileDlg.FileNames != null && fileDlg.FileNames.Length > 0)
                {
					// The job-folder option is offered only when attachments are enabled and the
					// job folder can be resolved or created; that call may itself show an error
					// dialog.
					bool bJobAttachmentsAllowed = GetAttachmentsEnabled();
					if( bJobAttachmentsAllowed )
					{
						bJobAttachmentsAllowed = GetAttachmentsPath(job) != null;
					}
					// The file name is prefilled only when exactly one file was chosen; for
					// several files the form gets null.
					NewAttachmentForm newAttachmentForm = new NewAttachmentForm(
						fileDlg.FileNames.Length > 1 ? null : Path.GetFileName(fileDlg.FileNames[0]),
						bJobAttachmentsAllowed);
					if ( newAttachmentForm.ShowDialog() != DialogResult.OK ) return null;

                    string description = newAttachmentForm.Description;
                    bool bJobFolder = newAttachmentForm.JobFolder;

                    string userName = DirectoryEntryInfo.CurrentUserNameForDisplay;

                    // The description, job-folder choice and user name taken once above apply to
                    // every chosen file.
                    foreach( string strPath in fileDlg.FileNames )
                    {
                        // Paths that no longer exist when the loop reaches them are skipped
                        // without a message.
                        if( File.Exists(strPath) )
                        {
                            AttachedFile attachedFile = AttachedFileFactory.GetFactory().GetOrCreateAttachedFile(job, new FileReferenceLocalPath(strPath), bJobFolder);
                            if( attachedFile != null )
                            {
								// Each file gets a fresh list of the selected objects to pass to
								// the worker call.
								ArrayList list = new ArrayList(objects);
                                // Arguments after the flags match CreateAttachments' parameters in
                                // order; every selected object is recorded under the table name of
                                // the first one.
                                attachments.AddRange((ArrayList) RequestWork(new Job[]{ job }, this, "CreateAttachments", true, false,
                                    job,
                                    attachedFile.UID,
                                    objects[0].Factory.TableName, list,
                                    description,
                                    userName));
                            }
                        }
                    }
				}
			}
			return attachments;
        }


        internal ArrayList CreateAttachments(Job job, Guid attachedFileUID, string factoryTableName, ArrayList businessObjects,
            string description, string userName)
        {
            // Attachment creation must run on the business object thread, so calls from any other
            // thread throw before any record is touched.
            if( !IsBusinessObjectThread )
            {
                throw new ApplicationException("Attempt to call AttachmentFactory.CreateAttachments() from the thread other than Business Object Thread");
            }
            AttachedFile attachedFile = (AttachedFile) AttachedFileFactory.GetFactory().GetBusinessObject(job, attachedFileUID);

            // need to begin batch operation here to deal with concurrency checking
            BeginBatchOperation(job);

            ArrayList createdAttachments = new ArrayList();

            foreach( BusinessObject businessObject in businessObjects )
            {
                // Existing attachments for the file are queried again for each object, so an
                // object already linked to the file gets no second record; for example with the
                // file already on A, selecting A and B creates only B's attachment.
                ArrayList alreadyAttachmentsForFile = GetBusinessObjects(job, "AttachedFileUID", attachedFileUID);
                bool bFound = false;
                foreach( Attachment eachAttachment in alreadyAttachmentsForFile )
                {
                    Guid businessObjectUID = eachAttachment.BusinessObjectUID;
                    if( businessObjectUID.Equals(businessObject.UID) )
                    {
                        bFound = true;
                        break;
                    }
                }
                if( !bFound )
                {
                    // Only newly created attachments go into the returned list, so it can be
                    // shorter than businessObjects or empty.
                    createdAttachments.Add(CreateAttachment(job, attachedFileUID, factoryTableName, businessObject, description, userName));
                }                
            }
            EndBatchOperation(job);
            return createdAttachments;
        }

        internal Attachment CreateAttachment(Job job, Guid attachedFileUID, string factoryTableName, BusinessObject businessObject,
            string description, string userName)
        {
            // The record is created first and then filled; the factory UID is looked up by table
            // name and becomes Guid.Empty when no factory matches.
            Attachment attachment = (Attachment) CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
            attachment.AttachedFileUID = attachedFileUID;
            Factory factory = FactoryFactory.GetFactory().GetFactory(job, factoryTableName);
            attachment.FactoryUID = factory == null? Guid.Empty: factory.UID;
            attachment.SetBusinessObject(businessObject);
            attachment.AttachedBy = userName;
            attachment.Description = description;

            return attachment;
        }

        /// <summary>
        /// A file shared by several selected attachments is opened once, tracked by its UID; a
        /// missing file shows a message and the loop moves on, while an error opening it is only
        /// logged.
        /// </summary>
        public void OpenAttachments(Job job, ArrayList attachments)
        {
            ArrayList openedAlready = new ArrayList();
            foreach( Attachment attachment in attachments )
            {
                AttachedFile attachedFile = attachment.AttachedFile;
                if( attachedFile != null && openedAlready.IndexOf(attachedFile.UID) < 0 )
                {
                    openedAlready.Add(attachedFile.UID);

                    FileReference file = attachedFile.GetValidPath();
                    if( file != null )
                    {
                        if( !file.Exists )
                        {
                            Utility.MessageBoxShow(
                                string.Format(UIContent.AttachmentFactoryErrorFileNotFound, file.FileName));
							continue;
                        }

                        try
                        {
							file.Open();
                        }
                        catch (Exception e)
                        {
							LogManager.Log(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null or empty list; otherwise every item must pass VerifyCanBeDeleted
        /// before the user is asked or anything is removed.
        /// </summary>
        internal void DeleteAttachments(Job job, ArrayList businessObjects)
        {
            if (businessObjects != null && businessObjects.Count > 0)
            {
                Cursor prevCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    foreach (BusinessObject attachment in businessObjects)
                    {
                        attachment.VerifyCanBeDeleted();
                    }
                    bool bDelete = false;
                    // Any saved response for this prompt counts as consent and skips the dialog.
                    bool[] options = UserPreferences.GetUserResponse("ConfirmDeleteAttachments");
                    Attachment attachmentAny = null; //for use in getting Factory info for the confirm prompt
                    if (options != null && options.Length > 0)
                    {
                        bDelete = true;
                    }
                    else
                    {
                        string prompt = null;
                        // The prompt names the factory of the first item only, and the third part
                        // of the text is added only outside cloud deployments.
                        attachmentAny = (Attachment)businessObjects[0];

                        prompt = string.Format(UIContent.AttachmentFactoryPromptConfirmDelete, attachmentAny.Factory.HumanReadableName);

                        string part2 = "\n\n" + UIContent.AttachmentFactoryPromptConfirmDeletePart2;

                        if (!AppConfiguration.Instance.IsCloudDeployment)
                        {
                            part2 += UIContent.AttachmentFactoryPromptConfirmDeletePart3;
                        }

                        bDelete = BusinessObjectManager.Instance.GetConfirmationFromUser(
                            "ConfirmDeleteAttachments",
                            prompt + part2,
                            attachmentAny,
                            false,
                            true);
                    }
                    // Lets pending window messages run after the confirmation dialog closes and
                    // before deletion starts.
                    Application.DoEvents();
                    if (bDelete)
                    {
                        foreach (Attachment attachment in businessObjects)
                        {
                            // Only files stored in the job folder are removed from disk; a failure
                            // for one file is logged and the rest still go ahead, followed by
                            // deletion of all the records.
                            if (attachment.AttachedFile != null && attachment.AttachedFile.IsStoredInJob)
                            {
                                // Delete this file from disk
                                try
                                {
                                    FileReference fr = attachment.AttachedFile.GetValidPath();
                                    if (fr != null)
                                    {
                                        fr.Delete();
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogManager.Log(e);
                                }
                            }
                        }
                        // Delete the database records
                        RequestWork(new Job[] { job }, this, "DeleteBusinessObjects", true, false,
                            "Delete Attachments", null, job, businessObjects);
                    }
                }
                catch (BusinessObjectDeleteException e)
                {
                    // Delete-rule failures are shown unless marked silent; the cursor is restored
                    // first so the dialog does not appear under the wait cursor.
                    if (!e.IsSilent)
                    {
                        Cursor.Current = prevCursor;
                        ErrorHandler.Instance.ShowError(UIContent.Attention, e.Message, e.DetailedMessage);
                    }
                }
                catch (Exception e)
                {
                    LogManager.Log(e);
                    // Any other exception is logged and rethrown; the finally block still restores
                    // the cursor.
                    throw;
                }
                finally
                {
                    Cursor.Current = prevCursor;
                }
            }
        }

        /// <summary>
        /// True only when oldPath is non-blank, rooted, an existing directory, and still differs
        /// from newPath after being turned into UNC form with a trailing backslash.
        /// </summary>
        public static bool CheckNeedToCopy(string oldPath, string newPath)
        {
            bool bCheck = oldPath != null 
                && oldPath.Trim().Length > 0
                && Path.IsPathRooted(oldPath)
                && Directory.Exists(oldPath);
            if( bCheck )
            {
                // compare them in UNC format if possible
                string oldUncPath = NetApiWrapper.GetUncPath(oldPath);
                // When no UNC path is found, one is built from the machine name and the share
                // name; if that lookup throws, oldPath is used as it is.
                if( oldUncPath == null || oldUncPath.Length == 0 )
                {
                    try
                    {
                        oldUncPath = @"\\" + System.Environment.MachineName + @"\" + NetApiWrapper.GetShareName(System.Environment.MachineName, oldPath);
                    }
                    catch
                    {
                        oldUncPath = oldPath;
                    }
                }
                if( !oldUncPath.EndsWith("\\") ) oldUncPath += "\\";
                // Compared ignoring case against newPath as given, for example "\\srv\jobs"
                // becomes "\\srv\jobs\" and equals "\\SRV\Jobs\", so no copy is needed.
                bCheck = string.Compare(oldUncPath, newPath, true) != 0;
            }
            return bCheck;
        }

        /// <summary>
        /// Returns true if we need to cancel.
        /// </summary>
        public static bool CopyFiles(string oldPath, string newPath)
        {
            bool cancel = false;

			DialogResult answer = Utility.MessageBoxShow(
				string.Format(UIContent.AttachmentFactoryPromptCopyFiles, CommonStrings.Tokens.Components.ProductNameEstimate),
				UIContent.Attention, MessageBoxButtons.YesNoCancel);
            if( answer == DialogResult.Yes )
            {
                try
                {
                    AttachedFileFactory.CopyAttachments(oldPath, newPath);
                }
                catch(Exception e)
                {
                    cancel = true;
                    LogManager.Log(e);
                    string msg = UIContent.AttachmentFactoryErrorCopy;
					ErrorHandler.Instance.ShowError(UIContent.Error, msg, e.Message);
                }
                if( !cancel )
                {		
                    //Remove the root folders from the old job structure              
                    try
                    {
                        string[] directories = Directory.GetDirectories(oldPath);
                        foreach(string directory in directories)
                        {
							// A subfolder that the new path lies inside is kept,
							// case-insensitively; for example with old path C:\A and new path
							// C:\A\New\, the folder C:\A\New is not deleted.
							if ( !newPath.ToLower().StartsWith(directory.ToLower()) )
                            {
                                Directory.Delete(directory, true);
                            }
                        }
                    }
                    catch( Exception e )
                    {
                        LogManager.Log(e);
                        string msg = UIContent.AttachmentFactoryErrorMove;
						ErrorHandler.Instance.ShowError(UIContent.Error, msg, e.Message);
                    }

                }
            }
            else 
            {
                cancel = answer == DialogResult.Cancel;
            }
            return cancel;
        }

	}
}
