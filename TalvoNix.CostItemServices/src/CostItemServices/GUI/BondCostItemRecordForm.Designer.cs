namespace TalvoNix.UserInterface {
	partial class BondCostItemRecordForm {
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
			this.label1 = new System.Windows.Forms.Label();
			this.lblTargetPriceDependence = new System.Windows.Forms.Label();
			this.mHeaderControl = new TalvoNix.UserInterface.DependentCostItemHeaderControl();
			this.mNotesControl = new TalvoNix.UserInterface.NotesControl();
			this.mScheduleSetupControl = new TalvoNix.UserInterface.ScheduleSetupControl();
			this.mSetupControl = new TalvoNix.UserInterface.DependentCostItemSetupControl();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.AutoSize = true;
			this.label1.TabIndex = 0;
			this.label1.Text = "1";
			// 
			// lblTargetPriceDependence
			// 
			this.lblTargetPriceDependence.Location = new System.Drawing.Point(12, 38);
			this.lblTargetPriceDependence.Name = "lblTargetPriceDependence";
			this.lblTargetPriceDependence.AutoSize = true;
			this.lblTargetPriceDependence.TabIndex = 1;
			this.lblTargetPriceDependence.Text = "Target Price Dependence";
			// 
			// mHeaderControl
			// 
			this.mHeaderControl.Location = new System.Drawing.Point(12, 64);
			this.mHeaderControl.Name = "mHeaderControl";
			this.mHeaderControl.Size = new System.Drawing.Size(576, 200);
			this.mHeaderControl.TabIndex = 2;
			// 
			// mNotesControl
			// 
			this.mNotesControl.Location = new System.Drawing.Point(12, 270);
			this.mNotesControl.Name = "mNotesControl";
			this.mNotesControl.Size = new System.Drawing.Size(576, 200);
			this.mNotesControl.TabIndex = 3;
			// 
			// mScheduleSetupControl
			// 
			this.mScheduleSetupControl.Location = new System.Drawing.Point(12, 476);
			this.mScheduleSetupControl.Name = "mScheduleSetupControl";
			this.mScheduleSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mScheduleSetupControl.TabIndex = 4;
			// 
			// mSetupControl
			// 
			this.mSetupControl.Location = new System.Drawing.Point(12, 682);
			this.mSetupControl.Name = "mSetupControl";
			this.mSetupControl.Size = new System.Drawing.Size(576, 200);
			this.mSetupControl.TabIndex = 5;
			// 
			// BondCostItemRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 900);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblTargetPriceDependence);
			this.Controls.Add(this.mHeaderControl);
			this.Controls.Add(this.mNotesControl);
			this.Controls.Add(this.mScheduleSetupControl);
			this.Controls.Add(this.mSetupControl);
			this.Name = "BondCostItemRecordForm";
			this.Text = "Bond cost item record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Label label1;
		protected System.Windows.Forms.Label lblTargetPriceDependence;
		protected TalvoNix.UserInterface.BondTableControl mBondTableControl;
		protected TalvoNix.UserInterface.DependentCostItemHeaderControl mHeaderControl;
		protected TalvoNix.UserInterface.NotesControl mNotesControl;
		protected TalvoNix.UserInterface.ScheduleSetupControl mScheduleSetupControl;
		protected TalvoNix.UserInterface.DependentCostItemSetupControl mSetupControl;
	}
}
