using System;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// The cost item calculation is described by a quantity driver, a cost source, an integration option, and a distribution option
    /// </summary>
    public class QuantityDriver : BareDescription
    {
        /// <summary>
        /// The quantity is driven by a Pay Item
        /// </summary>
        public const string PayItemDescription = "Pay Item";
        /// <summary>
        /// The quantity is driven by a Superior Cost Item
        /// </summary>
        public const string SuperiorCIDescription = "Superior CI";
        /// <summary>
        /// The quantity driver does not depend on anything
        /// </summary>
        public const string FixedDescription = "Fixed";
        /// <summary>
        /// The Quantity is driven by items dependent on this cost item
        /// </summary>
        public const string RollUpDescription = "Roll Up";

        protected internal QuantityDriver()
        {
        }
        protected internal QuantityDriver(Job job, string description, QuantityDriverFactory factory)
            : base(job, description, factory)
        {
        }
        protected internal QuantityDriver(Job job, object[] columnValues, QuantityDriverFactory factory)
            : base(job, columnValues, factory)
        {
        }

        public override Type GetRecordDialogType()
        {
            return null;
        }

        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            return QuantityDriverFactory.GetFactory().GetQuantityDriver(job, Description);
        }

        public bool IsPayItem
        {
            get { return PayItemDescription.Equals(Description); }
        }
        public bool IsSuperiorCI
        {
            get { return SuperiorCIDescription.Equals(Description); }
        }
        public bool IsFixed
        {
            get { return FixedDescription.Equals(Description); }
        }
        public bool IsRollUp
        {
            get { return RollUpDescription.Equals(Description); }
        }
    }
}
