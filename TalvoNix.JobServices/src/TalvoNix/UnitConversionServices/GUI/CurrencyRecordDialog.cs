/*
 * Binds a currency record form to a record dialog controller. Once Init receives the controller,
 * the name, rate, code, format and separator controls and the two last-changed labels are each
 * tied to a property named by a string, and the controller then moves values between record and
 * form.
 */
using System.Windows.Forms;


using TalvoNix.UserInterface;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices;

namespace TalvoNix.UnitConversionServices.GUI
{
	public class CurrencyRecordDialog : CurrencyRecordForm, IRecordDialog
	{
		private RecordDialogController mDialogController;

		public CurrencyRecordDialog()
		{
		}

		/// <summary>
		/// Nothing is bound until this runs. The property names are string literals, so the
		/// compiler does not catch a renamed property.
		/// </summary>
		public void Init(RecordDialogController controller)
		{
			mDialogController = controller;

			mDialogController.BindControlToProperty(this.txtName, "Name");
			mDialogController.BindControlToProperty(this.txtConversionRate, "ConversionRate");
			mDialogController.BindControlToProperty(this.cboCode, "Code");
			mDialogController.BindControlToProperty(this.cboPositiveFormat, "PositiveValuePatternText");
			mDialogController.BindControlToProperty(this.cboNegativeFormat, "NegativeValuePatternText");
			mDialogController.BindControlToProperty(this.cboDecimalSymbol, "DecimalSeparatorText");
			mDialogController.BindControlToProperty(this.cboDigitGroupingSeparator, "DigitGroupingSeparatorText");
			mDialogController.BindControlToProperty(this.cboDigitGrouping, "DigitGroupSizeText");
			mDialogController.BindControlToProperty(this.lblChangedBy, "LastChangedBy");
			mDialogController.BindControlToProperty(this.lblChangedOn, "LastChanged");
		}
	}
}
