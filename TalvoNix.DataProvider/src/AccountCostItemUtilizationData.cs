/*
 * Holds how one account uses one cost item. The record has descriptor references to the cost item
 * and the account, four account-level totals for cost and man-hours, and three pairs of
 * quantity-contribution flags. In each pair, one flag says whether a contribution is allowed and
 * the other says whether it is made. Each of the ten double and bool values has a matching
 * ...Specified flag. Under XmlSerializer, that flag decides whether the value is written out, and
 * it is set when the value is read back.
 */
using System;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    /// <summary>
    /// Entities combines two flags with a bitwise OR. This table is tagged for both CurrentEstimate
    /// and AccountUtilizations, whereas AccountData and AccountDescriptor carry only
    /// CurrentEstimate.
    /// </summary>
    [MappedTable("AccountCostItemUtilization", Entities = EntityFlags.CurrentEstimate | EntityFlags.AccountUtilizations, IsPublic = true)]
    public class AccountCostItemUtilizationData : BusinessObjectData
    {
        #region Properties

        // CostItem info
        [MappedProperty(SetFromSource = false, IsNullable = false)]
        public CostItemDescriptor CostItem { get; set; }
        /// <summary>
        /// The account is held as an AccountDescriptor, which carries only UID and Code, rather
        /// than a full AccountData. Like CostItem, it has SetFromSource false and IsNullable false.
        /// </summary>
        [MappedProperty(SetFromSource = false, IsNullable = false)]
        public AccountDescriptor Account { get; set; }

        [MappedProperty]
        public double AccountTotalCost { get; set; }
        [MappedProperty]
        public double AccountTotalManHours { get; set; }
        [MappedProperty]
        public double AccountTotalManHoursMaintenance { get; set; }
        [MappedProperty]
        public double AccountTotalManHoursWithMaintenance { get; set; }
        [MappedProperty]
        public bool IsQuantityContributorPrimaryAllowed { get; set; }
        /// <summary>
        /// This is the only flag in its pair whose mapped element name is given explicitly.
        /// IsQuantityContributorPrimaryAllowed keeps its property name.
        /// </summary>
        [MappedProperty(ElementName = "ContributePrimaryToPrimaryQuantity")]
        public bool IsQuantityContributorPrimary { get; set; }
        [MappedProperty]
        public bool IsQuantityContributorPrimaryToSecondaryAllowed { get; set; }
        [MappedProperty(ElementName = "ContributePrimaryToSecondaryQuantity")]
        public bool IsQuantityContributorPrimaryToSecondary { get; set; }
        [MappedProperty]
        public bool IsQuantityContributorSecondaryAllowed { get; set; }
        [MappedProperty(ElementName = "ContributeSecondaryToSecondaryQuantity")]
        public bool IsQuantityContributorSecondary { get; set; }

        #endregion
        #region Flags
        
        /// <summary>
        /// Every Specified flag starts false. For example, setting AccountTotalCost to 12.5 without
        /// also setting AccountTotalCostSpecified means XmlSerializer writes no AccountTotalCost
        /// element. On reading, an absent element leaves the value at 0 with its flag false, which
        /// separates "missing" from a real zero. XmlIgnore keeps the flags themselves out of the
        /// XML.
        /// </summary>
        [XmlIgnore]
        public bool AccountTotalCostSpecified { get; set; }
        [XmlIgnore]
        public bool AccountTotalManHoursSpecified { get; set; }
        [XmlIgnore]
        public bool AccountTotalManHoursMaintenanceSpecified { get; set; }
        [XmlIgnore]
        public bool AccountTotalManHoursWithMaintenanceSpecified { get; set; }
        [XmlIgnore]
        public bool IsQuantityContributorPrimaryAllowedSpecified { get; set; }
        [XmlIgnore]
        public bool IsQuantityContributorPrimarySpecified { get; set; }
        [XmlIgnore]
        public bool IsQuantityContributorPrimaryToSecondaryAllowedSpecified { get; set; }
        [XmlIgnore]
        public bool IsQuantityContributorPrimaryToSecondarySpecified { get; set; }
        [XmlIgnore]
        public bool IsQuantityContributorSecondaryAllowedSpecified { get; set; }
        [XmlIgnore]
        public bool IsQuantityContributorSecondarySpecified { get; set; }

        #endregion
    }
}
