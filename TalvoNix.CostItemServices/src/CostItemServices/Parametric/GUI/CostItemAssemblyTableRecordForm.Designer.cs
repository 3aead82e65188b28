namespace TalvoNix.UserInterface {
	partial class CostItemAssemblyTableRecordForm {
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
			this.gridColumns = new TalvoNix.UserInterface.GridControlEx();
			this.gridTable = new TalvoNix.UserInterface.GridControlEx();
			this.lblLastChangedBy = new System.Windows.Forms.Label();
			this.lblLastChangedOn = new System.Windows.Forms.Label();
			this.lblTag1 = new System.Windows.Forms.Label();
			this.lblTag10 = new System.Windows.Forms.Label();
			this.lblTag2 = new System.Windows.Forms.Label();
			this.lblTag3 = new System.Windows.Forms.Label();
			this.lblTag4 = new System.Windows.Forms.Label();
			this.lblTag5 = new System.Windows.Forms.Label();
			this.lblTag6 = new System.Windows.Forms.Label();
			this.lblTag7 = new System.Windows.Forms.Label();
			this.lblTag8 = new System.Windows.Forms.Label();
			this.lblTag9 = new System.Windows.Forms.Label();
			this.lblUserField1 = new System.Windows.Forms.Label();
			this.lblUserField10 = new System.Windows.Forms.Label();
			this.lblUserField2 = new System.Windows.Forms.Label();
			this.lblUserField3 = new System.Windows.Forms.Label();
			this.lblUserField4 = new System.Windows.Forms.Label();
			this.lblUserField5 = new System.Windows.Forms.Label();
			this.lblUserField6 = new System.Windows.Forms.Label();
			this.lblUserField7 = new System.Windows.Forms.Label();
			this.lblUserField8 = new System.Windows.Forms.Label();
			this.lblUserField9 = new System.Windows.Forms.Label();
			this.lkupGeographicArea = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupOrgCategory = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupResourceFile = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag1 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag10 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag2 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag3 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag4 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag5 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag6 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag7 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag8 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupTag9 = new DevExpress.XtraEditors.LookUpEdit();
			this.lkupWageZone = new DevExpress.XtraEditors.LookUpEdit();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtUserField1 = new System.Windows.Forms.TextBox();
			this.txtUserField10 = new System.Windows.Forms.TextBox();
			this.txtUserField2 = new System.Windows.Forms.TextBox();
			this.txtUserField3 = new System.Windows.Forms.TextBox();
			this.txtUserField4 = new System.Windows.Forms.TextBox();
			this.txtUserField5 = new System.Windows.Forms.TextBox();
			this.txtUserField6 = new System.Windows.Forms.TextBox();
			this.txtUserField7 = new System.Windows.Forms.TextBox();
			this.txtUserField8 = new System.Windows.Forms.TextBox();
			this.txtUserField9 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblLastChangedBy
			// 
			this.lblLastChangedBy.Location = new System.Drawing.Point(12, 12);
			this.lblLastChangedBy.Name = "lblLastChangedBy";
			this.lblLastChangedBy.AutoSize = true;
			this.lblLastChangedBy.TabIndex = 0;
			this.lblLastChangedBy.Text = "Last Changed By";
			// 
			// lblLastChangedOn
			// 
			this.lblLastChangedOn.Location = new System.Drawing.Point(12, 38);
			this.lblLastChangedOn.Name = "lblLastChangedOn";
			this.lblLastChangedOn.AutoSize = true;
			this.lblLastChangedOn.TabIndex = 1;
			this.lblLastChangedOn.Text = "Last Changed On";
			// 
			// lblTag1
			// 
			this.lblTag1.Location = new System.Drawing.Point(12, 64);
			this.lblTag1.Name = "lblTag1";
			this.lblTag1.AutoSize = true;
			this.lblTag1.TabIndex = 2;
			this.lblTag1.Text = "Tag1";
			// 
			// lblTag10
			// 
			this.lblTag10.Location = new System.Drawing.Point(12, 90);
			this.lblTag10.Name = "lblTag10";
			this.lblTag10.AutoSize = true;
			this.lblTag10.TabIndex = 3;
			this.lblTag10.Text = "Tag10";
			// 
			// lblTag2
			// 
			this.lblTag2.Location = new System.Drawing.Point(12, 116);
			this.lblTag2.Name = "lblTag2";
			this.lblTag2.AutoSize = true;
			this.lblTag2.TabIndex = 4;
			this.lblTag2.Text = "Tag2";
			// 
			// lblTag3
			// 
			this.lblTag3.Location = new System.Drawing.Point(12, 142);
			this.lblTag3.Name = "lblTag3";
			this.lblTag3.AutoSize = true;
			this.lblTag3.TabIndex = 5;
			this.lblTag3.Text = "Tag3";
			// 
			// lblTag4
			// 
			this.lblTag4.Location = new System.Drawing.Point(12, 168);
			this.lblTag4.Name = "lblTag4";
			this.lblTag4.AutoSize = true;
			this.lblTag4.TabIndex = 6;
			this.lblTag4.Text = "Tag4";
			// 
			// lblTag5
			// 
			this.lblTag5.Location = new System.Drawing.Point(12, 194);
			this.lblTag5.Name = "lblTag5";
			this.lblTag5.AutoSize = true;
			this.lblTag5.TabIndex = 7;
			this.lblTag5.Text = "Tag5";
			// 
			// lblTag6
			// 
			this.lblTag6.Location = new System.Drawing.Point(12, 220);
			this.lblTag6.Name = "lblTag6";
			this.lblTag6.AutoSize = true;
			this.lblTag6.TabIndex = 8;
			this.lblTag6.Text = "Tag6";
			// 
			// lblTag7
			// 
			this.lblTag7.Location = new System.Drawing.Point(12, 246);
			this.lblTag7.Name = "lblTag7";
			this.lblTag7.AutoSize = true;
			this.lblTag7.TabIndex = 9;
			this.lblTag7.Text = "Tag7";
			// 
			// lblTag8
			// 
			this.lblTag8.Location = new System.Drawing.Point(12, 272);
			this.lblTag8.Name = "lblTag8";
			this.lblTag8.AutoSize = true;
			this.lblTag8.TabIndex = 10;
			this.lblTag8.Text = "Tag8";
			// 
			// lblTag9
			// 
			this.lblTag9.Location = new System.Drawing.Point(12, 298);
			this.lblTag9.Name = "lblTag9";
			this.lblTag9.AutoSize = true;
			this.lblTag9.TabIndex = 11;
			this.lblTag9.Text = "Tag9";
			// 
			// lblUserField1
			// 
			this.lblUserField1.Location = new System.Drawing.Point(12, 324);
			this.lblUserField1.Name = "lblUserField1";
			this.lblUserField1.AutoSize = true;
			this.lblUserField1.TabIndex = 12;
			this.lblUserField1.Text = "User Field1";
			// 
			// lblUserField10
			// 
			this.lblUserField10.Location = new System.Drawing.Point(12, 350);
			this.lblUserField10.Name = "lblUserField10";
			this.lblUserField10.AutoSize = true;
			this.lblUserField10.TabIndex = 13;
			this.lblUserField10.Text = "User Field10";
			// 
			// lblUserField2
			// 
			this.lblUserField2.Location = new System.Drawing.Point(12, 376);
			this.lblUserField2.Name = "lblUserField2";
			this.lblUserField2.AutoSize = true;
			this.lblUserField2.TabIndex = 14;
			this.lblUserField2.Text = "User Field2";
			// 
			// lblUserField3
			// 
			this.lblUserField3.Location = new System.Drawing.Point(12, 402);
			this.lblUserField3.Name = "lblUserField3";
			this.lblUserField3.AutoSize = true;
			this.lblUserField3.TabIndex = 15;
			this.lblUserField3.Text = "User Field3";
			// 
			// lblUserField4
			// 
			this.lblUserField4.Location = new System.Drawing.Point(12, 428);
			this.lblUserField4.Name = "lblUserField4";
			this.lblUserField4.AutoSize = true;
			this.lblUserField4.TabIndex = 16;
			this.lblUserField4.Text = "User Field4";
			// 
			// lblUserField5
			// 
			this.lblUserField5.Location = new System.Drawing.Point(12, 454);
			this.lblUserField5.Name = "lblUserField5";
			this.lblUserField5.AutoSize = true;
			this.lblUserField5.TabIndex = 17;
			this.lblUserField5.Text = "User Field5";
			// 
			// lblUserField6
			// 
			this.lblUserField6.Location = new System.Drawing.Point(212, 12);
			this.lblUserField6.Name = "lblUserField6";
			this.lblUserField6.AutoSize = true;
			this.lblUserField6.TabIndex = 18;
			this.lblUserField6.Text = "User Field6";
			// 
			// lblUserField7
			// 
			this.lblUserField7.Location = new System.Drawing.Point(212, 38);
			this.lblUserField7.Name = "lblUserField7";
			this.lblUserField7.AutoSize = true;
			this.lblUserField7.TabIndex = 19;
			this.lblUserField7.Text = "User Field7";
			// 
			// lblUserField8
			// 
			this.lblUserField8.Location = new System.Drawing.Point(212, 64);
			this.lblUserField8.Name = "lblUserField8";
			this.lblUserField8.AutoSize = true;
			this.lblUserField8.TabIndex = 20;
			this.lblUserField8.Text = "User Field8";
			// 
			// lblUserField9
			// 
			this.lblUserField9.Location = new System.Drawing.Point(212, 90);
			this.lblUserField9.Name = "lblUserField9";
			this.lblUserField9.AutoSize = true;
			this.lblUserField9.TabIndex = 21;
			this.lblUserField9.Text = "User Field9";
			// 
			// lkupGeographicArea
			// 
			this.lkupGeographicArea.Location = new System.Drawing.Point(212, 116);
			this.lkupGeographicArea.Name = "lkupGeographicArea";
			this.lkupGeographicArea.Size = new System.Drawing.Size(188, 20);
			this.lkupGeographicArea.TabIndex = 22;
			// 
			// lkupOrgCategory
			// 
			this.lkupOrgCategory.Location = new System.Drawing.Point(212, 142);
			this.lkupOrgCategory.Name = "lkupOrgCategory";
			this.lkupOrgCategory.Size = new System.Drawing.Size(188, 20);
			this.lkupOrgCategory.TabIndex = 23;
			// 
			// lkupResourceFile
			// 
			this.lkupResourceFile.Location = new System.Drawing.Point(212, 168);
			this.lkupResourceFile.Name = "lkupResourceFile";
			this.lkupResourceFile.Size = new System.Drawing.Size(188, 20);
			this.lkupResourceFile.TabIndex = 24;
			// 
			// lkupTag1
			// 
			this.lkupTag1.Location = new System.Drawing.Point(212, 194);
			this.lkupTag1.Name = "lkupTag1";
			this.lkupTag1.Size = new System.Drawing.Size(188, 20);
			this.lkupTag1.TabIndex = 25;
			// 
			// lkupTag10
			// 
			this.lkupTag10.Location = new System.Drawing.Point(212, 220);
			this.lkupTag10.Name = "lkupTag10";
			this.lkupTag10.Size = new System.Drawing.Size(188, 20);
			this.lkupTag10.TabIndex = 26;
			// 
			// lkupTag2
			// 
			this.lkupTag2.Location = new System.Drawing.Point(212, 246);
			this.lkupTag2.Name = "lkupTag2";
			this.lkupTag2.Size = new System.Drawing.Size(188, 20);
			this.lkupTag2.TabIndex = 27;
			// 
			// lkupTag3
			// 
			this.lkupTag3.Location = new System.Drawing.Point(212, 272);
			this.lkupTag3.Name = "lkupTag3";
			this.lkupTag3.Size = new System.Drawing.Size(188, 20);
			this.lkupTag3.TabIndex = 28;
			// 
			// lkupTag4
			// 
			this.lkupTag4.Location = new System.Drawing.Point(212, 298);
			this.lkupTag4.Name = "lkupTag4";
			this.lkupTag4.Size = new System.Drawing.Size(188, 20);
			this.lkupTag4.TabIndex = 29;
			// 
			// lkupTag5
			// 
			this.lkupTag5.Location = new System.Drawing.Point(212, 324);
			this.lkupTag5.Name = "lkupTag5";
			this.lkupTag5.Size = new System.Drawing.Size(188, 20);
			this.lkupTag5.TabIndex = 30;
			// 
			// lkupTag6
			// 
			this.lkupTag6.Location = new System.Drawing.Point(212, 350);
			this.lkupTag6.Name = "lkupTag6";
			this.lkupTag6.Size = new System.Drawing.Size(188, 20);
			this.lkupTag6.TabIndex = 31;
			// 
			// lkupTag7
			// 
			this.lkupTag7.Location = new System.Drawing.Point(212, 376);
			this.lkupTag7.Name = "lkupTag7";
			this.lkupTag7.Size = new System.Drawing.Size(188, 20);
			this.lkupTag7.TabIndex = 32;
			// 
			// lkupTag8
			// 
			this.lkupTag8.Location = new System.Drawing.Point(212, 402);
			this.lkupTag8.Name = "lkupTag8";
			this.lkupTag8.Size = new System.Drawing.Size(188, 20);
			this.lkupTag8.TabIndex = 33;
			// 
			// lkupTag9
			// 
			this.lkupTag9.Location = new System.Drawing.Point(212, 428);
			this.lkupTag9.Name = "lkupTag9";
			this.lkupTag9.Size = new System.Drawing.Size(188, 20);
			this.lkupTag9.TabIndex = 34;
			// 
			// lkupWageZone
			// 
			this.lkupWageZone.Location = new System.Drawing.Point(212, 454);
			this.lkupWageZone.Name = "lkupWageZone";
			this.lkupWageZone.Size = new System.Drawing.Size(188, 20);
			this.lkupWageZone.TabIndex = 35;
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(412, 12);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(188, 20);
			this.txtCode.TabIndex = 36;
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(412, 38);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(188, 20);
			this.txtDescription.TabIndex = 37;
			// 
			// txtUserField1
			// 
			this.txtUserField1.Location = new System.Drawing.Point(412, 64);
			this.txtUserField1.Name = "txtUserField1";
			this.txtUserField1.Size = new System.Drawing.Size(188, 20);
			this.txtUserField1.TabIndex = 38;
			// 
			// txtUserField10
			// 
			this.txtUserField10.Location = new System.Drawing.Point(412, 90);
			this.txtUserField10.Name = "txtUserField10";
			this.txtUserField10.Size = new System.Drawing.Size(188, 20);
			this.txtUserField10.TabIndex = 39;
			// 
			// txtUserField2
			// 
			this.txtUserField2.Location = new System.Drawing.Point(412, 116);
			this.txtUserField2.Name = "txtUserField2";
			this.txtUserField2.Size = new System.Drawing.Size(188, 20);
			this.txtUserField2.TabIndex = 40;
			// 
			// txtUserField3
			// 
			this.txtUserField3.Location = new System.Drawing.Point(412, 142);
			this.txtUserField3.Name = "txtUserField3";
			this.txtUserField3.Size = new System.Drawing.Size(188, 20);
			this.txtUserField3.TabIndex = 41;
			// 
			// txtUserField4
			// 
			this.txtUserField4.Location = new System.Drawing.Point(412, 168);
			this.txtUserField4.Name = "txtUserField4";
			this.txtUserField4.Size = new System.Drawing.Size(188, 20);
			this.txtUserField4.TabIndex = 42;
			// 
			// txtUserField5
			// 
			this.txtUserField5.Location = new System.Drawing.Point(412, 194);
			this.txtUserField5.Name = "txtUserField5";
			this.txtUserField5.Size = new System.Drawing.Size(188, 20);
			this.txtUserField5.TabIndex = 43;
			// 
			// txtUserField6
			// 
			this.txtUserField6.Location = new System.Drawing.Point(412, 220);
			this.txtUserField6.Name = "txtUserField6";
			this.txtUserField6.Size = new System.Drawing.Size(188, 20);
			this.txtUserField6.TabIndex = 44;
			// 
			// txtUserField7
			// 
			this.txtUserField7.Location = new System.Drawing.Point(412, 246);
			this.txtUserField7.Name = "txtUserField7";
			this.txtUserField7.Size = new System.Drawing.Size(188, 20);
			this.txtUserField7.TabIndex = 45;
			// 
			// txtUserField8
			// 
			this.txtUserField8.Location = new System.Drawing.Point(412, 272);
			this.txtUserField8.Name = "txtUserField8";
			this.txtUserField8.Size = new System.Drawing.Size(188, 20);
			this.txtUserField8.TabIndex = 46;
			// 
			// txtUserField9
			// 
			this.txtUserField9.Location = new System.Drawing.Point(412, 298);
			this.txtUserField9.Name = "txtUserField9";
			this.txtUserField9.Size = new System.Drawing.Size(188, 20);
			this.txtUserField9.TabIndex = 47;
			// 
			// gridColumns
			// 
			this.gridColumns.Location = new System.Drawing.Point(12, 480);
			this.gridColumns.Name = "gridColumns";
			this.gridColumns.Size = new System.Drawing.Size(588, 200);
			this.gridColumns.TabIndex = 48;
			// 
			// gridTable
			// 
			this.gridTable.Location = new System.Drawing.Point(12, 686);
			this.gridTable.Name = "gridTable";
			this.gridTable.Size = new System.Drawing.Size(588, 200);
			this.gridTable.TabIndex = 49;
			// 
			// CostItemAssemblyTableRecordForm
			// 
			this.ClientSize = new System.Drawing.Size(612, 904);
			this.Controls.Add(this.lblLastChangedBy);
			this.Controls.Add(this.lblLastChangedOn);
			this.Controls.Add(this.lblTag1);
			this.Controls.Add(this.lblTag10);
			this.Controls.Add(this.lblTag2);
			this.Controls.Add(this.lblTag3);
			this.Controls.Add(this.lblTag4);
			this.Controls.Add(this.lblTag5);
			this.Controls.Add(this.lblTag6);
			this.Controls.Add(this.lblTag7);
			this.Controls.Add(this.lblTag8);
			this.Controls.Add(this.lblTag9);
			this.Controls.Add(this.lblUserField1);
			this.Controls.Add(this.lblUserField10);
			this.Controls.Add(this.lblUserField2);
			this.Controls.Add(this.lblUserField3);
			this.Controls.Add(this.lblUserField4);
			this.Controls.Add(this.lblUserField5);
			this.Controls.Add(this.lblUserField6);
			this.Controls.Add(this.lblUserField7);
			this.Controls.Add(this.lblUserField8);
			this.Controls.Add(this.lblUserField9);
			this.Controls.Add(this.lkupGeographicArea);
			this.Controls.Add(this.lkupOrgCategory);
			this.Controls.Add(this.lkupResourceFile);
			this.Controls.Add(this.lkupTag1);
			this.Controls.Add(this.lkupTag10);
			this.Controls.Add(this.lkupTag2);
			this.Controls.Add(this.lkupTag3);
			this.Controls.Add(this.lkupTag4);
			this.Controls.Add(this.lkupTag5);
			this.Controls.Add(this.lkupTag6);
			this.Controls.Add(this.lkupTag7);
			this.Controls.Add(this.lkupTag8);
			this.Controls.Add(this.lkupTag9);
			this.Controls.Add(this.lkupWageZone);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.txtUserField1);
			this.Controls.Add(this.txtUserField10);
			this.Controls.Add(this.txtUserField2);
			this.Controls.Add(this.txtUserField3);
			this.Controls.Add(this.txtUserField4);
			this.Controls.Add(this.txtUserField5);
			this.Controls.Add(this.txtUserField6);
			this.Controls.Add(this.txtUserField7);
			this.Controls.Add(this.txtUserField8);
			this.Controls.Add(this.txtUserField9);
			this.Controls.Add(this.gridColumns);
			this.Controls.Add(this.gridTable);
			this.Name = "CostItemAssemblyTableRecordForm";
			this.Text = "Cost item assembly table record";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridColumns;
		protected TalvoNix.UserInterface.GridControlEx gridTable;
		protected System.Windows.Forms.Label lblLastChangedBy;
		protected System.Windows.Forms.Label lblLastChangedOn;
		protected System.Windows.Forms.Label lblTag1;
		protected System.Windows.Forms.Label lblTag10;
		protected System.Windows.Forms.Label lblTag2;
		protected System.Windows.Forms.Label lblTag3;
		protected System.Windows.Forms.Label lblTag4;
		protected System.Windows.Forms.Label lblTag5;
		protected System.Windows.Forms.Label lblTag6;
		protected System.Windows.Forms.Label lblTag7;
		protected System.Windows.Forms.Label lblTag8;
		protected System.Windows.Forms.Label lblTag9;
		protected System.Windows.Forms.Label lblUserField1;
		protected System.Windows.Forms.Label lblUserField10;
		protected System.Windows.Forms.Label lblUserField2;
		protected System.Windows.Forms.Label lblUserField3;
		protected System.Windows.Forms.Label lblUserField4;
		protected System.Windows.Forms.Label lblUserField5;
		protected System.Windows.Forms.Label lblUserField6;
		protected System.Windows.Forms.Label lblUserField7;
		protected System.Windows.Forms.Label lblUserField8;
		protected System.Windows.Forms.Label lblUserField9;
		protected DevExpress.XtraEditors.LookUpEdit lkupGeographicArea;
		protected DevExpress.XtraEditors.LookUpEdit lkupOrgCategory;
		protected DevExpress.XtraEditors.LookUpEdit lkupResourceFile;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag1;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag10;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag2;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag3;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag4;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag5;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag6;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag7;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag8;
		protected DevExpress.XtraEditors.LookUpEdit lkupTag9;
		protected DevExpress.XtraEditors.LookUpEdit lkupWageZone;
		protected System.Windows.Forms.TextBox txtCode;
		protected System.Windows.Forms.TextBox txtDescription;
		protected System.Windows.Forms.TextBox txtUserField1;
		protected System.Windows.Forms.TextBox txtUserField10;
		protected System.Windows.Forms.TextBox txtUserField2;
		protected System.Windows.Forms.TextBox txtUserField3;
		protected System.Windows.Forms.TextBox txtUserField4;
		protected System.Windows.Forms.TextBox txtUserField5;
		protected System.Windows.Forms.TextBox txtUserField6;
		protected System.Windows.Forms.TextBox txtUserField7;
		protected System.Windows.Forms.TextBox txtUserField8;
		protected System.Windows.Forms.TextBox txtUserField9;
	}
}
