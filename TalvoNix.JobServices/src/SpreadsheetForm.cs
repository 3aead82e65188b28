using System.Drawing;
using System.Windows.Forms;
using DevExpress.Spreadsheet;
using DevExpress.XtraSpreadsheet;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The window that shows a job's workbook in the built-in spreadsheet (when Excel is not the
	/// spreadsheet application); its title is the job code.
	/// </summary>
	public class SpreadsheetForm : Form
	{
		public SpreadsheetForm()
		{
			SpreadsheetControl = new SpreadsheetControl { Dock = DockStyle.Fill };
			Controls.Add(SpreadsheetControl);
			ClientSize = new Size(900, 600);
			StartPosition = FormStartPosition.CenterScreen;
			Icon = Utility.GetAppIcon();
		}

		public SpreadsheetControl SpreadsheetControl { get; }

		public IWorkbook Workbook
		{
			get { return SpreadsheetControl.Document; }
		}

		public string FormTitle
		{
			get { return Text; }
			set { Text = value; }
		}
	}
}
