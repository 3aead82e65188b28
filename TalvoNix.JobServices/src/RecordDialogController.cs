#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

#endregion

namespace TalvoNix.JobServices
{
    #region RecordDialogController Class

    public class RecordDialogController : DisposableBaseController, IUndoableController, IActionConsumer, INavigatorCallback
    {
        #region Public Members

        /// <summary>
        /// Holds a string of the New button name.
        /// </summary>
        public static readonly string mNewText		    = UIContent.ButtonNew;
        public static readonly string mLastText 		= UIContent.ButtonLast;
        public static readonly string mPrevText 		= UIContent.ButtonPrev;
        public static readonly string mNextText 		= UIContent.ButtonNext;

        /// <summary>
        /// This delegate is used for the IsRecordDirty2 event.
        /// </summary>
        public delegate bool IsRecordDirtyEventHandler(BusinessObject[] businessObjects, Guid[] snapshots);

        /// <summary>
        /// This delegate is used for the PostValidate event.
        /// </summary>
        public delegate bool PostValidateEventHandler(Job job, ArrayList businessObjects);

        /// <summary>
        /// This delegate is used for the NewBusinessObjectRequest event.
        /// </summary>
        public delegate BusinessObject NewBusinessObjectRequestEventHandler(RecordDialogController sender);

        /// <summary>
        /// This delegate is used for the ControlToFocusRequested event.
        /// </summary>
        public delegate void ControlToFocusRequestedEventHandler(RecordDialogController controller, ControlToFocusRequestedEventArgs e);

        /// <summary>
        /// This delegate is used for the CustomizeControlStyle event.
        /// </summary>
        public delegate void CustomizeControlStyleEventHandler(object sender, CustomizeControlStyleEventArgs e);

        /// <summary>
        /// This delegate is used for the RecordDialogActivated event.
        /// </summary>
        public delegate void RecordDialogActivatedEventHandler(RecordDialogController controller);

        /// <summary>
        /// This event is triggered when the record is about to be closed.
        /// </summary>
        public event IsRecordDirtyEventHandler IsRecordDirty2;

        /// <summary>
        /// This event is triggered when the form is about to be closed.
        /// </summary>
        public event EventHandler FormAboutToClose;

        /// <summary>
        /// This event is triggered after the business objects have been set.
        /// </summary>
        public event EventHandler BusinessObjectsSet;

        /// <summary>
        /// This event is triggered after the controls have been udpated with new business objects.
        /// </summary>
        public event EventHandler ControlsUpdated;

        /// <summary>
        /// This event is triggered when the OK button is clicked and the record is commited.
        /// </summary>
        public event EventHandler Committed;

        /// <summary>
        /// This event is triggered when an undo action is requested.
        /// </summary>
        public event UndoRequestHandler UndoRequest;

        /// <summary>
        /// This event is triggered right before the business objects are committed.  If the
        /// event handler returns false, then the commit is aborted.
        /// </summary>
        public event PostValidateEventHandler PostValidate;

        /// <summary>
        /// This event is triggered right after the record dialog is activated.
        /// </summary>
        public static event RecordDialogActivatedEventHandler RecordDialogActivated;

        /// <summary>
        /// This event is triggered if the user has hit the New button.
        /// </summary>
        public event NewBusinessObjectRequestEventHandler NewBusinessObjectRequest;

        /// <summary>
        /// Occurs when a control to focus on needs to be determined.
        /// </summary>
        public event ControlToFocusRequestedEventHandler ControlToFocusRequested;

        /// <summary>
        /// Occurs when a control's permanent style is either searched for, or initialized.
        /// </summary>
        public event CustomizeControlStyleEventHandler CustomizeControlStyle;

        /// <summary>
        /// Gets or sets a value indicating whether the controller should prompt to
        /// commit the changes when the dialog is closing.  By default, this is True.
        /// </summary>
        public bool PromptToCommitWhenClosing { get; set; } = true;

        #endregion

        #region Private and Protected Members

        /// <summary>
        /// Used to store all bindings by control.
        /// </summary>
        private System.Collections.Hashtable mBindings = new Hashtable();

        /// <summary>
        /// Used to store all bindings by their arrays
        /// </summary>
        private System.Collections.Hashtable mBindingsByName = new Hashtable();

        /// <summary>
        /// Used to store all of the saved values.
        /// </summary>
        private System.Collections.Hashtable mGroupValues = new Hashtable();

        /// <summary>
        /// Used to store all active caches based on business objects.
        /// </summary>
        private static System.Collections.Hashtable mOpenBusinessObjects = new Hashtable();

        /// <summary>
        /// Used to store a list of all business objects opened.
        /// </summary>
        private static ArrayList mOpenObjects = new ArrayList();

        /// <summary>
        /// Used to store the combo box look-up controls.
        /// </summary>
        private Hashtable mBolucs;

        /// <summary>
        /// Used to store the controls in the controls based on the combo box look-up controller.
        /// </summary>
        private Hashtable mBolucControls;

        /// <summary>
        ///  Used to store the columns in the controls based on the combo box look-up controller.
        /// </summary>
        private Hashtable mBolucColumns;

        /// <summary>
        /// Used to store an list of all controls modified.
        /// </summary>
        private ArrayList mChangedControls = new ArrayList();

        /// <summary>
        /// Used to determine if the controls are being updated.
        /// </summary>
        private bool mUpdatingControls;

        /// <summary>
        /// The job which the business objects are displayed.
        /// </summary>
        protected Job mJob;

        /// <summary>
        ///  The jobs which the business objects are displayed.
        /// </summary>
        protected Job[] mJobArray;

        /// <summary>
        /// Used currency job.
        /// </summary>
        protected Job mCurrencyJob;

        /// <summary>
        /// The control the dialog controller is contained in.
        /// </summary>
        [NonDisposable(SetToNull = true)]
        protected Control mParentControl;

        /// <summary>
        /// Used to determine if there are any action consumers.
        /// </summary>
        [NonDisposable(SetToNull = true)]
        protected IActionManager mActionManager;

        /// <summary>
        /// An array of business objects displayed on the record.
        /// </summary>
        protected BusinessObject[] mObjects;

        /// <summary>
        /// The BusinessObjectFactory for the business objects.
        /// </summary>
        protected BusinessObjectFactory mFactory;

        /// <summary>
        /// The type of business object displayed in the record.
        /// </summary>
        protected Type mBusinessObjectType;

        /// <summary>
        /// The controller which manages undoing.
        /// </summary>
        protected UndoController mUndoController;

        /// <summary>
        /// Used to store the UIDs of the business object.
        /// </summary>
        private Guid[] mSnapshots;

        /// <summary>
        /// The navigator object.
        /// </summary>
        private INavigator mNavigator;

        /// <summary>
        /// Used for the new, prev, next, ok, and cancel buttons on the parent control.
        /// The members directly represent those buttons.
        /// </summary>
        private Button mNewButton, mPrevButton, mOkButton, mCancelButton;

        /// <summary>
        /// The next button on the parent control.
        /// </summary>
        public Button mNextButton;

        /// <summary>
        /// Used to determine if any action was clicked.
        /// </summary>
        private bool mActionChosen;

        /// <summary>
        /// Used to determine if the record is a new(created) record.
        /// </summary>
        private bool mIsNew;

        /// <summary>
        /// The event handler for when the accept button is invoked.
        /// </summary>
        private EventHandler mAcceptButtonHandler;

        /// <summary>
        /// The event handler for when the cancel button is invoked.
        /// </summary>
        private EventHandler mCancelButtonHandler;

        /// <summary>
        /// The event handler for when the cancel key up key is invoked.
        /// </summary>
        private KeyEventHandler mCancelKeyUpHandler;

        /// <summary>
        /// The event handler for when the new button is invoked.
        /// </summary>
        private EventHandler mNewButtonHandler;

        /// <summary>
        /// The event handler for when the previous button is invoked.
        /// </summary>
        private EventHandler mPreviousHandler;

        /// <summary>
        /// The event handler for when the next button is invoked.
        /// </summary>
        private EventHandler mNextHandler;

        /// <summary>
        /// The event handler for when the control's visible property is changed.
        /// </summary>
        private EventHandler mVisibleChangedHandler;

        /// <summary>
        /// The event handler for when the a control's value is validating.
        /// </summary>
        internal CancelEventHandler mValidatingHandler;

        /// <summary>
        /// The event handler for when the a control's value is changed.
        /// </summary>
        internal EventHandler mValueChangedHandler;

        /// <summary>
        /// The event handler for when the business object is changed in the look-up edit controls.
        /// </summary>
        internal BusinessObjectChangedEventHandler mObjectChangedHandler;

        /// <summary>
        /// The event handler for when the display style changes.
        /// </summary>
        private EventHandler mDisplayStyleChangedHandler;

        /// <summary>
        /// The event handler for when the objects are updated.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mObjectsUpdatedHandler;

        /// <summary>
        /// The event handler for when the objects are deleted.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsDeletedEventHandler mObjectsDeletedHandler;

        /// <summary>
        /// The event handler when units of measure are updated.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mUnitsOfMeasureUpdatedHandler;

        /// <summary>
        /// The event handler when currencies are updated.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mCurrenciesUpdatedHandler;

        /// <summary>
        /// The event handler for when the look-up edit controls request a custom popup.
        /// </summary>
        private BusinessObjectLookUpController.CustomPopupRequestHandler mCustomPopupRequestHandler;

        /// <summary>
        /// The event handler for when the parent control close handler is invoked.
        /// </summary>
        private CancelEventHandler mDialogClosingHandler;

        /// <summary>
        /// The event handler for when the display currency is changed.
        /// </summary>
        private EventHandler<CurrentDisplayCurrencyChangedEventArgs> mCurrentDisplayCurrencyChangedHandler;

        /// <summary>
        /// The event handler for when the unit of measure view mode is changed.
        /// </summary>
        private EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> mUnitOfMeasureViewModeUpdatedHandler;

        /// <summary>
        /// The event handler for when the input control has requested information.
        /// </summary>
        private InputController.InputControlEventHandler mInputControlEventHandler;

        /// <summary>
        /// The event handler for when the input manager has changed.
        /// </summary>
        protected InputController.InputStatusEventHandler mInputStatusChangedEventHandler;

        /// <summary>
        /// The event handler for when the job is updated.
        /// </summary>
        private BusinessObjectFactory.BusinessObjectsUpdatedEventHandler mJobUpdatedHandler;

        /// <summary>
        /// The event handler for when the controls need to update their values.
        /// </summary>
        private Action<bool, string[]> mUpdateControlHandler;

        /// <summary>
        /// The event handler for when the navigator requires a refresh
        /// </summary>
        private EventHandler mNavigatorRefreshRequiredHandler;

        /// <summary>
        /// The event handler for when the form caption is being customized.
        /// </summary>
        private CustomizeCaptionEventHandler mCustomizeFormCaptionHandler;

        /// <summary>
        /// The event handler for when the tab caption is being customized.
        /// </summary>
        private CustomizeCaptionEventHandler mCustomizeTabCaptionHandler;

        /// <summary>
        /// This class is used to store the reference of the recorddialogcontroller to the appropriate form.
        /// </summary>
        private class Cache : DisposableBaseController
        {
            /// <summary>
            /// Shared counter across all dialogs. Each creation or activation takes the next value,
            /// so a larger Id means more recently active.
            /// </summary>
            public static long ID = 0;

            [NonDisposable]
            private Form mDialog;

            [NonDisposable(SetToNull = true)]
            private RecordDialogController mController;

            private long mId;

            private bool mNotifyWhenActivated;

            public Cache(Form dlg, RecordDialogController controller)
            {
                mDialog = dlg;
                mController = controller;
                // The static counter is incremented without synchronization; this assumes the GUI
                // thread is the only caller.
                mId = ID += 1;
                mNotifyWhenActivated = true;

                mDialog.Activated += mDialog_Activated;
            }

            public void Activate()
            {
                if (mDialog != null)
                {
                    // The flag is cleared around a programmatic Activate so the static
                    // RecordDialogActivated fires only for user activation.
                    mNotifyWhenActivated = false;
                    mDialog.Activate();
                    mNotifyWhenActivated = true;
                }
            }

            public Form Dialog
            {
                get
                {
                    return mDialog;
                }
                set
                {
                    mDialog = value;
                }
            }

            public RecordDialogController Controller
            {
                get
                {
                    return mController;
                }
            }

            public long Id
            {
                get
                {
                    return mId;
                }
                set
                {
                    mId = value;
                }
            }

            public override void HDDispose()
            {
                if (!IsHDDisposed)
                {
                    // Unhooked once. The dialog is not disposed here, because it is marked
                    // NonDisposable.
                    mDialog.Activated -= mDialog_Activated;
                    base.HDDispose();
                }
            }

            private void mDialog_Activated(object sender, EventArgs e)
            {
                // Every activation bumps the id, even a programmatic one, so ResetVisibleDialog
                // prefers the last dialog the user saw.
                mId = ID += 1;
                if (mNotifyWhenActivated)
                {
                    mController.OnRecordDialogActivated();
                }
            }
        }

        private enum ButtonSearchMethod
        {
            FormProperty = 1,
            DialogResult = 2,
            ExactMatch = 3,
            Contains = 4
        }

        /// <summary>
        /// This holds a list of all images used for pick registers.
        /// </summary>
        private Hashtable mPickRegisterImages = new Hashtable();

        /// <summary>
        /// Used to determine if the form has been initialized.
        /// </summary>
        private bool mInitialized;

        /// <summary>
        /// Used to determine if the record is dirty.  Dirty meaning the user has changed
        /// the business objects.
        /// </summary>
        private bool mIsRecordDirty;

        /// <summary>
        /// Used to determine if the user has hit the cancel button.
        /// User must be holding down the Alt key to hit the cancle key up.
        /// </summary>
        private bool mWaitForCancelKeyUp;

        /// <summary>
        /// The returned result of the validation error if any.
        /// </summary>
        private ValidationResult mResult;

        /// <summary>
        /// Holds the tab depth of the textbox with the smallest depth.
        /// </summary>
        private int mTabDepth = 1000;

        /// <summary>
        /// Holds the tab depth of the textbox with the smallest tab index.
        /// </summary>
        private int mTabIndex = 1000;

        /// <summary>
        /// Invoked updates lock object.
        /// </summary>
        private Object mInvokedUpdatesLockObject = new Object();

        /// <summary>
        /// Keeps track of all controls that have requested to be updated.
        /// </summary>
        private HashSet<string> mInvokedUpdates = new HashSet<string>();

        /// <summary>
        /// The DP controller associated with this recorddialog createcontroller.
        /// </summary>
        private DecimalPrecisionController mDpController;

        /// <summary>
        /// Used to determine if the parent control is a form.
        /// </summary>
        protected bool mParentIsForm;

        /// <summary>
        /// The control which currently holds the focus.
        /// </summary>
        private Control mFocusedControl;

        /// <summary>
        /// Used to determine if the cancel command is supported.  It's set to True by default.
        /// To prevent any cancelling, then set to False or to see if it can be cancelled: IsCancelSupported
        /// </summary>
        private bool mIsCancelSupported;

        /// <summary>
        /// True when the parent control is a modal and its Close method has been called but a pending
        /// validation error has forced the commit to be cancelled. Used NOT to call the RecordDialogController.Cancel
        /// method when a modal review dialog is canceled.
        /// </summary>
        private bool mIsModalCloseCancelled;

        /// <summary>
        /// Used to determine if the select object row is required.
        /// </summary>
        private bool mIsSelectObjectRowRequired;
        #endregion

