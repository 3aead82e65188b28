/*
 * Binds the description box to the Description property only on the first Init call; later calls
 * just replace the stored controller.
 */
using TalvoNix.UserInterface;


namespace TalvoNix.JobServices.GUI
{
	public class PayrollCodeRecordDialog : PayrollCodeRecordForm, IRecordDialog
	{
		public PayrollCodeRecordDialog()
		{
		}

		public void Init(RecordDialogController controller)
		{
			if (mController == null)
			{
				controller.BindControlToProperty(txtDescription, "Description");
			}
			mController = controller;
		}

		// Member Variables
		private RecordDialogController mController;
	}
}
