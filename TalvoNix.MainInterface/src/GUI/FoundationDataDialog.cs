using TalvoNix.JobServices.GUI;

namespace TalvoNix.MainInterface.GUI
{
    /// <summary>
    /// The window that edits a job's foundation data (units of measure, user tags, accounts, WBS,
    /// price categories, quantity roll-ups): the factories that open it look it up by name in this
    /// assembly. It is the standard register of the factory that opens it.
    /// </summary>
    public class FoundationDataDialog : StandardRegisterDialog
    {
    }
}
