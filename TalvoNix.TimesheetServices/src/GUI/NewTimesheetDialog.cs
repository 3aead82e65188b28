/*
 * Collects the options for generating timesheets: today or a date range, a set of employees, and
 * two checkboxes. The constructor builds the designer layout and swaps two placeholder labels for
 * date editors in the same table cells. It then restores saved preferences and wires the handlers.
 * Picking employees goes through a selection register filtered to employees, and the result fills
 * mSelectedEmployees and the read-only text box. On OK the range and employee count are checked; a
 * failed check keeps the dialog open, and success saves preferences before callers read the
 * properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.TimesheetServices.GUI {

	/// <summary>
	/// Dialog for generating timesheets from resource assignments; callers read the chosen options
	/// through its properties after it closes with OK.
	/// </summary>
	public class NewTimesheetDialog : HDBaseForm
	{
		/// <summary>
		/// Created in the constructor, not the designer; each editor takes the anchor, tab index,
		/// table cell and column span of its placeholder label.
		/// </summary>
		private DevExpress.XtraEditors.DateEdit dateStart;
		private DevExpress.XtraEditors.DateEdit dateEnd;
		/// <summary>
		/// Passed to the selection register as its job.
		/// </summary>
		private TalvoNix.JobServices.Job mJob;
		private TalvoNix.JobServices.Job[] mJobArray = null;
		private TalvoNix.DataAccess.Filter mEmployeeFilter = null;
		/// <summary>
		/// Null until the first selection that is not cancelled; each such selection replaces it
		/// with a new list.
		/// </summary>
		private System.Collections.ArrayList mSelectedEmployees = null;

		#region Designer Controls

		private System.ComponentModel.IContainer components = null;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label3;
		protected System.Windows.Forms.RadioButton rbRange;
		protected System.Windows.Forms.RadioButton rbToday;
		protected System.Windows.Forms.Label labelTo;
		protected System.Windows.Forms.Label labelFrom;
		private System.Windows.Forms.Label labelDateEnd;
		private System.Windows.Forms.Label labelDateStart;
		private System.Windows.Forms.Button btnSelectEmployees;
		private System.Windows.Forms.CheckBox cbEachDay;
		private System.Windows.Forms.CheckBox cbPopulateForeman;
		private System.Windows.Forms.TextBox txtEmployees;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TableLayoutPanel tlpForm;

		#endregion

		#region Initialize and Dispose

		public NewTimesheetDialog(Job job)
		{
			// Must run first, because the editor swap below reads the placeholder labels' cells
			// from tlpForm.
			InitializeComponent();

			this.Icon = Utility.GetIcon("Timesheets.svg");

			// Replace the placeholder labels with DateEditEx.
			dateStart = new DateEditEx();
			dateStart.Anchor = labelDateStart.Anchor;
			dateStart.EditValue = new System.DateTime(2003, 12, 15, 0, 0, 0, 0);
			dateStart.Name = "dateStart";
			dateStart.Properties.ShowClear = false;
			dateStart.Size = new System.Drawing.Size(96, 19);
			dateStart.TabIndex = labelDateStart.TabIndex;
			// Read while the label is still a child of tlpForm; after Remove the panel no longer
			// reports its cell or span.
			TableLayoutPanelCellPosition startPosition = tlpForm.GetPositionFromControl(labelDateStart);
			int spanStart = tlpForm.GetColumnSpan(labelDateStart);
			tlpForm.Controls.Remove(labelDateStart);
			// Puts the editor in the label's cell; for labelDateStart that is column 1, row 3,
			// spanning 4 columns.
			tlpForm.Controls.Add(dateStart, startPosition.Column, startPosition.Row);
			tlpForm.SetColumnSpan(dateStart, spanStart);

			dateEnd = new DateEditEx();
			dateEnd.Anchor = labelDateEnd.Anchor;
			dateEnd.EditValue = new System.DateTime(2003, 12, 15, 0, 0, 0, 0);
			dateEnd.Name = "dateEnd";
			dateEnd.Properties.ShowClear = false;
			dateEnd.Size = new System.Drawing.Size(96, 19);
			dateEnd.TabIndex = labelDateEnd.TabIndex;
			TableLayoutPanelCellPosition endPosition = tlpForm.GetPositionFromControl(labelDateEnd);
			int spanEnd = tlpForm.GetColumnSpan(labelDateEnd);
			tlpForm.Controls.Remove(labelDateEnd);
			tlpForm.Controls.Add(dateEnd, endPosition.Column, endPosition.Row);
			// labelDateEnd has already been removed from the panel, so this only copies the
			// location it last had.
			dateEnd.Location = labelDateEnd.Location;
			tlpForm.SetColumnSpan(dateEnd, spanEnd);

			mJob = job;
			mJobArray = new Job[] { job };

			// These override the fixed design-time dates, so both editors open on today's date.
			dateStart.DateTime = DateTime.Today;
			dateEnd.DateTime = DateTime.Today;

			// Remember dialog preferences
            txtEmployees.Tag = UserPreferences.PreferenceIgnoreTag;
            // Tagged so the saved preferences do not restore the employee text or the two dates;
            // the checkboxes and radio buttons are still restored.
            dateStart.Tag = UserPreferences.PreferenceIgnoreTag;
            dateEnd.Tag = UserPreferences.PreferenceIgnoreTag;

            // Runs before the CheckedChanged handler is attached, so a restored radio choice does
            // not reach the date editors until the explicit call below.
            UserPreferences.LoadPreferences(this.Name, this);

			// Event Handlers...
			this.btnOk.Click += new EventHandler(btnOK_Click);
			// Attached only after LoadPreferences, so restoring saved control states raises none
			// of these handlers.
			btnSelectEmployees.Click += new EventHandler(btnSelectEmployees_Click);
			rbToday.CheckedChanged += new EventHandler(rbToday_CheckedChanged);

			// Called by hand so the date editors' enabled state matches whichever radio button the
			// preferences restored.
			rbToday_CheckedChanged(null, null);

			// Limits the selection register to employees, leaving out other actual resource types.
			mEmployeeFilter = new Filter();
			mEmployeeFilter.AddCondition("ActualResourceType", Condition.OperatorType.EQUAL,
				Employee.ResourceTypeID);
        }

		/// <summary>
		/// Ignores sender and e, which is why the constructor can call it with nulls. It also runs
		/// when choosing Date Range, since that unchecks rbToday.
		/// </summary>
		private void rbToday_CheckedChanged(object sender, System.EventArgs e)
		{
			dateStart.Enabled = !rbToday.Checked;
			dateEnd.Enabled = !rbToday.Checked;
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs before the form closes because btnOk carries DialogResult.OK. For example, a start
		/// of the 10th and an end of the 9th shows the message and keeps the dialog open.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Dates are compared without the time part, so a start and end on the same day pass,
			// even when the Today option ignores the editors.
			if(this.RangeEnd.Date < this.RangeStart.Date)
			{
				Utility.MessageBoxShow(UIContent.NewTimesheetDialogValidateDateRange);
				// Resetting DialogResult stops btnOk's preset OK result from closing the form, so
				// the user can correct the input.
				this.DialogResult = DialogResult.None;
				return;
			}

			// Pressing OK without ever selecting fails here, since SelectedEmployees then returns
			// an empty list.
			if(this.SelectedEmployees.Count == 0)
			{
				Utility.MessageBoxShow(UIContent.NewTimesheetDialogValidateEmployees);
				this.DialogResult = DialogResult.None;
				return;
			}

			// Preferences are saved only once both checks pass, so a cancelled or invalid dialog
			// leaves them unchanged.
			UserPreferences.SavePreferences(this.Name, this);
		}

		#region Select Employee Methods...
		private void btnSelectEmployees_Click(object sender, System.EventArgs e)
		{
			// The register's rows and Cancelled flag are read as soon as this call returns.
			SelectionRegister register = DialogManager.Instance.ShowSelectionRegisterDialog(mJob,
				ActualResourceFactory.GetFactory(), true, this, mEmployeeFilter);
			HandleSelectionFinished(register, register.SelectedRows, register.Cancelled);
		}

		///<summary>Called by btnSelectEmployees_Click after the user has selected the employees to add.</summary>
		private void HandleSelectionFinished(SelectionRegister register, IEditableObject[] selectedRows, bool cancelled)
		{
			try
			{
				// A cancelled selection keeps the previous employee list and text as they were.
				if(!this.IsDisposed && !register.Cancelled)
				{
					// A new list means a second selection replaces the first instead of adding to
					// it.
					mSelectedEmployees = new ArrayList();
					// A null result from a finished selection gives an empty list, which fails the
					// employee check on OK.
					if(selectedRows != null) mSelectedEmployees.AddRange(selectedRows);

					System.Text.StringBuilder builder = new System.Text.StringBuilder();
					// Every selected row is cast to ActualResource; a row of another type throws,
					// and the catch shows an error text.
					foreach(ActualResource employee in mSelectedEmployees)
					{
						// Comma-joins the names; rows named A and B give "A, B".
						if(builder.Length > 0) builder.Append(", ");
						builder.Append(employee.Name);
					}
					this.txtEmployees.Text = builder.ToString();
				}
			}
			catch(Exception ex)
			{
				LogManager.Log(ex);
				this.txtEmployees.Text = UIContent.NewTimesheetDialogLabelError;
			}
		}
		#endregion

		#endregion

		#region Properties

		public bool Today
		{
			get { return rbToday.Checked; }
		}

		/// <summary>
		/// Does not consult rbToday, so with Today checked it still returns the editor's value.
		/// That is today's date unless it was changed in range mode before Today was chosen.
		/// </summary>
		public System.DateTime RangeStart
		{
			get { return dateStart.DateTime; }
		}

		public System.DateTime RangeEnd
		{
			// An empty end date (MinValue) is read as unbounded, so the date check on OK cannot
			// reject it.
			get { return dateEnd.DateTime == DateTime.MinValue ? DateTime.MaxValue : dateEnd.DateTime; }
		}

		public ArrayList SelectedEmployees
		{
			// Never returns null; before any selection it returns a new empty list each time, so
			// items added to it are lost.
			get { return mSelectedEmployees == null ? new ArrayList() : mSelectedEmployees; }
		}

		/// <summary>
		/// This and PopulateForeman may hold states restored from saved preferences, not only from
		/// clicks in this session.
		/// </summary>
		public bool EachDay
		{
			get { return cbEachDay.Checked; }
		}

		public bool PopulateForeman
		{
			get { return cbPopulateForeman.Checked; }
		}
		#endregion

		#region Designer Code
		/// <summary>
		/// Only the components container is disposed here; the controls on the form, including the
		/// two date editors added to tlpForm, are disposed by the base class through the Controls
		/// tree.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Lays out a 5-column, 11-row table in which column 2 and row 9 take the spare space. The
		/// labels at rows 3 and 4 are only placeholders for the date editors. btnOk and btnCancel
		/// are also AcceptButton and CancelButton, so Enter runs the OK checks and Escape closes
		/// without saving preferences.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.txtEmployees = new System.Windows.Forms.TextBox();
			this.cbEachDay = new System.Windows.Forms.CheckBox();
			this.cbPopulateForeman = new System.Windows.Forms.CheckBox();
			this.btnSelectEmployees = new System.Windows.Forms.Button();
			this.labelDateEnd = new System.Windows.Forms.Label();
			this.labelDateStart = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.rbRange = new System.Windows.Forms.RadioButton();
			this.rbToday = new System.Windows.Forms.RadioButton();
			this.labelTo = new System.Windows.Forms.Label();
			this.labelFrom = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tlpForm = new System.Windows.Forms.TableLayoutPanel();
			this.tlpForm.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.AutoSize = true;
			this.btnOk.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnOk.BackColor = System.Drawing.SystemColors.Control;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(146, 251);
			this.btnOk.MinimumSize = new System.Drawing.Size(68, 24);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(68, 24);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "&OK";
			this.btnOk.UseVisualStyleBackColor = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.AutoSize = true;
			this.btnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(220, 251);
			this.btnCancel.MinimumSize = new System.Drawing.Size(68, 24);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(68, 24);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = false;
			// 
			// txtEmployees
			// 
			this.txtEmployees.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tlpForm.SetColumnSpan(this.txtEmployees, 5);
			this.txtEmployees.Location = new System.Drawing.Point(8, 140);
			this.txtEmployees.Name = "txtEmployees";
			this.txtEmployees.ReadOnly = true;
			this.txtEmployees.Size = new System.Drawing.Size(280, 20);
			this.txtEmployees.TabIndex = 36;
			// 
			// cbEachDay
			// 
			this.cbEachDay.AutoSize = true;
			this.tlpForm.SetColumnSpan(this.cbEachDay, 5);
			this.cbEachDay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbEachDay.Location = new System.Drawing.Point(8, 202);
			this.cbEachDay.Name = "cbEachDay";
			this.cbEachDay.Size = new System.Drawing.Size(280, 17);
			this.cbEachDay.TabIndex = 40;
			this.cbEachDay.Text = "Generate a separate timesheet for each day";
			this.cbEachDay.UseVisualStyleBackColor = false;
			// 
			// cbPopulateForeman
			// 
			this.cbPopulateForeman.AutoSize = true;
			this.tlpForm.SetColumnSpan(this.cbPopulateForeman, 5);
			this.cbPopulateForeman.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbPopulateForeman.Location = new System.Drawing.Point(8, 166);
			this.cbPopulateForeman.Name = "cbPopulateForeman";
			this.cbPopulateForeman.Size = new System.Drawing.Size(280, 30);
			this.cbPopulateForeman.TabIndex = 38;
			this.cbPopulateForeman.Text = "For each Timesheet created, populate\r\nForeman field with selected Employee.";
			this.cbPopulateForeman.UseVisualStyleBackColor = false;
			// 
			// btnSelectEmployees
			// 
			this.btnSelectEmployees.AutoSize = true;
			this.btnSelectEmployees.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnSelectEmployees.Location = new System.Drawing.Point(93, 111);
			this.btnSelectEmployees.MinimumSize = new System.Drawing.Size(75, 23);
			this.btnSelectEmployees.Name = "btnSelectEmployees";
			this.btnSelectEmployees.Size = new System.Drawing.Size(75, 23);
			this.btnSelectEmployees.TabIndex = 33;
			this.btnSelectEmployees.Text = "Select";
			this.btnSelectEmployees.UseVisualStyleBackColor = false;
			// 
			// labelDateEnd
			// 
			this.labelDateEnd.AutoSize = true;
			this.tlpForm.SetColumnSpan(this.labelDateEnd, 4);
			this.labelDateEnd.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelDateEnd.Location = new System.Drawing.Point(93, 92);
			this.labelDateEnd.Margin = new System.Windows.Forms.Padding(3);
			this.labelDateEnd.Name = "labelDateEnd";
			this.labelDateEnd.Size = new System.Drawing.Size(195, 13);
			this.labelDateEnd.TabIndex = 31;
			this.labelDateEnd.Text = "labelDateEnd";
			// 
			// labelDateStart
			// 
			this.labelDateStart.AutoSize = true;
			this.tlpForm.SetColumnSpan(this.labelDateStart, 4);
			this.labelDateStart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelDateStart.Location = new System.Drawing.Point(93, 73);
			this.labelDateStart.Margin = new System.Windows.Forms.Padding(3);
			this.labelDateStart.Name = "labelDateStart";
			this.labelDateStart.Size = new System.Drawing.Size(195, 13);
			this.labelDateStart.TabIndex = 30;
			this.labelDateStart.Text = "labelDateStart";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left));
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(8, 111);
			this.label3.Margin = new System.Windows.Forms.Padding(3);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(79, 23);
			this.label3.TabIndex = 29;
			this.label3.Text = "For Employees:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// rbRange
			// 
			this.tlpForm.SetColumnSpan(this.rbRange, 5);
			this.rbRange.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rbRange.Location = new System.Drawing.Point(8, 47);
			this.rbRange.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.rbRange.Name = "rbRange";
			this.rbRange.Size = new System.Drawing.Size(280, 20);
			this.rbRange.TabIndex = 28;
			this.rbRange.Text = "Date Range";
			// 
			// rbToday
			// 
			this.rbToday.Checked = true;
			this.tlpForm.SetColumnSpan(this.rbToday, 5);
			this.rbToday.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rbToday.Location = new System.Drawing.Point(8, 27);
			this.rbToday.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.rbToday.Name = "rbToday";
			this.rbToday.Size = new System.Drawing.Size(280, 20);
			this.rbToday.TabIndex = 27;
			this.rbToday.TabStop = true;
			this.rbToday.Text = "Today";
			// 
			// labelTo
			// 
			this.labelTo.AutoSize = true;
			this.labelTo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelTo.Location = new System.Drawing.Point(8, 92);
			this.labelTo.Margin = new System.Windows.Forms.Padding(3);
			this.labelTo.Name = "labelTo";
			this.labelTo.Size = new System.Drawing.Size(79, 13);
			this.labelTo.TabIndex = 21;
			this.labelTo.Text = "To:";
			this.labelTo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labelFrom
			// 
			this.labelFrom.AutoSize = true;
			this.labelFrom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelFrom.Location = new System.Drawing.Point(8, 73);
			this.labelFrom.Margin = new System.Windows.Forms.Padding(3);
			this.labelFrom.Name = "labelFrom";
			this.labelFrom.Size = new System.Drawing.Size(79, 13);
			this.labelFrom.TabIndex = 24;
			this.labelFrom.Text = "From:";
			this.labelFrom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.tlpForm.SetColumnSpan(this.label1, 5);
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Margin = new System.Windows.Forms.Padding(3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 13);
			this.label1.TabIndex = 10006;
			this.label1.Text = "Generate timesheets using resource assignments for:";
			// 
			// tlpForm
			// 
			this.tlpForm.AutoSize = true;
			this.tlpForm.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tlpForm.ColumnCount = 5;
			this.tlpForm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tlpForm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tlpForm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpForm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tlpForm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tlpForm.Controls.Add(this.cbEachDay, 0, 8);
			this.tlpForm.Controls.Add(this.txtEmployees, 0, 6);
			this.tlpForm.Controls.Add(this.cbPopulateForeman, 0, 7);
			this.tlpForm.Controls.Add(this.btnCancel, 4, 10);
			this.tlpForm.Controls.Add(this.label1, 0, 0);
			this.tlpForm.Controls.Add(this.btnOk, 3, 10);
			this.tlpForm.Controls.Add(this.btnSelectEmployees, 1, 5);
			this.tlpForm.Controls.Add(this.rbToday, 0, 1);
			this.tlpForm.Controls.Add(this.label3, 0, 5);
			this.tlpForm.Controls.Add(this.labelDateEnd, 1, 4);
			this.tlpForm.Controls.Add(this.rbRange, 0, 2);
			this.tlpForm.Controls.Add(this.labelDateStart, 1, 3);
			this.tlpForm.Controls.Add(this.labelFrom, 0, 3);
			this.tlpForm.Controls.Add(this.labelTo, 0, 4);
			this.tlpForm.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpForm.Location = new System.Drawing.Point(0, 27);
			this.tlpForm.Margin = new System.Windows.Forms.Padding(0);
			this.tlpForm.Name = "tlpForm";
			this.tlpForm.Padding = new System.Windows.Forms.Padding(5);
			this.tlpForm.RowCount = 11;
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpForm.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tlpForm.Size = new System.Drawing.Size(296, 283);
			this.tlpForm.TabIndex = 10007;
			// 
			// NewTimesheetDialog
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(296, 310);
			this.Controls.Add(this.tlpForm);
			this.MaximumSize = new System.Drawing.Size(1600, 344);
			this.MinimumSize = new System.Drawing.Size(304, 315);
			this.Name = "NewTimesheetDialog";
			this.Text = "Generate Timesheets";
			this.Controls.SetChildIndex(this.tlpForm, 0);
			this.tlpForm.ResumeLayout(false);
			this.tlpForm.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion
	}
}
