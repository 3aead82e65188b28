using System;

namespace TalvoNix.SecurityServices
{
    /// <summary>A module borrowed from a network licence until an expiration date.</summary>
    public class BorrowedModuleInfo : ModuleInfo
    {
        public BorrowedModuleInfo(ModuleFlags module, DateTime expirationDate)
            : base(module, 1, 0, null)
        {
            ExpirationDate = expirationDate;
        }

        public DateTime ExpirationDate { get; }

        public int DaysUntilExpiration { get { return Math.Max(0, (ExpirationDate.Date - DateTime.Today).Days); } }
    }
}
