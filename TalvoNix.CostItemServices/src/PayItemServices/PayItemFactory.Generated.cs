/*
 * Gives PayItemFactory string constants for its column names and for the names of its auto-price
 * methods, so callers name a column or a method through a constant instead of a literal. Each
 * FIELD_ value is the column's name; each METHOD_ value comes from nameof, so it always equals the
 * method's name, and this file stops compiling if that method is renamed or removed.
 */
namespace TalvoNix.PayItemServices
{
	// Column names of PayItemFactory that its callers refer to through constants.
	public partial class PayItemFactory
	{
		/// <summary>
		/// These values must match the column names exactly, since callers look columns up by them.
		/// </summary>
		public const string FIELD_PayItems_BalancedTotalPrice = "BalancedTotalPrice";
		public const string FIELD_PayItems_CurrencyUID = "CurrencyUID";
		public const string FIELD_PayItems_CurrentMarkup = "CurrentMarkup";
		public const string FIELD_PayItems_Description = "Description";
		public const string FIELD_PayItems_IsSuspendedByUser = "IsSuspendedByUser";
		public const string FIELD_PayItems_LineID = "LineID";
		public const string FIELD_PayItems_Margin = "Margin";
		public const string FIELD_PayItems_PayItemID = "PayItemID";
		public const string FIELD_PayItems_PositionCode = "PositionCode";
		public const string FIELD_PayItems_PriceLocked = "PriceLocked";
		public const string FIELD_PayItems_QuantityLocked = "QuantityLocked";
		public const string FIELD_PayItems_TotalPrice = "TotalPrice";

		// Names of the auto-price methods that the pay item dialog requests as work.
		public const string METHOD_AutoPriceUnitPricesBasedOnDirectCosts = nameof(AutoPriceUnitPricesBasedOnDirectCosts);
		public const string METHOD_AutoPriceUnitPricesBasedOnAllCosts = nameof(AutoPriceUnitPricesBasedOnAllCosts);
		public const string METHOD_AutoPriceUnitPricesBasedOnHighQuantity = nameof(AutoPriceUnitPricesBasedOnHighQuantity);
		public const string METHOD_AutoPriceUnitPricesBasedOnUnbalancedMethod = nameof(AutoPriceUnitPricesBasedOnUnbalancedMethod);
		public const string METHOD_AutoPriceUnitPricesCustom = nameof(AutoPriceUnitPricesCustom);
	}
}
