using System.Windows.Forms;

namespace TalvoNix.SecurityServices.ActivationServices
{
    /// <summary>
    /// Activation of the product licence. Activation is done against the licence server; this
    /// build has no licence server client, so activation is refused and the licence stays as it is.
    /// </summary>
    public static class ActivationController
    {
        public static bool ShowActivationDialog(IWin32Window owner, bool isStartup)
        {
            MessageBox.Show(owner, "The licence cannot be activated: no licence server is available.", "Activation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}
