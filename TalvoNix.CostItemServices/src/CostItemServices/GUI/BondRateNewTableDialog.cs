/*
 * Dialog for naming a new bond rate table: the first Init binds the name box to TableName, and
 * later calls only replace the stored controller.
 */
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    public class BondRateNewTableDialog : BondRateNewTableForm, IRecordDialog
    {
        private RecordDialogController mDialogController;

        public void Init(RecordDialogController controller)
        {
            if (mDialogController == null)
            {
                controller.BindControlToProperty(txtNewTableName, "TableName");
            }
            mDialogController = controller;
        }
    }
}
