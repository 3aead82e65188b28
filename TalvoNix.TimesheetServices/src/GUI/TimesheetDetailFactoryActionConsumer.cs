using System.Linq;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

using TalvoNix.SecurityServices;


namespace TalvoNix.TimesheetServices.GUI
{
    /// <summary>
    /// Represents an action consumer allowing users to manipulate a group of <see cref="TimesheetDetail"/>s.
    /// </summary>
    public class TimesheetDetailFactoryActionConsumer : BusinessObjectFactoryActionConsumer
    {
        #region Constructors		

        /// <summary>
        /// Initializes a new instance of the <see cref="TimesheetDetailFactoryActionConsumer"/> class with the associated <see cref="TimesheetDetailFactory" />.
        /// </summary>
        /// <param name="factory">Associated <see cref="TimesheetDetailFactory" /> instance.</param>
        public TimesheetDetailFactoryActionConsumer(TimesheetDetailFactory factory) : base(factory) { }

        #endregion

        #region Public methods

        /// <summary>
        /// Overrides <see cref="BusinessObjectFactoryActionConsumer.IsActionEnabled" />. Enables or disables pending timesheet line items to be deleted.
        /// </summary>
        /// <param name="action"><see cref="Action" /> being executed.</param>
        /// <param name="e"><see cref="ActionEventArgs" /> relating to the event that triggered the action.</param>
        public override bool IsActionEnabled(TalvoNix.SecurityServices.Action action, ActionEventArgs e)
        {
            BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
            bool enabled = base.IsActionEnabled(action, e);

            if (enabled)
            {
                if (action.Identifier == "EditPaste" || action.Identifier == "EditCut" || action.Identifier == "EditDelete")
                {
                    // With nothing selected the base result stands unchanged.
                    if (args.SelectedObjectCount > 0)
                    {
                        TimesheetDetail businessObject = args.SelectedObjects[0] as TimesheetDetail;

                        if (businessObject != null)
                        {
                            // A line with no timesheet, or whose timesheet is not pending, blocks
                            // paste, cut and delete for the whole selection, since only the first
                            // selected object is checked.
                            if (businessObject.Timesheet == null || !businessObject.Timesheet.IsPending)
                            {
                                enabled = false;
                            }
                        }
                    }
                }
            }

            return enabled;
        }

        #endregion

        #region Protected methods

        protected override void HandleActionDelete(object sender, BusinessObjectActionEventArgs e)
        {
            // The query is deferred, so the list is built here but only run at Any() below, after
            // the base delete has run; timesheets already marked deleted by then are left out.
            IEnumerable<Timesheet> timesheets = e.SelectedObjects
                .OfType<TimesheetDetail>()
                .Select(d => d.Timesheet)
                .Where(t => t != null && !t.IsDeleted)
                .Distinct();

            base.HandleActionDelete(sender, e);

            if (timesheets.Any())
            {
                // Each affected timesheet is saved once, as Distinct removes repeats when several
                // deleted lines share a timesheet.
                TimesheetFactory.GetFactory().Save(e.Job, new ArrayList(timesheets.ToArray()), false, true);
            }
        }
        
        #endregion
    }
}
