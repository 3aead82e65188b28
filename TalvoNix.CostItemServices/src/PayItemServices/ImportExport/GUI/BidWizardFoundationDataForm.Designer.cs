namespace TalvoNix.UserInterface {
	partial class BidWizardFoundationDataForm {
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
			this.chkCopyAllResources = new System.Windows.Forms.CheckBox();
			this.chkCopyMarkup = new System.Windows.Forms.CheckBox();
			this.grpResources = new System.Windows.Forms.GroupBox();
			this.grpStandardCostItems = new System.Windows.Forms.GroupBox();
			this.lblCopyUtilizedResources = new System.Windows.Forms.Label();
			this.optMasterCBS = new System.Windows.Forms.RadioButton();
			this.optMasterFoundationData = new System.Windows.Forms.RadioButton();
			this.optMasterJobProperties = new System.Windows.Forms.RadioButton();
			this.optSourceJobCBS = new System.Windows.Forms.RadioButton();
			this.optSourceJobFoundationData = new System.Windows.Forms.RadioButton();
			this.optSourceJobJobProperties = new System.Windows.Forms.RadioButton();
			this.chkCopyLibraryWorkbook = new System.Windows.Forms.RadioButton();
			this.chkCopySourceJobWorkbook = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// chkCopyAllResources
			// 
			this.chkCopyAllResources.Location = new System.Drawing.Point(12, 52);
			this.chkCopyAllResources.Name = "chkCopyAllResources";
			this.chkCopyAllResources.Size = new System.Drawing.Size(188, 20);
			this.chkCopyAllResources.TabIndex = 0;
			this.chkCopyAllResources.Text = "Copy All Resources";
			// 
			// chkCopyMarkup
			// 
			this.chkCopyMarkup.Location = new System.Drawing.Point(12, 78);
			this.chkCopyMarkup.Name = "chkCopyMarkup";
			this.chkCopyMarkup.Size = new System.Drawing.Size(188, 20);
			this.chkCopyMarkup.TabIndex = 1;
			this.chkCopyMarkup.Text = "Copy Markup";
			// 
			// lblCopyUtilizedResources
			// 
			this.lblCopyUtilizedResources.Location = new System.Drawing.Point(12, 104);
			this.lblCopyUtilizedResources.Name = "lblCopyUtilizedResources";
			this.lblCopyUtilizedResources.AutoSize = true;
			this.lblCopyUtilizedResources.TabIndex = 2;
			this.lblCopyUtilizedResources.Text = "Copy Utilized Resources";
			// 
			// optMasterCBS
			// 
			this.optMasterCBS.Location = new System.Drawing.Point(12, 130);
			this.optMasterCBS.Name = "optMasterCBS";
			this.optMasterCBS.Size = new System.Drawing.Size(188, 20);
			this.optMasterCBS.TabIndex = 3;
			this.optMasterCBS.Text = "Master CBS";
			// 
			// optMasterFoundationData
			// 
			this.optMasterFoundationData.Location = new System.Drawing.Point(12, 156);
			this.optMasterFoundationData.Name = "optMasterFoundationData";
			this.optMasterFoundationData.Size = new System.Drawing.Size(188, 20);
			this.optMasterFoundationData.TabIndex = 4;
			this.optMasterFoundationData.Text = "Master Foundation Data";
			// 
			// optMasterJobProperties
			// 
			this.optMasterJobProperties.Location = new System.Drawing.Point(12, 182);
			this.optMasterJobProperties.Name = "optMasterJobProperties";
			this.optMasterJobProperties.Size = new System.Drawing.Size(188, 20);
			this.optMasterJobProperties.TabIndex = 5;
			this.optMasterJobProperties.Text = "Master Job Properties";
			// 
			// optSourceJobCBS
			// 
			this.optSourceJobCBS.Location = new System.Drawing.Point(12, 208);
			this.optSourceJobCBS.Name = "optSourceJobCBS";
			this.optSourceJobCBS.Size = new System.Drawing.Size(188, 20);
			this.optSourceJobCBS.TabIndex = 6;
			this.optSourceJobCBS.Text = "Source Job CBS";
			// 
			// optSourceJobFoundationData
			// 
			this.optSourceJobFoundationData.Location = new System.Drawing.Point(12, 234);
			this.optSourceJobFoundationData.Name = "optSourceJobFoundationData";
			this.optSourceJobFoundationData.Size = new System.Drawing.Size(188, 20);
			this.optSourceJobFoundationData.TabIndex = 7;
			this.optSourceJobFoundationData.Text = "Source Job Foundation Data";
			// 
			// optSourceJobJobProperties
			// 
			this.optSourceJobJobProperties.Location = new System.Drawing.Point(12, 260);
			this.optSourceJobJobProperties.Name = "optSourceJobJobProperties";
			this.optSourceJobJobProperties.Size = new System.Drawing.Size(188, 20);
			this.optSourceJobJobProperties.TabIndex = 8;
			this.optSourceJobJobProperties.Text = "Source Job Job Properties";
			// 
			// chkCopyLibraryWorkbook
			// 
			this.chkCopyLibraryWorkbook.Location = new System.Drawing.Point(12, 286);
			this.chkCopyLibraryWorkbook.Name = "chkCopyLibraryWorkbook";
			this.chkCopyLibraryWorkbook.Size = new System.Drawing.Size(188, 20);
			this.chkCopyLibraryWorkbook.TabIndex = 9;
			this.chkCopyLibraryWorkbook.Text = "Copy Library Workbook";
			// 
			// chkCopySourceJobWorkbook
			// 
			this.chkCopySourceJobWorkbook.Location = new System.Drawing.Point(12, 312);
			this.chkCopySourceJobWorkbook.Name = "chkCopySourceJobWorkbook";
			this.chkCopySourceJobWorkbook.Size = new System.Drawing.Size(188, 20);
			this.chkCopySourceJobWorkbook.TabIndex = 10;
			this.chkCopySourceJobWorkbook.Text = "Copy Source Job Workbook";
			// 
			// grpResources
			// 
			this.grpResources.Location = new System.Drawing.Point(12, 338);
			this.grpResources.Name = "grpResources";
			this.grpResources.Size = new System.Drawing.Size(576, 200);
			this.grpResources.TabIndex = 11;
			// 
			// grpStandardCostItems
			// 
			this.grpStandardCostItems.Location = new System.Drawing.Point(12, 544);
			this.grpStandardCostItems.Name = "grpStandardCostItems";
			this.grpStandardCostItems.Size = new System.Drawing.Size(576, 200);
			this.grpStandardCostItems.TabIndex = 12;
			// 
			// BidWizardFoundationDataForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 802);
			this.Controls.Add(this.chkCopyAllResources);
			this.Controls.Add(this.chkCopyMarkup);
			this.Controls.Add(this.lblCopyUtilizedResources);
			this.Controls.Add(this.optMasterCBS);
			this.Controls.Add(this.optMasterFoundationData);
			this.Controls.Add(this.optMasterJobProperties);
			this.Controls.Add(this.optSourceJobCBS);
			this.Controls.Add(this.optSourceJobFoundationData);
			this.Controls.Add(this.optSourceJobJobProperties);
			this.Controls.Add(this.chkCopyLibraryWorkbook);
			this.Controls.Add(this.chkCopySourceJobWorkbook);
			this.Controls.Add(this.grpResources);
			this.Controls.Add(this.grpStandardCostItems);
			this.Name = "BidWizardFoundationDataForm";
			this.Text = "Bid wizard foundation data";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.CheckBox chkCopyAllResources;
		protected System.Windows.Forms.CheckBox chkCopyMarkup;
		protected System.Windows.Forms.GroupBox grpResources;
		protected System.Windows.Forms.GroupBox grpStandardCostItems;
		protected System.Windows.Forms.Label lblCopyUtilizedResources;
		protected System.Windows.Forms.RadioButton optMasterCBS;
		protected System.Windows.Forms.RadioButton optMasterFoundationData;
		protected System.Windows.Forms.RadioButton optMasterJobProperties;
		protected System.Windows.Forms.RadioButton optSourceJobCBS;
		protected System.Windows.Forms.RadioButton optSourceJobFoundationData;
		protected System.Windows.Forms.RadioButton optSourceJobJobProperties;
		protected System.Windows.Forms.RadioButton chkCopyLibraryWorkbook;
		protected System.Windows.Forms.RadioButton chkCopySourceJobWorkbook;
	}
}
