namespace TalvoNix.WebServices
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContractAttribute(Name = "PayRequest")]
    [ApiType("TalvoNix.ServiceProviders.Api.PayRequestData, ServiceProvidersApi")]
    public class PayRequestData : DataContractObject
    { 
        #region Public Properties

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Currency")]
        [HDRefColumn("CurrencyUID")]
        [RefType(typeof(CurrencyData))]
        public ObjectReference CurrencyRef
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public CurrencyData Currency
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Pay Item")]
        [HDRefColumn("PayItemUID")]
        [RefType(typeof(PayItemData))]
        public ObjectReference PayItemRef
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public PayItemData PayItem
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Billed (to date)")]
        public Nullable<double> Billed
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Description")]
        public string Description
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Revenue (to date)")]
        public Nullable<double> EarnedRevenue
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("T/O Quantity (forecast)")]
        public Nullable<double> ForecastQuantity
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Last Bill Date")]
        public Nullable<DateTime> LastBillDate
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Line Number")]
        public string LineID
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Pay Item Number")]
        public string PayItemID
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Row Number")]
        public Nullable<int> PayItemOrder
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Payment Method")]
        public string PaymentMethod
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned % Complete (to date - T/O qty)")]
        public Nullable<double> PercentComplete
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned % Complete  (to date - Bid qty)")]
        public Nullable<double> PercentCompleteBid
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Pay Quantity")]
        public Nullable<double> Quantity
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Qty. Accepted (to date)")]
        public Nullable<double> QuantityAccepted
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Qty. Complete (to date)")]
        public Nullable<double> QuantityComplete
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Qty. Complete (last bill date)")]
        public Nullable<double> QuantityCompleteLastBill
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Qty. Complete (period)")]
        public Nullable<double> QuantityCompletePeriod
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Tag 1")]
        public string Tag1
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Tag 2")]
        public string Tag2
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Tag 3")]
        public string Tag3
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Bid Price (current)")]
        public Nullable<double> TotalPrice
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("UM")]
        public string UM
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Current Unbilled")]
        public Nullable<double> Unbilled
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Bid Price (current)")]
        public Nullable<double> UnitPrice
        {
            get;
            set;
        }

        #endregion
        #region Contructors

        #endregion
    }
}
