/*
 * Represents one stored setting row, keyed by an owner code and a field name, that holds either a
 * text value or a binary value. The two key columns are written once by the creating constructor
 * and are read-only through their properties. FieldValue and FieldValueImage can be set at any
 * later time.
 */
using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.ImportExport
{
    /// <summary>
    /// Holds the proposal settings for a bid.
    /// </summary>
    [Serializable]
    public class ProposalSetting : BusinessObject
    {
        /// <summary>
        /// Serialization constructor.
        /// </summary>
        protected internal ProposalSetting() : base()
        {
        }

        protected internal ProposalSetting(Job job, ProposalSettingFactory factory, string ownerCode, string fieldName) :
            base(job, factory)
        {
            // Both key columns are set only here, through SetColumnValueDirect. The OwnerCode and
            // FieldName properties below have no setters, so the pair a row was created with stays
            // fixed.
            this.SetColumnValueDirect("OwnerCode", ownerCode);
            this.SetColumnValueDirect("FieldName", fieldName);
        }

        protected internal ProposalSetting(Job job, object[] columnValues, ProposalSettingFactory factory) :
            base(job, columnValues, factory)
        {
        }

        public override Type GetRecordDialogType()
        {
            // No record dialog, it would be a nonsense feature
            return null;
        }

        [DatabaseColumn("OwnerCode", SqlDbType.NVarChar, 120, IsUnique = false, IsDisplayField = false)]
        public string OwnerCode
        {
            get { return this.GetColumnString("OwnerCode"); }
        }

        [DatabaseColumn("FieldName", SqlDbType.NVarChar, 120, HumanReadableIndex = 0, IsReadOnly = true)]
        public string FieldName
        {
            get { return this.GetColumnString("FieldName"); }
        }

        [DatabaseColumn("FieldValue", SqlDbType.NVarChar, 360, HumanReadableIndex = 1)]
        public string FieldValue
        {
            set { this.SetColumnValueDirect("FieldValue", value); }
            get
            {
                string val = this.GetColumnString("FieldValue");
                // A missing text value reads as an empty string. As a result,
                // ProposalSettingFactory.GetSetting returns "" for an existing row with no text,
                // and returns null only when the row itself is absent.
                return val ?? "";
            }
        }

        /// <summary>
        /// This binary column holds whatever bytes the factory saves, such as the serialized UID
        /// list written by SaveUIDList.
        /// </summary>
        [DatabaseColumn("FieldValueImage", SqlDbType.Image, Int32.MaxValue)]
        public byte[] FieldValueImage
        {
            set { this.SetColumnValueDirect("FieldValueImage", value); }
            get { return this.GetColumnImage("FieldValueImage"); }
        }
    }
}
