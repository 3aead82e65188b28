#define TRACE
using System.Collections;

using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Specifies information about an action event.
    /// </summary>
    public class BusinessObjectActionEventArgs : ActionEventArgs
    {
        private Job mJob;


        private GridViewEx mView;


        private RegisterController mController;


        private ArrayList mSelectedObjects;


        private ArrayList mSelectedColumnNames;


        private readonly bool mIsSelectionMode;


        /// <summary>
        /// Instantiates an <see cref="T:TalvoNix.SecurityServices.ActionEventArgs" /> object with the provided action, parent form,
        /// control that dispatches the action, and interface in which the action was dispatched.
        /// </summary>
        /// <param name="action">The action performed.</param>
        /// <param name="parentForm">The parent form.</param>
        /// <param name="chosenControl">The control by which the action is performed.</param>
        /// <param name="chosenInterface">The interface in which the action is performed.</param>
        /// <param name="job">The currently available Job, which may be null</param>
        /// <param name="view">The currently active view, which may be null</param>
        /// <param name="controller">Register Controller</param>
        /// <param name="selectedObjects">array of selected <see cref="T:TalvoNix.JobServices.BusinessObject" />s, which may be null</param>
        /// <param name="selectedColumnNames">null or a ArrayList of the names of selected columns, the value of
        /// which can be obtained via the <see cref="M:TalvoNix.DataAccess.DataAccessFactory.GetColumnValue(System.String,System.String,System.Object)" /> method.</param>
        /// 
        public BusinessObjectActionEventArgs(Action action, HDBaseForm parentForm, object chosenControl, InterfaceFlags chosenInterface, Job job, GridViewEx view, RegisterController controller, ArrayList selectedObjects, ArrayList selectedColumnNames)
            : base(action, parentForm, chosenControl, chosenInterface)
        {
            mJob = job;
            mView = view;
            mController = controller;
            mSelectedObjects = selectedObjects;
            mSelectedColumnNames = selectedColumnNames;
            // Selection mode is read once from the parent form at construction and is not
            // refreshed by SetParameters, so a reused event keeps the mode of the form it was
            // built for.
            mIsSelectionMode = (ParentForm is SelectionRegister) && ((SelectionRegister)ParentForm).IsSelectionModeActive;
        }

        /// <summary>
        /// Sets the information for the actions event. This maintains the same object reference for the event.
        /// Used by the <see cref="T:TalvoNix.SecurityServices.ActionManager" /> to automatically insert descriptions into the action events
        /// in an efficient manner.
        /// </summary>
        /// <param name="action">The action performed.</param>
        /// <param name="chosenControl">The control by which the action is performed.</param>
        /// <param name="chosenInterface">The interface in which the action is performed.</param>
        /// <param name="job">The currently available Job, which may be null</param>
        /// <param name="view">The currently active view, which may be null</param>
        /// <param name="controller">Register Controller</param>
        /// <param name="selectedObjects">array of selected <see cref="T:TalvoNix.JobServices.BusinessObject" />s, which may be null</param>
        /// <param name="selectedColumnNames">null or a ArrayList of the names of selected columns, the value of
        /// which can be obtained via the <see cref="M:TalvoNix.DataAccess.DataAccessFactory.GetColumnValue(System.String,System.String,System.Object)" /> method.</param>
        internal void SetParameters(Action action, object chosenControl, InterfaceFlags chosenInterface, Job job, GridViewEx view, RegisterController controller, ArrayList selectedObjects, ArrayList selectedColumnNames)
        {
            // Overwrites the fields in place so one event object can be reused across actions; the
            // parent form and selection mode are left as they were at construction.
            mAction = action;
            mChosenControl = chosenControl;
            mChosenInterface = chosenInterface;
            mJob = job;
            mView = view;
            mController = controller;
            mSelectedObjects = selectedObjects;
            mSelectedColumnNames = selectedColumnNames;
        }

        /// <summary>
        /// Returns the action manager associated with the register or record window in which
        /// the event occurs.
        /// </summary>
        /// <value>an <see cref="T:TalvoNix.SecurityServices.ActionManager" /></value>
        /// <remarks>
        /// If not called from a register then will be null.
        /// </remarks>
        /// <summary>Set by a consumer whose handling of the action was cancelled by the user.</summary>
        public bool Cancelled { get; set; }

        public ActionManager ActionManager => !(ParentForm is HDBaseForm) ? null : (ActionManager)((HDBaseForm)ParentForm).ActionManager;

        /// <summary>
        /// Returns a Job object from the parent form's JobManager.
        /// </summary>
        /// <value>a <see cref="T:TalvoNix.JobServices.Job" />, possibly null</value>
        public Job Job
        {
            get
            {
                return mJob;
            }
        }

        /// <summary>
        /// Returns the array of Jobs from the parent form's JobManager.
        /// </summary>
        /// <value>a <see cref="T:TalvoNix.JobServices.Job" />, possibly null</value>
        public Job[] JobArray
        {
            get
            {
                // Wraps the single job in a one-element array, or returns null rather than an
                // empty array when no job is set.
                return mJob != null ? new Job[1] { mJob } : null;
            }
        }

        /// <summary>
        /// Returns the <see cref="T:TalvoNix.UserInterface.GridViewEx" /> associated with the event.
        /// </summary>
        /// <value>a <see cref="T:TalvoNix.UserInterface.GridViewEx" /></value>
        public GridViewEx View
        {
            get
            {
                return mView;
            }
        }

        /// <summary>
        /// Unlike View, this returns the grid's focused view, which can be a detail view nested
        /// under mView; it is null only when no view was given.
        /// </summary>
        public GridViewEx ActualView
        {
            // Relies on mView having a grid control; if GridControlEx is null then Grid is null
            // and this access throws.
            get => mView == null ? null : (GridViewEx)Grid.FocusedView;
        }

        /// <summary>
        /// Returns true if the view is a read-only view.
        /// </summary>
        /// <value>a boolean value</value>
        public bool IsReadOnlyView
        {
            get
            {
                // A missing view counts as editable, not read-only.
                return mView != null && mView.ReadOnly;
            }
        }

        /// <summary>
        /// Returns true if the view is a detail view.
        /// </summary>
        /// <value>a boolean value</value>
        public bool IsDetailView
        {
            get
            {
                return mView != null && mView.IsDetailView;
            }
        }

        /// <summary>
        /// Returns the <see cref="T:TalvoNix.UserInterface.GridControlEx" /> control containing the current view.
        /// </summary>
        /// <value>a <see cref="T:TalvoNix.UserInterface.GridControlEx" /></value>
        public GridControlEx Grid
        {
            get
            {
                return mView == null ? null : mView.GridControlEx;
            }
        }

        /// <summary>
        /// Returns the register controller performing the action
        /// </summary>
        public RegisterController Controller
        {
            get
            {
                return mController;
            }
        }

        /// <summary>
        /// Returns true if the action is being performed in selection mode.
        /// </summary>
        /// <value>a boolean value</value>
        public bool IsSelectionMode
        {
            get
            {
                return mIsSelectionMode;
            }
        }

        
        /// <summary>
        /// Gets or sets the selected objects
        /// </summary>
        public ArrayList SelectedObjects
        {
            get
            {
                return mSelectedObjects;
            }
            set
            {
                mSelectedObjects = value;
            }
        }

        /// <summary>
        /// Returns an array of the names of selected columns, or null, if no names
        /// were provided. The names are the DevExpress column names, which
        /// may be identical to the VeldaNo column names, or may differ.
        /// </summary>
        public ArrayList SelectedColumnNames
        {
            get
            {
                return mSelectedColumnNames;
            }
        }

        /// <summary>
        /// Gets the count of selected objects
        /// </summary>
        public int SelectedObjectCount
        {
            get
            {
                // A null selection counts as zero, so callers need not test for null first.
                return mSelectedObjects != null ? mSelectedObjects.Count : 0;
            }
        }

        /// <summary>
        /// Returns true if a non-null, empty or no object selection array was provided.
        /// </summary>
        /// <value>bool</value>
        public bool IsEmptySelection
        {
            get
            {
                // Null and an empty list are treated the same, as no selection.
                return mSelectedObjects == null || mSelectedObjects.Count == 0;
            }
        }

        /// <summary>
        /// Returns the first object from the selected objects, null if none.
        /// </summary>
        /// <value>a <see cref="T:TalvoNix.JobServices.BusinessObject" /></value>
        public BusinessObject FirstObject
        {
            get
            {
                // The cast throws if the first selected item is not a BusinessObject.
                return IsEmptySelection ? null : (BusinessObject)mSelectedObjects[0];
            }
        }

        /// <summary>
        /// Returns true if any records are open for edit for the objects found in this event object.
        /// </summary>
        /// <value>a boolean value</value>
        public bool IsAnyRecordOpen
        {
            // The selection list is passed as it stands, which may be null.
            get => RecordDialogController.GetVisibleDialog(mSelectedObjects) != null;
        }

        /// <summary>
        /// Returns the main dialog, should only be called by the Action Manager.
        /// </summary>
        /// <value>the main dialog</value>
        public override System.Windows.Forms.Form GetMainDialog()
        {
            // A parent form that is itself the main dialog is returned directly; otherwise the
            // search is left to the HDBaseForm, and null results when the parent is neither.
            return ParentForm is IMainDialog ? ParentForm : (ParentForm as HDBaseForm)?.FindMainDialog();
        }
    }
}
