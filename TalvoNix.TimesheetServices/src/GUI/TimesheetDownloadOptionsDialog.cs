/*
 * Lets the user choose which timesheets to download: all of them, those since the last download,
 * or those since a picked date. The date editor is enabled only while the since-date option is
 * checked, and all three radio buttons share one handler that keeps it in sync. SelectedDate turns
 * the choice into a UTC date for the caller.
 */
using System;
using System.Windows.Forms;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using DevExpress.XtraEditors;

namespace TalvoNix.TimesheetServices.GUI
{
    public class TimesheetDownloadOptionsDialog : TimesheetDownloadOptionsForm
    {
        private Job mJob;

        public TimesheetDownloadOptionsDialog(Job job, DateTime sinceDate)
        {
            mJob = job;

            // Since-last-download is the default, so the date editor starts disabled.
            rbLastDownload.Checked = true;

            // The caller passes a UTC date, which is shown in local time; SelectedDate converts it
            // back.
            dateEdit1.DateTime = sinceDate.ToLocalTime();
            this.SetControlEnabled(dateEdit1, rbSinceDate.Checked);

            EventHandler changed = new EventHandler(this.HandleCheckedChanged);

            rbAll.CheckedChanged += changed;
            rbLastDownload.CheckedChanged += changed;
            rbSinceDate.CheckedChanged += changed;

        }

        #region Properties

        public bool IsSinceLastDownload
        {
            get
            {
                return rbLastDownload.Checked;
            }
        }

        public bool IsGetAll
        {
            get
            {
                return rbAll.Checked;
            }
        }

        public bool IsSinceSelectedDate
        {
            get
            {
                return rbSinceDate.Checked;
            }
        }

        /// <summary>
        /// Returns the download time expressed in Utc
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                if (rbSinceDate.Checked)
                {
                    return dateEdit1.DateTime.ToUniversalTime();
                }
                else if (rbLastDownload.Checked)
                {
                    // Uses the stored last-download time for the job's code, ignoring the date
                    // editor.
                    return Utility.GetLastTimesheetDownloadTime(mJob.Code);
                }
                else
                {
                    // Get-all has no lower bound, so the empty date is returned.
                    return DataAccess.DataAccessManager.EmptyDateTime;
                }
            }
        }
        #endregion

        #region Events Handling

        private void HandleCheckedChanged(object sender, EventArgs e)
        {
            this.SetControlEnabled(dateEdit1, rbSinceDate.Checked);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
