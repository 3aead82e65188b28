/*
 * Binds a RichEditControlEx whose bound value is RTF text, hooking Validating through
 * base.PostCreate.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    public class RichTextEditPropertyBinding : ControlPropertyBinding{
        private RichEditControlEx mRichTextEdit;

        protected override void PostCreate(){
            base.PostCreate();
            mRichTextEdit = (RichEditControlEx) mControl;
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            Variation.SetControlStyle( mRichTextEdit, false, style );

            // Null clears the RTF and a string is assigned as RTF. Any other type throws an
            // Exception naming that type, for example Int32.
            if( value == null ){
                mRichTextEdit.RtfText = null;
            }
            else if( value is string ){
                mRichTextEdit.RtfText = (string) value;
            }
            else{
                throw new Exception( "Attempt to set edit value of RichEditControl with something other than string or null: " + value.GetType().Name );
            }
        }
    }
}
