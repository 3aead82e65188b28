using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Asks for the factor that converts amounts in one base currency into another (for a job
	/// whose base currency differs from the system's, or when the system base currency
	/// changes). OK is allowed only for a factor above zero.
	/// </summary>
	public class BaseCurrencyConversionFactorForm : Form
	{
		private readonly TextBox mFactor;

		public BaseCurrencyConversionFactorForm(string jobCode, string fromCurrencyName, string toCurrencyName, bool canCancel)
		{
			Text = UIContent.Attention;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(400, 130);

			string subject = string.IsNullOrEmpty(jobCode) ? string.Empty : jobCode + ": ";
			Label label = new Label
			{
				Text = subject + "1 " + fromCurrencyName + " = ? " + toCurrencyName,
				Left = 10, Top = 10, Width = 380, Height = 36
			};
			mFactor = new TextBox { Left = 10, Top = 50, Width = 380, Text = (1.0).ToString(CultureInfo.CurrentCulture) };
			Button ok = new Button { Text = "OK", Left = 234, Top = 90, Width = 75 };
			ok.Click += HandleOkClick;
			Button cancel = new Button { Text = UIContent.ButtonCancelText ?? "Cancel", DialogResult = DialogResult.Cancel, Left = 315, Top = 90, Width = 75, Enabled = canCancel };
			Controls.AddRange(new Control[] { label, mFactor, ok, cancel });
			AcceptButton = ok;
			if (canCancel)
				CancelButton = cancel;
		}

		public double Factor { get; private set; } = 1.0;

		private void HandleOkClick(object sender, EventArgs e)
		{
			double factor;
			if (double.TryParse(mFactor.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out factor) && factor > 0)
			{
				Factor = factor;
				DialogResult = DialogResult.OK;
			}
			else
			{
				mFactor.Focus();
				mFactor.SelectAll();
			}
		}
	}
}
