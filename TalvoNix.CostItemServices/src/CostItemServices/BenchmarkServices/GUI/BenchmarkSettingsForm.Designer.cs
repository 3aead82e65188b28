namespace TalvoNix.UserInterface {
	partial class BenchmarkSettingsForm {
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
			this.btnEditOverrideJobFilterAsBuilt = new System.Windows.Forms.Button();
			this.btnEditOverrideJobFilterAsEstimated = new System.Windows.Forms.Button();
			this.cboXAxisField = new DevExpress.XtraEditors.ComboBoxEdit();
			this.cboYAxisField = new DevExpress.XtraEditors.ComboBoxEdit();
			this.chkIncludeAll = new System.Windows.Forms.CheckBox();
			this.gridDataPoints = new TalvoNix.UserInterface.GridControlEx();
			this.lblBenchmarkItemFilterAsBuilt = new System.Windows.Forms.Label();
			this.lblBenchmarkItemFilterAsEstimated = new System.Windows.Forms.Label();
			this.lblBenchmarkJobFilterAsBuilt = new System.Windows.Forms.Label();
			this.lblBenchmarkJobFilterAsEstimated = new System.Windows.Forms.Label();
			this.lblBenchmarkOverrideJobFilterAsBuilt = new System.Windows.Forms.Label();
			this.lblBenchmarkOverrideJobFilterAsEstimated = new System.Windows.Forms.Label();
			this.lblInheritedJobsFilterAsBuilt = new System.Windows.Forms.Label();
			this.lblInheritedJobsFilterAsEstimated = new System.Windows.Forms.Label();
			this.mCaptionController = new TalvoNix.UserInterface.CaptionController(this.components);
			this.SuspendLayout();
			// 
			// cboXAxisField
			// 
			this.cboXAxisField.Location = new System.Drawing.Point(12, 12);
			this.cboXAxisField.Name = "cboXAxisField";
			this.cboXAxisField.Size = new System.Drawing.Size(188, 20);
			this.cboXAxisField.TabIndex = 0;
			// 
			// cboYAxisField
			// 
			this.cboYAxisField.Location = new System.Drawing.Point(12, 38);
			this.cboYAxisField.Name = "cboYAxisField";
			this.cboYAxisField.Size = new System.Drawing.Size(188, 20);
			this.cboYAxisField.TabIndex = 1;
			// 
			// chkIncludeAll
			// 
			this.chkIncludeAll.Location = new System.Drawing.Point(12, 64);
			this.chkIncludeAll.Name = "chkIncludeAll";
			this.chkIncludeAll.Size = new System.Drawing.Size(188, 20);
			this.chkIncludeAll.TabIndex = 2;
			this.chkIncludeAll.Text = "Include All";
			// 
			// lblBenchmarkItemFilterAsBuilt
			// 
			this.lblBenchmarkItemFilterAsBuilt.Location = new System.Drawing.Point(12, 90);
			this.lblBenchmarkItemFilterAsBuilt.Name = "lblBenchmarkItemFilterAsBuilt";
			this.lblBenchmarkItemFilterAsBuilt.AutoSize = true;
			this.lblBenchmarkItemFilterAsBuilt.TabIndex = 3;
			this.lblBenchmarkItemFilterAsBuilt.Text = "Benchmark Item Filter As Built";
			// 
			// lblBenchmarkItemFilterAsEstimated
			// 
			this.lblBenchmarkItemFilterAsEstimated.Location = new System.Drawing.Point(12, 116);
			this.lblBenchmarkItemFilterAsEstimated.Name = "lblBenchmarkItemFilterAsEstimated";
			this.lblBenchmarkItemFilterAsEstimated.AutoSize = true;
			this.lblBenchmarkItemFilterAsEstimated.TabIndex = 4;
			this.lblBenchmarkItemFilterAsEstimated.Text = "Benchmark Item Filter As Estimated";
			// 
			// lblBenchmarkJobFilterAsBuilt
			// 
			this.lblBenchmarkJobFilterAsBuilt.Location = new System.Drawing.Point(12, 142);
			this.lblBenchmarkJobFilterAsBuilt.Name = "lblBenchmarkJobFilterAsBuilt";
			this.lblBenchmarkJobFilterAsBuilt.AutoSize = true;
			this.lblBenchmarkJobFilterAsBuilt.TabIndex = 5;
			this.lblBenchmarkJobFilterAsBuilt.Text = "Benchmark Job Filter As Built";
			// 
			// lblBenchmarkJobFilterAsEstimated
			// 
			this.lblBenchmarkJobFilterAsEstimated.Location = new System.Drawing.Point(12, 168);
			this.lblBenchmarkJobFilterAsEstimated.Name = "lblBenchmarkJobFilterAsEstimated";
			this.lblBenchmarkJobFilterAsEstimated.AutoSize = true;
			this.lblBenchmarkJobFilterAsEstimated.TabIndex = 6;
			this.lblBenchmarkJobFilterAsEstimated.Text = "Benchmark Job Filter As Estimated";
			// 
			// lblBenchmarkOverrideJobFilterAsBuilt
			// 
			this.lblBenchmarkOverrideJobFilterAsBuilt.Location = new System.Drawing.Point(12, 194);
			this.lblBenchmarkOverrideJobFilterAsBuilt.Name = "lblBenchmarkOverrideJobFilterAsBuilt";
			this.lblBenchmarkOverrideJobFilterAsBuilt.AutoSize = true;
			this.lblBenchmarkOverrideJobFilterAsBuilt.TabIndex = 7;
			this.lblBenchmarkOverrideJobFilterAsBuilt.Text = "Benchmark Override Job Filter As Built";
			// 
			// lblBenchmarkOverrideJobFilterAsEstimated
			// 
			this.lblBenchmarkOverrideJobFilterAsEstimated.Location = new System.Drawing.Point(12, 220);
			this.lblBenchmarkOverrideJobFilterAsEstimated.Name = "lblBenchmarkOverrideJobFilterAsEstimated";
			this.lblBenchmarkOverrideJobFilterAsEstimated.AutoSize = true;
			this.lblBenchmarkOverrideJobFilterAsEstimated.TabIndex = 8;
			this.lblBenchmarkOverrideJobFilterAsEstimated.Text = "Benchmark Override Job Filter As Estimated";
			// 
			// lblInheritedJobsFilterAsBuilt
			// 
			this.lblInheritedJobsFilterAsBuilt.Location = new System.Drawing.Point(12, 246);
			this.lblInheritedJobsFilterAsBuilt.Name = "lblInheritedJobsFilterAsBuilt";
			this.lblInheritedJobsFilterAsBuilt.AutoSize = true;
			this.lblInheritedJobsFilterAsBuilt.TabIndex = 9;
			this.lblInheritedJobsFilterAsBuilt.Text = "Inherited Jobs Filter As Built";
			// 
			// lblInheritedJobsFilterAsEstimated
			// 
			this.lblInheritedJobsFilterAsEstimated.Location = new System.Drawing.Point(12, 272);
			this.lblInheritedJobsFilterAsEstimated.Name = "lblInheritedJobsFilterAsEstimated";
			this.lblInheritedJobsFilterAsEstimated.AutoSize = true;
			this.lblInheritedJobsFilterAsEstimated.TabIndex = 10;
			this.lblInheritedJobsFilterAsEstimated.Text = "Inherited Jobs Filter As Estimated";
			// 
			// gridDataPoints
			// 
			this.gridDataPoints.Location = new System.Drawing.Point(12, 298);
			this.gridDataPoints.Name = "gridDataPoints";
			this.gridDataPoints.Size = new System.Drawing.Size(576, 200);
			this.gridDataPoints.TabIndex = 11;
			// 
			// btnEditOverrideJobFilterAsBuilt
			// 
			this.btnEditOverrideJobFilterAsBuilt.Location = new System.Drawing.Point(426, 510);
			this.btnEditOverrideJobFilterAsBuilt.Name = "btnEditOverrideJobFilterAsBuilt";
			this.btnEditOverrideJobFilterAsBuilt.Size = new System.Drawing.Size(75, 23);
			this.btnEditOverrideJobFilterAsBuilt.TabIndex = 12;
			this.btnEditOverrideJobFilterAsBuilt.Text = "Edit Override Job Filter As Built";
			// 
			// btnEditOverrideJobFilterAsEstimated
			// 
			this.btnEditOverrideJobFilterAsEstimated.Location = new System.Drawing.Point(507, 510);
			this.btnEditOverrideJobFilterAsEstimated.Name = "btnEditOverrideJobFilterAsEstimated";
			this.btnEditOverrideJobFilterAsEstimated.Size = new System.Drawing.Size(75, 23);
			this.btnEditOverrideJobFilterAsEstimated.TabIndex = 13;
			this.btnEditOverrideJobFilterAsEstimated.Text = "Edit Override Job Filter As Estimated";
			// 
			// mCaptionController
			// 
			this.mCaptionController.Form = this;
			// 
			// BenchmarkSettingsForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 556);
			this.Controls.Add(this.cboXAxisField);
			this.Controls.Add(this.cboYAxisField);
			this.Controls.Add(this.chkIncludeAll);
			this.Controls.Add(this.lblBenchmarkItemFilterAsBuilt);
			this.Controls.Add(this.lblBenchmarkItemFilterAsEstimated);
			this.Controls.Add(this.lblBenchmarkJobFilterAsBuilt);
			this.Controls.Add(this.lblBenchmarkJobFilterAsEstimated);
			this.Controls.Add(this.lblBenchmarkOverrideJobFilterAsBuilt);
			this.Controls.Add(this.lblBenchmarkOverrideJobFilterAsEstimated);
			this.Controls.Add(this.lblInheritedJobsFilterAsBuilt);
			this.Controls.Add(this.lblInheritedJobsFilterAsEstimated);
			this.Controls.Add(this.gridDataPoints);
			this.Controls.Add(this.btnEditOverrideJobFilterAsBuilt);
			this.Controls.Add(this.btnEditOverrideJobFilterAsEstimated);
			this.Name = "BenchmarkSettingsForm";
			this.Text = "Benchmark settings";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnEditOverrideJobFilterAsBuilt;
		protected System.Windows.Forms.Button btnEditOverrideJobFilterAsEstimated;
		protected DevExpress.XtraEditors.ComboBoxEdit cboXAxisField;
		protected DevExpress.XtraEditors.ComboBoxEdit cboYAxisField;
		protected System.Windows.Forms.CheckBox chkIncludeAll;
		protected TalvoNix.UserInterface.GridControlEx gridDataPoints;
		protected System.Windows.Forms.Label lblBenchmarkItemFilterAsBuilt;
		protected System.Windows.Forms.Label lblBenchmarkItemFilterAsEstimated;
		protected System.Windows.Forms.Label lblBenchmarkJobFilterAsBuilt;
		protected System.Windows.Forms.Label lblBenchmarkJobFilterAsEstimated;
		protected System.Windows.Forms.Label lblBenchmarkOverrideJobFilterAsBuilt;
		protected System.Windows.Forms.Label lblBenchmarkOverrideJobFilterAsEstimated;
		protected System.Windows.Forms.Label lblInheritedJobsFilterAsBuilt;
		protected System.Windows.Forms.Label lblInheritedJobsFilterAsEstimated;
		protected TalvoNix.UserInterface.CaptionController mCaptionController;
	}
}
