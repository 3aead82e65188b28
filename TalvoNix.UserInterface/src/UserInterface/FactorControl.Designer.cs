namespace TalvoNix.UserInterface {
	partial class FactorControl {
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
			this.lblFactor1 = new System.Windows.Forms.Label();
			this.lblFactor10 = new System.Windows.Forms.Label();
			this.lblFactor2 = new System.Windows.Forms.Label();
			this.lblFactor3 = new System.Windows.Forms.Label();
			this.lblFactor4 = new System.Windows.Forms.Label();
			this.lblFactor5 = new System.Windows.Forms.Label();
			this.lblFactor6 = new System.Windows.Forms.Label();
			this.lblFactor7 = new System.Windows.Forms.Label();
			this.lblFactor8 = new System.Windows.Forms.Label();
			this.lblFactor9 = new System.Windows.Forms.Label();
			this.lblFactorCompositeValue = new System.Windows.Forms.Label();
			this.txtFactor1 = new System.Windows.Forms.TextBox();
			this.txtFactor10 = new System.Windows.Forms.TextBox();
			this.txtFactor2 = new System.Windows.Forms.TextBox();
			this.txtFactor3 = new System.Windows.Forms.TextBox();
			this.txtFactor4 = new System.Windows.Forms.TextBox();
			this.txtFactor5 = new System.Windows.Forms.TextBox();
			this.txtFactor6 = new System.Windows.Forms.TextBox();
			this.txtFactor7 = new System.Windows.Forms.TextBox();
			this.txtFactor8 = new System.Windows.Forms.TextBox();
			this.txtFactor9 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblFactor1
			// 
			this.lblFactor1.Location = new System.Drawing.Point(12, 12);
			this.lblFactor1.Name = "lblFactor1";
			this.lblFactor1.AutoSize = true;
			this.lblFactor1.TabIndex = 0;
			this.lblFactor1.Text = "Factor1";
			// 
			// lblFactor10
			// 
			this.lblFactor10.Location = new System.Drawing.Point(12, 38);
			this.lblFactor10.Name = "lblFactor10";
			this.lblFactor10.AutoSize = true;
			this.lblFactor10.TabIndex = 1;
			this.lblFactor10.Text = "Factor10";
			// 
			// lblFactor2
			// 
			this.lblFactor2.Location = new System.Drawing.Point(12, 64);
			this.lblFactor2.Name = "lblFactor2";
			this.lblFactor2.AutoSize = true;
			this.lblFactor2.TabIndex = 2;
			this.lblFactor2.Text = "Factor2";
			// 
			// lblFactor3
			// 
			this.lblFactor3.Location = new System.Drawing.Point(12, 90);
			this.lblFactor3.Name = "lblFactor3";
			this.lblFactor3.AutoSize = true;
			this.lblFactor3.TabIndex = 3;
			this.lblFactor3.Text = "Factor3";
			// 
			// lblFactor4
			// 
			this.lblFactor4.Location = new System.Drawing.Point(12, 116);
			this.lblFactor4.Name = "lblFactor4";
			this.lblFactor4.AutoSize = true;
			this.lblFactor4.TabIndex = 4;
			this.lblFactor4.Text = "Factor4";
			// 
			// lblFactor5
			// 
			this.lblFactor5.Location = new System.Drawing.Point(12, 142);
			this.lblFactor5.Name = "lblFactor5";
			this.lblFactor5.AutoSize = true;
			this.lblFactor5.TabIndex = 5;
			this.lblFactor5.Text = "Factor5";
			// 
			// lblFactor6
			// 
			this.lblFactor6.Location = new System.Drawing.Point(12, 168);
			this.lblFactor6.Name = "lblFactor6";
			this.lblFactor6.AutoSize = true;
			this.lblFactor6.TabIndex = 6;
			this.lblFactor6.Text = "Factor6";
			// 
			// lblFactor7
			// 
			this.lblFactor7.Location = new System.Drawing.Point(12, 194);
			this.lblFactor7.Name = "lblFactor7";
			this.lblFactor7.AutoSize = true;
			this.lblFactor7.TabIndex = 7;
			this.lblFactor7.Text = "Factor7";
			// 
			// lblFactor8
			// 
			this.lblFactor8.Location = new System.Drawing.Point(12, 220);
			this.lblFactor8.Name = "lblFactor8";
			this.lblFactor8.AutoSize = true;
			this.lblFactor8.TabIndex = 8;
			this.lblFactor8.Text = "Factor8";
			// 
			// lblFactor9
			// 
			this.lblFactor9.Location = new System.Drawing.Point(12, 246);
			this.lblFactor9.Name = "lblFactor9";
			this.lblFactor9.AutoSize = true;
			this.lblFactor9.TabIndex = 9;
			this.lblFactor9.Text = "Factor9";
			// 
			// lblFactorCompositeValue
			// 
			this.lblFactorCompositeValue.Location = new System.Drawing.Point(12, 272);
			this.lblFactorCompositeValue.Name = "lblFactorCompositeValue";
			this.lblFactorCompositeValue.AutoSize = true;
			this.lblFactorCompositeValue.TabIndex = 10;
			this.lblFactorCompositeValue.Text = "Factor Composite Value";
			// 
			// txtFactor1
			// 
			this.txtFactor1.Location = new System.Drawing.Point(12, 298);
			this.txtFactor1.Name = "txtFactor1";
			this.txtFactor1.Size = new System.Drawing.Size(188, 20);
			this.txtFactor1.TabIndex = 11;
			// 
			// txtFactor10
			// 
			this.txtFactor10.Location = new System.Drawing.Point(12, 324);
			this.txtFactor10.Name = "txtFactor10";
			this.txtFactor10.Size = new System.Drawing.Size(188, 20);
			this.txtFactor10.TabIndex = 12;
			// 
			// txtFactor2
			// 
			this.txtFactor2.Location = new System.Drawing.Point(12, 350);
			this.txtFactor2.Name = "txtFactor2";
			this.txtFactor2.Size = new System.Drawing.Size(188, 20);
			this.txtFactor2.TabIndex = 13;
			// 
			// txtFactor3
			// 
			this.txtFactor3.Location = new System.Drawing.Point(12, 376);
			this.txtFactor3.Name = "txtFactor3";
			this.txtFactor3.Size = new System.Drawing.Size(188, 20);
			this.txtFactor3.TabIndex = 14;
			// 
			// txtFactor4
			// 
			this.txtFactor4.Location = new System.Drawing.Point(12, 402);
			this.txtFactor4.Name = "txtFactor4";
			this.txtFactor4.Size = new System.Drawing.Size(188, 20);
			this.txtFactor4.TabIndex = 15;
			// 
			// txtFactor5
			// 
			this.txtFactor5.Location = new System.Drawing.Point(12, 428);
			this.txtFactor5.Name = "txtFactor5";
			this.txtFactor5.Size = new System.Drawing.Size(188, 20);
			this.txtFactor5.TabIndex = 16;
			// 
			// txtFactor6
			// 
			this.txtFactor6.Location = new System.Drawing.Point(12, 454);
			this.txtFactor6.Name = "txtFactor6";
			this.txtFactor6.Size = new System.Drawing.Size(188, 20);
			this.txtFactor6.TabIndex = 17;
			// 
			// txtFactor7
			// 
			this.txtFactor7.Location = new System.Drawing.Point(212, 12);
			this.txtFactor7.Name = "txtFactor7";
			this.txtFactor7.Size = new System.Drawing.Size(188, 20);
			this.txtFactor7.TabIndex = 18;
			// 
			// txtFactor8
			// 
			this.txtFactor8.Location = new System.Drawing.Point(212, 38);
			this.txtFactor8.Name = "txtFactor8";
			this.txtFactor8.Size = new System.Drawing.Size(188, 20);
			this.txtFactor8.TabIndex = 19;
			// 
			// txtFactor9
			// 
			this.txtFactor9.Location = new System.Drawing.Point(212, 64);
			this.txtFactor9.Name = "txtFactor9";
			this.txtFactor9.Size = new System.Drawing.Size(188, 20);
			this.txtFactor9.TabIndex = 20;
			// 
			// FactorControl
			// 
			this.Size = new System.Drawing.Size(600, 492);
			this.Controls.Add(this.lblFactor1);
			this.Controls.Add(this.lblFactor10);
			this.Controls.Add(this.lblFactor2);
			this.Controls.Add(this.lblFactor3);
			this.Controls.Add(this.lblFactor4);
			this.Controls.Add(this.lblFactor5);
			this.Controls.Add(this.lblFactor6);
			this.Controls.Add(this.lblFactor7);
			this.Controls.Add(this.lblFactor8);
			this.Controls.Add(this.lblFactor9);
			this.Controls.Add(this.lblFactorCompositeValue);
			this.Controls.Add(this.txtFactor1);
			this.Controls.Add(this.txtFactor10);
			this.Controls.Add(this.txtFactor2);
			this.Controls.Add(this.txtFactor3);
			this.Controls.Add(this.txtFactor4);
			this.Controls.Add(this.txtFactor5);
			this.Controls.Add(this.txtFactor6);
			this.Controls.Add(this.txtFactor7);
			this.Controls.Add(this.txtFactor8);
			this.Controls.Add(this.txtFactor9);
			this.Name = "FactorControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblFactor1;
		public System.Windows.Forms.Label lblFactor10;
		public System.Windows.Forms.Label lblFactor2;
		public System.Windows.Forms.Label lblFactor3;
		public System.Windows.Forms.Label lblFactor4;
		public System.Windows.Forms.Label lblFactor5;
		public System.Windows.Forms.Label lblFactor6;
		public System.Windows.Forms.Label lblFactor7;
		public System.Windows.Forms.Label lblFactor8;
		public System.Windows.Forms.Label lblFactor9;
		public System.Windows.Forms.Label lblFactorCompositeValue;
		public System.Windows.Forms.TextBox txtFactor1;
		public System.Windows.Forms.TextBox txtFactor10;
		public System.Windows.Forms.TextBox txtFactor2;
		public System.Windows.Forms.TextBox txtFactor3;
		public System.Windows.Forms.TextBox txtFactor4;
		public System.Windows.Forms.TextBox txtFactor5;
		public System.Windows.Forms.TextBox txtFactor6;
		public System.Windows.Forms.TextBox txtFactor7;
		public System.Windows.Forms.TextBox txtFactor8;
		public System.Windows.Forms.TextBox txtFactor9;
	}
}
