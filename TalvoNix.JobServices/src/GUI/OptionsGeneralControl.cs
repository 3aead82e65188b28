/*
 * Builds the general options page in code, mixing standard WinForms check boxes, spinners and
 * radio buttons with DevExpress ComboBoxEdit editors for language, visual style and default form,
 * all stacked in one scrolling column. The fields are public and no items, values or handlers are
 * set here, so the host fills the combo lists, sets the current values and reads them back. All
 * five radio buttons share the one flow panel as their parent, so checking any one of them clears
 * the other four.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The general page of the options dialog: auto save, language, visual style, default window, register and navigator settings.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class OptionsGeneralControl : UserControl
	{
		public CheckBox chkAutoSave;
		/// <summary>
		/// ComboBoxEdit is a DevExpress editor, so its choices go into Properties.Items rather than
		/// an Items property of the control.
		/// </summary>
		public ComboBoxEdit cboLanguage;
		public ComboBoxEdit cboVisualStyle;
		public ComboBoxEdit cboDefaultForm;
		/// <summary>
		/// Minimum stays at the default 0 and DecimalPlaces at 0, so the interval is a whole number
		/// of minutes from 0 to 1000; 0 is not ruled out here.
		/// </summary>
		public NumericUpDown udIntervalMinutes;
		public CheckBox chkLiveRegisterScrolling;
		public CheckBox chkAlignMatchColumns;
		public CheckBox chkEmployedAssembliesCollapsed;
		/// <summary>
		/// Like the interval, this count takes whole values from 0 to 1000 and is not checked
		/// further here.
		/// </summary>
		public NumericUpDown udDetailViewRowCount;
		public CheckBox cbGroupSummaryInGroupRow;
		public RadioButton rbJobCode;
		public RadioButton rbShowDescription;
		public RadioButton rbShowCodeAndDescription;
		public RadioButton rbNavOpenedBy;
		public RadioButton rbNavMostRecent;

		public OptionsGeneralControl()
		{
			chkAutoSave = new CheckBox { Name = "chkAutoSave", Text = "Auto Save", AutoSize = true };
			// The three combo editors get a fixed width of 300 and no items, so they show empty
			// until the host fills them.
			cboLanguage = new ComboBoxEdit { Name = "cboLanguage", Width = 300 };
			cboVisualStyle = new ComboBoxEdit { Name = "cboVisualStyle", Width = 300 };
			cboDefaultForm = new ComboBoxEdit { Name = "cboDefaultForm", Width = 300 };
			udIntervalMinutes = new NumericUpDown { Name = "udIntervalMinutes", Width = 80, Maximum = 1000 };
			chkLiveRegisterScrolling = new CheckBox { Name = "chkLiveRegisterScrolling", Text = "Live Register Scrolling", AutoSize = true };
			chkAlignMatchColumns = new CheckBox { Name = "chkAlignMatchColumns", Text = "Align Match Columns", AutoSize = true };
			chkEmployedAssembliesCollapsed = new CheckBox { Name = "chkEmployedAssembliesCollapsed", Text = "Employed Assemblies Collapsed", AutoSize = true };
			udDetailViewRowCount = new NumericUpDown { Name = "udDetailViewRowCount", Width = 80, Maximum = 1000 };
			cbGroupSummaryInGroupRow = new CheckBox { Name = "cbGroupSummaryInGroupRow", Text = "Group Summary In Group Row", AutoSize = true };
			rbJobCode = new RadioButton { Name = "rbJobCode", Text = "Job Code", AutoSize = true };
			rbShowDescription = new RadioButton { Name = "rbShowDescription", Text = "Show Description", AutoSize = true };
			rbShowCodeAndDescription = new RadioButton { Name = "rbShowCodeAndDescription", Text = "Show Code And Description", AutoSize = true };
			rbNavOpenedBy = new RadioButton { Name = "rbNavOpenedBy", Text = "Nav Opened By", AutoSize = true };
			rbNavMostRecent = new RadioButton { Name = "rbNavMostRecent", Text = "Nav Most Recent", AutoSize = true };
			// TopDown with WrapContents off puts the twenty children in a single column, and
			// AutoScroll shows a vertical scroll bar once they pass the 420 pixel height.
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(chkAutoSave);
			// Each caption is an unnamed label placed directly before its editor, so only the
			// order of these Add calls ties a caption to its control.
			layout.Controls.Add(new Label { Text = "Language:", AutoSize = true });
			layout.Controls.Add(cboLanguage);
			layout.Controls.Add(new Label { Text = "Visual Style:", AutoSize = true });
			layout.Controls.Add(cboVisualStyle);
			layout.Controls.Add(new Label { Text = "Default Form:", AutoSize = true });
			layout.Controls.Add(cboDefaultForm);
			layout.Controls.Add(new Label { Text = "Interval Minutes:", AutoSize = true });
			layout.Controls.Add(udIntervalMinutes);
			layout.Controls.Add(chkLiveRegisterScrolling);
			layout.Controls.Add(chkAlignMatchColumns);
			layout.Controls.Add(chkEmployedAssembliesCollapsed);
			layout.Controls.Add(new Label { Text = "Detail View Row Count:", AutoSize = true });
			layout.Controls.Add(udDetailViewRowCount);
			layout.Controls.Add(cbGroupSummaryInGroupRow);
			// The three job display choices come first and the two navigator choices after them,
			// but since all five share a parent only one of the five can be checked at once.
			layout.Controls.Add(rbJobCode);
			layout.Controls.Add(rbShowDescription);
			layout.Controls.Add(rbShowCodeAndDescription);
			layout.Controls.Add(rbNavOpenedBy);
			layout.Controls.Add(rbNavMostRecent);
			Controls.Add(layout);
			Name = "OptionsGeneralControl";
			// The panel is docked to fill, so this is only the starting size and the column
			// follows any size the host gives.
			Size = new Size(460, 420);
		}
	}
}
