using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Window helpers shared by the dialogs.
	/// </summary>
	public static partial class Utility
	{
		/// <summary>
		/// Shows a message box over the active main window.
		/// </summary>
		public static DialogResult MessageBoxShow(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			return MessageBoxShow(GuiThreadInvoker.ActiveMainDialog, text, caption, buttons, icon, defaultButton);
		}

		public static DialogResult MessageBoxShow(IWin32Window owner, string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
		}

		/// <summary>
		/// The icon of the running program (its executable's icon; the standard application icon
		/// when it has none).
		/// </summary>
		public static Icon GetAppIcon()
		{
			Assembly entry = Assembly.GetEntryAssembly();
			Icon icon = entry == null ? null : Icon.ExtractAssociatedIcon(entry.Location);
			return icon ?? SystemIcons.Application;
		}
	}
}
