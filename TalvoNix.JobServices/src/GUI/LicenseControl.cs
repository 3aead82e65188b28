/*
 * Builds the license page entirely in code: two detail-view lists, a day counter, four buttons and
 * a set of status labels, all stacked in one scrolling column that fills the control. Every widget
 * is a public field and nothing here fills a list, sets a label or wires a click, so the host
 * supplies all data and behavior. The column headers are created on their own and attached to
 * their lists only after layout, which fixes the column order the host must follow when adding
 * rows.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The licenses page of the options dialog: the licenses, the borrowed licenses and borrowing.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class LicenseControl : UserControl
	{
		public ListView lvwLicenses;
		public ListView lvwBorrowed;
		public NumericUpDown nudDays;
		public Button btnBorrow;
		public Button btnReturn;
		public Button btnRefresh;
		public Button btnReactivate;
		public ColumnHeader colLicenses;
		public ColumnHeader colAvailable;
		public ColumnHeader colBorrowDaysRemaining;
		public ColumnHeader colExpiration;
		public Label lblLicenseType;
		public Label lblCompanyName;
		public Label lblUserName;
		public Label lblSerialNumber;
		public Label lblExpiration;
		public GroupBox grpLicenses;
		public Label lblBorrowLimit;
		public Label lblDemo;

		public LicenseControl()
		{
			// Full-row select with HideSelection off keeps the chosen row highlighted after focus
			// moves to a button such as Borrow or Return.
			lvwLicenses = new ListView { Name = "lvwLicenses", View = View.Details, FullRowSelect = true, HideSelection = false, Width = 420, Height = 140 };
			lvwBorrowed = new ListView { Name = "lvwBorrowed", View = View.Details, FullRowSelect = true, HideSelection = false, Width = 420, Height = 140 };
			// Minimum stays at the default 0 and DecimalPlaces at 0, so the day count is a whole
			// number from 0 to 1000, and 0 is not excluded here.
			nudDays = new NumericUpDown { Name = "nudDays", Width = 80, Maximum = 1000 };
			btnBorrow = new Button { Name = "btnBorrow", Text = "Borrow", AutoSize = true };
			btnReturn = new Button { Name = "btnReturn", Text = "Return", AutoSize = true };
			btnRefresh = new Button { Name = "btnRefresh", Text = "Refresh", AutoSize = true };
			btnReactivate = new Button { Name = "btnReactivate", Text = "Reactivate", AutoSize = true };
			colLicenses = new ColumnHeader { Text = "Licenses", Width = 120 };
			colAvailable = new ColumnHeader { Text = "Available", Width = 120 };
			colBorrowDaysRemaining = new ColumnHeader { Text = "Borrow Days Remaining", Width = 120 };
			colExpiration = new ColumnHeader { Text = "Expiration", Width = 120 };
			lblLicenseType = new Label { Name = "lblLicenseType", AutoSize = true };
			lblCompanyName = new Label { Name = "lblCompanyName", AutoSize = true };
			lblUserName = new Label { Name = "lblUserName", AutoSize = true };
			lblSerialNumber = new Label { Name = "lblSerialNumber", AutoSize = true };
			lblExpiration = new Label { Name = "lblExpiration", AutoSize = true };
			// The group box is 24 pixels high and nothing is added to it, so it shows only its
			// caption.
			grpLicenses = new GroupBox { Name = "grpLicenses", Text = "Licenses", Width = 400, Height = 24 };
			lblBorrowLimit = new Label { Name = "lblBorrowLimit", AutoSize = true };
			lblDemo = new Label { Name = "lblDemo", AutoSize = true };
			// TopDown with WrapContents off puts every child in a single column, and AutoScroll
			// adds a scroll bar when that column outgrows the control instead of cutting off the
			// lower widgets.
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(lvwLicenses);
			layout.Controls.Add(lvwBorrowed);
			// The Days caption has no field, so code outside cannot reach it.
			layout.Controls.Add(new Label { Text = "Days:", AutoSize = true });
			layout.Controls.Add(nudDays);
			layout.Controls.Add(btnBorrow);
			layout.Controls.Add(btnReturn);
			layout.Controls.Add(btnRefresh);
			layout.Controls.Add(btnReactivate);
			layout.Controls.Add(lblLicenseType);
			layout.Controls.Add(lblCompanyName);
			layout.Controls.Add(lblUserName);
			layout.Controls.Add(lblSerialNumber);
			layout.Controls.Add(lblExpiration);
			layout.Controls.Add(grpLicenses);
			layout.Controls.Add(lblBorrowLimit);
			layout.Controls.Add(lblDemo);
			// AddRange keeps array order, so in lvwLicenses index 0 is Licenses and index 1 is
			// Available; SubItems added by the host must follow that order.
			lvwLicenses.Columns.AddRange(new ColumnHeader[] { colLicenses, colAvailable });
			// In lvwBorrowed index 0 is days remaining and index 1 is expiration.
			lvwBorrowed.Columns.AddRange(new ColumnHeader[] { colBorrowDaysRemaining, colExpiration });
			Controls.Add(layout);
			Name = "LicenseControl";
			Size = new Size(460, 420);
		}
	}
}
