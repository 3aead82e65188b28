/*
 * Binds a CheckBox to a boolean property. Checking or unchecking the box calls the controller's
 * value-changed handler, and DisplayValue treats null as unchecked.
 */
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
    public class CheckBoxPropertyBinding : ControlPropertyBinding{
        private CheckBox mCheckBox;

        /// <summary>
        /// base.PostCreate is not called, so no Validating hook is added. Remove detaches only the
        /// CheckedChanged subscription made here.
        /// </summary>
        protected override void PostCreate(){
            mCheckBox = (CheckBox) mControl;
            mCheckBox.CheckedChanged += mRecordDialogController.mValueChangedHandler;
        }

        protected override void Remove(){
            mCheckBox.CheckedChanged -= mRecordDialogController.mValueChangedHandler;
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            mCheckBox.Checked = ( value != null && (bool)value );
            // Setting CheckState explicitly leaves the box Checked or Unchecked after every
            // display, never Indeterminate.
            mCheckBox.CheckState = mCheckBox.Checked ? CheckState.Checked : CheckState.Unchecked;
            Variation.SetControlStyle( mCheckBox, false, style );
        }
    }
}
