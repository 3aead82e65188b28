namespace TalvoNix.UserInterface {
	partial class PayItemForm {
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
			this.gridPayItems = new TalvoNix.UserInterface.GridControlEx();
			this.mDockManager = new DevExpress.XtraBars.Docking.DockManager(this.components);
			this.payItemRecapControl = new TalvoNix.UserInterface.PayItemRecapControl();
			this.proposalRecapControl = new TalvoNix.UserInterface.ProposalRecapControl();
			this.pnlProposalRecap = new DevExpress.XtraBars.Docking.DockPanel();
			this.pnlItemRecap = new DevExpress.XtraBars.Docking.DockPanel();
			this.SuspendLayout();
			// 
			// gridPayItems
			// 
			this.gridPayItems.Location = new System.Drawing.Point(12, 12);
			this.gridPayItems.Name = "gridPayItems";
			this.gridPayItems.Size = new System.Drawing.Size(576, 200);
			this.gridPayItems.TabIndex = 0;
			this.gridPayItems.MainView = new TalvoNix.UserInterface.GridViewEx();
			this.gridPayItems.ViewCollection.Add(this.gridViewCostItems = new TalvoNix.UserInterface.GridViewEx());
			// 
			// payItemRecapControl
			// 
			this.payItemRecapControl.Location = new System.Drawing.Point(12, 218);
			this.payItemRecapControl.Name = "payItemRecapControl";
			this.payItemRecapControl.Size = new System.Drawing.Size(576, 200);
			this.payItemRecapControl.TabIndex = 1;
			// 
			// proposalRecapControl
			// 
			this.proposalRecapControl.Location = new System.Drawing.Point(12, 424);
			this.proposalRecapControl.Name = "proposalRecapControl";
			this.proposalRecapControl.Size = new System.Drawing.Size(576, 200);
			this.proposalRecapControl.TabIndex = 2;
			// 
			// mDockManager
			// 
			this.mDockManager.Form = this;
			this.gridPayItems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlProposalRecap.Name = TalvoNix.PayItemServices.GUI.Data.View.DataBlocksPanes.ProposalRecap;
			this.pnlProposalRecap.Text = "Proposal Recap";
			this.proposalRecapControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mDockManager.AddPanel(DevExpress.XtraBars.Docking.DockingStyle.Right, this.pnlProposalRecap);
			this.pnlItemRecap.Name = TalvoNix.PayItemServices.GUI.Data.View.DataBlocksPanes.Item_Recap;
			this.pnlItemRecap.Text = "Item Recap";
			this.payItemRecapControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mDockManager.AddPanel(DevExpress.XtraBars.Docking.DockingStyle.Bottom, this.pnlItemRecap);
			// 
			// PayItemForm
			// 
			this.ClientSize = new System.Drawing.Size(600, 642);
			this.Controls.Add(this.gridPayItems);
			this.pnlItemRecap.Controls.Add(this.payItemRecapControl);
			this.pnlProposalRecap.Controls.Add(this.proposalRecapControl);
			this.Name = "PayItemForm";
			this.Text = "Pay item";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		protected TalvoNix.UserInterface.GridControlEx gridPayItems;
		private TalvoNix.UserInterface.GridViewEx gridViewCostItems;
		protected DevExpress.XtraBars.Docking.DockManager mDockManager;
		protected TalvoNix.UserInterface.PayItemRecapControl payItemRecapControl;
		protected TalvoNix.UserInterface.ProposalRecapControl proposalRecapControl;
		protected DevExpress.XtraBars.Docking.DockPanel pnlProposalRecap;
		protected DevExpress.XtraBars.Docking.DockPanel pnlItemRecap;
	}
}
