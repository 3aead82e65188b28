namespace TalvoNix.CostItemServices.GUI {
	partial class ShiftRateCalculatorDialog {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblComments = new System.Windows.Forms.Label();
			this.txtComments = new System.Windows.Forms.TextBox();
			this.tblHours = new System.Windows.Forms.TableLayoutPanel();
			this.lblWorkHoursPerShiftCaption = new System.Windows.Forms.Label();
			this.lblWorkHoursPerShift = new System.Windows.Forms.Label();
			this.lblPayHoursPerShiftCaption = new System.Windows.Forms.Label();
			this.lblPayHoursPerShift = new System.Windows.Forms.Label();
			this.lblShiftsPerDayCaption = new System.Windows.Forms.Label();
			this.lblShiftsPerDay = new System.Windows.Forms.Label();
			this.lblDaysPerWeekCaption = new System.Windows.Forms.Label();
			this.lblDaysPerWeek = new System.Windows.Forms.Label();
			this.lblScalesCaption = new System.Windows.Forms.Label();
			this.lblScale1 = new System.Windows.Forms.Label();
			this.lblScale2 = new System.Windows.Forms.Label();
			this.lblScale3 = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.tblHours.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(12, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(90, 20);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(110, 12);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(250, 20);
			this.txtName.TabIndex = 1;
			// 
			// lblComments
			// 
			this.lblComments.Location = new System.Drawing.Point(12, 41);
			this.lblComments.Name = "lblComments";
			this.lblComments.Size = new System.Drawing.Size(90, 20);
			this.lblComments.TabIndex = 2;
			this.lblComments.Text = "Comments:";
			// 
			// txtComments
			// 
			this.txtComments.Location = new System.Drawing.Point(110, 38);
			this.txtComments.Name = "txtComments";
			this.txtComments.Size = new System.Drawing.Size(582, 20);
			this.txtComments.TabIndex = 3;
			this.txtComments.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			// 
			// tblHours
			// 
			this.tblHours.Location = new System.Drawing.Point(12, 70);
			this.tblHours.Name = "tblHours";
			this.tblHours.Size = new System.Drawing.Size(680, 390);
			this.tblHours.TabIndex = 4;
			this.tblHours.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tblHours.AutoScroll = true;
			// 
			// lblWorkHoursPerShiftCaption
			// 
			this.lblWorkHoursPerShiftCaption.Location = new System.Drawing.Point(12, 470);
			this.lblWorkHoursPerShiftCaption.Name = "lblWorkHoursPerShiftCaption";
			this.lblWorkHoursPerShiftCaption.Size = new System.Drawing.Size(140, 20);
			this.lblWorkHoursPerShiftCaption.TabIndex = 5;
			this.lblWorkHoursPerShiftCaption.Text = "Work hours per shift:";
			this.lblWorkHoursPerShiftCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblWorkHoursPerShift
			// 
			this.lblWorkHoursPerShift.Location = new System.Drawing.Point(156, 470);
			this.lblWorkHoursPerShift.Name = "lblWorkHoursPerShift";
			this.lblWorkHoursPerShift.Size = new System.Drawing.Size(70, 20);
			this.lblWorkHoursPerShift.TabIndex = 6;
			this.lblWorkHoursPerShift.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblPayHoursPerShiftCaption
			// 
			this.lblPayHoursPerShiftCaption.Location = new System.Drawing.Point(12, 494);
			this.lblPayHoursPerShiftCaption.Name = "lblPayHoursPerShiftCaption";
			this.lblPayHoursPerShiftCaption.Size = new System.Drawing.Size(140, 20);
			this.lblPayHoursPerShiftCaption.TabIndex = 7;
			this.lblPayHoursPerShiftCaption.Text = "Pay hours per shift:";
			this.lblPayHoursPerShiftCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblPayHoursPerShift
			// 
			this.lblPayHoursPerShift.Location = new System.Drawing.Point(156, 494);
			this.lblPayHoursPerShift.Name = "lblPayHoursPerShift";
			this.lblPayHoursPerShift.Size = new System.Drawing.Size(70, 20);
			this.lblPayHoursPerShift.TabIndex = 8;
			this.lblPayHoursPerShift.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblShiftsPerDayCaption
			// 
			this.lblShiftsPerDayCaption.Location = new System.Drawing.Point(240, 470);
			this.lblShiftsPerDayCaption.Name = "lblShiftsPerDayCaption";
			this.lblShiftsPerDayCaption.Size = new System.Drawing.Size(110, 20);
			this.lblShiftsPerDayCaption.TabIndex = 9;
			this.lblShiftsPerDayCaption.Text = "Shifts per day:";
			this.lblShiftsPerDayCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblShiftsPerDay
			// 
			this.lblShiftsPerDay.Location = new System.Drawing.Point(354, 470);
			this.lblShiftsPerDay.Name = "lblShiftsPerDay";
			this.lblShiftsPerDay.Size = new System.Drawing.Size(70, 20);
			this.lblShiftsPerDay.TabIndex = 10;
			this.lblShiftsPerDay.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblDaysPerWeekCaption
			// 
			this.lblDaysPerWeekCaption.Location = new System.Drawing.Point(240, 494);
			this.lblDaysPerWeekCaption.Name = "lblDaysPerWeekCaption";
			this.lblDaysPerWeekCaption.Size = new System.Drawing.Size(110, 20);
			this.lblDaysPerWeekCaption.TabIndex = 11;
			this.lblDaysPerWeekCaption.Text = "Days per week:";
			this.lblDaysPerWeekCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblDaysPerWeek
			// 
			this.lblDaysPerWeek.Location = new System.Drawing.Point(354, 494);
			this.lblDaysPerWeek.Name = "lblDaysPerWeek";
			this.lblDaysPerWeek.Size = new System.Drawing.Size(70, 20);
			this.lblDaysPerWeek.TabIndex = 12;
			this.lblDaysPerWeek.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblScalesCaption
			// 
			this.lblScalesCaption.Location = new System.Drawing.Point(440, 470);
			this.lblScalesCaption.Name = "lblScalesCaption";
			this.lblScalesCaption.Size = new System.Drawing.Size(110, 20);
			this.lblScalesCaption.TabIndex = 13;
			this.lblScalesCaption.Text = "Pay scales (%):";
			this.lblScalesCaption.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblScale1
			// 
			this.lblScale1.Location = new System.Drawing.Point(554, 470);
			this.lblScale1.Name = "lblScale1";
			this.lblScale1.Size = new System.Drawing.Size(45, 20);
			this.lblScale1.TabIndex = 14;
			this.lblScale1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblScale2
			// 
			this.lblScale2.Location = new System.Drawing.Point(601, 470);
			this.lblScale2.Name = "lblScale2";
			this.lblScale2.Size = new System.Drawing.Size(45, 20);
			this.lblScale2.TabIndex = 15;
			this.lblScale2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// lblScale3
			// 
			this.lblScale3.Location = new System.Drawing.Point(648, 470);
			this.lblScale3.Name = "lblScale3";
			this.lblScale3.Size = new System.Drawing.Size(45, 20);
			this.lblScale3.TabIndex = 16;
			this.lblScale3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(536, 527);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 17;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(617, 527);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 18;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			// 
			// ShiftRateCalculatorDialog
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(704, 560);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblComments);
			this.Controls.Add(this.txtComments);
			this.Controls.Add(this.tblHours);
			this.Controls.Add(this.lblWorkHoursPerShiftCaption);
			this.Controls.Add(this.lblWorkHoursPerShift);
			this.Controls.Add(this.lblPayHoursPerShiftCaption);
			this.Controls.Add(this.lblPayHoursPerShift);
			this.Controls.Add(this.lblShiftsPerDayCaption);
			this.Controls.Add(this.lblShiftsPerDay);
			this.Controls.Add(this.lblDaysPerWeekCaption);
			this.Controls.Add(this.lblDaysPerWeek);
			this.Controls.Add(this.lblScalesCaption);
			this.Controls.Add(this.lblScale1);
			this.Controls.Add(this.lblScale2);
			this.Controls.Add(this.lblScale3);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.MinimizeBox = false;
			this.Name = "ShiftRateCalculatorDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Shift / Rate Calculator";
			this.tblHours.ResumeLayout(false);
			this.tblHours.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblComments;
		private System.Windows.Forms.TextBox txtComments;
		private System.Windows.Forms.TableLayoutPanel tblHours;
		private System.Windows.Forms.Label lblWorkHoursPerShiftCaption;
		private System.Windows.Forms.Label lblWorkHoursPerShift;
		private System.Windows.Forms.Label lblPayHoursPerShiftCaption;
		private System.Windows.Forms.Label lblPayHoursPerShift;
		private System.Windows.Forms.Label lblShiftsPerDayCaption;
		private System.Windows.Forms.Label lblShiftsPerDay;
		private System.Windows.Forms.Label lblDaysPerWeekCaption;
		private System.Windows.Forms.Label lblDaysPerWeek;
		private System.Windows.Forms.Label lblScalesCaption;
		private System.Windows.Forms.Label lblScale1;
		private System.Windows.Forms.Label lblScale2;
		private System.Windows.Forms.Label lblScale3;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
	}
}
