namespace TalvoNix.UserInterface {
	partial class NotesControl {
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
			this.NotesEditor = new TalvoNix.UserInterface.RichEditControlEx();
			this.SuspendLayout();
			// 
			// NotesEditor
			// 
			this.NotesEditor.Location = new System.Drawing.Point(12, 12);
			this.NotesEditor.Name = "NotesEditor";
			this.NotesEditor.Size = new System.Drawing.Size(576, 200);
			this.NotesEditor.TabIndex = 0;
			// 
			// NotesControl
			// 
			this.Size = new System.Drawing.Size(600, 230);
			this.Controls.Add(this.NotesEditor);
			this.Name = "NotesControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public TalvoNix.UserInterface.RichEditControlEx NotesEditor;
	}
}
