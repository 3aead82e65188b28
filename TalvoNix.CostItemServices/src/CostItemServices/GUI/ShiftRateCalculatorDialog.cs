using System.Globalization;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Record dialog of a shift/rate calculator: for each of the 3 shifts and 7 days of a week the
	/// work hours and the pay hours at the 3 pay scales, with the shift, day and grand totals and
	/// the averages the calculator works out (hours per shift, shifts per day, days per week and
	/// the share of each pay scale). The cells are bound to the calculator's columns by name
	/// (Shift{1-3}Day{0-6}{WorkHours|Scale1-3}, Shift{n}Total..., TotalDay{d}..., TotalTotal...).
	/// </summary>
	public partial class ShiftRateCalculatorDialog : HDBaseForm, IRecordDialog
	{
		private static readonly string[] Kinds = { "WorkHours", "Scale1", "Scale2", "Scale3" };
		private static readonly string[] KindCaptions = { "Work hours", "Pay scale 1", "Pay scale 2", "Pay scale 3" };

		private RecordDialogController mDialogController;

		public ShiftRateCalculatorDialog()
		{
			InitializeComponent();
		}

		public void Init(RecordDialogController controller)
		{
			// The cells stay bound to the first controller's properties; a later Init only takes
			// the new controller.
			if (mDialogController != null)
			{
				mDialogController = controller;
				return;
			}
			mDialogController = controller;

			mDialogController.BindControlToProperty(txtName, "Name");
			mDialogController.BindControlToProperty(txtComments, "Comments");
			mDialogController.BindControlToProperty(lblWorkHoursPerShift, "WorkHoursPerShift");
			mDialogController.BindControlToProperty(lblPayHoursPerShift, "PayHoursPerShift");
			mDialogController.BindControlToProperty(lblShiftsPerDay, "ShiftsPerDay");
			mDialogController.BindControlToProperty(lblDaysPerWeek, "DaysPerWeek");
			mDialogController.BindControlToProperty(lblScale1, "Scale1");
			mDialogController.BindControlToProperty(lblScale2, "Scale2");
			mDialogController.BindControlToProperty(lblScale3, "Scale3");

			BuildTable();
		}

		/// <summary>
		/// One row per shift and kind of hours (and four rows of day totals), one column per day
		/// and a total column.
		/// </summary>
		private void BuildTable()
		{
			tblHours.SuspendLayout();
			tblHours.ColumnCount = 10;
			tblHours.RowCount = 1 + 4 * Kinds.Length;
			tblHours.Controls.Add(new Label { Text = "Total", AutoSize = true }, 9, 0);
			for (int day = 0; day < 7; day++)
			{
				string dayName = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[day];
				tblHours.Controls.Add(new Label { Text = dayName, AutoSize = true }, 2 + day, 0);
			}

			int row = 1;
			for (int shift = 1; shift <= 4; shift++)
			{
				bool isTotal = shift == 4;
				for (int kind = 0; kind < Kinds.Length; kind++, row++)
				{
					string shiftCaption = isTotal ? "Total" : "Shift " + shift;
					tblHours.Controls.Add(new Label { Text = kind == 0 ? shiftCaption : string.Empty, AutoSize = true }, 0, row);
					tblHours.Controls.Add(new Label { Text = KindCaptions[kind], AutoSize = true }, 1, row);
					for (int day = 0; day < 7; day++)
					{
						string column = isTotal
							? "TotalDay" + day + Kinds[kind]
							: "Shift" + shift + "Day" + day + Kinds[kind];
						AddCell(column, !isTotal, 2 + day, row);
					}
					AddCell((isTotal ? "TotalTotal" : "Shift" + shift + "Total") + Kinds[kind], false, 9, row);
				}
			}
			tblHours.ResumeLayout();
		}

		private void AddCell(string columnName, bool isEditable, int column, int row)
		{
			Control cell = isEditable
				? (Control)new TextBox { Width = 56, TextAlign = HorizontalAlignment.Right }
				: new Label { Width = 56, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
			cell.Name = columnName;
			tblHours.Controls.Add(cell, column, row);
			mDialogController.BindControlToProperty(cell, columnName);
		}
	}
}
