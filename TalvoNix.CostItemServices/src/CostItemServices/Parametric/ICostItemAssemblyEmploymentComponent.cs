/*
 * Lets an implementer return its CostItemAssemblyEmployment through a single method.
 */
namespace TalvoNix.CostItemServices.Parametric
{
    public interface ICostItemAssemblyEmploymentComponent
    {
        CostItemAssemblyEmployment GetCostItemAssemblyEmployment();
    }
}
