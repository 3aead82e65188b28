using TalvoNix.UserInterface;

namespace TalvoNix.DataFoundationServices.GUI
{
	/// <summary>
	/// Designer base of the account record dialog: code, description, the primary and secondary
	/// quantities (entered or calculated) and notes, with OK and Cancel.
	/// </summary>
	public partial class AccountRecordForm : HDBaseForm
	{
		public AccountRecordForm()
		{
			InitializeComponent();
		}
	}
}
