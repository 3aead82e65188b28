/*
 * Builds strings that make dotted numeric codes sort correctly as plain text. GetSortableCode puts
 * a letter for the digit count before each multi-digit segment. ConvertHiddenSort first strips
 * zero padding from purely numeric strings and then reuses GetSortableCode.
 * GetNonNumericSortableCode swaps a separator for a space.
 */
using System;
using System.Text;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;

using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class HiddenSortHelper
	{
		public const long MaxSortableCode = 99999L;

		public static string GetSortableCode(string code)
		{
			string sortableCode = null;
			if (code == null)
			{
				// A null code sorts as the largest code, 99999, which becomes "d99999".
				sortableCode = GetSortableCode(MaxSortableCode.ToString());
			}
			else
			{
				string[] codes = code.Split('.');
				for (int i = 0; i < codes.Length; i++)
				{
					// Single digits stay as they are, and the letter rises with length ('a' for 2
					// digits, 'b' for 3), so a longer number sorts after a shorter one. For
					// example, "3.12.100" becomes "3.a12.b100".
					if (codes[i].Length > 1)
					{
						// Prepend of 'a' enables codes greater than 9 (from 10 to 99999)
						//	while maintaining correct sort order.
						codes[i] = ((char)('a' + codes[i].Length - 2)).ToString() + codes[i];
					}
				}

				sortableCode = string.Join(".", codes);
			}

			return sortableCode;
		}
		
		public static string ConvertHiddenSort(string deprecatedPaddedSortString)
		{
			string deprecatedSortableCode = null;
			try
			{
				if (deprecatedPaddedSortString == null)
				{
					deprecatedSortableCode = GetSortableCode(null);
				}
				else
				{
					for (int i = 0; i < deprecatedPaddedSortString.Length; i++)
					{
						char ch = deprecatedPaddedSortString[i];
						// Any character other than a digit or a dot returns the input unchanged.
						if (!char.IsNumber(ch) && ch != '.')
						{
							return deprecatedPaddedSortString;
						}
					}

					// Strip away zero paddings.
					string[] codes = deprecatedPaddedSortString.Split('.');
					StringBuilder unpaddedDeprecatedCode = new StringBuilder();
					for (int i = 0; i < codes.Length; i++)
					{
						if (i > 0)
						{
							unpaddedDeprecatedCode.Append('.');
						}
						// Parsing drops leading zeros, so "003.010" becomes "3.10" and then
						// "3.a10". An empty segment such as the one in "1..2", or a value too
						// large for int, throws, and the catch then returns the input unchanged.
						int code = int.Parse(codes[i]);
						unpaddedDeprecatedCode.Append(code);
					}

					deprecatedSortableCode = GetSortableCode(unpaddedDeprecatedCode.ToString());
				}
			}
			catch(Exception x)
			{
				deprecatedSortableCode = deprecatedPaddedSortString;
				LogManager.Log(x);
			}

			return deprecatedSortableCode;
		}

		public static string GetNonNumericSortableCode(string code, string separator)
		{
			if (!string.IsNullOrWhiteSpace(separator) && !string.IsNullOrEmpty(code))
			{
				// Existing spaces become \u00A0 so that they are kept; the separator
				// is replaced with a space in order to sort numbers properly.
				return code.Replace(' ', '\u00A0').Replace(separator[0], ' ');
			}
			else
			{
				return code;
			}
		}
	}
}
