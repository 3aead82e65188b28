/*
 * Extends the main window contract with the job a form holds, an action manager, opening a recent
 * job by code, and a library-window flag.
 */
using System.Windows.Forms;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
    public interface IManagedMainDialog : IMainDialog
    {
        Job FormJob { get; }

        /// <summary>
        /// Returns an IManagedMainDialog rather than void, so the caller can act on the result
        /// directly.
        /// </summary>
        IManagedMainDialog MakeJobVisible( Job job );

        void ShowDefaultForm( Job job );

        IActionManager ActionManager { get; }

        void OpenRecentJob( string jobCode );

        bool IsLibraryWindow { get; }
    };
}