        #region Constructor
        /// <summary>
		/// Creates a new recorddialogcontroller given a parent control, factory, and object type.
		/// </summary>
		/// <param name="job">The job which the business objects are contained.</param>
		/// <param name="parentControl">The parent control of this controller.</param>
		/// <param name="factory">The associated business object factory.</param>
		/// <param name="businessObjectType">The type of business object to create in.</param>
		public RecordDialogController(Job job, Control parentControl, BusinessObjectFactory factory, Type businessObjectType)
        {
            // Delegates are stored once so every unsubscribe uses the same instance.
            mAcceptButtonHandler = HandleAcceptButton;
            mCancelButtonHandler = HandleCancelButton;
            mCancelKeyUpHandler = HandleCancelKeyUp;
            mNewButtonHandler = HandleNewButton;
            mPreviousHandler = HandlePrevious;
            mNextHandler = HandleNext;
            mVisibleChangedHandler = HandleVisibleChanged;
            mValidatingHandler = HandleValidating;
            mValueChangedHandler = HandleValueChanged;
            mObjectChangedHandler = HandleBusinessObjectChanged;
            mDisplayStyleChangedHandler = this.HandleBolucDisplayStyleChanged;
            mObjectsUpdatedHandler = HandleBusinessObjectsUpdated;
            mObjectsDeletedHandler = HandleBusinessObjectsDeleted;
            mUnitsOfMeasureUpdatedHandler = HandleUnitsOfMeasureUpdated;
            mCurrenciesUpdatedHandler = HandleCurrenciesUpdated;
            mDialogClosingHandler = HandleDialogClosing;
            mCurrentDisplayCurrencyChangedHandler = this.HandleCurrentDisplayCurrencyChanged;
            mUnitOfMeasureViewModeUpdatedHandler = this.HandleUnitOfMeasureViewModeUpdated;
            mInputControlEventHandler = this.HandleInputControlInfoRequested;
            mInputStatusChangedEventHandler = this.HandleInputStatusChanged;
            mJobUpdatedHandler = this.HandleJobUpdated;
            mUpdateControlHandler = this.UpdateControlGUI;
            mCustomizeFormCaptionHandler = this.HandleCustomizeFormCaption;
            mCustomizeTabCaptionHandler = this.HandleCustomizeTabCaption;

            mJob = job;
            mJobArray = new Job[] { mJob };
            mCurrencyJob = job;
            mParentControl = parentControl;
            mFactory = factory;
            mBusinessObjectType = businessObjectType;
            mResult = new ValidationResult();
            mDpController = new DecimalPrecisionController();
            // Forms get buttons, snapshots, undo and close handling. Other parents only bind
            // controls and never snapshot.
            mParentIsForm = mParentControl is Form;
            mIsCancelSupported = true;//Cancel is supported by default


            // Buttons must be found before the click wiring below.
            InitializeButtons(mParentControl);

            Form form = mParentControl as Form;

            if (form == null)
            {
                form = mParentControl.FindForm();
            }

            if (form != null)
            {
                // A non-form parent still hooks the Load of its hosting form, if it has one, so
                // label captions are reapplied.
                form.Load += HandleFormLoad;
            }

            if (mParentIsForm)
            {
                //ok and cancel buttons
                if (mOkButton != null)
                {
                    mOkButton.Click += mAcceptButtonHandler;
                }
                if (mCancelButton != null)
                {
                    mCancelButton.Click += mCancelButtonHandler;
                }
                // The form variable is non-null here because the parent is itself a Form.
                form.Closing += mDialogClosingHandler;
                form.VisibleChanged += this.mVisibleChangedHandler;

                //undo
                mUndoController = new UndoController(this);

                //undo/redo handlers based on action manager
                if (mParentControl is HDBaseForm)
                {
                    mActionManager = ((HDBaseForm)mParentControl).ActionManager;
                    mActionManager.AddActionConsumer(this);
                    mActionManager.RequestCommitChanges += HandleRequestCommitChanges;
                }

                if (mParentControl is ICaptionController)
                {
                    ((ICaptionController)mParentControl).CaptionController.CustomizeFormCaption += mCustomizeFormCaptionHandler;
                    ((ICaptionController)mParentControl).CaptionController.CustomizeTabCaption += mCustomizeTabCaptionHandler;
                }
            }

            if (mNewButton != null)
            {
                mNewButton.Click += mNewButtonHandler;
            }
            if (mPrevButton != null)
            {
                mPrevButton.Click += mPreviousHandler;
                // Navigation buttons start disabled until a navigator confirms a neighbour exists.
                mPrevButton.Enabled = false;
            }
            if (mNextButton != null)
            {
                mNextButton.Click += mNextHandler;
                mNextButton.Enabled = false;
            }

            // These global sources outlive the dialog; HDDispose must remove each one.
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged += mCurrentDisplayCurrencyChangedHandler;
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated += mUnitOfMeasureViewModeUpdatedHandler;
            InputController.Instance.InputControlInfoRequested += mInputControlEventHandler;
            InputController.Instance.InputStatusChanged += mInputStatusChangedEventHandler;
            Variation.CustomColorsChanged += this.HandleCustomColorsChanged;
            JobFactory.GetFactory().BusinessObjectsUpdated += this.mJobUpdatedHandler;
            VisualStyleHelper.VisualStyleChanged += this.HandleVisualStyleChanged;
        }

        #endregion

        #region Methods

        /// <summary>
		/// Handles the visual style changed event for the dialog. Clears the pick register images cache
		/// and updates the picker image for each look up edit control.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The arguments for the event.</param>
		private void HandleVisualStyleChanged(object sender, EventArgs e)
        {
            // Cached images belong to the old style and are rebuilt on demand.
            mPickRegisterImages.Clear();

            if (mBolucColumns != null)
            {
                foreach (DictionaryEntry entry in mBolucColumns)
                {
                    LookUpEdit lkupEdit = (LookUpEdit)entry.Key;
                    ColumnInfo column = (ColumnInfo)entry.Value;

                    this.UpdatePickerImage(lkupEdit, column);
                }
            }
        }

