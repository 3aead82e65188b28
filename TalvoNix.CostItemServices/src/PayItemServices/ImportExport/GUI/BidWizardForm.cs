using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the Bid Wizard pages: the step instructions at the top and Back, Next and
	/// Cancel at the bottom. A click on Back or Next first asks the page (HandleBack/HandleNext,
	/// which may cancel), then raises NavigateBack/NavigateNext for the wizard; Cancel raises
	/// NavigateCancel.
	/// </summary>
	public partial class BidWizardForm : HDBaseForm {
		public event EventHandler NavigateBack;
		public event EventHandler NavigateNext;
		public event EventHandler NavigateCancel;

		public BidWizardForm() {
			InitializeComponent();
			btnBack.Click += HandleBackClick;
			btnNext.Click += HandleNextClick;
			btnCancel.Click += HandleCancelClick;
		}

		private void HandleBackClick(object sender, EventArgs e) {
			CancelEventArgs args = new CancelEventArgs();
			HandleBack(args);
			if (!args.Cancel && NavigateBack != null)
				NavigateBack(sender, e);
		}

		private void HandleNextClick(object sender, EventArgs e) {
			CancelEventArgs args = new CancelEventArgs();
			HandleNext(args);
			if (!args.Cancel && NavigateNext != null)
				NavigateNext(sender, e);
		}

		private void HandleCancelClick(object sender, EventArgs e) {
			if (NavigateCancel != null)
				NavigateCancel(sender, e);
		}

		/// <summary>
		/// Called before the wizard goes back; setting e.Cancel keeps the page open.
		/// </summary>
		protected virtual void HandleBack(CancelEventArgs e) {
		}

		/// <summary>
		/// Called before the wizard goes on; setting e.Cancel keeps the page open.
		/// </summary>
		protected virtual void HandleNext(CancelEventArgs e) {
		}

		/// <summary>
		/// Whether the page's entries let the wizard go on.
		/// </summary>
		public virtual bool ValidateEntries() {
			return true;
		}

		/// <summary>
		/// Writes the page's entries back into the wizard's options.
		/// </summary>
		public virtual void StoreEntries() {
		}

		/// <summary>
		/// Hooks the handler to the CheckedChanged event of the radio buttons in the parent, and
		/// with recurse also of those inside its child controls.
		/// </summary>
		protected void AddRadioButtonCheckedHandlers(Control parent, EventHandler handler, bool recurse) {
			foreach (Control control in parent.Controls) {
				RadioButton radioButton = control as RadioButton;
				if (radioButton != null)
					radioButton.CheckedChanged += handler;
				else if (recurse)
					AddRadioButtonCheckedHandlers(control, handler, true);
			}
		}
	}
}
