using System;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.GUI
{
	/// <summary>
	/// Asks how pay items are copied (or moved) into a job: with their cost items (and then
	/// whether the cost items keep their detail and plug data) or as setup data only. The
	/// answer can be kept so the question is not asked again.
	/// </summary>
	public partial class PayItemCopyConfirmationDialog : HDBaseForm
	{
		public enum CopyOptions
		{
			All,
			SetupDataOnly,
		}

		public enum MessageStyle
		{
			Copy,
			Move,
		}

		public PayItemCopyConfirmationDialog()
		{
			InitializeComponent();
			rbAll.CheckedChanged += delegate { UpdateCostItemOptions(); };
			UpdateCostItemOptions();
		}

		public bool NeverAskAgain
		{
			get { return chkNeverAskAgain.Checked; }
			set { chkNeverAskAgain.Checked = value; }
		}

		public CopyOptions CopyOption
		{
			get { return rbAll.Checked ? CopyOptions.All : CopyOptions.SetupDataOnly; }
		}

		public bool CopyCostItemDetail
		{
			get { return chkCopyCostItemDetail.Checked; }
		}

		public bool CopyCostItemPlug
		{
			get { return chkCopyCostItemPlug.Checked; }
		}

		/// <summary>
		/// Words the question for a copy or a move; the cost items of a source job whose pay
		/// items are locked go with their pay items.
		/// </summary>
		public void SetMessageStyle(MessageStyle messageStyle, bool isSourceJobPayItemLocked)
		{
			string verb = messageStyle == MessageStyle.Move ? "move" : "copy";
			lblMessage.Text = string.Format(lblMessage.Text, verb);
			Text = messageStyle == MessageStyle.Move ? "Move Pay Items" : "Copy Pay Items";
			rbAll.Text = isSourceJobPayItemLocked ? "Pay items with their locked cost items" : "Pay items with their cost items";
		}

		private void UpdateCostItemOptions()
		{
			chkCopyCostItemDetail.Enabled = rbAll.Checked;
			chkCopyCostItemPlug.Enabled = rbAll.Checked;
		}
	}
}
