namespace TalvoNix.UserInterface {
	partial class ReportOptionsForm {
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
			this.grpOptions = new System.Windows.Forms.GroupBox();
			this.chkUseForeColor = new DevExpress.XtraEditors.CheckEdit();
			this.chkUseBackColor = new DevExpress.XtraEditors.CheckEdit();
			this.chkAutoColumnWidth = new DevExpress.XtraEditors.CheckEdit();
			this.chkColumnHeader = new DevExpress.XtraEditors.CheckEdit();
			this.chkGrandTotals = new DevExpress.XtraEditors.CheckEdit();
			this.chkGroupTotals = new DevExpress.XtraEditors.CheckEdit();
			this.chkExpandGroups = new DevExpress.XtraEditors.CheckEdit();
			this.chkHorizontalLines = new DevExpress.XtraEditors.CheckEdit();
			this.chkVerticalLines = new DevExpress.XtraEditors.CheckEdit();
			this.chkIncludeDetails = new DevExpress.XtraEditors.CheckEdit();
			this.chkExpandDetails = new DevExpress.XtraEditors.CheckEdit();
			this.label1 = new System.Windows.Forms.Label();
			this.txtFont = new System.Windows.Forms.TextBox();
			this.btnFont = new System.Windows.Forms.Button();
			this.gridPreview = new TalvoNix.UserInterface.GridControlEx();
			this.btnDefaults = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpOptions.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpOptions
			// 
			this.grpOptions.Controls.Add(this.chkUseForeColor);
			this.grpOptions.Controls.Add(this.chkUseBackColor);
			this.grpOptions.Controls.Add(this.chkAutoColumnWidth);
			this.grpOptions.Controls.Add(this.chkColumnHeader);
			this.grpOptions.Controls.Add(this.chkGrandTotals);
			this.grpOptions.Controls.Add(this.chkGroupTotals);
			this.grpOptions.Controls.Add(this.chkExpandGroups);
			this.grpOptions.Controls.Add(this.chkHorizontalLines);
			this.grpOptions.Controls.Add(this.chkVerticalLines);
			this.grpOptions.Controls.Add(this.chkIncludeDetails);
			this.grpOptions.Controls.Add(this.chkExpandDetails);
			this.grpOptions.Controls.Add(this.label1);
			this.grpOptions.Controls.Add(this.txtFont);
			this.grpOptions.Controls.Add(this.btnFont);
			this.grpOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
			this.grpOptions.Location = new System.Drawing.Point(12, 12);
			this.grpOptions.Name = "grpOptions";
			this.grpOptions.Size = new System.Drawing.Size(200, 330);
			this.grpOptions.TabIndex = 0;
			this.grpOptions.Text = "Options";
			// 
			// chkUseForeColor
			// 
			this.chkUseForeColor.Location = new System.Drawing.Point(10, 20);
			this.chkUseForeColor.Name = "chkUseForeColor";
			this.chkUseForeColor.Size = new System.Drawing.Size(180, 19);
			this.chkUseForeColor.TabIndex = 1;
			this.chkUseForeColor.Properties.Caption = "Print text colors";
			// 
			// chkUseBackColor
			// 
			this.chkUseBackColor.Location = new System.Drawing.Point(10, 42);
			this.chkUseBackColor.Name = "chkUseBackColor";
			this.chkUseBackColor.Size = new System.Drawing.Size(180, 19);
			this.chkUseBackColor.TabIndex = 2;
			this.chkUseBackColor.Properties.Caption = "Print background colors";
			// 
			// chkAutoColumnWidth
			// 
			this.chkAutoColumnWidth.Location = new System.Drawing.Point(10, 64);
			this.chkAutoColumnWidth.Name = "chkAutoColumnWidth";
			this.chkAutoColumnWidth.Size = new System.Drawing.Size(180, 19);
			this.chkAutoColumnWidth.TabIndex = 3;
			this.chkAutoColumnWidth.Properties.Caption = "Fit columns to the page";
			// 
			// chkColumnHeader
			// 
			this.chkColumnHeader.Location = new System.Drawing.Point(10, 86);
			this.chkColumnHeader.Name = "chkColumnHeader";
			this.chkColumnHeader.Size = new System.Drawing.Size(180, 19);
			this.chkColumnHeader.TabIndex = 4;
			this.chkColumnHeader.Properties.Caption = "Column headers";
			// 
			// chkGrandTotals
			// 
			this.chkGrandTotals.Location = new System.Drawing.Point(10, 108);
			this.chkGrandTotals.Name = "chkGrandTotals";
			this.chkGrandTotals.Size = new System.Drawing.Size(180, 19);
			this.chkGrandTotals.TabIndex = 5;
			this.chkGrandTotals.Properties.Caption = "Grand totals";
			// 
			// chkGroupTotals
			// 
			this.chkGroupTotals.Location = new System.Drawing.Point(10, 130);
			this.chkGroupTotals.Name = "chkGroupTotals";
			this.chkGroupTotals.Size = new System.Drawing.Size(180, 19);
			this.chkGroupTotals.TabIndex = 6;
			this.chkGroupTotals.Properties.Caption = "Group totals";
			// 
			// chkExpandGroups
			// 
			this.chkExpandGroups.Location = new System.Drawing.Point(10, 152);
			this.chkExpandGroups.Name = "chkExpandGroups";
			this.chkExpandGroups.Size = new System.Drawing.Size(180, 19);
			this.chkExpandGroups.TabIndex = 7;
			this.chkExpandGroups.Properties.Caption = "Expand groups";
			// 
			// chkHorizontalLines
			// 
			this.chkHorizontalLines.Location = new System.Drawing.Point(10, 174);
			this.chkHorizontalLines.Name = "chkHorizontalLines";
			this.chkHorizontalLines.Size = new System.Drawing.Size(180, 19);
			this.chkHorizontalLines.TabIndex = 8;
			this.chkHorizontalLines.Properties.Caption = "Horizontal lines";
			// 
			// chkVerticalLines
			// 
			this.chkVerticalLines.Location = new System.Drawing.Point(10, 196);
			this.chkVerticalLines.Name = "chkVerticalLines";
			this.chkVerticalLines.Size = new System.Drawing.Size(180, 19);
			this.chkVerticalLines.TabIndex = 9;
			this.chkVerticalLines.Properties.Caption = "Vertical lines";
			// 
			// chkIncludeDetails
			// 
			this.chkIncludeDetails.Location = new System.Drawing.Point(10, 218);
			this.chkIncludeDetails.Name = "chkIncludeDetails";
			this.chkIncludeDetails.Size = new System.Drawing.Size(180, 19);
			this.chkIncludeDetails.TabIndex = 10;
			this.chkIncludeDetails.Properties.Caption = "Include details";
			// 
			// chkExpandDetails
			// 
			this.chkExpandDetails.Location = new System.Drawing.Point(10, 240);
			this.chkExpandDetails.Name = "chkExpandDetails";
			this.chkExpandDetails.Size = new System.Drawing.Size(180, 19);
			this.chkExpandDetails.TabIndex = 11;
			this.chkExpandDetails.Properties.Caption = "Expand details";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 272);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 13);
			this.label1.TabIndex = 12;
			this.label1.Text = "Font:";
			// 
			// txtFont
			// 
			this.txtFont.ReadOnly = true;
			this.txtFont.Location = new System.Drawing.Point(10, 290);
			this.txtFont.Name = "txtFont";
			this.txtFont.Size = new System.Drawing.Size(150, 20);
			this.txtFont.TabIndex = 13;
			// 
			// btnFont
			// 
			this.btnFont.Location = new System.Drawing.Point(164, 289);
			this.btnFont.Name = "btnFont";
			this.btnFont.Size = new System.Drawing.Size(26, 22);
			this.btnFont.TabIndex = 14;
			this.btnFont.Text = "...";
			// 
			// gridPreview
			// 
			this.gridPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.gridPreview.Location = new System.Drawing.Point(222, 12);
			this.gridPreview.Name = "gridPreview";
			this.gridPreview.Size = new System.Drawing.Size(410, 330);
			this.gridPreview.TabIndex = 15;
			// 
			// btnDefaults
			// 
			this.btnDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDefaults.Location = new System.Drawing.Point(12, 352);
			this.btnDefaults.Name = "btnDefaults";
			this.btnDefaults.Size = new System.Drawing.Size(100, 23);
			this.btnDefaults.TabIndex = 16;
			this.btnDefaults.Text = "Defaults";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(476, 352);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 17;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(557, 352);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 18;
			this.btnCancel.Text = "Cancel";
			// 
			// ReportOptionsForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(644, 387);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.Controls.Add(this.grpOptions);
			this.Controls.Add(this.gridPreview);
			this.Controls.Add(this.btnDefaults);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Name = "ReportOptionsForm";
			this.Text = "Report Options";
			this.grpOptions.ResumeLayout(false);
			this.grpOptions.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.GroupBox grpOptions;
		protected DevExpress.XtraEditors.CheckEdit chkUseForeColor;
		protected DevExpress.XtraEditors.CheckEdit chkUseBackColor;
		protected DevExpress.XtraEditors.CheckEdit chkAutoColumnWidth;
		protected DevExpress.XtraEditors.CheckEdit chkColumnHeader;
		protected DevExpress.XtraEditors.CheckEdit chkGrandTotals;
		protected DevExpress.XtraEditors.CheckEdit chkGroupTotals;
		protected DevExpress.XtraEditors.CheckEdit chkExpandGroups;
		protected DevExpress.XtraEditors.CheckEdit chkHorizontalLines;
		protected DevExpress.XtraEditors.CheckEdit chkVerticalLines;
		protected DevExpress.XtraEditors.CheckEdit chkIncludeDetails;
		protected DevExpress.XtraEditors.CheckEdit chkExpandDetails;
		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.TextBox txtFont;
		protected System.Windows.Forms.Button btnFont;
		protected TalvoNix.UserInterface.GridControlEx gridPreview;
		protected System.Windows.Forms.Button btnDefaults;
		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnCancel;
	}
}
