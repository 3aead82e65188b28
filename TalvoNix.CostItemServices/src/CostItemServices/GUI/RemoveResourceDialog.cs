using DevExpress.XtraEditors.Repository;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Summary description for RemoveResourceDialog.
    /// </summary>
    public class RemoveResourceDialog : TalvoNix.UserInterface.RemoveResourceForm
    {
        private Job mJob;
        private BusinessObjectLookUpController mBoluc;

        /// <summary>
        /// Defines a dialog to programmatically remove a Resource.
        /// </summary>
        public RemoveResourceDialog(Job job)
        {
            this.mJob = job;
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;

            // Must follow the mJob assignment, since SetupLookUp hands mJob to the lookup
            // controller.
            mBoluc = SetupLookUp(lkupOriginal);





        }

        /// <summary>
        /// Get the selected Resource
        /// </summary>
        public Resource OriginalResource
        {
            // Yields null when no resource is selected; the cast fails if the controller holds
            // something other than a Resource.
            get { return ((Resource)mBoluc.SelectedValue); }
        }

        /// <summary>
        /// Get the user selection
        /// </summary>
        public bool RemoveUnique
        {
            // Reflects only the remove-all option; false for any other choice.
            get { return rbRemoveAll.Checked; }
        }

        /// <summary>
        /// Get the user selection
        /// </summary>
        public bool KeepAssemblyMembers
        {
            // Read independently of RemoveUnique, so both flags can be combined by the caller.
            get { return cbKeepAssemblyMembers.Checked; }
        }

        



        /// <summary>
        /// Formats the supplied LookUpEdit to work as a BusinessObject Picker and then returns the newly formatted
        /// BusinessObjectLookUpController.
        /// </summary>
        BusinessObjectLookUpController SetupLookUp(DevExpress.XtraEditors.LookUpEdit lkupEdit)
        {
            System.Drawing.Image availableImg = ImageUtility.GetPickerImage("Resources.svg", true);

            // The properties are cast to the button-edit repository type to reach its button
            // collection, whose last button gets the resources picker image.
            RepositoryItemButtonEdit rib = (RepositoryItemButtonEdit)lkupEdit.Properties;
            var ed = rib.Buttons[rib.Buttons.Count - 1];
            ed.Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            ed.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            ed.Image = availableImg;

            // Creating new resources is disabled here; the picker only selects existing ones.
            return new BusinessObjectLookUpController(mJob, ResourceServices.ResourceFactory.GetFactory(), null, lkupEdit, false)
            {
                CanDisplayNewButton = false,
                IsPickRegister = true
            };
        }

    }
}
