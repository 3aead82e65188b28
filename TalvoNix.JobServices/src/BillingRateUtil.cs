/*
 * Converts between the billing-rate cost category IDs (350, 351, 352) and BillingInfoDrivers
 * values, and picks the UI caption for each driver.
 */
using System;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
    public static class BillingRateUtil
    {
        public const int CategoryID_BillingRate = 350;
        public const int CategoryID_BillingRateMarkup = 351;
        public const int CategoryID_BillingRateMarkupPercent = 352;

        public static string GetCaption(BillingInfoDrivers driver)
        {
            switch (driver)
            {
                case BillingInfoDrivers.Rate:
                    return UIContent.CostCategoryTreeControllerCaptionBillingRate;
                case BillingInfoDrivers.MarkupAmount:
                    return UIContent.CostCategoryTreeControllerCaptionBillingRateMarkup;
                // The plug's Tax row holds the markup percent.
                case BillingInfoDrivers.MarkupPercent:
                case BillingInfoDrivers.Tax:
                    return UIContent.CostCategoryTreeControllerCaptionBillingRateMarkupPercent;
                // None and any other unlisted driver throw, so GetCaption(GetDriver(999)) throws
                // because 999 maps to None.
                default:
                    throw new NotImplementedException();
            }
        }

        public static BillingInfoDrivers GetDriver(int id)
        {
            switch (id)
            {
                case CategoryID_BillingRate:
                    return BillingInfoDrivers.Rate;
                case CategoryID_BillingRateMarkup:
                    return BillingInfoDrivers.MarkupAmount;
                case CategoryID_BillingRateMarkupPercent:
                    return BillingInfoDrivers.MarkupPercent;
                default:
                    // Unknown IDs give None instead of throwing. GetDriver never returns Tax: ID
                    // 352 gives MarkupPercent, which shares the caption with Tax.
                    return BillingInfoDrivers.None;
            }
        }
    }
}
