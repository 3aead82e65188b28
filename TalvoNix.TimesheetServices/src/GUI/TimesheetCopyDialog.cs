/*
 * Shows a dialog where the user picks which parts of a timesheet to copy, the new date period and
 * a foreman. The constructor reads saved option flags from user preferences (falling back to All),
 * builds a TimesheetCopyData from the timesheet, and fills the check boxes and date editors from
 * it. While the dialog is open, handlers disable the options that depend on tracking codes and
 * keep the end date from falling before the start date. On closing, the control values are written
 * back into CopyData, which callers read afterwards; SaveCopyOptions stores whatever flags
 * CopyData holds at that moment.
 */
using System;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.TimesheetServices;
using TalvoNix.UserInterface;

namespace TalvoNix.TimesheetServices.GUI
{
	/// <summary>Display for defining how a Timesheet's properties should be copied.</summary>
	public class TimesheetCopyDialog : TimesheetCopyForm
	{
		/// <summary>
		/// Holds the initial values shown in the dialog and, once OnFormClosing has run, the user's
		/// choices.
		/// </summary>
		private TimesheetCopyData mCopyData = null;
		/// <summary>
		/// Created in SetupLookupController and released in Dispose.
		/// </summary>
		BusinessObjectLookUpController mForemanBoluc;

		#region Constructors

