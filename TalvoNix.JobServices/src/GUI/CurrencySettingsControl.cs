using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The currency page of the options dialog: the system base currency.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class CurrencySettingsControl : UserControl
	{
		public ComboBoxEdit cboBaseCurrency;
		public GroupBox grpMain;

		public CurrencySettingsControl()
		{
			cboBaseCurrency = new ComboBoxEdit { Name = "cboBaseCurrency", Width = 300 };
			grpMain = new GroupBox { Name = "grpMain", Text = "Main", Width = 400, Height = 24 };
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Base Currency:", AutoSize = true });
			layout.Controls.Add(cboBaseCurrency);
			layout.Controls.Add(grpMain);
			Controls.Add(layout);
			Name = "CurrencySettingsControl";
			Size = new Size(460, 420);
		}
	}
}
