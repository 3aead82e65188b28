/*
 * Dialog for choosing which fields match pay items. LoadInitialValues sets four check boxes from
 * the flags in Options.PayItemMatchOption, and the MatchOption property rebuilds the flags from
 * the boxes. OK refuses an empty selection, and it writes back and sets Changed only when the
 * combination differs.
 */
using System;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardMatchOptionsDialog : BidWizardMatchOptionsForm
	{
		public bool Changed;

		public BidWizardMatchOptionsDialog()
		{
			LoadInitialValues();

			btnOk.Click += HandleOkClick;
			btnCancel.Click += HandleCancelClick;
		}

		private void HandleOkClick(object sender, EventArgs e)
		{
			// The dialog stays open and nothing is stored.
			if (MatchOption == BidWizard.MatchOption.None)
			{
				Utility.MessageBoxShow(UIContent.BidWizardErrorSelectMatchingField);
				return;
			}

			// Changed stays false when the same combination is confirmed. Cancel leaves both
			// Changed and Options untouched.
			if (BidWizard.Instance.Options.PayItemMatchOption != MatchOption)
			{
				Changed = true;
				BidWizard.Instance.Options.PayItemMatchOption = MatchOption;
			}

			Close();
		}

		private void HandleCancelClick(object sender, EventArgs e)
		{
			Close();
		}

		private void LoadInitialValues()
		{
			BidWizard.MatchOption option = BidWizard.Instance.Options.PayItemMatchOption;

			// Each box mirrors one flag, so LineID | Description checks only cbLineID and
			// cbDescription.
			cbLineID.Checked = ((option & BidWizard.MatchOption.LineID) > 0);
			cbPayItemID.Checked = ((option & BidWizard.MatchOption.PayItemID) > 0);
			cbDescription.Checked = ((option & BidWizard.MatchOption.Description) > 0);
			cbUnitOfMeasure.Checked = ((option & BidWizard.MatchOption.UnitOfMeasure) > 0);
		}

		/// <summary>
		/// Rebuilt from the check boxes on every read, starting from None.
		/// </summary>
		public BidWizard.MatchOption MatchOption
		{
			get
			{
				BidWizard.MatchOption option = BidWizard.MatchOption.None;

				if (cbLineID.Checked)
				{
					option |= BidWizard.MatchOption.LineID;
				}
				if (cbPayItemID.Checked)
				{
					option |= BidWizard.MatchOption.PayItemID;
				}
				if (cbDescription.Checked)
				{
					option |= BidWizard.MatchOption.Description;
				}
				if (cbUnitOfMeasure.Checked)
				{
					option |= BidWizard.MatchOption.UnitOfMeasure;
				}

				return option;
			}
		}
	}
}
