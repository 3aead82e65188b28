using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Edits a filter as a list of conditions (field, operator, value), all of which must hold.
	/// The fields are the columns given; GetColumnValueChoices, when handled, offers the values
	/// a field can take. GetFilter gives the filter entered.
	/// </summary>
	public partial class FilterForm : HDBaseForm
	{
		public delegate object[] GetColumnValueChoicesHandler(string columnName);

		public event GetColumnValueChoicesHandler GetColumnValueChoices;

		private readonly PropertyDescriptorCollection mColumns;

		public FilterForm(Filter filter, PropertyDescriptorCollection columns, bool isReadOnly)
		{
			InitializeComponent();
			mColumns = columns;

			colField.DisplayMember = "Value";
			colField.ValueMember = "Key";
			colField.DataSource = columns.Cast<PropertyDescriptor>().Select(c => new System.Collections.Generic.KeyValuePair<string, string>(c.Name, c.DisplayName)).ToList();
			colOperator.DisplayMember = "Value";
			colOperator.ValueMember = "Key";
			colOperator.DataSource = Condition.OperatorNames.ToList();

			if (filter != null)
			{
				foreach (Condition condition in filter.Conditions.OfType<Condition>())
				{
					if (columns.Find(condition.FieldName, false) != null)
						gridConditions.Rows.Add(condition.FieldName, condition.OpType, Convert.ToString(condition.FilterValue));
				}
			}

			gridConditions.ReadOnly = isReadOnly;
			gridConditions.AllowUserToAddRows = !isReadOnly;
			gridConditions.CellValueChanged += HandleCellValueChanged;
			gridConditions.CurrentCellDirtyStateChanged += delegate { if (gridConditions.IsCurrentCellDirty) gridConditions.CommitEdit(DataGridViewDataErrorContexts.Commit); };
		}

		/// <summary>
		/// A field picked for a condition offers its values (when the owner gives them) in the
		/// value cell.
		/// </summary>
		private void HandleCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex != colField.Index || GetColumnValueChoices == null)
				return;
			string columnName = gridConditions.Rows[e.RowIndex].Cells[colField.Index].Value as string;
			object[] choices = columnName == null ? null : GetColumnValueChoices(columnName);
			if (choices == null || choices.Length == 0)
				return;
			DataGridViewComboBoxCell valueCell = new DataGridViewComboBoxCell();
			valueCell.Items.AddRange(choices.Select(choice => (object)Convert.ToString(choice)).Distinct().ToArray());
			gridConditions.Rows[e.RowIndex].Cells[colValue.Index] = valueCell;
		}

		/// <summary>
		/// The conditions entered, joined with AND; rows without a field or operator are left out.
		/// </summary>
		public Filter GetFilter()
		{
			Filter filter = new Filter();
			foreach (DataGridViewRow row in gridConditions.Rows)
			{
				string fieldName = row.Cells[colField.Index].Value as string;
				object opType = row.Cells[colOperator.Index].Value;
				if (row.IsNewRow || fieldName == null || !(opType is Condition.OperatorType))
					continue;
				object value = row.Cells[colValue.Index].Value;
				PropertyDescriptor column = mColumns.Find(fieldName, false);
				if (column != null && value != null)
					value = Condition.ChangeToTargetType(value, column.PropertyType);
				filter.AddCondition(fieldName, (Condition.OperatorType)opType, Condition.BooleanType.AND, value);
			}
			return filter;
		}
	}
}
