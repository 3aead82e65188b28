/*
 * Static text helpers for exports. They format unit prices, with optional rounding to tens,
 * hundreds and so on, spell integers and dollar amounts as uppercase English words, and trim
 * trailing zeros from decimals. The private constructor stops instances from being made.
 */
using System;
using System.Text;

namespace TalvoNix.PayItemServices.ImportExport
{
    public class ImportExportUtils
    {
        private ImportExportUtils()
        {
        }

        /// <summary>
        /// A negative decimalPlaces rounds to a power of ten. Example: 1250 with -2 gives rounding
        /// 100, and 12.5 rounds to 12 under Math.Round's default banker's rounding, giving "1,200".
        /// A non-negative value uses the N format: 1234.5 with 2 gives "1,234.50".
        /// </summary>
        public static string FormatUnitPrice(double number, int decimalPlaces)
        {
            if (decimalPlaces < 0)
            {
                int rounding = (int)Math.Round(Math.Pow(10, -decimalPlaces));
                return (Math.Round(number / rounding) * rounding).ToString("N0");
            }
            else
                return number.ToString("N" + decimalPlaces.ToString());
        }

        /// <summary>
        /// Index 0 is empty so that a zero digit adds no word. Indices 1 to 19 cover every value
        /// below twenty.
        /// </summary>
        private static string[] singleWords = { "", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN", "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN" };
        private static string[] tensWords = { "", "TEN", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY" };
        private static string[] thousandGroupWords = { "", "THOUSAND", "MILLION", "BILLION" };

        /// <summary>
        /// Zero returns "NO", which makes "NO CENTS" read naturally. Math.Abs on int.MinValue
        /// throws OverflowException.
        /// </summary>
        public static string GetNumberWords(int number)
        {
            if (number == 0)
                return "NO";

            bool isNegative = false;
            if (number < 0)
            {
                isNegative = true;
                number = Math.Abs(number);
            }

            StringBuilder words = new StringBuilder();

            // Groups run from billions down to units, and each group holds 0 to 999. Example: 1015
            // gives group 1 = 1, "ONE THOUSAND", and group 0 = 15, "FIFTEEN", for "ONE THOUSAND
            // FIFTEEN".
            for (int groupExp = 3; groupExp >= 0; groupExp--)
            {
                int groupDivisor = Convert.ToInt32(Math.Pow(10, groupExp * 3));
                int groupNumber = (number / groupDivisor) % 1000;
                if (groupNumber > 0)
                {
                    int hundreds = groupNumber / 100;
                    int underHundreds = groupNumber % 100;

                    if (hundreds > 0)
                        words.Append(singleWords[hundreds]).Append(" HUNDRED ");

                    if (underHundreds < 20)
                    {
                        if (underHundreds > 0)
                            words.Append(singleWords[underHundreds]).Append(" ");
                    }
                    else
                    {
                        int tens = underHundreds / 10;
                        int ones = underHundreds % 10;

                        words.Append(tensWords[tens]).Append(" ");
                        if (ones > 0)
                            words.Append(singleWords[ones]).Append(" ");
                    }

                    if (groupExp > 0)
                        words.Append(thousandGroupWords[groupExp]).Append(" ");
                }
            }

            if (isNegative)
                words.Insert(0, "MINUS ");

            return words.ToString().Trim();
        }

        /// <summary>
        /// Dollars are truncated toward zero. Cents are the rounded absolute fractional part times
        /// 100. Example: 12.5 with separator "AND" gives "TWELVE DOLLARS AND FIFTY CENTS ", with a
        /// trailing space. For -12.5 the dollars read "MINUS TWELVE" and the cents stay positive.
        /// </summary>
        public static string GetDollarsCentsWords(double moneyValue, string separator)
        {
            int dollars = (int)moneyValue;
            int cents = (int)Math.Abs(Math.Round((moneyValue % 1.0) * 100.0, 0));

            StringBuilder words = new StringBuilder();
            words.Append(GetNumberWords(dollars)).Append(" DOLLARS ");
            if (separator != null)
                words.Append(separator).Append(" ");
            words.Append(GetNumberWords(cents)).Append(" CENTS ");

            return words.ToString();
        }

        /// <summary>
        /// Formats with ten decimals, then drops trailing zeros and a bare decimal point. Example:
        /// 1234.5 becomes "1,234.5000000000" and then "1,234.5", and 3 becomes "3". The trimming
        /// looks for '.', so it only takes effect when the culture uses a period as its decimal
        /// separator.
        /// </summary>
        public static string GetMinimumDecimalString(double number)
        {
            string numStr = number.ToString("N10");
            if (numStr.IndexOf('.') >= 0)
            {
                int i = numStr.Length;
                while (numStr[i - 1] == '0')
                    i--;

                if (numStr[i - 1] == '.')
                    i--;

                numStr = numStr.Substring(0, i);
            }

            return numStr;
        }
    }
}
