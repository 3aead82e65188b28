using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TalvoNix;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using UIContent = TalvoNix.UserInterface.UIContent;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	/// <summary>
	/// Chooses a pay item import format and saves it as the job's default.
	/// </summary>
	public class PayItemImportDialog : TalvoNix.UserInterface.PayItemImportForm
	{
		/// <summary>
		/// Returns if the user successfully hit the OK button.
		/// </summary>
		public bool Success;

		/// <summary>
		/// Holds the destination job.
		/// </summary>
		private readonly Job mJob;

        #region Construction
		
		public PayItemImportDialog(Job job)
		{
			mJob = job;

            SetupFormatsList();
		
			// Check if there is an import format saved
			string importFormat = ProposalSettingFactory.GetFactory().GetSetting(mJob, "PayItemImport", "ImportFormat");
			if (importFormat != null)
			{
				// Select the format in drop down
				foreach (ImportExportFormat format in cmbImportFormat.Properties.Items)
				{
					if (format.Code == importFormat)
					{
						cmbImportFormat.SelectedItem = format;						
						break;
					}
				}
			}

			// Setup event handlers
			this.btnOk.Click += btnOk_Click;
			this.btnCancel.Click += btnCancel_Click;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Handle when the user clicks the OK button.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void btnOk_Click(object sender, EventArgs e)
		{
			if (SelectedFormat != null)
			{
				Success = true;
				Close();
				// The setting is saved after Close, so it is written even though the dialog has
				// already begun closing.
				ProposalSettingFactory.GetFactory().SaveSetting(mJob, "PayItemImport", "ImportFormat", SelectedFormat.Code);
			}
		}

		/// <summary>
		/// Handle when the user clicks the Cancel button.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			Success = false;

			Close();
		}

		/// <summary>
		/// Populates the drop-down list with the available import formats.
		/// </summary>
		private void SetupFormatsList()
		{
			ImportExportFormat[] formats = ImportExportFormat.GetImportFormats();
			Array.Sort(formats);

			cmbImportFormat.Properties.Items.Clear();
			cmbImportFormat.Properties.Items.AddRange(formats);
		}

		#endregion 	

		public ImportExportFormat SelectedFormat
		{
			get 
			{ 
				object item = cmbImportFormat.SelectedItem;
				// Anything in the combo that is not an ImportExportFormat counts as no selection.
				return (item == null || !(item is ImportExportFormat)) ? null : (ImportExportFormat) item;
			}
		}
	}
}
