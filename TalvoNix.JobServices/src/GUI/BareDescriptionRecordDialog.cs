using DevExpress.XtraEditors;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Displays an item description record dialog.
	/// </summary>
	public class BareDescriptionRecordDialog : BareDescriptionRecordForm, IRecordDialog
	{
		private RecordDialogController mDialogController;
		private bool mInitialized;

		/// <summary>
		/// Creates a new description record.
		/// </summary>
		public BareDescriptionRecordDialog() 
		{
			// OK and New start disabled until the description has text, because TextChanged has
			// not fired yet.
			btnOk.Enabled = false;
			btnNew.Enabled = false;
			txtDescription.TextChanged += txtDescription_TextChanged;

        }

        /// <summary>
		/// Initializes the record with data information.
		/// </summary>
		public void Init(RecordDialogController controller)
		{
			mDialogController = controller;
			// The binding is made only on the first Init; later calls only swap the controller, so
			// the control is not bound twice.
			if (!mInitialized)
			{
				mInitialized = true;
				mDialogController.BindControlToProperty(txtDescription, "Description");
			}
		}

		private void txtDescription_TextChanged(object sender, System.EventArgs e)
		{
			if (txtDescription.Text.Length == 0)
			{
				btnOk.Enabled = false;
				btnNew.Enabled = false;
			}
			else
			{
				btnOk.Enabled = true;
				btnNew.Enabled = true;
			}
		}
	}
}
