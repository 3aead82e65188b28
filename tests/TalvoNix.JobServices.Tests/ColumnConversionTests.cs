using System.Globalization;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class ColumnConversionTests
	{
		[Fact]
		public void TypedTextIsConvertedToTheColumnType()
		{
			JobFactory factory = JobTestEnvironment.Start();
			string error;

			// Text columns are trimmed, cut to their length, and empty text becomes null.
			ColumnInfo city = factory.GetColumnInfo("City");
			Assert.Equal("Springfield", city.ConvertColumnValue(CultureInfo.InvariantCulture, "  Springfield  ", out error));
			Assert.Null(error);
			Assert.Equal(new string('x', 30), city.ConvertColumnValue(CultureInfo.InvariantCulture, new string('x', 40), out error));
			Assert.Null(city.ConvertColumnValue(CultureInfo.InvariantCulture, "   ", out error));

			// Numbers are parsed with the given format; text that is no number gives 0 and an error.
			ColumnInfo latitude = factory.GetColumnInfo("Latitude");
			Assert.Equal(12.5, latitude.ConvertColumnValue(CultureInfo.InvariantCulture, "12.5", out error));
			Assert.Null(error);
			Assert.Equal(0.0, latitude.ConvertColumnValue(CultureInfo.InvariantCulture, "north", out error));
			Assert.NotNull(error);

			// Yes/no columns take "true"/"false"; anything else is false with an error.
			ColumnInfo isTemplate = factory.GetColumnInfo("IsTemplate");
			Assert.Equal(true, isTemplate.ConvertColumnValue(CultureInfo.InvariantCulture, "True", out error));
			Assert.Null(error);
			Assert.Equal(false, isTemplate.ConvertColumnValue(CultureInfo.InvariantCulture, "maybe", out error));
			Assert.NotNull(error);
		}

		[Fact]
		public void ANumberPastTheIntRangeGivesAnErrorInAnIntColumn()
		{
			JobFactory factory = JobTestEnvironment.Start();
			string error;

			ColumnInfo pricePrecision = factory.GetColumnInfo("PricePrecision");
			Assert.Equal(3, pricePrecision.ConvertColumnValue(CultureInfo.InvariantCulture, "3", out error));
			Assert.Null(error);
			pricePrecision.ConvertColumnValue(CultureInfo.InvariantCulture, "3000000000", out error);
			Assert.NotNull(error);
		}
	}
}
