using System;
using System.Windows.Forms;

namespace TalvoNix.SecurityServices
{
    /// <summary>Handler of an action's execution.</summary>
    public delegate void ActionEventHandler(object sender, ActionEventArgs e);

    /// <summary>
    /// Describes an action being performed: the action, the form it belongs to, the control that
    /// dispatched it and the interface in which it was dispatched.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
        protected Action mAction;
        protected Form mParentForm;
        protected object mChosenControl;
        protected InterfaceFlags mChosenInterface;

        public ActionEventArgs(Action action, Form parentForm, object chosenControl, InterfaceFlags chosenInterface)
        {
            mAction = action;
            mParentForm = parentForm;
            mChosenControl = chosenControl;
            mChosenInterface = chosenInterface;
        }

        public Action Action
        {
            get { return mAction; }
        }

        public Form ParentForm
        {
            get { return mParentForm; }
        }

        public object ChosenControl
        {
            get { return mChosenControl; }
        }

        public InterfaceFlags ChosenInterface
        {
            get { return mChosenInterface; }
        }

        /// <summary>
        /// The main window the action was chosen in: the MDI parent of the form, or the form itself.
        /// </summary>
        public virtual Form GetMainDialog()
        {
            return mParentForm?.MdiParent ?? mParentForm;
        }
    }
}
