using System;
using System.Collections;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Budget;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The columns of a budget change detail as its factory reads their view dependency: the
	/// quantities are converted with the unit of measure, the amounts with the currency.
	/// </summary>
	public class BudgetChangeDetailTests
	{
		[Fact]
		public void QuantitiesFollowTheUnitAndAmountsTheCurrency()
		{
			Start();
			if (BudgetChangeDetailFactory.GetFactory().TableName == null)
				BudgetChangeDetailFactory.Initialize();
			BudgetChangeDetailFactory factory = BudgetChangeDetailFactory.GetFactory();

			foreach (string quantity in new[] { "QuantityChange", "CurrentBudgetQuantity" })
			{
				Assert.True(factory.IsUnitOfMeasureDependentColumn(quantity), quantity);
				Assert.False(factory.IsCurrencyDependentColumn(quantity), quantity);
			}
			foreach (string amount in new[] { "TotalBudgetChange", "CurrentBudgetTotalCost" })
			{
				Assert.True(factory.IsCurrencyDependentColumn(amount), amount);
				Assert.False(factory.IsUnitOfMeasureDependentColumn(amount), amount);
			}
		}

		[Fact]
		public void ALoadedDetailWithNoItemTellsWhichKeyColumnIsOpen()
		{
			Start();
			lock (typeof(ChangeTests))
			{
				if (ChangeFactory.GetFactory().TableName == null)
				{
					CompositeChangeDetailFactory.Initialize();
					ChangeFactory.Initialize();
				}
				if (BudgetChangeDetailFactory.GetFactory().TableName == null)
					BudgetChangeDetailFactory.Initialize();
			}
			// A cost item change with one detail whose item is not chosen yet; nothing has read the detail's change.
			Guid change = Guid.NewGuid(), detail = Guid.NewGuid();
			Job job = LoadJob("ChangeDetail-1", new Hashtable
			{
				{ "Changes", new[] { Row(ChangeFactory.GetFactory(), change, "ChangeID", 1, "Description", "Moved") } },
				{ BudgetChangeDetailFactory.GetFactory().TableName, new[] { Row(BudgetChangeDetailFactory.GetFactory(), detail, "ChangeUID", change) } },
			});
			BudgetChangeDetail loaded = BudgetChangeDetailFactory.GetFactory().GetBudgetChangeDetail(job, detail);

			Assert.True(loaded.IsColumnReadOnly("AccountUID", InputSource.Either));
			Assert.False(loaded.IsColumnReadOnly("CostItemUID", InputSource.Either));
		}
	}
}
