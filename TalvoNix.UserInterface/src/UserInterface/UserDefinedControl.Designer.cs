namespace TalvoNix.UserInterface {
	partial class UserDefinedControl {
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
			this.lblUserDefined1 = new System.Windows.Forms.Label();
			this.lblUserDefined10 = new System.Windows.Forms.Label();
			this.lblUserDefined11 = new System.Windows.Forms.Label();
			this.lblUserDefined12 = new System.Windows.Forms.Label();
			this.lblUserDefined13 = new System.Windows.Forms.Label();
			this.lblUserDefined14 = new System.Windows.Forms.Label();
			this.lblUserDefined15 = new System.Windows.Forms.Label();
			this.lblUserDefined2 = new System.Windows.Forms.Label();
			this.lblUserDefined3 = new System.Windows.Forms.Label();
			this.lblUserDefined4 = new System.Windows.Forms.Label();
			this.lblUserDefined5 = new System.Windows.Forms.Label();
			this.lblUserDefined6 = new System.Windows.Forms.Label();
			this.lblUserDefined7 = new System.Windows.Forms.Label();
			this.lblUserDefined8 = new System.Windows.Forms.Label();
			this.lblUserDefined9 = new System.Windows.Forms.Label();
			this.txtUserDefined1 = new System.Windows.Forms.TextBox();
			this.txtUserDefined10 = new System.Windows.Forms.TextBox();
			this.txtUserDefined11 = new System.Windows.Forms.TextBox();
			this.txtUserDefined12 = new System.Windows.Forms.TextBox();
			this.txtUserDefined13 = new System.Windows.Forms.TextBox();
			this.txtUserDefined14 = new System.Windows.Forms.TextBox();
			this.txtUserDefined15 = new System.Windows.Forms.TextBox();
			this.txtUserDefined2 = new System.Windows.Forms.TextBox();
			this.txtUserDefined3 = new System.Windows.Forms.TextBox();
			this.txtUserDefined4 = new System.Windows.Forms.TextBox();
			this.txtUserDefined5 = new System.Windows.Forms.TextBox();
			this.txtUserDefined6 = new System.Windows.Forms.TextBox();
			this.txtUserDefined7 = new System.Windows.Forms.TextBox();
			this.txtUserDefined8 = new System.Windows.Forms.TextBox();
			this.txtUserDefined9 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblUserDefined1
			// 
			this.lblUserDefined1.Location = new System.Drawing.Point(12, 12);
			this.lblUserDefined1.Name = "lblUserDefined1";
			this.lblUserDefined1.AutoSize = true;
			this.lblUserDefined1.TabIndex = 0;
			this.lblUserDefined1.Text = "User Defined1";
			// 
			// lblUserDefined10
			// 
			this.lblUserDefined10.Location = new System.Drawing.Point(12, 38);
			this.lblUserDefined10.Name = "lblUserDefined10";
			this.lblUserDefined10.AutoSize = true;
			this.lblUserDefined10.TabIndex = 1;
			this.lblUserDefined10.Text = "User Defined10";
			// 
			// lblUserDefined11
			// 
			this.lblUserDefined11.Location = new System.Drawing.Point(12, 64);
			this.lblUserDefined11.Name = "lblUserDefined11";
			this.lblUserDefined11.AutoSize = true;
			this.lblUserDefined11.TabIndex = 2;
			this.lblUserDefined11.Text = "User Defined11";
			// 
			// lblUserDefined12
			// 
			this.lblUserDefined12.Location = new System.Drawing.Point(12, 90);
			this.lblUserDefined12.Name = "lblUserDefined12";
			this.lblUserDefined12.AutoSize = true;
			this.lblUserDefined12.TabIndex = 3;
			this.lblUserDefined12.Text = "User Defined12";
			// 
			// lblUserDefined13
			// 
			this.lblUserDefined13.Location = new System.Drawing.Point(12, 116);
			this.lblUserDefined13.Name = "lblUserDefined13";
			this.lblUserDefined13.AutoSize = true;
			this.lblUserDefined13.TabIndex = 4;
			this.lblUserDefined13.Text = "User Defined13";
			// 
			// lblUserDefined14
			// 
			this.lblUserDefined14.Location = new System.Drawing.Point(12, 142);
			this.lblUserDefined14.Name = "lblUserDefined14";
			this.lblUserDefined14.AutoSize = true;
			this.lblUserDefined14.TabIndex = 5;
			this.lblUserDefined14.Text = "User Defined14";
			// 
			// lblUserDefined15
			// 
			this.lblUserDefined15.Location = new System.Drawing.Point(12, 168);
			this.lblUserDefined15.Name = "lblUserDefined15";
			this.lblUserDefined15.AutoSize = true;
			this.lblUserDefined15.TabIndex = 6;
			this.lblUserDefined15.Text = "User Defined15";
			// 
			// lblUserDefined2
			// 
			this.lblUserDefined2.Location = new System.Drawing.Point(12, 194);
			this.lblUserDefined2.Name = "lblUserDefined2";
			this.lblUserDefined2.AutoSize = true;
			this.lblUserDefined2.TabIndex = 7;
			this.lblUserDefined2.Text = "User Defined2";
			// 
			// lblUserDefined3
			// 
			this.lblUserDefined3.Location = new System.Drawing.Point(12, 220);
			this.lblUserDefined3.Name = "lblUserDefined3";
			this.lblUserDefined3.AutoSize = true;
			this.lblUserDefined3.TabIndex = 8;
			this.lblUserDefined3.Text = "User Defined3";
			// 
			// lblUserDefined4
			// 
			this.lblUserDefined4.Location = new System.Drawing.Point(12, 246);
			this.lblUserDefined4.Name = "lblUserDefined4";
			this.lblUserDefined4.AutoSize = true;
			this.lblUserDefined4.TabIndex = 9;
			this.lblUserDefined4.Text = "User Defined4";
			// 
			// lblUserDefined5
			// 
			this.lblUserDefined5.Location = new System.Drawing.Point(12, 272);
			this.lblUserDefined5.Name = "lblUserDefined5";
			this.lblUserDefined5.AutoSize = true;
			this.lblUserDefined5.TabIndex = 10;
			this.lblUserDefined5.Text = "User Defined5";
			// 
			// lblUserDefined6
			// 
			this.lblUserDefined6.Location = new System.Drawing.Point(12, 298);
			this.lblUserDefined6.Name = "lblUserDefined6";
			this.lblUserDefined6.AutoSize = true;
			this.lblUserDefined6.TabIndex = 11;
			this.lblUserDefined6.Text = "User Defined6";
			// 
			// lblUserDefined7
			// 
			this.lblUserDefined7.Location = new System.Drawing.Point(12, 324);
			this.lblUserDefined7.Name = "lblUserDefined7";
			this.lblUserDefined7.AutoSize = true;
			this.lblUserDefined7.TabIndex = 12;
			this.lblUserDefined7.Text = "User Defined7";
			// 
			// lblUserDefined8
			// 
			this.lblUserDefined8.Location = new System.Drawing.Point(12, 350);
			this.lblUserDefined8.Name = "lblUserDefined8";
			this.lblUserDefined8.AutoSize = true;
			this.lblUserDefined8.TabIndex = 13;
			this.lblUserDefined8.Text = "User Defined8";
			// 
			// lblUserDefined9
			// 
			this.lblUserDefined9.Location = new System.Drawing.Point(12, 376);
			this.lblUserDefined9.Name = "lblUserDefined9";
			this.lblUserDefined9.AutoSize = true;
			this.lblUserDefined9.TabIndex = 14;
			this.lblUserDefined9.Text = "User Defined9";
			// 
			// txtUserDefined1
			// 
			this.txtUserDefined1.Location = new System.Drawing.Point(12, 402);
			this.txtUserDefined1.Name = "txtUserDefined1";
			this.txtUserDefined1.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined1.TabIndex = 15;
			// 
			// txtUserDefined10
			// 
			this.txtUserDefined10.Location = new System.Drawing.Point(12, 428);
			this.txtUserDefined10.Name = "txtUserDefined10";
			this.txtUserDefined10.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined10.TabIndex = 16;
			// 
			// txtUserDefined11
			// 
			this.txtUserDefined11.Location = new System.Drawing.Point(12, 454);
			this.txtUserDefined11.Name = "txtUserDefined11";
			this.txtUserDefined11.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined11.TabIndex = 17;
			// 
			// txtUserDefined12
			// 
			this.txtUserDefined12.Location = new System.Drawing.Point(212, 12);
			this.txtUserDefined12.Name = "txtUserDefined12";
			this.txtUserDefined12.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined12.TabIndex = 18;
			// 
			// txtUserDefined13
			// 
			this.txtUserDefined13.Location = new System.Drawing.Point(212, 38);
			this.txtUserDefined13.Name = "txtUserDefined13";
			this.txtUserDefined13.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined13.TabIndex = 19;
			// 
			// txtUserDefined14
			// 
			this.txtUserDefined14.Location = new System.Drawing.Point(212, 64);
			this.txtUserDefined14.Name = "txtUserDefined14";
			this.txtUserDefined14.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined14.TabIndex = 20;
			// 
			// txtUserDefined15
			// 
			this.txtUserDefined15.Location = new System.Drawing.Point(212, 90);
			this.txtUserDefined15.Name = "txtUserDefined15";
			this.txtUserDefined15.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined15.TabIndex = 21;
			// 
			// txtUserDefined2
			// 
			this.txtUserDefined2.Location = new System.Drawing.Point(212, 116);
			this.txtUserDefined2.Name = "txtUserDefined2";
			this.txtUserDefined2.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined2.TabIndex = 22;
			// 
			// txtUserDefined3
			// 
			this.txtUserDefined3.Location = new System.Drawing.Point(212, 142);
			this.txtUserDefined3.Name = "txtUserDefined3";
			this.txtUserDefined3.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined3.TabIndex = 23;
			// 
			// txtUserDefined4
			// 
			this.txtUserDefined4.Location = new System.Drawing.Point(212, 168);
			this.txtUserDefined4.Name = "txtUserDefined4";
			this.txtUserDefined4.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined4.TabIndex = 24;
			// 
			// txtUserDefined5
			// 
			this.txtUserDefined5.Location = new System.Drawing.Point(212, 194);
			this.txtUserDefined5.Name = "txtUserDefined5";
			this.txtUserDefined5.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined5.TabIndex = 25;
			// 
			// txtUserDefined6
			// 
			this.txtUserDefined6.Location = new System.Drawing.Point(212, 220);
			this.txtUserDefined6.Name = "txtUserDefined6";
			this.txtUserDefined6.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined6.TabIndex = 26;
			// 
			// txtUserDefined7
			// 
			this.txtUserDefined7.Location = new System.Drawing.Point(212, 246);
			this.txtUserDefined7.Name = "txtUserDefined7";
			this.txtUserDefined7.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined7.TabIndex = 27;
			// 
			// txtUserDefined8
			// 
			this.txtUserDefined8.Location = new System.Drawing.Point(212, 272);
			this.txtUserDefined8.Name = "txtUserDefined8";
			this.txtUserDefined8.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined8.TabIndex = 28;
			// 
			// txtUserDefined9
			// 
			this.txtUserDefined9.Location = new System.Drawing.Point(212, 298);
			this.txtUserDefined9.Name = "txtUserDefined9";
			this.txtUserDefined9.Size = new System.Drawing.Size(188, 20);
			this.txtUserDefined9.TabIndex = 29;
			// 
			// UserDefinedControl
			// 
			this.Size = new System.Drawing.Size(600, 492);
			this.Controls.Add(this.lblUserDefined1);
			this.Controls.Add(this.lblUserDefined10);
			this.Controls.Add(this.lblUserDefined11);
			this.Controls.Add(this.lblUserDefined12);
			this.Controls.Add(this.lblUserDefined13);
			this.Controls.Add(this.lblUserDefined14);
			this.Controls.Add(this.lblUserDefined15);
			this.Controls.Add(this.lblUserDefined2);
			this.Controls.Add(this.lblUserDefined3);
			this.Controls.Add(this.lblUserDefined4);
			this.Controls.Add(this.lblUserDefined5);
			this.Controls.Add(this.lblUserDefined6);
			this.Controls.Add(this.lblUserDefined7);
			this.Controls.Add(this.lblUserDefined8);
			this.Controls.Add(this.lblUserDefined9);
			this.Controls.Add(this.txtUserDefined1);
			this.Controls.Add(this.txtUserDefined10);
			this.Controls.Add(this.txtUserDefined11);
			this.Controls.Add(this.txtUserDefined12);
			this.Controls.Add(this.txtUserDefined13);
			this.Controls.Add(this.txtUserDefined14);
			this.Controls.Add(this.txtUserDefined15);
			this.Controls.Add(this.txtUserDefined2);
			this.Controls.Add(this.txtUserDefined3);
			this.Controls.Add(this.txtUserDefined4);
			this.Controls.Add(this.txtUserDefined5);
			this.Controls.Add(this.txtUserDefined6);
			this.Controls.Add(this.txtUserDefined7);
			this.Controls.Add(this.txtUserDefined8);
			this.Controls.Add(this.txtUserDefined9);
			this.Name = "UserDefinedControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public System.Windows.Forms.Label lblUserDefined1;
		public System.Windows.Forms.Label lblUserDefined10;
		public System.Windows.Forms.Label lblUserDefined11;
		public System.Windows.Forms.Label lblUserDefined12;
		public System.Windows.Forms.Label lblUserDefined13;
		public System.Windows.Forms.Label lblUserDefined14;
		public System.Windows.Forms.Label lblUserDefined15;
		public System.Windows.Forms.Label lblUserDefined2;
		public System.Windows.Forms.Label lblUserDefined3;
		public System.Windows.Forms.Label lblUserDefined4;
		public System.Windows.Forms.Label lblUserDefined5;
		public System.Windows.Forms.Label lblUserDefined6;
		public System.Windows.Forms.Label lblUserDefined7;
		public System.Windows.Forms.Label lblUserDefined8;
		public System.Windows.Forms.Label lblUserDefined9;
		public System.Windows.Forms.TextBox txtUserDefined1;
		public System.Windows.Forms.TextBox txtUserDefined10;
		public System.Windows.Forms.TextBox txtUserDefined11;
		public System.Windows.Forms.TextBox txtUserDefined12;
		public System.Windows.Forms.TextBox txtUserDefined13;
		public System.Windows.Forms.TextBox txtUserDefined14;
		public System.Windows.Forms.TextBox txtUserDefined15;
		public System.Windows.Forms.TextBox txtUserDefined2;
		public System.Windows.Forms.TextBox txtUserDefined3;
		public System.Windows.Forms.TextBox txtUserDefined4;
		public System.Windows.Forms.TextBox txtUserDefined5;
		public System.Windows.Forms.TextBox txtUserDefined6;
		public System.Windows.Forms.TextBox txtUserDefined7;
		public System.Windows.Forms.TextBox txtUserDefined8;
		public System.Windows.Forms.TextBox txtUserDefined9;
	}
}
