namespace TalvoNix.PayItemServices
{
	// Column names of PayItemFactory that its callers refer to through constants.
	public partial class PayItemFactory
	{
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
	}
}
