/*
 * Binds a WinForms DateTimePicker, hooking Validating through base.PostCreate, and shows DateTime
 * values or parseable date strings.
 */
using System;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
    public class DateTimePickerPropertyBinding : ControlPropertyBinding{
        private DateTimePicker mDateTimePicker;

        protected override void PostCreate(){
            base.PostCreate();
            mDateTimePicker = (DateTimePicker) mControl;
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            Variation.SetControlStyle( mDateTimePicker, false, style );

            // Null and other types change only the style, so the picker keeps showing its previous
            // Value.
            if( value is DateTime ){
                mDateTimePicker.Value = (DateTime) value;
            }
            else if( value is string ){
                // Parse failures are swallowed; for example, "abc" leaves the old date shown.
                try{
                    mDateTimePicker.Value = DateTime.Parse( (string) value );
                }
                catch{
                    // Just don't display it
                }
            }
        }
    }
}
