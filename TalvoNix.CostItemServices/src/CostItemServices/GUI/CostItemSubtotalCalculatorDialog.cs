/*
 * Shows cost and man-hour subtotals and derives per-unit figures from a quantity the user types.
 * The constructor fixes the two subtotals and the display currency, sets the quantity to 1 and
 * calculates once; after that each edit of the quantity is parsed again and triggers a new
 * calculation.
 */
using System;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
	public class CostItemSubtotalCalculatorDialog : CostItemSubtotalCalculatorForm
	{
		private readonly double mTotalCostSubTotal;
		private readonly double mManHoursSubTotal;
		private readonly string mFormatString;
		private readonly Currency mCurrency;

		private double mUnitCostSubTotal;
		private double mQuantity;
		private double mManHoursPerUnit;
		private double mUnitsPerManHour;

		private const double InvalidResult = 0.0;

		public CostItemSubtotalCalculatorDialog(Job job, string costColumnName, double costSubTotal, double mhSubTotal, Currency currency)
		{
			mTotalCostSubTotal = costSubTotal;
			mManHoursSubTotal = mhSubTotal;
			mQuantity = 1.0;

			if (this.DecimalPrecisionController != null)
				this.DecimalPrecisionController.AddControl(txtQuantity, DecimalPrecision.Quantity, FieldFormat.Number);

			mFormatString = DecimalPrecisionController.GetFormatString(DecimalPrecision.Quantity, FieldFormat.Number);

			// The job's display currency is used; the passed-in currency serves only when that is
			// null.
			Currency cur = CurrencyFactory.GetFactory().GetDisplayCurrency(job);
			if (cur != null)
				mCurrency = cur;
			else
				mCurrency = currency;

			lblColumnName.Text = CostItemFactory.GetFactory().GetColumnInfo(costColumnName).CleanCaption;
			lblColumnManHours.Text = CostItemFactory.GetFactory().GetColumnInfo("ManHoursSummary").CleanCaption;
			txtQuantity.Text = mQuantity.ToString(mFormatString);
			txtQuantity.Focus();
			CalculateSubTotals();

			// Subscribed after the first text is set, so that assignment does not run a second
			// calculation.
			txtQuantity.TextChanged += HandleQuantityTextChanged;
		}
		private void HandleQuantityTextChanged(object sender, EventArgs e)
		{
			// Text that does not parse counts as quantity 0, which shows the per-unit results as
			// 0.
			if (!Double.TryParse(txtQuantity.Text, out mQuantity))
				mQuantity = InvalidResult;
			CalculateSubTotals();
		}

		private void CalculateSubTotals()
		{
			// Example: cost 1000, man-hours 50 and quantity 4 give unit cost 250, 12.5 man-hours
			// per unit and 0.08 units per man-hour. A zero quantity or zero man-hours gives 0
			// instead of dividing.
			if (!BusinessObject.IsZero(mQuantity))
			{
				mUnitCostSubTotal = mTotalCostSubTotal/mQuantity;
				mManHoursPerUnit = mManHoursSubTotal/mQuantity;
			}
			else
			{
				mManHoursPerUnit = mUnitCostSubTotal = InvalidResult;
			}
			if (!BusinessObject.IsZero(mManHoursSubTotal))
			{
				mUnitsPerManHour = mQuantity/mManHoursSubTotal;
			}
			else
			{
				mUnitsPerManHour = InvalidResult;
			}
			// Cost figures are converted to the display currency and shown with two decimals;
			// man-hour figures use the quantity format.
			lblColumnTotal.Text = DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.Currency, mCurrency, CurrencyValue.GetDisplayValue(mTotalCostSubTotal, mCurrency));
			lblUCSubtotal.Text = DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.Currency, mCurrency, CurrencyValue.GetDisplayValue(mUnitCostSubTotal, mCurrency));
			lblManHoursTotal.Text = mManHoursSubTotal.ToString(mFormatString);
			lblMHdivUCSubtotal.Text = mManHoursPerUnit.ToString(mFormatString);
			lblUCdivMHSubtotal.Text = mUnitsPerManHour.ToString(mFormatString);
		}
	}
}
