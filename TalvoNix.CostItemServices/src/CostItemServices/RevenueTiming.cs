using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// RevenueTiming description class.
    /// </summary>
    public class RevenueTiming : BareDescription
    {
        #region Construction

        /// <summary>
        /// For NHibernate use.
        /// </summary>
        protected internal RevenueTiming() { } // For nHibernate

        /// <summary>
        /// Creation constructor. This can only get called within the CreateExistingBusinessObject method of the appropriate factory.
        /// </summary>
        protected internal RevenueTiming(Job job, string description, RevenueTimingFactory factory) : base(job, description, factory) { }

        /// <summary>
        /// Creation constructor. This can be used by nHibernate or within the CreateExistingBusinessObject method of the appropriate factory.
        /// </summary>
        protected internal RevenueTiming(Job job, object[] columnValues, RevenueTimingFactory factory) : base(job, columnValues, factory) { }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns an instance of RevenueTiming that is just like this one, i.e. it has the same description.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // The match is by description alone, so the equivalent in another job is found even
            // though its UID differs.
            return RevenueTimingFactory.GetFactory().GetRevenueTiming(job, Description);
        }
        #endregion

        /// <summary>
        /// These flags compare against the untranslated constant descriptions, so they only hold
        /// for rows whose stored description is exactly one of those constants.
        /// </summary>
        public bool IsDuration => Description == RevenueTimingFactory.PercentCompleteDescription;
        public bool IsStart => Description == RevenueTimingFactory.StartDescription;
        public bool IsFinish => Description == RevenueTimingFactory.FinishDescription;
    }
}
