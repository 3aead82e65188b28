using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.DataAccess;
using DxCtrl = DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace TalvoNix.JobServices
{

    // passed to listeners that may customize the display style
    // of a bound control.
    public class CustomizeControlStyleEventArgs
    {
        public ControlPropertyBinding Binding{ get; private set; }
        public BusinessObject[] BusinessObjects{ get; private set; }
        public DisplayStyle Style{ get; set; }

        public CustomizeControlStyleEventArgs( ControlPropertyBinding binding, BusinessObject[] businessObjects, DisplayStyle style ){
            Binding = binding;
            BusinessObjects = businessObjects;
            Style = style;
        }
    }

    /// <summary>
    /// Holds the parent control for which a control to focus is requested.
    /// A subscriber fills in the ControlToFocus property.
    /// </summary>
    public class ControlToFocusRequestedEventArgs : EventArgs{
        private Control mParentControl;
        private Control mControlToFocus;

        public ControlToFocusRequestedEventArgs( Control parentControl ){
            mParentControl = parentControl;
        }

        public Control ParentControl{
            get{ return mParentControl; }
        }

        public Control ControlToFocus{
            get{ return mControlToFocus; }
            set{ mControlToFocus = value; }
        }
    }

    /// <summary>
    /// Associates a Control with a property on a BusinessObject. A subclass of
    /// ControlPropertyBinding handles each kind of control (TextBox, DateEdit,
    /// ComboBoxEdit, etc).
    /// </summary>
    /// <remarks>
    /// <para>CreateBinding chooses the binding type from the type of the control,
    /// registers formatable columns with the controller's DecimalPrecisionController
    /// and hooks the controller's handlers to the control.</para>
    /// </remarks>
    /// <seealso cref="RecordDialogController"/>
    public class ControlPropertyBinding{
        public ColumnInfo mColumnInfo;
        public PropertyInfo mPropertyInfo;
        public Control mLabel;
        public String mCaption;
        public bool IsReadOnly;

        protected RecordDialogController mRecordDialogController;
        protected Control mControl;
        protected Type mFieldType;
        protected bool mIsGroupColumn;

        protected bool mIsEnabledWhenNew;
        internal object mPermanentDisplayStyle = null;

        protected static Type mDoubleType = typeof( double );
        protected static Type mFloatType = typeof( float );
        protected static Type mGuidType = typeof( System.Guid );
        protected static Type mStringType = typeof( String );
        protected static Type mIntType = typeof( int );
        protected static Type mDateTimeType = typeof( DateTime );

        protected static object[] mEmptyIndex = new object[0];

        /// <summary>
        /// Picks the binding by the first matching control type, so the order of the tests matters:
        /// a control that derives from more than one listed type gets the earliest one. Anything
        /// unmatched gets the base binding, which only shows text and hooks validation.
        /// </summary>
        public static ControlPropertyBinding CreateBinding( RecordDialogController controller, Control control,
                                                            ColumnInfo columnInfo, PropertyInfo propertyInfo,
                                                            bool isGroupColumn ){
            ControlPropertyBinding binding = null;

            if( control is TextBoxBase ){
                binding = new TextBoxPropertyBinding();
            }
            else if( control is DxCtrl.LookUpEdit ){
                binding = new LookUpEditPropertyBinding();
            }
            else if( control is CheckBox ){
                binding = new CheckBoxPropertyBinding();
            }
            else if( control is RadioButton ){
                binding = new RadioButtonPropertyBinding();
            }
            else if( control is DateTimePicker ){
                binding = new DateTimePickerPropertyBinding();
            }
            else if( control is DxCtrl.DateEdit ){
                binding = new DateEditPropertyBinding();
            }
            else if( control is DxCtrl.ComboBoxEdit ){
                binding = new ComboBoxEditPropertyBinding();
            }
            else if( control is UserInterface.RichEditControlEx ){
                binding = new RichTextEditPropertyBinding();
            }
            else if( control is UserInterface.GridCellControl ){
                binding = new GridCellPropertyBinding();
            }
            else {
                binding = new ControlPropertyBinding();
            }

            // Formatable columns are registered with the DecimalPrecisionController before the
            // binding exists, so the control carries its number format from the start;
            // RemoveBinding undoes this.
            if( columnInfo != null && columnInfo.IsFormatable ){
                controller.DPController.AddControl( control, columnInfo.DecimalPrecision, columnInfo.FieldFormat );
            }

            binding.mRecordDialogController = controller;
            binding.mColumnInfo = columnInfo;
            binding.mPropertyInfo = propertyInfo;
            binding.mControl = control;
            // The field type always comes from the property, so propertyInfo must not be null even
            // when a column is given.
            binding.mFieldType = propertyInfo.PropertyType;
            binding.mIsGroupColumn = isGroupColumn;

            // PostCreate runs last because subclasses read the controller, column, property and
            // control set just above.
            binding.PostCreate();

            return binding;
        }



        public ControlPropertyBinding() {

        }

        /// <summary>
        /// The property on a BusinessObject has
        /// been associated with this Control through the binding
        /// mechanism in <code>RecordDialogController</code> and <code>BusinessObject</code>.
        /// </summary>
        /// <param name="bo">BusinessObject interested in sharing its property value
        /// with the connected Control.</param>
        /// <remarks>This method relies on reflection. If the instance is null,
        /// the attempt is logged. It then attempts to
        /// <code>GetValue</code> for the PropertyInfo that's been bound
        /// to the control during initilization; a TargetException is logged
        /// and rethrown.</remarks>
        public object GetValue( BusinessObject bo ){
            try{
                // A null instance is only logged here, not rejected; the reflection call below
                // then raises TargetException for an instance property, which is logged and
                // rethrown.
                if( bo == null ){
                    LogManager.Log( Level.Information, "**Attempt to get property from null instance at :\n" +
                                    new  StackTrace().ToString() );
                }
                return mPropertyInfo.GetValue( bo, mEmptyIndex );
            }catch( System.Reflection.TargetException e ){
                LogManager.Log( Level.Information, "Error reading from property " + mPropertyInfo.Name + " on instance: " + bo );
                LogManager.Log( e.InnerException );
                LogManager.Log( e );
                throw;
            }
        }

        /// <summary>
        /// returns the column's display value, or the property value when there is no column.
        /// Dates without a time of day are returned as short date strings.
        /// </summary>
        public object GetDisplayValue(BusinessObject bo)
        {
            object val = null;

            if( mColumnInfo != null ){
                // With a column, the value comes from the business object's display value for that
                // column, not from the bound property.
                val = bo.GetDisplayColumnValue( mColumnInfo.mColumnName );
            }
            else{
                val = GetValue( bo );
            }

            if( mFieldType == mDateTimeType && val is DateTime ){
                DateTime date = (DateTime) val;

                // Only midnight dates become short date strings, so a date with a time of day
                // stays a DateTime.
                if( date.TimeOfDay == TimeSpan.Zero ){
                    val = date.ToShortDateString();
                }
            }

            return val;
        }


        /// <summary>
        /// Return the <code>Control</code> the <code>ControlPropertyBinding</code>
        /// is acting on behalf of.
        /// </summary>
        /// <returns>the underlying Control.</returns>
        public Control Control{
            get{ return mControl; }
        }

        /// <summary>
        /// Returns the mColumnName of the undelying ColumnInfo for a delegated,
        /// or the Name of the PropertyInfo for the Control or null if neither
        /// is available.
        /// </summary>
        public string PropertyOrColumnName{
            get{
                if( mColumnInfo != null ){
                    return mColumnInfo.mColumnName;
                }
                else if( mPropertyInfo != null ){
                    return mPropertyInfo.Name;
                }
                return null;
            }
        }

        /// <summary>
        /// Indicates whether operations should be performed on ALL
        /// of the GroupByBusinessObjects, not just the FirstSelectedObject.
        /// Example: when a certain field, such as warehouse, is changed,
        /// it should normally be changed in all of the items, not just the one
        /// selected.
        /// </summary>
        public Boolean IsGroupColumn{
            get{ return mIsGroupColumn; }
        }


        /// <summary>
        /// Certain controls need to have different behavior while in
        /// InsertMode, ie while a new object is being created.
        /// </summary>
        public Boolean IsEnabledWhenNew{
            get{ return mIsEnabledWhenNew; }
            set{ mIsEnabledWhenNew = value; }
        }

        /// <summary>
        /// Prevents the RecordDialogController from changing the control without
        /// explicit instruction.
        /// </summary>
        /// <param name="permanent">The DisplayStyle the control keeps.</param>
        public void SetPermanentDisplayStyle( DisplayStyle permanent ){
            mPermanentDisplayStyle = permanent;
        }

        /// <summary>
        /// Allows the RecordDialogController to alter the underlying Control's
        /// appearence corresponding to the state of the data.
        /// </summary>
        public void ClearPermanentDisplayStyle(){
            mPermanentDisplayStyle = null;
        }

        /// <summary>
        /// Removes the binding from the Control and the BusinessObjects.
        /// </summary>
        public static void RemoveBinding( ControlPropertyBinding binding ){
            // The control leaves the DecimalPrecisionController first, then the subclass unhooks
            // its own events.
            binding.mRecordDialogController.DPController.RemoveControl( binding.Control );
            binding.Remove();
        }

        /// <summary>
        /// Called when the control is disabled due to lack of business object
        /// </summary>
        public virtual void Disable(){
            mControl.Enabled = false;

            // Labels only lose their text; they get none of the colour resets below.
            if( mControl is Label ){
                mControl.Text = "";
            }
            else if( mControl is TextBoxBase ){
                mControl.ForeColor = SystemColors.ControlDark;
                mControl.BackColor = SystemColors.Control;
                mControl.Text = "";
                if( mControl is UserInterface.TextBoxEx ){
                    ((UserInterface.TextBoxEx) mControl).CustomBackColor = System.Drawing.Color.Empty;
                    ((UserInterface.TextBoxEx) mControl).CustomForeColor = System.Drawing.Color.Empty;
                    ((UserInterface.TextBoxEx) mControl).CustomImage = null;
                    mControl.Refresh();
                }
            }
            else if( mControl is DxCtrl.BaseEdit ){
                ((DxCtrl.BaseEdit) mControl).Properties.AppearanceDisabled.ForeColor = SystemColors.ControlDark;
                ((DxCtrl.BaseEdit) mControl).Properties.AppearanceDisabled.BackColor = SystemColors.Control;
                ((DxCtrl.BaseEdit) mControl).EditValue = null;
            }
        }

        /// <summary>
        /// Called by form's controller to notify the control that it should
        /// display the value it has received.
        /// </summary>
        /// <param name="value">The value to display. Doubles and time-only
        /// DateTimes are formatted; anything else is shown as its string.</param>
        public virtual void DisplayValue( object value, DisplayStyle style ){
            // save the state of the text box - if the text is selected
            // then indicate that the user is likely to be typing and would like
            // that to continue despite our mucking with the text
            bool wasAllTextSelected = this.IsAllTextSelected;

            try{

                // The style is set before the text changes so a value shown after a varies state
                // loses the varies look.
                Variation.SetControlStyle( mControl, false, style );

                if( value is double ){
                    // A null provider makes ToString use the current culture.
                    IFormatProvider provider = null;

                    // use the provider from the common band, which may take the currency
                    // of the business object into account when creating the provider
                    if( mRecordDialogController.Factory.IsCurrencyFormatColumn( mColumnInfo ) ){
                        // The provider reflects the common currency of every bound record, or the
                        // Varies currency when they differ.
                        UserInterface.DecimalPrecisionController.GetFormatString
                            ( mColumnInfo.DecimalPrecision, mColumnInfo.FieldFormat, this.GetCommonCurrency(), out provider );
                    }

                    // The "r" round-trip format keeps every digit of the double, so precision is
                    // never cut here; the DecimalPrecisionController handles display precision.
                    mControl.Text = ((double) value).ToString( "r", provider );
                    return;
                }
                else if( value is DateTime ){
                    DateTime date = (DateTime) value;

                    // Dates in columns that are not time-only fall through to ToString below,
                    // which shows date and time.
                    if( mColumnInfo?.IsTimeOnly == true ){
                        mControl.Text = date.ToString( "t" );
                        return;
                    }
                }

                mControl.Text = (value == null) ? string.Empty : value.ToString();
            }
            finally{
                // reset the selection point if the text was all selected
                if( wasAllTextSelected ){
                    // Runs in finally so the selection comes back even after an early return or a
                    // throw.
                    this.SelectAllText();
                }
            }
        }

        /// <summary>
        /// determine if all of the text is selected in the text box (or text editor control). We use this
        /// to determine if the user wanted all of the text to be selected or not
        /// </summary>
        private bool IsAllTextSelected{
            get{
                bool isAllTextSelected = false;

                if( this.mControl is TextBoxBase ){
                    TextBoxBase textBox = (TextBoxBase) this.mControl;
                    int selectionLength = textBox.SelectionLength;
                    // An empty box with nothing selected counts as not all selected, so an empty
                    // selection is never restored.
                    isAllTextSelected = selectionLength > 0 && selectionLength == textBox.TextLength;
                }

                return isAllTextSelected;
            }
        }

        private void SelectAllText(){
            UserInterface.HDBaseForm.SelectAllText( this.mControl );
        }


        /// <summary>
        /// Certain columns have a format that's dependent on the currency of the object. This
        /// indicates whether the format depends on the object's currency.
        /// </summary>
        public bool IsCurrencyDependent{
            get{ return mColumnInfo != null && mColumnInfo.mIsCurrencyDependentColumn; }
        }

        public void RefreshCurrencySymbol(){
            // If the column is formatable, formatted as a currency, and part of a
            // currency aware factory, we'll refresh the control's format
            if( mColumnInfo != null && mColumnInfo.IsFormatable &&
                mRecordDialogController.Factory.IsCurrencyAware &&
                mRecordDialogController.Factory.IsCurrencyFormatColumn( mColumnInfo ) ){
                ICurrency currency = this.GetCommonCurrency();

                // if the currency is known, allow the decimal precision controller to use it
                if( currency != null ){
                    // Registering the control again refreshes its format with the currency symbol.
                    mRecordDialogController.DPController.AddControl( mControl, mColumnInfo.DecimalPrecision, mColumnInfo.FieldFormat, currency );
                }
                // otherwise, the currency varies - use the special Varies currency
                else{
                    mRecordDialogController.DPController.AddControl( mControl, mColumnInfo.DecimalPrecision, mColumnInfo.FieldFormat, CurrencyUtils.VariesCurrency );
                }
            }
        }

        /// <summary>
        /// Needs at least one business object and a column; an empty list makes indexing the first
        /// item throw.
        /// </summary>
        private ICurrency GetCommonCurrency(){
            // Get all of the business objects
            ArrayList allTheBusinessObjects = mRecordDialogController.GetBusinessObjects();

            // Assume the currency of the text is the currency of the first business object
            ICurrency commonCurrency = ((BusinessObject) allTheBusinessObjects[0]).GetDisplayedCurrency( this.mColumnInfo.mColumnName );

            // see if any of the objects disagree
            for( int i = 1; commonCurrency != null && i < allTheBusinessObjects.Count; i++){
                // object.Equals is used so a null currency on a later object counts as a
                // difference without throwing.
                if( !object.Equals( ((BusinessObject) allTheBusinessObjects[i]).GetDisplayedCurrency( this.mColumnInfo.mColumnName ), commonCurrency ) ){
                    // found an object with a different currency - stop and indicate the value varies
                    commonCurrency = null;
                }
            }

            return commonCurrency;
        }

        public virtual void DisplayVaries( DisplayStyle style ){
            Variation.SetControlStyle( mControl, true, style );
        }

        protected virtual void PostCreate(){
            // The base hooks Validating; subclasses that override PostCreate without calling base
            // must hook their own change event.
            mControl.Validating += mRecordDialogController.mValidatingHandler;
        }

        protected virtual void Remove(){
            mControl.Validating -= mRecordDialogController.mValidatingHandler;
        }

    }
}
