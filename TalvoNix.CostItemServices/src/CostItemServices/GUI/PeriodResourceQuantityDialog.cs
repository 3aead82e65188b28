using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// Edits, for the resource employments of a cost item whose cost driver is periods, the
	/// quantity of each period: one row per employment, one column per period (as many as the
	/// cost item has scheduled periods, or as the longest entry holds). An hourly employment's
	/// periods hold either resource quantities or work hours. Values gives the edited rows; the
	/// caller writes them back (and their undo). A cost item without such employments closes the
	/// dialog at once.
	/// </summary>
	public partial class PeriodResourceQuantityDialog : HDBaseForm
	{
		private const string ResourceColumnName = "Resource";
		private const string OptionColumnName = "Option";
		private const string TotalColumnName = "Total";
		private const string PeriodColumnPrefix = "Period";
		private const string QuantityOptionText = "Quantity";
		private const string WorkHoursOptionText = "Work Hours";
		private const string ValueFormat = "#,##0.###";

		private readonly List<ResourceEmployment> mEmployments = new List<ResourceEmployment>();
		private int mPeriodCount;

		public PeriodResourceQuantityDialog()
		{
			InitializeComponent();
			numPeriods.ValueChanged += delegate { SetPeriodCount((int)numPeriods.Value); };
			btnReSpread.Click += HandleReSpread;
			gridPeriods.CellValueChanged += HandleCellValueChanged;
		}

		/// <summary>
		/// The work hours of one period of the cost item: hours per shift times shifts per day
		/// times days per period.
		/// </summary>
		public static double GetHoursPerPeriod(CostItem costItem)
		{
			return costItem.HoursPerShift * costItem.ShiftsPerDay * costItem.DaysPerPeriod;
		}

		/// <summary>
		/// Whether the cost item has resource employments driven by periods.
		/// </summary>
		public static bool IsDialogSupported(CostItem costItem)
		{
			return costItem != null && GetPeriodEmployments(costItem).Any();
		}

		/// <summary>
		/// Whether the command is offered for the cost item: one that is no allocation
		/// distribution and has employments (when none is driven by periods, the command explains
		/// how to use it).
		/// </summary>
		public static bool IsMenuEnabled(CostItem costItem)
		{
			return costItem != null && !costItem.IsAllocationDistribution && costItem.HasEmployments;
		}

		private static IEnumerable<ResourceEmployment> GetPeriodEmployments(CostItem costItem)
		{
			return costItem.Employments.OfType<ResourceEmployment>()
				.Where(employment => employment.IsUsingResourcePeriods && !employment.IsAllocationDistribution);
		}

		public void Init(Job job, CostItem costItem)
		{
			lblCostItem.Text = costItem.ToString();
			mEmployments.AddRange(GetPeriodEmployments(costItem));

			gridPeriods.Columns.Add(ResourceColumnName, "Resource");
			gridPeriods.Columns[ResourceColumnName].ReadOnly = true;
			DataGridViewComboBoxColumn optionColumn = new DataGridViewComboBoxColumn();
			optionColumn.Name = OptionColumnName;
			optionColumn.HeaderText = "Periods Hold";
			optionColumn.Items.AddRange(QuantityOptionText, WorkHoursOptionText);
			gridPeriods.Columns.Add(optionColumn);
			gridPeriods.Columns.Add(TotalColumnName, "Total");
			gridPeriods.Columns[TotalColumnName].ReadOnly = true;
			gridPeriods.Columns[TotalColumnName].DefaultCellStyle.Format = ValueFormat;

			List<double[]> employmentValues = mEmployments.Select(employment => PeriodQuantityUtil.GetPeriodQuantityValues(employment.PeriodQuantityText)).ToList();
			int periodCount = Math.Max(costItem.GetScheduledNumberOfPeriods(), employmentValues.Select(values => values.Length).DefaultIfEmpty(0).Max());
			SetPeriodCount(Math.Max(1, periodCount));

			for (int index = 0; index < mEmployments.Count; index++)
			{
				ResourceEmployment employment = mEmployments[index];
				DataGridViewRow row = gridPeriods.Rows[gridPeriods.Rows.Add()];
				row.Cells[ResourceColumnName].Value = employment.Resource != null
					? employment.Resource.Code + " - " + employment.Resource.Description
					: employment.ToString();
				bool isWorkHours = employment.IsHourly && employment.PeriodQuantityOptionID == (int)Employment.ResourcePeriodQuantityOption.WorkHours;
				row.Cells[OptionColumnName].Value = isWorkHours ? WorkHoursOptionText : QuantityOptionText;
				// Only an hourly employment can take its periods as work hours.
				row.Cells[OptionColumnName].ReadOnly = !employment.IsHourly;
				double[] values = employmentValues[index];
				for (int period = 0; period < values.Length; period++)
				{
					row.Cells[PeriodColumnPrefix + period].Value = values[period];
				}
				UpdateTotal(row);
			}
		}

		/// <summary>
		/// The edited periods of each employment, in the text form the employment stores.
		/// </summary>
		public IEnumerable<ResourcePeriodValues> Values
		{
			get
			{
				List<ResourcePeriodValues> result = new List<ResourcePeriodValues>();
				for (int index = 0; index < mEmployments.Count; index++)
				{
					DataGridViewRow row = gridPeriods.Rows[index];
					bool isWorkHours = WorkHoursOptionText.Equals(row.Cells[OptionColumnName].Value);
					result.Add(new ResourcePeriodValues
					{
						EmploymentUID = mEmployments[index].UID,
						PeriodQuantityText = PeriodQuantityUtil.GetPeriodQuantityText(GetRowValues(row)),
						QuantityOption = (int)(isWorkHours ? Employment.ResourcePeriodQuantityOption.WorkHours : Employment.ResourcePeriodQuantityOption.Quantity),
					});
				}
				return result;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (gridPeriods.Rows.Count == 0)
			{
				DialogResult = DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Adds or removes period columns (before the total) so there are count of them.
		/// </summary>
		private void SetPeriodCount(int count)
		{
			for (; mPeriodCount < count; mPeriodCount++)
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.Name = PeriodColumnPrefix + mPeriodCount;
				column.HeaderText = (mPeriodCount + 1).ToString();
				column.ValueType = typeof(double);
				column.DefaultCellStyle.Format = ValueFormat;
				column.Width = 60;
				gridPeriods.Columns.Insert(gridPeriods.Columns[TotalColumnName].Index, column);
			}
			for (; mPeriodCount > count; mPeriodCount--)
			{
				gridPeriods.Columns.Remove(PeriodColumnPrefix + (mPeriodCount - 1));
			}
			if (numPeriods.Value != count)
			{
				numPeriods.Value = count;
			}
			foreach (DataGridViewRow row in gridPeriods.Rows)
			{
				UpdateTotal(row);
			}
		}

		private double[] GetRowValues(DataGridViewRow row)
		{
			double[] values = new double[mPeriodCount];
			for (int period = 0; period < mPeriodCount; period++)
			{
				object value = row.Cells[PeriodColumnPrefix + period].Value;
				values[period] = value == null || value is DBNull ? 0 : Convert.ToDouble(value);
			}
			return values;
		}

		private void SetRowValues(DataGridViewRow row, double[] values)
		{
			for (int period = 0; period < values.Length; period++)
			{
				row.Cells[PeriodColumnPrefix + period].Value = values[period];
			}
		}

		private void UpdateTotal(DataGridViewRow row)
		{
			row.Cells[TotalColumnName].Value = GetRowValues(row).Sum();
		}

		private void HandleCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex >= 0 && gridPeriods.Columns[e.ColumnIndex].Name.StartsWith(PeriodColumnPrefix))
			{
				UpdateTotal(gridPeriods.Rows[e.RowIndex]);
			}
		}

		/// <summary>
		/// Spreads a quantity over the periods of the current row: evenly over all periods, or over
		/// the periods that hold a quantity, in proportion to what they hold.
		/// </summary>
		private void HandleReSpread(object sender, EventArgs e)
		{
			DataGridViewRow row = gridPeriods.CurrentRow;
			if (row == null)
			{
				return;
			}
			double[] values = GetRowValues(row);
			using (PeriodResourceQuantityReSpreadDialog dialog = new PeriodResourceQuantityReSpreadDialog())
			{
				dialog.Init(values.Sum());
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				double quantity = dialog.QuantityToSpread;
				if (dialog.ApplyToAllColumns)
				{
					values = Enumerable.Repeat(quantity / values.Length, values.Length).ToArray();
				}
				else
				{
					values = PeriodQuantityUtil.GetPeriodQuantityValues(PeriodQuantityUtil.GetPeriodQuantityText(values), quantity);
				}
			}
			SetRowValues(row, values);
			UpdateTotal(row);
		}
	}
}
