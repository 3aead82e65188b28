/*
 * Builds a job's cash flow report up front in the constructor: the converged finance cost, then
 * day rows that include it in a five-column list, and the total in a label below.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.CashFlowServices
{
	/// <summary>
	/// Shows a job's cash flow day by day (paid out, received, interest, balance) and its finance cost.
	/// </summary>
	public class CashFlowDialog : Form
	{
		public CashFlowDialog(CashFlowCalculator calculator)
		{
			Text = "Cash Flow";
			Size = new Size(640, 480);
			StartPosition = FormStartPosition.CenterParent;

			ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
			list.Columns.Add("Date", 100);
			list.Columns.Add("Paid", 120, HorizontalAlignment.Right);
			list.Columns.Add("Received", 120, HorizontalAlignment.Right);
			list.Columns.Add("Interest", 100, HorizontalAlignment.Right);
			list.Columns.Add("Balance", 120, HorizontalAlignment.Right);

			// Converge may run up to 51 full calculations before the window appears.
			double financeCost = calculator.Converge();
			foreach (CashFlowCalculator.CashFlowDay day in calculator.GetDays(financeCost))
			{
				list.Items.Add(new ListViewItem(new string[] { day.Date.ToShortDateString(), day.CashOut.ToString("N2"),
					day.CashIn.ToString("N2"), day.Interest.ToString("N2"), day.Balance.ToString("N2") }));
			}

			Label total = new Label { Dock = DockStyle.Bottom, Height = 24, Text = "Finance cost: " + financeCost.ToString("N2") };
			// Added first so docking lays out the later bottom label before the list fills what is
			// left.
			Controls.Add(list);
			Controls.Add(total);
		}
	}
}
