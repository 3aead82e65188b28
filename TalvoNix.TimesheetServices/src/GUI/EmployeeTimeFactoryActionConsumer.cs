/*
 * Makes the Edit, EditOpen and EditCopy actions of the employee time factory available whenever
 * their host form is an EmployeeTimeRegisterDialog. Otherwise the base class's default decision
 * stands.
 */
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;

namespace TalvoNix.TimesheetServices.GUI
{
    public class EmployeeTimeFactoryActionConsumer : BusinessObjectFactoryActionConsumer
    {
        public EmployeeTimeFactoryActionConsumer(EmployeeTimeFactory factory) : base(factory)
        {
        }

        protected override bool IsActionAvailableByDefault(Action action, JobServices.BusinessObjectActionEventArgs args)
        {
            bool isAvailable = base.IsActionAvailableByDefault(action, args);

            // enable the edit actions whenever the employee time register hosts them
            switch (action.Identifier)
            {
                case "Edit":
                case "EditOpen":
                case "EditCopy":
                    {
                        // This can only switch an action on; outside the register dialog, or for
                        // any other identifier, the base result is returned unchanged.
                        if (args.ParentForm as EmployeeTimeRegisterDialog != null)
                        {
                            isAvailable = true;
                        }
                    }
                        break;
            }

            return isAvailable;
        }
    }
}
