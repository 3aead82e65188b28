/*
 * Checks IsConvertible on units taken from the shared loaded job: feet and meter convert, meter
 * and each do not, two different count units do not, a unit converts into itself, and null gives
 * false.
 */
using TalvoNix.UnitConversionServices;
using Xunit;
using static TalvoNix.DataFoundationServices.Tests.FoundationJobEnvironment;

namespace TalvoNix.DataFoundationServices.Tests
{
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class UnitOfMeasureTests
	{
		[Fact]
		public void UnitsOfOneMeasurementTypeConvertAndUnitTypeUnitsOnlyIntoThemselves()
		{
			UnitOfMeasureFactory units = UnitOfMeasureFactory.GetFactory();
			UnitOfMeasure meter = units.GetUnitOfMeasure(LoadedJob, Meter), feet = units.GetUnitOfMeasure(LoadedJob, LinearFeet);
			UnitOfMeasure each = units.GetUnitOfMeasure(LoadedJob, Each), box = units.GetUnitOfMeasure(LoadedJob, Box);

			Assert.True(feet.IsConvertible(meter));
			Assert.False(meter.IsConvertible(each));
			Assert.False(each.IsConvertible(box));
			Assert.True(each.IsConvertible(each));
			Assert.False(meter.IsConvertible(null));
		}
	}
}
