/*
 * Binds a GridCellControl, routing cell edits to the controller's value-changed handler instead of
 * Validating. Display uses the base text path.
 */
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    public class GridCellPropertyBinding : ControlPropertyBinding{
        private GridCellControl mGridCellControl;

        protected override void PostCreate(){
            mGridCellControl = (GridCellControl) mControl;
            // The control's Name is overwritten with the bound property's name.
            mGridCellControl.Name = mPropertyInfo.Name;
            mGridCellControl.CellValueChanged += mRecordDialogController.mValueChangedHandler;
        }

        protected override void Remove(){
            mGridCellControl.CellValueChanged -= mRecordDialogController.mValueChangedHandler;
        }
    }
}
