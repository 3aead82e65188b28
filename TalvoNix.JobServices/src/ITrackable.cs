/*
 * Comparable item in a tracked hierarchy, with its parent, currency, and flags saying whether
 * as-built costs and progress are allowed.
 */
using System;

namespace TalvoNix.JobServices
{
	public interface ITrackable : IComparable
	{
		BusinessObject Parent	{get;}
		Guid CurrencyUID	{get;}
		bool IsDeleted	{get;}
		bool HasChildren	{get;}
		bool IsAllowedAsBuiltCosts	{get;}
		bool IsAllowedAsBuiltCostsParent {get;}
		bool IsAllowedAsBuiltProgress	{get;}
		bool IsAllowedAsBuiltProgressParent	{get;}
		bool IsSameLeg(ITrackable other);
	}
}
