/*
 * Base for pay item exporters. A subclass writes a job to a file and reports, through
 * UsesImportFile, whether that file is picked with an open dialog rather than a save dialog.
 */
using TalvoNix.JobServices;
using System.Linq;

namespace TalvoNix.PayItemServices.ImportExport
{
    public abstract class ExportEngine
    {
        #region Public Methods

        public static PayItem[] GetNonSuspendedPayItems(Job job)
        {
            // Returns only the leaf pay items that are not suspended, as an array.
            return PayItemFactory.GetFactory().GetPayItems(job, true).Cast<PayItem>().Where(p => !p.IsSuspended && p.IsLeaf).ToArray();
        }

        public abstract void Write(Job job, string outputFile);
        public abstract bool UsesImportFile { get; }

        #endregion
    }
}
