/*
 * Read-only view of one quoted line: the quote and item it belongs to, its award state, seller
 * details, and its price parts as unit quantities. It also carries the package calculation type.
 */
using System;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.JobServices
{
	public interface IQuoteItem
	{
		bool Awarded	{get;}
		Guid QuoteUID	{get;}
		MinorityTypes MinorityType	{get;}
		string Description	{get;}
		bool Free	{get;}
		bool IsNotPackage	{get;}
		Guid ItemUID	{get;}
		UnitQuantity Price	{get;}
		double TotalPrice	{get;}
		UnitQuantity Conditions	{get;}
		UnitQuantity Taxes	{get;}
		UnitQuantity Bond	{get;}
		string SellerPhone	{get;}
		string Seller	{get;}
		string ContactName	{get;}
		PackageCalculationType PackageCalculationType	{get;}
		bool HasCommitments	{get;}
	}
}
