/*
 * Extends ICollapsibleItem so that an item also exposes a parent of the same interface type.
 */
using System.Windows.Forms;

namespace TalvoNix.JobServices.GUI
{
    public interface ICollapsibleItem2 : ICollapsibleItem
    {
        ICollapsibleItem2 ParentCollapsibleItem { get; }
    }
}
