/*
 * Tests DecimalPrecisionController. It turns a DecimalPrecision and a FieldFormat into a .NET
 * format string and formats values with it, optionally using a CurrencyInfo's code and separators.
 * It also parses text back, reading percent text as a fraction, and reformats data-bound text
 * boxes. Every expected string assumes the en-US culture that TestEnvironment.Start sets in the
 * constructor.
 */
using System.Windows.Forms;
using Xunit;

namespace TalvoNix.UserInterface.Tests
{
	public class DecimalPrecisionTests
	{
		public class Item
		{
			public double Value { get; set; }
		}

		public DecimalPrecisionTests()
		{
			TestEnvironment.Start();
		}

		[Fact]
		public void BoundTextBoxShowsTheValueAtThePrecisionAskedAndKeepsItUnrounded()
		{
			Item item = new Item { Value = 1234.5678 };
			using (Form form = new Form())
			{
				TextBox text = new TextBox();
				form.Controls.Add(text);
				// The binding is made with formatting enabled and writes back on validation; it
				// exists before AddControl is called.
				text.DataBindings.Add("Text", item, "Value", true, DataSourceUpdateMode.OnValidation);
				form.Show();
				DecimalPrecisionController controller = new DecimalPrecisionController();
				controller.AddControl(text, DecimalPrecision.Two, FieldFormat.Number);

				// 1234.5678 at two decimals in number format shows as 1,234.57, rounded and
				// grouped.
				Assert.Equal("1,234.57", text.Text);

				// Writing the unchanged text back keeps the full value, not the rounded one.
				text.DataBindings["Text"].WriteValue();
				// The write puts back 1234.5678 rather than the 1234.57 on screen, so the object's
				// extra digits survive an untouched edit.
				Assert.Equal(1234.5678, item.Value);

				// A new number typed by the user goes to the object and is shown at two decimals.
				text.Text = "2.5";
				text.DataBindings["Text"].WriteValue();
				Assert.Equal(2.5, item.Value);
				text.DataBindings["Text"].ReadValue();
				// 2.5 read back into the box is padded to the two decimals asked for.
				Assert.Equal("2.50", text.Text);
			}
		}

		/// <summary>
		/// Precision gives the digit count and format gives the letter: Number is N, None is F,
		/// Currency is C, Percent is P. Precision None or format Text yields an empty string.
		/// </summary>
		[Theory]
		[InlineData(DecimalPrecision.Zero, FieldFormat.Number, "N0")]
		[InlineData(DecimalPrecision.Three, FieldFormat.None, "F3")]
		[InlineData(DecimalPrecision.Two, FieldFormat.Currency, "C2")]
		[InlineData(DecimalPrecision.One, FieldFormat.Percent, "P1")]
		[InlineData(DecimalPrecision.None, FieldFormat.Number, "")]
		[InlineData(DecimalPrecision.Four, FieldFormat.Text, "")]
		public void FormatStringFollowsPrecisionAndFormat(DecimalPrecision precision, FieldFormat format, string expected)
		{
			Assert.Equal(expected, DecimalPrecisionController.GetFormatString(precision, format));
		}

		[Fact]
		public void CalculatedKeepsEveryDigitWithoutTrailingZeros()
		{
			// Calculated precision keeps every significant digit: 1234.56789 keeps five decimals,
			// and 2.0 drops its zeros to "2".
			Assert.Equal("1,234.56789", DecimalPrecisionController.FormatValue(DecimalPrecision.Calculated, FieldFormat.Number, null, 1234.56789));
			Assert.Equal("2", DecimalPrecisionController.FormatValue(DecimalPrecision.Calculated, FieldFormat.None, null, 2.0));
		}

		[Fact]
		public void CurrencyIsWrittenWithTheCurrencysCodeAndSeparators()
		{
			TalvoNix.DataAccess.CurrencyInfo euro = new TalvoNix.DataAccess.CurrencyInfo
			{
				Code = "EUR", DecimalSeparator = ",", DigitGroupingSeparator = ".", DigitGroupSize = 3,
				PositiveValuePattern = 3, NegativeValuePattern = 8
			};
			// 1234.567 rounds to 1234.57 and is written with "." grouping, "," as the decimal mark
			// and the code after the number.
			Assert.Equal("1.234,57 EUR", DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.Currency, euro, 1234.567));
		}

		[Fact]
		public void NoNumbersAreLeftAsTheyAre()
		{
			// Null formats to an empty string, and a non-numeric value comes back unchanged.
			Assert.Equal("", DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.Number, null, null));
			Assert.Equal("varies", DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.Number, null, "varies"));
		}

		[Fact]
		public void PercentTextIsReadBackAsAFraction()
		{
			// Spaces are stripped so the assert does not depend on whether the percent pattern
			// puts a space before "%". 0.125 at one decimal gives 12.5%.
			Assert.Equal("12.5%", DecimalPrecisionController.FormatValue(DecimalPrecision.One, FieldFormat.Percent, null, 0.125).Replace(" ", ""));
			double value;
			// A "%" in the text is read as a percent even with Number format, and plain text with
			// Percent format is also divided by 100; both give 0.125.
			Assert.True(DecimalPrecisionController.TryParse("12.5 %", FieldFormat.Number, null, out value));
			Assert.Equal(0.125, value, 10);
			Assert.True(DecimalPrecisionController.TryParse("12.5", FieldFormat.Percent, null, out value));
			Assert.Equal(0.125, value, 10);
		}

		[Fact]
		public void AlwaysSignedPercentShowsThePlusOfAGain()
		{
			// Positive values get an explicit "+" and negatives keep "-": 0.125 gives +12.50%, and
			// -0.05 gives -5.00%.
			Assert.Equal("+12.50%", DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.AlwaysSignedPercent, null, 0.125));
			Assert.Equal("-5.00%", DecimalPrecisionController.FormatValue(DecimalPrecision.Two, FieldFormat.AlwaysSignedPercent, null, -0.05));
			double value;
			// A leading "+" is accepted when parsing, and the number is scaled down by 100.
			Assert.True(DecimalPrecisionController.TryParse("+12.5", FieldFormat.AlwaysSignedPercent, null, out value));
			Assert.Equal(0.125, value, 10);
		}
	}
}
