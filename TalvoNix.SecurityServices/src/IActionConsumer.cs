using System;
using System.Collections;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// An object (form, controller, helper) that consumes the actions registered for its type in
    /// the <see cref="ActionRepository"/>.
    /// </summary>
    public interface IActionConsumer
    {
        /// <summary>Gets whether the GUI should give focus to the consumer before an action runs.</summary>
        bool IsFocusRequired { get; }

        bool IsActionAvailable(Action action);

        bool IsActionVisible(Action action, ActionEventArgs e);

        bool IsActionEnabled(Action action, ActionEventArgs e);

        Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames);
    }
}
