using System;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.GUI
{
	/// <summary>
	/// Asks which pay rules the cost items copied with pay items use: the current job's defaults
	/// or those of the copied cost items. The answer and "do not ask again" are kept; when the
	/// question is not asked again the kept answer is used.
	/// </summary>
	public partial class CopyCostItemDialog : HDBaseForm
	{
		public enum CopyOptions
		{
			CurrentJob,
			SourceCostItem,
		}

		public CopyCostItemDialog()
		{
			InitializeComponent();
			UserPreferences.LoadPreferences(Name, this);
			bool[] response = UserPreferences.GetUserResponse(Name);
			NeverAskAgain = response != null && response.Length > 0 && response[0];
			btnOK.Click += HandleOK;
		}

		public bool NeverAskAgain
		{
			get { return chkNeverAskAgain.Checked; }
			set { chkNeverAskAgain.Checked = value; }
		}

		public CopyOptions CopyOption
		{
			get { return rbCurrentJob.Checked ? CopyOptions.CurrentJob : CopyOptions.SourceCostItem; }
		}

		private void HandleOK(object sender, EventArgs e)
		{
			UserPreferences.SavePreferences(Name, this);
			UserPreferences.SaveUserResponse(Name, NeverAskAgain);
		}
	}
}
