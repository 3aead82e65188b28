using System;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.GUI
{
    /// <summary>
    /// Simple pojo for storing resource period quantity information.
    /// </summary>
    [Serializable]
    public class ResourcePeriodValues
    {
        public Guid EmploymentUID { get; set; }
        public string PeriodQuantityText { get; set; }
        public int QuantityOption { get; set; }
        public double? Quantity { get; set; }
        public double? WorkHours { get; set; }

        /// <summary>
        /// Number of periods contained in this instance.
        /// </summary>
        public int PeriodCount
        {
            get 
            {
                // Recomputed from PeriodQuantityText on every read, so it always matches the
                // current text and needs no stored field of its own.
                return PeriodQuantityUtil.GetPeriodQuantityValuesCount(PeriodQuantityText);
            }
        }
    }
}
