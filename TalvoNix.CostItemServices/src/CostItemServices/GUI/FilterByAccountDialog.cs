using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Asks for the account by which the resources of the cost item register are filtered, or for
	/// the employments with no account (blank). The current filter is preselected: its account by
	/// code, or blank when its code is empty.
	/// </summary>
	public partial class FilterByAccountDialog : HDBaseForm
	{
		private readonly BusinessObjectLookUpController mLookUp;

		public FilterByAccountDialog(Job job, string accountCode)
		{
			InitializeComponent();
			mLookUp = new BusinessObjectLookUpController(job, AccountFactory.GetFactory(), null, lkupAccount, false)
			{
				CanDisplayNewButton = false,
				IsPickRegister = true
			};
			chkFilterByBlank.CheckedChanged += delegate { lkupAccount.Enabled = !chkFilterByBlank.Checked; };
			if (accountCode != null && accountCode.Length == 0)
			{
				chkFilterByBlank.Checked = true;
			}
			else if (accountCode != null)
			{
				mLookUp.SelectedValue = AccountFactory.GetFactory().GetAccount(job, accountCode);
			}
		}

		public Account SelectedAccount
		{
			get { return chkFilterByBlank.Checked ? null : (Account)mLookUp.SelectedValue; }
		}

		public bool FilterByBlank
		{
			get { return chkFilterByBlank.Checked; }
		}
	}
}
