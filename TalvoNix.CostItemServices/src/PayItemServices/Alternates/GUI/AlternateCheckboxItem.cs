/*
 * Wraps one Alternate as a checked entry in a DevExpress checked list, taking its caption, enabled
 * state and check mark from that alternate. The caption is built once at construction, while the
 * check mark can be re-read later through RefreshCheckState.
 */
using DevExpress.XtraEditors.Controls;
using System.Windows.Forms;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Alternates.GUI
{
    /// <summary>
    /// This class provides a checked list item for the UI component that lets the user
    /// switch alternates on and off.
    /// </summary>
    public class AlternateCheckboxItem : CheckedListBoxItem
    {
        public Alternate Alternate { get; private set; }

        public AlternateCheckboxItem(Alternate alternate) 
        {
            this.Alternate = alternate;
            this.Description = GetDescriptionValue();
            this.Value = Description;
            // The base alternate, and any alternate whose IsActive column is read-only for normal
            // input, cannot be toggled.
            this.Enabled = !this.Alternate.IsBase && !alternate.IsColumnReadOnly(Alternate.ColumnName_IsActive, InputSource.Normal);
            RefreshCheckState();
        }

        public void RefreshCheckState()
        {
            this.CheckState = this.Alternate.IsActive ? CheckState.Checked : CheckState.Unchecked;
        }

        private string GetDescriptionValue()
        {
            var code = this.Alternate.GetDisplayColumnValue("Code") as string;
            var description = this.Alternate.GetDisplayColumnValue("Description") as string;

            // Falls back to the code alone when either value is blank or both are equal; e.g. code
            // "A1" with description "Roof" gives "A1: Roof", while "A1" with "A1" gives "A1".
            if(string.IsNullOrWhiteSpace(code) || string.IsNullOrWhiteSpace(description) || description.Equals(code))
            {
                return code;
            }

            return string.Format("{0}: {1}", code, description);
        }
    }
}
