using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices;
using TalvoNix.UserInterface;
using DevExpress.XtraEditors;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Displays attachments in the job in a standard register form.
	/// </summary>
	public class AttachmentRegisterDialog : AttachmentRegisterForm, IRegisterDialog
	{
		private Job mJob;
		private RegisterController mRegisterController;
		internal BusinessObject[] mFilterObjects;

		/// <summary>
		/// Creates and initializes a new <c>AttachmentRegisterDialog</c>.
		/// </summary>
		public AttachmentRegisterDialog()
		{
		}

		public override bool CanShowMenu
		{
			get { return true; }
		}

		/// <summary>
		/// Initializes the register dialog using the job and factory.
		/// </summary>
		/// <param name="job">The job containing the objects to use.</param>
		/// <param name="factory">The factory the dialog is registered with.</param>
		public void Init(Job job, BusinessObjectFactory factory)
		{
			mJob = job;
			mRegisterController = new RegisterController(mJob, this, AttachmentFactory.GetFactory(), grid);
			mRegisterController.AllowNewItemRow = false;

			// mFilterObjects must be set before Init to have any effect; setting it afterwards
			// changes nothing.
			if (mFilterObjects != null)
				grid.PrimaryView.HiddenFilter = GetFilter(mFilterObjects);
		}

		/// <summary>
		/// Shows the attachment view item button.
		/// </summary>
		protected void ShowButton()
		{
			SuspendLayout();

			int bottom = 0;
			foreach (Control child in Controls)
				if (child.Bottom > bottom && child != pnlButtons) bottom = child.Bottom;

			pnlButtons.Visible = true;

			btnOk.Visible = false;
			btnOk.TabStop = false;
			btnOk.Enabled = false;

			btnCancel.Visible = true;
			btnCancel.TabStop = true;
			btnCancel.Text = UIContent.AttachmentRegisterButtonClose;
			CancelButton = btnCancel;

			// Example: with bottom 300 and a panel height of 40, the form height is 380 and the
			// panel top is 320, leaving half a panel height of space above and below it.
			Height = bottom + pnlButtons.Height * 2;

			pnlButtons.Top = bottom + (pnlButtons.Height / 2);
			btnCancel.Top = btnOk.Top = (pnlButtons.Height - btnCancel.Height) / 2;
			btnCancel.Left = pnlButtons.Right - btnCancel.Width - UIConstants.EdgeOffset;

			ResumeLayout(false);
		}
		private static Filter GetFilter(BusinessObject[] objects)
		{
			Filter filter = new Filter();
			foreach (BusinessObject bo in objects)
				filter.AddCondition("BusinessObjectUID", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, bo.UID).IsLiteral = true;
			return filter;
		}
	}
}
