using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList.Columns;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Grid, tree list and lookup columns shown at a decimal precision and format: their display
	/// format is set from the precision and format (and currency) given, and kept with the
	/// other formatted controls.
	/// </summary>
	public partial class DecimalPrecisionController
	{
		public void AddGridColumn(GridColumn column, DecimalPrecision decimalPrecision, FieldFormat fieldFormat = FieldFormat.None, ICurrency currency = null)
		{
			FormatInfo info = SetColumnFormat(column, decimalPrecision, fieldFormat, currency);
			column.DisplayFormat.FormatType = FormatType.Numeric;
			column.DisplayFormat.FormatString = info.GetFormatString(out System.IFormatProvider provider);
			column.DisplayFormat.Format = provider;
		}

		public void AddTreeListColumn(TreeListColumn column, DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency = null)
		{
			if (column == null)
				return;
			FormatInfo info = SetColumnFormat(column, decimalPrecision, fieldFormat, currency);
			column.Format.FormatType = FormatType.Numeric;
			column.Format.FormatString = info.GetFormatString(out System.IFormatProvider provider);
			column.Format.Format = provider;
		}

		/// <summary>
		/// Shows the amounts of the currency tree list columns in the given currency.
		/// </summary>
		public void RefreshCurrencyFormattedTreeListColumns(ICurrency currency)
		{
			foreach (KeyValuePair<object, FormatInfo> entry in mFormatInfos.Where(e => e.Key is TreeListColumn && e.Value.IsCurrency).ToList())
				AddTreeListColumn((TreeListColumn)entry.Key, entry.Value.DecimalPrecision, entry.Value.FieldFormat, currency);
		}

		public void AddLookUpColumn(LookUpColumnInfo column, DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency = null)
		{
			FormatInfo info = SetColumnFormat(column, decimalPrecision, fieldFormat, currency);
			column.FormatType = FormatType.Numeric;
			column.FormatString = info.GetFormatString(out System.IFormatProvider provider);
		}

		private FormatInfo SetColumnFormat(object column, DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency)
		{
			FormatInfo info = new FormatInfo(decimalPrecision, fieldFormat, currency);
			mFormatInfos[column] = info;
			return info;
		}
	}
}
