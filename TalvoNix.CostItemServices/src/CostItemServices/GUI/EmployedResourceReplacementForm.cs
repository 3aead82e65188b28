using System;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks, when an employed resource is replaced by another, whether the employment keeps its
	/// setup or takes the new resource's defaults. The choice is kept as the default for the next
	/// time (also when the question is no longer asked).
	/// </summary>
	public partial class EmployedResourceReplacementForm : HDBaseForm {
		public EmployedResourceReplacementForm(string originalResourceCode, string newResourceCode) {
			InitializeComponent();
			lblMessage.Text = string.Format(lblMessage.Text, originalResourceCode, newResourceCode);
			UserPreferences.LoadPreferences(Name, this);
			btnOK.Click += delegate(object sender, EventArgs e) { UserPreferences.SavePreferences(Name, this); };
		}

		public bool NeverAskAgain {
			get { return chkNeverAskAgain.Checked; }
			set { chkNeverAskAgain.Checked = value; }
		}

		public bool KeepExistingSetup {
			get { return rbKeepExistingSetup.Checked; }
		}
	}
}
