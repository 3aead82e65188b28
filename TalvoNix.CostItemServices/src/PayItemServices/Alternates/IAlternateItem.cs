/*
 * Exposes an item's job and Alternate, and lets callers mark its alternate status dirty.
 */
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Alternates
{
    public interface IAlternateItem
    {
        Job JobAttachedTo { get; }
        Alternate Alternate { get; }
        void SetAlternateStatusDirty();
    }
}
