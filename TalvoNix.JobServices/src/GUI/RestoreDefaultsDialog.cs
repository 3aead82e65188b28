/*
 * Lets the user tick which stored settings to reset and exposes the choices as four read-only
 * flags. The constructor fills the checked list with four localized labels and wires the OK
 * handler. That handler sets one flag for each checked label, and callers read the Clear
 * properties after the dialog closes.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
	public class RestoreDefaultsDialog : RestoreDefaultsForm
	{
		private bool clearSavedViews = false;
		private bool clearAskShowResponses = false;
		private bool clearApplicationPrompts = false;
		private bool clearOptionsDialogSettings = false;

		public RestoreDefaultsDialog()
		{
			clbRestoreOptions.Items.Add(SavedViews);
			clbRestoreOptions.Items.Add(AskShowResponses);
			clbRestoreOptions.Items.Add(AppliciationPrompts);
			clbRestoreOptions.Items.Add(OptionsDialogSettings);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.CheckedListBox.CheckedItemCollection itemCollection = this.clbRestoreOptions.CheckedItems;
			for (int i = 0; i < itemCollection.Count; i++)
			{
				// Items are matched by substring in an else-if chain, so each item sets only the
				// first flag whose label it contains; if one label contained another, the order
				// here would decide which flag is set.
				if (itemCollection[i].ToString().IndexOf(SavedViews) > -1)
				{
					// These flags only ever change from false to true, so a second OK click adds
					// to the earlier choices and does not replace them.
					this.clearSavedViews = true;
				}
				else if (itemCollection[i].ToString().IndexOf(AskShowResponses) > -1)
				{
					this.clearAskShowResponses = true;
				}
				else if (itemCollection[i].ToString().IndexOf(AppliciationPrompts) > -1)
				{
					this.clearApplicationPrompts = true;
				}
					else if (itemCollection[i].ToString().IndexOf(OptionsDialogSettings) > -1)
				{
					this.clearOptionsDialogSettings = true;
				}
			}
		}

		/// <summary>
		/// Static initializers run before any instance constructor, so these labels are ready when
		/// the constructor adds them to the list.
		/// </summary>
		static readonly string SavedViews = UIContent.RestoreDefaultsDialogSavedViews;
		static readonly string AskShowResponses = UIContent.RestoreDefaultsDialogNeverAsk;
		static readonly string AppliciationPrompts = UIContent.RestoreDefaultsDialogApplicationPrompts;
		static readonly string OptionsDialogSettings = UIContent.RestoreDefaultsDialogUserOptions;


		public bool ClearSavedViews
		{
			get { return this.clearSavedViews; }
		}

		public bool ClearAskShowResponses
		{
			get { return this.clearAskShowResponses; }
		}
		
		public bool ClearApplicationPrompts
		{
			get {return this.clearApplicationPrompts; }
		}

		public bool ClearOptionsDialogSettings
		{
			get {return this.clearOptionsDialogSettings; }
		}

	}
}
