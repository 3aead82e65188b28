using System;
using System.Collections;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.GUI
{
	/// <summary>
	/// Shown (modeless) after the pay items were auto priced: the job price variance before and
	/// after, when it is to be reported, and the pay items left with a unit price of zero or
	/// less, as links the pay item window follows. Undo Auto Price asks the owner to put the old
	/// prices back; "do not show again" is read by the owner when the window closes.
	/// </summary>
	public partial class AutoPriceWarningDialog : HDBaseForm
	{
		public event EventHandler UndoAutoPricing;

		public AutoPriceWarningDialog(Job job, double originalJobPriceVariance, double currentJobPriceVariance,
			bool isVarianceMessageRequired, int decimalPrecision, SortedList warnings)
		{
			InitializeComponent();
			Text = Text + " - " + job.Code;

			string format = "N" + Math.Max(0, decimalPrecision);
			lblVariance.Text = string.Format(lblVariance.Text, originalJobPriceVariance.ToString(format), currentJobPriceVariance.ToString(format));
			lblVariance.Visible = isVarianceMessageRequired;
			chkDoNotShowAgain.Visible = isVarianceMessageRequired;

			lblWarnings.Visible = warnings.Count > 0;
			pnlWarnings.Visible = warnings.Count > 0;
			// The links dock to the top, so the last one added shows first: they are added
			// backwards to keep the order of the list.
			for (int i = warnings.Count - 1; i >= 0; i--)
				pnlWarnings.Controls.Add((Control)warnings.GetByIndex(i));

			btnUndo.Click += delegate { UndoAutoPricing?.Invoke(this, EventArgs.Empty); };
			btnClose.Click += delegate { Close(); };
		}

		public bool IsVarianceMessageNotAllowed
		{
			get { return chkDoNotShowAgain.Visible && chkDoNotShowAgain.Checked; }
		}
	}
}
