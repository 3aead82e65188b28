/*
 * Dialog that asks which currency a job, or the library, should use by default. The user chooses
 * the base currency, a library currency, or a newly defined one. The constructor fills the format
 * combo boxes and wires the handlers. It then applies the base-currency choice, which resets the
 * fields to current-culture defaults and disables the controls for the other choices. The OK
 * button validates the input. Closing by the user is blocked until that validation has passed or
 * Cancel has been pressed. After that, SelectedCurrency builds the CurrencyInfo from whichever
 * radio button is checked, and Remember reports the check box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
	public class JobDefaultCurrencySelectionDialog : JobDefaultCurrencySelectionForm
	{
		/// <summary>
		/// Gate for closing: set by OK only when validation passes, and by Cancel unconditionally.
		/// Once true it stays true, so a later user close goes through.
		/// </summary>
		private bool mIsValidated = false;
		/// <summary>
		/// True when the dialog is for the library itself. It selects the library wording and keeps
		/// the library-currency list disabled.
		/// </summary>
		private bool mIsLibrary = false;

		public JobDefaultCurrencySelectionDialog( string jobCode, bool allowCancel )
		{
			ICurrency baseCurrency = BaseCurrencyInfo;

			// For an ordinary job the readable code is quoted in the summary. For example, a job
			// shown as ABC appears as 'ABC'.
			mIsLibrary = ( "HDLibrary" == jobCode );
			string jobText = Job.GetReadableCode( jobCode );
			if ( !mIsLibrary )
			{
				jobText = string.Format( "'{0}'", jobText );
			}

			if ( mIsLibrary )
			{
				lblTop.Text = string.Format( UIContent.JobDefaultCurrencySelectionDialogSummaryLibrary, baseCurrency.Name );
			}
			else
			{
				lblTop.Text = string.Format( UIContent.JobDefaultCurrencySelectionDialogSummaryJob, jobText, baseCurrency.Name );
			}

			rbUseUSD.Text = baseCurrency.Name;
			// The library-currency list starts empty and is filled lazily each time its drop-down
			// opens.
			Utility.ConfigureComboBox( null, cboCurrencies.Properties, new string[0], false, false );
			Utility.ConfigureComboBox( null, cboCode.Properties, CurrencyUtils.CurrencySymbols, false, false );
			Utility.ConfigureComboBox( null, cboPositiveFormat.Properties, CurrencyUtils.PositiveValuePatternDescriptions, false, false );
			Utility.ConfigureComboBox( null, cboNegativeFormat.Properties, CurrencyUtils.NegativeValuePatternDescriptions, false, false );
			Utility.ConfigureComboBox( null, cboDecimalSymbol.Properties, CurrencyUtils.SeparatorDescriptions, false, false );
			Utility.ConfigureComboBox( null, cboDigitGroupingSeparator.Properties, CurrencyUtils.SeparatorDescriptions, false, false );
			Utility.ConfigureComboBox( null, cboDigitGrouping.Properties, CurrencyUtils.DigitGroupSizeDescriptions, false, false );

			// The base-currency option is preselected, and the explicit handler call at the end
			// applies its field and enable state, because setting Checked in code raises no Click.
			rbUseUSD.Checked = true;

			foreach ( RadioButton rb in new RadioButton[] { rbUseUSD, rbUseLibrary, rbUseNew } )
			{
				rb.Click += new EventHandler( HandleRadioButtonClick );
			}
			btnClear.Click += new EventHandler( btnNew_Click );
			this.cboCurrencies.QueryPopUp += new System.ComponentModel.CancelEventHandler( this.cboCurrencies_QueryPopUp );
			cboCode.CustomDisplayText += new DevExpress.XtraEditors.Controls.CustomDisplayTextEventHandler( cboCode_CustomDisplayText );
			btnOK.Click += new EventHandler( btnOK_Click );
			if ( !allowCancel )
			{
				// Without a cancel path, the dialog can only be closed by a successful OK, or by a
				// close reason other than user closing.
				btnCancel.Visible = false;
			}
			else
			{
				btnCancel.Click += new EventHandler( btnCancel_Click );
			}

			HandleRadioButtonClick( rbUseUSD, EventArgs.Empty );
		}

		private void HandleRadioButtonClick( object sender, EventArgs e )
		{
			// Switching to base or library resets the editable fields to defaults. Switching to
			// new keeps whatever was last shown.
			if ( rbUseUSD.Checked || rbUseLibrary.Checked )
			{
				PopulateCurrencyFields( null );
			}

			// A library job cannot pick a library currency, so the list stays disabled even when
			// that option is checked.
			cboCurrencies.Enabled = ( rbUseLibrary.Checked && !mIsLibrary );
			EnableNewCurrencyControls( rbUseNew.Checked );
		}

		private void btnCancel_Click( object sender, EventArgs e )
		{
			// Marks the dialog as closable, so the OnFormClosing check lets the close through.
			this.mIsValidated = true;
		}

		private void btnOK_Click( object sender, EventArgs e )
		{
			this.mIsValidated = ValidateData();
		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			base.OnFormClosing( e );

			// Only user-initiated or unspecified closes are vetoed. Closes such as shutdown or an
			// owner closing are always allowed.
			if ( e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing )
			{
				if ( !mIsValidated )
				{
					e.Cancel = true;
				}
			}
		}

		private void cboCurrencies_QueryPopUp( object sender, System.ComponentModel.CancelEventArgs e )
		{
			RefreshCurrencyComboBox();
		}

		private void RefreshCurrencyComboBox()
		{
			// Remembers the current pick, so it can be reselected after the list is reloaded.
			string toSelect = (string)cboCurrencies.SelectedItem;

			int selectedIndex = -1;
			string[] names = GetLibraryCurrencyNames();
			if ( !string.IsNullOrEmpty( toSelect ) )
			{
				// BinarySearch is valid because GetLibraryCurrencyNames returns a sorted list. A
				// name that is no longer present yields a negative index, not a match.
				selectedIndex = Array.BinarySearch( names, toSelect );
			}

			this.cboCurrencies.Properties.Items.Clear();
			this.cboCurrencies.Properties.Items.AddRange( names );
			this.cboCurrencies.SelectedIndex = selectedIndex;
		}

		/// <summary>
		/// Reads the Name column of the library Currencies table. Any exception is swallowed, so
		/// the caller gets whatever names were collected before it, possibly none.
		/// </summary>
		private string[] GetLibraryCurrencyNames()
		{
			List<string> retVal = new List<string>();
			try
			{
				System.Data.DataTable dt = DataAccessManager.LoadTable( "HDLibrary", "Currencies" );
				if ( dt != null )
				{
					foreach ( System.Data.DataRow row in dt.Rows )
					{
						retVal.Add( DataAccessManager.GetSafeDbString( row[ "Name" ] ));
					}
					retVal.Sort();
				}
			}
			catch
			{ }
			return retVal.ToArray();
		}

		private void cboCode_CustomDisplayText( object sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e )
		{
			// Override how the CurrencySymbolInfo values are displayed.  In the
			// combobox, they should show only the currency code (e.g., "USD"), but
			// the editor should show the symbol and code (e.g., "$ USD").
			CurrencySymbolInfo info = e.Value as CurrencySymbolInfo;
			if ( info != null )
			{
				e.DisplayText = info.ToShortString();
			}
		}

		/// <summary>
		/// Wired to the Clear button: it drops the library selection and resets every field to
		/// culture defaults.
		/// </summary>
		private void btnNew_Click( object sender, EventArgs e )
		{
			cboCurrencies.SelectedIndex = -1;
			PopulateCurrencyFields( null );
		}

		private void PopulateCurrencyFields( ICurrency currency )
		{
			if ( currency != null )
			{
				txtName.Text = currency.Name;
				cboCode.SelectedItem = CurrencyUtils.GetCurrencySymbolInfo( currency.Code );
				// The field shows the inverse of the stored rate. For example, a ConversionRate of
				// 0.5 displays as 2. A zero rate is shown as 0 to avoid dividing by zero.
				if ( currency.ConversionRate == 0D )
				{
					txtRate.Text = "0";
				}
				else
				{
					txtRate.Text = ( 1D / currency.ConversionRate ).ToString();
				}
				cboPositiveFormat.SelectedItem = CurrencyUtils.GetPositiveValuePatternText( currency.PositiveValuePattern );
				cboNegativeFormat.SelectedItem = CurrencyUtils.GetNegativeValuePatternText( currency.NegativeValuePattern );
				cboDecimalSymbol.SelectedItem = CurrencyUtils.GetSeparatorText( currency.DecimalSeparator );
				cboDigitGroupingSeparator.SelectedItem = CurrencyUtils.GetSeparatorText( currency.DigitGroupingSeparator );
				cboDigitGrouping.SelectedItem = CurrencyUtils.GetDigitGroupSizeText( currency.DigitGroupSize );
			}
			else
			{
				txtName.Text = string.Empty;
				cboCode.SelectedIndex = -1;
				txtRate.Text = "1.0";
				// Default formats come from the current culture. Selecting by index assumes the
				// pattern description lists follow the numeric order of NumberFormatInfo's
				// patterns.
				cboPositiveFormat.SelectedIndex = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyPositivePattern;
				cboNegativeFormat.SelectedIndex = System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyNegativePattern;
				cboDecimalSymbol.SelectedItem = CurrencyUtils.GetSeparatorText( System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator );
				cboDigitGroupingSeparator.SelectedItem = CurrencyUtils.GetSeparatorText( System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator );
				cboDigitGrouping.SelectedItem = CurrencyUtils.GetDigitGroupSizeText( CurrencyUtils.GetDigitGroupSize( System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSizes ));
			}
		}

		/// <summary>
		/// Only the library and new choices are checked; the base currency always passes. All
		/// failures are gathered into one tab-indented warning, and the method returns true only
		/// when the list is empty.
		/// </summary>
		private bool ValidateData()
		{
			List<string> validationFailures = new List<string>();
			if ( rbUseLibrary.Checked )
			{
				if ( cboCurrencies.SelectedIndex < 0 )
				{
					validationFailures.Add( string.Format( "\t{0}", UIContent.JobDefaultCurrencyValidateLibraryCurrencyNotSelected ));
				}
			}
			else if ( rbUseNew.Checked )
			{
				CurrencyInfo newCurrency = GetCurrency();
				if ( string.IsNullOrEmpty( newCurrency.Name ))
				{
					validationFailures.Add( string.Format( "\t{0}", UIContent.JobDefaultCurrencyValidateCurrencyName ));
				}
				if ( string.IsNullOrEmpty( newCurrency.Code ))
				{
					validationFailures.Add( string.Format( "\t{0}", UIContent.JobDefaultCurrencyValidateCurrencySymbol ));
				}
				// This catches both a zero or unparsable entry, which GetCurrency turns into 0,
				// and a negative entry. For example, -2 becomes -0.5.
				if ( newCurrency.ConversionRate <= 0D )
				{
					validationFailures.Add( string.Format( "\t{0}", UIContent.JobDefaultCurrencyValidateExchangeRate ));
				}
				if ( string.IsNullOrEmpty( newCurrency.DecimalSeparator ))
				{
					validationFailures.Add( string.Format( "\t{0}", UIContent.JobDefaultCurrencyValidateDecimalSymbol ));
				}
				if ( string.IsNullOrEmpty( newCurrency.DigitGroupingSeparator ))
				{
					validationFailures.Add( string.Format( "\t{0}", UIContent.JobDefaultCurrencyValidateGroupSeparator ));
				}
			}

			if ( validationFailures.Count > 0 )
			{
				StringBuilder msg = new StringBuilder( string.Format( "{0}\n\n", UIContent.JobDefaultCurrencyValidateInvalidData ));
				msg.Append( string.Join( "\n", validationFailures.ToArray() ));
				Utility.MessageBoxShow( this, msg.ToString(), UIContent.WarningMessage, MessageBoxButtons.OK );
			}

			return validationFailures.Count == 0;
		}

		/// <summary>
		/// Builds the result for the checked option: the base currency, the library currency named
		/// by the combo selection, or a new CurrencyInfo read from the fields. It returns null if
		/// no option is checked.
		/// </summary>
		private CurrencyInfo GetCurrency()
		{
			if ( rbUseUSD.Checked )
			{
				return BaseCurrencyInfo;
			}
			else if ( rbUseLibrary.Checked )
			{
				return CurrencyUtils.GetLibraryCurrency( (string)cboCurrencies.SelectedItem );
			}
			else if ( rbUseNew.Checked )
			{
				CurrencyInfo retVal = new CurrencyInfo();
				retVal.Name = txtName.Text.Trim();
				// The code combo may hold a CurrencySymbolInfo from the list or a plain string;
				// any other value leaves Code unset, which validation reports.
				if ( cboCode.SelectedItem is CurrencySymbolInfo )
				{
					retVal.Code = ((CurrencySymbolInfo)cboCode.SelectedItem).Code;
				}
				else if ( cboCode.SelectedItem is string )
				{
					retVal.Code = (string)cboCode.SelectedItem;
				}
				double exRate = UserInterface.NumberParser.ParseDouble( txtRate.Text, null, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands );
				if ( exRate != 0D )
				{
					// The displayed rate is inverted back to the stored form. For example, an
					// entry of 4 is stored as 0.25, the reverse of PopulateCurrencyFields.
					exRate = 1D / exRate;
				}
				else
				{
					exRate = 0D;
				}
				retVal.ConversionRate = exRate;
				retVal.PositiveValuePattern = CurrencyUtils.GetPositiveValuePattern( cboPositiveFormat.SelectedItem as string );
				retVal.NegativeValuePattern = CurrencyUtils.GetNegativeValuePattern( cboNegativeFormat.SelectedItem as string );
				retVal.DecimalSeparator = CurrencyUtils.GetSeparatorValue( cboDecimalSymbol.SelectedItem as string );
				retVal.DigitGroupingSeparator = CurrencyUtils.GetSeparatorValue( cboDigitGroupingSeparator.SelectedItem as string );
				retVal.DigitGroupSize = CurrencyUtils.GetDigitGroupSizeValue( cboDigitGrouping.SelectedItem as string );

				return retVal;
			}
			return null;
		}

		private CurrencyInfo BaseCurrencyInfo
		{
			get
			{
				// Falls back to the US dollar definition when no base currency is configured.
				return Utility.BaseCurrencyInfo ?? CurrencyUtils.USDollar;
			}
		}

		public CurrencyInfo SelectedCurrency
		{
			get
			{
				// Null until the dialog has been closed through OK or Cancel. After Cancel it
				// still returns the currently chosen currency.
				if ( !this.mIsValidated )
				{
					return null;
				}
				return GetCurrency();
			}
		}

		public bool Remember
		{
			get
			{
				return chkRemember.Checked;
			}
		}
	}
}
