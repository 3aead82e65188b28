using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The fax mail page of the options dialog.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class OptionsFaxMailControl : UserControl
	{
		public CheckBox chkIsFaxMail;
		public TextBox txtFaxMailPrefix;

		public OptionsFaxMailControl()
		{
			chkIsFaxMail = new CheckBox { Name = "chkIsFaxMail", Text = "Is Fax Mail", AutoSize = true };
			txtFaxMailPrefix = new TextBox { Name = "txtFaxMailPrefix", Width = 300 };
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(chkIsFaxMail);
			layout.Controls.Add(new Label { Text = "Fax Mail Prefix:", AutoSize = true });
			layout.Controls.Add(txtFaxMailPrefix);
			Controls.Add(layout);
			Name = "OptionsFaxMailControl";
			Size = new Size(460, 420);
		}
	}
}
