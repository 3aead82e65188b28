namespace TalvoNix.UserInterface {
	partial class CopyObjectsControl {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			this.gridObjects = new TalvoNix.UserInterface.GridControlEx();
			this.grpSelectedObjects = new System.Windows.Forms.GroupBox();
			this.lblNewObjectsLabel = new System.Windows.Forms.Label();
			this.lblModifiedObjectsLabel = new System.Windows.Forms.Label();
			this.lblTotalHeader = new System.Windows.Forms.Label();
			this.lblSelectedHeader = new System.Windows.Forms.Label();
			this.lblTotalNew = new System.Windows.Forms.Label();
			this.lblTotalModified = new System.Windows.Forms.Label();
			this.lblSelectedNew = new System.Windows.Forms.Label();
			this.lblSelectedModified = new System.Windows.Forms.Label();
			this.btnToggleNew = new System.Windows.Forms.Button();
			this.btnToggleModified = new System.Windows.Forms.Button();
			this.grpSelectedObjects.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridObjects
			// 
			this.gridObjects.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridObjects.Name = "gridObjects";
			this.gridObjects.TabIndex = 0;
			// 
			// grpSelectedObjects
			// 
			this.grpSelectedObjects.Controls.Add(this.lblTotalHeader);
			this.grpSelectedObjects.Controls.Add(this.lblSelectedHeader);
			this.grpSelectedObjects.Controls.Add(this.lblNewObjectsLabel);
			this.grpSelectedObjects.Controls.Add(this.lblTotalNew);
			this.grpSelectedObjects.Controls.Add(this.lblSelectedNew);
			this.grpSelectedObjects.Controls.Add(this.btnToggleNew);
			this.grpSelectedObjects.Controls.Add(this.lblModifiedObjectsLabel);
			this.grpSelectedObjects.Controls.Add(this.lblTotalModified);
			this.grpSelectedObjects.Controls.Add(this.lblSelectedModified);
			this.grpSelectedObjects.Controls.Add(this.btnToggleModified);
			this.grpSelectedObjects.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.grpSelectedObjects.Name = "grpSelectedObjects";
			this.grpSelectedObjects.Size = new System.Drawing.Size(500, 90);
			this.grpSelectedObjects.TabIndex = 1;
			this.grpSelectedObjects.TabStop = false;
			// 
			// lblTotalHeader
			// 
			this.lblTotalHeader.Location = new System.Drawing.Point(200, 16);
			this.lblTotalHeader.Name = "lblTotalHeader";
			this.lblTotalHeader.Size = new System.Drawing.Size(70, 16);
			this.lblTotalHeader.Text = "Total";
			// 
			// lblSelectedHeader
			// 
			this.lblSelectedHeader.Location = new System.Drawing.Point(280, 16);
			this.lblSelectedHeader.Name = "lblSelectedHeader";
			this.lblSelectedHeader.Size = new System.Drawing.Size(70, 16);
			this.lblSelectedHeader.Text = "Selected";
			// 
			// lblNewObjectsLabel
			// 
			this.lblNewObjectsLabel.Location = new System.Drawing.Point(10, 36);
			this.lblNewObjectsLabel.Name = "lblNewObjectsLabel";
			this.lblNewObjectsLabel.Size = new System.Drawing.Size(185, 16);
			// 
			// lblTotalNew
			// 
			this.lblTotalNew.Location = new System.Drawing.Point(200, 36);
			this.lblTotalNew.Name = "lblTotalNew";
			this.lblTotalNew.Size = new System.Drawing.Size(70, 16);
			this.lblTotalNew.Text = "0";
			// 
			// lblSelectedNew
			// 
			this.lblSelectedNew.Location = new System.Drawing.Point(280, 36);
			this.lblSelectedNew.Name = "lblSelectedNew";
			this.lblSelectedNew.Size = new System.Drawing.Size(70, 16);
			this.lblSelectedNew.Text = "0";
			// 
			// btnToggleNew
			// 
			this.btnToggleNew.Location = new System.Drawing.Point(360, 32);
			this.btnToggleNew.Name = "btnToggleNew";
			this.btnToggleNew.Size = new System.Drawing.Size(120, 23);
			this.btnToggleNew.TabIndex = 0;
			this.btnToggleNew.Text = "Select/Clear All";
			// 
			// lblModifiedObjectsLabel
			// 
			this.lblModifiedObjectsLabel.Location = new System.Drawing.Point(10, 62);
			this.lblModifiedObjectsLabel.Name = "lblModifiedObjectsLabel";
			this.lblModifiedObjectsLabel.Size = new System.Drawing.Size(185, 16);
			// 
			// lblTotalModified
			// 
			this.lblTotalModified.Location = new System.Drawing.Point(200, 62);
			this.lblTotalModified.Name = "lblTotalModified";
			this.lblTotalModified.Size = new System.Drawing.Size(70, 16);
			this.lblTotalModified.Text = "0";
			// 
			// lblSelectedModified
			// 
			this.lblSelectedModified.Location = new System.Drawing.Point(280, 62);
			this.lblSelectedModified.Name = "lblSelectedModified";
			this.lblSelectedModified.Size = new System.Drawing.Size(70, 16);
			this.lblSelectedModified.Text = "0";
			// 
			// btnToggleModified
			// 
			this.btnToggleModified.Location = new System.Drawing.Point(360, 58);
			this.btnToggleModified.Name = "btnToggleModified";
			this.btnToggleModified.Size = new System.Drawing.Size(120, 23);
			this.btnToggleModified.TabIndex = 1;
			this.btnToggleModified.Text = "Select/Clear All";
			// 
			// CopyObjectsControl
			// 
			this.Controls.Add(this.gridObjects);
			this.Controls.Add(this.grpSelectedObjects);
			this.Name = "CopyObjectsControl";
			this.Size = new System.Drawing.Size(500, 350);
			this.grpSelectedObjects.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		public TalvoNix.UserInterface.GridControlEx gridObjects;
		public System.Windows.Forms.GroupBox grpSelectedObjects;
		public System.Windows.Forms.Label lblNewObjectsLabel;
		public System.Windows.Forms.Label lblModifiedObjectsLabel;
		private System.Windows.Forms.Label lblTotalHeader;
		private System.Windows.Forms.Label lblSelectedHeader;
		public System.Windows.Forms.Label lblTotalNew;
		public System.Windows.Forms.Label lblTotalModified;
		public System.Windows.Forms.Label lblSelectedNew;
		public System.Windows.Forms.Label lblSelectedModified;
		public System.Windows.Forms.Button btnToggleNew;
		public System.Windows.Forms.Button btnToggleModified;
	}
}
