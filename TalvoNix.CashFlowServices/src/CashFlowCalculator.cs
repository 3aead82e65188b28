using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;

namespace TalvoNix.CashFlowServices
{
	/// <summary>
	/// The finance cost of a job: each leaf cost item's total cost is spent evenly over its cash
	/// flow dates (the job's CashFlowDates choice) and paid DaysBeforeCashPaid later; the job's
	/// leaf pay item revenue comes in at the same pace as the cost and is received
	/// DaysBeforeCashReceived later. Each day the running balance borrows at BorrowRate (when
	/// negative) or earns at EarnRate (when positive), both yearly percentages.
	/// </summary>
	public class CashFlowCalculator : ICashFlowCalculator
	{
		private const int MaxIterations = 50;
		private const double Tolerance = 0.01;

		private readonly Job mJob;

		public CashFlowCalculator(Job job)
		{
			mJob = job;
		}

		/// <summary>One day of the cash flow: money paid out, money received and the balance after.</summary>
		public class CashFlowDay
		{
			public DateTime Date;
			public double CashOut;
			public double CashIn;
			public double Balance;
			public double Interest;
		}

		/// <summary>
		/// The finance cost of the job's costs and revenue, the finance item itself left out.
		/// </summary>
		public double Calculate()
		{
			return Calculate(0.0);
		}

		/// <summary>
		/// The finance cost once it is itself part of the costs it is financing: repeats the
		/// calculation with the last result added until it stops changing.
		/// </summary>
		public double Converge()
		{
			double financeCost = Calculate(0.0);
			for (int i = 0; i < MaxIterations; i++)
			{
				double next = Calculate(financeCost);
				if (Math.Abs(next - financeCost) < Tolerance)
					return next;
				financeCost = next;
			}
			return financeCost;
		}

		private double Calculate(double financeCost)
		{
			return GetDays(financeCost).Sum(d => d.Interest);
		}

		/// <summary>
		/// The day by day cash flow, with financeCost spent like the other costs.
		/// </summary>
		public List<CashFlowDay> GetDays(double financeCost)
		{
			SortedDictionary<DateTime, CashFlowDay> days = new SortedDictionary<DateTime, CashFlowDay>();
			List<KeyValuePair<DateTime, double>> spending = new List<KeyValuePair<DateTime, double>>();

			foreach (CostItem costItem in CostItemFactory.GetFactory().GetBusinessObjects(mJob).OfType<CostItem>())
			{
				if (costItem.HasChildren || costItem is FinanceCostItem)
					continue;

				DateTime start;
				DateTime finish;
				PeriodQuantityUtil.GetDatesForCashFlow(costItem, out start, out finish);
				AddSpread(spending, start, finish, costItem.TotalCost);
			}

			double totalCost = spending.Sum(s => s.Value);
			if (financeCost != 0.0 && spending.Count > 0)
			{
				// The finance cost is spent at the pace of the other costs.
				foreach (KeyValuePair<DateTime, double> s in spending.ToList())
					spending.Add(new KeyValuePair<DateTime, double>(s.Key, totalCost == 0.0 ? 0.0 : s.Value / totalCost * financeCost));
			}

			double revenue = PayItemFactory.GetFactory().GetPayItems(mJob, false).OfType<PayItem>().Where(p => p.IsLeaf).Sum(p => p.TotalPrice);
			double allCost = totalCost + financeCost;

			foreach (KeyValuePair<DateTime, double> s in spending)
			{
				GetDay(days, s.Key.AddDays(mJob.DaysBeforeCashPaid)).CashOut += s.Value;
				if (allCost != 0.0)
					GetDay(days, s.Key.AddDays(mJob.DaysBeforeCashReceived)).CashIn += s.Value / allCost * revenue;
			}

			double balance = 0.0;
			DateTime? previous = null;
			foreach (CashFlowDay day in days.Values)
			{
				// Interest runs on the balance held since the previous movement.
				if (previous.HasValue)
				{
					double years = (day.Date - previous.Value).TotalDays / 365.0;
					double rate = balance < 0.0 ? mJob.BorrowRate : mJob.EarnRate;
					day.Interest = -balance * rate / 100.0 * years;
				}
				balance += day.CashIn - day.CashOut - day.Interest;
				day.Balance = balance;
				previous = day.Date;
			}

			return days.Values.ToList();
		}

		private static void AddSpread(List<KeyValuePair<DateTime, double>> spending, DateTime start, DateTime finish, double amount)
		{
			if (amount == 0.0)
				return;

			start = start.Date;
			finish = finish.Date < start ? start : finish.Date;
			int dayCount = (int)(finish - start).TotalDays + 1;
			for (int i = 0; i < dayCount; i++)
				spending.Add(new KeyValuePair<DateTime, double>(start.AddDays(i), amount / dayCount));
		}

		private static CashFlowDay GetDay(SortedDictionary<DateTime, CashFlowDay> days, DateTime date)
		{
			CashFlowDay day;
			if (!days.TryGetValue(date, out day))
			{
				day = new CashFlowDay { Date = date };
				days.Add(date, day);
			}
			return day;
		}
	}
}
