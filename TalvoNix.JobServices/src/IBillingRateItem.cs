/*
 * Billing-rate queries an item answers for a given scale index: the driving field, the rate, the
 * markup amount and percent, and delta flags.
 */
using TalvoNix.UnitConversionServices;

namespace TalvoNix.JobServices
{
	public interface IBillingRateItem
	{
		BillingInfoDrivers GetBillingInfoDriver(int scale);
		UnitQuantity GetBillingRate(int scale);
		UnitQuantity GetBillingRateMarkup(int scale);
		double GetBillingRateMarkupPercent(int scale);
		bool GetBillingRateFieldIsDelta(int scale, BillingInfoDrivers driver);
	}
}
