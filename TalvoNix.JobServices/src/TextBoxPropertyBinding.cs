/*
 * Configures a TextBoxBase from its column after base.PostCreate hooks Validating. The column can
 * set a maximum length for strings, upper-casing and password masking, and multiline boxes accept
 * Tab and Return. When mIsLevelStyleUsed is true, displaying a value or varies also applies or
 * clears TextBoxEx level styling.
 */
using System.Windows.Forms;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
    public class TextBoxPropertyBinding : ControlPropertyBinding{
        /// <summary>
        /// When true, the control must be a TextBoxEx, or the casts in DisplayValue and
        /// DisplayVaries throw.
        /// </summary>
        public bool mIsLevelStyleUsed = false;

        protected override void PostCreate(){
            base.PostCreate();

            // Only string properties get a MaxLength, taken from the column. This line relies on a
            // ColumnInfo being present.
            if( mFieldType == mStringType ){
                ((TextBoxBase) mControl).MaxLength = mColumnInfo.Length;
            }

            // The as-cast yields null for other TextBoxBase types such as RichTextBox, so the
            // settings below apply only to TextBox.
            TextBox textBox = this.Control as TextBox;

            if (textBox != null && mColumnInfo != null && mColumnInfo.IsAllCaps) {
                textBox.CharacterCasing = CharacterCasing.Upper;
            }

            // Multiline boxes keep Tab and Enter as text instead of moving focus or pressing the
            // default button.
            if (textBox != null && textBox.Multiline) {
                textBox.AcceptsTab = true;
                textBox.AcceptsReturn = true;
            }

            if ( textBox != null && mColumnInfo != null && mColumnInfo.IsPassword) {
                textBox.PasswordChar = '*';
            }
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            base.DisplayValue( value, style );
            // The level style runs after base.DisplayValue has already set the text and the
            // standard style.
            if( mIsLevelStyleUsed ){
                Variation.SetTextBoxLevelStyle( (TextBoxEx) mControl, style );
            }
        }

        public override void DisplayVaries(DisplayStyle style){
            base.DisplayVaries (style);
            // Resets the TextBoxEx custom colours and image, the same reset that Disable performs.
            if( mIsLevelStyleUsed ){
                ((TextBoxEx) mControl).CustomBackColor = System.Drawing.Color.Empty;
                ((TextBoxEx) mControl).CustomForeColor = System.Drawing.Color.Empty;
                ((TextBoxEx) mControl).CustomImage = null;
            }
        }

    }
}
