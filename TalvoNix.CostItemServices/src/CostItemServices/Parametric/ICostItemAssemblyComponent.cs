/*
 * Gives a component access to a CostItemAssembly and that assembly's UID.
 */
using System;

namespace TalvoNix.CostItemServices.Parametric
{
    public interface ICostItemAssemblyComponent
    {
        CostItemAssembly GetCostItemAssembly();

        Guid CostItemAssemblyUID { get; }
    }
}
