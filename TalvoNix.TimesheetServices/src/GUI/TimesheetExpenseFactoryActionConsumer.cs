using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;

using TalvoNix.SecurityServices;


namespace TalvoNix.TimesheetServices.GUI
{
    /// <summary>
    /// Provides the behaviour of <see cref="BusinessObjectFactoryActionConsumer" /> objects binded to <see cref="TimesheetExpenseFactory" /> objects.
    /// </summary>
    public class TimesheetExpenseFactoryActionConsumer : BusinessObjectFactoryActionConsumer
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TimesheetExpenseFactoryActionConsumer"/> class with the associated <see cref="TimesheetExpenseFactory"/>.
        /// </summary>
        /// <param name="factory">Associated <see cref="TimesheetExpenseFactory" /> instance.</param>
        public TimesheetExpenseFactoryActionConsumer(TimesheetExpenseFactory factory) : base(factory) { }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns whether the specified <see cref="Timesheet"/> can have new <see cref="TimesheetExpense"/> objects.
        /// </summary>
        /// <param name="timesheet">Timesheet object being asked whether new expenses can be created for the timesheet.</param>
        /// <returns>'True' if the timesheet objects can have new expense objects, otherwise 'False.'</returns>
        public bool CanCreateExpenses(Timesheet timesheet)
        {
            // A null timesheet never allows new expenses.
            if (timesheet == null)
            {
                return false;
            }

            return timesheet.CanCreateExpenses;
        }

        protected override bool IsActionAvailableByDefault(Action action, BusinessObjectActionEventArgs args)
        {
            bool enabled = base.IsActionAvailableByDefault(action, args);

            if (action.Identifier == "Edit" || action.Identifier == "EditCopy")
            {
                // In the expense register, Edit and EditCopy are always offered, whatever the base
                // default.
                if (args.ParentForm is TimesheetExpenseRegisterDialog)
                {
                    enabled = true;
                }
            }

            return enabled;
        }

        /// <summary>
        /// Overrides the base method, to ensure a 'New' or 'Paste' action is not available from a record dialog whose
        /// timesheet cannot have new expenses.
        /// </summary>
        /// <param name="action">Action object</param>
        /// <param name="e">BusinessObjectActionEventArgs</param>
        /// <returns>True if the <see cref="Action" /> is available for execution.</returns>
        public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
        {
            bool enabled = base.IsActionEnabled(action, e);

            BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;

            if (enabled)
            {
                // The identifier is read from the event arguments' action, not the action
                // parameter.
                if (args.Action.Identifier == "EditNew" || args.Action.Identifier == "EditPaste")
                {
                    if (args.ParentForm is TimesheetRecordDialog)
                    {
                        // The selection is replaced with the record dialog's own objects, so the
                        // check below looks at the timesheet being edited rather than whatever the
                        // grid had selected.
                        args.SelectedObjects = ((TimesheetRecordDialog)args.ParentForm).mRecordDialogController.GetBusinessObjects();
                        // Exactly one timesheet must be present and able to take expenses; any
                        // other count, or an object that is not a Timesheet, disables New and
                        // Paste.
                        enabled = args.SelectedObjectCount == 1 && CanCreateExpenses(args.FirstObject as Timesheet);
                    }
                }
            }

            return enabled;
        }
        #endregion

    }
}
