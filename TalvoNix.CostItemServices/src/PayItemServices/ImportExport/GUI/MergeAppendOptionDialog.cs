using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	/// <summary>
	/// Asks whether imported items are merged or appended, and which fields are used to match them
	/// when merging.
	/// </summary>
	public class MergeAppendOptionDialog : MergeAppendOptionForm
	{
		/// <summary>
		/// A flag representing whether or not the user hit the OK button (true) or the Cancel button (false).
		/// </summary>
		public bool Success;
		
		public MergeAppendOptionDialog(bool showCancel)
		{
			HookupEvents();
			// Called once so the merge options panel starts in step with rbMerge before any change
			// event fires.
			rbMerge_CheckedChanged(null, null);

			// Quickbook import will not have association to the current cost item list,
			// so do not display the 'Cancel' button.
			if (showCancel == false)
			{
				btnCancel.Visible = false;
				// With Cancel hidden, OK moves into its place.
				btnOk.Left = btnCancel.Left;
			}
		}


		private void HookupEvents()
		{
			this.btnOk.Click += new EventHandler(btnOk_Click);
			this.btnCancel.Click += new EventHandler(btnCancel_Click);
			this.rbMerge.CheckedChanged += new EventHandler(rbMerge_CheckedChanged);

		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Success = false;
			Close();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// A merge needs at least one match field; the dialog stays open and Success stays
			// false until one is chosen.
			if (rbMerge.Checked && (!cbMatchByDescription.Checked && !cbMatchByItemNumber.Checked && !cbMatchByLineNumber.Checked))
			{
				Utility.MessageBoxShow(this, UIContent.BidWizardErrorSelectMergeOption);
				Success = false;
			}
			else
			{
				Success = true;
				Close();
			}
		}

		private void rbMerge_CheckedChanged(object sender, EventArgs e)
		{
			this.panelMergeOptions.Enabled = rbMerge.Checked;
		}

		public bool DoMerge
		{
			get
			{
				return rbMerge.Checked;
			}
		}

		public bool DoAppend
		{
			get
			{
				return rbAppend.Checked;
			}
		}

		public bool UseLineID
		{
			get
			{
				return this.cbMatchByLineNumber.Checked;
			}
			set
			{
				this.cbMatchByLineNumber.Checked = value;
			}
		}

		public bool UsePayItemID
		{
			get
			{
				return this.cbMatchByItemNumber.Checked;
			}
			set
			{
				this.cbMatchByItemNumber.Checked = value;
			}
		}

		public bool UseDescription
		{
			get
			{
				return this.cbMatchByDescription.Checked;
			}
			set
			{
				this.cbMatchByDescription.Checked = value;
			}
		}
	}
}
