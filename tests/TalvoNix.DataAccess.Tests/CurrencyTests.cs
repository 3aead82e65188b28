/*
 * Tests for the currency helpers. They build NumberFormatInfo providers from a CurrencyInfo and
 * round-trip providers, symbol infos and CurrencyInfo values through their text or binary forms.
 * They also map digit group codes to group size arrays and read a CurrencyInfo from a data row.
 * xUnit makes a new instance for each test, so the constructor starts the test environment before
 * every test.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Xunit;

namespace TalvoNix.DataAccess.Tests
{
	public class CurrencyTests
	{
		public CurrencyTests()
		{
			TestEnvironment.Start();
		}

		[Fact]
		public void CurrencyFormat_FormatsAndRoundsAmounts()
		{
			// The "Varies" currency has the symbol "*" and the invariant layout.
			IFormatProvider varies = CurrencyUtils.CreateCurrencyFormatProvider(CurrencyUtils.VariesCurrency);
			// Two decimals are kept, so 1234.5678 rounds up to .57, and the grouping puts a comma
			// every three digits.
			Assert.Equal("*1,234.57", 1234.5678.ToString("C", varies));
			// A negative amount comes out in parentheses, with the symbol inside them.
			Assert.Equal("(*1,234.50)", (-1234.5).ToString("C", varies));

			// Comma decimals, dot groups in Indian style (3 then 2), symbol after with a space; no
			// symbol is known for the code without the symbol table, so it is empty.
			var custom = new CurrencyInfo("Test", "ZZZ", 1.0, ",", ".", 8, 3, 2);
			IFormatProvider provider = CurrencyUtils.CreateCurrencyFormatProvider(custom);
			// Group code 2 gives sizes {3,2}, so 1234567 splits from the right as 567, 34, 12. The
			// fraction .891 rounds to ,89, and a trailing space is left where the empty symbol
			// goes.
			Assert.Equal("12.34.567,89 ", 1234567.891.ToString("C", provider));
			Assert.Equal("-5,00 ", (-5.0).ToString("C", provider));
			// A custom numeric format uses the same separators, so the provider also serves
			// formats other than "C".
			Assert.Equal("1.234,5", 1234.5.ToString("#,0.0", provider));
		}

		[Fact]
		public void CurrencySymbolInfo_RoundTripsThroughItsText()
		{
			// The inner value's ToString text is fed back into the constructor, and code, symbol
			// and name must each survive.
			var parsed = new CurrencySymbolInfo(new CurrencySymbolInfo("EUR", "€", "Euro").ToString());
			Assert.Equal("EUR", parsed.Code);
			Assert.Equal("€", parsed.Symbol);
			Assert.Equal("Euro", parsed.Name);
		}

		[Fact]
		public void FormatProvider_RoundTripsThroughItsText()
		{
			var custom = new CurrencyInfo("Test", "ZZZ", 1.0, ",", "'", 4, 1, 2);
			IFormatProvider provider = CurrencyUtils.CreateCurrencyFormatProvider(custom);

			string text = CurrencyUtils.FormatProviderToString(provider);
			IFormatProvider parsed = CurrencyUtils.FormatProviderFromString(text);

			// Group code 2 must come back as {3,2}, and the parsed provider must format 1234567.5
			// exactly like the original.
			Assert.Equal(((NumberFormatInfo)provider).CurrencyGroupSizes, ((NumberFormatInfo)parsed).CurrencyGroupSizes);
			Assert.Equal(1234567.5.ToString("C", provider), 1234567.5.ToString("C", parsed));
			Assert.False(CurrencyUtils.CompareCurrencyFormats(provider, CultureInfo.InvariantCulture.NumberFormat));

			// The invariant culture gives no text, and empty text gives no provider. Text with too
			// few parts fails on indexing, not with a format error.
			Assert.Null(CurrencyUtils.FormatProviderToString(CultureInfo.InvariantCulture));
			Assert.Null(CurrencyUtils.FormatProviderFromString(string.Empty));
			Assert.Throws<IndexOutOfRangeException>(() => CurrencyUtils.FormatProviderFromString("only one token"));
		}

		[Fact]
		public void FormatProvider_GroupingOnlyTheLastThreeDigits_RoundTripsThroughItsText()
		{
			// Group code 1 maps to {3,0}, which groups only the last three digits; the trailing 0
			// must survive the text round trip.
			var custom = new CurrencyInfo("Test", "ZZZ", 1.0, ".", ",", 0, 0, 1);
			IFormatProvider provider = CurrencyUtils.CreateCurrencyFormatProvider(custom);

			IFormatProvider parsed = CurrencyUtils.FormatProviderFromString(CurrencyUtils.FormatProviderToString(provider));

			Assert.Equal(new[] { 3, 0 }, ((NumberFormatInfo)parsed).CurrencyGroupSizes);
		}

		[Fact]
		public void DigitGroupSizes_MapBothWays()
		{
			// Codes 0 to 3 each map to a fixed size array and 4 throws. GetDigitGroupSize reverses
			// the mapping, so {3,2} gives 2 and null gives 0.
			Assert.Equal(new[] { 0 }, CurrencyUtils.GetCurrencyGroupSizes(0));
			Assert.Equal(new[] { 3, 0 }, CurrencyUtils.GetCurrencyGroupSizes(1));
			Assert.Equal(new[] { 3, 2 }, CurrencyUtils.GetCurrencyGroupSizes(2));
			Assert.Equal(new[] { 3 }, CurrencyUtils.GetCurrencyGroupSizes(3));
			Assert.Throws<NotSupportedException>(() => CurrencyUtils.GetCurrencyGroupSizes(4));
			Assert.Equal(2, CurrencyUtils.GetDigitGroupSize(new[] { 3, 2 }));
			Assert.Equal(0, CurrencyUtils.GetDigitGroupSize(null));
			Assert.Equal("12,34,56,789", CurrencyUtils.GetDigitGroupSizeText(2));
			// Text that names no known grouping maps to -1.
			Assert.Equal(-1, CurrencyUtils.GetDigitGroupSizeValue("nonsense"));
			Assert.Equal(",", CurrencyUtils.GetSeparatorValue(CurrencyUtils.GetSeparatorText(",")));
		}

		[Fact]
		public void CurrencyInfo_SerializesCurrentAndReadsOlderLayout()
		{
			var info = new CurrencyInfo("Euro", "EUR", 1.25, ",", ".", 8, 3, 3) { UID = Guid.NewGuid() };
			CurrencyInfo copy = CurrencyInfo.Deserialize(info.Serialize());
			Assert.Equal(info.UID, copy.UID);
			Assert.Equal("Euro", copy.Name);
			Assert.Equal(1.25, copy.ConversionRate);
			Assert.Equal(",", copy.DecimalSeparator);
			Assert.Equal(".", copy.DigitGroupingSeparator);
			Assert.Equal(8, copy.NegativeValuePattern);
			Assert.Equal(3, copy.PositiveValuePattern);

			// Older layout: a flag after the rate instead of the format fields.
			var stream = new MemoryStream();
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(Guid.Empty.ToByteArray());
				writer.Write("Dollar");
				writer.Write("USD");
				writer.Write(2.0);
				writer.Write(false);
			}
			CurrencyInfo old = CurrencyInfo.Deserialize(stream.ToArray());
			Assert.Equal("USD", old.Code);
			Assert.Equal(2.0, old.ConversionRate);
			Assert.Equal(0, old.PositiveValuePattern);
			Assert.Equal(0, old.NegativeValuePattern);
			Assert.Equal(".", old.DecimalSeparator);
			Assert.Equal(3, old.DigitGroupSize);

			// Null bytes still give a CurrencyInfo, with a conversion rate of 1.0.
			Assert.Equal(1.0, CurrencyInfo.Deserialize(null).ConversionRate);
		}

		[Fact]
		public void CreateCurrencyInfo_ReadsRows()
		{
			var table = new DataTable();
			table.Columns.Add("UID", typeof(string));
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Code", typeof(string));
			table.Columns.Add("ConversionRate", typeof(double));
			table.Columns.Add("IsSymbolAfterValue", typeof(bool));
			Guid uid = Guid.NewGuid();
			// The row has no format columns. The test expects code GHC to be read back as GHS,
			// IsSymbolAfterValue true to give patterns 1 and 4, and the separators and group size
			// to take the defaults asserted below.
			table.Rows.Add(uid.ToString(), "Cedi", "GHC", 3.5, true);

			CurrencyInfo info = CurrencyUtils.CreateCurrencyInfo(table.Rows[0]);
			Assert.Equal(uid, info.UID);
			Assert.Equal("GHS", info.Code);
			Assert.Equal(3.5, info.ConversionRate);
			Assert.Equal(1, info.PositiveValuePattern);
			Assert.Equal(4, info.NegativeValuePattern);
			Assert.Equal(".", info.DecimalSeparator);
			Assert.Equal(",", info.DigitGroupingSeparator);
			Assert.Equal(3, info.DigitGroupSize);

			table.Rows[0]["UID"] = "not a guid";
			// A UID that is not a Guid throws FormatException, while a null row gives null.
			Assert.Throws<FormatException>(() => CurrencyUtils.CreateCurrencyInfo(table.Rows[0]));
			Assert.Null(CurrencyUtils.CreateCurrencyInfo(null));
		}
	}
}
