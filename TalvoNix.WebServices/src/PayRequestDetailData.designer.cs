namespace TalvoNix.WebServices
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContractAttribute(Name = "PayRequestDetail")]
    [ApiType("TalvoNix.ServiceProviders.Api.PayRequestDetailData, ServiceProvidersApi")]
    public class PayRequestDetailData : DataContractObject
    { 
        #region Public Properties

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Alternate Unit Of Measure")]
        [HDRefColumn("AlternateUnitOfMeasureUID")]
        [RefTypeAttribute(typeof(UnitOfMeasureData))]
        public ObjectReference AlternateUnitOfMeasureRef
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public UnitOfMeasureData AlternateUnitOfMeasure
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Of Measure")]
        [HDRefColumn("UnitOfMeasureUID")]
        [RefTypeAttribute(typeof(UnitOfMeasureData))]
        public ObjectReference UnitOfMeasureRef
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public UnitOfMeasureData UnitOfMeasure
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Currency")]
        [HDRefColumn("CurrencyUID")]
        [RefTypeAttribute(typeof(CurrencyData))]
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
        [System.ComponentModel.Description("Payment Status")]
        [HDRefColumn("PaymentStatusUID")]
        [RefTypeAttribute(typeof(PayRequestData))]
        public ObjectReference PayRequestRef
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public PayRequestData PayRequest
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Comment")]
        public string Comment
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Is Billed")]
        public Nullable<bool> IsBilled
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Period End")]
        public Nullable<DateTime> PeriodEnd
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Period Start")]
        public Nullable<DateTime> PeriodStart
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Accepted  (period)")]
        public Nullable<double> QuantityAcceptedPeriod
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Accepted  (previous)")]
        public Nullable<double> QuantityAcceptedPrevious
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Accepted  (to date)")]
        public Nullable<double> QuantityAcceptedToDate
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Complete (period)")]
        public Nullable<double> QuantityCompletePeriod
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Complete  (to date)")]
        public Nullable<double> QuantityCompleteToDate
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Pending (to date)")]
        public Nullable<double> QuantityPendingToDate
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Accepted Revenue  (period)")]
        public Nullable<double> RevenueAcceptedPeriod
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Accepted Revenue (previous)")]
        public Nullable<double> RevenueAcceptedPrevious
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Accepted Revenue (to date)")]
        public Nullable<double> RevenueAcceptedToDate
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Revenue (period)")]
        public Nullable<double> RevenueEarnedPeriod
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Earned Revenue (to date)")]
        public Nullable<double> RevenueEarnedToDate
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Pending Revenue (to date)")]
        public Nullable<double> RevenuePendingToDate
        {
            get;
            set;            
        }

        #endregion
        #region Contructors

        #endregion
    }
}
