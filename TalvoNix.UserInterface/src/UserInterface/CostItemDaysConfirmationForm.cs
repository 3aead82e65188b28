/*
 * Lays out a fixed dialog: two radio buttons with estimate days preselected, a never-ask-again
 * box, and an OK button that closes it with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the schedule's days question: when a task's dates change in the schedule,
	/// should the cost item keep its estimate days or take the schedule's days as plug days.
	/// Estimate days is the preselected answer; the box keeps the answer for next time.
	/// </summary>
	public class CostItemDaysConfirmationForm : Form
	{
		/// <summary>
		/// Protected so that a derived form can set the question and read the chosen answer.
		/// </summary>
		protected Label lblQuestion;
		protected RadioButton rbUseEstimateDays;
		protected RadioButton rbUsePlugDays;
		protected CheckBox chkNeverAskAgain;
		protected Button btnOK;

		public CostItemDaysConfirmationForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblQuestion = new Label();
			this.rbUseEstimateDays = new RadioButton();
			this.rbUsePlugDays = new RadioButton();
			this.chkNeverAskAgain = new CheckBox();
			this.btnOK = new Button();
			this.SuspendLayout();
			// 
			// lblQuestion
			// 
			this.lblQuestion.Location = new Point(12, 9);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new Size(336, 32);
			this.lblQuestion.Text = "The schedule changed the dates of this cost item. Which days should the cost item use?";
			// 
			// rbUseEstimateDays
			// 
			this.rbUseEstimateDays.Checked = true;
			this.rbUseEstimateDays.Location = new Point(24, 48);
			this.rbUseEstimateDays.Name = "rbUseEstimateDays";
			this.rbUseEstimateDays.Size = new Size(320, 20);
			this.rbUseEstimateDays.TabIndex = 0;
			this.rbUseEstimateDays.Text = "Use estimate days";
			// 
			// rbUsePlugDays
			// 
			this.rbUsePlugDays.Location = new Point(24, 72);
			this.rbUsePlugDays.Name = "rbUsePlugDays";
			this.rbUsePlugDays.Size = new Size(320, 20);
			this.rbUsePlugDays.TabIndex = 1;
			this.rbUsePlugDays.Text = "Use plug days";
			// 
			// chkNeverAskAgain
			// 
			this.chkNeverAskAgain.Location = new Point(12, 104);
			this.chkNeverAskAgain.Name = "chkNeverAskAgain";
			this.chkNeverAskAgain.Size = new Size(240, 20);
			this.chkNeverAskAgain.TabIndex = 2;
			this.chkNeverAskAgain.Text = "Never ask again";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(273, 102);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// CostItemDaysConfirmationForm
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new Size(360, 137);
			this.Controls.Add(this.lblQuestion);
			this.Controls.Add(this.rbUseEstimateDays);
			this.Controls.Add(this.rbUsePlugDays);
			this.Controls.Add(this.chkNeverAskAgain);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CostItemDaysConfirmationForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Schedule";
			this.ResumeLayout(false);
		}
	}
}
