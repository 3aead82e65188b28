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
	}
}
