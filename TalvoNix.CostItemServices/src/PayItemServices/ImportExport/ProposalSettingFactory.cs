/*
 * Creates, finds and saves ProposalSetting rows through one shared factory instance, where each
 * row is found by the pair of owner code and field name. GetCommand carries that pair as the
 * lookup key, and CreateCommand builds a new row with it; CreateProposalSetting passes both to the
 * base factory. Reads go through GetSetting and GetImage. Writes go through SaveSetting, which
 * looks for an existing row and then asks RequestWork to run either SaveExistingSetting or
 * CreateNewSetting by name. GetUIDList and SaveUIDList keep an ArrayList in a setting's binary
 * column by serializing it with BinaryFormatter.
 */
using TalvoNix.JobServices;
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.ImportExport
{
    /// <summary>
    /// Handles the proposal settings for the bids and XML Doc.
    /// </summary>
    public class ProposalSettingFactory : BusinessObjectFactory, IBareBonesFactory
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly ProposalSettingFactory mInstance = new ProposalSettingFactory();

        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(string ownerCode, string fieldName)
            {
                // These two column values form the lookup key. The same pair is passed next to
                // CreateCommand in CreateProposalSetting.
                this.mColumnValues["OwnerCode"] = ownerCode;
                this.mColumnValues["FieldName"] = fieldName;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private string mOwnerCode;
            private string mFieldName;

            public CreateCommand(Job job, string ownerCode, string fieldName)
            {
                this.mJob = job;
                this.mOwnerCode = ownerCode;
                this.mFieldName = fieldName;
            }

            /// <summary>
            /// The factory argument is cast to ProposalSettingFactory, so passing any other factory
            /// type throws InvalidCastException. The constructor called here is the only one that
            /// sets the key columns.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new ProposalSetting(this.mJob, (ProposalSettingFactory) factory, this.mOwnerCode,
                    this.mFieldName);
            }
        }

        /// <summary>
        /// Only lets the types of a stored UID list through deserialization.
        /// </summary>
        private sealed class UIDListBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Rebuilds the assembly-qualified name and resolves it without throwing, so an
                // unknown type comes back null and falls through to the exception below.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                // Only the ArrayList itself, Guid and string values, and the object[] and Guid[]
                // array types are let through. Any other type name in the stream stops
                // deserialization with a SerializationException.
                if (type == typeof(ArrayList) || type == typeof(Guid) || type == typeof(string) ||
                    type == typeof(object[]) || type == typeof(Guid[]))
                {
                    return type;
                }

                throw new SerializationException("Unexpected type in UID list: " + typeName);
            }
        }

        public static void Initialize()
        {
            mInstance.Init(new ProposalSetting(), "ProposalSettings");
        }

        private ProposalSettingFactory()
        {
        }

        public static ProposalSettingFactory GetFactory()
        {
            return mInstance;
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The default object has an empty owner code and an empty field name.
            return this.CreateProposalSetting(job, "", "");
        }

        public ProposalSetting CreateProposalSetting(Job job, string ownerCode, string fieldName)
        {
            return (ProposalSetting)this.CreateBusinessObject(job,
                new CreateCommand(job, ownerCode, fieldName),
                new GetCommand(ownerCode, fieldName));
        }

        public ProposalSetting GetProposalSetting(Job job, string ownerCode, string fieldName)
        {
            return (ProposalSetting) base.GetBusinessObject(job, new GetCommand(ownerCode, fieldName));
        }

        public ProposalSetting GetProposalSetting(Job job, Guid UID)
        {
            return (ProposalSetting) base.GetBusinessObject(job, UID);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new ProposalSetting(job, columnValues, this);
        }

        public ArrayList GetUIDList(Job job, string owner, string fieldName)
        {
            // The list starts empty, so a missing row, an empty image, a failed read or a bad cast
            // all return an empty list rather than null.
            ArrayList UIDList = new ArrayList();

            try
            {
                byte[] bytes = this.GetImage(job, owner, fieldName);
                if (bytes != null && bytes.Length > 0)
                {
                    using(MemoryStream inputStream = new MemoryStream(bytes, false))
                    {
                        BinaryFormatter inputFormatter = new BinaryFormatter();
                        // The binder is set before Deserialize, so every type named in the stream
                        // passes through UIDListBinder.
                        inputFormatter.Binder = new UIDListBinder();
                        UIDList = (ArrayList) inputFormatter.Deserialize(inputStream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                // UIDList is assigned only after Deserialize succeeds, so on any failure the empty
                // list created above is returned after logging.
                ErrorHandler.Instance.HandleException(ex);
            }

            return UIDList;
        }


        public void SaveUIDList(Job job, string owner, string fieldName, ArrayList uidList)
        {
            // A null list, or a serialization failure, saves an empty byte array. GetUIDList reads
            // that back as an empty list.
            byte[] bytes = new byte[0];

            if (uidList != null)
            {
                try
                {
                    using (MemoryStream outputStream = new MemoryStream())
                    {
                        BinaryFormatter outputFormatter = new BinaryFormatter();
                        outputFormatter.Serialize(outputStream, uidList);
                        bytes = outputStream.GetBuffer();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);
                    ErrorHandler.Instance.HandleException(ex);
                }
            }
            // Saving a UID list always sets the text value of the row to an empty string.
            this.SaveSetting(job, owner, fieldName, string.Empty, bytes);
        }

        public string GetSetting(Job job, string owner, string fieldName)
        {
            // Calls the singleton rather than this. They are the same object, because the
            // constructor is private and mInstance is the only instance created in this class.
            ProposalSetting proposalSetting = GetFactory().GetProposalSetting(job, owner, fieldName);

            if (proposalSetting == null)
            {
                return null;
            }

            return proposalSetting.FieldValue;
        }

        public byte[] GetImage(Job job, string owner, string fieldName)
        {
            ProposalSetting proposalSetting = GetFactory().GetProposalSetting(job, owner, fieldName);

            if (proposalSetting == null)
            {
                // Unlike GetSetting, a missing row yields an empty array, not null.
                return new byte[0];
            }

            return proposalSetting.FieldValueImage;
        }

        public void SaveSetting(Job job, string owner, string fieldName, string fieldValue)
        {
            // A text-only save writes an empty byte array to the image column, which replaces any
            // image an existing row already held.
            this.SaveSetting(job, owner, fieldName, fieldValue, new byte[0]);
        }

        public void SaveSetting(Job job, string owner, string fieldName, string fieldValue, byte[] fieldValueImage)
        {
            ProposalSetting proposalSetting = GetFactory().GetProposalSetting(job, owner, fieldName);

            // The strings passed to RequestWork match the private methods SaveExistingSetting and
            // CreateNewSetting, which nothing in this class calls directly. Renaming either method
            // requires changing its string here as well.
            if (proposalSetting != null)
            {
                BusinessObjectFactory.RequestWork(new Job[] { job }, this, "SaveExistingSetting",
                    true, false, job, proposalSetting,
                    fieldValue, fieldValueImage);
            }
            else
            {
                BusinessObjectFactory.RequestWork(new Job[] { job }, this, "CreateNewSetting",
                    true, false, job, owner, fieldName,
                    fieldValue, fieldValueImage);
            }
        }

        private void SaveExistingSetting(Job job, ProposalSetting proposalSetting, string fieldValue,
            byte[] fieldValueImage)
        {
            // Both values are written through the property setters, which call
            // SetColumnValueDirect.
            proposalSetting.FieldValue = fieldValue;
            proposalSetting.FieldValueImage = fieldValueImage;
        }

        private void CreateNewSetting(Job job, string owner, string fieldName, string fieldValue, byte[] fieldValueImage)
        {
            try
            {
                // Exceptions from the create or the assignments are only logged, so the caller of
                // SaveSetting is not told when a new row could not be made.
                ProposalSetting ps = GetFactory().CreateProposalSetting(job, owner, fieldName);
                ps.FieldValue = fieldValue;
                ps.FieldValueImage = fieldValueImage;
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }
    }
}
