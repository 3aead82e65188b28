using System;
using System.Globalization;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Reads numbers typed by the user. The format provider defaults to the current culture and
	/// the styles to a float with thousands separators.
	/// </summary>
	public static class NumberParser
	{
		private const NumberStyles DefaultStyles = NumberStyles.Float | NumberStyles.AllowThousands;

		/// <summary>
		/// Throws FormatException (with the message shown to the user) for text that is no number.
		/// </summary>
		public static double ParseDouble(string text, IFormatProvider formatProvider = null, NumberStyles styles = DefaultStyles)
		{
			double value;
			string error = ParseDoubleReturnError(text, out value, formatProvider, styles);
			if (error != null)
				throw new FormatException(error);
			return value;
		}

		/// <summary>
		/// Null when the text is a number (given in value), else the message to show.
		/// </summary>
		public static string ParseDoubleReturnError(string text, out double value, IFormatProvider formatProvider = null, NumberStyles styles = DefaultStyles)
		{
			if (double.TryParse((text ?? string.Empty).Trim(), styles, formatProvider ?? CultureInfo.CurrentCulture, out value))
				return null;
			return string.Format(UIContent.NumberParserInvalidNumber, text);
		}
	}
}