		/// <summary>Returns a dialog for copying a Timesheet's properites.</summary>
		/// <param name="job">Default Job property in the Foreman pick register.</param>
		/// <param name="timesheet">Timesheet who's properties are being copied.</param>
		public TimesheetCopyDialog(Job job, Timesheet timesheet)
		{
			// The options must be loaded first because TimesheetCopyData takes them in its
			// constructor.
			TimesheetCopyOptions copyOptions = this.LoadCopyOptions();
			mCopyData = new TimesheetCopyData(timesheet, copyOptions);

			SetupLookupController(job, timesheet);

			// Load in all values from the TimesheetCopyData.
			this.datePeriodStart.DateTime = mCopyData.PeriodStart;
			// The dates are set before the EditValueChanged handlers are attached at the end of
			// the constructor, so loading the start date here does not overwrite the end date.
			this.datePeriodEnd.DateTime = mCopyData.PeriodEnd;

			// Load in the copy options.
			this.chkTrackingCodes.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.TrackingCodes);
			this.chkQtyComplete.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.QuantitiesComplete);
			this.chkTrackingCodeNotes.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.TrackingCodeNotes);
			this.chkEmployees.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.EmployeesMachines);
			this.chkExpenses.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.Expenses);
			this.chkTimesheetNotes.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.TimesheetNotes);
			this.chkStatusNotes.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.StatusNotes);
			this.chkTags.Checked = mCopyData.IsOptionSet(TimesheetCopyOptions.Tags);

			// Hook up event and methods handlers...
			chkTrackingCodes.CheckedChanged += new EventHandler(chkTrackingCodes_CheckedChanged);

			// Prevents an invalid date range and keeps the dates synched.
			this.datePeriodStart.EditValueChanged += datePeriodStart_EditValueChanged;
			this.datePeriodEnd.EditValueChanged += datePeriodEnd_EditValueChanged;
		}

		#endregion

		#region Event Handlers
		// UI rules: You cannot copy quantities-complete on tracking-codes without tracking-codes.

		private void chkTrackingCodes_CheckedChanged(object sender, EventArgs e)
		{
			// Unchecking tracking codes also clears quantities complete, tracking code notes and
			// expenses, so none of them can be copied on its own.
			if (!this.chkTrackingCodes.Checked)
			{
				this.chkQtyComplete.Checked = this.chkTrackingCodeNotes.Checked = this.chkExpenses.Checked = false;
			}
			// The three dependent boxes are enabled only while tracking codes is checked.
			this.chkQtyComplete.Enabled = this.chkTrackingCodeNotes.Enabled = this.chkExpenses.Enabled = this.chkTrackingCodes.Checked;
		}
		#endregion

		#region Event Handlers: Controls

		/// <summary>Keeps the date form and to date fields synched</summary>
		private void datePeriodEnd_EditValueChanged(object sender, EventArgs e)
		{
			// Both handlers are detached so that the assignment below does not fire the other
			// handler, which would change the end date again.
			this.datePeriodStart.EditValueChanged -= datePeriodStart_EditValueChanged;
			this.datePeriodEnd.EditValueChanged -= datePeriodEnd_EditValueChanged;

			// Only an end date earlier than the start pulls the start back: with a start on the
			// 10th and the end changed to the 5th, the start becomes the 5th; a later end date is
			// left alone.
			if (this.datePeriodEnd.DateTime < this.datePeriodStart.DateTime)
			{
				this.datePeriodStart.DateTime = this.datePeriodEnd.DateTime;
			}

			this.datePeriodStart.EditValueChanged += datePeriodStart_EditValueChanged;
			this.datePeriodEnd.EditValueChanged += datePeriodEnd_EditValueChanged;
		}

		/// <summary>Keeps the dates form and to date fields synched</summary>
		private void datePeriodStart_EditValueChanged(object sender, EventArgs e)
		{
			this.datePeriodStart.EditValueChanged -= datePeriodStart_EditValueChanged;
			this.datePeriodEnd.EditValueChanged -= datePeriodEnd_EditValueChanged;

			// Any change to the start moves the end to the same date, so the period becomes a
			// single day: a start set to the 12th makes the end the 12th, even if it was the 20th.
			this.datePeriodEnd.DateTime = this.datePeriodStart.DateTime;

			this.datePeriodStart.EditValueChanged += datePeriodStart_EditValueChanged;
			this.datePeriodEnd.EditValueChanged += datePeriodEnd_EditValueChanged;
		}
		#endregion

		#region Public Properties/Methods

		public TimesheetCopyData CopyData
		{
			// Reflects the controls only after the form has closed, because OnFormClosing copies
			// the values in.
			get { return mCopyData; }
		}

		/// <summary>Saves the TimesheetCopyOptions as a User Preference.</summary>
		public void SaveCopyOptions()
		{
			// The flags are stored as their integer value, which LoadCopyOptions parses back with
			// Enum.TryParse.
			UserPreferences.SaveUserPreference("TimesheetCopyOptions", ((int)mCopyData.CopyOptions).ToString());
		}
		#endregion

		#region Overrides

		protected override void OnFormClosing(System.Windows.Forms.FormClosingEventArgs e)
		{
			// Runs on every close, whatever the dialog result, so CopyData always ends up holding
			// the final state of the controls.
			mCopyData.SetOption(TimesheetCopyOptions.TrackingCodes, this.chkTrackingCodes.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.QuantitiesComplete, this.chkQtyComplete.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.TrackingCodeNotes, this.chkTrackingCodeNotes.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.EmployeesMachines, this.chkEmployees.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.Expenses, this.chkExpenses.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.TimesheetNotes, this.chkTimesheetNotes.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.StatusNotes, this.chkStatusNotes.Checked);
			mCopyData.SetOption(TimesheetCopyOptions.Tags, this.chkTags.Checked);

			mCopyData.PeriodStart = this.datePeriodStart.DateTime;
			mCopyData.PeriodEnd = this.datePeriodEnd.DateTime;
			// If no foreman is selected, Guid.Empty is stored.
			mCopyData.ForemanUid = (this.mForemanBoluc.SelectedValue != null) ? this.mForemanBoluc.SelectedValue.UID : Guid.Empty;

			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			// The controller is released only on an explicit dispose and only if it was created.
			if (disposing && mForemanBoluc != null)
			{
				mForemanBoluc.HDDispose();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Helper Methods

		private TimesheetCopyOptions LoadCopyOptions()
		{
			TimesheetCopyOptions copyOptions = TimesheetCopyOptions.All;
			string copyOptionsStr = UserPreferences.GetUserPreference("TimesheetCopyOptions");
			TimesheetCopyOptions tempCopyOptions;
			// A missing, empty or unparsable preference leaves the default of All.
			if (!string.IsNullOrEmpty(copyOptionsStr) && Enum.TryParse<TimesheetCopyOptions>(copyOptionsStr, false, out tempCopyOptions))
			{
				copyOptions = tempCopyOptions;
			}
			return copyOptions;
		}

		private void SetupLookupController(Job job, Timesheet timesheet)
		{
			mForemanBoluc = new BusinessObjectLookUpController(job, ActualResourceFactory.GetFactory(), timesheet.Foreman,
				lkupForeman, true);
			mForemanBoluc.IsPickRegister = true;

			// The glyph goes on the last editor button, and only if there is a button, an image
			// name and an image that loads.
			if (lkupForeman.Properties.Buttons.Count > 0)
			{
				string imageName = TimesheetFactory.GetFactory().GetColumnInfo("ForemanUID").PickRegisterImageName;
				if (!string.IsNullOrEmpty(imageName))
				{
					System.Drawing.Image image = ImageUtility.GetImage(imageName, true);
					if (null != image)
					{
						DevExpress.XtraEditors.Controls.EditorButton button = lkupForeman.Properties.Buttons[lkupForeman.Properties.Buttons.Count - 1];
						button.Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
						button.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
						button.Image = image;
					}
				}

			}
			// Limits the foreman choices to active resources of the employee type.
			Filter foremanFilter = new Filter();
			foremanFilter.AddCondition("ActualResourceType", Condition.OperatorType.EQUAL,
				Employee.ResourceTypeID);
			foremanFilter.AddCondition("IsActive", Condition.OperatorType.EQUAL,
				true);
			mForemanBoluc.RowFilter = foremanFilter;
		}
		#endregion
	}
}
