using System;
using TalvoNix.CommonStrings;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Controls and holds the selections made in the PeriodResourceQuantityReSpreadForm.
    /// Both 'ApplyToAllColumns' and 'QuantityToSpread' are exposed publicly for setting
    /// and retrieving information about the state of the dialog.
    /// </summary>
    public class PeriodResourceQuantityReSpreadDialog : PeriodResourceQuantityReSpreadForm
    {
        private const string UserPreferenceAllColumns = "PeriodResourceQuantityReSpreadDialog_ApplyToAllColumns";

        public PeriodResourceQuantityReSpreadDialog()
        {
        }

        /// <summary>
        /// Prepares the form for opening.
        /// </summary>
        /// <param name="initialQuantity">The initial value to display in the quantity text box. Should be NaN if no quantity to show.</param>
        public void Init(double initialQuantity)
        {
            // Decimal precision.
            mDpController.AddControl(txtQuantity, DecimalPrecision.Quantity);

            // Show the initial quantity.
            if (!double.IsNaN(initialQuantity))
            {
                // ToString uses the current culture, as does the TryParse in QuantityToSpread, so
                // the displayed value parses back the same way.
                txtQuantity.Text = initialQuantity.ToString();
            }

            // Load user preferences.
            ApplyToAllColumns = UserPreferences.IsCheckedByDefault(UserPreferenceAllColumns, true);

            // Listen for closure.
            btnOK.Click += new EventHandler(btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The preference is saved only on OK, so cancelling leaves the stored choice
            // unchanged.
            UserPreferences.SaveBooleanSetting(ApplyToAllColumns, UserPreferenceAllColumns, true);
        }

        /// <summary>
        /// Expose the current selection, true if all columns.
        /// </summary>
        public bool ApplyToAllColumns
        {
            get { return rbAll.Checked; }
            set
            {
                rbAll.Checked = value;
                // Both buttons are set explicitly so the pair stays consistent even before the
                // form is shown.
                rbContributing.Checked = !value;
            }
        }

        /// <summary>
        /// Expose the quantity to spread value.
        /// </summary>
        public double QuantityToSpread
        {
            get
            {
                double quantity;
                // A failed parse leaves quantity at 0, so empty or invalid text returns 0 rather
                // than throwing.
                double.TryParse(txtQuantity.Text, out quantity);
                return quantity;
            }
            private set
            {
                txtQuantity.Text = value.ToString();
            }
        }
    }
}
