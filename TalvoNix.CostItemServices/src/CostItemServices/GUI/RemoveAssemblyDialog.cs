using DevExpress.XtraEditors;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Summary description for RemoveAssemblyDialog.
    /// </summary>
    public class RemoveAssemblyDialog : TalvoNix.UserInterface.RemoveAssemblyForm
    {
        private Job mJob;
        private BusinessObjectLookUpController mBoluc;

        /// <summary>
        /// Defines a dialog to progmatically remove a ResourceAssembly.
        /// </summary>
        public RemoveAssemblyDialog(Job job)
        {
            this.mJob = job;
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;

            // The picker is built after mJob is assigned because SetupLookUp passes mJob to the
            // controller; reversing these lines would give it a null job.
            mBoluc = SetupLookUp(lkupOriginal);

        }

        /// <summary>
        /// Get the selected assembly
        /// </summary>
        public ResourceAssembly OriginalAssembly
        {
            // The cast returns null when nothing has been picked, so callers should check for null
            // before removing.
            get { return ((ResourceAssembly)mBoluc.SelectedValue); }
        }

        /// <summary>
        /// Get the user selection
        /// </summary>
        public bool RemoveUnique
        {
            // True only when the remove-all option is checked; any other option gives false.
            get { return rbRemoveAll.Checked; }
        }




        /// <summary>
        /// Formats the supplied LookUpEdit to work as a BusinessObject Picker and then returns the newly formatted
        /// BusinessObjectLookUpController.
        /// </summary>
        BusinessObjectLookUpController SetupLookUp(LookUpEdit lkupEdit)
        {
            System.Drawing.Image availableImg = ImageUtility.GetPickerImage("ResourceAssemblies.svg", true);
            // The last button of the editor is restyled as a glyph button showing the assemblies
            // picker image.
            var ed = lkupEdit.Properties.Buttons[lkupEdit.Properties.Buttons.Count - 1];
            ed.Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            ed.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            ed.Image = availableImg;

            // The new button is hidden so the user can only pick an existing assembly, never
            // create one from this dialog.
            return new BusinessObjectLookUpController(mJob, ResourceServices.ResourceAssemblyFactory.GetFactory(), null, lkupEdit, false)
            {
                CanDisplayNewButton = false,
                IsPickRegister = true
            };
        }

    }
}
