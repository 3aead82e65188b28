/*
 * Binds a DevExpress DateEdit. base.PostCreate hooks the controller's Validating handler. The
 * clear button is offered only for nullable columns, and DisplayValue accepts null, a DateTime or
 * a parseable date string.
 */
using System;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
    public class DateEditPropertyBinding : ControlPropertyBinding{
        private DevExpress.XtraEditors.DateEdit mDateEdit;

        protected override void PostCreate(){
            base.PostCreate();
            mDateEdit = (DevExpress.XtraEditors.DateEdit) mControl;
            // Without a ColumnInfo the clear button stays hidden.
            mDateEdit.Properties.ShowClear = ( mColumnInfo != null ) && mColumnInfo.IsNullAllowed;
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            Variation.SetControlStyle( mDateEdit, false, style );

            if( value == null ){
                mDateEdit.EditValue = null;
            }
            else if( value is DateTime ){
                mDateEdit.EditValue = (DateTime) value;
            }
            else if( value is string ){
                // An unparseable string keeps the previous EditValue. Values of any other type are
                // ignored in the same way, though the style is still applied.
                try{
                    mDateEdit.EditValue = DateTime.Parse( (string) value );
                }
                catch{
                    // Just don't display it
                }
            }
        }
    }
}
