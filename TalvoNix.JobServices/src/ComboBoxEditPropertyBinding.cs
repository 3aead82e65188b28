using System;
using System.Windows.Forms;
using DxEdit = DevExpress.XtraEditors;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices{
    public class ComboBoxEditPropertyBinding : ControlPropertyBinding{
        private DxEdit.ComboBoxEdit mComboBox;

        /// <summary>
        /// Does not call base. Limited lists report changes on selection; free text lists report
        /// them on Validating.
        /// </summary>
        protected override void PostCreate(){
            mComboBox = (DxEdit.ComboBoxEdit) mControl;

            object[] predefinedValues;

            // Use the row aware factory for predefined values if this is a row
            // aware predefined values combo box
            if( mColumnInfo.IsRowSpecificPredefinedValues ){
                // Row-specific values depend on the records now loaded, so they are read again
                // each time the popup opens.
                predefinedValues = mColumnInfo.mChildFactory.GetPredefinedValues( mColumnInfo.mColumnName, this.mRecordDialogController.GetBusinessObjects() );
            }
            else{
                predefinedValues = mColumnInfo.mChildFactory.GetPredefinedValues( mColumnInfo.mColumnName );
            }

            Utility.ConfigureComboBox( null, mComboBox.Properties, predefinedValues, !mColumnInfo.IsLimitedToPredefinedValues, mColumnInfo.IsNullAllowed );

            if( mColumnInfo.IsLimitedToPredefinedValues ){
                mComboBox.SelectedIndexChanged += mRecordDialogController.mValueChangedHandler;
            }
            else{
                mComboBox.Validating += mRecordDialogController.mValidatingHandler;
            }

            if( mColumnInfo.IsRowSpecificPredefinedValues ){
                // Update the values when the pop-up box opens
                mComboBox.QueryPopUp += HandleQueryPopUp;
            }
        }

        protected override void Remove(){
            // Must mirror the choice made in PostCreate so the same handler that was added is
            // removed.
            if( mColumnInfo.IsLimitedToPredefinedValues ){
                mComboBox.SelectedIndexChanged -= mRecordDialogController.mValueChangedHandler;
            }
            else{
                mComboBox.Validating -= mRecordDialogController.mValidatingHandler;
            }

            if( mColumnInfo.IsRowSpecificPredefinedValues ){
                mComboBox.QueryPopUp -= HandleQueryPopUp;
            }
        }

        private void HandleQueryPopUp( object sender, System.ComponentModel.CancelEventArgs e ){
            this.RefreshChoices();
        }

        public void RefreshChoices(){
            object[] predefinedValues;

            // Use the row aware factory for predefined values if this is a row
            // aware predefined values combo box
            if( mColumnInfo.IsRowSpecificPredefinedValues ){
                predefinedValues = mColumnInfo.mChildFactory.GetPredefinedValues( mColumnInfo.mColumnName, this.mRecordDialogController.GetBusinessObjects() );
            }
            else{
                predefinedValues = mColumnInfo.mChildFactory.GetPredefinedValues( mColumnInfo.mColumnName );
            }

            // Update the values
            mComboBox.Properties.Items.Clear();
            mComboBox.Properties.Items.AddRange( predefinedValues );

            // decide whether the pop up list should show the size grip or not -
            // only allow it to do so if the list is longer than the drop down rows
            mComboBox.Properties.PopupSizeable = predefinedValues.Length > mComboBox.Properties.DropDownRows;
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            DxEdit.ComboBoxEdit box = (DxEdit.ComboBoxEdit) mControl;
            
            // As far as I can tell, the combo box edit (with a list of strings as
            // its items property) will return a string for the Text property and null 
            // for the SelectedText property.  Therefore, this method will never
            // be called with a string as the value parameter (given the way we use them).
            if( (value is double) || (value is string) || (!box.Properties.Items.Contains( value )) ){
                base.DisplayValue( value, style );
            }
            else{
                Variation.SetControlStyle( mControl, false, style );
                box.SelectedItem = value;
            }
        }
    }
}