        /// <summary>
        /// Handles the commit changes request. This requests the focused control to be validated.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleRequestCommitChanges(object sender, EventArgs e)
        {
            Control focus = HDBaseForm.FindFocusedControl(mParentControl);

            if (focus != null)
            {
                // The focused control's value is pushed through the same path as a value change,
                // so a commit requested elsewhere includes the pending edit.
                this.HandleValueChanged(focus, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the customize form caption request.
        /// </summary>
        /// <param name="controller">The caption's controller.</param>
        /// <param name="form">The form whose caption is being customized.</param>
        /// <param name="proposedCaption">The new caption.</param>
        /// <returns>The new caption.</returns>
        private string HandleCustomizeFormCaption(CaptionController controller, Form form, string proposedCaption)
        {
            if (this.HasAnyObjects)
            {
                // Caption from the first object plus job info. With no objects, null is returned.
                return CaptionController.AddJobInfoToCaption(string.Format(UIContent.RecordDialogControllerDefaultCaption, this.mObjects[0].ReadableName), this.mJob.ReadableCode,
                                                             this.mJob.Description);
            }

            return null;
        }

        /// <summary>
        /// Handles the customize tab caption request.
        /// </summary>
        /// <param name="controller">The caption's controller.</param>
        /// <param name="form">The form whose caption is being customized.</param>
        /// <param name="proposedCaption">The new caption.</param>
        /// <returns>The new caption.</returns>
        private string HandleCustomizeTabCaption(CaptionController controller, Form form, string proposedCaption)
        {
            if (this.HasAnyObjects)
            {
                return string.Format(UIContent.RecordDialogControllerDefaultCaption, this.mObjects[0].ReadableName);
            }

            return null;
        }

        /// <summary>
        /// Called when the record dialog is activated.
        /// </summary>
        private void OnRecordDialogActivated()
        {
            if (RecordDialogActivated != null)
            {
                RecordDialogActivated(this);
            }
        }

        /// <summary>
		/// Gets or sets the flag indicating if the cancel command is supported.
		/// <para>
		/// It's set to True by default. To prevent any cancelling, then set to False
		/// or to see if it can be cancelled: IsCancelSupported
		/// </para>
		/// </summary>
		/// <value>
		/// The flag indicating if the cancel command is supported.
		/// </value>
		public bool IsCancelSupported
        {
            get
            {
                return mIsCancelSupported;
            }
            set
            {
                // The flag also controls the cancel button, so disabling cancel greys it out.
                mIsCancelSupported = value;

                if (mCancelButton != null)
                {
                    mCancelButton.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Handles the form's visible changed event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleVisibleChanged(object sender, EventArgs e)
        {
            // Runs on hide as well, but only acts when the form becomes visible.
            if (mParentIsForm && ((Form)mParentControl).Visible)
            {
                if (mParentControl is ICaptionController)
                {
                    ((ICaptionController)mParentControl).CaptionController.RefreshFormCaption();
                }

                this.OnParentFormIsVisibleInternal();

                FocusFirstControl();
            }
        }

        /// <summary>
        /// Called right after the parent form is visible.
        /// </summary>
        protected virtual void OnParentFormIsVisibleInternal()
        {
        }

        /// <summary>
        /// Gets the look up controller associated with the control based on the property/column
        /// name provided.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public BusinessObjectLookUpController GetLookUpController(string propertyName)
        {
            ControlPropertyBinding binding = null;

            object tempValue = this.mBindingsByName[propertyName];

            // A name bound to several controls returns the first lookup among them.
            if (tempValue is ArrayList)
            {
                foreach (ControlPropertyBinding tempBinding in (ArrayList)tempValue)
                {
                    if (tempBinding.Control is LookUpEdit)
                    {
                        binding = tempBinding;

                        break;
                    }
                }
            }
            else if (tempValue is ControlPropertyBinding)
            {
                binding = (ControlPropertyBinding)tempValue;
            }

            if (binding != null && binding.Control is LookUpEdit)
            {
                return this.GetLookUpController((LookUpEdit)binding.Control);
            }

            return null;
        }

        /// <summary>
        /// Gets the look up edit controller associated with the specified look up edit control.
        /// </summary>
        /// <param name="lkupEdit"> </param>
        public BusinessObjectLookUpController GetLookUpController(LookUpEdit lkupEdit)
        {
            if (mBolucs == null)
            {
                return null;
            }

            return (BusinessObjectLookUpController)this.mBolucs[lkupEdit];
        }

        /// <summary>
        /// Determines if the control is bound.
        /// </summary>
        /// <param name="control">The control to test.</param>
        /// <returns>True if the control is bound, false otherwise.</returns>
        public bool IsControlBound(Control control)
        {
            if (mBindings == null)
            {
                return false;
            }

            return mBindings.Contains(control);
        }

        /// <summary>
        /// Gets the property name associated with the control.
        /// </summary>
        /// <param name="control">The control to get property name for.</param>
        /// <returns>The property name associated with the control.</returns>
        public string GetBoundPropertyName(Control control)
        {
            ControlPropertyBinding binding = (ControlPropertyBinding)mBindings[control];

            if (binding == null)
            {
                return null;
            }

            return binding.PropertyOrColumnName;
        }

        /// <summary>
        /// Adds a combo box editor to be managed by this controller.  The control is bound
        /// to the column provided.
        /// </summary>
        /// <param name="lkupEdit">The look up edit to bind.</param>
        /// <param name="column">The column to bind to.</param>
        internal void AddLookUpEdit(LookUpEdit lkupEdit, ColumnInfo column)
        {
            // Columns without a factory get no lookup controller.
            if (column.Factory != null)
            {
                if (this.mBolucs == null)
                {
                    this.mBolucs = new Hashtable();
                    this.mBolucControls = new Hashtable();
                    this.mBolucColumns = new Hashtable();
                }

                BusinessObjectLookUpController bolucontrol = (BusinessObjectLookUpController)this.mBolucs[lkupEdit];

                if (bolucontrol == null)
                {
                    // Library-sourced pickers need library access. Without it the control stays
                    // unmanaged.
                    Job job = column.UseLibraryJobInPickRegister ? Job.LoadJob("HDLibrary", true, false) : mJob;
                    if (job == null)
                    {
                        //If current user does not have access to the library job, then nothing can be here
                        return;
                    }

                    bolucontrol = new BusinessObjectLookUpController(job, column.Factory, null, lkupEdit, column.IsNullAllowed,
						column.LookupDisplayMember, column.LookupNullString);

                    bolucontrol.BusinessObjectChanged += this.mObjectChangedHandler;
                    bolucontrol.DisplayStyleChanged += this.mDisplayStyleChangedHandler;

                    this.mBolucs.Add(lkupEdit, bolucontrol);
                    this.mBolucControls.Add(bolucontrol, lkupEdit);
                    this.mBolucColumns.Add(lkupEdit, column);

                    if (column.IsPickSettingColumnValue)
                    {
                        if (column.IsCustomPopup == false)
                        {
                            bolucontrol.IsPickRegister = true;

                            if (mCustomPopupRequestHandler == null)
                            {
                                mCustomPopupRequestHandler = HandleCustomPopupRequest;
                            }

                            // Removed before added so a repeat call leaves exactly one
                            // subscription.
                            bolucontrol.CustomPopupRequest -= mCustomPopupRequestHandler;
                            bolucontrol.CustomPopupRequest += mCustomPopupRequestHandler;
                        }

                        UpdatePickerImage(lkupEdit, column);
                    }
                }

                // A lookup added after objects were set gets its owner now, because SetBolucOwners
                // has already run.
                if (this.HasAnyObjects)
                {
                    bolucontrol.SetOwner(this.GetBusinessObjects(), column);
                }
            }
        }

        /// <summary>
        /// Helper method to update and show the picker image.
        /// </summary>
        /// <param name="lkupEdit">The control to set the image on.</param>
        /// <param name="column">The column information</param>
        private void UpdatePickerImage(LookUpEdit lkupEdit, ColumnInfo column)
        {
            if (column.PickRegisterImageName != null)
            {
                Image pickerImage = (Image)this.mPickRegisterImages[column.PickRegisterImageName];

                if (pickerImage == null)
                {
                    // Images are cached by name. A failed load is not cached, so it is tried again
                    // next time.
                    pickerImage = ImageUtility.GetPickerImage(column.PickRegisterImageName, true);

                    if (pickerImage != null)
                    {
                        this.mPickRegisterImages.Add(column.PickRegisterImageName, pickerImage);
                    }
                }

                // The first editor button becomes the picker glyph. Editors without buttons are
                // left as they are.
                if (lkupEdit.Properties.Buttons.Count > 0)
                {
                    DevExpress.XtraEditors.Controls.EditorButton button = lkupEdit.Properties.Buttons[0];
                    button.Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
                    button.ImageLocation = DevExpress.XtraEditors.ImageLocation.TopLeft;
                    button.Image = pickerImage;
                }
            }
        }

        /// <summary>
        /// Removes a look up edit control from being managed by this controller.
        /// </summary>
        /// <param name="lkupEdit">The look up edit to remove.</param>
        internal void RemoveLookUpEdit(LookUpEdit lkupEdit)
        {
            if (this.mBolucs != null && this.mBolucControls != null)
            {
                BusinessObjectLookUpController bolucontrol = (BusinessObjectLookUpController)this.mBolucs[lkupEdit];

                if (bolucontrol != null)
                {
                    bolucontrol.DisplayStyleChanged -= this.mDisplayStyleChangedHandler;
                    bolucontrol.BusinessObjectChanged -= this.mObjectChangedHandler;

                    this.mBolucs.Remove(lkupEdit);
                    this.mBolucControls.Remove(bolucontrol);
                    this.mBolucColumns.Remove(lkupEdit);
                }
            }
        }

        /// <summary>
        /// Handles the custom popup request from the look-up edit controls.  Expects
        /// that the column information is in the ColumnInfo.
        /// </summary>
        /// <param name="controller">The pick editor controller.</param>
        private void HandleCustomPopupRequest(BusinessObjectLookUpController controller)
        {
            LookUpEditPropertyBinding binding = (LookUpEditPropertyBinding)this.mBindings[controller.LookUp];
            ColumnInfo column = binding.mColumnInfo;

            Filter filter1 = controller.RowFilter;
            Filter filter2 = controller.FilterToApply;
            Filter filter = null;

            // Row and applied filters are combined when both exist, otherwise whichever is set is
            // used.
            if (filter1 != null && filter2 != null)
            {
                filter = new Filter();

                filter.AddFilter(filter1);
                filter.AddFilter(filter2);
            }
            else
            {
                filter = filter1 != null ? filter1 : filter2;
            }

            Form parent = controller.LookUp.FindForm();
            Job pickRegJob = column.UseLibraryJobInPickRegister ? Job.LoadJob("HDLibrary", true, false) : controller.Job;

            // The register opens after the popup event returns, so the lookup finishes its own
            // handling first.
            GuiThreadInvoker.BeginInvoke(new System.Action(() =>
            {
                ShowPickRegister(pickRegJob, filter, parent, controller, column);
            }));
        }

        /// <summary>
        /// Shows the pick register.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="controller">The controller.</param>
        /// <param name="info">The column information.</param>
        private void ShowPickRegister(Job job, Filter filter, Form parent, BusinessObjectLookUpController controller, ColumnInfo info)
        {
            SelectionRegister pickRegister = DialogManager.Instance.ShowSelectionRegisterDialog(job, info.Factory, false, parent,
                                                                                                filter);

            // Only the first selected row is used.
            if (pickRegister.Cancelled == false && pickRegister.SelectedRows != null && pickRegister.SelectedRows.Length > 0)
            {
                BusinessObject bo = (BusinessObject)pickRegister.SelectedRows[0];
                this.HandleBusinessObjectChanged(controller, bo);
            }
        }

        /// <summary>
        /// The decimal precision controller.
        /// </summary>
        public DecimalPrecisionController DPController
        {
            get
            {
                return this.mDpController;
            }
        }

        /// <summary>
        /// Determines if the business object should be added to modal displayed business objects.
        /// </summary>
        /// <param name="bo">The business object to check.</param>
        /// <returns>True if it's not null, can be displayed in a record, and is not already displayed, false otherwise.</returns>
        public bool IsValidBusinessObject(BusinessObject bo)
        {
            // An object already open in any form dialog is rejected so each object is edited in
            // one place.
            if (bo != null && bo.CanBeDisplayedInRecord && mOpenBusinessObjects.Contains(bo) == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The INavigator object associated with the controller.
        /// </summary>
        public INavigator Navigator
        {
            get
            {
                return mNavigator;
            }
            set
            {
                this.mNavigator = value;
            }
        }

        /// <summary>
        /// The job which the business objects are contained.
        /// </summary>
        public Job Job
        {
            get
            {
                return mJob;
            }
        }

        /// <summary>
        ///  The jobs which the business objects are contained.
        /// </summary>
        public Job[] JobArray
        {
            get
            {
                return mJobArray;
            }
        }

        /// <summary>
        /// True if the business objects are new and have not been committed yet.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return mIsNew;
            }
        }

        /// <summary>
        /// The UndoController associated with this controller.
        /// </summary>
        public UndoController UndoController
        {
            get
            {
                return mUndoController;
            }
        }

        /// <summary>
        /// The business object factory associated with the controller.
        /// </summary>
        public BusinessObjectFactory Factory
        {
            get
            {
                return this.mFactory;
            }
        }

        /// <summary>
        /// The business object type associated with the controller.
        /// </summary>
        public Type BusinessObjectType
        {
            get { return this.mBusinessObjectType; }
        }

        /// <summary>
		/// Called during the initialization of the controller.  Should create bindings here.
		/// </summary>
		protected virtual void Init()
        {
        }

        /// <summary>
        /// Sets the business objects to display in the record.  If the business objects are new (not committed)
        /// then business objects should be cleared to null and isNew should be true.
        /// </summary>
        /// <param name="objects">The business objects to set into the record.</param>
        /// <param name="isNew">If True, then the business objects have not been committed (new).  Otherwise, they have been committed.</param>
        public void SetBusinessObjects(ArrayList objects, bool isNew)
        {
            this.SetBusinessObjects(objects, isNew, true);
        }

        /// <summary>
        /// Sets the business objects to display in the record.  If the business objects are new (not committed)
        /// then business objects should be cleared to null and isNew should be true.
        /// </summary>
        /// <param name="objects">The business objects to set into the record.</param>
        /// <param name="isNew">If True, then the business objects have not been committed (new).  Otherwise, they have been committed.</param>
        /// <param name="updateControls">True if the bound controls should be updated.</param>
        public void SetBusinessObjects(ArrayList objects, bool isNew, bool updateControls)
        {
            // The incoming list is sorted in place, so the caller's ArrayList order changes. Index
            // i in mObjects and mSnapshots then refers to the same object in sorted order. Element
            // 0 is the object whose name drives the captions and that navigation moves from.
            objects.Sort();
            // Bound-control events are ignored until the flag is cleared further down. Without it,
            // writing group values or refreshing lookups during the swap would be read as user
            // edits and sent back as property changes.
            mUpdatingControls = true;
            mResult.ClearErrors();

            Cache businessObjectCache;

            // The handlers and snapshots of the previous set are removed before mObjects is
            // replaced. Every Remove call here needs the old mObjects, mJob and mCurrencyJob, so
            // this block must run before line 1249.
            if (HasAnyObjects)
            {
                mFactory.RemoveBusinessObjectsUpdatedEventHandler(mJob, mObjectsUpdatedHandler);
                mFactory.RemoveBusinessObjectsDeletedEventHandler(mJob, mObjectsDeletedHandler);

                if (mFactory.mUnitOfMeasureColumnInfo != null)
                {
                    UnitOfMeasureFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mUnitsOfMeasureUpdatedHandler);
                }
                if (mFactory.mCurrencyColumnInfo != null)
                {
                    CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mCurrencyJob, mCurrenciesUpdatedHandler);
                }

                for (int i = 0; i < mObjects.Length; i++)
                {
                    if (mParentIsForm)
                    {
                        // Each old object's snapshot is dropped by its own Guid. mSnapshots[i] is
                        // only valid while mObjects still holds the same objects in the same
                        // order.
                        BusinessObjectFactory.RequestWork(mJobArray, mObjects[i], "RemoveSnapshot", false, this.mFactory.IsLocalOnly, this.mSnapshots[i]);
                    }
                    this.RemoveBusinessObject(mObjects[i]);
                }
            }

            // The array always has the incoming count, even when that count is zero. For an empty
            // list, HasAnyObjects is false afterwards and UpdateControlGUI disables every binding.
            mObjects = new BusinessObject[objects.Count];
            if (mParentIsForm)
            {
                // Undo history belongs to the previous objects, so it is cleared before fresh
                // snapshot ids are issued. If it stayed, IsRecordDirty would report the new record
                // as dirty.
                mUndoController.ClearUndo();
                mSnapshots = new Guid[mObjects.Length];
            }
            businessObjectCache = null;

            for (int i = 0; i < objects.Count; i++)
            {
                mObjects[i] = (BusinessObject)objects[i];
                if (mParentIsForm)
                {
                    // An object already shown by another dialog keeps that dialog's Cache entry,
                    // so GetVisibleDialog still finds the first dialog. Only objects that are not
                    // yet open share this dialog's one Cache.
                    if (mOpenBusinessObjects.ContainsKey(this.mObjects[i]) == false)
                    {
                        // One Cache is created lazily per call and shared by all objects of this
                        // dialog. No Cache is created when every object is already open elsewhere.
                        if (businessObjectCache == null)
                        {
                            businessObjectCache = new Cache((Form)mParentControl, this);
                        }
                        mOpenBusinessObjects.Add(mObjects[i], businessObjectCache);
                    }
                    // mOpenObjects is a list, not a set, so an object open in two dialogs appears
                    // twice. RemoveBusinessObject removes one occurrence each time.
                    mOpenObjects.Add(mObjects[i]);

                    // Each object gets its own snapshot key. RestoreSnapshots and RemoveSnapshots
                    // later pass the whole array back in the same order.
                    mSnapshots[i] = Guid.NewGuid();
                }
            }

            if (mParentIsForm)
            {
                // Snapshots are stored after every object has its Guid, in one request for the
                // whole set. Cancel restores the objects to the state captured here.
                BusinessObjectFactory.RequestWork(mJobArray, mFactory, "StoreSnapshots", false, this.mFactory.IsLocalOnly, objects, mSnapshots);
            }

            if (objects.Count > 0)
            {
                // The currency job is taken from the first object only. This is the same job used
                // when the currency handler is removed on the next set or on close.
                mCurrencyJob = mObjects[0].CurrencyJob;
                mFactory.AddBusinessObjectsUpdatedEventHandler(mJob, mObjectsUpdatedHandler);
                mFactory.AddBusinessObjectsDeletedEventHandler(mJob, mObjectsDeletedHandler);

                if (mFactory.mUnitOfMeasureColumnInfo != null)
                {
                    UnitOfMeasureFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, this.mUnitsOfMeasureUpdatedHandler);
                }
                if (mFactory.mCurrencyColumnInfo != null)
                {
                    CurrencyFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(this.mCurrencyJob, this.mCurrenciesUpdatedHandler);
                }
            }

            mIsNew = isNew;

            //  if its a new record, then set any group values to the new object
            //
            mIsRecordDirty = false;
            // Group values carry a lookup choice from the last new record into the next new one,
            // keyed per job, form and property. Guid.Empty and null mean nothing was remembered.
            if (mIsNew == true && this.mObjects.Length > 0)
            {
                foreach (ControlPropertyBinding binding in mBindings.Values)
                {
                    if (binding.Control is LookUpEdit && binding.IsGroupColumn == true)
                    {
                        object groupValue = mGroupValues[GetGroupValueKey(binding)];

                        if (groupValue != null && groupValue.Equals(Guid.Empty) == false)
                        {
                            this.SetPropertyValue(binding.Control, binding.mPropertyInfo, binding.mColumnInfo, groupValue);
                        }
                    }
                }
            }

            // The register row can only be selected for one new object, and only after the
            // navigator refreshes. HandleNavigatorRefreshRequired clears the flag once selection
            // succeeds.
            this.mIsSelectObjectRowRequired = this.mNavigator != null && this.mNavigator.IsOK == true && this.mIsNew == true && this.mObjects.Length == 1;

            //  Whenever the navigator is OK and the objects are not new, the navigator is refreshed,
            //  which also selects the row in the register if required.
            if (this.mNavigator != null && this.mNavigator.IsOK)
            {
                // The refresh handler is attached once per controller; the null check keeps
                // repeated sets from adding it again. It is detached in HDDispose.
                if (mNavigatorRefreshRequiredHandler == null)
                {
                    mNavigatorRefreshRequiredHandler = HandleNavigatorRefreshRequired;
                    this.mNavigator.RefreshRequired += mNavigatorRefreshRequiredHandler;
                }

                // Existing objects refresh the navigation buttons now. New objects wait for the
                // navigator's own RefreshRequired, because the register may not contain the row
                // yet.
                if (this.mIsNew == false)
                {
                    this.HandleNavigatorRefreshRequired(this.mNavigator, EventArgs.Empty);
                }
            }

            // Init runs on the first set only, so subclasses create bindings exactly once. It runs
            // while mUpdatingControls is still true.
            if (mInitialized == false)
            {
                Init();
                mInitialized = true;
            }
            mUpdatingControls = false;

            // Lookup owners are set before the controls are painted. The lookup controls need
            // their owner objects to resolve the values they display.
            if (updateControls)
            {
                SetBolucOwners();
                UpdateControls(mFactory.IsCurrencyAware);
            }

            this.HandleBusinessObjectsSet();
            this.OnBusinessObjectsSet();
        }

        /// <summary>
        /// Method is triggered when business objects have been set.
        /// </summary>
        protected virtual void HandleBusinessObjectsSet()
        {
        }

        /// <summary>
        /// This is called once the business objects have been set.
        /// </summary>
        private void OnBusinessObjectsSet()
        {
            if (this.BusinessObjectsSet != null)
            {
                this.BusinessObjectsSet(this, EventArgs.Empty);
            }

            Form activeMDI = DialogManager.Instance.ActiveMdiParent;

            if (this.mParentIsForm && activeMDI != null && this.mParentControl == activeMDI.ActiveMdiChild)
            {
                this.OnRecordDialogActivated();
            }
        }

        /// <summary>
        /// Fetches the business objects.
        /// </summary>
        /// <returns>An ArrayList with all business objects.</returns>
        public ArrayList GetBusinessObjects()
        {
            if (mObjects == null)
            {
                return new ArrayList();
            }

            return new ArrayList(mObjects);
        }

        /// <summary>
        /// True if there are more than one business objects.
        /// </summary>
        public bool IsMultiEdit
        {
            get
            {
                return this.mObjects != null && this.mObjects.Length > 1;
            }
        }

        /// <summary>
        /// True if there is at least one business object set.
        /// </summary>
        public bool HasAnyObjects
        {
            get
            {
                return this.mObjects != null && this.mObjects.Length > 0;
            }
        }

        /// <summary>
		/// Returns the displayed currency for the dialog. If more than one currency
		/// is displayed for the current dialog objects CurrencyUtils.VariesCurrency is
		/// returned, otherwise the displayed currency for the objects. If no objects
		/// are associated with the dialog null is returned.
		/// </summary>
		public ICurrency DisplayedCurrency
        {
            get
            {
                ICurrency result = null;

                // mObjects must already be set; this property throws when no objects were ever
                // assigned. For objects in currencies A, A and B it returns VariesCurrency; for A
                // and A it returns A.
                if (this.mObjects.Length > 0)
                {
                    result = this.mObjects[0].DisplayedCurrency;

                    for (int i = 1; i < mObjects.Length; i++)
                    {
                        if (!object.Equals(result, this.mObjects[i].DisplayedCurrency))
                        {
                            result = CurrencyUtils.VariesCurrency;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
		/// Returns a sorted list of currently displayed dialogs for the job and factory.
		/// </summary>
		/// <param name="job">The associated job.</param>
		/// <param name="factory">The associated factory.</param>
		/// <returns></returns>
		public static List<BusinessObject> GetDisplayedBusinessObjects(Job job, BusinessObjectFactory factory)
        {
            List<BusinessObject> result = new List<BusinessObject>();

            foreach (BusinessObject bo in mOpenObjects)
            {
                if (bo.JobAttachedTo == job && bo.Factory == factory)
                {
                    // BinarySearch relies on the default comparer of BusinessObject. A negative
                    // result is the bitwise complement of the insert point, so the list stays
                    // sorted with no duplicates even when an object sits in mOpenObjects twice.
                    int index = result.BinarySearch(bo);

                    if (index < 0)
                    {
                        result.Insert(~index, bo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Attempts to fetch the visible dialog for the business objects.
        /// </summary>
        /// <param name="businessObject">The business object that may be displayed.</param>
        /// <returns>The dialog that's visible based on the business objects, or null, if none is visible.</returns>
        public static Form GetVisibleDialog(BusinessObject businessObject)
        {
            if (businessObject != null)
            {
                return GetVisibleDialog(new ArrayList(new BusinessObject[] { businessObject }));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Attempts to fetch the visible dialog for the business objects.
        /// </summary>
        /// <param name="businessObjects">The business objects that may be displayed.</param>
        /// <returns>The dialog that's visible based on the business objects, or null, if none is visible.</returns>
        public static Form GetVisibleDialog(ArrayList businessObjects)
        {
            if (businessObjects != null)
            {
                for (int i = 0; i < businessObjects.Count; i++)
                {
                    // The first listed object that has an open dialog decides the result. The
                    // other objects are not checked once a match is found.
                    Cache cache = (Cache)mOpenBusinessObjects[businessObjects[i]];
                    if (cache != null)
                    {
                        return cache.Dialog;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Closes the visible dialog.
        /// </summary>
        /// <param name="dlg">The visible dialog to close.</param>
        /// <returns>True if the dialog was currently open, false otherwise.</returns>
        public static bool CloseVisibleDialog(Form dlg)
        {
            if (dlg != null && dlg.IsDisposed == false)
            {
                Cache cache = null;
                foreach (Cache tempCache in mOpenBusinessObjects.Values)
                {
                    if (tempCache.Dialog == dlg)
                    {
                        cache = tempCache;
                        break;
                    }
                }
                if (cache != null)
                {
                    cache.Controller.CloseForm();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds any visible dialog for the business object and brings it up in focus or brings up the dialog
        /// with the last changed business object (on the business object's job).
        /// </summary>
        /// <param name="businessObject">The business object.</param>
        /// <param name="alternateBusinessObjectType">The alternate business object type.</param>
        /// <returns>True if the alternate business object dialog was closed, false otherwise.</returns>
        public static bool ResetVisibleDialog(BusinessObject businessObject, Type alternateBusinessObjectType)
        {
            bool alternateClosed = false;

            if (businessObject.CanBeDisplayedInRecord)
            {
                Cache cache = (Cache)mOpenBusinessObjects[businessObject];
                if (cache != null)
                {
                    // An object already on screen just has its dialog brought forward.
                    // Cache.Activate suppresses the RecordDialogActivated notification for this
                    // call.
                    cache.Activate();
                }
                else
                {
                    //try and find a dialog like that business object
                    long lastFocusedId = -1;

                    // Cache ids grow on every creation and activation, so the largest id marks the
                    // most recently active dialog of the same type on the same job. That dialog is
                    // reused by navigating it to the requested object.
                    foreach (BusinessObject tempBo in mOpenBusinessObjects.Keys)
                    {
                        if (businessObject.JobAttachedTo == tempBo.JobAttachedTo &&
                            tempBo.ExtendedTypeIdentifier == businessObject.ExtendedTypeIdentifier)
                        {
                            Cache tempCache = (Cache)mOpenBusinessObjects[tempBo];

                            if (tempCache.Id > lastFocusedId)
                            {
                                lastFocusedId = tempCache.Id;
                                cache = tempCache;
                            }
                        }
                    }

                    if (cache != null)
                    {
                        // Navigation commits the current record first. If that commit fails, the
                        // object is not loaded and the lookup on the next line finds no cache, so
                        // nothing is activated.
                        cache.Controller.HandleNavigation(businessObject, true, false);

                        cache = (Cache)mOpenBusinessObjects[businessObject];
                        if (cache != null)
                        {
                            cache.Activate();
                        }
                    }
                    else
                        if (alternateBusinessObjectType != null)
                    {
                        //try and find any activity and close it
                        foreach (BusinessObject tempBo in mOpenBusinessObjects.Keys)
                        {
                            if (businessObject.JobAttachedTo == tempBo.JobAttachedTo &&
                                alternateBusinessObjectType.IsInstanceOfType(tempBo))
                            {
                                Cache tempCache = (Cache)mOpenBusinessObjects[tempBo];

                                if (tempCache.Id > lastFocusedId)
                                {
                                    lastFocusedId = tempCache.Id;
                                    cache = tempCache;
                                }
                            }
                        }

                        if (cache != null)
                        {
                            cache.Controller.CloseForm();
                            alternateClosed = true;
                        }
                    }
                }
            }
            return alternateClosed;
        }

        /// <summary>
        /// Handles the custom colors are changed.
        /// </summary>
        /// <param name="sender">The source.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void HandleCustomColorsChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Updates the business object data into all of the bound controls.
        /// </summary>
        public void UpdateControls()
        {
            this.UpdateControls(false, null);
        }

        /// <summary>
        ///  Updates the business object data into all of the bound controls.
        /// </summary>
        /// <param name="refreshCurrencySymbol">if set to <c>true</c> [refresh currency symbol].</param>
        public void UpdateControls(bool refreshCurrencySymbol)
        {
            this.UpdateControls(refreshCurrencySymbol, null);
        }

        /// <summary>
        /// Updates the business object data into all of the bound controls.
        /// </summary>
        public void UpdateControl(string propertyName)
        {
            this.UpdateControls(false, new string[] { propertyName });
        }

        /// <summary>
		/// Updates the businessobject data into all of the bound controls.
		/// </summary>
		/// <param name="refreshCurrencySymbol">if set to <c>true</c> [refresh currency symbol].</param>
		/// <param name="propertyNames">The names of the properties to update. If null, all controls are updated.</param>
        public void UpdateControls(bool refreshCurrencySymbol, params string[] propertyNames)
        {
            if (this.IsHDDisposed == false)
            {
                // Calls from worker threads are queued to the GUI thread. Identical pending
                // requests are merged by a text key built from the flag and the property names.
                if (GuiThreadInvoker.InvokeRequired == true)
                {
                    //  This can be called often, so the same pending request is only queued once.
					System.Text.StringBuilder builder = new System.Text.StringBuilder();
					// Key example: refresh true with properties A and B gives "True-A|B". Refresh
					// false with no names gives "False-". The same text is rebuilt in
					// UpdateControlGUI to remove the entry.
					builder.Append(refreshCurrencySymbol);
					builder.Append('-');
					builder.Append(propertyNames != null ? string.Join("|", propertyNames) : string.Empty);

					string requestString = builder.ToString();

                    lock (this.mInvokedUpdatesLockObject)
                    {
                        // HashSet.Add returns false when the same request is already queued, so a
                        // burst of identical updates produces one BeginInvoke.
                        if (this.mInvokedUpdates.Add(requestString) == true)
                        {
                            GuiThreadInvoker.BeginInvoke(mUpdateControlHandler, new object[] { refreshCurrencySymbol, propertyNames });
                        }
                    }
                }
                else
                {
                    this.UpdateControlGUI(refreshCurrencySymbol, propertyNames);
                }
            }
        }

        /// <summary>
        /// Updates the control GUI.
        /// </summary>
        /// <param name="propertyNames">The property name.</param>
        public void UpdateControlGUI(params string[] propertyNames)
        {
            this.UpdateControlGUI(false, propertyNames);
        }

        /// <summary>
        /// Updates the control GUI.
        /// </summary>
        /// <param name="propertyNames">The property names to update. If null, all controls are updated.</param>
        public void UpdateControlGUI(bool refreshCurrencySymbol, string[] propertyNames)
        {
            // While an action such as OK, cancel or navigation is under way, updates are skipped
            // so controls are not repainted against objects being swapped or closed. mActionChosen
            // is reset after a completed update.
            if (this.IsHDDisposed == false && mActionChosen == false)
            {
                //  Remove this immediately, as we are actually doing the update now.
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append(refreshCurrencySymbol);
                builder.Append('-');
                builder.Append(propertyNames != null ? string.Join("|", propertyNames) : string.Empty);

                string requestString = builder.ToString();

                lock (this.mInvokedUpdatesLockObject)
                {
                    this.mInvokedUpdates.Remove(requestString);
                }

                // The previous flag is restored in finally, so nested calls from
                // SetBusinessObjects, where the flag may already be set, keep their own state.
                bool oldUTC = mUpdatingControls;

                try
                {
                    mUpdatingControls = true;
                    if (refreshCurrencySymbol == true && this.mFactory.IsCurrencyAware == false)
                    {
                        refreshCurrencySymbol = false;
                    }

                    // mObjects must already be set here. With zero objects every bound control is
                    // disabled instead of showing stale values.
                    if (this.mObjects.Length == 0)
                    {
                        foreach (ControlPropertyBinding binding in this.mBindings.Values)
                        {
                            binding.Disable();
                        }
                    }
                    else if (propertyNames == null)
                    {
                        foreach (ControlPropertyBinding binding in this.mBindings.Values)
                        {
                            UpdateControl(binding, refreshCurrencySymbol);
                        }
                    }
                    else if (propertyNames.Length > 0)
                    {
                        foreach (string propertyName in propertyNames)
                        {
                            object value = mBindingsByName[propertyName];

                            if (value is ControlPropertyBinding)
                            {
                                UpdateControl((ControlPropertyBinding)value, refreshCurrencySymbol);
                            }
                            else if (value is ArrayList)
                            {
                                foreach (ControlPropertyBinding binding in ((ArrayList)value))
                                {
                                    UpdateControl(binding, refreshCurrencySymbol);
                                }
                            }
                        }
                    }
                    mActionChosen = false;
                }

                catch (Exception e)
                {
                    LogManager.Log(e);
                    throw;
                }
                finally
                {
                    try
                    {
                        mUpdatingControls = oldUTC;
                        this.OnControlsUpdated();
                    }
                    catch (Exception e)
                    {
                        LogManager.Log(e);
                        throw;
                    }
                }
            }
        }

        /// <summary>
		/// Updates the control.
		/// </summary>
		/// <param name="binding">The binding.</param>
		/// <param name="refreshCurrencySymbol">if set to <c>true</c> [refresh currency symbol].</param>
		private void UpdateControl(ControlPropertyBinding binding, bool refreshCurrencySymbol)
        {
            if (binding != null)
            {
                Control control = binding.Control;
                DisplayStyle style = DisplayStyle.Normal;

                // A text box the user is still typing in keeps its text. The refresh would
                // otherwise overwrite the unsaved edit. The flag is cleared after SetPropertyValue
                // stores the value.
                if (control is TextBox && ((TextBox)control).Modified == true)
                {
                    return;
                }

                // A permanent style set on the binding replaces all computed styles. Read-only and
                // lock checks below are skipped for it.
                if (binding.mPermanentDisplayStyle != null)
                {
                    style = (DisplayStyle)binding.mPermanentDisplayStyle;
                }
                else
                {
                    if (binding.IsReadOnly == true)
                    {
                        style |= DisplayStyle.ReadOnly;
                    }

                    if (binding.mColumnInfo != null)
                    {
                        // With several objects, a unique field cannot take one shared value, so it
                        // is forced read-only and replaces any earlier flags.
                        if (this.mObjects.Length > 1 && binding.mColumnInfo.IsUniqueField == true)
                        {
                            style = DisplayStyle.ReadOnly;
                        }
                        else
                        {
                            foreach (BusinessObject bo in this.mObjects)
                            {
                                // Styles from all objects are combined with OR, so one read-only
                                // object makes the shared control read-only.
                                style |= bo.GetDisplayStyle(binding.mColumnInfo.mColumnName);
                            }
                        }
                    }
                    else
                    {
                        // Input locks are checked only for plain property bindings here. Column
                        // bindings get lock state through each object's GetDisplayStyle.
                        if (InputController.Instance.IsInputLocked(this.mObjects, binding.mPropertyInfo.Name))
                        {
                            style = DisplayStyle.ReadOnly;
                        }
                        else
                        {
                            foreach (BusinessObject bo in this.mObjects)
                            {
                                if (bo.IsPropertyReadOnly(binding.mPropertyInfo.Name) == true)
                                {
                                    style |= DisplayStyle.ReadOnly;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Subscribers may override the final style after all built-in rules, including the
                // permanent style.
                if (this.CustomizeControlStyle != null)
                {
                    CustomizeControlStyleEventArgs eventArgs = new CustomizeControlStyleEventArgs(binding, mObjects, style);
                    this.CustomizeControlStyle(this, eventArgs);
                    style = eventArgs.Style;
                }

                if (binding.mColumnInfo != null && binding.mColumnInfo.IsRowSpecificPredefinedValues == true && binding is ComboBoxEditPropertyBinding)
                {
                    ((ComboBoxEditPropertyBinding)binding).RefreshChoices();
                }

                if (refreshCurrencySymbol)
                {
                    binding.RefreshCurrencySymbol();
                }

                // A currency-formatted column across objects with different currencies cannot
                // share one formatted value, so it shows "varies" and read-only. Other columns
                // compare display values one by one.
                if (binding.mColumnInfo == null || !mObjects[0].Factory.IsCurrencyFormatColumn(binding.mColumnInfo) ||
                    !this.HaveDifferentValues(mFactory.CurrencyColumnName))
                {
                    bool equal = true;
                    object displayValue = binding.GetDisplayValue(this.mObjects[0]);

                    // The loop stops at the first mismatch. For values 5, 5 and 7 it ends at index
                    // 2 and shows "varies".
                    for (int i = 1; i < this.mObjects.Length && equal; i++)
                    {
                        object testValue = binding.GetDisplayValue(this.mObjects[i]);
                        equal = object.Equals(displayValue, testValue);
                    }

                    if (equal)
                    {
                        binding.DisplayValue(displayValue, style);
                    }
                    else
                    {
                        binding.DisplayVaries(style);
                    }
                }
                else
                {
                    style |= DisplayStyle.ReadOnly;
                    binding.DisplayVaries(style);
                }
            }
        }

        /// <summary>
        /// Gets the update controls.
        /// </summary>
        /// <value>The update controls.</value>
        public bool IsUpdatingControls
        {
            get
            {
                return mUpdatingControls;
            }
        }

        /// <summary>
        /// Called once all controls have been updated.
        /// </summary>
        private void OnControlsUpdated()
        {
            if (this.ControlsUpdated != null)
            {
                this.ControlsUpdated(this, EventArgs.Empty);
            }
        }



        /// <summary>
        /// This method is called at the time of control registration 
        /// to determine if the enclosing record dialog is auto-populating
        /// other controls for the given control.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        protected virtual bool IsControlAutoPopulated(Control control)
        {
            return true;
        }

        /// <summary>
        /// Binds a control to a property and then adds the binding to the internal records. Will unbind any
        /// control from the property and will rebind the new control to the property name. No label will be
        /// associated with the binding.
        /// </summary>
        /// <param name="control">The control to bind.</param>
        /// <param name="propertyOrColumnName">The property name to bind to.</param>
        public ControlPropertyBinding BindControlToProperty(Control control, string propertyOrColumnName)
        {
            return this.BindControlToProperty(control, propertyOrColumnName, false, null);
        }

        /// <summary>
        /// Binds a control to a property and then adds the binding to the internal records. Will unbind any
        /// control from the property and will rebind the new control to the property name. No label will be
        /// associated with the binding.
        /// </summary>
        /// <param name="control">The control to bind.</param>
        /// <param name="propertyOrColumnName">The property name to bind to.</param>
		/// <param name="isGroupColumn">if set to <c>true</c> [is group column].</param>
        public ControlPropertyBinding BindControlToProperty(Control control, string propertyOrColumnName, bool isGroupColumn)
        {
            return this.BindControlToProperty(control, propertyOrColumnName, isGroupColumn, null);
        }

        /// <summary>
        /// Binds a control to a property and then adds the binding to the internal records. Will unbind any
        /// control from the property and will rebind the new control to the property name.
        /// </summary>
        /// <param name="control">The control to bind.</param>
        /// <param name="propertyOrColumnName">The property name to bind to.</param>
        /// <param name="label">The label to associate it with.</param>
        public ControlPropertyBinding BindControlToProperty(Control control, string propertyOrColumnName, Control label)
        {
            return BindControlToProperty(control, propertyOrColumnName, false, label);
        }

        /// <summary>
		/// Binds a control to a property and then adds the binding to the internal records. Will unbind any
		/// control from the property and will rebind the new control to the property name.
		/// </summary>
		/// <param name="control">The control to bind.</param>
		/// <param name="propertyOrColumnName">The property name to bind to.</param>
		/// <param name="label">The label to associate it with.</param>
		/// <param name="isGroupColumn">if set to <c>true</c> [is group column].</param>
        public ControlPropertyBinding BindControlToProperty(Control control, string propertyOrColumnName, bool isGroupColumn, Control label)
        {
            //  First, lets check for having this control bound to another column name
            ControlPropertyBinding binding = (ControlPropertyBinding)mBindings[control];

            //  remove any binding this control may have for this column
            if (binding != null)
            {
                mBindings.Remove(control);
                ControlPropertyBinding.RemoveBinding(binding);
                String tempName = binding.PropertyOrColumnName;

                object tempValue = this.mBindingsByName[tempName];

                if (tempValue is ArrayList)
                {
                    // The decrement after RemoveAt keeps the index on the element that moved into
                    // the removed slot, so adjacent duplicates are all removed.
                    for (int i = 0; i < ((ArrayList)tempValue).Count; i++)
                    {
                        if (((ControlPropertyBinding)((ArrayList)tempValue)[i]).Control.Equals(binding.Control))
                        {
                            ((ArrayList)tempValue).RemoveAt(i);
                            i--;
                        }
                    }

                    // An empty list is dropped, so a name key always maps to a binding or a
                    // non-empty list.
                    if (((ArrayList)tempValue).Count == 0)
                    {
                        this.mBindingsByName.Remove(tempName);
                    }
                }
                else if (binding.Equals(tempValue))
                {
                    this.mBindingsByName.Remove(tempName);
                }

                binding = null;
            }

            if (propertyOrColumnName != null)
            {
                // Column metadata wins over reflection. A plain property is looked up on the
                // object type only when the factory has no column of that name.
                ColumnInfo column = mFactory.GetColumnInfo(propertyOrColumnName);
                PropertyInfo property = column != null ? column.mPropertyInfo : mBusinessObjectType.GetProperty(propertyOrColumnName);
                binding = ControlPropertyBinding.CreateBinding(this, control, column, property, isGroupColumn);
                binding.mLabel = label;

                //  Now assign the internal control label
                string text = null;

                if (column != null && label != null)
                {
                    // The label's trailing colon is kept while its text is replaced by the column
                    // caption. A label "Name :" becomes the caption plus ":".
                    if (label.Text.Trim().EndsWith(":"))
                    {
                        text = column.CleanCaption + ":";
                    }
                    else
                    {
                        text = column.CleanCaption;
                    }

                    label.Text = text;
                }

                // The caption is stored even when null, because HandleFormLoad writes it back to
                // the label after designer code may have reset the text.
                binding.mCaption = text;

                this.mBindings.Add(control, binding);

                //  Finally, update the internal bindings by column name so we can update bindings
                //  by a given name
                if (this.mBindingsByName.ContainsKey(propertyOrColumnName))
                {
                    ArrayList temp = null;
                    object tempValue = this.mBindingsByName[propertyOrColumnName];

                    if (tempValue is ControlPropertyBinding)
                    {
                        temp = new ArrayList();
                        temp.Add(tempValue);
                        this.mBindingsByName[propertyOrColumnName] = temp;
                    }
                    else
                    {
                        temp = (ArrayList)tempValue;
                    }

                    temp.Add(binding);
                }
                else
                {
                    this.mBindingsByName.Add(propertyOrColumnName, binding);
                }
            }

			return binding;
		}

		/// <summary>
        /// Handles the business object changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="newValue">The new business object value.</param>
        protected virtual void HandleBusinessObjectChanged(object sender, BusinessObject newValue)
        {
            // Lookup changes caused by the controller's own refresh are ignored. Only user picks
            // become property writes.
            if (this.mUpdatingControls == false)
            {
                Control control = (Control)mBolucControls[sender];
                ControlPropertyBinding binding = (ControlPropertyBinding)mBindings[control];
                ColumnInfo column = binding.mColumnInfo;
                // A cleared lookup is stored as Guid.Empty rather than null.
                Guid value = (newValue == null) ? Guid.Empty : newValue.UID;

                this.SetPropertyValue(sender, binding.mPropertyInfo, column, value);
            }
        }

        /// <summary>
        /// Handles the business object set display style event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        private void HandleBolucDisplayStyleChanged(object sender, EventArgs args)
        {
            Control control = (Control)mBolucControls[sender];
            ControlPropertyBinding binding = (ControlPropertyBinding)mBindings[control];

            this.UpdateControl(binding.mPropertyInfo.Name);
        }

        /// <summary>
        /// Handles the control value changed event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        protected virtual void HandleValueChanged(object sender, EventArgs args)
        {
            this.CommonValidation(sender, null);
        }

        /// <summary>
        /// Handles the control validating event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event arguments.</param>
        protected virtual void HandleValidating(object sender, CancelEventArgs args)
        {
            this.CommonValidation(sender, args);
        }

        /// <summary>
        /// Handles the common validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void CommonValidation(object sender, CancelEventArgs args)
        {
            // Values echoed back while controls are being filled are ignored.
            if (mUpdatingControls == false)
            {
                object value = null;
                bool modified = true;

                if (sender is TextBox)
                {
                    TextBox tb = (TextBox)sender;
                    value = tb.Text;

                    // Text is trimmed except in multi-line boxes that accept tabs, where leading
                    // and trailing whitespace may matter.
                    if (tb.Multiline == false || tb.AcceptsTab == false)
                    {
                        value = ((String)value).Trim();
                    }

                    modified = tb.Modified;
                }
                else
                    if (sender is RichEditControlEx)
                {
                    RichEditControlEx ed = (RichEditControlEx)sender;
                    value = ed.RtfText;
                    modified = ed.Modified;
                }
                else
                        if (sender is CheckBox)
                {
                    // An indeterminate check box stands for differing values across objects, so it
                    // never writes.
                    if (((CheckBox)sender).CheckState == CheckState.Indeterminate)
                    {
                        modified = false;
                    }
                    else
                    {
                        value = ((CheckBox)sender).Checked;
                    }
                }
                else
                            if (sender is RadioButton)
                {
                    RadioButton radio = (RadioButton)sender;
                    bool state = radio.Checked;

                    //if we don't get selected event, find the sibling
                    if (mBindings.Contains(radio) == false)
                    {
                        modified = false;

                        if (this.HasAnyObjects)
                        {
                            foreach (Control control in radio.Parent.Controls)
                            {
                                RadioButton siblingRadio = control as RadioButton;

                                if (siblingRadio != null && this.IsControlBound(siblingRadio))
                                {
                                    sender = siblingRadio;
                                    state = !state;
                                    modified = true;
                                    break;
                                }
                            }
                        }
                    }
                    value = state;
                }
                else
                                if (sender is DateTimePicker)
                {
                    value = ((DateTimePicker)sender).Value;
                    // Text equal to the variation marker means the control still shows "varies".
                    // Writing would overwrite every object with a value the user did not choose;
                    // the comparison ignores case.
                    modified = ((Control)sender).Text.ToUpper() != Variation.VariationText.ToUpper();
                }
                else
                                    if (sender is ComboBoxEdit && ((ComboBoxEdit)sender).SelectedItem != null)
                {
                    value = ((ComboBoxEdit)sender).SelectedItem;
                    modified = ((Control)sender).Text.ToUpper() != Variation.VariationText.ToUpper();
                }
                else
                                        if (sender is LookUpEdit && ((LookUpEdit)sender).Properties.TextEditStyle == DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor)
                {
                    value = ((LookUpEdit)sender).EditValue;
                    modified = Variation.VariationText.Equals(((LookUpEdit)sender).Properties.NullText, StringComparison.InvariantCultureIgnoreCase) == false;
                }
                else
                {
                    value = ((Control)sender).Text.Trim();
                    modified = value.ToString().ToUpper() != Variation.VariationText.ToUpper();
                }

                if (modified)
                {
                    // The cancel args are null when the call comes from a value-changed event
                    // rather than from validating.
                    SetPropertyValue(sender, value, args);
                }
            }
        }

        /// <summary>
        /// Sets a property value on the business object.
        /// </summary>
        /// <param name="sender">The control used (if not of type Control, then we'll attempt to derive the control).</param>
        /// <param name="newValue">The new value to set.</param>
        /// <param name="args">The cancel arguments.</param>
        public void SetPropertyValue(object sender, object newValue, CancelEventArgs args)
        {
            ControlPropertyBinding binding = (ControlPropertyBinding)mBindings[sender];

            try
            {
                if (binding != null)
                {
                    this.SetPropertyValue(sender, binding.mPropertyInfo, binding.mColumnInfo, newValue);

                    if (sender is TextBox)
                    {
                        ((TextBox)sender).Modified = false;
                    }
                }
            }
            catch (BusinessObjectUniqueException)
            {
                // Cancel the event so that the focus stays put (if this comes from a value
                // being Validating).
                if (args != null)
                {
                    args.Cancel = true;
                }
            }
            catch (TargetInvocationException e)
            {
                // Probably a BusinessObjectUniqueException, throw the inner exception.
                LogManager.Log(e.InnerException);
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Sets a property value on the business object.  Fires undo request event for undo action.
        /// </summary>
        /// <param name="sender">The control to set the value on.</param>
        /// <param name="propertyInfo">The property info of the value to set.</param>
		/// <param name="columnInfo">The column info.</param>
        /// <param name="newValue">The new value.</param>
        private void SetPropertyValue(object sender, PropertyInfo propertyInfo, ColumnInfo columnInfo, object newValue)
        {
            if (sender != null && sender is Control)
            {
                // For doubles and view-dependent values, the unrounded value from the decimal
                // precision controller is used when this control was last formatted. Otherwise the
                // rounded text would replace full precision, for example 1.23456 stored back as
                // 1.23.
                if (propertyInfo.PropertyType == typeof(double) || propertyInfo.PropertyType.GetInterface("IViewDependentValue") != null)
                {
                    DecimalPrecisionController tempDpController = null;

                    if (this.mDpController.Contains(sender) == true)
                    {
                        tempDpController = this.mDpController;
                    }
                    else if (this.mParentControl is HDBaseForm &&
                             ((HDBaseForm)this.mParentControl).DecimalPrecisionController.Contains(sender) == true)
                    {
                        tempDpController = ((HDBaseForm)this.mParentControl).DecimalPrecisionController;
                    }

                    if (tempDpController != null && tempDpController.HasFormatted == true &&
                        tempDpController.LastFormattedControl == sender)
                    {
                        object preformatValue = tempDpController.PreformatValue;

                        // A null value with a null preformat keeps null. A non-null new value is
                        // replaced only when a preformat value exists.
                        if (newValue == null || preformatValue != null)
                        {
                            newValue = tempDpController.PreformatValue;
                        }
                    }
                }
            }

            ArrayList personalRequests = new ArrayList();
            bool handleUiResult = false;

            if (columnInfo != null)
            {
                bool enableUndo;
                // Column edits go through the factory for all objects at once. A null request
                // means the change was rejected, so the controls are repainted to drop the typed
                // value.
                IRequest result = this.mFactory.ProcessDataColumnEvent(this.GetBusinessObjects(), columnInfo.mColumnName, newValue, InputSource.Normal, out enableUndo);

                if (result != null)
                {
                    personalRequests.Add(result);
                }
                else
                {
                    handleUiResult = true;
                }
            }
            else
            {
				string message;
				object convertedValue = DataAccessManager.ConvertColumnValue(newValue, propertyInfo.PropertyType, out message);

				if (message == null)
				{
					foreach (BusinessObject bo in this.mObjects)
					{
						// Only objects whose value actually differs get a request. When every
						// object already holds the value, no undo entry is created.
						if (!object.Equals(propertyInfo.GetValue(bo, null), convertedValue))
						{
							IRequest result = BusinessObjectFactory.RequestWorkOnProperty(mJobArray, bo, propertyInfo.Name, false, this.mFactory.IsLocalOnly, convertedValue);
							personalRequests.Add(result);
						}
					}
				}
				else
				{
					handleUiResult = true;

					ValidationResult result = new ValidationResult();
					string idMethod = (this.mObjects.Length > 0) ? this.mObjects[0].ToString() : string.Empty;
					// A conversion failure reports the message against the first object's text.
					// With no objects the id is empty.
					result.AddError(propertyInfo.Name, idMethod, Utility.FormatWord(propertyInfo.Name), message);
					ErrorHandler.Instance.ShowValidationError(result);
				}
            }

            // When the value was not applied, the bound controls are refreshed
            // to show the current value again.
            if (handleUiResult)
            {
                Control control = sender as Control;
                if (control is TextBox)
                {
                    ((TextBox)control).Modified = false;
                }
                if (control == null && sender is BusinessObjectLookUpController)
                {
                    control = (Control)this.mBolucControls[sender];
                }
                if (control != null && this.mBindings.ContainsKey(control))
                {
                    if (control is RadioButton)
                    {
                        foreach (Control tempContr in control.Parent.Controls)
                        {
                            if (tempContr is RadioButton && this.mBindings.Contains(tempContr))
                            {
                                this.UpdateControl(((ControlPropertyBinding)this.mBindings[tempContr]).mPropertyInfo.Name);
                            }
                        }
                    }
                    else
                    {
                        this.UpdateControl(((ControlPropertyBinding)this.mBindings[control]).mPropertyInfo.Name);
                    }
                }
            }
            else if (UndoRequest != null)
            {
                for (int i = personalRequests.Count - 1; i > -1; --i)
                {
                    IRequest request = (IRequest)personalRequests[i];

                    if (request != null)
                    {
                        UndoRequest(request);
                    }
                }
            }
        }

        /// <summary>
		/// Validates all business objects in the dialog. Validation errors are
		/// displayed to the user. If the post validation event is handled and
		/// all other validation has succeeded false will be returned if the
		/// PostValidate handler returns false.
		/// </summary>
		/// <returns></returns>
		private bool Validate()
        {
			bool validated = true;

			// Validate each object.
            for (int i = 0; i < mObjects.Length && !this.mResult.ContainsErrors; i++)
            {
                // Each object is marked as user-edited before validation, so objects skip
                // ValidateChanges only when already validated.
                this.mObjects[i].UserHasEdited();

				if (!this.mObjects[i].IsValidated)
				{
					this.mObjects[i].ValidateChanges(this.mResult);
				}
            }

			// Additional (controller) validation.
            this.ValidateEx(this.mResult);

			// Display errors instead of the post validation handler.
            validated = !this.mResult.ContainsErrors;
            if (validated == false)
            {
                ErrorHandler.Instance.ShowValidationError(this.mResult);
            }
            else if (this.PostValidate != null)
            {
                validated = this.PostValidate(this.mJob, this.GetBusinessObjects());
            }
            // Errors are cleared on both outcomes, so the next validation starts empty.
            this.mResult.ClearErrors();

            return validated;
        }

		/// <summary>
		/// Overrides the given controller to add additional validation for
		/// custom controllers.
		/// </summary>
		/// <param name="result">The validation result to append errors to.</param>
		protected virtual void ValidateEx(ValidationResult result)
		{
		}

        /// <summary>
        /// Removes a business object from the visible list.
        /// </summary>
        /// <param name="businessObject">The business object to remove.</param>
        private void RemoveBusinessObject(BusinessObject businessObject)
        {
            if (mParentIsForm)
            {
                Cache cache = (Cache)mOpenBusinessObjects[businessObject];
                if (cache != null)
                {
                    // A Cache shared with other objects stays alive until its last object is
                    // removed. The entry is removed only for this object.
                    mOpenBusinessObjects.Remove(businessObject);
                    if (mOpenBusinessObjects.ContainsValue(cache) == false)
                    {
                        cache.HDDispose();
                    }
                }

                mOpenObjects.Remove(businessObject);
            }

            this.HandleBusinessObjectRemoved(businessObject);
        }

        /// <summary>
        /// Removes a business object from the visible list given the parent control
        /// who manages it.
        /// </summary>
        /// <param name="recDlg">The parent control which manages the business objects.</param>
        /// <param name="formAboutToClose">True if the form is about to close.</param>
        private void RemoveBusinessObject(Form recDlg, bool formAboutToClose)
        {
            if (formAboutToClose && this.FormAboutToClose != null)
            {
                this.FormAboutToClose(this, EventArgs.Empty);
            }

            if (mObjects.Length > 0)
            {
                mFactory.RemoveBusinessObjectsUpdatedEventHandler(mJob, mObjectsUpdatedHandler);
                mFactory.RemoveBusinessObjectsDeletedEventHandler(mJob, mObjectsDeletedHandler);

                if (mFactory.mUnitOfMeasureColumnInfo != null)
                {
                    UnitOfMeasureFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mUnitsOfMeasureUpdatedHandler);
                }

                if (mFactory.mCurrencyColumnInfo != null)
                {
                    CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mCurrencyJob, mCurrenciesUpdatedHandler);
                }
            }

            // The index is moved back after removal because RemoveBusinessObject shrinks
            // mOpenObjects, and the next entry shifts into slot i. All objects of this dialog are
            // removed, not only those in mObjects.
            for (int i = 0; i < mOpenObjects.Count; i++)
            {
                Cache cache = (Cache)mOpenBusinessObjects[mOpenObjects[i]];
                if (cache != null && recDlg.Equals(cache.Dialog))
                {
                    this.RemoveBusinessObject((BusinessObject)mOpenObjects[i--]);
                }
            }
        }

		#region HandlerButtons

		/// <summary>
		/// Creates a new record.
		/// </summary>
		private void HandleNewButton(object sender, EventArgs args)
		{
			// Selecting the button first moves focus off the edited control, so its Validating
			// event pushes the pending value before the dirty check.
			this.mNewButton.Select();
			if (PromptCommitResetOrCancel())
			{
				try
				{
					// Group values are taken from the current new record before it is replaced.
					SaveGroupValues();

                    BusinessObject businessObject = this.CreateNewBusinessObject();

					if (businessObject == null)
					{
                        // Creation order is the subclass override, then the
                        // NewBusinessObjectRequest handler, then the factory default. The factory
                        // default runs only when no handler is attached.
                        if (NewBusinessObjectRequest != null)
                        {
                            businessObject = NewBusinessObjectRequest(this);
                        }
                        else
						{
							List<BusinessObject> objects = mFactory.InsertNewObjects(mJob, null, null, null, false);

							if (objects != null && objects.Count > 0)
							{
								businessObject = objects[0];
							}
						}
					}

					if (businessObject != null)
					{
						ArrayList objects = new ArrayList(1);
						objects.Add(businessObject);
						// The old objects are released from the open-object tables before the new
						// one is set. SetBusinessObjects then drops the old snapshots.
						if (mParentIsForm)
						{
							this.RemoveBusinessObject((Form)mParentControl, false);
						}
						this.SetBusinessObjects(objects, true, true);
					}
				}
				catch (BusinessObjectUniqueException e)
				{
					ErrorHandler.Instance.ShowError(e.Message, "");
				}
				catch (BusinessObjectAlreadyExistsException e)
				{
					ErrorHandler.Instance.ShowError(e.Message, "");
				}
			}

            // Focus moves to the first field even when the prompt was cancelled or creation
            // failed.
            this.FocusFirstControl();
        }

        /// <summary>
        /// Override this to return a businessObject when a NEW button is pushed.
        /// </summary>
        /// <returns></returns>
        protected virtual BusinessObject CreateNewBusinessObject()
        {
            return null;
        }

		/// <summary>
		/// Handles the Previous Record Event.
		/// </summary>
		private void HandlePrevious(object sender, EventArgs args)
		{
            if (mNavigator != null && mNavigator.IsOK == true)
            {
                if (sender == this.mPrevButton)
                {
                    mPrevButton.Select();
                }

                // Only the first object is passed to the navigator. A null result from the
                // navigator disables both buttons after the commit.
                this.HandleNavigation(mNavigator.MovePrevious(mObjects[0], this), false, false);
            }
		}

		/// <summary>
		/// Handles the Next Record Event.
		/// </summary>
		private void HandleNext(object sender, EventArgs args)
		{
            if (mNavigator != null && mNavigator.IsOK == true)
            {
                if (sender == this.mNextButton)
                {
                	mNextButton.Select();
                }

                this.HandleNavigation(mNavigator.MoveNext(mObjects[0], this), false, false);
            }
		}

		#endregion

		/// <summary>
		/// Called when the navigator requests to navigate to a business object.
		/// </summary>
		/// <param name="businessObjects"></param>
		/// <param name="isNew"></param>
		public void NavigateToBusinessObject(ArrayList businessObjects, bool isNew)
		{
			this.HandleNavigation(businessObjects, false, isNew);

			if (this.mNavigator != null && businessObjects.Count == 1)
			{
				// Selection is deferred so the register can catch up with the navigation.
				// SelectBusinessObject skips it if the dialog was disposed or the object deleted
				// meanwhile.
				GuiThreadInvoker.BeginInvoke(new Action<BusinessObject>(SelectBusinessObject), (BusinessObject)businessObjects[0]);
			}
		}

		/// <summary>
		/// Selects the business object to be shown in the selected object window.
		/// </summary>
		/// <param name="bo">The bo.</param>
		private void SelectBusinessObject(BusinessObject bo)
		{
			if (this.IsHDDisposed == false && mNavigator != null && bo != null && bo.IsDeleted == false)
			{
				this.mNavigator.SelectBusinessObject(bo);
			}
		}

		/// <summary>
		/// Handles a navigation call.
		/// </summary>
		/// <param name="businessObject">The business object.</param>
		/// <param name="disableNavigation">True if we should disable the navigation controls.</param>
		/// <param name="isNew">True if the objects are newly created.</param>
		private void HandleNavigation(BusinessObject businessObject, bool disableNavigation, bool isNew)
		{
			ArrayList businessObjects = new ArrayList();

			if (businessObject != null)
			{
				businessObjects.Add(businessObject);
			}

			this.HandleNavigation(businessObjects, disableNavigation, isNew);
		}

		/// <summary>
		/// True, if currently handling navigation.
		/// </summary>
		protected bool IsHandlingNavigation { get; private set; }

		/// <summary>
		/// Handles a navigation call.
		/// </summary>
		/// <param name="businessObjects">The business objects.</param>
		/// <param name="disableNavigation">True if we should disable the navigation controls.</param>
		/// <param name="isNew">True if the objects are newly created.</param>
		private void HandleNavigation(ArrayList businessObjects, bool disableNavigation, bool isNew)
		{
			// First commit this record.
			this.mActionChosen = this.Commit(false);

			if (this.mActionChosen)
			{
				try
				{
					this.IsHandlingNavigation = true;

					this.SaveGroupValues();
					mChangedControls.Clear();
					// The flag set by the commit is cleared so that later UpdateControlGUI calls
					// do not skip their work.
					this.mActionChosen = false;

					if (businessObjects != null && businessObjects.Count > 0)
					{
						if (mParentIsForm)
						{
							// Only form-hosted controllers track open objects. Non-form parents
							// have nothing to remove.
							this.RemoveBusinessObject(mParentControl as Form, false);
						}


						this.SetBusinessObjects(businessObjects, isNew);

                        if (mParentControl is IRecordDialog)
                        {
                            ((IRecordDialog)mParentControl).Init(this);
                        }

						if (disableNavigation)
						{
							// Clearing the navigator after a set disables prev and next for the
							// rest of this dialog's life, which ResetVisibleDialog relies on.
							mNavigator = null;
						}
						this.FocusFirstControl();

						if (this.mNextButton != null)
						{
							this.mNextButton.Enabled = this.NextNavigationControlCanBeEnabled;
						}

						if (this.mPrevButton != null)
						{
							this.mPrevButton.Enabled = this.PrevNavigationControlCanBeEnabled;
						}
					}
					else
					{
						if (this.mPrevButton != null)
						{
							this.mPrevButton.Enabled = false;
						}

						if (this.mNextButton != null)
						{
							this.mNextButton.Enabled = false;
						}
					}

					if (this.mActionManager != null)
					{
						this.mActionManager.UpdateActionAvailability();
					}
				}
				finally
				{
					this.IsHandlingNavigation = false;
				}
			}
		}

		/// <summary>
		/// Processes the new attachments if this interacts with attachments.
		/// </summary>
		private void HandleNewAttachment(object sender, EventArgs args)
		{
			AttachmentFactory.GetFactory().ProcessNewAttachments(this.mJob, this.mObjects);
		}

		/// <summary>
		/// Finds and selects the first textbox on the record.  The logic used to select the
		/// first control will:
		/// - check the ordering of the textboxes loaded to determine which has the lowest
		///   tab index and the least amount of depth (in a nested control group)
		/// - select the control with the lowest tab index and least amount of depth
		/// </summary>
		public void FocusFirstControl()
		{
            // Both bounds reset to a large value before each search. Otherwise an earlier result
            // would beat every candidate.
            this.mTabDepth = 1000;
            this.mTabIndex = 1000;
            Control control = null;

            if (this.ControlToFocusRequested != null)
            {
                ControlToFocusRequestedEventArgs eventArgs = new ControlToFocusRequestedEventArgs(this.mParentControl);
                this.ControlToFocusRequested(this, eventArgs);
                control = eventArgs.ControlToFocus;
            }

            if (control == null)
            {
                control = this.FocusFirstTextBox(this.mParentControl);
            }

            // The control is chosen now but focused later on the GUI thread, after the current
            // event finishes. A control disposed in between is skipped.
            GuiThreadInvoker.BeginInvoke(new Action<Control>(SelectControl), control);
        }

		/// <summary>
		/// Selects a control.
		/// </summary>
		/// <param name="control">The control to focus.</param>
		private void SelectControl(Control control)
		{
			if (control != null && control.IsDisposed == false)
			{
				control.Select();
				
				if (control is TextBoxBase)
				{
					((TextBoxBase) control).SelectAll();
				}
				else if (control is GridCellControl)
				{
					((GridCellControl) control).SetFocus();
				}
			}
		}

		/// <summary>
        /// Finds the first textbox on the parent control recursively.
        /// </summary>
        /// <returns>The first control that was found</returns>
        private Control FocusFirstTextBox(Control parentControl)
        {
            foreach (Control control in parentControl.Controls)
            {
                // Only enabled, editable text boxes qualify. Masked inner boxes of editors are
                // skipped.
                if (control is TextBox && control is TextBoxMaskBox == false && control.Enabled == true && ((TextBox)control).ReadOnly == false)
                {
                    Control tempParent = parentControl;
                    int depth = 1;
                    while (tempParent != mParentControl)
                    {
                        tempParent = tempParent.Parent;
                        depth++;
                    }

                    // The shallowest box wins, then the lowest tab index. Depth 1 means a direct
                    // child of the parent control. A box at depth 1 with index 5 beats one at
                    // depth 2 with index 0.
                    if ((depth < this.mTabDepth) ||
                        (depth == this.mTabDepth && control.TabIndex < this.mTabIndex))
                    {
                        this.mTabDepth = depth;
                        this.mTabIndex = control.TabIndex;
                        this.mFocusedControl = control;
                    }
                }
                else if (control.Controls.Count > 0)
                {
                    this.FocusFirstTextBox(control);
                }
            }

            // The stored field is returned, so when no box qualifies, the box found by an earlier
            // search is returned again.
            return this.mFocusedControl;
        }

        /// <summary>
        /// Gets a value indicating whether this consumer is requesting that
        /// the ActionManager set the focus back to this consumer's
        /// accociated user interface component.
        /// </summary>
        /// <value>One indicating wheather this consumer is requesting that
        /// the ActionManager set the focus back to this consumer's
        /// accociated user interface component.</value>
        public bool IsFocusRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the given Action is available.
        /// Available Actions will appear as something that is available in the
        /// user interface, and enabled when invoked.
        /// </summary>
        /// <param name="action">The Action to check.</param>
        /// <returns>True if the Action is available or unknown,
        /// False only if the Action is known to be unavailable.</returns>
        public bool IsActionAvailable(TalvoNix.SecurityServices.Action action)
        {
            return true;
        }

        /// <summary>
        /// Determines whether the given Action is visible for the
        /// given ActionEventArgs.
        /// Visibility is distinct from Accessability, which defines who
        /// can perform a given Action; visibility is context sensitive.
        /// </summary>
        /// <param name="action">The Action to check.</param>
        /// <param name="e">The ActionEvent that should be passed to the
        /// various constraint resolvers and access requestors associated
        /// with the DefaultActionManager so they will know the context of the action with which
        /// they are being consulted.</param>
        /// <returns>True if the Action should be displayed for the ActionEventArgs,
        /// False if the Action should not be displayed, or disabled.</returns>
        /// <seealso cref="IsActionAvailable"/>
        public virtual bool IsActionVisible(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
        {
            bool visible = action.IsVisible;

            if (action.Identifier != null && action.Identifier.StartsWith("Attachment") == true)
            {
                // Attachment actions are hidden for factories without attachments and for
                // multi-edit of jobs.
                visible = this.mFactory.CanHaveAttachments == true && !(this.mFactory is JobFactory && this.mObjects.Length > 1);
            }

            return visible;
        }

        /// <summary>
        /// Determines whether the given Action is enabled for the
        /// given ActionEventArgs.
        /// </summary>
        /// <param name="action">The Action to check.</param>
        /// <param name="e">The ActionEvent that should be passed to the
        /// various constraint resolvers and access requestors associated
        /// with the DefaultActionManager so they will know the context of the action with which
        /// they are being consulted.</param>
        /// <returns>True if the Action should be enabled for the ActionEventArgs,
        /// False if the Action should be disabled.</returns>
        /// <seealso cref="IsActionAvailable"/>
        /// <seealso cref="IsActionVisible"/>
        public virtual bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
        {
            return action.IsEnabled;
        }

		/// <summary>
		/// Determine destination dialog object type for specified action, selected objects and columns.
		/// </summary>
		/// <param name="action">Action for which we are resolving type.</param>
		/// <param name="selectedObjects">Selected objects.</param>
		/// <param name="selectedColumnNames">Selected column names.</param>
		/// <returns>Returns destination dialog object.</returns>
        /// <seealso cref="IsActionAvailable"/>
        /// <seealso cref="IsActionVisible"/>
        /// <seealso cref="IsActionEnabled"/>
        public virtual Type GetDestinationDialogType(TalvoNix.SecurityServices.Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
        {
            return action.DestinationDialogType;
        }

        /// <summary>
        /// True if the previous navigation control can be enabled.
        /// </summary>
        private bool PrevNavigationControlCanBeEnabled
        {
            get
            {
                // Only callable when navigation is enabled, which guarantees exactly one object at
                // index 0.
                return this.IsNavigationEnabled && this.mNavigator.IsPreviousExists(this.mObjects[0], this);
            }
        }

        /// <summary>
        /// True if the next navigation control can be enabled.
        /// </summary>
        private bool NextNavigationControlCanBeEnabled
        {
            get
            {
                return this.IsNavigationEnabled && this.mNavigator.IsNextExists(this.mObjects[0], this);
            }
        }

        /// <summary>
        /// True if navigation is enabled.
        /// </summary>
        private bool IsNavigationEnabled
        {
            get
            {
                // Navigation needs a working navigator and exactly one object. Multi-edit always
                // disables prev and next.
                return this.mNavigator != null && this.mNavigator.IsOK && this.mObjects != null && this.mObjects.Length == 1;
            }
        }

        /// <summary>
        /// Handles the accept button (OK button).
        /// </summary>
        private void HandleAcceptButton(object sender, EventArgs args)
        {
			this.mActionChosen = this.Commit(true);

            // A failed commit on a modal dialog marks the coming Close as cancelled. The
            // dialog-result button may close the form anyway, and HandleDialogClosing consumes
            // this flag once.
            if (!this.mActionChosen
                && mParentIsForm
                && ((Form)this.mParentControl).Modal)
            {
                this.mIsModalCloseCancelled = true;
            }
        }

        /// <summary>
        /// Handles the cancel key up event.  Cancel is done when user holds the alt key then clicks on the
        /// cancel button then releases the alt key.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        private void HandleCancelKeyUp(object sender, KeyEventArgs args)
        {
            if (this.IsHDDisposed == false && this.mWaitForCancelKeyUp == true)
            {
                this.mWaitForCancelKeyUp = false;
                // Escape releases the wait without cancelling. Any other key releases it and
                // cancels.
                if (args.KeyCode != Keys.Escape)
                {
                    this.HandleCancelButton(null, args);
                }
            }
        }

        /// <summary>
        /// Handles the cancel button.
        /// </summary>
        private void HandleCancelButton(object sender, EventArgs args)
        {
            // With unsaved changes, a cancel raised through ProcessDialogKey comes from a key
            // press, such as Escape inside a drop-down, rather than a click. It is deferred to the
            // key-up so the drop-down closes without discarding the record.
            if (sender != null && this.IsRecordDirty == true)
            {
                // To see if Escape is pressed on a dropdown:
                StackTrace stackTrace = new StackTrace();

                for (int ii = 0; ii < stackTrace.FrameCount; ++ii)
                {
                    if (stackTrace.GetFrame(ii).GetMethod().Name.IndexOf("ProcessDialogKey") > -1)
                    {
                        mWaitForCancelKeyUp = true;

                        return;
                    }
                }
            }
            ((Button)((Form)this.mParentControl).CancelButton).Select();
            // The flag is set so the closing handler does not prompt again.
            mActionChosen = true;
            Reset(true);
        }

        /// <summary>
        /// Handles the HDDispose controller
        /// </summary>
        public override void HDDispose()
        {
            // Every static and singleton subscription from the constructor is removed here. Those
            // sources would otherwise keep this controller alive after the form is gone.
            AppConfiguration.Instance.CurrentDisplayCurrencyChanged -= mCurrentDisplayCurrencyChangedHandler;
            AppConfiguration.Instance.UnitOfMeasureViewModeUpdated -= mUnitOfMeasureViewModeUpdatedHandler;
            InputController.Instance.InputControlInfoRequested -= mInputControlEventHandler;
            InputController.Instance.InputStatusChanged -= mInputStatusChangedEventHandler;
            Variation.CustomColorsChanged -= this.HandleCustomColorsChanged;
            JobFactory.GetFactory().BusinessObjectsUpdated -= this.mJobUpdatedHandler;
            VisualStyleHelper.VisualStyleChanged -= this.HandleVisualStyleChanged;

            // unsubscribe from governing factory events
            mFactory.RemoveBusinessObjectsUpdatedEventHandler(mJob, mObjectsUpdatedHandler);
            mFactory.RemoveBusinessObjectsDeletedEventHandler(mJob, mObjectsDeletedHandler);

            // unsubscribe from UM and CUR events
            if (mFactory.mUnitOfMeasureColumnInfo != null)
            {
                UnitOfMeasureFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mUnitsOfMeasureUpdatedHandler);
            }
            if (mFactory.mCurrencyColumnInfo != null)
            {
                CurrencyFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, mCurrenciesUpdatedHandler);
            }

            if (mNavigator != null && mNavigatorRefreshRequiredHandler != null)
            {
                mNavigator.RefreshRequired -= mNavigatorRefreshRequiredHandler;
            }
            if (mCustomPopupRequestHandler != null && mBolucs != null)
            {
                foreach (object item in mBolucs.Values)
                {
                    ((BusinessObjectLookUpController)item).CustomPopupRequest -= mCustomPopupRequestHandler;
                }
            }

            // The cached picker images are owned by this controller and released with it.
            foreach (Object item in mPickRegisterImages.Values)
            {
                ((Image)item).Dispose();
            }

            if (mParentControl is Form)
            {
                //ok and cancel buttons
                if (mOkButton != null)
                {
                    mOkButton.Click -= mAcceptButtonHandler;
                }
                if (mCancelButton != null)
                {
                    mCancelButton.Click -= mCancelButtonHandler;
                }

                // form events
                ((Form)mParentControl).Closing -= mDialogClosingHandler;
                ((Form)mParentControl).VisibleChanged -= this.mVisibleChangedHandler;
            }

            if (mParentControl is ICaptionController)
            {
                ((ICaptionController)mParentControl).CaptionController.CustomizeFormCaption -= mCustomizeFormCaptionHandler;
                ((ICaptionController)mParentControl).CaptionController.CustomizeTabCaption -= mCustomizeTabCaptionHandler;
            }

            // unsubscribe from parent Action Manager
            if (mActionManager != null)
            {
                mActionManager.RequestCommitChanges -= HandleRequestCommitChanges;
            }

            base.HDDispose();
        }

        /// <summary>
        /// Handles the closing of the dialog.
        /// </summary>
        /// <param name="args">The arguments.</param>
        private void HandleDialogClosing(object sender, CancelEventArgs args)
        {
            // Closing raised during disposal is ignored, so CloseForm's own Close does not run the
            // prompt again.
            if (this.IsHDDisposed == false && this.IsHDDisposing == false)
            {
                // The cancelled modal OK is consumed here: the close is refused once, and the flag
                // is reset for the next attempt.
                if (this.mIsModalCloseCancelled == true)
                {
                    args.Cancel = true;
                    this.mIsModalCloseCancelled = false;
                    return;
                }

                // A deleted, disposed object skips the prompt, since there is nothing left to
                // commit.
                if (mObjects == null || mObjects.Length == 0 || mObjects[0].IsDisposed == false)
                {
                    //Toggle focus from the active control to trigger any validation events
                    Control control = ((Form)mParentControl).ActiveControl;
                    // Moving focus to OK forces Validating on the active control so its pending
                    // value is stored before the dirty check.
                    if (mOkButton != null)
                    {
                        mOkButton.Select();
                    }

                    if (mActionChosen == false && this.PromptToCommitWhenClosing == true)
                    {
                        PromptCommitResetOrCancel(UIContent.ConfirmChangesToRecord, args);
                    }

                    //Refocus the control
                    if (control != null)
                    {
                        control.Select();
                    }
                }

                if (args.Cancel == false)
                {
                    //Remove the business objects if the control is modal (since it will
                    //otherwise stick around), otherwise don't remove the objects and cancel
                    //the close (since the close button will do another go around adn remove
                    //the objects).
                    if (mParentControl is Form && ((Form)mParentControl).Modal)
                    {
                        this.RemoveBusinessObject((Form)mParentControl, true);
                    }
                    else
                    {
                        args.Cancel = true;
                        this.CloseForm();
                    }
                }
            }
        }

        /// <summary>
        /// Prompts the user to commit, reset or cancel the record.
        /// </summary>
        /// <returns>True if the user continues, false if the user decides to cancel.</returns>
        private bool PromptCommitResetOrCancel()
        {
            CancelEventArgs args = new CancelEventArgs();
            PromptCommitResetOrCancel(UIContent.ConfirmChangesForNewRecord, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Prompts the user to commit, reset or cancel the record.
        /// </summary>
        /// <param name="prompt">The prompt message.</param>
        /// <param name="e">The cancel arguments.</param>
        private void PromptCommitResetOrCancel(string prompt, CancelEventArgs e)
        {
            // Prompts only when dirty. A clean record instead drops its snapshots and open-object
            // entries without asking.
            if (IsRecordDirty == true)
            {
                // With cancel unsupported, a dirty record is neither prompted nor reset, and the
                // caller continues.
                if (IsCancelSupported == true)
                {
                    bool cancel = false;

                    DialogResult result = Utility.MessageBoxShow(mParentControl, prompt, UIContent.Attention, MessageBoxButtons.YesNoCancel);

                    // The message box pumps messages, so the controller may be disposed while it
                    // is open. The choice is then ignored.
                    if (this.IsHDDisposed == false)
                    {
                        switch (result)
                        {
                            case DialogResult.Yes:
                                cancel = !Commit(false);
                                break;

                            case DialogResult.No:
                                Reset(false);
                                break;

                            case DialogResult.Cancel:
                                cancel = true;
                                break;
                        }
                    }

                    if (cancel == true)
                    {
                        e.Cancel = true;
                        // The flag is cleared in case Reset or Commit left it set, so the kept
                        // record accepts edits again.
                        this.mUpdatingControls = false;
                    }
                }
            }
            else if (mParentIsForm)
            {
                RemoveSnapshots();
                RemoveBusinessObject((Form)mParentControl, false);
            }
        }

        /// <summary>
        /// Commits all business objects if the record is dirty or new.
        /// </summary>
        /// <param name="closeForm">True if the form is being closed.</param>
        public bool Commit(bool closeForm)
        {
            bool result = true;
            Control control = null;

            if (this.mParentIsForm)
            {
                // The active control is saved before focus moves to OK, whose Validating pushes
                // the pending edit, and it is reselected in finally. Without an OK button, focus
                // is not moved.
                control = ((Form)this.mParentControl).ActiveControl;
                if (mOkButton != null)
                {
                    mOkButton.Select();
                }
            }

            try
            {
                if (this.mParentControl is HDBaseForm)
                {
                    // Open in-place editors must close successfully before anything is validated.
                    result = ((HDBaseForm)this.mParentControl).RecurseCloseEditors();
                }

                if (result)
                {
                    // Clean existing records skip validation but still raise Committed.
                    if (this.IsRecordDirty || this.mIsNew)
                    {
                        result = this.Validate();
                    }

                    if (result)
                    {
                        // Snapshots are discarded after committing an existing record. A new
                        // record's snapshots are left in place.
                        if (mIsNew == false && mParentIsForm)
                        {
                            this.RemoveSnapshots();
                        }

                        if (this.Committed != null)
                        {
                            this.Committed(this, EventArgs.Empty);
                        }

                        if (closeForm)
                        {
                            // The flag is set before Close so the closing handler does not prompt
                            // again.
                            mActionChosen = true;
                            ((Form)mParentControl).Close();
                        }
                    }
                }
            }
            finally
            {
                if (control != null)
                {
                    control.Select();
                }
            }

            return result;
        }

        /// <summary>
        /// Resets all business objects based.  If the business object is new, then the object is
        /// deleted.  Otherwise, the last snapshot is restored.
        /// </summary>
        /// <param name="closeForm">True if the form should be closed after performing a reset.</param>
        public void Reset(bool closeForm)
        {
            if (!this.IsHDDisposed)
            {
                // The flag blocks value echoes while objects are deleted or restored. It is not
                // cleared here. SetBusinessObjects, UpdateControlGUI's finally or the cancel
                // branch of the prompt clear it later.
                this.mUpdatingControls = true;

                if (this.mIsNew == true)
                {
                    // A new record has no committed state to restore, so cancel deletes it.
                    this.DeleteBusinessObject();
                }
                else if (this.mParentIsForm == true)
                {
                    if (this.IsRecordDirty == true)
                    {
                        // Undo runs before the restore so the undo stack is unwound and cleared.
                        // The restore then reapplies the stored state.
                        this.RestoreSnapshots();
                    }
                    else
                    {
                        this.RemoveSnapshots();
                    }
                }

                if (closeForm == true)
                {
                    this.mActionChosen = true;
                    ((Form)this.mParentControl).Close();
                }
            }
        }

        /// <summary>
        /// Deletes the business object.
        /// </summary>
        private void DeleteBusinessObject()
        {
            ArrayList temp;
            string requestDescription;

            try
            {
                // A refusal is shown to the user, but the delete request below is still sent.
                mObjects[0].VerifyCanBeDeleted();
            }
            catch (BusinessObjectDeleteException bode)
            {
                ErrorHandler.Instance.ShowError(UIContent.Attention, bode.Message, bode.DetailedMessage);
            }

            temp = new ArrayList(new object[] { mObjects[0] });
            requestDescription = "Delete " + this.mObjects[0];

            BusinessObjectRequestManager.SendRequestCommon(
                BusinessObjectFactory.GetWorkRequest(mJobArray, mFactory, "DeleteBusinessObjects", false, true, mFactory.IsLocalOnly, false, requestDescription, null, new object[] { mJob, temp }), null, null);
        }

        /// <summary>
        /// Restores snapshots of the business objects.
        /// </summary>
        private void RestoreSnapshots()
        {
            this.mUndoController.Undo();
            BusinessObjectFactory.RequestWork(mJobArray, mFactory, "RestoreSnapshots", true, this.mFactory.IsLocalOnly, "Cancel Changes", null, mJob, new ArrayList(mObjects), this.mSnapshots);
        }

        /// <summary>
        /// Removes all snapshots of business objects.
        /// </summary>
        private void RemoveSnapshots()
        {
            this.mUndoController.ClearUndo();
            BusinessObjectFactory.RequestWork(mJobArray, mFactory, "RemoveSnapshots", false, this.mFactory.IsLocalOnly, mJob, new ArrayList(mObjects), this.mSnapshots);
        }

        /// <summary>
        /// Sets the IsRecordDirty flag to true.
        /// </summary>
        public void SetRecordDirty()
        {
            this.SetRecordDirty(true);
        }

        /// <summary>
        /// Sets the IsRecordDirty flag to true.
        /// </summary>
        /// <param name="updateSecurityFields">True if security fields should be updated.</param>
        public void SetRecordDirty(bool updateSecurityFields)
        {
            this.mIsRecordDirty = true;

            if (updateSecurityFields == true && mFactory.HasSecurityFields == true)
            {
                BusinessObjectFactory.RequestWork(mJobArray, mFactory, "UpdateSecurityFields", false, this.mFactory.IsLocalOnly, mJob, this.GetBusinessObjects(),
                    DirectoryEntryInfo.CurrentUserNameForDisplay, BusinessObjectFactory.GetUTCTime());
            }
        }

        /// <summary>
        /// Sets the IsRecordDirty flag to true.
        /// </summary>
        public void SetRecordDirty(BusinessObject oneBO)
        {
            this.mIsRecordDirty = true;

            if (oneBO.Factory.HasSecurityFields == true)
            {
                BusinessObjectFactory.RequestWork(mJobArray, oneBO, "UpdateSecurityFields", false, oneBO.Factory.IsLocalOnly, (string)null, null,
                    DirectoryEntryInfo.CurrentUserNameForDisplay, BusinessObjectFactory.GetUTCTime());
            }
        }

        /// <summary>
        /// True if the record is dirty.  Record is dirty if it's a new record, the parent is not a form,
        /// the SetRecordDirty has been called or there is something to undo.
        /// </summary>
        public bool IsRecordDirty
        {
            get
            {
                // Non-form parents count as always dirty because they have no snapshots and no
                // prompt. IsRecordDirty2 is asked only when every built-in check says clean.
                bool recordDirty = this.mIsNew == true || this.mParentIsForm == false || this.mIsRecordDirty == true || (this.mUndoController != null && this.mUndoController.HasUndo == true);

                if (recordDirty == false && this.IsRecordDirty2 != null)
                {
                    recordDirty = this.IsRecordDirty2(this.mObjects, this.mSnapshots);
                }

                return recordDirty;
            }
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        private void CloseForm()
        {
            if (!this.IsHDDisposed)
            {
                // CloseForm may be reached from factory events on other threads; the work is moved
                // to the GUI thread.
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(new MethodInvoker(this.CloseForm));
                }
                else
                {
                    // Objects are released and FormAboutToClose is raised before the form goes, so
                    // GetVisibleDialog stops returning this dialog.
                    RemoveBusinessObject((Form)this.mParentControl, true);

                    if (((Form)this.mParentControl).Modal)
                    {
                        ((Form)this.mParentControl).Closing -= mDialogClosingHandler;
                        ((Form)this.mParentControl).Close();
                    }
                    else
                    {
                        DialogManager.Instance.CloseDialog(this.mJob, (Form)this.mParentControl);
                    }
                    // Closing may already have disposed this controller, so disposal is guarded.
                    if (!IsHDDisposed)
                    {
                        HDDispose();
                    }

                }
            }
        }

        /// <summary>
        /// Saves the group values.
        /// </summary>
        private void SaveGroupValues()
        {
            // Only a live new record provides defaults for the next new record.
            if (this.mIsNew && this.mObjects[0].IsDeleted == false)
            {
                foreach (ControlPropertyBinding binding in mBindings.Values)
                {
                    if (binding.Control is LookUpEdit && binding.IsGroupColumn == true)
                    {
                        this.mGroupValues[GetGroupValueKey(binding)] = binding.mPropertyInfo.GetValue(mObjects[0], null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the group value key.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <returns>The group value key.</returns>
        private string GetGroupValueKey(ControlPropertyBinding binding)
        {
            // Key example: job "J1", form "frmItem" and property "Group" give "J1:frmItem:Group".
            // Values are isolated per job and dialog.
            return string.Format("{0}:{1}:{2}", this.mJob.Code, this.mParentControl.Name, binding.mPropertyInfo.Name);
        }

        /// <summary>
        /// Handles the business object set updated event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        private void HandleBusinessObjectsUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (mObjects != null)
            {
                int index = -1;
                List<string> updatedFields = new List<string>();
                int updatedCount = 0;
                foreach (BusinessObject bo in mObjects)
                {
                    // The scan stops once every displayed object has been matched.
                    if (updatedCount == mObjects.Length)
                    {
                        break;
                    }
                    // The binary search assumes UpdatedArgsList is sorted by UID.
                    index = e.UpdatedArgsList.BinarySearch(bo.UID);

                    if (index > -1)
                    {
                        updatedCount++;

                        // index is reused for updatedFields below, so it is read before being
                        // reassigned.
                        foreach (BusinessObjectUpdatedEventArgs.Column column in ((BusinessObjectUpdatedEventArgs)e.UpdatedArgsList[index]).Columns)
                        {
                            string columnName = column.ColumnName;
                            bool bindingExists = this.mBindingsByName.ContainsKey(columnName);
                            ArrayList enablementDependencies = mFactory.GetEnablingDependencies(columnName);

                            // Only refresh dependent's information if the original parent got updated. Otherwise an overly
                            // complex and performace intensive recalculation will arise for no reason.
                            if (bindingExists || enablementDependencies.Count > 0)
                            {
                                index = updatedFields.BinarySearch(columnName);
                                if (index < 0)
                                {
                                    updatedFields.Insert(~index, columnName);

                                    // Refresh potential dependencies.
                                    foreach (string dependency in enablementDependencies)
                                    {
                                        index = updatedFields.BinarySearch(dependency);

                                        if (index < 0)
                                        {
                                            updatedFields.Insert(~index, dependency);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (updatedCount > 0)
                {
                    bool fieldsFormatChanged = false;
                    bool currCurrCodeFieldChanged = false;
                    for (int i = 0; i < updatedFields.Count; i++)
                    {
                        // A unit change or a currency-code change alters how dependent numbers are
                        // formatted, so dependent columns are refreshed even if they did not
                        // change.
                        if (fieldsFormatChanged == false
                            && this.mFactory.UnitOfMeasureColumnInfo != null
                            && this.mFactory.UnitOfMeasureColumnInfo.mColumnName == updatedFields[i])
                        {
                            fieldsFormatChanged = true;
                        }
                        else if (currCurrCodeFieldChanged == false
                                 && this.mFactory.CurrencyColumnInfo != null
                                 && this.mFactory.CurrencyColumnInfo.mColumnName == updatedFields[i])
                        {
                            currCurrCodeFieldChanged = true;
                        }

                        // Remove not bound fields from updated fields list.
                        // This allows updating of only the affected controls.
                        if (!this.mBindingsByName.Contains(updatedFields[i]))
                        {
                            // Unbound names are dropped after the checks above, so format changes
                            // are still detected through unbound unit or currency columns. The
                            // decrement keeps the loop on the shifted element.
                            updatedFields.RemoveAt(i--);
                        }
                    }
                    if (fieldsFormatChanged || currCurrCodeFieldChanged)
                    {
                        foreach (ColumnInfo column in this.mFactory.ViewDependentColumnInfos)
                        {
                            if ((fieldsFormatChanged && column.mIsUnitOfMeasureDependentColumn) || (currCurrCodeFieldChanged && column.mIsCurrencyDependentColumn))
                            {
                                if (this.mBindingsByName.Contains(column.mColumnName))
                                {
                                    index = updatedFields.BinarySearch(column.mColumnName);
                                    if (index < 0)
                                    {
                                        updatedFields.Insert(~index, column.mColumnName);
                                    }
                                }
                            }
                        }
                    }

                    // Dependencies keyed by a non-column name are refreshed on every update, since
                    // no column change can be matched to them.
                    foreach (String key in mFactory.mEnablementDependencies.Keys)
                    {
                        if (mFactory.GetColumnInfo(key) == null)
                        {
                            foreach (String value in mFactory.GetEnablingDependencies(key))
                            {
                                index = updatedFields.BinarySearch(value);
                                if (index < 0)
                                {
                                    updatedFields.Insert(~index, value);
                                }
                            }
                        }
                    }

                    if (updatedFields.Count > 0)
                    {
                        // Currency symbols refresh only when the currency code changed.
                        this.UpdateControls(currCurrCodeFieldChanged, updatedFields.ToArray());
                    }
                }

                if (this.mParentControl is HDBaseForm)
                {
                    ((HDBaseForm)this.mParentControl).ActionManager.UpdateActionAvailability();
                }
            }
        }

        /// <summary>
        /// Handles the business objects deleted event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        private void HandleBusinessObjectsDeleted(BusinessObjectsDeletedEventArgs e)
        {
            // Remove the deleted business objects from the list of business
            // objects being governed by this dialog.

            if (this.IsHDDisposed == false)
            {
                // The same handler is requeued on the GUI thread with the same arguments.
                if (GuiThreadInvoker.InvokeRequired)
                {
                    GuiThreadInvoker.BeginInvoke(mObjectsDeletedHandler, e);
                }
                else
                {
                    if (this.mUpdatingControls == false)
                    {
						// A single-object form whose object is gone closes. The check below then
						// sees IsHDDisposed and stops.
						if (this.mParentIsForm == true && this.mObjects.Length == 1 && this.mObjects[0].IsDeleted == true)
						{
							this.mActionChosen = true;
							this.CloseForm();
						}

                        if (this.IsHDDisposed == false && this.mObjects.Length > 0)
                        {
                            ArrayList untouchedObjects = new ArrayList();

                            foreach (BusinessObject bo in this.mObjects)
                            {
                                if (bo.IsDeleted == true)
                                {
                                    this.RemoveBusinessObject(bo);
                                }
                                else
                                {
                                    untouchedObjects.Add(bo);
                                }
                            }

                            // Nothing was deleted from this dialog, so the controls stay as they
                            // are.
                            if (untouchedObjects.Count == this.mObjects.Length)
                            {
                                return;
                            }

                            this.mObjects = (BusinessObject[])untouchedObjects.ToArray(typeof(BusinessObject));

                            if (this.mObjects.Length > 0)
                            {
                                this.SetBolucOwners();
                                this.UpdateControls(this.mFactory.IsCurrencyAware);
                                this.HandleBusinessObjectsSet();
                                this.OnBusinessObjectsSet();

                                // Multi-edit reduced to one object re-enables row selection on the
                                // next navigator refresh.
                                if (this.mNavigator != null && this.mNavigator.IsOK && this.mObjects.Length == 1)
                                {
                                    this.mIsSelectObjectRowRequired = true;

                                    if (this.mNavigatorRefreshRequiredHandler == null)
                                    {
                                        this.mNavigatorRefreshRequiredHandler = HandleNavigatorRefreshRequired;
                                        this.mNavigator.RefreshRequired += mNavigatorRefreshRequiredHandler;
                                    }
                                }
                            }
                            else if (mParentControl is IRecordDialog)
                            {
                                this.mActionChosen = true;
                                this.RemoveBusinessObject((Form)this.mParentControl, true);
                                DialogManager.Instance.CloseDialog(this.mJob, (Form)this.mParentControl);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the owner object for the look-up edit controllers.
        /// </summary>
        private void SetBolucOwners()
        {

            if (!IsHDDisposed && mObjects != null && mBindings != null && mBolucs != null && mBolucs.Count > 0)
            {
                ArrayList businessObjects = null;

                // The object list is copied once and shared by all lookup controllers. No copy is
                // made when no binding has a lookup.
                foreach (ControlPropertyBinding binding in this.mBindings.Values)
                {
                    BusinessObjectLookUpController bolu = (BusinessObjectLookUpController)this.mBolucs[binding.Control];
                    if (bolu != null && binding.mColumnInfo != null)
                    {
                        if (businessObjects == null)
                        {
                            businessObjects = new ArrayList(mObjects);
                        }

                        bolu.SetOwner(businessObjects, binding.mColumnInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the unit of measures are the updated event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        private void HandleUnitsOfMeasureUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (this.mUpdatingControls || this.IsHDDisposed || this.IsHDDisposing)
            {
                return;
            }

            // Unit factor changes matter only while a unit view mode converts displayed values.
            if (BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Normal)
            {
                return;
            }

            HashSet<UnitOfMeasure> updatedUms = new HashSet<UnitOfMeasure>(e.GetAffectedBusinessObjects(new[] { "Factor" }, null).OfType<UnitOfMeasure>());
            if (!updatedUms.Any())
            {
                return;
            }

            bool updateControls = false;
            try
            {
                // Mixed units across objects are not refreshed here.
                if (HaveDifferentValues(mFactory.UnitOfMeasureColumnName))
                {
                    return;
                }

                updateControls = mObjects != null && mObjects.Any(bo => updatedUms.Contains(bo.UnitOfMeasure));
            }
            catch (Exception exception)
            {
                LogManager.Log(exception);
                updateControls = true;
            }


            if (updateControls)
            {
                this.UpdateControls();
            }
        }

        /// <summary>
        /// Handles the currency updated event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        private void HandleCurrenciesUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            if (this.mUpdatingControls || this.IsHDDisposed || this.IsHDDisposing)
            {
                return;
            }

            bool updateControls = false;
            Currency jobDisplayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(this.mJob);

            try
            {
                // Without a job display currency, the objects' shared displayed currency is used.
                // Mixed currencies leave it null, and then no refresh happens.
                if (jobDisplayCurrency == null && !HaveDifferentValues(mFactory.CurrencyColumnName))
                {
                    jobDisplayCurrency = (Currency)(mObjects?.FirstOrDefault()?.DisplayedCurrency);
                }
            }
            catch (Exception exception)
            {
                LogManager.Log(exception);
                updateControls = true;
            }

            if (!updateControls)
            {

                if (jobDisplayCurrency == null)
                {
                    return;
                }

                // Refresh happens only when the format of the currency in use changed. Other
                // currency edits are ignored.
                updateControls = e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any
                    (args => jobDisplayCurrency == args.UpdatedObject && CurrencyFactory.IsCurrencyFormatChanged(args)
                );
            }

            if (updateControls)
            {
                this.UpdateControls(true);
            }
        }

        /// <summary>
        /// Method is triggered when binding to a business object has been removed.
        /// </summary>
        /// <param name="businessObject">The business object which has been removed.</param>
        protected virtual void HandleBusinessObjectRemoved(BusinessObject businessObject)
        {
        }

        /// <summary>
        /// Initialize the given buttons passed into the parameter.
        /// </summary>
        /// <param name="parentControl"></param>
        private void InitializeButtons(Control parentControl)
        {
            // Search passes run from most to least exact: form Accept/CancelButton, then
            // DialogResult, then exact text, then text containment. Each button keeps the first
            // match found, and later passes only fill buttons still missing.
            ButtonSearchMethod[] methods = { ButtonSearchMethod.FormProperty,
                                             ButtonSearchMethod.DialogResult,
                                             ButtonSearchMethod.ExactMatch,
                                             ButtonSearchMethod.Contains
                                           };

            foreach (ButtonSearchMethod method in methods)
            {
                if (mNewButton != null && mPrevButton != null && mNextButton != null
                    && mOkButton != null && mCancelButton != null)
                {
                    break;
                }

                this.InitializeButtonsRecursively(parentControl, method);
            }
        }

        /// <summary>
        /// Searches recursively for the buttons.
        /// </summary>
        /// <param name="parentControl">The parent control.</param>
        /// <param name="searchMethod">The search method.</param>
        private void InitializeButtonsRecursively(Control parentControl, ButtonSearchMethod searchMethod)
        {
            if (mNewButton == null || mPrevButton == null || mNextButton == null || mOkButton == null || mCancelButton == null)
            {
                foreach (Control control in parentControl.Controls)
                {
                    if (control is Button)
                    {
                        Button button = (Button)control;

                        if (mNewButton == null && button.Text == mNewText)
                        {
                            // On a locked factory the New button is disabled and left unassigned.
                            // Later passes find it again and disable it again.
                            if (this.mFactory.IsLockedFactory)
                            {
                                button.Enabled = false;
                            }
                            else
                            {
                                mNewButton = button;
                            }
                        }
                        else if (mPrevButton == null && (button.Text == mPrevText || button.Text == mLastText))
                        {
                            mPrevButton = button;
                        }
                        else if (mNextButton == null && button.Text == mNextText)
                        {
                            mNextButton = button;
                        }
                        else
                        {
                            if (mOkButton == null)
                            {
                                if (searchMethod == ButtonSearchMethod.FormProperty)
                                {
                                    Form form = parentControl as Form;

                                    if (form == null)
                                    {
                                        form = parentControl.FindForm();
                                    }

                                    if (form != null && form.AcceptButton == button)
                                    {
                                        mOkButton = button;
                                    }
                                }
                                else
                                {
                                    if (searchMethod == ButtonSearchMethod.DialogResult && (button.DialogResult == DialogResult.OK || button.DialogResult == DialogResult.Yes))
                                    {
                                        mOkButton = button;
                                    }
                                    else
                                    {
                                        if (searchMethod == ButtonSearchMethod.ExactMatch && UIContent.ButtonOkText.Equals(button.Text, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            mOkButton = button;
                                        }
                                        else if (button.Text.IndexOf(UIContent.ButtonOkText) > -1)
                                        {
                                            mOkButton = button;
                                        }
                                    }
                                }

                                if (mOkButton != null)
                                {
                                    // A button taken as OK cannot also become Cancel.
                                    continue;
                                }
                            }

                            if (mCancelButton == null)
                            {
                                if (searchMethod == ButtonSearchMethod.FormProperty)
                                {
                                    Form form = parentControl as Form;

                                    if (form == null)
                                    {
                                        form = parentControl.FindForm();
                                    }

                                    if (form != null && form.CancelButton == button)
                                    {
                                        mCancelButton = button;
                                    }
                                }
                                else
                                {
                                    if (searchMethod == ButtonSearchMethod.DialogResult && (button.DialogResult == DialogResult.Cancel || button.DialogResult == DialogResult.No))
                                    {
                                        mCancelButton = button;
                                    }
                                    else
                                    {
                                        if (searchMethod == ButtonSearchMethod.ExactMatch && UIContent.ButtonCancelText.Equals(button.Text, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            mCancelButton = button;
                                        }
                                        else if (button.Text.IndexOf(UIContent.ButtonCancelText) > -1)
                                        {
                                            mCancelButton = button;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Containers are searched depth-first. Buttons themselves are not searched
                        // inside.
                        InitializeButtonsRecursively(control, searchMethod);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the business objects have different values for the column.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns>True if the values differ, false otherwise.</returns>
		public bool HaveDifferentValues(string columnName)
        {
			// Differences exist only with two or more objects. A missing column or an empty name
			// counts as not different.
			if (!string.IsNullOrEmpty(columnName) && this.mObjects != null && this.mObjects.Length > 1)
			{
                ColumnInfo column = this.mFactory.GetColumnInfo(columnName);

				if (column != null)
				{
                    object firstValue = column.GetPropertyFromBusinessObject(this.mObjects[0]);

					for (int i = 1; i < this.mObjects.Length; i++)
					{
						if (!object.Equals(firstValue, column.GetPropertyFromBusinessObject(this.mObjects[i])))
							return true;
					}
				}
			}

			return false;
		}

        /// <summary>
        /// Determines whether the business objects have different values for the column at the given index.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <param name="index">The value index.</param>
        /// <returns>True if the values differ, false otherwise.</returns>
        public bool HaveDifferentValues(string columnName, int index)
        {
            if (!string.IsNullOrEmpty(columnName) && mObjects != null && mObjects.Length > 1)
            {
                ColumnInfo column = mFactory.GetColumnInfo(columnName);
                if (column != null)
                {
                    object firstValue = column.GetPropertyFromBusinessObject(mObjects[0], index);
                    for (int i = 1; i < mObjects.Length; i++)
                    {
                        if (!Equals(firstValue, column.GetPropertyFromBusinessObject(mObjects[i], index)))
                            return true;
                    }
                }
            }

            return false;
        }
        #region Handlers

        /// <summary>
		/// Handles the AppConfiguration's CurrentDisplayCurrencyChanged event.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event arguments.</param>
		private void HandleCurrentDisplayCurrencyChanged(object sender, CurrentDisplayCurrencyChangedEventArgs e)
        {
            // The bid master job refreshes on any job's display-currency change. Other jobs
            // refresh only on their own code.
            if (e.JobCode == this.mJob?.Code || this.mJob?.IsBidMaster == true)
            {
                this.UpdateControls(true);
            }
        }

        /// <summary>
        /// Handles the unit of measure view mode updated event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleUnitOfMeasureViewModeUpdated(object sender, UnitOfMeasureViewModeUpdatedEventArgs e)
        {
            this.UpdateControls();
        }

		/// <summary>
		/// Called when the InputController is requesting information on the owner of a certain control.  Allows
		/// us to list the business objects related to this control, which allows for accurate serialization of
		/// locks by column, not just by control.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void HandleInputControlInfoRequested(InputControlEventArgs e)
		{
			// Controls bound here report their column and objects, so input locks apply per column
			// across all edited objects.
			if (this.mBindings != null && this.HasAnyObjects && this.mBindings.ContainsKey(e.Control))
			{
				ControlPropertyBinding binding = (ControlPropertyBinding)this.mBindings[e.Control];

				if (binding.mColumnInfo != null)
				{
					e.ColumnName = binding.mColumnInfo.mColumnName;
					e.BusinessObjects = new ArrayList(this.mObjects);
				}
				else if (binding.mPropertyInfo != null)
				{
					e.ColumnName = binding.mPropertyInfo.Name;
					e.BusinessObjects = new ArrayList(mObjects);
				}

                // A binding with neither column nor property leaves the name null and disables
                // input on the control.
                if (e.ColumnName == null)
                {
                    e.Enabled = false;
                }
            }
            else if (mParentControl != null)
            {
                // Unbound controls on this dialog's form are disabled for input control.
                if (e.OwnerForm == mParentControl || e.OwnerForm == mParentControl.FindForm())
                {
                    e.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Handles the input manager changed.  Used for managing input changes, like when a BO has been locked.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void HandleInputStatusChanged(InputStatusEventArgs e)
        {
            if (this.mParentControl != null && GuiThreadInvoker.InvokeRequired)
            {
                GuiThreadInvoker.BeginInvoke(mInputStatusChangedEventHandler, e);
                return;
            }

            if (this.mBindings != null && e.Control != null && this.mBindings.ContainsKey(e.Control))
            {
                this.UpdateControls();
            }
            else if (e.ContainsAnyOf(mObjects))
            {
                this.UpdateControls();
            }
        }

        /// <summary>
        /// Handles business object set updated event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        protected virtual void HandleJobUpdated(BusinessObjectsUpdatedEventArgs args)
        {
            foreach (BusinessObjectUpdatedEventArgs boArgs in args.UpdatedArgsList)
            {
                // Only protection changes on this dialog's own job trigger a refresh, and only
                // once per event.
                if (this.mParentControl != null && boArgs.UpdatedObject == this.mJob)
                {
                    if (boArgs.IsChanged("IsProtectionEnabled") || boArgs.IsChanged("ProtectionPassword"))
                    {
						GuiThreadInvoker.BeginInvoke(new MethodInvoker(this.UpdateControls));
						return;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the form's Load event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleFormLoad(object sender, EventArgs e)
        {
            foreach (ControlPropertyBinding binding in this.mBindings.Values)
            {
                if (binding.mLabel != null)
                {
                    // Captions are reapplied at load, after designer code may have set the label
                    // texts.
                    binding.mLabel.Text = binding.mCaption;
                }
            }
        }

        /// <summary>
        /// Handles the navigator's refresh required event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void HandleNavigatorRefreshRequired(object sender, EventArgs e)
        {
            if (this.IsHDDisposed == false)
            {
                if (this.mPrevButton != null)
                {
                    this.mPrevButton.Enabled = this.PrevNavigationControlCanBeEnabled;
                }

                if (this.mNextButton != null)
                {
                    this.mNextButton.Enabled = this.NextNavigationControlCanBeEnabled;
                }

                if (this.mActionManager != null)
                {
                    this.mActionManager.UpdateActionAvailability();
                }

                if (this.mIsSelectObjectRowRequired == true)
                {
                    if (this.mNavigator != null && this.mNavigator.IsOK == true)
                    {
                        // The row flag clears only after selection succeeds, so failed attempts
                        // retry on later refreshes.
                        if (this.mNavigator.SelectBusinessObject(this.mObjects[0]) == true)
                        {
                            this.mIsSelectObjectRowRequired = false;
                        }
                    }
                }
            }
        }

        #endregion
        #endregion
    }

    #endregion
}
