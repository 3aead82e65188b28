using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.DataFoundationServices.GUI
{
	/// <summary>
	/// Record dialog of an account (also opened for the account's utilization rows).
	/// </summary>
	public class AccountRecordDialog : AccountRecordForm, IRecordDialog
	{
		private RecordDialogController mController;

		public AccountRecordDialog()
		{
		}

		/// <summary>Binds the controls on the first call; later calls only swap the controller.</summary>
		public void Init(RecordDialogController controller)
		{
			if (mController == null)
			{
				controller.BindControlToProperty(txtCode, nameof(Account.Code));
				controller.BindControlToProperty(txtDescription, nameof(Account.Description));
				controller.BindControlToProperty(txtQuantity, nameof(Account.Quantity));
				controller.BindControlToProperty(chkIsQuantityCalculated, nameof(Account.IsQuantityCalculated));
				controller.BindControlToProperty(txtSecondaryQuantity, nameof(Account.SecondaryQuantity));
				controller.BindControlToProperty(chkIsSecondaryQuantityCalculated, nameof(Account.IsSecondaryQuantityCalculated));
				controller.BindControlToProperty(txtNotes, nameof(Account.Notes));
			}
			mController = controller;
		}
	}
}
