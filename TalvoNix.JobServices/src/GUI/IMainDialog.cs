/*
 * Main window contract. As an IWin32Window it can own dialogs, and it exposes the current job, the
 * display currency name and a save through the GUI.
 */
using System.Windows.Forms;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
    public interface IMainDialog : IWin32Window
    {
        Job CheckCurrentOpenJob();

        Job GetCurrentJobOrPrompt();

        string CurrentDisplayCurrencyName { get; set; }

        bool SaveViaGUI( bool closeBidBuild );
    };
}
