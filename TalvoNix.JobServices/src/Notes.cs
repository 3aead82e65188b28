/*
 * Defines an abstract, serializable business object that stores a single free-text column.
 * Subclasses supply the parent key, and each constructor hands the job, factory and any column
 * values to the base class.
 */
using System;

namespace TalvoNix.JobServices
{
    [Serializable()]
    public abstract class Notes : BusinessObject
    {
        /// <summary>
        /// Abstract, so each subclass chooses which column links the note to its owning record.
        /// </summary>
        public abstract Guid ParentUID { get; set; }

        protected internal Notes() 
        {
        }

        protected internal Notes(Job job, NotesFactory factory) : base(job, factory)
        {
        }

        protected internal Notes(Job job, object[] columnValues, NotesFactory factory) : base(job, columnValues, factory)
        {
        }

        [DatabaseColumn("Text", System.Data.SqlDbType.NVarChar, 4000, HumanReadableIndex = 0)]
        public string Text
        {
            get
            {
                return GetColumnString("Text");
            }
            set
            {
                // Writes straight to the "Text" column, which is declared above as NVarChar with
                // length 4000.
                SetColumnValueDirect("Text", value);
            }
        }

        public override string ToString()
        {
            return Text;
        }

        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // Both overrides return null, so a note offers no like instance and no record dialog
            // type.
            return null;
        }

        public override Type GetRecordDialogType()
        {
            return null;
        }
    }
}
