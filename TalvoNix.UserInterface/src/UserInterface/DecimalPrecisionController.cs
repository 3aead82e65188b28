using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Shows numbers at a decimal precision and in a field format. The static members turn a
	/// precision and format into a .NET format string and format values; an instance keeps the
	/// controls and columns of one window formatted: a bound control through its binding, any
	/// other control whenever its text is set while it has no focus, and when the user leaves it.
	/// The value a control held before rounding is kept in PreformatValue.
	/// </summary>
	public partial class DecimalPrecisionController : IDisposable
	{
		/// <summary>
		/// The digits used for DecimalPrecision.Calculated: every digit a double carries.
		/// </summary>
		private const int CalculatedDigits = 15;

		/// <summary>
		/// A control showing this text shows differing values and is not formatted.
		/// </summary>
		public static string VariationText { get; set; }

		private static EventHandler sChanged;
		private static bool sListening;

		/// <summary>
		/// Raised when the user's decimal precision settings change.
		/// </summary>
		public static event EventHandler Changed
		{
			add
			{
				if (!sListening)
				{
					AppConfiguration.Instance.DecimalPrecisionUpdated += (sender, e) => sChanged?.Invoke(sender, EventArgs.Empty);
					sListening = true;
				}
				sChanged += value;
			}
			remove { sChanged -= value; }
		}

		/// <summary>
		/// A precision, format and currency for one control or column.
		/// </summary>
		public class FormatInfo
		{
			public FormatInfo(DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency = null)
			{
				DecimalPrecision = decimalPrecision;
				FieldFormat = fieldFormat;
				Currency = currency;
			}

			public DecimalPrecision DecimalPrecision { get; }
			public FieldFormat FieldFormat { get; }
			public ICurrency Currency { get; }

			public string GetFormatString(out IFormatProvider formatProvider)
			{
				return DecimalPrecisionController.GetFormatString(DecimalPrecision, FieldFormat, Currency, out formatProvider);
			}

			/// <summary>
			/// Whether the values are amounts of money (a currency format or a currency given).
			/// </summary>
			public bool IsCurrency
			{
				get { return Currency != null || FieldFormat == FieldFormat.Currency || FieldFormat == FieldFormat.Amount; }
			}

			public string FormatString
			{
				get
				{
					IFormatProvider formatProvider;
					return GetFormatString(out formatProvider);
				}
			}

			/// <summary>
			/// The number format of the currency (symbol and separators) the values are shown in.
			/// </summary>
			public IFormatProvider CurrencyFormatProvider
			{
				get
				{
					IFormatProvider formatProvider;
					GetFormatString(out formatProvider);
					return formatProvider;
				}
			}

			public string Format(object value)
			{
				return FormatValue(DecimalPrecision, FieldFormat, Currency, value);
			}

			/// <summary>
			/// The number of decimals for a precision: a fixed count, the user's setting, or
			/// every digit for Calculated; -1 for None, which leaves values unformatted.
			/// </summary>
			public static int GetPrecision(DecimalPrecision decimalPrecision, FieldFormat fieldFormat, out FieldFormat format)
			{
				// An amount is written as money, a balanced value as a number.
				format = fieldFormat == FieldFormat.Amount ? FieldFormat.Currency : fieldFormat == FieldFormat.BalancedValue ? FieldFormat.Number : fieldFormat;
				switch (decimalPrecision)
				{
					case DecimalPrecision.None: return -1;
					case DecimalPrecision.Zero: return 0;
					case DecimalPrecision.One: return 1;
					case DecimalPrecision.Two: return 2;
					case DecimalPrecision.Three: return 3;
					case DecimalPrecision.Four: return 4;
					case DecimalPrecision.Five: return 5;
					case DecimalPrecision.Six: return 6;
					case DecimalPrecision.Quantity: return AppConfiguration.Instance.QuantityPrecision;
					case DecimalPrecision.UnitCost: return AppConfiguration.Instance.UnitCostPrecision;
					case DecimalPrecision.CostSummary: return AppConfiguration.Instance.CostSummaryPrecision;
					case DecimalPrecision.ShortPercent: return AppConfiguration.Instance.ShortPercentPrecision;
					case DecimalPrecision.Integer: return AppConfiguration.Instance.IntegerPrecision;
					case DecimalPrecision.CurrencyRate: return AppConfiguration.Instance.CurrencyRatePrecision;
					// Hours, man-hours and durations (days, shifts) are shown to the hundredth.
					case DecimalPrecision.Hours:
					case DecimalPrecision.ManHours:
					case DecimalPrecision.Duration: return 2;
					// Productivity rates and factors are small numbers: four decimals.
					case DecimalPrecision.UnitsPerManHour:
					case DecimalPrecision.ManHoursPerUnit:
					case DecimalPrecision.Factor: return 4;
					// A conversion rate between currencies.
					case DecimalPrecision.Conversion: return AppConfiguration.Instance.CurrencyRatePrecision;
					// An average of quantities.
					case DecimalPrecision.Average: return AppConfiguration.Instance.QuantityPrecision;
					// Low, medium and high precision.
					case DecimalPrecision.Low: return 0;
					case DecimalPrecision.MED: return 2;
					case DecimalPrecision.High: return 4;
					// Spreads and shares of a set of values.
					case DecimalPrecision.Variance:
					case DecimalPrecision.StdDev:
					case DecimalPrecision.Statistics: return AppConfiguration.Instance.LongPercentPrecision;
					case DecimalPrecision.GrossMargin: return AppConfiguration.Instance.ShortPercentPrecision;
					default: return CalculatedDigits;
				}
			}
		}

		public static string GetFormatString(DecimalPrecision decimalPrecision, FieldFormat fieldFormat)
		{
			IFormatProvider formatProvider;
			return GetFormatString(decimalPrecision, fieldFormat, null, out formatProvider);
		}

		/// <summary>
		/// The format string for String.Format-style "{0:...}" use, e.g. "N2" for Two/Number, "C0"
		/// for Zero/Currency, "P1" for One/Percent (the value is a fraction: 0.125 shows 12.5 %),
		/// "F3" for Three/None. Calculated shows up to 15 decimals without trailing zeros. The
		/// provider carries the currency's symbol and separators; null without a currency.
		/// An empty string means "no formatting" (precision None, or FieldFormat.Text).
		/// </summary>
		public static string GetFormatString(DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency, out IFormatProvider formatProvider)
		{
			formatProvider = currency == null ? null : GetNumberFormat(currency);
			FieldFormat format;
			int digits = FormatInfo.GetPrecision(decimalPrecision, fieldFormat, out format);
			if (digits < 0 || format == FieldFormat.Text)
				return string.Empty;
			if (decimalPrecision == DecimalPrecision.Calculated)
			{
				string fraction = "0." + new string('#', digits);
				switch (format)
				{
					case FieldFormat.Number: return "#,##" + fraction;
					case FieldFormat.Currency: return "¤#,##" + fraction;
					case FieldFormat.Percent: return "#,##" + fraction + "%";
					case FieldFormat.AlwaysSignedPercent: return "+#,##" + fraction + "%;-#,##" + fraction + "%;" + fraction + "%";
					default: return fraction;
				}
			}
			switch (format)
			{
				case FieldFormat.Number: return "N" + digits;
				case FieldFormat.Currency: return "C" + digits;
				case FieldFormat.Percent: return "P" + digits;
				case FieldFormat.AlwaysSignedPercent:
					string percent = "#,##0" + (digits > 0 ? "." + new string('0', digits) : string.Empty) + "%";
					return "+" + percent + ";-" + percent + ";" + percent;
				default: return "F" + digits;
			}
		}

		/// <summary>
		/// The number format of a currency: its code as symbol, its separators, group size and
		/// patterns.
		/// </summary>
		public static NumberFormatInfo GetNumberFormat(ICurrency currency)
		{
			NumberFormatInfo info = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
			if (!string.IsNullOrEmpty(currency.Code))
				info.CurrencySymbol = currency.Code;
			if (!string.IsNullOrEmpty(currency.DecimalSeparator))
			{
				info.CurrencyDecimalSeparator = currency.DecimalSeparator;
				info.NumberDecimalSeparator = currency.DecimalSeparator;
				info.PercentDecimalSeparator = currency.DecimalSeparator;
			}
			if (!string.IsNullOrEmpty(currency.DigitGroupingSeparator))
			{
				info.CurrencyGroupSeparator = currency.DigitGroupingSeparator;
				info.NumberGroupSeparator = currency.DigitGroupingSeparator;
				info.PercentGroupSeparator = currency.DigitGroupingSeparator;
			}
			if (currency.DigitGroupSize > 0)
			{
				info.CurrencyGroupSizes = new[] { currency.DigitGroupSize };
				info.NumberGroupSizes = new[] { currency.DigitGroupSize };
			}
			if (currency.PositiveValuePattern >= 0 && currency.PositiveValuePattern <= 3)
				info.CurrencyPositivePattern = currency.PositiveValuePattern;
			if (currency.NegativeValuePattern >= 0 && currency.NegativeValuePattern <= 15)
				info.CurrencyNegativePattern = currency.NegativeValuePattern;
			return info;
		}

		/// <summary>
		/// The value as text at the precision and format asked. Null and DBNull give "", text is
		/// returned as it is, and a value that is no number is written with ToString().
		/// </summary>
		public static string FormatValue(DecimalPrecision decimalPrecision, FieldFormat fieldFormat, ICurrency currency, object value)
		{
			if (value == null || value is DBNull)
				return string.Empty;
			if (value is string)
				return (string)value;
			IFormatProvider formatProvider;
			string format = GetFormatString(decimalPrecision, fieldFormat, currency, out formatProvider);
			IFormattable formattable = value as IFormattable;
			if (formattable == null || format.Length == 0 || !IsNumber(value))
				return value.ToString();
			return formattable.ToString(format, formatProvider ?? CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The value shown with the given number of decimals in the format (number, currency,
		/// percent ...).
		/// </summary>
		public static string FormatValue(int decimals, FieldFormat fieldFormat, ICurrency currency, object value)
		{
			if (value == null || value is DBNull)
				return string.Empty;
			IFormattable formattable = value as IFormattable;
			if (formattable == null || !IsNumber(value))
				return value.ToString();
			IFormatProvider formatProvider;
			string format = GetFormatString(DecimalPrecision.Two, fieldFormat, currency, out formatProvider);
			// The format of two decimals is taken and its decimal count replaced.
			format = System.Text.RegularExpressions.Regex.Replace(format, @"^([A-Za-z])\d+$", "${1}" + Math.Max(0, decimals));
			return formattable.ToString(format, formatProvider ?? CultureInfo.CurrentCulture);
		}

		private static bool IsNumber(object value)
		{
			return value is double || value is float || value is decimal || value is int || value is long ||
				value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;
		}

		/// <summary>
		/// Reads a number as the user or a formatter wrote it: with group separators, a currency
		/// symbol, or a percent sign (then the fraction is returned: "12.5 %" gives 0.125).
		/// </summary>
		public static bool TryParse(string text, FieldFormat fieldFormat, ICurrency currency, out double value)
		{
			NumberFormatInfo info = currency == null ? CultureInfo.CurrentCulture.NumberFormat : GetNumberFormat(currency);
			string trimmed = (text ?? string.Empty).Trim();
			bool percent = false;
			if (trimmed.EndsWith(info.PercentSymbol))
			{
				trimmed = trimmed.Substring(0, trimmed.Length - info.PercentSymbol.Length).Trim();
				percent = true;
			}
			if (!double.TryParse(trimmed, NumberStyles.Any, info, out value))
				return false;
			if (percent || fieldFormat == FieldFormat.Percent || fieldFormat == FieldFormat.AlwaysSignedPercent)
				value /= 100;
			return true;
		}

		#region Controls of one window

		private readonly Dictionary<object, FormatInfo> mFormatInfos = new Dictionary<object, FormatInfo>();
		private bool mFormatting;

		/// <summary>
		/// True once a control was formatted; LastFormattedControl is that control and
		/// PreformatValue the value it had before rounding.
		/// </summary>
		public bool HasFormatted { get; private set; }
		public object LastFormattedControl { get; private set; }
		public object PreformatValue { get; private set; }

		public bool Contains(object controlOrColumn)
		{
			return controlOrColumn != null && mFormatInfos.ContainsKey(controlOrColumn);
		}

		public FormatInfo GetFormatInfo(object controlOrColumn)
		{
			FormatInfo info;
			return controlOrColumn != null && mFormatInfos.TryGetValue(controlOrColumn, out info) ? info : null;
		}

		/// <summary>
		/// Keeps the control's number shown at the precision and format given. A control added
		/// again takes the new settings.
		/// </summary>
		public FormatInfo AddControl(Control control, DecimalPrecision decimalPrecision, FieldFormat fieldFormat = FieldFormat.None, ICurrency currency = null)
		{
			bool known = mFormatInfos.ContainsKey(control);
			FormatInfo formatInfo = new FormatInfo(decimalPrecision, fieldFormat, currency);
			mFormatInfos[control] = formatInfo;
			if (!known)
			{
				control.TextChanged += HandleControlTextChanged;
				control.Leave += HandleControlLeave;
				control.Disposed += HandleControlDisposed;
				control.DataBindings.CollectionChanged += HandleBindingsChanged;
				foreach (Binding binding in control.DataBindings)
					HookBinding(binding);
			}
			foreach (Binding binding in control.DataBindings)
				binding.ReadValue();
			FormatControl(control, false);
			return formatInfo;
		}

		public void RemoveControl(Control control)
		{
			if (!mFormatInfos.Remove(control))
				return;
			control.TextChanged -= HandleControlTextChanged;
			control.Leave -= HandleControlLeave;
			control.Disposed -= HandleControlDisposed;
			control.DataBindings.CollectionChanged -= HandleBindingsChanged;
			foreach (Binding binding in control.DataBindings)
			{
				binding.Format -= HandleBindingFormat;
				binding.Parse -= HandleBindingParse;
			}
			if (LastFormattedControl == control)
			{
				LastFormattedControl = null;
				HasFormatted = false;
				PreformatValue = null;
			}
		}

		private void HandleBindingsChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
		{
			Binding binding = e.Element as Binding;
			if (binding != null && e.Action == System.ComponentModel.CollectionChangeAction.Add)
				HookBinding(binding);
		}

		private void HookBinding(Binding binding)
		{
			if (binding.PropertyName != "Text")
				return;
			binding.Format -= HandleBindingFormat;
			binding.Parse -= HandleBindingParse;
			binding.Format += HandleBindingFormat;
			binding.Parse += HandleBindingParse;
		}

		/// <summary>
		/// A bound value is written at the control's precision; the unrounded value is kept.
		/// </summary>
		private void HandleBindingFormat(object sender, ConvertEventArgs e)
		{
			Binding binding = (Binding)sender;
			FormatInfo info = GetFormatInfo(binding.Control);
			if (info == null || e.DesiredType != typeof(string) || !IsNumber(e.Value))
				return;
			Remember(binding.Control, e.Value);
			e.Value = info.Format(e.Value);
		}

		/// <summary>
		/// Text read back into a bound number is parsed with separators and symbols; when it still
		/// shows what was formatted, the unrounded value goes back.
		/// </summary>
		private void HandleBindingParse(object sender, ConvertEventArgs e)
		{
			Binding binding = (Binding)sender;
			FormatInfo info = GetFormatInfo(binding.Control);
			string text = e.Value as string;
			if (info == null || text == null || text == VariationText)
				return;
			Type target = e.DesiredType;
			if (target == null || Nullable.GetUnderlyingType(target) != null)
				target = Nullable.GetUnderlyingType(target) ?? target;
			if (target == null || !(target == typeof(double) || target == typeof(float) || target == typeof(decimal) || target == typeof(int) || target == typeof(long)))
				return;
			if (HasFormatted && LastFormattedControl == binding.Control && PreformatValue != null && info.Format(PreformatValue) == text)
			{
				e.Value = Convert.ChangeType(PreformatValue, target, CultureInfo.InvariantCulture);
				return;
			}
			double number;
			if (TryParse(text, info.FieldFormat, info.Currency, out number))
			{
				Remember(binding.Control, number);
				e.Value = Convert.ChangeType(number, target, CultureInfo.InvariantCulture);
			}
		}

		private void HandleControlTextChanged(object sender, EventArgs e)
		{
			Control control = (Control)sender;
			if (!control.Focused)
				FormatControl(control, false);
		}

		private void HandleControlLeave(object sender, EventArgs e)
		{
			FormatControl((Control)sender, true);
		}

		private void HandleControlDisposed(object sender, EventArgs e)
		{
			RemoveControl((Control)sender);
		}

		/// <summary>
		/// Rewrites an unbound control's number at its precision. A bound control is left to its
		/// binding, except after the user typed in it (userEdit), when the text is read and
		/// rewritten.
		/// </summary>
		private void FormatControl(Control control, bool userEdit)
		{
			FormatInfo info = GetFormatInfo(control);
			if (mFormatting || info == null || control.Text == VariationText)
				return;
			if (control.DataBindings["Text"] != null && !userEdit)
				return;
			double number;
			if (!TryParse(control.Text, info.FieldFormat, info.Currency, out number))
				return;
			bool keepPreformat = HasFormatted && LastFormattedControl == control && PreformatValue is IConvertible &&
				info.Format(PreformatValue) == control.Text;
			if (!keepPreformat)
				Remember(control, number);
			string text = info.Format(keepPreformat ? PreformatValue : number);
			if (text == control.Text)
				return;
			mFormatting = true;
			try
			{
				control.Text = text;
			}
			finally
			{
				mFormatting = false;
			}
		}

		private void Remember(object control, object value)
		{
			HasFormatted = true;
			LastFormattedControl = control;
			PreformatValue = value;
		}

		public void Dispose()
		{
			foreach (object key in new List<object>(mFormatInfos.Keys))
			{
				Control control = key as Control;
				if (control != null)
					RemoveControl(control);
			}
			mFormatInfos.Clear();
		}

		#endregion
	}
}
