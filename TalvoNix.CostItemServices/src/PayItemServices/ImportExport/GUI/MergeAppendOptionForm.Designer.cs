namespace TalvoNix.UserInterface {
	partial class MergeAppendOptionForm {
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
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.cbMatchByDescription = new System.Windows.Forms.CheckBox();
			this.cbMatchByItemNumber = new System.Windows.Forms.CheckBox();
			this.cbMatchByLineNumber = new System.Windows.Forms.CheckBox();
			this.panelMergeOptions = new System.Windows.Forms.Panel();
			this.rbAppend = new System.Windows.Forms.RadioButton();
			this.rbMerge = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// cbMatchByDescription
			// 
			this.cbMatchByDescription.Location = new System.Drawing.Point(12, 12);
			this.cbMatchByDescription.Name = "cbMatchByDescription";
			this.cbMatchByDescription.Size = new System.Drawing.Size(188, 20);
			this.cbMatchByDescription.TabIndex = 0;
			this.cbMatchByDescription.Text = "Match By Description";
			// 
			// cbMatchByItemNumber
			// 
			this.cbMatchByItemNumber.Location = new System.Drawing.Point(12, 38);
			this.cbMatchByItemNumber.Name = "cbMatchByItemNumber";
			this.cbMatchByItemNumber.Size = new System.Drawing.Size(188, 20);
			this.cbMatchByItemNumber.TabIndex = 1;
			this.cbMatchByItemNumber.Text = "Match By Item Number";
			// 
			// cbMatchByLineNumber
			// 
			this.cbMatchByLineNumber.Location = new System.Drawing.Point(12, 64);
			this.cbMatchByLineNumber.Name = "cbMatchByLineNumber";
			this.cbMatchByLineNumber.Size = new System.Drawing.Size(188, 20);
			this.cbMatchByLineNumber.TabIndex = 2;
			this.cbMatchByLineNumber.Text = "Match By Line Number";
			// 
			// rbAppend
			// 
			this.rbAppend.Location = new System.Drawing.Point(12, 90);
			this.rbAppend.Name = "rbAppend";
			this.rbAppend.Size = new System.Drawing.Size(188, 20);
			this.rbAppend.TabIndex = 3;
			this.rbAppend.Text = "Append";
			// 
			// rbMerge
			// 
			this.rbMerge.Location = new System.Drawing.Point(12, 116);
			this.rbMerge.Name = "rbMerge";
			this.rbMerge.Size = new System.Drawing.Size(188, 20);
			this.rbMerge.TabIndex = 4;
			this.rbMerge.Text = "Merge";
			// 
			// panelMergeOptions
			// 
			this.panelMergeOptions.Location = new System.Drawing.Point(12, 142);
			this.panelMergeOptions.Name = "panelMergeOptions";
			this.panelMergeOptions.Size = new System.Drawing.Size(576, 200);
			this.panelMergeOptions.TabIndex = 5;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(426, 354);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(507, 354);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 7;
			this.btnOk.Text = "OK";
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// MergeAppendOptionForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(600, 400);
			this.Controls.Add(this.cbMatchByDescription);
			this.Controls.Add(this.cbMatchByItemNumber);
			this.Controls.Add(this.cbMatchByLineNumber);
			this.Controls.Add(this.rbAppend);
			this.Controls.Add(this.rbMerge);
			this.Controls.Add(this.panelMergeOptions);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Name = "MergeAppendOptionForm";
			this.Text = "Merge append option";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.CheckBox cbMatchByDescription;
		protected System.Windows.Forms.CheckBox cbMatchByItemNumber;
		protected System.Windows.Forms.CheckBox cbMatchByLineNumber;
		protected System.Windows.Forms.Panel panelMergeOptions;
		protected System.Windows.Forms.RadioButton rbAppend;
		protected System.Windows.Forms.RadioButton rbMerge;
	}
}
