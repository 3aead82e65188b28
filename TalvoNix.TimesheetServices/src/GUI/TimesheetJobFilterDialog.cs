/*
 * Lets the user edit a TimesheetFilterInfo: either the last N days or a date range, a maximum
 * timesheet count, and a checked list of job codes headed by an "Include All" row at index 0. The
 * constructor keeps a clone of the incoming filter, fills the controls from it, and loads job
 * codes from the database plus any chosen codes the query no longer returns. Only after that does
 * it wire the validation and check handlers. The check handler keeps "Include All" exclusive of
 * specific codes and never lets the list lose its last check. GetFilterInfo builds a fresh filter
 * from the controls and records whether it differs from the clone.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using TalvoNix.ResourceServices;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;

namespace TalvoNix.TimesheetServices.GUI
{
	internal class TimesheetJobFilterDialog : TimesheetJobFilterForm
	{
		#region Member Variables

		/// <summary>
		/// The sort key is an empty-text flag, then a checked flag, then the code. The "Include
		/// All" row has empty text, so it sorts first, and checked codes come before unchecked
		/// ones. For example, a checked "J2" gives "BAJ2" and an unchecked "J1" gives "BBJ1", so J2
		/// sorts above J1.
		/// </summary>
		private class ListViewItemComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return GetSortString(x).CompareTo(GetSortString(y));
			}

			private string GetSortString(Object o)
			{
				string ret = "";
				ListViewItem item = o as ListViewItem;
				if (item != null)

				{
					string nullFlag = (item.Text.Length == 0) ? "A" : "B";
					string checkFlag = (item.Checked) ? "A" : "B";
					ret = nullFlag + checkFlag + item.SubItems[0].Text;
				}
				Console.WriteLine(ret);
				return ret;
			}
		}


		private static readonly DateTime MinDate = new DateTime(1900,01,01);
		/// <summary>
		/// This is evaluated once, when the type is initialized: 100 years after the date at that
		/// moment.
		/// </summary>
		private static readonly DateTime MaxDate = DateTime.Now.Date.AddYears(100);

		private const int MaxLastDays = 36500;
		private const int MaxNumberOfTimesheets = 100000;

		#endregion

		#region Constructors

		public TimesheetJobFilterDialog(Job job, TimesheetFilterInfo filterInfo)
		{
			// The clone is compared in GetFilterInfo to set IsChanged.
			mOriginalFilterInfo = (TimesheetFilterInfo)filterInfo.Clone();

			TextBox[] ltbIntegerTextBoxes = new TextBox[] {txtLastDays, txtMaxNumTimesheets};
			
			foreach (TextBox intbox in ltbIntegerTextBoxes)
			{
				DecimalPrecisionController.AddControl(intbox, DecimalPrecision.Integer, FieldFormat.Number);	
			}
			// load settings
			txtLastDays.Text = filterInfo.NumOfDays.ToString();
			txtMaxNumTimesheets.Text = filterInfo.MaxTimesheetCount.ToString();
			deStart.DateTime = filterInfo.DateStart;
			deEnd.DateTime = filterInfo.DateEnd;
			txtMaxNumTimesheets.Select();

			// Mirrors HandleRadioButtonChecked: only the controls of the chosen mode are enabled.
			if (filterInfo.ShowLastNDays)
			{
				rbShowLast.Checked = true;
				txtLastDays.Enabled = true;
				deStart.Enabled = deEnd.Enabled = false;
			}
			else
			{
				rbShowDateRange.Checked = true;
				txtLastDays.Enabled = false;
				deStart.Enabled = deEnd.Enabled = true;
			}

			// load items
			List<string[]> list = GetTimesheetJobCodesDescriptions(filterInfo);
			lvJobs.BeginUpdate();
			lvJobs.Items.Clear();

			// 'Include All' list box item
			lvJobs.Items.Add(new ListViewItem(new string[] {String.Empty, UIContent.TimesheetJobFilterDialogIncludeAll}));

			// specific job data list box item
			bool bIsJobCodeFound = false;
			for (int i=0; i < list.Count; i++) 
			{
				ListViewItem item = new ListViewItem(new string[] {list[i][0], list[i][1] ?? String.Empty});

				// Rows whose code is in the filter start checked. These assignments happen before
				// the ItemCheck handler is attached, so they skip the exclusivity logic. If none
				// matched, "Include All" is checked instead.
				if (filterInfo.IsJobCodeFound(list[i][0]))
				{
					item.Checked = true;
					bIsJobCodeFound = true;
					
				}

				lvJobs.Items.Add(item);
			}

			// do "include all" flag check
			if (!bIsJobCodeFound)
				lvJobs.Items[0].Checked = true;

			// Sorting after the checks are set lifts the checked codes to the top, just below
			// "Include All".
			lvJobs.ListViewItemSorter = new ListViewItemComparer();
			lvJobs.Sort();
			Utility.AutoResizeListViewColumns(lvJobs);

			lvJobs.EndUpdate();

			// wire up event handlers here
			foreach (TextBox intbox in ltbIntegerTextBoxes)
			{
				intbox.Validating += new System.ComponentModel.CancelEventHandler(HandleIntegerTextBoxValidating);
			}
	
			foreach (RadioButton rb in new RadioButton[] {rbShowLast, rbShowDateRange})
			{
				rb.TabStop = true;
				rb.CheckedChanged +=new EventHandler(HandleRadioButtonChecked);
			}
	
			foreach (DevExpress.XtraEditors.DateEdit de in new DevExpress.XtraEditors.DateEdit[] {deStart, deEnd})
			{
				de.Validating += new System.ComponentModel.CancelEventHandler(HandleDateValidating);	// only done here to avoid duplication
				de.Validated += new EventHandler(HandleDateValidated);									// only done here to avoid duplication
			}

			lvJobs.ItemCheck +=new ItemCheckEventHandler(lvJobs_ItemCheck);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Dates outside MinDate..MaxDate cancel validation, which keeps focus in the picker, and
		/// show the allowed range.
		/// </summary>
		void HandleDateValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{	
			DevExpress.XtraEditors.DateEdit picker = (DevExpress.XtraEditors.DateEdit )sender;
			if (picker.DateTime < MinDate || picker.DateTime > MaxDate)
			{
				e.Cancel = true;
				ErrorHandler.Instance.ShowMessage(string.Format(UIContent.TimesheetJobFilterDialogValidateDateRange, MinDate.ToShortDateString(), MaxDate.ToShortDateString()));
			}
		}
		/// <summary>
		/// When start is later than end, the other picker is moved to match the one just validated.
		/// For example, setting start to the 10th while end is the 5th moves end to the 10th. The
		/// Validated handlers are detached while the other picker is set.
		/// </summary>
		void HandleDateValidated(object sender, EventArgs e)
		{
            if (deStart.DateTime > deEnd.DateTime)
            {
                foreach (DevExpress.XtraEditors.DateEdit picker in new DevExpress.XtraEditors.DateEdit[] {deStart, deEnd})
                {
                    picker.Validated -= new EventHandler(HandleDateValidated);
                }
                if (sender == deStart)
                {
                    deEnd.DateTime = deStart.DateTime;
                }
                else if (sender == deEnd)
                {
                    deStart.DateTime = deEnd.DateTime;
                }
                foreach (DevExpress.XtraEditors.DateEdit picker in new DevExpress.XtraEditors.DateEdit[] {deStart, deEnd})
                {
                    picker.Validated += new EventHandler(HandleDateValidated);
                }
            }
		}
		void HandleRadioButtonChecked(object sender, EventArgs e)
		{
			if (rbShowLast.Checked)			
			{
				txtLastDays.Enabled = true;
				deStart.Enabled = deEnd.Enabled = false;
			}
			else
			{
				txtLastDays.Enabled = false;
				deStart.Enabled = deEnd.Enabled = true;			
			}
			rbShowDateRange.TabStop = rbShowLast.TabStop = true;
		}

		/// <summary>
		/// Valid values run from 1 to the box's maximum. Empty or unparsable text reads as 0
		/// through GetInteger and is rejected, and so is a negative value such as "-5". "1,000" for
		/// last days passes, because thousands separators are allowed.
		/// </summary>
		void HandleIntegerTextBoxValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (sender == txtLastDays || sender == txtMaxNumTimesheets)
			{
				int max = (sender == txtLastDays) ? MaxLastDays : MaxNumberOfTimesheets;
				int val = GetInteger((TextBox)sender);
				if (val <= 0 || val > max)
				{
					e.Cancel = true; // keep focus on textbox
					ErrorHandler.Instance.ShowMessage(String.Format(UIContent.TimesheetJobFilterDialogValidateNumber, max.ToString("N0")));
				}
			}
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chosen codes missing from the query result are appended with an empty description, so
        /// they still appear and can be unchecked. Each chosen code is checked by a linear scan of
        /// the rows.
        /// </summary>
        private List<string[]> GetTimesheetJobCodesDescriptions(TimesheetFilterInfo filterInfo)
        {
            List<string[]> ret = GetTimesheetJobCodesDescriptions();

            // keep previously chosen job codes that are no longer in the database
            if (filterInfo != null && filterInfo.JobCodes != null && filterInfo.JobCodes.Length > 0)
            {
                List<string> alternateLSManChoices = new List<string>();
                foreach (string jobCode in filterInfo.JobCodes)
                {
                    bool bFound = false;
                    foreach (string[] s in ret)
                    {
                        if (s[0] == jobCode)
                        {
                            bFound = true; break;
                        }
                    }
                    if (!bFound)
                        alternateLSManChoices.Add(jobCode);
                }

                foreach (string jobCode in alternateLSManChoices)
                {
                    ret.Add(new string[2] { jobCode, string.Empty });
                }
            }

            return ret;
        }

        /// <summary>
        /// Where a direct connection is not allowed, the work is handed to DataAccessManager by
        /// type and method name, and its result is returned as the list.
        /// </summary>
        private static List<string[]> GetTimesheetJobCodesDescriptions()
        {
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                return (List<string[]>)DataAccessManager.RequestDatabaseWork(typeof(TimesheetJobFilterDialog), "GetTimesheetJobCodesDescriptions");
            }

            List<string[]> ret = new List<string[]>();
            using (SqlConnection conn = DataAccessManager.GetDatabaseConnection("HDLibrary", true, false))
            {
                using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                {
                    command.CommandText = string.Format(GetJobCodesDescriptionsCommandText,
                        CostItemProgressFactory.GetFactory().TableName,
                        PublishedJobFactory.GetFactory().TableName);
                    command.Connection = conn;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row holds the code, then its description; the query turns a
                            // missing description into an empty string.
                            ret.Add(new string[] { reader.GetString(0), reader.GetString(1) });
                        }
                    }
                }
            }

            return ret;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// JobCodes is set only when "Include All" is unchecked, and then holds the text of every
        /// checked row. Dates are copied only when the pickers hold a value. IsChanged is refreshed
        /// as a side effect, so it reflects the controls only after this call.
        /// </summary>
        public TimesheetFilterInfo GetFilterInfo()
        {
            TimesheetFilterInfo ret = new TimesheetFilterInfo();

            ret.ShowLastNDays = rbShowLast.Checked;
            ret.NumOfDays = GetInteger(txtLastDays);
            ret.MaxTimesheetCount = GetInteger(txtMaxNumTimesheets);

            if (!lvJobs.Items[0].Checked)
            {
                string[] strings = new string[lvJobs.CheckedItems.Count];
                for (int i = 0; i < strings.Length; i++)
                    strings[i] = lvJobs.CheckedItems[i].Text;
                ret.JobCodes = strings;
            }

            if (deStart.EditValue != null)
                ret.DateStart = deStart.DateTime;

            if (deEnd.EditValue != null)
                ret.DateEnd = deEnd.DateTime;

            // test for cancel-with-change condition
            mIsChanged = !Object.Equals(mOriginalFilterInfo, ret);

            return ret;
        }
		#endregion

		#region Properties
		public bool IsChanged
		{
			get { return mIsChanged; }
		}

		public bool SaveAsDefault
		{
			get { return chkSaveDefault.Checked; }
		}
		#endregion

		#region Private Variables
		private TimesheetFilterInfo mOriginalFilterInfo;
		private bool mIsChanged;
		#endregion

    #region Constants

		/// <summary>
		/// Returns code/description pairs from codes used in CostItemProgress, with descriptions
		/// joined from PublishedJobs, unioned with every non-empty PublishedJobs code. UNION drops
		/// repeated pairs, and the rows are ordered by Code.
		/// </summary>
		private const string GetJobCodesDescriptionsCommandText = @"SELECT DISTINCT
				cip.JobCode as Code, coalesce(pj.Description,'') as Description
			FROM
				CostItemProgress cip left outer join PublishedJobs pj on cip.JobCode = pj.Code
			UNION SELECT DISTINCT
				Code, coalesce(Description,'')
			FROM
				PublishedJobs
			WHERE
				COALESCE(Code,'') <> ''
			ORDER BY
				Code";

		#endregion

		/// <summary>
		/// Returns 0 for empty or unparsable text, since a failed TryParse leaves ret at 0. A
		/// leading sign is accepted, so "-5" comes back as -5.
		/// </summary>
		private int GetInteger(TextBox txtBox)
		{
			int ret = 0;
			if (!string.IsNullOrEmpty(txtBox.Text))
			{
				Int32.TryParse(
					txtBox.Text.Trim(),
					NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
					null,
					out ret
				);
			}
			return ret;
		}

		/// <summary>
		/// The handler detaches itself while it changes other rows, so those changes do not
		/// re-enter it. Checking "Include All" clears every code, and checking a code clears
		/// "Include All".
		/// </summary>
		private void lvJobs_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			lvJobs.ItemCheck -= new ItemCheckEventHandler(lvJobs_ItemCheck);
			int idx = e.Index;
			if (e.NewValue == CheckState.Checked) 
			{
				// selection events
				if (idx == 0) 
				{
					for (int i = 1; i < lvJobs.Items.Count; i++)
					{
						lvJobs.Items[i].Checked = false;
					}
				}
				else 
				{
					if (lvJobs.Items[0].Checked)
						lvJobs.Items[0].Checked = false;
				}
			}
			else 
			{
				// deselection events
				if (lvJobs.CheckedItems.Count == 1)
				{
					// never leave the list without a checked item
					if (idx == 0)
						e.NewValue = CheckState.Checked;
					else 
						lvJobs.Items[0].Checked = true;
				}
			}

			lvJobs.Items[idx].Checked = (e.NewValue == CheckState.Checked);
			lvJobs.ItemCheck += new ItemCheckEventHandler(lvJobs_ItemCheck);
			// The sort is queued with BeginInvoke so it runs after the check change completes and
			// sees the new state.
			lvJobs.BeginInvoke(new MethodInvoker(lvJobs.Sort));
		}
    }
}
