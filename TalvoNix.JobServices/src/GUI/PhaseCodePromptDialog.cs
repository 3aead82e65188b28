/*
 * Prompts for phase code numbering: the user either keeps the last number, shown read-only, or
 * enters a new starting number that is range-checked on validation. The choice is captured only
 * when OK is clicked and is read back through IsPreservePhaseCodes and StartingNumber.
 */
using System;
using System.ComponentModel;

using TalvoNix.UserInterface;


namespace TalvoNix.JobServices.GUI
{
	public class PhaseCodePromptDialog : PhaseCodePromptForm
	{
		public PhaseCodePromptDialog(int lastNumber, int defaultStartingNumber)
			: base(lastNumber, defaultStartingNumber)
		{
			base.DecimalPrecisionController.AddControl(txtLastPhaseCode, DecimalPrecision.None);
			base.DecimalPrecisionController.AddControl(txtStartingPhaseCode, DecimalPrecision.None);

			base.SetControlEnabled(txtLastPhaseCode, false);

			txtLastPhaseCode.Text = lastNumber.ToString();
			txtStartingPhaseCode.Text = defaultStartingNumber.ToString();
			txtStartingPhaseCode.Validating += new CancelEventHandler(txtStartingPhaseCode_Validating);

			// Initialize the radio buttons
			rbRegenerate.Checked = true;

			this.btnOK.Click += new EventHandler(btnOK_Click);
		}


		private void txtStartingPhaseCode_Validating(object sender, CancelEventArgs e)
		{
			int number = -1;

			// Rejects non-integers and values outside 0 to Job.MaxPhaseCodeStartingNumber; setting
			// Cancel keeps focus in the box until a valid number is typed.
			if (!int.TryParse(txtStartingPhaseCode.Text, out number)
				|| number < 0
				|| number > Job.MaxPhaseCodeStartingNumber)
			{
				string message = string.Format(UIContent.ValidateNumericRange, 0, Job.MaxPhaseCodeStartingNumber);
				ErrorHandler.Instance.ShowError(message, null);

				e.Cancel = true;
			}
		}


		private void btnOK_Click(object sender, EventArgs e)
		{
			mIsPreservePhaseCodes = rbLast.Checked;
			// Preserving takes the last phase code number, e.g. a last number of 120 gives
			// StartingNumber 120; otherwise the typed starting number is used.
			mStartingNumber = mIsPreservePhaseCodes ? int.Parse(txtLastPhaseCode.Text) : int.Parse(txtStartingPhaseCode.Text);
		}

		public bool IsPreservePhaseCodes
		{
			get { return mIsPreservePhaseCodes; }
		}

		public int StartingNumber
		{
			get { return mStartingNumber; }
		}

		// Members
		private int mStartingNumber;
		/// <summary>
		/// Defaults to true, so reading the properties without an OK click reports preserve mode
		/// with StartingNumber 0.
		/// </summary>
		private bool mIsPreservePhaseCodes = true;
	}
}
