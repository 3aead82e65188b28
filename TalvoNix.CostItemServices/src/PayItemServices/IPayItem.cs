/*
 * Defines the fields of a pay item: codes and text, alert limits on job totals and unit prices,
 * unit-of-measure, currency and payment method links, forecast, pay and variance quantities, lock
 * and subtotal flags, rounding precision, prices, account and budget item links, ten user tags and
 * ten user-defined strings. Every property has a setter except HiddenSort, CanBeInserted and
 * IsPending. CopyValuesFrom reads from another IPayItem, so values can move between
 * implementations through this interface alone.
 */
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
    public interface IPayItem
    {
        string PositionCode { get; set; }
        string HiddenSort { get; }
        string LineID { get; set; }
        string PayItemID { get; set; }
        string Description { get; set; }
        string Notes { get; set; }

        /// <summary>
        /// Job alert limits are plain doubles, while the price limits below use UnitQuantity, the
        /// same type as UnitPrice.
        /// </summary>
        double AlertJobMax { get; set; }
        double AlertJobMin { get; set; }

        UnitQuantity AlertPriceMax { get; set; }
        UnitQuantity AlertPriceMin { get; set; }

        System.Guid UnitOfMeasureUID { get; set; }
        System.Guid AlternateUnitOfMeasureUID { get; set; }
        System.Guid CurrencyUID { get; set; }

        bool CanBeInserted { get; }

        double Margin { get; set; }

        /// <summary>
        /// QtyVariance, QtyVarianceGroup and QtyVariancePercentage are separate settable members;
        /// no link between them is declared here.
        /// </summary>
        Quantity OriginalForecastQuantity { get; set; }
        Quantity OriginalPayQuantity { get; set; }
        Quantity QtyVariance { get; set; }

        string QtyVarianceGroup { get; set; }
        double QtyVariancePercentage { get; set; }

        System.Guid PaymentMethodUID { get; set; }
        bool PriceLocked { get; set; }
        bool ProposalSubtotal { get; set; }
        string ProposalSubtotalDescription { get; set; }
        bool QuantityLocked { get; set; }
        /// <summary>
        /// RoundingPrecision is a plain int; its range is left to implementers.
        /// </summary>
        int RoundingPrecision { get; set; }

        double TotalPrice { get; set; }
        UnitQuantity UnitPrice { get; set; }

        //start status
        bool IsPending { get; }
        //end status

        System.Guid BudgetItemUID { get; set; }
        System.Guid AccountUID { get; set; }

        //start user tags
        System.Guid UserTag1UID { get; set; }
        System.Guid UserTag2UID { get; set; }
        System.Guid UserTag3UID { get; set; }
        System.Guid UserTag4UID { get; set; }
        System.Guid UserTag5UID { get; set; }
        System.Guid UserTag6UID { get; set; }
        System.Guid UserTag7UID { get; set; }
        System.Guid UserTag8UID { get; set; }
        System.Guid UserTag9UID { get; set; }
        System.Guid UserTag10UID { get; set; }
        //end user tags
        //start user defined
        System.String UserDefined1 { get; set; }
        System.String UserDefined2 { get; set; }
        System.String UserDefined3 { get; set; }
        System.String UserDefined4 { get; set; }
        System.String UserDefined5 { get; set; }
        System.String UserDefined6 { get; set; }
        System.String UserDefined7 { get; set; }
        System.String UserDefined8 { get; set; }
        System.String UserDefined9 { get; set; }
        System.String UserDefined10 { get; set; }       
        //end user defined

        void CopyValuesFrom(IPayItem source);
    }
}
