/*
 * Adds table access to the assembly component contract it extends.
 */
namespace TalvoNix.CostItemServices.Parametric
{
    public interface ICostItemAssemblyTableComponent : ICostItemAssemblyComponent
    {
        CostItemAssemblyTable GetTable();
    }
}
