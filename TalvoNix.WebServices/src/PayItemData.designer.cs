namespace TalvoNix.WebServices
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContractAttribute(Name = "PayItem")]
    [ApiType("TalvoNix.ServiceProviders.Api.PayItemData, ServiceProvidersApi")]
    public class PayItemData : DataContractObject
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
        [System.ComponentModel.Description("User Tag1")]
        [HDRefColumn("UserTag1UID")]
        [RefTypeAttribute(typeof(UserTagData))]
        public ObjectReference UserTag1Ref
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public UserTagData UserTag1
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("User Tag2")]
        [HDRefColumn("UserTag2UID")]
        [RefTypeAttribute(typeof(UserTagData))]
        public ObjectReference UserTag2Ref
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public UserTagData UserTag2
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("User Tag3")]
        [HDRefColumn("UserTag3UID")]
        [RefTypeAttribute(typeof(UserTagData))]
        public ObjectReference UserTag3Ref
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public UserTagData UserTag3
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Account")]
        [HDRefColumn("AccountUID")]
        [RefTypeAttribute(typeof(AccountData))]
        public ObjectReference AccountRef
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public AccountData Account
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("% Job Max. Alarm")]
        public Nullable<double> AlertJobMax
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("% Job Min. Alarm")]
        public Nullable<double> AlertJobMin
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Price Max. Alarm")]
        public Nullable<double> AlertPriceMax
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Price Min. Alarm")]
        public Nullable<double> AlertPriceMin
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Assigned Direct Cost (bid qty)")]
        public Nullable<double> AssignedDirectCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Assigned Direct Cost (bid qty)")]
        public Nullable<double> AssignedDirectUnitCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Assigned Earnings Amount")]
        public Nullable<double> AssignedEarningsAmount
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Assigned Earnings Percent")]
        public Nullable<double> AssignedEarningsPercent
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Business OH Cost (bid qty)")]
        public Nullable<double> BalancedBusinessOverhead
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Balanced Direct Profit")]
        public Nullable<double> BalancedDirectProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Balanced Indirect Profit")]
        public Nullable<double> BalancedIndirectProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Job OH Cost (bid qty)")]
        public Nullable<double> BalancedJobOverhead
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Profit (balanced)")]
        public Nullable<double> BalancedProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Price (balanced)")]
        public Nullable<double> BalancedTotalPrice
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Price (balanced)")]
        public Nullable<double> BalancedUnitPrice
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Profit (balanced)")]
        public Nullable<double> BalancedUnitProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Calculated Balanced Price")]
        public Nullable<double> CalculatedBalancedPrice
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Calculated Unit Price")]
        public Nullable<double> CalculatedUnitPrice
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Current Direct Profit")]
        public Nullable<double> CurrentDirectProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Current Indirect Profit")]
        public Nullable<double> CurrentIndirectProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("% of Total Current Bid Price")]
        public Nullable<double> CurrentPricePercent
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Profit (current)")]
        public Nullable<double> CurrentProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Profit (current)")]
        public Nullable<double> CurrentUnitProfit
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Data Source")]
        public string DataSource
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
        [System.ComponentModel.Description("Total Direct Cost (bid qty)")]
        public Nullable<double> DirectCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Direct Cost (bid qty)")]
        public Nullable<double> DirectUnitCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Indirect Cost (bid qty)")]
        public Nullable<double> IndirectCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Indirect Cost (bid qty)")]
        public Nullable<double> IndirectUnitCost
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
        [System.ComponentModel.Description("% Margin")]
        public Nullable<double> Margin
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Forecast (T/O) Quantity")]
        public Nullable<double> OriginalForecastQuantity
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Pay Quantity")]
        public Nullable<double> OriginalPayQuantity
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
        public PaymentMethod PaymentMethod
        {
            get;
            set;
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Lock Price")]
        public Nullable<bool> PriceLocked
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Subtotal")]
        public Nullable<bool> ProposalSubtotal
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Subtotal Description")]
        public string ProposalSubtotalDescription
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Variance")]
        public Nullable<double> QuantityVariance
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Variance Group")]
        public string QuantityVarianceGroup
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Quantity Variance %")]
        public Nullable<double> QuantityVariancePercentage
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Lock Quantity")]
        public Nullable<bool> QuantityLocked
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Reference Number")]
        public string ReferenceNumber
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Rounding Precision")]
        public Nullable<int> RoundingPrecision
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Running Subtotal Amount")]
        public Nullable<double> RunningSubtotalAmount
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Subtotal Amount")]
        public Nullable<double> SubtotalAmount
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Cost (bid qty)")]
        public Nullable<double> TotalCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Price (current)")]
        public Nullable<double> TotalPrice
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Price Variance (current - balanced)")]
        public Nullable<double> TotalPriceVariance
        {
            get;
            set;            
        }


        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Total Unassigned Direct Cost (bid qty)")]
        public Nullable<double> UnassignedDirectCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Unassigned Direct Cost (bid qty)")]
        public Nullable<double> UnassignedDirectUnitCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unassigned Earnings Amount")]
        public Nullable<double> UnassignedEarningsAmount
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unassigned Earnings Percent")]
        public Nullable<double> UnassignedEarningsPercent
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Business OH Cost (bid qty)")]
        public Nullable<double> UnitBusinessOverhead
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Cost (bid qty)")]
        public Nullable<double> UnitCost
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Job OH Cost (bid qty)")]
        public Nullable<double> UnitJobOverhead
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Price (current)")]
        public Nullable<double> UnitPrice
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Unit Price Variance (current - balanced)")]
        public Nullable<double> UnitPriceVariance
        {
            get;
            set;            
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        [System.ComponentModel.Description("Use Default Earnings Rules")]
        public Nullable<bool> UseDefaultEarningsRules
        {
            get;
            set;            
        }

        [DataMemberAttribute]
        [System.ComponentModel.Description("Is Suspended")]
        public Nullable<bool> IsSuspended
        {
            get;
            set;
        }

        #endregion
        #region Contructors

        #endregion
    }
}
