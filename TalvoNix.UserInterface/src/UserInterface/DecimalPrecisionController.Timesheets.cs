using DevExpress.XtraGrid.Columns;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UserInterface
{
	public partial class DecimalPrecisionController
	{
		/// <summary>
		/// Formats a grid column whose values are in one currency and shown in another; the
		/// format takes the currency shown.
		/// </summary>
		public void AddGridColumn(GridColumn column, DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency, ICurrency displayCurrency)
		{
			AddGridColumn(column, decimalPrecision, fieldFormat, displayCurrency ?? currency);
		}

		/// <summary>
		/// Stops formatting a grid column (before it is removed from its view).
		/// </summary>
		public void RemoveGridColumn(GridColumn column)
		{
			if (column != null)
				mFormatInfos.Remove(column);
		}
	}
}
