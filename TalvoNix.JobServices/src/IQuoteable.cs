/*
 * Gathers what quoting code reads and writes on an item: unit costs by cost source, quantity, tax
 * rate, allowance, award state and awardee, currency, identity, user tags, user-defined text, and
 * the quoted price parts and contact. Award takes an IQuoteItem and a currency UID. ChangeCurrency
 * and RestoreCurrency switch the currency and bring the earlier one back.
 */
using System;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	// IQuoteable
	//
	// Implement this interface when you wish to design
	// an Item that may be quoted by multiple companies.
	// 
	public interface IQuoteable
	{
		/// <summary>
		/// Costs appear twice: as a UnitQuantity, and as a Displayed double for the current view's
		/// currency and unit of measure.
		/// </summary>
		UnitQuantity PlugUnitCost {get;}

		UnitQuantity DetailUnitCost {get;}
		double DisplayedDetailUnitCost {get;}
		double DisplayedPlugUnitCost {get;}
		bool IsSuspendedInQuotes {get;}
		Quantity Quantity {get;}
		double DisplayedQuantity {get;}
		string QuantityColumnName {get;}
		double DbeAllowance {get;}
		double TaxRate {get;}
		bool IsAwarded {get;}

		/// <summary>
		/// When it returns false, reasonWhyNot carries the text explaining why the item cannot be
		/// awarded.
		/// </summary>
		bool IsAwardable(out string reasonWhyNot);
		bool IsLocked {get;set;}
		Guid AwardeeUID {get;set;}
		void Award(IQuoteItem quote, Guid currencyUid);
		Guid CurrencyUID {get;}
		void ChangeCurrency(Guid currencyUid);
		void RestoreCurrency();
		CostSource CostSource {get;set;}
		int AwardeeDBEType {get;set;}
		bool HasQuotes {get;}

		Guid UID {get;}
		bool IsDeleted {get;}
		string Code {get;}
		string Description {get;}
		Guid UnitOfMeasureUID {get;}
		Guid AlternateUnitOfMeasureUID {get;}
		Guid QuoteGroupUID {get;}
		/// <summary>
		/// Twenty-five user tag UIDs follow, then fifteen user-defined strings, each numbered from
		/// 1.
		/// </summary>
		Guid UserTag1UID {get;}
		Guid UserTag2UID {get;}
		Guid UserTag3UID {get;}
		Guid UserTag4UID {get;}
		Guid UserTag5UID {get;}
		Guid UserTag6UID {get;}
		Guid UserTag7UID {get;}
		Guid UserTag8UID {get;}
		Guid UserTag9UID {get;}
		Guid UserTag10UID {get;}
		Guid UserTag11UID {get;}
		Guid UserTag12UID {get;}
		Guid UserTag13UID {get;}
		Guid UserTag14UID {get;}
		Guid UserTag15UID {get;}
		Guid UserTag16UID {get;}
		Guid UserTag17UID {get;}
		Guid UserTag18UID {get;}
		Guid UserTag19UID {get;}
		Guid UserTag20UID {get;}
		Guid UserTag21UID {get;}
		Guid UserTag22UID {get;}
		Guid UserTag23UID {get;}
		Guid UserTag24UID {get;}
		Guid UserTag25UID {get;}
		string UserDefined1 {get;}
		string UserDefined2 {get;}
		string UserDefined3 {get;}
		string UserDefined4 {get;}
		string UserDefined5 {get;}
		string UserDefined6 {get;}
		string UserDefined7 {get;}
		string UserDefined8 {get;}
		string UserDefined9 {get;}
		string UserDefined10 {get;}
		string UserDefined11 {get;}
		string UserDefined12 {get;}
		string UserDefined13 {get;}
		string UserDefined14 {get;}
		string UserDefined15 {get;}
		/// <summary>
		/// The Quoted members hold the price parts and contact details of a quote and are settable.
		/// </summary>
		UnitQuantity QuotedPrice {get; set;}
		UnitQuantity QuotedBond {get; set;}
		UnitQuantity QuotedTaxes {get; set;}
		UnitQuantity QuotedConditions {get; set;}
		UnitQuantity QuotedTotal {get; set;}
		string QuotedCompanyName {get; set;}
		string QuotedContactName {get; set;}
		string QuotedBusinessPhoneNumber {get; set;}
		bool IsQuoteable {get;}
		string ItemCode {get;}
		UnitQuantity UnitCost {get;}
		double DisplayedUnitCost {get;}
		/// <summary>
		/// GetUnitCostValue selects the unit cost for one cost source. The GetDisplayed overloads
		/// turn a stored number or a UnitQuantity into its displayed value.
		/// </summary>
		UnitQuantity GetUnitCostValue(CostSource costSource);
		double GetDisplayedTotalCostValue(double storedValue);
		double GetDisplayedUnitCostValue(double storedValue);
		double GetDisplayedUnitCostValue(UnitQuantity value);
		ICurrency DisplayedCurrency {get;}
		UnitConversionServices.UnitOfMeasure DisplayedUnitOfMeasure {get;}
	}
}
