/*
 * Role record form that binds its name and description boxes to the RoleName and Description
 * properties through the controller passed to Init.
 */
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
    public class RoleRecordDialog : RoleRecordForm, IRecordDialog
    {
        #region Constructors

        public RoleRecordDialog()
        {
        }

        #endregion

        #region Fields

        private RecordDialogController mRecordDialogController;

        #endregion

        #region Methods

        /// <summary>
        /// Binding happens only on the first call; later calls just replace the stored controller
        /// without binding again.
        /// </summary>
        public void Init(RecordDialogController controller)
        {
            if (mRecordDialogController == null)
            {
                controller.BindControlToProperty(txtName, "RoleName");
                controller.BindControlToProperty(txtDescription, "Description");
            }

            mRecordDialogController = controller;
        }

        #endregion
    }
}
