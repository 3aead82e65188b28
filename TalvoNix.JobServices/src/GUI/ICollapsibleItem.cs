/*
 * Describes a tree node that a view can collapse: its children, parent links by UID and by
 * reference, a hierarchy level, a sort key, and a settable visibility flag.
 */
using System;

namespace TalvoNix.JobServices.GUI
{
    public interface ICollapsibleItem
    {
        bool HasChildren { get; }
        System.Collections.ArrayList Children { get; }
        Guid UID { get; }
        Guid ParentUID { get; }
        int HierarchyLevel { get; }
        bool IsDeleted { get; }
        string HiddenSort { get; }
        ICollapsibleItem ParentCollapsibleItem { get; }
        bool IsVisible { get; set; }
    }
}
