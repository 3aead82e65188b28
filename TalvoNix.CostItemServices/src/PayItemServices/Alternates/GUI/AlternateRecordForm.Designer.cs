namespace TalvoNix.UserInterface {
	partial class AlternateRecordForm {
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
			this.chkActive = new System.Windows.Forms.CheckBox();
			this.gridAssignedCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.gridAssignedPayItems = new TalvoNix.UserInterface.GridControlEx();
			this.gridSuspendedCostItems = new TalvoNix.UserInterface.GridControlEx();
			this.gridSuspendedPayItems = new TalvoNix.UserInterface.GridControlEx();
			this.lblTotalCostAdded = new System.Windows.Forms.Label();
			this.lblTotalCostSuspended = new System.Windows.Forms.Label();
			this.mDpController = this.DecimalPrecisionController;
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chkActive
			// 
			this.chkActive.Location = new System.Drawing.Point(12, 12);
			this.chkActive.Name = "chkActive";
			this.chkActive.Size = new System.Drawing.Size(188, 20);
			this.chkActive.TabIndex = 0;
			this.chkActive.Text = "Active";
			// 
			// lblTotalCostAdded
			// 
			this.lblTotalCostAdded.Location = new System.Drawing.Point(12, 38);
			this.lblTotalCostAdded.Name = "lblTotalCostAdded";
			this.lblTotalCostAdded.AutoSize = true;
			this.lblTotalCostAdded.TabIndex = 1;
			this.lblTotalCostAdded.Text = "Total Cost Added";
			// 
			// lblTotalCostSuspended
			// 
			this.lblTotalCostSuspended.Location = new System.Drawing.Point(12, 64);
			this.lblTotalCostSuspended.Name = "lblTotalCostSuspended";
			this.lblTotalCostSuspended.AutoSize = true;
			this.lblTotalCostSuspended.TabIndex = 2;
			this.lblTotalCostSuspended.Text = "Total Cost Suspended";
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(12, 90);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(188, 20);
			this.txtCode.TabIndex = 3;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(12, 116);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 4;
			// 
			// gridAssignedCostItems
			// 
			this.gridAssignedCostItems.Location = new System.Drawing.Point(12, 142);
			this.gridAssignedCostItems.Name = "gridAssignedCostItems";
			this.gridAssignedCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridAssignedCostItems.TabIndex = 5;
			// 
			// gridAssignedPayItems
			// 
			this.gridAssignedPayItems.Location = new System.Drawing.Point(12, 348);
			this.gridAssignedPayItems.Name = "gridAssignedPayItems";
			this.gridAssignedPayItems.Size = new System.Drawing.Size(576, 200);
			this.gridAssignedPayItems.TabIndex = 6;
			// 
			// gridSuspendedCostItems
			// 
			this.gridSuspendedCostItems.Location = new System.Drawing.Point(12, 554);
			this.gridSuspendedCostItems.Name = "gridSuspendedCostItems";
			this.gridSuspendedCostItems.Size = new System.Drawing.Size(576, 200);
			this.gridSuspendedCostItems.TabIndex = 7;
			// 
			// gridSuspendedPayItems
			// 
			this.gridSuspendedPayItems.Location = new System.Drawing.Point(12, 760);
			this.gridSuspendedPayItems.Name = "gridSuspendedPayItems";
			this.gridSuspendedPayItems.Size = new System.Drawing.Size(576, 200);
			this.gridSuspendedPayItems.TabIndex = 8;
			// 
			// AlternateRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 978);
			this.Controls.Add(this.chkActive);
			this.Controls.Add(this.lblTotalCostAdded);
			this.Controls.Add(this.lblTotalCostSuspended);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.gridAssignedCostItems);
			this.Controls.Add(this.gridAssignedPayItems);
			this.Controls.Add(this.gridSuspendedCostItems);
			this.Controls.Add(this.gridSuspendedPayItems);
			this.Name = "AlternateRecordForm";
			this.Text = "Alternate record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.CheckBox chkActive;
		protected TalvoNix.UserInterface.GridControlEx gridAssignedCostItems;
		protected TalvoNix.UserInterface.GridControlEx gridAssignedPayItems;
		protected TalvoNix.UserInterface.GridControlEx gridSuspendedCostItems;
		protected TalvoNix.UserInterface.GridControlEx gridSuspendedPayItems;
		protected System.Windows.Forms.Label lblTotalCostAdded;
		protected System.Windows.Forms.Label lblTotalCostSuspended;
		protected TalvoNix.UserInterface.DecimalPrecisionController mDpController;
		protected System.Windows.Forms.TextBox txtCode;
		protected System.Windows.Forms.TextBox txtDescription;
	}
}
