using System.Windows.Forms;
using DxEdit = DevExpress.XtraEditors;

namespace TalvoNix.JobServices
{
    public class RadioButtonPropertyBinding : ControlPropertyBinding{
        private RadioButton mRadioButton;

        protected override void PostCreate(){
            mRadioButton = (RadioButton) mControl;
            mRadioButton.CheckedChanged += mRecordDialogController.mValueChangedHandler;
        }

        protected override void Remove(){
            mRadioButton.CheckedChanged -= mRecordDialogController.mValueChangedHandler;
        }

        /// <summary>
        /// Overrides the base so the button's text and colours are kept; only the check and enabled
        /// state change.
        /// </summary>
        public override void Disable(){
            mRadioButton.Checked = false;
            mRadioButton.Enabled = false;
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            bool isBinaryRadioButton = this.IsBinaryRadioButton;

            // The style is set before Checked changes, and it depends on whether the button is
            // binary.
            Variation.SetRadioButtonStyle( mRadioButton, isBinaryRadioButton, false, style );

            mRadioButton.Checked = value != null && (bool) value;

            if( isBinaryRadioButton ){
                // for each other radio button (at this point we know there's only one)
                // set the checked state to the opposite of the button we have, since
                // binary radio buttons are really a checkbox in disguise
                foreach( Control control in mRadioButton.Parent.Controls ){
                    if( control is RadioButton && control != mRadioButton && !mRecordDialogController.IsControlBound( control ) ){
                        ((RadioButton) control).Checked = !mRadioButton.Checked;
                    }
                }
            }
        }

        public override void DisplayVaries( DisplayStyle style ){
            Variation.SetRadioButtonStyle( mRadioButton, this.IsBinaryRadioButton, true, style );
        }

        private bool IsBinaryRadioButton{
            get{
                bool isBinaryRB = false;

                // Note that radio buttons that are intended to be binary (true/false) are allowed to auto-check.
                // binary radio buttons are therefore disguised checkboxes.
                if( mRadioButton.AutoCheck ){
                    // count the number of other radio buttons that are not assigned
                    // to another property
                    int otherAutoCheckCount = 0;

                    foreach( Control control in mRadioButton.Parent.Controls ){
                        RadioButton otherRB = control as RadioButton;

                        // must be a radio button, not ourselves, and not bound
                        if( otherRB != null && otherRB != mRadioButton && !mRecordDialogController.IsControlBound( otherRB ) ){
                            // Bound buttons belong to other properties, so they are not counted as
                            // the partner.
                            otherAutoCheckCount++;
                        }
                    }

                    // the only other radio button is the sibling of this one
                    isBinaryRB = otherAutoCheckCount == 1;
                }

                return isBinaryRB;
            }
        }
    }
}
