using System;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks, when an employed assembly is replaced by another, whether the employment keeps its
	/// quantity. The choice is kept as the default for the next time (also when the question is
	/// no longer asked).
	/// </summary>
	public partial class EmployedAssemblyReplacementForm : HDBaseForm {
		public EmployedAssemblyReplacementForm(string originalAssemblyCode, string newAssemblyCode) {
			InitializeComponent();
			lblMessage.Text = string.Format(lblMessage.Text, originalAssemblyCode, newAssemblyCode);
			UserPreferences.LoadPreferences(Name, this);
			btnOK.Click += delegate(object sender, EventArgs e) { UserPreferences.SavePreferences(Name, this); };
		}

		public bool NeverAskAgain {
			get { return chkNeverAskAgain.Checked; }
			set { chkNeverAskAgain.Checked = value; }
		}

		public bool KeepExistingQuantity {
			get { return rbKeepExistingQuantity.Checked; }
		}
	}
}
