using System;
using System.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.UserInterface
{
	public partial class GridViewEx
	{
		/// <summary>
		/// Gives the values listed in the filter drop-down of a column, in place of the values of
		/// the rows loaded (for a view that shows only part of its data).
		/// </summary>
		public delegate object[] GetFilterPopupValuesEventHandler(object sender, GridColumn column);

		private GetFilterPopupValuesEventHandler mGetFilterPopupValues;

		public event GetFilterPopupValuesEventHandler OnGetFilterPopupValues
		{
			add
			{
				if (mGetFilterPopupValues == null)
					ShowFilterPopupListBox += HandleShowFilterPopupValues;
				mGetFilterPopupValues += value;
			}
			remove
			{
				mGetFilterPopupValues -= value;
				if (mGetFilterPopupValues == null)
					ShowFilterPopupListBox -= HandleShowFilterPopupValues;
			}
		}

		private void HandleShowFilterPopupValues(object sender, FilterPopupListBoxEventArgs e)
		{
			object[] values = mGetFilterPopupValues?.Invoke(this, e.Column);
			if (values != null)
			{
				e.ComboBox.Items.Clear();
				foreach (object value in values)
					e.ComboBox.Items.Add(value);
			}
		}

		/// <summary>
		/// Raised after BestFitColumns has fitted the columns.
		/// </summary>
		public event EventHandler AfterBestFitColumns;

		public new void BestFitColumns()
		{
			base.BestFitColumns();
			AfterBestFitColumns?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// How far the view is scrolled to the right, in pixels (LeftCoord).
		/// </summary>
		public int HScrollPosition
		{
			get { return LeftCoord; }
			set { LeftCoord = value; }
		}

		/// <summary>
		/// The height of the column header row as shown: the height set, else one line of the
		/// header font.
		/// </summary>
		public int ActualColumnPanelRowHeight
		{
			get
			{
				if (ColumnPanelRowHeight > 0)
					return ColumnPanelRowHeight;
				Font font = Appearance.HeaderPanel.Font ?? GridControl?.Font ?? System.Windows.Forms.Control.DefaultFont;
				return font.Height + 6;
			}
		}
	}
}
