/*
 * Two persisted business objects live here: AttachedFile records a file's name, directory, type,
 * size and whether it sits in the job's attachments folder, and Attachment links one AttachedFile
 * to another business object with a description, user tags and who attached it when. Attachment
 * finds its AttachedFile through AttachedFileFactory by AttachedFileUID and republishes the file's
 * columns as read-only display columns. Deleting an Attachment first handles RFQ attachment rows
 * that point at it: rows on unpublished RFQs are deleted, and rows on published ones are kept with
 * their AttachmentUID cleared. After the delete, the linked object's attachment count is refreshed
 * and the AttachedFile record is deleted too.
 */
using System;
using System.Data;
using System.IO;

using TalvoNix.UtilityServices.Configuration;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// A file record whose properties read and write named columns through the base column
    /// accessors, with the DatabaseColumn attributes giving each column's SQL type and size.
    /// </summary>
    [Serializable]
    public class AttachedFile : BusinessObject
    {
        #region Construction

        internal const string DirectoryJobFolder = "Job Folder";

        protected internal AttachedFile() { }
        protected internal AttachedFile(Job job, AttachedFileFactory factory)
            : base(job, factory) { }
        /// <summary>
        /// Passes an existing row's column values to the base constructor, unlike the
        /// job-and-factory overload above.
        /// </summary>
        protected internal AttachedFile(Job job, object[] columnValues, AttachedFileFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        #region Exposed Methods

        /// <summary>
        /// Returns null, so no record dialog type is supplied for this object.
        /// </summary>
        public override Type GetRecordDialogType()
        {
            return null;
        }

        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            return null;
        }

        /// <summary>
        /// For the Directory column only, a file kept in the job shows the localized job-folder
        /// label instead of its stored directory; other columns, and files outside the job, use the
        /// base formatting.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            if (columnName == "Directory")
            {
                if (this.IsStoredInJob)
                {
                    return UIContent.AttachedFileDirectoryJobFolder;
                }
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// Resolves where the file can be opened. A job-stored file is looked up by FileName in the
        /// job's attachments folder; if that folder can't be had, a message is shown and null is
        /// returned, so callers must check for null. Any other file becomes a local path built from
        /// Directory and FileName.
        /// </summary>
        public FileReference GetValidPath()
        {
            if (this.IsStoredInJob)
            {
                JobAttachmentsFolder top = AttachmentFactory.GetFactory().GetAttachmentsPath(mJob);
                // A null folder ends the lookup; the message wording depends on whether the
                // application runs as a network deployment (not accessible) or not (does not
                // exist).
                if (top == null)
                {
                    if (AppConfiguration.Instance.IsNetworkDeployment)
                    {
                        Utility.MessageBoxShow(string.Format(UIContent.AttachedFileErrorNotAccessible, CommonStrings.Tokens.Components.ProductNameEstimate));
                    }
                    else
                    {
                        Utility.MessageBoxShow(string.Format(UIContent.AttachedFileErrorDoesNotExist, CommonStrings.Tokens.Components.ProductNameEstimate));
                    }
                    return null;
                }
                // Inside the job folder only FileName is used; the stored Directory plays no part.
                return top.GetFileAttachment(this.FileName);
            }

            // For example, Directory "C:\Docs" and FileName "a.pdf" give "C:\Docs\a.pdf"; if
            // FileName were itself a rooted path, Path.Combine would return FileName alone.
            return new FileReferenceLocalPath(Path.Combine(this.Directory, this.FileName));
        }

        #endregion

        #region Columns

        [DatabaseColumn("FileName", SqlDbType.NVarChar, 260, HumanReadableIndex = 1.0f, IsDisplayField = true)]
        public string FileName
        {
            get { return this.GetColumnString("FileName"); }
            set { this.SetColumnValueDirect("FileName", value); }
        }

        [DatabaseColumn("Directory", SqlDbType.NVarChar, 248, HumanReadableIndex = 3.0f)]
        public string Directory
        {
            get { return this.GetColumnString("Directory"); }
            set { this.SetColumnValueDirect("Directory", value); }
        }

        [DatabaseColumn("FileType", SqlDbType.NVarChar, 64, HumanReadableIndex = 4.0f)]
        public string FileType
        {
            get { return this.GetColumnString("FileType"); }
            set { this.SetColumnValueDirect("FileType", value); }
        }

        [DatabaseColumn("FileSize", SqlDbType.Int, 4, HumanReadableIndex = 5.0f)]
        public int FileSize
        {
            get { return this.GetColumnInt("FileSize"); }
            set { this.SetColumnValueDirect("FileSize", value); }
        }

        /// <summary>
        /// Chooses between the job attachments folder and the Directory column, both in
        /// GetValidPath and in the displayed Directory value.
        /// </summary>
        [DatabaseColumn("IsStoredInJob", SqlDbType.Bit, 4)]
        public bool IsStoredInJob
        {
            get { return this.GetColumnBool("IsStoredInJob"); }
            set { this.SetColumnValueDirect("IsStoredInJob", value); }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Called from Attachment.PostDelete; it deletes this file record through the base Delete.
        /// </summary>
        internal void DeleteIfNotNeeded()
        {
            this.Delete();
        }

        #endregion
    }

    /// <summary>
    /// The link between one AttachedFile and one other business object; the link is persisted as
    /// the object's UID and log descriptor, while the object reference itself is held only in
    /// memory.
    /// </summary>
    [Serializable]
    public class Attachment : BusinessObject
    {
        #region Construction

        /// <summary>
        /// Cached file record, checked against AttachedFileUID on every read of the AttachedFile
        /// property.
        /// </summary>
        private AttachedFile mAttachedFile;

        /// <summary>
        /// The linked object, set through SetBusinessObject; only its UID and descriptor reach the
        /// columns.
        /// </summary>
        private BusinessObject mBusinessObject;

        protected internal Attachment() { }
        protected internal Attachment(Job job, AttachmentFactory factory)
            : base(job, factory) { }
        protected internal Attachment(Job job, object[] columnValues, AttachmentFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Drops both cached references before the base disposal runs.
        /// </summary>
        protected internal override void Dispose()
        {
            mAttachedFile = null;
            mBusinessObject = null;
            base.Dispose();
        }

        #endregion

        #region Exposed Methods

        public override Type GetRecordDialogType()
        {
            return null;
        }

        public override bool CanBeDisplayedInRecord
        {
            get
            {
                return true;
            }
        }

        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            return null;
        }

        #endregion

        #region Built-In and Display MultiFields

        /// <summary>
        /// Reloads from the factory when nothing is cached or the cached UID differs from
        /// AttachedFileUID, so changing AttachedFileUID takes effect on the next read. A null
        /// result from the factory reaches the display properties below, which fall back to their
        /// defaults.
        /// </summary>
        public AttachedFile AttachedFile
        {
            get
            {
                if (mAttachedFile == null || mAttachedFile.UID != this.AttachedFileUID)
                {
                    mAttachedFile = (AttachedFile)AttachedFileFactory.GetFactory().GetBusinessObject(mJob, this.AttachedFileUID);
                }

                return mAttachedFile;
            }
        }

        /// <summary>
        /// Display-only mirror of the file's name (IsDatabaseColumn is false); it reads "ERROR"
        /// when no file record is found.
        /// </summary>
        [DatabaseColumn("FileName", SqlDbType.NVarChar, 260, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 2.0f, IsDisplayField = true)]
        public string FileName
        {
            get
            {
                if (this.AttachedFile != null)
                {
                    return this.AttachedFile.FileName;
                }

                return "ERROR";
            }
        }

        [DatabaseColumn("Directory", SqlDbType.NVarChar, 248, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 3.0f)]
        public string Directory
        {
            get
            {
                if (this.AttachedFile != null)
                {
                    return this.AttachedFile.Directory;
                }

                // Empty string when no file record is found; FileType does the same.
                return "";
            }
        }

        [DatabaseColumn("FileType", SqlDbType.NVarChar, 64, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 4.0f)]
        public string FileType
        {
            get
            {
                if (this.AttachedFile != null)
                {
                    return this.AttachedFile.FileType;
                }

                return "";
            }
        }

        [DatabaseColumn("FileSize", SqlDbType.Int, 4, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 5.0f)]
        public int FileSize
        {
            get
            {
                if (this.AttachedFile != null)
                {
                    return this.AttachedFile.FileSize;
                }

                // -1 when no file record is found, which sets it apart from a real zero-byte file.
                return -1;
            }
        }

        #endregion

        #region Columns

        /// <summary>
        /// The main relation: it names the AttachedFileFactory that the AttachedFile property uses
        /// to load the record.
        /// </summary>
        [DatabaseColumn("AttachedFileUID", SqlDbType.UniqueIdentifier, 16, IsMainRelation = true, FactoryName = "TalvoNix.JobServices.AttachedFileFactory")]
        public Guid AttachedFileUID
        {
            get { return this.GetColumnGuid("AttachedFileUID"); }
            set { this.SetColumnValueDirect("AttachedFileUID", value); }
        }

        [DatabaseColumn("Description", SqlDbType.NVarChar, 50, HumanReadableIndex = 1.0f)]
        public string Description
        {
            get { return this.GetColumnString("Description"); }
            set { this.SetColumnValueDirect("Description", value); }
        }

        [DatabaseColumn("FactoryUID", SqlDbType.UniqueIdentifier, 16, IsReadOnly = true)]
        public Guid FactoryUID
        {
            get { return this.GetColumnGuid("FactoryUID"); }
            set { this.SetColumnValueDirect("FactoryUID", value); }
        }

        [DatabaseColumn("BusinessObjectUID", SqlDbType.UniqueIdentifier, 16)]
        public Guid BusinessObjectUID
        {
            get { return this.GetColumnGuid("BusinessObjectUID"); }
            set { this.SetColumnValueDirect("BusinessObjectUID", value); }
        }

        [DatabaseColumn("BusinessObjectDescriptor", SqlDbType.NVarChar, 256, IsReadOnly = true)]
        public string BusinessObjectDescriptor
        {
            get { return this.GetColumnString("BusinessObjectDescriptor"); }
            set { this.SetColumnValueDirect("BusinessObjectDescriptor", value); }
        }

        [DatabaseColumn("AttachedBy", SqlDbType.NVarChar, 50, IsReadOnly = true, HumanReadableIndex = 14.0f)]
        public string AttachedBy
        {
            get { return this.GetColumnString("AttachedBy"); }
            set { this.SetColumnValueDirect("AttachedBy", value); }
        }

        [DatabaseColumn("DateAttached", SqlDbType.DateTime, 8, IsReadOnly = true, IsDateDefaultNow = true, HumanReadableIndex = 15.0f)]
        public DateTime DateAttached
        {
            get { return this.GetColumnDateTime("DateAttached"); }
            set { this.SetColumnValueDirect("DateAttached", value); }
        }

        /// <summary>
        /// The five user tag setters pass the value through ConvertGuid before storing it; the
        /// getters read the column as is.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 36.01f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag1UID
        {
            get { return this.GetColumnGuid("UserTag1UID"); }
            set { this.SetColumnValueDirect("UserTag1UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 36.02f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag2UID
        {
            get { return this.GetColumnGuid("UserTag2UID"); }
            set { this.SetColumnValueDirect("UserTag2UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 36.03f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag3UID
        {
            get { return this.GetColumnGuid("UserTag3UID"); }
            set { this.SetColumnValueDirect("UserTag3UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 36.04f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag4UID
        {
            get { return this.GetColumnGuid("UserTag4UID"); }
            set { this.SetColumnValueDirect("UserTag4UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 36.05f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag5UID
        {
            get { return this.GetColumnGuid("UserTag5UID"); }
            set { this.SetColumnValueDirect("UserTag5UID", ConvertGuid(value)); }
        }

        #endregion

        #region Object Implementations

        /// <summary>
        /// Returns an empty string rather than any column value.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Does nothing when given the same reference. Otherwise it drops the old reference, then
        /// stores the new one; a non-null object has its log descriptor and UID copied into the
        /// columns and is told to recount its attachments, while null empties the descriptor and
        /// sets the UID to Guid.Empty.
        /// </summary>
        public void SetBusinessObject(BusinessObject bo)
        {
            if (mBusinessObject != bo)
            {
                this.ClearBusinessObject();

                mBusinessObject = bo;

                if (mBusinessObject != null)
                {
                    this.BusinessObjectDescriptor = BusinessObjectFactory.ConstructLogDescriptor(mBusinessObject);
                    this.BusinessObjectUID = mBusinessObject.UID;
                    mBusinessObject.UpdateAttachmentsCount();
                }
                else
                {
                    this.BusinessObjectDescriptor = null;
                    this.BusinessObjectUID = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Only the in-memory reference is dropped; BusinessObjectUID and BusinessObjectDescriptor
        /// keep their values.
        /// </summary>
        public void ClearBusinessObject()
        {
            if (mBusinessObject != null)
            {
                mBusinessObject = null;
            }
        }

        /// <summary>
        /// On a business object thread no prompt is shown. Otherwise, if any RFQ attachment row
        /// refers to this attachment's UID, the user is asked to confirm, with FileName in the
        /// message, and a refusal throws BusinessObjectDeleteException to stop the delete. The base
        /// checks run only after this one passes.
        /// </summary>
        public override void VerifyCanBeDeleted()
        {
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                BusinessObjectFactory rfqAttachmentFactory = BusinessObjectManager.Instance.GetFactory("RFQAttachments");

                if (rfqAttachmentFactory.GetBusinessObjectsCount(mJob, "AttachmentUID", this.UID) > 0)
                {
                    string message = string.Format(UIContent.AttachmentPromptDeleteRfqAttachment, FileName);

                    if (!BusinessObjectManager.Instance.GetConfirmationFromUser("ConfirmDeleteRFQAttachments", message, this, false, true))
                    {
                        throw new BusinessObjectDeleteException(true);
                    }
                }
            }

            base.VerifyCanBeDeleted();
        }

        /// <summary>
        /// Sorts the RFQ attachment rows that refer to this attachment by their RFQ's status before
        /// the base delete runs. For example, three rows of which one belongs to a "Published" RFQ
        /// lead to two rows being deleted in one call and one row being kept with its AttachmentUID
        /// set to Guid.Empty.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            BusinessObjectFactory rfqAttachmentFactory = BusinessObjectManager.Instance.GetFactory("RFQAttachments");
            BusinessObjectFactory rfqFactory = BusinessObjectManager.Instance.GetFactory("RFQs");

            System.Collections.ArrayList attachmentsToDelete = new System.Collections.ArrayList();
            System.Collections.ArrayList attachmentsToSetEmtpy = new System.Collections.ArrayList();

            foreach (BusinessObject rfqAttachment in rfqAttachmentFactory.GetBusinessObjects(mJob, "AttachmentUID", this.UID))
            {
                // Any status other than exactly "Published" sends the row to deletion.
                if (rfqFactory.GetBusinessObject(mJob, rfqAttachment.GetColumnGuid("RFQUID")).GetColumnString("RFQStatus") !=
                    "Published")
                {
                    attachmentsToDelete.Add(rfqAttachment);
                }
                else
                {
                    attachmentsToSetEmtpy.Add(rfqAttachment);
                }
            }

            if (attachmentsToDelete.Count > 0)
            {
                rfqAttachmentFactory.DeleteBusinessObjects(mJob, attachmentsToDelete);
            }

            if (attachmentsToSetEmtpy.Count > 0)
            {
                // The AttachmentUID changes are made between BeginBatchOperation and
                // EndBatchOperation on the RFQ attachment factory.
                rfqAttachmentFactory.BeginBatchOperation(mJob);

                foreach (object rfqAttachment in attachmentsToSetEmtpy)
                {
                    ((BusinessObject)rfqAttachment).SetColumnValueDirect("AttachmentUID", System.Guid.Empty);
                }

                rfqAttachmentFactory.EndBatchOperation(mJob);
            }

            return base.DeleteEx(caller);
        }

        /// <summary>
        /// Runs after the delete. A linked object that still exists and wasn't deleted recounts its
        /// attachments, then the file record is deleted, and the link reference is cleared last,
        /// because the recount needs it.
        /// </summary>
        protected override void PostDelete(object caller, object[] args)
        {
            if (mBusinessObject != null && !mBusinessObject.IsDeleted)
            {
                mBusinessObject.UpdateAttachmentsCount();
            }

            if (this.AttachedFile != null)
            {
                this.AttachedFile.DeleteIfNotNeeded();
            }

            this.ClearBusinessObject();
        }

        #endregion
    }
}
