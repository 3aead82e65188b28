/*
 * Tests the period-quantity helpers and dialog: the text encoding and rescaling of ';'-separated
 * values, how weeks, months and quarters are numbered and bounded from a start date, and how the
 * dialog reads and splits quantities. The dialog tests load the cost item job first. They then set
 * the dialog's private fields and call its click handlers by reflection instead of showing it.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// Period quantities of an employment: stored as ';'-separated text, spread over cash-flow
	/// periods counted from the cost item's start.
	/// </summary>
	public class PeriodQuantityTests
	{
		[Fact]
		public void PeriodQuantityTextRoundTripsWithZerosAsEmptyEntries()
		{
			string text = PeriodQuantityUtil.GetPeriodQuantityText(new[] { 1.0, 0.0, 0.5 });

			// Zero is written as an empty entry and 0.5 without its leading zero. Reading the text
			// back turns the empty entry into 0, and the count includes it, giving 3.
			Assert.Equal("1;;.5", text);
			Assert.Equal(new[] { 1.0, 0.0, 0.5 }, PeriodQuantityUtil.GetPeriodQuantityValues(text));
			Assert.Equal(3, PeriodQuantityUtil.GetPeriodQuantityValuesCount(text));
		}

		[Fact]
		public void PeriodQuantitiesAreRescaledToTheTotal()
		{
			// The values 1 and 3 sum to 4, so scaling them to a total of 2 multiplies each by 0.5.
			Assert.Equal(new[] { 0.5, 1.5 }, PeriodQuantityUtil.GetPeriodQuantityValues("1;3", 2));
			// All zero: nothing to scale.
			Assert.Equal(new[] { 0.0, 0.0 }, PeriodQuantityUtil.GetPeriodQuantityValues(";", 5));
		}

		[Fact]
		public void WeeksEndOnSaturdayCountedFromAMidweekStart()
		{
			// 9 December 2026 is a Wednesday, so its first week runs only from Wednesday to
			// Saturday.
			DateTime wednesday = new DateTime(2026, 12, 9);

			// Three days later is Saturday, still period 0; the Sunday after it begins period 1.
			Assert.Equal(0, PeriodQuantityUtil.GetPeriodNumber(CashFlowPeriodType.Week, wednesday, wednesday.AddDays(3)));
			Assert.Equal(1, PeriodQuantityUtil.GetPeriodNumber(CashFlowPeriodType.Week, wednesday, wednesday.AddDays(4)));
			Assert.Equal(new DateTime(2026, 12, 12), PeriodQuantityUtil.GetPeriodEndDate(CashFlowPeriodType.Week, wednesday, 0));
			Assert.Equal(new DateTime(2026, 12, 13), PeriodQuantityUtil.GetPeriodStartDate(CashFlowPeriodType.Week, wednesday, 1));
		}

		[Fact]
		public void MonthsAndQuartersFollowTheCalendar()
		{
			DateTime start = new DateTime(2026, 5, 20);

			// Periods follow calendar months, not month lengths counted from the start. May 20
			// falls in period 0, which ends May 31; June is period 1 and July 1 opens period 2.
			Assert.Equal(new DateTime(2026, 5, 31), PeriodQuantityUtil.GetPeriodEndDate(CashFlowPeriodType.Month, start, 0));
			Assert.Equal(2, PeriodQuantityUtil.GetPeriodNumber(CashFlowPeriodType.Month, start, new DateTime(2026, 7, 1)));
			// The first quarter period ends with the calendar quarter on June 30, and August 1
			// falls in the next quarter, period 1.
			Assert.Equal(new DateTime(2026, 6, 30), PeriodQuantityUtil.GetPeriodEndDate(CashFlowPeriodType.Quarter, start, 0));
			Assert.Equal(1, PeriodQuantityUtil.GetPeriodNumber(CashFlowPeriodType.Quarter, start, new DateTime(2026, 8, 1)));
		}

		/// <summary>A quantity cell the user cleared in the dialog counts as zero when OK reads the quantities.</summary>
		[Fact]
		public void AClearedQuantityCellReadsAsZero()
		{
			CostItemWindowTests.LoadCostItemJob();
			using (PeriodQuantityDialog dialog = new PeriodQuantityDialog())
			{
				DataTable points = new DataTable();
				points.Columns.Add("RowNumber", typeof(int));
				points.Columns.Add("Quantity", typeof(double));
				points.Rows.Add(1, 2.0);
				// A cleared cell holds DBNull in the points table.
				points.Rows.Add(2, DBNull.Value);
				// The table goes straight into the private field, so GetQuantities reads these
				// rows rather than any the dialog would build itself.
				typeof(PeriodQuantityDialog).GetField("mPointsTable", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, points);

				Assert.Equal(new[] { 2.0, 0.0 }, dialog.GetQuantities());
			}
		}

		/// <summary>A take-off quantity split evenly over five periods leaves none remaining, and OK takes it.</summary>
		[Fact]
		public void AnEvenSplitOfALargeQuantityLeavesNoneRemaining()
		{
			CostItemWindowTests.LoadCostItemJob();
			using (PeriodQuantityDialog dialog = new PeriodQuantityDialog())
			{
				BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
				// 12345.6 over five periods is 2469.12 each. The remaining label must read exactly
				// "0", so no rounding residue from adding the parts back up may show.
				typeof(PeriodQuantityDialog).GetField("mCostItemQuantity", flags).SetValue(dialog, 12345.6);
				typeof(PeriodQuantityDialog).GetField("mDefaultNumberOfPoints", flags).SetValue(dialog, 5);
				typeof(PeriodQuantityDialog).GetMethod("btnAdjustQuantities_Click", flags).Invoke(dialog, new object[] { null, EventArgs.Empty });

				// The label is a private field of PeriodQuantityForm, so it is looked up on that
				// type. Reflection on the derived dialog type does not return a base class's
				// private fields.
				Assert.Equal("0", ((Label)typeof(PeriodQuantityForm).GetField("lblQuantityRemainingValue", flags).GetValue(dialog)).Text);
				// The result is set to OK before the handler runs; the check after it shows the
				// handler left it at OK.
				dialog.DialogResult = DialogResult.OK;
				typeof(PeriodQuantityDialog).GetMethod("btnOk_Click", flags).Invoke(dialog, new object[] { null, EventArgs.Empty });
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
		}

		[Fact]
		public void AMonthFromAStartWithATimeOfDayEndsOnTheMonthsLastDay()
		{
			DateTime start = new DateTime(2026, 5, 20, 8, 0, 0);

			// The time of day carries through, so the period ends at 8:00 on May 31, not at
			// midnight.
			Assert.Equal(new DateTime(2026, 5, 31, 8, 0, 0), PeriodQuantityUtil.GetPeriodEndDate(CashFlowPeriodType.Month, start, 0));
		}
	}
}
