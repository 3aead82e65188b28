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
	/// Chooses a saved pay item export format for a job and shows that format's settings in an
	/// editable grid.
	/// </summary>
	public class PayItemExportDialog : TalvoNix.UserInterface.PayItemExportForm
	{
		/// <summary>
		/// Returns if the user successfully hit the OK button.
		/// </summary>
		public bool Success;

		/// <summary>
		/// Holds the destination job.
		/// </summary>
		private readonly Job mJob;

		private GridControlEx mGrid;
		private RegisterController mRegisterController;

		#region Construction
		
		public PayItemExportDialog(Job job)
		{
			mJob = job;

            // The formats must be listed first, because the saved format is then looked up among
            // the combo items.
            SetupFormatsList();
			SetupGrid();	

			// Check if there is an export format saved
			string exportFormat = ProposalSettingFactory.GetFactory().GetSetting(mJob, "PayItemExport", "ExportFormat");
			if (exportFormat == null)
			{
				// Fallback to the import format if the export format doesn't exists
				exportFormat = ProposalSettingFactory.GetFactory().GetSetting(mJob, "PayItemImport", "ImportFormat");
			}
			if (exportFormat != null)
			{
				// Select the format in drop down
				foreach (ImportExportFormat format in cmbExportFormat.Properties.Items)
				{
					if (format.Code == exportFormat)
					{
						cmbExportFormat.SelectedItem = format;						
						break;
					}
				}
			}

			// Called directly so the grid filter is set before the handler is attached, even when
			// no format was selected.
			cmbExportFormat_SelectedValueChanged(null, null);
			
			// Setup event handlers
			cmbExportFormat.SelectedValueChanged += cmbExportFormat_SelectedValueChanged;
			this.btnOk.Click += btnOk_Click;
			this.btnCancel.Click += btnCancel_Click;
		}

		#endregion

		private void SetupFormatsList()
        {
            ImportExportFormat[] formats = ImportExportFormat.GetExportFormats();
            Array.Sort(formats);

            cmbExportFormat.Properties.Items.Clear();
            cmbExportFormat.Properties.Items.AddRange(formats);

            foreach (ImportExportFormat format in formats)
            {
                if (format.Settings != null)
                {
                    foreach (string name in format.Settings)
                    {
                        // Each setting a format declares is created with an empty value when
                        // missing, so the grid can show it for editing.
                        if (ProposalSettingFactory.GetFactory().GetProposalSetting(mJob, format.Code, name) == null)
                        {
                            ProposalSettingFactory.GetFactory().SaveSetting(mJob, format.Code, name, "");
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Setup and initialize the grid.
		/// </summary>
		private void SetupGrid()
		{
			mGrid = new GridControlEx();
			mGrid.Dock = DockStyle.Fill;
			panelGrid.Controls.Add(mGrid);

			mRegisterController = new RegisterController(mJob, this, ProposalSettingFactory.GetFactory(), mGrid);
			mRegisterController.AllowNewItemRow = false;
			mGrid.PrimaryView.OptionsView.ShowGroupPanel = false;
			mGrid.PrimaryView.OptionsSelection.MultiSelect = false;

			mGrid.PrimaryView.Columns["FieldName"].SortIndex = 0;
			mGrid.PrimaryView.Columns["FieldName"].SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;

			mGrid.PrimaryView.Columns["FieldName"].Width = 120;
			mGrid.PrimaryView.Columns["FieldValue"].Width = 260;

		}
		/// <summary>
		/// Set the filter for grid depending on the selected format.
		/// </summary>
		private void SetGridFilter(string formatCode)
		{
			// Always filter by section name, this way only section containing
			// setting will show up.
			Filter filter = new Filter();
			if (formatCode == null)
			{
				// Return nothing if the user has not selected a format
				filter.AddCondition("OwnerCode", DataAccess.Condition.OperatorType.EQUAL, null);
			}
			else
			{
				// Only show settings of this format
				filter.AddCondition("OwnerCode", DataAccess.Condition.OperatorType.LIKE, formatCode);
			}
			mGrid.PrimaryView.HiddenFilter = filter;
		}

		/// <summary>
		/// Handle when user select different element in drop down
		/// Update the grid to show the right result.
		/// </summary>
		private void cmbExportFormat_SelectedValueChanged(object sender, EventArgs e)
		{
			// The combo can change before SetupGrid has made the grid.
			if (mGrid != null)
			{
				string formatCode = (SelectedFormat == null) ? null : SelectedFormat.Code;
				SetGridFilter(formatCode);
			}
		}
		
		/// <summary>
		/// Handle when the user clicks the OK button.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void btnOk_Click(object sender, EventArgs e)
		{
			// OK does nothing until a format is chosen, and the chosen code is saved for this job
			// as the new default.
			if (SelectedFormat != null)
			{
				Success = true;
				ProposalSettingFactory.GetFactory().SaveSetting(mJob, "PayItemExport", "ExportFormat", SelectedFormat.Code);
				Close();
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

		public ImportExportFormat SelectedFormat
		{
			get 
			{ 
				return (cmbExportFormat.SelectedItem as ImportExportFormat);
			}
		}
	}
}
