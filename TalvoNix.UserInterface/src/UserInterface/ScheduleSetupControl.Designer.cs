namespace TalvoNix.UserInterface {
	partial class ScheduleSetupControl {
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
			this.components = new System.ComponentModel.Container();
			this.chkIsScheduleRolledUp = new System.Windows.Forms.CheckBox();
			this.chkIsScheduleWBS = new System.Windows.Forms.CheckBox();
			this.chkSchedule = new System.Windows.Forms.CheckBox();
			this.chkSchedulePlugDays = new System.Windows.Forms.CheckBox();
			this.dtActualFinish = new TalvoNix.UserInterface.DateEditEx();
			this.dtActualStart = new TalvoNix.UserInterface.DateEditEx();
			this.dtEarlyFinish = new TalvoNix.UserInterface.DateEditEx();
			this.dtEarlyStart = new TalvoNix.UserInterface.DateEditEx();
			this.dtFinish = new TalvoNix.UserInterface.DateEditEx();
			this.dtLateFinish = new TalvoNix.UserInterface.DateEditEx();
			this.dtLateStart = new TalvoNix.UserInterface.DateEditEx();
			this.dtStart = new TalvoNix.UserInterface.DateEditEx();
			this.gridLogic = new TalvoNix.UserInterface.GridControlEx();
			this.txtPlugDays = new System.Windows.Forms.TextBox();
			this.txtScheduleID = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chkIsScheduleRolledUp
			// 
			this.chkIsScheduleRolledUp.Location = new System.Drawing.Point(12, 12);
			this.chkIsScheduleRolledUp.Name = "chkIsScheduleRolledUp";
			this.chkIsScheduleRolledUp.Size = new System.Drawing.Size(188, 20);
			this.chkIsScheduleRolledUp.TabIndex = 0;
			this.chkIsScheduleRolledUp.Text = "Is Schedule Rolled Up";
			// 
			// chkIsScheduleWBS
			// 
			this.chkIsScheduleWBS.Location = new System.Drawing.Point(12, 38);
			this.chkIsScheduleWBS.Name = "chkIsScheduleWBS";
			this.chkIsScheduleWBS.Size = new System.Drawing.Size(188, 20);
			this.chkIsScheduleWBS.TabIndex = 1;
			this.chkIsScheduleWBS.Text = "Is Schedule WBS";
			// 
			// chkSchedule
			// 
			this.chkSchedule.Location = new System.Drawing.Point(12, 64);
			this.chkSchedule.Name = "chkSchedule";
			this.chkSchedule.Size = new System.Drawing.Size(188, 20);
			this.chkSchedule.TabIndex = 2;
			this.chkSchedule.Text = "Schedule";
			// 
			// chkSchedulePlugDays
			// 
			this.chkSchedulePlugDays.Location = new System.Drawing.Point(12, 90);
			this.chkSchedulePlugDays.Name = "chkSchedulePlugDays";
			this.chkSchedulePlugDays.Size = new System.Drawing.Size(188, 20);
			this.chkSchedulePlugDays.TabIndex = 3;
			this.chkSchedulePlugDays.Text = "Schedule Plug Days";
			// 
			// dtActualFinish
			// 
			this.dtActualFinish.Location = new System.Drawing.Point(12, 116);
			this.dtActualFinish.Name = "dtActualFinish";
			this.dtActualFinish.Size = new System.Drawing.Size(188, 20);
			this.dtActualFinish.TabIndex = 4;
			// 
			// dtActualStart
			// 
			this.dtActualStart.Location = new System.Drawing.Point(12, 142);
			this.dtActualStart.Name = "dtActualStart";
			this.dtActualStart.Size = new System.Drawing.Size(188, 20);
			this.dtActualStart.TabIndex = 5;
			// 
			// dtEarlyFinish
			// 
			this.dtEarlyFinish.Location = new System.Drawing.Point(12, 168);
			this.dtEarlyFinish.Name = "dtEarlyFinish";
			this.dtEarlyFinish.Size = new System.Drawing.Size(188, 20);
			this.dtEarlyFinish.TabIndex = 6;
			// 
			// dtEarlyStart
			// 
			this.dtEarlyStart.Location = new System.Drawing.Point(12, 194);
			this.dtEarlyStart.Name = "dtEarlyStart";
			this.dtEarlyStart.Size = new System.Drawing.Size(188, 20);
			this.dtEarlyStart.TabIndex = 7;
			// 
			// dtFinish
			// 
			this.dtFinish.Location = new System.Drawing.Point(12, 220);
			this.dtFinish.Name = "dtFinish";
			this.dtFinish.Size = new System.Drawing.Size(188, 20);
			this.dtFinish.TabIndex = 8;
			// 
			// dtLateFinish
			// 
			this.dtLateFinish.Location = new System.Drawing.Point(12, 246);
			this.dtLateFinish.Name = "dtLateFinish";
			this.dtLateFinish.Size = new System.Drawing.Size(188, 20);
			this.dtLateFinish.TabIndex = 9;
			// 
			// dtLateStart
			// 
			this.dtLateStart.Location = new System.Drawing.Point(12, 272);
			this.dtLateStart.Name = "dtLateStart";
			this.dtLateStart.Size = new System.Drawing.Size(188, 20);
			this.dtLateStart.TabIndex = 10;
			// 
			// dtStart
			// 
			this.dtStart.Location = new System.Drawing.Point(12, 298);
			this.dtStart.Name = "dtStart";
			this.dtStart.Size = new System.Drawing.Size(188, 20);
			this.dtStart.TabIndex = 11;
			// 
			// txtPlugDays
			// 
			this.txtPlugDays.Location = new System.Drawing.Point(12, 324);
			this.txtPlugDays.Name = "txtPlugDays";
			this.txtPlugDays.Size = new System.Drawing.Size(188, 20);
			this.txtPlugDays.TabIndex = 12;
			// 
			// txtScheduleID
			// 
			this.txtScheduleID.Location = new System.Drawing.Point(12, 350);
			this.txtScheduleID.Name = "txtScheduleID";
			this.txtScheduleID.Size = new System.Drawing.Size(188, 20);
			this.txtScheduleID.TabIndex = 13;
			// 
			// gridLogic
			// 
			this.gridLogic.Location = new System.Drawing.Point(12, 376);
			this.gridLogic.Name = "gridLogic";
			this.gridLogic.Size = new System.Drawing.Size(576, 200);
			this.gridLogic.TabIndex = 14;
			// 
			// ScheduleSetupControl
			// 
			this.Size = new System.Drawing.Size(600, 594);
			this.Controls.Add(this.chkIsScheduleRolledUp);
			this.Controls.Add(this.chkIsScheduleWBS);
			this.Controls.Add(this.chkSchedule);
			this.Controls.Add(this.chkSchedulePlugDays);
			this.Controls.Add(this.dtActualFinish);
			this.Controls.Add(this.dtActualStart);
			this.Controls.Add(this.dtEarlyFinish);
			this.Controls.Add(this.dtEarlyStart);
			this.Controls.Add(this.dtFinish);
			this.Controls.Add(this.dtLateFinish);
			this.Controls.Add(this.dtLateStart);
			this.Controls.Add(this.dtStart);
			this.Controls.Add(this.txtPlugDays);
			this.Controls.Add(this.txtScheduleID);
			this.Controls.Add(this.gridLogic);
			this.Name = "ScheduleSetupControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.CheckBox chkIsScheduleRolledUp;
		public System.Windows.Forms.CheckBox chkIsScheduleWBS;
		public System.Windows.Forms.CheckBox chkSchedule;
		public System.Windows.Forms.CheckBox chkSchedulePlugDays;
		public TalvoNix.UserInterface.DateEditEx dtActualFinish;
		public TalvoNix.UserInterface.DateEditEx dtActualStart;
		public TalvoNix.UserInterface.DateEditEx dtEarlyFinish;
		public TalvoNix.UserInterface.DateEditEx dtEarlyStart;
		public TalvoNix.UserInterface.DateEditEx dtFinish;
		public TalvoNix.UserInterface.DateEditEx dtLateFinish;
		public TalvoNix.UserInterface.DateEditEx dtLateStart;
		public TalvoNix.UserInterface.DateEditEx dtStart;
		public TalvoNix.UserInterface.GridControlEx gridLogic;
		public System.Windows.Forms.TextBox txtPlugDays;
		public System.Windows.Forms.TextBox txtScheduleID;
	}
}
