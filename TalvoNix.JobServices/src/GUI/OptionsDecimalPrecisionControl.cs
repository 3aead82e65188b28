/*
 * Builds the decimal precision page in code: six caption and text box pairs, one for each kind of
 * value, stacked in one scrolling column. These are plain text boxes with no number parsing, range
 * limit or handler attached here, so the host turns their text into a count of decimals and checks
 * it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The decimal precision page of the options dialog: the number of decimals of each kind of value.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class OptionsDecimalPrecisionControl : UserControl
	{
		/// <summary>
		/// Each field is free text rather than a numeric spinner, so it can hold text that is not a
		/// number until the host checks it.
		/// </summary>
		public TextBox txtCostSummaryPrecision;
		public TextBox txtUnitCostPrecision;
		public TextBox txtQuantityPrecision;
		public TextBox txtShortPercentPrecision;
		public TextBox txtLongPercentPrecision;
		public TextBox txtCurrencyRatePrecision;

		public OptionsDecimalPrecisionControl()
		{
			// All six boxes share the 300 pixel width, which with the 8 pixel padding fits inside
			// the 460 pixel starting width.
			txtCostSummaryPrecision = new TextBox { Name = "txtCostSummaryPrecision", Width = 300 };
			txtUnitCostPrecision = new TextBox { Name = "txtUnitCostPrecision", Width = 300 };
			txtQuantityPrecision = new TextBox { Name = "txtQuantityPrecision", Width = 300 };
			txtShortPercentPrecision = new TextBox { Name = "txtShortPercentPrecision", Width = 300 };
			txtLongPercentPrecision = new TextBox { Name = "txtLongPercentPrecision", Width = 300 };
			txtCurrencyRatePrecision = new TextBox { Name = "txtCurrencyRatePrecision", Width = 300 };
			// TopDown with WrapContents off keeps the twelve children in a single column, and
			// AutoScroll shows a scroll bar if they outgrow the height.
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			// Each caption is an unnamed label placed directly before its box; only the order of
			// these Add calls pairs them, so moving one call mislabels a box.
			layout.Controls.Add(new Label { Text = "Cost Summary Precision:", AutoSize = true });
			layout.Controls.Add(txtCostSummaryPrecision);
			layout.Controls.Add(new Label { Text = "Unit Cost Precision:", AutoSize = true });
			layout.Controls.Add(txtUnitCostPrecision);
			layout.Controls.Add(new Label { Text = "Quantity Precision:", AutoSize = true });
			layout.Controls.Add(txtQuantityPrecision);
			layout.Controls.Add(new Label { Text = "Short Percent Precision:", AutoSize = true });
			layout.Controls.Add(txtShortPercentPrecision);
			layout.Controls.Add(new Label { Text = "Long Percent Precision:", AutoSize = true });
			layout.Controls.Add(txtLongPercentPrecision);
			layout.Controls.Add(new Label { Text = "Currency Rate Precision:", AutoSize = true });
			layout.Controls.Add(txtCurrencyRatePrecision);
			// The docked panel fills the control, so the size set next is only a starting size.
			Controls.Add(layout);
			Name = "OptionsDecimalPrecisionControl";
			Size = new Size(460, 420);
		}
	}
}
