/*
 * Edit form for one custom menu item. It hooks its own handlers onto the inherited Browse and OK
 * buttons. OK checks that the menu text and the command line are not empty. Browse fills the
 * command line from a file picker. The two properties read and write the text boxes directly.
 */
using System;
using System.Windows.Forms;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.CustomMenuItems.GUI
{
	/// <summary>
	/// This class is meant to be the detail in the master/detail set of windows
	/// that will add and change custom menu items
	/// </summary>
	public class CustomMenuItemDetailDialog : CustomMenuItemDetailForm
    {
        public CustomMenuItemDetailDialog()
            : base()
        {
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            btnOk.Click += new EventHandler(btnOk_Click);
        }

        private void btnOk_Click(object sender, EventArgs e)
		{
			// Menu text is checked first, so if both fields are blank only the menu-text message
			// is shown.
			if (this.MenuText.Length == 0)
			{
				Utility.MessageBoxShow(UIContent.CustomMenuItemDetailDialogErrorBlankMenuText);
				// Resetting DialogResult to None keeps the dialog open so the user can correct the
				// entry.
				this.DialogResult = DialogResult.None;
				return;
			}
			else if (this.CommandLine.Length == 0)
			{
				Utility.MessageBoxShow(UIContent.CustomMenuItemDetailDialogErrorBlankOpen);
				this.DialogResult = DialogResult.None;
				return;
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Multiselect = false;

				// If the picker is cancelled, the current command line is left unchanged.
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					this.CommandLine = dialog.FileName;
				}
			}
		}

		public string MenuText 
		{
			get
			{
				return txtMenuText.Text;
			}
			set
			{
				txtMenuText.Text = value;
			}
		}

		public string CommandLine
		{
			get
			{
				return txtCommandLine.Text;
			}
			set
			{
				txtCommandLine.Text = value;
			}
		}
	}
}
